using System;
using System.Collections.Generic;
using System.Diagnostics;
using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.Physics.Timing;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    public class RFPreselectorRev1 : RFPreselector
    {
        public enum RFPreselFilterBandConsts
        {
            ConductedFreq20_150K,
            ConductedFreq150K_1M,
            ConductedFreq1M_2M,
            ConductedFreq2M_3M,
            ConductedFreq3M_5M,
            ConductedFreq5M_8M,
            ConductedFreq8M_11M,
            RadiatedFreq10M_30M,
            RadiatedFreq30M_70M,
            RadiatedFreq70M_150M,
            RadiatedFreq150M_300M,
            RadiatedFreq300M_600M,
            RadiatedFreq600M_1000M,
            RadiatedFreq1G_2G,
            RadiatedFreq2G_3G7
        }


        public RFPreselectorRev1()
        {
            PhysicsTrace.Trace(TraceEventType.Information, "Constructing RFPreselectorRev1 object");
            m_hardwareStatistics = null;
            m_RFPreselRevName = "RFPreselectorRev1";
            m_RFPreselLONullingIndex = 9;//default LO nulling support
            m_RFPreselLastBandBreakIndex = 15;
        }

        //----------------------------------------------------------------
        // Dynamic property hooks that actually configuring the hardware.
        //----------------------------------------------------------------
        //
        // RFPreselectorRoute property: see RFPreselector.cs for the
        // documentation of this property and all its possible values.

        //The following properties are more access methods to the
        //RFPreselector sub-hardware.
        public override RFPreselectorRouteSelectEnum RFPreselectorRoute
        {
            get { return m_rfpreselectorRoute; }

            set
            {
                // A PredictSettings instance only records the value and never touches the switches
                // or the overload logic.
                if (Name.IndexOf("PredictSettings") >= 0)
                {
                    m_rfpreselectorRoute = value;
                    return;
                }

                // Hardware is written only when the route changes, or when m_sync forces a full
                // resync even if the value is unchanged.
                if (m_rfpreselectorRoute != value || m_sync)
                {
                    m_rfpreselectorRoute = value;

                    switch (value)
                    {
                        case RFPreselectorRouteSelectEnum.Preselected:
                            m_rfpThruPathSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                            break;
                        case RFPreselectorRouteSelectEnum.Bypassed:
                            m_rfpThruPathSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                            break;
                        default: break;
                    }
                    // Waits 20 ms for the through-path switch to settle before overload status is
                    // cleared.
                    SystemTimer.Tarry(0.020);

                    // Order matters here: clear the interrupt, reset the latched overload, then
                    // read and report. Any overload left over from the switching transient is
                    // discarded this way instead of being reported.
                    m_rfpreselInputControlRev1.InterruptStatusClear();
                    m_rfpreselInputControlRev1.ResetHardwareOverload();
                    m_rfpreselInputControlRev1.QueryRFPreselOverloadStatus();
                    m_rfpreselInputControlRev1.ReportRFPreselOverloadStatus();
                }
            }
        }


        //
        // RFPreselBandLock property: see RFPreselector.cs for the
        // documentation of this property and all its possible values.

        public override RFPresel_BandLockEnum RFPreselBandLock
        {
            get { return m_rfpreselBandLock; }

            set
            {
                if (Name.IndexOf("PredictSettings") >= 0)
                {
                    m_rfpreselBandLock = value;
                    return;
                }
                //the states must be different or we are enforcing a hardware sync.
                if (m_rfpreselBandLock != value || m_sync)
                {
                    m_rfpreselBandLock = value;

                    // The band path is picked by matching the enum name as text. A new enum member
                    // must contain InputThru, Conducted or Radiated, or nothing is written to the
                    // hardware.
                    if (m_rfpreselBandLock.ToString().Contains("InputThru"))
                    {
                        FilterRoute = FilterPathEnum.Through;  
                        // The through path zeroes both step attenuators so no filter-path
                        // attenuation is left over.
                        m_conductedFilterControlRev1.ConductedVarStepAtt = 0;
                        m_radiatedFilterControlRev1.RadVarStepAtt = 0;
                    }
                    else if (m_rfpreselBandLock.ToString().Contains("Conducted"))
                    {
                        FilterRoute = FilterPathEnum.Conducted; 
                        // For a filter band, only that path's control gets the band. The other
                        // path keeps its last band.
                        m_conductedFilterControlRev1.BandSelect = m_rfpreselBandLock;
                    }
                    else if (m_rfpreselBandLock.ToString().Contains("Radiated"))
                    {
                        FilterRoute = FilterPathEnum.Radiated;
                        m_radiatedFilterControlRev1.BandSelect = m_rfpreselBandLock;
                    }
                }
            }
        }

        // RFPreselFilterFreqRange() returns an array where each entry
        // represents a row in the pin designer.
        // For RF Preselector Rev1, there are 3 comma-separated columns:
        //    the first:  Path Name
        //    the second: Frequency lower bound (in Hz)
        //    the third:  Frequency upper bound (in Hz)
        // The number of rows are determined by the number of frequency bands
        // or the frequency bands when the preselector is in Through mode.

        public override string[] RFPreselFilterFreqRange()
        {

            int row = 0;

            string[] pathNames = new string[3] { "THR", "COND", "RAD" };

            string[] thrFreqRange = new string[3] { "20", "2E6", "30E6" };

            string[] conFreqRange = new string[8] {
                "20", "150E3", "1E6", "2E6", "3E6", "5E6", "8E6", "11E6" };

            string[] radFreqRange = new string[8] {
                "30E6", "70E6", "150E6", "300E6", "600E6", "1E9", "2E9", "3.6E9"
            };

            // Row count is 7 conducted ranges, 1 extra conducted row, 7 radiated ranges, 2 through
            // ranges and 2 more through rows: 19 rows in all, and the loops below fill every one.
            string[] routeFreqRange = new string[(conFreqRange.Length - 1) + 1 + (radFreqRange.Length - 1) + (thrFreqRange.Length - 1) + 2];//two extra entries for the through path
            // Step labels for the seven conducted ranges, used in order, so the fourth and fifth
            // ranges come out as COND4_1 (3E6 to 5E6) and COND4_2 (5E6 to 8E6). The array has
            // exactly one label per conducted range, so adding a conducted range needs a new label
            // too.
            string[] stepString = {"1","2","3","4_1","4_2","5","6"};
            string[] freqRanges;
            // Paths are written in pathNames order: THR rows 0 to 3, then COND rows 4 to 11, then
            // RAD rows 12 to 18.
            for (int pathNameIndex = 0; pathNameIndex < pathNames.Length; pathNameIndex++)
            {
                if (pathNames[pathNameIndex].Contains("COND"))
                    freqRanges=conFreqRange;
                else if (pathNames[pathNameIndex].Contains("THR"))
                    freqRanges=thrFreqRange;  //pin designer needs to know the filter freq for through.
                else
                    freqRanges = radFreqRange;

                // Each bound array of N entries gives N-1 adjacent pairs. For example, the through
                // bounds 20, 2E6, 30E6 give "THR0,20,2E6" and "THR1,2E6,30E6".
                int freqRangeIndex =0;

                //except for the last band where there should only be one begining and one end, the rest should be a begin and end; therefore, the Length-1 is required.
                for (freqRangeIndex = 0; freqRangeIndex < freqRanges.Length - 1; freqRangeIndex++)
                {
                    if (pathNames[pathNameIndex].Contains("COND"))
                    {
                        routeFreqRange[row] = string.Format("{0}{1},{2}", pathNames[pathNameIndex], stepString[freqRangeIndex], freqRanges[freqRangeIndex]);
                    }
                    else  //If it's not Conducted, then no step lables are used, e.g. THR0, RAD2
                    {
                        // Through and radiated rows use the range index as the suffix. For
                        // example, RAD0 is 30E6 to 70E6 and RAD6 is 2E9 to 3.6E9.
                        routeFreqRange[row] = string.Format("{0}{1},{2}", pathNames[pathNameIndex], freqRangeIndex.ToString(), freqRanges[freqRangeIndex]);
                    }
                    // The upper bound is appended as a third column, giving "name,lower,upper".
                    routeFreqRange[row] = string.Format("{0},{1}", routeFreqRange[row], freqRanges[freqRangeIndex + 1]);
                    row++;
                }

                if (pathNames[pathNameIndex].Contains("THR"))
                {
                    // Two more through rows follow the ranges: THR2 covers 30E6 to 3.6E9 and THR3
                    // covers the whole span from 20 to 3.6E9.
                    freqRangeIndex = thrFreqRange.Length - 1;
                    routeFreqRange[row] = string.Format("{0}{1},{2}", pathNames[pathNameIndex], freqRangeIndex.ToString(), "30E6");
                    routeFreqRange[row] = string.Format("{0},{1}", routeFreqRange[row], "3.6E9");
                    row++;
                    routeFreqRange[row] = string.Format("{0}{1},{2}", pathNames[pathNameIndex], (++freqRangeIndex).ToString(), "20");
                    routeFreqRange[row] = string.Format("{0},{1}", routeFreqRange[row], "3.6E9");
                    freqRangeIndex = 0;

                    row++;
                }

                //Conducted includes last band of 10-30MHz 
                if (pathNames[pathNameIndex].Contains("COND"))
                {
                    // The extra conducted row is labelled 12 and covers 10E6 to 30E6, which
                    // overlaps the first radiated range.
                    routeFreqRange[row] = string.Format("{0}{1},{2}", pathNames[pathNameIndex], "12", "10E6");
                    routeFreqRange[row] = string.Format("{0},{1}", routeFreqRange[row], "30E6");
                    row++;
                }
                freqRangeIndex = 0;
            }
            return routeFreqRange;
        }

        //
        // RadiatedFilterTuningFrequency property: See RFPreselector.cs
        // for the documentation of this property and all its possible
        // values.

       public override double RadiatedFilterTuningFrequency
        {
            get { return m_tunedFreq; }

            set
            {
                // PsSweepEnable = MsSweepEnable = 0
                m_radiatedFilterControlRev1.SweepEnable = false;

                // CenterFreqRegister LSB and MSB written in native realm
                m_radiatedFilterControlRev1.CenterFreqRegister = ComputeFreqCount4Register(value);

                m_tunedFreq = value;

                // SweepStrobe = 1, SweepStrobe = 0
                m_radiatedFilterControlRev1.ResetSweepStrobe();
            }
        }

        public override bool RFPreselPreampState
        {
            get
            {
                // Reads as on if either filter path's preamp is on. The setter always drives all
                // three controls to the same state.
                return m_radiatedFilterControlRev1.RadiatedPreampState || m_conductedFilterControlRev1.ConductedPreampState;
            }
            set
            {
                m_radiatedFilterControlRev1.RadiatedPreampState = value;
                m_conductedFilterControlRev1.ConductedPreampState = value;
                m_rfpreselInputControlRev1.RFPreselPreampState = value;
            }
        }

        private bool m_RBandState = false; 
        virtual public bool RFPreselRBandState
        {
            get { return m_RBandState; }
            set
            {
                if (m_RBandState != value || m_sync)
                {
                    m_RBandState = value;
                    //there are several different polarities of the RBand logic.  Set the R band state based on its current state.
                    m_rfpPreselRBandSwitch.SwitchPosition = (BasicSwitch.PositionEnum)(m_RBandState?1:0);
                    // Waits 20 ms for the R band switch to settle. This happens only when the
                    // state changes or a sync is forced.
                    SystemTimer.Tarry(0.020);
                }
            }
        }
        
        public override void PreviewFullSweep(IList<SweepSegmentInfo> segments, double startBucketCenterFreq, double span)
        {
            //determine which
            if (RfSignalInput2Selected)
            {
                m_RFPreselOverloadRev1.GenerateOverloadDacValue(RFPreselOverload.InputPortSelectEnum.RFInput2);
            }
            else
            {
                m_RFPreselOverloadRev1.GenerateOverloadDacValue(RFPreselOverload.InputPortSelectEnum.RFInput1);
            }
            var enumerator = segments.GetEnumerator();
            bool settingNeeded = false;
            while (enumerator.MoveNext())
            {
                SweepSegmentInfo segment = enumerator.Current;
                settingNeeded = segment.RfPreselPreAmpState;
                // The caller must supply the container. The previous plan is cleared so each
                // preview rebuilds it from scratch.
                if (segment.RFPreselectorSegments != null)
                    segment.RFPreselectorSegments.Clear();
                else
                    throw new Exception("RFPreselectorRev1::PreviewFullSweep(); missing RFPreselectorSegments container");
                var enumeratorLOSegs = segment.LOSegments.GetEnumerator();
                while (enumeratorLOSegs.MoveNext())
                {
                    LODataAcqSegment LOSeg = (LODataAcqSegment)enumeratorLOSegs.Current;
                    // Exactly one RFPreselectorSegment is added per LO segment, locked or not.
                    // InitializeFullSweep relies on this by pairing them by index. A segment that
                    // fails the checks below is added with its default values.
                    RFPreselectorSegment segBase = new RFPreselectorSegment();

                    //assuming that DC is not part of the coupled preselector LO Bands.
                    if (((int)RFPreselBandLock == -1) && (((this.BandLock == 0) && (LOSeg.RFBand == 0)) || ((this.BandLock == -1) && (segment.MixFreqBandRoute == MixFreqBandRouteSelectEnum.RFBand0))))//if the preselector is coupled, do not preview the segment associated with DC
                    {
                        //preselector is never applied to harmonic mixing LO bands
                        if (LOSeg.SegmentType == SegmentType.DataAcq)
                        {
                            //use this set of warped frequencies for preview rate calcs
                            segBase.RFPreselectorActive = true;
                            segBase.RFPreselPreampMode = settingNeeded;
                            // When TDS is running, the band comes from the centre frequency of the
                            // acquisition span. Otherwise it comes from the band break index of
                            // the sweep segment.
                            segBase.Band = IsTDSRunning ? MapLOBandtoFilterBandForTDS(LOSeg.DataAcqStart.Freq, LOSeg.DataAcqStop.Freq) : MapLOBandtoFilterBand(segment.BandBreakIndex);
                            segBase.StartFreq = LOSeg.DataAcqStart.Freq;
                            segBase.StopFreq = LOSeg.DataAcqStop.Freq;

                            // Both the LO sweep rate and its maximum are capped to the filter rate
                            // for that LO band, so the LO never ramps faster than the filter can
                            // track.
                            LOSeg.SweepRate = LOSeg.MaximumSweepRate
                                       = GetRFPreselSegmentMaxSweepRate(LOSeg.LOBandIndex);
                            segBase.SweepRate = LOSeg.SweepRate;
                            // Time before acquisition is the LO sweep delay plus the time to ramp
                            // from the LO start to the acquisition start. For example, a 1 MHz
                            // offset at 20e9 Hz/s adds 50 µs.
                            segBase.PreSweepTime = LOSeg.SweepDelay + Math.Abs(LOSeg.Start.Freq - LOSeg.DataAcqStart.Freq)/LOSeg.SweepRate;
                        }
                    }
                    RFPreselectorSegment segAdded;
                    // A locked band replaces the coupled result for every LO segment, including
                    // harmonic ones.
                    if ((int)RFPreselBandLock != -1)
                    {
                        segAdded = new RFPreselectorSegment();
                        segAdded.RFPreselectorActive = true;
                        segAdded.RFPreselPreampMode = settingNeeded;
                        //go with the locked band
                        segAdded.Band = RFPreselBandLock;
                        segAdded.SweepRate = 0;//use all 0 for this; no ramping
                        segAdded.PreSweepTime = 0;//use all 0 for this; no ramping
                        if (segAdded.Band.ToString().Contains("Radiated"))
                        {
                            // A locked radiated band sits at the static tuning frequency, so start
                            // and stop are the same and the filter does not ramp.
                            segAdded.StartFreq = RadiatedFilterTuningFrequency;
                            segAdded.StopFreq = RadiatedFilterTuningFrequency;
                        }
                        else //conducted bands do not get programmed like radiated bands.  Essentially the band setting alone determines the filter
                        {
                            segAdded.StartFreq = segment.StartFreq;
                            segAdded.StopFreq = segment.StartFreq;
                        }
                        segment.RFPreselectorSegments.Add(segAdded);
                        continue;
                    }//otherwise, the finished object is ready to go
                    //after processing, go ahead and add the filters
                    segment.RFPreselectorSegments.Add(segBase);
                }//we have applied fast segments for all LO Segments belonging to the 1GSA segment, we are done
            }
        }

        public override void InitializeFullSweep(IList<SweepSegmentInfo> segments)
        {
            //Noticed no buckets are generated during non-radiated filters.  In the
            //event of non-radiated filters, this method will simply return without
            //doing anything
            if (m_radiatedFilterControlRev1.UseRampDac)
                return;

            List<RFPreselectorSegment> segmentList = new List<RFPreselectorSegment>();

            for (int ii = 0; ii < segments.Count; ii++)
            {
                SweepSegmentInfo seg = segments[ii];

                for (int jj = 0; jj < seg.RFPreselectorSegments.Count; jj++)
                {
                    RFPreselectorSegment segment = (RFPreselectorSegment)seg.RFPreselectorSegments[jj];
                    // Uses the same index as the preselector segment. This holds because
                    // PreviewFullSweep adds exactly one preselector segment per LO segment, in the
                    // same order.
                    LODataAcqSegment LOSeg = (LODataAcqSegment)seg.LOSegments[jj];
                    if (segment.RFPreselectorActive)
                    {
                        double nStartFreq;
                        double nStopFreq;

                        //constants used in hardware are all in native realm
                        m_isFirstAcquisition = true;//used for overload demodulation

                        //Calculated Overload DAC setting based on the current Band and
                        //Overload DAC factor.
                        segment.RFPreselOverloadDac = m_RFPreselOverloadRev1.CalculatedOverloadDacValueWithTempCoeff(segment.Band, segment.StartFreq, segment.StopFreq, RfSignalInput2Selected?RFPreselOverload.InputPortSelectEnum.RFInput2:RFPreselOverload.InputPortSelectEnum.RFInput1, LOSeg.ResBw, RFPreselBandLock);

                        if (segment.Band.ToString().Contains("Radiated"))
                        {
                            //initialize freqs and steps
                            if ((int)RFPreselBandLock == -1)
                            {
                                // A coupled radiated filter ramps from the LO start, not from the
                                // acquisition start, so it is already tracking when data
                                // acquisition begins. This overwrites the frequencies set during
                                // preview.
                                nStartFreq = LOSeg.Start.Freq;  //this doesn't recalibrate for faster rates if the preselector is not in fastTrackerMode.
                                nStopFreq = LOSeg.DataAcqStop.Freq;
                                segment.StartFreq = nStartFreq;
                                segment.StopFreq = nStopFreq;
                                segment.SweepRate = LOSeg.SweepRate;
                                segment.PreSweepTime = LOSeg.SweepDelay;
                                segment.IsStepModeEnable = LOSeg.RFPreselStepMode;
                            }



                            if (LOSeg.RFPreselStepMode)
                            {
                                // Step size is the acquisition span divided by the number of
                                // bucket gaps. For example, 100 MHz over 101 buckets gives 1 MHz
                                // steps.
                                double segmentStepfreq = (LOSeg.DataAcqStop.Freq - LOSeg.DataAcqStart.Freq) / (seg.NBuckets - 1);

                                // Step mode splits the start frequency across two registers. The
                                // extended register gets the LSB part and the start register gets
                                // the MSB part.
                                segment.ExtendedStartStepFreqRegister = ComputeStepFreqLSB4Register(segment.StartFreq);  //start freq uses LSB, MSB, and Extended MSB
                                segment.StartFreqRegister = ComputeStepFreqMSB4Register(segment.StartFreq);
                                segment.StepSizeLSBRegister = ComputeStepFreqLSB4Register(segmentStepfreq);
                                segment.StepSizeMSBRegister = ComputeStepFreqMSB4Register(segmentStepfreq);
                            }
                            else
                            {
                                segment.StartFreqRegister = ComputeFreqCount4Register(segment.StartFreq);
                            }

                            segment.StopFreqRegister = ComputeFreqCount4Register(segment.StopFreq);
                            // The sweep rate is passed in GHz/s. For example, 20e9 Hz/s becomes
                            // 20.
                            segment.SweepRateRegister = ComputeSweepRate4Register(segment.SweepRate / 1e9);
                            segment.DelayAfterINT_SWPRegister = ComputeDelayAfterINTSWP4Register(segment.PreSweepTime);
                        }
                        segmentList.Add(segment);
                    }
                }
            }
            m_RFPreselectorSegments = segmentList.ToArray();
        }

        public override void SetupSweep(SweepSegmentInfo segment)
        {
            //Noticed no buckets are generated during non-radiated filters.  In the
            //event of non-radiated filters, this method will simply return without
            //doing anything
            if (m_radiatedFilterControlRev1.UseRampDac)
            {
                //The radiated filter does not support different bands to be
                //swept in a single fullsweep.  The way to implement the full
                //sweep is to include each band in the full sweep, therefore
                //this calibration value is only determined by the bandlock
                RFPreselRBandState = RFPreselBandLock == RFPresel_BandLockEnum.Radiated_1G_1000000000_2000000000 ||
                                     RFPreselBandLock == RFPresel_BandLockEnum.Radiated_3G7_2000000000_3600000000;
                return;
            }
            for (int ii = 0; ii < segment.RFPreselectorSegments.Count; ii++)
            {
                RFPreselectorSegment segBase = (RFPreselectorSegment)segment.RFPreselectorSegments[ii];

                //set the preamp appropriately for each segment configured.
                //FW fixed for continuous sweeps; there is an intrinsic 2 msec required for
                //settling
                RFPreselPreampState = segBase.RFPreselPreampMode;
                if (m_radiatedFilterControlRev1 != null && segBase.RFPreselectorActive)
                {
                    if (segBase.Band.ToString().Contains("Radiated"))
                    {
                        RFPreselectorRoute = RFPreselectorRouteSelectEnum.Preselected;
                        FilterRoute = FilterPathEnum.Radiated;
                        // The unused path's overload threshold is set to 1023 so only the active
                        // path's threshold is in effect. The same is done in the conducted branch.
                        m_rfpreselInputControlRev1.ConductedOverloadThreshold = 1023;
                        m_rfpreselInputControlRev1.RadiatedOverloadThreshold = segBase.RFPreselOverloadDac;
                        m_radiatedFilterControlRev1.SetupSweep(segment);
                        // Overload is reset only after the filter sweep is configured, so that
                        // latches caused by reprogramming are dropped.
                        m_rfpreselInputControlRev1.ResetHardwareOverload();
                        // The R band switch is on only for bands whose names contain 1G or 3G7,
                        // matching the ramp-DAC case above.
                        RFPreselRBandState = segBase.Band.ToString().Contains("1G") || segBase.Band.ToString().Contains("3G7");
                        continue;
                    }
                }
                if (m_conductedFilterControlRev1 != null && segBase.RFPreselectorActive)
                {
                    if (segBase.Band.ToString().Contains("Conducted"))
                    {
                        RFPreselectorRoute = RFPreselectorRouteSelectEnum.Preselected;
                        FilterRoute = FilterPathEnum.Conducted;
                        m_rfpreselInputControlRev1.RadiatedOverloadThreshold = 1023;
                        m_rfpreselInputControlRev1.ConductedOverloadThreshold = segBase.RFPreselOverloadDac;
                        m_conductedFilterControlRev1.SetupSweep(segment);
                        m_rfpreselInputControlRev1.ResetHardwareOverload();
                        continue;
                    }
                }
                if (!segBase.RFPreselectorActive)
                    RFPreselectorRoute = RFPreselectorRouteSelectEnum.Bypassed;
            }
        }

        public override void SetupSweepBypass(SweepSegmentInfo segment)
        {
            //some LO switches drive the I and Q paths (e.g. 1 and 2 may be dual-driven by one switch on while the other is off)
            //in this case, apply the through CalSignalRoute to prevent that to occur
            if (segment.MixFreqBandRoute == MixFreqBandRouteSelectEnum.RFBand0)
            {
                // On the mixer path, the cal route goes to through and the preamp is turned off
                // before bypass, as described in the comment above.
                CalSignalRoute = RFPresel_CalPathEnum.Through;
                RFPreselPreampState = false;
            }
            RFPreselectorRoute = RFPreselectorRouteSelectEnum.Bypassed;
        }

        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            // Each control is cast with "as", so a missing or mistyped hardware entry leaves the
            // field null instead of throwing here.
            m_rfpreselInputControlRev1 = hwMgr.GetHardware("InputControl") as RFPreselInputControlRev1;
            m_radiatedFilterControlRev1 = hwMgr.GetHardware("RadiatedControl") as RadiatedFilterControlRev1;
            m_conductedFilterControlRev1 = hwMgr.GetHardware("ConductedControl") as ConductedFilterControlRev1;
            m_rfpPreselRBandSwitch = hwMgr.GetHardware("RFPreselRBandSwitch") as BasicSwitch;
            m_RFPreselOverloadRev1 = hwMgr.GetHardware("RFPreselOverload") as RFPreselOverloadRev1;

            //hook up to the max sweep rates cal file if it exists
            BasicCalFile maxSweepRatesCalFile = AlignDataFactory.Instance.GetCalFile("YTOLOMaxFundamentalSweepRatesWithPS") as BasicCalFile;
            if (maxSweepRatesCalFile != null)
            {
                sm_MaxSweepRatesHandlerWithPS = new BasicCalFile.ItemChangedEventHandler(MaxSweepRatesWithPSRowChanged);
                // The handler overwrites the static rate defaults whenever a row of the cal file
                // changes. Because the defaults are static, every instance shares the same rates.
                maxSweepRatesCalFile.ItemChanged += sm_MaxSweepRatesHandlerWithPS;
            }

            //LO nulling is supported only when a switched IF filter is present
            m_LONullingSupported = hwMgr.GetHardware("SwitchedIFFilter") is SwitchedIFFilter;
        }

        public override void Init()
        {
            base.Init();
            // Each step attenuator is driven to 1 and then to 0, so it ends at 0 after a write of
            // a non-zero value.
            m_conductedFilterControlRev1.ConductedVarStepAtt = 1;
            m_conductedFilterControlRev1.ConductedVarStepAtt = 0;
            m_radiatedFilterControlRev1.RadVarStepAtt = 1;
            m_radiatedFilterControlRev1.RadVarStepAtt = 0;
        }

        //One way to estimate the most conservative frequency lower/upper bound.
        //If some intermittent jumps are observed at a certain frequency, we
        //would want to revisit this code and this physical equipment.
        public override RFPresel_BandLockEnum MapLOBandtoFilterBand(int bandBreakIndex)
        {
            RFPresel_BandLockEnum filterBandLock = RFPresel_BandLockEnum.NotSupportedInHW;
            if (!m_LONullingSupported)
            {
                // Without LO nulling, band break indices 0 to 14 map one to one onto the fifteen
                // filter bands.
                m_RFPreselLONullingIndex = -1;//do not expect this band break index; don't do nulling anywhere
                m_RFPreselLastBandBreakIndex = 14;
                switch (bandBreakIndex)
                {
                    case 0: filterBandLock = RFPresel_BandLockEnum.Conducted_Cxx20_150000; break;
                    case 1: filterBandLock = RFPresel_BandLockEnum.Conducted_Cxx150000_1000000; break;
                    case 2: filterBandLock = RFPresel_BandLockEnum.Conducted_Cxx1000000_2000000; break;
                    case 3: filterBandLock = RFPresel_BandLockEnum.Conducted_Cxx2000000_3000000; break;
                    case 4: filterBandLock = RFPresel_BandLockEnum.Conducted_Cxx3000000_5000000; break;
                    case 5: filterBandLock = RFPresel_BandLockEnum.Conducted_Cxx5000000_8000000; break;
                    case 6: filterBandLock = RFPresel_BandLockEnum.Conducted_Cxx8000000_11000000; break;
                    case 7: filterBandLock = RFPresel_BandLockEnum.Radiated_R9_10000000_30000000; break;
                    case 8: filterBandLock = RFPresel_BandLockEnum.Radiated_R8_30000000_70000000; break;
                    case 9: filterBandLock = RFPresel_BandLockEnum.Radiated_R7_70000000_150000000; break;
                    case 10: filterBandLock = RFPresel_BandLockEnum.Radiated_R6_150000000_300000000; break;
                    case 11: filterBandLock = RFPresel_BandLockEnum.Radiated_R5_300000000_600000000; break;
                    case 12: filterBandLock = RFPresel_BandLockEnum.Radiated_R4_600000000_1000000000; break;
                    case 13: filterBandLock = RFPresel_BandLockEnum.Radiated_1G_1000000000_2000000000; break;
                    case 14: filterBandLock = RFPresel_BandLockEnum.Radiated_3G7_2000000000_3600000000; break;
                    // Any index outside the table returns NotSupportedInHW.
                    default: break;
                }
            }
            else
            {
                // With LO nulling, indices 9 and 10 both map to the 70 MHz to 150 MHz band, so
                // every higher band sits one index up and the last index becomes 15. Calling this
                // method also updates these two fields as a side effect.
                m_RFPreselLONullingIndex = 9;//band 123 up to and including 70M
                m_RFPreselLastBandBreakIndex = 15;
                switch (bandBreakIndex)
                {
                    case 0: filterBandLock = RFPresel_BandLockEnum.Conducted_Cxx20_150000; break;
                    case 1: filterBandLock = RFPresel_BandLockEnum.Conducted_Cxx150000_1000000; break;
                    case 2: filterBandLock = RFPresel_BandLockEnum.Conducted_Cxx1000000_2000000; break;
                    case 3: filterBandLock = RFPresel_BandLockEnum.Conducted_Cxx2000000_3000000; break;
                    case 4: filterBandLock = RFPresel_BandLockEnum.Conducted_Cxx3000000_5000000; break;
                    case 5: filterBandLock = RFPresel_BandLockEnum.Conducted_Cxx5000000_8000000; break;
                    case 6: filterBandLock = RFPresel_BandLockEnum.Conducted_Cxx8000000_11000000; break;
                    case 7: filterBandLock = RFPresel_BandLockEnum.Radiated_R9_10000000_30000000; break;
                    case 8: filterBandLock = RFPresel_BandLockEnum.Radiated_R8_30000000_70000000; break;
                    case 9:
                    case 10: filterBandLock = RFPresel_BandLockEnum.Radiated_R7_70000000_150000000; break;
                    case 11: filterBandLock = RFPresel_BandLockEnum.Radiated_R6_150000000_300000000; break;
                    case 12: filterBandLock = RFPresel_BandLockEnum.Radiated_R5_300000000_600000000; break;
                    case 13: filterBandLock = RFPresel_BandLockEnum.Radiated_R4_600000000_1000000000; break;
                    case 14: filterBandLock = RFPresel_BandLockEnum.Radiated_1G_1000000000_2000000000; break;
                    case 15: filterBandLock = RFPresel_BandLockEnum.Radiated_3G7_2000000000_3600000000; break;
                    default: break;
                }
            }
            return filterBandLock;
        }

        /// <summary>
        /// For TD measurements, the band is selected from the center frequency of the segment.
        /// </summary>
        /// <param name="StartFreq"></param>
        /// <param name="StopFreq"></param>
        /// <returns></returns>
        public override RFPresel_BandLockEnum MapLOBandtoFilterBandForTDS(double StartFreq, double StopFreq)
        {
            RFPresel_BandLockEnum filterBandLock = RFPresel_BandLockEnum.NotSupportedInHW;
            // Only the midpoint decides the band. For example, a span from 1.0e9 to 1.2e9 has its
            // centre at 1.1e9 and selects the 1G band, even though it starts at the R4 upper edge.
            var centerfreq = StartFreq + (StopFreq - StartFreq)/2.0;

            // Every test uses strict greater-than, so a centre that lands exactly on a threshold
            // goes to the lower band. For example, exactly 2e9 selects the 1G band.
            if (centerfreq > 3.6e9)
            {
                filterBandLock = RFPresel_BandLockEnum.NotSupportedInHW;
            }
            else if (centerfreq > 2e9)
            {
                filterBandLock = RFPresel_BandLockEnum.Radiated_3G7_2000000000_3600000000;
            }
            else if (centerfreq > 1.0625e9)
            {
                // The 1G band starts above 1.0625e9, not 1e9, so centres from 1e9 up to 1.0625e9
                // stay in R4.
                filterBandLock = RFPresel_BandLockEnum.Radiated_1G_1000000000_2000000000;
            }
            else if (centerfreq > 605e6)
            {
                // The R4 and R5 edges are shifted by 5 MHz (605e6 and 295e6) from the nominal band
                // edges in the names.
                filterBandLock = RFPresel_BandLockEnum.Radiated_R4_600000000_1000000000;
            }
            else if (centerfreq > 295e6)
            {
                filterBandLock = RFPresel_BandLockEnum.Radiated_R5_300000000_600000000;
            }
            else if (centerfreq > 150e6)
            {
                filterBandLock = RFPresel_BandLockEnum.Radiated_R6_150000000_300000000;
            }
            else if (centerfreq > 70e6)
            {
                filterBandLock = RFPresel_BandLockEnum.Radiated_R7_70000000_150000000;
            }
            else if (centerfreq > 30e6)
            {
                filterBandLock = RFPresel_BandLockEnum.Radiated_R8_30000000_70000000;
            }
            else if (centerfreq > 10e6)
            {
                filterBandLock = RFPresel_BandLockEnum.Radiated_R9_10000000_30000000;
            }
            else if (centerfreq > 8e6)
            {
                filterBandLock = RFPresel_BandLockEnum.Conducted_Cxx8000000_11000000;
            }
            else if (centerfreq > 5e6)
            {
                filterBandLock = RFPresel_BandLockEnum.Conducted_Cxx5000000_8000000;
            }
            else if (centerfreq > 3e6)
            {
                filterBandLock = RFPresel_BandLockEnum.Conducted_Cxx3000000_5000000;
            }
            else if (centerfreq > 2e6)
            {
                filterBandLock = RFPresel_BandLockEnum.Conducted_Cxx2000000_3000000;
            }
            else if (centerfreq > 1e6)
            {
                filterBandLock = RFPresel_BandLockEnum.Conducted_Cxx1000000_2000000;
            }
            else if (centerfreq > 150e3)
            {
                filterBandLock = RFPresel_BandLockEnum.Conducted_Cxx150000_1000000;
            }
            else
            {
                // Anything at or below 150 kHz, including centres below 20 Hz, falls into the
                // lowest conducted band.
                filterBandLock = RFPresel_BandLockEnum.Conducted_Cxx20_150000;
            }
            return filterBandLock;
        }




        private void MaxSweepRatesWithPSRowChanged(object sender, CalFileChangedEventArgs e)
        {
            // Cal file rows 0 to 14 map one to one onto the fifteen filter bands. This numbering
            // differs from the LO band indices in GetRFPreselSegmentMaxSweepRate, where 9 and 10
            // share one rate.
            int index = e.Index;
            double value = e.Value;
            switch (index)
            {
                case 0: sm_RFPreselMaxSweepRate20_150k = value; break;
                case 1: sm_RFPreselMaxSweepRate150K_1M = value; break;
                case 2: sm_RFPreselMaxSweepRate1M_2M = value; break;
                case 3: sm_RFPreselMaxSweepRate2M_3M = value; break;
                case 4: sm_RFPreselMaxSweepRate3M_5M = value; break;
                case 5: sm_RFPreselMaxSweepRate5M_8M = value; break;
                case 6: sm_RFPreselMaxSweepRate8M_11M = value; break;
                case 7: sm_RFPreselMaxSweepRate10M_30M = value; break;
                case 8: sm_RFPreselMaxSweepRate30M_70M = value; break;
                case 9: sm_RFPreselMaxSweepRate70M_150M = value; break;
                case 10: sm_RFPreselMaxSweepRate150M_300M = value; break;
                case 11: sm_RFPreselMaxSweepRate300M_600M = value; break;
                case 12: sm_RFPreselMaxSweepRate600M_1000M = value; break;
                case 13: sm_RFPreselMaxSweepRate1G_2G = value; break;
                case 14: sm_RFPreselMaxSweepRate2G_3G7 = value; break;
                default: break;
            }
        }

        //Start with a very non-restricting set of numbers that make the 
        //MRphysics ramps easier to calculate when no speed restrictions
        //are enforced.  As these values get measured, append measured results
        //to the end of the default set to get a more aggressive set.
        protected static double sm_RFPreselMaxSweepRate20_150k = 600e9;
        protected static double sm_RFPreselMaxSweepRate150K_1M = 600e9;
        protected static double sm_RFPreselMaxSweepRate1M_2M = 600e9;
        protected static double sm_RFPreselMaxSweepRate2M_3M = 600e9;
        protected static double sm_RFPreselMaxSweepRate3M_5M = 600e9;
        protected static double sm_RFPreselMaxSweepRate5M_8M = 600e9;
        protected static double sm_RFPreselMaxSweepRate8M_11M = 600e9;
        /// <summary>
        /// The limits are in Hz/s. Only the radiated bands from 10 MHz to 1 GHz start from tighter
        /// values than the 600e9 default.
        /// </summary>
        protected static double sm_RFPreselMaxSweepRate10M_30M = 20e9;
        protected static double sm_RFPreselMaxSweepRate30M_70M = 20e9;
        protected static double sm_RFPreselMaxSweepRate70M_150M = 20e9;
        protected static double sm_RFPreselMaxSweepRate150M_300M = 50e9;
        protected static double sm_RFPreselMaxSweepRate300M_600M = 75e9;
        protected static double sm_RFPreselMaxSweepRate600M_1000M = 100e9;
        protected static double sm_RFPreselMaxSweepRate1G_2G = 600e9;
        protected static double sm_RFPreselMaxSweepRate2G_3G7 = 600e9;

        //A hook to the CalFile event if it exists
        static BasicCalFile.ItemChangedEventHandler sm_MaxSweepRatesHandlerWithPS = null;

        private double GetRFPreselSegmentMaxSweepRate(int LOBandIndex)
        {
            // An LO band index outside 0 to 15 falls back to 20e9 Hz/s.
            double res = 20e9;  //the default maximum speed is set to 20GHz/sec

            //
            //map the LO Band to each filter band
            //
            int index = LOBandIndex;
            switch (index)
            {
                case 0: res = sm_RFPreselMaxSweepRate20_150k; break;
                case 1: res = sm_RFPreselMaxSweepRate150K_1M; break;
                case 2: res = sm_RFPreselMaxSweepRate1M_2M; break;
                case 3: res = sm_RFPreselMaxSweepRate2M_3M; break;
                case 4: res = sm_RFPreselMaxSweepRate3M_5M; break;
                case 5: res = sm_RFPreselMaxSweepRate5M_8M; break;
                case 6: res = sm_RFPreselMaxSweepRate8M_11M; break;
                case 7: res = sm_RFPreselMaxSweepRate10M_30M; break;
                case 8: res = sm_RFPreselMaxSweepRate30M_70M; break;
                // Indices 9 and 10 both use the 70 MHz to 150 MHz rate. Indices 11 to 15 follow
                // one place above the cal file rows, the same way MapLOBandtoFilterBand shifts its
                // indices when LO nulling is supported.
                case 9: //band R6b; also uses R7 with no preset b/c R7 setting changed with preamp state.
                case 10: res = sm_RFPreselMaxSweepRate70M_150M; break;//band R7 and no preset
                case 11: res = sm_RFPreselMaxSweepRate150M_300M; break;
                case 12: res = sm_RFPreselMaxSweepRate300M_600M; break;
                case 13: res = sm_RFPreselMaxSweepRate600M_1000M; break;
                case 14: res = sm_RFPreselMaxSweepRate1G_2G; break;
                case 15: res = sm_RFPreselMaxSweepRate2G_3G7; break;
                default: break;
            }
            return res;
        }

        private RadiatedFilterControlRev1 m_radiatedFilterControlRev1;
        private ConductedFilterControlRev1 m_conductedFilterControlRev1;
        private RFPreselInputControlRev1 m_rfpreselInputControlRev1;
        //overload object
        private RFPreselOverloadRev1 m_RFPreselOverloadRev1;

        private BasicSwitch m_rfpPreselRBandSwitch;

        /// <summary>
        /// Set once in Bind. It decides which band break table MapLOBandtoFilterBand uses.
        /// </summary>
        private bool m_LONullingSupported;

    };
}
