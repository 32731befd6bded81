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
    public class SABurstCarrierTriggerEconUW : SABurstCarrierTriggerLite
    {
        /// <summary>
        /// Step-gain latch that this variant binds beyond the base switches; Init clears it.
        /// </summary>
        public Latch            BCTStepGain;

        /// <summary>
        /// Extra offset subtracted from the trigger gain; nothing here assigns it, so it is 0
        /// unless set from outside.
        /// </summary>
        public Double           m_GainOffsetErr;
  
        /// <summary>
        /// Class constructor
        /// </summary>
        public SABurstCarrierTriggerEconUW()
        {
            PhysicsTrace.Trace(TraceEventType.Information, "Constructing SABurstCarrierTrigger object");            
        }

        /// <summary>
        /// This method binds the driver to its relevant Card controls.
        /// </summary>
        /// <param name="hwMgr"> Handle to the HardwareManager</param>
        public override void Bind(HardwareManager hwMgr)
        {
            // The base bind must run first: it binds the switch latches and resolves the DAC,
            // attenuators and front-end route used below.
            base.Bind(hwMgr);
            
            BCTStepGain.Bind(hwMgr);

        }
        
        /// <summary>
        /// Initializes the burst carrier dac.
        /// </summary>
        public override void Init()
        {   
            m_sync = true;
            // Init clears every switch and the step gain, leaving the trigger path off until a
            // level is set.
            BCTSwitchLatch.Set(0);
            BCTSelect1SwitchLatch.Set(0);
            BCTSelect2SwitchLatch.Set(0);
            BCTStepGain.Set(0);

            m_sync = false;
        }
        
        /// <summary>
        /// This method sets the burst carrier trigger dac with the required level.
        /// </summary>
        /// <param name="level">Burst carrier trigger level in db</param>
        public override void SetBurstCarrierTriggerDac(double level)
        {
            Double curGain = 0;

            if (m_BctGainDac != null)
            {
                // Switches are routed before the DAC is written; this happens only when a gain DAC
                // is bound.
                BCTSwitchLatch.Set(1);
                BCTSelect1SwitchLatch.Set(1);  // Switch on SW1
                BCTSelect2SwitchLatch.Set(0);  // Switch off SW2

                if ((m_GainCompensator != null) && (m_AifVarAttenuator != null))
                {

                    double feGain;
                    // Band 1 routes, RF or UW, use the RF preamp gain; all other routes use the UW
                    // preamp.
                    if ((MixFreqBandRouteSelectEnum.RFBand1 == m_FESignalRoute.MixFreqBandRoute)
                        || (MixFreqBandRouteSelectEnum.UWBand1 == m_FESignalRoute.MixFreqBandRoute))
                    {
                        feGain = m_RFPreampGain.CurrentValueInDB;                        
                    }
                    else
                    {
                        feGain = m_UWPreampGain.CurrentValueInDB;                        
                    }

                    // Mechanical attenuator loss is measured against its reference value; the
                    // electronic attenuator is not included here.
                    double systemGain = m_GainCompensator.ReferenceMechAttenValueInDB - 
                        m_GainCompensator.GetMeasuredMechAttenValueInDB((Int32)(m_MechAttenuator.CurrentValueInDB))
                        + feGain;
                        
                    systemGain -= m_GainCompensator.ExternalAttenInDB;

                    double maatt = m_GainCompensator.GetMeasuredAifAttenValueInDB((Int32)(m_AifVarAttenuator.CurrentValueInDB));
                    // The 7 dB subtracted from the measured IF attenuation is applied in this
                    // step. The trailing "+ 0" adds nothing.
                    curGain = level + systemGain
                                    - m_gainCurveFactor
                                    - m_GainCompensator.CurrentFlatnessLossInDB
                                    - (maatt - 7.0)
                                    + 0;

                    Double lossDueToNeTraceOffset = 0.8;
                    curGain -= lossDueToNeTraceOffset; // guardband due to the accuracy of MAATT read back.
                    // Applied after the 0.8 dB guardband; both lower the gain sent to the DAC
                    // curve.
                    curGain -= m_GainOffsetErr;
                }

                m_BctGainDac.CurrentDacValue = (Int32)System.Math.Round(m_gainCurveKg1 + m_gainCurveKg2 * curGain + m_gainCurveKg3 * curGain * curGain);

            }
        }

        public override void ResetBurstCarrierTriggerDac()
        {
            if (m_BctGainDac != null)
            {
                // The DAC is set to minimum before the switches open; nothing changes when no DAC
                // is bound.
                m_BctGainDac.CurrentDacValue = m_BctGainDac.MinDacValue;

                BCTSwitchLatch.Set(0);
                BCTSelect1SwitchLatch.Set(0);
                BCTSelect2SwitchLatch.Set(0);
            }
        }
    }
}
