using System;
using System.Collections;
using Agilent.SAPhysics.Control;
using Agilent.Physics.Hardware;
using Agilent.SAPhysics.Hardware;
using Agilent.SAPhysics;
using Agilent.Physics.Hardware.Attributes;

namespace HADS
{
    /// <summary>
    /// Implementation of the WIPM compensator. Each IBG will contains an associated WidebandRFtoIFPhaseCompensator.
    /// </summary>
    public class AuxWidebandRFtoIFPhaseCompensator : WidebandRFtoIFPhaseCompensator 
    {
        int m_filterSize;
         HADS.SigAcq.AuxWBDIFReceiver m_receiver;
        /// <summary>
        /// Constructor implementation with the ability to specify whether to include VW bands (needed for E4408)
        /// </summary>
        protected AuxWidebandRFtoIFPhaseCompensator(bool addVWBands)
            : base(addVWBands)
        {
        }
        public AuxWidebandRFtoIFPhaseCompensator() : this(false) {}

        /// <summary>
        /// Rebind is called by the compensator when it needs to re-bind the receiver that it represents. It needs to
        /// re-bind whenever changes may have occurred that would invalidate use of the previously bound receiver. For
        /// example, when running the correction control applet, the receiver is rebound each time Apply is pressed,
        /// in case a new correction was just saved.
        /// </summary>
        /// <param name="hardwareManager">hardware manager</param>
        /// <returns>returns true if rebind is successful</returns>
        public override bool ReBind(HardwareManager hardwareManager)
        {
            // Both delegates are cleared first, so a failed rebind leaves no delegate pointing at
            // a stale receiver.
            addCorrection = null;
            removeCorrection = null;
            m_receiver = hardwareManager.GetHardware(ReceiverName) as HADS.SigAcq.AuxWBDIFReceiver;
            if (m_receiver != null)
            {
                addCorrection = new ProcessCorrection(m_receiver.AddPhaseCorrection);
                removeCorrection = new ProcessCorrection(m_receiver.RemovePhaseCorrection);
                // Filter size is captured at rebind. Init sizes the correction array from it, so
                // ReBind must precede Init.
                m_filterSize = m_receiver.CorrectionFilterSize;
            }
            return (m_receiver != null);
        }

        public override bool BindReceiver( ReceiverApiWrapper receiver )
        {
            return true;
        }

        public override void Init()
        {
            m_RfIfCorrection = new double[m_filterSize];
        }
        /// <summary>
        /// Called when the hardware wants to calculate the compensation values,
        /// given a frequency and pre-gathered correction points.
        /// </summary>
        /// <param name="freq">frequency of interest</param>
        /// <param name="freqPoints">points that are known within the spectrum</param>
        /// <param name="corrections">correction points known within the spectrum</param>
        /// <param name="rfToIfCorrections">return array of calculated corrections</param>
        /// <returns>true on success</returns>
        public override bool CalculateCompensation(double freq, ArraySegment<Double> freqPoints, ArrayList corrections,double[] rfToIfCorrections)
        {      
            // The phase correction is scaled by the inverse of the current coarse decimation; for
            // example, decimation 4 gives a scale of 0.25. m_receiver must be bound, or this
            // throws.
            CorrectionScale = 1.0 / m_receiver.DriverAdapter.DownconverterCoarseDecimation(0);
            
            return base.CalculateCompensation(freq, freqPoints, corrections,rfToIfCorrections);
        }

        /// <summary>
        /// An empty override, so base-class phase reversal never happens for this receiver.
        /// </summary>
        protected override void ReversePhaseCorrectionIfNeeded(double[] rfToIfCorrections)
        {
            // Not needed for PXA
        }
    }
}
