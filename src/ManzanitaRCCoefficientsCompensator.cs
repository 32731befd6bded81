/*
 * Exposes RC compensation as a separate compensator whose CompensationState forwards to the
 * RCCompensationState flag on the shared ManzanitaCoefficientsCompensator, located by name in
 * Bind.
 */
using System;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    /// <summary>RC coefficients compensator for Manzanita ADC.</summary>
    [CompensatorTypeAttribute(CompensatorAttributeType.CompensatorType.AdcCompensator, CompensatorAttributeType.CompensatorImplementationType.HardwareCompensation)]
    public class ManzanitaRCCoefficientsCompensator : Compensator
    {
        private ManzanitaCoefficientsCompensator m_coeffCompensator = null;

        public override Boolean CompensationState
        {
            get
            {
                return m_coeffCompensator.RCCompensationState;
            }
            set
            {
                m_coeffCompensator.RCCompensationState = value;
            }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            // Until Bind runs, or if the lookup yields another type, the field is null, so
            // CompensationState must not be touched before Bind.
            m_coeffCompensator = hwMgr.GetHardware("ManzanitaCoefficientsCompensator") as ManzanitaCoefficientsCompensator;
        }
    }
}
