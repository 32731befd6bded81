#region Using Directives
using System;
using Agilent.Physics;
using Agilent.Physics.Logging;
using System.Diagnostics;
#endregion

namespace HADS
{
	/// <summary>
    /// YTO Synthesizer LO Data Acquisition Segment
	/// Contains all the the information needed to setup an LO data acquisition
	/// sweep segment for a YTO synthesizer.
	/// </summary>
    public class YTOSynthLODataAcqSegment : LODataAcqSegment, ICloneable
	{
		/// <summary>
		/// Frequency of the AC comb sine wave
		/// </summary>
		public const double CombFreq = 100e6;

		#region PrivateVars
		private decimal							m_DualLoopNFStartFreq;
		private decimal							m_DualLoopNFStopFreq;
		private decimal                         m_HiResNFIncrement;
		private decimal                         m_HiResNFCompensation;
		private decimal                         m_AbsActualNFIncrement;
		private Int64							m_CompensationError;
		private decimal							m_OffsetFreq;
		private double							m_ApplyMaxSweepRate;
		private int								m_CombHarmonic;
		private bool							m_MLIFeffectivelyCardinal;
		private LOSpurCtrl						m_SpurData;
		#endregion

		#region ClassConstants
		/// <summary>
		/// LOWORD( LOMODE_SYTO ) Internal constant defining the Nf reference frequency that this segment is being optimized for.
		/// </summary>
		private const double ReferenceInputFreq = CombFreq;
		/// <summary>
		/// YTO offset frequency break point
		/// SYTO offset frequency break point
		/// </summary>
		private const double OffsetFreqBreakPoint = 4.5e9;
		/// <summary>
		/// Empiracally determined.  Because of non-linearities in the SYTO.
		/// </summary>
		private const double SweepRateReductionFactor = 0.9;
		#endregion

		#region ConstructorDestructor
		/// <summary>
		/// Constructor
		/// </summary>
		public YTOSynthLODataAcqSegment(int nBuckets, double ifFreq, int loHarmonic, LOMode loMode)
			: base(nBuckets, ifFreq, loHarmonic, 1, loMode)
		{
			this.FastLockEnable = true;
			this.DitherResetEnable = false;
			m_StepRateCount = 1;
			RefSelect = RefDivide.SingleLoopDivide;
			PreSweepTime = YTOSynthesizer.GetPreSweepTime( loMode );

			m_DataAcqStart = new YTOSynthLOFreqInfo(this);
			m_DataAcqStop = new YTOSynthLOFreqInfo(this);
			m_Start = new YTOSynthLOFreqInfo(this);
			m_Stop = new YTOSynthLOFreqInfo(this);

			m_SpurData = null;
		}
		#endregion


		#region PublicMethods
		/// <summary>
		/// Override the LODataAcqSegment version for stepped sweep specifics.  Use GetHarmonicNumber()
		/// from the YTOSynthesizer (Class attributes) to determine which harmonic we are going to use here.
		/// </summary>
		public override void Apply()
		{
			  //
			 //  The segment may decide to shrink it's maximum slew rate so it'll fit into tune time
			//
			m_ApplyMaxSweepRate = this.MaximumSweepRate;

			// deciding it we want to try it again with a smaller sweep rate
			bool	adjustSweepRate;
			// Repeats until the limit checks, the increment quantization and the compensation
			// quantization all pass; each failed pass lowers the sweep rate or lengthens the sweep
			// time before trying again.
			do
			{
				adjustSweepRate = false;
				//
				// This loop will first try to setup the delay line and synthesizer DAC
				// for the requested slew rate.  If it can't it will slow down the DAC rate
				// and try again.
				//
				switch ( this.SegmentType )
				{
					case SegmentType.DataAcq:
						// light hammer normal segment
						if ( m_DataAcqStart.Freq != m_DataAcqStop.Freq )
						{
							// Signed rate, so a downward sweep gives a negative rate; the
							// pre-sweep and post-sweep extensions below then move in the direction
							// of travel.
							double	realSweepRate = (m_DataAcqStop.Freq - m_DataAcqStart.Freq) / m_DataAcqSweepTime;

							m_SweepMode = LOSweepMode.Swept;
							// Backs the start off by the pre-sweep distance. Example: 1e9 Hz/s
							// with 1 ms pre-sweep starts 1 MHz before the acquisition start.
							m_Start.Freq = m_DataAcqStart.Freq - (realSweepRate * PreSweepTime);
							// Needs another pass only when the extension pushes the start past an
							// LO limit that the acquisition start itself stays inside.
							if ( YTOSynthesizer.MinLOFreq > m_Start.LOFreq &&
								 YTOSynthesizer.MinLOFreq < m_DataAcqStart.LOFreq ||
								 YTOSynthesizer.MaxLOFreq < m_Start.LOFreq &&
								 YTOSynthesizer.MaxLOFreq > m_DataAcqStart.LOFreq )
							{
								// we'll have to start again with a smaller frequency
								adjustSweepRate = true;
							}
							// Extends the stop by the post-sweep, extend and retrace times so the
							// LO keeps sweeping until every one of them has run out.
							m_Stop.Freq = m_DataAcqStop.Freq + (realSweepRate * (this.PostSweepTime + this.ExtendSweepTime + this.RetraceDelay));
							if ( YTOSynthesizer.MaxLOFreq < m_Stop.LOFreq &&
								 YTOSynthesizer.MaxLOFreq > m_DataAcqStop.LOFreq ||
								 YTOSynthesizer.MinLOFreq > m_Stop.LOFreq &&
								 YTOSynthesizer.MinLOFreq < m_DataAcqStop.LOFreq )
							{
								// we'll have to start again with a smaller frequency
								adjustSweepRate = true;
							}
							m_SweepRate = Math.Abs( realSweepRate );
							// Divides by the signed rate so the sweep time comes out positive for
							// either direction.
							m_SweepTime = (m_Stop.Freq - m_Start.Freq) / realSweepRate;
							if ( LOSweepMode.Swept == m_SweepMode )
							{
								
								m_ResolutionStatus = ResolutionStatus.OK;
								m_NFStep = 0;
							}
							else if ( LOSweepMode.Stepped == m_SweepMode )
							{
								m_ResolutionStatus = ResolutionStatus.Stepped;
								CalcStepParameters();
							}
						}
						else
						{
							// zero span point normal
							m_ResolutionStatus = ResolutionStatus.NA;
							this.ApplyDelayCompensation = false;
							m_Start.Freq = m_DataAcqStart.Freq;
							m_NFStep = 0;
							if ( 0 == m_DataAcqSweepTime )
							{
								m_SweepMode = LOSweepMode.ZeroSpan | LOSweepMode.Tune;
							}
							else
							{
								m_SweepMode = LOSweepMode.ZeroSpan;
								m_SweepTime = m_DataAcqSweepTime;
							}
							// A zero span holds one frequency; half the allowed rate is used only
							// to build the small stop offset below.
							m_SweepRate = m_ApplyMaxSweepRate / 2.0;
							m_Stop.Freq = m_Start.Freq;
							// A hardware list sweep keeps start and stop the same; otherwise the
							// stop drifts by rate times sweep time.
							if ( !this.HwAccListSweep )
							{
								m_Stop.Freq += ( m_SweepRate * m_SweepTime );
							}
						}
						break;
					
					case SegmentType.Transition:
					case SegmentType.Retrace:
						// light hammer transition or retrace segment
						m_DataAcqStart = (LOFreqInfo)m_Start.Clone();
						m_DataAcqStop = (LOFreqInfo)m_Stop.Clone();
						if ( m_Stop.Freq != m_Start.Freq )
						{
							m_SweepMode = LOSweepMode.Swept;
							// Abs is needed here because m_SweepRate is stored as a magnitude.
							m_SweepTime = Math.Abs( m_Stop.Freq - m_Start.Freq ) / m_SweepRate;
							m_NFStep = 0;
						}
						else
						{
							// zero span point transition or point retrace
							this.ApplyDelayCompensation = false;
							if ( 0 != m_DataAcqSweepTime )
							{
								m_SweepTime = m_DataAcqSweepTime;
							}
							m_SweepMode = LOSweepMode.ZeroSpan;
							m_Stop.Freq = m_Start.Freq + ( m_SweepRate * m_SweepTime );
							m_NFStep = 0;
						}
						break;
					
					default:
						throw new Exception( "YTOSynthLODataAcqSegment::Apply(): Unsupported SegmentType" );
				}

				// start the actual work
				if ( !Synthesizer.DualLoop( this.LOMode ) )
				{
					RefSelect = RefDivide.SingleLoopDivide;
					CalcNFIncrement( m_Start.FracNFreq, m_Stop.FracNFreq, m_SweepTime );
					if ( SegmentType.DataAcq == this.SegmentType )
					{
						if ( LOSweepMode.Swept == m_SweepMode || LOSweepMode.Stepped == m_SweepMode )
						{	
							CalculateGateParameters();
						}
					}
				}
				else
				{
					// Delay compensation is turned off in dual-loop mode; the offset loop sets the
					// NF values instead.
					ApplyDelayCompensation = false;
					ApplyDualLoopParameters();
				}
				// A nonzero m_IncrementError or m_CompensationError means the step value did not
				// fit its register width, so the sweep is slowed and the pass runs again.
				if ( adjustSweepRate
				     ||
				     m_IncrementError != 0		// see if the increment would fit
				     ||
				     m_CompensationError != 0	// see if the compensation would fit
				   )
				{
					AdjustSweepParameters();
				}

			} while ( adjustSweepRate
					  ||
					  m_IncrementError != 0
					  ||
					  m_CompensationError != 0 );

			// Writes back the rate that may have been lowered inside the loop.
			this.MaximumSweepRate = m_ApplyMaxSweepRate;

			// Adjust the PostSweepDelay, if we calculated a short gate
			this.AdjustPostSweepDelay();

			// And calculate what the actual sweep time will be
			this.CalcActualSweepTime();
		}
		#endregion


		#region PrivateMethods
		// ********************************
		private void ApplyDualLoopParameters()
		{
			// Pick out an offset frequency
			m_OffsetFreq = FindOptimalOffsetFreq();
			// Rounds to the nearest whole comb harmonic between the offset and 4.8 GHz. Example: a
			// 6.1 GHz offset gives 1.3e9/1e8 = 13.
			m_CombHarmonic = (int)( ( Math.Abs( (double)m_OffsetFreq - 4.8e9 ) / CombFreq ) + 0.5 );

			// Calculate the OffsetLoopControlBandWidth
			this.LoopControlBandWidth = this.CalcOffsetFreqBand();

			// Calculate Master/SlaveIF band (nf inc, start and stop)
			this.CalcDualLoopIncrement();
		}

		private void CalcDualLoopIncrement()
		{
			// See SYTO Device Description, November 2004, EDMS # 109086
			// for more info on this calculation

			// try primary calc
			try
			{
				// MLIF is |LO - offset|, so m_OffsetFreq has to be chosen before these values are
				// taken.
				decimal mlifStart = MLIFfreq( m_Start );
				decimal mlifStop = MLIFfreq( m_Stop );
				decimal mlifAcqStart = MLIFfreq( m_DataAcqStart );
				decimal mlifAcqStop;
				if ( ( m_SweepMode & LOSweepMode.ZeroSpan ) != 0 )
				{	// mlif swings in the wrong direction when an offset freq is subtracted from the lo freq, use high lo inputs for this case.
					mlifAcqStop = MLIFfreq(m_Stop);
				}
				else
				{
					mlifAcqStop = MLIFfreq(m_DataAcqStop);
				}
				decimal mlifMid = ( mlifAcqStart + mlifAcqStop ) / 2;
				// Number of offset-loop clock steps over the sweep. It is rounded up so the final
				// part step still counts.
				decimal stepCount = Math.Ceiling( (decimal)SweepTime * (decimal)YTOSynthesizer.OffsetLoopStepClock );
				// nEnd and nMid are the step indices at the acquisition start and the acquisition
				// stop, found by linear interpolation between the segment start and stop.
				decimal nEnd = stepCount * ( ( mlifAcqStart - mlifStart ) / ( mlifStop - mlifStart ) );
				decimal nMid = stepCount * ( ( mlifAcqStop - mlifStart ) / ( mlifStop - mlifStart ) );
				decimal nmid = ( nEnd + nMid ) / 2;
				try
				{
					// decimal division by zero throws DivideByZeroException, and the backup form
					// without hrefDivide is used instead.
					decimal hrefDivide = 1m / nMid;
					m_HiResNFCompensation = hrefDivide * 9600000000
					                        * (
					                        		( ( nEnd - nmid ) / mlifMid )
					                        		-
					                        		( ( nEnd - nmid ) / mlifAcqStop )
					                        		-
					                        		( ( nmid - nMid ) / mlifAcqStart )
					                        		+
					                        		( ( nmid - nMid ) / mlifMid )
					                        )
					                        / (
					                        	( nEnd - nmid )
					                        	*
					                        	(
					                        		( hrefDivide * nmid )
					                        		+
					                        		( hrefDivide * nmid * nmid )
					                        		-
					                        		1m
					                        		-
					                        		nMid
					                        	)
					                        	-
					                        	( nmid - nMid )
					                        	*
					                        	(
					                        		( hrefDivide * nEnd )
					                        		+
					                        		( hrefDivide * nEnd * nEnd )
					                        		-
					                        		( hrefDivide * nmid )
					                        		-
					                        		( hrefDivide * nmid * nmid )
					                        	)
					                        );
				}
				catch
				{
					// Try backup calculation
					m_HiResNFCompensation = 9600000000
					                        * (
					                        		( ( nEnd - nmid ) / mlifMid )
					                        		-
					                        		( ( nEnd - nmid ) / mlifAcqStop )
					                        		-
					                        		( ( nmid - nMid ) / mlifAcqStart )
					                        		+
					                        		( ( nmid - nMid ) / mlifMid )
					                        )
					                        / (
					                        	( nEnd - nmid )
					                        	*
					                        	(
					                        		nmid
					                        		+
					                        		( nmid * nmid )
					                        		-
					                        		nMid
					                        		-
					                        		( nMid * nMid )
					                        	)
					                        	-
					                        	( nmid - nMid )
					                        	*
					                        	(
					                        		nEnd
					                        		+
					                        		( nEnd * nEnd )
					                        		-
					                        		nmid
					                        		-
					                        		( nmid * nmid )
					                        	)
					                        );
				}
				// If either the increment or the start value cannot be computed, the whole step
				// falls back to the mid-point form and skips the quantization below.
				try
				{
					m_HiResNFIncrement	= 4800000000 / ( nEnd - nmid )
					                      * ( ( 1m / mlifAcqStart ) - ( 1m / mlifMid ) )
					                      - m_HiResNFCompensation
					                      	* (
					                      		( nEnd + ( nEnd * nEnd ) - nmid - ( nmid * nmid ) ) / ( 2m * ( nEnd - nmid ) )
					                      	);
					// The start value is the ideal NF at the acquisition start stepped back nEnd
					// steps, using the linear and quadratic terms.
					m_DualLoopNFStartFreq = 4800000000 / mlifAcqStart
					                        - m_HiResNFIncrement * nEnd
					                        - m_HiResNFCompensation
					                        	* ( nEnd + ( nEnd * nEnd ) ) / 2m;
					m_DualLoopNFStopFreq = 4800000000 / mlifStop;
				}
				catch
				{
					// Try backup calculation
					AlternateDualLoopIncrement();
					return;
				}

				// Quantization runs only after the start and stop values are set, so a failed
				// calculation leaves no half-updated increment behind.
				m_AbsActualNFIncrement = QuantizeNFIncrement( m_HiResNFIncrement );
				this.QuantizeNFCompensation();

			}
			catch
			{
				// Try backup calculation
				AlternateDualLoopIncrement();
			} // try/catch - end primary calc
		}



		/// <summary>
		/// The fallback uses the segment start, mid and stop. The compensation is the second
		/// difference of 4.8e9/MLIF scaled by 4/steps^2.
		/// </summary>
		private void AlternateDualLoopIncrement()
		{
			try
			{
				decimal	mlifStart = MLIFfreq( m_Start );
				decimal	mlifStop = MLIFfreq( m_Stop );
				decimal	mlifMid = ( mlifStart + mlifStop ) / 2;
				decimal	stepCount = Math.Ceiling( (decimal)SweepTime * (decimal)YTOSynthesizer.OffsetLoopStepClock );

                // With a linear MLIF the second difference is zero when MLIF is equally spaced in
                // 1/MLIF; it is nonzero only where 1/MLIF curves.
                m_HiResNFCompensation = ( ( 4800000000 / mlifStop ) + ( 4800000000 / mlifStart ) - ( 9600000000 / mlifMid ) )
                                        * 4m / ( stepCount * stepCount );
				m_HiResNFIncrement = ( 4800000000 / mlifMid - 4800000000 / mlifStart ) * 2m / stepCount
				                     - m_HiResNFCompensation / 2m
					                      	* ( 1m + ( stepCount / 2m ) );
				m_DualLoopNFStartFreq = 4800000000 / mlifStart;
				m_DualLoopNFStopFreq = 4800000000 / mlifStop;

				m_AbsActualNFIncrement = QuantizeNFIncrement( m_HiResNFIncrement );
				this.QuantizeNFCompensation();
			}
			catch ( Exception ex )
			{
				// No further fallback exists, so a failure here ends Apply.
				throw new Exception( "YTOSynthLODataAcqSegment::AlternateDualLoopIncrement()", ex );
			}
		}
		

		private void QuantizeNFCompensation()
		{
			// Cleared first so an out-of-range value from an earlier pass does not keep Apply
			// looping.
			m_CompensationError = 0;
			if ( 0m > m_HiResNFCompensation )
			{
				// taking off 0.5 for long truncation
				decimal	scaledCompensation = m_HiResNFCompensation * NFInfo.TwoRaisedTo80D - 0.5m;
				Int64	quantizedRes;
				try
				{
					// A checked context can make an oversize cast throw. The catch puts a positive
					// 1 in its place, which the sign test below rejects.
					quantizedRes = (Int64)( scaledCompensation );
				}
				catch ( System.OverflowException )
				{
					quantizedRes = 1;
				}
				// A negative compensation has to lie in [-2^54, -1]. Rounding to zero or an
				// overflow counts as an error.
				if ( -( 1L << 54 ) > quantizedRes || 0 <= quantizedRes )
				{
					PhysicsTrace.Trace( TraceEventType.Information, "Compensation error.  YTOSynthLODataAcqSegment::QuantizeNFCompensation()" );
					m_CompensationError = -( 1L << 54 );
				}
			}
			else if ( 0m < m_HiResNFCompensation )
			{
				// adding 0.5 for long truncation
				decimal	scaledCompensation = m_HiResNFCompensation * NFInfo.TwoRaisedTo80D + 0.5m;
				Int64	quantizedRes;
				try
				{
					quantizedRes = (Int64)( scaledCompensation );
				}
				catch ( System.OverflowException )
				{
					quantizedRes = -1;
				}
				// A positive compensation has to lie in [1, 2^54-1], the positive range of a
				// signed 55-bit field.
				if ( ( ( 1L << 54 ) - 1 ) < quantizedRes || 0 > quantizedRes )
				{
					PhysicsTrace.Trace( TraceEventType.Information, "Compensation error.  YTOSynthLODataAcqSegment::QuantizeNFCompensation()" );
					m_CompensationError = ( 1L << 54 ) - 1;
				}
			}
		}


		private void CalcStepParameters()
		{
			double	stepNF;

			// make sure that our increment is not under the resolution limit
			double	nfIncrement = ( m_Stop.FracNFreq - m_Start.FracNFreq );
			// Starts at 4 and adds one before first use, so the smallest rate count tried is 5.
			m_StepRateCount = 4;
			do
			{
				++m_StepRateCount;
				// A larger count makes each step bigger and the number of steps smaller. The loop
				// stops at the first count where the step clears the resolution limit and the step
				// count fits.
				m_NFStep = ( m_StepRateCount * nfIncrement ) / ( m_SweepTime * RefFreq * RefFreq );
				stepNF = Math.Abs( m_NFStep ) * NFflt64.TwoRaisedTo48;
			} while ( ( m_StepRateCount <= (int)ConstValues.MaxStepRateCount ) && ( ( stepNF < base.IncrementResolutionLimit ) || ( this.StepCount > YTOSynthesizer.MaxStepCount ) ) );
		}


		private int CalcOffsetFreqBand()
		{
			int	offsetFreqBand;
			
			// Use breakpoint to calculate band
			double	offsetFreq = (double)m_OffsetFreq;
			// Bands are split at 4.5, 5.7 and 7.1 GHz. Example: a 6 GHz offset falls in band 2.
			if ( offsetFreq < OffsetFreqBreakPoint )
			{
				offsetFreqBand = 0;
			}
			else if ( offsetFreq < 5700.0e6 )
			{
				offsetFreqBand = 1;
			}
			else if ( offsetFreq < 7100.0e6 )
			{
				offsetFreqBand = 2;
			}
			else
			{
				offsetFreqBand = 3;
			}

			return offsetFreqBand;
		}


		private void AdjustSweepParameters()
		{
			// In zero span the stop is put back on the start, because Apply adds the offset again
			// from the reduced rate.
			if ( LOSweepMode.ZeroSpan == ( m_SweepMode & LOSweepMode.ZeroSpan ) )
			{
				m_Stop.Freq = m_Start.Freq;

				if ( SegmentType.DataAcq == this.SegmentType )
				{
					m_ApplyMaxSweepRate *= SweepRateReductionFactor;
				}
				else if ( SegmentType.Transition == this.SegmentType || SegmentType.Retrace == this.SegmentType )
				{
					m_SweepRate *= SweepRateReductionFactor;
					if ( m_ApplyMaxSweepRate > m_SweepRate )
					{
						m_ApplyMaxSweepRate = m_SweepRate;
					}
				}
				else
				{
					throw new Exception( "YTOSynthLODataAcqSegment::AdjustSweepParameters(): Unsupported SegmentType" );
				}
			}
			else
			{
				if ( SegmentType.DataAcq == this.SegmentType )
				{
					// In a normal swept segment the span is fixed, so acquisition time is
					// lengthened instead. Example: 10 MHz at 1e9 Hz/s goes from 10 ms to about
					// 11.1 ms.
					m_DataAcqSweepTime = Math.Abs( m_DataAcqStop.Freq - m_DataAcqStart.Freq ) / ( m_SweepRate * SweepRateReductionFactor );
					if ( m_ApplyMaxSweepRate > m_SweepRate * SweepRateReductionFactor )
					{
						m_ApplyMaxSweepRate = m_SweepRate * SweepRateReductionFactor;
					}
				}
				else if ( SegmentType.Transition == this.SegmentType || SegmentType.Retrace == this.SegmentType )
				{
					m_SweepRate *= SweepRateReductionFactor;
					if ( m_ApplyMaxSweepRate > m_SweepRate )
					{
						m_ApplyMaxSweepRate = m_SweepRate;
					}
				}
				else
				{
					throw new Exception( "YTOSynthLODataAcqSegment::AdjustSweepParameters(): Unsupported SegmentType" );
				}
			}
		}


		private decimal FindOptimalOffsetFreq()
		{
			double minSpa = 0.0;
			double maxSpa = 0.0;
			double mlif = 0.0;
			decimal cenOffFreq = decimal.MinusOne;
			decimal tryOffsetFreq;

			// In zero span m_Stop carries a small drift offset, so the start LO stands in for both
			// ends.
			double loFreq = ( LOSweepMode.ZeroSpan == ( m_SweepMode & LOSweepMode.ZeroSpan ) ) ? m_Start.LOFreq : m_Stop.LOFreq;
			double meanLoFreq = ( m_Start.LOFreq + loFreq ) / 2;
			double deltaLoFreq = Math.Abs( loFreq - m_Start.LOFreq ) / 2;
			double mlifBhx = ( LOSweepMode.ZeroSpan == ( m_SweepMode & LOSweepMode.ZeroSpan ) ) ? m_DataAcqStart.LOFreq : m_Stop.LOFreq;

			// MLIF limits
			if ( this.SegmentType == SegmentType.DataAcq )
			{
				// get frequency dependent limits
				m_SpurData = YTOSynthesizer.GetMLIFLimits( m_DataAcqStart.LOFreq, mlifBhx, ref minSpa, ref maxSpa );
			}
			else
			{
				// use defaults.
				m_SpurData = null;
                YTOSynthesizer.GetDefaultedMLIFLimits( ref minSpa, ref maxSpa );
			}

			// must be done once for cardinal and once for harmonic
			while ( true )
			{
				int j = 0;
				// Goes through the divider choices, 3 then 6 first, and then 3 and 6 again with
				// no-control spur limits, until an offset puts the whole MLIF span inside [minSpa,
				// maxSpa].
				while ( decimal.Zero > cenOffFreq )
				{
					// first try a cardinal
					switch ( j )
					{
						case 0:
							RefSelect = 3;
							break;
						case 1:
							RefSelect = 6;
							break;
						case 2:
							// second try a harmonic with NO mlif control (if control is needed, this will be undone)
							m_SpurData = YTOSynthesizer.GetNoControlSpurData( ref minSpa, ref maxSpa );
							RefSelect = 3;
							break;
						case 3:
							RefSelect = 6;
							break;
						default:
							// give up
							RefSelect = 2;
							throw new Exception( string.Format( "Dual-Loop Setup Error: No Viable FOS.  LO Start = {0:E9}, LO Stop = {1:E9}",
									m_Start.LOFreq,
									m_Stop.LOFreq ) );
					}
	
					// Scans the comb lines within maxSpa of the mean LO. Each line is tried at
					// comb minus RefFreq and at comb plus RefFreq.
					for ( int i = (int)Math.Floor( ( meanLoFreq - maxSpa ) / CombFreq );
						  i <= (int)Math.Ceiling( ( meanLoFreq + maxSpa ) / CombFreq );
						  ++i )
					{
						// Try higher offset frequency first
						tryOffsetFreq = ( (decimal)CombFreq * i ) - (decimal)RefFreq;
						mlif = Math.Abs( meanLoFreq - (double)tryOffsetFreq );
	
						// can this one work?
						if ( ( ( mlif - deltaLoFreq ) >= ( minSpa ) ) &&
							 ( ( mlif + deltaLoFreq ) <= ( maxSpa ) ) )
						{
							cenOffFreq = tryOffsetFreq;
							break;
						}
	
						// no - try the lower offset frequency
						tryOffsetFreq = ( (decimal)CombFreq * i ) + (decimal)RefFreq;
						mlif = Math.Abs( meanLoFreq - (double)tryOffsetFreq );
	
						// can this one work?
						if ( ( ( mlif - deltaLoFreq ) >= ( minSpa ) ) &&
							 ( ( mlif + deltaLoFreq ) <= ( maxSpa ) ) )
						{
							cenOffFreq = tryOffsetFreq;
							break;
						}
		
						// there is no way we can use this frequency
						cenOffFreq = decimal.MinusOne;
					}
					// change the divider select reg
					j++;
				}

				// check that the mlif is clear of spurs
				if ( ( this.SegmentType != SegmentType.DataAcq ) || ( null != m_SpurData ) )
				{
					break;
				}
				m_SpurData = YTOSynthesizer.MLIFinSpurRange( mlif,
															 Math.Abs( mlifBhx - m_DataAcqStart.LOFreq ) / 2,
															 ref minSpa,
															 ref maxSpa );
				if ( null == m_SpurData )
				{
					break;
				}
				// repeat trying to find a valid mlif
				cenOffFreq = decimal.MinusOne;
			}

			if ( LOSweepMode.ZeroSpan == ( m_SweepMode & LOSweepMode.ZeroSpan ) )
			{
				// Only zero-span segments update this flag; other modes keep the value from an
				// earlier call.
				m_MLIFeffectivelyCardinal = YTOSynthesizer.MLIFCardinalTest( mlif );
			}

			return cenOffFreq;
		}
		#endregion

		#region PrivateProperties
		private decimal MLIFfreq( LOFreqInfo freqInfo )
		{
			return Math.Abs( (decimal)freqInfo.LOFreq - m_OffsetFreq );
		}


		// for this bucket count, YTO needs to wait some time before the LO signal is valid
		// calc the patch retrace time for the YTO
		private double RetraceDelay
		{
			get
			{
				double retraceDelayUsed = 0.0;
				// Only swept segments with more than 100 buckets extend past the stop, by one
				// bucket period. Example: 10 ms over 101 buckets gives 100 us.
				if ( 0 == ( m_SweepMode & LOSweepMode.ZeroSpan ) && this.NBuckets > (int)ConstValues.MinRetracePatchBkts )
				{
					retraceDelayUsed = m_DataAcqSweepTime / ( this.NBuckets - 1 );
				}
				return retraceDelayUsed;
			}
		}

		/// <summary>
		/// Overriden to disable the short gate length switch point.
		/// </summary>
		public override double ShortGateLengthSwitchPoint
		{
			get
			{
				return 0.0;
			}
		}

		#region IncrementResolution
		/// <summary>
		/// NF Increment value
		/// </summary>
		public override decimal NFIncrement
		{
			get
			{
				return m_HiResNFIncrement;
			}
		}
		/// <summary>
		/// MLIF IF Increment value
		/// </summary>
		public decimal HiResNFIncrement
		{
			get
			{
				return m_HiResNFIncrement;
			}
		}

		/// <summary>
		/// MLIF IF Compensation value
		/// </summary>
		public decimal HiResNFCompensation
		{
			get
			{
				return m_HiResNFCompensation;
			}
		}
		
		/// <summary>
		/// Overriden to return the frequency of the reference divider.  
		/// </summary>
		public override double RefFreq
		{
			get
			{
				// if this is zero, there's a problem
				if ( base.RefSelect <= 0 )
				{
					RefSelect = RefDivide.SingleLoopDivide;
				}
				// Example: the single-loop divide of 2 gives 50 MHz, and a divide of 6 gives about
				// 16.67 MHz.
				return CombFreq / base.RefSelect;
			}
		}
		/// <summary>
		/// Override LODataAcqSegment to only allow valid values for the YTO.
		/// </summary>
		public override int RefSelect
		{
			set
			{
				// check for valid conditions
				switch ( value )
				{
					case RefDivide.SingleLoopDivide:
					case RefDivide.DualLoopDividePrimary:
					case RefDivide.DualLoopDivideSecondary:
						m_RefSelect = value;
						break;
					default:
						m_RefSelect = RefDivide.SingleLoopDivide;
						break;
				}
			}
		}
		#endregion


		/// <summary>
		/// Used to scale up sweep tme to build acquisition segment.
		/// </summary>
		public void SetSweepTime( double value )
		{
			m_SweepTime = value;
		}


		/// <summary>
		/// Dual loop initial sweep nf value.
		/// </summary>
		public decimal DualLoopNFStartFreq
		{
			get
			{
				return m_DualLoopNFStartFreq;
			}
		}


		/// <summary>
		/// Dual loop final sweep nf value.
		/// </summary>
		public decimal DualLoopNFStopFreq
		{
			get
			{
				return m_DualLoopNFStopFreq;
			}
		}


		/// <summary>
		/// Used to setup the offset loop.
		/// </summary>
		public double OffsetFreq
		{
			get
			{
				return (double) m_OffsetFreq;
			}
		}


		/// <summary>
		/// Used to setup the offset loop vco.
		/// </summary>
		public double OffsetLoopVCOFreq
		{
			get
			{
				// Below 4.5 GHz the VCO runs at half the offset, and at or above it at a quarter.
				return ( (double)m_OffsetFreq < OffsetFreqBreakPoint )
						? (double)m_OffsetFreq / 2.0	// YTO
						: (double)m_OffsetFreq / 4.0;	// SYTO
			}
		}


		/// <summary>
		/// Used to setup the offset loop divider
		/// </summary>
		public int CombHarmonic
		{
			get
			{
				return m_CombHarmonic;
			}
		}


		/// <summary>
		/// Used to setup lo spur control
		/// </summary>
		public LOSpurCtrl SpurData
		{
			get
			{
				return m_SpurData;
			}
		}


		/// <summary>
		/// Used to adjust the nominal cardinal and harmonic adjustments.
		/// </summary>
		public bool MLIFeffectivelyCardinal
		{
			get
			{
				return m_MLIFeffectivelyCardinal;
			}
		}


		/// <summary>
		/// </summary>
		/// <returns>Dual Loop RefFreq Break point</returns>
		public static double DualLoopRefFreqBreakPoint
		{
			get
			{
				return ( CombFreq * 0.25 );
			}
		}


		/// <summary>
		/// </summary>
		/// <returns>Single loop reference frequency</returns>
		public static double SingleLoopRefFreq
		{
			get
			{
				return ReferenceInputFreq / RefDivide.SingleLoopDivide;
			}
		}
		#endregion


		#region ProtectedMethods
		// ************************************
		/// <summary>
		/// Override to calculate the Nf increment and reference frequency divider and set either one.
		/// </summary>
		protected override void CalcNFIncrement( double StartFracNFreq, double StopFracNFreq, double sweepTime )
		{
			//
			// FracNFreq = (Integer.Frac * RefFreq ) = NF value in hertz
			// HiResNFIncrement = NF rate in hertz per second per hertz( or hertz^2/sec )
			// HiResNFIncrement = ( FracNFreq(STOP) - FracNFreq(START) ) / ( SweepTime * RefFreq )
			//
			// ( SweepTime * RefFreq ) = number of steps
			// Nominal bit count (absolute value) of HiResNFIncrement = ReferenceInputFreq * ReferenceInputFreq digits
			//
			// Round to nearest count unless that is zero

			try
			{
				// Units are Hz/s per Hz of reference. Example: 1 MHz over 1 ms at 50 MHz gives
				// 1e6/(1e-3*5e7)/5e7 = 4e-4.
				m_HiResNFIncrement = ( (decimal)StopFracNFreq - (decimal)StartFracNFreq ) / ( (decimal)sweepTime * (decimal)this.RefFreq ) / (decimal)this.RefFreq;
				// Single-loop sweeps are linear, so the compensation and its error are cleared
				// here.
				m_HiResNFCompensation = 0;
				m_CompensationError = 0;
				m_AbsActualNFIncrement = QuantizeNFIncrement( m_HiResNFIncrement );
			}
			catch ( Exception ex )
			{
				throw new Exception( "YTOSynthLODataAcqSegment::CalcNFIncrement()", ex );
			} // try/catch
		}


		/// <summary>
		/// Will calculate the actual sweep time time program with the NF sweep parameters of the segment.
		/// </summary>
		protected override void CalcActualSweepTime()
		{
			// note that this routine makes a lot of use of variables created in the Apply() method
			double nfDif = this.Stop.FracNFreq - this.Start.FracNFreq;
			if ( LOSweepMode.Swept == m_SweepMode )
			{
				// The sweep time has to be an integer multiple of the reference clock period
				if ( Synthesizer.DualLoop( this.LOMode ) )
				{
					m_ActualSweepTime = m_SweepTime;
				}
				else
				{
					// full hammer or light hammer
					if ( m_AbsActualNFIncrement > decimal.Zero )
					{
						// calculate actual sweep time
						m_ActualSweepTime = (double)( (decimal)Math.Abs( nfDif ) / ( m_AbsActualNFIncrement * (decimal)this.RefFreq * (decimal)this.RefFreq ) );
					}
					else
					{
						// could't calculate a valid timing
						m_ActualSweepTime = 0.0;
					}
				}
			}
			else if ( LOSweepMode.Stepped == m_SweepMode )
			{
				// first see what the delta_N precision might be
				NFflt64 nf = new NFflt64(this.NFStep);
				// Uses the step value as the 48-bit field actually holds it, so rounding shows up
				// in the actual time.
				double actualPartNFStep = nf.getBits() / NFflt64.TwoRaisedTo48;
				m_ActualSweepTime = Math.Abs( this.SweepTime * nfDif / ( actualPartNFStep * this.StepCount * this.RefFreq ) );
            }
			else if ( 0 != ( LOSweepMode.Tune & m_SweepMode ) )
			{
				// a tune is as long as you want it to be
				m_ActualSweepTime = m_SweepTime;
			}
			else if ( 0 != ( LOSweepMode.ZeroSpan & m_SweepMode ) )
			{
				// zero spans are as long as the summed Tune-Time and Sweep-Time (DataAcqSweepTime)
				m_ActualSweepTime = m_DataAcqSweepTime;
			}
			else
			{
				// shouldn't get here
				throw new Exception( "YTOSynthLODataAcqSegment::CalcActualSweepTime(): Unsupported SegmentType" );
			}
		}


		/// <summary>
		/// YTO NF Increments are not available on demand - Throws a exception *YES* protected
		/// </summary>
		protected override void ClearNFIncrements()
		{
			// Throws on every call; this segment never supports the operation.
			throw new Exception( "YTOSynthLODataAcqSegment::ClearNFIncrements(): Logic error" );
		}


		/// <summary>
		/// Sets up a shortened gate length, either tuning to long gate point, or setting up a zero span at the  long gate point.
		/// </summary>
		protected override void SetupShortGate( double nfStep )
		{
			m_NFStep = 0;
			// Keeps the stepped value so it can be restored, while this segment runs as a short
			// zero-span hold.
			m_GateBackupNFStep = nfStep;

			ApplyDelayCompensation = false;
			m_Start.Freq = m_DataAcqStart.Freq;
			m_SweepRate = m_ApplyMaxSweepRate / 2.0;
			m_Stop.Freq = m_Start.Freq +  ( m_SweepRate * m_SweepTime );

			CalcNFIncrement( m_Start.FracNFreq, m_Stop.FracNFreq, m_SweepTime );
		}


		/// <summary>
		/// Overriden to return the Increment Resolution limit.
		/// </summary>
		protected override double IncrementResolutionLimit
		{
			get
			{
				// A limit of zero means any nonzero step passes the resolution test in
				// CalcStepParameters.
				return 0;
			}
		}
		#endregion

		#region NestedTypes
		private enum ConstValues : int
		{
			/// <summary>
			/// 2^24-1, the largest count CalcStepParameters will try.
			/// </summary>
			MaxStepRateCount = 16777215,
			MinRetracePatchBkts = 100,
		}

		/// <summary>
		/// Valid reference divider selections for the YTO.
		/// </summary>
		public static class RefDivide
		{
			public const int SingleLoopDivide = 2;
			public const int DualLoopDividePrimary = 3;
			public const int DualLoopDivideSecondary = 6;
		}
		#endregion
	}
}
