using System;
using System.Collections.Generic;
using Agilent.SAPhysics.AlignData;
using Agilent.PhysicsServices;
using Agilent.SAPhysics;
using Agilent.SAPhysics.Interfaces;
using Agilent.SAPhysics.Interfaces13;
using Agilent.SAPhysics.Interfaces17;
using Agilent.Physics.Timing;


namespace HADS
{
    /// <summary>
    /// This is the RF Preamp gain hardware rev 1. Latch 0xFA, value 3 enables the RF Preamp.
    /// </summary>
    public class EconomyRFPreampGainRev1 : EconomyRFPreampGain
    {
        /// <summary>
        /// public latches illuminated on the front panel
        /// </summary>
        public Latch LowPreEnableLatch;

        /// <summary>
        /// Latch value that enables (turns on) the RF Preamp
        /// </summary>
        public uint EnablePALatchValue;

        /// <summary>
        /// Latch value that disables (turns off) the RF Preamp
        /// </summary>
        public uint DisablePALatchValue;


        /// <summary>
        /// The combined latch word splits as bits 0-1 to LowSwitchLatch and bits 2-3, shifted down
        /// by HighLatchShift, to HighSwitchLatch. For example 0x05 gives low 1 and high 1.
        /// </summary>
        public uint EnableLowLatchBits;
        public uint EnableHighLatchBits;
        /// <summary>
        /// LowLatchShift is never read; the low part is always used unshifted.
        /// </summary>
        public uint LowLatchShift;
        public uint HighLatchShift;

        private FECapabilitiesContainer m_FECapabilitiesContainer;

        /// <summary>
        /// Delegate to the Front End Capabilities container "AddFrontEndCapability" method.
        /// </summary>
        private FrontEndCapabilityHandler m_FrontEndCapabilityDelegate;

        /// <summary>
        /// Constructor
        /// </summary>
        public EconomyRFPreampGainRev1()
            : base()
        {
            m_sync = true;
            EnablePALatchValue = 0x03;
            DisablePALatchValue = 0x05;
            EnableLowLatchBits = 0x3;
            EnableHighLatchBits = 0xC;
            LowLatchShift = 0;
            HighLatchShift = 2;
            m_sync = false;
        }

        /// <summary>
        /// Sets up the value map and gain range, and reports them as front end capabilities.
        /// </summary>
        public override void Init()
        {
            m_sync = true;
            // The value map is built in Init, not in the constructor, so the Enable and Disable
            // values set by a subclass constructor are already in place.
            InitValueMap(0, (Int32)DisablePALatchValue, true);
            InitValueMap(20, (Int32)EnablePALatchValue, true);
            MaxValueInDB = 20;
            MinValueInDB = 0;
            StepValueInDB = 20;
            m_sync = false;

            // Capabilities are reported only when Bind found the FECapabilitiesContainer.
            if (m_FrontEndCapabilityDelegate != null)
            {
                m_FrontEndCapabilityDelegate(FrontEndCapabilityEnum.RFPreampMaxGain, MaxValueInDB);
                m_FrontEndCapabilityDelegate(FrontEndCapabilityEnum.RFPreampMinGain, MinValueInDB);
                m_FrontEndCapabilityDelegate(FrontEndCapabilityEnum.RFPreampStepInDB, StepValueInDB);
            }
        }

        /// <summary>
        /// Instantiates all native physics objects that exist as member variables,
        /// and registers the object with the Agilent.Physics.HardwareManager class.
        /// The purpose of this step is to provide an opportunity to instantiate 
        /// member variables that represent singular objects.
        /// 
        /// Do not finish initialization of the object that depends on native physic objects
        /// having been instantiated.
        /// </summary>
        /// <param name="hdwMgr"></param>
        public override void Bind(HardwareManager hdwMgr)
        {
            // Initialize any member variables that are considered native physics objects.
            base.Bind(hdwMgr);
            LowPreEnableLatch.Bind(hdwMgr);

            // wire up the new front end capability scheme API
            m_FECapabilitiesContainer = (FECapabilitiesContainer)hdwMgr.GetHardware("FECapabilitiesContainer");
            if (m_FECapabilitiesContainer != null)
            {
                m_FrontEndCapabilityDelegate = new FrontEndCapabilityHandler(m_FECapabilitiesContainer.AddFrontEndCapability);
            }

        }

        /// <summary>
        /// Sets the current value of the amp gain if LowSwitchLatch or HighSwitchLatch isn't locked.
        /// </summary>
        /// <param name="arg">value to set the gain to</param>
        /// <param name="settleNow">true waits for the settling time now instead of queuing it</param>
        public override void SetCurrentValueInDB(double arg, bool settleNow)
        {
            if (LowSwitchLatch.Lock || HighSwitchLatch.Lock)
            {
                return;
            }

            // The value is clamped so GetLatchMapping sees only an in-range value. With a 20 dB
            // step, any value below 20 maps to 0.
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
            // The readback uses the same layout as the write below, so an unchanged setting causes
            // no write and no settling.
            var currentHwSetting = (highSwitchValue << (int)HighLatchShift) | lowSwitchValue;

            if (latchValue != currentHwSetting)
            {
                // The separate enable latch is on only for the exact enable word. Every other word
                // turns it off.
                if (latchValue == EnablePALatchValue)
                {
                    LowPreEnableLatch.Set(0x1);
                }
                else
                {
                    LowPreEnableLatch.Set(0x0);
                }

                Int32 tempLatchValue = latchValue & (Int32)EnableLowLatchBits;
                LowSwitchLatch.Set(tempLatchValue);

                tempLatchValue = (latchValue & (Int32)EnableHighLatchBits) >> (Int32)HighLatchShift;
                HighSwitchLatch.Set(tempLatchValue);

                // A present SettlingLatch suppresses both the wait and the queued delay here.
                if ((SettlingInMilliSecs > 0) && (SettlingLatch == null))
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

        /// <summary>
        /// arg must equal a mapped latch word; otherwise nothing is written. Unlike
        /// SetCurrentValueInDB, this always writes, even when the hardware already holds arg.
        /// </summary>
        public override void SetLatchValue(Int32 arg, bool settleNow)
        {
            if (LowSwitchLatch.Lock || HighSwitchLatch.Lock)
            {
                return;
            }

            foreach (KeyValuePair<double, Int32> kvp in m_ValueMap)
            {
                if (kvp.Value == arg)
                {
                    if (EnablePALatchValue == kvp.Value)
                    {
                        LowPreEnableLatch.Set(0x1);
                    }
                    else
                    {
                        LowPreEnableLatch.Set(0x0);
                    }

                    Int32 tempLatchValue = arg & (Int32)EnableLowLatchBits;
                    LowSwitchLatch.Set(tempLatchValue);

                    tempLatchValue = (arg & (Int32)EnableHighLatchBits) >> (Int32)HighLatchShift;
                    HighSwitchLatch.Set(tempLatchValue);

                    if ((SettlingInMilliSecs > 0) && (SettlingLatch == null))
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

                    break;
                }
            }
        }

        /// <summary>
        ///  Set low and high atten latches to requested EATT.
        /// </summary>
        /// <param name="latchValue">latch value to set the attenuator to</param>
        public virtual void SetLatchValueForEATT_CAL(Int32 latchValue)
        {
            Int32 lowSwitchValue = 0;
            LowSwitchLatch.Get(ref lowSwitchValue);  //low - ON/OFF 
            Int32 highSwitchValue = 0;
            HighSwitchLatch.Get(ref highSwitchValue); //high - 10/16db
            var currentHwSetting = (highSwitchValue << (int)HighLatchShift) | lowSwitchValue;

            if (latchValue != currentHwSetting)
            {
                Int32 tempLatchValue = latchValue & (Int32)EnableLowLatchBits;
                LowSwitchLatch.Set(tempLatchValue);
                tempLatchValue = (latchValue & (Int32)EnableHighLatchBits) >> (Int32)HighLatchShift;
                HighSwitchLatch.Set(tempLatchValue);
            }
        }

        /// <summary>
        /// The word is returned in the same packed layout SetCurrentValueInDB compares against.
        /// </summary>
        public override int GetLatchValue()
        {
            Int32 lowSwitchValue = 0;
            Int32 highSwitchValue = 0;
            LowSwitchLatch.Get(ref lowSwitchValue);
            HighSwitchLatch.Get(ref highSwitchValue);
            return (highSwitchValue << (int)HighLatchShift) | lowSwitchValue;
        }
    }
}
