/*
 * Enumerations for mixing frequency bands: band counts, band route selectors, mixing sign and
 * software preselection segment kinds.
 */
namespace HADS
{
    public enum MixFreqBandConsts
    {
        NumInternalBands = 22,
        NumExternalBands = 5,
        /// <summary>
        /// 27 is the sum of the 22 internal and 5 external bands.
        /// </summary>
        NumTotalBands = 27,
    }

    public enum MixFreqBandRouteSelectEnum
    {
        RFBand0 = 0,
        UWBand1 = 1,
        UWBand2 = 2,
        UWBand3 = 3,
        UWBand4 = 4,
        UWBand5 = 5,
        UWBand6 = 6,
        UWBand7 = 7,
        UWBand8 = 8,
        UWBand9 = 9,
        UWBand10 = 10,
        /// <summary>
        /// RFBand1 to RFBand3 reuse the values 1 to 3, so they compare equal to UWBand1 to UWBand3.
        /// The ExMx bands take 22 to 26, right after the 22 internal bands.
        /// </summary>
        RFBand1 = 1,
        RFBand2 = 2,
        RFBand3 = 3,
        ExMxBandX1 = 22,
        ExMxBandX2 = 23,
        ExMxBandX2A = 24,
        ExMxBandX2B = 25,
        ExMxBandX2C = 26,
        InvalidBand = -99,
    }

    public enum MixingType
    {
        NegativeMixing,
        PositiveMixing,
    }

    public enum SoftwarePreselectionType
    {
        none,
        AccumulationSegment,
        AlternateMixerSegment,
        Alternate3225Segment,
        AlternateImageShiftSegment,
        Alternate99225Segment,
    }
}
