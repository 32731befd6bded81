/*
 * Gives shared setup to receiver IF compensators. It sets autorange and averaging defaults and
 * binds the receiver API and trigger before the base binding. It also keeps a static record of the
 * instance that last ran compensation, so switching instances marks the incoming one's step-cal
 * filter data stale.
 */
using Agilent.CommonBaseband;
using Agilent.CommonBaseband.Adapter;
using Agilent.CommonBaseband.DspLib;
using Agilent.CommonBaseband.Interfaces;
using Agilent.CommonBaseband.HWControl;
using Agilent.CommonBaseband.Signal;
using Agilent.Physics;
using Agilent.Physics.CommonAbortHandling;
using Agilent.Physics.NativeWrapper;
using Agilent.Physics.SpectralCal;
using Agilent.Physics.DataAcquisition;
using Agilent.PhysicsServices.SigAcq;
using Agilent.Physics.RFModel;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.DSPSignal;
using Agilent.SAPhysics.Interfaces;
using Agilent.SAPhysics.UnitScale;
using Agilent.SAPhysics;
using Agilent.Physics.HardwareManager;

namespace HADS
{
     public abstract class FeldsparT2FreqRespCompensator : FeldsparIfFreqRespCompensator
    {
        /// <summary>
        /// One field is shared by all instances. If A runs, then B, then A again, A is marked stale
        /// on its second run because lastUsed was B.
        /// </summary>
        static FeldsparT2FreqRespCompensator lastUsed = null;

        public FeldsparT2FreqRespCompensator()
        {
			Autorange = true;
			m_adjustmentAverages = 10000;
			m_stepCalAverages = 10;
			m_baseAverages = 10;
        	m_normalizeAverages = true;
        }

		public override void Bind(HardwareManager hwMgr)
		{
			m_ReceiverApi = hwMgr.GetHardware("T2ReceiverApiWrapper") as ReceiverApiWrapper;
			m_ReceiverTrigger = hwMgr.GetHardware("T2FeldsparReceiverTrigger") as HADS.SigAcq.FeldsparReceiverTrigger;
			
			base.Bind(hwMgr);
		}

        public override void DoFreqRespCompensation(bool doReverseFilter)
        {
            if (lastUsed != this)
            {
                lastUsed = this;
                m_StepCalFilterDataStale = true;
            }

            base.DoFreqRespCompensation(doReverseFilter);
        }
    }
}
