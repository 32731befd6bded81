using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Agilent.Physics;
using Agilent.Physics.Factories;
using Agilent.Physics.Logging;
using Agilent.Physics.NativeWrapper;
using Agilent.SA.BackusDsp;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.CRFSPlay;
using HwMgr.Devices;
using Agilent.SAPhysics.External;

namespace HADS
{
    /// <summary>
    /// All calibration state, including the cache and the currently selected per-path tables, lives
    /// in instance fields shared between methods without any locking.
    /// </summary>
    public class CRFSCalibrator : LogicalMeasHW
    {
        /// <summary>
        /// Public array filled from Src_Abus_Correction on each AlignDataLoaded and edited in place
        /// by its row handler; LoadDefaults sets it to {1.0, 0}.
        /// </summary>
        public double[] Abus_Correction;
        /// <summary>
        /// Cache ceiling: once an add pushes the entry count above 10000, AddToCache evicts
        /// CacheFlushSize entries in one go, leaving 9801.
        /// </summary>
        const int MaxCacheSize = 10000;
        /// <summary>
        /// Entries evicted per flush, taken from the front of the order produced by
        /// CRFSCalibrationResultKeySorter.
        /// </summary>
        const int CacheFlushSize = 200;
        /// <summary>
        /// Maps a CRFSCalibrationResultKey built from a CWSourceSegmentInfo to its computed
        /// CRFSCalibrationResult; a hit returns the stored object itself, so callers with equal
        /// keys share one instance.
        /// </summary>
        private Hashtable m_CalCache;
        /// <summary>
        /// Row stride of the Ref DAC, AT3, AT12, latch and match-adjust tables, and the row length
        /// passed to CRFSCalIndexing for the attenuator flatness and temp-comp tables. Set only
        /// from the length of Src_Frequency_Index at load time, or 1 by LoadDefaults.
        /// </summary>
        private int m_NumFreqCalPoints;
        // From CRFS Hardware Class:
        private int[] m_Frequency_Index;
        /// <summary>
        /// 2-D Ref DAC table: rows are whole-dB steps of the ALC lookup power, columns are
        /// frequency points, element [row * m_NumFreqCalPoints + column]; it is interpolated in
        /// both directions.
        /// </summary>
        private int[] m_Ref_Dac;
        /// <summary>
        /// Power of Ref DAC row 0; multiplied by 1000 and subtracted from the mdB target power
        /// before the Ref DAC, AT3 and AT12 lookups.
        /// </summary>
        private int m_Ref_Dac_Base;
        /// <summary>
        /// AT3 codes for closed loop, low-noise closed loop and open loop; all three use the Ref
        /// DAC layout and are read at a single DACIndex with no interpolation.
        /// </summary>
        private int[] m_AT3_Atten;
        private int[] m_AT3_Atten_LNM;
        private int[] m_AT3_Atten_Open_Loop;
        /// <summary>
        /// Packed AT1/AT2/TOPS attenuator words with the same layout and selection rule as the AT3
        /// tables; the bit fields are unpacked after lookup.
        /// </summary>
        private int[] m_AT12_Tops_Atten;
        private int[] m_AT12_Tops_Atten_LNM;
        private int[] m_AT12_Tops_Atten_Open_Loop;
        /// <summary>
        /// Per-frequency ALC tables read by 1-D interpolation at targetIndex; the _Open_Loop
        /// variants replace only the bias and offset tables when ALCOpenLoop is set.
        /// </summary>
        private int[] m_Log_Offset_Dac;
        private int[] m_Mod_Bias_Dac;
        private int[] m_Mod_Bias_Dac_Open_Loop;
        private int[] m_Mod_Offset_Nominal;
        private int[] m_Mod_Offset_Nominal_Open_Loop;
        private int[] m_Mod_Offset_Scale;
        private int[] m_BulkR_Dac;
        private int[] m_Detector_Offset_Dac;
        /// <summary>
        /// Attenuator flatness in mdB, rows chosen by attenFlatnessIndex: 0 for a bypassed
        /// attenuator, otherwise attenuation / 2 + 1, each interpolated over frequency.
        /// </summary>
        private int[] m_Atten_Flatness;
        /// <summary>
        /// Latch words for requests that leave the attenuator choice to the table: rows are
        /// whole-dB power above m_Atten_Base (capped at 169), columns the floor of targetIndex.
        /// </summary>
        private int[] m_Atten_Latch;
        /// <summary>
        /// Power of latch row 0; GetMinPower also reports this value.
        /// </summary>
        private int m_Atten_Base;
        /// <summary>
        /// Per-path system flatness in mdB, one value per frequency point.
        /// </summary>
        private int[] m_SrcInstr_System_Flatness_RFO;
        private int[] m_SrcInstr_System_Flatness_RFIO1;
        private int[] m_SrcInstr_System_Flatness_RFIO2;
        /// <summary>
        /// Holds a reference to one of the three per-path flatness arrays, chosen from RFPath
        /// during each uncached calculation; row edits to that array show through here, and the
        /// choice persists into later calls.
        /// </summary>
        private int[] m_System_Flatness;
        /// <summary>
        /// Selected match-adjust table, chosen and kept alongside m_System_Flatness under the same
        /// rules.
        /// </summary>
        private int[] m_Match_Adjust;
        /// <summary>
        /// Per-path match adjust tables, read at row min(attenFlatnessIndex, 9) and interpolated
        /// over frequency.
        /// </summary>
        private int[] m_SrcInstr_Match_Adjust_RFO;
        private int[] m_SrcInstr_Match_Adjust_RFIO1;
        private int[] m_SrcInstr_Match_Adjust_RFIO2;
        /// <summary>
        /// Temp-comp DAC values with the same row layout as m_Atten_Flatness, read with the same
        /// attenFlatnessIndex.
        /// </summary>
        private int[] m_Temp_Comp_Dac;
        /// <summary>
        /// Low-noise offset per frequency, subtracted from the latch lookup power only when the
        /// attenuator is table-chosen and LowNoiseMode is on.
        /// </summary>
        private int[] m_Low_Noise_Delta;
        /// <summary>
        /// Amplitude threshold per IQ frequency point above which the RMS target is boosted; read
        /// at the truncated IQ index, not interpolated.
        /// </summary>
        private double[] m_IQ_Boost;
        /// <summary>
        /// Detector bandwidth thresholds in the unit of targetFreqMHz; entries [1] and [2] split
        /// bands 1, 2 and 3, entry [0] is never read.
        /// </summary>
        private int[] m_DetBw_Freq;
        /// <summary>
        /// Frequency axis for the IQ tables, separate from m_Frequency_Index, so the IQ tables can
        /// have their own number of points.
        /// </summary>
        private int[] m_IQ_Frequency_Index;
        /// <summary>
        /// IQ DAC tables, each read by 1-D interpolation at the IQ index in computeIQresults.
        /// </summary>
        private int[] m_IQ_VBLO;
        private int[] m_IQ_Prelevel_Ref;
        private int[] m_IQ_Quad;
        private double[] m_IQ_Gain_Imb;
        private int[] m_IQ_I_Offset;
        private int[] m_IQ_Q_Offset;
        /// <summary>
        /// Baseband RMS target per IQ point, used unless the request sets BypassStoredIQRmsTarget.
        /// </summary>
        private double[] m_IQ_RF_RMS_Target;
        /// <summary>
        /// Upper clamp for the IQ gain DAC magnitude; assigned only in LoadDefaults, never from a
        /// table.
        /// </summary>
        private double m_IQGainDACMaxRange;
        /// <summary>
        /// Lower clamp for the IQ gain DAC magnitude and divisor for the Feldspar gain; assigned
        /// only in LoadDefaults.
        /// </summary>
        private double m_IQGainCrossover;
        /// <summary>
        /// Largest Feldspar gain; divides the gain ratio before the DAC split, caps the Feldspar
        /// gain, and divides the full scale in the boost cap.
        /// </summary>
        private double m_IQGainFeldsparMaxRange;
        /// <summary>
        /// Factor multiplied into iqRmsFullScale, so it scales both the boost cap and the gain
        /// ratio.
        /// </summary>
        private double m_IQSpitfireFullScale;
        private HardwareManager m_HardwareManager;
        /// <summary>
        /// Replaced in Bind by the manager's CRFSEepromAccess instance; Init uses it for the
        /// checksum test and the flash copy.
        /// </summary>
        private CRFSEepromAccess m_crfsEepromAccess = new CRFSEepromAccess();
        /// <summary>
        /// Refetched by Bind and ReBind with an 'as' cast, so it can end up null;
        /// GetExternalSwitchboxTxResultAndLossmdB and SetExternalSwitchboxTempCorOn test for that.
        /// </summary>
        private RFIO8Compensator m_rfio8Compensator = new RFIO8Compensator();
        /// <summary>
        /// Set true only after every table has loaded; Init skips loading once it is true, while
        /// ReloadSourceCalibrationDatafromDatabase loads regardless.
        /// </summary>
        private bool m_alignDataLoaded;
        /// <summary>
        /// Waveform ID, RMS and runtime scaling from the last NORMAL, IQ_WAVEFORM or CW step; REAL
        /// steps copy them onto themselves. An empty ID disables the RMS and scaling inputs in
        /// GetCalibrationResult.
        /// </summary>
        private string m_CurrentWaveformID;
        private double m_CurrentIQRMS;
        private double m_CurrentIQRuntimeScaling;

        /// <summary>
        ///  Constructor
        /// </summary>
        public CRFSCalibrator()
        {
            // Tables are not read here; that waits for Init or a reload to call AlignDataLoaded.
            m_alignDataLoaded = false;
            // Gives every array one element so lookups have something to index before Bind and
            // Init have run.
            LoadDefaults();
            m_StatusReporter = global::StatusReporter.Instance;
            m_CalCache = new Hashtable();
            // Empty means no waveform is active, which keeps iqDacRms and iqRuntimeScaling at 1.0
            // unless the platform RMS is bypassed.
            m_CurrentWaveformID = "";
        }

        /// <summary>
        /// Bind Override
        /// </summary>
        /// <param name="hwMgr">The hardware manager</param>
        public override void Bind(HardwareManager hwMgr)
        {
            // Bind only hooks handlers and resolves hardware; table contents are copied later by
            // AlignDataLoaded, so until then handlers act on the one-element default arrays.
            m_HardwareManager = hwMgr;

            // Get the integer caltables
            IntegerCalFile frequencyIndexCalFile = AlignDataFactory.Instance.GetCalFile("Src_Frequency_Index") as IntegerCalFile;
            // Each table is fetched with an 'as' cast; an absent table or one of another type is
            // skipped silently, and its field then changes only on a full load.
            if (frequencyIndexCalFile != null)
            {
                // C# events accumulate handlers, so a second Bind on the same object would run
                // each handler twice per edit.
                frequencyIndexCalFile.ItemChanged += Src_Frequency_IndexRowChanged;
            }
            IntegerCalFile refDacCalFile = AlignDataFactory.Instance.GetCalFile("Src_Ref_Dac") as IntegerCalFile;
            if (refDacCalFile != null)
            {
                refDacCalFile.ItemChanged += Src_Ref_DacRowChanged;
            }
            IntegerCalFile refDacBaseCalFile = AlignDataFactory.Instance.GetCalFile("Src_Ref_Dac_Base") as IntegerCalFile;
            if (refDacBaseCalFile != null)
            {
                refDacBaseCalFile.ItemChanged += Src_Ref_Dac_BaseRowChanged;
            }
            IntegerCalFile at3AttenCalFile = AlignDataFactory.Instance.GetCalFile("Src_AT3_Atten") as IntegerCalFile;
            if (at3AttenCalFile != null)
            {
                at3AttenCalFile.ItemChanged += Src_AT3_AttenRowChanged;
            }
            IntegerCalFile at3AttenLnmCalFile = AlignDataFactory.Instance.GetCalFile("Src_AT3_Atten_LNM") as IntegerCalFile;
            if (at3AttenLnmCalFile != null)
            {
                at3AttenLnmCalFile.ItemChanged += Src_AT3_Atten_LNMRowChanged;
            }
            IntegerCalFile at3AttenOpenLoopCalFile = AlignDataFactory.Instance.GetCalFile("Src_AT3_Atten_Open_Loop") as IntegerCalFile;
            if (at3AttenOpenLoopCalFile != null)
            {
                at3AttenOpenLoopCalFile.ItemChanged += Src_AT3_Atten_Open_LoopRowChanged;
            }
            IntegerCalFile at12TopsAttenCalFile = AlignDataFactory.Instance.GetCalFile("Src_AT12_Tops_Atten") as IntegerCalFile;
            if (at12TopsAttenCalFile != null)
            {
                at12TopsAttenCalFile.ItemChanged += Src_AT12_Tops_AttenRowChanged;
            }
            IntegerCalFile at12TopsAttenLnmCalFile = AlignDataFactory.Instance.GetCalFile("Src_AT12_Tops_Atten_LNM") as IntegerCalFile;
            if (at12TopsAttenLnmCalFile != null)
            {
                at12TopsAttenLnmCalFile.ItemChanged += Src_AT12_Tops_Atten_LNMRowChanged;
            }
            IntegerCalFile at12TopsAttenOpenLoopCalFile = AlignDataFactory.Instance.GetCalFile("Src_AT12_Tops_Atten_Open_Loop") as IntegerCalFile;
            if (at12TopsAttenOpenLoopCalFile != null)
            {
                at12TopsAttenOpenLoopCalFile.ItemChanged += Src_AT12_Tops_Atten_Open_LoopRowChanged;
            }
            IntegerCalFile logOffsetDacCalFile = AlignDataFactory.Instance.GetCalFile("Src_Log_Offset_Dac") as IntegerCalFile;
            if (logOffsetDacCalFile != null)
            {
                logOffsetDacCalFile.ItemChanged += Src_Log_Offset_DacRowChanged;
            }
            IntegerCalFile modBiasDacCalFile = AlignDataFactory.Instance.GetCalFile("Src_Mod_Bias_Dac") as IntegerCalFile;
            if (modBiasDacCalFile != null)
            {
                modBiasDacCalFile.ItemChanged += Src_Mod_Bias_DacRowChanged;
            }
            IntegerCalFile modBiasDacOpenLoopCalFile = AlignDataFactory.Instance.GetCalFile("Src_Mod_Bias_Dac_Open_Loop") as IntegerCalFile;
            if (modBiasDacOpenLoopCalFile != null)
            {
                modBiasDacOpenLoopCalFile.ItemChanged += Src_Mod_Bias_Dac_Open_LoopRowChanged;
            }
            IntegerCalFile modOffsetNominalCalFile = AlignDataFactory.Instance.GetCalFile("Src_Mod_Offset_Nominal") as IntegerCalFile;
            if (modOffsetNominalCalFile != null)
            {
                modOffsetNominalCalFile.ItemChanged += Src_Mod_Offset_NominalRowChanged;
            }
            IntegerCalFile modOffsetNominalOpenLoopCalFile = AlignDataFactory.Instance.GetCalFile("Src_Mod_Offset_Nominal_Open_Loop") as IntegerCalFile;
            if (modOffsetNominalOpenLoopCalFile != null)
            {
                modOffsetNominalOpenLoopCalFile.ItemChanged += Src_Mod_Offset_Nominal_Open_LoopRowChanged;
            }
            IntegerCalFile modOffsetScaleCalFile = AlignDataFactory.Instance.GetCalFile("Src_Mod_Offset_Scale") as IntegerCalFile;
            if (modOffsetScaleCalFile != null)
            {
                modOffsetScaleCalFile.ItemChanged += Src_Mod_Offset_ScaleRowChanged;
            }
            IntegerCalFile bulkrDacCalFile = AlignDataFactory.Instance.GetCalFile("Src_BulkR_Dac") as IntegerCalFile;
            if (bulkrDacCalFile != null)
            {
                bulkrDacCalFile.ItemChanged += Src_BulkR_DacRowChanged;
            }
            IntegerCalFile detectorOffsetDacCalFile = AlignDataFactory.Instance.GetCalFile("Src_Detector_Offset_Dac") as IntegerCalFile;
            if (detectorOffsetDacCalFile != null)
            {
                detectorOffsetDacCalFile.ItemChanged += Src_Detector_Offset_DacRowChanged;
            }
            IntegerCalFile attenFlatnessCalFile = AlignDataFactory.Instance.GetCalFile("Src_Atten_Flatness") as IntegerCalFile;
            if (attenFlatnessCalFile != null)
            {
                attenFlatnessCalFile.ItemChanged += Src_Atten_FlatnessRowChanged;
            }
            IntegerCalFile attenLatchCalFile = AlignDataFactory.Instance.GetCalFile("Src_Atten_Latch") as IntegerCalFile;
            if (attenLatchCalFile != null)
            {
                attenLatchCalFile.ItemChanged += Src_Atten_LatchRowChanged;
            }
            // Scalar tables such as this one and Src_Ref_Dac_Base have handlers that ignore the
            // row index and replace the whole value.
            IntegerCalFile attenBaseCalFile = AlignDataFactory.Instance.GetCalFile("Src_Atten_Base") as IntegerCalFile;
            if (attenBaseCalFile != null)
            {
                attenBaseCalFile.ItemChanged += Src_Atten_BaseRowChanged;
            }
            // Per-path tables are hooked individually; their edits reach m_System_Flatness and
            // m_Match_Adjust because those fields point at one of these arrays.
            IntegerCalFile systemFlatnessRFOCalFile = AlignDataFactory.Instance.GetCalFile("SrcInstr_System_Flatness_RFO") as IntegerCalFile;
            if (systemFlatnessRFOCalFile != null)
            {
                systemFlatnessRFOCalFile.ItemChanged += SrcInstr_System_Flatness_RFORowChanged;
            }
            IntegerCalFile systemFlatnessRFIO1CalFile = AlignDataFactory.Instance.GetCalFile("SrcInstr_System_Flatness_RFIO1") as IntegerCalFile;
            if (systemFlatnessRFIO1CalFile != null)
            {
                systemFlatnessRFIO1CalFile.ItemChanged += SrcInstr_System_Flatness_RFIO1RowChanged;
            }
            IntegerCalFile systemFlatnessRFIO2CalFile = AlignDataFactory.Instance.GetCalFile("SrcInstr_System_Flatness_RFIO2") as IntegerCalFile;
            if (systemFlatnessRFIO2CalFile != null)
            {
                systemFlatnessRFIO2CalFile.ItemChanged += SrcInstr_System_Flatness_RFIO2RowChanged;
            }
            IntegerCalFile matchAdjustRFOCalFile = AlignDataFactory.Instance.GetCalFile("SrcInstr_Match_Adjust_RFO") as IntegerCalFile;
            if (matchAdjustRFOCalFile != null)
            {
                matchAdjustRFOCalFile.ItemChanged += SrcInstr_Match_Adjust_RFORowChanged;
            }
            IntegerCalFile matchAdjustRFIO1CalFile = AlignDataFactory.Instance.GetCalFile("SrcInstr_Match_Adjust_RFIO1") as IntegerCalFile;
            if (matchAdjustRFIO1CalFile != null)
            {
                matchAdjustRFIO1CalFile.ItemChanged += SrcInstr_Match_Adjust_RFIO1RowChanged;
            }
            IntegerCalFile matchAdjustRFIO2CalFile = AlignDataFactory.Instance.GetCalFile("SrcInstr_Match_Adjust_RFIO2") as IntegerCalFile;
            if (matchAdjustRFIO2CalFile != null)
            {
                matchAdjustRFIO2CalFile.ItemChanged += SrcInstr_Match_Adjust_RFIO2RowChanged;
            }
            IntegerCalFile tempCompDacCalFile = AlignDataFactory.Instance.GetCalFile("Src_Temp_Comp_Dac") as IntegerCalFile;
            if (tempCompDacCalFile != null)
            {
                tempCompDacCalFile.ItemChanged += Src_Temp_Comp_DacRowChanged;
            }
            IntegerCalFile lowNoiseDeltaCalFile = AlignDataFactory.Instance.GetCalFile("Src_Low_Noise_Delta") as IntegerCalFile;
            if (lowNoiseDeltaCalFile != null)
            {
                lowNoiseDeltaCalFile.ItemChanged += Src_Low_Noise_DeltaRowChanged;
            }

            // Get the floating point caltables
            BasicCalFile iqBoostCalFile = AlignDataFactory.Instance.GetCalFile("Src_IQ_Boost") as BasicCalFile;
            // Src_IQ_Boost, Src_IQ_Gain_Imb, Src_IQ_RF_RMS_Target and the two IQ scalars are
            // BasicCalFile tables with double values and CalFileChangedEventArgs handlers; the
            // others here are integer tables.
            if (iqBoostCalFile != null)
            {
                iqBoostCalFile.ItemChanged += Src_IQ_BoostRowChanged;
            }
            IntegerCalFile iqDetbwCalFile = AlignDataFactory.Instance.GetCalFile("Src_DetBw_Freq") as IntegerCalFile;
            if (iqDetbwCalFile != null)
            {
                iqDetbwCalFile.ItemChanged += Src_DetBw_FreqRowChanged;
            }
            IntegerCalFile iqFrequencyIndexCalFile = AlignDataFactory.Instance.GetCalFile("Src_IQ_Frequency_Index") as IntegerCalFile;
            if (iqFrequencyIndexCalFile != null)
            {
                iqFrequencyIndexCalFile.ItemChanged += Src_IQ_Frequency_IndexRowChanged;
            }
            IntegerCalFile iqVBloCalFile = AlignDataFactory.Instance.GetCalFile("Src_IQ_VBLO") as IntegerCalFile;
            if (iqVBloCalFile != null)
            {
                iqVBloCalFile.ItemChanged += Src_IQ_VBLORowChanged;
            }
            IntegerCalFile iqQuadCalFile = AlignDataFactory.Instance.GetCalFile("Src_IQ_Quad") as IntegerCalFile;
            if (iqQuadCalFile != null)
            {
                iqQuadCalFile.ItemChanged += Src_IQ_QuadRowChanged;
            }
            IntegerCalFile iqPreLevelRefCalFile = AlignDataFactory.Instance.GetCalFile("Src_IQ_Prelevel_Ref") as IntegerCalFile;
            if (iqPreLevelRefCalFile != null)
            {
                iqPreLevelRefCalFile.ItemChanged += Src_IQ_Prelevel_RefRowChanged;
            }
            BasicCalFile iqGainImbCalFile = AlignDataFactory.Instance.GetCalFile("Src_IQ_Gain_Imb") as BasicCalFile;
            if (iqGainImbCalFile != null)
            {
                iqGainImbCalFile.ItemChanged += Src_IQ_Gain_ImbRowChanged;
            }
            IntegerCalFile iqIOffsetCalFile = AlignDataFactory.Instance.GetCalFile("Src_IQ_I_Offset") as IntegerCalFile;
            if (iqIOffsetCalFile != null)
            {
                iqIOffsetCalFile.ItemChanged += Src_IQ_I_OffsetRowChanged;
            }
            IntegerCalFile iqQOffsetCalFile = AlignDataFactory.Instance.GetCalFile("Src_IQ_Q_Offset") as IntegerCalFile;
            if (iqQOffsetCalFile != null)
            {
                iqQOffsetCalFile.ItemChanged += Src_IQ_Q_OffsetRowChanged;
            }
            BasicCalFile iqRmsTarget = AlignDataFactory.Instance.GetCalFile("Src_IQ_RF_RMS_Target") as BasicCalFile;
            if (iqRmsTarget != null)
            {
                iqRmsTarget.ItemChanged += Src_IQ_RF_RMS_TargetRowChanged;
            }
            // Scalar: its handler replaces m_IQGainFeldsparMaxRange whatever the edited row.
            BasicCalFile iqGainFeldsparMaxRange = AlignDataFactory.Instance.GetCalFile("Src_IQ_Gain_Feldspar_Max_Range") as BasicCalFile;
            if (iqGainFeldsparMaxRange != null)
            {
                iqGainFeldsparMaxRange.ItemChanged += Src_IQ_Gain_Feldspar_Max_RangeRowChanged;
            }
            BasicCalFile iqSpitfireFullScale = AlignDataFactory.Instance.GetCalFile("Src_IQ_Spitfire_Full_Scale") as BasicCalFile;
            if (iqSpitfireFullScale != null)
            {
                iqSpitfireFullScale.ItemChanged += Src_IQ_Spitfire_Full_ScaleRowChanged;
            }
            // Hooked so the public Abus_Correction array tracks edits; those edits also clear the
            // cache.
            BasicCalFile abus = AlignDataFactory.Instance.GetCalFile("Src_Abus_Correction") as BasicCalFile;
            if (abus != null)
            {
                abus.ItemChanged += Src_Abus_CorrectionRowChanged;
            }

            // Hard cast: another type from the manager throws here, while a null result is stored
            // as null.
            m_crfsEepromAccess = (CRFSEepromAccess)hwMgr.GetHardware(typeof(CRFSEepromAccess).Name);
            // 'as' cast, so an absent compensator leaves null in place of the instance created by
            // the field initializer.
            m_rfio8Compensator = hwMgr.GetHardware(typeof(RFIO8Compensator).Name) as RFIO8Compensator;
        }

        /// <summary>
        /// Refreshes only the switchbox compensator; table handlers and EEPROM access from Bind are
        /// untouched, and the method returns false in every case.
        /// </summary>
        public override bool ReBind(HardwareManager hwMgr)
        {
            m_rfio8Compensator = hwMgr.GetHardware(typeof(RFIO8Compensator).Name) as RFIO8Compensator;

            return false;
        }

        /// <summary>
        /// Init Override
        /// </summary>
        public override void Init()
        {

            // Empty when no EEPROM header's hardware ID matches in ReadSourceHeader; then nothing
            // below runs and the default tables stay in place.
            string InstalledSourceHeader = ReadSourceHeader();

            if (!InstalledSourceHeader.Equals(String.Empty))
            {
                // False when the stored header differs from the installed one or none is stored.
                bool CalDataSourceHeaderEq = CalDataSourceHeaderEqual(InstalledSourceHeader);
                bool CalChecksumChanged = m_crfsEepromAccess.CalDataChecksumChanged();
                // check for alignflag or if no serial numbers saved
                if (CalDataSourceHeaderEq == false || CalChecksumChanged == true)
                {
                    // If the flash copy throws, the align data set keeps its previous contents,
                    // yet the header is still written below.
                    try
                    {
                        m_crfsEepromAccess.GetCalDataFromFlashToAlignDataSet();
                    }
                    catch (Exception e)
                    {
                        HadsErrorBuilder.Instance.insertConstructionReport(ReportEnumType.CONSTRUCTION_ERROR, "CRFSEepromAccess exception:" + e.Message);
                        PhysicsTrace.Trace(TraceEventType.Information, string.Format("crfsEepromAccess: %s, use default calibration data", e.Message));
                    }
                    // Recording the header makes CalDataSourceHeaderEqual true on the next Init,
                    // so the flash copy repeats only on a header change or a reported checksum
                    // change.
                    WriteSourceHeaderToDataSet(InstalledSourceHeader);
                    // Persists the copied tables and the header so they survive a restart.
                    AlignDataFactory.Instance.writeAllTablesToDisk();
                }

                // Loads once per object; AlignDataLoaded restores defaults and rethrows if any
                // table fails, and that exception leaves Init.
                if (!m_alignDataLoaded)
                {
                    AlignDataLoaded(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Clears our cache and reloads all the source cal data and writes it to the database.
        /// </summary>
        public void ReloadSourceCalibrationDatafromDatabase()
        {
            // Cleared first so no result built from the old data can be returned while the tables
            // are refreshed.
            ClearCache();
            AlignDataFactory factory = AlignDataFactory.Instance;
            var tables = factory.GetCalFileNames();
            for (int i = 0; i < tables.Count; i++)
            {
                // The prefix test also matches the SrcInstr_ per-path tables.
                if (tables[i].StartsWith("Src"))
                {
                    // Each matching table is refreshed and then its DoNotify is called; whatever
                    // handlers that triggers, every array is replaced outright by the load below.
                    factory.GetCalFile(tables[i]).Refresh();
                    factory.GetCalFile(tables[i]).DoNotify();
                }
            }
            // Replaces every array even when m_alignDataLoaded is already true, and throws after
            // restoring defaults if a table fails.
            AlignDataLoaded(this, new EventArgs());
        }

        /// <summary>
        /// Get the calibration result from the cal cache or calculate the results.
        /// </summary>
        /// <param name="requestedState">The requested state</param>
        /// <returns>The calibration</returns>
        public CRFSCalibrationResult GetCalibrationResult(CWSourceSegmentInfo requestedState)
        {
            // The step's ID, RMS and RuntimeScaling are written below and later feed the cache key
            // and the IQ gain math.
            TimeStepData srcStep = requestedState.RequestedSourceStep;

            // Update CW Source Segment Info depending upon which waveform type we are using, CW or Waveform,
            // or Real
            switch (srcStep.WaveformType)
            {
                // Both waveform types start a new waveform context that later REAL steps inherit.
                case CRFSWaveformType.NORMAL:
                case CRFSWaveformType.IQ_WAVEFORM:
                    {
                        // new waveform, so keep track of it
                        m_CurrentWaveformID = srcStep.ID;
                        m_CurrentIQRMS = srcStep.RMS;
                        m_CurrentIQRuntimeScaling = srcStep.RuntimeScaling;
                    }
                    break;
                // CW pins RMS to 1.0 and scaling to 100 so every CW frequency carries the same
                // values; with BypassStoredPlatformRms the caller's scaling is kept.
                case CRFSWaveformType.CW:
                    {
                        // CW mode, so force rms and runtime scaling so same setting applies to
                        // all frequencies, sweep segments
                        m_CurrentWaveformID = "";

                        // HADS_DSPControl code ignores SRC_STEP_PROPS_STRUC for CW,
                        // so forcing it here just makes cal code smaller
                        srcStep.ID = "";

                        m_CurrentIQRMS = 1.0;
                        srcStep.RMS = 1.0;

                        if (requestedState.BypassStoredPlatformRms)
                        {
                            m_CurrentIQRuntimeScaling = srcStep.RuntimeScaling;
                        }
                        else
                        {
                            m_CurrentIQRuntimeScaling = 100.0;
                            srcStep.RuntimeScaling = 100.0;
                        }
                    }
                    break;
                case CRFSWaveformType.REAL:
                    {
                        // for Real, keep what we had since it's continuous output
                        // so the dsp is now using whatever we previously told it

                        // but still have to copy values
                        srcStep.ID = m_CurrentWaveformID;
                        // Before any waveform or CW step this copies the empty ID and the zero RMS
                        // and scaling that the fields start with.
                        srcStep.RMS = m_CurrentIQRMS;
                        srcStep.RuntimeScaling = m_CurrentIQRuntimeScaling;
                    }
                    break;
            }

            // The key is built after the waveform switch above; any other waveform type leaves
            // both the step and the stored context untouched.
            CRFSCalibrationResultKey calKey = new CRFSCalibrationResultKey(requestedState);

            // See if are already in the cal cache
            CRFSCalibrationResult calResult = (CRFSCalibrationResult)m_CalCache[calKey];
            // A hit skips computation but still copies ActualOpStageAttenuation onto the request,
            // because a miss sets it as a side effect of the attenuator loop.
            if (calResult != null)
            {
                requestedState.ActualOpStageAttenuation = calResult.ActualOpStageAttenuation;

                // LastAccess is refreshed on every hit.
                calResult.LastAccess = DateTime.Now;
                return calResult;
            }

            // Not in cache, so calculate results...
            try
            {
                // Fields are filled in as the computation proceeds; if an exception escapes, this
                // partly filled object is still returned after the error is reported.
                calResult = new CRFSCalibrationResult();

                // Example: a step of 1,500,000,000 gives targetFreqMHz 1,500,000, the value
                // compared with the frequency tables and detector thresholds.
                double targetFreqkHz = requestedState.RequestedSourceStep.Frequency;  // Step frequency is in Hz
                int targetFreqMHz = (int)Math.Floor(targetFreqkHz / 1000.0);          // Convert to kHz, the tables' unit
                bool openLoop = requestedState.ALCOpenLoop;
                bool LNM = requestedState.LowNoiseMode;

                PhysicsTrace.Trace(TraceEventType.Information, "**CRFSCalibrator Generating Cal**");

                // use supplied rms unless we are in CW without a platform rms override
                double iqDacRms = 1.0;
                // These defaults stay in CW without a platform RMS override, because the waveform
                // ID is then empty.
                float iqRuntimeScaling = 1.0f;
                if (!m_CurrentWaveformID.Equals("") || requestedState.BypassStoredPlatformRms)
                {
                    // A bypass uses PlatformRms when positive and otherwise keeps 1.0; it never
                    // falls back to srcStep.RMS.
                    if (requestedState.BypassStoredPlatformRms)
                    {
                        if (requestedState.PlatformRms > 0)
                        {
                            iqDacRms = requestedState.PlatformRms;
                        }
                    }
                    else if (srcStep.RMS > 0)
                    {
                        iqDacRms = srcStep.RMS;
                    }

                    // RuntimeScaling is a percentage: 50 gives 0.5, while 0, negatives and values
                    // over 100 keep 1.0.
                    if (srcStep.RuntimeScaling > 0 && srcStep.RuntimeScaling <= 100)
                    {
                        iqRuntimeScaling = (float)(srcStep.RuntimeScaling) * 0.01f;
                    }
                }

                // Stores the step's frequency in its own unit, not the truncated table unit.
                calResult.Frequency = targetFreqkHz;
                calResult.UserAmplitude = requestedState.RequestedSourceStep.Amplitude;
                calResult.LowNoiseMode = LNM;
                calResult.AlcOpenLoop = openLoop;
                calResult.IQDacRms = iqDacRms;
                calResult.iqRuntimeScaling = iqRuntimeScaling;

                // Switchbox loss in mdB, 0 when no external switchbox is used; the call also
                // writes calResult's external switch fields.
                int rfio8Losses_dB = GetExternalSwitchboxTxResultAndLossmdB(calResult, requestedState);
                double compensatedAmplitude = 0;
                // Example: -5 dBm requested with 2500 mdB loss becomes -2.5 dBm; results above 9
                // dBm, or 24 dBm on RFO and ANALOG_IQ_OUT, are clipped.
                GetLimitedAmplitude(requestedState, rfio8Losses_dB, out compensatedAmplitude);
                calResult.CompensatedAmplitude = compensatedAmplitude;

                PhysicsTrace.Trace(TraceEventType.Information, string.Format("Input data: freq:%d khz, amplitude:%lf, compensated amplitude %f",
                                        targetFreqMHz,
                                        calResult.UserAmplitude,
                                        compensatedAmplitude
                                 ));

                PhysicsTrace.Trace(TraceEventType.Information, string.Format("Input Data:" +
                                                                                "isAlcOpenLoop:%d " +
                                                                                "isLowNoiseMode:%d " +
                                                                                "iqDacRms:%lf " +
                                                                                "iqRuntimeScaling:%f",
                                                                                openLoop ? 1 : 0,
                                                                                LNM ? 1 : 0, iqDacRms,
                                                                                iqRuntimeScaling
                                 ));

                // Compute targetIndex - floating point index to interpolate cal tables
                float targetIndex = FreqIndexFromTargetFrequency(targetFreqMHz);

                // Interpolate cal tables to get 1 dimensional cal values
                // ALC Loop settings
                calResult.ALCModOffsetDac = CRFSCalIndexing.OneDimensionInterpolate(targetIndex, (openLoop ? m_Mod_Offset_Nominal_Open_Loop : m_Mod_Offset_Nominal));
                // targetIndex is the fractional position of the frequency within m_Frequency_Index
                // from CRFSCalIndexing; the open-loop flag swaps only the offset and bias tables,
                // and the other three ALC tables are shared.
                calResult.ALCModBiasDac = CRFSCalIndexing.OneDimensionInterpolate(targetIndex, (openLoop ? m_Mod_Bias_Dac_Open_Loop : m_Mod_Bias_Dac));
                calResult.ALCLogOffsetDac = CRFSCalIndexing.OneDimensionInterpolate(targetIndex, m_Log_Offset_Dac);
                calResult.ALCBulkRefDac = CRFSCalIndexing.OneDimensionInterpolate(targetIndex, m_BulkR_Dac);
                calResult.ALCDetOffsetDac = CRFSCalIndexing.OneDimensionInterpolate(targetIndex, m_Detector_Offset_Dac);
                // With [1] = 1,000,000 and [2] = 3,000,000, 2,000,000 gives band 2, 3,000,000 band
                // 3 and 500,000 band 1. A table with fewer than three entries throws here and the
                // catch below reports it.
                if (targetFreqMHz >= m_DetBw_Freq[2])
                {
                    calResult.ALCDetBW = 3; //band 3
                }
                else if (targetFreqMHz >= m_DetBw_Freq[1])
                {
                    calResult.ALCDetBW = 2; //band 2
                }
                else
                {
                    calResult.ALCDetBW = 1; //band 1
                }

                PhysicsTrace.Trace(TraceEventType.Information, string.Format("CRFSCalibrator targetIndex = %f", targetIndex));
                PhysicsTrace.Trace(TraceEventType.Information, string.Format("CRFSCalibrator ALCLogOffsetDac = %d", calResult.ALCLogOffsetDac));
                PhysicsTrace.Trace(TraceEventType.Information, string.Format("CRFSCalibrator ALCModBiasDac = %d", calResult.ALCModBiasDac));
                PhysicsTrace.Trace(TraceEventType.Information, string.Format("CRFSCalibrator ALCModOffsetDac = %d", calResult.ALCModOffsetDac));
                PhysicsTrace.Trace(TraceEventType.Information, string.Format("CRFSCalibrator ALCBulkRefDac = %d", calResult.ALCBulkRefDac));
                PhysicsTrace.Trace(TraceEventType.Information, string.Format("CRFSCalibrator ALCDetOffsetDac = %d", calResult.ALCDetOffsetDac));
                PhysicsTrace.Trace(TraceEventType.Information, string.Format("CRFSCalibrator ALCDetBW = %d", calResult.ALCDetBW));

                // Pick our matching/flatness functions from Nominal or IO cal
                switch (requestedState.RFPath)
                {
                    // The choice is stored in fields and stays for later calls; NONE and any path
                    // not listed keep the previous choice, though NONE reads neither table below.
                    case CRFSourceRFIO.RFO:
                    case CRFSourceRFIO.ANALOG_IQ_OUT:
                        m_System_Flatness = m_SrcInstr_System_Flatness_RFO;
                        m_Match_Adjust = m_SrcInstr_Match_Adjust_RFO;
                        break;
                    case CRFSourceRFIO.RFIO2:
                        m_System_Flatness = m_SrcInstr_System_Flatness_RFIO1;
                        m_Match_Adjust = m_SrcInstr_Match_Adjust_RFIO1;
                        break;
                    case CRFSourceRFIO.RFIO1:
                        m_System_Flatness = m_SrcInstr_System_Flatness_RFIO2;
                        m_Match_Adjust = m_SrcInstr_Match_Adjust_RFIO2;
                        break;
                }

                // Calculate system flatness correction (ALC loop based)
                int systemFlatnessCorrmdB = 0;
                if (requestedState.RFPath != CRFSourceRFIO.NONE)
                {
                    systemFlatnessCorrmdB = CRFSCalIndexing.OneDimensionInterpolate(targetIndex, m_System_Flatness);
                }
                PhysicsTrace.Trace(TraceEventType.Information, string.Format("CRFSCalibrator systemFlatnessCorrmdB = %d", systemFlatnessCorrmdB));

                // -2 leaves the attenuator to the latch table, -1 requests bypass (latch 2046,
                // flatness row 0), and 0 to 121 select a fixed attenuator.
                int nominalAttenuation = requestedState.TargetOpStageAttenuation;
                bool attenBypassed = (nominalAttenuation == -2);

                int targetPowerDAC = 0;
                // At most two passes: the second runs only when the first exceeds the ALC power
                // ceiling with a fixed attenuator, after lowering nominalAttenuation.
                for (int index = 0; index < 2; index++)
                {
                    if (!attenBypassed)
                    {
                        // Fixed attenuator: odd dB values round down to the even step below, so 21
                        // selects the 20 dB word; values above 121 throw.
                        calResult.OutputAttenuator = LatchSettingFromOutputAttenuation(nominalAttenuation);
                    }
                    else // Bypassed: so calculate the actual output atten
                    {
                        // In LNM:the TAC range down to -99.99dBm, so add -9dB you will get -90dBm, otherwise write AT3 = 0 adn you only get -9dBm
                        int lowNoiseOffset = 0;
                        if (LNM)
                            lowNoiseOffset = CRFSCalIndexing.OneDimensionInterpolate(targetIndex, m_Low_Noise_Delta);
                        PhysicsTrace.Trace(TraceEventType.Information, string.Format("CRFSCalibrator lowNoiseOffset = %d mdB", lowNoiseOffset));

                        // The latch column is the lower frequency point, not the nearest.
                        int targetAttenFreq = (int)Math.Floor(targetIndex);
                        // The flatness term is converted from mdB to dB before rounding;
                        // lowNoiseOffset (Src_Low_Noise_Delta) is already in dB.
                        // The row is capped at 169 so the lookup stays inside a table of at most
                        // 170 power rows.
                        int targetAttenPower = Math.Min((int)(Math.Round(compensatedAmplitude + systemFlatnessCorrmdB / 1000.0 - lowNoiseOffset, MidpointRounding.AwayFromZero)) - m_Atten_Base, 169);
                        PhysicsTrace.Trace(TraceEventType.Information, string.Format("CRFSCalibrator targetAttenFreq = %d", targetAttenFreq));
                        PhysicsTrace.Trace(TraceEventType.Information, string.Format("CRFSCalibrator targetAttenPower = %d", targetAttenPower));

                        // Example: amplitude -20.4 with 300 mdB flatness and no low-noise offset
                        // rounds to -20; with m_Atten_Base -100 the row is 80. Only the top row is
                        // capped, so a power below m_Atten_Base gives a negative index and throws.
                        calResult.OutputAttenuator = m_Atten_Latch[targetAttenPower * m_NumFreqCalPoints + targetAttenFreq];
                        // Decoding the chosen word gives the dB value, or -1 if its bit 0 is
                        // clear, used for the flatness row and the power sum.
                        nominalAttenuation = OutputAttenuationFromLatchSetting(calResult.OutputAttenuator);
                    }

                    PhysicsTrace.Trace(TraceEventType.Information, string.Format("CRFSCalibrator OutputAttenuator = %d", calResult.OutputAttenuator));
                    // Written on every pass, so the request ends with the final pass's
                    // attenuation; the cache-hit path copies the same stored value back.
                    requestedState.ActualOpStageAttenuation = nominalAttenuation;
                    calResult.ActualOpStageAttenuation = requestedState.ActualOpStageAttenuation;
                    PhysicsTrace.Trace(TraceEventType.Information, string.Format("CRFSCalibrator nominalAttenuation = %d", nominalAttenuation));

                    int attenFlatnessIndex;
                    // Bypass adds 0 dB to the power sum and uses flatness row 0; otherwise 20 dB
                    // gives row 11 and 0 dB row 1.
                    if (nominalAttenuation == -1)
                    {
                        attenFlatnessIndex = 0;
                        nominalAttenuation = 0;
                    }
                    else
                    {
                        attenFlatnessIndex = (nominalAttenuation / 2) + 1;
                    }
                    PhysicsTrace.Trace(TraceEventType.Information, string.Format("CRFSCalibrator attenFlatnessIndex = %d", attenFlatnessIndex));

                    // Interpolate Output Attenuator Cal Data
                    int attenFlatnessCorrmdB = CRFSCalIndexing.OneDimensionInterpolate(targetIndex, attenFlatnessIndex, m_NumFreqCalPoints, m_Atten_Flatness);
                    PhysicsTrace.Trace(TraceEventType.Information, string.Format("CRFSCalibrator attenFlatnessCorrmdB = %d", attenFlatnessCorrmdB));

                    // Temp-comp DAC and attenuator flatness both use row attenFlatnessIndex, with
                    // m_NumFreqCalPoints as the row length, interpolated at targetIndex.
                    calResult.ALCTempCompDac = CRFSCalIndexing.OneDimensionInterpolate(targetIndex, attenFlatnessIndex, m_NumFreqCalPoints, m_Temp_Comp_Dac);
                    PhysicsTrace.Trace(TraceEventType.Information, string.Format("CRFSCalibrator ALCTempCompDac = %d", calResult.ALCTempCompDac));

                    // Interpolate Settings Adjust cal table
                    int matchAdjustColumn = Math.Min(attenFlatnessIndex, 9); // this keeps us from looking up index 10 and 11

                    // Precalibrated table does not include connector losses
                    int matchAdjustCorrmdB = 0;
                    // With a whole-number y, TwoDimensionInterpolate reads a single row, so this
                    // interpolates over frequency within row matchAdjustColumn; 20 dB gives index
                    // 11, capped to 9.
                    if (requestedState.RFPath != CRFSourceRFIO.NONE)
                    {
                        matchAdjustCorrmdB = TwoDimensionInterpolate(targetIndex, matchAdjustColumn, m_NumFreqCalPoints, m_Match_Adjust);
                    }
                    PhysicsTrace.Trace(TraceEventType.Information, string.Format("CRFSCalibrator matchAdjustCorrmdB = %d", matchAdjustCorrmdB));

                    // ALC Setpower
                    targetPowerDAC = (int)(compensatedAmplitude * 1000.0) + ((nominalAttenuation * 1000) + attenFlatnessCorrmdB + systemFlatnessCorrmdB + matchAdjustCorrmdB);
                    // targetPowerDAC is in mdB: amplitude -10 with 20 dB attenuation and
                    // corrections 150 + 300 - 50 gives -10000 + 20000 + 400 = 10400. The amplitude
                    // term is truncated toward zero after scaling by 1000.
                    PhysicsTrace.Trace(TraceEventType.Information, string.Format("CRFSCalibrator Requested ALCLookupPower = %d", targetPowerDAC));

                    // if we have fixed atten, see if we have headroom. If not, make it better and recalibrate
                    int maxTargetPowerDAC = 30000; // -3dbm
                    // Above 30000 mdB on the first pass with a fixed attenuator, the attenuation
                    // is lowered and the loop runs again; if the attenuator is table-chosen, or
                    // the second pass is still over, it throws to the catch below.
                    if (targetPowerDAC > maxTargetPowerDAC)
                    {
                        // go back through and see if it helps
                        if (index == 0 && !attenBypassed)
                        {
                            // Example: amplitude 5, corrections totalling 400 and 30 dB give
                            // 35400; (30000 - 5400) / 1000 is 24 by integer division, minus 6
                            // gives 18 dB, and the second pass looks the corrections up again at
                            // that row.
                            nominalAttenuation = (maxTargetPowerDAC - ((int)(compensatedAmplitude * 1000.0) + (attenFlatnessCorrmdB + systemFlatnessCorrmdB + matchAdjustCorrmdB))) / 1000;
                            nominalAttenuation -= 6; // backoff for desrise. 90dbm/15 codes = 6dB/code

                            // Clamped so the second pass never asks for a negative attenuation,
                            // which would mean bypass.
                            if (nominalAttenuation < 0)
                            {
                                nominalAttenuation = 0;
                            }
                        }
                        else
                        {
                            throw new Exception("CRFSCalibrator::Calculate: unable to support attenuation value");
                        }
                    }
                    else
                    {
                        break; // otherwise just break out
                    }
                }

                PhysicsTrace.Trace(TraceEventType.Information, string.Format("CRFSCalibrator Requested ALCLookupPower = %d", targetPowerDAC));

                // Example: 10400 mdB with m_Ref_Dac_Base -20 gives 30400, so ALCLookupIndex is
                // 30.4.
                targetPowerDAC -= (m_Ref_Dac_Base * 1000);
                float ALCLookupIndex = targetPowerDAC / 1000.0f;
                // Counts the fractional dB in 0.25 steps, rounded away from zero: 30.4 gives 0.4 /
                // 0.25 = 1.6, so 2. The result runs from 0 to 4 and is added to the AT3 code.
                int at3DeltaIndex = (int)Math.Round(((ALCLookupIndex - Math.Floor(ALCLookupIndex)) / 0.25), MidpointRounding.AwayFromZero);

                PhysicsTrace.Trace(TraceEventType.Information, string.Format("CRFSCalibrator ALCLookupIndex = %f", ALCLookupIndex));
                PhysicsTrace.Trace(TraceEventType.Information, string.Format("CRFSCalibrator at3DeltaIndex = %d", at3DeltaIndex));

                // interpolate ALC cal table
                calResult.ALCRefDac = TwoDimensionInterpolate(targetIndex, ALCLookupIndex, m_NumFreqCalPoints, m_Ref_Dac);
                // ALCRefDac blends rows floor and ceiling of ALCLookupIndex with the two frequency
                // points around targetIndex; the lookup index has to stay inside the table's rows.
                PhysicsTrace.Trace(TraceEventType.Information, string.Format("CRFSCalibrator ALCRefDac = %d", calResult.ALCRefDac));

                int[] At3_Atten;
                int[] At12_Tops_Atten;
                // Open loop takes precedence over low-noise mode when picking the AT3 and AT12
                // tables.
                if (openLoop == true)
                {
                    At3_Atten = m_AT3_Atten_Open_Loop;
                    At12_Tops_Atten = m_AT12_Tops_Atten_Open_Loop;
                }
                else
                {
                    if (LNM == true)
                    {
                        At3_Atten = m_AT3_Atten_LNM;
                        At12_Tops_Atten = m_AT12_Tops_Atten_LNM;
                    }
                    else
                    {
                        At3_Atten = m_AT3_Atten;
                        At12_Tops_Atten = m_AT12_Tops_Atten;
                    }
                }

                // A null table throws to the catch below rather than being indexed.
                if (At3_Atten == null || At12_Tops_Atten == null)
                {
                    throw new Exception("CRFSCalibrator::Calculate: Null AT3/AT12 array set");
                }

                // One element serves both tables: lower whole-dB row, nearest frequency point.
                // With 50 points, 30.4 and targetIndex 12.6 give 30 * 50 + 13 = 1513.
                int DACIndex = (int)(Math.Floor((double)ALCLookupIndex) * m_NumFreqCalPoints + Math.Round((double)targetIndex, MidpointRounding.AwayFromZero));
                int AT12_DAC = At12_Tops_Atten[DACIndex];

                // Below 375 MHz (the step frequency is in Hz, compared here in kHz) the TOPS
                // attenuators are forced to 0 and only AT1 and AT2 come from the table word.
                if ((int)Math.Floor(requestedState.RequestedSourceStep.Frequency / 1000.0) < 375000)
                {
                    // Word layout: bits 7-9 AT1, bits 4-6 AT2, bits 2-3 TOPS input, bits 0-1 TOPS
                    // output. For example, 0x2B6 gives AT1 5, AT2 3, TOPS in 1 and TOPS out 2;
                    // this low-frequency branch drops the TOPS bits.
                    calResult.AT1Attenuator = (AT12_DAC & 0x0380) >> 7;
                    calResult.AT2Attenuator = (AT12_DAC & 0x0070) >> 4;
                    calResult.TOPSInputAttenuator = 0;
                    calResult.TOPSOutputAttenuator = 0;
                }
                else
                {
                    calResult.AT1Attenuator = (AT12_DAC & 0x0380) >> 7;
                    calResult.AT2Attenuator = (AT12_DAC & 0x0070) >> 4;
                    calResult.TOPSInputAttenuator = (AT12_DAC & 0x000C) >> 2;
                    calResult.TOPSOutputAttenuator = (AT12_DAC & 0x0003);
                }
                PhysicsTrace.Trace(TraceEventType.Information, string.Format("CRFSCalibrator AT1Attenuator = %d", calResult.AT1Attenuator));
                PhysicsTrace.Trace(TraceEventType.Information, string.Format("CRFSCalibrator AT2Attenuator = %d", calResult.AT2Attenuator));
                PhysicsTrace.Trace(TraceEventType.Information, string.Format("CRFSCalibrator TOPSInputAttenuator = %d", calResult.TOPSInputAttenuator));
                PhysicsTrace.Trace(TraceEventType.Information, string.Format("CRFSCalibrator TOPSOutputAttenuator = %d", calResult.TOPSOutputAttenuator));
                // Calculate AT3DAC V5: AT3's On Each Frequency Segment
                int AT3Value = At3_Atten[DACIndex];
                // AT3 is the table code plus the 0 to 4 fraction step; only the top is limited, so
                // 125 + 4 = 129 becomes 127.
                AT3Value += at3DeltaIndex;
                if (AT3Value > 127)
                {
                    AT3Value = 127;
                }
                calResult.AT3Attenuator = AT3Value;
                PhysicsTrace.Trace(TraceEventType.Information, string.Format("CRFSCalibrator AT3Attenuator = %d", calResult.AT3Attenuator));

                // The IQ tables have their own frequency axis, so this index can differ from
                // targetIndex for the same frequency.
                float iqcalTargetIndex = CRFSCalIndexing.FreqIndexFromTargetFrequency(targetFreqMHz, m_IQ_Frequency_Index);

                computeIQresults(calResult, requestedState, iqcalTargetIndex);

                // systemFlatnessCorrmdB goes in as the rfioLoss argument, which is added back to
                // the amplitude there in mdB.
                computeGainAndRmsTarget(calResult, requestedState, compensatedAmplitude, iqcalTargetIndex, systemFlatnessCorrmdB);

                // Only a fully computed result is marked valid and cached; any throw above skips
                // both steps.
                calResult.IsValid = true;
                calResult.TimeStamp = DateTime.Now;
                PhysicsTrace.Trace(TraceEventType.Information, string.Format("CRFSCalibrator TimeStamp = %d", calResult.TimeStamp));

                AddToCache(calResult, requestedState);

                PhysicsTrace.Trace(TraceEventType.Information, string.Format("**CRFSCalibrator Cal Complete**"));
            }
            catch (Exception)
            {
                // The exception itself is dropped; callers see the error report and a result this
                // method never marked valid.
                insertError(ReportEnumType.ERROR_DETECTED, "Invalid CRFS Cal Tables, using defaults");
            }
            return calResult;  // return new values
        }

        /// <summary>
        /// Gets the minimum power.
        /// </summary>
        /// <returns></returns>
        public double GetMinPower()
        {
            // Returns m_Atten_Base, the power of latch row 0, widened to double; with defaults
            // this is 1.
            return m_Atten_Base;
        }

        /// <summary>
        /// Completely clear out the cal cache.
        /// </summary>
        public void ClearCache()
        {
            // Called by every in-range row handler, the reload, CheckTempComp and the RFIO8
            // callback.
            m_CalCache.Clear();
        }

        /// <summary>
        /// Get a cached result.
        /// </summary>
        /// <param name="requestedState">Requested state</param>
        /// <returns>The calibration result</returns>
        public CRFSCalibrationResult GetCacheResult(CWSourceSegmentInfo requestedState)
        {
            CRFSCalibrationResultKey calKey = new CRFSCalibrationResultKey(requestedState);
            // Returns null on a miss and leaves LastAccess alone, unlike a hit in
            // GetCalibrationResult.
            return (CRFSCalibrationResult)m_CalCache[calKey];
        }

        /// <summary>
        /// Removes a cached result.
        /// </summary>
        /// <param name="requestedState">The requested state</param>
        public void RemoveCacheResult(CWSourceSegmentInfo requestedState)
        {
            CRFSCalibrationResultKey calKey = new CRFSCalibrationResultKey(requestedState);
            if (m_CalCache.Contains(calKey))
            {
                m_CalCache.Remove(calKey);
            }
        }

        /// <summary>
        /// Check the temperature of the switch boxes and reset the cache if needed after calling update.
        /// </summary>
        public void CheckTempComp(bool checkSwitchBox)
        {
            // When checkSwitchBox is true, m_rfio8Compensator must be set; a true return from
            // UpdateTxTemperature drops every cached result.
            if (checkSwitchBox)
            {
                if (m_rfio8Compensator.UpdateTxTemperature(false))
                {
                    ClearCache();
                }
            }
        }

        /// <summary>
        /// Turn the switchbox temp compensation on or off
        /// </summary>
        /// <param name="on">True = on false=off</param>
        public void SetExternalSwitchboxTempCorOn(bool on)
        {
            // Changing these flags does not clear the cache, so results cached before the change
            // keep being returned until something else clears it.
            if (m_rfio8Compensator != null)
            {
                m_rfio8Compensator.TxTempCompOn = on;
                m_rfio8Compensator.RxTempCompOn = on;
            }
        }

        /// <summary>
        /// Private member for performing a 2 dimensional interpolation
        /// </summary>
        /// <param name="x">X value</param>
        /// <param name="y">Y value</param>
        /// <param name="rowLength">The length of a row</param>
        /// <param name="data">The data to interpolate</param>
        /// <returns>The interpolated value</returns>
        private static int TwoDimensionInterpolate(float x, float y, int rowLength, int[] data)
        {
            // First, bottom row
            float bottomLeft = data[((int)(Math.Floor(y) * rowLength) + (int)Math.Floor(x))];
            // Rows floor(y) and ceil(y) and columns floor(x) and ceil(x) are read; ceil(x) must
            // not exceed rowLength - 1, or the right-hand reads land in the next row. A
            // whole-number x or y reads the same element twice.
            float bottomMid = data[((int)(Math.Floor(y) * rowLength) + (int)Math.Ceiling(x))];

            // Second, top row
            float topLeft = data[((int)(Math.Ceiling(y) * rowLength) + (int)Math.Floor(x))];
            float topMid = data[((int)(Math.Ceiling(y) * rowLength) + (int)Math.Ceiling(x))];

            // Third, the x and y distances
            float fracX = (float)(x - Math.Floor(x));
            // Example: x 2.5, y 3.25 and rowLength 10 read elements 32, 33, 42 and 43; with values
            // 100, 200, 140 and 240 the left blend is 110, the right 210 and the result 160.
            float fracY = (float)(y - Math.Floor(y));

            // Then, interpolate Each direction
            float lowerInterpolation = fracY * (topLeft - bottomLeft) + bottomLeft;
            // lowerInterpolation blends along y at the left column and upperInterpolation at the
            // right; the final blend along x is rounded half away from zero.
            float upperInterpolation = fracY * (topMid - bottomMid) + bottomMid;

            // Finally, interpolate between the results
            return (int)(Math.Round(lowerInterpolation + fracX * (upperInterpolation - lowerInterpolation), MidpointRounding.AwayFromZero));
        }

        /// <summary>
        /// Event Handler for when the align data is changed or loaded
        /// </summary>
        private void AlignDataLoaded(object sender, EventArgs e)
        {
            // Every table is read again and its array replaced outright, so in-place edits made
            // since the last load give way to the stored data.
            try
            {
                //  From Align File:

                // ints
                int count;
                // m_NumFreqCalPoints is taken from the length of Src_Frequency_Index.
                m_Frequency_Index = LoadIntArrayFromTable("Src_Frequency_Index", out count);
                m_NumFreqCalPoints = count;
                // An absent or wrongly typed array table loads as an empty array without throwing;
                // an absent scalar table throws and sends control to the catch.
                m_Ref_Dac = LoadIntArrayFromTable("Src_Ref_Dac", out count);
                m_Ref_Dac_Base = LoadIntScalarFromTable("Src_Ref_Dac_Base");
                m_AT3_Atten = LoadIntArrayFromTable("Src_AT3_Atten", out count);
                m_AT3_Atten_LNM = LoadIntArrayFromTable("Src_AT3_Atten_LNM", out count);
                m_AT3_Atten_Open_Loop = LoadIntArrayFromTable("Src_AT3_Atten_Open_Loop", out count);
                m_AT12_Tops_Atten = LoadIntArrayFromTable("Src_AT12_Tops_Atten", out count);
                m_AT12_Tops_Atten_LNM = LoadIntArrayFromTable("Src_AT12_Tops_Atten_LNM", out count);
                m_AT12_Tops_Atten_Open_Loop = LoadIntArrayFromTable("Src_AT12_Tops_Atten_Open_Loop", out count);
                m_Log_Offset_Dac = LoadIntArrayFromTable("Src_Log_Offset_Dac", out count);
                m_Mod_Bias_Dac = LoadIntArrayFromTable("Src_Mod_Bias_Dac", out count);
                m_Mod_Bias_Dac_Open_Loop = LoadIntArrayFromTable("Src_Mod_Bias_Dac_Open_Loop", out count);
                m_Mod_Offset_Nominal = LoadIntArrayFromTable("Src_Mod_Offset_Nominal", out count);
                m_Mod_Offset_Nominal_Open_Loop = LoadIntArrayFromTable("Src_Mod_Offset_Nominal_Open_Loop", out count);
                m_Mod_Offset_Scale = LoadIntArrayFromTable("Src_Mod_Offset_Scale", out count);
                m_BulkR_Dac = LoadIntArrayFromTable("Src_BulkR_Dac", out count);
                m_Detector_Offset_Dac = LoadIntArrayFromTable("Src_Detector_Offset_Dac", out count);
                m_Atten_Flatness = LoadIntArrayFromTable("Src_Atten_Flatness", out count);
                m_Atten_Latch = LoadIntArrayFromTable("Src_Atten_Latch", out count);
                m_Atten_Base = LoadIntScalarFromTable("Src_Atten_Base");
                m_SrcInstr_System_Flatness_RFO = LoadIntArrayFromTable("SrcInstr_System_Flatness_RFO", out count);
                m_SrcInstr_System_Flatness_RFIO1 = LoadIntArrayFromTable("SrcInstr_System_Flatness_RFIO1", out count);
                m_SrcInstr_System_Flatness_RFIO2 = LoadIntArrayFromTable("SrcInstr_System_Flatness_RFIO2", out count);
                // Reset to the RFO arrays because the previous references point at arrays just
                // replaced; GetCalibrationResult reselects per request.
                m_System_Flatness = m_SrcInstr_System_Flatness_RFO;
                m_SrcInstr_Match_Adjust_RFO = LoadIntArrayFromTable("SrcInstr_Match_Adjust_RFO", out count);
                m_SrcInstr_Match_Adjust_RFIO1 = LoadIntArrayFromTable("SrcInstr_Match_Adjust_RFIO1", out count);
                m_SrcInstr_Match_Adjust_RFIO2 = LoadIntArrayFromTable("SrcInstr_Match_Adjust_RFIO2", out count);
                m_Match_Adjust = m_SrcInstr_Match_Adjust_RFO;
                m_Temp_Comp_Dac = LoadIntArrayFromTable("Src_Temp_Comp_Dac", out count);
                m_Low_Noise_Delta = LoadIntArrayFromTable("Src_Low_Noise_Delta", out count);

                // doubles
                m_IQ_Boost = LoadDoubleArrayFromTable("Src_IQ_Boost", out count);
                m_DetBw_Freq = LoadIntArrayFromTable("Src_DetBw_Freq", out count);
                // The IQ frequency index length does not change m_NumFreqCalPoints, so the row
                // stride for the main 2-D tables stays the Src_Frequency_Index length.
                m_IQ_Frequency_Index = LoadIntArrayFromTable("Src_IQ_Frequency_Index", out count);
                m_IQ_VBLO = LoadIntArrayFromTable("Src_IQ_VBLO", out count);
                m_IQ_Quad = LoadIntArrayFromTable("Src_IQ_Quad", out count);
                m_IQ_Prelevel_Ref = LoadIntArrayFromTable("Src_IQ_Prelevel_Ref", out count);
                m_IQ_Gain_Imb = LoadDoubleArrayFromTable("Src_IQ_Gain_Imb", out count);
                m_IQ_I_Offset = LoadIntArrayFromTable("Src_IQ_I_Offset", out count);
                m_IQ_Q_Offset = LoadIntArrayFromTable("Src_IQ_Q_Offset", out count);
                m_IQ_RF_RMS_Target = LoadDoubleArrayFromTable("Src_IQ_RF_RMS_Target", out count);
                m_IQGainFeldsparMaxRange = LoadDoubleScalarFromTable("Src_IQ_Gain_Feldspar_Max_Range");
                m_IQSpitfireFullScale = LoadDoubleScalarFromTable("Src_IQ_Spitfire_Full_Scale");
                Abus_Correction = LoadDoubleArrayFromTable("Src_Abus_Correction", out count);

                // Set last, so a failure partway through leaves the flag as it was.
                m_alignDataLoaded = true;
            }
            catch (Exception ex)
            {
                // If we fail to load any of the cal tables return all the default values so that nothing will fail
                LoadDefaults();
                // The construction warning is recorded whether or not a caller catches the
                // rethrown exception.
                HadsErrorBuilder.Instance.insertConstructionWarning(99, "Calibration", "Cannot load data for CRFS Cal from database, using defaults", "");

                // Keeps the original exception as the inner one; Init and the reload both let it
                // propagate.
                throw new Exception("CRFSCalibrator::AlignDataLoaded - Error loading cal tables, defaults used", ex);
            }
        }

        /// <summary>
        /// Private member for loading an integer array from a calfile table.
        /// </summary>
        /// <param name="table">The table to load</param>
        /// <returns>The loaded table</returns>
        private int[] LoadIntArrayFromTable(string table, out int count)
        {
            // Values are ordered by table key and packed without gaps, so keys 0, 1, 3 give three
            // elements with key 3 at position 2. The row handlers write e.Index straight into the
            // array, which lines up only when keys run from 0 without gaps.
            IntegerCalFile intCalTable = AlignDataFactory.Instance.GetCalFile(table) as IntegerCalFile;

            // Empty, never null, when the table is absent or of another type; count is then 0.
            int[] returnTable = new int[0];
            if (intCalTable != null)
            {
                SortedDictionary<int, int> sort = new SortedDictionary<int, int>(intCalTable.GetTable());
                returnTable = sort.Values.ToArray<int>();
            }

            count = returnTable.Length;
            return returnTable;
        }

        /// <summary>
        /// Private member for loading data from an integer caltable.
        /// </summary>
        /// <param name="tableName">The table to loda data from</param>
        /// <returns>The data</returns>
        private int LoadIntScalarFromTable(string tableName)
        {
            IntegerCalFile intCalTable = AlignDataFactory.Instance.GetCalFile(tableName) as IntegerCalFile;
            // Returns the value at the first index; an absent table throws a
            // NullReferenceException here, which AlignDataLoaded answers by restoring defaults.
            return (int)intCalTable[intCalTable.Indices[0]];
        }

        /// <summary>
        /// Private member for loading a double array from a calfile table.
        /// </summary>
        /// <param name="tableName">The table to load</param>
        /// <returns>The loaded table</returns>
        private double[] LoadDoubleArrayFromTable(string tableName, out int count)
        {
            // Same key ordering and empty-array rule as LoadIntArrayFromTable, for BasicCalFile
            // tables.
            BasicCalFile doubleCalTable = AlignDataFactory.Instance.GetCalFile(tableName) as BasicCalFile;

            double[] returnTable = new double[0];
            if (doubleCalTable != null)
            {
                SortedDictionary<int, double> sort = new SortedDictionary<int, double>(doubleCalTable.GetTable());
                returnTable = sort.Values.ToArray<double>();
            }

            count = returnTable.Length;
            return returnTable;
        }

        /// <summary>
        /// Private member for loading data from a double caltable.
        /// </summary>
        /// <param name="tableName">The table to loda data from</param>
        /// <returns>The data</returns>
        private double LoadDoubleScalarFromTable(string tableName)
        {
            BasicCalFile doubleCalTable = AlignDataFactory.Instance.GetCalFile(tableName) as BasicCalFile;
            // First entry of a BasicCalFile; an absent table throws here just as for the integer
            // scalar.
            return (double)doubleCalTable[doubleCalTable.Indices[0]];
        }

        /// <summary>
        /// Private member to read the source header saved in the serial number part of the eeprom
        /// </summary>
        /// <returns>If found, the source header.  if not found then empty</returns>
        private string ReadSourceHeader()
        {
            // Reads the header list from the HardwareManager singleton, not the manager passed to
            // Bind.
            List<ManagedEepromHeader> eepromHeaders = HwMgr.HardwareManager.Instance.GetEepromHeaders();

            string InstalledSourceHeader = string.Empty;
            for (int i = 0; i < eepromHeaders.Count; i++)
            {
                ManagedEepromHeader header = eepromHeaders[i];
                // Compares the first four characters of the hardware ID with the first four of the
                // literal, case- and culture-sensitively; the first match wins.
                if (String.Compare(header.HardwareIdString, 0, "0056.00", 0, 4, StringComparison.CurrentCulture) == 0)
                {
                    InstalledSourceHeader = header.HeaderString;
                    break;
                }
            }

            // Stays empty when nothing matches, which turns Init into a no-op.
            return InstalledSourceHeader;
        }

        /// <summary>
        /// Private member to compare the installed source header with the one stored in the Src_SerialNumber table
        /// </summary>
        /// <param name="InstalledSourceHeader">The installed source header</param>
        private bool CalDataSourceHeaderEqual(string InstalledSourceHeader)
        {
            // Src_SerialNumber keeps the header as its index and the serial number as the value;
            // only the first index is compared, and an absent table throws.
            StringCalFile sourceHeaders = AlignDataFactory.Instance.GetCalFile("Src_SerialNumber") as StringCalFile;
            // An empty table counts as a mismatch, so a first run copies the flash data.
            if (sourceHeaders.Indices.Count() == 0)
            {
                return false;
            }
            // This String.Compare overload compares under the current culture and is
            // case-sensitive.
            if (String.Compare(sourceHeaders.Indices[0], InstalledSourceHeader) == 0)
            {
                return true;
            }
            return false;
        }

        private void WriteSourceHeaderToDataSet(string InstalledSourceHeader)
        {
            // Re-keys the table under the installed header: an empty table gets the header with
            // the fixed value shown, and otherwise the current first value is paired with the new
            // header through CopyFrom.
            StringCalFile sourceHeaders = AlignDataFactory.Instance.GetCalFile("Src_SerialNumber") as StringCalFile;
            if (sourceHeaders.Indices.Count() == 0)
            {
                // this could lead to error checking when align saw the installed source for the first time (no serial number)
                // so I just use boards with serial number
                sourceHeaders.SetValue(InstalledSourceHeader, "9999999999999999", true);
                return;
            }
            // The serial is read before the contents are replaced so it carries over to the new
            // key.
            string tableSerialNumber = (string)sourceHeaders[sourceHeaders.Indices[0]];
            Dictionary<string, string> dictionarySourceHeader = new Dictionary<string, string>();
            dictionarySourceHeader.Add(InstalledSourceHeader, tableSerialNumber);
            sourceHeaders.CopyFrom(dictionarySourceHeader);
        }

        /// <summary>
        /// Private member for loading defaults in the case of a failure to load the cal tables.
        /// </summary>
        private void LoadDefaults()
        {
            // This is for a one to one index
            m_NumFreqCalPoints = 1;

            //  From Align File:
            m_Frequency_Index = new int[1];
            // With one frequency point every column collapses to 0; lookups needing more entries,
            // such as the three detector thresholds, throw inside GetCalibrationResult and are
            // reported there.
            m_Ref_Dac = new int[1];
            m_Ref_Dac_Base = 1;
            m_AT3_Atten = new int[1];
            m_AT3_Atten_LNM = new int[1];
            m_AT3_Atten_Open_Loop = new int[1];
            m_AT12_Tops_Atten = new int[1];
            m_AT12_Tops_Atten_LNM = new int[1];
            m_AT12_Tops_Atten_Open_Loop = new int[1];
            m_Log_Offset_Dac = new int[1];
            m_Mod_Bias_Dac = new int[1];
            m_Mod_Bias_Dac_Open_Loop = new int[1];
            m_Mod_Offset_Nominal = new int[1];
            m_Mod_Offset_Nominal_Open_Loop = new int[1];
            m_Mod_Offset_Scale = new int[1];
            m_BulkR_Dac = new int[1];
            m_Detector_Offset_Dac = new int[1];
            m_Atten_Flatness = new int[1];
            m_Atten_Latch = new int[1];
            m_Atten_Base = 1;
            m_System_Flatness = new int[1];
            m_SrcInstr_System_Flatness_RFO = new int[1];
            m_SrcInstr_System_Flatness_RFIO1 = new int[1];
            m_SrcInstr_System_Flatness_RFIO2 = new int[1];
            m_Match_Adjust = new int[1];
            m_SrcInstr_Match_Adjust_RFO = new int[1];
            m_SrcInstr_Match_Adjust_RFIO1 = new int[1];
            m_SrcInstr_Match_Adjust_RFIO2 = new int[1];
            m_Temp_Comp_Dac = new int[1];
            m_Low_Noise_Delta = new int[1];
            m_IQ_Boost = new double[1];
            m_DetBw_Freq = new int[1];
            m_IQ_Frequency_Index = new int[1];
            m_IQ_VBLO = new int[1];
            m_IQ_Prelevel_Ref = new int[1];
            m_IQ_Quad = new int[1];
            m_IQ_Gain_Imb = new double[1];
            m_IQ_I_Offset = new int[1];
            m_IQ_Q_Offset = new int[1];
            m_IQ_RF_RMS_Target = new double[1];
            // These two are assigned only here, so table loads and edits never change them.
            m_IQGainDACMaxRange = 0.8695;
            m_IQGainCrossover = 0.3211;
            m_IQGainFeldsparMaxRange = 1.0;
            m_IQSpitfireFullScale = 1.0;
            // Two entries, unlike the one-element arrays above.
            Abus_Correction = new double[] {1.0, 0};
        }

        /// <summary>
        ///  compute the targetIndex
        /// </summary>
        /// <param name="targetFreqkHz">target frequency</param>
        /// <returns></returns>
        float FreqIndexFromTargetFrequency(int targetFreqkHz)
        {
            // Main-table counterpart of the IQ index lookup, using m_Frequency_Index as the axis.
            return CRFSCalIndexing.FreqIndexFromTargetFrequency(targetFreqkHz, m_Frequency_Index);
        }

        /// <summary>
        ///  Output Attenuation translated from Latch Setting.
        /// </summary>
        /// <param name="latchSetting">latch settings</param>
        /// <returns></returns>
        int OutputAttenuationFromLatchSetting(int latchSetting)
        {
            // Bits are active-low: bit 0 clear means bypass (-1). Among bits 1-10, each clear bit
            // adds its weight of 2, 4, 8, 16 and 30, twice over, so 2047 gives 0 dB and 1 gives
            // 120 dB; 1981 has bits 1 and 6 clear and gives 4 dB.
            if ((latchSetting & 0x01) == 0) // if LSB is not set the atten is bypassed
            {
                return -1;
            }
            int atten = 0;
            // Latch setting N bits also includes fixed atten
            // Therefore: 
            // If bits 1-5 are 0, add 30dBm which gives 30dBm as starting point
            // If bits 1-4 are 0, add 16dBm
            // If bit 1 = 0, add 2dBm
            if ((latchSetting & 0x0002) == 0)
            {
                atten += 2;
            }

            if ((latchSetting & 0x0004) == 0)
            {
                atten += 4;
            }

            if ((latchSetting & 0x0008) == 0)
            {
                atten += 8;
            }

            if ((latchSetting & 0x0010) == 0)
            {
                atten += 16;
            }

            if ((latchSetting & 0x0020) == 0)
            {
                atten += 30; // 15*2
            }

            if ((latchSetting & 0x0040) == 0)
            {
                atten += 2;
            }

            if ((latchSetting & 0x0080) == 0)
            {
                atten += 4;
            }

            if ((latchSetting & 0x0100) == 0)
            {
                atten += 8;
            }

            if ((latchSetting & 0x0200) == 0)
            {
                atten += 16;
            }

            if ((latchSetting & 0x0400) == 0)
            {
                atten += 30;
            }

            // Results are even values from 0 to 120; LatchSettingFromOutputAttenuation produces
            // words this decodes back, so 20 dB maps to 1841, which decodes to 20.
            return atten;
        }

        /// <summary>
        ///  Translate to latch setting.
        /// </summary>
        /// <param name="atten_dB">attenuation</param>
        /// <returns></returns>
        int LatchSettingFromOutputAttenuation(int atten_dB)
        {
            // Words for 0, 2, 4, ... 120 dB, indexed by dB / 2; there are 61 entries, so valid
            // input runs from 0 to 121.
            int[] atten_dB_vals = new int[]
			{
			   2047, 2045, 1981, 2041, 1977, 1913, 1849, 2033, 1969, 1905,
			   1841, 1777, 1713, 1649, 1585, 1521, 1457, 1393, 1329, 1265,
			   1201, 1137, 1009, 945, 881, 817, 753, 689, 625, 561,
			   993, 929, 865, 801, 737, 673, 609, 545, 481, 417,
			   353, 289, 225, 161, 97, 961, 897, 833, 769, 705,
			   641, 577, 513, 449, 385, 321, 257, 193, 129, 65,
			   1
			};

            // 2046 has bit 0 clear, the bypass word returned for any negative input.
            int atten = 2046;

            if (atten_dB >= 0) // bypassed if we are negative
            {
                // Integer division drops odd dB, so 21 gives index 10, the 20 dB word 1841.
                int atten_index = atten_dB / 2;

                if (atten_index >= 0 && atten_index < atten_dB_vals.Length)
                {
                    atten = atten_dB_vals[atten_index];
                }
                else
                {
                    // Inputs above 121 throw; inside GetCalibrationResult that is caught and
                    // reported.
                    throw new Exception("CRFSCalibrator::latchSettingFromOutputAttenuation                                        - Error calculating attenuator latch");
                }
            }

            return atten;
        }

        /// <summary>
        ///  Limit the amplitude if neccessary.
        /// </summary>
        /// <param name="requestedState">requested state</param>
        /// <param name="externalCompLossmdB">external compensation loss in mdB</param>
        /// <param name="compensatedAmplitude">compensated amplitude</param>
        void GetLimitedAmplitude(CWSourceSegmentInfo requestedState,
                                    int externalCompLossmdB,
                                    out double compensatedAmplitude)
        {
            // The loss is in mdB, hence the division by 1000; no lower limit is applied.
            compensatedAmplitude = requestedState.RequestedSourceStep.Amplitude + (externalCompLossmdB / 1000.0);

            // External source, RFIO1/2, and Both Modes have a max amplitude of 9dBm
            // because external 8 SP4T adds AT1 to the CAL LUTs
            // everything else can do 24dBm
            double maxPower = 9;
            // Only RFO and ANALOG_IQ_OUT get the 24 dBm ceiling; every other path, NONE included,
            // stays at 9.
            if (requestedState.RFPath == CRFSourceRFIO.RFO || requestedState.RFPath == CRFSourceRFIO.ANALOG_IQ_OUT)
            {
                maxPower = 24;
            }

            if (compensatedAmplitude > maxPower)
            {
                compensatedAmplitude = maxPower;
                PhysicsTrace.Trace(TraceEventType.Error, string.Format("Target Amplitude clipped at {0} dBm", maxPower));
            }
        }

        /// <summary>
        ///  Add the calresult to the cal cache.
        /// </summary>
        /// <param name="calResult"></param>
        /// <param name="requestedState"></param>
        void AddToCache(CRFSCalibrationResult calResult, CWSourceSegmentInfo requestedState)
        {
            // The key is rebuilt from requestedState, matching the lookup key in
            // GetCalibrationResult as long as the state is unchanged in between.
            CRFSCalibrationResultKey calKey = new CRFSCalibrationResultKey(requestedState);

            // If it already exists in the cache, remove it because we need
            // to update the LastAccess.
            if (m_CalCache.Contains(calKey))
            {
                // Removing first also keeps Hashtable.Add from throwing on a duplicate key.
                m_CalCache.Remove(calKey);
            }

            calResult.LastAccess = DateTime.Now;
            m_CalCache.Add(calKey, calResult);

            // Clean our cache if it leaves the max cache size
            if (m_CalCache.Count > MaxCacheSize)
            {
                // Eviction copies every entry into a SortedList ordered by
                // CRFSCalibrationResultKeySorter, which is handed the cache itself, then deletes
                // the first 200 keys: 10001 entries become 9801. SortedList.Add throws if the
                // sorter ranks two keys equal.
                IDictionaryEnumerator iterator = m_CalCache.GetEnumerator();
                SortedList sortedList = new SortedList(new CRFSCalibrationResultKeySorter(m_CalCache));

                while (iterator.MoveNext())
                {
                    sortedList.Add(iterator.Key, iterator.Value);
                }

                for (int cacheIndex = 0; cacheIndex < CacheFlushSize; cacheIndex++)
                {
                    // Keys are taken by position from sortedList, which is not modified, so
                    // positions stay stable during the loop.
                    m_CalCache.Remove(sortedList.GetKey(cacheIndex));
                }
            }
        }

        /// <summary>
        ///  private function to compute iq results.
        /// </summary>
        /// <param name="result"></param>
        /// <param name="requestedState"></param>
        /// <param name="iqTargetIndex"></param>
        void computeIQresults(CRFSCalibrationResult result, CWSourceSegmentInfo requestedState, float iqTargetIndex)
        {
            PhysicsTrace.Trace(TraceEventType.Information, string.Format("CRFSCalibrator::computeIQresults"));

            // Uses the request's imbalance when bypassed, otherwise the interpolated table value;
            // 0.02 gives I 1.02 and Q 0.98, which later scale the gain DAC magnitude.
            float iqGainImb = (float)(requestedState.BypassStoredIQImbalance ? requestedState.IQImbalance : CRFSCalIndexing.OneDimensionInterpolate(iqTargetIndex, m_IQ_Gain_Imb));
            result.iqIGainImb = 1 + (iqGainImb);
            result.iqQGainImb = 1 - (iqGainImb);
            PhysicsTrace.Trace(TraceEventType.Information, string.Format("CRFSCalibrator iqIGainImb = {0}", result.iqIGainImb));
            PhysicsTrace.Trace(TraceEventType.Information, string.Format("CRFSCalibrator iqQGainImb = {0}", result.iqQGainImb));

            // The remaining DAC and offset values are plain 1-D interpolations at the same index
            // and do not depend on amplitude.
            result.VBLODac = CRFSCalIndexing.OneDimensionInterpolate(iqTargetIndex, m_IQ_VBLO);
            PhysicsTrace.Trace(TraceEventType.Information, string.Format("CRFSCalibrator VBLODac = {0}", result.VBLODac));

            result.QuadDac = CRFSCalIndexing.OneDimensionInterpolate(iqTargetIndex, m_IQ_Quad);
            PhysicsTrace.Trace(TraceEventType.Information, string.Format("CRFSCalibrator QuadDac = {0}", result.QuadDac));

            result.PrelevelRefDac = CRFSCalIndexing.OneDimensionInterpolate(iqTargetIndex, m_IQ_Prelevel_Ref);
            PhysicsTrace.Trace(TraceEventType.Information, string.Format("CRFSCalibrator PrelevelRefDac = {0}", result.PrelevelRefDac));

            result.iqIOffset = CRFSCalIndexing.OneDimensionInterpolate(iqTargetIndex, m_IQ_I_Offset);
            PhysicsTrace.Trace(TraceEventType.Information, string.Format("CRFSCalibrator iqIOffset = {0}", result.iqIOffset));

            result.iqQOffset = CRFSCalIndexing.OneDimensionInterpolate(iqTargetIndex, m_IQ_Q_Offset);
            PhysicsTrace.Trace(TraceEventType.Information, string.Format("CRFSCalibrator iqQOffset = {0}", result.iqQOffset));
        }

        /// <summary>
        ///  private function to compute the gain and rms target.
        /// </summary>
        /// <param name="result"></param>
        /// <param name="requestedState"></param>
        /// <param name="compAmplitude"></param>
        /// <param name="iqTargetIndex"></param>
        /// <param name="rfioLoss"></param>
        void computeGainAndRmsTarget(CRFSCalibrationResult result, CWSourceSegmentInfo requestedState, double compAmplitude, float iqTargetIndex, double rfioLoss)
        {
            PhysicsTrace.Trace(TraceEventType.Information, string.Format("CRFSCalibrator::computeGainAndRmsTarget()"));

            // Reads IQDacRms, iqRuntimeScaling and the imbalance factors from the result, so it
            // must run after those are set and after computeIQresults.
            double spitfireFullScaleRms = m_IQSpitfireFullScale;
            double runTimeScaling = result.iqRuntimeScaling;
            double iqDacrms = result.IQDacRms;

            float iqCrossover = (float)m_IQGainCrossover;
            float feldparMaxRange = (float)m_IQGainFeldsparMaxRange;
            float MaxGainDacAttenFactor = (float)m_IQGainDACMaxRange;
            float iqIGainImb = result.iqIGainImb;
            float iqQGainImb = result.iqQGainImb;

            // these linear units are to get the correct units and fit into float32
            float iqRmsFullScale = (float)(iqDacrms * runTimeScaling * 0.70795 * spitfireFullScaleRms);
            // Example: RMS 1, scaling 1 and full scale 1 give iqRmsFullScale 0.70795.
            PhysicsTrace.Trace(TraceEventType.Information, string.Format("IQ RMS FULL SCALE: {0}", iqRmsFullScale));

            // the way that rms target is attained is now changing.
            // it is now dependend on the requested amplitude
            // typically iq uses the same rate generator configuration regardless of the power that is output
            // We want to boost the dynamic range of the system above -9dBm

            // as you can see, the theoretial format is tied into the old way of doing things which is the same
            // when rms target is set via ui. we could save the theoretical model, but we've been using the cal 
            // table to provide the old way of doing things.

            // rfio loss in mdb was available via the target referenced method above when user entered
            // in this case they are just using the rmstarget cal table, which references the bb power
            // so add back in the loss
            float iqRmsTarget;
            // A bypass takes the request's target as given, with no boost and no cap.
            if (requestedState.BypassStoredIQRmsTarget)
            {
                result.iqRmsTarget = (float)(requestedState.IQRmsTarget);
            }
            else
            {
                result.iqRmsTarget = (float)(CRFSCalIndexing.OneDimensionInterpolate(iqTargetIndex, m_IQ_RF_RMS_Target));

                // rfioLoss arrives in mdB, hence the division by 1000.
                double tmpAmplitude = compAmplitude + (rfioLoss / 1000.0);

                // IQ boost variable controls the output level at which additional gain is applied to trade off DA Rng against SNR
                double iqboost = m_IQ_Boost[(int)iqTargetIndex];

                // Above the threshold the target rises by the excess in dB: target 0.2 with
                // amplitude -3 and threshold -9 gains 6 dB, about x1.995, giving roughly 0.399.
                if (tmpAmplitude > iqboost)
                {
                    iqRmsTarget = result.iqRmsTarget;
                    float iqRmsTargetdB = (float)(20.0 * Math.Log10((double)iqRmsTarget));

                    float fSpitFireCalLimit = (float)(tmpAmplitude - iqboost) + iqRmsTargetdB;

                    iqRmsTarget = (float)(Math.Pow(10.0, fSpitFireCalLimit / 20.0f));

                    // The boosted target is capped at iqRmsFullScale over the Feldspar max range;
                    // with 0.70795 / 1 the 0.399 above is kept.
                    var fmyCalValRmsPower = iqRmsFullScale / feldparMaxRange;

                    // limit iqRmsTarget to IQ Rms Full Scale over the feldspar max range and trace it
                    result.iqRmsTarget = (fmyCalValRmsPower < iqRmsTarget) ? fmyCalValRmsPower : iqRmsTarget;

                    PhysicsTrace.Trace(TraceEventType.Information, string.Format("SpitfireCalLimit: {0}", fmyCalValRmsPower));
                }
            }
            // Every branch leaves the final target in result.iqRmsTarget; this local copy feeds
            // the gain split.
            iqRmsTarget = result.iqRmsTarget;

            PhysicsTrace.Trace(TraceEventType.Information, string.Format("IQ GAIN FELDSPAR MAX RANGE: {0}", feldparMaxRange));
            PhysicsTrace.Trace(TraceEventType.Information, string.Format("IQ RMS ARB FILE: {0},  RUNTIME SCALING UI: {1}", iqDacrms, runTimeScaling));
            PhysicsTrace.Trace(TraceEventType.Information, string.Format("IQ RMS TARGET: {0}", result.iqRmsTarget));

            // compute gain ratio
            float gainRatio = iqRmsTarget / iqRmsFullScale;
            // gainRatio is the target over full scale; the split below gives a gain DAC magnitude
            // between m_IQGainCrossover and m_IQGainDACMaxRange and a Feldspar gain carrying the
            // rest.
            PhysicsTrace.Trace(TraceEventType.Information, string.Format("RMS GAIN RATIO: {0}", gainRatio));


            float iqMagDAC, gainMagFeldspar, gainMagDAC, gainMagQDAC, iqIGainNoComp, iqQGainNoComp;

            //  don't exceed maximum feldspar gain
            var fRatioFeldsparRange = gainRatio / feldparMaxRange;
            // With default clamps and a Feldspar max of 1: a ratio of 0.2 is under the 0.3211
            // crossover, so the DAC magnitude is 0.3211 and the Feldspar gain 0.2 / 0.3211 ≈
            // 0.6229; a ratio of 0.5 keeps 0.5 for the DAC and caps the Feldspar gain at 1.
            if (fRatioFeldsparRange > MaxGainDacAttenFactor)
                iqMagDAC = MaxGainDacAttenFactor;
            else if (fRatioFeldsparRange >= iqCrossover)
                iqMagDAC = fRatioFeldsparRange;
            else
                iqMagDAC = iqCrossover;

            PhysicsTrace.Trace(TraceEventType.Information, string.Format("IQ GAIN MAG DAC REF: {0}", iqMagDAC));

            // Imbalance is applied to the DAC magnitude only, not to the Feldspar gain.
            gainMagDAC = iqMagDAC * iqIGainImb;
            gainMagQDAC = iqMagDAC * iqQGainImb;
            PhysicsTrace.Trace(TraceEventType.Information, string.Format("IQ I GAIN DAC REF(without, with imb): {0}, {1}", iqMagDAC, gainMagDAC));

            // compute feldspar gain
            var gainRatioCrossoverRange = gainRatio / iqCrossover;
            gainMagFeldspar = (gainRatioCrossoverRange < feldparMaxRange) ? gainRatioCrossoverRange : feldparMaxRange;

            PhysicsTrace.Trace(TraceEventType.Information, string.Format("IQ GAIN MAG FELDSPAR: {0}", gainMagFeldspar));

            // compute dac gain codes
            // some, because of fixed atten, could go outside this range and we will return an error if so
            bool bError = false;
            int IgainBits = 0;
            float DacFullScale = 1407;
            // Example: a magnitude of 0.3211 gives 0.3211 * 1407 - 384 ≈ 67.79, to be stored as a
            // 10-bit code.
            iqIGainNoComp = gainMagDAC * DacFullScale - 384;
            iqQGainNoComp = gainMagQDAC * DacFullScale - 384;

            // clamp value to get 10 bit twos complement negative values always wrap
            // allow a small negative for proper funtionality, would be good to include in theoretical model
            // since formatting is different
            if (IgainBits == 0)
            {
                // Out-of-range codes are pinned to 0 or 1023 and flagged, so the written gain then
                // differs from the one asked for.
                if (iqIGainNoComp < 0)
                {
                    iqIGainNoComp = 0;
                    bError = true;
                }
                else if (iqIGainNoComp > 1023)
                {
                    iqIGainNoComp = 1023;
                    bError = true;
                }
                if (iqQGainNoComp < 0)
                {
                    iqQGainNoComp = 0;
                    bError = true;
                }
                if (iqQGainNoComp > 1023)
                {
                    iqQGainNoComp = 1023;
                    bError = true;
                }
            }

            // The cast truncates, so 67.79 becomes 67; the Feldspar gain below makes up the lost
            // fraction.
            result.iqIGain = (int)iqIGainNoComp;
            result.iqQGain = (int)iqQGainNoComp;
            PhysicsTrace.Trace(TraceEventType.Information, string.Format("IQ I GAIN DAC: {0}", result.iqIGain));
            PhysicsTrace.Trace(TraceEventType.Information, string.Format("IQ Q GAIN DAC: {0}", result.iqQGain));

            // solve for feldspar gain assuming dac set at I gain bits
            double compensatedAmplitude = gainMagFeldspar * (1 + 0.000710732 * (iqIGainNoComp - result.iqIGain));
            double compensatedQAmplitude = gainMagFeldspar * (1 + 0.000710732 * (iqQGainNoComp - result.iqQGain));

            // clamp value to get legal values 0->1
            // don't sacrifice, but warn, and will be handled as error (if we are not using fixed atten, then could just be rounding. check for 1usv)
            if (IgainBits == 0)
            {
                // Values outside 0 to 1 by at most 1e-6 are pulled in silently; larger excursions
                // also set the error flag. Either way the value is clamped to 1e-6 or 1 - 1e-6.
                if (0 > compensatedAmplitude ||
                    1.0 < compensatedAmplitude ||
                    0 > compensatedQAmplitude ||
                    1.0 < compensatedQAmplitude)
                {
                    double allowedFeldsparRounding = 1e-06;
                    if (0 > compensatedAmplitude + allowedFeldsparRounding ||
                        1.0 < compensatedAmplitude - allowedFeldsparRounding ||
                        0 > compensatedQAmplitude + allowedFeldsparRounding ||
                        1.0 < compensatedQAmplitude - allowedFeldsparRounding)
                    {
                        bError = true;
                    }
                    if (0 > compensatedAmplitude)
                    {
                        compensatedAmplitude = allowedFeldsparRounding;
                    }
                    if (1.0 < compensatedAmplitude)
                    {
                        compensatedAmplitude = 1.0 - allowedFeldsparRounding;
                    }
                    if (0 > compensatedQAmplitude)
                    {
                        compensatedQAmplitude = allowedFeldsparRounding;
                    }
                    if (1.0 < compensatedQAmplitude)
                    {
                        compensatedQAmplitude = 1.0 - allowedFeldsparRounding;
                    }
                }

                // this would be horrible
                if (bError)
                {
                    // The error is reported, and the clamped gains are still stored below.
                    insertError(ReportEnumType.ERROR_DETECTED, "IQ Calibration Calculation error.");
                }
            }

            result.feldsparIGain = compensatedAmplitude;
            result.feldsparQGain = compensatedQAmplitude;
            PhysicsTrace.Trace(TraceEventType.Information, string.Format("IQ I GAIN FELDSPAR: {0}", result.feldsparIGain));
        }

        /// <summary>
        ///  private function to return the tx result and lossdb.
        /// </summary>
        /// <param name="result"></param>
        /// <param name="requestedState"></param>
        int GetExternalSwitchboxTxResultAndLossmdB(CRFSCalibrationResult result, CWSourceSegmentInfo requestedState)
        {
            // Defaults go in first, so the switch fields are filled even when no switchbox is
            // used.
            result.SetExternalSwitchDefault(requestedState);

            int rfio8BiasmdB = 0;
            if (requestedState.UseExternalSwitchBox)
            {
                // A null compensator is logged as critical and treated as zero loss rather than
                // thrown.
                if (m_rfio8Compensator == null)
                {
                    PhysicsTrace.Trace(TraceEventType.Critical, string.Format("m_rfio8Compensator is NULL!!!!!"));
                }
                else
                {
                    int bias = 0;
                    // bias is only traced here.
                    rfio8BiasmdB = m_rfio8Compensator.GetTxResultAndLossmdB(result, requestedState, ref bias);
                    PhysicsTrace.Trace(TraceEventType.Information, string.Format("CRFSCalibrator rfio8BiasmdB = {0}, foundBiasPort = {1}", rfio8BiasmdB, bias));
                }
            }
            return rfio8BiasmdB;
        }

        /// <summary>
        /// Event handler called when the rfio8compensator database is modified..
        /// </summary>
        /// <param name="sender">The calfile that changed</param>
        /// <param name="e">Unused</param>
        public void Rfio8DatbaseChangeCallback(Object sender, CalFileChangedEventArgs e)
        {
            // Has the CalFileChangedEventArgs handler shape; any change drops every cached result,
            // since switchbox loss feeds each compensated amplitude.
            ClearCache();
        }

        #region CRFS source align data.

        /// <summary>
        /// Each handler writes one edited row into its array in place and clears the cache; an
        /// index outside the current array is ignored without clearing, so rows added to a table
        /// appear only after the next full load.
        /// </summary>
        private void Src_Frequency_IndexRowChanged(object sender, IntegerCalFileChangedEventArgs e)
        {
            int index = e.Index;
            int value = e.Value;

            // Moves the frequency axis but not m_NumFreqCalPoints, which is fixed at load time.
            if ((index >= 0) && (index <= m_Frequency_Index.Length - 1))
            {
                m_Frequency_Index[index] = value;
                ClearCache();
            }
        }

        private void Src_Ref_DacRowChanged(object sender, IntegerCalFileChangedEventArgs e)
        {
            int index = e.Index;
            int value = e.Value;

            if ((index >= 0) && (index <= m_Ref_Dac.Length - 1))
            {
                m_Ref_Dac[index] = value;
                ClearCache();
            }
        }

        private void Src_Ref_Dac_BaseRowChanged(object sender, IntegerCalFileChangedEventArgs e)
        {
            int value = e.Value;

            // Replaces the base whatever the edited row; lowering it by 1 raises every ALC lookup
            // index by 1.
            m_Ref_Dac_Base = value;
            ClearCache();
        }

        private void Src_AT3_AttenRowChanged(object sender, IntegerCalFileChangedEventArgs e)
        {
            int index = e.Index;
            int value = e.Value;

            // AT3 tables are read without interpolation, so an edit changes the code exactly at
            // that row and column.
            if ((index >= 0) && (index <= m_AT3_Atten.Length - 1))
            {
                m_AT3_Atten[index] = value;
                ClearCache();
            }
        }

        private void Src_AT3_Atten_LNMRowChanged(object sender, IntegerCalFileChangedEventArgs e)
        {
            int index = e.Index;
            int value = e.Value;

            if ((index >= 0) && (index <= m_AT3_Atten_LNM.Length - 1))
            {
                m_AT3_Atten_LNM[index] = value;
                ClearCache();
            }
        }

        private void Src_AT3_Atten_Open_LoopRowChanged(object sender, IntegerCalFileChangedEventArgs e)
        {
            int index = e.Index;
            int value = e.Value;

            if ((index >= 0) && (index <= m_AT3_Atten_Open_Loop.Length - 1))
            {
                m_AT3_Atten_Open_Loop[index] = value;
                ClearCache();
            }
        }

        private void Src_AT12_Tops_AttenRowChanged(object sender, IntegerCalFileChangedEventArgs e)
        {
            int index = e.Index;
            int value = e.Value;

            if ((index >= 0) && (index <= m_AT12_Tops_Atten.Length - 1))
            {
                m_AT12_Tops_Atten[index] = value;
                ClearCache();
            }
        }

        private void Src_AT12_Tops_Atten_LNMRowChanged(object sender, IntegerCalFileChangedEventArgs e)
        {
            int index = e.Index;
            int value = e.Value;

            if ((index >= 0) && (index <= m_AT12_Tops_Atten_LNM.Length - 1))
            {
                m_AT12_Tops_Atten_LNM[index] = value;
                ClearCache();
            }
        }

        private void Src_AT12_Tops_Atten_Open_LoopRowChanged(object sender, IntegerCalFileChangedEventArgs e)
        {
            int index = e.Index;
            int value = e.Value;

            if ((index >= 0) && (index <= m_AT12_Tops_Atten_Open_Loop.Length - 1))
            {
                m_AT12_Tops_Atten_Open_Loop[index] = value;
                ClearCache();
            }
        }

        private void Src_Log_Offset_DacRowChanged(object sender, IntegerCalFileChangedEventArgs e)
        {
            int index = e.Index;
            int value = e.Value;

            if ((index >= 0) && (index <= m_Log_Offset_Dac.Length - 1))
            {
                m_Log_Offset_Dac[index] = value;
                ClearCache();
            }
        }

        private void Src_Mod_Bias_DacRowChanged(object sender, IntegerCalFileChangedEventArgs e)
        {
            int index = e.Index;
            int value = e.Value;

            if ((index >= 0) && (index <= m_Mod_Bias_Dac.Length - 1))
            {
                m_Mod_Bias_Dac[index] = value;
                ClearCache();
            }
        }

        private void Src_Mod_Bias_Dac_Open_LoopRowChanged(object sender, IntegerCalFileChangedEventArgs e)
        {
            int index = e.Index;
            int value = e.Value;

            if ((index >= 0) && (index <= m_Mod_Bias_Dac_Open_Loop.Length - 1))
            {
                m_Mod_Bias_Dac_Open_Loop[index] = value;
                ClearCache();
            }
        }

        private void Src_Mod_Offset_NominalRowChanged(object sender, IntegerCalFileChangedEventArgs e)
        {
            int index = e.Index;
            int value = e.Value;

            if ((index >= 0) && (index <= m_Mod_Offset_Nominal.Length - 1))
            {
                m_Mod_Offset_Nominal[index] = value;
                ClearCache();
            }
        }

        private void Src_Mod_Offset_Nominal_Open_LoopRowChanged(object sender, IntegerCalFileChangedEventArgs e)
        {
            int index = e.Index;
            int value = e.Value;

            if ((index >= 0) && (index <= m_Mod_Offset_Nominal_Open_Loop.Length - 1))
            {
                m_Mod_Offset_Nominal_Open_Loop[index] = value;
                ClearCache();
            }
        }

        private void Src_Mod_Offset_ScaleRowChanged(object sender, IntegerCalFileChangedEventArgs e)
        {
            int index = e.Index;
            int value = e.Value;

            if ((index >= 0) && (index <= m_Mod_Offset_Scale.Length - 1))
            {
                m_Mod_Offset_Scale[index] = value;
                ClearCache();
            }
        }

        private void Src_BulkR_DacRowChanged(object sender, IntegerCalFileChangedEventArgs e)
        {
            int index = e.Index;
            int value = e.Value;

            if ((index >= 0) && (index <= m_BulkR_Dac.Length - 1))
            {
                m_BulkR_Dac[index] = value;
                ClearCache();
            }
        }

        private void Src_Detector_Offset_DacRowChanged(object sender, IntegerCalFileChangedEventArgs e)
        {
            int index = e.Index;
            int value = e.Value;

            if ((index >= 0) && (index <= m_Detector_Offset_Dac.Length - 1))
            {
                m_Detector_Offset_Dac[index] = value;
                ClearCache();
            }
        }

        private void Src_Atten_FlatnessRowChanged(object sender, IntegerCalFileChangedEventArgs e)
        {
            int index = e.Index;
            int value = e.Value;

            if ((index >= 0) && (index <= m_Atten_Flatness.Length - 1))
            {
                m_Atten_Flatness[index] = value;
                ClearCache();
            }
        }

        private void Src_Atten_LatchRowChanged(object sender, IntegerCalFileChangedEventArgs e)
        {
            int index = e.Index;
            int value = e.Value;

            if ((index >= 0) && (index <= m_Atten_Latch.Length - 1))
            {
                // Latch words are decoded for table-chosen attenuation, so an edited word changes
                // both the attenuator and the flatness row.
                m_Atten_Latch[index] = value;
                ClearCache();
            }
        }

        private void Src_Atten_BaseRowChanged(object sender, IntegerCalFileChangedEventArgs e)
        {
            int value = e.Value;

            // Replaces the base whatever the edited row; the latch row for a given power moves by
            // the change, and GetMinPower reports the new value.
            m_Atten_Base = value;
            ClearCache();
        }

        private void SrcInstr_System_Flatness_RFORowChanged(object sender, IntegerCalFileChangedEventArgs e)
        {
            int index = e.Index;
            int value = e.Value;

            if ((index >= 0) && (index <= m_SrcInstr_System_Flatness_RFO.Length - 1))
            {
                // If this array is the one m_System_Flatness currently points at, the next
                // calculation sees the edit without reselection.
                m_SrcInstr_System_Flatness_RFO[index] = value;
                ClearCache();
            }
        }

        private void SrcInstr_System_Flatness_RFIO1RowChanged(object sender, IntegerCalFileChangedEventArgs e)
        {
            int index = e.Index;
            int value = e.Value;

            if ((index >= 0) && (index <= m_SrcInstr_System_Flatness_RFIO1.Length - 1))
            {
                m_SrcInstr_System_Flatness_RFIO1[index] = value;
                ClearCache();
            }
        }

        private void SrcInstr_System_Flatness_RFIO2RowChanged(object sender, IntegerCalFileChangedEventArgs e)
        {
            int index = e.Index;
            int value = e.Value;

            if ((index >= 0) && (index <= m_SrcInstr_System_Flatness_RFIO2.Length - 1))
            {
                m_SrcInstr_System_Flatness_RFIO2[index] = value;
                ClearCache();
            }
        }

        private void SrcInstr_Match_Adjust_RFORowChanged(object sender, IntegerCalFileChangedEventArgs e)
        {
            int index = e.Index;
            int value = e.Value;

            if ((index >= 0) && (index <= m_SrcInstr_Match_Adjust_RFO.Length - 1))
            {
                // Same aliasing as the flatness tables: the edit reaches m_Match_Adjust when RFO
                // is the selected path.
                m_SrcInstr_Match_Adjust_RFO[index] = value;
                ClearCache();
            }
        }

        private void SrcInstr_Match_Adjust_RFIO1RowChanged(object sender, IntegerCalFileChangedEventArgs e)
        {
            int index = e.Index;
            int value = e.Value;

            if ((index >= 0) && (index <= m_SrcInstr_Match_Adjust_RFIO1.Length - 1))
            {
                m_SrcInstr_Match_Adjust_RFIO1[index] = value;
                ClearCache();
            }
        }

        private void SrcInstr_Match_Adjust_RFIO2RowChanged(object sender, IntegerCalFileChangedEventArgs e)
        {
            int index = e.Index;
            int value = e.Value;

            if ((index >= 0) && (index <= m_SrcInstr_Match_Adjust_RFIO2.Length - 1))
            {
                m_SrcInstr_Match_Adjust_RFIO2[index] = value;
                ClearCache();
            }
        }

        private void Src_Temp_Comp_DacRowChanged(object sender, IntegerCalFileChangedEventArgs e)
        {
            int index = e.Index;
            int value = e.Value;

            if ((index >= 0) && (index <= m_Temp_Comp_Dac.Length - 1))
            {
                m_Temp_Comp_Dac[index] = value;
                ClearCache();
            }
        }

        private void Src_Low_Noise_DeltaRowChanged(object sender, IntegerCalFileChangedEventArgs e)
        {
            int index = e.Index;
            int value = e.Value;

            if ((index >= 0) && (index <= m_Low_Noise_Delta.Length - 1))
            {
                // Low-noise deltas affect only table-chosen attenuation in low-noise mode.
                m_Low_Noise_Delta[index] = value;
                ClearCache();
            }
        }

        private void Src_IQ_BoostRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double value = e.Value;

            if ((index >= 0) && (index <= m_IQ_Boost.Length - 1))
            {
                // Boost thresholds are doubles edited through CalFileChangedEventArgs, like the
                // other BasicCalFile handlers.
                m_IQ_Boost[index] = value;
                ClearCache();
            }
        }

        private void Src_DetBw_FreqRowChanged(object sender, IntegerCalFileChangedEventArgs e)
        {
            int index = e.Index;
            int value = e.Value;

            if ((index >= 0) && (index <= m_DetBw_Freq.Length - 1))
            {
                // Only entries [1] and [2] affect the band choice.
                m_DetBw_Freq[index] = value;
                ClearCache();
            }
        }

        private void Src_IQ_Frequency_IndexRowChanged(object sender, IntegerCalFileChangedEventArgs e)
        {
            int index = e.Index;
            int value = e.Value;

            if ((index >= 0) && (index <= m_IQ_Frequency_Index.Length - 1))
            {
                // Shifts the IQ frequency axis only; m_Frequency_Index is untouched.
                m_IQ_Frequency_Index[index] = value;
                ClearCache();
            }
        }

        private void Src_IQ_VBLORowChanged(object sender, IntegerCalFileChangedEventArgs e)
        {
            int index = e.Index;
            int value = e.Value;

            if ((index >= 0) && (index <= m_IQ_VBLO.Length - 1))
            {
                m_IQ_VBLO[index] = value;
                ClearCache();
            }
        }

        private void Src_IQ_QuadRowChanged(object sender, IntegerCalFileChangedEventArgs e)
        {
            int index = e.Index;
            int value = e.Value;

            if ((index >= 0) && (index <= m_IQ_Quad.Length - 1))
            {
                m_IQ_Quad[index] = value;
                ClearCache();
            }
        }

        private void Src_IQ_Prelevel_RefRowChanged(object sender, IntegerCalFileChangedEventArgs e)
        {
            int index = e.Index;
            int value = e.Value;

            if ((index >= 0) && (index <= m_IQ_Prelevel_Ref.Length - 1))
            {
                m_IQ_Prelevel_Ref[index] = value;
                ClearCache();
            }
        }

        private void Src_IQ_Gain_ImbRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double value = e.Value;

            if ((index >= 0) && (index <= m_IQ_Gain_Imb.Length - 1))
            {
                m_IQ_Gain_Imb[index] = value;
                ClearCache();
            }
        }

        private void Src_IQ_I_OffsetRowChanged(object sender, IntegerCalFileChangedEventArgs e)
        {
            int index = e.Index;
            int value = e.Value;

            if ((index >= 0) && (index <= m_IQ_I_Offset.Length - 1))
            {
                m_IQ_I_Offset[index] = value;
                ClearCache();
            }
        }

        private void Src_IQ_Q_OffsetRowChanged(object sender, IntegerCalFileChangedEventArgs e)
        {
            int index = e.Index;
            int value = e.Value;

            if ((index >= 0) && (index <= m_IQ_Q_Offset.Length - 1))
            {
                m_IQ_Q_Offset[index] = value;
                ClearCache();
            }
        }

        private void Src_IQ_RF_RMS_TargetRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = (int)e.Index;
            double value = e.Value;

            // Edits matter only to requests that do not bypass the stored RMS target, but the
            // whole cache is cleared either way.
            if ((index >= 0) && (index <= m_IQ_RF_RMS_Target.Length - 1))
            {
                m_IQ_RF_RMS_Target[index] = value;
                ClearCache();
            }
        }

        private void Src_IQ_Gain_Feldspar_Max_RangeRowChanged(object sender, CalFileChangedEventArgs e)
        {
            double value = e.Value;

            // Replaces the value whatever the edited row; the new range applies both to the
            // boosted-target cap and to the gain split.
            m_IQGainFeldsparMaxRange = value;
            ClearCache();
        }

        private void Src_IQ_Spitfire_Full_ScaleRowChanged(object sender, CalFileChangedEventArgs e)
        {

            double value = e.Value;

            // Replaces the value whatever the edited row; it changes iqRmsFullScale for every
            // result, which scales both the boost cap and the gain ratio.
            m_IQSpitfireFullScale = value;
            ClearCache();
        }

        private void Src_Abus_CorrectionRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            double value = e.Value;

            // The write changes the same array the public field exposes, so anyone holding that
            // reference sees it; the cache is cleared as well.
            if ((index >= 0) && (index <= Abus_Correction.Length - 1))
            {
                Abus_Correction[index] = value;
                ClearCache();
            }
        }
        #endregion  // CRFS Source Align Data
    }
}
