namespace HADS
{
    /// <summary>
    /// Settings of the MMRX input digitizer shared by its signal route and its compensators.
    /// </summary>
    public static class MMRXInputDigitizer
    {
        /// <summary>
        /// Gain range of the digitizer input. The values 0 to 4 are written to the gain control
        /// latch and index the per-range cal tables (cal rows 1 to 5). X1atten15dB, the range the
        /// signal route starts in, is the lowest-gain range Gain0.
        /// </summary>
        public enum GainRangeSetting
        {
            Gain0 = 0,
            Gain1 = 1,
            Gain2 = 2,
            Gain3 = 3,
            Gain4 = 4,
            X1atten15dB = Gain0,
        }

        /// <summary>
        /// What the digitizer input acquires: the external signal or the calibrator.
        /// </summary>
        public enum MMRXInputMode
        {
            MMRXInput_External,
            MMRXInput_Calibration,
        }
    }
}
