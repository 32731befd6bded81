/*
 * Extends the FeldsparIQ trigger container for WBIQ. Bind reads the path model options and
 * publishes one or two supported DIF names. CreateSupportedTriggerSources sizes the source array
 * from the FT1 and FT2 options before the base class fills it, then adds HardwareCal and, when
 * either option is present, Table.
 */
using System;
using Agilent.Physics;
using PhysicsLib = Agilent.Physics.NativeWrapper;
using HADS;

namespace HADS
{
	/// <summary>
	/// WBIQ logical triggering container.
	/// </summary>
	public class WBIQTriggerCapabilitiesContainer : FeldsparIQTriggerCapabilitiesContainer
	{
        #region public methods

		public WBIQTriggerCapabilitiesContainer()
		{}

        public override void Bind(HardwareManager hwMgr)
        {
			int numDIFs = 1;

            base.Bind(hwMgr);

			// CreateSupportedTriggerSources reads this field, so Bind must run before that step.
			m_pathModelOptions = PathModelOptions.Instance;

			if (m_pathModelOptions.IsOption("B1Y"))
			{
				numDIFs++;
			}

			// With the B1Y option the list is {"WBDIF", "WBDIF_Extended"}; without it, just
			// {"WBDIF"}.
			m_supportedDIFs = new string[numDIFs];
			m_supportedDIFs[0] = "WBDIF";
			if (numDIFs > 1)
			{
				m_supportedDIFs[1] = "WBDIF_Extended";
			}

			m_HashTable.Add("SupportedDIFs",m_supportedDIFs);
        }

        #endregion
        
        #region protected methods

        protected override void CreateSupportedTriggerSources()
        {
            int numTriggers = 7;
			bool hasTable = m_pathModelOptions.IsOption("FT1") || 
				m_pathModelOptions.IsOption("FT2");

			if (hasTable)
			{
				numTriggers = 8;
			}

			// The array is allocated here, before the base call, so the base fills this 7- or
			// 8-slot array rather than one of its own size.
			m_supportedTriggers = (TriggerSource[]) Array.CreateInstance(typeof(TriggerSource),numTriggers);

            base.CreateSupportedTriggerSources();

            // Slot 6 is set after the base call, so it replaces whatever the base placed there.
            m_supportedTriggers[6] = TriggerSource.HardwareCal;

			if (hasTable)
			{
	            m_supportedTriggers[7] = TriggerSource.Table;
			}
		}
        #endregion

		#region protected members

		protected PathModelOptions m_pathModelOptions;
		#endregion
	}
}
