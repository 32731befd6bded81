/*
 * Drives the conducted-path front-end filter bank from a selected preselector band. Setting
 * BandSelect first routes the signal with the conducted high-band switch, open for low-band
 * filters and closed for high-band ones, and clears the latch of the unused filter group. It then
 * writes a code to the latch of the chosen group and waits for settling. Bind must run before
 * BandSelect is set, since the setter uses the switch and both latches. During a sweep, SetupSweep
 * picks the band from the segment's active conducted preselector entries, and the other sweep
 * hooks do nothing.
 */
using System;
using System.Linq;
using Agilent.Physics;
using Agilent.Physics.Utility;
using Agilent.CommonBaseband.HWControl;
using Agilent.PhysicsServices;
using Agilent.PhysicsServices.AlgorithmService;
using System.Diagnostics;
using Agilent.PhysicsServices.HardwareService;
using Agilent.Physics.Logging;
using Agilent.Physics.Timing;


namespace HADS
{
    /// <summary>
    /// This class controls the filter hw in HADS_Phx_RevB
    /// External Mixing is supported in HADS
    /// </summary>
    public class ConductedFilterControl : SweptLogicalMeasHW
    {
         
        // bind required by HardwareManager
        public Latch CondLfFilterSelectLatch;
        /// <summary>
        /// Two latches select a filter within the low-frequency (Lf) and high-frequency (Hf)
        /// groups. For any band listed in the setter's first switch, the other group's latch is
        /// written 0.
        /// </summary>
        public Latch CondHfFilterSelectLatch;
        /// <summary>
        /// Filled by Bind from the hardware manager by name; the 'as' cast leaves it null if that
        /// hardware is not a BasicSwitch.
        /// </summary>
        public BasicSwitch m_CondHiBandSwitch;

        /// <summary>
        /// Last band written through BandSelect. It starts at None, so the first set to any other
        /// band drives hardware even without sync.
        /// </summary>
        protected RFPresel_BandLockEnum m_FilterBandSelected = RFPresel_BandLockEnum.None;

        /// <summary>
        /// constructor
        /// </summary>

        public ConductedFilterControl()
        {
            PhysicsTrace.Trace(TraceEventType.Information, "Constructing ConductedFilterControl object");
        }


        /// <summary>
        ///  setter and getter of front end filter bank control
        /// </summary>
        public virtual RFPresel_BandLockEnum BandSelect
        {
            get
            {
                return m_FilterBandSelected;
            }
            set
            {
                // Hardware is written only when the band changes, unless base m_sync is true,
                // which forces a rewrite of the same band.
                if ((m_FilterBandSelected != value) || (base.m_sync == true))
                {
                    m_FilterBandSelected = value;
                    // First pass picks the path: Lf bands open the high-band switch and zero the
                    // Hf latch, while Hf bands close it and zero the Lf latch. A band matching no
                    // case, such as None, skips routing and the later latch write, but it is still
                    // stored and still pays the 5 ms wait.
                    switch (m_FilterBandSelected)
                    {
                        case RFPresel_BandLockEnum.LowBand1:
                        case RFPresel_BandLockEnum.HighBand1_1:
                        case RFPresel_BandLockEnum.HighBand1_2:
                        case RFPresel_BandLockEnum.WideBand1:
                        case RFPresel_BandLockEnum.LowPass:
                            // Position is read before writing so an already-correct switch is not
                            // driven again.
                            if (this.m_CondHiBandSwitch.SwitchPosition != BasicSwitch.PositionEnum.Opened)
                            {
                                this.m_CondHiBandSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                            }
                            this.CondHfFilterSelectLatch.Set(0);
                            break;

                        case RFPresel_BandLockEnum.HighBand2_1:
                        case RFPresel_BandLockEnum.HighBand2_2:
                        case RFPresel_BandLockEnum.HighBand2_3:
                        case RFPresel_BandLockEnum.HighBand2_4:
                        case RFPresel_BandLockEnum.HighBand2_5:
                        case RFPresel_BandLockEnum.HighBand2WideBand:
                        case RFPresel_BandLockEnum.LowPass_StartBand1:
                        case RFPresel_BandLockEnum.HighBand2_6:
                        case RFPresel_BandLockEnum.HighBand2_7:
                            if (this.m_CondHiBandSwitch.SwitchPosition != BasicSwitch.PositionEnum.Closed)
                            {
                                this.m_CondHiBandSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                            }
                            this.CondLfFilterSelectLatch.Set(0);
                            break;
                    }

                    // Second pass writes the filter code. Lf codes are one-hot (1, 2, 4, 8, 16)
                    // and Hf codes count 1 through 9. For example, HighBand2_3 closes the switch,
                    // writes 0 to Lf and then writes 3 to Hf.
                    switch (m_FilterBandSelected)
                    {
                        case RFPresel_BandLockEnum.LowBand1:
                            this.CondLfFilterSelectLatch.Set(1);
                            break;
                        case RFPresel_BandLockEnum.LowPass:
                            this.CondLfFilterSelectLatch.Set(2);
                            break;
                        case RFPresel_BandLockEnum.HighBand1_1:
                            this.CondLfFilterSelectLatch.Set(4);
                            // This band alone gets an extra 20 ms wait on top of the common 5 ms
                            // below.
                            SystemTimer.Tarry(0.020);
                            break;
                        case RFPresel_BandLockEnum.HighBand1_2:
                            this.CondLfFilterSelectLatch.Set(8);
                            break;
                        case RFPresel_BandLockEnum.WideBand1:
                            this.CondLfFilterSelectLatch.Set(16);
                            break;

                        case RFPresel_BandLockEnum.HighBand2_1:
                            this.CondHfFilterSelectLatch.Set(1);
                            break;
                        case RFPresel_BandLockEnum.HighBand2_2:
                            this.CondHfFilterSelectLatch.Set(2);
                            break;
                        case RFPresel_BandLockEnum.HighBand2_3:
                            this.CondHfFilterSelectLatch.Set(3);
                            break;
                        case RFPresel_BandLockEnum.HighBand2_4:
                            this.CondHfFilterSelectLatch.Set(4);
                            break;
                        case RFPresel_BandLockEnum.HighBand2_5:
                            this.CondHfFilterSelectLatch.Set(5);
                            break;
                        case RFPresel_BandLockEnum.HighBand2WideBand:
                            this.CondHfFilterSelectLatch.Set(6);
                            break;
                        case RFPresel_BandLockEnum.LowPass_StartBand1:
                            this.CondHfFilterSelectLatch.Set(7);
                            break;
                        case RFPresel_BandLockEnum.HighBand2_6:
                            this.CondHfFilterSelectLatch.Set(8);
                            break;
                        case RFPresel_BandLockEnum.HighBand2_7:
                            this.CondHfFilterSelectLatch.Set(9);
                            break;
                    }
                    // Settling wait of 5 ms after every change that passes the gate.
                    SystemTimer.Tarry(0.005);
                }
            }

        }

        /// <summary>
        /// Must run before any BandSelect set, because the setter dereferences the switch and both
        /// latches.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            m_CondHiBandSwitch = hwMgr.GetHardware("ConductedHiBandSwitch") as BasicSwitch;
            CondHfFilterSelectLatch.Bind(hwMgr);
            CondLfFilterSelectLatch.Bind(hwMgr);

        }

        /// <summary>
        /// Nothing to initialize; filter state is only driven through BandSelect.
        /// </summary>
        public override void Init()
        {
        }

        /// <summary>
        /// BandSelect has its own setter
        /// </summary>
        public virtual void PreviewFullSweep(SweepSegmentInfo[] segments)
        {
            // do nothing
        }

        /// <summary>
        /// No full-sweep preparation is needed, because the band is chosen per segment in
        /// SetupSweep.
        /// </summary>
        public virtual void InitializeFullSweep(SweepSegmentInfo[] segments)
        {
            // do nothing
        }

        /// <summary>
        /// Scans every preselector segment and applies each active one whose band name contains
        /// "Conducted" through BandSelect. When several match, the last one stays selected, and
        /// when none match, the band is left unchanged.
        /// </summary>
        public virtual void SetupSweep(SweepSegmentInfo segment)
        {
            for (int i = 0; i < segment.RFPreselectorSegments.Count; i++)
            {
                RFPreselectorSegment seg = (RFPreselectorSegment)segment.RFPreselectorSegments[i];
                if (seg.RFPreselectorActive)
                {
                    if (seg.Band.ToString().Contains("Conducted"))
                    {
                            BandSelect = seg.Band;
                    }
                }
            }
        }

        /// <summary>
        /// Frequency-based setup and tuning do not affect this filter bank; both overrides do
        /// nothing.
        /// </summary>
        public override void SetupSweep(double startFrequency, double stopFrequency,
                                        double sweepTime, int nBuckets)
        {
        }
        public override void Tune(double centerFrequency)
        {
        }

    }
}
