using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SCPILibrary;
using Agilent.PhysicsServices.CommonUtils.LogMessage;
using Agilent.SA.UICommon.Registry;
using static HADS.Synthesizer;

using Agilent.PhysicsServices.SA120PhysicsServices.Alignment.Support;
using HADS.SigAcq;
using PreselectorMixerState = HADS.SigAcq.SoftwarePreselectionConfig.PreselectorMixerState;

namespace HADS
{
	/// <summary>
	/// Summary description for BandBreakInfo.
	/// </summary>
	public class BandBreakInfo : ICloneable
	{
		/// <summary>
		/// start frequency in current band
		/// </summary>
		public double Start;
		/// <summary>
		/// stop freqency in current band
		/// </summary>
		public double Stop;
		/// <summary>
		/// priority for current band
		/// </summary>
		public int Priority;

		/// <summary>
		/// Util for copy band break info.
		/// </summary>
		/// <returns>cloned objetc</returns>
		public object Clone()
		{
			// MemberwiseClone is enough here because every field is a value type.
			return this.MemberwiseClone();
		}

        public enum BBInfoData
        {
            /// <summary>
    	    /// data end index in srtucture
    	    /// </summary>
    	    StartField,
            StopField,
            PriorityField,
            /// <summary>
            /// number of element in a structure
            /// </summary>
            ElementCount
        }
	}

	/// <summary>
	/// This class is used to operate any item related to band break
    /// addresses hardware component for frequency setting and translator 
    /// for band breaks
    /// and for capablities
	/// </summary>
	public class CapabilityItem
	{
        /// <summary>
        /// property to hold frequency value
        /// </summary>
        public double Frequency { get; set; }
        /// <summary>
        /// property to hold carrier level
        /// </summary>
        public int Key {get;set;}

        /// <summary>
        /// data constructor
        /// </summary>
        /// <param name="freqIn"></param>
        /// <param name="keyIn"></param>
        public CapabilityItem(double freqIn, int keyIn)
        {
            Frequency = freqIn;
            Key = keyIn;
        }

        /// <summary>
        /// capablity item string construct
        /// </summary>
        /// <returns>string representation of frequency and key</returns>
        public override string ToString()
        {
            return string.Format("Freq={0:e},Key={1:d}", this.Frequency, this.Key);
        }
	}

    public class BandTableMapper
    {
        Dictionary<PreselectorMixerState, Tuple<Dictionary<int, BandBreakInfo>, InternalTableContainer>> m_BandTables;

        public BandTableMapper()
        {
            m_BandTables = new Dictionary<PreselectorMixerState, Tuple<Dictionary<int, BandBreakInfo>, InternalTableContainer>>();
        }

        public void Clear()
        {
            m_BandTables.Clear();
        }

        public int Count
        {
            get { return m_BandTables.Count; }
        }

        public Tuple<Dictionary<int, BandBreakInfo>, InternalTableContainer> this[PreselectorMixerState state]
        {
            get { return m_BandTables[state]; }
        }

        public void AddBand(PreselectorMixerState mixerState, Dictionary<int, BandBreakInfo> table, InternalTableContainer internalTable)
        {
            // A second entry for the same mixer state replaces the first instead of throwing.
            if (m_BandTables.ContainsKey(mixerState))
            {
                m_BandTables[mixerState] = new Tuple<Dictionary<int, BandBreakInfo>, InternalTableContainer>(table, internalTable);
            }
            else
            {
                m_BandTables.Add(mixerState, new Tuple<Dictionary<int, BandBreakInfo>, InternalTableContainer>(table, internalTable));
            }
        }

        /// <summary>
        /// Remaps the segment for the current shift using the normal mixer state as the reference.
        /// </summary>
        /// <param name="segment"></param>
        public void RemapSegment(SweepSegmentInfo segment, SoftwarePreselectionConfig config, double bucketWidth)
        {
            // Both the Normal table and the table for the current image shift must be present.
            // Otherwise nothing is remapped, and the segment passes only if its band index is not
            // already -1.
            if (m_BandTables.ContainsKey(PreselectorMixerState.Normal) && m_BandTables.ContainsKey(config.ImageShift))
            {
                Dictionary<int, BandBreakInfo> referenceTable = m_BandTables[PreselectorMixerState.Normal].Item1;
                Dictionary<int, BandBreakInfo> currentTable = m_BandTables[config.ImageShift].Item1;

                // Throws KeyNotFoundException when the segment's band index is missing from the
                // Normal table.
                BandBreakInfo referenceBandInfo = referenceTable[segment.BandBreakIndex];
                if (currentTable.ContainsKey(segment.BandBreakIndex))
                {
                    BandBreakInfo currentBandInfo = currentTable[segment.BandBreakIndex];
                    // If the band has identical limits under both shifts, the segment keeps its
                    // index and route.
                    if (referenceBandInfo.Start == currentBandInfo.Start && referenceBandInfo.Stop == currentBandInfo.Stop)
                    {
                        return;
                    }
                }


                segment.BandBreakIndex = -1; //default to a no band select

                //Store off the original frequency band route
                MixFreqBandRouteSelectEnum origRfBandRoute = segment.MixFreqBandRoute;

                // Bands are looked up by keys 0..Count-1, which assumes the current table's keys
                // are contiguous from 0.
                for (int bandIndex = 0; bandIndex < currentTable.Count; bandIndex++)
                {
                    BandBreakInfo currentBand = currentTable[bandIndex];

                    // The tests are tried in order of preference: whole reference band contained,
                    // then segment plus half a bucket on each side, then start only. A match stops
                    // the search only when the recomputed route equals the original; otherwise the
                    // last match is kept.
                    if (currentBand.Start <= referenceBandInfo.Start && currentBand.Stop >= referenceBandInfo.Stop)
                    {
                        // segment falls entirely within an LO band
                        segment.BandBreakIndex = bandIndex;
                        this.RemapFreqBandRoute(segment, m_BandTables[config.ImageShift].Item2);
                        if (origRfBandRoute == segment.MixFreqBandRoute)
                        {
                            //We found the band
                            break;
                        }
                    }
                    else if (currentBand.Start <= segment.StartFreq - bucketWidth / 2 && currentBand.Stop >= segment.StopFreq + bucketWidth / 2)
                    {
                        // segment falls within an LO band, (partially) outside of bucket range
                        segment.BandBreakIndex = bandIndex;
                        this.RemapFreqBandRoute(segment, m_BandTables[config.ImageShift].Item2);
                        if (origRfBandRoute == segment.MixFreqBandRoute)
                        {
                            //We found the band
                            break;
                        }
                    }
                    else if (currentBand.Start <= segment.StartFreq && currentBand.Stop >= segment.StartFreq)
                    {
                        // segment starts within LO band - consider this case last
                        segment.BandBreakIndex = bandIndex;
                        this.RemapFreqBandRoute(segment, m_BandTables[config.ImageShift].Item2);
                    }
                }
            }

            if (segment.BandBreakIndex == -1)
            {
                throw new Exception("Can not map to new software preselection band");
            }
        }

        private void RemapFreqBandRoute(SweepSegmentInfo segment, InternalTableContainer internalTable)
        {
            // Picks the lowest route whose last band index is at or above the segment's band
            // index. A route number not defined in the enum becomes InvalidBand.
            for (int mixFreqBandRouteSelect = 0; mixFreqBandRouteSelect <= internalTable.HighestFreqBand; mixFreqBandRouteSelect++)
            {
                if (segment.BandBreakIndex <= internalTable.LastIndexForRFBand(mixFreqBandRouteSelect))
                {
                    if (Enum.IsDefined(typeof(MixFreqBandRouteSelectEnum), (MixFreqBandRouteSelectEnum)mixFreqBandRouteSelect))
                    {
                        segment.MixFreqBandRoute = (MixFreqBandRouteSelectEnum)mixFreqBandRouteSelect;
                    }
                    else
                    {
                        segment.MixFreqBandRoute = MixFreqBandRouteSelectEnum.InvalidBand;
                    }
                    break;
                }
            }
        }
    }
}//End of namespace
