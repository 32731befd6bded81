/*
 * Extends Rev2 with a 3-by-4 main loop gain table and an offset loop gain mapping. The constructor
 * fills every row with default gains. Bind subscribes MainLoopGainRowChanged to the
 * "YTOLOMainLoopGains" cal file, which overwrites table entries as rows change, and Shutdown
 * removes that subscription before the base teardown. getMainLoopGain picks the row from
 * EnhancedPhaseNoiseLevel and the column from the LO mode. OffsetLoopGain maps the offset
 * frequency, reference and LO mode to a setting from 0 to 7 and returns its 4-bit complement.
 */
using System;
using System.IO.Ports;
using Agilent.Physics;
using Agilent.Physics.NativeWrapper;
using Agilent.SA.Physics.LogicalHardware;
using Agilent.SA.Physics;
using Agilent.PhysicsServices;
using Agilent.SA.Physics.AlignmentHardware.CalFiles;
using Agilent.SA.Physics.AlignmentHardware.Eeprom; 

using AlignData = Agilent.SAPhysics.AlignData;


namespace HADS
{
    public class YTOSynthesizerRev3 : YTOSynthesizerRev2
    {
        /// <summary>
        /// Table dimensions, default gains per LO mode, and the bit mask applied to the offset loop
        /// gain.
        /// </summary>
        private enum P3Consts
        {
            GainColumns = 4,
            GainRows = 3,
            MainLoopGainSLN = 0x39,
            MainLoopGainSLW = 0x33,
            MainLoopGainDLN = 0x3b,
            MainLoopGainDLW = 0xef,
            /// <summary>
            /// Keeps the low four bits of the complemented setting.
            /// </summary>
            OLGainBitMask = 0x0f
        }

        #region YTO Overrides
        /// <summary>
        /// Null when the cal file was not found, in which case Shutdown skips removal.
        /// </summary>
        AlignData.CalFiles.BasicCalFile.ItemChangedEventHandler m_MainLoopGainHandler;
        /// <summary>
        /// The row is the enhanced phase noise level minus one; the columns follow the order
        /// SteppedLow, SteppedWide, DeepLow, DeepWide.
        /// </summary>
        private byte[,] m_GainValues;
        /// <summary>
        /// The defaults are the same in every row, so lookups work before any cal data arrives.
        /// </summary>
        public YTOSynthesizerRev3()
        {
            m_GainValues = new byte[(int)YTOSynthesizerRev3.P3Consts.GainRows,(int)YTOSynthesizerRev3.P3Consts.GainColumns]; 
            for (int i = 0; i < (int)YTOSynthesizerRev3.P3Consts.GainRows; i++)
            {
                m_GainValues[i, 0] = (byte)YTOSynthesizerRev3.P3Consts.MainLoopGainSLN;
                m_GainValues[i, 1] = (byte)YTOSynthesizerRev3.P3Consts.MainLoopGainSLW;
                m_GainValues[i, 2] = (byte)YTOSynthesizerRev3.P3Consts.MainLoopGainDLN;
                m_GainValues[i, 3] = (byte)YTOSynthesizerRev3.P3Consts.MainLoopGainDLW;
            }
        }

        /// <summary>
        /// base.Bind runs first, so the Rev2 latch defaults and subscriptions are in place; this
        /// subscription happens only if the cal file exists.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);

            //// control the phase detector main loop switch on the FM Coil
            //// to reduce phase noise
            AlignData.CalFiles.BasicCalFile YTOFMCOilMainLoopGain =
                AlignData.AlignDataFactory.Instance.GetCalFile("YTOLOMainLoopGains") as AlignData.CalFiles.BasicCalFile;
            if (YTOFMCOilMainLoopGain != null)
            {
                YTOFMCOilMainLoopGain.ItemChanged += m_MainLoopGainHandler = MainLoopGainRowChanged;
            }
        }

        public override void Shutdown()
        {
            // unbind the event handler
            if (m_MainLoopGainHandler != null)
            {
                (AlignData.AlignDataFactory.Instance.GetCalFile("YTOLOMainLoopGains") as AlignData.CalFiles.BasicCalFile).ItemChanged -= m_MainLoopGainHandler;
                m_MainLoopGainHandler = null;
            }

            base.Shutdown();
        }


        // This function selects the step off main loop gain setting 
        protected override byte getMainLoopGain(LOMode loMode)
        {
            // Level 1 reads row 0, level 2 row 1 and level 3 row 2; any other level falls back to
            // row 2. Modes not listed use the SteppedWide column.
            byte mlGain;
            int enhancedPhNoiseLevel;

            //The main loop gain for both steered and unsteered settings in 'normal' (0) are used if the eeprom returns 
            //any phase noise level setting other than 1, 2, or 3.
            if (EnhancedPhaseNoiseLevel < 1 || EnhancedPhaseNoiseLevel > 3)
            {
                enhancedPhNoiseLevel = 2;
            }
            else
            {
                enhancedPhNoiseLevel = EnhancedPhaseNoiseLevel - 1;
            }

            switch(loMode)
            {
                case LOMode.SteppedLow:
                    mlGain = m_GainValues[enhancedPhNoiseLevel,0];
                    break;
                case LOMode.SteppedWide:
                    mlGain = m_GainValues[enhancedPhNoiseLevel,1];
                    break;
                case LOMode.DeepLow:
                    mlGain = m_GainValues[enhancedPhNoiseLevel,2];
                    break;
                case LOMode.DeepWide:
                    mlGain = m_GainValues[enhancedPhNoiseLevel,3];
                    break;
                default:
                    mlGain = m_GainValues[enhancedPhNoiseLevel,1];
                    break;
            }

            return mlGain;
        }

        // This function selects the off main loop gain setting. For best sweep time we attempt to reduce 
        // the ml gain for OL below 4.8 Ghz. If this is NOT possible, then all gains and some switches across the yto loop are 
        // reduced to help the sweep time performance.
        protected override ushort OffsetLoopGain(YTOSynthLODataAcqSegment loSegment)
        {
            // Bands use strict greater-than, so exactly 4.5e9 falls into the 4.2e9 band and gives
            // 7. For example, 5.0e9 with Reference10M gives 2; in DeepLow mode that becomes 0 and
            // the return is ~0 & 0x0F = 15. At 3.0e9 with another reference, the setting is 4 and
            // the return is ~4 & 0x0F = 11.
            short olGainSetting;
            double olFreq = loSegment.OffsetFreq;

            if (olFreq > 7.6e9)
            {
                if (YTOSynthLODataAcqSegment.ReferenceR.Reference10M == loSegment.RefSelect)
                    olGainSetting = 2;
                else   
                    olGainSetting = 1;
            }
            else if (olFreq > 6.25e9)
            {
                if (YTOSynthLODataAcqSegment.ReferenceR.Reference10M == loSegment.RefSelect)
                    olGainSetting = 1;
                else
                    olGainSetting = 1;
            }
            else if (olFreq > 5.35e9)
            {
                if (YTOSynthLODataAcqSegment.ReferenceR.Reference10M == loSegment.RefSelect)
                    olGainSetting = 3;
                else
                    olGainSetting = 2;
            }
            else if (olFreq > 4.5e9)
            {
                if (YTOSynthLODataAcqSegment.ReferenceR.Reference10M == loSegment.RefSelect)
                    olGainSetting = 2;
                else
                    olGainSetting = 1;
            }
            else if (olFreq > 4.2e9)
            {
                if (YTOSynthLODataAcqSegment.ReferenceR.Reference10M == loSegment.RefSelect)
                    olGainSetting = 7;
                else
                    olGainSetting = 7;
            }
            else if (olFreq > 3.8e9)
            {
                if (YTOSynthLODataAcqSegment.ReferenceR.Reference10M == loSegment.RefSelect)
                    olGainSetting = 6;
                else
                    olGainSetting = 5;
            }
            else
            {
                if (YTOSynthLODataAcqSegment.ReferenceR.Reference10M == loSegment.RefSelect)
                    olGainSetting = 5;
                else
                    olGainSetting = 4;
            }

            // the steered LO requires slightly stronger loop gains to keep the sweep time within spec
            if (LOMode.DeepLow == loSegment.LOMode)
            {
                // Lowering the setting raises the complemented value returned below.
                olGainSetting -= 2;
            }

            // bound the loop gain and take the complement of the setting
            if (0 > olGainSetting)
            {
                // The clamp keeps a negative setting from wrapping in the ushort cast. Settings
                // never exceed 7, so the result ranges from 8 to 15.
                olGainSetting = 0;
            }

            // The mask keeps four bits of the complement; for example, setting 5 returns 10.
            return (ushort)((~(ushort)olGainSetting) & (ushort)YTOSynthesizerRev3.P3Consts.OLGainBitMask);
        }

        /// <summary>
        /// Row 0 is a header that must truncate to 4, otherwise the handler throws. Rows 1 to 12
        /// fill the table at ((row - 1) / 4, (row - 1) % 4), so row 7 sets row 1, column 2. Higher
        /// rows are ignored.
        /// </summary>
        private void MainLoopGainRowChanged(object sender, AlignData.CalFiles.CalFileChangedEventArgs e)
        {
            int row = e.Index;
            double dblData = e.Value;

            if (0 == row) /* plan 1 file header */
            {
                if (4 != (int)dblData)
                {
                    throw new Exception("Data Table YTOLOMainLoopGains may be corrupt");
                }
            }
            // index 0 is the cal file header
            else if ((0 < row) && (row <= (int)YTOSynthesizerRev3.P3Consts.GainRows * (int)YTOSynthesizerRev3.P3Consts.GainColumns))
            {
                int mode = (int)((row - 1) / (int)YTOSynthesizerRev3.P3Consts.GainColumns);
                int column = (int)((row - 1) % (int)YTOSynthesizerRev3.P3Consts.GainColumns);
                
                m_GainValues[mode,column] = (byte)dblData;
            }
        }

        #endregion YTO overrides
    }
}
