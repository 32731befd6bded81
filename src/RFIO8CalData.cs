/*
 * Loads and serves factory calibration tables for an eight-port RF input/output module.
 * MapCalFiles fetches each named table from AlignDataFactory, wraps it in a searchable or plain
 * array and registers it under a numeric file id in a dictionary; UnMapAllCalFiles releases them.
 * Lookups turn a frequency in kHz into a row position by searching a sorted frequency table, then
 * interpolate the matching loss, correction or temperature-slope table, mostly in milli-dB. A
 * checksum table holds a serial number and checksum per file id, and the alignment code uses the
 * row for file 5120 plus a status table to decide whether stored alignment must be cleared or
 * redone. The hardware type is decided once during mapping and gates which tables exist and are
 * read, while test helpers fill tables with synthetic values and dump helpers report attenuator
 * steps outside a band.
 */
#region Using Statements

using System;
using System.Collections.Generic;
using System.Text;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.Physics.Logging;
using System.Diagnostics;

#endregion

namespace HADS
{

    public class RFIO8CalData
    {
        /// <summary>
        /// Attenuator tables are laid out step-major: for step s and frequency row f the flat
        /// position is s * NUM_TX_ATTEN_FREQ + f, so 128 steps by 240 rows give 30720 entries per
        /// port.
        /// </summary>
        public const int NUM_TX_ATTEN_STEP = 128;
        public const int NUM_TX_ATTEN_FREQ = 240;
        /// <summary>
        /// The largest step index; the dump loop stops one below it because it also reads step n +
        /// 1.
        /// </summary>
        public const int MAX_TX_ATTEN_STEP = 127;
        public const int NUM_TX_DETECTOR_CL = 8;
        public const int NUM_TX_DETECTOR_ROW = 120;
        public const int NUM_TEMP_COMP_ROW = 18;
        public const int NUM_CABLELOSS_ROW = 11;
        public const int NUM_RX_FREQ_INDEX = 240;
        public const int NUM_GPS_FREQ = 240;
        public const int NUM_SYSALIGN_FREQ = 450;
        public const int NUM_BIAS_STEPS = 2;
        public const int DEFAULT_BIAS_NORMAL = 2;
        public const int DEFAULT_BIAS_LOWPOWER = 18;
        public const int NUM_STEPS_PER_DB = 4;
        public const int MAX_ATTEN_STEP = 127;
        /// <summary>
        /// Positions within the bias-steps table (file 5209): index 0 holds the low-power step and
        /// index 1 the normal-power step, as read by GetLowPowerBiasStep and GetNormalPowerBiasStep
        /// and written by SetDefaults.
        /// </summary>
        public const int TX_ATTEN_STEP_LOW_POWER_INDEX = 0;
        public const int TX_ATTEN_STEP_NORMAL_POWER_INDEX = 1;

        /// <summary>
        /// number of table rows for the preamp off and opt 012 offset in Khz
        /// </summary>
        public const int NUM_PREAMP_OFF_FREQINDEX = 250;

        /// <summary>
        /// The step spacing between the preamp data and the opt 012
        /// </summary>
        public const int NUM_INDEX_DELTA = 100;

        /// <summary>
        /// number of table rows for the tx delta offset in Khz
        /// </summary>
        public const int NUM_TX_DELTA_FREQINDEX = 350;

        /// <summary>
        /// Written into slot 0 of the status table by UpdateSysAlignData;
        /// HotplugAlignmentDataValidate clears alignment whose stored version is nonzero but lower
        /// than this, so raising it forces older data to be cleared.
        /// </summary>
        private const double ALIGN_VERSION = 3.0;

        /// <summary>
        /// Margin for comparing the stored version double: values below it count as not aligned,
        /// and it keeps a stored 2.995 from being treated as older than 3.0.
        /// </summary>
        private const double NEEDS_TO_ALIGN_DOUBLE_TOLERANCE = 0.01;

        #region Data Sets

        /// <summary>
        /// Sorted kHz frequencies for the TX attenuator tables; GetTxFreqTargetIndex searches it to
        /// produce the row position that each TX per-port lookup takes.
        /// </summary>
        private CalFileSortedSearchArray m_TxFreqIndex;
        /// <summary>
        /// One table per port, indexed by port number 0..7; the entries are created as sparse
        /// arrays so PreloadTxCaches can pre-cache them.
        /// </summary>
        private CalFileBasicArray[] m_TxAtten;
        private CalFileBasicArray[] m_TxInputCor;
        /// <summary>
        /// Per-port tables added to the attenuator loss when the low-power delta is requested;
        /// loaded only on internal hardware, so the elements stay null otherwise.
        /// </summary>
        private CalFileBasicArray[] m_Tx7dBDeltaAtten;

        private CalFileBasicArray m_TxDetectorFreqIndex;
        private CalFileBasicArray[] m_TxDetectorCal;

        private CalFileSortedSearchArray m_RxFreqIndex;
        private CalFileBasicArray[] m_RxPath;

        /// <summary>
        /// Sixteen calibration temperatures in ticks: slots 0..7 are read for TX ports and 8..15
        /// for RX inputs (input number plus 8); a value of zero or below disables temperature
        /// correction for that slot.
        /// </summary>
        private CalFileBasicArray m_TempCal;

        private CalFileSortedSearchArray m_ClFreqIndex;
        private CalFileBasicArray m_ClLoss;

        // these arrays are tied... they refer to the same unsorted frequency array
        private CalFileSortedSearchArray m_TempCompFreqIndex;
        private CalFileBasicArray m_TempCompTx;
        private CalFileBasicArray m_TempCompRxPaOn;
        private CalFileBasicArray m_TempCompRxPaOff;

        // these arrays are tied... they refer to the same unsorted frequency array
        private CalFileSortedSearchArray m_SysAlignFreqIndex;
        private CalFileBasicArray m_SysAlign0123DeltaMpa;
        private CalFileBasicArray m_SysAlign0123DeltaExt;
        private CalFileBasicArray m_SysAlign4567DeltaMpa;
        private CalFileBasicArray m_SysAlign4567DeltaExt;

        /// <summary>
        /// Slot 0 holds the alignment version: 0 after ClearSysAlignData and ALIGN_VERSION after
        /// UpdateSysAlignData; AlignmentNeeded and HotplugAlignmentDataValidate read it.
        /// </summary>
        private BasicCalFile m_SysAlignStatus;
        /// <summary>
        /// min and max dB value yielded from the factory.  Any calculated values that are to high or too low will result in the alignment being set to an error code.
        /// </summary>
        private BasicCalFile m_SysAlignDataLimits;

        private CalFileSortedSearchArray m_GpsFreqIndex;
        private CalFileBasicArray m_GpsLoss;

        private CalFileBasicArray m_TxBiasSteps;

        private CalFileSortedSearchArray m_PreampOffFreqIndex;
        private CalFileBasicArray m_PreampOffDelta;

        private CalFileSortedSearchArray m_TxDeltaFreqIndex;
        private CalFileBasicArray m_TxDelta;

        /// <summary>
        /// Per-file-id rows of serial number and checksum, read through FindHeaderRow and written
        /// through SetRow on the underlying CheckSumCalFile.
        /// </summary>
        private CalFileSmartCheckSumArray m_CheckSums;
        #endregion Data Sets

        //Map files
        private Dictionary<int, CalFileBasicArray> m_dataMap;

        //The serial number of whatever BBIQ unit is installed.
        private string m_connectedSerialNumber;

        /// <summary>
        /// True when the EXTC system-alignment frequency file exists; MapCalFiles sets it false
        /// when it has to fall back to the plain file, and from then on the preamp-off, TX-delta
        /// and 7 dB delta tables are neither loaded nor read.
        /// </summary>
        private bool m_IsInternalRFIO8HardwareType;

        #region CTOR and Mappings

        /// <summary>
        /// Only allocates the per-port arrays; their elements and every other table stay null until
        /// MapCalFiles runs, so no lookup may be called before it.
        /// </summary>
        public RFIO8CalData()
        {
            m_dataMap = new Dictionary<int, CalFileBasicArray>();
            m_TxAtten = new CalFileBasicArray[8];
            m_Tx7dBDeltaAtten = new CalFileBasicArray[8];
            m_RxPath = new CalFileBasicArray[8];
            m_TxDetectorCal = new CalFileBasicArray[8];
            m_TxInputCor = new CalFileBasicArray[8];
            m_connectedSerialNumber = "";
            m_IsInternalRFIO8HardwareType = true; // Default to true.  Sent over after being read in on opening the data.
        }


        /// <summary>
        /// Must run once on a fresh instance: Dictionary.Add throws on a repeated id, and
        /// UnMapAllCalFiles leaves the map null. Each GetCalFile result is cast with "as", so a
        /// missing or differently typed file arrives as null, which the two fallbacks below rely
        /// on. The row counts passed to each wrapper match the constants the lookup methods later
        /// interpolate over.
        /// </summary>
        public void MapCalFiles()
        {
            //
            // Multi-Purpose RF IO 8
            //   5010,5011,5012,5013,5014,5015,5016,5017,5018 = RFIO8 TX
            //   5020,5021,5022,5023,5024,5025,5026,5027 = RFIO8 TX 7 dB Delta Atten
            //   5110,5111,5112,5113,5114,5115,5116,5117,5118 = RFIO8Receiver,
            //   5120,5121,5122,5123,5124 = RFIO8 Sys Alignment,
            //   5130,5131 = RFIO8 Preamp Off Delta
            //   5209,5210,5211,5212,5213,5214,5215,5216,5217,5218 = RFIO8 Diagnostics, & Other
            //   5219 RFIO8 Cal Temperatures
            //   5220,5221,5222,5223,5224,5225,5226,5227 Temp Comp, RF IO 8 Cable Loss and GPS Loss
            //   5230,5231,5232,5233,5234,5235,5236,5237 TX Input Action Correction
            //   5240,5241 RFIO8 Delta for Atten Steps


            BasicCalFile calFile;
            // The frequency index is wrapped in a sorted-search array so lookups can binary search
            // it; the TX tables that follow are indexed by its rows.
            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_FreqIndex") as BasicCalFile;
            m_TxFreqIndex = new CalFileSortedSearchArray(calFile, NUM_TX_ATTEN_FREQ);
            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_Port0Atten") as BasicCalFile;
            // Sparse wrappers are built without a row count, unlike the fixed-size arrays used for
            // most other tables; PreloadTxCaches later casts them back to CalFileSparseArray.
            m_TxAtten[0] = new CalFileSparseArray(calFile);
            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_Port1Atten") as BasicCalFile;
            m_TxAtten[1] = new CalFileSparseArray(calFile);
            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_Port2Atten") as BasicCalFile;
            m_TxAtten[2] = new CalFileSparseArray(calFile);
            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_Port3Atten") as BasicCalFile;
            m_TxAtten[3] = new CalFileSparseArray(calFile);
            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_Port4Atten") as BasicCalFile;
            m_TxAtten[4] = new CalFileSparseArray(calFile);
            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_Port5Atten") as BasicCalFile;
            m_TxAtten[5] = new CalFileSparseArray(calFile);
            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_Port6Atten") as BasicCalFile;
            m_TxAtten[6] = new CalFileSparseArray(calFile);
            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_Port7Atten") as BasicCalFile;
            m_TxAtten[7] = new CalFileSparseArray(calFile);

            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_INPUTPORT0") as BasicCalFile;
            m_TxInputCor[0] = new CalFileArray(calFile, NUM_TX_ATTEN_FREQ);
            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_INPUTPORT1") as BasicCalFile;
            m_TxInputCor[1] = new CalFileArray(calFile, NUM_TX_ATTEN_FREQ);
            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_INPUTPORT2") as BasicCalFile;
            m_TxInputCor[2] = new CalFileArray(calFile, NUM_TX_ATTEN_FREQ);
            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_INPUTPORT3") as BasicCalFile;
            m_TxInputCor[3] = new CalFileArray(calFile, NUM_TX_ATTEN_FREQ);
            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_INPUTPORT4") as BasicCalFile;
            m_TxInputCor[4] = new CalFileArray(calFile, NUM_TX_ATTEN_FREQ);
            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_INPUTPORT5") as BasicCalFile;
            m_TxInputCor[5] = new CalFileArray(calFile, NUM_TX_ATTEN_FREQ);
            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_INPUTPORT6") as BasicCalFile;
            m_TxInputCor[6] = new CalFileArray(calFile, NUM_TX_ATTEN_FREQ);
            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_INPUTPORT7") as BasicCalFile;
            m_TxInputCor[7] = new CalFileArray(calFile, NUM_TX_ATTEN_FREQ);

            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_RX_FreqIndex") as BasicCalFile;
            m_RxFreqIndex = new CalFileSortedSearchArray(calFile, NUM_RX_FREQ_INDEX);
            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_RX_Port0Path") as BasicCalFile;
            // Twice the frequency row count: entries 0..239 hold the preamp-off path and 240..479
            // the preamp-on path, the layout GetRxPathLossmDb selects with row 0 or 1 and
            // GenerateRnDTempRxPathData writes.
            m_RxPath[0] = new CalFileArray(calFile, NUM_RX_FREQ_INDEX * 2);
            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_RX_Port1Path") as BasicCalFile;
            m_RxPath[1] = new CalFileArray(calFile, NUM_RX_FREQ_INDEX * 2);
            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_RX_Port2Path") as BasicCalFile;
            m_RxPath[2] = new CalFileArray(calFile, NUM_RX_FREQ_INDEX * 2);
            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_RX_Port3Path") as BasicCalFile;
            m_RxPath[3] = new CalFileArray(calFile, NUM_RX_FREQ_INDEX * 2);
            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_RX_Port4Path") as BasicCalFile;
            m_RxPath[4] = new CalFileArray(calFile, NUM_RX_FREQ_INDEX * 2);
            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_RX_Port5Path") as BasicCalFile;
            m_RxPath[5] = new CalFileArray(calFile, NUM_RX_FREQ_INDEX * 2);
            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_RX_Port6Path") as BasicCalFile;
            m_RxPath[6] = new CalFileArray(calFile, NUM_RX_FREQ_INDEX * 2);
            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_RX_Port7Path") as BasicCalFile;
            m_RxPath[7] = new CalFileArray(calFile, NUM_RX_FREQ_INDEX * 2);

            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_CAL_Temps") as BasicCalFile;
            // Sixteen slots, eight for TX ports and eight for RX inputs.
            m_TempCal = new CalFileArray(calFile, 16);

            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_PwrCalFreqIndex") as BasicCalFile;
            // The detector frequency index and per-port detector tables are plain arrays with no
            // row count and no lookup method here; they are only mapped, exposed through
            // GetCalFile and disconnected.
            m_TxDetectorFreqIndex = new CalFileBasicArray(calFile);
            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_Port0PwrCal") as BasicCalFile;
            m_TxDetectorCal[0] = new CalFileBasicArray(calFile);
            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_Port1PwrCal") as BasicCalFile;
            m_TxDetectorCal[1] = new CalFileBasicArray(calFile);
            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_Port2PwrCal") as BasicCalFile;
            m_TxDetectorCal[2] = new CalFileBasicArray(calFile);
            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_Port3PwrCal") as BasicCalFile;
            m_TxDetectorCal[3] = new CalFileBasicArray(calFile);
            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_Port4PwrCal") as BasicCalFile;
            m_TxDetectorCal[4] = new CalFileBasicArray(calFile);
            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_Port5PwrCal") as BasicCalFile;
            m_TxDetectorCal[5] = new CalFileBasicArray(calFile);
            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_Port6PwrCal") as BasicCalFile;
            m_TxDetectorCal[6] = new CalFileBasicArray(calFile);
            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_Port7PwrCal") as BasicCalFile;
            m_TxDetectorCal[7] = new CalFileBasicArray(calFile);

            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_CABLE_FREQINDEX") as BasicCalFile;
            m_ClFreqIndex = new CalFileSortedSearchArray(calFile, NUM_CABLELOSS_ROW);
            // Prefers the EXTC cable-loss file and falls back to the plain one when the factory
            // returns null for it.
            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_CABLE_LOSS_EXTC") as BasicCalFile; //7016B/7818B new cable files
            if (calFile == null)
            {
                calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_CABLE_LOSS") as BasicCalFile;  //7016A new cable files
            }
            m_ClLoss = new CalFileArray(calFile, NUM_CABLELOSS_ROW);

            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TEMP_FREQINDEX") as BasicCalFile;
            m_TempCompFreqIndex = new CalFileSortedSearchArray(calFile, NUM_TEMP_COMP_ROW);
            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TEMP_TX") as BasicCalFile;
            m_TempCompTx = new CalFileArray(calFile, NUM_TEMP_COMP_ROW);
            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TEMP_RX_PA_OFF") as BasicCalFile;
            m_TempCompRxPaOff = new CalFileArray(calFile, NUM_TEMP_COMP_ROW);
            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TEMP_RX_PA_ON") as BasicCalFile;
            m_TempCompRxPaOn = new CalFileArray(calFile, NUM_TEMP_COMP_ROW);

            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_GPS_FREQINDEX") as BasicCalFile;
            m_GpsFreqIndex = new CalFileSortedSearchArray(calFile, NUM_GPS_FREQ);
            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_GPS_LOSS") as BasicCalFile;
            m_GpsLoss = new CalFileArray(calFile, NUM_GPS_FREQ);

            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_SYSALIGN_FREQINDEX_EXTC") as BasicCalFile;
            // The presence of the EXTC frequency file decides the hardware type for the whole
            // instance; the fallback path marks it external.
            if (calFile == null)
            {
                calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_SYSALIGN_FREQINDEX") as BasicCalFile;
                m_IsInternalRFIO8HardwareType = false;
            }
            m_SysAlignFreqIndex = new CalFileSortedSearchArray(calFile, NUM_SYSALIGN_FREQ);
            // The four delta tables share the sorted frequency index above and are sized to its
            // 450 rows; GetRxSysAlignCorrmDb picks one of them per call.
            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_SYSALIGN_0123_DELTA_MPA") as BasicCalFile;
            m_SysAlign0123DeltaMpa = new CalFileArray(calFile, NUM_SYSALIGN_FREQ);
            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_SYSALIGN_0123_DELTA_EXT") as BasicCalFile;
            m_SysAlign0123DeltaExt = new CalFileArray(calFile, NUM_SYSALIGN_FREQ);
            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_SYSALIGN_4567_DELTA_MPA") as BasicCalFile;
            m_SysAlign4567DeltaMpa = new CalFileArray(calFile, NUM_SYSALIGN_FREQ);
            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_SYSALIGN_4567_DELTA_EXT") as BasicCalFile;
            m_SysAlign4567DeltaExt = new CalFileArray(calFile, NUM_SYSALIGN_FREQ);

            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_BIAS_STEPS") as BasicCalFile;
            m_TxBiasSteps = new CalFileArray(calFile, NUM_BIAS_STEPS);

            // Status and limits are kept as raw cal files, not array wrappers; the limit getters
            // check the limits file for null before reading it.
            m_SysAlignStatus = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_SYSALIGN_STATUS") as BasicCalFile;
            calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_SYSALIGN_LIMITS") as BasicCalFile;
            m_SysAlignDataLimits = calFile;

            // Tables that exist only on internal hardware; both loading and map registration are
            // gated, so GetCalFile on ids 5020..5027, 5130, 5131, 5240 or 5241 throws
            // KeyNotFoundException on external hardware.
            if (m_IsInternalRFIO8HardwareType)
            {
                calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_PREAMP_OFF_FREQINDEX") as BasicCalFile;
                m_PreampOffFreqIndex = new CalFileSortedSearchArray(calFile, NUM_PREAMP_OFF_FREQINDEX);
                calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_PREAMP_OFF_DELTA") as BasicCalFile;
                m_PreampOffDelta = new CalFileArray(calFile, NUM_PREAMP_OFF_FREQINDEX);


                //Rev 330 is adding detail to the preamp off data and the atten 0 vs atten n addtitions.

                calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_DELTA_FREQINDEX") as BasicCalFile;
                // 350 rows versus 250 for the preamp-off table; ClearMpaDeltaCalData zeroes each
                // to its own count.
                m_TxDeltaFreqIndex = new CalFileSortedSearchArray(calFile, NUM_TX_DELTA_FREQINDEX);
                calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_DELTA") as BasicCalFile;
                m_TxDelta = new CalFileArray(calFile, NUM_TX_DELTA_FREQINDEX);

                calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_7DBDELTA_Port0Atten") as BasicCalFile;
                m_Tx7dBDeltaAtten[0] = new CalFileArray(calFile, NUM_TX_ATTEN_FREQ);
                calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_7DBDELTA_Port1Atten") as BasicCalFile;
                m_Tx7dBDeltaAtten[1] = new CalFileArray(calFile, NUM_TX_ATTEN_FREQ);
                calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_7DBDELTA_Port2Atten") as BasicCalFile;
                m_Tx7dBDeltaAtten[2] = new CalFileArray(calFile, NUM_TX_ATTEN_FREQ);
                calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_7DBDELTA_Port3Atten") as BasicCalFile;
                m_Tx7dBDeltaAtten[3] = new CalFileArray(calFile, NUM_TX_ATTEN_FREQ);
                calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_7DBDELTA_Port4Atten") as BasicCalFile;
                m_Tx7dBDeltaAtten[4] = new CalFileArray(calFile, NUM_TX_ATTEN_FREQ);
                calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_7DBDELTA_Port5Atten") as BasicCalFile;
                m_Tx7dBDeltaAtten[5] = new CalFileArray(calFile, NUM_TX_ATTEN_FREQ);
                calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_7DBDELTA_Port6Atten") as BasicCalFile;
                m_Tx7dBDeltaAtten[6] = new CalFileArray(calFile, NUM_TX_ATTEN_FREQ);
                calFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_TX_7DBDELTA_Port7Atten") as BasicCalFile;
                m_Tx7dBDeltaAtten[7] = new CalFileArray(calFile, NUM_TX_ATTEN_FREQ);

                //Add these to the dictionary
                m_dataMap.Add(5020, m_Tx7dBDeltaAtten[0]);
                m_dataMap.Add(5021, m_Tx7dBDeltaAtten[1]);
                m_dataMap.Add(5022, m_Tx7dBDeltaAtten[2]);
                m_dataMap.Add(5023, m_Tx7dBDeltaAtten[3]);
                m_dataMap.Add(5024, m_Tx7dBDeltaAtten[4]);
                m_dataMap.Add(5025, m_Tx7dBDeltaAtten[5]);
                m_dataMap.Add(5026, m_Tx7dBDeltaAtten[6]);
                m_dataMap.Add(5027, m_Tx7dBDeltaAtten[7]);

                m_dataMap.Add(5130, m_PreampOffFreqIndex);
                m_dataMap.Add(5131, m_PreampOffDelta);

                m_dataMap.Add(5240, m_TxDeltaFreqIndex);
                m_dataMap.Add(5241, m_TxDelta);
            }


            // Cast to CheckSumCalFile rather than BasicCalFile, because the header methods use its
            // CalRow type and SetRow.
            CheckSumCalFile checkSumFile = AlignDataFactory.Instance.GetCalFile("MPA_RFIO8_Checksums") as CheckSumCalFile;
            m_CheckSums = new CalFileSmartCheckSumArray(checkSumFile);


            //Create pointers to the calibration data
            m_dataMap.Add(5010, m_TxFreqIndex);
            // File ids as listed in the comment at the top of this method; GetCalFile and
            // SetDefaults look tables up by these ids.
            m_dataMap.Add(5011, m_TxAtten[0]);
            m_dataMap.Add(5012, m_TxAtten[1]);
            m_dataMap.Add(5013, m_TxAtten[2]);
            m_dataMap.Add(5014, m_TxAtten[3]);
            m_dataMap.Add(5015, m_TxAtten[4]);
            m_dataMap.Add(5016, m_TxAtten[5]);
            m_dataMap.Add(5017, m_TxAtten[6]);
            m_dataMap.Add(5018, m_TxAtten[7]);
            m_dataMap.Add(5110, m_RxFreqIndex);
            m_dataMap.Add(5111, m_RxPath[0]);
            m_dataMap.Add(5112, m_RxPath[1]);
            m_dataMap.Add(5113, m_RxPath[2]);
            m_dataMap.Add(5114, m_RxPath[3]);
            m_dataMap.Add(5115, m_RxPath[4]);
            m_dataMap.Add(5116, m_RxPath[5]);
            m_dataMap.Add(5117, m_RxPath[6]);
            m_dataMap.Add(5118, m_RxPath[7]);
            m_dataMap.Add(5120, m_SysAlignFreqIndex);
            m_dataMap.Add(5121, m_SysAlign0123DeltaMpa);
            m_dataMap.Add(5122, m_SysAlign0123DeltaExt);
            m_dataMap.Add(5123, m_SysAlign4567DeltaMpa);
            m_dataMap.Add(5124, m_SysAlign4567DeltaExt);
            m_dataMap.Add(5209, m_TxBiasSteps);
            m_dataMap.Add(5210, m_TxDetectorFreqIndex);
            m_dataMap.Add(5211, m_TxDetectorCal[0]);
            m_dataMap.Add(5212, m_TxDetectorCal[1]);
            m_dataMap.Add(5213, m_TxDetectorCal[2]);
            m_dataMap.Add(5214, m_TxDetectorCal[3]);
            m_dataMap.Add(5215, m_TxDetectorCal[4]);
            m_dataMap.Add(5216, m_TxDetectorCal[5]);
            m_dataMap.Add(5217, m_TxDetectorCal[6]);
            m_dataMap.Add(5218, m_TxDetectorCal[7]);
            m_dataMap.Add(5219, m_TempCal);
            m_dataMap.Add(5220, m_ClFreqIndex);
            m_dataMap.Add(5221, m_ClLoss);
            m_dataMap.Add(5222, m_GpsFreqIndex);
            m_dataMap.Add(5223, m_GpsLoss);
            m_dataMap.Add(5224, m_TempCompFreqIndex);
            m_dataMap.Add(5225, m_TempCompTx);
            m_dataMap.Add(5226, m_TempCompRxPaOff);
            m_dataMap.Add(5227, m_TempCompRxPaOn);
            m_dataMap.Add(5230, m_TxInputCor[0]);
            m_dataMap.Add(5231, m_TxInputCor[1]);
            m_dataMap.Add(5232, m_TxInputCor[2]);
            m_dataMap.Add(5233, m_TxInputCor[3]);
            m_dataMap.Add(5234, m_TxInputCor[4]);
            m_dataMap.Add(5235, m_TxInputCor[5]);
            m_dataMap.Add(5236, m_TxInputCor[6]);
            m_dataMap.Add(5237, m_TxInputCor[7]);
        }

        /// <summary>
        /// Drops the id map first and then disconnects each wrapper; after this GetCalFile and the
        /// lookups fail, and since the map is now null a new instance is needed to map again. The
        /// internal-only tables are disconnected under the same flag that loaded them.
        /// </summary>
        public void UnMapAllCalFiles()
        {
            if (m_dataMap != null)
            {
                m_dataMap.Clear();
                m_dataMap = null;
            }
            m_TxFreqIndex.DisconnectCalFile();
            m_RxFreqIndex.DisconnectCalFile();
            m_TempCal.DisconnectCalFile();
            m_TxDetectorFreqIndex.DisconnectCalFile();

            m_ClFreqIndex.DisconnectCalFile();
            m_ClLoss.DisconnectCalFile();

            m_TempCompFreqIndex.DisconnectCalFile();
            m_TempCompTx.DisconnectCalFile();
            m_TempCompRxPaOff.DisconnectCalFile();
            m_TempCompRxPaOn.DisconnectCalFile();

            m_GpsFreqIndex.DisconnectCalFile();
            m_GpsLoss.DisconnectCalFile();

            m_SysAlignFreqIndex.DisconnectCalFile();
            m_SysAlign0123DeltaMpa.DisconnectCalFile();
            m_SysAlign0123DeltaExt.DisconnectCalFile();
            m_SysAlign4567DeltaMpa.DisconnectCalFile();
            m_SysAlign4567DeltaExt.DisconnectCalFile();
            m_SysAlign0123DeltaMpa.DisconnectCalFile();
            m_SysAlign0123DeltaMpa.DisconnectCalFile();
            m_SysAlign0123DeltaMpa.DisconnectCalFile();

            m_TxBiasSteps.DisconnectCalFile();

            // Each of these four port arrays has eight elements, all filled by MapCalFiles
            // regardless of hardware type.
            for (int n = 0; n < 8; n++)
            {
                m_TxAtten[n].DisconnectCalFile();
                m_RxPath[n].DisconnectCalFile();
                m_TxDetectorCal[n].DisconnectCalFile();
                m_TxInputCor[n].DisconnectCalFile();
            }


            if (m_IsInternalRFIO8HardwareType)
            {
                m_PreampOffFreqIndex.DisconnectCalFile();
                m_PreampOffDelta.DisconnectCalFile();
                m_TxDeltaFreqIndex.DisconnectCalFile();
                m_TxDelta.DisconnectCalFile();
                for (int n = 0; n < 8; n++)
                {
                    m_Tx7dBDeltaAtten[n].DisconnectCalFile();
                }
            }

            m_CheckSums.DisconnectCalFile();
        }

        #endregion CTOR and Mappings


        #region SCPI Support

        // use these three to create a check sum calibration file
        // The MPAA tool will read the serial number and the check sum and
        // it must make calls to the OCXO hardware.  It cannot communicate with 
        // SCPI commands.  WriteSerialNumber - WriteCheckSum - SaveCheckSumsToDisk
        /// <summary>
        /// Does this serial number and sum equal what we have in out factory align files?
        /// If so, we may not need to align.
        /// </summary>
        /// <param name="installedHeader"></param>
        /// <param name="checkSum"></param>
        /// <param name="fileNum"></param>
        /// <returns></returns>
        public bool IsHeaderEqual(string installedHeader, string checkSum, int fileNum)
        {
            // Locks on the instance so a header read cannot interleave with the header write
            // methods below, which take the same lock.
            lock (this)
            {
                bool result = false;
                CheckSumCalFile.CalRow row = FindHeaderRow(fileNum);
                if (row.RowFound)
                {
                    string serialNumInFile = row.SerialNumber;
                    string checkSumInFile = row.CheckSum;
                    // Both fields must match under a case-sensitive, culture-aware string.Compare;
                    // a missing row always gives false.
                    result = (string.Compare(serialNumInFile, installedHeader) == 0) &&
                             (string.Compare(checkSumInFile, checkSum) == 0);
                }
                return result;
            }
        }

        //To record the new serial number.
        public void WriteSerialNumber(string sn, int fileNum)
        {
            lock (this)
            {
                CheckSumCalFile.CalRow row = FindHeaderRow(fileNum);
                row.SerialNumber = sn;
                // A new row gets the "Invalid" checksum, so IsHeaderEqual stays false until
                // WriteCheckSum stores a real one.
                if (!row.RowFound)
                {
                    row.CheckSum = "Invalid";
                }
                ((CheckSumCalFile)m_CheckSums.CalFile).SetRow(fileNum, row, true);
            }
        }

        // This is only for the internalMPAA.  Store new factory check sum
        public void WriteCheckSum(string checkSum, int fileNum)
        {
            lock (this)
            {
                CheckSumCalFile.CalRow row = FindHeaderRow(fileNum);
                if (!row.RowFound)
                {
                    // A new row gets the "Starter" serial number, so IsHeaderEqual matches only
                    // after WriteSerialNumber or WriteFullHeader sets the real one.
                    row.SerialNumber = "Starter";
                }
                row.CheckSum = checkSum;
                ((CheckSumCalFile)m_CheckSums.CalFile).SetRow(fileNum, row, true);
            }
        }

        // This is for the internalMPAA and SCPI interface because it's written as a BBIQ SCPI call.
        public void SaveCheckSumsToDisk()
        {
            lock (this)
            {
                m_CheckSums.CalFile.Update();
            }
        }

        // This is for the internalMPAA.  Store new factory check sum and serial number.  
        // This may be used instead of multiple calls.
        public void WriteFullHeader(string sn, string checkSum, int fileNum)
        {
            lock (this)
            {
                // Overwrites both fields whether or not the row existed; ClearSysAlignData and
                // UpdateSysAlignData use it on id 5120 with checksums "0" and "2".
                CheckSumCalFile.CalRow row = FindHeaderRow(fileNum);
                row.SerialNumber = sn;
                row.CheckSum = checkSum;
                ((CheckSumCalFile)m_CheckSums.CalFile).SetRow(fileNum, row, true);
            }
        }

        /// <summary>
        /// return true even if a row exists but the sn is empty
        /// </summary>
        /// <param name="fileNum"></param>
        /// <returns></returns>
        public bool HasCheckSum(int fileNum)
        {
            lock (this)
            {
                bool rowExists = false;
                CheckSumCalFile.CalRow row = FindHeaderRow(fileNum);
                rowExists = row.RowFound;
                return rowExists;
            }
        }

        public int GetLowPowerBiasStep()
        {
            // Reads slot 0 of the bias-steps table and truncates the double toward zero, so 72.9
            // would give 72.
            return (int)(m_TxBiasSteps.GetValue(TX_ATTEN_STEP_LOW_POWER_INDEX));
        }

        public int GetNormalPowerBiasStep()
        {
            return (int)(m_TxBiasSteps.GetValue(TX_ATTEN_STEP_NORMAL_POWER_INDEX));
        }
        // Check to see if this calibration file has its defaults loaded in already.
        // If not, write them
        public bool SetDefaults(int fileN)
        {
            bool write = false;
            // Only the bias-steps file (5209) has defaults: low power 72 and normal 8. Any other
            // id writes nothing and returns false. The call needs MapCalFiles to have run, since
            // GetCalFile reads the id map.
            if (fileN == 5209)
            {
                Dictionary<int, double> clStepFreq = new Dictionary<int, double>();
                clStepFreq.Add(TX_ATTEN_STEP_LOW_POWER_INDEX, 72);
                clStepFreq.Add(TX_ATTEN_STEP_NORMAL_POWER_INDEX, 8);

                GetCalFile(fileN).CopyFrom(clStepFreq);
                write = true;
            }
            return write;
        }

        /// <summary>
        /// Generate a TX khz Freq Index at test program creation time
        /// </summary>
        /// <param name="calFile"></param>
        public void GenerateRnDTempTxFreqData(BasicCalFile calFile)
        {
            // Rows 0..239 get GenerateTestKhzFreq values, starting at 1000 kHz and rising about
            // 24996 kHz per row to 5975004 kHz at row 239.
            Dictionary<int, double> dict = new Dictionary<int, double>();

            for (int n = 0; n < NUM_TX_ATTEN_FREQ; n++)
            {
                int freqKhz = GenerateTestKhzFreq(n);
                dict.Add(n, freqKhz);
            }
            calFile.CopyFrom(dict);
        }

        /// <summary>
        /// Generate a TX Atten Data at test program creation time
        /// </summary>
        /// <param name="calFile"></param>
        public void GenerateRnDTempTxAttenData(BasicCalFile calFile)
        {
            // Writes 128 × 240 = 30720 entries in step-major order, the layout GetTxAttenIndex and
            // PreloadTxCaches assume; each value is 250 × step + 4000, independent of the
            // frequency row.
            Dictionary<int, double> dict = new Dictionary<int, double>();

            int index = 0;
            for (int attenStep = 0; attenStep < NUM_TX_ATTEN_STEP; attenStep++)
            {
                for (int freqIndex = 0; freqIndex < NUM_TX_ATTEN_FREQ; freqIndex++)
                {
                    int lossnDb = GenerateTestAttenLossmDm(attenStep, freqIndex);
                    dict.Add(index++, lossnDb);
                }
            }
            calFile.CopyFrom(dict);
        }

        /// <summary>
        /// Generate an RX Khz Freq Index at test program creation time
        /// </summary>
        /// <param name="calFile"></param>
        public void GenerateRnDTempRxFreqData(BasicCalFile calFile)
        {
            // Same synthetic frequencies as the TX index, stored through a double.
            Dictionary<int, double> dict = new Dictionary<int, double>();

            for (int n = 0; n < NUM_RX_FREQ_INDEX; n++)
            {
                double freqKhz = GenerateTestKhzFreq(n);
                dict.Add(n, freqKhz);
            }
            calFile.CopyFrom(dict);
        }

        /// <summary>
        /// Generate RX ports values at test program creation time
        /// </summary>
        /// <param name="calFile"></param>
        public void GenerateRnDTempRxPathData(BasicCalFile calFile)
        {
            // The outer loop is the preamp state, so the first 240 entries are preamp off (15005
            // each) and the next 240 preamp on (5 each), matching the two-row layout
            // GetRxPathLossmDb reads.
            Dictionary<int, double> dict = new Dictionary<int, double>();

            int index = 0;
            for (int pathPreampOffOn = 0; pathPreampOffOn < 2; pathPreampOffOn++)
            {
                for (int freqIndex = 0; freqIndex < NUM_RX_FREQ_INDEX; freqIndex++)
                {
                    int lossnDb = GenerateTestRxLossmDm(freqIndex, pathPreampOffOn == 1);
                    dict.Add(index++, lossnDb);
                }
            }
            calFile.CopyFrom(dict);
        }

        /// <summary>
        /// Generate a Cal temperture at test program creation time
        /// </summary>
        /// <param name="calFile"></param>
        public void GenerateRnDTempCalTemp(BasicCalFile calFile)
        {
            // Each of the 16 temperatures is set to -1, which both temperature-correction methods
            // treat as no reference, so they return 0.
            Dictionary<int, double> dict = new Dictionary<int, double>();

            int index = 0;
            for (int n = 0; n < 16; n++)
            {
                double tempTicks = -1;
                dict.Add(index++, tempTicks);
            }
            calFile.CopyFrom(dict);
        }

        /// <summary>
        /// Generate GPS Freq index at test program creation time
        /// </summary>
        /// <param name="calFile"></param>
        public void GenerateRnDTempGPSFreqIndex(BasicCalFile calFile)
        {
            Dictionary<int, double> dict = new Dictionary<int, double>();

            for (int n = 0; n < NUM_GPS_FREQ; n++)
            {
                double freqKhz = GenerateTestKhzFreq(n);
                dict.Add(n, freqKhz);
            }
            calFile.CopyFrom(dict);
        }

        /// <summary>
        /// Generate the GPS loss data at test program creation time
        /// </summary>
        /// <param name="calFile"></param>
        public void GenerateRnDTempGPSLoss(BasicCalFile calFile)
        {
            // Every one of the 240 rows gets a flat 32800.
            Dictionary<int, double> dict = new Dictionary<int, double>();

            for (int n = 0; n < NUM_GPS_FREQ; n++)
            {
                double lossnDb = 32800d;
                dict.Add(n, lossnDb);
            }
            calFile.CopyFrom(dict);
        }

        /// <summary>
        /// Generate the Inout Corrections at test program creation time
        /// </summary>
        /// <param name="calFile"></param>
        public void GenerateRnDTempInputCor(BasicCalFile calFile)
        {
            // Zero correction for all 240 rows, so the loopback term in GetTxAttenLossmDb adds
            // nothing with this data.
            Dictionary<int, double> dict = new Dictionary<int, double>();

            int index = 0;
            for (int n = 0; n < NUM_TX_ATTEN_FREQ; n++)
            {
                double lossnDb = 0;
                dict.Add(index++, lossnDb);
            }
            calFile.CopyFrom(dict);
        }

        /// <summary>
        /// Generate Delta Atten at test program creation time
        /// </summary>
        /// <param name="calFile"></param>
        public void GenerateRnDTempTx7dBDeltaAttenData(BasicCalFile calFile)
        {
            // Every one of the 240 rows holds 7000, which is 7 dB in the milli-dB units
            // GetTxAttenLossmDb adds it in.
            Dictionary<int, double> dict = new Dictionary<int, double>();

            for (int n = 0; n < NUM_TX_ATTEN_FREQ; n++)
            {
                dict.Add(n, 7000);
            }
            calFile.CopyFrom(dict);
        }
        #endregion SCPI Support

        #region MPA Support

        /// <summary>
        /// quick gui dump
        /// </summary>
        /// <param name="fileN"></param>
        /// <returns></returns>
        public BasicCalFile GetCalFile(int fileN)
        {
            // Looks the id up in the map and returns the underlying cal file; an id not registered
            // by MapCalFiles throws KeyNotFoundException, and after UnMapAllCalFiles the map
            // itself is null.
            return (BasicCalFile)m_dataMap[fileN].CalFile;
        }



        #region RX

        /// <summary>
        /// Since the front end is based on the input frequency, the index used 
        /// in the GetRxPathLossmDb function below NEEDS to be calculated
        /// first!!! Call this PRIOR to getting the receive loss.
        /// </summary>
        /// <param name="frequencykHz"></param>
        /// <returns></returns>
        public double GetRxFreqTargetIndex(int frequencykHz)
        {
            // Returns a double row position in the RX frequency table, which GetRxPathLossmDb and
            // callers pass on as targetIndex.
            return m_RxFreqIndex.BinarySearchNearestIndex(frequencykHz);
        }

        /// <param name="targetIndex"></param>
        /// <param name="inputPath"></param>
        /// <param name="preampOn"></param>
        /// <returns></returns>
        public double GetRxPathLossmDb(double targetIndex, ExternalSignalInput inputPath, bool preampOn)
        {
            // The second coordinate picks the row of the 2-D table: 0 for the preamp-off half and
            // 1 for the preamp-on half, each NUM_RX_FREQ_INDEX entries long.
            int hardCodePreampAdd = preampOn ? 1 : 0; // zero (no preamp) or one (with preamp) * table offset
            // The input enum value is used directly as the port array index, so it must be 0..7.
            int rfPath = (int)inputPath;
            return CRFSCalDBIndexing.Interpolate2D(targetIndex, hardCodePreampAdd, NUM_RX_FREQ_INDEX, m_RxPath[rfPath]);
        }


        /// <param name="frequencykHz"></param>
        /// <param name="inputPath"></param>
        /// <param name="EXTpreampOn"></param>
        /// <returns></returns>
        public double GetRxSysAlignCorrmDb(int frequencykHz, ExternalSignalInput inputPath, bool EXTpreampOn)
        {
            double result = 0;
            CalFileBasicArray calFile = null;
            // Internal hardware always uses the MPA delta tables; external hardware uses the EXT
            // tables only while the external preamp is on. Inputs 0..3 use the 0123 table and 4..7
            // the 4567 table; for example input 5 on external hardware with the preamp on reads
            // m_SysAlign4567DeltaExt.
            if (m_IsInternalRFIO8HardwareType)
            {
                calFile = ((int)inputPath < 4) ? m_SysAlign0123DeltaMpa : m_SysAlign4567DeltaMpa;
            }
            else
            {
                if (EXTpreampOn)
                {
                    calFile = ((int)inputPath < 4) ? m_SysAlign0123DeltaExt : m_SysAlign4567DeltaExt;
                }
                else
                {
                    calFile = ((int)inputPath < 4) ? m_SysAlign0123DeltaMpa : m_SysAlign4567DeltaMpa;
                }
            }
            if (calFile != null)
            {
                // The frequency is searched in the shared 450-row sys-align index and the chosen
                // table is interpolated at that position.
                result = CRFSCalDBIndexing.Interpolate(m_SysAlignFreqIndex.BinarySearchNearestIndex(frequencykHz), calFile, NUM_SYSALIGN_FREQ);
            }
            return result;
        }

        /// <summary>
        /// This is the alignment offset BETWEEN the mpa preamp off and the opt 012 preamp off.
        /// </summary>
        /// <param name="frequencykHz"></param>
        /// <returns></returns>
        public double GetMpaPreampOffAlignmDb(int frequencykHz)
        {
            double result = 0;
            // Returns 0 on external hardware, where the preamp-off tables were never loaded.
            if (m_IsInternalRFIO8HardwareType)
            {
                result = CRFSCalDBIndexing.Interpolate(m_PreampOffFreqIndex.BinarySearchNearestIndex(frequencykHz), m_PreampOffDelta, NUM_PREAMP_OFF_FREQINDEX);
            }
            return result;

        }


        #endregion RX

        #region TX

        /// <summary>
        /// Since the attenuators are based on the output frequency, the index used 
        /// in the GetTxAttenLossmDb function below NEEDS to be calculated
        /// first!!! Call this PRIOR to getting the loss.
        /// </summary>
        /// <param name="frequencykHz"></param>
        /// <returns></returns>
        public double GetTxFreqTargetIndex(int frequencykHz)
        {
            return m_TxFreqIndex.BinarySearchNearestIndex(frequencykHz);
        }


        public double GetTxAttenLossmDb(double targetIndex, int port, int attenStep, ExternalSignalInput hintRxInputPath, bool applyLowPowerDelta)
        {
            // Base loss from the port's 2-D attenuator table, row attenStep, at the frequency
            // position from GetTxFreqTargetIndex.
            double rowStepLossmDb = CRFSCalDBIndexing.Interpolate2D(targetIndex, attenStep, NUM_TX_ATTEN_FREQ, m_TxAtten[port]);

            // The input-path correction is added only when the hint names this same port; a value
            // outside 0..7, as the dump code passes with -1, never matches.
            if ((int)hintRxInputPath == port)
            {
                // this is only for a selected loopback port... Each frequency may be offset from the index... that's why this is an extra calobject.
                double tpath = CRFSCalDBIndexing.Interpolate(targetIndex, m_TxInputCor[port], NUM_TX_ATTEN_FREQ);
                rowStepLossmDb += tpath;
            }
            // Requires the port's 7 dB delta table, which MapCalFiles loads only on internal
            // hardware.
            if (applyLowPowerDelta)
            {
                double deltalevel = CRFSCalDBIndexing.Interpolate(targetIndex, m_Tx7dBDeltaAtten[port], NUM_TX_ATTEN_FREQ);
                rowStepLossmDb += deltalevel;
            }

            return rowStepLossmDb;
        }

        #endregion TX

        #region Power

        public double GetTxTempSlope(double frequencykHz)
        {
            // Slope per temperature tick, interpolated over the 18-row temperature-compensation
            // index that the RX slopes share.
            return CRFSCalDBIndexing.Interpolate(m_TempCompFreqIndex.BinarySearchNearestIndex(frequencykHz), m_TempCompTx, NUM_TEMP_COMP_ROW);
        }

        public double GetTxTempCorrection(double temperatureSlope, int port, double currentTempTicks)
        {
            double tempSlopeCorrmDb = 0;

            // TX ports read slots 0..7 of the calibration temperatures.
            double cal_info = m_TempCal.GetValue(port);
            // A zero or negative stored temperature means no calibration reference, and the
            // correction stays 0.
            if (cal_info > 0)
            {
                // Linear in the tick difference: stored 100, current 110 and slope 5 give (110 -
                // 100) × 5 = 50 milli-dB; a cooler reading gives a negative value.
                tempSlopeCorrmDb = (currentTempTicks - cal_info) * temperatureSlope;
            }

            return tempSlopeCorrmDb;
        }

        public double GetRxTempSlope(double frequencykHz, bool preampOn)
        {
            // One search serves either slope table, since both share the temperature-compensation
            // frequency index.
            double tmpIndex = m_TempCompFreqIndex.BinarySearchNearestIndex(frequencykHz);
            double result;
            if (preampOn)
            {
                result = CRFSCalDBIndexing.Interpolate(tmpIndex, m_TempCompRxPaOn, NUM_TEMP_COMP_ROW);
            }
            else
            {
                result = CRFSCalDBIndexing.Interpolate(tmpIndex, m_TempCompRxPaOff, NUM_TEMP_COMP_ROW);
            }
            return result;
        }

        /// <summary>
        /// The rf input field is relative to the alignment of this port.  This port must use its
        /// own alignment otherwise the rf input port settings will cause unstable temperature craziness.
        /// each module per rf input or power sensor will require its own tick offset per registration:
        /// (inOrPs?8:0)+port
        /// </summary>
        /// <param name="temperatureSlope"></param>
        /// <param name="inputPath"></param>
        /// <param name="currentTempTicks"></param>
        /// <returns></returns>
        public double GetRxTempCorrection(double temperatureSlope, ExternalSignalInput inputPath, double currentTempTicks)
        {
            double tempSlopeCorrmDb = 0d;

            int incrementTempAlingmentTarget = (int)inputPath;


            // RX inputs read slots 8..15, the input number plus 8; for example input 3 reads slot
            // 11.
            double cal_info = m_TempCal.GetValue(incrementTempAlingmentTarget + 8/*PS OFFSET*/);
            if (cal_info > 0)
            {
                tempSlopeCorrmDb = (currentTempTicks - cal_info) * temperatureSlope;
            }

            return tempSlopeCorrmDb;
        }


        #endregion Power

        #region GPS

        public double GetTxGpsOutAttenLossmDb(int frequencykHz)
        {
            // Same search-then-interpolate pattern over the 240-row GPS index and loss table.
            return CRFSCalDBIndexing.Interpolate(m_GpsFreqIndex.BinarySearchNearestIndex(frequencykHz), m_GpsLoss, NUM_GPS_FREQ);
        }

        /// <summary>
        /// The GetTxPathLossmDb call will retrieve the index for the freq...
        /// The pathloss always comes first and we can key off of that for preloading.
        /// given a large preload, we can require less frequency searches with
        /// less thrashing.
        /// </summary>
        /// <param name="startStep"></param>
        /// <param name="stopStep"></param>
        public void PreloadTxCaches(int startStep, int stopStep)
        {
            try
            {
                // Keys are the flat positions step × 240 + column for every step in [startStep,
                // stopStep), each with value 0; for steps 0 and 1 that is keys 0..479.
                Dictionary<int, double> dict = new Dictionary<int, double>();
                // If startStep is not below stopStep the dictionary stays empty.
                for (int step = startStep; step < stopStep; step++)
                {
                    for (int col = 0; col < NUM_TX_ATTEN_FREQ; col++)
                    {
                        int intInfoAddress = (step * NUM_TX_ATTEN_FREQ) + col;
                        dict.Add(intInfoAddress, 0);
                    }
                }
                // The same key set is passed to all eight port tables.
                for (int n = 0; n < 8; n++)
                {
                    (m_TxAtten[n] as CalFileSparseArray).PreCache(dict);
                }
            }
            catch (Exception ex)
            {
                // Any failure is traced and swallowed, so preloading does not throw to the caller.
                PhysicsTrace.TraceException("RFIO8CalData::PreloadTxCaches", ex);
            }
        }

        #endregion GPS

        #region Cable Loss
        public double GetCableLossmDb(int frequencykHz)
        {
            // Interpolated over the 11-row cable-loss table.
            return CRFSCalDBIndexing.Interpolate(m_ClFreqIndex.BinarySearchNearestIndex(frequencykHz), m_ClLoss, NUM_CABLELOSS_ROW);
        }


        #endregion Cable Loss


        #region Tx Power Calibration

        /// <summary>
        ///  Get TX delta loss in milli dB.
        /// </summary>
        /// <param name="frequencykHz"></param>
        /// <returns></returns>
        public double GetTxDeltaLossmDb(int frequencykHz)
        {
            double result = 0;
            // Returns 0 on external hardware, where the TX delta tables were not loaded.
            if (m_IsInternalRFIO8HardwareType)
            {
                result = CRFSCalDBIndexing.Interpolate(m_TxDeltaFreqIndex.BinarySearchNearestIndex(frequencykHz), m_TxDelta, NUM_TX_DELTA_FREQINDEX);
            }
            return result;
        }

        #endregion Tx Power Calibration



        #region Align

        /// <summary>
        /// Need this one so the front end can remove any data cached in the BasicCalFileModel
        /// </summary>
        public void ClearSysAlignData()
        {
            // 450 zero rows, one per sys-align frequency.
            Dictionary<int, double> dict = new Dictionary<int, double>();
            for (int n = 0; n < NUM_SYSALIGN_FREQ; n++)
            {
                dict.Add(n, 0);
            }

            m_SysAlign0123DeltaMpa.CalFile.CopyFrom(dict);
            m_SysAlign4567DeltaMpa.CalFile.CopyFrom(dict);

            // The EXT tables are zeroed only on external hardware, the only type whose lookups
            // read them.
            if (!m_IsInternalRFIO8HardwareType)
            {
                m_SysAlign0123DeltaExt.CalFile.CopyFrom(dict);
                m_SysAlign4567DeltaExt.CalFile.CopyFrom(dict);
            }
            // Header 5120 gets the current serial number and checksum "0", so
            // HotplugAlignmentDataValidate then sees a matching serial; setting the status slot to
            // 0 makes AlignmentNeeded return true.
            WriteFullHeader(m_connectedSerialNumber, "0", 5120);
            SaveCheckSumsToDisk();
            m_SysAlignStatus.SetValue(0, 0, true);
            m_SysAlignStatus.Update();
        }

        public void ClearMpaDeltaCalData()
        {
            // Does nothing on external hardware, where these tables were not loaded.
            if (m_IsInternalRFIO8HardwareType)
            {
                Dictionary<int, double> dict = new Dictionary<int, double>();
                int rowN = 0;
                // rowN is not reset between loops and the same dictionary is reused: the first
                // CopyFrom gets keys 0..249, then the second loop adds 250..349, so the TX-delta
                // table receives 350 zero rows.
                for (; rowN < NUM_PREAMP_OFF_FREQINDEX; rowN++)
                {
                    dict.Add(rowN, 0);
                }
                m_PreampOffDelta.CalFile.CopyFrom(dict);

                for (; rowN < NUM_TX_DELTA_FREQINDEX; rowN++)
                {
                    dict.Add(rowN, 0);
                }
                m_TxDelta.CalFile.CopyFrom(dict);
            }
        }




        public CalFileSortedSearchArray GetSysAlignFreqs()
        {
            // Returns the live wrapper held by this instance.
            return m_SysAlignFreqIndex;
        }

        /// <summary>
        /// Sys Align needs this serial number...
        /// </summary>
        /// <param name="sn"></param>
        public void SetSerialNum(string sn)
        {
            // Used as the serial number written to header 5120 and compared by
            // HotplugAlignmentDataValidate; it starts as an empty string.
            m_connectedSerialNumber = sn;
        }

        /// <summary>
        /// The dictionaries are in the same order as the m_SysAlignFreqIndex.
        /// </summary>
        /// <param name="result0123DeltaMpa"></param>
        /// <param name="result0123DeltaExt"></param>
        /// <param name="result4567DeltaMpa"></param>
        /// <param name="resultn4567DeltaExt"></param>
        public void UpdateSysAlignData(Dictionary<int, double> result0123DeltaMpa, Dictionary<int, double> result0123DeltaExt, Dictionary<int, double> result4567DeltaMpa, Dictionary<int, double> resultn4567DeltaExt)
        {
            // The MPA results are always copied.
            m_SysAlign0123DeltaMpa.CalFile.CopyFrom(result0123DeltaMpa);
            m_SysAlign4567DeltaMpa.CalFile.CopyFrom(result4567DeltaMpa);
            // EXT results are copied only when the 0123 EXT dictionary has more than one entry, so
            // an empty or single-entry set leaves both EXT tables unchanged; that same count also
            // gates the 4567 EXT copy.
            if (result0123DeltaExt.Count > 1)
            {
                m_SysAlign0123DeltaExt.CalFile.CopyFrom(result0123DeltaExt);
                m_SysAlign4567DeltaExt.CalFile.CopyFrom(resultn4567DeltaExt);
            }
            // Checksum "2" with the current serial marks header 5120 as aligned, and the status
            // slot takes ALIGN_VERSION so AlignmentNeeded returns false.
            WriteFullHeader(m_connectedSerialNumber, "2", 5120);
            SaveCheckSumsToDisk();
            m_SysAlignStatus.SetValue(0, ALIGN_VERSION, true);
            m_SysAlignStatus.Update();
        }


        /// <summary>
        /// Any calculations done AFTER this point will result in a values returned unless bad calibration data have been detected.
        /// </summary>
        /// <returns></returns>
        public double GetSysAlignDataMaxmDb()
        {
            // Without a limits file the maximum is Double.MaxValue, so no value exceeds it; a
            // failed read is traced and the same default returned.
            double result = Double.MaxValue;
            try
            {
                if (m_SysAlignDataLimits != null)
                {
                    // Slot 2 of the limits file holds the maximum and slot 1 the minimum.
                    result = m_SysAlignDataLimits.GetValue(2);
                }
            }
            catch (Exception e)
            {
                PhysicsTrace.TraceException("RFIO8CalData::GetSysAlignDataMaxmDb ", e);
            }
            return result;
        }
        /// <summary>
        /// Any calculations done AFTER this point will result in a values returned unless bad calibration data have been detected.
        /// </summary>
        /// <returns></returns>
        public double GetSysAlignDataMinmDb()
        {
            // Mirrors the maximum: Double.MinValue when no limits file is present or the read
            // fails.
            double result = Double.MinValue;
            try
            {
                if (m_SysAlignDataLimits != null)
                {
                    result = m_SysAlignDataLimits.GetValue(1);
                }
            }
            catch (Exception e)
            {
                PhysicsTrace.TraceException("RFIO8CalData::GetSysAlignDataMinmDb ", e);
            }
            return result;
        }

        /// <summary>
        /// Checks to see if sanity dictates we should clear out our alignment
        /// calibration data
        /// </summary>
        public void HotplugAlignmentDataValidate()
        {
            // if the sn has changed, we need to clear out the factory alignment data
            if (!IsHeaderSnEqual(m_connectedSerialNumber, 5120))
            {
                // A missing header row also counts as a serial mismatch, so both the alignment and
                // the MPA delta tables are zeroed.
                ClearSysAlignData();
                ClearMpaDeltaCalData();
            }
                // or if the ALIGN_VERSION has changed, we need to clear out the previous alignment
                // as the format has changed
            else
            {
                // Version 0 means never aligned and is left alone; any other version below
                // ALIGN_VERSION by more than the tolerance is cleared, so a stored 2.0 is cleared
                // while 2.995 or 3.0 is kept. Only the alignment tables are cleared on this path,
                // not the MPA delta tables.
                double installedVersion = m_SysAlignStatus.GetValue(0);
                // 0 is none
                if (installedVersion > NEEDS_TO_ALIGN_DOUBLE_TOLERANCE &&
                    installedVersion + NEEDS_TO_ALIGN_DOUBLE_TOLERANCE < ALIGN_VERSION)
                {
                    ClearSysAlignData();
                }
            }
        }

        /// <summary>
        /// indicate if we need to realign the instrument
        /// </summary>
        /// <returns></returns>
        public bool AlignmentNeeded()
        {
            // True when slot 0 is below 0.01, as it is after ClearSysAlignData.
            return m_SysAlignStatus.GetValue(0) < NEEDS_TO_ALIGN_DOUBLE_TOLERANCE;
        }

        #endregion Align


        #region GUI dump

        /// <summary>
        /// Appends to reportBuilder, for one port at one frequency position, each adjacent pair of
        /// attenuator steps whose loss difference in milli-dB falls at or outside the given band.
        /// </summary>
        public void DumpTxPortDeltasAtIndex(StringBuilder reportBuilder,
                                            int port,
                                            double index,
                                            int startStep,
                                            int nSteps,
                                            double mindelta,
                                            double maxdelta)
        {
            // The frequency header line is printed once, before the first out-of-band step.
            bool headerprinted = false;
            // Each step n is compared with n + 1, so the loop stops before n + 1 would pass
            // MAX_TX_ATTEN_STEP.
            for (int n = startStep; n < startStep + nSteps && n < MAX_TX_ATTEN_STEP; n++)
            {
                // The hint -1 matches no port and the low-power delta is off, so only the raw
                // attenuator table is compared.
                double port_n = GetTxAttenLossmDb(index, port, n, (ExternalSignalInput)(-1), false);
                double port_n_plus_1 = GetTxAttenLossmDb(index, port, n + 1, (ExternalSignalInput)(-1), false);
                double delta = port_n_plus_1 - port_n;
                // Bounds are inclusive: with mindelta 200 and maxdelta 300, deltas of 200 and 300
                // are reported but 250 is not.
                if (delta <= mindelta || delta >= maxdelta)
                {
                    if (!headerprinted)
                    {
                        // The row is taken at the floor of the index, and the kHz value is
                        // multiplied by 1000 for the report in Hz.
                        double freq = m_TxFreqIndex.GetValue((int)Math.Floor(index));
                        reportBuilder.AppendFormat("Delta Port {0}, Freq Index {1} Freq {2} Hz\r\n", port, index, freq * 1000);
                        headerprinted = true;
                    }
                    // Flat table positions of both steps, from GetTxAttenIndex.
                    int index_n = GetTxAttenIndex(index, n);
                    int index_n_plus_1 = GetTxAttenIndex(index, n + 1);

                    reportBuilder.AppendFormat("  - step {0}, to step {1} = ({2} milli dB). ", n, n + 1, delta);
                    reportBuilder.AppendFormat(" (Database index: {0} & {1})\r\n", index_n, index_n_plus_1);
                }
            }
        }

        public void DumpTxAllPortDeltas(StringBuilder reportBuilder,
                                        double minFreq,
                                        double maxFreq,
                                        double mindelta,
                                        double maxdelta)
        {
            // minFreq and maxFreq are in Hz and converted to kHz; the start row is rounded down
            // and the stop row up, so positions 3.4 and 10.2 give rows 3 through 10.
            int start = (int)Math.Floor(GetTxFreqTargetIndex((int)(minFreq / 1000)));
            int stop = (int)Math.Ceiling(GetTxFreqTargetIndex((int)(maxFreq / 1000)));

            for (int nport = 0; nport < 8; nport++)
            {
                // Each integer row in [start, stop) on each of the eight ports is checked over all
                // steps, with the inner loop capped at MAX_TX_ATTEN_STEP.
                for (int index = start; index < stop; index++)
                {
                    DumpTxPortDeltasAtIndex(reportBuilder,
                                            nport,
                                            index,
                                            0,
                                            NUM_TX_ATTEN_STEP,
                                            mindelta,
                                            maxdelta);
                }
            }
        }

        public void DumpFoundFreqMaxs()
        {
            // Reports the MaxSortSize of the TX and RX frequency indexes at Critical trace level.
            PhysicsTrace.Trace(TraceEventType.Critical, string.Format("m_TxFreqIndex maxsortSize: {0}", m_TxFreqIndex.MaxSortSize));
            PhysicsTrace.Trace(TraceEventType.Critical, string.Format("m_RxFreqIndex maxsortSize: {0}", m_RxFreqIndex.MaxSortSize));
        }
        #endregion GUI dump

        #region Test Only

        private static int GenerateTestAttenLossmDm(int attenStep, int freqIndex)
        {
            const double freqMult = 1e6d;

            // Trace: freqkHz is 8 × 1e6 / 2e6 = 4, giving 4000, so step 0 yields 4000 and step 10
            // yields 250 × 10 + 4000 = 6500; freqIndex does not change the result.
            int attenStepMult = attenStep * NUM_PREAMP_OFF_FREQINDEX;
            double freqkHz = 8 * freqMult / 2e6d; // a fake formula for testing...
            return attenStepMult + (int)(freqkHz * 1000);
        }

        private static int GenerateTestRxLossmDm(int freqIndex, bool preampOn)
        {
            const double freqMult = 1e6d;

            // Trace: 1e6 / 1e9 × 5000 + 15000 = 15005; with the preamp on 15000 is subtracted,
            // giving 5.
            double freqkHz = 1 * freqMult; // a fake formula for testing...
            return (int)((freqkHz / 1e9d) * 5000d + 15000d) + (preampOn ? -15000 : 0);
        }

        private static int GenerateTestKhzFreq(int step)
        {
            double freqDelta = 24995.8333333333333d;

            // Truncates toward zero: step 0 gives 1000 and step 239 gives 1000 + 5974004.17,
            // truncated to 5975004.
            return (int)(1000d + freqDelta * step);
        }

        private int GetTxAttenIndex(double targetIndex, int attenStep)
        {
            // Same step-major flat position used by the attenuator tables: step 2 at row position
            // 5.7 gives 2 × 240 + 5 = 485.
            return attenStep * NUM_TX_ATTEN_FREQ + (int)Math.Floor(targetIndex);
        }
        /// <summary>
        /// Defensive call to get the row. Its has the address and serial number
        /// of the target calibration file.
        /// </summary>
        /// <param name="fileNum"></param>
        /// <returns></returns>
        private CheckSumCalFile.CalRow FindHeaderRow(int fileNum)
        {
            // The row's RowFound flag tells callers whether the id had an entry; the read methods
            // check it before using the fields, while the write methods fill the row in either
            // way.
            return m_CheckSums.GetValue(fileNum);
        }

        private bool IsHeaderSnEqual(string installedHeader, int fileNum)
        {
            // Like IsHeaderEqual but compares only the serial number; a missing row returns false,
            // which HotplugAlignmentDataValidate treats as a changed serial.
            lock (this)
            {
                bool result = false;
                CheckSumCalFile.CalRow row = FindHeaderRow(fileNum);
                if (row.RowFound)
                {
                    string serialNumInFile = row.SerialNumber;
                    result = string.Compare(serialNumInFile, installedHeader) == 0;
                }
                return result;
            }
        }

        #endregion Test Only
        #endregion
    }
}
