/*
 * Programs one switch-control latch with a fixed route word: a default route at Init and, for each
 * sweep segment, a route chosen from the segment's band, image-shift type and
 * software-preselection state. A null or unbound latch makes Bind, Init and segment setup all do
 * nothing.
 */
namespace HADS
{
	using Agilent.SAPhysics;
	using Keysight.Physics;

    public class MoMuxSignalRoute :LogicalMeasHW
    {
        private const uint nonHyraxBandSignalRoute = 0x143;
        private const uint VWBandSignalRoute = 0x14C;
        private const uint VWBand322IFSignalRoute = 0x124;
        private const uint VWBand99225IFSignalRoute = 0x110;

        public Latch SwitchControl;

        public MoMuxSignalRoute()
            : base()
        {

        }

        public override void Bind(HardwareManager hardwareManager)
        {
            if(SwitchControl != null)
            {
                SwitchControl.Bind(hardwareManager);
            }
        }

        public override void Init()
        {
            if(SwitchControl != null && SwitchControl.Bound)
            {
                SwitchControl.Set(nonHyraxBandSignalRoute);
            }
        }

        public void SetupMoMuxSignalRoute(SweepSegmentInfo segment)
        {
            if(SwitchControl != null && SwitchControl.Bound)
            {
                MixFreqBandRouteSelectEnum bandRoute = segment.MixFreqBandRoute;
                // Only UWBand7 and UWBand8 take one of the three VW routes; every other band gets
                // the same default route that Init writes.
                if((bandRoute == MixFreqBandRouteSelectEnum.UWBand7) || (bandRoute == MixFreqBandRouteSelectEnum.UWBand8))
                {
                    // The 322 test comes first, so a segment that matches both, such as an
                    // Upper322 image shift with an Alternate99225Segment state, gets the 322
                    // route.
                    if(segment.ImageShiftType == ImageShiftFrequency.Upper322 ||
                       segment.SoftwarePreselectionState == SoftwarePreselectionType.Alternate3225Segment)
                    {
                        SwitchControl.Set(VWBand322IFSignalRoute);
                    }
                    else if(segment.ImageShiftType == ImageShiftFrequency.Upper99225 ||
                            segment.SoftwarePreselectionState == SoftwarePreselectionType.Alternate99225Segment)
                    {
                        SwitchControl.Set(VWBand99225IFSignalRoute);
                    }
                    else
                    {
                        SwitchControl.Set(VWBandSignalRoute);
                    }
                }
                else
                {
                    SwitchControl.Set(nonHyraxBandSignalRoute);
                }
            }
        }
    }
}
