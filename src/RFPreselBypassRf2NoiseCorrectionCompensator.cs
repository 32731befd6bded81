using System;
using System.Collections.Generic;

using Agilent.PhysicsServices;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    /// <summary>
    /// Compensator for the preselector-bypass second-RF path; it caches calibration table values
    /// per band as the tables change and lets the base class compute DANL from them.
    /// </summary>
    public class RFPreselBypassRf2NoiseCorrectionCompensator : NoiseCorrectionCompensatorG1
    {
    #region private data
		private double m_eLONoiseDensity1NPRU = 0.0;
		private double m_eLONoiseDensity2NPRU = 0.0;
		private double m_PreselSecondInputOffset = 0.0;
    #endregion private data

    #region public methods
		public RFPreselBypassRf2NoiseCorrectionCompensator()
		{
        }

		/// <summary>
		/// Plain stored values with no range check; they start at 0.0 until a caller sets them.
		/// </summary>
		public double LONoiseDensity1
		{
			get
			{
				return m_eLONoiseDensity1NPRU;
			}
			set
			{
				m_eLONoiseDensity1NPRU = value;
			}
		}

		public double LONoiseDensity2
		{
			get
			{
				return m_eLONoiseDensity2NPRU;
			}
			set
			{
				m_eLONoiseDensity2NPRU = value;
			}
		}

		/// <summary>
		/// Subscribes to change events on each calibration table; a table that is missing or is not
		/// a BasicCalFile is skipped silently, so its values stay at their defaults.
		/// </summary>
		public override void Bind(HardwareManager hwMgr)
		{		// connect hardware manager and cache frequently used data
			base.Bind(hwMgr);

            // attach to custom changed events to cache custom items, these
            // are bands specific
			var calFile = AlignDataFactory.Instance.GetCalFile("RFPreselBypassRf2InputNoiseDensity") as BasicCalFile;
			if (calFile != null)
			{
				calFile.ItemChanged += RFPreselBypassRf2InputNoiseDensityRowChanged;
			}

			calFile = AlignDataFactory.Instance.GetCalFile("RFPreselBypassRf2BackEndNoiseDensity") as BasicCalFile;
			if (calFile != null)
			{
				calFile.ItemChanged += RFPreselBypassRf2BackEndNoiseDensityRowChanged;
			}

			calFile = AlignDataFactory.Instance.GetCalFile("RFPreselBypassRf2FlatInputNoise") as BasicCalFile;
			if (calFile != null)
			{
				calFile.ItemChanged += RFPreselBypassRf2FlatInputNoiseRowChanged;
			}

			calFile = AlignDataFactory.Instance.GetCalFile("RFPreselBypassRf2InputNoiseSlope") as BasicCalFile;
			if (calFile != null)
			{
				calFile.ItemChanged += RFPreselBypassRf2InputNoiseSlopeRowChanged;
			}

			calFile = AlignDataFactory.Instance.GetCalFile("RFPreselBypassRf2ExcessADCNoiseDensity") as BasicCalFile;
			if (calFile != null)
			{
				calFile.ItemChanged += RFPreselBypassRf2ExcessADCNoiseDensityRowChanged;
			}

			calFile = AlignDataFactory.Instance.GetCalFile("RFPreselSecondRfGainOffset") as BasicCalFile;
			if (calFile != null)
			{
				calFile.ItemChanged += RFPreselSecondRfGainOffsetRowChanged;
			}

			calFile = AlignDataFactory.Instance.GetCalFile("RFPreselBypassRf2TempAtTimeOfDANL") as BasicCalFile;
			if (calFile != null)
			{
				calFile.ItemChanged += RFPreselBypassRf2TempAtTimeOfDANLRowChanged;
			}

			calFile = AlignDataFactory.Instance.GetCalFile("RFPreselBypassRf2TempCoefficient") as BasicCalFile;
			if (calFile != null)
			{
				calFile.ItemChanged += RFPreselBypassRf2TempCoefficientRowChanged;
			}

			calFile = AlignDataFactory.Instance.GetCalFile("MixingBandBreaks") as BasicCalFile;
			if (calFile != null)
			{
				calFile.ItemChanged += MixingBandBreaksRowChanged;
			}
		}

		/// <summary>
		/// Overrides the base DANL calculation only to fix the start index and refresh the
		/// second-input offset.
		/// </summary>
		public override void CalculateDANL(NoiseCorrectionCompensatorParams parms,
											List<DataBucket> bucketList,
											SweepSegmentLookupTable segmentTable,
											int startIdx, bool flagError)
		{
			// special case, always pass 0 for the Index offset.
			RfPreselSecondInputOffset = m_PreselSecondInputOffset;
			// The index offset is always passed as 0 here, whatever startIdx the caller gave; the
			// second-input gain offset is copied into RfPreselSecondInputOffset first so the base
			// calculation sees the latest cal value.
			base.CalculateDANL(parms, bucketList, segmentTable, 0, flagError);
		}
    #endregion public methods

    #region private methods

		//***************************************************************************
		// BandPathHashKey and CalFile event handling methods
		//***************************************************************************
		private void RFPreselBypassRf2InputNoiseDensityRowChanged(object sender, CalFileChangedEventArgs e)
		{
			// Rows 1 and up map to bands; index 0 or below is dropped before any band key is
			// built.
			int bandIdx = e.Index;
			// Check for column 0 and index < 1.  Both indicate that the data does not belong here.
			// Column checking is done by the calfile factory when the calfile row changes.
			if (bandIdx <= 0)
				return;

			double noisedensity = e.Value;
			//Update Noise model parameters
			string bandpathHashKey = BandPathHashKey.BuildBandPathHashKey(bandIdx);
			RfPreselNoiseModelParameters modelparms;
			// A band's parameter object is created by whichever of these tables first reports a
			// row for it, so fields not yet reported keep their defaults until their own table
			// changes.
			if (m_NoiseModelParameters.ContainsKey(bandpathHashKey))
			{
				// The cast assumes every entry in m_NoiseModelParameters is an
				// RfPreselNoiseModelParameters; an entry of another type added elsewhere would
				// throw here.
				modelparms = (RfPreselNoiseModelParameters)m_NoiseModelParameters[bandpathHashKey];
			}
			else
			{
				modelparms = new RfPreselNoiseModelParameters();
				m_NoiseModelParameters.Add(bandpathHashKey, modelparms);
			}
			modelparms.InputNoiseDensity = noisedensity;
		}

		private void RFPreselBypassRf2BackEndNoiseDensityRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int bandIdx = e.Index;
			// Check for column 0 and index < 1.  Both indicate that the data does not belong here.
			// Column checking is done by the calfile factory when the calfile row changes.
			if (bandIdx <= 0)
				return;

			double noisedensity = e.Value;
			//Update Noise model parameters
			string bandpathHashKey = BandPathHashKey.BuildBandPathHashKey(bandIdx);
			RfPreselNoiseModelParameters modelparms;
			if (m_NoiseModelParameters.ContainsKey(bandpathHashKey))
			{
				modelparms = (RfPreselNoiseModelParameters)m_NoiseModelParameters[bandpathHashKey];
			}
			else
			{
				modelparms = new RfPreselNoiseModelParameters();
				m_NoiseModelParameters.Add(bandpathHashKey, modelparms);
			}
			modelparms.BackEndNoiseDensity = noisedensity;
		}

		private void RFPreselBypassRf2FlatInputNoiseRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int bandIdx = e.Index;
			// Check for column 0 and index < 1.  Both indicate that the data does not belong here.
			// Column checking is done by the calfile factory when the calfile row changes.
			if (bandIdx <= 0)
				return;

			double noisedensity = e.Value;
			//Update Noise model parameters
			string bandpathHashKey = BandPathHashKey.BuildBandPathHashKey(bandIdx);
			RfPreselNoiseModelParameters modelparms;
			if (m_NoiseModelParameters.ContainsKey(bandpathHashKey))
			{
				modelparms = (RfPreselNoiseModelParameters)m_NoiseModelParameters[bandpathHashKey];
			}
			else
			{
				modelparms = new RfPreselNoiseModelParameters();
				m_NoiseModelParameters.Add(bandpathHashKey, modelparms);
			}
			modelparms.FlatInputNoiseDensity = noisedensity;
		}

		private void RFPreselBypassRf2InputNoiseSlopeRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int bandIdx = e.Index;
			// Check for column 0 and index < 1.  Both indicate that the data does not belong here.
			// Column checking is done by the calfile factory when the calfile row changes.
			if (bandIdx <= 0)
				return;

			double noisedensity = e.Value;
			//Update Noise model parameters
			string bandpathHashKey = BandPathHashKey.BuildBandPathHashKey(bandIdx);
			RfPreselNoiseModelParameters modelparms;
			if (m_NoiseModelParameters.ContainsKey(bandpathHashKey))
			{
				modelparms = (RfPreselNoiseModelParameters)m_NoiseModelParameters[bandpathHashKey];
			}
			else
			{
				modelparms = new RfPreselNoiseModelParameters();
				m_NoiseModelParameters.Add(bandpathHashKey, modelparms);
			}
			// The slope table is stored in SlopedInputNoiseDensity even though the local is named
			// as a density.
			modelparms.SlopedInputNoiseDensity = noisedensity;
		}

		private void RFPreselBypassRf2ExcessADCNoiseDensityRowChanged(object sender, CalFileChangedEventArgs e)
		{
			// Check for column 0 and index < 1.  Both indicate that the data does not belong here.
			// Column checking is done by the calfile factory when the calfile row changes.
			if (e.Index <= 0)
				return;

			double noisedensity = e.Value;
			// This value is not per band: every row with index above 0 overwrites the same single
			// field, so the last row that changes wins.
			m_ExcessADCNoiseDensityNPRU = noisedensity;
		}

		private void RFPreselBypassRf2TempAtTimeOfDANLRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int bandIdx = e.Index;
			// Check for column 0 and index < 1.  Both indicate that the data does not belong here.
			// Column checking is done by the calfile factory when the calfile row changes.
			if (bandIdx <= 0)
				return;

			double tempAtNoiseCal = e.Value;
			//Update Noise model parameters
			string bandpathHashKey = BandPathHashKey.BuildBandPathHashKey(bandIdx);
			RfPreselNoiseModelParameters modelparms;
			if (m_NoiseModelParameters.ContainsKey(bandpathHashKey))
			{
				modelparms = (RfPreselNoiseModelParameters)m_NoiseModelParameters[bandpathHashKey];
			}
			else
			{
				modelparms = new RfPreselNoiseModelParameters();
				m_NoiseModelParameters.Add(bandpathHashKey, modelparms);
			}
			// Temperature recorded when the noise calibration was made, kept per band for the
			// temperature correction.
			modelparms.TempAtNoiseCorrectionAdj = tempAtNoiseCal;
		}

		private void RFPreselBypassRf2TempCoefficientRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int bandIdx = e.Index;
			// Check for column 0 and index < 1.  Both indicate that the data does not belong here.
			// Column checking is done by the calfile factory when the calfile row changes.
			if (bandIdx <= 0)
				return;

			double tempSlope = e.Value;
			//Update Noise model parameters
			string bandpathHashKey = BandPathHashKey.BuildBandPathHashKey(bandIdx);
			RfPreselNoiseModelParameters modelparms;
			if (m_NoiseModelParameters.ContainsKey(bandpathHashKey))
			{
				modelparms = (RfPreselNoiseModelParameters)m_NoiseModelParameters[bandpathHashKey];
			}
			else
			{
				modelparms = new RfPreselNoiseModelParameters();
				m_NoiseModelParameters.Add(bandpathHashKey, modelparms);
			}
			// Per-band temperature slope used together with the calibration temperature above.
			modelparms.NoiseCorrectionTempSlope = tempSlope;
		}

		private void RFPreselSecondRfGainOffsetRowChanged(object sender, CalFileChangedEventArgs e)
		{
			// Check for column 0 and index < 1.  Both indicate that the data does not belong here.
			// Column checking is done by the calfile factory when the calfile row changes.
			if (e.Index <= 0)
				return;

			double gainOffset = e.Value;
			// Like the excess ADC density, this is one shared value; any row above 0 replaces it,
			// and it only reaches the base class on the next CalculateDANL call.
			m_PreselSecondInputOffset = gainOffset;
		}

		private void MixingBandBreaksRowChanged(object sender, CalFileChangedEventArgs e)
		{
			int bandIndex = e.Index;
			if (bandIndex == 1)
			{	// row 1 is mixing lower bound
				double bandBreak = e.Value;
				// Only row 1 of MixingBandBreaks is used, and it overwrites the first band stop
				// frequency; every other row is ignored by this handler.
				m_BandStopFrequencies[0] = bandBreak;
				return;
			}
		}

    #endregion private methods
    }
}
