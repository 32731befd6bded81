/*
 * Builds the capability description for the Toronado trigger hardware. Bind looks up the
 * ToronadoTrigger and HWCapabilitiesContainer through the hardware manager. Init then names the
 * container, lists the supported trigger sources, and fills one Hashtable of feature flags and
 * limits per trigger kind. It maps each source to its table in the shared m_HashTable and
 * registers the finished container with the HWCapabilitiesContainer. Bind must run before Init,
 * since Init uses both looked-up objects; the constructor has already put the supported DIF names
 * into m_HashTable.
 */
using System;
using System.Collections;
using Agilent.Physics;
using HADS.SigAcq;
using PhysicsLib = Agilent.Physics.NativeWrapper;

namespace HADS
{
	/// <summary>
	/// Toronado logical triggering container.
	/// </summary>
    public class ToronadoTriggerCapabilitiesContainer : TriggerCapabilitiesContainer
    {
        #region protected members

        /// <summary>
        /// Each table is keyed by strings such as "DelayMin" or "LevelSupported", and one table may
        /// be shared by several trigger sources.
        /// </summary>
        protected Hashtable m_frameTriggerCapabilities;
        protected Hashtable m_externalTriggerCapabilities;
        protected Hashtable m_magnitudeTriggerCapabilities;
        /// <summary>
        /// No entries are ever added to the free-run table, so Free maps to an empty Hashtable.
        /// </summary>
        protected Hashtable m_freeRunTriggerCapabilities;
        protected Hashtable m_levelTriggerCapabilities;
        protected Hashtable m_lineTriggerCapabilities;

        /// <summary>
        /// This is null when the object returned for "ToronadoTrigger" is not a ToronadoTrigger,
        /// because of the as cast; the table-building step then leaves every table empty.
        /// </summary>
        protected ToronadoTrigger m_ToronadoTrigger;
        /// <summary>
        /// Init calls AddTriggerCapabilities on this, so it must be non-null by then.
        /// </summary>
        protected HWCapabilitiesContainer m_hwCapability;

        #endregion

        #region protected methods

        /// <summary>
        /// External1 and External2 both appear here and later map to the same external table.
        /// </summary>
        protected override void CreateSupportedTriggerSources()
        {
            m_supportedTriggers = (TriggerSource[])Array.CreateInstance(typeof(TriggerSource), 8);
            m_supportedTriggers[0] = TriggerSource.Free;
            m_supportedTriggers[1] = TriggerSource.External2;
            m_supportedTriggers[2] = TriggerSource.External1;
            m_supportedTriggers[3] = TriggerSource.Frame;
            m_supportedTriggers[4] = TriggerSource.Video;
            m_supportedTriggers[5] = TriggerSource.TimeQualifiedLine;
            m_supportedTriggers[6] = TriggerSource.ExternalPlus7V;
            m_supportedTriggers[7] = TriggerSource.Line;
        }

        /// <summary>
        /// All six tables are created before the null check, so the mapping step always gets
        /// non-null, possibly empty, tables.
        /// </summary>
        protected override void CreateTriggerCapabilitiesTables()
        {
            m_frameTriggerCapabilities = new Hashtable();
            m_externalTriggerCapabilities = new Hashtable();
            m_magnitudeTriggerCapabilities = new Hashtable();
            m_freeRunTriggerCapabilities = new Hashtable(); 
            m_levelTriggerCapabilities = new Hashtable(); 
            m_lineTriggerCapabilities = new Hashtable();

            if (m_ToronadoTrigger != null)
            {

                // EXTERNAL
                m_externalTriggerCapabilities.Add("LevelSupported", true);
                m_externalTriggerCapabilities.Add("DelaySupported", true);
                m_externalTriggerCapabilities.Add("SlopeSupported", true);
                m_externalTriggerCapabilities.Add("HoldoffSupported", true);
                m_externalTriggerCapabilities.Add("GlitchMaskSupported", true);
                m_externalTriggerCapabilities.Add("PeriodSupported", true);
                // Delay, holdoff and glitch-mask ranges are copied from the same ToronadoTrigger
                // properties into the external, magnitude, level and line tables. Only the level
                // range differs by source.
                m_externalTriggerCapabilities.Add("DelayMin", m_ToronadoTrigger.DelayMin);
                m_externalTriggerCapabilities.Add("DelayMax", m_ToronadoTrigger.DelayMax);
                m_externalTriggerCapabilities.Add("LevelMin", m_ToronadoTrigger.ExtLevelMin);
                m_externalTriggerCapabilities.Add("LevelMax", m_ToronadoTrigger.ExtLevelMax);
                m_externalTriggerCapabilities.Add("HoldoffMin", m_ToronadoTrigger.HoldoffMin);
                m_externalTriggerCapabilities.Add("HoldoffMax", m_ToronadoTrigger.HoldoffMax);
                m_externalTriggerCapabilities.Add("GlitchMaskMin", m_ToronadoTrigger.GlitchMaskMin);
                m_externalTriggerCapabilities.Add("GlitchMaskMax", m_ToronadoTrigger.GlitchMaskMax);

                // MAG BURST
                m_magnitudeTriggerCapabilities.Add("LevelSupported", true);
                m_magnitudeTriggerCapabilities.Add("DelaySupported", true);
                m_magnitudeTriggerCapabilities.Add("SlopeSupported", true);
                m_magnitudeTriggerCapabilities.Add("HoldoffSupported", true);
                m_magnitudeTriggerCapabilities.Add("GlitchMaskSupported", true);
                m_magnitudeTriggerCapabilities.Add("PeriodSupported", true);
                m_magnitudeTriggerCapabilities.Add("DelayMin", m_ToronadoTrigger.DelayMin);
                m_magnitudeTriggerCapabilities.Add("DelayMax", m_ToronadoTrigger.DelayMax);
                // The magnitude table matches the external table except that its level range comes
                // from the RF burst limits.
                m_magnitudeTriggerCapabilities.Add("LevelMin", m_ToronadoTrigger.RFBurstLevelMin);
                m_magnitudeTriggerCapabilities.Add("LevelMax", m_ToronadoTrigger.RFBurstLevelMax);
                m_magnitudeTriggerCapabilities.Add("HoldoffMin", m_ToronadoTrigger.HoldoffMin);
                m_magnitudeTriggerCapabilities.Add("HoldoffMax", m_ToronadoTrigger.HoldoffMax);
                m_magnitudeTriggerCapabilities.Add("GlitchMaskMin", m_ToronadoTrigger.GlitchMaskMin);
                m_magnitudeTriggerCapabilities.Add("GlitchMaskMax", m_ToronadoTrigger.GlitchMaskMax);

                // LEVEL
                m_levelTriggerCapabilities.Add("LevelSupported", true);
                m_levelTriggerCapabilities.Add("DelaySupported", true);
                m_levelTriggerCapabilities.Add("SlopeSupported", true);
                m_levelTriggerCapabilities.Add("HoldoffSupported", true);
                m_levelTriggerCapabilities.Add("GlitchMaskSupported", true);
                m_levelTriggerCapabilities.Add("PeriodSupported", true);
                m_levelTriggerCapabilities.Add("DelayMin", m_ToronadoTrigger.DelayMin);
                m_levelTriggerCapabilities.Add("DelayMax", m_ToronadoTrigger.DelayMax);
                // The level table uses the general LevelMin and LevelMax, and serves every source
                // that reaches the default branch of the mapping switch.
                m_levelTriggerCapabilities.Add("LevelMin", m_ToronadoTrigger.LevelMin);
                m_levelTriggerCapabilities.Add("LevelMax", m_ToronadoTrigger.LevelMax);
                m_levelTriggerCapabilities.Add("HoldoffMin", m_ToronadoTrigger.HoldoffMin);
                m_levelTriggerCapabilities.Add("HoldoffMax", m_ToronadoTrigger.HoldoffMax);
                m_levelTriggerCapabilities.Add("GlitchMaskMin", m_ToronadoTrigger.GlitchMaskMin);
                m_levelTriggerCapabilities.Add("GlitchMaskMax", m_ToronadoTrigger.GlitchMaskMax);

                // LINE
                m_lineTriggerCapabilities.Add("LevelSupported", false);
                // The line table has no LevelMin or LevelMax keys, so readers should check
                // LevelSupported before reading level limits, or they get null from the Hashtable
                // indexer.
                m_lineTriggerCapabilities.Add("DelaySupported", true);
                m_lineTriggerCapabilities.Add("SlopeSupported", true);
                m_lineTriggerCapabilities.Add("HoldoffSupported", true);
                m_lineTriggerCapabilities.Add("GlitchMaskSupported", true);
                m_lineTriggerCapabilities.Add("PeriodSupported", false);
                m_lineTriggerCapabilities.Add("DelayMin", m_ToronadoTrigger.DelayMin);
                m_lineTriggerCapabilities.Add("DelayMax", m_ToronadoTrigger.DelayMax);
                m_lineTriggerCapabilities.Add("HoldoffMin", m_ToronadoTrigger.HoldoffMin);
                m_lineTriggerCapabilities.Add("HoldoffMax", m_ToronadoTrigger.HoldoffMax);
                m_lineTriggerCapabilities.Add("GlitchMaskMin", m_ToronadoTrigger.GlitchMaskMin);
                m_lineTriggerCapabilities.Add("GlitchMaskMax", m_ToronadoTrigger.GlitchMaskMax);
                
                // FRAME
                m_frameTriggerCapabilities.Add("PeriodMax", m_ToronadoTrigger.PeriodMax);
                m_frameTriggerCapabilities.Add("PeriodMin", m_ToronadoTrigger.PeriodMin);
                m_frameTriggerCapabilities.Add("OffsetMax", m_ToronadoTrigger.OffsetMax);
                m_frameTriggerCapabilities.Add("OffsetMin", m_ToronadoTrigger.OffsetMin);
            }
        }

        /// <summary>
        /// Each TriggerSource enum value becomes a key in m_HashTable, next to the string keys
        /// "Name" and "SupportedDIFs". Hashtable.Add throws if a source is listed twice, so
        /// m_supportedTriggers must hold no duplicates.
        /// </summary>
        protected override void CreateSupportedTriggerHashTable()
        {
            for (int i = 0; i < m_supportedTriggers.Length; i++)
            {
                switch (m_supportedTriggers[i])
                {
                    case TriggerSource.Free:
                        m_HashTable.Add(m_supportedTriggers[i], m_freeRunTriggerCapabilities);
                        break;
                    case TriggerSource.Frame:
                        m_HashTable.Add(m_supportedTriggers[i], m_frameTriggerCapabilities);
                        break;
                    case TriggerSource.Line:
                        m_HashTable.Add(m_supportedTriggers[i], m_lineTriggerCapabilities);
                        break;
                    case TriggerSource.External1:
                    case TriggerSource.External2:
                        // External1 and External2 receive the same Hashtable instance, so changing
                        // one source's capabilities changes both.
                        m_HashTable.Add(m_supportedTriggers[i], m_externalTriggerCapabilities);
                        break;
                    case TriggerSource.Video:
                        m_HashTable.Add(m_supportedTriggers[i], m_magnitudeTriggerCapabilities);
                        break;
                    // With the Toronado list, TimeQualifiedLine and ExternalPlus7V land here and
                    // share the level table. Any source added later without its own case also
                    // falls through to it.
                    default:
                        m_HashTable.Add(m_supportedTriggers[i], m_levelTriggerCapabilities );
                        break;
                }
            }
        }

        #endregion

        #region public methods

        /// <summary>
        /// m_HashTable already exists here because the base constructor runs first and creates it.
        /// </summary>
        public ToronadoTriggerCapabilitiesContainer()
        {
            string[] DIFs = {"ToronadoNominalIQ","SweptToronado"};
            m_HashTable.Add("SupportedDIFs",DIFs);
        }

        public override void Bind(HardwareManager hwMgr)
        {
            // The base Bind is empty; the real work is the two lookups below.
            base.Bind(hwMgr);

            m_ToronadoTrigger = hwMgr.GetHardware("ToronadoTrigger") as ToronadoTrigger;
            m_hwCapability = hwMgr.GetHardware("HWCapabilitiesContainer") as HWCapabilitiesContainer;
        }

        public override void Init()
        {
            // Name must contain an underscore, otherwise IndexOf returns -1 and Remove throws. For
            // a name such as "Abc_Def_2", Remove keeps "Abc".
            int iPos = this.Name.IndexOf("_");
            string name = this.Name.Remove(iPos);
            // A second call to Init would throw here, since Hashtable.Add rejects the existing
            // "Name" key.
            m_HashTable.Add("Name",name);
            // The order is required: the tables must exist before the mapping step reads
            // m_supportedTriggers and the per-kind tables.
            this.CreateSupportedTriggerSources();
            this.CreateTriggerCapabilitiesTables();
            this.CreateSupportedTriggerHashTable();
            // Registration happens last, so the HWCapabilitiesContainer receives a fully populated
            // container.
            m_hwCapability.AddTriggerCapabilities(this);
        }

        #endregion
    }
}
