/*
 * Drives the second-LO multiplier hardware for one sweep segment at a time. SetMultiplierRoute
 * takes the first data-acquisition LO segment, works out the LO frequency span, sets the
 * multiplier filter and output route latches, and then calls SetMultInputAttenuator to choose the
 * input attenuator level. That level comes from calibration tables built from three cal files. It
 * is looked up by a key of multiplier, mixer, harmonic, cal file and IF states, corrected for
 * temperature, and may be interpolated toward the next band; a fixed fallback is used when nothing
 * nonzero is found. The tables are rebuilt lazily: a dirty flag, set in Bind and by the cal file
 * callbacks, makes the next reader filter the files and rebuild the container first. Bind must run
 * before anything else, since it creates the cal file list and fetches the filter, attenuator and
 * temperature compensator.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.Physics.SpecAn;
using FirstLoMultiplier;

using Keysight.Physics;

namespace HADS
{
    /// <summary>
    /// Caches the last filter and output route written, so repeated segments skip latch writes and
    /// the attenuator safety step; both caches start at -1 after Bind.
    /// </summary>
    public class VDubbyaMultiplier : LogicalMeasHW
    {
        #region Constants

        /// <summary>
        /// ReadADC multiplies raw latch counts by this for the supply and bias voltage properties;
        /// for example a count of 10 reads as 4.521.
        /// </summary>
        private const double VoltageScalingFactor = 0.4521;
        /// <summary>
        /// Per-detector multipliers used by InputPortPower, X1PowerBand0 and X2PowerBands2to4; a
        /// count of 10 reads as 110, 60 and 20 respectively.
        /// </summary>
        private const double PowerInDetectorScalingFactor = 11.0;
        private const double X1PowerDetectorScalingFactor = 6.0;
        private const double X2PowerDetectorScalingFactor = 2.0;
        /// <summary>
        /// Fallback attenuator levels in dB, used by SetMultInputAttenuator when no nonzero
        /// calibrated value is found: the V-band value for UWBand7, the W-band value for UWBand8,
        /// and the default for any other route.
        /// </summary>
        private const double DefaultInputAttenValue = 31.0;
        private const double SafeVBandInputAttenValue = 15.0;
        private const double SafeWBandInputAttenValue = 25.0;

        #endregion

        #region Public Enums

        /// <summary>
        /// Output route for the vDubbya multiplier
        /// </summary>
        public enum VDubbyaOutputRoute
        {
            /// <summary>
            /// The numeric values match the byte written to OutputPathControl in
            /// SetMultiplierRoute: 0x01 for V band and 0x00 for W band.
            /// </summary>
            VBandOutput = 1,
            WBandOutput = 0
        }

        /// <summary>
        /// Gets or sets the current multiplier setting.
        /// </summary>
        /// <value>
        /// The current multiplier setting.
        /// </value>
        public Multiplier1Setting CurrentMultiplierSetting { get; set; }
        /// <summary>
        /// Enum values equal the multiplication factor; SetMultInputAttenuator maps a segment's
        /// VDubbyaMultiplier of 1 or 2 onto them.
        /// </summary>
        public enum Multiplier1Setting
        {
            x1 = 1,
            x2 = 2
        }
        public enum VDubbyaMultiplierRoute
        {
            x1VBandPath = 0,
            x1WBandPath = 1,
            x2WBandPath = 2,
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// 12.3.2 2nd LO Multiplier level adjustment.
        /// 
        /// The multiplier for each IF band and for each sweep segment is set 
        /// </summary>
        /// <data>
        ///   <Title>
        ///     2nd LO Multipliers
        ///   </Title>
        /// </data>
        /// <param name="segment"></param>
        public void SetMultiplierRoute(SweepSegmentInfo segment)
        {
            // Only the first LO segment of type DataAcq is used, and later DataAcq segments are
            // ignored; SetMultInputAttenuator repeats the same search.
            LODataAcqSegment hwSegment = null;
            foreach (LODataAcqSegment loSegment in segment.LOSegments)
            {
                if (loSegment.SegmentType == SegmentType.DataAcq)
                {
                    hwSegment = loSegment;
                    break;
                }
            }
            
            double vDW = hwSegment.VDubbyaMultiplier;

            double startFreq = 0;
            double stopFreq = 0;
            
            // Converts the RF edges to multiplier frequencies. A negative harmonic adds the IF and
            // a positive one subtracts it, then the sum is divided by the harmonic magnitude. For
            // example, start 80 with IF 1 gives 39.5 for harmonic 2 and 40.5 for harmonic -2.
            if (hwSegment.LOMultiplierHarmonic < 0)
            {
                startFreq = (hwSegment.Start.Freq + hwSegment.IFFreq)/Math.Abs(hwSegment.LOMultiplierHarmonic);
                stopFreq = (hwSegment.Stop.Freq + hwSegment.IFFreq) / Math.Abs(hwSegment.LOMultiplierHarmonic);
            }
            else
            {
                startFreq = (hwSegment.Start.Freq - hwSegment.IFFreq)/Math.Abs(hwSegment.LOMultiplierHarmonic);
                stopFreq = (hwSegment.Stop.Freq - hwSegment.IFFreq)/Math.Abs(hwSegment.LOMultiplierHarmonic);
            }
            
            // Exactly 2.0 selects the x2 path; any other value, including 1, falls to the x1 path
            // with true passed to SetFilter.
            if (vDW == 2.0)
            {
                // Use the X2 path.
                m_vDubbyaMultFilter.SetFilter(startFreq, stopFreq, false);
                // This property only records the choice; SetMultInputAttenuator reads the
                // segment's own VDubbyaMultiplier value instead.
                CurrentMultiplierSetting = Multiplier1Setting.x2;
            }
            else
            {
                // Use the X1 path.
                m_vDubbyaMultFilter.SetFilter(startFreq, stopFreq, true);
                CurrentMultiplierSetting = Multiplier1Setting.x1;
            }

            // Compares the filter chosen by SetFilter with the last one written, so FilterPath is
            // written only when it changes.
            if (m_CurrentFilterSetting != m_vDubbyaMultFilter.CurrentFilter)
            {
                // Make sure the input attenuator is in a safe state
                // So that we don't overload the multiplier.
                m_VDubbyaInputAttenuator.SetCurrentValueInDB(m_VDubbyaInputAttenuator.MaxValueInDB, false);

                // The attenuator was raised to its maximum before this latch write;
                // SetMultInputAttenuator at the end of this method lowers it again to the
                // calibrated or fallback level.
                FilterPath.Set(m_vDubbyaMultFilter.CurrentFilter);

                m_CurrentFilterSetting = m_vDubbyaMultFilter.CurrentFilter;
            }
            
            // Routes ordered below UWBand7 use the V-band output, and UWBand7 and every later
            // route use the W-band output. Each branch writes the latch, and raises the attenuator
            // first, only when the cached route differs.
            if (segment.MixFreqBandRoute < MixFreqBandRouteSelectEnum.UWBand7)
            {
                if (m_CurrentRoute != VDubbyaOutputRoute.VBandOutput)
                {
                    // Make sure the input attenuator is in a safe state
                    // So that we don't overload the multiplier.
                    m_VDubbyaInputAttenuator.SetCurrentValueInDB(m_VDubbyaInputAttenuator.MaxValueInDB, false);
                    OutputPathControl.Set((byte)0x01);
                    m_CurrentRoute = VDubbyaOutputRoute.VBandOutput;
                }
            }
            else if (m_CurrentRoute != VDubbyaOutputRoute.WBandOutput)
            {
                // Make sure the input attenuator is in a safe state
                // So that we don't overload the multiplier.
                m_VDubbyaInputAttenuator.SetCurrentValueInDB(m_VDubbyaInputAttenuator.MaxValueInDB, false);
                OutputPathControl.Set((byte)0x00);
                m_CurrentRoute = VDubbyaOutputRoute.WBandOutput;
            }

            // set variable attenuator
            SetMultInputAttenuator(segment);
        }

        /// <summary>
        /// 12.3.2.4.2 lo mixer input attenuator.
        /// 
        /// The value for the input attenuator is based on an equation, which uses temperature/frequency correction values.
        /// The correction parameters are saved as an ASCII file: "vwMultiplierInputAttenadjust.ast"。
        /// </summary>
        /// <data>
        /// <Title>
        /// Level 2nd LO Multiplier Input Attenuator
        /// </Title>
        /// </data>
        private void SetMultInputAttenuator(SweepSegmentInfo segment)
        {
            // Stays false unless a nonzero attenuation is written below. False triggers the
            // fallback at the end, so every call that returns sets the attenuator exactly once.
            bool foundCorrection = false;
            LODataAcqSegment hwSegment = null;

            // The container and the compensator cache may be stale after a cal file change, so
            // they are rebuilt before any lookup.
            if (m_AttenDataDirty)
            {
                // Fix up the data before we use it.
                BuildAttenData();
            }
            
            // An invalid band skips the whole lookup and goes straight to the fallback value.
            if (m_MultiplierAttenValuesContainer.IsValidBand(segment.VWInputAttenuatorBand))
            {
                // Summarize the state information for this segment.
                // Get the current multiplier settings
                FirstLOMultiplier.Multiplier1Setting mult1State = FirstLOMultiplier.Multiplier1Setting.x0;
                FirstLOMultiplier.Multiplier2Setting mult2State = FirstLOMultiplier.Multiplier2Setting.x1;
                VDubbyaMultiplier.Multiplier1Setting mult3State = VDubbyaMultiplier.Multiplier1Setting.x1;
                var loHarmonic = VWMultiplierInputAttenData.AttenuationStateData.LoHarmonicMixerType.PlusTwo;
                bool unsupportedState = false;

                foreach (LODataAcqSegment loSegment in segment.LOSegments)
                {
                    if (loSegment.SegmentType == SegmentType.DataAcq)
                    {
                        hwSegment = loSegment;
                        break;
                    }
                }

                // Only the product of the first two LO multipliers is decoded, so 2 with 2 and 4
                // with 1 both map to x2 then x2. A product other than 2, 3, 4 or 6 marks the state
                // unsupported.
                int firstTwoMultStates = hwSegment.FirstLOMultiplier * hwSegment.SecondLOMultiplier;

                switch (firstTwoMultStates)
                {
                    case 2:
                        mult1State = FirstLOMultiplier.Multiplier1Setting.x2;
                        mult2State = FirstLOMultiplier.Multiplier2Setting.x1;
                        break;
                    case 3:
                        mult1State = FirstLOMultiplier.Multiplier1Setting.x3;
                        mult2State = FirstLOMultiplier.Multiplier2Setting.x1;
                        break;
                    case 4:
                        mult1State = FirstLOMultiplier.Multiplier1Setting.x2;
                        mult2State = FirstLOMultiplier.Multiplier2Setting.x2;
                        break;
                    case 6:
                        mult1State = FirstLOMultiplier.Multiplier1Setting.x3;
                        mult2State = FirstLOMultiplier.Multiplier2Setting.x2;
                        break;
                    default:
                        unsupportedState = true;
                        break;
                }

                // A multiplier value other than 1 or 2 also marks the state unsupported, which
                // leads to the fallback attenuation.
                switch (hwSegment.VDubbyaMultiplier)
                {
                    case 1:
                        mult3State = VDubbyaMultiplier.Multiplier1Setting.x1;
                        break;
                    case 2:
                        mult3State = VDubbyaMultiplier.Multiplier1Setting.x2;
                        break;
                    default:
                        unsupportedState = true;
                        break;
                }

                // Only harmonics of +2 and -2 are accepted. Any other value throws here, before
                // the fallback is reached, even when the state is already marked unsupported.
                if (hwSegment.LOMultiplierHarmonic == 2)
                {
                    loHarmonic = VWMultiplierInputAttenData.AttenuationStateData.LoHarmonicMixerType.PlusTwo;
                }
                else if (hwSegment.LOMultiplierHarmonic == -2)
                {
                    loHarmonic = VWMultiplierInputAttenData.AttenuationStateData.LoHarmonicMixerType.MinusTwo;
                }
                else
                {
                    throw new Exception("unsupported lo multiplier harmonic");
                }
                
                // Assume regular old implication,
                VWMultiplierInputAttenData.MixerState mixerState = VWMultiplierInputAttenData.MixerState.Normal;

                // ok use the image shift type to change this..
                Keysight.Physics.ImageShiftFrequency isType = segment.ImageShiftType;
                
                // but use the state type if we have it
                SoftwarePreselectionType swpState = segment.SoftwarePreselectionState;
                // With no software preselection, the image shift type picks the mixer state, and
                // an unlisted image shift value leaves Normal. Each preselection type listed below
                // overrides the image shift; an unlisted type also leaves Normal.
                if (swpState == SoftwarePreselectionType.none)
                {
                    switch (isType)
                    {
                        case ImageShiftFrequency.Identity:
                            {
                                mixerState = VWMultiplierInputAttenData.MixerState.Mix322_5;
                                break;
                            }
                        case ImageShiftFrequency.Normal:
                            {
                                mixerState = VWMultiplierInputAttenData.MixerState.Normal;
                                break;
                            }
                        case ImageShiftFrequency.Alternate:
                            {
                                mixerState = VWMultiplierInputAttenData.MixerState.Alternate;
                                break;
                            }
                        case ImageShiftFrequency.Alternate9922_5:
                            {
                                mixerState = VWMultiplierInputAttenData.MixerState.Mix9922_5;
                                break;
                            }
                    }
                }
                else if (swpState == SoftwarePreselectionType.AlternateMixerSegment)
                {
                    mixerState = VWMultiplierInputAttenData.MixerState.Alternate;
                }
                else if (swpState == SoftwarePreselectionType.AccumulationSegment)
                {
                    mixerState = VWMultiplierInputAttenData.MixerState.Normal;
                }
                else if (swpState == SoftwarePreselectionType.Alternate3225Segment)
                {
                    mixerState = VWMultiplierInputAttenData.MixerState.Mix322_5;
                }
                else if (swpState == SoftwarePreselectionType.Alternate99225Segment)
                {
                    mixerState = VWMultiplierInputAttenData.MixerState.Mix9922_5;
                }

                // The cal file key follows the mix band route: UWBand7 maps to VBand, UWBand8 to
                // WBand, and anything else to Undefined, which SearchForAttenSetting also tries as
                // its last fallback.
                VWMultiplierInputAttenData.AttenuationStateData.BandCalFile calFile = VWMultiplierInputAttenData.AttenuationStateData.BandCalFile.Undefined;
                if (segment.MixFreqBandRoute == MixFreqBandRouteSelectEnum.UWBand7)
                {
                    calFile = VWMultiplierInputAttenData.AttenuationStateData.BandCalFile.VBand;
                }
                else if (segment.MixFreqBandRoute == MixFreqBandRouteSelectEnum.UWBand8)
                {
                    calFile = VWMultiplierInputAttenData.AttenuationStateData.BandCalFile.WBand;
                }

                if (!unsupportedState)
                {
                    // Search for a correction factor for the current state
                    Tuple<double, double, double> curAttenSetting = SearchForAttenSetting(segment.VWInputAttenuatorBand, mult1State, mult2State, mult3State,
                                                                  mixerState, loHarmonic, calFile, segment.IFPath);
                    // Zero means no entry was found in any lookup; a zero result skips temperature
                    // compensation, interpolation and the final write.
                    double curAtten = curAttenSetting.Item1;
                    if (curAtten != 0)
                    {
                        double StartFreq = m_MultiplierAttenValuesContainer[segment.VWInputAttenuatorBand].StartFrequency;
                        // The temperature correction is added to the table value and the sum is
                        // clamped at 0. A clamped 0 is then treated like a missing entry: a table
                        // value of 3 with a correction of -4 ends at the fallback level.
                        curAtten += m_TempCompensator.DoTempComp(AlignmentTemp(calFile), StartFreq, segment.VWInputAttenuatorBand, mult1State, mult2State, mult3State, mixerState, loHarmonic, calFile, segment.IFPath, curAttenSetting);
                        if (curAtten < 0.0)
                        {
                            curAtten = 0.0;
                        }
                    }
                    
                    // Interpolation needs a nonzero current value and a next band index other than
                    // -1. If the next band yields 0, the current value is used unchanged.
                    if (curAtten != 0 && segment.VWInputAttenuatorNextBand != -1)
                    {
                        Tuple<double, double, double> nextAttenSetting = SearchForAttenSetting(segment.VWInputAttenuatorNextBand, mult1State, mult2State, mult3State,
                                                                       mixerState, loHarmonic, calFile, segment.IFPath);
                        double nextAtten = nextAttenSetting.Item1;
                        if (nextAtten != 0)
                        {
                            double NextFreq = m_MultiplierAttenValuesContainer[segment.VWInputAttenuatorNextBand].StartFrequency;
                            // The next band is compensated at its own start frequency, with its
                            // own lookup tuple and the same clamp at 0.
                            nextAtten += m_TempCompensator.DoTempComp(AlignmentTemp(calFile), NextFreq, segment.VWInputAttenuatorNextBand, mult1State, mult2State, mult3State, mixerState, loHarmonic, calFile, segment.IFPath, nextAttenSetting);
                            if (nextAtten < 0.0)
                            {
                                nextAtten = 0.0;
                            }

                            curAtten = InterpolateAttenSetting(curAtten, nextAtten, segment);
                        }
                    }

                    if (curAtten != 0.0)
                    {
                        m_VDubbyaInputAttenuator.SetCurrentValueInDB(curAtten, false);
                        foundCorrection = true;
                    }
                }
            }
                        
            // Reached for an invalid band, an unsupported multiplier state or a zero result; the
            // value then depends only on the mix band route.
            if (!foundCorrection)
            {
                // Set it to an unknown, but safe value
                // Supposedly the worst case scenario
                if (segment.MixFreqBandRoute == MixFreqBandRouteSelectEnum.UWBand7)
                {
                    m_VDubbyaInputAttenuator.SetCurrentValueInDB(SafeVBandInputAttenValue, false);
                }
                else if (segment.MixFreqBandRoute == MixFreqBandRouteSelectEnum.UWBand8)
                {
                    m_VDubbyaInputAttenuator.SetCurrentValueInDB(SafeWBandInputAttenValue, false);
                }
                else
                {
                    m_VDubbyaInputAttenuator.SetCurrentValueInDB(DefaultInputAttenValue, false);
                }
            }
        }

        /// <summary>
        /// Looks up the correct cal value given a context that may involve alternate states.
        /// </summary>
        private Tuple<double, double, double> SearchForAttenSetting(int band,
            FirstLOMultiplier.Multiplier1Setting mult1State, 
            FirstLOMultiplier.Multiplier2Setting mult2State,
            VDubbyaMultiplier.Multiplier1Setting mult3State,
            VWMultiplierInputAttenData.MixerState mixerState,
            VWMultiplierInputAttenData.AttenuationStateData.LoHarmonicMixerType loHarmonic,
            VWMultiplierInputAttenData.AttenuationStateData.BandCalFile calFile,
            VWMultiplierInputAttenData.AttenuationStateData.IFType ifPath)
        {
            // Returns (peak, max, min). Each fallback step runs only when the peak value is still
            // 0, widening the key first to the Swept IF path and then to the Undefined cal file.
            double result = 0;
            double maxAttenResult = 0;
            double minAttenResult = 0;

            // try selection using selected state
            result = GetAttenSetting(band, mult1State, mult2State, mult3State, mixerState, loHarmonic, calFile,
                ifPath);
            maxAttenResult = GetMaxAttenSetting(band, mult1State, mult2State, mult3State, mixerState, loHarmonic, calFile,
                ifPath);
            minAttenResult = GetMinAttenSetting(band, mult1State, mult2State, mult3State, mixerState, loHarmonic, calFile,
                ifPath);

            // Max and min from this Swept retry replace the earlier ones, even when they come back
            // as 0.
            if (result == 0)
            {
                // try again with swept ifpath
                result = GetAttenSetting(band, mult1State, mult2State, mult3State, mixerState, loHarmonic, calFile,
                    VWMultiplierInputAttenData.AttenuationStateData.IFType.Swept);
                maxAttenResult = GetMaxAttenSetting(band, mult1State, mult2State, mult3State, mixerState, loHarmonic, calFile,
                    VWMultiplierInputAttenData.AttenuationStateData.IFType.Swept);
                minAttenResult = GetMinAttenSetting(band, mult1State, mult2State, mult3State, mixerState, loHarmonic, calFile,
                    VWMultiplierInputAttenData.AttenuationStateData.IFType.Swept);

                // This last step looks up only the peak, so the returned max and min remain those
                // from the Swept retry.
                if (result == 0)
                {
                    // try again with undefined callfile
                    result = GetAttenSetting(band, mult1State, mult2State, mult3State, mixerState, loHarmonic,
                        VWMultiplierInputAttenData.AttenuationStateData.BandCalFile.Undefined,
                        VWMultiplierInputAttenData.AttenuationStateData.IFType.Swept);
                    // no need to try min/max because the select attens do not go into the undefined calfile
                }
            }

            return new Tuple<double, double, double>(result, maxAttenResult, minAttenResult);
        }

        /// <summary>
        /// GetAttenSetting, GetMaxAttenSetting and GetMinAttenSetting differ only in the
        /// AttenuationType added to the key: Peak, Max and Min.
        /// </summary>
        private double GetAttenSetting(int band,
            FirstLOMultiplier.Multiplier1Setting mult1State, 
            FirstLOMultiplier.Multiplier2Setting mult2State,
            VDubbyaMultiplier.Multiplier1Setting mult3State,
            VWMultiplierInputAttenData.MixerState mixerState,
            VWMultiplierInputAttenData.AttenuationStateData.LoHarmonicMixerType loHarmonic,
            VWMultiplierInputAttenData.AttenuationStateData.BandCalFile calFile,
            VWMultiplierInputAttenData.AttenuationStateData.IFType ifPath)
        {
            return GetAttenuationSetting(band, mult1State, mult2State, mult3State, mixerState, loHarmonic, calFile,
                ifPath, VWMultiplierInputAttenData.AttenuationStateData.AttenuationType.Peak);
        }

        private double GetMaxAttenSetting(int band,
            FirstLOMultiplier.Multiplier1Setting mult1State,
            FirstLOMultiplier.Multiplier2Setting mult2State,
            VDubbyaMultiplier.Multiplier1Setting mult3State,
            VWMultiplierInputAttenData.MixerState mixerState,
            VWMultiplierInputAttenData.AttenuationStateData.LoHarmonicMixerType loHarmonic,
            VWMultiplierInputAttenData.AttenuationStateData.BandCalFile calFile,
            VWMultiplierInputAttenData.AttenuationStateData.IFType ifPath)
        {
            return GetAttenuationSetting(band, mult1State, mult2State, mult3State, mixerState, loHarmonic, calFile,
                ifPath, VWMultiplierInputAttenData.AttenuationStateData.AttenuationType.Max);
        }

        private double GetMinAttenSetting(int band,
            FirstLOMultiplier.Multiplier1Setting mult1State,
            FirstLOMultiplier.Multiplier2Setting mult2State,
            VDubbyaMultiplier.Multiplier1Setting mult3State,
            VWMultiplierInputAttenData.MixerState mixerState,
            VWMultiplierInputAttenData.AttenuationStateData.LoHarmonicMixerType loHarmonic,
            VWMultiplierInputAttenData.AttenuationStateData.BandCalFile calFile,
            VWMultiplierInputAttenData.AttenuationStateData.IFType ifPath)
        {
            return GetAttenuationSetting(band, mult1State, mult2State, mult3State, mixerState, loHarmonic, calFile,
                ifPath, VWMultiplierInputAttenData.AttenuationStateData.AttenuationType.Min);
        }

        /// <summary>
        /// Builds an AttenuationStateData key from all eight states and looks it up in the band's
        /// AttenStates dictionary. A missing key yields 0, which callers read as no calibration.
        /// </summary>
        private double GetAttenuationSetting(int band,
            FirstLOMultiplier.Multiplier1Setting mult1State,
            FirstLOMultiplier.Multiplier2Setting mult2State,
            VDubbyaMultiplier.Multiplier1Setting mult3State,
            VWMultiplierInputAttenData.MixerState mixerState,
            VWMultiplierInputAttenData.AttenuationStateData.LoHarmonicMixerType loHarmonic,
            VWMultiplierInputAttenData.AttenuationStateData.BandCalFile calFile,
            VWMultiplierInputAttenData.AttenuationStateData.IFType ifPath,
            VWMultiplierInputAttenData.AttenuationStateData.AttenuationType attenType)
        {
            VWMultiplierInputAttenData.AttenDetectorValue state;
            VWMultiplierInputAttenData.AttenuationStateData stateData = 
                new VWMultiplierInputAttenData.AttenuationStateData(mult1State, mult2State, mult3State, mixerState, 
                attenType, loHarmonic, calFile, ifPath);

            if (m_MultiplierAttenValuesContainer[band].AttenStates.TryGetValue(stateData, out state))
            {
                return state.Attenuator;
            }

            // This should never happen.
            return 0;
        }

        /// <summary>
        /// Linearly interpolates the attenuator settings for the 2nd multiplier
        /// </summary>
        /// <param name="attenSetting">The attenuation setting for the current band.</param>
        /// <param name="nextAttenSetting">The attenuation setting for the next closest band.</param>
        /// <param name="segment">The sweep segment.</param>
        /// <returns></returns>
        private double InterpolateAttenSetting(double attenSetting, double nextAttenSetting, SweepSegmentInfo segment)
        {
            // Interpolates linearly by the segment center between the two band start frequencies.
            // Their difference is the divisor, so the two start frequencies must differ.
            double currentBandStartFreq = m_MultiplierAttenValuesContainer[segment.VWInputAttenuatorBand].StartFrequency;
            double nextBandStartFreq = m_MultiplierAttenValuesContainer[segment.VWInputAttenuatorNextBand].StartFrequency;

            double segmentCenterBwFreq = (segment.StopFreq + segment.StartFreq) / 2.0;

            // Adding 0.4 before Math.Floor rounds up only from a fraction of 0.6. Bands starting
            // at 60 and 70 with values 10 and 14 and a center of 65 give 12, and floor(12.4) is
            // 12; a result of 12.6 gives 13. A center past the next band start extrapolates.
            return Math.Floor(attenSetting + ((segmentCenterBwFreq - currentBandStartFreq) * (nextAttenSetting - attenSetting) / (nextBandStartFreq - currentBandStartFreq)) + 0.4);
        }

        /// <summary>
        /// Returns the alignment temperature of the first cal file whose band matches, so list
        /// order decides if several files report the same band; NaN is returned when none matches.
        /// </summary>
        private double AlignmentTemp(VWMultiplierInputAttenData.AttenuationStateData.BandCalFile calFile)
        {
            foreach (var file in m_CalFileData)
            {
                if (file.Band == calFile)
                {
                    return file.TemperatureAtAlignment;
                }
            }

            return Double.NaN;
        }

        #endregion


        #region Read ADCs

        // Harware cals use this.
        [AnalogDebugTestpoint("VDDU11AmpBands2to4")]
        public double VddU11
        {
            get
            {
                // The raw latch count times VoltageScalingFactor; the same scaling serves every
                // supply and bias property in this region.
                return ReadADC(VDDU11, VoltageScalingFactor);
            }
        }

        [AnalogDebugTestpoint("VDDU12AmpBands2to4")]
        public double VddU12
        {
            get
            {
                return ReadADC(VDDU12, VoltageScalingFactor);
            }
        }

        [AnalogDebugTestpoint("VDDU3AmpBands2to4")]
        public double VddU3
        {
            get
            {
                return ReadADC(VDDU3Amp, VoltageScalingFactor);
            }
        }

        [AnalogDebugTestpoint("U3AmpBiasBands2to4")]
        public double BiasU3
        {
            get
            {
                return ReadADC(BiasU3Amp, VoltageScalingFactor);
            }
        }

        [AnalogDebugTestpoint("U11AmpBiasBands2to4")]
        public double BiasU11
        {
            get
            {
                return ReadADC(BiasU11Amp, VoltageScalingFactor);
            }
        }

        [AnalogDebugTestpoint("U12AmpBiasBands2to4")]
        public double BiasU12
        {
            get
            {
                return ReadADC(BiasU12Amp, VoltageScalingFactor);
            }
        }

        [AnalogDebugTestpoint("P4VAFPowerSupplyRail")]
        public double P4VAFPowerSupplyRail
        {
            get
            {   
                // The raw count is divided by 1024 and multiplied by 2.5, so a count of 512 reads
                // as 1.25. Passing 1.0 to ReadADC returns the raw count unchanged.
                return (((double)ReadADC(P4VPowerSupplyRail, 1.0)) / 1024) * 2.5;
            }
        }

        [AnalogDebugTestpoint("P5VAFPowerSupplyRail")]
        public double P5VAFPowerSupplyRail
        {
            get
            {
                // These settings are how we calculate the actual number.
                return (((double)ReadADC(P5VPowerSupplyRail, 1.0))/1024)*2.5;
            }
        }

        [AnalogDebugTestpoint("DetectedPowerOnInputPort")]
        public double InputPortPower
        {
            get
            {
                // Each detector property has its own scaling constant; here a count of 3 reads as
                // 33.
                return ReadADC(DetectedPowerInputPort, PowerInDetectorScalingFactor);
            }
        }

        [AnalogDebugTestpoint("DetectedPowerOnX1Path")]
        public double X1PowerBand0
        {
            get
            {   
                return ReadADC(DetectedPowerBand0, X1PowerDetectorScalingFactor);
            }
        }

        [AnalogDebugTestpoint("DetectedPowerOnX2Path")]
        public double X2PowerBands2to4
        {
            get
            {
                return ReadADC(DetectedPowerBand2to4, X2PowerDetectorScalingFactor);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Reads the latch's unsigned value and multiplies it by the factor. There is no offset, so
        /// a count of 0 always reads 0.
        /// </summary>
        private double ReadADC(Latch latch, double scalingFactor)
        {
            uint value = 0;
            latch.Get(ref value);
            return ((double)value * scalingFactor);
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// Last output route written. Bind sets it to a cast of -1, which matches neither enum
        /// value until the first SetMultiplierRoute.
        /// </summary>
        VDubbyaOutputRoute m_CurrentRoute;

        /// <summary>
        /// Fetched from the hardware manager in Bind; SetFilter chooses the filter, and
        /// CurrentFilter is what gets written to FilterPath.
        /// </summary>
        MultiplierFilter m_vDubbyaMultFilter;
        /// <summary>
        /// Written by both SetMultiplierRoute, which raises it before path changes, and
        /// SetMultInputAttenuator, which sets the final level.
        /// </summary>
        Gain m_VDubbyaInputAttenuator;

        /// <summary>
        /// Supplies the temperature correction added to table values, and receives the rebuilt
        /// container in BuildAttenData.
        /// </summary>
        vwMultiplierInputAttenautionTemperatureCompensation m_TempCompensator;

        /// <summary>
        /// Built from m_CalFileData by BuildAttenData. It is read through AttenData, BandBreaks and
        /// the lookups, and directly by CanMergeBandBreaks.
        /// </summary>
        VWMultiplierInputAttenDataList m_MultiplierAttenValuesContainer;
        List<VWMultiplierInputAttenFile> m_CalFileData;
        /// <summary>
        /// Set true in Bind and by the cal file callback; cleared only at the end of
        /// BuildAttenData.
        /// </summary>
        bool m_AttenDataDirty;

        #endregion

        /// <summary>
        /// Gets the current output route (U1(Band 0) or U2/U3(Band 2,3,4)) the vDubbya multiplier is using.
        /// </summary>
        /// <value>
        /// The current route.
        /// </value>
        #region Public Properties 
    
        public VDubbyaOutputRoute CurrentRoute
        {
            get
            {
                // Holds the -1 cast from Bind until the first route is written.
                return m_CurrentRoute;
            }
        }

        public VWMultiplierInputAttenDataList AttenData 
        {
            get
            {
                if (m_AttenDataDirty) // Fix up the data before we use it.
                {
                    BuildAttenData();
                }
                // Whenever the dirty flag was set, callers get the rebuilt container rather than
                // the previous one.
                return m_MultiplierAttenValuesContainer;
            }
        }

        #endregion 

        #region Cal File Handling

        /// <summary>
        /// Bind passes this to each cal file object as its change callback. It only sets the flag,
        /// so the rebuild waits for the next reader.
        /// </summary>
        private void AttenDataDirty()
        {
            m_AttenDataDirty = true;
        }

        /// <summary>
        /// Scans every cal file: vband and wband record nonempty V and W data, and realData records
        /// any non-Peak entry in the Undefined file. Only when all three hold is the V-band file's
        /// data cleared; the W-band and Undefined files are left as loaded.
        /// </summary>
        private void FilterAttenData()
        {
            bool vband = false;
            bool wband = false;
            bool realData = false; // false == the highband data that didn't do anything 

            foreach (VWMultiplierInputAttenFile aFile in m_CalFileData)
            {
                switch(aFile.Band)
                {
                    case VWMultiplierInputAttenData.AttenuationStateData.BandCalFile.VBand :
                        if (aFile.MultiplierAttenData != null &&
                            aFile.MultiplierAttenData.Count > 0)
                        {
                            vband = true;
                        }
                        break;
                    case VWMultiplierInputAttenData.AttenuationStateData.BandCalFile.WBand :
                        if (aFile.MultiplierAttenData != null &&
                            aFile.MultiplierAttenData.Count > 0)
                        {
                            wband = true;
                        }
                        break;
                    case VWMultiplierInputAttenData.AttenuationStateData.BandCalFile.Undefined :
                        if (aFile.MultiplierAttenData != null)
                        {
                            foreach (var bandData in aFile.MultiplierAttenData)
                            {
                                foreach (var stateData in bandData.Value.AttenStates)
                                {
                                    if (stateData.Key.AttenType != VWMultiplierInputAttenData.AttenuationStateData.AttenuationType.Peak)
                                    {
                                        realData = true;
                                        // This break leaves only the inner loop; scanning goes on,
                                        // though the flag is already set.
                                        break;
                                    }
                                }
                            }
                        }
                        break;
                }
            }
            
            if (vband && wband && realData) // we only get the highband data from undef cal file
            {
                foreach (VWMultiplierInputAttenFile aFile in m_CalFileData)
                {
                    if (aFile.Band == VWMultiplierInputAttenData.AttenuationStateData.BandCalFile.VBand)
                    {
                        // The clear acts on the file object's own data, before BuildAttenData
                        // builds the container from it.
                        aFile.MultiplierAttenData.Clear(); // get rid of the bad data
                    }
                }

            }

        }


        /// <summary>
        /// Order matters: filtering must finish before the container is built from the files, and
        /// the compensator must receive the new container before the flag is cleared.
        /// </summary>
        private void BuildAttenData()
        {

            FilterAttenData();
            // Clean up their hardware data here.
            m_MultiplierAttenValuesContainer = new VWMultiplierInputAttenDataList(m_CalFileData);

            // Sync the temp compensator's cache
            m_TempCompensator.SyncAttenuationContainer(m_MultiplierAttenValuesContainer);

            m_AttenDataDirty = false;
        }

        #endregion

        #region Coupling

        /// <summary>
        /// Rebuilds if dirty, then lists (start, stop, id) for each band in frequency order,
        /// leaving out any band whose start equals its stop.
        /// </summary>
        public IList<Tuple<double, double, int>> BandBreaks()
        {
            List<Tuple<double, double, int>> bandBreaks = new List<Tuple<double, double, int>>();
            if (m_AttenDataDirty) // Fix up the data before we use it.
            {
                BuildAttenData();
            }

            foreach (var band in m_MultiplierAttenValuesContainer.OrderByFreq())
            {
                if (band.StartFrequency != band.StopFrequency)
                { 
                    bandBreaks.Add(new Tuple<double, double, int>(band.StartFrequency, band.StopFrequency, band.Id));
                }
            }

            return bandBreaks;
        }

        /// <summary>
        /// Two bands can merge only if every Peak Swept IF state in the first band lies within the
        /// next band's Min and Max for the same state. For example, peak 12 merges with min 10 and
        /// max 14, but not with min 13. A missing Min or Max entry blocks the merge. This reads the
        /// container directly and does not rebuild dirty data.
        /// </summary>
        public bool CanMergeBandBreaks(int subBand, int nextSubBand)
        {
            VWMultiplierInputAttenData a = m_MultiplierAttenValuesContainer[subBand];
            VWMultiplierInputAttenData b = m_MultiplierAttenValuesContainer[nextSubBand];

            foreach (var aStates in a.AttenStates)
            {
                if ((aStates.Key.AttenType == VWMultiplierInputAttenData.AttenuationStateData.AttenuationType.Peak) &&
                    (aStates.Key.IFPath == VWMultiplierInputAttenData.AttenuationStateData.IFType.Swept))
                {
                    // The copied key keeps every state except the type, which is switched to Min
                    // and then Max to fetch the next band's limits for the same state.
                    VWMultiplierInputAttenData.AttenuationStateData asd = new VWMultiplierInputAttenData.AttenuationStateData(aStates.Key);
                    asd.AttenType = VWMultiplierInputAttenData.AttenuationStateData.AttenuationType.Min;
                    if (!b.AttenStates.ContainsKey(asd) || (b.AttenStates[asd].Attenuator > aStates.Value.Attenuator))
                    {
                        return false;
                    }

                    asd.AttenType = VWMultiplierInputAttenData.AttenuationStateData.AttenuationType.Max;
                    if (!b.AttenStates.ContainsKey(asd) || (b.AttenStates[asd].Attenuator < aStates.Value.Attenuator))
                    {
                        return false;
                    }
                }
            }

            // Only Peak entries on the Swept IF path are compared, so a first band with no such
            // entries always merges.
            return true;
        }
        #endregion

        public VDubbyaMultiplier()
        {
        }


        /// <summary>
        /// Binds every latch inside one try block. An exception from any Bind call stops the
        /// latches listed after it from binding, and the exception is swallowed.
        /// </summary>
        public override void Bind(HardwareManager hardwareManager)
        {

            try
            {
                // Detectors
                DetectedPowerInputPort.Bind(hardwareManager);
                DetectedPowerBand0.Bind(hardwareManager);
                DetectedPowerBand2to4.Bind(hardwareManager);

                // Power Supplies (analog only, VDDU3 is variable, however)
                VDDU11.Bind(hardwareManager);
                VDDU12.Bind(hardwareManager);
                VDDU3Amp.Bind(hardwareManager);

                // Bias Voltages
                BiasU3Amp.Bind(hardwareManager);
                BiasU11Amp.Bind(hardwareManager);
                BiasU12Amp.Bind(hardwareManager);

                P4VPowerSupplyRail.Bind(hardwareManager);
                P5VPowerSupplyRail.Bind(hardwareManager);

                // Temperature
                TemperatureDet1.Bind(hardwareManager);
                TemperatureDet2.Bind(hardwareManager);

                // Control
                FilterPath.Bind(hardwareManager);
                OutputPathControl.Bind(hardwareManager);
            }
            catch
            {
                // 
                // If we don't find this stuff, HADS is sad.
                // We'll silently move on...
                // 
            }
            // Looked up by name and cast with as, so an entry of another type leaves the field
            // null.
            m_vDubbyaMultFilter = hardwareManager.GetHardware("VDubbyaFilter") as MultiplierFilter;
            m_VDubbyaInputAttenuator = hardwareManager.GetHardware("VDubbyaInputAttenuator") as Gain;
            m_TempCompensator = hardwareManager.GetHardware("VWMultiplierInputAttenuationTemperationCompensator") as vwMultiplierInputAttenautionTemperatureCompensation;
            // Starts dirty, so the first reader builds the container from the three cal files
            // added next.
            m_AttenDataDirty = true;
            m_CalFileData = new List<VWMultiplierInputAttenFile>();
            // Each file gets AttenDataDirty as its callback and the Normal temperature type
            // setting.
            m_CalFileData.Add(new VWMultiplierInputAttenFile("VWMultiplierInputAttenAdjust", AttenDataDirty, VWMultiplierInputAttenuationCalFile.VWMultiplierInputAttenuationRow.TemperatureTypeSetting.Normal));
            m_CalFileData.Add(new VWMultiplierInputAttenFile("VWMultiplierInputAttenAdjustV", AttenDataDirty, VWMultiplierInputAttenuationCalFile.VWMultiplierInputAttenuationRow.TemperatureTypeSetting.Normal));
            m_CalFileData.Add(new VWMultiplierInputAttenFile("VWMultiplierInputAttenAdjustW", AttenDataDirty, VWMultiplierInputAttenuationCalFile.VWMultiplierInputAttenuationRow.TemperatureTypeSetting.Normal));
            
        
            // Starting at -1 makes the first SetMultiplierRoute write FilterPath, as long as the
            // filter's CurrentFilter differs from -1.
            m_CurrentFilterSetting = -1;
            // -1 matches no route, so the first SetMultiplierRoute always writes OutputPathControl.
            m_CurrentRoute = (VDubbyaOutputRoute)(-1);
        }
        int m_CurrentFilterSetting;


        /// <summary>
        /// Reads each temperature detector latch once; both reads go into the same local, and the
        /// value is not stored.
        /// </summary>
        public override void Init()
        {
            ulong value = 0;
            TemperatureDet1.Get(ref value);
            TemperatureDet2.Get(ref value);
        }
    
        #region Latches

        /// <summary>
        /// Public latches bound in Bind. SetMultiplierRoute writes OutputPathControl and
        /// FilterPath, Init reads the temperature latches, and the ADC properties read the rest.
        /// </summary>
        public Latch OutputPathControl;
        public Latch FilterPath;
        public Latch DetectedPowerInputPort;
        public Latch DetectedPowerBand0;
        public Latch DetectedPowerBand2to4;
        public Latch VDDU11;
        public Latch VDDU12;
        public Latch VDDU3Amp;
        public Latch BiasU3Amp;
        public Latch BiasU11Amp;
        public Latch BiasU12Amp;
        public Latch P4VPowerSupplyRail;
        public Latch P5VPowerSupplyRail;
        public Latch TemperatureDet1;
        public Latch TemperatureDet2;
        #endregion
    }
}
