#region using
using System;


using Agilent.Physics;
using Agilent.PhysicsServices;
using Agilent.Physics.Tools;
#endregion


namespace HADS.SigAcq
{
    public class T2DigitalIf : ToronadoDigitalIf
    {
        public Latch ml_FpgaRevision;
		
		// For a calibration pass/fail on time, approximately 1,204 us is the longest filter settling time if we switch
		// from wide to narrow filter.  Used to be 1,147 us without the ADC filter gain compensation in V3.
		private const int sm_MinDelayIF = 1147;
		
		// Toronado v3.5 requires additional IF delaying due to a sample rate dependent zero compensation filter
		// in V3.5 code.  Also due to higher IF BW filter delay because of the removal of the predecimation block in RTL.
		// (The max delay is ~1,800 us for 2,048 points).  This is used on Unixicorns.
        private const int sm_MinDelayIF_Rev1 = 2154;

        protected ChirpSweepConfig m_chirpConfig;
        private int m_Revision;

        public T2DigitalIf() : base()
        {
            // This raises the shared static sample limit, so it affects every ToronadoDigitalIf
            // instance.
            ToronadoDigitalIf.sm_ToronadoMaxSamples = 8000000;
        }

        // the FPGA UPDATE object needs to be able to disambiguate Toronado 1 from Toronado 2
        public override bool isT2Hardware
        {
            get { return true; }
        }
        
		///<summary>  Binding code is limited to 'Init' and 'Bind'. </summary>
        ///<param name="hwMgr"> A hardware manager. </param>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            ml_FpgaRevision.Bind(hwMgr);
            m_bwSettlingGaussian =   5.17;
            m_bwSettlingFlattop =   12.98;

            m_chirpConfig = hwMgr.GetHardware("ChirpSweepConfig") as ChirpSweepConfig;
        }
        
        /// <summary>
		///  Setup up some latches
		/// </summary>
        public override void Init()
        {
            base.Init();
            if( ml_FpgaRevision != null && ml_FpgaRevision.Bound )
            {
                int rev = 0;
                ml_FpgaRevision.Get(ref rev);
                // Revision stays 0 when the revision latch is unbound, so the older delays are
                // used.
                m_Revision = rev;
            }
        }

        public override int PreviewMinDelayIF()
        {
            int delay = (Revision >= 1) ? sm_MinDelayIF_Rev1 : sm_MinDelayIF;

            return delay;
        }

        /// <summary>
        /// On revision 0, and for bandwidths of 4700 or more, this returns 0.
        /// </summary>
        public override int PreviewMinDelayIF( double requestBW )
        {
            int delay = 0; // new in v5.65 FPGA
            
            if( Revision >= 1 )
            {
                if( requestBW < 4700.0 )
                {
                    // FFT Filters
                    if (ChirpSweepConfig.BypassChannelFilter(requestBW))
                        delay = (m_chirpConfig != null) ? (int)m_chirpConfig.GetGaussianIfbwDelay(requestBW) : 0;
                    // Traditional SA IF BW Delay
                    else // IFBW <= 3MHz
                        delay = (int)(135773 * Math.Pow(requestBW, -1.012));
                }
            }

            return delay;
        }

        public virtual double GetSweptFeldsparDelay()
        {
            // The sample delay divided by the clock rate gives seconds.
            return ((Revision >= 1) ? sm_MinDelayIF_Rev1 : sm_MinDelayIF) / sm_ToronadoClockRate;
        }
        public override void SetupDemod(double signalPower)
        {
            base.SetupDemod(signalPower);

            if (m_chirpConfig != null && m_chirpConfig.UseChirpFilter)
            {
                double decFine = m_chirpConfig.DecFine;
                double interpScale = m_chirpConfig.InterpScale;
                // This works out to -6.0206 dB times (interpScale - 2*log2(decFine+1)). For
                // example, interpScale 4 and decFine 3 give 0, which is above -3.528.
                double intGain = -6.0206 * (interpScale - 2 * Math.Log(decFine + 1, 2));
                if (intGain > -3.528)
                {
                    if (interpScale != 0 && decFine != 0)
                    {
                        DacAttn = 0;
                        DacShift1 = 1;
                    }
                    else
                    {
                        DacAttn = 1;
                        DacShift1 = 0;
                    }
                }
                else
                {
                    DacAttn = 0;
                    DacShift1 = 1;
                }

            }
        }

        public override int PreviewIfBwDelay(double requestBw, IfBwTypeSELECT mode, SacqCaptureSELECT type)
        {
            return  base.PreviewIfBwDelay(requestBw, mode, type);
        }

        public override double PreviewIfBwNoiseFactor(double requestBw, IfBwTypeSELECT mode )
        {
            if (m_chirpConfig != null && m_chirpConfig.UseChirpFilter)
                return 1.06;
            else
                return base.PreviewIfBwNoiseFactor(requestBw, mode);
        }

        public override int PreviewIfBwDelay(double requestBw, IfBwTypeSELECT mode, SacqCaptureSELECT type,
            double sweepRate_Hz_per_s)
        {
            int delay;

            if (m_chirpConfig == null || !m_chirpConfig.UseChirpFilter)
                delay = base.PreviewIfBwDelay(requestBw, mode, type);
            else
            {
                // For FFT ifbw filter delay is size of filter / sample rate
                double tDelay = m_chirpConfig.GetChirpTapDelay(requestBw);
                double feldsparSampleRate = ChirpSweepConfig.PreviewFeldsparSampleRate_Hz(sweepRate_Hz_per_s,
                    requestBw, mode);
                // The tap delay in seconds is turned into sample clocks at the ratio of the clock
                // to the sample rate, and then a fixed 49-clock offset is taken off.
                delay = (int) Math.Round(tDelay * ToronadoDigitalIf.SampleClockRate / feldsparSampleRate);
                delay -= 49;
            }
            return delay;
        }
        /// <summary>
        /// This returns the required delay after the trigger in seconds because of the filter delay in feldspar.
        /// Zero is returned if the filter delay is already accounted for due to toronado
        /// </summary>
        public override double PreviewTriggerDelayDueToChirpInSec(double requestBw, IfBwTypeSELECT mode, SacqCaptureSELECT type,
            double sweepRate_Hz_per_s)
        {
            // Note previewIfBw takes into account the toronado filter that is independent of sweep rate
            int toronadoDelay = base.PreviewIfBwDelay(requestBw, mode, type);
            // The result is zero when the chirp filter is off, because both delays are then the
            // base delay.
            return (PreviewIfBwDelay(requestBw, mode, type, sweepRate_Hz_per_s) - toronadoDelay) / ToronadoDigitalIf.SampleClockRate;
        }

        
        protected override double CalculateBWSettling(IfBwTypeSELECT mode, double actualBwSet)
        {
            double result = base.CalculateBWSettling(mode, actualBwSet);

            if (m_chirpConfig != null && m_chirpConfig.UseChirpFilter)
                result = 2 * result;

            return result;
        }

        protected override double IQNetGainInLog2()
        {
            double netGainLog2;
            if (m_chirpConfig != null && m_chirpConfig.UseChirpFilter)
                netGainLog2 = 0;
            else
                netGainLog2 = base.IQNetGainInLog2();
            return netGainLog2;
        }

        private int Revision { get { return m_Revision; } }

    }
}
