/*
 * Works out the overload DAC setting for the RF preselector: for a single frequency inside either
 * of two low-frequency regions it uses an alternate DAC per input port, and otherwise it uses an
 * interpolated per-band value. It then scales that value for the temperature change since overload
 * adjustment. Bind hooks two cal files so that their row changes update the four alternate DAC
 * fields. Init reads the region stop frequencies from a third cal file and must run before any
 * calculation. Results are clamped to 0..0x3FF.
 */
using System;
using Agilent.Physics;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.AlignData.Loaders;

namespace HADS
{
    public class RFPreselOverloadRev1 : RFPreselOverload
	{
        /// <summary>
        /// The alternate DACs hold 0x3FF until a row-changed event from a cal file overwrites them.
        /// </summary>
        private double m_Rf1AlternateOverloadDac150kHz;
        private double m_Rf1AlternateOverloadDac30MHz;
        private double m_Rf2AlternateOverloadDac150kHz;
        private double m_Rf2AlternateOverloadDac30MHz;

        /// <summary>
        /// These are the upper bounds of the two alternate regions, set by Init. While they are 0,
        /// no start frequency of 150 kHz or 30 MHz and up can satisfy the range checks, so the
        /// alternate DACs are never chosen.
        /// </summary>
        private double m_BandStopFreq150kHz;
        private double m_BandStopFreq30MHz;

        public RFPreselOverloadRev1()
        {
            m_Rf1AlternateOverloadDac150kHz = 0x3FF;
            m_Rf1AlternateOverloadDac30MHz = 0x3FF;
            m_Rf2AlternateOverloadDac150kHz = 0x3FF;
            m_Rf2AlternateOverloadDac30MHz = 0x3FF;
        }

        /// <summary>
        /// The handlers are attached only when the cal file returned is a BasicCalFile; otherwise
        /// the matching alternate DACs keep their constructor value.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            object obj = Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("RFPreselRf1AlternateOverloadDAC");
            BasicCalFile basicCalFile = obj as BasicCalFile;
            if (basicCalFile != null)
            {
                basicCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RFPreselRf1AlternateOverloadDACRowChanged);
            }
            obj = Agilent.SAPhysics.AlignData.AlignDataFactory.Instance.GetCalFile("RFPreselRf2AlternateOverloadDAC");
            basicCalFile = obj as BasicCalFile;
            if (basicCalFile != null)
            {
                basicCalFile.ItemChanged += new BasicCalFile.ItemChangedEventHandler(RFPreselRf2AlternateOverloadDACRowChanged);
            }
        }
        public override void Init()
        {
            // The stop frequencies are read from entries 4 and 25 of this cal file. If the file is
            // not a BasicCalFile, Init throws instead of leaving the bounds at 0.
            BasicCalFile calDLoop = AlignDataFactory.Instance.GetCalFile("LO_DLoopNarrowIFBandBreaksWithPS") as BasicCalFile;
            if (calDLoop != null)
            {
                m_BandStopFreq150kHz = calDLoop[4];
                m_BandStopFreq30MHz = calDLoop[25];
            }
            else
                throw new Exception("RFPreselOverloadRev1::Init(): Failed to load StopFreq from LO_DLoopNarrowIFBandBreaksWithPS");

        }
        public override int CalculatedOverloadDacValueWithTempCoeff(RFPresel_BandLockEnum band, double startFrequency, double stopFrequency, InputPortSelectEnum rfPort, double rbw, RFPresel_BandLockEnum bandlock)
        {
            double m_DeltaTempFromOverloadCal = 0;
            double storedTemp;
            double m_OverloadDac = 0x3FF;
            double m_TempSlope = 0;
            // Equal start and stop means a single measured frequency, which can use a region DAC
            // or interpolation at that frequency. A sweep instead calls the interpolation with
            // frequency 0 and the flag false.
            if (startFrequency == stopFrequency)
            {
                // For example, 1 MHz with a 10 kHz RBW in RFOPTLO takes the 150 kHz DAC if 1e6
                // does not exceed m_BandStopFreq150kHz. With an RBW of 2 kHz or less it falls
                // through to interpolation. The 30 MHz region also needs an RBW above 20 kHz and
                // the RFULLO band.
                if ((startFrequency >= 150e3) && (startFrequency <= m_BandStopFreq150kHz) && (rbw > 2e3) && (band == RFPresel_BandLockEnum.RFOPTLO))
                { // signal is within the 150kHz band
                    m_OverloadDac = (rfPort == InputPortSelectEnum.RFInput2) ? m_Rf2AlternateOverloadDac150kHz : m_Rf1AlternateOverloadDac150kHz; // use the 150kHz specific overload DAC
                }
                else if ((startFrequency >= 30e6) && (startFrequency <= m_BandStopFreq30MHz) && (rbw > 20e3) && (band == RFPresel_BandLockEnum.RFULLO))
                { // signal is within the 30MHz band
                    m_OverloadDac = (rfPort == InputPortSelectEnum.RFInput2) ? m_Rf2AlternateOverloadDac30MHz : m_Rf1AlternateOverloadDac30MHz; // use the 30MHz overload DAC
                }
                else //signal startFreq is in normal band under test; use interpolated value.
                    m_OverloadDac = (double)GetInterpolatedOverloadDAC(band, startFrequency, true, rfPort, 0x3FF);
            }
            else
            {
                m_OverloadDac = (double)GetInterpolatedOverloadDAC(band, 0, false, rfPort, 0x3FF);
            }

            // The stored adjustment temperature is picked by whether the band's enum name contains
            // "Radiated" or "Conducted". RF2 falls back to RF1 temperatures when its data is not
            // valid. A band whose name has neither word gets the rounded DAC with no temperature
            // correction.
            string bandName = band.ToString();
            if (bandName.Contains("Radiated") && (rfPort == InputPortSelectEnum.RFInput1))
            {
                storedTemp = m_Rf1RadiatedTempAtTimeOfOverloadAdjustmentInDegC;
            }
            else if (bandName.Contains("Radiated") && (rfPort == InputPortSelectEnum.RFInput2) && m_Rf2OverloadDataValid)
            {
                storedTemp = m_Rf2RadiatedTempAtTimeOfOverloadAdjustmentInDegC;
            }
            else if (bandName.Contains("Radiated") && (rfPort == InputPortSelectEnum.RFInput2) && !m_Rf2OverloadDataValid)  //fall back to rf1 data.
            {
                storedTemp = m_Rf1RadiatedTempAtTimeOfOverloadAdjustmentInDegC;
            }
            else if (bandName.Contains("Conducted") && (rfPort == InputPortSelectEnum.RFInput1))
            {
                storedTemp = m_Rf1ConductedTempAtTimeOfOverloadAdjustmentInDegC;
            }
            else if (bandName.Contains("Conducted") && (rfPort == InputPortSelectEnum.RFInput2) && m_Rf2OverloadDataValid)
            {
                storedTemp = m_Rf2ConductedTempAtTimeOfOverloadAdjustmentInDegC;
            }
            else if (bandName.Contains("Conducted") && (rfPort == InputPortSelectEnum.RFInput2) && !m_Rf2OverloadDataValid)  //fall back to rf1 data.
            {
                storedTemp = m_Rf1ConductedTempAtTimeOfOverloadAdjustmentInDegC;
            }
            else //we don't know the type of port - return uncorrected value
                return (int)Math.Round(m_OverloadDac);

            if ((rfPort == InputPortSelectEnum.RFInput2) && m_Rf2OverloadDataValid)
            {
                // The slope table is indexed by the band's enum name; a band without an entry
                // reads a slope of 0, so its DAC is returned uncorrected.
                m_TempSlope = Convert.ToDouble(m_Rf2RFPreselOverloadTempSlopeHt[bandName]);
            }
            else // RF1 or there's no RF2 data
            {
                m_TempSlope = Convert.ToDouble(m_Rf1RFPreselOverloadTempSlopeHt[bandName]);
            }

            // difference between the current temperature and the temperature at overload adjustment, units are degree C
            m_DeltaTempFromOverloadCal = m_currentTemperature - storedTemp;
            double correctionFactor = m_DeltaTempFromOverloadCal * m_TempSlope;
            // The correction is a power of ten. For example, a current temperature of 35, a stored
            // temperature of 25 and a slope of -0.01 give -0.1, so a DAC of 500 becomes round(500
            // × 0.794) = 397.
            int correctedValue = (int)Math.Round(m_OverloadDac * Math.Pow(10.0, correctionFactor));
            // The scaled value can leave the DAC range when the temperature difference or slope is
            // large, so it is clamped to 0..0x3FF.
            if (correctedValue > 0x3FF) { correctedValue = 0x3FF; }
            else if (correctedValue < 0) { correctedValue = 0; }
            return correctedValue;
        }

        /// <summary>
        /// Row 1 updates the 150 kHz region DAC and row 2 the 30 MHz one; changes to any other row
        /// are ignored.
        /// </summary>
        private void RFPreselRf1AlternateOverloadDACRowChanged(object sender, CalFileChangedEventArgs e)
        {
            if (e.Index == 1)
                m_Rf1AlternateOverloadDac150kHz = e.Value;
            else if (e.Index == 2)
                m_Rf1AlternateOverloadDac30MHz = e.Value;
        }
        private void RFPreselRf2AlternateOverloadDACRowChanged (object sender, CalFileChangedEventArgs e)
        {
            if (e.Index == 1)
                m_Rf2AlternateOverloadDac150kHz = e.Value;
            else if (e.Index == 2)
                m_Rf2AlternateOverloadDac30MHz = e.Value;
        }
    }
}
