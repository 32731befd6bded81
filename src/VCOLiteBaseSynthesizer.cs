using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.Physics.Timing;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
	/// <summary>
	/// Base of the "Lite" VCO synthesizers: a FracN-driven VCO LO whose sweep is cut at band
	/// breaks, with a second LO that can be moved away from LO spurs and RF residual responses.
	/// It turns the host's sweep segments into LO segments, keeps the band-break and synthesizer
	/// factor tables from the cal files, and drives the LO sweep state machine. The derived class
	/// supplies its tables, its band mapping and the programming of its LO controller.
	/// </summary>
	public abstract class VCOLiteBaseSynthesizer : Synthesizer
	{
		#region Enums and helper types

		/// <summary>
		/// What the second LO is moved away from when a segment holds a spur.
		/// </summary>
		public enum Moving2ndLOSelectEnum
		{
			/// <summary>The second LO stays at its default frequency.</summary>
			NoMove,
			/// <summary>Only LO spurs move the second LO.</summary>
			OnlyRemoveLOSpur,
			/// <summary>Only RF residual responses move the second LO.</summary>
			OnlyRemoveRFResidualResponse,
			/// <summary>LO spurs and RF residual responses both move the second LO.</summary>
			RemoveLOSpurAndRFResidualResponse
		}

		/// <summary>
		/// Strobe values written to StrobeLatch. SegmentControl, CycleSlipTimerCount and
		/// DataAcqCountLoad use the bits of the segment-RAM write, the segment-control latch and
		/// the start-counter load of the other HADS LO controllers; AutoSweep is the next bit.
		/// </summary>
		protected enum LOStrobeLatch : byte
		{
			/// <summary>Writes the segment control registers into the segment RAM.</summary>
			SegmentControl = 0x01,
			/// <summary>Latches the cycle-slip timer count of the segment.</summary>
			CycleSlipTimerCount = 0x04,
			/// <summary>Loads StartCountLatch into the data-acquisition (segment) counter.</summary>
			DataAcqCountLoad = 0x08,
			/// <summary>Starts the automatic sweep of the loaded segments.</summary>
			AutoSweep = 0x10
		}

		/// <summary>
		/// Sync mode field of the segment control word, with the values the other HADS LO
		/// controllers use (0 auto, 3 internal sweep).
		/// </summary>
		protected enum SyncMode : byte
		{
			/// <summary>The segment starts by itself.</summary>
			Auto = 0,
			/// <summary>The segment waits for the timer / internal sweep sync.</summary>
			External = 3
		}

		/// <summary>
		/// Segment control word of one LO segment. Fields the YTOSynthesizerRev1 word also has sit
		/// at the same bits (last segment bit 0, gate bit 1, zero span bit 2, sync mode bits 3-4,
		/// error mode bit 6, LO ready bit 8, internal sweep skip bit 13, dither reset bit 14,
		/// extend LO ready bit 15, stop frequency hold bit 17); fast lock is bit 9 as in the
		/// VCOSynthesizer word and the gate step enable takes the zero-span step bit 18.
		/// </summary>
		protected class SegmentControl
		{
			public byte LastSegment;
			public byte LOGateEnable;
			public byte ZeroSpan;
			public byte SyncMode;
			public byte ErrorMode;
			public byte LOReadyEnable;
			public byte FastLockEnable;
			public byte IntSwpSkipEnable;
			public byte DitherResetEnable;
			public byte ExtendLOReady;
			public byte StopFreqHold;
			public byte GateStepEnable;

			/// <summary>
			/// The packed word; each field is masked to its width.
			/// </summary>
			public uint LatchValue
			{
				get
				{
					return (uint)(
						(LastSegment & 0x01)
						| ((LOGateEnable & 0x01) << 1)
						| ((ZeroSpan & 0x01) << 2)
						| ((SyncMode & 0x03) << 3)
						| ((ErrorMode & 0x01) << 6)
						| ((LOReadyEnable & 0x01) << 8)
						| ((FastLockEnable & 0x01) << 9)
						| ((IntSwpSkipEnable & 0x01) << 13)
						| ((DitherResetEnable & 0x01) << 14)
						| ((ExtendLOReady & 0x01) << 15)
						| ((StopFreqHold & 0x01) << 17)
						| ((GateStepEnable & 0x01) << 18));
				}
			}
		}

		#endregion Enums and helper types

		#region Constants

		/// <summary>
		/// Initial start frequency of the FracN sweep, and the VCO frequency above which the VCO
		/// runs in its top loop-gain segment.
		/// </summary>
		protected const double InitialStartFreq = 4e9;

		/// <summary>
		/// Poll period of WaitForLock.
		/// </summary>
		private const double LockPollPeriod = 50e-6;

		/// <summary>
		/// Resolution bandwidths at or below this show LO spurs and residuals, so the default
		/// SetupMoving2ndLOValue moves the second LO only for them (the DoubleVCO limit).
		/// </summary>
		private const double MaxResBwForMoving2ndLO = 500e3;

		#endregion Constants

		#region Latches

		// Direct register level bindings, filled in from the hardware description.
		public Latch ControlSSM;
		public Latch StatusCycleSlip;
		public Latch StrobeLatch;
		public Latch StartCountLatch;
		public Latch StepStrobeCountLatch;
		public SclLatch SegmentControlLatch;
		public SclLatch CycleSlipTimerCountLatch;
		public SclLatch LoadTimerCountLatch;
		public SclLatch SweepDelayCounterLatch;
		public SclLatch PostSweepDelayCounterLatch;
		public SclLatch LoVcoBandsFilterSwitchLatch;
		public SclLatch LoSLW_SLN_LoopBWSelectLatch;
		public SclLatch LoLoopGainControlLatch;
		/// <summary>
		/// VCO band select; bound by the derived class whose hardware has more than one VCO.
		/// </summary>
		public SclLatch VcoBandCtrlLatch;

		#endregion Latches

		#region Fields

		/// <summary>
		/// The sweep segments last given to InitializeFullSweep.
		/// </summary>
		public IList<SweepSegmentInfo> m_SegmentsInfo;

		/// <summary>
		/// State kept by SaveSynthesizerState for the RecallSynthesizerState of the derived class.
		/// </summary>
		public static Dictionary<string, object> m_SynthesizerState;

		protected IFracN m_FracN;                  // FracN to setup sweeps
		protected ILBControl m_BusCtrl;            // Used to sync the bus after SSM changes
		protected HWCapabilitiesContainer m_hwCapability;
		protected SAAifSignalRouteLite m_AifSignalRoute;

		/// <summary>
		/// Dither order handed to the FracN for data segments (VCOPrestoSigmaDeltaOrder row 1).
		/// </summary>
		protected int m_SigmaDeltaOrder = 0;

		/// <summary>
		/// Current choice of what the second LO moves away from; set by SetupMoving2ndLOValue.
		/// </summary>
		protected Moving2ndLOSelectEnum m_moving2ndLOSelect = Moving2ndLOSelectEnum.NoMove;

		/// <summary>
		/// Capability breaks of the LO bands; a break's key is its LO band index.
		/// </summary>
		protected IList<CapabilityItem> m_BandBreakArr;

		/// <summary>
		/// The capability list handed to the host: m_BandBreakArr with the breaks added for the
		/// moving second LO and the tracking generator. Sweep segment band-break indices index it.
		/// </summary>
		protected IList<CapabilityItem> m_BandBreakArrForLOSpurAndRFResidResp;

		private BasicCalFile.ItemChangedEventHandler m_SigmaDeltaOrderHandler = null;

		// Band break and synthesizer factor tables, shared by every instance.
		protected static VCOLiteBaseSynthesizer sm_DataTableEventsConnecter;
		protected static Dictionary<int, BandBreakInfo> sm_NarrowBandBreaksDict = new Dictionary<int, BandBreakInfo>();
		protected static Dictionary<int, BandBreakInfo> sm_WideBandBreaksDict = new Dictionary<int, BandBreakInfo>();
		protected static Dictionary<int, BandBreakInfo> sm_LOBandBreaksDict = new Dictionary<int, BandBreakInfo>();
		protected static InternalTableContainer sm_SynthFactorsDict = new InternalTableContainer();
		protected static Hashtable sm_InternalTGAttenuatorBreaksHt;

		// Local spur for receiver
		protected static ArrayList m_LOSpurFreqPointInBand0;
		protected static ArrayList m_LOSpurFreqPointInBand1;
		protected static ArrayList m_LOSpurFreqPointInBand2;
		protected static ArrayList m_LOSpurFreqPointInBand3;
		protected static ArrayList m_LOSpurFreqPointInBand4;
		protected static ArrayList m_LOSpurFreqPointInBand5;
		protected static ArrayList m_LOSpurFreqPointInBand6;
		protected static ArrayList m_LOSpurFreqPointInBand7;
		protected static ArrayList m_LOSpurFreqPointInBand8;
		// RF residual values used to move LO away from the location of RF residual spurs, listed by frequency
		protected static ArrayList m_SweptRFResiRespFreqInBand0;
		protected static ArrayList m_SweptRFResiRespFreqInBand1;
		protected static ArrayList m_SweptRFResiRespFreqInBand2;
		protected static ArrayList m_SweptRFResiRespFreqInBand3;
		protected static ArrayList m_SweptRFResiRespFreqInBand4;
		protected static ArrayList m_SweptRFResiRespFreqInBand5;
		protected static ArrayList m_SweptRFResiRespFreqInBand6;
		protected static ArrayList m_SweptRFResiRespFreqInBand7;
		protected static ArrayList m_SweptRFResiRespFreqInBand8;
		protected static ArrayList m_FftRFResiRespFreqInBand0;
		protected static ArrayList m_FftRFResiRespFreqInBand1;
		protected static ArrayList m_FftRFResiRespFreqInBand2;
		protected static ArrayList m_FftRFResiRespFreqInBand3;
		protected static ArrayList m_FftRFResiRespFreqInBand4;
		protected static ArrayList m_FftRFResiRespFreqInBand5;
		protected static ArrayList m_FftRFResiRespFreqInBand6;
		protected static ArrayList m_FftRFResiRespFreqInBand7;
		protected static ArrayList m_FftRFResiRespFreqInBand8;

		/// <summary>
		/// Set when a residual table changes, so the spur and residual lists are rebuilt before
		/// their next use.
		/// </summary>
		private static bool sm_ResidualListsStale = true;

		#endregion Fields

		#region Abstract and virtual members of the derived synthesizer

		/// <summary>
		/// Reference frequency of the FracN; also the clock of the load timer.
		/// </summary>
		protected abstract double InitialReferenceFrequency
		{
			get;
		}

		/// <summary>
		/// The narrow-band IF of this synthesizer; selects the narrow band-break table.
		/// </summary>
		protected abstract double NarrowBandIfFreq
		{
			get;
		}

		/// <summary>
		/// The wide-band IF of this synthesizer; selects the wide band-break table.
		/// </summary>
		protected abstract double WideBandIfFreq
		{
			get;
		}

		/// <summary>
		/// True when PreviewFullSweep stores the band-break index (LOBandIndex) and the VCO band
		/// of the band in each LO segment.
		/// </summary>
		protected abstract bool SaveBandBreakAndVCOBandInSegment
		{
			get;
		}

		/// <summary>
		/// Half width added on each side of a fixed-tuned segment before it is checked against
		/// the spur lists. By default half the user IF bandwidth, the effective spur bandwidth.
		/// </summary>
		protected virtual double SegmentEdgeAdjustment
		{
			get { return m_UserIFBW / 2.0; }
		}

		/// <summary>
		/// True when a change of LO band between consecutive segments resets the FracN dither.
		/// </summary>
		protected virtual bool EnableDitherReset
		{
			get { return false; }
		}

		/// <summary>
		/// Clock rate of the load timer of the LO controller.
		/// </summary>
		protected double LoadTimerClockRate
		{
			get { return InitialReferenceFrequency; }
		}

		/// <summary>
		/// Subscribes to the cal files of the derived synthesizer.
		/// </summary>
		protected abstract void BindTables();

		/// <summary>
		/// Undoes BindTables.
		/// </summary>
		protected abstract void UnbindTables();

		/// <summary>
		/// The capability breaks used while no band-break cal data is held.
		/// </summary>
		protected abstract IList<CapabilityItem> GetInitialBandBreakArrays();

		/// <summary>
		/// Highest band-break row the installed frequency option allows.
		/// </summary>
		protected abstract int GetMaxBandBasedOnOptions();

		/// <summary>
		/// Makes the LO segment of one sweep segment.
		/// </summary>
		protected abstract LODataAcqSegment CreateLOSegment(SweepSegmentInfo segment, InternalTable currentBand, double ifFreq, bool loFreqOffset);

		/// <summary>
		/// Fills the LO spur lists and, from the residual tables, the RF residual lists.
		/// </summary>
		protected abstract void InitializeFreqInLOSpurAndRFResidualResponse();

		/// <summary>
		/// The frequencies (keep-out edges) at which the segment of the given LO band is cut so
		/// the second LO can move for the part holding a spur.
		/// </summary>
		protected abstract double[] GetCurrentSegmentFreqArrOfMoving2ndLO(int segIndex, Moving2ndLOSelectEnum arg);

		/// <summary>
		/// Second LO frequency for a segment.
		/// </summary>
		protected abstract double GetSecondLOFreq(double segmentStartFreq, double segmentStopFreq, Moving2ndLOSelectEnum arg, int segmentIndex);

		/// <summary>
		/// Start and stop segment indices while an LO band is locked.
		/// </summary>
		protected abstract void GetStartStopIndicesWhenBandLocked(int LOBandLock, int BandLock, ref int startSegIndex, ref int stopSegIndex);

		/// <summary>
		/// Band factors and band-break index to use while an LO band is locked.
		/// </summary>
		protected abstract void FindBandInfoWhenBandLocked(ref Synthesizer.InternalTable currentBand, ref int realBandBreakIndex);

		/// <summary>
		/// Defaults of a transition segment.
		/// </summary>
		protected abstract void SetupInitialTransitionSegment(ref LODataAcqSegment transitionLOSegment);

		/// <summary>
		/// Segments that bring the LO from the end of a sweep back to its start.
		/// </summary>
		protected abstract LODataAcqSegment[] CalcRetraceSegments(LODataAcqSegment loSegment, LODataAcqSegment nextLoSegment);

		/// <summary>
		/// One transition segment between two LO segments, or null when none is needed.
		/// </summary>
		protected abstract LODataAcqSegment CalcTransitionSegment(LODataAcqSegment loSegment, LODataAcqSegment nextLoSegment, bool retraceSegment);

		/// <summary>
		/// A transition segment from startFreq to stopFreq made from fromLOSegment.
		/// </summary>
		protected abstract LODataAcqSegment GetTransitionSegment(double startFreq, double stopFreq, LODataAcqSegment fromLOSegment);

		/// <summary>
		/// Writes the LO segments into the LO controller and the FracN.
		/// </summary>
		protected abstract void ProgramLOController(LODataAcqSegment[] loSegments);

		/// <summary>
		/// Power-on values of the loop control latches.
		/// </summary>
		protected abstract void InitializeLoopLatches();

		#endregion Abstract and virtual members of the derived synthesizer

		#region Construction and binding

		public VCOLiteBaseSynthesizer() : base()
		{
		}

		/// <summary>
		/// Binds the tables and, except for "PredictSettings" instances, the latches, the FracN
		/// and the bus controller.
		/// </summary>
		/// <param name="hwMgr">Hardware manager</param>
		public override void Bind(HardwareManager hwMgr)
		{
			base.Bind(hwMgr);

			// Band breaks are given in RF frequency, on this synthesizer's own narrow-band IF.
			this.SpecifyLOFreqs = false;
			this.CurrentIFreq = NarrowBandIfFreq;
			m_internalTgAttenuatorBreakHt = sm_InternalTGAttenuatorBreaksHt;

			m_BandBreakArr = GetInitialBandBreakArrays();
			m_BandBreakArrForLOSpurAndRFResidResp = m_BandBreakArr;

			BindTables();

			if (this.Name.IndexOf("PredictSettings") >= 0)
			{
				return;
			}

			ControlSSM.Bind(hwMgr);
			StatusCycleSlip.Bind(hwMgr);
			StrobeLatch.Bind(hwMgr);
			StartCountLatch.Bind(hwMgr);
			StepStrobeCountLatch.Bind(hwMgr);
			SegmentControlLatch.Bind(hwMgr);
			CycleSlipTimerCountLatch.Bind(hwMgr);
			LoadTimerCountLatch.Bind(hwMgr);
			SweepDelayCounterLatch.Bind(hwMgr);
			PostSweepDelayCounterLatch.Bind(hwMgr);
			LoVcoBandsFilterSwitchLatch.Bind(hwMgr);
			LoSLW_SLN_LoopBWSelectLatch.Bind(hwMgr);
			LoLoopGainControlLatch.Bind(hwMgr);

			m_hwCapability = hwMgr.GetHardware("HWCapabilitiesContainer") as HWCapabilitiesContainer;
			m_FracN = hwMgr.GetHardware("LOFracN_" + Suffix) as IFracN;
			m_BusCtrl = hwMgr.GetIlbController(Suffix) as ILBControl;

			BasicCalFile file = AlignDataFactory.Instance.GetCalFile("VCOPrestoSigmaDeltaOrder") as BasicCalFile;
			if (file != null)
			{
				m_SigmaDeltaOrderHandler = new BasicCalFile.ItemChangedEventHandler(VCOPrestoSigmaDeltaOrderRowChanged);
				file.ItemChanged += m_SigmaDeltaOrderHandler;
			}
		}

		/// <summary>
		/// Unlocks the bands, stops the sweep state machine and sets the loop latches and the
		/// FracN to their power-on values.
		/// </summary>
		public override void Init()
		{
			BandLock = -1;
			LOBandLock = -1;
			TGState = false;

			if (this.Name.IndexOf("PredictSettings") >= 0)
			{
				return;
			}

			if (m_hwCapability != null)
			{
				m_hwCapability.AddLOCapabilities(Name, LOCapabilityContainer);
			}

			DisableSSM();
			InitializeLoopLatches();

			if (m_FracN != null)
			{
				m_FracN.InitForRole(FracNrole.SynthesizerLO, InitialStartFreq, InitialReferenceFrequency);
			}
		}

		public override void Shutdown()
		{
			UnbindTables();

			if (m_SigmaDeltaOrderHandler != null)
			{
				BasicCalFile file = AlignDataFactory.Instance.GetCalFile("VCOPrestoSigmaDeltaOrder") as BasicCalFile;
				if (file != null)
				{
					file.ItemChanged -= m_SigmaDeltaOrderHandler;
				}
				m_SigmaDeltaOrderHandler = null;
			}

			base.Shutdown();
		}

		#endregion Construction and binding

		#region Capability

		/// <summary>
		/// Capability breaks of the LO bands for the user frequencies; the initial breaks of the
		/// derived class while no band-break cal data is held.
		/// </summary>
		public override IList<CapabilityItem> CalculateCapability(LOMode mode, PreAmpMode preamp)
		{
			UpdateResidualLists();

			if (m_BandTableStale)
			{
				BindDataTables();
			}

			if (m_bandBreakDict == null || m_bandBreakDict.Count == 0)
			{
				return GetInitialBandBreakArrays();
			}

			return base.CalculateCapability(mode, preamp);
		}

		/// <summary>
		/// Adds to bandBreakArr the keep-out edges of the spurs inside the user span, so that the
		/// second LO can move for the part of a band that holds a spur. Keys of the returned list
		/// are positions; AdjustBandBreakIndex maps them back to LO bands.
		/// </summary>
		/// <param name="bandBreakArr">Capability breaks of the LO bands</param>
		/// <returns>The breaks with the added edges</returns>
		protected IList<CapabilityItem> CalculateAdditionalBreakForMoving2ndLO(IList<CapabilityItem> bandBreakArr)
		{
			double currentStartCenterFreq = UserStartCenterFreq;
			double currentStopCenterFreq = UserStopCenterFreq;

			SetupMoving2ndLOValue(m_UserIFBW, currentStopCenterFreq - currentStartCenterFreq,
				ref currentStartCenterFreq, ref currentStopCenterFreq);

			if (m_moving2ndLOSelect == Moving2ndLOSelectEnum.NoMove || bandBreakArr.Count < 2)
			{
				return bandBreakArr;
			}

			int startSegIndex = -1;
			int stopSegIndex = -1;
			GetStartStopIndices(bandBreakArr, currentStartCenterFreq, currentStopCenterFreq, ref startSegIndex, ref stopSegIndex);

			List<double> breakFreqs = new List<double>();
			for (int i = 0; i < bandBreakArr.Count; i++)
			{
				breakFreqs.Add(bandBreakArr[i].Frequency);
			}

			bool added = false;
			for (int k = Math.Max(startSegIndex, 0); k <= stopSegIndex && k < bandBreakArr.Count - 1; k++)
			{
				double bandStart = bandBreakArr[k].Frequency;
				double bandStop = bandBreakArr[k + 1].Frequency;
				foreach (double freq in GetCurrentSegmentFreqArrOfMoving2ndLO(bandBreakArr[k].Key, m_moving2ndLOSelect))
				{
					// Only edges strictly inside both the band and the (widened) user span cut a
					// segment.
					if (freq > bandStart && freq < bandStop
						&& freq > currentStartCenterFreq && freq < currentStopCenterFreq
						&& !breakFreqs.Contains(freq))
					{
						breakFreqs.Add(freq);
						added = true;
					}
				}
			}

			if (!added)
			{
				return bandBreakArr;
			}

			breakFreqs.Sort();
			List<CapabilityItem> breaks = new List<CapabilityItem>();
			for (int i = 0; i < breakFreqs.Count; i++)
			{
				breaks.Add(new CapabilityItem(breakFreqs[i], i));
			}

			return breaks;
		}

		/// <summary>
		/// Adds to baseBreak the center frequencies at which the internal tracking generator
		/// output crosses a switch point of its attenuator (TrackingGeneratorAttenuatorBreaks),
		/// along the line from the user start to the user stop amplitude. Keys of the returned
		/// list are positions.
		/// </summary>
		/// <param name="baseBreak">Capability breaks</param>
		/// <returns>The breaks with the attenuator switch points</returns>
		protected IList<CapabilityItem> CalculateCapabilityForTG(IList<CapabilityItem> baseBreak)
		{
			// Different start and stop amplitudes keep the interpolation below finite; a fixed
			// frequency adds no break.
			if (!InternalTGState
				|| sm_InternalTGAttenuatorBreaksHt == null
				|| UserStartCenterFreq == UserStopCenterFreq
				|| UserStartCenterAmpl == UserStopCenterAmpl)
			{
				return baseBreak;
			}

			double lowAmpl = Math.Min(UserStartCenterAmpl, UserStopCenterAmpl);
			double highAmpl = Math.Max(UserStartCenterAmpl, UserStopCenterAmpl);

			List<double> breakFreqs = new List<double>();
			for (int i = 0; i < baseBreak.Count; i++)
			{
				breakFreqs.Add(baseBreak[i].Frequency);
			}

			foreach (object value in sm_InternalTGAttenuatorBreaksHt.Values)
			{
				double attenBreakAmpl = (double)value;
				if (attenBreakAmpl >= lowAmpl && attenBreakAmpl <= highAmpl)
				{
					breakFreqs.Add((attenBreakAmpl - UserStartCenterAmpl) * (UserStopCenterFreq - UserStartCenterFreq)
						/ (UserStopCenterAmpl - UserStartCenterAmpl) + UserStartCenterFreq);
				}
			}

			breakFreqs.Sort();
			List<CapabilityItem> breaks = new List<CapabilityItem>();
			for (int i = 0; i < breakFreqs.Count; i++)
			{
				breaks.Add(new CapabilityItem(breakFreqs[i], i));
			}

			return breaks;
		}

		/// <summary>
		/// Turns a segment of m_BandBreakArrForLOSpurAndRFResidResp, given by its edges, back into
		/// the LO band index of m_BandBreakArr that holds it: the key of the last LO band break at
		/// or below the segment start.
		/// </summary>
		/// <param name="startFreq">Segment start</param>
		/// <param name="stopFreq">Segment stop</param>
		/// <param name="bandBreakIndex">Index in the merged table, kept when no LO band break is
		/// at or below the segment</param>
		/// <returns>LO band index</returns>
		protected int AdjustBandBreakIndex(double startFreq, double stopFreq, int bandBreakIndex)
		{
			int loBandIndex = bandBreakIndex;

			if (m_BandBreakArr != null)
			{
				for (int i = 0; i < m_BandBreakArr.Count; i++)
				{
					if (m_BandBreakArr[i].Frequency <= startFreq)
					{
						loBandIndex = m_BandBreakArr[i].Key;
					}
					else
					{
						break;
					}
				}
			}

			return loBandIndex;
		}

		/// <summary>
		/// Chooses what the second LO is moved away from, from the resolution bandwidth and span;
		/// the span limits may be widened. By default narrow resolution bandwidths move it away
		/// from LO spurs and RF residual responses and wider ones leave it in place.
		/// </summary>
		protected virtual void SetupMoving2ndLOValue(double ResBW, double span, ref double currentStartCenterFreq, ref double currentStopCenterFreq)
		{
			if (ResBW <= MaxResBwForMoving2ndLO)
			{
				m_moving2ndLOSelect = Moving2ndLOSelectEnum.RemoveLOSpurAndRFResidualResponse;
			}
			else
			{
				m_moving2ndLOSelect = Moving2ndLOSelectEnum.NoMove;
			}
		}

		/// <summary>
		/// Finds the segments holding the start and stop frequency: segment k runs from break k
		/// to break k + 1. Only an index passed as -1 is set. A start below the first break is in
		/// segment 0, a frequency above the last break in the last segment.
		/// </summary>
		protected virtual void FindStartStopIndices(IList<CapabilityItem> segmentBreak, double currentStartCenterFreq, double currentStopCenterFreq, ref int startSegIndex, ref int stopSegIndex)
		{
			int lastSegIndex = segmentBreak.Count - 2;
			bool setStop = (stopSegIndex == -1);

			for (int i = 0; i <= lastSegIndex; i++)
			{
				if (startSegIndex == -1 && currentStartCenterFreq < segmentBreak[i + 1].Frequency)
				{
					startSegIndex = i;
				}
				if (stopSegIndex == -1 && currentStopCenterFreq <= segmentBreak[i + 1].Frequency)
				{
					stopSegIndex = i;
				}
			}

			if (startSegIndex == -1)
			{
				startSegIndex = lastSegIndex;
			}
			if (stopSegIndex == -1)
			{
				stopSegIndex = lastSegIndex;
			}

			// A stop right on a break closes the segment below it; a zero span on a break stays
			// in the start segment.
			if (setStop && stopSegIndex < startSegIndex)
			{
				stopSegIndex = startSegIndex;
			}
		}

		/// <summary>
		/// Start and stop segment indices, from the LO band lock when one is set.
		/// </summary>
		private void GetStartStopIndices(IList<CapabilityItem> segmentBreak, double startFreq, double stopFreq, ref int startSegIndex, ref int stopSegIndex)
		{
			if (LOBandLock != -1)
			{
				GetStartStopIndicesWhenBandLocked(LOBandLock, BandLock, ref startSegIndex, ref stopSegIndex);
			}
			else
			{
				FindStartStopIndices(segmentBreak, startFreq, stopFreq, ref startSegIndex, ref stopSegIndex);
			}
		}

		/// <summary>
		/// The keep-out range of each frequency: the frequency minus and plus the width.
		/// </summary>
		/// <param name="freqList">Spur or residual frequencies</param>
		/// <param name="width">Keep-out half width</param>
		/// <returns>Two edges per frequency</returns>
		protected ArrayList FreqToFreqBandWidthOfMoving2ndLO(ArrayList freqList, double width)
		{
			ArrayList edges = new ArrayList();
			foreach (double freq in freqList)
			{
				edges.Add(freq - width);
				edges.Add(freq + width);
			}
			return edges;
		}

		#endregion Capability

		#region Spur and residual lists

		/// <summary>
		/// Spur points from start to stop (both included) every step.
		/// </summary>
		protected void SetupLoSpurPoints(double start, double stop, double step, ref ArrayList spurPoints)
		{
			spurPoints = new ArrayList();
			for (int k = 0; start + k * step <= stop; k++)
			{
				spurPoints.Add(start + k * step);
			}
		}

		/// <summary>
		/// Fills each list with the frequencies of the residual table inside its range (both
		/// edges included), sorted. A list keeps nothing from before.
		/// </summary>
		/// <param name="lists">Each list with its low and high frequency</param>
		/// <param name="residualsFreqHt">Residual frequencies by row</param>
		protected void AddFrequenciesAndSort(List<Tuple<ArrayList, Tuple<double, double>>> lists, Hashtable residualsFreqHt)
		{
			foreach (Tuple<ArrayList, Tuple<double, double>> entry in lists)
			{
				ArrayList list = entry.Item1;
				list.Clear();
				if (residualsFreqHt != null)
				{
					foreach (object value in residualsFreqHt.Values)
					{
						double freq = (double)value;
						if (freq >= entry.Item2.Item1 && freq <= entry.Item2.Item2)
						{
							list.Add(freq);
						}
					}
				}
				list.Sort();
			}
		}

		/// <summary>
		/// Keeps a changed row of a residual table.
		/// </summary>
		protected void ResidualsFreqRowChanged(Hashtable residualsFreqHt, CalFileChangedEventArgs e)
		{
			residualsFreqHt[e.Index] = e.Value;
			sm_ResidualListsStale = true;
		}

		/// <summary>
		/// Creates the residual lists of bands 0 to 8 that do not exist yet.
		/// </summary>
		protected virtual void InstantiateResidualsLists()
		{
			if (m_SweptRFResiRespFreqInBand0 == null) m_SweptRFResiRespFreqInBand0 = new ArrayList();
			if (m_SweptRFResiRespFreqInBand1 == null) m_SweptRFResiRespFreqInBand1 = new ArrayList();
			if (m_SweptRFResiRespFreqInBand2 == null) m_SweptRFResiRespFreqInBand2 = new ArrayList();
			if (m_SweptRFResiRespFreqInBand3 == null) m_SweptRFResiRespFreqInBand3 = new ArrayList();
			if (m_SweptRFResiRespFreqInBand4 == null) m_SweptRFResiRespFreqInBand4 = new ArrayList();
			if (m_SweptRFResiRespFreqInBand5 == null) m_SweptRFResiRespFreqInBand5 = new ArrayList();
			if (m_SweptRFResiRespFreqInBand6 == null) m_SweptRFResiRespFreqInBand6 = new ArrayList();
			if (m_SweptRFResiRespFreqInBand7 == null) m_SweptRFResiRespFreqInBand7 = new ArrayList();
			if (m_SweptRFResiRespFreqInBand8 == null) m_SweptRFResiRespFreqInBand8 = new ArrayList();

			if (m_FftRFResiRespFreqInBand0 == null) m_FftRFResiRespFreqInBand0 = new ArrayList();
			if (m_FftRFResiRespFreqInBand1 == null) m_FftRFResiRespFreqInBand1 = new ArrayList();
			if (m_FftRFResiRespFreqInBand2 == null) m_FftRFResiRespFreqInBand2 = new ArrayList();
			if (m_FftRFResiRespFreqInBand3 == null) m_FftRFResiRespFreqInBand3 = new ArrayList();
			if (m_FftRFResiRespFreqInBand4 == null) m_FftRFResiRespFreqInBand4 = new ArrayList();
			if (m_FftRFResiRespFreqInBand5 == null) m_FftRFResiRespFreqInBand5 = new ArrayList();
			if (m_FftRFResiRespFreqInBand6 == null) m_FftRFResiRespFreqInBand6 = new ArrayList();
			if (m_FftRFResiRespFreqInBand7 == null) m_FftRFResiRespFreqInBand7 = new ArrayList();
			if (m_FftRFResiRespFreqInBand8 == null) m_FftRFResiRespFreqInBand8 = new ArrayList();
		}

		/// <summary>
		/// A copy of the LO spur points of LO bands 0 to 8.
		/// </summary>
		protected virtual ArrayList GetLOSpurFreqList(int segIndex)
		{
			ArrayList[] spurLists = new ArrayList[]
			{
				m_LOSpurFreqPointInBand0, m_LOSpurFreqPointInBand1, m_LOSpurFreqPointInBand2,
				m_LOSpurFreqPointInBand3, m_LOSpurFreqPointInBand4, m_LOSpurFreqPointInBand5,
				m_LOSpurFreqPointInBand6, m_LOSpurFreqPointInBand7, m_LOSpurFreqPointInBand8
			};

			if (segIndex < 0 || segIndex >= spurLists.Length)
			{
				throw new Exception(String.Format("VCOLiteBaseSynthesizer::GetLOSpurFreqList(): Invalid segIndex = {0}", segIndex));
			}

			return new ArrayList(spurLists[segIndex]);
		}

		/// <summary>
		/// A copy of the RF residual responses of LO bands 0 to 8: the FFT list when the user
		/// start and stop center frequencies are equal (zero span), else the swept list.
		/// </summary>
		protected virtual ArrayList GetRFResidualResponseFreqList(int segIndex)
		{
			ArrayList[] residualLists;
			if (Math.Abs(UserStopCenterFreq - UserStartCenterFreq) < 1e-6)
			{
				residualLists = new ArrayList[]
				{
					m_FftRFResiRespFreqInBand0, m_FftRFResiRespFreqInBand1, m_FftRFResiRespFreqInBand2,
					m_FftRFResiRespFreqInBand3, m_FftRFResiRespFreqInBand4, m_FftRFResiRespFreqInBand5,
					m_FftRFResiRespFreqInBand6, m_FftRFResiRespFreqInBand7, m_FftRFResiRespFreqInBand8
				};
			}
			else
			{
				residualLists = new ArrayList[]
				{
					m_SweptRFResiRespFreqInBand0, m_SweptRFResiRespFreqInBand1, m_SweptRFResiRespFreqInBand2,
					m_SweptRFResiRespFreqInBand3, m_SweptRFResiRespFreqInBand4, m_SweptRFResiRespFreqInBand5,
					m_SweptRFResiRespFreqInBand6, m_SweptRFResiRespFreqInBand7, m_SweptRFResiRespFreqInBand8
				};
			}

			if (segIndex < 0 || segIndex >= residualLists.Length)
			{
				throw new Exception(String.Format("VCOLiteBaseSynthesizer::GetRFResidualResponseFreqList(): Invalid segIndex = {0}", segIndex));
			}

			return new ArrayList(residualLists[segIndex]);
		}

		/// <summary>
		/// Rebuilds the spur and residual lists when a residual table changed since they were
		/// last built.
		/// </summary>
		private void UpdateResidualLists()
		{
			if (sm_ResidualListsStale)
			{
				sm_ResidualListsStale = false;
				InitializeFreqInLOSpurAndRFResidualResponse();
			}
		}

		#endregion Spur and residual lists

		#region Cal tables

		protected override void BindDataTables()
		{
			// A wide IF without wide-band rows uses the narrow rows.
			if (this.SpecifyLOFreqs)
			{
				m_bandBreakDict = sm_LOBandBreaksDict;
			}
			else if (m_CurrentIFreq == WideBandIfFreq && sm_WideBandBreaksDict.Count > 0)
			{
				m_bandBreakDict = sm_WideBandBreaksDict;
			}
			else
			{
				m_bandBreakDict = sm_NarrowBandBreaksDict;
			}

			m_InternalBandFactors = sm_SynthFactorsDict;
			m_BandTableStale = false;
		}

		protected override int FirstIndexForRFBand(int rfBand)
		{
			if (m_BandTableStale)
			{
				BindDataTables();
			}
			return (m_InternalBandFactors != null) ? m_InternalBandFactors.FirstIndexForRFBand(rfBand) : -1;
		}

		protected override int LastIndexForRFBand(int rfBand)
		{
			if (m_BandTableStale)
			{
				BindDataTables();
			}
			return (m_InternalBandFactors != null) ? m_InternalBandFactors.LastIndexForRFBand(rfBand) : -1;
		}

		protected override Dictionary<int, BandBreakInfo> BandBreaksHt(double IFFreq)
		{
			Dictionary<int, BandBreakInfo> retB = null;

			if (IFFreq == NarrowBandIfFreq)
			{
				retB = sm_NarrowBandBreaksDict;
			}
			else if (IFFreq == WideBandIfFreq)
			{
				retB = sm_WideBandBreaksDict;
			}

			return retB;
		}

		/// <summary>
		/// Band-break rows above the highest band of the installed frequency option are ignored.
		/// </summary>
		protected override bool CheckBandBreaksAgainstOptions(int index, string tableName)
		{
			return index <= GetMaxBandBasedOnOptions();
		}

		/// <summary>
		/// Keeps a row of the synthesizer internal factors; a column the row leaves empty keeps
		/// its previous value.
		/// </summary>
		protected void SynthInternalFactorsRowChanged(object sender, SynthCalFileChangedEventArgs e)
		{
			InternalTable interTable;
			if (!sm_SynthFactorsDict.TryGetValue(e.Index, out interTable))
			{
				interTable = new InternalTable();
				sm_SynthFactorsDict.Add(e.Index, interTable);
			}

			interTable.Index = e.Index;
			interTable.LOHarmonic = e.Value.getLOHarmonic();
			interTable.VCOHarmonic = e.Value.getVCOHarmonic();
			interTable.LOBand = e.Value.getLOBand();

			try
			{
				interTable.RFBand = e.Value.getRFBand();
			}
			catch
			{
			}

			try
			{
				interTable.VCOBand = e.Value.getVCOBand();
			}
			catch
			{
			}

			try
			{
				interTable.MaxSweepRateSLN = e.Value.getMaximumSweepRateSLN();
			}
			catch
			{
			}

			try
			{
				interTable.MaxSweepRateSLW = e.Value.getMaximumSweepRateSLW();
			}
			catch
			{
			}

			m_newInternalTable = true;
		}

		/// <summary>
		/// Keeps a switch point (amplitude) of the internal tracking generator attenuator.
		/// </summary>
		protected void TGAttenuatorBreaksRowChanged(object sender, CalFileChangedEventArgs e)
		{
			if (sm_InternalTGAttenuatorBreaksHt == null)
			{
				sm_InternalTGAttenuatorBreaksHt = new Hashtable();
			}
			sm_InternalTGAttenuatorBreaksHt[e.Index] = e.Value;
			m_internalTgAttenuatorBreakHt = sm_InternalTGAttenuatorBreaksHt;
		}

		/// <summary>
		/// Row 1 of VCOPrestoSigmaDeltaOrder is the dither order of the data segments.
		/// </summary>
		protected void VCOPrestoSigmaDeltaOrderRowChanged(object sender, CalFileChangedEventArgs e)
		{
			if (e.Index == 1)
			{
				m_SigmaDeltaOrder = (int)e.Value;
			}
		}

		#endregion Cal tables

		#region Synthesizer state

		/// <summary>
		/// Keeps the band locks, the moving second LO choice and the current sweep segments in
		/// m_SynthesizerState; anything saved before is dropped.
		/// </summary>
		public virtual void SaveSynthesizerState()
		{
			if (m_SynthesizerState == null)
			{
				m_SynthesizerState = new Dictionary<string, object>();
			}
			else
			{
				m_SynthesizerState.Clear();
			}

			m_SynthesizerState.Add("LOBandLock", LOBandLock);
			m_SynthesizerState.Add("BandLock", BandLock);
			m_SynthesizerState.Add("Moving2ndLOSelect", m_moving2ndLOSelect);
			if (m_SegmentsInfo != null && m_SegmentsInfo.Count > 0)
			{
				m_SynthesizerState.Add("SegmentsInfo", m_SegmentsInfo);
			}
		}

		#endregion Synthesizer state

		#region Sweep setup

		/// <summary>
		/// Makes the LO segment of each sweep segment. A segment's BandBreakIndex indexes the
		/// capability list last returned by CalculateCapability.
		/// </summary>
		/// <param name="segments">Sweep segments</param>
		public override void PreviewFullSweep(List<SweepSegmentInfo> segments)
		{
			UpdateResidualLists();
			UpdateInternalFactors(ref m_InternalFactorList);

			IList<CapabilityItem> breaks = m_BandBreakArrForLOSpurAndRFResidResp;

			foreach (SweepSegmentInfo seg in segments)
			{
				seg.LOSegments.Clear();

				int breakIndex = seg.BandBreakIndex;
				if (breakIndex < 0 || breakIndex >= breaks.Count)
				{
					throw new Exception(String.Format("VCOLiteBaseSynthesizer::PreviewFullSweep(): Invalid BandBreakIndex = {0}", breakIndex));
				}
				int nextBreakIndex = (breakIndex + 1 < breaks.Count) ? breakIndex + 1 : breakIndex;

				int rfBand = MapLOBandToHarmonicBand(breakIndex);
				int realBandBreakIndex = AdjustBandBreakIndex(breaks[breakIndex].Frequency, breaks[nextBreakIndex].Frequency, breakIndex);

				InternalTable currentBand = null;
				foreach (InternalTable table in m_InternalFactorList)
				{
					if (table.Index == realBandBreakIndex)
					{
						currentBand = table;
						break;
					}
				}

				if (LOBandLock != -1)
				{
					FindBandInfoWhenBandLocked(ref currentBand, ref realBandBreakIndex);
				}

				if (currentBand == null)
				{
					throw new Exception(String.Format("VCOLiteBaseSynthesizer::PreviewFullSweep(): No synthesizer factors for LO band {0}", realBandBreakIndex));
				}

				// The LO is offset to make up for the second LO's error when it is moved.
				double secondLOFreq = GetSecondLOFreq(seg.StartFreq, seg.StopFreq, m_moving2ndLOSelect, realBandBreakIndex);
				bool loFreqOffset = (secondLOFreq != GetSecondLOFreq(seg.StartFreq, seg.StopFreq, Moving2ndLOSelectEnum.NoMove, realBandBreakIndex));
				seg.VariableSecondLOFreq = secondLOFreq;

				double ifFreq = CalculateIFFreq(rfBand, secondLOFreq);

				LODataAcqSegment loSegment = CreateLOSegment(seg, currentBand, ifFreq, loFreqOffset);
				loSegment.RFBand = rfBand;
				loSegment.LOBand = currentBand.LOBand;
				if (SaveBandBreakAndVCOBandInSegment)
				{
					loSegment.LOBandIndex = realBandBreakIndex;
					loSegment.VCOBand = currentBand.VCOBand;
				}
				loSegment.PLLMode = PLLMode.FracN;
				loSegment.TGState = TGState;
				loSegment.ResBw = seg.ResBw;
				loSegment.MaximumSweepRate = (loSegment.LOMode == LOMode.Norm || loSegment.LOMode == LOMode.Coarse)
					? currentBand.MaxSweepRateSLN : currentBand.MaxSweepRateSLW;

				// For TG stepping, data acquisition runs from the center of the first bucket to
				// the center of the last one.
				if (loSegment.TGState && seg.NBuckets > 1)
				{
					double span = seg.StopFreq - seg.StartFreq;
					loSegment.DataAcqStart.Freq = seg.StartFreq + (span / (2 * (seg.NBuckets - 1)));
					loSegment.DataAcqStop.Freq = seg.StopFreq - (span / (2 * (seg.NBuckets - 1)));
					loSegment.ApplyDelayCompensation = false;
				}
				else
				{
					loSegment.DataAcqStart.Freq = seg.StartFreq;
					loSegment.DataAcqStop.Freq = seg.StopFreq;
				}

				double spanFreq = seg.StopFreq - seg.StartFreq;
				if (spanFreq != 0)
				{
					loSegment.DataAcqSweepTime = seg.SweepTime * (loSegment.DataAcqStop.Freq - loSegment.DataAcqStart.Freq) / spanFreq;
				}
				else
				{
					loSegment.DataAcqSweepTime = seg.SweepTime;
				}

				loSegment.PosNegMixing = DeterminePositiveOrNegativeMixing(loSegment.LOHarmonic,
					loSegment.LOMultiplierHarmonic, loSegment.RFBand);

				loSegment.Apply();
				seg.LOSegments.Add(loSegment);
			}
		}

		/// <summary>
		/// Inserts the transition segments between consecutive data segments and, unless the
		/// sweep is a single zero-span segment, the retrace from the last data segment back to
		/// the first; then marks dither reset and fast lock and applies every segment.
		/// </summary>
		public override void PostPreviewFullSweep(IList<SweepSegmentInfo> segments)
		{
			LODataAcqSegment firstDataSegment = null;
			LODataAcqSegment lastDataSegment = null;

			for (int i = 0; i < segments.Count; i++)
			{
				SweepSegmentInfo seg = segments[i];
				for (int j = 0; j < seg.LOSegments.Count; j++)
				{
					LODataAcqSegment loSegment = (LODataAcqSegment)seg.LOSegments[j];
					if (loSegment.SegmentType != SegmentType.DataAcq)
					{
						continue;
					}

					if (firstDataSegment == null)
					{
						firstDataSegment = loSegment;
					}
					lastDataSegment = loSegment;

					LODataAcqSegment nextLoSegment;
					if (j < seg.LOSegments.Count - 1)
					{
						nextLoSegment = (LODataAcqSegment)seg.LOSegments[j + 1];
					}
					else if (i < segments.Count - 1 && segments[i + 1].LOSegments.Count > 0)
					{
						nextLoSegment = (LODataAcqSegment)segments[i + 1].LOSegments[0];
					}
					else
					{
						continue;
					}

					if (!NeedsTransition(loSegment, nextLoSegment))
					{
						continue;
					}

					LODataAcqSegment lastTransitionSegment = null;
					foreach (LODataAcqSegment transitionSegment in CalcTransitionSegments(loSegment, nextLoSegment))
					{
						if (transitionSegment != null)
						{
							// j is moved past each inserted transition, so it is not taken for a
							// data segment.
							seg.LOSegments.Insert(++j, transitionSegment);
							lastTransitionSegment = transitionSegment;
						}
					}

					// The IF must settle after the last transition, before the next data segment;
					// Apply turns the post-sweep time into the post-sweep delay.
					if (lastTransitionSegment != null)
					{
						lastTransitionSegment.PostSweepTime = seg.IFSettlingDelay;
					}
				}
			}

			if (firstDataSegment != null
				&& (firstDataSegment != lastDataSegment || (firstDataSegment.SweepMode & LOSweepMode.ZeroSpan) == 0)
				&& NeedsTransition(lastDataSegment, firstDataSegment))
			{
				SweepSegmentInfo lastSeg = segments[segments.Count - 1];
				foreach (LODataAcqSegment retraceSegment in CalcRetraceSegments(lastDataSegment, firstDataSegment))
				{
					if (retraceSegment != null)
					{
						lastSeg.LOSegments.Add(retraceSegment);
					}
				}
			}

			// The retrace calculation moves the edges of the data segments it starts and ends
			// at; applying every segment again puts them back.
			LODataAcqSegment preLoSegment = null;
			foreach (SweepSegmentInfo seg in segments)
			{
				foreach (LODataAcqSegment loSegment in seg.LOSegments)
				{
					loSegment.Apply();
					if (preLoSegment != null)
					{
						loSegment.DitherResetEnable = EnableDitherReset && (preLoSegment.LOBand != loSegment.LOBand);
						loSegment.FastLockEnable = (preLoSegment.Stop.FracNFreq != loSegment.Start.FracNFreq);
					}
					preLoSegment = loSegment;
				}
			}
		}

		/// <summary>
		/// Transition segments between two LO segments: one transition, none when nothing
		/// changes.
		/// </summary>
		protected virtual LODataAcqSegment[] CalcTransitionSegments(LODataAcqSegment loSegment, LODataAcqSegment nextLoSegment)
		{
			List<LODataAcqSegment> transitionSegments = new List<LODataAcqSegment>();
			LODataAcqSegment transitionSegment = CalcTransitionSegment(loSegment, nextLoSegment, false);
			if (transitionSegment != null)
			{
				transitionSegments.Add(transitionSegment);
			}
			return transitionSegments.ToArray();
		}

		/// <summary>
		/// The first IF of a segment: the sum of the IF and the second LO in harmonic band 0,
		/// where the LO converts up, and the IF itself in the other bands (as VCOSynthesizer).
		/// </summary>
		protected virtual double CalculateIFFreq(int rfBand, double SecondLOFreq)
		{
			if (rfBand == 0)
			{
				return m_CurrentIFreq + SecondLOFreq;
			}
			return m_CurrentIFreq;
		}

		/// <summary>
		/// Keeps the sweep segments and programs the first LO segment page.
		/// </summary>
		public override void InitializeFullSweep(IList<SweepSegmentInfo> segments)
		{
			PhysicsTrace.Trace(TraceEventType.Resume, "VCOLiteBaseSynthesizer::InitializeFullSweep");

			m_SegmentsInfo = segments;
			m_LOSegments = new LOSegmentTable(segments);
			m_LOSegments.SetCurrentPage(segments[0]);
			ProgramSegmentPage();
		}

		protected override void ProgramSegmentPage()
		{
			m_LOSegments.SetLoadedPage();
			ProgramLOController(new List<LODataAcqSegment>(m_LOSegments.CurrentPage).ToArray());
		}

		/// <summary>
		/// Frequencies of the FracN sweep of one LO segment, in the dual-loop sweep info the
		/// crusher VCO synthesizer also fills: the pre-start compensation word is cleared, and a
		/// sweep runs over the data-acquisition part and ends at the segment stop.
		/// </summary>
		protected virtual void ProgramFracNSweepInfo(FracNSweepInfo fracNSweep, LODataAcqSegment loSegment)
		{
			fracNSweep.Start.Freq = loSegment.Start.FracNFreq;

			if ((loSegment.SweepMode & LOSweepMode.ZeroSpan) != 0 ||
				(loSegment.SweepMode & LOSweepMode.Tune) != 0)
			{
				fracNSweep.Stop.Freq = loSegment.Stop.FracNFreq;
				fracNSweep.PostStop.Freq = loSegment.Stop.FracNFreq;
				fracNSweep.Increment.SetNF(loSegment.NFIncrement);
				fracNSweep.Step.NF = loSegment.NFStep;
				fracNSweep.PreStart.NF = 0.0;
			}
			else if (loSegment.SweepMode == LOSweepMode.Swept)
			{
				fracNSweep.Stop.Freq = loSegment.DataAcqStop.FracNFreq;
				fracNSweep.PostStop.Freq = loSegment.Stop.FracNFreq;
				fracNSweep.Increment.SetNF(loSegment.NFIncrement);
				fracNSweep.PreStart.NF = 0.0;
				fracNSweep.Step.NF = loSegment.GateBackupNFStep;
			}
			else if (loSegment.SweepMode == LOSweepMode.Stepped)
			{
				fracNSweep.Stop.Freq = loSegment.Stop.FracNFreq;
				fracNSweep.Increment.SetNF(loSegment.NFIncrement);
				fracNSweep.Step.NF = loSegment.NFStep;
				fracNSweep.GateBackupStep.NF = loSegment.GateBackupNFStep;
				fracNSweep.PreStart.NF = 0.0;
			}
			else
			{
				throw new Exception("VCOLiteBaseSynthesizer::ProgramFracNSweepInfo(): Invalid sweep mode");
			}
		}

		/// <summary>
		/// True unless the LO frequency, LO band and VCO band all carry over unchanged.
		/// </summary>
		private static bool NeedsTransition(LODataAcqSegment loSegment, LODataAcqSegment nextLoSegment)
		{
			return loSegment.Stop.LOFreq != nextLoSegment.Start.LOFreq
				|| loSegment.LOBand != nextLoSegment.LOBand
				|| loSegment.VCOBand != nextLoSegment.VCOBand;
		}

		#endregion Sweep setup

		#region Tuning

		public override void SetupSweep(double startFrequency, double stopFrequency, double sweepTime, int nBuckets)
		{
			SweepRange(startFrequency, stopFrequency, sweepTime, nBuckets, CurrentLOMode());
		}

		/// <summary>
		/// Tunes to a fixed frequency in the wide-loop mode, as the other synthesizer families
		/// tune in theirs.
		/// </summary>
		public override void Tune(double centerFrequency)
		{
			Tune(centerFrequency, LOMode.Fast);
		}

		public override void Tune(double centerFrequency, LOMode loMode)
		{
			SweepRange(centerFrequency, centerFrequency, 0.0, 0, loMode);
		}

		/// <summary>
		/// Sweeps (or, for equal frequencies, tunes) the LO over one range: the range is cut at
		/// the capability breaks for it, and the segments are previewed and programmed. The
		/// capability lists, user frequencies and second LO choice of the host are kept.
		/// </summary>
		private void SweepRange(double startFrequency, double stopFrequency, double sweepTime, int nBuckets, LOMode loMode)
		{
			IList<CapabilityItem> savedBandBreakArr = m_BandBreakArr;
			IList<CapabilityItem> savedBreaks = m_BandBreakArrForLOSpurAndRFResidResp;
			Moving2ndLOSelectEnum savedMoving2ndLOSelect = m_moving2ndLOSelect;
			double savedUserStartCenterFreq = UserStartCenterFreq;
			double savedUserStopCenterFreq = UserStopCenterFreq;

			try
			{
				UserStartCenterFreq = startFrequency;
				UserStopCenterFreq = stopFrequency;
				// The derived synthesizers keep the list they return as the capability list the
				// segments index.
				IList<CapabilityItem> breaks = CalculateCapability(loMode, PreAmpMode.preAmpOff);
				m_BandBreakArrForLOSpurAndRFResidResp = breaks;

				int startSegIndex = -1;
				int stopSegIndex = -1;
				GetStartStopIndices(breaks, startFrequency, stopFrequency, ref startSegIndex, ref stopSegIndex);
				if (startSegIndex < 0 || stopSegIndex < startSegIndex)
				{
					throw new Exception(String.Format("VCOLiteBaseSynthesizer::Tune(): No LO band for {0} to {1} Hz", startFrequency, stopFrequency));
				}

				double span = stopFrequency - startFrequency;
				List<SweepSegmentInfo> ssList = new List<SweepSegmentInfo>();
				for (int k = startSegIndex; k <= stopSegIndex; k++)
				{
					double segStart = (k == startSegIndex) ? startFrequency : breaks[k].Frequency;
					double segStop = (k == stopSegIndex) ? stopFrequency : breaks[k + 1].Frequency;
					double fraction = (span != 0) ? (segStop - segStart) / span : 1.0;

					SweepSegmentInfo seg = new SweepSegmentInfo();
					seg.Index = k - startSegIndex;
					seg.SegmentCount = stopSegIndex - startSegIndex + 1;
					seg.StartFreq = segStart;
					seg.StopFreq = segStop;
					seg.SweepTime = sweepTime * fraction;
					seg.NBuckets = (int)Math.Round(nBuckets * fraction);
					seg.LOMode = loMode;
					seg.ResBw = m_UserIFBW;
					seg.BandBreakIndex = k;
					ssList.Add(seg);
				}

				PreviewFullSweep(ssList);

				SweepSegmentInfo[] segments = ssList.ToArray();

				PostPreviewFullSweep(segments);

				InitializeFullSweep(segments);

				InitNewSweep(segments[0]);
			}
			finally
			{
				m_BandBreakArr = savedBandBreakArr;
				m_BandBreakArrForLOSpurAndRFResidResp = savedBreaks;
				m_moving2ndLOSelect = savedMoving2ndLOSelect;
				UserStartCenterFreq = savedUserStartCenterFreq;
				UserStopCenterFreq = savedUserStopCenterFreq;
			}
		}

		/// <summary>
		/// LO mode of the current sweep.
		/// </summary>
		private LOMode CurrentLOMode()
		{
			if (m_SegmentsInfo == null || m_SegmentsInfo.Count == 0)
			{
				throw new Exception("VCOLiteBaseSynthesizer::Tune(): No sweep has set an LO mode; give the LO mode");
			}
			return m_SegmentsInfo[0].LOMode;
		}

		#endregion Tuning

		#region Sweep state machine

		/// <summary>
		/// Starts the sweep state machine (ControlSSM 0).
		/// </summary>
		public override void EnableSSM()
		{
			if (ControlSSM.Value != 0ul)
			{
				PhysicsTrace.Trace(TraceEventType.Resume, "Enable SSM");
				ControlSSM.Set((ushort)0);
				if (m_BusCtrl != null)
				{
					m_BusCtrl.SyncIo();
				}
			}
		}

		/// <summary>
		/// Stops the sweep state machine (ControlSSM 1), so no clock runs while segments are
		/// programmed.
		/// </summary>
		public override void DisableSSM()
		{
			if (ControlSSM.Value != 1ul)
			{
				PhysicsTrace.Trace(TraceEventType.Information, "Disable SSM");
				ControlSSM.Set((ushort)1);
				if (m_BusCtrl != null)
				{
					m_BusCtrl.SyncIo();
				}
			}
		}

		/// <summary>
		/// Points the segment counter back at the first segment when the sweep does not always
		/// start there.
		/// </summary>
		public override void ResetStartCounter()
		{
			if (StartCounterNeedsReset)
			{
				DisableSSM();
				StartCountLatch.Set(0);
				StrobeLatch.Set((byte)LOStrobeLatch.DataAcqCountLoad);
				if (m_BusCtrl != null)
				{
					m_BusCtrl.SyncIo();
				}
			}
		}

		/// <summary>
		/// Waits until the cycle-slip status clears, at most timeoutSecs; reports an unlock and
		/// returns false when it does not.
		/// </summary>
		/// <param name="timeoutSecs">Longest wait in seconds</param>
		/// <returns>True when locked</returns>
		protected bool WaitForLock(double timeoutSecs)
		{
			int maxPolls = (int)Math.Ceiling(timeoutSecs / LockPollPeriod);
			int polls = 0;
			while (StatusCycleSlip.Value > 0ul)
			{
				if (polls++ < maxPolls)
				{
					SystemTimer.Tarry(LockPollPeriod);
				}
				else
				{
					PhysicsTrace.Trace(TraceEventType.Error, "VCOLiteBaseSynthesizer::WaitForLock(): LO unlocked");
					ReportUnlock();
					return false;
				}
			}
			return true;
		}

		#endregion Sweep state machine
	}
}
