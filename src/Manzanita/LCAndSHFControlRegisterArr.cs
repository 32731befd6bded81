using Agilent.Physics;
using System.ComponentModel;

namespace HADS.Manzanita
{
    [TypeConverter(typeof(ExpandableObjectConverter))]
        public class LCAndSHFControlRegisterArr : LogicalMeasHW
    {
        protected LCAndSHFControlRegister[] m_items;

        /// <summary>
        /// An empty array binds nothing, and a null one throws.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            for (int i = 0; i < m_items.Length; i++)
            {
                m_items[i].Bind(hwMgr);
            }
        }

        public void Synchronize(bool force)
        {
            for (int i = 0; i < Items.Length; i++)
            {
                Items[i].Synchronize(force);
            }
        }

        /// <summary>
        /// Rev2Arr shares this backing array, so a Rev2 array assigned there is returned here too.
        /// </summary>
        public LCAndSHFControlRegister[] Items
        {
            get { return m_items; }
            set { m_items = value; }
        }
        public void SaveState(System.IO.StreamWriter sw)
        {
            for (int i = 0; i < Items.Length; i++)
            {
                Items[i].SaveState(sw);
            }
        }
    }

}
