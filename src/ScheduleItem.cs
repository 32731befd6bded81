/*
 * Base for items that apply one setting per system gain value, either directly or through an
 * optional hop RAM write latch. Subclasses supply the table lookup and the hardware calls.
 */
using System;

namespace HADS
{
    public abstract class ScheduleItem
    {
        public Latch HopRamWriteLatch;
        private string m_LogicalHardwareName;

        public abstract void SetGain(double systemGain);

        public abstract void ProgramHopRam(double systemGain);

        public abstract object GetSetting(double systemGain);

        public ScheduleItem()
        {

        }

        #region Properties
        /// <summary>
        /// The LogicalHardwareName property
        /// </summary>
        public string LogicalHardwareName
        {
            get { return m_LogicalHardwareName; }
            set { m_LogicalHardwareName = value; }
        }

        #endregion

        public virtual void BindToHardware(HardwareManager hwMgr)
        {
            // Any exception while binding the latch is swallowed so that binding goes on.
            // Subclasses then check Bound before writing to the latch.
            try
            {
                if (HopRamWriteLatch != null)
                {
                    HopRamWriteLatch.Bind(hwMgr);
                }
            }
            catch (Exception)
            {
                // sometimes the hardware is missing completely.
            }
        }
    }
}
