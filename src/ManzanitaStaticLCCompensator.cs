/*
 * Exposes static LC compensation as its own compensator: CompensationState reads and writes
 * StaticLCCompensationState on the shared ManzanitaCoefficientsCompensator obtained in Bind.
 */
using System;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    /// <summary>Static LC compensator for Manzanita ADC.</summary>
    [CompensatorTypeAttribute(CompensatorAttributeType.CompensatorType.AdcCompensator, CompensatorAttributeType.CompensatorImplementationType.HardwareCompensation)]
    public class ManzanitaStaticLCCompensator : Compensator
    {
        private ManzanitaCoefficientsCompensator m_coeffCompensator = null;

        public override Boolean CompensationState
        {
            get
            {
                return m_coeffCompensator.StaticLCCompensationState;
            }
            set
            {
                m_coeffCompensator.StaticLCCompensationState = value;
            }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            // The field stays null until this lookup, and the as-cast yields null on a type
            // mismatch, so Bind must run before CompensationState is used.
            m_coeffCompensator = hwMgr.GetHardware("ManzanitaCoefficientsCompensator") as ManzanitaCoefficientsCompensator;
        }
    }
}
