/*
 * Routes trigger outputs through a DifTrigger and a ToronadoTriggerOutRouter, serving as an
 * abstract base whose subclasses decide which output types are enabled. Bind looks both parts up
 * by name in the HardwareManager and takes the SharedTriggerManager singleton. The polarity
 * properties and the measuring start and stop calls pass straight through to the
 * ToronadoTriggerOutRouter, and quietly do nothing or report Positive when none was found. The two
 * SetupDifTrigger overloads turn a shared card-cage trigger or a trigger source into a DifTrigger
 * mux code and program either the arm gate or the trig gate with zero bin and delay.
 */
using Agilent.Physics;
using HADS.SigAcq;

#pragma warning disable 414
#pragma warning disable 169

namespace HADS
{
    public abstract class ExternalToronadoTrigOutRouter : TriggerOutRouter
    {
        /// <summary>
        /// Set by Bind from SharedTriggerManager.Instance and null before that.
        /// </summary>
        protected SharedTriggerManager m_SharedTrigMgr = null;

        /// <summary>
        /// Shared card-cage trigger used by each output, starting as NotConnected; SetupDifTrigger
        /// turns NotConnected into mux code 0.
        /// </summary>
        protected SharedCardCageTrigger m_scctTrigOut1 = SharedCardCageTrigger.NotConnected;
        protected SharedCardCageTrigger m_scctTrigOut2 = SharedCardCageTrigger.NotConnected;

        /// <summary>
        /// Gate chosen for each output, starting at the enum's zero value.
        /// </summary>
        protected ExtTrigOutGate m_gateTrigOut1 = 0;
        protected ExtTrigOutGate m_gateTrigOut2 = 0;

        /// <summary>
        /// Both stay null until Bind. SetupDifTrigger calls m_DifTrigger without a null check, so
        /// Bind must have found a DifTrigger before it runs.
        /// </summary>
        protected DifTrigger m_DifTrigger = null;
        protected ToronadoTriggerOutRouter m_ToronadoTriggerOutRouter = null;
        /// <summary>
        /// Plain stored values; setting them triggers no re-routing here.
        /// </summary>
        protected Agilent.Physics.TriggerSource m_Trigger1Source = 0;
        protected Agilent.Physics.TriggerSource m_Trigger2Source = 0;

        /// <summary>
        /// Subclasses decide which output types switch an output on.
        /// </summary>
        protected abstract bool MapTriggerOutTypeToTriggerOutEnable(TriggerOutType arg);

        /// <summary>
        /// The setters are empty at this level, so assigning an output type has no effect unless a
        /// subclass overrides it.
        /// </summary>
        public override TriggerOutType Trigger1Out
        {
            set
            {}
        }

        public override TriggerOutType Trigger2Out
        {
            set
            {}
        }

        public override Agilent.Physics.TriggerSource Trigger1Source
        {
            get { return m_Trigger1Source; }
            set { m_Trigger1Source = value; }
        }
        public override Agilent.Physics.TriggerSource Trigger2Source
        {
            get { return m_Trigger2Source; }
            set { m_Trigger2Source = value; }
        }

        /// <summary>
        /// With no ToronadoTriggerOutRouter bound, the getter reports Positive and the setter drops
        /// the value.
        /// </summary>
        public override TriggerOutPolarity Trigger1OutPolarity
        {
            get
            {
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

        /// <summary>
        /// The `as` casts give null when a name is missing or the object has another type, which is
        /// why later members test for null.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            m_DifTrigger = hwMgr.GetHardware("DifTrigger") as HADS.SigAcq.DifTrigger;
            m_ToronadoTriggerOutRouter = hwMgr.GetHardware("ToronadoTriggerOutRouter") as ToronadoTriggerOutRouter;

            // Get instance of SharedTriggerManager object.
            // --------------------------------------------------------------------
            m_SharedTrigMgr = SharedTriggerManager.Instance; 

        }

        /// <summary>
        /// Called by Measure when measurements are starting
        /// </summary>
        public override void MeasuringStarted()
        {
            // Forwarded only when a ToronadoTriggerOutRouter was found in Bind.
            if (m_ToronadoTriggerOutRouter != null)
            {
                m_ToronadoTriggerOutRouter.MeasuringStarted();
            }
        }

        /// <summary>
        /// Called by Measure when measurements have stopped
        /// </summary>
        public override void MeasuringStopped()
        {
            if (m_ToronadoTriggerOutRouter != null)
            {
                m_ToronadoTriggerOutRouter.MeasuringStopped();
            }
        }


        /// <summary>
        /// Programs the dif trigger with the desired setting for the external trigger out mux gate.
        /// </summary>
        /// <param name="trig">The shared card cage trigger.</param>
        /// <param name="gate">The gate.</param>
        protected void SetupDifTrigger(SharedCardCageTrigger trig, ExtTrigOutGate gate)
        {
            // Bin and delay are always zero, and trig_mux stays 0 for any trigger other than the
            // two card-cage triggers.
            ushort trig_mux = 0;
            byte bin = 0;
            ushort delay = 0;

            // Apply mux setting for selected trigger out
            switch (trig)
            {
                // For example, ScctTrigger2 with GateTrigNotSynched ends in
                // SetupGateTrigSignal(CardTrig2, 0, 0, 0).
                case SharedCardCageTrigger.ScctTrigger1:
                    trig_mux = (ushort)DifTrigger.DifTrigMux.CardTrig1;
                    break;
                case SharedCardCageTrigger.ScctTrigger2:
                    trig_mux = (ushort)DifTrigger.DifTrigMux.CardTrig2;
                    break;
                default:
                    break;
            }

            // A gate other than the two named ones leaves the DifTrigger untouched.
            switch (gate)
            {
                case ExtTrigOutGate.GateArmNotSynched:
                    m_DifTrigger.SetupGateArmSignal(trig_mux, bin, delay, bin);
                    break;
                case ExtTrigOutGate.GateTrigNotSynched:
                    m_DifTrigger.SetupGateTrigSignal(trig_mux, bin, delay, bin);
                    break;
            }
        }

        /// <summary>
        /// Programs the dif trigger with the desired setting for the external trigger out mux gate.
        /// </summary>
        /// <param name="trig">The trigger.</param>
        /// <param name="gate">The gate.</param>
        protected void SetupDifTrigger(Agilent.Physics.TriggerSource trig, ExtTrigOutGate gate)
        {
            byte bin = 0;
            ushort delay = 0;
            // Any source not listed below maps to Off, so the gate is still programmed but with
            // the route switched off.
            DifTrigger.DifTrigMux sport_route_mux = DifTrigger.DifTrigMux.Off;

            // Apply mux setting if routing for trigger out

            switch (trig)
            {
                case Agilent.Physics.TriggerSource.External2:
                    sport_route_mux = DifTrigger.DifTrigMux.ExtTrig2;
                    break;
                case Agilent.Physics.TriggerSource.External1:
                    sport_route_mux = DifTrigger.DifTrigMux.ExtTrig1;
                    break;
                case Agilent.Physics.TriggerSource.CardCage1:
                    sport_route_mux = DifTrigger.DifTrigMux.CardTrig1;
                    break;
                case Agilent.Physics.TriggerSource.CardCage2:
                    sport_route_mux = DifTrigger.DifTrigMux.CardTrig2;
                    break;
                // Full maps to the line trigger route. For example, Full with GateArmNotSynched
                // calls SetupGateArmSignal(LineTrig, 0, 0, 0).
                case Agilent.Physics.TriggerSource.Full:
                    sport_route_mux = DifTrigger.DifTrigMux.LineTrig;
                    break;
                default:
                    sport_route_mux = DifTrigger.DifTrigMux.Off;
                    break;
            }

            // As in the other overload, unknown gates program nothing.
            switch (gate)
            {
                case ExtTrigOutGate.GateArmNotSynched:
                    m_DifTrigger.SetupGateArmSignal((ushort)sport_route_mux, bin, delay, bin);
                    break;
                case ExtTrigOutGate.GateTrigNotSynched:
                    m_DifTrigger.SetupGateTrigSignal((ushort)sport_route_mux, bin, delay, bin);
                    break;
            }
        }


        /// <summary>
        /// Maps the ExtTrigOutGate trigger out type to trigger out mux.
        /// </summary
        // SPORT OUT 1 & 2 both share the routing of same Trigger1Out.
        //
        protected TriggerOutRouter.TrigOutputMux MapExtTrigOutGateTypeToTriggerOutMux(ExtTrigOutGate gate)
        {
            // The SweepArm start value is never returned, because every gate other than
            // GateTrigNotSynched falls to GateArmNotSynched.
            TrigOutputMux trigMux = TrigOutputMux.SweepArm;
            switch (gate)
            {
                case ExtTrigOutGate.GateTrigNotSynched:
                    trigMux = TrigOutputMux.GateTrigNotSynched;
                    break;
                case ExtTrigOutGate.GateArmNotSynched:
                default:
                    trigMux = TrigOutputMux.GateArmNotSynched;
                    break;
            }
            return trigMux;
        }

    }
}
