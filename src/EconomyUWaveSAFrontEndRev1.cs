/*
 * Drives a front end's switch latches and gain stages through the hardware manager, turning route
 * selections into latch writes and gain settings. Construction fills the static preamp-enabled
 * band list. Once the latch fields are assigned, Bind attaches each latch and looks up the three
 * Gain objects. Init then selects RFBand0 and clears the calibrator latches. MixFreqBandRoute is
 * the hub: its getter decodes the current band from four band-switch latches, its setter writes
 * those latches plus the second LO and second IF latches, and every set ends by re-applying
 * PreampRoute, which picks the RF or UW preamp gain from the cached band.
 */
using Agilent.Physics.HardwareManager;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData.CalFiles;
using System.Collections;


namespace HADS
{
    /// <summary>
    /// Routing state such as m_ElecAttenRoute, m_PreampRoute and m_MixFreqBandRoute is inherited
    /// from FrontEnd, and this class maps it onto hardware. The constructor calls the virtual
    /// SetPreampEnabledBandList, so a derived class's override runs there, before that derived
    /// class's own constructor body.
    /// </summary>
    public class EconomyUWaveSAFrontEndRev1 : FrontEnd
    {	
        // Constructor.
        public EconomyUWaveSAFrontEndRev1()
        {
            // Setup preampEnebledBandList
            this.SetPreampEnabledBandList();
        }

        // Band switch latches.
        public Latch BandSwitch2To0Latch;
        /// <summary>
        /// Together with BandSwitch2To0Latch these form the four-field band code that
        /// MixFreqBandRoute writes and decodes. No latch is created in this class, and Bind
        /// dereferences each one, so all must be assigned before Bind.
        /// </summary>
        public Latch BandSwitch6To3Latch;
        public Latch BandSwitch8To7Latch;
        public Latch BandSwitch11To9Latch;
        /// <summary>
        /// The second LO and second IF latches are written in every case of the MixFreqBandRoute
        /// setter but are never read back; the getter decodes the band from the four band-switch
        /// latches alone.
        /// </summary>
        public Latch SecondLOOutputControlLatch;
        public Latch SecondIfSelectLatch;
        /// <summary>
        /// Both calibrator latches are written only by EnableCalibratorForFastAlign and
        /// DisableCalibratorForFastAlign, always together and always to the same value, 1 or 0.
        /// </summary>
        public Latch RfAndInternalCalSelectLatch;
        public Latch FpgaOutputCalibratorCtrlLatch;

        protected double m_settlingTimeInMilliSecs = 0;
        /// <summary>
        /// Null until Bind fills it through an as-cast, so it also stays null if the hardware
        /// manager returns something that is not a Gain. Only ElecAttenValueInDB checks it for
        /// null.
        /// </summary>
        protected Gain m_ElecAtten = null;
        /// <summary>
        /// The RF and UW preamp gains are written only by the PreampRoute setter, which sets
        /// whichever one the current band selects to its maximum or minimum. Neither is
        /// null-checked, so Bind must run before PreampRoute or MixFreqBandRoute is set.
        /// </summary>
        protected Gain m_RFPreampGain = null;
        protected Gain m_UWPreampGain = null;

        // RF input path attributes
        public override FESignalRoute.ElecAttenRouteSelectEnum ElecAttenRoute //[friend global]
        {
            get
            {
                return base.m_ElecAttenRoute;
            }
            set
            {
                base.m_ElecAttenRoute = value;
                // The && short-circuits, so m_ElecAtten is dereferenced only when bypass is
                // chosen. Bypass forces the attenuator to its minimum, and the inequality test
                // skips the write when it is already there. Any other route leaves the attenuator
                // at its current value.
                if ((value == FESignalRoute.ElecAttenRouteSelectEnum.ElecAttenBypass) &&
                    ((this.m_ElecAtten.CurrentValueInDB != this.m_ElecAtten.MinValueInDB)))
                {
                    this.m_ElecAtten.CurrentValueInDB = this.m_ElecAtten.MinValueInDB;
                }
            }
        }

        // Applies the value through the electronic attenuator and keeps the value it actually took.
        public override double ElecAttenValueInDB //[friend global]
        {
            get { return this.m_ElecAttenValueInDB; }
            set
            {
                // Without a bound attenuator the request is dropped, and the getter keeps
                // returning the last stored value.
                if (this.m_ElecAtten != null)
                {
                    this.m_ElecAtten.CurrentValueInDB = value;

                    // Reading back instead of storing value makes the getter report what the Gain
                    // holds after the write, which can differ from the request if the Gain adjusts
                    // it.
                    this.m_ElecAttenValueInDB = this.m_ElecAtten.CurrentValueInDB;
                }
            }
        }

        public override FESignalRoute.PreampRouteSelectEnum PreampRoute //[friend global]
        {
            get
            {
                return base.m_PreampRoute;
            }
            set
            {
                // The route is stored before any gain is driven, because the MixFreqBandRoute
                // setter re-applies this stored route after every band change.
                base.m_PreampRoute = value;
                // This reads the cached m_MixFreqBandRoute, not the property, so no latches are
                // read here; the cache holds whatever the last get or set of MixFreqBandRoute
                // left. Each call writes only one Gain, and the other keeps its previous setting.
                if (this.m_MixFreqBandRoute == MixFreqBandRouteSelectEnum.RFBand0)
                {
                    // In RFBand0 the RF preamp is on at maximum for both Preamp and RFPreampOnly,
                    // and at minimum only for PreampBypass.
                    switch (base.m_PreampRoute)
                    {
                        case FESignalRoute.PreampRouteSelectEnum.Preamp:
                            this.m_RFPreampGain.CurrentValueInDB = this.m_RFPreampGain.MaxValueInDB;
                            break;
                        case FESignalRoute.PreampRouteSelectEnum.RFPreampOnly:
                            this.m_RFPreampGain.CurrentValueInDB = this.m_RFPreampGain.MaxValueInDB;
                            break;
                        case FESignalRoute.PreampRouteSelectEnum.PreampBypass:
                            this.m_RFPreampGain.CurrentValueInDB = this.m_RFPreampGain.MinValueInDB;
                            break;
                        // Any other route value leaves the gain unchanged.
                        default:
                            break;
                    }
                }
                else if (this.m_MixFreqBandRoute == MixFreqBandRouteSelectEnum.UWBand1)
                {
                    // UWBand1 also uses the RF preamp, not the UW one, but only the full Preamp
                    // route turns it on; unlike RFBand0, RFPreampOnly drops it to minimum here.
                    switch (base.m_PreampRoute)
                    {
                        case FESignalRoute.PreampRouteSelectEnum.Preamp:
                            this.m_RFPreampGain.CurrentValueInDB = this.m_RFPreampGain.MaxValueInDB;
                            break;
                        case FESignalRoute.PreampRouteSelectEnum.RFPreampOnly:
                            this.m_RFPreampGain.CurrentValueInDB = this.m_RFPreampGain.MinValueInDB;
                            break;
                        case FESignalRoute.PreampRouteSelectEnum.PreampBypass:
                            this.m_RFPreampGain.CurrentValueInDB = this.m_RFPreampGain.MinValueInDB;
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    // Every other band, including UWBand2 to UWBand8 and InvalidBand, uses the UW
                    // preamp: maximum for Preamp, minimum for the other two routes. For example,
                    // UWBand3 with RFPreampOnly sets m_UWPreampGain to MinValueInDB and leaves
                    // m_RFPreampGain untouched.
                    switch (base.m_PreampRoute)
                    {
                        case FESignalRoute.PreampRouteSelectEnum.Preamp:
                            this.m_UWPreampGain.CurrentValueInDB = this.m_UWPreampGain.MaxValueInDB;
                            break;
                        case FESignalRoute.PreampRouteSelectEnum.RFPreampOnly:
                            this.m_UWPreampGain.CurrentValueInDB = this.m_UWPreampGain.MinValueInDB;
                            break;
                        case FESignalRoute.PreampRouteSelectEnum.PreampBypass:
                            this.m_UWPreampGain.CurrentValueInDB = this.m_UWPreampGain.MinValueInDB;
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        public override MixFreqBandRouteSelectEnum MixFreqBandRoute //[friend global]
        {
            // Decodes the band by reading all four band-switch latches and matching the tuple
            // against BandLatchValue, starting at Band0; the first full match wins. The result is
            // also written to m_MixFreqBandRoute, which PreampRoute reads, so even a plain read
            // updates shared state.
            get
            {
                // These start at zero because C# requires a ref argument to be definitely assigned
                // before the call.
                uint bandswitchvalue_2_0 = 0;
                uint bandswitchvalue_6_3 = 0;
                uint bandswitchvalue_8_7 = 0;
                uint bandswitchvalue_11_9 = 0;

                this.BandSwitch2To0Latch.Get(ref bandswitchvalue_2_0);
                this.BandSwitch6To3Latch.Get(ref bandswitchvalue_6_3);
                this.BandSwitch8To7Latch.Get(ref bandswitchvalue_8_7);
                this.BandSwitch11To9Latch.Get(ref bandswitchvalue_11_9);

                // For example, latch reads of 0, 3, 3, 2 fail the Band0 and Band1 tests and match
                // Band2, giving UWBand2. Band0 (0,0,0,1) and Band1 (0,0,0,0) differ only in bits
                // 11 to 9.
                if ((bandswitchvalue_2_0 == BandLatchValue.Bit2To0_Band0) &&
                    (bandswitchvalue_6_3 == BandLatchValue.Bit6To3_Band0) &&
                    (bandswitchvalue_8_7 == BandLatchValue.Bit8To7_Band0) &&
                    (bandswitchvalue_11_9 == BandLatchValue.Bit11To9_Band0))
                {
                    this.m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.RFBand0;
                }
                else if ((bandswitchvalue_2_0 == BandLatchValue.Bit2To0_Band1) &&
                    (bandswitchvalue_6_3 == BandLatchValue.Bit6To3_Band1) &&
                    (bandswitchvalue_8_7 == BandLatchValue.Bit8To7_Band1) &&
                    (bandswitchvalue_11_9 == BandLatchValue.Bit11To9_Band1))
                {
                    this.m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand1;
                }
                else if ((bandswitchvalue_2_0 == BandLatchValue.Bit2To0_Band2) &&
                    (bandswitchvalue_6_3 == BandLatchValue.Bit6To3_Band2) &&
                    (bandswitchvalue_8_7 == BandLatchValue.Bit8To7_Band2) &&
                    (bandswitchvalue_11_9 == BandLatchValue.Bit11To9_Band2))
                {
                    this.m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand2;
                }
                else if ((bandswitchvalue_2_0 == BandLatchValue.Bit2To0_Band3) &&
                    (bandswitchvalue_6_3 == BandLatchValue.Bit6To3_Band3) &&
                    (bandswitchvalue_8_7 == BandLatchValue.Bit8To7_Band3) &&
                    (bandswitchvalue_11_9 == BandLatchValue.Bit11To9_Band3))
                {
                    this.m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand3;
                }
                else if ((bandswitchvalue_2_0 == BandLatchValue.Bit2To0_Band4) &&
                    (bandswitchvalue_6_3 == BandLatchValue.Bit6To3_Band4) &&
                    (bandswitchvalue_8_7 == BandLatchValue.Bit8To7_Band4) &&
                    (bandswitchvalue_11_9 == BandLatchValue.Bit11To9_Band4))
                {
                    // Band4 and Band5 share the tuple 0, 5, 3, 2. Hardware set for either band
                    // therefore reads back as UWBand4, and the UWBand5 test below never matches.
                    this.m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand4;
                }
                else if ((bandswitchvalue_2_0 == BandLatchValue.Bit2To0_Band5) &&
                    (bandswitchvalue_6_3 == BandLatchValue.Bit6To3_Band5) &&
                    (bandswitchvalue_8_7 == BandLatchValue.Bit8To7_Band5) &&
                    (bandswitchvalue_11_9 == BandLatchValue.Bit11To9_Band5))
                {
                    this.m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand5;
                }
                else if ((bandswitchvalue_2_0 == BandLatchValue.Bit2To0_Band6) &&
                    (bandswitchvalue_6_3 == BandLatchValue.Bit6To3_Band6) &&
                    (bandswitchvalue_8_7 == BandLatchValue.Bit8To7_Band6) &&
                    (bandswitchvalue_11_9 == BandLatchValue.Bit11To9_Band6))
                {
                    this.m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand6;
                }
                else if ((bandswitchvalue_2_0 == BandLatchValue.Bit2To0_Band7) &&
                    (bandswitchvalue_6_3 == BandLatchValue.Bit6To3_Band7) &&
                    (bandswitchvalue_8_7 == BandLatchValue.Bit8To7_Band7) &&
                    (bandswitchvalue_11_9 == BandLatchValue.Bit11To9_Band7))
                {
                    this.m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand7;
                }
                else if ((bandswitchvalue_2_0 == BandLatchValue.Bit2To0_Band8) &&
                    (bandswitchvalue_6_3 == BandLatchValue.Bit6To3_Band8) &&
                    (bandswitchvalue_8_7 == BandLatchValue.Bit8To7_Band8) &&
                    (bandswitchvalue_11_9 == BandLatchValue.Bit11To9_Band8))
                {
                    this.m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand8;
                }
                else
                {
                    // Any combination outside the nine tuples reads as InvalidBand, which
                    // PreampRoute then handles as a UW band.
                    this.m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.InvalidBand;
                }

                return this.m_MixFreqBandRoute;
            }
            // The PreampRoute re-apply at the end runs even when no latch changes, so every set
            // re-drives the preamp gain for the current band.
            set
            {
                // The comparison goes through the getter, so it reads the hardware and refreshes
                // m_MixFreqBandRoute, and latches are written only when the decoded band differs.
                // Because the getter never returns UWBand5, setting UWBand5 rewrites the same
                // latch values on every call, while setting UWBand4 on hardware already in that
                // state writes nothing.
                if (this.MixFreqBandRoute != value)
                {
                    // This is assigned before the switch, so the cache holds the requested band
                    // even when no case matches; for InvalidBand, for example, no latch is written
                    // at all.
                    this.m_MixFreqBandRoute = value;

                    switch (this.m_MixFreqBandRoute)
                    {
                        // Each case writes the four band-switch latches in the same order, then
                        // the second LO and second IF latches. RFBand0, UWBand7 and UWBand8 use
                        // SecondLO_Output_4G_4822M with the mid-band IF. UWBand1 uses
                        // SecondLO_Output_8G_8822M with the high-band IF. UWBand2 to UWBand6 use
                        // SecondLO_Output_4G_3117M with the low-band IF.
                        case MixFreqBandRouteSelectEnum.RFBand0:
                            // Setting BandSwitch 2 to 0 to value 0
                            this.BandSwitch2To0Latch.Set(BandLatchValue.Bit2To0_Band0);

                            // Setting BandSwitch 6 to 3 to value 0
                            this.BandSwitch6To3Latch.Set(BandLatchValue.Bit6To3_Band0);

                            // Setting BandSwitch 8 to 7 to value 0
                            this.BandSwitch8To7Latch.Set(BandLatchValue.Bit8To7_Band0)	;

                            // Setting BandSwitch 11 to 9 to value 1
                            this.BandSwitch11To9Latch.Set(BandLatchValue.Bit11To9_Band0);

                            // Setting SecondLOOutputControl to value 2 for RFBand0
                            this.SecondLOOutputControlLatch.Set(SecondLOSelectValue.SecondLO_Output_4G_4822M);

                            // Setting SecondIfSelect (Latch U94) value to 0 for RFBand0
                            this.SecondIfSelectLatch.Set(SecondIFSelectValue.SecondIF_Select_Mid_Band);
                            break;

                        // On the band-switch side UWBand1 differs from RFBand0 only in bits 11 to
                        // 9 (0 instead of 1), yet it selects a different second LO and second IF.
                        case MixFreqBandRouteSelectEnum.UWBand1:
                            this.BandSwitch2To0Latch.Set(BandLatchValue.Bit2To0_Band1);
                            this.BandSwitch6To3Latch.Set(BandLatchValue.Bit6To3_Band1);
                            this.BandSwitch8To7Latch.Set(BandLatchValue.Bit8To7_Band1);
                            this.BandSwitch11To9Latch.Set(BandLatchValue.Bit11To9_Band1);

                            // Setting SecondLOOutputControl to value 1 for UW Mixed mode
                            this.SecondLOOutputControlLatch.Set(SecondLOSelectValue.SecondLO_Output_8G_8822M);

                            // Setting SecondIfSelect (Latch U94) value to 3 for UW Mixed mode
                            this.SecondIfSelectLatch.Set(SecondIFSelectValue.SecondIF_Select_High_Band);
                            break;

                        case MixFreqBandRouteSelectEnum.UWBand2:
                            // Setting BandSwitch 2 to 0 to value 0
                            this.BandSwitch2To0Latch.Set(BandLatchValue.Bit2To0_Band2);

                            // Setting BandSwitch 6 to 3 to value 3
                            this.BandSwitch6To3Latch.Set(BandLatchValue.Bit6To3_Band2);

                            // Setting BandSwitch 8 to 7 to value 3
                            this.BandSwitch8To7Latch.Set(BandLatchValue.Bit8To7_Band2);

                            // Setting BandSwitch 11 to 9 to value 2
                            this.BandSwitch11To9Latch.Set(BandLatchValue.Bit11To9_Band2);

                            // Setting SecondLOOutputControl to value 0 for UW Mixed mode
                            this.SecondLOOutputControlLatch.Set(SecondLOSelectValue.SecondLO_Output_4G_3117M);

                            // Setting SecondIfSelect (Latch U94) value to 1 for UW Mixed mode
                            this.SecondIfSelectLatch.Set(SecondIFSelectValue.SecondIF_Select_Low_Band);
                            break;

                        case MixFreqBandRouteSelectEnum.UWBand3:
                            // Setting BandSwitch 2 to 0 to value 0
                            this.BandSwitch2To0Latch.Set(BandLatchValue.Bit2To0_Band3);

                            // Setting BandSwitch 6 to 3 to value 10
                            this.BandSwitch6To3Latch.Set(BandLatchValue.Bit6To3_Band3);

                            // Setting BandSwitch 8 to 7 to value 3
                            this.BandSwitch8To7Latch.Set(BandLatchValue.Bit8To7_Band3);

                            // Setting BandSwitch 11 to 9 to value 2
                            this.BandSwitch11To9Latch.Set(BandLatchValue.Bit11To9_Band3);

                            // Setting SecondLOOutputControl to value 0 for UW Mixed mode
                            this.SecondLOOutputControlLatch.Set(SecondLOSelectValue.SecondLO_Output_4G_3117M);

                            // Setting SecondIfSelect (Latch U94) value to 1 for UW Mixed mode
                            this.SecondIfSelectLatch.Set(SecondIFSelectValue.SecondIF_Select_Low_Band);
                            break;

                        case MixFreqBandRouteSelectEnum.UWBand4:
                            // Band 4 and Band5 are the same.
                            // Setting BandSwitch 2 to 0 to value 0
                            this.BandSwitch2To0Latch.Set(BandLatchValue.Bit2To0_Band4);

                            // Setting BandSwitch 6 to 3 to value 5
                            this.BandSwitch6To3Latch.Set(BandLatchValue.Bit6To3_Band4);

                            // Setting BandSwitch 8 to 7 to value 3
                            this.BandSwitch8To7Latch.Set(BandLatchValue.Bit8To7_Band4);

                            // Setting BandSwitch 11 to 9 to value 2
                            this.BandSwitch11To9Latch.Set(BandLatchValue.Bit11To9_Band4);

                            // Setting SecondLOOutputControl to value 0 for UW Mixed mode
                            this.SecondLOOutputControlLatch.Set(SecondLOSelectValue.SecondLO_Output_4G_3117M);

                            // Setting SecondIfSelect (Latch U94) value to 1 for UW Mixed mode
                            this.SecondIfSelectLatch.Set(SecondIFSelectValue.SecondIF_Select_Low_Band);
                            break;

                        case MixFreqBandRouteSelectEnum.UWBand5:
                            // same as band 4
                            // Setting BandSwitch 2 to 0 to value 0
                            this.BandSwitch2To0Latch.Set(BandLatchValue.Bit2To0_Band5);

                            // Setting BandSwitch 6 to 3 to value 5
                            this.BandSwitch6To3Latch.Set(BandLatchValue.Bit6To3_Band5);

                            // Setting BandSwitch 8 to 7 to value 3
                            this.BandSwitch8To7Latch.Set(BandLatchValue.Bit8To7_Band5);

                            // Setting BandSwitch 11 to 9 to value 2
                            this.BandSwitch11To9Latch.Set(BandLatchValue.Bit11To9_Band5);

                            // Setting SecondLOOutputControl to value 0 for UW Mixed mode
                            this.SecondLOOutputControlLatch.Set(SecondLOSelectValue.SecondLO_Output_4G_3117M);

                            // Setting SecondIfSelect (Latch U94) value to 1 for UW Mixed mode
                            this.SecondIfSelectLatch.Set(SecondIFSelectValue.SecondIF_Select_Low_Band);
                            break;

                        case MixFreqBandRouteSelectEnum.UWBand6:
                            // Setting BandSwitch 2 to 0 to value 0
                            this.BandSwitch2To0Latch.Set(BandLatchValue.Bit2To0_Band6);

                            // Setting BandSwitch 6 to 3 to value 12
                            this.BandSwitch6To3Latch.Set(BandLatchValue.Bit6To3_Band6);

                            // Setting BandSwitch 8 to 7 to value 3
                            this.BandSwitch8To7Latch.Set(BandLatchValue.Bit8To7_Band6);

                            // Setting BandSwitch 11 to 9 to value 2
                            this.BandSwitch11To9Latch.Set(BandLatchValue.Bit11To9_Band6);

                            // Setting SecondLOOutputControl to value 0 for UW Mixed mode
                            this.SecondLOOutputControlLatch.Set(SecondLOSelectValue.SecondLO_Output_4G_3117M);

                            // Setting SecondIfSelect (Latch U94) value to 1 for UW Mixed mode
                            this.SecondIfSelectLatch.Set(SecondIFSelectValue.SecondIF_Select_Low_Band);
                            break;

                        // UWBand7 and UWBand8 write identical values except in bits 2 to 0 (5
                        // against 6).
                        case MixFreqBandRouteSelectEnum.UWBand7:
                            
                            // Setting BandSwitch 2 to 0 to value 5
                            this.BandSwitch2To0Latch.Set(BandLatchValue.Bit2To0_Band7);

                            // Setting BandSwitch 6 to 3 to value 0
                            this.BandSwitch6To3Latch.Set(BandLatchValue.Bit6To3_Band7);

                            // Setting BandSwitch 8 to 7 to value 2
                            this.BandSwitch8To7Latch.Set(BandLatchValue.Bit8To7_Band7);

                            // Setting BandSwitch 11 to 9 to value 6
                            this.BandSwitch11To9Latch.Set(BandLatchValue.Bit11To9_Band7);

                            // Setting SecondLOOutputControl to value 2 for UW Mixed mode
                            this.SecondLOOutputControlLatch.Set(SecondLOSelectValue.SecondLO_Output_4G_4822M);

                            // Setting SecondIfSelect (Latch U94) value to 0 for UW Mixed mode
                            this.SecondIfSelectLatch.Set(SecondIFSelectValue.SecondIF_Select_Mid_Band);
                            break;

                        case MixFreqBandRouteSelectEnum.UWBand8:
                            // Setting BandSwitch 2 to 0 to value 6
                            this.BandSwitch2To0Latch.Set(BandLatchValue.Bit2To0_Band8);

                            // Setting BandSwitch 6 to 3 to value 0
                            this.BandSwitch6To3Latch.Set(BandLatchValue.Bit6To3_Band8);

                            // Setting BandSwitch 8 to 7 to value 2
                            this.BandSwitch8To7Latch.Set(BandLatchValue.Bit8To7_Band8);

                            // Setting BandSwitch 11 to 9 to value 6
                            this.BandSwitch11To9Latch.Set(BandLatchValue.Bit11To9_Band8);

                            // Setting SecondLOOutputControl to value 2 for UW Mixed mode
                            this.SecondLOOutputControlLatch.Set(SecondLOSelectValue.SecondLO_Output_4G_4822M);

                            // Setting SecondIfSelect (Latch U94) value to 0 for UW Mixed mode
                            this.SecondIfSelectLatch.Set(SecondIFSelectValue.SecondIF_Select_Mid_Band);
                            break;
                    }
                }

                // We need to set the preamp band again because that is a function of which mixFreq band is selected.
                this.PreampRoute = this.m_PreampRoute;
            }
        }

        /// <summary>
        /// Holds the per-band values of the four band-switch latch fields. The getter and the
        /// setter of MixFreqBandRoute both use them, so editing an entry changes both what is
        /// written and what is recognised. The tuples must stay distinct for the getter to tell
        /// bands apart, and Band4 and Band5 already coincide.
        /// </summary>
        private static class BandLatchValue
        {
            //Band0
            public const int Bit2To0_Band0 = 0;
            public const int Bit6To3_Band0 = 0;
            public const int Bit8To7_Band0 = 0;
            public const int Bit11To9_Band0 = 1;
            //Band1
            public const int Bit2To0_Band1 = 0;
            public const int Bit6To3_Band1 = 0;
            public const int Bit8To7_Band1 = 0;
            public const int Bit11To9_Band1 = 0;
            //Band2
            public const int Bit2To0_Band2 = 0;
            public const int Bit6To3_Band2 = 3;
            public const int Bit8To7_Band2 = 3;
            public const int Bit11To9_Band2 = 2;
            //Band3
            public const int Bit2To0_Band3 = 0;
            public const int Bit6To3_Band3 = 10;
            public const int Bit8To7_Band3 = 3;
            public const int Bit11To9_Band3 = 2;
            //Band4
            public const int Bit2To0_Band4 = 0;
            public const int Bit6To3_Band4 = 5;
            public const int Bit8To7_Band4 = 3;
            public const int Bit11To9_Band4 = 2;
            //Band5
            public const int Bit2To0_Band5 = 0;
            public const int Bit6To3_Band5 = 5;
            public const int Bit8To7_Band5 = 3;
            public const int Bit11To9_Band5 = 2;
            //Band6
            public const int Bit2To0_Band6 = 0;
            public const int Bit6To3_Band6 = 12;
            public const int Bit8To7_Band6 = 3;
            public const int Bit11To9_Band6 = 2;
            //Band7
            public const int Bit2To0_Band7 = 5;
            public const int Bit6To3_Band7 = 0;
            public const int Bit8To7_Band7 = 2;
            public const int Bit11To9_Band7 = 6;
            //Band8
            public const int Bit2To0_Band8 = 6;
            public const int Bit6To3_Band8 = 0;
            public const int Bit8To7_Band8 = 2;
            public const int Bit11To9_Band8 = 6;

        }
        /// <summary>
        /// Holds the codes the MixFreqBandRoute setter writes to SecondIfSelectLatch.
        /// </summary>
        private static class SecondIFSelectValue
        {
            public const int SecondIF_Select_High_Band = 3;
            public const int SecondIF_Select_Mid_Band = 0;
            public const int SecondIF_Select_Ext_Mixer = 2;
            public const int SecondIF_Select_Low_Band = 1;
        }
        /// <summary>
        /// Holds the codes written to SecondLOOutputControlLatch; each band case picks one of these
        /// three.
        /// </summary>
        private static class SecondLOSelectValue
        {
            public const int SecondLO_Output_4G_4822M = 2;
            public const int SecondLO_Output_4G_3117M = 0;
            public const int SecondLO_Output_8G_8822M = 1;
        }

        // Calibration data file R/W interface
        public override void ReadCalFile(int fileN, BasicCalFile file)
        {
        }
        /// <summary>
        /// Like ReadCalFile, this override has an empty body, so no calibration data passes through
        /// this front end for any fileN.
        /// </summary>
        public override void WriteCalFile(int fileN, BasicCalFile file)
        {
        }

        // Routine to bind class attributes to the HardwareManager entities.
        public override void Bind(HardwareManager hwMgr)//[friend global]
        {
            // Bind the latch entities
            this.BandSwitch2To0Latch.Bind(hwMgr);
            // Every latch must be bound before Init, because Init reads and writes the latches
            // through MixFreqBandRoute.
            this.BandSwitch6To3Latch.Bind(hwMgr);
            this.BandSwitch8To7Latch.Bind(hwMgr);
            this.BandSwitch11To9Latch.Bind(hwMgr);
            this.SecondLOOutputControlLatch.Bind(hwMgr);
            this.SecondIfSelectLatch.Bind(hwMgr);
            this.RfAndInternalCalSelectLatch.Bind(hwMgr);
            this.FpgaOutputCalibratorCtrlLatch.Bind(hwMgr);

            // The Gain lookups use fixed hardware-manager names. An absent or non-Gain entry
            // leaves the field null through the as-cast, and the PreampRoute setter and the bypass
            // branch of ElecAttenRoute do not check for null.
            this.m_ElecAtten = hwMgr.GetHardware("ElecAttenuator") as Gain;
            this.m_RFPreampGain = hwMgr.GetHardware("RFPreampGain") as Gain;
            this.m_UWPreampGain = hwMgr.GetHardware("UWPreampGain") as Gain;
        }

        public override void Init()//[friend global]
        {
            // Selecting RFBand0 first reads the band latches. If they already decode as RFBand0,
            // no latch is written, but PreampRoute is still re-applied, which sets m_RFPreampGain
            // from the stored preamp route.
            this.MixFreqBandRoute = MixFreqBandRouteSelectEnum.RFBand0;

            // Init ends with both calibrator latches at 0.
            this.DisableCalibratorForFastAlign();

        }
        public virtual void EnableCalibratorForFastAlign()
        {
            // Here and in DisableCalibratorForFastAlign both latches are written in the same
            // order, RfAndInternalCalSelectLatch first.
            this.RfAndInternalCalSelectLatch.Set(1);

            // FPGA calibrator was used in ESU Rev1.
            this.FpgaOutputCalibratorCtrlLatch.Set(1);
        }
        public virtual void DisableCalibratorForFastAlign()
        {
            this.RfAndInternalCalSelectLatch.Set(0);

            // FPGA calibrator was  used in ESU Rev1
            this.FpgaOutputCalibratorCtrlLatch.Set(0);
        }

        /// <summary>
        /// Rebuilds the preamp-enabled band list from the installed options. The list is static on
        /// FrontEnd, so every front-end instance shares it, and a later call by any instance
        /// replaces its contents.
        /// </summary>
        public override void SetPreampEnabledBandList()
        {
            // Clear PreampEnabledBandList if it exists
            if (FrontEnd.m_PreampEnabledBandList == null)
            {
                // The list is created on first use. Later calls clear and refill the same object,
                // so existing references to it see the new contents.
                FrontEnd.m_PreampEnabledBandList = new ArrayList();
            }
            else
            {
                FrontEnd.m_PreampEnabledBandList.Clear();
            }


            // The option checks are independent ifs, not else-ifs, so several options each add
            // their bands in turn.
            PathModelOptions p = PathModelOptions.Instance;

            if (p.IsOption("P26"))
            {
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand8);
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand7);
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand6);
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand5);
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand4);
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand3);
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand2);
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand1);
            }
            // With both P26 and P13, UWBand4 down to UWBand1 appear twice; ArrayList keeps
            // duplicates, so the list holds 12 entries.
            if (p.IsOption("P13"))
            {
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand4);
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand3);
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand2);
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand1);
            }
            // P07 adds UWBand1 once more, so with all three options UWBand1 appears three times.
            // RFBand0 is never added, and with none of the options the list ends empty.
            if (p.IsOption("P07"))
            {
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand1);
            }
        }
    }
}
