using Agilent.Physics;
using HADS.SigAcq;

namespace HADS
{
    /// <summary>
    /// This class implements the B2TriggerOutRouter.
    /// </summary>
    public class B2TriggerOutRouter : TriggerOutRouter
    {
        public Latch DigitalTrig1MuxLatch;
        public Latch DigitalTrig2MuxLatch;
        public Latch Trig1OutMuxLatch;
        public Latch Trig2OutMuxLatch;

        private ToronadoTriggerOutRouter m_ToronadoTriggerOutRouter = null;
        private HADS.SigAcq.DifTrigger m_DifTrigger = null;
        private HADS.SigAcq.ToronadoTrigger m_ToronadoTrigger = null;

        private Agilent.Physics.TriggerSource m_Trigger1Source = 0;
        private Agilent.Physics.TriggerSource m_Trigger2Source = 0;

        // Force a recalc and update of trigger1 output routing table in Toronado. This
        // is necessary when the main trigger source is changed since some of  the routes
        // used are based on the main trigger line. At the start of a measurement, this
        // routing is forced to make sure the trigger outs are configured correctly.
        //
        private bool m_forceTrigger1OutRouter = false;
        private bool m_forceTrigger2OutRouter = false;

        /// <summary>
        /// The latches are reprogrammed only when the mux selection changes or a force is pending,
        /// but the enable is written on every set.
        /// </summary>
        public override TriggerOutType Trigger1Out
        {
            set
            {
                if (m_ToronadoTriggerOutRouter != null)
                {
                    // Map out SPORT trigger Sweep Gate Out & Sweep Arm Out (1&2) MUX control to TriggerOutRouter::ExtTrigOutGate[0].
                    // => Xilinx PioTriggerOutSel[5:0]
                    TrigOutputMux trigMux1 = MapTriggerOutTypeToTriggerOutMux(value);
                    bool trigEnable1 = MapTriggerOutTypeToTriggerOutEnable(value);

                    // Update trigger outs base on change or force request
                    //
                    if (trigMux1 != m_ToronadoTriggerOutRouter.Trig1OutputMux || m_forceTrigger1OutRouter)
                    {
                        // Must run before Trig1OutputMux is updated, because the change test
                        // compares against the previous mux.
                        SetupTriggerOutLatches(trigMux1, this.Trigger1Source);       // B2 specific approach

                        m_ToronadoTriggerOutRouter.Trig1OutputMux = trigMux1;
                        // The force is a one-shot flag that is consumed by the next routing
                        // update.
                        m_forceTrigger1OutRouter = false;
                    }

                    m_ToronadoTriggerOutRouter.EnableTrigger1Out = trigEnable1;
                }
            }
        }

        public override TriggerOutType Trigger2Out
        {
            set
            {
                if (m_ToronadoTriggerOutRouter != null)
                {
                    // Map out SPORT trigger Sweep Gate Out & Sweep Arm Out (1&2) MUX control to TriggerOutRouter::ExtTrigOutGate[1].
                    // => Xilinx PioTriggerOutSel[11:6]
                    TrigOutputMux trigMux2 = MapTriggerOutTypeToTriggerOutMux(value);
                    bool trigEnable2 = MapTriggerOutTypeToTriggerOutEnable(value);

                    // Update trigger outs base on change or force request
                    //
                    if (trigMux2 != m_ToronadoTriggerOutRouter.Trig2OutputMux || m_forceTrigger2OutRouter)
                    {
                        // Uses Trigger1Source, because SetupTriggerOutLatches programs the
                        // channel 1 latches for every mux except GateTrigNotSynched.
                        SetupTriggerOutLatches(trigMux2, this.Trigger1Source);       // B2 specific approach

                        m_ToronadoTriggerOutRouter.Trig2OutputMux = trigMux2;
                        m_forceTrigger2OutRouter = false;
                    }

                    m_ToronadoTriggerOutRouter.EnableTrigger2Out = trigEnable2;
                }
            }
        }

        // Trigger1OutPolarity and Trigger2OutPolarity

        public override TriggerOutPolarity Trigger1OutPolarity
        {
            get
            {
                // Positive is reported when no Toronado router is bound.
                TriggerOutPolarity polarity = TriggerOutPolarity.Positive;
                if (m_ToronadoTriggerOutRouter != null)
                {
                    polarity = m_ToronadoTriggerOutRouter.Trigger1OutPolarity;
                }
                return polarity;
            }
            set
            {
                if (m_ToronadoTriggerOutRouter != null)
                {
                    m_ToronadoTriggerOutRouter.Trigger1OutPolarity = value;
                }
            }
        }

        public override TriggerOutPolarity Trigger2OutPolarity
        {
            get
            {
                TriggerOutPolarity polarity = TriggerOutPolarity.Positive;
                if (m_ToronadoTriggerOutRouter != null)
                {
                    polarity = m_ToronadoTriggerOutRouter.Trigger2OutPolarity;
                }
                return polarity;
            }
            set
            {
                if (m_ToronadoTriggerOutRouter != null)
                {
                    m_ToronadoTriggerOutRouter.Trigger2OutPolarity = value;
                }
            }
        }

        public override Agilent.Physics.TriggerSource Trigger1Source
        {
            get
            {
                return m_Trigger1Source;
            }
            set
            {
                // Routes depend on the trigger source, so any source change forces the next
                // Trigger1Out set to reprogram the latches.
                if (value != m_Trigger1Source)
                {
                    m_forceTrigger1OutRouter = true;
                }
                m_Trigger1Source = value;
            }
        }

        public override Agilent.Physics.TriggerSource Trigger2Source
        {
            get
            {
                return m_Trigger2Source;
            }
            set
            {
                // Same one-shot force as Trigger1Source, applied to channel 2.
                if (value != m_Trigger2Source)
                {
                    m_forceTrigger2OutRouter = true;
                }
                m_Trigger2Source = value;
            }
        }


        /// <summary>
        /// Binds this instance to the specified HardwareManager.
        /// </summary>
        /// <param name="hwMgr">The hardware manager.</param>
        public override void Bind(HardwareManager hwMgr)
        {
            DigitalTrig1MuxLatch.Bind(hwMgr);
            DigitalTrig2MuxLatch.Bind(hwMgr);
            Trig1OutMuxLatch.Bind(hwMgr);
            Trig2OutMuxLatch.Bind(hwMgr);

            // Any of these may be null when the hardware is absent, and every later use is
            // null-checked.
            m_DifTrigger = hwMgr.GetHardware("DifTrigger") as HADS.SigAcq.DifTrigger;
            m_ToronadoTrigger = hwMgr.GetHardware("ToronadoTrigger") as HADS.SigAcq.ToronadoTrigger;
            m_ToronadoTriggerOutRouter = hwMgr.GetHardware("ToronadoTriggerOutRouter") as ToronadoTriggerOutRouter;
        }

        /// <summary>
        /// Inits this instance.
        /// </summary>
        public override void Init()
        {
        }

        /// <summary>
        /// Called by Measure when measurements are starting.
        /// </summary>
        public override void MeasuringStarted()
        {
            if (m_ToronadoTriggerOutRouter != null)
            {
                m_ToronadoTriggerOutRouter.MeasuringStarted();
            }
        }

        /// <summary>
        /// Called by Measure when measurements have stopped.
        /// </summary>
        public override void MeasuringStopped()
        {
            if (m_ToronadoTriggerOutRouter != null)
            {
                m_ToronadoTriggerOutRouter.MeasuringStopped();
            }
        }

        //************************************************************************************************
        #region IAlignableHardware implementation

        /// <summary>
        /// Sets up the inject signal to the trigger interpolator.
        /// </summary>
        /// <param name="forAlignment">if set to <c>true</c> [for alignment].</param>
        public void SetupTriggerInterpolatorRoute(bool forAlignment)
        {
            if (forAlignment)
            {
                DigitalTrig1MuxLatch.Set((int)TriggerSourceMux.Sweep_Arm);
                // Output mux value 1 is written directly rather than through a TrigOutputMux name.
                Trig1OutMuxLatch.Set(1);

                if (m_DifTrigger != null)
                    m_DifTrigger.SetupGateArmSignal((ushort)DifTrigger.DifTrigMux.CardTrig1, 0, 0, 0);

                if (m_ToronadoTrigger != null)
                    m_ToronadoTrigger.EnableBBIQTriggerInterpolator(true);

                // Alignment overwrote the route, so the next Trigger1Out set must rebuild it even
                // if its mux looks unchanged.
                m_forceTrigger1OutRouter = true;            // Force update of route next time measurements start
            }
            else
            {
                // Non-alignment settings
                // ----------------------
                switch (m_Trigger1Source)
                {
                    // Sources that DigitalTrig1MuxMainTriggerSetting maps to a real input only
                    // have the interpolator turned off. The latches are left as they are.
                    case Agilent.Physics.TriggerSource.LineTriggerRising:
                    case Agilent.Physics.TriggerSource.TriggerLineIfAvailableElseRfBurstRising:
                    case Agilent.Physics.TriggerSource.ExternalTrigger1Rising:
                    case Agilent.Physics.TriggerSource.ExternalTrigger2Rising:
                    case Agilent.Physics.TriggerSource.CardCageTrigger1Rising:
                    case Agilent.Physics.TriggerSource.CardCageTrigger2Rising:
                        if (m_ToronadoTrigger != null)
                            m_ToronadoTrigger.EnableBBIQTriggerInterpolator(false);
                        break;

                    default:
                        // Other sources have no digital mux input, so the input is turned off and
                        // the same output and interpolator setup as alignment is applied.
                        DigitalTrig1MuxLatch.Set((int)TriggerSourceMux.Off);
                        Trig1OutMuxLatch.Set(1);

                        if (m_DifTrigger != null)
                            m_DifTrigger.SetupGateArmSignal((ushort)DifTrigger.DifTrigMux.CardTrig1, 0, 0, 0);

                        if (m_ToronadoTrigger != null)
                            m_ToronadoTrigger.EnableBBIQTriggerInterpolator(true);

                        m_forceTrigger1OutRouter = true;            // Force update of route next time measurements start
                        break;
                }
            }
        }

        /// <summary>
        /// Explicitly disables the route to the trigger interpolator.  Required e.g. after alignment plus
        /// before saving Alignment to NVRAM.  Called by Measurement during PostMeasurement.
        /// </summary>
        public void DisableTriggerInterpolatorRoute()
        {
            if (m_ToronadoTrigger != null)
                m_ToronadoTrigger.EnableBBIQTriggerInterpolator(false);
        }

        /// <summary>
        /// Disables routing to dif trigger. Use to inject
        /// trigger source into state machine.
        /// </summary>
        /// <param name="forceReset">if set to <c>true</c> forced a reset next call.</param>
        public void DisableMuxRouting(bool forceReset)
        {
            if (DigitalTrig1MuxLatch != null && Trig1OutMuxLatch != null)
            {
                DigitalTrig1MuxLatch.Set((int)TriggerSourceMux.Off);
                // Both channels are parked on SweepArm with their inputs off.
                Trig1OutMuxLatch.Set((int)TrigOutputMux.SweepArm);
            }
            if (DigitalTrig2MuxLatch != null && Trig2OutMuxLatch != null)
            {
                DigitalTrig2MuxLatch.Set((int)TriggerSourceMux.Off);
                Trig2OutMuxLatch.Set((int)TrigOutputMux.SweepArm);
            }

            // Set helper to allow forced update of trigger outs latch route
            //
            m_forceTrigger1OutRouter |= forceReset;
            m_forceTrigger2OutRouter |= forceReset;
        }

        #endregion IAlignableHardware implementation
        //************************************************************************************************
        #region private methods

        /// <summary>
        /// Maps the trigger out type to trigger out mux.
        /// </summary
        // SPORT OUT 1 & 2 both share the routing of same Trigger1Out.
        //
        private TrigOutputMux MapTriggerOutTypeToTriggerOutMux(TriggerOutType arg)
        {
            TrigOutputMux trigMux = TrigOutputMux.SweepArm;
            switch (arg)
            {
                case(TriggerOutType)(B2TriggerOutType.TriggerIn)     :          // Pass thru Un-synched Trig In config
                case(TriggerOutType)(B2TriggerOutType.TriggerDone)   :          // Pass thru Un-synched Trig Done config
                    // Trigger-in and trigger-done share the unsynced trigger gate, which
                    // SetupTriggerOutLatches routes through channel 2 latches.
                    trigMux = TrigOutputMux.GateTrigNotSynched;
                    break;

                case(TriggerOutType)(B2TriggerOutType.SweepWidthTrigger):       // Pass thru EMC_TRIG_OUT
                    trigMux = TrigOutputMux.CpuOut;
                    break;

                // This also covers TriggerArm and any unknown type. Whether the output is driven
                // depends on MapTriggerOutTypeToTriggerOutEnable.
                default:     // Default to Un-synched Trig Arm
                    trigMux = TrigOutputMux.GateArmNotSynched;
                    break;
            }
            return trigMux;
        }

        /// <summary>
        /// Maps the trigger out type to trigger out enable.
        /// </summary>
        /// <param name="arg">The arg.</param>
        /// <returns></returns>
        private bool MapTriggerOutTypeToTriggerOutEnable(TriggerOutType arg)
        {
            bool enableOut;
            switch (arg)
            {
                // When trigger out type with a single trigger instance.
                //
                case (TriggerOutType)(B2TriggerOutType.TriggerIn)       :          // Pass thru Un-synched Trig In config
                case (TriggerOutType)(B2TriggerOutType.TriggerDone)     :          // Pass thru Un-synched Trig Done config
                case (TriggerOutType)(B2TriggerOutType.SweepWidthTrigger):         // Pass thru EMC_TRIG_OUT
                case (TriggerOutType)(B2TriggerOutType.TriggerArm)      :          // Pass thru Un-synched Trig Arm config
                    enableOut = true;
                    break;

                // Any type not listed keeps the output disabled, even though its mux was still set
                // to GateArmNotSynched.
                default:
                    enableOut = false;
                    break;
            }

            return enableOut;
        }

        /// <summary>
        /// Setups the trigger out selection with a latch.
        /// </summary>
        /// <param name="arg">The arg.</param>
        /// <param name="trigSource">The trigger source.</param>
        private void SetupTriggerOutLatches(TrigOutputMux trigMux, Agilent.Physics.TriggerSource trigSource)        // B2 specific approach
        {
            switch (trigMux)
            {
                // Enable EMC_TRIG_OUT for TriggerOutType.SweepWidthOut
                //
                case TrigOutputMux.CpuOut:
                    // CpuOut changes only the Toronado sync latch; the mux latches here are left
                    // untouched.
                    if (m_ToronadoTrigger != null)
                        m_ToronadoTrigger.ml_TrigOutSync.Set(1);
                    break;

                // Select main trigger source for:
                //
                //      TriggerOutType.SweepBegin        // Pass thru Un-synched Trig In config
                //      TriggerOutType.SweepFinished     // Pass thru Un-synched Trig Done config
                //      etc....
                //
                default:
                    if (trigMux == TrigOutputMux.GateTrigNotSynched)
                    {
                        DigitalTrig2MuxLatch.Set((int)TriggerSourceMux.Sweep_Trig_);
                        Trig2OutMuxLatch.Set((int)TrigOutputMux.GateTrigNotSynched);
        
                        if (m_DifTrigger != null)
                            m_DifTrigger.SetupGateTrigSignal((ushort)DifTrigger.DifTrigMux.CardTrig2, 0, 0, 0);
                    }
                    else
                    {
                        // A source with no mapping yields Off, so the arm gate output carries no
                        // input.
                        int digitalMux = DigitalTrig1MuxMainTriggerSetting(trigSource);
                        DigitalTrig1MuxLatch.Set(digitalMux);
                        Trig1OutMuxLatch.Set((int)TrigOutputMux.GateArmNotSynched);
        
                        if (m_DifTrigger != null)
                            m_DifTrigger.SetupGateArmSignal((ushort)DifTrigger.DifTrigMux.CardTrig1, 0, 0, 0);
                        
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns the DigitalTrigMux setting for triggersource arg to be used with
        /// the DigitalTrig1MuxLatch, i.e. for sweep trigger in, sweep trigger gate out
        /// and sweep arm gate out
        /// </summary>
        /// <param name="arg">The arg.</param>
        /// <returns>The mux setting.</returns>
        private int DigitalTrig1MuxMainTriggerSetting(Agilent.Physics.TriggerSource arg)
        {
            int muxSetting;
            switch (arg)
            {
                case Agilent.Physics.TriggerSource.LineTriggerRising:
                case Agilent.Physics.TriggerSource.TriggerLineIfAvailableElseRfBurstRising:
                case Agilent.Physics.TriggerSource.CardCageTrigger1Rising:
                case Agilent.Physics.TriggerSource.CardCageTrigger2Rising:
                        // Line and card cage triggers share the line or trigger-in mux input.
                        muxSetting = (int)TriggerSourceMux.LineTrig_TriggerInLine;
                    break;

                case Agilent.Physics.TriggerSource.ExternalTrigger1Rising:      // Intentional FALL THRU
                case Agilent.Physics.TriggerSource.ExternalTrigger2Rising:
                        muxSetting = (int)TriggerSourceMux.ExternalTrig;
                    break;

                default:
                        muxSetting = (int)TriggerSourceMux.Off;
                    break;
            }
            return muxSetting;
        }
        #endregion
    }
}

#pragma warning restore 0414
