/*
 * Defines a chop filter control register with signed fixed-point coefficient arrays, a single FIR
 * coefficient, unsigned IIR shift values and two on/off bypass switches. It also defines a
 * container over an array of these registers. The register's Bind binds its base and then gives
 * all seven helpers one wrapper tied to this register. The container forwards Bind, Synchronize
 * and SaveState to each element in array order.
 */
using System.IO;
using System.ComponentModel;

namespace HADS.Manzanita
{
    public class ChopFilterControlRegister : ManzanitaRegister
    {
        /// <summary>
        /// Unshared and shared coefficient sets are stored as separate fixed-point arrays that are
        /// bound with one call each.
        /// </summary>
        private SignedFixedPointLatchHelperArr m_unsharedCoeffs;
        private SignedFixedPointLatchHelperArr m_sharedCoeffs;
        private OnOffLatchHelper m_fullRateBypass;
        private SignedFixedPointLatchHelperArr m_iirkCoeff;
        /// <summary>
        /// FirCoeff is a single fixed-point helper, unlike the other coefficient fields, which are
        /// arrays.
        /// </summary>
        private SignedFixedPointLatchHelper m_firCoeff;
        private UnsignedLatchHelperArr m_iirShiftTc;
        private OnOffLatchHelper m_sliceRateBypass;
        public SignedFixedPointLatchHelperArr UnsharedCoeffs
        {
            get { return m_unsharedCoeffs; }
            set { m_unsharedCoeffs = value; }
        }
        public SignedFixedPointLatchHelperArr SharedCoeffs
        {
            get { return m_sharedCoeffs; }
            set { m_sharedCoeffs = value; }
        }
        public OnOffLatchHelper FullRateBypass
        {
            get { return m_fullRateBypass; }
            set { m_fullRateBypass = value; }
        }
        public SignedFixedPointLatchHelperArr IirkCoeff
        {
            get { return m_iirkCoeff; }
            set { m_iirkCoeff = value; }
        }
        public SignedFixedPointLatchHelper FirCoeff
        {
            get { return m_firCoeff; }
            set { m_firCoeff = value; }
        }
        public UnsignedLatchHelperArr IirShiftTc
        {
            get { return m_iirShiftTc; }
            set { m_iirShiftTc = value; }
        }
        public OnOffLatchHelper SliceRateBypass
        {
            get { return m_sliceRateBypass; }
            set { m_sliceRateBypass = value; }
        }

        /// <summary>
        /// Bind comes after the properties in this class, but it follows the same sequence: base
        /// binding, one wrapper, then each helper in declaration order.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            var hwWrapper = new LatchHelperHardwareManager(hwMgr, this);
            m_unsharedCoeffs.Bind(hwWrapper);
            m_sharedCoeffs.Bind(hwWrapper);
            m_fullRateBypass.Bind(hwWrapper);
            m_iirkCoeff.Bind(hwWrapper);
            m_firCoeff.Bind(hwWrapper);
            m_iirShiftTc.Bind(hwWrapper);
            m_sliceRateBypass.Bind(hwWrapper);
        }
    }

    /// <summary>
    /// The converter makes the container expandable in a PropertyGrid.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class ChopFilterControlRegisterArr : LogicalMeasHW
    {
        private ChopFilterControlRegister[] m_items;
        public ChopFilterControlRegister[] Items
        {
            get { return m_items; }
            set { m_items = value; }
        }

        /// <summary>
        /// The foreach loop throws NullReferenceException if Items is null. A null element stops
        /// the loop, leaving the later elements unbound.
        /// </summary>
        public override void Bind(HardwareManager hardwareManager)
        {
            foreach (ChopFilterControlRegister reg in Items)
            {
                reg.Bind(hardwareManager);
            }
        }

        /// <summary>
        /// Elements are synchronized in array order with the same force flag.
        /// </summary>
        public void Synchronize(bool force)
        {
            foreach (ChopFilterControlRegister reg in Items)
            {
                reg.Synchronize(force);
            }
        }

        /// <summary>
        /// The index loop visits elements in the same order as the foreach loops above, so saved
        /// output follows array order.
        /// </summary>
        public void SaveState(StreamWriter sw)
        {
            for (int i=0; i < Items.Length; i++)
                Items[i].SaveState(sw);
        } 
    }
}
