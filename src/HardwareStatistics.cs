using System;
using System.Text;
using System.Collections;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    /// <summary>
    /// Keeps track of cycles of relays and variable attenuators
    /// Also keeps track of alignment temperatures and date times
    /// </summary>
    public class HardwareStatistics:LogicalMeasHW
    {
        /// <summary>
        /// Selects which group of cycle counters ZeroInstrumentStatus resets. A and B each reset a
        /// wider set than their names suggest (see ZerroAttenuatorA), and only All resets the aux
        /// IF out relay counters.
        /// </summary>
        public enum CardGroups
        {
            A,      // Remove all stats on A card relays
            B,      // Remove all stats on B card relays
            All,    // Remove all relay stats
            LNP,    // Remove purple box low noise path stats
            MPB,    // Remove purple box microwave preselector bypass stats
            RFPInput2, // Remove RF Preselect 2nd input stats
            RFPBypass, // Remove RF Preselect bypass stats

        }

        /// <summary>
        /// All counters start at zero and the time and temperature fields at 0.0, so any field that
        /// is never set is reported as 0 in the statistics list.
        /// </summary>
        public HardwareStatistics()
        {
            m_TheString = new StringBuilder();
            m_CalSwitch = 0;	// Calibrator on switch cycles
            m_CouplingSwitch = 0;	// AC/DC coupling switch cycles
            m_AttenA2dB = 0;	// Mechanical attenuator A switch cycles
            m_AttenB2dB = 0;	// Mechanical attenuator B switch cycles
            m_Atten6dB = 0;	// Mechanical attenuator 6 dB switch cycles
            m_Atten10dB = 0;	// Mechanical attenuator 10 dB switch cycles
            m_Atten20dB = 0;	// Mechanical attenuator 20 dB switch cycles
            m_Atten30dB = 0;	// Mechanical attenuator 30 dB switch cycles
            m_Atten40dB = 0;	// Mechanical attenuator 40 dB switch cycles
            m_FixedAtten = 0;	// Fixed attenuator switch cycles
            m_AuxIFOutRelayIF = 0;
            m_AuxIFOutRelayLogVideo = 0;
            m_InputSwitchBypassSwitch = 0;
            m_PreselectorBypassSwitch = 0;
            m_Rfpresel2ndInputSwitch = 0;
            m_RfpreselBypassSwitch = 0;
            m_MinTempExtreme = 0.0;
            m_MaxTempExtreme = 0.0;
            m_DateTimePreselectorCharacterization = 0.0;
            m_TempPreselectorCharacterization = 0.0;
            m_DateTimeRefClockOutput = 0.0;
            m_TempRefClockOutput = 0.0;
            m_VWAtten = 0;
        }

        /// <summary>
        /// Write-only, so the value reaches callers only through the "Reference Clock Output
        /// Alignment" line of GetStatsList.
        /// </summary>
        public double DateTimeRefClockOutput
        {
            set { m_DateTimeRefClockOutput = value; }
        }


        public double TempRefClockOutput
        {
            set { m_TempRefClockOutput = value; }
        }

        /// <summary>
        /// Returns the number of calibrator switch cycles
        /// </summary>
        public int CalSwitch
        {
            get { return m_CalSwitch; }
        }

        /// <summary>
        /// Returns the number of ac/dc coupling switch cycles
        /// </summary>
        public int CouplingSwitch
        {
            get { return m_CouplingSwitch; }
        }

        /// <summary>
        /// Returns the number of A card 2 dB attenuator cycles
        /// </summary>
        public int AttenA2dB
        {
            get { return m_AttenA2dB; }
        }

        /// <summary>
        /// Returns the number of B card 2 dB attenuator cycles
        /// </summary>
        public int AttenB2dB
        {
            get { return m_AttenB2dB; }
        }

        /// <summary>
        /// Returns the number of 6 dB attenuator cycles
        /// </summary>
        public int Atten6dB
        {
            get { return m_Atten6dB; }
        }

        /// <summary>
        /// Returns the number of 10 dB attenuator cycles
        /// </summary>
        public int Atten10dB
        {
            get { return m_Atten10dB; }
        }

        /// <summary>
        /// Returns the number of 20 dB attenuator cycles
        /// </summary>
        public int Atten20dB
        {
            get { return m_Atten20dB; }
        }

        /// <summary>
        /// Returns the number of 30 dB attenuator cycles
        /// </summary>
        public int Atten30dB
        {
            get { return m_Atten30dB; }
        }

        /// <summary>
        /// Returns the number of 40 dB attenuator cycles
        /// </summary>
        public int Atten40dB
        {
            get { return m_Atten40dB; }
        }

        /// <summary>
        /// Returns the number of fixed attenuator cycles
        /// </summary>
        public int FixedAtten
        {
            get { return m_FixedAtten; }
        }

        /// <summary>
        /// Returns the number of IF aux out relay switch cycles
        /// </summary>
        public int AuxIFOutRelayIF
        {
            get { return m_AuxIFOutRelayIF; }
        }

        /// <summary>
        /// Returns the number of Log Video aux out relay switch cycles
        /// </summary>
        public int AuxIFOutRelayLogVideo
        {
            get { return m_AuxIFOutRelayLogVideo; }
        }

        /// <summary>
        /// Returns the number of RF Preselector 2nd Input SPDT1 switching cycles
        /// </summary>
        public int RFPresel2ndInputSwitch
        {
            get { return m_Rfpresel2ndInputSwitch; }
        }

        /// <summary>
        /// Returns the number of RF Preselector Bypass SPDT2 switching cycles
        /// </summary>
        public int RFPreselBypassSwitch
        {
            get { return m_RfpreselBypassSwitch; }
        }

        /// <summary>
        /// Returns the number of attenuator C1 switch cycles
        /// </summary>
        public int VWAtten
        {
            get { return m_VWAtten; }
        }

        /// <summary>
        /// Temperature extremes are held here for callers but are not part of the list GetStatsList
        /// builds.
        /// </summary>
        public double MinTempExtreme
        {
            get { return m_MinTempExtreme; }
            set { m_MinTempExtreme = value; }

        }

        public double MaxTempExtreme
        {
            get { return m_MaxTempExtreme; }
            set { m_MaxTempExtreme = value; }
        }

        /// <summary>
        /// Write-only, and reported only for families other than MXE.
        /// </summary>
        public double DateTimePreselectorCharacterization
        {
            set { m_DateTimePreselectorCharacterization = value; }
        }

        public double TemperaturePreselectorCharacterization
        {
            set { m_TempPreselectorCharacterization = value; }
        }

        /// <summary>
        /// Nothing to bind, because this object only counts events passed in by other hardware
        /// objects.
        /// </summary>
        public override void   Bind(HardwareManager hardwareManager)
        {
        }

        /// <summary>
        /// The counters are plain ints and are incremented with no locking, so calls from more than
        /// one thread can lose counts. Each one wraps negative once it passes int.MaxValue.
        /// </summary>
        public void IncrementCalSwitch()
        {
            m_CalSwitch++;
        }

        public void IncrementCouplingSwitch()
        {
            m_CouplingSwitch++;
        }

        public void Increment2dBAttenA()
        {
            m_AttenA2dB++;
        }

        public void Increment2dBAttenB()
        {
            m_AttenB2dB++;
        }

        public void Increment6dBAtten()
        {
            m_Atten6dB++;
        }

        public void Increment10dBAtten()
        {
            m_Atten10dB++;
        }

        public void Increment20dBAtten()
        {
            m_Atten20dB++;
        }

        public void Increment30dBAtten()
        {
            m_Atten30dB++;
        }

        public void Increment40dBAtten()
        {
            m_Atten40dB++;
        }

        public void IncrementFixedAtten()
        {
            m_FixedAtten++;
        }

        public void IncrementAuxIFOutRelayIF()
        {
            m_AuxIFOutRelayIF++;
        }

        public void IncrementAuxIFOutRelayLogVideo()
        {
            m_AuxIFOutRelayLogVideo++;
        }

        /// <summary>
        /// This counter appears as "Preselector Bypass Cycles" inside GetAttenList, and
        /// CardGroups.MPB resets it.
        /// </summary>
        public void IncrementPreselectorBypassSwith()
        {
            m_PreselectorBypassSwitch++;
        }

        /// <summary>
        /// This counter appears as "Low Noise Path Cycles" inside GetAttenList, and CardGroups.LNP
        /// resets it.
        /// </summary>
        public void IncrementInputSwitchBypassSwitch()
        {
            m_InputSwitchBypassSwitch++;
        }

        public void IncrementRFPresel2ndInputSwitch()
        {
            m_Rfpresel2ndInputSwitch++;
        }

        public void IncrementRFPreselBypassSwitch()
        {
            m_RfpreselBypassSwitch++;
        }

        /// <summary>
        /// Increments the number of attenuator C1 switch cycles
        /// </summary>
        public void IncrementVWAttenuator()
        {
            m_VWAtten++;
        }

        /// <summary>
        /// Zeros specific measurement hardware stats
        /// </summary>
        public void ZeroInstrumentStatus(CardGroups group)
        {
            // A value not listed here falls to the default and resets nothing. VWAtten is not
            // reset by any group, including All.
            switch (group)
            {
                case CardGroups.A :
                    ZerroAttenuatorA();
                    break;
                case CardGroups.B :
                    ZerroAttenuatorB();
                    break;
                case CardGroups.LNP :
                    ZeroInputBypassSwitch();
                    break;
                case CardGroups.MPB :
                    ZeroPreselectorBypassSwitch();
                    break;
                case CardGroups.RFPInput2 :
                    ZeroRFPresel2ndInputSwitch();
                    break;
                case CardGroups.RFPBypass :
                    ZeroRFPreselBypassSwitch();
                    break;
                case CardGroups.All :
                    // Only All resets the aux IF out relay counters, which no other group touches.
                    ZerroAttenuatorA();
                    ZerroAttenuatorB();
                    ZerroAuxIFOutRelays();
                    ZeroInputBypassSwitch();
                    ZeroPreselectorBypassSwitch(); 
                    ZeroRFPresel2ndInputSwitch();
                    ZeroRFPreselBypassSwitch();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Group A also resets the calibrator, coupling and B-card 2 dB counters, not only the A 2
        /// dB counter.
        /// </summary>
        private void ZerroAttenuatorA()
        {
            m_CalSwitch = 0;	// Calibrator on switch cycles
            m_CouplingSwitch = 0;	// AC/DC coupling switch cycles 
            m_AttenA2dB = 0;																								// Mechanical attenuator A switch cycles
            m_AttenB2dB = 0;
        }

        /// <summary>
        /// Group B resets the 6 to 40 dB steps and the fixed attenuator, but leaves the B-card 2 dB
        /// counter alone; ZerroAttenuatorA resets that one.
        /// </summary>
        private void ZerroAttenuatorB()
        {
            m_Atten6dB = 0;	
            m_Atten10dB = 0;	
            m_Atten20dB = 0;
            m_Atten30dB = 0;	
            m_Atten40dB = 0;	
            m_FixedAtten = 0;	
        }

        private void ZerroAuxIFOutRelays()
        {
            m_AuxIFOutRelayIF = 0;
            m_AuxIFOutRelayLogVideo = 0;
        }
        private void ZeroInputBypassSwitch()
        {
            m_InputSwitchBypassSwitch = 0;
        }

        private void ZeroPreselectorBypassSwitch()
        {
            m_PreselectorBypassSwitch = 0;
        }
        private void ZeroRFPresel2ndInputSwitch()
        {
            m_Rfpresel2ndInputSwitch = 0;
        }

        private void ZeroRFPreselBypassSwitch()
        {
            m_RfpreselBypassSwitch = 0;
        }
        /// <summary>
        /// The ArrayList returned contains a LinkedList for storing 
        /// comma terminated Hardware cycle statistics
        /// </summary>
        /// <returns>ArrayList containing HW cycle data</returns>
        /// <remarks>This function is called when buidling the error message
        /// and when handling the remote command for requesting
        /// error log and comma terminated hardware cycle statistics</remarks>
        public ArrayList GetStatsList()
        {
            // The calibrator line always comes first, and the order of the lines after it follows
            // the family and option checks below. Anything that parses this list depends on that
            // order, so keep it stable.
            ArrayList returnList = GetCalSwitchList();

            // ProductFamily is assumed to be non-null. CompareTo on a null family would throw
            // before any of the statistics are returned.
            string family = m_PathModelOptions.ProductFamily;
            // Only CXA families add the fixed attenuator line, and they add it before the coupling
            // line.
            if (family.CompareTo("CXA") == 0 || 
                family.CompareTo("CXA_m") == 0)
            {
                returnList.AddRange(GetFixedAttenList());
            }         
            // Both branches add coupling and attenuator lines. MXE replaces the preselector
            // characterization and reference clock lines with the RF preselector switch counts and
            // the alignment read from the cal files.
            if (family.CompareTo("MXE") != 0)
            {
                returnList.AddRange(GetCouplingSwitchList());
                returnList.AddRange(GetAttenList());
                returnList.AddRange(GetPreselectorList());
                returnList.AddRange(Get10MHzOutputToReferenceInputList());
            }
            else
            {
                returnList.AddRange(GetCouplingSwitchList());
                returnList.AddRange(GetAttenList());
                returnList.AddRange(GetRFPresel2ndInputSwitchList());
                returnList.AddRange(GetRFPreselBypassSwitchList());

                returnList.AddRange(GetLastRFPreselectorAlignmentDateTimeAndTemp());
            }

            // The system noise model lines are added only when option NF2 is present, and the VW
            // attenuator line is always last.
            if (m_PathModelOptions.IsOption("NF2"))
            {
                returnList.AddRange(GetSystemNoiseModelList());
            }

            returnList.AddRange(GetVWAttenList());

            return returnList;
        }


        /// <summary>
        /// Gets stats equipped with the Attenuator Board Set and formats for returning to the HADS server.
        /// </summary>
        /// <returns>ArrayList containing attenuator relay usage stats.</returns>
        private ArrayList  GetAttenList()
        {
            ArrayList fieldList = new ArrayList();

            // Every Get...List method clears and reuses this one shared builder, so building two
            // lists at the same time on different threads would mix their text.
            m_TheString.Remove(0, m_TheString.Length);
            // Each entry has the form "label,value". For example, 12 cycles gives "2 dB #1
            // Mechanical Atten Cycles,12".
            m_TheString.Append("2 dB #1 Mechanical Atten Cycles,");
            m_TheString.Append(AttenA2dB.ToString());
            fieldList.Add(m_TheString.ToString());

            m_TheString.Remove(0, m_TheString.Length);
            m_TheString.Append("2 dB #2 Mechanical Atten Cycles,");
            m_TheString.Append(AttenB2dB.ToString());
            fieldList.Add(m_TheString.ToString());

            m_TheString.Remove(0, m_TheString.Length);
            m_TheString.Append("6 dB Mechanical Atten Cycles,");
            m_TheString.Append(Atten6dB.ToString());
            fieldList.Add(m_TheString.ToString());

            m_TheString.Remove(0, m_TheString.Length);
            m_TheString.Append("10 dB Mechanical Atten Cycles,");
            m_TheString.Append(Atten10dB.ToString());
            fieldList.Add(m_TheString.ToString());

            m_TheString.Remove(0, m_TheString.Length);
            m_TheString.Append("20 dB Mechanical Atten Cycles,");
            m_TheString.Append(Atten20dB.ToString());
            fieldList.Add(m_TheString.ToString());

            m_TheString.Remove(0, m_TheString.Length);
            m_TheString.Append("30 dB Mechanical Atten Cycles,");
            m_TheString.Append(Atten30dB.ToString());
            fieldList.Add(m_TheString.ToString());

            m_TheString.Remove(0, m_TheString.Length);
            m_TheString.Append("40 dB Mechanical Atten Cycles,");
            m_TheString.Append(Atten40dB.ToString());
            fieldList.Add(m_TheString.ToString());

            m_TheString.Remove(0, m_TheString.Length);
            m_TheString.Append("Low Noise Path Cycles,");
            m_TheString.Append(m_InputSwitchBypassSwitch.ToString());
            fieldList.Add(m_TheString.ToString());

            m_TheString.Remove(0, m_TheString.Length);
            m_TheString.Append("Preselector Bypass Cycles,");
            m_TheString.Append(m_PreselectorBypassSwitch.ToString());
            fieldList.Add(m_TheString.ToString());

            return fieldList;
        }

        /// <summary>
        /// Gets stats equipped with the Attenuator Board Set and formats for returning to the HADS server.
        /// </summary>
        /// <returns>ArrayList containing attenuator relay usage stats.</returns>
        private ArrayList GetVWAttenList()
        {
            ArrayList returnList = new ArrayList();

            m_TheString.Remove(0, m_TheString.Length);
            // The label is spelled "Cylces" here. Anything that reads the output by matching this
            // label needs that exact spelling.
            m_TheString.Append("VW Mechanical Atten Cylces,");
            m_TheString.Append(m_VWAtten.ToString());
            returnList.Add(m_TheString.ToString());

            return returnList;
        }

        /// <summary>
        /// Gets Fixed Attenuator switch stats and formats for returning to the HADS server.
        /// </summary>
        /// <returns>ArrayList containing fixed attenuator relay switch cycle stats</returns>
        private ArrayList GetFixedAttenList()
        {
            ArrayList returnList = new ArrayList();

            m_TheString.Remove(0, m_TheString.Length);
            m_TheString.Append("Fixed Atten Cycles,");
            m_TheString.Append(FixedAtten.ToString());
            returnList.Add(m_TheString.ToString());

            return returnList;
        }
        /// <summary>
        /// Gets AC/DC Coupling switch stats and formats for returning to the HADS server.
        /// </summary>
        /// <returns>ArrayList containing AC/DC Coupling switch cycle stats</returns>
        private ArrayList GetCouplingSwitchList()
        {
            ArrayList returnList = new ArrayList();

            m_TheString.Remove(0, m_TheString.Length);
            m_TheString.Append("AC/DC Switch Cycles,");
            m_TheString.Append(CouplingSwitch.ToString());
            returnList.Add(m_TheString.ToString());

            return returnList;
        }

        /// <summary>
        /// Gets calibrator switch stats and formats for returning to the HADS server.
        /// </summary>
        /// <returns>ArrayList containing calibrator switch caycle stats</returns>
        private ArrayList GetCalSwitchList()
        {
            ArrayList returnList = new ArrayList();

            m_TheString.Remove(0, m_TheString.Length);
            m_TheString.Append("Calibrator Switch Cycles,");
            m_TheString.Append(CalSwitch.ToString());
            returnList.Add(m_TheString.ToString());

            return returnList;
        }

        /// <summary>
        /// Gets aux IF out relay switch cycles and formats for returning to the HADS server.
        /// </summary>
        /// <returns>ArrayList containing aux IF out relay switch cycle status</returns>
        private ArrayList GetAuxIFOutRelayIFList()
        {
            ArrayList returnList = new ArrayList();

            m_TheString.Remove(0, m_TheString.Length);
            m_TheString.Append("AuxIFOut Relay Cycles,");
            m_TheString.Append(m_AuxIFOutRelayIF.ToString());
            returnList.Add(m_TheString.ToString());

            return returnList;
        }

        /// <summary>
        /// Gets aux IF out Log Video relay switch cycles and formats for returning to 
        /// the HADS server.
        /// </summary>
        /// <returns>ArrayList containing aux IF out log video relay switch cycle status</returns>
        private ArrayList GetAuxIFOutRelayLogVideoList()
        {
            ArrayList returnList = new ArrayList();

            m_TheString.Remove(0, m_TheString.Length);
            m_TheString.Append("AuxIFOutLogVideo Relay Cycles,");
            m_TheString.Append(m_AuxIFOutRelayLogVideo.ToString());
            returnList.Add(m_TheString.ToString());

            return returnList;
        }

        /// <summary>
        /// Gets RF Preselector 2nd input SPDT1 switching cycle usage stats and formats for
        /// returning to the HADS server
        /// </summary>
        /// <returns>ArrayList containing RF Preselector 2nd input SPDT1 switching 
        /// cycle usgage stats</returns>
        private ArrayList GetRFPresel2ndInputSwitchList()
        {
            ArrayList returnList = new ArrayList();

            m_TheString.Remove(0, m_TheString.Length);
            m_TheString.Append("RFPresel Input2 Switch Cycles,");
            m_TheString.Append(RFPresel2ndInputSwitch.ToString());
            returnList.Add(m_TheString.ToString());

            return returnList;
        }

        /// <summary>
        /// Gets RF Preselector Bypass SPDT2 switching cycle usage stats and formats for
        /// returning to the HADS server
        /// </summary>
        /// <returns>ArrayList containing RF Preselector Bypass SPDT2 switching 
        /// cycle usgage stats</returns>
        private ArrayList GetRFPreselBypassSwitchList()
        {
            ArrayList returnList = new ArrayList();

            m_TheString.Remove(0, m_TheString.Length);
            m_TheString.Append("RFPresel Bypass Switch Cycles,");
            m_TheString.Append(RFPreselBypassSwitch.ToString());
            returnList.Add(m_TheString.ToString());

            return returnList;
        }

        private ArrayList Get10MHzOutputToReferenceInputList()
        {
            ArrayList returnList = new ArrayList();

            m_TheString.Remove(0, m_TheString.Length);
            m_TheString.Append("Time Of Last Reference Clock Output Alignment,");
            // double.ToString() formats with the current thread culture, so the decimal separator
            // can be a comma and clash with the comma field separator.
            m_TheString.Append(m_DateTimeRefClockOutput.ToString());
            returnList.Add(m_TheString.ToString());

            m_TheString.Remove(0, m_TheString.Length);
            m_TheString.Append("Temperature Of Last Reference Clock Output Alignment,");
            m_TheString.Append(m_TempRefClockOutput.ToString());
            returnList.Add(m_TheString.ToString());

            return returnList;
        }

        private ArrayList GetPreselectorList()
        {
            ArrayList returnList = new ArrayList();

            m_TheString.Remove(0, m_TheString.Length);
            m_TheString.Append("Time Of Last Characterize Preselector,");
            m_TheString.Append(m_DateTimePreselectorCharacterization.ToString());
            returnList.Add(m_TheString.ToString());

            m_TheString.Remove(0, m_TheString.Length);
            m_TheString.Append("Temperature Of Last Characterize Preselector,");
            m_TheString.Append(m_TempPreselectorCharacterization.ToString());
            returnList.Add(m_TheString.ToString());

            return returnList;
        }

        private ArrayList GetLastRFPreselectorAlignmentDateTimeAndTemp()
        {
            ArrayList returnList = new ArrayList();

            // If the cal file is missing or is not a BasicCalFile, the 'as' cast yields null and
            // the indexer throws. Index 0 is read as the temperature and index 1 as the date/time.
            BasicCalFile bcf = m_AlignDataFactory.GetCalFile("RFPreselConductedDeltaP0") as BasicCalFile;

            // initialize latest values
            m_LastConductedAlignTemp = bcf[0];
            m_LastConductedAlignDateTime = bcf[1];

            bcf = m_AlignDataFactory.GetCalFile("RFPreselConductedDeltaP1") as BasicCalFile;

            // The P1 values replace the P0 values only when P0 has the smaller date/time value, so
            // the pair kept is the one with the larger value. The radiated pair below follows the
            // same rule.
            if (m_LastConductedAlignDateTime < bcf[1])
            {
                m_LastConductedAlignTemp = bcf[0];
                m_LastConductedAlignDateTime = bcf[1];
            }

            bcf = m_AlignDataFactory.GetCalFile("RFPreselRadiatedDeltaP0") as BasicCalFile;

            // initialize latest values
            m_LastRadiatedAlignTemp = bcf[0];
            m_LastRadiatedAlignDateTime = bcf[1];

            bcf = m_AlignDataFactory.GetCalFile("RFPreselRadiatedDeltaP1") as BasicCalFile;

            if (m_LastRadiatedAlignDateTime < bcf[1])
            {
                m_LastRadiatedAlignTemp = bcf[0];
                m_LastRadiatedAlignDateTime = bcf[1];
            }
            // Only one characterize file is read here, with no comparison against any other.
            bcf = m_AlignDataFactory.GetCalFile("RFPreselFilterRamOffsetVTune1") as BasicCalFile;

            m_LastRfPreselCharacterizeAlignTemp = bcf[0];
            m_LastRfPreselCharacterizeDateTime = bcf[1];

            m_TheString.Remove(0, m_TheString.Length);
            m_TheString.Append("Time Of Last RFPresel Conducted Alignment,");
            m_TheString.Append(m_LastConductedAlignDateTime.ToString());
            returnList.Add(m_TheString.ToString());

            m_TheString.Remove(0, m_TheString.Length);
            m_TheString.Append("Temperature Of Last RFPresel Conducted Alignment,");
            m_TheString.Append(m_LastConductedAlignTemp.ToString());
            returnList.Add(m_TheString.ToString());

            m_TheString.Remove(0, m_TheString.Length);
            m_TheString.Append("Time Of Last RFPresel Radiated Alignment,");
            m_TheString.Append(m_LastRadiatedAlignDateTime.ToString());
            returnList.Add(m_TheString.ToString());

            m_TheString.Remove(0, m_TheString.Length);
            m_TheString.Append("Temperature Of Last RFPresel Radiated Alignment,");
            m_TheString.Append(m_LastRadiatedAlignTemp.ToString());
            returnList.Add(m_TheString.ToString());

            m_TheString.Remove(0, m_TheString.Length);
            m_TheString.Append("Time Of Last Characterize RF Preselector,");
            m_TheString.Append(m_LastRfPreselCharacterizeDateTime.ToString());
            returnList.Add(m_TheString.ToString());

            m_TheString.Remove(0, m_TheString.Length);
            m_TheString.Append("Temperature Of Last Characterize RF Preselector,");
            m_TheString.Append(m_LastRfPreselCharacterizeAlignTemp.ToString());
            returnList.Add(m_TheString.ToString());

            return returnList;
        }

        private ArrayList GetSystemNoiseModelList()
        {
            ArrayList returnList = new ArrayList();
            BasicCalFile bcf = m_AlignDataFactory.GetCalFile("SystemNoiseModelAlignmentInfo") as BasicCalFile;
            BasicCalFile bcfTemp = m_AlignDataFactory.GetCalFile("TempOfSystemNoiseModelAlignment") as BasicCalFile;

            double sysNoiseModelAlignTimeInfo = bcf.GetValue(0);
            //  exceed 5e-324 condition that is below MiniumDouble
            if (double.IsNaN(sysNoiseModelAlignTimeInfo))
            {
                sysNoiseModelAlignTimeInfo = 0;
            }

            double tempSysNoiseModelAlignInfo = bcfTemp.GetValue(0);
            if (double.IsNaN(tempSysNoiseModelAlignInfo))
            {
                // A NaN temperature is reported as -275, which a reader can treat as a "no value"
                // marker.
                tempSysNoiseModelAlignInfo = -275;
            }

            m_TheString.Remove(0, m_TheString.Length);
            m_TheString.Append("Time Of Last System Noise Model Alignment,");
            m_TheString.Append(sysNoiseModelAlignTimeInfo.ToString());
            returnList.Add(m_TheString.ToString());

            m_TheString.Remove(0, m_TheString.Length);
            m_TheString.Append("Temperature Of Last System Noise Model Alignment,");
            m_TheString.Append(tempSysNoiseModelAlignInfo.ToString());
            returnList.Add(m_TheString.ToString());

            return returnList;
        }
        #region Private Member Data

        StringBuilder m_TheString;
        int m_CalSwitch;        // Calibrator on switch cycles
        int m_CouplingSwitch;   // AC/DC coupling switch cycles
        int m_AttenA2dB;        // Mechanical attenuator A switch cycles
        int m_AttenB2dB;        // Mechanical attenuator B switch cycles
        int m_Atten6dB;         // Mechanical attenuator 6 dB switch cycles
        int m_Atten10dB;        // Mechanical attenuator 10 dB switch cycles
        int m_Atten20dB;        // Mechanical attenuator 20 dB switch cycles
        int m_Atten30dB;        // Mechanical attenuator 30 dB switch cycles
        int m_Atten40dB;        // Mechanical attenuator 40 dB switch cycles
        int m_FixedAtten;       // Fixed attenuator switch cycles

        int	m_AuxIFOutRelayIF;
        int	m_AuxIFOutRelayLogVideo;
        int m_PreselectorBypassSwitch;
        int m_InputSwitchBypassSwitch;
        int m_Rfpresel2ndInputSwitch;
        int m_RfpreselBypassSwitch;

	    int	m_VWAtten;

        double m_LastConductedAlignDateTime;
        double m_LastRadiatedAlignDateTime;
        double m_LastConductedAlignTemp;
        double m_LastRadiatedAlignTemp;
        double m_LastRfPreselCharacterizeDateTime;
        double m_LastRfPreselCharacterizeAlignTemp;

        double m_MinTempExtreme;
        double m_MaxTempExtreme;

        double m_DateTimePreselectorCharacterization;
        double m_TempPreselectorCharacterization;

        double m_DateTimeRefClockOutput;
        double m_TempRefClockOutput;
        #endregion
    }
}
