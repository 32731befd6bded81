/*
 * Works out the 0–1023 overload threshold DAC for a band, input port, span and resolution
 * bandwidth, then scales it for temperature. Bind hooks handlers to the overload, temperature and
 * alternate-DAC cal files, so the values the calculation reads are filled in as rows change; only
 * the two alternate-DAC handlers are defined here. Init must run before thresholds are computed,
 * because it loads the 150 kHz and 30 MHz band stop frequencies and throws if their cal file is
 * absent. MapPhysicsEnumToFilterBand turns a numeric band index into the band enum the calculation
 * takes.
 */
using System;
using Agilent.Physics;
using Agilent.Physics.Logging;
using Agilent.Physics.Timing;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.AlignData;

namespace HADS
{
    /// <summary>
    /// This class provides an interface for configuring RevA Preselector Overload hardware.
    /// </summary>
    public class RFPreselOverloadRev2 : RFPreselOverload

    {
        #region local variables
        // 150kHz overload DAC values
        /// <summary>
        /// The Rf1 alternate overload DAC for 150kHz events. This is used by driver
        /// only in Rev2
        /// </summary>
        private double m_Rf1AlternateOverloadDac150kHz;
        /// <summary>
        /// The Rf1 alternate overload DAC for 30MHz events. This is used by driver
        /// only in Rev2
        /// </summary>
        private double m_Rf1AlternateOverloadDac30MHz;
        /// <summary>
        /// The Rf2 alternate overload DAC for 150kHz events. This is used by driver
        /// only in Rev2
        /// </summary>
        private double m_Rf2AlternateOverloadDac150kHz;
        /// <summary>
        /// The Rf2 alternate overload DAC for 30MHz events. This is used by driver
        /// only in Rev2
        /// </summary>
        private double m_Rf2AlternateOverloadDac30MHz;
        // band stop frequencies
        private double m_BandStopFreq150kHz;
        /// <summary>
        /// Upper frequency limits for the two alternate-DAC cases in
        /// CalculatedOverloadDacValueWithTempCoeff, loaded by Init. Before Init they are 0, so
        /// neither case can match, because each also needs a start frequency of at least 150 kHz or
        /// 30 MHz.
        /// </summary>
        private double m_BandStopFreq30MHz;
        #endregion
        /// <summary>
        /// Constructor
        /// </summary>
        public RFPreselOverloadRev2() : base()
        {
            // All four alternate DACs start at 1023, the top of the range the result is clamped
            // to. Until an alternate cal row arrives, the alternate cases use the highest base
            // threshold.
            m_Rf1AlternateOverloadDac150kHz = 1023;
            m_Rf1AlternateOverloadDac30MHz = 1023;
            m_Rf2AlternateOverloadDac150kHz = 1023;
            m_Rf2AlternateOverloadDac30MHz = 1023;
        }

        #region Logical HW interface

        /// <summary>
        /// Binds the logical HW object to its HW object representation.
        /// </summary>
        /// <param name="hwMgr"></param>
        public override void Bind(HardwareManager hwMgr)
        {
            // Bind only subscribes and reads no values now. Any file that GetCalFile cannot supply
            // as a BasicCalFile is skipped without error, leaving its values as they were.
            // Handlers run later, whenever a row changes, possibly on the cal file monitor thread.
            BasicCalFile file = AlignDataFactory.Instance.GetCalFile("SystemTemperature") as BasicCalFile;
            if (null != file)
            {
                file.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.SystemTemperatureRowChanged);
            }

            #region Overload DAC cal files
            // Rf1 overload tables: filter path, frequency, DAC, temperature slopes and
            // temperatures at time of overload, each with its own handler.
            file = AlignDataFactory.Instance.GetCalFile("RFPreselOverloadFilterPathRev2") as BasicCalFile;
            if (null != file)
            {
                file.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.RFPreselOverloadFilterPathRowChanged);
            }
            
            file = AlignDataFactory.Instance.GetCalFile("RFPreselOverloadFrequencyRev2") as BasicCalFile;
            if (null != file)
            {
                file.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.RFPreselOverloadFrequencyRowChanged);
            }
            
            file = AlignDataFactory.Instance.GetCalFile("RFPreselOverloadDACRev2") as BasicCalFile;
            if (null != file)
            {
                file.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.RFPreselOverloadDACRowChanged);
            }
            
            file = AlignDataFactory.Instance.GetCalFile("RFPreselConductedOverloadTempSlope") as BasicCalFile;
            if (null != file)
            {
                file.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.RFPreselConductedOverloadTempSlopeRowChanged);
            }
            
            file = AlignDataFactory.Instance.GetCalFile("RFPreselRadiatedOverloadTempSlope") as BasicCalFile;
            if (null != file)
            {
                file.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.RFPreselRadiatedOverloadTempSlopeRowChanged);
            }
            
            file = AlignDataFactory.Instance.GetCalFile("RFPreselConductedTempAtTimeOfOverload") as BasicCalFile;
            if (null != file)
            {
                file.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.RFPreselConductedTempAtTimeOfOverloadRowChanged);
            }
            
            file = AlignDataFactory.Instance.GetCalFile("RFPreselRadiatedTempAtTimeOfOverload") as BasicCalFile;
            if (null != file)
            {
                file.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.RFPreselRadiatedTempAtTimeOfOverloadRowChanged);
            }

            // Due to option-dependent hardware configuration (n9020a-513)) the cal file delivered 
            // from align and used for driver calculation of overload thresholds may need to be different
            // from what is normally loaded for general measurement UI overload status updates.
            file = AlignDataFactory.Instance.GetCalFile("RFPreselRf2OverloadFilterPathRev2") as BasicCalFile;
            // The Rf2 set mirrors the Rf1 set file for file, each with its own handler.
            if (null != file)
            {
                file.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.RFPreselRf2OverloadFilterPathRowChanged);
            }
            file = AlignDataFactory.Instance.GetCalFile("RFPreselRf2OverloadFrequencyRev2") as BasicCalFile;
            if (null != file)
            {
                file.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.RFPreselRf2OverloadFrequencyRowChanged);
            }
            file = AlignDataFactory.Instance.GetCalFile("RFPreselRf2OverloadDACRev2") as BasicCalFile;
            if (null != file)
            {
                file.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.RFPreselRf2OverloadDACRowChanged);
            }
            file = AlignDataFactory.Instance.GetCalFile("RFPreselRf2ConductedOverloadTempSlope") as BasicCalFile;
            if (null != file)
            {
                file.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.RFPreselRf2ConductedOverloadTempSlopeRowChanged);
            }
            file = AlignDataFactory.Instance.GetCalFile("RFPreselRf2RadiatedOverloadTempSlope") as BasicCalFile;
            if (null != file)
            {
                file.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.RFPreselRf2RadiatedOverloadTempSlopeRowChanged);
            }
            file = AlignDataFactory.Instance.GetCalFile("RFPreselRf2ConductedTempAtTimeOfOverload") as BasicCalFile;
            if (null != file)
            {
                file.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.RFPreselRf2ConductedTempAtTimeOfOverloadRowChanged);
            }
            file = AlignDataFactory.Instance.GetCalFile("RFPreselRf2RadiatedTempAtTimeOfOverload") as BasicCalFile;
            if (null != file)
            {
                file.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.RFPreselRf2RadiatedTempAtTimeOfOverloadRowChanged);
            }

            // Alternate calfiles so driver can compensate for unobvious hardware configurations
            file = AlignDataFactory.Instance.GetCalFile("RFPreselRf1AlternateOverloadDAC") as BasicCalFile;
            // These two files feed only the alternate DACs used in the single-frequency 150 kHz
            // and 30 MHz cases. Their rows are read by index in the two handlers at the end.
            if (null != file)
            {
                file.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.RFPreselRf1AlternateOverloadDACRowChanged);
            }
            file = AlignDataFactory.Instance.GetCalFile("RFPreselRf2AlternateOverloadDAC") as BasicCalFile;
            if (null != file)
            {
                file.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.RFPreselRf2AlternateOverloadDACRowChanged);
            }
            #endregion
        }

        /// <summary>
        /// The stop frequency file is read once, here. No handler is attached to it, so later
        /// changes to it are not picked up.
        /// </summary>
        public override void Init()
        {
            BasicCalFile file = AlignDataFactory.Instance.GetCalFile("VCONarrowIFBandBreaksWithPSRev2") as BasicCalFile;
            if (null != file)
            {
                // Entries 1 and 7 are taken as the 150 kHz and 30 MHz band stop frequencies. The
                // indices are fixed, so the file's row order must match.
                m_BandStopFreq150kHz = file[1];
                m_BandStopFreq30MHz = file[7];
            }
            else
            {
                // A missing file stops Init with an exception rather than leaving the stop
                // frequencies at 0.
                throw new Exception("RFPreselOverloadRev2::Init(): Failed to load StopFreq from VCONarrowIFBandBreaksWithPSRev2");
            }
        }

        /// <summary>
        /// Maps Physics enums to BandLock enums for the RFPresel60GHzBand. 
        /// </summary>
        /// <param name="enumIdx"></param>
        /// <returns></returns>
        public override RFPresel_BandLockEnum MapPhysicsEnumToFilterBand(int enumIdx)
        {
            RFPresel_BandLockEnum enumVal;
            // Indices 0 through 42 each map to one band in a fixed order, which must stay in step
            // with the caller's numbering, since nothing here checks names. Example: 26 gives
            // Filt_150kHzLowOverloadRadPath and 34 gives Filt_EmiBypassedPath.
            switch (enumIdx)
            {
                case 0:
                    enumVal = RFPresel_BandLockEnum.Filt_3DOT28GHzPBF_CH;
                    break;
                case 1:
                    enumVal = RFPresel_BandLockEnum.Filt_3DOT6GHzPBF_CH1;
                    break;
                case 2:
                    enumVal = RFPresel_BandLockEnum.Filt_3DOT6GHzPBF_CH2;
                    break;
                case 3:
                    enumVal = RFPresel_BandLockEnum.Filt_TestBand;
                    break;
                case 4:
                    enumVal = RFPresel_BandLockEnum.Filt_6GHzEBF_DIF;
                    break;
                case 5:
                    enumVal = RFPresel_BandLockEnum.Filt_6GHzLPF_SE;//6 - 10 GHz
                    break;
                case 6:
                    enumVal = RFPresel_BandLockEnum.Filt_7DOT5GHzPBF_CH3;
                    break;
                case 7:
                    enumVal = RFPresel_BandLockEnum.Filt_7DOT5GHzPBF_CH4;
                    break;
                case 8:
                    enumVal = RFPresel_BandLockEnum.Filt_10GHzLPF;
                    break;
                case 9:
                    enumVal = RFPresel_BandLockEnum.Filt_13GHzPBF_CH5;
                    break;
                case 10:
                    enumVal = RFPresel_BandLockEnum.Filt_13GHzPBF_CH6;
                    break;
                case 11:
                    enumVal = RFPresel_BandLockEnum.Filt_13GHzPBF_CH7;
                    break;
                case 12:
                    enumVal = RFPresel_BandLockEnum.Filt_13GHzPBF_CH8;
                    break;
                case 13:
                    enumVal = RFPresel_BandLockEnum.Filt_13GHzPBF_CH9;
                    break;
                case 14:
                    enumVal = RFPresel_BandLockEnum.Filt_15GHzEBF_DIF;
                    break;
                case 15:
                    enumVal = RFPresel_BandLockEnum.Filt_20GHzLPF_SE;     //20 - 26GHz
                    break;
                case 16:
                    enumVal = RFPresel_BandLockEnum.Filt_26DOT5GHzLPF_SE; //26 GHz - 26.5 GHz
                    break;
                case 17:
                    enumVal = RFPresel_BandLockEnum.Filt_65GHzLPF_DIF;
                    break;
                case 18:
                    enumVal = RFPresel_BandLockEnum.Filt_34GHzPBF_CH;
                    break;
                case 19:
                    enumVal = RFPresel_BandLockEnum.Filt_35DOT2GHzPBF_CH10;
                    break;
                case 20:
                    enumVal = RFPresel_BandLockEnum.Filt_35DOT2GHzPBF_CH11;
                    break;
                case 21:
                    enumVal = RFPresel_BandLockEnum.Filt_40GHzEBF_DIFF;
                    break;
                case 22:
                    enumVal = RFPresel_BandLockEnum.Filt_43DOT5GHzPBF_CH12;
                    break;
                case 23:
                    enumVal = RFPresel_BandLockEnum.Filt_43DOT5GHzPBF_CH13;
                    break;
                case 24:
                    enumVal = RFPresel_BandLockEnum.Filt_50GHzLPF_SE;
                    break;
                case 25:
                    enumVal = RFPresel_BandLockEnum.Filt_55GHzLPF_DIF;
                    break;
                case 26:
                    enumVal = RFPresel_BandLockEnum.Filt_150kHzLowOverloadRadPath;
                    break;
                case 27:
                    enumVal = RFPresel_BandLockEnum.Filt_500MHzLowOverloadRadPath;
                    break;
                case 28:
                    enumVal = RFPresel_BandLockEnum.Filt_30MHzLowOverloadRadPath;
                    break;
                case 29:
                    enumVal = RFPresel_BandLockEnum.Filt_100MHzLowOverloadRadPath;
                    break;
                case 30:
                    enumVal = RFPresel_BandLockEnum.Filt_150kHzLowOverloadCondPath;
                    break;
                case 31:
                    enumVal = RFPresel_BandLockEnum.Filt_500MHzLowOverloadCondPath;
                    break;
                case 32:
                    enumVal = RFPresel_BandLockEnum.Filt_30MHzLowOverloadCondPath;
                    break;
                case 33:
                    enumVal = RFPresel_BandLockEnum.Filt_100MHzLowOverloadCondPath;
                    break;
                case 34:
                    enumVal = RFPresel_BandLockEnum.Filt_EmiBypassedPath;
                    break;
                case 35:
                    enumVal = RFPresel_BandLockEnum.Filt_EmiDefault;
                    break;
                case 36:
                    enumVal = RFPresel_BandLockEnum.Filt_150kHzLowOverloadOn1024DAC_RadPath;
                    break;
                case 37:
                    enumVal = RFPresel_BandLockEnum.Filt_150kHzLowOverloadOn1024DAC_CondPath;
                    break;
                case 38:
                    enumVal = RFPresel_BandLockEnum.Filt_3DotX8GHzBypassedPath_RadPath;
                    break;
                case 39:
                    enumVal = RFPresel_BandLockEnum.Filt_3DotX8GHzBypassedPath_CondPath;
                    break;
                case 40:
                    enumVal = RFPresel_BandLockEnum.Filt_Band0To3DotX8GHzBypassedPath_RadPath;
                    break;
                case 41:
                    enumVal = RFPresel_BandLockEnum.Filt_Band0To3DotX8GHzBypassedPath_CondPath;
                    break;
                case 42:
                    enumVal = RFPresel_BandLockEnum.Filt_EmiBypassedPath_SampleMode;
                    break;
                // Any index outside 0–42, negative ones included, falls to Filt_NoBand.
                // Filt_NoBand's own integer value cannot be one of 0–42, because C# rejects
                // duplicate case labels.
                case (int)RFPresel_BandLockEnum.Filt_NoBand:
                default:
                    enumVal = RFPresel_BandLockEnum.Filt_NoBand;
                    break;
            }
            return enumVal;
        }

        /// <summary>
        /// The base DAC, before temperature, comes from one of three sources chosen in order below.
        /// The temperature step then multiplies it by 10 raised to (current temperature minus
        /// temperature at time of overload) times the band's slope, and rounds and clamps the
        /// result to 0–1023.
        /// </summary>
        public override int CalculatedOverloadDacValueWithTempCoeff(RFPresel_BandLockEnum band,
            double startFrequency,
            double stopFrequency, InputPortSelectEnum rfPort, double rbw, RFPresel_BandLockEnum bandlock)
        {
            double lut = 0;
			double tempOffset = 0;
            double baseDacNoTemp = 1023;
            double tempCoeff = 0;

            // Equal start and stop frequencies mean a single frequency, which allows
            // frequency-specific base DACs. Any span uses the band's interpolated DAC without a
            // frequency.
            if (startFrequency == stopFrequency)
            {
                // The alternate 150 kHz DAC applies only when all of these hold: start between 150
                // kHz and the 150 kHz stop frequency inclusive, bandwidth above 2 kHz (exactly 2
                // kHz does not qualify), and the band exactly Filt_150kHzLowOverloadRadPath.
                // Example: 200 kHz with a 9 kHz bandwidth qualifies if the stop frequency is at
                // least 200 kHz.
                if ((startFrequency >= 150000) && (startFrequency <= m_BandStopFreq150kHz) && (rbw > 2e3) && (band == RFPresel_BandLockEnum.Filt_150kHzLowOverloadRadPath))
                {
                    // RFInput2 takes the Rf2 value; every other port takes the Rf1 value.
                    baseDacNoTemp = (rfPort == InputPortSelectEnum.RFInput2) ? m_Rf2AlternateOverloadDac150kHz : m_Rf1AlternateOverloadDac150kHz;
                }
                else if ((startFrequency >= 30e6) && (startFrequency <= m_BandStopFreq30MHz) && (rbw > 20e3) && (band == RFPresel_BandLockEnum.Filt_30MHzLowOverloadRadPath))
                {
                    // Same pattern for the 30 MHz case, with a bandwidth threshold of 20 kHz and
                    // the band Filt_30MHzLowOverloadRadPath.
                    baseDacNoTemp = (rfPort == InputPortSelectEnum.RFInput2) ? m_Rf2AlternateOverloadDac30MHz : m_Rf1AlternateOverloadDac30MHz;
                }
                else
                {
                    // Any other single-frequency case asks GetInterpolatedOverloadDAC for the
                    // band's value at the start frequency, passing true and 1023 as its remaining
                    // arguments.
                    baseDacNoTemp = GetInterpolatedOverloadDAC(band, startFrequency, true, rfPort, 1023);
                }
            }
            else
            {
                // For a span, frequency 0 and false are passed instead, so the base DAC does not
                // depend on the start or stop frequency.
                baseDacNoTemp = GetInterpolatedOverloadDAC(band, 0, false, rfPort, 1023);
            }

            // Temperature correction is chosen by whether the band's enum name contains "RadPath"
            // or "CondPath". A band with neither gets the maximum 1023 with no correction.
            string key = band.ToString();     
            // RadPath tests come before CondPath tests, so a name containing both would be treated
            // as RadPath. For RFInput2, the Rf2 temperatures are used only while
            // m_Rf2OverloadDataValid is set; otherwise the Rf1 temperatures stand in.
            if (key.Contains("RadPath") && (InputPortSelectEnum.RFInput1 == rfPort))
            {
                tempOffset = m_Rf1RadiatedTempAtTimeOfOverloadAdjustmentInDegC;
            }
            else if (key.Contains("RadPath") && (InputPortSelectEnum.RFInput2 == rfPort) && (m_Rf2OverloadDataValid))
            {
                tempOffset = m_Rf2RadiatedTempAtTimeOfOverloadAdjustmentInDegC;
            }
            else if (key.Contains("RadPath") && (InputPortSelectEnum.RFInput2 == rfPort) && (!m_Rf2OverloadDataValid))
            {
                tempOffset = m_Rf1RadiatedTempAtTimeOfOverloadAdjustmentInDegC;
            }
            else if (key.Contains("CondPath") && (InputPortSelectEnum.RFInput1 == rfPort))
            {
                tempOffset = m_Rf1ConductedTempAtTimeOfOverloadAdjustmentInDegC;
            }
            else if (key.Contains("CondPath") && (InputPortSelectEnum.RFInput2 == rfPort) && (m_Rf2OverloadDataValid))
            {
                tempOffset = m_Rf2ConductedTempAtTimeOfOverloadAdjustmentInDegC;
            }
            else if (key.Contains("CondPath") && (InputPortSelectEnum.RFInput2 == rfPort) && (!m_Rf2OverloadDataValid))
            {
                tempOffset = m_Rf1ConductedTempAtTimeOfOverloadAdjustmentInDegC;
            }
            else
            {
                // Also reached for a RadPath or CondPath band on any port other than RFInput1 or
                // RFInput2. Returning here discards the base DAC computed above, including an
                // alternate DAC.
                return 1023;
            }

            // The slope table follows the same rule as the temperature: Rf2 only for RFInput2 with
            // valid Rf2 data, and Rf1 in every other case.
            if ((InputPortSelectEnum.RFInput2 == rfPort) && m_Rf2OverloadDataValid)
            {
                // The slope table is keyed by the band name. A band missing from the table reads
                // a slope of 0, so its DAC is returned uncorrected.
                tempCoeff = Convert.ToDouble(m_Rf2RFPreselOverloadTempSlopeHt[key]);
            }
            else
            {
                tempCoeff = Convert.ToDouble(m_Rf1RFPreselOverloadTempSlopeHt[key]);
            }

            // lut is an exponent of ten. Example: current temperature 45, temperature at overload
            // 25 and slope 0.002 give lut = 20 × 0.002 = 0.04.
            lut = (m_currentTemperature - tempOffset) * tempCoeff;
			
			// Continuing the example, a base DAC of 800 gives 800 × 10^0.04 ≈ 877.2, which rounds
			// to 877. Math.Round defaults to rounding halves to the even neighbour, so 512.5
			// becomes 512.
			int DAC = (int)System.Math.Round(baseDacNoTemp * System.Math.Pow(10, lut));
            // With the same exponent, a base DAC of 1000 gives about 1096, which is cut to 1023. A
            // negative product gives 0.
            if (DAC > 1023)
            {
                DAC = 1023;
            }
            else if (DAC < 0)
            {
                DAC = 0;
            }
            return DAC;
        }

        /// <summary>
        /// This method can be called by cal file monitor running in its own thread
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RFPreselRf1AlternateOverloadDACRowChanged(object sender, CalFileChangedEventArgs e)
        {
            // Row 1 sets the Rf1 150 kHz alternate DAC and row 2 the Rf1 30 MHz one; other rows
            // are ignored. Values are stored as given and take effect only at the next threshold
            // calculation.
            if (e.Index == 1)
            {
                m_Rf1AlternateOverloadDac150kHz = e.Value;
            }
            else if (e.Index == 2)
            {
                m_Rf1AlternateOverloadDac30MHz = e.Value;
            }
        }

        /// <summary>
        /// This method can be called by cal file monitor running in its own thread
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RFPreselRf2AlternateOverloadDACRowChanged(object sender, CalFileChangedEventArgs e)
        {
            // Same row layout as the Rf1 handler, for the Rf2 alternate DACs. The calculation uses
            // these only when the port is RFInput2.
            if (e.Index == 1)
            {
                m_Rf2AlternateOverloadDac150kHz = e.Value;
            }
            else if (e.Index == 2)
            {
                m_Rf2AlternateOverloadDac30MHz = e.Value;
            }
        }

        #endregion
    }
}
