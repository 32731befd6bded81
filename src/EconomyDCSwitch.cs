/*
 * Sets up a DC switch with a 1.6 µs settling period and negative switch logic.
 */
namespace HADS
{
    public class EconomyDCSwitch : DCSwitch
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public EconomyDCSwitch() 
            : base()
        {
            SettlingPeriodDurationInSecs = 1.6e-6;
            SwitchLogic = BasicSwitch.SenseEnum.Negative;
        }
    }
}
