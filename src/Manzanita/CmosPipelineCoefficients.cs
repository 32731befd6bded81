/*
 * Exposes one register's pipeline coefficient array, gain and offset as signed fixed-point
 * helpers. It also groups several such registers into an array object that forwards Bind,
 * Synchronize, Update and SaveState to each element in index order. On Bind, each register binds
 * its base first and then its three helpers.
 */
using Agilent.Physics;
using System.ComponentModel;

namespace HADS.Manzanita
{
    public class CmosPipelineCoefficients : ManzanitaRegister
    {
        SignedFixedPointLatchHelperArr m_coeffs;
        SignedFixedPointLatchHelper m_gain;
        SignedFixedPointLatchHelper m_offset;

        public CmosPipelineCoefficients()
        {

        }
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            // All three helpers are bound through this one wrapper, which pairs the hardware
            // manager with this register.
            LatchHelperHardwareManager lhHwMgr = new LatchHelperHardwareManager(hwMgr, this);
            m_coeffs.Bind(lhHwMgr);
            m_gain.Bind(lhHwMgr);
            m_offset.Bind(lhHwMgr);
        }

        public SignedFixedPointLatchHelperArr Coeffs
        {
            get { return m_coeffs; }
            set { m_coeffs = value; }
        }
        public SignedFixedPointLatchHelper Gain
        {
            get { return m_gain; }
            set { m_gain = value; }
        }
        public SignedFixedPointLatchHelper Offset
        {
            get { return m_offset; }
            set { m_offset = value; }
        }

    }

    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class CmosPipelineCoefficientsArr : LogicalMeasHW
    {
        CmosPipelineCoefficients[] m_items;

        public override void Bind(HardwareManager hwMgr)
        {
            // An empty array binds nothing, and Items must be assigned first because reading
            // Length on a null array throws.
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

        public CmosPipelineCoefficients[] Items
        {
            get { return m_items; }
            set { m_items = value; }
        }
        public void Update()
        {
            for (int i = 0; i < Items.Length; i++)
            {
                Items[i].Update();
            }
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
