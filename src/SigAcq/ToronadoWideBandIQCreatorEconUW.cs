using System;
using Agilent.Physics;
using Agilent.Physics.HardwareManager;
using Agilent.SAPhysics.DSPSignal;


namespace HADS.SigAcq
{
	/// <summary>
    /// Toronado wide band IQ acq creator for economy uwhich is based upon a back split block diagram configuration
    /// </summary>
	public class ToronadoWideBandIQCreatorEconUW: ToronadoWideBandIQCreator
	{
		/// <summary>
        /// Constructor
        /// </summary>
        public ToronadoWideBandIQCreatorEconUW() 
        {
            m_FrontEnd = null;
        }
		
	    /// <summary>
        /// Binds to the hardware components required by the acquisition type
        /// supported by this SignalCreator.
        /// </summary>
        /// <param name="hwMgr">the hardware manager</param>
        public override void Bind(HardwareManager hwMgr)
        {
            // Direct cast, so a front end of another type throws; it must be bound before the base
            // subscribes to calibration changes.
            m_FrontEnd = (EconomyUWaveSAFrontEndRev1)hwMgr.GetHardware("FrontEnd");

            // Base class Bind (does hardware lookups & subscribes to calfile changes)
            base.Bind(hwMgr);
        }

		/// <summary>
        /// Retrieve acquired ADC data and package it into the IQ format
        /// </summary>
        /// <param name="abortHandler">The signal that indicates that this operation has been cancelled.</param>
        /// <returns>true if successfully retrieved</returns>
        public override bool AutoRetrieval(AbortHandler abortHandler)
        {
            // Flips Q again after the base has already handled the spectral inversion flag, so in
            // the inverting bands the net sign of Q is reversed.
            bool retVal = base.AutoRetrieval(abortHandler);
            if (m_FrontEnd != null) {
                MixFreqBandRouteSelectEnum band = m_FrontEnd.MixFreqBandRoute;

                // Band 1 toko/economy UW mixer does not invert data
                // band 7 (UHF52 UW) also does not have an inverting mixer

                // Spectral inversion flag & econUw invert flag is opposite
                if (band != MixFreqBandRouteSelectEnum.RFBand0 && band != MixFreqBandRouteSelectEnum.UWBand1 && band != MixFreqBandRouteSelectEnum.UWBand7) {
                    double[] destBuff = (double[]) m_IQResult.Signal.Data.Buffer;
                    int destIndex = m_IQResult.Signal.Data.Offset;
                    // Runs even when the base failed or did not fill the buffer, flipping whatever
                    // data is present.
                    for (int idx = 0; idx < m_IQConfig.AcquisitionPoints * 2; idx+=2) {
						// only invert Q data (data is interleaved as | I | Q | I | Q |)
                        destBuff[destIndex+idx+1] = 0.0 - destBuff[destIndex+idx+1]; 
                    }
                }
            }
            return retVal;
        }
		
		
        #region members
        private EconomyUWaveSAFrontEndRev1 m_FrontEnd;
        #endregion
	}
}
