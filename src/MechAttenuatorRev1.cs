using System;
using Agilent.Physics.Timing;

namespace HADS
{
    /// <summary>
    /// Mechanical attenuator 
    ///    - this version does not include attenuation to temporarily turn off the frontend, but
    /// includes spur calibration tables similar to the synth.
    /// </summary>
    public class MechAttenuatorRev1 : MechAttenuator
    {
        #region PublicMethods

        /// <summary>
        /// Sets the latch value to the desired value.
        /// </summary>
        /// <param name="latchValue">Value made up of the various bit settings.</param>
        /// <param name="settleNow">True makes the current trace wait while the settling time is executed to give time for the latch to settle</param>
        public override void SetLatchValue(Int32 latchValue, bool settleNow)
		{
            if (Locked)
            {
                return;
            }

            // Values outside the value map are ignored silently, with no latch write and no
            // settling.
            if (m_ValueMap.ContainsValue(latchValue))
            {
                SetLatch(latchValue);
                if (SettlingInMilliSecs > 0)
                {
                    if (SettlingLatch == null)
                    {
                        // settleNow blocks the caller; the ms value divided by 1000 gives the
                        // seconds passed to Tarry. Otherwise the delay is queued in µs for later.
                        if (settleNow == true)
                        {
                            // Buffered latch writes are flushed first so the wait starts after the
                            // hardware has actually changed.
                            FlushIoBuffers();
                            SystemTimer.Tarry(m_SettlingInMilliSecs / 1000);
                        }
                        else
                        {
                            m_HadsHardwareSettling.QueueSettlingTimeuSec((UInt32)(m_SettlingInMilliSecs * 1000));
                        }

                    }
                    else
                    {
                        // guarantee the settling time for the settling latch
                        m_HadsHardwareSettling.QueueSettlingTimeuSec((UInt32)(m_SettlingInMilliSecs * 1000));
                    }
                }
            }
        }
        #endregion
    }
}
