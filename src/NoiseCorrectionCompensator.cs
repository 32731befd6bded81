/*
 * Fills the noise-model state that the inherited DANL calculation reads, by subscribing to
 * calibration files and copying each changed row into fields shared with the base class. Bind
 * first runs the inherited binding. It then looks up each file by the name held in a public field,
 * plus the fixed name MixingBandBreaks, and attaches one handler per file. Six handlers each write
 * one term of a NoiseModelParameters entry keyed by row index; one writes band stop frequencies;
 * one writes the single excess ADC noise density. The file-name fields are read only in Bind, so
 * they must be set before it runs.
 */
namespace HADS
{
    using Agilent.Physics;
    using Agilent.SAPhysics.AlignData;
    using Agilent.SAPhysics.AlignData.CalFiles;

    [CompensatorType(CompensatorAttributeType.CompensatorType.RFCompensator, CompensatorAttributeType.CompensatorImplementationType.SoftwareCompensation)]
    public class NoiseCorrectionCompensator : NoiseCorrectionCompensatorG1
    {
        /// <summary>
        /// Each name is resolved once in Bind; a name that does not resolve to a BasicCalFile
        /// leaves its noise term with no source of updates.
        /// </summary>
        public string InputNoiseDensityFile;
        public string BackEndNoiseDensityFile;
        public string FlatInputNoiseFile;
        public string InputNoiseSlopeFile;
        public string cf117File;
        public string cf106File;
        public string ExcessADCNoiseDensityFile;

        public NoiseCorrectionCompensator()
        {
        }

        /// <summary>
        /// base.Bind runs first so the gain and frequency-response compensators are fetched before
        /// any handler can fire. Files that are absent or of another type are skipped silently.
        /// </summary>
        public override void Bind(HardwareManager hwMgr)
        {
            base.Bind(hwMgr);
            BasicCalFile file = AlignDataFactory.Instance.GetCalFile(this.InputNoiseDensityFile) as BasicCalFile;
            if (file != null)
            {
                file.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.InputNoiseDensityRowChanged);
            }
            file = AlignDataFactory.Instance.GetCalFile(this.BackEndNoiseDensityFile) as BasicCalFile;
            if (file != null)
            {
                file.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.BackEndNoiseDensityRowChanged);
            }
            file = AlignDataFactory.Instance.GetCalFile(this.FlatInputNoiseFile) as BasicCalFile;
            if (file != null)
            {
                file.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.FlatInputNoiseRowChanged);
            }
            file = AlignDataFactory.Instance.GetCalFile(this.InputNoiseSlopeFile) as BasicCalFile;
            if (file != null)
            {
                file.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.InputNoiseSlopeRowChanged);
            }
            file = AlignDataFactory.Instance.GetCalFile(this.cf117File) as BasicCalFile;
            if (file != null)
            {
                file.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.cf117RowChanged);
            }
            file = AlignDataFactory.Instance.GetCalFile(this.cf106File) as BasicCalFile;
            if (file != null)
            {
                file.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.cf106RowChanged);
            }
            // Unlike the other files this name is fixed, and its rows feed band stop frequencies
            // rather than per-path noise terms.
            file = AlignDataFactory.Instance.GetCalFile("MixingBandBreaks") as BasicCalFile;
            if (file != null)
            {
                file.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.MixingBandBreaksRowChanged);
            }
            file = AlignDataFactory.Instance.GetCalFile(this.ExcessADCNoiseDensityFile) as BasicCalFile;
            if (file != null)
            {
                file.ItemChanged += new BasicCalFile.ItemChangedEventHandler(this.ExcessADCNoiseDensityRowChanged);
            }
        }

        /// <summary>
        /// Row 0 is ignored. Every positive row index becomes a band-path key, and its value is
        /// stored as that key's input noise density, replacing any earlier value. CalculateDANL
        /// later builds its key from band and path flags, so a row only takes effect if both
        /// BuildBandPathHashKey overloads yield the same string for that path.
        /// </summary>
        protected void InputNoiseDensityRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            if (index > 0)
            {
                double value = e.Value;
                string key = BandPathHashKey.BuildBandPathHashKey(index);
                NoiseModelParameters parameters = null;
                // Get-or-create keeps one shared NoiseModelParameters per key, so the six handlers
                // fill different terms of the same object whichever file reports first.
                if (this.m_NoiseModelParameters.ContainsKey(key))
                {
                    parameters = (NoiseModelParameters) this.m_NoiseModelParameters[key];
                }
                else
                {
                    parameters = new NoiseModelParameters();
                    this.m_NoiseModelParameters.Add(key, parameters);
                }
                parameters.InputNoiseDensity = value;
            }
        }

        /// <summary>
        /// Writes the back-end term. CalculateDANL scales it by the per-bucket back-end gain, or
        /// folds it into the flat term when it is negative and flatness variation is large.
        /// </summary>
        protected void BackEndNoiseDensityRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            if (index > 0)
            {
                double value = e.Value;
                string key = BandPathHashKey.BuildBandPathHashKey(index);
                NoiseModelParameters parameters = null;
                if (this.m_NoiseModelParameters.ContainsKey(key))
                {
                    parameters = (NoiseModelParameters) this.m_NoiseModelParameters[key];
                }
                else
                {
                    parameters = new NoiseModelParameters();
                    this.m_NoiseModelParameters.Add(key, parameters);
                }
                parameters.BackEndNoiseDensity = value;
            }
        }

        /// <summary>
        /// Writes the flat term, which CalculateDANL adds without any per-bucket gain.
        /// </summary>
        protected void FlatInputNoiseRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            if (index > 0)
            {
                double value = e.Value;
                string key = BandPathHashKey.BuildBandPathHashKey(index);
                NoiseModelParameters parameters = null;
                if (this.m_NoiseModelParameters.ContainsKey(key))
                {
                    parameters = (NoiseModelParameters) this.m_NoiseModelParameters[key];
                }
                else
                {
                    parameters = new NoiseModelParameters();
                    this.m_NoiseModelParameters.Add(key, parameters);
                }
                parameters.FlatInputNoiseDensity = value;
            }
        }

        /// <summary>
        /// Writes the sloped term; CalculateDANL multiplies it by bucket frequency over the band
        /// stop frequency, so it reaches its full value at the band stop.
        /// </summary>
        protected void InputNoiseSlopeRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            if (index > 0)
            {
                double value = e.Value;
                string key = BandPathHashKey.BuildBandPathHashKey(index);
                NoiseModelParameters parameters = null;
                if (this.m_NoiseModelParameters.ContainsKey(key))
                {
                    parameters = (NoiseModelParameters) this.m_NoiseModelParameters[key];
                }
                else
                {
                    parameters = new NoiseModelParameters();
                    this.m_NoiseModelParameters.Add(key, parameters);
                }
                parameters.SlopedInputNoiseDensity = value;
            }
        }

        /// <summary>
        /// Writes the reference temperature that CalculateDANL subtracts from the current
        /// temperature before applying the slope from the cf106 handler.
        /// </summary>
        protected void cf117RowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            if (index > 0)
            {
                double value = e.Value;
                string key = BandPathHashKey.BuildBandPathHashKey(index);
                NoiseModelParameters parameters = null;
                if (this.m_NoiseModelParameters.ContainsKey(key))
                {
                    parameters = (NoiseModelParameters) this.m_NoiseModelParameters[key];
                }
                else
                {
                    parameters = new NoiseModelParameters();
                    this.m_NoiseModelParameters.Add(key, parameters);
                }
                parameters.TempAtNoiseCorrectionAdj = value;
            }
        }

        /// <summary>
        /// Writes the multiplier for that temperature difference; with it left at zero the
        /// temperature correction is 0 dB, a linear factor of 1.
        /// </summary>
        protected void cf106RowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            if (index > 0)
            {
                double value = e.Value;
                string key = BandPathHashKey.BuildBandPathHashKey(index);
                NoiseModelParameters parameters = null;
                if (this.m_NoiseModelParameters.ContainsKey(key))
                {
                    parameters = (NoiseModelParameters) this.m_NoiseModelParameters[key];
                }
                else
                {
                    parameters = new NoiseModelParameters();
                    this.m_NoiseModelParameters.Add(key, parameters);
                }
                parameters.NoiseCorrectionTempSlope = value;
            }
        }

        /// <summary>
        /// Only every third row from 1 holds a stop frequency. Integer division maps rows 1, 4,
        /// ..., 25 onto slots 0 to 8; for example, row 13 gives 13 / 3 = 4. All other rows,
        /// including 0, are ignored.
        /// </summary>
        protected void MixingBandBreaksRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            switch (index)
            {
                case 1:
                case 4:
                case 7:
                case 10:
                case 13:
                case 16:
                case 19:
                case 22:
                case 25:
                    double value = e.Value;
                    int slot = index / 3;
                    this.m_BandStopFrequencies[slot] = value;
                    break;
            }
        }

        /// <summary>
        /// One value serves every band path: each positive row overwrites it, so the last row
        /// reported wins. CalculateDANL uses it only when IF step gain is off.
        /// </summary>
        protected void ExcessADCNoiseDensityRowChanged(object sender, CalFileChangedEventArgs e)
        {
            int index = e.Index;
            if (index > 0)
            {
                double value = e.Value;
                this.m_ExcessADCNoiseDensityNPRU = value;
            }
        }
    }
}
