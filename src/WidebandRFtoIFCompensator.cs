using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text;
using Agilent.Physics.NativeWrapper;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Keysight.Physics;

using CompensatorType = HADS.CompensatorAttributeType.CompensatorType;
using ImplementationType = HADS.CompensatorAttributeType.CompensatorImplementationType;

namespace HADS
{
    /// <summary>
    /// Implements the wideband RF to IF frequency dependent flatness compensation
    /// </summary>
    [CompensatorType(CompensatorAttributeType.CompensatorType.RFCompensator, CompensatorAttributeType.CompensatorImplementationType.HardwareCompensation)]
    public class WidebandRFtoIFCompensator : Compensator
    {
        protected ReceiverApiWrapper m_ReceiverApi;
        /// <summary>
        /// The name of the receiver to work with
        /// </summary>
        public string ReceiverName;
        /// <summary>
        /// The name of the tables associated with this compensator
        /// </summary>
        public string TableName;

        public double FrequencyOffsetValue;
        /// <summary>
        /// This list is really big.  See Bind for how it is organized.
        /// </summary>
        protected System.Collections.ArrayList[] correctionValues;

        /// <summary>
        /// The RF-IF correction coefficients
        /// </summary>
        protected double[] m_RfIfCorrection;
        /// <summary>
        /// Indicates whether the tables need to be reloaded
        /// </summary>
        protected bool m_tablesStale;

        /// <summary>
        /// The width of the nominal "flat" bandwidth.  This value is used to clamp the offsets
        /// in the table interpolation code
        /// </summary>
        protected double m_FlatBandwidth;

        /// <summary>
        /// Whether the correction has been calculated and is valid
        /// </summary>
        protected bool m_correctionValid;

        /// <summary>
        /// The number of supported standard wideband bands
        /// </summary>
        private const int s_StandardBandCount = 8;
        /// <summary>
        /// The number of bands supported by the V-band and W-band VWD
        /// </summary>
        private const int s_VWBandCount = 4;
        private bool m_reverseCorrection;
        /// <summary>
        /// The Receiver Api function to add a flatness correction
        /// </summary>
        protected ProcessCorrection addCorrection;
        /// <summary>
        /// The Receiver Api function to remove a flatness correction
        /// </summary>
        protected ProcessCorrection removeCorrection;

        private enum CalFileParseState
        { getFreq, getOrder, getCoefficient };

        protected delegate bool ProcessCorrection(int channel, double[] corrections);

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="addVWBands">
        /// Whether to add the additional 4 corrections required by the VWD in V-band and W-band.
        /// The 4 extra corrections are in addition to the 8 standard wideband bands.  We do not
        /// support the VWD in W-band.
        /// </param>
        protected WidebandRFtoIFCompensator(bool addVWBands)
        {
            int i;
            // Eight standard band lists, plus four more (Band7 N/P and Band8 N/P) when the VW
            // bands are requested, so the array holds either 8 or 12 lists.
            int size = s_StandardBandCount +
                (addVWBands == true ? s_VWBandCount : 0);

            // Each slot holds the correction points for one band, kept sorted so they can be
            // binary searched. Slots 8 to 11 exist only when VW bands were added.
            correctionValues = new System.Collections.ArrayList[size];

            for (i = 0; i < size; i++)
            {
                correctionValues[i] = new System.Collections.ArrayList();
            }

            // Starts stale so that the first band lookup loads every table from the cal files.
            m_tablesStale = true;
            m_FlatBandwidth = 0;
            m_correctionValid = false;
            m_reverseCorrection = false;
        }

        public WidebandRFtoIFCompensator() :
            this(false)
        {
        }

        /// <summary>
        /// If set to false, then compensation is removed, otherwise add it back
        /// </summary>
        public override bool CompensationState
        {
            get
            {
                return m_CompensationState;
            }
            set
            {
                m_CompensationState = value;
                if (!m_CompensationState)
                {
                    // Turning compensation off only pulls the correction out of the receiver. The
                    // coefficient array is kept so it can be pushed again later.
                    if (removeCorrection != null && m_RfIfCorrection != null)
                    {
                        removeCorrection(0, m_RfIfCorrection);
                    }
                }
                else
                {
                    // The correction is removed before it is added back, so the receiver never
                    // holds the same correction twice. It is re-added only if the last calculation
                    // succeeded.
                    if (removeCorrection != null && m_RfIfCorrection != null)
                    {
                        removeCorrection(0, m_RfIfCorrection);
                        if (addCorrection != null && m_correctionValid)
                        {
                            addCorrection(0, m_RfIfCorrection);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Indicates whether to reverse the array of applied corrections.
        /// This may be needed if translations of frequency to array index
        /// reverse the order of the array
        /// </summary>
        public bool ReverseCorrection
        {
            get
            {
                return m_reverseCorrection;
            }
            set
            {
                m_reverseCorrection = value;
            }
        }

        /// <summary>
        /// The bandwidth over which the calibration is valid (the upper and lower regions are extrapolated from the edges
        /// of this bandwidth)  The value is in Hz
        /// </summary>
        public double FlatBandwidth
        {
            get
            {
                return m_FlatBandwidth;
            }
            set
            {
                m_FlatBandwidth = value;
            }
        }

        /// <summary>
        /// Gets or sets the RfIfCorrection array
        /// </summary>
        public double[] RfIfCorrection
        {
            get
            {
                return m_RfIfCorrection;
            }
            set
            {
                m_RfIfCorrection = value;
            }
        }

        /// <summary>
        /// This method is used to bind the table to calfiles.  This function makes the following assertions about
        /// the calfile organization:
        /// It assumes that the base cal file name is: 
        /// {cal type name}_[Alternative_]Band{number}[type]
        /// for example:
        /// MarkeyOscPhaseDrift_Band0, MarkeyOscPhaseDrift_Alternative_Band2
        /// 
        /// It assumes that these cal files are in the same general package.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            // The receiver and its add/remove delegates must be bound before any correction can be
            // pushed.
            ReBind(hwMgr);

            BindStandardCalFiles();

            // VW cal files are only bound when the constructor allocated the four extra slots.
            if (correctionValues.Length > s_StandardBandCount)
            {
                BindVWCalFiles();
            }
        }

        /// <summary>
        /// Both the standard and the Alternative file of each band are subscribed, because
        /// loadAllTables may read either one. Any change marks all tables stale.
        /// </summary>
        private void BindStandardCalFiles()
        {
            for (int count = 0; count < s_StandardBandCount; count++)
            {
                StringBuilder baseTableName = new StringBuilder();

                baseTableName.AppendFormat("{0}_Band{1}", TableName, count);
                BasicCalFile calfile = AlignDataFactory.Instance.GetCalFile(baseTableName.ToString()) as BasicCalFile;
                if (calfile != null)
                {
                    calfile.ItemChanged += CalFileChanged;
                }

                baseTableName.Clear();
                baseTableName.AppendFormat("{0}_Alternative_Band{1}", TableName, count);
                calfile = AlignDataFactory.Instance.GetCalFile(baseTableName.ToString()) as BasicCalFile;
                if (calfile != null)
                {
                    calfile.ItemChanged += CalFileChanged;
                }
            }
        }

        private void BindVWCalFiles()
        {
            // Bands 7 and 8 each have an N file and a P file. LoadVWTables puts them in slots 8 to
            // 11 in this same order.
            for (int count = 7; count < 9; count++)
            {
                string fileName = String.Format("{0}_Band{1}N", TableName, count);
                BasicCalFile calfile = AlignDataFactory.Instance.GetCalFile(fileName) as BasicCalFile;
                if (calfile != null)
                {
                    calfile.ItemChanged += CalFileChanged;
                }

                fileName = String.Format("{0}_Band{1}P", TableName, count);
                calfile = AlignDataFactory.Instance.GetCalFile(fileName) as BasicCalFile;
                if (calfile != null)
                {
                    calfile.ItemChanged += CalFileChanged;
                }
            }
        }

        /// <summary>
        /// This function gets the receiver Api from the hardware manager
        /// </summary>
        /// <param name="hardwareManager">hardware manager</param>
        /// <returns>if we need to rebind</returns>
        public override bool ReBind(HardwareManager hardwareManager)
        {
            bool rc = false;
            rc = BindReceiver(hardwareManager.GetHardware(this.ReceiverName) as ReceiverApiWrapper);
            return (rc);
        }

        /// <summary>
        /// Always returns false. The delegates are reset to null first, so a missing receiver
        /// leaves no stale delegate from an earlier bind.
        /// </summary>
        public virtual bool BindReceiver(ReceiverApiWrapper receiver)
        {
            m_ReceiverApi = receiver;
            addCorrection = null;
            removeCorrection = null;
            if (m_ReceiverApi != null)
            {
                addCorrection = m_ReceiverApi.AddFlatnessCorrection;
                removeCorrection = m_ReceiverApi.RemoveFlatnessCorrection;
            }
            return false;
        }


        /// <summary>
        /// Run once after bind.  Not dedicated to any channel.
        /// </summary>
        public override void Init()
        {
            // Requires a bound receiver. The buffer is twice the correction filter size, and
            // CalculateCompensation fills at most that many entries.
            m_RfIfCorrection = new double[m_ReceiverApi.CorrectionFilterSize * 2];
        }

        /// <summary>
        /// This is the preferred method to apply the compensation.  The freqPoints segment
        /// defines the set of frequencies of interest for the unit.
        /// </summary>
        public virtual bool Apply(
            double freq,
            bool preamp,
            MixFreqBandRouteSelectEnum band,
            ArraySegment<double> freqPoints)
        {
            return this.Apply(freq, band, freqPoints);
        }

        /// <summary>
        /// This version accepts the intermediate frequency.  The default 
        /// implementation calls the version of Apply that does not take
        /// an Intermediate frequency, so this overload is only needed
        /// for subclasses that need the intermediate frequency
        /// </summary>
        public virtual bool Apply(
            double freq,
            MixFreqBandRouteSelectEnum band,
            ArraySegment<double> freqPoints,
            double ifFrequency)
        {
            return this.Apply(freq, band, freqPoints);
        }

        /// <summary>
        /// This overload of the Apply method is used to apply a compensation for a mixing mode which is not the default mixing mode.  The 
        /// default mixing mode is the virtual mixer mixing mode.  The Virtual mixer mixing mode does not have to be specified.
        /// </summary>
        public bool Apply(
            double freq,
            MixFreqBandRouteSelectEnum band,
            UserSweepTypeEnum mixingMode,
            ArraySegment<double> freqPoints)
        {
            bool rc = false;

            // Any previous correction is removed and marked invalid before recalculating, so a
            // failed lookup leaves no correction applied.
            this.Clear();
            if (m_CompensationState)
            {
                ArrayList corrections = this.GetBandCorrectionValues(band, mixingMode);
                if (corrections == null)
                {
                    rc = false;
                }
                else
                {
                    rc = this.GenerateCompensation(freq, freqPoints, corrections);
                }
            }
            return rc;
        }

        /// <summary>
        /// This is the preferred method to apply the compensation.  The freqPoints segment
        /// defines the set of frequencies of interest for the unit.
        /// </summary>
        public virtual bool Apply(double freq, MixFreqBandRouteSelectEnum band, ArraySegment<double> freqPoints)
        {
            return this.Apply(freq, band, UserSweepTypeEnum.UseVirtualMixerSweep, freqPoints);
        }

        public virtual void Clear()
        {
            m_correctionValid = false;
            if (removeCorrection != null && m_RfIfCorrection != null)
            {
                removeCorrection(0, m_RfIfCorrection);
            }
        }

        public void CalFileChanged(object sender, CalFileChangedEventArgs e)
        {
            m_tablesStale = true;
        }

        /// <summary>
        /// returns the proper band correction value for the provided band and mixing mode
        /// </summary>
        public ArrayList GetBandCorrectionValues(MixFreqBandRouteSelectEnum band, UserSweepTypeEnum mixingMode)
        {
            // With compensation off this returns null, and callers such as AddNewCorrectionPoint
            // then do nothing.
            if (this.m_CompensationState == false)
            {
                return null;
            }

            return this.GetAvailableBandCorrectionValues(band, mixingMode);
        }

        /// <summary>
        /// Retrieves the list of correction values appropriate for the current
        /// state of the architecture.  It loads the correct table if needed.
        /// </summary>
        private ArrayList GetAvailableBandCorrectionValues(MixFreqBandRouteSelectEnum band, UserSweepTypeEnum mixingMode)
        {
            // Tables are reloaded lazily here, after a cal file change or on first use.
            if (m_tablesStale)
            {
                loadAllTables();
            }

            switch (band)
            {
                case MixFreqBandRouteSelectEnum.RFBand0:
                    return correctionValues[0];
                case MixFreqBandRouteSelectEnum.UWBand1:
                    return correctionValues[1];
                case MixFreqBandRouteSelectEnum.UWBand2:
                    return correctionValues[2];
                case MixFreqBandRouteSelectEnum.UWBand3:
                    return correctionValues[3];
                case MixFreqBandRouteSelectEnum.UWBand4:
                    return correctionValues[4];
                case MixFreqBandRouteSelectEnum.UWBand5:
                    return correctionValues[5];
                case MixFreqBandRouteSelectEnum.UWBand6:
                    return correctionValues[6];
                // All external mixer bands share slot 7.
                case MixFreqBandRouteSelectEnum.ExMxBandX1:
                case MixFreqBandRouteSelectEnum.ExMxBandX2:
                case MixFreqBandRouteSelectEnum.ExMxBandX2A:
                case MixFreqBandRouteSelectEnum.ExMxBandX2B:
                case MixFreqBandRouteSelectEnum.ExMxBandX2C:
                    return correctionValues[7];
                case MixFreqBandRouteSelectEnum.UWBand7:
                case MixFreqBandRouteSelectEnum.UWBand8:
                    // Band7 and Band8 resolve only when the VW slots exist; otherwise there is no
                    // table for them.
                    if (correctionValues.Length > s_StandardBandCount)
                    {
                        return GetVWBandCorrections(band, mixingMode);
                    }
                    else
                    {
                        return null;
                    }
                default:
                    return null;
            }
        }

        private ArrayList GetVWBandCorrections(MixFreqBandRouteSelectEnum band, UserSweepTypeEnum mixingMode)
        {
            // Relies on UWBand8 following UWBand7 by one. Each band uses two slots: N for other
            // mixing modes and P for VectorWaveformSweep. Example: UWBand8 with
            // VectorWaveformSweep gives 8 + 1*2 + 1 = 11, which is the Band8P slot.
            int index = (s_StandardBandCount + (((int)band - (int)MixFreqBandRouteSelectEnum.UWBand7) * 2) + (mixingMode == UserSweepTypeEnum.VectorWaveformSweep ? 1 : 0));

            return correctionValues[index];
        }

        /// <summary>
        /// Adds a correction point to the end of the current list of correction values
        /// If there is a point in the list with the same frequency, it will be deleted.
        /// The list will always remain sorted.
        /// </summary>
        public void AddNewCorrectionPoint(MixFreqBandRouteSelectEnum band, double freq, double[] terms)
        {
            WidebandRfToIfCorrectionPoint point = new WidebandRfToIfCorrectionPoint(freq, terms);
            ArrayList corrections = this.GetBandCorrectionValues(band, UserSweepTypeEnum.UseVirtualMixerSweep);
            if (corrections == null)
            {
                return;
            }

            // The search runs before the add, so a point that compares equal (same frequency) is
            // replaced rather than duplicated. Re-sorting keeps later binary searches valid.
            int foundAt = corrections.BinarySearch(point);

            if (corrections.Count == 0)
            {
                corrections.Add(point);
            }
            else
            {
                if (foundAt >= 0)
                {
                    corrections.RemoveAt(foundAt);
                }

                corrections.Add(point);
                corrections.Sort();
            }
        }

        /// <summary>
        /// The default implementation uses a simple interpolation formula.  This results in a step in 
        /// the coefficients when crossing a calibration point, but this is not expected to be significant.
        /// </summary>
        public virtual bool CalculateCompensation(
            double freq,
            ArraySegment<double> freqPoints,
            ArrayList corrections,
            double[] rfToIfCorrections)
        {
            WidebandRfToIfCorrectionPoint upperCorrection;
            WidebandRfToIfCorrectionPoint lowerCorrection;
            double difference;

            // Entries past freqPoints.Count stay zero because the whole buffer is cleared first.
            Array.Clear(rfToIfCorrections, 0, rfToIfCorrections.Length);
            FindCorrections(freq, corrections, out upperCorrection, out lowerCorrection, out difference);
            if (upperCorrection == null)
            {
                return false;
            }

            // Limits the loop to the buffer length, so a longer freqPoints segment is truncated
            // instead of overrunning.
            int freqPointsCount = Math.Min(freqPoints.Count, rfToIfCorrections.Length);
            for (int count = 0; count < freqPointsCount; count++)
            {
                double xp = 1, upperValue = 0, lowerValue = 0;
                // The offset is in MHz, while FlatBandwidth is in Hz, so half of it is divided by
                // 2e6. Example: FlatBandwidth 160e6 clamps offsets to ±80 MHz, so points outside
                // use the edge value of the polynomial.
                double offset = (freqPoints.Array[count + freqPoints.Offset] - freq) / 1e6;
                double clampedOffset = 0;

                if (offset < m_FlatBandwidth / -2e6)
                {
                    clampedOffset = (m_FlatBandwidth / -2e6);
                }
                else if (offset > m_FlatBandwidth / 2e6)
                {
                    clampedOffset = (m_FlatBandwidth / 2e6);
                }
                else
                {
                    clampedOffset = offset;
                }

                // Evaluates the polynomial c0 + c1*x + c2*x^2 + ... at the clamped offset, with
                // Coefficients[0] as the constant term.
                for (int terms = 0; terms < upperCorrection.Coefficients.Length; terms++)
                {
                    upperValue += upperCorrection.Coefficients[terms] * xp;
                    xp *= clampedOffset;
                }

                if (lowerCorrection != null)
                {
                    xp = 1;
                    for (int terms = 0; terms < lowerCorrection.Coefficients.Length; terms++)
                    {
                        lowerValue += lowerCorrection.Coefficients[terms] * xp;
                        xp *= clampedOffset;
                    }

                    // Linear interpolation between the two calibration frequencies. Example: lower
                    // at 1 GHz, upper at 2 GHz, freq 1.25 GHz gives 0.25*upper + 0.75*lower.
                    rfToIfCorrections[count] = ((upperValue * (freq - lowerCorrection.Frequency)) -
                        (lowerValue * (freq - upperCorrection.Frequency))) / difference;
                }
                else
                {
                    // With only one calibration point (freq outside the table, an exact match, or
                    // a single-point table), its polynomial is used without interpolation.
                    rfToIfCorrections[count] = upperValue;
                }
            }
            // The values are only reordered, not negated. Compare with the phase compensator,
            // which also negates.
            if (ReverseCorrection)
            {
                Array.Reverse(rfToIfCorrections);
            }
            return true;
        }

        public bool IsCorrectionAvailable(MixFreqBandRouteSelectEnum band)
        {
            // This skips the compensation state check, so availability can be asked even while
            // compensation is off.
            ArrayList corrections = GetAvailableBandCorrectionValues(band, UserSweepTypeEnum.UseVirtualMixerSweep);

            if (corrections == null)
            {
                return false;
            }
            else
            {
                return (corrections.Count > 0);
            }
        }

        /// <summary>
        /// On return, upperCorrection is null only for an empty list. lowerCorrection is set only
        /// when freq lies strictly between two points, and difference is non-zero only in that
        /// case.
        /// </summary>
        protected static void FindCorrections(
            double freq,
            ArrayList corrections,
            out WidebandRfToIfCorrectionPoint upperCorrection,
            out WidebandRfToIfCorrectionPoint lowerCorrection,
            out double difference)
        {

            upperCorrection = null;
            lowerCorrection = null;
            difference = 0;

            if (corrections.Count == 0)
            {
                // there are no flatness tables, for example VW while in virtual
                // mixer, so just return
                return;
            }
            if (corrections.Count == 1)
            {
                upperCorrection = corrections.ToArray()[0] as WidebandRfToIfCorrectionPoint;
                return;
            }

            WidebandRfToIfCorrectionPoint point = new WidebandRfToIfCorrectionPoint(freq);

            // An exact frequency match returns that point alone. Otherwise the complement of the
            // result gives the index of the first larger point.
            int insertAt = corrections.BinarySearch(point);

            if (insertAt < 0)
            {
                insertAt = ~insertAt;
                if (insertAt < corrections.Count)
                {
                    upperCorrection = corrections.ToArray()[insertAt] as WidebandRfToIfCorrectionPoint;
                    if (insertAt != 0)
                    {
                        lowerCorrection = corrections.ToArray()[insertAt - 1] as WidebandRfToIfCorrectionPoint;
                        difference = upperCorrection.Frequency - lowerCorrection.Frequency;
                    }
                    // else freq is outside the table, so just use the first calibration point by itself.
                }
                else
                {
                    // freq is past the last element, so use the last element by itself.
                    upperCorrection = corrections.ToArray()[corrections.Count - 1] as WidebandRfToIfCorrectionPoint;
                }
            }
            else
            {
                upperCorrection = corrections.ToArray()[insertAt] as WidebandRfToIfCorrectionPoint;
            }
        }

        /// <summary>
        /// This is where the compensation is calculated and applied.
        /// </summary>
        public virtual bool GenerateCompensation(
            double freq,
            ArraySegment<double> freqPoints,
            ArrayList corrections)
        {
            // On failure nothing is pushed and m_correctionValid keeps the value Clear left.
            bool rc = this.CalculateCompensation(freq, freqPoints, corrections, m_RfIfCorrection);
            if (rc)
            {
                m_correctionValid = true;
                addCorrection(0, m_RfIfCorrection);
            }
            return rc;
        }

        /// <summary>
        /// Returns, per slot, whether the Alternative table supplied at least one point. A slot
        /// filled from the standard fallback still reports false.
        /// </summary>
        protected virtual bool[] loadAllTables()
        {
            bool[] result = new bool[this.correctionValues.Length];

            // The standard slots 0 to 7 are loaded in this loop, slot 7 being the external mixer
            // bands'.
            for (int count = 0; count < s_StandardBandCount; count++)
            {
                StringBuilder tableName = new StringBuilder();

                tableName.AppendFormat("{0}_Alternative_Band{1}", this.TableName, count);
                BasicCalFile calfile = AlignDataFactory.Instance.GetCalFile(tableName.ToString()) as BasicCalFile;
                if (calfile != null)
                {
                    loadTable(calfile, this.correctionValues[count]);
                    result[count] = this.correctionValues[count].Count > 0;
                }
                else
                {
                    result[count] = false;
                }

                // The standard table is read only when the Alternative file is missing or produced
                // no points.
                if (!result[count])
                {
                    tableName.Clear();
                    tableName.AppendFormat("{0}_Band{1}", this.TableName, count);
                    calfile = AlignDataFactory.Instance.GetCalFile(tableName.ToString()) as BasicCalFile;
                    if (calfile != null)
                    {
                        loadTable(calfile, this.correctionValues[count]);
                    }
                }
            }

            if (correctionValues.Length > s_StandardBandCount)
            {
                LoadVWTables();
            }

            // Cleared only after every table is read. A cal file change during the load marks the
            // tables stale again only if it fires after this line.
            m_tablesStale = false;
            return result;
        }

        private void LoadVWTables()
        {
            int index = s_StandardBandCount;

            for (int count = 7; count < 9; count++)
            {
                BaseCalFile calFile;
                // Loads in the order Band7N, Band7P, Band8N, Band8P into slots 8 to 11, matching
                // the indexing in GetVWBandCorrections.
                string fileName = String.Format("{0}_Band{1}N", this.TableName, count);
                calFile = AlignDataFactory.Instance.GetCalFile(fileName);
                loadTable(calFile as BasicCalFile, this.correctionValues[index++]);

                fileName = String.Format("{0}_Band{1}P", this.TableName, count);
                calFile = AlignDataFactory.Instance.GetCalFile(fileName);
                loadTable(calFile as BasicCalFile, this.correctionValues[index++]);
            }
        }

        /// <summary>
        /// The table is a flat run of values keyed 0, 1, 2, ...: a frequency, a term count n, then
        /// n coefficients, repeated. Parsing stops at the first missing key, so a trailing section
        /// with too few coefficients is dropped.
        /// </summary>
        protected void loadTable(BasicCalFile file, ArrayList correctionValue)
        {
            int i = 0;
            CalFileParseState state = CalFileParseState.getFreq;
            double freq = 0;
            int order = 0;
            int currentTerm = 0;
            double[] terms = null;
            // The list is emptied first, so a reload replaces the old points rather than appending
            // to them.
            correctionValue.Clear();

            Dictionary<int, double> table = file.GetTable();

            try
            {
                //
                // hacky end test, this might throw an expection, but in that case
                // we jump out of the loop, which is the desired result...
                //
                for (; table.ContainsKey(i); i++)
                {
                    switch (state)
                    {
                        case CalFileParseState.getFreq:
                            freq = table[i];
                            state = CalFileParseState.getOrder;
                            break;
                        case CalFileParseState.getOrder:
                            order = (int)table[i];
                            currentTerm = 0;
                            // A term count of zero or less makes the next coefficient store throw.
                            // The catch below then ends parsing and keeps the points already read.
                            terms = new double[order];
                            state = CalFileParseState.getCoefficient;
                            break;
                        case CalFileParseState.getCoefficient:
                            terms[currentTerm++] = table[i];
                            if (currentTerm == order)
                            {
                                // we are done with this section
                                state = CalFileParseState.getFreq;

                                WidebandRfToIfCorrectionPoint point = new WidebandRfToIfCorrectionPoint(freq, terms);
                                correctionValue.Add(point);
                            }
                            break;
                    }
                }
            }
            catch
            {
                // catching the expection, not a problem...
            }

            // Sorting is needed because the binary searches in FindCorrections and
            // AddNewCorrectionPoint depend on it.
            correctionValue.Sort();
        }
    }
}
