/*
 * Enumerations for correction: whether compensation runs in hardware or software, which
 * compensation list is meant, and which flatness correction data set applies.
 */
namespace HADS
{
    public enum CompensatorListImplementationTypes
    {
        HardwareCompensation,
        SoftwareCompensation,
    }

    public enum CompensatorListTypes
    {
        RFCompensation,
        IFCompensation,
        GainCompensation,
        DelayCompensation,
        TransformCompensation,
        ExternalMixCompensation,
        AdcCompensation,
        ExternalUsbPreampCompensation,
        /// <summary>
        /// AllCompensation takes the value 8, one past the last single list type.
        /// </summary>
        AllCompensation,
    }

    public enum FlatnessCorrFactors
    {
        ReferenceData,
        RelativeData,
        PortData,
        CouplingData,
        RFPreselThruPathData,
        RFPreselRefEAttenData,
        RFPreselRelEAttenData,
        RFPreselRBandCompensationData,
        IFPath,
        SecondaryReferenceData,
        SecondaryRelativeData,
    }
}
