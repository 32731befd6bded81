using System;
using Agilent.Physics.Tracing;
using Agilent.Physics.Logging;
using Agilent.Physics.Timing;

namespace HADS 
{
	// Attenuator
	public class Attenuator : Gain
	{
		/// <summary>
		/// All values are in dB. MinAttenInDB, MaxAttenInDB and AttenStepInDB define the value map
		/// that Bind builds.
		/// </summary>
		public double     MinAttenInDB;
		public double     MaxAttenInDB;
		public double     HwMinAttenInDB;
		public double     HwMaxAttenInDB;
		public double     RefAttenInDB;
		public double     AttenStepInDB;

        public override void Bind(HardwareManager hardwareManager) 
        {
            this.BindBaseLatches(hardwareManager);
            

            //Calculate the increments for the number of latch values assuming all are valid
            int noOfInterfaceLatchValues = (int) Math.Round((MaxAttenInDB - MinAttenInDB) / AttenStepInDB) + 1;

            //The attenuation values supported are those that the hardware can actuall yaccess
            
            //Start with the minimum latch value
            double attenValue = MinAttenInDB;

            //Initialise variable to the minimum
            int attenLatchValue = 0;

            //loop through each attenuation value
            for (int i = 0; i < noOfInterfaceLatchValues; i++)
            {
                //calculate a latch value, i.e. round the attenuator to an int
                attenLatchValue = (int)Math.Round(attenValue);
                    
                this.InitValueMap(attenValue, attenLatchValue, false);

                //increment the attenuation value by the step in dB
                attenValue += AttenStepInDB;
            }

            // Set up the min and max latch values
            MinValueInDB = MinAttenInDB;
            MaxValueInDB = MaxAttenInDB;
            HwMinValueInDB = HwMinAttenInDB;
            HwMaxValueInDB = HwMaxAttenInDB;
            RefValueInDB = RefAttenInDB;
            StepValueInDB = AttenStepInDB;
        }
 
	
		public override void Init() 
		{
            Sync = true;

			// RefValueInDB is set in Bind, so Init must run after Bind.
			CurrentValueInDB = RefValueInDB;

            Sync = false;
		}

        #region protected/private methods

        protected virtual int ConvertToLatchValue(double valueInDB)
        {
            return (int)valueInDB;
        }

		#endregion
    }
}
