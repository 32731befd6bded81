/*
 * Presents one hardware register as a set of latch helper objects: one read-only helper, one
 * unsigned helper for the bias bus control field, and eight unsigned plus eight on/off overload
 * helpers numbered 7 down to 0. Bind first binds the register itself to the hardware manager. It
 * then builds a single LatchHelperHardwareManager that pairs the manager with this register and
 * hands that same wrapper to all eighteen helpers. The properties only store and return helper
 * references; they never bind or synchronize anything.
 */
namespace HADS.Manzanita
{
    public class AnalogSpare2Register : ManzanitaRegister
    {
        /// <summary>
        /// Undefined is the only field here that uses ReadOnlyLatchHelper; every other field uses
        /// an unsigned or on/off helper.
        /// </summary>
        private ReadOnlyLatchHelper m_undefined;
        private UnsignedLatchHelper m_nBiasBusControl;
        /// <summary>
        /// Both overload groups are listed from index 7 down to 0, here, in Bind and in the
        /// properties. Keeping that order when editing makes a field left out of Bind easy to spot.
        /// </summary>
        private UnsignedLatchHelper m_flOverload7;
        private UnsignedLatchHelper m_flOverload6;
        private UnsignedLatchHelper m_flOverload5;
        private UnsignedLatchHelper m_flOverload4;
        private UnsignedLatchHelper m_flOverload3;
        private UnsignedLatchHelper m_flOverload2;
        private UnsignedLatchHelper m_flOverload1;
        private UnsignedLatchHelper m_flOverload0;
        /// <summary>
        /// The on/off overload helpers mirror the unsigned group one for one: each index from 7 to
        /// 0 has one of each type.
        /// </summary>
        private OnOffLatchHelper m_dsOverload7;
        private OnOffLatchHelper m_dsOverload6;
        private OnOffLatchHelper m_dsOverload5;
        private OnOffLatchHelper m_dsOverload4;
        private OnOffLatchHelper m_dsOverload3;
        private OnOffLatchHelper m_dsOverload2;
        private OnOffLatchHelper m_dsOverload1;
        private OnOffLatchHelper m_dsOverload0;

        /// <summary>
        /// A helper assigned through a setter after Bind has run has not been given the wrapper by
        /// this code. Call Bind again after replacing any helper.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            // The base register is bound to the manager before the wrapper that refers to this
            // register is built and passed on.
            base.Bind(hwMgr);
            // The wrapper combines the manager with this register, so it is built per register and
            // shared by all of this register's helpers.
            var hwWrapper = new LatchHelperHardwareManager(hwMgr, this);
            m_undefined.Bind(hwWrapper);
            m_nBiasBusControl.Bind(hwWrapper);
            m_flOverload7.Bind(hwWrapper);
            m_flOverload6.Bind(hwWrapper);
            m_flOverload5.Bind(hwWrapper);
            m_flOverload4.Bind(hwWrapper);
            m_flOverload3.Bind(hwWrapper);
            m_flOverload2.Bind(hwWrapper);
            m_flOverload1.Bind(hwWrapper);
            m_flOverload0.Bind(hwWrapper);
            m_dsOverload7.Bind(hwWrapper);
            m_dsOverload6.Bind(hwWrapper);
            m_dsOverload5.Bind(hwWrapper);
            m_dsOverload4.Bind(hwWrapper);
            m_dsOverload3.Bind(hwWrapper);
            m_dsOverload2.Bind(hwWrapper);
            m_dsOverload1.Bind(hwWrapper);
            m_dsOverload0.Bind(hwWrapper);
        }
        /// <summary>
        /// Each setter, like the others below, only replaces the stored reference and does not bind
        /// the new helper.
        /// </summary>
        public ReadOnlyLatchHelper Undefined
        {
            get { return m_undefined; }
            set { m_undefined = value; }
        }
        public UnsignedLatchHelper NBiasBusControl
        {
            get { return m_nBiasBusControl; }
            set { m_nBiasBusControl = value; }
        }
        public UnsignedLatchHelper FlOverload7
        {
            get { return m_flOverload7; }
            set { m_flOverload7 = value; }
        }
        public UnsignedLatchHelper FlOverload6
        {
            get { return m_flOverload6; }
            set { m_flOverload6 = value; }
        }
        public UnsignedLatchHelper FlOverload5
        {
            get { return m_flOverload5; }
            set { m_flOverload5 = value; }
        }
        public UnsignedLatchHelper FlOverload4
        {
            get { return m_flOverload4; }
            set { m_flOverload4 = value; }
        }
        public UnsignedLatchHelper FlOverload3
        {
            get { return m_flOverload3; }
            set { m_flOverload3 = value; }
        }
        public UnsignedLatchHelper FlOverload2
        {
            get { return m_flOverload2; }
            set { m_flOverload2 = value; }
        }
        public UnsignedLatchHelper FlOverload1
        {
            get { return m_flOverload1; }
            set { m_flOverload1 = value; }
        }
        public UnsignedLatchHelper FlOverload0
        {
            get { return m_flOverload0; }
            set { m_flOverload0 = value; }
        }
        public OnOffLatchHelper DsOverload7
        {
            get { return m_dsOverload7; }
            set { m_dsOverload7 = value; }
        }
        public OnOffLatchHelper DsOverload6
        {
            get { return m_dsOverload6; }
            set { m_dsOverload6 = value; }
        }
        public OnOffLatchHelper DsOverload5
        {
            get { return m_dsOverload5; }
            set { m_dsOverload5 = value; }
        }
        public OnOffLatchHelper DsOverload4
        {
            get { return m_dsOverload4; }
            set { m_dsOverload4 = value; }
        }
        public OnOffLatchHelper DsOverload3
        {
            get { return m_dsOverload3; }
            set { m_dsOverload3 = value; }
        }
        public OnOffLatchHelper DsOverload2
        {
            get { return m_dsOverload2; }
            set { m_dsOverload2 = value; }
        }
        public OnOffLatchHelper DsOverload1
        {
            get { return m_dsOverload1; }
            set { m_dsOverload1 = value; }
        }
        public OnOffLatchHelper DsOverload0
        {
            get { return m_dsOverload0; }
            set { m_dsOverload0 = value; }
        }
    }
}
