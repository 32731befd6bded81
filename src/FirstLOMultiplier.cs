/*
 * Drives the first LO multiplier module. Bind collects latches, DACs, attenuators and three band
 * filters from the hardware manager and subscribes to a gain cal file. Init powers the module's
 * supplies in two stages, and SetCurrentMultiplierRoute turns one sweep segment into multiplier
 * settings. That method works out the LO bands from the segment's frequencies, lets the filters
 * pick a band setting, packs those settings and the cal-file attenuations into a private 32-bit
 * word, and writes the word to the path-control latch only when it changed. The attenuations come
 * from m_PathGainSetup, which LOMultGainSetupRowChanged fills one cal-file row at a time under
 * keys that SetCurrentMultiplierRoute rebuilds the same way.
 */
using System;
using System.Collections.Generic;

using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    public class FirstLOMultiplier : LogicalMeasHW
    {
        /// <summary>
        /// These public latches are dereferenced in Bind without a null check, so each must be
        /// assigned before Bind runs.
        /// </summary>
        public Latch LOMultABUSCtrl;
        public Latch LOMultDiagADC;
        public Latch LOMultPathControl;
        public Latch PowerSupplyEnables;
        public Latch FPGAVersion;

        public enum Multiplier1Setting
        {
            x0 = 0,
            x1,
            x2,
            x3
        }

        /// <summary>
        /// Starts at 1 and takes the segment's LOMultiplierHarmonic each time
        /// SetCurrentMultiplierRoute gets past its filter check.
        /// </summary>
        private int m_currentLOMultHarmonic = 1;
        /// <summary>
        /// Written to the doubler bias DAC on every route, whatever the band.
        /// </summary>
        private const int secondDoublerBiasDac = 6000;

        public enum Multiplier2Setting
        {
            x1 = 0,
            x2
        }

        public enum FirstMultOutputRoute
        {
            ToSecondDoublerInput = 0,
            ToFirstDoublerOutputPort,

        }
        public enum SecondMultLPFRoute
        {
            LPF43GHz = 0,
            LPF30GHz,
        }

        public enum SecondMultOutputRoute
        {
            /// <summary>
            /// The values are one-hot, so any one of them fits the three-bit output-route field at
            /// bits 2 to 4; PortJ5 (2) sets bit 3.
            /// </summary>
            PortJ6 = 1,
            PortJ5 = 2,
            PortJ4 = 4
        }
        /// <summary>
        /// Both settings are recomputed from the segment's multiplier factors on each route.
        /// </summary>
        private Multiplier1Setting m_currentMult1Setting;
        private Multiplier2Setting m_currentMult2Setting;
        private Dac16Bit m_LOMultLimitDac;
        private Dac16Bit m_LOMultDoublerBiasDac;
        private Gain m_SecondDoublerOutputAtten;
        private Gain m_SecondDoublerInputAtten;
        private MultiplierFilter m_firstMultFilter;
        private MultiplierFilter m_secondMultFilter;
        private MultiplierFilter m_lowPassFilter;
        private FirstMultOutputRoute m_firstMultOuptut;
        private SecondMultLPFRoute m_secondMultLowPassFilterSelection;
        private SecondMultOutputRoute m_secondMultOutput;
        private bool m_bypassFirstMultAndFilter;
        private bool m_bypassFirstMult;
        private bool m_secondMultAmplifierDisable;
        private bool m_firstMultAmplifierDisable;
        /// <summary>
        /// Key prefixes for m_PathGainSetup; ConstructPathKey appends a filter setting name, giving
        /// keys such as InputAttenX2Medium.
        /// </summary>
        private const string m_InputMultx1 = @"InputAttenX1";
        private const string m_InputMultx2 = @"InputAttenX2";
        private const string m_InputMultx3 = @"InputAttenX3";
        private const string m_OutputMultx1 = @"OutputAttenX1";
        private const string m_OutputMultx2 = @"OutputAttenX2";


        Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile m_loMultGainSetup;

        /// <summary>
        /// Written only by LOMultGainSetupRowChanged; a key missing here makes the attenuation
        /// lookup in SetCurrentMultiplierRoute fall back to zero.
        /// </summary>
        private Dictionary<string, double> m_PathGainSetup = new Dictionary<string, double>();
        /// <summary>
        /// A mutable struct held in a field, so its setter calls change this instance in place and
        /// the bits build up across calls; a field that a call does not touch keeps its last value.
        /// </summary>
        private MultiplierPathControlLatch m_multiplierPathControl;

        private string m_InputAttenPath;
        private string m_OutputAttenPath;

        /// <summary>
        /// Supply-enable bits that Init ORs together and writes to PowerSupplyEnables.
        /// </summary>
        private UInt32 P9V_EN = 0x00200000;
        private UInt32 N12V_EN = 0x00010000;
        private UInt32 P6_5V_EN = 0x00100000;
        private UInt32 P5V_EN = 0x00080000;
        private UInt32 P3V_EN = 0x00040000;
        private UInt32 N5V_EN = 0x00020000;

        /// <summary>
        /// Last word written to LOMultPathControl. Bind resets it to 0, and since LatchValue always
        /// has bit 31 set, the first route after Bind always writes the latch.
        /// </summary>
        UInt32 m_CurrentMultiplierPathControlValue;

        /// <summary>
        /// Packs the path-control fields into one 32-bit word: input attenuation at bits 24-28,
        /// output attenuation at 16-20, first and second doubler filters at 13-15 and 10-12, bypass
        /// at bit 9, doubler/tripler at bit 7, output route at bit 6, low-pass at bit 5, second
        /// output route at 2-4, and the two amplifier disables at bits 1 and 0.
        /// </summary>
        struct MultiplierPathControlLatch
        {
            private UInt32 m_latchValue;

            public UInt32 LatchValue
            {
                get
                {
                    // Bit 31 is set in every returned word but never stored in m_latchValue.
                    return (m_latchValue | 0x80000000);
                }
            }

            const UInt32 doublerInputAttenBitWidthClear = 0xE0FF_FFFF;
            const int doublerInputAttenStart = 24;
            /// <summary>
            /// Clears the field with the mask, then ORs in value shifted to the field start. Value
            /// is not trimmed to the field width, so callers must pass values that fit, or
            /// neighbouring fields change.
            /// </summary>
            private void SetBits(int value, int shift, UInt32 mask)
            {
                UInt32 newValue;
                newValue = (UInt32)value;
                newValue <<= shift;
                m_latchValue &= mask;
                m_latchValue |= newValue;

            }
            /// <summary>
            /// Clamps to 0..15.5 and stores twice the value, truncated, so steps are 0.5. For
            /// example, 7.3 becomes 14, and 20 clamps to 15.5 and becomes 31, the largest five-bit
            /// value.
            /// </summary>
            public void SetDoublerInputAtten(double arg)
            {
                if (arg > 15.5)
                {
                    arg = 15.5;
                }
                if (arg < 0)
                {
                    arg = 0;
                }
                int setting = (int)(arg * 2);
                SetBits(setting, doublerInputAttenStart, doublerInputAttenBitWidthClear);
            }

            const UInt32 doublerOutputAttenBitWidthClear = 0xFFE0_FFFF;
            const int doublerOutputAttenStart = 16;
            /// <summary>
            /// Stores the bitwise inverse of arg's low five bits: 3 gives ~3 &amp; 0x1F = 28, and 0
            /// gives 31.
            /// </summary>
            public void SetDoublerOutputAtten(int arg)
            {
                int inverted = ~(arg);
                inverted &= 0x1F;
                SetBits(inverted, doublerOutputAttenStart, doublerOutputAttenBitWidthClear);
            }

            const UInt32 firstDoublerFilterBitWidthClear = 0xFFFF_1FFF;
            const int firstDoublerFilterStart = 13;
            public void SetFirstDoublerFilter(int arg)
            {
                SetBits(arg, firstDoublerFilterStart, firstDoublerFilterBitWidthClear);
            }

            const UInt32 secondDoublerFilterBitWidthClear = 0xFFFF_E3FF;
            const int secondDoublerFilterStart = 10;
            public void SetSecondDoublerFilter(int arg)
            {
                SetBits(arg, secondDoublerFilterStart, secondDoublerFilterBitWidthClear);
            }

            const UInt32 multAndFilterByassBitWidthClear = 0xFFFF_FDFF;
            const int multAndFilterByassStart = 9;
            public void SetMultAndFilterBypass(int arg)
            {
                SetBits(arg, multAndFilterByassStart, multAndFilterByassBitWidthClear);
            }

            const UInt32 multDoublerTriplerBitWidthClear = 0xFFFF_FF7F;
            const int multDoublerTriplerStart = 7;
            /// <summary>
            /// Takes 1 for a doubling first stage and 0 for a tripling one.
            /// </summary>
            public void SetMultDoublerTripler(int arg)
            {
                SetBits(arg, multDoublerTriplerStart, multDoublerTriplerBitWidthClear);
            }

            const UInt32 multOutputRouteBitWidthClear = 0xFFFF_FFBF;
            const int multOutputRouteStart = 6;
            public void SetMultOutputRoute(int arg)
            {
                SetBits(arg, multOutputRouteStart, multOutputRouteBitWidthClear);
            }

            const UInt32 secondMultLPFBitWidthClear = 0xFFFF_FFDF;
            const int secondMultLPFStart = 5;
            public void SetSecondMultLowPassFilter(int arg)
            {
                SetBits(arg, secondMultLPFStart, secondMultLPFBitWidthClear);
            }

            const UInt32 secondMultOutRouteBitWidthClear = 0xFFFF_FFE3;
            const int secondMultOutRouteStart = 2;
            public void SetSecondMultOutputRoute(int arg)
            {
                SetBits(arg, secondMultOutRouteStart, secondMultOutRouteBitWidthClear);
            }

            const UInt32 disableSecondMultAmpBitWidthClear = 0xFFFF_FFFD;
            const int disableSecondMultAmpStart = 1;
            public void DisableSecondMultAmplifier(int arg)
            {
                SetBits(arg, disableSecondMultAmpStart, disableSecondMultAmpBitWidthClear);
            }

            const UInt32 disableFirstMultAmpBitWidthClear = 0xFFFF_FFFE;
            const int disableFirstMultAmpStart = 0;
            public void DisableFirstMultAmplifier(int arg)
            {
                SetBits(arg, disableFirstMultAmpStart, disableFirstMultAmpBitWidthClear);
            }

        };

        public FirstMultOutputRoute FirstMultOutput
        {
            get { return m_firstMultOuptut; }
            set { m_firstMultOuptut = value; }
        }
        public SecondMultLPFRoute SecondMultLowPathFilterSelection
        {
            get { return m_secondMultLowPassFilterSelection; }
            set { m_secondMultLowPassFilterSelection = value; }
        }
        public SecondMultOutputRoute SecondMultOutput
        {
            get { return m_secondMultOutput; }
            set { m_secondMultOutput = value; }
        }
        public bool BypassFirstMultAndFilter
        {
            get { return m_bypassFirstMultAndFilter; }
            set { m_bypassFirstMultAndFilter = value; }
        }
        public bool BpassFirstMult
        {
            get { return m_bypassFirstMult; }
            set { m_bypassFirstMult = value; }
        }
        public bool SecondMultAmplifier
        {
            get { return m_secondMultAmplifierDisable; }
            set { m_secondMultAmplifierDisable = value; }
        }
        public bool FirstMultAmplifier
        {
            get { return m_firstMultAmplifierDisable; }
            set { m_firstMultAmplifierDisable = value; }
        }

        public FirstLOMultiplier()
        {
            m_multiplierPathControl = new MultiplierPathControlLatch();
        }

        /// <summary>
        /// Each lookup uses as, so a missing or differently typed part leaves its field null. The
        /// DACs and the low-pass filter are null-checked later, but SetCurrentMultiplierRoute needs
        /// SecondMultiplierFilter present whenever FirstMultiplierFilter is.
        /// </summary>
        public override void Bind(HardwareManager hardwareManager)
        {
            LOMultABUSCtrl.Bind(hardwareManager);
            LOMultDiagADC.Bind(hardwareManager);
            LOMultPathControl.Bind(hardwareManager);
            PowerSupplyEnables.Bind(hardwareManager);
            FPGAVersion.Bind(hardwareManager);


            m_LOMultLimitDac = hardwareManager.GetHardware("LOMultiplierLimitDac") as Dac16Bit;
            m_LOMultDoublerBiasDac = hardwareManager.GetHardware("LOMultiplierDoublerBiasDac") as Dac16Bit;

            m_SecondDoublerInputAtten = hardwareManager.GetHardware("SecondDoublerInputAtten") as Gain;
            m_SecondDoublerOutputAtten = hardwareManager.GetHardware("SecondDoublerOutputAtten") as Gain;

            m_firstMultFilter = hardwareManager.GetHardware("FirstMultiplierFilter") as MultiplierFilter;
            m_secondMultFilter = hardwareManager.GetHardware("SecondMultiplierFilter") as MultiplierFilter;
            m_lowPassFilter = hardwareManager.GetHardware("MultiplierLowPassFilter") as MultiplierFilter;

            // When the cal file is absent or not a BasicCalFile, no handler is attached and
            // m_PathGainSetup stays empty.
            m_loMultGainSetup = m_AlignDataFactory.GetCalFile("FirstLOMultiplier") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile;

            if (null != m_loMultGainSetup)
            {
                m_loMultGainSetup.ItemChanged += new Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler(LOMultGainSetupRowChanged);
            }

            m_CurrentMultiplierPathControlValue = 0;
        }

        /// <summary>
        /// Enables the P9V and N12V supplies first, waits 100 ms, then writes again with the other
        /// four supplies added. startValue keeps the first two bits, so they stay on in the second
        /// write.
        /// </summary>
        public override void Init()
        {
            // Turn On Power Supplies to Multiplier Module
            UInt32 startValue = 0;
            startValue |= P9V_EN;
            startValue |= N12V_EN;

            PowerSupplyEnables.Set(startValue);

            System.Threading.Thread.Sleep(100);

            startValue |= P6_5V_EN;
            startValue |= P5V_EN;
            startValue |= P3V_EN;
            startValue |= N5V_EN;

            PowerSupplyEnables.Set(startValue);

            UInt64 current = 0;
            LOMultDiagADC.Get(ref current);
        }


        public Multiplier1Setting CurrentMultiplier1
        {
            get
            {
                return m_currentMult1Setting;
            }
        }
        public Multiplier2Setting CurrentMultiplier2
        {
            get
            {
                return m_currentMult2Setting;
            }
        }

        public int CurrentLOMultHarmonic
        {
            get
            {
                return m_currentLOMultHarmonic;
            }
        }

        /// <summary>
        /// Null until a route with a first-stage factor of 2 or 3 has run.
        /// </summary>
        public string CurrentInputAttenPath
        {
            get
            {
                return m_InputAttenPath;
            }
        }

        public string CurrentOutputAttenPath
        {
            get
            {
                return m_OutputAttenPath;
            }
        }

        /// <summary>
        /// Works from the first data acquisition LO segment of the sweep segment; if there is none,
        /// firstLOSegment stays null and the first dereference throws. Everything is skipped when
        /// no first multiplier filter is bound.
        /// </summary>
        public void SetCurrentMultiplierRoute(SweepSegmentInfo segment)
        {
            // Takes the first DataAcq LO segment in list order and ignores any later ones.
            LODataAcqSegment firstLOSegment = null;
            foreach (LODataAcqSegment loSegment in segment.LOSegments)
            {
                if (loSegment.SegmentType == SegmentType.DataAcq) 
                {
                    firstLOSegment = loSegment;
                    break;
                }
            }

            if (null != m_firstMultFilter)
            {
                double firstLoBandStart = 0;
                double firstLoBandStop = 0;
                double secondLoBandStart = 0;
                double secondLoBandStop = 0;

                // A first factor of 2 selects x2 with a limit-DAC value of 2000; any other value,
                // 3 or otherwise, selects x3 with 12000.
                double firstLObandFundMult = firstLOSegment.FirstLOMultiplier;
                double secondLObandFundMult = firstLOSegment.SecondLOMultiplier;

                int dcbias = 0;

                if (firstLObandFundMult == 2)
                {
                    dcbias = 2000;
                    m_currentMult1Setting = Multiplier1Setting.x2;
                }
                else
                {
                    dcbias = 12000;
                    m_currentMult1Setting = Multiplier1Setting.x3;
                }

                // The second stage counts as x1 only for a factor of exactly 1; anything else
                // counts as x2.
                if (secondLObandFundMult == 1)
                {
                    m_currentMult2Setting = Multiplier2Setting.x1;
                }
                else
                {
                    m_currentMult2Setting = Multiplier2Setting.x2;
                }

                m_currentLOMultHarmonic = firstLOSegment.LOMultiplierHarmonic;

                // Band edges take the RF start and stop back through the IF offset, the harmonic's
                // magnitude and the VDubbya factor; a negative harmonic adds the IF and a positive
                // one subtracts it. Example with start 100, IF 1, harmonic 2, VDubbya factor 4 and
                // second factor 2: (100-1)/2/4 = 12.375 for the second band and 12.375/2 = 6.1875
                // for the first band, while harmonic -2 would give (100+1)/2/4 = 12.625.
                if (firstLOSegment.LOMultiplierHarmonic < 0)
                {
                    firstLoBandStart = ((firstLOSegment.Start.Freq + firstLOSegment.IFFreq) / Math.Abs(firstLOSegment.LOMultiplierHarmonic)) / firstLOSegment.VDubbyaMultiplier / secondLObandFundMult;
                    firstLoBandStop = ((firstLOSegment.Stop.Freq + firstLOSegment.IFFreq) / Math.Abs(firstLOSegment.LOMultiplierHarmonic)) / firstLOSegment.VDubbyaMultiplier / secondLObandFundMult;
                }
                else
                {
                    firstLoBandStart = ((firstLOSegment.Start.Freq - firstLOSegment.IFFreq) / Math.Abs(firstLOSegment.LOMultiplierHarmonic)) / firstLOSegment.VDubbyaMultiplier / secondLObandFundMult;
                    firstLoBandStop = ((firstLOSegment.Stop.Freq - firstLOSegment.IFFreq) / Math.Abs(firstLOSegment.LOMultiplierHarmonic)) / firstLOSegment.VDubbyaMultiplier / secondLObandFundMult;
                }

                if (firstLOSegment.LOMultiplierHarmonic < 0)
                {
                    secondLoBandStart = ((firstLOSegment.Start.Freq + firstLOSegment.IFFreq) / Math.Abs(firstLOSegment.LOMultiplierHarmonic)) / firstLOSegment.VDubbyaMultiplier;
                    secondLoBandStop = ((firstLOSegment.Stop.Freq + firstLOSegment.IFFreq) / Math.Abs(firstLOSegment.LOMultiplierHarmonic)) / firstLOSegment.VDubbyaMultiplier;
                }
                else
                {
                    secondLoBandStart = ((firstLOSegment.Start.Freq - firstLOSegment.IFFreq) / Math.Abs(firstLOSegment.LOMultiplierHarmonic)) / firstLOSegment.VDubbyaMultiplier;
                    secondLoBandStop = ((firstLOSegment.Stop.Freq - firstLOSegment.IFFreq) / Math.Abs(firstLOSegment.LOMultiplierHarmonic)) / firstLOSegment.VDubbyaMultiplier;
                }


                // With a x3 first stage, both filter fields get the High entry of the second
                // filter's value map whatever the band. SetFilter still runs, so each filter's
                // CurrentFilterSetting, which builds the attenuation keys below, follows the band.
                if (firstLObandFundMult == 3)
                {
                    m_multiplierPathControl.SetFirstDoublerFilter(m_secondMultFilter.GetFilterSetting(MultiplierFilter.FilterSetting.High));
                    m_firstMultFilter.SetFilter(firstLoBandStart, firstLoBandStop, false);

                    m_multiplierPathControl.SetSecondDoublerFilter(m_secondMultFilter.GetFilterSetting(MultiplierFilter.FilterSetting.High));
                    m_secondMultFilter.SetFilter(secondLoBandStart, secondLoBandStop, false);
                }
                else
                {

                    // SetFilter must come before CurrentFilter, which maps the setting just chosen
                    // to its latch value.
                    m_firstMultFilter.SetFilter(firstLoBandStart, firstLoBandStop, false);
                    m_multiplierPathControl.SetFirstDoublerFilter(m_firstMultFilter.CurrentFilter);

                    m_secondMultFilter.SetFilter(secondLoBandStart, secondLoBandStop, false);
                    m_multiplierPathControl.SetSecondDoublerFilter(m_secondMultFilter.CurrentFilter);
                }

                // The tripler bit and input key are updated only for factors 2 and 3; any other
                // factor leaves both as the previous route left them.
                if (firstLObandFundMult == 2)
                {
                    m_multiplierPathControl.SetMultDoublerTripler(1);
                    m_InputAttenPath = ConstructPathKey(m_firstMultFilter.CurrentFilterSetting.ToString(), m_InputMultx2);
                }
                else if (firstLObandFundMult == 3)
                {
                    m_multiplierPathControl.SetMultDoublerTripler(0);
                    m_InputAttenPath = ConstructPathKey(m_firstMultFilter.CurrentFilterSetting.ToString(), m_InputMultx3);
                }


                // The low-pass field follows the second band; without that filter, the bit-5 field
                // keeps its previous value.
                if (null != m_lowPassFilter)
                {
                    m_lowPassFilter.SetFilter(secondLoBandStart, secondLoBandStop, false);
                    m_multiplierPathControl.SetSecondMultLowPassFilter(m_lowPassFilter.CurrentFilter);
                }

                // The output key follows the second filter's setting, e.g. OutputAttenX2High for a
                // doubling second stage in its High band.
                if (secondLObandFundMult == 2)
                {
                    m_OutputAttenPath = ConstructPathKey(m_secondMultFilter.CurrentFilterSetting.ToString(), m_OutputMultx2);
                }
                else
                {
                    m_OutputAttenPath = ConstructPathKey(m_secondMultFilter.CurrentFilterSetting.ToString(), m_OutputMultx1);

                }

                // A key not yet in m_PathGainSetup throws on lookup, and both attenuations fall to
                // 0, even if the input one was already set. The output value is truncated to int
                // before it is inverted.
                try
                {
                    m_multiplierPathControl.SetDoublerInputAtten(m_PathGainSetup[m_InputAttenPath]);
                    m_multiplierPathControl.SetDoublerOutputAtten((int)m_PathGainSetup[m_OutputAttenPath]);
                }
                catch
                {
                    m_multiplierPathControl.SetDoublerInputAtten(0);
                    m_multiplierPathControl.SetDoublerOutputAtten(0);
                }


                // These fields get fixed values on each call: both amplifier-disable bits set to
                // 1, bypass set to 0, and the second output route set to J5.
                m_multiplierPathControl.DisableFirstMultAmplifier(1);

                m_multiplierPathControl.DisableSecondMultAmplifier(1);

                m_multiplierPathControl.SetMultAndFilterBypass(0);

                m_multiplierPathControl.SetSecondMultOutputRoute((int)SecondMultOutputRoute.PortJ5);


                // The DACs are written even when the latch word turns out unchanged.
                if (null != m_LOMultLimitDac)
                {
                    m_LOMultLimitDac.SetCurrentDacValue(dcbias, false);
                }
                if (null != m_LOMultDoublerBiasDac)
                {
                    m_LOMultDoublerBiasDac.SetCurrentDacValue(secondDoublerBiasDac, false);
                }

                // The latch is written only on change, so repeated segments on the same route
                // cause no latch write.
                if (m_CurrentMultiplierPathControlValue != m_multiplierPathControl.LatchValue)
                {
                    LOMultPathControl.Set(m_multiplierPathControl.LatchValue);
                    m_CurrentMultiplierPathControlValue = m_multiplierPathControl.LatchValue;
                }

            }

        }

        public void SetupSignalRoute()
        {
            int dcbias = 0;
            UInt32 setting = 0;
            setting = (UInt32)m_SecondDoublerInputAtten.GetLatchValue();
        }

        private void SetDoublerBiasDAC(int setting)
        {
        }

        private void SetLOLimitDAC(int setting)
        {
        }

        /// <summary>
        /// Prefix first, filter name second: ("High", "InputAttenX3") gives InputAttenX3High.
        /// </summary>
        private string ConstructPathKey(string filter, string multPath)
        {
            return multPath + filter;
        }

        /// <summary>
        /// Maps a changed cal-file row to its path key and stores the row value. Row 0 is the
        /// header, rows 1-7 and 12 hold input attenuations, rows 8-11 and 13 hold output
        /// attenuations, and any other row goes under the key NAInvalid. A row that changes again
        /// overwrites its earlier value.
        /// </summary>
        private void LOMultGainSetupRowChanged(object sender, CalFileChangedEventArgs e)
        {
            // A null event argument is ignored.
            if (null != e)
            {
                int targetRowIndex = e.Index;

                // Skip the Header Line
                if (targetRowIndex == 0)
                {
                return;
                }
                
                string key;
                switch (targetRowIndex)
                {
                    case 1:
                        key = ConstructPathKey(MultiplierFilter.FilterSetting.Bypass.ToString(), m_InputMultx1);
                        break;
                    case 2:
                        key = ConstructPathKey(MultiplierFilter.FilterSetting.Low.ToString(), m_InputMultx2);
                        break;
                    case 3:
                        key = ConstructPathKey(MultiplierFilter.FilterSetting.Medium.ToString(), m_InputMultx2);
                        break;
                    case 4:
                        key = ConstructPathKey(MultiplierFilter.FilterSetting.High.ToString(), m_InputMultx2);
                        break;
                    case 5:
                        key = ConstructPathKey(MultiplierFilter.FilterSetting.Low.ToString(), m_InputMultx3);
                        break;
                    case 6:
                        key = ConstructPathKey(MultiplierFilter.FilterSetting.Medium.ToString(), m_InputMultx3);
                        break;
                    case 7:
                        key = ConstructPathKey(MultiplierFilter.FilterSetting.High.ToString(), m_InputMultx3);
                        break;
                    case 8:
                        key = ConstructPathKey(MultiplierFilter.FilterSetting.Bypass.ToString(), m_OutputMultx1);
                        break;
                    case 9:
                        key = ConstructPathKey(MultiplierFilter.FilterSetting.Low.ToString(), m_OutputMultx2);
                        break;
                    case 10:
                        key = ConstructPathKey(MultiplierFilter.FilterSetting.Medium.ToString(), m_OutputMultx2);
                        break;
                    case 11:
                        key = ConstructPathKey(MultiplierFilter.FilterSetting.High.ToString(), m_OutputMultx2);
                        break;
                    case 12:
                        key = ConstructPathKey(MultiplierFilter.FilterSetting.Bypass.ToString(), m_InputMultx3);
                        break;
                    case 13:
                        key = ConstructPathKey(MultiplierFilter.FilterSetting.Bypass.ToString(), m_OutputMultx2);
                        break;
                    default:
                        key = ConstructPathKey(MultiplierFilter.FilterSetting.Invalid.ToString(), "NA");
                        break;
                }

                if (m_PathGainSetup.ContainsKey(key))
                {
                    m_PathGainSetup[key] = e.Value;
                }
                else
                {
                    m_PathGainSetup.Add(key, e.Value);
                }
            }
        }
    }
}
