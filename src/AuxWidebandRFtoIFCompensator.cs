/*
 * Wires flatness correction to an auxiliary wideband IF receiver looked up by ReceiverName. ReBind
 * clears both correction delegates, then sets them and the filter size only when that hardware is
 * found, and returns whether it was. Init sizes m_RfIfCorrection from that filter size.
 */
namespace HADS
{
    public class AuxWidebandRFtoIFCompensator : WidebandRFtoIFCompensator
    {
        private int m_filterSize;

        protected AuxWidebandRFtoIFCompensator(bool addVWBands) : base(addVWBands)
        {
        }

        public AuxWidebandRFtoIFCompensator() : this(false)
        {
        }

        public override bool BindReceiver(ReceiverApiWrapper receiver)
        {
            // Accepts any receiver without using it.
            return true;
        }

        public override void Init()
        {
            // Zero-length unless a ReBind that found the receiver ran earlier.
            this.m_RfIfCorrection = new double[this.m_filterSize];
        }

        public override bool ReBind(HardwareManager hardwareManager)
        {
            this.addCorrection = null;
            this.removeCorrection = null;
            HADS.SigAcq.AuxWBDIFReceiver hardware = hardwareManager.GetHardware(this.ReceiverName) as HADS.SigAcq.AuxWBDIFReceiver;
            if (hardware != null)
            {
                this.addCorrection = new WidebandRFtoIFCompensator.ProcessCorrection(hardware.AddFlatnessCorrection);
                this.removeCorrection = new WidebandRFtoIFCompensator.ProcessCorrection(hardware.RemoveFlatnessCorrection);
                this.m_filterSize = hardware.CorrectionFilterSize;
            }
            return (hardware != null);
        }
    }
}
