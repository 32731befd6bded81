/*
 * Status enumerations for the PSoC controllers: run-state error codes, the ordered list of
 * power-up run states, and standard command error codes. Both error enums use Error_Okay as 0, the
 * default value.
 */
namespace HADS
{
    public enum PSoCRunStateErrorCodes
    {
        Error_Okay,
        No_D_Packet_Reply,
        No_MA_Packet_Reply,
        No_MD_Packet_Reply,
        Bias_Supply_Error,
        A_Bias_Supply_Error,
        Power_Status_Error,
        Manz_Power_State_Error,
        V6_Config_Failed,
        V6_No_Wake_Up,
        MD_Revision_Resistor_Error,
        Rev_Code_D_Error,
        Rev_Code_MA_Error,
        Rev_Code_MD_Error,
        Meas_Bias_A_Error,
        Meas_Bias_D_Error,
        Meas_Switcher_A_Error,
        Meas_Switcher_D_Error,
        Meas_Linear_A_Error,
        Meas_Linear_D_Error,
        Meas_Clock_Regs_A_Error,
        Switcher_No_Rise,
        Linear_No_Rise,
        Clock_Regs_No_Rise,
        Meas_Manz_LDO_MA_Error,
        Meas_Manz_LDO_MD_Error,
        Manz_LDO_No_Rise,
        No_V6_Packet_Reply,
        Switcher_Overvoltage,
        Linear_Overvoltage,
        Clock_Regs_Overvoltage,
        Manz_LDO_Overvoltage,
    }

    public enum PSoCRunStates
    {
        /// <summary>
        /// Values rise from 0 to 11 in declaration order, so a later state compares greater than an
        /// earlier one.
        /// </summary>
        PSoC_Bias_On,
        PSoCD_Networked,
        PSoCMA_Networked,
        All_PSoCs_Networked,
        Bias_Supplies_Good,
        Hot_Swaps_On,
        Switching_Regulators_On,
        Linear_Regulators_On,
        FPGA_Configuring,
        FPGA_Networked,
        ADC_LDOs_Ready,
        ADC_Power_On,
    }

    /// <summary>
    /// Numbered apart from PSoCRunStateErrorCodes: No_D_Packet_Reply is 1 there but 14 here, so
    /// converting between the two enums by number changes the meaning.
    /// </summary>
    public enum PSoCStandardErrorCodes
    {
        Error_Okay,
        Error_Timeout,
        Unexpected_Header,
        Unexpected_Reply,
        Unexpected_Index,
        SPC_Command_Failed,
        SPC_Busy,
        SPC_Command_Timeout,
        Measurement_Busy,
        Measurement_Unknown,
        Measurement_Not_Registered,
        Aborted,
        Manz_Not_Powered,
        No_A_Packet_Reply,
        No_D_Packet_Reply,
        No_MA_Packet_Reply,
        No_MD_Packet_Reply,
        Packet_Query_From_Task0,
        Abort_Pending,
        No_V6_Loopback,
        File_Not_Found,
        Not_Enough_Space,
        EE_Verify,
        Bad_Format,
        Unexpected_Packet_Length,
    }
}
