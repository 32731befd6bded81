/*
 * Drives the IF switch amplifier: two select latches route the IF input by band and the IF output
 * by an on/off flag, and six further latches give amplifier supply, gate and temperature readings
 * as scaled analog test points. Bind must run before Init and before any reading or routing,
 * because it binds every latch and fetches the capabilities container that Init writes to. The
 * band last routed is cached, so the input latch is rewritten only when the band changes, while
 * the output latch is written on every call.
 */
namespace HADS
{
    using Agilent.SAPhysics;
    using Keysight.Physics;

    public class IFSwitchAmplifierRoute : LogicalMeasHW
    {
        #region Enums

        public enum IFSwitchSelectEnum
        {
            VBand       = 3,
            WBand       = 2,
            IFOutToTofino       = 0,
            IFOutToRearPanel    = 1
        }
        #endregion

        #region Constants

        // Constants for IF switch amplifier ADC scaling

        private const double AMP1_VDD_SCALEFACTOR = 9932.8;

        /// <summary>
        /// The gate-voltage factors are negative, so a positive raw count reads back negative; a
        /// raw 10440 gives about -2.0.
        /// </summary>
        private const double AMP1_VGG_SCALEFACTOR = -5219.84;

        private const double AMP1_THERM_SCALEFACTOR = 2562.076;

        private const double AMP2_VDD_SCALEFACTOR = 9932.8;

        private const double AMP2_VGG_SCALEFACTOR = -5219.84;

        private const double AMP2_THERM_SCALEFACTOR = 2562.076;

        #endregion

        private HWCapabilitiesContainer m_HwCapabilities;
        private MixFreqBandRouteSelectEnum m_CurrentBandRoute;

        public Latch Amp1VDDJ2InputPath;
        public Latch Amp1VGGJ2InputPath;
        public Latch Amp1ThermometerNearAmpInJ2Path;
        public Latch Amp2VGGJ5InputPath;
        public Latch Amp2VDDJ5InputPath;
        public Latch Amp2ThermometerNearAmpInJ5Path;
        public Latch IFInputSelect;
        public Latch IFOutputSelect;

        [AnalogDebugTestpoint("IFSwitchAmp_Amp1_Vdd")]
        public double Amp1_Vdd
        {
            get { return ReadADC(Amp1VDDJ2InputPath, AMP1_VDD_SCALEFACTOR); }
        }

        [AnalogDebugTestpoint("IFSwitchAmp_Amp1_Vgg")]
        public double Amp1_Vgg
        {
            get { return ReadADC(Amp1VGGJ2InputPath, AMP1_VGG_SCALEFACTOR); }
        }

        [AnalogDebugTestpoint("IFSwitchAmp_Amp1_ThermometerDegC")]
        public double Amp1_ThermDegC
        {
            // The thermometer count is scaled like the others and then divided by 0.00625: a raw
            // 256 gives 256 / 2562.076 ≈ 0.0999, then about 15.99.
            get { return ReadADC(Amp1ThermometerNearAmpInJ2Path, AMP1_THERM_SCALEFACTOR) / 0.00625; }
        }

        [AnalogDebugTestpoint("IFSwitchAmp_Amp2_Vdd")]
        public double Amp2_Vdd
        {
            get { return ReadADC(Amp2VDDJ5InputPath, AMP2_VDD_SCALEFACTOR); }
        }

        [AnalogDebugTestpoint("IFSwitchAmp_Amp2_Vgg")]
        public double Amp2_Vgg
        {
            get { return ReadADC(Amp2VGGJ5InputPath, AMP2_VGG_SCALEFACTOR); }
        }

        [AnalogDebugTestpoint("IFSwitchAmp_Amp2_ThermometerDegC")]
        public double Amp2_ThermDegC
        {
            get { return ReadADC(Amp2ThermometerNearAmpInJ5Path, AMP2_THERM_SCALEFACTOR) / 0.00625; }
        }

        public IFSwitchAmplifierRoute()
            : base()
        {
            
        }

        /// <summary>
        /// Every latch is bound without a null check, so each public latch field must be assigned
        /// before Bind is called.
        /// </summary>
        public override void Bind(HardwareManager hardwareManager)
        {
            Amp1VDDJ2InputPath.Bind(hardwareManager);
            Amp1VGGJ2InputPath.Bind(hardwareManager);
            Amp1ThermometerNearAmpInJ2Path.Bind(hardwareManager);
            Amp2VGGJ5InputPath.Bind(hardwareManager);
            Amp2VDDJ5InputPath.Bind(hardwareManager);
            Amp2ThermometerNearAmpInJ5Path.Bind(hardwareManager);
            IFInputSelect.Bind(hardwareManager);
            IFOutputSelect.Bind(hardwareManager);
            // The as cast yields null when the named hardware is absent or of another type, and
            // Init then dereferences it when the option is present.
            m_HwCapabilities = hardwareManager.GetHardware("HWCapabilitiesContainer") as HWCapabilitiesContainer;
        }

        public override void Init()
        {
            // Relies on Bind having run, since m_HwCapabilities is assigned only there.
            if (m_PathModelOptions.IsOption("CRW"))
            {
                m_HwCapabilities.WidebandIFOutPresent = true;
            }

            // Initialize/Update temperature values before the first sweep
            ulong dataRead = 0;
            // Only the act of reading matters here; both reads share one local and the value is
            // not kept.
            Amp1ThermometerNearAmpInJ2Path.Get(ref dataRead);        
            Amp2ThermometerNearAmpInJ5Path.Get(ref dataRead);            
        }

        public void SetIFSwitchSignalRoute(MixFreqBandRouteSelectEnum band, bool ifOutputOn)
        {
            // m_CurrentBandRoute starts at the enum's default value, so a first call with that
            // value leaves IFInputSelect unwritten.
            if (band != m_CurrentBandRoute)
            {
                switch (band)
                {
                    // Only UWBand7 and UWBand8 change the input latch, to VBand and WBand; any
                    // other band is still cached but leaves the latch at its last setting.
                    case MixFreqBandRouteSelectEnum.UWBand7:
                        IFInputSelect.Set((byte)IFSwitchSelectEnum.VBand);
                        break;
                    case MixFreqBandRouteSelectEnum.UWBand8:
                        IFInputSelect.Set((byte)IFSwitchSelectEnum.WBand);
                        break;
                }
                m_CurrentBandRoute = band;
            }

            // Unlike the input, the output route is rewritten on every call and does not depend on
            // the band cache.
            if (ifOutputOn)
            {
                IFOutputSelect.Set((byte)IFSwitchSelectEnum.IFOutToRearPanel);
            }
            else
            {
                IFOutputSelect.Set((byte)IFSwitchSelectEnum.IFOutToTofino);
            }
        }

        /// <summary>
        /// Divides the latch's raw unsigned count by the factor with no offset; for example, a raw
        /// 19866 with 9932.8 gives 2.0.
        /// </summary>
        private double ReadADC(Latch latch, double scaleFactor)
        {
            uint dataRead = 0;
            latch.Get(ref dataRead);
            return dataRead / scaleFactor;
        }
    }
}
