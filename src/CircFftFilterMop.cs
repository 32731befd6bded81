/*
 * Filters a signal in place by overlap-save circular convolution with a filter that is already in
 * the frequency domain. Operate sizes two static float buffers to one FFT block and walks the
 * signal in blocks that overlap by twice the tail length. While one block is transformed,
 * multiplied by the filter and inverse-transformed through the spec's work vector, the next block
 * is loaded into the other buffer. Only the middle of each filtered block, without a tail at
 * either end, is written back over the signal. Cleanup clears both shared static buffers on every
 * return path of Operate.
 */
namespace HADS
{
	using System.Diagnostics;
	using Agilent.Common.MemoryManager;
	using Agilent.Physics.Logging;
	using Agilent.SA.BackusDsp;

	public class CircFftFilterMop {
		// Fast circular convolution alternates between two buffers,
		// same size as the filter. This saves time and memory.
		private static ArraySegmentEx<float> m_compensationbuffer1;
		private static ArraySegmentEx<float> m_compensationbuffer2;

		/// <summary>
		/// Caller-owned settings reused across calls; pWorkVec is created on first use and kept,
		/// and tailLength defaults to 1.
		/// </summary>
		public class Spec
		{
			// Settings:
			public DspVector pWorkVec ;
			public int       tailLength;
		
			public Spec() {
				tailLength = 1;
			}
		}

		/// <summary>
		/// filVec must hold the filter spectrum in filSize points. A real signal is cut into blocks
		/// of (filSize-1)*2 samples, the real-DFT length that yields filSize bins. A complex signal
		/// uses filSize*2 floats, which is filSize interleaved complex points. For example, filSize
		/// 8193 and a real signal give 16384-sample blocks.
		/// </summary>
		public static void Operate(Spec spec, DspVector filVec, DspVector sigVec) {
			var tL      = spec.tailLength;
			var tL2     = 2 * tL;
			var sigSize = sigVec.Points;
			var sigCmplx   = sigVec.IsComplex;
			var filSize = filVec.Points;
			var filCmplx   = filVec.IsComplex;

			int fftLength;
			if (!sigCmplx)
			{
				fftLength = (filSize - 1) * 2;
			}
			else
			{
				fftLength = filSize * 2;
			}

			if (m_compensationbuffer1 == null || m_compensationbuffer1.MaxLength < fftLength) {
				m_compensationbuffer1 = Agilent.Physics.MemoryManager.GetSegmentFloat(fftLength);
			}
			else {
				m_compensationbuffer1.Resize(fftLength);
			}

			if (m_compensationbuffer2 == null||m_compensationbuffer2.MaxLength < fftLength) {
				m_compensationbuffer2 = Agilent.Physics.MemoryManager.GetSegmentFloat(fftLength);
			}
			else {
				m_compensationbuffer2.Resize(fftLength);
			}

			// result0 and result1 are the local arrays used below; Array.Resize makes each exactly
			// fftLength floats long.
			var result0 = m_compensationbuffer1.InnerArray();
			System.Array.Resize(ref result0, fftLength);
			var result1 = m_compensationbuffer2.InnerArray();
			System.Array.Resize(ref result1, fftLength);

			// A real filter vector is only logged; processing continues.
			if (!filCmplx)
			{
				PhysicsTrace.Trace(TraceEventType.Warning,
								 "MMR-X: MMRXInputDigitizerFreqRespCompensator.cs - CircFftFilterMop.Operate() - WARNING: filter vector is not complex!");
			}

			// If the two tails fill the whole block, nothing is left to output, so the signal is
			// returned untouched.
			if (tL2 >= filSize)
			{
				PhysicsTrace.Trace(TraceEventType.Warning,
				"MMR-X: MMRXInputDigitizerFreqRespCompensator.cs - CircFftFilterMop.Operate() - ERR exiting, overlapLength {0} >= filSize {1}",
				tL2, filSize);
				Cleanup();
				return;
			}

			if (spec.pWorkVec == null)
			{
				spec.pWorkVec = new DspVector();
			}
			spec.pWorkVec.IsComplex = true;
			spec.pWorkVec.Points = filSize;

			// Gives the same block length as fftLength, but from here on every length is counted
			// in floats.
			var fftLength2 = filSize;
			if (!sigCmplx)
			{
				fftLength2 = (filSize - 1) *2;
			}
			else
			{
				// Complex data is interleaved, so block, signal and tail lengths are counted in floats.
				fftLength2 = filSize * 2;
				sigSize *= 2;
				tL *= 2;
				tL2 *= 2;
			}

			var zerothFFTIndex = 0;                                    // 1st  index of the current FFT
			var lastFFTIndex =  zerothFFTIndex + fftLength2 - 1;       // last index of the current FFT
            // With a 16384-float block and tL 1, each pass outputs 16382 values, and the next
            // block starts 16382 floats later.
            var futureOutLength = fftLength2 - 2 * tL;                      // # points to merge on each iteration
			var currPass = 0;

			// Consistency guard on the block geometry; with the numbers above it compares 16382
			// with 32764 and passes.
			if (tL + futureOutLength - 1 >= 2 * (fftLength2 - tL2))
			{
				PhysicsTrace.Trace(TraceEventType.Warning,
				"MMR-X: MMRXInputDigitizerFreqRespCompensator.cs - CircFftFilterMop.Operate() - WARNING circfft NOGO: lastPlant {0}, futureInDex {1}",
				tL + futureOutLength - 1, 2 * (fftLength2 - tL2));
				Cleanup();
				return;
			}

			// Runs only while a whole block fits in the signal. A signal shorter than one block is
			// left unchanged, and samples past the last whole block are not filtered.
			while (lastFFTIndex < sigSize)               // main FFT-shifting loop
			{
				currPass++;
				// Odd passes work in result0 and even passes in result1.
				var currOut = (currPass %2) == 1;                              // true if storing to 0th buffer

				var workVec = spec.pWorkVec;
				var resultsArray = currOut ? result0 : result1;

			    var futureWriteIndex = zerothFFTIndex + (fftLength2 - tL2);                // index where results will be copied (only if necessary)
			    var futureLastFFTIndex = futureWriteIndex + fftLength2 - 1;                // last input index required for next
				
				// Only the first block is loaded here; every later block was prefetched by the
				// pass before it.
				if (currPass == 1) {
					System.Array.Copy(
						sigVec.Data,
						sigVec.Offset + zerothFFTIndex,
						result0,
						0,
						fftLength2);
				}

                //Store next copy
				workVec.SetData(resultsArray);

				// The next block begins tL floats before the end of the region this pass writes
				// back. It must therefore be copied out of sigVec while still unfiltered, before
				// that write-back overwrites those samples.
				if (futureLastFFTIndex < sigSize)
				{
					if (currOut) {
						System.Array.Copy(
							sigVec.Data,
							sigVec.Offset + futureWriteIndex,
							result1,
							0,
							fftLength2);
					} else {
						System.Array.Copy(
							sigVec.Data,
							sigVec.Offset + futureWriteIndex,
							result0,
							0,
							fftLength2);
					}
				}

				/* the FFT -> filter -> IFFT */
				if (sigCmplx)
				{
					workVec.Inplace_FFT(DirectionType.Forward);

					workVec.Binary_Multiply(workVec, filVec);

					workVec.Inplace_FFT(DirectionType.Inverse);
				}
				else
				{
					// The real path resets the work vector to real with the full block length on
					// every pass, because the real DFT and its inverse depend on that shape.
					workVec.IsComplex = false;
					workVec.Points = (filSize - 1) * 2;
					workVec.Inplace_RealDFT();

					workVec.Binary_Multiply(workVec, filVec);

					workVec.Inplace_InverseRealDFT(false);
				}

				// Writes back only the middle futureOutLength values, skipping tL at each end of
				// the block where circular wrap-around affects the result.
				System.Array.Copy(workVec.Data,
					workVec.Offset + tL,
					sigVec.Data,
					sigVec.Offset + zerothFFTIndex + tL,
					futureOutLength);

				// Advances by block length minus both tails, so consecutive outputs join without
				// gaps.
				zerothFFTIndex += fftLength2 - tL2;              // setup for the next iteration (if necessary)
				lastFFTIndex = zerothFFTIndex + fftLength2 - 1;  // index of 1st input point of next iteration
			}
			Cleanup();
		}

		/// <summary>
		/// Returns both shared buffers to the memory manager; Operate calls it before every return.
		/// </summary>
		public static void Cleanup() {
			Agilent.Physics.MemoryManager.ClearSegment(m_compensationbuffer1);
			Agilent.Physics.MemoryManager.ClearSegment(m_compensationbuffer2);
		}

		#region private static void WriteMMRXInputResultToFile(Array results, string fname)
		/// <summary>
		/// Debug dump writing one value per line to a file in a fixed folder. Only access-denied
		/// errors are caught and logged; other I/O exceptions reach the caller.
		/// </summary>
		private static void WriteMMRXInputResultToFile(System.Array results, string fname) {
			try {
				fname = "C:\\Temp\\" + fname;
				using (var filereclevel = new System.IO.StreamWriter(fname)) {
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
		#endregion

		#region private static void WriteMMRXInputResultToFile(Array results, int offset, int count, string fname)
		/// <summary>
		/// Same dump as above, but limited to count values starting at offset.
		/// </summary>
		private static void WriteMMRXInputResultToFile(System.Array results, int offset, int count, string fname) {
			try {
				fname = "C:\\Temp\\" + fname;
				using (var filereclevel = new System.IO.StreamWriter(fname)) {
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
		#endregion
	}
}
