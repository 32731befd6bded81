using System;
using System.Collections.Generic;
using System.Text;

using Agilent.Physics.Timing;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    [CompensatorType(CompensatorAttributeType.CompensatorType.RFCompensator,
                     CompensatorAttributeType.CompensatorImplementationType.SoftwareCompensation)]

    public class DoublyCompensator : CompensatorHw
    {
        /// <summary>
        /// Frequencies below this value never get doubly data. The range buffer is clamped up to
        /// it, and the lookups and peak decisions return their empty results for any frequency
        /// under it.
        /// </summary>
        public const double MINDATAFREQ = 3.5e9;
        /// <summary>
        /// Search half-width around a frequency, in Hz. It is divided by the 10 MHz grid step, so
        /// 200e6 gives 20 table rows on each side. Index 4 of the enable cal file can replace it at
        /// run time.
        /// </summary>
        protected double m_SearchCorrectionFreqRange = 200e6;

        /// <summary>
        /// Cache of calibration rows keyed by (center frequency, band). Because two bands overlap
        /// in a transition region, the same frequency can hold one row per band.
        /// </summary>
        protected SortedDictionary<Tuple<double, int>, DoublyFlatnessCalRow> m_DoublyCompensations;
        protected double m_LowerFreq;
        protected double m_UpperFreq;

        protected double m_PreselMaxFreq;
        protected bool m_DoublyCorrectionEnabled;
        protected bool m_DoublyCalFlatnessOverride;
        protected bool m_DoublyCalForcePeakForCalibration;
        protected bool m_DoublyFlatnessDataCalibrated;
        protected bool m_DoublyFlatnessDataChanged;
        protected double m_SpanLimit;
        protected double m_AlignAgeLimit;
        protected double m_AdjustedAgeFreqLimit;
        protected double m_TuningUncertaintyFactor;
        protected double m_Ytf3dbFactor;
        protected double m_AmpUncertaintyLimit;
        protected Dictionary<int, Tuple<double, double>> m_BandBreaks;
        protected DoublyFlatnessCalFile m_MeasurementCalFile;
        protected BasicCalFile m_DcfBandBreaksCalFile;

        protected Ytf m_Preselector;

        public override bool CompensationState
        {
            get { return (m_DoublyCorrectionEnabled);}
            set { m_DoublyCorrectionEnabled = value; }
        }

        public bool DoublyCompensationEnabled
        {
            // The correction runs only when the data is calibrated and either the user enabled it
            // or the cal-file override is set. The override cannot force it on over uncalibrated
            // data.
            get { return ((m_DoublyCorrectionEnabled || m_DoublyCalFlatnessOverride) && m_DoublyFlatnessDataCalibrated); }
        }

        public bool InvalidData
        {
            // Set whenever the measurement cal file reports a change. It is cleared only by
            // GetDoublyCorrections when clearFlag is true.
            get { return m_DoublyFlatnessDataChanged; }
        }

        public DoublyCompensator()
            : base()
        {
            m_DoublyCorrectionEnabled = true;
            m_DoublyFlatnessDataCalibrated = false;
            m_DoublyCompensations = new SortedDictionary<Tuple<double, int>, DoublyFlatnessCalRow>();
        }

        public override void Bind(HardwareManager hwManager)
        {
            // Only the file lookups and event hookups happen here. Limits and the row cache are
            // read in Init, which therefore needs Bind to have run first.
            m_MeasurementCalFile = AlignDataFactory.Instance.GetCalFile("YtfDoublyFlatnessValues") as DoublyFlatnessCalFile;
            
            BasicCalFile tempFile = AlignDataFactory.Instance.GetCalFile("YtfDoublyCalibrated") as BasicCalFile;

            if(tempFile != null)
            {
                tempFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(EnabledCalFileChanged);
            }

            m_DcfBandBreaksCalFile = AlignDataFactory.Instance.GetCalFile("YtfDoublyCalBandBreaks") as BasicCalFile;

            if (m_DcfBandBreaksCalFile != null)
            {
                m_DcfBandBreaksCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(DcfBandBreaksCalFileChanged);
            }

            m_Preselector = hwManager.GetHardware("Preselector") as Ytf;
        }

        public override void Init()
        {
            BasicCalFile tempFile = AlignDataFactory.Instance.GetCalFile("YtfDoublyPeakLimits") as BasicCalFile;            
            // Limits are read from indices 1 to 6 of the peak-limits file. Init throws if that
            // file is missing, because the cast result is not checked for null.
            m_SpanLimit = tempFile[1];
            m_AlignAgeLimit = tempFile[2];
            m_AdjustedAgeFreqLimit = tempFile[3];
            m_TuningUncertaintyFactor = tempFile[4];
            m_Ytf3dbFactor = tempFile[5];
            m_AmpUncertaintyLimit = tempFile[6];

            m_MeasurementCalFile.ItemChanged += new DoublyFlatnessCalFile.ItemChangedEventHandler(YtfDoublyTuningCurveAlignFileChanged);

            // If we are a mmWave then use different maxFreq
            if (m_Preselector is mmWaveYtf)
            {
                m_PreselMaxFreq = 50e9;
            }
            else
            {
                m_PreselMaxFreq = 26.5e9;
            }

            // Replaces the cache with a copy of the cal file's frequency/band table, so the rows
            // loaded on demand later are added to this copy and not to the file's table.
            m_DoublyCompensations = new SortedDictionary<Tuple<double, int>, DoublyFlatnessCalRow>(m_MeasurementCalFile.GetFreqIndexTable());
        }

        /// <summary>
        /// Returns the doubly compensation for a specific point in the sweep
        /// </summary>
        /// <param name="freq">Frequency of the sweep point</param>
        /// <param name="usePeaking">Whether to use the peak or center gain</param>
        /// <param name="usePreselector">Whether preselector is on</param>
        /// <param name="doublyTable">Table with doubly data in it</param>
        /// <param name="band">Band to look the frequency up in</param>
        /// <returns>The doubly compensation</returns>
        public double GetDoublyCorrectionForPoint(double freq, bool usePeaking, bool usePreselector, DoublyFlatnessCalRow[] doublyTable, int band)
        {
            if (!usePreselector || doublyTable == null)
            {
                return 0.0;
            }

            int bestIdx = FindBestIndex(freq, doublyTable, band);

            if (bestIdx >= 0)
            {
                if (usePeaking)
                {
                    return doublyTable[bestIdx].PeakGain;
                }
                else
                {
                    return doublyTable[bestIdx].CenterGain;
                }
            }

            return 0.0;
        }

        /// <summary>
        /// Returns the doubly table that is associated with the passed in freqs
        /// </summary>
        /// <param name="startFreq">Start frequency of the sweep</param>
        /// <param name="stopFreq">Stop frequency of the sweep</param>
        /// <param name="usePreselector">Whether the preselector is on</param>
        /// <returns>Sorted array of doubly data relevant to the passed in frequencies</returns>
        public DoublyFlatnessCalRow[] GetDoublyCorrections(double startFreq, double stopFreq, bool usePreselector)
        {
            return GetDoublyCorrections(startFreq, stopFreq, usePreselector, false);
        }

        /// <summary>
        /// Returns the doubly table that is associated with the passed in freqs
        /// </summary>
        /// <param name="startFreq">Start frequency of the sweep</param>
        /// <param name="stopFreq">Stop frequency of the sweep</param>
        /// <param name="usePreselector">Whether the preselector is on</param>
        /// <returns>Sorted array of doubly data relevant to the passed in frequencies</returns>
        public DoublyFlatnessCalRow[] GetDoublyCorrections(double startFreq, double stopFreq, bool usePreselector, bool clearFlag)
        {
            DoublyFlatnessCalRow[] doublyTable = null;
            List<DoublyFlatnessCalRow> temp = null;

            // Returns null, not an empty array, when the preselector is off, the correction is
            // disabled, or the whole sweep lies below MINDATAFREQ. CalculateMinMaxBuffer also sets
            // m_LowerFreq and m_UpperFreq as a side effect.
            if (!usePreselector || !DoublyCompensationEnabled || !CalculateMinMaxBuffer(startFreq, stopFreq))
            {
                return doublyTable;
            }

            if (clearFlag)
            {
                m_DoublyFlatnessDataChanged = false;
            }

            temp = new List<DoublyFlatnessCalRow>();
            DoublyFlatnessCalRow tempRow;

            int[] bands;
            // Walks the buffered range on the 10 MHz grid. For example, a 5.00 to 5.10 GHz sweep
            // with the default buffer visits 4.80 to 5.30 GHz, which is 51 frequencies.
            for (double freq = m_LowerFreq; freq <= m_UpperFreq; freq += 1e7)
            {
                double roundFreq = freq;
                bands = FindBandsForFreq(roundFreq);

                if (bands.Length == 0)
                {
                    continue;
                }

                // On a cache miss the row is pulled from the cal file and stored under its own
                // CenterFreq, which may differ from roundFreq.
                if (!m_DoublyCompensations.ContainsKey(new Tuple<double,int>(roundFreq, bands[0])))
                {
                    tempRow = m_MeasurementCalFile[FindAlignTableIndex(freq, bands[0])];
                    m_DoublyCompensations[new Tuple<double, int>(tempRow.CenterFreq, bands[0])] = tempRow;
                    temp.Add(tempRow);
                }
                else
                {
                    temp.Add(m_DoublyCompensations[new Tuple<double, int>(roundFreq, bands[0])]);
                }

                // In a transition region a frequency belongs to two bands, so a row is gathered
                // for each band.
                if (bands.Length <= 1) // If no other bands skip the second band
                {
                    continue;
                }

                if (!m_DoublyCompensations.ContainsKey(new Tuple<double,int>(roundFreq, bands[1])))
                {
                    tempRow = m_MeasurementCalFile[FindAlignTableIndex(freq, bands[1])];
                    m_DoublyCompensations[new Tuple<double, int>(tempRow.CenterFreq, bands[1])] = tempRow;
                    temp.Add(tempRow);
                }
                else
                {
                    temp.Add(m_DoublyCompensations[new Tuple<double, int>(roundFreq, bands[1])]);
                }
            }    

            if (temp != null)
            {
                doublyTable = temp.ToArray();
                // The sort puts the rows in the order FindBestIndex depends on, since its index
                // arithmetic assumes increasing frequency in 10 MHz steps.
                Array.Sort(doublyTable);
            }

            return doublyTable;
        }

        /// <summary>
        /// Finds the doubly table index that corresponds to the frequency and band
        /// </summary>
        /// <param name="freq">Frequency</param>
        /// <param name="band">Band</param>
        /// <returns>Doubly table index or -1 if not found</returns>
        public int FindAlignTableIndex(double freq, int band)
        {
            // Only exact 10 MHz grid frequencies have table rows. Any other frequency gives -1.
            if (Math.Floor(freq / 10e6) * 10e6 != freq)
            {
                return -1;
            }
            else
            {
                return m_MeasurementCalFile.GetIndexForFreqBand(freq, band);
            }
        }

        /// <summary>
        /// Calculates the peak and presel adjust for the passed in parameters and given point
        /// </summary>
        /// <param name="freq">Center frequency</param>
        /// <param name="span">Span</param>
        /// <param name="previous">Previously calculated peak and presel adjust</param>
        /// <returns>Peak and Presel Adjust</returns>
        public PeakAndPreselAdjust UseDoublyPeak(double freq, double span, PeakAndPreselAdjust previous)
        {
            return UseDoublyPeak(freq, span, previous, false);
        }

        /// <summary>
        /// Calculates the peak and presel adjust for the passed in parameters and given point
        /// </summary>
        /// <param name="freq">Center frequency</param>
        /// <param name="span">Span</param>
        /// <param name="previous">Previously calculated peak and presel adjust</param>
        /// <param name="forceCenter">Force the use of the nearest entry not making sure it isn't too far away</param>
        /// <returns>Peak and Presel Adjust</returns>
        public PeakAndPreselAdjust UseDoublyPeak(double freq, double span, PeakAndPreselAdjust previous, bool forceCenter)
        {
            // The result is rebuilt whenever the center frequency or span changes, or the cal data
            // has changed since the last clear.
            bool regenerate = (previous == null ||
                               previous.CenterFreq != freq ||
                               previous.Span != span ||
                               InvalidData);

            // A previous result that used peaking is also rebuilt once its time or temperature
            // allowance has run out. In forced-peak calibration mode that check is skipped.
            if (!regenerate && previous.UsePeak && !m_DoublyCalForcePeakForCalibration)
            {
                regenerate = HasPeakingExpired(previous);
            }

            if (regenerate)
            {
                DoublyFlatnessCalRow[] doublyTable = GetDoublyCorrections(freq - (span / 2.0), freq + (span / 2.0), true);
                return UseDoublyPeak(freq, span, doublyTable, forceCenter);
            }

            return previous;
        }

        /// <summary>
        /// Calculates the peak and presel adjust for the passed in parameters and given point
        /// </summary>
        /// <param name="freq">Center frequency</param>
        /// <param name="span">Span</param>
        /// <param name="doublyTable">Table with doubly corrections</param>
        /// <returns>Peak and Presel Adjust</returns>
        public PeakAndPreselAdjust UseDoublyPeak(double freq, double span, DoublyFlatnessCalRow[] doublyTable)
        {
            return UseDoublyPeak(freq, span, doublyTable, false);
        }

        /// <summary>
        /// Calculates the peak and presel adjust for the passed in parameters and given point
        /// </summary>
        /// <param name="freq">Center frequency</param>
        /// <param name="span">Span</param>
        /// <param name="doublyTable">Table with doubly corrections</param>
        /// <param name="forceCenter">Force the use of the nearest entry not making sure it isn't too far away</param>
        /// <returns>Peak and Presel Adjust</returns>
        public PeakAndPreselAdjust UseDoublyPeak(double freq, double span, DoublyFlatnessCalRow[] doublyTable, bool forceCenter)
        {
            PeakAndPreselAdjust returnVal = new PeakAndPreselAdjust();
            if (doublyTable == null || doublyTable.Length < 1 || freq < MINDATAFREQ || !DoublyCompensationEnabled)
            {
                return returnVal;
            }

            returnVal.CenterFreq = freq;
            returnVal.Span = span;
            int bestIdx = FindBestIndex(freq, doublyTable);

            DateTime current = DateTime.Now;
            double centerAdjust = 0.0;
            bool usePeak = false;
            double peakAdjust = 0.0;            

            if (bestIdx != -1)
            {
                DateTime alignDate = CalFileTimeConverter.CalFileEntryToDateTime(doublyTable[bestIdx].AlignmentTime);
                // Score is (seconds since alignment + 20 s) × (|frequency error| + 30 MHz). For
                // example, a row aligned 100 s ago and 10 MHz away scores 120 × 40e6 = 4.8e9. The
                // offsets keep a fresh or exactly matching row from scoring zero.
                double freqAgeDif = (current.AddSeconds(20) - alignDate).TotalSeconds * (Math.Abs(doublyTable[bestIdx].CenterFreq - freq) + 30e6);
                usePeak = true;
                peakAdjust = doublyTable[bestIdx].DeltaPeak;
                centerAdjust = doublyTable[bestIdx].DeltaCenter;

                // Peaking is refused for wide spans, a forced center, a stale alignment, a high
                // age-distance score, or a large estimated amplitude error. Forced-peak
                // calibration mode bypasses all of these tests.
                if (!m_DoublyCalForcePeakForCalibration && 
                    (span > m_SpanLimit || forceCenter ||
                     current.AddSeconds(-m_AlignAgeLimit) > CalFileTimeConverter.CalFileEntryToDateTime(doublyTable[bestIdx].AlignmentTime) ||
                     freqAgeDif > m_AdjustedAgeFreqLimit ||
                     CalculateAmpUncertainty(doublyTable[bestIdx].CenterFreq) > m_AmpUncertaintyLimit))
                {
                    usePeak = false;                    
                }
                else
                {
                    DateTime lastPossibleTime = CalFileTimeConverter.CalFileEntryToDateTime(doublyTable[bestIdx].AlignmentTime).AddSeconds(m_AlignAgeLimit);
                    DateTime newTime = new DateTime(); // Default of 01/01/0001 00:00:00
                    // Solves the score limit for time. This is the moment when (t − align + 20 s)
                    // × (|Δf| + 30 MHz) reaches m_AdjustedAgeFreqLimit, measured from DateTime's
                    // zero tick.
                    newTime = newTime.Add(TimeSpan.FromSeconds((m_AdjustedAgeFreqLimit / (Math.Abs(doublyTable[bestIdx].CenterFreq - freq) + 30e6)) + (CalFileTimeConverter.CalFileEntryToDateTime(doublyTable[bestIdx].AlignmentTime).AddSeconds(-20) - new DateTime(0)).TotalSeconds));

                    // The peak result expires at whichever comes first: the score limit or the
                    // plain age limit.
                    if (lastPossibleTime > newTime)
                    {
                        returnVal.LatestPeakTime = newTime;
                    }
                    else
                    {
                        returnVal.LatestPeakTime = lastPossibleTime;
                    }

                    returnVal.MaxTempDelta = CalcMaxTempDeltaForUncertainty(doublyTable[bestIdx].CenterFreq);

                    if (m_DoublyCalForcePeakForCalibration)
                    {
                        peakAdjust = 0.0;
                    }
                }

                // Wide spans get neither adjustment, even in forced-peak mode.
                if (span > m_SpanLimit)
                {
                    peakAdjust = 0.0;
                    centerAdjust = 0.0;
                }
            }

            returnVal.UsePeak = usePeak;
            returnVal.PeakAdjust = peakAdjust;
            returnVal.CenterAdjust = centerAdjust;

            return returnVal;
        }
      
        /// <summary>
        /// Calculates the doubly gain of the given freq from the given doubly table
        /// </summary>
        /// <param name="freq">Frequency to calculate the gain at</param>
        /// <param name="doublyTable">Table containing doubly data</param>
        /// <param name="peaking">Whether to get the peak gain or the center gain</param>
        /// <param name="band">Band that the peaking is to occur in</param>
        /// <returns>The gain, or 0 if no entry was found</returns>
        public double CalculateGain(double freq, DoublyFlatnessCalRow[] doublyTable, bool peaking, int band)
        {
            double gainValue = 0.0;
            int idx = FindBestIndex(freq, doublyTable, band);

            if (idx != -1)
            {
                gainValue = peaking ? doublyTable[idx].PeakGain : doublyTable[idx].CenterGain;
            }

            return gainValue;
        }

        /// <summary>
        /// Finds the best possible index that corresponds to the passed in frequency from the doublyTable.  
        /// </summary>
        /// <param name="freq">Frequency to look for</param>
        /// <param name="doublyTable">Table containing doubly data to search through</param>
        /// <returns>Index of the doubly table where the passed in frequency most likely can be found</returns>
        public int FindBestIndex(double freq, DoublyFlatnessCalRow[] doublyTable)
        {
            return FindBestIndex(freq, doublyTable, -1);
        }

        /// <summary>
        /// Finds the best possible index that corresponds to the passed in frequency from the doublyTable.  
        /// </summary>
        /// <param name="freq">Frequency to look for</param>
        /// <param name="doublyTable">Table containing doubly data to search through</param>
        /// <param name="band">Band to search in, or -1 for any</param>
        /// <returns>Index of the doubly table where the passed in frequency most likely can be found</returns>
        public int FindBestIndex(double freq, DoublyFlatnessCalRow[] doublyTable, int band)
        {
            int bestIdx = -1;
            // Every rejection returns -1, including a table below MINDATAFREQ or a disabled
            // correction. Callers treat -1 as zero correction.
            if (doublyTable == null || doublyTable.Length < 1 || freq < MINDATAFREQ || !DoublyCompensationEnabled)
            {
                return bestIdx;
            }

            double roundFreq = Math.Floor(freq / 10e6) * 10e6;
            int[] bandsForFreq = FindBandsForFreq(roundFreq);
            int idx;
            double startFreq = doublyTable[0].CenterFreq;
            // First guesses the row position from the 10 MHz spacing, then corrects it once by the
            // frequency error at that guess. This covers tables whose rows are not evenly spaced,
            // for example because of duplicate transition-band rows.
            int firstFreqIndex = (int)((roundFreq - startFreq) / 10e6);

            if (firstFreqIndex >= 0 && firstFreqIndex < doublyTable.Length && doublyTable[firstFreqIndex].CenterFreq != roundFreq)
            {
                firstFreqIndex += (int)((roundFreq - ((double)doublyTable[firstFreqIndex].CenterFreq)) / 10e6);
            }

            if (firstFreqIndex >= doublyTable.Length)
            {
                firstFreqIndex = doublyTable.Length - 1;
            }
            else if (firstFreqIndex < 0)
            {
                firstFreqIndex = 0;
            }

            int searchFreqIndexRange = (int)(m_SearchCorrectionFreqRange / 10e6);
            int low, high;

            if (band == -1)
            {
                if (firstFreqIndex != 0 && firstFreqIndex != doublyTable.Length - 1)
                {
                    low = Math.Max(0, firstFreqIndex - searchFreqIndexRange);
                    high = Math.Min(doublyTable.Length - 1, firstFreqIndex + searchFreqIndexRange);
                }
                else if (firstFreqIndex == 0 && roundFreq < (double)doublyTable[firstFreqIndex].CenterFreq)
                {
                    low = firstFreqIndex;
                    int highDif = searchFreqIndexRange - (int)((double)(doublyTable[firstFreqIndex].CenterFreq - roundFreq) / 10e6);
                    high = Math.Min(doublyTable.Length - 1, firstFreqIndex + highDif);
                }
                else if (firstFreqIndex == (doublyTable.Length - 1) && roundFreq > (double)doublyTable[firstFreqIndex].CenterFreq)
                {
                    high = firstFreqIndex;
                    int lowDif = searchFreqIndexRange - (int)((roundFreq - (double)doublyTable[firstFreqIndex].CenterFreq) / 10e6);
                    low = Math.Max(0, firstFreqIndex - lowDif);
                }
                else
                {
                    low = Math.Max(0, firstFreqIndex - searchFreqIndexRange);
                    high = Math.Min(doublyTable.Length - 1, firstFreqIndex + searchFreqIndexRange);
                }

                // Narrows the window to rows of the frequency's primary band. These loops assume
                // such a row exists in the window, otherwise they run off the array.
                while (doublyTable[low].Band != bandsForFreq[0])
                {
                    low++;
                }

                while (doublyTable[high].Band != bandsForFreq[0])
                {
                    high--;
                }

                if (bandsForFreq.Length == 2) // If we are in the transition band
                {
                    // In a transition region the search is limited to rows at or above the lower
                    // edge of the next band.
                    while (doublyTable[low].CenterFreq < GetDcfBandBreaks()[bandsForFreq[1]].Item1)
                    {
                        low++;
                    }
                }
            }
            else
            {
                if (doublyTable[firstFreqIndex].Band == band)
                {
                    low = Math.Max(0, firstFreqIndex - searchFreqIndexRange);
                    high = Math.Min(doublyTable.Length - 1, firstFreqIndex + searchFreqIndexRange);
                }
                else if (doublyTable[firstFreqIndex].Band == band - 1) // The new band is greater
                {
                    // Here the row at the guess belongs to the band just below the target. The
                    // index moves up to the first target-band row at or above the frequency.
                    while (firstFreqIndex < doublyTable.Length && (doublyTable[firstFreqIndex].Band != band || ((double)doublyTable[firstFreqIndex].CenterFreq) < roundFreq)) // Go until we get to the appropriate band or we get to the end of the table
                    {
                        firstFreqIndex++; 
                    }

                    if (firstFreqIndex >= doublyTable.Length) // We could not find it past here so return -1
                    {
                        return -1;
                    }
                    else if (((double)doublyTable[firstFreqIndex].CenterFreq) > roundFreq && doublyTable[firstFreqIndex].Band == band) // We found a frequency point not on the center of the doubly bandbreaks so start from here
                    {
                        low = firstFreqIndex;
                        int lowDif = searchFreqIndexRange - (int)((((double)doublyTable[firstFreqIndex].CenterFreq)- roundFreq) / 10e6);
                        high = Math.Min(doublyTable.Length - 1, firstFreqIndex + lowDif);
                    }
                    else // We found one that is on the band break value that is < freq
                    {
                        low = Math.Max(0, firstFreqIndex - searchFreqIndexRange);
                        high = Math.Min(doublyTable.Length - 1, firstFreqIndex + searchFreqIndexRange);
                    }
                }
                else if (doublyTable[firstFreqIndex].Band == band + 1)
                {
                    // The mirror case: the row at the guess belongs to the band just above the
                    // target, so the index moves down.
                    while (firstFreqIndex >= 0 && (doublyTable[firstFreqIndex].Band != band || ((double)doublyTable[firstFreqIndex].CenterFreq) > roundFreq)) // Go until we get to the appropriate band or we get to the beginning of hte table
                    {
                        firstFreqIndex--;
                    }

                    if (firstFreqIndex < 0) // We could not find a possible band that we are going to
                    {
                        return -1;
                    }
                    else if (((double)doublyTable[firstFreqIndex].CenterFreq) < roundFreq && doublyTable[firstFreqIndex].Band == band)
                    {
                        high = firstFreqIndex;
                        int highDif = searchFreqIndexRange - (int)((roundFreq - (double)doublyTable[firstFreqIndex].CenterFreq) / 10e6);
                        low = Math.Max(0, firstFreqIndex - highDif);
                    }
                    else
                    {
                        low = Math.Max(0, firstFreqIndex - searchFreqIndexRange);
                        high = Math.Min(doublyTable.Length - 1, firstFreqIndex + searchFreqIndexRange);
                    }
                }
                else // We could not find the band we are trying to go to
                {
                    return -1;
                }

                // After recalculating the low and high limits for the current band we must
                // search up or down to get to the correct band
                
                while (doublyTable[low].Band != band) // Should run at most two cycles
                {
                    low++;
                }

                while (doublyTable[high].Band != band) // Should run at most two cycles
                {
                    high--;
                }

                // We might be in a transition band so we have to check for that and increase low and decrease high to
                // make sure that we are looking in the correct area
                if (bandsForFreq.Length == 2)
                {
                    int curTransitionFreq = bandsForFreq[0] == band ? bandsForFreq[1] : bandsForFreq[0];
                    int lowIndex, highIndex;

                    if (band < curTransitionFreq)
                    {
                        lowIndex = band;
                        highIndex = curTransitionFreq;
                    }
                    else
                    {
                        lowIndex = curTransitionFreq;
                        highIndex = band;
                    }

                    // The overlap spans from the start of the upper band to the end of the lower
                    // band, and both ends of the window are held inside it.
                    double lowTransitionFreq = GetDcfBandBreaks()[highIndex].Item1;
                    double highTransitionFreq = GetDcfBandBreaks()[lowIndex].Item2;

                    while (doublyTable[low].CenterFreq < lowTransitionFreq)
                    {
                        low++;
                    }

                    while (doublyTable[high].CenterFreq > highTransitionFreq)
                    {
                        high--;
                    }
                }
            }

            double bestValue = Double.MaxValue;
            DateTime current = DateTime.Now;

            // Find the best indx by using the time since alignment and the frequency difference
            for (idx = low; idx <= high; idx++)
            {
                // Rows with a zero alignment time were never aligned and are skipped. If none
                // remain, the result stays -1.
                if (doublyTable[idx].AlignmentTime != 0.0)
                {
                    DateTime alignDate = CalFileTimeConverter.CalFileEntryToDateTime(doublyTable[idx].AlignmentTime);
                    double value = (current.AddSeconds(20) - alignDate).TotalSeconds * (Math.Abs(doublyTable[idx].CenterFreq - freq) + 30e6);
                    if (value < bestValue)
                    {
                        bestValue = value;
                        bestIdx = idx;
                    }
                }
            }

            return bestIdx;
        }

        /// <summary>
        /// Checks the temperature of the preselector against the last time the peak was recorded
        /// </summary>
        /// <param name="info">Info that contains the peak adjust</param>
        /// <returns>true if the peak adjust is not used, too old or out of temp tolerance, false otherwise</returns>
        public bool HasPeakingExpired(PeakAndPreselAdjust info)
        {
            if (!info.UsePeak)
            {
                return true;
            }

            if (info.LatestPeakTime < DateTime.Now)
            {
                return true;
            }

            // Expires once the preselector has drifted further in temperature since alignment than
            // this result allows.
            if (info.MaxTempDelta < Math.Abs(m_Preselector.YtfTempDeltaSinceAlign))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks to see whether the cached data is still valid
        /// </summary>
        /// <param name="freq">Frequency of the sweep point</param>
        /// <param name="doublyTable">Table containing doubly data</param>
        /// <returns>Whether the cached data is still valid</returns>
        public bool NeedNewData(double freq, DoublyFlatnessCalRow[] doublyTable)
        {
            return NeedNewData(freq, freq, doublyTable);
        }

        /// <summary>
        /// Checks to see whether the cached data is still valid
        /// </summary>
        /// <param name="startFreq">Start frequency of the sweep</param>
        /// <param name="stopFreq">Stop frequency of the sweep</param>
        /// <param name="doublyTable">Table containing doubly data</param>
        /// <returns>Whether the cached data is still valid</returns>
        public bool NeedNewData(double startFreq, double stopFreq, DoublyFlatnessCalRow[] doublyTable)
        {
            bool generateNewCorrection = false;

            // Throws on a null table, because only an empty table is handled.
            if (doublyTable.Length < 1)
            {
                return true;
            }

            double minFreq = doublyTable[0].CenterFreq;
            double maxFreq = doublyTable[doublyTable.Length - 1].CenterFreq;

            if (InvalidData)
            {
                generateNewCorrection = true;
            }
            else if (CalculateMinMaxBuffer(startFreq, stopFreq))
            {
                // New data is needed when the buffered range for this sweep goes past the cached
                // rows.
                if (m_LowerFreq < minFreq || m_UpperFreq > maxFreq)
                {
                    generateNewCorrection = true;
                }
            }
            else
            {
                generateNewCorrection = true;
            }

            return generateNewCorrection;
        }

        public Dictionary<int, Tuple<double, double>> GetDcfBandBreaks()
        {
            // Built lazily and dropped when the band-break file changes. The file stores triples
            // of (low frequency, high frequency, band number).
            if (m_BandBreaks == null)
            {
                m_BandBreaks = new Dictionary<int, Tuple<double, double>>();
                int maxSize = m_DcfBandBreaksCalFile.Indices.Count;

                for (int idx = 0; idx + 2 <= maxSize; idx += 3)
                {
                    m_BandBreaks[(int)m_DcfBandBreaksCalFile[idx + 2]] = new Tuple<double, double>(m_DcfBandBreaksCalFile[idx], m_DcfBandBreaksCalFile[idx + 1]);
                }
            }

            return m_BandBreaks;
        }

        public virtual string CompensationsToString()
        {
            if (m_DoublyCompensations.Count == 0)
            {
                return this.GetType().ToString();
            }

            StringBuilder tempVal = new StringBuilder();
            tempVal.Append("CenterFreq\tDeltaCenter\tCenterGain\tDeltaPeak\tPeakGain\tCalTime\n");

            SortedDictionary<Tuple<double, int>, DoublyFlatnessCalRow>.Enumerator doublyEnum = m_DoublyCompensations.GetEnumerator();

            while (doublyEnum.MoveNext())
            {
                tempVal.Append(doublyEnum.Current.Value);
            }

            return tempVal.ToString();
        }

        protected double CalculateAmpUncertainty(double curFreq)
        {
            // Frequency error from temperature drift grows in proportion to frequency. The
            // amplitude error is modeled as a quadratic roll-off with 3 dB at half of the scaled
            // bandwidth in MHz.
            double curTemp = Math.Abs(m_Preselector.YtfTempDeltaSinceAlign) * m_TuningUncertaintyFactor * (curFreq / m_PreselMaxFreq);
            double bw = m_Preselector.ExpectedBandwidthInHz(curFreq) / 1e6;
            double gainPerDeltaHertz = 3 / Math.Pow((m_Ytf3dbFactor * bw) / 2.0, 2.0);
            return curTemp * curTemp * gainPerDeltaHertz;
        }

        protected double CalcMaxTempDeltaForUncertainty(double curFreq)
        {
            double bw = m_Preselector.ExpectedBandwidthInHz(curFreq) / 1e6;
            double gainPerDeltaHertz = 3 / Math.Pow((m_Ytf3dbFactor * bw) / 2.0, 2.0);
            // Inverse of CalculateAmpUncertainty. It gives the temperature delta at which the
            // amplitude error reaches m_AmpUncertaintyLimit.
            return Math.Sqrt((m_AmpUncertaintyLimit / gainPerDeltaHertz)) / (curFreq / m_PreselMaxFreq) / m_TuningUncertaintyFactor;
        }

        /// <summary>
        /// Calculates the freqs for the generate call by subtracting/adding the maxSearchPeakingRange to the 
        /// floor/ceiling of the freq though will not go less than 3.5e9 as that is our minimum freq
        /// </summary>
        /// <param name="lowerFreq">Freq to subtract from</param>
        /// <param name="upperFreq">Freq to add to</param>
        /// <returns>false if the upper freq is below the minimum freq, true otherwise</returns>
        private bool CalculateMinMaxBuffer(double lowerFreq, double upperFreq)
        {
            if (upperFreq < MINDATAFREQ)
            {
                return false;
            }

            int lastIdx = m_MeasurementCalFile.Indices.Count;
            double lastColumn = m_MeasurementCalFile[lastIdx].CenterFreq;
    
            m_LowerFreq = Math.Max(MINDATAFREQ, (Math.Floor(lowerFreq / 10e6) * 10e6) - m_SearchCorrectionFreqRange);
            // The upper end is clamped to the last stored row, so the grid walk never asks for a
            // frequency beyond the file.
            m_UpperFreq = Math.Min(lastColumn, (Math.Ceiling(upperFreq / 10e6) * 10e6) + m_SearchCorrectionFreqRange);

            return true;
        }

        private int[] FindBandsForFreq(double freq)
        {
            int[] bands = null;
            Dictionary<int, Tuple<double, double>>.Enumerator bbEnum = GetDcfBandBreaks().GetEnumerator();
            int lowBand = -1;
            bool isTransition = false;

            while (bbEnum.MoveNext())
            {
                double lowDcfBandBreak = bbEnum.Current.Value.Item1;
                double highDcfBandBreak = bbEnum.Current.Value.Item2;
                if (freq >= lowDcfBandBreak && freq <= highDcfBandBreak)
                {
                    lowBand = bbEnum.Current.Key;
                    break;
                }
            }

            // A frequency at or above the next band's lower break lies in the overlap and belongs
            // to both bands.
            if (lowBand != -1 && GetDcfBandBreaks().ContainsKey(lowBand + 1) && freq >= GetDcfBandBreaks()[lowBand+1].Item1)
            {
                isTransition = true;
            }

            if (lowBand != -1)
            {
                if (isTransition)
                {
                    bands = new int[]{lowBand, lowBand+1};
                }
                else
                {
                    bands = new int[]{lowBand};
                }
            }
            else
            {
                bbEnum = GetDcfBandBreaks().GetEnumerator();

                // Frequencies outside every band range go to the first band enumerated if they lie
                // below it, or otherwise to the last one. An empty band-break table returns null.
                if (bbEnum.MoveNext())
                {
                    if (freq < bbEnum.Current.Value.Item1)
                    {
                        bands = new int[] { bbEnum.Current.Key };
                    }
                    else
                    {
                        int high = -1;
                        while (bbEnum.MoveNext())
                        {
                            high = bbEnum.Current.Key;
                        }

                        bands = new int[] { high };
                    }
                }
            }

            return bands;
        }

        #region Events

        private void EnabledCalFileChanged(object sender, CalFileChangedEventArgs e)
        {
            switch (e.Index)
            {
                case 1:
                    m_DoublyFlatnessDataCalibrated = (e.Value == 0 ? false : true);
                    break;
                case 3:
                    m_DoublyCalFlatnessOverride = (e.Value == 1.0);
                    break;
                case 4:
                    m_SearchCorrectionFreqRange = e.Value;
                    break;
                case 5:
                    m_DoublyCalForcePeakForCalibration = (e.Value == 1.0);
                    break;
            }
        }

        private void YtfDoublyTuningCurveAlignFileChanged(object sender, DoublyFlatnessCalFileChangedEventArgs e)
        {
            if (e != null)
            {
                // The change flag is set even when no row comes with the event, so consumers
                // regenerate.
                m_DoublyFlatnessDataChanged = true;

                if (e.Value == null)
                {
                    return;
                }

                Tuple<double, int> newKey = new Tuple<double, int>(e.Value.CenterFreq, e.Value.Band);

                // Replaces any cached row for the same frequency and band.
                if (m_DoublyCompensations.ContainsKey(newKey))
                {
                    m_DoublyCompensations.Remove(newKey);
                }

                m_DoublyCompensations.Add(newKey, e.Value);
            }
        }

        private void DcfBandBreaksCalFileChanged(object sender, CalFileChangedEventArgs e)
        {
            m_BandBreaks = null;
        }
        #endregion
    }
}
