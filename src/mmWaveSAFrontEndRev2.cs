/*
 * Programs the millimetre-wave front end's routing hardware for the selected mixer band, adding
 * three doubled external-mixer sub-bands (A, B, C) to the routing inherited from the base class.
 * SetFEControlLatches first lets the base class write its latches, then writes a per-band value to
 * a second switch latch and sets the diplexer IF route. Bind must run before latch writes can
 * reach the second latch, and ReBind must run before any diplexer routing happens. The LO
 * frequency limits for the doubler path start from built-in defaults and are updated from a
 * calibration file whenever one of its rows changes.
 */
using System;
using Agilent.Physics.Hardware;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    public class mmWaveSAFrontEndRev2 : mmWaveSAFrontEndRev1
    {
        #region ExtMixOverrides
        /// <summary>
        /// Index 0 is the full band and indices 1 to 3 are bands A to C, as listed in ExtMixConsts;
        /// ExtMix2XBandWidthRowChanged overwrites indices 1 to 3 at run time.
        /// </summary>
        protected double[] m_TofinoDoublerMinYTOLOFreq = new double[] { 3.9e9, 3.9e9, 5.125e9, 7.0e9 };
        protected double[] m_TofinoDoublerMaxYTOLOFreq = new double[] { 7.05e9, 5.175e9, 7.05e9, 8.8e9 };

        /// <summary>
        /// Returns the instance's own array rather than a copy, so callers see the calibration
        /// updates, and any write by a caller also changes this instance's limits.
        /// </summary>
        public override double[] MinLOFreqForFrontEndDoubler
        {
            get { return m_TofinoDoublerMinYTOLOFreq; }
        }

        public override double[] MaxLOFreqForFrontEndDoubler
        {
            get { return m_TofinoDoublerMaxYTOLOFreq; }
        }
        #endregion
        public override bool HasMultipleLoDoublerPaths
        {
            get { return true; }
        }

        /// <summary>
        /// The base binding runs first, then the second switch latch is bound. If the calibration
        /// file cannot be found or is not a BasicCalFile, no handler is attached and the doubler
        /// limits keep their defaults.
        /// </summary>
        public override void Bind(HardwareManager hdwMgr)
        {
            base.Bind(hdwMgr);
            SwitchControl2AllLatch.Bind(hdwMgr);
            //watch for changes to the ExtMix2X Band Mins and Maxes
            BasicCalFile extMix2XCF = AlignDataFactory.Instance.GetCalFile("ExtMix2XPathBandWidths") as BasicCalFile;
            if (extMix2XCF != null)
            {
                extMix2XCF.ItemChanged += new BasicCalFile.ItemChangedEventHandler(ExtMix2XBandWidthRowChanged);
            }
        }
        
        /// <summary>
        /// Does not call the base version; it only looks the diplexer up again, and always reports
        /// success even when the lookup returns null.
        /// </summary>
        public override bool ReBind(HardwareManager hardwareManager)
        {
            m_DiplexerFESignalRoute = hardwareManager.GetHardware("DiplexerFESignalRoute") as DiplexerFESignalRoute;
            return true;
        }

        /// <summary>
        /// Gives the doubled sub-bands fixed register values of their own; A and B use the same
        /// value. Every other band falls through to the base mapping with all of the route
        /// arguments.
        /// </summary>
        public override uint GetFERouteLatchSetting(FESignalRoute.ECalRouteSelectEnum eCalRoute, FESignalRoute.PreampRouteSelectEnum preampRoute, FESignalRoute.ElecAttenRouteSelectEnum eAttenRoute, MixFreqBandRouteSelectEnum mixBand)
        {

            uint regValue;
            switch (mixBand)
            {
                case MixFreqBandRouteSelectEnum.ExMxBandX2A:
                    regValue = ExtMix2xARegister;
                    break;
                case MixFreqBandRouteSelectEnum.ExMxBandX2B:
                    regValue = ExtMix2xBRegister;
                    break;
                case MixFreqBandRouteSelectEnum.ExMxBandX2C:
                    regValue = ExtMix2xCRegister;
                    break;
                default:
                    regValue = base.GetFERouteLatchSetting(eCalRoute, preampRoute, eAttenRoute, mixBand);
                    break;
            }
            return regValue;

        }
        /// <summary>
        /// Same sub-band mapping as the public overload, but it reads the band from the current
        /// m_MixFreqBandRoute state instead of taking it as an argument.
        /// </summary>
        protected override uint GetFERouteLatchSetting()
        {
            uint regValue;
            switch (m_MixFreqBandRoute)
            {
                case MixFreqBandRouteSelectEnum.ExMxBandX2A:
                    regValue = ExtMix2xARegister;
                    break;
                case MixFreqBandRouteSelectEnum.ExMxBandX2B:
                    regValue = ExtMix2xBRegister;
                    break;
                case MixFreqBandRouteSelectEnum.ExMxBandX2C:
                    regValue = ExtMix2xCRegister;
                    break;
                default:
                    regValue = base.GetFERouteLatchSetting();
                    break;
            }

            return regValue;
        }

        /// <summary>
        /// The base latches are written first, so this second latch and the diplexer change only
        /// after the primary route has been set.
        /// </summary>
        protected override void SetFEControlLatches()
        {
            base.SetFEControlLatches();

            uint newRegValue = GetFERouteShiftRegisterLatchSetting();
            // An unbound latch is skipped without error, but the diplexer route below is still
            // applied.
            if (SwitchControl2AllLatch.Bound)
            {
                uint currentRegValue = 0;
                SwitchControl2AllLatch.Get(ref currentRegValue);
                // Reads the latch back and skips an unchanged value, so repeated calls for the
                // same band neither rewrite the hardware nor queue settling time.
                if (currentRegValue != newRegValue)
                {
                    SwitchControl2AllLatch.Set(newRegValue);

                    if (m_settlingTimeInMilliSecs > 0)
                    {
                        // Converts milliseconds to the microseconds the settling queue expects;
                        // for example, 2 ms queues 2000 µs.
                        HadsHardwareSettling.Instance.QueueSettlingTimeuSec((uint)(m_settlingTimeInMilliSecs * 1000));
                    }

                }
            }
            // Runs on every call, even when the latch value was unchanged, using the public
            // MixFreqBandRoute rather than the field read above.
            SetupDiplexerSignalRoute(this.MixFreqBandRoute);

        }


        /// <summary>
        /// Bands 7 and 8 use the V-band IF path, band 9 uses the W-band path, and every other band
        /// uses the standard path. Nothing happens while the diplexer reference is null.
        /// </summary>
        private void SetupDiplexerSignalRoute(MixFreqBandRouteSelectEnum band)
        {
            if (this.m_DiplexerFESignalRoute != null)
            {
                switch (band)
                {
                    case MixFreqBandRouteSelectEnum.UWBand7:
                    case MixFreqBandRouteSelectEnum.UWBand8:
                        {
                            this.m_DiplexerFESignalRoute.IFRoute = DiplexerFESignalRoute.IfRoute.VBand;
                        }
                        break;
                    case MixFreqBandRouteSelectEnum.UWBand9:
                        {
                            this.m_DiplexerFESignalRoute.IFRoute = DiplexerFESignalRoute.IfRoute.WBand;
                        }
                        break;
                    default:
                        {
                            this.m_DiplexerFESignalRoute.IFRoute = DiplexerFESignalRoute.IfRoute.Standard;
                        }
                        break;
                }
            }

        }
        
        /// <summary>
        /// Maps the current band to the second latch's value. Any band not listed here, including
        /// the three ExtMix2x sub-band cases handled elsewhere when the latch-setting field has
        /// been left out, returns 0.
        /// </summary>
        protected virtual uint GetFERouteShiftRegisterLatchSetting()
        {
            uint regValue = 0;
            switch (m_MixFreqBandRoute)
            {
                case MixFreqBandRouteSelectEnum.RFBand0:
                    regValue = Band0ShiftRegister;
                    break;
                case MixFreqBandRouteSelectEnum.UWBand1:
                    regValue = Band1ShiftRegister;
                    break;
                case MixFreqBandRouteSelectEnum.UWBand2:
                    regValue = Band2ShiftRegister;
                    break;
                case MixFreqBandRouteSelectEnum.UWBand3:
                    regValue = Band3ShiftRegister;
                    break;
                case MixFreqBandRouteSelectEnum.UWBand4:
                    regValue = Band4ShiftRegister;
                    break;
                case MixFreqBandRouteSelectEnum.UWBand5:
                    regValue = Band5ShiftRegister;
                    break;
                case MixFreqBandRouteSelectEnum.UWBand6:
                    regValue = Band6ShiftRegister;
                    break;
                case MixFreqBandRouteSelectEnum.UWBand7:
                    regValue = Band7ShiftRegister;
                    break;
                case MixFreqBandRouteSelectEnum.UWBand8:
                    regValue = Band8ShiftRegister;
                    break;
                case MixFreqBandRouteSelectEnum.UWBand9:
                    regValue = Band9ShiftRegister;
                    break;
                case MixFreqBandRouteSelectEnum.ExMxBandX1:
                    regValue = ExtMix1xShiftRegister;
                    break;
                case MixFreqBandRouteSelectEnum.ExMxBandX2:
                    regValue = ExtMix2xLShiftRegister;
                    break;
                case MixFreqBandRouteSelectEnum.ExMxBandX2A:
                    regValue = ExtMix2xAShiftRegister;
                    break;
                case MixFreqBandRouteSelectEnum.ExMxBandX2B:
                    regValue = ExtMix2xBShiftRegister;
                    break;
                case MixFreqBandRouteSelectEnum.ExMxBandX2C:
                    regValue = ExtMix2xCShiftRegister;
                    break;
            }
            return regValue;
        }
        /// <summary>
        /// The CalFile indices are row numbers in the ExtMix2XPathBandWidths file. The other
        /// indices select entries in the doubler min and max arrays, where start and stop share one
        /// index because they live in separate arrays.
        /// </summary>
        private static class ExtMixConsts
        {
            public const int CalFileBandAStartIndx = 4;
            public const int CalFileBandAStopIndx = 5;
            public const int CalFileBandBStartIndx = 6;
            public const int CalFileBandBStopIndx = 7;
            public const int CalFileBandCStartIndx = 8;
            public const int CalFileBandCStopIndx = 9;
            public const int FullBandStartIndx = 0;
            public const int FullBandStopIndx = 0;
            public const int BandAStartIndx = 1;
            public const int BandAStopIndx = 1;
            public const int BandBStartIndx = 2;
            public const int BandBStopIndx = 2;
            public const int BandCStartIndx = 3;
            public const int BandCStopIndx = 3;
        }

        /// <summary>
        /// Halves each changed band edge before storing it, so a row value of 9e9 stores a limit of
        /// 4.5e9; rows outside 4 to 9 are ignored.
        /// </summary>
        void ExtMix2XBandWidthRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int row = e.Index;
            double value = e.Value;
            switch (row)
            {
                case ExtMixConsts.CalFileBandAStartIndx:
                    // Only band A's start is clamped, to twice the full-band minimum. With the
                    // default 3.9e9, a row value of 7e9 becomes 7.8e9 and stores 3.9e9.
                    if (value < m_TofinoDoublerMinYTOLOFreq[0] * 2)
                        value = m_TofinoDoublerMinYTOLOFreq[0] * 2;
                    m_TofinoDoublerMinYTOLOFreq[1] = value / 2;
                    break;
                case ExtMixConsts.CalFileBandAStopIndx:
                    m_TofinoDoublerMaxYTOLOFreq[1] = value / 2;
                    break;
                case ExtMixConsts.CalFileBandBStartIndx:
                    m_TofinoDoublerMinYTOLOFreq[2] = value / 2;
                    break;
                case ExtMixConsts.CalFileBandBStopIndx:
                    m_TofinoDoublerMaxYTOLOFreq[2] = value / 2;
                    break;
                case ExtMixConsts.CalFileBandCStartIndx:
                    m_TofinoDoublerMinYTOLOFreq[3] = value / 2;
                    break;
                case ExtMixConsts.CalFileBandCStopIndx:
                    m_TofinoDoublerMaxYTOLOFreq[3] = value / 2;
                    break;
                default:
                    break;
            }

        }
        /// <summary>
        /// Only ReBind assigns this reference, so it stays null until ReBind has run.
        /// </summary>
        DiplexerFESignalRoute m_DiplexerFESignalRoute;
        /// <summary>
        /// These are static and writable, so all instances share them and a change made through any
        /// one instance affects every front end of this type.
        /// </summary>
        protected static uint ExtMix2xARegister = 6657;
        protected static uint ExtMix2xBRegister = 6657;
        protected static uint ExtMix2xCRegister = 23041;
        protected static uint Band0ShiftRegister = 3;
        protected static uint Band1ShiftRegister = 3;
        protected static uint Band2ShiftRegister = 0;
        protected static uint Band3ShiftRegister = 3;
        protected static uint Band4ShiftRegister = 0;
        protected static uint Band5ShiftRegister = 2;
        protected static uint Band6ShiftRegister = 0;
        protected static uint Band7ShiftRegister = 2;
        protected static uint Band8ShiftRegister = 2;
        protected static uint Band9ShiftRegister = 2;
        protected static uint ExtMix1xShiftRegister = 3;
        protected static uint ExtMix2xAShiftRegister = 1;
        protected static uint ExtMix2xBShiftRegister = 2;
        protected static uint ExtMix2xCShiftRegister = 2;
        protected static uint ExtMix2xLShiftRegister = 0;
        /// <summary>
        /// Bound in Bind. SetFEControlLatches checks Bound before using it, so the latch may stay
        /// unbound without causing an error.
        /// </summary>
        public Latch SwitchControl2AllLatch;
    }
}
