/*
 * Wraps a flash ADC stage register whose only field is a signed fixed-point coefficient array. It
 * also defines an array object that forwards Bind, Synchronize, Update and SaveState to each stage
 * register in index order. Each register binds its base before binding the coefficients through a
 * wrapper that pairs the manager with the register.
 */
using Agilent.Physics;
using System.ComponentModel;

namespace HADS.Manzanita
{
    public class FlashAdcStageCoefficients : ManzanitaRegister
    {
        SignedFixedPointLatchHelperArr m_coeffs;
        public FlashAdcStageCoefficients()
        {

        }
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            LatchHelperHardwareManager lhHwMgr = new LatchHelperHardwareManager(hwMgr, this);
            m_coeffs.Bind(lhHwMgr);
        }

        public SignedFixedPointLatchHelperArr Coeffs
        {
            get { return m_coeffs; }
            set { m_coeffs = value; }
        }

    }

    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class FlashAdcStageCoefficientsArr : LogicalMeasHW
    {
        FlashAdcStageCoefficients[] m_items;

        public override void Bind(HardwareManager hwMgr)
        {
            // Bind loops through the Items property rather than the field, but both read the same
            // array, so a null array throws and an empty one does nothing.
            for (int i = 0; i < Items.Length; i++)
            {
                Items[i].Bind(hwMgr);
            }
        }

        public void Synchronize(bool force)
        {
            for (int i = 0; i < Items.Length; i++)
            {
                Items[i].Synchronize(force);
            }
        }

        public FlashAdcStageCoefficients[] Items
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
