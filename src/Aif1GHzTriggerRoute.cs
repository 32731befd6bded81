using Agilent.Physics;
using Keysight.Physics.IVIDriverAdapter;

namespace HADS
{
    /// <exclude/>
    public class Aif1GHzTriggerRoute : AuxWBAifTriggerRoute
    {
        #region Member data
        /// <summary>
        /// GPIO ports 1 to 3 map to these muxes in GetIOPort; other port numbers map to nothing.
        /// </summary>
        protected BasicMux m_Gpio1 = null;
        protected BasicMux m_Gpio2 = null;
        protected BasicMux m_Gpio3 = null;
        protected BasicMux m_Aif1GHzSettledOutToBackplane = null;
        protected BasicMux m_Aif1GHzSyncOutToBackplane = null;
        protected MuxInSingleOut m_Trig1 = null;
        protected MuxInSingleOut m_Trig2 = null;
        protected MuxInSingleOut m_ExtTrigIntoDigitizer = null;

        // flag to indicate if all relevant hardware was found  
        protected bool m_ValidHardware = false;
        #endregion

        #region Properties
        public Aif1GHzSignalsOutToBackplane SettledOutToBackplane
        {
            get
            {
                // StaticOrExternalTrig is reported when the mux is missing, so an unbound mux
                // reads the same as a mux set to that value.
                Aif1GHzSignalsOutToBackplane result = Aif1GHzSignalsOutToBackplane.StaticOrExternalTrig;
                if (null != m_Aif1GHzSettledOutToBackplane)
                {
                    // The raw mux value is cast straight to the enum, so the enum values must
                    // match the hardware mux codes.
                    result = (Aif1GHzSignalsOutToBackplane)m_Aif1GHzSettledOutToBackplane.CurrentMuxValue;
                }

                return result;
            }
            set
            {
                if (null != m_Aif1GHzSettledOutToBackplane)
                {
                    m_Aif1GHzSettledOutToBackplane.CurrentMuxValue = (int)value;
                }
            }
        }

        public Aif1GHzSignalsOutToBackplane SyncOutToBackplane
        {
            get
            {
                Aif1GHzSignalsOutToBackplane result = Aif1GHzSignalsOutToBackplane.StaticOrExternalTrig;
                if (null != m_Aif1GHzSyncOutToBackplane)
                {
                    result = (Aif1GHzSignalsOutToBackplane)m_Aif1GHzSyncOutToBackplane.CurrentMuxValue;
                }

                return result;
            }
            set
            {
                if (null != m_Aif1GHzSyncOutToBackplane)
                {
                    m_Aif1GHzSyncOutToBackplane.CurrentMuxValue = (int)value;
                }
            }
        }

        /// <summary>
        /// Aif1GHzTriggerRoute.ValidHardware
        /// </summary>
        public override bool ValidHardware
        {
            get { return m_ValidHardware; }
        }

        #endregion

        #region HADS HW interface

        /// <summary>
        /// Aif1GHzTriggerRoute.Bind
        /// </summary>
        override public void Bind(HardwareManager hwMgr)
        {
            m_Gpio1 = hwMgr.GetHardware("Gpio1Mux") as BasicMux;
            m_Gpio2 = hwMgr.GetHardware("Gpio2Mux") as BasicMux;
            m_Gpio3 = hwMgr.GetHardware("Gpio3Mux") as BasicMux;
            m_Aif1GHzSettledOutToBackplane = hwMgr.GetHardware("SettledOutputMux") as BasicMux;
            m_Aif1GHzSyncOutToBackplane = hwMgr.GetHardware("SyncOutputMux") as BasicMux;
            m_Trig1 = hwMgr.GetHardware("Trig1OutputMux") as MuxInSingleOut;
            m_Trig2 = hwMgr.GetHardware("Trig2OutputMux") as MuxInSingleOut;
            m_ExtTrigIntoDigitizer = hwMgr.GetHardware("ExtTrigDigitizerInputMux") as MuxInSingleOut;
        }

        /// <summary>
        /// Aif1GHzTriggerRoute.Init
        /// </summary>
        override public void Init()
        {
            // check that we're here
            if ((null != m_Gpio1)
                && (null != m_Gpio2)
                && (null != m_Gpio3)
                && (null != m_Aif1GHzSettledOutToBackplane)
                && (null != m_Aif1GHzSyncOutToBackplane))
            {
                // The trigger muxes are not part of this check, so ValidHardware can be true while
                // SetSignal would still fail on a null Trig1 or Trig2.
                m_ValidHardware = true;
                // Now do a standard reset
                m_Aif1GHzSettledOutToBackplane.CurrentMuxValue = 0;
                // Zero is the reset position for both backplane outputs, matching the value
                // DisableAllUnusedPorts writes to idle GPIO ports.
                m_Aif1GHzSyncOutToBackplane.CurrentMuxValue = 0;
            }
        }


        #endregion
        #region Trigger Setup Methods

        public override bool SetupIntSwpToIOPortIn(int inputPort, int settledPort, SigAcq.SacqTriggerConfig trigConfig)
        {
            // The settled port is set before the others are disabled; the disable step skips it,
            // so its value of 4 survives.
            BasicMux settledPortMux = GetIOPort(settledPort);
            if (settledPortMux != null)
            {
                settledPortMux.CurrentMuxValue = 4; // OUTP : settled
            }

            BasicMux inputPortMux = GetIOPort(inputPort);
            if (inputPortMux != null)
            {
                inputPortMux.CurrentMuxValue = 1; // INP : internal sweep
            }

            // Any of ports 1 to 3 that is neither the input nor the settled port is driven to 0.
            DisableAllUnusedPorts(inputPort, settledPort);

            // CITM and IFOutOnly are either under/over acquisition and could ultimately
            // be trigger
            if (this.m_ExtTrigIntoDigitizer != null)
            {
                this.m_ExtTrigIntoDigitizer.CurrentMuxValue = 0;
            }
            return true;
        }
        
        public override bool SetupRearPanelToExtTriggerIn(int settledPort, SigAcq.SacqTriggerConfig trigConfig)
        {
            BasicMux settledPortMux = GetIOPort(settledPort);
            if (settledPortMux != null)
            {
                settledPortMux.CurrentMuxValue = 4; // OUTP : settled
            }

            // Passing -1 as the input port means no port is excluded as an input, so only the
            // settled port is kept.
            DisableAllUnusedPorts(-1, settledPort);

            if (this.m_ExtTrigIntoDigitizer != null)
            {
                // The not-routed flag disconnects the digitizer trigger input from every internal
                // source.
                this.m_ExtTrigIntoDigitizer.CurrentMuxValue = m_ExtTrigIntoDigitizer.MuxNotRoutedFlag;
            }
            return true;
        }

        public override bool SetupIntSwpToExtTriggerIn(int settledPort, SigAcq.SacqTriggerConfig trigConfig)
        {
            BasicMux settledPortMux = GetIOPort(settledPort);
            if (settledPortMux != null)
            {
                settledPortMux.CurrentMuxValue = 4; // OUTP : settled
            }

            DisableAllUnusedPorts(-1, settledPort);

            if (this.m_ExtTrigIntoDigitizer != null)
            {
                this.m_ExtTrigIntoDigitizer.CurrentMuxValue = 1; // External
            }
            return true;
        }

        public override bool SetupCardCageTriggerToExtTriggerIn(int settledPort, SharedCardCageTrigger cardCageTrig)
        {
            BasicMux settledPortMux = GetIOPort(settledPort);
            if (settledPortMux != null)
            {
                settledPortMux.CurrentMuxValue = 4; // OUTP : settled
            }

            DisableAllUnusedPorts(-1, settledPort);

            if (this.m_ExtTrigIntoDigitizer != null)
            {
                // Static is used for SharedCardCageTrigger.None or any other value not matched
                // below.
                Aif1GHzDigitizerExtTrigInputs extTrigInput = Aif1GHzDigitizerExtTrigInputs.Static;
                switch (cardCageTrig)
                {
                    case SharedCardCageTrigger.Trig1:
                        extTrigInput = Aif1GHzDigitizerExtTrigInputs.Trig1;
                        break;
                    case SharedCardCageTrigger.Trig2:
                        extTrigInput = Aif1GHzDigitizerExtTrigInputs.Trig2;
                        break;
                }

                // The enum value is written straight as the mux code, so
                // Aif1GHzDigitizerExtTrigInputs must track the mux wiring.
                this.m_ExtTrigIntoDigitizer.CurrentMuxValue = (int)extTrigInput;
            }
            return true;
        }

        public override bool SetupInternalTrigger(int settledPort, SigAcq.SacqTriggerConfig trigConfig)
        {
            BasicMux settledPortMux = GetIOPort(settledPort);
            if (settledPortMux != null)
            {
                settledPortMux.CurrentMuxValue = 4; // OUTP : settled
            }

            DisableAllUnusedPorts(-1, settledPort);

            if (this.m_ExtTrigIntoDigitizer != null)
            {
                this.m_ExtTrigIntoDigitizer.CurrentMuxValue = 0; //Internal
            }
            return true;
        }

        #endregion
        #region base overrides
        protected override void SetSignal(SharedCardCageTrigger value)
        {
            // GPIO3 is always cleared first, whatever trigger is chosen, and its mux is used
            // without a null check.
            m_Gpio3.CurrentMuxValue = 0; // Not routed
            switch (value)
            {
                // Code 3 disconnects a trigger line and code 0 drives it with the sweep; at most
                // one line is ever driven.
                case SharedCardCageTrigger.None:
                    m_Trig1.CurrentMuxValue = 3; //Not routed
                    m_Trig2.CurrentMuxValue = 3; //Not routed
                    return;
                case SharedCardCageTrigger.Trig1:
                    m_Trig1.CurrentMuxValue = 0; // SWP
                    m_Trig2.CurrentMuxValue = 3; //Not routed
                    return;
                case SharedCardCageTrigger.Trig2:
                    m_Trig1.CurrentMuxValue = 3; //Not routed
                    m_Trig2.CurrentMuxValue = 0; // SWP
                    return;
            }
        }
        #endregion

        #region utility algorithms/methods

        /// <summary>
        /// Returns null for any port outside 1 to 3, and callers skip the mux write in that case.
        /// </summary>
        protected virtual BasicMux GetIOPort(int portIn)
        {
            BasicMux result = null;
            switch (portIn)
            {
                case (3):
                    result = m_Gpio3;
                    break;
                case (2):
                    result = m_Gpio2;
                    break;
                case (1):
                    result = m_Gpio1;
                    break;
            }
            return result;
        }

        protected void DisableAllUnusedPorts(int inputPort, int settledPort)
        {
            // The loop bound of 4 covers ports 1, 2 and 3, the same range GetIOPort maps.
            for (int i = 1; i < 4; i++)
            {
                if (i != inputPort && i != settledPort)
                {
                    BasicMux mux = GetIOPort(i);
                    if (mux != null)
                    {
                        mux.CurrentMuxValue = 0;
                    }
                }
            }
        }
        #endregion

    }

    /// <summary>
    /// A base class for AIF trigger route containing 
    /// the methods a routing class for the Aux wide bandwidth 
    /// aif must support to setup the use of External Trigger Input
    /// </summary>
    public abstract class AuxWBAifTriggerRoute : AifTriggerRoute
    {

        /// <summary>
        /// Route the specified input port to settled and inputs of the HALO IO port switch matrix.
        /// </summary>
        /// <param name="inputPort"></param>
        /// <param name="settledPort"></param>
        /// <param name="trigConfig"></param>
        /// <returns></returns>
        public virtual bool SetupIntSwpToIOPortIn(int inputPort, int settledPort, HADS.SigAcq.SacqTriggerConfig trigConfig)
        {
            // The base versions return false to mean the routing is not supported; overrides
            // return true once they have routed.
            return false;
        }

        /// <summary>
        /// Route the specified IO port back to the settled output of the HALO IO port switch matrix.  
        /// Route rear panel to the ext trigger input of the digitizer.
        /// </summary>
        /// <param name="settledPort"></param>
        /// <returns></returns>
        public virtual bool SetupRearPanelToExtTriggerIn(int settledPort, HADS.SigAcq.SacqTriggerConfig trigConfig)
        {
            return false;
        }

        /// <summary>
        /// Route the specified input port to settled and inputs of the HALO IO port switch matrix.
        /// Route internal sweep into the ext trigger input of the digitizer.
        /// </summary>
        /// <param name="settledPort"></param>
        /// <returns></returns>
        public virtual bool SetupIntSwpToExtTriggerIn(int settledPort, HADS.SigAcq.SacqTriggerConfig trigConfig)
        {
            return false;
        }

        /// <summary>
        /// Route the specified IO port back to the settled output of the HALO IO port switch matrix.
        /// Route internal sweep into the ext trigger input of the digitizer.
        /// </summary>
        /// <param name="settledPort"></param>
        /// <returns></returns>
        public virtual bool SetupInternalTrigger(int settledPort, HADS.SigAcq.SacqTriggerConfig trigConfig)
        {
            return false;
        }

        /// <summary>
        /// Route the card cage trig signal to the GPIO3 Port and back to the provided settled out of the IO port switch matrix.
        /// Configure the mult to route the trig signal to the digitzer's ext trigger input.
        /// </summary>
        /// <param name="settledPort"></param>
        /// <returns></returns>
        public virtual bool SetupCardCageTriggerToExtTriggerIn(int settledPort, SharedCardCageTrigger cardCageTrig)
        {
            return false;
        }
    }
}
