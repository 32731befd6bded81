/*
 * Acquisition-trigger container variant that adds a PXI backplane trigger source and keeps the
 * current PXI input and output slot assignment. Its source list is fixed at eight entries, and
 * building that list also resets the held slots to -1 and the output status to unknown.
 * AdjustPxiTrigSlot checks a requested input and output pair against itself and against the held
 * pair. When no slot would serve both directions, it stores the pair; otherwise it reports an
 * error and rewrites the caller's arguments back to the held values. The PXI limit table is built
 * after the inherited tables and mapped alongside them.
 */
using Agilent.Physics;
using System;
using System.Collections;

namespace HADS
{
    /// <summary>
    /// Summary description for ToronadoLitePxiBackTriggerCapabilitiesContainer.
    /// </summary>
    public class ToronadoLitePxiBackTriggerCapabilitiesContainer : ToronadoTriggerCapabilitiesContainer
    {
        #region public Methods

        /// <summary>
        /// Built only when the acquisition trigger was bound; otherwise PXIBACK maps to null.
        /// </summary>
        private Hashtable m_PxiTriggerCapabilities;
        // the trigger state will be private and can not be accessed by other classes
        private int m_PxiTrigInCurSlot;
        /// <summary>
        /// A held slot of -1 means no assignment has been accepted since the source list was last
        /// built.
        /// </summary>
        private int m_PxiTrigOutCurSlot;
        /// <summary>
        /// Status of the held output; while it is TRIGGEROUTTYPE_UNKNOWN, the output slot is not
        /// treated as claimed.
        /// </summary>
        private TriggerOutType m_PxiTrigOutCurSlotStatus;
        #endregion public Methods

        #region protected Members

        protected override void CreateSupportedTriggerSources()
        {
            // This list replaces the inherited one in full, with PXIBACK as the eighth entry.
            m_supportedTriggers = (TriggerSource[])Array.CreateInstance(typeof(TriggerSource), 8);
            m_supportedTriggers[0] = TriggerSource.FREERUN;
            m_supportedTriggers[1] = TriggerSource.EXTERNAL2;
            m_supportedTriggers[2] = TriggerSource.FRAME;
            m_supportedTriggers[3] = TriggerSource.IFPOWER;
            m_supportedTriggers[4] = TriggerSource.RF;
            m_supportedTriggers[5] = TriggerSource.OFFSET;
            m_supportedTriggers[6] = TriggerSource.LINE;
            m_supportedTriggers[7] = TriggerSource.PXIBACK;   //PXIBACK Trigger  

            // The held PXI state is reset here, so each rebuild of the source list forgets any
            // earlier slot assignment.
            m_PxiTrigInCurSlot = -1;
            m_PxiTrigOutCurSlot = -1;
            m_PxiTrigOutCurSlotStatus = TriggerOutType.TRIGGEROUTTYPE_UNKNOWN;
        }

        #endregion protected Members

        /// <summary>
        /// Validates a requested input source and output slot against the held assignment; only
        /// slots 0 to 7 take part in the change checks, and an output counts as claimed only when
        /// the incoming status is not TRIGGEROUTTYPE_UNKNOWN.
        /// </summary>
        public void AdjustPxiTrigSlot(ref TriggerSource trigIn, ref int trigOut, ref TriggerOutType triggerOutStatus)
        {
            bool bPxiTrigSlotChangeError = false;
            // The source's integer value minus 52 gives the slot number, e.g. a value of 55 gives
            // slot 3; values below 52 give negative numbers, which skip the input checks.
            int trigInTemp = (int)trigIn - 52;

            // Note: The PxiTrigIn/Out State is a global applicaiton. If currently someone uses a PxiTrigOut/in configuration. We can not change it unless 
            // the PxiTrigOut/in instrument releases this state. 
            if ((trigInTemp == trigOut) && (triggerOutStatus != TriggerOutType.TRIGGEROUTTYPE_UNKNOWN))
            {
                // For example, a request for input slot 4 and output slot 4 with a known status
                // fails here, whatever the held state is.
                insertError(ReportEnumType.HardwareFailure, "Error: TrigIn and TrigOut can't be set in same slot");
                bPxiTrigSlotChangeError = true;
            }
            else
            {
                // the value of trigIn changed
                if ((trigInTemp >= 0) && (trigInTemp <= 7) && (trigInTemp != m_PxiTrigInCurSlot))
                {
                    // reconfigure of trigOut can not happen
                    if ((trigInTemp == m_PxiTrigOutCurSlot) && (triggerOutStatus != TriggerOutType.TRIGGEROUTTYPE_UNKNOWN))
                    {
                        // For example, with held output slot 5, a request for input slot 5 with a
                        // known status fails; the incoming status is tested, not the held one.
                        insertError(ReportEnumType.HardwareFailure, "Error: TrigIn can't set , because This slot is used as TrigOut");
                        bPxiTrigSlotChangeError = true;
                    }
                }

                // the value of trigOut changed
                if ((trigOut >= 0) && (trigOut <= 7) && (triggerOutStatus != TriggerOutType.TRIGGEROUTTYPE_UNKNOWN))
                {
                    // Only a changed output slot is checked, so sending the held output slot again
                    // never fails this test.
                    if (trigOut != m_PxiTrigOutCurSlot)
                    {
                        // reconfigure of trigIn can not happen
                        if (trigOut == m_PxiTrigInCurSlot)
                        {
                            // For example, with held input slot 2, a request for output slot 2
                            // with a known status fails.
                            insertError(ReportEnumType.HardwareFailure, "Error: TrigOut can't set , because This slot is used as TrigIn");
                            bPxiTrigSlotChangeError = true;
                        }
                    }
                }
            }
            if (!bPxiTrigSlotChangeError)
            {
                // On success all three values are stored, even an out-of-range input slot or an
                // output slot paired with an unknown status.
                m_PxiTrigInCurSlot = trigInTemp;
                m_PxiTrigOutCurSlot = trigOut;
                m_PxiTrigOutCurSlotStatus = triggerOutStatus;
            }
            else
            {
                trigInTemp = m_PxiTrigInCurSlot;
                // The source value is rebuilt by adding 52 back; when no input has been accepted
                // yet, this gives the value 51.
                trigIn = (TriggerSource)(trigInTemp + 52);
                // On conflict the caller's trigIn, trigOut and status are reset to the held values through
                // ref.
                trigOut = m_PxiTrigOutCurSlot;
                triggerOutStatus = m_PxiTrigOutCurSlotStatus;
            }
        }

        /// <summary>
        /// Adds the PXI table after the inherited tables; its level limits reuse the
        /// external-trigger range, and its timing limits come from the acquisition trigger.
        /// </summary>
        protected override void CreateTriggerCapabilitiesTables()
        {
            base.CreateTriggerCapabilitiesTables();

            if (m_ToronadoTrigger != null)
            {
                // PXIBACK Trigger Capabilities
                m_PxiTriggerCapabilities = new Hashtable();
                // Readers must use this exact key spelling; the table carries LevelMin and
                // LevelMax but no LevelSupported key.
                m_PxiTriggerCapabilities.Add("TrigerName", "PxiTrig");
                m_PxiTriggerCapabilities.Add("DelaySupported", true);
                m_PxiTriggerCapabilities.Add("SlopeSupported", true);
                m_PxiTriggerCapabilities.Add("HoldoffSupported", true);
                m_PxiTriggerCapabilities.Add("GlitchMaskSupported", true);
                m_PxiTriggerCapabilities.Add("PeriodSupported", true);

                m_PxiTriggerCapabilities.Add("DelayMin", m_ToronadoTrigger.DelayMin);
                m_PxiTriggerCapabilities.Add("DelayMax", m_ToronadoTrigger.DelayMax);
                m_PxiTriggerCapabilities.Add("LevelMin", m_ToronadoTrigger.ExtLevelMin);
                m_PxiTriggerCapabilities.Add("LevelMax", m_ToronadoTrigger.ExtLevelMax);
                m_PxiTriggerCapabilities.Add("HoldoffMin", m_ToronadoTrigger.HoldoffMin);
                m_PxiTriggerCapabilities.Add("HoldoffMax", m_ToronadoTrigger.HoldoffMax);
                m_PxiTriggerCapabilities.Add("GlitchMaskMin", m_ToronadoTrigger.GlitchMaskMin);
                m_PxiTriggerCapabilities.Add("GlitchMaskMax", m_ToronadoTrigger.GlitchMaskMax);
            }


        }

        #region Set TriggerCapabilities

        /// <summary>
        /// Replaces the inherited mapping; each listed source is added with Add, so a duplicate in
        /// the list throws, and any source without its own case gets the inherited level table.
        /// </summary>
        protected override void CreateSupportedTriggerHashTable()
        {
            for (int i = 0; i < m_supportedTriggers.Length; i++)
            {
                switch (m_supportedTriggers[i])
                {
                    case TriggerSource.FREERUN:
                        // The free-run, frame, line, external, magnitude and level tables used
                        // here are inherited fields, not built in this class.
                        m_HashTable.Add(m_supportedTriggers[i], m_freeRunTriggerCapabilities);
                        break;
                    case TriggerSource.FRAME:
                        m_HashTable.Add(m_supportedTriggers[i], m_frameTriggerCapabilities);
                        break;
                    case TriggerSource.LINE:
                        m_HashTable.Add(m_supportedTriggers[i], m_lineTriggerCapabilities);
                        break;
                    case TriggerSource.EXTERNAL:
                    case TriggerSource.EXTERNAL2:
                        m_HashTable.Add(m_supportedTriggers[i], m_externalTriggerCapabilities);
                        break;
                    case TriggerSource.IFPOWER:
                        m_HashTable.Add(m_supportedTriggers[i], m_magnitudeTriggerCapabilities);
                        break;
                    case TriggerSource.PXIBACK:
                        m_HashTable.Add(m_supportedTriggers[i], m_PxiTriggerCapabilities);
                        break;
                    case TriggerSource.RF:
                    case TriggerSource.OFFSET:
                    case TriggerSource.PERIOD:
                    default:
                        // RF, OFFSET, PERIOD and any other unlisted source all share this one
                        // table reference.
                        m_HashTable.Add(m_supportedTriggers[i], m_levelTriggerCapabilities);
                        break;
                }

            }
        }

        #endregion Set TriggerCapabilities

        /// <summary>
        /// The setter writes the output slot directly, bypassing the checks in AdjustPxiTrigSlot
        /// and leaving the held status unchanged.
        /// </summary>
        public int PxiTrigOutCurSlot
        {
            get { return m_PxiTrigOutCurSlot; }
            set { m_PxiTrigOutCurSlot = value; }
        }

    }
}
