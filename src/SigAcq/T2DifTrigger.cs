/*
 * Drives the T2 DIF trigger hardware through Latch fields. SetupTrigger turns a SacqTriggerConfig
 * into the sweep trigger settings: mux source, mode, polarity, trigger level, arm and qualifier
 * settings, and the sync and internal-sweep source selection. SetupDifOutputSignal applies the
 * same source selection to one chosen sweep or gate trig/arm output. Bind must run before any
 * setter so the latches are attached to the hardware manager, and Init then sets the four
 * extension mode latches to Off. The mode setters and the card cage and rear-panel mux setters
 * read the latch first and write only when the value changes, so a repeated setup does not rewrite
 * unchanged values.
 */
using Agilent.Physics;
using Agilent.PhysicsServices;
using Agilent.Physics.Tools;


namespace HADS.SigAcq
{
    /// <summary>
    /// Extends DifTrigger. It overrides Bind, Init, SetupTrigger, SetGateTrigMux, SetGateArmMux and
    /// SetIntSwpMuxSource, and calls inherited setters such as SetSweepTrigMux,
    /// SetSweepTriggerPolarity and GetSharedTrigger.
    /// </summary>
    public class T2DifTrigger : DifTrigger
    {
        /// <summary>
        /// Numbering starts at Off = 0 and counts up in declaration order, so a member's position
        /// is its numeric value.
        /// </summary>
        public enum RearPanelTrigOutMux { Off = 0, TrigOut1, TrigOut2, CCTrig1, CCTrig2 };
        /// <summary>
        /// Every value is given explicitly, so reordering the members does not change the numbers
        /// they stand for.
        /// </summary>
        public enum CardCageTrigOutMux { Off = 0, ExtTrig1 = 1, ExtTrig2 = 2, TrigOut1 = 3, TrigOut2 = 4, LineTrig = 5, AnalogIfTrig = 6, IntSweep = 7 };
        /// <summary>
        /// Cast to ushort and written to the four extension mode latches. Off = 0 is what Init
        /// writes, and it is what SetupTrigger leaves for the arm mode when settled triggering is
        /// not requested.
        /// </summary>
        public enum T2DifTrigMode { Off = 0, Polarized, SettledTrigger, QualifiedSettled };

        /// <summary>
        /// Cast to ushort and written as the mux select, so declaration order fixes each value (Off
        /// = 0 through StepCal = 10). SetupTrigger also casts the result of GetSharedTrigger
        /// straight into this type.
        /// </summary>
        public enum T2DifTrigMux
        {
            Off = 0,
            ExtTrig1,
            ExtTrig2,
            CardTrig1,
            CardTrig2,
            LineTrig,
            AnalogIfTrig,
            InterpAlignTrig,
            /// <summary>
            /// Value 8. SetGateTrigMux and SetGateArmMux map this source to QualifiedSettled
            /// instead of Polarized.
            /// </summary>
            IntSweepTrig,
            ASGTrig,
            StepCal
        }

        /// <summary>
        /// Receives a T2DifTrigMode value. SetSweepArmMode writes it only when it differs from what
        /// the latch currently holds.
        /// </summary>
        public Latch ml_ExtSweepArmMode;   //  Serial:   E[0-2], T[0-7]
        public Latch ml_ExtSweepTrigMode;  //  Raw
        public Latch ml_ExtGateArmMode;    //  Serial:   E[3-5], T[10-15]
        public Latch ml_ExtGateTrigMode;   //  Raw

        /// <summary>
        /// Written through SetCardCageTrigMux. SetupTrigger writes 1 to the first mux when ExtTrig1
        /// is routed to card cage trigger 1.
        /// </summary>
        public Latch ml_CardCageTrig1Mux;     // top level parallel
        public Latch ml_CardCageTrig2Mux;

        /// <summary>
        /// SetCardCageTrigEnable writes these as 1 or 0 without comparing first.
        /// </summary>
        public Latch ml_CardCageTrig1Enable; // card cage trig enable serial bits
        public Latch ml_CardCageTrig2Enable;
        /// <summary>
        /// Output 2 is written through SetRearPanelTrig2Mux with a byte value.
        /// </summary>
        public Latch ml_RearPanelTriggerOutput2;
        public Latch ml_RearPanelTriggerOutput1;

        // sync controls V3
        public Latch ml_SyncClockSource;
        /// <summary>
        /// SetSyncControl writes to these four latches only when every one of them is non-null and
        /// bound.
        /// </summary>
        public Latch ml_SyncSource;
        public Latch ml_SyncExtDriveEnable;
        public Latch ml_IntSweepOutputMux;

        // 2D int. sweep controls
        public Latch ml_IntSweepSourceSelect;

        /// <summary>
        /// Binds the base class first, then every latch field. Each field must already hold a
        /// Latch, because Bind is called on it directly, and the setters below depend on this
        /// having run.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);

            ml_ExtSweepArmMode.Bind(hwMgr);
            ml_ExtSweepTrigMode.Bind(hwMgr);
            ml_ExtGateArmMode.Bind(hwMgr);
            ml_ExtGateTrigMode.Bind(hwMgr);

            ml_CardCageTrig1Mux.Bind(hwMgr);
            ml_CardCageTrig2Mux.Bind(hwMgr);
            ml_CardCageTrig1Enable.Bind(hwMgr);
            ml_CardCageTrig2Enable.Bind(hwMgr);

            ml_RearPanelTriggerOutput2.Bind(hwMgr);
            ml_RearPanelTriggerOutput1.Bind(hwMgr);

            ml_SyncClockSource.Bind(hwMgr);
            ml_SyncSource.Bind(hwMgr);
            ml_SyncExtDriveEnable.Bind(hwMgr);
            ml_IntSweepOutputMux.Bind(hwMgr);

            ml_IntSweepSourceSelect.Bind(hwMgr);
        }

        /// <summary>
        /// Writes Off straight to the four mode latches rather than through the SetXxxMode helpers,
        /// so they are written even if they already read Off.
        /// </summary>
        public override void Init()
        {
            // Leave the DIF Signal Extension interface trigger-free, but prepared
            // for triggering.
            base.Init();
            ml_ExtSweepArmMode.Set((ushort)T2DifTrigMode.Off);
            ml_ExtSweepTrigMode.Set((ushort)T2DifTrigMode.Off);
            ml_ExtGateArmMode.Set((ushort)T2DifTrigMode.Off);
            ml_ExtGateTrigMode.Set((ushort)T2DifTrigMode.Off);
        }



        /// <summary>
        /// Works in three stages: choose the trig and arm modes from the control route and
        /// UseSettled, pick the mux source from TriggerType (setting polarity and level along the
        /// way), then write the mux, mode, qualifier, arm, sync and internal-sweep latches.
        /// </summary>
        public override bool SetupTrigger(SacqTriggerConfig trigger)
        {
            bool ok = true;

            T2DifTrigMux sweepTrigMux = T2DifTrigMux.Off;
            T2DifTrigMode sweepTrigMode = T2DifTrigMode.Off;
            T2DifTrigMode sweepArmMode = T2DifTrigMode.Off;
            bool sweepTrigPolarityInverted = false;

            // On these two routes the settled-or-polarized choice goes onto the trigger mode, and
            // the arm mode is left Off.
            if (trigger.TriggerControlRoute == SacqTriggerConfig.TriggerControlRouteType.ToronadoTriggerNoSync ||
                trigger.TriggerControlRoute == SacqTriggerConfig.TriggerControlRouteType.ToFeldsparRxTrig)
                sweepTrigPolarityInverted = true;

            // Setup the ARM/GATE (sweep trigger acquisition signals) to polarized or qualified settled.
            // ARM and GATE will be the same for trigger pair synchronization off (no bits negotiation).
            //  Trig settled is only allowed for triggering device to be supplied an external trigger, so
            //  If the settled mode is set the ARM bit ends to the PLL, and the TRIG bit routes to the card cage.

            if (sweepTrigPolarityInverted)
            {
                // Example: with UseSettled on a NoSync route, the trigger mode is SettledTrigger
                // and the arm mode is Off. On any other route, the arm mode is QualifiedSettled
                // and the trigger mode is Polarized.
                if (trigger.UseSettled)
                    sweepTrigMode = T2DifTrigMode.SettledTrigger;
                else
                    sweepTrigMode = T2DifTrigMode.Polarized;
            }
            else
            {
                //
                // ARMS are no longer sent over dif signal extension.  ARMS are sent on a special comm on 31.25 Mbps channel
                // No need to set the ARM mode... turn the bits off.
                // The RefPlanes and strobes signal extensions still use the ARM mode... so still modify it if necessary
                //
                if (trigger.UseSettled)
                    sweepArmMode = T2DifTrigMode.QualifiedSettled;

                // sweep trigger mode will be inverted at interpolation and alignment block
                sweepTrigMode = T2DifTrigMode.Polarized;
            }

            // RFBCT is reset for every source except IQBurst and Period with RFBurst frame sync.
            // AnyPeriod with RFBurst still resets, because only TriggerSource.Period is tested
            // here.
            if (trigger.TriggerType != TriggerSource.IQBurst &&
                (trigger.TriggerType != TriggerSource.Period ||
                trigger.FrameSyncMode != PeriodTrigSyncSource.RFBurst))
                ResetRFBCT();

            //Edge trigger does not invert trigger polarity here, only the ApplyChanges. Other sources invert here to be
            //compatible with older FPGA
            bool sweepTrigPolarityInversion;
            // Only the ToronadoTrigger route passes the requested slope inversion to the polarity
            // setters below. Every other route passes false.
            if (trigger.TriggerControlRoute == SacqTriggerConfig.TriggerControlRouteType.ToronadoTrigger)
            {
                sweepTrigPolarityInversion = trigger.TriggerSlopeInvert;
            }
            else
            {
                sweepTrigPolarityInversion = false;
            }


            // Each branch picks the mux source. Most also set polarity and, for external or RF
            // burst inputs, a trigger level. Msec and Step set no polarity, so whatever polarity
            // an earlier setup left stays in place.
            if (trigger.TriggerType == TriggerSource.Line)
            {
                sweepTrigMux = T2DifTrigMux.LineTrig;
                SetSweepTriggerPolarity(sweepTrigPolarityInversion);
            }
            else if (trigger.TriggerType == TriggerSource.ExtTrig2)
            {
                sweepTrigMux = T2DifTrigMux.ExtTrig2;
                SetSweepTriggerPolarity(sweepTrigPolarityInversion);
                SetExtTrigLevel(ExtTrigPort.ExtTrig2, trigger.TriggerLevel);
            }
            else if (trigger.TriggerType == TriggerSource.ExtTrig1)
            {
                // With the card cage route, ExtTrig1 is sent to card cage trigger 1 instead.
                // sweepTrigMux stays Off, so the sweep trigger mux is written Off below, and no
                // polarity or level is set.
                if (trigger.TriggerControlRoute == SacqTriggerConfig.TriggerControlRouteType.ToCardCageTrigger1)
                {
                    SetCardCageTrigMux(SharedCardCageTrigger.T2SHRD1DATA, 1); // Just treat the mux as ON/OFF for the rear panel ext trig
                    SetCardCageTrigEnable(SharedCardCageTrigger.T2SHRD1DATA, true);
                }
                else
                {
                    sweepTrigMux = T2DifTrigMux.ExtTrig1;
                    SetSweepTriggerPolarity(sweepTrigPolarityInversion);
                    SetExtTrigLevel(ExtTrigPort.ExtTrig1, trigger.TriggerLevel);
                }
            }
            else if (trigger.TriggerType == TriggerSource.IQBurst)
            {
                sweepTrigMux = T2DifTrigMux.AnalogIfTrig;
                // The analog IF burst path takes the opposite polarity: with no slope inversion
                // requested it passes true. The level is offset by the external amp correction;
                // for example, a level of -20 with an adjust of 3 gives -23.
                SetSweepTriggerPolarity(!sweepTrigPolarityInversion);
                SetRFBurstTrigLevel(trigger.TriggerLevel - trigger.ExtAmpCorBurstTriggerAdjust);
            }
            else if (trigger.TriggerType == TriggerSource.Period ||
                     trigger.TriggerType == TriggerSource.AnyPeriod)
            {
                switch (trigger.FrameSyncMode)
                {
                    case PeriodTrigSyncSource.ExtTrig2Port:
                        sweepTrigMux = T2DifTrigMux.ExtTrig2;
                        SetSweepTriggerPolarity(sweepTrigPolarityInversion);
                        SetExtTrigLevel(ExtTrigPort.ExtTrig2, trigger.TriggerLevel);
                        break;
                    case PeriodTrigSyncSource.ExtTrig1Port:
                        sweepTrigMux = T2DifTrigMux.ExtTrig1;
                        SetSweepTriggerPolarity(sweepTrigPolarityInversion);
                        SetExtTrigLevel(ExtTrigPort.ExtTrig1, trigger.TriggerLevel);
                        break;
                    case PeriodTrigSyncSource.RFBurst:
                        sweepTrigMux = T2DifTrigMux.AnalogIfTrig;
                        SetSweepTriggerPolarity(!sweepTrigPolarityInversion);
                        SetRFBurstTrigLevel(trigger.TriggerLevel - trigger.ExtAmpCorBurstTriggerAdjust);
                        break;
                    case PeriodTrigSyncSource.CardCageTrigger:
                        // The shared trigger number is cast directly to T2DifTrigMux, so it must
                        // line up with the enum's numbering.
                        sweepTrigMux = (T2DifTrigMux)GetSharedTrigger(trigger.CurrentCardCageTrigger);
                        SetSweepTriggerPolarity(sweepTrigPolarityInversion);
                        break;
                }
            }
            else if (trigger.TriggerType == TriggerSource.Msec)
            {
                sweepTrigMux = T2DifTrigMux.ASGTrig;
            }
            else if (trigger.TriggerType == TriggerSource.CardCageTrigger1)
            {
                sweepTrigMux = T2DifTrigMux.CardTrig1;
                SetSweepTriggerPolarity(sweepTrigPolarityInversion);
            }
            else if (trigger.TriggerType == TriggerSource.CardCageTrigger2)
            {
                sweepTrigMux = T2DifTrigMux.CardTrig2;
                SetSweepTriggerPolarity(sweepTrigPolarityInversion);
            }
            else if (trigger.TriggerType == TriggerSource.Step)
            {
                sweepTrigMux = T2DifTrigMux.StepCal;
            }
            // Im/Re trigger sources are not allowed on this architecture.
            else if (trigger.TriggerType == TriggerSource.IFCarTrigger)
            {
            }
            else if (trigger.TriggerType == TriggerSource.SourceCorBBpulse)
            {
            }

            // Mux and mode are written after the branch. This includes Off for sources that choose
            // no mux, such as IFCarTrigger and SourceCorBBpulse.
            SetSweepTrigMux((ushort)sweepTrigMux);
            SetSweepTrigMode((ushort)sweepTrigMode);
            SetSweepTrigQualMux(0);

            // The qualifier is inverted only for paired sync on the NoSync route. Every other case
            // writes 0.
            if (trigger.PairedSync && trigger.TriggerControlRoute == SacqTriggerConfig.TriggerControlRouteType.ToronadoTriggerNoSync)
                SetSweepTrigQualInv(1); //Rising (inversion)
            else
                SetSweepTrigQualInv(0);

            // On the two inverting routes the arm mode is forced to 0 (Off). Otherwise the Off or
            // QualifiedSettled value chosen above is written. The arm mux, inversion and
            // qualifiers are then cleared on every call.
            if (!sweepTrigPolarityInverted)
                SetSweepArmMode((ushort)sweepArmMode);
            else
                SetSweepArmMode(0);
                
            SetSweepArmMux(0);
            SetSweepArmInv(0);
            SetSweepArmQualMux(0);
            SetSweepArmQualInv(0);
            // Sync routing and the internal sweep source are applied last. Both setters write
            // nothing when their latches are missing or unbound.
            SetSyncControl(trigger.CurrentSyncRoute);
            SetIntSwpMuxSource(trigger.IntSweepSource);

            return ok;
        }

        /// <summary>
        /// Sets up the mux source and mode of the
        /// sweep trigger, arm trigger, gate trigger or gate arm.
        /// </summary>
        public virtual void SetupDifOutputSignal(SacqTriggerConfig trigger, DifTrigger.DifOutputSignal difOutSig)
        {
            // With no control route nothing is written. Unlike SetupTrigger, the mode here depends
            // only on UseSettled, the slope inversion setting is not read, and ExtTrig1 is never
            // sent to the card cage.
            if (trigger.TriggerControlRoute == SacqTriggerConfig.TriggerControlRouteType.None)
                return;
            T2DifTrigMux sweepTrigMux = T2DifTrigMux.Off;
            T2DifTrigMode sweepTrigMode = T2DifTrigMode.Off;
            // Starts false and is negated only for IQBurst and for RF burst period triggers. It
            // therefore ends true for those two cases and false for all others.
            bool sweepTrigPolarityInverted = false;

            if (trigger.UseSettled)
                sweepTrigMode = T2DifTrigMode.SettledTrigger;
            else
                sweepTrigMode = T2DifTrigMode.Polarized;

            if (trigger.TriggerType == TriggerSource.Line)
            {
                sweepTrigMux = T2DifTrigMux.LineTrig;
            }
            else if (trigger.TriggerType == TriggerSource.ExtTrig2)
            {
                sweepTrigMux = T2DifTrigMux.ExtTrig2;
                SetExtTrigLevel(ExtTrigPort.ExtTrig2, trigger.TriggerLevel);
            }
            else if (trigger.TriggerType == TriggerSource.ExtTrig1)
            {
                    sweepTrigMux = T2DifTrigMux.ExtTrig1;
                    SetExtTrigLevel(ExtTrigPort.ExtTrig1, trigger.TriggerLevel);
            }
            else if (trigger.TriggerType == TriggerSource.IQBurst)
            {
                sweepTrigMux = T2DifTrigMux.AnalogIfTrig;
                sweepTrigPolarityInverted = !sweepTrigPolarityInverted;
                SetRFBurstTrigLevel(trigger.TriggerLevel - trigger.ExtAmpCorBurstTriggerAdjust);
            }
            else if (trigger.TriggerType == TriggerSource.Period ||
                     trigger.TriggerType == TriggerSource.AnyPeriod)
            {
                switch (trigger.FrameSyncMode)
                {
                    case PeriodTrigSyncSource.ExtTrig2Port:
                        sweepTrigMux = T2DifTrigMux.ExtTrig2;
                        SetExtTrigLevel(ExtTrigPort.ExtTrig2, trigger.TriggerLevel);
                        break;
                    case PeriodTrigSyncSource.ExtTrig1Port:
                        sweepTrigMux = T2DifTrigMux.ExtTrig1;
                        SetExtTrigLevel(ExtTrigPort.ExtTrig1, trigger.TriggerLevel);
                        break;
                    case PeriodTrigSyncSource.RFBurst:
                        sweepTrigMux = T2DifTrigMux.AnalogIfTrig;
                        sweepTrigPolarityInverted = !sweepTrigPolarityInverted;
                        SetRFBurstTrigLevel(trigger.TriggerLevel - trigger.ExtAmpCorBurstTriggerAdjust);
                        break;
                    case PeriodTrigSyncSource.CardCageTrigger:
                        sweepTrigMux = (T2DifTrigMux)GetSharedTrigger(trigger.CurrentCardCageTrigger);
                        break;
                }
            }
            else if (trigger.TriggerType == TriggerSource.Msec)
            {
                sweepTrigMux = T2DifTrigMux.ASGTrig;
            }
            else if (trigger.TriggerType == TriggerSource.CardCageTrigger1)
            {
                sweepTrigMux = T2DifTrigMux.CardTrig1;
            }
            else if (trigger.TriggerType == TriggerSource.CardCageTrigger2)
            {
                sweepTrigMux = T2DifTrigMux.CardTrig2;
            }
            else if (trigger.TriggerType == TriggerSource.Step)
            {
                sweepTrigMux = T2DifTrigMux.StepCal;
            }
            // Im/Re trigger sources are not allowed on this architecture.
            else if (trigger.TriggerType == TriggerSource.IFCarTrigger)
            {
            }
            else if (trigger.TriggerType == TriggerSource.SourceCorBBpulse)
            {
            }

            // Only the group selected by difOutSig is written, and its qualifier mux and inversion
            // are cleared to 0. The gate muxes are set through base, which skips this class's
            // SetGateTrigMux and SetGateArmMux overrides; those overrides would otherwise replace
            // the UseSettled-based mode with one derived from the mux.
            switch (difOutSig)
            {
                case DifTrigger.DifOutputSignal.SweepTrig:
                    base.SetSweepTrigMux((ushort)sweepTrigMux);
                    SetSweepTrigMode((ushort)sweepTrigMode);
                    SetSweepTrigInv((byte)(sweepTrigPolarityInverted ? 1 : 0));
                    SetSweepTrigQualMux(0);
                    SetSweepTrigQualInv(0);
                    break;

                case DifTrigger.DifOutputSignal.SweepArm:
                    base.SetSweepArmMux((ushort)sweepTrigMux);
                    SetSweepArmMode((ushort)sweepTrigMode);
                    SetSweepArmInv((byte)(sweepTrigPolarityInverted ? 1 : 0));
                    SetSweepArmQualMux(0);
                    SetSweepArmQualInv(0);
                    break;

                case DifTrigger.DifOutputSignal.GateTrig:
                    base.SetGateTrigMux((ushort)sweepTrigMux);
                    SetGateTrigMode((ushort)sweepTrigMode);
                    SetGateTrigInv((byte)(sweepTrigPolarityInverted ? 1 : 0));
                    SetGateTrigQualMux(0);
                    SetGateTrigQualInv(0);
                    break;

                case DifTrigger.DifOutputSignal.GateArm:
                    base.SetGateArmMux((ushort)sweepTrigMux);
                    SetGateArmMode((ushort)sweepTrigMode);
                    SetGateArmInv((byte)(sweepTrigPolarityInverted ? 1 : 0));
                    SetGateArmQualMux(0);
                    SetGateArmQualInv(0);
                    break;
            }
        }

        /// <summary>
        /// Writes the mux, then derives the gate trigger mode from it: Off gives Off, IntSweepTrig
        /// (8) gives QualifiedSettled (3), and any other source gives Polarized (1).
        /// </summary>
        public override void SetGateTrigMux(ushort value)
        {
            base.SetGateTrigMux(value);
            ushort ser = (value == ((ushort)T2DifTrigMux.Off)) ? ((ushort)T2DifTrigMode.Off) : ((value == ((ushort)T2DifTrigMux.IntSweepTrig)) ? ((ushort)T2DifTrigMode.QualifiedSettled) : ((ushort)T2DifTrigMode.Polarized));
            SetGateTrigMode(ser);
        }

        /// <summary>
        /// Applies the same mux-to-mode rule as SetGateTrigMux to the gate arm latches.
        /// </summary>
        public override void SetGateArmMux(ushort value)
        {
            base.SetGateArmMux(value);
            ushort ser = (value == ((ushort)T2DifTrigMux.Off)) ? ((ushort)T2DifTrigMode.Off) : ((value == ((ushort)T2DifTrigMux.IntSweepTrig)) ? ((ushort)T2DifTrigMode.QualifiedSettled) : ((ushort)T2DifTrigMode.Polarized));
            SetGateArmMode(ser);
        }

        /// <summary>
        /// Reads the latch and writes only when the value differs, so repeating a setup with the
        /// same mode causes no latch write.
        /// </summary>
        public virtual void SetSweepArmMode(ushort value)
        {
            ushort armMode = 0;
            ml_ExtSweepArmMode.Get(ref armMode);

            if (armMode != value)
            {
                ml_ExtSweepArmMode.Set(value);
            }
        }

        /// <summary>
        /// Uses the same compare-before-write pattern on the sweep trigger mode latch.
        /// </summary>
        public virtual void SetSweepTrigMode(ushort value)
        {
            ushort trigMode = 0;
            ml_ExtSweepTrigMode.Get(ref trigMode);

            if (trigMode != value)
            {
                ml_ExtSweepTrigMode.Set(value);
            }
        }

        /// <summary>
        /// Uses the same compare-before-write pattern on the gate arm mode latch.
        /// </summary>
        public virtual void SetGateArmMode(ushort value)
        {
            ushort trigMode = 0;
            ml_ExtGateArmMode.Get(ref trigMode);

            if (trigMode != value)
            {
                ml_ExtGateArmMode.Set(value);
            }
        }

        /// <summary>
        /// Uses the same compare-before-write pattern on the gate trigger mode latch.
        /// </summary>
        public virtual void SetGateTrigMode(ushort value)
        {
            ushort trigMode = 0;
            ml_ExtGateTrigMode.Get(ref trigMode);

            if (trigMode != value)
            {
                ml_ExtGateTrigMode.Set(value);
            }
        }

        //----------
        // top-level controls for card cage triggers
        //----------
        public virtual void SetCardCageTrigEnable(SharedCardCageTrigger scct, bool enable)
        {
            // Any other SharedCardCageTrigger value falls through the switch and writes nothing.
            // The enable is written even when it is unchanged.
            ushort ena = (ushort)(enable ? 1 : 0);
            switch (scct)
            {
                case SharedCardCageTrigger.T2SHRD1DATA:
                    ml_CardCageTrig1Enable.Set(ena);
                    break;
                case SharedCardCageTrigger.T2SHRD2DATA:
                    ml_CardCageTrig2Enable.Set(ena);
                    break;
            }
        }

        /// <summary>
        /// Compares with the current latch value before writing. Values of scct other than the two
        /// shared data lines are ignored.
        /// </summary>
        public virtual void SetCardCageTrigMux(SharedCardCageTrigger scct, ushort value)
        {
            ushort mux = 0;
            switch (scct)
            {
                case SharedCardCageTrigger.T2SHRD1DATA:
                    ml_CardCageTrig1Mux.Get(ref mux);
                    if (mux != value)
                        ml_CardCageTrig1Mux.Set(value);
                    break;

                case SharedCardCageTrigger.T2SHRD2DATA:
                    ml_CardCageTrig2Mux.Get(ref mux);
                    if (mux != value)
                        ml_CardCageTrig2Mux.Set(value);
                    break;
            }
        }

        /// <summary>
        /// Applies the compare-before-write pattern to the rear-panel output 2 latch, using a byte
        /// value.
        /// </summary>
        public virtual void SetRearPanelTrig2Mux(byte value)
        {
            byte mux = 0;
            ml_RearPanelTriggerOutput2.Get(ref mux);
            if (mux != value)
                ml_RearPanelTriggerOutput2.Set(value);
        }

        /// <summary>
        /// Does nothing when the select latch is missing or unbound. T2IntSweep and any unlisted
        /// source write 0, ExtSync writes 1, and IntSync writes 2.
        /// </summary>
        public override void SetIntSwpMuxSource(SacqTriggerConfig.IntSweepSourceSelect intSweepSource)
        {
            if( ml_IntSweepSourceSelect != null && ml_IntSweepSourceSelect.Bound )
            {
                switch(intSweepSource)
                {
                    case SacqTriggerConfig.IntSweepSourceSelect.T2IntSweep:
                    ml_IntSweepSourceSelect.Set(0);
                    break;

                    case SacqTriggerConfig.IntSweepSourceSelect.ExtSync:
                    ml_IntSweepSourceSelect.Set(1);
                    break;

                    case SacqTriggerConfig.IntSweepSourceSelect.IntSync:
                    ml_IntSweepSourceSelect.Set(2);
                    break;

                    default:
                    ml_IntSweepSourceSelect.Set(0);
                    break;
                }
            }
        }

        /// <summary>
        /// Acts only when all four sync latches exist and are bound. Source, destination and none
        /// all write the same four values, and any other SyncConfig value writes nothing.
        /// </summary>
        private void SetSyncControl( SyncConfig syncRoute )
        {
            if( ml_SyncClockSource != null && ml_SyncClockSource.Bound &&
                ml_SyncSource != null && ml_SyncSource.Bound &&
                ml_SyncExtDriveEnable != null && ml_SyncExtDriveEnable.Bound &&
                ml_IntSweepOutputMux != null && ml_IntSweepOutputMux.Bound )
            {
                switch( syncRoute )
                {
                    case SyncConfig.source:
                    case SyncConfig.destination:
                        ml_SyncClockSource.Set(1);
                        ml_SyncSource.Set(1);
                        ml_SyncExtDriveEnable.Set(1);
                        ml_IntSweepOutputMux.Set(2);
                        break;

                    case SyncConfig.none:
                        ml_SyncClockSource.Set(1);
                        ml_SyncSource.Set(1);
                        ml_SyncExtDriveEnable.Set(1);
                        ml_IntSweepOutputMux.Set(2);
                        break;
                }
            }
        }

    }
}
