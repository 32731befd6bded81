/*
 * Splits one combined RF flatness curve into two per-DIF correction curves and applies them to two
 * receiver objects. Bind gets the receiver list, reversed into low-then-high order, and the low
 * and high mixer NCO controls. The RfFlatness setter then cuts each DIF's window out of the curve
 * at that DIF's NCO frequency offset and installs the results when compensation is on.
 * CompensationState, RfFlatness and Invalidate share m_LowRfFlatness, m_HighRfFlatness and
 * m_ValidCorrectionData, and each path removes both curves from both receivers before adding any.
 */
using System;
using System.Collections.Generic;
using Agilent.CommonBaseband.Parameters;
using Agilent.CommonBaseband.HWControl;
using Agilent.Physics.HardwareManager;
using Agilent.CommonBaseband.DspLib;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.CommonBaseband.Parameters.Misc;
using Keysight.Physics.InterModulePort;
using Keysight.SAPhysics.Interfaces30.Microwave.RFConverter;

namespace HADS
{
	public class FeldsparWBDIFDualRfFreqRespCompensator : FeldsparRfFreqRespCompensator
	{
        private List<ReceiverApiWrapper> m_ReceiverApis;
        private Aif255NCOControl m_LowNcoControl;
        private Aif255NCOControl m_HighNcoControl;
		private double[] m_LowRfFlatness;
		private double[] m_HighRfFlatness;
        private double m_StoredLowOffset;
        private double m_StoredHighOffset;
        private double m_IFStep;

        /// <summary>
        /// True when SpectralInversion is off; then the low-band curve goes to receiver index 1 and
        /// the high-band curve to index 0.
        /// </summary>
        protected bool FlipDIFs
        {
            get { return !SpectralInversion; }
        }

        public override bool CompensationState
        {
            get
            {
                return m_CompensationState;
            }
            set
            {
                // spectral sensitive order of the DIFs
                int lowDifIndex, highDifIndex;
                if (FlipDIFs)
                {
                    lowDifIndex = 1;
                    highDifIndex = 0;
                }
                else
                {
                    lowDifIndex = 0;
                    highDifIndex = 1;
                }

                // The new state is stored even when nothing is applied, so a later RfFlatness
                // assignment still honours it.
                m_CompensationState = value;
				if (m_CompensationState)
				{
					if (m_ReceiverApi != null && m_ValidCorrectionData)
					{
                        // Both curves come off both receivers first, so re-enabling does not add a
                        // curve twice and a change of FlipDIFs leaves no curve on the other
                        // receiver.
                        m_ReceiverApis[lowDifIndex].RemoveFlatnessCorrection(0, m_LowRfFlatness);	// remove it first
                        m_ReceiverApis[lowDifIndex].RemoveFlatnessCorrection(0, m_HighRfFlatness);	// remove it first
                        m_ReceiverApis[lowDifIndex].AddFlatnessCorrection(0, m_LowRfFlatness);
                        m_ReceiverApis[highDifIndex].RemoveFlatnessCorrection(0, m_LowRfFlatness);	// remove it first
                        m_ReceiverApis[highDifIndex].RemoveFlatnessCorrection(0, m_HighRfFlatness);	// remove it first
                        m_ReceiverApis[highDifIndex].AddFlatnessCorrection(0, m_HighRfFlatness);
					}
				}
				else
				{
					if (m_ReceiverApi != null && m_ValidCorrectionData)
                    {
                        m_ReceiverApis[lowDifIndex].RemoveFlatnessCorrection(0, m_LowRfFlatness);
                        m_ReceiverApis[lowDifIndex].RemoveFlatnessCorrection(0, m_HighRfFlatness);
                        m_ReceiverApis[highDifIndex].RemoveFlatnessCorrection(0, m_LowRfFlatness);
                        m_ReceiverApis[highDifIndex].RemoveFlatnessCorrection(0, m_HighRfFlatness);
					}
				}
			}
		}

		public override ArraySegment<double> RfFlatness
		{
			get
			{
				// The combined curve is not kept; reading returns an empty segment with Count 0.
				return new ArraySegment<double>();
			}
			set
			{
                // spectral sensitive order of the DIFs
                int lowDifIndex, highDifIndex;
                if (FlipDIFs)
                {
                    lowDifIndex = 1;
                    highDifIndex = 0;
                }
                else
                {
                    lowDifIndex = 0;
                    highDifIndex = 1;
                }

                // Old curves come off both receivers before anything else, so an empty value
                // leaves no correction applied.
                m_ReceiverApis[lowDifIndex].RemoveFlatnessCorrection(0, m_LowRfFlatness);	// remove the old data
                m_ReceiverApis[lowDifIndex].RemoveFlatnessCorrection(0, m_HighRfFlatness);	 // remove the old data
                m_ReceiverApis[highDifIndex].RemoveFlatnessCorrection(0, m_LowRfFlatness);	  // remove the old data
                m_ReceiverApis[highDifIndex].RemoveFlatnessCorrection(0, m_HighRfFlatness); 
				// An empty curve marks the data invalid, and CompensationState then skips the
				// receivers until a non-empty curve arrives.
				if (value.Count == 0)
				{
					m_ValidCorrectionData = false;
					return; 
                }
                // Each per-DIF array holds twice the receiver's CorrectionFilterSize points and is
                // reallocated only when that size changes; otherwise it is overwritten in place
                // after its removal above.
                if (m_LowRfFlatness == null || m_LowRfFlatness.Length != m_ReceiverApis[lowDifIndex].CorrectionFilterSize*2)
				{
                    m_LowRfFlatness = new double[m_ReceiverApis[lowDifIndex].CorrectionFilterSize * 2];
				}
                if (m_HighRfFlatness == null || m_HighRfFlatness.Length != m_ReceiverApis[highDifIndex].CorrectionFilterSize * 2)
				{
                    m_HighRfFlatness = new double[m_ReceiverApis[highDifIndex].CorrectionFilterSize * 2];
				}

                // figure out where the DIFs are in the combined flatness curve
                double ifStep = GetBw() / value.Count;

                // ifStep is the frequency spacing of the combined curve: with GetBw() at 200e6 and
                // 1000 points it is 200e3, so a low NCO DeltaFrequency of -20e6 gives an offset of
                // -100 points.
                double desiredOffset = m_LowNcoControl.DeltaFrequency / ifStep;
                // Offsets and step are kept only for the LowOffset, HighOffset and IFStep readers.
                m_StoredLowOffset = desiredOffset;
                m_IFStep = ifStep;
                FillInFlatnessArray(m_LowRfFlatness, value, desiredOffset);
                desiredOffset = m_HighNcoControl.DeltaFrequency / ifStep;
                m_StoredHighOffset = desiredOffset;
                FillInFlatnessArray(m_HighRfFlatness, value, desiredOffset);
				m_ValidCorrectionData = true;

				// Curves are installed only when compensation is on; otherwise they wait for
				// CompensationState to be set true.
				if (m_CompensationState)
				{
                    m_ReceiverApis[lowDifIndex].AddFlatnessCorrection(0, m_LowRfFlatness);
                    m_ReceiverApis[highDifIndex].AddFlatnessCorrection(0, m_HighRfFlatness);
				}

			}
		}

        public double HighOffset
        {
            get { return m_StoredHighOffset; }
        }

        public double LowOffset
        {
            get { return m_StoredLowOffset; }
        }

        /// <summary>
        /// Returns the internal array, not a copy; it is null until RfFlatness has been given a
        /// non-empty curve.
        /// </summary>
        public double[] LowFlatness
        {
            get { return m_LowRfFlatness;  }
        }
        public double[] HighFlatness
        {
            get { return m_HighRfFlatness; }
        }

        public double IFStep
        {
            get { return m_IFStep; }
        }

		public override void Bind(HardwareManager hwMgr)
		{
			// The NCO lookups use as, so a control of another type leaves its field null.
			m_ReceiverApis = hwMgr.GetHardwareList<ReceiverApiWrapper>(ReceiverApiName);
            m_ReceiverApis.Reverse();       // need to be in the same order as our other DIF HW objects (Low then High)
            m_LowNcoControl = hwMgr.GetHardware("Aif255LowMixerNCOControl") as Aif255NCOControl;
            m_HighNcoControl = hwMgr.GetHardware("Aif255HighMixerNCOControl") as Aif255NCOControl;
		}

        /// <summary>
        /// Refreshes only the receiver list, applying the same reversal as Bind; NCO controls and
        /// stored curves are kept, and it always returns false.
        /// </summary>
        public override bool ReBind(HardwareManager hwMgr)
        {
            m_ReceiverApis = hwMgr.GetHardwareList<ReceiverApiWrapper>(ReceiverApiName);
            m_ReceiverApis.Reverse();
            return false;
        }

		public override void Invalidate()
		{
            // Fixed indexes 0 and 1 suffice because both curves are removed from both receivers
            // whatever FlipDIFs says; the arrays stay, but nothing is reapplied until RfFlatness
            // is set again.
            m_ReceiverApis[0].RemoveFlatnessCorrection(0, m_LowRfFlatness);	// remove the old data
            m_ReceiverApis[0].RemoveFlatnessCorrection(0, m_HighRfFlatness);	 // remove the old data
            m_ReceiverApis[1].RemoveFlatnessCorrection(0, m_LowRfFlatness);	  // remove the old data
            m_ReceiverApis[1].RemoveFlatnessCorrection(0, m_HighRfFlatness);	 // remove the old data
			m_ValidCorrectionData = false;
		}

		public override double GetBw()
		{
			double bw = 0.0;
            if (m_ReceiverApis != null && m_ReceiverApis[0].ReceiverApi != null)
            {
                // Twice the first receiver's channel-0 input sample rate, e.g. 100e6 gives 200e6;
                // 0 before Bind or without a receiver API.
                bw = m_ReceiverApis[0].ReceiverApi.Channels[0].InputSampleRate * 2;
			}
			return bw;
		}
		public override uint GetFilterSize()
		{
			uint filterSize = 0;
            // Sum over all bound receivers, e.g. two receivers of 256 give 512.
            for (int difIndex = 0; difIndex < m_ReceiverApis.Count; difIndex++)
            {
                filterSize += (uint)m_ReceiverApis[difIndex].CorrectionFilterSize;
            }
			return filterSize;
		}

        /// <summary>
        /// Copies a window of difFlatness.Length points from rfFlatness, centred on the curve
        /// middle and shifted by offset points, with linear interpolation for the fractional part.
        /// Example: Count 1000, Length 512 and offset -99.6 give iOffset -100 + 244 = 144 and
        /// rOffset 0.4, so point i is a[144+i] + 0.4 * (a[145+i] - a[144+i]). The window, plus one
        /// more point when rOffset is used, must lie within the segment's data.
        /// </summary>
        private void FillInFlatnessArray(double[] difFlatness, ArraySegment<double> rfFlatness, double offset)
        {
            int iOffset = (int)Math.Floor(offset);
            double rOffset = offset - iOffset;
            iOffset += (rfFlatness.Count - difFlatness.Length) / 2;
            for (int i = 0; i < difFlatness.Length; i++)
            {
                difFlatness[i] = rfFlatness.Array[rfFlatness.Offset + iOffset + i];
                // Fractions at or below 1e-6 count as whole, which also avoids reading the point
                // past the window.
                if (rOffset > 0.000001)
                {
                    difFlatness[i] += (rfFlatness.Array[rfFlatness.Offset + iOffset + i + 1] -
                        rfFlatness.Array[rfFlatness.Offset + iOffset + i]) * rOffset;
                }
            }
        }
	}
}
