using System;
using System.Reflection;
using Agilent.Physics;
using Agilent.Physics.Trace;
using Agilent.SAPhysics.Interfaces30;
using Agilent.Physics.RFModel;
using Agilent.PhysicsDSPServices;
using Agilent.PhysicsServices.Logging;

namespace HADS
{
    #region public abstract class SweptLogicalMeasHW : LogicalMeasHW

    /// <summary>
    /// Base for swept hardware, holding user-set center frequency and amplitude limits and the
    /// harmonic band locks.
    /// </summary>
    public abstract class SweptLogicalMeasHW : LogicalMeasHW, IBasicSweep
    {
        private int m_BandLock = 0;
        private int m_LOBandLock = 0;

        private double m_UserStartCenterFreq = 0;
        private double m_UserStopCenterFreq = 0;
        private double m_UserStartCenterAmpl = 0;
        private double m_UserStopCenterAmpl = 0;
        public abstract void SetupSweep(double startFrequency, double stopFrequency,
                                        double sweepTime, int nBuckets);
        public abstract void Tune(double centerFrequency);

        // Set or get the baseband start center frequency
        public double UserStartCenterFreq
        {
            get { return m_UserStartCenterFreq; }

            set { m_UserStartCenterFreq = value; }
        }

        // Set or get the baseband stop center frequency
        public double UserStopCenterFreq
        {
            get { return m_UserStopCenterFreq; }

            set { m_UserStopCenterFreq = value; }
        }

        // Set or get the baseband start Rel or max mode Amplitude
        public double UserStartCenterAmpl
        {
            get { return m_UserStartCenterAmpl; }

            set { m_UserStartCenterAmpl = value; }
        }

        // Set or get the baseband stop Rel or max mode Amplitude
        public double UserStopCenterAmpl
        {
            get { return m_UserStopCenterAmpl; }

            set { m_UserStopCenterAmpl = value; }
        }

        /// <summary>
        /// Set or get the harmonic band number used for span trace processing and saving in IBasicSweep
        /// </summary>
        public virtual int BandLock
        {
            get
            {
                return m_BandLock;
            }

            set
            {
                m_BandLock = value;
            }
        }

        /// <summary>
        /// Set or get the harmonic band number used to tune in IBasicSweep
        /// Can be changed by external mixing
        /// </summary>
        public virtual int LOBandLock
        {
            get
            {
                return m_LOBandLock;
            }

            set
            {
                m_LOBandLock = value;
            }
        }

        /// <summary>
        /// Convert an HGA harmonic band number into a MixFreqBandRouteSelectEnum
        /// </summary>
        /// <param name="harmonicBandNum">Harmonic Band Number</param>
        /// <returns>band routing enum corresponding to harmonic band number</returns>
        public MixFreqBandRouteSelectEnum GetMixFreqBandRoute(int harmonicBandNum)
        {
            // RFBand0 is only the starting value; every case assigns its own result.
            MixFreqBandRouteSelectEnum mixFreqBandRouteSelectEnum = MixFreqBandRouteSelectEnum.RFBand0;

            switch (harmonicBandNum)
            {
                // RF BAND PATHS
                case 1: mixFreqBandRouteSelectEnum = MixFreqBandRouteSelectEnum.UWBand1;
                    break;
                case 2: mixFreqBandRouteSelectEnum = MixFreqBandRouteSelectEnum.UWBand2;
                    break;
                case 3: mixFreqBandRouteSelectEnum = MixFreqBandRouteSelectEnum.UWBand3;
                    break;

                default:

                    // Preselector band enums are the same as HGA Band numbers
                    // (except 4Ghz/0 band), so if name is legimate enum, just convert it
                    // to an enum instead of passing the integer to the Swan API
                    if (Enum.IsDefined(typeof(MixFreqBandRouteSelectEnum), harmonicBandNum))
                    {
                        mixFreqBandRouteSelectEnum = (MixFreqBandRouteSelectEnum)harmonicBandNum;
                    }
                    else
                    {
                        mixFreqBandRouteSelectEnum = MixFreqBandRouteSelectEnum.InvalidBand;
                    }
                    break;
            }

            return mixFreqBandRouteSelectEnum;
        }
    }
    #endregion
 
}
