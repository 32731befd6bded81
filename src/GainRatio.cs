/*
 * Keeps a table from gain ratios to latch codes and moves a value latch between them. A requested
 * ratio is clamped to Min and Max, turned into a code by GetLatchMapping, written, and followed by
 * optional settling; reading goes the other way through GetValueMapping. The table must be filled
 * with InitValueMap before MinValue and MaxValue are assigned, because those setters look up their
 * latch codes at that moment. The last written code is cached and returned as the reading unless
 * ReadLatchValue asks for a hardware read.
 */
using System;
using System.Collections.Generic;
using Agilent.Physics;

namespace HADS
{
    /// <summary>
    /// Interface to a multiplying stage or section of an RF/MW signal flow.
    /// </summary>
    public class GainRatio : LogicalMeasHW 
    {
        public Latch SettlingLatch;
        public Latch ValueLatch;

        /// <summary>
        /// Maps a ratio to its latch code. Keys must match exactly, because lookups use double
        /// equality.
        /// </summary>
        Dictionary<double, int> m_ValueMap;

        double m_CurrentValue;
        double m_MinValue;
        double m_MaxValue;
        double m_Multiplier;


        int m_CurrentLatchSetting;
        int m_MinLatchSetting;
        int m_MaxLatchSetting;

        double m_SettlingInMilliSecs;
        double m_SettlingPeriodDurationInSecs;
        
        public GainRatio()
        {
            m_ValueMap = new Dictionary<double, int>();
            // Until MinValue and MaxValue are set, the limits are the extremes of double, so no
            // clamping happens and both limit codes stay 0.
            m_MinValue = Double.MinValue;
            m_MaxValue = Double.MaxValue;
            m_Multiplier = 1.0;
            m_SettlingPeriodDurationInSecs = 1.6e-6;
        }

        public virtual double CurrentValue
        {
            get
            {
                return GetCurrentValue();
            }
            set
            {
                SetCurrentValue(value, false);
            }
        }

        public virtual double MinValue
        {
            get
            {
                return m_MinValue;
            }
            set
            {
                if ((value != m_MinValue) || Sync)
                {
                    m_MinValue = value;
                    // If the value is not in the table, TryGetValue stores 0 as the limit code.
                    m_ValueMap.TryGetValue(value, out m_MinLatchSetting);
                }
            }
        }

        public virtual double MaxValue
        {
            get
            {
                return m_MaxValue;
            }
            set
            {
                if ((value != m_MaxValue) || Sync)
                {
                    m_MaxValue = value;
                    m_ValueMap.TryGetValue(value, out m_MaxLatchSetting);
                }
            }
        }

        public double Multiplier
        {
            get { return m_Multiplier; }
            set { m_Multiplier = value; }
        }

        public virtual double SettlingInMilliSecs
        {
            get
            {
                return m_SettlingInMilliSecs;
            }
            set
            {
                m_SettlingInMilliSecs = value;
                if ((SettlingLatch != null) && SettlingLatch.Bound)
                {
                    // Milliseconds become a truncated count of periods: 1 ms with the 1.6e-6 s
                    // default period writes 625.
                    ulong settlingTime = (ulong)((value / 1000.0) / m_SettlingPeriodDurationInSecs);
                    SettlingLatch.Set(settlingTime);
                }
            }
        }

        public virtual bool Locked
        {
            get
            {
                // Reports unlocked when there is no bound value latch, and setting Locked is then
                // ignored.
                bool result = false;
                if ((ValueLatch != null) && ValueLatch.Bound)
                {
                    result = ValueLatch.Lock;
                }
                return result;
            }
            set
            {
                if ((ValueLatch != null) && ValueLatch.Bound)
                {
                    ValueLatch.Lock = value;
                }
            }
        }

        public double SettlingPeriodDurationInSecs
        {
            get { return m_SettlingPeriodDurationInSecs; }
            set { m_SettlingPeriodDurationInSecs = value; }
        }

        #region ILatched

        public override void Bind(HardwareManager hardwareManager)
        {
            BindBaseLatches(hardwareManager);
        }

        #endregion

        #region IGain

        public virtual double GetCurrentValue()
        {
            double value = m_CurrentValue;
            int latchValue = 0;

            // The stored m_CurrentValue is only a fallback; the result comes from the latch code
            // through GetValueMapping.
            latchValue = GetLatchValue();
            value = GetValueMapping(latchValue);

            return value;
        }

        public virtual void SetCurrentValue(double value, bool settleNow)
        {
            if (Locked)
            {
                return;
            }

            // limit the value to Min and Max
            if (value >= m_MaxValue)
            {
                value = m_MaxValue;
            }
            else if (value <= m_MinValue)
            {
                value = m_MinValue;
            }

            // Equal requests skip the write unless Sync forces it. With ratios 1, 2, 4 and 8 on
            // codes 0 to 3, a request of 16 clamps to 8 and writes code 3.
            if ((m_CurrentValue != value) || Sync)
            {
                m_CurrentLatchSetting = GetLatchMapping(value);       // see if I can set exact value

                SetLatch(m_CurrentLatchSetting);
                m_CurrentValue = value;

                // With a settling latch, only the buffers are flushed. Otherwise settleNow waits
                // out the time now, and false queues it in microseconds.
                if (SettlingInMilliSecs > 0.0)
                {
                    if (SettlingLatch == null)
                    {
                        if (settleNow)
                        {
                            FlushIoBuffers();
                            Agilent.Physics.Timing.SystemTimer.Tarry(m_SettlingInMilliSecs / 1000.0);
                        }
                        else
                        {
                            m_HadsHardwareSettling.QueueSettlingTimeuSec((uint)(m_SettlingInMilliSecs * 1000.0));
                        }
                    }
                    else
                    {
                        FlushIoBuffers();
                    }
                }
            }
        }

        public virtual int GetLatchValue()
        {
            // ReadLatchValue comes from the base class. When it is false, this returns the code
            // last written through this object.
            if (ReadLatchValue)
            {
                int latchValue = 0;
                ValueLatch.Get(ref latchValue);
                m_CurrentLatchSetting = latchValue;
            }
            return m_CurrentLatchSetting;
        }

        public virtual void SetLatchValue(int latchValue)
        {
            SetLatchValue(latchValue, false);
        }

        public virtual void SetLatchValue(int latchValue, bool settleNow)
        {
            if (Locked) return;
            // Only codes present in the table are accepted. The skip for an unchanged code
            // compares against the cached code, not a hardware read.
            if (m_ValueMap.ContainsValue(latchValue) && (m_CurrentLatchSetting != latchValue))
            {
                SetLatch(latchValue);

                if (SettlingInMilliSecs > 0.0)
                {
                    if (SettlingLatch == null)
                    {
                        if (settleNow)
                        {
                            FlushIoBuffers();
                            Agilent.Physics.Timing.SystemTimer.Tarry(m_SettlingInMilliSecs / 1000.0);
                        }
                        else
                        {
                            m_HadsHardwareSettling.QueueSettlingTimeuSec((uint)(m_SettlingInMilliSecs * 1000.0));
                        }
                    }
                    else
                    {
                        FlushIoBuffers();
                    }
                }

                // The cache and value are updated only after the write and settling, and the value
                // is derived back from the table.
                m_CurrentLatchSetting = latchValue;
                m_CurrentValue = GetValueMapping(m_CurrentLatchSetting);

            }
        }

        public virtual int GetLatchMapping(double value)
        {
            // Limits take priority over exact matches: at or above Max gives the max code, and at
            // or below Min gives the min code. A value strictly between them that is not a table
            // key keeps the cached code.
            int latchValue = m_CurrentLatchSetting;
            if (value >= m_MaxValue)
            {
                latchValue = m_MaxLatchSetting;
            }
            else if (value <= m_MinValue)
            {
                latchValue = m_MinLatchSetting;
            }
            else if (m_ValueMap.ContainsKey(value))
            {
                latchValue = m_ValueMap[value];
            }
            return latchValue;
        }

        public virtual double GetValueMapping(int latchValue)
        {
            double value = m_CurrentValue;
            // Codes are compared numerically with the limit codes, so any code above the max code
            // reads as MaxValue. Between the limits, the table is searched for the first key with
            // that code, so code 2 gives 4.0. An unmatched code returns m_CurrentValue.
            if (latchValue >= m_MaxLatchSetting)
            {
                value = m_MaxValue;
            }
            else if (latchValue <= m_MinLatchSetting)
            {
                value = m_MinValue;
            }
            else
            {
                foreach (KeyValuePair<double, int> pair in m_ValueMap)
                {
                    if (pair.Value == latchValue)
                    {
                        value = pair.Key;
                        break;
                    }
                }
            }
            return value;
        }

        #endregion

        #region our methods

        /// <summary>
        /// This is the single point where the value latch is written, so derived classes can
        /// override how a code reaches hardware.
        /// </summary>
        protected virtual void SetLatch(int latchValue)
        {
            ValueLatch.Set(latchValue);
        }

        protected void BindBaseLatches(HardwareManager hardwareManager)
        {
            ValueLatch.Bind(hardwareManager);
            // The settling latch is optional and is bound only when configured.
            if (SettlingLatch != null)
            {
                SettlingLatch.Bind(hardwareManager);
            }
        }

        protected void InitValueMap(double value, int latchValue)
        {
            // Indexer assignment means a repeated ratio replaces its earlier code instead of
            // throwing.
            m_ValueMap[value] = latchValue;
        }
        #endregion
    }
}
