using System;
using System.Collections.Generic;
using System.Data;
using Agilent.Physics;
using Agilent.Physics.Timing;
using Agilent.SAPhysics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    /// <summary>
    /// This is the uwave preamp hardware, which is implemented with two contorl lets like LowBandRFPreampGain
    /// this version include the bypass mode added for saving power
    /// </summary>
    public class EconomyUWPreampGainRev1 : DoubleSwitchPreampGain
    {   
        /// <summary>
        /// These are static, so the property setters change the values for every instance. The
        /// constructor has already copied them into the value map, so setting them afterwards does
        /// not update that map.
        /// </summary>
        private static uint m_EnablePALatchValue = 0x02;
        private static uint m_DisablePALatchValue = 0x01;

        protected FECapabilitiesContainer m_FECapabilitiesContainer;

        /// <summary>
        /// Delegate to the Front End Capabilities container "AddFrontEndCapability" method.
        /// </summary>
        protected FrontEndCapabilityHandler m_FrontEndCapabilityDelegate;

        public Latch HighPreEnableLatch;

        /// <summary>
        /// The word uses single bits: bit 0 goes to LowSwitchLatch and bit 1 goes to
        /// HighSwitchLatch. Enable 0x02 sets only the high switch, and disable 0x01 sets only the
        /// low switch.
        /// </summary>
        private enum LatchBits
        {
            EnableLowLatchBits		= 0x1,
            EnableHighLatchBits		= 0x2,
            LowLatchShift			= 0,
            HighLatchShift			= 1
	    }

        public EconomyUWPreampGainRev1()
            : base()
        {
            m_sync = true;
            InitValueMap(0, (int)m_DisablePALatchValue, true);
            InitValueMap(20, (int)m_EnablePALatchValue, true);
            MaxValueInDB = 20;
            MinValueInDB = 0;
            StepValueInDB = 20;
            m_sync = false;
        }

        #region Public Methods

        /// <summary>
        /// Latch value that enables (turns on) the RF Preamp
        /// </summary>
        public virtual uint EnablePALatchValue
        {
            get
            {
                return m_EnablePALatchValue;
            }
            set
            {
                m_EnablePALatchValue = value;
            }
        }

        /// <summary>
        /// Latch value that disables (turns off) the RF Preamp
        /// </summary>
        public virtual uint DisablePALatchValue
        {
            get
            {
                return m_DisablePALatchValue;
            }
            set
            {
                m_DisablePALatchValue = value ;
            }
        }
        #endregion

        /// <summary>
        /// Binds the latches and wires up the front end capability container.
        /// </summary>
        public override void Bind(HardwareManager hdwMgr)
        {
            base.Bind(hdwMgr);
            HighPreEnableLatch.Bind(hdwMgr);

            // wire up the new front end capability scheme API
            m_FECapabilitiesContainer = (FECapabilitiesContainer)hdwMgr.GetHardware("FECapabilitiesContainer");
            if (m_FECapabilitiesContainer != null)
            {
                m_FrontEndCapabilityDelegate = new FrontEndCapabilityHandler(m_FECapabilitiesContainer.AddFrontEndCapability);
            }
        }

        /// <summary>
        /// set the range and default ATT value.
        /// </summary>
        public override void Init()
        {
            m_sync = true;
            // This write happens before capabilities are reported. ReadLatchValue is set only
            // after m_sync is cleared.
            CurrentValueInDB = 0;
            if (m_FrontEndCapabilityDelegate != null)
            {
                m_FrontEndCapabilityDelegate(FrontEndCapabilityEnum.UWavePreampMaxGain, MaxValueInDB);
                m_FrontEndCapabilityDelegate(FrontEndCapabilityEnum.UWavePreampMinGain, MinValueInDB);
                m_FrontEndCapabilityDelegate(FrontEndCapabilityEnum.UWavePreampStepInDB, StepValueInDB);
            }
            m_sync = false;
            ReadLatchValue = true;
        }

        /// <summary>
        /// Gets and sets the current value in dB of the attenuator.
        /// </summary>
        public override double CurrentValueInDB
        {
            get
            {
                Int32 lowSwitchValue = 0;
                LowSwitchLatch.Get(ref lowSwitchValue);
                Int32 highSwitchValue = 0;
                HighSwitchLatch.Get(ref highSwitchValue);

                // Any readback word outside the map, such as 0x3 or 0x0, reports as 0 dB.
                Int32 LatchVal = ((highSwitchValue << (int)LatchBits.HighLatchShift) | lowSwitchValue);

                double retVal = 0.0;
                foreach (KeyValuePair<double, Int32> kvp in m_ValueMap)
                {
                    if (kvp.Value == LatchVal)
                    {
                        retVal = kvp.Key;
                        break;
                    }
                }
                return retVal;              
            }

            set
            {
                SetCurrentValueInDB(value, false);
            }
        }

        /// <summary>
        /// Sets the current value in dB of the gain if the latches are not locked, taming weird input for min and max values.
        /// Then uses GetLatchMapping to get the correct latch value. Sets the low latch with the low bit of the latch value.
        /// Sets the high latch with the latch value shifted by HighLatchShift bits.
        /// </summary>
        /// <param name="arg">value in dB to set the gain at</param>
        /// <param name="settleNow">true waits for the settling time now instead of queuing it</param>
        public override void SetCurrentValueInDB(double arg, bool settleNow)
        {
            if (LowSwitchLatch.Lock || HighSwitchLatch.Lock)
            {
                return;
            }

            // After clamping, anything below 20 dB floors to the 0 dB step and turns the preamp
            // off.
            if (arg >= m_MaxValueInDB)
            {
                arg = m_MaxValueInDB;
            }
            else if (arg <= m_MinValueInDB)
            {
                arg = m_MinValueInDB;
            }

            var latchValue = GetLatchMapping(arg);

            Int32 lowSwitchValue = 0;
            LowSwitchLatch.Get(ref lowSwitchValue);  //low - ON/OFF 
            Int32 highSwitchValue = 0;
            HighSwitchLatch.Get(ref highSwitchValue); //high - 10/16db
            var currentHwSetting = (highSwitchValue << (int)LatchBits.HighLatchShift) | lowSwitchValue;

            if (latchValue != currentHwSetting)
            {
                // HighPreEnableLatch is on only for the exact enable word.
                if ( latchValue == EnablePALatchValue )
                {
                    HighPreEnableLatch.Set(0x1);
                }
                else
                {
                    HighPreEnableLatch.Set(0x0);
                }
                
                Int32 bitMaskVal = latchValue & (Int32)LatchBits.EnableLowLatchBits;
                LowSwitchLatch.Set(bitMaskVal);

                bitMaskVal = (latchValue & (Int32)LatchBits.EnableHighLatchBits) >> (Int32)LatchBits.HighLatchShift;
                HighSwitchLatch.Set(bitMaskVal);

                if (SettlingInMilliSecs > 0 && SettlingLatch == null)
                {
                    if (settleNow == true)
                    {
                        SystemTimer.Tarry(m_SettlingInMilliSecs / 1000);
                    }
                    else
                    {
                        m_HadsHardwareSettling.QueueSettlingTimeuSec((UInt32)(m_SettlingInMilliSecs * 1000));
                    }
                }
            }
        }

        #region IO Stuff

        /// <summary>
        /// Write the DataStore to the specified cal file.
        /// </summary>
        /// <param name="calFileNumber">calFileNumber</param>
        /// <param name="calFile">calFile</param>
        public override void WriteCalFile(Int32 calFileNumber, DataTable calFile)
        {
        }

        /// <summary>
        /// Write the DataStore to the specified cal file.
        /// </summary>
        /// <param name="calFileNumber">calFileNumber</param>
        /// <param name="calFile">calFile</param>
        public override void WriteCalFile(Int32 calFileNumber, BasicCalFile calFile)
        {
        }

        /// <summary>
        /// Read the specified cal file and load it into the DataStore.
        /// </summary>
        /// <param name="calFileNumber">calFileNumber</param>
        /// <param name="calFile">calFile</param>
        public override void ReadCalFile(Int32 calFileNumber, DataTable calFile)
        {
        }

        /// <summary>
        /// Read the specified cal file and load it into the DataStore.
        /// </summary>
        /// <param name="calFileNumber">calFileNumber</param>
        /// <param name="calFile">calFile</param>
        public override void ReadCalFile(Int32 calFileNumber, BasicCalFile calFile)
        {
        }
        #endregion
    }
}
