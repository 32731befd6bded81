/*
 * Holds the settings of one tracking generator sweep segment and turns them into clock counts and
 * ALC DAC values. One Apply overload copies sweep time, start and stop frequency and bucket count
 * from a data acquisition segment, then re-derives the amplitude endpoints along the old
 * frequency-amplitude line. Another recomputes the spans and sweep flags and picks a frequency
 * band. When either of these runs its calculation, it sets the clock total and lets
 * GetInternalTGClockNumber fit a clock count. The calibration Apply divides the ALC start-to-stop
 * difference by that count, so it must run after one of them. SweepPoint and DelayClock are small
 * value holders kept beside it.
 */
using System;
using System.Collections;

namespace HADS
{
    public class InternalTGSegment
    {
        #region Fields
        protected bool m_InternalTGRFOn;     //NEW
        protected bool m_InternalTGState;     //NEW

        protected double m_InternalTGFrequencyStart;       //NEW
        protected double m_InternalTGFrequencyStop;        //NEW
        protected double m_InternalTGFrequencySpan;        //NEW
        protected bool m_InternalTGFrequencySweepState;     //NEW

        protected double m_InternalTGAmplitudeStart;       //NEW
        protected double m_InternalTGAmplitudeStop;        //NEW
        protected double m_InternalTGAmplitudeSpan;        //NEW
        protected bool m_InternalTGAmplitudeSweepState;     //NEW

        /// <summary>
        /// Multiplied by m_InternalTGClock to give m_InternalTGClockTotal; Apply(LODataAcqSegment)
        /// overwrites it from the segment when a frequency sweep is active.
        /// </summary>
        protected double m_InternalTGSweepTime;    //CHG

        protected double m_ManualTrackDelayTime;   //NEW

        protected double m_InternalTGFrequencyOffset;      //NEW

        protected int m_InternalTGAttenuator;      //NEW

        protected int m_InternalTGALCStart;        //NEW
        protected int m_InternalTGALCStop;         //NEW
        /// <summary>
        /// Per-clock ALC increment multiplied by 4096, stored as a magnitude with bit 24 set when
        /// the stop value is above the start value.
        /// </summary>
        protected int m_InternalTGALCStep;         //NEW

        /// <summary>
        /// Number of clock steps the sweep is split into, as returned by GetInternalTGClockNumber;
        /// it is zero when the clock total is zero, and it is the divisor of the ALC step.
        /// </summary>
        protected int m_InternalTGClockNumber;     //CHG 

        /// <summary>
        /// Clocks per step and the starting divisor for GetInternalTGClockNumber, which halves or
        /// doubles it in place, so the adjusted value carries into the next call.
        /// </summary>
        protected int m_InternalTGClockStep;//NEW

        /// <summary>
        /// Multiplier that turns the sweep time into m_InternalTGClockTotal.
        /// </summary>
        protected int m_InternalTGClock;//NEW

        /// <summary>
        /// Copied from the LO segment's NBuckets during a frequency sweep Apply.
        /// </summary>
        protected int m_InternalTGBuckets;

        protected int m_InternalTGSegmentCounter;//NEW

        protected bool m_InternalTGLastSegment;    //NEW




        /// <summary>
        /// Sweep time times clock, truncated to an unsigned integer; zero makes the clock number
        /// zero.
        /// </summary>
        protected UInt64 m_InternalTGClockTotal;        //NEW
        protected UInt64 m_InternalTGSegmentClockTotal;  //NEW


        // Bandaid to get the frequency band exported outside the SWP_SEQ manager.
        protected TrackingGeneratorEnums.FrequencyBandEnum m_InternalTGFrequencyBand;
        protected TrackingGeneratorEnums.AttenuatorBandEnum m_InternalTGAttenuatorBand;


        /// <summary>
        /// Read as InflectionPoint arrays by the calibration Apply; upper and lower lists must have
        /// equal length and match index by index in frequency and attenuator value.
        /// </summary>
        protected ArrayList m_UpperLimitCalData;      //NEW
        protected ArrayList m_LowerLimitCalData;      //NEW
        protected ArrayList m_ConfigPoints;
        #endregion

        #region Constructors and Initialization Methods
        /// <summary>
        /// Sets every value to zero, false or an invalid band, except clock step 200 and clock
        /// 50000000, and gives each list an empty ArrayList.
        /// </summary>
        public InternalTGSegment()
        {
            m_InternalTGRFOn = false;
            m_InternalTGState = false;
            m_InternalTGFrequencyStart = 0;
            m_InternalTGFrequencyStop = 0;
            m_InternalTGFrequencySpan = 0;
            m_InternalTGFrequencySweepState = false;
            m_InternalTGAmplitudeStart = 0;
            m_InternalTGAmplitudeStop = 0;
            m_InternalTGAmplitudeSpan = 0;
            m_InternalTGAmplitudeSweepState = false;
            m_InternalTGSweepTime = 0;
            m_ManualTrackDelayTime = 0;
            m_InternalTGFrequencyOffset = 0;
            m_InternalTGLastSegment = false;

            m_InternalTGAttenuator = 0;
            m_InternalTGALCStart = 0;
            m_InternalTGALCStop = 0;
            m_InternalTGALCStep = 0;
            m_InternalTGClockNumber = 0;
            m_InternalTGClockStep = 200;
            m_InternalTGClock = 50000000;
            m_InternalTGClockTotal = 0;
            m_InternalTGSegmentClockTotal = 0;//CHG
            
            m_InternalTGSegmentCounter = 0;//CHG
            m_InternalTGBuckets = 0;


            m_InternalTGFrequencyBand = TrackingGeneratorEnums.FrequencyBandEnum.InvalidBand;
            m_InternalTGAttenuatorBand = TrackingGeneratorEnums.AttenuatorBandEnum.InvalidBand;

            // The fields are still null when construction reaches here, so each check creates a
            // new list.
            if (m_UpperLimitCalData == null)
            {
                m_UpperLimitCalData = new ArrayList();
            }

            if (m_LowerLimitCalData == null)
            {
                m_LowerLimitCalData = new ArrayList();
            }

            if (m_ConfigPoints == null)
            {
                m_ConfigPoints = new ArrayList();
            }



        }
        #endregion

        #region Properties

        public bool InternalTGRFOn
        {
            get { return m_InternalTGRFOn; }
            set { m_InternalTGRFOn = value; }
        }

        public bool InternalTGState
        {
            get { return m_InternalTGState; }
            set { m_InternalTGState = value; }
        }

        public double InternalTGFrequencyStart
        {
            get { return m_InternalTGFrequencyStart; }
            set { m_InternalTGFrequencyStart = value; }
        }

        public double InternalTGFrequencyStop
        {
            get { return m_InternalTGFrequencyStop; }
            set { m_InternalTGFrequencyStop = value; }
        }

        public double InternalTGFrequencySpan
        {
            get { return m_InternalTGFrequencySpan; }
            set { m_InternalTGFrequencySpan = value; }
        }

        public bool InternalTGFrequencySweepState
        {
            get { return m_InternalTGFrequencySweepState; }
            set { m_InternalTGFrequencySweepState = value; }
        }

        public double InternalTGAmplitudeStart
        {
            get { return m_InternalTGAmplitudeStart; }
            set { m_InternalTGAmplitudeStart = value; }
        }

        public double InternalTGAmplitudeStop
        {
            get { return m_InternalTGAmplitudeStop; }
            set { m_InternalTGAmplitudeStop = value; }
        }

        public double InternalTGAmplitudeSpan
        {
            get { return m_InternalTGAmplitudeSpan; }
            set { m_InternalTGAmplitudeSpan = value; }
        }

        public bool InternalTGAmplitudeSweepState
        {
            get { return m_InternalTGAmplitudeSweepState; }
            set { m_InternalTGAmplitudeSweepState = value; }
        }

        public double InternalTGSweepTime
        {
            get { return m_InternalTGSweepTime; }
            set { m_InternalTGSweepTime = value; }
        }

        public double ManualTrackDelayTime
        {
            get { return m_ManualTrackDelayTime; }
            set { m_ManualTrackDelayTime = value; }
        }

        public double InternalTGFrequencyOffset
        {
            get { return m_InternalTGFrequencyOffset; }
            set { m_InternalTGFrequencyOffset = value; }
        }

        public bool InternalTGLastSegment
        {
            get { return m_InternalTGLastSegment; }
            set { m_InternalTGLastSegment = value; }
        }

        public int InternalTGAttenuator
        {
            get { return m_InternalTGAttenuator; }
            set { m_InternalTGAttenuator = value; }
        }

        public int InternalTGALCStart
        {
            get { return m_InternalTGALCStart; }
            set { m_InternalTGALCStart = value; }
        }

        public int InternalTGALCStop
        {
            get { return m_InternalTGALCStop; }
            set { m_InternalTGALCStop = value; }
        }

        public int InternalTGALCStep
        {
            get { return m_InternalTGALCStep; }
            set { m_InternalTGALCStep = value; }
        }

        /// <summary>
        /// Both frequency Apply overloads overwrite this, and the calibration Apply divides by it,
        /// so a value set here lasts only until the next of those calls.
        /// </summary>
        public int InternalTGClockNumber
        {
            get { return m_InternalTGClockNumber; }
            set { m_InternalTGClockNumber = value; }
        }

        /// <summary>
        /// Must stay positive for GetInternalTGClockNumber, which divides the clock total by it
        /// whenever that total is above zero.
        /// </summary>
        public int InternalTGClockStep
        {
            get { return m_InternalTGClockStep; }
            set { m_InternalTGClockStep = value; }
        }

        public int InternalTGClock
        {
            get { return m_InternalTGClock; }
            set { m_InternalTGClock = value; }
        }


        public int InternalTGBuckets
        {
            get { return m_InternalTGBuckets; }
            set { m_InternalTGBuckets = value; }
        }



        public int InternalTGSegmentCounter
        {
            get { return m_InternalTGSegmentCounter; }
            set { m_InternalTGSegmentCounter = value; }
        }

        public UInt64 InternalTGClockTotal
        {
            get { return m_InternalTGClockTotal; }
            set { m_InternalTGClockTotal = value; }
        }

        public UInt64 InternalTGSegmentClockTotal
        {
            get { return m_InternalTGSegmentClockTotal; }
            set { m_InternalTGSegmentClockTotal = value; }
        }

        public TrackingGeneratorEnums.FrequencyBandEnum InternalTGFrequencyBand
        {
            get { return m_InternalTGFrequencyBand; }
            set { m_InternalTGFrequencyBand = value; }
        }

        public TrackingGeneratorEnums.AttenuatorBandEnum InternalTGAttenuatorBand
        {
            get { return m_InternalTGAttenuatorBand; }
            set { m_InternalTGAttenuatorBand = value; }
        }


        /// <summary>
        /// Replacing this list changes what the calibration Apply reads;
        /// ArrayList.ToArray(typeof(InflectionPoint)) throws if any element has another type.
        /// </summary>
        public ArrayList UpperLimitCalData
        {
            get { return m_UpperLimitCalData; }
            set { m_UpperLimitCalData = value; }
        }

        public ArrayList LowerLimitCalData
        {
            get { return m_LowerLimitCalData; }
            set { m_LowerLimitCalData = value; }
        }

        public ArrayList ConfigPoints
        {
            get { return m_ConfigPoints; }
            set { m_ConfigPoints = value; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Casts integers to the attenuator band enum from the mean amplitude. Example: start -10
        /// and stop -20 give (int)(-30) / 2 = -15, absolute 15, then 15 / 5 = 3. The sum is
        /// truncated toward zero before the integer halving. For instance, -12.7 and -13.9 sum to
        /// -26.6, become -26, then -13, 13, and finally 2.
        /// </summary>
        public void GetAttenuatorBand()
        {
            int m_TemporyAttenuatorBand_TEST = (Math.Abs((int)(m_InternalTGAmplitudeStart + m_InternalTGAmplitudeStop) / 2)) / 5;
            m_InternalTGAttenuatorBand = (TrackingGeneratorEnums.AttenuatorBandEnum)m_TemporyAttenuatorBand_TEST;
        }

        /// <summary>
        /// Returns total clocks divided by the clock step, adjusting the step by powers of two
        /// until the result is between 1 and 4000. The adjusted step is kept in
        /// m_InternalTGClockStep. A zero clock total returns 0 and leaves the step untouched.
        /// </summary>
        public int GetInternalTGClockNumber()
        {
            int m_TemporyInternalTGClockNumber = 0;
            if (m_InternalTGClockTotal > 0)
            {
                m_TemporyInternalTGClockNumber = (int)(m_InternalTGClockTotal / (UInt64)m_InternalTGClockStep);
                // With a positive step, halving stops by the time the step is 1, because the
                // quotient then equals the total, which is at least 1. Example: total 150 and step
                // 200 give 0, then step 100 gives 1.
                while (m_TemporyInternalTGClockNumber < 1)
                {
                    m_InternalTGClockStep = m_InternalTGClockStep / 2;
                    m_TemporyInternalTGClockNumber = (int)(m_InternalTGClockTotal / (UInt64)m_InternalTGClockStep);
                }
                // Each doubling roughly halves a quotient above 4000, so the result cannot fall
                // below 2000. Example: total 5,000,000 and step 200 give 25000, then 12500, then
                // 6250, and finally 3125 with a step of 1600.
                while (m_TemporyInternalTGClockNumber > 4000)
                {
                    m_InternalTGClockStep = m_InternalTGClockStep * 2;
                    m_TemporyInternalTGClockNumber = (int)(m_InternalTGClockTotal / (UInt64)m_InternalTGClockStep);
                }
            }
            else
            {
                m_TemporyInternalTGClockNumber = 0;
            }

            return m_TemporyInternalTGClockNumber;
        }

        /// <summary>
        /// Retargets the segment to the LO segment's TG start, stop and sweep time. It does this
        /// only when both the TG state and the frequency sweep state are on; otherwise nothing
        /// changes.
        /// </summary>
        public void Apply(LODataAcqSegment loSegment)
        {
            if (m_InternalTGState)
            {
                if (m_InternalTGFrequencySweepState)
                {
                    //Set frequency depending value
                    double m_TemporyStartUpFrequency = m_InternalTGFrequencyStart;
                    // The old endpoints are saved before the fields are overwritten, because the
                    // amplitude rescale needs the previous frequency-amplitude line.
                    double m_TemporyStopUpFrequency = m_InternalTGFrequencyStop;
                    double m_TemporyStartAmplitude = m_InternalTGAmplitudeStart;
                    double m_TemporyStopAmplitude = m_InternalTGAmplitudeStop;
                    m_InternalTGSweepTime = loSegment.TGSweepTime; //Set Sweep Time
                    m_InternalTGFrequencyStart = loSegment.TGStart;
                    m_InternalTGFrequencyStop = loSegment.TGStop;
                    m_InternalTGBuckets = loSegment.NBuckets;

                    m_InternalTGFrequencySpan = m_InternalTGFrequencyStop - m_InternalTGFrequencyStart;
                    // Linear interpolation along the old line: A0 + (A1 - A0)(Fnew - F0)/(F1 -
                    // F0). Example: an old sweep of 100 to 200 at -10 to -20 with a new start of
                    // 150 gives -15. The old start and stop frequencies are expected to differ.
                    m_InternalTGAmplitudeStart = m_TemporyStartAmplitude - (m_TemporyStopAmplitude - m_TemporyStartAmplitude) * (m_TemporyStartUpFrequency - m_InternalTGFrequencyStart) / (m_TemporyStopUpFrequency - m_TemporyStartUpFrequency);
                    m_InternalTGAmplitudeStop = m_TemporyStartAmplitude - (m_TemporyStopAmplitude - m_TemporyStartAmplitude) * (m_TemporyStartUpFrequency - m_InternalTGFrequencyStop) / (m_TemporyStopUpFrequency - m_TemporyStartUpFrequency);
                    // The amplitude span is kept as an absolute value, while the frequency span
                    // stays signed.
                    m_InternalTGAmplitudeSpan = Math.Abs(m_InternalTGAmplitudeStop - m_InternalTGAmplitudeStart);

                    // The product is truncated to whole clocks. Example: 0.01 × 50,000,000 =
                    // 500,000, which GetInternalTGClockNumber with step 200 turns into 2500.
                    m_InternalTGClockTotal = (UInt64)(m_InternalTGSweepTime * m_InternalTGClock);
                    m_InternalTGClockNumber = GetInternalTGClockNumber();
                }
            }
        }

        /// <summary>
        /// Rederives the spans, sweep flags, clock total and clock count from the stored start,
        /// stop and sweep time. It then maps the band route to a tracking generator frequency band.
        /// </summary>
        public void Apply(MixFreqBandRouteSelectEnum bandRoute)
        {
            m_InternalTGFrequencySpan = m_InternalTGFrequencyStop - m_InternalTGFrequencyStart;

            // The sweep flags are only ever set true here; a zero span leaves any earlier true
            // value in place.
            if (m_InternalTGFrequencySpan != 0)
            {
                m_InternalTGFrequencySweepState = true;
            }

            m_InternalTGAmplitudeSpan = Math.Abs(m_InternalTGAmplitudeStop - m_InternalTGAmplitudeStart);

            if (m_InternalTGAmplitudeSpan != 0)
            {
                m_InternalTGAmplitudeSweepState = true;
            }


            m_InternalTGClockTotal = (UInt64)(m_InternalTGSweepTime * m_InternalTGClock);
            m_InternalTGClockNumber = GetInternalTGClockNumber();

            // Routes not listed leave m_InternalTGFrequencyBand at its previous value, which is
            // InvalidBand after construction.
            switch (bandRoute)
            {
                case MixFreqBandRouteSelectEnum.RFBand0:
                    m_InternalTGFrequencyBand = TrackingGeneratorEnums.FrequencyBandEnum.RFBand0;
                    break;
                case MixFreqBandRouteSelectEnum.UWBand1:
                    m_InternalTGFrequencyBand = TrackingGeneratorEnums.FrequencyBandEnum.UWBand1;
                    break;
                case MixFreqBandRouteSelectEnum.UWBand2:
                    m_InternalTGFrequencyBand = TrackingGeneratorEnums.FrequencyBandEnum.UWBand2;
                    break;
                case MixFreqBandRouteSelectEnum.UWBand3:
                    m_InternalTGFrequencyBand = TrackingGeneratorEnums.FrequencyBandEnum.UWBand3;
                    break;
                case MixFreqBandRouteSelectEnum.UWBand4:
                    m_InternalTGFrequencyBand = TrackingGeneratorEnums.FrequencyBandEnum.UWBand4;
                    break;
                case MixFreqBandRouteSelectEnum.UWBand5:
                    m_InternalTGFrequencyBand = TrackingGeneratorEnums.FrequencyBandEnum.UWBand4;
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// Converts the stored start and stop amplitudes into ALC DAC values using the paired upper
        /// and lower calibration curves. It can optionally subtract a temperature correction, then
        /// derives the signed per-clock ALC step from m_InternalTGClockNumber.
        /// </summary>
        public void Apply(bool TGTemperatureGainSwitch, ArrayList TemperatureCoefficient)
        {
            // ToArray with a type copies into a typed array and throws if any element is not an
            // InflectionPoint.
            InflectionPoint[] uplimitcaldata = (InflectionPoint[])m_UpperLimitCalData.ToArray(typeof(InflectionPoint));
            InflectionPoint[] lowerlimitcaldata = (InflectionPoint[])m_LowerLimitCalData.ToArray(typeof(InflectionPoint));

            // Two empty lists pass this check and skip the loop, leaving every field unchanged.
            if (uplimitcaldata.Length == lowerlimitcaldata.Length)
            {
                //Initial some flags
                bool attenuatorflag = false;
                bool gainflag = false;
                bool alcstopflag = false;
                bool alcstartflag = false;
                int sizeoftempcaldata = uplimitcaldata.Length;
                int templimitupper, templimitlower;
                double tempfrequencydelta, tempspan;

                // Walks the points in order; the start and stop are each matched either exactly at
                // point i or strictly between points i and i+1.
                for (int i = 0; i < sizeoftempcaldata; i++)
                {
                    // The upper and lower curves must share frequency and attenuator value at each
                    // index; any mismatch throws after earlier indices may already have updated
                    // the fields.
                    if (uplimitcaldata[i].Frequency == lowerlimitcaldata[i].Frequency &&
                            uplimitcaldata[i].AttenuatorValue == lowerlimitcaldata[i].AttenuatorValue)
                    {
                        // The attenuator is taken from the first matching point only and is not
                        // changed by later points.
                        if (attenuatorflag == false)
                        {
                            attenuatorflag = true;
                            m_InternalTGAttenuator = (int)uplimitcaldata[i].AttenuatorValue;
                        }


                        //Set Start Device ALC value base on frequency data
                        if (m_InternalTGFrequencyStart == uplimitcaldata[i].Frequency)
                        {
                            //No need to interpolation
                            templimitupper = (int)uplimitcaldata[i].DACValue;
                            templimitlower = (int)lowerlimitcaldata[i].DACValue;
                            // Interpolates between the two DAC limits by amplitude, using the
                            // amplitudes at point i. Example: upper DAC 3000 at amplitude 0 and
                            // lower DAC 1000 at -20, with a start amplitude of -5, give 3000 -
                            // 2000 × 0.25 = 2500.
                            m_InternalTGALCStart = (int)(templimitupper + (templimitlower - templimitupper) * (m_InternalTGAmplitudeStart - uplimitcaldata[i].Amplitude) / (lowerlimitcaldata[i].Amplitude - uplimitcaldata[i].Amplitude));
                            gainflag = true;
                        }
                        else if ((i + 1 < sizeoftempcaldata) && (m_InternalTGFrequencyStart > uplimitcaldata[i].Frequency) && (m_InternalTGFrequencyStart < uplimitcaldata[i + 1].Frequency))
                        {
                            //Interpolation on uplimit
                            tempspan = uplimitcaldata[i + 1].Frequency - uplimitcaldata[i].Frequency;
                            tempfrequencydelta = m_InternalTGFrequencyStart - uplimitcaldata[i].Frequency;
                            int templimituppertemp = (int)(uplimitcaldata[i + 1].DACValue - uplimitcaldata[i].DACValue);
                            // Interpolates the DAC value linearly in frequency and truncates it to
                            // an integer. Example: DAC 2000 at 100 and 2400 at 200, with a start
                            // of 125, gives 2000 + 25 × 400 / 100 = 2100.
                            templimitupper = (int)(uplimitcaldata[i].DACValue + ((tempfrequencydelta * templimituppertemp) / tempspan));

                            //Interpolation on downlimit
                            tempspan = lowerlimitcaldata[i + 1].Frequency - lowerlimitcaldata[i].Frequency;
                            tempfrequencydelta = m_InternalTGFrequencyStart - lowerlimitcaldata[i].Frequency;
                            int templimitlowertemp = (int)(lowerlimitcaldata[i + 1].DACValue - lowerlimitcaldata[i].DACValue);
                            templimitlower = (int)(lowerlimitcaldata[i].DACValue + ((tempfrequencydelta * templimitlowertemp) / tempspan));

                            //Calculate real start ALC value
                            m_InternalTGALCStart = (int)(templimitupper + (templimitlower - templimitupper) * (m_InternalTGAmplitudeStart - uplimitcaldata[i].Amplitude) / (lowerlimitcaldata[i].Amplitude - uplimitcaldata[i].Amplitude));
                            // gainflag marks that the start ALC value has been found.
                            gainflag = true;
                        }

                        //Set Stop Device ALC value base on frequency data
                        if (m_InternalTGFrequencyStop == uplimitcaldata[i].Frequency)
                        {
                            //No need to interpolation
                            templimitupper = (int)uplimitcaldata[i].DACValue;
                            templimitlower = (int)lowerlimitcaldata[i].DACValue;
                            m_InternalTGALCStop = (int)(templimitupper + (templimitlower - templimitupper) * (m_InternalTGAmplitudeStop - uplimitcaldata[i].Amplitude) / (lowerlimitcaldata[i].Amplitude - uplimitcaldata[i].Amplitude));
                            alcstopflag = true;
                        }
                        else if ((i + 1 < sizeoftempcaldata) && (m_InternalTGFrequencyStop > uplimitcaldata[i].Frequency) && (m_InternalTGFrequencyStop < uplimitcaldata[i + 1].Frequency))
                        {
                            //Interpolation on uplimit
                            tempspan = uplimitcaldata[i + 1].Frequency - uplimitcaldata[i].Frequency;
                            tempfrequencydelta = m_InternalTGFrequencyStop - uplimitcaldata[i].Frequency;
                            int templimituppertemp = (int)(uplimitcaldata[i + 1].DACValue - uplimitcaldata[i].DACValue);
                            // The stop value uses the same frequency and amplitude interpolation
                            // as the start, with the stop frequency and amplitude and its own
                            // flag.
                            templimitupper = (int)(uplimitcaldata[i].DACValue + ((tempfrequencydelta * templimituppertemp) / tempspan));

                            //Interpolation on downlimit
                            tempspan = lowerlimitcaldata[i + 1].Frequency - lowerlimitcaldata[i].Frequency;
                            tempfrequencydelta = m_InternalTGFrequencyStop - lowerlimitcaldata[i].Frequency;
                            int templimitlowertemp = (int)(lowerlimitcaldata[i + 1].DACValue - lowerlimitcaldata[i].DACValue);
                            templimitlower = (int)(lowerlimitcaldata[i].DACValue + ((tempfrequencydelta * templimitlowertemp) / tempspan));

                            //Calculate stop device ALC value
                            m_InternalTGALCStop = (int)(templimitupper + (templimitlower - templimitupper) * (m_InternalTGAmplitudeStop - uplimitcaldata[i].Amplitude) / (lowerlimitcaldata[i].Amplitude - uplimitcaldata[i].Amplitude));
                            alcstopflag = true;
                        }

                        //Calculate ALC Step Value
                        if ((alcstartflag == false) && (alcstopflag) && (gainflag))
                        {
                            //Add all possiable temperature gain to calibration data here
                            if (TGTemperatureGainSwitch) //TG_TMPGAIN_ON=ON,TG_TMPGAIN_OFF=OFF
                            {
                                // The temperature table is read as FrequencyPoint entries with a
                                // frequency and a DAC delta. A table with fewer than two entries
                                // leaves both ALC values unchanged.
                                FrequencyPoint[] tempCalibrationData = (FrequencyPoint[])TemperatureCoefficient.ToArray(typeof(FrequencyPoint));

                                for (int k = 0; k < tempCalibrationData.Length - 1; k++)
                                {
                                    // A start at or below the first table frequency takes the
                                    // first delta unchanged.
                                    if ((m_InternalTGFrequencyStart <= tempCalibrationData[k].Frequency)
                                        && (k == 0))//Start frequency is lower than the minimum frequency point
                                    {
                                        m_InternalTGALCStart -= (int)tempCalibrationData[k].DeltaDACValue;
                                    }

                                    // The interval is open at the bottom and closed at the top, so
                                    // a start exactly on f[k+1] is corrected in interval k, not
                                    // k+1.
                                    if ((m_InternalTGFrequencyStart > tempCalibrationData[k].Frequency)
                                       && (m_InternalTGFrequencyStart <= tempCalibrationData[k + 1].Frequency))//Start frequency located within one frequency segment
                                    {
                                        m_InternalTGALCStart -= (int)(tempCalibrationData[k].DeltaDACValue + (tempCalibrationData[k + 1].DeltaDACValue - tempCalibrationData[k].DeltaDACValue)
                                            * ((m_InternalTGFrequencyStart - tempCalibrationData[k].Frequency) / (tempCalibrationData[k + 1].Frequency - tempCalibrationData[k].Frequency)));
                                    }

                                    // For the stop, the interval is closed at the bottom and open
                                    // at the top, the mirror of the start test.
                                    if ((m_InternalTGFrequencyStop >= tempCalibrationData[k].Frequency)
                                       && (m_InternalTGFrequencyStop < tempCalibrationData[k + 1].Frequency))//Stop frequency located within one frequency segment
                                    {
                                        m_InternalTGALCStop -= (int)(tempCalibrationData[k].DeltaDACValue + (tempCalibrationData[k + 1].DeltaDACValue - tempCalibrationData[k].DeltaDACValue)
                                            * ((m_InternalTGFrequencyStop - tempCalibrationData[k].Frequency) / (tempCalibrationData[k + 1].Frequency - tempCalibrationData[k].Frequency)));
                                    }

                                    // Only on the last interval does a stop at or beyond the final
                                    // table frequency take the final delta unchanged.
                                    if ((m_InternalTGFrequencyStop >= tempCalibrationData[k + 1].Frequency)
                                        && (k == tempCalibrationData.Length - 2))//Stop frequency is higher than the maximum frequency point
                                    {

                                        m_InternalTGALCStop -= (int)tempCalibrationData[k + 1].DeltaDACValue;
                                    }
                                }
                            }//end if TGTemperatureGainSwitch

                            // The flag makes this block, including the temperature subtraction,
                            // run once per call at the first index where both start and stop were
                            // found. Without it, later iterations would subtract the correction
                            // again.
                            alcstartflag = true;

                            if (m_InternalTGClockNumber != 0)
                            {
                                // The difference is multiplied by 4096 before the integer
                                // division. Example: stop 2500 minus start 2100 is 400, so
                                // 1,638,400 / 2500 = 655.
                                m_InternalTGALCStep = ((m_InternalTGALCStop - m_InternalTGALCStart) << 12) / m_InternalTGClockNumber;
                            }
                            else
                            {
                                m_InternalTGALCStep = 0;
                            }

                            // Zero or negative steps are stored as their magnitude with bit 24
                            // clear. Example: -655 becomes 655.
                            if (m_InternalTGALCStep <= 0)
                            {
                                m_InternalTGALCStep = Math.Abs(m_InternalTGALCStep);
                            }
                            else
                            {
                                // Positive steps get bit 24 set. Example: 655 becomes 16,777,871.
                                m_InternalTGALCStep = m_InternalTGALCStep | (1 << 24);
                            }

                        }
                    }
                    else
                    {
                        throw new Exception("InternalTGSegment::Apply(): Different frequency point or attenuator band");
                    }


                }
            }
            else
            {
                // Thrown before any field is changed.
                throw new Exception("InternalTGSegment::Apply():Calibration data length is different between up limited and down limited.");
            }

        }
        #endregion

    }//End of class InternalTGSegment



    /// <summary>
    /// Plain frequency and amplitude pair, with no range checks on either value.
    /// </summary>
    public class SweepPoint
    {
        private double m_Frequency;
        private double m_Amplitude;

        #region Constructors and Initialization
        public SweepPoint(double frequency, double amplitude)
        {
            m_Frequency = frequency;
            m_Amplitude = amplitude;
        }
        #endregion

        #region Properties

        public double Frequency
        {
            get { return m_Frequency; }
            set { m_Frequency = value; }
        }

        public double Amplitude
        {
            get { return m_Amplitude; }
            set { m_Amplitude = value; }
        }
        #endregion
    }

    /// <summary>
    /// Three delay clock counts, each starting at 100, settable to any integer.
    /// </summary>
    public class DelayClock
    {
        private int m_DelayClockForZeroSpan;
        private int m_DelayClockForUpon50MHz;
        private int m_DelayClockForBelow50MHz;

        public DelayClock()
        {
            m_DelayClockForZeroSpan = 100;
            m_DelayClockForUpon50MHz = 100;
            m_DelayClockForBelow50MHz = 100;
        }

        public int DelayClockForZeroSpan
        {
            get { return m_DelayClockForZeroSpan; }
            set { m_DelayClockForZeroSpan = value; }
        }

        public int DelayClockForUpon50MHz
        {
            get { return m_DelayClockForUpon50MHz; }
            set { m_DelayClockForUpon50MHz = value; }
        }

        public int DelayClockForBelow50MHz
        {
            get { return m_DelayClockForBelow50MHz; }
            set { m_DelayClockForBelow50MHz = value; }
        }

    }
}
