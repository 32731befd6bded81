#define DEBUG
using System;
using System.Linq;
using System.Collections;
using System.Diagnostics;
using System.Collections.Generic;
using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.Physics.Timing;

namespace HADS
{

    public class RFPreselector : LogicalMeasHW
    {
        #region public class and enumerations
        public enum FilterPathEnum
        {
            Through,
            Conducted,
            Radiated,
        }

        public enum RFPreselectorRouteSelectEnum
        {
            Preselected,
            Bypassed
        }

        #endregion

        #region protected members
        protected RFPreselectorRouteSelectEnum m_rfpreselectorRoute;
        protected Agilent.Physics.RFPresel_BandLockEnum m_rfpreselBandLock = Agilent.Physics.RFPresel_BandLockEnum.RFPRESEL_BAND_NONE;
        protected Agilent.Physics.RFPresel_CalPathEnum m_calSignalRoute = Agilent.Physics.RFPresel_CalPathEnum.RFPRESEL_CALPATH_INPUTPORT;
        protected RFPreselInputControl m_rfpreselInputControl;
        protected RadiatedFilterControl m_radiatedFilterControl;
        protected ConductedFilterControl m_conductedFilterControl;
        protected string m_RFPreselRevName;
        protected int m_RFPreselLONullingIndex;
        protected int m_RFPreselLastBandBreakIndex;

        //HSU Switches
        protected BasicSwitch m_rfpInputSwitch;
        protected BasicSwitch m_rfpCoaxialSwitch;
        protected BasicSwitch m_rfpCalSignalSwitch;
        protected BasicSwitch m_rfpThruPathSwitch;
        protected BasicSwitch m_rfpFilterSwitch;
        protected BasicSwitch m_rfp2ndInputSwitch;

        protected FilterPathEnum m_filterPath;
        protected RFPreselOverload m_RFPreselOverload;
        protected HardwareStatistics m_hardwareStatistics;
        protected HWCapabilitiesContainer m_HwCapabilities;
        protected RFPreselectorSegment[] m_RFPreselectorSegments;
        protected bool m_inputPort2;
        protected int m_BandLock;
        protected double m_tunedFreq;
        protected bool m_uiRFPreselEnabled;
        protected bool m_isFirstAcquisition; // this flag is used to force a program config to RFPreselector
        protected bool m_isTDSRunning;
        protected bool m_RFPreselUIState;
        protected bool m_previousUiRFPreselEnabled;
        private bool m_LONullingSupported;
        #endregion

        public RFPreselector()
        {
            PhysicsTrace.Trace(TraceEventType.Information, "Constructing FilterControl object");
            m_hardwareStatistics = null;
            m_RFPreselRevName = "RFPreselectorRev0";
            m_RFPreselLONullingIndex = -1;
            m_RFPreselLastBandBreakIndex = 18;
        }

        #region public property

        public RFPreselectorSegment[] RFPreselectorSegments
        {
            get { return m_RFPreselectorSegments; }
            set { m_RFPreselectorSegments = value; }
        }
        //The input switch to the preselector.
        //When preselected, the RF input SEAN channel is sent to the preselector input.
        //When bypassed, the RF input SEAN channel is sent to the Mixer input.
        //Filter Bank - HSU (1.518.0381) - HSU Control Register 0: Switch 2, 3 (J1-4 and J1-3)
        public virtual RFPreselectorRouteSelectEnum RFPreselectorRoute
        {
            get
            {
                return m_rfpreselectorRoute;
            }
            set
            {
                // A settings-prediction instance only records the route. It never touches
                // switches, and Bind leaves its switch references unset.
                if (Name.IndexOf("PredictSettings") >= 0)
                {
                    m_rfpreselectorRoute = value;
                    return;
                }

                // m_sync forces hardware writes even when the value is unchanged, so Init can push
                // every state to the switches.
                if (m_rfpreselectorRoute != value || m_sync)
                {
                    if (m_rfpCoaxialSwitch != null)
                    {
                        // The coaxial switch position is captured before the change, so the
                        // bypass-switch counter only counts real mechanical transitions.
                        int preSwitchPosition = (int)m_rfpCoaxialSwitch.SwitchPosition;
                        m_rfpreselectorRoute = value;
                        switch (value)
                        {
                            case RFPreselectorRouteSelectEnum.Preselected:
                                // With the cal path on the input port, the input switch is closed
                                // when preselected. Any other cal path keeps the input open so the
                                // cal signal is not mixed with the input.
                                m_rfpInputSwitch.SwitchPosition = (CalSignalRoute == RFPresel_CalPathEnum.RFPRESEL_CALPATH_INPUTPORT) ? BasicSwitch.PositionEnum.Closed : BasicSwitch.PositionEnum.Opened;
                                m_rfpCoaxialSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                                break;

                            case RFPreselectorRouteSelectEnum.Bypassed:
                                m_rfpInputSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                                m_rfpCoaxialSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                                break;
                        }

                        // This waits 30 ms for the switches to settle before clearing the overload
                        // status. Otherwise a transient overload from switching could be latched
                        // and reported.
                        SystemTimer.Tarry(0.03);
                        m_rfpreselInputControl.InterruptStatusClear();
                        m_rfpreselInputControl.ResetHardwareOverload();
                        m_rfpreselInputControl.QueryRFPreselOverloadStatus();
                        m_rfpreselInputControl.ReportRFPreselOverloadStatus();

                        int postSwitchPosition = (int)m_rfpCoaxialSwitch.SwitchPosition;

                        if (preSwitchPosition != postSwitchPosition)
                            m_hardwareStatistics.IncrementRFPreselBypassSwitch();
                    }
                }
            }                            
        }

        // Within “RFPRESEL_CALPATH_INPUTPORT”, there are several behaviors:
        //     1) If “calInputPortRoute” is “PreselEnabled”, the input path is closed.
        //     2) If “calInputPortRoute” is something else, the input path is opened.
        //        2a) If the input path is opened, all 3 overload status bits are cleared

        // When “RFPRESEL_CALPATH_YTF”, “RFPRESEL_CALPATH_NOISE” are selected the following behavior is required:
        //     1) The program  will close ipSwitch, then the Input port path, the Cal line path is selected in UI
        //     2) Pre-select band of 210 MHz through 300 MHz :-
        //           2a) Select Cal line path - clears already opened input path
        //     3) Pre-select band of 1.1 GHz through 1.356 GHz :-
        //           3a) Select Cal line path

        // when “RFPRESEL_CALPATH_INPUTPORT” is displaying in UI, the program will switch appropriate switches
        //     based on the drop down menu and the "preselectorEnable"
        //              1) When input port path is selected and  “preselectorEnable”  is “preselEnabled” in UI,  the program will close the input switch, then the Input port path, all the overload status bits are cleared
        //              2) When input port path is selected with  “preselectorEnable” other than “preselEnabled”  in UI, the program will  open the input switch, then the input path,
        //              3) When cal line path is selected and “preselectorEnable”  is “preselEnabled” in UI, the program will close the cal switch, then the cal line path
        public virtual Agilent.Physics.RFPresel_CalPathEnum CalSignalRoute
        {
            get
            {
                return m_calSignalRoute;
            }
            set
            {
                // Like the route setter, this writes only on change or when m_sync is set. It has
                // no prediction-name guard, so it needs the switches from Bind.
                if (m_calSignalRoute != value || m_sync)
                {
                    m_calSignalRoute = value;
                    switch (value)
                    {
                        case Agilent.Physics.RFPresel_CalPathEnum.RFPRESEL_CALPATH_NONE:
                            m_rfpInputSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                            m_rfpCalSignalSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                            break;
                        case Agilent.Physics.RFPresel_CalPathEnum.RFPRESEL_CALPATH_YTF:
                            m_rfpInputSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                            m_rfpCalSignalSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                            break;
                        case Agilent.Physics.RFPresel_CalPathEnum.RFPRESEL_CALPATH_INPUTPORT:
                            // This reads the current route, so the order of calls matters. Init
                            // sets the cal path before the route, and the route setter then
                            // re-evaluates the input switch.
                            if ((int)RFPreselectorRoute == (int)RFPreselectorRouteSelectEnum.Preselected)
                            {
                                m_rfpInputSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                            }
                            else
                            {
                                m_rfpInputSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                                // Opening the input port path clears and re-reports the overload
                                // status, so stale overloads from the preselected path are not
                                // left latched.
                                m_rfpreselInputControl.InterruptStatusClear();
                                m_rfpreselInputControl.ResetHardwareOverload();
                                m_rfpreselInputControl.QueryRFPreselOverloadStatus();
                                m_rfpreselInputControl.ReportRFPreselOverloadStatus();
                            }
                            break;
                    }
                    SystemTimer.Tarry(0.02);
                }
            }
        }
        public virtual FilterPathEnum FilterRoute
        {
            // Filter thru path is a simple switch between blank and a straight connection.  The switch
            // is controlled by means of the RFPreselFilterRoute enum.
            get
            {
                return m_filterPath;
            }
            set
            {
                if (m_filterPath != value || m_sync)
                {
                    m_filterPath = value;
                    // In Through mode the filter switch is left where it was. Only the thru switch
                    // decides the path.
                    if (m_filterPath == FilterPathEnum.Through)
                    {
                        m_rfpThruPathSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                    }
                    else if (m_filterPath == FilterPathEnum.Conducted)
                    {
                        m_rfpThruPathSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                        m_rfpFilterSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                    }
                    else if (m_filterPath == FilterPathEnum.Radiated)
                    {
                        m_rfpThruPathSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                        m_rfpFilterSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                    }

                    SystemTimer.Tarry(0.02);
                }
            }
        }
        public virtual Agilent.Physics.RFPresel_BandLockEnum RFPreselBandLock
        {
            get
            {
                return m_rfpreselBandLock;
            }
            set
            {
                // Use "PredictSettings" name check to properly prediction based on UI settings rather than underlying HW settings
                if (Name.IndexOf("PredictSettings") >= 0)
                {
                    m_rfpreselBandLock = value;
                    return;
                }
                if (m_rfpreselBandLock != value || m_sync)
                {
                    // Program cross switch for conducted or radiated
                    m_rfpreselBandLock = value;

                    // The band is classified by substring of its enum name. A new band value must
                    // contain "InputThru", "Conducted" or "Radiated" in its name, or no path is
                    // selected for it.
                    if (m_rfpreselBandLock.ToString().Contains("InputThru")) // See if Thru path
                        FilterRoute = FilterPathEnum.Through;
                    else if (m_rfpreselBandLock.ToString().Contains("Conducted")) // See if Conducted Filter path
                    {
                        FilterRoute = FilterPathEnum.Conducted;
                        // Band selection is passed to the matching filter control only after the
                        // route has been switched to that filter.
                        m_conductedFilterControl.BandSelect = m_rfpreselBandLock;
                    }
                    else if (m_rfpreselBandLock.ToString().Contains("Radiated")) // See if Radiated Filter path
                    {
                        FilterRoute = FilterPathEnum.Radiated;
                        m_radiatedFilterControl.BandSelect = m_rfpreselBandLock;
                    }
                }
            }
        }
        public virtual int BandLock
        {
            get
            {
                return m_BandLock;
            }
            set
            {
                m_BandLock = value;
            }
        }
        public virtual bool UiRFPreselEnabled
        {
            // Radiated/Conducted Band Filter test switch
            get
            {
                return m_uiRFPreselEnabled;
            }
            set
            {
                // The previous value is kept on every set, even when the new value is the same.
                m_previousUiRFPreselEnabled = m_uiRFPreselEnabled;
                m_uiRFPreselEnabled = value;
            }
        }
        public virtual bool RFPreselPreampState
        {
            get { return m_rfpreselInputControl.RFPreselPreampState; }
            set { m_rfpreselInputControl.RFPreselPreampState = value; }
        }
        public virtual bool RfSignalInput2Selected
        {
            // SA modes don't switch RF input ports like ESA/PSA nAnalyzer product line, thus Port 2 is PSA Port 3
            get
            {
                return m_inputPort2;
            }
            set
            {
                if (m_inputPort2 != value || m_sync)
                {
                    BasicSwitch.PositionEnum preSwitchPosition = m_rfp2ndInputSwitch.SwitchPosition;
                    m_inputPort2 = value;

                    // Port 2 opens the second-input switch and port 1 closes it. The counter only
                    // counts actual position changes.
                    if (value == true)
                        m_rfp2ndInputSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                    else
                        m_rfp2ndInputSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;

                    int postSwitchPosition = (int)m_rfp2ndInputSwitch.SwitchPosition;

                    if ((int)preSwitchPosition != postSwitchPosition)
                        m_hardwareStatistics.IncrementRFPresel2ndInputSwitch();
                }
            }
        }
        public virtual double RadiatedFilterTuningFrequency
        {
            get { return m_tunedFreq; }
            set
            {
                // Sweeping is disabled before the center register is written, so the filter holds
                // the fixed tuning frequency. The strobe reset then applies it.
                m_radiatedFilterControl.SweepEnable = false;
                m_radiatedFilterControl.CenterFreqRegister = ComputeFreqCount4Register(value);
                m_tunedFreq = value;
                m_radiatedFilterControl.ResetSweepStrobe();
            }
        }

        /// <summary>
        /// This flag is used to indicate that the first acquisition
        /// after creation of the RBWFilter object.  The purpose of this
        /// is to set the Param[5] bit in the RFPreselector command
        /// </summary>
        public virtual bool IsFirstAcquisition
        {
            get { return m_isFirstAcquisition; }
            set { m_isFirstAcquisition = value; }
        }

        public virtual bool RFPreselUIState
        {
            get { return m_RFPreselUIState; }
            set { m_RFPreselUIState = value; }
        }

        public virtual string RFPreselRevName
        {
            get { return m_RFPreselRevName; }
            set { m_RFPreselRevName = value; }
        }
        public virtual int RFPreselLONullingIndex
        {
            get { return m_RFPreselLONullingIndex; }
            set { m_RFPreselLONullingIndex = value; }
        }
        public virtual int RFPreselLastBandBreakIndex
        {
            get { return m_RFPreselLastBandBreakIndex; }
            set { m_RFPreselLastBandBreakIndex = value; }
        }
        public virtual string[] RFPreselFilterFreqRange()
        {
            int i = 0;
            string[] filter_bands = { "THR", "COND", "RAD" };
            string[] THR_band_one_range = { "20", "2E6", "30E6" };
            string[] COND_band_range = { "20", "150E3", "1E6", "2E6", "5E6", "8E6", "11E6", "14E6", "17E6", "20E6", "24E6", "28E6" };
            string[] RAD_band_range = { "30E6", "70E6", "150E6", "300E6", "600E6", "1E9", "2E9", "3.6E9" };
            // The size is 11 COND ranges plus 1 extra COND 20 Hz to 40 kHz entry, 7 RAD ranges, 2
            // THR ranges and 2 extra THR entries, for 23 in total. Adding ranges to the tables
            // requires this formula to stay consistent with the loop.
            string[] FilterFreqRanges = new string[(COND_band_range.Length - 1) + 1 + (RAD_band_range.Length - 1) + (THR_band_one_range.Length - 1) + 2];
            int z = 0;

            for (int x = 0; x < filter_bands.Length; x++)
            {
                string[] temp_band_range;
                if (filter_bands[x].Contains("COND"))
                {
                    temp_band_range = COND_band_range;
                }
                else if (filter_bands[x].Contains("THR"))
                {
                    temp_band_range = THR_band_one_range;
                }
                else
                {
                    temp_band_range = RAD_band_range;
                }
                // COND gets a leading index-0 entry from 20 Hz to 40 kHz, so its table ranges are
                // numbered from 1.
                if (filter_bands[x].Contains("COND"))
                {
                    // Each entry has the form "<band><index>,<low>,<high>", for example
                    // "COND1,20,150E3".
                    FilterFreqRanges[i] = string.Format("{0}{1},{2}", filter_bands[x], (z).ToString(), ("20"));
                    FilterFreqRanges[i] = string.Format("{0},{1}", FilterFreqRanges[i], ("40E3"));
                    i++;
                    z++;
                }
                for (int y = 0; y < temp_band_range.Length - 1; y++)
                {
                    FilterFreqRanges[i] = string.Format("{0}{1},{2}", filter_bands[x], (z + y).ToString(), temp_band_range[y]);
                    FilterFreqRanges[i] = string.Format("{0},{1}", FilterFreqRanges[i], temp_band_range[y + 1]);
                    i++;
                }
                if (filter_bands[x].Contains("THR"))
                {
                    // After the table ranges, THR adds THR2 for 30 MHz to 3.6 GHz and THR3 for the
                    // whole 20 Hz to 3.6 GHz range.
                    z = THR_band_one_range.Length - 1;
                    FilterFreqRanges[i] = string.Format("{0}{1},{2}", filter_bands[x], (z).ToString(), ("30E6"));
                    FilterFreqRanges[i] = string.Format("{0},{1}", FilterFreqRanges[i], ("3.6E9"));
                    i++;
                    FilterFreqRanges[i] = string.Format("{0}{1},{2}", filter_bands[x], (++z).ToString(), ("20"));
                    FilterFreqRanges[i] = string.Format("{0},{1}", FilterFreqRanges[i], ("3.6E9"));
                    z = 0;
                    i++;
                }
                z = 0;
            }
            return FilterFreqRanges;
        }
        public virtual bool IsTDSRunning
        {
            get
            {
                return m_isTDSRunning;
            }
            set
            {
                m_isTDSRunning = value;
            }
        }
        #endregion

        #region public member

        /// <summary>
        /// return an array contains different frequency settings
        /// </summary>
        static public Agilent.Physics.RFPresel_BandLockEnum[] FiltersBandRouteOptions
        {
            get { return (Agilent.Physics.RFPresel_BandLockEnum[])Enum.GetValues(typeof(Agilent.Physics.RFPresel_BandLockEnum)); }
        }

        public bool LONullingSupported
        {
            get { return m_LONullingSupported; }
        }

        public virtual void PreviewFullSweep(IList<SweepSegmentInfo> segments,
                                             double startBucketFreq,
                                             double span)
        {
            // Setup RFPreselCntrl AFE up for action
            // For later FPGA instances, this is required to be sure the correct Overload DAC is selected for current SegmentList
            // Moreover, the thermal compensation DAC decode must also get the "first look" at the current segment list too.
            if (RfSignalInput2Selected)  // RF In2
                m_RFPreselOverload.GenerateOverloadDacValue(RFPreselOverload.InputPortSelectEnum.RFInput2);
            else
                m_RFPreselOverload.GenerateOverloadDacValue(RFPreselOverload.InputPortSelectEnum.RFInput1);

            IEnumerator x = segments.GetEnumerator();

            bool rFPreSelPreamp = false;

            while (x.MoveNext())
            {
                SweepSegmentInfo segment = (SweepSegmentInfo)x.Current;

                // The preamp state is taken per sweep segment and applied to every preselector
                // segment built from its LO segments.
                rFPreSelPreamp = segment.RfPreselPreAmpState; 

                if (segment.RFPreselectorSegments != null)
                {
                    segment.RFPreselectorSegments.Clear();
                }
                else
                {
                    // Each sweep segment must arrive with a container. A missing one aborts the
                    // whole preview instead of silently skipping preselection.
                    throw new Exception("RFPreselector::PreviewFullSweep(); missing RFPreselectorSegments container");
                }

                IEnumerator y = segment.LOSegments.GetEnumerator();
                while (y.MoveNext())
                {
                    LODataAcqSegment losegment = (LODataAcqSegment)y.Current;
                    RFPreselectorSegment rfpSeg = new RFPreselectorSegment();
                    // Automatic band choice applies only without a band lock. It needs either
                    // BandLock 0 with an LO segment in RF band 0, or BandLock -1 with the segment
                    // routed to RF band 0. Otherwise the segment stays inactive unless a lock applies
                    // below.
                    if ((RFPreselBandLock == Agilent.Physics.RFPresel_BandLockEnum.RFPRESEL_BAND_NONE)
                        &&
                        ((BandLock == 0 && losegment.RFBand == 0) || (BandLock == -1 && segment.MixFreqBandRoute == MixFreqBandRouteSelectEnum.RFBand0)))
                    {
                        if (losegment.SegmentType == SegmentType.DataAcq)
                        {
                            rfpSeg.RFPreselectorActive = true;
                            rfpSeg.RFPreselPreampMode = rFPreSelPreamp;
                            if (IsTDSRunning)
                            {
                                rfpSeg.Band = MapLOBandtoFilterBandForTDS(losegment.DataAcqStart.Freq, losegment.DataAcqStop.Freq);
                            }
                            else
                            {
                                int segmentBandIndex = segment.BandBreakIndex;
                                // Align to CISPR band start frequency
                                if (segment.Index == 0 && span != 0)
                                {
                                    if (AlignToCisprBandStartFreq(startBucketFreq, segmentBandIndex))
                                    {
                                        segmentBandIndex = segmentBandIndex + 1;
                                    }
                                }
                                rfpSeg.Band = MapLOBandtoFilterBand(segmentBandIndex);
                            }
                            rfpSeg.StartFreq = losegment.DataAcqStart.Freq;
                            rfpSeg.StopFreq = losegment.DataAcqStop.Freq;
                            rfpSeg.SweepRate = losegment.SweepRate;
                            // In Radiated-RBW2, adjust for filter tuning center frequency transtion start time
                            rfpSeg.PreSweepTime = losegment.SweepDelay + Math.Abs(losegment.Start.Freq - losegment.DataAcqStart.Freq) / losegment.SweepRate;
                        }
                    }
                    // Override PDW auto band switching
                    if (RFPreselBandLock != RFPresel_BandLockEnum.RFPRESEL_BAND_NONE)
                    {
                        rfpSeg.RFPreselectorActive = true;
                        rfpSeg.RFPreselPreampMode = rFPreSelPreamp;
                        rfpSeg.Band = RFPreselBandLock;
                        rfpSeg.SweepRate = 0; // overwrite to default value
                        rfpSeg.PreSweepTime = 0; // overwrite to default value


                        // Locked tunable radiated bands sit at the fixed radiated tuning
                        // frequency. The 3 GHz and 3.6 GHz bands, and all conducted or thru bands,
                        // use the segment start frequency instead.
                        if (rfpSeg.Band.ToString().Contains("Radiated")
                             && rfpSeg.Band != RFPresel_BandLockEnum.RFPRESEL_BAND_RADIATED_3GHZ
                             && rfpSeg.Band != RFPresel_BandLockEnum.RFPRESEL_BAND_RADIATED_3_6GHZ)
                        {
                            rfpSeg.StartFreq = RadiatedFilterTuningFrequency;
                            rfpSeg.StopFreq = RadiatedFilterTuningFrequency;
                        }
                        else
                        {
                            rfpSeg.StartFreq = segment.StartFreq;
                            rfpSeg.StopFreq = segment.StartFreq;
                        }
                    }
                    
                    // One preselector segment is added per LO segment, active or not.
                    // InitializeFullSweep and SetupSweep rely on matching indices between the two
                    // lists.
                    segment.RFPreselectorSegments.Add(rfpSeg);
                }
            }
        }

        public virtual void InitializeFullSweep(IList<SweepSegmentInfo> segments)
        {
            // With the ramp DAC in use, no register values are computed, and
            // m_RFPreselectorSegments keeps its earlier content.
            if (m_radiatedFilterControl.UseRampDac)
                return;

            List<RFPreselectorSegment> rfpreselectorSegments = new List<RFPreselectorSegment>();
            for (int segmentsNum = 0; segmentsNum < segments.Count; segmentsNum++)
            {
                SweepSegmentInfo segment = segments[segmentsNum];
                for (int rfp_ptr = 0; rfp_ptr < segment.RFPreselectorSegments.Count; rfp_ptr++)
                {
                    RFPreselectorSegment rfpSeg = (RFPreselectorSegment)segment.RFPreselectorSegments[rfp_ptr];
                    LODataAcqSegment losegment = (LODataAcqSegment)segment.LOSegments[rfp_ptr];

                    if (rfpSeg.RFPreselectorActive)
                    {
                        for (int x = 0; rfp_ptr + x < segment.LOSegments.Count; x++)
                        {
                            // This looks forward from the current LO segment for the first
                            // data-acquisition segment, whose resolution bandwidth and frequencies
                            // set the overload DAC and tuning. If none is found, the last one
                            // indexed is used.
                            losegment = (LODataAcqSegment)segment.LOSegments[rfp_ptr + x];
                            if (losegment.SegmentType == SegmentType.DataAcq)
                                break;
                        }

                        // Any active segment marks the next acquisition as the first, which forces
                        // a full program of the preselector.
                        m_isFirstAcquisition = true;
                        // calculate the  Overload DAC value
                        rfpSeg.RFPreselOverloadDac = m_RFPreselOverload.CalculatedOverloadDacValueWithTempCoeff(rfpSeg.Band, rfpSeg.StartFreq, rfpSeg.StopFreq,
                                                                                                     (RFPreselOverload.InputPortSelectEnum)(RfSignalInput2Selected ? 1 : 0),
                                                                                                      losegment.ResBw, RFPreselBandLock);
                        // Don't program RFPreselector is not switching RF path
                        if (rfpSeg.Band.ToString().Contains("Radiated"))
                        {
                            if (RFPreselBandLock == RFPresel_BandLockEnum.RFPRESEL_BAND_NONE)
                            {
                                // Auto-band radiated segments track the LO sweep from the true
                                // start, including the settling part, instead of the data start.
                                // Locked segments keep the fixed frequencies set in the preview.
                                rfpSeg.StartFreq = losegment.Start.Freq;
                                rfpSeg.StopFreq = losegment.DataAcqStop.Freq;
                                rfpSeg.SweepRate = losegment.SweepRate;
                                rfpSeg.PreSweepTime = losegment.SweepDelay;
                                rfpSeg.IsStepModeEnable = losegment.RFPreselStepMode;
                            }
                            if (losegment.RFPreselStepMode)
                            {
                                double StepSize;
                                // Step size is the data span over NBuckets - 1 intervals. For
                                // example, 100 MHz to 200 MHz over 1001 buckets gives 100 kHz. A
                                // single bucket divides by zero and yields infinity or NaN.
                                StepSize = (losegment.DataAcqStop.Freq - losegment.DataAcqStart.Freq) / (segment.NBuckets - 1);
                                // In step mode the start is split into a 24-bit extended LSB part
                                // and a 16-bit MSB part, so it keeps the finer 2^40 resolution.
                                rfpSeg.ExtendedStartStepFreqRegister = ComputeStepFreqLSB4Register(rfpSeg.StartFreq);
                                rfpSeg.StartFreqRegister = ComputeStepFreqMSB4Register(rfpSeg.StartFreq);
                                rfpSeg.StepSizeLSBRegister = ComputeStepFreqLSB4Register(StepSize);
                                rfpSeg.StepSizeMSBRegister = ComputeStepFreqMSB4Register(StepSize);
                            }
                            else
                            {
                                rfpSeg.StartFreqRegister = ComputeFreqCount4Register(rfpSeg.StartFreq);
                            }
                            rfpSeg.StopFreqRegister = ComputeFreqCount4Register(rfpSeg.StopFreq);
                            rfpSeg.SweepRateRegister = ComputeSweepRate4Register(rfpSeg.SweepRate / 1e9); // Assumes FREQ is in Hz
                            rfpSeg.DelayAfterINT_SWPRegister = ComputeDelayAfterINTSWP4Register(rfpSeg.PreSweepTime); // Assumes DELAY is in Secs
                        }
                        rfpreselectorSegments.Add(rfpSeg);
                    }
                }
            }
            m_RFPreselectorSegments = rfpreselectorSegments.ToArray();
        }

        /// <summary>
        /// This method should be called during the UpdateSweepList method
        /// prior to each acquisition
        /// </summary>
        /// <param name="segment"></param>
        public virtual void SetupSweep(SweepSegmentInfo segment)
        {
            if (m_radiatedFilterControl.UseRampDac)
                return;

            for (int rfp_ptr = 0; rfp_ptr < segment.RFPreselectorSegments.Count; rfp_ptr++)
            {
                RFPreselectorSegment rfpSeg = (RFPreselectorSegment)segment.RFPreselectorSegments[rfp_ptr];

                RFPreselPreampState = rfpSeg.RFPreselPreampMode;

                if (m_radiatedFilterControl != null && rfpSeg.RFPreselectorActive && rfpSeg.Band.ToString().Contains("Radiated"))
                {
                    RFPreselectorRoute = RFPreselectorRouteSelectEnum.Preselected;
                    FilterRoute = FilterPathEnum.Radiated;

                    // The unused filter's overload threshold is set to 0xFF, so only the active
                    // filter's calculated threshold can trip an overload.
                    m_rfpreselInputControl.ConductedOverloadThreshold = 0xFF;
                    m_rfpreselInputControl.RadiatedOverloadThreshold = rfpSeg.RFPreselOverloadDac;
                    m_radiatedFilterControl.SetupSweep(segment);
                    // Overload is reset after setup so that switching transients from the route
                    // and filter changes are not reported.
                    m_rfpreselInputControl.ResetHardwareOverload(); // Recommended by FPGA Dev
                }
                else if (m_conductedFilterControl != null && rfpSeg.RFPreselectorActive && rfpSeg.Band.ToString().Contains("Conducted"))
                {
                    RFPreselectorRoute = RFPreselectorRouteSelectEnum.Preselected;
                    FilterRoute = FilterPathEnum.Conducted;

                    m_rfpreselInputControl.RadiatedOverloadThreshold = 0xFF;
                    m_rfpreselInputControl.ConductedOverloadThreshold = rfpSeg.RFPreselOverloadDac;
                    m_conductedFilterControl.SetupSweep(segment);
                    m_rfpreselInputControl.ResetHardwareOverload(); // Recommended by FPGA Dev
                }
                else
                {                    
                    // A segment that is active but has no matching filter control or band keeps
                    // its current route. Only inactive segments force bypass.
                    if (!rfpSeg.RFPreselectorActive)
                           RFPreselectorRoute = RFPreselectorRouteSelectEnum.Bypassed;
                }
            }
        }

        public virtual void SetupSweepBypass(SweepSegmentInfo segment)
        {
        }
        #endregion

        #region public method

        public override void Bind(HardwareManager hwMgr)
        {
            // The overload calculator is bound even for prediction instances, since
            // PreviewFullSweep uses it. The prediction instance returns before binding any
            // switches.
            m_RFPreselOverload = hwMgr.GetHardware("RFPreselOverload") as RFPreselOverload;

            if (Name.IndexOf("PredictSettings") >= 0)
                return;

            m_rfpInputSwitch = hwMgr.GetHardware("RFPreselInputSwitch") as BasicSwitch;
            m_rfpCoaxialSwitch = hwMgr.GetHardware("RFPreselCoaxialSwitch") as BasicSwitch;
            m_rfpFilterSwitch = hwMgr.GetHardware("RFPreselFilterPathSwitch") as BasicSwitch;
            m_rfpCalSignalSwitch = hwMgr.GetHardware("RFPreselCalSignalSwitch") as BasicSwitch;
            m_rfpThruPathSwitch = hwMgr.GetHardware("RFPreselThruPathSwitch") as BasicSwitch;
            m_rfp2ndInputSwitch = hwMgr.GetHardware("RFPreselFilter2ndInputSwitch") as BasicSwitch;
            m_rfpreselInputControl = hwMgr.GetHardware("InputControl") as RFPreselInputControl;
            m_radiatedFilterControl = hwMgr.GetHardware("RadiatedControl") as RadiatedFilterControl;
            m_conductedFilterControl = hwMgr.GetHardware("ConductedControl") as ConductedFilterControl;
            m_hardwareStatistics = hwMgr.GetHardware("HardwareStatistics") as HardwareStatistics;
            m_HwCapabilities = hwMgr.GetHardware("HWCapabilitiesContainer") as HWCapabilitiesContainer;
            // LO nulling is assumed whenever a SwitchedIFFilter is present. Without one,
            // MapLOBandtoFilterBand uses its fixed band-break mapping.
            m_LONullingSupported = (hwMgr.GetHardware("SwitchedIFFilter") is SwitchedIFFilter);
        }

        public override void Init()
        {
            if (Name.IndexOf("PredictSettings") >= 0)
                return;

            // m_sync is held true while the defaults are pushed, so every setter writes hardware
            // even if the cached value already matches. The cal path is set before the route
            // because the route reads it.
            m_sync = true;
            FilterRoute = FilterPathEnum.Through;
            CalSignalRoute = RFPresel_CalPathEnum.RFPRESEL_CALPATH_INPUTPORT;
            RFPreselectorRoute = RFPreselectorRouteSelectEnum.Bypassed;
            RFPreselBandLock = RFPresel_BandLockEnum.RFPRESEL_BAND_NONE;
            RfSignalInput2Selected = false;
            m_sync = false;
            m_RFPreselUIState = false;
            m_isFirstAcquisition = true;
            m_isTDSRunning = false;
            m_uiRFPreselEnabled = false;
            m_previousUiRFPreselEnabled = false;
            m_HwCapabilities.RFPreselectorHWPresent = true;
            m_HwCapabilities.RFPreselectorFilterFreqRange = RFPreselFilterFreqRange();
        }

        #endregion
        #region public methods

        /// <summary>
        /// DetectorPeakHardware Helper Method
        /// SQL data does NOT contain the RF Band LO Segment type, so the closest alternative is the CISPR bandBreakIndex
        /// </summary>
        public virtual RFPresel_BandLockEnum MapLOBandtoFilterBand(int bandBreakIndex)
        {
            //HSU.Refer to HSU emailed section regarding band switch sequencing/timing considerations
            RFPresel_BandLockEnum FilterRBand = RFPresel_BandLockEnum.RFPRESEL_BAND_NONE;

            // Mapping must change based on LO Nultting existance
            if (!LONullingSupported)
            {
                // This mapping resets the nulling index and last band-break index to their
                // no-nulling defaults on every call. When LO nulling is supported, every index
                // maps to NONE.
                m_RFPreselLONullingIndex = -1;
                m_RFPreselLastBandBreakIndex = 18;
                switch (bandBreakIndex)
                {
                    case 0:  // band break start freq 100Hz
                        FilterRBand = RFPresel_BandLockEnum.RFPRESEL_BAND_CONDUCTED_150KHZ;
                        break;
                    case 1:  // band break start freq 1kHz
                        FilterRBand = RFPresel_BandLockEnum.RFPRESEL_BAND_CONDUCTED_1MHZ;
                        break;
                    case 2:  // band break start freq 10kHz
                        FilterRBand = RFPresel_BandLockEnum.RFPRESEL_BAND_CONDUCTED_2MHZ;
                        break;
                    case 3:  // band break start freq 100kHz
                        FilterRBand = RFPresel_BandLockEnum.RFPRESEL_BAND_CONDUCTED_5MHZ;
                        break;
                    case 4:  // band break start freq 150kHz
                        FilterRBand = RFPresel_BandLockEnum.RFPRESEL_BAND_CONDUCTED_8MHZ;
                        break;
                    case 5:  // band break start freq 600kHz
                        FilterRBand = RFPresel_BandLockEnum.RFPRESEL_BAND_CONDUCTED_11MHZ;
                        break;
                    case 6:  // band break start freq 1 MHz
                        FilterRBand = RFPresel_BandLockEnum.RFPRESEL_BAND_CONDUCTED_14MHZ;
                        break;
                    case 7:  // band break start freq 2 MHz
                        FilterRBand = RFPresel_BandLockEnum.RFPRESEL_BAND_CONDUCTED_17MHZ;
                        break;
                    case 8:  // band break start freq 5 MHz
                        FilterRBand = RFPresel_BandLockEnum.RFPRESEL_BAND_CONDUCTED_20MHZ;
                        break;
                    case 9:  // band break start freq 10 MHz
                        FilterRBand = RFPresel_BandLockEnum.RFPRESEL_BAND_CONDUCTED_24MHZ;
                        break;
                    case 10: // band break start freq 20 MHz
                        FilterRBand = RFPresel_BandLockEnum.RFPRESEL_BAND_CONDUCTED_28MHZ;
                        break;
                    //No Conducted Filter within 20 and 30 MHz range
                    //No Radiated 12th Bias Input Selection  -- band break start freq 80 MHz radiated
                    case 11: // band break start freq 30 MHz
                        FilterRBand = RFPresel_BandLockEnum.RFPRESEL_BAND_RADIATED_70MHZ;
                        break;
                    case 12: // band break start freq 70 MHz
                        FilterRBand = RFPresel_BandLockEnum.RFPRESEL_BAND_RADIATED_150MHZ;
                        break;
                    case 13:// band break start freq 150 MHz
                        FilterRBand = RFPresel_BandLockEnum.RFPRESEL_BAND_RADIATED_300MHZ;
                        break;
                    case 14: // band break start freq 300 MHz
                        FilterRBand = RFPresel_BandLockEnum.RFPRESEL_BAND_RADIATED_600MHZ;
                        break;
                    case 15:// band break start freq 600 MHz
                        FilterRBand = RFPresel_BandLockEnum.RFPRESEL_BAND_RADIATED_1GHZ;
                        break;
                    //Radiated Decided selection
                    case 16: // band break start freq 1000 MHz
                        FilterRBand = RFPresel_BandLockEnum.RFPRESEL_BAND_RADIATED_2GHZ;
                        break;
                    case 17: // band break start freq 2000 MHz
                    // Indices 17 and 18 share the 3 GHz filter, and any index outside 0 to 18
                    // yields NONE.
                    case 18: // band break start freq 3600 MHz
                        FilterRBand = RFPresel_BandLockEnum.RFPRESEL_BAND_RADIATED_3GHZ;
                        break;
                    //Decision 3/11/14 : change from 2GHZ to 3GHZ because of undefined frequency behavior in 3-5.1 GHz continuous sweep with Preselector
                    //From a filter overload perspective, this won't make any difference. From a filter loading perspective,
                    //the 2 GHz filter will reasonably well behaved from 2-3.6 GHz. So there will be higher losses in the preselector.
                }
            }
            return FilterRBand;
        }

        public virtual RFPresel_BandLockEnum MapLOBandtoFilterBandForTDS(double StartFreq, double StopFreq)
        {
            RFPresel_BandLockEnum FilterRBand = RFPresel_BandLockEnum.RFPRESEL_BAND_NONE;
            // The band is chosen by segment center. For example, 25 MHz to 35 MHz has a 30 MHz
            // center, which is not above 30e6, so it gets the conducted 28 MHz band. Centers above
            // 3.6 GHz get no filter.
            double CenterFreq = StartFreq + (StopFreq - StartFreq) / 2;
            if (CenterFreq > 3.6e9)
            {
                FilterRBand = RFPresel_BandLockEnum.RFPRESEL_BAND_NONE;
            }
            else if (CenterFreq > 2.0e9)
            {
                FilterRBand = RFPresel_BandLockEnum.RFPRESEL_BAND_RADIATED_3GHZ;
            }
            else if (CenterFreq > 1.0625e9)
            {
                FilterRBand = RFPresel_BandLockEnum.RFPRESEL_BAND_RADIATED_2GHZ;
            }
            else if (CenterFreq > 0.605e9)
            {
                FilterRBand = RFPresel_BandLockEnum.RFPRESEL_BAND_RADIATED_1GHZ;
            }
            else if (CenterFreq > 0.295e9)
            {
                FilterRBand = RFPresel_BandLockEnum.RFPRESEL_BAND_RADIATED_600MHZ;
            }
            else if (CenterFreq > 0.15e9)
            {
                FilterRBand = RFPresel_BandLockEnum.RFPRESEL_BAND_RADIATED_300MHZ;
            }
            else if (CenterFreq > 70e6)
            {
                FilterRBand = RFPresel_BandLockEnum.RFPRESEL_BAND_RADIATED_150MHZ;
            }
            else if (CenterFreq > 30e6)  // HSU has 10% range for 27-33 MHz
            {
                FilterRBand = RFPresel_BandLockEnum.RFPRESEL_BAND_RADIATED_70MHZ;
            }
            else if (CenterFreq > 24e6) // HSU has 10% range for 21.6-26.4 MHz
            {
                FilterRBand = RFPresel_BandLockEnum.RFPRESEL_BAND_CONDUCTED_28MHZ;
            }
            else if (CenterFreq > 20e6)
            {
                FilterRBand = RFPresel_BandLockEnum.RFPRESEL_BAND_CONDUCTED_24MHZ;
            }
            else if (CenterFreq > 17e6)// HSU has 10% range for 15.3-18.7 MHz
            {
                FilterRBand = RFPresel_BandLockEnum.RFPRESEL_BAND_CONDUCTED_20MHZ;
            }
            else if (CenterFreq > 14e6) // HSU has 10% range for 12.6-15.4 MHz
            {
                FilterRBand = RFPresel_BandLockEnum.RFPRESEL_BAND_CONDUCTED_17MHZ;
            }
            else if (CenterFreq > 11e6)
            {
                FilterRBand = RFPresel_BandLockEnum.RFPRESEL_BAND_CONDUCTED_14MHZ;
            }
            else if (CenterFreq > 8e6)
            {
                FilterRBand = RFPresel_BandLockEnum.RFPRESEL_BAND_CONDUCTED_11MHZ;
            }
            else if (CenterFreq > 5e6)
            {
                FilterRBand = RFPresel_BandLockEnum.RFPRESEL_BAND_CONDUCTED_8MHZ;
            }
            else if (CenterFreq > 2e6)
            {
                FilterRBand = RFPresel_BandLockEnum.RFPRESEL_BAND_CONDUCTED_5MHZ;
            }
            else if (CenterFreq > 1e6)
            {
                FilterRBand = RFPresel_BandLockEnum.RFPRESEL_BAND_CONDUCTED_2MHZ;
            }
            else if (CenterFreq > 150e3)
            {
                FilterRBand = RFPresel_BandLockEnum.RFPRESEL_BAND_CONDUCTED_1MHZ;
            }
            else
            {
                FilterRBand = RFPresel_BandLockEnum.RFPRESEL_BAND_CONDUCTED_150KHZ;
            }
            return FilterRBand;
        }

        /// <summary>
        /// Provides Radiated Filter center frequency tracking for all Radiated bands except the 2GHz Filter
        /// </summary>
        /// <param name="freq"></param>
        public virtual void MapRBandRFPreselectorCenterFrequency(double freq)
        {
            // For now, allow centerFrequency values only between R-Band1 and R-Band5
            //HSU R-Band Filters - Bands 1/2/3/4/5
            // :++ Lower freq and upper freq can be equal as well ++:

            if ((RFPreselBandLock != Agilent.Physics.RFPresel_BandLockEnum.RFPRESEL_BAND_RADIATED_2GHZ) &&
                ((m_tunedFreq < 1e9)))  // tuning frequency for Cond/Radiated s/b >= 30 MHz.  Until, keep center such Cond filters at target freq such as 20 MHz.

                m_radiatedFilterControl.CenterFreqRegister = ComputeFreqCount4Register(freq);
        }

        public virtual void ConfigurePreselOverloadDACforTDS(double CenterFreq, double Rbw)
        {
            // For TDS the whole segment is a single frequency, so start and stop are both the
            // center. The threshold is always written to the radiated overload input.
            int DacValue = m_RFPreselOverload.CalculatedOverloadDacValueWithTempCoeff(RFPreselBandLock, CenterFreq, CenterFreq,
                                                                                      (RFPreselOverload.InputPortSelectEnum)(RfSignalInput2Selected ? 1 : 0),
                                                                                      Rbw, RFPreselBandLock);
            m_rfpreselInputControl.RadiatedOverloadThreshold = DacValue;
        }

        protected virtual uint ComputeFreqCount4Register(double freqInHz)
        {
            // Scales the frequency to a 16-bit count of a 4 GHz full scale: 1 GHz gives round(0.25
            // * 65536) = 16384, and 3.6 GHz gives 58982. Values at or above 4 GHz no longer fit in
            // 16 bits.
            return (uint)Math.Round((freqInHz / 4e9) * 0x10000); // From 17 - 16-bit HSU Frequency Command register equations
        }

        protected virtual uint ComputeSweepRate4Register(double sweepRateInMHzPerMilliSecs)
        {
            // The argument is the sweep rate after InitializeFullSweep has divided it by 1e9. The
            // register holds that value in units of 1.4211e-07.
            return (uint)Math.Round(sweepRateInMHzPerMilliSecs / 1.4211e-07); // From 17 - HSU Sweep DELAY and RATE equations
        }

        protected virtual uint ComputeDelayAfterINTSWP4Register(double delayInSecs)
        {
            // The delay is in seconds and counted in 100 ns units, so 0.5 ms becomes 5000.
            return (uint)Math.Round(delayInSecs / 1.0e-07); // From 17 - HSU Sweep DELAY and RATE equations
        }

        // Refer to ComputeFreqCount4Register for HSU k16R register equation information
        // Returned value will be rounded to the nearest integer
        protected virtual uint ComputeStepFreqLSB4Register(double freqInHz)
        {
            // Same 4 GHz full scale but with 2^40 counts. Only the low 24 bits are kept here;
            // ComputeStepFreqMSB4Register returns bits 24 to 39. Example: 1 MHz gives round(2^40 /
            // 4000) = 274877907, whose low 24 bits are 0x62A04D3 & 0xFFFFFF.
            return (uint)((ulong)Math.Round((freqInHz / 4.0e9) * (double)0x10000000000) & 0x00FFFFFF);
        }

        protected virtual uint ComputeStepFreqMSB4Register(double freqInHz)
        {
            UInt32 StepFreqMSB = 0;
            // The scaled count uses 2^40 per 4 GHz, so for inputs below 4 GHz it needs at most 40
            // bits. The mask keeps only bits 24 to 39.
            ulong StepSize38 = (UInt64)Math.Round((freqInHz / 4.0e9) * (double)0x10000000000);

            StepSize38 = (StepSize38 & 0xFFFF000000);
            // A zero result after masking already means an MSB of zero, so skipping the shift
            // changes nothing.
            if (StepSize38 != 0)
                StepFreqMSB = (UInt32)(StepSize38 >> 24);

            return StepFreqMSB;
        }
        
        // Segments cover an approximate 15% guardband overlap with surrounding Radiated and Conducted filters
        // to handle "tuning" frequency error.  Check the segment list with given startbucket freq to make align
        // segment start freqeunce to cispr band start frequency.
        public virtual bool AlignToCisprBandStartFreq(double uiStartFreq, int segmentBandIndex)
        {
            bool cisprAlreadyAligned = false;
            // This returns true when the UI start already lies at or above the upper edge of the
            // band chosen for this index, so the caller moves one band up. Example: a start of 1
            // GHz with index 15, which maps to radiated 1 GHz, gives true.
            if ((uiStartFreq >= 1E9) && (MapLOBandtoFilterBand(segmentBandIndex) == RFPresel_BandLockEnum.RFPRESEL_BAND_RADIATED_1GHZ))
            {
                cisprAlreadyAligned = true;
            }
            else if ((uiStartFreq >= 300E6) && (MapLOBandtoFilterBand(segmentBandIndex) == RFPresel_BandLockEnum.RFPRESEL_BAND_RADIATED_300MHZ))
            {
                cisprAlreadyAligned = true;
            }
            else if ((uiStartFreq >= 30E6) && (MapLOBandtoFilterBand(segmentBandIndex) == RFPresel_BandLockEnum.RFPRESEL_BAND_CONDUCTED_28MHZ))
            {
                cisprAlreadyAligned = true;
            }
            else if ((uiStartFreq >= 150e3) && (MapLOBandtoFilterBand(segmentBandIndex) == RFPresel_BandLockEnum.RFPRESEL_BAND_CONDUCTED_150KHZ))
            {
                cisprAlreadyAligned = true;
            }
            else
            {
                cisprAlreadyAligned = false;
            }
            return cisprAlreadyAligned;
        }

        protected virtual void ProgramRFPreselector(RFPreselectorSegment rfpreselectorSegment)
        {
        }

        #endregion
    }
}
