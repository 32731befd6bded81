using System;
using Agilent.SAPhysics;
using Agilent.Physics;

namespace HADS.Manzanita
{
    /// <summary>
    /// Manzanita register declarations
    /// </summary>
    public class RadixConverterStaticCoefficients : ManzanitaRegister
    {
        /// <summary>
        /// The latch helper fields start null and must be assigned through their properties before
        /// Bind is called, or Bind throws a NullReferenceException.
        /// </summary>
        public RadixConverterStaticCoefficients()
            : base()
        {
        }

        /// <summary>
        /// Holds the static coefficient latches; Bind passes them the latch helper manager built
        /// for this register.
        /// </summary>
        private SignedFixedPointLatchHelperArr m_stCoeffs;
        public SignedFixedPointLatchHelperArr StCoeffs
        {
            get { return m_stCoeffs; }
            set { m_stCoeffs = value; }
        }

        private SignedFixedPointLatchHelper m_stOffset;
        public SignedFixedPointLatchHelper StOffset
        {
            get { return m_stOffset; }
            set { m_stOffset = value; }
        }

        /// <summary>
        /// Bind all registers to the appropriate address and bit widths
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            // Bind the parent registers as necessary
            base.Bind(hwMgr);

            // Create a latch helper HW based HWM
            LatchHelperHardwareManager latchHelperHwMgr = new LatchHelperHardwareManager(hwMgr, this);

            // Bind each LatchHelper object with the correct address and bits
            m_stCoeffs.Bind(latchHelperHwMgr);
            // Coefficients bind before the offset; both share one latch helper manager tied to
            // this register.
            m_stOffset.Bind(latchHelperHwMgr);
        }
    }

    /// <summary>
    /// Container for a Radix Converter state's Static Coefficients 
    /// This is necessary for external access because it contains more than one Meas HW register, and will be bound as such
    /// </summary>
    [System.ComponentModel.TypeConverterAttribute(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class RadixConverterStaticCoefficientsArr : LogicalMeasHW
    {
        /// <summary>
        /// Bind, Synchronize and SaveState all walk this array in index order, so Items must be set
        /// before any of them runs.
        /// </summary>
        private RadixConverterStaticCoefficients[] m_items;
        /// <summary>
        /// Each element binds against the caller's hardware manager directly, since this container
        /// is not a register and has no latch helper manager of its own.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            for (int i = 0; i < (m_items).Length; i++)
            {
                (m_items)[i].Bind(hwMgr);
            }
        }

        /// <summary>
        /// Passes the force flag to every element in index order.
        /// </summary>
        public void Synchronize(bool force)
        {
            for (int i = 0; i < Items.Length; i++)
            {
                Items[i].Synchronize(force);
            }
        }
        public RadixConverterStaticCoefficients[] Items
        {
            get { return m_items; }
            set { m_items = value; }
        }

        /// <summary>
        /// Elements write their state to the same writer in index order, so the saved layout
        /// follows the order of Items.
        /// </summary>
        public void SaveState(System.IO.StreamWriter sw)
        {
            for (int i = 0; i < Items.Length; i++)
            {
                Items[i].SaveState(sw);
            }
        }
    }

    /// <summary>
    /// Manzanita Raw Data Mode register
    /// </summary>
    public class RawDataModeRegister : ManzanitaRegister
    {
        /// <summary>
        /// RawDataEn must be assigned before Bind is called.
        /// </summary>
        public RawDataModeRegister()
            : base()
        {
        }

        /// <summary>
        /// The raw data enable is the only latch bound by this register.
        /// </summary>
        private OnOffLatchHelper m_rawDataEn;
        public OnOffLatchHelper RawDataEn
        {
            get { return m_rawDataEn; }
            set { m_rawDataEn = value; }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);

            // Create a HWM
            LatchHelperHardwareManager latchHelperHwMgr = new LatchHelperHardwareManager(hwMgr, this);

            // bind each part of this register with that HWM
            m_rawDataEn.Bind(latchHelperHwMgr);
        }
    }

    /// <summary>
    /// Manzanita Timing Filter register
    /// </summary>
    public class TimingFilterRegister : ManzanitaRegister
    {
        /// <summary>
        /// Coeffs must be assigned before Bind is called.
        /// </summary>
        public TimingFilterRegister()
            : base()
        {
        }

        private SignedFixedPointLatchHelperArr m_coeffs;
        public SignedFixedPointLatchHelperArr Coeffs
        {
            get { return m_coeffs; }
            set { m_coeffs = value; }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);

            // Create a HWM
            LatchHelperHardwareManager latchHelperHwMgr = new LatchHelperHardwareManager(hwMgr, this);

            // bind each part of this register with that HWM
            m_coeffs.Bind(latchHelperHwMgr);
        }
    }
}
