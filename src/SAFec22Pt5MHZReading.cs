using Agilent.Physics;
using Agilent.Physics.Logging;

namespace HADS
{
    /// <summary>
    /// Class SAFec22Pt5MHZReading
    /// </summary>
    public class SAFec22Pt5MHZReading : LogicalMeasHW
    {
    

        /// <summary>
        /// Initializes a new instance of the <see cref="SAFec22Pt5MHZReading"/> class.
        /// </summary>
        public SAFec22Pt5MHZReading()
        {
           
        }

        /// <summary>
        /// Bind this object with hardware manager
        /// </summary>
        /// <param name="hwMgr">reference to hardware manager</param>
        public override void Bind(HardwareManager hwMgr)
        {
            
        }

        /// <summary>
        /// Initialize this object.
        /// This function overrides the virtual function in "LogicalMeasHW" class.  
        /// If you want to initialize some member variable, you can do it here.
        /// </summary>
        public override void Init()
        {
            
        }



    }
}
