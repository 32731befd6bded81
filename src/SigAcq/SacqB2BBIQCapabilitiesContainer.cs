/*
 * Publishes the B2 receiver's limits and trigger options for baseband IQ capture, overriding the
 * general BBIQ capability container. The constructor takes the block size, sample rate, center
 * frequency and input level limits from static B2Receiver values and fixes a list of twelve
 * trigger sources. Bind must run before the trigger table can be built. It looks up the B2Trigger
 * and B2Receiver objects and subscribes to changes in the HWCapabilities calibration file, whose
 * handler later overwrites the maximum sample rate. getTriggerCapabilitiesHashTable builds the
 * per-source trigger tables once, from B2Trigger limits, on its first call after Bind, and returns
 * that same table on every later call.
 */
using System;
using System.Collections;

using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;


namespace HADS.SigAcq
{
    public class SacqB2BBIQCapabilitiesContainer : SacqBBIQCapabilitiesContainer
    {
        /// <summary>
        /// Array order is the order in which getTriggerCapabilitiesHashTable walks the sources; the
        /// array itself is handed out by reference.
        /// </summary>
        private TriggerSource[] m_supportedTriggerSources;
        /// <summary>
        /// Maps each TriggerSource value to one of the per-kind tables below. Several sources share
        /// one table object, so a change made through one key shows under all of its partners.
        /// </summary>
        private Hashtable m_triggerCapabilitiesTable;
        /// <summary>
        /// The per-kind tables map string keys such as "DelayMin" to a bool or a number. They are
        /// filled only once, because Hashtable.Add throws on a repeated key.
        /// </summary>
        private Hashtable m_externalTriggerCapabilities;
        private Hashtable m_inputLevelTriggerCapabilities;
        private Hashtable m_receiverLevelTriggerCapabilities;
        private Hashtable m_receiverMagnitudeTriggerCapabilities;
        private Hashtable m_lineTriggerCapabilities;
        private int m_MaxBlockSize;
        private int m_MinBlockSize;
        /// <summary>
        /// Set in the constructor from the receiver's clock range. Only the maximum is later
        /// overwritten, by HWCapabilitiesRowChanged.
        /// </summary>
        private double m_MaxSampleRate;
        private double m_MinSampleRate;
        private double m_MaxCenterFrequency;
        private double m_MinCenterFrequency;
        private double m_MaxInputLevelVoltsPeak;
        /// <summary>
        /// Both stay zero until a caller sets them through the MaxCaptureSamples and
        /// MinCaptureSamples setters; nothing in this class fills them.
        /// </summary>
        private uint m_MaxCaptureSamples;
        private uint m_MinCaptureSamples;
        /// <summary>
        /// Guards the one-time build of the trigger tables and is set only after every source has
        /// been added.
        /// </summary>
        private bool m_triggerCapabilitiesTableInitialized;
        /// <summary>
        /// Null until Bind finds a "B2Trigger" object; while it is null, the outer trigger table
        /// stays empty.
        /// </summary>
        private B2Trigger m_B2Trigger;
        private B2Receiver m_B2Receiver;

        /// <summary>
        /// Uses only static B2Receiver limits, so no hardware is needed yet. The trigger tables are
        /// created empty here and filled on demand.
        /// </summary>
        public SacqB2BBIQCapabilitiesContainer()
        {
            m_MaxBlockSize = B2Receiver.MaxBlockSize;
            m_MinBlockSize = B2Receiver.MinBlockSize;
            m_MaxSampleRate = B2Receiver.MaxSampleClockRate;
            m_MinSampleRate = B2Receiver.MinSampleClockRate;
            // The center frequency range is scaled to 80 percent of the receiver's limits at both
            // ends. For example, a receiver maximum of 4e9 Hz gives 3.2e9 Hz here, and a minimum
            // of 1e6 Hz gives 8e5 Hz.
            m_MaxCenterFrequency = 0.80 * B2Receiver.MaxCenterFrequency;
            m_MinCenterFrequency = 0.80 * B2Receiver.MinCenterFrequency;
            m_MaxInputLevelVoltsPeak = B2Receiver.MaxInputLevelVp;

            // Twelve slots, one per source assigned below. The size must match the number of
            // assignments, or any trailing slots keep the enum's default value.
            m_supportedTriggerSources = new TriggerSource[12];
            m_supportedTriggerSources[0] = TriggerSource.Free;
            m_supportedTriggerSources[1] = TriggerSource.External1;
            m_supportedTriggerSources[2] = TriggerSource.External2;
            m_supportedTriggerSources[3] = TriggerSource.InputLevel;
            m_supportedTriggerSources[4] = TriggerSource.InputLevelNeg;
            m_supportedTriggerSources[5] = TriggerSource.ReceiverMagnitude;
            m_supportedTriggerSources[6] = TriggerSource.ReceiverLevelInPhaseNeg;
            m_supportedTriggerSources[7] = TriggerSource.ReceiverLevelInPhasePos;
            m_supportedTriggerSources[8] = TriggerSource.ReceiverMagnitudeNeg;
            m_supportedTriggerSources[9] = TriggerSource.ReceiverLevelQuadNeg;
            m_supportedTriggerSources[10] = TriggerSource.ReceiverLevelQuadPos;
            m_supportedTriggerSources[11] = TriggerSource.Line;

            // The initial capacity of 10 is only a sizing hint; the tables grow as keys are added.
            m_triggerCapabilitiesTable = new Hashtable(10);
            m_externalTriggerCapabilities = new Hashtable(10);
            m_inputLevelTriggerCapabilities = new Hashtable(10);
            m_receiverLevelTriggerCapabilities = new Hashtable(10);
            m_receiverMagnitudeTriggerCapabilities = new Hashtable(10);
            m_lineTriggerCapabilities = new Hashtable(10);

            // The tables stay unbuilt until the first getTriggerCapabilitiesHashTable call made
            // after Bind has found the trigger.
            m_triggerCapabilitiesTableInitialized = false;
        }      /// <summary>
        /// Element: MaxBlockSize, Type: int /// </summary>
        public override int MaxBlockSize
        {
            get
            {
                return m_MaxBlockSize;
            }
        }        /// <summary>
        /// Element: MinBlockSize, Type: int /// </summary>
        public override int MinBlockSize
        {
            get
            {
                return m_MinBlockSize;
            }
        }        /// <summary>
        /// Element: MaxSampleRate, Type: double /// </summary>
        public override double MaxSampleRate
        {
            get
            {
                return m_MaxSampleRate;
            }
        }        /// <summary>
        /// Element: MinSampleRate, Type: double /// </summary>
        public override double MinSampleRate
        {
            get
            {
                return m_MinSampleRate;
            }
        }        /// <summary>
        /// Element: MaxCenterFrequency, Type: double /// </summary>
        public override double MaxCenterFrequency
        {
            get
            {
                return m_MaxCenterFrequency;
            }
        }        /// <summary>
        /// Element: MinCenterFrequency, Type: double /// </summary>
        public override double MinCenterFrequency
        {
            get
            {
                return m_MinCenterFrequency;
            }
        }        /// <summary>
        /// Element: MaxInputLevelVoltsPeak, Type: double /// </summary>
        public override double MaxInputLevelVoltsPeak
        {
            get
            {
                return m_MaxInputLevelVoltsPeak;
            }
        }

        /// <summary>
        /// Element: IsDeepCaptureSupported, Type: bool /// </summary>
        public override bool IsDeepCaptureSupported
        {
            get
            {
                return true;  //Deep capture always supported for BBIQ
            }
        }

        public override uint MaxCaptureSamples
        {
            get
            {
                return m_MaxCaptureSamples;
            }
            set
            {
                // No range check is made, and nothing checks that the minimum stays below the
                // maximum.
                m_MaxCaptureSamples = value;
            }
        }
        public override uint MinCaptureSamples
        {
            get
            {
                return m_MinCaptureSamples;
            }
            set
            {
                m_MinCaptureSamples = value;
            }
        }

        /// <summary>
        /// Get the HW objects
        /// </summary>
        /// <param name="hwMgr"></param>
        public override void Bind(HardwareManager hwMgr)
        {
            // Runs the base binding first, then fetches the B2 parts by name. A missing or
            // differently typed part leaves its field null because of the as cast.
            base.Bind(hwMgr);
            m_B2Trigger = hwMgr.GetHardware("B2Trigger") as B2Trigger;
            m_B2Receiver = hwMgr.GetHardware("B2Receiver") as B2Receiver;

            //subscribe to hw cap row changes
            HwCapabilitiesCalFile hwcapcal = AlignDataFactory.Instance.GetCalFile("HWCapabilities") as HwCapabilitiesCalFile;
            // Without the calibration file no subscription is made, and the maximum sample rate
            // keeps its constructor value.
            if (hwcapcal != null)
            {
                // Each call of Bind adds one more subscription. Since the handler only assigns a
                // value, repeated runs give the same result.
                hwcapcal.ItemChanged += new HwCapabilitiesCalFile.ItemChangedEventHandler(HWCapabilitiesRowChanged);
            }


        }


        /// <summary>
        /// Gets list of supported trigger sources
        /// </summary>
        /// <returns>Array of supported trigger sources</returns>
        public override TriggerSource[] getSupportedTriggerSources()
        {
            // Returns the internal array itself, so a caller that writes into it changes the list
            // this class uses to build the trigger table.
            return m_supportedTriggerSources;
        }

        /// <summary>
        /// Get the trigger capability hash table
        /// </summary>
        /// <returns>Hash table with trigger capabilties</returns>
        public override Hashtable getTriggerCapabilitiesHashTable()
        {
            // Before Bind has found the trigger, the method returns the empty outer table and
            // leaves the flag unset. A later call after a successful Bind therefore still builds
            // the table.
            if (m_B2Trigger != null)
            {
                if (!m_triggerCapabilitiesTableInitialized)
                {
                    // External and Line trigger 
                    m_externalTriggerCapabilities.Add("LevelSupported", true);
                    m_externalTriggerCapabilities.Add("DelaySupported", true);
                    m_externalTriggerCapabilities.Add("SlopeSupported", true);
                    m_externalTriggerCapabilities.Add("HoldoffSupported", false);   //Holdoff not supported, only done in TrigCore
                    m_externalTriggerCapabilities.Add("TriggerLevelStableSupported", false);
                    m_externalTriggerCapabilities.Add("PeriodSupported", true);
                    m_externalTriggerCapabilities.Add("DelayMin", m_B2Trigger.DelayMinSecs);
                    m_externalTriggerCapabilities.Add("DelayMax", m_B2Trigger.DelayMaxSecs);
                    m_externalTriggerCapabilities.Add("LevelMin", m_B2Trigger.ExtLevelMin);
                    m_externalTriggerCapabilities.Add("LevelMax", m_B2Trigger.ExtLevelMax);
                    m_externalTriggerCapabilities.Add("PeriodSamplesMin", m_B2Trigger.PeriodMinSamples);
                    m_externalTriggerCapabilities.Add("PeriodSamplesMax", m_B2Trigger.PeriodMaxSamples);

                    // Input level trigger
                    m_inputLevelTriggerCapabilities.Add("LevelSupported", true);
                    m_inputLevelTriggerCapabilities.Add("DelaySupported", true);
                    m_inputLevelTriggerCapabilities.Add("SlopeSupported", true);
                    m_inputLevelTriggerCapabilities.Add("HoldoffSupported", false);  //Holdoff not supported, only done in TrigCore 
                    m_inputLevelTriggerCapabilities.Add("TriggerLevelStableSupported", false);
                    m_inputLevelTriggerCapabilities.Add("PeriodSupported", true);
                    m_inputLevelTriggerCapabilities.Add("DelayMin", m_B2Trigger.DelayMinSecs);
                    m_inputLevelTriggerCapabilities.Add("DelayMax", m_B2Trigger.DelayMaxSecs);
                    m_inputLevelTriggerCapabilities.Add("LevelMin", m_B2Trigger.InputLevelMinVolts);
                    m_inputLevelTriggerCapabilities.Add("LevelMax", m_B2Trigger.InputLevelMaxVolts);
                    m_inputLevelTriggerCapabilities.Add("PeriodSamplesMin", m_B2Trigger.PeriodMinSamples);
                    m_inputLevelTriggerCapabilities.Add("PeriodSamplesMax", m_B2Trigger.PeriodMaxSamples);
                    // ReceiverLevel and Receiver Magnitude triggers 
                    m_receiverLevelTriggerCapabilities.Add("LevelSupported", true);
                    m_receiverLevelTriggerCapabilities.Add("DelaySupported", true);
                    m_receiverLevelTriggerCapabilities.Add("SlopeSupported", true);
                    m_receiverLevelTriggerCapabilities.Add("HoldoffSupported", false);  //Holdoff not supported, only done in TrigCore 
                    m_receiverLevelTriggerCapabilities.Add("TriggerLevelStableSupported", true);
                    m_receiverLevelTriggerCapabilities.Add("PeriodSupported", true);
                    m_receiverLevelTriggerCapabilities.Add("DelayMin", m_B2Trigger.DelayMinSecs);
                    m_receiverLevelTriggerCapabilities.Add("DelayMax", m_B2Trigger.DelayMaxSecs);
                    m_receiverLevelTriggerCapabilities.Add("LevelMin", m_B2Trigger.InputLevelMinVolts);
                    m_receiverLevelTriggerCapabilities.Add("LevelMax", m_B2Trigger.InputLevelMaxVolts);
                    m_receiverLevelTriggerCapabilities.Add("TriggerLevelStableSamplesMin", m_B2Trigger.GlitchMaskMinSamples);
                    m_receiverLevelTriggerCapabilities.Add("TriggerLevelStableSamplesMax", m_B2Trigger.GlitchMaskMaxSamples);
                    m_receiverLevelTriggerCapabilities.Add("PeriodSamplesMin", m_B2Trigger.PeriodMinSamples);
                    m_receiverLevelTriggerCapabilities.Add("PeriodSamplesMax", m_B2Trigger.PeriodMaxSamples);


                    // The magnitude table uses the same "PeriodSamplesMin"/"PeriodSamplesMax" keys
                    // as the other tables.
                    m_receiverMagnitudeTriggerCapabilities.Add("LevelSupported", true);
                    m_receiverMagnitudeTriggerCapabilities.Add("DelaySupported", true);
                    m_receiverMagnitudeTriggerCapabilities.Add("SlopeSupported", true);
                    m_receiverMagnitudeTriggerCapabilities.Add("HoldoffSupported", false);  //Holdoff not supported, only done in TrigCore 
                    m_receiverMagnitudeTriggerCapabilities.Add("TriggerLevelStableSupported", true);
                    m_receiverMagnitudeTriggerCapabilities.Add("PeriodSupported", true);
                    m_receiverMagnitudeTriggerCapabilities.Add("DelayMin", m_B2Trigger.DelayMinSecs);
                    m_receiverMagnitudeTriggerCapabilities.Add("DelayMax", m_B2Trigger.DelayMaxSecs);
                    // Only the level range differs from the receiver level table; here it comes
                    // from the magnitude level limits.
                    m_receiverMagnitudeTriggerCapabilities.Add("LevelMin", m_B2Trigger.MagLevelMinVolts);
                    m_receiverMagnitudeTriggerCapabilities.Add("LevelMax", m_B2Trigger.MagLevelMaxVolts);
                    m_receiverMagnitudeTriggerCapabilities.Add("TriggerLevelStableSamplesMin", m_B2Trigger.GlitchMaskMinSamples);
                    m_receiverMagnitudeTriggerCapabilities.Add("TriggerLevelStableSamplesMax", m_B2Trigger.GlitchMaskMaxSamples);
                    m_receiverMagnitudeTriggerCapabilities.Add("PeriodSamplesMin", m_B2Trigger.PeriodMinSamples);
                    m_receiverMagnitudeTriggerCapabilities.Add("PeriodSamplesMax", m_B2Trigger.PeriodMaxSamples);


                    //Line
                    m_lineTriggerCapabilities.Add("LevelSupported", false);
                    m_lineTriggerCapabilities.Add("DelaySupported", true);
                    m_lineTriggerCapabilities.Add("SlopeSupported", true);
                    m_lineTriggerCapabilities.Add("HoldoffSupported", false);  //Holdoff not supported, only done in TrigCore 
                    m_lineTriggerCapabilities.Add("TriggerLevelStableSupported", false);
                    m_lineTriggerCapabilities.Add("PeriodSupported", false);
                    m_lineTriggerCapabilities.Add("DelayMin", m_B2Trigger.DelayMinSecs);
                    m_lineTriggerCapabilities.Add("DelayMax", m_B2Trigger.DelayMaxSecs);

                    // Walks the supported sources in array order and points each one at its kind's
                    // shared table. A source matched by no branch gets no entry, and a Hashtable
                    // lookup for it returns null.
                    for (int i = 0; i < m_supportedTriggerSources.Length; i++)
                    {
                        //No Bin table
                        if (m_supportedTriggerSources[i] == TriggerSource.Bin1 || m_supportedTriggerSources[i] == TriggerSource.Bin2)
                        {
                            continue;
                        }
                        else if (m_supportedTriggerSources[i] == TriggerSource.Free)
                        {
                            // Free run gets its own empty table with no keys, so every capability
                            // reads as absent.
                            m_triggerCapabilitiesTable.Add(m_supportedTriggerSources[i], new Hashtable());
                        }
                        else if (m_supportedTriggerSources[i] == TriggerSource.External1
                            || m_supportedTriggerSources[i] == TriggerSource.External2)
                        {
                            m_triggerCapabilitiesTable.Add(m_supportedTriggerSources[i], m_externalTriggerCapabilities);
                        }
                        else if (m_supportedTriggerSources[i] == TriggerSource.Line)
                        {
                            m_triggerCapabilitiesTable.Add(m_supportedTriggerSources[i], m_lineTriggerCapabilities);
                        }
                        else if (m_supportedTriggerSources[i] == TriggerSource.InputLevel
                            || m_supportedTriggerSources[i] == TriggerSource.InputLevelNeg)
                        {
                            m_triggerCapabilitiesTable.Add(m_supportedTriggerSources[i], m_inputLevelTriggerCapabilities);
                        }
                        else if (m_supportedTriggerSources[i] == TriggerSource.ReceiverLevelInPhasePos
                            || m_supportedTriggerSources[i] == TriggerSource.ReceiverLevelQuadPos
                            || m_supportedTriggerSources[i] == TriggerSource.ReceiverLevelInPhaseNeg
                            || m_supportedTriggerSources[i] == TriggerSource.ReceiverLevelQuadNeg)
                        {
                            m_triggerCapabilitiesTable.Add(m_supportedTriggerSources[i], m_receiverLevelTriggerCapabilities);
                        }
                        else if (m_supportedTriggerSources[i] == TriggerSource.ReceiverMagnitude
                            || m_supportedTriggerSources[i] == TriggerSource.ReceiverMagnitudeNeg)
                        {
                            m_triggerCapabilitiesTable.Add(m_supportedTriggerSources[i], m_receiverMagnitudeTriggerCapabilities);
                        }
                    }
                    // Set after the loop so that later calls skip the build and return the table
                    // already filled.
                    m_triggerCapabilitiesTableInitialized = true;
                }
            }

            // The same Hashtable instance is returned every time, so all callers share it and can
            // modify it.
            return m_triggerCapabilitiesTable;
        }


        /// <summary>
        /// Handler for HWCapabilities row changes. Only the maximum sample rate follows the new
        /// row; the other limits keep their constructor values.
        /// </summary>
        private void HWCapabilitiesRowChanged(object sender, HwCapabilitiesChangedEventArgs e)
        {
            // A null event argument leaves the current maximum in place.
            if (e != null)
            {
                // Sets the maximum to 2.5 times the row's single-channel BBIQ bandwidth. For
                // example, a bandwidth of 40e6 Hz gives a maximum of 100e6 samples per second.
                m_MaxSampleRate = 2.5 * e.Row.MaxBBIQ1ChBW;
            }
        }
    }
}
