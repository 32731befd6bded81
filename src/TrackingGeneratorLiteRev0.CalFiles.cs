/*
 * Keeps a tracking-generator object tied to its hardware and keeps its in-memory calibration
 * tables in step with calibration files. Bind binds every register latch and looks up peer
 * hardware objects by name. It then hooks the bus controller's service-request interrupt to
 * StatusInterrupt. The first Bind that finds sm_DataTableEventsConnecter null makes that instance
 * the connecter, and it subscribes one handler to each calibration file the AlignDataFactory hands
 * back as a BasicCalFile. After that, each changed cell arrives as an index and a value. The
 * limit-table handlers all go through CalibrationDataRowChanged to rebuild inflection points,
 * while the other handlers fill attenuator breaks, temperature coefficients, settle times and the
 * minimum sweep time.
 */
using System;
using Agilent.Physics;
using Agilent.Physics.Calibration;
using Agilent.Physics.HWModel;
using Agilent.Physics.RFModel;
using Agilent.Physics.NativeWrapper;
using Agilent.PhysicsServices;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
	public partial class TrackingGeneratorLiteRev0 : TrackingGeneratorLite
	{
		/// <summary>
		/// Wires this instance to the hardware manager in three stages: latches, then peer objects
		/// and the bus controller, then (once overall) the calibration-file subscriptions. Nothing
		/// here reads or writes hardware registers. The peer lookups cast with as, so an object of
		/// another type leaves its field null instead of throwing. Code that later uses
		/// m_OutputSwitchLatch, m_TrackingGeneratorCheck, m_TrackingGeneratorBridge,
		/// m_TrackingGeneratorAmplitude, m_TrackingGeneratorFrequency or m_HwCapabilities has to
		/// cope with null.
		/// </summary>
		public override void Bind( HardwareManager hwMgr )
		{
			// Every register latch is bound against the same hwMgr in one block, before any peer
			// lookup or event subscription below.
			Status1Latch.Bind(hwMgr);
			Status2Latch.Bind(hwMgr);
			SafeStateLatch.Bind(hwMgr);
			TGPowerLatch.Bind(hwMgr);
			ALCLevelLatch.Bind(hwMgr);
			TemperatureSensorLatch.Bind(hwMgr);
			ALCStartLatch.Bind(hwMgr);
			DACConfigFlagLatch.Bind(hwMgr);
			ALCStepLatch.Bind(hwMgr);
			ClockNumberLatch.Bind(hwMgr);
			ClockStepLatch.Bind(hwMgr);
			ClockTotalLatch.Bind(hwMgr);
			SegmentCounterLatch.Bind(hwMgr);
			SegmentClockTotalLatch.Bind(hwMgr);
			InterruptsStatusLatch.Bind(hwMgr);
			// The SRQ and interrupt status, enable and clear latches are bound here like the rest.
			// The interrupt event they relate to is hooked only further down, once m_BusCtrl is
			// known.
			SRQ_StatusLatch.Bind(hwMgr);
			InterruptsEnableLatch.Bind(hwMgr);
			SRQ_EnableLatch.Bind(hwMgr);
			PLLUnlock_EnableLatch.Bind(hwMgr);
			PLLLock_EnableLatch.Bind(hwMgr);
			InterruptsClearLatch.Bind(hwMgr);
			TGSweepEnableLatch.Bind(hwMgr);
			// Peer hardware is fetched by its registered name and cast with as. A result of
			// another type yields null here, not an exception.
			m_OutputSwitchLatch = hwMgr.GetHardware("OutputSwitchLatch") as BasicMux;
			m_TrackingGeneratorCheck = hwMgr.GetHardware("TrackingGeneratorCheck") as TrackingGeneratorCheck;
			m_TrackingGeneratorBridge = hwMgr.GetHardware("TrackingGeneratorBridge") as TrackingGeneratorBridge;
			m_TrackingGeneratorAmplitude = hwMgr.GetHardware("TrackingGeneratorAmplitude") as TrackingGeneratorAmplitude;
			m_TrackingGeneratorFrequency = hwMgr.GetHardware("TrackingGeneratorFrequency") as TrackingGeneratorFrequency;
			// The capabilities container comes through the same name lookup. It is null under the
			// same condition as the peers above.
			m_HwCapabilities = hwMgr.GetHardware("HWCapabilitiesContainer") as HWCapabilitiesContainer;

			// The bus controller is chosen by this instance's Suffix rather than by a fixed name.
			// The as cast leaves m_BusCtrl null when the returned object is not an ILBControl.
			m_BusCtrl = hwMgr.GetIlbController(Suffix) as ILBControl;
			// With no controller, StatusInterrupt is not attached to any SRQ event, but the rest
			// of Bind still runs, including the calibration-file subscriptions.
			if (m_BusCtrl != null)
			{
				// The assignment inside the += stores the very delegate that is subscribed, so
				// m_EventHandler refers to the handler now on SRQnInterrupt. Each further Bind on
				// the same instance adds another subscription and overwrites the stored reference.
				m_BusCtrl.SRQnInterrupt += m_EventHandler = new EventHandler(StatusInterrupt);
			}

			// Only the first instance that gets here while sm_DataTableEventsConnecter is null
			// subscribes to the calibration files; every later Bind, on this or any other
			// instance, skips the whole block. The handlers are instance methods, so each delegate
			// is bound to the connecting instance. Every cal-file change is therefore written to
			// the tables that the handlers reach through that one object.
			if (sm_DataTableEventsConnecter == null)
			{
				// The connecter is recorded before any file is fetched, so the guard is already
				// closed while the subscriptions below are being made.
				sm_DataTableEventsConnecter = this;
				// All calibration files come from the single AlignDataFactory instance. The one
				// bcf variable is reassigned for each file in turn, so no earlier file reference
				// survives past its own subscription line.
				AlignDataFactory afact = AlignDataFactory.Instance;
				BasicCalFile bcf;
				// Every file below follows the same two-step pattern. It is fetched by name and
				// cast with as, and ItemChanged is hooked only when the result is a non-null
				// BasicCalFile. When the result is null or another type, that file is skipped
				// without notice and the table it would feed keeps its earlier contents. Each
				// delegate is also stored in a matching sm_ field.
				bcf = afact.GetCalFile("TrackingGeneratorAttenuatorBreaks") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TrackingGeneratorAttenuatorBreaks = new BasicCalFile.ItemChangedEventHandler(AttenuatorBreaksRowChanged); }
				// RF band 0 has an upper and a lower limit file for each attenuator band 0 through
				// 9, twenty files in all. Each has its own handler, which passes a distinct table
				// to CalibrationDataRowChanged.
				bcf = afact.GetCalFile("TGCalDataOfRFBand0AttBand0UpperLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfRFBand0AttBand0UpperLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfRFBand0AttBand0UpperLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfRFBand0AttBand0LowerLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfRFBand0AttBand0LowerLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfRFBand0AttBand0LowerLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfRFBand0AttBand1UpperLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfRFBand0AttBand1UpperLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfRFBand0AttBand1UpperLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfRFBand0AttBand1LowerLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfRFBand0AttBand1LowerLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfRFBand0AttBand1LowerLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfRFBand0AttBand2UpperLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfRFBand0AttBand2UpperLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfRFBand0AttBand2UpperLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfRFBand0AttBand2LowerLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfRFBand0AttBand2LowerLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfRFBand0AttBand2LowerLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfRFBand0AttBand3UpperLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfRFBand0AttBand3UpperLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfRFBand0AttBand3UpperLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfRFBand0AttBand3LowerLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfRFBand0AttBand3LowerLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfRFBand0AttBand3LowerLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfRFBand0AttBand4UpperLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfRFBand0AttBand4UpperLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfRFBand0AttBand4UpperLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfRFBand0AttBand4LowerLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfRFBand0AttBand4LowerLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfRFBand0AttBand4LowerLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfRFBand0AttBand5UpperLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfRFBand0AttBand5UpperLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfRFBand0AttBand5UpperLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfRFBand0AttBand5LowerLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfRFBand0AttBand5LowerLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfRFBand0AttBand5LowerLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfRFBand0AttBand6UpperLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfRFBand0AttBand6UpperLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfRFBand0AttBand6UpperLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfRFBand0AttBand6LowerLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfRFBand0AttBand6LowerLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfRFBand0AttBand6LowerLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfRFBand0AttBand7UpperLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfRFBand0AttBand7UpperLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfRFBand0AttBand7UpperLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfRFBand0AttBand7LowerLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfRFBand0AttBand7LowerLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfRFBand0AttBand7LowerLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfRFBand0AttBand8UpperLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfRFBand0AttBand8UpperLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfRFBand0AttBand8UpperLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfRFBand0AttBand8LowerLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfRFBand0AttBand8LowerLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfRFBand0AttBand8LowerLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfRFBand0AttBand9UpperLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfRFBand0AttBand9UpperLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfRFBand0AttBand9UpperLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfRFBand0AttBand9LowerLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfRFBand0AttBand9LowerLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfRFBand0AttBand9LowerLimitRowChanged); }

				// UW band 1 repeats the same twenty upper and lower limit files for attenuator
				// bands 0 through 9. Only the band number changes in the file name, the sm_ field
				// and the handler.
				bcf = afact.GetCalFile("TGCalDataOfUWBand1AttBand0UpperLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand1AttBand0UpperLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand1AttBand0UpperLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand1AttBand0LowerLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand1AttBand0LowerLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand1AttBand0LowerLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand1AttBand1UpperLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand1AttBand1UpperLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand1AttBand1UpperLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand1AttBand1LowerLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand1AttBand1LowerLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand1AttBand1LowerLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand1AttBand2UpperLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand1AttBand2UpperLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand1AttBand2UpperLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand1AttBand2LowerLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand1AttBand2LowerLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand1AttBand2LowerLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand1AttBand3UpperLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand1AttBand3UpperLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand1AttBand3UpperLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand1AttBand3LowerLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand1AttBand3LowerLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand1AttBand3LowerLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand1AttBand4UpperLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand1AttBand4UpperLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand1AttBand4UpperLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand1AttBand4LowerLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand1AttBand4LowerLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand1AttBand4LowerLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand1AttBand5UpperLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand1AttBand5UpperLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand1AttBand5UpperLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand1AttBand5LowerLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand1AttBand5LowerLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand1AttBand5LowerLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand1AttBand6UpperLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand1AttBand6UpperLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand1AttBand6UpperLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand1AttBand6LowerLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand1AttBand6LowerLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand1AttBand6LowerLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand1AttBand7UpperLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand1AttBand7UpperLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand1AttBand7UpperLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand1AttBand7LowerLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand1AttBand7LowerLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand1AttBand7LowerLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand1AttBand8UpperLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand1AttBand8UpperLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand1AttBand8UpperLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand1AttBand8LowerLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand1AttBand8LowerLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand1AttBand8LowerLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand1AttBand9UpperLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand1AttBand9UpperLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand1AttBand9UpperLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand1AttBand9LowerLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand1AttBand9LowerLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand1AttBand9LowerLimitRowChanged); }

				// UW band 2 follows the same pattern. Adding a band means keeping four things in
				// step: the file name here, its sm_ field, a handler below and the table that
				// handler targets.
				bcf = afact.GetCalFile("TGCalDataOfUWBand2AttBand0UpperLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand2AttBand0UpperLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand2AttBand0UpperLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand2AttBand0LowerLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand2AttBand0LowerLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand2AttBand0LowerLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand2AttBand1UpperLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand2AttBand1UpperLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand2AttBand1UpperLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand2AttBand1LowerLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand2AttBand1LowerLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand2AttBand1LowerLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand2AttBand2UpperLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand2AttBand2UpperLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand2AttBand2UpperLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand2AttBand2LowerLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand2AttBand2LowerLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand2AttBand2LowerLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand2AttBand3UpperLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand2AttBand3UpperLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand2AttBand3UpperLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand2AttBand3LowerLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand2AttBand3LowerLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand2AttBand3LowerLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand2AttBand4UpperLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand2AttBand4UpperLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand2AttBand4UpperLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand2AttBand4LowerLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand2AttBand4LowerLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand2AttBand4LowerLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand2AttBand5UpperLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand2AttBand5UpperLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand2AttBand5UpperLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand2AttBand5LowerLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand2AttBand5LowerLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand2AttBand5LowerLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand2AttBand6UpperLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand2AttBand6UpperLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand2AttBand6UpperLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand2AttBand6LowerLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand2AttBand6LowerLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand2AttBand6LowerLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand2AttBand7UpperLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand2AttBand7UpperLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand2AttBand7UpperLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand2AttBand7LowerLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand2AttBand7LowerLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand2AttBand7LowerLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand2AttBand8UpperLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand2AttBand8UpperLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand2AttBand8UpperLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand2AttBand8LowerLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand2AttBand8LowerLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand2AttBand8LowerLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand2AttBand9UpperLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand2AttBand9UpperLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand2AttBand9UpperLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand2AttBand9LowerLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand2AttBand9LowerLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand2AttBand9LowerLimitRowChanged); }

				// UW band 3 again covers attenuator bands 0 through 9 with upper and lower limits,
				// each file hooked only if it is obtained as a BasicCalFile.
				bcf = afact.GetCalFile("TGCalDataOfUWBand3AttBand0UpperLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand3AttBand0UpperLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand3AttBand0UpperLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand3AttBand0LowerLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand3AttBand0LowerLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand3AttBand0LowerLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand3AttBand1UpperLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand3AttBand1UpperLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand3AttBand1UpperLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand3AttBand1LowerLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand3AttBand1LowerLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand3AttBand1LowerLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand3AttBand2UpperLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand3AttBand2UpperLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand3AttBand2UpperLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand3AttBand2LowerLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand3AttBand2LowerLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand3AttBand2LowerLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand3AttBand3UpperLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand3AttBand3UpperLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand3AttBand3UpperLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand3AttBand3LowerLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand3AttBand3LowerLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand3AttBand3LowerLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand3AttBand4UpperLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand3AttBand4UpperLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand3AttBand4UpperLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand3AttBand4LowerLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand3AttBand4LowerLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand3AttBand4LowerLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand3AttBand5UpperLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand3AttBand5UpperLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand3AttBand5UpperLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand3AttBand5LowerLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand3AttBand5LowerLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand3AttBand5LowerLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand3AttBand6UpperLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand3AttBand6UpperLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand3AttBand6UpperLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand3AttBand6LowerLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand3AttBand6LowerLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand3AttBand6LowerLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand3AttBand7UpperLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand3AttBand7UpperLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand3AttBand7UpperLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand3AttBand7LowerLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand3AttBand7LowerLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand3AttBand7LowerLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand3AttBand8UpperLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand3AttBand8UpperLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand3AttBand8UpperLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand3AttBand8LowerLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand3AttBand8LowerLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand3AttBand8LowerLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand3AttBand9UpperLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand3AttBand9UpperLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand3AttBand9UpperLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand3AttBand9LowerLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand3AttBand9LowerLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand3AttBand9LowerLimitRowChanged); }

				// UW band 4 closes the limit files. With RF band 0 and UW bands 1 to 4, the block
				// hooks up to one hundred limit files, plus the attenuator breaks file above and
				// the six files that follow.
				bcf = afact.GetCalFile("TGCalDataOfUWBand4AttBand0UpperLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand4AttBand0UpperLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand4AttBand0UpperLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand4AttBand0LowerLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand4AttBand0LowerLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand4AttBand0LowerLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand4AttBand1UpperLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand4AttBand1UpperLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand4AttBand1UpperLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand4AttBand1LowerLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand4AttBand1LowerLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand4AttBand1LowerLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand4AttBand2UpperLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand4AttBand2UpperLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand4AttBand2UpperLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand4AttBand2LowerLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand4AttBand2LowerLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand4AttBand2LowerLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand4AttBand3UpperLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand4AttBand3UpperLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand4AttBand3UpperLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand4AttBand3LowerLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand4AttBand3LowerLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand4AttBand3LowerLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand4AttBand4UpperLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand4AttBand4UpperLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand4AttBand4UpperLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand4AttBand4LowerLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand4AttBand4LowerLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand4AttBand4LowerLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand4AttBand5UpperLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand4AttBand5UpperLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand4AttBand5UpperLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand4AttBand5LowerLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand4AttBand5LowerLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand4AttBand5LowerLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand4AttBand6UpperLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand4AttBand6UpperLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand4AttBand6UpperLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand4AttBand6LowerLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand4AttBand6LowerLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand4AttBand6LowerLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand4AttBand7UpperLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand4AttBand7UpperLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand4AttBand7UpperLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand4AttBand7LowerLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand4AttBand7LowerLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand4AttBand7LowerLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand4AttBand8UpperLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand4AttBand8UpperLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand4AttBand8UpperLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand4AttBand8LowerLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand4AttBand8LowerLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand4AttBand8LowerLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand4AttBand9UpperLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand4AttBand9UpperLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand4AttBand9UpperLimitRowChanged); }
				bcf = afact.GetCalFile("TGCalDataOfUWBand4AttBand9LowerLimit") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGCalDataOfUWBand4AttBand9LowerLimit = new BasicCalFile.ItemChangedEventHandler(TGCalDataOfUWBand4AttBand9LowerLimitRowChanged); }
				// The low, normal and high temperature coefficient files each feed their own
				// table, all through one shared routine.
				bcf = afact.GetCalFile("TGTemperatureCoefficientsOfLowTemperature") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGTemperatureCoefficientsOfLowTemperature = new BasicCalFile.ItemChangedEventHandler(TGTemperatureCoefficientsOfLowTemperatureRowChanged); }
				bcf = afact.GetCalFile("TGTemperatureCoefficientsOfNormalTemperature") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGTemperatureCoefficientsOfNormalTemperature = new BasicCalFile.ItemChangedEventHandler(TGTemperatureCoefficientsOfNormalTemperatureRowChanged); }
				bcf = afact.GetCalFile("TGTemperatureCoefficientsOfHighTemperature") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGTemperatureCoefficientsOfHighTemperature = new BasicCalFile.ItemChangedEventHandler(TGTemperatureCoefficientsOfHighTemperatureRowChanged); }
				// The temperature coefficient file feeds m_TGTemperatureCoefficientOfCurrent
				// through its own parser, TGTemperatureCoefficientRowChanged, not through the
				// shared routine used for the three files above.
				bcf = afact.GetCalFile("TGTemperatureCoefficient") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGTemperatureCoefficient = new BasicCalFile.ItemChangedEventHandler(TGTemperatureCoefficientRowChanged); }
				// Settle times come from a single file whose cells map to separate properties
				// rather than to a table.
				bcf = afact.GetCalFile("TGSettleTime") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGSettleTime = new BasicCalFile.ItemChangedEventHandler(TGSettleTimeRowChanged); }
				// The minimum sweep time file supplies one scalar, read from its first cell only.
				bcf = afact.GetCalFile("TGMinSweepTime") as BasicCalFile;
				if (bcf != null) { bcf.ItemChanged += sm_TGMinSweepTime = new BasicCalFile.ItemChangedEventHandler(TGMinSweepTimeRowChanged); }
			}
		}

		#region Cal file handlers
		/// <summary>
		/// Takes one cell of a TG calibration limit table into calData. Cell 0 is the number of
		/// inflection points; then each point has InflectionPointEnum.ElementCount cells
		/// (frequency, attenuator value, DAC value, amplitude). Cell 1 is the first cell of a
		/// reload, so the points are cleared there. A frequency cell starts a new point unless its
		/// row is already the last point, so cells must arrive in ascending order.
		/// </summary>
		private static void CalibrationDataRowChanged(CalibrationDataInfo calData, CalFileChangedEventArgs e)
		{
			// The count in cell 0 is only stored. The points are built from the cells that follow,
			// and nothing here sizes or trims the list by that count. For example, a count of 3
			// followed by only two points' worth of cells leaves two points in the list.
			if (e.Index == 0)
			{
				// The cell value is cast to an unsigned integer, so any fractional part is
				// dropped.
				calData.LengthOfInflectionPoints = (uint)e.Value;
				return;
			}
			// Clearing happens only at cell 1. A change to a single later cell therefore edits the
			// matching existing point in place instead of rebuilding the list. A full reload that
			// starts at cell 1 starts from an empty list.
			if (e.Index == 1)
			{
				calData.InflectionPoints.Clear();
			}
			// Point fields are counted from cell 1, because cell 0 is the count. Take the four
			// fields per point in the order the summary lists. Then e.Index 1 to 4 map to row 0
			// with offsets 0 to 3, and e.Index 6 gives row (6-1)/4 = 1 with offset (6-1)%4 = 1,
			// the attenuator value of the second point.
			int elementCount = (int)TrackingGeneratorEnums.InflectionPointEnum.ElementCount;
			int row = (e.Index - 1) / elementCount;
			TrackingGeneratorEnums.InflectionPointEnum field = (TrackingGeneratorEnums.InflectionPointEnum)((e.Index - 1) % elementCount);
			InflectionPoint point;
			// A frequency cell appends a new point unless its row is the last one already present,
			// so re-sending the last point's frequency overwrites it instead of adding a
			// duplicate. Right after Clear the count is 0, so row 0 is compared with -1 and the
			// first point is added.
			if (field == TrackingGeneratorEnums.InflectionPointEnum.Frequency && row != calData.InflectionPoints.Count - 1)
			{
				point = new InflectionPoint();
				calData.InflectionPoints.Add(point);
			}
			else
			{
				// Cells other than a frequency cell, and a frequency cell for the last row, write
				// into a point that must already be in the list at that row. That holds when the
				// point's frequency cell arrived first.
				point = (InflectionPoint)calData.InflectionPoints[row];
			}
			// Each of the four named fields goes to its own property of the point. An offset
			// matching none of the cases leaves the point unchanged.
			switch (field)
			{
				case TrackingGeneratorEnums.InflectionPointEnum.Frequency:
					point.Frequency = e.Value;
					break;
				case TrackingGeneratorEnums.InflectionPointEnum.AttValue:
					// Attenuator and DAC values are stored as unsigned integers, so the cast drops
					// any fractional part of the cell value. Frequency and amplitude keep the
					// value as given.
					point.AttenuatorValue = (uint)e.Value;
					break;
				case TrackingGeneratorEnums.InflectionPointEnum.DACValue:
					point.DACValue = (uint)e.Value;
					break;
				case TrackingGeneratorEnums.InflectionPointEnum.Amplitude:
					point.Amplitude = e.Value;
					break;
			}
		}
		/// <summary>
		/// Each of these handlers ignores sender and passes its own fixed table. The pairing
		/// between a file name subscribed in Bind and the table it fills rests only on these
		/// one-line methods. Naming the wrong field in one of them would load a limit into another
		/// band's or the opposite limit's table.
		/// </summary>
		private void TGCalDataOfRFBand0AttBand0UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfRFBand0AttBand0UpperLimit, e); }
		private void TGCalDataOfRFBand0AttBand0LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfRFBand0AttBand0LowerLimit, e); }
		private void TGCalDataOfRFBand0AttBand1UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfRFBand0AttBand1UpperLimit, e); }
		private void TGCalDataOfRFBand0AttBand1LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfRFBand0AttBand1LowerLimit, e); }
		private void TGCalDataOfRFBand0AttBand2UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfRFBand0AttBand2UpperLimit, e); }
		private void TGCalDataOfRFBand0AttBand2LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfRFBand0AttBand2LowerLimit, e); }
		private void TGCalDataOfRFBand0AttBand3UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfRFBand0AttBand3UpperLimit, e); }
		private void TGCalDataOfRFBand0AttBand3LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfRFBand0AttBand3LowerLimit, e); }
		private void TGCalDataOfRFBand0AttBand4UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfRFBand0AttBand4UpperLimit, e); }
		private void TGCalDataOfRFBand0AttBand4LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfRFBand0AttBand4LowerLimit, e); }
		private void TGCalDataOfRFBand0AttBand5UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfRFBand0AttBand5UpperLimit, e); }
		private void TGCalDataOfRFBand0AttBand5LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfRFBand0AttBand5LowerLimit, e); }
		private void TGCalDataOfRFBand0AttBand6UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfRFBand0AttBand6UpperLimit, e); }
		private void TGCalDataOfRFBand0AttBand6LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfRFBand0AttBand6LowerLimit, e); }
		private void TGCalDataOfRFBand0AttBand7UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfRFBand0AttBand7UpperLimit, e); }
		private void TGCalDataOfRFBand0AttBand7LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfRFBand0AttBand7LowerLimit, e); }
		private void TGCalDataOfRFBand0AttBand8UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfRFBand0AttBand8UpperLimit, e); }
		private void TGCalDataOfRFBand0AttBand8LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfRFBand0AttBand8LowerLimit, e); }
		private void TGCalDataOfRFBand0AttBand9UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfRFBand0AttBand9UpperLimit, e); }
		private void TGCalDataOfRFBand0AttBand9LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfRFBand0AttBand9LowerLimit, e); }
		/// <summary>
		/// The UW band 1 handlers have the same shape, one per upper and lower limit of each
		/// attenuator band 0 through 9.
		/// </summary>
		private void TGCalDataOfUWBand1AttBand0UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand1AttBand0UpperLimit, e); }
		private void TGCalDataOfUWBand1AttBand0LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand1AttBand0LowerLimit, e); }
		private void TGCalDataOfUWBand1AttBand1UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand1AttBand1UpperLimit, e); }
		private void TGCalDataOfUWBand1AttBand1LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand1AttBand1LowerLimit, e); }
		private void TGCalDataOfUWBand1AttBand2UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand1AttBand2UpperLimit, e); }
		private void TGCalDataOfUWBand1AttBand2LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand1AttBand2LowerLimit, e); }
		private void TGCalDataOfUWBand1AttBand3UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand1AttBand3UpperLimit, e); }
		private void TGCalDataOfUWBand1AttBand3LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand1AttBand3LowerLimit, e); }
		private void TGCalDataOfUWBand1AttBand4UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand1AttBand4UpperLimit, e); }
		private void TGCalDataOfUWBand1AttBand4LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand1AttBand4LowerLimit, e); }
		private void TGCalDataOfUWBand1AttBand5UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand1AttBand5UpperLimit, e); }
		private void TGCalDataOfUWBand1AttBand5LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand1AttBand5LowerLimit, e); }
		private void TGCalDataOfUWBand1AttBand6UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand1AttBand6UpperLimit, e); }
		private void TGCalDataOfUWBand1AttBand6LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand1AttBand6LowerLimit, e); }
		private void TGCalDataOfUWBand1AttBand7UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand1AttBand7UpperLimit, e); }
		private void TGCalDataOfUWBand1AttBand7LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand1AttBand7LowerLimit, e); }
		private void TGCalDataOfUWBand1AttBand8UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand1AttBand8UpperLimit, e); }
		private void TGCalDataOfUWBand1AttBand8LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand1AttBand8LowerLimit, e); }
		private void TGCalDataOfUWBand1AttBand9UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand1AttBand9UpperLimit, e); }
		private void TGCalDataOfUWBand1AttBand9LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand1AttBand9LowerLimit, e); }
		/// <summary>
		/// The UW band 2 handlers pass their band's twenty tables in the same upper-then-lower
		/// order.
		/// </summary>
		private void TGCalDataOfUWBand2AttBand0UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand2AttBand0UpperLimit, e); }
		private void TGCalDataOfUWBand2AttBand0LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand2AttBand0LowerLimit, e); }
		private void TGCalDataOfUWBand2AttBand1UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand2AttBand1UpperLimit, e); }
		private void TGCalDataOfUWBand2AttBand1LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand2AttBand1LowerLimit, e); }
		private void TGCalDataOfUWBand2AttBand2UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand2AttBand2UpperLimit, e); }
		private void TGCalDataOfUWBand2AttBand2LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand2AttBand2LowerLimit, e); }
		private void TGCalDataOfUWBand2AttBand3UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand2AttBand3UpperLimit, e); }
		private void TGCalDataOfUWBand2AttBand3LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand2AttBand3LowerLimit, e); }
		private void TGCalDataOfUWBand2AttBand4UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand2AttBand4UpperLimit, e); }
		private void TGCalDataOfUWBand2AttBand4LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand2AttBand4LowerLimit, e); }
		private void TGCalDataOfUWBand2AttBand5UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand2AttBand5UpperLimit, e); }
		private void TGCalDataOfUWBand2AttBand5LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand2AttBand5LowerLimit, e); }
		private void TGCalDataOfUWBand2AttBand6UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand2AttBand6UpperLimit, e); }
		private void TGCalDataOfUWBand2AttBand6LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand2AttBand6LowerLimit, e); }
		private void TGCalDataOfUWBand2AttBand7UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand2AttBand7UpperLimit, e); }
		private void TGCalDataOfUWBand2AttBand7LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand2AttBand7LowerLimit, e); }
		private void TGCalDataOfUWBand2AttBand8UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand2AttBand8UpperLimit, e); }
		private void TGCalDataOfUWBand2AttBand8LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand2AttBand8LowerLimit, e); }
		private void TGCalDataOfUWBand2AttBand9UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand2AttBand9UpperLimit, e); }
		private void TGCalDataOfUWBand2AttBand9LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand2AttBand9LowerLimit, e); }
		/// <summary>
		/// The UW band 3 handlers follow the same one-line pattern into their own tables.
		/// </summary>
		private void TGCalDataOfUWBand3AttBand0UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand3AttBand0UpperLimit, e); }
		private void TGCalDataOfUWBand3AttBand0LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand3AttBand0LowerLimit, e); }
		private void TGCalDataOfUWBand3AttBand1UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand3AttBand1UpperLimit, e); }
		private void TGCalDataOfUWBand3AttBand1LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand3AttBand1LowerLimit, e); }
		private void TGCalDataOfUWBand3AttBand2UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand3AttBand2UpperLimit, e); }
		private void TGCalDataOfUWBand3AttBand2LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand3AttBand2LowerLimit, e); }
		private void TGCalDataOfUWBand3AttBand3UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand3AttBand3UpperLimit, e); }
		private void TGCalDataOfUWBand3AttBand3LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand3AttBand3LowerLimit, e); }
		private void TGCalDataOfUWBand3AttBand4UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand3AttBand4UpperLimit, e); }
		private void TGCalDataOfUWBand3AttBand4LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand3AttBand4LowerLimit, e); }
		private void TGCalDataOfUWBand3AttBand5UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand3AttBand5UpperLimit, e); }
		private void TGCalDataOfUWBand3AttBand5LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand3AttBand5LowerLimit, e); }
		private void TGCalDataOfUWBand3AttBand6UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand3AttBand6UpperLimit, e); }
		private void TGCalDataOfUWBand3AttBand6LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand3AttBand6LowerLimit, e); }
		private void TGCalDataOfUWBand3AttBand7UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand3AttBand7UpperLimit, e); }
		private void TGCalDataOfUWBand3AttBand7LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand3AttBand7LowerLimit, e); }
		private void TGCalDataOfUWBand3AttBand8UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand3AttBand8UpperLimit, e); }
		private void TGCalDataOfUWBand3AttBand8LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand3AttBand8LowerLimit, e); }
		private void TGCalDataOfUWBand3AttBand9UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand3AttBand9UpperLimit, e); }
		private void TGCalDataOfUWBand3AttBand9LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand3AttBand9LowerLimit, e); }
		/// <summary>
		/// The UW band 4 handlers complete the set, so each of the hundred limit files subscribed
		/// in Bind has exactly one handler here.
		/// </summary>
		private void TGCalDataOfUWBand4AttBand0UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand4AttBand0UpperLimit, e); }
		private void TGCalDataOfUWBand4AttBand0LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand4AttBand0LowerLimit, e); }
		private void TGCalDataOfUWBand4AttBand1UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand4AttBand1UpperLimit, e); }
		private void TGCalDataOfUWBand4AttBand1LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand4AttBand1LowerLimit, e); }
		private void TGCalDataOfUWBand4AttBand2UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand4AttBand2UpperLimit, e); }
		private void TGCalDataOfUWBand4AttBand2LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand4AttBand2LowerLimit, e); }
		private void TGCalDataOfUWBand4AttBand3UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand4AttBand3UpperLimit, e); }
		private void TGCalDataOfUWBand4AttBand3LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand4AttBand3LowerLimit, e); }
		private void TGCalDataOfUWBand4AttBand4UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand4AttBand4UpperLimit, e); }
		private void TGCalDataOfUWBand4AttBand4LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand4AttBand4LowerLimit, e); }
		private void TGCalDataOfUWBand4AttBand5UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand4AttBand5UpperLimit, e); }
		private void TGCalDataOfUWBand4AttBand5LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand4AttBand5LowerLimit, e); }
		private void TGCalDataOfUWBand4AttBand6UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand4AttBand6UpperLimit, e); }
		private void TGCalDataOfUWBand4AttBand6LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand4AttBand6LowerLimit, e); }
		private void TGCalDataOfUWBand4AttBand7UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand4AttBand7UpperLimit, e); }
		private void TGCalDataOfUWBand4AttBand7LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand4AttBand7LowerLimit, e); }
		private void TGCalDataOfUWBand4AttBand8UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand4AttBand8UpperLimit, e); }
		private void TGCalDataOfUWBand4AttBand8LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand4AttBand8LowerLimit, e); }
		private void TGCalDataOfUWBand4AttBand9UpperLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand4AttBand9UpperLimit, e); }
		private void TGCalDataOfUWBand4AttBand9LowerLimitRowChanged(object sender, CalFileChangedEventArgs e) { CalibrationDataRowChanged(m_TGCalDataOfUWBand4AttBand9LowerLimit, e); }

		/// <summary>
		/// Attenuator breaks: three cells per break (start, stop, priority), kept by break number
		/// ("0", "1", ...) as CalculateAttenuatorCapability reads them.
		/// </summary>
		private void AttenuatorBreaksRowChanged(object sender, CalFileChangedEventArgs e)
		{
			// Unlike the limit tables there is no count cell, so index 0 already belongs to break
			// 0. With three cells per break, e.Index 7 gives key 7/3 = "2" and offset 7%3 = 1, the
			// stop value of the third break.
			int elementCount = (int)AttenuatorBreakInfo.ABInfoData.ElementCount;
			string key = (e.Index / elementCount).ToString();
			// The entry is looked up by its string key. When that yields null, a fresh entry is
			// created and stored first, so the cells of one break may arrive in any order. A
			// reload overwrites the fields of an existing entry in place, and nothing here removes
			// entries for breaks that a shorter table no longer contains.
			AttenuatorBreakInfo info = m_AttenuatorBreaksHt[key] as AttenuatorBreakInfo;
			if (info == null)
			{
				info = new AttenuatorBreakInfo();
				m_AttenuatorBreaksHt[key] = info;
			}
			switch ((AttenuatorBreakInfo.ABInfoData)(e.Index % elementCount))
			{
				case AttenuatorBreakInfo.ABInfoData.StartField:
					info.Start = e.Value;
					break;
				case AttenuatorBreakInfo.ABInfoData.StopField:
					info.Stop = e.Value;
					break;
				case AttenuatorBreakInfo.ABInfoData.PriorityField:
					// Priority is stored as an int, so any fractional part of the cell value is
					// dropped.
					info.Priority = (int)e.Value;
					break;
			}
		}

		/// <summary>
		/// Each of the three temperature handlers forwards its own table to the shared routine. The
		/// tables differ only in the target each one fills.
		/// </summary>
		private void TGTemperatureCoefficientsOfLowTemperatureRowChanged(object sender, CalFileChangedEventArgs e) { GetTemperatureCoefficientRowChanged(m_TGTemperatureCoefficientsOfLowTemperature, e); }
		private void TGTemperatureCoefficientsOfNormalTemperatureRowChanged(object sender, CalFileChangedEventArgs e) { GetTemperatureCoefficientRowChanged(m_TGTemperatureCoefficientsOfNormalTemperature, e); }
		private void TGTemperatureCoefficientsOfHighTemperatureRowChanged(object sender, CalFileChangedEventArgs e) { GetTemperatureCoefficientRowChanged(m_TGTemperatureCoefficientsOfHighTemperature, e); }

		/// <summary>
		/// The temperature coefficient in use: cell 0 is a label, then pairs of frequency and delta
		/// DAC value, collected into TGTemperatureCoefficientOfCurrent (cleared at cell 1, the first
		/// cell of a reload).
		/// </summary>
		private void TGTemperatureCoefficientRowChanged(object sender, CalFileChangedEventArgs e)
		{
			// Cell 0 is skipped entirely. Unlike the limit tables, nothing from it is stored.
			if (e.Index == 0)
			{
				return;
			}
			if (e.Index == 1)
			{
				// Only cell 1 empties the list, so updating a single later cell edits the existing
				// point, while a full reload rebuilds it from empty.
				m_TGTemperatureCoefficientOfCurrent.Clear();
			}
			// The index is shifted past the label cell. With two cells per point, e.Index 1 and 2
			// fill row 0 and e.Index 3 and 4 fill row 1. For example, e.Index 4 gives row (4-1)/2
			// = 1 and offset (4-1)%2 = 1, the delta of the second point.
			int row = (e.Index - 1) / (int)TrackingGeneratorEnums.FrequencyPointEnum.ElementCount;
			TrackingGeneratorEnums.FrequencyPointEnum field = (TrackingGeneratorEnums.FrequencyPointEnum)((e.Index - 1) % (int)TrackingGeneratorEnums.FrequencyPointEnum.ElementCount);
			FrequencyPoint point;
			// A frequency cell appends a point unless its row is the last one present. After Clear
			// the count is 0, so row 0 is compared with -1 and a point is added.
			if (field == TrackingGeneratorEnums.FrequencyPointEnum.Frequency && row != m_TGTemperatureCoefficientOfCurrent.Count - 1)
			{
				point = new FrequencyPoint();
				m_TGTemperatureCoefficientOfCurrent.Add(point);
			}
			else
			{
				// Other cells index an existing point, which is present when its frequency cell
				// came first.
				point = (FrequencyPoint)m_TGTemperatureCoefficientOfCurrent[row];
			}
			if (field == TrackingGeneratorEnums.FrequencyPointEnum.Frequency)
			{
				point.Frequency = e.Value;
			}
			else
			{
				point.DeltaDACValue = e.Value;
			}
		}

		/// <summary>
		/// Settle times in seconds, one per cell: 0 ALC, 1 attenuator, 2 output channel, 3
		/// frequency band, 4 PLL.
		/// </summary>
		private void TGSettleTimeRowChanged(object sender, CalFileChangedEventArgs e)
		{
			// Each recognised index replaces one settle-time property outright, so a change to one
			// cell leaves the other four as they were. Indices past 4 match no case and are
			// ignored.
			switch (e.Index)
			{
				case 0:
					TGALCSettleTime = e.Value;
					break;
				case 1:
					TGAttenuatorSettleTime = e.Value;
					break;
				case 2:
					TGChannelSettleTime = e.Value;
					break;
				case 3:
					TGFrequencyBandSettleTime = e.Value;
					break;
				case 4:
					TGPLLSettleTime = e.Value;
					break;
			}
		}

		/// <summary>
		/// The minimum sweep time in seconds (cell 0).
		/// </summary>
		private void TGMinSweepTimeRowChanged(object sender, CalFileChangedEventArgs e)
		{
			// Only cell 0 is read; any other index leaves TGMinSweepTime unchanged.
			if (e.Index == 0)
			{
				TGMinSweepTime = e.Value;
			}
		}
		#endregion
	}
}
