/*
 * Programs a hop RAM with one switch-control word for each point of a hardware-accelerated list
 * sweep. Bind attaches the nine control latches. Init must then fill the attenuator code table and
 * the fixed words before SetupSweep runs, because SetupSweep indexes into them. SetupSweep
 * collects each point's attenuation, bypass, band and preamp settings, enables the hop RAM and
 * writes one word per address. It reads each word back to store the matching attenuation step in
 * the list entry. ResetSweep sends the sweep reset strobe only while the hop RAM is enabled.
 */
using System;
using Agilent.Physics;
using Agilent.Physics.Logging;
using System.Collections;
  
namespace HADS
{
    public class SAFecHopRam : LogicalMeasHW
    {
        public Latch HopRamEnableAll;
        public Latch HopRamEnableElecAttenAll;
        public Latch HopRamIntSwpSlope;
        public Latch HopRamIntSwpIgnore1stEdge;
        public Latch HopRamStartAddress;
        public Latch HopRamStopAddress;
        public Latch HopRamAddress;
        public Latch HopRamWriteSafeSwitchControlAll;
        public Latch HopRamResetSweepStrobe;

        /// <summary>
        /// Reverse lookup from a latch word to its position in m_eAttLatchValues, built in Init.
        /// </summary>
        protected Hashtable m_eAttTable;
        protected int m_fullEnable;
        protected int m_eAttenEnable;
        protected int m_atten0dB;
        protected int m_atten20dB;
        /// <summary>
        /// Latch words indexed by attenuation step 0 to 24; entry 0 equals m_atten0dB and entry 20
        /// equals m_atten20dB.
        /// </summary>
        protected int[] m_eAttLatchValues;
        protected int m_rfBypassVal;
        protected int m_rfPreampVal;
        protected int m_uWPreampVal;
        protected int m_uWThrsVal;

        public SAFecHopRam()
        {
            PhysicsTrace.Trace(System.Diagnostics.TraceEventType.Information, "Constructing SAFecHopRam object");
        }

        public override void Bind(HardwareManager hwMgr)
        {
            HopRamEnableAll.Bind(hwMgr);
            HopRamEnableElecAttenAll.Bind(hwMgr);
            HopRamIntSwpSlope.Bind(hwMgr);
            HopRamIntSwpIgnore1stEdge.Bind(hwMgr);
            HopRamStartAddress.Bind(hwMgr);
            HopRamStopAddress.Bind(hwMgr);
            HopRamAddress.Bind(hwMgr);
            HopRamWriteSafeSwitchControlAll.Bind(hwMgr);
            HopRamResetSweepStrobe.Bind(hwMgr);
        }

        public override void Init()
        {
            m_fullEnable = 0x7FFFF;
            m_eAttenEnable = 0xFC;
            m_atten0dB = 0x2400;
            m_atten20dB = 0x2480;
            m_eAttLatchValues = new[]
                   {
                           0x2400, 0x2420, 0x2440, 0x2460, 0x2450,
                           0x2404, 0x2424, 0x2444, 0x2464, 0x2454,
                           0x2408, 0x2428, 0x2448, 0x2468, 0x2458,
                           0x240C, 0x242C, 0x244C, 0x246C, 0x245C,
                           0x2480, 0x24A0, 0x24C0, 0x24E0, 0x24D0
                   };
            m_eAttTable = new Hashtable();
            // All 25 words are distinct, so Add does not throw on a duplicate key.
            for (int i = 0; i < m_eAttLatchValues.Length; i++)
            {
                m_eAttTable.Add(m_eAttLatchValues[i], i);
            }
            m_rfBypassVal = 0x2602;
            m_rfPreampVal = 0x2500;
            m_uWPreampVal = 0x28200;
            m_uWThrsVal = 0x482FC;
        }

        public virtual void SetupSweep(SweepSegmentInfo segment)
        {
            // A null list, or one with zero or one entry, disables the hop RAM and returns.
            if (segment.HWAccListSweep != null && segment.HWAccListSweep.Count > 1)
            {
                bool isAccListSweep = false;
                double[] eAttArray = new double[segment.HWAccListSweep.Count];
                bool[] eAttBypassArray = new bool[segment.HWAccListSweep.Count];
                int[] mixingBand = new int[segment.HWAccListSweep.Count];
                PreAmpMode[] preAmpSwichSetting = new PreAmpMode[segment.HWAccListSweep.Count];

                for (int i = 0; i < eAttArray.Length; i++)
                {
                    HWAccListInfo hwAccInfo = ((HWAccListInfo)(segment.HWAccListSweep[i]));

                    eAttArray[i] = hwAccInfo.EAtten;

                    // The type checks are exact, so a subclass of either LS type falls through to
                    // the last branch.
                    if (hwAccInfo.GetType() == typeof(HWAccListSweepInfoForLS))
                    {
                        preAmpSwichSetting[i] = (((HWAccListSweepInfoForLS)hwAccInfo).PreAmpMode);
                        eAttBypassArray[i] = (((HWAccListSweepInfoForLS)hwAccInfo).EAttenBypass);
                        mixingBand[i] = (((HWAccListSweepInfoForLS)hwAccInfo).MixingBand);
                    }
                    else if (hwAccInfo.GetType() == typeof(HWAccListIQInfoForLS))
                    {
                        preAmpSwichSetting[i] = (((HWAccListIQInfoForLS)hwAccInfo).PreAmpMode);
                        eAttBypassArray[i] = (((HWAccListIQInfoForLS)hwAccInfo).EAttenBypass);
                        mixingBand[i] = (((HWAccListIQInfoForLS)hwAccInfo).MixingBand);
                    }
                    else //else HWAccListSweepInfo
                    {
                        preAmpSwichSetting[i] = PreAmpMode.Off;
                        eAttBypassArray[i] = false;
                        mixingBand[i] = 0; 
                        
                        // A single plain entry switches the whole sweep to the attenuator-only
                        // enable mask.
                        isAccListSweep = true;
                    }
                }

                if (!isAccListSweep)  //Full HW accelerated spur search sweep
                {
                    HopRamEnableAll.Set(m_fullEnable);
                }
                else  //HW accelerated sweep for linearity only for HWAccListSweep object
                {
                    HopRamEnableElecAttenAll.Set(m_eAttenEnable);
                }

                HopRamIntSwpSlope.Set(0);
                HopRamIntSwpIgnore1stEdge.Set(0);
                HopRamStartAddress.Set(0);
                // The stop address is the point count; for example, five points are written at
                // addresses 0 to 4 and the stop address is 5.
                HopRamStopAddress.Set(eAttArray.Length);
                
                for (int i = 0; i < eAttArray.Length; ++i)
                {
                    HopRamAddress.Set(i);

                    int settingLatchValue = m_atten0dB; 
                    // Convert.ToInt32 rounds to the nearest integer with halves going to even, so
                    // 2.5 selects step 2. A step above 24 or below 0 throws when the table is
                    // indexed.
                    int eAttSettingNo = Convert.ToInt32(eAttArray[i]);

                    if (eAttSettingNo != 0)
                    {
                        settingLatchValue = m_eAttLatchValues[eAttSettingNo];
                    }

                    // Later checks overwrite earlier ones: preamp wins over band, band over
                    // bypass, and bypass over attenuation. For example, step 6 with bypass set
                    // writes m_rfBypassVal.
                    if (eAttBypassArray[i])
                    {
                        settingLatchValue = m_rfBypassVal;
                    }

                    if (mixingBand[i] != 0)
                    {
                        settingLatchValue = m_uWThrsVal;
                    }

                    if (preAmpSwichSetting[i] != PreAmpMode.Off)
                    {
                        if (segment.MixFreqBandRoute == MixerBand.BandReg)
                        {
                            settingLatchValue = m_rfPreampVal;
                        }
                        else
                        {
                            settingLatchValue = m_uWPreampVal;
                        }
                    }

                    HopRamWriteSafeSwitchControlAll.Set(settingLatchValue);
                    
                    int tempChk = 0;
                    // The word read back is mapped to its step. A word not in the table, such as a
                    // bypass, band or preamp word, gives a null lookup, which Convert.ToInt16
                    // turns into 0.
                    HopRamWriteSafeSwitchControlAll.Get(ref tempChk);
                    Int16 eAttDataForSA = Convert.ToInt16(m_eAttTable[tempChk]);
                    ((HWAccListInfo)(segment.HWAccListSweep[i])).EAtten = eAttDataForSA;
                }
            }
            else
            {
                HopRamEnableAll.Set(0);
                return;
            }
        }

        public virtual void ResetSweep()
        {
            // After SetupSweep has taken the disabling branch the value is 0, and no strobe is
            // sent.
            if (HopRamEnableAll.Value != 0)
            {
                HopRamResetSweepStrobe.Set(1);
            }
        }
    }
}
