using Agilent.Physics.HardwareManager;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData.CalFiles;
using System.Collections;

namespace HADS
{
    /// <summary>
    /// Second board revision. It has no electronic attenuator and uses a different latch layout
    /// with bands up to UWBand10. It reuses the base revision's preamp logic, calibrator latches
    /// and LO/IF selector latches.
    /// </summary>
    public class EconomyUWaveSAFrontEndRev2 : EconomyUWaveSAFrontEndRev1
    { 
        // Constructor.
        public EconomyUWaveSAFrontEndRev2() : base() { }

        // Rev2 of the front end does not contain an electronic attenuator.
        public override FESignalRoute.ElecAttenRouteSelectEnum ElecAttenRoute //[friend global]
        {
            // This always returns ElecAttenBypass once any route has been set, because the setter
            // ignores the value it is given.
            get
            {
                return base.m_ElecAttenRoute;
            }
            set
            {
                // Storing bypass unconditionally keeps the base preamp and routing logic from
                // seeing an active attenuator. No Gain object is touched, so the null m_ElecAtten
                // is never dereferenced here.
                base.m_ElecAttenRoute = FESignalRoute.ElecAttenRouteSelectEnum.ElecAttenBypass;
            }
        }
        public override double ElecAttenValueInDB //[friend global]
        {
            // Always reports 0 dB, and writes are discarded, since this revision has nothing to
            // attenuate with.
            get { return 0; }
            set
            {
            }
        }

        // Additional band switch latches.
        public Latch BandSwitch4To3Latch;
        /// <summary>
        /// These three latches take the place of the base revision's 6..3, 8..7 and 11..9 band
        /// latches. Only the 2..0 latch is shared with the base class.
        /// </summary>
        public Latch BandSwitch12To5Latch;
        public Latch BandSwitch15To13Latch;

        /// <summary>
        /// Same contract as the base revision: the getter decodes the hardware, and the setter
        /// writes only on a mismatch, then reapplies the preamp route.
        /// </summary>
        public override MixFreqBandRouteSelectEnum MixFreqBandRoute //[friend global]
        {
            get
            {
                // Each value starts at zero and stays zero if Get leaves it unchanged.
                uint bandswitchvalue_2_0 = 0;
                uint bandswitchvalue_4_3 = 0;
                uint bandswitchvalue_12_5 = 0;
                uint bandswitchvalue_15_13 = 0;

                this.BandSwitch2To0Latch.Get(ref bandswitchvalue_2_0);
                this.BandSwitch4To3Latch.Get(ref bandswitchvalue_4_3);
                this.BandSwitch12To5Latch.Get(ref bandswitchvalue_12_5);
                this.BandSwitch15To13Latch.Get(ref bandswitchvalue_15_13);

                // The first matching row wins. Band0 and Band1 differ only in the 15..13 field (4
                // against 0).
                if ((bandswitchvalue_2_0 == P2BandLatchValue.Bit2To0_Band0) &&
                    (bandswitchvalue_4_3 == P2BandLatchValue.Bit4To3_Band0) &&
                    (bandswitchvalue_12_5 == P2BandLatchValue.Bit12To5_Band0) &&
                    (bandswitchvalue_15_13 == P2BandLatchValue.Bit15To13_Band0))
                {
                    this.m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.RFBand0;
                }
                else if ((bandswitchvalue_2_0 == P2BandLatchValue.Bit2To0_Band1) &&
                    (bandswitchvalue_4_3 == P2BandLatchValue.Bit4To3_Band1) &&
                    (bandswitchvalue_12_5 == P2BandLatchValue.Bit12To5_Band1) &&
                    (bandswitchvalue_15_13 == P2BandLatchValue.Bit15To13_Band1))
                {
                    this.m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand1;
                }
                else if ((bandswitchvalue_2_0 == P2BandLatchValue.Bit2To0_Band2) &&
                    (bandswitchvalue_4_3 == P2BandLatchValue.Bit4To3_Band2) &&
                    (bandswitchvalue_12_5 == P2BandLatchValue.Bit12To5_Band2) &&
                    (bandswitchvalue_15_13 == P2BandLatchValue.Bit15To13_Band2))
                {
                    this.m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand2;
                }
                else if ((bandswitchvalue_2_0 == P2BandLatchValue.Bit2To0_Band3) &&
                    (bandswitchvalue_4_3 == P2BandLatchValue.Bit4To3_Band3) &&
                    (bandswitchvalue_12_5 == P2BandLatchValue.Bit12To5_Band3) &&
                    (bandswitchvalue_15_13 == P2BandLatchValue.Bit15To13_Band3))
                {
                    this.m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand3;
                }
                else if ((bandswitchvalue_2_0 == P2BandLatchValue.Bit2To0_Band4) &&
                    (bandswitchvalue_4_3 == P2BandLatchValue.Bit4To3_Band4) &&
                    (bandswitchvalue_12_5 == P2BandLatchValue.Bit12To5_Band4) &&
                    (bandswitchvalue_15_13 == P2BandLatchValue.Bit15To13_Band4))
                {
                    // Band4 and Band5 share one row, so the hardware always decodes as UWBand4 for
                    // either.
                    this.m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand4;
                }
                else if ((bandswitchvalue_2_0 == P2BandLatchValue.Bit2To0_Band5) &&
                    (bandswitchvalue_4_3 == P2BandLatchValue.Bit4To3_Band5) &&
                    (bandswitchvalue_12_5 == P2BandLatchValue.Bit12To5_Band5) &&
                    (bandswitchvalue_15_13 == P2BandLatchValue.Bit15To13_Band5))
                {
                    this.m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand5;
                }
                else if ((bandswitchvalue_2_0 == P2BandLatchValue.Bit2To0_Band6) &&
                    (bandswitchvalue_4_3 == P2BandLatchValue.Bit4To3_Band6) &&
                    (bandswitchvalue_12_5 == P2BandLatchValue.Bit12To5_Band6) &&
                    (bandswitchvalue_15_13 == P2BandLatchValue.Bit15To13_Band6))
                {
                    this.m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand6;
                }
                else if ((bandswitchvalue_2_0 == P2BandLatchValue.Bit2To0_Band7) &&
                    (bandswitchvalue_4_3 == P2BandLatchValue.Bit4To3_Band7) &&
                    (bandswitchvalue_12_5 == P2BandLatchValue.Bit12To5_Band7) &&
                    (bandswitchvalue_15_13 == P2BandLatchValue.Bit15To13_Band7))
                {
                    // Band7 and Band8 differ only in the 15..13 field (0 against 3), so that field
                    // alone tells them apart.
                    this.m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand7;
                }
                else if ((bandswitchvalue_2_0 == P2BandLatchValue.Bit2To0_Band8) &&
                    (bandswitchvalue_4_3 == P2BandLatchValue.Bit4To3_Band8) &&
                    (bandswitchvalue_12_5 == P2BandLatchValue.Bit12To5_Band8) &&
                    (bandswitchvalue_15_13 == P2BandLatchValue.Bit15To13_Band8))
                {
                    this.m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand8;
                }
                else if ((bandswitchvalue_2_0 == P2BandLatchValue.Bit2To0_Band9) &&
                    (bandswitchvalue_4_3 == P2BandLatchValue.Bit4To3_Band9) &&
                    (bandswitchvalue_12_5 == P2BandLatchValue.Bit12To5_Band9) &&
                    (bandswitchvalue_15_13 == P2BandLatchValue.Bit15To13_Band9))
                {
                    this.m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand9;
                }
                else if ((bandswitchvalue_2_0 == P2BandLatchValue.Bit2To0_Band10) &&
                    (bandswitchvalue_4_3 == P2BandLatchValue.Bit4To3_Band10) &&
                    (bandswitchvalue_12_5 == P2BandLatchValue.Bit12To5_Band10) &&
                    (bandswitchvalue_15_13 == P2BandLatchValue.Bit15To13_Band10))
                {
                    this.m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.UWBand10;
                }
                else
                {
                    // Any combination not in the table decodes as InvalidBand, and PreampRoute
                    // then treats it like a microwave band.
                    this.m_MixFreqBandRoute = MixFreqBandRouteSelectEnum.InvalidBand;
                }

                return this.m_MixFreqBandRoute;
            }

            set
            {
                // Only update bands when asked for new ones.
                if (this.MixFreqBandRoute != value)
                {
                    // The cache is updated before any latch write, so a band without a case still
                    // becomes the cached band.
                    this.m_MixFreqBandRoute = value;

                    // Every case writes all four band fields and both selectors, so nothing
                    // carries over from the previous band.
                    switch (this.m_MixFreqBandRoute)
                    {
                        case MixFreqBandRouteSelectEnum.RFBand0:
                            // Setting BandSwitch 2 to 0 to value 0
                            this.BandSwitch2To0Latch.Set(P2BandLatchValue.Bit2To0_Band0);
                            // Setting BandSwitch 4 to 3 to value 0
                            this.BandSwitch4To3Latch.Set(P2BandLatchValue.Bit4To3_Band0);
                            // Setting BandSwitch 12 to 5 to value 0
                            this.BandSwitch12To5Latch.Set(P2BandLatchValue.Bit12To5_Band0);
                            // Setting BandSwitch 15 to 13 to value 4
                            this.BandSwitch15To13Latch.Set(P2BandLatchValue.Bit15To13_Band0);

                            // Setting SecondLOOutputControl to value 1 for RFBand0
                            this.SecondLOOutputControlLatch.Set(P2SecondLOSelectValue.SecondLO_Output_4G_4822M);

                            // Setting SecondIfSelect (Latch U99) value to 0 for RFBand0
                            this.SecondIfSelectLatch.Set(P2SecondIFSelectValue.SecondIF_Select_Mid_Band);
                            // RF band: 4822M LO output with the mid-band IF, the same pairing
                            // UWBand8 and UWBand10 use.
                            break;

                        case MixFreqBandRouteSelectEnum.UWBand1:
                            // Setting BandSwitch 2 to 0 to value 0
                            this.BandSwitch2To0Latch.Set(P2BandLatchValue.Bit2To0_Band1);
                            // Setting BandSwitch 4 to 3 to value 0
                            this.BandSwitch4To3Latch.Set(P2BandLatchValue.Bit4To3_Band1);
                            // Setting BandSwitch 12 to 5 to value 0
                            this.BandSwitch12To5Latch.Set(P2BandLatchValue.Bit12To5_Band1);
                            // Setting BandSwitch 15 to 13 to value 0
                            this.BandSwitch15To13Latch.Set(P2BandLatchValue.Bit15To13_Band1);

                            // Setting SecondLOOutputControl to value 2 for UW Mixed mode
                            this.SecondLOOutputControlLatch.Set(P2SecondLOSelectValue.SecondLO_Output_8G_8822M);

                            // Setting SecondIfSelect (Latch U99) value to 3 for UW Mixed mode
                            this.SecondIfSelectLatch.Set(P2SecondIFSelectValue.SecondIF_Select_High_Band);
                            // As in the base revision, UWBand1 alone uses the 8822M output and the
                            // high-band IF.
                            break;

                        case MixFreqBandRouteSelectEnum.UWBand2:
                            // Setting BandSwitch 2 to 0 to value 2
                            this.BandSwitch2To0Latch.Set(P2BandLatchValue.Bit2To0_Band2);
                            // Setting BandSwitch 4 to 3 to value 3
                            this.BandSwitch4To3Latch.Set(P2BandLatchValue.Bit4To3_Band2);
                            // Setting BandSwitch 12 to 5 to value 128
                            this.BandSwitch12To5Latch.Set(P2BandLatchValue.Bit12To5_Band2);
                            // Setting BandSwitch 15 to 13 to value 0
                            this.BandSwitch15To13Latch.Set(P2BandLatchValue.Bit15To13_Band2);

                            // Setting SecondLOOutputControl to value 0 for UW Mixed mode
                            this.SecondLOOutputControlLatch.Set(P2SecondLOSelectValue.SecondLO_Output_4G_3177M);

                            // Setting SecondIfSelect (Latch U99) value to 1 for UW Mixed mode
                            this.SecondIfSelectLatch.Set(P2SecondIFSelectValue.SecondIF_Select_Low_Band);
                            break;

                        case MixFreqBandRouteSelectEnum.UWBand3:
                            // Setting BandSwitch 2 to 0 to value 2
                            this.BandSwitch2To0Latch.Set(P2BandLatchValue.Bit2To0_Band3);
                            // Setting BandSwitch 4 to 3 to value 3
                            this.BandSwitch4To3Latch.Set(P2BandLatchValue.Bit4To3_Band3);
                            // Setting BandSwitch 12 to 5 to value 8
                            this.BandSwitch12To5Latch.Set(P2BandLatchValue.Bit12To5_Band3);
                            // Setting BandSwitch 15 to 13 to value 0
                            this.BandSwitch15To13Latch.Set(P2BandLatchValue.Bit15To13_Band3);

                            // Setting SecondLOOutputControl to value 0 for UW Mixed mode
                            this.SecondLOOutputControlLatch.Set(P2SecondLOSelectValue.SecondLO_Output_4G_3177M);

                            // Setting SecondIfSelect (Latch U99) value to 1 for UW Mixed mode
                            this.SecondIfSelectLatch.Set(P2SecondIFSelectValue.SecondIF_Select_Low_Band);
                            break;

                        case MixFreqBandRouteSelectEnum.UWBand4:
                            // Band 4 and band 5 are the same.
                            // Setting BandSwitch 2 to 0 to value 4
                            this.BandSwitch2To0Latch.Set(P2BandLatchValue.Bit2To0_Band4);
                            // Setting BandSwitch 4 to 3 to value 3
                            this.BandSwitch4To3Latch.Set(P2BandLatchValue.Bit4To3_Band4);
                            // Setting BandSwitch 12 to 5 to value 97
                            this.BandSwitch12To5Latch.Set(P2BandLatchValue.Bit12To5_Band4);
                            // Setting BandSwitch 15 to 13 to value 0
                            this.BandSwitch15To13Latch.Set(P2BandLatchValue.Bit15To13_Band4);

                            // Setting SecondLOOutputControl to value 0 for UW Mixed mode
                            this.SecondLOOutputControlLatch.Set(P2SecondLOSelectValue.SecondLO_Output_4G_3177M);

                            // Setting SecondIfSelect (Latch U99) value to 1 for UW Mixed mode
                            this.SecondIfSelectLatch.Set(P2SecondIFSelectValue.SecondIF_Select_Low_Band);
                            break;

                        case MixFreqBandRouteSelectEnum.UWBand5:
                            // same as band 4
                            // Setting BandSwitch 2 to 0 to value 4
                            this.BandSwitch2To0Latch.Set(P2BandLatchValue.Bit2To0_Band5);
                            // Setting BandSwitch 4 to 3 to value 3
                            this.BandSwitch4To3Latch.Set(P2BandLatchValue.Bit4To3_Band5);
                            // Setting BandSwitch 12 to 5 to value 97
                            this.BandSwitch12To5Latch.Set(P2BandLatchValue.Bit12To5_Band5);
                            // Setting BandSwitch 15 to 13 to value 0
                            this.BandSwitch15To13Latch.Set(P2BandLatchValue.Bit15To13_Band5);

                            // Setting SecondLOOutputControl to value 0 for UW Mixed mode
                            this.SecondLOOutputControlLatch.Set(P2SecondLOSelectValue.SecondLO_Output_4G_3177M);

                            // Setting SecondIfSelect (Latch U99) value to 1 for UW Mixed mode
                            this.SecondIfSelectLatch.Set(P2SecondIFSelectValue.SecondIF_Select_Low_Band);
                            break;

                        case MixFreqBandRouteSelectEnum.UWBand6:
                            // Setting BandSwitch 2 to 0 to value 4
                            this.BandSwitch2To0Latch.Set(P2BandLatchValue.Bit2To0_Band6);
                            // Setting BandSwitch 4 to 3 to value 3
                            this.BandSwitch4To3Latch.Set(P2BandLatchValue.Bit4To3_Band6);
                            // Setting BandSwitch 12 to 5 to value 41
                            this.BandSwitch12To5Latch.Set(P2BandLatchValue.Bit12To5_Band6);
                            // Setting BandSwitch 15 to 13 to value 0
                            this.BandSwitch15To13Latch.Set(P2BandLatchValue.Bit15To13_Band6);

                            // Setting SecondLOOutputControl to value 0 for UW Mixed mode
                            this.SecondLOOutputControlLatch.Set(P2SecondLOSelectValue.SecondLO_Output_4G_3177M);

                            // Setting SecondIfSelect (Latch U99) value to 1 for UW Mixed mode
                            this.SecondIfSelectLatch.Set(P2SecondIFSelectValue.SecondIF_Select_Low_Band);
                            break;

                        case MixFreqBandRouteSelectEnum.UWBand7:
                            // Setting BandSwitch 2 to 0 to value 1
                            this.BandSwitch2To0Latch.Set(P2BandLatchValue.Bit2To0_Band7);
                            // Setting BandSwitch 4 to 3 to value 1
                            this.BandSwitch4To3Latch.Set(P2BandLatchValue.Bit4To3_Band7);
                            // Setting BandSwitch 12 to 5 to value 22
                            this.BandSwitch12To5Latch.Set(P2BandLatchValue.Bit12To5_Band7);
                            // Setting BandSwitch 15 to 13 to value 0
                            this.BandSwitch15To13Latch.Set(P2BandLatchValue.Bit15To13_Band7);

                            // Setting SecondLOOutputControl to value 0 for UW Mixed mode
                            this.SecondLOOutputControlLatch.Set(P2SecondLOSelectValue.SecondLO_Output_4G_3177M);

                            // Setting SecondIfSelect (Latch U99) value to 1 for UW Mixed mode
                            this.SecondIfSelectLatch.Set(P2SecondIFSelectValue.SecondIF_Select_Low_Band);
                            break;

                        case MixFreqBandRouteSelectEnum.UWBand8:
                            // Setting BandSwitch 2 to 0 to value 1
                            this.BandSwitch2To0Latch.Set(P2BandLatchValue.Bit2To0_Band8);
                            // Setting BandSwitch 4 to 3 to value 1
                            this.BandSwitch4To3Latch.Set(P2BandLatchValue.Bit4To3_Band8);
                            // Setting BandSwitch 12 to 5 to value 22
                            this.BandSwitch12To5Latch.Set(P2BandLatchValue.Bit12To5_Band8);
                            // Setting BandSwitch 15 to 13 to value 3
                            this.BandSwitch15To13Latch.Set(P2BandLatchValue.Bit15To13_Band8);

                            // Setting SecondLOOutputControl to value 1 for UW Mixed mode
                            this.SecondLOOutputControlLatch.Set(P2SecondLOSelectValue.SecondLO_Output_4G_4822M);

                            // Setting SecondIfSelect (Latch U99) value to 0 for UW Mixed mode
                            this.SecondIfSelectLatch.Set(P2SecondIFSelectValue.SecondIF_Select_Mid_Band);
                            break;

                        case MixFreqBandRouteSelectEnum.UWBand9:
                            // Setting BandSwitch 2 to 0 to value 5
                            this.BandSwitch2To0Latch.Set(P2BandLatchValue.Bit2To0_Band9);
                            // Setting BandSwitch 4 to 3 to value 1
                            this.BandSwitch4To3Latch.Set(P2BandLatchValue.Bit4To3_Band9);
                            // Setting BandSwitch 12 to 5 to value 34
                            this.BandSwitch12To5Latch.Set(P2BandLatchValue.Bit12To5_Band9);
                            // Setting BandSwitch 15 to 13 to value 0
                            this.BandSwitch15To13Latch.Set(P2BandLatchValue.Bit15To13_Band9);

                            // Setting SecondLOOutputControl to value 0 for UW Mixed mode
                            this.SecondLOOutputControlLatch.Set(P2SecondLOSelectValue.SecondLO_Output_4G_3177M);

                            // Setting SecondIfSelect (Latch U99) value to 1 for UW Mixed mode
                            this.SecondIfSelectLatch.Set(P2SecondIFSelectValue.SecondIF_Select_Low_Band);
                            break;

                        case MixFreqBandRouteSelectEnum.UWBand10:
                            // Setting BandSwitch 2 to 0 to value 1
                            this.BandSwitch2To0Latch.Set(P2BandLatchValue.Bit2To0_Band10);
                            // Setting BandSwitch 4 to 3 to value 1
                            this.BandSwitch4To3Latch.Set(P2BandLatchValue.Bit4To3_Band10);
                            // Setting BandSwitch 12 to 5 to value 2
                            this.BandSwitch12To5Latch.Set(P2BandLatchValue.Bit12To5_Band10);
                            // Setting BandSwitch 15 to 13 to value 3
                            this.BandSwitch15To13Latch.Set(P2BandLatchValue.Bit15To13_Band10);
                            // Setting SecondLOOutputControl to value 1 for UW Mixed mode
                            this.SecondLOOutputControlLatch.Set(P2SecondLOSelectValue.SecondLO_Output_4G_4822M);

                            // Setting SecondIfSelect (Latch U99) value to 0 for UW Mixed mode
                            this.SecondIfSelectLatch.Set(P2SecondIFSelectValue.SecondIF_Select_Mid_Band);
                            break;
                    }
                }
                // We need to set the preamp band again because that is a function of which mixFreq band is selected.
                this.PreampRoute = this.m_PreampRoute;
            }
        }

        /// <summary>
        /// These rows serve both writing and decoding, and each four-field combination must stay
        /// unique per band. The 12..5 field holds values up to 128 in this table.
        /// </summary>
        private static class P2BandLatchValue
        {
            //Band0
            public const int Bit2To0_Band0 = 0;
            public const int Bit4To3_Band0 = 0;
            public const int Bit12To5_Band0 = 0;
            public const int Bit15To13_Band0 = 4;
            //Band1
            public const int Bit2To0_Band1 = 0;
            public const int Bit4To3_Band1 = 0;
            public const int Bit12To5_Band1 = 0;
            public const int Bit15To13_Band1 = 0;
            //Band2
            public const int Bit2To0_Band2 = 2;
            public const int Bit4To3_Band2 = 3;
            public const int Bit12To5_Band2 = 128;
            public const int Bit15To13_Band2 = 0;
            //Band3
            public const int Bit2To0_Band3 = 2;
            public const int Bit4To3_Band3 = 3;
            public const int Bit12To5_Band3 = 8;
            public const int Bit15To13_Band3 = 0;
            //Band4
            public const int Bit2To0_Band4 = 4;
            public const int Bit4To3_Band4 = 3;
            public const int Bit12To5_Band4 = 97;
            public const int Bit15To13_Band4 = 0;
            //Band5
            public const int Bit2To0_Band5 = 4;
            public const int Bit4To3_Band5 = 3;
            public const int Bit12To5_Band5 = 97;
            public const int Bit15To13_Band5 = 0;
            //Band6
            public const int Bit2To0_Band6 = 4;
            public const int Bit4To3_Band6 = 3;
            public const int Bit12To5_Band6 = 41;
            public const int Bit15To13_Band6 = 0;
            //Band7
            public const int Bit2To0_Band7 = 1;
            public const int Bit4To3_Band7 = 1;
            public const int Bit12To5_Band7 = 22;
            public const int Bit15To13_Band7 = 0;
            //Band8
            public const int Bit2To0_Band8 = 1;
            public const int Bit4To3_Band8 = 1;
            public const int Bit12To5_Band8 = 22;
            public const int Bit15To13_Band8 = 3;
            //Band9
            public const int Bit2To0_Band9 = 5;
            public const int Bit4To3_Band9 = 1;
            public const int Bit12To5_Band9 = 34;
            public const int Bit15To13_Band9 = 0;
            //Band10
            public const int Bit2To0_Band10 = 1;
            public const int Bit4To3_Band10 = 1;
            public const int Bit12To5_Band10 = 2;
            public const int Bit15To13_Band10 = 3;

        }
        /// <summary>
        /// Same codes as the base revision's IF selector.
        /// </summary>
        private static class P2SecondIFSelectValue
        {
            public const int SecondIF_Select_High_Band = 3;
            public const int SecondIF_Select_Mid_Band = 0;
            public const int SecondIF_Select_Ext_Mixer = 2;
            public const int SecondIF_Select_Low_Band = 1;
        }
        /// <summary>
        /// These codes differ from the base revision: 4822M is 1 here but 2 there, and 8822M is 2
        /// here but 1 there.
        /// </summary>
        private static class P2SecondLOSelectValue
        {
            public const int SecondLO_Output_4G_4822M = 1;
            public const int SecondLO_Output_4G_3177M = 0;
            public const int SecondLO_Output_8G_8822M = 2;
        }

        // Routine to bind class attributes to the HardwareManager entities.
        public override void Bind(HardwareManager hwMgr)//[friend global]
        {
            // Bind the latch entities
            this.BandSwitch2To0Latch.Bind(hwMgr);
            // Only this revision's band latches are bound. The base-only 6..3, 8..7 and 11..9
            // latches are never bound or used by this class.
            this.BandSwitch4To3Latch.Bind(hwMgr);
            this.BandSwitch12To5Latch.Bind(hwMgr);
            this.BandSwitch15To13Latch.Bind(hwMgr);
            this.SecondLOOutputControlLatch.Bind(hwMgr);
            this.SecondIfSelectLatch.Bind(hwMgr);
            this.RfAndInternalCalSelectLatch.Bind(hwMgr);
            this.FpgaOutputCalibratorCtrlLatch.Bind(hwMgr);

            // No attenuator is looked up, so m_ElecAtten stays null; the attenuator members above
            // are overridden so they never use it.
            this.m_RFPreampGain = hwMgr.GetHardware("RFPreampGain") as Gain;
            this.m_UWPreampGain = hwMgr.GetHardware("UWPreampGain") as Gain;
        }

        public override void Init()//[friend global]
        {
            // This runs the base sequence against this revision's band table, because
            // MixFreqBandRoute is virtual.
            base.Init();
        }

        /// <summary>
        /// This runs from the base constructor and replaces the base list, clearing the shared
        /// static list first.
        /// </summary>
        public override void SetPreampEnabledBandList()
        {
            // Clear PreampEnabledBandList if it exists
            if (FrontEnd.m_PreampEnabledBandList == null)
            {
                FrontEnd.m_PreampEnabledBandList = new ArrayList();
            }
            else
            {
                FrontEnd.m_PreampEnabledBandList.Clear();
            }

            PathModelOptions p = PathModelOptions.Instance;

            // P26 enables the preamp in all ten microwave bands. The options stack, so P26
            // together with P13 lists UWBand1 through UWBand4 twice.
            if (p.IsOption("P26"))
            {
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
            if (p.IsOption("P13"))
            {
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand4);
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand3);
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand2);
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand1);
            }
            // P07 enables the preamp only in UWBand1, as in the base revision.
            if (p.IsOption("P07"))
            {
                FrontEnd.m_PreampEnabledBandList.Add(MixFreqBandRouteSelectEnum.UWBand1);
            }
        }
    }
}
