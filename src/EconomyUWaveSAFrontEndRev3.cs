/*
 * Models a front end whose frequency band is chosen by writing one fixed pattern of values to
 * seventeen hardware latches, with preamp gain, electronic attenuation and a calibration-signal
 * source switched around that band. Bind must run first, because it binds every latch and fetches
 * the gain and diagnostics devices that the other members dereference. The band getter reads all
 * latches back and matches them against per-band patterns. The band setter writes a pattern and
 * then re-sends the stored preamp route, whose gain choice depends on the cached band. Each
 * calibrator enable method saves the preamp latch value into one shared field, and the matching
 * disable method writes it back.
 */
namespace HADS
{
    using System.Collections;
    using Agilent.Physics.Blocks;
    using Agilent.Physics.Blocks.ElecAtten;
    using Agilent.Physics.Blocks.FE;
    using Agilent.Physics.NativeInterface;
    using Agilent.SAPhysics.AlignData.CalFiles;

    /// <summary>
    /// EconomyRFFrontEnd model
    /// </summary>
    public class EconomyUWaveSAFrontEndRev3 : EconomyUWaveSAFrontEndRev2
    {
        /// <summary>
        /// Synthesizer band switch control
        /// </summary>
        public Latch R1BandSwitch1To0Latch;

        /// <summary>
        /// Synthesizer band switch control
        /// </summary>
        public Latch R1BandSwitch5To4Latch;

        /// <summary>
        /// Synthesizer band switch control
        /// </summary>
        public Latch R1BandSwitch8Latch;

        /// <summary>
        /// Synthesizer band switch control
        /// </summary>
        public Latch R2BandSwitch0Latch;

        /// <summary>
        /// Synthesizer band switch control
        /// </summary>
        public Latch R2BandSwitch8Latch;

        /// <summary>
        /// Synthesizer band switch control
        /// </summary>
        public Latch R2BandSwitch15To13Latch;

        /// <summary>
        /// Synthesizer band switch control
        /// </summary>
        public Latch R3BandSwitch1Latch;

        /// <summary>
        /// Synthesizer band switch control
        /// </summary>
        public Latch R3BandSwitch8To4Latch;

        /// <summary>
        /// Synthesizer band switch control
        /// </summary>
        public Latch R3BandSwitch11Latch;

        /// <summary>
        /// Synthesizer band switch control
        /// </summary>
        public Latch R3BandSwitch15To13Latch;

        /// <summary>
        /// 2nd LO Switch control
        /// </summary>
        public Latch SecondLOSwitch7To5Latch;

        /// <summary>
        /// 2nd LO Switch control
        /// </summary>
        public Latch SecondLOSwitch10To9Latch;

        /// <summary>
        /// 1st LO Power control
        /// </summary>
        public Latch FirstLOPower1Latch;

        /// <summary>
        /// 1st LO Switch control
        /// </summary>
        public Latch FirstLOSwitch2Latch;

        /// <summary>
        /// 1st LO Switch control
        /// </summary>
        public Latch FirstLOSwitch10tO9Latch;

        /// <summary>
        /// 1st LO Switch control
        /// </summary>
        public Latch FirstLOSwitch12Latch;

        /// <summary>
        /// RFPreamp Gain
        /// </summary>
        protected EconomyRFPreampGainRev1 m_RFPreampGain1;

        /// <summary>
        /// 50MHz cal source/22.5 PT source selection device
        /// </summary>
        protected SAFecDiagnosticsEconUWRev1 m_PSSel50MHzOr22P5MHz;

        /// <summary>
        /// store the channel value of SEM hardware for Preamp PATH whose name is EATT_PA_CAL
        /// </summary>
        protected int EATT_PA_CAL_ChannelValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="EconomyUWaveSAFrontEndRev3"/> class.
        /// Constructor, local initialization
        /// </summary>
        public EconomyUWaveSAFrontEndRev3()
        {
            // Runs at construction, so the preamp-enabled band list is rebuilt every time an
            // instance is created. Because the call is virtual, an override in a further subclass
            // would run before that subclass's own constructor body has executed.
            SetPreampEnabledBandList();
        }

        /// <summary>
        /// ElecAttenRoute
        /// </summary>
        public override FESignalRoute.ElecAttenRouteSelectEnum ElecAttenRoute
        {
            // Returns the stored route only; no hardware is queried. The preamp route setter reads
            // the same field to decide whether the attenuator value must be written again.
            get
            {
                return m_ElecAttenRoute;
            }

            // Storing a new route moves no switch in this class; its effect shows at the next
            // preamp route change, which compares the field against ElecAttenBypass.
            set
            {
                m_ElecAttenRoute = value;
            }
        }

        /// <summary>
        /// ECalRoute
        /// </summary>
        public override FESignalRoute.ECalRouteSelectEnum ECalRoute
        {
            // Plain field read with no hardware access, kept as an override so callers see the
            // same stored selection through the base type.
            get
            {
                return m_ECalRoute;
            }

            // The setter only records the selection; unlike the band setter, nothing is written to
            // a latch or device here.
            set
            {
                m_ECalRoute = value;
            }
        }

        /// <summary>
        /// Set electrical attenuator
        /// </summary>
        public override double ElecAttenValueInDB
        {
            set
            {
                // When no attenuator device is held, the requested value is dropped without error
                // and the cached value keeps its previous content, so the getter goes on reporting
                // the old figure.
                if (m_ElecAtten != null)
                {
                    // The device receives the request first; its own CurrentValueInDB is then read
                    // back below.
                    m_ElecAtten.CurrentValueInDB = value;
                    // Caches what the device reports after the write rather than the requested
                    // number, so the getter and the preamp route setter both see the device's own
                    // setting.
                    m_ElecAttenValueInDB = m_ElecAtten.CurrentValueInDB;
                }
            }

            get
            {
                // Returns the cached value, not a fresh device read; only the setter above updates
                // it, and the preamp route setter re-sends it to the device.
                return m_ElecAttenValueInDB;
            }
        }

        /// <summary>
        /// Get or set preamp route.  Setting it will also set the preamp gain accordingly
        /// </summary>
        public override FESignalRoute.PreampRouteSelectEnum PreampRoute
        {
            get
            {
                // Returns the last route stored, even if the gain devices were changed directly
                // since.
                return m_PreampRoute;
            }

            set
            {
                // Stored before any gain is touched because the band setter later passes this
                // field back through this setter to re-derive the gains for a new band.
                m_PreampRoute = value;

                // fixed bands
                if (m_MixFreqBandRoute == MixFreqBandRouteSelectEnum.RFBand0)
                {
                    // The band is taken from the cached field, not from a latch read, so it
                    // reflects whichever band was last set or read through MixFreqBandRoute. In RF
                    // band 0 both preamp-on routes enable the RF preamp gain.
                    switch (m_PreampRoute)
                    {
                        case FESignalRoute.PreampRouteSelectEnum.Preamp:
                            // Example: with the cached band RFBand0, choosing Preamp writes the RF
                            // preamp's MaxValueInDB; the microwave preamp gain is not touched in
                            // this branch.
                            m_RFPreampGain.CurrentValueInDB = m_RFPreampGain.MaxValueInDB;
                            break;
                        case FESignalRoute.PreampRouteSelectEnum.RFPreampOnly:
                            // RFPreampOnly behaves the same as Preamp in this band, since only the
                            // RF preamp is in use here.
                            m_RFPreampGain.CurrentValueInDB = m_RFPreampGain.MaxValueInDB;
                            break;
                        case FESignalRoute.PreampRouteSelectEnum.PreampBypass:
                            // Bypass writes the RF preamp's minimum, which is what this code uses
                            // for the preamp-off state.
                            m_RFPreampGain.CurrentValueInDB = m_RFPreampGain.MinValueInDB;
                            break;
                    }
                }
                else if (m_MixFreqBandRoute == MixFreqBandRouteSelectEnum.UWBand1)
                {
                    // In UW band 1 only the full Preamp route enables the RF preamp; RFPreampOnly
                    // gets minimum gain here, the reverse of its treatment in RF band 0.
                    switch (m_PreampRoute)
                    {
                        case FESignalRoute.PreampRouteSelectEnum.Preamp:
                            m_RFPreampGain.CurrentValueInDB = m_RFPreampGain.MaxValueInDB;
                            break;
                        case FESignalRoute.PreampRouteSelectEnum.RFPreampOnly:
                            // Example: cached band UWBand1 with RFPreampOnly writes MinValueInDB
                            // to the RF preamp, exactly as PreampBypass does below.
                            m_RFPreampGain.CurrentValueInDB = m_RFPreampGain.MinValueInDB;
                            break;
                        case FESignalRoute.PreampRouteSelectEnum.PreampBypass:
                            m_RFPreampGain.CurrentValueInDB = m_RFPreampGain.MinValueInDB;
                            break;
                    }
                }
                else
                {
                    // Every other cached value, meaning UW bands 2 to 10 and also InvalidBand,
                    // selects the microwave preamp instead; the RF preamp gain keeps whatever it
                    // last held.
                    switch (m_PreampRoute)
                    {
                        // A route value outside the three listed cases matches nothing in any of
                        // the three switches, leaving both gains unchanged.
                        case FESignalRoute.PreampRouteSelectEnum.Preamp:
                            // Example: with cached band UWBand3, Preamp writes the microwave
                            // preamp's MaxValueInDB, while RFPreampOnly and PreampBypass both
                            // write its MinValueInDB.
                            m_UWPreampGain.CurrentValueInDB = m_UWPreampGain.MaxValueInDB;
                            break;
                        case FESignalRoute.PreampRouteSelectEnum.RFPreampOnly:
                            m_UWPreampGain.CurrentValueInDB = m_UWPreampGain.MinValueInDB;
                            break;
                        case FESignalRoute.PreampRouteSelectEnum.PreampBypass:
                            m_UWPreampGain.CurrentValueInDB = m_UWPreampGain.MinValueInDB;
                            break;
                    }
                }

                // keep attenuation constant upon changing to and from preamp to bypass
                if (m_ElecAttenRoute != FESignalRoute.ElecAttenRouteSelectEnum.ElecAttenBypass)
                {
                    // Re-sends the cached attenuation after the gain change so the attenuator
                    // setting is kept across a preamp switch; with the route at ElecAttenBypass
                    // the device is left alone. This step expects an attenuator device to be held,
                    // since it is used here directly.
                    m_ElecAtten.CurrentValueInDB = ElecAttenValueInDB;
                }
            }
        }

        /// <summary>
        /// MixFreqBandRoute
        /// </summary>
        public override MixFreqBandRouteSelectEnum MixFreqBandRoute
        {
            // Reads the live latch states and classifies them, overwriting the cached band field
            // as a side effect; the preamp route setter later relies on that cached field.
            get
            {
                // Each local is passed by reference to a latch Get call below, so the comparisons
                // use the values the latches report rather than these starting zeros.
                uint r1Bit1To0BandState = 0;
                uint r1Bit5To4BandState = 0;
                uint r1Bit8BandState = 0;
                uint r2Bit0BandState = 0;
                uint r2Bit8BandState = 0;
                uint r2Bit15To13BandState = 0;
                uint r3Bit1BandState = 0;
                uint r3Bit8To4BandState = 0;
                uint r3Bit11BandState = 0;
                uint r3Bit15To13BandState = 0;
                uint secondLOBandStateBit7To5 = 0;
                uint secondLOBandStateBit10To9 = 0;
                uint firstLOPowerBandState = 0;
                uint firstLOSwitch2BandState = 0;
                uint firstLOBandStateBit10To9 = 0;
                uint firstLOSwitch12BandState = 0;
                // Holds the 2nd IF select state, read from a latch inherited by this class rather
                // than declared among the fields above.
                uint secondIFBandState = 0;

                // All seventeen latches are read before any comparison is made, so one call to
                // this getter performs seventeen hardware reads.
                this.R1BandSwitch1To0Latch.Get(ref r1Bit1To0BandState);
                this.R1BandSwitch5To4Latch.Get(ref r1Bit5To4BandState);
                this.R1BandSwitch8Latch.Get(ref r1Bit8BandState);
                this.R2BandSwitch0Latch.Get(ref r2Bit0BandState);
                this.R2BandSwitch8Latch.Get(ref r2Bit8BandState);
                this.R2BandSwitch15To13Latch.Get(ref r2Bit15To13BandState);
                this.R3BandSwitch1Latch.Get(ref r3Bit1BandState);
                this.R3BandSwitch8To4Latch.Get(ref r3Bit8To4BandState);
                this.R3BandSwitch11Latch.Get(ref r3Bit11BandState);
                this.R3BandSwitch15To13Latch.Get(ref r3Bit15To13BandState);
                this.SecondLOSwitch7To5Latch.Get(ref secondLOBandStateBit7To5);
                this.SecondLOSwitch10To9Latch.Get(ref secondLOBandStateBit10To9);
                // The first-LO power state is read, but it appears in none of the band patterns
                // below, so it has no influence on which band is reported.
                this.FirstLOPower1Latch.Get(ref firstLOPowerBandState);
                this.FirstLOSwitch2Latch.Get(ref firstLOSwitch2BandState);
                this.FirstLOSwitch10tO9Latch.Get(ref firstLOBandStateBit10To9);
                this.FirstLOSwitch12Latch.Get(ref firstLOSwitch12BandState);
                // SecondIfSelectLatch is the only latch read here that is not declared in this
                // class.
                this.SecondIfSelectLatch.Get(ref secondIFBandState);

                // Patterns are tested in order and the first full match wins; each needs sixteen
                // states to equal that band's constants. RF band 0 and UW band 1 are told apart by
                // R1 bit 8 (1 against 0), R3 bit 1 (0 against 1) and the 2nd IF select (0 against
                // 1). Where two differently named constants hold the same value, as both first-LO
                // bit 12 constants do, that comparison cannot separate bands and the other latches
                // decide.
                if ((r1Bit1To0BandState == BandLatchValue.R1Bit1To0_Band0_2And6_9 &&
                    r1Bit5To4BandState == BandLatchValue.R1Bit5To4_Band0_1 &&
                    r1Bit8BandState == BandLatchValue.R1Bit8_Band0 &&
                    r2Bit0BandState == BandLatchValue.R2Bit0_Band0_1And7And9 &&
                    r2Bit8BandState == BandLatchValue.R2Bit8_Band0_6And8 &&
                    r2Bit15To13BandState == BandLatchValue.R2Bit15To13_Band0 &&
                    r3Bit1BandState == BandLatchValue.R3Bit1_Band0And2_9 &&
                    r3Bit8To4BandState == BandLatchValue.R3Bit8To4_Band0_2And4 &&
                    r3Bit11BandState == BandLatchValue.R3Bit11_Band0_3And6_9 &&
                    r3Bit15To13BandState == BandLatchValue.R3Bit15To13_Band0_1 &&
                    secondLOBandStateBit7To5 == SecondLOSelectValue.SecondLO_Bit7To5_Band0And7And9 &&
                    secondLOBandStateBit10To9 == SecondLOSelectValue.SecondLO_Bit10To9_Band0And7And9 &&
                    firstLOSwitch2BandState == FirstLOSelectValue.FirstLO_Bit2_Band1 &&
                    firstLOBandStateBit10To9 == FirstLOSelectValue.FirstLO_Bit10To9_Band0 &&
                    firstLOSwitch12BandState == FirstLOSelectValue.FirstLO_Bit12_Band0_1 &&
                    secondIFBandState == SecondIFSelectValue.SecondIF_Select_Band0And7And9))
                {
                    ////RF band
                    m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.RFBand0;
                }
                else if ((r1Bit1To0BandState == BandLatchValue.R1Bit1To0_Band0_2And6_9 &&
                          r1Bit5To4BandState == BandLatchValue.R1Bit5To4_Band0_1 &&
                          r1Bit8BandState == BandLatchValue.R1Bit8_Band1_9 &&
                          r2Bit0BandState == BandLatchValue.R2Bit0_Band0_1And7And9 &&
                          r2Bit8BandState == BandLatchValue.R2Bit8_Band0_6And8 &&
                          r2Bit15To13BandState == BandLatchValue.R2Bit15To13_Band0 &&
                          r3Bit1BandState == BandLatchValue.R3Bit1_Band1 &&
                          r3Bit8To4BandState == BandLatchValue.R3Bit8To4_Band0_2And4 &&
                          r3Bit11BandState == BandLatchValue.R3Bit11_Band0_3And6_9 &&
                          r3Bit15To13BandState == BandLatchValue.R3Bit15To13_Band0_1 &&
                          secondLOBandStateBit7To5 == SecondLOSelectValue.SecondLO_Bit7To5_Band1 &&
                          secondLOBandStateBit10To9 == SecondLOSelectValue.SecondLO_Bit10To9_Band1 &&
                          firstLOSwitch2BandState == FirstLOSelectValue.FirstLO_Bit2_Band1 &&
                          firstLOBandStateBit10To9 == FirstLOSelectValue.FirstLO_Bit10To9_Band1 &&
                          firstLOSwitch12BandState == FirstLOSelectValue.FirstLO_Bit12_Band0_1 &&
                          secondIFBandState == SecondIFSelectValue.SecondIF_Select_Band1))
                {
                    ////Uw band1
                    m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand1;
                }
                else if ((r1Bit1To0BandState == BandLatchValue.R1Bit1To0_Band0_2And6_9 &&
                          r1Bit5To4BandState == BandLatchValue.R1Bit5To4_Band2_5 &&
                          r1Bit8BandState == BandLatchValue.R1Bit8_Band1_9 &&
                          r2Bit0BandState == BandLatchValue.R2Bit0_Band2_6And8 &&
                          r2Bit8BandState == BandLatchValue.R2Bit8_Band0_6And8 &&
                          r2Bit15To13BandState == BandLatchValue.R2Bit15To13_Band1_6And8 &&
                          r3Bit1BandState == BandLatchValue.R3Bit1_Band0And2_9 &&
                          r3Bit8To4BandState == BandLatchValue.R3Bit8To4_Band0_2And4 &&
                          r3Bit11BandState == BandLatchValue.R3Bit11_Band0_3And6_9 &&
                          r3Bit15To13BandState == BandLatchValue.R3Bit15To13_Band2_3 &&
                          secondLOBandStateBit7To5 == SecondLOSelectValue.SecondLO_Bit7To5_Band2_6And8 &&
                          secondLOBandStateBit10To9 == SecondLOSelectValue.SecondLO_Bit10To9_Band2_6And8 &&
                          firstLOSwitch2BandState == FirstLOSelectValue.FirstLO_Bit2_Band1 &&
                          firstLOBandStateBit10To9 == FirstLOSelectValue.FirstLO_Bit10To9_Band2_9 &&
                          firstLOSwitch12BandState == FirstLOSelectValue.FirstLO_Bit12_Band2_9 &&
                          secondIFBandState == SecondIFSelectValue.SecondIF_Select_Band2_6And8))
                {
                    ////Uw band2
                    m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand2;
                }
                else if ((r1Bit1To0BandState == BandLatchValue.R1Bit1To0_Band3 &&
                          r1Bit5To4BandState == BandLatchValue.R1Bit5To4_Band2_5 &&
                          r1Bit8BandState == BandLatchValue.R1Bit8_Band1_9 &&
                          r2Bit0BandState == BandLatchValue.R2Bit0_Band2_6And8 &&
                          r2Bit8BandState == BandLatchValue.R2Bit8_Band0_6And8 &&
                          r2Bit15To13BandState == BandLatchValue.R2Bit15To13_Band1_6And8 &&
                          r3Bit1BandState == BandLatchValue.R3Bit1_Band0And2_9 &&
                          r3Bit8To4BandState == BandLatchValue.R3Bit8To4_Band3 &&
                          r3Bit11BandState == BandLatchValue.R3Bit11_Band0_3And6_9 &&
                          r3Bit15To13BandState == BandLatchValue.R3Bit15To13_Band2_3 &&
                          secondLOBandStateBit7To5 == SecondLOSelectValue.SecondLO_Bit7To5_Band2_6And8 &&
                          secondLOBandStateBit10To9 == SecondLOSelectValue.SecondLO_Bit10To9_Band2_6And8 &&
                          firstLOSwitch2BandState == FirstLOSelectValue.FirstLO_Bit2_Band1 &&
                          firstLOBandStateBit10To9 == FirstLOSelectValue.FirstLO_Bit10To9_Band2_9 &&
                          firstLOSwitch12BandState == FirstLOSelectValue.FirstLO_Bit12_Band2_9 &&
                          secondIFBandState == SecondIFSelectValue.SecondIF_Select_Band2_6And8))
                {
                    ////Uw band3
                    m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand3;
                }
                else if ((r1Bit1To0BandState == BandLatchValue.R1Bit1To0_Band4 &&
                          r1Bit5To4BandState == BandLatchValue.R1Bit5To4_Band2_5 &&
                          r1Bit8BandState == BandLatchValue.R1Bit8_Band1_9 &&
                          r2Bit0BandState == BandLatchValue.R2Bit0_Band2_6And8 &&
                          r2Bit8BandState == BandLatchValue.R2Bit8_Band0_6And8 &&
                          r2Bit15To13BandState == BandLatchValue.R2Bit15To13_Band1_6And8 &&
                          r3Bit1BandState == BandLatchValue.R3Bit1_Band0And2_9 &&
                          r3Bit8To4BandState == BandLatchValue.R3Bit8To4_Band0_2And4 &&
                          r3Bit11BandState == BandLatchValue.R3Bit11_Band4_5 &&
                          r3Bit15To13BandState == BandLatchValue.R3Bit15To13_Band4_5 &&
                          secondLOBandStateBit7To5 == SecondLOSelectValue.SecondLO_Bit7To5_Band2_6And8 &&
                          secondLOBandStateBit10To9 == SecondLOSelectValue.SecondLO_Bit10To9_Band2_6And8 &&
                          firstLOSwitch2BandState == FirstLOSelectValue.FirstLO_Bit2_Band1 &&
                          firstLOBandStateBit10To9 == FirstLOSelectValue.FirstLO_Bit10To9_Band2_9 &&
                          firstLOSwitch12BandState == FirstLOSelectValue.FirstLO_Bit12_Band2_9 &&
                          secondIFBandState == SecondIFSelectValue.SecondIF_Select_Band2_6And8))
                {
                    ////Uw band4
                    m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand4;
                }
                else if ((r1Bit1To0BandState == BandLatchValue.R1Bit1To0_Band4 &&
                          r1Bit5To4BandState == BandLatchValue.R1Bit5To4_Band2_5 &&
                          r1Bit8BandState == BandLatchValue.R1Bit8_Band1_9 &&
                          r2Bit0BandState == BandLatchValue.R2Bit0_Band2_6And8 &&
                          r2Bit8BandState == BandLatchValue.R2Bit8_Band0_6And8 &&
                          r2Bit15To13BandState == BandLatchValue.R2Bit15To13_Band1_6And8 &&
                          r3Bit1BandState == BandLatchValue.R3Bit1_Band0And2_9 &&
                          r3Bit8To4BandState == BandLatchValue.R3Bit8To4_Band0_2And4 &&
                          r3Bit11BandState == BandLatchValue.R3Bit11_Band4_5 &&
                          r3Bit15To13BandState == BandLatchValue.R3Bit15To13_Band4_5 &&
                          secondLOBandStateBit7To5 == SecondLOSelectValue.SecondLO_Bit7To5_Band2_6And8 &&
                          secondLOBandStateBit10To9 == SecondLOSelectValue.SecondLO_Bit10To9_Band2_6And8 &&
                          firstLOSwitch2BandState == FirstLOSelectValue.FirstLO_Bit2_Band1 &&
                          firstLOBandStateBit10To9 == FirstLOSelectValue.FirstLO_Bit10To9_Band2_9 &&
                          firstLOSwitch12BandState == FirstLOSelectValue.FirstLO_Bit12_Band2_9 &&
                          secondIFBandState == SecondIFSelectValue.SecondIF_Select_Band2_6And8))
                {
                    ////Uw band5
                    m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand5;
                }
                else if ((r1Bit1To0BandState == BandLatchValue.R1Bit1To0_Band5 &&
                          r1Bit5To4BandState == BandLatchValue.R1Bit5To4_Band2_5 &&
                          r1Bit8BandState == BandLatchValue.R1Bit8_Band1_9 &&
                          r2Bit0BandState == BandLatchValue.R2Bit0_Band2_6And8 &&
                          r2Bit8BandState == BandLatchValue.R2Bit8_Band0_6And8 &&
                          r2Bit15To13BandState == BandLatchValue.R2Bit15To13_Band1_6And8 &&
                          r3Bit1BandState == BandLatchValue.R3Bit1_Band0And2_9 &&
                          r3Bit8To4BandState == BandLatchValue.R3Bit8To4_Band5 &&
                          r3Bit11BandState == BandLatchValue.R3Bit11_Band4_5 &&
                          r3Bit15To13BandState == BandLatchValue.R3Bit15To13_Band4_5 &&
                          secondLOBandStateBit7To5 == SecondLOSelectValue.SecondLO_Bit7To5_Band2_6And8 &&
                          secondLOBandStateBit10To9 == SecondLOSelectValue.SecondLO_Bit10To9_Band2_6And8 &&
                          firstLOSwitch2BandState == FirstLOSelectValue.FirstLO_Bit2_Band1 &&
                          firstLOBandStateBit10To9 == FirstLOSelectValue.FirstLO_Bit10To9_Band2_9 &&
                          firstLOSwitch12BandState == FirstLOSelectValue.FirstLO_Bit12_Band2_9 &&
                          secondIFBandState == SecondIFSelectValue.SecondIF_Select_Band2_6And8))
                {
                    ////Uw band6
                    m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand6;
                }
                else if ((r1Bit1To0BandState == BandLatchValue.R1Bit1To0_Band0_2And6_9 &&
                          r1Bit5To4BandState == BandLatchValue.R1Bit5To4_Band6_9 &&
                          r1Bit8BandState == BandLatchValue.R1Bit8_Band1_9 &&
                          r2Bit0BandState == BandLatchValue.R2Bit0_Band2_6And8 &&
                          r2Bit8BandState == BandLatchValue.R2Bit8_Band0_6And8 &&
                          r2Bit15To13BandState == BandLatchValue.R2Bit15To13_Band1_6And8 &&
                          r3Bit1BandState == BandLatchValue.R3Bit1_Band0And2_9 &&
                          r3Bit8To4BandState == BandLatchValue.R3Bit8To4_Band6_7 &&
                          r3Bit11BandState == BandLatchValue.R3Bit11_Band0_3And6_9 &&
                          r3Bit15To13BandState == BandLatchValue.R3Bit15To13_Band6_9 &&
                          secondLOBandStateBit7To5 == SecondLOSelectValue.SecondLO_Bit7To5_Band2_6And8 &&
                          secondLOBandStateBit10To9 == SecondLOSelectValue.SecondLO_Bit10To9_Band2_6And8 &&
                          firstLOSwitch2BandState == FirstLOSelectValue.FirstLO_Bit2_Band1 &&
                          firstLOBandStateBit10To9 == FirstLOSelectValue.FirstLO_Bit10To9_Band2_9 &&
                          firstLOSwitch12BandState == FirstLOSelectValue.FirstLO_Bit12_Band2_9 &&
                          secondIFBandState == SecondIFSelectValue.SecondIF_Select_Band2_6And8))
                {
                    ////Uw band7
                    m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand7;
                }
                else if ((r1Bit1To0BandState == BandLatchValue.R1Bit1To0_Band0_2And6_9 &&
                          r1Bit5To4BandState == BandLatchValue.R1Bit5To4_Band6_9 &&
                          r1Bit8BandState == BandLatchValue.R1Bit8_Band1_9 &&
                          r2Bit0BandState == BandLatchValue.R2Bit0_Band0_1And7And9 &&
                          r2Bit8BandState == BandLatchValue.R2Bit8_Band7And9 &&
                          r2Bit15To13BandState == BandLatchValue.R2Bit15To13_Band7And9 &&
                          r3Bit1BandState == BandLatchValue.R3Bit1_Band0And2_9 &&
                          r3Bit8To4BandState == BandLatchValue.R3Bit8To4_Band6_7 &&
                          r3Bit11BandState == BandLatchValue.R3Bit11_Band0_3And6_9 &&
                          r3Bit15To13BandState == BandLatchValue.R3Bit15To13_Band6_9 &&
                          secondLOBandStateBit7To5 == SecondLOSelectValue.SecondLO_Bit7To5_Band0And7And9 &&
                          secondLOBandStateBit10To9 == SecondLOSelectValue.SecondLO_Bit10To9_Band0And7And9 &&
                          firstLOSwitch2BandState == FirstLOSelectValue.FirstLO_Bit2_Band1 &&
                          firstLOBandStateBit10To9 == FirstLOSelectValue.FirstLO_Bit10To9_Band2_9 &&
                          firstLOSwitch12BandState == FirstLOSelectValue.FirstLO_Bit12_Band2_9 &&
                          secondIFBandState == SecondIFSelectValue.SecondIF_Select_Band0And7And9))
                {
                    ////Uw band8
                    m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand8;
                }
                else if ((r1Bit1To0BandState == BandLatchValue.R1Bit1To0_Band0_2And6_9 &&
                          r1Bit5To4BandState == BandLatchValue.R1Bit5To4_Band6_9 &&
                          r1Bit8BandState == BandLatchValue.R1Bit8_Band1_9 &&
                          r2Bit0BandState == BandLatchValue.R2Bit0_Band2_6And8 &&
                          r2Bit8BandState == BandLatchValue.R2Bit8_Band0_6And8 &&
                          r2Bit15To13BandState == BandLatchValue.R2Bit15To13_Band1_6And8 &&
                          r3Bit1BandState == BandLatchValue.R3Bit1_Band0And2_9 &&
                          r3Bit8To4BandState == BandLatchValue.R3Bit8To4_Band8_9 &&
                          r3Bit11BandState == BandLatchValue.R3Bit11_Band0_3And6_9 &&
                          r3Bit15To13BandState == BandLatchValue.R3Bit15To13_Band6_9 &&
                          secondLOBandStateBit7To5 == SecondLOSelectValue.SecondLO_Bit7To5_Band2_6And8 &&
                          secondLOBandStateBit10To9 == SecondLOSelectValue.SecondLO_Bit10To9_Band2_6And8 &&
                          firstLOSwitch2BandState == FirstLOSelectValue.FirstLO_Bit2_Band1 &&
                          firstLOBandStateBit10To9 == FirstLOSelectValue.FirstLO_Bit10To9_Band2_9 &&
                          firstLOSwitch12BandState == FirstLOSelectValue.FirstLO_Bit12_Band2_9 &&
                          secondIFBandState == SecondIFSelectValue.SecondIF_Select_Band2_6And8))
                {
                    ////Uw band9
                    m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand9;
                }
                else if ((r1Bit1To0BandState == BandLatchValue.R1Bit1To0_Band0_2And6_9 &&
                          r1Bit5To4BandState == BandLatchValue.R1Bit5To4_Band6_9 &&
                          r1Bit8BandState == BandLatchValue.R1Bit8_Band1_9 &&
                          r2Bit0BandState == BandLatchValue.R2Bit0_Band0_1And7And9 &&
                          r2Bit8BandState == BandLatchValue.R2Bit8_Band7And9 &&
                          r2Bit15To13BandState == BandLatchValue.R2Bit15To13_Band7And9 &&
                          r3Bit1BandState == BandLatchValue.R3Bit1_Band0And2_9 &&
                          r3Bit8To4BandState == BandLatchValue.R3Bit8To4_Band8_9 &&
                          r3Bit11BandState == BandLatchValue.R3Bit11_Band0_3And6_9 &&
                          r3Bit15To13BandState == BandLatchValue.R3Bit15To13_Band6_9 &&
                          secondLOBandStateBit7To5 == SecondLOSelectValue.SecondLO_Bit7To5_Band0And7And9 &&
                          secondLOBandStateBit10To9 == SecondLOSelectValue.SecondLO_Bit10To9_Band0And7And9 &&
                          firstLOSwitch2BandState == FirstLOSelectValue.FirstLO_Bit2_Band1 &&
                          firstLOBandStateBit10To9 == FirstLOSelectValue.FirstLO_Bit10To9_Band2_9 &&
                          firstLOSwitch12BandState == FirstLOSelectValue.FirstLO_Bit12_Band2_9 &&
                          secondIFBandState == SecondIFSelectValue.SecondIF_Select_Band0And7And9))
                {
                    ////Uw band10
                    m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand10;
                }
                else
                {
                    // Reached when the latch combination matches none of the eleven patterns, for
                    // example after individual latches were written directly. InvalidBand then
                    // becomes the cached band, which the preamp route setter treats like a
                    // microwave band.
                    m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.InvalidBand;
                }

                // Returns the freshly classified band, so every read re-queries all latches rather
                // than trusting the cached field.
                return m_MixFreqBandRoute;
            }

            set
            {
                // The comparison calls the getter, so it reads every latch from hardware. If the
                // hardware already holds the requested pattern, nothing is written and the preamp
                // route is not re-sent; otherwise the cached field is set before any latch write.
                if (MixFreqBandRoute != value)
                {
                    m_MixFreqBandRoute = value;
                    // Each case writes all seventeen latches in the same order: the R1, R2 and R3
                    // synthesizer groups, then the 2nd IF select, the 2nd LO and the 1st LO
                    // latches. After the switch, the stored preamp route is passed back through
                    // its own setter so the gains and attenuator are re-derived for the new cached
                    // band. InvalidBand has no case, so the field changes but no latch is written.
                    switch (m_MixFreqBandRoute)
                    {
                        // RF band 0 is the only pattern with R1 bit 8 at 1, first-LO power bit 1
                        // at 1 and first-LO bits 10-9 at 1.
                        case MixFreqBandRouteSelectEnum.RFBand0:
                            ////Rf band
                            this.R1BandSwitch1To0Latch.Set(BandLatchValue.R1Bit1To0_Band0_2And6_9);
                            // R1 bits 5-4 take 0 only for RF band 0 and UW band 1; UW bands 2 to 6
                            // write 3 and UW bands 7 to 10 write 2.
                            this.R1BandSwitch5To4Latch.Set(BandLatchValue.R1Bit5To4_Band0_1);
                            // R1 bit 8 is 1 only for RF band 0; every microwave band writes 0.
                            this.R1BandSwitch8Latch.Set(BandLatchValue.R1Bit8_Band0);
                            // R2 bit 0 is 0 for RF band 0 and UW bands 1, 8 and 10, and 1 for
                            // every other band.
                            this.R2BandSwitch0Latch.Set(BandLatchValue.R2Bit0_Band0_1And7And9);
                            // R2 bit 8 stays 0 for every band except UW bands 8 and 10, which
                            // write 1.
                            this.R2BandSwitch8Latch.Set(BandLatchValue.R2Bit8_Band0_6And8);
                            // R2 bits 15-13 get 3 for every band except UW bands 8 and 10, which
                            // get 7; the RF band 0 constant and the constant for bands 1 to 6 and
                            // 8 hold the same value, 3.
                            this.R2BandSwitch15To13Latch.Set(BandLatchValue.R2Bit15To13_Band0);
                            // R3 bit 1 is 1 only for UW band 1; all other bands write 0.
                            this.R3BandSwitch1Latch.Set(BandLatchValue.R3Bit1_Band0And2_9);
                            // R3 bits 8-4 get 0 for RF band 0 and UW bands 1, 2, 4 and 5, 2 for UW
                            // band 3, 4 for UW band 6, 17 for UW bands 7 and 8, and 9 for UW bands
                            // 9 and 10.
                            this.R3BandSwitch8To4Latch.Set(BandLatchValue.R3Bit8To4_Band0_2And4);
                            // R3 bit 11 is 1 only for UW bands 4, 5 and 6.
                            this.R3BandSwitch11Latch.Set(BandLatchValue.R3Bit11_Band0_3And6_9);
                            // R3 bits 15-13 step through 0 for RF band 0 and UW band 1, 2 for UW
                            // bands 2 and 3, 4 for UW bands 4 to 6, and 1 for UW bands 7 to 10.
                            this.R3BandSwitch15To13Latch.Set(BandLatchValue.R3Bit15To13_Band0_1);
                            // The 2nd IF select gets 0 for RF band 0 and UW bands 8 and 10, 1 for
                            // UW band 1, and 2 for the remaining microwave bands.
                            this.SecondIfSelectLatch.Set(SecondIFSelectValue.SecondIF_Select_Band0And7And9);
                            // 2nd LO bits 7-5 take 4 for RF band 0 and UW bands 8 and 10, 2 for UW
                            // band 1, and 1 for the other bands.
                            this.SecondLOSwitch7To5Latch.Set(SecondLOSelectValue.SecondLO_Bit7To5_Band0And7And9);
                            // 2nd LO bits 10-9 follow the same grouping as bits 7-5, with values
                            // 2, 1 and 0 respectively.
                            this.SecondLOSwitch10To9Latch.Set(SecondLOSelectValue.SecondLO_Bit10To9_Band0And7And9);
                            // This power bit is written for every band, but because the getter
                            // ignores it, reading the band back cannot confirm its state.
                            this.FirstLOPower1Latch.Set(FirstLOSelectValue.FirstLO_Bit1_Band0);
                            // First-LO bit 2 gets the same constant, 1, in every case, so it
                            // always holds the same state and never separates bands.
                            this.FirstLOSwitch2Latch.Set(FirstLOSelectValue.FirstLO_Bit2_Band1);
                            // First-LO bits 10-9 are 1 only for RF band 0, 0 only for UW band 1,
                            // and 2 for UW bands 2 to 10.
                            this.FirstLOSwitch10tO9Latch.Set(FirstLOSelectValue.FirstLO_Bit10To9_Band0);
                            // First-LO bit 12 is 1 for every band; its two constants hold the same
                            // value.
                            this.FirstLOSwitch12Latch.Set(FirstLOSelectValue.FirstLO_Bit12_Band0_1);
                            break;
                        // UW band 1 keeps RF band 0's values for R1 bits 5-4, R2 and R3 bits
                        // 15-13, and switches R3 bit 1, the 2nd IF select and both 2nd LO fields
                        // to values no other band uses.
                        case MixFreqBandRouteSelectEnum.UWBand1:
                            ////Uw band1
                            this.R1BandSwitch1To0Latch.Set(BandLatchValue.R1Bit1To0_Band0_2And6_9);
                            this.R1BandSwitch5To4Latch.Set(BandLatchValue.R1Bit5To4_Band0_1);
                            this.R1BandSwitch8Latch.Set(BandLatchValue.R1Bit8_Band1_9);
                            this.R2BandSwitch0Latch.Set(BandLatchValue.R2Bit0_Band0_1And7And9);
                            this.R2BandSwitch8Latch.Set(BandLatchValue.R2Bit8_Band0_6And8);
                            this.R2BandSwitch15To13Latch.Set(BandLatchValue.R2Bit15To13_Band0);
                            this.R3BandSwitch1Latch.Set(BandLatchValue.R3Bit1_Band1);
                            this.R3BandSwitch8To4Latch.Set(BandLatchValue.R3Bit8To4_Band0_2And4);
                            this.R3BandSwitch11Latch.Set(BandLatchValue.R3Bit11_Band0_3And6_9);
                            this.R3BandSwitch15To13Latch.Set(BandLatchValue.R3Bit15To13_Band0_1);
                            this.SecondIfSelectLatch.Set(SecondIFSelectValue.SecondIF_Select_Band1);
                            this.SecondLOSwitch7To5Latch.Set(SecondLOSelectValue.SecondLO_Bit7To5_Band1);
                            this.SecondLOSwitch10To9Latch.Set(SecondLOSelectValue.SecondLO_Bit10To9_Band1);
                            // From here on every microwave case writes 0 to the first-LO power
                            // latch, which separates all of them from RF band 0 on this latch.
                            this.FirstLOPower1Latch.Set(FirstLOSelectValue.FirstLO_Bit1_Band1_9);
                            this.FirstLOSwitch2Latch.Set(FirstLOSelectValue.FirstLO_Bit2_Band1);
                            // UW band 1 is the only band writing 0 to first-LO bits 10-9.
                            this.FirstLOSwitch10tO9Latch.Set(FirstLOSelectValue.FirstLO_Bit10To9_Band1);
                            this.FirstLOSwitch12Latch.Set(FirstLOSelectValue.FirstLO_Bit12_Band0_1);
                            break;
                        // UW bands 2 to 7 and 9 share the 2nd IF and 2nd LO values 2, 1 and 0.
                        // Band 2 differs from band 3 only in R1 bits 1-0 (0 against 2) and R3 bits
                        // 8-4 (0 against 2).
                        case MixFreqBandRouteSelectEnum.UWBand2:
                            ////Uw band2
                            this.R1BandSwitch1To0Latch.Set(BandLatchValue.R1Bit1To0_Band0_2And6_9);
                            this.R1BandSwitch5To4Latch.Set(BandLatchValue.R1Bit5To4_Band2_5);
                            this.R1BandSwitch8Latch.Set(BandLatchValue.R1Bit8_Band1_9);
                            // UW band 2 is the first band to set R2 bit 0 to 1.
                            this.R2BandSwitch0Latch.Set(BandLatchValue.R2Bit0_Band2_6And8);
                            this.R2BandSwitch8Latch.Set(BandLatchValue.R2Bit8_Band0_6And8);
                            this.R2BandSwitch15To13Latch.Set(BandLatchValue.R2Bit15To13_Band1_6And8);
                            this.R3BandSwitch1Latch.Set(BandLatchValue.R3Bit1_Band0And2_9);
                            this.R3BandSwitch8To4Latch.Set(BandLatchValue.R3Bit8To4_Band0_2And4);
                            this.R3BandSwitch11Latch.Set(BandLatchValue.R3Bit11_Band0_3And6_9);
                            // R3 bits 15-13 take 2 here, shared only with UW band 3.
                            this.R3BandSwitch15To13Latch.Set(BandLatchValue.R3Bit15To13_Band2_3);
                            this.SecondIfSelectLatch.Set(SecondIFSelectValue.SecondIF_Select_Band2_6And8);
                            this.SecondLOSwitch7To5Latch.Set(SecondLOSelectValue.SecondLO_Bit7To5_Band2_6And8);
                            this.SecondLOSwitch10To9Latch.Set(SecondLOSelectValue.SecondLO_Bit10To9_Band2_6And8);
                            this.FirstLOPower1Latch.Set(FirstLOSelectValue.FirstLO_Bit1_Band1_9);
                            this.FirstLOSwitch2Latch.Set(FirstLOSelectValue.FirstLO_Bit2_Band1);
                            this.FirstLOSwitch10tO9Latch.Set(FirstLOSelectValue.FirstLO_Bit10To9_Band2_9);
                            this.FirstLOSwitch12Latch.Set(FirstLOSelectValue.FirstLO_Bit12_Band2_9);
                            break;
                        // UW band 3 is the only band writing 2 to R1 bits 1-0 and 2 to R3 bits
                        // 8-4.
                        case MixFreqBandRouteSelectEnum.UWBand3:
                            ////Uw band3
                            this.R1BandSwitch1To0Latch.Set(BandLatchValue.R1Bit1To0_Band3);
                            this.R1BandSwitch5To4Latch.Set(BandLatchValue.R1Bit5To4_Band2_5);
                            this.R1BandSwitch8Latch.Set(BandLatchValue.R1Bit8_Band1_9);
                            this.R2BandSwitch0Latch.Set(BandLatchValue.R2Bit0_Band2_6And8);
                            this.R2BandSwitch8Latch.Set(BandLatchValue.R2Bit8_Band0_6And8);
                            this.R2BandSwitch15To13Latch.Set(BandLatchValue.R2Bit15To13_Band1_6And8);
                            this.R3BandSwitch1Latch.Set(BandLatchValue.R3Bit1_Band0And2_9);
                            this.R3BandSwitch8To4Latch.Set(BandLatchValue.R3Bit8To4_Band3);
                            this.R3BandSwitch11Latch.Set(BandLatchValue.R3Bit11_Band0_3And6_9);
                            this.R3BandSwitch15To13Latch.Set(BandLatchValue.R3Bit15To13_Band2_3);
                            this.SecondIfSelectLatch.Set(SecondIFSelectValue.SecondIF_Select_Band2_6And8);
                            this.SecondLOSwitch7To5Latch.Set(SecondLOSelectValue.SecondLO_Bit7To5_Band2_6And8);
                            this.SecondLOSwitch10To9Latch.Set(SecondLOSelectValue.SecondLO_Bit10To9_Band2_6And8);
                            this.FirstLOPower1Latch.Set(FirstLOSelectValue.FirstLO_Bit1_Band1_9);
                            this.FirstLOSwitch2Latch.Set(FirstLOSelectValue.FirstLO_Bit2_Band1);
                            this.FirstLOSwitch10tO9Latch.Set(FirstLOSelectValue.FirstLO_Bit10To9_Band2_9);
                            this.FirstLOSwitch12Latch.Set(FirstLOSelectValue.FirstLO_Bit12_Band2_9);
                            break;
                        // UW band 4 sets R1 bits 1-0 to 1, and switches R3 bit 11 to 1 and R3 bits
                        // 15-13 to 4 for the band 4 to 6 group.
                        case MixFreqBandRouteSelectEnum.UWBand4:
                            ////Uw band4
                            this.R1BandSwitch1To0Latch.Set(BandLatchValue.R1Bit1To0_Band4);
                            this.R1BandSwitch5To4Latch.Set(BandLatchValue.R1Bit5To4_Band2_5);
                            this.R1BandSwitch8Latch.Set(BandLatchValue.R1Bit8_Band1_9);
                            this.R2BandSwitch0Latch.Set(BandLatchValue.R2Bit0_Band2_6And8);
                            this.R2BandSwitch8Latch.Set(BandLatchValue.R2Bit8_Band0_6And8);
                            this.R2BandSwitch15To13Latch.Set(BandLatchValue.R2Bit15To13_Band1_6And8);
                            this.R3BandSwitch1Latch.Set(BandLatchValue.R3Bit1_Band0And2_9);
                            this.R3BandSwitch8To4Latch.Set(BandLatchValue.R3Bit8To4_Band0_2And4);
                            // R3 bit 11 becomes 1 here for the first time; UW bands 5 and 6 keep
                            // it.
                            this.R3BandSwitch11Latch.Set(BandLatchValue.R3Bit11_Band4_5);
                            this.R3BandSwitch15To13Latch.Set(BandLatchValue.R3Bit15To13_Band4_5);
                            this.SecondIfSelectLatch.Set(SecondIFSelectValue.SecondIF_Select_Band2_6And8);
                            this.SecondLOSwitch7To5Latch.Set(SecondLOSelectValue.SecondLO_Bit7To5_Band2_6And8);
                            this.SecondLOSwitch10To9Latch.Set(SecondLOSelectValue.SecondLO_Bit10To9_Band2_6And8);
                            this.FirstLOPower1Latch.Set(FirstLOSelectValue.FirstLO_Bit1_Band1_9);
                            this.FirstLOSwitch2Latch.Set(FirstLOSelectValue.FirstLO_Bit2_Band1);
                            this.FirstLOSwitch10tO9Latch.Set(FirstLOSelectValue.FirstLO_Bit10To9_Band2_9);
                            this.FirstLOSwitch12Latch.Set(FirstLOSelectValue.FirstLO_Bit12_Band2_9);
                            break;
                        // UW band 5 uses the band 4 to 6 values for R1 bits 5-4 (3), R3 bit 11 (1)
                        // and R3 bits 15-13 (4).
                        case MixFreqBandRouteSelectEnum.UWBand5:
                            ////Uw band5
                            this.R1BandSwitch1To0Latch.Set(BandLatchValue.R1Bit1To0_Band4);
                            this.R1BandSwitch5To4Latch.Set(BandLatchValue.R1Bit5To4_Band2_5);
                            this.R1BandSwitch8Latch.Set(BandLatchValue.R1Bit8_Band1_9);
                            this.R2BandSwitch0Latch.Set(BandLatchValue.R2Bit0_Band2_6And8);
                            this.R2BandSwitch8Latch.Set(BandLatchValue.R2Bit8_Band0_6And8);
                            this.R2BandSwitch15To13Latch.Set(BandLatchValue.R2Bit15To13_Band1_6And8);
                            this.R3BandSwitch1Latch.Set(BandLatchValue.R3Bit1_Band0And2_9);
                            this.R3BandSwitch8To4Latch.Set(BandLatchValue.R3Bit8To4_Band0_2And4);
                            this.R3BandSwitch11Latch.Set(BandLatchValue.R3Bit11_Band4_5);
                            this.R3BandSwitch15To13Latch.Set(BandLatchValue.R3Bit15To13_Band4_5);
                            this.SecondIfSelectLatch.Set(SecondIFSelectValue.SecondIF_Select_Band2_6And8);
                            this.SecondLOSwitch7To5Latch.Set(SecondLOSelectValue.SecondLO_Bit7To5_Band2_6And8);
                            this.SecondLOSwitch10To9Latch.Set(SecondLOSelectValue.SecondLO_Bit10To9_Band2_6And8);
                            this.FirstLOPower1Latch.Set(FirstLOSelectValue.FirstLO_Bit1_Band1_9);
                            this.FirstLOSwitch2Latch.Set(FirstLOSelectValue.FirstLO_Bit2_Band1);
                            this.FirstLOSwitch10tO9Latch.Set(FirstLOSelectValue.FirstLO_Bit10To9_Band2_9);
                            this.FirstLOSwitch12Latch.Set(FirstLOSelectValue.FirstLO_Bit12_Band2_9);
                            break;
                        // UW band 6 is the only band writing 3 to R1 bits 1-0 and 4 to R3 bits
                        // 8-4.
                        case MixFreqBandRouteSelectEnum.UWBand6:
                            ////Uw band6
                            this.R1BandSwitch1To0Latch.Set(BandLatchValue.R1Bit1To0_Band5);
                            this.R1BandSwitch5To4Latch.Set(BandLatchValue.R1Bit5To4_Band2_5);
                            this.R1BandSwitch8Latch.Set(BandLatchValue.R1Bit8_Band1_9);
                            this.R2BandSwitch0Latch.Set(BandLatchValue.R2Bit0_Band2_6And8);
                            this.R2BandSwitch8Latch.Set(BandLatchValue.R2Bit8_Band0_6And8);
                            this.R2BandSwitch15To13Latch.Set(BandLatchValue.R2Bit15To13_Band1_6And8);
                            this.R3BandSwitch1Latch.Set(BandLatchValue.R3Bit1_Band0And2_9);
                            this.R3BandSwitch8To4Latch.Set(BandLatchValue.R3Bit8To4_Band5);
                            this.R3BandSwitch11Latch.Set(BandLatchValue.R3Bit11_Band4_5);
                            this.R3BandSwitch15To13Latch.Set(BandLatchValue.R3Bit15To13_Band4_5);
                            this.SecondIfSelectLatch.Set(SecondIFSelectValue.SecondIF_Select_Band2_6And8);
                            this.SecondLOSwitch7To5Latch.Set(SecondLOSelectValue.SecondLO_Bit7To5_Band2_6And8);
                            this.SecondLOSwitch10To9Latch.Set(SecondLOSelectValue.SecondLO_Bit10To9_Band2_6And8);
                            this.FirstLOPower1Latch.Set(FirstLOSelectValue.FirstLO_Bit1_Band1_9);
                            this.FirstLOSwitch2Latch.Set(FirstLOSelectValue.FirstLO_Bit2_Band1);
                            this.FirstLOSwitch10tO9Latch.Set(FirstLOSelectValue.FirstLO_Bit10To9_Band2_9);
                            this.FirstLOSwitch12Latch.Set(FirstLOSelectValue.FirstLO_Bit12_Band2_9);
                            break;
                        // From UW band 7 on, R1 bits 5-4 take 2 and R3 bits 15-13 take 1; band 7
                        // writes 17 to R3 bits 8-4, a value shared only with band 8.
                        case MixFreqBandRouteSelectEnum.UWBand7:
                            ////Uw band7
                            this.R1BandSwitch1To0Latch.Set(BandLatchValue.R1Bit1To0_Band0_2And6_9);
                            this.R1BandSwitch5To4Latch.Set(BandLatchValue.R1Bit5To4_Band6_9);
                            this.R1BandSwitch8Latch.Set(BandLatchValue.R1Bit8_Band1_9);
                            this.R2BandSwitch0Latch.Set(BandLatchValue.R2Bit0_Band2_6And8);
                            this.R2BandSwitch8Latch.Set(BandLatchValue.R2Bit8_Band0_6And8);
                            this.R2BandSwitch15To13Latch.Set(BandLatchValue.R2Bit15To13_Band1_6And8);
                            this.R3BandSwitch1Latch.Set(BandLatchValue.R3Bit1_Band0And2_9);
                            this.R3BandSwitch8To4Latch.Set(BandLatchValue.R3Bit8To4_Band6_7);
                            // R3 bit 11 returns to 0 from band 7 onward.
                            this.R3BandSwitch11Latch.Set(BandLatchValue.R3Bit11_Band0_3And6_9);
                            this.R3BandSwitch15To13Latch.Set(BandLatchValue.R3Bit15To13_Band6_9);
                            this.SecondIfSelectLatch.Set(SecondIFSelectValue.SecondIF_Select_Band2_6And8);
                            this.SecondLOSwitch7To5Latch.Set(SecondLOSelectValue.SecondLO_Bit7To5_Band2_6And8);
                            this.SecondLOSwitch10To9Latch.Set(SecondLOSelectValue.SecondLO_Bit10To9_Band2_6And8);
                            this.FirstLOPower1Latch.Set(FirstLOSelectValue.FirstLO_Bit1_Band1_9);
                            this.FirstLOSwitch2Latch.Set(FirstLOSelectValue.FirstLO_Bit2_Band1);
                            this.FirstLOSwitch10tO9Latch.Set(FirstLOSelectValue.FirstLO_Bit10To9_Band2_9);
                            this.FirstLOSwitch12Latch.Set(FirstLOSelectValue.FirstLO_Bit12_Band2_9);
                            break;
                        // UW band 8 returns R2 bit 0, the 2nd IF select and both 2nd LO fields to
                        // RF band 0's values, and writes 1 to R2 bit 8 and 7 to R2 bits 15-13,
                        // values used only by bands 8 and 10.
                        case MixFreqBandRouteSelectEnum.UWBand8:
                            ////Uw band8
                            this.R1BandSwitch1To0Latch.Set(BandLatchValue.R1Bit1To0_Band0_2And6_9);
                            this.R1BandSwitch5To4Latch.Set(BandLatchValue.R1Bit5To4_Band6_9);
                            this.R1BandSwitch8Latch.Set(BandLatchValue.R1Bit8_Band1_9);
                            this.R2BandSwitch0Latch.Set(BandLatchValue.R2Bit0_Band0_1And7And9);
                            this.R2BandSwitch8Latch.Set(BandLatchValue.R2Bit8_Band7And9);
                            this.R2BandSwitch15To13Latch.Set(BandLatchValue.R2Bit15To13_Band7And9);
                            this.R3BandSwitch1Latch.Set(BandLatchValue.R3Bit1_Band0And2_9);
                            this.R3BandSwitch8To4Latch.Set(BandLatchValue.R3Bit8To4_Band6_7);
                            this.R3BandSwitch11Latch.Set(BandLatchValue.R3Bit11_Band0_3And6_9);
                            this.R3BandSwitch15To13Latch.Set(BandLatchValue.R3Bit15To13_Band6_9);
                            this.SecondIfSelectLatch.Set(SecondIFSelectValue.SecondIF_Select_Band0And7And9);
                            this.SecondLOSwitch7To5Latch.Set(SecondLOSelectValue.SecondLO_Bit7To5_Band0And7And9);
                            this.SecondLOSwitch10To9Latch.Set(SecondLOSelectValue.SecondLO_Bit10To9_Band0And7And9);
                            this.FirstLOPower1Latch.Set(FirstLOSelectValue.FirstLO_Bit1_Band1_9);
                            this.FirstLOSwitch2Latch.Set(FirstLOSelectValue.FirstLO_Bit2_Band1);
                            this.FirstLOSwitch10tO9Latch.Set(FirstLOSelectValue.FirstLO_Bit10To9_Band2_9);
                            this.FirstLOSwitch12Latch.Set(FirstLOSelectValue.FirstLO_Bit12_Band2_9);
                            break;
                        // UW band 9 writes the same values as band 7 except R3 bits 8-4, which
                        // take 9 instead of 17.
                        case MixFreqBandRouteSelectEnum.UWBand9:
                            ////Uw band9
                            this.R1BandSwitch1To0Latch.Set(BandLatchValue.R1Bit1To0_Band0_2And6_9);
                            this.R1BandSwitch5To4Latch.Set(BandLatchValue.R1Bit5To4_Band6_9);
                            this.R1BandSwitch8Latch.Set(BandLatchValue.R1Bit8_Band1_9);
                            this.R2BandSwitch0Latch.Set(BandLatchValue.R2Bit0_Band2_6And8);
                            this.R2BandSwitch8Latch.Set(BandLatchValue.R2Bit8_Band0_6And8);
                            this.R2BandSwitch15To13Latch.Set(BandLatchValue.R2Bit15To13_Band1_6And8);
                            this.R3BandSwitch1Latch.Set(BandLatchValue.R3Bit1_Band0And2_9);
                            this.R3BandSwitch8To4Latch.Set(BandLatchValue.R3Bit8To4_Band8_9);
                            this.R3BandSwitch11Latch.Set(BandLatchValue.R3Bit11_Band0_3And6_9);
                            this.R3BandSwitch15To13Latch.Set(BandLatchValue.R3Bit15To13_Band6_9);
                            this.SecondIfSelectLatch.Set(SecondIFSelectValue.SecondIF_Select_Band2_6And8);
                            this.SecondLOSwitch7To5Latch.Set(SecondLOSelectValue.SecondLO_Bit7To5_Band2_6And8);
                            this.SecondLOSwitch10To9Latch.Set(SecondLOSelectValue.SecondLO_Bit10To9_Band2_6And8);
                            this.FirstLOPower1Latch.Set(FirstLOSelectValue.FirstLO_Bit1_Band1_9);
                            this.FirstLOSwitch2Latch.Set(FirstLOSelectValue.FirstLO_Bit2_Band1);
                            this.FirstLOSwitch10tO9Latch.Set(FirstLOSelectValue.FirstLO_Bit10To9_Band2_9);
                            this.FirstLOSwitch12Latch.Set(FirstLOSelectValue.FirstLO_Bit12_Band2_9);
                            break;
                        // UW band 10 writes the same values as band 8 except R3 bits 8-4, which
                        // take 9 instead of 17.
                        case MixFreqBandRouteSelectEnum.UWBand10:
                            ////Uw band10
                            this.R1BandSwitch1To0Latch.Set(BandLatchValue.R1Bit1To0_Band0_2And6_9);
                            this.R1BandSwitch5To4Latch.Set(BandLatchValue.R1Bit5To4_Band6_9);
                            this.R1BandSwitch8Latch.Set(BandLatchValue.R1Bit8_Band1_9);
                            this.R2BandSwitch0Latch.Set(BandLatchValue.R2Bit0_Band0_1And7And9);
                            this.R2BandSwitch8Latch.Set(BandLatchValue.R2Bit8_Band7And9);
                            this.R2BandSwitch15To13Latch.Set(BandLatchValue.R2Bit15To13_Band7And9);
                            this.R3BandSwitch1Latch.Set(BandLatchValue.R3Bit1_Band0And2_9);
                            this.R3BandSwitch8To4Latch.Set(BandLatchValue.R3Bit8To4_Band8_9);
                            this.R3BandSwitch11Latch.Set(BandLatchValue.R3Bit11_Band0_3And6_9);
                            this.R3BandSwitch15To13Latch.Set(BandLatchValue.R3Bit15To13_Band6_9);
                            this.SecondIfSelectLatch.Set(SecondIFSelectValue.SecondIF_Select_Band0And7And9);
                            this.SecondLOSwitch7To5Latch.Set(SecondLOSelectValue.SecondLO_Bit7To5_Band0And7And9);
                            this.SecondLOSwitch10To9Latch.Set(SecondLOSelectValue.SecondLO_Bit10To9_Band0And7And9);
                            this.FirstLOPower1Latch.Set(FirstLOSelectValue.FirstLO_Bit1_Band1_9);
                            this.FirstLOSwitch2Latch.Set(FirstLOSelectValue.FirstLO_Bit2_Band1);
                            this.FirstLOSwitch10tO9Latch.Set(FirstLOSelectValue.FirstLO_Bit10To9_Band2_9);
                            this.FirstLOSwitch12Latch.Set(FirstLOSelectValue.FirstLO_Bit12_Band2_9);
                            break;
                    }

                    // Reset preamp routes
                    this.PreampRoute = this.m_PreampRoute;
                }
            }
        }

        /// <summary>
        /// Bind to H-IO
        /// </summary>
        /// <param name="hwMgr">HardwareManager</param>
        public override void Bind(HardwareManager hwMgr)
        {
            // Binds every latch to the hardware manager. This must happen before MixFreqBandRoute
            // is read or written, because both call Get or Set on all of them.
            this.SecondLOSwitch7To5Latch.Bind(hwMgr);
            this.SecondLOSwitch10To9Latch.Bind(hwMgr);
            this.FirstLOPower1Latch.Bind(hwMgr);
            this.FirstLOSwitch2Latch.Bind(hwMgr);
            this.FirstLOSwitch10tO9Latch.Bind(hwMgr);
            this.FirstLOSwitch12Latch.Bind(hwMgr);
            this.R1BandSwitch1To0Latch.Bind(hwMgr);
            this.R1BandSwitch5To4Latch.Bind(hwMgr);
            this.R1BandSwitch8Latch.Bind(hwMgr);
            this.R2BandSwitch0Latch.Bind(hwMgr);
            this.R2BandSwitch8Latch.Bind(hwMgr);
            this.R2BandSwitch15To13Latch.Bind(hwMgr);
            this.R3BandSwitch1Latch.Bind(hwMgr);
            this.R3BandSwitch8To4Latch.Bind(hwMgr);
            this.R3BandSwitch11Latch.Bind(hwMgr);
            this.R3BandSwitch15To13Latch.Bind(hwMgr);
            // The inherited 2nd IF select latch is bound here together with the latches declared
            // in this class, since the band property reads and writes it.
            this.SecondIfSelectLatch.Bind(hwMgr);

            // The lookups use as, so a device of a different type leaves the field null rather
            // than throwing; later members dereference several of these fields.
            m_ElecAtten = hwMgr.GetHardware("ElecAttenuator") as Gain;
            // The RFPreampGain lookup is made twice: once typed as EconomyRFPreampGainRev1 for the
            // latch get and set used by the calibrator methods, and once as Gain for the dB
            // settings in the preamp route setter.
            m_RFPreampGain1 = hwMgr.GetHardware("RFPreampGain") as HADS.EconomyRFPreampGainRev1;
            m_RFPreampGain = hwMgr.GetHardware("RFPreampGain") as Gain;
            // The microwave preamp device is the one the preamp route setter drives for UW bands 2
            // to 10 and InvalidBand.
            m_UWPreampGain = hwMgr.GetHardware("UWPreampGain") as Gain;
            // Holds the diagnostics device whose CalSignalSelect50MHz_22P5MHz property Init and
            // every calibrator method write.
            m_PSSel50MHzOr22P5MHz = hwMgr.GetHardware("SAFecDiagnostics") as HADS.SAFecDiagnosticsEconUWRev1;
        }

        /// <summary>
        /// Initialize model
        /// </summary>
        public override void Init()
        {
            // Goes through the band setter, so it reads the latches, writes the RF band 0 pattern
            // only if they do not already hold it, and then re-sends the preamp route; Bind must
            // have run first.
            MixFreqBandRoute = MixFreqBandRouteSelectEnum.RFBand0;
            // Selection 1 is also what both disable methods write back, so after Init the
            // calibration source is in the same state as after a disable.
            m_PSSel50MHzOr22P5MHz.CalSignalSelect50MHz_22P5MHz = 1;
        }

        /// <summary>
        /// enable or disable cal source 50mhz/22.5pt for fast alignment
        /// </summary>
        public virtual int EnableEcal50MHz
        {
            get
            {
                // Returns the preamp latch value saved by the last enable, not whether the
                // calibrator is on; before any enable it reads the field's default of 0.
                return EATT_PA_CAL_ChannelValue;
            }

            set
            {
                // Only exactly 1 enables; 0 and every other value, such as 2 or -1, take the
                // disable path.
                if (value == 1)
                {
                    this.EnableCalibratorForFastAlign();
                }
                else
                {
                    // Disabling without a prior enable writes the saved field's current content, 0
                    // if nothing was ever saved, to the preamp latch.
                    this.DisableCalibratorForFastAlign();
                }
            }
        }

        /// <summary>
        /// enable CAL source for fast alignment
        /// </summary>
        public override void EnableCalibratorForFastAlign()
        {
            // Saves the preamp latch value before it is overwritten below, and the matching
            // disable writes it back. Calling this twice without a disable saves 12 the second
            // time, so the disable then restores 12 instead of the first value.
            this.EATT_PA_CAL_ChannelValue = this.m_RFPreampGain1.GetLatchValue();
            // Selection 3 is written by this fast-alignment path, while the AIF flatness path
            // writes 0.
            this.m_PSSel50MHzOr22P5MHz.CalSignalSelect50MHz_22P5MHz = 3;
            // The preamp latch gets 12 for as long as the calibrator stays enabled.
            this.m_RFPreampGain1.SetLatchValueForEATT_CAL(12);
        }

        /// <summary>
        /// disable CAL source for fast alignment
        /// </summary>
        public override void DisableCalibratorForFastAlign()
        {
            // Writes the saved latch value first and then returns the source selection to 1, the
            // reverse of the enable order.
            this.m_RFPreampGain1.SetLatchValueForEATT_CAL(this.EATT_PA_CAL_ChannelValue);
            this.m_PSSel50MHzOr22P5MHz.CalSignalSelect50MHz_22P5MHz = 1;
        }

        /// <summary>
        /// enable CAL source for aif frequency response and phase
        /// </summary>
        public virtual void EnableCalibratorForAifFlatnessPhase()
        {
            // Shares the saved field with the fast-alignment pair, so enabling one path and
            // disabling the other restores whatever value the most recent enable saved.
            this.EATT_PA_CAL_ChannelValue = this.m_RFPreampGain1.GetLatchValue();
            // Selection 0 distinguishes this path from fast alignment, which writes 3; the preamp
            // latch gets the same 12 in both.
            this.m_PSSel50MHzOr22P5MHz.CalSignalSelect50MHz_22P5MHz = 0;
            // As in fast alignment, this overwrites the value just saved, so the save must stay
            // before this line.
            this.m_RFPreampGain1.SetLatchValueForEATT_CAL(12);
        }

        /// <summary>
        /// disable CAL source for aif frequency response and phase
        /// </summary>
        public virtual void DisableCalibratorForAifFlatnessPhase()
        {
            // Here the source selection is reset before the latch value is restored, the opposite
            // order from DisableCalibratorForFastAlign; both end with selection 1 and the saved
            // latch value.
            this.m_PSSel50MHzOr22P5MHz.CalSignalSelect50MHz_22P5MHz = 1;
            this.m_RFPreampGain1.SetLatchValueForEATT_CAL(this.EATT_PA_CAL_ChannelValue);
        }

        /// <summary>
        /// Set PA enabled Band List
        /// </summary>
        public override void SetPreampEnabledBandList()
        {
            // The list is created on first use and cleared on later calls rather than replaced, so
            // after this method it holds only what the options below add.
            if (FrontEnd.m_PreampEnabledBandList == null)
            {
                FrontEnd.m_PreampEnabledBandList = new ArrayList();
            }
            else
            {
                FrontEnd.m_PreampEnabledBandList.Clear();
            }

            // Each option test below is independent; none of them excludes another.
            PathModelOptions inst = PathModelOptions.Instance;

            // Options are not exclusive, so if both P26 and P13 are reported, UW bands 4 to 1 are
            // added twice, and P07 adds UWBand1 yet again. With only P13 the list ends as UWBand4,
            // UWBand3, UWBand2, UWBand1; with no option it stays empty.
            if (inst.IsOption("P26"))
            {
                // Bands are added from highest to lowest, and no option ever adds RFBand0.
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand10);
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand9);
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand8);
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand7);
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand6);
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand5);
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand4);
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand3);
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand2);
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand1);
            }

            // P13 adds the lower four microwave bands in the same descending order.
            if (inst.IsOption("P13"))
            {
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand4);
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand3);
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand2);
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand1);
            }

            // P07 adds only UW band 1.
            if (inst.IsOption("P07"))
            {
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand1);
            }
        }

        /// <summary>
        /// Write a particular cal file.
        /// </summary>
        /// <param name="calFileNumber">cal file number to be written</param>
        /// <param name="calFile">CalFile class object</param>
        public override void WriteCalFile(int calFileNumber, BasicCalFile calFile)
        {
        }

        /// <summary>
        /// Read a particular cal file.
        /// </summary>
        /// <param name="calFileNumber">cal file number to be read</param>
        /// <param name="calFile">CalFile class object</param>
        public override void ReadCalFile(int calFileNumber, BasicCalFile calFile)
        {
        }

        /// <summary>
        /// Private [static] local class whose members encapsulate synthesizer band 
        /// values to be written to each of synthesizer hardware drivers (Latches) 
        /// </summary>
        private static class BandLatchValue
        {
            /// <summary>
            /// Synthesizer 1st IEEE Bit 1to 0 value for RF Band 0 , UW Band 2 of P-13 or All of P-26 (6 - 9)
            /// </summary>
            public const int R1Bit1To0_Band0_2And6_9 = 0;

            /// <summary>
            /// Synthesizer 1st IEEE Bit 1to 0 value for UW Band 3 of P-13 or P-26 
            /// </summary>
            public const int R1Bit1To0_Band3 = 2;

            /// <summary>
            /// Synthesizer 1st IEEE Bit 1to 0 value for UW Band 4 only if P-13 or P-26 
            /// </summary>
            public const int R1Bit1To0_Band4 = 1;

            /// <summary>
            /// Synthesizer 1st IEEE Bit 1to 0 value for UW Band 5 only of P-13 or P-26
            /// </summary>
            public const int R1Bit1To0_Band5 = 3;

            /// <summary>
            /// Synthesizer 1st IEEE Bit 5to -4 for SMA RF Band 0 / UW Band 1 for P-07, P-13 or P-26 
            /// </summary>
            public const int R1Bit5To4_Band0_1 = 0;

            /// <summary>
            /// Synthesizer 1st IEEE Bit 5to 4 value for UW Band 4 and 5 only for P-13 or P-26 
            /// </summary>
            public const int R1Bit5To4_Band2_5 = 3;

            /// <summary>
            /// Synthesizer 1st IEEE Bit 5to 4 value for UW Band 6 and 9 for P-26
            /// </summary>
            public const int R1Bit5To4_Band6_9 = 2;

            /// <summary>
            /// Synthesizer 1st IEEE Bit 8 value for RF Band 0
            /// </summary>
            public const int R1Bit8_Band0 = 1;

            /// <summary>
            /// Synthesizer 1st IEEE Bit 8 value for UW Band 1 - 9 for P-07, P-13 or P-26
            /// </summary>
            public const int R1Bit8_Band1_9 = 0;

            /// <summary>
            /// Synthesizer 2nd IEEE Bit 0 value for RF Band 0 - 1, UW Band 7 and 9 of P-26
            /// </summary>
            public const int R2Bit0_Band0_1And7And9 = 0;

            /// <summary>
            /// Synthesizer 2nd IEEE Bit 0 value for UW Band 2 - 6 and 8 of P-13 or P-26
            /// </summary>
            public const int R2Bit0_Band2_6And8 = 1;

            /// <summary>
            /// Synthesizer 2nd IEEE Bit 8 value for RF Band 0 / UW Band 1 - 6 of P-07, P-13 or P-26 and UW Band 8  P-26
            /// </summary>
            public const int R2Bit8_Band0_6And8 = 0;

            /// <summary>
            /// Synthesizer 2nd IEEE Bit 8 value for UW Band 7 and 9 of P-26
            /// </summary>
            public const int R2Bit8_Band7And9 = 1;

            /// <summary>
            /// Synthesizer 2nd IEEE Bit 15 - 13 value for RF Band 0
            /// </summary>
            public const int R2Bit15To13_Band0 = 3;

            /// <summary>
            /// Synthesizer 2nd IEEE Bit 15 - 13 value for UW Band 1 - 6 and 8
            /// </summary>
            public const int R2Bit15To13_Band1_6And8 = 3;

            /// <summary>
            /// Synthesizer 2nd IEEE Bit 15 - 13 value for UW Band 7 and 9
            /// </summary>
            public const int R2Bit15To13_Band7And9 = 7;

            /// <summary>
            /// Synthesizer third IEEE Bit 1 value for RF Band 0 and UW Band 2 - 9 of P-26
            /// </summary>
            public const int R3Bit1_Band0And2_9 = 0;

            /// <summary>
            /// Synthesizer third IEEE Bit 1 value for UW Band 1 of P-13 or P-26
            /// </summary>
            public const int R3Bit1_Band1 = 1;

            /// <summary>
            /// Synthesizer third IEEE Bit 8 - 4  value for RF Band 0 and UW Band 2
            /// </summary>
            public const int R3Bit8To4_Band0_2And4 = 0;

            /// <summary>
            /// Synthesizer third IEEE Bit 8 - 4 value for UW Band 3 of P-13 or P-26
            /// </summary>
            public const int R3Bit8To4_Band3 = 2;

            /// <summary>
            /// Synthesizer third IEEE Bit 8 - 4 value for UW Band 5 of P-13 or P-26
            /// </summary>
            public const int R3Bit8To4_Band5 = 4;

            /// <summary>
            /// Synthesizer 3rd IEEE Bit 8 - 4 value for UW Band 6 and 7
            /// </summary>
            public const int R3Bit8To4_Band6_7 = 17;

            /// <summary>
            /// Synthesizer 3rd IEEE Bit 8 - 4 value for UW Band 8 and 9 
            /// </summary>
            public const int R3Bit8To4_Band8_9 = 9;

            /// <summary>
            /// Synthesizer third IEEE Bit 11 value for RF Band 0, UW Band 1 - 2 and UW Band 6 - 9 of P-26
            /// </summary>
            public const int R3Bit11_Band0_3And6_9 = 0;

            /// <summary>
            /// Synthesizer third IEEE Bit 11 value for UW Band 4 or 5 of P-13 or P-26
            /// </summary>
            public const int R3Bit11_Band4_5 = 1;

            /// <summary>
            /// Synthesizer 3rd IEEE Bit 15 - 13 value for RF Band 0 and UW Band 1
            /// </summary>
            public const int R3Bit15To13_Band0_1 = 0;

            /// <summary>
            /// Synthesizer 3rd IEEE Bit 15 - 13 value for UW Band 2 and 3 of P-13 or P-26
            /// </summary>
            public const int R3Bit15To13_Band2_3 = 2;

            /// <summary>
            /// Synthesizer 3rd IEEE Bit 15 - 13 value for UW Band 4 and 5 of P-13 or P-26
            /// </summary>
            public const int R3Bit15To13_Band4_5 = 4;

            /// <summary>
            /// Synthesizer 3rd IEEE Bit 15 - 13 value for UW Band 6 and 9
            /// </summary>
            public const int R3Bit15To13_Band6_9 = 1;
        }

        /// <summary>
        /// Private [static] local class whose members encapsulate synthesizer band 
        /// values to be written to each of synthesizer hardware drivers (Latches) 
        ///RF Main LO
        /// <para>for 0.3.5 - 26.5 GHz - RFLO = RF fundamental-mixing (1st-LOin) signal</para>
        /// <para>for 0.2 - 0.3.5 GHz - RFLO = 1st LO</para>
        /// <para>for UWB mode - RFLO = Internal 1st LO which is 3.5GHz to 10.5GHz in YIG1 and 8.5GHz to 15.5GHz in YIG2</para>
        /// </summary>
        private static class FirstLOSelectValue
        {
            /// <summary>
            /// 1st LO watt switch control value for RF Band 0
            /// </summary>
            public const int FirstLO_Bit1_Band0 = 1;

            /// <summary>
            /// 1st LO watt switch control value for UW Band 1 - 9 (for P-07, P-13 or P-26)
            /// </summary>
            public const int FirstLO_Bit1_Band1_9 = 0;

            /// <summary>
            /// 1st LO switch control value for RF Band 0 / UW Band 1, 7 and 9 of P-26
            /// </summary>
            public const int FirstLO_Bit2_Band0And2_9 = 1;

            /// <summary>
            /// 1st LO switch control value for UW Band 2 - 6 and 8 of P-13 or P-26
            /// </summary>
            public const int FirstLO_Bit2_Band1 = 1;

            /// <summary>
            /// 1st LO switch control value for RF Band 0 / UW Band 2 - 6 and 8 of P-26
            /// </summary>
            public const int FirstLO_Bit10To9_Band0 = 1;

            /// <summary>
            /// 1st LO switch control value for UW Band 1 of P-13 or P-26
            /// </summary>
            public const int FirstLO_Bit10To9_Band1 = 0;

            /// <summary>
            /// 1st LO switch control value for UW Band 2 - 9 of P-13 or P-26
            /// </summary>
            public const int FirstLO_Bit10To9_Band2_9 = 2;

            /// <summary>
            /// 1st LO switch control value for Valid bit Band 0 - 1 only for P-26
            /// </summary>
            public const int FirstLO_Bit12_Band0_1 = 1;

            /// <summary>
            /// 1st LO switch control value for Valid bit UW Band 2 - 9 only for P-26
            /// </summary>
            public const int FirstLO_Bit12_Band2_9 = 1;
        }

        /// <summary>
        /// Private [static] local class whose members encapsulate 2nd IF select 2GHz path (9F4_SEL)
        /// value to be written to each of 2nd LO and IF select drivers (Latches)
        /// </summary>
        private static class SecondIFSelectValue
        {
            /// <summary>
            /// SecondIF Select value for Band 1 (UW Band 1 of P-07, P-13 or P-26)
            /// </summary>
            public const int SecondIF_Select_Band1 = 1;

            /// <summary>
            /// SecondIF Select value for Band 0 / 7 and 9 (RF Band 0 - 1, 7 - 9 of P-26)
            /// </summary>
            public const int SecondIF_Select_Band0And7And9 = 0;

            /// <summary>
            /// SecondIF Select value for Band 2 - 6 and 8 (UW Band 2 - 9 of P-26)
            /// </summary>
            public const int SecondIF_Select_Band2_6And8 = 2;
        }

        /// <summary>
        /// Private [static] local class whose members encapsulate synthesizer band 
        /// values to be written to each of synthesizer hardware drivers (Latches) 
        /// Second LO.
        /// </summary>
        private static class SecondLOSelectValue
        {
            /// <summary>
            /// SecondLO switch control value for RF Band (Band 0)
            /// </summary>
            public const int SecondLO_Bit7To5_Band0And7And9 = 4;

            /// <summary>
            /// SecondLO switch control value for UW Band (Band 1)
            /// </summary>
            public const int SecondLO_Bit7To5_Band1 = 2;

            /// <summary>
            /// SecondLO switch control value for UW Band (Band 2 and 6)
            /// </summary>
            public const int SecondLO_Bit7To5_Band2_6And8 = 1;

            /// <summary>
            /// SecondLo Switch control value for RF Band 0 / UW Band 7 and 9 on P-26
            /// </summary>
            public const int SecondLO_Bit10To9_Band0And7And9 = 2;

            /// <summary>
            /// SecondLo Switch control value for UW Band 1 on P-07, P-13 or P-26
            /// </summary>
            public const int SecondLO_Bit10To9_Band1 = 1;

            /// <summary>
            /// SecondLo Switch control value for UW Band 2 - 6 and 8 on P-13 or P-26
            /// </summary>
            public const int SecondLO_Bit10To9_Band2_6And8 = 0;
        }
    }
}
