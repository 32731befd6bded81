/*
 * MB variant of the receiver-based container, whose DIF list holds only DIF40 and whose source
 * list grows with the optional hardware. It sizes the array, lets the base fill slots 0 to 5, then
 * appends INTERNAL and RFRELATIVE when their hardware is present, and RF_WB in every case.
 */
using Agilent.Physics;
using Agilent.Physics.HardwareServices;
using System;

namespace HADS
{
    /// <summary>
    /// Summary description for MBIQTriggerCapabilitiesContainer.
    /// </summary>
	public class MBIQTriggerCapabilitiesContainer : FeldsparIQTriggerCapabilitiesContainer
	{
        #region public Methods

        public MBIQTriggerCapabilitiesContainer()
        {
            // MB option supports DIF40
            m_supportedDIFs = new string[1];
            m_supportedDIFs[0] = "DIF40";
            // The array is stored by reference, so later changes to m_supportedDIFs show through
            // this entry.
            this.m_HashTable.Add("SupportedDIFs", m_supportedDIFs);
        }

        #endregion public Methods

        #region protected Members

        protected override void CreateSupportedTriggerSources()
        {
            bool wbHardware = (m_WBBurstTrigger != null);
            bool siggenTrigger = (m_SigGenTrigger != null);

            // Six because the base fills slots 0 to 5; with both burst and signal-generator
            // triggers the size is 6+1+1+1 = 9, and with neither it is 7, with RF_WB at slot 6.
            int nextIndex = 6;   // Remember index of next supported trigger
            int triggers = nextIndex;
            if (wbHardware)
            {
                triggers++;
            }
            if (siggenTrigger)
            {
                triggers++;
            }
            triggers++;     // Add one more for RF_WB

            // The array must be allocated before the base call, which writes into it.
            m_supportedTriggers = (TriggerSource[])Array.CreateInstance(typeof(TriggerSource), triggers);

            base.CreateSupportedTriggerSources();

            // Add addition trigger sources
            if (siggenTrigger)
            {
                m_supportedTriggers[nextIndex++] = TriggerSource.INTERNAL;
            }
            if (wbHardware)
            {
                m_supportedTriggers[nextIndex++] = TriggerSource.RFRELATIVE;
            }
            m_supportedTriggers[nextIndex++] = TriggerSource.RF_WB;
        }
        #endregion protected Members
	}
}
