using System.Text;
using Agilent.Physics;

namespace HADS
{
    /// <summary>
    /// This class represents all possible segments of all
    /// possible sweeps
    /// </summary>
    /// <years>2009</years>
    public class RFPreselectorSegment
    {
        #region constructors

        /// <summary>
        /// default constructor
        /// </summary>
        public RFPreselectorSegment() : base()
        {
            // Unlike PreselectorSegment, this class stores SweepRate and PreSweepTime rather than
            // deriving them. Nothing recomputes them when the frequencies change.
            m_StartFreq = 0;
            m_StopFreq = 0;
            m_RFPreselectorActive = false;
            // The band starts as Unknown rather than the first enum value. The constructor leaves
            // the extended start step register, the step size registers and step mode at their
            // field defaults of zero and false.
            m_Band = RFPresel_BandLockEnum.Unknown;
            m_PreSweepTime = 0;
            m_SweepRate = 0;
            m_StartFreqRegister = 0;
            m_StopFreqRegister = 0;
            m_SweepRateRegister = 0; 
            m_DelayAfterINT_SWPRegister = 0;
            m_rfpreselPreampMode = false;
            m_OverloadDacValue = 0;
        }

        #endregion constructors

        #region public methods
        /// <summary>
        /// display members of the RFPreselectorSegment class
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();           

            // Band is passed without ToString, so the formatter prints the enum member name. The
            // extended start step, step size and step mode values are not printed.
            builder.AppendFormat(" Band {0} \r\n", this.Band);
            builder.AppendFormat(" DelayAfterINT_SWPRegister {0} \r\n", this.DelayAfterINT_SWPRegister.ToString());
            builder.AppendFormat(" RFPreselectorActive {0} \r\n", this.RFPreselectorActive.ToString());
            builder.AppendFormat(" PreSweepTime {0} \r\n", this.PreSweepTime.ToString());
            builder.AppendFormat(" StartFreq {0} \r\n", this.StartFreq.ToString());
            builder.AppendFormat(" StopFreq {0} \r\n", this.StopFreq.ToString());
            builder.AppendFormat(" SweepRate {0} \r\n", this.SweepRate.ToString());
            builder.AppendFormat(" Preamp Mode {0} \r\n", this.RFPreselPreampMode.ToString());
            builder.AppendFormat(" Overload Dac {0} \r\n", this.RFPreselOverloadDac.ToString());

            return builder.ToString();
        }

        #endregion public methods      

        #region public properties
        /// <summary>
        /// the hardware start frequency
        /// </summary>
        public virtual double StartFreq
        {
            get
            {
                return m_StartFreq;
            }
            set
            {
                m_StartFreq = value;
            }
        }

        /// <summary>
        /// the hardware stop frequency
        /// </summary>
        public virtual double StopFreq
        {
            get
            {
                return m_StopFreq;
            }
            set
            {
                m_StopFreq = value;
            }
        }

        /// <summary>
        /// indicates whether or not the preselector is to be active
        /// in this segment
        /// </summary>
        public virtual bool RFPreselectorActive
        {
            get
            {  
                return m_RFPreselectorActive;
            }
            set
            {
                m_RFPreselectorActive = value;
            }
        }

        /// <summary>
        /// the band to use
        /// </summary>
        public virtual RFPresel_BandLockEnum Band
        {
            get
            {
                return m_Band;
            }
            set
            {                
                m_Band = value;
            }
        }
        /// <summary>
        /// Settable property representing the ramp rate to the LO
        /// </summary>
        public virtual double SweepRate
        {
            get
            {
                return m_SweepRate;
            }
            set
            {
                // No clamping is applied here, unlike PreselectorSegment.SweepRate. The caller is
                // responsible for keeping the value within the hardware limits.
                m_SweepRate = value;
            }
        }
        /// <summary>
        /// Sesttable proprty representing the pre sweep time
        /// </summary>
        public virtual double PreSweepTime
        {
            get
            {
                return m_PreSweepTime;
            }
            set
            {
                m_PreSweepTime = value;
            }
        }
        /// <summary>
        /// the start freq register value to transfer
        /// </summary>
        public virtual uint StartFreqRegister
        {
            get
            {
                return m_StartFreqRegister;
            }
            set
            {
                m_StartFreqRegister = value;
            }
        }
        /// <summary>
        /// Settable property representing the extended start step
        /// freq register value to transfer
        /// </summary>
        public virtual uint ExtendedStartStepFreqRegister
        {
            get
            {
                return m_ExtendedStartStepFreqRegister;
            }
            set
            {
                m_ExtendedStartStepFreqRegister = value;
            }
        }
        /// <summary>
        /// the stop freq register value to transfer
        /// </summary>
        public virtual uint StopFreqRegister
        {
            get
            {
                return m_StopFreqRegister;
            }
            set
            {
                m_StopFreqRegister = value;
            }
        }
        /// <summary>
        /// The sweep rate to transfer
        /// </summary>
        public virtual uint SweepRateRegister
        {
            get
            {
                return m_SweepRateRegister;
            }
            set
            {
                m_SweepRateRegister = value;
            }
        }
        /// <summary>
        /// gets/sets the delay after int_swp register used to
        /// set the delay length after the int_swp pulse but before
        /// the A/D window
        /// </summary>
        public virtual uint DelayAfterINT_SWPRegister
        {
            get
            {
                return m_DelayAfterINT_SWPRegister;
            }
            set
            {
                m_DelayAfterINT_SWPRegister = value;
            }
        }
        /// <summary>
        /// gets/sets the RFPreselPreampMode Register 
        /// </summary>
        public virtual bool RFPreselPreampMode
        {
            get
            {
                return m_rfpreselPreampMode;
            }
            set
            {
                m_rfpreselPreampMode = value;
            }
        }
        /// <summary>
        /// gets/sets the overload Dac Value for setting the DAC Bandwidth.
        /// Used in conjunction with RFPreselDigitalAttenuator
        /// </summary>
        public virtual int RFPreselOverloadDac
        {
            get
            {
                return m_OverloadDacValue;
            }
            set
            {
                m_OverloadDacValue = value;
            }
        }
        /// <summary>
        /// indicates whether step mode is enabled
        /// </summary>
        public bool IsStepModeEnable
        {
            get
            {
                return m_stepModeEnable;
            }
            set
            {
                // This property is not virtual, unlike the other members, so derived classes
                // cannot override it.
                m_stepModeEnable = value;
            }
        }
        /// <summary>
        /// the most significant bits of the step frequency will be loaded into FPGA for a RF preselector stepped sweep and will not change for the life time of instrument
        /// </summary>
        public virtual uint StepSizeMSBRegister
        {
            get
            {
                return m_StepSizeMSBRegister;
            }
            set
            {
                m_StepSizeMSBRegister = value;
            }
        }
        /// <summary>
        /// the least significant bits of the step frequency will be loaded FPGA for a RF preselector stepped sweep and will not change for the life time of instrument
        /// </summary>
        public virtual uint StepSizeLSBRegister
        {
            get
            {
                return m_StepSizeLSBRegister;
            }
            set
            {
                m_StepSizeLSBRegister = value;
            }
        }
        #endregion public properties

        #region private members
        private double m_StartFreq = 0;
        private double m_StopFreq = 0;
        private double m_SweepRate = 0;
        private double m_PreSweepTime = 0;
        private uint m_StartFreqRegister = 0;
        private uint m_StopFreqRegister = 0;
        private uint m_SweepRateRegister = 0;
        private uint m_DelayAfterINT_SWPRegister = 0;
        /// <summary>
        /// This field has no explicit initializer, but as a uint field it still defaults to zero.
        /// </summary>
        private uint m_ExtendedStartStepFreqRegister;
        private uint m_StepSizeLSBRegister = 0;
        private uint m_StepSizeMSBRegister = 0;

        private bool m_RFPreselectorActive = false;
        private bool m_rfpreselPreampMode = false;
        private bool m_stepModeEnable = false;
        private int m_OverloadDacValue = 0;
        /// <summary>
        /// With no initializer this field would hold the enum's zero value. The constructor sets it
        /// to Unknown.
        /// </summary>
        private RFPresel_BandLockEnum m_Band;

        #endregion private members
    }
}
