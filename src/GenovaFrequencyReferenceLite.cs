using System;
using Agilent.Physics;
using Agilent.Physics.Timing;
using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.Interfaces;
using Agilent.SAPhysics.Interfaces10;

namespace HADS
{
	/// <summary>
	/// Derived class to handle Lite2/3 frequency reference hardware
    /// 
    /// The LITE2/3's use the 100 MHz instead of the 300 MHz.
	/// </summary>
	public class GenovaFrequencyReferenceLite : GenovaFrequencyReference
	{
		private enum DisableInterruptsEnum
		{
			/// <summary>
			/// Used as an AND mask. It clears bit 0x0100 (ExtRFRefDetected) and every bit above
			/// 0xFFFF. Example: 0x0300 &amp; 0xFEFF = 0x0200.
			/// </summary>
			ClearExtRFDetectedInterrupt = 0xFEFF
		}

		private enum StatusBits
		{
			ExtRFRefDetected = 0x0100,
			ExtRFRefNotDetected = 0x0200,
            /// <summary>
            /// ExtRefDetection is 0x0100 | 0x0200. It covers both detect transitions for clearing
            /// and testing.
            /// </summary>
            ExtRefDetection = 0x0300
		}

        /// <summary>
        /// Values (not indices) to latch into the DiagADC mux on Lite, LITE2 and Lite3.
        /// </summary>
        public const int DiagMux300MHZALCDriveVoltageLatchValue = 30;
        public const int DiagMux300MHZALCDetVoltageLatchValue = 29;
        public const int DiagMux100MHZTuneVoltageLatchValue = 28;
        public const int DiagMuxExternalTimebaseVoltageLatchValue = 24;
        public const int DiagMux10MHZPhaseLatchValue = 26;
        public const double DiagMux300MHZALCDriveScaling = 1.0;
        public const double DiagMux300MHZALCDetScaling = 1.0;
        public const double DiagMux100MHZTuneVoltageScaling = 1.0;
        public const double TimebaseDetectorVoltageScaling = 1.0;

        /// <summary>
        /// VCO Lock Values
        /// </summary>
        private const int VCOPLLVALUE1 = 2064387;
        private const int VCOPLLVALUE2 = 2098697;
        private const int VCOPLLVALUE3 = 20; 

        #region Constructor

        public GenovaFrequencyReferenceLite()
        {
            m_AutoDetectLite = false;
            m_sync = false;
            // Eight tuning-curve coefficients are allocated up front, so the base code can index
            // them before any data is loaded.
            m_TuningCurveCoefficients = new double[8];
        }
        #endregion

        #region Latches
        /// <summary>
        /// This latch is used to configure the frequency reference 
        /// from the internal rubidium clock.  This selection must also 
        /// configure the clock to provide a 300MHz output at the EXT/INT 
        /// IN/OUT port when the selection defines internal connection of 
        /// the source.
        /// </summary>
        public Latch TBExtReferenceLatch;

        /// <summary>
        /// This latch is used to configure the frequency reference from 
        /// the external 10MHz input source.  The 10MHz input source will 
        /// have filtering (software or hardware) applied to its voltage 
        /// level if more than +7dBm is applied to ensure safety level 
        /// specifications of the stage control some point later.  This 
        /// selection must also configure the TCXO to provide a 300MHz 
        /// output at the connected EXT_IN/INT_OUT port when the selection 
        /// defines internal connection of the source
        /// </summary>
        public Latch TBIntReferenceLatch;
        /// <summary>
        /// This latch is used to configure the external frequency reference 
        /// amplifier/driver path for normal operation (2056PP should write zero)
        /// </summary>
        public Latch ExtRefAmpLimitLatch;

        /// <summary>
        /// This latch is used to configure the external frequency reference 
        /// amplifier/driver path for normal operation (2056PP should write one)
        /// </summary>
        public Latch TBVregLatch;
        public Latch TBDacDitherLatch;

        /// <summary>
        /// This latch controls the aux output A path.
        /// </summary>
        public Latch Ref100MHZAuxOutDifLatch;

        /// <summary>
        /// This latch configures the 100MHz PLL to be either operated in an open
        /// or closed loop condition, it is used with the reference mux.  This latch will be 
        /// routinely set two times.  It is also used at the beginning and end of a 
        /// coarse adjust operation.  The 100MHz PLL loop is opened, the loop and 
        /// hardware gain settings are changed and the loop/system is than allowed
        /// to settle before re-establishing the loop.
        /// </summary>
        public Latch RefVcoPllLatch;

        public Latch StatusLatch;
        public Latch ExtRefDetectEnableLatch;
        public Latch ExtRefDetectDisableLatch;
        #endregion

        #region Private Members

        protected uint m_SRQnMaskLite;
        private bool m_Ref100MHZDifOutput;
        private System.EventHandler m_EventHandler;
        private TimebaseSource m_TimebaseSourceLite; // rubidium or external

        private double m_ExternalReferenceFrequencyLite = 0;
        private bool m_AutoDetectLite;
        private bool m_ExtRefFreqChangedLite;

        #endregion
        
        #region Public Properties

        public override ushort ControlCodeVersion
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
		/// Reads the 300MHZ ALC Drive Diagnostic voltage.
		/// </summary>
		[AnalogDebugTestpoint("Ref300MHZALCDriveVolts")]
		public override double Ref300MHZALCDriveVoltage
		{
			get 
			{
                return ReadDiagADC(DiagMux300MHZALCDriveVoltageLatchValue, DiagMux300MHZALCDriveScaling);
			}
		}

		
		/// <summary>
		/// Reads the 300MHZ Multiplier Detector Diagnostic voltage.
		/// </summary>
		[AnalogDebugTestpoint("Ref300MHZMultDetVolts")]
        public override double Ref300MHZMultDetVoltage
		{
			get 
			{
                return ReadDiagADC(DiagMux300MHZALCDetVoltageLatchValue, DiagMux300MHZALCDetScaling);
			}
		}


        /// <summary>
        /// Reads the 100MHZ PLL state Diagnostic voltage.
        /// </summary>
        [AnalogDebugTestpoint("Ref100MHZTuneVolts")]
        public override double Ref100MHZTuneVoltage
        {
            get
            {
                return ReadDiagADC(DiagMux100MHZTuneVoltageLatchValue, DiagMux100MHZTuneVoltageScaling);
            }
        }

        /// <summary>
        /// Reads the 100MHZ Lock state Diagnostic voltage.
        /// </summary>
        [AnalogDebugTestpoint("Ref100MHZLockState")]
        public virtual int Ref100MHZLockState
        {
            get
            {
                int lockVal = 0;
                uint dataVal=0;

                DiagADCChan2Latch.Get(ref dataVal);

                return lockVal;
            }
        }

        /// <summary>
        /// Reads the Ref External Timebase voltage.
        /// </summary>
        [AnalogDebugTestpoint("RefExternalTimebaseDetVolts")]
        public virtual double ExternalTimebaseDetVoltage
        {
            get
            {
                return ReadDiagADC(DiagMuxExternalTimebaseVoltageLatchValue, TimebaseDetectorVoltageScaling);
            }
        }


		public bool Ref100MHZDifOutput
		{
			get { return m_Ref100MHZDifOutput; }
			set
			{
				if(m_Ref100MHZDifOutput != value || m_sync) {
					m_Ref100MHZDifOutput = value;

					if(value)
					{
						Ref100MHZAuxOutDifLatch.Set(1);
					}
					else
					{
						Ref100MHZAuxOutDifLatch.Set(0);
					}
                    
					// Waits after each real write before returning. Repeated writes of the same
					// value skip both the write and the wait.
					SystemTimer.Tarry(.01);
				}
			}
		}

        public int RefVcoPll
        {
            get { return 0; }
            // use a set only to avoid reading back (which may take several tries)
            set
            {

                RefVcoPllLatch.Set(value);
            }
        }

        public override TimebaseSource TimebaseSelection
        {
            get
            {
                return m_TimebaseSourceLite;
            }
            set
            {
                // AutoSense touches no timebase latches. The getter keeps returning the last
                // concrete source, and UpdateExternalReferenceState does the switching later.
                if (value == TimebaseSource.AutoSenseExternalReference)
                {
                    m_AutoDetectLite = true;
					DisableExternalReferencePath = false;
                }
                else
                {
                    m_AutoDetectLite = false;
                    SetTimebaseState(value);

                }
            }
        }

		public override double ExternalReferenceFrequency
		{
			// hw never changes this, no set or get accessor needed, but adding one anyway
			set
			{
				// The value is stored only; no latch is written.
				if(m_ExternalReferenceFrequencyLite != value || m_sync)
				{
					m_ExternalReferenceFrequencyLite = value;
				}
			}
			get { return m_ExternalReferenceFrequencyLite; }
		}

        public override CounterGateLength RefGeneralPurposeCounterGateLength
        {
            get { return m_RefGeneralPurposeCounterGateLength; }
            // Writes are ignored, and the getter returns the base field.
            set { }
        }

        public override CounterClockSource RefGeneralPurposeCounterClockSource
        {
            get { return m_RefGeneralPurposeCounterClockSource; }
            set { }
        }

        public override CounterGateClockSource RefGeneralPurposeCounterGateClockSource
        {
            get { return m_RefGeneralPurposeCounterGateClockSource; }
            set { }
        }

        public override int RefTimebaseDACBitness
        {
            get
            {
                // A fixed 14 bits gives DAC codes 0 to 16383.
                m_RefTimebaseDACBitness = 14;
                return m_RefTimebaseDACBitness;
            }
        }

        public override bool IsExtRefLockBWPathWideAvailable
        {
            get
            {
                m_IsExtRefLockBWPathWideAvailable = false;
                return m_IsExtRefLockBWPathWideAvailable;
            }
        }

        public override Vcxo100MHzPLLMode Ref100MHZPLLAmpMode
        {
            get
            {
                return m_Ref100MHZPLLAmpMode;
            }
            set
            {
                m_Ref100MHZPLLAmpMode = value;
            }
        }

        protected override uint InterruptEnableMask
        {
            get
            {
                return m_SRQnMaskLite;
            }
            set
            {
                // The setter is the only place that re-arms interrupts: it drops the SRQ enable
                // first, stores the mask with the N bit stripped, clears any latched detect
                // status, and sets the SRQ enable back to 1 only when the mask matches a case
                // below. A zero mask leaves interrupts off.
                SRQ_EnableLatch.Set(0);

                // *** ALWAYS REMOVE ANY VISIBILITY OF THE N-BIT ***
                m_SRQnMaskLite = value & ~((uint)SRQ_BaseBoardLatch.SRQnStatusSelection.N);

                // clear anything that could have happened
                InterruptClear = ((uint)StatusBits.ExtRefDetection);

                // this driver only supports powerup enables or disables of the ext ref sense mask
                if (m_SRQnMaskLite != 0)
                {
                    // Only an exact single-bit mask arms the hardware. A combined mask such as
                    // 0x0300 matches neither branch, so SRQ_EnableLatch stays at 0.
                    if ((uint)StatusBits.ExtRFRefDetected == m_SRQnMaskLite)
                    {
                        ExtRefDetectDisableLatch.Set(0);
                        ExtRefDetectEnableLatch.Set(1);
                        SRQ_EnableLatch.Set(1);
                    }
                    else if ((uint)StatusBits.ExtRFRefNotDetected == m_SRQnMaskLite)
                    {
                        ExtRefDetectEnableLatch.Set(0);
                        ExtRefDetectDisableLatch.Set(1);
                        SRQ_EnableLatch.Set(1);
                    }
                }
            }
        }

        private DetectedRefSource DetectedReference
        {
            get
            {
                DetectedRefSource retVal;
                uint status = 0;

                StatusLatch.Get(ref status);

                // Only bit 0x0100 is tested. Any status without it, including one with 0x0200 set,
                // reads as None.
                if ((status & (uint)StatusBits.ExtRFRefDetected) != 0)
                {
                    retVal = DetectedRefSource.ExternalRF;
                }
                else
                {
                    retVal = DetectedRefSource.None;
                }

                return retVal;
            }
        }
        #endregion

        #region Public Methods

        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);

            TBExtReferenceLatch.Bind(hwMgr);
            TBIntReferenceLatch.Bind(hwMgr);
            ExtRefAmpLimitLatch.Bind(hwMgr);
            TBVregLatch.Bind(hwMgr);
            TBDacDitherLatch.Bind(hwMgr);
            Ref100MHZAuxOutDifLatch.Bind(hwMgr);
            RefVcoPllLatch.Bind(hwMgr);

            // m_BusCtrl may be null. In that case no SRQ handler is attached and interrupt-driven
            // detection never runs.
            m_BusCtrl = hwMgr.GetIlbController(Suffix) as ILBControl;          

            // interrupt bits
            StatusLatch.Bind(hwMgr);
            ExtRefDetectEnableLatch.Bind(hwMgr);
            ExtRefDetectDisableLatch.Bind(hwMgr);

            if (m_BusCtrl != null)
            {
                // The delegate is kept in m_EventHandler so that Shutdown can remove the same
                // instance.
                m_BusCtrl.SRQnInterrupt += m_EventHandler = new EventHandler(this.StatusInterrupt);
            }

            BasicCalFile tcxoCalFile = AlignDataFactory.Instance.GetCalFile("TCXOTimebase10MHz") as BasicCalFile;
            if (null != tcxoCalFile)
            {
                tcxoCalFile.ItemChanged += this.TCXOTimebase10MHzRowChanged;
            }
        }

		public override void Init()
		{
			// m_sync forces every setter below to write its latches even when the cached value
			// already matches. It must be cleared again at the end, or later calls would keep
			// rewriting the hardware.
			m_sync = true;
			// The timebase is set before the interrupt register, so that detection is armed
			// against the reference already selected.
			TimebaseSelection = TimebaseSource.InternalReference;
			ExternalReferenceFrequency = 10e6;
			ReferenceAuxOutB = true;
			ReferenceAuxOutA = true;
			Ref100MHZOutput = true;
			Ref100MHZAuxOutA = true;
			Ref100MHZDifOutput = true;
			// Arms the first detect interrupt for whichever transition is still possible from the
			// reference seen now.
			SetupInterruptRegister();

            m_StatusReporter.Set100MHzFreqRefLockStatus(FrequencyReferenceLockStatus.Unknown);

            m_StatusReporter.SetFreqRefLockStatus(FrequencyReferenceLockStatus.Unlocked);

			m_sync = false;

            SetFrequencyRefCapabilities();
		}


        public override void Shutdown()
        {
            // The null checks let Shutdown run even when Bind never completed. SRQ is disabled
            // before the handler is removed.
            if (null != SRQ_EnableLatch)
            {
                SRQ_EnableLatch.Set(0);
            }
            if ((null != m_BusCtrl) && (null != m_EventHandler))
            {
                m_BusCtrl.SRQnInterrupt -= m_EventHandler;
            }

            m_EventHandler = null;
        }

        public override void StatusInterrupt(object obj, System.EventArgs ev)
		{
			// SRQ events are ignored until a mask has been armed, for example before
			// SetupInterruptRegister runs.
			if(0 != m_SRQnMaskLite)
			{
                uint status = InterruptRegister;
                HandleSRQ(status);
			}
		}

		public override void SetupInterruptRegister()
		{
            uint currentEnableMask = 0;

            // No detected external reference to start
			CurrentReference = DetectedReference;

            // clear any pending status bits.
            InterruptClear = ((uint)StatusBits.ExtRefDetection);


            if (CurrentReference == DetectedRefSource.None)
            {
                m_StatusReporter.SetFreqRefSource(FrequencyReferenceType.InternalReference);
                // With no external reference present, only the arrival interrupt is armed. When
                // one is present, only the loss interrupt is armed.
                currentEnableMask |= ((uint)StatusBits.ExtRFRefDetected);
            }
            else if (CurrentReference == DetectedRefSource.ExternalRF)
            {
                m_StatusReporter.SetFreqRefSource(FrequencyReferenceType.ExternalRF);
                currentEnableMask |= ((uint)StatusBits.ExtRFRefNotDetected);
            }

            // clear any pending status bits.
            InterruptClear = ((uint)StatusBits.ExtRefDetection);

			// Reading the register also clears any faults still outstanding.
			uint status = InterruptRegister;	// Clear outstanding faults 

            // ORs into the existing mask, so bits armed earlier stay enabled.
            InterruptEnableMask = InterruptEnableMask | currentEnableMask;

		}

		public override void WriteCalFile(int fileN,BasicCalFile file)
		{		
		}

		public override void ReadCalFile(int fileN, BasicCalFile file)
		{
		}
		
		public override void UpdateExternalReferenceState()
		{	
			if(m_AutoDetectLite)
			{
				if(DetectedRefSource.ExternalRF == CurrentReference)
				{
                    SetTimebaseState(TimebaseSource.ExternalReference);
				}
				else
				{
                    SetTimebaseState(TimebaseSource.InternalReference);
				}
			}
		}
		#endregion

		#region Protected members

        protected override double ReadDiagADC(int diagMuxSelection, double scalingValue)
        {
            uint ADCOutput = 0;


			// The mux value must be latched before channel 0 is read, so the count belongs to the
			// selected signal. The count is converted with DiagADCCountToVoltScaling.
			DiagMuxLatch.Set(diagMuxSelection);

			DiagADCChan0Latch.Get( ref ADCOutput );
            // convert to volts
            return ADCOutput * DiagADCCountToVoltScaling;

        }

		protected override double DetermineSlopeAtTuneVoltage()
		{
			return 1.0;
		}

		protected override void Calculate100MHZPllGainSetting(double phaseDetectorFreq)
		{
			// LITE does not have 9 bit gain arrays
		}

		protected override void HandleSRQ(uint SRQstatus)
		{
            if (0 != SRQstatus)
			{
				//Set enable significance bit low since we are handling this interrupt
				SRQ_EnableLatch.Set(0);

                // filter out any status bits that we don't actually have enabled.
                SRQstatus &= m_SRQnMaskLite;

                // 
                // Process the external reference status bits.
                //
                if (0 != (((uint)StatusBits.ExtRefDetection) & SRQstatus))
                {
                    // DetectedReference reads the live status, so the reported source follows the
                    // hardware now, not only the bit latched in SRQstatus.
                    DetectedRefSource detectedSource = DetectedReference;

                    if (detectedSource != CurrentReference)
                    {
                        switch (detectedSource)
                        {
                            case DetectedRefSource.None:
                                if (0 != (((uint)StatusBits.ExtRFRefNotDetected) & SRQstatus))
                                {
                                    // disable the interrupt now
                                    InterruptEnableMask = InterruptEnableMask & ~((uint)StatusBits.ExtRFRefNotDetected);
                                    m_StatusReporter.SetFreqRefSource(FrequencyReferenceType.InternalReference);
                                    // reenable for the next time we detect external
                                    InterruptEnableMask = InterruptEnableMask | ((uint)StatusBits.ExtRFRefDetected);
                                }
                                break;
                            case DetectedRefSource.ExternalRF:
                                // Arms only the opposite transition. Example: a mask of 0x0100
                                // becomes 0x0100 & 0xFEFF = 0, then 0 | 0x0200 = 0x0200, so the
                                // next interrupt reports the loss of the reference.
                                if (0 != (((uint)StatusBits.ExtRFRefDetected) & SRQstatus))
                                {
                                    // disable the interrupt now
                                    InterruptEnableMask = InterruptEnableMask & ((uint)DisableInterruptsEnum.ClearExtRFDetectedInterrupt);
                                    m_StatusReporter.SetFreqRefSource(FrequencyReferenceType.ExternalRF);
                                    // reenable for the next time we lose external
                                    InterruptEnableMask = InterruptEnableMask | ((uint)StatusBits.ExtRFRefNotDetected);
                                }
                                break;
                        }

                        // CurrentReference is updated only on a change.
                        // UpdateExternalReferenceState uses it to pick the timebase in auto-detect
                        // mode.
                        CurrentReference = detectedSource;
                    }
                    else
                    {
                        InterruptEnableMask = InterruptEnableMask;
                    }

                }
                else
                {
                    InterruptEnableMask = InterruptEnableMask;
                }

			} 
		}


        /// <summary>
        /// This handler is called each time a TCXO Timebase 
        /// 10MHz component is changed.
        /// </summary>
		protected override void Timebase10MHzRowChanged(object sender, CalFileChangedEventArgs e)
        {
        }


        /// <summary>
        /// This method will set the state of the timebase to either internal or 
        /// external depending on the arg.
        /// </summary>
        protected override void SetTimebaseState(TimebaseSource arg)
        {
            // Latches are written only when the source changes, unless m_sync forces a full
            // rewrite during Init.
            if (m_TimebaseSourceLite != arg || m_sync)
            {
                m_TimebaseSourceLite = arg;

                switch (m_TimebaseSourceLite)
                {
                    case TimebaseSource.InternalReference:
                        {
							// Unlock masking stays on for the whole switch. It is released only
							// after the three PLL words and the reported state are written.
							MaskOscillatorUnlocks = true;
							TBIntReferenceLatch.Set(1);
							TBExtReferenceLatch.Set(0);
							TBVregLatch.Set(0); // Internal ref
							ExtRefAmpLimitLatch.Set(1); // External disable
							RefVcoPllLatch.Set(VCOPLLVALUE1);
							RefVcoPllLatch.Set(VCOPLLVALUE2);
							RefVcoPllLatch.Set(VCOPLLVALUE3);
							// The external path is closed only when internal is chosen manually.
							// Under auto-detect it stays open so that a returning reference can
							// still be seen.
							if(!m_AutoDetectLite)
							{
								DisableExternalReferencePath = true;
							}
							m_StatusReporter.SetTimebaseState(FrequencyReferenceType.InternalReference);

                            MaskOscillatorUnlocks = false;

                        }
                        break;

                    case TimebaseSource.ExternalReference:
                        {
							MaskOscillatorUnlocks = true;
							ExtRefAmpLimitLatch.Set(0); // External enable
							TBExtReferenceLatch.Set(1);
							TBVregLatch.Set(1); // Ext ref
							TBIntReferenceLatch.Set(0);
							RefVcoPllLatch.Set(VCOPLLVALUE1);
							RefVcoPllLatch.Set(VCOPLLVALUE2);
							RefVcoPllLatch.Set(VCOPLLVALUE3);
							m_StatusReporter.SetTimebaseState(FrequencyReferenceType.ExternalReference);
                            MaskOscillatorUnlocks = false;

                        }
                        break;

                    // Do nothing if we are in autodetect mode
                    case TimebaseSource.AutoSenseExternalReference:
                        break;
                    default:
                        break;
                }
            }
        }

		private void TCXOTimebase10MHzRowChanged(object sender, CalFileChangedEventArgs e)
		{
			// Only row index 1 updates the DAC value. Other rows are ignored.
			if(e.Index == 1)
			{
				uint timebaseDacValue = (uint)e.Value;
				InternalTimebaseDacValue = timebaseDacValue;
			}
		}

		#endregion
	}

	/// <summary>
	/// Contains behaviors for HADS hardware with the Timebase control block.
	/// </summary>
	public class GenovaFrequencyReferenceLiteP2 : GenovaFrequencyReferenceLite
	{
		private enum DisableInterruptEnums
		{
			/// <summary>
			/// Each value clears one status group when ANDed: 0xFEFF clears 0x0100, 0xF3FF clears
			/// 0x0C00 and 0xCFFF clears 0x3000.
			/// </summary>
			ClearExtRFDetectedInterrupt = 0xFEFF,
			ClearExtFreqRefValidStatus = 0xF3FF,
			ClearVCXOInterrupt = 0xCFFF
		}

		private enum StatusBits
		{
			ExtRFRefDetected = 0x0100,
			ExtRFRefNotDetected = 0x0200,
	        ExtRefDetection = 0x0300,
			ExtFreqRefValid = 0x0400,
			ExtFreqRefNotValid = 0x0800,
			/// <summary>
			/// 0x0C00 = 0x0400 | 0x0800 and 0x3000 = 0x1000 | 0x2000. Each group is cleared and
			/// tested as one.
			/// </summary>
			ExtFreqRefValidStatus = 0x0C00,
			VCXOUnlocked = 0x1000,
			VCXOLocked = 0x2000,
			LockStatus = 0x3000
		}

        private enum RealTimeStatus
        {
            /// <summary>
            /// This is a live status bit read from StatusLatch. It is separate from the latched
            /// interrupt bits.
            /// </summary>
            VCXOStatusUnlocked = 0x4000
        }

		private const int VCOPLLVALUE1 = 2064403;
		private const int VCOPLLVALUE2 = 2098697;
		private const int VCOPLLVALUE3 = 20;

		private DetectedRefSource m_ExtReference;
		private TimebaseSource m_TimebaseSourceLiteP2;
		private bool m_RFSwitchLatch;
		private bool m_TGSwitchLatch;
		private bool m_ExtRefPathDisabled;
		private bool m_ExtRefDetectPathEnabled;
		private bool ResetVCOFlag;

		#region Constructor
		
		public GenovaFrequencyReferenceLiteP2()
		{
		}
		#endregion

		#region Latches

		/// <summary>
		/// Controls the TG Switch on Lite2 and Lite3.  Writing a one puts the TG 10 MHz 
		/// reference output on the External 10 MHz Reference BNC instead of the
		/// External 10 MHz Reference output.  This is a convenience feature only
		/// and doesn't impact the theory of operation of the frequency reference in 
		/// any way.
		/// </summary>
		public Latch TGSwitchLatch;

		/// <summary>
		/// Controls the RF Switch on Lite2 and Lite3.  Writing a one puts a 10MHZ 
		/// representation of the internal VCXO on the External 10 MHz Reference 
		/// BNC.  This is a convenience feature only and doesn't impact the theory 
		/// of operation of the frequency reference in any way.
		/// </summary>
		public Latch RFSwitchLatch;

		/// <summary>
		/// This latch allows disconnection of the external reference path in the
		/// case where the internal reference path must be used.  In the case of
		/// Lite2, writing a one here will disable all external references, the
		/// internal timebase source will be selected and the external reference
		/// set to the external frequency reference exactly.
		/// </summary>
		public Latch DisableExtRefPath;

		/// <summary>
		/// Lite2 SRQ n bits that turn off interrupts
		/// </summary>
		public Latch ExtRefPutInEnableLatch;
		public Latch ExtRefPutOutEnableLatch;

        #region This latch data path does not exist on M8190
        /// <summary>
        /// This latch controls the data path from a counter designed to measure the
        /// external reference and ensure that it's frequency is xx ppm() or
        /// better selecting the internal reference if it is not met.  
        /// </summary>
        public Latch ExtRefDetectPath;
        #endregion

		public Latch PllUnlockEnableLatch;
		public Latch PllLockEnableLatch;
		
		#endregion

		#region Public Properties
		public bool TGSwitch
		{
			get { return m_TGSwitchLatch; }
			set
			{
				if (m_TGSwitchLatch != value || m_sync)
				{
					m_TGSwitchLatch = value;
					if (value)
					{
						this.TGSwitchLatch.Set(0x01);
					}
					else
					{
						this.TGSwitchLatch.Set(0x00);
					}
				}
			}
		}

		public bool RFSwitch
		{
			get { return m_RFSwitchLatch; }
			set
			{
				if (m_RFSwitchLatch != value || m_sync)
				{
					m_RFSwitchLatch = value;
					if (value)
					{
						this.RFSwitchLatch.Set(0x01);
					}
					else
					{
						this.RFSwitchLatch.Set(0x00);
					}
				}
			}
		}


        public override bool DisableExternalReferencePath
        {
            set
            {
                // Opening the path also writes 0 to ExtRefAmpLimitLatch.
                if (m_ExtRefPathDisabled != value || m_sync)
                {
                    m_ExtRefPathDisabled = value;

                    if (m_ExtRefPathDisabled)
                    {
                        DisableExtRefPath.Set(0x01);
                    }
                    else
                    {
                        DisableExtRefPath.Set(0x00);
                        ExtRefAmpLimitLatch.Set(0x00);// Enable the external path
                    }
                }
            }
        }

      
       public virtual bool EnableExtRefDetectPath
        {
            set
            {
                if (m_ExtRefDetectPathEnabled != value || m_sync)
                {
                    m_ExtRefDetectPathEnabled = value;


                    if (m_ExtRefDetectPathEnabled)
                    {
                        ExtRefDetectPath.Set(0x01);
                    }
                    else
                    {
                        ExtRefDetectPath.Set(0x00);
                    }
                }
            }
        }
         
		public override TimebaseSource TimebaseSelection
		{
			get { return m_TimebaseSourceLiteP2; }

			set
			{
				// This checks m_AutoDetect, not m_AutoDetectLite. Unlike the base setter,
				// AutoSense here leaves the external path setting unchanged, and the getter keeps
				// returning the last concrete source.
				if (value == TimebaseSource.AutoSenseExternalReference)
				{
					m_AutoDetect = true;
				}
				else
				{
					m_AutoDetect = false;
					SetTimebaseState(value); 
				}
			}
		}

		protected override uint InterruptEnableMask
		{
			get
			{
                return m_SRQnMaskLite;
			}
			set
			{
                SRQ_EnableLatch.Set(0);
                // *** ALWAYS REMOVE ANY VISIBILITY OF THE N-BIT ***
                m_SRQnMaskLite = value & ~((uint)SRQ_BaseBoardLatch.SRQnStatusSelection.N);

                // clear anything that could have happened
                InterruptClear = ((uint)StatusBits.ExtRefDetection);
                InterruptClear = ((uint)StatusBits.ExtFreqRefValidStatus);
                InterruptClear = ((uint)StatusBits.LockStatus);

                // this driver only supports powerup enables or disables of the ext ref sense mask
				if (m_SRQnMaskLite != 0)
				{
                    // Each bit is checked on its own. If both bits of a pair are set, the later
                    // branch writes its latches last, so NotDetected, NotValid and Locked win over
                    // their partners.
                    if ((m_SRQnMaskLite & (uint)StatusBits.ExtRFRefDetected) != 0)
                    {
                        ExtRefDetectDisableLatch.Set(0);
                        ExtRefDetectEnableLatch.Set(1);
                        SRQ_EnableLatch.Set(1);
                    }
                    if ((m_SRQnMaskLite & (uint)StatusBits.ExtRFRefNotDetected) != 0)
                    {
                        ExtRefDetectEnableLatch.Set(0);
                        ExtRefDetectDisableLatch.Set(1);
                        SRQ_EnableLatch.Set(1);
                    }
                    if ((m_SRQnMaskLite & (uint)StatusBits.ExtFreqRefValid) != 0)
                    {
                        ExtRefPutOutEnableLatch.Set(0);
                        ExtRefPutInEnableLatch.Set(1);
                        SRQ_EnableLatch.Set(1);
                    }
                    if ((m_SRQnMaskLite & (uint)StatusBits.ExtFreqRefNotValid) != 0)
                    {
                        ExtRefPutInEnableLatch.Set(0);
                        ExtRefPutOutEnableLatch.Set(1);
                        SRQ_EnableLatch.Set(1);
                    }
                    if ((m_SRQnMaskLite & (uint)StatusBits.VCXOUnlocked) != 0)
                    {
                        PllUnlockEnableLatch.Set(1);
                        PllLockEnableLatch.Set(0);
                        SRQ_EnableLatch.Set(1);
                    }
                    if ((m_SRQnMaskLite & (uint)StatusBits.VCXOLocked) != 0)
                    {
                        PllUnlockEnableLatch.Set(0);
                        PllLockEnableLatch.Set(1);
                        SRQ_EnableLatch.Set(1);
                    }
                }
			}
		}
        #endregion

		#region Public Methods

		public override void Bind(HardwareManager hwMgr)
		{
			base.Bind(hwMgr);

			this.RFSwitchLatch.Bind(hwMgr);
			this.TGSwitchLatch.Bind(hwMgr);
			this.DisableExtRefPath.Bind(hwMgr);
			this.ExtRefPutInEnableLatch.Bind(hwMgr);
			this.ExtRefPutOutEnableLatch.Bind(hwMgr);
            this.ExtRefDetectPath.Bind(hwMgr);
			this.PllUnlockEnableLatch.Bind(hwMgr);
			this.PllLockEnableLatch.Bind(hwMgr);
		}

		/// <summary>
		/// This method should setup any defaults that are needed by all configurations of hardware.  It is
		/// recommended that this method be called by the ISubAssemblyPhysics.Init() method and after 
		/// deriving any hardware specific initialization.
		/// </summary>
		public override void Init()
		{

			base.Init();
			this.RFSwitch = true;
			this.TGSwitch = false;
            m_ExtRefDetectPathEnabled = false;
            // The latch is written directly. base.Init has already cleared m_sync, so the
            // change-only property would skip a write if the cached value already matched.
            this.ExtRefDetectPath.Set(0x00);

			ResetVCOFlag = false;
		
		}

		public override void SetupInterruptRegister()
		{
            uint currentEnableMask = 0;
            uint status = 0;

            // No detected external reference to start
            CurrentReference = DetectedReference;

            // clear any pending status bits.
            InterruptClear = ((uint)StatusBits.ExtRefDetection);
            InterruptClear = ((uint)StatusBits.ExtFreqRefValidStatus);
            InterruptClear = ((uint)StatusBits.LockStatus);

            // The validity interrupt is always armed, whether or not a reference is present.
            currentEnableMask |= ((uint)StatusBits.ExtFreqRefValid);
				
            if (CurrentReference == DetectedRefSource.None)
            {
                m_StatusReporter.SetFreqRefSource(FrequencyReferenceType.InternalReference);
                currentEnableMask |= ((uint)StatusBits.ExtRFRefDetected);
            }
            else if (CurrentReference == DetectedRefSource.ExternalRF)
            {
                m_StatusReporter.SetFreqRefSource(FrequencyReferenceType.ExternalRF);
                currentEnableMask |= ((uint)StatusBits.ExtRFRefNotDetected);
            }

            // clear any pending status bits.
            InterruptClear = ((uint)StatusBits.ExtRefDetection);
            InterruptClear = ((uint)StatusBits.ExtFreqRefValidStatus);
            InterruptClear = ((uint)StatusBits.LockStatus);

            status = InterruptRegister;	

            // VCXO status
            if ((status & (uint) StatusBits.VCXOUnlocked) != 0)
            {
                m_StatusReporter.SetFreqRefLockStatus(FrequencyReferenceLockStatus.Locked);
                currentEnableMask |= ((uint)StatusBits.VCXOLocked);
            }
            else if ((status & (uint)StatusBits.VCXOLocked) != 0)
            {
                m_StatusReporter.SetFreqRefLockStatus(FrequencyReferenceLockStatus.Unlocked);
                currentEnableMask |= ((uint)StatusBits.VCXOUnlocked);
            }            
 
            InterruptEnableMask = InterruptEnableMask | currentEnableMask;
		}

		public override void UpdateExternalReferenceState()
		{

			// In auto-detect mode the external timebase is used only if a reference is both
			// detected and valid. Otherwise the internal one is selected.
			if(m_AutoDetect)
			{
				if((DetectedRefSource.ExternalRF == CurrentReference) && ExternalFrequencyValid)
				{
                    SetTimebaseState(TimebaseSource.ExternalReference);				
				}
				else
				{					
                    SetTimebaseState(TimebaseSource.InternalReference);			
				
				}

			}
			else
			{
				if(TimebaseSource.ExternalReference == TimebaseSelection)
				{
						if(DetectedRefSource.ExternalRF == CurrentReference)
						{
							ResetVCO(DetectedRefSource.ExternalRF);
						}

						else if(DetectedRefSource.None == CurrentReference)
						{
							ResetVCO(DetectedRefSource.None);
						}

				}
			}
		}


        public virtual void SetTBControl(bool arg)
        {
            if (arg)
                TBVregLatch.Set(0x01);
            else
                TBVregLatch.Set(0x00);
        }
		#endregion

		#region Protected Members

        protected override void HandleSRQ(uint SRQstatus)
		{
			// The status is acted on only when the raw value has the N bit set. That bit is
			// stripped from m_SRQnMaskLite, so it no longer appears after the AND below. Only one
			// group is handled per call, in this order: detection, then validity, then lock.
			if(0 != (((uint)SRQ_BaseBoardLatch.SRQnStatusSelection.N) & SRQstatus))
			{				
				SRQ_EnableLatch.Set(0);		
				SRQstatus &= m_SRQnMaskLite;	

                // 
                // Process the external reference status bits.
                //
                if (0 != (((uint)StatusBits.ExtRefDetection) & SRQstatus))
                {
                    DetectedRefSource detectedSource = DetectedReference;

                    if (detectedSource == CurrentReference)
                    {
                        // Writing the mask back to itself reruns the setter. That clears the
                        // latched status and raises the SRQ enable again, which was dropped at the
                        // top of this handler.
                        InterruptEnableMask = InterruptEnableMask;
                    }
                    else
                    {
                        switch (detectedSource)
                        {
                            case DetectedRefSource.None:
                                if (0 != (((uint)StatusBits.ExtRFRefNotDetected) & SRQstatus))
                                {
                                    // disable the interrupt now
                                    InterruptEnableMask = InterruptEnableMask & ~((uint)StatusBits.ExtRFRefNotDetected);
                                    // Latched detect status is cleared before the source is
                                    // reported, so the next enable does not fire again on this
                                    // same transition.
                                    InterruptClear = ((uint)StatusBits.ExtRefDetection);
                                    m_StatusReporter.SetFreqRefSource(FrequencyReferenceType.InternalReference);
                                    // reenable for the next time we detect external
                                    InterruptEnableMask = InterruptEnableMask | ((uint)StatusBits.ExtRFRefDetected);
                                }
                                break;
                            case DetectedRefSource.ExternalRF:
                                if (0 != (((uint)StatusBits.ExtRFRefDetected) & SRQstatus))
                                {
                                    // disable the interrupt now
                                    InterruptEnableMask = InterruptEnableMask & ((uint)DisableInterruptEnums.ClearExtRFDetectedInterrupt);
                                    InterruptClear = ((uint)StatusBits.ExtRefDetection);
                                    m_StatusReporter.SetFreqRefSource(FrequencyReferenceType.ExternalRF);
                                    // reenable for the next time we lose external
                                    InterruptEnableMask = InterruptEnableMask | ((uint)StatusBits.ExtRFRefNotDetected);
                                    // A newly detected external reference is also reported as
                                    // valid here, without waiting for the validity interrupt.
                                    m_StatusReporter.SetExtFreqRefValid(true);
                                }
                                break;
                            default:
                                InterruptEnableMask = InterruptEnableMask;
                                break;
                        }

                        CurrentReference = detectedSource;
                    }
                }
                // 
                // Process the VCXO ExternalFrequencyValid bits.
                //
                else if (0 != (((uint)StatusBits.ExtFreqRefValidStatus) & SRQstatus))
                {
                    // Arms only the opposite validity transition. Example: a mask holding 0x0400
                    // becomes 0x0400 & 0xF3FF = 0, then 0 | 0x0800 = 0x0800.
                    if (0 != (((uint)StatusBits.ExtFreqRefValid) & SRQstatus))
                    {
                        ExternalFrequencyValid = true;
                        InterruptEnableMask = InterruptEnableMask & ((uint)DisableInterruptEnums.ClearExtFreqRefValidStatus);
                        InterruptClear = ((uint)StatusBits.ExtFreqRefValidStatus);
                        InterruptEnableMask = InterruptEnableMask | ((uint)StatusBits.ExtFreqRefNotValid);
                        m_StatusReporter.SetExtFreqRefValid(true);
                    }
                    else if (0 != (((uint)StatusBits.ExtFreqRefNotValid) & SRQstatus))
                    {
                        ExternalFrequencyValid = false;
                        InterruptEnableMask = InterruptEnableMask & ((uint)DisableInterruptEnums.ClearExtFreqRefValidStatus);
                        InterruptClear = ((uint)StatusBits.ExtFreqRefValidStatus);
                        InterruptEnableMask = InterruptEnableMask | ((uint)StatusBits.ExtFreqRefValid);
                        m_StatusReporter.SetExtFreqRefValid(false);
                    }
                    else
                    {
                        InterruptEnableMask = InterruptEnableMask;
                    }
                }
                // 
                // Process the VCXO lock status bits.
                //
                else if (0 != (((uint)StatusBits.LockStatus) & SRQstatus))
                {
                    if (0 != (((uint)StatusBits.VCXOLocked) & SRQstatus))
                    {
                        UpdateVCXOLockStatus();
                    }
                    else if (0 != (((uint)StatusBits.VCXOUnlocked) & SRQstatus))
                    {
                        UpdateVCXOLockStatus();
                    }
                    else
                    {
                        InterruptEnableMask = InterruptEnableMask;
                    }          
                }
                else // Unknown state
                {
                    InterruptEnableMask = InterruptEnableMask;
                }
			} 
		}

		#endregion

        #region Protected Members

        /// <summary>
        /// Clears the latched lock bits, reads the live status, masks both lock interrupts, then
        /// re-arms exactly one. Every assignment to InterruptEnableMask reprograms the hardware
        /// through its setter.
        /// </summary>
        protected void UpdateVCXOLockStatus()
        {
            uint status = 0;

            // clear any status bits set by this block
            InterruptClear = ((uint)StatusBits.LockStatus);

            // read the real-time value 
            StatusLatch.Get(ref status);

            // The interrupt is almost always happening twice very close
            // together - possibly due to a glitch in the hardware
            // now mask out the interrupt and re-read the data to 
            // set our internal data
            InterruptEnableMask = InterruptEnableMask & ((uint)DisableInterruptEnums.ClearVCXOInterrupt);


            // Tests the live bit 0x4000 read from StatusLatch, not the latched interrupt bits.
            // Example: a mask holding 0x1000 becomes 0x1000 & 0xCFFF = 0, then gains 0x2000 or
            // 0x1000.
            if ((status & (uint)RealTimeStatus.VCXOStatusUnlocked) != 0)
            {
                // re-enable the other interrupt
                InterruptEnableMask = InterruptEnableMask | ((uint)StatusBits.VCXOLocked);

                m_StatusReporter.SetFreqRefLockStatus(FrequencyReferenceLockStatus.Locked);
            }
            else
            {
                // re-enable the other interrupt
                InterruptEnableMask = InterruptEnableMask | ((uint)StatusBits.VCXOUnlocked);
                
                m_StatusReporter.SetFreqRefLockStatus(FrequencyReferenceLockStatus.Unlocked);
            }
    
        }


        #endregion

		#region Private Members

        private DetectedRefSource DetectedReference
        {
            get
            {
                DetectedRefSource retVal;
                uint status = 0;
    
		        StatusLatch.Get(ref status);

                if ((status & (uint)StatusBits.ExtRFRefDetected) != 0)
                {
                    retVal = DetectedRefSource.ExternalRF;
                }
                else
                {
                    retVal = DetectedRefSource.None;
                }
    
                return retVal;
            }
        }


        /// <summary>
        /// This is private and hides the base SetTimebaseState rather than overriding it. Every P2
        /// path calls this version, so the P2 PLL constants are used here, while the base version
        /// keeps its own.
        /// </summary>
        private void SetTimebaseState(TimebaseSource arg)
        {

			if(m_TimebaseSourceLiteP2 != arg || m_sync)
			{
				m_TimebaseSourceLiteP2 = arg;

				switch (m_TimebaseSourceLiteP2)
				{
					case TimebaseSource.InternalReference:
					{
						
						MaskOscillatorUnlocks = true;
						ExtRefAmpLimitLatch.Set(0x00); // Enable the external path
						TBIntReferenceLatch.Set(0x01);
						// On P3 this override inverts the polarity, so true writes 0 to
						// TBVregLatch.
						SetTBControl(true);
						TBExtReferenceLatch.Set(0x00);
						RefVcoPllLatch.Set(VCOPLLVALUE1);
						RefVcoPllLatch.Set(VCOPLLVALUE2);
						RefVcoPllLatch.Set(VCOPLLVALUE3);
						m_StatusReporter.SetTimebaseState(FrequencyReferenceType.InternalReference);
						MaskOscillatorUnlocks=false;
						// Waits ExternalReferenceSwitchingSettlingTime after every switch, so the
						// caller returns only once the new reference has had time to settle.
						SystemTimer.Tarry(ExternalReferenceSwitchingSettlingTime);
					
						break;
					}
					case TimebaseSource.ExternalReference:
					{
						MaskOscillatorUnlocks=true;
						ExtRefAmpLimitLatch.Set(0x00); // Enable the external path
						TBExtReferenceLatch.Set(0x01);
						SetTBControl(true);
						TBIntReferenceLatch.Set(0x00);
						RefVcoPllLatch.Set(VCOPLLVALUE1);
						RefVcoPllLatch.Set(VCOPLLVALUE2);
						RefVcoPllLatch.Set(VCOPLLVALUE3);
						// Resets the tracked reference so that the first ResetVCO call after this
						// switch is compared against None.
						m_ExtReference = DetectedRefSource.None;
						m_StatusReporter.SetTimebaseState(FrequencyReferenceType.ExternalReference);
						MaskOscillatorUnlocks=false;
						SystemTimer.Tarry(ExternalReferenceSwitchingSettlingTime);
						break;
					}
				}
			}
        }


		/// <summary>
		/// Runs only while the external timebase is selected manually. When the reference is lost,
		/// only the first PLL word is written and a flag is set. When the reference returns, all
		/// three words are rewritten, but only if that flag was set.
		/// </summary>
		private void ResetVCO(DetectedRefSource arg)
		{
			if(m_ExtReference != arg || m_sync)
			{
				m_ExtReference = arg;

				switch (m_ExtReference)
				{
					case DetectedRefSource.None: 
					{
							RefVcoPllLatch.Set(VCOPLLVALUE1);
							ResetVCOFlag = true;
							SystemTimer.Tarry(ExternalReferenceSwitchingSettlingTime);						
						break;
					}
					case DetectedRefSource.ExternalRF: 
						// With the flag clear, a return of the reference causes no PLL writes.
						if(ResetVCOFlag)
						{
							RefVcoPllLatch.Set(VCOPLLVALUE1);
							RefVcoPllLatch.Set(VCOPLLVALUE2);
							RefVcoPllLatch.Set(VCOPLLVALUE3);
							ResetVCOFlag = false;
							SystemTimer.Tarry(ExternalReferenceSwitchingSettlingTime);	
						}
						break;

				}
			}

		}

		#endregion

	}

    public class GenovaFrequencyReferenceLiteP3 : GenovaFrequencyReferenceLiteP2
    {
        #region Constructor
		
        public GenovaFrequencyReferenceLiteP3()
		{
		}
		#endregion

        #region Tcxo and Ocxo Latches

        /// <summary>
        /// TCXOSwitch is used to select the frequency source either 
        /// externally or internally.
        /// </summary>
        public Latch TCXOSwitch;

        /// <summary>
        /// OCXOSwitch is used to select the frequency source either 
        /// externally or internally.
        /// </summary>
        public Latch OCXOSwitch;

        #endregion

        #region Public Methods

		public override void Bind(HardwareManager hwMgr)
		{
			base.Bind(hwMgr);

            this.TCXOSwitch.Bind(hwMgr);
            this.OCXOSwitch.Bind(hwMgr);
		}

        /// <summary>
        /// This method should setup any defaults that are needed by all configurations of hardware.  It is
        /// recommended that this method be called by the ISubAssemblyPhysics.Init() method and after 
        /// deriving any hardware specific initialization.
        /// </summary>
        public override void Init()
        {
            base.Init();

            // Runs after base.Init, so these two latches are set last.
            this.TCXOSwitch.Set(0x00);
            this.OCXOSwitch.Set(0x01);
        }

        /// <summary>
        /// This method sets the TB_Control bit.
        /// </summary>
        public override void SetTBControl(bool arg)
        {
            if (arg)
                TBVregLatch.Set(0x00);
            else
                TBVregLatch.Set(0x01);
        }
        #endregion
    }


	/// <summary>
	/// Class that handles frequency reference hardware for LITE (& LITE2ENSOLL & LITE3ENSOLL products).  
	/// The underlying hardware for this class includes external reference detection during PRESET_LOAD.
    /// LITE4 didn't change the frequency reference - only selected a different latch
	/// from the Diagnotic ADC.
	/// </summary>
	public class GenovaFrequencyReferenceLiteP4 : GenovaFrequencyReferenceLiteP3
	{
		public GenovaFrequencyReferenceLiteP4()
		{
		}

		private void TCXOTimebase10MHzRowChanged(object sender, CalFileChangedEventArgs e)
		{
		}


        /// <summary>
        /// This handler is called each time the TCXO Timebase first 
        /// 10MHz component is changed.  It will update the reference timebase 
        /// DAC value.  Note that the TCXO is not used by LITE4 product lines.
        /// </summary>
        protected override void Timebase10MHzRowChanged(object sender, CalFileChangedEventArgs e)
        {
            if (e.Index == 1)
            {
                uint timebaseDacValue = (uint)e.Value;
                InternalTimebaseDacValue = timebaseDacValue;
            }
        }
	}
}
