using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.Physics.NativeWrapper;
using Agilent.Physics.Logging;
using Agilent.Physics.Measurement;
using Agilent.Physics.RegisterAccess.MemoryMap;

namespace HADS
{
    public class EconomyMechAttenuator : Gain {

        #region Member variables

        /// <summary>
        /// Latch for mechanical attenuator.
        /// </summary>
        public Latch MechAtt10Latch;
        public Latch MechAtt20Latch;
        
        /// <summary>
        /// Settling time of Att10 for fixed Mechanical Att
        /// </summary>
        protected double m_SettlingInMilliSecsFixedAtt10dB;

        /// <summary>
        /// Settling time of Att20 for fixed Mechanical Att
        /// </summary>
        protected double m_SettlingInMilliSecsFixedAtt20dB;

        /// <summary>
        /// HardwareStatistics module used to set the debug stopwatch
        /// Measure Settling Time of Mechanical Attenuator selected
        /// </summary>
        private HardwareStatistics m_hardwareStatistics;
        #endregion

        #region Constants

        /// <summary>
        /// The latch bits for MechAtt value of this attenuator (0000AA).
        /// </summary>
        private enum AttenLatchBitsValue
        {
            EnableMatt10Bits = 0x00000002,  //0010
            EnableMatt20Bits = 0x00000001,  //0001
            Matt10Shift = 0x00000001,
            Matt20Shift = 0x00000000
        };


        /// <summary>
        /// H-L = 20 + 10 - 20 - 10
        /// </summary>
        private const uint m_maxLatchSetting = 0x3;
        private const uint m_minLatchSetting = 0x0;
        private const uint InvalidLatchValue = 15; // The lacth value corresponding to attenValueInDB greater than 30 and equal or less to 0

        #endregion

        #region Constructors

        public EconomyMechAttenuator() {
            // Latch bit 1 is the 10 dB section and bit 0 the 20 dB section. 30 dB sets both.
            this.InitValueMap(30.0,		3, true);
            this.InitValueMap(20.0,		1, true);
            this.InitValueMap(10.0,		2, true);
            this.InitValueMap(0.0,	    0, true);
            this.MaxValueInDB = 30.0;
            this.MinValueInDB = 0.0;
            this.StepValueInDB = 10.0;
            this.m_hardwareStatistics = null;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets/Sets the current attenuator setting value.
        /// </summary>
        public override double CurrentValueInDB {
            get {
                double attValue = 0.0;       // The value of 0 will return if the latch value is greater than 30 or equal or less to 0

                // Get the current atten setting of MechAtt10Latch
                uint Mech10Value = 0;
                this.MechAtt10Latch.Get(ref Mech10Value);

                // Get the current atten setting of MechAtt20Latch
                uint Mech20Value = 0;
                this.MechAtt20Latch.Get(ref Mech20Value);

                // Shift the bits to the correct places
                uint latchValue = (Mech10Value << (int)AttenLatchBitsValue.Matt10Shift) | (Mech20Value << (int)AttenLatchBitsValue.Matt20Shift);

                // Search the value in map
                foreach(KeyValuePair<double,int> kvp in m_ValueMap) {
                    if(kvp.Value == latchValue) {
                        attValue = kvp.Key;
                        break;
                    }
                }

                return attValue;
            }

            set {
                // Assign the new value                 
                this.SetAttValueInDBToHw(value);
            }
        }

        public virtual double SettlingInMilliSecsFixedAtt10dB {
            get {
              return this.m_SettlingInMilliSecsFixedAtt10dB;
            }
            set {
              this.m_SettlingInMilliSecsFixedAtt10dB = value;
            }
        }

        public virtual double SettlingInMilliSecsFixedAtt20dB {
            get {
                return this.m_SettlingInMilliSecsFixedAtt20dB;
            }
            set {
                this.m_SettlingInMilliSecsFixedAtt20dB = value;
            }
        }

        public override void Bind(HardwareManager hwMgr) {
            this.MechAtt10Latch.Bind(hwMgr);
            this.MechAtt20Latch.Bind(hwMgr);
            // Get host interface to hardware hatistics which is used to measure 
            // Settling Time of Mechanical Attenuator
            this.m_hardwareStatistics= (hwMgr.GetHardware("HardwareStatistics")) as HardwareStatistics;
        }

        /// <summary>Inherited from IMeasHardware</summary>
        public override void Init() {
            this.m_sync = true;
            // Force the value to update correctly.
            CurrentValueInDB = 10.0;           
            this.m_sync = false;
        }

        /// get the LatchMapping value of the valueInDB (valueInDB should be an int)
        public override int GetLatchMapping(double arg) {
            // The lacth value corresponding to attenValueInDB greater than 30 and equal or less to 0
            int latchValue = (int)InvalidLatchValue;
            
            // This seemingly redundant code is here for consistency; the map can handle this.
            if (arg >= this.m_MaxValueInDB) {
                latchValue = 3;
            }
            else if (arg <= this.m_MinValueInDB) {
                latchValue = 0;
            }
            else {
                // This rounds down to a 10 dB step. For example, 25 dB maps to the 20 dB key,
                // latch 1.
                int index = (int)Math.Floor(arg / this.m_StepValueInDB);
                latchValue = m_ValueMap[this.m_StepValueInDB * index];
            }
            return latchValue;
        }

        protected bool SetAttValueInDBToHw(double arg) {
            // Class pre-validation
            if (MechAtt10Latch.Lock || MechAtt20Latch.Lock) {
                return false;    // There is no meaning to return a boolean type here anymore because the formal state cannot be changed anyway
            }
            
            uint latchValue = (uint)GetLatchMapping(arg);
            if(latchValue == InvalidLatchValue) {
                return false;
            }

            // Get the current atten setting
            // Get the current atten setting of MechAtt10Latch
            uint Mech10Value = 0;
            this.MechAtt10Latch.Get(ref Mech10Value);

            // Get the current atten setting of MechAtt20Latch
            uint Mech20Value = 0;
            this.MechAtt20Latch.Get(ref Mech20Value);

            // Shift the bits to the correct places
            uint tmpLatchValue = (Mech10Value << (int)AttenLatchBitsValue.Matt10Shift) | (Mech20Value << (int)AttenLatchBitsValue.Matt20Shift);

            if(latchValue != tmpLatchValue) {
                double settlingCounts = this.GetSettlingTime(tmpLatchValue, latchValue);

                // Assign the releated latch bits
                uint latchOfSetting = latchValue & (uint)AttenLatchBitsValue.EnableMatt20Bits;
                // The 20 dB bit is written before the 10 dB bit, and each latch takes a single
                // bit.
                MechAtt20Latch.Set(latchOfSetting);

                latchOfSetting = (latchValue & (uint)AttenLatchBitsValue.EnableMatt10Bits) >> (int)AttenLatchBitsValue.Matt10Shift;
                MechAtt10Latch.Set(latchOfSetting);

                if (settlingCounts > 0.0) {
                    HadsHardwareSettling.Instance.QueueSettlingTimeuSec((uint)(settlingCounts * 1000));
                }
                // Get the attenuators and increment the hardware statistics counter if necessary.
                // Measure Settling Time of Mechanical Attenuator selected
                // Call to the Increment functions of the HardwareStatistics Module that sets up the stopwatch.
                // Hooking the stopwatches up to the attenuator settings need to be done here.
                if (this.CheckAttenCards(tmpLatchValue, latchValue, (uint)AttenLatchBitsValue.EnableMatt10Bits))
                {                    
                    m_hardwareStatistics.Increment10dBAtten();
                }
                if (this.CheckAttenCards(tmpLatchValue, latchValue, (uint)AttenLatchBitsValue.EnableMatt20Bits))
                {
                    m_hardwareStatistics.Increment20dBAtten();
                }   
            }
            
            return true;
        }

        /// <summary>
        /// Calculate the set the settling time for hadshardward
        /// </summary>
        /// <param name ="oldLatchSetting"> The current latch settings for attenuator bits</param>
        /// <param name ="newLatchSetting"> The new latch settings for the attenuator bits</param>
        /// <returns>The settling time for HadsHardware attenuator</returns>
        protected double GetSettlingTime(uint oldLatchSetting, uint newLatchSetting) {
            double maxSettlingTime = 0.0;
                       
            maxSettlingTime = CompareSettlingTime(oldLatchSetting, newLatchSetting, (uint)AttenLatchBitsValue.EnableMatt10Bits, maxSettlingTime, this.m_SettlingInMilliSecsFixedAtt10dB);
            maxSettlingTime = CompareSettlingTime(oldLatchSetting, newLatchSetting, (uint)AttenLatchBitsValue.EnableMatt20Bits, maxSettlingTime, this.m_SettlingInMilliSecsFixedAtt20dB);
            return maxSettlingTime;
        }

        /// <summary>
        /// compare if the next attenuator setting needs to be updated from the current attenuator settings and return the maximum settling time needed for the next attenuator setting to settle
        /// </summary>
        /// <param name="oldLatchSetting">The current latch setting for attenuator bits</param>
        /// <param name="newLatchSetting">The new latch setting for the attenuator bits</param>
        /// <param name="enableLatchBits">The enable bits for attenuator</param>
        /// <param name="maxSettlingTime">The current maximum settling time</param>
        /// <param name="currAttBitSettlingTime">The settling time for the attenuator</param>
        /// <returns></returns>
        protected double CompareSettlingTime(uint oldLatchSetting, uint newLatchSetting, uint enableLatchBits, double maxSettlingTime, double currAttBitSettlingTime) {
            if ((oldLatchSetting & enableLatchBits) != (newLatchSetting & enableLatchBits) &&  maxSettlingTime < currAttBitSettlingTime ) {
                maxSettlingTime = currAttBitSettlingTime;
            }            
            return maxSettlingTime;
        }

        /// <summary>
        /// compare if the next attenuator setting needs to be updated from the current attenuator settings 
        /// and returns true if different, false if the same
        /// </summary>
        /// <param name="oldLatchSetting">The current latch setting for attenuator bits</param>
        /// <param name="newLatchSetting">The new latch setting for the attenuator bits</param>
        /// <param name="enableLatchBits">The enable bits for attenuator</param>
        /// <returns></returns>
        protected bool CheckAttenCards(uint oldLatchSetting, uint newLatchSetting, uint enableLatchBits)
        {
            if ((oldLatchSetting & enableLatchBits) != (newLatchSetting & enableLatchBits)) 
            {
                return true;
            }
            return false;
        }
        #endregion
    }
}
