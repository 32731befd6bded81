/*
 * Chooses and starts LO sweep dithering on an auxiliary wideband receiver driven by a DDS
 * synthesizer. Bind resolves the synthesizer, the trigger hardware and a calibration file whose
 * change events feed the enable flag, bandwidth limits and propagation delays into fields. ReBind
 * then decides whether the needed hardware is present. SetupLoDithering must run before
 * StartDithering: it searches per-multiplier tables of quantized sweep rates for a K and N pair
 * that fits the sweep time, caches the result, and stores K, N, period and rate in fields.
 * StartDithering then programs the receiver with those values and fires the dither start over a
 * shared card-cage trigger line.
 */
namespace HADS
{
    using Agilent.Physics;
    using Agilent.Physics.Cache;
    using Agilent.SAPhysics.AlignData.CalFiles;
    using Keysight.Physics.IVIDriverAdapter;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Text;

    public class LoDitheringCompensator : LogicalMeasHW
    {
        private bool m_CalFileEnabled;
        private Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile m_CalFile;
        private Agilent.Physics.Cache.LruCache<RequestSettings, DitherSettings> m_SettingsCache;
        protected GriffinDDSControl m_DdsControl;
        private bool m_Enabled;
        private bool m_HardwarePresent;
        private HADS.SigAcq.AuxWBDIFReceiver m_Receiver;
        private HADS.SigAcq.AuxWBDIFTrigger m_AuxWBDIFTrigger;
        private DDSSynthesizerRev2 m_DdsSynthesizer;
        private ToronadoTriggerOutRouter m_TrigOutRouter;
        private HADS.SigAcq.ToronadoTrigger m_ToronadoTrigger;
        private SharedTriggerManager m_TrigManager;
        private bool m_SpectralInversion;
        private decimal m_K;
        private int m_LoMultiplier;
        private double m_MaxDitherBandwidth_Hz;
        private double m_MinDitherBandwidth_Hz;
        private decimal m_N;
        private const double MAX_SWEEP_RATE_HZ_SEC = 2E+12;
        private MixFreqBandRouteSelectEnum m_Band;
        /// <summary>
        /// Allowed sweep rates keyed by LO multiplier (2, 4, 8, 16, 32, 48, 64).
        /// FindBestDitherSettings only tries the array for the current multiplier.
        /// </summary>
        private readonly Dictionary<int, decimal[]> QuantizedSweepRates;
        private decimal m_SweepPeriod;
        private decimal m_SweepRate;
        private double m_RfBandPropDelay;
        private double m_uBandPropDelay;

        public LoDitheringCompensator()
        {
            this.QuantizedSweepRates = new Dictionary<int, decimal[]>();
            // Rates within an array are tried in order. For the same N, a later rate replaces an
            // earlier one only when its fit error is strictly lower.
            this.QuantizedSweepRates[2] = new decimal[] {
                Rate(38274028, 765504746, 3826316), Rate(76548056, 1531009492, 7652632), Rate(-867161617, -475723194, 1497194),
                Rate(-828887589, 289781552, 5323511), Rate(-790613561, 1055286298, 9149827), Rate(-1734323234, -951446387, 2994389),
                Rate(-1696049206, -185941641, 6820705), Rate(-1657775178, 579563105, 10647022), Rate(1655208417, 2102292970, 665268),
                Rate(1693482445, -1427169580, 4491584), Rate(1731756473, -661664834, 8317900), Rate(788046800, 1626569777, 2162463),
                Rate(826320828, -1902892773, 5988779), Rate(864594856, -1137388027, 9815095), Rate(-79114817, 1150846583, 3659658),
                Rate(-40840789, 1916351329, 7485974), Rate(-984550462, -90381356, 1330536), Rate(-946276434, 675123390, 5156853),
                Rate(-908002406, 1440628136, 8983169), Rate(-1851712079, -566104549, 2827731), Rate(-1813438051, 199400197, 6654048) };
            this.QuantizedSweepRates[4] = new decimal[] {
                Rate(76548056, 1531009492, 7652632), Rate(-828887589, 289781552, 5323511), Rate(-1734323234, -951446387, 2994389),
                Rate(-1657775178, 579563105, 10647022), Rate(1655208417, 2102292970, 665268), Rate(1731756473, -661664834, 8317900),
                Rate(826320828, -1902892773, 5988779), Rate(-79114817, 1150846583, 3659658), Rate(-984550462, -90381356, 1330536),
                Rate(-908002406, 1440628136, 8983169), Rate(-1813438051, 199400197, 6654048), Rate(1576093600, -1041827742, 4324926),
                Rate(670657955, 2011911615, 1995805), Rate(747206011, -752046189, 9648437), Rate(-158229634, -1993274129, 7319316),
                Rate(-1063665279, 1060465228, 4990195), Rate(-1969100924, -180762711, 2661073), Rate(-1892552868, 1350246781, 10313706),
                Rate(1420430727, -1421990650, 331952), Rate(1496978783, 109018842, 7984585), Rate(591543138, -1132209097, 5655463) };
            this.QuantizedSweepRates[8] = new decimal[] {
                Rate(-828887589, 289781552, 5323511), Rate(-1657775178, 579563105, 10647022), Rate(1655208417, 2102292970, 665268),
                Rate(826320828, -1902892773, 5988779), Rate(-984550462, -90381356, 1330536), Rate(-1813438051, 199400197, 6654048),
                Rate(670657955, 2011911615, 1995805), Rate(-158229634, -1993274129, 7319316), Rate(-1969100924, -180762711, 2661073),
                Rate(1496978783, 109018842, 7984585), Rate(-313892507, 1921530259, 3326342), Rate(-1142780096, -2083655484, 8649853),
                Rate(1341315910, -271144066, 3991610), Rate(512428321, 18637487, 9315122), Rate(-1298442969, 1831148904, 4656879),
                Rate(-2127330558, 2120930457, 9980390), Rate(356765448, -361525421, 5322147), Rate(-472122141, -71743869, 10645658),
                Rate(-1454105842, 1450985996, 663905), Rate(2011973865, 1740767549, 5987416), Rate(201102575, -741688329, 1329173) };
            this.QuantizedSweepRates[0x10] = new decimal[] {
                Rate(-828887589, 289781552, 5323511), Rate(-1657775178, 579563105, 10647022), Rate(-984550462, -90381356, 1330536),
                Rate(-1813438051, 199400197, 6654048), Rate(-1969100924, -180762711, 2661073), Rate(1496978783, 109018842, 7984585),
                Rate(1341315910, -271144066, 3991610), Rate(512428321, 18637487, 9315122), Rate(356765448, -361525421, 5322147),
                Rate(-472122141, -71743869, 10645658), Rate(201102575, -741688329, 1329173), Rate(-627785014, -451906777, 6652684),
                Rate(-783447887, -832069685, 2659710), Rate(-1612335476, -542288132, 7983221), Rate(-1767998349, -922451040, 3990247),
                Rate(1698081358, -632669487, 9313758), Rate(1542418485, -1012832395, 5320784), Rate(713530896, -723050842, 10644295),
                Rate(1386755612, -1392995303, 1327810), Rate(557868023, -1103213750, 6651321), Rate(402205150, -1483376658, 2658347),
                Rate(-426682439, -1193595106, 7981858) };
            this.QuantizedSweepRates[0x20] = new decimal[] {
                Rate(-828887589, 289781552, 5323511), Rate(-1657775178, 579563105, 10647022), Rate(-1969100924, -180762711, 2661073),
                Rate(1496978783, 109018842, 7984585), Rate(356765448, -361525421, 5322147), Rate(-472122141, -71743869, 10645658),
                Rate(-783447887, -832069685, 2659710), Rate(-1612335476, -542288132, 7983221), Rate(1542418485, -1012832395, 5320784),
                Rate(713530896, -723050842, 10644295), Rate(402205150, -1483376658, 2658347), Rate(-426682439, -1193595106, 7981858),
                Rate(-1566895774, -1664139369, 5319421), Rate(1899183933, -1374357816, 10642932), Rate(1587858187, -2134683632, 2656984),
                Rate(758970598, -1844902079, 7980495), Rate(-381242737, 1979520953, 5318058), Rate(-1210130326, -2025664790, 10641569),
                Rate(-1521456072, 1508976690, 2655621), Rate(1944623635, 1798758243, 7979132), Rate(804410300, 1328213980, 5316695),
                Rate(-24477289, 1617995532, 10640206) };
            this.QuantizedSweepRates[0x30] = new decimal[] {
                Rate(-828887589, 289781552, 5323511), Rate(-1657775178, 579563105, 10647022), Rate(1341315910, -271144066, 3991610),
                Rate(512428321, 18637487, 9315122), Rate(-783447887, -832069685, 2659710), Rate(-1612335476, -542288132, 7983221),
                Rate(1386755612, -1392995303, 1327810), Rate(557868023, -1103213750, 6651321), Rate(-1566895774, -1664139369, 5319421),
                Rate(1899183933, -1374357816, 10642932), Rate(603307725, 2069902309, 3987521), Rate(-225579864, -1935283435, 9311032),
                Rate(-1521456072, 1508976690, 2655621), Rate(1944623635, 1798758243, 7979132), Rate(648747427, 948051072, 1323721),
                Rate(-180140162, 1237832624, 6647232), Rate(1990063337, 676907006, 5315332), Rate(1161175748, 966688559, 10638843),
                Rate(-134700460, 115981387, 3983432), Rate(-963588049, 405762940, 9306943), Rate(2035503039, -444944231, 2651531),
                Rate(1206615450, -155162678, 7975042) };
            this.QuantizedSweepRates[0x40] = new decimal[] {
                Rate(-828887589, 289781552, 5323511), Rate(-1657775178, 579563105, 10647022), Rate(356765448, -361525421, 5322147),
                Rate(-472122141, -71743869, 10645658), Rate(1542418485, -1012832395, 5320784), Rate(713530896, -723050842, 10644295),
                Rate(-1566895774, -1664139369, 5319421), Rate(1899183933, -1374357816, 10642932), Rate(-381242737, 1979520953, 5318058),
                Rate(-1210130326, -2025664790, 10641569), Rate(804410300, 1328213980, 5316695), Rate(-24477289, 1617995532, 10640206),
                Rate(1990063337, 676907006, 5315332), Rate(1161175748, 966688559, 10638843), Rate(-1119250922, 25600032, 5313969),
                Rate(-1948138511, 315381585, 10637480), Rate(66402115, -625706941, 5312605), Rate(-762485474, -335925389, 10636116),
                Rate(1252055152, -1277013915, 5311242), Rate(423167563, -987232362, 10634753), Rate(-1857259107, -1928320889, 5309879),
                Rate(1608820600, -1638539336, 10633390) };
            // Holds search results keyed by sweep time, multiplier and fast flag, including failed
            // searches. It is created with a size of 200.
            this.m_SettingsCache = new LruCache<RequestSettings, DitherSettings>(200);
        }

        /// <summary>
        /// Builds a decimal from raw bits: lo, mid and hi are the three 32-bit words of a 96-bit
        /// unsigned integer, so a negative int only sets the top bit of its word. The result is
        /// (hi·2^64 + mid·2^32 + lo) / 10^14 and is never negative.
        /// </summary>
        private static decimal Rate(int lo, int mid, int hi)
        {
            return new decimal(lo, mid, hi, false, 14);
        }

        /// <summary>
        /// Conditional("DEBUG") drops every call to this method from non-DEBUG builds. Any failure
        /// while writing is swallowed.
        /// </summary>
        [Conditional("DEBUG")]
        private void AppendLog(string text)
        {
            try
            {
                using (StreamWriter writer = new StreamWriter(@"c:\temp\LoDitheringLog.txt", true))
                {
                    writer.WriteLine(text);
                }
            }
            catch (Exception)
            {
            }
        }

        private void CalcValidSweepRates()
        {
            Dictionary<int, decimal[]> dictionary = new Dictionary<int, decimal[]>();
            int[] multipliers = new int[] { 
                2, 4, 8, 0x10, 0x20, 0x30, 0x40
             };
            // Every candidate rate is an integer multiple j of this resolution, (3.2e9)² / 2^40.
            // The scan stops once a rate passes 2e12.
            decimal rateResolution = (decimal) Math.Pow(3.2E+09, 2.0) / 1099511627776M;
            foreach (int multiplier in multipliers)
            {
                SortedDictionary<decimal, decimal> rates = new SortedDictionary<decimal, decimal>();
                decimal rate = 0M;
                // The step grows with the multiplier, so larger multipliers leave fewer rates that
                // land near a whole number of steps.
                decimal step = multiplier * ((decimal) Math.Pow(7.2E+09, 2.0)) / ((24M * ((decimal) Math.Pow(2.0, 72.0))));
                for (long j = 1L; j <= 0x7fffffffL; j += (long) 1)
                {
                    rate = j * rateResolution;
                    if (rate > 2000000000000M)
                    {
                        break;
                    }
                    decimal ratio = rate / step;
                    // For a positive ratio, ratio minus its truncation lies in [0, 1). Only rates
                    // whose fraction is below 1e-4, just above a whole multiple of step, are kept;
                    // rates just below one are not.
                    if (Math.Abs(ratio - ((long) ratio)) < 0.0001M)
                    {
                        // Keyed by the fraction, so rates with equal fractions overwrite each
                        // other and the larger j wins. The values come out ordered by fraction,
                        // not by rate.
                        rates[ratio - ((long) ratio)] = rate;
                    }
                }
                decimal[] destinationArray = new decimal[rates.Count];
                rates.Values.CopyTo(destinationArray, 0);
                dictionary[multiplier] = destinationArray;
            }
            using (StreamWriter writer = new StreamWriter(@"\\labshare.example\testdata\loDitherQaunt.txt"))
            {
                foreach (int multiplier in multipliers)
                {
                    StringBuilder builder = new StringBuilder(multiplier.ToString());
                    decimal[] values = dictionary[multiplier];
                    // Writes three values per line, and the last value follows the loop with no
                    // trailing comma. An empty list for a multiplier would make the last index -1
                    // and throw.
                    for (int index = 0; index < (values.Length - 1); index++)
                    {
                        if (index % 3 == 0)
                        {
                            builder.AppendLine();
                        }
                        builder.Append(values[index] + ", ");
                    }
                    builder.AppendLine(values[values.Length - 1].ToString());
                    writer.WriteLine(builder.ToString());
                }
            }
        }

        /// <summary>
        /// The synthesizer, trigger router, trigger and DDS control are resolved once here, while
        /// the receiver and the AuxWBDIF trigger are resolved again in ReBind. The ItemChanged
        /// subscription is the only path that sets the enable flag, bandwidth limits and delays.
        /// Without a cal file they keep their defaults and m_CalFileEnabled stays false, so
        /// dithering never enables.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            this.m_DdsSynthesizer = hwMgr.GetHardware("Synthesizer") as DDSSynthesizerRev2;
            this.m_TrigOutRouter = hwMgr.GetHardware("ToronadoTriggerOutRouter") as ToronadoTriggerOutRouter;
            this.m_ToronadoTrigger = hwMgr.GetHardware("ToronadoTrigger") as HADS.SigAcq.ToronadoTrigger;
            this.m_DdsControl = hwMgr.GetHardware("GriffinDDSControl") as GriffinDDSControl;
            this.m_CalFile = this.m_AlignDataFactory.GetCalFile("LoDitherSettings") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile;
            if (this.m_CalFile != null)
            {
                this.m_CalFile.ItemChanged += new Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler(this.LoDitherSettingsRowChanged);
            }
            this.m_TrigManager = SharedTriggerManager.Instance;
            this.ReBind(hwMgr);
        }

        /// <summary>
        /// The arguments are ignored. They only let the compiler infer TKey and TValue, which makes
        /// a dictionary with an anonymous value type possible, as in FindBestDitherSettings.
        /// </summary>
        public static IDictionary<TKey, TValue> NewSortedDictionary<TKey, TValue>(TKey key, TValue value)
        {
            return new SortedDictionary<TKey, TValue>();
        }

        public override bool ReBind(HardwareManager hwMgr)
        {
            this.m_Receiver = hwMgr.GetHardware("AuxWBDIFReceiver") as HADS.SigAcq.AuxWBDIFReceiver;
            this.m_AuxWBDIFTrigger = hwMgr.GetHardware("AuxWBDIFTrigger") as HADS.SigAcq.AuxWBDIFTrigger;
            // Hardware counts as present only when the synthesizer from Bind, the receiver and the
            // trigger all resolved. The method returns false in every case, so presence is read
            // through DitheringSupported.
            this.m_HardwarePresent = ((this.m_DdsSynthesizer != null) && (this.m_Receiver != null)) && (this.m_AuxWBDIFTrigger != null);
            return false;
        }

        public void SetupLoDithering(SweepSegmentInfo sweepSegment, double sweepTime, bool spectralInversion)
        {
            DDSSynthLODataAcqSegment segment = sweepSegment.LOSegments[0] as DDSSynthLODataAcqSegment;
            if (segment == null)
            {
                this.Enabled = false;
            }
            else
            {
                // Dithering needs the segment's flag, the cal file's enable entry and present
                // hardware. A sweep under 5 µs disables it in every case, and the segment's
                // LoDitherOn is then cleared so the caller sees dither off.
                this.Enabled = (segment.LoDitherOn && this.m_CalFileEnabled) && this.m_HardwarePresent;
                if (sweepTime < 5E-06)
                {
                    this.Enabled = false;
                }
                if (!this.Enabled)
                {
                    segment.LoDitherOn = false;
                }
                else
                {
                    decimal sampleRateSquared;
                    this.m_SpectralInversion = spectralInversion;
                    this.m_Band = sweepSegment.MixFreqBandRoute;
                    decimal acqTime = (decimal)sweepTime;
                    decimal bestK = 0M;
                    decimal bestN = 0M;
                    int loMultiplier = segment.LODithering_Multiplier;
                    this.m_LoMultiplier = loMultiplier;
                    decimal accumulatorScale = 1099511627776L;
                    checked
                    {
                        sampleRateSquared = ((decimal)this.m_Receiver.DriverAdapter.MaxInterleavingSampleRate) * (decimal)this.m_Receiver.DriverAdapter.MaxInterleavingSampleRate;
                        // The key compares AcqTime exactly, and a miss returns null.
                        DitherSettings settings = this.m_SettingsCache.Get(new RequestSettings(sweepTime, loMultiplier, this.AlignmentForceFastDithering));
                        if (settings == null)
                        {
                            RequestSettings key = new RequestSettings(sweepTime, loMultiplier, this.AlignmentForceFastDithering);
                            if (this.FindBestDitherSettings(sweepTime, segment, loMultiplier, sampleRateSquared, ref bestK, ref bestN))
                            {
                                settings = new DitherSettings
                                {
                                    K = bestK,
                                    N = bestN,
                                    Valid = true
                                };
                            }
                            else
                            {
                                settings = new DitherSettings();
                                segment.LoDitherOn = false;
                                this.Enabled = false;
                            }
                            // A failed search is stored as a DitherSettings with Valid false, so a
                            // repeat of the same request disables dithering without searching
                            // again.
                            this.m_SettingsCache.Add(key, settings);
                        }
                        else if (!settings.Valid)
                        {
                            segment.LoDitherOn = false;
                            this.Enabled = false;
                        }
                        if (this.Enabled)
                        {
                            this.m_K = settings.K;
                            this.m_N = settings.N;
                            // Period = 4·N / 3e8. For example, N = 300 gives 1200 / 3e8 = 4 µs,
                            // and a 1 ms sweep then gives DitherCycles = 250.
                            this.m_SweepPeriod = (decimal)4 * this.m_N / 300000000M;
                            this.m_CalFile.SetValue(20, (double)this.m_SweepPeriod, true);
                            // This inverts the K formula in FindBestDitherSettings, K = 2^40·rate
                            // / (27·mult·fs²), so it recovers the table rate that the search
                            // chose.
                            this.m_SweepRate = ((this.m_K * 27M) * ((decimal)this.m_LoMultiplier)) * sampleRateSquared / accumulatorScale;
                            this.DitherCycles = (double)(acqTime / this.m_SweepPeriod);
                            // rate × period / 2 equals 2·N·rate / 3e8, the same relation used to
                            // turn the bandwidth limits into N limits.
                            this.DitherBandwidth = (double)((this.m_SweepRate * this.m_SweepPeriod) / (2));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only clears the flag, mirroring the change into the cal file. The receiver gets dither
        /// off at the next StartDithering.
        /// </summary>
        public void ShutoffLoDithering()
        {
            this.Enabled = false;
        }

        /// <summary>
        /// Requires SetupLoDithering to have filled m_K, m_N, m_LoMultiplier and m_Band. When
        /// dithering is disabled, the receiver is explicitly programmed with dither off.
        /// </summary>
        public void StartDithering(AbortHandler currentAbortHandler)
        {
            if (!this.m_HardwarePresent)
            {
                return;
            }
            if (!this.m_Enabled)
            {
                this.m_Receiver.SetLODither(false, 0.0, 0M, 0M, 0.0);
                return;
            }
            // RFBand0 uses the RF delay, and every other band uses the microwave delay. Both
            // delays come from cal file entries 13 and 14.
            double propagationDelay = (this.m_Band == MixFreqBandRouteSelectEnum.RFBand0) ? this.m_RfBandPropDelay : this.m_uBandPropDelay;
            this.m_Receiver.SetLODither(true, (double)this.m_LoMultiplier, this.m_K, this.m_N, propagationDelay);
            this.m_Receiver.DriverAdapter.SetupNCO(this.m_SpectralInversion);
            // Both trigger outputs are saved and forced off during the start sequence. The finally
            // block restores them, including after an early return or an exception.
            bool enableTrigger1Out = this.m_TrigOutRouter.EnableTrigger1Out;
            bool enableTrigger2Out = this.m_TrigOutRouter.EnableTrigger2Out;
            this.m_TrigOutRouter.EnableTrigger1Out = false;
            this.m_TrigOutRouter.EnableTrigger2Out = false;
            // A line already held under this.Name is reused and left held. Only a line requested
            // here is released afterwards.
            SharedCardCageTrigger sCCTByUserName = this.m_TrigManager.GetSCCTByUserName(this.Name);
            bool releaseTrigger = false;
            if (sCCTByUserName == SharedCardCageTrigger.None)
            {
                sCCTByUserName = this.m_TrigManager.RequestSharedCardCageTriggerLine(this.Name);
                releaseTrigger = true;
            }
            try
            {
                // With no line available, dither is switched off on the receiver and m_Enabled is
                // cleared directly.
                if (sCCTByUserName == SharedCardCageTrigger.None)
                {
                    this.m_Receiver.SetLODither(false, 0.0, 0M, 0M, 0.0);
                    this.m_Enabled = false;
                    return;
                }
                // The synthesizer takes the line and the receiver trigger is armed on it. The
                // receiver's alignment trigger is enabled just before TriggerLoDitherStart and
                // disabled right after, so it brackets the start.
                this.m_DdsSynthesizer.GrabLoDitherTriggerLine(sCCTByUserName);
                HADS.SigAcq.SacqTriggerConfig triggerConfig = new HADS.SigAcq.SacqTriggerConfig
                {
                    TriggerType = TriggerSource.LO_Ditheering_Sweep,
                    CurrentCardCageTrigger = sCCTByUserName
                };
                this.m_AuxWBDIFTrigger.SetupTrigger(triggerConfig, currentAbortHandler);
                this.m_Receiver.DriverAdapter.EnableLODitheringAlignmentTrigger(MD2DriverAdapter.TriggerSelectEnum.External);
                this.m_DdsSynthesizer.EnableSSM();
                this.m_DdsSynthesizer.TriggerLoDitherStart();
                this.m_Receiver.DriverAdapter.DisableLODitheringAlignmentTrigger();
                this.m_DdsSynthesizer.ReleaseLoDitherTriggerLine();
            }
            finally
            {
                this.m_TrigOutRouter.EnableTrigger1Out = enableTrigger1Out;
                this.m_TrigOutRouter.EnableTrigger2Out = enableTrigger2Out;
                if (sCCTByUserName != SharedCardCageTrigger.None)
                {
                    if (releaseTrigger)
                    {
                        this.m_TrigManager.ReleaseSharedCardCageTriggerLine(this.Name, sCCTByUserName);
                    }
                }
            }
        }

        /// <summary>
        /// Tries each quantized rate for the multiplier against every half-step N inside the
        /// bandwidth limits. It keeps the N values whose sweep period fits the sweep time to within
        /// 1%, then walks them toward longer periods (or shorter ones when fast dithering is
        /// forced) to trade fit error against N. It returns the result through bestK and bestN.
        /// </summary>
        private bool FindBestDitherSettings(double sweepTime, DDSSynthLODataAcqSegment loSeg, int loMultiplier, decimal sampleRateSquared, ref decimal bestK, ref decimal bestN)
        {
            decimal[] array;
            int j;
            decimal maxBandwidth = (decimal)this.m_MaxDitherBandwidth_Hz;
            decimal minBandwidth = (decimal)this.m_MinDitherBandwidth_Hz;
            // A multiplier outside the table's keys throws KeyNotFoundException.
            decimal[] sweepRates = this.QuantizedSweepRates[loMultiplier];
            var validSettings = NewSortedDictionary(0M, new { Error = 0.0, K = 0M, Cycles = 0 });
            double maxDoubleError = double.MaxValue;
            decimal fitK = 0M;
            decimal fitN = 0M;
            double sweepFitError = 0.01;
            double temporalFastFitError = 0.005;
			for (int i = 0; i < sweepRates.Length; i= i+1)
            {
				decimal maxN;
				decimal minN;


				decimal sweepRate = sweepRates[i];
			    // N = bandwidth / rate × 3e8 / 2. A zero minN is raised to 1, because N = 0 would
			    // give a zero period and divide by zero below.
			    maxN = ((maxBandwidth / sweepRate) * 300000000M) / 2M;
			    minN = (minBandwidth / sweepRate) * 300000000M / 2M;
			    if (minN == 0M){
				    minN = 1M;
			    }
		    // K is the rate expressed in synthesizer units; SetupLoDithering converts it back to a
		    // rate. nFactor is 1.125·K·mult.
		    decimal k = ((1099511627776M * sweepRate) / (((27 * loMultiplier)) * sampleRateSquared));
		    decimal nFactor = ((1125M/1000) * k) * loMultiplier;
		    // Rounds maxN down to a multiple of 0.5: 12.7 becomes 12.5 and 12.3 becomes 12. 12.5
		    // also becomes 12, because a fraction of exactly 0.5 is not above 0.5.
		    if ((maxN - Math.Floor(maxN)) > 0.5M){
				    maxN = Math.Floor(maxN) + 0.5M;
			    }else{
				    maxN = Math.Floor(maxN);
			    }
		    while (maxN >= minN){
			    decimal product = nFactor * maxN;
			    // Keeps only N for which 1.125·K·mult·N is an integer to within 1e-12.
			    if (Math.Abs(product - Math.Round(product)) < (1M/1000000000000)){
				    decimal period = ((4 * maxN) / 300000000M);

				    // Example with sweepTime = 1 ms and N = 301: period = 1204 / 3e8 ≈ 4.0133 µs,
				    // cycleCount ≈ 249.169, cycles = 249, and error ≈ 0.169 / 249 ≈ 0.00068, which
				    // is accepted.
				    decimal cycleCount = ((decimal) sweepTime) / period;
				    int cycles = (int) Math.Round(cycleCount);
				    double error = double.MaxValue;
				    // Zero whole cycles leaves the error at MaxValue, so the N is rejected.
				    if (cycles != 0){
					    error = (double) (Math.Abs(cycleCount - cycles) / ((decimal) cycles));
				    }

				    if (error <= sweepFitError){
					    if (validSettings.ContainsKey(maxN)){
						    if (error < validSettings[maxN].Error){
							    validSettings[maxN] = new { Error = error, K = k, Cycles = cycles };
						    }
					    }
					    else{
						    validSettings[maxN] = new { Error = error, K = k, Cycles = cycles };
					    }
				    }
			    }
			    maxN -= 0.5M;
		    }
    }
		    if (validSettings.Count > 0)
            {
				// By default N is tried largest first (longest period, fewest cycles). With forced
				// fast dithering it is tried smallest first.
				if (!this.AlignmentForceFastDithering)
                {
                    array = validSettings.Keys.Reverse().ToArray<decimal>();
                }
                else
                {
                    array = validSettings.Keys.ToArray<decimal>();
                }
                bestN = array[0];
                bestK = validSettings[bestN].K;
                double bestError = validSettings[bestN].Error;
                int cycles1 = validSettings[bestN].Cycles;
                for (j = 1; j < array.Length; j = j+1)
                {
                    decimal nChange;
                    decimal candidateN = array[j];
                    // Once the best error is at most 0.5%, the walk stops at the first candidate
                    // with cycles on the far side of the direction of travel: fewer cycles when
                    // fast, more otherwise.
                    if ((bestError <= temporalFastFitError) && Convert.ToBoolean((this.AlignmentForceFastDithering && (cycles1 > validSettings[candidateN].Cycles)) | (!this.AlignmentForceFastDithering && (cycles1 < validSettings[candidateN].Cycles))))
                    {
                        break;
                    }
                    // With a zero best error, this gives minus infinity or NaN. Neither is above
                    // 0, so an exact fit is never replaced.
                    double errorImprovement = 1.0 - (validSettings[candidateN].Error / bestError);
                    if (errorImprovement > 0.0)
                    {
                        if (Convert.ToBoolean(this.AlignmentForceFastDithering))
                        {
                            nChange = (candidateN - bestN) / bestN;
                        }
                        else
                        {
                            nChange = (bestN - candidateN) / bestN;
                        }
                        // A switch needs the relative error gain to beat 50 times the relative
                        // change in N. For example, best N = 300 with error 0.004 against N = 297
                        // with error 0.001 gives a gain of 0.75 and a change of 0.01, so 0.75 >
                        // 0.5 and it switches.
                        if (errorImprovement > (((double)nChange) * 50.0))
                        {
                            bestN = candidateN;
                            bestK = validSettings[bestN].K;
                            bestError = validSettings[bestN].Error;
                            cycles1 = validSettings[bestN].Cycles;
                        }
                    }
                }
            }
            else
            {
                string.Format("Looser fit required - AcqTime: {0} ; LoMultiplier {1}" + Environment.NewLine + "\tFit Error: {2} ; k: {3} ; n: {4} - Time: {5}", new object[] { sweepTime, loMultiplier, maxDoubleError, fitK, fitN, DateTime.Now.ToLongTimeString() });
                // With no N inside 1%, dithering is disabled and the segment's flag is cleared.
                this.Enabled = false;
                loSeg.LoDitherOn = false;
            }
            // On success this returns Enabled, which the caller set true before calling.
            return this.Enabled;
        }

        private void LoDitherSettingsRowChanged(object sender, CalFileChangedEventArgs e)
        {
            switch (e.Index)
            {
                case 13:
                    this.m_RfBandPropDelay = e.Value;
                    break;

                case 14:
                    this.m_uBandPropDelay = e.Value;
                    break;

                case 10:
                    this.m_CalFileEnabled = e.Value != 0.0;
                    break;

                case 11:
                    this.m_MinDitherBandwidth_Hz = e.Value;
                    // Cached K and N were derived from the old limits, so the cache is emptied.
                    // The delays and the enable flag are read fresh on each use, so changing them
                    // needs no clear.
                    this.m_SettingsCache.Clear();
                    break;

                case 12:
                    this.m_MaxDitherBandwidth_Hz = e.Value;
                    this.m_SettingsCache.Clear();
                    break;
            }
        }

        public bool AlignmentForceFastDithering { get; set; }

        public double DitherBandwidth { get; private set; }

        public double DitherCycles { get; private set; }

        public bool DitheringSupported
        {
            get
            {
                return this.m_HardwarePresent;
            }
        }

        public bool Enabled
        {
            get
            {
                return this.m_Enabled;
            }
            private set
            {
                if (this.m_Enabled != value)
                {
                    this.m_Enabled = value;
                    // Mirrors the flag into cal file entry 15, and only when the flag changes. It
                    // can only become true after entry 10 reported nonzero, which requires a cal
                    // file.
                    this.m_CalFile.SetValue(15, value ? ((double)1) : ((double)0), true);
                }
            }
        }

        public decimal KValue
        {
            get
            {
                return this.m_K;
            }
        }

        public int LoMultiplier
        {
            get
            {
                return this.m_LoMultiplier;
            }
        }

        public decimal NValue
        {
            get
            {
                return this.m_N;
            }
        }

        public decimal SweepPeriod
        {
            get
            {
                return this.m_SweepPeriod;
            }
        }

        public decimal SweepRate
        {
            get
            {
                return this.m_SweepRate;
            }
        }

        public double RfBandPropagationDelay
        {
            get { return this.m_RfBandPropDelay; }
        }

        public double uWavePropagationDelay
        {
            get { return this.m_uBandPropDelay; }
        }

        /// <summary>
        /// A failed search is stored with Valid false and K and N left at zero.
        /// </summary>
        private class DitherSettings
        {
            public decimal K { get; set; }

            public decimal N { get; set; }

            public bool Valid { get; set; }
        }

        /// <summary>
        /// Key for the settings cache. AcqTime is compared exactly, so sweep times that differ in
        /// any bit get separate entries.
        /// </summary>
        private class RequestSettings : IEquatable<RequestSettings>
        {
            public RequestSettings()
            {
            }

            public RequestSettings(double acqTime, int mult, bool fastDither)
            {
                this.AcqTime = acqTime;
                this.LoMultiplier = mult;
                this.AlignmentFastDither = fastDither;
            }

            public double AcqTime { get; set; }

            public int LoMultiplier { get; set; }

            public bool AlignmentFastDither { get; set; }

            public override bool Equals(object obj)
            {
                return ((((obj != null) && (this.GetType() == obj.GetType())) && this.Equals(obj as RequestSettings)));
            }

            public bool Equals(RequestSettings other)
            {
                return ((((other != null) && (this.AcqTime == other.AcqTime)) && ((this.LoMultiplier == other.LoMultiplier) && (this.AlignmentFastDither == other.AlignmentFastDither))));
            }

            public override int GetHashCode()
            {
                // XOR of the field hashes, consistent with Equals because equal keys have equal
                // fields.
                return (((this.AcqTime.GetHashCode() ^ this.LoMultiplier.GetHashCode()) ^ this.AlignmentFastDither.GetHashCode()));
            }

            public static bool operator ==(LoDitheringCompensator.RequestSettings r1, LoDitheringCompensator.RequestSettings r2)
            {
                // When either side is null, the result is true only if both are null.
                if (((object)r1 == null) || ((object)r2 == null))
                {
                    return object.Equals(r1, r2);
                }
                return r1.Equals(r2);
            }

            public static bool operator !=(LoDitheringCompensator.RequestSettings r1, LoDitheringCompensator.RequestSettings r2)
            {
                return !(r1 == r2);
            }
        }
    }
}
