/*
 * Controls a second-revision RF preselector. It switches the signal between the filtered path and
 * the bypass, selects the cal and input ports, locks filter bands, and prepares filter and
 * overload settings for each sweep. Bind looks up the hardware objects by name. Init then raises
 * m_sync so the route, cal and input setters program hardware even when a value is unchanged. For
 * a sweep, PreviewFullSweep builds one preselector segment per LO segment, InitializeFullSweep
 * gathers the active ones with their overload DAC values into m_RFPreselectorSegments, and
 * SetupSweep or SetupSweepBypass applies one sweep segment. Outside m_sync, the setters skip
 * hardware when the value is unchanged, and several return early when Name contains
 * "PredictSettings".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using Agilent.Physics.Timing;
using Agilent.Physics.Logging;

using HADS;

namespace HADS
{
	using RFPreselCalPathState = Agilent.Physics.RFPresel_CalPathEnum;
	using RFPreselBand = Agilent.Physics.RFPresel_BandLockEnum;

	/// <summary>
	/// Overrides the RFPreselector base for this revision through separate output-switch,
	/// input-control, overload, LISN-control and filter-control objects obtained in Bind. Fields
	/// such as m_rfpInputSwitch, m_rfpThruPathSwitch, m_sync and m_rfpreselectorRoute are not
	/// declared here, so they are inherited from the base.
	/// </summary>
	public class RFPreselectorRev2 : RFPreselector
	{
		#region Private Fields


        /// <summary>
        /// Set in Bind, and null if the hardware manager has no "RFPreselFiltControl" of this type.
        /// SetupSweep tests it for null, but the route, band-lock, preamp and Init paths use it
        /// directly.
        /// </summary>
        protected RFPreselFilterControl m_rfPreselFilterControl;
        /// <summary>
        /// Output select switch. Every programmed route change opens it before the input and thru
        /// switches are touched.
        /// </summary>
        protected BasicSwitch m_rfpRfOutSelSwitch;

		/// <summary>
		/// Receives the overload thresholds and the preamp state. It also runs the interrupt-clear,
		/// reset, query and report sequence after route changes and after selecting the LISN cal
		/// path.
		/// </summary>
		private RFPreselInputControlRev2 m_rfpreselInputControlRev2;
        /// <summary>
        /// Produces overload DAC values: one for the selected input port in PreviewFullSweep, and
        /// one per active segment in InitializeFullSweep.
        /// </summary>
        private RFPreselOverloadRev2 m_RFPreselOverloadRev2;
        /// <summary>
        /// Written only by RfSignalInput2Selected, which drives its Rf210dbBypassed and Rf2InputLED
        /// together with the 2nd input switch.
        /// </summary>
        private RFPreselLISNControl m_rfpreselELBControlRev2;

        /// <summary>
        /// True when Bind finds a SwitchedIFFilter. MapLOBandtoFilterBand uses this flag to choose
        /// between its two band-break tables.
        /// </summary>
        private bool m_LONullingSupported;
		#endregion
		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="RFPreselectorRev2"/> class.
		/// </summary>

		public RFPreselectorRev2()
        {
            PhysicsTrace.Trace(TraceEventType.Information, "Constructing RF Preselector Filter General Control object");
			m_hardwareStatistics = null;
			m_RFPreselRevName                = "RFPreselectorRev2";
			// These starting values match the LO-nulling table. MapLOBandtoFilterBand rewrites
			// both fields on every call, according to m_LONullingSupported.
			m_RFPreselLONullingIndex         = 5;
			m_RFPreselLastBandBreakIndex     = 18;
		}

		#endregion

		#region Public Properties
		/// <summary>
		/// Gets or sets RF Preselector Filter Route.
		/// </summary>
		/// <value>RFPreselRouteEnum</value>
		public override RFPreselectorRouteSelectEnum RFPreselectorRoute
		{
			get
			{
				return m_rfpreselectorRoute;
			}
			set
			{
				bool bypassEnableToggled = false;
				// Settings-prediction instances only record the route; they never move switches or
				// run the overload sequence.
				if (Name.IndexOf("PredictSettings") >= 0)
				{
					m_rfpreselectorRoute = value;
					return;
				}

				// While already bypassed, a change of the UI preselector enable re-runs the bypass
				// branch even though the route is unchanged, because that branch acts differently
				// on m_uiRFPreselEnabled.
				if (m_rfpreselectorRoute == RFPreselectorRouteSelectEnum.Bypassed
						&& m_previousUiRFPreselEnabled != m_uiRFPreselEnabled)
				{
					bypassEnableToggled = true;
				}

				// Hardware is programmed when the route differs, when m_sync forces it, or on the
				// enable toggle above; otherwise the setter does nothing at all, not even the
				// overload sequence.
				if ((m_rfpreselectorRoute != value || m_sync) | bypassEnableToggled  )
				{
					m_rfpreselectorRoute = value;

					// Verify if it was necessary to modify any switch
					// that affects filter tuning persistence before program
					// the filter tuning.
					bool switchChanged = false;

                    // The output switch counts as a change only if it was not already open, so
                    // re-programming an unchanged layout adds no settling delay.
                    if ((m_rfpRfOutSelSwitch != null) &&
                       (m_rfpRfOutSelSwitch.SwitchPosition !=
                        BasicSwitch.PositionEnum.Opened))
                    {
                        m_rfpRfOutSelSwitch.SwitchPosition =
                            BasicSwitch.PositionEnum.Opened;
                        switchChanged = true;
                    }
                    
                    switch (m_rfpreselectorRoute)
                    {
						case RFPreselectorRouteSelectEnum.Preselected:
                            if (m_rfpInputSwitch != null)
                            {
                                // The input switch is closed for the LISN cal path and opened for
                                // any other. These are the same positions CalSignalRoute writes
                                // for those paths, so the two setters agree.
                                BasicSwitch.PositionEnum newModeValue =
                                    (CalSignalRoute ==
                                     RFPreselCalPathState.RFPresel_CA_LISN_OUT_Path) ?
                                    BasicSwitch.PositionEnum.Closed :
                                    BasicSwitch.PositionEnum.Opened;

                                if (m_rfpInputSwitch.SwitchPosition !=
                                    newModeValue)
                                {
                                    m_rfpInputSwitch.SwitchPosition =
                                        newModeValue;
                                    switchChanged = true;
                                }
                            }
							// The preselected path always ends with the thru switch open, whatever
							// the cal route.
							if ((m_rfpThruPathSwitch != null) &&
                                (m_rfpThruPathSwitch.SwitchPosition !=
                                 BasicSwitch.PositionEnum.Opened))
							{
								m_rfpThruPathSwitch.SwitchPosition =
                                    BasicSwitch.PositionEnum.Opened;
								switchChanged = true;
							}

							break;
						case RFPreselectorRouteSelectEnum.Bypassed:

                            // Bypass always closes the input switch, independent of the cal route.
                            if ((m_rfpInputSwitch != null) &&
                                (m_rfpInputSwitch.SwitchPosition !=
                                 BasicSwitch.PositionEnum.Closed ))
							{
								m_rfpInputSwitch.SwitchPosition =
                                    BasicSwitch.PositionEnum.Closed;
								switchChanged = true;
							}

							if ((m_rfpThruPathSwitch != null))
							{

								// With the UI preselector disabled, the thru switch is closed.
								// With it enabled, the thru switch is left alone and the filter is
								// set to the high band instead. If the switch is already closed
								// and the UI is disabled, neither happens.
								if ((m_rfpThruPathSwitch.SwitchPosition != 
									 BasicSwitch.PositionEnum.Closed) &&
										!m_uiRFPreselEnabled)
								{
									m_rfpThruPathSwitch.SwitchPosition =
                                        BasicSwitch.PositionEnum.Closed;
									switchChanged = true;
								}
								else if (m_uiRFPreselEnabled)
								{
									m_rfPreselFilterControl.BandSelect =
                                        RFPreselBand.RFPresel_FR3_20000000_3600000000_HighBand;
								}
							}

							break;
					}

                    // The 20 ms wait runs only when some switch actually moved.
                    if (switchChanged)
                    {
                        SystemTimer.Tarry(0.020);
                    }
					// After every programmed route change, the input control clears its interrupt
					// status, resets the overload, then queries and reports it, in that order, so
					// the reported status is read after the reset.
					m_rfpreselInputControlRev2.InterruptStatusClear();
					m_rfpreselInputControlRev2.ResetHardwareOverload();
					m_rfpreselInputControlRev2.QueryRFPreselOverloadStatus();
					m_rfpreselInputControlRev2.ReportRFPreselOverloadStatus();
				}
			}
		}

        /// <summary>
        /// Gets or sets the cal singal path.
        /// </summary>
        /// <value>Cal Signal path state(Radiated, Conducted, or External Output).</value>
        public override RFPreselCalPathState CalSignalRoute
        {
			// Returns the stored path even on instances where no switch was moved.
			get { return m_calSignalRoute; }
			set
			{
				// Only an unchanged value with m_sync clear is skipped. A value outside the three
				// cases below is stored and still waits the 20 ms.
				if (m_calSignalRoute != value || m_sync)
				{
					m_calSignalRoute = value;
					switch (value)
					{
						case RFPreselCalPathState.RFPresel_CA_EXTERNAL_OUT_Path:
							// External output opens both the input and the cal signal switch. This
							// setter uses the switches without null checks, unlike the route
							// setter.
							m_rfpInputSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
							m_rfpCalSignalSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
							break;
						// Radiated output routes the cal signal by closing its switch while
						// keeping the input switch open.
						case RFPreselCalPathState.RFPresel_CA_RADIATED_OUT_Path:
							m_rfpInputSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
							m_rfpCalSignalSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
							break;
						// The LISN path closes the input switch but leaves the cal signal switch
						// where it was. It then runs the same overload sequence as a route change.
						case RFPreselCalPathState.RFPresel_CA_LISN_OUT_Path:
							m_rfpInputSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
							m_rfpreselInputControlRev2.InterruptStatusClear();
							m_rfpreselInputControlRev2.ResetHardwareOverload();
							m_rfpreselInputControlRev2.QueryRFPreselOverloadStatus();
							m_rfpreselInputControlRev2.ReportRFPreselOverloadStatus();
							break;
					}
					// allow switch relays to settle before any measurements. 
					SystemTimer.Tarry(0.02); // 20ms
				}
			}
		}

		/// <summary>
		/// Gets or sets RFPreselBandLock
		/// </summary>
		/// <value>RFPreselBandLockEnum</value>
		public override RFPreselBand RFPreselBandLock
		{
			get { return m_rfpreselBandLock; }
			set
			{
				// Settings-prediction instances only store the lock, as in the route setter.
				if (Name.IndexOf("PredictSettings") >= 0)
				{
					m_rfpreselBandLock = value;
					return;
				}

				if (m_rfpreselBandLock != value || m_sync)
				{
					m_rfpreselBandLock = value;
					// The kind of band comes from the enum member's name text. "InputThru" is
					// tested first, then "Conducted", then "Radiated", and the first match wins. A
					// member matching none, such as RFPresel_AutoBandLock or the FR3 high band, is
					// only stored.
					if (m_rfpreselBandLock.ToString().Contains("InputThru"))
					{
						// The through path also sets the variable step attenuator to 0 and leaves
						// BandSelect unchanged.
						FilterRoute = RFPreselector.FilterPathEnum.Through;
						m_rfPreselFilterControl.RFPreselVarStepAtt = 0;

                    }
                    else
                        if (m_rfpreselBandLock.ToString().Contains("Conducted"))
                    {
                        FilterRoute = RFPreselector.FilterPathEnum.Conducted;
                        // Both the conducted and the radiated case switch FilterRoute first, then
                        // pass the locked member itself to the filter control's BandSelect.
                        m_rfPreselFilterControl.BandSelect = m_rfpreselBandLock;
                    }
                    else
                    if (m_rfpreselBandLock.ToString().Contains("Radiated"))
                    {
                        FilterRoute = RFPreselector.FilterPathEnum.Radiated;
                        m_rfPreselFilterControl.BandSelect = m_rfpreselBandLock;

                    }
                }
            }
        }
        /// <summary>
        /// Gets or sets RFPreselectorPreampState. Ses/ Resets the RF Preselector Preamp State.
        /// </summary>
        /// <value>The RFPreselPreampState.</value>
        public override bool RFPreselPreampState
        {
            // Reads back from the filter control only, while the setter writes the same value to
            // both the input control and the filter control.
            get {return m_rfPreselFilterControl.RFPreselFilterPreampState;}
            set 
            {
                // The input control is written before the filter control on every set, with no
                // check for an unchanged value.
                m_rfpreselInputControlRev2.RFPreselPreampState = value;
                m_rfPreselFilterControl.RFPreselFilterPreampState = value;
            }
        }
        /// <summary>
        /// Gets or sets RF Signal Input2.
        /// </summary>
        /// <value>RFSignalInput2.</value>
        
        public override bool RfSignalInput2Selected
        {
			get { return m_inputPort2; }
			set
			{
				if (m_inputPort2 != value || m_sync)
				{
                    // The switch position is captured before it moves. This lets the statistics
                    // counter below count only real changes, not an m_sync rewrite of the same
                    // position.
                    BasicSwitch.PositionEnum priorState = m_rfp2ndInputSwitch.SwitchPosition;  
					m_inputPort2 = value;

                    // Selecting input 2 opens the 2nd input switch, clears Rf210dbBypassed and
                    // lights Rf2InputLED; deselecting does the reverse. Example: if Init sets
                    // false while the switch is already Closed, the prior and new positions match
                    // and nothing is counted.
                    if (value == true)
                    {
                        m_rfp2ndInputSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                        m_rfpreselELBControlRev2.Rf210dbBypassed = false;
                        m_rfpreselELBControlRev2.Rf2InputLED = true;

                    }
                    else
                    {
                        m_rfp2ndInputSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                        m_rfpreselELBControlRev2.Rf210dbBypassed = true;
                        m_rfpreselELBControlRev2.Rf2InputLED = false;
                        
                    }
                    int res = (int)m_rfp2ndInputSwitch.SwitchPosition;
                    if ((int)priorState != res)
                        m_hardwareStatistics.IncrementRFPresel2ndInputSwitch(); 
                }
            }
        }

        /// <summary>
        /// Gets or sets radiated filter turing frequency.
        /// </summary>
        /// <value>RFPreselector radiated filter tuning frequency.</value>
        public override double RadiatedFilterTuningFrequency
        {
            // Only stored; nothing in this class writes it to hardware.
            get { return m_tunedFreq; }
            set
            {
                m_tunedFreq = value;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Implements the preview of full sweep preselector
        /// changes needed at the stop/start boundary of a sweep segment
        /// </summary>
        /// <param name="segments">Segments of the sweep</param>
        /// <param name="startBucketCenterFreq">Bucket center freq</param>
        /// <param name="span">Sweep span</param>
        public override void PreviewFullSweep(IList<SweepSegmentInfo> segments, double startBucketCenterFreq, double span)
        {
            //Update the OverloadDac value for a selected input port - the setting remains
            //static for the single sweep.
            if (RfSignalInput2Selected == true)
                m_RFPreselOverloadRev2.GenerateOverloadDacValue(RFPreselOverload.InputPortSelectEnum.RFInput2);
            else
                m_RFPreselOverloadRev2.GenerateOverloadDacValue(RFPreselOverload.InputPortSelectEnum.RFInput1);


            // Elements are cast from a non-generic enumerator, so an element of another type
            // throws InvalidCastException.
            IEnumerator iter = segments.GetEnumerator();

            // Holds the current sweep segment's preamp state, which each of its preselector
            // segments copies.
            bool rfPreselPreampState = false;

            // iterate through preselector segments and use the LO Segments to set the RF Preselector state

		    while (iter.MoveNext())
		    {
                SweepSegmentInfo sweepSegInfo = (SweepSegmentInfo)iter.Current;
                rfPreselPreampState = sweepSegInfo.RfPreselPreAmpState;
       
                // create rf preselector sweep segments
                // and use first acq segment as reference
                if (sweepSegInfo.RFPreselectorSegments != null)
                {
                    // defensive code for sweeps that are being re-run
                    sweepSegInfo.RFPreselectorSegments.Clear();
                }
                else
                {
                    // This method never creates the container; a sweep segment without one stops
                    // the whole preview.
                    throw new Exception("RFPreselectorRev2::PreviewFullSweep(); missing RFPreselectorSegments container");
                }

                // Exactly one preselector segment is added per LO segment, active or not.
                // RFPreselectorSegments[j] therefore pairs with LOSegments[j], and
                // InitializeFullSweep indexes on that pairing.
                IEnumerator loSegIter = sweepSegInfo.LOSegments.GetEnumerator();

                while (loSegIter.MoveNext())
                {
	                LODataAcqSegment loSeg = (LODataAcqSegment)loSegIter.Current;

                    // build rf preselector sweep segment
                    RFPreselectorSegment rfpreselSeg = new RFPreselectorSegment();

                    // Under auto band lock, the filter is used only when BandLock is 0 and the LO
                    // segment's RFBand is LOBand1, or when BandLock is -1 and the mix route is
                    // RFBand0. Any other BandLock value falls to the else branch, which under auto
                    // lock changes nothing.
                    if ((RFPreselBandLock == RFPreselBand.RFPresel_AutoBandLock) &&
                        ((BandLock == 0 && (LOBand)loSeg.RFBand == LOBand.LOBand1) ||
                        (BandLock == -1 && sweepSegInfo.MixFreqBandRoute == MixFreqBandRouteSelectEnum.RFBand0)))
                    {
                        // Only data-acquisition LO segments become active here; other kinds are
                        // added as constructed.
                        if (loSeg.SegmentType == SegmentType.DataAcq)
                        {
                            rfpreselSeg.RFPreselectorActive = true;
                            rfpreselSeg.RFPreselPreampMode = rfPreselPreampState;
                            // While TDS is running, the band comes from the midpoint of the
                            // data-acquisition range; otherwise it comes from the sweep segment's
                            // band-break index. Either mapper can return RFPresel_AutoBandLock for
                            // inputs outside its table.
                            rfpreselSeg.Band = IsTDSRunning ? MapLOBandtoFilterBandForTDS(loSeg.DataAcqStart.Freq, loSeg.DataAcqStop.Freq) : MapLOBandtoFilterBand(sweepSegInfo.BandBreakIndex);
                            rfpreselSeg.StartFreq = loSeg.DataAcqStart.Freq;
                            rfpreselSeg.StopFreq = loSeg.DataAcqStop.Freq;
                            // PreSweepTime adds the LO sweep delay to the time the LO takes to
                            // move from its start to the data-acquisition start at SweepRate.
                            // Example: delay 0.001, start 100e6, data start 110e6, rate 1e9 gives
                            // 0.001 + 10e6/1e9 = 0.011. A SweepRate of 0 gives infinity, or NaN
                            // when both starts are equal.
                            rfpreselSeg.SweepRate = loSeg.SweepRate;
                            //add circuit delay and phase lock delay
                            rfpreselSeg.PreSweepTime = loSeg.SweepDelay + 
                                                       Math.Abs(loSeg.Start.Freq - loSeg.DataAcqStart.Freq) / loSeg.SweepRate;
                        }
                    }
                    else
                    {
                        // A manually locked band makes every LO segment active as a fixed filter:
                        // the locked member, sweep rate and pre-sweep time 0, and start and stop
                        // both at the sweep segment's start frequency.
                        if (RFPreselBandLock != RFPreselBand.RFPresel_AutoBandLock)
                        {
                            rfpreselSeg.RFPreselectorActive = true;
                            rfpreselSeg.RFPreselPreampMode = rfPreselPreampState;
                            rfpreselSeg.Band = RFPreselBandLock;
                            rfpreselSeg.SweepRate = 0;
                            rfpreselSeg.PreSweepTime = 0;
                            rfpreselSeg.StartFreq = sweepSegInfo.StartFreq;
                            rfpreselSeg.StopFreq = sweepSegInfo.StartFreq;
                        }
                    }

                    // add segment to sweep segment container
                    sweepSegInfo.RFPreselectorSegments.Add(rfpreselSeg);
                }   // end of while (loSegIter.MoveNext())
            }
        }

        /// <summary>
        /// After PreviewFullSweep is called, this prepares a bunch of trace info segments
        /// for efficient access to preselector filter commands by the OpenCloseLoop portion of ChangeSweepStopStart.
        /// Call after PreviewFullScreen is called.
        /// </summary>
        /// <param name="segments">segments of sweep</param>
        public override void InitializeFullSweep(IList<SweepSegmentInfo> segments)
        {
            // Collects only the active preselector segments of all sweep segments, in sweep order.
            // Empty input yields an empty array.
            List<RFPreselectorSegment> rfPreselectorSegments = new List<RFPreselectorSegment>();

            for (int i = 0; i < segments.Count; i++)
            {
                SweepSegmentInfo segment = segments[i];

                for (int j = 0; j < segment.RFPreselectorSegments.Count; ++j)
                {
                    RFPreselectorSegment rfpsegment = (RFPreselectorSegment)segment.RFPreselectorSegments[j];
                    // Relies on the pairing from PreviewFullSweep; indexing throws if a sweep
                    // segment has fewer LO segments than preselector segments.
                    LODataAcqSegment loSeg = (LODataAcqSegment)segment.LOSegments[j];

                    if (rfpsegment.RFPreselectorActive)
                    {
                        // Searches forward from j for the first data-acquisition LO segment, whose
                        // ResBw feeds the DAC calculation. If none exists, loSeg ends at the last
                        // LO segment examined.
                        int k = 0;
                        for (k = 0; j + k < segment.LOSegments.Count; ++k)
                        {
                            loSeg = (LODataAcqSegment)segment.LOSegments[j + k];
                            if (loSeg.SegmentType == SegmentType.DataAcq) break;
                        }

                        m_isFirstAcquisition = true;
                        // The DAC comes from the segment's band and frequency range, the selected
                        // input port, that ResBw and the band lock. m_isFirstAcquisition is raised
                        // once per active segment.
                        rfpsegment.RFPreselOverloadDac = m_RFPreselOverloadRev2.CalculatedOverloadDacValueWithTempCoeff(rfpsegment.Band, rfpsegment.StartFreq, rfpsegment.StopFreq, RfSignalInput2Selected ? RFPreselOverload.InputPortSelectEnum.RFInput2 : RFPreselOverload.InputPortSelectEnum.RFInput1, loSeg.ResBw, RFPreselBandLock);
                        rfPreselectorSegments.Add(rfpsegment);
                    }
                }
            }
            // Replaces any earlier array entirely rather than appending to it.
            m_RFPreselectorSegments = rfPreselectorSegments.ToArray();
        }
    
        /// <summary>
        /// Implements setup the FFilter
        ///  due a user change
        /// </summary>
        /// <param name="segment"></param>
        public override void SetupSweep(SweepSegmentInfo segment)
        {
            // Segments are applied in turn. When a sweep segment holds several, the route,
            // thresholds and preamp left in hardware are those of the last one.
            for (int i=0; i<segment.RFPreselectorSegments.Count; i++)
            {
            	RFPreselectorSegment rfpreselSeg = (RFPreselectorSegment)segment.RFPreselectorSegments[i];

                // Written for every segment, active or not, through the property that sets both
                // control objects.
                RFPreselPreampState = rfpreselSeg.RFPreselPreampMode;

                if ((m_rfPreselFilterControl != null) && (rfpreselSeg.RFPreselectorActive))
                {
                    // Radiated and conducted bands differ only in the filter route and in which
                    // threshold gets the segment's DAC; the other path's threshold is set to 1023.
                    // An active band whose name contains neither word, such as the high band,
                    // changes neither route nor thresholds.
                    if (rfpreselSeg.Band.ToString().Contains("Radiated"))
                    {
                        // Setting the route first runs the route setter's overload sequence when
                        // the route changes, before the thresholds are written.
                        RFPreselectorRoute = RFPreselectorRouteSelectEnum.Preselected;
                        FilterRoute = RFPreselector.FilterPathEnum.Radiated;

                        m_rfpreselInputControlRev2.ConductedOverloadThreshold = 1023;
                        m_rfpreselInputControlRev2.RadiatedOverloadThreshold = rfpreselSeg.RFPreselOverloadDac;

                        // The filter control receives the whole sweep segment, once per active
                        // radiated or conducted preselector segment.
                        m_rfPreselFilterControl.SetupSweep(segment);

                        // The overload is reset again after the new thresholds and filter setup
                        // are in place.
                        m_rfpreselInputControlRev2.ResetHardwareOverload();

                    }
                    else
                        if (rfpreselSeg.Band.ToString().Contains("Conducted"))
                        {
                            RFPreselectorRoute = RFPreselectorRouteSelectEnum.Preselected;
                            FilterRoute = RFPreselector.FilterPathEnum.Conducted;

                            m_rfpreselInputControlRev2.RadiatedOverloadThreshold = 1023;
                            m_rfpreselInputControlRev2.ConductedOverloadThreshold = rfpreselSeg.RFPreselOverloadDac;

                            m_rfPreselFilterControl.SetupSweep(segment);

                            m_rfpreselInputControlRev2.ResetHardwareOverload();

                        }
                }

                // Any inactive segment forces the bypass route, even after an earlier active
                // segment in the same loop.
                if (!rfpreselSeg.RFPreselectorActive)
                    RFPreselectorRoute = RFPreselectorRouteSelectEnum.Bypassed; 
            }

        }

        public override void SetupSweepBypass(SweepSegmentInfo segment)
        {
            // The preamp is switched off only for the RFBand0 mix route; other routes keep the
            // current preamp state while bypassed.
            if (segment.MixFreqBandRoute == MixFreqBandRouteSelectEnum.RFBand0)
                RFPreselPreampState = false;
        	RFPreselectorRoute = RFPreselectorRouteSelectEnum.Bypassed;
        }

        /// <summary>
        /// Bind to the hwMgr to get pointers to required hardware
        /// </summary>
        /// <param name="hwMgr"></param>
        public override void Bind(HardwareManager hwMgr)
        {
            // The base binding runs first. Each lookup below uses as, so a missing name or another
            // type leaves the field null instead of failing here.
            base.Bind(hwMgr);
            //bind preselector interface
            m_rfpRfOutSelSwitch = hwMgr.GetHardware("RFPreselOutputSwitch") as BasicSwitch;
            m_rfpreselInputControlRev2 = hwMgr.GetHardware("InputControl") as RFPreselInputControlRev2;
            m_rfpreselELBControlRev2 = hwMgr.GetHardware("RFPreselLISNControl") as RFPreselLISNControl;
            m_RFPreselOverloadRev2 = hwMgr.GetHardware("RFPreselOverload") as RFPreselOverloadRev2;
            m_rfPreselFilterControl = hwMgr.GetHardware("RFPreselFiltControl") as RFPreselFilterControl;
            // LO nulling support is taken solely from the presence of a SwitchedIFFilter.
            m_LONullingSupported = (hwMgr.GetHardware("SwitchedIFFilter") as SwitchedIFFilter) != null;
        }

        /// <summary>
        /// Resets the sweep states of the preselector.
        /// </summary>
        public override void Init()
        {
			// Settings-prediction instances keep their state and program nothing.
			if (Name.IndexOf("PredictSettings") >= 0)
		    	return;

            //This function is required because otherwise the switch states in the preselector are not synchronized with the subsystem
            m_sync = true; //make sure that a value assignment to FilterRoute, CalSignalRoute, etc. is programmed to hardware
            // With m_sync raised, each assignment below is programmed even if unchanged. The route
            // is set to Bypassed while m_uiRFPreselEnabled still holds its earlier value, so it
            // may select the high band rather than close the thru switch; the UI flags are cleared
            // only afterwards.
            FilterRoute = RFPreselector.FilterPathEnum.Through;
            CalSignalRoute = RFPreselCalPathState.RFPresel_CA_LISN_OUT_Path;
            RFPreselectorRoute = RFPreselectorRouteSelectEnum.Bypassed;
            // Auto band lock matches none of the name tests in the setter, so this only stores it.
            RFPreselBandLock = RFPreselBand.RFPresel_AutoBandLock;
            // Input 1 is the default, which closes the 2nd input switch and sets Rf210dbBypassed.
            RfSignalInput2Selected = false; //default is input1
            m_RFPreselUIState = false;
            m_isFirstAcquisition = true;
            m_isTDSRunning = false;
            m_uiRFPreselEnabled = false;
            m_previousUiRFPreselEnabled = false;
            m_HwCapabilities.RFPreselectorHWPresent = true;
            // Publishes the 18 range strings built by RFPreselFilterFreqRange as the filter
            // frequency range capability.
            m_HwCapabilities.RFPreselectorFilterFreqRange = RFPreselFilterFreqRange();   

            // The attenuator ends at 0, written directly after a 1.
            m_rfPreselFilterControl.RFPreselVarStepAtt = 1;
            m_rfPreselFilterControl.RFPreselVarStepAtt = 0;

            // Hop RAM mode is turned off on both the filter control and the input control.
            m_rfPreselFilterControl.RFPreselFilterHopRamMode = false;
            m_rfpreselInputControlRev2.RFPreselFilterHopRamMode = false;

			// From here on, the guarded setters program hardware only when their value changes.
			m_sync = false; 
        }

        /// <summary>
        /// Maps the LO band to filter band.
        /// </summary>
        /// <param name="bandBreakIndex">The index for the band break.</param>
        /// <returns>Returns the filter filter band</returns>
        public override RFPreselBand MapLOBandtoFilterBand(int bandBreakIndex)
        {
            // Returns RFPresel_AutoBandLock for any index outside the chosen table. As a side
            // effect it rewrites m_RFPreselLONullingIndex and m_RFPreselLastBandBreakIndex to
            // match that table.
            RFPreselBand RFPreselFilterBand = RFPreselBand.RFPresel_AutoBandLock;

            // Without LO nulling, indices 0 to 17 are valid and the nulling index is -1. From
            // index 6 on, index i here yields the member that index i+1 yields in the nulling
            // table. Example: 6 gives the 75–120 member here and 7 gives it there.
            if (!m_LONullingSupported)
            {
                //no longer support lo nulling and preselector must be adjusted.
                m_RFPreselLONullingIndex = -1;
                m_RFPreselLastBandBreakIndex = 17;

                switch (bandBreakIndex)
                {
                    case 0:  //20 MHz
                        RFPreselFilterBand = RFPreselBand.RFPresel_FR3_20000000_3600000000_HighBand;
                        break;
                    case 1:  //30 MHz
                        RFPreselFilterBand = RFPreselBand.RFPresel_FR4_0_150000_Radiated;
                        break;
                    case 2:  //52 MHz
                        RFPreselFilterBand = RFPreselBand.RFPresel_FR4_150000_12000000_Radiated;
                        break;
                    case 3:  //75 MHz
                        RFPreselFilterBand = RFPreselBand.RFPresel_FR4_12000000_30000000_Radiated;
                        break;
                    case 4:  //120, 165, 210, 255 MHz
                        RFPreselFilterBand = RFPreselBand.RFPresel_FR4_30000000_52000000_Radiated;
                        break;
                    case 5:  //300 MHz
                        RFPreselFilterBand = RFPreselBand.RFPresel_FR4_52000000_75000000_Radiated;
                        break;
                    case 6:  //475 MHz
                        RFPreselFilterBand = RFPreselBand.RFPresel_FR4_75000000_120000000_Radiated;
                        break;
                    case 7:  //650 MHz
                        RFPreselFilterBand = RFPreselBand.RFPresel_FR4_120000000_165000000_Radiated;
                        break;
                    case 8:  //825 MHz
                        RFPreselFilterBand = RFPreselBand.RFPresel_FR4_165000000_210000000_Radiated;
                        break;
                    case 9:  //1 GHz
                        RFPreselFilterBand = RFPreselBand.RFPresel_FR4_210000000_255000000_Radiated;
                        break;
                    case 10:  //1.6 GHz
                        RFPreselFilterBand = RFPreselBand.RFPresel_FR4_255000000_300000000_Radiated;
                        break;
                    case 11:  //2.5 GHz
                        RFPreselFilterBand = RFPreselBand.RFPresel_FR4_300000000_475000000_Radiated;
                        break;
                    case 12:  //3.6 GHz
                        RFPreselFilterBand = RFPreselBand.RFPresel_FR4_475000000_650000000_Radiated;
                        break;
                    case 13:  //4.8 GHz, 6.3 GHz, 9 GHz - Assuming the overload protection settings for all three regions is same, because they are not measured and proteced currently
                        RFPreselFilterBand = RFPreselBand.RFPresel_FR4_650000000_825000000_Radiated;
                        break;
                    case 14:  //14.28 GHz
                        RFPreselFilterBand = RFPreselBand.RFPresel_FR4_825000000_1000000000_Radiated;
                        break;
                    case 15:  //17.3 GHz
                    // Two band breaks share one filter member, so indices 15 and 16 return the
                    // same value.
                    case 16:  //26.5 GHz
                        RFPreselFilterBand = RFPreselBand.RFPresel_FR4_1000000000_1600000000_Radiated;
                        break;
                    case 17: //28.4 GHz
                        RFPreselFilterBand = RFPreselBand.RFPresel_FR4_1600000000_2500000000_Radiated;
                        break;
                }
            }
            else
            {
                // With LO nulling, indices 0 to 18 are valid. Indices 5 and 6 share one member,
                // which is what moves every later index up by one relative to the other table.
                m_RFPreselLONullingIndex = 5;
                m_RFPreselLastBandBreakIndex = 18;

                switch (bandBreakIndex)
                {
                    case 0:  //20 MHz
                        RFPreselFilterBand = RFPreselBand.RFPresel_FR3_20000000_3600000000_HighBand;
                        break;
                    case 1:  //30 MHz
                        RFPreselFilterBand = RFPreselBand.RFPresel_FR4_0_150000_Radiated;
                        break;
                    case 2:  //52 MHz
                        RFPreselFilterBand = RFPreselBand.RFPresel_FR4_150000_12000000_Radiated;
                        break;
                    case 3:  //75 MHz
                        RFPreselFilterBand = RFPreselBand.RFPresel_FR4_12000000_30000000_Radiated;
                        break;
                    case 4:  //120 MHz
                        RFPreselFilterBand = RFPreselBand.RFPresel_FR4_30000000_52000000_Radiated;
                        break;
                    case 5:  //165 MHz
                    case 6:  //210 MHz
                        RFPreselFilterBand = RFPreselBand.RFPresel_FR4_52000000_75000000_Radiated;
                        break;
                    case 7: //255 MHz
                        RFPreselFilterBand = RFPreselBand.RFPresel_FR4_75000000_120000000_Radiated;
                        break;
                    case 8: //300 MHz
                        RFPreselFilterBand = RFPreselBand.RFPresel_FR4_120000000_165000000_Radiated;
                        break;
                    case 9: //475MHz
                        RFPreselFilterBand = RFPreselBand.RFPresel_FR4_165000000_210000000_Radiated;
                        break;
                    case 10:  //650MHz
                        RFPreselFilterBand = RFPreselBand.RFPresel_FR4_210000000_255000000_Radiated;
                        break;
                    case 11:  // 825MHz
                        RFPreselFilterBand = RFPreselBand.RFPresel_FR4_255000000_300000000_Radiated;
                        break;
                    case 12:  //1 GHz, 1.6 GHz, 2.5 GHz Conducted filter is used LO2 < 300MHz, in other words if RF freq > 4813.3 MHz
                        RFPreselFilterBand = RFPreselBand.RFPresel_FR4_300000000_475000000_Radiated;
                        break;
                    case 13:  //3.6 GHz
                        RFPreselFilterBand = RFPreselBand.RFPresel_FR4_475000000_650000000_Radiated;
                        break;
                    case 14:  //4.8 GHz, 6.3 GHz, 9 GHz - Assuming the overload protection settings for all three regions is same, because they are not measured and proteced currently
                        RFPreselFilterBand = RFPreselBand.RFPresel_FR4_650000000_825000000_Radiated;
                        break;
                    case 15:  //14.28 GHz
                        RFPreselFilterBand = RFPreselBand.RFPresel_FR4_825000000_1000000000_Radiated;
                        break;
                    case 16:  //17.3 GHz
                    case 17: //26.5 GHz
                        RFPreselFilterBand = RFPreselBand.RFPresel_FR4_1000000000_1600000000_Radiated;
                        break;
                    case 18: //28.4 GHz
                        RFPreselFilterBand = RFPreselBand.RFPresel_FR4_1600000000_2500000000_Radiated;
                        break;
                }
            }
            return RFPreselFilterBand;
        }    

        public override RFPreselBand MapLOBandtoFilterBandForTDS(double StartFreq, double StopFreq)
        {
            RFPreselBand RFPreselFilterBand = RFPreselBand.RFPresel_AutoBandLock;
            // The midpoint of start and stop is compared with strict greater-than, so a midpoint
            // exactly on a threshold takes the lower branch. Example: 100e6 to 140e6 gives 120e6,
            // which is not above 120e6 but is above 75e6, so
            // RFPresel_FR4_52000000_75000000_Radiated is returned.
            double FilterFrequency = StartFreq + (StopFreq - StartFreq) / 2.0;

            // Above 3.6 GHz the auto band lock value is returned. At or below 150 kHz, the FR3
            // high-band member is returned.
            if (FilterFrequency > 3.6e9)
                RFPreselFilterBand = RFPreselBand.RFPresel_AutoBandLock; //set to default bypass path
            else
                if (FilterFrequency > 2500000000)
                    RFPreselFilterBand = RFPreselBand.RFPresel_FR4_1600000000_2500000000_Radiated;
                else
                    if (FilterFrequency > 1600000000)
                        RFPreselFilterBand = RFPreselBand.RFPresel_FR4_1000000000_1600000000_Radiated;
                    else
                        if (FilterFrequency > 1000000000)
                            RFPreselFilterBand = RFPreselBand.RFPresel_FR4_825000000_1000000000_Radiated;
                        else
                            if (FilterFrequency > 825000000)
                                RFPreselFilterBand = RFPreselBand.RFPresel_FR4_650000000_825000000_Radiated;
                            else
                                if (FilterFrequency > 650000000)
                                    RFPreselFilterBand = RFPreselBand.RFPresel_FR4_475000000_650000000_Radiated;
                                else
                                    if (FilterFrequency > 475000000)
                                        RFPreselFilterBand = RFPreselBand.RFPresel_FR4_300000000_475000000_Radiated;
                                    else
                                        if (FilterFrequency > 300000000)
                                            RFPreselFilterBand = RFPreselBand.RFPresel_FR4_255000000_300000000_Radiated;
                                        else
                                            if (FilterFrequency > 255000000)
                                                RFPreselFilterBand = RFPreselBand.RFPresel_FR4_210000000_255000000_Radiated;
                                            else
                                                if (FilterFrequency > 210000000)
                                                    RFPreselFilterBand = RFPreselBand.RFPresel_FR4_165000000_210000000_Radiated;
                                                else
                                                    if (FilterFrequency > 165000000)
                                                        RFPreselFilterBand = RFPreselBand.RFPresel_FR4_120000000_165000000_Radiated;
                                                    else
                                                        if (FilterFrequency > 120000000)
                                                            RFPreselFilterBand = RFPreselBand.RFPresel_FR4_75000000_120000000_Radiated;
                                                        else
                                                            if (FilterFrequency > 75000000)
                                                                RFPreselFilterBand = RFPreselBand.RFPresel_FR4_52000000_75000000_Radiated;
                                                            else
                                                                if (FilterFrequency > 52000000)
                                                                    RFPreselFilterBand = RFPreselBand.RFPresel_FR4_30000000_52000000_Radiated;
                                                                else
                                                                    if (FilterFrequency > 30000000)
                                                                        RFPreselFilterBand = RFPreselBand.RFPresel_FR4_12000000_30000000_Radiated;
                                                                    else
                                                                        if (FilterFrequency > 12000000)
                                                                            RFPreselFilterBand = RFPreselBand.RFPresel_FR4_150000_12000000_Radiated;
                                                                        else
                                                                            if (FilterFrequency > 150000)
                                                                                RFPreselFilterBand = RFPreselBand.RFPresel_FR4_0_150000_Radiated;
                                                                            else
                                                                                RFPreselFilterBand = RFPreselBand.RFPresel_FR3_20000000_3600000000_HighBand;
            return RFPreselFilterBand;
        }

		public override void MapRBandRFPreselectorCenterFrequency(double freq)
        {
        }
        public override void ConfigurePreselOverloadDACforTDS(double CenterFreq, double Rbw)
        {
        }

        /// <summary>
        /// In this class, each of these register computations returns 0 for any input.
        /// </summary>
        protected override uint ComputeFreqCount4Register(double freqInHz)
        {
            return 0;
        }
        protected override uint ComputeSweepRate4Register(double sweepRateInMHzPerMilliSecs)
        {
            return 0;
        }
        protected override uint ComputeDelayAfterINTSWP4Register(double delayInSecs)
        {
            return 0;
        }
        protected override uint ComputeStepFreqLSB4Register(double freqInHz)
        {
            return 0;
        }
        protected override uint ComputeStepFreqMSB4Register(double freqInHz)
        {
            return 0;
        }
        protected override void ProgramRFPreselector(RFPreselectorSegment rfpreselectorSegment)
        {
        }

        public override String[] RFPreselFilterFreqRange()
        {
            // Builds one "TYPEid,low,high" string per adjacent pair of edge frequencies, for the
            // through, conducted and radiated lists in that order.
            int ctr = 0;
            string[] filterType = { "THR", "COND", "RAD" };

            string[] throughFreqs =       {"20","3.6E9"};
            string[] condFreqs =          {  "0", "150E3", "12E6", "30E6"};
            string[] radFreqs =           { "30E6", "52E6", "75E6", "120E6", "165E6", "210E6", "255E6", "300E6", "475E6", "650E6", "825E6", "1E9", "1.6E9", "2.5E9", "3.6E9" };
            // One slot per adjacent pair: (4-1) + (15-1) + (2-1) = 18.
            string[] rangeFreq = new string[(condFreqs.Length - 1) + (radFreqs.Length - 1) + (throughFreqs.Length - 1)];

            for (int i = 0; i < filterType.Length; i++)
            {
                string[] freqs;

                // Each tag's fixed text is matched with Contains; the three tags select distinct
                // lists and branches.
                if (filterType[i].Contains("COND"))
                    freqs = condFreqs;
                else if (filterType[i].Contains("THR"))
                    freqs = throughFreqs;
                else
                    freqs = radFreqs;

                int j = 0;
                if (filterType[i].Contains("THR"))
                {
                    // The through list has one pair, which gives the single entry "THR3,20,3.6E9".
                    for (j = 0; j < freqs.Length - 1; j++)
                    {
                        // insert a 3 in the varid string before the serial number - it is key in index range
                        int hardwareId = 3;
                        hardwareId += j;

                        // Each entry is built in two steps: first "type+id,low", then ",high"
                        // appended.
                        rangeFreq[ctr] = String.Format("{0}{1},{2}", filterType[i], hardwareId.ToString(), freqs[j]);
                        rangeFreq[ctr] = String.Format("{0},{1}", rangeFreq[ctr], freqs[j + 1]);
                        ctr++;
                    }
                }
                else if (filterType[i].Contains("COND"))
                {
                    // Conducted ids run from 100 to 102. Example: j = 1 gives "COND101,150E3" and
                    // then "COND101,150E3,12E6".
                    for (j = 0; j < freqs.Length - 1; j++)
                    {
                        // insert a 1 in the varid string before the serial number - it is key in index range
                        int hardwareId = 100;
                        hardwareId += j;

                        rangeFreq[ctr] = String.Format("{0}{1},{2}", filterType[i], hardwareId.ToString(), freqs[j]);
                        rangeFreq[ctr] = String.Format("{0},{1}", rangeFreq[ctr], freqs[j + 1]);
                        ctr++;
                    }
                }
                else
                {
                    // Radiated ids run from 100 to 113, the same start as conducted, so only the
                    // tag tells the two apart. The last entry is "RAD113,2.5E9,3.6E9".
                    for (j = 0; j < freqs.Length - 1; j++)
                    {
                        // insert a 1 in the varid string before the serial number - it is key in index range
                        int hardwareId = 100;
                        hardwareId += j;

                        rangeFreq[ctr] = String.Format("{0}{1},{2}", filterType[i], hardwareId.ToString(), freqs[j]);
                        rangeFreq[ctr] = String.Format("{0},{1}", rangeFreq[ctr], freqs[j + 1]);
                        ctr++;
                    }
                }
            }
            // ctr ends at 18, so every slot is filled.
            return rangeFreq;
        }

        #endregion
    }
}
