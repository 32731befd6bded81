/*
 * Drives a receiver's pulse stretcher and trigger interpolator through latches to measure
 * fractional trigger timing, and reads trigger delay adjustments from the receiver API. Bind must
 * run first: it resolves the receiver API wrapper by its configured name and the trigger hardware
 * by fixed names, then binds whichever latches are configured. Most methods check that what they
 * need is present and bound, and otherwise do nothing and return 0. For calibration,
 * FindCalModeCalRange sets two stretch lengths, and for each one CalMeasurementLoop restarts the
 * stretcher and averages ReadPulseCount. For measurement, SetupPulseStretcherForMeas or
 * RouteCalInterpolatorTrigger enables the stretcher, then GetPulseStretcherTriggerDelay turns a
 * clamped count into a delay scaled by StretchFactor and AdcClockPeriod.
 */
using System;
using System.Xml.Serialization;
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics;
using Agilent.Physics.Timing;
using Agilent.PhysicsServices;
using Agilent.PhysicsServices.AssemblyUtil;
using Agilent.Physics.Analyzers.Interfaces;
using Agilent.Physics.Interfaces;

namespace HADS.SigAcq {
	public class ReceiverFractionalTrigger : LogicalMeasHW {

		/// <summary>
		/// Lower and upper clamp bounds for the pulse count in GetPulseStretcherTriggerDelay; a
		/// count equal to RangeStart maps to zero delay.
		/// </summary>
		private uint m_RangeStart;
		private uint m_RangeStop;
		/// <summary>
		/// Counts per ADC clock period; at 0, GetPulseStretcherTriggerDelay returns 0 without
		/// reading the counter.
		/// </summary>
		private uint m_StretchFactor;
		/// <summary>
		/// Bit 22 of the receiver status word, polled by ReadPulseCount to tell when the stretcher
		/// has finished.
		/// </summary>
		private const uint m_pulseStretcherDoneBit = (1 << 22);

		protected T2DifTrigger m_DifTrigger;
		protected T2Trigger m_ToronadoTrigger;
		protected ReceiverApiWrapper m_ReceiverApi;
		protected BasicSwitch m_TrigInterpMainCounterEnable;
		public Latch ml_PulseStretchEnable;
		public Latch ml_PulseStretchMode;
		public Latch ml_PulseStretchLength;
		public Latch ml_PulseCount;
		public Latch ml_ReceiverStatus;

		public uint RangeStart {
			get { return m_RangeStart; }
			set { m_RangeStart = value; }
		}
		public uint RangeStop {
			get { return m_RangeStop; }
			set { m_RangeStop = value; }
		}
		public uint StretchFactor {
			get { return m_StretchFactor; }
			set { m_StretchFactor = value; }
		}
		public double IFBw {
			get { return m_ReceiverApi.FlatBandwidth; }
		}
		/// <summary>
		/// Multiplies the stretched count in GetPulseStretcherTriggerDelay, so the delay comes out
		/// in the same unit as this period.
		/// </summary>
		public double AdcClockPeriod;
		/// <summary>
		/// Stretch lengths for the two calibration points in FindCalModeCalRange; the first, less
		/// one, is also what both enable paths write.
		/// </summary>
		public uint FirstCalPulseLength;
		public uint SecondCalPulseLength;
		/// <summary>
		/// Number of pulse-count readings averaged per calibration point; at 0, CalMeasurementLoop
		/// divides 0 by 0 and returns NaN.
		/// </summary>
		public uint NumStretchFactorMeas;
		/// <summary>
		/// Hardware name that ReBind looks up to obtain m_ReceiverApi.
		/// </summary>
		public string ReceiverApiWrapper;
		/// <summary>
		/// When true, each stretcher setup and teardown also switches the Toronado trigger's
		/// receiver interpolator on (with argument 4) or off.
		/// </summary>
		public bool NonWideBandSetup;

		public override void Bind(HardwareManager hwMgr) {
			// ReBind runs first so m_ReceiverApi is resolved with the rest; latches left null are
			// skipped, and the methods below then treat them as absent.
			ReBind(hwMgr);
			m_ToronadoTrigger = hwMgr.GetHardware("ToronadoTrigger") as T2Trigger;
			m_DifTrigger = hwMgr.GetHardware("DifTrigger") as T2DifTrigger;
			m_TrigInterpMainCounterEnable = hwMgr.GetHardware("TrigInterpMainCounterEnable") as BasicSwitch;
			if ( ml_PulseStretchEnable != null ) {
				ml_PulseStretchEnable.Bind(hwMgr);
			}
			if ( ml_PulseStretchMode != null ) {
				ml_PulseStretchMode.Bind(hwMgr);
			}
			if ( ml_PulseStretchLength != null ) {
				ml_PulseStretchLength.Bind(hwMgr);
			}
			if ( ml_PulseCount != null ) {
				ml_PulseCount.Bind(hwMgr);
			}
			if ( ml_ReceiverStatus != null ) {
				ml_ReceiverStatus.Bind(hwMgr);
			}
		}

		public override bool ReBind(HardwareManager hardwareManager) {
			m_ReceiverApi = hardwareManager.GetHardware(this.ReceiverApiWrapper) as ReceiverApiWrapper;
			return false;
		}

		// CalOption has to be set to get the corrected IFFlatness for the current state
		// of the attenuators before calling this function
		public double FindCalModeCalRange() {
			double calRange = 0;
			// Unless all three stretcher latches are present and bound, nothing is touched and 0
			// is returned.
			if ( (ml_PulseStretchMode != null) && (ml_PulseStretchLength != null) && (ml_PulseStretchEnable != null) && ml_PulseStretchMode.Bound && ml_PulseStretchLength.Bound && ml_PulseStretchEnable.Bound ) {

				try {
					if ( NonWideBandSetup && (m_ToronadoTrigger != null) ) {
						m_ToronadoTrigger.EnableReceiverTriggerInterpolator( true, 4 );
					}

					ml_PulseStretchMode.Set( 1 );
					ml_PulseStretchLength.Set( FirstCalPulseLength );   // Setup the stretcher for mode 1 and the first cal length, read the counter
					double prevCalRange = CalMeasurementLoop();

					ml_PulseStretchLength.Set( SecondCalPulseLength );   // Setup the stretcher for mode 1 and the second cal length, read the counter
					// Each loop averages the counts at one length, so the difference is the count
					// change between the two lengths; averages of 1000 and 1800 give 800. An
					// exception anywhere in the try is swallowed and leaves calRange at 0.
					calRange = CalMeasurementLoop() - prevCalRange;
				}

				catch (Exception) {
				}
				finally {
					// Need to disable these even if an exception happens or cal comes out wrong

					ml_PulseStretchEnable.Set( 0 );
					ml_PulseStretchMode.Set( 0 );
					if ( NonWideBandSetup && (m_ToronadoTrigger != null) ) {
						m_ToronadoTrigger.EnableReceiverTriggerInterpolator( false, 0 );
					}
				}
			}
			return calRange;
		}

		public double GetPulseStretcherTriggerDelay() {
			double trigDelay = 0;
			// A zero StretchFactor would divide by zero, so the delay stays 0 and the counter is
			// not read.
			if ( StretchFactor != 0 ) {
				uint pulseCount = (uint) ReadPulseCount();
				// Cap the pulse counter within range
				if ( pulseCount < RangeStart ) {
					pulseCount = RangeStart;
				}
				if ( pulseCount > RangeStop ) {
					pulseCount = RangeStop;
				}
				// The subtraction is done in uint, so the clamp above is what keeps it from
				// wrapping. Example: RangeStart 100, StretchFactor 40 and a count of 300 give 200
				// / 40 = 5 clock periods; a count of 0 from unbound latches clamps to RangeStart
				// and gives 0.
				trigDelay = (double) (pulseCount - RangeStart) / (double) StretchFactor * AdcClockPeriod;
			}
			return trigDelay;
		}

		public double GetSyncTriggerDelay(bool magTrigDelay) {
			double syncTrigDelay = 0;
			if ( (m_ReceiverApi != null) && (m_ReceiverApi.ReceiverApi != null) ) {
				int trigDelay;
				// Channel 0 rates are used, and each value comes from its own
				// GetTriggerAdjustments call.
				double absMeasTrigDelay0 = m_ReceiverApi.ReceiverApi.GetTriggerAdjustments().AbsMeasTrigDelay0;
				double referenceSampleRate = ((ReceiverSettings) m_ReceiverApi.ReceiverApi).Channels[ 0 ].SampleRate;
				double inputSampleRate = ((ReceiverSettings) m_ReceiverApi.ReceiverApi).Channels[ 0 ].InputSampleRate;
				int dataPacketing = m_ReceiverApi.ReceiverApi.GetTriggerAdjustments().AdcPackingDelay;
				trigDelay = m_ReceiverApi.ReceiverApi.GetTriggerAdjustments().SyncTrigDelay;
				// A zero input rate leaves the result at 0. With magTrigDelay set,
				// AbsMeasTrigDelay0 is returned unscaled; otherwise a nonzero SyncTrigDelay, less
				// half the packing delay, is rescaled from input to reference rate, e.g. (10 - 0.5
				// * 4) * 100e6 / 200e6 = 4. A zero SyncTrigDelay gives 0 whatever the packing
				// delay.
				if ( inputSampleRate != 0 ) {
					if ( magTrigDelay ) {
						syncTrigDelay = absMeasTrigDelay0;
					} else if ( trigDelay != 0 ) {
						syncTrigDelay = (trigDelay - 0.5 * dataPacketing) * referenceSampleRate / inputSampleRate;
					}
				}
			}
			return syncTrigDelay;
		}

		public double GetTriggerAdjustmentsForSync() {
			double clkPhaseOffset = 0;
			if ( (m_ReceiverApi != null) && (m_ReceiverApi.ReceiverApi != null) ) {
				// Despite the local's name this reads MeasTrigDelay0; the result is
				// (FeldsparDelay0 + MeasTrigDelay0) times channel 0's reference rate over its
				// input rate, or 0 when the API is missing.
				double absMeasTrigDelay0 = m_ReceiverApi.ReceiverApi.GetTriggerAdjustments().MeasTrigDelay0;
				double referenceSampleRate = ((ReceiverSettings) m_ReceiverApi.ReceiverApi).Channels[ 0 ].SampleRate;
				double inputSampleRate = ((ReceiverSettings) m_ReceiverApi.ReceiverApi).Channels[ 0 ].InputSampleRate;
				m_ReceiverApi.ReceiverApi.GetTriggerAdjustments();
				double feldsparDelay0 = m_ReceiverApi.ReceiverApi.GetTriggerAdjustments().FeldsparDelay0;
				m_ReceiverApi.ReceiverApi.GetTriggerAdjustments();
				clkPhaseOffset = ( feldsparDelay0 + absMeasTrigDelay0) * referenceSampleRate / inputSampleRate ;
			}
			return clkPhaseOffset;
		}

		public double GetTriggerAlignmentRatioForDecimatedClocks( int receiverChannel) {
			double clkPhaseOffset = 0;
			double clkPhaseOffsetCh1 = 0;
			double clkPhaseOffsetCh2 = 0;

			if ( (m_ReceiverApi != null) && (m_ReceiverApi.ReceiverApi != null) ) {
				// The out overload fills both channel offsets; if the API is missing, both stay 0.
				m_ReceiverApi.ReceiverApi.GetTriggerAdjustments( out clkPhaseOffsetCh1
					, out clkPhaseOffsetCh2 );
			}
			// Channel 0 selects the first offset; any other value, negative ones included, selects
			// the second.
			if ( receiverChannel == 0 ) {
				clkPhaseOffset = clkPhaseOffsetCh1;
			} else {
				clkPhaseOffset = clkPhaseOffsetCh2;
			}
			return clkPhaseOffset;
		}

		public int ReadPulseCount() {
			uint status = 0;
			uint pulseCount = 0;
			int retryCount = 0;
			if ( (ml_ReceiverStatus != null) && (ml_PulseCount != null) && ml_ReceiverStatus.Bound && ml_PulseCount.Bound ) {
				// Polls every 100 us for up to 100 tries (at least about 10 ms) until the done bit
				// is set, then reads the count whether or not the bit appeared.
				do {
					// Tarry for at least 10 ADC cycles (100us) to make sure the pulse stretch has started running
					SystemTimer.Tarry( 100e-6 );
					ml_ReceiverStatus.Get( ref status );
					++retryCount;
				} while ( ( (status & m_pulseStretcherDoneBit) != m_pulseStretcherDoneBit) && (retryCount < 100) );
				ml_PulseCount.Get( ref pulseCount );
			}
			// Returns 0 when either latch is missing or unbound; the uint count is cast to int.
			return (int) pulseCount;
		}

		public void RouteCalInterpolatorTrigger( bool enable ) {
			// The three stretcher latches, both trigger objects and the counter enable switch must
			// all be present, or the call does nothing.
			if ( (m_DifTrigger != null) && (m_TrigInterpMainCounterEnable != null) && (m_ToronadoTrigger != null) &&
				(ml_PulseStretchMode != null) && (ml_PulseStretchLength != null) && (ml_PulseStretchEnable != null) &&
				ml_PulseStretchMode.Bound && ml_PulseStretchLength.Bound && ml_PulseStretchEnable.Bound ) {
				if ( enable ) {
					// Setup for RFIF only - otherwise the code below is not correct
					if ( NonWideBandSetup  && (m_ToronadoTrigger != null) ) {
						m_ToronadoTrigger.EnableReceiverTriggerInterpolator( true, 4 );
					}

					// setup for CAL FLAT mode
					ml_PulseStretchMode.Set( 0 );
					// Each stretcher latch is locked right after it is written, and the disable
					// branch clears each lock before writing that latch back.
					ml_PulseStretchMode.Lock = true;
					// The subtraction is in uint, so a FirstCalPulseLength of 0 wraps to
					// 4294967295.
					ml_PulseStretchLength.Set( FirstCalPulseLength - 1 );
					ml_PulseStretchLength.Lock = true;
					// The enable stays at 0 while the trigger path is routed and is set to 1 only
					// at the end, once mode and length are fixed.
					ml_PulseStretchEnable.Set( 0 );

					// Routing (mux to 7, switch closed, sweep trigger set) happens only when both
					// routing latches exist and are bound; otherwise only the stretcher is
					// enabled.
					if ( (m_DifTrigger.ml_ExtSweepTrigMux != null)
					  && m_DifTrigger.ml_ExtSweepTrigMux.Bound
					  && (m_ToronadoTrigger.ml_SweepTrigToIntSwp != null)
					  && m_ToronadoTrigger.ml_SweepTrigToIntSwp.Bound ) {
						// Source is TrigInterpMainCounter 
						m_DifTrigger.ml_ExtSweepTrigMux.Set( 7 );
						// Pulse the TrigInterpMainCounterEnable
						m_TrigInterpMainCounterEnable.SwitchPosition = BasicSwitch.PositionEnum.Closed;
						//Relay Not Wired to Instrument Model 16 - SweepTrigToIntSwp
						//TrigEdgeDetector->.TrigOut->16; and 48 - PasaduenaDen
						m_ToronadoTrigger.ml_SweepTrigToIntSwp.Set( 1 );
						m_DifTrigger.ml_ExtSweepTrigMux.Lock = true;
						m_TrigInterpMainCounterEnable.SwitchLatch.Lock = true;
						m_ToronadoTrigger.ml_SweepTrigToIntSwp.Lock = true;
					}
					// Enable Pulse stretcher
					ml_PulseStretchEnable.Set( 1 );
					ml_PulseStretchEnable.Lock = true;
				} else {
					// Teardown runs in reverse: the enable latch is unlocked and cleared first,
					// then the routing locks, switch and sweep latch, then the mode, with the
					// interpolator turned off last. The length latch is unlocked but keeps its
					// value.
					ml_PulseStretchEnable.Lock = false;
					ml_PulseStretchEnable.Set( 0 );
					if ( (m_DifTrigger.ml_ExtSweepTrigMux != null)
					  && m_DifTrigger.ml_ExtSweepTrigMux.Bound
					  && (m_ToronadoTrigger.ml_SweepTrigToIntSwp != null)
					  && m_ToronadoTrigger.ml_SweepTrigToIntSwp.Bound ) {
						m_ToronadoTrigger.ml_SweepTrigToIntSwp.Lock = false;
						m_TrigInterpMainCounterEnable.SwitchLatch.Lock = false;
						m_DifTrigger.ml_ExtSweepTrigMux.Lock = false;
					}
					// Opening the switch needs it to be non-null, which the outer check guarantees.
					// SweepTrigToIntSwp is only cleared when that latch is present and bound.
					m_TrigInterpMainCounterEnable.SwitchPosition = BasicSwitch.PositionEnum.Opened;
					//Relay Not Wired to Instrument Model 16 - SweepTrigToIntSwp
					//TrigEdgeDetector->.TrigOut->16; and 48 - PasaduenaDen
					if ( (m_ToronadoTrigger.ml_SweepTrigToIntSwp != null) && m_ToronadoTrigger.ml_SweepTrigToIntSwp.Bound ) {
						m_ToronadoTrigger.ml_SweepTrigToIntSwp.Set( 0 );
					}

					// Disable pulse stretcher
					ml_PulseStretchLength.Lock = false;
					ml_PulseStretchMode.Lock = false;
					ml_PulseStretchMode.Set( 0 );
					// Setup for RFIF only - otherwise he code below is not correct
					if ( NonWideBandSetup && (m_ToronadoTrigger != null) ) {
						m_ToronadoTrigger.EnableReceiverTriggerInterpolator( false, 0 );
					}
				}
			}
		}

		/// <summary>
		/// Writes the same stretcher settings as RouteCalInterpolatorTrigger, but with no locks and
		/// no trigger routing, and needs only the three stretcher latches; disabling leaves the
		/// length as last written.
		/// </summary>
		public void SetupPulseStretcherForMeas( bool enable ) {
			if ( (ml_PulseStretchMode != null) && (ml_PulseStretchLength != null) && (ml_PulseStretchEnable != null) && ml_PulseStretchMode.Bound && ml_PulseStretchLength.Bound && ml_PulseStretchEnable.Bound ) {
				if ( enable ) {
					// Setup for RFIF only - otherwise the code below is not correct
					if ( NonWideBandSetup && (m_ToronadoTrigger != null) ) {
						m_ToronadoTrigger.EnableReceiverTriggerInterpolator( true, 4 );
					}
					// setup for CAL FLAT mode
					ml_PulseStretchMode.Set( 0 );
					ml_PulseStretchLength.Set( FirstCalPulseLength - 1 );
					ml_PulseStretchEnable.Set( 1 );
				} else {
					ml_PulseStretchEnable.Set( 0 );
					// Disable pulse stretcher
					ml_PulseStretchMode.Set( 0 );
					// Setup for RFIF only - otherwise he code below is not correct
					if ( NonWideBandSetup && (m_ToronadoTrigger != null) ) {
						m_ToronadoTrigger.EnableReceiverTriggerInterpolator( false, 0 );
					}
				}
			}
		}

		/// <summary>
		/// Each pass writes 0 then 1 to the enable latch before reading, so every reading comes
		/// from a fresh stretcher run; readings of 1000, 1002, 998 and 1000 average to 1000. If the
		/// enable latch is missing or unbound, the result is 0.
		/// </summary>
		protected double CalMeasurementLoop() {
			double avgValue = 0;
			if ( (ml_PulseStretchEnable != null) && ml_PulseStretchEnable.Bound ) {
				for ( uint i = 0; i < NumStretchFactorMeas; i++ ) {
					ml_PulseStretchEnable.Set( 0 );
					ml_PulseStretchEnable.Set( 1 );
					avgValue += ReadPulseCount();
				}
				avgValue /= NumStretchFactorMeas;
			}
			return avgValue;
		}
	}
}
