// Stand-in for the host framework: the types of namespace Agilent.Physics.NativeWrapper that src/ uses, only the members it calls.
// Plain stand-ins: they keep what they are given and do no instrument work.
#pragma warning disable
namespace Agilent.Physics.NativeWrapper
{
    /// <summary>
    /// The framework's register-key table: each key is the name of its register (or of a field
    /// of one), so a latch made from a key finds its model latch by name (see HADS.Latch).
    /// </summary>
    public partial class LatchKey
    {
        public const string ADR_DIAG_ADC_STATUS_CHANNEL_3 = "ADR_DIAG_ADC_STATUS_CHANNEL_3";
        public const string ADR_DIAG_ADC_STATUS_CHANNEL_4 = "ADR_DIAG_ADC_STATUS_CHANNEL_4";
        public const string ADR_DIAG_ADC_STATUS_CHANNEL_5 = "ADR_DIAG_ADC_STATUS_CHANNEL_5";
        public const string ADR_REFDB_INTERRUPT_PENDING_STATUS = "ADR_REFDB_INTERRUPT_PENDING_STATUS";
        public const string ADR_REFDB_SRQ_STATUS = "ADR_REFDB_SRQ_STATUS";
        public const string ADR_REFDB_INTERRUPT_ENABLE_MASK = "ADR_REFDB_INTERRUPT_ENABLE_MASK";
        public const string ADR_REFDB_SRQ_ENABLE_MASK = "ADR_REFDB_SRQ_ENABLE_MASK";
        public const string ADR_REFDB_INTERRUPT_PENDING_MASK = "ADR_REFDB_INTERRUPT_PENDING_MASK";
        public const string ADR_REFDB_REAL_TIME_STATUS = "ADR_REFDB_REAL_TIME_STATUS";
        public const string ADR_REFDB_2400MPLL_DISABLE_LATCH = "ADR_REFDB_2400MPLL_DISABLE_LATCH";
        public const string DISABLE_LATCH_VALUE = "DISABLE_LATCH_VALUE";
        public const string ADR_REFDB_DAC53204_LATCH_CTRL = "ADR_REFDB_DAC53204_LATCH_CTRL";
        public const string LO_2400MHZ_PLL_DAC_CONTROL_DISABLE_PLL_STEERING = "LO_2400MHZ_PLL_DAC_CONTROL_DISABLE_PLL_STEERING";
        public const string ADR_REFDB_DACLTC1665_LATCH_117_112_300_MHZ_NLTL_ALC = "ADR_REFDB_DACLTC1665_LATCH_117_112_300_MHZ_NLTL_ALC";
        public const string ADR_REFDB_DACLTC1665_LATCH_117_112_2400_MHZ_NLTL_LEVEL = "ADR_REFDB_DACLTC1665_LATCH_117_112_2400_MHZ_NLTL_LEVEL";
        public const string ADR_REFDB_DACLTC1665_LATCH_117_112_2400_MHZ_VCO_CONTROL = "ADR_REFDB_DACLTC1665_LATCH_117_112_2400_MHZ_VCO_CONTROL";
        public const string ADR_REFDB_2400MLOAMPONLATCH = "ADR_REFDB_2400MLOAMPONLATCH";
        public const string ADR_REFDB_2400MLOPUTONSWLATCH = "ADR_REFDB_2400MLOPUTONSWLATCH";
        public const string ADR_486621937_RAM_STATUS_REG_127_120_CPLD_REV = "ADR_486621937_RAM_STATUS_REG_127_120_CPLD_REV";
        public const string CPLD_REF_CODE_VERSION_REF = "CPLD_REF_CODE_VERSION_REF";
        public const string ADR_REFDB_2400MVQ = "ADR_REFDB_2400MVQ";
        public const string ADR_REFDB_EEPROM_PERFORMANCE_FAULT_DETECTIVE = "ADR_REFDB_EEPROM_PERFORMANCE_FAULT_DETECTIVE";
        public const string ADR_REFDB_EEPROM_POTS_ADJUST = "ADR_REFDB_EEPROM_POTS_ADJUST";
        public const string ADR_REFDB_EEPROM_LO_PHASE_DET_SENSE = "ADR_REFDB_EEPROM_LO_PHASE_DET_SENSE";
    }

}
