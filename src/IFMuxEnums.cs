namespace HADS
{
    /// <summary>
    /// Selections of the IF board input mux (IFMuxSignalRoute.IFInputMux). The value is written
    /// to the mux as is, and Init writes 0, so the power-up selection is the front end IF path.
    /// </summary>
    public enum IFMuxInput
    {
        /// <summary>
        /// IF path, driven by the synthesizer: the normal front end IF input.
        /// </summary>
        IFPathSyntOutput = 0,
        /// <summary>
        /// Input from the downconverter, used for the image shift and alternate preselection
        /// segments and for the external mixer bands.
        /// </summary>
        LoOutput = 1,
        /// <summary>
        /// The first IF brought in off board.
        /// </summary>
        FirstIFOut = 2,
        /// <summary>
        /// No selection made yet (FESignalRouteConfig default).
        /// </summary>
        NotUsed = 3,
        /// <summary>
        /// The front end IF input, as the front end route names it: the same mux position as
        /// IFPathSyntOutput.
        /// </summary>
        FE_IFIn = IFPathSyntOutput,
    }

    /// <summary>
    /// Selections of the IF board output mux (IFMuxSignalRoute.IFOutputMux). Init writes 0, the
    /// narrow band IF output.
    /// </summary>
    public enum IFMuxOutput
    {
        NbIFOutput = 0,
        WBIFOutput = 1,
        /// <summary>
        /// No selection made yet (FESignalRouteConfig default).
        /// </summary>
        NotUsed = 2,
        /// <summary>
        /// The standard output, the narrow band IF; every other output uses the wide band
        /// trigger tables.
        /// </summary>
        Default = NbIFOutput,
    }

    /// <summary>
    /// Selections of the IF mux RF burst trigger output (IFMuxSignalRoute.IFMuxRFBurstTrigOut).
    /// Init writes 0, no output. The trigger code of each family names the same three states
    /// (off, first shared trigger line, second shared trigger line) in its own words.
    /// </summary>
    public enum IFMuxRFBurstTrigOut
    {
        /// <summary>
        /// Burst trigger not routed out.
        /// </summary>
        None = 0,
        /// <summary>
        /// Burst trigger onto the first shared trigger line.
        /// </summary>
        TrigOut1 = 1,
        /// <summary>
        /// Log amp routed to the trigger, for test.
        /// </summary>
        RFI_Q = 2,
        /// <summary>
        /// Burst trigger onto the second shared trigger line.
        /// </summary>
        TrigOut3 = 3,

        NoOut = None,
        RFBuIFMxDicTrEn = None,
        Out0 = TrigOut1,
        RFBuIFMxEnTrEn1 = TrigOut1,
        Out1 = TrigOut3,
        RFBuIFMxEnTrEn2 = TrigOut3,
    }
}
