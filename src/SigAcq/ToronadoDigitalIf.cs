/*
 * Programs a digital IF processing board through named Latch register fields: Bind attaches them
 * to a HardwareManager, opens the driver session and looks up the analog demodulator, DMA driver
 * and memory controller, and Init then resets the board. SetIfBandwidth looks up the bandwidth
 * table, programs filter mode, alignment delays, decimation and RBW scale, and sets m_UpdateVbw so
 * that the next video setup rewrites the VBW codes that depend on the new decimation.
 * SetVideoProcessing assigns the requested detectors to four VBW slots and detector channels,
 * writes detector bitfields, average types and packed VBW exponent/multiplier codes, and publishes
 * the largest VBW settling time to HadsHardwareSettling. The Preview methods answer what-if
 * questions from the same table without writing registers.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using NativeWrapper;


namespace HADS.SigAcq
{        
    using Agilent.Physics;
    using Agilent.Physics.Logging;
    using Agilent.Physics.Timing;

/**

@brief Logical Toronado Digital IF related hardware

@ingroup sacqDevices
**/



    public class ToronadoDigitalIf : LogicalMeasHW
    {

        //-----------------------------------------------------------------------
        //-----------------------------------------------------------------------
        //-----------------------------------------------------------------------
        #region Service Control interface functions

        public string DriverName;


        /// <summary>
        /// Every Latch here is a register field that must be bound by Bind before Get or Set is
        /// used. Fields ending in _2 drive the second bank: for the VBW, filter-accumulator,
        /// distribution and peak-log fields, the plain pair serves VBW channels 0 and 1 and the _2
        /// pair serves channels 2 and 3.
        /// </summary>
        public Latch ml_SoftReset;	//Reset: U14 Sec Time Clocked register
        public Latch ml_intRequest; // source for callbacks
        public Latch ml_rbwScl_decCoarse;	//#rbw Decimation and Scale Fact	
        public Latch ml_rbwScl_decFine;
        public Latch ml_rbwScl_decVideo;
        public Latch ml_mixerMod_hilbPeakg;
        public Latch ml_fltEn_filtMode;
        public Latch ml_fltEn_flatWide;
        public Latch ml_rbwDly_prefiltComp;
        public Latch ml_rbwDly_rbwDelays;
        public Latch ml_interp_decSquared; 	//IQ Interp values.
        public Latch ml_interp_interpScale;
        public Latch ml_interp_interpClear;
        public Latch ml_interp_recon3x;
        /// <summary>
        /// Second interpolator copy. The DecSquared and InterpScale setters write both copies with
        /// the same value, while DecSquared_2 and InterpScale_2 write only this one.
        /// </summary>
        public Latch ml_interp_decSquared_2; 	//IQ Interp values.
        public Latch ml_interp_interpScale_2;
        public Latch ml_interp_interpClear_2;
        public Latch ml_interp_recon3x_2;
        public Latch ml_rbwScl_scaleRbw;
        public Latch ml_mixerMod_mixMod;
        public Latch ml_mixerMod_invQ;
        /// <summary>
        /// Holds the packed VBW code that SetVideoBandwidth builds: exponent shifted left by four
        /// bits, 4-bit multiplier code in the low nibble. vbw0 and vbw1 serve channels 0 and 1, and
        /// vbw0_2 and vbw1_2 serve channels 2 and 3.
        /// </summary>
        public Latch ml_vbwBw_vbw0; 	//	Max Peak
        public Latch ml_vbwBw_vbw1; 	//	Detector
        public Latch ml_vbwBw_vbw0_2; 	//	Max Peak
        public Latch ml_vbwBw_vbw1_2; 	//	Detector		
        public Latch ml_dacSel_audio623;	//DAC configuration
        public Latch ml_dacSel_dacDec;
        public Latch ml_dacSel_dacAttn;
        public Latch ml_dacSel_dacInvMsb;
        /// <summary>
        /// selPreVbw0 is zeroed by the video setup methods before slot 0 is programmed. PreVbw1 and
        /// Vbw1 both write selPreVbw1.
        /// </summary>
        public Latch ml_selPreVbw_selPreVbw0;	//	Pre-VBW pts selection.	
        public Latch ml_selPreVbw_selPreVbw1;	//   Pre-VBW pts selection.
        public Latch ml_selPreVbw_preVbwGain0;	// Pre-VBW Mux control 
        public Latch ml_selPreVbw_preVbwGain1;
        public Latch ml_selPreVbw_preVbwOffset0;
        public Latch ml_selPreVbw_preVbwOffset1;
        public Latch ml_adcCtl_adcInvMsb;
        public Latch ml_fltEn_detSource; 	//Detector Source for Digital Logarithmic Detector
        public Latch ml_freqCtl_magOffs;	//Offset: None for Toronado.
        public Latch ml_freqOff_freqOffs;
        public Latch ml_bvwCtl_filtAcum0;	//BVW and AVG Channel 1	
        public Latch ml_bvwCtl_filtAcum1;
        public Latch ml_bvwCtl_qpd;
        public Latch ml_bvwCtl_vbwDecay;
        public Latch ml_bvwCtl_phWrap0;
        public Latch ml_bvwCtl_phWrap1;
        public Latch ml_bvwCtl_postDist0;
        public Latch ml_bvwCtl_postDist1;
        /// <summary>
        /// SetAverageType writes these two per channel: selDist gets 0 for log power, 3 for power
        /// and 2 for voltage, and postDist gets 1 for averaging detectors or otherwise the same
        /// value as selDist.
        /// </summary>
        public Latch ml_bvwCtl_selDist0; 	// Detector channel zero output select
        public Latch ml_bvwCtl_selDist1; 	// Detector channel one output select
        public Latch ml_bvwCtl_filtAcum0_2; 	//BVW and AVG Channel 1	
        public Latch ml_bvwCtl_filtAcum1_2;
        public Latch ml_bvwCtl_qpd_2;
        public Latch ml_bvwCtl_vbwDecay_2;
        public Latch ml_bvwCtl_phWrap0_2;
        public Latch ml_bvwCtl_phWrap1_2;
        public Latch ml_bvwCtl_postDist0_2;
        public Latch ml_bvwCtl_postDist1_2;
        public Latch ml_bvwCtl_selDist0_2;
        public Latch ml_bvwCtl_selDist1_2;
        /// <summary>
        /// SetDetectorMode writes the detector bitfield for channels 0 to 3 into detMode0 through
        /// detMode3. The bitfield comes from GetBitPattern or from the fixed values 0, 5, 6, 8 and
        /// 13 chosen in SetVideoProcessing.
        /// </summary>
        public Latch ml_peakCtl_detMode0;	//Detector Config	
        public Latch ml_peakCtl_detMode1;
        public Latch ml_peakCtl_detMode2;
        public Latch ml_peakCtl_detMode3;
        public Latch ml_peakCtl_peakLog0;
        public Latch ml_peakCtl_peakLog1;
        public Latch ml_peakCtl_peakLog0_2;
        public Latch ml_peakCtl_peakLog1_2;
        public Latch ml_freqOff_freqLockBw;	//Freq acq and trk	
        public Latch ml_freqOff_carrTrack;
        public Latch ml_freqOff_clrFreqLock;
        public Latch ml_freqOff_freqGateEn;
        public Latch ml_freqOff_freqDetBw;
        /// <summary>
        /// Optional fields. PhaseLockEnable and PhaseLockBW ignore writes unless the field exists
        /// and is bound.
        /// </summary>
        public Latch ml_phLock_phaseLockEn;     // phase on | off
        public Latch ml_phLock_phaseLockBw;     // bw
        /// <summary>
        /// Backs PrefiltCompLocation. SetPrefilterCompensation writes either 0 or a location
        /// clamped to at most 117964 here.
        /// </summary>
        public Latch ml_ZeroLocation;
        public Latch ml_DitherOn;
        public Latch ml_fwRevisionID; 	// firmware revision
        /// <summary>
        /// Frequency counter fields, exposed through ZeroCrossCount, DeltaPhase, CountPeriod,
        /// FreqCountEnable, FreqCountClear and get_CountDone.
        /// </summary>
        public Latch ml_freqCount_CntClr; 	//#Frequency Count
        public Latch ml_freqCount_CntEn;
        public Latch ml_freqCount_zeroCrossCount;
        public Latch ml_freqCount_countPeriod;
        public Latch ml_freqCount_deltaPhase;
        public Latch ml_freqCount_countDone;
        /// <summary>
        /// ForceWideVBWSettling and ForceQPDVBWSettling drive these three to restart a sweep: they
        /// clear TriggerEnableQualified and SweepCpuStop, pulse StartNewSweep 0 then 1, wait, and
        /// raise SweepCpuStop again.
        /// </summary>
        public Latch ml_SweepCpuStop; 	//FREQ SWEEP Control	
        public Latch ml_TriggerEnableQualified;	//SWEEP Control 	
        public Latch ml_StartNewSweep;
        public Latch ml_track_n_hold;	//TRACK Control	
        public Latch ml_hold_suppress;	//HOLD Control	
        public Latch ml_dacSel_dacMode;	//DAC control.	
        public Latch ml_dacSel_dacSource;
        public Latch ml_dac_off_sel;
        public Latch ml_dac_off_swp;
        public Latch ml_dac_output_hold;
        public Latch ml_dac_final_shift; 	//AL analog demod finishing.	
        public Latch ml_dacSel_dacShift1;
        public Latch ml_dac_offs1;
        /// <summary>
        /// Optional clock-manager and trigger-reset fields. Bind binds each one only when it is
        /// non-null, and ResetDigitalIf runs the lock sequence only when all of them and SoftReset
        /// are bound.
        /// </summary>
        public Latch ml_sys_dcm_reset;
        public Latch ml_dcm_sys_locked;
        public Latch ml_mem_dcm_reset;
        public Latch ml_dcm_mem_locked;
        public Latch ml_trig_soft_rst;
        

        #endregion
        //-----------------------------------------------------------------------
        //-----------------------------------------------------------------------
        //-----------------------------------------------------------------------
        #region class attributes

        protected const double sm_ToronadoClockRate                 = 30000000.0;       // different from T1's (for doppler)
        /// <summary>
        /// Sets the length of m_DetectorInfo and m_PreviousAverageTypes, and is the cap that
        /// SetVideoProcessing and PreviewChannelsUsed apply to channel counts.
        /// </summary>
        protected const int    sm_AvailableChannels                 = 4;                // 2..4
        /// <summary>
        /// Sets the length of m_VbwInfo, m_CurrentVbws and m_CurrentFiltAcums, and bounds the
        /// free-slot search in SetVideoProcessing.
        /// </summary>
        protected const int    sm_AvailableVbws                     = 4;                // 4 only
        
        // Frequency count Done bit.
        protected const uint   sm_IntCountDone                      = 0x20;             // (0x01 << 5) = fcntDONE

        //
        // G A U S S I A N    I F     B W      B A S E L I N E
        //
        protected const double sm_ReferenceIFBWInHz                 = 30000.0;
        /// <summary>
        /// Exposed through ReferenceIFBWSettlingInSecs alongside the 30 kHz reference bandwidth.
        /// </summary>
        protected const double sm_ReferenceIFBWSettlingInSecs       = 0.005;
        protected const double sm_MinFlattopSampleRate              = 14.525;
        /// <summary>
        /// MinSampleRate reports this Gaussian value.
        /// </summary>
        protected const double sm_MinGaussianSampleRate             = 14.305;

        /// <summary>
        /// These are the numerators in CalculateBWSettling: the settling time is the constant
        /// divided by the IF bandwidth in Hz. For example, a 1 MHz Gaussian filter gives 5.17 / 1e6
        /// = 5.17 µs, and flat-top uses 12.98. The constructor assigns the same values again, so a
        /// derived class that wants other values must set them after construction.
        /// </summary>
        protected  double m_bwSettlingGaussian                      = 5.17;
        protected  double m_bwSettlingFlattop                       = 12.98;

        /// <summary>
        /// Returned by the virtual isT2Hardware. When it is true, SetIfBandwidth also reprograms
        /// whenever the acquisition type changes.
        /// </summary>
        protected const bool   m_isT2Hardware                       = false;

        protected const uint   sm_analogControlRev1                 = 0x21;     // Threshold AA control move to this rev

        // wait handle indices for the asynchronous interrupt read
        private const int COMPLETE_EVENT = 0;
        /// <summary>
        /// Compared with the index that EndIO returns in VerifyInterruptBit. COMPLETE_EVENT leads
        /// to success, ABORT_EVENT to a cancelled request, and any other index is treated as a
        /// timeout.
        /// </summary>
        private const int ABORT_EVENT = 1;

        /// <summary>
        /// Bandwidth lookup table used by SetIfBandwidth, PreviewPdsfDecRate and every Preview
        /// method that needs decimation, delays or response data.
        /// </summary>
        protected ToronadoIfBwTables m_IfBwInfoTable;
        
        /// <summary>
        /// One entry per hardware detector channel, filled by SetVideoProcessing. An index of -1
        /// marks an unused channel, and AverageDetectorInUse and the mode-writing loops rely on
        /// that.
        /// </summary>
        private DetectorInfo[] m_DetectorInfo;
        
        /// <summary>
        /// Working VBW slots. A vbw of 0 marks a free slot for the assignment search, and slot 1
        /// gets -1 to reserve it when an averaging detector spans slots 0 and 1.
        /// </summary>
        private VbwInfo[] m_VbwInfo;

        /// <summary>
        /// Count reported to callers: 1, 2 or 4, because any use of channel 2 or 3 reports all
        /// four.
        /// </summary>
        private int m_ChannelsUsed;

        /// <summary>
        /// Last average type programmed per channel. A change to LOGPOWER forces wide VBW settling
        /// in SetVideoBandwidth and the longer 19.30 / VBW settling time in CalculateVBWSettling.
        /// </summary>
        private VBWAverageType[] m_PreviousAverageTypes;

        /// <summary>
        /// Null in simulated mode and before Bind. VerifyInterruptBit then returns true without
        /// waiting.
        /// </summary>
        private NativeWrapper.IOSession m_ToronadoIOSession;
        
        private ToronadoIfBwFreqResponse m_IfBwFreqResponse;

        /// <summary>
        /// Obtained with an "as" cast in Bind, so it is null when the hardware manager has no
        /// object of that name and type. StopDemod, ADemodSync and UpdateDemodGain are used only
        /// after a null check.
        /// </summary>
        private ToronadoAnalogDemodControl m_ToronadoAnalogDemod;

        private ToronadoDmaDriver m_ToronadoDmaDriver;

        private ToronadoMemoryController m_ToronadoMemoryController;

        /// <summary>
        /// -1 until the first SetIfBandwidth call. ForceWideVBWSettling divides 10 by this value to
        /// get its wait.
        /// </summary>
        private double m_CurrentIfBw;
        private IfBwTypeSELECT m_CurrentIfBwType;

        /// <summary>
        /// Last VBW and filter-accumulator values written per channel. SetVideoBandwidth compares
        /// against them to skip register writes that would not change anything.
        /// </summary>
        private double[] m_CurrentVbws;	
        
        private int[] m_CurrentFiltAcums;
        
        /// <summary>
        /// Set when the decimation may have changed or a wide settle was forced. It makes the next
        /// SetVideoBandwidth rewrite the code, because the code depends on PdsfDecRate.
        /// SetVideoProcessing and its stream variant clear it at the end.
        /// </summary>
        private bool m_UpdateVbw;
        
        /// <summary>
        /// Band used by ClearAndSetQPD to choose the QPD coefficients. SetEMIBand sets it, and it
        /// starts at band A.
        /// </summary>
        private EmiBand m_emiBand;

        /// <summary>
        /// True when the last SetVideoProcessing call had a POS detector in slot 2. The next call
        /// without one forces channel 2 through wide settling before reprogramming it.
        /// </summary>
        private bool m_previousWasQPD;

        private SacqReqTypes m_CurrentAcquisitionType;

        /// <summary>
        /// True only when the latest SetIfBandwidth call reprogrammed the filters.
        /// </summary>
        private bool m_IfBandwidthUpdated;

        /// <summary>
        /// While true, every SetIfBandwidth call reprograms the filters even for an unchanged
        /// bandwidth. Nothing in SetIfBandwidth clears it.
        /// </summary>
        private bool m_forceClearChirpFilter;

        #endregion
        //-----------------------------------------------------------------------
        //-----------------------------------------------------------------------
        //-----------------------------------------------------------------------
        #region new stuff

        //D1: EMI Band A XML Params:
        
        //falling
        private double EMI_BAND_A_VBWfalling = 0.4;

        //rising
        private double EMI_BAND_A_VBWRising = 5.0;

        //D1: EMI Band B XML Params:

        //falling
        private double EMI_BAND_B_VBWfalling = 1.5;
    
        //rising
        private double EMI_BAND_B_VBWRising = 384.0;

        
       
        //C/D1: EMI Band C/D XML Params:
        
        //falling
        private double EMI_BAND_CD_VBWfalling = 0.15;

        //rising
        private double EMI_BAND_CD_VBWRising = 111.7;


        //E: EMI Band E XML Params:
        
        //falling
        private double EMI_BAND_E_VBWfalling = 4.55;

        //rising
        private double EMI_BAND_E_VBWRising = 838.0;


		/// <summary>
		/// Eight 3-bit delay fields unpacked from the RbwDelays register by IndividualRbwDelays:
		/// delay1 is the most significant field of the 24-bit word and delay8 the least.
		/// IQNetGainInLog2 uses all eight, SetRbwScale only delay1 to delay5.
		/// </summary>
		private struct RbwDelayStruct
		{
			public int delay1;
			public int delay2;
			public int delay3;
			public int delay4;
			public int delay5;
			public int delay6;
			public int delay7;
			public int delay8;
		}



        #endregion
        //-----------------------------------------------------------------------
        //-----------------------------------------------------------------------
        //-----------------------------------------------------------------------
        #region instance constructors and finalizer
        public ToronadoDigitalIf()
        {
            // initialize member variables
            m_CurrentIfBw = -1.0;
            // The unknown type and the -1 bandwidth ensure that the first SetIfBandwidth call sees
            // a change and programs the filters.
            m_CurrentIfBwType = IfBwTypeSELECT.ifbwUNKNOWN;
            m_UpdateVbw = false;
            m_ChannelsUsed = 0;
            m_emiBand = EmiBand.EmiBandA;
            m_previousWasQPD = false;

            m_bwSettlingGaussian = 5.17;   // specific to this implementation.
            m_bwSettlingFlattop  = 12.98;  // specific to this implementation.

            m_CurrentAcquisitionType = SacqReqTypes.UnknownAcq;

            // build the Vbw and Detector info arrays
            m_IfBwInfoTable = new ToronadoIfBwTables();

            // Every slot object is created here once. SetVideoProcessing calls Reset on them
            // instead of reallocating, so other code can index them without null checks.
            m_DetectorInfo = new DetectorInfo[ToronadoDigitalIf.sm_AvailableChannels];
            {
                for (int j = 0; j < m_DetectorInfo.Length; j++)
                {
                    m_DetectorInfo[j] = new DetectorInfo();
                }
            }

            m_VbwInfo = new VbwInfo[ToronadoDigitalIf.sm_AvailableVbws];
            {
                for (int j = 0; j < m_VbwInfo.Length; j++)
                {
                    m_VbwInfo[j] = new VbwInfo();
                }
            }

            // Both caches start at zero, so the first SetVideoBandwidth with a non-zero bandwidth
            // or filter always writes the registers.
            m_CurrentVbws = new double[ToronadoDigitalIf.sm_AvailableVbws];
            m_CurrentFiltAcums = new int[ToronadoDigitalIf.sm_AvailableVbws];

            m_IfBwFreqResponse = new ToronadoIfBwFreqResponse();

            m_PreviousAverageTypes = new VBWAverageType[ToronadoDigitalIf.sm_AvailableChannels];
        }

        /// <summary>
        /// Disposes the driver session that Bind opened, if any, when the object is finalized.
        /// </summary>
        ~ToronadoDigitalIf()
        {
            if(m_ToronadoIOSession != null)
            {
                m_ToronadoIOSession.Dispose();
            }
        }
        #endregion
        //-----------------------------------------------------------------------
        //-----------------------------------------------------------------------
        //-----------------------------------------------------------------------
        #region instance properties and accessors

        public override UInt16 ControlCodeVersion
        {
            // Returns 0 when the revision field is not bound, and otherwise truncates the register
            // to 16 bits. ResetDigitalIf requires at least 13649 before it runs the clock-manager
            // lock sequence.
            get
            {
                uint fwRev = 0;

                // get firmware rev level.
                if(ml_fwRevisionID.Bound)
                    ml_fwRevisionID.Get(ref fwRev);

                return (UInt16)fwRev;
            }
        }

        /**
        @brief Provide IF Bandwidth UnitIfBandwidthInHz
        @details
        For external IF Bw query from transds class.
        */
        public double IfBandwidth
        {
            get
            {
                // Last bandwidth stored by SetIfBandwidth, or -1 before the first call.
                return m_CurrentIfBw;
            }
        }

        /**
        @brief Provide IF IQ Decimation rate
        @details
        For external InternalIqDecimation query from transds class.
        */
        public int IQDecRate
        {
            // Example: coarse 1 and fine 2 give a PDSF rate of (1+1)·(2+1) = 6, and a video
            // decimation of 2 makes 12.
            get
            {
                // Toronado uses PDSF Rate * Digital Video decimation rate
                return this.PdsfDecRate * (int)this.VideoDecimation;
            }
        }

        /**
        @brief get linear IQ net Gain
        */
        public double IQNetGainLinear
        {
            get
            {
                // Converts the log2 gain to a linear factor. For example, -7 gives 2^-7 = 1/128.
                return Math.Pow(2,IQNetGainInLog2());
            }
        }

        /**
        @brief get IQ net Gain in dB
        */
        public double IQNetGainInDecibels
        {
            get
            {
                // 6.0206 dB per factor of two, which is 20·log10(2). A log2 gain of -7 gives about
                // -42.1 dB.
                return 6.0205999 * (IQNetGainInLog2());
            }
        }

        /**
        @brief How many channels are in use currently
        */
        public int ChannelsUsed
        {
            get
            {
                return m_ChannelsUsed;
            }
        }

        /**
        @brief Provide Detector info for the assigned VBW channels.
        */
        public DetectorInfo[] DetectorInfo
        {
            get
            {
                return m_DetectorInfo;
            }
        }

        /**
        @brief 0: No averaging, 1: Simulated Averaging, 2: Actual Averaging

        This predicate function returns an index into the Detector Info array
        that specifies which detector ( if any) is in an averaging pattern.
        */
        public int AverageDetectorInUse
        {
            get
            {
                // Returns 1 when channels 0 and 1 hold bitfields 5 and 6, the pair
                // SetVideoProcessing writes for a non-interpolating averaging detector, and 2 when
                // channel 2 is also occupied. It returns 0 in every other case.
                int averageUsed = 0;

                // check for simultated average detection
                if(   DetectorInfo[0].bitfield == 5
                   && DetectorInfo[1].bitfield == 6
                  )
                {
                    averageUsed = 1;

                    if(DetectorInfo[2].index != -1)
                        averageUsed = 2;
                }

                return averageUsed;
            }
        }


        // Properties
        //
        public static double SampleClockRate
        {
            // 30 MHz. PreviewIfBwDelayInSec divides sample delays by this rate.
            get {return ToronadoDigitalIf.sm_ToronadoClockRate;}
        }
        
        public static double UndecimatedSampleClockRate
        {
            // Three times the sample clock: 90 MHz.
            get {return ToronadoDigitalIf.SampleClockRate * 3.0;}
        }
        
        public static  double MaxSampleRate
        {
            // Half the sample clock: 15 MHz.
            get {return ToronadoDigitalIf.SampleClockRate * 0.5;}
        }
        
        public static double MinSampleRate
        {
            get {return ToronadoDigitalIf.sm_MinGaussianSampleRate;}
        }
        
        public static  double MaxWidebandSampleRate
        {
            // Half the undecimated clock: 45 MHz.
            get {return ToronadoDigitalIf.UndecimatedSampleClockRate * (1.0 / 2.0);}
        }
        

        /// <summary>
        /// Protected static rather than const, so a derived class can change the limit that
        /// MaxSamples reports.
        /// </summary>
        protected static int sm_ToronadoMaxSamples = 5000000;
                       
        /*
          Maximum number of samples in a span
        */
        public static int MaxSamples
        {
            get { return ToronadoDigitalIf.sm_ToronadoMaxSamples; }
        }

        /**
        @brief Get Base Res Bandwidth.
        @details
        This is the filter in Hz which noise power units (NSW or TOI) are normalized to.
        Used with  other normalizing factors (NoiseBwFactor, etc) to calculate CNF.
        */
        public static double ReferenceIFBWInHz
        {
            get { return ToronadoDigitalIf.sm_ReferenceIFBWInHz; }
        }

        /*
          The settling time required for the reference IFBW
        */
        static public double ReferenceIFBWSettlingInSecs
        {
            get { return ToronadoDigitalIf.sm_ReferenceIFBWSettlingInSecs; }
        }

        public SacqReqTypes CurrentAcquisitionType
        {
            get { return m_CurrentAcquisitionType; }
            set { m_CurrentAcquisitionType = value; }
        }
        //
        // whether this is implementation of T1 or T2 hardware
        public virtual bool isT2Hardware 
        {
            // Virtual so a derived class can report the other hardware variant. SetIfBandwidth and
            // SetupDemod consult it.
            get { return m_isT2Hardware; }
        }



        public uint DecRatio
        {
            // Equals (DecCoarse+1)·(DecFine+1), the same product as PdsfDecRate but unsigned.
            // Example: coarse 3 and fine 1 give 1+3+1+3 = 8.
            get { return 1 + this.DecCoarse + this.DecFine + this.DecCoarse * this.DecFine; }
        }
        
        public bool IfBandwidthUpdated
        {
            get
            {
                return m_IfBandwidthUpdated;
            }
        }

        public int ScaleRbw
        {
            set
            {
                // SetRbwScale writes values clamped to 0 to 127 here. IQNetGainInLog2 reads it
                // back through the getter.
                ml_rbwScl_scaleRbw.Set(value);
            }
            get
            {
                int val = 0;
                ml_rbwScl_scaleRbw.Get(ref val);
                return val;
            }
        }

        public uint DecSquared
        {
            set
            {
                // Writes both interpolator copies so they stay equal. The getter reads only the
                // first copy.
                ml_interp_decSquared.Set(value);
                ml_interp_decSquared_2.Set(value);                
            }
         
            get
            {
                UInt32 val = 0;
                ml_interp_decSquared.Get(ref val);
                return val;
            }
        }

        public uint DecSquared_2
        {
            set
            {
                // Writes only the second interpolator copy.
                ml_interp_decSquared_2.Set(value);
            }
            
            get
            {
                UInt32 val = 0;
                ml_interp_decSquared_2.Get(ref val);
                return val;
            }
        }
        
        public uint CarrierTrack
        {
            set { ml_freqOff_carrTrack.Set(value);	  }
        }
        
        public uint ClearFreqLock
        {
            set { ml_freqOff_clrFreqLock.Set(value); }
        }

        public uint DecCoarse
        {
            // These are raw register values. The effective decimation factor is the value plus
            // one, as PdsfDecRate and DecRatio compute.
            set { ml_rbwScl_decCoarse.Set(value);	}
            get { UInt32 val = 0; ml_rbwScl_decCoarse.Get(ref val); return val;	}
        }

        public uint DecFine
        {
            set { ml_rbwScl_decFine.Set(value);		}
            get { UInt32 val = 0; ml_rbwScl_decFine.Get(ref val);	return val;}
        }

        public uint DecVideo
        {
            set { ml_rbwScl_decVideo.Set(value);	}
            // Raw field. VideoDecimation stores its clamped factor minus one here.
            get {UInt32 val = 0; ml_rbwScl_decVideo.Get(ref val); return val;	}
        }


        public uint DacMode
        {
            set	{ ml_dacSel_dacMode.Set(value);	}
            get	{ UInt32 val = 0; ml_dacSel_dacMode.Get(ref val); return val;}
        }
        
        public uint DacSource
        {
            set { ml_dacSel_dacSource.Set(value);	}
            get { UInt32 val = 0; ml_dacSel_dacSource.Get(ref val); return val;	}
        }
        
        public uint DacOffSel
        {
            set {ml_dac_off_sel.Set(value);	}
            get {UInt32 val = 0; ml_dac_off_sel.Get(ref val);	return val;	}
        }

        public uint DacOffs1
        {
            set { ml_dac_offs1.Set(value); }
            get { UInt32 val = 0; ml_dac_offs1.Get(ref val); return val; }
        }
        
        public uint DacOffSwp
        {
            set {ml_dac_off_swp.Set(value);}
            get {UInt32 val = 0; ml_dac_off_swp.Get(ref val); return val; }
        }
        
        public uint DacOutputHold
        {
            set { ml_dac_output_hold.Set(value); }
            get { UInt32 val = 0; ml_dac_output_hold.Get(ref val); return val;}
        }
        
        public uint DetSource
        {
            set { ml_fltEn_detSource.Set(value);	}
            get { UInt32 val = 0; ml_fltEn_detSource.Get(ref val);	return val;	}
        }
        
        public bool Dither
        {
            // The getter treats any non-zero register value as on. The setter writes 1 or 0 and
            // does nothing when the field is null.
            get { UInt32 val = 0; ml_DitherOn.Get(ref val); if (val != 0) return true; else return false; }
            set
            {
                if (ml_DitherOn != null)
                {
                    uint val = (uint)(value ? 1 : 0);
                    ml_DitherOn.Set(val);
                }
            }
        }

        public uint FreqDetBW
        {
            set { ml_freqOff_freqDetBw.Set(value); }
            get
            {
                UInt32 val = 0;
                ml_freqOff_freqDetBw.Get(ref val);
                return val;
            }
        }

        public uint FreqLockBW
        {
            set { ml_freqOff_freqLockBw.Set(value); }
            get
            {
                UInt32 val = 0;
                ml_freqOff_freqLockBw.Get(ref val);
                return val;
            }
        }

        public uint PhaseLockEnable
        {
            set
            {
                // Guarded because Bind binds this field only when it is configured. Writes to an
                // absent or unbound field are dropped without a trace.
                if (this.ml_phLock_phaseLockEn != null && this.ml_phLock_phaseLockEn.Bound)
                    this.ml_phLock_phaseLockEn.Set(value);
            }
        }

        public uint PhaseLockBW
        {
            set
            {
                if (this.ml_phLock_phaseLockBw != null && this.ml_phLock_phaseLockBw.Bound)
                    this.ml_phLock_phaseLockBw.Set(value);
            }
        }

        public uint SuppressHoldVideo
        {
            set
            {
                // After the write, waits 100 µs before returning.
                ml_hold_suppress.Set(value);
                //need a small delay for all video channels to settle
                SystemTimer.Tarry(0.0001);
            }
            get
            {
                UInt32 val = 0;
                ml_hold_suppress.Get(ref val);
                return (val);
            }
        }

        public uint PreVbwGain1
        {
            set { ml_selPreVbw_preVbwGain1.Set(value); }
            get { UInt32 val = 0; ml_selPreVbw_preVbwGain1.Get(ref val); return (val); }
        }

        public uint PreVbwMuxOffset1
        {
            set { ml_selPreVbw_preVbwOffset1.Set(value); }
            get { UInt32 val = 0; ml_selPreVbw_preVbwOffset1.Get(ref val); return (val); }
        }

        public uint InterpScale
        {
            set
            {
                // Writes both interpolator copies so they stay equal. SetDecimation derives the
                // value as ceil(2·log2(fine+1)).
                ml_interp_interpScale.Set(value);
                ml_interp_interpScale_2.Set(value);
            }
            get
            {
                UInt32 val = 0;
                ml_interp_interpScale.Get(ref val);
                return (val);
            }
        }

        public uint InterpScale_2
        {
            set
            {
                ml_interp_interpScale_2.Set(value);
            }
            get
            {
                UInt32 val = 0;
                ml_interp_interpScale_2.Get(ref val);
                return (val);
            }
        }

        public uint MixMod
        {
            set { ml_mixerMod_mixMod.Set(value); }
            get { UInt32 val = 0; ml_mixerMod_mixMod.Get(ref val); return (val); }
        }

        public uint InvQ
        {
            set { ml_mixerMod_invQ.Set(value); }
            get { UInt32 val = 0; ml_mixerMod_invQ.Get(ref val); return (val); }
        }

        public int PdsfDecRate
        {
            // Reads both decimation registers on every call. Example: coarse 0 and fine 3 give 1·4
            // = 4. VBW code calculation, RBW scale and IQ gain all depend on it.
            get { return ((int)this.DecCoarse + 1) * ((int)this.DecFine + 1); }
        }

        public uint PhaseWrap1
        {
            set { ml_bvwCtl_phWrap1.Set(value); }
        }

        public uint PreVbw1
        {
            set { ml_selPreVbw_selPreVbw1.Set(value); }
        }

        public uint PreDist1
        {
            set { ml_bvwCtl_selDist1.Set(value); }
            get { UInt32 val = 0; ml_bvwCtl_selDist1.Get(ref val); return val; }
        }

        public uint PostDist1
        {
            set { ml_bvwCtl_postDist1.Set(value); }
            get { UInt32 val = 0; ml_bvwCtl_postDist1.Get(ref val); return val; }
        }


        /**
        @brief Provide Digital Video Decimation.
        @details
        Set at beginning of sweep along with start frequency and IF BW, etc.

        Not to be confused with Decimation, capital D, a filter gain normalization
        involved during Analog sweeps and part of RBW definition.
        */
        public uint VideoDecimation
        {
            set
            {
                // The factor is clamped to 1 to 4 and stored minus one. For example, 6 becomes 4
                // and is stored as 3, 0 becomes 1 and is stored as 0, and reading back gives 4 and
                // 1.
                if (value < 1) value = 1;
                else if (value > 4) value = 4;
                ml_rbwScl_decVideo.Set(value - 1);
            }
            get
            {
                // Returns 1 when the field is null, because the register value stays 0.
                uint decRate = 0;
                if (this.ml_rbwScl_decVideo != null)
                    this.ml_rbwScl_decVideo.Get(ref decRate);
                return 1 + decRate;
            }
        }

        /**
        @brief DAC Attenuator.  
        @details
        During an Time Domain or Analog sweep, this is used to compensate for higher level
        signal swing from the Prefilter.  Control says to set it to 1 if 
        PrefildEnabled == False and 0 if PrefiltEnabeled == True  
        */
        public uint DacAttn
        {
            set { ml_dacSel_dacAttn.Set(value); }
            get { UInt32 val = 0; ml_dacSel_dacAttn.Get(ref val); return (val); }
        }

        /**
        @brief Chooses between pre-post vbw according to control.
        @details
        This is distinct from the vbw used as the video average filter by the detector.
        */
        public uint Vbw1
        {
            // Writes the same field as PreVbw1.
            set { ml_selPreVbw_selPreVbw1.Set(value); }
        }

        /**
        @brief Filter Accumulator for the BVW average filter
        @details
        */
        public uint FiltAcum0
        {
            // SetVideoBandwidth writes the filter argument to the matching accumulator field, and
            // the QPD methods write 1 to the second-bank copy.
            set { ml_bvwCtl_filtAcum0.Set(value); }
            get { UInt32 val = 0; ml_bvwCtl_filtAcum0.Get(ref val); return (val); }
        }

        public uint FiltAcum1
        {
            set { ml_bvwCtl_filtAcum1.Set(value); }
            get { UInt32 val = 0; ml_bvwCtl_filtAcum1.Get(ref val); return (val); }
        }

        public uint DacShift1
        {
            set { ml_dacSel_dacShift1.Set(value); }
            get { UInt32 val = 0; ml_dacSel_dacShift1.Get(ref val); return val; }
        }

       public bool TrackNHold
       {
           set 
           { 
           }
       }

        
        #endregion
        //-----------------------------------------------------------------------
        //-----------------------------------------------------------------------
        //-----------------------------------------------------------------------
        #region methods

        #region Operators

       
        
        public override void Bind(HardwareManager hwmgr)
        {
            // Binds each register field, opens the driver unless hardware is simulated, and looks
            // up companion hardware. Call it before any property or method that reads or writes a
            // latch.
            PhysicsTrace.Trace(TraceEventType.Error, "bindToResources()...");


            // These fields are bound without a null check, so each must be configured. The
            // optional fields follow behind null checks.
            this.ml_SoftReset.Bind(hwmgr);	//Reset: U14 Sec Time Clocked register
            this.ml_intRequest.Bind(hwmgr);
            this.ml_rbwScl_decCoarse.Bind(hwmgr);	//#rbw Decimation and Scale Fact	
            this.ml_rbwScl_decFine.Bind(hwmgr);
            this.ml_rbwScl_decVideo.Bind(hwmgr);
            this.ml_mixerMod_hilbPeakg.Bind(hwmgr);
            this.ml_fltEn_filtMode.Bind(hwmgr);
            this.ml_fltEn_flatWide.Bind(hwmgr);
            this.ml_rbwDly_prefiltComp.Bind(hwmgr);
            this.ml_ZeroLocation.Bind(hwmgr);
            this.ml_rbwDly_rbwDelays.Bind(hwmgr);
            this.ml_interp_decSquared.Bind(hwmgr); 	//IQ Interp values.
            this.ml_interp_interpScale.Bind(hwmgr);
            this.ml_interp_interpClear.Bind(hwmgr);
            this.ml_interp_recon3x.Bind(hwmgr);
            this.ml_interp_decSquared_2.Bind(hwmgr); 	//IQ Interp values.
            this.ml_interp_interpScale_2.Bind(hwmgr);
            this.ml_interp_interpClear_2.Bind(hwmgr);
            this.ml_interp_recon3x_2.Bind(hwmgr);
            this.ml_rbwScl_scaleRbw.Bind(hwmgr);
            this.ml_mixerMod_mixMod.Bind(hwmgr);
            this.ml_mixerMod_invQ.Bind(hwmgr);
            this.ml_vbwBw_vbw0.Bind(hwmgr); 	//	Max Peak
            this.ml_vbwBw_vbw1.Bind(hwmgr); 	//	Detector
            this.ml_vbwBw_vbw0_2.Bind(hwmgr); 	//	Max Peak
            this.ml_vbwBw_vbw1_2.Bind(hwmgr); 	//	Detector		
            this.ml_dacSel_audio623.Bind(hwmgr);	//DAC configuration
            this.ml_dacSel_dacDec.Bind(hwmgr);
            this.ml_dacSel_dacAttn.Bind(hwmgr);
            this.ml_dacSel_dacMode.Bind(hwmgr);
            this.ml_dacSel_dacSource.Bind(hwmgr);
            this.ml_dacSel_dacInvMsb.Bind(hwmgr);
            this.ml_dac_off_swp.Bind(hwmgr);
            this.ml_dac_off_sel.Bind(hwmgr);
            this.ml_dac_output_hold.Bind(hwmgr);
            this.ml_selPreVbw_selPreVbw0.Bind(hwmgr);	//	Pre-VBW pts selection.	
            this.ml_selPreVbw_selPreVbw1.Bind(hwmgr);	//   Pre-VBW pts selection.
            this.ml_selPreVbw_preVbwGain0.Bind(hwmgr);	// Pre-VBW Mux control 
            this.ml_selPreVbw_preVbwGain1.Bind(hwmgr);
            this.ml_selPreVbw_preVbwOffset0.Bind(hwmgr);
            this.ml_selPreVbw_preVbwOffset1.Bind(hwmgr);
            this.ml_adcCtl_adcInvMsb.Bind(hwmgr);
            this.ml_fltEn_detSource.Bind(hwmgr); 	//Detector Source for Digital Logarithmic Detector
            this.ml_freqCtl_magOffs.Bind(hwmgr);	//Offset: None for Toronado.
            this.ml_freqOff_freqOffs.Bind(hwmgr);
            this.ml_bvwCtl_filtAcum0.Bind(hwmgr);	//BVW and AVG Channel 1	
            this.ml_bvwCtl_filtAcum1.Bind(hwmgr);
            this.ml_bvwCtl_qpd.Bind(hwmgr);
            this.ml_bvwCtl_vbwDecay.Bind(hwmgr);
            this.ml_bvwCtl_phWrap0.Bind(hwmgr);
            this.ml_bvwCtl_phWrap1.Bind(hwmgr);
            this.ml_bvwCtl_postDist0.Bind(hwmgr);
            this.ml_bvwCtl_postDist1.Bind(hwmgr);
            this.ml_bvwCtl_selDist0.Bind(hwmgr); 	// Detector channel zero output select
            this.ml_bvwCtl_selDist1.Bind(hwmgr); 	// Detector channel one output select
            this.ml_bvwCtl_filtAcum0_2.Bind(hwmgr); 	//BVW and AVG Channel 1	
            this.ml_bvwCtl_filtAcum1_2.Bind(hwmgr);
            this.ml_bvwCtl_qpd_2.Bind(hwmgr);
            this.ml_bvwCtl_vbwDecay_2.Bind(hwmgr);
            this.ml_bvwCtl_phWrap0_2.Bind(hwmgr);
            this.ml_bvwCtl_phWrap1_2.Bind(hwmgr);
            this.ml_bvwCtl_postDist0_2.Bind(hwmgr);
            this.ml_bvwCtl_postDist1_2.Bind(hwmgr);
            this.ml_bvwCtl_selDist0_2.Bind(hwmgr);
            this.ml_bvwCtl_selDist1_2.Bind(hwmgr);
            this.ml_peakCtl_detMode0.Bind(hwmgr);	//Detector Config	
            this.ml_peakCtl_detMode1.Bind(hwmgr);
            this.ml_peakCtl_detMode2.Bind(hwmgr);
            this.ml_peakCtl_detMode3.Bind(hwmgr);
            this.ml_peakCtl_peakLog0.Bind(hwmgr);
            this.ml_peakCtl_peakLog1.Bind(hwmgr);
            this.ml_peakCtl_peakLog0_2.Bind(hwmgr);
            this.ml_peakCtl_peakLog1_2.Bind(hwmgr);
            this.ml_freqOff_freqLockBw.Bind(hwmgr);	//Freq acq and trk	
            this.ml_freqOff_carrTrack.Bind(hwmgr);
            this.ml_freqOff_clrFreqLock.Bind(hwmgr);
            this.ml_freqOff_freqGateEn.Bind(hwmgr);
            this.ml_freqOff_freqDetBw.Bind(hwmgr);
            this.ml_freqCount_CntClr.Bind(hwmgr); 	//#Frequency Count
            this.ml_freqCount_CntEn.Bind(hwmgr);
            this.ml_freqCount_zeroCrossCount.Bind(hwmgr);
            this.ml_freqCount_countPeriod.Bind(hwmgr);
            this.ml_freqCount_deltaPhase.Bind(hwmgr);
            this.ml_freqCount_countDone.Bind(hwmgr);
            this.ml_track_n_hold.Bind(hwmgr);	//TRACK Control	
            this.ml_hold_suppress.Bind(hwmgr);	//HOLD Control	
            this.ml_dacSel_dacShift1.Bind(hwmgr);
            this.ml_dac_final_shift.Bind(hwmgr);	//AL analog demod finishing.	
            this.ml_dac_offs1.Bind(hwmgr);
            this.ml_SweepCpuStop.Bind(hwmgr);	//FREQ SWEEP Control	
            this.ml_TriggerEnableQualified.Bind(hwmgr);	//SWEEP Control 	
            this.ml_StartNewSweep.Bind(hwmgr);
            
            
            this.ml_DitherOn.Bind(hwmgr); 	
            
                       
            this.ml_fwRevisionID.Bind(hwmgr);
            if (this.ml_sys_dcm_reset != null)
                this.ml_sys_dcm_reset.Bind(hwmgr);

            if (this.ml_dcm_sys_locked != null)
                this.ml_dcm_sys_locked.Bind(hwmgr);
            if (this.ml_mem_dcm_reset != null)
                this.ml_mem_dcm_reset.Bind(hwmgr);

            if (this.ml_dcm_mem_locked != null)
                this.ml_dcm_mem_locked.Bind(hwmgr);
            if (this.ml_trig_soft_rst != null)
                this.ml_trig_soft_rst.Bind(hwmgr);
            if (this.ml_phLock_phaseLockEn != null)
                this.ml_phLock_phaseLockEn.Bind(hwmgr);
            if (this.ml_phLock_phaseLockBw != null)
                this.ml_phLock_phaseLockBw.Bind(hwmgr);
                     
            // finally tell the hardware
            m_ToronadoIOSession = null;

            // attempt to open device driver 
            DriverName += this.HardwareSuffix;
            // In simulated mode no session is opened and m_ToronadoIOSession stays null.
            // DriverName already has HardwareSuffix appended at this point.
            if (false == this.SimulatedHardware)
            {
                try
                {
                    // Any failure to open the device becomes an exception naming the path, and
                    // Bind stops before the companion lookups below.
                    m_ToronadoIOSession =  new NativeWrapper.IOSession(
                                                       DriverName, FileAccess.ReadWrite, 
                                                       FileShare.ReadWrite, true);
                }
                catch
                {
                    m_ToronadoIOSession = null;
                    throw new System.Exception("Unable to open digital IF device driver with path: " + DriverName);
                }
            }

            // Each lookup uses an "as" cast, so a missing or differently typed object yields null
            // instead of an exception.
            m_ToronadoAnalogDemod = hwmgr.GetHardware("ToronadoAnalogDemodControl") as ToronadoAnalogDemodControl;
            m_ToronadoDmaDriver = hwmgr.GetHardware("ToronadoDmaDriver") as ToronadoDmaDriver;
            m_ToronadoMemoryController = hwmgr.GetHardware("ToronadoMemoryController") as ToronadoMemoryController;

        }
        

        /// <summary>
        /// Init only resets the board. The reset relies on the bindings and lookups made in Bind.
        /// </summary>
        public override void Init()
        {
            ResetDigitalIf();
        }

        #region resetDigitalIf

        /// <summary>
        /// When the firmware is revision 13649 or later and all six reset-related fields are bound,
        /// it locks the system clock manager, then the memory clock manager, and only then asserts
        /// soft reset. Otherwise it pulses SoftReset. In both cases the memory controller is then
        /// set up if present.
        /// </summary>
        public void ResetDigitalIf()
        {       
            // The loop "while (count++ <= dcmIter)" starting at 0 allows up to seven attempts per
            // clock manager. Each attempt waits 2 × 0.2 s, so a manager that never locks costs
            // about 2.8 s.
            int dcmIter = 5;
            double dcmTime = 0.2;
            if ((this.ml_sys_dcm_reset != null) && (this.ml_sys_dcm_reset.Bound == true) &&
                (this.ml_dcm_sys_locked != null) && (this.ml_dcm_sys_locked.Bound == true) &&
                (this.ml_mem_dcm_reset != null) && (this.ml_mem_dcm_reset.Bound == true) &&
                (this.ml_dcm_mem_locked != null) && (this.ml_dcm_mem_locked.Bound == true) &&
                (this.ml_trig_soft_rst != null) && (this.ml_trig_soft_rst.Bound == true) &&
                (this.ml_SoftReset != null) && (this.ml_SoftReset.Bound == true) &&
                (this.ControlCodeVersion >= 13649)
               )
            {
                // need to reset sys_dcm and mem_dcm

                bool success = true;
                int val = 0;
                int count = 0;

                // reset sys_dcm
                do
                {
                    // Pulse: drive the reset low, then high, hold 0.2 s, release, wait another 0.2
                    // s, and read the lock bit. Any non-zero value ends the retries.
                    this.ml_sys_dcm_reset.Set(0);
                    this.ml_sys_dcm_reset.Set(1);
                    SystemTimer.Tarry(dcmTime);
                    this.ml_sys_dcm_reset.Set(0);
                    SystemTimer.Tarry(dcmTime);
                    this.ml_dcm_sys_locked.Get(ref val);

                    if (val != 0)
                    {
                        break;
                    }

                } while (count++ <= dcmIter);

                // If the system manager never locks, the memory manager is not tried and no soft
                // reset is issued.
                if (0 == val)
                {
                    // sys_dcm isn't locking, so get out and just pulse soft reset
                    success = false;                    
                }
                else
                {
                    // try to lock mem_dcm
                    val = 0;
                    count = 0;
                    do
                    {
                        this.ml_mem_dcm_reset.Set(0);
                        this.ml_mem_dcm_reset.Set(1);
                        SystemTimer.Tarry(dcmTime);
                        this.ml_mem_dcm_reset.Set(0);
                        SystemTimer.Tarry(dcmTime);
                        this.ml_dcm_mem_locked.Get(ref val);

                        if (val != 0)
                        {
                            break;
                        }

                    } while (count++ <= dcmIter);

                    if (0 == val)
                    {
                        success = false;
                    }
                }

                // Soft reset is asserted only after both managers report lock. On this path
                // SoftReset is left at 1, unlike the pulse in the other branch.
                if (success == true)
                {
                    // soft reset
                    this.ml_SoftReset.Set(1);
                    this.ml_trig_soft_rst.Set(1);
                }

            }
            else if ((this.ml_SoftReset != null) && (this.ml_SoftReset.Bound == true))
            {
                // Simpler path for older firmware or unbound clock-manager fields: SoftReset goes
                // to 1 and straight back to 0.
                this.ml_SoftReset.Set(1); // offline
                this.ml_SoftReset.Set(0);
            }

            // Runs after either reset path, or after a failed lock. It waits 0.2 s and passes the
            // same 0.2 s to SetupMemoryController.
            if (this.m_ToronadoMemoryController != null)
            {
                //pulse and wait for data FIFO and active buffer control to reset
                SystemTimer.Tarry(dcmTime);

                this.m_ToronadoMemoryController.SetupMemoryController(dcmTime);
            }

        }

        #endregion
        
        /*======================================================================================*/
        public virtual void SetupDemod(double signalPower)
        {
         
            if (isT2Hardware )
            {
                ml_dac_final_shift.Set(0);
                ml_dacSel_dacInvMsb.Set(0);
            }
            else
            {
                ml_dac_final_shift.Set(0);
                ml_dacSel_dacInvMsb.Set(0);
            }


            // The DAC offset is cleared before the attenuation choice.
            ml_dac_offs1.Set(0);

            // turnaround control: attenuate the DAC when the interpolator
            // scaling exceeds the fine decimation gain
            if ( -6.0206 * (InterpScale - 2 * Math.Log( DecFine + 1, 2 )) > -3.528)
            {
                // The test puts InterpScale minus 2·log2(DecFine+1) into dB. DecFine 0, 1 or 3
                // give exactly 0 dB, which selects DacAttn 1. DecFine 2 gives InterpScale 4
                // against 2·log2 3 ≈ 3.17, so -6.0206 × 0.83 ≈ -5.0 dB, which is below -3.528 and
                // selects DacAttn 0 with DacShift1 1. Both values are read from the registers, so
                // SetDecimation must run first.
                DacAttn = 1;
                DacShift1 = 0;
            }
            else
            {
                DacAttn = 0;
                DacShift1 = 1;
            }
        }


        public void SetupReconstructedIF(bool arg,bool isDACNormalBetweenSweep)
        {
            // True routes the reconstructed IF to the DAC: mode 0, source 1, output hold released,
            // off-select 1, and off-sweep 0 or 1 depending on isDACNormalBetweenSweep.
            if (arg)
            {
                this.DacMode = 0;
                this.DacSource = 1;
                this.DacOutputHold = 0;
                this.DacOffSel = 1;
                if (isDACNormalBetweenSweep)
                    this.DacOffSwp = 0;
                else
                    this.DacOffSwp = 1;
            }
            else
            {
                // Disabling asserts the output hold before switching mode and source, the reverse
                // of the order used when enabling.
                this.DacOutputHold = 1;
                this.DacMode = 1;
                this.DacSource = 0;
            }
        }


        
        // Detectors that use the averaging pattern
        //
        private bool IsAvgDet(DetectorMode detMode)
        {
            // AVG, PSDAVG, SIMAVG and SAMPLE count as averaging detectors. PreviewChannelsUsed
            // tests the same four modes inline, so a change here needs the same change there.
            bool result = false;
            
            switch(detMode)
            {
                case DetectorMode.AVG:
                case DetectorMode.PSDAVG:
                case DetectorMode.SIMAVG:
                case DetectorMode.SAMPLE:
                    result = true;
                    break;
                case DetectorMode.POS:
                case DetectorMode.NEG:
                case DetectorMode.PSD:
                default: 
                    // nothing
                    break;
            }
            return result;
        }


        /* Setup VBW and detector for multiple channels*/
        public void SetVideoProcessing(double[] vbws, DetectorMode[] modes, 
                                       VBWAverageType[] avgTypes, int channelCount, 
                                       bool interpolating, bool analogOutOn)
        {
            // Maps up to four requested detectors onto VBW slots and detector channels, then
            // programs modes, average types and VBW codes. vbws, modes and avgTypes are indexed by
            // requested channel and need at least as many entries as the clamped channelCount.
            int i;

            // clear "DetectorInfo" data struct for each channel
            for (i = 0; i < m_DetectorInfo.Length; i++)
            {
                // Every slot is cleared first, so detectors absent from this request leave their
                // channel marked unused.
                m_DetectorInfo[i].Reset();
            }

            //clear "VbwInfo" data struct for each channel
            for (i = 0; i < m_VbwInfo.Length; i++)   
            {
                m_VbwInfo[i].Reset();
            }

            m_ChannelsUsed = 0;

            if (channelCount < 1)
            {
                // channelCount is clamped to 1 to 4. For example, 0 becomes 1, so index 0 of each
                // array is read even for an empty request.
                channelCount = 1;
            }
            else if (channelCount > sm_AvailableChannels)
            {
                channelCount = sm_AvailableChannels;
            }
            
          
            
            // first scan and find the distinguished detectors: "MPK" and "AVG"
            int mpk = -1;
            // In this scan the last POS detector becomes mpk, the first averaging detector becomes
            // avg1, and each later averaging detector overwrites avg2. With three averaging
            // detectors the middle one therefore falls to the extra-detector loop below.
            int avg1 = -1;
            int avg2 = -1;
            for (int ix = 0; ix < channelCount; ix++)
            {
                //Detect Max Peak
                if(modes[ix] == Agilent.Physics.DetectorMode.POS)
                {
                    // A POS detector skips the averaging test, so it can be both mpk and a
                    // non-averaging detector only once.
                    mpk = ix;
                    continue;
                }
                //Detect Average
                else if (IsAvgDet(modes[ix]))
                {
                    if (avg1 == -1)
                    {
                        avg1 = ix;
                    }
                    else
                    {
                        avg2 = ix;
                    }
                }
    
             }
         
            // slot the average in the first VBW structure
            // first slot is proximate to the averaging bank
            if (avg1 != -1)
            {
                // The first averaging detector always takes slot 0, which feeds the first
                // averaging bank.
                m_VbwInfo[0].vbw = vbws[avg1];
                m_VbwInfo[0].avgType = avgTypes[avg1];
     
                m_VbwInfo[0].detectors[0].index = avg1;
                if (false == interpolating)
                {   
                    //Process for leaky (non triggered) sweep
                    m_VbwInfo[0].filters = 0;
                    // The non-interpolating average uses two detector entries for the same
                    // requested index, bitfields 5 and 6 with an average count offset of 1 and
                    // zero filters. AverageDetectorInUse recognises this pair.
                    m_VbwInfo[0].detectors[0].bitfield = 5;
                    m_VbwInfo[0].detectors[0].avgCntOffset = 1;
                    m_VbwInfo[0].detectors[1].index = avg1;
                    m_VbwInfo[0].detectors[1].bitfield = 6;
                }
                else
                {
                    //Process for triggered sweep
                    m_VbwInfo[0].detectors[0].bitfield = 0; 
                }

                // reset the zero pt de-embed flag in the second Vbw structure
                m_VbwInfo[1].vbw = -1;
                m_DetectorInfo[0].CopyFrom(m_VbwInfo[0].detectors[0]);
                m_DetectorInfo[1].CopyFrom(m_VbwInfo[0].detectors[1]);
            }
              
           
            // 2nd slot is for a second original detector or an averaging channel
            // spanning the second averaging bank ie. Detectors[2]-[3]
            //
            if (avg2 != -1)
            {
                // A second averaging detector takes slot 2. Bitfield 13 is 5 + 8 and bitfield 8 is
                // 0 + 8, matching GetBitPattern's +8 for slots 2 and 3.
                m_VbwInfo[2].vbw = vbws[avg2];
                m_VbwInfo[2].avgType = avgTypes[avg2];
    
                m_VbwInfo[2].detectors[0].index = avg2;
                if (false == interpolating)
                {
                    // leaky sweep process
                    m_VbwInfo[2].filters = 0;
                    // Its average count offset is -1, the opposite sign of the first bank's
                    // offset.
                    m_VbwInfo[2].detectors[0].bitfield = 13;
                    m_VbwInfo[2].detectors[0].avgCntOffset = -1;
                }
                else
                {
                    // triggered sweep process
                    m_VbwInfo[2].detectors[0].bitfield = 8;
                }
    
                //update "DetectorInfo" struct with "VbwInfo" informatioin for channel 2
                m_DetectorInfo[2].CopyFrom(m_VbwInfo[2].detectors[0]);
            }
      

            // next slot is for the (max peak if present) detector
            // spanning the lower detector bank    
            // ( override previous channel assignments  )
            if (mpk != -1)
            {
                // A POS detector overwrites slot 2 even if a second average was placed there, and
                // is always programmed as a voltage average with bitfield 8.
                m_VbwInfo[2].vbw = vbws[mpk];
                m_VbwInfo[2].avgType = Agilent.Physics.VBWAverageType.VOLTAGE;
    
                m_VbwInfo[2].detectors[0].index = mpk;

                m_VbwInfo[2].detectors[0].bitfield = 8;

                // update DetectorInfo struct. ie. the core algorithm for
                // arranging detectors into bitfieds with VBW channel assignments
                if (channelCount == 1 || (channelCount == 2 && avg1 == -1))
                {
                    // One channel, or two channels with no averaging detector, puts the POS
                    // detector on detector channel 0; otherwise it uses channel 2. For example,
                    // modes {POS, NEG} give POS on channel 0 and NEG on channel 1.
                    this.m_DetectorInfo[0].CopyFrom(m_VbwInfo[2].detectors[0]);
                }
                else
                {
                    this.m_DetectorInfo[2].CopyFrom(m_VbwInfo[2].detectors[0]);
                }
            }
      

            
            // next slot is for the extra detector blocks...
            // 
            //
            for(i = 0; i < channelCount; i++)
            {
                // Detectors that are neither averaging detectors placed above nor the POS detector
                // are placed here.
                if(   i != avg1
                   && i != avg2 
                   && i != mpk
                  )   // leave 2, 3 for first two averaging banks
                {
                    if(    mpk != -1    // override previous channel assignments 
                        && channelCount == 2 
                      )
                    {
                        // With POS and exactly two channels, the other detector uses VBW slot 3
                        // but detector channel 1. Its bitfield always comes from the detector mode
                        // with the slot-3 offset: for NEG that is 1 + 8 = 9.
                        this.m_VbwInfo[3].vbw = vbws[i];
                        this.m_VbwInfo[3].avgType = avgTypes[i];
          
                        this.m_VbwInfo[3].detectors[0].index = i;
                        this.m_VbwInfo[3].detectors[0].bitfield = GetBitPattern(modes[i],3);

                        this.m_DetectorInfo[1].CopyFrom(m_VbwInfo[3].detectors[0]);

                    }
                    else
                    {
                        // "5" detector channels.  (VbwInfo[] ). First [0] and [2] spaces are
                        // common VBW BW structures used for sims average.  While [1] and [2]
                        // hold the simulated average structure.  This branch allows you to use
                        // up those open slots.
                        for (int j = 0; j < sm_AvailableVbws; j++)
                        {
                            // Takes the first slot whose vbw is still 0. Example: modes {NEG, PSD}
                            // with no averaging detector fill slots 0 and 1 with bitfield 1 each,
                            // on detector channels 0 and 1.
                            if (m_VbwInfo[j].vbw == 0)
                            {
                                m_VbwInfo[j].vbw = vbws[i];
                                m_VbwInfo[j].avgType = avgTypes[i];
           
                                m_VbwInfo[j].detectors[0].index = i;
                                if (false == interpolating)
                                {
                                    // The bitfield depends on the slot as well as the mode,
                                    // because slots 2 and 3 add 8.
                                    m_VbwInfo[j].detectors[0].bitfield = GetBitPattern(modes[i], j);
                                }
                                else
                                {
                                    // Interpolating sweeps use the zero-de-embed pattern, which is
                                    // 0 on slots 0 and 1 and 8 on slots 2 and 3.
                                    m_VbwInfo[j].detectors[0].bitfield = GetBitPattern(DetectorMode.ZERODEEMBED, j);
                                }
                                m_DetectorInfo[j].CopyFrom(m_VbwInfo[j].detectors[0]);
            
                                // Only one slot is used per detector. A detector that finds no
                                // free slot gets no channel.
                                break;
                            }
                        }
                    } // else...branching on MPK and averaging cases for channel assignment
                }// if ...branching for non-AVG nor MPK detector  channel assignment
            }// for ...looping across all channels for divvying up VBW and Detector


            // tweaks
            if(    m_VbwInfo[1].vbw == 0  // adjustments: if the VBW structure is empty then reset index and
               &&  m_PreviousAverageTypes[1] != Agilent.Physics.VBWAverageType.LOGPOWER
              )  
            {
                // here the first simulated average portion of the demodulator is reset for a "LOGPOWER" mode.
                this.SetAverageType(Agilent.Physics.DetectorMode.ZERODEEMBED, Agilent.Physics.VBWAverageType.LOGPOWER, 1);
            }

            // Empty slots 1 and 3 are set to log-power distribution unless the recorded previous
            // type is already LOGPOWER. m_PreviousAverageTypes is not updated by these two resets.
            if(    m_VbwInfo[3].vbw == 0  // adjustments: if the VBW structure is empty then reset index and
               &&  m_PreviousAverageTypes[3] != Agilent.Physics.VBWAverageType.LOGPOWER
              )  
            {
                // here the second simulated average portion of the demodulator is reset for a "LOGPOWER" mode
                this.SetAverageType(Agilent.Physics.DetectorMode.ZERODEEMBED, Agilent.Physics.VBWAverageType.LOGPOWER, 3);
            }

            
            
            

            // now check to see how many "detector channels" you need for the sweep
            /*********************************************************/
            int maxChan = 0;
            // Writes the detector mode for each occupied channel.
            for (int ix = 0; ix < sm_AvailableChannels; ix++)
            {
                if (m_DetectorInfo[ix].index != -1)
                {
                    // set up detector
                    this.SetDetectorMode(ix, m_DetectorInfo[ix].bitfield);
                    // maxChan is the highest occupied channel. Any use of channel 2 or 3 reports
                    // four channels: detectors on 0 and 2 give 4, on 0 and 1 give 2.
                    maxChan = ix;
                }
            }

            // fold the channel count down to as litte channels as possible 
            // since channels 2 and 3 are extra blocks of detectors.
            if(maxChan >= 2)
                m_ChannelsUsed = 4;
            else
                m_ChannelsUsed = maxChan+1;
           
            
             
            // inner loop - calculates the digital VBW bandwidth 
            // and computes the number of points needed for the 'skirt' portion
            double skirt = 0;
            // Only slots with a positive VBW are programmed, which skips free slots and the -1
            // reservation in slot 1.
            for(i = 0; i < sm_AvailableVbws; i++)
            {
                if(m_VbwInfo[i].vbw > 0)
                {
                    // at the start the steady state PDSF will still have
                    // its coefficients left over from the last sweep.  We
                    // need to zero out channel [0]'s PDSF.
                    if(i == 0)
                    {
                        // Slot 0 clears its pre-VBW selection. Any other slot stops the analog
                        // demodulator, but only for multi-channel requests.
                        this.ml_selPreVbw_selPreVbw0.Set(0);
                    }
                    else
                    {
                        // same as above but for channel [1]'s PDSF
                        if(channelCount > 1) // but, only actually need to de-sweep multiple channels.
                        {
                            if(null != this.m_ToronadoAnalogDemod)
                            {
                                this.m_ToronadoAnalogDemod.StopDemod();
                            }
                        }
                    }
                                        
                    // "5" is the binary pattern for simulated averaging ...see detector arrangment module
                    // for deeper looks at bit field value patterns
                    if (m_VbwInfo[i].detectors[0].bitfield == 5 || 
                        m_VbwInfo[i].detectors[0].bitfield == 13)
                    {
                        // Bitfields 5 and 13 are the non-interpolating averaging banks. They get
                        // AVG distribution (postDist 1) and add nothing to the settling time.
                        // Every other slot adds its CalculateVBWSettling value, and skirt keeps
                        // the maximum.
                        this.SetAverageType(Agilent.Physics.DetectorMode.AVG, m_VbwInfo[i].avgType, i);
                    }
                    else
                    {
                        this.SetAverageType(Agilent.Physics.DetectorMode.ZERODEEMBED, m_VbwInfo[i].avgType, i);

                        skirt = Math.Max(CalculateVBWSettling(i), skirt);
                    }
                    

                    if(i == 2 && mpk == -1 && m_previousWasQPD == true)
                    {
                        // When the previous call used POS and this one does not, slot 2 is first
                        // forced to the widest VBW and then rewritten. m_UpdateVbw makes
                        // SetVideoBandwidth write even if the cached values match.
                        ForceWideVBWSettling(i);
                        this.m_UpdateVbw = true;
                        this.SetVideoBandwidth(m_VbwInfo[i].vbw, i, m_VbwInfo[i].filters, m_VbwInfo[i].avgType);
                    }
                    else
                    {
                        // When analog out is on, slots 0 and 2 also program VBW channel 1, which
                        // updates channel 1's cache.
                        if (true == analogOutOn && ( i == 0 || i ==2))
                        {
                            //SetVideoBandwidth sets up the digital VBW which
                            //is being shared by the Analog Out so we must
                            //also make the call for both AVG channels
                            this.SetVideoBandwidth(m_VbwInfo[i].vbw, i, m_VbwInfo[i].filters, m_VbwInfo[i].avgType);
                            this.SetVideoBandwidth(m_VbwInfo[i].vbw, 1, m_VbwInfo[i].filters, m_VbwInfo[i].avgType);
                        }
                        else
                            this.SetVideoBandwidth(m_VbwInfo[i].vbw, i, m_VbwInfo[i].filters, m_VbwInfo[i].avgType);
                    }

                    // Recorded after programming, so the next call can detect a switch to
                    // LOGPOWER.
                    this.m_PreviousAverageTypes[i] = m_VbwInfo[i].avgType;
                }
            }

            // Remembered for the next call's slot-2 wide settle.
            this.m_previousWasQPD = mpk != -1;
            PhysicsTrace.Trace(TraceEventType.Resume, 
                String.Format("ToronadoDigitalIf::Updating settling time {0:E}", skirt));
            // Publishes the worst-case VBW settling time, which is 0 when every slot is an
            // averaging bank or empty.
            HadsHardwareSettling.Instance.VBWSettlingTimeSec = skirt;


      
            // reset VBW update flag
            this.m_UpdateVbw = false;

            // member to center peak event log on peak  0bin
            this.ml_peakCtl_peakLog0.Set(1);
            this.ml_peakCtl_peakLog1.Set(1);
            this.ml_peakCtl_peakLog0_2.Set(1);
            this.ml_peakCtl_peakLog1_2.Set(1);



        }

        public bool ForceClearChirpFilter
        {
            // SetIfBandwidth reads this flag but does not reset it, so the caller must clear it.
            get { return this.m_forceClearChirpFilter; }
            set { this.m_forceClearChirpFilter = value; }
        }


////======================================================================    
        public double SetIfBandwidth(double requestBw, IfBwTypeSELECT mode, SacqReqTypes acqType)
        {
            // Shorthand that always clears the interpolator.
            return this.SetIfBandwidth(requestBw, mode, acqType, true);
        }

        public double SetIfBandwidth(double requestBw, IfBwTypeSELECT mode, SacqReqTypes acqType, bool forceInterpClear)
        {
            // Looks up the table entry for the request and reprograms filter mode, alignment
            // delays, decimation and RBW scale only when bandwidth, type or the chirp flag
            // changed. It returns the bandwidth from the table entry.
            this.m_IfBandwidthUpdated = false;

            // actual bw set to digital filters
            double actualBwSet = requestBw;

            ToronadoIfBwInfo info = new ToronadoIfBwInfo();
            // A failed lookup writes a critical trace.
            if (!m_IfBwInfoTable.GetIfBwInfo(ref info, requestBw, mode))
            {
                PhysicsTrace.Trace(TraceEventType.Critical, 
                    String.Format("ToronadoDigitalIf::setIfBandwidth(PROBLEM): can't getIfBwInfo() " +
                        "req {0} type {1}", requestBw, (int)mode));
                actualBwSet = 0.0;
            }

            actualBwSet = info.ifBw;

            // Example: two consecutive calls for the same Gaussian bandwidth skip reprogramming on
            // the second call unless ForceClearChirpFilter is set.
            bool updateBW = (actualBwSet != m_CurrentIfBw || mode != m_CurrentIfBwType || this.ForceClearChirpFilter);
            if (isT2Hardware)
            {
                updateBW = updateBW || (acqType != this.m_CurrentAcquisitionType);               
            }

            if ( updateBW)
            {
                this.m_IfBandwidthUpdated = true;

                int coarse = info.coarseDec; // Coarse and fine dec are changed though setDecimation
                int fine = info.fineDec; // Coarse and fine dec are changed though setDecimation
                int alignCode = info.alignCode;

                // firm ware register to make filt lo and peak hi wide IF bw. init filtMode to FIR

                // GAUSSIAN IF BW PROCESSING
                switch (mode)
                {
                    case IfBwTypeSELECT.ifbwGAUSSIAN:
                        // Gaussian: FIR mode 1 only at exactly 5 or 6 MHz, Hilbert peaking from 8
                        // MHz, and FlatWide above 3 MHz. Flat-top: mode 0 at exactly 4 MHz or from
                        // 8 MHz, otherwise 1, so 2 MHz gives FiltMode 1, HilbPeakg 0 and FlatWide
                        // 0. The Preview response methods derive widenedFlatTop and wideHilbert
                        // from similar tests.
                        FiltMode = (actualBwSet == 5.0E6 || actualBwSet == 6.0E6)? (uint)1: (uint)0;
                        HilbPeakg = (actualBwSet >= 8.0E6) ? (uint)1 : (uint)0;
                        FlatWide = (actualBwSet > 3.0E6) ? (uint)1 : (uint)0;
                        break;
                    case IfBwTypeSELECT.ifbwFLATTOP:
                        FiltMode = (actualBwSet == 4.0E6 || actualBwSet >= 8.0E6) ? (uint)0 : (uint)1;
                        HilbPeakg = (actualBwSet >= 8.0E6) ? (uint)1 : (uint)0;
                        FlatWide = (actualBwSet > 3.0E6) ? (uint)1 : (uint)0;
                        break;
                    case IfBwTypeSELECT.ifbwCUSTOM:
                        FlatWide = 0;
                        FiltMode = 0;
                        HilbPeakg = 0;
                        break;
                }

                PhysicsTrace.Trace(TraceEventType.Resume, 
                    String.Format("ToronadoDigitalIf::SetIfBandwidth alignCode = 0x{0:X}", alignCode));
                // The order matters: SetRbwScale reads RbwDelays and PdsfDecRate back from the
                // registers, so the delays and decimation must be written first.
                this.RbwDelays = alignCode;
                this.SetDecimation((uint)coarse, (uint)fine);
                this.SetRbwScale();

                PhysicsTrace.Trace(TraceEventType.Information, 
                    String.Format("ToronadoDigitalIf::setIfBandwidth( {0:0.##}, {1} ) actualBwSet {2:0.##}", 
                    requestBw / 1000.0, mode, actualBwSet / 1000.0));

                // new hardware settling mgmt stuff..
                // signal dependent red vertical line member func.
                HadsHardwareSettling.Instance.RBWSettlingTimeSec = this.CalculateBWSettling(mode, actualBwSet);


                // announce an upcoming VBW update since the underlying PDSF must 
                // be syncd with the interpolator comb
                m_UpdateVbw = true;
            }

            // After an analog-demod sync the interpolator is always cleared and the sync flag
            // consumed. Otherwise it is cleared only when forceInterpClear is set. SetDecimation
            // also clears it whenever the decimation changes.
            if (this.m_ToronadoAnalogDemod != null && 
                 this.m_ToronadoAnalogDemod.ADemodSync == true)
            {
                 // clear the interpolator, which is needed in ADemod sweeps
                 this.ClearInterpolator();

                 this.m_ToronadoAnalogDemod.ADemodSync = false;
            }
            else if(true == forceInterpClear)
            {
                 // clear the interpolator
                 this.ClearInterpolator();
            }

            // store new IF BW for frequency response calculations
            m_CurrentIfBw = actualBwSet;
            // Stored even when nothing was reprogrammed, so the next call compares against the
            // latest request.
            m_CurrentIfBwType = mode;
            m_CurrentAcquisitionType = acqType;

            // return actual IF bw set
            return actualBwSet;
        }

        /// <summary>
        /// Returns early when both registers already hold the requested values, so the demod update
        /// and interpolator clear happen only on a real change.
        /// </summary>
        public void SetDecimation(UInt32 coarse, UInt32 fine)
        {
            // only do this if we need to
            if (this.DecCoarse == coarse && this.DecFine == fine)
            {
                return;
            }

            this.DecCoarse = coarse;
            this.DecFine = fine;
            // Example: fine 2 gives DecSquared 9 and InterpScale ceil(2·log2 3) = 4. Fine 0 gives
            // 1 and 0. Both values go to both interpolator copies.
            this.DecSquared = (fine + 1) * (fine + 1);
            this.InterpScale = (uint)Math.Ceiling(2.0 * Math.Log((double)(fine + 1), 2.0));

            // The demodulator decimation is updated before the interpolator is cleared.
            m_ToronadoAnalogDemod.UpdateDemodDecimation();

            this.ClearInterpolator();
        }

        /// <summary>
        /// Pulses the clear bit 1 then 0 on both interpolator copies.
        /// </summary>
        public void ClearInterpolator()
        {
            this.ml_interp_interpClear.Set(1);//reset data in interpolator
            this.ml_interp_interpClear.Set(0);//reset data in interpolator
            this.ml_interp_interpClear_2.Set(1);//reset data in interpolator
            this.ml_interp_interpClear_2.Set(0);//reset data in interpolator  
        }
        
        /// <summary>
        /// Streaming variant: requested channels 0 and 1 always map to slots 0 and 1 and detector
        /// channels 0 and 1, so vbws, modes and avgTypes need at least two entries.
        /// </summary>
        public void SetVideoProcessingStreamCh1(double[] vbws, DetectorMode[] modes, 
                                       VBWAverageType[] avgTypes, int channelCount, 
                                       bool interpolating)
        {
            int i;

            // clear "DetectorInfo" data struct for each channel
            for (i = 0; i < m_DetectorInfo.Length; i++)
            {
                m_DetectorInfo[i].Reset();
            }

            //clear "VbwInfo" data struct for each channel
            for (i = 0; i < m_VbwInfo.Length; i++)   
            {
                m_VbwInfo[i].Reset();
            }

            m_ChannelsUsed = 0;

            //Stream CH1
            m_VbwInfo[0].vbw = vbws[0];
            m_VbwInfo[0].avgType = avgTypes[0];
            m_VbwInfo[0].detectors[0].index = 0;

            //Stream CH2
            m_VbwInfo[1].vbw = vbws[1];
            m_VbwInfo[1].avgType = avgTypes[1];
            m_VbwInfo[1].detectors[0].index = 1;

            if (false == interpolating)
            {
                m_VbwInfo[0].detectors[0].bitfield = GetBitPattern(modes[0],0);
                m_VbwInfo[1].detectors[0].bitfield = GetBitPattern(modes[1],1);
            }
            else
            {
                // Interpolating streams use bitfield 0 on both channels.
                m_VbwInfo[0].detectors[0].bitfield = 0;
                m_VbwInfo[1].detectors[0].bitfield = 0;
            }
               


            m_DetectorInfo[0].CopyFrom(m_VbwInfo[0].detectors[0]);
            m_DetectorInfo[1].CopyFrom(m_VbwInfo[1].detectors[0]);

 
            // now check to see how many "detector channels" you need for the sweep
            /*********************************************************/
            for (int ix = 0; ix < sm_AvailableChannels; ix++)
            {
                // Counts occupied detector channels, with 3 rounded up to 4 as in
                // PreviewChannelsUsed.
                if (m_DetectorInfo[ix].index != -1)
                {
                    // set up detector
                    this.SetDetectorMode(ix, m_DetectorInfo[ix].bitfield);
                    this.m_ChannelsUsed++;
                }
            }
                
            if(this.m_ChannelsUsed == 3)
                this.m_ChannelsUsed = 4;
             
            // inner loop - calculates the digital VBW bandwidth 
            // and computes the number of points needed for the 'skirt' portion
            double skirt = 0;
   
            // at the start the steady state PDSF will still have
            // its coefficients left over from the last sweep.  We
            // need to zero out channel 0's PDSF.
            i = 0;
            // Only slot 0's distribution, VBW and settling are programmed here. Slot 1 gets its
            // detector mode above but no VBW code.
            if (m_VbwInfo[i].vbw != 0)
            {
                if (i == 0)
                {
                    this.ml_selPreVbw_selPreVbw0.Set(0);
                }
                else
                {
                    if (null != this.m_ToronadoAnalogDemod)
                        this.m_ToronadoAnalogDemod.StopDemod();
                }
                                    
                // Bitfield 5 results only when the channel-0 mode is AVG, PSDAVG, SIMAVG or
                // SAMPLE.
                if(m_VbwInfo[i].detectors[0].bitfield == 5)
                {
                    this.SetAverageType(Agilent.Physics.DetectorMode.AVG,
                        m_VbwInfo[i].avgType, i);
                }
                else
                {
                    this.SetAverageType(Agilent.Physics.DetectorMode.ZERODEEMBED,
                        m_VbwInfo[i].avgType, i);

                    skirt = Math.Max(CalculateVBWSettling(i), skirt);
                }
           
                this.SetVideoBandwidth(m_VbwInfo[i].vbw, i, 
                    m_VbwInfo[i].filters, m_VbwInfo[i].avgType);
       
                this.m_PreviousAverageTypes[i] = m_VbwInfo[i].avgType;
            }

            PhysicsTrace.Trace(TraceEventType.Resume, 
                String.Format("ToronadoDigitalIf::Updating settling time {0:E}", skirt));
            HadsHardwareSettling.Instance.VBWSettlingTimeSec = skirt;

            // reset VBW update flag
            this.m_UpdateVbw = false;

            // member to center peak event log on peak  0bin
            this.ml_peakCtl_peakLog0.Set(1);
            this.ml_peakCtl_peakLog1.Set(1);
            this.ml_peakCtl_peakLog0_2.Set(1);
            this.ml_peakCtl_peakLog1_2.Set(1);
        }


        /// <summary>
        /// Recomputes the VBW settling time from the current slots without writing any registers.
        /// Averaging-bank bitfields 5, 13, 6 and 14 are excluded, and the maximum is published.
        /// </summary>
        public void SetVBWSettling()
        {
            // inner loop - calculates the digital VBW bandwidth 
            // and computes the number of points needed for the 'skirt' portion
            double skirt = 0;

            for (int i = 0; i < sm_AvailableVbws; i++)
            {
                if (m_VbwInfo[i].vbw != 0)
                {
                    if (m_VbwInfo[i].detectors[0].bitfield != 5 &&
                        m_VbwInfo[i].detectors[0].bitfield != 13 &&
                        m_VbwInfo[i].detectors[0].bitfield !=  6 &&
                        m_VbwInfo[i].detectors[0].bitfield !=  14)
                    {
                        skirt = Math.Max(CalculateVBWSettling(i), skirt);
                    }
                }
            }
            PhysicsTrace.Trace(TraceEventType.Resume,
                String.Format("ToronadoDigitalIf::Updating settling time {0:E}", skirt));
            HadsHardwareSettling.Instance.VBWSettlingTimeSec = skirt;
        }

        /// <summary>
        /// Settling scales as 1 / VBW. At 1 kHz, LOGPOWER gives 1.25 ms, or 19.3 ms when the
        /// previous type on that channel was not LOGPOWER. Power and voltage give 7.35 ms. Any
        /// other type uses 1.25 / VBW. The slot's vbw must be non-zero.
        /// </summary>
        private double CalculateVBWSettling(int channel)
        {
            double settleTime = 0;
            switch (m_VbwInfo[channel].avgType)
            {
                case VBWAverageType.LOGPOWER:
                    {   
                        settleTime = 1.25 / m_VbwInfo[channel].vbw;

                        if (this.m_PreviousAverageTypes[channel] != Agilent.Physics.VBWAverageType.LOGPOWER)
                        {
                            PhysicsTrace.Trace(TraceEventType.Resume, 
                                "ToronadoDigitalIf::Switching to Log Power Average type");
                            settleTime = 19.30 / m_VbwInfo[channel].vbw;
                        }

                        break;
                    }
                case VBWAverageType.POWER:
                    {
                        settleTime = 7.35 / m_VbwInfo[channel].vbw;

                        break;
                    }
                case VBWAverageType.VOLTAGE:
                    {
                        settleTime = 7.35 / m_VbwInfo[channel].vbw;

                        break;
                    }
                default:
                    {
                        settleTime = 1.25 / m_VbwInfo[channel].vbw;
                        break;
                    }
            }
            return settleTime;
        }

      

        public void SetEMIBand(EmiBand emiBand)
        {
            m_emiBand = emiBand;
        }

        /**
        @brief Configure the pre and post VBW
        @details
        Rather than use a shared digital VBW filter, the distributor makes multiple
        local copies of the VBW filter integer numbers used as asynchronous multiplier
        terms.  Controlled via the averagere type.
        The settling group is calculate via the hardware Team and the number is a function
        of VBW and IF BW.
        */
        public double SetVideoBandwidth(double requestBw, int channel, int filter, VBWAverageType avgType)
        { 
            // Writes only when the value, filter or update flag changed.
            return this.SetVideoBandwidth(requestBw, channel, filter, avgType, false); 
        }

        public double SetVideoBandwidth(double requestBw, 
         int channel, int filter, VBWAverageType avgType, bool forceSetup)
        {
            double actualBwSet = requestBw;

            // Needs to be set to 0 for NON EMI Measurements
            this.ml_bvwCtl_qpd.Set(0);
            this.ml_bvwCtl_qpd_2.Set(0);
            // Switching a channel to LOGPOWER first forces the widest VBW and sets m_UpdateVbw, so
            // the code below is always rewritten.
            if(avgType == VBWAverageType.LOGPOWER && 
                this.m_PreviousAverageTypes[channel] != avgType)
            {
                ForceWideVBWSettling(channel);
                this.m_UpdateVbw = true;
            }


            /**********************************************************/
            if ((this.m_CurrentVbws[channel] != actualBwSet ||
                this.m_CurrentFiltAcums[channel] != filter ||
                this.m_UpdateVbw
                )
                ||
                forceSetup == true
                )
            {
                // Worked example with PdsfDecRate 1 and 1 kHz: pole = exp(-4.18879e-4) and log2(1
                // - pole) ≈ -11.2215, so logmult_base ≈ -10.9754. Then shift = -2 - 10 = -12 and
                // logmult = -12 + 2 + 10.9754 ≈ 0.9754, which GetLogmult maps to 5. In this branch
                // logmult is the fractional part of -logmult_base, so it always lies in [0, 1).
                int decimation = this.PdsfDecRate;
                double pole = Math.Exp((requestBw * (double)decimation) * -4.188790204786391E-7);
                double base_number = Math.Log(1.0 - pole, 2.0);
                double logmult_base = 0.2461 + base_number;

                int shift = -2 - (int)((-1.0) * logmult_base);

                UInt32 mult = 0;
                // A non-negative base selects the widest code, the same one ForceWideVBWSettling
                // writes. A base below -30 pins the code at exponent -32 with multiplier 5.
                if (logmult_base >= 0.0)
                {
                    shift = -1;
                    mult = 0;
                }
                else if (logmult_base < -30.0)
                {
                    shift = -32;
                    mult = 5;
                }
                else
                {
                    double logmult = (double)shift + 2.0 - logmult_base;
                    mult = GetLogmult(logmult);
                }

                PhysicsTrace.Trace(TraceEventType.Resume, 
                    String.Format("ToronadoDigitalIf::SetVideoBw {0} exponent {1} multcode {2}",
                        channel, shift, mult));                

                switch (channel)
                {
                    case 0:
                        // The negative exponent is kept as a 16-bit two's-complement pattern: -12
                        // << 4 = -192 becomes 0xFF40, and with multiplier 5 the register gets
                        // 0xFF45.
                        this.ml_vbwBw_vbw0.Set((UInt16)(shift << 4) | (mult & 0x0F));
                        this.ml_bvwCtl_filtAcum0.Set(filter);

                        break;

                    case 1:
                        this.ml_vbwBw_vbw1.Set((UInt16)(shift << 4) | (mult & 0x0F));
                        this.ml_bvwCtl_filtAcum1.Set(filter);

                        break;

                    case 2:
                        this.ml_vbwBw_vbw0_2.Set((UInt16)(shift << 4) | (mult & 0x0F));
                        this.ml_bvwCtl_filtAcum0_2.Set(filter);

                        break;

                    case 3:
                        this.ml_vbwBw_vbw1_2.Set((UInt16)(shift << 4) | (mult & 0x0F));
                        this.ml_bvwCtl_filtAcum1_2.Set(filter);

                        break;

                    default:                        
                        PhysicsTrace.Trace(TraceEventType.Critical,
                            String.Format("ToronadoDigitalIf::ERROR: illegal VBW channel ( {0} )", channel));
                        actualBwSet = 0.0;

                        break;
                }

                // The cache holds what was written, so an unchanged repeat request returns without
                // touching the registers.
                this.m_CurrentVbws[channel] = actualBwSet;
                this.m_CurrentFiltAcums[channel] = filter;

            }
            return actualBwSet;
        }

        public void SetQPDVideoBandwidth(double requestBw, int channel, int filter,
            VBWAverageType avgType, EmiBand emiBand)
        {  
            // The coefficients depend only on the band. Whatever the channel argument, only the
            // second-bank channel-2 registers are written, while the caches are updated for the
            // channel passed in.
            double actualBwSet = requestBw;
            
            // QPD VBW induces and shift
            byte res = 0;
            byte shift1 = 0;
            // QPD decay register value
            ushort decay = 0;

            switch(emiBand) 
            {
                case Agilent.Physics.EmiBand.EmiBandB: 
                    {
                        res = 57;
                        shift1 = 7;
                        // Band B: decay (49 << 4) + 2 = 786 and VBW word (57 << 4) | 7 = 919.
                        decay = (ushort)((49 << 4) + 2);
                    } 
                    break;
                case Agilent.Physics.EmiBand.EmiBandC:
                case Agilent.Physics.EmiBand.EmiBandD:
                case Agilent.Physics.EmiBand.EmiBandE:
                    {
                        // Bands C, D and E: decay 44 << 4 = 704 and VBW word (53 << 4) | 15 = 863.
                        res = 53;
                        shift1 = 15;
                        decay = (ushort)(44 << 4);
                    }
                    break;
                case Agilent.Physics.EmiBand.EmiBandA:
                default:
                    {
                        // Band A and any other band: VBW word (56 << 4) | 15 = 911 and decay (53
                        // << 4) + 7 = 855.
                        res = 56;
                        int shapeRes = 53;
                        shift1 = 15;
                        decay = (ushort)((shapeRes << 4) + 7);
                    }
                    break;
            }

            //Published Spec in XML        
            this.ml_vbwBw_vbw0_2.Set((res << 4) | (shift1 & 0x0F));                        
            // In this word the first value sits above bit 4 and the second in the low nibble, the
            // same layout as the exponent/multiplier code.
            this.ml_bvwCtl_filtAcum0_2.Set(1);            
            this.ml_bvwCtl_vbwDecay_2.Set(decay);

            this.m_CurrentVbws[channel] = actualBwSet;
            this.m_CurrentFiltAcums[channel] = filter;
        }

        public void SetQPDVideoBandwidthChirp(double requestBw, int channel, int filter,
            VBWAverageType avgType, EmiBand emiBand)
        {
            // Converts the band's rising and falling bandwidths into exponent/multiplier codes:
            // the rising code goes to the channel-2 VBW field and the falling code to its decay
            // field.
            uint risingMult = 0;
            uint fallingMult = 0;
            double rising = 0;
            double falling = 0;

            switch (emiBand)
            {
                case Agilent.Physics.EmiBand.EmiBandA:
                    falling = EMI_BAND_A_VBWfalling;
                    rising = EMI_BAND_A_VBWRising;
                    break;
                case Agilent.Physics.EmiBand.EmiBandB:
                    falling = EMI_BAND_B_VBWfalling;
                    rising = EMI_BAND_B_VBWRising;
                    break;
                case Agilent.Physics.EmiBand.EmiBandC:
                case Agilent.Physics.EmiBand.EmiBandD:
                    falling = EMI_BAND_CD_VBWfalling;
                    rising = EMI_BAND_CD_VBWRising;
                    break;
                case Agilent.Physics.EmiBand.EmiBandE:
                    falling = EMI_BAND_E_VBWfalling;
                    rising = EMI_BAND_E_VBWRising;
                    break;
            }

            int risingExponent = 0;
            int fallingExponent = 0;
            // Example with PdsfDecRate 1, band A rising 5 Hz: log2(1 - pole) ≈ -18.865, base ≈
            // -18.619, exponent -20, logmult ≈ 0.619, which gives code 4.
            CalculateVBWExponentAndMultiplier(rising, ref risingExponent, ref risingMult);
            CalculateVBWExponentAndMultiplier(falling, ref fallingExponent, ref fallingMult);

            this.ml_vbwBw_vbw0_2.Set((UInt16)(risingExponent << 4) | (risingMult & 0x0F));
            this.ml_bvwCtl_filtAcum0_2.Set(1);
            this.ml_bvwCtl_vbwDecay_2.Set((UInt16)(fallingExponent << 4) | (fallingMult & 0x0F));
        }
        
        
        /*This function Provides Only the ojective of calculating the ExpMult for CF Compliance 
         * but does not set the value to the control register.
         */
        public void CalculateVBWExponentAndMultiplier(double requestBw, ref int exponent, ref uint multCode)
        {
            // Same formula as SetVideoBandwidth, but without the clamps for a base at or above 0
            // or below -30, and it writes no registers.
            int decimation = this.PdsfDecRate;
            double pole = Math.Exp((requestBw * (double)decimation) * -4.188790204786391E-7);
            double base_number = Math.Log(1.0 - pole, 2.0);
            double logmult_base = 0.2461 + base_number;
            exponent = -2 - (int)((-1.0) * logmult_base);
            double logmult = exponent + 2.0 - logmult_base;
            multCode = GetLogmult(logmult);
        }
        
        /// <summary>
        /// Writes the widest VBW code (exponent -1, multiplier 0, giving 0xFFF0) to one channel,
        /// restarts the sweep so the filter settles, and waits 10 / IF bandwidth seconds. It
        /// requires a prior SetIfBandwidth call.
        /// </summary>
        public void ForceWideVBWSettling(int channel)
        {

            PhysicsTrace.Trace(TraceEventType.Error, "ToronadoDigitalIf::ForceWideVBWSettling");

            int shift  = -1;
            UInt32 mult =  0;

            switch (channel)
            {
                case 0:
                {
                    this.ml_vbwBw_vbw0.Set((UInt16)(shift << 4) | (mult & 0x0F));
                    break;
                }
                case 1:
                {
                    this.ml_vbwBw_vbw1.Set((UInt16)(shift << 4) | (mult & 0x0F));
                    break;
                }
                case 2:
                {
                    this.ml_vbwBw_vbw0_2.Set((UInt16)(shift << 4) | (mult & 0x0F));
                    break;
                }
                case 3:
                {
                    this.ml_vbwBw_vbw1_2.Set((UInt16)(shift << 4) | (mult & 0x0F));
                    break;
                }
                default:
                {
                    PhysicsTrace.Trace(TraceEventType.Critical,
                        String.Format("ERROR: illegal VBW channel ( {0} )", channel));
                    break;
                }
            }
            // Restart sequence: clear trigger qualification and CPU stop, pulse StartNewSweep 0
            // then 1, wait, then raise CPU stop again. TriggerEnableQualified is left at 0.
            int status = (int)ml_SweepCpuStop.Value;
            this.ml_TriggerEnableQualified.Set(0);
             this.ml_SweepCpuStop.Set(0);
            this.ml_StartNewSweep.Set(0);
            this.ml_StartNewSweep.Set(1);
            // The wait is ten times the reciprocal of the current IF bandwidth. Example: at 1
            // MHz this is 10 us.
            double settleTime = (10.0 / this.m_CurrentIfBw);
            PhysicsTrace.Trace(TraceEventType.Error,
                String.Format("ToronadoDigitalIf::ForceWideVBWSettling wait for {0:E}", settleTime));
            SystemTimer.Tarry(settleTime);

            ml_SweepCpuStop.Set(1);
            

        }

        /// <summary>
        /// Turns QPD off on the second bank, programs channel 2 with the code for 1 MHz from the
        /// same formula as SetVideoBandwidth, restarts the sweep, and waits a fixed 1 ms.
        /// </summary>
        public void ForceQPDVBWSettling()
        {
            PhysicsTrace.Trace(TraceEventType.Error, "ToronadoDigitalIf::ForceQPDVBWSettling");

            //Set actual BW to 1M to get the exp and mult codes
            double actualBwSet = 1e6;

            // With PdsfDecRate 1, 1 MHz gives pole ≈ 0.6578, base ≈ -1.301, exponent -3, logmult ≈
            // 0.301 and multiplier code 13.
            this.ml_bvwCtl_qpd_2.Set(0);

            int decimation = this.PdsfDecRate;
            double pole = Math.Exp((actualBwSet * (double)decimation) * -4.188790204786391E-7);
            double base_number = Math.Log(1.0 - pole, 2.0);
            double logmult_base = 0.2461 + base_number;

            int shift = -2 - (int)((-1.0) * logmult_base);

            UInt32 mult = 0;
            if (logmult_base >= 0.0)
            {
                shift = -1;
                mult = 0;
            }
            else if (logmult_base < -30.0)
            {
                shift = -32;
                mult = 5;
            }
            else
            {
                double logmult = (double)shift + 2.0 - logmult_base;
                mult = GetLogmult(logmult);
            }
            this.ml_vbwBw_vbw0_2.Set((UInt16)(shift << 4) | (mult & 0x0F));
            int status = (int)ml_SweepCpuStop.Value;

            this.ml_TriggerEnableQualified.Set(0);
           
            this.ml_SweepCpuStop.Set(0);
            this.ml_StartNewSweep.Set(0);
            this.ml_StartNewSweep.Set(1);

            // Forcing QPD BW , we are neglecting the settling time - 10 x (1 / resolution bandwidth) to avoid XDS issue
            double settleTime = 0.001;
            PhysicsTrace.Trace(TraceEventType.Error, 
                String.Format("ToronadoDigitalIf::ForceQPDVBWSettling wait for {0:E}", settleTime));
            SystemTimer.Tarry(settleTime);

            ml_SweepCpuStop.Set(1);
        }

        public void ClearAndSetQPD(bool useChirpFilter)
        {

            // Waits for the currently recorded hardware settling before changing the QPD
            // configuration.
            double coerced = HadsHardwareSettling.Instance.CurrentSettlingTimeSec(true);
            Agilent.Physics.Timing.SystemTimer.Tarry(coerced);
            
        
            ForceQPDVBWSettling();

            // QPD is enabled only after the forced wide settle, and the band-specific coefficients
            // follow.
            this.ml_bvwCtl_qpd_2.Set(1);

            // For XDS makes a wide BW Configuration, first time sweep takes in noise floor values

            if (useChirpFilter)
            {
                // Uses slot 2 as left by the last SetVideoProcessing call, and the band set by
                // SetEMIBand.
                SetQPDVideoBandwidthChirp(m_VbwInfo[2].vbw, 2,
                    m_VbwInfo[2].filters, m_VbwInfo[2].avgType, m_emiBand);
            }
            else 
            {
                SetQPDVideoBandwidth(m_VbwInfo[2].vbw, 2,
                    m_VbwInfo[2].filters, m_VbwInfo[2].avgType, m_emiBand);
            }  

        }

        /**
        @brief Select the average type of a digital VBW channel
        @param mode the detector mode; averaging detectors select the post distribution
        @param type the VBW average type
        @param channel selects one of the VBW channels
        */
        public void SetAverageType(DetectorMode mode, VBWAverageType type, int channel)
        {
            // Example: AVG with POWER gives selDist 3 and postDist 1, and ZERODEEMBED with VOLTAGE
            // gives 2 and 2. An unrecognised type keeps selDist 0 with a warning trace.
            int selDist = 0;

            switch (type)
            {
                case VBWAverageType.LOGPOWER:
                   selDist = 0;
                   break;

                case VBWAverageType.POWER:
                   selDist = 3;
                   break;

                case VBWAverageType.VOLTAGE:
                   selDist = 2;
                   break;
                   
                default:
                   PhysicsTrace.Trace(TraceEventType.Error, 
                        String.Format("ToronadoDigitalIf::WARNING setAverageType {0} maybe out of bounds!", (int)type));
                   break;
            }

            int postDist;
            if (IsAvgDet(mode))
            {
                postDist = 1;                    
            }         
            else
            {
                postDist = selDist;                 
            }

            // Channels 0 and 1 use the first distribution pair and 2 and 3 the _2 pair. Any other
            // channel only writes a trace.
            switch(channel)
            {
                case 0:
                {
                    this.ml_bvwCtl_selDist0.Set(selDist);
                    this.ml_bvwCtl_postDist0.Set(postDist);
                    break;
                }
                case 1:
                {
                    this.ml_bvwCtl_selDist1.Set(selDist);
                    this.ml_bvwCtl_postDist1.Set(postDist);
                    break;
                }
                case 2:
                {
                    this.ml_bvwCtl_selDist0_2.Set(selDist);
                    this.ml_bvwCtl_postDist0_2.Set(postDist);
                    break;
                }
                case 3:
                {
                    this.ml_bvwCtl_selDist1_2.Set(selDist);
                    this.ml_bvwCtl_postDist1_2.Set(postDist);
                    break;
                }
                default:
                {
                    PhysicsTrace.Trace(TraceEventType.Error, "ERROR: invalid average type channel");
                    break;
                }
            }

        }

        /// <summary>
        /// Channels outside 0 to 3 are ignored without a trace.
        /// </summary>
        public void SetDetectorMode(int channel, int bitfield)
        {
            switch(channel)
            {
                case 0:
                {
                    this.ml_peakCtl_detMode0.Set(bitfield);
                    break;
                }
                case 1:
                {
                    this.ml_peakCtl_detMode1.Set(bitfield);
                    break;
                }
                case 2:
                {
                    this.ml_peakCtl_detMode2.Set(bitfield); // Peak Det mode
                    break;
                }
                case 3:
                {
                    this.ml_peakCtl_detMode3.Set(bitfield);
                    break;
                }
                default:
                {
                    break;
                }
            }

        }

        #region prefilter

        /**
        @brief configure prefilter and compensation in the demodulator
        @details
        .. need to specify that the zeros in the compensation filter are sync. with the
        decimation
        */
        public void SetPrefilterCompensation(double requestBw, IfBwTypeSELECT mode, double prefiltBw, HADS.AifSignalRouteEnums.PrefilterSelectEnum prefiltType)
        {
            // Any prefilter other than bypass enables compensation and computes the zero location
            // as 131072 · (1 - β·atan((1/β)·(1 - exp(-γ·D·π·B / 1.5e7)))), rounded by adding 0.5
            // and truncating, where D is PreviewPdsfDecRate for the request.
            if (prefiltType != HADS.AifSignalRouteEnums.PrefilterSelectEnum.PrefilterBypass)
            {
                this.PrefiltComp = 1;

                int compLocation;
                if (IfBwTypeSELECT.ifbwGAUSSIAN == mode || IfBwTypeSELECT.ifbwCUSTOM == mode)
                {

                    // Gaussian and custom use β = 2.6 and γ = 1 (0.3846… is 1/2.6). Example: D 10
                    // and B 100 kHz give an exponent of 0.2094, 1 - exp ≈ 0.1889 and a location of
                    // about 106351.
                    compLocation = (int)(131072.0 * (1.0 - 2.6*Math.Atan((0.3846153846153846) * (1.0 
                        - Math.Exp(-1.0 * PreviewPdsfDecRate(requestBw, mode) * Math.PI * prefiltBw / 1.5e7)))) + 0.5);

                }
                else
                {
                    // Flat-top takes β and γ from the prefilter type. Types not listed keep β = 3
                    // and γ = 1.
                    double beta = 3;
                    double gamma = 1.0;
                    switch (prefiltType)
                    {
                        case HADS.AifSignalRouteEnums.PrefilterSelectEnum.PrefilterCrystalNarrow:
                            beta = 3.4;
                            gamma = 0.93;
                            break;
                        case HADS.AifSignalRouteEnums.PrefilterSelectEnum.PrefilterCrystalWide:
                            beta = 5.6;
                            gamma = 0.90;
                            break;
                        case HADS.AifSignalRouteEnums.PrefilterSelectEnum.PrefilterLCNarrow:
                            beta = 4.5;
                            gamma = 0.928;
                            break;
                        case HADS.AifSignalRouteEnums.PrefilterSelectEnum.PrefilterLCWide:
                            beta = 2.7;
                            gamma = 0.97;
                            break;
                    }

                    // flat top including Wide mode
                    compLocation = (int)(131072.0* (1.0 - beta*Math.Atan((1.0/beta)*(1.0
                        - Math.Exp(-1.0* gamma* PreviewPdsfDecRate(requestBw, mode) * Math.PI*prefiltBw/1.5e7))))+0.5);
                }

                // 117964 is the integer part of 0.9 × 131072.
                if (compLocation > 117964)
                {
                    compLocation = 117964;
                }

                this.PrefiltCompLocation = compLocation;
            }
            else
            {
                // Bypass clears both the enable and the location.
                this.PrefiltComp = 0;
                this.PrefiltCompLocation = 0;
            }

        }
        #endregion
        #region ifbw stuff
        /**
        @brief Retrieve table of possible IFBWs
        */
        public double[] GetIfBandwidths(IfBwTypeSELECT type)
        {
            // Returns the ifBw of every entry in the chosen table, or null for an unrecognised
            // type.
            ToronadoIfBwInfo[] table;
            int tableLength;
            switch (type)
            {
                case IfBwTypeSELECT.ifbwGAUSSIAN:
                    table = m_IfBwInfoTable.GaussianTable;
                    tableLength = m_IfBwInfoTable.GaussianLength;
                    break;

                case IfBwTypeSELECT.ifbwFLATTOP:
                    table = m_IfBwInfoTable.FlattopTable;
                    tableLength = m_IfBwInfoTable.FlattopLength;
                    break;
                case IfBwTypeSELECT.ifbwCUSTOM:
                    table = m_IfBwInfoTable.CustomTable;
                    tableLength = m_IfBwInfoTable.CustomLength;
                    break;
                default:
                    return null;
            }

            double[] bws = new double[table.Length];
            for (int ix = 0; ix < table.Length; ix++)
            {
                bws[ix] = table[ix].ifBw;
            }
            return bws;
        }


        /// <summary>
        /// Get the maximum IF Bw per band
        /// </summary>
        public double GetMaxIfBandwidth(IfBwTypeSELECT type)
        {
            return this.m_IfBwInfoTable.GetMaxBandwidth(type);
        }

        public virtual int PreviewIfBwDelay(double requestBw, IfBwTypeSELECT mode, SacqCaptureSELECT type)
        {
            // Returns 0 when the table has no entry. Capture types other than IQ and gate use the
            // bucket (PDSF) delay.
            ToronadoIfBwInfo info = new ToronadoIfBwInfo();

            bool foundInfo = m_IfBwInfoTable.GetIfBwInfo(ref info, requestBw, mode);
            int delay = 0;
            if (foundInfo)
            {
                switch (type)
                {
                    case SacqCaptureSELECT.sacqBUCKETcapture:
                        delay = info.rbwpdsfDelay;
                        break;
                    case SacqCaptureSELECT.sacqIQcapture:
                        delay = info.rbwIQDelay;
                        break;
                    case SacqCaptureSELECT.sacqGATEcapture:
                        delay = info.rbwGateDelay;
                        break;
                    default:
                        delay = info.rbwpdsfDelay;
                        break;
                }
            }
            return delay;
        }

        /**
        @brief post rbw delay on a chirping signal
        @details
        No chirp dependent delay is added on this hardware; the plain IF BW delay is returned.
        */
        public virtual int PreviewIfBwDelay(double requestBw, IfBwTypeSELECT mode, SacqCaptureSELECT type, double sweepRate_Hz_per_s)
        {
            // The sweep rate does not change the result on this hardware.
            return this.PreviewIfBwDelay(requestBw, mode, type);
        }

        /// <summary>
        /// Preview the trigger delay due to chirping
        /// </summary>
        /// <param name="requestBw"></param>
        /// <param name="mode"></param>
        /// <param name="type"></param>
        /// <param name="sweepRate_Hz_per_s"></param>
        /// <returns>seconds</returns>
        public virtual double PreviewTriggerDelayDueToChirpInSec(double requestBw, IfBwTypeSELECT mode, SacqCaptureSELECT type, double sweepRate_Hz_per_s)
        {
            // no extra delay required here
            return 0.0; 
        }

        public virtual int PreviewMinDelayIF(double requestBW)
        {
            return this.PreviewMinDelayIF();
        }

        public virtual int PreviewMinDelayIF()
        {
            // A fixed value, whatever bandwidth is requested.
            return 60;
        }

        /**
        @brief
        */
        public double PreviewIfBandwidth(double requestBw, IfBwTypeSELECT mode)
        {
            // Returns 0 when the table has no entry.
            ToronadoIfBwInfo info = new ToronadoIfBwInfo();

            if (m_IfBwInfoTable.GetIfBwInfo(ref info, requestBw, mode))
                return info.ifBw;
            else
                return 0.0;
        }

        /**
        @brief enquire about IQ Decimation rate.
        */
        public int PreviewIQDecRate(double requestBw, IfBwTypeSELECT mode, int vidDecRate)
        {
            // Video decimation is clamped to 1 to 4 as in VideoDecimation. Example: PDSF rate 6
            // with a requested 5 gives 6 × 4 = 24.
            if (vidDecRate > 4)
            {
                vidDecRate = 4;
            }
            else if (vidDecRate < 1)
            {
                vidDecRate = 1;
            }
            return this.PreviewPdsfDecRate(requestBw, mode) * vidDecRate;

        }

        /*
          Returns the IF Bw related delay determined by the Toronado's filter parameters etc.
          This delay does NOT include the trigger delay TC-3 associated with the trigger itself
        */
        public double PreviewIfBwDelayInSec(double requestBw, IfBwTypeSELECT mode, SacqCaptureSELECT type)
        {
            // Converts samples to seconds at 30 MHz: a delay of 60 gives 2 µs.
            return (double)this.PreviewIfBwDelay(requestBw, mode, type) / ToronadoDigitalIf.SampleClockRate;

        }

        public virtual double PreviewIfBwNoiseFactor(double requestBw, IfBwTypeSELECT mode)
        {
            // Returns 0 when the table has no entry.
            ToronadoIfBwInfo info = new ToronadoIfBwInfo();

            if (m_IfBwInfoTable.GetIfBwInfo(ref info, requestBw, mode))
                return info.noiseBWFactor;
            else
                return 0.0;
        }

        /// <summary>
        /// This return the noise power normalization factor for a TDS capture that represents a geometric progression
        /// of bin sized with IF response effected until 100kHz resolutionBandwidthHz. Measurement match between hardwares
        /// better defined this way
        /// </summary>
        public virtual double PreviewIfBwNoiseFactorForTDS(int binsPerRBW, double rbw, int numOfDetectors, Agilent.Physics.DetectorMode det1, Agilent.Physics.DetectorMode det2, Agilent.Physics.DetectorMode det3)
        {
            // Factors exist only for 2 or 4 bins per RBW; any other count returns 0. At exactly
            // 200 Hz, 9 kHz, 120 kHz and 1 MHz, a POS, SIMAVG or PSDAVG among the first
            // numOfDetectors (up to three) selects the generic factors. Example: 9 kHz with 2 bins
            // and det1 POS gives 1.0457, and with det1 NEG alone 1.0563.
            double factor = 0;
            double T1_RBW_KINK_FREQ = 100000;
            bool isMpx = false;
            double factorT1X2Demod = 1.0457;
            double factorT1X4Demod = 1.0614;
            double factor2xPure = 1.0476;
            double factor4xPure = 1.0446;

            if ((rbw == 200) || (rbw == 9e3) || (rbw == 120e3) || (rbw == 1e6))
            {
                switch (det1)
                {
                    case Agilent.Physics.DetectorMode.POS:
                    case Agilent.Physics.DetectorMode.SIMAVG:
                    case Agilent.Physics.DetectorMode.PSDAVG:
                        isMpx = true;
                        break;
                }

                if (numOfDetectors >= 2)
                {
                    switch (det2)
                    {
                        case Agilent.Physics.DetectorMode.POS:
                        case Agilent.Physics.DetectorMode.SIMAVG:
                        case Agilent.Physics.DetectorMode.PSDAVG:
                            isMpx = true;
                            break;
                    }
                }
                if (numOfDetectors >= 3)
                {
                    switch (det3)
                    {
                        case Agilent.Physics.DetectorMode.POS:
                        case Agilent.Physics.DetectorMode.SIMAVG:
                        case Agilent.Physics.DetectorMode.PSDAVG:
                            isMpx = true;
                            break;
                    }
                }
            }

            // RBWs matched exactly come first. Anything else uses the generic factors below or at
            // and above 100 kHz: for example, 50 kHz with 4 bins gives 1.0614.
            if ((rbw == 10))
            {
                if (binsPerRBW == 2)
                    factor = 1.0379;
                else if (binsPerRBW == 4)
                    factor = 1.0610;
            }
            else if ((rbw == 100))
            {
                if (binsPerRBW == 2)
                    factor = 1.0343;
                else if (binsPerRBW == 4)
                    factor = 1.0656;
            }
            else if ((rbw == 200))
            {
                if (isMpx)
                {
                    if (binsPerRBW == 2)
                        factor = factorT1X2Demod;
                    else if (binsPerRBW == 4)
                        factor = factorT1X4Demod;
                }
                else
                {
                    if (binsPerRBW == 2)
                        factor = 1.0601;
                    else if (binsPerRBW == 4)
                        factor = 1.0667;
                }
            }
            else if ((rbw == 1e3))
            {
                if (binsPerRBW == 2)
                    factor = 1.0457;
                else if (binsPerRBW == 4)
                    factor = 1.0714;
            }
            else if ((rbw == 9e3))
            {
                if (isMpx)
                {
                    if (binsPerRBW == 2)
                        factor = factorT1X2Demod;
                    else if (binsPerRBW == 4)
                        factor = factorT1X4Demod;
                }
                else
                {
                    if (binsPerRBW == 2)
                        factor = 1.0563;
                    else if (binsPerRBW == 4)
                        factor = 1.0599;
                }
            }
            else if ((rbw == 10e3))
            {
                if (binsPerRBW == 2)
                    factor = 1.0548;
                else if (binsPerRBW == 4)
                    factor = 1.0681;
            }
            else if ((rbw == 120e3))
            {
                if (isMpx)
                {
                    if (binsPerRBW == 2)
                        factor = factor2xPure;
                    else if (binsPerRBW == 4)
                        factor = factor4xPure;
                }
                else
                {
                    if (binsPerRBW == 2)
                        factor = 1.0449;
                    else if (binsPerRBW == 4)
                        factor = 1.0456;
                }
            }
            else if ((rbw == 1e6))
            {
                if (isMpx)
                {
                    if (binsPerRBW == 2)
                        factor = factor2xPure;
                    else if (binsPerRBW == 4)
                        factor = factor4xPure;
                }
                else
                {
                    if (binsPerRBW == 2)
                        factor = 1.0428;
                    else if (binsPerRBW == 4)
                        factor = 1.0418;
                }
            }
            else if (rbw < T1_RBW_KINK_FREQ)
            {
                if (binsPerRBW == 2)
                    factor = factorT1X2Demod;
                else if (binsPerRBW == 4)
                    factor = factorT1X4Demod;
            }
            else
            {
                if (binsPerRBW == 2)
                    factor = factor2xPure;
                else if (binsPerRBW == 4)
                    factor = factor4xPure;
            }

            return factor;
        }

        /// <summary>
        /// This return the 3dB IF BW factor for a TDS capture that represents a geometric progression
        /// of bin sized with IF response effected until 100kHz resolutionBandwidthHz. Measurement match between hardwares
        /// better defined this way
        /// </summary>
        public virtual double Preview3dBIfBwFactorForTDS(int binsPerRBW, double rbw, int numOfDetectors, Agilent.Physics.DetectorMode det1, Agilent.Physics.DetectorMode det2, Agilent.Physics.DetectorMode det3)
        {
            // Returns a bandwidth in Hz, rbw × factor, with the same detector and bin rules as the
            // noise factor. Unsupported bin counts return 0.
            double factor = 0;
            double T1_RBW_KINK_FREQ = 100000;
            bool isMpx = false;
            double factorT1X2Demod = 0.7188;
            double factorT1X4Demod = 0.7109;
            double factor2xPure = 0.7188;
            double factor4xPure = 0.7208;

            if ((rbw == 200) || (rbw == 9e3) || (rbw == 120e3) || (rbw == 1e6))
            {
                switch (det1)
                {
                    case Agilent.Physics.DetectorMode.POS:
                    case Agilent.Physics.DetectorMode.SIMAVG:
                    case Agilent.Physics.DetectorMode.PSDAVG:
                        isMpx = true;
                        break;
                }

                if (numOfDetectors >= 2)
                {
                    switch (det2)
                    {
                        case Agilent.Physics.DetectorMode.POS:
                        case Agilent.Physics.DetectorMode.SIMAVG:
                        case Agilent.Physics.DetectorMode.PSDAVG:
                            isMpx = true;
                            break;
                    }
                }
                if (numOfDetectors >= 3)
                {
                    switch (det3)
                    {
                        case Agilent.Physics.DetectorMode.POS:
                        case Agilent.Physics.DetectorMode.SIMAVG:
                        case Agilent.Physics.DetectorMode.PSDAVG:
                            isMpx = true;
                            break;
                    }
                }
            }

            if ((rbw == 10))
            {
                if (binsPerRBW == 2)
                    factor = 0.6406;
                else if (binsPerRBW == 4)
                    factor = 0.5781;
            }
            else if ((rbw == 100))
            {
                if (binsPerRBW == 2)
                    factor = 0.7500;
                else if (binsPerRBW == 4)
                    factor = 0.7813;
            }
            else if ((rbw == 200))
            {
                if (isMpx)
                {
                    if (binsPerRBW == 2)
                        factor = factorT1X2Demod;
                    else if (binsPerRBW == 4)
                        factor = factorT1X4Demod;
                }
                else
                {
                    if (binsPerRBW == 2)
                    {
                        // In these cases the RBW is replaced by a fixed value before scaling.
                        // Example: 9 kHz with 2 bins and no POS, SIMAVG or PSDAVG detector gives
                        // 9141 × 0.70769 ≈ 6469 Hz, close to the generic 9000 × 0.7188 ≈ 6469 Hz.
                        rbw = 218.8;
                        factor = 0.71435;
                    }
                    else if (binsPerRBW == 4)
                    {
                        rbw = 217.2;
                        factor = 0.70488;
                    }
                }
            }
            else if ((rbw == 1e3))
            {
                if (binsPerRBW == 2)
                    factor = 0.7188;
                else if (binsPerRBW == 4)
                    factor = 0.6719;
            }
            else if ((rbw == 9e3))
            {
                if (isMpx)
                {
                    if (binsPerRBW == 2)
                        factor = factorT1X2Demod;
                    else if (binsPerRBW == 4)
                        factor = factorT1X4Demod;
                }
                else
                {
                    if (binsPerRBW == 2)
                    {
                        rbw = 9141.0;
                        factor = 0.70769;
                    }
                    else if (binsPerRBW == 4)
                    {
                        rbw = 8719.0;
                        factor = 0.70971;
                    }
                }
            }
            else if ((rbw == 10e3))
            {
                if (binsPerRBW == 2)
                    factor = 0.7031;
                else if (binsPerRBW == 4)
                    factor = 0.6719;
            }
            else if ((rbw == 120e3))
            {
                if (isMpx)
                {
                    if (binsPerRBW == 2)
                        factor = factor2xPure;
                    else if (binsPerRBW == 4)
                        factor = factor4xPure;
                }
                else
                {
                    if (binsPerRBW == 2)
                    {
                        rbw = 136630.0;
                        factor = 0.81250;
                    }
                    else if (binsPerRBW == 4)
                    {
                        rbw = 136866.0;
                        factor = 0.71924;
                    }
                }
            }
            else if ((rbw == 1e6))
            {
                if (isMpx)
                {
                    if (binsPerRBW == 2)
                        factor = factor2xPure;
                    else if (binsPerRBW == 4)
                        factor = factor4xPure;
                }
                else
                {
                    if (binsPerRBW == 2)
                    {
                        rbw = 937500.0;
                        factor = 0.72501;
                    }
                    else if (binsPerRBW == 4)
                    {
                        rbw = 960900.0;
                        factor = 0.72133;
                    }
                }
            }
            else if (rbw < T1_RBW_KINK_FREQ)
            {
                if (binsPerRBW == 2)
                    factor = factorT1X2Demod;
                else if (binsPerRBW == 4)
                    factor = factorT1X4Demod;
            }
            else
            {
                if (binsPerRBW == 2)
                    factor = factor2xPure;
                else if (binsPerRBW == 4)
                    factor = factor4xPure;
            }

            return rbw * factor;
        }

        /**
        @brief provide the sweep compensation factor based on requested IF BW
        @details
        in theory, this gets used by LiveSweepParams in determining the video test
        frequency increment but could be used by others for any "compensation" theme.
        */
        public double PreviewSweepCompFactor(double requestBw, IfBwTypeSELECT mode)
        {
            // Returns 0 when the table has no entry.
            ToronadoIfBwInfo info = new ToronadoIfBwInfo();

            if (m_IfBwInfoTable.GetIfBwInfo(ref info, requestBw, mode))
                return info.overSwpComp;
            else
                return 0.0;
        }

        public void PreviewIfBwFreqResponse(double requestBw, IfBwTypeSELECT mode, 
            int videoDecimation, bool forCompensation, 
            bool bandLimit, bool removePhaseShift, double[] response)
        {
            // The response array is filled only when the lookup succeeds; otherwise it is left as
            // passed in.
            ToronadoIfBwInfo info = new ToronadoIfBwInfo();

            bool foundInfo = m_IfBwInfoTable.GetIfBwInfo(ref info, requestBw, mode);

            // Gaussian widens only at exactly 5 or 6 MHz, flat-top at any bandwidth except 4 and 8
            // MHz, and custom never. The wide Hilbert flag is set only at exactly 8 MHz.
            bool widenedFlatTop = false;
            switch(mode)
            {
                case IfBwTypeSELECT.ifbwGAUSSIAN:
                    widenedFlatTop = ((info.ifBw == 5e6) || (info.ifBw == 6e6));
                    break;
                case IfBwTypeSELECT.ifbwFLATTOP:
                    widenedFlatTop = ((info.ifBw != 4.0e6) && (info.ifBw != 8.0e6));
                    break;
            }
            bool wideHilbert = (info.ifBw == 8.0e6);

            if (foundInfo)
            {
                m_IfBwFreqResponse.FrequencyResponse(ref info, 
                    widenedFlatTop, wideHilbert, videoDecimation, 
                    forCompensation, bandLimit, removePhaseShift, response);
            }
        }

        /**
        @brief compute p oint on the magnitude part of the frequency response
        @details
        */
        public double PreviewIfBwMagResponsePoint(double requestBw, IfBwTypeSELECT mode, int videoDecimation, bool forCompensation, bool bandLimit, double frequencyOffset)
        {
            ToronadoIfBwInfo info = new ToronadoIfBwInfo();

            bool foundInfo = m_IfBwInfoTable.GetIfBwInfo(ref info, requestBw, mode);

            bool widenedFlatTop = false;
            switch(mode)
            {
                case IfBwTypeSELECT.ifbwGAUSSIAN:
                    widenedFlatTop = ((info.ifBw == 5e6) || (info.ifBw == 6e6));
                    break;
                case IfBwTypeSELECT.ifbwFLATTOP:
                    widenedFlatTop = ((info.ifBw != 4.0e6) && (info.ifBw != 8.0e6));
                    break;
            }
            bool wideHilbert = (info.ifBw == 8.0e6);

            // Returns 1.0 (no correction) when the table has no entry, and the phase method
            // returns 0.0.
            double mag = 1.0;   // if we can't get the IF BW info, then we can't calculate mag
            if (foundInfo)
            {
                mag = m_IfBwFreqResponse.MagResponsePoint(ref info, 
                    widenedFlatTop, wideHilbert, videoDecimation, 
                    forCompensation, bandLimit, frequencyOffset);
            }
            return mag;
        }

        /**
        @brief compute p oint on the phase part of the frequency response
        @details
        */
        public double PreviewIfBwPhaseResponsePoint(double requestBw, IfBwTypeSELECT mode, int videoDecimation, bool forCompensation, bool bandLimit, double frequencyOffset)
        {
            ToronadoIfBwInfo info = new ToronadoIfBwInfo();

            bool foundInfo = m_IfBwInfoTable.GetIfBwInfo(ref info, requestBw, mode);

            bool widenedFlatTop = false;
            switch(mode)
            {
                case IfBwTypeSELECT.ifbwGAUSSIAN:
                    widenedFlatTop = ((info.ifBw == 5e6) || (info.ifBw == 6e6));
                    break;
                case IfBwTypeSELECT.ifbwFLATTOP:
                    widenedFlatTop = ((info.ifBw != 4.0e6) && (info.ifBw != 8.0e6));
                    break;
            }
            bool wideHilbert = (info.ifBw == 8.0e6);

            double phase = 0.0;
            if (foundInfo)
            {
                phase = m_IfBwFreqResponse.PhaseResponsePoint(ref info, 
                    widenedFlatTop, wideHilbert, videoDecimation, 
                    forCompensation, bandLimit, frequencyOffset);
            }
            return phase;

        }



        /**
           this is the estimated ungrouped delay of the compensation filter
           prefilter group delay
        */
        public double PreviewPrefilterCompensationDelay(double prefiltBw, HADS.AifSignalRouteEnums.PrefilterSelectEnum prefiltType, int rbwDecimation)
        {
            // Computes τ - d·e^(-d/τ) / (1 - e^(-d/τ)) with τ = 1/(π·B) and d = 2·D / 30 MHz.
            // Example: B 100 kHz and D 10 give τ ≈ 3.183 µs, d ≈ 0.667 µs and a delay of about
            // 0.32 µs. Bypass returns 0.
            double delay = 0.0;
            double nominalDelay = 1.0 / (Math.PI * prefiltBw);
            double den = 2 * rbwDecimation / ToronadoDigitalIf.SampleClockRate;
            if (prefiltType != HADS.AifSignalRouteEnums.PrefilterSelectEnum.PrefilterBypass)
            {
                delay = nominalDelay - den * Math.Exp(-1.0 * den / nominalDelay) / (1.0 - Math.Exp(-1.0 * den / nominalDelay));
            }

            return delay;
        }
        #endregion

        #region video stuff

        /// <summary>
        /// Static estimate that matches SetVideoProcessing's counting. Without interpolation, each
        /// averaging detector adds a channel, provided modes has enough entries; the total is
        /// capped at 4 and 3 is rounded to 4. Example: {AVG, NEG} gives 3, reported as 4, while the
        /// same modes interpolating give 2.
        /// </summary>
        public static int PreviewChannelsUsed(Agilent.Physics.DetectorMode[] modes, int channelsRequested, bool interpolating)
        {
            int channelsUsed = channelsRequested;

            if (false == interpolating)
            {
                if (modes.Length >= channelsRequested)
                {
                    for (int i = 0; i < channelsRequested; i++)
                    {
                        if (modes[i] == Agilent.Physics.DetectorMode.AVG ||
                            modes[i] == Agilent.Physics.DetectorMode.PSDAVG ||
                            modes[i] == Agilent.Physics.DetectorMode.SIMAVG ||
                            modes[i] == Agilent.Physics.DetectorMode.SAMPLE
                           )
                        {
                            channelsUsed++;
                        }
                    }
                }
            }

            if (channelsUsed > sm_AvailableChannels)
            {
                channelsUsed = sm_AvailableChannels;
            }

            if (channelsUsed == 3)
            {
                channelsUsed = 4;
            }

            return channelsUsed;
        }


        #endregion

        #region frequency counter

        public int ZeroCrossCount
        {
            get
            {
                int count = 0;
                this.ml_freqCount_zeroCrossCount.Get(ref count);
                return count;
            }
        }

        public int DeltaPhase
        {
            get
            {
                int phase = 0;
                this.ml_freqCount_deltaPhase.Get(ref phase);
                return phase;
            }
        }

        public uint CountPeriod
        {
            get
            {
                uint period = 0;
                this.ml_freqCount_countPeriod.Get(ref period);
                return period;
            }
        }

        public bool FreqCountEnable
        {
            set
            {
                this.ml_freqCount_CntEn.Set((value) ? 1 : 0);
            }
        }

        public bool FreqCountClear
        {
            set
            {
                this.ml_freqCount_CntClr.Set((value) ? 1 : 0);
            }
        }

        public bool get_CountDone()
        {
            // Only a register value of exactly 1 counts as done.
            uint countDone = 0;
            this.ml_freqCount_countDone.Get(ref countDone);

            if (countDone == 1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        // this is to be called by the abort handling
        public bool VerifyCountDone(Agilent.Physics.AbortHandler abortHandler)
        {
            // Blocks in the driver until the count-done interrupt bit 0x20 is reported, or until
            // the abort handler cancels.
            return VerifyInterruptBit(ToronadoDigitalIf.sm_IntCountDone, abortHandler);
        }

        #endregion

        protected virtual double CalculateBWSettling(IfBwTypeSELECT mode, double actualBwSet)
        {
            // Example: a 1 MHz flat-top gives 12.98 / 1e6 ≈ 13 µs. Any mode other than flat-top
            // uses the Gaussian constant.
            double settlingTime = m_bwSettlingGaussian / actualBwSet; // assume gaussian

            if (mode == IfBwTypeSELECT.ifbwFLATTOP)
            {
                settlingTime = m_bwSettlingFlattop / actualBwSet;
            }
            return settlingTime;
        }


        #region private implementation
       
        /// <summary>
        /// Returns true at once when no driver session exists. Otherwise it issues the control
        /// request with the bit as input and waits on the abort event, and it returns true only
        /// when the request pends and then completes.
        /// </summary>
        private bool VerifyInterruptBit(UInt32 whichBit, Agilent.Physics.AbortHandler abortHandler)
        {
            if (m_ToronadoIOSession == null)
            {
                return true;
            }

            bool abortStatus = false;
            NativeWrapper.IOResult ioResult = null;

            try
            {
                // setup the wait objects
                List<WaitHandle> waitList = new List<WaitHandle>();

                if (abortHandler != null)
                {
                    // If the abort is already signalled it returns false before any request; the
                    // finally block still releases the abort event.
                    waitList.Add((WaitHandle)abortHandler.getAbortEvent(ref abortStatus));
                    if (abortStatus)
                    {
                        return false; // early return due to abort input event
                    }
                }

                // now do the asynchronous read
                UInt32 controlCode = whichBit;

                ioResult = this.m_ToronadoIOSession.BeginControl(
                       2252820u,
                       new HwMgr.SafePinnedObject(controlCode, 0, 0),
                       new HwMgr.SafePinnedObject(null, 0, 0),
                       null);

                // check for IO pending
                if (ioResult.IOPending)
                {
                    // wait for async op to complete; returns the index of the signaled wait handle
                    int waitResult = m_ToronadoIOSession.EndIO(ioResult, waitList, -1);

                    // check for cancellation
                    if (waitResult != COMPLETE_EVENT)
                    {
                        // On abort the request is cancelled. A failed cancel is treated as a
                        // request that had already finished, and GetLastError is read and
                        // discarded.
                        if (waitResult == ABORT_EVENT)
                        {
                            // if user's cancelled the IO, try:
                            // 1. CancelIO ...
                            if (!m_ToronadoIOSession.CancelIO())
                            {
                                // 2. CancelIO might rarely fail but won't indicate a catastrophe.  This would be the case
                                // if the IO operation finished before the CancelIO call is begun.
                                // Therefore, call GetLastError to remove any errors, but ignore the ret value.
                                m_ToronadoIOSession.GetLastError();
                            }
                            return (false);
                        }
                        else
                        {
                            // hit the timeout
                            m_ToronadoIOSession.CancelIO();
                            return (false);
                        }
                    }
                }
                else
                {
                    // A request that completes without pending is reported as not verified.
                    return (false);
                }

            }
            finally
            {
                // Runs on every exit path, including the early abort return.
                if (abortHandler != null)
                {
                    abortHandler.releaseAbortEvent();
                }
            }

            return true;
        }


        /*
        Returns the net IQ gain in log2 units
        */
        virtual protected double IQNetGainInLog2()
        {
            // Adds up the gain stages in log2 units: Σ log2(delayN+1) over all eight alignment
            // fields, plus 5·log2(PDSF rate), minus (7 + ScaleRbw), with the prefilter and
            // filter-mode terms. Example: all delays 0, PDSF 1, ScaleRbw 0, no prefilter, FiltMode
            // 0 and MixMod non-zero give -7.
            ToronadoDigitalIf.RbwDelayStruct alignStruct;
            alignStruct = new ToronadoDigitalIf.RbwDelayStruct();

            this.IndividualRbwDelays(ref alignStruct);
            double delays = Math.Log(alignStruct.delay1 + 1, 2.0) + Math.Log(alignStruct.delay2 + 1, 2.0) +
                Math.Log(alignStruct.delay3 + 1, 2.0) + Math.Log(alignStruct.delay4 + 1, 2.0) +
                Math.Log(alignStruct.delay5 + 1, 2.0) + Math.Log(alignStruct.delay6 + 1, 2.0) +
                Math.Log(alignStruct.delay7 + 1, 2.0) + Math.Log(alignStruct.delay8 + 1, 2.0);

            double decimation = 5.0 * Math.Log(this.PdsfDecRate, 2.0);  // g(6)
            double scale = 7 + this.ScaleRbw;   // g(5)

            // log2(0.56247) ≈ -0.830, added only when MixMod is 0.
            double prefilterCompensation = Math.Log(0.56247, 2.0);      // g(4)

            double prefiltdomain = (this.PrefiltComp != 0) ? Math.Log(1.0 - ((double)this.PrefiltCompLocation / 131072.0), 2.0) : 0.0;
            // FiltMode 1 adds log2(0.74989) ≈ -0.415, and HilbPeakg 1 adds log2(0.375016) ≈
            // -1.415, the latter only when MixMod is 0.
            double filtdomain = Math.Log((1 == this.FiltMode) ? 0.74989 : 1.0, 2.0);
            double filtcompdomain = Math.Log((1 == this.HilbPeakg) ? 0.375016 : 1.0, 2.0);
            double netIQGain = prefiltdomain + filtdomain;

            if (0 == this.MixMod)
            {
                netIQGain += prefilterCompensation + filtcompdomain;
            }

            // FiltMode 2 leaves out the delay, decimation and scale terms.
            if (2 != this.FiltMode)
            {
                netIQGain += (delays + decimation - scale);
            }

            return netIQGain;
        }


        /*
          Set the RBW Scale
        */
        private void SetRbwScale()
        {
            ToronadoDigitalIf.RbwDelayStruct alignStruct;
            alignStruct = new ToronadoDigitalIf.RbwDelayStruct();

            this.IndividualRbwDelays(ref alignStruct);

            // The scale is truncated from 5·log2(PDSF) + Σ log2(delayN+1) for delay1 to delay5
            // only, + log2(9/16) + 1.5. Example: PDSF 4 with all delays 0 gives 10 - 0.830 + 1.5 ≈
            // 10.67, which becomes 10.
            int intScale = (int)((5.0 * Math.Log(this.PdsfDecRate, 2.0)) + Math.Log(alignStruct.delay1 + 1, 2.0)
                                + Math.Log(alignStruct.delay2 + 1, 2.0) + Math.Log(alignStruct.delay3 + 1, 2.0)
                                + Math.Log(alignStruct.delay4 + 1, 2.0) + Math.Log(alignStruct.delay5 + 1, 2.0)
                                + Math.Log((9.0 / 16.0), 2) + (7.0 - 5.5));


            // With MixMod 3 a scale above 2 is raised by one, so the example's 10 becomes 11.
            if (0x3 == this.MixMod) // don't clip in Q
            {
                int dither = (intScale > 2) ? 1 : 0;
                PhysicsTrace.Trace(TraceEventType.Error, 
                    String.Format("setRbwScale() IQ offsetting scale {0} by {1}", intScale, dither));
                intScale += dither;
                PhysicsTrace.Trace(TraceEventType.Error, 
                    String.Format("setRbwScale() final scale {0}", intScale));
            }

            // Clamped to the 0 to 127 range written to the register.
            if (intScale < 0)
            {
                PhysicsTrace.Trace(TraceEventType.Critical,  
                    String.Format("WARNING setRbwScale() scale {0} CLAMPED to 0", intScale));
                intScale = 0;
            }
            else if (intScale > 127)
            {
                PhysicsTrace.Trace(TraceEventType.Critical,    
                    String.Format("WARNING setRbwScale() scale {0} CLAMPED to 127", intScale));
                intScale = 127;
            }

            this.ScaleRbw = intScale;

            // The demodulator gain is updated after the new scale is written, so it sees the new
            // value.
            if(this.m_ToronadoAnalogDemod != null)
            {
                this.m_ToronadoAnalogDemod.UpdateDemodGain();
            }
        }

        /// <summary>
        /// Maps a fractional log multiplier in [0, 1] to a 4-bit code by interval; the codes are
        /// not in order. Anything outside gives 16 with a critical trace, and the callers' &amp;
        /// 0x0F mask turns that into 0.
        /// </summary>
        private UInt32 GetLogmult(double logmult)
        {
            if (0.0 <= logmult && 0.0825 >= logmult)
            {
                return 12;
            }
            else if (0.0825 < logmult && 0.1402 >= logmult)
            {
                return 14;
            }
            else if (0.1402 < logmult && 0.2003 >= logmult)
            {
                return 8;
            }
            else if (0.2003 < logmult && 0.263 >= logmult)
            {
                return 15;
            }
            else if (0.263 < logmult && 0.3626 >= logmult)
            {
                return 13;
            }
            else if (0.3626 < logmult && 0.507 >= logmult)
            {
                return 2;
            }
            else if (0.507 < logmult && 0.6256 >= logmult)
            {
                return 4;
            }
            else if (0.6256 < logmult && 0.7105 >= logmult)
            {
                return 6;
            }
            else if (0.7105 < logmult && 0.8007 >= logmult)
            {
                return 0;
            }
            else if (0.8007 < logmult && 0.8969 >= logmult)
            {
                return 7;
            }
            else if (0.8969 < logmult && 1.0 >= logmult)
            {
                return 5;
            }
            else
            {
                PhysicsTrace.Trace(TraceEventType.Critical, 
                    "getLogmult() SHOULD NOT BE HERE...");
                return 16;
            }
        }

        /**
        @brief
        @details
          This function determines the bit encoded pattern of which detector
          where is selected for with PostDist and SelDist wherein bits 3 and 4
          the logType and MuxType are selected and then the "src' input, DetMode
         */
        private int GetBitPattern(DetectorMode arg, int vbwChan)
        {
            // Example: AVG on slot 2 gives 5 + 8 = 13, NEG on slot 3 gives 1 + 8 = 9, and POS on
            // slot 0 gives 0.
            int src =0;

            switch (arg)
            {
                case DetectorMode.ZERODEEMBED:
                    src = 0;
                    break;
                case DetectorMode.PSD:
                case DetectorMode.NEG:
                    src = 1;
                    break;
                case DetectorMode.STRMCH1:
                case DetectorMode.STRMCH2:
                    src = 2;
                    break;
                case DetectorMode.STRMCLRWRITE:
                    src = 3;
                    break;
                case DetectorMode.RMS:
                    src = 4;
                    break;
                case DetectorMode.AVG:
                    src = 5;
                    break;

                case DetectorMode.POS:
                    src = 0;
                    break;

                case DetectorMode.PSDAVG:
                    src = 5;
                    break;

                case DetectorMode.SIMAVG:
                    src = 5;
                    break;
                case DetectorMode.SAMPLE:
                    src = 5;
                    break;

                default:
                    src = 0;
                    break;
            }

            if(vbwChan >= 2)
                src += 8;

            return src;

        }


        private void IndividualRbwDelays(ref ToronadoDigitalIf.RbwDelayStruct rbwStruct)
        {
            // Unpacks the 24-bit register word from its least significant 3 bits upward, so delay8
            // comes first. Example: 0x1249 gives delay1 to delay3 = 0 and delay4 to delay8 = 1.
            int holder = this.RbwDelays;

            rbwStruct.delay8 = holder & 0x7;
            holder = holder >> 3;

            rbwStruct.delay7 = holder & 0x7;
            holder = holder >> 3;

            rbwStruct.delay6 = holder & 0x7;
            holder = holder >> 3;

            rbwStruct.delay5 = holder & 0x7;
            holder = holder >> 3;

            rbwStruct.delay4 = holder & 0x7;
            holder = holder >> 3;

            rbwStruct.delay3 = holder & 0x7;
            holder = holder >> 3;

            rbwStruct.delay2 = holder & 0x7;
            holder = holder >> 3;

            rbwStruct.delay1 = holder & 0x7;

        }



        /// <summary>
        /// Returns 1 when the table has no entry, because both decimations stay 0.
        /// </summary>
        private int PreviewPdsfDecRate(double bw, IfBwTypeSELECT mode)
        {
            int coarse = 0;
            int fine = 0;

            ToronadoIfBwInfo info = new ToronadoIfBwInfo();
            if (m_IfBwInfoTable.GetIfBwInfo(ref info, bw, mode))
            {
                coarse = info.coarseDec;
                fine = info.fineDec;
            }
            return (coarse + 1) * (fine + 1);
        }

 
        #region automatically grouped acccessor logic
        private UInt32 FiltMode
        {
            set { ml_fltEn_filtMode.Set(value); }
            get { UInt32 val = 0; ml_fltEn_filtMode.Get(ref val); return (val); }
        }

        private UInt32 FlatWide
        {
            set { ml_fltEn_flatWide.Set(value); }
            get { UInt32 val = 0; ml_fltEn_flatWide.Get(ref val); return (val); }
        }

        private UInt32 HilbPeakg
        {
            set { ml_mixerMod_hilbPeakg.Set(value); }
            get { UInt32 val = 0; ml_mixerMod_hilbPeakg.Get(ref val); return (val); }
        }

        private Int32 PrefiltComp
        {
            set { ml_rbwDly_prefiltComp.Set(value); }
            get { Int32 val = 0; ml_rbwDly_prefiltComp.Get(ref val); return (val); }
        }

        private Int32 PrefiltCompLocation
        {
            set { ml_ZeroLocation.Set(value); }
            get { Int32 val = 0; ml_ZeroLocation.Get(ref val); return (val); }
        }
        /**
@brief resolution bandwidth delays.
@details
Used to align the results of generating multiple output bandwidths from a common
sweep to the same IQ position.
        */
        private Int32 RbwDelays
        {
            // Returns the packed eight-field word, not the alignment code that the setter takes.
            get
            {
                Int32 val = 0;
                ml_rbwDly_rbwDelays.Get(ref val);
                return val;
            }
            set
            {
                // The alignment code holds five 4-bit counts, read from the top nibble (bits 16 to
                // 19) down. Each count fills that many consecutive entries with delay levels 0 to
                // 4, so the counts must total at most eight. Example: 0x35000 gives counts 3 and 5
                // and the entries [0,0,0,1,1,1,1,1].
                UInt32[] alignment = new UInt32[8] {	0,0,0,0,0,0,0,0 };
                Int32 j;
                int k = 0;
                uint q = 0;
                for (int i = 4; i >= 0; i--)
                {
                    j = ((value >> (4 * i) ) & 0x000f);
                    for (int inner = 0; inner < j; inner++)
                    {
                        alignment[k] = q;
                        k++;
                    }
                    q += 1;
                }


                // Packs the eight levels three bits apiece, with alignment[0] most significant.
                // The example above becomes 0x1249, which IndividualRbwDelays unpacks back to the
                // same levels.
                UInt32 alignfull = alignment[0];
                alignfull = alignfull << 3;
                alignfull = alignfull + alignment[1];
                alignfull = alignfull << 3;
                alignfull = alignfull + alignment[2];
                alignfull = alignfull << 3;
                alignfull = alignfull + alignment[3];
                alignfull = alignfull << 3;
                alignfull = alignfull + alignment[4];
                alignfull = alignfull << 3;
                alignfull = alignfull + alignment[5];
                alignfull = alignfull << 3;
                alignfull += alignment[6];
                alignfull = alignfull << 3;
                alignfull += alignment[7];
                this.ml_rbwDly_rbwDelays.Set(alignfull);
            }
        }
        #endregion

        #endregion
    }


        #endregion
        #endregion
}
