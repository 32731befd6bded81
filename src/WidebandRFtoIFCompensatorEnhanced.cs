/*
 * Adds an optional second band 0 correction table to the base wideband compensator, used only when
 * EnhanceP1Path is set and the preamp is on. Bind hooks change events for the standard tables
 * through the base, and when enhancement is on it also hooks the table named TableName plus
 * "P1_Band0". loadAllTables fills correctionValueP1 from that same name. Apply reloads all tables
 * when they are marked stale, then picks one correction list by band and hands it to
 * GenerateCompensation. Both Bind and loadAllTables read EnhanceP1Path, so it should be set before
 * Bind, or the P1 table gets no change events.
 */
using System;
using System.Collections;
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
    [CompensatorType(CompensatorAttributeType.CompensatorType.RFCompensator, CompensatorAttributeType.CompensatorImplementationType.HardwareCompensation)]
    public class WidebandRFtoIFCompensatorEnhanced : WidebandRFtoIFCompensator
    {
        /// <summary>
        /// Turns on the use the of the P1 correction values for preselector bypass paths in the first
        /// wideband band and MxA modes
        /// </summary>
        public bool EnhanceP1Path;

        /// <summary>
        /// This list is filled only when enhancement is on and the P1 cal file is found; otherwise
        /// it stays empty but can still be chosen by Apply.
        /// </summary>
        protected ArrayList correctionValueP1;

        public WidebandRFtoIFCompensatorEnhanced()
            : base()
        {
            correctionValueP1 = new ArrayList();
        }

        public override void Bind(HardwareManager hwMgr)
        {
            // Configure standard calfiles for events
            base.Bind(hwMgr);

           // Configure P1 specific calfiles for events
            if (EnhanceP1Path)
            {
                StringBuilder baseTableName = new StringBuilder();

                // For example, with TableName "Wb" the file looked up is "WbP1_Band0";
                // loadAllTables builds the same name.
                baseTableName.AppendFormat("{0}P1_Band0", TableName);
                var calfile = AlignDataFactory.Instance.GetCalFile(baseTableName.ToString()) as BasicCalFile;
                // A missing file, or one that is not a BasicCalFile, gives null here, so no change
                // event is hooked for it.
                if (calfile != null)
                {
                    calfile.ItemChanged += CalFileChanged;
                }
            }

        }



        public override bool Apply(
            double freq,
            bool preamp,
            MixFreqBandRouteSelectEnum band,
            ArraySegment<double> freqPoints)
        {
            bool rc = false;

            // With compensation off, the method returns false without reloading or touching any
            // table.
            if (m_CompensationState == true)
            {
                // Tables load lazily on the next Apply after they are flagged stale, so a changed
                // cal file takes effect on the following call.
                if (m_tablesStale)
                {
                    loadAllTables();
                }

                switch (band)
                {
                    case MixFreqBandRouteSelectEnum.RFBand0:
                        // Only preamp-on with enhancement uses the P1 table; preamp off, or
                        // enhancement off, both fall back to slot 0.
                        if (EnhanceP1Path == true)
                        {
                            if (preamp == true)
                            {
                                rc = GenerateCompensation(freq, freqPoints, correctionValueP1);
                            }
                            else
                            {
                                rc = GenerateCompensation(freq, freqPoints, correctionValues[0]);
                            }
                        }
                        else
                        {
                            rc = GenerateCompensation(freq, freqPoints, correctionValues[0]);
                        }
                        break;
                    case MixFreqBandRouteSelectEnum.UWBand1:
                        rc = GenerateCompensation(freq, freqPoints, correctionValues[1]);
                        break;
                    case MixFreqBandRouteSelectEnum.UWBand2:
                        rc = GenerateCompensation(freq, freqPoints, correctionValues[2]);
                        break;
                    case MixFreqBandRouteSelectEnum.UWBand3:
                        rc = GenerateCompensation(freq, freqPoints, correctionValues[3]);
                        break;
                    case MixFreqBandRouteSelectEnum.UWBand4:
                        rc = GenerateCompensation(freq, freqPoints, correctionValues[4]);
                        break;
                    case MixFreqBandRouteSelectEnum.UWBand5:
                        rc = GenerateCompensation(freq, freqPoints, correctionValues[5]);
                        break;
                    case MixFreqBandRouteSelectEnum.UWBand6:
                        rc = GenerateCompensation(freq, freqPoints, correctionValues[6]);
                        break;
                    // All five external mixer bands share correction slot 7.
                    case MixFreqBandRouteSelectEnum.ExMxBandX1:
                    case MixFreqBandRouteSelectEnum.ExMxBandX2:
                    case MixFreqBandRouteSelectEnum.ExMxBandX2A:
                    case MixFreqBandRouteSelectEnum.ExMxBandX2B:
                    case MixFreqBandRouteSelectEnum.ExMxBandX2C:
                        rc = GenerateCompensation(freq, freqPoints, correctionValues[7]);
                        break;
                    // A band with no mapping here reports failure instead of applying any
                    // correction.
                    default:
                        rc = false;
                        break;
                }
            }
            return rc;
        }

        protected override bool[] loadAllTables()
        {
            // The base result is returned unchanged, so whether the P1 table loaded is not
            // reflected in it.
            bool[] result = base.loadAllTables();

            // Preselector
            if (EnhanceP1Path)
            {
                StringBuilder tableName = new StringBuilder();

                tableName.AppendFormat("{0}P1_Band0", this.TableName);
                BasicCalFile calfile = AlignDataFactory.Instance.GetCalFile(tableName.ToString()) as BasicCalFile;
                if (calfile != null)
                {
                    loadTable(calfile, this.correctionValueP1);
                }
            }
            return result;
        }

    }
}
