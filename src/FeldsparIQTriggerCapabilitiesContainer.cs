/*
 * Builds, for a receiver-based IQ container, a table in m_HashTable that maps each supported
 * trigger source to a Hashtable of its flags and limits, then registers this object with the
 * hardware capabilities container. Bind must run first: it looks up the acquisition, receiver,
 * burst and signal-generator triggers by name, and every later step reads those fields. Init then
 * calls three overridable steps in a fixed order: list the sources, build the per-kind tables,
 * then map sources to tables. Subclasses set m_supportedDIFs in their constructor and allocate the
 * source array before this class fills its first six slots.
 */
using Agilent.Physics;
using Agilent.Physics.HardwareServices;
using System;
using System.Collections;

namespace HADS
{
    /// <summary>
    /// Summary description for FeldsparIQTriggerCapabilitiesContainer.
    /// </summary>
	public class FeldsparIQTriggerCapabilitiesContainer : TriggerCapabilitiesContainer
	{
		#region Fields
        /// <summary>
        /// Hardware name that ReBind looks up for the receiver trigger; it must be set before Bind,
        /// and it must not be null once a receiver trigger is bound, because
        /// CreateTriggerCapabilitiesTables calls Contains("WBDIF") on it to decide on
        /// time-qualification limits.
        /// </summary>
        public string RxTrigger;

        /// <summary>
        /// Per-kind limit tables filled by CreateTriggerCapabilitiesTables and stored by reference
        /// into m_HashTable; several sources can share one instance, so a change to a table shows
        /// under each source that points at it.
        /// </summary>
        protected Hashtable m_magnitudeTriggerCapabilities;
        protected Hashtable m_periodTriggerCapabilities;
        protected Hashtable m_relativeLevelTriggerCapabilities;
        protected Hashtable m_receiverExternalTriggerCapabilities;
        protected Hashtable m_receiverMagnitudeTriggerCapabilities;
        /// <summary>
        /// The internal and FMT tables are created only when the receiver trigger was bound;
        /// otherwise they keep their previous value.
        /// </summary>
        protected Hashtable m_internalTriggerCapabilities;
        protected Hashtable m_lineTriggerCapabilities;
        protected Hashtable m_fmtTriggerCapabilities;

        /// <summary>
        /// Resolved by Bind and ReBind with 'as' casts, so each field is null when the named
        /// hardware is missing or is of another type; the table builders test for null before
        /// reading any limits.
        /// </summary>
        protected HADS.SigAcq.ToronadoTrigger m_ToronadoTrigger;
        protected HADS.SigAcq.FeldsparReceiverTrigger m_FeldsparRxTrigger;
        protected RFBurstTrigger m_WBBurstTrigger;
        /// <summary>
        /// Init passes this object to AddTriggerCapabilities, so Bind must have found this item or
        /// Init fails with a null reference.
        /// </summary>
        protected HWCapabilitiesContainer m_hwCapability;

        protected HADS.SigGen.SigGenTrigger m_SigGenTrigger;

        /// <summary>
        /// Set by each subclass constructor; only element 0 is examined when deciding whether to
        /// build the IF-power magnitude table.
        /// </summary>
        protected string[] m_supportedDIFs;
        #endregion Fields

        #region FSC Members

        /// <summary>
        /// Calls the base binding, then ReBind for the receiver trigger, then resolves the
        /// remaining hardware by fixed names; this must all happen before Init, because the table
        /// builders and the subclass source counts read these fields.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);

            ReBind(hwMgr);

            m_ToronadoTrigger = hwMgr.GetHardware("ToronadoTrigger") as HADS.SigAcq.ToronadoTrigger;
            m_WBBurstTrigger = hwMgr.GetHardware("RFBurstTrigger") as RFBurstTrigger;

            m_SigGenTrigger = hwMgr.GetHardware("SigGenTrigger") as HADS.SigGen.SigGenTrigger;

            m_hwCapability = hwMgr.GetHardware("HWCapabilitiesContainer") as HWCapabilitiesContainer;
        }

        /// <summary>
        /// Resolves only the receiver trigger, using the configurable RxTrigger name, and returns
        /// false in every case.
        /// </summary>
        public override bool ReBind(HardwareManager hwMgr)
        {
            m_FeldsparRxTrigger = hwMgr.GetHardware(RxTrigger) as HADS.SigAcq.FeldsparReceiverTrigger;

            return false;
        }

        public override void Init()
        {
            // Keeps the part of Name before its first underscore, e.g. "Abc_1" gives "Abc"; a Name
            // with no underscore makes IndexOf return -1, and Remove(-1) throws.
            int index = this.Name.IndexOf("_");
            string name = this.Name.Remove(index);
            
            m_HashTable.Add("Name", name);

            // Order matters: the source list must exist before the mapping loop walks it, and the
            // tables must exist before the mapping runs, since the mapping stores whatever table
            // references the fields hold at that moment.
            CreateSupportedTriggerSources();

            CreateTriggerCapabilitiesTables();

            CreateSupportedTriggerHashTable();

            // Registration happens only after m_HashTable holds every source entry.
            m_hwCapability.AddTriggerCapabilities(this);
        }

        #endregion FSC Members

        #region protected Members

        /// <summary>
        /// Fills slots 0 to 5 of an array that this class never allocates; the subclass must size
        /// m_supportedTriggers to at least six first, and it may overwrite or append slots
        /// afterwards.
        /// </summary>
        protected override void CreateSupportedTriggerSources()
        {
            m_supportedTriggers[0] = TriggerSource.FREERUN;
            m_supportedTriggers[1] = TriggerSource.EXTERNAL;
            m_supportedTriggers[2] = TriggerSource.EXTERNAL2;
            m_supportedTriggers[3] = TriggerSource.PERIOD;
            m_supportedTriggers[4] = TriggerSource.RF;
            m_supportedTriggers[5] = TriggerSource.LINE;
        }

        /// <summary>
        /// The period, receiver external, receiver magnitude and line tables are always created,
        /// even if they stay empty; the magnitude, relative-level, internal and FMT tables are
        /// created only inside their hardware checks.
        /// </summary>
        protected override void CreateTriggerCapabilitiesTables()
        {
            m_periodTriggerCapabilities = new Hashtable();
            m_receiverExternalTriggerCapabilities = new Hashtable();
            m_receiverMagnitudeTriggerCapabilities = new Hashtable();
            m_lineTriggerCapabilities = new Hashtable();

            if (m_ToronadoTrigger != null)
            {
                // Period and offset limits come only from the acquisition trigger.
                m_periodTriggerCapabilities.Add("PeriodMax", m_ToronadoTrigger.PeriodMax);
                m_periodTriggerCapabilities.Add("PeriodMin", m_ToronadoTrigger.PeriodMin);
                m_periodTriggerCapabilities.Add("OffsetMax", m_ToronadoTrigger.OffsetMax);
                m_periodTriggerCapabilities.Add("OffsetMin", m_ToronadoTrigger.OffsetMin);
                // Only the first DIF is tested: with {"DIF10","DIF25"} this is true, but with
                // {"DIF40"} it is false, so such a container builds no IF-power magnitude table.
                if ((m_supportedDIFs[0].Contains("DIF10") == true) ||
                    (m_supportedDIFs[0].Contains("DIF25") == true))
                {
                    m_magnitudeTriggerCapabilities = new Hashtable();
                    m_magnitudeTriggerCapabilities.Add("LevelSupported", true);
                    // These level limits come from the burst-level properties of the acquisition
                    // trigger, not from the receiver.
                    m_magnitudeTriggerCapabilities.Add("LevelMin", m_ToronadoTrigger.RFBurstLevelMin);
                    m_magnitudeTriggerCapabilities.Add("LevelMax", m_ToronadoTrigger.RFBurstLevelMax);

                    m_magnitudeTriggerCapabilities.Add("DelaySupported", true);
                    m_magnitudeTriggerCapabilities.Add("DelayMin", m_ToronadoTrigger.DelayMin);
                    m_magnitudeTriggerCapabilities.Add("DelayMax", m_ToronadoTrigger.DelayMax);

                    m_magnitudeTriggerCapabilities.Add("SlopeSupported", true);

                    m_magnitudeTriggerCapabilities.Add("HoldoffSupported", true);
                    m_magnitudeTriggerCapabilities.Add("HoldoffMin", m_ToronadoTrigger.HoldoffMin);
                    m_magnitudeTriggerCapabilities.Add("HoldoffMax", m_ToronadoTrigger.HoldoffMax);

                    m_magnitudeTriggerCapabilities.Add("GlitchMaskSupported", true);
                    m_magnitudeTriggerCapabilities.Add("GlitchMaskMin", m_ToronadoTrigger.GlitchMaskMin);
                    m_magnitudeTriggerCapabilities.Add("GlitchMaskMax", m_ToronadoTrigger.GlitchMaskMax);
                }
            }
            // Both triggers are needed here: the external level range comes from the acquisition
            // trigger, while the delay, holdoff and glitch-mask ranges come from the receiver.
            if ((m_FeldsparRxTrigger != null) && (m_ToronadoTrigger != null))
            {
                // Receiver V->F External Trigger Capabilities
                m_receiverExternalTriggerCapabilities.Add("LevelSupported", true);
                m_receiverExternalTriggerCapabilities.Add("LevelMin", m_ToronadoTrigger.ExtLevelMin);
                m_receiverExternalTriggerCapabilities.Add("LevelMax", m_ToronadoTrigger.ExtLevelMax);

                m_receiverExternalTriggerCapabilities.Add("DelaySupported", true);
                m_receiverExternalTriggerCapabilities.Add("DelayMin", m_FeldsparRxTrigger.DelayMinSecs);
                m_receiverExternalTriggerCapabilities.Add("DelayMax", m_FeldsparRxTrigger.DelayMaxSecs);

                m_receiverExternalTriggerCapabilities.Add("SlopeSupported", true);

                m_receiverExternalTriggerCapabilities.Add("HoldoffSupported", true);
                m_receiverExternalTriggerCapabilities.Add("HoldoffMin", m_FeldsparRxTrigger.HoldoffMinSecs);
                m_receiverExternalTriggerCapabilities.Add("HoldoffMax", m_FeldsparRxTrigger.HoldoffMaxSecs);

                m_receiverExternalTriggerCapabilities.Add("GlitchMaskSupported", true);
                m_receiverExternalTriggerCapabilities.Add("GlitchMaskMin", m_FeldsparRxTrigger.GlitchMaskMinSecs);
                m_receiverExternalTriggerCapabilities.Add("GlitchMaskMax", m_FeldsparRxTrigger.GlitchMaskMaxSecs);

                m_receiverExternalTriggerCapabilities.Add("PeriodSupported", true);

                // Receiver V->F Magnitude Trigger Capabilities
                m_receiverMagnitudeTriggerCapabilities.Add("LevelSupported", true);
                // Fixed literal bounds rather than hardware reads; they are boxed as int, whereas
                // the time-qualification bounds are boxed as double, so a reader unboxing them
                // must use the matching type.
                m_receiverMagnitudeTriggerCapabilities.Add("LevelMin", -100);
                m_receiverMagnitudeTriggerCapabilities.Add("LevelMax", 100);

                m_receiverMagnitudeTriggerCapabilities.Add("DelaySupported", true);
                m_receiverMagnitudeTriggerCapabilities.Add("DelayMin", m_FeldsparRxTrigger.DelayMinSecs);
                m_receiverMagnitudeTriggerCapabilities.Add("DelayMax", m_FeldsparRxTrigger.DelayMaxSecs);

                m_receiverMagnitudeTriggerCapabilities.Add("SlopeSupported", true);

                m_receiverMagnitudeTriggerCapabilities.Add("HoldoffSupported", true);
                m_receiverMagnitudeTriggerCapabilities.Add("HoldoffMin", m_FeldsparRxTrigger.HoldoffMinSecs);
                m_receiverMagnitudeTriggerCapabilities.Add("HoldoffMax", m_FeldsparRxTrigger.HoldoffMaxSecs);

                m_receiverMagnitudeTriggerCapabilities.Add("GlitchMaskSupported", true);
                m_receiverMagnitudeTriggerCapabilities.Add("GlitchMaskMin", m_FeldsparRxTrigger.GlitchMaskMinSecs);
                m_receiverMagnitudeTriggerCapabilities.Add("GlitchMaskMax", m_FeldsparRxTrigger.GlitchMaskMaxSecs);

                m_receiverMagnitudeTriggerCapabilities.Add("PeriodSupported", false);

                // Add Time Qualified trigger if WB hardware
                if (RxTrigger.Contains("WBDIF") == true)
                {
                    // When RxTrigger does not contain "WBDIF", these three keys are absent rather
                    // than set to false, unlike the other Supported flags in this table.
                    m_receiverMagnitudeTriggerCapabilities.Add("TimeQualificationSupported", true);
                    m_receiverMagnitudeTriggerCapabilities.Add("TimeQualificationDurationMin", 0.0);
                    m_receiverMagnitudeTriggerCapabilities.Add("TimeQualificationDurationMax", 10.0);
                }

                // Line Trigger Capabilities
                m_lineTriggerCapabilities.Add("LevelSupported", false);
                // Line triggering reuses the receiver's delay, holdoff and glitch-mask ranges, as
                // do the internal and FMT tables below.
                m_lineTriggerCapabilities.Add("DelaySupported", true);
                m_lineTriggerCapabilities.Add("DelayMin", m_FeldsparRxTrigger.DelayMinSecs);
                m_lineTriggerCapabilities.Add("DelayMax", m_FeldsparRxTrigger.DelayMaxSecs);

                m_lineTriggerCapabilities.Add("SlopeSupported", true);

                m_lineTriggerCapabilities.Add("HoldoffSupported", true);
                m_lineTriggerCapabilities.Add("HoldoffMin", m_FeldsparRxTrigger.HoldoffMinSecs);
                m_lineTriggerCapabilities.Add("HoldoffMax", m_FeldsparRxTrigger.HoldoffMaxSecs);

                m_lineTriggerCapabilities.Add("GlitchMaskSupported", true);
                m_lineTriggerCapabilities.Add("GlitchMaskMin", m_FeldsparRxTrigger.GlitchMaskMinSecs);
                m_lineTriggerCapabilities.Add("GlitchMaskMax", m_FeldsparRxTrigger.GlitchMaskMaxSecs);

                m_lineTriggerCapabilities.Add("PeriodSupported", false);
            }

            // This table also needs the wideband burst trigger; its level and relative-level
            // bounds are literals, while its timing bounds come from the acquisition trigger.
            if ((m_ToronadoTrigger != null) && (m_WBBurstTrigger != null))
            {
                // Receiver V->F Relative Magnitude Trigger Capabilities
                m_relativeLevelTriggerCapabilities = new Hashtable();
                m_relativeLevelTriggerCapabilities.Add("LevelSupported", true);
                m_relativeLevelTriggerCapabilities.Add("LevelMin", -65);
                m_relativeLevelTriggerCapabilities.Add("LevelMax", 5);

                m_relativeLevelTriggerCapabilities.Add("DelaySupported", true);
                m_relativeLevelTriggerCapabilities.Add("DelayMin", m_ToronadoTrigger.DelayMin);
                m_relativeLevelTriggerCapabilities.Add("DelayMax", m_ToronadoTrigger.DelayMax);

                m_relativeLevelTriggerCapabilities.Add("SlopeSupported", true);

                m_relativeLevelTriggerCapabilities.Add("HoldoffSupported", true);
                m_relativeLevelTriggerCapabilities.Add("HoldoffMin", m_ToronadoTrigger.HoldoffMin);
                m_relativeLevelTriggerCapabilities.Add("HoldoffMax", m_ToronadoTrigger.HoldoffMax);

                m_relativeLevelTriggerCapabilities.Add("GlitchMaskSupported", true);
                m_relativeLevelTriggerCapabilities.Add("GlitchMaskMin", m_ToronadoTrigger.GlitchMaskMin);
                m_relativeLevelTriggerCapabilities.Add("GlitchMaskMax", m_ToronadoTrigger.GlitchMaskMax);

                m_relativeLevelTriggerCapabilities.Add("PeriodSupported", true);

                m_relativeLevelTriggerCapabilities.Add("RelativeLevelSupported", true);
                m_relativeLevelTriggerCapabilities.Add("RelativeLevelMin", -50);
                m_relativeLevelTriggerCapabilities.Add("RelativeLevelMax", 0);
            }

            // The internal and FMT tables depend only on the receiver trigger, so they can exist
            // even when the acquisition trigger is absent.
            if (m_FeldsparRxTrigger != null)
            {
                // Receiver Internal Trigger Capabilities
                m_internalTriggerCapabilities = new Hashtable();
                m_internalTriggerCapabilities.Add("LevelSupported", false);

                m_internalTriggerCapabilities.Add("DelaySupported", true);
                m_internalTriggerCapabilities.Add("DelayMin", m_FeldsparRxTrigger.DelayMinSecs);
                m_internalTriggerCapabilities.Add("DelayMax", m_FeldsparRxTrigger.DelayMaxSecs);

                m_internalTriggerCapabilities.Add("SlopeSupported", true);

                m_internalTriggerCapabilities.Add("HoldoffSupported", true);
                m_internalTriggerCapabilities.Add("HoldoffMin", m_FeldsparRxTrigger.HoldoffMinSecs);
                m_internalTriggerCapabilities.Add("HoldoffMax", m_FeldsparRxTrigger.HoldoffMaxSecs);

                m_internalTriggerCapabilities.Add("GlitchMaskSupported", true);
                m_internalTriggerCapabilities.Add("GlitchMaskMin", m_FeldsparRxTrigger.GlitchMaskMinSecs);
                m_internalTriggerCapabilities.Add("GlitchMaskMax", m_FeldsparRxTrigger.GlitchMaskMaxSecs);

                m_internalTriggerCapabilities.Add("PeriodSupported", false);

                // FMT Trigger Capabilities
                m_fmtTriggerCapabilities = new Hashtable();
                m_fmtTriggerCapabilities.Add("LevelSupported", false);

                m_fmtTriggerCapabilities.Add("DelaySupported", true);
                m_fmtTriggerCapabilities.Add("DelayMin", m_FeldsparRxTrigger.DelayMinSecs);
                m_fmtTriggerCapabilities.Add("DelayMax", m_FeldsparRxTrigger.DelayMaxSecs);
                
                // FMT reports slope and glitch mask as unsupported, so no min or max keys are
                // written for them.
                m_fmtTriggerCapabilities.Add("SlopeSupported", false);
                
                m_fmtTriggerCapabilities.Add("HoldoffSupported", true);
                m_fmtTriggerCapabilities.Add("HoldoffMin", m_FeldsparRxTrigger.HoldoffMinSecs);
                m_fmtTriggerCapabilities.Add("HoldoffMax", m_FeldsparRxTrigger.HoldoffMaxSecs);

                m_fmtTriggerCapabilities.Add("GlitchMaskSupported", false);
                
                m_fmtTriggerCapabilities.Add("PeriodSupported", false);

                // Add Time Qualified trigger if WB hardware
                if (RxTrigger.Contains("WBDIF") == true)
                {
                    m_fmtTriggerCapabilities.Add("TimeQualificationSupported", true);
                    m_fmtTriggerCapabilities.Add("TimeQualificationDurationMin", 0.0);
                    m_fmtTriggerCapabilities.Add("TimeQualificationDurationMax", 10.0);
                }
            }
        }

        /// <summary>
        /// Each listed source is mapped with Hashtable.Add, so a source listed twice throws
        /// ArgumentException; sources with no case, such as FRAME, are skipped, and a table that
        /// was never built is stored as a null value.
        /// </summary>
        protected override void CreateSupportedTriggerHashTable()
        {
            for (int i = 0; i < m_supportedTriggers.Length; i++)
            {
                switch (m_supportedTriggers[i])
                {
                    case TriggerSource.RF:  // Magnitude/Relative Level V->F PI
                    case TriggerSource.RF_WB:  // Magnitude/Relative Level V->F WB
                        // RF and RF_WB share the same receiver magnitude table instance.
                        m_HashTable.Add(m_supportedTriggers[i], m_receiverMagnitudeTriggerCapabilities);
                        break;
                    case TriggerSource.FREERUN:
                        // Free-run gets a fresh empty table, so it carries no flags or limits.
                        m_HashTable.Add(m_supportedTriggers[i], new Hashtable());
                        break;
                    case TriggerSource.LINE:
                        m_HashTable.Add(m_supportedTriggers[i], m_lineTriggerCapabilities);
                        break;
                    case TriggerSource.EXTERNAL:
                    case TriggerSource.EXTERNAL2:
                        // Both external inputs share one table reference.
                        m_HashTable.Add(m_supportedTriggers[i], m_receiverExternalTriggerCapabilities);
                        break;
                    case TriggerSource.IFPOWER:
                        // This value is null when the acquisition trigger was missing or the DIF
                        // test in CreateTriggerCapabilitiesTables failed.
                        m_HashTable.Add(m_supportedTriggers[i], m_magnitudeTriggerCapabilities);
                        break;
                    case TriggerSource.PERIOD:
                        m_HashTable.Add(m_supportedTriggers[i], m_periodTriggerCapabilities);
                        break;
                    case TriggerSource.RFRELATIVE:  // Relative Level PI
                        m_HashTable.Add(m_supportedTriggers[i], m_relativeLevelTriggerCapabilities);
                        break;

                    case TriggerSource.INTERNAL:
                        // This value is null if no receiver trigger was bound, even when a
                        // subclass listed INTERNAL because a signal-generator trigger exists.
                        m_HashTable.Add(m_supportedTriggers[i], m_internalTriggerCapabilities);
                        break;
                    case TriggerSource.FMT:
                        m_HashTable.Add(m_supportedTriggers[i], m_fmtTriggerCapabilities);
                        break;
                }
            }
        }
        #endregion private Members
    }
}
