using System;
using System.Linq;

using Agilent.SAPhysics;                // Logical HW
using Agilent.SAPhysics.DSPSignal;      // Source, Destination
using Agilent.Physics;                  // MessageLog

namespace HADS.SigAcq
{
	public class ToronadoIQCompensator : ToronadoCompensator
	{
		/// <summary>
		/// One generator per instance; it is seeded from the clock, so the filler values differ
		/// from run to run.
		/// </summary>
		private System.Random m_Randomizer = null;

		private const double i32FULLSCALE = 4294967296.0;

		private const int sm_MinimumIQDatum = 16; // per VuSa compensation

		public ToronadoIQCompensator()
			: base()
		{
			m_Randomizer = new System.Random();
		}

		public bool ScaleAndCopy(int[] source, int startOffset, int sourceCount, IQSignal destination, int destinationOffset, double externalScaling)
		{

			double iqscale = DeriveScaling(externalScaling);

			// mask off the extra resolution bit
			const int OldSigHubBit = 0x1;

			int i = 0;
			int previousI = 0;

			double[] destData = (double[])destination.Data.Buffer;
			int destOffset = destination.Data.Offset + destinationOffset;
			for (i = 0; i < sourceCount; i++)
			{
				// Clearing bit 0 makes every sample even before scaling, so 5 and 4 both become 4.
				int dat = source[i + startOffset] & ~OldSigHubBit;

				// remember the I sample of the current pair
				if ((i % 2) == 0)
				{
					previousI = dat;
				}

				// 0 is an acceptable I or Q sample
				// if this is a Q sample and the I sample is 0, we need some
				// varying amplitude for singular tone calibration
				if ((dat == 0) && ((i % 2) != 0) && (previousI == 0))
				{
					// set random IQ pair on non-zero value
					destData[(destOffset + i - 1)] = FindRandomMinimumAmplitude() * iqscale;
					destData[(destOffset + i)] = 0.0;
				}
				else
				{
					destData[(destOffset + i)] = ((dat) * iqscale);
				}
			}
			return true;
		}
		/// <summary>
		/// Result is linear amplitude per count: gain factor / IQ net gain / 2^32 /
		/// 10^(externalScaling/20). For example, externalScaling 20 dB divides the result by a
		/// further 10.
		/// </summary>
		public double DeriveScaling(double externalScaling)
		{

			double dF1 = 0.201313063;

			// for sample and hold, adjust back to sample and hold of the decimator
			int i = 0;
			ml_DecimatorSelect.Get(ref i);
			if (i == 1)
				dF1 *= 1.33137378;

			// correction for measured IF Path difference vs VuSA
			double dIFGain_offset = m_ToronadoDigitalIf.IQNetGainLinear;

			// update gain to account for various correction pathways
			double dResult_amplitude = dF1 / dIFGain_offset;

			// normalize to full scale number
			dResult_amplitude /= i32FULLSCALE;

			// scaling, if any, of external diode mixers

			double external_scaling_offset = Math.Pow(10.0, externalScaling / 20.0);
			dResult_amplitude /= external_scaling_offset;

			return dResult_amplitude;
		}

		public double DeriveADCScaling(double sigPathGain)
		{
			// convert from dB to linear
			double ifGain = Math.Pow(10.0, sigPathGain / 20.0);

			// convert from 0.1 counts/mV to normalized full scale
			return 0.1 / ifGain;
		}

		/// <summary>
		/// Returns a signed value whose magnitude lies between 8 and 24 counts.
		/// </summary>
		private double FindRandomMinimumAmplitude()
		{
			int iRandomSign = (m_Randomizer.Next(0, 2) == 0) ? -1 : 1;

			// Noise spans [-8, 8), so the magnitude lands in [8, 24) and is never zero.
			double dRandomNoise = (m_Randomizer.NextDouble() - 0.5D) * sm_MinimumIQDatum;

			// The sign is chosen independently of the noise and with even odds.
			return iRandomSign * (sm_MinimumIQDatum + dRandomNoise);
		}
	}
}
