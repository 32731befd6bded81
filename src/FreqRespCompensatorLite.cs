using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.AlignData;
using Keysight.SAPhysics;

namespace HADS
{
    /// <summary>
    /// Loads and processes the frequency response and preselector calibration
    /// </summary>
    public class FreqRespCompensatorLite : FreqRespCompensator
    {
        /// <summary>
        /// Bounds applied to the averaged attenuation before flatness lookup. They are never set in
        /// this class and default to zero, so both must be assigned before a flatness call or every
        /// index clamps to 0.
        /// </summary>
        public int minAtt, maxAtt;
        /// <summary>
        /// Stays null when the hardware manager has no "DCSwitch"; AcCouplingExist reports that
        /// absence.
        /// </summary>
        private BasicSwitch m_DCSwitch;

        public override void Init()
        {
            base.Init();
        }

        /// <summary>
        /// Base binding must run first so the hardware manager is ready before the DC switch is
        /// fetched.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            m_DCSwitch = hwMgr.GetHardware("DCSwitch") as BasicSwitch;
            // The 4800 MHz AC coupling term is forced to zero here and again on each row change,
            // so that correction is never applied by this class.
            ACCoupling4800MHz = 0d;
        }

        /// <summary>
        /// Flatness is looked up at one averaged attenuation shared by both attenuators, on a fixed
        /// route with every optional path element off. The caller's attenuator settings are put
        /// back afterwards so only the lookup sees the substitute.
        /// </summary>
        public override void GetRFFlatnessCorrection(FlatnessSignalRouteConfig flatnessSignalPathConfig, MixFreqBandRouteSelectEnum band, bool preamp)
        {
            int originalEAttenIndex = flatnessSignalPathConfig.EAttenSetting;
            int originalMAttenIndex = flatnessSignalPathConfig.MAttenSetting;
            // Averages the two settings, rounds down to an even step, then multiplies back.
            // Example: E=6, M=9 gives (15/2)*2 = 14; E=3, M=0 gives (3/2)*2 = 2.
            int newAttenIndex = ((flatnessSignalPathConfig.EAttenSetting + flatnessSignalPathConfig.MAttenSetting) / 2) * 2;
            // The clamp runs after rounding, so an odd minAtt or maxAtt can yield an odd index.
            if (newAttenIndex > maxAtt)
            {
                newAttenIndex = maxAtt;
            }
            else if (newAttenIndex < minAtt)
            {
                newAttenIndex = minAtt;
            }
            // Preselector, E-atten path, low-band switch-off, preselector-absent, mech bypass and
            // S-atten are all forced off. These flags are not restored, so the caller's config
            // keeps them cleared after the call.
            flatnessSignalPathConfig.Presel = false;
            flatnessSignalPathConfig.EAttenSetting = newAttenIndex;
            flatnessSignalPathConfig.MAttenSetting = newAttenIndex;
            flatnessSignalPathConfig.EAtten = false;
            flatnessSignalPathConfig.LowBandSwitchOff = false;
            flatnessSignalPathConfig.PreselectorAbsent = false;
            flatnessSignalPathConfig.MechAttenBypass = false;
            flatnessSignalPathConfig.SAtten = false;
            // If the base call throws, the original attenuator settings below are never restored.
            base.GetRFFlatnessCorrection(flatnessSignalPathConfig, band, preamp);
            flatnessSignalPathConfig.EAttenSetting = originalEAttenIndex;
            flatnessSignalPathConfig.MAttenSetting = originalMAttenIndex;
        }

        /// <summary>
        /// Multi-band form of the override above; it applies the same averaging, clamping and route
        /// forcing, with the same restore and no-restore rules.
        /// </summary>
        public override void GetRFFlatnessCorrection(FlatnessSignalRouteConfig flatnessSignalPathConfig, IList<FreqRespBand> bands, bool[] preamps)
        {
            int originalEAttenIndex = flatnessSignalPathConfig.EAttenSetting;
            int originalMAttenIndex = flatnessSignalPathConfig.MAttenSetting;
            // Same averaging as the single-band form, e.g. E=10, M=20 gives 30/2*2 = 30, then
            // clamped to minAtt..maxAtt.
            int newAttenIndex = ((flatnessSignalPathConfig.EAttenSetting + flatnessSignalPathConfig.MAttenSetting) / 2) * 2;
            if (newAttenIndex > maxAtt)
            {
                newAttenIndex = maxAtt;
            }
            else if (newAttenIndex < minAtt)
            {
                newAttenIndex = minAtt;
            }
            flatnessSignalPathConfig.Presel = false;
            flatnessSignalPathConfig.EAttenSetting = newAttenIndex;
            flatnessSignalPathConfig.MAttenSetting = newAttenIndex;
            flatnessSignalPathConfig.EAtten = false;
            flatnessSignalPathConfig.LowBandSwitchOff = false;
            flatnessSignalPathConfig.PreselectorAbsent = false;
            flatnessSignalPathConfig.MechAttenBypass = false;
            flatnessSignalPathConfig.SAtten = false;
            base.GetRFFlatnessCorrection(flatnessSignalPathConfig, bands, preamps);
            flatnessSignalPathConfig.EAttenSetting = originalEAttenIndex;
            flatnessSignalPathConfig.MAttenSetting = originalMAttenIndex;
        }

        /// <summary>
        /// Recalibration data changes are ignored here; the AC coupling term is reset to zero
        /// again.
        /// </summary>
        public override void ACCoupling4800MHzRowChanged(object sender, CalFileChangedEventArgs e)
        {
            ACCoupling4800MHz = 0d;
        }

        /// <summary>
        /// Reports no preselector-absent state for any band.
        /// </summary>
        public override bool ConfigurePreselectorAbsentState(MixFreqBandRouteSelectEnum MixingBand, bool PreselectorAbsent)
        {
            return false;
        }

        /// <summary>
        /// Returns the preselector state for the current path; always off here.
        /// </summary>
        /// <param name="MixingBand">the value saying what the mixingBand is</param>
        /// <param name="Presel">the value saying yes this is a preselected path</param>
        /// <param name="PreselectorAbsent">the value saying the preselector is missing</param>
        /// <returns>preselectorState--always false</returns>
        public override bool ConfigurePreselectorState(MixFreqBandRouteSelectEnum MixingBand, bool Presel, bool PreselectorAbsent)
        {
            return false;
        }

        /// <summary>
        /// Every band uses RFBand0 as the temperature compensation reference, whatever band is
        /// passed in.
        /// </summary>
        public override MixFreqBandRouteSelectEnum ConfigureTemCompRefBandRoute(MixFreqBandRouteSelectEnum MixingBand)
        {
            return MixFreqBandRouteSelectEnum.RFBand0;
        }
        
        /// <summary>
        /// Finds the reference gain of a path from the calibrated temperature of the instrument
        /// </summary>
        /// <param name="flatnessSignalPathConfig">the flatnessSignalPathConfig</param>
        /// <param name="curBand">the select route</param>
        /// <param name="key">the "Unique Signal Path Hash" to look up an alignable value in the file</param>
        /// <param name="refBandRoute">the reference band route</param>
        /// <param name="Preamp">the preamp state</param>
        /// <param name="preselectorState"> preselectorState</param>
        /// <param name="preselectorAbsentState"> preselectorAbsentState</param>
        /// <returns>double-the reference gain used to delta from to produce to correction factor</returns>
        public override double ConfigureRefSystGainTemp(FlatnessSignalRouteConfig flatnessSignalPathConfig, MixFreqBandRouteSelectEnum curBand, string key, MixFreqBandRouteSelectEnum refBandRoute, bool Preamp, bool preselectorState, bool preselectorAbsentState)
        {
            // The key argument is not used here; the gain comes from the gain compensator using
            // the reference band route.
            return m_GainComp.GetTemperatureOfSystemGain(flatnessSignalPathConfig, refBandRoute, Preamp, preselectorState, preselectorAbsentState);
        }

        /// <summary>
        /// AC coupling counts as present only when the "DCSwitch" hardware was found during Bind.
        /// </summary>
        public override bool AcCouplingExist()
        {
            if(null == m_DCSwitch)
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    ///  Container class for a frequency response band break
    /// that has a start and stop frequency.
    /// </summary>
    public class FreqRespBand
    {
        /// <summary>
        ///  The rf mixing band
        /// </summary>
        private MixFreqBandRouteSelectEnum m_Band;
        /// <summary>
        /// The start frequency in Hz.
        /// </summary>
        private double m_Start;
        /// <summary>
        /// The stop frequency in Hz.
        /// </summary>
        private double m_Stop;

        /// <summary>
        /// The sweep type.
        /// </summary>
        private Keysight.Physics.UserSweepTypeEnum m_SMixingMode;
        
        /// <summary>
        /// The signal intermediate frequency.
        /// </summary>
        private int m_SIFFrequency;

        /// <summary>
        /// Creates a new instance of FreqRespBand 
        /// </summary>
        /// <param name="band">The mixer band.</param>
        /// <param name="start">The start frequency.</param>
        /// <param name="stop">The stop frequency.</param>
        /// <param name="sMixingMode">The particular mixing mode (UserSweepTypeEnum is used <see cref="Keysight.Physics.UserSweepTypeEnum"/>).</param>
        /// <param name="sIFFrequency">The signal intermediate frequency used.</param>
        public FreqRespBand(MixFreqBandRouteSelectEnum band, double start, double stop,
                            Keysight.Physics.UserSweepTypeEnum sMixingMode,
                            int sIFFrequency)
        {
            m_Band = band;
            m_Start = start;
            m_Stop = stop;
            m_SMixingMode = sMixingMode;
            m_SIFFrequency = sIFFrequency;
        }

        /// <summary>
        /// Creates a new instance of FreqRespBand 
        /// </summary>
        /// <param name="band">The mixer band.</param>
        /// <param name="start">The start frequency.</param>
        /// <param name="stop">The stop frequency.</param>
        public FreqRespBand(MixFreqBandRouteSelectEnum band, double start, double stop)
        {
            m_Band = band;
            m_Start = start;
            m_Stop = stop;
            // Default options.
            m_SMixingMode = Keysight.Physics.UserSweepTypeEnum.NORM;
            // -1 is the "no IF frequency chosen" value used by the short constructors.
            m_SIFFrequency = -1;
        }

        /// <summary>
        /// Creates a new instance of FreqRespBand with default values.
        /// </summary>
        public FreqRespBand()
        {
            // InvalidBand marks an unset band; DetermineValue treats it as "skip band-break
            // handling".
            m_Band = MixFreqBandRouteSelectEnum.InvalidBand;
            m_Start = 0;
            m_Stop = 0;
            m_SMixingMode = Keysight.Physics.UserSweepTypeEnum.NORM;
            m_SIFFrequency = -1;
        }

        /// <summary>
        /// Gets or sets the mixer band.
        /// </summary>
        public MixFreqBandRouteSelectEnum MixingBand
        {
            get { return m_Band; }
            set { m_Band = value; }
        }

        /// <summary>
        /// Gets or sets the start frequency.
        /// </summary>
        public double Start
        {
            get { return m_Start; }
            set { m_Start = value; }
        }

        /// <summary>
        /// Gets or sets the stop frequency.
        /// </summary>
        public double Stop
        {
            get { return m_Stop; }
            set { m_Stop = value; }
        }

        /// <summary>
        /// Gets or sets the sweep type.
        /// </summary>
        public Keysight.Physics.UserSweepTypeEnum SMixingMode
        {
            get { return m_SMixingMode; }
            set { m_SMixingMode = value; }
        }

        /// <summary>
        /// Gets or sets the signal frequency.
        /// </summary>
        public int SIFFrequency
        {
            get { return m_SIFFrequency; }
            set { m_SIFFrequency = value; }
        }

        /// <summary>
        /// Copies all the parameters of a frequency band.
        /// </summary>
        /// <param name="arg">The frequency response band to copy from.</param>
        public void CopyParameters(FreqRespBand arg)
        {
            // Copies field by field, so both bands stay separate objects; passing null throws.
            m_Band = arg.MixingBand;
            m_Start = arg.Start;
            m_Stop = arg.Stop;
            m_SMixingMode = arg.SMixingMode;
            m_SIFFrequency = arg.SIFFrequency;
        }
    } 

    /// <summary>
    /// Contains utility methods for Frequency Response Compensations.
    /// </summary>
    public class FreqRespUtility
    {
        /// <summary>
        /// The singleton for the instance of the FreqRespUtility class.
        /// </summary>
        private static FreqRespUtility m_Instance;

        /// <summary>
        /// Creates a new instance of the FreqRespUtility class.  For internal usage only.
        /// </summary>
        private FreqRespUtility()
        { }

        /// <summary>
        /// An instance of the FreqRespUtility Singleton.
        /// </summary>
        public static FreqRespUtility Instance
        {
            get
            {
                return FreqRespUtility.m_Instance;
            }
        }

        /// <summary>
        /// Constructs a static instance of the FreqRespUtility class.
        /// </summary>
        static FreqRespUtility()
        {
            // Created eagerly in the static constructor, so Instance is never null.
            FreqRespUtility.m_Instance = new FreqRespUtility();
        }

        /// <summary>
        /// Finds the index of the nearest point in an array.
        /// </summary>
        /// <param name="Freq"> freq The Frequency pair.</param>
        /// <param name="Amp"> amp the Amplitude pair.</param>
        /// <param name="point">The point to look up.</param>
        /// <returns>the index relative to the points.</returns>
        public int DetermineNearestIndex(double[] Freq, double[] Amp, double point)
        {
            if (Freq == null || Freq.Length == 0 || Amp == null || Amp.Length == 0)
            {
                return -1; // error. 
            }

            // FindIndex returns the index after an exact match, so an exact hit lands one past its
            // point.
            int i = FindIndex(Freq, point);
            if (i == Freq.Length)
            {
                // Past the last point, clamp to the last index.
                i--;
            }
            else if (i == 0)
            {
                i = 0;
            }
            else if (Freq.Length >= 2)
            {
                // Picks the lower neighbour when it is strictly closer; a tie keeps the upper one.
                // Example: Freq {1,3}, point 2 keeps index 1.
                if ((point - Freq[i - 1] < Freq[i] - point))
                {
                    i--;
                }
            }
            else
            {
                // Reached only with a one-element array and point inside it. FindIndex never
                // returns such an index for one element, so this branch cannot be taken.
                return -1; // Error scenario.
            }

            return i;
        }

        /// <summary>
        /// Finds the value corresponding to a given point within a set of two arrays.
        /// Assumes the arrays are sorted one way or another.
        /// </summary>
        /// <param name="Freq"> A list of the x components for the data set</param>
        /// <param name="Amp">The amplitude values for a pair set in the SAME order as Freq </param>
        /// <param name="point">The value to look up</param>
        /// <returns>the interpolated amplitude</returns>
        public double DetermineValue(IList<double> Freq, IList<double> Amp, double point)
        {
            return DetermineValue(Freq, Amp, point, null, MixFreqBandRouteSelectEnum.InvalidBand, null);
        }
        
        /// <summary>
        /// Finds the value corresponding to a given point within a set of two arrays.
        /// Assumes the arrays are sorted one way or another.
        /// </summary>
        /// <param name="Freq"> A list of the x components for the data set</param>
        /// <param name="Amp">The amplitude values for a pair set in the SAME order as Freq </param>
        /// <param name="point">The value to look up</param>
        /// <param name="bandBreaks">List of band breaks containing the band boundaries.</param>
        /// <param name="band">The current mixing band.</param>
        /// <param name="freqRFBands"> A list of freq range based on measurement sweeps in the route bandnumber</param>
        /// <returns>the interpolated amplitude</returns>
        public double DetermineValue(IList<double> Freq, IList<double> Amp, double point, IList<FreqRespBand> bandBreaks, MixFreqBandRouteSelectEnum band, IList<MixFreqBandRouteSelectEnum> freqRFBands)
        {
            // Freq must not be null here: Count is read before the null check further down.
            return DetermineValue(Freq, 0, Freq.Count, Amp, 0, Amp.Count, point, bandBreaks, band, freqRFBands);
        }
        
        /// <summary>
        /// Finds the value corresponding to a given point within a set of two arrays.
        /// Assumes the arrays are sorted one way or another.
        /// </summary>
        /// <param name="Freq"> A list of the x components for the data set</param>
        /// <param name="FreqOffset">the freqOffset value</param>
        /// <param name="FreqSize">the frequency bounds</param>
        /// <param name="Amp">The amplitude values for a pair set in the SAME order as Freq </param>
        /// <param name="AmpOffset">the ampOffset value</param>
        /// <param name="AmpSize">the amp bounds</param>
        /// <param name="point">The value to look up</param>
        /// <returns>the interpolated amplitude</returns>
        public double DetermineValue(IList<double> Freq, int FreqOffset, int FreqSize, IList<double> Amp, int AmpOffset, int AmpSize, double point)
        {
            return DetermineValue(Freq, FreqOffset, FreqSize, Amp, AmpOffset, AmpSize, point, null, MixFreqBandRouteSelectEnum.InvalidBand, null);
        }

       /// <summary>
        /// Finds the value corresponding to a given point within a set of two arrays.
        /// Assumes the arrays are sorted one way or another.
        /// </summary>
        /// <param name="Freq"> A list of the x components for the data set</param>
        /// <param name="FreqOffset">the freqOffset value</param>
        /// <param name="FreqSize">the frequency bounds</param>
        /// <param name="Amp">The amplitude values for a pair set in the SAME order as Freq </param>
        /// <param name="AmpOffset">the ampOffset value</param>
        /// <param name="AmpSize">the amp bounds</param>
        /// <param name="point">The value to look up</param>
        /// <param name="bandBreaks">List of band breaks containing the band boundaries.</param>
        /// <param name="band">The current mixing band.</param>
        /// <param name="freqRFBands"> A list of freq range based on measurement sweeps in the route bandnumber</param>
        /// <returns>the interpolated amplitude</returns>
        public double DetermineValue(IList<double> Freq, int FreqOffset, int FreqSize, IList<double> Amp, int AmpOffset, int AmpSize, double point, IList<FreqRespBand> bandBreaks, MixFreqBandRouteSelectEnum band, IList<MixFreqBandRouteSelectEnum> freqRFBands)
        {
            double value = 0d;

            if (Freq == null || Freq.Count == 0 || FreqOffset < 0 || FreqOffset > Freq.Count || FreqSize <= 0 || FreqSize > Freq.Count ||
                Amp == null || Amp.Count == 0 || AmpOffset < 0 || AmpOffset > Amp.Count || AmpSize <= 0 || AmpSize > Amp.Count)
            {
                return 0d;
            }

            // i is the first index whose frequency is above point; an exact match moves i one past
            // it.
            int i = FindIndex(Freq, FreqOffset, FreqSize, point);
            // Compares i with FreqOffset+FreqSize, the end of the searched range, to clamp to the
            // last value.
            if (i == FreqOffset + FreqSize)
            {
                // At or beyond the last frequency, the last amplitude is held with no
                // extrapolation.
                value = Amp[i - 1];
            }
            else if (i == FreqOffset)
            {
                // Below the first frequency, the first amplitude is held.
                value = Amp[i];
            }
            else if (FreqSize >= 2 && AmpSize >= 2)
            {
                // check the FreqRespBand
                if(band != MixFreqBandRouteSelectEnum.InvalidBand && bandBreaks.Count > 1 && freqRFBands != null && i > 0 && i < freqRFBands.Count)
                {
                    // The two neighbours lie in different RF bands. Interpolating across the band
                    // break would blend unrelated calibrations, so the neighbour in the current
                    // band is used as is.
                    if (freqRFBands[i] != freqRFBands[i - 1])
                    {
                        //Also, it has to consider the index of i. Since the i is the index of freqRFBands
                        // find the point when the value in freq list is larger than point we are first.
                        if (freqRFBands[i] == band)
                        {
                            value = Amp[i];
                        }
                        else
                        {
                            value = Amp[i - 1];
                        }
                    }
                    else
                    {
                        // Neighbours in the same band: normal linear interpolation.
                        value = LinearInterpolate(Amp[i - 1], Amp[i], FindRatio(Freq, i, point));
                    }
                }
                else
                {
                    // Example: Freq {1,3}, Amp {0,4}, point 2 gives i=1, ratio 0.5, value 2.
                    value = LinearInterpolate(Amp[i - 1], Amp[i], FindRatio(Freq, i, point));
                }
            }
            else
            {
                return 0d;
            }

            return value;
        }

        /// <summary>
        /// Linear interpolation
        /// </summary>
        /// <param name="f1">frequency at index 1 (index of f1-1)</param>
        /// <param name="f2">frequency at index 2 (index of f2)</param>
        /// <param name="a1">amplitude at index 1</param>
        /// <param name="a2">amplitude at index 2</param>
        /// <param name="point">the reference frequency for the amp</param>
        /// <returns>the amplitude at that point</returns>
        public double GetInterpolatedValue(double f1, double f2, double a1, double a2, double point)
        {
            // Interpolates from the f2 end: g = (point-f2)/(f1-f2), then a2 + g*(a1-a2). Example:
            // f1=1, f2=3, a1=0, a2=4, point 2 gives g 0.5 and value 2.
            double f = point - f2;
            double g = f1 - f2;

            // If f1 equals f2, g stays at point-f2, which is 0 when point equals them and nonzero
            // otherwise.
            if (g != 0d)
            {
                g = f / g;
            }

            return LinearInterpolate(a2, a1, g);
        }
        
        /// <summary>
        /// Binary searches the given array for the index close to the point
        /// </summary>
        /// <param name="array">The array to search</param>
        /// <param name="point">The point to bisect in the array</param>
        /// <returns>The index that the point is closest to</returns>
        public int FindIndex(double[] array, double point)
        {
            return FindIndex(array, 0, array.Length, point);
        }

        /// <summary>
        /// Binary searches the given array for the index close to the point
        /// </summary>
        /// <param name="array">The array</param>
        /// <param name="arrayOffset">The offset into the array</param>
        /// <param name="arraySize">The size of the array</param>
        /// <param name="point">The point to bisect in the array</param>
        /// <returns>The index that the point is closest to</returns>
        public int FindIndex(double[] array, int arrayOffset, int arraySize, double point)
        {
            // The array must be sorted ascending over the searched range, or the binary search
            // result is undefined.
            int i = Array.BinarySearch(array, arrayOffset, arraySize, point);
            if (i < 0)
            {
                // A miss returns the bitwise complement of the insertion point, i.e. the first
                // larger element.
                i = ~i;
            } // the i is the closest index of point to array.
            else if (array[i] == point)
            {
                // An exact match returns the next index, so a miss and a hit both give "first
                // element above point". With duplicate values the matched index may not be the
                // last duplicate.
                i++; // advance to the index after the match to follow Integer.BinarySearch
            }
            return i;
        }

        /// <summary>
        /// Returns the index into a list of a particular value.
        /// </summary>
        /// <param name="list">The list to search.</param>
        /// <param name="point">The point to look for.</param>
        /// <returns>The index for the point requested.</returns>
        public int FindIndex(IList<double> list, double point)
        {
            return FindIndex(list, 0, list.Count, point);
        }

        /// <summary>
        /// Returns the index into a particular element within a list.
        /// </summary>
        /// <param name="list">The list to search.</param>
        /// <param name="offset">The offset into the list to perform the search.</param>
        /// <param name="count">The number of items in the list.</param>
        /// <param name="point">The point to look for.</param>
        /// <returns>The index of the particular value.</returns>
        public int FindIndex(IList<double> list, int offset, int count, double point)
        {
            int i = 0;
            // Only List<double> and double[] can be binary searched here; any other IList throws
            // NotSupportedException.
            if (list is List<double>)
            {
                i = (list as List<double>).BinarySearch(offset, count, point, Comparer<double>.Default);
            }
            else if (list is double[])
            {
                i = Array.BinarySearch(list as double[], offset, count, point);
            }
            else
            {
                throw new NotSupportedException();
            }

            if (i < 0)
            {
                i = ~i;
            }
            else if (list[i] == point)
            {
                i++;
            }
            return i;
        }

        /// <summary>
        /// Determines the ratio (fractional portion) of the line segment joining the
        /// point at index and the point at index - 1. 
        /// </summary>
        /// <param name="array">The Freq array</param>
        /// <param name="index">The current index</param>
        /// <param name="point">The point to find</param>
        /// <returns>The ratio (fractional portion) of the line segment joining the
        /// point at index and the point at index - 1</returns>
        private double FindRatio(IList<double> array, int index, double point)
        {
            // Fraction of the way from index-1 to index. Example: 10 to 20 with point 15 gives
            // 0.5. When the two frequencies are equal, the raw difference point - array[index-1]
            // is returned instead.
            double ratioDenominator = array[index] - array[index - 1];
            double ratioNominator = point - array[index - 1];
            if (ratioDenominator != 0d)
            {
                ratioDenominator = ratioNominator / ratioDenominator;
            }
            return ratioDenominator;
        }

        /// <summary>
        /// Linear interpolation of two data points determined as a ratio 
        /// </summary>
        /// <param name="p1">p1 the first point</param>
        /// <param name="p2">p2 the second point</param>
        /// <param name="ratio"> ratio the ratio in terms of a fractional value</param>
        /// <returns>the interpolated value</returns>
        private double LinearInterpolate(double p1, double p2, double ratio)
        {
            // A ratio of 0 gives p1 and 1 gives p2; values outside 0..1 extrapolate.
            return (p1 * (1d - ratio) + p2 * ratio);
        }
    }
}
