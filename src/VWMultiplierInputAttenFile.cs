/*
 * Mirrors a multiplier input-attenuation cal file into a dictionary of frequency ranges, each
 * holding attenuator and detector values per state. It handles two file kinds: a flat indexed
 * file, whose index bits say which field a value fills, and a row-based file, whose rows carry
 * start and stop frequency, attenuator, detector, temperature and temperature type. The
 * constructor subscribes to the file's change and blank events, and LoadData replays every stored
 * index through the same change handler, so initial loading and live edits fill the dictionary the
 * same way. Every change or blank ends by calling the dirty callback when one is given.
 */
namespace HADS
{
    using Agilent.SAPhysics.AlignData;
    using Agilent.SAPhysics.AlignData.CalFiles;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using static Agilent.SAPhysics.AlignData.CalFiles.VWMultiplierInputAttenuationCalFile.VWMultiplierInputAttenuationRow;

    public class VWMultiplierInputAttenFile
    {
        private BaseCalFile m_CalFile;
        /// <summary>
        /// Each value collects one range's start and stop frequency and its per-state values; keys
        /// are the low 16 bits of a flat-file index, or the event index for a new row-file range.
        /// </summary>
        private Dictionary<int, VWMultiplierInputAttenData> m_MultiplierAttenValuesContainer;
        private Action m_DirtyCallback;
        private double m_TemperatureAtAlignment;
        private VWMultiplierInputAttenData.AttenuationStateData.BandCalFile m_CalFileBand;

        /// <summary>
        /// An index carries its entry key in bits 0 to 15 and its field kind in bits 16 and 17;
        /// EntryTypeFlag is the mask and the four constants below are its possible values, so
        /// DetectorFlag equals the mask itself.
        /// </summary>
        public const int EntryTypeFlag = 0x30000;      //Selects what data type information is stored in the other bits.
		public const int StartFrequencyFlag = 0x00000; //Selects StartFrequency storage.
		public const int StopFrequencyFlag = 0x10000;  //Selects StopFrequency storage.
		public const int AttenuatorFlag = 0x20000;     //Selects stored Attenuator Values.
		public const int DetectorFlag = 0x30000;       //Selects stored Detector Values.

        public Dictionary<int, VWMultiplierInputAttenData> MultiplierAttenData
        {
            get { return m_MultiplierAttenValuesContainer; }
        }

        public double TemperatureAtAlignment
        {   
            get { return m_TemperatureAtAlignment; }
        }

        public VWMultiplierInputAttenData.AttenuationStateData.BandCalFile Band
        {
            get { return m_CalFileBand; }
        }

        /// <summary>
        /// Row files contribute only rows whose temperature type equals this setting.
        /// </summary>
        private VWMultiplierInputAttenuationCalFile.VWMultiplierInputAttenuationRow.TemperatureTypeSetting m_TempType;

        /// <summary>
        /// With a null cal file nothing is subscribed and LoadData does nothing, leaving the
        /// dictionary empty. Only the flat-file branch sets the temperature to NaN and the band to
        /// Undefined; for a row file they keep their default values until a row arrives.
        /// </summary>
        public VWMultiplierInputAttenFile(string fileName, Action dirtyCallback, VWMultiplierInputAttenuationCalFile.VWMultiplierInputAttenuationRow.TemperatureTypeSetting tempType = TemperatureTypeSetting.Default)
        {
            m_DirtyCallback = dirtyCallback;
            m_CalFile = AlignDataFactory.Instance.GetCalFile(fileName);
            m_TempType = tempType;

            if(m_CalFile != null)
            {
                if(m_CalFile is BasicCalFile)
                {
                    (m_CalFile as BasicCalFile).ItemChanged += new BasicCalFile.ItemChangedEventHandler(VWMultiplierInputAttenAdjustRowChanged);
                    (m_CalFile as BasicCalFile).Blanked += new BasicCalFile.BlankedEventHandler(VWMulitplierInputAttenAdjustBlanked);

                    m_TemperatureAtAlignment = Double.NaN;
                    m_CalFileBand = VWMultiplierInputAttenData.AttenuationStateData.BandCalFile.Undefined;
                }
                else if(m_CalFile is VWMultiplierInputAttenuationCalFile)
                {
                    (m_CalFile as VWMultiplierInputAttenuationCalFile).ItemChanged += new VWMultiplierInputAttenuationCalFile.ItemChangedEventHandler(VWMultiplierInputAttenAdjustRowChanged);
                    (m_CalFile as VWMultiplierInputAttenuationCalFile).Blanked += new VWMultiplierInputAttenuationCalFile.BlankedEventHandler(VWMulitplierInputAttenAdjustBlanked);
                }
            }

            m_MultiplierAttenValuesContainer = new Dictionary<int, VWMultiplierInputAttenData>();
        }

        /// <summary>
        /// Flat-file handler: the index is split into a key and a field kind, and the key's entry
        /// is created on first sight, so the start, stop and state values of one range may arrive
        /// in any order.
        /// </summary>
        private void VWMultiplierInputAttenAdjustRowChanged(object sender, CalFileChangedEventArgs e)
        {
            VWMultiplierInputAttenData.AttenuationStateData.BandCalFile calFileBand = VWMultiplierInputAttenData.AttenuationStateData.BandCalFile.Undefined;

            if(sender is BasicCalFile)
            {
                BasicCalFile buf = sender as BasicCalFile;

                // The band comes from the file name's last character, compared case-sensitively;
                // any other ending leaves Undefined.
                if(buf.FileName.EndsWith("V"))
                {
                    calFileBand = VWMultiplierInputAttenData.AttenuationStateData.BandCalFile.VBand;
                }
                else if(buf.FileName.EndsWith("W"))
                {
                    calFileBand = VWMultiplierInputAttenData.AttenuationStateData.BandCalFile.WBand;
                }
            }

            int idx = e.Index;
            double value = e.Value;

            // For example, index 0x20005 gives key 5 and kind AttenuatorFlag, while 0x10005 gives
            // key 5 and sets StopFrequency.
            int key = idx & 0xffff;
            VWMultiplierInputAttenData buffer = null;

            if(m_MultiplierAttenValuesContainer.ContainsKey(key))
            {
                buffer = m_MultiplierAttenValuesContainer[key];
            }
            else
            {
                buffer = new VWMultiplierInputAttenData();
                m_MultiplierAttenValuesContainer[key] = buffer;
            }

            int entryType = idx & EntryTypeFlag;

            switch(entryType)
            {
                case StartFrequencyFlag:
                    buffer.StartFrequency = e.Value;
                    break;
                case StopFrequencyFlag:
                    buffer.StopFrequency = e.Value;
                    break;
                case AttenuatorFlag:
                case DetectorFlag:
                    VWMultiplierInputAttenData.AttenuationStateData stateData = new VWMultiplierInputAttenData.AttenuationStateData(idx, calFileBand);

                    // Removing an equal state first lets Add replace it instead of throwing on a
                    // duplicate key.
                    if(m_MultiplierAttenValuesContainer[key].AttenStates.ContainsKey(stateData))
                    {
                        m_MultiplierAttenValuesContainer[key].AttenStates.Remove(stateData);
                    }
                    // Flat-file values always store a detector value of 0, whether the index kind
                    // is attenuator or detector.
                    m_MultiplierAttenValuesContainer[key].AttenStates.Add(stateData, new VWMultiplierInputAttenData.AttenDetectorValue(e.Value, 0));
                    break;
                default:
                    break;
            }

            if(m_DirtyCallback != null)
            {
                m_DirtyCallback();
            }
        }

        /// <summary>
        /// Row-file handler: the row is merged into every existing entry whose start and stop
        /// frequencies equal its own, or else it starts a new entry.
        /// </summary>
        private void VWMultiplierInputAttenAdjustRowChanged(object sender, VWMultiplierInputAttenuationChangedEventArgs e)
        {
            VWMultiplierInputAttenData.AttenuationStateData.BandCalFile calFileBand = VWMultiplierInputAttenData.AttenuationStateData.BandCalFile.Undefined;

            if(e.Value.TemperatureType != m_TempType)
            {
                return;
            }

            if(sender is VWMultiplierInputAttenuationCalFile)
            {
                VWMultiplierInputAttenuationCalFile buf = sender as VWMultiplierInputAttenuationCalFile;

                if(buf.FileName.EndsWith("V"))
                {
                    calFileBand = VWMultiplierInputAttenData.AttenuationStateData.BandCalFile.VBand;
                }
                else if(buf.FileName.EndsWith("W"))
                {
                    calFileBand = VWMultiplierInputAttenData.AttenuationStateData.BandCalFile.WBand;
                }
            }

            // Matching uses exact double equality, so a row merges only when it repeats the same
            // frequencies; several entries can match, and each receives the row.
            IEnumerable<Dictionary<VWMultiplierInputAttenData.AttenuationStateData, VWMultiplierInputAttenData.AttenDetectorValue>> items =
                m_MultiplierAttenValuesContainer.Where(t => (t.Value.StartFrequency == e.Value.StartFrequency) && (t.Value.StopFrequency == e.Value.StopFrequency)).Select(t => t.Value.AttenStates);

            bool idxFound = false;
            VWMultiplierInputAttenData.AttenuationStateData stateData = new VWMultiplierInputAttenData.AttenuationStateData(e.Value);
            stateData.CalFile = calFileBand;

            foreach(var dictionary in items)
            {
                idxFound = true;

                if(dictionary.ContainsKey(stateData))
                {
                    // The stored value object is changed in place, so the dictionary entry keeps
                    // its identity.
                    dictionary[stateData].Attenuator = e.Value.Value;
                    dictionary[stateData].Detector = e.Value.DetectorValue;
                }
                else
                {
                    dictionary.Add(stateData, new VWMultiplierInputAttenData.AttenDetectorValue(e.Value.Value, e.Value.DetectorValue));
                }
            }

            if(!idxFound)
            {
                //The index is not found, due to missing start or stop entries.
                VWMultiplierInputAttenData buf = new VWMultiplierInputAttenData();
                buf.StartFrequency = e.Value.StartFrequency;
                buf.StopFrequency = e.Value.StopFrequency;

                buf.AttenStates.Add(stateData, new VWMultiplierInputAttenData.AttenDetectorValue(e.Value.Value, e.Value.DetectorValue));

                // Stored under the event index, replacing any earlier entry at that index that
                // held a different frequency range.
                m_MultiplierAttenValuesContainer[e.Index] = buf;
            }

            // Only rows of the chosen type reach this point, so the last accepted row sets the
            // reported alignment temperature and band.
            if(e.Value.TemperatureType == m_TempType)
            {
                m_TemperatureAtAlignment = e.Value.Temperature;
                m_CalFileBand = calFileBand;
            }

            if(m_DirtyCallback != null)
            {
                m_DirtyCallback();
            }
        }

        /// <summary>
        /// Blanking empties the dictionary but keeps the last alignment temperature and band.
        /// </summary>
        private void VWMulitplierInputAttenAdjustBlanked(object sender)
        {
            m_MultiplierAttenValuesContainer.Clear();

            if(m_DirtyCallback != null)
            {
                m_DirtyCallback();
            }
        }

        /// <summary>
        /// Replays the file's current contents without clearing first, so a second call overwrites
        /// or merges into existing entries rather than starting over.
        /// </summary>
        public void LoadData()
        {
            if(m_CalFile is BasicCalFile)
            {
                BasicCalFile basicCalFile = m_CalFile as BasicCalFile;
                var args = new CalFileChangedEventArgs();
                foreach(var index in basicCalFile.Indices)
                {
                    //Emulates an ItemChanged event.
                    args.Index = index;
                    // One args object is reused across indices, which works because each handler
                    // reads its fields during the call.
                    args.Value = basicCalFile[index];
                    this.VWMultiplierInputAttenAdjustRowChanged(basicCalFile, args);
                }
            }
            else if(m_CalFile is VWMultiplierInputAttenuationCalFile)
            {
                VWMultiplierInputAttenuationCalFile basicCalFile = m_CalFile as VWMultiplierInputAttenuationCalFile;
                var args = new Agilent.SAPhysics.AlignData.CalFiles.VWMultiplierInputAttenuationChangedEventArgs();
                foreach(int index in basicCalFile.Indices)
                {
                    //Emulates an ItemChanged event.
                    args.Index = index;
                    args.Value = basicCalFile[index];
                    this.VWMultiplierInputAttenAdjustRowChanged(basicCalFile, args);
                }
            }
        }
    }
}
