using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.PathModel;

namespace HADS
{
    /// <summary>
    /// Hardware class for driving the electronic attenuator control latches.
    /// The attenuator sets a bias which adjusts how much the RF preamp limiting diode conducts.
    /// </summary>
    public class EconomyElectronicAttenuatorRev2 : Gain
    {
        /// <summary>
        /// 5 bits are used in total (8+16 = 256 = 2^8), but also first 8 bits are for low band 
        /// attenuation and in that predefined hardware the 8th bit was planned to use for 22 dB 
        /// attenuation in low band. Now 8th bit here is used as high attenuation(16 dB)
        /// </summary>
        private enum AttenLatchBitsValue
        {
            /// <summary>
            /// Bit 0x8 is not in the value map, so GetLatchMapping never sets it; it only takes
            /// part in the settling-time comparison.
            /// </summary>
            EnableEatt0d5Bits = 0x8,
            EnableLowEatt1Bits = 0x10,
            EnableLowEatt2Bits = 0x2, 
            EnableLowEatt4Bits = 0x4,
            EnableLowEatt8Bits = 0x1,  //the name is retained though is wrong as 2dB attn will be 8bit from LSB of low band attn latch.
            EnableLowEatt16Bits = 0x100,
            EnableLowEattAllBits = 0x1FF
        }

        /// <summary>
        /// Not referenced; GetLatchMapping repeats 0x100 and 0x000 as literals, so change those too
        /// if the top or bottom setting moves.
        /// </summary>
        private const UInt32 m_maxLatchSetting = 0x100;
        private const UInt32 m_minLatchSetting = 0x000;

        /// <summary>
        /// Must differ from every mapped value. GetLatchMapping's default is the same 0x200, so
        /// this value is how SetAttValueInDBToHw knows no mapping was found.
        /// </summary>
        private const UInt32 InvalidLatchValue = 0x200;  //ox200 so that enabling latch 8th bit doesn't capture this value.

        /// <summary>
        /// The combined setting is split as low byte for LowBandElecAttLatch and the bits above it
        /// for LowBandElecAtt16dBLatch. For 0x100 that gives 0x00 low and 0x01 high.
        /// </summary>
        private int ShiftBits; //for Low Band Elect Attenuation card and 16 dB attenuation writing
        private int MaskBits;

        /// <summary>
        /// public latches illuminated on the front panel
        /// </summary>
        public Latch LowBandElecAttLatch;
        public Latch LowBandElecAtt16dBLatch;

        protected EconomyRFPreampGainRev1 m_RFPreampGain;

        //
        //Electronic Attenuator Settling Time
        //
        protected double m_SettlingInMilliSecsLowBandAtt0d5dB;
        protected double m_SettlingInMilliSecsLowBandAtt1dB;
        protected double m_SettlingInMilliSecsLowBandAtt2dB;
        protected double m_SettlingInMilliSecsLowBandAtt4dB;
        protected double m_SettlingInMilliSecsHighBandAtt8dB;
        protected double m_SettlingInMilliSecsHighBandAtt16dB;       //settling time when the 8th bit is used for 16 dB attenuation

        /// <summary>
        /// Default constructor (provided for serialization support)
        /// </summary>
        public EconomyElectronicAttenuatorRev2()
            : base()
        {
            m_sync = true;
            // Each dB value maps to the combined latch word. The 16 dB entry uses only the high
            // latch, and 2 dB is the all-clear word 0x000.
            InitValueMap(2, 0x000, true);
            InitValueMap(4, 0x002, true);
            InitValueMap(6, 0x004, true);
            InitValueMap(8, 0x006, true);
            InitValueMap(16, 0x100, true); //+16 dB attenuation 
            MaxValueInDB = 16;
            MinValueInDB = 0;
            StepValueInDB = 2;

            // ShiftBits and MaskBits must agree. 0xFF covers exactly the 8 bits below the shift.
            ShiftBits = 8;
            MaskBits = 0xFF;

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

                Int32 lowBandAttValue = 0;
                Int32 lowBandAtt16dBValue = 0;
                Int32 combined = 0;
                // The combined word is rebuilt here in the same layout SetAttValueInDBToHw writes,
                // so the reverse lookup matches the map.
                LowBandElecAttLatch.Get(ref lowBandAttValue);   
                LowBandElecAtt16dBLatch.Get(ref lowBandAtt16dBValue);
                combined = lowBandAtt16dBValue << ShiftBits | lowBandAttValue;

                // If the hardware holds a word that is not in the map, the getter falls back to 0
                // rather than failing.
                foreach (KeyValuePair<double, Int32> kvp in m_ValueMap)
                {
                    if (combined == kvp.Value)
                    {
                        val = kvp.Key;
                        break;
                    }
                }

                return val;
            }

            set
            {
                // Any false result (locked latch or unmapped value) is dropped here, so the setter
                // gives no error.
                SetAttValueInDBToHw(value);
            }
        }

        #endregion

        #region Settling Members
        /// <summary>
        /// Settling in milli seconds for change in LowBand Electronic Attenuator 0.5 dB from any previous value
        /// </summary>
        public virtual double SettlingInMilliSecsLowBandAtt0d5dB
        {
            get { return m_SettlingInMilliSecsLowBandAtt0d5dB; }
            set
            {
                m_SettlingInMilliSecsLowBandAtt0d5dB = value;
            }
        }

        /// <summary>
        /// Settling in milli seconds for change in LowBand Electronic Attenuator 1 dB from any previous value
        /// </summary>
        public virtual double SettlingInMilliSecsLowBandAtt1dB
        {
            get { return m_SettlingInMilliSecsLowBandAtt1dB; }
            set
            {
                m_SettlingInMilliSecsLowBandAtt1dB = value;
            }
        }

        /// <summary>
        /// Settling in milli seconds for change in LowBand Electronic Attenuator 2 dB from any previous value
        /// </summary>
        public virtual double SettlingInMilliSecsLowBandAtt2dB
        {
            get { return m_SettlingInMilliSecsLowBandAtt2dB; }
            set
            {
                m_SettlingInMilliSecsLowBandAtt2dB = value;
            }
        }

        /// <summary>
        /// Settling in milli seconds for change in LowBand Electronic Attenuator 4 dB from any previous value
        /// </summary>
        public virtual double SettlingInMilliSecsLowBandAtt4dB
        {
            get { return m_SettlingInMilliSecsLowBandAtt4dB; }
            set
            {
                m_SettlingInMilliSecsLowBandAtt4dB = value;
            }
        }

        /// <summary>
        /// Settling in milli seconds for change in HighBand Electronic Attenuator for 8 dB
        /// </summary>
        public virtual double SettlingInMilliSecsHighBandAtt8dB
        {
            get { return m_SettlingInMilliSecsHighBandAtt8dB; }
            set
            {
                m_SettlingInMilliSecsHighBandAtt8dB = value;
            }
        }

        public virtual double SettlingInMilliSecsHighBandAtt16dB
        {
            get { return m_SettlingInMilliSecsHighBandAtt16dB; }
            set
            {
                m_SettlingInMilliSecsHighBandAtt16dB = value;
            }
        }

        #endregion

        #region Controllable Methods

        /// <summary>
        /// Initializes the operation of this object based on hardware configuration settings
        /// from calibration files.
        /// </summary>
        public override void Init()
        {
            m_sync = true;
            // This is written while m_sync is true, and before the cal file row is edited.
            CurrentValueInDB = 0;
            m_sync = false;

            // update CalFile to use FSA if this is an FSA instrument
            HwCapabilitiesCalFile hwCalFile = m_AlignDataFactory.GetCalFile("HWCapabilities") as HwCapabilitiesCalFile;
            HwCapabilitiesCalFile.HwCapabilitiesRow row = null;
            PathModelOptions PMOptions = PathModelOptions.Instance;
            if (hwCalFile != null && hwCalFile.GetRow().RowFound)
            {
                row = hwCalFile.GetRow();
				// The FSA option always overwrites the EAtten flag and the max frequency in the
				// HWCapabilities row. Nothing is changed when the row is missing.
				if (PMOptions.IsOption("FSA"))
				{
					row.EAtten = true;
				}
				else
				{
					row.EAtten = false;
				}
                row.EAttenMaxFreq = mc_EAttenMaxFreq;
                hwCalFile.SetRow(row);
            }

        }

        /// <summary>
        /// Converts a dB value into a latch value.
        /// </summary>
        public override int GetLatchMapping(double arg)
        {
            int retVal = 0x200;
            // Requests at or above the maximum clamp to the 16 dB word, and requests at or below
            // the minimum clamp to 0x000.
            if (arg >= m_MaxValueInDB)
            {
                retVal = 0x100;
            }
            else if (arg <= m_MinValueInDB)
            {
                retVal = 0x000;
            }
            else
            {
                // Values between steps round down to the lower step. For example 7 dB gives idx 3
                // and looks up 6 dB, which is 0x004. A step with no entry (such as 10) uses the
                // nearest lower entry, or 0x000 below the first entry.
                int idx = (int)Math.Floor((arg / m_StepValueInDB));
                var lowerKeys = m_ValueMap.Keys.Where(k => k <= m_StepValueInDB * idx);
                retVal = lowerKeys.Any() ? m_ValueMap[lowerKeys.Max()] : 0x000;
            }

            return retVal;
        }

        #endregion

        /// <summary>
        /// Maximum frequency supported in Electronic Attenuator for FSA instruments
        /// </summary>
        private const double mc_EAttenMaxFreq = 7.5e9;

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
            LowBandElecAttLatch.Bind(hwMgr);
            LowBandElecAtt16dBLatch.Bind(hwMgr);
            // This is null if the hardware manager has no EconomyRFPreampGainRev1 under this name,
            // and SetAttValueInDBToHw then fails on its first call.
            m_RFPreampGain = hwMgr.GetHardware("RFPreampGain") as EconomyRFPreampGainRev1;
        }

        #region Protected Methods

		/// <summary>
		/// Write the value stored in this object to the attenuator hardware.
		/// </summary>
		/// <param name="arg"></param>
		/// <returns>false if latch locked</returns>
		protected bool SetAttValueInDBToHw(double arg)
		{
            if (LowBandElecAttLatch.Lock)
            {
                return false;
            }

            //LowBandElecAtt latches must be asserted to shut off 
            // LowBandPreamp used to attenuate small signal at ADC
            // otherwise joint detector will never see immune signal   
            m_RFPreampGain.SetLatchValueForEATT_CAL(13);

            UInt32 newLatchSetting = (UInt32)(GetLatchMapping(arg));

            if (newLatchSetting == InvalidLatchValue)
            {
                return false;
            }

            UInt32 latchValLow = 0;
            LowBandElecAttLatch.Get(ref latchValLow);

            UInt32 latchValHigh = 0;
            LowBandElecAtt16dBLatch.Get(ref latchValHigh);

            // Both latches are read back so the settling delay is computed only for the bits that
            // actually change.
            UInt32 oldLatchSetting = (latchValHigh << ShiftBits | latchValLow);

            if (newLatchSetting != oldLatchSetting)
            {
                double currAtt_ms = GetSettlingTime(oldLatchSetting, newLatchSetting);

                // The low latch is written before the 16 dB latch. The settling delay is queued
                // only after both are written.
                int tempNewLatchSetting = (int)(newLatchSetting) & MaskBits;
                LowBandElecAttLatch.Set(tempNewLatchSetting);

                tempNewLatchSetting = (int)(newLatchSetting) >> ShiftBits;
                LowBandElecAtt16dBLatch.Set(tempNewLatchSetting);

                if (currAtt_ms > 0)
                {
                    // Settling values are in ms, and the queue takes µs. For example 0.5 ms queues
                    // 500 µs.
                    HadsHardwareSettling.Instance.QueueSettlingTimeuSec((uint)(currAtt_ms * 1000.0));
                }
            }

            return true;
        }

        /// <summary>
        /// The delay is the largest settling time among the changed bits, not a sum. For example,
        /// if bits with 1 ms and 4 ms change together, the result is 4 ms.
        /// </summary>
        protected double GetSettlingTime(UInt32 oldLatchSetting, UInt32 newLatchSetting)
        {
            double timeDelay = 0;
            timeDelay = CompareSettlingTime(oldLatchSetting, newLatchSetting, (uint)AttenLatchBitsValue.EnableLowEatt16Bits, timeDelay, m_SettlingInMilliSecsHighBandAtt16dB);
            timeDelay = CompareSettlingTime(oldLatchSetting, newLatchSetting, (uint)AttenLatchBitsValue.EnableLowEatt8Bits, timeDelay, m_SettlingInMilliSecsHighBandAtt8dB);
            timeDelay = CompareSettlingTime(oldLatchSetting, newLatchSetting, (uint)AttenLatchBitsValue.EnableLowEatt4Bits, timeDelay, m_SettlingInMilliSecsLowBandAtt4dB);
            timeDelay = CompareSettlingTime(oldLatchSetting, newLatchSetting, (uint)AttenLatchBitsValue.EnableLowEatt2Bits, timeDelay, m_SettlingInMilliSecsLowBandAtt2dB);
            timeDelay = CompareSettlingTime(oldLatchSetting, newLatchSetting, (uint)AttenLatchBitsValue.EnableLowEatt1Bits, timeDelay, m_SettlingInMilliSecsLowBandAtt1dB);
            timeDelay = CompareSettlingTime(oldLatchSetting, newLatchSetting, (uint)AttenLatchBitsValue.EnableEatt0d5Bits, timeDelay, m_SettlingInMilliSecsLowBandAtt0d5dB);
            return timeDelay;
        }

        protected double CompareSettlingTime(uint oldLatchSetting, uint newLatchSetting, uint enableLatchBits, double maxSettlingTime, double currAttBitSettlingTime)
        {
            // A bit only raises the running maximum when its masked value differs between the old
            // and new words.
            if (((oldLatchSetting & enableLatchBits) != (newLatchSetting & enableLatchBits)) && (maxSettlingTime < currAttBitSettlingTime))
            {
                maxSettlingTime = currAttBitSettlingTime;
            }
            return maxSettlingTime;
        }

        #endregion
    }
}
