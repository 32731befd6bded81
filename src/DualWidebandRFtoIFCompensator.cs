using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace HADS
{
    public class DualWidebandRFtoIFCompensator : WidebandRFtoIFCompensator
    {
        #region Member Vars
        private List<ReceiverApiWrapper> m_ReceiverApis;

        private Aif255NCOControl m_LowNcoControl;
        private Aif255NCOControl m_HighNcoControl;
        private double[] m_LowRfIfCorrection;
        private double[] m_HighRfIfCorrection;

        #endregion

        #region Code
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            m_LowNcoControl = hwMgr.GetHardware("Aif255LowMixerNCOControl") as Aif255NCOControl;
            m_HighNcoControl = hwMgr.GetHardware("Aif255HighMixerNCOControl") as Aif255NCOControl;
        }

        /// <summary>
        /// In L300, only one of the indecis changes so you just get the ordered list.
        /// In DRF, the api's are reversed (low=1, high=0), but you want to dif point by point.
        /// In the following structure, the CabNCO order is:
        ///   HW1: HIGH
        ///   HW2: LOW 
        /// </summary>
        public override bool ReBind(HardwareManager hardwareManager)
        {
            // KLUDGE - If we want to apply a switching policy for other instruments
            // or if DRF changes, this will need to be totally re-factored.

            m_ReceiverApis = hardwareManager.GetHardwareList<ReceiverApiWrapper>(base.ReceiverName);
            // In DRF the API order is reversed, so after this call index 0 is the low receiver and
            // index 1 is the high one.
            m_ReceiverApis.Reverse();
            return false;
        }

        /// <summary>
        /// Initialization of one time read-only resources
        /// </summary>
        public override void Init()
        {
            // Since we now have accurate size for both hardware filters,
            // Initialize the difference arrays for easy filling later.
            if (m_ReceiverApis.Count >= 2)
            {
                // The arrays are sized from each receiver's filter size times two.
                // m_RfIfCorrection holds both, so it is always at least as long as either one.
                m_LowRfIfCorrection = new double[m_ReceiverApis[0].CorrectionFilterSize * 2];
                m_HighRfIfCorrection = new double[m_ReceiverApis[1].CorrectionFilterSize * 2];
                m_RfIfCorrection = new double[m_LowRfIfCorrection.Length + m_HighRfIfCorrection.Length];
            }
        }

        /// <summary>
        /// Should be called on set freq/span
        /// </summary>
        public override void Clear()
        {
            m_correctionValid = false;

            // Since m_RfIfCorrection is only filled by Generate Compensation, check for 
            // array existence to ensure that clear was called before generate compensation.
            if (m_RfIfCorrection != null)
            {
                m_ReceiverApis[0].RemoveFlatnessCorrection(0, m_LowRfIfCorrection);
                m_ReceiverApis[1].RemoveFlatnessCorrection(0, m_HighRfIfCorrection);
            }
        }

        /// <summary>
        /// This is a new "global" variable that describes the state of compensation.
        /// In the base Rf Compensator at instance creation time, the receiver flatness
        /// correction is actually patched to the hardware.  Since we are usually using
        /// two receiver instances, we need to stay away from forwarding the member var
        /// and create our own variable.  H/S CompensatorHW.CompsensationState is just
        /// a boolean for any flatness correction, so getting/setting that would be much
        /// more confusing.
        /// </summary>
        public override bool CompensationState
        {
            get { return m_CompensationState; }
            set
            {
                m_CompensationState = value;

                // remove the flatness corrections from the hardware if we are not
                // doing compensation and nobody else has done that already...
                if (!m_CompensationState)
                {
                    // Removal is skipped when Init or ReBind has not run, because the arrays would
                    // still be null.
                    if (m_ReceiverApis != null && m_RfIfCorrection != null)
                    {
                        m_ReceiverApis[0].RemoveFlatnessCorrection(0, m_LowRfIfCorrection);
                        m_ReceiverApis[1].RemoveFlatnessCorrection(0, m_HighRfIfCorrection);
                    }
                }
                else
                {
                    if (m_ReceiverApis != null && m_RfIfCorrection != null)
                    {
                        // The old filters are removed before any re-add so that a correction is
                        // never loaded twice.
                        m_ReceiverApis[0].RemoveFlatnessCorrection(0, m_LowRfIfCorrection);
                        m_ReceiverApis[1].RemoveFlatnessCorrection(0, m_HighRfIfCorrection);

                        if (m_correctionValid)
                        {
                            m_ReceiverApis[0].AddFlatnessCorrection(0, m_LowRfIfCorrection);
                            m_ReceiverApis[1].AddFlatnessCorrection(0, m_HighRfIfCorrection);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Generates the correction array.
        /// Override called GenerateCompensation with a different signature and fixes up the filter array.
        /// </summary>
        /// <param name="freq"></param>
        /// <param name="freqPoints"></param>
        /// <param name="corrections"></param>
        /// <returns>True, if success</returns>
        public override bool GenerateCompensation(double freq, ArraySegment<double> freqPoints, ArrayList corrections)
        {
            // remove the current flatness corrections if any...
            m_ReceiverApis[0].RemoveFlatnessCorrection(0, m_LowRfIfCorrection);
            m_ReceiverApis[1].RemoveFlatnessCorrection(0, m_HighRfIfCorrection);

            // The state is marked invalid first, so a failed calculation leaves the hardware with
            // no correction and CompensationState does not re-add one.
            m_correctionValid = false;
            bool ret = CalculateCompensation(freq, freqPoints, corrections, m_RfIfCorrection);

            if (ret)
            {
                // ONLY SELECT STANDARD WAY.
                // Assume filter bw is the same as the freq point spacing        
                // what is the delay offset from the nominal position
                // I think it is -DeltaFrequency/DeltaX
                // --- This is the cabNCO - NCO controls
                // note how it is measured:
                //   1.  measure phase of the filter with one api
                //   2.  delta freq is -(measured phase)/(2*pi)
                double deltaX = freqPoints.Array[freqPoints.Offset + 1] - freqPoints.Array[freqPoints.Offset];
                double offset = 0;
                if (deltaX != 0) // divide by 0 safety
                {
                    // The offset is the NCO delta in units of frequency-point spacing. It shifts
                    // where each receiver's window starts in the shared correction.
                    offset = m_LowNcoControl.DeltaFrequency / deltaX;
                }
                FillInCorrectionArray(m_LowRfIfCorrection, m_RfIfCorrection, offset);

                if (deltaX != 0) // divide by 0 safety
                {
                    offset = m_HighNcoControl.DeltaFrequency / deltaX;
                }
                FillInCorrectionArray(m_HighRfIfCorrection, m_RfIfCorrection, offset);

                m_correctionValid = true;
                m_ReceiverApis[0].AddFlatnessCorrection(0, m_LowRfIfCorrection);
                m_ReceiverApis[1].AddFlatnessCorrection(0, m_HighRfIfCorrection);
            }

            return ret;
        }

        /// <summary>
        /// CorrspondingReceiver Compensation Arrays Fill In
        /// The minimum number of points for either filter is 91, and the max is 191.
        /// The RF-IF filter has to be equal or greater than either of the dif filters.
        /// This method assumes that the m_RfIfCorrection is simply longer.
        /// 
        /// In Short: TRUNCATES RF-IF Filter to Dif sweep points.  
        /// </summary>
        /// <param name="difCorrection"></param>
        /// <param name="rfCorrection"></param>
        /// <param name="offset"></param>
        private void FillInCorrectionArray(double[] difCorrection, double[] rfCorrection, double offset)
        {
            // Splits the offset into a whole index and a fraction. For example, 2.25 gives index 2
            // with 0.25 of the step to the next value.
            int zeroIndex = (int)Math.Floor(offset);
            double fraction = offset - zeroIndex;

            // re-position the starting index so that the correction
            // filter is in the middle of the correction array
            zeroIndex += (rfCorrection.Length - difCorrection.Length) / 2;

            // interpolate between neighboring correction values
            for (int i = 0; i < difCorrection.Length; i++)
            {
                // Reads from the centered window shifted by the offset. A large offset can index
                // past the ends of rfCorrection.
                difCorrection[i] = rfCorrection[zeroIndex + i];

                // Fractions under 1e-6 are treated as zero, which also avoids reading the element
                // after the window end.
                if (fraction > 1e-6)
                {
                    difCorrection[i] += (rfCorrection[zeroIndex + i + 1] - rfCorrection[zeroIndex + i]) * fraction;
                }
            }
        }

        #endregion

    }
}
