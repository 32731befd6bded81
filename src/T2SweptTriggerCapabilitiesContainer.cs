/*
 * Swept T2 variant of the acquisition-trigger container that adds wideband relative-level
 * triggering when an RF burst trigger is bound. Bind adds that handle after the base ones. With it
 * present, the source list is replaced by nine fixed sources, a relative-level table is filled,
 * and after the base mapping the RFRELATIVE entry is pointed at that table. Without it, each step
 * falls back to the base behaviour, apart from creating an empty relative table.
 */
using Agilent.Physics;
using Agilent.Physics.HardwareServices;
using System;
using System.Collections;

namespace HADS
{
    /// <summary>
    /// Summary description for T2SweptTriggerCapabilitiesContainer.
    /// </summary>
    public class T2SweptTriggerCapabilitiesContainer : ToronadoTriggerCapabilitiesContainer
    {
        #region Fields
        protected Hashtable m_relativeTriggerCapabilities;
        protected RFBurstTrigger m_WBBurstTrigger;
        #endregion Fields

        #region public Methods

        public T2SweptTriggerCapabilitiesContainer()
        {
            // T2 Swept feldspar supports SweptT2
            string[] supportedDIFs = new string[1];
            supportedDIFs[0] = "SweptT2";
            // Indexer assignment sets or replaces the key, so this does not throw if an entry for
            // SupportedDIFs already exists.
            this.m_HashTable["SupportedDIFs"] = supportedDIFs;
        }
        #endregion public Methods

        #region protected Members

        public override void Bind(HardwareManager hwMgr)
        {
            // The base binding runs first, so the inherited hardware is resolved before the burst
            // trigger is added; that field is null when the hardware is absent.
            base.Bind(hwMgr);

            m_WBBurstTrigger = hwMgr.GetHardware("RFBurstTrigger") as RFBurstTrigger;
        }

        protected override void CreateSupportedTriggerSources()
        {
            // With the burst trigger present, this list fully replaces the base list rather than
            // extending it.
            if (m_WBBurstTrigger != null)
            {
                m_supportedTriggers = (TriggerSource[])Array.CreateInstance(typeof(TriggerSource), 9);
                m_supportedTriggers[0] = TriggerSource.FREERUN;
                m_supportedTriggers[1] = TriggerSource.EXTERNAL;
                m_supportedTriggers[2] = TriggerSource.EXTERNAL2;
                m_supportedTriggers[3] = TriggerSource.FRAME;
                m_supportedTriggers[4] = TriggerSource.IFPOWER;
                m_supportedTriggers[5] = TriggerSource.RF;
                m_supportedTriggers[6] = TriggerSource.OFFSET;
                m_supportedTriggers[7] = TriggerSource.RFRELATIVE;
                m_supportedTriggers[8] = TriggerSource.LINE;
            }
            else
            {
                base.CreateSupportedTriggerSources();
            }
        }

        protected override void CreateTriggerCapabilitiesTables()
        {
            base.CreateTriggerCapabilitiesTables();

            // Created unconditionally, so the field is never null after this runs, but the table
            // stays empty unless both triggers are present.
            m_relativeTriggerCapabilities = new Hashtable();

            if ((m_ToronadoTrigger != null) && (m_WBBurstTrigger != null))
            {
                // Receiver V->F Relative Magnitude Trigger Capabilities
                m_relativeTriggerCapabilities.Add("LevelSupported", true);
                m_relativeTriggerCapabilities.Add("LevelMin", -65);
                m_relativeTriggerCapabilities.Add("LevelMax", 5);

                m_relativeTriggerCapabilities.Add("DelaySupported", true);
                m_relativeTriggerCapabilities.Add("DelayMin", m_ToronadoTrigger.DelayMin);
                m_relativeTriggerCapabilities.Add("DelayMax", m_ToronadoTrigger.DelayMax);

                m_relativeTriggerCapabilities.Add("SlopeSupported", true);

                m_relativeTriggerCapabilities.Add("HoldoffSupported", true);
                m_relativeTriggerCapabilities.Add("HoldoffMin", m_ToronadoTrigger.HoldoffMin);
                m_relativeTriggerCapabilities.Add("HoldoffMax", m_ToronadoTrigger.HoldoffMax);

                m_relativeTriggerCapabilities.Add("GlitchMaskSupported", true);
                m_relativeTriggerCapabilities.Add("GlitchMaskMin", m_ToronadoTrigger.GlitchMaskMin);
                m_relativeTriggerCapabilities.Add("GlitchMaskMax", m_ToronadoTrigger.GlitchMaskMax);

                m_relativeTriggerCapabilities.Add("RelativeLevelSupported", true);
                m_relativeTriggerCapabilities.Add("RelativeLevelMin", -50);
                m_relativeTriggerCapabilities.Add("RelativeLevelMax", 0);
            }
        }

        protected override void CreateSupportedTriggerHashTable()
        {
            // The base mapping runs first; the indexer then replaces whatever it stored for
            // RFRELATIVE, where Add would throw if that key already exists.
            base.CreateSupportedTriggerHashTable();

            if (m_WBBurstTrigger != null)
            {
                m_HashTable[TriggerSource.RFRELATIVE] = m_relativeTriggerCapabilities;
            }
        }

        #endregion protected Members
    }
}
