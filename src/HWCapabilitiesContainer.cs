/*
 * Collects what the analyzer hardware can do and serves it as read-only values, lists and
 * hashtables. The constructor fills fixed defaults and option-based flags. Bind then looks up
 * hardware objects by name and subscribes handlers to several calibration files. Those handlers
 * overwrite the scalar fields and the TOI breakpoint arrays whenever a row changes. Until that
 * happens, readers get the constructor's zeros, and properties that delegate to an unbound
 * hardware object fall back to fixed defaults. Other code adds DIF, trigger, LO, FFT window and
 * source-port entries through the Add and GetNew methods, and reads the same collections back.
 */
using Agilent.Physics;
using Agilent.SAPhysics;
using Agilent.SAPhysics.Interfaces;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.RealTimeSA;
using Agilent.SAPhysics.ExternalDriverBase;
using Agilent.SAPhysics.ExternalMixerController;
using System;
using System.Collections;
using System.Collections.Generic;
using Keysight.Physics;

namespace HADS
{
    // Container class for Hardware Capabilities - mostly property bags with
    // a little bit of special binding.
    public class HWCapabilitiesContainer : LogicalMeasHW
    {

        #region Data Members -----------------------------------------------------


        // Ideally, this should be read from a CalFile whenever it
        // actually becomes necessary to do so in the SAPhysics thread.
        private const int MAXTOIFREQBREAKS = 20;

        /// <summary>
        /// Because this is a const, its value is compiled into any caller in another assembly, so
        /// changing it means rebuilding those callers too.
        /// </summary>
        public const ulong DefaultMaxCaptureSamples = 268435456; //2^28

        /// <summary>
        /// Builds a new array on every read by walking every SignalInput value and dropping the
        /// ones that do not apply to this instrument. The result depends on the product family, on
        /// RFPreselectorHWPresent and on whether Bind found a front-end switch, so it can change
        /// after Bind or after the setter runs.
        /// </summary>
        public virtual SignalInput[] SignalInputValues
        {
            get
            {
                // Enum.GetValues returns the values sorted by their underlying number, so the
                // returned array keeps that ascending order.
                SignalInput[] tmpInputValues = (SignalInput[])Enum.GetValues(typeof(SignalInput));
                ArrayList tmpWorkingArray = new ArrayList();
                PathModelOptions pathModelOptions = PathModelOptions.Instance;

                foreach (SignalInput type in tmpInputValues)
                {
                    // These outputs and the placeholder values are never offered as inputs,
                    // whatever the hardware.
                    if ((type == SignalInput.Preselected100MHzOut)
                        || (type == SignalInput.Preselected30MHzOut)
                        || (type == SignalInput.Preselected321point4MHzOut)
                        || (type == SignalInput.Preselected64MHzOut)
                        || (type == SignalInput.Unused)
                        || (type == SignalInput.ArbitraryPath))
                    {
                        continue;
                    }
                    else if (((int)type >= 21) && ((int)type <= 34))
                    {
                        // Any value whose integer is from 21 through 34 inclusive is dropped by
                        // number, not by name, so renumbering the enum changes which inputs
                        // disappear here.
                        continue;
                    }
                    // The test path is listed only after something sets RFPreselectorHWPresent to
                    // true; the constructor starts it at false and nothing in this class sets it
                    // otherwise.
                    if ((type == SignalInput.ExternalMixerTestPath) && (!m_RFPreselectorHWPresent))
                    {
                        continue;
                    }
                    if ((type == SignalInput.ExternalMixerY) ||
                        (type == SignalInput.ExternalMixer2) ||
                        (type == SignalInput.ExternalMixer3))
                    {
                        // These three mixer inputs survive only when the product family string is
                        // an exact, case-sensitive match for the one tested here.
                        if (!pathModelOptions.ProductFamily.Equals("EXT"))
                        {
                            continue;
                        }
                    }
                    // For the two families named here SecondInput is always listed. Any other
                    // family lists it only when Bind found a front-end switch. The continue stops
                    // the general Add below from adding it a second time.
                    if (type == SignalInput.SecondInput)
                    {
                        if ((pathModelOptions.ProductFamily.Equals("CXA"))
                            || (pathModelOptions.ProductFamily.Equals("MXE")))
                        {
                            tmpWorkingArray.Add(type);
                        }
                        else if (m_VWFrontEndSwitch != null)
                        {
                            tmpWorkingArray.Add(type);
                        }
                        continue;
                    }
                    tmpWorkingArray.Add(type);
                }
                // ToArray with an element type yields a real SignalInput[], which is why the cast
                // succeeds; an ArrayList with no matches gives an empty array.
                return (SignalInput[])tmpWorkingArray.ToArray(typeof(SignalInput));
            }
        }

        /// <summary>
        /// Returns a fresh list on each read, so callers may change it freely. Normal is always
        /// first. The other shifts are nested, so each needs the ones before it. For example, the
        /// matching family with a front-end switch but no MoMux route gives Normal, LowShift,
        /// HighImage.
        /// </summary>
        public virtual List<ImageShiftFrequency> ImageShiftTypes
        {
            get
            {
                List<ImageShiftFrequency> FrequencyShiftList = new List<ImageShiftFrequency>();

                FrequencyShiftList.Add(ImageShiftFrequency.Normal);

                if (m_PathModelOptions.ProductFamily.Equals("UXA"))
                {
                    FrequencyShiftList.Add(ImageShiftFrequency.LowShift);

                    if (m_VWFrontEndSwitch != null)
                    {
                        FrequencyShiftList.Add(ImageShiftFrequency.HighImage);

                        if (m_moMuxSignalRoute != null)
                        {
                            FrequencyShiftList.Add(ImageShiftFrequency.MMW);
                        }
                    }
                }

                return FrequencyShiftList;
            }
        }

        /// <summary>
        /// Filled from the HWCapabilities calibration row; it stays 0 until that row's change event
        /// fires, and 0 is the marker the constructor uses for not yet initialized.
        /// </summary>
        public virtual double MinFreq
        {
            get
            {
                return m_MinFreq;
            }
        }
        public virtual double MaxFreq
        {
            get
            {
                return m_MaxFreq;
            }
        }

        /// <summary>
        /// Falls back to 14 bits when Bind found no frequency-reference container, so callers
        /// always get a usable width.
        /// </summary>
        public virtual int RefTimebaseDACBitness
        {
            get
            {
                int refTimebaseDACBitness = 14;
                if (m_FreqRefCapabilitiesContainer != null)
                {
                    refTimebaseDACBitness = m_FreqRefCapabilitiesContainer.RefTimebaseDACBitness;
                }
                return refTimebaseDACBitness;
            }
        }
        /// <summary>
        /// Reports false when no frequency-reference container is bound.
        /// </summary>
        public virtual bool IsExtRefLockBWPathWideAvailable
        {
            get
            {
                bool isExtRefLockBWPathWideAvailable = false;
                if (m_FreqRefCapabilitiesContainer != null)
                {
                    isExtRefLockBWPathWideAvailable = m_FreqRefCapabilitiesContainer.IsExtRefLockBWPathWideAvailable;
                }
                return isExtRefLockBWPathWideAvailable;
            }
        }

        /// <summary>
        /// Returns 0 when the frequency-reference container is missing, so a 0 can mean either no
        /// container or a real zero limit.
        /// </summary>
        public virtual double MinExtRefFreq
        {
            get
            {
                if (m_FreqRefCapabilitiesContainer != null)
                {
                    double minExtRefFreq = 0;
                    minExtRefFreq = m_FreqRefCapabilitiesContainer.MinExtRefFreq;
                    return minExtRefFreq;
                }
                return 0;
            }
        }
        /// <summary>
        /// Returns 0 when the frequency-reference container is missing, the same fallback as
        /// MinExtRefFreq.
        /// </summary>
        public virtual double MaxExtRefFreq
        {
            get
            {
                if (m_FreqRefCapabilitiesContainer != null)
                {
                    double maxExtRefFreq = 0;
                    maxExtRefFreq = m_FreqRefCapabilitiesContainer.MaxExtRefFreq;
                    return maxExtRefFreq;
                }
                return 0;
            }
        }

        /// <summary>
        /// Returns null, not an empty array, when no frequency-reference container is bound, so
        /// callers must check for null before iterating.
        /// </summary>
        public virtual FrequencyReferenceType[] FreqRefTypes
        {
            get
            {
                if (m_FreqRefCapabilitiesContainer != null)
                {
                    FrequencyReferenceType[] freqRefTypes = null;
                    freqRefTypes = m_FreqRefCapabilitiesContainer.RefFreqSource;
                    return freqRefTypes;
                }
                return null;
            }
        }

        /// <summary>
        /// Both flat IF bandwidth limits come from the HWCapabilities row and read 0 before it
        /// arrives.
        /// </summary>
        public virtual double MinIFBWFlat
        {
            get
            {
                return m_MinIFBWFlat;
            }
        }
        public virtual double MaxIFBWFlat
        {
            get
            {
                return m_MaxIFBWFlat;
            }
        }

        public virtual double MaxRFInputLevel
        {
            get
            {
                return m_MaxRFInputLevel;
            }
        }

        /// <summary>
        /// Set only by the constructor from the option check; calibration rows do not change it.
        /// </summary>
        public virtual bool ACInputCoupling
        {
            get
            {
                return m_ACInputCoupling;
            }
        }

        public virtual bool DCInputCoupling
        {
            get
            {
                return m_DCInputCoupling;
            }
        }

        /// <summary>
        /// The three mechanical attenuator values come from the calibration row. MechAttenPresent,
        /// not these values, says whether the attenuator exists.
        /// </summary>
        public virtual double MechAttenMinInDB
        {
            get
            {
                return m_MinMechAtten;
            }
        }
        public virtual double MechAttenMaxInDB
        {
            get
            {
                return m_MaxMechAtten;
            }
        }
        public virtual double MechAttenStepInDB
        {
            get
            {
                return m_MechAttenStep;
            }
        }
        /// <summary>
        /// Presence and the range, step and frequency limit all come from the same calibration row,
        /// so they change together when the row is refreshed.
        /// </summary>
        public virtual bool ElecAttenPresent
        {
            get
            {
                return m_EAtten;
            }
        }
        public virtual double ElecAttenMinInDB
        {
            get
            {
                return m_MinEAtten;
            }
        }
        public virtual double ElecAttenMaxInDB
        {
            get
            {
                return m_MaxEAtten;
            }
        }
        public virtual double ElecAttenStepInDB
        {
            get
            {
                return m_EAttenStep;
            }
        }
        public virtual double EAttenMaxFreq
        {
            get
            {
                return m_EAttenMaxFreq;
            }
        }

        /// <summary>
        /// The preamp flag and its frequency limits come from the calibration row. The dB figures
        /// below come instead from the bound front-end container.
        /// </summary>
        public virtual bool RFPreampPresent
        {
            get
            {
                return m_RFPreamp;
            }
        }
        public virtual double RFPreampMaxFreq
        {
            get
            {
                return m_RFPreampMaxFreq;
            }
        }
        public virtual double RFPreampMinFreq
        {
            get
            {
                return m_RFPreampMinFreq;
            }
        }
        public virtual double RFPreampRFPreselMinFreq
        {
            get
            {
                return m_RFPreampRFPreselMinFreq;
            }
        }

        /// <summary>
        /// This getter and the next two return 0 when Bind found no front-end capabilities
        /// container.
        /// </summary>
        public virtual double RFPreampMinInDB
        {
            get
            {
                double RFPreampMinIndB = 0;
                if (m_FECapabilitiesContainer != null)
                {
                    RFPreampMinIndB = m_FECapabilitiesContainer.RFPreampMinInDB;
                }
                return RFPreampMinIndB;
            }
        }
        public virtual double RFPreampMaxInDB
        {
            get
            {
                double RFPreampMaxIndB = 0;
                if (m_FECapabilitiesContainer != null)
                {
                    RFPreampMaxIndB = m_FECapabilitiesContainer.RFPreampMaxInDB;
                }
                return RFPreampMaxIndB;
            }
        }
        public virtual double RFPreampStepInDB
        {
            get
            {
                double RFPreampStepIndB = 0;
                if (m_FECapabilitiesContainer != null)
                {
                    RFPreampStepIndB = m_FECapabilitiesContainer.RFPreampStepInDB;
                }
                return RFPreampStepIndB;
            }
        }

        /// <summary>
        /// The microwave preamp flag and its top frequency come from the calibration row; its dB
        /// range and step are delegated to the front-end container.
        /// </summary>
        public virtual bool UWPreampPresent
        {
            get
            {
                return m_UWPreamp;
            }
        }
        public virtual double UWPreampMaxFreq
        {
            get
            {
                return m_UWPreampMaxFreq;
            }
        }

        /// <summary>
        /// This getter and the next two return 0 dB when the front-end container is absent.
        /// </summary>
        public virtual double UWPreampMinInDB
        {
            get
            {
                double UWPreampMinIndB = 0;
                if (m_FECapabilitiesContainer != null)
                {
                    UWPreampMinIndB = m_FECapabilitiesContainer.UWPreampMinInDB;
                }
                return UWPreampMinIndB;
            }
        }
        public virtual double UWPreampMaxInDB
        {
            get
            {
                double UWPreampMaxIndB = 0;
                if (m_FECapabilitiesContainer != null)
                {
                    UWPreampMaxIndB = m_FECapabilitiesContainer.UWPreampMaxInDB;
                }
                return UWPreampMaxIndB;
            }
        }
        public virtual double UWPreampStepInDB
        {
            get
            {
                double UWPreampStepIndB = 0;
                if (m_FECapabilitiesContainer != null)
                {
                    UWPreampStepIndB = m_FECapabilitiesContainer.UWPreampStepInDB;
                }
                return UWPreampStepIndB;
            }
        }

        /// <summary>
        /// With no AifStepGain bound, the IF gain defaults here and in the next two getters
        /// describe a range of 0 to 10 dB in a single 10 dB step.
        /// </summary>
        public virtual double IFGainMinInDB
        {
            get
            {
                double IFGainMinIndB = 0;
                if (m_AifStepGain != null)
                {
                    IFGainMinIndB = m_AifStepGain.MinValueInDB;
                }
                return IFGainMinIndB;
            }
        }
        public virtual double IFGainMaxInDB
        {
            get
            {
                double IFGainMaxIndB = 10;
                if (m_AifStepGain != null)
                {
                    IFGainMaxIndB = m_AifStepGain.MaxValueInDB;
                }
                return IFGainMaxIndB;
            }
        }

        public virtual double IFGainStepInDB
        {
            get
            {
                double IFGainStepIndB = 10;
                if (m_AifStepGain != null)
                {
                    IFGainStepIndB = m_AifStepGain.StepValueInDB;
                }
                return IFGainStepIndB;
            }
        }

        /// <summary>
        /// On simulated hardware the answer comes from an installed-option check and the front-end
        /// container is ignored. On real hardware it comes from the container, and is false when
        /// none is bound.
        /// </summary>
        public virtual bool PreselectorBypassPresent
        {
            get
            {
                bool preselBypassPresent = false;
                if (SimulatedHardware)
                {
                    preselBypassPresent = PathModelOptions.Instance.IsOption("MPB");
                }
                else if (m_FECapabilitiesContainer != null)
                {
                    preselBypassPresent = m_FECapabilitiesContainer.PreselectorBypassPresent;
                }
                return preselBypassPresent;
            }
        }

        /// <summary>
        /// Unlike the bypass checks, this one has no simulated-hardware branch, so it is false in
        /// simulation unless a front-end container is bound.
        /// </summary>
        public virtual bool PreselectorPresent
        {
            get
            {
                bool preselectorPresent = false;
                if (m_FECapabilitiesContainer != null)
                {
                    preselectorPresent = m_FECapabilitiesContainer.PreselectorPresent;
                }
                return preselectorPresent;
            }
        }

        /// <summary>
        /// Uses the same simulated-versus-real split as PreselectorBypassPresent, with a different
        /// option code in simulation.
        /// </summary>
        public virtual bool LowBandSwitchBypassPresent
        {
            get
            {
                bool lowBandSwitchBypassPresent = false;
                if (SimulatedHardware)
                {
                    lowBandSwitchBypassPresent = PathModelOptions.Instance.IsOption("LNP");
                }
                else if (m_FECapabilitiesContainer != null)
                {
                    lowBandSwitchBypassPresent = m_FECapabilitiesContainer.LowBandSwitchBypassPresent;
                }
                return lowBandSwitchBypassPresent;
            }
        }

        /// <summary>
        /// Hard-coded to false; GetAttenuatorList copies this value into the mechanical
        /// attenuator's Bypass entry.
        /// </summary>
        public virtual bool MechanicalAttenuatorBypassPresent
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// The automatic front-end gain values below fall back to fixed figures when no front-end
        /// container is bound: step 0.0, Max 12, Min -44.
        /// </summary>
        public virtual bool AutoFeGainPresent
        {
            get
            {
                bool autoFeGainPresent = false;
                if (m_FECapabilitiesContainer != null)
                {
                    autoFeGainPresent = m_FECapabilitiesContainer.AutoFeGainPresent;
                }
                return autoFeGainPresent;
            }
        }
        public virtual double AutoFeGainStepInDB
        {
            get
            {
                double autoFeGainStepInDB = 0.0;
                if (m_FECapabilitiesContainer != null)
                {
                    autoFeGainStepInDB = m_FECapabilitiesContainer.AutoFeGainStepInDB;
                }
                return autoFeGainStepInDB;
            }
        }
        public virtual double AutoFeGainMax
        {
            get
            {
                double autoFeGainMax = 12;
                if (m_FECapabilitiesContainer != null)
                {
                    autoFeGainMax = m_FECapabilitiesContainer.AutoFeGainMax;
                }
                return autoFeGainMax;
            }
        }
        public virtual double AutoFeGainMin
        {
            get
            {
                double autoFeGainMin = -44;
                if (m_FECapabilitiesContainer != null)
                {
                    autoFeGainMin = m_FECapabilitiesContainer.AutoFeGainMin;
                }
                return autoFeGainMin;
            }
        }

        public virtual bool AutoRfRangePresent
        {
            get
            {
                bool autoRfRangePresent = false;
                if (m_FECapabilitiesContainer != null)
                {
                    autoRfRangePresent = m_FECapabilitiesContainer.AutoRfRangePresent;
                }
                return autoRfRangePresent;
            }
        }

        /// <summary>
        /// With no front-end container, these report absent, with a 1.0 dB step and the fixed
        /// fallback limits shown in the next two getters.
        /// </summary>
        public virtual bool FeElectAttenuatorPresent
        {
            get
            {
                bool feElectAttenuatorPresent = false;
                if (m_FECapabilitiesContainer != null)
                {
                    feElectAttenuatorPresent = m_FECapabilitiesContainer.FeElectAttenuatorPresent;
                }
                return feElectAttenuatorPresent;
            }
        }
        public virtual double FeElectAttenuatorStepInDB
        {
            get
            {
                double feElectAttenuatorStepInDB = 1.0;
                if (m_FECapabilitiesContainer != null)
                {
                    feElectAttenuatorStepInDB = m_FECapabilitiesContainer.FeElectAttenuatorStepInDB;
                }
                return feElectAttenuatorStepInDB;
            }
        }
        public virtual double FeElectAttenuatorMax
        {
            get
            {
                double feElectAttenuatorMax = -34.0;
                if (m_FECapabilitiesContainer != null)
                {
                    feElectAttenuatorMax = m_FECapabilitiesContainer.FeElectAttenuatorMax;
                }
                return feElectAttenuatorMax;
            }
        }
        public virtual double FeElectAttenuatorMin
        {
            get
            {
                double feElectAttenuatorMin = -3.0;
                if (m_FECapabilitiesContainer != null)
                {
                    feElectAttenuatorMin = m_FECapabilitiesContainer.FeElectAttenuatorMin;
                }
                return feElectAttenuatorMin;
            }
        }

        /// <summary>
        /// A plain settable flag: the constructor clears it and only outside callers set it. The
        /// same applies to the two IF output flags that follow.
        /// </summary>
        public virtual bool AuxIFOutPresent
        {
            get
            {
                return m_AuxIFOutPresent;
            }
            set
            {
                m_AuxIFOutPresent = value;
            }
        }

        public virtual bool WidebandIFOutPresent
        {
            get
            {
                return m_WidebandIFOutPresent;
            }
            set
            {
                m_WidebandIFOutPresent = value;
            }
        }

        public virtual bool IF1GHzOutPresent
        {
            get
            {
                return m_IF1GHzOutPresent;
            }
            set
            {
                m_IF1GHzOutPresent = value;
            }
        }

        /// <summary>
        /// True exactly when Bind found a ToronadoVideoOut object.
        /// </summary>
        public virtual bool AnalogOutPresent
        {
            get
            {
                bool analogOutPresent = false;
                if (m_ToronadoVideoOut != null)
                {
                    analogOutPresent = true;
                }
                return analogOutPresent;
            }
        }
        /// <summary>
        /// False with no video-out object. Otherwise it is the inverse of that object's
        /// isT2Hardware flag.
        /// </summary>
        public virtual bool SVideoOnlyAvailable
        {
            get
            {
                bool sVideoOnlyPresent = false;
                if (m_ToronadoVideoOut != null)
                {
                    sVideoOnlyPresent = !m_ToronadoVideoOut.isT2Hardware;
                }
                return sVideoOnlyPresent;
            }
        }
        /// <summary>
        /// Delegates to the bound synthesizer and reports false before Bind or when no synthesizer
        /// was found.
        /// </summary>
        public virtual bool ExternalMixingSupported
        {
            get
            {
                bool isExternalMixingSupported = false;
                if (m_Synthesizer != null)
                {
                    isExternalMixingSupported = m_Synthesizer.ExternalMixingSupported;
                }
                return isExternalMixingSupported;
            }
        }

        /// <summary>
        /// Both fast-power flags are set only by the constructor from option checks; nothing later
        /// clears or sets them.
        /// </summary>
        public virtual bool FastPowerEnabled
        {
            get
            {
                return m_fastPowerEnabled;
            }
        }

        public virtual bool HwAcceleratedFastPowerEnabled
        {
            get
            {
                return m_hwAcceleratedFastPowerEnabled;
            }
        }

        /// <summary>
        /// Raw enable flag from the calibration row. BBIQHWPresent further requires both gain
        /// objects.
        /// </summary>
        public virtual bool BBIQHwEnabled
        {
            get
            {
                return m_BBIQHwEnabled;
            }
        }
        public virtual bool BBIQHWPresent
        {
            get
            {
                return ((m_BBIQGainI != null) &&
                        (m_BBIQGainQ != null) &&
                        (m_BBIQHwEnabled));
            }
        }
        public virtual double BBIQGainIMin
        {
            get
            {
                double BBIQGainIMin = 0;
                if (m_BBIQGainI != null)
                {
                    BBIQGainIMin = m_BBIQGainI.MinValue;
                }
                return BBIQGainIMin;
            }
        }
        public virtual double BBIQGainIMax
        {
            get
            {
                double BBIQGainIMax = 0;
                if (m_BBIQGainI != null)
                {
                    BBIQGainIMax = m_BBIQGainI.MaxValue;
                }
                return BBIQGainIMax;
            }
        }
        public virtual double BBIQGainIMultiplier
        {
            get
            {
                double BBIQGainIMultiplier = 0;
                if (m_BBIQGainI != null)
                {
                    BBIQGainIMultiplier = m_BBIQGainI.Multiplier;
                }
                return BBIQGainIMultiplier;
            }
        }

        public virtual double BBIQGainQMin
        {
            get
            {
                double BBIQGainQMin = 0;
                if (m_BBIQGainQ != null)
                {
                    BBIQGainQMin = m_BBIQGainQ.MinValue;
                }
                return BBIQGainQMin;
            }
        }
        public virtual double BBIQGainQMax
        {
            get
            {
                double BBIQGainQMax = 0;
                if (m_BBIQGainQ != null)
                {
                    BBIQGainQMax = m_BBIQGainQ.MaxValue;
                }
                return BBIQGainQMax;
            }
        }
        public virtual double BBIQGainQMultiplier
        {
            get
            {
                double BBIQGainQMultiplier = 0;
                if (m_BBIQGainQ != null)
                {
                    BBIQGainQMultiplier = m_BBIQGainQ.Multiplier;
                }
                return BBIQGainQMultiplier;
            }
        }

        public virtual double MinBBIQ1ChBW
        {
            get
            {
                return m_MinBBIQ1ChBW;
            }
        }
        public virtual double MaxBBIQ1ChBW
        {
            get
            {
                return m_MaxBBIQ1ChBW;
            }
        }

        /// <summary>
        /// All the internal tracking-generator values come from the calibration row and are 0 or
        /// false until it arrives.
        /// </summary>
        public virtual bool InternalTGState
        {
            get
            {
                return m_InternalTGState;
            }
        }
        public virtual bool InternalTGRFOn
        {
            get
            {
                return m_InternalTGRFOn;
            }
        }
        public virtual double MinInternalTGOutputLevel
        {
            get
            {
                return m_MinInternalTGOutputLevel;
            }
        }
        public virtual double MaxInternalTGOutputLevel
        {
            get
            {
                return m_MaxInternalTGOutputLevel;
            }
        }
        public virtual int MinInternalTGAtten
        {
            get
            {
                return m_MinInternalTGAtten;
            }
        }
        public virtual int MaxInternalTGAtten
        {
            get
            {
                return m_MaxInternalTGAtten;
            }
        }
        public virtual double MinInternalTGFreq
        {
            get
            {
                return m_MinInternalTGFreq;
            }
        }
        public virtual double MaxInternalTGFreq
        {
            get
            {
                return m_MaxInternalTGFreq;
            }
        }
        public virtual double MinInternalTGSweepTime
        {
            get
            {
                return m_MinInternalTGSweepTime;
            }
        }
        public virtual double MaxInternalTGSweepTime
        {
            get
            {
                return m_MaxInternalTGSweepTime;
            }
        }
        public virtual int MinInternalTGDACValue
        {
            get
            {
                return m_MinInternalTGDACValue;
            }
        }
        public virtual int MaxInternalTGDACValue
        {
            get
            {
                return m_MaxInternalTGDACValue;
            }
        }
        public virtual double TGCutOffPoint
        {
            get
            {
                return m_TGCutOffPoint;
            }
        }

        public virtual double LOOverSweptLimitFreq
        {
            get
            {
                return m_LOOverSweptLimitFreq;
            }
        }
        /// <summary>
        /// Decided by the product family in the constructor; false also when no option object was
        /// available there.
        /// </summary>
        public virtual bool Trigger2Present
        {
            get
            {
                return m_Trigger2Present;
            }
        }

        /// <summary>
        /// The constructor sets this from family and options, and Bind can only clear it when no
        /// MechAttenuator hardware exists. Nothing sets it back to true.
        /// </summary>
        public virtual bool MechAttenPresent
        {
            get
            {
                return m_MechAttenPresent;
            }
        }

        public virtual bool TGPresent
        {
            get
            {
                return m_TGPresent;
            }
            set
            {
                m_TGPresent = value;
            }
        }

        /// <summary>
        /// True once Bind has found an RFIOControl object.
        /// </summary>
        public virtual bool RFIOControlPresent
        {
            get
            {
                return (m_RFIOControl != null);
            }
        }

        /// <summary>
        /// Writing this changes whether SignalInputValues offers the external mixer test path.
        /// </summary>
        public virtual bool RFPreselectorHWPresent
        {
            get
            {
                return m_RFPreselectorHWPresent;
            }
            set
            {
                m_RFPreselectorHWPresent = value;
            }
        }

        /// <summary>
        /// The getter returns the stored array itself, so changing its elements changes what every
        /// later reader sees.
        /// </summary>
        public virtual string[] RFPreselectorFilterFreqRange
        {
            get
            {
                return m_RFPreselFilterFreqRange;
            }
            set
            {
                m_RFPreselFilterFreqRange = value;
            }
        }

        public virtual double MaxRfPreselFrequency
        {
            get
            {
                return m_MaxRfPreselFrequency;
            }
        }

        /// <summary>
        /// Driven only by row 1 of the cf124 file; see cf124RowChanged.
        /// </summary>
        public virtual bool NFECalFilesCalibrated
        {
            get
            {
                return m_NFECalFilesCalibrated;
            }
        }
        /// <summary>
        /// Null before Bind or when the hardware manager had no such container.
        /// </summary>
        public FrequencyRefCapabilitiesContainer FrequencyRefCapabilities
        {
            get
            {
                return m_FreqRefCapabilitiesContainer;
            }
        }

        /// <summary>
        /// Returns the live list that AddRtsaWindow appends to, not a copy.
        /// </summary>
        public ArrayList RTSAWindows
        {
            get { return m_RtsaWindows; }
        }

        public ArrayList FMTWindows
        {
            get { return m_FmtWindows; }
        }
        /// <summary>
        /// Reads false when no chirp configuration is bound, and a write is silently dropped in
        /// that case, so a set followed by a get can disagree.
        /// </summary>
        public virtual bool ChirpSweepEnabled
        {
            get
            {
                bool isChirpSweepEnabled = false;
                if (m_ChirpSweepConfig != null)
                {
                    isChirpSweepEnabled = m_ChirpSweepConfig.UseChirpFilter;
                }
                return isChirpSweepEnabled;
            }
            set
            {
                if (m_ChirpSweepConfig != null)
                {
                    m_ChirpSweepConfig.UseChirpFilter = value;
                }
            }
        }
        #endregion Data Members --------------------------------------------------
        #region Internal Source Data Members -------------------------------------

        /// <summary>
        /// Internal source capability fields. They start as false, zero or empty and change only
        /// through the public setters and AddSourceOutputPort.
        /// </summary>
        private bool m_InternalSourcePresent;
        private UInt64 m_SourceArbMemorySizeBytes = 0;
        private double m_SourceArbSampleRateMaximum = 0;
        private bool m_SourceListSequence = false;
        private bool m_SourcePowerSearch = false;
        /// <summary>
        /// Keyed by output port, each value a small Hashtable of that port's limits.
        /// </summary>
        private Hashtable m_SourceOutputPorts;
        private bool m_SourceRepeatSupported = false;
        private bool m_SourceRuntimeScalingSupported = false;

        #endregion Source Data Members -------------------------------------------

        /// <summary>
        /// Sets every field to a known starting value, then derives the presence and coupling flags
        /// from the product family and installed options. The collections are created here so the
        /// Add methods work before Bind.
        /// </summary>
        public HWCapabilitiesContainer()
        {

            PathModelOptions optionGetter = PathModelOptions.Instance;

            //Invalid setting to indicate PropertyBag not initialized
            m_MinFreq = 0;
            m_MaxFreq = 0;
            m_MinIFBWFlat = 0;
            m_MaxIFBWFlat = 0;
            m_MaxRFInputLevel = 0;
            // Provisional; when the option object exists, the mmWave check below overwrites it.
            m_ACInputCoupling = true;
            m_EAtten = false;
            m_EAttenMaxFreq = 0;
            m_RFPreamp = false;
            m_RFPreampMaxFreq = 0;
            m_RFPreampMinFreq = 0;
            m_RFPreampRFPreselMinFreq = 0;
            m_UWPreamp = false;
            m_UWPreampMaxFreq = 0;
            m_BBIQHwEnabled = false;
            m_MinBBIQ1ChBW = 0;
            m_MaxBBIQ1ChBW = 0;
            m_InternalTGState = false;
            m_InternalTGRFOn = false;
            m_MinInternalTGOutputLevel = 0;
            m_MaxInternalTGOutputLevel = 0;
            m_MinInternalTGAtten = 0;
            m_MaxInternalTGAtten = 0;
            m_MinInternalTGFreq = 0;
            m_MaxInternalTGFreq = 0;
            m_MinInternalTGSweepTime = 0;
            m_MaxInternalTGSweepTime = 0;
            m_MinInternalTGDACValue = 0;
            m_MaxInternalTGDACValue = 0;
            m_TGCutOffPoint = 0;
            m_LOOverSweptLimitFreq = 0;
            m_MaxRfPreselFrequency = 0;
            m_AuxIFOutPresent = false;
            m_WidebandIFOutPresent = false;
            m_IF1GHzOutPresent = false;
            m_TGPresent = false;
            m_RFPreselectorHWPresent = false;
            m_fastPowerEnabled = false;
            m_hwAcceleratedFastPowerEnabled = false;

            // Tune-and-listen and PXI trigger can later be replaced by the calibration row, but
            // socket transfer stays true because nothing else in this class writes it.
            m_IsTuneAndListenSupported = true;
            m_PxiTriggerSuppported = false;
            m_SocketDataTransferSupported = true;

            m_DIFCapabilities = new ArrayList();
            m_TrigCapabilities = new ArrayList();

            // When no option object is available, mechanical attenuator, TRIG 2 and DC coupling
            // stay false and AC coupling stays true.
            if (optionGetter != null)
            {
                if (optionGetter.ProductFamily.Equals("CXA"))
                {
                    // For this family the mechanical attenuator exists only with one of these
                    // three options; DC coupling below uses the same three-option test.
                    if (optionGetter.IsOption("513") || optionGetter.IsOption("514") || optionGetter.IsOption("526"))
                    {
                        m_MechAttenPresent = true;
                    }
                    else
                    {
                        m_MechAttenPresent = false;
                    }
                    //CXA never has a TRIG 2
                    m_Trigger2Present = false;
                }
                else if (optionGetter.ProductFamily.Equals("CXA_m"))
                {
                    //CXA Millimeter never has a TRIG 2
                    m_Trigger2Present = false;

                    // CXA Millimeter always has mech atten
                    m_MechAttenPresent = true;
                }
                else
                {
                    // Every family not matched above gets both TRIG 2 and a mechanical attenuator,
                    // though Bind may still clear the attenuator flag.
                    m_Trigger2Present = true;
                    m_MechAttenPresent = true;
                }

                if (optionGetter.HasmmWaveOption())
                {
                    m_ACInputCoupling = false;
                }
                else
                {
                    m_ACInputCoupling = true;
                }

                if (optionGetter.ProductFamily.Equals("CXA"))
                {
                    if (optionGetter.IsOption("513") || optionGetter.IsOption("514") || optionGetter.IsOption("526"))
                    {
                        m_DCInputCoupling = true;
                    }
                    else
                    {
                        m_DCInputCoupling = false;
                    }
                }
                else
                {
                    m_DCInputCoupling = true;
                }

                // The option checks only ever set these flags to true; they start false above.
                if (optionGetter.IsOption("FP1"))
                {
                    m_fastPowerEnabled = true;
                }

                if (optionGetter.IsOption("FP2"))
                {
                    m_hwAcceleratedFastPowerEnabled = true;
                }
            }

            // Built once here from the family, so later reads of MixingModesAvailable see this
            // fixed list. ImageShiftTypes instead recomputes its list and also depends on bound
            // hardware.
            m_MixingModesAvailable = new ArrayList();
            m_MixingModesAvailable.Add(ImageShiftFrequency.Normal);
            // Runs outside the null check above and reads m_PathModelOptions rather than
            // optionGetter.
            if (AlternateMixingModeAvailable())
            {
                m_MixingModesAvailable.Add(ImageShiftFrequency.LowShift);
            }

            m_LowBandExtendSupported = false;

            // Five parallel zero-filled arrays of 20 entries; the TOI row handlers fill index i
            // from calibration row i+1, so every array describes the same breakpoint at the same
            // index.
            m_TOIFrequencies = new double[MAXTOIFREQBREAKS];
            m_TOIRFPathNormal = new double[MAXTOIFREQBREAKS];
            m_TOIRFPathEAttenOrPreselectorBypass = new double[MAXTOIFREQBREAKS];
            m_TOIRFPathPreamp = new double[MAXTOIFREQBREAKS];
            m_TOIRFPathPreampAndPreselectorBypass = new double[MAXTOIFREQBREAKS];

            // The argument is only an initial capacity; AddLOCapabilities can add any number of
            // keys.
            m_SynthCapabilities = new Hashtable(2);

            m_RtsaWindows = new ArrayList();
            m_FmtWindows = new ArrayList();

            m_SourceOutputPorts = new Hashtable(8);
        }
        /// <summary>
        /// Bind - Bind this container to the HADS system
        /// </summary>
        /// <param name="hwMgr">Access to the container hardware/component classes</param>
        public override void Bind(HardwareManager hwMgr)
        {

            // Each lookup uses as, so a missing or differently typed hardware entry becomes null
            // and the dependent properties fall back to their defaults instead of throwing.
            m_AifStepGain = hwMgr.GetHardware("AifStepGain") as Gain;
            m_BBIQGainI = hwMgr.GetHardware("BBIQGainI") as GainRatio;
            m_BBIQGainQ = hwMgr.GetHardware("BBIQGainQ") as GainRatio;
            m_RFIOControl = hwMgr.GetHardware("RFIOControl") as RFIOControl;
            m_ListSeqGenerator = hwMgr.GetHardware("SacqListSeqGenerator") as HADS.SigAcq.SacqListSeqGenerator;
            m_ToronadoVideoOut = hwMgr.GetHardware("ToronadoVideoOut") as ToronadoVideoOut;
            m_FECapabilitiesContainer = hwMgr.GetHardware("FECapabilitiesContainer") as FECapabilitiesContainer;
            m_FreqRefCapabilitiesContainer = hwMgr.GetHardware("FrequencyRefCapabilitiesContainer") as FrequencyRefCapabilitiesContainer;
            m_Synthesizer = hwMgr.GetHardware("Synthesizer") as Synthesizer;
            m_NarrowBandAifSignalRoute = hwMgr.GetHardware("AifSignalRoute") as AifSignalRoute;
            m_MediumBandAifSignalRoute = hwMgr.GetHardware("MediumBandAifSignalRoute") as AifSignalRoute;
            m_WideBandAifSignalRoute = hwMgr.GetHardware("WideBandAifSignalRoute") as AifSignalRoute;
            m_AuxWideBandAifSignalRoute = hwMgr.GetHardware("AuxWideBandAifSignalRoute") as AifSignalRoute;
            m_ChirpSweepConfig = hwMgr.GetHardware("ChirpSweepConfig") as HADS.SigAcq.ChirpSweepConfig;
            m_VWFrontEndSwitch = hwMgr.GetHardware("VWFrontEndSwitch") as BasicSwitch;
            m_VWMechAtten = hwMgr.GetHardware("ShastaMechanicalAttenuator") as Gain;
            m_moMuxSignalRoute = hwMgr.GetHardware("MoMuxSignalRoute") as MoMuxSignalRoute;

            // Can only turn the constructor's flag off; a later Bind with the attenuator present
            // does not turn it back on.
            if (hwMgr.GetHardware("MechAttenuator") == null)
            {
                m_MechAttenPresent = false;
            }

            // Subscribing means values arrive only when the cal file raises ItemChanged. Calling
            // Bind twice attaches every handler twice, and because the handlers assign values,
            // repeated calls write the same values again.
            HwCapabilitiesCalFile calHwCapabilities = AlignDataFactory.Instance.GetCalFile("HWCapabilities") as HwCapabilitiesCalFile;
            if (calHwCapabilities != null)
            {
                calHwCapabilities.ItemChanged += HWCapabilitiesRowChanged;
            }

            // Each of the five TOI files feeds one of the five parallel arrays that GetTOIData
            // interleaves.
            BasicCalFile calTOIFrequencies = AlignDataFactory.Instance.GetCalFile("TOIFrequencies") as BasicCalFile;
            if (calTOIFrequencies != null)
            {
                calTOIFrequencies.ItemChanged += TOIFrequenciesRowChanged;
            }

            calTOIFrequencies = AlignDataFactory.Instance.GetCalFile("TOIRFPathNormal") as BasicCalFile;
            if (calTOIFrequencies != null)
            {
                calTOIFrequencies.ItemChanged += TOIRFPathNormalRowChanged;
            }

            calTOIFrequencies = AlignDataFactory.Instance.GetCalFile("TOIRFPathEAttenOrPreselectorBypass") as BasicCalFile;
            if (calTOIFrequencies != null)
            {
                calTOIFrequencies.ItemChanged += TOIRFPathEAttenOrPreselectorBypassRowChanged;
            }

            calTOIFrequencies = AlignDataFactory.Instance.GetCalFile("TOIRFPathPreamp") as BasicCalFile;
            if (calTOIFrequencies != null)
            {
                calTOIFrequencies.ItemChanged += TOIRFPathPreampRowChanged;
            }

            calTOIFrequencies = AlignDataFactory.Instance.GetCalFile("TOIRFPathPreampAndPreselectorBypass") as BasicCalFile;
            if (calTOIFrequencies != null)
            {
                calTOIFrequencies.ItemChanged += TOIRFPathPreampAndPreselectorBypassRowChanged;
            }
            // The same local variable is reused for this file and the next; each only hooks its
            // own handler when the file exists.
            calTOIFrequencies = AlignDataFactory.Instance.GetCalFile("cf124") as BasicCalFile;
            if (calTOIFrequencies != null)
            {
                calTOIFrequencies.ItemChanged += cf124RowChanged;
            }

            calTOIFrequencies = AlignDataFactory.Instance.GetCalFile("MixingBandBreakExtension") as BasicCalFile;
            if (calTOIFrequencies != null)
            {
                calTOIFrequencies.ItemChanged += MixingBandBreaksExtensionRowChanged;
            }
        }
        #region Public Methods --------------------------------------------------
        // Trigger Capabilities Container
        public Hashtable[] GetAllTriggerCapabilities()
        {
            int i = 0;
            Hashtable[] TrigCaps = new Hashtable[m_TrigCapabilities.Count];
            foreach (TriggerCapabilitiesContainer ctr in m_TrigCapabilities)
                TrigCaps[i++] = (ctr.GetTriggerCapabilitiesHashTable().Clone()) as Hashtable;

            return TrigCaps;
        }

        /// <summary>
        /// Returns the first container whose name matches exactly, with an ordinal, case-sensitive
        /// comparison, or null when none does.
        /// </summary>
        public TriggerCapabilitiesContainer GetTriggerCapabilitiesByName(string name)
        {
            TriggerCapabilitiesContainer ctr = null;

            foreach (TriggerCapabilitiesContainer trc in m_TrigCapabilities)
            {
                if (string.Equals(trc.GetTriggerName(), name))
                {
                    ctr = trc;
                    break;
                }
            }

            return ctr;
        }

        /// <summary>
        /// No duplicate check, so adding the same name twice makes GetTriggerCapabilitiesByName
        /// return only the earlier one.
        /// </summary>
        public void AddTriggerCapabilities(TriggerCapabilitiesContainer trigCapability)
        {
            m_TrigCapabilities.Add(trigCapability);
        }

        /// <summary>
        /// Requires exactly one container in the list to match. A second match throws "Ambiguous
        /// match" and no match throws "Match failure", so this method never returns null.
        /// </summary>
        public DifCapabilitiesContainer GetDifCapabilitiesContainer(DifCapabilitiesSpecifier which)
        {
            DifCapabilitiesContainer difCapabilitiesContainer = null;
            DifCapabilitiesContainer exactMatch = null;

            foreach (DifCapabilitiesContainer dif in  m_DIFCapabilities)
            {
                difCapabilitiesContainer = dif as DifCapabilitiesContainer;

                if (which.Matches(difCapabilitiesContainer))
                {
                    if (exactMatch == null)
                    {
                        exactMatch = difCapabilitiesContainer;
                    }
                    else throw (new Exception("Ambiguous match for DIF capability"));
                }
            }

            if (exactMatch == null)
            {
                throw (new Exception("Match failure for DIF capability"));
            }

            return exactMatch;
        }

        /// <summary>
        /// Compares the stored IFType string with the enum's name. The exact-type test leaves out
        /// derived containers such as the swept one, and no match gives an empty array.
        /// </summary>
        public DifCapabilitiesContainer[] GetAllDifsByType(IFTypes ifType)
        {
            IFTypes tmpIFType = ifType;

            ArrayList retVal = new ArrayList();

            foreach (DifCapabilitiesContainer dif in m_DIFCapabilities)
            {
                if (dif.GetType() == typeof(DifCapabilitiesContainer) && String.Equals(dif.IFType, ifType.ToString()))
                {
                    retVal.Add(dif);
                }
            }

            return retVal.ToArray(typeof(DifCapabilitiesContainer)) as DifCapabilitiesContainer[];
        }

        /// <summary>
        /// The container is registered before being returned, so it is already visible to the
        /// lookup methods while the caller fills it in.
        /// </summary>
        public DifCapabilitiesContainer GetNewDifCapabilityContainer()
        {
            DifCapabilitiesContainer difCapabilitiesContainer = new DifCapabilitiesContainer(this);
            m_DIFCapabilities.Add(difCapabilitiesContainer);
            return difCapabilitiesContainer;
        }

        /// <summary>
        /// Matches are collected first and removed afterwards, because removing from an ArrayList
        /// while enumerating it makes the enumerator throw. Only base-type containers with the
        /// given IFType are removed.
        /// </summary>
        public DifCapabilitiesContainer RemoveDifCapabilityContainer(IFTypes ifType)
        {
            DifCapabilitiesContainer difCapabilitiesContainer = new DifCapabilitiesContainer(this);
            IEnumerator rLenum = m_DIFCapabilities.GetEnumerator();
            ArrayList removeList = new ArrayList();
            while (rLenum.MoveNext())
            {
                DifCapabilitiesContainer difCap = (DifCapabilitiesContainer)rLenum.Current;
                if ((difCap.GetType() == typeof(DifCapabilitiesContainer)) &&
                    String.Equals(difCap.IFType, ifType.ToString()))
                {
                    removeList.Add(difCap);
                }
            }
            foreach (DifCapabilitiesContainer difCapRemove in removeList)
            {
                m_DIFCapabilities.Remove(difCapRemove);
            }
            return difCapabilitiesContainer;
        }

        /// <summary>
        /// Added to the same list as the base containers, so GetDifCapabilities and
        /// GetDifCapabilitiesContainers include it too.
        /// </summary>
        public SweptDifCapabilitiesContainer GetNewSweptDifCapabilityContainer()
        {
            SweptDifCapabilitiesContainer difCapabilitiesContainer = new SweptDifCapabilitiesContainer(this);
            m_DIFCapabilities.Add(difCapabilitiesContainer);
            return difCapabilitiesContainer;
        }

        /// <summary>
        /// One shallow copy of each container's hashTable, in the list's order, including swept
        /// containers.
        /// </summary>
        public Hashtable[] GetDifCapabilities()
        {
            Hashtable[] retVal;
            DifCapabilitiesContainer f;
            IEnumerator rLenum;
            int i = 0;

            retVal = new Hashtable[m_DIFCapabilities.Count];
            rLenum = m_DIFCapabilities.GetEnumerator();
            while (rLenum.MoveNext())
            {
                f = (DifCapabilitiesContainer)rLenum.Current;
                retVal[i++] = (f.hashTable.Clone() as Hashtable);
            }
            return retVal;
        }
        /// <summary>
        /// The array is new, but it holds the same container objects, so changes made through it
        /// reach the registered containers.
        /// </summary>
        public DifCapabilitiesContainer[] GetDifCapabilitiesContainers()
        {
            DifCapabilitiesContainer[] retVal = new DifCapabilitiesContainer[m_DIFCapabilities.Count];
            int i = 0;
            IEnumerator myEnum = m_DIFCapabilities.GetEnumerator();
            while (myEnum.MoveNext())
            {
                retVal[i++] = (DifCapabilitiesContainer)myEnum.Current;
            }
            return retVal;
        }

        /// <summary>
        /// Returns the first swept container in list order, or null when none has been created.
        /// </summary>
        public SweptDifCapabilitiesContainer GetSweptDifCapabilityContainer()
        {
            SweptDifCapabilitiesContainer retVal = null;
            IEnumerator myEnum = m_DIFCapabilities.GetEnumerator();

            while (myEnum.MoveNext())
            {
                retVal = (myEnum.Current as SweptDifCapabilitiesContainer);
                if (retVal != null)
                    break;
            }

            return retVal;
        }

        /// <summary>
        /// Chooses an IF signal route for the requested IF type and pairs it with that type's DIF
        /// frequency data. It returns null when the chosen route was not bound. A missing or
        /// ambiguous DIF entry throws from GetDifCapabilitiesContainer rather than returning null.
        /// </summary>
        public IFPathSelection GetIFPathSelection(IFTypes ifType)
        {
            IFPathSelection retVal = null;
            DifCapabilitiesContainer difCap = null;
            AifSignalRoute aifSignalRoute = null;

            switch (ifType)
            {
                case IFTypes.NarrowBand:
                    aifSignalRoute = m_NarrowBandAifSignalRoute;
                    break;
                case IFTypes.TwentyFiveMhz:
                    aifSignalRoute = m_MediumBandAifSignalRoute;
                    break;
                case IFTypes.Fifty:
                    aifSignalRoute = m_WideBandAifSignalRoute;
                    break;
                case IFTypes.AuxiliaryWideBand:
                    // Auxiliary wideband falls back to the main wideband route when Bind found no
                    // separate auxiliary route.
                    if (m_AuxWideBandAifSignalRoute != null)
                    {
                        aifSignalRoute = m_AuxWideBandAifSignalRoute;
                    }
                    else
                    {
                        aifSignalRoute = m_WideBandAifSignalRoute;
                    }
                    break;
                case IFTypes.Acquisition:
                    // Acquisition uses the narrowband route with this option installed and the
                    // wideband route without it.
                    if (PathModelOptions.Instance.IsOption("5CX"))
                    {
                        aifSignalRoute = m_NarrowBandAifSignalRoute;
                    }
                    else
                    {
                        aifSignalRoute = m_WideBandAifSignalRoute;
                    }
                    break;
                default:
                    aifSignalRoute = m_NarrowBandAifSignalRoute;
                    break;
            }

            // Throws unless exactly one DIF container matches, so the difCap null test below
            // always passes when this returns.
            difCap = GetDifCapabilitiesContainer(new DifCapabilitiesSpecifier(ifType));

            if (aifSignalRoute != null && difCap != null)
            {
                retVal = new IFPathSelection(
                    aifSignalRoute,
                    difCap.IFFreq,
                    difCap.IFFreqList);
            }

            return retVal;
        }

        /// <summary>
        /// Stops at the first breakpoint whose frequency equals the previous one, keeping that
        /// index out of the result. For example, frequencies 1e9, 3e9, 0, 0 stop at i=3, giving 3
        /// rows (including the first 0) and 15 values. With no repeat, all 20 rows give 100 values.
        /// All zeros give 1 row of 5 zeros.
        /// </summary>
        public double[] GetTOIData()
        {
            int i = 1;
            // Until a double zero is found...
            for (; i < MAXTOIFREQBREAKS; i++)
            {
                if (m_TOIFrequencies[i] == m_TOIFrequencies[i - 1])
                {
                    break;
                }
            }

            int fillIndex;
            int len = i;
            double[] retVal = new double[len * 5];

            // Assemble a two-dimensional array in a one-dimensional form
            for (i = 0, fillIndex = 0; i < len; i++)
            {
                retVal[fillIndex++] = m_TOIFrequencies[i];
                retVal[fillIndex++] = m_TOIRFPathNormal[i];
                retVal[fillIndex++] = m_TOIRFPathEAttenOrPreselectorBypass[i];
                retVal[fillIndex++] = m_TOIRFPathPreamp[i];
                retVal[fillIndex++] = m_TOIRFPathPreampAndPreselectorBypass[i];
            }

            return retVal;
        }

        /// <summary>
        /// Replaces the entry when the key already exists, so the last call for a key wins instead
        /// of Hashtable.Add throwing.
        /// </summary>
        public void AddLOCapabilities(string key, string[] loInfo)
        {
            if (m_SynthCapabilities.ContainsKey(key))
            {
                m_SynthCapabilities[key] = loInfo;
            }
            else
            {
                m_SynthCapabilities.Add(key, loInfo);
            }
        }

        /// <summary>
        /// Returns the live table, so callers see and can make later changes.
        /// </summary>
        public Hashtable GetLOCapabilities()
        {
            return m_SynthCapabilities;
        }


        public Hashtable[] GetUSBDevicesInfo()
        {
            return UsbDevicesContainer.Instance.GetUsbDevicesInfo();
        }

        /// <summary>
        /// Builds one Hashtable per attenuator that is present. The mechanical attenuator's top
        /// frequency is the stop frequency of the band computed here. m_Synthesizer is dereferenced
        /// first, so this throws NullReferenceException before Bind or without a synthesizer.
        /// </summary>
        public Hashtable[] GetAttenuatorList()
        {
            List<Hashtable> attenuatorList = new List<Hashtable>();
            double maxRange = Synthesizer.RFBandStopFreq(Synthesizer.MapBandEnumToBandNumber(MixFreqBandRouteSelectEnum.UWBand6),
                                                            m_Synthesizer.CurrentIFreq);

            if (m_MechAttenPresent)
            {
                Hashtable table = new Hashtable();
                List<SignalInput> inputPaths = new List<SignalInput>();
                inputPaths.Add(SignalInput.InputConnector);
                // The second input is listed as a path only when Bind found the front-end switch;
                // the same rule applies to the electronic attenuator below.
                if (m_VWFrontEndSwitch != null)
                {
                    inputPaths.Add(SignalInput.SecondInput);
                }

                table.Add("Name", "MechAttenuation");
                table.Add("MinAtten", m_MinMechAtten);
                table.Add("MaxAtten", m_MaxMechAtten);
                table.Add("AttenStep", m_MechAttenStep);
                table.Add("Bypass", MechanicalAttenuatorBypassPresent);
                table.Add("MinFreq", m_MinFreq);
                table.Add("MaxFreq", maxRange);
                table.Add("InputPath", inputPaths);
                attenuatorList.Add(table);
            }

            if (m_EAtten)
            {
                Hashtable table = new Hashtable();
                List<SignalInput> inputPaths = new List<SignalInput>();
                inputPaths.Add(SignalInput.InputConnector);
                if (m_VWFrontEndSwitch != null)
                {
                    inputPaths.Add(SignalInput.SecondInput);
                }
                table.Add("Name", "ElecAttenuation");
                table.Add("MinAtten", m_MinEAtten);
                table.Add("MaxAtten", m_MaxEAtten);
                table.Add("AttenStep", m_EAttenStep);
                // The electronic attenuator always reports Bypass true and a 0 Hz lower limit,
                // with its top frequency from the calibration row.
                table.Add("Bypass", true);
                table.Add("MinFreq", 0.0);
                table.Add("MaxFreq", m_EAttenMaxFreq);
                table.Add("InputPath", inputPaths);
                attenuatorList.Add(table);
            }

            if (m_VWMechAtten != null)
            {
                Hashtable table = new Hashtable();
                List<SignalInput> inputPaths = new List<SignalInput>();
                // This entry uses the key AttenSteps with a list of discrete values rather than
                // the single AttenStep the other entries use, so readers must check which key is
                // present.
                List<Double> m_discreteAttenSteps = new List<Double>() { 0.0, 6.0, 14.0, 20.0 };

                inputPaths.Add(SignalInput.SecondInput);
                table.Add("Name", "SecondInputAttenuation");
                table.Add("MinAtten", 0.0);
                table.Add("MaxAtten", 20.0);
                table.Add("AttenSteps", m_discreteAttenSteps);
                table.Add("Bypass", false);
                table.Add("MinFreq", m_MinFreq);
                table.Add("MaxFreq", m_MaxFreq);
                table.Add("InputPath", inputPaths);
                attenuatorList.Add(table);
            }
            return attenuatorList.ToArray();
        }

        /// <summary>
        /// Returns null when no chirp configuration is bound; a using statement accepts a null
        /// resource and simply skips Dispose.
        /// </summary>
        public IDisposable SuspendChirpFiltering()
        {
            IDisposable ret = null;
            if (m_ChirpSweepConfig != null)
            {
                ret = m_ChirpSweepConfig.SuspendChirpFiltering();
            }
            return ret;
        }
        /// <summary>
        /// Stored under Name, Enum, Length, RBWRatio and MaxIFBW; passing a null Name would file
        /// maxIFBW under MaxSampleRate instead.
        /// </summary>
        public void AddRtsaWindow(string Name, FFTWindowType TheType, int windowLength, double rbwRatio, double maxIFBW)
        {
            AddWindowToArrayList(m_RtsaWindows, Name, TheType, windowLength, rbwRatio, maxIFBW);
        }

        /// <summary>
        /// The null name and double.MinValue act as markers, so AddWindowToArrayList omits Name and
        /// RBWRatio and stores the limit as MaxSampleRate.
        /// </summary>
        public void AddFmtWindow(FFTWindowType TheType, int windowLength, double maxSampleRate)
        {
            AddWindowToArrayList(m_FmtWindows, null, TheType, windowLength, double.MinValue, maxSampleRate);
        }
        #endregion Public Methods -----------------------------------------------

        #region Internal Source Public Properties --------------------------------

        /// <summary>
        /// Plain settable source capabilities; the defaults from the field initializers hold until
        /// an outside caller sets them.
        /// </summary>
        public virtual bool InternalSourcePresent
        {
            get
            {
                return m_InternalSourcePresent;
            }
            set
            {
                m_InternalSourcePresent = value;
            }
        }

        public virtual UInt64 SourceArbMemorySizeBytes
        {
            get
            {
                return m_SourceArbMemorySizeBytes;
            }
            set
            {
                m_SourceArbMemorySizeBytes = value;
            }
        }

        public virtual double SourceArbSampleRateMaximum
        {
            get
            {
                return m_SourceArbSampleRateMaximum;
            }
            set
            {
                m_SourceArbSampleRateMaximum = value;
            }
        }

        public virtual bool SourceListSequence
        {
            get
            {
                return m_SourceListSequence;
            }
            set
            {
                m_SourceListSequence = value;
            }
        }

        public virtual bool SourcePowerSearch
        {
            get
            {
                return m_SourcePowerSearch;
            }
            set
            {
                m_SourcePowerSearch = value;
            }
        }

        public virtual bool SourceRepeatSupported
        {
            get
            {
                return m_SourceRepeatSupported;
            }
            set
            {
                m_SourceRepeatSupported = value;
            }
        }

        public virtual bool SourceRuntimeScalingSupported
        {
            get
            {
                return m_SourceRuntimeScalingSupported;
            }
            set
            {
                m_SourceRuntimeScalingSupported = value;
            }
        }

        /// <summary>
        /// False unless Bind found the list-sequence generator and it reports support.
        /// </summary>
        public virtual bool IsIncrementalPowerUpdatesSupported
        {
            get
            {
                return ((m_ListSeqGenerator != null) && (m_ListSeqGenerator.IsIncrementalPowerUpdatesSupported));
            }
        }
        /// <summary>
        /// Starts true in the constructor; the calibration row can overwrite it, and
        /// PxiTriggerSuppported below likewise.
        /// </summary>
        public virtual bool IsTuneAndListenSupported
        {
            get
            {
                return m_IsTuneAndListenSupported;
            }
        }

        public virtual bool PxiTriggerSuppported
        {
            get
            {
                return m_PxiTriggerSuppported;
            }
        }

        public virtual bool SocketDataTransferSupported
        {
            get
            {
                return m_SocketDataTransferSupported;
            }
        }

        #endregion Internal Source Public Properties -----------------------------

        #region Internal Source Public Methods -----------------------------------

        /// <summary>
        /// Hashtable.Add throws ArgumentException if the same output port is added twice, so each
        /// port can be registered only once.
        /// </summary>
        public void AddSourceOutputPort(CRFSourceRFIO outputPort, double maxAmplitude)
        {
            Hashtable portCaps = new Hashtable(1);

            portCaps.Add("AmplitudeMax", maxAmplitude);

            m_SourceOutputPorts.Add(outputPort, portCaps);
        }

        /// <summary>
        /// Returns the live table keyed by port, not a copy.
        /// </summary>
        public Hashtable GetSourceOutputPorts()
        {
            return m_SourceOutputPorts;
        }

        #endregion Internal Source Public Methods --------------------------------
        #region Internal Source private/protected Methods ------------------------

        /// <summary>
        /// Name decides both whether a Name key is written and whether maxValue goes under MaxIFBW
        /// or MaxSampleRate; rbwRatio equal to double.MinValue suppresses RBWRatio. For example,
        /// ("A", t, 1024, 2.0, 1e6) gives Name, Enum, Length 1024, RBWRatio 2.0 and MaxIFBW 1e6.
        /// </summary>
        protected void AddWindowToArrayList(ArrayList list, string Name, FFTWindowType TheType, int windowLength, double rbwRatio, double maxValue)
        {
            Hashtable paramMap = new Hashtable();

            if (Name != null)
                paramMap.Add("Name", Name);

            paramMap.Add("Enum", TheType);
            paramMap.Add("Length", windowLength);

            if (rbwRatio != Double.MinValue)
                paramMap.Add("RBWRatio", rbwRatio);

            if (Name != null)
                paramMap.Add("MaxIFBW", maxValue);
            else
                paramMap.Add("MaxSampleRate", maxValue);


            list.Add(paramMap);
        }

        #endregion Internal Source private/protected Methods ---------------------

        #region Private Data Members ------------------------------------------------
        /// <summary>
        /// Hardware references filled by Bind; each is null until then or when the hardware manager
        /// lacks that entry.
        /// </summary>
        private Gain m_AifStepGain;
        private GainRatio m_BBIQGainI;
        private GainRatio m_BBIQGainQ;
        private ToronadoVideoOut m_ToronadoVideoOut;
        private RFIOControl m_RFIOControl;
        private Synthesizer m_Synthesizer;
        private AifSignalRoute m_NarrowBandAifSignalRoute;
        private AifSignalRoute m_MediumBandAifSignalRoute;
        private AifSignalRoute m_WideBandAifSignalRoute;
        private AifSignalRoute m_AuxWideBandAifSignalRoute;
        private HADS.SigAcq.ChirpSweepConfig m_ChirpSweepConfig;
        private BasicSwitch m_VWFrontEndSwitch;
        private Gain m_VWMechAtten;
        private MoMuxSignalRoute m_moMuxSignalRoute;
        private HADS.SigAcq.SacqListSeqGenerator m_ListSeqGenerator;
        private FECapabilitiesContainer m_FECapabilitiesContainer;
        private FrequencyRefCapabilitiesContainer m_FreqRefCapabilitiesContainer;

        /// <summary>
        /// The scalar fields from here down to m_MaxRfPreselFrequency are rewritten as a group by
        /// HWCapabilitiesRowChanged.
        /// </summary>
        private double m_MinFreq;
        private double m_MaxFreq;

        private double m_MinIFBWFlat;
        private double m_MaxIFBWFlat;

        private double m_MaxRFInputLevel;

        /// <summary>
        /// Coupling flags are decided once in the constructor and are not part of the calibration
        /// row.
        /// </summary>
        private bool m_ACInputCoupling;
        private bool m_DCInputCoupling;

        private double m_MinMechAtten;
        private double m_MaxMechAtten;
        private double m_MechAttenStep;

        private bool m_EAtten;
        private double m_MinEAtten;
        private double m_MaxEAtten;
        private double m_EAttenStep;
        private double m_EAttenMaxFreq;

        private bool m_RFPreamp;
        private double m_RFPreampMaxFreq;
        private double m_RFPreampMinFreq;
        private double m_RFPreampRFPreselMinFreq;

        private bool m_UWPreamp;
        private double m_UWPreampMaxFreq;

        private bool m_BBIQHwEnabled;
        private double m_MinBBIQ1ChBW;
        private double m_MaxBBIQ1ChBW;

        private bool m_Trigger2Present;
        private bool m_MechAttenPresent;

        private bool m_InternalTGState;
        private bool m_InternalTGRFOn;
        private double m_MinInternalTGOutputLevel;
        private double m_MaxInternalTGOutputLevel;
        private int m_MinInternalTGAtten;
        private int m_MaxInternalTGAtten;
        private double m_MinInternalTGFreq;
        private double m_MaxInternalTGFreq;
        private double m_MinInternalTGSweepTime;
        private double m_MaxInternalTGSweepTime;
        private int m_MinInternalTGDACValue;
        private int m_MaxInternalTGDACValue;
        private double m_TGCutOffPoint;

        private double m_LOOverSweptLimitFreq;
        private double m_MaxRfPreselFrequency;
        private bool m_AuxIFOutPresent;
        private bool m_WidebandIFOutPresent;
        private bool m_IF1GHzOutPresent;
        private bool m_TGPresent;
        private bool m_RFPreselectorHWPresent;

        private string[] m_RFPreselFilterFreqRange;
        /// <summary>
        /// Holds both base and swept DIF containers in creation order; lookups filter by exact type
        /// where they need to.
        /// </summary>
        private ArrayList m_DIFCapabilities;
        private ArrayList m_TrigCapabilities;
        private bool m_fastPowerEnabled;
        private bool m_hwAcceleratedFastPowerEnabled;
        /// <summary>
        /// Parallel arrays of MAXTOIFREQBREAKS entries indexed by calibration row minus one.
        /// </summary>
        private double[] m_TOIFrequencies;
        private double[] m_TOIRFPathNormal;
        private double[] m_TOIRFPathEAttenOrPreselectorBypass;
        private double[] m_TOIRFPathPreamp;
        private double[] m_TOIRFPathPreampAndPreselectorBypass;
        private bool m_NFECalFilesCalibrated;
        /// <summary>
        /// Maps an LO key to its info strings; AddLOCapabilities overwrites existing keys.
        /// </summary>
        private Hashtable m_SynthCapabilities;
        private ArrayList m_MixingModesAvailable;
        private ArrayList m_RtsaWindows;
        private ArrayList m_FmtWindows;
        private bool m_IsTuneAndListenSupported;
        private bool m_PxiTriggerSuppported;
        /// <summary>
        /// Once set true by the mixing band file it stays true for the life of the object.
        /// </summary>
        private bool m_LowBandExtendSupported;
        private bool m_SocketDataTransferSupported;
        #endregion Private Data Members ---------------------------------------------
        #region Private Functions ------------------------------------------------

        //This method determines if more than one IF modes are available.
        private bool AlternateMixingModeAvailable()
        {
            return ((m_PathModelOptions.ProductFamily.Equals("MXA")) ||
                    (m_PathModelOptions.ProductFamily.Equals("EXA")) ||
                    (m_PathModelOptions.ProductFamily.Equals("PXA")) ||
                    (m_PathModelOptions.ProductFamily.Equals("UXA")));
        }

        /// <summary>
        /// Copies the whole calibration row into the fields on every change event, so a partial
        /// update is not possible. A null argument is ignored. Presence flags set by the
        /// constructor, such as coupling, TRIG 2 and the mechanical attenuator, are not touched
        /// here.
        /// </summary>
        private void HWCapabilitiesRowChanged(Object sender, HwCapabilitiesChangedEventArgs e)
        {
            if (e != null)
            {
                m_MinFreq = e.Row.MinFreq;
                m_MaxFreq = e.Row.MaxFreq;
                m_MinIFBWFlat = e.Row.MinIFBW;
                m_MaxIFBWFlat = e.Row.MaxIFBW;
                m_MaxRFInputLevel = e.Row.MaxRFInputLevel;

                m_MinMechAtten = e.Row.MinMechAtten;
                m_MaxMechAtten = e.Row.MaxMechAtten;
                m_MechAttenStep = e.Row.MechAttenStep;

                m_MinEAtten = e.Row.MinEAtten;
                m_MaxEAtten = e.Row.MaxEAtten;
                m_EAtten = e.Row.EAtten;
                m_EAttenMaxFreq = e.Row.EAttenMaxFreq;
                m_EAttenStep = e.Row.EAttenStep;

                m_RFPreamp = e.Row.RFPreamp;
                m_RFPreampMaxFreq = e.Row.RFPreampMaxFreq;

                m_UWPreamp = e.Row.UWPreamp;
                m_UWPreampMaxFreq = e.Row.UWPreampMaxFreq;

                m_BBIQHwEnabled = e.Row.BBIQHwEnabled;
                m_MinBBIQ1ChBW = e.Row.MinBBIQ1ChBW;
                m_MaxBBIQ1ChBW = e.Row.MaxBBIQ1ChBW;

                m_InternalTGState = e.Row.InternalTGState;
                m_InternalTGRFOn = e.Row.InternalTGRFOn;
                m_MinInternalTGOutputLevel = e.Row.MinInternalTGOutputLevel;
                m_MaxInternalTGOutputLevel = e.Row.MaxInternalTGOutputLevel;
                m_MinInternalTGAtten = e.Row.MinInternalTGAtten;
                m_MaxInternalTGAtten = e.Row.MaxInternalTGAtten;
                m_MinInternalTGFreq = e.Row.MinInternalTGFreq;
                m_MaxInternalTGFreq = e.Row.MaxInternalTGFreq;
                m_MinInternalTGSweepTime = e.Row.MinInternalTGSweepTime;
                m_MaxInternalTGSweepTime = e.Row.MaxInternalTGSweepTime;
                m_MinInternalTGDACValue = e.Row.MinInternalTGDACValue;
                m_MaxInternalTGDACValue = e.Row.MaxInternalTGDACValue;
                m_TGCutOffPoint = e.Row.TGCutOffPoint;
                m_LOOverSweptLimitFreq = e.Row.LOOverSweptLimitFreq;
                m_RFPreampMinFreq = e.Row.RFPreampMinFreq;
                m_RFPreampRFPreselMinFreq = e.Row.RFPreampRFPreselMinFreq;

                m_MaxRfPreselFrequency = e.Row.MaxRFPreselFreq;

                m_IsTuneAndListenSupported = e.Row.IsTuneAndListenSupported;
                m_PxiTriggerSuppported = e.Row.PxiTriggerSuppported;
            }
        }

        /// <summary>
        /// Calibration rows are 1-based. Index 1 writes slot 0 and index 20 writes slot 19, while
        /// 0, negative values and anything above 20 are ignored so the fixed array cannot overflow.
        /// The next four handlers follow the same rule for their arrays.
        /// </summary>
        private void TOIFrequenciesRowChanged(Object sender, CalFileChangedEventArgs e)
        {
            int rowIndex = e.Index;

            if (rowIndex <= 0 || rowIndex > MAXTOIFREQBREAKS)
            {
                return;
            }

            rowIndex -= 1;

            this.m_TOIFrequencies[rowIndex] = e.Value;
        }


        private void TOIRFPathNormalRowChanged(Object sender, CalFileChangedEventArgs e)
        {
            int rowIndex = e.Index;

            if (rowIndex <= 0 || rowIndex > MAXTOIFREQBREAKS)
            {
                return;
            }

            rowIndex -= 1;

            this.m_TOIRFPathNormal[rowIndex] = e.Value;
        }

        private void TOIRFPathEAttenOrPreselectorBypassRowChanged(Object sender, CalFileChangedEventArgs e)
        {
            int rowIndex = e.Index;

            if (rowIndex <= 0 || rowIndex > MAXTOIFREQBREAKS)
            {
                return;
            }

            rowIndex -= 1;

            this.m_TOIRFPathEAttenOrPreselectorBypass[rowIndex] = e.Value;
        }

        private void TOIRFPathPreampRowChanged(Object sender, CalFileChangedEventArgs e)
        {
            int rowIndex = e.Index;

            if (rowIndex <= 0 || rowIndex > MAXTOIFREQBREAKS)
            {
                return;
            }

            rowIndex -= 1;

            this.m_TOIRFPathPreamp[rowIndex] = e.Value;
        }

        private void TOIRFPathPreampAndPreselectorBypassRowChanged(Object sender, CalFileChangedEventArgs e)
        {
            int rowIndex = e.Index;

            if (rowIndex <= 0 || rowIndex > MAXTOIFREQBREAKS)
            {
                return;
            }

            rowIndex -= 1;

            this.m_TOIRFPathPreampAndPreselectorBypass[rowIndex] = e.Value;
        }

        /// <summary>
        /// Only row 1 counts. A value of exactly 1 sets the flag and any other value clears it, so
        /// a later change to row 1 can turn it off again.
        /// </summary>
        private void cf124RowChanged(Object sender, CalFileChangedEventArgs e)
        {
            if (e.Index == 1)
            {
                if (e.Value == 1)
                {
                    m_NFECalFilesCalibrated = true;
                }
                else m_NFECalFilesCalibrated = false;
            }
        }

        /// <summary>
        /// Only a positive value in row 3 has an effect, and it only ever sets the flag; zero or
        /// negative values later do not clear it.
        /// </summary>
        private void MixingBandBreaksExtensionRowChanged(Object sender, CalFileChangedEventArgs e)
        {
            if (e.Index == 3)
            {
                if (e.Value > 0)
                {
                    m_LowBandExtendSupported = true;
                }
            }
        }
        #endregion Private Functions ---------------------------------------------

        // Get LowBandExtend Support
        //
        public bool LowBandExtendSupported() { return m_LowBandExtendSupported; }

        /// <summary>
        /// Returns the list built once by the constructor, which does not follow later changes to
        /// options or hardware.
        /// </summary>
        public ArrayList MixingModesAvailable
        {
            get
            {
                return m_MixingModesAvailable;
            }
        }



    }//HWCapabilitiesContainer

}//HADS
