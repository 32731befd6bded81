using System;

namespace HADS.SigAcq
{
   /// <summary>
    /// Generic class for CapturePlaybackResults used by receive
    /// and transmit code for deep memory restore.
    /// </summary>
    public class CapturePlaybackResults
    {
        /// <summary>
        /// Number of samples read from deep memory during a restore.
        /// </summary>
        private Int64 m_SamplesRead;

        /// <summary>
        /// Set when the restored data went over range.
        /// </summary>
        private bool m_OverRange;
        /// <summary>
        /// Default constructor
        /// </summary>
        public CapturePlaybackResults()
        {
            m_SamplesRead = 0;
            m_OverRange = false;
        }
        /// <summary>
        /// Return a Int64 containing number of reads (samples) read from the deep memory
        /// </summary>
        public Int64 SamplesRead
        {
            get { return m_SamplesRead; }
            set { m_SamplesRead = value; }
        }

                /// <summary>
        /// get and set method to indicate if the restore was overrange
        /// </summary>
        public bool OverRange
        {
            get { return m_OverRange; }
            set { m_OverRange = value; }
        }
    }
}
