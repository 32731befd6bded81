/*
 * Defines a register whose four fields are all UnsignedLatchHelperArr, grouped by stage as IntMax,
 * AddSub, Mu and Lat. It also defines a container that binds, synchronizes and saves an array of
 * these registers in index order. Each register binds its base and then hands its arrays one
 * wrapper pairing the manager with that register.
 */
using System.IO;

namespace HADS.Manzanita
{
    public class BackgroundCalibrationBRegister : ManzanitaRegister
    {
        /// <summary>
        /// Each field here is a whole array of helpers, yet Bind handles each field with a single
        /// call.
        /// </summary>
        private UnsignedLatchHelperArr m_intMaxBeStg;
        private UnsignedLatchHelperArr m_addSubStgRadix;
        private UnsignedLatchHelperArr m_muBeStgRadix;
        private UnsignedLatchHelperArr m_latBeStgRadix;

        /// <summary>
        /// The four arrays are bound in declaration order after the base binding.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            var hwWrapper = new LatchHelperHardwareManager(hwMgr, this);
            m_intMaxBeStg.Bind(hwWrapper);
            m_addSubStgRadix.Bind(hwWrapper);
            m_muBeStgRadix.Bind(hwWrapper);
            m_latBeStgRadix.Bind(hwWrapper);
        }
        public UnsignedLatchHelperArr IntMaxBEStg
        {
            get { return m_intMaxBeStg; }
            set { m_intMaxBeStg = value; }
        }
        public UnsignedLatchHelperArr AddSubStgRadix
        {
            get { return m_addSubStgRadix; }
            set { m_addSubStgRadix = value; }
        }
        public UnsignedLatchHelperArr MuBEStgRadix
        {
            get { return m_muBeStgRadix; }
            set { m_muBeStgRadix = value; }
        }
        public UnsignedLatchHelperArr LatBEStgRadix
        {
            get { return m_latBeStgRadix; }
            set { m_latBeStgRadix = value; }
        }
    }

    /// <summary>
    /// This container follows the same pattern as the A-register container: a null array throws, an
    /// empty array is a no-op, and elements are visited from index 0 upward.
    /// </summary>
    [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class BackgroundCalibrationBRegisterArr : LogicalMeasHW
    {
        private BackgroundCalibrationBRegister[] m_items;
        public override void Bind(HardwareManager hwMgr)
        {
            for (int i = 0; i < m_items.Length; i++)
                m_items[i].Bind(hwMgr);
        }
        public BackgroundCalibrationBRegister[] Items
        {
            get { return m_items; }
            set { m_items = value; }
        }
        public void Synchronize(bool force)
        {
            for (int i = 0; i < Items.Length; i++)
                Items[i].Synchronize(force);
        }

        /// <summary>
        /// Elements append to the shared writer in index order, so the order of the saved state
        /// matches the array order.
        /// </summary>
        public void SaveState(StreamWriter sw)
        {
            for (int i = 0; i < Items.Length; i++)
                Items[i].SaveState(sw);
        }
    }

}
