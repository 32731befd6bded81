/*
 * Drives a fixed preselector filter through hardware latches and one switch: a band code, a 5-bit
 * step attenuator code, hop RAM and diagnostic mode bits, and a preamp switch. Bind must run
 * first. It binds the latches, looks up the switch and subscribes to step attenuator cal updates,
 * which fill a per-band table. SetupSweep picks a band per segment through BandSelect, which then
 * reapplies that band's attenuation from the table. Most setters write only when the value changes
 * or m_sync is set, and Init uses m_sync to force known states. Frequency setup and tuning do
 * nothing.
 */
using System;
using System.Collections;
using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.Physics.Timing;
using Agilent.Physics.Supervision;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.Interfaces10;
using Agilent.SAPhysics.Interfaces17;

namespace HADS
{
    /// <summary>
    /// This class provides an interface for configuring Preselector Filter hardware and tune
    /// </summary>
    public class RFPreselFilterControl : SweptLogicalMeasHW
    {

        #region Swept State variables

        /// <summary>
        /// Public and assigned from outside. It receives the attenuator code built in
        /// RFPreselVarStepAtt, so it must be set before Bind and before any attenuator write.
        /// </summary>
        public Latch RFPreselVarStepAttLatch = null;
        /// <summary>
        /// Filled in Bind by a hardware lookup with an as cast, so it is null if the entry is
        /// missing or of another type. RFPreselFilterPreampState writes to it directly, so Bind
        /// must have found it first.
        /// </summary>
        private BasicSwitch m_preampAllSwitch = null;

        /// <summary>
        /// Last attenuation written, already checked as a multiple of 0.5 and clamped to 0–15.5.
        /// </summary>
        protected double m_rfPreselVarStepAtt;
        /// <summary>
        /// Receives band codes 1–17 from BandSelect, or 0 for Filt_NoBand.
        /// </summary>
        public Latch RFPreselFilterSelectLatch = null;
        /// <summary>
        /// If the hop RAM or diagnostic latch is null, its setter does nothing, not even update the
        /// cached state.
        /// </summary>
        public Latch RFPreselHopRamModeSelectLatch = null;
        public Latch RFPreselDiagModeSelectLatch = null;
        /// <summary>
        /// Maps a cal index, as a decimal string, to a boxed double attenuation. BandSelect looks
        /// it up by the band's integer value, so a cal row's index must equal the numeric value of
        /// the band it is for.
        /// </summary>
        private Hashtable m_rfPreselVarStepAttenTbl = null;

        /// <summary>
        /// Starts at Filt_NoBand, so the first BandSelect with any other band writes the latch even
        /// without m_sync.
        /// </summary>
        protected RFPresel_BandLockEnum m_FilterBandSelected = RFPresel_BandLockEnum.Filt_NoBand;
        protected bool m_rfPreselFilterPreampState;
        
        protected bool m_rfPreselFilterHopRamMode;
        protected bool m_rfPreselDiagMode;

        #endregion

        public RFPreselFilterControl()
        {
            PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Information, "Constructing RFPreselFilterControl object");
            // Starts empty, so until cal data arrive BandSelect finds no entry and leaves the
            // attenuator as it is.
            m_rfPreselVarStepAttenTbl = new Hashtable();
        }

        #region RF Input Preselector Config & Overload

        public double RFPreselVarStepAtt
        {
            get
            {
                return m_rfPreselVarStepAtt;
            }
            set
            {
                //Input value should be in .5 precision i.e 9.5 or 10 or 11.5
                if (Math.Ceiling(value / 0.5) != value / 0.5)
                {
                    // Validation comes before clamping, so an off-grid value throws even when it
                    // is out of range: 20.3 throws, while 20 is accepted and clamped to 15.5.
                    throw new ArgumentException("RFPreselFilterControl::set_RFPreselVarStepAtt: Invalid input. It has to be in 0.5 precision");
                }

                // Clamp to the range the five attenuator bits can express: 8 + 4 + 2 + 1 + 0.5 =
                // 15.5.
                if (value > 15.5)
                {
                    value = 15.5;
                }

                if (value < 0.0)
                {
                    value = 0.0;
                }

                int n1 = 0;
                double remValue = 0.0;
                // Weight of each attenuator bit: bit i of the code selects D3toD0[i].
                double[] D3toD0 = { 0.5, 1.0, 2.0, 4.0, 8.0 };
                remValue = value;
                // Greedy decomposition from the largest step down, setting bit i whenever step i
                // fits in what remains. Example: 9.5 takes 8 (bit 4, 16), then 1 (bit 1, 2), then
                // 0.5 (bit 0, 1), leaving 0 and giving code 19. 15.5 gives 31 and 0 gives 0.
                for (int i = D3toD0.Length - 1; i > -1; i--)
                {
                    if (Math.Floor(remValue / D3toD0[i]) > 0)
                    {
                        remValue -= (Math.Floor(remValue / D3toD0[i]) * D3toD0[i]);
                        n1 = n1 + (int)Math.Pow(2, i);
                    }
                }

                m_rfPreselVarStepAtt = value;
                // Unlike the other setters, this writes the latch on every call, even when the
                // value is unchanged and m_sync is clear.
                RFPreselVarStepAttLatch.Set(n1);
                // The short wait is paid on every attenuator write, including each BandSelect that
                // finds a table entry.
                SystemTimer.Tarry(0.0001);
            }
        }

        public bool RFPreselFilterHopRamMode
        {
            get
            {
                return m_rfPreselFilterHopRamMode;
            }
            set
            {
                //Write to HW is done when a new valid hop ram description is applied
                if ((m_rfPreselFilterHopRamMode != value) || m_sync)
                {
                    // With a null latch, neither the cache nor the hardware changes, so the getter
                    // keeps returning the old value.
                    if (RFPreselHopRamModeSelectLatch != null)
                    {
                        m_rfPreselFilterHopRamMode = value;

                        RFPreselHopRamModeSelectLatch.Set((true == value) ? 1 : 0);
                    }
                }
            }
        }

        public bool RFPreselDiagMode
        {
            get
            {
                return m_rfPreselDiagMode;
            }
            set
            {
                //Write to HW is done when a new valid diag mode setting is applied
                if ((m_rfPreselDiagMode != value) || m_sync)
                {
                    // Same rule as the hop RAM setter: with a null latch, nothing changes.
                    if (RFPreselDiagModeSelectLatch != null)
                    {
                        m_rfPreselDiagMode = value;

                        RFPreselDiagModeSelectLatch.Set((true == value) ? 1 : 0);
                    }
                }
            }
        }

        public bool RFPreselFilterPreampState
        {
            get
            {
                return m_rfPreselFilterPreampState;
            }
            set
            {
                if ((m_rfPreselFilterPreampState != value) || m_sync)
                {
                    m_rfPreselFilterPreampState = value;

                    // True closes the preamp switch and false opens it. The 20 ms wait follows
                    // every actual write, and unchanged values skip both.
                    if (m_rfPreselFilterPreampState)
                    {
                        m_preampAllSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                    }
                    else
                    {
                        m_preampAllSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                    }
                    //20ms delay to remove any unwanted transients due to the State change
                    SystemTimer.Tarry(0.02);
                }
            }
        }

        /// <summary>
        /// The latch write and the 5 ms settling wait happen only when the band changes or m_sync
        /// is set. The attenuator lookup after them runs on every set.
        /// </summary>
        public virtual RFPresel_BandLockEnum BandSelect
        {
            get
            {
                return m_FilterBandSelected;
            }
            set
            {
                string binary;
                if ((m_FilterBandSelected != value) || m_sync)
                {
                    m_FilterBandSelected = value;

                    // A band not listed here writes nothing to the latch, but it is still cached
                    // and the settling wait still runs.
                    switch (m_FilterBandSelected)
                    {
                        case RFPresel_BandLockEnum.Filt_150kHzLowOverloadRadPath:
                            RFPreselFilterSelectLatch.Set(1);
                            break;
                        case RFPresel_BandLockEnum.Filt_500MHzLowOverloadRadPath:
                            RFPreselFilterSelectLatch.Set(2);
                            break;
                        case RFPresel_BandLockEnum.Filt_30MHzLowOverloadRadPath:
                            RFPreselFilterSelectLatch.Set(3);
                            break;
                        case RFPresel_BandLockEnum.Filt_100MHzLowOverloadRadPath:
                            RFPreselFilterSelectLatch.Set(4);
                            break;
                        case RFPresel_BandLockEnum.Filt_150kHzLowOverloadCondPath:
                            RFPreselFilterSelectLatch.Set(5);
                            break;
                        case RFPresel_BandLockEnum.Filt_500MHzLowOverloadCondPath:
                            RFPreselFilterSelectLatch.Set(6);
                            break;
                        case RFPresel_BandLockEnum.Filt_30MHzLowOverloadCondPath:
                            RFPreselFilterSelectLatch.Set(7);
                            break;
                        case RFPresel_BandLockEnum.Filt_100MHzLowOverloadCondPath:
                            RFPreselFilterSelectLatch.Set(8);
                            break;
                        case RFPresel_BandLockEnum.Filt_EmiBypassedPath:
                            RFPreselFilterSelectLatch.Set(9);
                            break;
                        case RFPresel_BandLockEnum.Filt_EmiDefault:
                            RFPreselFilterSelectLatch.Set(10);
                            break;
                        case RFPresel_BandLockEnum.Filt_150kHzLowOverloadOn1024DAC_RadPath:
                            RFPreselFilterSelectLatch.Set(11);
                            break;
                        case RFPresel_BandLockEnum.Filt_150kHzLowOverloadOn1024DAC_CondPath:
                            RFPreselFilterSelectLatch.Set(12);
                            break;
                        case RFPresel_BandLockEnum.Filt_3DotX8GHzBypassedPath_RadPath:
                            RFPreselFilterSelectLatch.Set(13);
                            break;
                        case RFPresel_BandLockEnum.Filt_3DotX8GHzBypassedPath_CondPath:
                            RFPreselFilterSelectLatch.Set(14);
                            break;
                        case RFPresel_BandLockEnum.Filt_Band0To3DotX8GHzBypassedPath_RadPath:
                            RFPreselFilterSelectLatch.Set(15);
                            break;
                        case RFPresel_BandLockEnum.Filt_Band0To3DotX8GHzBypassedPath_CondPath:
                            RFPreselFilterSelectLatch.Set(16);
                            break;
                        case RFPresel_BandLockEnum.Filt_EmiBypassedPath_SampleMode:
                            RFPreselFilterSelectLatch.Set(17);
                            break;
                        case RFPresel_BandLockEnum.Filt_NoBand:
                            RFPreselFilterSelectLatch.Set(0);
                            break;
                    }

                    //Band setttling time
                    SystemTimer.Tarry(0.0050);
                }

                //Get variable attenuator value corresponding to the band selected.
                binary = ((int)value).ToString();
                // The key is the band's integer value as a decimal string, the same form
                // RFPreselVarStepAttChanged uses for cal indices. A missing key leaves the
                // attenuator unchanged.
                object stepAtt = m_rfPreselVarStepAttenTbl[binary];
                if (stepAtt != null)
                {
                    // Goes through the property setter, so the value is validated and clamped
                    // there. A table value that is not a multiple of 0.5 throws ArgumentException
                    // out of BandSelect after the band itself has been written.
                    this.RFPreselVarStepAtt = (double)stepAtt;
                }
            }
        }

        #endregion

        #region Logical HW interface

        /// <summary>
        /// All four latches are bound here, so they must be assigned before Bind is called.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            RFPreselVarStepAttLatch.Bind(hwMgr);
            RFPreselFilterSelectLatch.Bind(hwMgr);
            RFPreselHopRamModeSelectLatch.Bind(hwMgr);
            RFPreselDiagModeSelectLatch.Bind(hwMgr);
            m_preampAllSwitch = hwMgr.GetHardware("PFBPreampAllSwitch") as BasicSwitch;

            // Only subscribes, so the table fills solely through ItemChanged events. If the file
            // is not a BasicCalFile, the table stays empty and BandSelect never changes the
            // attenuator.
            BasicCalFile file = AlignDataFactory.Instance.GetCalFile("RFPreselStepAttenuator") as BasicCalFile;
            if (null != file)
            {
                file.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RFPreselVarStepAttChanged);
            }
        }

        /// <summary>
        /// Turns the preamp, hop RAM and diagnostic mode off, and leaves the band and attenuator
        /// untouched.
        /// </summary>
        public override void Init()
        {
            bool sync = m_sync;
            // Forcing m_sync makes each setter write even when its cached value is already false.
            // The caller's m_sync is restored afterwards.
            m_sync = true;

            this.RFPreselFilterPreampState = false;
            this.RFPreselFilterHopRamMode = false;
            this.RFPreselDiagMode = false;

            m_sync = sync;
        }

        // For future use
        public virtual void PreviewFullSweep(SweepSegmentInfo[] segments)
        {

        }

        /// <summary>
        /// Does nothing; per-segment setup happens in SetupSweep.
        /// </summary>
        public virtual void InitializeFullSweep(SweepSegmentInfo[] segments)
        {

        }

        /// <summary>
        /// Selects the band of each active preselector entry in order. With several active entries,
        /// every band is written in turn and the last one stays. With none, the band is unchanged.
        /// </summary>
        public virtual void SetupSweep(SweepSegmentInfo segment)
        {
            for (int rp = 0; rp < segment.RFPreselectorSegments.Count; rp++)
            {
                RFPreselectorSegment rpParams = (RFPreselectorSegment)segment.RFPreselectorSegments[rp];

                if (rpParams.RFPreselectorActive)
                {
                    this.BandSelect = rpParams.Band;
                    
                }
            }   
        }

        /// <summary>
        /// Set up the preselector.
        /// </summary>
        /// <param name="startFrequency"></param>
        /// <param name="stopFrequency"></param>
        /// <param name="sweepTime"></param>
        /// <param name="nBuckets"></param>
        public override void SetupSweep(double startFrequency, double stopFrequency, double sweepTime,
                                        int nBuckets)
        {
            //There is nothing to setup for a fixed filter
        }

        /// <summary>
        /// Tune the preselector.
        /// </summary>
        /// <param name="centerFrequency"></param>
        public override void Tune(double centerFrequency)
        {
            //There is nothing to setup for a fixed filter
        }

        /// <summary>
        /// This method can be called by CalFileMonitor running in its own thread
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RFPreselVarStepAttChanged(object sender, CalFileChangedEventArgs e)
        {
            // e.Index is the band's numeric value and e.Value the attenuation BandSelect will
            // apply for it.
            int rf_path = e.Index;
            double value = e.Value;

            //Do not re-configure using the
            //invalid -99999 value.
            if( -99999 == e.Value )
            {
                // -99999 marks an invalid row, so the previous table entry, if any, is kept.
                return;
            }
            //SCPI compatablility
            string key = rf_path.ToString();
            // Stores or overwrites the attenuation for this index. It takes effect only at the
            // next BandSelect.
            m_rfPreselVarStepAttenTbl[key] = value;
        }

        #endregion
    }
}
