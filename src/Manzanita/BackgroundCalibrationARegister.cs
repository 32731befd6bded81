/*
 * Defines a background calibration register made of sixteen unsigned latch helpers in four name
 * groups, IntMax, AddSub, Mu and Lat. It also defines a container that holds an array of such
 * registers. The register's Bind binds its base and then gives each helper one wrapper pairing the
 * manager with that register. The container forwards Bind, Synchronize and SaveState to each
 * element in index order, so every element receives the same manager, force flag or writer.
 */
using System.IO;
using System.ComponentModel;

namespace HADS.Manzanita
{
    public class BackgroundCalibrationARegister : ManzanitaRegister
    {
        /// <summary>
        /// The groups hold three IntMax, four AddSub, four Mu and five Lat fields, and all of them
        /// use UnsignedLatchHelper.
        /// </summary>
        private UnsignedLatchHelper m_intMaxGain;
        private UnsignedLatchHelper m_intMaxOffset;
        private UnsignedLatchHelper m_intMaxFlash;
        private UnsignedLatchHelper m_addSubOffset;
        private UnsignedLatchHelper m_addSubFlashRadix;
        private UnsignedLatchHelper m_addSubFlashMismatch;
        private UnsignedLatchHelper m_addSubGain;
        private UnsignedLatchHelper m_muOffset;
        private UnsignedLatchHelper m_muFlashRadix;
        private UnsignedLatchHelper m_muFlashMismatch;
        private UnsignedLatchHelper m_muGain;
        private UnsignedLatchHelper m_latGainFine;
        private UnsignedLatchHelper m_latOffsetFine;
        private UnsignedLatchHelper m_latGainCoarse;
        private UnsignedLatchHelper m_latOffsetCoarse;
        private UnsignedLatchHelper m_latFlash;

        /// <summary>
        /// Helpers are bound in declaration order through one shared wrapper built after the base
        /// binding.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            var hwWrapper = new LatchHelperHardwareManager(hwMgr, this);
            m_intMaxGain.Bind(hwWrapper);
            m_intMaxOffset.Bind(hwWrapper);
            m_intMaxFlash.Bind(hwWrapper);
            m_addSubOffset.Bind(hwWrapper);
            m_addSubFlashRadix.Bind(hwWrapper);
            m_addSubFlashMismatch.Bind(hwWrapper);
            m_addSubGain.Bind(hwWrapper);
            m_muOffset.Bind(hwWrapper);
            m_muFlashRadix.Bind(hwWrapper);
            m_muFlashMismatch.Bind(hwWrapper);
            m_muGain.Bind(hwWrapper);
            m_latGainFine.Bind(hwWrapper);
            m_latOffsetFine.Bind(hwWrapper);
            m_latGainCoarse.Bind(hwWrapper);
            m_latOffsetCoarse.Bind(hwWrapper);
            m_latFlash.Bind(hwWrapper);
        }
        public UnsignedLatchHelper IntMaxGain
        {
            get { return m_intMaxGain; }
            set { m_intMaxGain = value; }
        }
        public UnsignedLatchHelper IntMaxOffset
        {
            get { return m_intMaxOffset; }
            set { m_intMaxOffset = value; }
        }
        public UnsignedLatchHelper IntMaxFlash
        {
            get { return m_intMaxFlash; }
            set { m_intMaxFlash = value; }
        }
        public UnsignedLatchHelper AddSubOffset
        {
            get { return m_addSubOffset; }
            set { m_addSubOffset = value; }
        }
        public UnsignedLatchHelper AddSubFlashRadix
        {
            get { return m_addSubFlashRadix; }
            set { m_addSubFlashRadix = value; }
        }
        public UnsignedLatchHelper AddSubFlashMismatch
        {
            get { return m_addSubFlashMismatch; }
            set { m_addSubFlashMismatch = value; }
        }
        public UnsignedLatchHelper AddSubGain
        {
            get { return m_addSubGain; }
            set { m_addSubGain = value; }
        }
        public UnsignedLatchHelper MuOffset
        {
            get { return m_muOffset; }
            set { m_muOffset = value; }
        }
        public UnsignedLatchHelper MuFlashRadix
        {
            get { return m_muFlashRadix; }
            set { m_muFlashRadix = value; }
        }
        public UnsignedLatchHelper MuFlashMismatch
        {
            get { return m_muFlashMismatch; }
            set { m_muFlashMismatch = value; }
        }
        public UnsignedLatchHelper MuGain
        {
            get { return m_muGain; }
            set { m_muGain = value; }
        }
        public UnsignedLatchHelper LatGainFine
        {
            get { return m_latGainFine; }
            set { m_latGainFine = value; }
        }
        public UnsignedLatchHelper LatOffsetFine
        {
            get { return m_latOffsetFine; }
            set { m_latOffsetFine = value; }
        }
        public UnsignedLatchHelper LatGainCoarse
        {
            get { return m_latGainCoarse; }
            set { m_latGainCoarse = value; }
        }
        public UnsignedLatchHelper LatOffsetCoarse
        {
            get { return m_latOffsetCoarse; }
            set { m_latOffsetCoarse = value; }
        }
        public UnsignedLatchHelper LatFlash
        {
            get { return m_latFlash; }
            set { m_latFlash = value; }
        }
    }

    /// <summary>
    /// ExpandableObjectConverter lets a PropertyGrid show the container as an expandable node
    /// instead of a single text value.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class BackgroundCalibrationARegisterArr : LogicalMeasHW
    {
        /// <summary>
        /// The array must be assigned before any method below is called. A null array throws
        /// NullReferenceException, and an empty array makes every method do nothing.
        /// </summary>
        private BackgroundCalibrationARegister[] m_items;
        /// <summary>
        /// Each element gets the plain manager and builds its own wrapper in its own Bind, so no
        /// wrapper is shared across elements. This override does not call base.Bind.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            for (int i = 0; i < m_items.Length; i++)
                m_items[i].Bind(hwMgr);
        }
        public BackgroundCalibrationARegister[] Items
        {
            get { return m_items; }
            set { m_items = value; }
        }
        /// <summary>
        /// The force flag is passed unchanged to each element, from index 0 upward. An exception
        /// from one element leaves the later elements unsynchronized.
        /// </summary>
        public void Synchronize(bool force)
        {
            for (int i = 0; i < Items.Length; i++)
                Items[i].Synchronize(force);
        }

        /// <summary>
        /// All elements write to the same writer one after another, so saved output follows array
        /// order. This method neither flushes nor closes the writer.
        /// </summary>
        public void SaveState(StreamWriter sw)
        {
            for (int i = 0; i < Items.Length; i++)
                Items[i].SaveState(sw);
        }
    }

}
