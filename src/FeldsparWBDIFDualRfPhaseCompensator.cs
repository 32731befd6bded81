/*
 * Splits one RF phase correction across two receivers, one for the low mixer path and one for the
 * high mixer path. Each path gets the shared phase curve shifted by its own NCO delta frequency
 * before it is loaded. Bind resolves the receiver list and both NCO controls. The RfPhase setter
 * builds the two shifted arrays and adds them only while CompensationState is true.
 * CompensationState and Invalidate add or remove the arrays later, guarded by
 * m_ValidCorrectionData, which records whether the arrays hold data from the last non-empty set.
 */
using System;
using System.Collections.Generic;

using Agilent.Physics;                      // CompensatorAttribute
using Agilent.CommonBaseband.HWControl;     // CompensatorTypeAttributeType
using Agilent.SAPhysics.BackusDsp;          // BusManager

namespace HADS
{
    // RF Phase
    // this compensator is used for compatibility between analyzers with and without phase amplitude control (pac)
    // the expectation is manual alignment control will be disabled with this compensator
    public class FeldsparWBDIFDualRfPhaseCompensator : FeldsparRfPhaseCompensator
    {
        /// <summary>
        /// Filled by ReBind in reversed order. Index 0 carries the low path correction and index 1
        /// the high path, so the list needs at least two entries.
        /// </summary>
        private List<ReceiverApiWrapper> m_ReceiverApis = null;
        private Aif255NCOControl m_LowNcoControl = null;
        private Aif255NCOControl m_HighNcoControl = null;
        private double[] m_LowRfPhase;
        private double[] m_HighRfPhase;

        public FeldsparWBDIFDualRfPhaseCompensator()
        {
            m_ValidCorrectionData = false;
        }

        public override bool CompensationState
        {
            get { return m_CompensationState; }
            set
            {
                m_CompensationState = value;
                if (m_CompensationState == true)
                {
                    // apply the correction
                    if (m_ReceiverApis != null && m_ValidCorrectionData == true)
                    {
                        m_ReceiverApis[0].RemovePhaseCorrection(0, m_LowRfPhase);
                        m_ReceiverApis[0].AddPhaseCorrection(0, m_LowRfPhase);
                        m_ReceiverApis[1].RemovePhaseCorrection(0, m_HighRfPhase);
                        m_ReceiverApis[1].AddPhaseCorrection(0, m_HighRfPhase);
                    }
                }
                else
                {
                    // remove the correction
                    if (m_ReceiverApis != null && m_ValidCorrectionData == true)
                    {
                        m_ReceiverApis[0].RemovePhaseCorrection(0, m_LowRfPhase);
                        m_ReceiverApis[1].RemovePhaseCorrection(0, m_HighRfPhase);
                    }
                }
            }
        }

        public override ArraySegment<double> RfPhase
        {
            get
            {
                // no need to implement
                return new ArraySegment<double>();
            }

            set
            {
                // The previous arrays are removed before the value is inspected, so even an empty
                // value leaves both receivers without this phase correction.
                m_ReceiverApis[0].RemovePhaseCorrection(0, m_LowRfPhase);
                m_ReceiverApis[1].RemovePhaseCorrection(0, m_HighRfPhase);
                if (value.Count == 0) // if we're setting it to empty
                {
                    m_ValidCorrectionData = false;
                    return;
                }
                // Each buffer is sized to twice its receiver's CorrectionFilterSize. It is
                // reallocated only when that size changes.
                if (m_LowRfPhase == null || m_LowRfPhase.Length != m_ReceiverApis[0].CorrectionFilterSize * 2)
                {
                    m_LowRfPhase = new double[m_ReceiverApis[0].CorrectionFilterSize * 2];
                }
                if (m_HighRfPhase == null || m_HighRfPhase.Length != m_ReceiverApis[1].CorrectionFilterSize * 2)
                {
                    m_HighRfPhase = new double[m_ReceiverApis[1].CorrectionFilterSize * 2];
                }

                // Holds the bandwidth of one bin of the incoming curve. For example, if GetBw
                // returns 400e6 and value has 400 points, each bin spans 1e6 Hz, so an NCO delta
                // of 2.5e6 gives a realOffset of 2.5 bins.
                double samplesPerBin = GetBw() / value.Count;
                double realOffset = m_LowNcoControl.DeltaFrequency / samplesPerBin;
                FillInPhaseArray(m_LowRfPhase, value, realOffset);
                realOffset = m_HighNcoControl.DeltaFrequency / samplesPerBin;
                FillInPhaseArray(m_HighRfPhase, value, realOffset);

                // Lets later CompensationState changes add or remove these arrays.
                m_ValidCorrectionData = true;
                
                // this is not compatible with PA where the RF phase has no compensation state bool
                if (m_CompensationState == true) 
                {
                    // When compensation is off, the arrays are kept and only added once
                    // CompensationState is set true.
                    m_ReceiverApis[0].AddPhaseCorrection(0, m_LowRfPhase);
                    m_ReceiverApis[1].AddPhaseCorrection(0, m_HighRfPhase);
                }
            }
        }

        public override void Bind(HardwareManager hwMgr)
        {
            // The receivers are looked up first. The NCO controls are fetched by name; a control
            // of another type becomes null through the as cast.
            ReBind(hwMgr);

            m_LowNcoControl = hwMgr.GetHardware("Aif255LowMixerNCOControl") as Aif255NCOControl;
            m_HighNcoControl = hwMgr.GetHardware("Aif255HighMixerNCOControl") as Aif255NCOControl;
        }

        public override bool ReBind(HardwareManager hwMgr)
        {
            m_ReceiverApis = hwMgr.GetHardwareList<ReceiverApiWrapper>(ReceiverApiName);
            // Reversing the manager's order puts the low path receiver at index 0 and the high
            // path receiver at index 1, as every indexed use in this class expects.
            m_ReceiverApis.Reverse();
            return false;
        }

        public override void Invalidate()
        {
            // Removes both arrays and clears the flag, so CompensationState changes have no effect
            // until RfPhase is set again.
            m_ReceiverApis[0].RemovePhaseCorrection(0, m_LowRfPhase);
            m_ReceiverApis[1].RemovePhaseCorrection(0, m_HighRfPhase);
            m_ValidCorrectionData = false;
        }

        private double GetBw()
        {
            double bw = 0;
            if (m_ReceiverApis != null && m_ReceiverApis[0].ReceiverApi != null)
            {
#pragma warning disable 612, 618
                // Bandwidth is taken as twice the first receiver's input sample rate.
                bw = m_ReceiverApis[0].ReceiverApi.Channels[0].InputSampleRate * 2;
#pragma warning restore 612, 618
            }
            return bw;
        }

        private void FillInPhaseArray(double[] difPhase, ArraySegment<double> rfPhase, double offset)
        {
            // an offset of 42.4 would mean we take the interpolation between the 42nd bin and the 43rd
            int integerOffset = (int)Math.Floor(offset);
            // Floor keeps the fraction in [0, 1) for negative offsets too. For example, -1.3 gives
            // integer -2 and fraction 0.7.
            double fractionalOffset = offset - (double)integerOffset;
            // Centres the shorter output inside the input. If rfPhase has 1200 bins and difPhase
            // 1024, 88 is added, so an integer offset of 42 makes difPhase[ii] start from rfPhase
            // bin 130 + ii.
            integerOffset += (rfPhase.Count - difPhase.Length) / 2; // add half the number of trimmed off bins to get to 0 IF
            for (int ii = 0; ii < difPhase.Length; ii++)
            {
                difPhase[ii] = rfPhase.Array[rfPhase.Offset + integerOffset + ii];
                // Fractions at or below 1e-6 count as zero, so the next bin is not read. Otherwise
                // the fraction of the step to the next bin is added by linear interpolation.
                if (fractionalOffset > 0.000001) // add in the offset
                {
                    difPhase[ii] += (rfPhase.Array[rfPhase.Offset + integerOffset + ii + 1] - rfPhase.Array[rfPhase.Offset + integerOffset + ii]) * fractionalOffset;
                }
            }
        }
    }
}
