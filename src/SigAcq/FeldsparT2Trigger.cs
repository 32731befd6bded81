/*
 * Routes an acquisition trigger request to the receiver trigger (m_RxTrig) and the Toronado
 * trigger (m_ToronadoTrigger), both held by the base class, according to the requested trigger
 * source. It also reports a predicted delay for external and free-run triggers. SetupTrigger edits
 * the caller's config in place before passing it on: it sets the route, rescales the level for
 * video cases, and temporarily swaps the type. Bind subscribes to a cal table whose change events
 * feed the two delay fields that PredictedTriggerDelay reads. Both delays are 0 until that table
 * reports a change.
 */
using System;
using Agilent.Common;
using Agilent.CommonBaseband.DataAcq;
using Agilent.CommonBaseband.HWControl;
using Keysight.Physics.IVIDriverAdapter;
using Agilent.Physics;
using Agilent.Utilities;
using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.HardwareObjects.Hardware;

namespace HADS.SigAcq
{
    public class FeldsparT2Trigger : FeldsparTriggerBase
	{
		/// <summary>
		/// Set from row 1 of the cal table by the change handler and returned only for External
		/// triggers.
		/// </summary>
		private double m_ExternalTriggerPredictedDelay;
		private double m_FreeRunTriggerPredictedDelay;

		public override void Bind(HardwareManager hwMgr)
		{
			base.Bind (hwMgr);

			// If the table is missing or is not a BasicCalFile, the `as` cast yields null and no
			// handler is attached, so both predicted delays stay 0.
			BasicCalFile calTable = AlignDataFactory.Instance.GetCalFile("MasterSlavePredictedRef10TriggerDelay") as BasicCalFile;
			if(calTable != null)
				calTable.ItemChanged += new BasicCalFile.ItemChangedEventHandler(MasterSlavePredictedRef10TriggerDelayRowChanged);
		}

		public override bool SetupTrigger(SacqTriggerConfig trigConfig, int rxChan, AbortHandler abortHandle)
		{
			bool ret = true;

			// With invalid hardware nothing is programmed and the caller still sees success
			// (true).
			if (!m_ValidHardware)
				return ret;

			switch(trigConfig.TriggerType)
			{
				case TriggerSource.ToronadoTrig:
					trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.ToronadoTrigger;
					m_RxTrig.SetupExternalTrigger(trigConfig, rxChan, abortHandle);
					// ret comes only from the Toronado setup; cases that program only the receiver
					// leave it true.
					ret = m_ToronadoTrigger.SetupTrigger(trigConfig, abortHandle);
					break;
				case TriggerSource.Video:
					trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.FeldsparReceiver;
					// Converts the level in place from dB, offset by 10 dB, to a linear amplitude,
					// for example 30 becomes 10^((30-10)/20) = 10.
					trigConfig.TriggerLevel = Math.Pow(10.0, (trigConfig.TriggerLevel - 10.0) / 20.0);
					// The receiver is given the per-channel ADC level type (channel 0 uses Rx1 and
					// any other channel uses Rx2); Video is restored after the call so the
					// caller's config keeps its type.
					trigConfig.TriggerType = (rxChan == 0) ? TriggerSource.ADCRx1Level : TriggerSource.ADCRx2Level;
					m_RxTrig.SetupInternalTrigger(trigConfig, rxChan, abortHandle);
					trigConfig.TriggerType = TriggerSource.Video;
					break;
				case TriggerSource.Contingent1Video2:
					trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.FeldsparReceiver;
					trigConfig.TriggerLevel = Math.Pow(10.0, (trigConfig.TriggerLevel - 10.0) / 20.0);
					m_RxTrig.SetupInternalTrigger(trigConfig, rxChan, abortHandle);
					// Programs the other receiver channel (0 becomes 1, any other becomes 0) with
					// the complementary contingent type, so both channels are set up.
					// Contingent1Video2 is restored afterwards.
					trigConfig.TriggerType = TriggerSource.Contingent2Video1;
					m_RxTrig.SetupInternalTrigger(trigConfig, (rxChan == 0) ? 1 : 0, abortHandle);
					trigConfig.TriggerType = TriggerSource.Contingent1Video2;
					break;
				case TriggerSource.Contingent2Video1:
					// The receiver is programmed as Contingent1Video2; the original type is
					// restored after this call.
					trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.FeldsparReceiver;
					trigConfig.TriggerLevel = Math.Pow(10.0, (trigConfig.TriggerLevel - 10.0) / 20.0);
					trigConfig.TriggerType = TriggerSource.Contingent1Video2;
					m_RxTrig.SetupInternalTrigger(trigConfig, rxChan, abortHandle);
					trigConfig.TriggerType = TriggerSource.Contingent2Video1;
					break;
				case TriggerSource.TGSync:
					// TGSync uses the receiver's external trigger input on signal A, routed to the
					// Feldspar receiver trigger.
					trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.ToFeldsparRxTrig;
					trigConfig.RxExtTrigSelect = ReceiverExternalTrigger.SignalTriggerA;
					m_RxTrig.SetupExternalTrigger(trigConfig, rxChan, abortHandle);
					ret = m_ToronadoTrigger.SetupTrigger(trigConfig, abortHandle);
					break;
				case TriggerSource.Periodic:
				case TriggerSource.External:
				case TriggerSource.PolarisExt:
					// ForceFrameTrigSync decides whether the Toronado route is frame-synchronised
					// or uses the no-sync route.
					if (trigConfig.ForceFrameTrigSync)
						trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.ToronadoTrigger;
					else
						trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.ToronadoTriggerNoSync;
					m_RxTrig.SetupExternalTrigger(trigConfig, rxChan, abortHandle);
					ret = m_ToronadoTrigger.SetupTrigger(trigConfig, abortHandle);
					break;
				case TriggerSource.Free:
					trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.ToronadoTrigger;
					m_RxTrig.SetupExternalTrigger(trigConfig, rxChan, abortHandle);
					ret = m_ToronadoTrigger.SetupTrigger(trigConfig, abortHandle);
					break;
				case TriggerSource.SpecAn:
					trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.ToronadoTriggerNoSync;
					m_RxTrig.SetupExternalTrigger(trigConfig, rxChan, abortHandle);
					ret = m_ToronadoTrigger.SetupTrigger(trigConfig, abortHandle);
					break;
				case TriggerSource.Contingent2Video:
				case TriggerSource.Contingent1Video:
					// These triggers are only for alignment specific.
				default:
					// The alignment-only contingent types and any source not listed fall back to
					// the synchronised Toronado route, handled the same way as Free.
					trigConfig.TriggerControlRoute = SacqTriggerConfig.TriggerControlRouteType.ToronadoTrigger;
					m_RxTrig.SetupExternalTrigger(trigConfig, rxChan, abortHandle);
					ret = m_ToronadoTrigger.SetupTrigger(trigConfig, abortHandle);
					break;
			}
			return ret;
		}

		public double PredictedTriggerDelay(SacqTriggerConfig trigConfig)
		{
			double t = 0.0;

			// Only External and Free have predicted delays; every other trigger type returns 0.
			if(trigConfig.TriggerType == TriggerSource.External)
				t = m_ExternalTriggerPredictedDelay;
			else if(trigConfig.TriggerType == TriggerSource.Free)
				t = m_FreeRunTriggerPredictedDelay;
			else
				t = 0.0;
			return t;
		}

		private void MasterSlavePredictedRef10TriggerDelayRowChanged(object sender, CalFileChangedEventArgs e)
		{
			// Row indices other than 1 and 2 are ignored, leaving both fields unchanged.
			switch(e.Index)
			{
				case 1:		// External Trigger
					m_ExternalTriggerPredictedDelay = e.Value;
					break;
				case 2:		// Free Run Trigger
					m_FreeRunTriggerPredictedDelay = e.Value;
					break;
			}
		}
	}
}
