/*
 * Tracks which external reference is present and whether the 100 MHz VCXO and second LO loops are
 * locked, and reports each state to m_StatusReporter. Init calls SetupInterruptRegister, which
 * samples the present state once and enables, for each signal, only the interrupt for the opposite
 * transition. HandleSRQ then handles each service request by reporting the new state and swapping
 * the enabled interrupt of each affected pair, so that a handled pair waits for its next change.
 * The counter clock and gate settings are translated between the public enums and the raw latch
 * codes held in the private enums.
 */
using System;
using Agilent.Physics;
using Agilent.SAPhysics;
using System.Threading;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.Physics.RFModel;
using Agilent.Physics.Logging;

namespace HADS
{
    public class GenovaFrequencyReferenceP1 : GenovaFrequencyReference
    {

        #region enums
        /// <summary>
        /// Bit masks for the interrupt register, the real-time status latch and the SRQ status.
        /// Each signal has a bit for one state and a bit for the opposite state, and the composites
        /// OR these together so a whole group can be tested at once.
        /// </summary>
        private enum StatusBits : int
        {
            ExtRFRefDetected = 0x00000002,
            ExtRFRefNotDetected = 0x00000004,
            ExtPPSRefDetected = 0x00000008,
            ExtPPSRefNotDetected = 0x00000010,
            ExtRefNotDetected = (ExtRFRefNotDetected + ExtPPSRefNotDetected),
            /// <summary>
            /// ExtRefNotDetected is 0x14. ExtRefDetection covers all four detection bits (0x1E).
            /// </summary>
            ExtRefDetection = (ExtRFRefDetected + ExtRFRefNotDetected + ExtPPSRefDetected + ExtPPSRefNotDetected),
            DROFrequencyHigh = 0x00004000,
            DROFrequencyLow = 0x00002000,
            InternalTimebaseUnlocked = 0x00000100,
            InternalTimebaseLocked = 0x00000080,
            VCXOUnlocked = 0x00001000,
            VCXOLocked = 0x00000800,
            SecondLOUnlocked = 0x00040000,
            SecondLOLocked = 0x00020000,
            /// <summary>
            /// LockStatus covers all four lock bits: 0x1800 | 0x60000 = 0x61800.
            /// </summary>
            RefUnlockedStatus = (VCXOUnlocked | SecondLOUnlocked),
            RefLockedStatus = (VCXOLocked | SecondLOLocked),
            LockStatus = (RefUnlockedStatus | RefLockedStatus)
        };

        /// <summary>
        /// AND masks that clear both enable bits of one pair, together with everything above bit
        /// 23. For example, ClearVCXOInterrupt is 0x00FFFFFF &amp; ~0x1800 = 0x00FFE7FF, so bits 11
        /// and 12 go low and the rest of the lower 24 bits are kept.
        /// </summary>
        private enum DisableInterruptEnums : int
        {
            ClearVCXOInterrupt = 0x00FFFFFF & ~(int)(StatusBits.VCXOLocked | StatusBits.VCXOUnlocked),						
            ClearSecondLOInterrupt = 0x00FFFFFF & ~(int)(StatusBits.SecondLOLocked | StatusBits.SecondLOUnlocked),			
            ClearExtRFDetectedInterrupt = 0x00FFFFFF & ~(int)(StatusBits.ExtRFRefDetected | StatusBits.ExtRFRefNotDetected)	
        };

        /// <summary>
        /// Raw codes for RefGeneralCounterClockSource; the property below maps them one to one onto
        /// CounterClockSource.
        /// </summary>
        private enum CounterClockSourceControl : int
        {
            Default = 0x00000000,
            System100MHzReferenceClock = 0x00000001,
            Internal10MHzTimebase = 0x00000010,
            ExternalReference = 0x00000011,
            PhaseDet4800MHzOutput = 0x00000100
        };

        /// <summary>
        /// Raw codes for RefGeneralCounterGateClockSource. Unlike the counter clock codes, these
        /// include a PPS reference code.
        /// </summary>
        private enum GateClockSourceControl : int
        {
            Default = 0x00000000,
            System100MHzRefClock = 0x00000001,
            Internal10MHzTimebase = 0x00000010,
            ExternalRFReference = 0x00000011,
            PhaseDet4800MHzOutput = 0x00000100,
            ExternalPPSReference = 0x00000101
        }
        #endregion  //enums
        
        #region constants
        /// <summary>
        /// One scaling factor that all three detector test points pass to ReadDiagADC. The mux
        /// values are the selections written before each reading.
        /// </summary>
        public const double TimebaseDetectorVoltageScaling = 0.3175;
        public const int DiagMux100MHZVoltageLatchValue = 4;
        public const int DiagMuxInternalTimebaseVoltageLatchValue = 1;
        public const int DiagMuxExternalTimebaseVoltageLatchValue = 0;
        #endregion        //constants

        #region constructors
        /// <summary>
        /// Allocates eight tuning-curve coefficients, all starting at zero.
        /// </summary>
        public GenovaFrequencyReferenceP1()
        {
            /**************************************************************************
             * Initialization of class members
             **************************************************************************/
            m_TuningCurveCoefficients= new double[8];
        }

        #endregion
        #region Test Point Methods

        /// <summary>
        /// TB detector voltage [V].
        /// </summary>
        [AnalogDebugTestpoint("RefInternalTimebaseDetVolts")]
        public virtual double InternalTimebaseDetVoltage
        {
            // Each get performs a fresh mux switch and ADC read through ReadDiagADC; nothing is
            // cached.
            get
            {
                return ReadDiagADC(DiagMuxInternalTimebaseVoltageLatchValue, TimebaseDetectorVoltageScaling);
            }
        }

        /// <summary>
        /// External TB detector voltage[V].
        /// </summary>
        [AnalogDebugTestpoint("RefExternalTimebaseDetVolts")]
        public virtual double ExternalTimebaseDetVoltage
        {
            // Uses the same scaling as the internal detector and differs only in the mux
            // selection.
            get
            {
                return ReadDiagADC(DiagMuxExternalTimebaseVoltageLatchValue, TimebaseDetectorVoltageScaling);
            }
        }

        /// <summary>
        /// 100MHZ detector voltage [V].
        /// </summary>
        [AnalogDebugTestpoint("Ref100MHZDetVolts")]
        public virtual double Ref100MHZDetVoltage
        {
            get
            {
                return ReadDiagADC(DiagMux100MHZVoltageLatchValue, TimebaseDetectorVoltageScaling);
            }
        }

        #endregion

        #region HardwareDevice Members
        #endregion

        #region FrequencyReference Members
        public override CounterGateLength RefGeneralPurposeCounterGateLength
        {
            get
            {
                // The latch value is cast directly to the enum, so a raw value with no name still
                // comes back as an unnamed enum value.
                return (CounterGateLength)RefGeneralCounterGateLength.Value;
            }
            set
            {
                // The setter narrows the enum to a byte before writing the latch.
                RefGeneralCounterGateLength.Set((Byte)value);
            }
        }

        public override CounterClockSource RefGeneralPurposeCounterClockSource
        {
            get
            {
                CounterClockSource ccs = CounterClockSource.Default;

                // A raw value that matches no case leaves ccs at Default, so unknown hardware
                // codes read back as Default.
                switch (((CounterClockSourceControl)RefGeneralCounterClockSource.Value))
                {
                    case CounterClockSourceControl.Default:                 ccs = CounterClockSource.Default;                   break;
                    case CounterClockSourceControl.ExternalReference:       ccs = CounterClockSource.ExternalReference;         break;
                    case CounterClockSourceControl.Internal10MHzTimebase:   ccs = CounterClockSource.Internal10MHzTimebase;     break;
                    case CounterClockSourceControl.PhaseDet4800MHzOutput:   ccs = CounterClockSource.PhaseDet4800MHzOutput;     break;
                    case CounterClockSourceControl.System100MHzReferenceClock: ccs = CounterClockSource.System100MHzRefClock;  break;
                   
                }

                return ccs;
            }
            set
            {
                switch (value)
                {
                    case CounterClockSource.Default:                 RefGeneralCounterClockSource.Set((int)CounterClockSourceControl.Default);                  break;
                    case CounterClockSource.ExternalReference:       RefGeneralCounterClockSource.Set((int)CounterClockSourceControl.ExternalReference);        break;
                    case CounterClockSource.Internal10MHzTimebase:   RefGeneralCounterClockSource.Set((int)CounterClockSourceControl.Internal10MHzTimebase);    break;
                    case CounterClockSource.PhaseDet4800MHzOutput:   RefGeneralCounterClockSource.Set((int)CounterClockSourceControl.PhaseDet4800MHzOutput);    break;
                    case CounterClockSource.System100MHzRefClock:    RefGeneralCounterClockSource.Set((int)CounterClockSourceControl.System100MHzReferenceClock); break;
                    // An enum value with no matching case leaves the latch unchanged.
                    default:
                        break;

                }
            }
        }

        public override CounterGateClockSource RefGeneralPurposeCounterGateClockSource
        {
            get
            {
                CounterGateClockSource cgcs = CounterGateClockSource.Default;

                // As with the clock source, unmatched raw codes read back as Default.
                switch (((GateClockSourceControl)RefGeneralCounterGateClockSource.Value))
                {
                    case GateClockSourceControl.Default:                cgcs = CounterGateClockSource.Default;                  break;
                    case GateClockSourceControl.ExternalPPSReference:   cgcs = CounterGateClockSource.ExternalPPSReference;    break;
                    case GateClockSourceControl.ExternalRFReference:    cgcs = CounterGateClockSource.ExternalRFReference;     break;
                    case GateClockSourceControl.Internal10MHzTimebase:  cgcs = CounterGateClockSource.Internal10MHzTimebase;   break;
                    case GateClockSourceControl.PhaseDet4800MHzOutput:  cgcs = CounterGateClockSource.PhaseDet4800MHzOutput;   break;
                    case GateClockSourceControl.System100MHzRefClock:   cgcs = CounterGateClockSource.System100MHzRefClock;    break;
                }
                return cgcs;
            }
            set
            {
                switch (value)
                {
                    case CounterGateClockSource.Default:                RefGeneralCounterGateClockSource.Set((int)GateClockSourceControl.Default);                  break;
                    case CounterGateClockSource.ExternalPPSReference:   RefGeneralCounterGateClockSource.Set((int)GateClockSourceControl.ExternalPPSReference);    break;
                    case CounterGateClockSource.ExternalRFReference:    RefGeneralCounterGateClockSource.Set((int)GateClockSourceControl.ExternalRFReference);     break;
                    case CounterGateClockSource.Internal10MHzTimebase:  RefGeneralCounterGateClockSource.Set((int)GateClockSourceControl.Internal10MHzTimebase);   break;
                    case CounterGateClockSource.PhaseDet4800MHzOutput:  RefGeneralCounterGateClockSource.Set((int)GateClockSourceControl.PhaseDet4800MHzOutput);   break;
                    case CounterGateClockSource.System100MHzRefClock:   RefGeneralCounterGateClockSource.Set((int)GateClockSourceControl.System100MHzRefClock);    break;
                    // An unmatched enum value writes nothing.
                    default:
                        break;
                }
            }
        }

        public override int RefTimebaseDACBitness
        {
            get
            {
                // Fixed at 14 bits. The field is overwritten on every get, so any value stored in
                // it elsewhere does not survive a read.
                m_RefTimebaseDACBitness = 14;
                return m_RefTimebaseDACBitness;
            }
        }

        public override bool IsExtRefLockBWPathWideAvailable
        {
            get
            {
                // Always false here, and the field is reset on each get.
                m_IsExtRefLockBWPathWideAvailable = false;
                return m_IsExtRefLockBWPathWideAvailable;
            }
        }

        public override Vcxo100MHzPLLMode Ref100MHZPLLAmpMode
        {
            get
            {
                // Only stored in the field; neither accessor touches a latch.
                return m_Ref100MHZPLLAmpMode;
            }
            set
            {
                m_Ref100MHZPLLAmpMode = value;
            }
        }
        #endregion


        #region HW control

        #region Initialization

        /// <summary>
        //  Initialize the device driver
        /// </summary>
        public override void Init()
        {
            base.Init();

            // Both external count limits are zeroed before the interrupt setup.
            ExtCountLowLimit = 0;
            ExtCountHighLimit = 0;

            // SetupInterruptRegister only ORs bits into InterruptEnableMask, so enables already
            // set before this call stay set.
            SetupInterruptRegister();


            m_sync = false;  // Synchronization control
        }

        #endregion

        /// <summary>
        /// Setup the interrupt enable register-1
        /// </summary>
        public override void SetupInterruptRegister()
        {

            uint status = 0;
            uint maskdata = 0;

            // CurrentReference is seeded here so that HandleSRQ can later tell whether the
            // detected source has changed.
            CurrentReference = DetectedReference;

            InterruptClear = 0;


            // With no external reference, ExtRFRefDetected is enabled to catch one arriving; with
            // an RF reference, ExtRFRefNotDetected is enabled to catch its loss. A PPS-only
            // reference matches neither branch, so no source is reported and no detection enable
            // is added.
            if ((CurrentReference == DetectedRefSource.None)) //Extref not detected
            {
                m_StatusReporter.SetFreqRefSource(FrequencyReferenceType.Internal);
                maskdata |= (uint)(StatusBits.ExtRFRefDetected);

            }
            else if (CurrentReference == DetectedRefSource.ExternalRF)
            {
                m_StatusReporter.SetFreqRefSource(FrequencyReferenceType.ExternalRF);
                maskdata |= (uint)(StatusBits.ExtRFRefNotDetected);
            }

            InterruptClear = 0;



            // A single snapshot of the interrupt register drives every lock decision below.
            status = InterruptRegister;

            // The overall state is Unlocked if either unlocked bit is set. Otherwise it is
            // reported Locked, even when neither locked bit is set.
            if ((status & (uint)StatusBits.RefUnlockedStatus) != 0)
            {
                m_StatusReporter.SetFreqRefLockStatus(FrequencyReferenceLockStatus.Unlocked);
            }
            else
            {
                m_StatusReporter.SetFreqRefLockStatus(FrequencyReferenceLockStatus.Locked);
            }


            // For each loop, the interrupt for the opposite state is enabled. Example: status
            // 0x00021000 (VCXO unlocked, second LO locked) reports overall Unlocked and adds 0x800
            // and 0x40000; with no external reference 0x2 is added too, giving 0x40802. A loop
            // with neither bit set gets no report and no enable.
            if ((status & (uint)StatusBits.VCXOUnlocked) != 0)
            {
                m_StatusReporter.Set100MHzFreqRefLockStatus(FrequencyReferenceLockStatus.Vcxo100MHzUnlocked);
                maskdata |= (uint)StatusBits.VCXOLocked;
            }
            else if ((status & (uint)StatusBits.VCXOLocked) != 0)
            {
                m_StatusReporter.Set100MHzFreqRefLockStatus(FrequencyReferenceLockStatus.Vcxo100MHzLocked);
                maskdata |= (uint)StatusBits.VCXOUnlocked;
            }

            if ((status & (uint)StatusBits.SecondLOUnlocked) != 0)
            {
                m_StatusReporter.Set4800MHzSecondLOLockStatus(FrequencyReferenceLockStatus.SecondLOUnlocked);
                maskdata |= (uint)StatusBits.SecondLOLocked;
            }
            else if ((status & (uint)StatusBits.SecondLOLocked) != 0)
            {
                m_StatusReporter.Set4800MHzSecondLOLockStatus(FrequencyReferenceLockStatus.SecondLOLocked);
                maskdata |= (uint)StatusBits.SecondLOUnlocked;
            }


            // Bits are only added here; enables already set are kept.
            InterruptEnableMask = InterruptEnableMask | maskdata;//Change the Interrupt En Register

        }



        protected override void HandleSRQ(uint SRQstatus)
        {

            // Handling happens only when bit 0 is set. A request with bit 0 clear is ignored
            // entirely, whatever its other bits are.
            if ((SRQstatus & 0x00000001) != 0) //100MHzNotLocalOscillatorSRQ
            {

                SRQ_EnableLatch.Set(0); //Shut down SRQ till we handle the stuff.

                SRQstatus &= m_SRQnMask; //Mask the SRQ register to remove any interrupt bits Not to be monitored.



                if ((SRQstatus & (uint)StatusBits.ExtRefDetection) != 0) // Ext Ref Detection changed
                {
                    // The source is re-read from the real-time status rather than inferred from
                    // the SRQ bits. Work is done only when it differs from CurrentReference.
                    DetectedRefSource detectedReference = DetectedReference;

                    if (detectedReference != CurrentReference)
                    {
                        switch (detectedReference)
                        {
                            case DetectedRefSource.None:
                                // Acts only if the SRQ also carries a not-detected bit (RF or
                                // PPS). Both RF detection enables are then cleared, Internal is
                                // reported, and an arrival interrupt is armed.
                                if ((SRQstatus & (uint)(StatusBits.ExtRefNotDetected)) != 0) //Ext Ref not detected
                                {
                                    //Change the Interrupt Enable Latch (1)
                                    InterruptEnableMask = InterruptEnableMask & (uint)DisableInterruptEnums.ClearExtRFDetectedInterrupt;

                                    m_StatusReporter.SetFreqRefSource(FrequencyReferenceType.Internal);

                                    // & binds tighter than |, so this ORs in 0x2 & 0x1E = 0x2,
                                    // which is the ExtRFRefDetected bit alone.
                                    InterruptEnableMask = InterruptEnableMask | (uint)StatusBits.ExtRFRefDetected & (uint)StatusBits.ExtRefDetection;     //Change the Interrupt En Register

                                }

                                break;

                            case DetectedRefSource.ExternalRF:
                                if ((SRQstatus & (uint)(StatusBits.ExtRFRefDetected)) != 0) //Ext Ref Detected
                                {
                                    //Change the Interrupt Enable Latch (1)
                                    InterruptEnableMask = InterruptEnableMask & (uint)DisableInterruptEnums.ClearExtRFDetectedInterrupt;   

                                    m_StatusReporter.SetFreqRefSource(FrequencyReferenceType.ExternalRF);

                                    // By the same precedence, this ORs in only 0x4
                                    // (ExtRFRefNotDetected) to watch for the reference going away.
                                    InterruptEnableMask = InterruptEnableMask | (uint)StatusBits.ExtRFRefNotDetected & (uint)StatusBits.ExtRefDetection;     //Change the Interrupt En Register
                                }

                                break;
                        }

                        // CurrentReference moves to the new source even when the inner SRQ check
                        // failed. It also moves for ExternalPPS, which has no case and so changes
                        // neither the enables nor the reported source.
                        CurrentReference = detectedReference;
                    } // end ExtRef changed
                }



                // Covers any of the four lock bits. If any unlocked bit is present, the request is
                // handled as an unlock, and locked bits in the same request are not processed.
                if ((SRQstatus & (uint)StatusBits.LockStatus) != 0) //Lock Status Changed
                {
                    if ((SRQstatus & (uint)StatusBits.RefUnlockedStatus) != 0) // Ref unlocked || locked
                    {

                        // The unlocked loop is reported, both of its enables are cleared by the
                        // AND mask, and the locked enable is set so that the next interrupt comes
                        // when it relocks. The & LockStatus leaves that single bit unchanged.
                        if ((SRQstatus & (uint)StatusBits.VCXOUnlocked) != 0) //vcxo unlocked
                        {
                            m_StatusReporter.Set100MHzFreqRefLockStatus(FrequencyReferenceLockStatus.Vcxo100MHzUnlocked);
                            InterruptEnableMask = InterruptEnableMask & (uint)DisableInterruptEnums.ClearVCXOInterrupt;
                            InterruptEnableMask = InterruptEnableMask | ((uint)StatusBits.VCXOLocked & (uint)StatusBits.LockStatus);     //Change the Interrupt En Register
                        }

                        // Same swap for the second LO; either loop, or both, can be handled in one
                        // request.
                        if ((SRQstatus & (uint)StatusBits.SecondLOUnlocked) != 0) //2.4/4.8 local osc unlocked
                        {
                            m_StatusReporter.Set4800MHzSecondLOLockStatus(FrequencyReferenceLockStatus.SecondLOUnlocked);
                            InterruptEnableMask = InterruptEnableMask & (uint)DisableInterruptEnums.ClearSecondLOInterrupt;
                            InterruptEnableMask = InterruptEnableMask | ((uint)StatusBits.SecondLOLocked & (uint)StatusBits.LockStatus);     //Change the Interrupt En Register
                        }

                        m_StatusReporter.SetFreqRefLockStatus(FrequencyReferenceLockStatus.Unlocked);

                    }
                    else
                    {
                        // Mirror of the unlock path: the unlocked enable is set so the loop is
                        // watched for losing lock again.
                        if ((SRQstatus & (uint)StatusBits.VCXOLocked) != 0) //vcxo locked
                        {
                            m_StatusReporter.Set100MHzFreqRefLockStatus(FrequencyReferenceLockStatus.Vcxo100MHzLocked);
                            InterruptEnableMask = InterruptEnableMask & (uint)DisableInterruptEnums.ClearVCXOInterrupt;
                            InterruptEnableMask = InterruptEnableMask | ((uint)StatusBits.VCXOUnlocked & (uint)StatusBits.LockStatus);     //Change the Interrupt En Register
                        }

                        if ((SRQstatus & (uint)StatusBits.SecondLOLocked) != 0) //2.4/4.8 local osc locked
                        {
                            m_StatusReporter.Set4800MHzSecondLOLockStatus(FrequencyReferenceLockStatus.SecondLOLocked);
                            InterruptEnableMask = InterruptEnableMask & (uint)DisableInterruptEnums.ClearSecondLOInterrupt;   //Change the Interrupt Enable Latch (1)
                            InterruptEnableMask = InterruptEnableMask | ((uint)StatusBits.SecondLOUnlocked & (uint)StatusBits.LockStatus);     //Change the Interrupt En Register
                        }

                        InterruptClear = 0;


                        // Overall Locked needs both locked bits in a fresh register read after the
                        // clear. For example, an SRQ carrying only VCXOLocked while the register
                        // lacks SecondLOLocked still reports Unlocked.
                        if (((InterruptRegister & (uint)StatusBits.SecondLOLocked) != 0) && ((InterruptRegister & (uint)StatusBits.VCXOLocked) != 0))
                        {
                            m_StatusReporter.SetFreqRefLockStatus(FrequencyReferenceLockStatus.Locked);
                        }
                        else
                        {
                            m_StatusReporter.SetFreqRefLockStatus(FrequencyReferenceLockStatus.Unlocked);
                        }

                    }


                } // end FrequencyReferenceLock status

            }//End if SRQ
        }		//End service SRQ

        #endregion

        /// <summary>
        /// Return the Detected Reference source.
        /// </summary>
        private DetectedRefSource DetectedReference
        {
            get
            {
                UInt32 regValue = 0;

                // RF detection takes priority: with both 0x2 and 0x8 set the result is ExternalRF.
                // PPS is returned only when the RF bit is clear, and None when neither bit is set.
                RealTimeStatusLatch.Get(ref regValue);

                if ((regValue & (uint)StatusBits.ExtRFRefDetected) != 0)
                {
                    return (GenovaFrequencyReference.DetectedRefSource.ExternalRF);
                }
                else if ((regValue & (uint)StatusBits.ExtPPSRefDetected) != 0)
                {
                    return (DetectedRefSource.ExternalPPS);
                }
                else
                {
                    return (DetectedRefSource.None);
                }

            }
        }
    }
}
