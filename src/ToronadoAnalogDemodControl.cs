using System;
using Agilent.Physics.HardwareManager;
using Agilent.SAPhysics.AnalogDemod;
using HADS.SigAcq;
using HADS;
using Agilent.Physics;
using Agilent.Physics.BasicMath;
using Agilent.Physics.Timing;
using Agilent.SAPhysics.DSPSignal;

namespace HADS
{
    /// <summary>
    /// Tornado Solo demodulator class:
    /// 1) provides for hardware setup and control for demodulators
    /// 2) Implements phase lock
    /// </summary>
    public class ToronadoAnalogDemodControl : LogicalMeasHW
    {
        #region Data members
        /// <summary>
        /// type of demodulation
        /// </summary>
        private DemodType m_DemodType;
        /// <summary>
        /// true if enabled
        /// </summary>
        private bool m_DeEmphasisEnable;
        /// <summary>
        /// de-emphasis in units of seconds
        /// </summary>
        private double m_DeEmphasis;
        /// <summary>
        /// defines whether or not the FM demodulator is demodulating
        /// </summary>
        private bool m_DemodStatus;
        /// <summary>
        /// HPF
        /// </summary>
        private HPF m_HPF;
        /// <summary>
        /// LPF
        /// </summary>
        private LPF m_LPF;
        /// <summary>
        /// frequency error to be used in determining correct phase lock bandwidth
        /// </summary>
        private double m_FrequencyError;
        /// <summary>
        /// signal strength of the input signal in dBm
        /// </summary>
        private double m_SignalStrength;
        /// <summary>
        /// if true the application has set up the IF path and HW is ready to acquire,
        /// if false then the application is busy setting up the IF path and trigger for acquisition
        /// </summary>
        private bool m_Sync;
        /// <summary>
        /// concurrency control
        /// </summary>
        private bool m_abortRequested;
        /// <summary>
        /// user gain setting in dB (manual setting)
        /// </summary>
        private double m_UserGain;
        /// <summary>
        /// dB shift from autosweep peak
        /// </summary>
        private double m_ScaleFactor;
        /// <summary>
        /// if false, the hardware assigned to this logicalhardware do not match the expected hardware
        /// </summary>
        private bool m_ValidHardware;
        /// <summary>
        /// demodulation bandwidth
        /// </summary>
        private double m_DemodBW;
        /// <summary>
        /// used to account for non-linear gains for T2s
        /// </summary>
        private double m_GainDeficit;
        /// <summary>
        /// IF bandwidth
        /// </summary>
        private double m_IfBW;
        /// <summary>
        /// IF bandwidth Type
        /// </summary>
        private IfBwTypeSELECT m_IfBWType;
        /// <summary>
        /// amount of phase per decimation clock to parker
        /// </summary>
        private double m_phase_per_clock_in_cycles;
        /// <summary>
        /// phase offset in radians calculated during bias adjustment
        /// </summary>
        private double m_phaseOffsetInRadians;
        /// <summary>
        /// true if the phase is wrapping.  used to determine how samples are collected to average 
        /// samples of phase during bias adjustment.  
        /// </summary>
        private bool m_isWrapping;
        /// <summary>
        /// bucket signal from doAquisition used to average phase
        /// </summary>
        private BucketSignal m_result;
        /// <summary>
        /// used to avoid race conditions between concurrent threads.
        /// </summary>
        private Object m_SyncObject;
        /// <summary>
        /// difference between the Target and Gun OSCs
        /// </summary>
        private double m_DifTos_dB;
        /// <summary>
        /// IF digital HW control
        /// </summary>
        private ToronadoDigitalIf m_toronadoDigitalIF;
        /// <summary>
        /// DIF audio hw control
        /// </summary>
        private ToronadoAudioControl m_toronadoAudioControl;
        /// <summary>
        /// hardware control for Sigacq to acquire buckets for phase lock
        /// </summary>
        private SacqBucketGenerator m_BucketGenerator;
        /// <summary>
        /// hardware control for Sigacq to acquire buckets for phase lock
        /// </summary>
        private ChirpSweepConfig m_ChirpSweepConfig;
        /// <summary>
        /// used by the BucketGenerate interface to create new memory for use for the bucket signal
        /// </summary>
        private SegmentedMemoryPool<Double> m_SegmentedMemoryPool;
        /// <summary>
        /// maximum overrange condition in dB
        /// </summary>
        protected const double OVERRANGE_200_PCT_IN_DB = 9.542;
        /// <summary>
        /// dB per prevbw offset count
        /// </summary>
        protected const double DB_PER_PREVBWOFFSET_COUNT = 0.005879492;
        #endregion
        #region Constructor

        /// <summary>
        /// class constructor
        /// </summary>
        public ToronadoAnalogDemodControl()
        {
            // Lock object for the abort flag; created before any property can touch it, since
            // AbortRequested locks on it.
            m_SyncObject = new Object();
            // Backing memory for the BucketSignal buffers that doAcquisitionViaGenerator allocates
            // on each acquisition.
            m_SegmentedMemoryPool = new SegmentedMemoryPool<double>(Agilent.Physics.MemoryManager.ArrayManagerDouble);
        }
        #endregion

        #region Public methods 
        /// <summary>
        /// Type of demodulation.  
        /// </summary>
        public DemodType AnalogDemodType
        {
            get { return m_DemodType; }
            set { m_DemodType = value; }
        }
        /// <summary>
        /// true if de-emphasis
        /// </summary>
        public bool DeEmphasisEnable
        {
            get { return m_DeEmphasisEnable; }
            set
            {
                m_DeEmphasisEnable = value;
                if (!value)
                {
                    m_toronadoDigitalIF.FreqDetBW = 0;
                }
            }
        }
        /// <summary>
        /// de-emhasis time in seconds
        /// </summary>
        public double DeEmphasis
        {
            get { return m_DeEmphasis; }
            set { m_DeEmphasis = value; }
        }
        /// <summary>
        /// returns m_ValidHardware.
        /// if false, the hardware assigned to this logicalhardware do not match the expected hardware
        /// </summary>
        public bool ValidHardware
        {
            get { return m_ValidHardware; }
        }
        /// <summary>
        /// highpass filter setting
        /// </summary>
        public HPF HPF
        {
            get { return m_HPF; }
            set { m_HPF = value; }
        }
        /// <summary>
        /// lowpass filter setting
        /// </summary>
        public LPF LPF
        {
            get { return m_LPF; }
            set { m_LPF = value; }
        }
        /// <summary>
        /// demodulator bandwidth
        /// </summary>
        public double DemodBW
        {
            get { return m_DemodBW; }
        }
        /// <summary>
        /// IF bandwidth setting
        /// </summary>
        public double IfBW
        {
            get { return m_IfBW; }
            set { m_IfBW = value; }
        }

        /// <summary>
        /// IF bandwidth type
        /// </summary>
        public IfBwTypeSELECT IfBWType
        {
            get { return m_IfBWType; }
            set
            {
                m_IfBWType = value;
            }
        }
        /// <summary>
        /// dif frquency offset error predicted by the dsp
        /// </summary>
        public double FrequencyError
        {
            set { m_FrequencyError = value; }
            get { return m_FrequencyError; }
        }
        /// <summary>
        /// used to indicate if this object is currently setting up the reconstructed IF
        /// </summary>
        public bool ADemodSync
        {
            set { m_Sync = value; }
            get { return m_Sync; }
        }
        /// <summary>
        /// input signal
        /// </summary>
        public double SignalStrength
        {
            set { m_SignalStrength = value; }
        }
        /// <summary>
        /// methods and variables to handle concurrent access to the reconstructed
        /// IF hardware and digital IF hardware
        /// </summary>
        public bool AbortRequested
        {
            // Reading the flag consumes it: a true value is returned once and the flag is reset to
            // false under the lock, so one abort request ends one loop only.
            get
            {
                bool val = false;
                lock (m_SyncObject)
                {
                    if (m_abortRequested)
                    {
                        val = m_abortRequested;
                        m_abortRequested = false;
                    }
                }
                return val;
            }
            set
            {
                lock (m_SyncObject)
                {
                    m_abortRequested = value;
                }
            }
        }
        /// <summary>
        /// user gain setting in dB (manual setting)
        /// </summary>
        public double UserGain
        {
            get { return m_UserGain; }
            set { m_UserGain = value; }
        }
        /// <summary>
        /// scale factor
        /// </summary>
        public double ScaleFactor
        {
            get { return m_ScaleFactor; }
            set { m_ScaleFactor = value; }
        }
        /// <summary>
        /// used to account for non-linear gains for T2s
        /// </summary>
        public double GainDeficit
        {
            get { return m_GainDeficit; }
        }
        /// <summary>
        /// difference between target osc and gun osc tune tos values
        /// </summary>
        public double DifTos_dB
        {
            set { m_DifTos_dB = value; }
            get { return m_DifTos_dB; }
        }
        #endregion
        #region Protected methods

        /// <summary>
        /// Resolves the hardware objects by name. ChirpSweepConfig is not part of the validity
        /// check, so it may stay null here and is only dereferenced in
        /// calculateFreqDetectorBandWidth.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            m_toronadoDigitalIF = hwMgr.GetHardware("ToronadoDigitalIf") as ToronadoDigitalIf;
            m_toronadoAudioControl = hwMgr.GetHardware("DIFAudioControl") as ToronadoAudioControl;
            m_BucketGenerator = hwMgr.GetHardware("SacqBucketGenerator") as SacqBucketGenerator;
            m_ChirpSweepConfig = hwMgr.GetHardware("ChirpSweepConfig") as ChirpSweepConfig;
            
            // All three must resolve or binding throws; Init does nothing while m_ValidHardware is
            // false.
            if ((m_toronadoDigitalIF != null)
                && (m_toronadoAudioControl != null)
                && (m_BucketGenerator != null))
            {
                m_ValidHardware = true;
            }
            else
            {
                m_ValidHardware = false;
                throw new Exception("ToronadoAnalogDemodControl::Bind - HW validation error: "
                    + "LHWO's and/or latches failed to bind");
            }
        }

        /// <summary>
        /// Returns the demodulator to a stopped AM state with de-emphasis off. StopDemod runs
        /// before the flags reset, so the hardware is quiet before state is cleared.
        /// </summary>
        public override void Init()
        {
            if (m_ValidHardware)
            {
                AnalogDemodType = DemodType.AM;
                // StopDemod itself sets ADemodSync to true; the next line then forces it back to
                // false.
                StopDemod();
                m_Sync = false;
                AbortRequested = false;
                // The DeEmphasisEnable setter also zeroes FreqDetBW on the digital IF when set to
                // false.
                DeEmphasisEnable = false;
                DeEmphasis = 0;
            }
        }

        /// <summary>
        /// starts the demodulation based on the demodtype
        /// </summary>
        public void StartDemod()
        {
            // An unknown DemodType programs no demod-specific registers, but the reconstructed IF
            // is still enabled below.
            switch (m_DemodType)
            {
                case DemodType.AM:
                    StartDemodAM();
                    break;
                case DemodType.FM:
                    StartDemodFM();
                    break;
                case DemodType.PM:
                    StartDemodPM();
                    break;
            }
            // The reconstructed IF is switched on only after the demod-specific registers are
            // written, so it never runs with a half-programmed path.
            m_toronadoDigitalIF.SuppressHoldVideo = 1;
            m_toronadoDigitalIF.SetupReconstructedIF(true, true);
            ADemodSync = true;
            m_DemodStatus = true;
        }
        /// <summary>
        /// updates the demodulator decimation
        /// </summary>
        public void UpdateDemodDecimation()
        {
            // Decimation and gain updates apply only while demodulating; after StopDemod they are
            // silent no-ops.
            if (m_DemodStatus == true)
            {
                switch (m_DemodType)
                {
                    case DemodType.AM:
                        AdjustForDecimationAM();
                        break;
                    case DemodType.FM:
                        AdjustForDecimationFM();
                        break;
                    case DemodType.PM:
                        AdjustForDecimationPM();
                        break;
                }
            }
        }
        /// <summary>
        /// updates demodulator gain
        /// </summary>
        public void UpdateDemodGain()
        {
            if (m_DemodStatus == true)
            {
                // Only AM has a gain register that depends on signal strength; for FM and PM this
                // call does nothing.
                switch (m_DemodType)
                {
                    case DemodType.AM:
                        AdjustForGainAM();
                        break;
                }
            }
        }
        /// <summary>
        /// stops the demodulations
        /// </summary>
        public void StopDemod()
        {
            // Audio goes off first, and the reconstructed IF is torn down before the demod
            // registers are zeroed.
            m_toronadoAudioControl.AudioEnable = false;
            m_toronadoDigitalIF.SetupReconstructedIF(false, true);
            m_toronadoAudioControl.ReconstructedIfEnabled = false;
            m_toronadoDigitalIF.PreDist1 = 0;
            m_toronadoDigitalIF.PostDist1 = 0;
            m_toronadoDigitalIF.PreVbw1 = 0;
            m_toronadoDigitalIF.CarrierTrack = 0;
            // ClearFreqLock is pulsed 1 then 0; the second write releases the clear so the lock
            // loop is left reset but not held.
            m_toronadoDigitalIF.ClearFreqLock = 1;
            m_toronadoDigitalIF.ClearFreqLock = 0;
            m_toronadoDigitalIF.PhaseWrap1 = 0;
            m_toronadoDigitalIF.PreVbwGain1 = 0;
            m_toronadoDigitalIF.PreVbwMuxOffset1 = 0;
            // A zero offset causes no settling wait, because ProgramFreqOffsetRegister only
            // tarries for positive values.
            ProgramFreqOffsetRegister(0);
            ADemodSync = true;
            m_DemodStatus = false;
        }
        #endregion
        #region Private AM methods
        private void StartDemodAM()   // Am Demod SA mode: example registers for fmc db306v 				
        {   // pre 2, post 3, vid 1, gain 4, shift 0x3, dacAttn 0, dacOffs 0 (result in output DAC written 8xxx, =0x0 if an unmodulated positive CW signal at center frequency)
            // Gain is computed first, from DifTos_dB, user gain, IQ net gain and signal strength,
            // before the distance and decimation registers are written.
            AdjustForGainAM();
            m_toronadoDigitalIF.PreVbwGain1 = 0;
            m_toronadoDigitalIF.PreDist1 = 0x2;
            m_toronadoDigitalIF.PostDist1 = 0x0;
            AdjustForDecimationAM();
            m_toronadoDigitalIF.PreVbw1 = 0x0;
            m_toronadoDigitalIF.PhaseWrap1 = 0;
            SetLPF(false);
            // CarrierTrack is changed only while ClearFreqLock is held at 1, the same bracket
            // SetCarrierTrack uses.
            m_toronadoDigitalIF.ClearFreqLock = 1;
            m_toronadoDigitalIF.CarrierTrack = 0;
	        m_toronadoDigitalIF.ClearFreqLock = 0;
        }
        /// <summary>
        /// used to adjust the gain incrementally.  recalculate the gain, but updates the register with
        /// the offset from the current state
        /// These reg values are stored in the STRT_temp structure so as to avoid
        /// updating the completion input register (shtdwn_complete) until the final
        /// demod gain value has been reached.
        /// STRT_temp variables are predict_reset_val & offs_fxd_val
        /// </summary>
        private void AdjustForGainAM()
        {
            // DIF_PREVBW_MUXOFFSET register value is in counts.  
            // Formula to convert from counts to dB for normal 15 bit input
            // multiplier of 0.005879492dB per prevbw offset count
            // Overange condition occurs at approximatley 2dB less than full scale
            // for unmodulated carrier.  
            // Maximum Overange condition value is 9.542dB
            //             
            //    overange_condition_reduction = overrange - 
            //      calculated(gun_tuneTosPercValue - userGain - aduIfGainValue - signalStrength)

            double preVbwMuxOffSetFixedVal = (double)
                (
                  (double)
                  (
                    ((DifTos_dB - (m_UserGain + m_toronadoDigitalIF.IQNetGainInDecibels) - m_SignalStrength - OVERRANGE_200_PCT_IN_DB))
                    / DB_PER_PREVBWOFFSET_COUNT
                  )
                );

            // Count = (DifTos_dB - (UserGain + IQNetGain) - SignalStrength - 9.542) / 0.005879492.
            // For example, a 0.5 dB difference before the overrange term gives (0.5 - 9.542) /
            // 0.005879492 ≈ -1538 counts. The count is taken as an int first, so a negative result
            // is written in two's-complement form.
            m_toronadoDigitalIF.PreVbwMuxOffset1 = (uint)(int)preVbwMuxOffSetFixedVal;

        }
        /// <summary>
        /// sets the DAC control for AM: three quarters of the gain after the interpolator
        /// and an input offset of two thirds of the 15 bit full scale, not center referenced
        /// </summary>
        private void AdjustForDecimationAM()
        {
            // AM uses 0.75 of the post-interpolator gain and a fixed offset of -2/3 of 16384
            // scaled by the interpolator gain. For example, an interpolator gain of 1 gives a
            // required gain of 0.75 and an offset of about -10922.7.
            double interpolatorGain = CalculateInterpolatorGain();
            double postInterpResGainReq = 0.75 / interpolatorGain;
            double inputOffset = -16384.0 * 2.0 / 3.0 * interpolatorGain;
            SetDacCtrl(postInterpResGainReq, inputOffset, false);
        }
        /// <summary>
        /// Calculates DAC output gain and dac offset to output in the output register.  The
        /// calculations are not exact.  Exactness is not required because the reverse alarm
        /// calculations do not use these registers to infer the input value, hence there is no 
        /// value to having the output perfectly reproducable.  
        /// 
        /// The original formula:
        /// input = output*gain + offset.  The gain and offset needed for this formula to output
        /// the same value using DAC A would require a shift left by 4 (gain == 16*output) and the 
        /// offset set to -16384. The result ((out*16)-16384 would be limited to a maximum of 
        /// 0xFFFC
        /// 
        /// This result is compensated in HW by shifting right by 4, then sign extending the 18 bit
        /// number to a 20 bit number, yeilding a max result of 0xFFFF FFFC
        /// </summary>
        /// <param name="postInterpResGainReq"></param>
        /// <param name="inputOffset"></param>
        /// <param name="centerReferenced">
        /// true indicates that the demod is not digitally mixing the input on the way to the backus;
        /// For true, the offset is esentially setting the center frequncy of the demodulated output;
        /// Effectively state h, bullet 7, code line 180, and is the default for this routine   
        /// when false, this routine is in state g, bullet 6, line 174</param>
        private void SetDacCtrl(double postInterpResGainReq, double inputOffset, bool centerReferenced)
        {
            // The gain is split into stages: first the DAC shift and attenuator (coarse steps of
            // x0.5, x2 and x1.5), then the reconstruction amplifier, which takes what is left.
            double unbalancedEffectiveGain = 0;

            unbalancedEffectiveGain = SetUnbalancedDacCtrlGain(postInterpResGainReq);

            // What remains for the reconstruction amplifier. For example, a required gain of 0.75
            // is below 1.1, so the shift is 3 and the gain after shift is 1.5; that is not above
            // 1.65, so the unbalanced gain is 0.5 and 1.5 remains here.
            double postUnbalanceResultGainReq = postInterpResGainReq / unbalancedEffectiveGain;

            double reconEffectiveGain = SetReconstructionGain(postUnbalanceResultGainReq);

            // Here is where the non-linear part of the gain is computed in order for it
            // to be compensated for in the DIF iqnet.  The offsets calculations of course
            // perform the linear part, but are also affected by the non-linear gain compensation
            // as well, as they are coded in a linear register space.
            // The gainDeficit is the amount by which the reconstruction gain was non-linear.
            // The offset calculations take this into consideration, but iqnet compensation
            // is still needed.
            m_GainDeficit = postUnbalanceResultGainReq / reconEffectiveGain;

            // T2 hardware does not have a bridged H bridge gain stage.  Needed total gain is thus in the recon amp; 
            double demapper_effective_gain = (m_toronadoDigitalIF.isT2Hardware)? reconEffectiveGain: 1.0f;
            // T1 require some extra gain in the demapper.  The gain change is based on the type of digital to analog conversion to suit HW constraints. 
            unbalancedEffectiveGain *= (m_toronadoDigitalIF.isT2Hardware)? 1.0f: reconEffectiveGain;

            // The centre-referenced and non-centre-referenced formulas differ. With an effective
            // gain of 1, the centre-referenced offset term is 0.
            double gainScale;
            if (centerReferenced)
            {
                gainScale = 0x4000 * (unbalancedEffectiveGain - 1) / (unbalancedEffectiveGain);
            }
            else
            {
                gainScale = 0x4000 * (1 - demapper_effective_gain) / (unbalancedEffectiveGain * demapper_effective_gain);
            }

            // The sum is bounded to the signed 16-bit range before rounding. A negative result is
            // written to the uint register in two's-complement form.
            int offsetFixedVal = (int)Math.Floor(MathFunctions.Bound<double>(inputOffset + gainScale, -32768.0, 32767.0) + 0.5);   // error = -0.5 .. 0.5

            m_toronadoDigitalIF.DacOffs1 = (uint)offsetFixedVal;
        }
        /// <summary>
        /// First stage of demapper gain calculation
        /// Changes the DAC gain in small increments and sets the DAC control shifter and
        /// demapper attenuator
        /// </summary>
        /// <param name="gainReq"></param>
        /// <returns>actual gain, not to exceed 3dB as that is the reconstruction amplifier's other half of the gain stage</returns>
        private double SetUnbalancedDacCtrlGain(double gainReq)
        {
            // The gain ranges are 1.1 and 2.2 apart by a factor of 2, so each shift setting brings
            // the request into roughly 1.1..2.2. A request of exactly 1.1 or 2.2 takes the
            // unshifted branch.
            double unbalancedDacCtrlGain = 1.0f;      // start at unity DAC gain
            double gainReqAfterDacBalancedShift = 0;
            // When the gain required is small, the DAC differential current is too small to make a good gain stage with 166 ohms
            // External resistor and unity gain recon amp.  The gain can be increased by reducing the load resistor by halving, and 
            // setting the gain shifter to increase the gain by 2.
            if (gainReq < 1.1)
            {
                m_toronadoDigitalIF.DacShift1 = 0x03;
                gainReqAfterDacBalancedShift = gainReq * 2.0;
                unbalancedDacCtrlGain *= 0.5; // half of the intended gain will be achived with a half resistor value.
            }
            // if the required gain is bigger than the maximum for the shifted mode, increase the DAC load resistor by 2 and set the
            // shift to unity.
            else if (gainReq > 2.2)
            {
                m_toronadoDigitalIF.DacShift1 = 0x01;
                gainReqAfterDacBalancedShift = gainReq / 2.0;
                unbalancedDacCtrlGain *= 2.0;   // Half the resistance will gain 2x the intended gain 						
            }
            else // neither condition satisfied, no shift right needed.
            {
                m_toronadoDigitalIF.DacShift1 = 0x00;
                gainReqAfterDacBalancedShift = gainReq;
            }

            // In the range of > 1.65, switch in the demapper. The demapper gain is 3dB by 
            // reducing it's resistor value by unbalanced amounts.  
            if (gainReqAfterDacBalancedShift > 1.65)
            {
                m_toronadoDigitalIF.DacAttn = 0x01;
                unbalancedDacCtrlGain *= 1.5;// Two thirds of the intended gain will be achived with a half resistor value.
            }
            else
            {
                m_toronadoDigitalIF.DacAttn = 0x0;
            }

            return unbalancedDacCtrlGain;
        }
        /// <summary>
        /// Second stage of demap gain; requiring up to 3dB of gain from the gain achieved by changing the DAC
        /// Scale calculated is the gain to be set, which one can do by visual calculations alone.  Even though this
        /// routine calculates the quantized setting to achieve the gainReq, this value is not assignable.  Instead
        /// the quantized gain setting is a factor used to adjust for static linear calculations.
        /// </summary>
        /// <param name="gainReq"></param>
        /// <returns></returns>
        private double SetReconstructionGain(double gainReq)
        {
            // Register counts are 403.16 per unit of gain above 1.067, clamped to 0..255. For
            // example, a request of 1.5 gives floor(403.16 * 0.433 + 0.5) = 175 counts. A request
            // below 1.067 clamps to 0, and one above about 1.6995 clamps to 255.
            double gainVal = MathFunctions.Bound(Math.Floor(403.16 * (gainReq - 1.067) + 0.5), 0, 255);  // error = -0.5 .. 0.5
            // The returned gain is the one the quantized setting actually gives, not the requested
            // one, so callers can compensate for the rounding.
            double gainScale = (gainVal / 403.16) + 1.067;     // error = -0.5 .. 0.5
            uint regVal;
            //Table 2-17 of XXX Register space says that the T2 DIF .gain register has r/w and
            // the values written are all msb. The fact is that on the T2, the value
            // of the register has already been looked up and is relative to the max of 1.253 Vp-p
            // The gain stages are different in hardware between T1s and T2s; the 
            // gain register is shifted left by 7 for T2s
            if (m_toronadoDigitalIF.isT2Hardware)
            {
                // On T2 the register runs inverted: 0xFF is minimum gain, matching the 0xFF that
                // DemodStatus writes for T2.
                regVal = 0xFF - (uint)gainVal;
            }
            else
            {
                regVal = (uint)gainVal;
            }
            m_toronadoAudioControl.ReconGain = regVal;
            return gainScale;
        }
        #endregion

        #region Private PM methods

        private void StartDemodPM()
        {
            m_toronadoDigitalIF.PreVbwMuxOffset1 = 0;
            m_toronadoDigitalIF.PreVbwGain1 = 0;
            m_toronadoDigitalIF.PreDist1 = 0;
            m_toronadoDigitalIF.PostDist1 = 0;
            // Decimation and DAC setup run before PreVbw and the filters are written, so SetHPF
            // reads the current DecRatio.
            AdjustForDecimationPM(); // called inside number 6 of table 3-1, line 201
            m_toronadoDigitalIF.PreVbw1 = 1;
            m_toronadoDigitalIF.PhaseWrap1 = 0;
            SetLPF(false);
            // true selects the phase-lock branch of SetHPF, which enables the phase-lock filter.
            SetHPF(true);
        }
        private void AdjustForDecimationPM()
        {
            double interpolatorGain = CalculateInterpolatorGain();
            // PM asks for unity overall gain after the interpolator, centre referenced.
            double postInterpResGainReq = 1.0 / interpolatorGain;
            double inputOffset = CalculateInterpolatorOffset(interpolatorGain);
            SetDacCtrl(postInterpResGainReq, inputOffset, true);
        }
        #endregion
        
        #region Private FM methods
        /// <summary>
        /// do something like this:
        /// pre 1, post 0, vid 2, gain 2, shift 1, dacAttn 0, dacOffs 0
        /// (result of unmodulated positive CW signal at 2 occupied CF step
        /// delta is, (2^15)/(2^2)=8192 with fixedvalMax of (2^15)=32767 so
        /// freq dev full scale is 4*8192-1 = 32767 =
        ///         	width * (1/f_samp) * fixedval = width * (1/(15e6/(56-(0+1)+((1+1)*(4+1))+(4+1))) * %(2^16-1)% =
        /// 			width * ~12.2 (Hz/fixedval)
        /// 			of course, this conversion apply only if fsamp is changed programmatically. Otherwise, the sw should use
        /// 			the equivalency dev = uB * (2^15+1)/(2^15), where uB is the upperbound of the user setting.  
        /// 			Ex.- uB = 100kHz, dev = 100.0031 kHz
        /// validTestCase: best signal with synced attenautor:  scale=379.8125  and no attenuation 
        ///                the calculated gains are 1.000000 * 0.500000 (db306v bahavioral sim source) from the 
        ///                AdjustForDAC algorithm, and the reconstructed gain = 11 / 403.16...
        /// </summary>
        private void StartDemodFM()
        {
            m_toronadoDigitalIF.PreVbwMuxOffset1 = 0;   // Not effected by post decimation rate
            m_toronadoDigitalIF.PreDist1 = 1;
            m_toronadoDigitalIF.PostDist1 = 0;

            AdjustForDecimationFM(); // called inside number 6 of table 3-1, line 195

            m_toronadoDigitalIF.PreVbw1 = 0x2;       // low pass filter post decimate 
            m_toronadoDigitalIF.PhaseWrap1 = 0;
            // The LPF follows the de-emphasis flag, so FreqDetBW is recomputed from DeEmphasis
            // only when it is enabled.
            SetLPF(DeEmphasisEnable);
            SetHPF(false);
            ADemodSync = true;
        }
        private void AdjustForDecimationFM()
        {
            double interpolatorGain = CalculateInterpolatorGain();

            uint decRatio = m_toronadoDigitalIF.DecRatio; // resulting decimation ratio
            // The 15 MHz clock is divided by the decimation ratio. A DecRatio of 0 would make this
            // infinite.
            double decimatedSampleClock = 15e6 / decRatio;
            // For example, ScaleFactor 1, a DecRatio of 100 (150 kHz) and an IfBW of 50 kHz give a
            // gainVal of 3.
            double gainVal = ScaleFactor * decimatedSampleClock / IfBW;
            // The power-of-two part of the gain goes to the pre-VBW shifter, limited to 0..15. For
            // the 3 above that is floor(log2 3) = 1, and the remaining 1.5 goes to the DAC path.
            double pregain = Math.Floor(MathFunctions.Bound(MathFunctions.logTwo(gainVal), 0, 15));
            m_toronadoDigitalIF.PreVbwGain1 = (uint)pregain;

            // gainVal / 2^pregain always lies in [1,2) unless clamped, which keeps the DAC request
            // within the range SetUnbalancedDacCtrlGain handles.
            double postInterpResGainReq = gainVal / (1 << (int)pregain) / interpolatorGain;
            double inputOffset = CalculateInterpolatorOffset(interpolatorGain);

            SetDacCtrl(postInterpResGainReq, inputOffset, true);
        }
        #endregion
        #region Common static methods
        /// <summary>
        /// used to calculate the input offset to the discrete offset generator block in the hardware.
        /// enables control of the center frequncey
        /// </summary>
        /// <param name="interpolatorGain">current value of the interpolator gain</param>
        /// <returns></returns>
        private static double CalculateInterpolatorOffset(double interpolatorGain)
        {
            // for max FM demod amplitude for 15 bit resolution 16384
            return 16384.0 * (interpolatorGain - 1.0f);
        }
        #endregion

        #region Common Private methods

        /// <summary>
        /// HPF filter serves two purposes: cascading in the PM path with the 
        /// phase lock filter, and cascading in the FM path with the DC offset canceller (of course the
        /// dc offset is effectively canceled in the phase path too.  
        /// </summary>
        /// <param name="phaseLock"></param>
        private void SetHPF(bool phaseLock)
        {
            double hpfFreqReq; 
            // Hz3404 maps to 3000 Hz here but to 20 Hz in DemodStatus. Any enum value not listed
            // throws.
            switch (HPF)// bandwidth of carrier tracking corner = 2pi*pow(2,9)*tan(((fK*pi)/(64*fsinput),freqCarrierTrack), where fK ~= 7.3buttersqrt(sqrt(2)-1), and the product fK*pi/(64*fsinput)~= 0.025 cycles/sample 
            {
                case Agilent.SAPhysics.AnalogDemod.HPF.Hz20:
                    {
                        hpfFreqReq = 20;
                        break;
                    }
                case Agilent.SAPhysics.AnalogDemod.HPF.Hz50:
                    {
                        hpfFreqReq = 50;
                        break;
                    }
                case Agilent.SAPhysics.AnalogDemod.HPF.Hz300:
                    {
                        hpfFreqReq = 300;
                        break;
                    }
                case Agilent.SAPhysics.AnalogDemod.HPF.Hz3404:
                    {
                        hpfFreqReq = 3000;
                        break;
                    }
                case Agilent.SAPhysics.AnalogDemod.HPF.Hz0:
                    {
                        if (phaseLock)  // pm
                        {
                            // PM with HPF off still uses a 5 Hz corner, so the phase-lock filter
                            // always has a finite bandwidth.
                            hpfFreqReq = 5;
                        }
                        else            // FM
                        {
                            hpfFreqReq = 0;
                        }
                        break;
                    }
                default:
                    {
                        throw new System.NotImplementedException("Unhandled value for HPF in TornadoAnalogDemod::SetHPF()");
                    }
            } // end switch (HPF)

            double phaseLockReq = 0;
            double corner2Req = 0;
            // if PM, the DC offset canceller is 
            // cascaded with the phase lock filter
            // if FM, the DC offset canceller is in the frequency path only. 
            if (phaseLock)
            {
                // In PM the requested corner is split over two cascaded sections, each at
                // f/sqrt(2). For example, 300 Hz gives about 212 Hz per section.
                phaseLockReq = corner2Req = hpfFreqReq / Math.Sqrt(2);
            }
            else
            {
                phaseLockReq = hpfFreqReq;
                corner2Req = 0;
            }

            double samplingFreqHz = 15e6 / m_toronadoDigitalIF.DecRatio;

		    if (phaseLock)
		    {
			    // 	freqLockBWSettingbits = log2(2pi* 2^9*tan(((fk*pi)/(64*fsinput)*freqCarrierTrack)*(.7/.5)
			    // 	where fK ~= 7.3buttersqrt(sqrt(2)-1), and the product fK*pi/(64*fsinput)~= 0.025 cycles/sample 
			    // 	and the .7/.5 fiddle factor is a constant to make the regs work out and corner flags line up
			    const int   phaseLockBWOffset = 3;
			    // log2(fs / (2*pi*f)) - 3, rounded and clamped to 0..15. For example, fs = 150 kHz
			    // and f = 212 Hz gives log2(112.6) ≈ 6.8, minus 3 gives 3.8, which rounds to 4.
			    double trHPF = MathFunctions.logTwo(samplingFreqHz / (2 * Math.PI * corner2Req)) - phaseLockBWOffset;
			    m_toronadoDigitalIF.PhaseLockBW = (uint)MathFunctions.Bound<double>(Math.Round(trHPF),0.0, 15.0);
			    m_toronadoDigitalIF.PhaseLockEnable = 0x1;    // need phase lock filter now.  
		    } 
		    else
		    {
			    m_toronadoDigitalIF.PhaseLockBW = 0;
			    m_toronadoDigitalIF.PhaseLockEnable = 0;  // demod without phase lock filter
		    }
		    // 	freqLockBWSettingbits = log2(2pi* 2^9*tan(((fk*pi)/(64*fsinput)*freqCarrierTrack)*(.7/.5)
		    // 	where fK ~= 7.3buttersqrt(sqrt(2)-1), and the product fK*pi/(64*fsinput)~= 0.025 cycles/sample 
		    // 	and the .7/.5 fiddle factor is a constant to make the regs work out and corner flags line up
		    if (phaseLockReq != 0)
		    {
			    const int cornerBWOffset = 9;
			    // Same form with an offset of 9 and a 0..7 clamp. For example, fs = 150 kHz and f
			    // = 300 Hz gives log2(79.6) ≈ 6.3, minus 9, which clamps to 0.
			    double hpfoffset = MathFunctions.logTwo(samplingFreqHz / (2 * Math.PI * phaseLockReq)) - cornerBWOffset;
			    m_toronadoDigitalIF.FreqLockBW = (uint)MathFunctions.Bound<double>(Math.Round(hpfoffset),0.0, 7.0);
			    SetCarrierTrack(true);
		    }
		    else
		    {
			    m_toronadoDigitalIF.FreqLockBW = 0;
			    SetCarrierTrack(false);
		    }
        }
        /// <summary>
        /// turns carrier tracking on or off, clearing the frequency lock around the change
        /// </summary>
        /// <param name="value"></param>
        private void SetCarrierTrack(bool value)
        {
            // CarrierTrack changes only while the frequency lock is held clear, so the loop
            // restarts from reset.
            m_toronadoDigitalIF.ClearFreqLock = 1;
            m_toronadoDigitalIF.CarrierTrack = (uint)(value ? 1 : 0);
            m_toronadoDigitalIF.ClearFreqLock = 0;
        }
        /// <summary>
        /// sets the lowpass filter (video bandwidth) and, if enabled, the de-emphasis
        /// </summary>
        /// <param name="deEmphasisEnable"></param>
        private void SetLPF(bool deEmphasisEnable)     // deEmph = false | de-emph = true // see table 2-2.
        {
            double lpfFreqReq;
            // .5*(ifbw,dem^2) = deemph (used during calculations line 198 of table 3-1, step 5.).
            if (HPF == Agilent.SAPhysics.AnalogDemod.HPF.Hz3404)
            {
                lpfFreqReq = 10000;
            }
            else if (LPF == Agilent.SAPhysics.AnalogDemod.LPF.Full) // from a HW stand point, bwOff only kicks in if !bypass
            {
                lpfFreqReq = 5000000; //spec only 4MHz
            }
            else
            {
                // The LPF enum's numeric value is taken as the corner in Hz.
                lpfFreqReq = (double)this.LPF;
            }
            if (deEmphasisEnable)  // de-emphasis (FM)
            {
                // This is a corner frequency 1/(2*pi*tau) and is passed as the video bandwidth. A
                // DeEmphasis of 0 makes it infinite.
                double deemphasisTimeConstant = 1/(2 * Math.PI * DeEmphasis);		// Deemph
                uint decRatio = m_toronadoDigitalIF.DecRatio; // resulting decimation ratio
                // The integer part of log2 minus 1, kept at 0 (the widest) when the corner is too
                // high for it, as with LPF Full.
                uint lpFixedVal = (uint)Math.Max(Math.Log(((0.5 * ToronadoDigitalIf.SampleClockRate) / (Math.PI * lpfFreqReq * decRatio)), (double)2)-1, 0);
                // deemphasis mode
                m_toronadoDigitalIF.SetVideoBandwidth(deemphasisTimeConstant, 1, 1, VBWAverageType.VBW_LINEAR, true);
                m_toronadoDigitalIF.FreqDetBW = lpFixedVal;
            }
            else
            {
                m_toronadoDigitalIF.SetVideoBandwidth(lpfFreqReq, 1, 1, VBWAverageType.VBW_LINEAR, true);
                m_toronadoDigitalIF.FreqDetBW = 0;
            }
        }
        /// <summary>
        /// clears the interpolator in the digital IF
        /// </summary>
        private void ClearInterpolator()
        {
            m_toronadoDigitalIF.ClearInterpolator();
        }
        /// <summary>
        /// boolean to check the status of the demod
        /// </summary>
        /// <returns></returns>
        public bool GetDemodStatus()
        {
            return m_DemodStatus;
        }

        /// <summary>
        /// Calculates the gain of the hardware block the interpolator.
        /// </summary>
        /// <returns></returns>
        private double CalculateInterpolatorGain()
        {
            // InterpScale is a power-of-two divisor. For example, DecFine 3 and InterpScale 4 give
            // 16 / 16 = 1.
            double gainDivisor = (1 << (int)m_toronadoDigitalIF.InterpScale);
            return (m_toronadoDigitalIF.DecFine + 1) * (m_toronadoDigitalIF.DecFine + 1) / gainDivisor;
        }

        /// <summary>
        /// this method will be used by various other methods to 
        /// minimize the number of registers for multiple phase lock methods
        /// </summary>
        /// <param name="arg"></param>
        private void DemodStatus(bool arg, AbortHandler abortHandler)
        {
            // Default corner when HPF has no match; PM overrides it below.
            double hpfFreqReq = 100.0f;  // HPF
            // The status is set before work starts because the FM branch returns early through
            // StartDemod, and StartDemod also sets it.
            m_DemodStatus = arg;
            if (arg)
            {
                if (m_toronadoDigitalIF.isT2Hardware)
                {
                    // see note in AdjustForDacAB for this definition
                    m_toronadoAudioControl.ReconGain = 0xFF;
                }
                else
                {
                    m_toronadoAudioControl.ReconGain = 0x00;
                }
                m_toronadoAudioControl.ReconstructedIfEnabled = true;
                m_toronadoDigitalIF.SetupDemod(m_SignalStrength);
                m_toronadoDigitalIF.CarrierTrack = 0;	//  CarrierTrack off
                m_toronadoDigitalIF.ClearFreqLock = 0x0;
                m_toronadoDigitalIF.PhaseWrap1 = 0x0;
                ProgramFreqOffsetRegister(0);
                if (m_DemodType == DemodType.FM)
                {
                    StartDemod();
                    return;
                }
                else if (m_DemodType == DemodType.PM)
                {
                    m_toronadoDigitalIF.PreVbwMuxOffset1 = 0;  // no attenuation is needed when using phase lock
                    m_toronadoDigitalIF.PreVbwGain1 = 0;    // no pre-video bw gain
                    m_toronadoDigitalIF.PreVbw1 = 0x1;
                    m_toronadoDigitalIF.PreDist1 = 0x1;
                    m_toronadoDigitalIF.PostDist1 = 0x0;
                    m_toronadoDigitalIF.PhaseWrap1 = 0x0;
                    // PhaseWrap is written 0 and then 1, so the wrap logic sees a fresh enable
                    // edge.
                    m_toronadoDigitalIF.PhaseWrap1 = 0x1;

                    m_toronadoDigitalIF.FreqDetBW = 0;

                    // end of first AGC loop
                    // second AGC loop, begins line 97 of HP 89441 Log PM Demodulator Firmware Version B.01.00
                    if (HPF == Agilent.SAPhysics.AnalogDemod.HPF.Hz3404)
                    {
                        hpfFreqReq = 20;
                    }
                    else if (HPF == Agilent.SAPhysics.AnalogDemod.HPF.Hz20)
                    {
                        hpfFreqReq = 20;
                    }
                    else if (HPF == Agilent.SAPhysics.AnalogDemod.HPF.Hz50)
                    {
                        hpfFreqReq = 50;
                    }
                    else if (HPF == Agilent.SAPhysics.AnalogDemod.HPF.Hz300)
                    {
                        hpfFreqReq = 300;
                    }
                    else
                    {
                        // A value of -1 makes tarryTime negative, which the check below replaces
                        // with 0.5 s.
                        hpfFreqReq = -1;
                    }
                    // disable phase and freq loop filters and carrier tracking	
                    // to reduce possibility of one of the previous filter setting
                    // induce transient into filters being generated in
                    // AdjustForPLL after a change in decimation rate	
                    if (HPF == Agilent.SAPhysics.AnalogDemod.HPF.Hz0)
                    {
                        m_toronadoDigitalIF.FreqLockBW = 0;
                        m_toronadoDigitalIF.ClearFreqLock = 0x1;
                        m_toronadoDigitalIF.ClearFreqLock = 0x0;
                        m_toronadoDigitalIF.CarrierTrack = 0;
                    }
                    else // then  HPF has a finite cornerreq, so engbreakinate the carrier tracking loop
                    {
                        // do the first calculation in a second loop, but also remember
                        // this is used for the AGC loop resulting in the great inefficiency 
                        m_toronadoDigitalIF.FreqLockBW = calculateFreqLockBandWidth(hpfFreqReq);
                        m_toronadoDigitalIF.ClearFreqLock = 0x1;
                        m_toronadoDigitalIF.ClearFreqLock = 0x0;
                        m_toronadoDigitalIF.CarrierTrack = 0;
                    }
                    // AGC setup.  The gain loop is a little wonky!  Will need to 
                    // futher investigate the control mode setting.
                    calculatePhasePerDecimatedClock(FrequencyError);
                    m_toronadoDigitalIF.ClearFreqLock = 0x1;
                    m_toronadoDigitalIF.ClearFreqLock = 0;
                    m_toronadoDigitalIF.CarrierTrack = 0x1;

                    // tarryTime = (10)*(time constant of highpass filter)
                    // time constant of HPF set one pole at the frequency for the HPF settings.
                    double tarryTime = 10 * (1.0 / (2 * Math.PI * hpfFreqReq));
                    // Short waits are stretched to 0.5 s. For example, 20 Hz gives 10 / (2*pi*20)
                    // ≈ 0.08 s, which becomes 0.5 s, while 5 Hz would give about 0.32 s.
                    if (tarryTime <= 0.09) tarryTime = 0.5;        // same as naive visa loop

                    Agilent.Physics.Timing.SystemTimer.Tarry(tarryTime);
                    int lockPasses = 0;
                    bool converged = false;

                    // Below -65 dBm the bias loop is skipped and treated as converged.
                    if (m_SignalStrength < -65.0)
                    {
                        converged = true;
                    }
                    int wrappingCount = 0;
                    // The loop is bounded by two locked passes, convergence, two passes that keep
                    // wrapping, or an abort. Reading AbortRequested clears the flag.
                    while ((lockPasses < 2) && (converged == false) & (wrappingCount < 2) && !AbortRequested)
                    {
                        // allows control for acquiring buckets using bucket generator
                        doAcquisitionViaGenerator(abortHandler);
                        //Originally, the demod detected the level of phase wrap is in order
                        //to correct for it.  However, we really don't know the amplitude, so 
                        //we just correct if it looks like we are wrapping.
                        correctForPhaseWrap();
                        if (m_isWrapping == true)
                        {
                            // Before re-acquiring, the frequency offset is corrected by the
                            // measured phase, and tracking is restarted under a ClearFreqLock
                            // pulse with a 50 ms pause.
                            calculateDeltaPhasePerSecond();
                            m_toronadoDigitalIF.CarrierTrack = 0x0;
                            m_toronadoDigitalIF.ClearFreqLock = 0x1;
                            m_toronadoDigitalIF.ClearFreqLock = 0x0;
                            Agilent.Physics.Timing.SystemTimer.Tarry(0.05);
                            m_toronadoDigitalIF.CarrierTrack = 0x1;
                            Agilent.Physics.Timing.SystemTimer.Tarry(tarryTime);
                            doAcquisitionViaGenerator(abortHandler);
                            correctForPhaseWrap();
                            //if once corrected, the phase is still wrapping, then do not calculate the phase error.
                        }
                        if (m_isWrapping == false)
                        {
                            // adjustBias only updates m_phaseOffsetInRadians when it has not
                            // converged; the correction below then applies it.
                            converged = adjustBias();
                            // when correcting phase wrap, we must break in the carrier lock loop  
                            // or it will wreck havoc!  
                            if (converged == false)
                            {
                                calculateDeltaPhasePerSecond();
                                m_toronadoDigitalIF.CarrierTrack = 0x0;
                                m_toronadoDigitalIF.ClearFreqLock = 0x1;
                                m_toronadoDigitalIF.ClearFreqLock = 0x0;
                                Agilent.Physics.Timing.SystemTimer.Tarry(0.05);
                                m_toronadoDigitalIF.CarrierTrack = 0x1;
                                Agilent.Physics.Timing.SystemTimer.Tarry(tarryTime);

                                doAcquisitionViaGenerator(abortHandler);
                                correctForPhaseWrap();
                                if (m_isWrapping == true)
                                {
                                    converged = false;
                                }
                            }
                            else
                            {
                                converged = true;
                            }
                            if (m_isWrapping == false)
                            {
                                lockPasses++;
                            }
                        }
                        else
                        {
                            // Counted when the phase is still wrapping after correction.
                            wrappingCount++;
                        }
                    }
                    ADemodSync = false;
                } //end else if
                else // it is not FM or PM  demod state we are looking for, then it's AM
                {
                    m_toronadoDigitalIF.PhaseWrap1 = 0x0;
                    m_toronadoDigitalIF.PreVbw1 = 0x0;
                    m_toronadoDigitalIF.PreDist1 = 0x2;
                    m_toronadoDigitalIF.PostDist1 = 0x0;
                    m_toronadoDigitalIF.PhaseWrap1 = 0x0;

                    // Not typical C++ code because DIF hardware can page.
                    m_toronadoDigitalIF.ClearFreqLock = 0x1;
                    m_toronadoDigitalIF.CarrierTrack = 0x0;
                    m_toronadoDigitalIF.ClearFreqLock = 0x0;
                    // raw hard number using in conjunction with the assumption that 
                    // pre.vbw.gain == 0; only good for T-Solo Demod in 89600, but always
                    // needed for AM.  
                    m_toronadoDigitalIF.PreVbwGain1 = 0;

                    uint prevbwmuxoff = 0;

                    double val = 0;
                    double gainAtMux = -153.0;
                    val = 2000.0;
                    // Linear in signal strength: -153 counts per dB plus 2000. For example, -20
                    // dBm gives 5060, and a positive strength above about 13 dBm gives a negative
                    // value cast to uint.
                    prevbwmuxoff = (uint)((int)(gainAtMux * m_SignalStrength + val));

                    // The register is zeroed before the new value is written.
                    m_toronadoDigitalIF.PreVbwMuxOffset1 = 0;
                    m_toronadoDigitalIF.PreVbwMuxOffset1 = prevbwmuxoff;

                    ClearInterpolator();
                }  //end else  AM demod setup

                m_toronadoDigitalIF.SuppressHoldVideo = 1;
                m_toronadoDigitalIF.SetupReconstructedIF(true, true);
                ADemodSync = true;
            } //end if (demodstatus==true){
            else
            {
                StopDemod();
            }
            // Written again because StopDemod, on the false branch, and StartDemod also change it.
            m_DemodStatus = arg;
        }

        public void SetupDemodBW(bool demodStatus)
        {
            double demodReq = 0;
            if (demodStatus)
            {
                // HPF Hz3404 wins over any LPF setting. A stopped demod, or no branch matching,
                // uses 5 kHz.
                if (HPF == Agilent.SAPhysics.AnalogDemod.HPF.Hz3404)
                {
                    demodReq = 20000;
                }
                else if (HPF != Agilent.SAPhysics.AnalogDemod.HPF.Hz3404 && LPF != Agilent.SAPhysics.AnalogDemod.LPF.Full)
                {
                    demodReq = (double)LPF;
                }
                else if (HPF != Agilent.SAPhysics.AnalogDemod.HPF.Hz3404 && LPF == Agilent.SAPhysics.AnalogDemod.LPF.Full)
                {
                    demodReq = 5000;
                }
            }
            else
            {
                demodReq = 5000;
            }
            m_DemodBW = demodReq;
            m_toronadoDigitalIF.SetVideoBandwidth(demodReq, 1, 1, VBWAverageType.VBW_LINEAR, true);
        }
        /// <summary>
        /// helper method for calculations
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        double convertLog10Tolog2(double arg)
        {
            // Scales by log2(10) ≈ 3.3219.
            return arg * Math.Log(10, 2);
        }
        /// <summary>
        /// used to convert decimal values to binary values
        /// </summary>
        /// <param name="dec"></param>
        /// <param name="totalBit"></param>
        /// <param name="intBit"></param>
        /// <param name="signBitExist"></param>
        /// <returns></returns>
        int decimalToBinaryFloat(double dec, int totalBit, int intBit, bool signBitExist)
        {
            int bin = 0;
            int fracBit = 0;
            if (signBitExist) // exclues sign bit
                fracBit = totalBit - intBit - 1;
            else
                fracBit = totalBit - intBit; // includes sign bit

            if (dec > 0)
            {
                // Rounds half away from zero, then clamps to the signed totalBit range.
                bin = (int)((dec * (1 << fracBit)) + 0.5);
                if (bin > (1 << (totalBit - 1)) - 1) bin = (1 << (totalBit - 1)) - 1;
            }
            else
            {
                bin = (int)((dec * (1 << fracBit)) - 0.5);
                if (bin < -(1 << (totalBit - 1))) bin = -(1 << (totalBit - 1));
            }
            // Only the low 12 bits are kept, whatever totalBit is.
            bin &= 0xFFF;
            return bin;
        }
        /// <summary>
        /// writes the frequency offset register
        /// </summary>
        /// <param name="dec"></param>
        void ProgramFreqOffsetRegister(double dec)
        {
            // The fractional part is truncated toward zero; negatives are written as two's
            // complement.
            uint fixedVal = (uint)(int)dec;
            m_toronadoDigitalIF.ml_freqOff_freqOffs.Set(fixedVal);
            if (dec > 0)
            {
                Agilent.Physics.Timing.SystemTimer.Tarry(0.01); // Adding because of the way the Hw is 
                // doing freq offset compensation.
            }
        }
        /// <summary>
        /// calculates the frequency lock bandwidth register value for the given corner frequency
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        uint calculateFreqLockBandWidth(double arg)
        {
            double samplingFreq = ToronadoDigitalIf.SampleClockRate;
            uint HWfixedVal_decCoarse = m_toronadoDigitalIF.DecCoarse;
            uint HWfixedVal_decfine = m_toronadoDigitalIF.DecFine;
            uint HWfixedVal_decVid = m_toronadoDigitalIF.DecVideo;
            // floor(log2(fs / (D * pi * f))) minus 10, floored at 0 below. The total decimation D
            // is the product of the three (n+1) factors.
            uint HWfixedVal_freqLockBW = (uint)((Math.Log10((samplingFreq / ((HWfixedVal_decCoarse + 1) * (HWfixedVal_decfine + 1) * (HWfixedVal_decVid + 1))) / (Math.PI * arg))) / (Math.Log10(2))); // error = 0 .. 1
            if (HWfixedVal_freqLockBW < 10)
            {
                HWfixedVal_freqLockBW = 0;
            }
            else
            {
                HWfixedVal_freqLockBW = HWfixedVal_freqLockBW - 10;
            }
            return HWfixedVal_freqLockBW;
        }
        /// <summary>
        /// helper method for determining parameter asetting requirements
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        uint calculateFreqDetectorBandWidth(double arg)
        {
            double samplingFreq = ToronadoDigitalIf.SampleClockRate;
            uint HWfixedVal_decCoarse = m_toronadoDigitalIF.DecCoarse;
            uint HWfixedVal_decfine = m_toronadoDigitalIF.DecFine;
            uint HWfixedVal_decVid = m_toronadoDigitalIF.DecVideo;

            double decimationRatio;
            if (m_ChirpSweepConfig.UseChirpFilter)
            {
                decimationRatio = samplingFreq / m_ChirpSweepConfig.DecimationRatio;
            }
            else
            {
                decimationRatio = samplingFreq / ((HWfixedVal_decCoarse + 1) * (HWfixedVal_decfine + 1) * (HWfixedVal_decVid + 1));
            }


            // A log result below 1 underflows the uint subtraction and wraps.
            uint HWfixedVal_freqDetBW = (uint)(Math.Log10(decimationRatio / (Math.PI * arg)) / (Math.Log10(2))) - 1; // error = = 0 .. 1
            return HWfixedVal_freqDetBW;

        }
        /// <summary>
        /// calculates the phase for the current decimatedclock
        /// </summary>
        /// <param name="arg"></param>
        void calculatePhasePerDecimatedClock(double arg)
        {
            uint HWfixedVal_decCoarse = m_toronadoDigitalIF.DecCoarse;
            uint HWfixedVal_decfine = m_toronadoDigitalIF.DecFine;
            uint HWfixedVal_decVid = m_toronadoDigitalIF.DecVideo;
            m_phase_per_clock_in_cycles = 0;
            double decimationRatio = (HWfixedVal_decCoarse + 1) * (HWfixedVal_decfine + 1) * (HWfixedVal_decVid + 1);
            // Cycles of frequency error per decimated clock, scaled by 2^19. For example, 100 Hz
            // with a decimation of 100 gives 100 / 15e6 * 524288 * 100 ≈ 349.5, which rounds to
            // 350.
            m_phase_per_clock_in_cycles = arg / (15e6) * Math.Pow(2, 19) * decimationRatio;
            // rounding per AN430 page 113, paragraph 4, line 4 and  AN 2.2.2, method (page 236)
            m_phase_per_clock_in_cycles = Math.Round(m_phase_per_clock_in_cycles);
            // This also stores the base offset that calculateDeltaPhasePerSecond subtracts its
            // correction from.
            ProgramFreqOffsetRegister(m_phase_per_clock_in_cycles);

        }
        /// <summary>
        /// helper to determine reqt'd change in the freq offset register
        /// </summary>
        void calculateDeltaPhasePerSecond()
        {
            uint HWfixedVal_decCoarse = m_toronadoDigitalIF.DecCoarse;
            uint HWfixedVal_decfine = m_toronadoDigitalIF.DecFine;
            uint HWfixedVal_decVid = m_toronadoDigitalIF.DecVideo;

            double n_priorarv = (HWfixedVal_decCoarse + 1) * (HWfixedVal_decfine + 1) * (HWfixedVal_decVid + 1);
            // The phase offset in cycles is scaled by 20, the total decimation and 2^19, then
            // divided by 15 MHz, which puts it in the same units as m_phase_per_clock_in_cycles.
            double phaseOffset = (-1 * m_phaseOffsetInRadians) / (2 * Math.PI);
            phaseOffset = phaseOffset * 20;
            phaseOffset = phaseOffset * n_priorarv * (Math.Pow(2, 19));
            phaseOffset = phaseOffset / 15e6;
            ProgramFreqOffsetRegister(m_phase_per_clock_in_cycles - phaseOffset);
        }
        /// <summary>
        /// checks the wrapping factor of the phase acquisition
        /// </summary>
        void correctForPhaseWrap()
        {
            // Reset first so an empty or null result reads as not wrapping. The phase offset is
            // still set to corrected - pi below, which is -pi when nothing wraps.
            m_isWrapping = false;
            double maxVal = -99.0;
            double minVal = 99.0;
            double prev = 0.0;
            double current = 0.0;
            double medianeAtHalfVal = 0.0;
            double corrected = 0.0;
            if (m_result != null)
            {
                int[] wrapping = new Int32[m_result.Data.Length];
                for (int i = 0; i < wrapping.Length; i++)
                {
                    wrapping[i] = 0;
                }
                double[] d = (double[])m_result.Data.Buffer;
                int offset = m_result.Data.Offset;
                // Adjacent-sample differences are summed; the last sample is excluded from max and
                // min.
                for (int i = 0; i < m_result.Data.Length - 1; i++)
                {
                    prev = d[offset + i];
                    current = d[offset + i + 1];
                    if (current > prev)
                    {
                        medianeAtHalfVal += (current - prev);
                    }
                    else
                    {
                        medianeAtHalfVal += (prev - current);
                    }
                    if (prev > maxVal)
                    {
                        maxVal = prev;
                    }
                    if (prev < minVal)
                    {
                        minVal = prev;
                    }
                }
                // Threshold = mean absolute step plus half the peak-to-peak range. Only a jump
                // larger than that counts as a wrap.
                medianeAtHalfVal /= m_result.Data.Length;
                medianeAtHalfVal += (maxVal - minVal) * 0.5;

                bool wrappingUp = false;
                bool wrappingDown = false;
                for (int i = 0; i < m_result.Data.Length - 1; i++)
                {
                    prev = d[offset + i];
                    current = d[offset + i + 1];
                    if (current > prev)
                    {
                        if ((current - prev) > medianeAtHalfVal)
                        {
                            // An upward jump marks -1 and a downward jump marks +1, and unmarked
                            // samples inherit the previous mark. wrapping[1] keeps 0 when the
                            // first step is not a wrap.
                            wrapping[i + 1] = -1;
                            wrappingDown = true;
                        }
                        else
                        {
                            if (i != 0)
                            {
                                wrapping[i + 1] = wrapping[i];
                            }
                        }
                    }
                    else
                    {
                        if ((prev - current) > medianeAtHalfVal)
                        {
                            wrapping[i + 1] = 1;
                            wrappingUp = true;
                        }
                        else
                        {
                            if (i != 0)
                            {
                                wrapping[i + 1] = wrapping[i];
                            }
                        }
                    }
                }
                if (wrappingUp || wrappingDown)
                {
                    m_isWrapping = true;
                    bool found = false;
                    int index_start = 0;

                    // This search ends because at least one entry is marked when wrapping was
                    // detected.
                    while (found == false)
                    {
                        if (wrapping[index_start] == 1)
                        {
                            found = true;
                        }
                        else if (wrapping[index_start] == -1)
                        {
                            found = true;
                        }
                        else
                        {
                            index_start++;
                        }
                    }
                    // These scans mark out the first marked run and the run after it; each scan
                    // stops at a change of value or at the array end.
                    int index_start_temp = index_start;
                    int index_start_temp_val = wrapping[index_start];
                    found = false;
                    while (found == false)
                    {
                        if (wrapping[index_start] != index_start_temp_val)
                        {
                            found = true;
                        }
                        else if (index_start == wrapping.Length - 1)
                        {
                            found = true;
                        }
                        else
                        {
                            index_start++;
                        }
                    }
                    int index_end = index_start;
                    int index_end_val = wrapping[index_start];
                    found = false;
                    while (found == false)
                    {
                        if (wrapping[index_start] != index_end_val)
                        {
                            found = true;
                        }
                        else if (index_start == wrapping.Length - 1)
                        {
                            found = true;
                        }
                        else
                        {
                            index_start++;
                        }
                    }
                    int end_of_wrapping = index_start;
                    double sample = 0;
                    // The shorter run is shifted by the full peak-to-peak range to join the longer
                    // one.
                    if (index_end - index_start_temp < end_of_wrapping - index_end) //more samples after wrap
                    {
                        if (wrapping[index_start_temp] == 1)
                        {
                            for (int i = index_start_temp; i < index_end; i++)
                            {
                                sample = d[offset + i];
                                d[offset + i] = sample + (2 * ((maxVal - minVal) / 2));
                            }
                        }
                        else
                        {
                            for (int i = index_start_temp; i < index_end; i++)
                            {
                                sample = d[offset + i];
                                d[offset + i] = sample - (2 * ((maxVal - minVal) / 2));
                            }
                        }
                    }
                    else // more samples before wrap
                    {
                        if (wrapping[index_end] == 1)
                        {
                            for (int i = index_end; i < end_of_wrapping; i++)
                            {
                                sample = d[offset + i];
                                d[offset + i] = sample + (2 * ((maxVal - minVal) / 2));
                            }
                        }
                        else
                        {
                            for (int i = index_end; i < end_of_wrapping; i++)
                            {
                                sample = d[offset + i];
                                d[offset + i] = sample - (2 * ((maxVal - minVal) / 2));
                            }
                        }
                    }
                    for (int i = index_start_temp; i < end_of_wrapping; i++)
                    {
                        corrected += convertToRadians((uint)(int)d[offset + i]);
                    }
                    // If the runs span no samples this divides by zero, which for doubles gives
                    // NaN or infinity.
                    corrected /= (end_of_wrapping - index_start_temp);
                    // The average is scaled by 1000, one clock per millisecond, matching the 1 ms
                    // SegSweeptime.
                    corrected *= 1000;  //1000 is indicitive of 1000clk per second
                    if (corrected < -2 * Math.PI)
                    {
                        corrected /= 2 * Math.PI;
                    }
                }
                m_phaseOffsetInRadians = corrected - Math.PI;
            }
        }

        /// <summary>
        /// -----------------------------
        //         Convert to radians
        //         ------------------------------
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        double convertToRadians(uint arg)
        {
            double val = 0;
            int sign = 1;
            // The value is a 16-bit fraction of a cycle. Codes at 0x8000 and above are read as
            // negative by two's complement, and the bits are weighted 2^-16 up to 2^-1.
            arg &= 0xFFFF;
            if ((arg >= 0x8000))
            {
                arg = arg - 1;
                arg = ~arg;
                arg &= 0xFFFF;
                sign = -1;
            }
            // For example, 0x4000 gives 0.25 cycle, which is pi/2 radians.
            for (int i = -16; i < 0; i++)
            {
                uint bit = arg % 2;
                arg >>= 1;
                if (bit == 1)
                {
                    val = val + Math.Pow(2, i);
                }
            }
            val = val * (2 * Math.PI) * sign;
            return val;
        }
        /// <summary>
        /// standard bucket generator method for acquiring data for phase lock
        /// </summary>
        /// <param name="abortHandler"></param>
        void doAcquisitionViaGenerator(AbortHandler abortHandler)
        {
            bool status = true;
            // The front-end gain of the previous configuration is carried over so the acquisition
            // does not change gain.
            SacqBucketConfig oldcf = m_BucketGenerator.CurrentConfig as SacqBucketConfig;

            SacqBucketConfig cf = new SacqBucketConfig();

            cf.AcquisitionPoints = 500;
            cf.AdcDitherMode = ADCDitherMode.ADCDITHER_NORMAL;
            cf.BucketLengthCount = 30;
            cf.PostSweepCapture = 1;
            cf.CompLagDelay = 1;
            cf.CompLeadDelay = 3;
            cf.DetectionModes[(int)UserTraceInfo.TraceNumber.TraceA] = DetectorMode.Normal;
            cf.DetectionModes[(int)UserTraceInfo.TraceNumber.TraceB] = DetectorMode.Normal;
            cf.DiscardBuckets = 1;
            cf.IfBw = IfBW;
            cf.IfBwType = IfBwTypeSELECT.ifbwFLATTOP;
            cf.IfWideMax = false;
            cf.Interpolating = false;
            cf.NumDetectors = 2;
            cf.PostSweepCapture = 1;
            cf.SegSweeptime = 0.001;
            cf.SweepLength = 30212;
            cf.VideoBandwidths[(int)UserTraceInfo.TraceNumber.TraceA] = IfBW;
            cf.VideoBandwidths[(int)UserTraceInfo.TraceNumber.TraceB] = m_DemodBW;
            cf.VideoBandwidths[(int)UserTraceInfo.TraceNumber.TraceC] = 0;
            cf.VideoDecimation = 1;
            cf.VideoDecimationMode = AutoManual.Manual;
            cf.UseCorrections = true;
            cf.TriggerDelaySec = 0.0;
            cf.TriggerConfig.TriggerType = TriggerSource.External;
            cf.TriggerConfig.UseSettled = false;
            cf.TriggerConfig.AutoTrigger = 0;
            cf.AnalogOutType = AnalogOutType.FreqResponse;
            cf.AnalogOutZeroSpanState = AnalogOutZeroSpanState.NormalSweep;

            if (oldcf != null)
            {
                cf.FeGain = oldcf.FeGain;
            }
            SacqBucketResult result = new SacqBucketResult();
            result.Signals[(int)UserTraceInfo.TraceNumber.TraceA] = new BucketSignal(cf.AcquisitionPoints, m_SegmentedMemoryPool);
            result.Signals[(int)UserTraceInfo.TraceNumber.TraceB] = new BucketSignal(cf.AcquisitionPoints, m_SegmentedMemoryPool);


            // The & operator does not short-circuit, so every step runs even after one fails.
            // status is never read afterwards.
            status &=
                     true
                     & m_BucketGenerator.EarlyConfigure(cf, result)
                     & m_BucketGenerator.LateConfigureForAnalogDemod(abortHandler)
                     & m_BucketGenerator.SetupTrigger(abortHandler) == SacqReturnCODE.sacqReturnOK
                     & m_BucketGenerator.ArmTrigger(abortHandler) == SacqReturnCODE.sacqReturnOK
                     & m_BucketGenerator.VerifyTrigger(abortHandler) == SacqReturnCODE.sacqReturnOK
                     & m_BucketGenerator.AutoRetrieval(abortHandler)
                     & m_BucketGenerator.DoneWithHw()
                     ;
            m_BucketGenerator.FinalPostProcess();
            
             // TraceB is taken as the phase result; its video bandwidth is m_DemodBW.
             m_result = result.Signals[(int)UserTraceInfo.TraceNumber.TraceB];

        }
        /// <summary>
        /// helper method to modify the carrier tracking in order to remove phase wrappingto create a tighter control over
        /// the phaselock, which is needed for lower signal strengths
        /// </summary>
        /// <returns></returns>
        bool adjustBias()
        {
            bool converged = false;
            // This assumes m_result is set. If no acquisition has run, m_result is null and this
            // throws.
            double[] radians_array = new double[m_result.Data.Length];
            double radians_per_clock = 0;
            uint acquired_value = 0;

            double[] d = (double[])m_result.Data.Buffer;
            int offset = m_result.Data.Offset;
            for (int i = 0; i < m_result.Data.Length; i++)
            {
                acquired_value = (uint)(int)d[offset + i];
                radians_array[i] = convertToRadians(acquired_value);
            }

            radians_per_clock = 0;
            int i1;
            for (i1 = 0; i1 < radians_array.Length; i1++)
            {
                radians_per_clock += radians_array[i1];
            }
            // Mean radians, times 1000, divided by 2*pi. The result is compared with -pi/2 ±
            // pi/10.
            radians_per_clock /= i1;
            radians_per_clock *= 1000;
            radians_per_clock /= (2 * Math.PI);

            double hwVal = -(Math.PI) / 2;
            double tolerance = 0.3141592653589793;   // pi / 10
            if ((radians_per_clock >= hwVal - tolerance)
                && (radians_per_clock <= hwVal + tolerance))
            {
                converged = true;
            }
            else
            {
                // Both branches set the offset to radians_per_clock - hwVal.
                if (hwVal > radians_per_clock)
                {
                    m_phaseOffsetInRadians = (radians_per_clock - hwVal);
                }
                else
                {
                    m_phaseOffsetInRadians = (-1) * (hwVal - radians_per_clock);
                }
            }
            return converged;
        }
        #endregion

    }
}
