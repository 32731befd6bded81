/*
 * Drives the gate trigger hardware of the signal-acquisition path by writing a large set of
 * latches and by configuring peer trigger objects it looks up at bind time. Bind resolves the
 * peers and latches and, on real hardware, opens an I/O session; Init then resets the gate and
 * checks that gate sync and CPU arming are supported. For each measurement, SetupGate (with
 * SetGateSource and FinishGateSetup) turns a SacqGateConfig into latch values and records the
 * chosen mode in m_GateMode. EnableGate then writes that mode and starts triggering, and
 * VerifyGateEnd waits through the session for the gate-stop interrupt. Cached holdoff, recovery
 * and mode fields let repeated setups skip unchanged writes, and ShutdownGate stops the gate and
 * releases any shared wideband trigger line it holds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using NativeWrapper;
using Agilent.Physics;
using Agilent.Physics.Timing;
using Agilent.Common.PhysSync;

namespace HADS.SigAcq
{
    /// <summary>
    /// This driver model contains functionality associated with gating
    /// </summary>
	public class ToronadoGate : LogicalMeasHW
	{
        /// <summary>
        /// Holdoff used by trig avg detectors to suppress 1st micro FFT
        /// </summary>
        public Latch ml_HoldSuppress;

        /// <summary>
        /// Disables the ANDing of the 1-0 transition to validate A-D data, bypassing the push validator circuit
        /// </summary>
        public Latch ml_GateNegInf;

        /// <summary>
        /// Set to 1 in the TG-state, RF preselector step and clear-detectors paths of CPU gating,
        /// and to 0 at the start of every SetupGate and in other CPU gates; most of those writes
        /// first check it for null and Bound.
        /// </summary>
        public Latch ml_ClearDetBtwnGates;

        /// <summary>
        /// Optional latch: Bind and SetupGate touch it only when it is non-null, and it is set to 1
        /// only together with ml_ClearDetBtwnGates when detectors are cleared between gates.
        /// </summary>
        public Latch ml_AvgLatchBypass;

        /// <summary>
        /// Latch used to set IF trigger mode
        /// </summary>
        public Latch ml_PreVbwTrigMode;

        /// <summary>
        /// average det channel gate enable 1-0
        /// </summary>
        public Latch ml_bvwCtl_vbwGateEn0;
        /// <summary>
        /// average det channel gate enable 1-1
        /// </summary>
        public Latch ml_bvwCtl_vbwGateEn1;

        /// <summary>
        /// average det channel gate enable 2-0
        /// </summary>
        public Latch ml_bvwCtl_vbwGateEn0_2;
        /// <summary>
        /// average det channel gate enable 2-1
        /// </summary>
        public Latch ml_bvwCtl_vbwGateEn1_2;

        /// <summary>
        /// digital downconvert gate enable 1
        /// </summary>
        public Latch ml_GatedVidDetEn;
        /// <summary>
        /// digital downconvert gate enable 2
        /// </summary>
        public Latch ml_GatedVidDetEn_2;

        /// <summary>
        /// Gate control latch - 1=Cpu, 2=State, 3=Trigger
        /// </summary>
        public Latch ml_GateControl;

        /// <summary>
        /// Gate trigger source latch - 0=Mag, 1=Aux, 2=Frame, 3=Ext
        /// </summary>
        public Latch ml_GateTrigMux;

        /// <summary>
        /// Alternating gate trigger source latch - 0=Mag, 1=Aux, 2=Frame, 3=Ext
        /// </summary>
        public Latch ml_GateTrigMux2;

        /// <summary>
        /// Enable alternating gate trigger (1) or single gate trigger (0)
        /// </summary>
        public Latch ml_GateAltTrig;

        /// <summary>
        /// True: invert FSM state sense bit, False: normal state sense bit
        /// </summary>
        public Latch ml_GateTrigInvert;

        /// <summary>
        /// Gate trigger mode latch
        /// 0: Gate off
        /// 1: Edge trigger with independent arming
        /// 2: State/edge trigger
        /// </summary>
        public Latch ml_GateTrigMode;

        /// <summary>
        /// Event holdoff count
        /// </summary>
        public Latch ml_GateEventHoldoff;

        /// <summary>
        /// Enable level sensitive gating (a 1 only gate at a time), no extra trigger signal needed.
        /// 0: 1-0 edge triggered
        /// 1: Level sensitive triggered (i.e. respond to the level of the state variable)
        /// </summary>
        public Latch ml_GateLevel;

        /// <summary>
        /// Sweep trigger after gate trigger allowing only one sweep per gate
        /// </summary>
        public Latch ml_GateTrigWithSweep;

        /// <summary>
        /// Enable gate the trigger system
        /// </summary>
        public Latch ml_GateTrigEnable;

        /// <summary>
        /// Synchronously stop the gate state machine
        /// </summary>
        public Latch ml_GateCpuStop;

        /// <summary>
        /// Fast Gate Control latch - 1=Disable, 0=Enable
        /// </summary>
        public Latch ml_GateSyncEn;
        
        /// <summary>
        /// Generate a CPU triggering signal used for CPU gating
        /// </summary>
        public Latch ml_GateCpuTrig;

        /// <summary>
        /// Select arming signal 0=Mag, 1=Aux, 2=Frame, 3=Ext
        /// </summary>
        public Latch ml_GateArmMux;

        /// <summary>
        /// True: invert arming signal, False: normal arming signal
        /// </summary>
        public Latch ml_GateArmInvert;

        /// <summary>
        /// 1: Force the arm signal to be true
        /// 0: Don't force it (normal)
        /// </summary>
        public Latch ml_GateArmCpuEnable;

        /// <summary>
        /// 1: Force the arming signal on (assert)
        /// 0: Disarm
        /// </summary>
        public Latch ml_GateArmCpuRdy;
        
        /// <summary>
        /// 1:Qualify arming signal
        /// 0:Don't Qualify the arming signal
        /// </summary>
        public Latch ml_GateEnableQualified;

        /// <summary>
        /// Select qualifying signal 0=Mag, 1=Aux, 2=Frame, 3=None
        /// </summary>
        public Latch ml_GateQualifyMux;

        /// <summary>
        /// A 1 bit indicates that the coresponding bit should be masked, 
        /// a 0 that the signal is considered a gate (ring glitch)
        /// </summary>
        public Latch ml_GateMaskHi;

        /// <summary>
        /// 0: Don't enable the gate glitch mask
        /// 1: Enable the gate glitch mask
        /// </summary>
        public Latch ml_GateMaskHiEnable;

        /// <summary>
        /// A 1 bit indicates that the coresponding bit should be masked, 
        /// a 0 that the signal is considered a gate (ring glitch)
        /// </summary>
        public Latch ml_GateMaskLo;

        /// <summary>
        /// 0: Don't enable the gate glitch mask
        /// 1: Enable the gate glitch mask
        /// </summary>
        public Latch ml_GateMaskLoEnable;

        /// <summary>
        /// Event count for Mag, Phase, and Freq trigger signal generation
        /// </summary>
        public Latch ml_GateEventCount;

        /// <summary>
        /// Gate trigger holdoff period
        /// </summary>
        public Latch ml_GateHoldoff;

        /// <summary>
        /// Gate trigger recovery period - held valid until next gate
        /// </summary>
        public Latch ml_GateRecovery;

        /// <summary>
        /// Recovery time for the second (alternating) trigger signal
        /// </summary>
        public Latch ml_GateRecovery2;

        /// <summary>
        /// 0: Recovery source is the gate source
        /// 1: Recovery source is the alternating gate source
        /// </summary>
        public Latch ml_GateAltRecovery;

        /// <summary>
        /// Alternating gate trigger stretch (prevents breaking the alternating gates accidently
        /// when the external trigger is mistakenly triggered).
        /// Only applies to alternating gate sources 1 (Magnitude) and 2 (Period)
        /// </summary>
        public Latch ml_GateAltTrigStretch;

        /// <summary>
        /// Hold the final gate trigger until now+Recovery time has passed
        /// </summary>
        public Latch ml_GateRecoveryStretch;

        /// <summary>
        /// Delay between trigger and measurement
        /// </summary>
        public Latch ml_GateDelay;

        /// <summary>
        /// Length of gate
        /// </summary>
        public Latch ml_GateLength;

        /// <summary>
        /// Index for list entries
        /// </summary>
        public Latch ml_GateListAddress;

        /// <summary>
        /// The number of valid list entries - if LESS THAN 2, use no list
        /// </summary>
        public Latch ml_GateListLength;

        /// <summary>
        /// The gate length for the list entry at address
        /// </summary>
        public Latch ml_GateListValue;

        /// <summary>
        /// Controls whether the list wraps at end
        /// 0: The list continues with the first entry after reaching the end
        /// 1: The list stays in the last state after reaching the end (ListLength times)
        /// </summary>
        public Latch ml_GateListEndRepeat;

        /// <summary>
        /// Gate trigger status for cpu gated captures - 1 armed, 0 off
        /// </summary>
        public Latch ml_GateArmStatus;

        /// <summary>
        /// Sweep while gated
        /// </summary>
        public Latch ml_SweepGateSweep;

        /// <summary>
        /// Sweep on trigger, off gate
        /// </summary>
        public Latch ml_SweepTrgWGate;

        /// <summary>
        /// Frame Trigger Enable
        /// </summary>
        public Latch ml_FrameSyncEnable;

        /// <summary>
        /// If frame period trigger is used, this is set to the integral part (number of samples) of the period
        /// </summary>
        public Latch ml_FrameLength;

        /// <summary>
        /// Sixteen-bit fractional part of the frame period in samples, paired with ml_FrameLength;
        /// SetGateSource scales the fraction by 0x10000, so a quarter sample is written as 16384.
        /// </summary>
        public Latch ml_FrameFraction;

        /// <summary>
        /// Holdoff events when ground (high-to-low or low-to-low transition) i.e. NOT a rising or falling edge trig
        /// </summary>
        public Latch ml_MagTrgHiLvl;
        /// <summary>
        /// Lower magnitude threshold, the partner of ml_MagTrgHiLvl; EnableGate writes the pair for
        /// video and trigger-synced frame gates when the trigger data is log magnitude or the zero
        /// TrigData value.
        /// </summary>
        public Latch ml_MagTrgLoLvl;
        /// <summary>
        /// Aux comparator thresholds, written by EnableGate instead of the magnitude pair for every
        /// other trigger data type.
        /// </summary>
        public Latch ml_AuxTrgHiLvl;
        public Latch ml_AuxTrgLoLvl;

        /// <summary>
        /// IQ gate enable bit - for IQ measurement FSM
        /// </summary>
        public Latch ml_IQGateEn;

        /// <summary>
        /// For threshold trigger on recovery edge or Tracking Gen Mode
        /// </summary>
        public Latch ml_GateRecoveryEdgeEn;
        /// <summary>
        /// Polarity and select for the recovery edge; only the TG-state path with an external
        /// trigger writes them, together with enabling ml_GateRecoveryEdgeEn.
        /// </summary>
        public Latch ml_GateRecoveryEdgePol;
        public Latch ml_GateRecoveryEdgeSel;

        /// <summary>
        /// Interrupt and trigger out enable register - controls whether interrupts get generated and a trigger
        /// is out on either the nsweepstop interrupt or trigger out (BNC 3) for every bucket (nsweepstop reg value
        /// = 1) or just the last bucket (nsweepstop reg value = nbuckets - 1) or completely disabled (nsweepstop
        /// reg value = 0).
        /// </summary>
        public Latch ml_IntSwpTrigOutEnCntr;

        /// <summary>
        /// Device path for the gate driver; Bind appends HardwareSuffix to it before opening the
        /// session.
        /// </summary>
        public string DriverName;

        /// <summary>
        /// Hardware-manager name Bind uses to find the DifTrigger peer; the other peers are looked
        /// up under fixed names.
        /// </summary>
        public string DifTriggerName;
        /// <summary>
        /// Peer objects resolved in Bind with 'as' casts, so each is null when its name is missing
        /// or maps to another type.
        /// </summary>
        private DifTrigger m_DifTrigger;
        private ToronadoTrigger m_ToronadoTrigger;
        private SABurstCarrierTrigger m_BurstCarrierTrigger;
        private ToronadoDigitalIf m_ToronadoDigitalIf;
        /// <summary>
        /// Optional; consulted only in SetupGate's Disable case to decide whether to clear the
        /// hold-suppress latch.
        /// </summary>
        private ToronadoAnalogDemodControl m_ToronadoAnalogDemod;

        /// <summary>
        /// Wideband RF burst trigger state: the burst trigger and IF mux route peers, the shared
        /// card-cage line manager, the line currently held, and whether a wideband burst trigger is
        /// owned by this object or by the T2Trigger it shares with.
        /// </summary>
        private RFBurstTrigger m_WBBurstTrigger = null;
        private IFMuxSignalRoute m_IFMuxSignalRoute = null;
        private SharedTriggerManager m_SharedTrigMgr = null;
        private SharedCardCageTrigger m_WBBurstTrigLine;
        private bool m_IsWBBurstTrig = false;

        /// <summary>
        /// Driver session opened by Bind on real hardware. It stays null in simulation, which makes
        /// ValidHardware false and lets VerifyInterruptBit return true without waiting.
        /// </summary>
        private NativeWrapper.IOSession m_GateSession = null;

        /// <summary>
        /// Capability flags set by Init. CPU gating needs m_GateSyncSupported and software gate
        /// control needs m_GateArmCpuSupported; without them SetupGate disables the gate and
        /// returns false.
        /// </summary>
        private bool m_GateSyncSupported = false;
        private bool m_GateArmCpuSupported = false;
        /// <summary>
        /// Set by SetGateSource when a frame-sync mode is configured, after which EnableGate writes
        /// ml_FrameSyncEnable. Only Init and the frame case with no sync mode clear it.
        /// </summary>
        private bool m_FrameSyncEnabled = false;

        /// <summary>
        /// Glitch masks in samples computed by SetGateSource and applied by FinishGateSetup; a zero
        /// value disables that mask.
        /// </summary>
        private uint m_GateMaskHi = 0;
        private uint m_GateMaskLo = 0;
        /// <summary>
        /// Last holdoff and recovery counts written to hardware. SetupGate compares new values
        /// against them and writes a latch only when the value changes; Init zeroes the holdoff and
        /// first recovery values together with their latches.
        /// </summary>
        private uint m_GateHoldoff = 0;
        private uint m_GateRecovery = 0;
        private uint m_GateRecovery2 = 0;

        /// <summary>
        /// Which port to be used for external gate trigger signal (ExtTrig1, ExtTrig2, Backplane)
        /// </summary>
        private UInt16 m_ExtGateTrigMux = 0;
        /// <summary>
        /// Mode chosen by SetupGate (Disarmed, EdgeTrigger or StateTrigger) and the mode last
        /// applied by EnableGate. When they differ, EnableGate first writes 0 to ml_GateTrigMode,
        /// and clearing m_LastGateMode forces that pass through 0 on the next enable.
        /// </summary>
        private UInt32 m_GateMode = 0;
        private UInt32 m_LastGateMode = 0;

        #region Gate Control Constants
        /// <summary>
        /// Latch codes used by this class. Some names share a value (FreeRun and AlwaysArmed are
        /// both 5; LineTrigGlitchCount and IntGateStop are both 8), and codes from different groups
        /// overlap, so each is only meaningful for the latch it is written to.
        /// </summary>
        private class GateConsts
        {
            public const uint Disarmed = 0;
            public const uint EdgeTrigger = 1;
            public const uint StateTrigger = 2;
            public const uint DelayedTrigger = 3;
            /// <summary>
            /// Pre-VBW trigger routing codes written to ml_PreVbwTrigMode, both directly and
            /// through the frame-sync trigger mode.
            /// </summary>
            public const uint AdcToMag = 0;
            public const uint LogMagToMag_PhaseToAux = 1;
            public const uint LogMagToMag_FreqToAux = 2;
            public const uint LogMagToMag_VideoToAux = 3;
            /// <summary>
            /// Source codes for ml_GateTrigMux and ml_GateTrigMux2; Disabled (15) switches the mux
            /// off.
            /// </summary>
            public const uint MagTrig = 0;
            public const uint AuxTrig = 1;
            public const uint FrameTrig = 2;
            public const uint ExtTrig = 3;
            public const uint ASG = 4;
            public const uint FreeRun = 5;
            public const uint AlwaysArmed = 5;
            public const uint TVTrigger = 6;
            public const uint Disabled = 15;
            /// <summary>
            /// External gate selections; ExtGateArm + 2 is the arm-mux code that SetupGate writes
            /// in its TG-state and RF preselector paths.
            /// </summary>
            public const uint ExtGateTrigger = 0;
            public const uint ExtGateArm = 1;
            public const uint ExtSweepTrigger = 2;
            public const uint ExtSweepArm = 3;
            public const uint SweepOn = 4;
            public const uint LineTrigGlitchCount = 8;
            public const uint IntGateStop = 8;
            /// <summary>
            /// Revision values quoted in Init's error messages.
            /// </summary>
            public const uint GateSyncToronadoRev = 0x3502;
            public const uint GateArmCpuToronadoRev = 0x350A;

            /// <summary>
            /// Clamps for counts derived from seconds times the sample clock rate: the largest
            /// 24-bit and 32-bit unsigned values. MaxGateLength also caps the frame period in
            /// SetGateSource.
            /// </summary>
            public const uint MaxGateLength = 16777215;
            public const uint MaxGateHoldoff = 16777215;
            public const uint MaxGateDelay = 4294967295;
            public const uint MaxGateRecovery = 16777215;
        }
        #endregion

        #region Class Attributes
        /// <summary>
        /// Constructor 
        /// </summary>
        public ToronadoGate()
		{
            // Peers stay null until Bind resolves them.
            m_DifTrigger = null;
            m_ToronadoTrigger = null;
            m_BurstCarrierTrigger = null;
            m_ToronadoDigitalIf = null;
       }
        ~ToronadoGate()
        {
            if (null != m_GateSession)
            {
                // The session is disposed here only if Bind opened one.
                m_GateSession.Dispose();
            }
        }
        #endregion

        #region physics driver standard API

        /// <summary>
        /// Indicates whether this object has a valid handle to the trigger driver.
        /// </summary>
        public bool ValidHardware
        {
            // False before Bind and whenever Bind ran in simulation, since the session is only
            // opened for real hardware.
            get { return (null != m_GateSession) ? true : false ; }
        }
        /// <summary>
        /// Bind this physics object to hardware
        /// </summary>
        /// <param name="hwMgr"></param>
        public override void Bind(HardwareManager hwMgr)
        {
            
            //
            // Get pointers to the other measurment hardware that we may need
            //
            m_DifTrigger = hwMgr.GetHardware(DifTriggerName) as DifTrigger;
            // Fixed-name lookups; any of these can be null, and later code checks some of them
            // before use.
            m_ToronadoTrigger = hwMgr.GetHardware("ToronadoTrigger") as ToronadoTrigger;
            m_BurstCarrierTrigger = hwMgr.GetHardware("BurstCarrierTrigger") as SABurstCarrierTrigger;
            m_ToronadoDigitalIf = hwMgr.GetHardware("ToronadoDigitalIf") as ToronadoDigitalIf;
            m_ToronadoAnalogDemod = hwMgr.GetHardware("ToronadoAnalogDemodControl") as ToronadoAnalogDemodControl;
            m_WBBurstTrigger = hwMgr.GetHardware("RFBurstTrigger") as RFBurstTrigger;
            m_IFMuxSignalRoute = hwMgr.GetHardware("IFMuxSignalRoute") as IFMuxSignalRoute;
            // Process-wide shared trigger manager used to request and release wideband card-cage
            // lines.
            m_SharedTrigMgr = SharedTriggerManager.Instance;
            //
            // Bind to any latches
            //
            ml_PreVbwTrigMode.Bind(hwMgr);
            ml_bvwCtl_vbwGateEn0.Bind(hwMgr);
            ml_bvwCtl_vbwGateEn1.Bind(hwMgr);

            ml_bvwCtl_vbwGateEn0_2.Bind(hwMgr);
            ml_bvwCtl_vbwGateEn1_2.Bind(hwMgr);

            ml_GatedVidDetEn.Bind(hwMgr);
            ml_GatedVidDetEn_2.Bind(hwMgr);

            ml_GateControl.Bind(hwMgr);
            ml_GateTrigMux.Bind(hwMgr);
            ml_GateTrigMux2.Bind(hwMgr);
            ml_GateAltTrig.Bind(hwMgr);
            ml_GateTrigInvert.Bind(hwMgr);
            ml_GateTrigMode.Bind(hwMgr);
            ml_GateEventHoldoff.Bind(hwMgr);
            ml_GateLevel.Bind(hwMgr);
            ml_GateTrigWithSweep.Bind(hwMgr);
            ml_GateTrigEnable.Bind(hwMgr);
            ml_GateCpuStop.Bind(hwMgr);
            ml_GateCpuTrig.Bind(hwMgr);
            ml_GateSyncEn.Bind(hwMgr);

            ml_GateArmMux.Bind(hwMgr);
            ml_GateArmInvert.Bind(hwMgr);
            ml_GateArmCpuEnable.Bind(hwMgr);
            ml_GateArmCpuRdy.Bind(hwMgr);

            ml_GateEnableQualified.Bind(hwMgr);
            ml_GateQualifyMux.Bind(hwMgr);
            ml_GateMaskHi.Bind(hwMgr);
            ml_GateMaskHiEnable.Bind(hwMgr);
            ml_GateMaskLo.Bind(hwMgr);
            ml_GateMaskLoEnable.Bind(hwMgr);
            ml_GateEventCount.Bind(hwMgr);
            ml_GateHoldoff.Bind(hwMgr);
            ml_GateRecovery.Bind(hwMgr);
            ml_GateRecovery2.Bind(hwMgr);
            ml_GateAltRecovery.Bind(hwMgr);
            ml_GateRecoveryStretch.Bind(hwMgr);
            ml_GateAltTrigStretch.Bind(hwMgr);
            ml_GateDelay.Bind(hwMgr);
            ml_GateLength.Bind(hwMgr);
            ml_GateArmStatus.Bind(hwMgr);
            ml_SweepGateSweep.Bind(hwMgr);
            ml_SweepTrgWGate.Bind(hwMgr);
            ml_FrameSyncEnable.Bind(hwMgr);
            ml_FrameLength.Bind(hwMgr);
            ml_FrameFraction.Bind(hwMgr);
            ml_GateNegInf.Bind(hwMgr);
            ml_HoldSuppress.Bind(hwMgr);
            ml_ClearDetBtwnGates.Bind(hwMgr);
            if (ml_AvgLatchBypass != null)
            {
                ml_AvgLatchBypass.Bind(hwMgr);
            }
            ml_GateListAddress.Bind(hwMgr);
            ml_GateListLength.Bind(hwMgr);
            ml_GateListValue.Bind(hwMgr);
            ml_GateListEndRepeat.Bind(hwMgr);
            ml_IQGateEn.Bind(hwMgr);
            ml_GateRecoveryEdgeEn.Bind(hwMgr);
            ml_GateRecoveryEdgePol.Bind(hwMgr);
            ml_GateRecoveryEdgeSel.Bind(hwMgr);
            ml_IntSwpTrigOutEnCntr.Bind(hwMgr);
            
            //
            // OPen the driver if required
            //
            m_GateSession = null;
            // The suffix is appended in place, so DriverName holds the full device path after
            // Bind.
            DriverName += HardwareSuffix;
            if (!SimulatedHardware)
            {
                // Opened with shared read and write access.
                m_GateSession = new IOSession(DriverName, FileAccess.ReadWrite, FileShare.ReadWrite, true);
                if (null == m_GateSession)
                {
                    throw new System.Exception( "Unable to open trigger device driver with path:" + DriverName);
                }
                // The peer checks run only on real hardware, so simulation tolerates missing
                // peers.
                if (null == m_DifTrigger || null == m_ToronadoTrigger || null == m_BurstCarrierTrigger )
                {
                    throw new System.Exception("Unable to access associated LogicalMeasHW objects");
                }
            }
        }

        /// <summary>
        /// Initialize this object
        /// Set the pin straps appropriately
        /// </summary>
        public override void Init()
		{
            // ShutdownGate stops the state machine and clears the enables first. Holdoff, recovery
            // and mode are then written to their latches together with their caches, so later
            // change checks in SetupGate and EnableGate compare against the actual hardware state.
            ShutdownGate();
            m_FrameSyncEnabled = false;
            m_GateRecovery = 0;
            ml_GateRecovery.Set(m_GateRecovery);
            
            m_GateHoldoff = 0;
            ml_GateHoldoff.Set(m_GateHoldoff);
            
            m_GateMode = m_LastGateMode = 0;
            ml_GateTrigMode.Set(m_GateMode);
            // Written 0, which the field comment lists as Enable.
            ml_GateSyncEn.Set(0);
            // Both flags are set whenever the digital IF peer has been found, so the two checks
            // below throw only when the flags are still false.
            if (m_ToronadoDigitalIf != null)
            {
                UInt16 ToronadoRev = m_ToronadoDigitalIf.ControlCodeVersion;
                m_GateSyncSupported = true;
                m_GateArmCpuSupported = true;
            }
            if (!m_GateSyncSupported)
            {
                UInt16 requiredRev = (UInt16) GateConsts.GateSyncToronadoRev;
                string msg = string.Format("Gated LO Not Supported: Incorrect DIF FPGA. Required version = 0x{0,4:X}; Current version = 0x{1,4:X}", requiredRev, m_ToronadoDigitalIf.ControlCodeVersion);
                throw new System.Exception(msg);
            }
            
            if (!m_GateArmCpuSupported)
            {
                UInt16 requiredRev = (UInt16)GateConsts.GateArmCpuToronadoRev;
                string msg = string.Format("Software Gated LO Not Supported: Incorrect DIF FPGA. Required version = 0x{0,4:X}; Current version = 0x{1,4:X}", requiredRev, m_ToronadoDigitalIf.ControlCodeVersion);
                throw new System.Exception(msg);
            }
		}

        /// <summary>
		/// Set the state of the gate
		/// <code>
		///	Gate Control:
		/// GateEnable   - MTQ_TRIGGER               - 1=Physics is controlling the gate, 0=Don't mess with the gate
		/// GateArmed    - SPR_CPU_GATE_ARM_QUAL     - 1=Gate has been armed, 0= Gate is disarmed
		/// GateArmCpu   - CPUGATE_ARM_SIGN_EN_cpu   - 1=TV Triggering,       0=Normal (ToronadoRegs3b_4b.h)
		/// GateType     - T_G_CNTL                  - 1=Edge,               2=State
		/// GateTrigMux  - MSB_GATE_TRIG_MUX         - 0=Mag,1=Aux,2=Frame,3=Ext
		/// GateDelay    - T_GATE_DLY                - In Samples
		/// GateLength   - CPU_GATE_LENGTH           - In Samples
		/// GateHoldoff  - SPR_TRIGGER_HOLD
		/// GatePolarity - GATE_TRIG_INV_cpu	     - 0=Normal,1=Invert State Sense
		/// GateSweep    - SPR_TRG_WO_GATE_N1        - 1=Timer no longer free runs wait for gate
		/// EdgeDelay    - TRIGGER_EVENT_COUNT
		/// </code>
		/// <param name="gate">The gate configuration</param>  
		/// </summary>
		public bool SetupGate(SacqGateConfig gate)
		{
            // These locals collect values that are written after the method switch: arm qualifier,
            // arm inversion and arm mux go to the DifTrigger peer, and holdoff and recovery go
            // through the change cache. Paths that do not set them leave them at 0, so a disabled
            // or failed setup writes zero arm selections and zero holdoff.
            bool ret = true;

            UInt32 GateRecovery = 0;
            UInt32 GateRecovery2 = 0;
            UInt32 GateHoldoff = 0;
            UInt16 QualifierMux = 0;
            byte ArmInvert = 0;
            UInt16 ArmMux = 0;

            // Reset on every setup. SetGateSource or the TG-state path chooses the external port,
            // and 0 is sent to the DifTrigger when neither does.
            m_ExtGateTrigMux = 0;
            // Gate length in samples, rounded up. For example, 2.5 µs at a 100 MHz sample clock
            // gives 250, and 2.501 µs gives ceil(250.1) = 251. A gate list or a level-sensitive
            // gate may replace this value before it is written at the end.
            UInt32 GateLength = (UInt32)Math.Ceiling(gate.GateDuration * ToronadoDigitalIf.SampleClockRate);

            // Quiesces the gate before reprogramming: recovery edge and trigger-out counting go
            // off, the trigger is disabled, and ml_GateCpuStop is pulsed high then low, so the
            // state machine is stopped once and then released.
            ml_GateRecoveryEdgeEn.Set(0);
            ml_IntSwpTrigOutEnCntr.Set(0);
            ml_GateTrigEnable.Set(0);
            ml_GateCpuStop.Set(1);
            ml_GateCpuStop.Set(0);
            ml_ClearDetBtwnGates.Set(0);
            if ( ml_AvgLatchBypass != null)
            {
                ml_AvgLatchBypass.Set(0);
            }

            // A list is loaded only when GateDurationsSec is non-empty, but the entries and count
            // come from GateDurationsCount. Entry 0 gets one extra sample, plus six for TG state
            // or one for RF preselector step mode: counts {100, 200} with TG state load 107 and
            // 200 with a list length of 2. After the loop GateLength holds the last entry. A
            // one-entry list writes length 1, which the length latch's comment treats as no list.
            if (gate.GateDurationsSec != null && gate.GateDurationsSec.Length.Equals(0) == false)
            {
                for (int i = 0; i < gate.GateDurationsCount.Length; i++)
                {
                    GateLength = gate.GateDurationsCount[i];
                    if (i.Equals(0))
                    {
                        GateLength = GateLength + 1;
                        if (gate.TGState)
                        {
                            GateLength = GateLength + 6;    // add the state action time
                        }
                        else if (gate.RFPreselStepMode)
                        {
                            GateLength = GateLength + 1; // RFPreselector Settling Time
                        }
                    }
                    ml_GateListAddress.Set(i);
                    ml_GateListValue.Set(GateLength);
                }
                ml_GateListLength.Set(gate.GateDurationsCount.Length);
                // For TG state and preselector stepping, the list holds its last entry once it is
                // used up; in every other case it wraps to the first entry.
                if (gate.TGState || gate.RFPreselStepMode)
                {
                    ml_GateListEndRepeat.Set(1);
                }
                else
                {
                    ml_GateListEndRepeat.Set(0);
                }
            }
            else
            {
                // Zero list length disables list gating, so the single GateLength applies.
                ml_GateListLength.Set(0);
            }

            // Each method case sets m_GateMode and its own latches. The shared writes after the
            // switch run for every case, including those that break out early.
            switch (gate.GateMethod)
            {
				case GateMethod.CPU:
                    // CPU gating requires the gate sync support found by Init; without it the gate
                    // is disabled and false is returned.
                    if (m_GateSyncSupported)
                    {
                        // With alternating sources, SetGateSource runs first for GateSource2 and
                        // then for the primary source restored from tempSource. The second call
                        // overwrites whatever both calls set, such as ml_GateTrigMux and the
                        // glitch masks. Settings made only by the first call stay in effect, such
                        // as an external trigger level, or the external port number when the
                        // primary source sets none.
                        if (gate.AlternatingGateSource)     // swap gate settings if sweep index is odd
                        {
						GateSource tempSource = gate.GateSource;
						gate.GateSource = gate.GateSource2;
						SetGateSource(gate);
						gate.GateSource = tempSource;
                        }
                        SetGateSource(gate);
                        // Recovery counts are rounded up to samples and clamped to the 24-bit
                        // maximum; each is written after the switch only if it differs from the
                        // cached value.
                        GateRecovery = (uint)Math.Ceiling(gate.GateRecovery * ToronadoDigitalIf.SampleClockRate);
                        if (GateConsts.MaxGateRecovery < GateRecovery)
                        {
                            GateRecovery = GateConsts.MaxGateRecovery;
                        }
                        GateRecovery2 = (uint)Math.Ceiling(gate.GateRecovery2 * ToronadoDigitalIf.SampleClockRate);
                        if (GateConsts.MaxGateRecovery < GateRecovery2)
                        {
                            GateRecovery2 = GateConsts.MaxGateRecovery;
                            
                        }
                        // ml_GateTrigMux2 is written only for the three listed secondary sources;
                        // any other GateSource2 leaves it at its previous value.
                        ml_GateAltTrig.Set(gate.AlternatingGateSource ? 1U : 0U);
                        if (gate.AlternatingGateSource)
                        {
                            ml_GateAltTrigStretch.Set(gate.GateAltTrigStretch);
                            switch (gate.GateSource2)
                            {
                                case GateSource.FreeRun:
                                    ml_GateTrigMux2.Set(GateConsts.FreeRun);
                                    break;
                                case GateSource.BurstCarrier:
                                    ml_GateTrigMux2.Set(GateConsts.ExtTrig);
                                    break;
                                case GateSource.Frame:
                                    ml_GateTrigMux2.Set(GateConsts.FrameTrig);
                                    break;
                                default:
                                    break;
                            }
                        }
                        if (gate.TGState == true)		// Global TG flag
                        {
						// The trigger-out counter is set to NBuckets - 1, the value the field
						// comment gives for a trigger after the last bucket only; with 10 buckets
						// it is 9.
						ml_IntSwpTrigOutEnCntr.Set(gate.NBuckets - 1);
						// Clear-detectors is enabled for every TG-state gate, whatever
						// ClearDetectorsBetweenGates says; that flag below only adds the
						// average-latch bypass.
						if (ml_ClearDetBtwnGates != null && ml_ClearDetBtwnGates.Bound)
						{
							ml_ClearDetBtwnGates.Set(1);
						}
						// With the internal ASG as the TG trigger and CPU arming supported, the
						// arm is forced by the CPU and no qualifier is used. Otherwise the arm
						// comes from external trigger 1 or 2, with qualifier mux 1 or 2, an
						// inverted arm and recovery-edge detection. An ASG trigger without CPU
						// arming support reaches the external branch and is disabled there as
						// unsupported.
						if (gate.TGTriggerType == SourceTriggerSource.Internal_ASG && m_GateArmCpuSupported)
						{
							ml_GateArmCpuEnable.Set(1);
							ml_GateArmMux.Set(GateConsts.ExtGateArm + 2);
							QualifierMux = 0;
							ml_GateRecoveryEdgeEn.Set(0);
						}
						else
						{
							ml_GateArmCpuEnable.Set(0);
							ml_GateArmMux.Set(GateConsts.ExtGateArm + 2);
							ml_GateRecoveryEdgeEn.Set(1);
							ml_GateRecoveryEdgePol.Set(1);  // positive edge
							ml_GateRecoveryEdgeSel.Set(2);  // neg edge

							m_DifTrigger.SetGateTriggerPolarity(true);
							// external gate trigger 1 or 2
							if (gate.TGTriggerType == SourceTriggerSource.External1)
							{
								QualifierMux = 1;
								m_DifTrigger.SetExtTrigLevel(DifTrigger.ExtTrigPort.ExtTrig1, gate.GateLevel);
								m_ExtGateTrigMux = 1;
							}
							else if (gate.TGTriggerType == SourceTriggerSource.External2)
							{
								QualifierMux = 2;
								m_DifTrigger.SetExtTrigLevel(DifTrigger.ExtTrigPort.ExtTrig2, gate.GateLevel);
								m_ExtGateTrigMux = 2;
							}
							else
							{
								// Unsupported Gate Source
								DisableGate();
								// This break leaves the GateMethod switch, not just this branch.
								// Qualification, detector enables and FinishGateSetup are skipped,
								// while the writes after the switch still run with ArmMux,
								// QualifierMux and ArmInvert at 0.
								ret = false;
								break;
							}
							ArmInvert = 1;
						}

						// StateTrigger + 6 gives 8, the same arm-mux value the RF preselector path
						// sets directly.
						ArmMux = (UInt16)(GateConsts.StateTrigger + 6);

						// Holdoff is truncated toward zero, unlike the rounded-up length and
						// recovery counts, and is then clamped to the 24-bit maximum.
						GateHoldoff = (uint)(gate.GateHoldoff * ToronadoDigitalIf.SampleClockRate);
						if (GateConsts.MaxGateHoldoff < GateHoldoff)
						{
							GateHoldoff = GateConsts.MaxGateHoldoff;
						}

						// Level triggering
						ml_GateLevel.Set(0);
						// TG state runs the state machine in state-trigger mode with all four
						// average-detector gate enables off.
						m_GateMode = GateConsts.StateTrigger;
						ml_bvwCtl_vbwGateEn0.Set(0);
						ml_bvwCtl_vbwGateEn1.Set(0);
						ml_bvwCtl_vbwGateEn0_2.Set(0);
						ml_bvwCtl_vbwGateEn1_2.Set(0);

						if (gate.ClearDetectorsBetweenGates && ml_ClearDetBtwnGates != null && ml_ClearDetBtwnGates.Bound)
						{
							ml_ClearDetBtwnGates.Set(1);
							if (ml_AvgLatchBypass != null && ml_AvgLatchBypass.Bound)
							{
								ml_AvgLatchBypass.Set(1);
							}
						}
                        }
                        else if (gate.RFPreselStepMode)
                        {
                            // RF preselector stepping always enables clear-detectors (and the
                            // bypass when it is bound), whatever ClearDetectorsBetweenGates says.
                            if (ml_ClearDetBtwnGates != null && ml_ClearDetBtwnGates.Bound)
                        {
                            ml_ClearDetBtwnGates.Set(1);
                            if (ml_AvgLatchBypass != null && ml_AvgLatchBypass.Bound)
                            {
                                ml_AvgLatchBypass.Set(1);
                            }
                        }

                            ml_IntSwpTrigOutEnCntr.Set(gate.NBuckets - 1); // triggerOutAfterLastGateOnly state machine
                            // The arm is forced by the CPU through the same arm-mux code as the TG
                            // ASG path, and no qualifier or recovery edge is used.
                            ml_GateArmCpuEnable.Set(1);
							ml_GateArmMux.Set(GateConsts.ExtGateArm + 2);
                            QualifierMux = 0;
                            ml_GateRecoveryEdgeEn.Set(0);
                            ArmMux = 8;

                            GateHoldoff = (uint)(gate.GateHoldoff * ToronadoDigitalIf.SampleClockRate);
                            if (GateConsts.MaxGateHoldoff < GateHoldoff)
                            {
                                GateHoldoff = GateConsts.MaxGateHoldoff;
                            }

                            // Level triggering
                            ml_GateLevel.Set(0);

                            m_GateMode = GateConsts.StateTrigger;
                            // Trigger enable is dropped, the stop latch pulsed and the trigger
                            // re-enabled here, so in this mode the gate trigger is already enabled
                            // when SetupGate returns, before EnableGate runs.
                            ml_GateTrigEnable.Set(0);
                            ml_GateCpuStop.Set(1);  // re-arm
                            ml_GateCpuStop.Set(0);
                            ml_GateTrigEnable.Set(1);

                            ml_bvwCtl_vbwGateEn0.Set(0);
                            ml_bvwCtl_vbwGateEn1.Set(0);
                            ml_bvwCtl_vbwGateEn0_2.Set(0);
                            ml_bvwCtl_vbwGateEn1_2.Set(0);
                        }
                        else
                        {
                            // Not a state because we have time sharing
                            if (ml_ClearDetBtwnGates != null && ml_ClearDetBtwnGates.Bound)
                        {
                            // CPU gating outside TG state and preselector stepping turns
                            // clear-detectors off explicitly.
                            ml_ClearDetBtwnGates.Set(0);
                        }

                            // A level-sensitive gate follows the state signal itself. The length
                            // is forced to 0, even over a loaded gate list, the mode is edge
                            // trigger and holdoff stays 0; the average-detector enables are not
                            // touched on this path.
                            if (GateType.LevelSensitive == gate.GateType)
                            {
						GateLength = 0;
						ml_GateLevel.Set(1);
						m_GateMode = GateConsts.EdgeTrigger;
						ml_GateArmCpuEnable.Set(0);
					}
                            else
                            {
                                GateHoldoff = (uint)(gate.GateHoldoff * ToronadoDigitalIf.SampleClockRate);
                                if (GateConsts.MaxGateHoldoff < GateHoldoff)
                                {
                                    GateHoldoff = GateConsts.MaxGateHoldoff;
                            }
                                // Level triggering
                                ml_GateLevel.Set(0);
                                // Software gate control needs CPU arming. The mode becomes
                                // state-trigger with the arm forced on through AlwaysArmed, and
                                // EnableGate later waits in AssertGateArmSignal. Without CPU
                                // arming support the gate is disabled, and the break leaves the
                                // method switch.
                                if (gate.SoftwareGateControl)
                                {
                                    if (m_GateArmCpuSupported)
                                    {
                                        m_GateMode = GateConsts.StateTrigger;
                                        ml_GateArmCpuEnable.Set(1);
					ml_GateArmMux.Set(GateConsts.AlwaysArmed);
                                    }
                                    else
                                    {
                                        DisableGate();
                                        ret = false;
                                        break;
                            }
                        }
						else
						{
							m_GateMode = GateConsts.EdgeTrigger;			// for LO
							ml_GateArmCpuEnable.Set(0);
						}
						// AvgDetectorChannels selects the average-detector gate enables: 0 clears
						// all four, 1 sets all four, and 2 sets only the two whose names end in
						// En0. Any other value leaves them as they were before this call.
						if (0 == gate.AvgDetectorChannels)
						{
							ml_bvwCtl_vbwGateEn0.Set(0);
							ml_bvwCtl_vbwGateEn1.Set(0);
							ml_bvwCtl_vbwGateEn0_2.Set(0);
							ml_bvwCtl_vbwGateEn1_2.Set(0);
						}
						else if (1 == gate.AvgDetectorChannels)
						{
							ml_bvwCtl_vbwGateEn0.Set(1);
							ml_bvwCtl_vbwGateEn1.Set(1);
							ml_bvwCtl_vbwGateEn0_2.Set(1);
							ml_bvwCtl_vbwGateEn1_2.Set(1);
						}
						else if (2 == gate.AvgDetectorChannels)
						{
							ml_bvwCtl_vbwGateEn0.Set(1);
							ml_bvwCtl_vbwGateEn1.Set(0);
							ml_bvwCtl_vbwGateEn0_2.Set(1);
							ml_bvwCtl_vbwGateEn1_2.Set(0);
						}
					}
                        }

                        // Every CPU path that reaches this point qualifies the gate with the
                        // sweep-on signal and enables sweep-while-gated.
                        SetupGateQualification(true);
                        ml_SweepGateSweep.Set(1);
                        // Gated video detection is enabled only when detectors are cleared between
                        // gates in TG or preselector mode; for other CPU gates it is off.
                        if (gate.ClearDetectorsBetweenGates && (gate.RFPreselStepMode || gate.TGState))
                        {
                        ml_GatedVidDetEn.Set(1);
                        ml_GatedVidDetEn_2.Set(1);
                        }
                        else
                        {
                        ml_GatedVidDetEn.Set(0);
                        ml_GatedVidDetEn_2.Set(0);
                        }
                        // FinishGateSetup writes the delay and glitch masks and releases
                        // ml_GateCpuStop, which ShutdownGate may have left set.
                        FinishGateSetup(gate);
                    }
                    else
                    {
                        DisableGate();
                        ret = false;
                    }
                    break;

				// FSM gating: the state machine edge-triggers from the configured source, with no
				// sweep qualification and all detector gate enables on.
				case GateMethod.FSM:
					SetGateSource(gate);
					if (GateType.LevelSensitive == gate.GateType)
					{
						GateLength = 0;
						ml_GateLevel.Set(1);
					}
					else
					{
						ml_GateLevel.Set(0);
					}
					m_GateMode = GateConsts.EdgeTrigger;
					ml_GateArmCpuEnable.Set(0);
					SetupGateQualification(false);
					ml_SweepGateSweep.Set(0);

					ml_bvwCtl_vbwGateEn0.Set(1);
					ml_bvwCtl_vbwGateEn1.Set(1);
					ml_bvwCtl_vbwGateEn0_2.Set(1);
					ml_bvwCtl_vbwGateEn1_2.Set(1);

					ml_GatedVidDetEn.Set(1);
					ml_GatedVidDetEn_2.Set(1);

					FinishGateSetup(gate);

					// After setup, ml_GateNegInf and ml_HoldSuppress are raised together across a
					// short SystemTimer.Tarry pause and then lowered in reverse order.
					ml_GateNegInf.Set(1);
					ml_HoldSuppress.Set(1);
					SystemTimer.Tarry(0.0001);
					ml_HoldSuppress.Set(0);
					ml_GateNegInf.Set(0);
					break;

				// DisableGate sets m_GateMode to Disarmed. With no gate source, the mode is set
				// back to EdgeTrigger, so EnableGate still runs and issues one CPU trigger.
				case GateMethod.Disable:
					DisableGate();
					// For continuous mode with no gate, data needs to be valid from the beginning,
					// so, similar to triggered modes, set the following values
						if (GateSource.None == gate.GateSource)
						{
							SetupGateQualification(false);
							m_GateMode = GateConsts.EdgeTrigger;
							ml_GateArmCpuEnable.Set(0);
                            ml_GateDelay.Set(0);
                            SetTriggerPolarity(false);
                            ml_GateMaskHiEnable.Set(0);
                            ml_GateMaskLoEnable.Set(0);
							ml_GateCpuStop.Set(0);
							ml_GateLevel.Set(0);
						}
					// Gated video detection is turned on in every Disable case.
					ml_GatedVidDetEn.Set(1);
					ml_GatedVidDetEn_2.Set(1);
					// Continuous capture leaves ml_HoldSuppress set after the pause. Otherwise it
					// is cleared only when an analog demod peer exists and reports a false demod
					// status; in every other case it is left unchanged.
					if (gate.ContinuousCapture)
					{
						ml_HoldSuppress.Set(1);
						SystemTimer.Tarry(0.0001);
					}
					else if (m_ToronadoAnalogDemod != null && !m_ToronadoAnalogDemod.GetDemodStatus())
					{
						ml_HoldSuppress.Set(0);
						SystemTimer.Tarry(0.0001);
					}
					break;

				// Unknown methods disable the gate, keep gated video detection on and report
				// failure.
				default:
					DisableGate();
					ml_GatedVidDetEn.Set(1);
					ml_GatedVidDetEn_2.Set(1);
					ret = false;
					break;
			}
            // Arm qualifier, arm inversion, arm mux and external trigger port are pushed to the
            // DifTrigger for every method. Setups outside the TG path therefore reset the arm
            // settings to 0, and the port too unless SetGateSource chose one.
            if (null != m_DifTrigger)
            {
                m_DifTrigger.SetGateArmQualMux(QualifierMux);
                m_DifTrigger.SetGateArmQualInv(ArmInvert);
                m_DifTrigger.SetGateArmMux(ArmMux);
                m_DifTrigger.SetGateTrigMux(m_ExtGateTrigMux);
            }
            // Written for every method, including disabled gates. The value is the computed
            // length, the last list entry, or 0 for level-sensitive gates.
            ml_GateLength.Set(GateLength);

            // A holdoff change also clears m_LastGateMode, so the next EnableGate writes 0 to the
            // trigger mode before the real mode.
            if (GateHoldoff != m_GateHoldoff)
            {
                ml_GateHoldoff.Set(GateHoldoff);
                m_LastGateMode = 0;
                m_GateHoldoff = GateHoldoff;
            }
            if (GateRecovery != m_GateRecovery)
            {
                ml_GateRecovery.Set(GateRecovery);
                m_GateRecovery = GateRecovery;
            }
            if (GateRecovery2 != m_GateRecovery2)
            {
                ml_GateRecovery2.Set(GateRecovery2);
                m_GateRecovery2 = GateRecovery2;
                // The alternate-recovery selector is updated only when the second recovery count
                // changes, and is set to 1 when GateRecovery2 is positive.
                ml_GateAltRecovery.Set(gate.GateRecovery2 > 0.0 ? 1U : 0U);
            }
            // Written unconditionally, unlike the cached counts above.
            ml_GateRecoveryStretch.Set(gate.GateRecoveryStretch);
            return ret;
        }
        /// <summary>
        /// Enable the frame trigger
        /// currently only difigate has external frame trigger support
        /// </summary>
        /// <param name="gate">The gate configuration</param>     
        public bool EnableGate(SacqGateConfig gate, AbortHandler abortHandler)
        {
            // When the mode has changed since the last enable, or a holdoff change cleared
            // m_LastGateMode, the trigger mode is first written 0. The real mode is written
            // further down, so going from edge (1) to state (2) writes 0 and then 2.
            if (m_LastGateMode != m_GateMode)   // ensure that GateSyncEn is properly set
            {
                ml_GateTrigMode.Set(0);
                m_LastGateMode = m_GateMode;
            }

            // A disarmed gate gets no further writes, so ml_GateTrigMode keeps 0 if it was just
            // changed and its earlier value otherwise.
            if (m_GateMode != GateConsts.Disarmed)
            {
				if (GateSource.Video == gate.GateSource ||
					(GateSource.Frame == gate.GateSource && PeriodTrigSyncSource.Trigger == gate.FrameSyncMode))
				{
					// Converts the gate level into a comparator threshold: (level - offset) /
					// scale is rounded to an integer, 32768 is added, and the sum is shifted right
					// 16 bits, which rounds to the nearest 65536 step. For example, 6,586,368
					// becomes 6,619,136 and shifts to 101, while 6,553,600 shifts to 100.
					UInt32 measTrigLvl = (UInt32)((gate.GateLevel - gate.VideoOffset) / gate.VideoScale + 0.5) + 32768;
					measTrigLvl >>= 16;
					UInt32 measTrigLvl2 = measTrigLvl;
					// Hysteresis is applied to one side only: a positive slope raises the high
					// threshold, and any other slope lowers the low threshold. With level 100 and
					// hysteresis 3, a positive slope gives 103 and 100, and a negative slope gives
					// 100 and 97.
					if (GateSlope.Positive == gate.GateSlope)
					{
						measTrigLvl += m_ToronadoTrigger.MagnitudeTriggerHysteresis;
					}
					else
					{
						measTrigLvl2 -= m_ToronadoTrigger.MagnitudeTriggerHysteresis;
					}
                    // Log-magnitude data, or a zero TrigData value, sets the magnitude comparator;
                    // all other data types set the aux comparator.
                    if (SacqTriggerConfig.TrigDataType.LogMag == gate.TrigData || 0 == gate.TrigData)
					{
						ml_MagTrgHiLvl.Set(measTrigLvl);
						ml_MagTrgLoLvl.Set(measTrigLvl2);
					}
					else
					{
						ml_AuxTrgHiLvl.Set(measTrigLvl);
						ml_AuxTrgLoLvl.Set(measTrigLvl2);
					}
				}
                // Frame sync is enabled here, just before the mode write, when SetGateSource
                // configured it; this method never clears ml_FrameSyncEnable.
                if (m_FrameSyncEnabled)
                {
                    ml_FrameSyncEnable.Set(1);
                }
                ml_GateTrigMode.Set(m_GateMode);
                switch (gate.GateMethod)
                {
					case GateMethod.Disable:
						ml_IQGateEn.Set(0);
						if (GateSource.None == gate.GateSource)
						{
							// With no gate source, the trigger is enabled and one 0-1-0 CPU
							// trigger pulse is issued so acquisition starts at once.
							ml_GateTrigEnable.Set(1);
							ml_GateCpuTrig.Set(0);
							ml_GateCpuTrig.Set(1);	// rising edge generates trigger event
							ml_GateCpuTrig.Set(0);	// reset to zero
						}
						break;
					// CPU gating enables the trigger and the IQ gate. With software gate control
					// it then blocks in AssertGateArmSignal until the hardware reports armed or an
					// abort is requested.
					case GateMethod.CPU:
						{
							ml_GateTrigEnable.Set(1);
							ml_IQGateEn.Set(1);
							if ( gate.SoftwareGateControl)
							   AssertGateArmSignal(abortHandler);
						}
						break;					
                    case GateMethod.FSM:
						ml_IQGateEn.Set(0);
						ml_GateTrigEnable.Set(1);
                        break;
                    default:
                        break;
                }
            }
            // Always returns true; of the setup methods, only SetupGate reports failures.
            return true;
        }

	    /// <summary>
	    /// Returns true at once when the gate is disarmed. Otherwise it blocks in the driver until
	    /// the gate-stop interrupt bit (IntGateStop) is reported, an abort arrives, or the I/O ends
	    /// with an error.
	    /// </summary>
	    public bool VerifyGateEnd(AbortHandler abortHandler)
	    {
		    if (m_GateMode == GateConsts.Disarmed)
		    {
				return true;
		    }
			return VerifyInterruptBit(GateConsts.IntGateStop, abortHandler);
	    }

		/// <summary>
		/// Leaves ml_GateCpuStop set, holding the state machine stopped until SetupGate or
		/// FinishGateSetup clears it. If a wideband burst line is held, it is returned to the
		/// shared manager under this object's Name.
		/// </summary>
		public bool ShutdownGate()
		{
            ml_GateCpuStop.Set(1);
            ml_GateTrigEnable.Set(0);
            ml_SweepGateSweep.Set(0);
			ml_bvwCtl_vbwGateEn0.Set(0); 
			ml_bvwCtl_vbwGateEn1.Set(0); 
			ml_bvwCtl_vbwGateEn0_2.Set(0);
			ml_bvwCtl_vbwGateEn1_2.Set(0);
            ml_IQGateEn.Set(0);

            #region Release WBBurst Trig
            if (m_IsWBBurstTrig)
            {
                m_SharedTrigMgr.ReleaseSharedCardCageTriggerLine(Name, m_WBBurstTrigLine);
            }
            #endregion
			return true;
		}
    /// <summary>
    /// The CPU ready latch is rewritten every millisecond until ml_GateArmStatus reads non-zero or
    /// the abort handler reports a request; abortHandler is dereferenced, so it must be non-null.
    /// The trigger is then enabled and one 0-1-0 CPU trigger pulse is issued, after an abort as
    /// well.
    /// </summary>
    public void AssertGateArmSignal(AbortHandler abortHandler)
    {
        ml_GateArmCpuRdy.Set(1);
        while (ml_GateArmStatus.Value == 0 && (!abortHandler.abortRequested()))
        {
            System.Threading.Thread.Sleep(1);
            ml_GateArmCpuRdy.Set(1);
        }  
        ml_GateTrigEnable.Set(1);
        ml_GateCpuTrig.Set(0);
        ml_GateCpuTrig.Set(1);
        ml_GateCpuTrig.Set(0);
    }
    /// <summary>
    /// Sets only the IQ gate enable ahead of full setup: on for CPU gating and off for Disable and
    /// FSM, while other methods leave it unchanged. Always returns true.
    /// </summary>
    public bool EarlyConfigure(SacqGateConfig gateConfig)
    {
        switch (gateConfig.GateMethod)
        {
            case GateMethod.Disable:
            case GateMethod.FSM:
                ml_IQGateEn.Set(0);
                break;
            case GateMethod.CPU:
                ml_IQGateEn.Set(1);
                break;
        }
        return true;
    }
    /// <summary>
    /// Routes the configured gate source to the trigger mux and sets polarity, levels and frame
    /// sync as the source needs. The m_ExtGateTrigMux and glitch-mask values it leaves are applied
    /// later by SetupGate and FinishGateSetup.
    /// </summary>
    public void SetGateSource(SacqGateConfig gate)
    {
        // Glitch masks are the mask time times the sample rate, truncated toward zero, so 2.9
        // sample periods become 2. The IF1 source overrides both masks.
        m_GateMaskHi = (UInt32)(gate.GateGlitchMaskHigh * ToronadoDigitalIf.SampleClockRate);
        m_GateMaskLo = (UInt32)(gate.GateGlitchMaskLow * ToronadoDigitalIf.SampleClockRate);
        // Any wideband burst trigger held from an earlier setup is cleared, unless the new source
        // still needs it: the wideband TV trigger itself, or a frame source synced to the wideband
        // internal TV trigger.
        if (gate.GateSource != GateSource.WidebandTvTrigger)
        {
            if ((gate.GateSource != GateSource.Frame) ||
                (gate.FrameSyncMode != PeriodTrigSyncSource.WideBandInternalTVTrigger))
                ClearWBBurstTrigger();
        }

        switch (gate.GateSource)
        {
            case GateSource.Video:
                // The trigger data type picks both the pre-VBW routing and whether the gate
                // listens to the magnitude or aux comparator. ADC and unlisted types route ADC to
                // magnitude, log magnitude uses the magnitude comparator, and phase, frequency and
                // video use aux.
                switch (gate.TrigData)
                {
                    case SacqTriggerConfig.TrigDataType.ADC:
                        ml_PreVbwTrigMode.Set(GateConsts.AdcToMag);
                        ml_GateTrigMux.Set(GateConsts.MagTrig);
                        break;
                    case SacqTriggerConfig.TrigDataType.LogMag:
                        ml_PreVbwTrigMode.Set(GateConsts.LogMagToMag_VideoToAux);
                        ml_GateTrigMux.Set(GateConsts.MagTrig);
                        break;
                    case SacqTriggerConfig.TrigDataType.Phase:
                        ml_PreVbwTrigMode.Set(GateConsts.LogMagToMag_PhaseToAux);
                        ml_GateTrigMux.Set(GateConsts.AuxTrig);
                        break;
                    case SacqTriggerConfig.TrigDataType.Freq:
                        ml_PreVbwTrigMode.Set(GateConsts.LogMagToMag_FreqToAux);
                        ml_GateTrigMux.Set(GateConsts.AuxTrig);
                        break;
                    case SacqTriggerConfig.TrigDataType.Video:
                        ml_PreVbwTrigMode.Set(GateConsts.LogMagToMag_VideoToAux);
                        ml_GateTrigMux.Set(GateConsts.AuxTrig);
                        break;
                    default:
                        ml_PreVbwTrigMode.Set(GateConsts.AdcToMag);
                        ml_GateTrigMux.Set(GateConsts.MagTrig);
                        break;
                }
                // For video, the slope is applied through the local invert latch, and a positive
                // slope writes invert 1.
                SetTriggerPolarity(GateSlope.Positive == gate.GateSlope);
                break;

            case GateSource.IF1:
                if (m_DifTrigger != null)
                {
                    // IF1 forces both glitch masks to 8 samples, whatever mask times are
                    // configured.
                    m_GateMaskHi = m_GateMaskLo = 8;
                    ml_GateTrigMux.Set(GateConsts.ExtTrig);
                    m_ExtGateTrigMux = 5;
                    // For these sources the DifTrigger carries the slope and the local invert
                    // latch is set to 0, so polarity is applied only once.
                    m_DifTrigger.SetGateTriggerPolarity(GateSlope.Positive == gate.GateSlope); // GATE_TRIG_INV_MCU
                    SetTriggerPolarity(false);		// GATE_TRIG_INV_cpu
                }
                break;
            case GateSource.External1:
                if (m_DifTrigger != null)
                {
                    ml_GateTrigMux.Set(GateConsts.ExtTrig);
                    m_ExtGateTrigMux = 1;
                    m_DifTrigger.SetGateTriggerPolarity(GateSlope.Positive == gate.GateSlope);
                    SetTriggerPolarity(false);
                    m_DifTrigger.SetExtTrigLevel(DifTrigger.ExtTrigPort.ExtTrig1, gate.GateLevel);
                }
                break;
            case GateSource.External2:
                if (m_DifTrigger != null)
                {
                    ml_GateTrigMux.Set(GateConsts.ExtTrig);
                    m_ExtGateTrigMux = 2;
                    m_DifTrigger.SetGateTriggerPolarity(GateSlope.Positive == gate.GateSlope);
                    SetTriggerPolarity(false);
                    m_DifTrigger.SetExtTrigLevel(DifTrigger.ExtTrigPort.ExtTrig2, gate.GateLevel);
                }
                break;
            case GateSource.BurstCarrier:
                if (m_BurstCarrierTrigger != null && m_DifTrigger != null)
                {
                    ml_GateTrigMux.Set(GateConsts.ExtTrig);
                    m_ExtGateTrigMux = 6;   // rear panel BNC, SMA backplane in cxa/cxa_m

                    // Port 6 is the default; when the product family string matches either of the
                    // two listed names, port 3 is used instead.
                    String fam = PathModelOptions.Instance.ProductFamily;

                    if (fam.CompareTo("CXA") == 0 || fam.CompareTo("CXA_m") == 0)
                    {
                        m_ExtGateTrigMux = 3;
                    }

                    // Burst-carrier polarity is passed as true for a negative slope, the opposite
                    // sense of the other external sources.
                    m_DifTrigger.SetGateTriggerPolarity(GateSlope.Negative == gate.GateSlope);
                    SetTriggerPolarity(false);
                    m_BurstCarrierTrigger.SetBurstCarrierTriggerDac(gate.GateLevel);
                }
                break;
            case GateSource.WidebandTvTrigger:
                // SetupWBBurstTrigger requests or reuses a shared line, and the line decides the
                // external port; any other line value leaves m_ExtGateTrigMux unchanged.
                SetupWBBurstTrigger(gate);
                switch (m_WBBurstTrigLine)
                {
                    case SharedCardCageTrigger.TrigLine0:
                        m_ExtGateTrigMux = 3; //BNC3 front panel connector
                        break;
                    case SharedCardCageTrigger.TrigLine1:
                        m_ExtGateTrigMux = 4; //BNC4 front panel connector
                        break;
                    case SharedCardCageTrigger.NONE:
                        m_ExtGateTrigMux = 0; //Software rx
                        break;
                }
                ml_GateTrigMux.Set(GateConsts.ExtTrig);
                m_DifTrigger.SetGateTriggerPolarity(GateSlope.Positive == gate.GateSlope);
                SetTriggerPolarity(false);
                break;

            case GateSource.Frame:
                {
                    // The frame-sync source starts as the gate trigger and the period is loaded as
                    // whole samples plus a 16-bit fraction; Trigger sync mode later replaces the
                    // source.
                    m_ToronadoTrigger.ml_FrameSyncSource.Set((byte)ToronadoTrigger.FrameSyncMux.GateTrig);
                    ml_GateTrigMux.Set(GateConsts.FrameTrig);
                    SetTriggerPolarity(false);
                    // Example: periodCount 1000.25 gives integer part 1000 and fraction 16384, so
                    // ml_FrameLength receives 999 and ml_FrameFraction 16384. Negative counts load
                    // 0, and counts of 16,777,216 or more are clamped to 16,777,215 with fraction
                    // 0xFFFF.
                    double periodCount = gate.FramePeriod * ToronadoDigitalIf.SampleClockRate;
                    int periodIntegerPart = (int)periodCount;
                    ushort periodFractionPart = (ushort)((periodCount - periodIntegerPart) * (double)0x10000);
                    if (periodCount < 0.0)
                    {
                        periodIntegerPart = 0;
                        periodFractionPart = 0;
                    }
                    else if (periodCount >= GateConsts.MaxGateLength + 1.0)
                    {
                        periodIntegerPart = (int)GateConsts.MaxGateLength;
                        periodFractionPart = 0xFFFF;
                    }
                    // The length latch takes the whole-sample count minus one, so integer parts of
                    // 0 and 1 both write 0.
                    ml_FrameLength.Set((periodIntegerPart > 1) ? (periodIntegerPart - 1) : 0);	// to avoid negative uint to ulong casting which gives wrong #
                    ml_FrameFraction.Set(periodFractionPart);
                    // Without a DifTrigger peer no sync mode is applied, and m_FrameSyncEnabled
                    // keeps its earlier value.
                    if (m_DifTrigger != null)
                    {
                        switch (gate.FrameSyncMode)
                        {
                            // Frame sync from the frame input uses external port 2 and the
                            // ExtTrig2 level, while External1 uses port 1 and the ExtTrig1 level;
                            // both apply the frame glitch masks and enable frame sync.
                            case PeriodTrigSyncSource.Frame:
                                m_ExtGateTrigMux = 2;
                                m_DifTrigger.SetGateTriggerPolarity(GateSlope.Positive == gate.GateSlope);
                                m_ToronadoTrigger.ml_FrameSyncInvert.Set(0);
                                m_DifTrigger.SetExtTrigLevel(DifTrigger.ExtTrigPort.ExtTrig2, gate.GateLevel);
                                m_ToronadoTrigger.SetFrameSyncGlitchMasks(gate.FrameGlitchMaskLow, gate.FrameGlitchMaskHigh);
                                m_FrameSyncEnabled = true;
                                break;
                            case PeriodTrigSyncSource.External1:
                                m_ExtGateTrigMux = 1;
                                m_DifTrigger.SetGateTriggerPolarity(GateSlope.Positive == gate.GateSlope);
                                m_ToronadoTrigger.ml_FrameSyncInvert.Set(0);
                                m_DifTrigger.SetExtTrigLevel(DifTrigger.ExtTrigPort.ExtTrig1, gate.GateLevel);
                                m_ToronadoTrigger.SetFrameSyncGlitchMasks(gate.FrameGlitchMaskLow, gate.FrameGlitchMaskHigh);
                                m_FrameSyncEnabled = true;
                                break;
                            // Same port choice as the burst-carrier gate source, with polarity
                            // passed as true for a negative slope.
                            case PeriodTrigSyncSource.BurstCarrier:
                                if (m_BurstCarrierTrigger != null)
                                {
                                    m_ExtGateTrigMux = 6;   // rear panel BNC, SMA backplane in cxa/cxa_m

                                    String fam = PathModelOptions.Instance.ProductFamily;

                                    if (fam.CompareTo("CXA") == 0 || fam.CompareTo("CXA_m") == 0)
                                    {
                                        m_ExtGateTrigMux = 3;
                                    }

                                    m_DifTrigger.SetGateTriggerPolarity(GateSlope.Negative == gate.GateSlope);
                                    m_ToronadoTrigger.ml_FrameSyncInvert.Set(0);
                                    m_BurstCarrierTrigger.SetBurstCarrierTriggerDac(gate.GateLevel);
                                    m_ToronadoTrigger.SetFrameSyncGlitchMasks(gate.FrameGlitchMaskLow, gate.FrameGlitchMaskHigh);
                                    m_FrameSyncEnabled = true;
                                }
                                break;
                            // Routes through the shared line like the wideband gate source, but
                            // leaves m_FrameSyncEnabled unchanged.
                            case PeriodTrigSyncSource.WideBandInternalTVTrigger:
                                SetupWBBurstTrigger(gate);
                                switch (m_WBBurstTrigLine)
                                {
                                    case SharedCardCageTrigger.TrigLine0:
                                        m_ExtGateTrigMux = 3; // BNC3 front panel connector
                                        break;
                                    case SharedCardCageTrigger.TrigLine1:
                                        m_ExtGateTrigMux = 4; // BNC4 front panel connector
                                        break;
                                    case SharedCardCageTrigger.NONE:
                                        m_ExtGateTrigMux = 0; //Software rx
                                        break;
                                }
                                m_DifTrigger.SetGateTriggerPolarity(GateSlope.Positive == gate.GateSlope);
                                m_ToronadoTrigger.ml_FrameSyncInvert.Set(0);
                                m_ToronadoTrigger.SetFrameSyncGlitchMasks(gate.FrameGlitchMaskLow, gate.FrameGlitchMaskHigh);
                                break;

                            // Syncing to the internal trigger takes the frame-sync source from the
                            // magnitude or aux comparator, chosen by trigger data in the same way
                            // as the video gate source. The slope is applied through
                            // ml_FrameSyncInvert rather than the DifTrigger, and EnableGate loads
                            // the comparator thresholds for this mode.
                            case PeriodTrigSyncSource.Trigger:
                                {
                                    switch (gate.TrigData)
                                    {
                                        case SacqTriggerConfig.TrigDataType.ADC:
                                            ml_PreVbwTrigMode.Set(GateConsts.AdcToMag);
                                            m_ToronadoTrigger.ml_FrameSyncSource.Set((uint)ToronadoTrigger.FrameSyncMux.MagTrig);
                                            break;
                                        case SacqTriggerConfig.TrigDataType.LogMag:
                                            ml_PreVbwTrigMode.Set(GateConsts.LogMagToMag_VideoToAux);
                                            m_ToronadoTrigger.ml_FrameSyncSource.Set((uint)ToronadoTrigger.FrameSyncMux.MagTrig);
                                            break;
                                        case SacqTriggerConfig.TrigDataType.Phase:
                                            ml_PreVbwTrigMode.Set(GateConsts.LogMagToMag_PhaseToAux);
                                            m_ToronadoTrigger.ml_FrameSyncSource.Set((uint)ToronadoTrigger.FrameSyncMux.AuxTrig);
                                            break;
                                        case SacqTriggerConfig.TrigDataType.Freq:
                                            ml_PreVbwTrigMode.Set(GateConsts.LogMagToMag_FreqToAux);
                                            m_ToronadoTrigger.ml_FrameSyncSource.Set((uint)ToronadoTrigger.FrameSyncMux.AuxTrig);
                                            break;
                                        case SacqTriggerConfig.TrigDataType.Video:
                                            ml_PreVbwTrigMode.Set(GateConsts.LogMagToMag_VideoToAux);
                                            m_ToronadoTrigger.ml_FrameSyncSource.Set((uint)ToronadoTrigger.FrameSyncMux.AuxTrig);
                                            break;
                                        default:
                                            ml_PreVbwTrigMode.Set(GateConsts.AdcToMag);
                                            m_ToronadoTrigger.ml_FrameSyncSource.Set((uint)ToronadoTrigger.FrameSyncMux.MagTrig);
                                            break;
                                    }
                                    m_ToronadoTrigger.SetFrameSyncGlitchMasks(gate.FrameGlitchMaskLow, gate.FrameGlitchMaskHigh);
                                    m_FrameSyncEnabled = true;
                                    m_ToronadoTrigger.ml_FrameSyncInvert.Set(GateSlope.Positive == gate.GateSlope ? 1 : 0U);
                                }
                                break;
                  
                            case PeriodTrigSyncSource.CXAXMTrigger1:
                            case PeriodTrigSyncSource.CXAXMTrigger2:
                            case PeriodTrigSyncSource.CXAXMTrigger3:
                            case PeriodTrigSyncSource.CXAXMTrigger4:
                            case PeriodTrigSyncSource.CXAXMTrigger5:
                            case PeriodTrigSyncSource.CXAXMTrigger6:
                            case PeriodTrigSyncSource.CXAXMTrigger7:
                            case PeriodTrigSyncSource.CXAXMTrigger8:
                                {
                                    // The index is the mode's distance from the first of these
                                    // eight modes, so the first gives 0; it goes to the
                                    // DifTriggerLite gate mux. When the DifTrigger is not a
                                    // DifTriggerLite, nothing is configured.
                                    Int32 gateSourceIndex = (int)gate.FrameSyncMode - (int)PeriodTrigSyncSource.CXAXMTrigger1;
                                    DifTriggerLite difTriggerLite = m_DifTrigger as DifTriggerLite;
                                    if (null != difTriggerLite)
                                    {
                                        ml_GateTrigMux.Set(GateConsts.ExtTrig);
                                        m_ExtGateTrigMux = 4; //BNC3 rear panel connector
                                        m_DifTrigger.SetGateTriggerPolarity(GateSlope.Positive == gate.GateSlope);
                                        m_ToronadoTrigger.ml_FrameSyncInvert.Set(0);
                                        SetTriggerPolarity(false);
                                        m_DifTrigger.SetExtTrigLevel(DifTrigger.ExtTrigPort.ExtTrig2, gate.GateLevel);
                                        m_ToronadoTrigger.SetFrameSyncGlitchMasks(gate.FrameGlitchMaskLow, gate.FrameGlitchMaskHigh);
                                        m_FrameSyncEnabled = true;
                                        difTriggerLite.SetGateTrigMux((byte)gateSourceIndex);
                                    }
                                }
                                break;
                            // With no sync mode, frame sync is off, the masks are zeroed, and the
                            // trigger offset is set with the period rounded to whole samples:
                            // 1000.25 gives 1000 and 1000.5 gives 1001.
                            case 0:
                            default:
                                m_ToronadoTrigger.SetFrameSyncGlitchMasks(0.0, 0.0);
                                m_FrameSyncEnabled = false;
                                m_ToronadoTrigger.ml_FrameSyncInvert.Set(0);
                                m_ToronadoTrigger.SetFrameTriggerOffset(gate.FrameTrigOffset, gate.FramePeriod, periodIntegerPart + (periodFractionPart >= 0x8000 ? 1 : 0));
                                break;
                        }
                    }
                }
                break;
            // AlwaysArmed writes mux code 5, which is also the FreeRun code.
            case GateSource.AlwaysArmed:
                ml_GateTrigMux.Set(GateConsts.AlwaysArmed);
                SetTriggerPolarity(false);
                break;
            case GateSource.ExternalMD0:
            case GateSource.ExternalMD1:
            case GateSource.ExternalMD2:
            case GateSource.ExternalMD3:
            case GateSource.ExternalMD4:
            case GateSource.ExternalMD5:
            case GateSource.ExternalMD6:
            case GateSource.ExternalMD7:
                {
                    // Same offset scheme as the frame-sync modes, so ExternalMD0 gives 0; nothing
                    // is configured unless the DifTrigger is a DifTriggerLite.
                    Int32 gateSourceIndex = (int)gate.GateSource - (int)GateSource.ExternalMD0;
                    DifTriggerLite difTriggerLite = m_DifTrigger as DifTriggerLite;
                    if (null != difTriggerLite)
                    {
                        ml_GateTrigMux.Set(GateConsts.ExtTrig);
                        m_ExtGateTrigMux = 4; //BNC3 rear panel connector
                        m_DifTrigger.SetGateTriggerPolarity(GateSlope.Positive == gate.GateSlope);
                        SetTriggerPolarity(false);
                        difTriggerLite.SetGateTrigMux((byte)gateSourceIndex);
                    }
                }
                break;
            // Sources not listed, None included, switch the gate trigger mux off.
            default:
                ml_GateTrigMux.Set(GateConsts.Disabled);
                SetTriggerPolarity(false);
                break;
        }
	}
	/// <summary>
	/// Runs one CPU-triggered gate long enough to cover the discarded buckets, waits for it, then
	/// restores the caller's gate source and length. config.GateConfig.GateSource is set to None
	/// for the duration and restored at the end.
	/// </summary>
	public void FillUpDiscardedBucketsWithCPUGateTrigger(SacqBucketConfig config, AbortHandler abortHandler)
	{
		GateSource gateSource = config.GateConfig.GateSource;
		// Length in samples: 3 discarded buckets of 1000 samples give 3000.
		UInt64 gateLength = (UInt32)(config.DiscardBuckets * (int)config.BucketLengthCount);
		// The current length latch value is read back so it can be restored after the discard
		// gate.
		UInt64 oldLength = ml_GateLength.Value;
		config.GateConfig.GateSource = GateSource.None;

		ml_GateLength.Set(gateLength);
		// With source None, SetGateSource switches the gate trigger mux off, and EnableGate runs
		// with the configured method.
		this.SetGateSource(config.GateConfig);
		this.EnableGate(config.GateConfig, abortHandler);
		// Forces arm ready and issues a single 0-1-0 CPU trigger pulse, then disables the trigger
		// so only this one gate runs.
		ml_GateArmCpuRdy.Set(1);
		ml_GateTrigEnable.Set(1);
		ml_GateCpuTrig.Set(0);
		ml_GateCpuTrig.Set(1);	// rising edge generates trigger event
		ml_GateCpuTrig.Set(0);	// reset to zero
		ml_GateTrigEnable.Set(0);

		// The wait is the discard length in samples divided by the sample clock rate: 3000 samples
		// at 100 MHz gives 3e-5.
		SystemTimer.Tarry(config.DiscardBuckets * config.BucketLengthCount / ToronadoDigitalIf.SampleClockRate);

		// Restoring re-runs SetGateSource and EnableGate, so their side effects, such as a
		// software-gated arm wait, happen again.
		config.GateConfig.GateSource = gateSource;
		ml_GateLength.Set(oldLength);
		this.SetGateSource(config.GateConfig);
		this.EnableGate(config.GateConfig, abortHandler);
	}

	/// <summary>
	/// Asks the driver to wait for an interrupt bit. Without a session, as in simulation, it
	/// returns true at once. The abort event, if any, joins the wait list, and an abort that is
	/// already pending returns false before any I/O.
	/// </summary>
	private bool VerifyInterruptBit(uint whichBit, AbortHandler abortHandler)
	{
		if (null != m_GateSession)
		{
			uint returnedValue = 0;
			bool bAbort = false;

			List<WaitHandle> handles = new List<WaitHandle>();
			IOResult ioResult = null;
			try
			{
				if (null != abortHandler)
				{
					handles.Add(abortHandler.getAbortEvent(ref bAbort));
				}
				if (bAbort)
				{
					return false;
				}

				uint localParam = whichBit;
				// The bit number is passed pinned as the control input, together with a pinned
				// output word; the control code is defined by the driver.
				ioResult = m_GateSession.BeginControl(0x226014, new HwMgr.SafePinnedObject(localParam),
								          new HwMgr.SafePinnedObject(returnedValue), null);
				// A pending request is waited on with no timeout, so only completion or the abort
				// event ends the wait, and any non-zero EndIO result cancels the I/O and returns
				// false. A request that was not pending and did not complete synchronously also
				// returns false.
				if (ioResult.IOPending)
				{
                    int eioResult = m_GateSession.EndIO(ioResult, handles, Timeout.Infinite);
					if (eioResult != 0)
					{
						if (eioResult == 1)
						{
							if (!m_GateSession.CancelIO())
							{
								m_GateSession.GetLastError();
							}
							return false;
						}
						m_GateSession.CancelIO();
						return false;
					}
				}
                else if (!((IAsyncResult)ioResult).CompletedSynchronously)
				{
					return false;
				}
			}
			finally
			{
				// The abort event is released on every exit path, including the early abort
				// return.
				if (null != abortHandler)
				{
					abortHandler.releaseAbortEvent();
				}
			}
		}
		return true;
	}       
    /// <summary>
    /// Qualifying selects the sweep-on signal as qualifier; turning qualification off leaves the
    /// qualifier mux as it was.
    /// </summary>
    private void SetupGateQualification(bool qualify)
    {
        if (qualify)
        {
            ml_GateQualifyMux.Set(GateConsts.SweepOn);
            ml_GateEnableQualified.Set(1);
        }
        else
        {
            ml_GateEnableQualified.Set(0);
        }
    }
    /// <summary>
    /// Stops sweep-while-gated, switches the trigger mux off, clears the average-detector gate
    /// enables and marks the mode Disarmed. EnableGate then does nothing beyond its mode-change
    /// check, and VerifyGateEnd returns true; ml_GatedVidDetEn and ml_GateCpuStop are not touched.
    /// </summary>
    private void DisableGate()
    {
        ml_SweepGateSweep.Set(0);		// no sweep while wait for gate
        ml_GateTrigMux.Set(GateConsts.Disabled);
        ml_bvwCtl_vbwGateEn0.Set(0);
        ml_bvwCtl_vbwGateEn1.Set(0);
        ml_bvwCtl_vbwGateEn0_2.Set(0);
        ml_bvwCtl_vbwGateEn1_2.Set(0);
        m_GateMode = GateConsts.Disarmed;
    }
    /// <summary>
    /// Global part of gate configuration:
    /// GateDelay  - T_GATE_DLY - In Samples
    /// GateMaskHi - SPG_GLITCH_u - Mask off Glitches.
    /// GateMaskLo - SPG_GLITCH_l - Mask off Glitches.
    /// </summary>
    /// <param name="gate">General gate configuration</param>
    private void FinishGateSetup(SacqGateConfig gate)
    {
        // The delay is rounded up to samples and then up to an even count, so 7 becomes 8. At the
        // 32-bit maximum, which is odd, it is decremented instead so it stays in range.
        UInt32 GateDelay = (UInt32)Math.Ceiling(gate.GateDelay * ToronadoDigitalIf.SampleClockRate);
        if (GateDelay % 2 != 0)
        {
            if (GateDelay < GateConsts.MaxGateDelay)
            {
                GateDelay++;
            }
            else
            {
                GateDelay--;
            }
        }
        ml_GateDelay.Set(GateDelay);

        // Each glitch mask is written and enabled only when non-zero; a zero mask disables masking
        // without rewriting the mask value.
        if (m_GateMaskHi > 0)
        {
            ml_GateMaskHi.Set(m_GateMaskHi);
            ml_GateMaskHiEnable.Set(1);
        }
        else
        {
            ml_GateMaskHiEnable.Set(0);
        }
        if (m_GateMaskLo > 0)
        {
            ml_GateMaskLo.Set(m_GateMaskLo);
            ml_GateMaskLoEnable.Set(1);
        }
        else
        {
            ml_GateMaskLoEnable.Set(0);
        }
        // Releasing the stop latch is the last step of setup.
        this.ml_GateCpuStop.Set(0);
    }

    /// <summary>
    /// Drives the local state-sense invert latch; external sources pass false and carry their
    /// polarity in the DifTrigger instead.
    /// </summary>
    private void SetTriggerPolarity(bool invert)
    {
        if (invert)
        {
            ml_GateTrigInvert.Set(1);
        }
        else
        {
            ml_GateTrigInvert.Set(0);
        }
    }
    /// <summary>
    /// Needs both the wideband burst trigger and IF mux route peers; otherwise nothing changes.
    /// When the ToronadoTrigger is a T2Trigger that already owns a wideband burst trigger, its flag
    /// and line are copied instead of requesting a second line.
    /// </summary>
    private void SetupWBBurstTrigger(SacqGateConfig gate)
    {
        #region Request WBBurst

        if (m_WBBurstTrigger != null && m_IFMuxSignalRoute != null)
        {
            HADS.SigAcq.T2Trigger t2TriggerLite = m_ToronadoTrigger as T2Trigger;
            if ( t2TriggerLite == null || ( t2TriggerLite != null && !t2TriggerLite.IsWBBurstTrig ))
            {
                //
                //ReqWBBurst
                //
                m_WBBurstTrigger.RelBctTriggerEnable = false;
                m_WBBurstTrigger.SetRFBurstTriggerLevel(gate.GateLevel);
                //
                //Request RouteTrigLine
                //
                m_WBBurstTrigLine = m_SharedTrigMgr.RequestSharedCardCageTriggerLine(Name);
                switch (m_WBBurstTrigLine)
                {
                    case SharedCardCageTrigger.TrigLine0:
                        m_IFMuxSignalRoute.IFMuxRFBurstTrigOut = IFMuxRFBurstTrigOut.RFBuIFMxEnTrEn1;
                        m_IsWBBurstTrig = true;
                        break;
                    case SharedCardCageTrigger.TrigLine1:
                        m_IFMuxSignalRoute.IFMuxRFBurstTrigOut = IFMuxRFBurstTrigOut.RFBuIFMxEnTrEn2;
                        m_IsWBBurstTrig = true;
                        break;

                    case SharedCardCageTrigger.NONE:
                    default: // want to disable WB RFBurst as the trig routing
                        m_IFMuxSignalRoute.IFMuxRFBurstTrigOut = IFMuxRFBurstTrigOut.RFBuIFMxDicTrEn;
                        m_IsWBBurstTrig = false;
                        m_WBBurstTrigger.ResetRFBurstTriggerDac();
                        break;
                }
            }
            else
            {
                m_IsWBBurstTrig = t2TriggerLite.IsWBBurstTrig;
                m_WBBurstTrigLine = t2TriggerLite.WBBurstTrigLine;
            }
        }
        #endregion


    }
    /// <summary>
    /// Undoes SetupWBBurstTrigger when this object holds a burst trigger. The DAC and routing are
    /// reset only if the T2Trigger peer does not also own the trigger, and the ownership flag is
    /// cleared either way.
    /// </summary>
    private void ClearWBBurstTrigger()
    {
        if (m_IsWBBurstTrig && m_WBBurstTrigger != null)
        {
            HADS.SigAcq.T2Trigger t2TriggerLite = m_ToronadoTrigger as T2Trigger;
            if (t2TriggerLite == null || (t2TriggerLite != null && !t2TriggerLite.IsWBBurstTrig))
            {
                m_WBBurstTrigger.ResetRFBurstTriggerDac();
                m_WBBurstTrigger.RelBctTriggerEnable = false;
                m_IFMuxSignalRoute.IFMuxRFBurstTrigOut = IFMuxRFBurstTrigOut.RFBuIFMxDicTrEn;
            }
            m_IsWBBurstTrig = false;

        }
    }
	#endregion physics driver standard API

  
    
  }
}
