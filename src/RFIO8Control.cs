using System;
using System.Linq;
using Agilent.Physics;
using Agilent.Physics.DebugSupport;
using Agilent.Physics.Measurements;
using Agilent.Physics.Timing;
using Agilent.Physics.DataManagement;
using HADS.Smb;
namespace HADS
{
    // A difference between the CTLM HW version and the rfio8 version is that
    // instead of having one register that implies a specific hardware resource (e.g. some
    // LEDs) and another register that implies a different specific hardware resource (e.g.
    // the analog IO control), the Rfio8 pioneered the concept of a common "superset" 
    // register that uses device specific bits to do the needed work.  This results primarily
    // in a change to the  xxxBITFIELD declarations for each "derived" class, and the derived
    // class name change,  but also some type of seemingly innocuous changes in some of the
    // library functions (for example the "Loopback" enumerations disappearing).  This really
    // comes into play on the "hardware hand off" between the factory and final users, or
    // when the the shipping product "elaboration" routines replace the guess work that the
    // hardware designer employed in assigning devices and controls specific bits in the
    // implementation to the actual set of bits in the production CPLD and the  Rfio8  PCBA.
    public class RFIO8Control : LogicalMeasHW
    {
        protected const int mc_NumPorts = 8;

        // HopRam bits [31:24] common to all ports
        private const uint mc_SeqResetOn = (0x1 << 0);  // write 0x1 to reset HopRam sequencing outputs
        private const uint mc_SeqArmOn = (0x1 << 1);  // write 0x1 to Arm
        private const uint mc_SeqTrigRisingEdge = (0x0 << 2);
        private const uint mc_SeqHopRamCtrlOn = (0x1 << 8);  // enables HopRam based control
        private const uint mc_SeqHopRamCtrlOff = (0x0 << 8);  // disables HopRam based control
        private const uint mc_SeqHopRamCtrlLedBypass = (0x1 << 9);  // disables LED based control
        private const uint mc_SeqHopRamCtrlAutoRestart = (0x1 << 10);  // enables auto restart for looped sin
        private const int mc_MaxResetRetries = 10;

        // Added for cleanup project
        public Latch m_Rfio8FpgaRevision;
        public Latch m_Rfio8FpgaReset;
        public Latch m_Rfio8TxHopRamAddress;
        public Latch m_Rfio8TxHopRamData;
        public Latch m_Rfio8TxHopRamDataSingle;
        public Latch m_Rfio8TxHopRamCtrl;
        public Latch m_Rfio8TxHopRamCtrlIaRegRw;
        public Latch m_Rfio8TxHopRamCntStart;
        public Latch m_Rfio8TxHopRamCntStop;
        public Latch m_Rfio8TxHopRamCurrentCount;
        public Latch m_Rfio8TxHopRamSeqCtrl;
        public Latch m_Rfio8OverPowAdjInitRef;
        public Latch m_Rfio8DetAdj0123InitRef; 
        public Latch m_Rfio8DetAdj4567InitRef;
        public Latch m_Rfio8TxHopRamSeqCtrlHopramOwn;
        public Latch m_Rfio8PortSwArbCtrl;

        protected Rfio8HwTypeEnum m_Rfio8HwType;
        public enum Rfio8HwTypeEnum
        {
            RFIO8_OLAF = 0,
            RFIO8_MAKINEN = 1
        };

        // Component ownership
        private RFIO8Leds m_RFIO8Leds;
        private RFIO8RxPath m_RFIO8RxPath;
        private RFIO8TxAtten m_RFIO8TxAtten;
        private RFIO8AnalogIOControl m_RFIO8AnalogIOControl;
        private RFIO8PwrDetector m_RFIO8PwrDetector; 
        private RFIO8OverPowerCtrl m_RFIO8OverPowerCtrl; 

        private UInt32 m_NumElementsPerStep;  //number of 32bit elments in the hopramdata register used for one sequence step

        public RFIO8Control()
        {
            m_Rfio8HwType = Rfio8HwTypeEnum.RFIO8_OLAF;
        }

        // Do final binding after all base class Latches have had their m_pHardware bound.
        // This is the equivalent of doing initialization in the Latch constructor.
        public override void Bind(HardwareManager hwMgr)
        {
            // Bind #1: the new Latches
            m_Rfio8FpgaRevision.Bind(hwMgr);
            m_Rfio8FpgaReset.Bind(hwMgr);
            m_Rfio8TxHopRamAddress.Bind(hwMgr);
            m_Rfio8TxHopRamData.Bind(hwMgr);
            m_Rfio8TxHopRamCtrl.Bind(hwMgr);
            m_Rfio8TxHopRamCtrlIaRegRw.Bind(hwMgr);
            m_Rfio8TxHopRamCntStart.Bind(hwMgr);
            m_Rfio8TxHopRamCntStop.Bind(hwMgr);
            m_Rfio8TxHopRamCurrentCount.Bind(hwMgr);
            m_Rfio8TxHopRamSeqCtrl.Bind(hwMgr);
            m_Rfio8OverPowAdjInitRef.Bind(hwMgr);
            m_Rfio8DetAdj0123InitRef.Bind(hwMgr); 
            m_Rfio8DetAdj4567InitRef.Bind(hwMgr);
            m_Rfio8TxHopRamSeqCtrlHopramOwn.Bind(hwMgr); 
            m_Rfio8PortSwArbCtrl.Bind(hwMgr);
            
            // Bind #2: the new components
            m_RFIO8Leds = hwMgr.GetHardware("RFIO8Leds") as RFIO8Leds;  // Get the class object by name.
            m_RFIO8RxPath = hwMgr.GetHardware("RFIO8RxPath") as RFIO8RxPath;
            m_RFIO8TxAtten = hwMgr.GetHardware("RFIO8TxAtten") as RFIO8TxAtten;
            m_RFIO8AnalogIOControl = hwMgr.GetHardware("RFIO8AnalogIOControl") as RFIO8AnalogIOControl;
            m_RFIO8PwrDetector = hwMgr.GetHardware("RFIO8PwrDetector") as RFIO8PwrDetector;                                          
            m_RFIO8OverPowerCtrl = hwMgr.GetHardware("RFIO8OverPowerCtrl") as RFIO8OverPowerCtrl;                                      
        }

        public virtual void DoOrderedInit()
        {
            UInt32 i, fpgaVersion = 0;
            bool toGiveUp = false;
            // Force sending the reset until either there is some sort of registered response or we give up.
            for (i = 0; i < mc_MaxResetRetries; i++)
            {
                // The reset is pulsed low then high on every attempt, so each retry restarts the
                // logic from the same state.
                m_Rfio8FpgaReset.Set(0);
                m_Rfio8FpgaReset.Set(1);
                SystemTimer.Tarry(1e-3);  // Some hardware may not have been done yet, the FPGA is not sensitive so wait a bit

                // The RFIO8 FPGA revision register is an unregistered write - there is no read back value.
                // Therefore we just return all ones. Reading until we see FPGA
                // hanging out the register signals total success. But due to initialized pin values 0xFFFFFFFF
                // may occur. To cope with this a retry is done if all ones pops up.
                if (!GetSettledFPGAVersion(out fpgaVersion))
                {
                    toGiveUp = true; // we surely don't want to loop
                    break;
                }
                // A value of 0 is treated like no answer and the reset is sent again; any other
                // value, including one left after the settle wait, ends the retries.
                if (fpgaVersion != 0) // some games with possible initialized registers
                {
                    //on good board we are finished here
                    break;
                }
            }
            // In the worst case for some reason reads don't return "not marked" state, we give up
            if (fpgaVersion == 0 || toGiveUp)
            {
                // report failure to resume now
                HadsErrorBuilder.Instance.insertConstructionReport(ReportEnumType.TERMINAL_CONSTRUCTION_ERROR, "RFIO8Control: FPGA uninitialized");
                return;
            }

            // Set the default behavior for System Power Target processing
            // Be sure to call this only once; do not call elsewhere
            // [0] LO1  [1] LO2  [2] 160MHz Cev  [3] Shouldn't Use  [4-7] Radar Video Out
            // Each bit value 1 enables the adjustment, 0 disables the adjustment
            m_Rfio8OverPowAdjInitRef.Set(0x01);
            
            // Set the default behavior for Cal Path.
            // Both input sections are subject to Auto Level Control (AGC)
            // Refer to CTLM_PXA_PRR_FPGA_Reg_Specifications document 
            // [0] Det 0    [1] Det 1    [2] Det 2    [3] Det 3
            // [4] Det 4    [5] Det 5    [6] Det 6    [7] Det 7
            // Each bit value 1 enables the adjust bypass, 0 enables the adjustment.  
            // This gets written to the Div and Gain Control, not the Tx Atten control
            m_Rfio8DetAdj0123InitRef.Set(0x1);
            m_Rfio8DetAdj4567InitRef.Set(0x1);

            // Set Hopram owner to FPGA instead of CPU
            m_Rfio8TxHopRamSeqCtrlHopramOwn.Set(0x00);

            // Set the default port switch arbitration.
            m_Rfio8PortSwArbCtrl.Set(0x2e);

            m_Rfio8TxHopRamCtrlIaRegRw.Set(0);
            m_Rfio8TxHopRamCntStart.Set(0);
            m_Rfio8TxHopRamCntStop.Set(0);
            // Holds the HopRam sequencer in reset until SetTxSequenceEnd arms it.
            m_Rfio8TxHopRamSeqCtrl.Set(mc_SeqResetOn);
            m_Rfio8TxHopRamAddress.Set(0);


            // Set Look Up table Data width for 4cnt 4 data values per sequence series
            m_NumElementsPerStep = 4;

            // Components are initialized only after the FPGA answers and its HopRam registers are
            // put into reset, so their own register writes reach a known state.
            m_RFIO8Leds.DoOrderedInit();
            m_RFIO8RxPath.DoOrderedInit();
            m_RFIO8TxAtten.DoOrderedInit();
            m_RFIO8AnalogIOControl.DoOrderedInit();
            m_RFIO8PwrDetector.DoOrderedInit();
            m_RFIO8OverPowerCtrl.DoOrderedInit();
        }

        // **************************************************************************************
        // From: CTLM_PXA_PRR_FPGA_Reg_Specifications.docx  General Notes:
        // "Changing from the Rx states to the Tx states have to be completed in the physics
        // code before the hop ram count is started; stopping at this position gives the
        // RF paths time to settle.  Refer to Tech Spec PRR document for sequence steps and 
        // the Hop Ram Sketch"
        // this is not a register field

        // Make sure both paths are complementary:  do not allow all the ports to be disabled
        public void SetupAnaRfPathIn(ExternalSignalInput sigInPort, bool preampOn)
        {
            m_RFIO8RxPath.SetUpRxPath(sigInPort, preampOn);
            // Select External Input port (Rx) for Sa Main LEDs
            m_RFIO8Leds.SetRcvLeds(sigInPort);
        }

        // Turn on/off external sources (Tx)
        public void SetupTxPathOut(bool[] externalTxOutOn, int[] attenSetting, bool lowPowerPathOn)
        {
            // Resetting the sequencer first keeps a running HopRam sequence from overwriting the
            // single-step port and attenuator settings made below.
            m_Rfio8TxHopRamSeqCtrl.Set(mc_SeqResetOn);  // reset count to zero

            // Set the Tx external outputs for Sa Main LEDs - success determined elsewhere
            int selectedTxPorts = 0;
            // Pass in the attenuator values here in case the FPGA generates the gain control pulse and not the CPLD
            m_RFIO8TxAtten.SetPathTxAtten(attenSetting);
            // externalTxOutOn must hold at least mc_NumPorts entries or this throws; bit i of
            // selectedTxPorts is port i, so ports 0 and 2 on give 0x05.
            for (int i = 0; i < mc_NumPorts; i++)
            {
                if (externalTxOutOn[i])
                {
                    selectedTxPorts |= (0x01 << i);  // enabled external outputs are 1
                }
            }
            // Important step.  Send through the physical port selections to the external transmitters
            m_RFIO8AnalogIOControl.EnableTxPorts(externalTxOutOn, lowPowerPathOn);

            m_RFIO8Leds.SetXmtLeds(selectedTxPorts);
        }

        // Turn off external source
        public void SetupTxAllOff()
        {
            // Same reset as in SetupTxPathOut so the sequencer cannot turn ports back on after
            // they are disabled.
            m_Rfio8TxHopRamSeqCtrl.Set(mc_SeqResetOn);
            m_RFIO8AnalogIOControl.DisableAllTxPorts();
            m_RFIO8Leds.SetXmtLeds(0x00);
        }
        // End single step Rx/Tx setup common code ***************************************

        // Initialize counters before looping over set of LUTS
        public void SetTxSequenceBegin()
        {
            // Address 0 makes the following data write start at the beginning of the step table.
            m_Rfio8TxHopRamAddress.Set(0);
        }

        // Assumes a well defined set of steps required to run a tx
        public void LoadTxSequenceSteps(CRFSCalibrationResult[] configArray, bool loopSequence)
        {
            int sequenceSteps = configArray.Length;
            // Without looping the last step is dropped and step 0 is never written, so N steps
            // give (N-1)*4 words; with looping step 0 is appended at the end, giving N*4. Example:
            // 5 steps with loopSequence false give 16 elements, with it true give 20.
            int nElements = (sequenceSteps - (loopSequence ? 0 : 1)) * (int)m_NumElementsPerStep;
            uint[] pHopRamData = new uint[nElements];
            uint dataPorts03 = 0, dataPorts47 = 0, dataAtten03 = 0, dataAtten47 = 0, m = 0;

            // Add this here so that we can do this at a higher level with access to the HADS debug GUI
            // in the future
            bool loopback = m_RFIO8AnalogIOControl.LoopbackTestOn;

            // Starts at 1 because step 0 is the setting already in place before the count starts;
            // it is only written again, as the last entry, when the sequence loops.
            for (int j = 1; j < sequenceSteps; j++)
            {
                dataPorts03 = 0x00000000; dataPorts47 = 0x00000000;
                dataAtten03 = 0x00000000; dataAtten47 = 0x00000000;

                if (loopback)
                {
                    ComputeLoopbackTxSequenceStep(configArray[j], ref dataPorts03, ref dataPorts47, ref dataAtten03, ref dataAtten47);
                }
                else
                {
                    ComputeTxSequenceStep(configArray[j], ref dataPorts03, ref dataPorts47, ref dataAtten03, ref dataAtten47);
                }

                // Word order inside each step is ports 0-3, ports 4-7, atten 0-3, atten 4-7,
                // matching m_NumElementsPerStep of 4; the loopback transform receives the same
                // layout.
                pHopRamData[m++] = dataPorts03;
                pHopRamData[m++] = dataPorts47;
                pHopRamData[m++] = dataAtten03;
                pHopRamData[m++] = dataAtten47;
            }

            // at the end before the loop restart, bias the 0 index allowing the 
            // sequence to return the initial setting prior to the restart
            if (loopSequence)
            {
                dataPorts03 = 0x00000000; dataPorts47 = 0x00000000;
                dataAtten03 = 0x00000000; dataAtten47 = 0x00000000;

                if (loopback)
                {
                    ComputeLoopbackTxSequenceStep(configArray[0], ref dataPorts03, ref dataPorts47, ref dataAtten03, ref dataAtten47);
                }
                else
                {
                    ComputeTxSequenceStep(configArray[0], ref dataPorts03, ref dataPorts47, ref dataAtten03, ref dataAtten47);
                }

                pHopRamData[m++] = dataPorts03;
                pHopRamData[m++] = dataPorts47;
                pHopRamData[m++] = dataAtten03;
                // No post-increment here because this is the last slot of the array; m is not read
                // afterwards.
                pHopRamData[m] = dataAtten47;
            }

            if (loopback)
            {
                // This code is required for the FpgaResultProducer transform to work
                m_RFIO8AnalogIOControl.SaveTxHopRamData(pHopRamData, nElements, (int)m_NumElementsPerStep);
            }

            // Write out the step table to each port.
            m_Rfio8TxHopRamData.Set(nElements, pHopRamData, 0);
        }

        public void SetTxSequenceEnd(UInt32 endStepCount, bool loopEnd)
        {
            // Stop on this/ last relevant Hop Ram address (computed before somewhere)
            m_Rfio8TxHopRamCntStop.Set(endStepCount);

            // HopRam Control Register.
            uint seqCtrl = mc_SeqHopRamCtrlOn | mc_SeqArmOn | mc_SeqHopRamCtrlLedBypass;
            // Profile Mode LEDs handled by Ethernet code and RFIO8Leds.cs
            if (loopEnd)
            {
                // Restart from zero address (like a sawtooth Trig source with no trigger needed between iterations) 
                // for iteration counts > 1 (even by 1, the code will need to be loaded for the second 
                // pass or the 2nd pass will occur at the last power setting).
                // Also, Auto-Restart only works when the HWAverage Count is "1", we need a dummy sequence step
                // to make this work properly, called SetTxSeqBegin for CRFS calibration, 
                // If Hw Average Count is greater than 1, enable Measure Sync enhancement
                seqCtrl |= mc_SeqHopRamCtrlAutoRestart;
            }
                m_Rfio8TxHopRamSeqCtrl.Set(seqCtrl);        
        }

        public Rfio8HwTypeEnum GetRFIO8HwType()
        {
            return m_Rfio8HwType;
        }

        // *************************** Compute common calibration table entries *************************

        protected static void PortTxAttenState03(int portNum, UInt32 attenSetting, ref UInt32 dataWord)
        {
            // Each port takes one byte of the word, port 0 in bits 7:0 up to port 3 in bits 31:24;
            // ports outside 0-3 are ignored. Settings wider than 8 bits spill into the next port's
            // byte, e.g. 0x1FF for port 0 also sets bit 8 of port 1.
            switch (portNum)
            {
                case 0: { dataWord |= attenSetting; break; }
                case 1: { dataWord |= (attenSetting << 8); break; }
                case 2: { dataWord |= (attenSetting << 16); break; }
                case 3: { dataWord |= (attenSetting << 24); break; }
            }
        }

        protected static void PortTxAttenState47(int portNum, UInt32 attenSetting, ref UInt32 dataWord)
        {
            // Same byte layout as PortTxAttenState03 for ports 4-7 in a separate word; ports 0-3
            // leave the word unchanged.
            switch (portNum)
            {
                case 4: { dataWord |= attenSetting; break; }
                case 5: { dataWord |= (attenSetting << 8); break; }
                case 6: { dataWord |= (attenSetting << 16); break; }
                case 7: { dataWord |= (attenSetting << 24); break; }
            }
        }

        // The 201 uses a different sequence table for Loopback vs Non-Loopback.  We do not
        // implement this HW difference here, but break out the specific routine here and 
        // move it to the derived class to make it clear where this difference occurs.
        protected virtual void ComputeTxSequenceStep(CRFSCalibrationResult configArray, 
            ref UInt32 pHopRamDataPorts03, ref UInt32 pHopRamDataPorts47, ref UInt32 pHopRamDataAtten03, ref UInt32 pHopRamDataAtten47)
        {
            // configArray.ExternalTxOutOn and ExternalTxAttenStep must each have at least
            // mc_NumPorts entries. Results are ORed into the ref words, so callers clear them
            // before each step.
            for (int portNum = 0; portNum < mc_NumPorts; portNum++)
            {
                if (portNum <= 3)
                {
                    PortTxState03(portNum, configArray.ExternalTxOutOn[portNum], ref pHopRamDataPorts03);
                    PortTxAttenState03(portNum, (UInt32)configArray.ExternalTxAttenStep[portNum], ref pHopRamDataAtten03);
                }
                else
                {
                    PortTxState47(portNum, configArray.ExternalTxOutOn[portNum], ref pHopRamDataPorts47);
                    PortTxAttenState47(portNum, (UInt32)configArray.ExternalTxAttenStep[portNum], ref pHopRamDataAtten47);
                }
            }
        }

        /// <summary>
        /// The base class writes nothing, so a loopback step stays all zeros unless a derived class
        /// overrides this.
        /// </summary>
        protected virtual void ComputeLoopbackTxSequenceStep(CRFSCalibrationResult configArray,
            ref UInt32 pHopRamDataPorts03, ref UInt32 pHopRamDataPorts47, ref UInt32 pHopRamDataAtten03, ref UInt32 pHopRamDataAtten47)
        {
            // do nothing
        }

        // ************************ Utility functions below ***************************
        private static void PortLedState(int portNum, bool txPortOn, ref UInt32 dataWord)
        {
            // Bit n-th entry marks port n; portNum must be 0-7 or the index throws. Ports 0-2
            // reuse the sequence control bit values 8-10, ports 3-7 take bits 11-15.
            UInt32[] portLedMask = { mc_SeqHopRamCtrlOn, mc_SeqHopRamCtrlLedBypass, mc_SeqHopRamCtrlAutoRestart,0x00000800, 
                                     0x00001000, 0x00002000,0x00004000, 0x00008000  };
            if (txPortOn)
            {
                dataWord |= portLedMask[portNum];
            }
        }

        private static void PortTxState03(int portNum, bool txPortOn, ref UInt32 dataWord)
        {
            // Each port takes one 4-bit nibble, so a single port on gives 0xB shifted by 4 times
            // its index; port 2 on alone gives 0x00000B00. Ports that are off leave their nibble
            // at 0.
            UInt32 setState = 0x0000000b;  // enables Tx path, chooses normal power detect, enables output 
            if (txPortOn)
            {
                switch (portNum)
                {
                    case 0: { dataWord |= setState; break; }
                    case 1: { dataWord |= (setState << 4); break; }
                    case 2: { dataWord |= (setState << 8); break; }
                    case 3: { dataWord |= (setState << 12); break; }
                }
                    
            }        
        }

        /// <summary>
        /// Ports 4-7 use nibbles 0-3 of their own word, so port 5 on alone gives 0x000000B0.
        /// </summary>
        private static void PortTxState47(int portNum, bool txPortOn, ref UInt32 dataWord)
        {
            UInt32 setState = 0x0000000b;  // enables Tx path, chooses normal power detect, enables output
            if (txPortOn)
            {
                switch (portNum)
                {
                    case 4: { dataWord |= setState; break; }
                    case 5: { dataWord |= (setState << 4); break; }
                    case 6: { dataWord |= (setState << 8); break; }
                    case 7: { dataWord |= (setState << 12); break; }
                }
            }
        }

        // This routine will get the hardware revision pattern when it is completely settled - i.e. all bits assume a steady state
        private bool GetSettledFPGAVersion(out UInt32 fpgaVersion)
        {
            fpgaVersion = 0;
            UInt32 value = 0;
            // if error in readback entirely
            if (!m_Rfio8FpgaRevision.Get(ref value))
            {
                return false;
            }
            int loopCounter = 0;
            // All ones is the value seen before the logic drives the register, so it is polled up
            // to seven times at 0.1 s before giving up, about 0.7 s worst case. The result of the
            // re-read is not checked, so a failed read leaves the last value in place.
            while (value == 0xFFFFFFFF) // initial value
            {
                // The post-increment lets the check pass with counts 0 through 5, so the loop
                // waits at most seven times before reporting a settling failure.
                if (loopCounter++ > 5)
                {
                    // settling error
                    return false;
                }
                // wait for register time to settle
                SystemTimer.Tarry(0.1);
                // re-read to check progress
                m_Rfio8FpgaRevision.Get(ref value);
            }
            // bottom line: finally something more likely to happen on good FPGA
            fpgaVersion = value;
            return true;
        }
    }
}
