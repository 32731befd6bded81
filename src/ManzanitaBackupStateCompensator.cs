/*
 * Reloads the Manzanita image from EEPROM each time the compensation state is set to true. Bind
 * must run first, because it looks up the image API that the setter uses. Setting the state to
 * false only records it. Setting it to true again repeats the load even when it was already true.
 */
using System;
using Agilent.Physics;
using Agilent.Physics.HardwareManager;
using Agilent.PhysicsServices.state;

namespace HADS
{
	[CompensatorTypeAttribute(CompensatorAttributeType.CompensatorType.AdcCompensator,
		CompensatorAttributeType.CompensatorImplementationType.HardwareCompensation)]
	public class ManzanitaBackupStateCompensator : Compensator
	{
		private ManzanitaImageApi m_ManzanitaImageApi;

		/// <summary>
		/// Initializes the backup state compensator.
		/// </summary>
        public ManzanitaBackupStateCompensator()
        {
			m_CompensationState = false;
        }

        /// <summary>
        /// Gets/sets the current compensation state.
        /// </summary>
        public override Boolean CompensationState
        {
            get
            {
                return m_CompensationState;
            }
			set
			{
				m_CompensationState = value;
				if (m_CompensationState)
				{
					m_ManzanitaImageApi.LoadImageFromEeprom();
				}
			}
        }

        /// <summary>
        /// Binds references to the hardware object.
        /// </summary>        
        public override void Bind(HardwareManager hwMgr)
        {
            // The as cast leaves the field null when the hardware manager has no matching entry or
            // the entry is of another type, and the setter uses it without a check.
            m_ManzanitaImageApi = hwMgr.GetHardware("ManzanitaImageApi") as ManzanitaImageApi;
        }
    }
}
