using Agilent.Physics;
using Agilent.Physics.HardwareControl;
using Agilent.Physics.Hardware;
using Agilent.Physics.Timing;
using Agilent.Physics.Utility;
using Agilent.Physics.Constants;
using Agilent.Physics.ChannelInterconnect;
using Agilent.Physics.NativeWrapper;
using Agilent.Physics.RFModel;
using Agilent.Physics.RFSignal.Common.RFXModel;
using Agilent.Physics.Signal;
using Agilent.Physics.Resources;
using CAL = Agilent.Physics.Calibration.Support;
using HADS.HWControl;
using Agilent.Physics.Services;

namespace HADS
{
    /// <summary>
    /// Port switch control of the RFIO8 analog I/O
    /// </summary>
    public class RFIO8AnalogIOControl : LogicalMeasHW
    {
        // Latch names from the HWConfiguration.RFIO8

        public Latch m_Rfio8Portswitches0123;

        public Latch m_Rfio8Portswitches4567;

        public Latch m_Rfio8CalHotSwitchesAll;

        public Latch m_Rfio8Portswitches0123Current;

        public Latch m_Rfio8Portswitches4567Current;

        protected static uint CHSALLBREAK = 0xFF;

        protected static uint CHSALLTHRU = 0x00;

        private enum CalHotSwitches { CHSTHRU, CHSBREAK };

        private bool m_LoopbackTestOn;
        private uint[] m_TxHopRamStepData;
        private RFIO8PwrDetector m_RFIO8PwrDetector;
        private int m_MaxLoopbackTestStepNumber;

        /// <summary>
        /// default constructor
        /// </summary>
        public RFIO8AnalogIOControl()
        {
            // m_MaxLoopbackTestStepNumber starts at 0 and must be set before SaveTxHopRamData
            // first allocates its buffer.
            m_LoopbackTestOn = false;
            m_TxHopRamStepData = null;
        }

        /// <summary>
        /// This will keep track of the LoopbackTest status.
        /// </summary>
        public bool LoopbackTestOn
        {
            get
            {
                return m_LoopbackTestOn;
            }
            set
            {
                m_LoopbackTestOn = value;
            }
        }

        /// <summary>
        /// This is for setting the Max hop number.
        /// </summary>
        public int MaxLoopbackTestStepNumber
        {
            get
            {
                return m_MaxLoopbackTestStepNumber;
            }
            set
            {
                m_MaxLoopbackTestStepNumber = value;
            }
        }

        /// <summary>
        /// Bind latches and driver to logical hardware 
        /// </summary>
        /// <param name="hwMgr">reference to HardwareManager this hardware is attached to</param>
        public override void Bind(HardwareManager hwMgr)
        {
            this.m_Rfio8Portswitches0123.Bind(hwMgr);
            this.m_Rfio8Portswitches4567.Bind(hwMgr);
            this.m_Rfio8CalHotSwitchesAll.Bind(hwMgr);
            this.m_Rfio8Portswitches0123Current.Bind(hwMgr);
            this.m_Rfio8Portswitches4567Current.Bind(hwMgr);
            // This field stays null if no hardware of that name is registered or if it has a
            // different type, and ReadPowerLevel depends on it.
            m_RFIO8PwrDetector = hwMgr.GetHardware("RFIO8PwrDetector") as RFIO8PwrDetector;
        }

        /// <summary>
        /// Do any HW ordered inits.
        /// </summary>
        public virtual void DoOrderedInit()
        {
            // Select the tx port to loopback
            this.m_Rfio8Portswitches0123.Set((uint)(0xBBBB));
            this.m_Rfio8Portswitches4567.Set((uint)(0xBBBB));

            // Since we had Connector 12 called Rfio8Cal HotSw in the PSF, lets turn it into Thru...
            this.m_Rfio8CalHotSwitchesAll.Set(CHSALLTHRU);

            // reset our Loopback Measurement status
            m_LoopbackTestOn = false;
        }

        // Enable Rx Port
        public virtual void EnableRxPort(int port)
        {
            uint aValue;
            if (port == -1)
            {
                // Port -1 clears the receive bit (bit 3 of every nibble) on both banks, so no
                // receive port stays selected.
                this.SetMask(m_Rfio8Portswitches0123, (uint)(0x0000), (uint)(0x8888));
                this.SetMask(m_Rfio8Portswitches4567, (uint)(0x0000), (uint)(0x8888));
            }
            else if ((port) < 4)
            {
                // Each port owns one nibble of its bank, so port 2 gives 0x0008 << 8 = 0x0800.
                // Only one receive port is selected at a time: the other bank's receive bits are
                // cleared.
                aValue = (uint)((0x0008) << ((port) * 4));
                this.SetMask(m_Rfio8Portswitches0123, aValue, (uint)(0x8888));
                this.SetMask(m_Rfio8Portswitches4567, (uint)(0x0000), (uint)(0x8888));
            }
            else
            {
                // Ports 4 to 7 use the same nibble layout on the second bank, so port 6 gives
                // 0x0008 << 8 = 0x0800. Any port of 4 or more lands here, and a negative port
                // other than -1 takes the branch above.
                aValue = (uint)((0x0008) << ((port - 4) * 4));
                this.SetMask(m_Rfio8Portswitches0123, (uint)(0x0000), (uint)(0x8888));
                this.SetMask(m_Rfio8Portswitches4567, aValue, (uint)(0x8888));
            }
        }

        // Enable Tx Ports
        public virtual void EnableTxPorts(bool[] externalTxOutOn, bool lowPowerPathOn)
        {
            uint aValue1 = 0;
            uint aValue2 = 0;

            //Port111to15
            if (externalTxOutOn[0] == true)
            {
                aValue1 |= (uint)0x0001;
            }

            //Port121to25
            if (externalTxOutOn[1] == true)
            {
                aValue1 |= (uint)0x0010;
            }

            //Port131to35
            if (externalTxOutOn[2] == true)
            {
                aValue1 |= (uint)0x0100;
            }

            //Port141to45
            if (externalTxOutOn[3] == true)
            {
                aValue1 |= (uint)0x1000;
            }

            //Port211to15
            if (externalTxOutOn[4] == true)
            {
                aValue2 |= (uint)0x0001;
            }

            //Port221to25
            if (externalTxOutOn[5] == true)
            {
                aValue2 |= (uint)0x0010;
            }

            //Port231to35
            if (externalTxOutOn[6] == true)
            {
                aValue2 |= (uint)0x0100;
            }

            //Port241to45
            if (externalTxOutOn[7] == true)
            {
                aValue2 |= (uint)0x1000;
            }

            // RFOut to SA on respective Tx ports
            // User in and out for the rest -- open (or restore normal) state for single port measurement
            SetMask(m_Rfio8Portswitches0123, (aValue1), (uint)(0x1111));
            SetMask(m_Rfio8Portswitches4567, (aValue2), (uint)(0x1111));
        }

        // Disable AllTx Ports
        public virtual void DisableAllTxPorts()
        {
            this.SetMask(m_Rfio8Portswitches0123, (uint)(0x0000), (uint)(0x1111));
            this.SetMask(m_Rfio8Portswitches4567, (uint)(0x0000), (uint)(0x1111));
        }

        // Setup the port that will be used for Txlockmode. RFOut to SA if Lock Mode is On.
        // Otherwise, Tx ports and above Rx ports will be enabled.
        // Return false if the lock port is wrong.
        public virtual bool SetupLoopbackLockTxRx(int port, bool lockOn, bool lowPowerPathOn)
        {
            bool returnVal = true;


            //-- Set Port State
            this.m_Rfio8Portswitches0123.Lock = false;
            this.m_Rfio8Portswitches4567.Lock = false;
            if (lockOn == (false))
            {
                this.m_Rfio8Portswitches0123.Set((uint)(0xBBBB));
                // Only the result of the second bank's Set is returned, and the first bank's
                // result is dropped.
                returnVal = this.m_Rfio8Portswitches4567.Set((uint)(0xBBBB));
            }
            else
            {
                if (port == (0))
                {
                    // Only the transmit bit of the port's first nibble is set and every other
                    // switch bit in both banks is cleared.
                    this.m_Rfio8Portswitches0123.Set((uint)(0x0001));
                    returnVal = this.m_Rfio8Portswitches4567.Set((uint)(0x0000));
                }
                else if (port == (4))
                {
                    this.m_Rfio8Portswitches0123.Set((uint)(0x0000));
                    returnVal = this.m_Rfio8Portswitches4567.Set((uint)(0x0001));
                }
                else
                {
                    // For any port other than 0 or 4 the switches are left as they were, yet they
                    // are still locked below.
                    returnVal = false;
                }

                // lock down state so no one can change it...
                this.m_Rfio8Portswitches0123.Lock = true;
                this.m_Rfio8Portswitches4567.Lock = true;

            }

            return returnVal;
        }

        public virtual bool CheckTxPortOn(int port)
        {
            // OK - These are oddly organized
            uint latchValue = 0;
            uint mask = 0x00;
            // A port outside 0 to 7 leaves the mask at 0, and because latchValue & 0 == 0 the
            // method then returns true.
            if (port == 0)
            {
                m_Rfio8Portswitches0123Current.Get(ref latchValue);
                mask = 0x0001;
            }
            else if (port == 1)
            {
                m_Rfio8Portswitches0123Current.Get(ref latchValue);
                mask = 0x0010;
            }
            else if (port == 2)
            {
                m_Rfio8Portswitches0123Current.Get(ref latchValue);
                mask = 0x0100;
            }
            else if (port == 3)
            {
                m_Rfio8Portswitches0123Current.Get(ref latchValue);
                mask = 0x1000;
            }

            if (port == 4)
            {
                m_Rfio8Portswitches4567Current.Get(ref latchValue);
                mask = 0x0001;
            }
            else if (port == 5)
            {
                m_Rfio8Portswitches4567Current.Get(ref latchValue);
                mask = 0x0010;
            }
            else if (port == 6)
            {
                m_Rfio8Portswitches4567Current.Get(ref latchValue);
                mask = 0x0100;
            }
            else if (port == 7)
            {
                m_Rfio8Portswitches4567Current.Get(ref latchValue);
                mask = 0x1000;
            }

            // Only the transmit bit of the port's nibble is tested, and the value is read from the
            // Current latches.
            return ((latchValue & mask) == mask);
        }

        #region Loopback Measurement methods

        // HOP

        public void SaveTxHopRamData(uint[] steps, int stepCount, int numElementsPerStep)
        {
            if (m_TxHopRamStepData == null)
            {
                // The buffer is sized once from MaxLoopbackTestStepNumber and is not resized later
                // if that number changes, since it holds two words per step.
                m_TxHopRamStepData = new uint[m_MaxLoopbackTestStepNumber * 2];
            }

            int j = 0;

            // Only the first two words of each step are kept. stepCount counts array elements, not
            // steps: with numElementsPerStep 4 and stepCount 8, steps[0], steps[1], steps[4] and
            // steps[5] are stored.
            for (int i = 0; i < stepCount; i += numElementsPerStep)
            {
                m_TxHopRamStepData[j++] = steps[i];
                m_TxHopRamStepData[j++] = steps[i + 1];
            }
        }

        public void GetTxHopRamData(uint[] stepData)
        {
            // stepData must hold MaxLoopbackTestStepNumber * 2 elements, and SaveTxHopRamData must
            // have run first so that the buffer exists.
            for (int i = 0; i < m_MaxLoopbackTestStepNumber * 2; i++)
            {
                stepData[i] = m_TxHopRamStepData[i];
            }
        }

        public virtual void ReadPowerLevel(int[] powerLevel)
        {
            uint port0123 = 0, port4567 = 0;

            // Save port settings
            m_Rfio8Portswitches0123Current.Get(ref port0123);
            m_Rfio8Portswitches4567Current.Get(ref port4567);

            // Set all switches on to direct the rx power to all the detectors
            SetMask(m_Rfio8Portswitches0123, (uint)0x4444, (uint)(0x6666));
            SetMask(m_Rfio8Portswitches4567, (uint)0x4444, (uint)(0x6666));

            // The switches are given a short time to settle before the detectors are sampled.
            SystemTimer.Tarry(0.01);

            // Read the power from all the detectors
            m_RFIO8PwrDetector.GetPortPowerLevelAdcTick(powerLevel);

            // Set back the switches
            m_Rfio8Portswitches0123.Set(port0123);
            m_Rfio8Portswitches4567.Set(port4567);
        }

        #endregion

        #region helper methods

        // Set a latch value according to the bit value specified by mask
        //
        protected void SetMask(Latch latch, uint value, uint mask)
        {
            uint latchValue = 0;
            latch.Get(ref latchValue);
            // Read-modify-write: only bits set in mask change, the rest keep the latch's last
            // value. Example: latch 0xBBBB, value 0x0008, mask 0x8888 gives 0x3338, which selects
            // the receive bit of port 0 and clears it on ports 1 to 3.
            uint latchValueToSet = (latchValue & (~mask)) | (value & mask);
            latch.Set(latchValueToSet);
        }

        #endregion

    }
}
