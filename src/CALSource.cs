using System;
using System.Collections;

using Agilent.SAPhysics.CRFSPlay;
using Agilent.Physics;
using HADS.CALSourceEnums;

using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    /// <summary>
    /// The abstract class for the calsource.  This class acts as a common interface for the CAL
    /// source sub classes.
    /// </summary>
    public abstract class CALSource : SweptLogicalMeasHW
    {
        // Protected members.
        //
        protected Int32 m_DACValue = 0;
        /// <summary>
        /// Base implementation: the properties store values only. Subclasses override them to touch
        /// hardware, so restore order matters for them.
        /// </summary>
        protected Boolean m_CALSourceRFOn;
        protected Boolean m_TrackingGeneratorRFOn;
        protected Double m_OutputFrequency;
        protected CALSourceInformation m_CALSourceInformation;
        protected AttenuatorEnum m_AttenuatorValue;

        /// <summary>
        /// CALSource Rf is on or not.
        /// </summary>
        public virtual Boolean CALSourceRFOn
        {
            get
            {
                return m_CALSourceRFOn;
            }
            set
            {
                m_CALSourceRFOn = value;
            }
        }

        /// <summary>
        /// TrackingGenerator Rf is on or not.
        /// </summary>
        public virtual Boolean TrackingGeneratorRFOn
        {
            get
            {
                return m_TrackingGeneratorRFOn;
            }
            set
            {
                m_TrackingGeneratorRFOn = value;
            }
        }

        /// <summary>
        /// Returns the DAC value.
        /// </summary>
        public virtual Int32 DACValue
        {
            get
            {
                return m_DACValue;
            }
            set
            {
                m_DACValue = value;
            }
        }

        /// <summary>
        /// Returns the OutputFrequency.
        /// </summary>
        public virtual Double OutputFrequency
        {
            get
            {
                return m_OutputFrequency;
            }
            set
            {
                m_OutputFrequency = value;
            }
        }

        /// <summary>
        /// The attenuator amount.
        /// </summary>
        public virtual AttenuatorEnum AttenuatorValue
        {
            get
            {
                return m_AttenuatorValue;
            }
            set
            {
                m_AttenuatorValue = value;
            }
        }

        public CALSource()
        {
            m_CALSourceRFOn = false;
            m_TrackingGeneratorRFOn = false;
            m_CALSourceInformation = new CALSourceInformation();
        }

        // IHardwareCommon overrides
        //
        public override void Init()
        {
        }

        public override void Bind(HardwareManager hwMgr)
        {
        }

        // ISweepedLogicalMeasHW overrides
        public override void SetupSweep(double startFrequency, double stopFrequency,
                                        double sweepTime, int nBuckets)
        {
        }

        public override void Tune(double centerFrequency)
        {
        }

        /// <summary>
        /// Snapshots the properties into m_CALSourceInformation. Each call overwrites the previous
        /// snapshot.
        /// </summary>
        public virtual void SaveCurrentState()
        {
            m_CALSourceInformation.CSRFOn = CALSourceRFOn;
            m_CALSourceInformation.TGRFOn = TrackingGeneratorRFOn;
            m_CALSourceInformation.OutputFreq = OutputFrequency;
            m_CALSourceInformation.CALSourceDACValue = DACValue;
            m_CALSourceInformation.AttenuatorValue = AttenuatorValue;
        }

        public virtual void RecallCurrentState()
        {
            // When CAL RF was on, it is turned off first, the other settings are applied, and CAL
            // RF is turned back on last. This way the output comes up only after frequency, DAC
            // and attenuator are set.
            if (m_CALSourceInformation.CSRFOn == true)
            {
                CALSourceRFOn = false;
                TrackingGeneratorRFOn = m_CALSourceInformation.TGRFOn;
                OutputFrequency = m_CALSourceInformation.OutputFreq;
                DACValue = m_CALSourceInformation.CALSourceDACValue;
                AttenuatorValue = m_CALSourceInformation.AttenuatorValue;
                CALSourceRFOn = m_CALSourceInformation.CSRFOn;
            }
            else
            {
                // When CAL RF was off, the tracking generator RF is held off while the settings
                // are applied and restored last.
                TrackingGeneratorRFOn = false;
                CALSourceRFOn = m_CALSourceInformation.CSRFOn;
                OutputFrequency = m_CALSourceInformation.OutputFreq;
                DACValue = m_CALSourceInformation.CALSourceDACValue;
                AttenuatorValue = m_CALSourceInformation.AttenuatorValue;
                TrackingGeneratorRFOn = m_CALSourceInformation.TGRFOn;
            }
        }

        /// <summary>
        /// This function sets the CALSource latched PLL register.
        /// </summary>
        public virtual void SetPLLRegisterLatch(PllRegister register)
        {
        }

        /// <summary>
        /// This function sets the CALSource latched DAC management.
        /// </summary>
        public virtual void SetDACValueLatch(int value)
        {
        }

        /// <summary>
        /// This function updates the CALSource flash memory.
        /// </summary>
        public virtual void UpdateFlash(int calFileNumber, ArrayList calDataList)
        {
        }

        /// <summary>
        /// This function updates a data file from the CALSource flash memory.
        /// </summary>
        public virtual void UpdateDataFileFromFlash(string dataFile)
        {
        }

        public virtual void SetupInterruptRegister()
        {
        }

        /// <summary>
        /// Toronado interrupt service routine.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="ev"></param>
        public virtual void StatusInterrupt(object obj, EventArgs ev)
        {
        }

        /// <summary>
        /// Decide if we need to use the CAL source doubler.
        /// </summary>
        /// <param name="outFrequency"></param>
        /// <returns></returns>
        public virtual Boolean GetDoublerMode(double outFrequency)
        {
            return false;
        }

        /// <summary>
        /// Read the desired cal parameters from a cal file.
        /// </summary>
        public virtual ArrayList GetCalDataFromFile(int calFileNumber, BasicCalFile file)
        {
            return new ArrayList();
        }

        /// <summary>
        /// This function returns the PLL register data, using the synthetizer Vco frequency.
        /// </summary>
        public virtual PllRegister GetPllRegisterData(uint Icp, double vcoFrequency)
        {
            // The base implementation returns a fixed R2 and ignores Icp and vcoFrequency.
            return new PllRegister(256049154);
        }

        /// <summary>
        /// This virtual methods returns the CAL source DAC current setting.
        /// </summary>
        public virtual CurrentSettingEnum GetCurrentSetting(double vcoFrequency)
        {
            return CurrentSettingEnum.InvalidSetting;
        }

        /// <summary>
        /// This virtual method returns the CAL source divider mode for the output frequency.
        /// </summary>
        public virtual DividerModeEnum GetDividerMode(double outFrequency)
        {
            return DividerModeEnum.Invalid;
        }
    }
}
