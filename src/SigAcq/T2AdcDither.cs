using System;
using Agilent.Physics;
using Agilent.Physics.Logging;

using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;

using System.Xml.Serialization;

namespace HADS.SigAcq
{
	/// <summary>
	/// Class T2AdcDither, is based on AdcDither with that class's exposed interface. The class hides all hardware access mechanisms
	/// as the class intended is to sit between the user and the hardware instances.
	/// </summary>
	public class T2AdcDither : AdcDither
	{
        private class T2CalFileIndices
        {
            // Cal Item indexs for Fault Detective
            public const int DitherLevelFullScaleFractionIndex = 2;
            /// <summary>
            /// The range test in DitherLevelRowChanged relies on these indices running from 2 to 6;
            /// index 4 lies inside the range but is ignored by the switch.
            /// </summary>
            public const int DitherLevelHighFullScaleFractionIndex = 3;
            public const int MediumLevelIndex = 5;
            public const int HighLevelIndex = 6;
        };
        // Serializable Latches
        public Latch ml_DitherMode;
		public Latch ml_DitherGainDAC;

		/// <summary>
		/// DAC codes stay 0 until the cal file reports them, so a mode set before then drives the
		/// DAC with 0.
		/// </summary>
		private int m_MediumDACValue;
		private int m_HighDACValue;

        private double m_DitherLevelFullScaleFractionInDB;
        private double m_DitherLevelHighFullScaleFractionInDB;

		private ADCDitherMode m_CurrentDitherMode;

        protected enum DitherStates
        {
            Off = 0,
            On = 1,
            Triangle = 2,
            SigmaDelta = 3
        }

		/// <summary>
		/// Constructor - ensure that if no hardware, ADC system is considered to be in no dither state.
		/// </summary>
		public T2AdcDither()
		{
			// Stays OffMode until the setter runs with both latches bound.
			m_CurrentDitherMode = ADCDitherMode.OffMode;
		}

		/// <summary>
		/// Implement the state setting based on what the schematic describes.
		/// </summary>
		public override ADCDitherMode Dither
		{
			get { return (m_CurrentDitherMode); }
			set
			{
				// But you can only set this property if you have both Bound properties!
				if (ml_DitherMode != null && ml_DitherMode.Bound && ml_DitherGainDAC != null && ml_DitherGainDAC.Bound)
				{
					switch (value)
					{
						case ADCDitherMode.MinimumDither:
							ml_DitherGainDAC.Set(m_MediumDACValue);
                            // The gain DAC is written before the mode bit, so dither turns on at
                            // the calibrated level.
                            ml_DitherMode.Set((int)DitherStates.On);
							break;
						case ADCDitherMode.HighDither:
							ml_DitherGainDAC.Set(m_HighDACValue);
                            ml_DitherMode.Set((int)DitherStates.On);
							break;
						case ADCDitherMode.OffMode:
						default:
							// 20 is the gain code written whenever dither is off, including for
							// unsupported modes.
							ml_DitherGainDAC.Set(20);
                            ml_DitherMode.Set((int)DitherStates.Off);
							// make sure it is lettered off, just in case it was a coerced request!
							value = ADCDitherMode.OffMode;
							break;

					}
					// Only reached when both latches are bound; otherwise the state is forced to
					// OffMode and the hardware is left untouched.
					m_CurrentDitherMode = value;
				}
				else
				{
					// Spare we couldn't do anything
					m_CurrentDitherMode = ADCDitherMode.OffMode;
				}
			}

		}

		/// <summary>
		/// Implement the associated property to get current dither state 
		/// </summary>
		public override double CurrentDitherLevelFractionInDB
		{
			get 
			{
				// A quick and simple multiplex function when we know the current state to find out the current level number
				return(PreviewDitherLevelFractionInDB(m_CurrentDitherMode));
			}
		}

		/// <summary>
		/// Is this hardware capable of adapting between no dither and the high schake state?
		/// </summary>
		public override bool HighAvailable
		{
			get 
			{ 
				return (true);
			}
		}

		/// <summary>
		/// Bind all the latches of interest
		/// </summary>
		/// <param name="hwMgr">target hardware manager item</param>
		public override void Bind(HardwareManager hwMgr)
		{
			// Both latches must be non-null here, because Bind is called on them without a check.
			ml_DitherMode.Bind(hwMgr);
			ml_DitherGainDAC.Bind(hwMgr);

			// Look it up, and then if it works track it.
			BasicCalFile bcf = AlignDataFactory.Instance.GetCalFile("DitherLevel") as BasicCalFile;
			if (bcf != null)
			{
				// The cached levels and DAC codes change only through this event; a missing cal
				// file leaves them at 0.
				bcf.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.DitherLevelRowChanged);
			}
		}

		/// <summary>
		/// Preview the dither level in dB for the given dither mode
		/// </summary>
		/// <param name="mode">Dither mode of interest</param>
		/// <returns>Dither level in dB, 0 if no dither</returns>
		public override double PreviewDitherLevelFractionInDB(ADCDitherMode mode)
		{
			double rc = 0.0;

			switch (mode)
			{
				case ADCDitherMode.MinimumDither:
					// This is 0 dB until index 2 arrives from the cal file.
					rc = m_DitherLevelFullScaleFractionInDB;
					break;
				case ADCDitherMode.HighDither:
					rc = m_DitherLevelHighFullScaleFractionInDB;
					break;
			}

			return (rc);

		}

		/// <summary>
		/// Coerce the requested dither mode to one this hardware supports
		/// </summary>
		/// <param name="mode">Requested dither mode</param>
		/// <returns>Dither mode that would be applied</returns>
		public override ADCDitherMode PreviewDitherMode(ADCDitherMode mode)
		{
			// Coerced to no dither if this is selected
			if (mode == ADCDitherMode.SigmaDelta)
			{
				return(ADCDitherMode.OffMode);
			}
			else
			{
				return (mode);
			}
		}

		/// <summary>
		/// Respond to any change this calfile item
		/// </summary>
		/// <param name="sender">object sending</param>
		/// <param name="e">Associated parameter along with event (Calfile/index)</param>
		private void DitherLevelRowChanged(Object sender, CalFileChangedEventArgs e)
		{
			int index = e.Index;

			// Decode index and assign the cached double if relevant
			if (index < T2CalFileIndices.DitherLevelFullScaleFractionIndex ||
				index >  T2CalFileIndices.HighLevelIndex)
			{
				// Exit, not relevant
				return;
			}
			double value = e.Value;

			switch (index)
			{ 
				case T2CalFileIndices.DitherLevelFullScaleFractionIndex:
					// In this case the database records the ratio as a fraction
					m_DitherLevelFullScaleFractionInDB = 20.0*Math.Log10(1.0 - value);
					break;
				case T2CalFileIndices.DitherLevelHighFullScaleFractionIndex:
					// In this case the database records the ratio as a fraction
					m_DitherLevelHighFullScaleFractionInDB = 20.0*Math.Log10(1.0 - value);
					break;
				case T2CalFileIndices.MediumLevelIndex:
					// Int's between 0 and 255
					m_MediumDACValue = (int)value;
					break;
				case T2CalFileIndices.HighLevelIndex:
					// Int's between 0 and 255
					m_HighDACValue = (int)value;
					break;

			}

		}
	}
}
