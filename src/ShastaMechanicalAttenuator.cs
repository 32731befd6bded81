using System;
using System.Linq;
using Agilent.Physics.Tracing;
using Agilent.Physics.Logging;
using Agilent.Physics.Timing;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using CalFiles = Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS 
{
    /// <summary>
    /// Mechanical attenuator that counts real switch operations in the hardware statistics.
    /// </summary>
    public class ShastaMechanicalAttenuator : Gain
    {
        private HardwareStatistics m_HardwareStatistics;

        #region Constructor

        public override void Bind(HardwareManager hardwareManager) 
        {
            this.BindBaseLatches(hardwareManager);

            // If no HardwareStatistics object is registered this stays null, and the first real
            // switch then throws.
            m_HardwareStatistics = hardwareManager.GetHardware("HardwareStatistics") as HardwareStatistics ;

            // Set up the min and max values, allowable values, step size and reference value
            MaxValueInDB = HwMaxValueInDB = m_ValueMap.Keys.Max();
            MinValueInDB = HwMinValueInDB = m_ValueMap.Keys.Min();
            RefValueInDB = MaxValueInDB;

            CalFiles.BasicCalFile file = m_AlignDataFactory.GetCalFile("MechanicalAttenuatorSettlingTime") as CalFiles.BasicCalFile;
            if( file != null )
            {
                file.ItemChanged += new CalFiles.BasicCalFile.ItemChangedEventHandler(MechanicalAttenuatorSettlingTimeRowChanged);
            }
        }
        #endregion


        #region Methods
        public override void Init()
        {
            base.Init();
            this.Sync = true;

            // The 20 dB default must be a key in the value map, otherwise SetCurrentValueInDB
            // falls back to the maximum.
            CurrentValueInDB = 20.0;
            
            this.Sync = false;
        }

        /// <summary>
        /// A value that is not a map key is replaced by the maximum attenuation instead of being
        /// rejected. The match is an exact double comparison.
        /// </summary>
        public override void SetCurrentValueInDB(double valueInDB, bool settleNow)
        {
            // Just make sure that the set value makes sense
            if (!m_ValueMap.ContainsKey(valueInDB))
            {
                valueInDB = MaxValueInDB;
            }

            // Get the latch value before we change the attenuator state
            int latchValueBefore = GetLatchValue();

            // set the attenuation value
            base.SetCurrentValueInDB(valueInDB, settleNow);

            // Get the latch value after the state has been set
            int latchValueAfter = GetLatchValue();

            // We only count actual switching events
            if (latchValueBefore != latchValueAfter)
            {
                m_HardwareStatistics.IncrementVWAttenuator();
            }

        }

        #endregion
        #region Event handlers

        void MechanicalAttenuatorSettlingTimeRowChanged(object sender, CalFiles.CalFileChangedEventArgs e)
        {
            // Only cal row 3 holds this attenuator's settling time.
            if (e.Index != 3)
                return; // Not our target row

            double settlingtime = e.Value;

            // Settling time cal constant is in seconds. Ours is in milliseconds.
            // Update
           SettlingInMilliSecs = settlingtime * 1.0e3;
        }
        #endregion

    }
}
