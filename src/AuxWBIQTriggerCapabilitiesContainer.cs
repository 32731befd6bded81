/*
 * Publishes the trigger capabilities of the AuxWBDIF input as nested hashtables in the inherited
 * m_HashTable. Bind looks up the AuxWBDIFTrigger and HWCapabilitiesContainer objects and stores
 * the list of supported DIF names. Init must follow: it derives the entry name, builds the OFF,
 * EXT1 and VIDEO source list, fills one capability table per source from the trigger's limits,
 * keys those tables by TriggerSource and then registers the container with
 * HWCapabilitiesContainer. Hashtable.Add throws on an existing key, so Bind and Init can each run
 * only once per instance.
 */
namespace HADS
{
    using System; 
    using System.Collections;  
    using Agilent.Physics;
    using Agilent.Physics.Utility;
    using HADS.SigAcq;
    

    /// <summary>
    /// Class for the Source Trigger Capabilities Container
    /// </summary>
    /// <remarks>
    /// Holds all the 
    /// External trigger specifications 
    /// Video trigger specifications
    /// </remarks>
    public class AuxWBIQTriggerCapabilitiesContainer : TriggerCapabilitiesContainer
    {
        /// <summary>
        /// Keys are capability names such as LevelMin, and values are bools or limits read from
        /// m_AuxWBDIFTrigger. Both tables stay null if the trigger was not found in Bind.
        /// </summary>
        protected Hashtable m_videoTriggerCapabilities; 
        protected Hashtable m_externalTriggerCapabilities;
        
        protected AuxWBDIFTrigger m_AuxWBDIFTrigger;
        protected HWCapabilitiesContainer m_hwCapability;

		protected string[] m_supportedDIFs; //All the DIF names these trigger caps are supported for

        #region Bind and Init
        /// <summary>
        /// Bind to required hardware entities
        /// </summary>
        /// <param name="hwMgr">Hardware Manager reference</param>
        public override void Bind(HardwareManager hwMgr)
        {
            // Length of m_supportedDIFs; it must match the number of names assigned below.
            const int size = 1;
            base.Bind(hwMgr);
            m_AuxWBDIFTrigger = hwMgr.GetHardware("AuxWBDIFTrigger") as AuxWBDIFTrigger;
            m_hwCapability = hwMgr.GetHardware("HWCapabilitiesContainer") as HWCapabilitiesContainer;

			//declare an array large enough to hold all DIFs for which we are supporting these trigger capabilities and fill it in

			m_supportedDIFs = new string[size];

			m_supportedDIFs[0] = "AuxWBDIF";

			// The array itself is stored, so later changes to its elements show through the table.
			m_HashTable.Add("SupportedDIFs", m_supportedDIFs);

        }

        /// <summary>
        /// Initializes the Trigger Capabilities Container
        /// </summary>
        public override void Init()
        {
            //Parses the name  AcqSystemName_AcqBlockName_AcqPortNumber
            int iLoc = this.Name.IndexOf("_");
            // Everything before the first underscore is kept, so Sys_Block_1 gives Sys. A name
            // without an underscore makes IndexOf return -1, and Remove then throws
            // ArgumentOutOfRangeException.
            string s = this.Name.Remove(iLoc);
            m_HashTable.Add("Name", s);

            // The source list and the per-source tables must exist before
            // CreateSupportedTriggerHashTable reads them. Registration with m_hwCapability comes
            // after the table is filled.
            CreateSupportedTriggerSources();
            CreateTriggerCapabilitiesTables();
            CreateSupportedTriggerHashTable();
            m_hwCapability.AddTriggerCapabilities(this);


        }
        #endregion
        #region Create Trigger Capabilities

        /// <summary>
        /// Creates the supported trigger sources.
        /// </summary>
        protected override void CreateSupportedTriggerSources()
        {
            const int size = 3; //Trigger Off, Ext1, and Video   
            // Equivalent to new TriggerSource[3].
            m_supportedTriggers = (TriggerSource[])Array.CreateInstance(typeof(TriggerSource), size); 
            m_supportedTriggers[0] = TriggerSource.OFF; 
            m_supportedTriggers[1] = TriggerSource.EXT1;    
            m_supportedTriggers[2] = TriggerSource.VIDEO;  
        }

   
        /// <summary>
        /// Creates the trigger capabilities tables.
        /// </summary>
        protected override void CreateTriggerCapabilitiesTables()
        {
            // Without the trigger hardware neither table is built, and the EXT1 and VIDEO keys
            // later map to null.
            if (m_AuxWBDIFTrigger != null)
            {            
                m_externalTriggerCapabilities = new Hashtable();
                
                m_externalTriggerCapabilities.Add("LevelSupported", true);
                // The external table uses the Ext level range, while the video table below uses
                // LevelMin and LevelMax. Delay and holdoff limits are shared by both tables.
                m_externalTriggerCapabilities.Add("LevelMin", m_AuxWBDIFTrigger.ExtLevelMin);
                m_externalTriggerCapabilities.Add("LevelMax", m_AuxWBDIFTrigger.ExtLevelMax);
                m_externalTriggerCapabilities.Add("DelaySupported", true);
                m_externalTriggerCapabilities.Add("DelayMin", m_AuxWBDIFTrigger.DelayMinSecs);
                m_externalTriggerCapabilities.Add("DelayMax", m_AuxWBDIFTrigger.DelayMaxSecs);
                m_externalTriggerCapabilities.Add("SlopeSupported", true);
                m_externalTriggerCapabilities.Add("HoldoffSupported", true);
                m_externalTriggerCapabilities.Add("HoldoffMin", m_AuxWBDIFTrigger.HoldoffMinSecs);
                m_externalTriggerCapabilities.Add("HoldoffMax", m_AuxWBDIFTrigger.HoldoffMaxSecs);
                // Capabilities marked unsupported carry no min or max entries.
                m_externalTriggerCapabilities.Add("GlitchMaskSupported", false);
                m_externalTriggerCapabilities.Add("PeriodSupported", false);
                          
                m_videoTriggerCapabilities = new Hashtable();
                
                m_videoTriggerCapabilities.Add("LevelSupported", true);
                m_videoTriggerCapabilities.Add("LevelMin", m_AuxWBDIFTrigger.LevelMin);
                m_videoTriggerCapabilities.Add("LevelMax", m_AuxWBDIFTrigger.LevelMax);
                m_videoTriggerCapabilities.Add("DelaySupported", true);
                m_videoTriggerCapabilities.Add("DelayMin", m_AuxWBDIFTrigger.DelayMinSecs);
                m_videoTriggerCapabilities.Add("DelayMax", m_AuxWBDIFTrigger.DelayMaxSecs);
                m_videoTriggerCapabilities.Add("SlopeSupported", true);
                m_videoTriggerCapabilities.Add("HoldoffSupported", true);
                m_videoTriggerCapabilities.Add("HoldoffMin", m_AuxWBDIFTrigger.HoldoffMinSecs);
                m_videoTriggerCapabilities.Add("HoldoffMax", m_AuxWBDIFTrigger.HoldoffMaxSecs);
                // Only the video table supports a glitch mask, and its limits are taken from the
                // holdoff limits.
                m_videoTriggerCapabilities.Add("GlitchMaskSupported", true);
                m_videoTriggerCapabilities.Add("GlitchMaskMin", m_AuxWBDIFTrigger.HoldoffMinSecs);
                m_videoTriggerCapabilities.Add("GlitchMaskMax", m_AuxWBDIFTrigger.HoldoffMaxSecs);
                m_videoTriggerCapabilities.Add("PeriodSupported", false);
                
            }    
        }
 

        /// <summary>
        /// Creates the supported trigger hash table.
        /// </summary>
        protected override void CreateSupportedTriggerHashTable()
        {
            // Each source becomes a TriggerSource key, so a repeated source would make Add throw.
            // A source with no case here is skipped.
            for (int i = 0; i < m_supportedTriggers.Length; i++)
            {
                switch (m_supportedTriggers[i]) //add the source trigger table to the hashtable
                {
                    case TriggerSource.OFF:
                        // OFF gets an empty table rather than null, so a lookup for it succeeds
                        // but finds no capability keys.
                        m_HashTable.Add(m_supportedTriggers[i], new Hashtable());
                        break;

                    case TriggerSource.EXT1:
                        m_HashTable.Add(m_supportedTriggers[i], m_externalTriggerCapabilities);
                        break;

                    case TriggerSource.VIDEO:
                        m_HashTable.Add(m_supportedTriggers[i], m_videoTriggerCapabilities);
                        break;

                }
            }

        }

        #endregion
    }
}
