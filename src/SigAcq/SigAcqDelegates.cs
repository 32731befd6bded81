using Agilent.SAPhysics.DSPSignal;
using static Agilent.CommonBaseband.HWControl.IFCalibration;
using System;
using Agilent.Physics.NativeWrapper;

using ResultType = HADS.SigAcq.ResultType;
using CalibrationFilterType = Agilent.CommonBaseband.HWControl.IFCalibration.CalibrationFilterType;

namespace HADS.SigAcq
{
    /// <summary>
    /// Called with the index of the current acquisition and the number completed so far. The int it
    /// returns goes back to the caller.
    /// </summary>
    public delegate int DataAvailableDelegate(int currentAcq, int completedAcq, SacqListSeqResult result);
    public delegate void AcquisitionCompleteDelegate(int currentAcq, SacqListSeqResult result);

    /// <summary>
    /// Struct containing all the data needed to calculate interleaved spurs for dual channel calibration.
    /// </summary>
    public struct FeldsparWBDIFDualIQCompensatorInfo
    {
        public IDataBuffer firstChannel;
        public IDataBuffer secondChannel;
        public Int64 sampleCount;
        public double sampleRate;
        public int referenceBin; // Reference bin for compensator generation also as the frequency for the "calculating" tone (the one that spurs are calculated for).
        public Double phaseDeltaCountFactor;
        public Int64[] sampleOffsets;
        public double[] frequencyOffsets; // Frequency offsets for all the interleaving spurs. Frequency shift from the calculating tone.
        public double[] residualDelay; // Delay in one channel to the previos channel (channel n at -n) 
        public CalibrationFilterType currentFilter; // IF filter path IQ cal where done
        public bool invertSpectrum; // has spectrum been inverted
        public double LOPhaseDifference; // Local Oscillator phase difference between the two boards, needed for HW A/D measurments.
        public double FilterDelayAdjust;  // Delay to be subtracted from all cross-channel correlation delays marked into compensator.
        public Int32[] PackingDelays; // Delays introduced in swAlgnRoutingtable by clusters are stored with all other similar compensator values used in spur generation.
        public FeldsparWBDIFDualIFCompensatorLOAlignInfo alignLoInfo; // Struct that contains all the data need for LO spur generation.
        /// <summary>
        /// Index 0 is the A/D configuration acquisition, and the remaining indexes are the
        /// interleaving-spur acquisitions.
        /// </summary>
        public Int64[] AcquisitionPoints; // 0 config A/D acq, 1-(n-1) config Interleaving Spur acq

    }

    public delegate void FireWaitingToArmTriggerDelegate(object sender, EventArgs args);

    /// <summary>
    /// Callback to perform UAR gate control; that is, arming/disarming (or perhaps
    /// single stepping, trigger/capture/transfer) the UAR gate.
    /// </summary>
    /// <param name="abortHandler">
    /// The object that provides an avenue whereby asynchronous aborts may be initated.
    /// </param>
    public delegate void GateControlDelegate(Agilent.Physics.AbortHandler abortHandler);

    /// <summary>
    /// Due to the PowerAcq's requirement for zero per-point ram, and hence raw histogram counts,
    /// we need to enhance our per-point storage space for histogram methods. The current solution
    /// is to add a second histogram data format to the 2074H's complex encoding scheme. Since the
    /// encoding scheme uses odd values for complex "imaginary" values, the scheme is flexible enough
    /// to allow for another use, as long as the change is accounted for in all applications working
    /// natively with the Ram2074H.
    /// </summary>
    public enum HistogramEncodingType
    {
        /// <summary>
        /// The values are implicit, so Normal = 0 and Packed = 1.
        /// </summary>
        Normal,  // 0-255 valid range, odd values appended with Imag Bit
        Packed  // 0-65535 valid range, odd values appended with Imag Bit, as well as second odd value bit: "Encoding
                // Conflict Bit" (0xfe01)
    }

    /// <summary>
    /// Possible POC Data types for Levels/Peakness.
    ///
    ///  if proper value (from getinfo) is changed:
    ///  1) please update the HADS.SigAcq.POCDataInformation enum
    /// </summary>
    public enum PAACalDataInformationEnum
    {
        Frequency = 0,
        FrequencyBand = 1,
        DACValue = 2,
        PreampOn_30dB = 3,
        PreampOff_0dB = 4,
        PreampOff_2dB = 5,
        PreampOff_4dB = 6,
        PreampOff_6dB = 7,
        PreampOff_8dB = 8,
        PreampOff_10dB = 9,
        PreampOff_12dB = 10,
        PreampOff_14dB = 11,
        PreampOff_16dB = 12,
        PreampOff_18dB = 13,
        PreampOff_20dB = 14,
        PreampOff_22dB = 15,
        PreampOff_24dB = 16,
        PreampOff_26dB = 17,
        PreampOff_28dB = 18,
        PreampOff_30dB = 19,
        PreampOff_32dB = 20,
        PreampOff_34dB = 21,
        PreampOff_36dB = 22,
        PreampOff_38dB = 23,
        PreampOff_40dB = 24,
        PreampOff_42dB = 25,
        PreampOff_44dB = 26,
        PreampOff_46dB = 27,
        PreampOff_48dB = 28,
        PreampOff_50dB = 29,
        PreampOff_52dB = 30,
        PreampOff_54dB = 31,
        PreampOff_56dB = 32,
        PreampOff_58dB = 33,
        PreampOff_60dB = 34,
        PreampOff_62dB = 35,
        PreampOff_64dB = 36,
        PreampOff_66dB = 37,
        PreampOff_68dB = 38,
        PreampOff_70dB = 39,
        /// <summary>
        /// ElementCount must stay last. It is implicit (40) and follows the highest level.
        /// </summary>
        ElementCount
    };

    /// <summary>
    /// Enum used To identify the desired result type requested from an Acquisition (or a line combination).
    /// Set as the ResultType DesiredResultType property of the SigAcqRequestHolder.
    /// </summary>
    public enum ResultType
    {
        /// <summary>
        /// A manually configured histogram, requiring a lower and upper limit setting.
        /// </summary>
        Histogram,
        /// <summary>
        /// An internal upper and lower limited histogram, using the incoming data to determine limits based on closeness
        /// to expected peaks.
        /// </summary>
        HistogramAutoMode,
        /// <summary>
        /// A histogram with overflow counts returned, contiains data returned from both IF and Hmus lines
        /// </summary>
        OverflowHistogram,
        /// <summary>
        /// A histogram with overflow counts automatically determined (as with HistogramAutoMode), returned from both IF
        /// and Hmus lines
        /// </summary>
        OverflowHistogramAutoMode,
        /// <summary>
        /// Spectral (square) shaped measurement results.
        /// </summary>
        Spectrum,
        /// <summary>
        /// Spectrum, with motif size automatically determined - requires setting the input filter, center frequency,
        /// span and resolutionBandwidth ONLY, motif size is determined from the corresponding table
        /// </summary>
        SpectrumAutoMode,
        /// <summary>
        /// Spectrogram (a samples x motif size array of real measurement data), requires an AhsSigChannelCfg packed with
        /// corresponding channel info to be set into the SigAcqRequestHolder's AhsSigChannelCfg property.
        /// </summary>
        Spectrogram,
        /// <summary>
        /// Power Vs. Time - A linear array of power (mWatt) values across a specified time range and input filter. 
        /// </summary>
        PowerVsTime
    }

    /// <param name="incDataSegment">
    /// The number of the data segment we're in the process of updating the destination buffer
    /// with.
    /// </param>
    /// <param name="newIncrementalBuckets">
    /// The number of incremental buckets the update thread filled in this segment.
    /// </param>
    /// <param name="retCode">
    /// This figures into the indicated status that we are sending back.
    /// </param>
    public delegate void UpdateIntervalDelegate(int incDataSegment, int
												    newIncrementalBuckets, SacqReturnCODE retCode);

    /// <summary>
    /// Used to designate how to produce the copy.
    /// </summary>
    public enum SacqCopyType
    {
        /// <summary>
        /// Prevents both a shallow copy on the signal buffer and a shallow copy on the methods result.
        /// It will then mark the copied POC for deep deletion. The main purpose for this method mode is
        /// POC deletion.
        /// </summary>
        Deep,
        /// <summary>
        /// Allows shallow copies on both the signal buffer and methods result, marks the copied POC for
        /// shallow deleteion.
        /// </summary>
        Shallow,
        /// <summary>
        /// performs a single copy from the current POC only, allowting shallow copies if applicable with the attached
        /// signal buffer and methods result. Shallow deletion is set on the new copy.
        /// </summary>
        ShallowNoSignal
    };
}
