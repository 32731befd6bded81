/*
 * Holds one trigger output's requested settings: data type, trigger source, output type, polarity
 * and PXI line index. The manager copies requests into these objects with copyFrom, and Equals and
 * GetHashCode compare all five fields, so two configs are equal only when every setting matches.
 */
using System;

namespace HADS
{
    /// <summary>
    /// Marked serializable so the runtime serializer can copy all of its fields, including the
    /// un-attributed index field.
    /// </summary>
    [Serializable()]
    public class TriggerOutConfig
    {
        /// <summary>
        /// The manager uses this value to pick which router receives the trigger settings.
        /// </summary>
        public enum TriggerOutDataType
        {
            SweptBuckets = 0,
            IQPairs = 1,
            FreqCount = 2,
            BBIQ = 3,
            WBIQ = 4,
            ListSequence = 5
        };

        private HADS.TriggerOutConfig.TriggerOutDataType m_TriggerOutDataSetting;
        private Agilent.Physics.TriggerSource m_TriggerSourceSetting;
        private Agilent.Physics.TriggerOutType m_TriggerOutSetting;
        private Agilent.Physics.TriggerOutPolarity m_TriggerOutPolaritySetting;
        /// <summary>
        /// Default -1 means no PXI line; the Toronado router keeps the PXI output disabled for -1.
        /// </summary>
        int m_PxiTriggerOutputIndex;


        public TriggerOutConfig()
        {
            m_TriggerOutDataSetting = HADS.TriggerOutConfig.TriggerOutDataType.IQPairs;
            m_TriggerSourceSetting = Agilent.Physics.TriggerSource.InternalSweep;
            m_TriggerOutSetting = Agilent.Physics.TriggerOutType.TriggerOutHardwareReset;
            m_TriggerOutPolaritySetting = Agilent.Physics.TriggerOutPolarity.Normal;
            m_PxiTriggerOutputIndex = -1;
        }

        public HADS.TriggerOutConfig.TriggerOutDataType TriggerOutDataSetting
        {
            set { m_TriggerOutDataSetting = value; }
            get { return (m_TriggerOutDataSetting); }
        }

        public Agilent.Physics.TriggerSource TriggerSourceSetting
        {
            set { m_TriggerSourceSetting = value; }
            get { return (m_TriggerSourceSetting); }
        }

        public Agilent.Physics.TriggerOutType TriggerOutSetting
        {
            set { m_TriggerOutSetting = value; }
            get { return (m_TriggerOutSetting); }
        }

        public Agilent.Physics.TriggerOutPolarity TriggerOutPolaritySetting
        {
            set { m_TriggerOutPolaritySetting = value; }
            get { return (m_TriggerOutPolaritySetting); }
        }

        public int PxiTriggerOutputIndex
        {
            set { m_PxiTriggerOutputIndex = value; }
            get { return (m_PxiTriggerOutputIndex); }
        }

        /// <summary>
        /// True when the output carries the front end's auto-matching trigger.
        /// </summary>
        public bool AutomatchingEnabled
        {
            get { return (m_TriggerSourceSetting == Agilent.Physics.TriggerSource.FeAutoMatching); }
        }

        /// <summary>
        /// Copies all five fields, so the target's Equals result matches the source afterwards; a
        /// null source leaves the target unchanged.
        /// </summary>
        public void copyFrom(TriggerOutConfig source)
        {
            if(source != null)
            {
                m_TriggerOutDataSetting = source.m_TriggerOutDataSetting;
                m_TriggerSourceSetting = source.m_TriggerSourceSetting;
                m_TriggerOutSetting = source.m_TriggerOutSetting;
                m_TriggerOutPolaritySetting = source.m_TriggerOutPolaritySetting;
                m_PxiTriggerOutputIndex = source.m_PxiTriggerOutputIndex;
            }
        }

        /// <summary>
        /// A null argument or one of another type gives false; otherwise the result is true only if
        /// all five fields match.
        /// </summary>
        public override bool Equals(object arg)
        {
            TriggerOutConfig tempITrigOutConfig = arg as TriggerOutConfig;

            if (tempITrigOutConfig == null)
            {
                return false;
            }

            return
                (this.m_TriggerOutDataSetting == tempITrigOutConfig.m_TriggerOutDataSetting) &&
                (this.m_TriggerSourceSetting == tempITrigOutConfig.m_TriggerSourceSetting) &&
                (this.m_TriggerOutSetting == tempITrigOutConfig.m_TriggerOutSetting) &&
                (this.m_TriggerOutPolaritySetting == tempITrigOutConfig.m_TriggerOutPolaritySetting) &&
                (this.m_PxiTriggerOutputIndex == tempITrigOutConfig.m_PxiTriggerOutputIndex);
        }

        public override Int32 GetHashCode()
        {
            // Packs the fields at bit offsets 0, 4, 12, 20 and 28; it reads the same fields as
            // Equals, so equal configs hash alike. With the default index of -1 the last shift
            // sets the top four bits.
            return ((int)this.m_TriggerOutDataSetting |
                ((int)this.m_TriggerSourceSetting << 4) |
                ((int)this.m_TriggerOutSetting << (12)) |
                ((int)this.m_TriggerOutPolaritySetting << (20)) |
                (this.m_PxiTriggerOutputIndex << (28)));
        }

    };






}
