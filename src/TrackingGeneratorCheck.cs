using Agilent.SAPhysics.AlignCommon;
using Agilent.SAPhysics.AlignCommon.Interfaces;
using Agilent.SAPhysics;
using HwMgr;
using Agilent.Physics.Attributes;
using Agilent.Physics.Logging;

namespace HADS
{
    /// <summary>
    /// Reads the raw second-LO and ALC level latches as analog debug testpoints. Both are scaled by
    /// 1, so the value is the unscaled latch count.
    /// </summary>
    public class TrackingGeneratorCheck : LogicalMeasHW
    {
        #region Public members

        /// <summary>
        /// Instance of Latch class to communicate with NPINeed2LOLevelLatch.
        /// </summary>
        public Latch NPINeed2LOLevelLatch;
        /// <summary>
        /// Instance of Latch class to communicate with NPINeedALCLevelLatch.
        /// </summary>
        public Latch NPINeedALCLevelLatch;

        #endregion

        #region Public Properties

        [AnalogDebugTestpointAttribute("TrackingGeneratorSecondLoLevelCheck")]
        public double NPINeed2LOLevelCheck
        {
            get
            {
                return ReadDiagADC((uint)TrackingGeneratorEnums.DiagMuxEnum.NPINeed2LOLevel, 1);
            }
        }

        [AnalogDebugTestpointAttribute("TrackingGeneratorALCLevelCheck")]
        public double NPINeedALCLevelCheck
        {
            get
            {
                return ReadDiagADC((uint)TrackingGeneratorEnums.DiagMuxEnum.NPINeedALCLevel, 1);
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Perform the binding of all LogicalHardware objects that are used in this class.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            NPINeed2LOLevelLatch.Bind(hwMgr);
            NPINeedALCLevelLatch.Bind(hwMgr);
        }

        /// <summary>
        /// Method to initialize Hardware that provides control to TrackingGeneratorCheck.
        /// </summary>
        public override void Init()
        {

        }

        #endregion

        #region Private methods

        /// <summary>
        /// Method that uses DiagMux to read ADC value
        /// </summary>
        private double ReadDiagADC(uint diagMuxSelection, double scalingValue)
        {
            // A selection with no matching case returns 0 without reading any latch.
            uint adcValue = 0;

            switch (diagMuxSelection)
            {
                case (uint)TrackingGeneratorEnums.DiagMuxEnum.NPINeed2LOLevel:
                    {
                        NPINeed2LOLevelLatch.Get(ref adcValue);
                        break;
                    }
                case (uint)TrackingGeneratorEnums.DiagMuxEnum.NPINeedALCLevel:
                    {
                        NPINeedALCLevelLatch.Get(ref adcValue);
                        break;
                    }
            }
            // uint times double is done in double, so this cannot overflow.
            return adcValue * scalingValue;
        }

        #endregion
    }
}
