using System;
using Agilent.Physics.Logging;
using System.Diagnostics;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Keysight.SAPhysics.Interfaces30;


namespace HADS
{    
    /// <summary>
    /// <para> This class implements the <see cref="LogicalMeasHW"/> interface </para>
    /// <para> This driver class shall contain SA burst carrier trigger attributes/calibration data members lists,
    /// its location/links in the SA, its functional dependencies if any to other drivers, and constants associated with its control. </para>
    /// </summary>
  
    public class SABurstCarrierTrigger : LogicalMeasHW
    {
        /// <summary> IAnalogOutput of BCT gain dac. </summary>
        public Dac8Bit                      m_BctGainDac;
        
        /// <summary> IAnalogOutput of BCT trigger dac. </summary>
        public Dac8Bit                      m_BctTriggerDac;

        /// <summary>
        /// Variable IF attenuator whose current dB setting selects the measured attenuation used in
        /// the trigger gain sum.
        /// </summary>
        public Gain                         m_AifVarAttenuator;

        public GainCompensator              m_GainCompensator;

        public double m_gainCurveKg1;
        public double m_gainCurveKg2 ;
        public double m_gainCurveKg3 ;
        public double m_gainCurveFactor ;

        /// <summary>
        /// Class constructor
        /// </summary>
        public SABurstCarrierTrigger()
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

            // Each cal file hook is attached only when the file exists; without it the matching
            // gain-curve fields keep their default of zero.
            calFile = AlignDataFactory.Instance.GetCalFile("BurstCarrierTriggerManualGainOffset") as BasicCalFile;
            if (calFile != null)
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(BurstCarrierTriggerManualGainOffsetRowChanged);
            calFile = AlignDataFactory.Instance.GetCalFile("BurstCarrierTriggerManualGainCurve") as BasicCalFile;
            if (calFile != null)
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(BurstCarrierTriggerManualGainCurveRowChanged);

            calFile = AlignDataFactory.Instance.GetCalFile("BurstCarrierTriggerDefaults") as BasicCalFile;
            if (calFile != null)
                calFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(BurstCarrierTriggerDefaultsRowChanged);


            // Any of these lookups may yield null; SetBurstCarrierTriggerDac checks for null
            // before use.
            m_BctGainDac = hwMgr.GetHardware("BctGainDac") as Dac8Bit;
            m_BctTriggerDac = hwMgr.GetHardware("BctTriggerDac") as Dac8Bit;

            m_AifVarAttenuator = hwMgr.GetHardware("AifVarAttenuator") as Gain;

            m_GainCompensator = hwMgr.GetHardware("GainCompensator") as GainCompensator;
        }
        
        /// <summary>
        /// Initializes the burst carrier dac.
        /// </summary>
        public override void Init()
        {   
            // m_sync is raised and lowered with nothing between, so Init writes no hardware here.
            m_sync = true;

            m_sync = false;
        }
        
        /// <summary>
        /// This method sets the burst carrier trigger dac with the required level.
        /// </summary>
        /// <param name="level">Burst carrier trigger level in db</param>
        public virtual void SetBurstCarrierTriggerDac(double level)
        {
            if (m_BctGainDac != null)
            {
                // With no compensator or no attenuator bound, curGain stays 0 and the DAC gets the
                // constant term m_gainCurveKg1.
                double curGain = 0;
                if ((m_GainCompensator != null) && (m_AifVarAttenuator != null))
                {
                    double systemGain = m_GainCompensator.CurrentSystemGainInDB;
                    double feGain = m_GainCompensator.GetFEGainInDB()
                                    + m_GainCompensator.GetNominalInputPortGainInDB();
                    double maatt = m_GainCompensator.GetMeasuredAifAttenValueInDB((Int32)(m_AifVarAttenuator.CurrentValueInDB));

                    // Gains add and losses subtract, so the DAC follows the signal level the
                    // trigger detector sees. Example: level -20, feGain 10, systemGain 5, factor
                    // 2, flatness 1, maatt 6, reference 6 gives -8, then -11 after the 3 dB below.
                    curGain = level + feGain + systemGain
                            - m_gainCurveFactor
                            - m_GainCompensator.CurrentFlatnessLossInDB
                            - maatt + m_GainCompensator.ReferenceAifAttenValueInDB;
                    curGain -= 3.0; // down converting mixing path (-3dB)
                }

                // Quadratic curve from the cal file, rounded to the nearest integer. Example: Kg1
                // 100, Kg2 2, Kg3 0.1, curGain -11 gives 100 - 22 + 12.1 = 90.1, so 90.
                m_BctGainDac.CurrentDacValue = (Int32)System.Math.Round(m_gainCurveKg1 + m_gainCurveKg2*curGain + m_gainCurveKg3*curGain*curGain);
            }
        }



         /// <summary>
         /// Drives the gain DAC to its minimum; nothing happens when no DAC is bound.
         /// </summary>
         public virtual void ResetBurstCarrierTriggerDac()
        {
            if (m_BctGainDac != null)
                    m_BctGainDac.CurrentDacValue = m_BctGainDac.MinDacValue;
        }

        public void BurstCarrierTriggerManualGainOffsetRowChanged(Object sender, CalFileChangedEventArgs e)
        {
            // Only row 4 of the offset file holds the gain factor; other rows are ignored.
            if (e.Index != 4)
                return;

            m_gainCurveFactor = e.Value;
        }

        /// <summary>
        /// Rows 1 to 3 hold the quadratic coefficients Kg1, Kg2 and Kg3; row 0 and higher rows are
        /// ignored.
        /// </summary>
        public void BurstCarrierTriggerManualGainCurveRowChanged(Object sender, CalFileChangedEventArgs e)
        {
            Double value = e.Value;
            switch (e.Index)
            {
                case 0:
                    return;

                case 1:
                    m_gainCurveKg1 = value;
                    break;

                case 2:
                    m_gainCurveKg2 = value;
                    break;

                case 3:
                    m_gainCurveKg3 = value;
                    break;

                default:
                    return;
            }

            return;
        }

        public void BurstCarrierTriggerDefaultsRowChanged(Object sender, CalFileChangedEventArgs e)
        {
            // Only row 1 of the defaults file sets the trigger DAC, truncated to an integer.
            if (e.Index != 1)
                return;

            if (m_BctTriggerDac != null)
            {
                m_BctTriggerDac.CurrentDacValue = (Int32)e.Value;
            }
        }        
    }
}
