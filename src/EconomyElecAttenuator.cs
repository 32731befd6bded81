using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.Physics.NativeWrapper;
using Agilent.Physics.Logging;
using Agilent.Physics.Measurement;
using Agilent.Physics.RegisterAccess.MemoryMap;

namespace HADS
{
    public class EconomyElecAttenuator : Gain {

        #region Member variables

        /// <summary>
        /// Latch for low band electronic attenuator (LBAband first stage and ID stage).
        /// </summary>
        public Latch LowBandElecAttLatch;

        /// <summary>
        /// Latch for high band electronic attenuator LSB (LBA second stage and HBA second stage).
        /// </summary>
        public Latch HighBandElecAtt2And16Latch;
  
        /// <summary>
        /// Latch for high band electronic attenuator second MSB (HBA first stage). 
        /// </summary>
        public Latch HighBandElecAtt4And8Latch;

        /// <summary>
        /// Settling time of Att2dB for low band electronic attenuator
        /// </summary>
        protected double m_SettlingInMilliSecsLowBandAtt2dB; 

        /// <summary>
        /// Settling time of Att4dB for low band electronic attenuator
        /// </summary>
        protected double m_SettlingInMilliSecsLowBandAtt4dB;
                                                            
        /// <summary>
        /// Settling time of Att8dB for low band electronic attenuator
        /// </summary>
        protected double m_SettlingInMilliSecsLowBandAtt8dB; 
                                                              
        /// <summary>
        /// Settling time of Att16dB for low band electronic attenuator
        /// </summary>
        protected double m_SettlingInMilliSecsLowBandAtt16dB;

        /// <summary>
        /// Settling time of Att2dB for high band electronic attenuator
        /// </summary>
        protected double m_SettlingInMilliSecsHighBandAtt2dB;

        /// <summary>
        /// Settling time of Att4dB for high band electronic attenuator
        /// </summary>
        protected double m_SettlingInMilliSecsHighBandAtt4dB;

        /// <summary>
        /// Settling time of Att8dB for high band electronic attenuator
        /// </summary>
        protected double m_SettlingInMilliSecsHighBandAtt8dB;

        /// <summary>
        /// Settling time of Att16dB for high band electronic attenuator
        /// </summary>
        protected double m_SettlingInMilliSecsHighBandAtt16dB;
        #endregion

        #region Constants and Enums

        /// <summary>
        /// The latch bits for low band electronic attenuator value of this attenuator (0000AAAA).
        /// </summary>
        private enum AttenLatchBitsValue
        {
            /// <summary>
            /// The dB weights do not follow the bit order. For example, the low-band 8 dB bit is
            /// bit 0 and the 2 dB bit is bit 3.
            /// </summary>
            EnableLowEatt16Bits = 0x00000002,   //0000-0010
            EnableLowEatt8Bits = 0x00000001,    //0000-0001
            EnableLowEatt4Bits = 0x00000004,    //0000-0100
            EnableLowEatt2Bits = 0x00000008,    //0000-1000
            EnableLowEattAllBits = 0x0000000F,  //0000-1111
            LowEattShift = 0x00000000,
            EnableHighEatt4And8Bits = 0x000000C0,   //1100-0000
            EnableHighEatt16Bits = 0x00000010,      //0001-0000
            EnableHighEatt8Bits = 0x00000040,       //0100-0000
            EnableHighEatt4Bits = 0x00000080,       //1000-0000
            EnableHighEatt2Bits = 0x00000020,       //0010-0000
            EnableHighEatt2And16Bits = 0x00000030,  //0011-0000
            HighEatt4And8Shift = 0x00000006, 
            HighEatt2And16Shift = 0x00000004
        };

        /// <summary>
        /// High-Low: Max High-2*7+15= 30
        ///           Min Low=0
        /// </summary>
        private const uint m_maxLatchSetting = 0xFF;
        private const uint m_minLatchSetting = 0x00;
        private const uint InvalidLatchValue = 102;     // The lacth value corresponding to CurrentValueinDB greater than 30 and equal or less to 0

        #endregion

        #region Constructors

        public EconomyElecAttenuator() {
            // Keys are even dB values from 0 to 30. The latch values pack the low-band nibble and
            // the two high-band fields into one byte.
            this.InitValueMap(30.0,		0xFF, true);
            this.InitValueMap(28.0,		0xD7, true);
            this.InitValueMap(26.0,		0x7B, true);
            this.InitValueMap(24.0,		0x53, true);
            this.InitValueMap(22.0,		0xBE, true);
            this.InitValueMap(20.0,		0x96, true);
            this.InitValueMap(18.0,		0x3A, true);
            this.InitValueMap(16.0,		0x12, true);
            this.InitValueMap(14.0,		0xED, true);
            this.InitValueMap(12.0,		0xC5, true);
            this.InitValueMap(10.0,		0x69, true);
            this.InitValueMap(8.0,	    0x41, true);
            this.InitValueMap(6.0,		0xAC, true);
            this.InitValueMap(4.0,		0x84, true);
            this.InitValueMap(2.0,		0x28, true);
            this.InitValueMap(0.0,		0x00, true);
            this.MaxValueInDB = 30.0;
            this.MinValueInDB = 0.0;
            this.StepValueInDB = 2.0;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets/Sets the current attenuator setting value.
        /// </summary>
        public override double CurrentValueInDB {
            get {
                // If the combined byte is not in the map, the reading is 0 dB, the same as a real
                // 0 dB setting.
                double attValue = 0.0;      //The value of 0 will return if the latch value is greater than 30 or equal or less to 0

                // Get the current atten setting of HighBandElecAtt2And16 (High Band electronic attenuator second LSB)
                // 0000-BB00
                uint HighBandElecAttenStage1Value = 0;
                this.HighBandElecAtt2And16Latch.Get(ref HighBandElecAttenStage1Value);

                // Get the current atten setting of HighBandElecAtt4And8 (High Band electronic attenuator second MSB)
                // 000B-B000
                uint HighBandElecAttenStage2Value = 0;
                this.HighBandElecAtt4And8Latch.Get(ref HighBandElecAttenStage2Value);

                // Get the current atten setting of LowBandElecAtt (Low Band electronic attenuator)
                // 0000-BBBB
                uint LowBandElecAttenValue = 0;
                this.LowBandElecAttLatch.Get(ref LowBandElecAttenValue);

                // Shift the bits to the correct places
                uint latchValue = (HighBandElecAttenStage2Value << (int)AttenLatchBitsValue.HighEatt4And8Shift)
                            | (HighBandElecAttenStage1Value << (int)AttenLatchBitsValue.HighEatt2And16Shift)
                            | (LowBandElecAttenValue << (int)AttenLatchBitsValue.LowEattShift);

                // Search the value in map
                foreach (KeyValuePair<double, int> kvp in m_ValueMap)
                {
                    if (latchValue == kvp.Value)
                    {
                        attValue = kvp.Key;
                        break;
                    }
                }

                return attValue;
            }

            set {
                this.SetAttValueInDBToHw(value);
            }
        }

        public virtual double SettlingInMilliSecsLowBandAtt2dB {
            get {
                return this.m_SettlingInMilliSecsLowBandAtt2dB;
            }
            set {    
                this.m_SettlingInMilliSecsLowBandAtt2dB = value;
            }
        }

        public virtual double SettlingInMilliSecsLowBandAtt4dB {
            get {
                return this.m_SettlingInMilliSecsLowBandAtt4dB;
            }
            set {
                this.m_SettlingInMilliSecsLowBandAtt4dB = value;
            }
        }

        public virtual double SettlingInMilliSecsLowBandAtt8dB {
            get {
                return this.m_SettlingInMilliSecsLowBandAtt8dB;
            }
            set {
                this.m_SettlingInMilliSecsLowBandAtt8dB = value;
            }
        }

        public virtual double SettlingInMilliSecsLowBandAtt16dB {
            get {
                return this.m_SettlingInMilliSecsLowBandAtt16dB;
            }
            set {
                this.m_SettlingInMilliSecsLowBandAtt16dB = value;
            }
        }

        public virtual double SettlingInMilliSecsHighBandAtt2dB {
            get {
                return this.m_SettlingInMilliSecsHighBandAtt2dB;
            }
            set {
                this.m_SettlingInMilliSecsHighBandAtt2dB = value;
            }
        }

        public virtual double SettlingInMilliSecsHighBandAtt4dB {
            get {
                return this.m_SettlingInMilliSecsHighBandAtt4dB;
            }
            set {
                this.m_SettlingInMilliSecsHighBandAtt4dB = value;
            }
        }

        public virtual double SettlingInMilliSecsHighBandAtt8dB {
            get {
                return this.m_SettlingInMilliSecsHighBandAtt8dB;
            }
            set {
                this.m_SettlingInMilliSecsHighBandAtt8dB = value;
            }
        }

        public virtual double SettlingInMilliSecsHighBandAtt16dB {
            get {
                return this.m_SettlingInMilliSecsHighBandAtt16dB;
            }
            set {
                this.m_SettlingInMilliSecsHighBandAtt16dB = value;
            }
        }

        public override void Bind(HardwareManager hwMgr) {
            this.LowBandElecAttLatch.Bind(hwMgr);
            this.HighBandElecAtt2And16Latch.Bind(hwMgr);
            this.HighBandElecAtt4And8Latch.Bind(hwMgr);
        }

        /// <summary>Inherited from IMeasHardware</summary>
        public override void Init() {
            // The m_sync field is set directly, with the same effect as Sync elsewhere. The forced
            // write at 0 dB depends on SetAttValueInDBToHw.
            this.m_sync = true;
            // Force the value to update correctly.
            CurrentValueInDB = 0.0;           
            this.m_sync = false;
        }

        /// get the LatchMapping value of the valueInDB (valueInDB should be an int)
        public override int GetLatchMapping(double arg) {
            int latchValue = (int)InvalidLatchValue;     // The lacth value corresponding to attenValueInDB greater than 30 and equal or less to 0
            
            // This seemingly redundant code is here for consistency; the map can handle this.
            if (arg >= this.m_MaxValueInDB) {
                latchValue = 0xff;
            }
            else if (arg <= this.m_MinValueInDB) {
                latchValue = 0x0;
            }
            else {
                // This rounds down to an even step. For example, 13.9 dB gives floor(6.95) = 6, so
                // 12 dB becomes latch 0xC5.
                int index = (int)Math.Floor(arg/this.m_StepValueInDB);
                // The indexer throws KeyNotFoundException if step times index is not a key. Keys
                // are exact doubles, so this relies on a step of 2.
                latchValue = m_ValueMap[this.m_StepValueInDB * index];
            }

            return latchValue;
        }

        protected bool SetAttValueInDBToHw(double arg) {
            // Class pre-validation
            if (LowBandElecAttLatch.Lock || HighBandElecAtt2And16Latch.Lock || HighBandElecAtt4And8Latch.Lock) {
                return false;       // There is no meaning to return a boolean type here anymore because the formal state cannot be changed anyway
            }

            uint latchValue = (uint)GetLatchMapping(arg);
            if(latchValue == InvalidLatchValue) {
                return false;
            }

            // Get the current atten setting of HighBandElecAtt2And16 (High Band electronic attenuator second LSB)
            // 0000-BB00
            uint HighBandElecAttenStage1Value = 0;
            this.HighBandElecAtt2And16Latch.Get(ref HighBandElecAttenStage1Value);

            // Get the current atten setting of HighBandElecAtt4And8 (High Band electronic attenuator second MSB)
            // 000B-B000
            uint HighBandElecAttenStage2Value = 0;
            this.HighBandElecAtt4And8Latch.Get(ref HighBandElecAttenStage2Value);

            // Get the current atten setting of LowBandElecAtt (Low Band electronic attenuator)
            // 0000-BBBB
            uint LowBandElecAttenValue = 0;
            this.LowBandElecAttLatch.Get(ref LowBandElecAttenValue);

            // Shift the bits to the correct places
            uint tmpLatchValue = (HighBandElecAttenStage2Value << (int)AttenLatchBitsValue.HighEatt4And8Shift)
                        | (HighBandElecAttenStage1Value << (int)AttenLatchBitsValue.HighEatt2And16Shift)
                        | (LowBandElecAttenValue << (int)AttenLatchBitsValue.LowEattShift);

            if(latchValue != tmpLatchValue) {
                // This is computed from old and new bytes before the writes. Only bits that change
                // contribute their time.
                double settlingCounts = this.GetSettlingTime(tmpLatchValue, latchValue);

                // Assign the releated latch bits
                uint latchOfSetting = latchValue & (uint)AttenLatchBitsValue.EnableLowEattAllBits;
                LowBandElecAttLatch.Set(latchOfSetting);

                // Each field is masked and then shifted down to the width its latch expects. For
                // example, 0xD7 & 0x30 gives 0x10, and shifted down by 4 that is 1.
                latchOfSetting = (latchValue & (uint)AttenLatchBitsValue.EnableHighEatt2And16Bits) >> (int)AttenLatchBitsValue.HighEatt2And16Shift;
                HighBandElecAtt2And16Latch.Set(latchOfSetting);

                latchOfSetting = (latchValue & (uint)AttenLatchBitsValue.EnableHighEatt4And8Bits) >> (int)AttenLatchBitsValue.HighEatt4And8Shift;
                HighBandElecAtt4And8Latch.Set(latchOfSetting);

                if (settlingCounts > 0.0) {
                    // The settling time is milliseconds converted to microseconds and truncated.
                    // Only the largest single-bit time is queued, not the sum.
                    HadsHardwareSettling.Instance.QueueSettlingTimeuSec((uint)(settlingCounts * 1000));
                }
            }
            
            return true;
        }

        /// <summary>
        /// Calculate the set the settling time for hadshardward
        /// </summary>
        /// <param name ="oldLatchSetting"> The current latch settings for attenuator bits.</param>
        /// /// <param name ="newLatchSetting"> The new latch settings for the attenuator bits.</param>
        /// <returns> The settling time for HadsHardware attenuator.</returns>
        protected double GetSettlingTime(uint oldLatchSetting, uint newLatchSetting) {
            double maxSettlingTime = 0.0;

            maxSettlingTime = CompareSettlingTime(oldLatchSetting, newLatchSetting, (uint)AttenLatchBitsValue.EnableHighEatt2Bits, maxSettlingTime, this.m_SettlingInMilliSecsHighBandAtt2dB);
            maxSettlingTime = CompareSettlingTime(oldLatchSetting, newLatchSetting, (uint)AttenLatchBitsValue.EnableHighEatt4Bits, maxSettlingTime, this.m_SettlingInMilliSecsHighBandAtt4dB);
            maxSettlingTime = CompareSettlingTime(oldLatchSetting, newLatchSetting, (uint)AttenLatchBitsValue.EnableHighEatt8Bits, maxSettlingTime, this.m_SettlingInMilliSecsHighBandAtt8dB);
            maxSettlingTime = CompareSettlingTime(oldLatchSetting, newLatchSetting, (uint)AttenLatchBitsValue.EnableHighEatt16Bits, maxSettlingTime, this.m_SettlingInMilliSecsHighBandAtt16dB);
            
            maxSettlingTime = CompareSettlingTime(oldLatchSetting, newLatchSetting, (uint)AttenLatchBitsValue.EnableLowEatt2Bits, maxSettlingTime, this.m_SettlingInMilliSecsLowBandAtt2dB);
            maxSettlingTime = CompareSettlingTime(oldLatchSetting, newLatchSetting, (uint)AttenLatchBitsValue.EnableLowEatt4Bits, maxSettlingTime, this.m_SettlingInMilliSecsLowBandAtt4dB);
            maxSettlingTime = CompareSettlingTime(oldLatchSetting, newLatchSetting, (uint)AttenLatchBitsValue.EnableLowEatt8Bits, maxSettlingTime, this.m_SettlingInMilliSecsLowBandAtt8dB);
            maxSettlingTime = CompareSettlingTime(oldLatchSetting, newLatchSetting, (uint)AttenLatchBitsValue.EnableLowEatt16Bits, maxSettlingTime, this.m_SettlingInMilliSecsLowBandAtt16dB);
   

            return maxSettlingTime;
        }

        /// <summary>
        /// compare if the next attenuator setting needs to be updated from the current attenuator settings and return the 
        /// maximum settling time needed for the next attenuator setting to settle
        /// </summary>
        /// <param name="oldLatchSetting">The current latch setting for attenuator bits</param>
        /// <param name="newLatchSetting">The new latch setting for the attenuator bits</param>
        /// <param name="enableLatchBits">The enable bits for attenuator.</param>
        /// <param name="maxSettlingTime">The current maximum settling time</param>
        /// <param name="currAttBitSettlingTime">The settling time for the attenuator </param>
        /// <returns></returns>
        protected double CompareSettlingTime(uint oldLatchSetting, uint newLatchSetting, uint enableLatchBits, double maxSettlingTime, double currAttBitSettlingTime) {
            // The time for one bit counts only when that bit flips, and the result keeps the
            // maximum seen so far.
            if ((oldLatchSetting & enableLatchBits) != (newLatchSetting & enableLatchBits) &&  maxSettlingTime < currAttBitSettlingTime) {
                maxSettlingTime = currAttBitSettlingTime;
            }

            return maxSettlingTime;
        }

        #endregion
    }
}
