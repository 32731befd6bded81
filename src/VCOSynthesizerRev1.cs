/*
 * Adapts the VCO synthesizer base to one hardware revision by overriding its pretune target,
 * fast-lock control, DAC settle delay, fixed loop gain and bandwidth values, and the
 * delay-compensation DAC calculation. Init seeds the VCOPretuneCal table, clears the safe-state
 * latch, runs base initialization, turns on fast lock and only then checks the LO FPGA version.
 * Bind attaches the pretune cal-file change handler before the base binding runs.
 */
using System;

using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
	public class VCOSynthesizerRev1 : VCOSynthesizer
	{
		public override double VtuneTarget
		{
			get
			{
				// Sum of a pretune term and an offset term; for example m_iPretuneOffset 8192 with
				// VtuneOffset.Value 0 gives 20 * 8192 / 16384 = 10.0.
				return 20.0 * m_iPretuneOffset / 16384.0 + 9.784 * VtuneOffset.Value / 256;
			}
		}

		/// <summary>
		/// Specify whether fast lock is used
		/// </summary>
		/// <value>0 for slow lock, 1 for fast lock</value>
		protected override int ControlFastLock
		{
			set
			{
				// Only a value of 1 reaches the latch and any other value is ignored, so this
				// override can set fast lock but cannot clear it.
				if (value == 1)
				{
					ControlFastLockLatch.Set(value);
				}
			}
		}

		public override void Init()
		{
			BasicCalFile calFile = AlignDataFactory.Instance.GetCalFile("VCOPretuneCal") as BasicCalFile;
			double [] newValues = { 9159,
									-11793,
									9152,
									-11796,
									8671,
									-10673,
									9159,
									-11793,
									9152,
									-11796,
									8671,
									-10673 };

			// Writes the twelve values to cal-file indices 1 through 12 (index is i + 1), and does
			// so before base.Init runs.
			for (int i = 0; i < newValues.Length; i++)
			{
				calFile.SetValue(i+1, newValues[i], true);
			}
			SafeStateLatch.Set(0);

			base.Init();

			ControlFastLock = 1;

			#region parameter validation
			ushort requiredFpgaVersion = 0x0228;
			// The version check comes after the hardware has been initialized. A version such as
			// 0x0227 throws, and {0,4:X} prints each version as hex padded to four characters.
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
			if (calFile != null)
			{
				// The handler is attached before base.Bind, and no handler is attached when the
				// cal file is not found.
				calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(VCOPretuneCalRowChanged);
			}

			base.Bind(hwMgr);
		}

		protected override void DirectSetPretuneDACWait()
		{
			System.Threading.Thread.Sleep(5);
		}

		/// <summary>
		/// Maps bands 0, 1, 2 and 3 to loop control states B3, B6, B5 and B7; any other band
		/// throws.
		/// </summary>
		protected virtual int LoopControlBand(int band)
		{
			ushort state = 0;
			switch (band)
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
			return 0x3C;
		}

		protected override int LoopControlBandWidth(LODataAcqSegment loSegment)
		{
			return 0;
		}

		protected override int VtuneOffsetValue()
		{
			return 0x32;
		}

		protected override int ComputeDelayCompensation(double slope, LODataAcqSegment loSegment)
		{
			double delayCompVoltage = 0;
			double sweepRate = slope;

			FracNSweepInfo sweepInfo = new WallabyLOFracNSweepInfo(loSegment.RefFreq);
			ProgramFracNSweepInfo(sweepInfo, loSegment);
			int freqBusStart = sweepInfo.Start.FreqBus / 2;
			int freqBusStop = sweepInfo.Stop.FreqBus / 2;

			int deltaFreqBus = (int)(slope * (freqBusStop - freqBusStart) / 2048);
			sweepRate = 20.130000000000003 * (double)deltaFreqBus / Math.Pow(2, 14) / loSegment.SweepTime;
			PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Resume, string.Format("Pretune Sweep Rate (freq buss) = %3.2e v/sec", sweepRate));

			int loBand;
			// Band 0 uses the VCO sensitivity entry of band 3.
			if (loSegment.LOBand == 0)
			{
				loBand = 3;
			}
			else
			{
				loBand = loSegment.LOBand;
			}

			double vcoSens = m_vcoSens[loBand];
			// This VCO-based rate replaces the freq-bus rate computed above, which is only traced.
			sweepRate = (loSegment.Stop.VCOFreq - loSegment.Start.VCOFreq) / (vcoSens * loSegment.SweepTime);
			PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Resume, string.Format("Pretune Sweep Rate (VCO) = %3.2e v/sec", sweepRate));

			double delayComp;
			if (sweepRate < 0)
			{
				delayComp = 0.0001034;
			}
			else
			{
				delayComp = 0.0001034;
			}

			delayCompVoltage = sweepRate * delayComp;

			PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Resume, string.Format("Pretune Sweep Rate = %3.2e v/sec, Delay = %3.2e sec\n Delay Voltage = %3.2e v", sweepRate, delayComp, delayCompVoltage));

			delayCompVoltage /= 0.314;

			// An out-of-range voltage returns 2048, the same code that zero compensation voltage
			// produces (0 + 0.5 truncates to 0, and 2048 - 0 = 2048).
			if (Math.Abs(delayCompVoltage) > 5)
			{
				return 2048;
			}

			// Scales ±5 V onto ±2048 counts, adds 0.5 before truncation toward zero, then
			// subtracts from 2048. For example, 1.0 V gives 410.1 → 410 → 1638, while -1.0 V gives
			// -409.1 → -409 → 2457.
			double delayDacd = delayCompVoltage * 2048.0 / 5.0 + .5;

			int delayDac = (int)delayDacd;
			delayDac = 2048 - delayDac;

			PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Resume, string.Format("Delay DAC = %d (%4.2fV)", delayDac, 10 * delayDac / 4096.0));
			return delayDac;
		}
	}
}
