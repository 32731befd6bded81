using System;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using HADS.AifSignalRouteEnums;


namespace HADS
{
    /// <summary>
    /// Gain compensator that accounts for the ADC dither level
    /// </summary>
    public class SAGainCompensatorEnhanced : SAGainCompensator
    {
        #region Variables

        /// <summary>
        /// These dither levels in dB come from the DitherLevel cal file rows and stay 0 until those
        /// rows arrive.
        /// </summary>
        private double    m_DitherLevelFullScaleFractionInDB;
        private double    m_DitherLevelHighFullScaleFractionInDB;

        #endregion Variables

        /// <summary>
        /// Constructor
        /// </summary>
        public SAGainCompensatorEnhanced()
            : base()
        {
        }

        #region Properties

        /// <summary>
        /// Dither level full scale DB.
        /// </summary>
        public virtual double DitherLevelFullScaleFractionInDB
        {
            get
            {
                return m_DitherLevelFullScaleFractionInDB;
            }
        }

        /// <summary>
        /// Dither level high full scale DB.
        /// </summary>
        public virtual double DitherLevelHighFullScaleFractionInDB
        {
            get
            {
                return m_DitherLevelHighFullScaleFractionInDB;
            }
        }

        #endregion Properties

        /// <summary>
        /// Bind
        /// </summary>
        /// <param name="hwMgr"></param>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            BasicCalFile dcal = AlignDataFactory.Instance.GetCalFile("DitherLevel") as BasicCalFile;
            if (dcal != null)
            {
                // The handler subscribes so that later cal file loads update the dither levels.
                // Each Bind call adds another subscription.
                dcal.ItemChanged +=new BasicCalFile.ItemChangedEventHandler(DitherLevelRowChanged);
            }
        }

        /// <summary>
        /// Get Variable if fixed.
        /// This is when preamp is ON due to BandPass filter Gain is variable. 
        /// Variable gain is done through AIF. SO this is the AIF gain part.
        /// </summary>
        /// <returns></returns>
        public override double GetIFGainInDB()
        {
            double gain = 0;
            if (m_AifSignalRoute == null)
                return gain;
            if (m_AifSignalRoute.StepGain == StepGainSelectEnum.StepGainEnabled)
                gain += MeasuredAifStepGainValueInDB;

            // Without compensation only the fixed reference attenuation counts. With it, the
            // system gain and the measured attenuation at the current setting are used instead.
            if (!CompensationState)
            {
                gain -= ReferenceAifAttenValueInDB;
            }
            else
            {
                gain += CurrentSystemGainInDB;
                gain -= GetMeasuredAifAttenValueInDB((int)m_AifSignalRoute.AifVarAttenInDB);
            }

            // The dither penalty depends on the dither mode. Any other mode adds nothing.
            if (m_AifSignalRoute.AifDitherMode == ADCDitherMode.NarrowBand)
            {
                gain += DitherLevelFullScaleFractionInDB;
            }
            else if (m_AifSignalRoute.AifDitherMode == ADCDitherMode.WideBand)
            {
                gain += DitherLevelHighFullScaleFractionInDB;
            }
            
            return gain;
        }
        /// <summary>
        /// Prelim Linearity change: DitherRowChanged - Methods that updates the correction values upon loading
        /// of cal files.
        /// </summary>
        private void DitherLevelRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int rowIndex = e.Index;

            // Rows 0 and 1 carry no dither data.
            if (rowIndex <= 1)
            {
                return;
            }

            double ditherLevel = e.Value;
            // The row holds a fraction of full scale, and this converts the remaining fraction to
            // dB as a negative value. For example, 0.1 gives 20·log10(0.9), about -0.92 dB. A
            // value of 1 or more gives -Infinity or NaN.
            ditherLevel        = 20 * Math.Log10(1 - ditherLevel );

            switch (rowIndex)
            {
                case 2: // Dither Level Full Scale Fraction
                    m_DitherLevelFullScaleFractionInDB = ditherLevel;
                    break;
                case 3: // Dither Level High Full Scale Fraction
                    m_DitherLevelHighFullScaleFractionInDB = ditherLevel;
                    break;

            }
        }
    }
}
