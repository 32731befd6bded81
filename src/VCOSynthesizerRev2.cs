/*
 * Overrides the VCO synthesizer base for a revision that adds JTAG-based programming of the LO
 * assembly and computes loop settings from each acquisition segment. For a segment, loop gain
 * comes from where its centre frequency falls inside the band break, and bandwidth comes from the
 * sweep's frequency slope. The chosen bandwidth then selects the delay constant in
 * ComputeDelayCompensation, so the segment's LoopControlBandWidth must already be set before delay
 * compensation is computed. Binding of the JTAG and skip-sweep latches is skipped for instances
 * whose Name contains "PredictSettings", which also makes IsProgramable false there.
 */
using System;
using System.Threading;
using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
	public class VCOSynthesizerRev2 : VCOSynthesizer
	{

		#region Public Members
		/// <summary>
		/// LO JTAG data port
		/// </summary>
		public EepromLatch LoJTAGioPort;
		
		/// <summary>
		/// The calculated target for the pretune dac
		/// </summary>
		public override double VtuneTarget
		{
			get
			{
				// For example, m_iPretuneOffset 16384 gives 10 * 1 * 2.3719… ≈ 23.72, and 8192
				// gives about 11.86.
				return 10 * (double)m_iPretuneOffset / 16384 * 2.3719008264462811;
			}
		}

		public override void Init()
		{
			SafeStateLatch.Set(0);
			// The safe-state latch is cleared before base initialization, and ControlFastLock is
			// set to 0 after it.
			base.Init();
			ControlFastLock = 0;
			
			#region parameter validation
			ushort requiredFpgaVersion = 0x023D;
			// The version check runs after initialization. A version below 0x023D, such as 0x0230,
			// throws.
			if (ControlCodeVersion < requiredFpgaVersion)
			{
				throw new Exception(string.Format("Incorrect LO FPGA version, required version = 0x{0,4:X} current version = 0x{1,4:X}",
					requiredFpgaVersion, ControlCodeVersion));
			}
			#endregion parameter validation
		}

		public override void Bind(HardwareManager hwMgr)
		{
			BasicCalFile calFile = AlignDataFactory.Instance.GetCalFile("VCOPretuneCal") as BasicCalFile;
			if (null != calFile)
				calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(VCOPretuneCalRowChanged);

			base.Bind(hwMgr);
			// Instances whose Name contains "PredictSettings" return here, so the three latches
			// below stay unbound; the pretune cal handler and the base binding are still attached.
			if (Name.IndexOf("PredictSettings") >= 0) return;

			LoJTAGioPort.Bind(hwMgr);
			LoopCtrlSkipIntSwp.Bind(hwMgr);
			SkipIntSwpCount.Bind(hwMgr);

		} // End Binding initialization.

		public override void DirectSetPretuneDAC(int iNum)
		{
			// SSM is disabled and the pretune filter is switched to the fast-lock table before the
			// base class writes the DAC value.
			DisableSSM();
			LoopCtrlPLPF.Set((ushort)PretuneFilterControl.UseFastLockTable);
			base.DirectSetPretuneDAC(iNum);
		}

		#endregion Public Members

		#region Protected Members

		/// <summary>
		///  ProgrammableLO present and capable
		/// </summary>
		public override bool IsProgramable()
		{
			bool Retval = false;

			// Without a bus controller the method returns false. Otherwise all three conditions
			// must hold: the bus is JTAG capable, LoJTAGioPort was bound (not the case for
			// PredictSettings instances), and the control code is at least 0x0220.
			if (null != m_BusCtrl)
				Retval =  m_BusCtrl.JTAGcapable() && LoJTAGioPort.Bound && ProgramableControlCode >= (ushort)ProgSupport.FirstProgramableVersion;

			return Retval;
		}

		public override void UpdateAssembly(String srcFile)
		{
			// Programmable hardware is updated through the bus controller over the JTAG port;
			// otherwise the base update path is used.
			if (IsProgramable())
				m_BusCtrl.AssemblyUpdate(srcFile, LoJTAGioPort);
			else
				base.UpdateAssembly(srcFile);
		}



		/// <summary>
		/// Same band-to-state mapping as the integer version, read from the segment's LOBand; any
		/// band other than 0 to 3 throws.
		/// </summary>
		protected override int LoopControlBand(LODataAcqSegment loSegment)
		{
			ushort state = 0;
			switch (loSegment.LOBand)
			{
				case 0:
					state = (ushort)LoopControlBandStates.B3;
					break;
				case 1:
					state = (ushort)LoopControlBandStates.B6;
					break;
				case 2:
					state = (ushort)LoopControlBandStates.B5;
					break;
				case 3:
					state = (ushort)LoopControlBandStates.B7;
					break;
				default:
					throw new Exception("Invalid loop control bandwidth");
			}
			return state;
		}

		protected override int LoopGain(LODataAcqSegment loSegment)
		{

			bool OldSpecifyLOFreqs = SpecifyLOFreqs;
			// SpecifyLOFreqs is forced true while the gain is chosen and is restored to its saved
			// value before the method returns.
			SpecifyLOFreqs = true;
			int loopGain;

			int band = loSegment.LOBand;
			BandBreakInfo bandBreak = BandBreaks[band];
			double centerFreq = (loSegment.Stop.LOFreq + loSegment.Start.LOFreq)/2;
			// Position of the centre frequency within the band break, clamped below to 0..1. For
			// example, a 3.0e9 to 5.0e9 break with a segment of 3.2e9 to 3.6e9 gives centre 3.4e9
			// and ratio 0.2, which is the low end, so band 2 gets gain 0.
			double bandRatio = (centerFreq - bandBreak.Start) / (bandBreak.Stop - bandBreak.Start);
			PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Resume, string.Format("CF=%f, WallabyBand =%f to %f, BandRatio=%f\n", centerFreq, bandBreak.Stop, bandBreak.Start, bandRatio));
			if (bandRatio < 0.0) bandRatio = 0.0;
			if (bandRatio > 1.0) bandRatio = 1.0;
			if (bandRatio < 0.25)
			{
				switch (band)
				{
					case 1:
						loopGain = 2;
						break;
					case 2:
						loopGain = 0;
						break;
					default:
						loopGain = 6;
						break;
				}
				PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Resume, string.Format("Loop Gain set for Wallaby Band %d - Low End\n", band));
			}
			else if (bandRatio > .75)
			{
				switch (band)
				{
					case 1:
						loopGain = 0;
						break;
					case 2:
						loopGain = 6;
						break;
					default:
						loopGain = 4;
						break;
				}
				PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Resume, string.Format("Loop Gain set for Wallaby Band %d - High End\n", band));
			}
			else
			{
				switch (band)
				{
					case 1:
						loopGain = 0;
						break;
					case 2:
						loopGain = 6;
						break;
					default:
						loopGain = 4;
						break;
				}
				PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Resume, string.Format("Loop Gain set for Wallaby Band %d - Mid Band\n", band));
			}

			if (loSegment.LOMode == LOMode.ExternalPhaseLock || loSegment.LOMode == LOMode.ExternalPhaseLockAssisted
				|| loSegment.SegmentType == SegmentType.Retrace || loSegment.SegmentType == SegmentType.Transition)
			{
				// Bit 0x08 is added for external phase-lock modes and for retrace or transition
				// segments, so a gain of 6 becomes 14.
				loopGain |= 0x08;
			}

			SpecifyLOFreqs = OldSpecifyLOFreqs;

			return loopGain;
		}

		protected override int LoopControlBandWidth(LODataAcqSegment loSegment)
		{

			// Tracking-generator segments return 4 before any sweep checks. Fixed-frequency,
			// zero-span, tune and stepped sweeps return 1.
			if (loSegment.TGState) return 4;

			if (loSegment.Stop.VCOFreq == loSegment.Start.VCOFreq ||
				(loSegment.SweepMode & LOSweepMode.ZeroSpan) != 0 ||
				(loSegment.SweepMode & LOSweepMode.Tune) != 0 ||
				loSegment.SweepMode == LOSweepMode.Stepped)
				return 1;

			int loopBandWidth;

			double freqSlope = Math.Abs(loSegment.Stop.LOFreq - loSegment.Start.LOFreq) / loSegment.SweepTime; 

			// Band 0 uses thresholds half those of other bands. For example, a slope of 3e11 Hz/s
			// selects B4 in band 0 but B2 in band 1.
			if ( (freqSlope > 4.6575e11 && loSegment.LOBand != 0) ||
				 (freqSlope > 2.32875e11 && loSegment.LOBand == 0) )
				loopBandWidth = (int)LoopControlBandWidthState.B4;
			else if ( (freqSlope > 4.658e10 && loSegment.LOBand != 0) ||
					  (freqSlope > 2.329e10 && loSegment.LOBand == 0))
				loopBandWidth = (int) LoopControlBandWidthState.B2;
			else
				loopBandWidth = (int) LoopControlBandWidthState.B1;
 

			return loopBandWidth;
		}

		/// <summary>
		/// Calulate the loop control bandwidth for sweeps where it was found to be too slow.
		/// </summary>
		protected override int IncrementLoopControlBand(LODataAcqSegment loSegment)
		{
			// Loop control bandwidth levels b1->b2->b4
			if (loSegment.LoopControlBandWidth == (int)LoopControlBandWidthState.B1 )
				return (int) LoopControlBandWidthState.B2;
			// B2 steps to B4. B4 or any other value has no higher step, so it falls through to the
			// trace and exception.
			if (loSegment.LoopControlBandWidth == (int)LoopControlBandWidthState.B2 )
				return (int) LoopControlBandWidthState.B4;

			PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Critical, "Unable to increment loop bandwidth");
			throw new Exception("Unable to increment loop bandwidth");
		}

		protected override void DirectSetPretuneDACWait()
		{
			System.Threading.Thread.Sleep(2);
		}

		protected override int ComputeDelayCompensation(double slope, LODataAcqSegment loSegment)
		{
			double delayCompVoltage = 0;
			double sweepRate = slope;

			int loBand;
			if ( loSegment.LOBand == 0)
			{
				loBand = 3;
			}
			else
			{
				loBand = loSegment.LOBand;
			}
			
			double vcoSens = m_vcoSens[loBand];
			// The sign is negated compared with a plain stop-minus-start rate, so an upward VCO
			// sweep gives a negative rate.
			sweepRate = -(loSegment.Stop.VCOFreq - loSegment.Start.VCOFreq) / (vcoSens * loSegment.SweepTime);
			PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Resume, string.Format("Pretune Sweep Rate (VCO) = %3.2e v/sec", sweepRate));

			double delayComp;
			// The delay constant is chosen by the segment's bandwidth code. Code 0 throws, and
			// codes outside 0 to 7 throw.
			switch (loSegment.LoopControlBandWidth)
			{
				case 0: throw new Exception("Pretune DAC LPF is disconnected");
				case 1: delayComp = 0.0147; break;
				case 2: delayComp = 0.00147; break;
				case 4: delayComp = 0.000147; break;
				case 3: delayComp = 0.0013363; break;
				case 5: delayComp = 0.00014554; break;
				case 6: delayComp = 0.0001336; break;
				case 7: delayComp = 0.0001324; break;
				default: throw new Exception("Incorrect loop control bandwidth ");
			}

			delayCompVoltage = sweepRate * delayComp;
			PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Resume, string.Format("Pretune Sweep Rate = %3.2e v/sec, Delay = %3.2e sec\n Delay Voltage = %3.2e v", sweepRate, delayComp, delayCompVoltage));

			// For example, rate -100 V/s at bandwidth 2 gives -0.147 V, scaled to about -0.2879 V.
			// Then -117.9 + 0.5 truncates to -117, and 2048 + 117 = 2165.
			delayCompVoltage = delayCompVoltage * 56.2 / 28.7;
			PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Resume, string.Format("Delay Comp Voltage = %4.2fV ", delayCompVoltage));

			if (Math.Abs(delayCompVoltage) > 5)
			{
				PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Resume, string.Format("Delay Compensation Exceeds Limit - Please reduce sweep rate", new object[0]));
				// Unlike the earlier revision, an out-of-range voltage returns -1 rather than a
				// mid-scale code.
				return -1;
			}
			double delayDacd = delayCompVoltage * 2048.0 / 5.0 + .5;

			int delayDac = (int)delayDacd;
			delayDac = 2048 - delayDac;

			PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Resume, string.Format("Delay DAC = %d (%4.2fV)", delayDac, 10 * delayDac / 4096.0));
			return delayDac;
		}

		#endregion Protected Members		
		/// <summary>
		/// FirstProgramableVersion is the minimum ProgramableControlCode that IsProgramable
		/// accepts.
		/// </summary>
		protected enum ProgSupport
		{
			FirstProgramableVersion = 0x0220
		}
	}
}
