/*
 * Builds a frequency-domain flatness-correction filter for one decimation setting. Setup sizes the
 * buffers for fftSize+1 frequency points and clamps the decimation to 1..50. interpolateFreq fills
 * an even grid from 0 to half the decimated sample rate, and interpolateAmpl interpolates
 * calibration amplitudes onto that grid. ApplyWindowToFlatness turns those amplitudes into an
 * impulse response, limits it with a Blackman window of fftFilterMSize taps and transforms it back
 * into interpFlatnessVec. The steps must run in that order, since each reads arrays the previous
 * one filled.
 */
namespace HADS
{
	using System;
	using System.Diagnostics;
	using System.Linq;
	using System.IO;
	using System.Collections.Generic;

	using Agilent.Common.MemoryManager;
	using Agilent.Physics;
	using Agilent.Physics.ConfigurationControl;
	using Agilent.Physics.Drivers;
	using Agilent.Physics.Factories;
	using Agilent.Physics.HardwareManager;
	using Agilent.Physics.NativeInterfaces;
	using Agilent.Physics.Logging;
	using Agilent.Physics.RIMData.TableUtils;
	using Agilent.SA.BackusDsp;
	using Agilent.SAPhysics.AlignData;
	using Agilent.SAPhysics.AlignData.CalData;
	using Agilent.SAPhysics.AlignData.CalFiles;
	using Agilent.SAPhysics.Drivers.FpXml;
	using Agilent.SAPhysics.Drivers.RimData;
	using Agilent.SAPhysics.Interfaces;
	using Agilent.SAPhysics.Samurai.SpectrumAnalyzer;
    using Agilent.SAPhysics.RfModel;
	using Agilent.SAPhysics.ThermalCorrection;

	using Keysight.SAPhysics.Interfaces.Data;
    using Keysight.SAPhysics.Interfaces.Interfaces;
    using Keysight.SAPhysics.Interfaces.Samurai.SpectrumAnalyzer;

	/// Flatness correction of MMRX input digitizer
	public class MMRXInputFilterData
	{
        /// <summary>
        /// Half the real FFT length; the filter works on 2*fftSize time samples.
        /// </summary>
        public int            fftSize;
        /// <summary>
        /// Width in taps of the Blackman window that limits the impulse response.
        /// </summary>
        public int            fftFilterMSize;
		/// <summary>
		/// Final filter spectrum after ApplyWindowToFlatness, from the real DFT of 2*fftSize
		/// windowed samples.
		/// </summary>
		public DspVector      interpFlatnessVec;

		/// <summary>
		/// Interleaved real/imaginary floats, 2*(fftSize+1) long.
		/// </summary>
		private ArraySegmentEx<float>  m_interpFlatnessbuffer;
		private int                    m_interpNumPts;
		/// <summary>
		/// Clamped to 1..50 by Setup.
		/// </summary>
		private int                    m_decimation;

		/// <summary>
		/// Evenly spaced frequency grid and the interpolated amplitudes on it; both hold
		/// m_interpNumPts values.
		/// </summary>
		private ArraySegmentEx<double> m_interpolatedFlatnessFreq;
		private ArraySegmentEx<double> m_interpolatedFlatnessAmpl;
		/// <summary>
		/// Default rate in Hz; MMRXInputFlatData overwrites it through the property before calling
		/// Setup.
		/// </summary>
		private double m_MMRXInput_SAMPLING_RATE = 625000; //Hz

		public MMRXInputFilterData(int fftSize, int fftFilterMSize, int dec) { Setup(fftSize, fftFilterMSize, dec); }

		public double MMRXInput_SAMPLING_RATE {
			get { return m_MMRXInput_SAMPLING_RATE; }
            set { m_MMRXInput_SAMPLING_RATE = value; }
		}

		/// <summary>
		/// Can be called again on the same object; segments are reused when their capacity
		/// suffices. Example: dec 0 becomes 1 and dec 60 becomes 50.
		/// </summary>
		public void Setup(int FftSize, int FftFilterMSize, int dec) {
			fftSize = FftSize;
			fftFilterMSize = FftFilterMSize;

			m_interpNumPts = fftSize + 1;

			if (dec <= 0) {
				m_decimation = 1;
			}
			else if (dec > 50) {
				m_decimation = 50;
			}
			else {
				m_decimation = dec;
			}
			if (m_interpolatedFlatnessFreq == null || m_interpolatedFlatnessFreq.MaxLength < m_interpNumPts) {
				m_interpolatedFlatnessFreq = Agilent.Physics.MemoryManager.GetSegmentDouble(m_interpNumPts);
			}
			else
			{
				m_interpolatedFlatnessFreq.Resize(m_interpNumPts);
			}

			if (m_interpolatedFlatnessAmpl == null ||m_interpolatedFlatnessAmpl.MaxLength < m_interpNumPts) {
				m_interpolatedFlatnessAmpl = Agilent.Physics.MemoryManager.GetSegmentDouble(m_interpNumPts);
			}
			else
			{
				m_interpolatedFlatnessAmpl.Resize(m_interpNumPts);
			}
			if (interpFlatnessVec == null) {
				interpFlatnessVec = new DspVector();
			}

			if (m_interpFlatnessbuffer == null || m_interpFlatnessbuffer.MaxLength < m_interpNumPts * 2) {
				m_interpFlatnessbuffer = Agilent.Physics.MemoryManager.GetSegmentFloat(m_interpNumPts * 2);
			}
			else
			{
				m_interpFlatnessbuffer.Resize(m_interpNumPts * 2);
			}
		}

		/// This function calculates the output buffer size after applying filter with M/2 delay and does M size extension of the buffer
		public int FlatnessExtendedNumPoints(int numPts) {

			// Returns M plus the smallest whole number of steps of (2*fftSize - M) that reaches
			// numPts + M. Example: fftSize 8192, M 1000, numPts 20000 gives a = 21000 and step
			// 15384, so c goes 1000, 16384, 31768 and the method returns 31768. A numPts of zero
			// or less returns M.
			var a = numPts + fftFilterMSize;
			var b = fftSize * 2 - fftFilterMSize;
			var c = fftFilterMSize;
			var d = 0;
			while (c < a) {
				d++;
				c += b;
			}
			return c;
		}

		public void ApplyWindowToFlatness() {
            
			var m = fftFilterMSize;
			var n = fftSize * 2;
			var pts = m_interpNumPts;

			// Resize gives a local array of exactly two floats per frequency point.
			var Buffer = m_interpFlatnessbuffer.InnerArray();
			System.Array.Resize(ref Buffer, pts * 2);
			var xOffset = 0;

			// set imaginary point to zero and real point to calculated flatness
			for (var i = 0; i < pts; i++) {
				// With zero phase, the inverse transform yields a real impulse response centred on
				// index 0 that wraps around the ends.
				Buffer[(xOffset + i) * 2] = (float) m_interpolatedFlatnessAmpl[i];
				Buffer[(xOffset + i) * 2 + 1] = 0.0f;
			}

			interpFlatnessVec.SetData(Buffer);
			interpFlatnessVec.IsComplex=true;
			interpFlatnessVec.Points = pts;
			// Bin spacing: with the default rate and decimation 1, 312500 Hz / 8192 is about 38.15
			// Hz.
			interpFlatnessVec.Delta = (m_MMRXInput_SAMPLING_RATE / 2 / m_decimation) / (pts - 1);
			interpFlatnessVec.Inplace_InverseRealDFT(false);

			// need to copy so that we don't stomp garbage data
			System.Array.Copy(interpFlatnessVec.Data, interpFlatnessVec.Offset, Buffer, 0, n);

            
			// With swap set, the window's nonzero middle is moved to both ends of the array,
			// matching the response that peaks at index 0. Only M taps around time zero are kept.
			var win = BlackmanWindow(m, n, true);
			for (var i = 0; i < n; i++) {
				Buffer[i] = Buffer[i] * (float)win[i];
			}

			interpFlatnessVec.SetData(Buffer);
			interpFlatnessVec.IsComplex=false;
			interpFlatnessVec.Points = n;
			// Transforms the windowed 2*fftSize samples back to the spectrum used by the filter.
			interpFlatnessVec.Inplace_RealDFT();
            
		}

		/// Interpolate digitized if freq's coarsely and irregularly spaced: //
		public void interpolateFreq() {
			// The grid runs from 0 to the decimated Nyquist frequency; for decimation 1 the step
			// is 312500/8192 Hz.
			var freqStart = 0.0;
			var freqRange = (m_MMRXInput_SAMPLING_RATE / 2 / m_decimation) - freqStart;
			var freqStep = freqRange / (m_interpNumPts - 1);

			for (var i = 0; i < m_interpNumPts; ++i)
			{
				m_interpolatedFlatnessFreq[i] = freqStart + i * freqStep;
			}
		}

		/// <summary>
		/// Call only after interpolateFreq. calNumPts must be at least 2, and flatnessFreq must
		/// rise strictly for the bracket search to work.
		/// </summary>
		public void interpolateAmpl(int calNumPts, double[] flatnessFreq, double[] flatnessAmpl) {
			var intPoints = 0;
			for (intPoints = 0; intPoints < m_interpNumPts; intPoints++)
			{
				var freqStep = m_interpolatedFlatnessFreq[intPoints];
				double ampoy;
				linearInterpolate(calNumPts, flatnessFreq, flatnessAmpl, freqStep, out ampoy);
				m_interpolatedFlatnessAmpl[intPoints] = ampoy;
			}
		}


		/// <summary>
		/// Finds the bracketing pair by binary search and blends the two amplitudes by distance.
		/// Given 0/100/200 Hz with amplitudes 1/2/4, x=150 gives 3. Outside the range it extends
		/// the first or last segment, so x=250 gives -1 + 6 = 5.
		/// </summary>
		private void linearInterpolate(int GivenPts, double[] freqXGiven, double[] ampYGiven, double freqPointX, out double ampInterpolatedY) {
			double[] givenPointsFreqX = freqXGiven;
			double[] givenPointsAmpY = ampYGiven;
			var totalPoints = GivenPts;
			var calHigh = 0;
			var calLow =  0;
			var calMid =  calHigh;
			calHigh = totalPoints - 1;
			calLow = 0;
			double deltaX, deltaA, deltaB;
			if ((freqPointX >= givenPointsFreqX[0]) && (freqPointX <= givenPointsFreqX[GivenPts - 1])) {
				while ((calHigh - calLow) > 1) {
					calMid = ((calHigh + calLow) >> 1);
					if (givenPointsFreqX[calMid] > freqPointX) {
						calHigh = calMid;
					}
					else {
						calLow = calMid;
					}
				}

				deltaX = givenPointsFreqX[calHigh] - givenPointsFreqX[calLow];
				deltaB = (givenPointsFreqX[calHigh] - freqPointX) / deltaX;
				deltaA = (freqPointX - givenPointsFreqX[calLow]) / deltaX;
				ampInterpolatedY = (deltaB * givenPointsAmpY[calLow]) + (deltaA * givenPointsAmpY[calHigh]);
			}
			else if (freqPointX < givenPointsFreqX[0]) {
				calHigh = 1;
				calLow = calHigh - 1;
				deltaX = givenPointsFreqX[calHigh] - givenPointsFreqX[calLow];
				deltaB = (givenPointsFreqX[calHigh] - freqPointX) / deltaX;
				deltaA = (freqPointX - givenPointsFreqX[calLow]) / deltaX;
				ampInterpolatedY = (deltaB * givenPointsAmpY[calLow]) + (deltaA * givenPointsAmpY[calHigh]);
			}
			else {
				calHigh = totalPoints - 1;
				calLow = calHigh - 1;
				deltaX = givenPointsFreqX[calHigh] - givenPointsFreqX[calLow];
				deltaB = (givenPointsFreqX[calHigh] - freqPointX) / deltaX;
				deltaA = (freqPointX - givenPointsFreqX[calLow]) / deltaX;
				ampInterpolatedY = (deltaB * givenPointsAmpY[calLow]) + (deltaA * givenPointsAmpY[calHigh]);
			}
		}

		/// <summary>
		/// Places a size-point Blackman window in the middle of a zeroed array of length points,
		/// then swaps the halves when swap is set. For length 16384 and size 1000, the nonzero span
		/// 7692..8691 moves to 0..499 and 15884..16383. The array returned is the inner array of a
		/// memory-manager segment.
		/// </summary>
		private double[] BlackmanWindow(int size, int length, bool swap) {
			var win = Agilent.Physics.MemoryManager.GetSegmentDouble(length);

            var a0 = 0.42;
			var a1 = 0.50;
			var a2 = 0.08;
            
			win.Resize(length);
			var buf = win.InnerArray();
	        double x;

			var xPts = 0;
			for (var i = 0; i < length; ++i) {
				if (i < (length / 2 - size / 2) || i >= (length / 2 + size / 2)) {
					buf[i] = 0.0;
				}
				else {
					x = xPts / (double) (size - 1);
					buf[i] = a0 - a1 * System.Math.Cos(2 * Math.PI * x) + a2 * System.Math.Cos(4 * Math.PI * x);

					xPts++;
				}
			}

			if (swap) {
				for (var i = 0; i < length / 2; ++i) {
					var x1 = buf[i];
					buf[i] = buf[(length / 2) + i];
					buf[(length / 2) + i] = x1;
				}
			}
			return buf;
		}

		/// <summary>
		/// Forward sweep and back-substitution of the cubic-spline tridiagonal system. A freqPointX
		/// above 1e30 gives a zero second derivative at the start; otherwise it is the start slope.
		/// ampInterpolatedY plays the same role at the end. After the final loop, u holds a value
		/// for each of the GivenPts points, and y2 holds the intermediate terms.
		/// </summary>
		private void generateFirstSecondDerivative(int GivenPts, List<double> freqXGiven, List<double> ampYGiven, double freqPointX, double ampInterpolatedY) {
			var size = (GivenPts - 1);
			const double half = 0.5;
			const double I3 = 3.0;
			double p, sig;
			double qN, unV;
			List<double> y2;
			var y2List = new List<double>(size);
			var uList = new List<double>(GivenPts);

			var givenPointsFreqX = freqXGiven;
			var givenPointsAmpY = ampYGiven;
            // for cubic spline interpolation, we have to extend the sample given points by one point. This
            // leads to the spline interpolated function have a continuous first and second derivation 
            // respectively. 

			y2 = y2List;
			var u = uList;
			if (freqPointX > 1.0e+30) {
				u.AddRange( Enumerable.Repeat(0.0, GivenPts));
				y2.AddRange(Enumerable.Repeat(0.0, size));
			}
			else {
				u.AddRange( Enumerable.Repeat(-half, GivenPts));
				var inInField =
					(I3 / (givenPointsFreqX[1] - givenPointsFreqX[0])) * ((givenPointsAmpY[1] - givenPointsAmpY[0]) /
					(givenPointsFreqX[1] - givenPointsFreqX[0]) - freqPointX);

				y2.AddRange(Enumerable.Repeat(inInField, size));
			}

			// ############# Start of solving the tridiagonal Matrix #########

			for (var i = 1; i < size; i++) {
				sig = (givenPointsFreqX[i] - givenPointsFreqX[i - 1]) / (givenPointsFreqX[i + 1] - givenPointsFreqX[i - 1]);

				p = sig * u[i - 1] + 2.0;
				u[i] = (sig - 1.0) / p;
				y2[i] = (givenPointsAmpY[i + 1] - givenPointsAmpY[i]) / (givenPointsFreqX[i + 1] - givenPointsFreqX[i]) -
				        (givenPointsAmpY[i] - givenPointsAmpY[i - 1]) / (givenPointsFreqX[i] - givenPointsFreqX[i - 1]);
				y2[i] = ((6 * y2[i]) / (givenPointsFreqX[i + 1] - givenPointsFreqX[i - 1]) - sig * y2[i - 1]) / p;
			}

			if (ampInterpolatedY > 1.0e+30) {
				qN = unV = 0.0;
			}
			else {
				qN = half;
				unV = (I3 / (givenPointsFreqX[GivenPts - 1] - givenPointsFreqX[GivenPts - 2])) *
				      (ampInterpolatedY - (givenPointsAmpY[GivenPts - 1] - givenPointsAmpY[GivenPts - 2]) /
				       (givenPointsFreqX[GivenPts - 1] - givenPointsFreqX[GivenPts - 2]));
			}

			u[size] = (unV - qN * y2[size - 1]) / ((qN * u[size - 1]) + 1.0);
			for (var i = size - 1; i >= 0; --i) {
				u[i] = u[i] * u[i + 1] + y2[i];
			}
		}

		/// <summary>
		/// Brackets x the same way linearInterpolate does. Inside the range it adds a cubic term
		/// scaled by deltaX squared over 6 to the linear blend; outside it extrapolates linearly
		/// from the end segment.
		/// </summary>
		private void cSplineInterpolate(int GivenPts, List<double> freqXGiven, List<double> ampYGiven, double freqX, out double ampInterpolatedY) {
			var givenPointsFreqX = freqXGiven;
			var givenPointsAmpY = ampYGiven;
			var totalPoints = GivenPts;
			var calHigh = 0;
			var calLow = 0;
			var calMid = calHigh;
			calHigh = totalPoints - 1;
			calLow = 0;
			double deltaX, deltaA, deltaB;
			if ((freqX >= givenPointsFreqX[0]) && (freqX <= givenPointsFreqX[GivenPts - 1])) {
				while ((calHigh - calLow) > 1) {
					calMid = ((calHigh + calLow) >> 1);
					if (givenPointsFreqX[calMid] > freqX) {
						calHigh = calMid;
					}
					else {
						calLow = calMid;
					}
				}

				deltaX = givenPointsFreqX[calHigh] - givenPointsFreqX[calLow];
				deltaB = (givenPointsFreqX[calHigh] - freqX)/deltaX;
				deltaA = (freqX - givenPointsFreqX[calLow])/deltaX;
				ampInterpolatedY = (deltaB*givenPointsAmpY[calLow]) + (deltaA*givenPointsAmpY[calHigh]) +
				                   ((deltaB*deltaB*deltaB - deltaB)*givenPointsFreqX[calLow] +
				                    (deltaA*deltaA*deltaA - deltaA)*givenPointsFreqX[calHigh])*(deltaX*deltaX)/6.0;
				return;
			}

			if (freqX < givenPointsFreqX[0]) {
				calHigh = 1;
			}
			else {
				calHigh = totalPoints - 1;
			}
			calLow = calHigh - 1;
			deltaX = givenPointsFreqX[calHigh] - givenPointsFreqX[calLow];
			deltaB = (givenPointsFreqX[calHigh] - freqX)/deltaX;
			deltaA = (freqX - givenPointsFreqX[calLow])/deltaX;
			ampInterpolatedY = (deltaB*givenPointsAmpY[calLow]) + (deltaA*givenPointsAmpY[calHigh]);
		}

		/// <summary>
		/// Debug dump: one value per line, and only access-denied errors are caught.
		/// </summary>
		private static void WriteMMRXInputResultToFile(Array results, string fname) {
			try {
				fname = "C:\\Temp\\" + fname;
				using (var filereclevel = new StreamWriter(fname)) {
					for (var iPoints = 0; iPoints < results.Length; iPoints++) {
						filereclevel.WriteLine(results.GetValue(iPoints));
					}
				}
			}
			catch (System.UnauthorizedAccessException) {
				PhysicsTrace.Trace(TraceEventType.Error,
				                   string.Format("Unable to access file to print delay: {0}",
				                                 fname));
			}
		}

		/// <summary>
		/// Range variant: writes count values starting at offset.
		/// </summary>
		private static void WriteMMRXInputResultToFile(Array results, int offset, int count, string fname) {
			try {
				fname = "C:\\Temp\\" + fname;
				using (var filereclevel = new StreamWriter(fname)) {
					for (var iPoints = 0; iPoints < count; iPoints++) {
						filereclevel.WriteLine(results.GetValue(offset + iPoints));
					}
				}
			}
			catch (System.UnauthorizedAccessException) {
				PhysicsTrace.Trace(TraceEventType.Error,
				                   string.Format("Unable to access file to print delay: {0}",
				                                 fname));
			}
		}
	}
}
