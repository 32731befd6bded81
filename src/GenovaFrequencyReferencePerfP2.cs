/*
 * Reads the 300 MHz multiplier detector voltage from diagnostic ADC channel 5 with its own scale
 * factor, and on binding adds a lookup of the T2 clock distribution hardware after the base
 * binding.
 */
namespace HADS
{
	using System.Numerics;

	using Agilent.Physics;
	using Agilent.Physics.Hardware;
	using Agilent.SA.DeviceIO;
	using Agilent.SAPhysics;
	using Agilent.Physics.Scpi;
	using Agilent.Physics.InstHardware;
	using Agilent.Physics.Service;
	using Agilent.SAPhysics.AlignData;

	public class GenovaFrequencyReferencePerfP2 : GenovaFrequencyReferencePerf
    {
        /// <summary>
        /// Scale factor passed to ReadDiagADC with channel 5 by Ref300MHZMultDetVoltage.
        /// </summary>
        public const double DiagMux300MHZALCDetScaling	= 1078e-4;
			
		// *** CONSTRUCTOR *********************************

        public GenovaFrequencyReferencePerfP2() : base() { }
		
		// *** PUBLIC PROPERTIES ***************************
		
		[AnalogDebugTestpoint("Ref300MHZMultDetVolts")]
        public override double Ref300MHZMultDetVoltage	{ 
			get{ return this.ReadDiagADC( 5, GenovaFrequencyReferencePerfP2.DiagMux300MHZALCDetScaling ); } }
		
		// *** PUBLIC METHODS ******************************

		public override void Bind( HardwareManager hwMgr )
		{
			base.Bind( hwMgr );

            // The as cast stores null instead of throwing when the returned object is null or not
            // a T2ClockDistribution.
            m_T2ClockDistribution = hwMgr.GetHardware("T2ClockDistribution") as T2ClockDistribution;
		}
    }
}
