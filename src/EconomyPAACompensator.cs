using Agilent.SAPhysics.AlignData;

namespace HADS
{ 
    /// <summary>
    /// not a true singleton if you are adding this to HW manger.
    /// </summary>
    public class EconomyPAACompensator : CompensatorHw
    {
        /// <summary>
        /// default
        /// </summary>
        public EconomyPAACompensator() : base()
        { 
        }
    }
}
