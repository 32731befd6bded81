/*
 * Sets up an RFCalInputSwitch with a settling period of 1.6e-6 seconds and negative switch sense.
 */
namespace HADS
{
    public class EconomyRFCalInputSwitch : RFCalInputSwitch
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public EconomyRFCalInputSwitch() 
            : base()
        {
            SettlingPeriodDurationInSecs = 1.6e-6;
            SwitchLogic = BasicSwitch.SenseEnum.Negative;
        }
    }
}
