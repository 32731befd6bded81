using System;
using System.Text;

namespace HADS
{
    /// <summary>
    /// This class represents all possible segments of all
    /// possible sweeps
    /// </summary>
    /// <years>2008</years>
    public class PreselectorSegment
    {
        /// <summary>
        /// Plain value holder with no validation beyond the clamps in SweepRate,
        /// DehysteresisPulsePeriod and DelayAfterSweepBeforeDataAcq. Every field starts at zero or
        /// false except m_UseBfcIfDesired, which starts true, so a new segment opts into the BFC by
        /// default.
        /// </summary>
        private double m_StartFreq = 0;
        private double m_StopFreq = 0;
        private double m_StepFreq = 0;
        private bool m_SteppedSegment = false;
        private double m_DataAcqStartFreq = 0;
        private double m_DataAcqStopFreq = 0;
        private double m_DataAcqSweepTime = 0;
        private bool m_PreselectorActive = false;
        private int m_Band = 0;
        private bool m_BackupUpToStart = false;
        private double m_DehysteresisPulsePeriod = 0;
        private double m_DelayAfterSweepBeforeDataAcq = 0;
        private uint m_StartFreqRegister = 0;
        private uint m_StopFreqRegister = 0;
        private uint m_StepFreqRegister =0;
        private uint m_SweepRateRegister = 0;
        private uint m_DelayAfterINT_SWPRegister = 0;
        private uint m_DehysteresisPulsePeriodRegister = 0;
        private bool m_UseBfcIfDesired = true;
        /// <summary>
        /// Gate delay and ScanUp settings are not reset in the constructor. They keep the zero
        /// defaults from the field initializers, and any later reset has to set them explicitly.
        /// </summary>
        private double m_GateDiscardedBucketsDelay = 0;
        private uint m_ScanUpSettlingTimeRegister = 0;
        private double m_ScanUpSweepRateNormal = 0;
        private int m_delayCompStepAdjustScan = 0;
        private int m_additionalStepAdjust = 0;
        /// <summary>
        /// default constructor
        /// </summary>
        public PreselectorSegment() : base()
        {
            // This repeats the field initializers. The step frequency and the backup flag are not
            // listed here, but they still start at zero and false from their declarations.
            m_GateDiscardedBucketsDelay = 0;
            m_StartFreq = 0;
            m_StopFreq = 0;
            m_SteppedSegment = false;
            m_DataAcqStartFreq = 0;
            m_DataAcqStopFreq = 0;
            m_DataAcqSweepTime = 0;
            m_PreselectorActive = false;
            m_Band = 0;
            m_DehysteresisPulsePeriod = 0;
            m_DelayAfterSweepBeforeDataAcq = 0;
            m_StartFreqRegister = 0;
            m_StopFreqRegister = 0;
            m_StepFreqRegister = 0;
            m_SweepRateRegister = 0;
            m_DelayAfterINT_SWPRegister = 0;
            m_DehysteresisPulsePeriodRegister = 0;
            m_delayCompStepAdjustScan = 0;
            m_additionalStepAdjust = 0;
            // Only this flag defaults to true. If a segment should not use the BFC, the caller has
            // to clear it after construction.
            m_UseBfcIfDesired = true;
        }
        /// <summary>
        /// Settable property of our start frequency
        /// </summary>
        public virtual double StartFreq
        {
            get
            {
                return m_StartFreq;
            }
            set
            {
                m_StartFreq = value;
            }
        }

        /// <summary>
        /// Settable property of our stop frequency
        /// </summary>
        public virtual double StopFreq
        {
            get
            {
                return m_StopFreq;
            }
            set
            {
                m_StopFreq = value;
            }
        }

        /// <summary>
        /// Settable property indicating if this is a stepped segment
        /// or a continues sweep segment
        /// </summary>
        public virtual bool SteppedSegment
        {
            get
            {
                return m_SteppedSegment;
            }
            set
            {
                m_SteppedSegment = value;
            }
        }
       
        /// <summary>
        /// Settable property returning the step frequency.
        /// Not applicable to a continuous sweep
        /// </summary>
        public virtual double StepFreq
        {
            get
            {
                return m_StepFreq;
            }
            set
            {
                m_StepFreq = value;
            }
        }

        /// <summary>
        /// Settable property of our frequency at which data will
        /// be acquired - data acquisition start frequency
        /// </summary>
        public virtual double DataAcqStartFreq
        {
            get
            {
                return m_DataAcqStartFreq;
            }
            set
            {
                m_DataAcqStartFreq = value;
            }
        }
        /// <summary>
        /// Settable property of our frequency at which data acquisition
        /// will stop - data acquisition stop frequency
        /// </summary>
        public virtual double DataAcqStopFreq
        {
            get
            {
                return m_DataAcqStopFreq;
            }
            set
            {
                m_DataAcqStopFreq = value;
            }
        }

        /// <summary>
        /// Settable property of our data acquisition sweep time
        /// for thsi segment only
        /// </summary>
        public virtual double DataAcqSweepTime
        {
            get
            {
                return m_DataAcqSweepTime;
            }
            set
            {
                m_DataAcqSweepTime = value;
            }
        }
        /// <summary>
        /// Settable property indicating if the preselector should be active
        /// (On) in this segment. Typeically turned on only at the end of the
        /// sweep
        /// </summary>
        public virtual bool PreselectorActive
        {
            get
            {             
                return m_PreselectorActive;
            }
            set
            {
                m_PreselectorActive = value;
            }
        }

        /// <summary>
        /// Settable property for BAND
        /// </summary>
        public virtual int Band
        {
            get
            {                
                return m_Band;
            }
            set
            {
                m_Band = value;
            }
        }

        /// <summary>
        /// Settable property for backing up to the start before
        /// starting the sweep. No backup is performed
        /// if we backed up in the previous segment
        /// </summary>
        public virtual bool BackedUpToStart
        {
            get
            {                
                return m_BackupUpToStart;
            }
            set
            {
                m_BackupUpToStart = value;
            }
        }

        /// <summary>
        /// Read only property. Calculates and returns the visible
        /// portion of this segment for the purpose
        /// of finding data acquisition sweep rate
        /// </summary>
        public virtual double SweepRate
        {
            get
            {
                // defaults to 125GHz/s - best case rate based upon
                // worst case scenario of zero length ADC window = 1 clk
                double ramp_rate = 125E9;
                // The rate is derived only when both terms are nonzero. A zero span would
                // otherwise give a rate of zero, and a zero sweep time would divide by zero.
                // Either case keeps the 125e9 default instead. A negative span, where the stop is
                // below the start, gives a negative rate, which the floor below lifts to 239.81.
                if(DataAcqSweepTime!=0 && Span!=0)
                {
                    // calculate a sweep rate based on the span and sweep time
                    ramp_rate = Span/DataAcqSweepTime;
                }
                // set to minimum allowed ramp rate for bfc
                if(ramp_rate<239.81)
                {
                    // we are dealing with miniscule ramp rates,
                    // set to the minimum
                    ramp_rate = 239.81;
                }
                // set to maximum allowed ramp rate for bfc
                if(ramp_rate>1.02997E12)
                {
                    // Clamping keeps the rate inside the BFC range of 239.81 to 1.02997e12. For
                    // example, a 10e9 span over 1e-3 s gives 1e13, which is capped here. A 100
                    // span over 1 s gives 100, which is raised to 239.81.
                    ramp_rate =1.02997E12;
                }
                // This value is always finite and positive, so PreSweepTime and SweepRateFactor
                // can divide by it or scale it without checking for zero.
                return ramp_rate;
            }
        }

        /// <summary>
        /// Read only property. Calculates and returns the sweep rate factor based on sweep rate.
        /// Represents the factor that is used to determine further sweep rate margin. 
        /// Inferring how many ADC clks help add more margin to the ramp rate, primiarly away from
        /// the BFC limits. 600 ADC clks= 1 extra step or additional margin for ramp rates
        /// near or outside the BFC limits        
        /// </summary>
        public virtual double SweepRateFactor
        {
            get
            {
                // The result comes from the clamped SweepRate, so it lies roughly between 4e-10
                // and 1.717. For example, 40e9 gives 40e9 / 1e9 / 600 = 0.0667.
                return (this.SweepRate / 1E9 / 600);//600 is used to convert while if this is too larger you get a large overshoot by the BFC for the ramp rate used
            }
        }

        /// <summary>
        /// read-only property. Calculates the span for this
        /// segment. This is the visible span
        /// </summary>
        public virtual double Span
        {
            get
            {
                // This uses the data acquisition range, not StartFreq and StopFreq. It is negative
                // if the stop is below the start. A zero value makes SweepRate fall back to its
                // default.
                return (m_DataAcqStopFreq - m_DataAcqStartFreq);
            }
        }
        /// <summary>
        /// read-only property. Calculates the presweep time
        /// </summary>
        public virtual double PreSweepTime{
            get {
                // This is the time to ramp from the hardware start up to the data acquisition
                // start at the clamped rate. For example, (1.0e9 - 0.9e9) / 1e9 = 0.1 s. If
                // DataAcqStartFreq is below StartFreq the result is negative. It is recomputed on
                // every read, so it follows later changes to the frequencies or the sweep time.
                return ((this.DataAcqStartFreq - this.StartFreq)) / this.SweepRate;
            }
        }
        /// <summary>
        /// Settable property representing the dehysteresis pulse period value
        /// that needs to be programmed in the FPGA. +/-10pS
        /// </summary>
        public virtual double DehysteresisPulsePeriod
        {
            get
            {                
                return m_DehysteresisPulsePeriod;
            }
            set
            {
                // saturate the maximum value
                if (value > 0.10486)
                    value = 0.10486;

                // saturate to zero
                if (value < 0)
                {
                    value = 0;
                }
                m_DehysteresisPulsePeriod = value;
            }
        }

        /// <summary>
        /// Settable property to specify an additional time delay between the
        /// (modelled) end of preselector (dehyst) pulse and the beginning
        /// of the ADC window.
        /// The intention of this property is to postpone the ADC window with
        /// respect to the (modelled) preselector (dehyst) pulse.
        /// </summary>
        public virtual double GateDiscardedBucketsDelay
        {
            get
            {
                return m_GateDiscardedBucketsDelay;
            }
            set
            {
                // This setter has no clamping, so a negative or very large delay is stored as
                // given.
                m_GateDiscardedBucketsDelay = value;
            }
        }
        /// <summary>
        /// Settable property representing the additional (non INT_SWP) delay after
        /// a sweep's INT_SWP pulse has ended but before the six
        /// bucket delay (start bucket storage) to allow the signal
        /// to 'settle' after a sweep.  Between 10ns/step to nominally 1.4us/step (or 8.3uS/step)
        /// </summary>
        public virtual double DelayAfterSweepBeforeDataAcq
        {
            get
            {                
                return m_DelayAfterSweepBeforeDataAcq;
            }
            set
            {
                // saturate to zero
                if (value < 0)
                {
                    value = 0;
                }
                // saturate to the maximum delay
                if (value > 1.68)
                {
                    value = 1.68;
                }

                m_DelayAfterSweepBeforeDataAcq = value;
            }
        }

        /// <summary>
        /// Settable property indicating start freq register value
        /// </summary>
        public virtual uint StartFreqRegister
        {
            get
            {                
                return m_StartFreqRegister;
            }
            set
            {
                m_StartFreqRegister = value;
            }
        }

        /// <summary>
        /// Settable property indicating the stop freq register value
        /// </summary>
        public virtual uint StopFreqRegister
        {
            get
            {                
                return m_StopFreqRegister;
            }
            set
            {
                m_StopFreqRegister = value;
            }
        }

        /// <summary>
        /// Settable property indicating the step frq register value
        /// </summary>
        public virtual uint StepFreqRegister
        {
            get
            {                
                return m_StepFreqRegister;
            }
            set
            {
                m_StepFreqRegister = value;
            }
        }
        /// <summary>
        /// Settable property for the sPeed register
        /// </summary>
        public virtual uint SweepRateRegister
        {
            get
            {                
                return m_SweepRateRegister;
            }
            set
            {
                m_SweepRateRegister = value;
            }
        }
        /// <summary>
        /// Settable property representing the delay after int_swp pulse register value
        /// </summary>
        public virtual uint DelayAfterINT_SWPRegister
        {
            get
            {                
                return m_DelayAfterINT_SWPRegister;
            }
            set
            {
                m_DelayAfterINT_SWPRegister = value;
            }
        }
        /// <summary>
        /// Settable property representing the width register value of the dehysteresis pulse
        /// </summary>
        public virtual uint DehysteresisPulsePeriodRegister
        {
            get
            {                
                return m_DehysteresisPulsePeriodRegister;
            }
            set
            {
                m_DehysteresisPulsePeriodRegister = value;
            }
        }

        /// <summary>
        /// Settable property representing the delay after int_swp pulse register value during scan continuous mode
        /// </summary>
        public virtual uint ScanUpSettlingTimeRegister
        {
            get
            {
                return m_ScanUpSettlingTimeRegister;
            }
            set
            {
                m_ScanUpSettlingTimeRegister = value;
            }
        }
        /// <summary>
        /// Settable property representing the normal sweep rate during scan continuous mode
        /// </summary>
        public virtual double ScanUpSweepRateNormal
        {
            get
            {                
               return m_ScanUpSweepRateNormal ;
            }
            set
            {
                m_ScanUpSweepRateNormal = value;
            }
        }
        /// <summary>
        /// This property store the value delay is done for some reason in the scan over case
        /// </summary>
        public virtual int DelayCompStepAdjustScan
        {
            get
            {
                return m_delayCompStepAdjustScan;
            }
            set
            {
                m_delayCompStepAdjustScan = value;
            }
        }
        
        /// <summary>
        /// This property is used to adjust or correct the 
        /// delay assoicated with the SweepRate. 
        /// Step would be (1/SweepRate = t), SweepRate = 40e9/sec , 1/40e9 = 25e-11 = 25 pS. 
        /// An overall tuning factor driven by BFC. Incompatible with counts accross whole state,
        /// different sweeprates will result in different overshoot.
        /// </summary>
        public virtual int AdditionalStepAdjust
        {
            get
            {
                return m_additionalStepAdjust;
            }
            set
            {
                m_additionalStepAdjust = value;
            }
        }

        /// <summary>
        /// gets/sets whether or not to use the BFC if desired
        /// </summary>
        public virtual bool UseBfcIfDesired
        {
            get
            {
                return m_UseBfcIfDesired;
            }
            set
            {
                m_UseBfcIfDesired = value;
            }
        }
        /// <summary>
        /// display members of the PreselectorSegment class
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();           

            // The output is for diagnostics only and includes the derived Span, SweepRate and
            // PreSweepTime. It leaves out the register values except DelayAfterINT_SWPRegister and
            // ScanUpSettlingTimeRegister, along with the step and backup settings. Numbers use the
            // current culture's formatting.
            builder.AppendFormat(" Band {0} \r\n", this.Band.ToString());
            builder.AppendFormat(" DataAcqStartFreq {0} \r\n", this.DataAcqStartFreq.ToString());
            builder.AppendFormat(" DataAcqStopFreq {0} \r\n", this.DataAcqStopFreq.ToString());
            builder.AppendFormat(" DataAcqSweepTime {0} \r\n", this.DataAcqSweepTime.ToString());
            builder.AppendFormat(" DehysteresisPulsePeriod {0} \r\n", this.DehysteresisPulsePeriod.ToString());
            builder.AppendFormat(" DelayAfterINT_SWPRegister {0} \r\n", this.DelayAfterINT_SWPRegister.ToString());
            builder.AppendFormat(" GateDiscardedBucketsDelay {0} \r\n", this.GateDiscardedBucketsDelay.ToString());
            builder.AppendFormat(" PreselectorActive {0} \r\n", this.PreselectorActive.ToString());
            // Reading PreSweepTime here evaluates SweepRate, so the printed rate is the clamped
            // rate that was actually used.
            builder.AppendFormat(" PreSweepTime {0} \r\n", this.PreSweepTime.ToString());
            builder.AppendFormat(" ScanUpSettlingTimeRegister {0} \r\n", this.ScanUpSettlingTimeRegister.ToString());
            builder.AppendFormat(" Span {0} \r\n", this.Span.ToString());
            builder.AppendFormat(" StartFreq {0} \r\n", this.StartFreq.ToString());
            builder.AppendFormat(" StopFreq {0} \r\n", this.StopFreq.ToString());
            builder.AppendFormat(" SweepRate {0} \r\n", this.SweepRate.ToString());
            builder.AppendFormat(" UseBfcIfDesired {0} \r\n", this.UseBfcIfDesired.ToString());

            return builder.ToString();
        }
    }

}
