/*
 * Drives the burst carrier trigger path. Bind subscribes to three calibration files, binds three
 * switch latches and looks up the DACs and gain-chain drivers. SetBurstCarrierTriggerDac closes
 * the trigger switches and turns a trigger level plus the present front-end and AIF gain state
 * into a gain-DAC code through a quadratic curve, and Reset parks the DAC and opens the switches.
 * Curve coefficients and the gain offset stay 0 until the base class's calibration change handlers
 * set them.
 */
using System;
using Agilent.Physics.Logging;
using System.Diagnostics;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    /// <summary>
    /// <para> This class implements the <see cref="LogicalMeasHW"/> interface </para>
    /// <para> This driver class shall contain SA burst carrier trigger attributes/calibration data members lists,
    /// its location/links in the SA, its functional dependencies if any to other drivers, and constants associated with its control. </para>
    /// </summary>
    public class SABurstCarrierTriggerLite : SABurstCarrierTrigger
    {
        public Latch            BCTSwitchLatch;
        public Latch            BCTSelect1SwitchLatch;
        public Latch            BCTSelect2SwitchLatch;

        /// <summary>
        /// Resolved in Bind and read directly inside the gain calculation, so they must resolve
        /// whenever the gain compensator and AIF attenuator do.
        /// </summary>
        protected Gain            m_MechAttenuator;
        protected Gain            m_ElecAttenuator;
        protected Gain            m_RFPreampGain;
        protected Gain            m_UWPreampGain;
        protected FESignalRoute   m_FESignalRoute;
        private SAAifSignalRouteLite   m_AifSignalRoute;


        /// <summary>
        /// Class constructor
        /// </summary>
        public SABurstCarrierTriggerLite()
        {
            PhysicsTrace.Trace(TraceEventType.Information, "Constructing SABurstCarrierTrigger object");            
        }

        /// <summary>
        /// This method binds the driver to its relevant Card controls.
        /// </summary>
        /// <param name="hwMgr"> Handle to the HardwareManager</param>
        public override void Bind(HardwareManager hwMgr)
        {
            BasicCalFile calFile;

            // The base handlers take the gain offset from index 4, Kg1 to Kg3 from indices 1 to 3,
            // and the trigger DAC value from index 1 of the defaults file; a missing file is
            // skipped.
            calFile = AlignDataFactory.Instance.GetCalFile("BurstCarrierTriggerManualGainOffset") as BasicCalFile;
            if (calFile != null)
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(BurstCarrierTriggerManualGainOffsetRowChanged);
            calFile = AlignDataFactory.Instance.GetCalFile("BurstCarrierTriggerManualGainCurve") as BasicCalFile;
            if (calFile != null)
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(BurstCarrierTriggerManualGainCurveRowChanged);

            calFile = AlignDataFactory.Instance.GetCalFile("BurstCarrierTriggerDefaults") as BasicCalFile;
            if (calFile != null)
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(BurstCarrierTriggerDefaultsRowChanged);

            // These latch fields must be populated before Bind.
            BCTSwitchLatch.Bind(hwMgr);
            BCTSelect1SwitchLatch.Bind(hwMgr);
            BCTSelect2SwitchLatch.Bind(hwMgr);

            // The as casts yield null for missing or mismatched hardware, which the DAC null
            // checks in the set and reset methods rely on.
            m_BctGainDac = hwMgr.GetHardware("BctGainDac") as Dac8Bit;
            m_BctTriggerDac = hwMgr.GetHardware("BctTriggerDac") as Dac8Bit;

            m_AifVarAttenuator = hwMgr.GetHardware("AifVarAttenuator") as Gain;

            m_GainCompensator = hwMgr.GetHardware("GainCompensator") as GainCompensator;

            m_MechAttenuator = hwMgr.GetHardware("MechAttenuator") as Gain;
            m_ElecAttenuator = hwMgr.GetHardware("ElecAttenuator") as Gain;
            m_RFPreampGain = hwMgr.GetHardware("RFPreampGain") as Gain;
            m_UWPreampGain = hwMgr.GetHardware("UWPreampGain") as Gain;
            m_FESignalRoute = hwMgr.GetHardware("FESignalRoute") as FESignalRoute;
            m_AifSignalRoute = hwMgr.GetHardware("AifSignalRoute") as SAAifSignalRouteLite;
        }
        
        /// <summary>
        /// Initializes the burst carrier dac.
        /// </summary>
        public override void Init()
        {   
            // Sets all switch latches to 0, the off state that reset also uses.
            m_sync = true;
            BCTSwitchLatch.Set(0);
            BCTSelect1SwitchLatch.Set(0);
            BCTSelect1SwitchLatch.Set(0);

            m_sync = false;
        }
        
        /// <summary>
        /// This method sets the burst carrier trigger dac with the required level.
        /// </summary>
        /// <param name="level">Burst carrier trigger level in db</param>
        public override void SetBurstCarrierTriggerDac(double level)
        {
            if (m_BctGainDac != null)
            {
                // Switch latches are set before the DAC value, and only when a gain DAC exists.
                BCTSwitchLatch.Set(1);
                BCTSelect1SwitchLatch.Set(1);  // Switch on SW1
                BCTSelect2SwitchLatch.Set(0);  // Switch off SW2
            }
            if (m_BctGainDac != null)
            {
                double curGain = 0;
                if ((m_GainCompensator != null) && (m_AifVarAttenuator != null))
                {
                    double systemGain;
                    // Only the RFBand1 route uses the RF preamp gain; every other route uses the
                    // UW preamp gain. The measured mechanical attenuation is looked up at the
                    // truncated sum of the mechanical and electronic settings, so 10 + 2.5 dB
                    // gives index 12.
                    if ((MixFreqBandRouteSelectEnum.RFBand1 == m_FESignalRoute.MixFreqBandRoute))
                    {
                        systemGain = m_GainCompensator.ReferenceMechAttenValueInDB - 
                        m_GainCompensator.GetMeasuredMechAttenValueInDB((Int32)(m_MechAttenuator.CurrentValueInDB + m_ElecAttenuator.CurrentValueInDB))
                        + m_RFPreampGain.CurrentValueInDB;
                        
                    }
                                    
                    else
                    {
                        systemGain = m_GainCompensator.ReferenceMechAttenValueInDB -
                            m_GainCompensator.GetMeasuredMechAttenValueInDB((Int32)(m_MechAttenuator.CurrentValueInDB + m_ElecAttenuator.CurrentValueInDB))
                            + m_UWPreampGain.CurrentValueInDB;
                    }
                    systemGain -= m_GainCompensator.ExternalAttenInDB;

                    double maatt = m_GainCompensator.GetMeasuredAifAttenValueInDB((Int32)(m_AifVarAttenuator.CurrentValueInDB));
                    // Example: level -20, systemGain 5, offset 1, flatness 0.5 and a measured AIF
                    // attenuation of 10 give -20 + 5 - 1 - 0.5 - 3 = -19.5, then -20.3 after the
                    // 0.8 dB guardband.
                    curGain = level + systemGain
                                    - m_gainCurveFactor
                                    - m_GainCompensator.CurrentFlatnessLossInDB
                                    - (maatt - 7.0)
                                    + 0;

                    Double lossDueToNeTraceOffset = 0.8;
                    curGain -= lossDueToNeTraceOffset; // guardband due to the accuracy of MAATT read back.
                }

                // With no gain compensator or AIF attenuator, curGain stays 0 and the code is
                // round(Kg1). Example: Kg1 100, Kg2 2, Kg3 0.01 and curGain -20.3 give 100 - 40.6
                // + 4.1209 = 63.5209, rounded to 64.
                m_BctGainDac.CurrentDacValue = (Int32)System.Math.Round(m_gainCurveKg1 + m_gainCurveKg2 * curGain + m_gainCurveKg3 * curGain * curGain);
            }
        }

        /// <summary>
        /// Does nothing when no gain DAC was found; otherwise parks the DAC at its own minimum
        /// before clearing the switch latches.
        /// </summary>
        public override void ResetBurstCarrierTriggerDac()
        {
            if (m_BctGainDac != null)
            {
                m_BctGainDac.CurrentDacValue = m_BctGainDac.MinDacValue;

                BCTSwitchLatch.Set(0);
                BCTSelect1SwitchLatch.Set(0);
                BCTSelect1SwitchLatch.Set(0);
            }
        }
    }
}
