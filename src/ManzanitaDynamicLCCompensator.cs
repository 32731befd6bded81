/*
 * Exposes dynamic LC compensation as its own compensator: CompensationState reads and writes the
 * DynamicLCCompensationState flag of the shared ManzanitaCoefficientsCompensator that Bind fetches
 * by name.
 */
using System;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    /// <summary>Dynamic LC compensator for Manzanita ADC.</summary>
    [CompensatorTypeAttribute(CompensatorAttributeType.CompensatorType.AdcCompensator, CompensatorAttributeType.CompensatorImplementationType.HardwareCompensation)]
    public class ManzanitaDynamicLCCompensator : Compensator
    {
        private ManzanitaCoefficientsCompensator m_coeffCompensator = null;

        public override Boolean CompensationState
        {
            get
            {
                return m_coeffCompensator.DynamicLCCompensationState;
            }
            set
            {
                m_coeffCompensator.DynamicLCCompensationState = value;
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
