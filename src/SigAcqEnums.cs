/*
 * Enumerations for signal acquisition: ADC gain, RAM page usage, capture kind, data scaling, DMA
 * channel and packing modes, generator type, reconstruction source, return codes and status codes.
 * sacqReturnOK and sacqStatusUNKNOWN are both 0, so a default-initialized result reads as OK and a
 * default status reads as unknown.
 */
namespace HADS
{
    /// <summary>
    /// Each value times 6 gives the dB in its name: sacqAdcGainP12DB is 2, and 2 × 6 = 12.
    /// </summary>
    public enum SacqAdcGainSELECT
    {
        sacqAdcGainP0DB,
        sacqAdcGainP6DB,
        sacqAdcGainP12DB,
        sacqAdcGainP18DB,
    }

    public enum SacqAdcRamPageUSAGE
    {
        sacqAdcRamPageALWAYS_ALIGNED,
        sacqAdcRamPageUNITYforLOCKDOWN,
        sacqAdcRamPageASIS,
    }

    public enum SacqCaptureSELECT
    {
        sacqADCcapture,
        sacqIQcapture,
        sacqWBIQcapture,
        sacqBUCKETcapture,
        sacqGATEcapture,
        sacqFreqCountcapture,
    }

    public enum SacqDataScaleTYPE
    {
        sacqScaleVOLTS_FRONTEND,
        sacqScaleVOLTS_DIGIF,
        sacqScaleVOLTS_ADC,
        sacqScaleUNITY_FULLSCALE_ADC,
        sacqScaleCOARSEVOLTS_FRONTEND,
        sacqScaleRAWVOLTS_FRONTEND,
        sacqScaleVIRTUAL_VOLTS_FRONTEND_0DB_ATT,
    }

    /// <summary>
    /// Each value is the base-2 log of the channel count: sdmaFOUR_CHANNEL is 2, and 2 to the power
    /// 2 is 4.
    /// </summary>
    public enum SacqDmaChannelTYPE
    {
        sdmaONE_CHANNEL,
        sdmaTWO_CHANNEL,
        sdmaFOUR_CHANNEL,
    }

    public enum SacqDmaPackMODE
    {
        sacqDmaPackFULLWORD,
        sacqDmaPackHALFWORD,
        sacqDmaPackTHREEWORD,
        sacqDmaPackDEFAULT,
        sacqDmaPack24DEFAULT,
    }

    /// <summary>
    /// sGenUNKNOWN is the last member (5), not 0, so the default value is sGenMEAS.
    /// </summary>
    public enum SacqGenTYPE
    {
        sGenMEAS,
        sGenCAL,
        sGenSA,
        sGenPISA,
        sGenFreqCount,
        sGenUNKNOWN,
    }

    public enum SacqReconSrcSELECT
    {
        sacqReconSrcOff,
        sacqReconSrcRx0,
        sacqReconSrcRx1,
        sacqReconSrcDif,
    }

    public enum SacqReturnCODE
    {
        sacqReturnOK,
        sacqReturnABORTED,
        sacqReturnACQID_UNAVAILABLE,
        sacqReturnACQID_INVALID,
        sacqReturnSPEC_INVALID,
        sacqReturnCALLORDER_INVALID,
        sacqReturnRESOURCE_MISSING,
        sacqReturnTRIGCONFIG_FAILURE,
        sacqReturnTRIGGER_FAILURE,
        sacqReturnTRIGGER_TIMEOUT,
        sacqReturnACQ_FAILURE,
        sacqReturnFAILURE,
        sacqReturnAUTOTRIGGERED,
        sacqReturnACQ_ALREADYDONE,
    }

    public enum SacqStatusCODE
    {
        sacqStatusUNKNOWN,
        sacqStatusINITIATED,
        sacqStatusAWAITING_TRIGGER,
        sacqStatusTRIGGERED_RUNNING,
        sacqStatusNEW_DATA_READY,
        sacqStatusCOMPLETE,
        sacqStatusSIGNAL_OVERLOAD,
        sacqStatusABORTED,
        sacqStatusFIFO_OVERFLOW,
        sacqStatusEARLY_SWEEPEND,
        sacqStatusDMA_TIMEOUT,
        sacqStatusTRIG_SETUP_FAILED,
    }
}
