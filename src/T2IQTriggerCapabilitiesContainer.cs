/*
 * Non-swept T2 variant that declares DIF10 and DIF25 and builds a seven- or eight-entry source
 * list on top of the six entries the base writes.
 */
using System;

namespace HADS
{
    /// <summary>
    /// Summary description for T2IQTriggerCapabilitiesContainer.
    /// </summary>
    public class T2IQTriggerCapabilitiesContainer : FeldsparIQTriggerCapabilitiesContainer
    {
        #region public Methods

        public T2IQTriggerCapabilitiesContainer()
        {
            // T2 Non-swept feldspar supports both DIF10 and DIF25
            m_supportedDIFs = new string[2];
            m_supportedDIFs[0] = "DIF10";
            m_supportedDIFs[1] = "DIF25";
            this.m_HashTable.Add("SupportedDIFs", m_supportedDIFs);
        }

        #endregion public Methods

        #region protected Members

        protected override void CreateSupportedTriggerSources()
        {
            // The size is eight only when a signal-generator trigger was bound, which leaves slot
            // 7 for INTERNAL.
            int triggers = (m_SigGenTrigger != null) ? 8 : 7;

            m_supportedTriggers = (Agilent.Physics.TriggerSource[])Array.CreateInstance(typeof(Agilent.Physics.TriggerSource), triggers);

            base.CreateSupportedTriggerSources();

            // Overwrites the LINE entry the base wrote at slot 5, so LINE is not offered here;
            // IFPOWER gets the magnitude table, which exists when the acquisition trigger is bound
            // because DIF10 is listed first.
            m_supportedTriggers[5] = Agilent.Physics.TriggerSource.IFPOWER;
            m_supportedTriggers[6] = Agilent.Physics.TriggerSource.RF_WB;
            if (m_SigGenTrigger != null)
            {
                m_supportedTriggers[7] = Agilent.Physics.TriggerSource.INTERNAL;
            }
        }
        #endregion protected Members
    }
}
