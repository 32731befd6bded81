using Agilent.CommonBaseband.HWControl;
using Agilent.CommonBaseband.DspLib;

namespace HADS
{
    /// <summary>
    /// Holds the result of a chirp calibration, either as a step calibration
    /// result or as the raw result of a dual chirp calibration.
    /// </summary>
    public class ChirpCalResult
    {
        #region Data
        /// <summary>
        /// Only one of the two results is set, depending on the constructor; ResultType tells which
        /// one to read.
        /// </summary>
        private StepCalComplexResult m_ChirpResult;
        private Complex[] m_DualChirpRawResult;
        private CalResultType m_ResultType;
        #endregion

        #region Construction
        public ChirpCalResult(StepCalComplexResult resultIn)
        {
            m_ChirpResult = resultIn;
            m_ResultType = CalResultType.ChirpCal;
        }

        public ChirpCalResult(Complex[] resultIn)
        {
            m_DualChirpRawResult = resultIn;
            m_ResultType = CalResultType.DualChirpCal;
        }
        #endregion

        #region Properties
        public StepCalComplexResult ChirpResult
        {
            get { return m_ChirpResult; }
        }

        public Complex[] DualChirpRawResult
        {
            get { return m_DualChirpRawResult; }
        }

        public CalResultType ResultType
        {
            get { return m_ResultType; }
        }
        #endregion

        /// <summary>
        /// Kind of calibration the result was produced by.
        /// </summary>
        public enum CalResultType
        {
            ChirpCal = 0,
            DualChirpCal = 1,
        }
    }
}
