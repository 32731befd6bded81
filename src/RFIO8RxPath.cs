/*
 * Sets up the RFIO8 receive path. It either switches one input port straight through, with
 * optional preamp, or loads a hop RAM with a sequence of per-step switch words that the FPGA steps
 * through on a falling-edge trigger. Bind attaches the latches and fetches RFIO8AnalogIOControl,
 * which enables the selected receive port and supplies the transmit hop data in loopback-test
 * mode. DoOrderedInit must run before LoadRxHopRam, because it sets the step width of three words.
 * Receiver switch words come from a table in which index 0 is ECAL and index port + 1 is each
 * port; PreampControl then adjusts the preamp bits.
 */
using System;
using Agilent.Physics;
using Agilent.Physics.HardwareManager;
using Agilent.Physics.Logging;

namespace HADS
{
    public class RFIO8RxPath : LogicalMeasHW
    {
        #region Masks

        /// <summary>
        /// One 4-bit nibble per path in a group; ComputeRxSequenceStep shifts it left by 4 * path.
        /// </summary>
        private const uint mc_PortSwitchOn = 0x0B; // Bits 0,1,3

        // Seq Ctrl masks
        private const uint mc_SeqResetOn = 0x0001;
        private const uint mc_SeqArmOn = 0x0002;
        private const uint mc_SeqTrigFallingEdge = 0x0010;
        private const uint mc_SeqHopRamCtrlOn = 0x0100;
        private const uint mc_SeqHopRamCtrlOff = 0x0000;
        private const uint mc_SeqHopRamCtrlLedBypass = 0x0200;

        // RxConfigFile amp constants
        private readonly uint[] Preamp = new uint[] { 1024, 512 }; // Bits 10 and 9

        // RxConfigFiles Switch constants Values directly from Layout Designer
        private readonly uint[] ReceiverSwitchSettings = new uint[] { 2624, 2626, 2625, 2645, 2642, 2570, 2564, 2596, 2600 }; 

        private enum PreampPath
        {
            ON = 0,
            OFF = 1
        };

        #endregion Masks

        #region LatchRead Members

        public Latch m_Rfio8FpgaRevision;                 // FPGA Revision;
        public Latch m_Rfio8RcvrSwitchControlAll;
        public Latch m_Rfio8RcvrSwitchControlAllCurrent; // Current setting of receiver switches

        public Latch m_Rfio8_4to2Switch01;
        public Latch m_Rfio8_4to2Switch23;
        public Latch m_Rfio8_4to2Switch45;
        public Latch m_Rfio8_4to2Switch67;
        public Latch m_Rfio8_2to1Switch0123;
        public Latch m_Rfio8_2to1Switch4567;
        public Latch m_Rfio8_RxOutputSwitch;

        public Latch m_Rfio8Preamp0123SwitchIn;
        public Latch m_Rfio8Preamp0123SwitchOut;

        public Latch m_Rfio8Preamp4567SwitchIn;
        public Latch m_Rfio8Preamp4567SwitchOut;

        public Latch m_Rfio8RxHopRamAddress;
        public Latch m_Rfio8RxHopRamData;
        public Latch m_Rfio8RxHopRamCtrl;
        public Latch m_Rfio8RxHopRamCtrlIaRegRw;
        public Latch m_Rfio8RxHopRamCntStart;
        public Latch m_Rfio8RxHopRamCntStop;
        public Latch m_Rfio8RxHopRamCurrentCount;
        public Latch m_Rfio8RxHopRamSeqCtrl;
        public Latch m_Rfio8LoopbackSwArbCtrl;

        private RFIO8AnalogIOControl m_RFIO8AnalogIOControl;
        #endregion LatchWrite Members

        #region RxHopRam constants
        /// <summary>
        /// Words per hop RAM step (two group-switch words and one receiver word). It is 0 until
        /// DoOrderedInit sets it, and LoadRxSequenceSteps sizes its buffer from it.
        /// </summary>
        private uint m_NumElementsPerStep;
        #endregion RxHopRam constants

        #region Methods

        public override void Bind( HardwareManager hwMgr )
        {
            // Initialize the LatchWrite access objects.
            m_Rfio8FpgaRevision.Bind(hwMgr);
            m_Rfio8_4to2Switch01.Bind(hwMgr);
            m_Rfio8_4to2Switch23.Bind(hwMgr);
            m_Rfio8_4to2Switch45.Bind(hwMgr);
            m_Rfio8_4to2Switch67.Bind(hwMgr);
            m_Rfio8_2to1Switch0123.Bind(hwMgr);
            m_Rfio8_2to1Switch4567.Bind(hwMgr);
            m_Rfio8_RxOutputSwitch.Bind(hwMgr);
            m_Rfio8Preamp0123SwitchIn.Bind(hwMgr);
            m_Rfio8Preamp0123SwitchOut.Bind(hwMgr);
            m_Rfio8Preamp4567SwitchIn.Bind(hwMgr);
            m_Rfio8Preamp4567SwitchOut.Bind(hwMgr);
            m_Rfio8RcvrSwitchControlAll.Bind(hwMgr);
            m_Rfio8RxHopRamAddress.Bind(hwMgr);
            m_Rfio8RxHopRamData.Bind(hwMgr);
            m_Rfio8RxHopRamCtrl.Bind(hwMgr);
            m_Rfio8RxHopRamCtrlIaRegRw.Bind(hwMgr);
            m_Rfio8RxHopRamCntStart.Bind(hwMgr);
            m_Rfio8RxHopRamCntStop.Bind(hwMgr);
            m_Rfio8RxHopRamCurrentCount.Bind(hwMgr);
            m_Rfio8RxHopRamSeqCtrl.Bind(hwMgr);
            m_Rfio8LoopbackSwArbCtrl.Bind(hwMgr);
            m_Rfio8RcvrSwitchControlAllCurrent.Bind(hwMgr);
            // The as cast yields null if the object is of another type, and later EnableRxPort or
            // loopback calls would then throw NullReferenceException.
            m_RFIO8AnalogIOControl = hwMgr.GetHardware("RFIO8AnalogIOControl") as RFIO8AnalogIOControl;
        }

        public virtual void DoOrderedInit()
        {
            // Initial default configuration.
            m_Rfio8RxHopRamCtrlIaRegRw.Set(0);
            m_Rfio8RxHopRamCntStart.Set(0);
            m_Rfio8RxHopRamCntStop.Set(0);
            // 0x11 is mc_SeqResetOn | mc_SeqTrigFallingEdge, which holds the sequencer in reset
            // with the falling-edge trigger selected.
            m_Rfio8RxHopRamSeqCtrl.Set(0x11u);
            m_Rfio8RxHopRamAddress.Set(0);

            m_Rfio8LoopbackSwArbCtrl.Set(0);
            //default receiver switch settings
            m_Rfio8RcvrSwitchControlAll.Set(ReceiverSwitchSettings[(int)ExternalSignalInput.PORT4+1]);

            m_NumElementsPerStep = 3;
        }

        public void SetUpRxPath( ExternalSignalInput sigInPort, bool preampOn )
        {
            // Default calibration, counter trigger is ONLY on falling edge of counter enable.
            m_Rfio8RxHopRamSeqCtrl.Set(0x11u);

            int path = (int)sigInPort;
            // Inputs whose value is above PORT8 are ignored: the sequence-control write has
            // already happened, but no switch or port is changed.
            if (path < (int)ExternalSignalInput.PORT8 + 1) // Support only EsXnn PORTS 
            {
                // Loopback arbitration goes back to 0 here; SetRxSequenceBegin sets it to 1 while
                // the hop RAM is loaded.
                m_Rfio8LoopbackSwArbCtrl.Set(0);
                uint tempPath = ReceiverSwitchSettings[path + 1];
                tempPath = PreampControl(path, preampOn, tempPath);
                m_Rfio8RcvrSwitchControlAll.Set(tempPath);
                m_RFIO8AnalogIOControl.EnableRxPort(path);
            }
         }

        /// <summary>
        /// Rebuilds the word that SetUpRxPath would write and compares it with the latch read back
        /// from the current switch state; inputs above PORT8 always give false.
        /// </summary>
        public bool CheckRxPath(ExternalSignalInput sigInPort, bool preampOn) 
        {
            int path = (int)sigInPort;
            if (path < (int)ExternalSignalInput.PORT8 + 1) // Support only EsXnn PORTS 
            {
                uint tempPath = ReceiverSwitchSettings[path + 1];
                tempPath = PreampControl(path, preampOn, tempPath);
                
                uint currentPath = 0;
                m_Rfio8RcvrSwitchControlAllCurrent.Get(ref currentPath);
                return (currentPath == tempPath);
            }
 
            return false;
 
                 
         }

        /// <summary>
        /// ports[0] is never loaded, since steps start at ports[1], and the stop count is the index
        /// of the last loaded step, e.g. 4 ports load steps 0-2 and stop at 4 - 2 = 2. Exceptions
        /// are reported through insertError, not thrown.
        /// </summary>
        public void LoadRxHopRam(ExternalSignalInput[] ports, bool[] preamps)
        {
            try
            {
                int numRxSteps = ports.Length;
                this.SetRxSequenceBegin();
                this.LoadRxSequenceSteps( ports, preamps );
                this.SetRxSequenceEnd((uint)(numRxSteps - 2));
            }
            catch (Exception ex)
            {
                this.insertError(Agilent.Physics.ReportEnumType.ERRORTYPE, ex.Message.ToString());
            }
        }
        #region private methods

        private void SetRxSequenceBegin()
        {
            m_Rfio8RxHopRamAddress.Set(0);
            // This stays at 1 after loading; only SetUpRxPath resets it to 0.
            m_Rfio8LoopbackSwArbCtrl.Set(1); //Turn Enable off when loadig HopRam
  
        }

        private void LoadRxSequenceSteps( ExternalSignalInput[] ports, bool[] preamps )
        {
            // E.g. 4 ports give (4 - 1) * 3 = 9 words laid out as [sw0123, sw4567, receiver] for
            // each step. preamps must be at least as long as ports.
            uint len = (uint)(ports.Length - 1) * m_NumElementsPerStep;
            uint[] rfseq = new uint[len];
            uint pHopRamDataSwitches0123 = 0;
            uint pHopRamDataSwitches4567 = 0;
            uint pHopRamDataReceiverSwitches = 0;
            int rfseqindex = 0;


            for (int i = 1; i < ports.Length; i++)
            {
                pHopRamDataSwitches0123 = 0;
                pHopRamDataSwitches4567 = 0;
                pHopRamDataReceiverSwitches = 0;
                this.ComputeRxSequenceStep(ports[i], preamps[i], ref pHopRamDataSwitches0123, ref pHopRamDataSwitches4567, ref pHopRamDataReceiverSwitches);
                rfseq[rfseqindex++] = pHopRamDataSwitches0123;
                rfseq[rfseqindex++] = pHopRamDataSwitches4567;
                rfseq[rfseqindex++] = pHopRamDataReceiverSwitches;

            }

            // In loopback test mode the two group-switch words of each step are replaced by
            // consecutive pairs of transmit hop data, and the receiver word computed above is
            // kept; MaxLoopbackTestStepNumber must be at least ports.Length - 1 or the pair reads
            // run past the buffer.
            if (m_RFIO8AnalogIOControl.LoopbackTestOn)
            {
                uint[] testRfSeq = new uint[m_RFIO8AnalogIOControl.MaxLoopbackTestStepNumber * 2];
                m_RFIO8AnalogIOControl.GetTxHopRamData(testRfSeq);

                int j = 0;
                for (int i = 0; i < ports.Length - 1; i++)
                {
                    rfseq[j++] = testRfSeq[i * 2];
                    rfseq[j++] = testRfSeq[i * 2 + 1];
                    j++; //ignore rec switch setting
                }
                testRfSeq = null;
            }
            // With a single port there are no steps, so nothing is written to hop RAM data.
            if (ports.Length > 1)
            {
                m_Rfio8RxHopRamData.Set((int)len, rfseq, 0u);
            }
        }

        private void ComputeRxSequenceStep( ExternalSignalInput port, bool preamp, ref uint pHopRamDataSwitches0123, ref uint pHopRamDataSwitches4567, ref uint pHopRamDataReceiverSwitches )
        {
            // ECAL leaves both group-switch words at the 0 the caller set, so no port in either
            // group is switched in.
            if (port == ExternalSignalInput.ECAL8)
            {
                // This is ECAL - leave the switch settings null to select the ECAL path
                pHopRamDataReceiverSwitches = ReceiverSwitchSettings[0]; // ECAL switch has value of 0x00
                return;
            }
            // Get the switch bits for switches SW401 through SW418
            if ((int)port < 4)
            {
                uint path = (uint)port;
                // E.g. port value 2 gives 0x0B << 8 = 0x0B00, and value 5 in the branch below
                // gives 0x0B << (1 * 4) = 0xB0.
                pHopRamDataSwitches0123 = RFIO8RxPath.mc_PortSwitchOn << (int)(path * 4); // 4 bits per path
                pHopRamDataReceiverSwitches = ReceiverSwitchSettings[(int)port+1];
                pHopRamDataReceiverSwitches = PreampControl((int)path, preamp, pHopRamDataReceiverSwitches);
            }
            else // second 4 to1
                {
                uint path = (uint)port;
                pHopRamDataSwitches4567 = RFIO8RxPath.mc_PortSwitchOn << ((int)(path-4) * 4); // 4 bits per path
                pHopRamDataReceiverSwitches = ReceiverSwitchSettings[(int)port+1];
                pHopRamDataReceiverSwitches = PreampControl((int)path, preamp, pHopRamDataReceiverSwitches);
            }
            return;
        }

        private void SetRxSequenceEnd(uint endStepCount)
        {
            // The sequence counts from the start address set earlier through this stop step before
            // the control word arms it.
            m_Rfio8RxHopRamCntStop.Set(endStepCount); 
            // Initial sequence start and stop conditions - hop ram controlled
            uint seqCtrlValue = (mc_SeqArmOn | mc_SeqTrigFallingEdge | mc_SeqHopRamCtrlOn);
            // LED bypass is ORed in on top of the arm, trigger and hop-RAM-control bits.
            seqCtrlValue |= mc_SeqHopRamCtrlLedBypass;
            m_Rfio8RxHopRamSeqCtrl.Set(seqCtrlValue); // Start sequence counting
        }

        /// <summary>
        /// Returns the word unchanged when preampOn is false or the path is not PORT1-PORT8.
        /// PORT1-4 clear bit 9 and set bit 10, e.g. 0xA42 gives 0xA42 &amp; 0xFDFF = 0x842, then |
        /// 0x400 = 0xC42. PORT5-8 clear bit 11 and set 1024 * 4 = 0x1000, e.g. 0xA42 gives 0x242,
        /// then 0x1242. Both masks also clear every bit above 15.
        /// </summary>
        private uint PreampControl(int path, bool preampOn, uint switchBits)
        {
            uint tempPath = switchBits;
            if (preampOn)
            {
                switch (path)
                {
                    case (int)ExternalSignalInput.PORT1:
                    case (int)ExternalSignalInput.PORT2:
                    case (int)ExternalSignalInput.PORT3:
                    case (int)ExternalSignalInput.PORT4:
                        {
                            tempPath = tempPath & 0xFDFF;
                            tempPath = tempPath | Preamp[(int)PreampPath.ON];
                            break;
                        }

                    case (int)ExternalSignalInput.PORT5:
                    case (int)ExternalSignalInput.PORT6:
                    case (int)ExternalSignalInput.PORT7:
                    case (int)ExternalSignalInput.PORT8:
                        {
                            tempPath = tempPath & 0xF7FF;
                            tempPath = tempPath | Preamp[(int)PreampPath.ON] * 4;
                            break;
                        }
                }

            }

            return tempPath;
        }
        private uint ComputeSwitchBits(ExternalSignalInput sigInPort, bool preampOn)
        {
            if (sigInPort == ExternalSignalInput.ECAL8)
            {
                // This is ECAL - no need to set the switches
                return 0;
            }
             


            return 0x0;
        }

        #endregion private methods

        #endregion Methods
    }
}
