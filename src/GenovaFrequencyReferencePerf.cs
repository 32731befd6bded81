/*
 * Drives a frequency-reference board and the daughter board reached through the "SecondLO"
 * hardware entry. It turns property assignments into latch writes, chooses and switches the
 * timebase source, and tracks lock and reference-detection state from service-request interrupts.
 * Bind must run first: it binds the latches declared here, fetches the daughter board and attaches
 * the interrupt and calibration-file handlers. Init then programs default PLL settings, reads the
 * pot EEPROMs and arms both interrupt registers from their real-time status registers. Timebase
 * changes go through SetTimebaseState, which acquires the 100 MHz PLL in a wide loop, waits for
 * lock and restores the saved loop settings, with loop gain derived from the VCXO tuning-curve
 * polynomial. Calibration files move between EEPROM and cal files by file number, with the pot
 * settings packed in a checksummed PotsData block.
 */
using System;
using System.Text;
using Agilent.Physics;
using Agilent.Physics.Timing;
using Agilent.Physics.Logging;
using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using System.Diagnostics;

namespace HADS
{
  /// <summary>
  /// Specialises GenovaFrequencyReference for a board with a separate reference daughter board.
  /// Setters that test m_sync (held by the base) rewrite hardware even when the cached value is
  /// unchanged; Init clears m_sync at its end, so afterwards those setters write only on change.
  /// </summary>
  public class GenovaFrequencyReferencePerf : GenovaFrequencyReference 
  {
        #region Nested Classes

        /// <summary>
        /// Raw values of the general-purpose counter clock-source field. The public property
        /// translates between these and the base class's CounterClockSource, so raw values 1 to 3
        /// have no mapping and read back as Default.
        /// </summary>
        private enum CounterClockSourceControl
        {
          Default                       = 0,
          System100MHzReferenceClock    = 4,
          Internal10MHzTimebase         = 5,
          ExternalReference             = 6,
          PhaseDet4800MHzOutput         = 7
        }

        // Status Reporting bits:
        private enum StatusBits : uint
        {
          /// <summary>
          /// Bit 0 is the request-enable bit. Both mask setters strip it from the stored mask and
          /// OR it back in whenever they write a non-zero mask to the enable register.
          /// </summary>
          SRQEnable                 = 0x00000001,
          /// <summary>
          /// Each condition has one bit per edge (detected/not detected, locked/unlocked). The
          /// setup and handler methods enable only the edge opposite to the present state, so the
          /// next request signals a change.
          /// </summary>
          ExtRFRefDetected          = 0x00000002,  // ExtRF Valid
          ExtRFRefNotDetected       = 0x00000004,  // ExtRF Invalid
          ExtPPSRefDetected         = 0x00000008,  // ExtPPS Valid
          ExtPPSRefNotDetected      = 0x00000010, // ExtPPS Invalid - Use this bits for PPS detection After TimeBase Initialized
          ExtRefDetection           = ExtRFRefDetected + ExtRFRefNotDetected +
                                      ExtPPSRefDetected + ExtPPSRefNotDetected,
          Internal10MHzTimebaseAlive  = 0x00000020,
          Internal10MHzTimebaseDead   = 0x00000040,
          InternalTimebaseUnlocked  = 0x00000100,
          InternalTimebaseLocked    = 0x00000080,
          VCXOUnlocked              = 0x00001000,
          VCXOLocked                = 0x00000800,
          VCXO100MHzSignal          = 0x00000200,
          VCXO100MHzNoSignal        = 0x00000400,
          REF300MHzUnleveled        = 0x00002000,
          REF300MHzLeveled          = 0x00004000,
          REF50MHzCalLeveled        = 0x00080000,
          REF50MHzCalUnLeveled      = 0x00100000,
          REF4800MHzCalLeveled      = 0x00200000,
          REF4800MHzCalUnLeveled    = 0x00400000,
          TimebaseDACUpdatedStatus  = 0x00800000,  // this is a status bit, it is not an interrupt
          ExtFreqRefValid           = 0x08000000,
          ExtFreqRefNotValid        = 0x10000000,
          ExtFreqRefValidStatus     = ExtFreqRefValid + ExtFreqRefNotValid,
          RefUnlockedStatus         = VCXOUnlocked,
          RefLockedStatus           = VCXOLocked,
          /// <summary>
          /// Main-board lock pair plus the daughter board's lock pair: 0x1000 + 0x800 + 0x60000 =
          /// 0x61800. HandleSRQ tests this whole value to pick its lock branch.
          /// </summary>
          LockStatus                = RefUnlockedStatus + RefLockedStatus + (uint)StatusBits_DaughterBoard.LockStatus,
          /// <summary>
          /// Top bit of the register. It is armed on the PPS paths of SetupInterruptRegister and
          /// HandleSRQ, and rearmed by the DAC-update branch of HandleSRQ after each read.
          /// </summary>
          TimebaseDACUpdatedInterrupt = 0x80000000,
        }

        // Status Reporting bits:
        private enum StatusBits_DaughterBoard
        {
          /// <summary>
          /// Daughter-board status and enable bits. Only the SecondLO lock pair is armed and
          /// handled in this class, and LockStatus (0x20000 + 0x40000 = 0x60000) is the mask
          /// HandleDaughterBoardSRQ tests.
          /// </summary>
          RF300MHzMultiLeveled  = 0x00000800,
          RF300MHzMultiUnLeveled= 0x00001000,
          REF2400MHzLeveled     = 0x00002000,
          REF2400MHzUnLeveled   = 0x00004000,
          SecondLOLeveled       = 0x00008000,
          SecondLOUnLeveled     = 0x00010000,
          SecondLOUnlocked      = 0x00040000,
          SecondLOLocked        = 0x00020000,
          VCO2400MHzFrequencyHigh = 0x00200000,
          VCO2400MHzFrequencyLow  = 0x00100000,
          VCO2400MHzLeveled       = 0x20000000,
          VCO2400MHzUnLeveled     = 0x40000000,
          VCO2400MHzUseable     = 0x01000000,
          VCO2400MHzNotUseable  = 0x02000000,
          VCO2400MHzCountReady  = 0x10000000,
          RefUnlockedStatus     = SecondLOUnlocked,
          RefLockedStatus       = SecondLOLocked,
          LockStatus = RefLockedStatus + RefUnlockedStatus,
        }

        private enum RealTimeStatus
        {
          /// <summary>
          /// Bits of the real-time status register, which shows the present condition rather than a
          /// latched edge. Its layout differs from StatusBits except for the RF detection bit: PPS
          /// detection is 0x4 here but 0x8 in StatusBits. A set VCXO bit means the VCXO is
          /// currently unlocked.
          /// </summary>
          RealTimeExtRFRefDetectedStatus  = (int)StatusBits.ExtRFRefDetected,
          RealTimeExtPPSRefDetectedStatus = 0x00000004,
          RealTimeInternal10MHzNoSignalStatus   = 0x00000008,
          RealTimeVCXOUnlockStatus              = 0x00000040,
          RealTimeExtRefFreqValidStatus         = 0x00100000,
        }

        private enum RealTimeStatus_DaughterBoard
        {
          /// <summary>
          /// Set while the SecondLO is currently unlocked; SetupDaughterBoardInterruptRegister
          /// reads it to decide which lock edge to arm.
          /// </summary>
          RealTimeSecondLOUnlockStatus           = 0x00000800,
        }


        /// <summary>
        /// File numbers dispatched by ReadCalFile and WriteCalFile, mixed with row indices inside
        /// those files. Several indices share the value 1 because each belongs to a different file.
        /// </summary>
        private enum EepromCalDataEnum
        {
            TimebaseFreqFileNum          = 617,
            PotsAdjustFileNum            = 618,
            FaultDetectiveFileNum        = 610,
            Timebase10MHzFreqDACIndex    = 1,   // Trim Cap DAC for 10 MHz timebase
            RefLOCenteringPotIndex       = 1,   // To center the Ref LO
            LOMultALCLevelPotIndex       = 2,   // To setthe ALC level for second LO multipler,
            LoPhaseDetSenseIndex         = 1,   // Sense of the Ref LO Board phase detector
        } ;

        protected enum DaughterBoardStatusBitsEnable
        {
          /// <summary>
          /// Bit 0 of the daughter-board enable register, treated like StatusBits.SRQEnable on the
          /// main board: never stored in the mask and never cleared.
          /// </summary>
          REFDB_SRQEnable = 0x00000001
        }

        /// <summary>
        /// Masks that remove one status pair from an enable mask when ANDed with it. For example,
        /// ClearVCXOInterrupt is ~0x1800, that is 0xFFFFE7FF.
        /// </summary>
        private enum DisableInterruptEnums : uint
        {
            ClearVCXOInterrupt            = (uint)(~(StatusBits.VCXOLocked | StatusBits.VCXOUnlocked)),
            ClearSecondLOInterrupt        = (uint)(~((uint)StatusBits_DaughterBoard.SecondLOLocked | (uint)StatusBits_DaughterBoard.SecondLOUnlocked)),
            ClearExtRFDetectedInterrupt   = (uint)~(StatusBits.ExtRFRefDetected | StatusBits.ExtRFRefNotDetected),
            ClearExtPPSDetectedInterrupt  = (uint)~(StatusBits.ExtPPSRefDetected | StatusBits.ExtPPSRefNotDetected),
            ClearExtFreqRefValidStatus      = (uint)~(StatusBits.ExtFreqRefValid | StatusBits.ExtFreqRefNotValid),
            Clear10MHzInternalTimebase    = (uint)~(StatusBits.Internal10MHzTimebaseAlive | StatusBits.Internal10MHzTimebaseDead),
            Clear2400MHzVCOUsable         = (uint)~((uint)StatusBits_DaughterBoard.VCO2400MHzUseable | (uint)StatusBits_DaughterBoard.VCO2400MHzNotUseable),
        }

        /// <summary>
        /// Raw gate clock-source values. Unlike the counter clock source, value 1 selects the
        /// external PPS reference, and raw values 2 and 3 have no mapping.
        /// </summary>
        private enum GateClockSourceControl
        {
          Default                       = 0,
          ExternalPPSReference          = 1,
          System100MHzRefClock          = 4,
          Internal10MHzTimebase         = 5,
          ExternalRFReference           = 6,
          PhaseDet4800MHzOutput         = 7
        }

        /// <summary>
        /// EEPROM image of the pot settings. The base class transfers MAINPOTSEEPROMBYTELEN (10)
        /// bytes, while the buffer holds MAINPOTSDATABYTELEN (12). This puts the two pot bytes,
        /// which live in separate EEPROMs, at indices 10 and 11, after the 8-byte time value at
        /// offset 2.
        /// </summary>
        private class PotsData : EepromCalData
        {
            public ulong DateTime;
            public byte RefLoCenterPot;
            public byte LoMultAlcLevelPot;

            public PotsData(EepromLatch eepromLatch) :
                base(eepromLatch, MAINPOTSEEPROMBYTELEN)
            {
                // Replaces the buffer with one two bytes longer than the EEPROM region, so indices
                // 10 and 11 used by Synchronize are in range.
                m_EepromData = new byte[MAINPOTSDATABYTELEN];
            }

            public override void Synchronize(EepromCalDataSyncOptions direction)
            {
                if (direction == EepromCalDataSyncOptions.FromByteArrayToFields)
                {
                    // BitConverter reads the 8 bytes at offsets 2 to 9 in host byte order.
                    DateTime = BitConverter.ToUInt64(m_EepromData, 2);
                    RefLoCenterPot = m_EepromData[MAINVCXOTANK100MHZINDEX];
                    LoMultAlcLevelPot = m_EepromData[MAINALC300MHZINDEX];
                }
                else
                {
                    // Each pot byte is copied as the first byte of a two-byte short. On a
                    // little-endian host that first byte is the pot value itself.
                    Buffer.BlockCopy(BitConverter.GetBytes(DateTime), 0, m_EepromData, 2, 8);
                    Buffer.BlockCopy(BitConverter.GetBytes((short)RefLoCenterPot), 0, m_EepromData, MAINVCXOTANK100MHZINDEX, 1);
                    Buffer.BlockCopy(BitConverter.GetBytes((short)LoMultAlcLevelPot), 0, m_EepromData,
                        MAINALC300MHZINDEX, 1);
                }
            }

            /// <summary>
            /// Checksums all 12 buffer bytes by temporarily raising m_ByteCount. It then restores
            /// the count, so later Read and Write calls still cover only the 10 EEPROM bytes.
            /// </summary>
            public short ComputeFullChecksum()
            {
                int hold = m_ByteCount;
                m_ByteCount = MAINPOTSDATABYTELEN;
                short sum = ComputeCheckSum();
                m_ByteCount = hold;
                return sum;
            }
        }
        #endregion

        #region Public Fields
        public EepromLatch                  RefJTAGioPort;
        public Latch DisableExtRefPath;
        public Latch MaskUnlocks;
        public Latch                        Ref100MHZAAMPSWLatch;
        public Latch                        Ref100MHZBAMPSWLatch;
        public Latch                        Ref100MHZCAMPSWLatch;
        public Latch                        Ref100MHZPllMode0Latch;
        public Latch                        Ref100MHZPllMode1Latch;
        public Latch                        Ref100MHZPllMode2Latch;
        public Latch                        Ref100MHZPLLPoleLatch;
        public Latch                        RefVcxo100MHzPLLUnlockLatch;
        public Latch RefPLL100MHzSteeringDisableLatch;
        public Latch                     RefSyncPDInvertClkLatch;
        public Latch                     RefSyncMetaFFEnableLatch;
        public Latch                     RefSyncClkSelectLatch;
        public Latch RefVcxo100MHzPLLLoopGainAlignLatch;
        #endregion

        #region Protected Fields
        /// <summary>
        /// Daughter-board enable mask as last written, without bit 0. While it is zero,
        /// DaughterBoardStatusInterrupt ignores every request.
        /// </summary>
        protected UInt32 m_REFDB_SRQnMask;
        /// <summary>
        /// Last known lock states of the SecondLO and the 100 MHz VCXO. Both must be true for the
        /// combined status to be reported as Lock, so each handler that changes one of them
        /// re-reports the combination.
        /// </summary>
        protected bool m_SecondLOLockStatus;
        protected bool m_VCXOLockStatus;
        #endregion

        #region Private Fields
        /// <summary>
        /// Shadow of the loop-gain DAC; the setter writes the latch only when the new value differs
        /// from this.
        /// </summary>
        private int m_RefVcxo100MHzPLLLoopGainAlign;
        /// <summary>
        /// 15 Hz normally, 60 Hz when the PLL mode is WideLoopBW; set by
        /// Calculate100MHZPllGainSetting on each call.
        /// </summary>
        private double m_Target100MHzLoopBW;
        private bool m_ValidHardware;
        private bool m_ExtRefPathDisabled;
        /// <summary>
        /// Shadows of single-bit latches. Their setters compare against these to skip redundant
        /// writes; all start false.
        /// </summary>
        private bool m_Ref100MHZOutputA;
        private bool m_Ref100MHZOutputB;
        private bool m_Ref100MHZOutputC;
        private bool m_Ref100MHZOutput;
        private bool m_Ref100MHZPLLAmpMode0;
        private bool m_Ref100MHZPLLAmpMode1;
        private bool m_Ref100MHZPLLAmpMode2;
        private bool m_Ref100MHZPLLUnlockSrc;
        private bool m_RefPLL100MHzSteeringDisable;
        private bool m_Ref100MHZPLLPole;
        private bool m_RefSyncPDInvertClk;
        private bool m_RefSyncMetaFFEnable;
        private bool m_RefSyncClkSelect;
        /// <summary>
        /// Daughter board found in Bind. Every daughter-board register access dereferences it, so
        /// nothing touching interrupts may run before Bind completes.
        /// </summary>
        private SecondLOPerf m_SecondLOPerf;
        private GenovaFrequencyReference.Ref100MHZTuneSource m_Ref100MHZTuneSelect;
        /// <summary>
        /// Delegate attached to the bus controller's SRQn event in Bind; it routes requests to
        /// DaughterBoardStatusInterrupt.
        /// </summary>
        private System.EventHandler m_EventHandler;

        #region Constants
        /// <summary>
        /// Diagnostic mux selections passed to ReadDiagADC. All three detector readings use the
        /// same TimebaseDetectorVoltageScaling.
        /// </summary>
        private const int DiagMux100MHZVoltageLatchValue        = 4;
        private const int DiagMuxInternalTimebaseVoltageLatchValue  = 1;
        private const int DiagMuxExternalTimebaseVoltageLatchValue  = 0;
        private const double TimebaseDetectorVoltageScaling     = 0.163700;
        /// <summary>
        /// Pot data layout: 12 buffer bytes versus 10 EEPROM bytes, with the two pot values at
        /// indices 10 and 11.
        /// </summary>
        private const int MAINPOTSDATABYTELEN = 12;
        private const int MAINPOTSEEPROMBYTELEN = 10;
        private const int MAINVCXOTANK100MHZINDEX = 10;
        private const int MAINALC300MHZINDEX = 11;
        #endregion
        #endregion
        #region Constructors
        public GenovaFrequencyReferencePerf()
            : base()
        {
            // Eight coefficients give a tuning-curve polynomial up to the seventh power, filled
            // row by row by VCXOTuningCurveRowChanged. Until then the slope sum is zero, and
            // DetermineSlopeAtTuneVoltage falls back to 170.
            m_TuningCurveCoefficients = new double[8];
            // Assume that external devices have locked
            m_SecondLOLockStatus = true;
            m_VCXOLockStatus = true;
            m_ExtRefPulseCapable = true;
        }
        #endregion

        #region Public Properties

        public override double ExtCountLowLimit
        {
            get { return m_ExtCountLowLimit; }
            set
            {
                // Writes when the value changes or m_sync is set. The latch receives the value
                // truncated to a whole count, so 10000053.2 becomes 10000053.
                if ((m_ExtCountLowLimit != value) || m_sync)
                {
                    m_ExtCountLowLimit = value;
                    RefExtCountLowLimit.Set((UInt32)value);
                }
            }
        }

        public override double ExtCountHighLimit
        {
            get { return m_ExtCountHighLimit; }
            set
            {
                if ((m_ExtCountHighLimit != value) || m_sync)
                {
                    m_ExtCountHighLimit = value;
                    RefExtCountHighLimit.Set((UInt32)value);
                }
            }
        }

        public override GenovaFrequencyReference.CounterGateLength RefGeneralPurposeCounterGateLength
        {
            // Passes the raw latch field through a cast in both directions, so the enum values
            // must match the hardware encoding.
            get { return (GenovaFrequencyReference.CounterGateLength)RefGeneralCounterGateLength.Value; }
            set { RefGeneralCounterGateLength.Set((UInt32)value); }
        }

        public override GenovaFrequencyReference.CounterClockSource RefGeneralPurposeCounterClockSource
        {
            get
            {
                GenovaFrequencyReference.CounterClockSource Result = GenovaFrequencyReference.CounterClockSource.Default;
                // Raw values with no case (1 to 3) leave Result at Default.
                switch ((CounterClockSourceControl)RefGeneralCounterClockSource.Value)
                {
                    case CounterClockSourceControl.Default:                     Result = GenovaFrequencyReference.CounterClockSource.Default; break;
                    case CounterClockSourceControl.ExternalReference:           Result = GenovaFrequencyReference.CounterClockSource.ExternalReference; break;
                    case CounterClockSourceControl.Internal10MHzTimebase:       Result = GenovaFrequencyReference.CounterClockSource.Internal10MHzTimebase; break;
                    case CounterClockSourceControl.PhaseDet4800MHzOutput:       Result = GenovaFrequencyReference.CounterClockSource.PhaseDet4800MHzOutput; break;
                    case CounterClockSourceControl.System100MHzReferenceClock:  Result = GenovaFrequencyReference.CounterClockSource.System100MHzRefClock; break;
                }
                return Result;
            }
            set
            {
                // Values with no case write nothing, so the previous field value stays in the
                // latch.
                switch (value)
                {
                    case GenovaFrequencyReference.CounterClockSource.Default:                   RefGeneralCounterClockSource.Set((UInt32)CounterClockSourceControl.Default);                    break;
                    case GenovaFrequencyReference.CounterClockSource.ExternalReference:         RefGeneralCounterClockSource.Set((UInt32)CounterClockSourceControl.ExternalReference);          break;
                    case GenovaFrequencyReference.CounterClockSource.Internal10MHzTimebase:     RefGeneralCounterClockSource.Set((UInt32)CounterClockSourceControl.Internal10MHzTimebase);      break;
                    case GenovaFrequencyReference.CounterClockSource.PhaseDet4800MHzOutput:     RefGeneralCounterClockSource.Set((UInt32)CounterClockSourceControl.PhaseDet4800MHzOutput);      break;
                    case GenovaFrequencyReference.CounterClockSource.System100MHzRefClock:      RefGeneralCounterClockSource.Set((UInt32)CounterClockSourceControl.System100MHzReferenceClock); break;
                }
            }
        }

        public override GenovaFrequencyReference.CounterGateClockSource RefGeneralPurposeCounterGateClockSource
        {
            get
            {
                GenovaFrequencyReference.CounterGateClockSource Result = GenovaFrequencyReference.CounterGateClockSource.Default;
                // Raw values 2 and 3 are unmapped and read back as Default.
                switch ((GateClockSourceControl)RefGeneralCounterGateClockSource.Value)
                {
                    case GateClockSourceControl.Default:                        Result = GenovaFrequencyReference.CounterGateClockSource.Default; break;
                    case GateClockSourceControl.ExternalPPSReference:           Result = GenovaFrequencyReference.CounterGateClockSource.ExternalPPSReference; break;
                    case GateClockSourceControl.ExternalRFReference:            Result = GenovaFrequencyReference.CounterGateClockSource.ExternalRFReference; break;
                    case GateClockSourceControl.Internal10MHzTimebase:          Result = GenovaFrequencyReference.CounterGateClockSource.Internal10MHzTimebase; break;
                    case GateClockSourceControl.PhaseDet4800MHzOutput:          Result = GenovaFrequencyReference.CounterGateClockSource.PhaseDet4800MHzOutput; break;
                    case GateClockSourceControl.System100MHzRefClock:           Result = GenovaFrequencyReference.CounterGateClockSource.System100MHzRefClock; break;
                }
                return Result;
            }
            set
            {
                switch (value)
                {
                    case GenovaFrequencyReference.CounterGateClockSource.Default:                       RefGeneralCounterGateClockSource.Set((byte)GateClockSourceControl.Default); break;
                    case GenovaFrequencyReference.CounterGateClockSource.ExternalPPSReference:          RefGeneralCounterGateClockSource.Set((byte)GateClockSourceControl.ExternalPPSReference); break;
                    case GenovaFrequencyReference.CounterGateClockSource.ExternalRFReference:           RefGeneralCounterGateClockSource.Set((byte)GateClockSourceControl.ExternalRFReference); break;
                    case GenovaFrequencyReference.CounterGateClockSource.Internal10MHzTimebase:         RefGeneralCounterGateClockSource.Set((byte)GateClockSourceControl.Internal10MHzTimebase); break;
                    case GenovaFrequencyReference.CounterGateClockSource.PhaseDet4800MHzOutput:         RefGeneralCounterGateClockSource.Set((byte)GateClockSourceControl.PhaseDet4800MHzOutput); break;
                    case GenovaFrequencyReference.CounterGateClockSource.System100MHzRefClock:          RefGeneralCounterGateClockSource.Set((byte)GateClockSourceControl.System100MHzRefClock); break;
                }
            }
        }

        public override bool DisableExternalReferencePath
        {
            set
            {
                // Caches the state, so repeated assignments skip the latch write unless m_sync
                // forces it. This property has no getter here.
                if ((m_ExtRefPathDisabled != value) || m_sync)
                {
                    m_ExtRefPathDisabled = value;
                    if (m_ExtRefPathDisabled)
                    {
                        DisableExtRefPath.Set(1);
                    }
                    else
                    {
                        DisableExtRefPath.Set(0);
                    }
                }
            }
        }

        public override bool MaskOscillatorUnlocks
        {
            set
            {
                // Unlike most setters in this class, this one writes the latch on every assignment
                // and keeps no shadow.
                if (value)
                {
                    MaskUnlocks.Set(1);
                }
                else
                {
                    MaskUnlocks.Set(0);
                }
            }
        }

        public override bool Ref100MHZOutput
        {
          get { return m_Ref100MHZOutput; }
          set
          {
            // Switching the 100 MHz output also drives output B through its own setter. That
            // setter skips the write if B already matches and m_sync is clear.
            m_Ref100MHZOutput = value;
            Ref100MHZSynOutAmpPwrLatch.Set(value ? 1 : 0);
            Ref100MHZOutputB = value;
          }
        }

        public bool Ref100MHZOutputA
        {
            get { return m_Ref100MHZOutputA; }
            set
            {
                if ((m_Ref100MHZOutputA != value) || m_sync)
                {
                    m_Ref100MHZOutputA = value;
                    Ref100MHZAAMPSWLatch.Set(value ? 1 : 0);
                }
            }
        }

        public bool Ref100MHZOutputB
        {
            get { return m_Ref100MHZOutputB; }
            set
            {
                if ((m_Ref100MHZOutputB != value) || m_sync)
                {
                    m_Ref100MHZOutputB = value;
                    Ref100MHZBAMPSWLatch.Set(value ? 1 : 0);
                }
            }
        }

        public bool Ref100MHZOutputC
        {
            get { return m_Ref100MHZOutputC; }
            set
            {
                if ((m_Ref100MHZOutputC != value) || m_sync)
                {
                    m_Ref100MHZOutputC = value;
                    Ref100MHZCAMPSWLatch.Set(value ? 1 : 0);
                }
            }
        }

        public override GenovaFrequencyReference.Vcxo100MHzPLLMode Ref100MHZPLLAmpMode
        {
            get { return m_Ref100MHZPLLAmpMode; }
            set
            {
                // Only a change of mode reprograms the latches. m_sync is not consulted here, so
                // assigning the current mode writes nothing.
                if (m_Ref100MHZPLLAmpMode != value)
                {
                    m_Ref100MHZPLLAmpMode = value;

                    // Latch patterns (mode2, mode1, mode0) are ManualTuning 0,0,1 with tune select
                    // 1 and wide pole, NarrowLoopBW 0,1,0 with narrow pole, and WideLoopBW or
                    // XWideLoopBW 1,1,0 with wide pole. Any other mode value writes no latches but
                    // still updates the field.
                    if (value == GenovaFrequencyReference.Vcxo100MHzPLLMode.ManualTuning) //ManualTune
                    {
                        Ref100MHZPllMode2Latch.Set(0);
                        Ref100MHZPllMode1Latch.Set(0);
                        Ref100MHZPllMode0Latch.Set(1);
                        Ref100MHZTuneSelLatch.Set(1);
                        Ref100MHZPLLPoleLatch.Set(1);    // Wide BW
                    }
                    else if (value == GenovaFrequencyReference.Vcxo100MHzPLLMode.NarrowLoopBW)
                    {
                        Ref100MHZPllMode2Latch.Set(0);
                        Ref100MHZPllMode1Latch.Set(1);
                        Ref100MHZPllMode0Latch.Set(0);
                        Ref100MHZTuneSelLatch.Set(0);
                        Ref100MHZPLLPoleLatch.Set(0);    // Narrow BW
                    }
                    else if ((value == GenovaFrequencyReference.Vcxo100MHzPLLMode.WideLoopBW) ||
                             (value == GenovaFrequencyReference.Vcxo100MHzPLLMode.XWideLoopBW))
                    {
                        Ref100MHZPllMode2Latch.Set(1);
                        Ref100MHZPllMode1Latch.Set(1);
                        Ref100MHZPllMode0Latch.Set(0);
                        Ref100MHZTuneSelLatch.Set(0);
                        Ref100MHZPLLPoleLatch.Set(1);    // Wide BW
                    }
                    // Any mode change invalidates the loop-gain setting. SetTimebaseState treats
                    // this flag as a reason to run even when the source is unchanged.
                    m_NeedPllGainCalc = true;
                }
            }
        }

        /// <summary>
        /// The single-bit mode setters write latches directly and do not update
        /// m_Ref100MHZPLLAmpMode. The latches and the recorded mode can therefore disagree until
        /// Ref100MHZPLLAmpMode is assigned a different mode.
        /// </summary>
        public bool Ref100MHZPLLAmpMode0
        {
          get { return m_Ref100MHZPLLAmpMode0; }
          set
          {
             if (m_Ref100MHZPLLAmpMode0 != value)
             {
                 m_Ref100MHZPLLAmpMode0 = value;
                 // Selecting mode 0 also switches the tune-select latch to 1, as ManualTuning
                 // does. Clearing it leaves tune select as it was.
                 if (value)
                 {
                     Ref100MHZPllMode0Latch.Set(1);
                     Ref100MHZTuneSelLatch.Set(1);
                 }
                 else
                 {
                     Ref100MHZPllMode0Latch.Set(0);
                 }
             }
          }
        }

        public bool Ref100MHZPLLAmpMode1
        {
          get { return m_Ref100MHZPLLAmpMode1; }
          set
          {
             if (m_Ref100MHZPLLAmpMode1 != value)
             {
                m_Ref100MHZPLLAmpMode1 = value;
                // Setting mode 1 also clears the mode 0 latch, which gives the narrow 0,1,0
                // pattern when mode 2 is low.
                if (value)
                {
                    Ref100MHZPllMode1Latch.Set(1);
                    Ref100MHZPllMode0Latch.Set(0);
                }
                else
                {
                    Ref100MHZPllMode1Latch.Set(0);
                }
             }
          }
        }

        public bool Ref100MHZPLLAmpMode2
        {
          get { return m_Ref100MHZPLLAmpMode2; }
          set
          {
              if (m_Ref100MHZPLLAmpMode2 != value)
              {
                  m_Ref100MHZPLLAmpMode2 = value;
                  // Setting mode 2 writes the full wide 1,1,0 pattern.
                  if (value)
                  {
                        Ref100MHZPllMode2Latch.Set(1);
                        Ref100MHZPllMode1Latch.Set(1);
                        Ref100MHZPllMode0Latch.Set(0);
                  }
                  else
                  {
                      // Clearing mode 2 writes the mode 2 latch low and leaves the mode 1 latch
                      // set.
                      Ref100MHZPllMode2Latch.Set(0);
                  }
              }
          }
        }

        public bool Ref100MHZPLLPole
        {
            get { return m_Ref100MHZPLLPole; }
            set
            {
                if (m_Ref100MHZPLLPole != value)
                {
                    m_Ref100MHZPLLPole = value;
                    Ref100MHZPLLPoleLatch.Set(value ? 1 : 0);
                }
            }
        }

        public bool Ref100MHZPLLUnlockSrc
        {
            get { return m_Ref100MHZPLLUnlockSrc; }
            set
            {
                if (m_Ref100MHZPLLUnlockSrc != value)
                {
                    m_Ref100MHZPLLUnlockSrc = value;
                    RefVcxo100MHzPLLUnlockLatch.Set(value ? 1 : 0);
                }
            }
        }

        public bool RefPLL100MHzSteeringDisable
        {
            get { return m_RefPLL100MHzSteeringDisable; }
            set
            {
                if (m_RefPLL100MHzSteeringDisable != value)
                {
                    m_RefPLL100MHzSteeringDisable = value;
                    RefPLL100MHzSteeringDisableLatch.Set(value ? 1 : 0);
                }
            }
        }

        public bool RefSyncPDInvertClk
        {
          get { return m_RefSyncPDInvertClk; }
          set
          {
            if (m_RefSyncPDInvertClk != value)
            {
              m_RefSyncPDInvertClk = value;
              RefSyncPDInvertClkLatch.Set(value ? 1 : 0);
            }
          }
        }

        public bool RefSyncMetaFFEnable
        {
          get { return m_RefSyncMetaFFEnable; }
          set
          {
            if (m_RefSyncMetaFFEnable != value)
            {
              m_RefSyncMetaFFEnable = value;
              RefSyncMetaFFEnableLatch.Set(value ? 1 : 0);
            }
          }
        }

        /// <summary>
        /// Init writes 128 here. Calculate100MHZPllGainSetting later overwrites it with a value
        /// below 256 for any positive loop gain.
        /// </summary>
        public int RefVcxo100MHzPLLLoopGainAlign
        {
            get { return m_RefVcxo100MHzPLLLoopGainAlign; }
            set
            {
                if (m_RefVcxo100MHzPLLLoopGainAlign != value)
                {
                    m_RefVcxo100MHzPLLLoopGainAlign = value;
                    RefVcxo100MHzPLLLoopGainAlignLatch.Set(value);
                }
            }
        }

        public override int RefTimebaseDACBitness
        {
            get
            {
                // The ref timebase DAC has been combined into a dual 16 bit DAC chip.
                // DAC A is Timebase (10 MHz) DAC Cap Tune.
                // DAC B is 100 MHz VCXO Tune.
                m_RefTimebaseDACBitness = 16;
                return m_RefTimebaseDACBitness;
            }
        }

        public override bool IsExtRefLockBWPathWideAvailable
        {
          get
          {
              // The field is reset to true on every read, so this getter always returns true.
              m_IsExtRefLockBWPathWideAvailable = true;
            return m_IsExtRefLockBWPathWideAvailable;
          }
        }

        public bool RefSyncClkSelect
        {
          get { return m_RefSyncClkSelect; }
          set
          {
            if (m_RefSyncClkSelect != value)
            {
              m_RefSyncClkSelect = value;
              RefSyncClkSelectLatch.Set(value ? 1 : 0);
            }
          }
        }

        public override GenovaFrequencyReference.Ref100MHZTuneSource Ref100MHZTuneSelect
        {
            get { return m_Ref100MHZTuneSelect; }
            set
            {
                if ((m_Ref100MHZTuneSelect != value) || m_sync)
                {
                    m_Ref100MHZTuneSelect = value;
                    // InternalPLL puts the VCXO under PLL control in the narrow loop, and
                    // StaticTune holds tune select at 1 in ManualTuning. Both go through
                    // Ref100MHZPLLAmpMode, which writes latches only if the mode actually changes.
                    switch (m_Ref100MHZTuneSelect)
                    {
                        case GenovaFrequencyReference.Ref100MHZTuneSource.InternalPLL:
                            Ref100MHZTuneSelLatch.Set(0);
                            Ref100MHZPLLAmpMode = GenovaFrequencyReference.Vcxo100MHzPLLMode.NarrowLoopBW;
                            if (m_Ref100MHZPLLAmpMode == GenovaFrequencyReference.Vcxo100MHzPLLMode.WideLoopBW)
                            {
                                Ref100MHZPLLAmpMode = GenovaFrequencyReference.Vcxo100MHzPLLMode.WideLoopBW;
                            }
                            break;
                        case GenovaFrequencyReference.Ref100MHZTuneSource.StaticTune:
                            Ref100MHZTuneSelLatch.Set(1);
                            Ref100MHZPLLAmpMode = GenovaFrequencyReference.Vcxo100MHzPLLMode.ManualTuning;
                            break;
                    }
                }
            }
        }

        public override GenovaFrequencyReference.TimebaseSource TimebaseSelection
        {
            get { return m_TimebaseSource; }
            set
            {
                // Auto-sense only records the request and opens the external path. The actual
                // source is chosen later by UpdateExternalReferenceState, and m_TimebaseSource is
                // left as it was until then.
                if (value == GenovaFrequencyReference.TimebaseSource.AutoSenseExternalReference)
                {
                    m_AutoDetect = true;
                    DisableExternalReferencePath = false;
                }
                else
                {
                    m_AutoDetect = false;
                    SetTimebaseState(value);
                }
            }
        }

        public Boolean Ref2400MHzOutput
        {
            set
            {
                // The DC amplifier and the RF path on the daughter board both follow the same
                // flag.
                m_SecondLOPerf.DCTo2400MHzLoOutputAmp = value;
                m_SecondLOPerf.RF2400MHzLoOutputPath = value;
            }
        }

        [AnalogDebugTestpoint("RefInternalTimebaseDetVolts")]
        public virtual double InternalTimebaseDetVoltage
        {
            get
            {
                // Selects mux input 1 and scales the ADC reading by
                // TimebaseDetectorVoltageScaling.
                return (ReadDiagADC(DiagMuxInternalTimebaseVoltageLatchValue, TimebaseDetectorVoltageScaling));
            }
        }
        [AnalogDebugTestpoint("RefExternalTimebaseDetVolts")]
        public virtual double ExternalTimebaseDetVoltage
        {
            get
            {
                return (ReadDiagADC(DiagMuxExternalTimebaseVoltageLatchValue, TimebaseDetectorVoltageScaling));
            }
        }
        [AnalogDebugTestpoint("Ref100MHZDetVolts")]
        public virtual double Ref100MHZDetVoltage
        {
            get
            {
                return (ReadDiagADC(DiagMux100MHZVoltageLatchValue, TimebaseDetectorVoltageScaling));
            }
        }
        #endregion

        #region Protected Properties

        protected override bool ExternalPulseValid
        {
            get
            {
                // Reads the real-time register, so the result reflects present PPS detection, not
                // a latched edge.
                if (((UInt32)RealTimeStatusLatch.Value & (UInt32)RealTimeStatus.RealTimeExtPPSRefDetectedStatus) > 0)
                    return true;
                else
                    return false;
            }
        }

        protected override UInt32 InterruptEnableMask
        {
            set
            {
                // Request generation is switched off before the mask changes. With a zero mask it
                // stays off and the enable register is not rewritten. For example, 0x1001 stores
                // 0x1000 and writes 0x1001, while 0x0001 stores 0 and writes nothing.
                SRQ_EnableLatch.Set(0);
                m_SRQnMask = (value & ~((UInt32)StatusBits.SRQEnable));  // The SRQ Enable bit (bit 0) can never be reset
                if (m_SRQnMask != 0)
                {
                    InterruptsEnableLatch.Set(m_SRQnMask | (UInt32)StatusBits.SRQEnable);
                }
            }
        }

        protected UInt32 DaughterBoardInterruptEnableMask
        {
            get { return (m_REFDB_SRQnMask); }
            set
            {
                // Same pattern as InterruptEnableMask, applied to the daughter-board latches
                // through m_SecondLOPerf.
                m_SecondLOPerf.REFDB_SRQ_EnableLatch.Set(0);
                m_REFDB_SRQnMask = (value & ~((UInt32)DaughterBoardStatusBitsEnable.REFDB_SRQEnable));  // The SRQ Enable bit (bit 0) can never be reset
                if (m_REFDB_SRQnMask != 0)
                {
                    m_SecondLOPerf.REFDB_InterruptsEnableLatch.Set(m_REFDB_SRQnMask | (UInt32)DaughterBoardStatusBitsEnable.REFDB_SRQEnable);
                }
            }
        }

        protected UInt32 DaughterBoardInterruptRegister
        {
            // Latched daughter-board status, read from hardware on each access.
            get { return ((UInt32)m_SecondLOPerf.REFDB_InterruptsStatusLatch.Value); }
        }


        protected UInt32 DaughterBoardInterruptClear
        {
            set
            {
                value &= ~((UInt32)DaughterBoardStatusBitsEnable.REFDB_SRQEnable);  // Cannot clear this bit
                // A value of 0 means clear every bit currently set in the status register except
                // bit 0. If nothing else is set, no write happens at all.
                if (value == 0)
                {
                    // Clear all bits in the register except for bits that are not clearable
                    value = DaughterBoardInterruptRegister & ~((UInt32)DaughterBoardStatusBitsEnable.REFDB_SRQEnable);

                    if (value != 0)
                    {
                        m_SecondLOPerf.REFDB_InterruptsClearLatch.Set(value);
                    }
                }
                else
                {
                    m_SecondLOPerf.REFDB_InterruptsClearLatch.Set(value);
                }
            }
        }

        #region ExtRFTestFixturePerf - needed to work with the ref perf board as well.

        /// <summary>
        /// Determineds an external reference's status based on the Real Time Status
        /// registers and the current external reference state.
        /// </summary>
        private DetectedRefSource DetectedReference
        {
            get
            {
                DetectedRefSource Result = DetectedRefSource.None;
                // Only the RF bit is examined, so a PPS reference reads as None here.
                if (((uint)RealTimeStatusLatch.Value & (uint)RealTimeStatus.RealTimeExtRFRefDetectedStatus) > 0)
                    Result = DetectedRefSource.ExternalRF;
                return Result;
            }
        }
        #endregion
        #endregion
        #region Public Methods

        public override void Bind(HardwareManager hwMgr)
        {
            // The base binding comes first, then the latches declared in this class. Init and the
            // property setters write these latches, so this must run before them.
            base.Bind(hwMgr);

            RefExtCountLowLimit.Bind(hwMgr);
            RefExtCountHighLimit.Bind(hwMgr);
            DisableExtRefPath.Bind(hwMgr);
            MaskUnlocks.Bind(hwMgr);
            RefJTAGioPort.Bind(hwMgr);
            Ref100MHZAAMPSWLatch.Bind(hwMgr);
            Ref100MHZBAMPSWLatch.Bind(hwMgr);
            Ref100MHZCAMPSWLatch.Bind(hwMgr);
            Ref100MHZPllMode0Latch.Bind(hwMgr);
            Ref100MHZPllMode1Latch.Bind(hwMgr);
            Ref100MHZPllMode2Latch.Bind(hwMgr);
            Ref100MHZPLLPoleLatch.Bind(hwMgr);
            RefVcxo100MHzPLLUnlockLatch.Bind(hwMgr);
          RefSyncPDInvertClkLatch.Bind(hwMgr);
          RefSyncMetaFFEnableLatch.Bind(hwMgr);
          RefSyncClkSelectLatch.Bind(hwMgr);
            RefPLL100MHzSteeringDisableLatch.Bind(hwMgr);
            RefVcxo100MHzPLLLoopGainAlignLatch.Bind(hwMgr);
            // A missing or differently typed SecondLO entry aborts binding with an exception,
            // since all daughter-board register access goes through m_SecondLOPerf.
            m_SecondLOPerf = hwMgr.GetHardware("SecondLO") as SecondLOPerf;
            m_ValidHardware = (m_SecondLOPerf != null);
            if (!m_ValidHardware)
            {
                throw new System.Exception("Hardware validation error: No Reference Daughter Board Found!");
            }
            // Initialize ILB/SRQ
            m_BusCtrl = hwMgr.GetIlbController(Suffix) as ILBControl;
            // Daughter-board requests arrive on the bus controller's SRQn event. If no controller
            // is found, no daughter-board interrupt handler is attached.
            if (m_BusCtrl != null)
                m_BusCtrl.SRQnInterrupt += m_EventHandler = new System.EventHandler(DaughterBoardStatusInterrupt);
            // Add listener to the ReferenceMainTimebase10MHz alignment file
            BasicCalFile refMainCal = AlignDataFactory.Instance.GetCalFile("ReferenceMainTimebase10MHz") as BasicCalFile;
            // Each calibration-file subscription is skipped when the file is absent or not a
            // BasicCalFile. Otherwise the handlers keep the DAC value, tuning coefficients and
            // tune voltage current as rows change.
            if (refMainCal != null)
                refMainCal.ItemChanged += new BasicCalFile.ItemChangedEventHandler(ReferenceMainTimebase10MHzRowChanged);
            // Add Listener to VCXOTuningCurve alignment file
            refMainCal = AlignDataFactory.Instance.GetCalFile("VCXOTuningCurve") as BasicCalFile;
            if (refMainCal != null)
                refMainCal.ItemChanged += new BasicCalFile.ItemChangedEventHandler(VCXOTuningCurveRowChanged);

            refMainCal = AlignDataFactory.Instance.GetCalFile("VCXOLoopBandwidth") as BasicCalFile;
            if (refMainCal != null)
                refMainCal.ItemChanged += new BasicCalFile.ItemChangedEventHandler(VCXOLoopBandwidthRowChanged);
        }


        public override void PreInit()
        {
            // The A, B and C setters write only on change or while m_sync is set. Ref100MHZOutput
            // then turns output B back on, so only A and C end up disabled.
            Ref100MHZOutputA = false;           // Disable A
            Ref100MHZOutputB = false;           // Disable B
            Ref100MHZOutputC = false;           //
            Ref100MHZOutput = true;
        }

        public override void Init()
        {
            // The base class is initialised before the board-specific latches are programmed.
            base.Init();
            // The shadowed setters below skip the write when the value already matches their
            // shadow, and the shadows start false. On a first Init, assignments of false may
            // therefore not reach hardware, while Ref100MHZPLLAmpMode1 = true always writes.
            RefSyncPDInvertClk = false;
            RefSyncClkSelect = false;
            RefSyncMetaFFEnable = false;
            Ref100MHZPLLAmpMode0 = false;
            Ref100MHZPLLAmpMode1 = true;
            Ref100MHZPLLAmpMode2 = false;
            Ref100MHZPLLPole = false;           // Narrow Path (50 ms)
            // Starting loop-gain DAC value, later replaced by Calculate100MHZPllGainSetting.
            RefVcxo100MHzPLLLoopGainAlign = 128;
            ExtCountLowLimit = 0.0;
            ExtCountHighLimit = 0.0;
            Ref100MHZPLLUnlockSrc = false;      // Genova Reference Board Support
            RefPLL100MHzSteeringDisable = false;
            // Records NarrowLoopBW. Latches are written only if the mode held in
            // m_Ref100MHZPLLAmpMode differs from NarrowLoopBW.
            Ref100MHZPLLAmpMode = GenovaFrequencyReference.Vcxo100MHzPLLMode.NarrowLoopBW;
            // Pot values are read from their single-byte EEPROMs into base properties before
            // interrupts are armed.
            Ref100MHZLoCenterPotValue = ReadDigitalPotEEPROM(GenovaFrequencyReference.LO100MHZCENTERPOTVALUE);
            Ref300MHZALCPotValue = ReadDigitalPotEEPROM(GenovaFrequencyReference.ALC300MHZPOTVALUE);
            m_RefTimebaseDACBitness = 16;
            m_IsExtRefLockBWPathWideAvailable = true;
            // Arms both interrupt registers from the current real-time status. m_sync is cleared
            // afterwards, so later setters write only on change.
            SetupInterruptRegister();
            m_sync = false;
        }

        public override void UpdateExternalReferenceState()
        {
            // The limits bracket the expected count by ±8 × 0.665e-6 = ±5.32e-6. For a 10 MHz
            // reference: 1e14 / (1e7 × 0.99999468) ≈ 10000053.2 and 1e14 / (1e7 × 1.00000532) ≈
            // 9999946.8, so ExtCountLowLimit gets the larger count.
            ExtCountLowLimit = 1e14 / (m_ExternalReferenceFrequency * (1.0 - (.665e-6 * 8.0)));       // -8 counts/sec
            ExtCountHighLimit = Math.Pow(10.0, 14.0) / (m_ExternalReferenceFrequency * (1.0 + (.665e-6 * 8.0))); // +8 counts/sec
            // In auto mode the source follows detection: a valid, detected external RF wins, then
            // a detected PPS, otherwise the internal reference. A changed external frequency sets
            // m_NeedPllGainCalc, so SetTimebaseState reruns its acquisition even when the source
            // is already ExternalReference.
            if (m_AutoDetect)
            {
                if (ExternalFrequencyValid && (CurrentReference == DetectedRefSource.ExternalRF))
                {
                    if (m_ExtRefFreqChanged)
                    {
                        m_NeedPllGainCalc = true;
                        m_ExtRefFreqChanged = false;
                    }
                    SetTimebaseState(TimebaseSource.ExternalReference);
                }
                else if (CurrentReference == DetectedRefSource.ExternalPPS)
                {
                    SetTimebaseState(TimebaseSource.ExternalPulseReference);
                }
                else
                {
                    SetTimebaseState(TimebaseSource.InternalReference);
                }
            }
            else if ((TimebaseSelection == GenovaFrequencyReference.TimebaseSource.ExternalReference) && (m_ExtRefFreqChanged))
            {
                m_NeedPllGainCalc = true;
                SetTimebaseState(TimebaseSource.ExternalReference);
                m_ExtRefFreqChanged = false;
                }
            // Final gain recalculation, using the present tune voltage (setToNominalValue false)
            // and the current PLL mode.
            Calculate100MHZPllGainSetting(m_PhaseDetFreq, false);
        }

        public override void DisableInterrupts()
        {
            // Both boards' request enables are dropped; the enable masks themselves are left
            // unchanged.
            SRQ_EnableLatch.Set(0);
            m_SecondLOPerf.REFDB_SRQ_EnableLatch.Set(0);
        }

        public override void EnableInterrupts()
        {
            SRQ_EnableLatch.Set(1);
            m_SecondLOPerf.REFDB_SRQ_EnableLatch.Set(1);
        }

        public override void ClearInterrupts()
        {
            // Zero clears every clearable latched bit on each board.
            InterruptClear = 0;
            DaughterBoardInterruptClear = 0;
        }

        public override void SetupInterruptRegister()
        {
            UInt32 Status;
            UInt32 InterruptEnable = 0;

            // Request generation stays off while the mask is assembled. The mask setter writes the
            // enable register with bit 0 included once a non-zero mask is ready.
            SRQ_EnableLatch.Set(0);                             // Disable until all bits setup
            InterruptClear = 0;
            // Each interrupt is armed for the edge opposite to the present real-time state: an
            // unlocked VCXO enables the Locked edge, a detected RF reference enables NotDetected,
            // and so on. Clearing first drops edges latched before this setup.
            Status = (UInt32)RealTimeStatusLatch.Value;

            if ((Status & (UInt32)RealTimeStatus.RealTimeVCXOUnlockStatus) != 0)                      // 100MHz VCXO unlock interrupt
            {
                InterruptEnable |= (UInt32)StatusBits.VCXOLocked;
                m_StatusReporter.Set100MHzFreqRefLockStatus(FrequencyReferenceLockStatus.Ref100MHzFailedToLock);
                m_VCXOLockStatus = false;
            }
            else
            {
                InterruptEnable |= (UInt32)StatusBits.VCXOUnlocked;
                m_StatusReporter.Set100MHzFreqRefLockStatus(FrequencyReferenceLockStatus.Ref100MHzLock);
                m_VCXOLockStatus = true;
            }
            //============External RF REF Detection===============================
            if ((Status & (UInt32)RealTimeStatus.RealTimeExtRFRefDetectedStatus) != 0) // ExtRF Detected
            {
                InterruptEnable |= (UInt32)StatusBits.ExtRFRefNotDetected;
                m_StatusReporter.SetFreqRefSource(FrequencyReferenceType.ExternalRF);
                CurrentReference = DetectedRefSource.ExternalRF;
            }
            //===============================================================
            //============External PPS REF Detected===============================
            else if ((Status & (UInt32)RealTimeStatus.RealTimeExtPPSRefDetectedStatus) != 0) // ExtPPS Detected
            {
                // A PPS reference also arms the timebase DAC update interrupt, which HandleSRQ
                // uses to track the DAC value.
                InterruptEnable |= (UInt32)StatusBits.ExtPPSRefNotDetected | (UInt32)StatusBits.TimebaseDACUpdatedInterrupt;
                m_StatusReporter.SetFreqRefSource(FrequencyReferenceType.ExternalPulse);
                CurrentReference = DetectedRefSource.ExternalPPS;
            }
            //==============================================================
            else
            {
                // With nothing detected, both the RF and PPS detection edges are armed, so either
                // can raise a request.
                InterruptEnable |= (UInt32)StatusBits.ExtRFRefDetected | (UInt32)StatusBits.ExtPPSRefDetected;
                m_StatusReporter.SetFreqRefSource(FrequencyReferenceType.Internal);
                CurrentReference = DetectedRefSource.None;
            }
            //=====ExtFreqRefValid bit is only valid when ExtRF is detected=========
            if ((Status & (UInt32)RealTimeStatus.RealTimeExtRefFreqValidStatus) != 0)
            {
                InterruptEnable |= (UInt32)StatusBits.ExtFreqRefNotValid;
                m_StatusReporter.SetExtFreqRefValid(true);
                // ExternalFrequencyValid is what UpdateExternalReferenceState checks before
                // selecting the external RF source.
                ExternalFrequencyValid = true;
            }
            else
            {
                InterruptEnable |= (UInt32)StatusBits.ExtFreqRefValid;
                m_StatusReporter.SetExtFreqRefValid(false);
                ExternalFrequencyValid = false;
            }
            InterruptEnableMask = InterruptEnable;
            // Daughter-board setup runs last because its combined lock report needs
            // m_VCXOLockStatus as set above.
            SetupDaughterBoardInterruptRegister();
        }

        public override void StatusInterrupt(Object obj, EventArgs ev)
        {
          // Requests are ignored until a non-zero mask has been armed. They are handled only when
          // the latched register also has bit 0 set.
          if (m_SRQnMask != 0)
          {
            UInt32 SRQstatus = InterruptRegister;
            if ((SRQstatus & (UInt32)StatusBits.SRQEnable) != 0)
            {
              HandleSRQ(SRQstatus);
            }
          }
        }

        public virtual void DaughterBoardDisableInterrupts()
        {
            m_SecondLOPerf.REFDB_SRQ_EnableLatch.Set(0);
        }

        public virtual void DaughterBoardEnableInterrupts()
        {
            m_SecondLOPerf.REFDB_SRQ_EnableLatch.Set(1);
        }

        public virtual void DaughterBoardStatusInterrupt(Object obj, EventArgs ev)
        {
            // Handler attached to the bus SRQn event in Bind; it uses the same mask and bit 0
            // checks as StatusInterrupt.
            if (m_REFDB_SRQnMask != 0)
            {
                UInt32 SRQstatus = DaughterBoardInterruptRegister;
                if ((SRQstatus & (UInt32)DaughterBoardStatusBitsEnable.REFDB_SRQEnable) != 0)
                {
                    HandleDaughterBoardSRQ(SRQstatus);
                }
            }
        }

        public virtual void SetupDaughterBoardInterruptRegister()
        {
            UInt32 Status;
            UInt32 InterruptEnable = 0;

            // Same disable, clear, read sequence as SetupInterruptRegister, applied to the
            // daughter board's registers.
            m_SecondLOPerf.REFDB_SRQ_EnableLatch.Set(0);                             // Disable until all bits setup
            DaughterBoardInterruptClear = 0;
            Status = (UInt32)m_SecondLOPerf.REFDB_RealTimeStatusLatch.Value;

            // Mirrors the VCXO part of SetupInterruptRegister: arm the opposite SecondLO edge and
            // record the present state.
            if ((Status & (UInt32)RealTimeStatus_DaughterBoard.RealTimeSecondLOUnlockStatus) != 0)   //  SecondLO unlock interrupt
            {
                InterruptEnable |= (UInt32)StatusBits_DaughterBoard.SecondLOLocked;
                m_StatusReporter.Set4800MHzSecondLOLockStatus(FrequencyReferenceLockStatus.SecondLOFailedToLock);
                m_SecondLOLockStatus = false;
            }
            else
            {
                InterruptEnable |= (UInt32)StatusBits_DaughterBoard.SecondLOUnlocked;
                m_StatusReporter.Set4800MHzSecondLOLockStatus(FrequencyReferenceLockStatus.SecondLOLock);
                m_SecondLOLockStatus = true;
            }
            // Overall lock needs both loops. The VCXO state comes from SetupInterruptRegister or
            // HandleSRQ.
            if (m_SecondLOLockStatus && m_VCXOLockStatus)
            {
                m_StatusReporter.SetFreqRefLockStatus(FrequencyReferenceLockStatus.Lock);
            }
            else
            {
                m_StatusReporter.SetFreqRefLockStatus(FrequencyReferenceLockStatus.FailedToLock);
            }
            DaughterBoardInterruptEnableMask = InterruptEnable;
        }


        public virtual void WaitFor100MHzPLLUnlockStatus()
        {
            // Need to wait even if we expect no status bit changes.
            // Status bits can be out of date with the most current status.
            int Debounce = 0;
            DelayTimer BackupTimer = new DelayTimer();
            BackupTimer.SetDelay(2.0);  // if something fails, proceed in two seconds.
            do
            {
                // The unlock bit must read clear on 20 consecutive polls 5 ms apart, about 100 ms
                // of continuous lock. Any unlocked read restarts the count. The method returns
                // after 2 s regardless, and does not report whether lock was reached.
                if (((UInt32)RealTimeStatusLatch.Value & (uint)RealTimeStatus.RealTimeVCXOUnlockStatus) == 0)
                    Debounce++;
                else
                    Debounce = 0;
                bool BackupDone = BackupTimer.DelayDone();
                if ((Debounce == 20) || (BackupDone))
                    break;
                SystemTimer.Tarry(0.005);
            } while (true);
        }

        protected override void SetTimebaseState(GenovaFrequencyReference.TimebaseSource arg)
        {
            // Runs on a source change, while m_sync is set, or when a gain recalculation is
            // pending; otherwise the call does nothing.
            if ((m_TimebaseSource != arg) || m_sync || m_NeedPllGainCalc)
            {
                m_TimebaseSource = arg;

                // Save Genova PLL configuration.
                GenovaFrequencyReference.Vcxo100MHzPLLMode PllMode = m_Ref100MHZPLLAmpMode;
                Boolean PllUnlockSource = Ref100MHZPLLUnlockSrc;

                // Interrupts stay off for the whole switch. Edges latched meanwhile are cleared by
                // ClearInterrupts before interrupts are re-enabled.
                DisableInterrupts();

                // Reset PLL to default settings.
                Ref100MHZPLLAmpMode = GenovaFrequencyReference.Vcxo100MHzPLLMode.WideLoopBW;
                // The wide loop and unlock source true are acquisition settings. The saved mode
                // and unlock source are put back after the first lock wait.
                Ref100MHZPLLUnlockSrc = true;

                switch (m_TimebaseSource)
                {
                    case GenovaFrequencyReference.TimebaseSource.InternalReference:
                    case GenovaFrequencyReference.TimebaseSource.ExternalPulseReference:
                        // The internal and PPS sources both run from the internal 10 MHz path: LO
                        // bias off, wait for the internal oscillator, RF path 0. Only a manual
                        // internal selection also closes the external path; PPS and auto-detect
                        // leave it open.
                        ReferenceLOBiasPwrLatch.Set(0);
                        WaitForInternal10MHzPower();
                        TimebaseRfPathLatch.Set(0);
                        if (!m_AutoDetect && m_TimebaseSource != TimebaseSource.ExternalPulseReference)
                        {
                            DisableExternalReferencePath = true;
                        }
                        break;
                    case GenovaFrequencyReference.TimebaseSource.ExternalReference:
                        // External RF opens the external path, powers the LO bias and selects RF
                        // path 2.
                        DisableExternalReferencePath = false;
                        ReferenceLOBiasPwrLatch.Set(1);
                        TimebaseRfPathLatch.Set(2);
                        break;
                }
                ProgramDividerAndPresto();
                // Compute PLL settings for aquisition mode.
                Calculate100MHZPllGainSetting(m_PhaseDetFreq, true);
                // Wait for the PLL lock status.
                WaitFor100MHzPLLUnlockStatus();
                SystemTimer.Tarry(1.0);         // Extra loop delay to minimize damage for wide loop BW
                // restore nominal PLL settings.
                Calculate100MHZPllGainSetting(m_PhaseDetFreq, false);
                // The gain computed just above still used the WideLoopBW target, because the saved
                // mode is restored only here. If the saved mode differs, restoring it sets
                // m_NeedPllGainCalc, which the end of this method clears.
                Ref100MHZPLLAmpMode = PllMode;
                Ref100MHZPLLUnlockSrc = PllUnlockSource;
                WaitFor100MHzPLLUnlockStatus();
                // The pulse-reference state machine runs only for the PPS source and is stopped
                // for the other two.
                if (m_TimebaseSource == GenovaFrequencyReference.TimebaseSource.ExternalPulseReference)
                {
                    SetPulseRefStateMachine(true);
                }
                else
                {
                    SetPulseRefStateMachine(false);
                }
                ClearInterrupts();
                EnableInterrupts();
                // Reports the new timebase after interrupts are re-enabled.
                if (m_TimebaseSource == GenovaFrequencyReference.TimebaseSource.InternalReference)
                {
                    m_StatusReporter.SetTimebaseState(FrequencyReferenceType.Internal);
                }
                else if (m_TimebaseSource == GenovaFrequencyReference.TimebaseSource.ExternalReference)
                {
                    m_StatusReporter.SetTimebaseState(FrequencyReferenceType.ExternalRF);
                }
                else if (m_TimebaseSource == GenovaFrequencyReference.TimebaseSource.ExternalPulseReference)
                {
                    m_StatusReporter.SetTimebaseState(FrequencyReferenceType.ExternalPulse);
                }
                // Cleared last, so a mode restore above does not leave a pending recalculation.
                m_NeedPllGainCalc = false;
            }
        }

        protected override void WaitForInternal10MHzPower()
        {
            DelayTimer PowerTimer = new DelayTimer();
            // The loop polls without pausing until the no-signal bit clears or 0.5 s pass. It does
            // not report a timeout.
            SystemTimer.Tarry(.005);
            // Wait 0.5 sec for the Internal 10 MHz power to stabilize.
            PowerTimer.SetDelay(0.5);
            do
            {
                UInt32 Status = (UInt32)RealTimeStatusLatch.Value;
                bool Timeout = PowerTimer.DelayDone();
                if (((Status & (UInt32)RealTimeStatus.RealTimeInternal10MHzNoSignalStatus) == 0) || Timeout)
                    break;
            } while (true);
        }

        protected override void HandleSRQ(UInt32 SRQstatus)
        {
        // disable all interrupts for a short while
            SRQ_EnableLatch.Set(0);
            // Only enabled bits are considered. One group is handled per request, in order:
            // reference detection, lock, external frequency validity, timebase DAC update. Within
            // a group the negative edge is checked first, so it wins if both edges are latched.
            SRQstatus &= m_SRQnMask;

            //==============StatusBits.REFFreqSourceSRQMask=================
            if ((SRQstatus & ((UInt32)StatusBits.ExtRFRefDetected + (UInt32)StatusBits.ExtRFRefNotDetected +
                (UInt32)StatusBits.ExtPPSRefDetected + (UInt32)StatusBits.ExtPPSRefNotDetected)) != 0)
            {
                if ((SRQstatus & (UInt32)StatusBits.ExtRFRefNotDetected) != 0)
                {
                    // Each branch removes the pair from the enable mask, clears both latched bits,
                    // then arms only the opposite edge, so the next request from this pair reports
                    // a change of state. Every mask assignment goes through InterruptEnableMask,
                    // which rewrites the enable register.
                    InterruptEnableMask &= (UInt32)DisableInterruptEnums.ClearExtRFDetectedInterrupt;
                    InterruptClear = (UInt32)StatusBits.ExtRFRefDetected + (UInt32)StatusBits.ExtRFRefNotDetected;
                    InterruptEnableMask |= (UInt32)StatusBits.ExtRFRefDetected;
                    m_StatusReporter.SetFreqRefSource(FrequencyReferenceType.Internal);
                    CurrentReference = DetectedRefSource.None;
                }
                else if ((SRQstatus & (UInt32)StatusBits.ExtRFRefDetected) != 0)
                {
                    InterruptEnableMask &= (UInt32)DisableInterruptEnums.ClearExtRFDetectedInterrupt;
                    InterruptClear = (UInt32)StatusBits.ExtRFRefDetected + (UInt32)StatusBits.ExtRFRefNotDetected;
                    InterruptEnableMask |= (UInt32)StatusBits.ExtRFRefNotDetected;
                    m_StatusReporter.SetFreqRefSource(FrequencyReferenceType.ExternalRF);
                    CurrentReference = DetectedRefSource.ExternalRF;
                }
                else if ((SRQstatus & (UInt32)StatusBits.ExtPPSRefNotDetected) != 0)
                {
                    InterruptEnableMask &= (UInt32)DisableInterruptEnums.ClearExtPPSDetectedInterrupt;
                    InterruptClear = (UInt32)StatusBits.ExtPPSRefDetected + (UInt32)StatusBits.ExtPPSRefNotDetected;
                    InterruptEnableMask |= (UInt32)StatusBits.ExtPPSRefDetected;
                    m_StatusReporter.SetFreqRefSource(FrequencyReferenceType.Internal);
                    CurrentReference = DetectedRefSource.None;
                    PulseRefLost();
                }
                else if ((SRQstatus & (UInt32)StatusBits.ExtPPSRefDetected) != 0)
                {
                    InterruptEnableMask &= (UInt32)DisableInterruptEnums.ClearExtPPSDetectedInterrupt;
                    InterruptClear = (UInt32)StatusBits.ExtPPSRefDetected + (UInt32)StatusBits.ExtPPSRefNotDetected;
                    InterruptEnableMask |= (UInt32)StatusBits.ExtPPSRefNotDetected | (UInt32)StatusBits.TimebaseDACUpdatedInterrupt;
                    m_StatusReporter.SetFreqRefSource(FrequencyReferenceType.ExternalPulse);
                    CurrentReference = DetectedRefSource.ExternalPPS;
                    // A regained PPS starts the pulse-reference state machine only if
                    // m_PulseRefRequested is set.
                    SetPulseRefStateMachine(m_PulseRefRequested);
                }
            }
            //==============================================================
            //==============StatusBits.LockStatusSRQMask=================================
            else if ((SRQstatus & (UInt32)StatusBits.LockStatus) != 0)
            {
                if ((SRQstatus & (UInt32)StatusBits.VCXOUnlocked) != 0)
                {
                    InterruptEnableMask &= (UInt32)DisableInterruptEnums.ClearVCXOInterrupt;
                    InterruptClear = (UInt32)StatusBits.VCXOUnlocked + (UInt32)StatusBits.VCXOLocked;
                    InterruptEnableMask |= (UInt32)StatusBits.VCXOLocked;
                    m_StatusReporter.Set100MHzFreqRefLockStatus(FrequencyReferenceLockStatus.Ref100MHzFailedToLock);
                    m_VCXOLockStatus = false;
                }
                else if ((SRQstatus & (UInt32)StatusBits.VCXOLocked) != 0)
                {
                    InterruptEnableMask &= (UInt32)DisableInterruptEnums.ClearVCXOInterrupt;
                    InterruptClear = (UInt32)StatusBits.VCXOUnlocked + (UInt32)StatusBits.VCXOLocked;
                    InterruptEnableMask |= (UInt32)StatusBits.VCXOUnlocked;
                    m_StatusReporter.Set100MHzFreqRefLockStatus(FrequencyReferenceLockStatus.Ref100MHzLock);
                    m_VCXOLockStatus = true;
                }
                // The combined status needs both loops locked; m_SecondLOLockStatus is maintained
                // by the daughter-board handler.
                if (m_SecondLOLockStatus && m_VCXOLockStatus)
                {
                    m_StatusReporter.SetFreqRefLockStatus(FrequencyReferenceLockStatus.Lock);
                }
                else
                {
                    m_StatusReporter.SetFreqRefLockStatus(FrequencyReferenceLockStatus.FailedToLock);
                }
            }
            //==============================================================

            // =========StatusBits.ExtFreqValidSRQMask=======================
            else if ((SRQstatus & ((UInt32)StatusBits.ExtFreqRefValid + (UInt32)StatusBits.ExtFreqRefNotValid)) != 0)
            {
                if ((SRQstatus & (UInt32)StatusBits.ExtFreqRefNotValid) != 0)
                {
                    InterruptEnableMask &= (UInt32)DisableInterruptEnums.ClearExtFreqRefValidStatus;
                    InterruptClear = (UInt32)StatusBits.ExtFreqRefValidStatus;
                    InterruptEnableMask |= (UInt32)StatusBits.ExtFreqRefValid;
                    m_StatusReporter.SetExtFreqRefValid(false);
                    ExternalFrequencyValid = false;
                }
                else if ((SRQstatus & (UInt32)StatusBits.ExtFreqRefValid) != 0)
                {
                    InterruptEnableMask &= (UInt32)DisableInterruptEnums.ClearExtFreqRefValidStatus;
                    InterruptClear = (UInt32)StatusBits.ExtFreqRefValidStatus;
                    InterruptEnableMask |= (UInt32)StatusBits.ExtFreqRefNotValid;
                    m_StatusReporter.SetExtFreqRefValid(true);
                    ExternalFrequencyValid = true;
                }
            }
            //==============================================================
            else if ((SRQstatus & (UInt32)StatusBits.TimebaseDACUpdatedInterrupt) != 0)
            {
            // temporarily mask off interrupt
            InterruptEnableMask &= ~((UInt32)StatusBits.TimebaseDACUpdatedInterrupt);
            // The DAC-update interrupt is masked while the value is read. The shadow latch is read
            // first, and if the update-status latch shows further edges, Get rereads the register
            // into DacVal before the interrupt is cleared and rearmed.
            UInt32 DacVal = (UInt32)Ref10MHZTuneDacShadowLatch.Value;
            // if there are edges in the timebase update status, then reread the register
            if ((UInt32)TimebaseDACUpdateStatusLatch.Value != 0)
            {
              Ref10MHZTuneDacShadowLatch.Get(ref DacVal);
            }
            // clear the interrupt
            InterruptClear = ((uint)StatusBits.TimebaseDACUpdatedInterrupt);
            // enable again
            InterruptEnableMask |= ((uint)StatusBits.TimebaseDACUpdatedInterrupt);

            // The value is stored and reported only after the interrupt is rearmed.
            m_InternalTimebaseDacValue = DacVal;
            m_StatusReporter.SetTimebaseDacValue(DacVal);
            }
          else
          {
            // ..can't match any bits, so blow them away.
            InterruptClear = InterruptEnableMask;
            // Assigning the mask to itself runs the setter, which rewrites the enable register and
            // restores bit 0 after the clear.
            InterruptEnableMask = InterruptEnableMask;
          }
        }

        protected virtual void HandleDaughterBoardSRQ(UInt32 SRQstatus)
        {
            // Handles only the SecondLO lock pair. Both lock bits are cleared together through
            // LockStatus, and the opposite edge is rearmed as in HandleSRQ.
            m_SecondLOPerf.REFDB_SRQ_EnableLatch.Set(0);
            SRQstatus &= m_REFDB_SRQnMask;
            // Lock bits on this board pair with the main board's VCXO state to form the overall
            // lock status reported to m_StatusReporter.
            if ((SRQstatus & (UInt32)StatusBits_DaughterBoard.LockStatus) != 0)
            {
                if ((SRQstatus & (UInt32)StatusBits_DaughterBoard.SecondLOUnlocked) != 0)    // SecondLO loss of lock interrupt
                {
                    DaughterBoardInterruptEnableMask &= (UInt32)DisableInterruptEnums.ClearSecondLOInterrupt;
                    DaughterBoardInterruptClear = (UInt32)StatusBits_DaughterBoard.LockStatus;
                    DaughterBoardInterruptEnableMask |= (UInt32)StatusBits_DaughterBoard.SecondLOLocked;
                    m_StatusReporter.Set4800MHzSecondLOLockStatus(FrequencyReferenceLockStatus.SecondLOFailedToLock);
                    m_SecondLOLockStatus = false;
                }
                else if ((SRQstatus & (UInt32)StatusBits_DaughterBoard.SecondLOLocked) != 0)
                {
                    DaughterBoardInterruptEnableMask &= (UInt32)DisableInterruptEnums.ClearSecondLOInterrupt;
                    DaughterBoardInterruptClear = (UInt32)StatusBits_DaughterBoard.LockStatus;
                    DaughterBoardInterruptEnableMask |= (UInt32)StatusBits_DaughterBoard.SecondLOUnlocked;
                    m_StatusReporter.Set4800MHzSecondLOLockStatus(FrequencyReferenceLockStatus.SecondLOLock);
                    m_SecondLOLockStatus = true;
                }
                if (m_SecondLOLockStatus && m_VCXOLockStatus)
                {
                    m_StatusReporter.SetFreqRefLockStatus(FrequencyReferenceLockStatus.Lock);
                }
                else
                {
                    m_StatusReporter.SetFreqRefLockStatus(FrequencyReferenceLockStatus.FailedToLock);
                }
            }
            else
            {
                // ..can't match any bits, so blow them away.
                DaughterBoardInterruptClear = DaughterBoardInterruptEnableMask;
                // Self-assignment rewrites the daughter-board enable register through its setter.
                DaughterBoardInterruptEnableMask = DaughterBoardInterruptEnableMask;
            }
        }

        /// <summary>
        /// Sets the loop-gain DAC from three inputs: the target bandwidth, the ratio Tfreq = 100e6
        /// / phaseDetectorFreq, and the VCXO slope at either the nominal or the present tune
        /// voltage.
        /// </summary>
        protected virtual void Calculate100MHZPllGainSetting(double phaseDetectorFreq, bool setToNominalValue)
        {
            // 100MHz PLL, Loop Bandwidth,
            //      The PLLs are designed with 15 Hz bandwidth (Narrow BW)
            //      the loop filter is a series 75 ohm resistor and a 0.1 uf capacitor.
            //
            //      equivlant control voltage source resistance = 33333 Ohm.
            //

            double Tfreq = 100.0e6 / phaseDetectorFreq;

// Breaking the 100 MHz PLL into two stages necessitates less loop current,
// enabling a lower power design.
            m_Target100MHzLoopBW = 15.0;
            // Worked example with a 10 MHz phase detector (Tfreq 10) and the fallback slope 170.
            // Narrow gives 15 × 10 / (1.321 × 170) = 0.668, halved 0.334, divided by 1.237 gives
            // 0.270, and 256 × 0.270 / 1.270 = 54.4, written as 54. Wide uses 60 Hz and 4.715,
            // giving 0.283 and DAC 56.
            if (m_Ref100MHZPLLAmpMode == GenovaFrequencyReference.Vcxo100MHzPLLMode.WideLoopBW)
                m_Target100MHzLoopBW = 60.0;

            double LoopGain = m_Target100MHzLoopBW * Tfreq / (001.321 * DetermineSlopeAtTuneVoltage(setToNominalValue));
            LoopGain = LoopGain / 2.0; // Ref Board Only
            // Only WideLoopBW takes the wide divisor; XWideLoopBW and ManualTuning use the narrow
            // one and the 15 Hz target.
            if (m_Ref100MHZPLLAmpMode == GenovaFrequencyReference.Vcxo100MHzPLLMode.WideLoopBW)
            {
                LoopGain = LoopGain / 04.715;
            }
            else
            {
                LoopGain = LoopGain / 01.237;
            }

            // g / (g + 1) maps any positive gain below 1, so the DAC value stays under 256; gain 1
            // gives 128. The int cast truncates.
            double LoopGainDAC = ((256.0 * LoopGain) / (LoopGain + 1.0));     // Adjust for gain level aligned value.

            RefVcxo100MHzPLLLoopGainAlign = (int)LoopGainDAC;
        }

        protected virtual double DetermineSlopeAtTuneVoltage(bool setToNominalValue)
        {
            //      1. Calculate derivative at control voltage (1st derivative)

            int i = 1;
            double sum = 0.0;

            // The nominal point is 12.0; otherwise the present tune voltage held by the base is
            // used.
            double x = (setToNominalValue == true) ? 12.0 : Ref100MHZTuneVoltage;

            // Sums j × c[j] × x^(j−1) for j = 1 to 7, the derivative of the tuning polynomial, so
            // c[0] drops out. With c[1] = 100 and c[2] = 2 at x = 12, the sum is 100 + 2 × 2 × 12
            // = 148.
            for (int j = 1; j < m_TuningCurveCoefficients.Length; j++)
            {
                sum = sum + m_TuningCurveCoefficients[j] * i * Math.Pow(x, i - 1);
                i++;
            }
            // A zero slope or a zero tune voltage falls back to 170, which also covers
            // coefficients not yet loaded.
            if ((sum == 0.0) || (x == 0.0))
                return (170.0);

            return sum;
        }

        protected virtual void VCXOTuningCurveRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int Col = e.Index;
            double Value = e.Value;

            // Row index n updates coefficient n − 1, and index 0 is ignored. Any accepted update
            // schedules a gain recalculation.
            if (Col > 0)
            {
                m_NeedPllGainCalc = true;
                m_TuningCurveCoefficients[Col - 1] = Value;
            }
        }

        protected void VCXOLoopBandwidthRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int i = e.Index;
            double Value = e.Value;

            if (i > 0)
            {
                // Only a move of 0.1 or more requests recalculation: 5.0 to 5.25 does, 5.0 to 5.05
                // does not. The stored voltage is updated either way.
                if (Math.Abs(Value - RefVCXOTuneVoltage) >= 0.1)
                {
                    m_NeedPllGainCalc = true;
                }
                RefVCXOTuneVoltage = Value;
            }
        }

        /// <summary>
        /// Overridden with no body, so this event has no effect for this board. The DAC value
        /// arrives through ReferenceMainTimebase10MHzRowChanged instead.
        /// </summary>
        protected override void Timebase10MHzRowChanged(object sender, CalFileChangedEventArgs e)
        {
        }

        protected virtual void ReferenceMainTimebase10MHzRowChanged(object sender, CalFileChangedEventArgs e)
        {
            // Only row 1 (Timebase10MHzFreqDACIndex) is used, and the double is truncated to an
            // unsigned DAC code.
            if (e.Index == (int)EepromCalDataEnum.Timebase10MHzFreqDACIndex)
            {
                UInt32 DacVal = (UInt32)e.Value;
                InternalTimebaseDacValue = DacVal;
            }
        }

        // Hit with a whammy.
        protected void ReadPotsAdjust(BasicCalFile file)
        {
            // The file must carry exactly three rows: the date/time index and pot indices 1 and 2.
            // Any other index throws after the EEPROM reads.
            if ((file.Indices == null) || (file.Indices.Count != 3))
            {
                throw new Exception(string.Format("GenovaFrequencyReference::ReadPotsAdjust: {0}; DataTable count error", file.FileName));
            }
            PotsData potsData = new PotsData(RefPotsAdjustLatch);
            // Get MAIN_POTS region
            potsData.Read();
            // Get MAIN_VCXO_TANK_100MHZ region
            byte[] data = new byte[1];
            // The two pot values come from their own single-byte EEPROMs, not from the pots
            // region.
            Ref100MHZVCXOTankEeprom.Get(1, data, 0);
            potsData.RefLoCenterPot = data[0];
            // Get MAIN_ALC_300MHZ region
            Ref300MHZALCEeprom.Get(1, data, 0);
            potsData.LoMultAlcLevelPot = data[0];
            // The stored checksum is big-endian and is compared against a checksum over the
            // 12-byte buffer. A mismatch throws before the file is changed.
            if (System.Net.IPAddress.NetworkToHostOrder(potsData.CheckSum) != potsData.ComputeFullChecksum())
            {
                throw new Exception(string.Format("GenovaFrequencyReference::ReadPotsAdjust: {0} Checksum failure", RefPotsAdjustLatch.Name));
            }
            // Write POTS data to cal file
            foreach (int i in file.Indices)
            {
                switch (i)
                {
                    case (int)CalFileIndices.DateTimeIndex:
                        file[i] = EepromConverter.ConvertEepromDataToCalData(potsData.DateTime);
                        break;
                    case (int)EepromCalDataEnum.RefLOCenteringPotIndex:
                        file[i] = (double)potsData.RefLoCenterPot;
                        break;
                    case (int)EepromCalDataEnum.LOMultALCLevelPotIndex:
                        file[i] = (double)potsData.LoMultAlcLevelPot;
                        break;
                    default:
                        throw new Exception(string.Format("GenovaFrequencyReference::ReadPotsAdjust: {0}; DataTable overflow", file.FileName));
                }
            }
        }

        // Hit another whammy.
        protected void WritePotsAdjust(BasicCalFile file)
        {
            if ((file.Indices == null) || (file.Indices.Count != 3))
            {
                throw new Exception(string.Format("GenovaFrequencyReference::WritePotsAdjust: {0}; DataTable count error", file.FileName));
            }
            // Starts from an empty pot object and fills it from the file rows. The checksum is
            // then computed over the full buffer and stored in network order.
            PotsData potsData = new PotsData(RefPotsAdjustLatch);
            double val;
            foreach (int i in file.Indices)
            {
                val = file[i];
                switch (i)
                {
                    case (int)CalFileIndices.DateTimeIndex:
                        potsData.DateTime = (ulong)EepromConverter.ConvertCalDataToEepromData(val, EepromConverter.EepromDataType.UInt64);
                        break;
                    case (int)EepromCalDataEnum.RefLOCenteringPotIndex:
                        potsData.RefLoCenterPot = (byte)val;
                        break;
                    case (int)EepromCalDataEnum.LOMultALCLevelPotIndex:
                        potsData.LoMultAlcLevelPot = (byte)val;
                        break;
                    default:
                        throw new Exception(string.Format("GenovaFrequencyReference::WritePotsAdjust: {0}; DataTable overflow", file.FileName));
                }
            }
            potsData.CheckSum = System.Net.IPAddress.HostToNetworkOrder(potsData.ComputeFullChecksum());
            // The pot EEPROMs are written before the pots region that carries the checksum.
            Ref100MHZVCXOTankEeprom.Set(1, new byte[] { potsData.RefLoCenterPot }, 0);
            Ref300MHZALCEeprom.Set(1, new byte[] { potsData.LoMultAlcLevelPot }, 0);
            potsData.Write();
        }

        private int ReadDigitalPotEEPROM(int digPotSelection)
        {
            byte[] data = new byte[1];
            // An unrecognised selection reads nothing and returns 0 from the fresh buffer.
            switch (digPotSelection)
            {
                case GenovaFrequencyReference.LO100MHZCENTERPOTVALUE:
                    Ref100MHZVCXOTankEeprom.Get(1, data, 0);
                    break;
                case GenovaFrequencyReference.ALC300MHZPOTVALUE:
                    Ref300MHZALCEeprom.Get(1, data, 0);
                    break;
                default:
                    break;
            }
            return (int)data[0];
        }

        public override void ReadCalFile(int fileN, BasicCalFile file)
        {
            // Dispatches by file number. Unsupported numbers are traced at Information level and
            // otherwise ignored, with no exception.
            switch (fileN)
            {
                case (int)EepromCalDataEnum.TimebaseFreqFileNum:
                    Read10MHzFreqDACAdjust(file);
                    break;
                case (int)EepromCalDataEnum.PotsAdjustFileNum:
                    ReadPotsAdjust(file);
                    break;
                case (int)EepromCalDataEnum.FaultDetectiveFileNum:
                    ReadFaultDetectiveData(file, RefFaultDetLatch);
                    break;
                default:
                    PhysicsTrace.Trace(TraceEventType.Information,
                        string.Format("GenovaFrequencyReference::ReadCalFile: File number {0} not supported",
                        fileN));
                    break;
            }
        }

        public override void WriteCalFile(int fileN, BasicCalFile file)
        {
            // Same dispatch as ReadCalFile, writing instead of reading; unsupported numbers are
            // only traced.
            switch (fileN)
            {
                case (int)EepromCalDataEnum.TimebaseFreqFileNum:
                    Write10MHzFreqDACAdjust(file);
                    break;
                case (int)EepromCalDataEnum.PotsAdjustFileNum:
                    WritePotsAdjust(file);
                    break;
                case (int)EepromCalDataEnum.FaultDetectiveFileNum:
                    WriteFaultDetectiveData(file, RefFaultDetLatch);
                    break;
                default:
                    PhysicsTrace.Trace(TraceEventType.Information,
                        string.Format("GenovaFrequencyReference::WriteCalFile: File number {0} not supported",
                        fileN));
                    break;
            }
        }
        #endregion
        #region Private  Methods
        #endregion
    }
}
