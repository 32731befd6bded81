/*
 * Drives a frequency-reference board. It maps counter clock and gate choices onto register codes,
 * reads diagnostic detector voltages, and tracks external reference detection, VCXO and second-LO
 * lock, and external-frequency validity. Bind attaches the latches to the hardware manager and
 * subscribes to two cal-file change events. Init zeroes the count limits and calls
 * SetupInterruptRegister, which reads the real-time status once, reports each state and arms the
 * interrupt for the opposite transition. HandleSRQ then services one event group per request and
 * re-arms the other side. m_VCXOLockStatus and m_SecondLOLockStatus are shared by both methods and
 * combined into the overall lock report.
 */
using System;
using Agilent.CommonBaseband.ReferenceModeControl;
using Agilent.Physics;
using Agilent.Physics.Timing;
using Agilent.SA.Physics.Hads.BusTransImplimentations;
using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.Interfaces;
using Agilent.SAPhysics.Hads;
using HADS;

namespace HADS
{
    public class GenovaFrequencyReferenceP2 : GenovaFrequencyReference
    {
        #region DAC bitness DAC defintions
        /// <summary>
        /// Scale factor passed to ReadDiagADC by all three detector-voltage properties below, so
        /// changing it rescales all of them together.
        /// </summary>
        public const double TimebaseDetectorVoltageScaling = 0.1637;
        #endregion
        #region AIO Support defintions
        // These register addresses did not change from the P1 to P2 implementation of these
        // logical devices
        public const int DiagMux100MHZVoltageLatchValue = 4;
        /// <summary>
        /// Diagnostic mux select values. ReadDiagADC takes one of these to choose which detector
        /// the ADC samples.
        /// </summary>
        public const int DiagMuxInternalTimebaseVoltageLatchValue = 1;
        public const int DiagMuxExternalTimebaseVoltageLatchValue = 0;
        #endregion

        #region Register and state definitions
        /// <summary>
        /// Bound in Bind. IsProgramable checks its Bound flag, and UpdateAssembly hands it to the
        /// bus controller for JTAG updates.
        /// </summary>
        public EepromLatch RefJTAGioPort;
        /// <summary>
        /// Written 1 or 0 by the DisableExternalReferencePath setter.
        /// </summary>
        public Latch DisableExtRefPath;
        /// <summary>
        /// Written 1 or 0 by the MaskOscillatorUnlocks setter on every set, with no cached value.
        /// </summary>
        public Latch MaskUnlocks;

        /// <summary>
        /// Cached copy of the last value written to DisableExtRefPath. The setter compares against
        /// it to skip repeat writes.
        /// </summary>
        private bool m_ExtRefPathDisabled;
        /// <summary>
        /// Both lock flags start true, so the combined lock report reads Locked until a status read
        /// or SRQ says otherwise. SetupInterruptRegister and HandleSRQ each overwrite one flag and
        /// then recompute the combined report from both.
        /// </summary>
        private bool m_SecondLOLockStatus = true;
        private bool m_VCXOLockStatus = true;
        #endregion

        public GenovaFrequencyReferenceP2()
        {
            // Eight slots hold tuning-curve rows 1 to 8. VCXOTuningCurveRowChanged stores row n at
            // index n-1, so a row above 8 would fall outside the array.
            m_TuningCurveCoefficients = new double[8];
            m_ExtRefPulseCapable = true;
        }

        #region Private HADS status bit definitions

        /// <summary>
        /// Minimum ProgramableControlCode that IsProgramable accepts.
        /// </summary>
        protected enum ProgSupport
        {
            FirstProgramableVersion = 9,
        };

        /// <summary>
        /// Bit layout of RealTimeStatusLatch, used for polling. It differs from StatusBits, the SRQ
        /// layout. For example, external PPS detected is 0x4 here but 0x8 in StatusBits, so the two
        /// sets must not be mixed.
        /// </summary>
        private enum RealTimeStatus
        {
            RealTimeExtRFRefDetectedStatus = 0x00000002,
            RealTimeExtPPSRefDetectedStatus = 0x00000004,
            RealTimeInternal10MHzNoSignalStatus = 0x00000008,
            /// <summary>
            /// A set bit means unlocked. A clear bit is read as locked.
            /// </summary>
            RealTimeVCXOUnlockStatus = 0x00000040,
            RealTimeSecondLOUnlockStatus = 0x00000800,
            RealTimeExtRefFreqValidStatus = 0x00100000
        }

        /// <summary>
        /// SRQ status bits, in detected/not-detected or locked/unlocked pairs. The combined masks
        /// are ORs of pairs. ExtRefDetection 0x1E covers 0x2, 0x4, 0x8 and 0x10. LockStatus 0x61800
        /// covers 0x800, 0x1000, 0x20000 and 0x40000. ExtFreqRefValidStatus 0x18000000 covers
        /// 0x08000000 and 0x10000000.
        /// </summary>
        private static class StatusBits
        {
            public const uint ExtRFRefDetected = 0x00000002;
            public const uint ExtRFRefNotDetected = 0x00000004;
            public const uint ExtPPSRefDetected = 0x00000008;
            public const uint ExtPPSRefNotDetected = 0x00000010;
            public const uint ExtRefNotDetected = 0x00000014;
            public const uint ExtRefDetection = 0x0000001E;
            public const uint Internal10MHzTimebaseAlive = 0x00000020;
            public const uint Internal10MHzTimebaseDead = 0x00000040;
            public const uint DROFrequencyHigh = 0x00004000;
            public const uint DROFrequencyLow = 0x00002000;
            public const uint InternalTimebaseUnlocked = 0x00000100;
            public const uint InternalTimebaseLocked = 0x00000080;
            public const uint VCXOUnlocked = 0x00001000;
            public const uint VCXOLocked = 0x00000800;
            public const uint SecondLOUnlocked = 0x00040000;
            public const uint SecondLOLocked = 0x00020000;
            public const uint TimebaseDACUpdatedStatus = 0x00800000;
            public const uint ExtFreqRefValid = 0x08000000;
            public const uint ExtFreqRefNotValid = 0x10000000;
            public const uint ExtFreqRefValidStatus = 0x18000000;
            public const uint RefUnlockedStatus = 0x00041000;
            public const uint RefLockedStatus = 0x00020800;
            public const uint LockStatus = 0x00061800;
            /// <summary>
            /// Top bit. HandleSRQ also strips it with the mask 0x7FFFFFFF.
            /// </summary>
            public const uint TimebaseDACUpdatedInterrupt = 0x80000000;

        }

        /// <summary>
        /// AND masks that each drop one pair of enable bits. For example, 0xfffffff9 clears 0x2 and
        /// 0x4, 0xffffe7ff clears 0x800 and 0x1000, and 0xe7ffffff clears 0x08000000 and
        /// 0x10000000, matching the StatusBits pairs.
        /// </summary>
        private static class DisableInterruptEnums
        {
            public const uint ClearVCXOInterrupt = 0xffffe7ff;
            public const uint ClearSecondLOInterrupt = 0xfff9ffff;
            public const uint ClearExtRFDetectedInterrupt = 0xfffffff9;
            public const uint ClearExtPPSDetectedInterrupt = 0xffffffe7;
            public const uint ClearExtFreqRefValidStatus = 0xe7ffffff;
            public const uint Clear10MHzInternalTimebase = 0xffffff9f;
        }

        #endregion

        #region Diagnostic Property Declarations
        [AnalogDebugTestpoint("RefInternalTimebaseDetVolts")]
        public virtual double InternalTimebaseDetVoltage
        {
            get
            {
                // Selects mux input 1 and returns the ADC reading scaled by 0.1637.
                return ReadDiagADC(DiagMuxInternalTimebaseVoltageLatchValue, TimebaseDetectorVoltageScaling);
            }
        }

        [AnalogDebugTestpoint("RefExternalTimebaseDetVolts")]
        public virtual double ExternalTimebaseDetVoltage
        {
            get
            {
                return ReadDiagADC(DiagMuxExternalTimebaseVoltageLatchValue, TimebaseDetectorVoltageScaling);
            }
        }

        [AnalogDebugTestpoint("Ref100MHZDetVolts")]
        public virtual double Ref100MHZDetVoltage
        {
            get
            {
                return ReadDiagADC(DiagMux100MHZVoltageLatchValue, TimebaseDetectorVoltageScaling);
            }
        }
        #endregion

        #region Overridden Counter Clock/Gate Source Property Declarations

        public override double ExtCountLowLimit
        {
            // Returns the cached limit, not a register read.
            get { return m_ExtCountLowLimit; }
            set
            {
                // Writes only on a change or while m_sync is set. This lets a sync pass push the
                // cached value even when it is unchanged. The cast to uint drops any fraction, so
                // 12.9 writes 12.
                if ((m_ExtCountLowLimit != value) || m_sync)
                {
                    m_ExtCountLowLimit = value;
                    RefExtCountLowLimit.Set((uint)m_ExtCountLowLimit);
                }
            }
        }

        public override double ExtCountHighLimit
        {
            get { return m_ExtCountHighLimit; }
            set
            {
                // Same change-or-sync rule as the low limit. The value is truncated to uint before
                // writing.
                if ((m_ExtCountHighLimit != value) || m_sync)
                {
                    m_ExtCountHighLimit = value;
                    RefExtCountHighLimit.Set((uint)m_ExtCountHighLimit);
                }
            }
        }

        /// <summary>
        /// Register codes for the counter clock source. Codes 1 to 3 have no entry, so reading one
        /// of them falls through to Default in the getter.
        /// </summary>
        private enum CounterClockSourceControl
        {
            Default = 0,
            System100MHzReferenceClock = 4,
            Internal10MHzTimebase = 5,
            ExternalReference = 6,
            PhaseDet4800MHzOutput = 7
        };

        public override GenovaFrequencyReference.CounterGateLength RefGeneralPurposeCounterGateLength
        {
            // Reads the register back and casts it straight to the base enum, so the register
            // codes and the enum values must stay numerically equal. The setter narrows to byte.
            get { return (CounterGateLength)RefGeneralCounterGateLength.Value; }
            set { RefGeneralCounterGateLength.Set((byte)value); }
        }

        public override CounterClockSource RefGeneralPurposeCounterClockSource
        {
            get
            {
                // Starts at Default, so a register code with no case below is reported as Default,
                // not as an error.
                var retVal = CounterClockSource.Default;

                switch ((CounterClockSourceControl)this.RefGeneralCounterClockSource.Value)
                {
                    case CounterClockSourceControl.Default:
                        retVal = GenovaFrequencyReference.CounterClockSource.Default;
                        break;
                    case CounterClockSourceControl.ExternalReference:
                        retVal = GenovaFrequencyReference.CounterClockSource.ExternalReference;
                        break;
                    case CounterClockSourceControl.Internal10MHzTimebase:
                        retVal = GenovaFrequencyReference.CounterClockSource.Internal10MHzTimebase;
                        break;
                    case CounterClockSourceControl.PhaseDet4800MHzOutput:
                        retVal = GenovaFrequencyReference.CounterClockSource.PhaseDet4800MHzOutput;
                        break;
                    case CounterClockSourceControl.System100MHzReferenceClock:
                        retVal = GenovaFrequencyReference.CounterClockSource.System100MHzRefClock;
                        break;
                }
                return retVal;
            }
            set
            {
                // Translates the public enum into the board's register codes, for example
                // System100MHzRefClock to 4. A value with no case hits default and writes nothing,
                // leaving the register unchanged.
                switch (value)
                {
                    default:
                        break;
                    case CounterClockSource.Default:
                        this.RefGeneralCounterClockSource.Set((uint)CounterClockSourceControl.Default);
                        break;
                    case CounterClockSource.ExternalReference:
                        this.RefGeneralCounterClockSource.Set((uint)CounterClockSourceControl.ExternalReference);
                        break;
                    case CounterClockSource.Internal10MHzTimebase:
                        this.RefGeneralCounterClockSource.Set((uint)CounterClockSourceControl.Internal10MHzTimebase);
                        break;
                    case CounterClockSource.PhaseDet4800MHzOutput:
                        this.RefGeneralCounterClockSource.Set((uint)CounterClockSourceControl.PhaseDet4800MHzOutput);
                        break;
                    case CounterClockSource.System100MHzRefClock:
                        this.RefGeneralCounterClockSource.Set((uint)CounterClockSourceControl.System100MHzReferenceClock);
                        break;
                }
            }
        }

        /// <summary>
        /// Gate register codes. Unlike the counter clock, code 1 selects the external PPS
        /// reference.
        /// </summary>
        private enum GateClockSourceControl
        {
            Default = 0,
            ExternalPPSReference = 1,
            System100MHzRefClock = 4,
            Internal10MHzTimebase = 5,
            ExternalRFReference = 6,
            PhaseDet4800MHzOutput = 7,

        };

        public override CounterGateClockSource RefGeneralPurposeCounterGateClockSource
        {
            get
            {
                // Unmapped codes read back as Default, as with the counter clock.
                var retVal = CounterGateClockSource.Default;
                switch ((GateClockSourceControl)this.RefGeneralCounterGateClockSource.Value)
                {
                    case GateClockSourceControl.Default:
                        retVal = GenovaFrequencyReference.CounterGateClockSource.Default;
                        break;
                    case GateClockSourceControl.ExternalPPSReference:
                        retVal = GenovaFrequencyReference.CounterGateClockSource.ExternalPPSReference;
                        break;
                    case GateClockSourceControl.ExternalRFReference:
                        retVal = GenovaFrequencyReference.CounterGateClockSource.ExternalRFReference;
                        break;
                    case GateClockSourceControl.Internal10MHzTimebase:
                        retVal = GenovaFrequencyReference.CounterGateClockSource.Internal10MHzTimebase;
                        break;
                    case GateClockSourceControl.PhaseDet4800MHzOutput:
                        retVal = GenovaFrequencyReference.CounterGateClockSource.PhaseDet4800MHzOutput;
                        break;
                    case GateClockSourceControl.System100MHzRefClock:
                        retVal = GenovaFrequencyReference.CounterGateClockSource.System100MHzRefClock;
                        break;
                }
                return retVal;
            }
            set
            {
                // Any unmatched value is ignored, so the gate register keeps its previous code.
                switch (value)
                {
                    default:
                        break;
                    case CounterGateClockSource.Default:
                        this.RefGeneralCounterGateClockSource.Set((uint)GateClockSourceControl.Default);
                        break;
                    case CounterGateClockSource.ExternalPPSReference:
                        this.RefGeneralCounterGateClockSource.Set((uint)GateClockSourceControl.ExternalPPSReference);
                        break;
                    case CounterGateClockSource.ExternalRFReference:
                        this.RefGeneralCounterGateClockSource.Set((uint)GateClockSourceControl.ExternalRFReference);
                        break;
                    case CounterGateClockSource.Internal10MHzTimebase:
                        this.RefGeneralCounterGateClockSource.Set((uint)GateClockSourceControl.Internal10MHzTimebase);
                        break;
                    case CounterGateClockSource.PhaseDet4800MHzOutput:
                        this.RefGeneralCounterGateClockSource.Set((uint)GateClockSourceControl.PhaseDet4800MHzOutput);
                        break;
                    case CounterGateClockSource.System100MHzRefClock:
                        this.RefGeneralCounterGateClockSource.Set((uint)GateClockSourceControl.System100MHzRefClock);
                        break;
                }
            }
        }
        #endregion

        #region Overridden DAC Interface

        /// <summary>
        /// Implements interface of legacy alignment definition. 
        /// </summary>
        public override int RefTimebaseDACBitness
        {
            get
            {
                // Always reports 14 and overwrites the base field on every read.
                m_RefTimebaseDACBitness = 14;
                return m_RefTimebaseDACBitness;
            }
        }
        #endregion


        public override Boolean IsExtRefLockBWPathWideAvailable
        {
            get
            {
                // Always false, and sets the base field on every read.
                m_IsExtRefLockBWPathWideAvailable = false;
                return m_IsExtRefLockBWPathWideAvailable;
            }
        }

        /// <summary>
        /// Override and support the Vcxo100MHzPLLMode enum
        /// </summary>
        public override Vcxo100MHzPLLMode Ref100MHZPLLAmpMode
        {
            get
            {
                // Only stores and returns the field. No register is written here.
                return m_Ref100MHZPLLAmpMode;
            }
            set
            {
                m_Ref100MHZPLLAmpMode = value;
            }
        }

        public override bool DisableExternalReferencePath
        {
            set
            {
                // Change-or-sync guard like the count limits. With m_sync clear, repeating the
                // same value does no hardware write.
                if ((m_ExtRefPathDisabled != value) || m_sync)
                {
                    m_ExtRefPathDisabled = value;
                    if (m_ExtRefPathDisabled)
                        DisableExtRefPath.Set(1);
                    else
                        DisableExtRefPath.Set(0);
                }
            }
        }

        public override bool MaskOscillatorUnlocks
        {
            set
            {
                // No cache, so every set writes the latch, even with an unchanged value.
                if (value)
                    MaskUnlocks.Set(1);
                else
                    MaskUnlocks.Set(0);
            }
        }

        private DetectedRefSource DetectedReference
        {
            get
            {
                // Reports only ExternalRF or None. A PPS-only reference reads as None here because
                // only the RF detect bit is tested.
                uint realtimeStatus = 0;
                DetectedRefSource detected = DetectedRefSource.None;
                this.RealTimeStatusLatch.Get(ref realtimeStatus);
                if ((realtimeStatus & (uint)RealTimeStatus.RealTimeExtRFRefDetectedStatus) != 0)
                    detected = DetectedRefSource.ExternalRF;
                return detected;
            }
        }

        #region Overridden public Methods

        public override void Init()
        {
            // The base setup runs first. Then both limits are set to 0. They reach the registers
            // only if they differ from the cache or m_sync is still set.
            base.Init();
            ExtCountLowLimit = 0;
            ExtCountHighLimit = 0;
            // Arms interrupts from the current hardware state before m_sync is cleared. From then
            // on the guarded setters write only on change.
            SetupInterruptRegister();
            m_sync = false;
        }


        /// <summary>
        /// Binds the HardwareManager (the controller of the hardware) to the logical 
        /// hardware device (this class), and allows the logical hardware to read from and 
        /// write to the physical hardware registers 
        /// </summary>
        /// <param name="hwMgr"></param>
        public override void Bind(HardwareManager hwMgr)
        {
            //
            // Bind the base class Register defintions
            //
            base.Bind(hwMgr);

            // bind this class' register definitions 
            RefExtCountLowLimit.Bind(hwMgr);
            // These count-limit latches are not bound by this class's own fields but are bound
            // here alongside the new ones.
            RefExtCountHighLimit.Bind(hwMgr);
            DisableExtRefPath.Bind(hwMgr);
            // Binding RefJTAGioPort below is what makes its Bound flag true, one of the conditions
            // IsProgramable needs.
            MaskUnlocks.Bind(hwMgr);

            // Bind the JTAGioPort that may be used by the class' implementation of 
            // hardware ProgramAsssembly
            RefJTAGioPort.Bind(hwMgr);
            // Sub to VCXOTuningCurve cal file changed event
            var calFile = AlignDataFactory.Instance.GetCalFile("VCXOTuningCurve") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile;
            // GetCalFile's result is cast with 'as'. A missing file or one that is not a
            // BasicCalFile gives null and the subscription is skipped without error. Each Bind
            // call adds the handler again.
            if (calFile != null)
                calFile.ItemChanged += this.VCXOTuningCurveRowChanged;

            // Sub to VCXOLoopBandwidth cal file changed event
            calFile = AlignDataFactory.Instance.GetCalFile("VCXOLoopBandwidth") as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile;
            if (calFile != null)
                calFile.ItemChanged += this.VCXOLoopBandwidthRowChanged;
        }

        /// <summary>
        /// Sets up the Reference interrup and SRQ registers for logical hardware processing
        /// </summary>
        public override void SetupInterruptRegister()
        {
            // The status is read once into this local, so every decision below comes from one
            // snapshot. The enable bits are collected in iEnableMask and written in one step at
            // the end.
            uint realtimeStatus = 0;
            uint iEnableMask = 0;

            //
            // NOTE: locking the 100MHzReference is a two-step process
            //       the VCXO calabration is done first via the CalServer while the
            //       (variable analog) optimization is done later via the HADS 
            //       after the first surrogates the CalServer can be envisioned
            //       that the HADS should have VCXO CAL SUPPORT too  
            //       << We must have a cal file VCXOstate: either uncal or calibrated
            

            //
            // put the HADS in a known state - before getting the latched real-time
            // register parse the irq-fifo - necessary ?? hopefully not as this is 
            // all about configuring the registers.
            //
            SRQ_EnableLatch.Set(0);
            // Interrupt requests are disabled and 0 is written to the clear register before the
            // snapshot is taken, so no SRQ is serviced while the mask is half built.
            InterruptClear = 0;
            this.RealTimeStatusLatch.Get(ref realtimeStatus);

            //
            // Setup the interrupts starting with the VCOX and 1st and 2nd LO's
            // then enable teh external REF & PPS inputs then the mechanicl bundaries
            // and the "Freq"/Vid match
            if ((realtimeStatus & (uint)RealTimeStatus.RealTimeVCXOUnlockStatus) != 0)
            {
                // Setup interrupt register for VCXO reference lock okay
                iEnableMask |= (uint)GenovaFrequencyReference.InterruptEnums.VCXOLockOKIntEnable;
                // Report Hardware Event
                m_StatusReporter.Set100MHzFreqRefLockStatus(FrequencyReferenceLockStatus.Ref100MHzUnlocked);
                // When unlocked, the enabled interrupt is the lock-OK one, and when locked the
                // unlocked one. The interrupt always watches for the next transition away from the
                // current state.
                m_VCXOLockStatus = false;
            }
            else
            {
                // Setup interrupt register for VCXO reference unlock
                iEnableMask |= (uint)GenovaFrequencyReference.InterruptEnums.VCXOLockedIntEnable;
                // Report Hardware Event
                m_StatusReporter.Set100MHzFreqRefLockStatus(FrequencyReferenceLockStatus.Ref100MHzLocked);
                m_VCXOLockStatus = true;
            }

            // RF is tested before PPS, so when both detect bits are set the RF reference wins and
            // the PPS interrupts are not armed. For example, a snapshot of 0x6 arms only the RF
            // no-longer-detected interrupt.
            if ((realtimeStatus & (uint)RealTimeStatus.RealTimeExtRFRefDetectedStatus) != 0)
            {
                // Setup interrupt register for external RF reference detected
                iEnableMask |= (uint)GenovaFrequencyReference.InterruptEnums.ExternalRFReferenceNoLongerDetectedIntEnable;
                // Report Hardware Event
                m_StatusReporter.SetFreqRefSource(FrequencyReferenceType.ExternalRF);
                CurrentReference = DetectedRefSource.ExternalRF;
            }
            else if ((realtimeStatus & (uint)RealTimeStatus.RealTimeExtPPSRefDetectedStatus) != 0)
            {
                // Setup interrupt register for external PPS reference validity
                // enable external PPS reference lost and timebase DAC updated
                iEnableMask |= (uint)GenovaFrequencyReference.InterruptEnums.ExternalPPSReferenceNoLongerDetectedIntEnable | (uint)GenovaFrequencyReference.InterruptEnums.InternalREFTimebaseDACUpdated;
                // Report Hardware Event
                m_StatusReporter.SetFreqRefSource(FrequencyReferenceType.ExternalPPS);
                // PPS also arms the timebase DAC-updated interrupt. HandleSRQ uses it to read back
                // the tune DAC while a PPS reference drives the timebase.
                this.CurrentReference = DetectedRefSource.ExternalPPS;
            }
            else
            {
                // the last possible case: Noe detected
                // Setup interrupt register for external reference validity
                // Enable RF and PPS reference detected
                iEnableMask |= (uint)GenovaFrequencyReference.InterruptEnums.ExternalRFReferenceDetectedIntEnable | (uint)GenovaFrequencyReference.InterruptEnums.ExternalPPSReferenceDetectedEnable;
                // Report Hardware Event
                m_StatusReporter.SetFreqRefSource(FrequencyReferenceType.UnknownType);
                // With neither reference present, both the RF and the PPS detected interrupts are
                // armed so that whichever appears first raises an SRQ.
                this.CurrentReference = DetectedRefSource.None;
            }

            //
            // Setup frequency reference translator
            //
            if ((realtimeStatus & (uint)RealTimeStatus.RealTimeExtRefFreqValidStatus) != 0)
            {
                // Setup for external reference frequency validity
                // Enable external reference frequency "matches" my expectation 
                iEnableMask |= (uint)GenovaFrequencyReference.InterruptEnums.ExternalFreqRefValidEnable;
                // Report Hardware Event
                m_StatusReporter.SetExtFreqRefValid(true);
                // The frequency-valid pair follows the same opposite-transition rule. Bit 0x100000
                // set arms the valid-enable interrupt, and clear arms the not-valid one.
                ExternalFrequencyValid = true;
            }
            else
            {
                iEnableMask |= (uint)GenovaFrequencyReference.InterruptEnums.ExternalFreqRefNotValidEnable;
                // Report Hardware Event
                m_StatusReporter.SetExtFreqRefValid(false);
                ExternalFrequencyValid = false;
            }

            //
            //Setup Bundry Conditions (2nd LO unlocked and reference unlocked)
            //

            if ((realtimeStatus & (uint)RealTimeStatus.RealTimeSecondLOUnlockStatus) != 0)
            {
                // Setup interrupt register for RF2 lock okay
                iEnableMask |= (uint)GenovaFrequencyReference.InterruptEnums.SecondLOLockOKIntEnable;
                // Report Hardware Event
                m_StatusReporter.Set4800MHzSecondLOLockStatus(FrequencyReferenceLockStatus.SecondLOUnlocked);
                // Example: a snapshot of 0x842 has bits 0x40 and 0x800 set. Both lock flags end
                // false and the RF reference is recorded. The combined report below is then
                // Unlocked.
                m_SecondLOLockStatus = false;
            }
            else
            {
                // Setup interrupt register for RF2 unlocked
                iEnableMask |= (uint)GenovaFrequencyReference.InterruptEnums.SecondLOUnlockedIntEnable;
                // Report Hardware Event
                m_StatusReporter.Set4800MHzSecondLOLockStatus(FrequencyReferenceLockStatus.SecondLOLocked);
                m_SecondLOLockStatus = true;
            }

            // Overall lock needs both the VCXO and the second LO. HandleSRQ repeats this same test
            // after every lock event.
            if (m_SecondLOLockStatus && m_VCXOLockStatus)
                m_StatusReporter.SetFreqRefLockStatus(FrequencyReferenceLockStatus.Locked);
            else
                m_StatusReporter.SetFreqRefLockStatus(FrequencyReferenceLockStatus.Unlocked);

            // Establish completed register
            InterruptEnableMask = iEnableMask;
        }

        /// <summary>
        /// Returns true if this class' I implementation supports hardware programmable
        /// assembly - JTAG capable is one requirement.
        /// Conditions requiring are asked - including if the JTAG is bound, the MB control
        /// and the firmware capabilities 
        /// </summary>
        /// <returns></returns>
        public override bool IsProgramable()
        {
            // The && chain short-circuits, so the port and version checks run only on a
            // JTAG-capable controller. A null m_BusCtrl gives false. Example: control code 8 is
            // below FirstProgramableVersion 9, so the result is false even with JTAG bound.
            Boolean isProgramable = false;

            if (m_BusCtrl != null)
            {
                isProgramable = m_BusCtrl.JTAGcapable() &&
                    this.RefJTAGioPort.Bound &&
                    (ProgramableControlCode >= (uint)ProgSupport.FirstProgramableVersion);
                // version 9 or later is programmable
            }
            return isProgramable;
        }

        /// <summary>
        /// Sends an XML file to hardware via a Programmable assembly & Boundary Scan, or to
        /// the MB controllers programmable assembly interface.
        /// </summary>
        /// <param name="srcFile"></param>
        public override void UpdateAssembly(string srcFile)
        {
            // Goes through the JTAG port only when IsProgramable passes. Otherwise the base class
            // handles the update.
            if (this.IsProgramable())
                m_BusCtrl.AssemblyUpdate(srcFile, this.RefJTAGioPort);
            else
                base.UpdateAssembly(srcFile);
        }
        #endregion

        #region Overridden protected methods

        protected override bool ExternalPulseValid
        {
            get
            {
                // Uses the PPS detected bit, 0x4, of the real-time latch's Value, not the SRQ
                // layout.
                if ((this.RealTimeStatusLatch.Value & (uint)RealTimeStatus.RealTimeExtPPSRefDetectedStatus) != 0)
                    return true;
                else
                    return false;
            }
        }

        protected override void WaitForInternal10MHzPower()
        {
            uint realtimeStatus = 0;

            // A short settle pause of 5.0/1000 in SystemTimer's units comes first, then a 0.5
            // deadline starts.
            SystemTimer.Tarry(5.0 / 1000);
            DelayTimer m_ext10MHzTimer = new DelayTimer();
            m_ext10MHzTimer.SetDelay(0.5);
            // Polls with no pause between reads until the no-signal bit clears or the deadline
            // passes. A timeout returns silently, so callers get no sign of whether the timebase
            // came up.
            do
            {
                this.RealTimeStatusLatch.Get(ref realtimeStatus);
            } while (((realtimeStatus & (uint)RealTimeStatus.RealTimeInternal10MHzNoSignalStatus) != 0) &&
                     (!m_ext10MHzTimer.DelayDone()));
        }

        protected override void WaitForVCXOUnlockStatus()
        {
            // Counts consecutive reads with the VCXO unlock bit clear. Any read with the bit set
            // resets the count to zero.
            int unlockCount = 0;
            DelayTimer m_VCXOTimer = new DelayTimer(2.0);
            while (true)
            {
                if ((this.RealTimeStatusLatch.Value & (uint)RealTimeStatus.RealTimeVCXOUnlockStatus) != 0)
                    unlockCount = 0;
                else
                    unlockCount++;
                bool timerFired = m_VCXOTimer.DelayDone();
                // Ends after 20 clear reads in a row, at least 20 pauses of 5.0/1000, about 0.1 in
                // timer units. It also ends when the 2.0 timer fires, and then it returns without
                // reporting which condition stopped it.
                if ((unlockCount == 20) || timerFired)
                    break;
                SystemTimer.Tarry(5.0 / 1000);
            }
        }

        protected override void HandleSRQ(uint SRQstatus)
        {
            // DISABLE the HADS interrupt?        
            SRQ_EnableLatch.Set(0);

            // Only bits kept by m_SRQnMask are considered. The else-if chain below services a
            // single group per call, in priority order: reference detection, lock, frequency
            // validity, then DAC update. Other pending groups are left for later requests.
            SRQstatus &= m_SRQnMask;
            // Check New Reference & Work on Getting the Reference Lock
            if ((SRQstatus & StatusBits.ExtRefDetection) != 0)
            {
                // Not-detected is tested before detected, and RF before PPS. With 0x6 set, for
                // example, the RF-lost path runs and the detected bit is ignored.
                if ((SRQstatus & StatusBits.ExtRFRefNotDetected) != 0)
                {
                    // Each handler follows three steps. It drops the pair's enable bits, writes
                    // both bits of the pair to InterruptClear, then re-enables the opposite
                    // transition. Here the RF loss re-arms RF and PPS detection, so either
                    // reference can take over.
                    InterruptEnableMask = InterruptEnableMask & DisableInterruptEnums.ClearExtRFDetectedInterrupt;
                    // Clear the external reference detection interrupts
                    InterruptClear = (uint)GenovaFrequencyReference.InterruptEnums.ExternalRFReferenceDetectedIntEnable |
                        (uint)GenovaFrequencyReference.InterruptEnums.ExternalRFReferenceNoLongerDetectedIntEnable;
                    InterruptEnableMask = InterruptEnableMask |
                        (uint)GenovaFrequencyReference.InterruptEnums.ExternalRFReferenceDetectedIntEnable |
                        (uint)GenovaFrequencyReference.InterruptEnums.ExternalPPSReferenceDetectedEnable;
                    // Report Hardware Event
                    m_StatusReporter.SetFreqRefSource(FrequencyReferenceType.UnknownType);
                    CurrentReference = DetectedRefSource.None;
                }
                else if ((SRQstatus & StatusBits.ExtRFRefDetected) != 0)
                {
                    // RF found: arms RF loss and keeps PPS detection armed, and records ExternalRF
                    // as the current source.
                    InterruptEnableMask = InterruptEnableMask & DisableInterruptEnums.ClearExtRFDetectedInterrupt;
                    // Clear the external reference detection interrupts
                    InterruptClear = (uint)GenovaFrequencyReference.InterruptEnums.ExternalRFReferenceDetectedIntEnable |
                        (uint)GenovaFrequencyReference.InterruptEnums.ExternalRFReferenceNoLongerDetectedIntEnable;
                    InterruptEnableMask = InterruptEnableMask |
                        (uint)GenovaFrequencyReference.InterruptEnums.ExternalRFReferenceNoLongerDetectedIntEnable |
                        (uint)GenovaFrequencyReference.InterruptEnums.ExternalPPSReferenceDetectedEnable;
                    // Report Hardware Event
                    m_StatusReporter.SetFreqRefSource(FrequencyReferenceType.ExternalRF);
                    CurrentReference = DetectedRefSource.ExternalRF;
                }
                // Deal with PPS reference path
                else if ((SRQstatus & StatusBits.ExtPPSRefNotDetected) != 0)
                {
                    // PPS lost: re-arms both detect interrupts and masks off the top bit,
                    // 0x7FFFFFFF. That disables the DAC-updated interrupt that the PPS-detected
                    // path arms.
                    InterruptEnableMask = InterruptEnableMask & DisableInterruptEnums.ClearExtPPSDetectedInterrupt;
                    // Clear the external PPS reference detection interrupts
                    InterruptClear = (uint)GenovaFrequencyReference.InterruptEnums.ExternalPPSReferenceNoLongerDetectedIntEnable |
                        (uint)GenovaFrequencyReference.InterruptEnums.ExternalPPSReferenceDetectedEnable;
                    InterruptEnableMask = (InterruptEnableMask |
                        (uint)GenovaFrequencyReference.InterruptEnums.ExternalPPSReferenceDetectedEnable |
                        (uint)GenovaFrequencyReference.InterruptEnums.ExternalRFReferenceDetectedIntEnable) &
                        0x7FFFFFFF;
                    // Report Hardware Event
                    m_StatusReporter.SetFreqRefSource(FrequencyReferenceType.UnknownType);
                    // PulseRefLost runs after the source is recorded as None.
                    CurrentReference = DetectedRefSource.None;
                    // also complete the Ref Reset Process for the PPS since its internaltimebase is lost
                    PulseRefLost();
                }
                else if ((SRQstatus & StatusBits.ExtPPSRefDetected) != 0)
                {
                    // Clear the external PPS reference detection interrupts
                    InterruptEnableMask = InterruptEnableMask & DisableInterruptEnums.ClearExtPPSDetectedInterrupt;
                    // PPS found: arms PPS loss, RF detection and the timebase DAC-updated
                    // interrupt. The state machine then gets m_PulseRefRequested.
                    InterruptClear = (uint)GenovaFrequencyReference.InterruptEnums.ExternalPPSReferenceNoLongerDetectedIntEnable |
                        (uint)GenovaFrequencyReference.InterruptEnums.ExternalPPSReferenceDetectedEnable;
                    InterruptEnableMask = InterruptEnableMask |
                    (uint)GenovaFrequencyReference.InterruptEnums.ExternalPPSReferenceNoLongerDetectedIntEnable |
                    (uint)GenovaFrequencyReference.InterruptEnums.ExternalRFReferenceDetectedIntEnable |
                    (uint)GenovaFrequencyReference.InterruptEnums.InternalREFTimebaseDACUpdated;
                    // Report Hardware Event
                    m_StatusReporter.SetFreqRefSource(FrequencyReferenceType.ExternalPPS);
                    CurrentReference = DetectedRefSource.ExternalPPS;
                    SetPulseRefStateMachine(this.m_PulseRefRequested);
                }

            }

            // Check Lock Status, including the 2nd LO
            else if ((SRQstatus & StatusBits.LockStatus) != 0)
            {
                // VCXO events are tested before second-LO events. If both groups have bits set,
                // only the VCXO pair is serviced this call.
                if ((SRQstatus & StatusBits.VCXOUnlocked) != 0)
                {
                    InterruptEnableMask = InterruptEnableMask & DisableInterruptEnums.ClearVCXOInterrupt;
                    // Clear the VCXO lock interrupts
                    InterruptClear = (uint)GenovaFrequencyReference.InterruptEnums.VCXOLockOKIntEnable | (uint)GenovaFrequencyReference.InterruptEnums.VCXOLockedIntEnable;
                    // After an unlock only the lock-OK interrupt stays armed, so the next VCXO SRQ
                    // comes when lock returns.
                    InterruptEnableMask = InterruptEnableMask | (uint)GenovaFrequencyReference.InterruptEnums.VCXOLockOKIntEnable;
                    // Report Hardware Event
                    m_StatusReporter.Set100MHzFreqRefLockStatus(FrequencyReferenceLockStatus.Ref100MHzUnlocked);
                    m_VCXOLockStatus = false;
                }
                else if ((SRQstatus & StatusBits.VCXOLocked) != 0)
                {
                    InterruptEnableMask = InterruptEnableMask & DisableInterruptEnums.ClearVCXOInterrupt;
                    // Clear the VCXO lock interrupts
                    InterruptClear = (uint)GenovaFrequencyReference.InterruptEnums.VCXOLockOKIntEnable | (uint)GenovaFrequencyReference.InterruptEnums.VCXOLockedIntEnable;
                    InterruptEnableMask = InterruptEnableMask | (uint)GenovaFrequencyReference.InterruptEnums.VCXOLockedIntEnable;
                    // Report Hardware Event
                    m_StatusReporter.Set100MHzFreqRefLockStatus(FrequencyReferenceLockStatus.Ref100MHzLocked);
                    m_VCXOLockStatus = true;
                }
                else if ((SRQstatus & StatusBits.SecondLOUnlocked) != 0)
                {
                    InterruptEnableMask = InterruptEnableMask & DisableInterruptEnums.ClearSecondLOInterrupt;
                    // Clear the SecondLO lock interrupts
                    InterruptClear = (uint)GenovaFrequencyReference.InterruptEnums.SecondLOLockOKIntEnable | (uint)GenovaFrequencyReference.InterruptEnums.SecondLOUnlockedIntEnable;
                    // Second-LO unlock: re-arms the lock-OK interrupt and clears the second-LO
                    // lock flag before the combined report below.
                    InterruptEnableMask = InterruptEnableMask | (uint)GenovaFrequencyReference.InterruptEnums.SecondLOLockOKIntEnable;
                    // Report Hardware Event
                    m_StatusReporter.Set4800MHzSecondLOLockStatus(FrequencyReferenceLockStatus.SecondLOUnlocked);
                    m_SecondLOLockStatus = false;
                }
                else if ((SRQstatus & StatusBits.SecondLOLocked) != 0)
                {
                    InterruptEnableMask = InterruptEnableMask & DisableInterruptEnums.ClearSecondLOInterrupt;
                    // Clear the SecondLO lock interrupts
                    InterruptClear = (uint)GenovaFrequencyReference.InterruptEnums.SecondLOLockOKIntEnable | (uint)GenovaFrequencyReference.InterruptEnums.SecondLOUnlockedIntEnable;
                    InterruptEnableMask = InterruptEnableMask | (uint)GenovaFrequencyReference.InterruptEnums.SecondLOUnlockedIntEnable;
                    // Report Hardware Event
                    m_StatusReporter.Set4800MHzSecondLOLockStatus(FrequencyReferenceLockStatus.SecondLOLocked);
                    m_SecondLOLockStatus = true;
                }

                // The combined report is recomputed even when no branch above matched, for example
                // a lock bit outside the four tested.
                if (m_SecondLOLockStatus && m_VCXOLockStatus)
                    m_StatusReporter.SetFreqRefLockStatus(FrequencyReferenceLockStatus.Locked);
                else
                    m_StatusReporter.SetFreqRefLockStatus(FrequencyReferenceLockStatus.Unlocked);
            }

            //
            // Update frequency match status
            //
            else if ((SRQstatus & StatusBits.ExtFreqRefValidStatus) != 0)
            {
                // Not-valid is tested before valid, so if both bits are set the reference is
                // reported as not valid.
                if ((SRQstatus & StatusBits.ExtFreqRefNotValid) != 0)
                {
                    InterruptEnableMask = InterruptEnableMask & DisableInterruptEnums.ClearExtFreqRefValidStatus;						// Clear the external reference valid interrupt
                    InterruptClear = (uint)GenovaFrequencyReference.InterruptEnums.ExternalFreqRefValidEnable | (uint)GenovaFrequencyReference.InterruptEnums.ExternalFreqRefNotValidEnable;
                    InterruptEnableMask = InterruptEnableMask | (uint)GenovaFrequencyReference.InterruptEnums.ExternalFreqRefNotValidEnable;
                    // Report Hardware Event
                    m_StatusReporter.SetExtFreqRefValid(false);
                    ExternalFrequencyValid = false;
                }
                else if ((SRQstatus & StatusBits.ExtFreqRefValid) != 0)
                {
                    InterruptEnableMask = InterruptEnableMask & DisableInterruptEnums.ClearExtFreqRefValidStatus;						// Clear the external reference valid interrupt
                    InterruptClear = (uint)GenovaFrequencyReference.InterruptEnums.ExternalFreqRefValidEnable | (uint)GenovaFrequencyReference.InterruptEnums.ExternalFreqRefNotValidEnable;
                    InterruptEnableMask = InterruptEnableMask | (uint)GenovaFrequencyReference.InterruptEnums.ExternalFreqRefValidEnable;
                    // Report Hardware Event
                    m_StatusReporter.SetExtFreqRefValid(true);
                    this.ExternalFrequencyValid = true;
                }
            }

            //
            // Update the internal timebase Dac if necessary
            //
            else if ((SRQstatus & StatusBits.TimebaseDACUpdatedInterrupt) != 0)
            {
                // Second part of clearing the interrupt (not the event)
                InterruptEnableMask = InterruptEnableMask & 0x7FFFFFFF;

                // Updating the Timebase Dac State Machine... is it Finished
                // get access to what made it change
                // not generally clear what is happening with the several 'ram' shadow
                // latches.... potential that they need to be primed??..read twice ??
                uint vCPLLdacValue = 0;
                // Reads the shadow latch, then the update-status latch. A nonzero status triggers
                // a second read of the shadow, and that later value is the one kept.
                Ref10MHZTuneDacShadowLatch.Get(ref vCPLLdacValue);

                int tempValue = 0;
                TimebaseDACUpdateStatusLatch.Get(ref tempValue);
                if (tempValue != 0)
                    Ref10MHZTuneDacShadowLatch.Get(ref vCPLLdacValue);
                InterruptClear = (uint)InterruptEnums.InternalREFTimebaseDACUpdated;
                InterruptEnableMask = InterruptEnableMask | (uint)InterruptEnums.InternalREFTimebaseDACUpdated;

                // Stores the DAC value in m_InternalTimebaseDacValue and passes the same value to
                // the status reporter.
                m_InternalTimebaseDacValue = vCPLLdacValue;
                m_StatusReporter.SetTimebaseDacValue(vCPLLdacValue);
            }

            else
            {
                // When no known group matched, every currently enabled interrupt is cleared and
                // the same enable mask is written back unchanged.
                InterruptClear = InterruptEnableMask;
                InterruptEnableMask = InterruptEnableMask;
            }
        }

        #region Methods for Cal File Listener Functionality

        protected void VCXOTuningCurveRowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
        {
            int? index = e.Index;
            double? value = e.Value;
            // A null index compares false, so the row is skipped. Rows 1 to 8 fill slots 0 to 7,
            // so row 3 lands in m_TuningCurveCoefficients[2]. Every accepted row sets
            // m_NeedPllGainCalc. A null value with a positive index throws at the cast.
            if (index > 0) // Row 0 type is defined by reader and cannot change
            {
                m_NeedPllGainCalc = true;
                m_TuningCurveCoefficients[(int)index - 1] = (double)value;
            }
        }

        protected void VCXOLoopBandwidthRowChanged(object sender, Agilent.SAPhysics.AlignData.CalFiles.CalFileChangedEventArgs e)
        {
            int? index = e.Index;
            double? value = e.Value;
            if (index > 0) // Row 0 type is defined by reader and cannot change
            {
                // Only a move of 0.1 or more sets m_NeedPllGainCalc. From 2.50 to 2.55 the
                // difference is 0.05, so the flag stays as it was, but the tune voltage below is
                // still updated to 2.55.
                if (Math.Abs((double)value - RefVCXOTuneVoltage) >= 0.1) // update for changes greater than this tolerance
                    m_NeedPllGainCalc = true;
                this.RefVCXOTuneVoltage = (double)value;
            }
        }
        #endregion

        #endregion
    }

}
