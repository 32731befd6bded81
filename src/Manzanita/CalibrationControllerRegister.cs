/*
 * Presents a calibration controller register as five on/off enable fields: three
 * OnOffLatchHelperArr arrays for gain, offset and flash radix, and two OnOffLatchHelperMat fields
 * for flash mismatch and CMOS radix. Bind binds the base register and then passes one wrapper,
 * pairing the manager with this register, to each field.
 */
namespace HADS.Manzanita
{
    public class CalibrationControllerRegister : ManzanitaRegister
    {
        private OnOffLatchHelperArr m_gainEn;
        private OnOffLatchHelperArr m_offsetEn;
        private OnOffLatchHelperArr m_flashRadixEn;
        /// <summary>
        /// The two matrix fields are bound with one call each, like the arrays, so the helper type
        /// handles its own elements.
        /// </summary>
        private OnOffLatchHelperMat m_flashMismatchEn;
        private OnOffLatchHelperMat m_cmosRadixEn;

        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            var hwWrapper = new LatchHelperHardwareManager(hwMgr, this);
            m_gainEn.Bind(hwWrapper);
            m_offsetEn.Bind(hwWrapper);
            m_flashRadixEn.Bind(hwWrapper);
            m_flashMismatchEn.Bind(hwWrapper);
            m_cmosRadixEn.Bind(hwWrapper);
        }
        public OnOffLatchHelperArr GainEn
        {
            get { return m_gainEn; }
            set { m_gainEn = value; }
        }
        public OnOffLatchHelperArr OffsetEn
        {
            get { return m_offsetEn; }
            set { m_offsetEn = value; }
        }
        public OnOffLatchHelperArr FlashRadixEn
        {
            get { return m_flashRadixEn; }
            set { m_flashRadixEn = value; }
        }
        public OnOffLatchHelperMat FlashMismatchEn
        {
            get { return m_flashMismatchEn; }
            set { m_flashMismatchEn = value; }
        }
        public OnOffLatchHelperMat CmosRadixEn
        {
            get { return m_cmosRadixEn; }
            set { m_cmosRadixEn = value; }
        }
    }
}
