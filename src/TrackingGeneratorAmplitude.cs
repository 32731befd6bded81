using Agilent.SAPhysics.AlignCommon;
using Agilent.SAPhysics.AlignCommon.Interfaces;
using Agilent.SAPhysics;
using HwMgr;

namespace HADS
{
    /// <summary>
    ///  Encapsulates the Tracking Generator Amplitude Physics time based Logical Hardware element
    /// </summary>
    /// <version date ="20-Aug-2009" name="gVcFileB.17.21">
    /// <govdoc>None</govdoc>
    /// <momel>
    /// <legacy>PSA_4.0.0017</legacy>
    /// <created on="20-Aug-2009">20-Aug-2009</created>
    /// <real>
    /// <function> init </function>
    /// <function> bind </function>
    /// <function> set ATTValue</function>
    /// <real>
    /// </momel>
    /// <cpp file="none"></cpp>
    /// </version>
    public class TrackingGeneratorAmplitude : LogicalMeasHW
    {
        #region Public members
        /// <summary>
        /// Controls the TrackingGenerator Amplitude
        /// </summary>
        public Latch ATTControlAllLatch;
        #endregion

        #region Private members
        /// <summary>
        /// Reads the TrackingGenerator Amplitude value
        /// </summary>
        private uint m_AttValue;

        #endregion
        #region Public Properties
        /// <summary>
        /// Constructor to Initialize  Variables
        /// </summary>
        public TrackingGeneratorAmplitude()
        {
            // 31 is the starting state, so the first set to 31 writes nothing to the latch.
            m_AttValue = 31;
        }

        /// <summary>
        /// Set or Read the TrackingGenerator Amplitude value  
        /// </summary>
        public virtual uint AttValue
        {
            get
            {
                return m_AttValue;
            }
            // Values above 31 are clamped to 31. Setting 31 only records the value and never
            // writes the latch. Each of 0 to 30 is split into binary weights placed in the top
            // five bits, with 8 in bit 3, 16 in bit 4, 4 in bit 5, 2 in bit 6 and 1 in bit 7. For
            // example, 13 = 8+4+1 gives 0x08|0x20|0x80 = 0xA8.
            set
            {
                byte a_atten = 0x00, att1 = 0x00, att2 = 0x00, att4 = 0x00, att8 = 0x00, att16 = 0x00;

                if (value > 31u)
                {
                    value = 31u;
                }
                if (m_AttValue != value)
                {
                    if (value < 31u)
                    {
                        a_atten = (byte)value;
                        att16 = (byte)(a_atten / 16);
                        a_atten = (byte)(a_atten % 16);
                        att8 = (byte)(a_atten / 8);
                        a_atten = (byte)(a_atten % 8);
                        att4 = (byte)(a_atten / 4);
                        a_atten = (byte)(a_atten % 4);
                        att2 = (byte)(a_atten / 2);
                        a_atten = (byte)(a_atten % 2);
                        att1 = (byte)(a_atten / 1);
                        a_atten = (byte)(0xF8 & ((att1 << 7) | (att2 << 6) | (att4 << 5) | (att16 << 4) | (att8 << 3)));
                        // 0xF8 is written before the target value each time, so the latch always
                        // passes through all-bits-set first.
                        ATTControlAllLatch.Set(0xF8);
                        ATTControlAllLatch.Set(a_atten);
                    }
                    m_AttValue = value;
                }
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Perform the binding of all LogicalHardware objects that are used in this class.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            this.ATTControlAllLatch.Bind(hwMgr);
        }

        /// <summary>
        /// Initialize Hardware that provides control to TrackingGenerator Amplitude's physics time based value with software.
        /// </summary>
        public override void Init()
        {

        }

        #endregion
    }
}
