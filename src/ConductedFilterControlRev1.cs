/*
 * Extends the conducted filter control with a variable step attenuator and a preamp switch, and
 * remaps the filter bands to a different latch coding. Setting BandSelect routes and selects the
 * filter like the base class. It then looks up an attenuation for the band in a table filled from
 * the RFPreselStepAttenuator cal file and, if one exists, writes it through ConductedVarStepAtt,
 * which turns decibels into attenuator bits. Bind must run first: it binds the base hardware, the
 * attenuator latch and the preamp switch, and subscribes to cal-file changes that keep the table
 * current. Init forces the preamp off.
 */
using System;
using System.Collections;
using System.Linq;
using Agilent.Physics;
using Agilent.Physics.Utility;
using Agilent.CommonBaseband.HWControl;
using Agilent.PhysicsServices;
using Agilent.PhysicsServices.AlgorithmService;
using Agilent.PhysicsServices.HardwareService;
using Agilent.Physics.Logging;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.Physics.Timing;

namespace HADS
{
    public class ConductedFilterControlRev1 : ConductedFilterControl
    {
        // Latch for variable step attenuator bit for the conducted path.
        public Latch CondVarStepAttLatch;

        /// <summary>
        /// Switch named PreampAllSwitch, found in Bind; it is null if the cast fails.
        /// </summary>
        private BasicSwitch m_preampAllSwitch;

        /// <summary>
        /// Last attenuation written, in dB, after clamping to the range 0 to 15.5.
        /// </summary>
        protected double m_CondVarStepAtt = 0;

        //CalFile related
        private Hashtable m_RfPreselVarStepAtten;

        /// <summary>
        /// Preamp state last written; false matches the state Init forces.
        /// </summary>
        private bool m_ConductedPreampState = false;


        public ConductedFilterControlRev1()
        {
            // Maps a band's enum value, as a decimal string, to its attenuation in dB. It stays
            // empty until the cal file reports items.
            m_RfPreselVarStepAtten = new Hashtable();
        }

        /// <summary>
        /// Setter and Getter for Conducted VarStepAtt
        /// Mirror the $RouterBit from Waveguide
        /// </summary>
        public double ConductedVarStepAtt
        {
            get
            {
                return m_CondVarStepAtt;
            }
            set
            {
                // Same change-or-sync gate as BandSelect.
                if ((m_CondVarStepAtt != value) || (base.m_sync == true))
                {
                    // Validates the value entered is only by 0.5 stepsize
                    if (Math.Ceiling(value / 0.5) != (value / 0.5))
                        throw new ArgumentException("ConductedFilterControlRev1::set_ConductedVarStepAtt: Invalid input. It has to be in 0.5 precision");

                    // Clamping comes after the 0.5 dB check, so 20 is accepted and written as
                    // 15.5, while 2.3 throws. 15.5 is the sum of all five steps.
                    if (value > 15.5)
                    {
                        value = 15.5;	//set to max possible atten value
                    }

                    if (value < 0)
                    {
                        value = 0;	//in case of negative atten, set 0.0dB
                    }
                    // Greedy binary decomposition from the 8 dB step down to 0.5 dB, where step i
                    // sets bit 2^i when it fits in the remainder. For 5.5 dB: 8 skips, 4 fits (bit
                    // 8, leaving 1.5), 2 skips, 1 fits (bit 2, leaving 0.5), and 0.5 fits (bit 1),
                    // giving 11. A value of 15.5 gives 31.
                    int ConductedVarStepAttBits = 0;
                    double remainder = 0;
                    double[] ConductedVarStepDividend = new double[] { 0.5, 1.0, 2.0, 4.0, 8.0 };

                    remainder = value;	//set to the incoming value

                    for (int i = ConductedVarStepDividend.Length - 1; i > -1; i--)
                    {
                        if (Math.Floor(remainder / ConductedVarStepDividend[i]) > 0)
                        {
                            remainder -= (Math.Floor(remainder / ConductedVarStepDividend[i]) * ConductedVarStepDividend[i]);
                            ConductedVarStepAttBits = ConductedVarStepAttBits + (int)Math.Pow(2.0, (double)i);
                        }
                    }
                    // The clamped value is stored, so setting 20 reads back as 15.5.
                    m_CondVarStepAtt = value;
                    CondVarStepAttLatch.Set(ConductedVarStepAttBits);
                    // Settling wait of 0.1 ms after the latch write.
                    SystemTimer.Tarry(0.0001);
                }
            }
        }

        /// <summary>
        /// Setter and Getter for Conducted Preamp Bit
        /// </summary>
        public bool ConductedPreampState
        {
            get 
            { 
                return m_ConductedPreampState; 
            }
            set
            {
                // Written only on change unless sync is set; Init relies on sync to force the open
                // position.
                if ((m_ConductedPreampState != value) || (base.m_sync == true))
                {
                    m_ConductedPreampState = value;
                    // A closed switch means the preamp is on, and an open switch means it is off.
                    if (m_ConductedPreampState == true)
                    {
                        this.m_preampAllSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                    }
                    else
                    {
                        this.m_preampAllSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                    }
                    // Settling wait of 20 ms after each preamp change.
                    SystemTimer.Tarry(0.020);
                }
            }
        }


        /// <summary>
	    ///  setter and getter of front end filter bank control
	    /// </summary>
        public override RFPresel_BandLockEnum BandSelect
        {
            get { return m_FilterBandSelected; }
            set
            {
                string arrayIndex;
                // The coding differs from the base class. Lf codes 1, 2, 4, 8 go to LowBand1,
                // HighBand1_1, HighBand1_2, WideBand1, and Hf codes 1 to 5 go to HighBand2_1,
                // HighBand2_8, HighBand2_9, HighBand2_3, HighBand2_4. HighBand2_2 has an empty
                // case and, like LowPass, changes no routing and writes no latch.
                if ((m_FilterBandSelected != value) || (base.m_sync == true))
                {
                    m_FilterBandSelected = value;
                    switch (m_FilterBandSelected)
                    {
                        case RFPresel_BandLockEnum.LowBand1:
                        case RFPresel_BandLockEnum.HighBand1_1:
                        case RFPresel_BandLockEnum.HighBand1_2:
                        case RFPresel_BandLockEnum.WideBand1:
                            if (this.m_CondHiBandSwitch.SwitchPosition != BasicSwitch.PositionEnum.Opened)
                            {
                                this.m_CondHiBandSwitch.SwitchPosition = BasicSwitch.PositionEnum.Opened;
                            }
                            this.CondHfFilterSelectLatch.Set(0);
                            break;
                        case RFPresel_BandLockEnum.HighBand2_1:
                        case RFPresel_BandLockEnum.HighBand2_3:
                        case RFPresel_BandLockEnum.HighBand2_4:
                        case RFPresel_BandLockEnum.HighBand2_8:
                        case RFPresel_BandLockEnum.HighBand2_9:
                            if (this.m_CondHiBandSwitch.SwitchPosition != BasicSwitch.PositionEnum.Closed)
                            {
                                this.m_CondHiBandSwitch.SwitchPosition = BasicSwitch.PositionEnum.Closed;
                            }
                            this.CondLfFilterSelectLatch.Set(0);
                            break;
                    }

                    // For example, HighBand2_8 closes the high-band switch, zeroes the Lf latch
                    // and then writes 2 to the Hf latch.
                    switch (m_FilterBandSelected)
                    {
                        case RFPresel_BandLockEnum.LowBand1:
                            this.CondLfFilterSelectLatch.Set(1);
                            break;
                        case RFPresel_BandLockEnum.HighBand1_1:
                            this.CondLfFilterSelectLatch.Set(2);
                            break;
                        case RFPresel_BandLockEnum.HighBand1_2:
                            this.CondLfFilterSelectLatch.Set(4);
                            break;
                        case RFPresel_BandLockEnum.WideBand1:
                            this.CondLfFilterSelectLatch.Set(8);
                            break;

                        case RFPresel_BandLockEnum.HighBand2_1:
                            this.CondHfFilterSelectLatch.Set(1);
                            break;
                        case RFPresel_BandLockEnum.HighBand2_8:
                            this.CondHfFilterSelectLatch.Set(2);
                            break;
                        case RFPresel_BandLockEnum.HighBand2_9:
                            this.CondHfFilterSelectLatch.Set(3);
                            break;
                        case RFPresel_BandLockEnum.HighBand2_3:
                            this.CondHfFilterSelectLatch.Set(4);
                            break;
                        case RFPresel_BandLockEnum.HighBand2_4:
                            this.CondHfFilterSelectLatch.Set(5);
                            break;
                        case RFPresel_BandLockEnum.HighBand2_2:
                            break;
                    }
                    SystemTimer.Tarry(0.005);
                }

                //To update variable step attenuator, whenever the filter band changed
                arrayIndex = ((int)value).ToString();
                if (m_RfPreselVarStepAtten[arrayIndex] != null)
                {
                    // The value passes through the attenuator setter, so a cal value that is not a
                    // multiple of 0.5 dB throws here. An unchanged value is skipped unless sync is
                    // set.
                    ConductedVarStepAtt = (double)m_RfPreselVarStepAtten[arrayIndex];
                }
            }
        }


        /// <summary>
        /// Base binding comes first so the high-band switch and filter latches are ready before the
        /// attenuator and preamp are bound.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            CondVarStepAttLatch.Bind(hwMgr);
            this.m_preampAllSwitch = hwMgr.GetHardware("PreampAllSwitch") as BasicSwitch;

            //CalFile 
            BasicCalFile calFile = AlignDataFactory.Instance.GetCalFile("RFPreselStepAttenuator") as BasicCalFile;
            // Without the cal file no handler is attached and the table stays empty, so band
            // changes never touch the attenuator.
            if (calFile != null)
            {
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RFPreselVarStepAttChanged);
            }
        }

        public override void Init()
        {
            // Saves and restores sync around the write. This drives the preamp open even if the
            // stored state is already false, without leaving sync on for later setters.
            bool temporary_sync_value = base.m_sync;
            m_sync = true;
            ConductedPreampState = false;
            m_sync = temporary_sync_value;
        }
        #region Cal-Related
        private void RFPreselVarStepAttChanged(object sender, CalFileChangedEventArgs e)
        {
            // Each cal item change overwrites the table entry for its index. e.Value must hold a
            // boxed double, or the unboxing cast throws.
            int index = (int)e.Index;
            double attValue = (double)e.Value;
            string strIndex = index.ToString();
            m_RfPreselVarStepAtten[strIndex] = attValue;
        }
        #endregion
    }
}
