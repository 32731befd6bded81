using Agilent.PhysicsServices;


public static class GlobalMembersSigAcqDefs {

    /// <summary>
    /// The acquisition vector count is derived from the average type and VBW counts.
    /// </summary>
    public const int sacqMaxDetectorCOUNT = 4;
    // big enough to define limits of DET_SELECT for all applications

    public const int sacqMaxVbwCOUNT = 2;
    // big enough to define limits of VBW_SELECT for all applications

    public const int sacqMaxAvgTypeCOUNT = 2;
    // big enough to define limits of AVGTYPE_SELECT for all applications

    public const int sacqDetectorsPerVbw = 2;
    // typical/baseline value - derived if need be

    public const int sacqMaxAcqVecCOUNT = sacqMaxAvgTypeCOUNT * sacqMaxVbwCOUNT;
    // one acquisition vector per average type and VBW

    public const int sacqMaxUserTraceCOUNT = 3;

}
