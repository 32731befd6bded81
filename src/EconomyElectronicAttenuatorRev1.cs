using System;
using Agilent.Physics;
using Agilent.Physics.Logging;
using System.Collections.Generic;
using Agilent.Physics.Framework;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    public class EconomyElectronicAttenuatorRev1 : Gain
    {
        /// <summary>
        /// Bit positions, enable masks and step sizes in tenths of a dB share one enum, so several
        /// names have equal values.
        /// </summary>
        private enum AttenLatchBitsValue
        {
            EnableEatt0d5Bits = 8,
            EnableLowEatt1Bits = 16,
            EnableLowEatt2Bits = 2,
            EnableLowEatt4Bits = 4,
            EnableLowEatt8Bits = 1,
            EnableLowEattAllBits = 31,
            Eatt1dBShift = 4,
            Eatt0d5dBShift = 3,
            Eatt4dBShift = 2,
            Eatt2dBShift = 1,
            Eatt8dBShift = 0,
            Eatt8dB = 8 * 10,
            Eatt4dB = 4 * 10, 
            Eatt2dB = 2 * 10,
            Eatt1dB = 1 * 10,
            Eatt0d5dB = 5
        };
        public Latch                LowBandElecAttLatch;

        /// <summary>
        /// Any request at or above the maximum dB maps to this raw latch value.
        /// </summary>
        private const uint m_maxLatchSetting = 6;
        private const uint m_minLatchSetting = 0;
        /// <summary>
        /// Marks a failed mapping; one less, 31, is the mask for the five attenuator bits.
        /// </summary>
        private const uint InvalidLatchValue = 32;

        public EconomyElectronicAttenuatorRev1()
        {
            // Begin Class Initialization
            m_sync = true;

            // Only 2 to 8 dB in 2 dB steps are mapped here; 0 dB is handled by the minimum latch
            // setting.
            InitValueMap(2, 0, true);
            InitValueMap(4, 2, true);
            InitValueMap(6, 4, true);
            InitValueMap(8, 6, true);

            MaxValueInDB = 8;
            MinValueInDB = 0;

            StepValueInDB = 2;
            m_sync = false;
        }

        protected EconomyRFPreampGainRev1 m_RFPreampGain;

        public override double CurrentValueInDB
        {
            get
            {
                double ret = 0;

                uint lValue = 0;
                // A latch value not found in the map reads back as 0 dB.
                LowBandElecAttLatch.Get(ref lValue);
                foreach (KeyValuePair<double, int> entry in m_ValueMap)
                {
                    if (lValue == entry.Value)
                    {
                        ret = entry.Key;
                        break;
                    }
                }

                return ret;
            }

            set
            {
                SetAttValueInDBToHw(value);
            }
        }

        protected double m_SettlingInMilliSecsLowBandAtt0d5dB = 0;
        protected double m_SettlingInMilliSecsLowBandAtt1dB = 0;
        protected double m_SettlingInMilliSecsLowBandAtt2dB = 0;
        protected double m_SettlingInMilliSecsLowBandAtt4dB = 0;
        protected double m_SettlingInMilliSecsHighBandAtt8dB = 0;

        /// <summary>
        /// [dB Unit] Low Band EATT : 0.5 dB
        /// </summary>
        public virtual double SettlingInMilliSecsLowBandAtt0d5dB
        {
            get
            {
                return m_SettlingInMilliSecsLowBandAtt0d5dB;
            }

            set
            {
                m_SettlingInMilliSecsLowBandAtt0d5dB = value;
            }
        }

        /// <summary>
        /// [dB Unit] Low Band EATT : 1dB
        /// </summary>
        public virtual double SettlingInMilliSecsLowBandAtt1dB
        {
            get
            {
                return m_SettlingInMilliSecsLowBandAtt1dB;
            }

            set
            {
                m_SettlingInMilliSecsLowBandAtt1dB = value;
            }
        }

        /// <summary>
        /// [dB Unit] Low Band EATT : 2dB
        /// </summary>
        public virtual double SettlingInMilliSecsLowBandAtt2dB
        {
            get
            {
                return m_SettlingInMilliSecsLowBandAtt2dB;
            }

            set
            {
                m_SettlingInMilliSecsLowBandAtt2dB = value;
            }
        }

        /// <summary>
        /// [dB Unit] Low Band EATT : 4dB
        /// </summary>
        public virtual double SettlingInMilliSecsLowBandAtt4dB
        {
            get
            {
                return m_SettlingInMilliSecsLowBandAtt4dB;
            }

            set
            {
                m_SettlingInMilliSecsLowBandAtt4dB = value;
            }
        }

        /// <summary>
        /// [dB Unit] Low Band EATT : 8dB
        /// </summary>
        public virtual double SettlingInMilliSecsHighBandAtt8dB
        {
            get
            {
                return m_SettlingInMilliSecsHighBandAtt8dB;
            }

            set
            {
                m_SettlingInMilliSecsHighBandAtt8dB = value;
            }
        }

        /// <summary> Binds the logical objects to the physical hardware </summary>
        /// <param name="hwMgr"> Reference to a HardwareManager. </param> 
        /// <remarks> This method should have only one parameter. </remarks>
        public override void Bind(HardwareManager hwMgr)
        {
            LowBandElecAttLatch.Bind(hwMgr);
            m_RFPreampGain = hwMgr.GetHardware("RFPreampGain") as EconomyRFPreampGainRev1;
        }

        public override void Init()
        {
            m_sync = true;
            // Drives the hardware to 0 dB; this needs Bind first, because it uses the latch and
            // the RF preamp.
            CurrentValueInDB = 0;
            m_sync = false;

            // Records whether the option enables EAtten, plus its 7.5 GHz upper limit, in the
            // capabilities cal file.
            HwCapabilitiesCalFile hwCapCalFile = m_AlignDataFactory.GetCalFile("HWCapabilities") as HwCapabilitiesCalFile;
            HwCapabilitiesCalFile.HwCapabilitiesRow row = null;
            PathModelOptions options = PathModelOptions.Instance;
            if (hwCapCalFile != null && hwCapCalFile.GetRow().RowFound == true)
            {
                row = hwCapCalFile.GetRow();

                if (options.IsOption("FSA"))
                {
                    row.EAtten = true;
                }
                else
                {
                    row.EAtten = false;
                }
                row.EAttenMaxFreq = mc_EAttenMaxFreq;
                hwCapCalFile.SetRow(row);
            }
        }

        /// <summary> 
        /// Converts a RF input power to a Latch setting for the ElectronicAttenuator.
        /// </summary> 
        private int GetLatchValueFromInput(double dBValue)
        {
            // First Attempt
            int btVal0 = (Int32)(dBValue * 10) / (int)AttenLatchBitsValue.Eatt8dB;
            int tempVal = (Int32)(dBValue * 10) % (int)AttenLatchBitsValue.Eatt8dB;


            // Second Attempt
            int btVal1 = (btVal0 << (int)AttenLatchBitsValue.Eatt8dBShift)
                        | ((tempVal / (int)AttenLatchBitsValue.Eatt4dB) << (int)AttenLatchBitsValue.Eatt4dBShift);
            tempVal = (Int32)(dBValue * 10) % (int)AttenLatchBitsValue.Eatt4dB;


            //Third Attempt
            int btVal2 = btVal1 | ((tempVal / (int)AttenLatchBitsValue.Eatt2dB) << (int)AttenLatchBitsValue.Eatt2dBShift);
            tempVal = (Int32)(dBValue * 10) % (int)AttenLatchBitsValue.Eatt2dB;

            //Fourth Attempt
            int btVal3 = btVal2 | ((tempVal / (int)AttenLatchBitsValue.Eatt1dB) << (int)AttenLatchBitsValue.Eatt1dBShift);
            tempVal = (Int32)(dBValue * 10) % (int)AttenLatchBitsValue.Eatt1dB;


            //Fifth Attempt
            int btVal4 = btVal3 | ((tempVal / (int)AttenLatchBitsValue.Eatt0d5dB) << (int)AttenLatchBitsValue.Eatt0d5dBShift);

            return btVal4;
        }

        /// <summary>
        /// Intermediate values are floored to a lower step. Example: 5 dB with a 2 dB step looks up
        /// the 4 dB key and gives 2.
        /// </summary>
        public override int GetLatchMapping(double arg)
        {
            Int32 ret = (Int32)InvalidLatchValue;

            if (arg >= m_MaxValueInDB)
            {
                ret = (Int32)m_maxLatchSetting;
            }
            else if (arg <= m_MinValueInDB)
            {
                ret = (Int32)m_minLatchSetting;
            }
            else
            {
                // A step below the lowest map key, such as 1 dB giving a 0 key, takes the minimum
                // latch setting.
                Int32 index = (Int32)Math.Floor(arg / m_StepValueInDB);
                ret = (index <= 0) ? (Int32)m_minLatchSetting : m_ValueMap[m_StepValueInDB * index];
            }

            return ret;
        }

        private const double mc_EAttenMaxFreq = 7.5e9;     // 7.5 GHz

        protected bool SetAttValueInDBToHw(double arg)
        {
            // Calls to set electronic attenuator
            if (LowBandElecAttLatch.Lock == true)
            {
                return false;
            }

            // Reset offset to minimize leakage and to make the control work
            m_RFPreampGain.SetLatchValueForEATT_CAL(10);

            // Below 0 dB maps to 0; 8 dB and above map to 6.
            uint latchVal = (UInt32)GetLatchMapping(arg);

            if (latchVal == InvalidLatchValue)
            {
                return false;
            }

            // Always update latches if we get a attenuation change command.
            // Treat the low band differently because not all bits get changed at the same time.
            uint currentLatchVal = 0;
            LowBandElecAttLatch.Get(ref currentLatchVal);
            if (latchVal != currentLatchVal)
            {
                // The delay is the longest settling time among the bits that change; this runs
                // only when the latch value differs.
                double settlingTime = GetSettlingTime(currentLatchVal, latchVal);
                uint mask = InvalidLatchValue - 1;
                uint latch = latchVal & mask;
                LowBandElecAttLatch.Set(latch);
            
                if (settlingTime > 0)
                {
                    // Settling times are in milliseconds; the queue takes microseconds. Example:
                    // 0.25 ms queues 250 µs.
                    HadsHardwareSettling.Instance.QueueSettlingTimeuSec((uint)(settlingTime * 1000));
                }
            }

            return true;
        }

        /// <summary>
        /// Calculate the settling time by considering the changed bits in low band section
        /// </summary>
        protected double GetSettlingTime(uint oldLatchSetting, uint newLatchSetting)
        {
            double maxSettlingTime = 0;

            // check bit value for 8 dB Attenuation
            maxSettlingTime = CompareSettlingTime(oldLatchSetting, newLatchSetting, (uint)AttenLatchBitsValue.EnableLowEatt8Bits, maxSettlingTime, m_SettlingInMilliSecsHighBandAtt8dB);
            // check bit value for 4 dB Attenuation
            maxSettlingTime = CompareSettlingTime(oldLatchSetting, newLatchSetting, (uint)AttenLatchBitsValue.EnableLowEatt4Bits, maxSettlingTime, m_SettlingInMilliSecsLowBandAtt4dB);
            // check bit value for 2 dB Attenuation
            maxSettlingTime = CompareSettlingTime(oldLatchSetting, newLatchSetting, (uint)AttenLatchBitsValue.EnableLowEatt2Bits, maxSettlingTime, m_SettlingInMilliSecsLowBandAtt2dB);
            // check bit value for 1 dB Attenuation
            maxSettlingTime = CompareSettlingTime(oldLatchSetting, newLatchSetting, (uint)AttenLatchBitsValue.EnableLowEatt1Bits, maxSettlingTime, m_SettlingInMilliSecsLowBandAtt1dB);
            // check bit value for 0.5 dB Attenuation
            maxSettlingTime = CompareSettlingTime(oldLatchSetting, newLatchSetting, (uint)AttenLatchBitsValue.EnableEatt0d5Bits, maxSettlingTime, m_SettlingInMilliSecsLowBandAtt0d5dB);

            return maxSettlingTime;
        }

        /// <summary>
        /// return the maximum settling time
        /// </summary>
        protected double CompareSettlingTime(uint oldLatchSetting, uint newLatchSetting, uint enableLatchBits, double maxSettlingTime, double currAttBitSettlingTime)
        {
            // Raises the maximum only when a bit in this mask differs between the old and new
            // settings; equal settings give 0.
            if (((oldLatchSetting & enableLatchBits) != (newLatchSetting & enableLatchBits)) &&
                (maxSettlingTime < currAttBitSettlingTime))
            {
                maxSettlingTime = currAttBitSettlingTime;
            }

            return maxSettlingTime;
        }
        
    }
}
