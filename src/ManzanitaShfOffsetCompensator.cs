/*
 * Turns SHF offset compensation on or off through its own compensator: CompensationState maps
 * straight onto ShfOffsetCompensationState of the shared ManzanitaCoefficientsCompensator, fetched
 * in Bind.
 */
using System;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    /// <summary>SHF offset compensator for the Manzanita ADC.</summary>
    [CompensatorTypeAttribute(CompensatorAttributeType.CompensatorType.AdcCompensator, CompensatorAttributeType.CompensatorImplementationType.HardwareCompensation)]
    public class ManzanitaShfOffsetCompensator : Compensator
    {
        private ManzanitaCoefficientsCompensator m_coeffCompensator = null;

        public override Boolean CompensationState
        {
            get
            {
                return m_coeffCompensator.ShfOffsetCompensationState;
            }
            set
            {
                m_coeffCompensator.ShfOffsetCompensationState = value;
            }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            // This is the only place the field is set; the as-cast leaves it null for a missing or
            // mismatched item, so Bind must precede any CompensationState access.
            m_coeffCompensator = hwMgr.GetHardware("ManzanitaCoefficientsCompensator") as ManzanitaCoefficientsCompensator;
        }
    }
}
