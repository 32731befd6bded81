using Agilent.Physics;
using Agilent.Physics.AgilentCardCage.DriverWrapper.WI5CMD2.Structs;
using Agilent.Physics.AgilentCardCage.DriverWrapper.ToronadoMD2.Enums;
using Agilent.Physics.AgilentCardCage.DriverWrapper.WI5CMD2;
using Agilent.Physics.ExceptionClasses;
using Agilent.Physics.AgilentCardCage.ExceptionClasses;
using Agilent.Physics.AgilentCardCage.DriverWrapper.WI5CMD2.Enums;

using Agilent.Physics.Conversion.NameValue;
using Agilent.Stm.DigitalModulation.IqDl;
using Agilent.Stm.DigitalModulation.IqDl.RF;


namespace HADS.SigAcq
{
    /// <summary>
    /// This is a combinedspikereceivertrigger subclass for use of Cass in real-time SpikeSA
    /// feldspar receiver triggering.
    /// </summary>
    public class FeldsparRealTimeSADualReceiverTrigger : FeldsparDualReceiverTrigger
    {
        protected Aif255DataReceiver m_Aif255DataReceiver;

        public override bool ReBind(HardwareManager hwMgr)
        {
            base.ReBind(hwMgr);
            m_Aif255DataReceiver = hwMgr.GetHardware("Aif255DataReceiver") as Aif255DataReceiver;
            return false;  // no change - placeholder for optional hardware
        }

        /// <summary>
        /// Hack of code required to cope with VRT support of dual-receiver spike triggering.
        /// </summary>
        /// <param name="trigConfig"></param>
        /// <param name="abortHandler"></param>
        /// <param name="chanIdx"></param>
        /// <returns></returns>
        public override SacqReturnCODE VerifyTriggerArm(SacqTriggerConfig trigConfig, AbortHandler abortHandler, int chanIdx)
        {
            // The base arms every receiver first. The marker is switched to FMT afterwards, even
            // when the base returned a failure.
            SacqReturnCODE rv = base.VerifyTriggerArm(trigConfig, abortHandler, chanIdx);

            if (trigConfig.TriggerType == TriggerSource.External_Received_FMT)
            {
                if (m_Aif255DataReceiver != null)
                {
                    // Select the marker receiver for "valid data" from SpikeSA
                    m_Aif255DataReceiver.MarkerSelect = (byte)AIFMarkerType.FMT;
                    //    Toronado driver should be having noop'd markersourceselect (which is effectively
                    //    just ToronadoTriggerManager::SelectMarkerReceiver() in real triggering). Deal with that...
                    m_Aif255DataReceiver.MarkerDataNowAction = true;
                }
            }
            return rv;
        }

        /// <summary>
        /// Shuts down all triggers and restores the sample marker selection.
        /// </summary>
        public override void ShutdownTrigger()
        {
            // The sample marker is restored only after all triggers have shut down, and it is
            // restored whatever trigger type was in use.
            base.ShutdownTrigger();

            if (m_Aif255DataReceiver != null)
            {
                m_Aif255DataReceiver.MarkerSelect = (byte)AIFMarkerType.Sample;
            }
        }

    }
}
