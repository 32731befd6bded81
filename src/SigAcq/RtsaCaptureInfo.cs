/*
 * Holds the metadata for one real-time capture: where its spectrogram and PvT slices sit in the
 * capture buffer, how many lie past each range as spill-over, and the FFT, detector, scaling,
 * timing and frequency-bin settings in effect when they were captured. It has no logic; each
 * property reads or writes its own backing field. RtsaCaptureRange builds one spectrum or PvT
 * range from it, and RtsaCaptureSection attaches it to the slices it describes, with a null
 * instance marking slices that have none.
 */
using System;

namespace HADS.SigAcq {
	public class RtsaCaptureInfo {
		/// <summary>
		/// Members are bit values, so Spectrogram | PvT (0x3) marks a capture holding both kinds
		/// and Off (0) marks one holding neither.
		/// </summary>
		[Flags]
		public enum CaptureBufferMode : int {
			Off = 0x0,
			Spectrogram = 0x1,
			PvT = 0x2
		}

		private bool m_AverageDetector;
		private double m_AmplitudeOffset;
		private double m_AverageScale;
		/// <summary>
		/// RtsaCaptureRange combines first slice and count into an inclusive last slice: first 50
		/// with 10 slices gives last 59. The PvT pair works the same way.
		/// </summary>
		long m_FirstSpectrogramSlice;
		long m_NumSpectrogramSlices;
		uint m_FFTOverlapPoints;
		double m_SamplePeriod;
		uint m_FFTsPerSlice;
		ulong m_FirstSliceTime;
		long m_FirstPvTSlice;
		long m_NumPvTSlices;
		double m_PvTGainCompensation;
		uint m_PvTSamplesPerBin;
		bool m_PvTAverageDetector;
		double m_PvTFirstSliceAverageScale;
		double m_PvTAverageScale;
		CaptureBufferMode m_BufferMode;
		int m_DisplayFrequencyBins;
		SliceTimeInfo m_TriggerTimes;
		bool m_IsDualAcquisition;
		int m_SingleDifFrequencyBins;
		int m_EdgeFrequencyBinsOffset;
		int m_CenterFrequencyBinsOffset;
		/// <summary>
		/// Slices past the last counted one; RtsaCaptureRange adds them only to EndingSlice, so
		/// first 50, 10 slices and a spill-over of 3 end at 62 while LastSlice stays 59.
		/// </summary>
		long m_SpectrogramSlicesSpillOver;
		long m_PvTSlicesSpillOver;

		public bool AverageDetector {
			get { return m_AverageDetector; }
			set { m_AverageDetector = value; }
		}
		public double AmplitudeOffset {
			get { return m_AmplitudeOffset; }
			set { m_AmplitudeOffset = value; }
		}
		public double AverageScale {
			get { return m_AverageScale; }
			set { m_AverageScale = value; }
		}
		public long FirstSpectrogramSlice {
			get { return m_FirstSpectrogramSlice; }
			set { m_FirstSpectrogramSlice = value; }
		}
		public long NumSpectrogramSlices {
			get { return m_NumSpectrogramSlices; }
			set { m_NumSpectrogramSlices = value; }
		}
		public long SpectrogramSlicesSpillOver {
			get { return m_SpectrogramSlicesSpillOver; }
			set { m_SpectrogramSlicesSpillOver = value; }
		}
		public long FirstPvTSlice {
			get { return m_FirstPvTSlice; }
			set { m_FirstPvTSlice = value; }
		}
		public long NumPvTSlices {
			get { return m_NumPvTSlices; }
			set { m_NumPvTSlices = value; }
		}
		public long PvTSlicesSpillOver {
			get { return m_PvTSlicesSpillOver; }
			set { m_PvTSlicesSpillOver = value; }
		}
		public uint FFTOverlapPoints {
			get { return m_FFTOverlapPoints; }
			set { m_FFTOverlapPoints = value; }
		}
		public double SamplePeriod {
			get { return m_SamplePeriod; }
			set { m_SamplePeriod = value; }
		}
		public uint FFTsPerSlice {
			get { return m_FFTsPerSlice; }
			set { m_FFTsPerSlice = value; }
		}
		public ulong FirstSliceTime {
			get { return m_FirstSliceTime; }
			set { m_FirstSliceTime = value; }
		}
		public double PvTGainCompensation {
			get { return m_PvTGainCompensation; }
			set { m_PvTGainCompensation = value; }
		}
		public uint PvTSamplesPerBin {
			get { return m_PvTSamplesPerBin; }
			set { m_PvTSamplesPerBin = value; }
		}
		public bool PvTAverageDetector {
			get { return m_PvTAverageDetector; }
			set { m_PvTAverageDetector = value; }
		}
		public double PvTAverageScale {
			get { return m_PvTAverageScale; }
			set { m_PvTAverageScale = value; }
		}
		public double PvTFirstSliceAverageScale {
			get { return m_PvTFirstSliceAverageScale; }
			set { m_PvTFirstSliceAverageScale = value; }
		}
		public CaptureBufferMode BufferMode {
			get { return m_BufferMode; }
			set { m_BufferMode = value; }
		}
		public int DisplayFrequencyBins {
			get { return m_DisplayFrequencyBins; }
			set { m_DisplayFrequencyBins = value; }
		}
		public SliceTimeInfo TriggerTimes {
			get { return m_TriggerTimes; }
			set { m_TriggerTimes = value; }
		}
		public bool IsDualAcquisition {
			get { return m_IsDualAcquisition; }
			set { m_IsDualAcquisition = value; }
		}
		public int SingleDifFrequencyBins {
			get { return m_SingleDifFrequencyBins; }
			set { m_SingleDifFrequencyBins = value; }
		}
		public int EdgeFrequencyBinsOffset {
			get { return m_EdgeFrequencyBinsOffset; }
			set { m_EdgeFrequencyBinsOffset = value; }
		}
		public int CenterFrequencyBinsOffset {
			get { return m_CenterFrequencyBinsOffset; }
			set { m_CenterFrequencyBinsOffset = value; }
		}

	}
}
