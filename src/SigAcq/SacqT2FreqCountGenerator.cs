/*
 * Runs a frequency-count acquisition on the T2 receiver, adding chirp-filter handling to the
 * Toronado generator. LateConfigure holds the DAC output, configures the chirp and bucket
 * receiver, and runs the base configuration. It then sets the chirp filter, decimation, resync and
 * interpolator state before releasing the hold and waiting half a gate. AutoRetrieval negates the
 * counted IF frequency when the chirp filter is used.
 */
using System.Threading;
using Agilent.CommonBaseband.HWControl;
using Agilent.SAPhysics.Interfaces30;
using Agilent.Physics;

namespace HADS.SigAcq
{
    public class SacqT2FreqCountGenerator : SacqToronadoFreqCountGenerator
    {
        protected T2Receiver m_T2Receiver;
        protected SacqT2BucketGenerator m_SacqT2BucketGenerator;

        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            // The receiver is fetched with a direct cast, which throws if the hardware has another
            // type. The bucket generator uses as and stays null on a mismatch.
            m_T2Receiver = (T2Receiver)hwMgr.GetHardware("T2Receiver");
            m_SacqT2BucketGenerator = hwMgr.GetHardware("SacqBucketGenerator") as SacqT2BucketGenerator;
        }

        public override bool LateConfigure(Agilent.Physics.AbortHandler abortHandler)
        {
            m_ToronadoDigitalIf.DacOutputHold = 1;
            m_chirpConfig.Configure(m_Config, m_AifSignalRoute);

            if (!m_SacqT2BucketGenerator.SetupReceiver(0))
            {
                return false;
            }

            // The base result is kept, but the remaining steps run even when it is false.
            bool result = base.LateConfigure(abortHandler);

            if (m_Config.IsFirstAcquisition)
            {
                m_ToronadoDigitalIf.ForceClearChirpFilter = !m_chirpConfig.UseChirpFilter;
                if (m_chirpConfig.UseChirpFilter)
                {
                    m_ToronadoDigitalIf.SetDecimation(m_chirpConfig.DecCoarse, m_chirpConfig.DecFine);
                }
            }
            else
            {
                m_ToronadoDigitalIf.ForceClearChirpFilter = false;
            }

            m_ToronadoDigitalIf.SetVBWSettling();

            // ONLY NEEDED FOR CHIRP EXPERIMENT
            if (m_chirpConfig.UseChirpFilter && 
                m_SacqT2BucketGenerator.ml_ReSyncDifDspEnable != null &&
                m_SacqT2BucketGenerator.ml_ReSyncDifDspEnable.Bound &&
                m_SacqT2BucketGenerator.ml_DifFifoReset != null &&
                m_SacqT2BucketGenerator.ml_DifFifoReset.Bound)
            {
                // With continuous capture, the resync and FIFO reset pulse happen only on the
                // first acquisition.
                if (!m_Config.ContinuousCapture || m_Config.IsFirstAcquisition)
                {
                    m_SacqT2BucketGenerator.ml_ReSyncDifDspEnable.Set(1);
                    m_SacqT2BucketGenerator.ml_DifFifoReset.Set(1);
                    m_SacqT2BucketGenerator.ml_DifFifoReset.Set(0);
                }
            }

            if (!m_Config.ContinuousCapture || m_Config.IsFirstAcquisition)
            {
                m_ToronadoDigitalIf.ClearInterpolator();
            }
            m_ToronadoDigitalIf.DetSource = m_chirpConfig.UseChirpFilter ? 1U : 0;
            m_ToronadoDigitalIf.DacOutputHold = 0;

            // Converts half the gate duration from seconds to milliseconds, so a 0.02 s gate
            // sleeps 10 ms.
            Thread.Sleep((int)(1000 * m_Config.GateConfig.GateDuration / 2));

            return (result);
        }

        public override bool AutoRetrieval(Agilent.Physics.AbortHandler abortHandler)
        {
            bool result = base.AutoRetrieval(abortHandler);
            if (m_chirpConfig.UseChirpFilter)
            {
                m_Result.IFFreqCount = -m_Result.IFFreqCount;
            }
            return (result);
        }
    }
}
