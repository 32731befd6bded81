namespace HADS
{
    using System.Collections;
    using LogicalHardware;
    using Agilent.Physics.RFModeling;
    using System.Collections.Generic;
    using Agilent.Physics;
    using Agilent.Physics.RFModeling.AutoRanging;
    using System.Threading.Tasks;
    using System;
    using CalibrationStorage;
    using System.Threading;

    /// <summary>
    /// Specifies how the <c>AutoRanging</c> object makes decisions about which front-end-hardware state to use.
    /// </summary>
    public class AutoLeveler : LogicalMeasHW
    {
        public AutoLeveler() : base()
        {
            // The task is created here but not started, so Bind decides when loading begins and
            // Init can always wait on it.
            m_SetupTask = new Task(Setup);
        }

        /// <summary>
        /// Backing store for <c>MpaBypassParameter</c>.
        /// </summary>
        string m_MpaBypassParameter;
        /// <summary>
        /// A textual description of the RFModeling state needed to bypass the MPA.
        /// </summary>
        public string MpaBypassParameter
        {
            get { return m_MpaBypassParameter; }
            set { m_MpaBypassParameter = value; }
        }

        /// <summary>
        /// Backing store for <c>MpaPreampParameter</c>.
        /// </summary>
        string m_MpaPreampParameter;
        /// <summary>
        /// A textual description of the RFModeling state needed to turn on the preamp in the MPA if it is available.
        /// </summary>
        public string MpaPreampParameter
        {
            get { return m_MpaPreampParameter; }
            set { m_MpaPreampParameter = value; }
        }

        /// <summary>
        /// Backing store for <c>RFModelName</c>.
        /// </summary>
        string m_RFModelName;
        /// <summary>
        /// The name of the RF Model to use within the <c>RFModelStore</c> when analyzing states.
        /// </summary>
        public string RFModelName
        {
            get { return m_RFModelName; }
            set { m_RFModelName = value; }
        }

        /// <summary>
        /// A combined maximum power spec for the ADC and ERET.
        /// <remarks>
        /// This value is used to scale the level of the analog data coming from the mixer.  
        /// The final level of the data found at the output of the front end can be deterimined
        /// by analyzing <c>MixerMaxPower</c> in the context of the front end gain.  The preamp is not
        /// included in this gain figure.  If the preamp is on, it must be subtracted too.
        /// </remarks>
        /// </summary>
        double m_MixerMaxPower;
        /// <summary>
        /// A combined maximum power spec for the ADC and ERET.  This value is used to scale the 
        /// level of the analog data coming from the mixer.  The final level of the data found at 
        /// the output of the front end can be deterimined by analyzing <c>MixerMaxPower</c> in the 
        /// context of the front end gain.  The preamp is not included in this gain figure.  If the
        /// preamp is on, it must be subtracted too.
        /// </summary>
        public double MixerMaxPower
        {
            get { return m_MixerMaxPower; }
            set { m_MixerMaxPower = value; }
        }

        /// <summary>
        /// Backing store for <c>RFModelFilename</c>
        /// </summary>
        string m_RFModelFilename;
        /// <summary>
        /// The filename of the xml file that contains the RFModel data.
        /// </summary>
        public string RFModelFilename
        {
            get { return m_RFModelFilename; }
            set { m_RFModelFilename = value; }
        }

        /// <summary>
        /// Backing store for <c>ParameterNames</c>.
        /// </summary>
        SerializableDictionary<string, string> m_ParameterNames;
        

        /// <summary>
        /// The mapping between the parameter names returned by the GainScheduler and the names known to the
        /// RFModel engine.
        /// </summary>
        public SerializableDictionary<string, string> ParameterNames
        {
            get { return m_ParameterNames; }
            set { m_ParameterNames = value; }
        }

        /// <summary>
        /// Memeber variable for <c>DirectStates</c>.
        /// </summary>
        SearchSpace m_DirectStates;
        
        /// <summary>
        /// The search space for a direct (no MPA) state
        /// </summary>
        public SearchSpace DirectStates
        {
            get { return m_DirectStates; }
            set { m_DirectStates = value; }
        }

        /// <summary>
        /// Member variable for <c>MpaStates</c>.
        /// </summary>
        SearchSpace m_MpaStates;
        /// <summary>
        /// The search space for an MPA state
        /// </summary>
        public SearchSpace MpaStates
        {
            get { return m_MpaStates; }
            set { m_MpaStates = value; }
        }

        /// <summary>
        /// Since GainScheduler is a <c>LogicalMeasHW</c> object that needs to be used, we need
        /// to keep a reference to it.
        /// </summary>
        GainScheduler m_GainScheduler;

        /// <summary>
        /// Optimization variables: 
        /// These variables hold the search-space state that produces the lowest gain and highest gain.
        /// This can be used to quickly return in the case where the desired power is out of the system range.
        /// </summary>
        SearchSpace.State m_MinimumGainDirectState;
        /// <summary>
        /// These hold the lowest-gain state of each search space and serve as the fallback in Level
        /// when no state fits the requested power.
        /// </summary>
        SearchSpace.State m_MinimumGainMpaState;

        /// <summary>
        /// These are filled by Init from the model gain at 50 MHz and feed GetMinPower and
        /// GetMaxPower. They stay zero until Init has run.
        /// </summary>
        double m_MaximumDirectGain;
        double m_MinimumDirectGain;
        double m_MaximumMpaGain;
        double m_MinimumMpaGain;

        /// <summary>
        /// Keeps track of the RFModel object used to analyze the search-space states.
        /// </summary>
        Agilent.Physics.RFModeling.RFModel m_RFModel;

        /// <summary>
        /// Loads the RFModel.  The task is started in <c>Bind</c> and awaited
        /// in <c>Init</c>.
        /// </summary>
        Task m_SetupTask;

        /// <summary>
        /// HW Manager API for use in <c>Init</c>
        /// </summary>
        FECapabilitiesContainer m_FECapabilitiesContainer;

        public GainScheduler GainScheduler
        {
            get { return m_GainScheduler; }
        }

        /// <summary>
        /// Model manager used to deserialize RFModels and associated tables/calibration information.
        /// </summary>
        RFModelStore m_ModelStore;

        /// <inheritdoc />
        public override void Bind(HardwareManager hwMgr)
        {
            // Start loading the RFModel in parallel with other high level configuration steps
            m_SetupTask.Start();

            // The casts throw if the manager returns hardware of another type under these names.
            m_FECapabilitiesContainer = (FECapabilitiesContainer)hwMgr.GetHardware("FECapabilitiesContainer");
            m_GainScheduler = (GainScheduler)hwMgr.GetHardware("GainScheduler");
        }

        /// <inheritdoc />
        public override void Init()
        {
            // processes launched in Bind will fully complete here
            m_SetupTask.Wait();

            // configure the handling of RF Range in the fe caps container
            m_FECapabilitiesContainer.AddFrontEndCapability(FrontEndCapabilityEnum.AutoRfRangePresent, true);

            // Since the search spaces were defined without knowledge of an RFModel engine,
            // their states can only be calculated now: generate the RF states so they are
            // ready when the algorithm runs.
            m_DirectStates.BindTo(this);
            // Each space is bound before its states are generated, because generation reads the
            // parameter names through the bound autoleveler.
            m_DirectStates.GenerateRFStates();
            m_MpaStates.BindTo(this);
            m_MpaStates.GenerateRFStates();

            // The RFModel should be loaded by now, so it's safe to ask it for gain & noise figure data
            double minGain, maxGain;

            // This must follow the wait on the setup task, because FindMinimumGain queries
            // m_RFModel, which Setup assigns.
            m_MinimumGainDirectState = this.FindMinimumGain(m_DirectStates, out minGain, out maxGain);
            m_MinimumDirectGain = minGain;
            m_MaximumDirectGain = maxGain;

            m_MinimumGainMpaState = this.FindMinimumGain(m_MpaStates, out minGain, out maxGain);
            m_MinimumMpaGain = minGain;
            m_MaximumMpaGain = maxGain;
        }

        
        /// <summary>
        /// Levels the hardware with some key paramter to the optimum gain/noise figure state.
        /// </summary>
        /// <param name="power">The level of the RF input before it completely enters the system, in dBm</param>
        /// <param name="frequency_Hz">The frequency of the input</param>
        /// <param name="mode">The ranging mode to solve for</param>
        /// <param name="useMPA">Whether the MPA search space is used instead of the direct one</param>
        /// <param name="settings">A hashtable that receives the resulting front-end settings.</param>
        /// <returns>True if the power given to this object is within the range it could possibly level for the given frequency_Hz.  False otherwise.</returns>
        public bool Level(double power, double frequency_Hz, RangingMode mode, bool useMPA, ref Hashtable settings)
        {
            SearchSpace spaceToSearch;
            SearchSpace.State bestState;

            // Determine which search conditions we're solving for
            RangingMode modeToSolve = RangingMode.LowestGain;
            // The fallback state is taken from the same space that is searched, so a failed search
            // never returns a state from the other space.
            if (useMPA)
            {
                spaceToSearch = m_MpaStates;
                bestState = m_MinimumGainMpaState;
            }
            else
            {
                spaceToSearch = m_DirectStates;
                bestState = m_MinimumGainDirectState;
            }

            // Only the two handled modes reach AutoRange; any other value throws before the model
            // is consulted.
            switch (mode)
            {
                case RangingMode.RFRange:
                    modeToSolve = RangingMode.RFRange;
                    break;
                case RangingMode.LowestGain:
                    modeToSolve = RangingMode.LowestGain;
                    break;
                default:
                    string message = "AutoLeveler::Level(): Unhandled value for Method enum";
                    throw new ArgumentOutOfRangeException("mode", mode, message);
            }

            // The cast assumes AutoRange returns one of the passed-in states or null.
            var state = (SearchSpace.State)AutoRanging.AutoRange(m_RFModel, frequency_Hz, power, modeToSolve, spaceToSearch.States);

            bool goodLeveling = (state != null);
            // When no state fits, the lowest-gain state is used, so settings are still filled in
            // and the false return tells the caller the power is outside the levelable range.
            if (state == null)
            {
                state = bestState;
            }

            // A caller may pass null and receive a new table, which is why settings is passed by
            // ref. Existing keys in a supplied table are overwritten.
            if (settings == null)
            {
                settings = new Hashtable(4);
            }

            // Now that we have a good state to use either way, determine settings and store them in the incoming hashtable
            settings["AutoFeGain"] = state.AutoFEGain;
            settings["ExternalRxPreampOn"] = state.MpaPreampEnabled;
            // The noise figure is evaluated at the requested frequency, unlike the range bounds,
            // which use the 50 MHz gain.
            settings["NoiseFigure"] = m_RFModel.NoiseFigure_dB(frequency_Hz, state.RFState);
            // The nominal power comes from the scheduler gain index and the fixed preamp term, not
            // from the model gain.
            settings["NominalPower"] = CalculatePower(state.AutoFEGain, state.MpaPreampEnabled);

            return goodLeveling;
        }

        /// <summary>
        /// Example: with MixerMaxPower 0, autoFEGain 10 and the preamp on, the result is 0 - 10 -
        /// 16 = -26.
        /// </summary>
        public double CalculatePower(double autoFEGain, bool mpaPreampEnabled)
        {
            double preampGain = 16.0;
            
            double nomPower = m_MixerMaxPower - autoFEGain;
            if (mpaPreampEnabled) nomPower -= preampGain;
            return nomPower;
        }

        /// <summary>
        /// The result relies on Init having computed the gain extremes. The flag picks the MPA
        /// space rather than testing one preamp state.
        /// </summary>
        public double GetMinPower(bool mpaPreampEnabled)
        {
            if (mpaPreampEnabled)
            {
                // Highest gain in MPA mode has the smallest input power with which we can measure the
                // mixer max power spec.
                return m_MixerMaxPower - m_MaximumMpaGain;
            }
            else
            {
                // Highest gain in direct mode has the smallest input power with which we can measure the
                // mixer max power spec.
                return m_MixerMaxPower - m_MaximumDirectGain;
            }
        }

        /// <summary>
        /// The flag chooses the MPA search space's lowest gain, which may come from a state with
        /// the preamp on or off.
        /// </summary>
        public double GetMaxPower(bool mpaPreampEnabled)
        {
            if (mpaPreampEnabled)
            {
                // Lowest gain in MPA mode has the largest input power with which we can measure the
                // mixer max power spec.
                return m_MixerMaxPower - m_MinimumMpaGain;
            }
            else
            {
                // Lowest gain in direct mode has the largest input power with which we can measure the
                // mixer max power spec.
                return m_MixerMaxPower - m_MinimumDirectGain;
            }
        }

        /// <summary>
        /// RF states are built locally here instead of reading State.RFState, so this does not
        /// depend on GenerateRFStates having run.
        /// </summary>
        private SearchSpace.State FindMinimumGain(SearchSpace search, out double minimumGain, out double maximumGain)
        {
            // An empty search space returns null with gains of +infinity and -infinity. Level then
            // dereferences that null on fallback, and the power bounds become infinite.
            SearchSpace.State bestState = null;
            // The infinite starting values ensure the first state sets both extremes.
            minimumGain = double.PositiveInfinity;
            maximumGain = double.NegativeInfinity;

            // Generate a hardware state for the model to analyze
            foreach (SearchSpace.State s in search.States)
            {
                RFState modelState = new RFState();

                // Standard translation into the model's language
                foreach (KeyValuePair<string, object> kvp in m_GainScheduler.GetSettings(s.AutoFEGain))
                {
                    if (m_ParameterNames.ContainsKey(kvp.Key))
                    {
                        // The front end preamp needs a special translation, because the gain scheduler defines
                        // the variable X = 31 - rfstate value. This is calculated for all other gain schedule
                        // parameters by the ParameterNames mapping - but it's not done for FrontEndPreamp.
                        if (kvp.Key.Equals(@"FrontEndPreamp"))
                        {
                            // This repeats the translation in GenerateRFState; both must change
                            // together so the bounds and the search see the same state.
                            double fepre_gain_sched = (double)kvp.Value;
                            double fepre_rfstate = 31.0 - fepre_gain_sched;
                            modelState[m_ParameterNames[kvp.Key]] = fepre_rfstate;
                        }
                        else
                        {
                            modelState[m_ParameterNames[kvp.Key]] = kvp.Value;
                        }
                    }
                }

                // Set up the MPA parameters as requested by the caller
                modelState[MpaPreampParameter] = s.MpaPreampEnabled;
                modelState[MpaBypassParameter] = search.BypassMPA;

                // Calculate the gain of this state at 50 MHz
                double gain = m_RFModel.Gain_dB(50e6, modelState);
                
                // The maximum gain is tracked without its state, because only the power bounds
                // need it.
                if(gain > maximumGain)
                {
                    maximumGain = gain;
                }

                // The strict comparison keeps the first state among equal minimum gains.
                if (gain < minimumGain)
                {
                    minimumGain = gain;
                    bestState = s;
                }
            }

            return bestState;
        }

        /// <summary>
        /// This function executes <em>while</em> the task loading the RFModel is running.
        /// </summary>
        void Setup()
        {
            // Read RFModel file names and paths
            string physicsProps = (string)RegistryAccess.Instance.GetSAPhysicsRegistryValue(@"HardwarePath");
            // The path is joined by plain concatenation, so the registry value must end with a
            // separator.
            string xmlFilename = physicsProps + RFModelFilename;

            // Make sure that all threads that are using this object observe a culture where "." is the decimal separator
            Thread.CurrentThread.CurrentCulture = PhysicsCulture.DefaultCulture;

            // Create the model store and load the RFModel
            m_ModelStore = RFModelStore.Deserialize(xmlFilename);
            // Binds are necessary to set up cross-references in the serialized data
            m_ModelStore.Bind();
            // This runs on the task thread. The culture setting above affects this thread only, so
            // it must come before deserialization.
            m_RFModel = m_ModelStore.GetRFModel(RFModelName);
        }
    }
}
