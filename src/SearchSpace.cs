namespace HADS
{
    using Agilent.Physics.RFModeling;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// The set of front-end hardware states that the search algorithm tests to find a suitable setup.
    /// </summary>
    /// <remarks>
    /// Each state is a combination of the output of the gain scheduler and the MPA parameters.
    /// The gain scheduler state is the variable <c>AutoFEGain</c> of each state.
    /// The MPA bypass is common to all states of a search space and is held in <c>BypassMPA</c>.
    /// </remarks>
    public class SearchSpace
    {
        /// <summary>
        /// The gain scheduler states that determine the search space
        /// </summary>
        List<State> m_States;

        /// <summary>
        /// Controls whether or not the states of this search space bypass the MPA
        /// </summary>
        bool m_BypassMPA;

        /// <summary>
        /// A reference to the autoleveler
        /// </summary>
        AutoLeveler m_AutoLeveler;

        /// <summary>
        /// Replacing the list after Init has run leaves the RF states and the cached minimum and
        /// maximum gains describing the old states; GenerateRFStates must be run again.
        /// </summary>
        public List<State> States
        {
            get { return m_States; }
            set { m_States = value; }
        }

        public bool BypassMPA
        {
            get { return m_BypassMPA; }
            set { m_BypassMPA = value; }
        }

        /// <summary>
        /// Associates a search space with a particular instance of the autoleveler.
        /// </summary>
        /// <param name="autoLeveler">The autoleveler to bind to</param>
        public void BindTo(AutoLeveler autoLeveler)
        {
            // This must be called before GenerateRFStates, which reads the parameter mapping, the
            // gain scheduler and the MPA parameter names through this reference.
            m_AutoLeveler = autoLeveler;
        }

        /// <summary>
        /// Generates the RFState variables in the whole list of states.
        /// </summary>
        public void GenerateRFStates()
        {
            // Every state's RFState is rebuilt here, so a state added to the list later has no
            // RFState until this runs again.
            foreach (State s in States)
            {
                s.GenerateRFState(this);
            }
        }

        /// <summary>
        /// A state in the search algorithm: Contains a single setting of front-end hardware that will be tested to find a setup with the least gain.
        /// </summary>
        /// <remarks>
        /// The state is a combination of the output of the gain scheduler and the MPA parameters.
        /// <c>m_AutoFEGain</c> is the means that the search algorithm has to select parameters out of the gain scheduler table.
        /// The <c>m_MpaPreampEnabled</c> field and the search space's <c>BypassMPA</c> directly determine the state of those parameters in the RFModel.
        /// The variable <c>m_RFState</c> is used to hold a copy of the hardware configuration to be sent to the RFModeling engine for analysis.
        /// </remarks>
        public class State : IRFStateContainer
        {
            public State()
            {
                m_AutoFEGain = 0;
                m_MpaPreampEnabled = false;
            }

            double m_AutoFEGain;
            bool m_MpaPreampEnabled;

            /// <summary>
            /// Identifies an autofegain setting, which determines the gain scheduler output
            /// </summary>
            public double AutoFEGain
            {
                get { return m_AutoFEGain; }
                set { m_AutoFEGain = value; }
            }

            public bool MpaPreampEnabled
            {
                get { return m_MpaPreampEnabled; }
                set { m_MpaPreampEnabled = value; }
            }

            /// <summary>
            /// The RF State ultimately used by the RFModeling engine.
            /// </summary>
            RFState m_RFState;
            [XmlIgnore]
            public RFState RFState
            {
                get { return m_RFState; }
            }

            /// <summary>
            /// Generates an RFModeling engine state
            /// </summary>
            /// <remarks>
            /// The <c>m_RFState</c> found in this class holds the final state of the hardware as seen
            /// by the RFModeling engine.  This variable must be computed before asking the RFModel to
            /// compute anything about this state.
            /// </remarks>
            public void GenerateRFState(SearchSpace search)
            {
                // A fresh RFState is created, so calling this twice never carries keys over from
                // the previous gain setting.
                m_RFState = new RFState();

                // Get the map between parameter names and RFState keys
                IDictionary<string, string> parameterNames = search.m_AutoLeveler.ParameterNames;

                // Transform the gain scheduler output into the RFState
                foreach (KeyValuePair<string, object> kvp in search.m_AutoLeveler.GainScheduler.GetSettings(this.AutoFEGain))
                {
                    // Gain scheduler settings with no entry in ParameterNames are dropped, so the
                    // model sees only the mapped parameters.
                    if (parameterNames.ContainsKey(kvp.Key))
                    {
                        // The front end preamp needs a special translation, because the gain scheduler defines
                        // the variable X = 31 - rfstate value. This is calculated for all other gain schedule
                        // parameters by the ParameterNames mapping - but it's not done for FrontEndPreamp.
                        if (kvp.Key.Equals(@"FrontEndPreamp"))
                        {
                            // The explicit cast throws if the scheduler returns this value as
                            // anything other than a boxed double, for example a boxed int. With a
                            // scheduler value of 10, the model receives 21.
                            double fepre_gain_sched = (double)kvp.Value;
                            double fepre_rfstate = 31.0 - fepre_gain_sched;
                            m_RFState[parameterNames[kvp.Key]] = fepre_rfstate;
                        }
                        else
                        {
                            m_RFState[parameterNames[kvp.Key]] = kvp.Value;
                        }
                    }
                }

                // Transform the MPA description into the RFState
                m_RFState[search.m_AutoLeveler.MpaPreampParameter] = MpaPreampEnabled;
                // The MPA keys are written after the scheduler settings, so they override any
                // scheduler output that maps to the same key.
                m_RFState[search.m_AutoLeveler.MpaBypassParameter] = search.BypassMPA;

            }
        }
    }
}
