using Agilent.Physics;
using Agilent.Physics.Tracing;
using Agilent.Physics.Logging;
using Agilent.Physics.Timing;
using System;

namespace HADS
{
    /// <summary>
    /// Various error types that may occur while interfacing with the Aif255AdcPowerDetector.
    /// </summary>
    public class Aif255AdcPowerDetectorException : Exception
    {
        public Aif255AdcPowerDetectorException(string message)
            : base(message)
        {

        }
    }    
    
    /// <summary>
    /// The Aif255DataReceiver module (in the APC255 ADC Data Receiver Module) is used by
    /// the instrument FW in Receiver Test Mode to get back the current values of captured
    /// power signals.  Control is provided by taking one of three modes of operation:
    /// </summary>
    public class Aif255AdcPowerDetector : LogicalMeasHW
	{
        private const byte SizeOffset = 3;

        #region Latches
        public Latch ml_RmsMeanSize = null;
        public Latch ml_RmsMeanResult = null;
        public Latch ml_RmsMeanControlMode = null;
        public Latch ml_RmsMeanControlSelectSlice = null;
        #endregion

        #region Variables
        private DelayTimer timer = new DelayTimer();
        private byte m_sampleSizeExponent;
	    #endregion

        #region Properties
        public byte SampleSizeExponentMinimum
        {
            get;
            set;
        }

        public byte SampleSizeExponentMaximum
        {
            get;
            set;
        }

        public double DelayExponent
        {
            get;
            set;
        }

        /// <summary>
        /// The latch stores the exponent minus 3, so a latch value of 7 reads back as 10.
        /// </summary>
        public byte SampleSizeExponent
        {
            get
            {
                byte sampleSizeExponent = 0;
                if (!ml_RmsMeanSize.Get(ref sampleSizeExponent))
                {
                    throw new Aif255AdcPowerDetectorException(string.Format("Error reading latch {0}.", ml_RmsMeanSize.Name));
                }
                // The byte addition wraps if the latch ever holds 253 or more.
                sampleSizeExponent += 3;
                return sampleSizeExponent;
            }
            set
            {
                // On the range error the message shows the value the caller requested, because the
                // subtraction happens only on the valid path.
                if (value >= SampleSizeExponentMinimum && value <= SampleSizeExponentMaximum)
                {
                    m_sampleSizeExponent = value;
                    // A minimum below 3 would let this wrap the byte.
                    value -= 3;
                    if (!ml_RmsMeanSize.Set(value))
                    {
                        throw new Aif255AdcPowerDetectorException(string.Format("Error writing latch {0}.", ml_RmsMeanSize.Name));
                    }
                }
                else
                {
                    throw new Aif255AdcPowerDetectorException(string.Format("Value of {0} is out of range for latch {1}.  Valid range is from {2} to {3}.",
                        value, ml_RmsMeanSize.Name, SampleSizeExponentMinimum, SampleSizeExponentMaximum));
                }
            }
        }

        public double Result
        {
            get
            {
                Int32 result = 0;
                // Blocks until the delay set by the last mode or slice change has passed.
                while (!timer.DelayDone())
                {
                    SystemTimer.Tarry(timer.TimeLeft());
                }
                if (!ml_RmsMeanResult.Get(ref result))
                {
                    throw new Aif255AdcPowerDetectorException(string.Format("Error reading latch {0}.", ml_RmsMeanResult.Name));
                }

                // Sign-extends an 18-bit two's-complement value. For example, 0x3FFF0 becomes -16,
                // which is -1.0 after scaling.
                result = (result ^ 131072) - 131072;
                // Hardware does 2^4 decimal place fixed point
                return  ((float)result / 16);
            }
        }

        public Aif255AdcPowerDetectorMode Mode
        {
            get
            {
                Int32 modeAsLatchValue = 0;
                if (!ml_RmsMeanControlMode.Get(ref modeAsLatchValue))
                {
                    throw new Aif255AdcPowerDetectorException(string.Format("Error reading latch {0}.", ml_RmsMeanControlMode.Name));
                }
                return (Aif255AdcPowerDetectorMode)modeAsLatchValue;
            }
            set
            {
                // Reading the current mode first avoids a rewrite and skips restarting the delay
                // when nothing changes.
                if (Mode != value)
                {
                    byte valueAsLatchValue = (byte)value;
                    if (!ml_RmsMeanControlMode.Set(valueAsLatchValue))
                    {
                        throw new Aif255AdcPowerDetectorException(string.Format("Error writing latch {0}.", ml_RmsMeanControlMode.Name));
                    }
                    // The delay grows with the sample count. For example, exponent 20 with
                    // DelayExponent 18 gives 2^2 = 4, in whatever units DelayTimer uses.
                    timer.SetDelay(Math.Pow(2.0, m_sampleSizeExponent - DelayExponent));
                }
            }
        }

        public Aif255AdcPowerDetectorSliceSelect SliceSelect
        {
            get
            {
                Int32 sliceSelectAsLatchValue = 0;
                if (!ml_RmsMeanControlSelectSlice.Get(ref sliceSelectAsLatchValue))
                {
                    throw new Aif255AdcPowerDetectorException(string.Format("Error reading latch {0}.", ml_RmsMeanControlMode.Name));
                }
                return (Aif255AdcPowerDetectorSliceSelect)sliceSelectAsLatchValue;
            }
            set
            {
                if (SliceSelect != value)
                {
                    byte valueAsLatchValue = (byte)value;
                    if (!ml_RmsMeanControlSelectSlice.Set(valueAsLatchValue))
                    {
                        throw new Aif255AdcPowerDetectorException(string.Format("Error writing latch {0}.", ml_RmsMeanControlMode.Name));
                    }
                    // Remove 32.0 (1/2) calcs for Meanf Variance + 0.84 for second frame delay
                    timer.SetDelay(Math.Pow(2.0, m_sampleSizeExponent - 31.16));
                }
            }
        }


        #endregion

        public override void Bind(HardwareManager hardwareManager)
        {
            ml_RmsMeanSize.Bind(hardwareManager);
            ml_RmsMeanResult.Bind(hardwareManager);
            ml_RmsMeanControlMode.Bind(hardwareManager);
            ml_RmsMeanControlSelectSlice.Bind(hardwareManager);
        }

        public override void Init()
        {
            // Both exponent limits must be configured before Init, otherwise the default 0 fails
            // the range check or underflows the stored value.
            SampleSizeExponent = SampleSizeExponentMinimum;
        }
        /// <summary>
        /// Read the RMS voltage for the detector using the current sample size exponent.
        /// Selects all slices, and finds the result of RMS voltage calculation by 
        /// putting the detector into RMS mode and returning the result.
        /// </summary>
        /// <returns>The RMS voltage of the ADC data stream in volts.</returns>
        public double ReadRmsVoltage()
        {
            return ReadRmsVoltage(Aif255AdcPowerDetectorSliceSelect.AllSlices);
        }

        /// <summary>
        /// Read the RMS voltage for the detector using the current sample size exponent.
        /// Selects the requested slice, and finds the result of RMS voltage calculation
        /// by putting the detector into RMS mode and returning the result.
        /// </summary>
        /// <param name="slice">The unit of ADC data to average.</param>
        /// <returns>The RMS voltage of the specified unit of ADC data in volts.</returns>
        public double ReadRmsVoltage(Aif255AdcPowerDetectorSliceSelect slice)
        {
            // The slice is set before the mode. Either change restarts the settle timer, and
            // Result then waits on it.
            SliceSelect = slice;
            Mode = Aif255AdcPowerDetectorMode.Rms;
            return Result;
        }

        /// <summary>
        /// Read the Mean voltage for the detector using the current sample size exponent.
        /// Selects all slices, and finds the result of Mean voltage calculation by 
        /// putting the detector into Mean mode and returning the result.
        /// </summary>
        /// <returns>The Mean voltage of the ADC data stream in volts.</returns>
        public double ReadMeanVoltage()
        {
            return ReadMeanVoltage(Aif255AdcPowerDetectorSliceSelect.AllSlices);
        }

        /// <summary>
        /// Read the Mean voltage for the detector using the current sample size exponent.
        /// Selects the requested slice, and finds the result of Mean voltage calculation
        /// by putting the detector into Mean mode and returning the result.
        /// </summary>
        /// <param name="slice">The unit of ADC data to average.</param>
        /// <returns>The Mean voltage of the specified unit of ADC data in volts.</returns>
        public double ReadMeanVoltage(Aif255AdcPowerDetectorSliceSelect slice)
        {
            SliceSelect = slice;
            Mode = Aif255AdcPowerDetectorMode.Mean;
            return Result;
        }

        /// <summary>
        /// Read the AC RMS voltage for the detector using the current sample size exponent.
        /// Selects all slices, and finds the result of AC RMS voltage calculation by 
        /// putting the detector into Mean and then RMS mode and returning the result.
        /// </summary>
        /// <returns>The AC RMS voltage of the ADC data stream in volts.</returns>
        public double ReadAcRmsVoltage(byte sizeExponent)
        {
            return ReadAcRmsVoltage(Aif255AdcPowerDetectorSliceSelect.AllSlices, sizeExponent);
        }

		/*!-----------------------------------------------------------------------------
		 * ReadAcRmsVoltage
		 * This function reads the RMS and Mean from the ADC waveform then subtracts the DC
		 * so the true AC voltage is returned.
		 * RMS should always be greater than AC power, hence the bottom half of the ADC
		 * is clamped.  Top half we only test for top clipped.
		 * BEWARE!	RMS return value is sensitive to the waveform and will return different
		 *			results if you read power off every other packet, vs. every packet.
		 *------------------------------------------------------------------------------*/
		/// <summary>
		/// Read the AC RMS voltage for the detector using the current sample size exponent.
		/// Selects the requested slice, and finds the result of AC RMS voltage calculation
		/// by putting the detector into Mean and then RMS mode and returning the result.
		/// </summary>
		/// <param name="slice">The unit of ADC data to calculate.</param>
		/// <returns>The AC RMS voltage of the specified unit of ADC data in volts.</returns>
		public double ReadAcRmsVoltage(Aif255AdcPowerDetectorSliceSelect slice, byte sizeExponent)
        {
            // Sets the exponent before both reads, so later reads keep using this exponent.
            SampleSizeExponent = sizeExponent;
            double rmsResult = ReadRmsVoltage(slice);
            double meanResult = ReadMeanVoltage(slice);

            // Compensate for DC offset in the ADC measurement
            if (rmsResult != 0 && Math.Abs(rmsResult) >= Math.Abs(meanResult))
            {
                // A zero RMS reading skips this block, so the method returns 0.
                double ratio = meanResult / rmsResult;
                rmsResult *= Math.Sqrt(1d - (ratio * ratio));
            }

            return rmsResult;
        }


    }
}
