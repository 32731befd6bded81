using System;
using System.Collections.Generic;
using System.Linq;

namespace HADS
{
    /// <summary>
    /// Hardware class for driving the mechanical attenuator control latches.
    /// </summary>
    public class EconomyMechanicalAttenuatorRev1 : Gain
    {
        /// <summary>
        /// Some bit definitions for weighted inputs.
        /// </summary>
        private enum AttenLatchBitsValue
        {
            /// <summary>
            /// The weight bits are not in weight order: 20 dB is bit 0, 10 dB is bit 1 and 40 dB is
            /// bit 2. Setting a bit removes that section, so 0x7 gives 0 dB.
            /// </summary>
            EnableMatt10Bits = 0x2, 
            EnableMatt20Bits = 0x1,  
            EnableMatt40Bits = 0x4,
            EnableMattAllBits = 0x7,
            Matt10Shift = 0x1,
            Matt20Shift = 0x0,
            Matt40Shift = 0x2
        }

        private HardwareStatistics m_hardwareStatistics;
        /// <summary>
        /// These names are inverted relative to attenuation (max is 0x000 = 70 dB), and neither is
        /// referenced.
        /// </summary>
        private const UInt32 m_maxLatchSetting = 0x000;
        private const UInt32 m_minLatchSetting = 0x007;

        /// <summary>
        /// This must match GetLatchMapping's default of 0x0F, and no mapped value may use it.
        /// </summary>
        private const UInt32 InvalidLatchValue = 0x00F;

        /// <summary>
        /// While this is true, an all-zero readback pulses every section once before the real
        /// write. Init clears it after its first write.
        /// </summary>
        private bool initMattFlag = true; //This flag is used to trigger MatAtt circuit in CurrentValueInDB

        /// <summary>
        /// public latches illuminated on the front panel
        /// </summary>
        public Latch MechAtt10Latch;
        public Latch MechAtt20Latch;
        public Latch MechAtt40Latch;

        //
        //Mechanical Attenuator Settling Time
        //
        protected double m_SettlingInMilliSecsFixedAtt10dB;
        protected double m_SettlingInMilliSecsFixedAtt20dB;
        protected double m_SettlingInMilliSecsFixedAtt40dB;

        /// <summary>
        /// Default constructor (provided for serialization support)
        /// </summary>
        public EconomyMechanicalAttenuatorRev1()
            : base()
        {
            m_sync = true;
            // Each dB value maps to its complement of section bits. For example 30 dB is 0x4: the
            // 10 and 20 dB sections stay in and the 40 dB section is bypassed.
            InitValueMap(70, 0x0, true);
            InitValueMap(60, 0x2, true);
            InitValueMap(50, 0x1, true);
            InitValueMap(40, 0x3, true);
            InitValueMap(30, 0x4, true);
            InitValueMap(20, 0x6, true);
            InitValueMap(10, 0x5, true);
            InitValueMap(0, 0x7, true);
            MaxValueInDB = 70;
            MinValueInDB = 0;
            StepValueInDB = 10;
            
            m_hardwareStatistics = null;
            m_sync = false;
        }

        #region Gain Members

        /// <summary>
        /// Current value property gets/sets latch values which make up attenuation
        /// </summary>
        public override double CurrentValueInDB
        {
            get
            {
                double val = 0;

                UInt32 att10Value = 0;
                MechAtt10Latch.Get(ref att10Value);
                UInt32 att20Value = 0;
                MechAtt20Latch.Get(ref att20Value);
                UInt32 att40Value = 0;
                MechAtt40Latch.Get(ref att40Value);

                // The three single-bit latches are repacked with the same shifts as the enum,
                // giving the value-map word.
                UInt32 combined = (att10Value << 1) | att20Value | (att40Value << 2);
                foreach (KeyValuePair<double, Int32> kvp in m_ValueMap)
                {
                    if (kvp.Value == combined)
                    {
                        val = kvp.Key;
                        break;
                    }
                }

                return val;
            }

            set
            {
                SetAttValueInDBToHw(value);
            }
        }
        #endregion

        #region Settling Members
        /// <summary>
        /// Settling in milli seconds for change in mechanical attenuator for 10dB
        /// </summary>
        public virtual double SettlingInMilliSecsFixedAtt10dB
        {
            get { return m_SettlingInMilliSecsFixedAtt10dB; }
            set
            {
                m_SettlingInMilliSecsFixedAtt10dB = value;
            }
        }

        /// <summary>
        /// Settling in milli seconds for change in mechanical attenuator for 20dB
        /// </summary>
        public virtual double SettlingInMilliSecsFixedAtt20dB
        {
            get { return m_SettlingInMilliSecsFixedAtt20dB; }
            set
            {
                m_SettlingInMilliSecsFixedAtt20dB = value;
            }
        }

        /// <summary>
        /// Settling in milli seconds for change in mechanical attenuator for 40dB
        /// </summary>
        public virtual double SettlingInMilliSecsFixedAtt40dB
        {
            get { return m_SettlingInMilliSecsFixedAtt40dB; }
            set
            {
                m_SettlingInMilliSecsFixedAtt40dB = value;
            }
        }

	    #endregion

        #region Controllable Methods
        /// <summary>
        /// Instantiates all native physics objects that exist as member variables,
        /// and registers the object with the Agilent.Physics.HardwareManager class.
        /// The purpose of this step is to provide an opportunity to instantiate 
        /// member variables that represent singular objects.
        /// 
        /// Do not finish initialization of the object that depends on native physic objects
        /// having been instantiated.
        /// </summary>
        /// <param name="hwMgr"></param>
        public override void Bind(HardwareManager hwMgr)
        {
            // Initialize any memeber variables that are considered native physics objects.
            MechAtt10Latch.Bind(hwMgr);
            MechAtt20Latch.Bind(hwMgr);
            MechAtt40Latch.Bind(hwMgr);

            m_hardwareStatistics = hwMgr.GetHardware("HardwareStatistics") as HardwareStatistics;
        }

        /// <summary>
        /// Initializes the operation of this object based on hardware configuration settings
        /// from calibration files.
        /// </summary>
        public override void Init()
        {
            m_sync = true;
            // Init writes 10 dB with initMattFlag still set, so an all-zero power-up state gets
            // the pulse sequence first.
            CurrentValueInDB = 10;
            initMattFlag = false;
            m_sync = false;
        }

        /// <summary>
        /// Converts a dB value into a latch value.
        /// </summary>
        public override int GetLatchMapping(double arg)
        {
            int retVal = 0x0F;
            if (arg >= m_MaxValueInDB)
            {
                retVal = 0x000;
            }
            else if (arg <= m_MinValueInDB)
            {
                retVal = 0x007;
            }
            else
            {
                // Values between steps round down. For example 35 dB looks up 30 dB, which is 0x4.
                int idx = (int)Math.Floor((arg / m_StepValueInDB));
                retVal = m_ValueMap[m_StepValueInDB * idx];
            }

            return retVal;
        }

        #endregion


        #region Protected Methods

        /// <summary>
        /// Write the value stored in this object to the attenuator hardware.
        /// </summary>
        /// <param name="arg"></param>
        /// <returns>false if latch locked</returns>
        protected bool SetAttValueInDBToHw(double arg)
        {
            if (MechAtt10Latch.Lock || MechAtt20Latch.Lock || MechAtt40Latch.Lock)
            {
                return false;
            }

            UInt32 newLatchSetting = (UInt32)(GetLatchMapping(arg));
            if (newLatchSetting == InvalidLatchValue)
            {
                return false;
            }

            UInt32 latchVal10 = 0;
            MechAtt10Latch.Get(ref latchVal10);
            UInt32 latchVal20 = 0;
            MechAtt20Latch.Get(ref latchVal20);
            UInt32 latchVal40 = 0;
            MechAtt40Latch.Get(ref latchVal40);

            UInt32 oldLatchSetting = ((latchVal10 << 1) | latchVal20 | (latchVal40 << 2));

            // After the pulses every latch reads 0 again, so oldLatchSetting still holds and all
            // bits that differ from the new word are written below.
            if ((oldLatchSetting == 0x000) && (initMattFlag == true))
            {
                UInt32 maskBits = 1;
                MechAtt20Latch.Set(maskBits);
                maskBits = 0;
                MechAtt20Latch.Set(maskBits);
                
                maskBits = 1;
                MechAtt10Latch.Set(maskBits);
                maskBits = 0;
                MechAtt10Latch.Set(maskBits);
                
                maskBits = 1;
                MechAtt40Latch.Set(maskBits);
                maskBits = 0;
                MechAtt40Latch.Set(maskBits);
            }

            if (newLatchSetting != oldLatchSetting)
            {
                double currAtt_ms = GetSettlingTime(oldLatchSetting, newLatchSetting);

                // Each latch receives its own bit by shifting down. The value is not masked to one
                // bit, so higher bits of the word also go to the latch; for example 0x7 gives 0x7
                // to the 20 dB latch.
                UInt32 maskBits = (newLatchSetting & (UInt32)AttenLatchBitsValue.EnableMattAllBits) >> (int)AttenLatchBitsValue.Matt20Shift;
                MechAtt20Latch.Set(maskBits);

                maskBits = (newLatchSetting & (UInt32)AttenLatchBitsValue.EnableMattAllBits) >> (int)AttenLatchBitsValue.Matt10Shift;
                MechAtt10Latch.Set(maskBits);

                maskBits = (newLatchSetting & (UInt32)AttenLatchBitsValue.EnableMattAllBits) >> (int)AttenLatchBitsValue.Matt40Shift;
                MechAtt40Latch.Set(maskBits);

                if (currAtt_ms > 0)
                {
                    HadsHardwareSettling.Instance.QueueSettlingTimeuSec((uint)(currAtt_ms * 1000.0));
                }

                // Switch counts are kept per section and counted only on a real change. This fails
                // with a null reference if HardwareStatistics was not found in Bind.
                if (CheckAttenCards(oldLatchSetting, newLatchSetting, (uint)AttenLatchBitsValue.EnableMatt10Bits))
                {
                    m_hardwareStatistics.Increment10dBAtten();
                }
                if (CheckAttenCards(oldLatchSetting, newLatchSetting, (uint)AttenLatchBitsValue.EnableMatt20Bits))
                {
                    m_hardwareStatistics.Increment20dBAtten();
                }
                if (CheckAttenCards(oldLatchSetting, newLatchSetting, (uint)AttenLatchBitsValue.EnableMatt40Bits))
                {
                    m_hardwareStatistics.Increment40dBAtten();
                }
            }
            return true;
        }

        protected double GetSettlingTime(UInt32 oldLatchSetting, UInt32 newLatchSetting)
        {
            double timeDelay = 0; 
            // The largest settling time of any changed section is used, not the sum.
            timeDelay = CompareSettlingTime(oldLatchSetting, newLatchSetting, (uint)AttenLatchBitsValue.EnableMatt10Bits, timeDelay, m_SettlingInMilliSecsFixedAtt10dB);
            timeDelay = CompareSettlingTime(oldLatchSetting, newLatchSetting, (uint)AttenLatchBitsValue.EnableMatt20Bits, timeDelay, m_SettlingInMilliSecsFixedAtt20dB);
            timeDelay = CompareSettlingTime(oldLatchSetting, newLatchSetting, (uint)AttenLatchBitsValue.EnableMatt40Bits, timeDelay, m_SettlingInMilliSecsFixedAtt40dB);

            return timeDelay;
        }

        protected double CompareSettlingTime(uint oldLatchSetting, uint newLatchSetting, uint enableLatchBits, double maxSettlingTime, double currAttBitSettlingTime)
        {
            if (((oldLatchSetting & enableLatchBits) != (newLatchSetting & enableLatchBits)) && (maxSettlingTime < currAttBitSettlingTime))
            {
                maxSettlingTime = currAttBitSettlingTime;
            }
            return maxSettlingTime;
        }

        //
        // Checks the bits on the attenuator cards to determine if they have changed and returns an indicate true or false.
        protected bool CheckAttenCards(UInt32 oldLatchSetting, UInt32 newLatchSetting, uint enableLatchBits)
        {
            if ((oldLatchSetting & enableLatchBits) != (newLatchSetting & enableLatchBits))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion
    }
}
