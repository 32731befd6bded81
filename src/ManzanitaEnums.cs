/*
 * Constants and enumerations for the Manzanita part: slice count, gear stages, revision codes and
 * six voltage test selectors. The A1, A2, A3 and X2 selectors use one bit per test point, with
 * None as 0. X1 and X3 number their test points in sequence, so their values are indexes and must
 * not be ORed together. None of these enums carries the Flags attribute.
 */
namespace HADS
{
    /// <summary>
    /// Manzanita slice constants
    /// </summary>
    public static class ManzanitaConstants
    {
        /// <summary>
        /// Slice indexes count from 0, so valid slices are 0 to 7.
        /// </summary>
        public const byte NumberOfSlices = 8;
        /// <summary>
        /// Equal to NumberOfSlices (8), one past the last slice index, so it can't be mistaken for
        /// a real slice.
        /// </summary>
        public const byte NoSliceSelection = 8;
    }

    /// <summary>
    /// Values run from off at 0 to track at 3; size is 4, the number of gears before it.
    /// </summary>
    public enum ManzanitaGear
    {
        off,
        startup,
        hunt,
        track,
        size,
    }

    public enum ManzanitaRevision
    {
        /// <summary>
        /// Numbering starts at 1, so the default value 0 is not a named revision.
        /// </summary>
        RevisionA = 1,
        RevisionB = 2,
    }

    /// <summary>
    /// Single-bit values from bit 0 (1) to bit 19 (524288); bit 8 (256) has no member.
    /// </summary>
    public enum ManzanitaVoltageTestSelectA1
    {
        None = 0,
        DDAC_Clk = 1,
        DDAC_Power_Supply = 2,
        DDAC_BJT_Bias = 4,
        DDAC_Cascode_Bias = 8,
        DDAC_Clk_Duty_Cycle = 16,
        Buf1_Outputs = 32,
        DDAC_Buf1 = 64,
        Buf1_Bootstrap_Level_Shifter = 128,
        Buf1_Chop_Retime = 512,
        Buf1_Bootstrap_Bias_1 = 1024,
        Buf1_Bootstrap_Bias_2 = 2048,
        DDAC_Dummy = 4096,
        DDAC_Outputs = 8192,
        Chopper_Clock_Test = 16384,
        TH1_VDDA25 = 32768,
        TH1_VCCA18 = 65536,
        TH1_Input_Bias_Current = 131072,
        PFET_Bias = 262144,
        EmitterFollower_Collector = 524288,
    }

    /// <summary>
    /// Single bits from 0 to 13; the values 32 and 64 have no member.
    /// </summary>
    public enum ManzanitaVoltageTestSelectA2
    {
        None = 0,
        CKGEN1_Bias = 1,
        CKGEN0_Bias = 2,
        Buf1_Amp_NMOS_Bias = 4,
        Buf1_Chop_NPN_Bias = 8,
        Buf1_Bootstrap_NPN_Bias = 16,
        Buf1_FF_NPN_Bias = 128,
        Buf1_ROB_Bias_1 = 256,
        Buf1_ROB_Bias_2 = 512,
        DDAC_ECL_Bias = 1024,
        DDAC_Current_Mirror = 2048,
        TH1_VEEA22 = 4096,
        TH1_NPN_Bias = 8192,
    }

    /// <summary>
    /// Bits 0 to 20 are all used, one member each, from 1 to 1048576.
    /// </summary>
    public enum ManzanitaVoltageTestSelectA3
    {
        None = 0,
        CK_VDDA12 = 1,
        ck2g = 2,
        clkDrvB = 4,
        TH1_Switch_Clock_Rail = 8,
        TH1_Switch_Clock_Output = 16,
        TH1_Comp_Clock_Rail = 32,
        TH1_Comp_Clock_Output = 64,
        TH1_Clock_Supplies = 128,
        Buf1_ChopDrive_1 = 256,
        Buf1_ChopDrive_2 = 512,
        TH1_Clock_Duty_Cycle = 1024,
        TH1_Comp_Clock_Duty_Cycle = 2048,
        TH1_Buffered_Clock_Delayed_Clock = 4096,
        TH1_VDDA12 = 8192,
        TH1_VEEA13 = 16384,
        TH1_Analog_Output = 32768,
        BufIn = 65536,
        TH1_NPN_Cascode_Bias = 131072,
        ckSamp = 262144,
        TH1_Track_Clock_Duty_Cycle_Ind = 524288,
        TH1_Comp_Clock_Duty_Cycle_Ind = 1048576,
    }

    /// <summary>
    /// Sequential codes, not bits: VDD12_Stage01to02Bias is 3, which equals iBiasPboot (1) ORed
    /// with 2, so combining members would select a different test point. Codes 2 and 40 are
    /// unassigned.
    /// </summary>
    public enum ManzanitaVoltageTestSelectX1
    {
        None = 0,
        iBiasPboot = 1,
        VDD12_Stage01to02Bias = 3,
        pAmpBiasStg01to02 = 4,
        pAmpBiasStg01to02A = 5,
        pSubDacBiasStg01to02 = 6,
        pSubDacBiasStg01to02A = 7,
        GNDX_Cmp01 = 8,
        Comp01_nBias1A = 9,
        Comp02_nBias2 = 10,
        Comp01_pBias2B = 11,
        Comp02_DDAC_Summing = 12,
        dp01 = 13,
        GNDX_Stg01 = 14,
        stg01In = 15,
        stg02Hold = 16,
        VDD12_Stage03to06Bias = 17,
        pAmpBiasStg03to06 = 18,
        pAmpBiasStg03to06A = 19,
        pSubDACBiasStg03to06 = 20,
        pSubDACBiasStg03to06A = 21,
        GNDX_StgBias07to10 = 22,
        nAmpBiasStg07to10 = 23,
        thrDDACBias9 = 24,
        nSubDACBiasStg07to10A = 25,
        nSubDACBiasStg07to10 = 26,
        VDD12_StgBias11to15 = 27,
        pAmpBiasStg11to15 = 28,
        pAmpBiasStg11to15A = 29,
        pSubDACBiasStg11to15 = 30,
        pSubDACBiasStg11to15A = 31,
        ovldHiLoEnd = 32,
        Flash_n10 = 33,
        Flash_n9 = 34,
        Flash_n2 = 35,
        VCC18_Flash = 36,
        VDD12_Flash = 37,
        flResamp = 38,
        flTopOvldHiOut = 39,
        th2SliceInput2o = 41,
    }

    /// <summary>
    /// Single bits 0 to 11, one per member.
    /// </summary>
    public enum ManzanitaVoltageTestSelectX2
    {
        None = 0,
        BiasQboot = 1,
        BiasNamp = 2,
        gatep = 4,
        gaten = 8,
        clkn = 16,
        clkp = 32,
        Flash_vbias = 64,
        Flash_nbias = 128,
        VEEX13_Flash = 256,
        VEEX22_Flash = 512,
        FlDac_nbias = 1024,
        FlDac_nbiasCas = 2048,
    }

    /// <summary>
    /// Sequential codes from 1 to 59; 6 and 56 to 58 have no member, and sums of members land on
    /// other members' codes.
    /// </summary>
    public enum ManzanitaVoltageTestSelectX3
    {
        None = 0,
        ddMuxTopX_biasEcl = 1,
        ddMuxTopX_dum = 2,
        ddMuxTopX_earlyLate = 3,
        TH2_Chold = 4,
        TH2_ckSh = 5,
        TH2_iLevelShift = 7,
        GNDX_StgBias01to02 = 8,
        nAmpBiasStg01to02A = 9,
        iCmpBias0 = 10,
        nSubDACBiasStg01to02A = 11,
        nSubDACBiasStg01to02 = 12,
        VDDX12_Cmp01 = 13,
        pBias1 = 14,
        pBias1A = 15,
        pBias2A = 16,
        preampOut = 17,
        dn01 = 18,
        VDDX12_Stg01 = 19,
        Stg01_cmBias = 20,
        stg02In = 21,
        stg01Hold = 22,
        GNDX_StgBias03to06 = 23,
        nAmpBiasStg03to06A = 24,
        biasP100M00 = 25,
        nSubDACBiasStg03to06A = 26,
        nSubDACBiasStg03to06 = 27,
        VDDX12_StgBias07to10 = 28,
        pAmpBiasStg07to10 = 29,
        pAmpBiasStg07to10A = 30,
        pSubDACBiasStg07to10 = 31,
        pSubDACBiasStg07to10A = 32,
        GNDX_StgBias11to15 = 33,
        nAmpBiasStg11to15A = 34,
        iCmpBias14 = 35,
        nSubDACBiasStg11to15A = 36,
        nSubDACBiasStg11to15 = 37,
        BUF = 38,
        BUFR = 39,
        Flash_Qn5 = 40,
        Flash_Qp5 = 41,
        Flash_io = 42,
        Flash_ou = 43,
        Flash_outr = 44,
        Flash_vin = 45,
        Flash_vinr = 46,
        Flash_ion = 47,
        Flash_iop = 48,
        Flash_GNDX = 49,
        Flash_iref250 = 50,
        XregClkGen_Dum = 51,
        XregClkGen_EclBias_VEEX13 = 52,
        XregClkGen_pBiasTH2_pBiasPl = 53,
        XregClkGen_phaseMon_VDDX12 = 54,
        XregClkGen_delaySenseOut = 55,
        flResamp_bootColp0 = 59,
    }
}
