using System;
using Agilent.SAPhysics;
using Agilent.Physics;
using Agilent.PhysicsServices;
using Agilent.SA.BackusDsp;
using Agilent.SAPhysics.ExternalLO;
using System.Collections;
using Agilent.SAPhysics.AlignData.SqlDb;
using Agilent.SAPhysics.AlignData.CalFiles;

using Agilent.Physics.HardwareManager;



namespace HADS
{
	/// <summary>
	/// HADS Synthesizer with 2 VCOs(VCOLiteBaseSynthesizer) configuration
	/// </summary>
	public abstract class DoubleVCOBaseSynthesizer : VCOLiteBaseSynthesizer
	{
		#region LOControlValues enum

		/// <summary>
		/// Base class HADS synthesizer LO Control settings values
		/// </summary>
		protected enum LOControlValues
		{
			// LO BPF should be 4.0EJ of 2.05EJ
			LOBPF_2000_4000M = 145,
			LOBPF_3950_5050M = 160,
			LOBPF_4700_5800M = 136,
			LOBPF_5400_7000M = 66,
			LOBPF_6950_8000M = 6,

			VCO0LoopGainSegment0_Ctrl = 6,   // ok
			VCO0LoopGainSegment1_Ctrl = 7,   // ok
			VCO0LoopGainSegment2_Ctrl = 4,   // ok
			VCO0LoopGainSegment3_Ctrl = 5,   // ok
			VCO0LoopGainSegment4_Ctrl = 5,   // ok
			VCO0LoopGainSegment5_Ctrl = 2,   // ok

			VCO1LoopGainSegment0_Ctrl = 1,   // ok
			VCO1LoopGainSegment1_Ctrl = 14,  // ok
			VCO1LoopGainSegment2_Ctrl = 14,  // ok
			VCO1LoopGainSegment3_Ctrl = 14,  // ok
			VCO1LoopGainSegment4_Ctrl = 13,  // ok
			VCO1LoopGainSegment5_Ctrl = 13,  // ok

			VCOLoopGain_2000M = 5,   // ok

			LoopBandWidth_SLN = 6,		//0000 0110 %00b ok
			LoopBandWidth_SLW = 1 		//0000 0001 %01b ok
		}

		#endregion LOControlValues enum

		#region Constants
		// use two different VCOs, the new VCOs are connected to the old VCOs in parallel
		protected const double LowEndVCOFreqL = 1.9e9;		// MUST BE LOWER THAN ALL BREAK POINTS
		protected const double LowEndVCOFreqH = 3.1e9;
		protected const double LowEndVCOBreakF = 2.7e9;
		protected const double HighEndVCOFreqL = 2.95e9;
		protected const double HighEndVCOFreqH = 4.2e9;
		protected const double HighEndVCOBreakF = 3.8e9;

		// Available VCOs versus IFs to get coverage of the supported VCO frequency range
		//≤557.15MHz	VCO1	1.9-3.1GHz
		//≥631.15MHz	VCO1	2.95-4.2GHz
		protected const double LowEndVCOBreakF1 = 2.1e9;
		protected const double LowEndVCOBreakF0 = 2.5e9;
		protected const double InitialRefFreq = 100.0e6;

		#endregion Constants

		public Latch LoCrusherModeCtrlLatch;
		public Latch LoCrusherWorkModeCtrlLatch;

		// Local spur for receiver
		protected static ArrayList m_LOSpurFreqPointInBand9;
		protected static ArrayList m_LOSpurFreqPointInBand10;
		protected static ArrayList m_LOSpurFreqPointInBand11;
		protected static ArrayList m_LOSpurFreqPointInBand12;
		protected static ArrayList m_LOSpurFreqPointInBand13;
		// RF residual values used to move LO away from the location of RF residual spurs, listed by frequency
		protected static ArrayList m_SweptRFResiRespFreqInBand9;
		protected static ArrayList m_SweptRFResiRespFreqInBand10;
		protected static ArrayList m_SweptRFResiRespFreqInBand11;
		protected static ArrayList m_SweptRFResiRespFreqInBand12;
		protected static ArrayList m_SweptRFResiRespFreqInBand13;
		protected static ArrayList m_FftRFResiRespFreqInBand9;
		protected static ArrayList m_FftRFResiRespFreqInBand10;
		protected static ArrayList m_FftRFResiRespFreqInBand11;
		protected static ArrayList m_FftRFResiRespFreqInBand12;
		protected static ArrayList m_FftRFResiRespFreqInBand13;
        protected static Hashtable sm_EconUWSweptResidualsFreqHt;
        protected static Hashtable sm_EconUWFftResidualsFreqHt;
        protected static BasicCalFile.ItemChangedEventHandler sm_EconUWSweptResidualsFreq;
        protected static BasicCalFile.ItemChangedEventHandler sm_EconUWFftResidualsFreq;

		/// <summary>
		/// Default second LO frequency.
		/// </summary>
		protected abstract double Default2ndLoFreq
		{
			get;
		}

		/// <summary>
		/// Gets the cycle slip time for the given LO mode.
		/// </summary>
		/// <param name="mode">LO mode</param>
		/// <returns>Cycle slip time</returns>
		protected abstract double GetCycleSlipFromLoMode(LOMode mode);

        public DoubleVCOBaseSynthesizer() : base()
		{
			// These hashtables are static and are created only by the first instance; later
			// instances reuse the same tables.
			if (sm_EconUWSweptResidualsFreqHt == null)
			{
                sm_EconUWSweptResidualsFreqHt = new Hashtable();
			}
			if (sm_EconUWFftResidualsFreqHt == null)
			{
                sm_EconUWFftResidualsFreqHt = new Hashtable();
			}

			// For hid99
			m_Capabilities[0] = "DoubleVCO_PN1";
			m_Capabilities[1] = "FixedTuned,Swept";
			m_Capabilities[2] = "SLW,SLN";
		}		

		/// <summary>
		/// InitialReferenceFrequency property.
		/// </summary>
		protected override double InitialReferenceFrequency
		{
			get { return InitialRefFreq; }
		}		


		/// <summary>
		/// Binds the specified hardware manager to this object.
		/// </summary>
		/// <param name="hwMgr">Hardware manager</param>
		public override void Bind(HardwareManager hwMgr)
		{
			base.Bind(hwMgr);

			// Instances whose names contain "PredictSettings" never bind these latches, so they
			// must not program the hardware. GetSecondLOFreq likewise keeps the default second LO
			// for them.
			if (0 <= this.Name.IndexOf("PredictSettings"))
			{
				return;
			}

			this.VcoBandCtrlLatch.Bind(hwMgr);
			this.LoCrusherModeCtrlLatch.Bind(hwMgr);
			this.LoCrusherWorkModeCtrlLatch.Bind(hwMgr);
		}

		#region Virtual helper methods

		/// <summary>
		/// Setup initial transition segments.
		/// </summary>
		/// <param name="transitionLOSegment">Transition segment</param>
		protected override void SetupInitialTransitionSegment(ref LODataAcqSegment transitionLOSegment)
		{
			transitionLOSegment.SweepRate = 2e12;
			transitionLOSegment.Sync = HADS.Sync.Auto;
			transitionLOSegment.ApplyDelayCompensation = true;
			transitionLOSegment.LOReadyEnable = false;
			transitionLOSegment.LOMode = LOMode.Fast;
			transitionLOSegment.SegmentType = SegmentType.Transition;			
			transitionLOSegment.LOSegmentErrorMode = LOSegmentErrorMode.None;
			// Casting 0.00e-6 to uint gives zero, so both delays start at 0. ProgramLOController
			// may raise SweepDelay later.
			transitionLOSegment.PostSweepDelay = (uint) 0.00e-6;
			transitionLOSegment.SweepDelay = (uint) (0.00e-6);
			transitionLOSegment.SkipIntSwpCount = 0;
		}// InitialTransitionSegment


		/// <summary>
		/// Get start frequency and stop frequency indices when LOBandLock
		/// </summary>
		/// <param name="LOBandLock">LOBandLock</param>
		/// <param name="BandLock">BandLock</param>
		/// <param name="startSegIndex">Reference parameter returns start Frequency index</param>
		/// <param name="stopSegIndex">Reference parameter returns stop Frequency index</param>
		protected override void GetStartStopIndicesWhenBandLocked(int LOBandLock, int BandLock, ref int startSegIndex, ref int stopSegIndex)
		{
			// LO band lock is rejected for this configuration; both band-lock hooks always throw.
			throw new Exception("Configuration error: don't support LOBandLock funtion");
		}// StartStopIndiciesWhenBandLocked


		/// <summary>
		/// Find current band search bottom and top index when LOBandLock
		/// </summary>
		/// <param name="currentBand">New table of current Band index</param>
		/// <param name="realBandBreakIndex">Reference parameter returns real BandBreakIndex search bottom and top index</param>
		protected override void FindBandInfoWhenBandLocked(ref Synthesizer.InternalTable currentBand, ref int realBandBreakIndex)
		{
			throw new Exception("Configuration error: don't support LOBandLock funtion");
		}// FindBandInfoWhenBandLocked

		protected override double GetSecondLOFreq(double segmentStartFreq, double segmentStopFreq, Moving2ndLOSelectEnum arg, int segmentIndex)
		{	
			double secondLOFreq = Default2ndLoFreq;
			if (arg == Moving2ndLOSelectEnum.NoMove || this.Name.IndexOf("PredictSettings") >= 0)
				return secondLOFreq;

			// Zero span or fixed tune
			if (System.Math.Abs(segmentStopFreq - segmentStartFreq) < 1e-6)
			{
				// hid99, move segmentStartFreq and segmentStopFreq by SegmentEdgeAdjustment
				segmentStartFreq = segmentStartFreq - SegmentEdgeAdjustment;
				segmentStopFreq = segmentStopFreq + SegmentEdgeAdjustment;
				
				ArrayList appliedLOSpurFreqInThisBand = new ArrayList();
				ArrayList LOSpurFreqList = GetLOSpurFreqList(segmentIndex);
				ArrayList RFREsiRespFreqList = GetRFResidualResponseFreqList(segmentIndex);
				if (arg == Moving2ndLOSelectEnum.OnlyRemoveLOSpur)
				{
					appliedLOSpurFreqInThisBand = LOSpurFreqList;
				}
				else if (arg == Moving2ndLOSelectEnum.OnlyRemoveRFResidualResponse)
				{
					appliedLOSpurFreqInThisBand = RFREsiRespFreqList;
				}
				else if (arg == Moving2ndLOSelectEnum.RemoveLOSpurAndRFResidualResponse)
				{
					appliedLOSpurFreqInThisBand = GetLOAndRFResidualSpurList(LOSpurFreqList, RFREsiRespFreqList, segmentIndex);                  				
				}	
				// ToArray(typeof(double)) throws if any list entry is not a boxed double.
				double[] appliedLOSpurFreqArry = (double[]) appliedLOSpurFreqInThisBand.ToArray(typeof(double));
				for (int i=0; i<appliedLOSpurFreqArry.Length; i++)
				{
					if ((segmentStartFreq < appliedLOSpurFreqArry[i]) && (appliedLOSpurFreqArry[i] < segmentStopFreq))
					{
						// Every kind of hit moves the second LO down by a fixed 5 MHz. There is
						// only one alternative frequency and never an upward move.
						secondLOFreq = this.Default2ndLoFreq - 5.0e6;  // hid 99: HD_2n_LO_UW_241
						break;
					}
					else if (System.Math.Abs(segmentStartFreq - appliedLOSpurFreqArry[i]) < 1e-6 || System.Math.Abs(segmentStopFreq - appliedLOSpurFreqArry[i]) < 1e-6)
					{
						secondLOFreq = this.Default2ndLoFreq - 5.0e6; //hid 99: HD_2n_LO_UW_241
						break;
					}
				}
			}
			else  // Swept mode
			{
				ArrayList appliedLOSpurFreqInThisBand = new ArrayList();
				ArrayList RFREsiRespFreqInThisBand = new ArrayList();
				ArrayList LOSpurFreqList = GetLOSpurFreqList(segmentIndex);
				ArrayList RFREsiRespFreqList = GetRFResidualResponseFreqList(segmentIndex);

				if (arg == Moving2ndLOSelectEnum.OnlyRemoveLOSpur)
				{
					double[] appliedLOSpurFreqArry = (double[]) LOSpurFreqList.ToArray(typeof(double));
					double margin;
					// Wide spans use an 800 kHz guard around each LO spur and narrow spans a 2.5
					// MHz guard. For example, a 1 MHz span next to a spur at 3.000 GHz is hit from
					// 2.9992 GHz to 3.0008 GHz.
					if (segmentStopFreq - segmentStartFreq >= 666000.0)
					{
						margin = 800.0e3;  // Use design center tight HW in this situation
					}
					else
					{
						margin = 2.5e6;    // Use design center loose HW in this situation
					}
					
					for (int i=0; i<appliedLOSpurFreqArry.Length; i++)
					{
						if ((segmentStartFreq >= appliedLOSpurFreqArry[i] - margin && segmentStartFreq <= appliedLOSpurFreqArry[i] + margin)
							|| (segmentStopFreq >= appliedLOSpurFreqArry[i] - margin && segmentStopFreq <= appliedLOSpurFreqArry[i] + margin)
							|| (segmentStartFreq <= appliedLOSpurFreqArry[i] - margin && segmentStopFreq >= appliedLOSpurFreqArry[i] + margin))
						{
							secondLOFreq = this.Default2ndLoFreq - 5.0e6;
							break;
						}
						else if (System.Math.Abs(segmentStartFreq - appliedLOSpurFreqArry[i]) < 1e-6 || System.Math.Abs(segmentStopFreq - appliedLOSpurFreqArry[i]) < 1e-6)
						{
							secondLOFreq = this.Default2ndLoFreq - 5.0e6;
							break;
						}
					}
				}
				else if (arg == Moving2ndLOSelectEnum.OnlyRemoveRFResidualResponse)
				{
					double[] appliedRFREsiRespFreqArry = (double[]) RFREsiRespFreqList.ToArray(typeof(double));
					for (int i=0; i<appliedRFREsiRespFreqArry.Length; i++)
					{
						if ((segmentStartFreq < appliedRFREsiRespFreqArry[i]) && (appliedRFREsiRespFreqArry[i] < segmentStopFreq))
						{
							secondLOFreq = this.Default2ndLoFreq - 5.0e6;  // hid 99: HD_2n_LO_UW_241
							break;
						}
						else if (System.Math.Abs(segmentStartFreq - appliedRFREsiRespFreqArry[i]) < 1e-6 || System.Math.Abs(segmentStopFreq - appliedRFREsiRespFreqArry[i]) < 1e-6)
						{
							secondLOFreq = this.Default2ndLoFreq - 5.0e6; // hid 99: HD_2n_LO_UW_241
							break;
						}
					}
				}	
				else if (arg == Moving2ndLOSelectEnum.RemoveLOSpurAndRFResidualResponse)
				{
					// When both lists are checked, the RF-residual loop still runs after an
					// LO-spur hit, but it can only set the same shifted value again.
					double[] appliedLOSpurFreqArry = (double[]) LOSpurFreqList.ToArray(typeof(double));
					double margin;
					if (segmentStopFreq - segmentStartFreq >= 666000.0)
					{
						margin = 800.0e3;  // Use design center tight HW in this situation
					}
					else
					{
						margin = 2.5e6;    // Use design center loose HW in this situation
					}
					
					for (int i=0; i<appliedLOSpurFreqArry.Length; i++)
					{
						if ((segmentStartFreq >= appliedLOSpurFreqArry[i] - margin && segmentStartFreq <= appliedLOSpurFreqArry[i] + margin)
							|| (segmentStopFreq >= appliedLOSpurFreqArry[i] - margin && segmentStopFreq <= appliedLOSpurFreqArry[i] + margin)
							|| (segmentStartFreq <= appliedLOSpurFreqArry[i] - margin && segmentStopFreq >= appliedLOSpurFreqArry[i] + margin))
						{
							secondLOFreq = this.Default2ndLoFreq - 5.0e6;
							break;
						}
						else if (System.Math.Abs(segmentStartFreq - appliedLOSpurFreqArry[i]) < 1e-6 || System.Math.Abs(segmentStopFreq - appliedLOSpurFreqArry[i]) < 1e-6)
						{
							secondLOFreq = this.Default2ndLoFreq - 5.0e6;
							break;
						}
					}

					double[] appliedRFREsiRespFreqArry = (double[]) RFREsiRespFreqList.ToArray(typeof(double));
					for (int i=0; i<appliedRFREsiRespFreqArry.Length; i++)
					{
						if ((segmentStartFreq < appliedRFREsiRespFreqArry[i]) && (appliedRFREsiRespFreqArry[i] < segmentStopFreq))
						{
							secondLOFreq = this.Default2ndLoFreq - 5.0e6; // hid 99: HD_2n_LO_UW_241
							break;
						}
						else if (System.Math.Abs(segmentStartFreq - appliedRFREsiRespFreqArry[i]) < 1e-6 || System.Math.Abs(segmentStopFreq - appliedRFREsiRespFreqArry[i]) < 1e-6)
						{
							secondLOFreq = this.Default2ndLoFreq - 5.0e6; // hid 99: HD_2n_LO_UW_241
							break;
						}
					}
				}
			}			
			return secondLOFreq;
		} // Get2ndLOFreq

		/// <summary>
		/// Get applied residual list by combing the LO residual spur list and the RF residual
		/// response list, subclass can override this function to get different applied residual list
		/// </summary>
		/// <param name="LOSpurFreqList">LO spur frequency list</param>
		/// <param name="RFResidualResponseFreqList">RF residual response frequency list</param>
		/// <param name="segmentIndex">Band index</param>
		/// <returns>Applied spur list</returns>
		protected virtual ArrayList GetLOAndRFResidualSpurList(ArrayList LOSpurFreqList, ArrayList RFResidualResponseFreqList, int segmentIndex)
		{
			// AddRange and Sort act on the list passed in. This stays local only because the
			// Get...FreqList overrides for index 9 and above return new copies.
			LOSpurFreqList.AddRange(RFResidualResponseFreqList);
			ArrayList appliedLOSpurFreqList = LOSpurFreqList;
			appliedLOSpurFreqList.Sort();			
			
			return appliedLOSpurFreqList;
		}        
        

		/// <summary>
		/// CalcRetraceSegments
		/// </summary>
		/// <param name="loSegment"></param>
		/// <param name="nextLoSegment"></param>
		/// <returns></returns>
		protected override LODataAcqSegment[] CalcRetraceSegments(
			LODataAcqSegment loSegment, 
			LODataAcqSegment nextLoSegment)
		{
			ArrayList arrLOSegments = new ArrayList();

			/*
			 * nextLoSegment's lo mode = norm, and start vco freq will be adjusted to device frequency. 
			 * In original AnalogHardware synthesizer, device frequency is equal to vco frequency if the sweep 
			 * doesn't cross over break frequency. So synthesizer object doesn't need changing start VCO frequency.
			 * In VCOLite synthesizer, device frequency adjustment rule is under subclass synthesizer. 
			 * CalcSegments doesn't specify device frequency adjustment rule, so synthesizer 
			 * doesn't know how to change start vco frequency to the right device frequency. 
			 */
			LODataAcqSegment transitionSegment = CalcTransitionSegment(loSegment, nextLoSegment, true);
			// A null result from CalcTransitionSegment (no change between segments) reaches this
			// dereference, so this path assumes the two segments differ.
			if(transitionSegment.VCOBand == 0)
			{
				/* no matter what LOMode is for nextLoSegment, when VCOBand between to changed, 
				 * a divide-by-4 transition segment will be need. 
				 * We divide the retrace of each LO segment to 2 parts. LowEndVCOFreqL is a arbitrary use. 
				 */
				if(transitionSegment.Start.VCOFreq>= LowEndVCOFreqL&&transitionSegment.Start.VCOFreq<=LowEndVCOFreqH)	// in one side of LowEndVCORange
				{	
					BreakSegmentsBasedLoopGain(transitionSegment, loSegment, nextLoSegment, arrLOSegments, LowEndVCOBreakF);	
				}
				else
				{																								// across from Low End VCO Range
					// The retrace that leaves the low-end VCO range is split at LowEndVCOFreqH:
					// first a leg on VCO band 1 up to the range edge, then a leg on band 0 from
					// that edge to the real target.
					double nextVCOStartFreq = transitionSegment.Stop.VCOFreq;		// remember stop freq in High End VCO Range
					nextLoSegment.Start.VCOFreq=LowEndVCOFreqH;						// start freq is the end of Low End VCO Range
					nextLoSegment.VCOBand = 1;
				
					transitionSegment = CalcTransitionSegment(loSegment, nextLoSegment, true);
					BreakSegmentsBasedLoopGain(transitionSegment, loSegment, nextLoSegment, arrLOSegments, HighEndVCOBreakF);
					
					// The stop of loSegment and the start and VCO band of nextLoSegment are
					// changed in place, so the caller sees these new values after the call
					// returns.
					loSegment.Stop.VCOFreq = LowEndVCOFreqH;
					nextLoSegment.Start.VCOFreq=nextVCOStartFreq;
					nextLoSegment.VCOBand = 0;
					transitionSegment = CalcTransitionSegment(loSegment, nextLoSegment, true);
					BreakSegmentsBasedLoopGain(transitionSegment, loSegment, nextLoSegment, arrLOSegments, LowEndVCOBreakF);
				}
			}// if bands are equal

			// Runs after the band-0 block as well, so a band-0 retrace whose last leg ends on VCO
			// band 1 also passes through this block.
			if (transitionSegment.VCOBand == 1)
			{			
				// no matter what LOMode is for nextLoSegment, when VCOBand between to changed, 
				// a divide-by-4 transition segment will be need. 
				// We divide the retrace of each LO segment to 2 parts. HighEndVCOFreqL is a arbitrary use. 
				if(transitionSegment.Start.VCOFreq>= HighEndVCOFreqL&&transitionSegment.Start.VCOFreq<=HighEndVCOFreqH)	// in one side of LowEndVCORange, 
				{
					BreakSegmentsBasedLoopGain(transitionSegment, loSegment, nextLoSegment, arrLOSegments, HighEndVCOBreakF);
				}else	// across from High End VCO Range
				{
					// The mirror of the band-0 split: the first leg goes on VCO band 0 to
					// HighEndVCOFreqL, then the second leg goes on band 1 to the real target.
					double nextVCOStartFreq = transitionSegment.Stop.VCOFreq;	//remember stop freq in High End VCO Range
					nextLoSegment.Start.VCOFreq=HighEndVCOFreqL;						//start freq is the beginning of High End VCO Range
					nextLoSegment.VCOBand = 0;

					transitionSegment = CalcTransitionSegment(loSegment, nextLoSegment, true);
					BreakSegmentsBasedLoopGain(transitionSegment, loSegment, nextLoSegment, arrLOSegments, LowEndVCOBreakF);
					
					loSegment.Stop.VCOFreq = HighEndVCOFreqL;
					nextLoSegment.Start.VCOFreq=nextVCOStartFreq;
					nextLoSegment.VCOBand = 1;

					transitionSegment = CalcTransitionSegment(loSegment, nextLoSegment, true);
					BreakSegmentsBasedLoopGain(transitionSegment, loSegment, nextLoSegment, arrLOSegments, HighEndVCOBreakF);
				}
			}

			return (LODataAcqSegment[]) arrLOSegments.ToArray(typeof(LODataAcqSegment));
		}// CalcRetraceSegments


		/// <summary>
		///CCalcTransitionSegments 
		/// </summary>
		/// <param name="loSegment"></param>
		/// <param name="nextLoSegment"></param>
		/// <param name="retraceSegment"></param>
		/// <returns></returns>
		protected override LODataAcqSegment CalcTransitionSegment(  
			LODataAcqSegment loSegment,   
			LODataAcqSegment nextLoSegment, 
			bool retraceSegment)
		{
			// Returns null when the LO frequency, LO band and VCO band all carry over unchanged,
			// so callers must handle a null transition segment.
			if( loSegment.Stop.LOFreq == nextLoSegment.Start.LOFreq
				&& loSegment.LOBand == nextLoSegment.LOBand
				&& loSegment.VCOBand == nextLoSegment.VCOBand)
			{
				return null;
			}

			LODataAcqSegment transitionSegment = null;
			if (loSegment.LOBand != nextLoSegment.LOBand || loSegment.IFFreq != nextLoSegment.IFFreq 
				|| loSegment.VCOBand != nextLoSegment.VCOBand)
			{
				transitionSegment = GetTransitionSegment(
					loSegment.Stop.LOFreq / loSegment.VCOHarmonic,				// Divide by 2 or divide by 4
					nextLoSegment.Start.LOFreq / nextLoSegment.VCOHarmonic, nextLoSegment); 
			}
			else if (retraceSegment == true)
			{
				// For retrace, this may cause extra lockout, but better than changing synth for every pass				
				transitionSegment = GetTransitionSegment(
					loSegment.Stop.LOFreq / loSegment.VCOHarmonic,				// Divide by 2 or divide by 4
					nextLoSegment.Start.LOFreq / nextLoSegment.VCOHarmonic, nextLoSegment);  
			}
			else
			{
				return transitionSegment;
			}

			transitionSegment.Apply();
			return transitionSegment;
		}// CalcTransitionSegments


		/// <summary>
		/// GetTranSegment
		/// </summary>
		/// <param name="startFreq"></param>
		/// <param name="stopFreq"></param>
		/// <param name="fromLOSegment"></param>
		/// <returns></returns>
		protected override LODataAcqSegment GetTransitionSegment(
			double startFreq, 
			double stopFreq, 
			LODataAcqSegment fromLOSegment)
		{			
			// The transition is cloned from the destination segment, so it inherits that segment's
			// VCO band and harmonic. The inputs are VCO frequencies and are multiplied back up to
			// LO frequency.
			LODataAcqSegment transitionLOSegment = (LODataAcqSegment) fromLOSegment.Clone();
			transitionLOSegment.Start.LOFreq = startFreq * transitionLOSegment.VCOHarmonic;
			transitionLOSegment.Stop.LOFreq = stopFreq * transitionLOSegment.VCOHarmonic;

			SetupInitialTransitionSegment(ref transitionLOSegment);
			// Transition segments always use XOR phase-lock mode, which sets both LO crusher
			// latches to 1 in ProgramLOController.
			transitionLOSegment.PLLMode = PLLMode.XOR;
			transitionLOSegment.Apply();

			return transitionLOSegment;
		}// GetTranSegment


		/// <summary>
		/// Program the LO Controller latches, in addition, we have to set the FracN synthesizer.
		/// </summary>
		/// <param name="loSegments">LO segment to program into controller.</param>
		protected override void ProgramLOController(LODataAcqSegment[] loSegments)
		{
			LOMode lomode = LOMode.Norm;

			SegmentControl segControl = new SegmentControl();
			FracNSweepInfo[] sweepInfo;

			FracNSweepInfo[] synergyHWSweepInfo = new DualLoopLOFracNSweepInfo[loSegments.Length];
			sweepInfo = synergyHWSweepInfo;

			int sigmaDeltaOrder = 0;

			// Prevent clocks from running before programming frequency.
			DisableSSM();

			// Clear the Sweep Start
			StartCountLatch.Set(0);
			
			// Reset the Fr_N StrobeLatch
			StrobeLatch.Set((byte) LOStrobeLatch.DataAcqCountLoad);

			uint gateOn;
			if (GateMethod == GateMethod.Hybrid)
			{
				gateOn = 1;
			}
			else
			{
				gateOn = 0;
			}

			for (int index = 0; index < loSegments.Length; index++)
			{
				// Reset values because they are or-ed
				segControl = new SegmentControl();
				LODataAcqSegment loSegment = loSegments[index];
				lomode = loSegment.LOMode;

				// Initialize FracN
				double fracNNFreq = InitialRefFreq;

				// Set Sigma-Delta Order before we start to sweep, and go in order.
				sweepInfo[index] = new DualLoopLOFracNSweepInfo(fracNNFreq);
				ProgramFracNSweepInfo(sweepInfo[index], loSegment);

				if (!loSegment.HwAccListSweep)
					segControl.LOGateEnable = (byte)gateOn;

				// Clock Slip
				double cycSlip = GetCycleSlipFromLoMode(lomode);

				// The timer counts in 100 ns ticks, so a 20 µs cycle slip writes 200. The (int)
				// cast truncates any fraction.
				CycleSlipTimerCountLatch.Set((int)(cycSlip / 1.0e-7));

				// LO VCO and BPF loop gain
				LoVcoBandsFilterSwitchLatch.Set(LoopControlBand(loSegment));

				//SLW/SLN loop gain, on hardware, SLW/SLN are combined. Here we can control SLW, SLN, and SLR individually.
				LoSLW_SLN_LoopBWSelectLatch.Set(LoopControlBandWidth(loSegment));

				// LoopGain Contol 0, 1
				VcoBandCtrlLatch.Set(LoopControlVCOBand(loSegment));

				// LoopGain Control
				LoLoopGainControlLatch.Set(LoopGain(loSegment));

				if (loSegment.SegmentType == SegmentType.DataAcq)
				{
					// sigmaDeltaOrder is taken only from Normal segments. If every segment is a
					// transition, dither is set to 0.
					sigmaDeltaOrder = m_SigmaDeltaOrder; // DIthering setting
				}

				if (loSegment.SkipIntSwpCount != 0)
				{
					segControl.IntSwpSkipEnable = 1;
				}

				// NOTE: we assume DataAcqCount sweep pulse controller always running.
				// PostSweepDelay offset to start of DataAcqCount.
				PostSweepDelayCounterLatch.Set(loSegment.PostSweepDelay);
				StepStrobeCountLatch.Set((byte) loSegment.StepStrobeCount);
				
				segControl.GateStepEnable = 0;

				// A zero span segment with 0 dead time is stepped, they may present a dead time param.
				if ((loSegment.SweepMode & LOSweepMode.Tune) != 0) // zero span will skip this code, so we can't use zerospan flag setting
				{
					segControl.ZeroSpan = 1;
					if (!loSegment.HwAccListSweep)
						segControl.StopFreqHold = 1;
				}
				else if ((loSegment.SweepMode & LOSweepMode.ZeroSpan) != 0)  // means very fast sweep rate setting for zero span
				{
					segControl.ZeroSpan = 1;
				}
				else if (loSegment.SweepMode == LOSweepMode.Swept)
				{
					/*
					 *  sweeping hybrid gated segments should have ZeroSpan=1
					 *  all ungated segments used in sweeping hybrid gated
					 *  segments should have GateStepEnable=1.
					 *  Both must have StopFreqHold = 1
					 *  */
					if ((GateMethod == GateMethod.Hybrid)
						&& (loSegment.GateType == GateType.Rising)
						&& !loSegment.HwAccListSweep)
					{						
						if (loSegment.TGState)
						{
							segControl.ZeroSpan = 1;
							segControl.StopFreqHold = 1;
							segControl.GateStepEnable = 1;
						}

						if(loSegment.GateLengthUISecs < loSegment.ShortGateLengthSwitchPoint)
						{
							segControl.ZeroSpan = 1;
							segControl.StopFreqHold = 1;
						}
					}
				}
				else
				{
					throw new Exception("DoubleVCOLiteSynthesizer::ProgramLOController: Invalid sweep mode");	
				}


				// Only the final segment is marked as last, which ends the hardware segment list.
				if (index >= loSegments.Length - 1)
				{
					segControl.LastSegment = 1;
				}

				if (loSegment.Sync == HADS.Sync.Auto)
				{
					segControl.SyncMode = (byte) SyncMode.Auto; //SynthLO_SyncMode_Auto
				}
				else
				{
					segControl.SyncMode = (byte) SyncMode.External;  // To timer / Internal Sweep sync
				}

				if (loSegment.PLLMode == PLLMode.FracN)
				{
					// FracN loop is performed by FracN synthesizer, Fast, Norm, and Ultra Low also will be FracN mode.
					LoCrusherWorkModeCtrlLatch.Set(0);
					LoCrusherModeCtrlLatch.Set(0);
				}
				else
				{
					LoCrusherWorkModeCtrlLatch.Set(1);
					LoCrusherModeCtrlLatch.Set(1);
				}					
				
				// Force to use zero span to avoid the side effect of gate ramping, if the HW is not gated
				if (GateMethod == GateMethod.Hybrid && !loSegment.HwAccListSweep)
				{
					segControl.StopFreqHold = 1;
				}

				// LO Ready event
				if (loSegment.LOReadyEnable)
				{
					segControl.LOReadyEnable = 1;
				}

				// Error Mode
				if ((1 & (byte)loSegment.LOSegmentErrorMode) != 0)
				{
					segControl.ErrorMode = 1;
				}

				if (loSegment.DitherResetEnable)
				{
					segControl.DitherResetEnable = 1;
				}

				if (loSegment.ExtendLOReady)
				{
					segControl.ExtendLOReady = 1;
				}

				if (loSegment.FastLockEnable)
				{
					segControl.FastLockEnable = 1;
				}

				SegmentControlLatch.Set(segControl.LatchValue);

				// "LoadTimer" is used for gate ramping
				LoadTimerCountLatch.Set((ushort)Math.Ceiling(loSegment.LoadTimer * LoadTimerClockRate));
				
				// Sweep delay must exceed the clock slip.
				if (SweepAccuracyMode && !loSegment.HwAccListSweep)
				{
					if ((loSegment.SweepMode & LOSweepMode.ZeroSpan) != 0
						|| (loSegment.SweepMode & LOSweepMode.Tune) != 0)
					{
						// Uses the same 100 ns unit as the cycle slip timer, so in accuracy mode a
						// zero-span or tune delay is raised to at least the slip count.
						uint minLockOutUS = (uint) (cycSlip / 1.0e-7);
						if (minLockOutUS > loSegment.SweepDelay)
						{
							loSegment.SweepDelay = minLockOutUS;
						}
					}
				}				

				SweepDelayCounterLatch.Set(loSegment.SweepDelay);

				// Strobe data into synth
				StrobeLatch.Set((byte) LOStrobeLatch.SegmentControl);
				StrobeLatch.Set((byte) LOStrobeLatch.CycleSlipTimerCount);
			}//for                      

			if (m_FracN != null)
			{
				m_FracN.DitherRun = sigmaDeltaOrder; //// turns the dither on to run the loops
			}
			
			// Rearming and AutoSweep come after all segments are loaded. The first sweep info is
			// then handed to FracN before the lock wait.
			StartCountLatch.Set(0); // Rearm the state machine for the next sweep (clearing StopStrobesDone for the next sweep).
			StrobeLatch.Set((byte) LOStrobeLatch.DataAcqCountLoad); // init registers
			StrobeLatch.Set((byte) LOStrobeLatch.AutoSweep);  // Data is valid in 1/3 CLK

			if (m_FracN != null)
			{
				m_FracN.SetupSweep(sweepInfo[0]);    // this puts frequency into the 9510 to be settled under dithered loops
			}	

			// Perform LO Sweep
			if (!WaitForLock(2.0) && !SuppressUnlockReporting)
			{
				throw new Exception("LO Unlock");
			}

			if (m_FracN != null)
			{
				// When the system is rearmed to do its next sweep, it sweeps completely asynchronously to 
				// FracN settling, so there is no sync needed anymore.  All sweep information must be loaded,
				// so the synth can figure out when the sweep began with its cycle slip pulse.  Having a ring
				// buffer for all sweep info would not be better in this respect.
				m_FracN.InitializeFullSweep(sweepInfo);
			}
		}// ProgramLoController

		
		/// <summary>
		/// 9 control values are used for HADS hardware evolution
		/// 'HADS Hardware Evolution'-biz analysis
		/// </summary>
		/// <param name="loSegment">LODataAcqSegment segment</param>		
		/// <returns>The control values to be loaded into latch</returns>
		protected virtual int LoopGain(LODataAcqSegment loSegment)
		{
			ushort controlValue = 0;
			

			// Loop gain is chosen from the VCO frequency at the midpoint of the data-acquisition
			// span. For example, a start of 2.3 GHz and a stop of 2.5 GHz give 2.4 GHz, which
			// selects Segment2.
			double currentVCOFreqL = (new SynergySynthLOFreqInfo(loSegment) {Freq = (loSegment.DataAcqStart.Freq)}).VCOFreq;
			double currentVCOFreqR = (new SynergySynthLOFreqInfo(loSegment) {Freq = (loSegment.DataAcqStop.Freq)}).VCOFreq;
			double currentVCOFreqMid = currentVCOFreqL + (currentVCOFreqR - currentVCOFreqL) / 2;

			// Stable freq below 2100MHz, VCOMinFreq 1900MHz
			if (currentVCOFreqMid < 2.2e9)
			{
				controlValue = (ushort) LOControlValues.VCO0LoopGainSegment0_Ctrl;
			}
			else if (currentVCOFreqMid >= 2.2e9 && currentVCOFreqMid < 2.4e9)
			{
				controlValue = (ushort) LOControlValues.VCO0LoopGainSegment1_Ctrl;
			}
			else if (currentVCOFreqMid >= 2.4e9 && currentVCOFreqMid < 2.6e9)
			{
				// Stable freq around 2500MHz
				controlValue = (ushort) LOControlValues.VCO0LoopGainSegment2_Ctrl;
			}
			else if (currentVCOFreqMid >=2.6e9 && currentVCOFreqMid < 2.8e9)
			{
				// Stable freq around 2700MHz
				controlValue = (ushort) LOControlValues.VCO0LoopGainSegment3_Ctrl;
			}
			else if (currentVCOFreqMid >=2.8e9 && currentVCOFreqMid < 3.0e9)
			{
				// Stable freq across 2900MHz, due to using same LowEndVCOBreakF, so sweeping are all in the state
				controlValue = (ushort) LOControlValues.VCO0LoopGainSegment4_Ctrl;   
			}
			else if (currentVCOFreqMid >=3.0e9 && currentVCOFreqMid < LowEndVCOFreqH && loSegment.VCOBand == 0)
			{
				// Stable freq above 3100MHz, VCOMaxFreq 3300MHz
				controlValue = (ushort) LOControlValues.VCO0LoopGainSegment5_Ctrl;  // 2
			}
			else if (currentVCOFreqMid >=3.0e9 && currentVCOFreqMid < 3.2e9 && loSegment.VCOBand == 1)
			{
				// Tuning vco, instable freq below 3100MHz, VCOMinFreq 2950MHz
				controlValue = (ushort) LOControlValues.VCO1LoopGainSegment0_Ctrl;
			}
			else if (currentVCOFreqMid >=3.2e9 && currentVCOFreqMid < 3.4e9)
			{
				// Stable freq around 3300MHz
				controlValue = (ushort) LOControlValues.VCO1LoopGainSegment1_Ctrl;
			}
			else if (currentVCOFreqMid >=3.4e9 && currentVCOFreqMid < 3.6e9)
			{
				//stable freq around 3500MHz
				controlValue = (ushort) LOControlValues.VCO1LoopGainSegment1_Ctrl;
			}
			else if (currentVCOFreqMid >=3.6e9 && currentVCOFreqMid < HighEndVCOBreakF)
			{
				// Just in case HighEndVCOBreakF > 3.6e9
				controlValue = (ushort) LOControlValues.VCO1LoopGainSegment2_Ctrl; 
			}
			else if (currentVCOFreqMid >= HighEndVCOBreakF && currentVCOFreqMid < InitialStartFreq)
			{
				// Tuning vco, instable freq around 3800MHz
				controlValue = (ushort) LOControlValues.VCO1LoopGainSegment4_Ctrl;
			}
			else if (currentVCOFreqMid >= InitialStartFreq && currentVCOFreqMid < HighEndVCOFreqH)
			{
				// Stable freq above 4100MHz
				controlValue = (ushort) LOControlValues.VCO1LoopGainSegment5_Ctrl;
			}
			else
			{
				// A midpoint at or above HighEndVCOFreqH, or below 3.0 GHz with no earlier branch
				// matched, ends here and aborts the programming of the segment.
				throw new Exception(String.Format("LoopGain(): Invalid VCOFreq = {0}", currentVCOFreqMid));
			}
			
			return controlValue;
		}


		/// <summary>
		/// Divide transition segment into divide-by-2 and divide-by-4 segments 
		/// due to loop gain control, two hardware VCOs cannot work under one loop gain loop
		/// </summary>
		/// <param name="transitionSegment">transition segment</param>
		/// <param name="loSegment">LODataAcqSegment segment</param>
		/// <param name="nextLoSegment">LODataAcqSegment segment</param>
		/// <param name="arrLOSegments">LODataAcqSegment ArrayList</param>
		/// <returns>lo segments</returns>
		protected virtual LODataAcqSegment[] BreakSegmentsBasedLoopGain(LODataAcqSegment transitionSegment,
			LODataAcqSegment loSegment, 
			LODataAcqSegment nextLoSegment, 
			ArrayList arrLOSegments,
			double BreakF)
		{
			// BreakF is compared exactly with the two break constants, so any other value adds
			// nothing to arrLOSegments.
			if (LowEndVCOBreakF == BreakF)
			{
				// This splits only when start and stop lie on opposite sides of BreakF and both
				// stay in the low-end range. For example, 2.5 GHz to 2.9 GHz becomes 2.5 to 2.7
				// and then 2.7 to 2.9.
				if (transitionSegment.Start.VCOFreq >= LowEndVCOFreqL && transitionSegment.Start.VCOFreq <= BreakF 
					&& transitionSegment.Stop.VCOFreq > BreakF && transitionSegment.Stop.VCOFreq <= LowEndVCOFreqH
					|| transitionSegment.Start.VCOFreq > BreakF && transitionSegment.Start.VCOFreq <= LowEndVCOFreqH
					&& transitionSegment.Stop.VCOFreq >= LowEndVCOFreqL && transitionSegment.Stop.VCOFreq <= BreakF)   // two major cases 
				{
					// Possible three cases within LowEndVCORange (with LowEndVCOBreakF):
					//	1. Segment not cross break point, single transition segment	
					//	2. Segment start within front range, finish within back range, two transition segments
					//	3. Segment start within back range, finish within front range, two transition segments

					double nextVCOStartFreq = transitionSegment.Stop.VCOFreq;
				
					// The first leg ends at the break point, and the second leg starts there
					// because loSegment.Stop is moved to BreakF. Both segments are mutated and are
					// not restored.
					nextLoSegment.Start.VCOFreq = BreakF;
					transitionSegment = CalcTransitionSegment(loSegment, nextLoSegment, true);
					arrLOSegments.Add(transitionSegment);

					loSegment.Stop.VCOFreq = BreakF;
					nextLoSegment.Start.VCOFreq=nextVCOStartFreq;
					transitionSegment = CalcTransitionSegment(loSegment, nextLoSegment, true);
					arrLOSegments.Add(transitionSegment);
				}
				else // Single transition segment within one Range,no matter what range(cross here, but not in these ranges)
				{
					arrLOSegments.Add(transitionSegment);
				}
			}
			else if (HighEndVCOBreakF == BreakF)
			{
				// Upward crossing of HighEndVCOBreakF. For example, 3.2 GHz to 4.0 GHz becomes 3.2
				// to 3.8 and then 3.8 to 4.0.
				if (transitionSegment.Start.VCOFreq >= HighEndVCOFreqL && transitionSegment.Start.VCOFreq <= BreakF 
					&& transitionSegment.Stop.VCOFreq > BreakF && transitionSegment.Stop.VCOFreq <= HighEndVCOFreqH)
				{
					// Possible three cases within HighEndVCORange (with HighEndVCOBreakF) & (here don't use LowEndVCOBreakF):
					//	1. Segment not cross break point, single transition segment	
					//	2. Segment start within front range, finish within back range, two transition segments

					double nextVCOStartFreq = transitionSegment.Stop.VCOFreq;

					nextLoSegment.Start.VCOFreq = BreakF;
					transitionSegment = CalcTransitionSegment(loSegment, nextLoSegment, true);
					arrLOSegments.Add(transitionSegment);

					loSegment.Stop.VCOFreq = BreakF;
					nextLoSegment.Start.VCOFreq=nextVCOStartFreq;
					transitionSegment = CalcTransitionSegment(loSegment, nextLoSegment, true);
					arrLOSegments.Add(transitionSegment);
				}
				else if (transitionSegment.Start.VCOFreq > BreakF && transitionSegment.Start.VCOFreq <= HighEndVCOFreqH
					&& transitionSegment.Stop.VCOFreq >= HighEndVCOFreqL && transitionSegment.Stop.VCOFreq <= BreakF)
				{
					// Possible three cases within HighEndVCORange (with HighEndVCOBreakF) & (here don't use LowEndVCOBreakF):
					//	3. Segment start within back range, finish within front range, two transition segments

					double nextVCOStartFreq = transitionSegment.Stop.VCOFreq;
				
					nextLoSegment.Start.VCOFreq = BreakF;
					transitionSegment = CalcTransitionSegment(loSegment, nextLoSegment, true);
					arrLOSegments.Add(transitionSegment);

					loSegment.Stop.VCOFreq = BreakF;
					nextLoSegment.Start.VCOFreq=nextVCOStartFreq;
					transitionSegment = CalcTransitionSegment(loSegment, nextLoSegment, true);
					arrLOSegments.Add(transitionSegment);
				}
				else
				{
					arrLOSegments.Add(transitionSegment);
				}
			}

			// Returns every segment collected so far, including those added by earlier calls that
			// shared the same list, and not only the ones from this call.
			return (LODataAcqSegment[]) arrLOSegments.ToArray(typeof(LODataAcqSegment));
		}// BreakSegmentsBaseLoopGain
		

		/// <summary>
		/// Get local LO spur frequency list
		/// </summary>
		/// <param name="segIndex">segment index</param>
		/// <returns> local spur frequency list</returns>
		protected override ArrayList GetLOSpurFreqList(int segIndex)
		{
			// Indices 9 to 13 use this class's tables and lower indices use the base class.
			// Anything outside 0 to 13 throws.
			if (segIndex < 0 || segIndex > 13)
			{
				throw new Exception(String.Format("DoubleVCOBaseSynthesizer::GetLOSpurFreqList(): Invalid segIndex = {0}", segIndex));
			}

			if (segIndex < 9)
			{
				return base.GetLOSpurFreqList(segIndex);
			}

			ArrayList localSpurZone = new ArrayList();
			switch (segIndex)
			{
				case 9:
					// AddRange throws if this static table is still null, because
					// InstantiateResidualsLists creates only the RF residual tables and not the LO
					// spur tables.
					localSpurZone.AddRange(m_LOSpurFreqPointInBand9);
					break;
				case 10:
					localSpurZone.AddRange(m_LOSpurFreqPointInBand10);
					break;
				case 11:
					localSpurZone.AddRange(m_LOSpurFreqPointInBand11);
					break;
				case 12:
					localSpurZone.AddRange(m_LOSpurFreqPointInBand12);
					break;
				case 13:
					localSpurZone.AddRange(m_LOSpurFreqPointInBand13);
					break;
			}

			return localSpurZone;
		}// GetLOSpurFreqList


		/// <summary>
		/// Get RF residual response frequency list
		/// </summary>
		/// <param name="segIndex">LO Segment index</param>
		/// <returns>RF residual response list</returns>
		protected override ArrayList GetRFResidualResponseFreqList(int segIndex)
		{
			if (segIndex < 0 || segIndex > 13)
			{
				throw new Exception(String.Format("DoubleVCOBaseSynthesizer::GetRFResidualResponseFreqList(): Invalid segIndex = {0}", segIndex));
			}

			if (segIndex < 9)
			{
				return base.GetRFResidualResponseFreqList(segIndex);
			}

			ArrayList localSpurZone = new ArrayList();
			// Equal start and stop center frequencies are taken to mean zero span, so the FFT
			// residual tables are used; any span at all uses the swept tables.
			if (System.Math.Abs(UserStopCenterFreq - UserStartCenterFreq) < 1e-6)
			{
				switch(segIndex)
				{
					case 9:
						localSpurZone.AddRange(m_FftRFResiRespFreqInBand9);
						break;
					case 10:
						localSpurZone.AddRange(m_FftRFResiRespFreqInBand10);
						break;
					case 11:
						localSpurZone.AddRange(m_FftRFResiRespFreqInBand11);
						break;
					case 12:
						localSpurZone.AddRange(m_FftRFResiRespFreqInBand12);
						break;
					case 13:
						localSpurZone.AddRange(m_FftRFResiRespFreqInBand13);
						break;
				}
			}
			else
			{
				switch(segIndex)
				{
					case 9:
						localSpurZone.AddRange(m_SweptRFResiRespFreqInBand9);
						break;
					case 10:
						localSpurZone.AddRange(m_SweptRFResiRespFreqInBand10);
						break;
					case 11:
						localSpurZone.AddRange(m_SweptRFResiRespFreqInBand11);
						break;
					case 12:
						localSpurZone.AddRange(m_SweptRFResiRespFreqInBand12);
						break;
					case 13:
						localSpurZone.AddRange(m_SweptRFResiRespFreqInBand13);
						break;
				}
			}
            
			return localSpurZone;
		}// GetRFResidualResponseFreqList


		/// <summary>
		/// 2 bits of LO control values are used for v3AO hardware lo band, they are: 
		/// A7, from low bit to high bit.(For ENA, not sure about EPM order who is start bitPosition=0 read from?)
		/// A7 = 10000111, LO1B, LO2E, LO1E, LO1J
		/// A7 = 11000000, SwiE, SwiC
		/// A8 = 00000110, LO2J, LO3B	
		/// v4X change to use LOBPF(Local oscillator bandpass filter) in LO1X
		/// </summary>
		/// <param name="loSegment">LODataAcqSegment segment</param>
		/// <returns> LO band control values, band 0 to band 4</returns>
		protected int LoopControlBand(LODataAcqSegment loSegment)
		{
			ushort controlValue = 0;

			switch (loSegment.LOBand)
			{
				case 0: 
					// LO1_Z9, LO2_Z34, LO3_Z4 closed: band0 @ EJ = 2.05 GHz, span 2GHz - 4GHz
					controlValue = (ushort) LOControlValues.LOBPF_2000_4000M;
					break;
				case 1:
					// LO1_Z12, LO2_Z34, LO3_Z4 closed: band1 @ EJ = 4.50 GHz, span 3.95GHz - 5.05GHz
					controlValue = (ushort) LOControlValues.LOBPF_3950_5050M; 
					break;
				case 2:
					// LO1_Z10, LO2_Z34, LO3_Z4 closed: band2 @ EJ = 5.25 GHz, span 4.7GHz - 5.8GHz
					controlValue = (ushort) LOControlValues.LOBPF_4700_5800M;
					break;
				case 3: 
					// LO1_Z7, LO2_Z1, LO3_Z4 closed: band3 @ EJ = 6.00 GHz, span 5.4GHz - 7GHz
					controlValue = (ushort) LOControlValues.LOBPF_5400_7000M;
					break;				
				case 4: 
					// LO1_Z1, LO2_Z1, LO3_Z3 closed: band4 @ EJ = 7.50 GHz, span 6.95GHz - 8GHz
					controlValue = (ushort) LOControlValues.LOBPF_6950_8000M; 
					break;
				default:
					// Only LO bands 0 to 4 have a filter setting; any other band throws.
					throw new Exception("Invalid loop control band");
			}

			return controlValue;
		}// LoopControlBand


		/// <summary>
		/// This function is overload from HADS stimulus synthesizer, for v3AO Hardware Loop Engineering
		/// </summary>
		/// <param name="loSegment">LODataAcqSegment segment</param>
		/// <returns>Loop bandwith control value</returns>
		protected int LoopControlBandWidth(LODataAcqSegment loSegment)
		{
			// Set loop filter bandwidth during sweep(begins before and ends after sweep)
			if (loSegment.LOMode == LOMode.Fast || loSegment.LOMode == LOMode.FineTune)
			{
				// SLW
				return (int) LOControlValues.LoopBandWidth_SLW;
			}
			else if (loSegment.LOMode == LOMode.Norm || loSegment.LOMode == LOMode.Coarse)
			{
				// SLN
				return (int) LOControlValues.LoopBandWidth_SLN;				
			}

			// LO modes other than Fast, FineTune, Norm and Coarse fall back to the wide-loop
			// setting.
			return (int) LOControlValues.LoopBandWidth_SLW;  //default
		}// LoopControlBandWidth


		/// <summary>
		/// This function overload HADS stimulus synthesizer for v3AO VCO loop gain issue
		/// </summary>
		/// <param name="loSegment">LODataAcqSegment segment</param>
		/// <returns>VCO band selection control value</returns>
		protected int LoopControlVCOBand(LODataAcqSegment loSegment)
		{
			ushort controlValue = 0;
			// VCO0 and VCO1 enables are internal to ASIC
			// Band-Select signal controls are off chip
			if (loSegment.VCOBand == 0)
			{
				// Any nonzero VCOBand selects VCO 1.
				controlValue = 0;
			}
			else
			{
				controlValue = 1;
			}
			return controlValue;
		}// LoopControlVCOBand


		/// <summary>
		/// This function will reset the residual SweptSpan list and FFTSpan list for different bands.
		/// </summary>
		protected override void InstantiateResidualsLists()
		{	// Base class(VCOLiteBaseSynthesizer)
			// this fuction covers base band(SAPH_FREQ: all four bands-->private void InstantiateLists())
			//				as well as band 2 or band 3 according to configuration
			base.InstantiateResidualsLists();
			// The static lists are created only once and are shared by every instance, so existing
			// contents survive when a new synthesizer is built.
			if (m_SweptRFResiRespFreqInBand9 == null) 
			{
				m_SweptRFResiRespFreqInBand9 = new ArrayList();
			}
			if (m_SweptRFResiRespFreqInBand10 == null)
			{
				m_SweptRFResiRespFreqInBand10 = new ArrayList();
			}
			if (m_SweptRFResiRespFreqInBand11 == null)
			{
				m_SweptRFResiRespFreqInBand11 = new ArrayList();
			}
			if (m_SweptRFResiRespFreqInBand12 == null)
			{
				m_SweptRFResiRespFreqInBand12 = new ArrayList();
			}
			if (m_SweptRFResiRespFreqInBand13 == null)
			{
				m_SweptRFResiRespFreqInBand13 = new ArrayList();
			}
            
			if (m_FftRFResiRespFreqInBand9 == null)
			{
				m_FftRFResiRespFreqInBand9 = new ArrayList();
			}
			if (m_FftRFResiRespFreqInBand10 == null)
			{
				m_FftRFResiRespFreqInBand10 = new ArrayList();
			}
			if (m_FftRFResiRespFreqInBand11 == null)
			{
				m_FftRFResiRespFreqInBand11 = new ArrayList();
			}
			if (m_FftRFResiRespFreqInBand12 == null)
			{
				m_FftRFResiRespFreqInBand12 = new ArrayList();
			}
			if (m_FftRFResiRespFreqInBand13 == null)
			{
				m_FftRFResiRespFreqInBand13 = new ArrayList();
			 }
		}// InstantiateResidualsLists
        

		#region sm_EconUWSweptResidualsFreq which is used to initialize LOSpurList and RFREsiRespList

		protected void EconUWSweptResidualsFreqRowChanged(
			object sender, 
			CalFileChangedEventArgs e)
		{
			ResidualsFreqRowChanged(sm_EconUWSweptResidualsFreqHt, e);
		}// EconUWSweptResidualsFreqRowChanged

		protected void EconUWFftResidualsFreqRowChanged(
			object sender, 
			CalFileChangedEventArgs e)
		{
			ResidualsFreqRowChanged(sm_EconUWFftResidualsFreqHt, e);
		}// EconFftResidualsFreqRowChanged

		#endregion sm_EconUWSweptResidualsFreq which is used to initialize LOSpurList and RFREsiRespList


		protected override bool SaveBandBreakAndVCOBandInSegment
		{
			get
			{
				return true;
			}
		}// SaveBandBreakAndVCOBandInSegment


		protected override void InitializeLoopLatches()
		{
			// Power-on defaults: FracN crusher mode, filter value 6, wide loop bandwidth and loop
			// gain 15. The per-segment values in ProgramLOController overwrite these.
			LoCrusherWorkModeCtrlLatch.Set(0);
			LoCrusherModeCtrlLatch.Set(0);
			LoVcoBandsFilterSwitchLatch.Set(6);
			LoSLW_SLN_LoopBWSelectLatch.Set(1);
			LoLoopGainControlLatch.Set(15);
		}// InitializeLoopLatches		

		#endregion Virtual helper methods
	}// DoubleVCOBaseSynthesizer
}// HADS
