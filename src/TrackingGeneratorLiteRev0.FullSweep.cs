/*
 * Builds the tracking generator's hardware segment table for a full sweep, loads it into the
 * controller latches, and handles the generator's status interrupt. InitializeFullSweep picks an
 * upper and a lower limit calibration table for each internal segment, keyed by its frequency band
 * and attenuator band. It cuts swept segments into pieces at the table frequencies, attaches the
 * table points that bracket each piece, and runs Apply on every result. After that, entries with
 * fewer than 50 clocks and a nonzero sweep time are joined to a neighbour by RebuildTGSegment.
 * ProgramTGController then writes the whole list, and the first entry also sets the class-level RF
 * state, band, attenuator and ALC level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Agilent.Physics;
using Agilent.Physics.Timing;



namespace HADS
{
    public partial class TrackingGeneratorLiteRev0 : TrackingGeneratorLite
    {
        /// <summary>
        /// Turns each sweep segment's internal TG segments into a flat list of hardware segments,
        /// then programs the controller with that list. A swept segment is cut at every calibration
        /// frequency strictly inside its range. A fixed-frequency segment stays whole. Any
        /// exception raised inside, including the calibration consistency checks below, is passed on
        /// to the caller, and the controller is then not programmed.
        /// </summary>
        public override void InitializeFullSweep(IList<SweepSegmentInfo> segments)
        {
            // Stays true only until the first output segment has been looked at. As a result, only
            // that segment sets the class-level RF state, band, attenuator and ALC level in the
            // final loop.
            bool first = true;
            InternalTGSegment[] internalTGSegments;
            // Collects every output segment of every sweep segment in order. All pieces of a swept
            // internal segment, or the single fixed segment, are appended before the next internal
            // segment is looked at. This order is the order in which the controller tables are
            // written.
            ArrayList listInternalTGSegments = new ArrayList();
            // Hold the upper and lower limit tables that the switch picks for the current internal
            // segment. They are not reset for each segment, so a band pair that matches no case
            // keeps the tables of the previous internal segment, or these new empty ones on the
            // first pass.
            CalibrationDataInfo UpperLimitCurrentFreqBandAttenuatorBandCalDat = new CalibrationDataInfo();
            CalibrationDataInfo LowerLimitCurrentFreqBandAttenuatorBandCalDat = new CalibrationDataInfo();
            listInternalTGSegments.Clear();
            try
            {
                // The base class handles the segments first. All cutting, merging and programming
                // done here happens after it returns.
                base.InitializeFullSweep(segments);

                for (int sg = 0; sg < segments.Count; sg++)//get current Segment
                {
                    // The sweep segment is kept in a variable because the fixed-frequency branch
                    // later reads its LeadDelaySecs.
                    SweepSegmentInfo segment = segments[sg];
                    for (int i = 0; i < segment.InternalTGSegments.Count; i++)//get current internalTGSegment of Segment
                    {
                        InternalTGSegment Current_InternalTGSegment = (InternalTGSegment)segment.InternalTGSegments[i];

                        // Called before the band switch, which then reads
                        // InternalTGAttenuatorBand; its return value is not used.
                        Current_InternalTGSegment.GetAttenuatorBand();

                        //according to INternalTGFrequencyBand and AttenuatorBand to get appropriate Cal Data
                        switch (Current_InternalTGSegment.InternalTGFrequencyBand)
                        {
                            // Each case pairs one frequency band with one attenuator band and
                            // takes the matching upper and lower limit tables together. The two
                            // tables of a pair are compared below, so they have to list the same
                            // frequencies in the same order with the same attenuator values, or
                            // the call throws.
                            case TrackingGeneratorEnums.FrequencyBandEnum.RFBand0:
                                switch (Current_InternalTGSegment.InternalTGAttenuatorBand)
                                {
                                    case TrackingGeneratorEnums.AttenuatorBandEnum.ATTBand0:
                                        UpperLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfRFBand0AttBand0UpperLimit;
                                        LowerLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfRFBand0AttBand0LowerLimit;
                                        break;
                                    case TrackingGeneratorEnums.AttenuatorBandEnum.ATTBand1:
                                        UpperLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfRFBand0AttBand1UpperLimit;
                                        LowerLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfRFBand0AttBand1LowerLimit;
                                        break;
                                    case TrackingGeneratorEnums.AttenuatorBandEnum.ATTBand2:
                                        UpperLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfRFBand0AttBand2UpperLimit;
                                        LowerLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfRFBand0AttBand2LowerLimit;
                                        break;
                                    case TrackingGeneratorEnums.AttenuatorBandEnum.ATTBand3:
                                        UpperLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfRFBand0AttBand3UpperLimit;
                                        LowerLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfRFBand0AttBand3LowerLimit;
                                        break;
                                    case TrackingGeneratorEnums.AttenuatorBandEnum.ATTBand4:
                                        UpperLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfRFBand0AttBand4UpperLimit;
                                        LowerLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfRFBand0AttBand4LowerLimit;
                                        break;
                                    case TrackingGeneratorEnums.AttenuatorBandEnum.ATTBand5:
                                        UpperLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfRFBand0AttBand5UpperLimit;
                                        LowerLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfRFBand0AttBand5LowerLimit;
                                        break;
                                    case TrackingGeneratorEnums.AttenuatorBandEnum.ATTBand6:
                                        UpperLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfRFBand0AttBand6UpperLimit;
                                        LowerLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfRFBand0AttBand6LowerLimit;
                                        break;
                                    case TrackingGeneratorEnums.AttenuatorBandEnum.ATTBand7:
                                        UpperLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfRFBand0AttBand7UpperLimit;
                                        LowerLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfRFBand0AttBand7LowerLimit;
                                        break;
                                    case TrackingGeneratorEnums.AttenuatorBandEnum.ATTBand8:
                                        UpperLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfRFBand0AttBand8UpperLimit;
                                        LowerLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfRFBand0AttBand8LowerLimit;
                                        break;
                                    case TrackingGeneratorEnums.AttenuatorBandEnum.ATTBand9:
                                        UpperLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfRFBand0AttBand9UpperLimit;
                                        LowerLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfRFBand0AttBand9LowerLimit;
                                        break;
                                    case TrackingGeneratorEnums.AttenuatorBandEnum.ATTBand10:
                                        UpperLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfRFBand0AttBand9UpperLimit;
                                        LowerLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfRFBand0AttBand9LowerLimit;
                                        break;

                                }
                                break;

                            // Same selection for the UWBand1 tables. The UWBand2, UWBand3 and
                            // UWBand4 cases follow it line for line, each with its own tables.
                            case TrackingGeneratorEnums.FrequencyBandEnum.UWBand1:
                                switch (Current_InternalTGSegment.InternalTGAttenuatorBand)
                                {
                                    case TrackingGeneratorEnums.AttenuatorBandEnum.ATTBand0:
                                        UpperLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand1AttBand0UpperLimit;
                                        LowerLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand1AttBand0LowerLimit;
                                        break;
                                    case TrackingGeneratorEnums.AttenuatorBandEnum.ATTBand1:
                                        UpperLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand1AttBand1UpperLimit;
                                        LowerLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand1AttBand1LowerLimit;
                                        break;
                                    case TrackingGeneratorEnums.AttenuatorBandEnum.ATTBand2:
                                        UpperLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand1AttBand2UpperLimit;
                                        LowerLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand1AttBand2LowerLimit;
                                        break;
                                    case TrackingGeneratorEnums.AttenuatorBandEnum.ATTBand3:
                                        UpperLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand1AttBand3UpperLimit;
                                        LowerLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand1AttBand3LowerLimit;
                                        break;
                                    case TrackingGeneratorEnums.AttenuatorBandEnum.ATTBand4:
                                        UpperLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand1AttBand4UpperLimit;
                                        LowerLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand1AttBand4LowerLimit;
                                        break;
                                    case TrackingGeneratorEnums.AttenuatorBandEnum.ATTBand5:
                                        UpperLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand1AttBand5UpperLimit;
                                        LowerLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand1AttBand5LowerLimit;
                                        break;
                                    case TrackingGeneratorEnums.AttenuatorBandEnum.ATTBand6:
                                        UpperLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand1AttBand6UpperLimit;
                                        LowerLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand1AttBand6LowerLimit;
                                        break;
                                    case TrackingGeneratorEnums.AttenuatorBandEnum.ATTBand7:
                                        UpperLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand1AttBand7UpperLimit;
                                        LowerLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand1AttBand7LowerLimit;
                                        break;
                                    case TrackingGeneratorEnums.AttenuatorBandEnum.ATTBand8:
                                        UpperLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand1AttBand8UpperLimit;
                                        LowerLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand1AttBand8LowerLimit;
                                        break;
                                    case TrackingGeneratorEnums.AttenuatorBandEnum.ATTBand9:
                                        UpperLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand1AttBand9UpperLimit;
                                        LowerLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand1AttBand9LowerLimit;
                                        break;
                                    case TrackingGeneratorEnums.AttenuatorBandEnum.ATTBand10:
                                        UpperLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand1AttBand9UpperLimit;
                                        LowerLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand1AttBand9LowerLimit;
                                        break;

                                }
                                break;

                            case TrackingGeneratorEnums.FrequencyBandEnum.UWBand2:
                                switch (Current_InternalTGSegment.InternalTGAttenuatorBand)
                                {
                                    case TrackingGeneratorEnums.AttenuatorBandEnum.ATTBand0:
                                        UpperLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand2AttBand0UpperLimit;
                                        LowerLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand2AttBand0LowerLimit;
                                        break;
                                    case TrackingGeneratorEnums.AttenuatorBandEnum.ATTBand1:
                                        UpperLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand2AttBand1UpperLimit;
                                        LowerLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand2AttBand1LowerLimit;
                                        break;
                                    case TrackingGeneratorEnums.AttenuatorBandEnum.ATTBand2:
                                        UpperLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand2AttBand2UpperLimit;
                                        LowerLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand2AttBand2LowerLimit;
                                        break;
                                    case TrackingGeneratorEnums.AttenuatorBandEnum.ATTBand3:
                                        UpperLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand2AttBand3UpperLimit;
                                        LowerLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand2AttBand3LowerLimit;
                                        break;
                                    case TrackingGeneratorEnums.AttenuatorBandEnum.ATTBand4:
                                        UpperLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand2AttBand4UpperLimit;
                                        LowerLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand2AttBand4LowerLimit;
                                        break;
                                    case TrackingGeneratorEnums.AttenuatorBandEnum.ATTBand5:
                                        UpperLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand2AttBand5UpperLimit;
                                        LowerLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand2AttBand5LowerLimit;
                                        break;
                                    case TrackingGeneratorEnums.AttenuatorBandEnum.ATTBand6:
                                        UpperLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand2AttBand6UpperLimit;
                                        LowerLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand2AttBand6LowerLimit;
                                        break;
                                    case TrackingGeneratorEnums.AttenuatorBandEnum.ATTBand7:
                                        UpperLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand2AttBand7UpperLimit;
                                        LowerLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand2AttBand7LowerLimit;
                                        break;
                                    case TrackingGeneratorEnums.AttenuatorBandEnum.ATTBand8:
                                        UpperLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand2AttBand8UpperLimit;
                                        LowerLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand2AttBand8LowerLimit;
                                        break;
                                    case TrackingGeneratorEnums.AttenuatorBandEnum.ATTBand9:
                                        UpperLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand2AttBand9UpperLimit;
                                        LowerLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand2AttBand9LowerLimit;
                                        break;
                                    case TrackingGeneratorEnums.AttenuatorBandEnum.ATTBand10:
                                        UpperLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand2AttBand9UpperLimit;
                                        LowerLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand2AttBand9LowerLimit;
                                        break;

                                }
                                break;

                            case TrackingGeneratorEnums.FrequencyBandEnum.UWBand3:
                                switch (Current_InternalTGSegment.InternalTGAttenuatorBand)
                                {
                                    case TrackingGeneratorEnums.AttenuatorBandEnum.ATTBand0:
                                        UpperLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand3AttBand0UpperLimit;
                                        LowerLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand3AttBand0LowerLimit;
                                        break;
                                    case TrackingGeneratorEnums.AttenuatorBandEnum.ATTBand1:
                                        UpperLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand3AttBand1UpperLimit;
                                        LowerLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand3AttBand1LowerLimit;
                                        break;
                                    case TrackingGeneratorEnums.AttenuatorBandEnum.ATTBand2:
                                        UpperLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand3AttBand2UpperLimit;
                                        LowerLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand3AttBand2LowerLimit;
                                        break;
                                    case TrackingGeneratorEnums.AttenuatorBandEnum.ATTBand3:
                                        UpperLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand3AttBand3UpperLimit;
                                        LowerLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand3AttBand3LowerLimit;
                                        break;
                                    case TrackingGeneratorEnums.AttenuatorBandEnum.ATTBand4:
                                        UpperLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand3AttBand4UpperLimit;
                                        LowerLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand3AttBand4LowerLimit;
                                        break;
                                    case TrackingGeneratorEnums.AttenuatorBandEnum.ATTBand5:
                                        UpperLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand3AttBand5UpperLimit;
                                        LowerLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand3AttBand5LowerLimit;
                                        break;
                                    case TrackingGeneratorEnums.AttenuatorBandEnum.ATTBand6:
                                        UpperLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand3AttBand6UpperLimit;
                                        LowerLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand3AttBand6LowerLimit;
                                        break;
                                    case TrackingGeneratorEnums.AttenuatorBandEnum.ATTBand7:
                                        UpperLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand3AttBand7UpperLimit;
                                        LowerLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand3AttBand7LowerLimit;
                                        break;
                                    case TrackingGeneratorEnums.AttenuatorBandEnum.ATTBand8:
                                        UpperLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand3AttBand8UpperLimit;
                                        LowerLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand3AttBand8LowerLimit;
                                        break;
                                    case TrackingGeneratorEnums.AttenuatorBandEnum.ATTBand9:
                                        UpperLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand3AttBand9UpperLimit;
                                        LowerLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand3AttBand9LowerLimit;
                                        break;
                                    case TrackingGeneratorEnums.AttenuatorBandEnum.ATTBand10:
                                        UpperLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand3AttBand9UpperLimit;
                                        LowerLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand3AttBand9LowerLimit;
                                        break;

                                }
                                break;

                            case TrackingGeneratorEnums.FrequencyBandEnum.UWBand4:
                                switch (Current_InternalTGSegment.InternalTGAttenuatorBand)
                                {
                                    case TrackingGeneratorEnums.AttenuatorBandEnum.ATTBand0:
                                        UpperLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand4AttBand0UpperLimit;
                                        LowerLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand4AttBand0LowerLimit;
                                        break;
                                    case TrackingGeneratorEnums.AttenuatorBandEnum.ATTBand1:
                                        UpperLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand4AttBand1UpperLimit;
                                        LowerLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand4AttBand1LowerLimit;
                                        break;
                                    case TrackingGeneratorEnums.AttenuatorBandEnum.ATTBand2:
                                        UpperLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand4AttBand2UpperLimit;
                                        LowerLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand4AttBand2LowerLimit;
                                        break;
                                    case TrackingGeneratorEnums.AttenuatorBandEnum.ATTBand3:
                                        UpperLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand4AttBand3UpperLimit;
                                        LowerLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand4AttBand3LowerLimit;
                                        break;
                                    case TrackingGeneratorEnums.AttenuatorBandEnum.ATTBand4:
                                        UpperLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand4AttBand4UpperLimit;
                                        LowerLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand4AttBand4LowerLimit;
                                        break;
                                    case TrackingGeneratorEnums.AttenuatorBandEnum.ATTBand5:
                                        UpperLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand4AttBand5UpperLimit;
                                        LowerLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand4AttBand5LowerLimit;
                                        break;
                                    case TrackingGeneratorEnums.AttenuatorBandEnum.ATTBand6:
                                        UpperLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand4AttBand6UpperLimit;
                                        LowerLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand4AttBand6LowerLimit;
                                        break;
                                    case TrackingGeneratorEnums.AttenuatorBandEnum.ATTBand7:
                                        UpperLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand4AttBand7UpperLimit;
                                        LowerLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand4AttBand7LowerLimit;
                                        break;
                                    case TrackingGeneratorEnums.AttenuatorBandEnum.ATTBand8:
                                        UpperLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand4AttBand8UpperLimit;
                                        LowerLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand4AttBand8LowerLimit;
                                        break;
                                    case TrackingGeneratorEnums.AttenuatorBandEnum.ATTBand9:
                                        UpperLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand4AttBand9UpperLimit;
                                        LowerLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand4AttBand9LowerLimit;
                                        break;
                                    case TrackingGeneratorEnums.AttenuatorBandEnum.ATTBand10:
                                        UpperLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand4AttBand9UpperLimit;
                                        LowerLimitCurrentFreqBandAttenuatorBandCalDat = m_TGCalDataOfUWBand4AttBand9LowerLimit;
                                        break;
                                }
                                break;
                        }

                        // A swept segment is cut into pieces at calibration frequencies, and each
                        // piece becomes its own hardware segment. A segment without a frequency
                        // sweep is kept whole in the else branch.
                        if (Current_InternalTGSegment.InternalTGFrequencySweepState)//swept
                        {
                            //there will be inflection points,so we need to split segment
                            double FrequencyStop;
                            double FrequencyStart;
                            uint LengthOfUpperLimit;
                            uint LengthOfLowerLimit;

                            FrequencyStop = Current_InternalTGSegment.InternalTGFrequencyStop;
                            FrequencyStart = Current_InternalTGSegment.InternalTGFrequencyStart;
                            // Holds the cut frequencies: the start, then every table frequency
                            // strictly between start and stop in table order, then the stop.
                            ArrayList ArraylistInflectionPoints = new ArrayList();
                            ArraylistInflectionPoints.Add(FrequencyStart);//add start

                            // The two tables must have the same count and matching frequencies at
                            // each index, or an exception ends the call. Only frequencies are
                            // compared at this stage; attenuator values are compared later, for
                            // each piece.
                            LengthOfUpperLimit = UpperLimitCurrentFreqBandAttenuatorBandCalDat.LengthOfInflectionPoints;
                            LengthOfLowerLimit = LowerLimitCurrentFreqBandAttenuatorBandCalDat.LengthOfInflectionPoints;
                            ArrayList ArraylistTGLCalFreq = new ArrayList();

                            //the length of upper limit and lower limit should be same
                            if (LengthOfUpperLimit == LengthOfLowerLimit)
                            {
                                InflectionPoint[] UpperLimitinflectionPoints = ((InflectionPoint[])UpperLimitCurrentFreqBandAttenuatorBandCalDat.InflectionPoints.ToArray(typeof(InflectionPoint)));
                                InflectionPoint[] LowerLimitinflectionPoints = ((InflectionPoint[])LowerLimitCurrentFreqBandAttenuatorBandCalDat.InflectionPoints.ToArray(typeof(InflectionPoint)));
                                // Copies each shared frequency into ArraylistTGLCalFreq. The first
                                // index where the two limits disagree throws.
                                for (uint n = 0; n < LengthOfUpperLimit; n++)
                                {
                                    //the frequency value in inflection points should be same
                                    if (UpperLimitinflectionPoints[n].Frequency == LowerLimitinflectionPoints[n].Frequency)
                                    {
                                        ArraylistTGLCalFreq.Add(UpperLimitinflectionPoints[n].Frequency);
                                    }
                                    else
                                    {
                                        throw new Exception("TrackingGeneratorLite::InitializeFullSweep(): Cal data of upper/lower limit has different frequency value");
                                    }
                                }
                            }
                            else
                            {
                                throw new Exception("TrackingGeneratorLite::InitializeFullSweep(): Cal data of upper/lower limit has different length");
                            }
                            //sort out frequency value used in segment
                            foreach (var result in ((double[])ArraylistTGLCalFreq.ToArray(typeof(double))))
                            {
                                // The strict bounds stop a table frequency equal to the start or
                                // the stop from making a zero-width piece. Example: start 100,
                                // stop 300 and table 50, 150, 250, 350 give the cut list 100, 150,
                                // 250, 300, which makes three pieces.
                                if (result > FrequencyStart && result < FrequencyStop)
                                    ArraylistInflectionPoints.Add(result);//add value
                            }

                            ArraylistInflectionPoints.Add(FrequencyStop);//add stop
                            double[] Inflectionpoints;
                            // The array always holds at least the start and the stop, so the
                            // cutting loop runs at least once.
                            Inflectionpoints = (double[])ArraylistInflectionPoints.ToArray(typeof(double));

                            //split segment
                            for (int index = 0; index < Inflectionpoints.Length - 1; index++)
                            {
                                // Each adjacent pair of cut frequencies is one piece, so a cut
                                // list of n values gives n - 1 pieces, indexed from 0.
                                double start_freq = Inflectionpoints[index];
                                double stop_freq = Inflectionpoints[index + 1];

                                // The piece copies the RF, state and sweep flags from the parent
                                // segment it is cut from, and gets its own start, stop and span.
                                InternalTGSegment tg_split_segment = new InternalTGSegment();
                                tg_split_segment.InternalTGRFOn = Current_InternalTGSegment.InternalTGRFOn;
                                tg_split_segment.InternalTGState = Current_InternalTGSegment.InternalTGState;
                                tg_split_segment.InternalTGFrequencySweepState = Current_InternalTGSegment.InternalTGFrequencySweepState;
                                tg_split_segment.InternalTGFrequencyStart = start_freq;
                                tg_split_segment.InternalTGFrequencyStop = stop_freq;
                                tg_split_segment.InternalTGFrequencySpan = stop_freq - start_freq;
                                tg_split_segment.InternalTGAmplitudeSweepState = Current_InternalTGSegment.InternalTGAmplitudeSweepState;
                                //there will be amplitude sweep or not
                                if (tg_split_segment.InternalTGAmplitudeSweepState)
                                {
                                    // With an amplitude sweep, both ends of the piece are read off
                                    // the straight line from the parent's start amplitude to its
                                    // stop amplitude. Example: a parent over 100 to 300 with
                                    // amplitude -10 to 0. The piece 100 to 150 gets -10 + 0 ×
                                    // 10/200 = -10 and -10 + 50 × 10/200 = -7.5. The next piece
                                    // then starts at -7.5, so the ramp stays continuous across
                                    // pieces.
                                    tg_split_segment.InternalTGAmplitudeStart = Current_InternalTGSegment.InternalTGAmplitudeStart
                                        + (tg_split_segment.InternalTGFrequencyStart - Current_InternalTGSegment.InternalTGFrequencyStart)
                                        * (Current_InternalTGSegment.InternalTGAmplitudeStop - Current_InternalTGSegment.InternalTGAmplitudeStart)
                                        / (Current_InternalTGSegment.InternalTGFrequencyStop - Current_InternalTGSegment.InternalTGFrequencyStart);

                                    tg_split_segment.InternalTGAmplitudeStop = Current_InternalTGSegment.InternalTGAmplitudeStart
                                        + (tg_split_segment.InternalTGFrequencyStop - Current_InternalTGSegment.InternalTGFrequencyStart)
                                        * (Current_InternalTGSegment.InternalTGAmplitudeStop - Current_InternalTGSegment.InternalTGAmplitudeStart)
                                        / (Current_InternalTGSegment.InternalTGFrequencyStop - Current_InternalTGSegment.InternalTGFrequencyStart);
                                }
                                else
                                {
                                    //start/stop amplitude will be same as original segment
                                    tg_split_segment.InternalTGAmplitudeStart = Current_InternalTGSegment.InternalTGAmplitudeStart;
                                    // Without an amplitude sweep, every piece carries the parent's
                                    // own start and stop amplitudes unchanged.
                                    tg_split_segment.InternalTGAmplitudeStop = Current_InternalTGSegment.InternalTGAmplitudeStop;
                                }

                                // The span is stored as a magnitude, so a falling ramp still has a
                                // positive span.
                                tg_split_segment.InternalTGAmplitudeSpan = Math.Abs(tg_split_segment.InternalTGAmplitudeStop - tg_split_segment.InternalTGAmplitudeStart);

                                //sweeptime/buckets/clocktotal/clocknumber will be computed according to proportion with frequency change
                                tg_split_segment.InternalTGSweepTime = Current_InternalTGSegment.InternalTGSweepTime
                                    * (tg_split_segment.InternalTGFrequencyStop - tg_split_segment.InternalTGFrequencyStart)
                                    / (Current_InternalTGSegment.InternalTGFrequencyStop - Current_InternalTGSegment.InternalTGFrequencyStart);

                                // Sweep time and buckets are shared out by the piece's fraction of
                                // the parent's frequency range. Example: sweep time 0.2 and 401
                                // buckets over 100 to 300. The piece 100 to 150 takes 0.2 × 50/200
                                // = 0.05 and 401 × 50/200 = 100.25 buckets, which the cast
                                // truncates to 100. The bucket counts of the pieces can therefore
                                // add up to less than the parent's.
                                tg_split_segment.InternalTGBuckets = (int)(Current_InternalTGSegment.InternalTGBuckets
                                    * (tg_split_segment.InternalTGFrequencyStop - tg_split_segment.InternalTGFrequencyStart)
                                    / (Current_InternalTGSegment.InternalTGFrequencyStop - Current_InternalTGSegment.InternalTGFrequencyStart));

                                // The clock total is sweep time times InternalTGClock, truncated
                                // toward zero by the cast. The clock number is requested from the
                                // piece only after its clock total and sweep time are set.
                                tg_split_segment.InternalTGClockTotal = (ulong)(tg_split_segment.InternalTGSweepTime * tg_split_segment.InternalTGClock);
                                tg_split_segment.InternalTGClockNumber = tg_split_segment.GetInternalTGClockNumber();
                                // Both bands are copied from the parent, so every piece carries
                                // the same band pair as the tables used to cut it.
                                tg_split_segment.InternalTGFrequencyBand = Current_InternalTGSegment.InternalTGFrequencyBand;
                                tg_split_segment.InternalTGAttenuatorBand = Current_InternalTGSegment.InternalTGAttenuatorBand;

                                #region Get Useful Cal Data

                                //the length of upper/lower Inflection points should be same
                                if (UpperLimitCurrentFreqBandAttenuatorBandCalDat.LengthOfInflectionPoints
                                    == LowerLimitCurrentFreqBandAttenuatorBandCalDat.LengthOfInflectionPoints)
                                {
                                    // IfUsefulSet turns true once a start point has been added,
                                    // and IfUsefulEnd once a stop point has been added. Between
                                    // them they let this loop add at most two points to each limit
                                    // list of the piece.
                                    bool IfUsefulSet = false;
                                    bool IfUsefulEnd = false;

                                    InflectionPoint[] UpperLimitinflectionPoints = ((InflectionPoint[])UpperLimitCurrentFreqBandAttenuatorBandCalDat.InflectionPoints.ToArray(typeof(InflectionPoint)));
                                    InflectionPoint[] LowerLimitinflectionPoints = ((InflectionPoint[])LowerLimitCurrentFreqBandAttenuatorBandCalDat.InflectionPoints.ToArray(typeof(InflectionPoint)));

                                    //the data of two limit should be same
                                    if (UpperLimitinflectionPoints.Length == LowerLimitinflectionPoints.Length)
                                    {
                                        // Walks the tables in order. Unlike the earlier check,
                                        // this one throws at any index where the two limits differ
                                        // in frequency or in attenuator value.
                                        for (int i_count = 0; i_count < UpperLimitinflectionPoints.Length; i_count++)
                                        {
                                            //the frequency and attenudator value should be same
                                            if (UpperLimitinflectionPoints[i_count].Frequency == LowerLimitinflectionPoints[i_count].Frequency
                                                && UpperLimitinflectionPoints[i_count].AttenuatorValue == LowerLimitinflectionPoints[i_count].AttenuatorValue)
                                            {
                                                // Runs only for a piece that starts below the first
                                                // table frequency. It makes a point at the piece's
                                                // start with the first table point's attenuator, DAC
                                                // and amplitude values. Example: table 150, 250 and
                                                // piece 100 to 150 give points 100 (values copied
                                                // from 150) and then 150. It sets IfUsefulSet, so
                                                // the start block below is skipped at index 0.
                                                if (i_count == 0 && !IfUsefulSet && !IfUsefulEnd
                                                    && tg_split_segment.InternalTGFrequencyStart < UpperLimitinflectionPoints[i_count].Frequency)
                                                    //the first segment.deal with not normal case of proper segment which is NOT inflection point 
                                                {
                                                    IfUsefulSet = true;
                                                    InflectionPoint InflectionPoint_start_upper = new InflectionPoint();
                                                    InflectionPoint InflectionPoint_start_lower = new InflectionPoint();

                                                    InflectionPoint_start_upper.Frequency = tg_split_segment.InternalTGFrequencyStart;
                                                    InflectionPoint_start_upper.AttenuatorValue = UpperLimitinflectionPoints[i_count].AttenuatorValue;
                                                    InflectionPoint_start_upper.DACValue = UpperLimitinflectionPoints[i_count].DACValue;
                                                    InflectionPoint_start_upper.Amplitude = UpperLimitinflectionPoints[i_count].Amplitude;

                                                    InflectionPoint_start_lower.Frequency = tg_split_segment.InternalTGFrequencyStart;
                                                    InflectionPoint_start_lower.AttenuatorValue = LowerLimitinflectionPoints[i_count].AttenuatorValue;
                                                    InflectionPoint_start_lower.DACValue = LowerLimitinflectionPoints[i_count].DACValue;
                                                    InflectionPoint_start_lower.Amplitude = LowerLimitinflectionPoints[i_count].Amplitude;

                                                    tg_split_segment.UpperLimitCalData.Add(InflectionPoint_start_upper);
                                                    tg_split_segment.LowerLimitCalData.Add(InflectionPoint_start_lower);
                                                }

                                                // Picks the start point from the first table
                                                // frequency at or above the piece's start. The block
                                                // above already handles index 0 when its frequency
                                                // is higher, so i_count - 1 here is never below 0.
                                                if (!IfUsefulSet && !IfUsefulEnd
                                                    && UpperLimitinflectionPoints[i_count].Frequency >= tg_split_segment.InternalTGFrequencyStart)//set start
                                                {
                                                    IfUsefulSet = true;
                                                    if (UpperLimitinflectionPoints[i_count].Frequency > tg_split_segment.InternalTGFrequencyStart)
                                                        //use previous point with another normal split segment
                                                    {
                                                        // The table point lies past the start, so the point
                                                        // before it brackets the start. Example: with table
                                                        // 50, 150, 250, 350 and piece 100 to 150, index 1
                                                        // (150) is the first at or above 100, so the point
                                                        // at 50 is added.
                                                        tg_split_segment.UpperLimitCalData.Add(UpperLimitinflectionPoints[i_count - 1]);
                                                        tg_split_segment.LowerLimitCalData.Add(LowerLimitinflectionPoints[i_count - 1]);
                                                    }
                                                    //or use current normal split segment
                                                    else
                                                    {
                                                        // A table point exactly at the start is used as the
                                                        // start point itself.
                                                        tg_split_segment.UpperLimitCalData.Add(UpperLimitinflectionPoints[i_count]);
                                                        tg_split_segment.LowerLimitCalData.Add(LowerLimitinflectionPoints[i_count]);
                                                    }
                                                }

                                                // The first table point at or above the piece's stop
                                                // closes the list. This can run in the same pass as
                                                // the start block: for the piece 100 to 150 above,
                                                // index 1 adds 50 as the start and 150 as the end,
                                                // giving 50, 150.
                                                if (IfUsefulSet && !IfUsefulEnd
                                                    && UpperLimitinflectionPoints[i_count].Frequency >= tg_split_segment.InternalTGFrequencyStop)//set stop
                                                {
                                                    IfUsefulEnd = true;
                                                    tg_split_segment.UpperLimitCalData.Add(UpperLimitinflectionPoints[i_count]);
                                                    tg_split_segment.LowerLimitCalData.Add(LowerLimitinflectionPoints[i_count]);
                                                }

                                                // Runs only for a piece that ends past the last
                                                // table frequency. It makes a point at the piece's
                                                // stop with the last table point's values. Example:
                                                // table 150, 250 and piece 250 to 300 give 250 and
                                                // then 300 (values copied from 250).
                                                if (i_count == UpperLimitinflectionPoints.Length - 1 && IfUsefulSet && !IfUsefulEnd
                                                    && tg_split_segment.InternalTGFrequencyStop > UpperLimitinflectionPoints[i_count].Frequency)
                                                    //the last segment.deal with not normal case of proper segment which is NOT inflection point 
                                                {
                                                    IfUsefulEnd = true;
                                                    InflectionPoint InflectionPoint_end_upper = new InflectionPoint();
                                                    InflectionPoint InflectionPoint_end_lower = new InflectionPoint();

                                                    InflectionPoint_end_upper.Frequency = tg_split_segment.InternalTGFrequencyStop;
                                                    InflectionPoint_end_upper.AttenuatorValue = UpperLimitinflectionPoints[i_count].AttenuatorValue;
                                                    InflectionPoint_end_upper.DACValue = UpperLimitinflectionPoints[i_count].DACValue;
                                                    InflectionPoint_end_upper.Amplitude = UpperLimitinflectionPoints[i_count].Amplitude;

                                                    InflectionPoint_end_lower.Frequency = tg_split_segment.InternalTGFrequencyStop;
                                                    InflectionPoint_end_lower.AttenuatorValue = LowerLimitinflectionPoints[i_count].AttenuatorValue;
                                                    InflectionPoint_end_lower.DACValue = LowerLimitinflectionPoints[i_count].DACValue;
                                                    InflectionPoint_end_lower.Amplitude = LowerLimitinflectionPoints[i_count].Amplitude;

                                                    tg_split_segment.UpperLimitCalData.Add(InflectionPoint_end_upper);
                                                    tg_split_segment.LowerLimitCalData.Add(InflectionPoint_end_lower);
                                                }
                                            }

                                            else
                                            {
                                                throw new Exception("TrackingGeneratorLite::InitializeFullSweep(): Cal data of upper/lower limit has different frequency/attenuator value when getting useful data");
                                            }
                                        }
                                    }
                                    else
                                    {
                                        throw new Exception("TrackingGeneratorLite::InitializeFullSweep():Cal data of upper/lower limit has different length when getting useful data");
                                    }
                                }
                                else
                                {
                                    throw new Exception("TrackingGeneratorLite::InitializeFullSweep(): Cal data of upper/lower limit has different length");
                                }

                                #endregion

                                // Apply runs only after the piece's calibration points, clocks and
                                // bands are set. The attenuator and ALC start read just below are
                                // the values the piece holds after Apply.
                                tg_split_segment.Apply(InternalTGTemperatureGainSwitch, TGTemperatureCoefficientOfCurrent);
                                // Every piece overwrites this, so after the loop the parent holds
                                // the last piece's attenuator.
                                Current_InternalTGSegment.InternalTGAttenuator = tg_split_segment.InternalTGAttenuator;
                                if (index == 0)//the first segment
                                {
                                    // Only the first piece sets the parent's ALC start, so the
                                    // parent starts where its first piece starts.
                                    Current_InternalTGSegment.InternalTGALCStart = tg_split_segment.InternalTGALCStart;
                                }

                                //the last segment.should set last and counter
                                if (index == (Inflectionpoints.Length - 2))
                                {
                                    // Marks the group's last piece. Its counter is the number of
                                    // pieces, which is the cut list length minus one (3 in the
                                    // example above). Its group clock total is the parent's own
                                    // clock total, not a sum of the pieces' truncated totals.
                                    tg_split_segment.InternalTGLastSegment = true;
                                    tg_split_segment.InternalTGSegmentCounter = Inflectionpoints.Length - 1;//the knowledge of manuel
                                    tg_split_segment.InternalTGSegmentClockTotal = Current_InternalTGSegment.InternalTGClockTotal;
                                }

                                //lock band
                                if (InternalTGBandLock != -1)
                                {
                                    // A band lock other than -1 overrides the band of every piece.
                                    // It is applied after Apply, so Apply runs with the band of
                                    // the chosen tables.
                                    tg_split_segment.InternalTGFrequencyBand = (TrackingGeneratorEnums.FrequencyBandEnum)InternalTGBandLock;
                                }

                                // Pieces are appended in cut order, from start to stop.
                                listInternalTGSegments.Add(tg_split_segment);
                            }
                        }
                        else//not
                        {
                            //thers will be no inflection point,so we just need one segment
                            InternalTGSegment tg_internalTGSegment = new InternalTGSegment();
                            tg_internalTGSegment = Current_InternalTGSegment;
                            //go through whole sweep range and find useful data

                            #region Get Useful Cal Data

                            if (UpperLimitCurrentFreqBandAttenuatorBandCalDat.LengthOfInflectionPoints
                                == LowerLimitCurrentFreqBandAttenuatorBandCalDat.LengthOfInflectionPoints)
                            {
                                // The fixed segment gets its points in one pass, as a swept piece
                                // does, but no point is ever made at its stop.
                                bool IfUsefulSet = false;
                                bool IfUsefulEnd = false;

                                InflectionPoint[] UpperLimitinflectionPoints = ((InflectionPoint[])UpperLimitCurrentFreqBandAttenuatorBandCalDat.InflectionPoints.ToArray(typeof(InflectionPoint)));
                                InflectionPoint[] LowerLimitinflectionPoints = ((InflectionPoint[])LowerLimitCurrentFreqBandAttenuatorBandCalDat.InflectionPoints.ToArray(typeof(InflectionPoint)));

                                if (UpperLimitinflectionPoints.Length == LowerLimitinflectionPoints.Length)
                                {
                                    //just find data in segment rang
                                    for (int i_count = 0; i_count < UpperLimitinflectionPoints.Length; i_count++)
                                    {
                                        if (UpperLimitinflectionPoints[i_count].Frequency == LowerLimitinflectionPoints[i_count].Frequency
                                         && UpperLimitinflectionPoints[i_count].AttenuatorValue == LowerLimitinflectionPoints[i_count].AttenuatorValue)
                                        {
                                            // The start point is chosen the same way as for swept
                                            // pieces: the first point at or above the start, or
                                            // the point before it if that first point lies past
                                            // the start. A start below the table takes the first
                                            // point's values at the start; a range above the table
                                            // can leave one or both limits without a point.
                                            if (!IfUsefulSet && !IfUsefulEnd
                                                && UpperLimitinflectionPoints[i_count].Frequency >= tg_internalTGSegment.InternalTGFrequencyStart)
                                            {
                                                IfUsefulSet = true;
                                                if (i_count == 0 && UpperLimitinflectionPoints[i_count].Frequency > tg_internalTGSegment.InternalTGFrequencyStart)
                                                {
                                                    tg_internalTGSegment.UpperLimitCalData.Add(new InflectionPoint { Frequency = tg_internalTGSegment.InternalTGFrequencyStart,
                                                        AttenuatorValue = UpperLimitinflectionPoints[i_count].AttenuatorValue, DACValue = UpperLimitinflectionPoints[i_count].DACValue, Amplitude = UpperLimitinflectionPoints[i_count].Amplitude });
                                                    tg_internalTGSegment.LowerLimitCalData.Add(new InflectionPoint { Frequency = tg_internalTGSegment.InternalTGFrequencyStart,
                                                        AttenuatorValue = LowerLimitinflectionPoints[i_count].AttenuatorValue, DACValue = LowerLimitinflectionPoints[i_count].DACValue, Amplitude = LowerLimitinflectionPoints[i_count].Amplitude });
                                                }
                                                else if (UpperLimitinflectionPoints[i_count].Frequency > tg_internalTGSegment.InternalTGFrequencyStart)
                                                {
                                                    // i_count is above 0 here, because a higher
                                                    // frequency at index 0 takes the branch above. The
                                                    // point before the first higher one brackets the
                                                    // start.
                                                    tg_internalTGSegment.UpperLimitCalData.Add(UpperLimitinflectionPoints[i_count - 1]);
                                                    tg_internalTGSegment.LowerLimitCalData.Add(LowerLimitinflectionPoints[i_count - 1]);
                                                }
                                                else
                                                {
                                                    tg_internalTGSegment.UpperLimitCalData.Add(UpperLimitinflectionPoints[i_count]);
                                                    tg_internalTGSegment.LowerLimitCalData.Add(LowerLimitinflectionPoints[i_count]);
                                                }
                                            }

                                            // The stop side takes the first table point at or
                                            // above the stop, and adds it only if it lies strictly
                                            // past the stop. Example: a fixed 150 with table 50,
                                            // 150, 250: index 1 adds 150 as the start and ends the
                                            // search with nothing more, so each list holds only
                                            // 150. A fixed 200 gives 150 and then 250.
                                            if (IfUsefulSet && !IfUsefulEnd
                                                && UpperLimitinflectionPoints[i_count].Frequency >= tg_internalTGSegment.InternalTGFrequencyStop)
                                            {
                                                IfUsefulEnd = true;
                                                if (UpperLimitinflectionPoints[i_count].Frequency > tg_internalTGSegment.InternalTGFrequencyStop)
                                                {
                                                    tg_internalTGSegment.UpperLimitCalData.Add(UpperLimitinflectionPoints[i_count]);
                                                    tg_internalTGSegment.LowerLimitCalData.Add(LowerLimitinflectionPoints[i_count]);
                                                }
                                            }
                                        }

                                        else
                                        {
                                            throw new Exception("TrackingGeneratorLite::InitializeFullSweep(): Cal data of upper/lower limit has different frequency/attenuator value when getting useful data");
                                        }
                                    }
                                }
                                else
                                {
                                    throw new Exception("TrackingGeneratorLite::InitializeFullSweep(): Cal data of upper/lower limit has different length when getting useful data");
                                }
                            }
                            else
                            {
                                throw new Exception("TrackingGeneratorLite::InitializeFullSweep(): Cal data of upper/lower limit has different length");
                            }

                            #endregion

                            //compute sweeptime/amplitude proportion to add lead delay
                            if (tg_internalTGSegment.InternalTGAmplitudeSpan != 0)
                            {
                                // With a nonzero amplitude span, both amplitude ends are pushed
                                // outward by LeadDelaySecs at the ramp's rate, and the sweep time
                                // grows by two lead delays, so the slope stays the same. Example:
                                // -10 to 0 over 0.1 s with a lead delay of 0.01 s. The rate is 100
                                // per second, so the start becomes -11 and the stop 1, the span 12
                                // and the sweep time 0.12. A falling ramp moves the same distance
                                // the other way.
                                if (tg_internalTGSegment.InternalTGAmplitudeStart > tg_internalTGSegment.InternalTGAmplitudeStop)
                                {
                                    tg_internalTGSegment.InternalTGAmplitudeStop = tg_internalTGSegment.InternalTGAmplitudeStop
                                        - segment.LeadDelaySecs * (tg_internalTGSegment.InternalTGAmplitudeSpan / tg_internalTGSegment.InternalTGSweepTime);
                                    tg_internalTGSegment.InternalTGAmplitudeStart = tg_internalTGSegment.InternalTGAmplitudeStart
                                        + segment.LeadDelaySecs * (tg_internalTGSegment.InternalTGAmplitudeSpan / tg_internalTGSegment.InternalTGSweepTime);
                                }
                                else
                                {
                                    tg_internalTGSegment.InternalTGAmplitudeStop = tg_internalTGSegment.InternalTGAmplitudeStop
                                        + segment.LeadDelaySecs * (tg_internalTGSegment.InternalTGAmplitudeSpan / tg_internalTGSegment.InternalTGSweepTime);
                                    tg_internalTGSegment.InternalTGAmplitudeStart = tg_internalTGSegment.InternalTGAmplitudeStart
                                        - segment.LeadDelaySecs * (tg_internalTGSegment.InternalTGAmplitudeSpan / tg_internalTGSegment.InternalTGSweepTime);
                                }

                                // Recomputed only after both ends have moved, because both shifts
                                // above use the old span.
                                tg_internalTGSegment.InternalTGAmplitudeSpan = Math.Abs(tg_internalTGSegment.InternalTGAmplitudeStop - tg_internalTGSegment.InternalTGAmplitudeStart);

                                tg_internalTGSegment.InternalTGSweepTime = segment.LeadDelaySecs + tg_internalTGSegment.InternalTGSweepTime + segment.LeadDelaySecs;
                                // Clock total and clock number are rebuilt from the longer sweep
                                // time, with the same truncation as for swept pieces.
                                tg_internalTGSegment.InternalTGClockTotal = (ulong)(tg_internalTGSegment.InternalTGSweepTime * tg_internalTGSegment.InternalTGClock);
                                tg_internalTGSegment.InternalTGClockNumber = tg_internalTGSegment.GetInternalTGClockNumber();
                            }

                            // Apply sees the widened amplitude range and the longer sweep time.
                            tg_internalTGSegment.Apply(InternalTGTemperatureGainSwitch, TGTemperatureCoefficientOfCurrent);
                            Current_InternalTGSegment.InternalTGAttenuator = tg_internalTGSegment.InternalTGAttenuator;

                            // A fixed segment is a group of one: it is its own last segment, its
                            // counter is 1, and its group clock total equals its own clock total.
                            tg_internalTGSegment.InternalTGLastSegment = true;//IMPORTANT
                            tg_internalTGSegment.InternalTGSegmentCounter = 1;//IMPORTANT
                            tg_internalTGSegment.InternalTGSegmentClockTotal = tg_internalTGSegment.InternalTGClockTotal;

                            // The band lock overrides here too, after Apply.
                            if (InternalTGBandLock != -1)
                            {
                                tg_internalTGSegment.InternalTGFrequencyBand = (TrackingGeneratorEnums.FrequencyBandEnum)InternalTGBandLock;
                            }

                            // The parent's ALC start follows the segment's value after Apply.
                            Current_InternalTGSegment.InternalTGALCStart = tg_internalTGSegment.InternalTGALCStart;

                            listInternalTGSegments.Add(tg_internalTGSegment);
                        }
                    }
                }

                // The collected segments become the array handed to the controller. Merging below
                // changes entries in place and never removes any, so a merged-away entry is still
                // written, with zero clocks.
                internalTGSegments = (InternalTGSegment[])listInternalTGSegments.ToArray(typeof(InternalTGSegment));

                for (int i = 0; i < internalTGSegments.Length; i++)
                {
                    if (first)
                    {
                        first = false;
                        InternalTGRFOn = internalTGSegments[i].InternalTGRFOn;
                        // Band, attenuator and ALC level are set only when the first segment is
                        // both on and RF on. Otherwise only InternalTGRFOn is updated from it.
                        if ((internalTGSegments[i].InternalTGState) && (internalTGSegments[i].InternalTGRFOn))
                        {
                            if (InternalTGBandLock != -1)
                            {
                                FrequencyBand = (TrackingGeneratorEnums.FrequencyBandEnum)InternalTGBandLock;
                            }
                            else
                            {
                                FrequencyBand = internalTGSegments[i].InternalTGFrequencyBand;
                            }
                            AttenuatorValue = internalTGSegments[i].InternalTGAttenuator;
                            ALCLevelDacValue = internalTGSegments[i].InternalTGALCStart;
                        }
                    }
                    // An entry with fewer than 50 clocks and a nonzero sweep time is joined to a
                    // neighbour. An entry with zero sweep time is left alone even when it has no
                    // clocks.
                    if ((internalTGSegments[i].InternalTGClockTotal < 50)
                        && (internalTGSegments[i].InternalTGSweepTime != 0.0))
                    {
                        if (!internalTGSegments[i].InternalTGLastSegment)
                        {
                            // Not the last of its group, so the entry is folded into the next one,
                            // which takes its start and its clocks. The next entry may still be
                            // short and is folded again on the next pass. Example: clock totals
                            // 20, 20, 100 in a group of three. The first 20 joins the second,
                            // giving 40 and counter 2; then 40 joins the third, giving 140 and
                            // counter 1.
                            this.RebuildTGSegment(internalTGSegments[i], internalTGSegments[i + 1]);
                            // Searches forward for the first entry marked last, which ends the
                            // current group, and lowers its counter by one.
                            for (int j = i + 1; j < internalTGSegments.Length; j++)
                            {
                                if (internalTGSegments[j].InternalTGLastSegment)
                                {
                                    internalTGSegments[j].InternalTGSegmentCounter--;
                                    break;
                                }
                            }
                        }
                        else if (i > 0)
                        {
                            // A short last segment is paired with the segment before it. Its own
                            // counter is lowered, and the previous segment's clock total is set to
                            // 0. A short last segment with no segment before it in the array is
                            // left as it is.
                            this.RebuildTGSegment(internalTGSegments[i - 1], internalTGSegments[i]);
                            internalTGSegments[i].InternalTGSegmentCounter--;
                            internalTGSegments[i - 1].InternalTGClockTotal = 0;
                        }
                    }
                }

                // The tables are written only after every segment has been cut, given its
                // calibration points and merged, in array order.
                this.ProgramTGController(internalTGSegments);

            }
            catch (Exception)
            {
                throw;
            }


        }


        /// <summary>
        /// Joins a segment too short for the controller to its neighbour: second takes over
        /// first's start (frequency, amplitude and ALC start), sweep time, buckets and clocks, and
        /// its clock number and ALC step are worked out again over the joined clocks as
        /// InternalTGSegment.Apply does. first is left with no clocks, so the controller passes
        /// over it.
        /// </summary>
        private void RebuildTGSegment(InternalTGSegment first, InternalTGSegment second)
        {
            // second keeps its own stop values and takes first's start, so the joined segment
            // spans from first's start to second's stop.
            second.InternalTGFrequencyStart = first.InternalTGFrequencyStart;
            second.InternalTGFrequencySpan = second.InternalTGFrequencyStop - second.InternalTGFrequencyStart;
            second.InternalTGAmplitudeStart = first.InternalTGAmplitudeStart;
            second.InternalTGAmplitudeSpan = Math.Abs(second.InternalTGAmplitudeStop - second.InternalTGAmplitudeStart);
            second.InternalTGALCStart = first.InternalTGALCStart;
            // Sweep times, buckets and clock totals of the two are added.
            second.InternalTGSweepTime = first.InternalTGSweepTime + second.InternalTGSweepTime;
            second.InternalTGBuckets = first.InternalTGBuckets + second.InternalTGBuckets;
            second.InternalTGClockTotal = first.InternalTGClockTotal + second.InternalTGClockTotal;
            // The clock number is requested only after the joined clock total and sweep time are
            // set.
            second.InternalTGClockNumber = second.GetInternalTGClockNumber();
            // 12 fractional bits per clock; a rising ramp is marked by bit 24.
            int alcStep = (second.InternalTGClockNumber != 0)
                ? (int)(((second.InternalTGALCStop - second.InternalTGALCStart) << 12) / second.InternalTGClockNumber) : 0;
            // Example: ALC start 1000, ALC stop 1100 and clock number 400 give (100 << 12) / 400 =
            // 1024. That is positive, so the stored step is 1024 | 16777216 = 16778240. A stop of
            // 900 gives -1024, stored as 1024 with bit 24 clear. A clock number of 0 stores 0.
            second.InternalTGALCStep = (alcStep <= 0) ? Math.Abs(alcStep) : (alcStep | (1 << 24));

            first.InternalTGClockTotal = 0;
            first.InternalTGClockNumber = 0;
        }

        /// <summary>
        /// Loads the TG controller's segment table: element i of each table latch takes segment i
        /// (ALC start and step, clock number, clock step and clock total, and, on the last segment
        /// of a group, the group's clock total and segment count).
        /// </summary>
        private void ProgramTGController(InternalTGSegment[] internalTGSegments)
        {
            // One table entry per segment, including entries left with zero clocks by merging.
            int count = internalTGSegments.Length;
            uint[] alcStart = new uint[count];
            uint[] alcStep = new uint[count];
            uint[] clockNumber = new uint[count];
            uint[] clockStep = new uint[count];
            ulong[] clockTotal = new ulong[count];
            ulong[] segmentClockTotal = new ulong[count];
            uint[] segmentCounter = new uint[count];
            for (int i = 0; i < count; i++)
            {
                // Values are narrowed to 32-bit uint for these tables; only the clock total and
                // group clock total keep ulong.
                alcStart[i] = (uint)internalTGSegments[i].InternalTGALCStart;
                alcStep[i] = (uint)internalTGSegments[i].InternalTGALCStep;
                clockNumber[i] = (uint)internalTGSegments[i].InternalTGClockNumber;
                clockStep[i] = (uint)internalTGSegments[i].InternalTGClockStep;
                clockTotal[i] = internalTGSegments[i].InternalTGClockTotal;
                segmentClockTotal[i] = internalTGSegments[i].InternalTGSegmentClockTotal;
                segmentCounter[i] = (uint)internalTGSegments[i].InternalTGSegmentCounter;
            }
            // All seven latches are written with the same count, so each index describes the same
            // segment across the tables. The last argument is 0 in each call.
            ALCStartLatch.Set(count, alcStart, 0);
            ALCStepLatch.Set(count, alcStep, 0);
            ClockNumberLatch.Set(count, clockNumber, 0);
            ClockStepLatch.Set(count, clockStep, 0);
            ClockTotalLatch.Set(count, clockTotal, 0);
            SegmentClockTotalLatch.Set(count, segmentClockTotal, 0);
            SegmentCounterLatch.Set(count, segmentCounter, 0);
        }

        /// <summary>
        /// Nothing is done after a preview full sweep here.
        /// </summary>
        public override void PostPreviewFullSweep(SweepSegmentInfo[] segments)
        {
        }

        //override
       public override void StatusInterrupt(
			object obj,
			System.EventArgs ev)
		{
			// Acts only when some bits are enabled in m_SRQnMask and SRQStatus is nonzero;
			// otherwise the call returns without reading the register.
			if ((this.m_SRQnMask != 0) && (this.SRQStatus != 0))
			{
				// The register is read once, and every bit below is tested on this local copy.
				ushort Interrupt = InterruptRegister;	//read interrupt register
				
				// Bit value 1 gates all handling. It is tested before the mask is applied, so it
				// does not depend on m_SRQnMask.
				if ((Interrupt & 1) != 0)
				{
					// SRQ is turned off while the interrupt is handled and turned back on at the
					// end of this block.
					SRQ_EnableLatch.Set((ushort)0);
					Interrupt &= this.m_SRQnMask;	//mask out the disabled irqs

					// Bit value 4: clear it and enable bit value 2 as the next interrupt.
					if ((Interrupt & 4) != 0)
					{
						this.InterruptClear = 4;
						this.InterruptEnableMask = 2;   
					}
					// Bit value 2: when the tracking generator and its RF are both on, the PLL is
					// set up again at VCOFrequency, and the code waits TGPLLSettleTime before
					// going on. The bit is then cleared and bit value 4 is enabled next. If both
					// bits are read at once, 4 is handled first and the enable mask ends at 4.
					if ((Interrupt & 2) != 0)
					{
						if (InternalTGState && InternalTGRFOn )
						{
							m_TrackingGeneratorFrequency.InitPLL(VCOFrequency);
							SystemTimer.Tarry(TGPLLSettleTime);
						}
						InterruptClear = 2;
						this.InterruptEnableMask = 4;   
					}

					SRQ_EnableLatch.Set((ushort)1);
				}
			}
		}
        
    }
}
