/*
 * Holds the software image-protection settings for a sweep and turns them into segment-level
 * decisions. The constructor captures the image mode, suppression info, bypass flag and timing,
 * then derives how many buckets fit in one update interval. LimitBuckets, GetDecimationFactor and
 * EvaluateSweep read that state, and GetDecimationFactor also stores the bucket span that LOShift
 * returns later. A policy must be assigned before segments are tested or split.
 * SoftwarePreselectedSegment looks up the band for a segment, and
 * BuildSoftwarePreselectionSegments expands a segment into one clone per alternate state while
 * turning the caller's segment into the accumulation pass.
 */
using Agilent.Physics.NativeWrapper;
using Agilent.SAPhysics;
using Keysight.Physics;
using Keysight.SAPhysics.SweptBuckets;
using System;
using System.Collections.Generic;

namespace HADS.SigAcq
{
    public class SoftwarePreselectionConfig
    {
        #region Inner Classes

        /// <summary>
        /// Defines all the possible mixer states.
        /// </summary>
        public enum PreselectorMixerState
        {
            Normal = 0,
            MixAlternate = 1,
            Mix322_5 = 2,
            Mix9922_5 = 3
        }
        #endregion
        #region Private Data
        /// <summary>
        /// Upper bound on buckets. It caps requested counts in enhanced mode and also caps the
        /// decimation factor multiplied by the sweep's bucket count.
        /// </summary>
        private const int MaxBuckets = 10000000;
        private const int MinBucketsFS2 = 1000;
        /// <summary>
        /// Floor that LimitBuckets applies to each trace's share of an update interval.
        /// </summary>
        private int MinBuckets = 2000;
        private Keysight.Physics.ImageShiftFrequency m_ImageShiftType;
        private bool m_ImageShift;
        private ImageProtectMode m_ImageMode;
        /// <summary>
        /// Buckets that fit in one update interval, computed as floor(update rate / bucket time).
        /// Zero disables the minimum enforced in LimitBuckets.
        /// </summary>
        private int m_BucketsPerUpdate;
        private double m_TotalSweepTime;
        private int m_TotalNumberOfBuckets = 0;
        private double m_UpdateRate;
        private bool m_PreselectorBypass;
        /// <summary>
        /// Set only by GetDecimationFactor and zero until that runs; LOShift returns it for
        /// image-shift segments.
        /// </summary>
        private double m_BucketSpan;
        private IList<SoftwareImageSuppressionInfo> m_SoftwareImageSuppressionInfo;
        private SoftwarePreselectionPolicy m_Policy;
        private SweepSegmentInfo m_ActiveSegment;
        /// <summary>
        /// Preselection states seen by BuildSoftwarePreselectionSegments, each listed once, in
        /// first-seen order.
        /// </summary>
        private List<SoftwarePreselectionPolicy.SoftwarePreselectionStateEnum> m_ActiveBackgroundTraces;
        private bool m_SweepEvaluationRequired;
        #endregion
        #region Public Properties

        public bool BypassHwPreselector
        {
            get { return m_PreselectorBypass; }
            set
            {
                m_PreselectorBypass = value;
            }
        }
        public SoftwarePreselectionPolicy Policy
        {
            set
            {
                m_Policy = value;
            }
        }
        public List<SoftwarePreselectionPolicy.SoftwarePreselectionStateEnum> ActiveBackgroundTraces
        {
            get
            {
                return (m_ActiveBackgroundTraces);
            }
        }
        /// <summary>
        /// Without a policy, a fixed default is returned instead of the policy's factor.
        /// </summary>
        public double SigmaFactor
        {
            get
            {
                if (m_Policy != null)
                {
                    return (m_Policy.SigmaFactor);
                }
                else
                {
                    return (3.0 * Math.Sqrt(2.0));
                }
            }
        }
        /// <summary>
        /// True for ShiftAndMix and Higher, the same modes DoingImageShifting accepts. Every other
        /// mode, including unknown values, reads as false.
        /// </summary>
        public bool MixedLoMode
        {
            get
            {
                bool mixedLoMode = false;

                switch (m_ImageMode)
                {
                    case ImageProtectMode.None:
                    case ImageProtectMode.Shift:
                    case ImageProtectMode.ShiftAndMore:
                    default:                                // Normal mode, if we ever get another representation, just in case.
                        break;

                    case ImageProtectMode.ShiftAndMix:
                    case ImageProtectMode.Higher:
                        mixedLoMode = true;
                        break;
                }
                return (mixedLoMode);
            }
        }
        public Keysight.Physics.ImageShiftFrequency ImageShiftType
        {
            get
            {
                return (m_ImageShiftType);
            }
            set
            {
                m_ImageShiftType = value;
            }
        }
        /// <summary>
        /// Resolved in priority order. The image-shift flag forces MixAlternate; otherwise an
        /// explicit shift type maps to its mixer state; otherwise, in the shifting modes with an
        /// active segment, the segment's preselection state decides; anything else is Normal. For
        /// example, with the flag clear, type None, mode Higher and an Alternate3225Segment active,
        /// the result is Mix322_5.
        /// </summary>
        public PreselectorMixerState ImageShift
        {
            get
            {
                if (m_ImageShift)
                {
                    return PreselectorMixerState.MixAlternate;
                }
                else if (m_ImageShiftType != Keysight.Physics.ImageShiftFrequency.None)
                {
                    switch (m_ImageShiftType)
                    {
                        case Keysight.Physics.ImageShiftFrequency.None:
                        default:
                            return PreselectorMixerState.Normal;

                        case Keysight.Physics.ImageShiftFrequency.Lower:
                            return PreselectorMixerState.MixAlternate;

                        case Keysight.Physics.ImageShiftFrequency.LowerHigher:
                            return PreselectorMixerState.Mix322_5;

                        case Keysight.Physics.ImageShiftFrequency.Higher:
                            return PreselectorMixerState.Mix9922_5;
                    }
                }
                else if (DoingImageShifting() && m_ActiveSegment != null)
                {
                    switch (m_ActiveSegment.SoftwarePreselectionState)
                    {
                        case SoftwarePreselectionType.none:
                        case SoftwarePreselectionType.AccumulationSegment:
                        case SoftwarePreselectionType.AlternateImageShiftSegment:
                        default:
                            return PreselectorMixerState.Normal;

                        case SoftwarePreselectionType.AlternateMixerSegment:
                            return PreselectorMixerState.MixAlternate;

                        case SoftwarePreselectionType.Alternate3225Segment:
                            return PreselectorMixerState.Mix322_5;

                        case SoftwarePreselectionType.Alternate99225Segment:
                            return PreselectorMixerState.Mix9922_5;
                    }
                }
                else
                {
                    return PreselectorMixerState.Normal;
                }
            }
        }
        /// <summary>
        /// Non-zero only while the active segment is an image-shift segment. It then returns the
        /// bucket span last computed by GetDecimationFactor, or zero if that has not run.
        /// </summary>
        public double LOShift
        {
            get
            {
                if (m_ActiveSegment != null)
                {
                    SoftwarePreselectionType sps;

                    sps = m_ActiveSegment.SoftwarePreselectionState;
                    if (sps == SoftwarePreselectionType.AlternateImageShiftSegment)
                    {
                        return (m_BucketSpan);
                    }
                    else
                    {
                        return (0.0);
                    }
                }
                else
                {
                    return (0.0);
                }
            }
        }
        public SweepSegmentInfo ActiveSegment
        {
            get
            {
                return (m_ActiveSegment);
            }
            set
            {
                m_ActiveSegment = value;
            }
        }
        /// <summary>
        /// Both setters recompute buckets per update from the current update rate. Unlike the
        /// constructor, they do not re-apply the update-rate lower bound.
        /// </summary>
        public double TotalSweepTime
        {
            get
            {
                return (m_TotalSweepTime);
            }
            set
            {
                m_TotalSweepTime = value;
                SetBucketsPerUpdate();
            }
        }
        public int TotalNumberOfBuckets
        {
            get
            {
                return (m_TotalNumberOfBuckets);
            }
            set
            {
                m_TotalNumberOfBuckets = value;
                SetBucketsPerUpdate();
            }
        }
        /// <summary>
        /// Higher and ShiftAndMore are the enhanced modes; they enable decimation and the
        /// MaxBuckets cap.
        /// </summary>
        public bool EnhancedMode
        {
            get
            {
                return ((m_ImageMode == ImageProtectMode.Higher) || (m_ImageMode == ImageProtectMode.ShiftAndMore));
            }
        }
        public bool SweepEvaluationRequired
        {
            get
            {
                return m_SweepEvaluationRequired;
            }
            set
            {
                m_SweepEvaluationRequired = value;
            }
        }
        #endregion
        #region Constructors
        /// <summary>
        /// The order at the end matters. The update rate is first raised to at least one bucket
        /// time, and only then is buckets per update derived from it. With a positive sweep time,
        /// non-zero buckets and a non-zero rate, this gives at least one bucket per update.
        /// </summary>
        public SoftwarePreselectionConfig(bool imageShiftIn, Keysight.Physics.ImageProtectMode imageModeIn,
                            IList<SoftwareImageSuppressionInfo> supressionInfoIn, bool preselectorBypass,
                            double totalSweepTime, int totalNumberofBuckets, double updateRate,
                            Keysight.Physics.ImageShiftFrequency imageShiftTypeIn)
        {
            if (PathModelOptions.Instance.IsOption("FS2"))
            {
                MinBuckets = MinBucketsFS2;
            }
            MinBuckets = 4;
            m_ImageShiftType = imageShiftTypeIn;
            m_ImageShift = imageShiftIn;
            m_ImageMode = imageModeIn;
            m_TotalSweepTime = totalSweepTime;
            m_TotalNumberOfBuckets = totalNumberofBuckets;
            m_UpdateRate = updateRate;
            m_PreselectorBypass = preselectorBypass;
            m_ActiveBackgroundTraces = new List<SoftwarePreselectionPolicy.SoftwarePreselectionStateEnum>();
            m_SweepEvaluationRequired = false;
            // Each suppression entry is stored as the result of its own Clone rather than as the
            // caller's object. A null list stays null, and GetDecimationFactor then treats it as
            // empty.
            if (supressionInfoIn != null)
            {
                m_SoftwareImageSuppressionInfo = new List<SoftwareImageSuppressionInfo>();
                foreach (SoftwareImageSuppressionInfo sii in supressionInfoIn)
                {
                    m_SoftwareImageSuppressionInfo.Add((SoftwareImageSuppressionInfo)sii.Clone());
                }
            }
            else
            {
                m_SoftwareImageSuppressionInfo = null;
            }
            LimitUpdateRate();
            SetBucketsPerUpdate();
        }
        /// <summary>
        /// Defaults describe an unconfigured sweep: bypass on, no image protection and zero
        /// buckets. Zero buckets keep buckets per update at zero, so LimitBuckets enforces no
        /// minimum.
        /// </summary>
        public SoftwarePreselectionConfig()
        {
            m_ImageShiftType = Keysight.Physics.ImageShiftFrequency.None;
            m_ImageShift = false;
            m_ImageMode = ImageProtectMode.None;
            m_PreselectorBypass = true;
            m_TotalSweepTime = 0.0;
            m_TotalNumberOfBuckets = 0;
            m_UpdateRate = 0.0;
            m_BucketsPerUpdate = 0;
            m_SoftwareImageSuppressionInfo = null;
            m_ActiveBackgroundTraces = new List<SoftwarePreselectionPolicy.SoftwarePreselectionStateEnum>();
            m_SweepEvaluationRequired = false;

        }
        #endregion
        #region Public Methods

        /// <summary>
        /// Rebuilds through the main constructor, so the suppression entries are cloned again and
        /// the update-rate limit and buckets per update are recomputed from the stored values. The
        /// object initializer then assigns the same active segment and policy, a new list holding
        /// the same background states, and the evaluation flag.
        /// </summary>
        public SoftwarePreselectionConfig Clone()
        {
            SoftwarePreselectionConfig softwarePreselectionConfig;

            softwarePreselectionConfig = new SoftwarePreselectionConfig(
                m_ImageShift,
                m_ImageMode,
                m_SoftwareImageSuppressionInfo,
                m_PreselectorBypass,
                m_TotalSweepTime,
                m_TotalNumberOfBuckets,
                m_UpdateRate,
                m_ImageShiftType)
            {
                ActiveSegment = this.ActiveSegment,
                m_Policy = this.m_Policy,
                m_ActiveBackgroundTraces = new List<SoftwarePreselectionPolicy.SoftwarePreselectionStateEnum>(m_ActiveBackgroundTraces),
                m_SweepEvaluationRequired = this.m_SweepEvaluationRequired
            };
            return (softwarePreselectionConfig);
        }

        /// <summary>
        /// Each check returns false on the first failure: no image protection and no LO shift, no
        /// policy, no band for the segment's route and bandwidth, a segment starting below or
        /// ending above the band limits, or a hardware preselector in the path that the band does
        /// not ignore.
        /// </summary>
        public bool SoftwarePreselectedSegment(SweepSegmentInfo segment)
        {
            if ((m_ImageMode == ImageProtectMode.None) && (LOShift == 0.0))
            {	// No image protection here...
                return (false);
            }

            if (m_Policy == null)
            {	// If there's no policy, assume none apply.
                return (false);
            }

            SoftwarePreselectionPolicy.SoftwarePreselectionBand band = 
			    m_Policy.FindBand(segment.MixFreqBandRoute, segment.SoftwarePreselectionBandwidth);
            if (band == null)
            {	// If we don't have info on the band, assume no image protection.
                return (false);
            }

            if (band.StartFrequency != 0.0)
            {	// Use 0.0 to not restrict this.
                if (segment.StartFreq < band.StartFrequency)
                {
                    return (false);
                }
            }

            if (band.StopFrequency != 0.0)
            {	// Use 0.0 to not restrict this.
                if (segment.StopFreq > band.StopFrequency)
                {
                    return (false);
                }
            }

            if ((!band.IgnorePreselector) && (!m_PreselectorBypass))
            {	// If the preselector is in the way, we don't need image protection.
                return (false);
            }
            return (true);
        }

        /// <summary>
        /// Walks the band's preselection list in order. The Normal state adds no segment but turns
        /// the passed segment itself into the accumulation pass; each other state adds a clone
        /// carrying the matching alternate type. Every produced segment is marked for a bucket
        /// retrace, and the last one in the returned list has that mark cleared. For example, a
        /// list of Normal, AlternateMix, IFShift returns two clones, AlternateMixerSegment then
        /// AlternateImageShiftSegment with retrace off, and leaves the input as an
        /// AccumulationSegment.
        /// </summary>
        public List<SweepSegmentInfo> BuildSoftwarePreselectionSegments(SweepSegmentInfo segment)
        {
            List<SweepSegmentInfo> returnList = new List<SweepSegmentInfo>();
            SoftwarePreselectionPolicy.SoftwarePreselectionBand band =
                m_Policy.FindBand(segment.MixFreqBandRoute, segment.SoftwarePreselectionBandwidth);
            foreach (SoftwarePreselectionPolicy.SoftwarePreselectionStateEnum state in band.PreselectionList)
            {
                // States are recorded across calls, so this list grows over a whole sweep rather
                // than per segment.
                if (!m_ActiveBackgroundTraces.Contains(state))
                {
                    m_ActiveBackgroundTraces.Add(state);
                }
                if (state == SoftwarePreselectionPolicy.SoftwarePreselectionStateEnum.Normal)
                {
                    segment.SoftwarePreselectionState = SoftwarePreselectionType.AccumulationSegment;
                    segment.SoftwarePreselectionAlgorithm = band.PreselectionAlgorithm;
                    segment.BucketRetraceSegment = true;
                }
                else
                {
                    // The clone is made from the input as it stands, after any earlier Normal
                    // entry has already altered it. The clone's state, algorithm and retrace flag
                    // are then overwritten.
                    SweepSegmentInfo newSegment = (SweepSegmentInfo)segment.Clone();
                    newSegment.BucketRetraceSegment = true;
                    newSegment.SoftwarePreselectionAlgorithm = band.PreselectionAlgorithm;
                    switch (state)
                    {
                        case SoftwarePreselectionPolicy.SoftwarePreselectionStateEnum.AlternateMix:
                            newSegment.SoftwarePreselectionState = SoftwarePreselectionType.AlternateMixerSegment;
                            break;
                        case SoftwarePreselectionPolicy.SoftwarePreselectionStateEnum.Mix322_5:
                            newSegment.SoftwarePreselectionState = SoftwarePreselectionType.Alternate3225Segment;
                            break;
                        case SoftwarePreselectionPolicy.SoftwarePreselectionStateEnum.IFShift:
                            newSegment.SoftwarePreselectionState = SoftwarePreselectionType.AlternateImageShiftSegment;
                            break;
                        case SoftwarePreselectionPolicy.SoftwarePreselectionStateEnum.Mix9922_5:
                            newSegment.SoftwarePreselectionState = SoftwarePreselectionType.Alternate99225Segment;
                            break;
                    }
                    returnList.Add(newSegment);
                }
            }
            // reset last segment to not do retrace sweep
            returnList[returnList.Count - 1].BucketRetraceSegment = false;
            return returnList;
        }

        /// <summary>
        /// Only software-preselected segments with a known update interval are capped. The buckets
        /// per update are split evenly across the band's preselection traces, raised to MinBuckets,
        /// and that share is returned only when the request exceeds twice the share. For example,
        /// 1000 buckets per update over two traces gives 500: a request of 1200 returns 500, while
        /// 900 passes through. Otherwise, enhanced mode still caps the request at MaxBuckets.
        /// </summary>
        public int LimitBuckets(SweepSegmentInfo segment, int requestedBuckets)
        {
            if (m_BucketsPerUpdate != 0 && SoftwarePreselectedSegment(segment)) // For non-preselected segments we don't enforce a minimum.
            {
                int numOfSwPsTraces = 2;

                numOfSwPsTraces = m_Policy.FindBand(segment.MixFreqBandRoute, segment.SoftwarePreselectionBandwidth).PreselectionList.Count;
                int currentBucketCount = m_BucketsPerUpdate / numOfSwPsTraces;

                if (currentBucketCount < MinBuckets)
                {
                    currentBucketCount = MinBuckets;
                }
                if ((currentBucketCount < requestedBuckets) && ((requestedBuckets - currentBucketCount) > currentBucketCount))
                {
                    return (currentBucketCount);
                }
            }

            if ((EnhancedMode) && (requestedBuckets > MaxBuckets))
            {
                requestedBuckets = MaxBuckets;
            }

            return (requestedBuckets);
        }
        /// <summary>
        /// Outside enhanced mode the factor is 1. In enhanced mode the suppression entries' trace
        /// types are OR-ed together, and each applicable rule can only lower the factor. IFShift or
        /// Mixer_9_222_5 forces the factor to 1, and the product with the bucket count is kept at
        /// or below MaxBuckets. For example, span 1e6, rbw 1e3 and 1000 buckets give 2*span/rbw =
        /// 2000, a ratio of 2. LowerShift gives 3 and LowerAndHigher gives 2, so the factor is 2
        /// and the stored bucket span is 500.
        /// </summary>
        public int GetDecimationFactor(double span, double rbw)
        {
            int decimationFactor = int.MaxValue;

            if (!EnhancedMode)
            {                           // Normal mode.
                decimationFactor = 1;   // This could just be more breaks in this block, but this states it directly.
            }
            else
            {
                // We need to combine all our possible settings...
                ImageProtectedTraceMode imageMode = ImageProtectedTraceMode.LowerShift;
                foreach (SoftwareImageSuppressionInfo item in m_SoftwareImageSuppressionInfo ?? new List<SoftwareImageSuppressionInfo>())
                {
                    imageMode = imageMode | item.ImageProtectedTraceType;
                }

                if (imageMode.HasFlag(ImageProtectedTraceMode.LowerShift))
                {
                    double x = 2 * span / rbw;
                    // Adding 1 before truncating rounds a fractional ratio up, and an exact
                    // integer gains one more: a ratio of 2.3 yields 3, and 2.0 also yields 3.
                    int lowerShiftDF = (int)Math.Truncate(1 + (x / this.m_TotalNumberOfBuckets));
                    if (lowerShiftDF < decimationFactor)
                    {
                        decimationFactor = lowerShiftDF;
                    }
                }

                if (imageMode.HasFlag(ImageProtectedTraceMode.LowerAndHigher))
                {
                    double x = 2 * span / rbw;
                    // This mode rounds the ratio to the nearest integer, with a factor of at
                    // least 1.
                    int lowerHigherDF = Math.Max(1, (int)Math.Truncate(0.5 + (x / this.m_TotalNumberOfBuckets)));
                    if (lowerHigherDF < decimationFactor)
                    {
                        decimationFactor = lowerHigherDF;
                    }
                }

                if (imageMode.HasFlag(ImageProtectedTraceMode.IFShift))
                {   // This will disable the whole concept of decimation.
                    decimationFactor = 1;
                }

                if (imageMode.HasFlag(ImageProtectedTraceMode.Mixer_9_222_5))
                {   // This will disable the whole concept of decimation.
                    decimationFactor = 1;
                }

                // Example: with 20000 buckets and a factor of 600 the product exceeds MaxBuckets,
                // so the factor becomes floor(10000000/20000) = 500.
                if ((decimationFactor * this.m_TotalNumberOfBuckets) > MaxBuckets)
                {   // Then we can reduce it further.
                    decimationFactor = (int)Math.Floor((double)MaxBuckets / this.m_TotalNumberOfBuckets);
                }
            }
            // Computed in both modes; in normal mode it is the span divided by the bucket count.
            m_BucketSpan = span / (decimationFactor * this.m_TotalNumberOfBuckets);
            return (decimationFactor);
        }

        /// <summary>
        /// This function checks assess the total sweep time and update rate.  If the update rate cannot be met,
        /// it should return FALSE and change the update rate to a value that will allow it to proceed.
        /// </summary>
        /// <param name="segments"></param>
        /// <returns></returns>
        public bool EvaluateSweep(IList<SweepSegmentInfo> segments)
        {
            bool noNewUpdateRate = true;

            SweepTimeCalculator stc = new SweepTimeCalculator(segments);
            if (stc.NumAccumulationSegments == 0)
            {	// These calculations assume at least one data collection segment.
                return (true);
            }

            // Example: 1 s over 1000 nominal buckets, with 2000 buckets in the segment list, gives
            // 2 s. If the calculator's sweep, dead and retrace times total 2.5 s, remaining is 0.5
            // s, above the 0.2 s threshold.
            double segmentTime = this.m_TotalSweepTime / this.m_TotalNumberOfBuckets * stc.TotalBuckets;

            double maxDeadTime = 10.0 * stc.MaxDeadTime;

            double remaining = stc.TotalSweepTime + stc.TotalDeadTime + stc.TotalRetraceTime - segmentTime;

            if (remaining > (m_TotalSweepTime * 0.20))
            {
                if ((m_UpdateRate < maxDeadTime) && (Math.Abs(m_UpdateRate - maxDeadTime) > (m_UpdateRate * 0.01)))
                {
                    m_UpdateRate = maxDeadTime;
                    noNewUpdateRate = false;
                }
                if (noNewUpdateRate && (remaining > m_TotalSweepTime))
                {
                    m_UpdateRate *= 2.0;
                    noNewUpdateRate = false;
                }
            }
            return (noNewUpdateRate);
        }
        #endregion
        #region Private Methods

        /// <summary>
        /// Uses the same mode split as MixedLoMode. ImageShift calls it to decide whether the
        /// active segment's state selects the mixer.
        /// </summary>
        private bool DoingImageShifting()
        {
            bool imageShifting;

            switch (m_ImageMode)
            {
                case ImageProtectMode.None:
                case ImageProtectMode.Shift:
                case ImageProtectMode.ShiftAndMore:
                default:  // normal
                    imageShifting = false;
                    break;

                case ImageProtectMode.ShiftAndMix:
                case ImageProtectMode.Higher:
                    imageShifting = true;
                    break;
            }
            return (imageShifting);
        }

        /// <summary>
        /// Example: 0.1 s over 10000 buckets is 10 microseconds per bucket, so a 0.05 s update rate
        /// gives 5000 buckets per update. Zero buckets leaves the count at zero.
        /// </summary>
        private void SetBucketsPerUpdate()
        {
            if (m_TotalNumberOfBuckets != 0)
            {
                double bucketTime;

                bucketTime = m_TotalSweepTime / m_TotalNumberOfBuckets;
                m_BucketsPerUpdate = (int)Math.Floor(m_UpdateRate / bucketTime);
            }
            else
            {
                m_BucketsPerUpdate = 0;
            }
        }

        /// <summary>
        /// Raises a non-zero update rate to at least one bucket time, so buckets per update does
        /// not floor to zero. A zero rate or zero buckets is left unchanged.
        /// </summary>
        private void LimitUpdateRate()
        {
            if ((m_TotalNumberOfBuckets != 0) && (m_UpdateRate != 0.0))
            {
                double bucketTime = m_TotalSweepTime / m_TotalNumberOfBuckets;
                if (bucketTime > m_UpdateRate)
                {
                    m_UpdateRate = bucketTime;
                }
            }
        }
        #endregion
    }
}
