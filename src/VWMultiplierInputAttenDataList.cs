/*
 * Models calibration bands and merges bands from several calibration files into one list. Each
 * band holds a frequency range and a dictionary that maps a hardware state (three multipliers,
 * mixer state, attenuation type, LO harmonic, band file and IF path) to an attenuator and detector
 * pair. The list's merging constructor flattens every file's bands and sorts them by start and
 * then stop frequency. It then walks them with one pending band: an equal range merges its states
 * in, a later range commits the pending band, and an overlapping range is split at every distinct
 * edge. AttenuationStateData also converts to and from a packed bit field, and SyncIds re-slots
 * another list by the master's frequency ordering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.SAPhysics.AlignData.CalFiles;

namespace HADS
{
    /// <summary>
    /// A band ordered by start frequency and then stop frequency. The merging constructor's sort
    /// and the BinarySearch in SyncIds both rely on this ordering.
    /// </summary>
    public class VWMultiplierInputAttenData : IComparable<VWMultiplierInputAttenData>
    {
        /// <summary>
        /// Keys compare by value through AttenuationStateData.Equals and GetHashCode, so two
        /// separately built but equal states reach the same entry.
        /// </summary>
        private Dictionary<AttenuationStateData, AttenDetectorValue> m_AttenuatorList;

        public double StartFrequency { get; set; }
        public double StopFrequency { get; set; }
        public int Id { get; set; }

        public VWMultiplierInputAttenData()
        {
            // Stays -1 until VWMultiplierInputAttenDataList.Add assigns the band its position.
            Id = -1;
            m_AttenuatorList = new Dictionary<AttenuationStateData, AttenDetectorValue>();
        }

        /// <summary>
        /// Builds a new dictionary and new value objects but reuses the key instances. Merging
        /// states into the copy, as the list constructor does, therefore leaves the source band
        /// untouched.
        /// </summary>
        public VWMultiplierInputAttenData(VWMultiplierInputAttenData copyFrom)
        {
            Id = copyFrom.Id;
            m_AttenuatorList = new Dictionary<AttenuationStateData, AttenDetectorValue>();
            foreach (var keyValue in copyFrom.AttenStates)
            {
                m_AttenuatorList.Add(keyValue.Key, new AttenDetectorValue(keyValue.Value.Attenuator, keyValue.Value.Detector));
            }
            StartFrequency = copyFrom.StartFrequency;
            StopFrequency = copyFrom.StopFrequency;
        }

        /// <summary>
        /// The setter stores the caller's dictionary reference itself rather than a copy.
        /// </summary>
        public Dictionary<AttenuationStateData, AttenDetectorValue> AttenStates
        {
            get { return m_AttenuatorList; }
            set { m_AttenuatorList = value; }
        }

        /// <summary>
        /// Frequency range only; the states are ignored, so bands with equal ranges compare as 0.
        /// Example: [10,20] against [10,30] gives -1 from the stop check.
        /// </summary>
        public int CompareTo(VWMultiplierInputAttenData comparer)
        {
            if (this.StartFrequency < comparer.StartFrequency)
            {
                return -1;
            }
            else if (this.StartFrequency > comparer.StartFrequency)
            {
                return 1;
            }
            else if (this.StopFrequency < comparer.StopFrequency)
            {
                return -1;
            }
            else if (this.StopFrequency > comparer.StopFrequency)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// The underlying values 0 to 3 are exactly what bits 21 and 22 of the packed index hold,
        /// so member order must not change.
        /// </summary>
        public enum MixerState
        {
            Normal,
            Alternate,
            Mix322_5,
            Mix9922_5,
        }

        /// <summary>
        /// A hardware state with value identity over all eight properties, used as a dictionary
        /// key.
        /// </summary>
        public class AttenuationStateData : System.IComparable<AttenuationStateData>, IEquatable<AttenuationStateData>
        {
            /// <summary>
            /// Underlying values matter: AttenuationType is packed into bits 25 and 26,
            /// LoHarmonicMixerType into bits 27 and 28, and every enum's order drives CompareTo.
            /// </summary>
            public enum AttenuationType { Peak, Min, Max };
            public enum IFType { Swept, DIF40, Wideband_750, H1G, DIFExternal }
            public enum LoHarmonicMixerType { PlusTwo, MinusTwo }
            public enum BandCalFile { Undefined, VBand, WBand }

            public FirstLOMultiplier.Multiplier1Setting Multiplier1 { get; set; }
            public FirstLOMultiplier.Multiplier2Setting Multiplier2 { get; set; }
            public VDubbyaMultiplier.Multiplier1Setting Multiplier3 { get; set; }
            public VWMultiplierInputAttenData.MixerState MixerStateType { get; set; }
            public AttenuationType AttenType { get; set; }
            public LoHarmonicMixerType LoHarmonicMixer { get; set; }
            public BandCalFile CalFile { get; set; }
            public IFType IFPath { get; set; }

            public AttenuationStateData(FirstLOMultiplier.Multiplier1Setting mult1, FirstLOMultiplier.Multiplier2Setting mult2, VDubbyaMultiplier.Multiplier1Setting mult3, VWMultiplierInputAttenData.MixerState stateIn, AttenuationType attenTypeIn, LoHarmonicMixerType loHarmonixMixerIn, BandCalFile calFileIn, IFType IFPathIn)
            {
                Multiplier1 = mult1;
                Multiplier2 = mult2;
                Multiplier3 = mult3;
                MixerStateType = stateIn;
                AttenType = attenTypeIn;
                LoHarmonicMixer = loHarmonixMixerIn;
                CalFile = calFileIn;
                IFPath = IFPathIn;
            }

            public AttenuationStateData(AttenuationStateData copyFrom)
            {
                Multiplier1 = copyFrom.Multiplier1;
                Multiplier2 = copyFrom.Multiplier2;
                Multiplier3 = copyFrom.Multiplier3;
                MixerStateType = copyFrom.MixerStateType;
                AttenType = copyFrom.AttenType;
                LoHarmonicMixer = copyFrom.LoHarmonicMixer;
                CalFile = copyFrom.CalFile;
                IFPath = copyFrom.IFPath;
            }

            /// <summary>
            /// Decodes the packed index. Example: (1&lt;&lt;20)|(1&lt;&lt;18)|(2&lt;&lt;21) gives
            /// Multiplier1 x3, Multiplier2 x1, Multiplier3 x2 and mixer state Mix322_5. Each single
            /// bit selects between just two settings, so a clear bit 20 means x2, not x0 or x1.
            /// </summary>
            public AttenuationStateData(int calFileIndex, BandCalFile calFileIn)
            {
                //Mix333MHz:		        (1<<18),	//Selects 333 MHz (x2) as the V band 30 - 50 GHz Multiplier. 
                if ((calFileIndex >> 18 & 0x1) == 0)
                {
                    Multiplier3 = VDubbyaMultiplier.Multiplier1Setting.x1;
                }
                else
                {
                    Multiplier3 = VDubbyaMultiplier.Multiplier1Setting.x2;
                }

                //M1_2nd23_RestoreMultiplier:	(1<<19)	//set to RestoreMultiplier 2 
                if ((calFileIndex >> 19 & 0x1) == 0)
                {
                    Multiplier2 = FirstLOMultiplier.Multiplier2Setting.x1;
                }
                else
                {
                    Multiplier2 = FirstLOMultiplier.Multiplier2Setting.x2;
                }

                //M1_3rd26_RestoreMultiplier:		(1<<20)	//  set to RestoreMultiplier 1 
                if ((calFileIndex >> 20 & 0x1) == 0)
                {
                    Multiplier1 = FirstLOMultiplier.Multiplier1Setting.x2;
                }
                else
                {
                    Multiplier1 = FirstLOMultiplier.Multiplier1Setting.x3;
                }

                //		MixerState_NormalMixerGain:	(0<<21),
                //		MixerState_AlternateMixerGain:	(1<<21),
                //		MixerState_322_5_MixerGain:	(2<<21),
                //		MixerState_99_225_MixerGain:	(3<<21),    
                MixerStateType = (MixerState)((calFileIndex >> 21) & 0x3);
                // Bits 23 and 24 are not read; the attenuation type sits two bits above the mixer
                // state field.
                AttenType = (AttenuationStateData.AttenuationType)((calFileIndex >> 25) & 0x3);
                LoHarmonicMixer = (LoHarmonicMixerType)((calFileIndex >> 27) & 0x3);
                CalFile = calFileIn;
                // The packed index carries no IF bits, so every state decoded this way gets the
                // swept path.
                IFPath = IFType.Swept;
            }

            /// <summary>
            /// Maps a calibration row member by member. A row value with no matching case leaves
            /// the property at its default, the enum's first member. CalFile is never set here, so
            /// it stays Undefined, and Undefined takes part in Equals.
            /// </summary>
            public AttenuationStateData(VWMultiplierInputAttenuationCalFile.VWMultiplierInputAttenuationRow rowData)
            {
                switch (rowData.MixingMode)
                {
                    case VWMultiplierInputAttenuationCalFile.VWMultiplierInputAttenuationRow.MixerState.Normal: MixerStateType = MixerState.Normal; break;
                    case VWMultiplierInputAttenuationCalFile.VWMultiplierInputAttenuationRow.MixerState.Alternate: MixerStateType = MixerState.Alternate; break;
                    case VWMultiplierInputAttenuationCalFile.VWMultiplierInputAttenuationRow.MixerState.Mix322_5MHz: MixerStateType = MixerState.Mix322_5; break;
                    case VWMultiplierInputAttenuationCalFile.VWMultiplierInputAttenuationRow.MixerState.MixLO99_225MHz: MixerStateType = MixerState.Mix9922_5; break;
                }
                switch (rowData.MMM_Multiplier1)
                {
                    case VWMultiplierInputAttenuationCalFile.VWMultiplierInputAttenuationRow.Multiplier1Setting.x0: Multiplier1 = FirstLOMultiplier.Multiplier1Setting.x0; break;
                    case VWMultiplierInputAttenuationCalFile.VWMultiplierInputAttenuationRow.Multiplier1Setting.x1: Multiplier1 = FirstLOMultiplier.Multiplier1Setting.x1; break;
                    case VWMultiplierInputAttenuationCalFile.VWMultiplierInputAttenuationRow.Multiplier1Setting.x2: Multiplier1 = FirstLOMultiplier.Multiplier1Setting.x2; break;
                    case VWMultiplierInputAttenuationCalFile.VWMultiplierInputAttenuationRow.Multiplier1Setting.x3: Multiplier1 = FirstLOMultiplier.Multiplier1Setting.x3; break;
                }
                switch (rowData.MMM_Multiplier2)
                {
                    case VWMultiplierInputAttenuationCalFile.VWMultiplierInputAttenuationRow.Multiplier2Setting.x1: Multiplier2 = FirstLOMultiplier.Multiplier2Setting.x1; break;
                    case VWMultiplierInputAttenuationCalFile.VWMultiplierInputAttenuationRow.Multiplier2Setting.x2: Multiplier2 = FirstLOMultiplier.Multiplier2Setting.x2; break;
                }
                switch (rowData.VDubbya_Multiplier3)
                {
                    case VWMultiplierInputAttenuationCalFile.VWMultiplierInputAttenuationRow.Multiplier2Setting.x1: Multiplier3 = VDubbyaMultiplier.Multiplier1Setting.x1; break;
                    case VWMultiplierInputAttenuationCalFile.VWMultiplierInputAttenuationRow.Multiplier2Setting.x2: Multiplier3 = VDubbyaMultiplier.Multiplier1Setting.x2; break;
                }
                switch (rowData.AttenuationType)
                {
                    case VWMultiplierInputAttenuationCalFile.VWMultiplierInputAttenuationRow.AttenuationTypeSetting.Peak: AttenType = AttenuationType.Peak; break;
                    case VWMultiplierInputAttenuationCalFile.VWMultiplierInputAttenuationRow.AttenuationTypeSetting.Min: AttenType = AttenuationType.Min; break;
                    case VWMultiplierInputAttenuationCalFile.VWMultiplierInputAttenuationRow.AttenuationTypeSetting.Max: AttenType = AttenuationType.Max; break;
                }
                // A harmonic number other than -2 or 2 leaves the default, PlusTwo.
                switch (rowData.LOHarmonicNumber)
                {
                    case -2: LoHarmonicMixer = LoHarmonicMixerType.MinusTwo; break;
                    case 2: LoHarmonicMixer = LoHarmonicMixerType.PlusTwo; break;
                }
                switch (rowData.IFType)
                {
                    case VWMultiplierInputAttenuationCalFile.VWMultiplierInputAttenuationRow.IFTypeSetting.Swept: IFPath = IFType.Swept; break;
                    case VWMultiplierInputAttenuationCalFile.VWMultiplierInputAttenuationRow.IFTypeSetting.DIF40: IFPath = IFType.DIF40; break;
                    case VWMultiplierInputAttenuationCalFile.VWMultiplierInputAttenuationRow.IFTypeSetting.Wideband_750: IFPath = IFType.Wideband_750; break;
                    case VWMultiplierInputAttenuationCalFile.VWMultiplierInputAttenuationRow.IFTypeSetting.H1G: IFPath = IFType.H1G; break;
                    case VWMultiplierInputAttenuationCalFile.VWMultiplierInputAttenuationRow.IFTypeSetting.DIFExternal: IFPath = IFType.DIFExternal; break;
                }
            }

            /// <summary>
            /// Inverse of the int constructor for the packed fields; CalFile and IFPath are not
            /// encoded. Example: x3, x2, x1, Alternate, Min, PlusTwo gives
            /// (1&lt;&lt;20)|(1&lt;&lt;19)|(1&lt;&lt;21)|(1&lt;&lt;25) = 0x2380000. Any Multiplier1
            /// other than x3 leaves bit 20 clear, and the int constructor reads that back as x2.
            /// </summary>
            public uint GetCalFileIndexFlags()
            {
                uint calIndex = 0;

                if (Multiplier1 == FirstLOMultiplier.Multiplier1Setting.x3)
                {
                    calIndex |= 0x1 << 20;
                }

                if (Multiplier2 == FirstLOMultiplier.Multiplier2Setting.x2)
                {
                    calIndex |= 0x1 << 19;
                }

                if (Multiplier3 == VDubbyaMultiplier.Multiplier1Setting.x2)
                {
                    calIndex |= 0x1 << 18;
                }

                //		MixerState_NormalMixerGain:	(0<<21),
                //		MixerState_AlternateMixerGain:	(1<<21),
                //		MixerState_322_5_MixerGain:	(2<<21),
                //		MixerState_99_225_MixerGain:	(3<<21),    
                calIndex |= (uint)MixerStateType << 21;

                calIndex |= (uint)AttenType << 25;
                calIndex |= (uint)LoHarmonicMixer << 27;
                return calIndex;
            }

            /// <summary>
            /// Compares field by field, in declaration order, on the enums' underlying values; it
            /// returns 0 only when all eight match, so it agrees with Equals.
            /// </summary>
            public int CompareTo(AttenuationStateData compareTo)
            {
                if (this.Multiplier1 < compareTo.Multiplier1)
                {
                    return -1;
                }
                else if (this.Multiplier1 > compareTo.Multiplier1)
                {
                    return 1;
                }
                else if (this.Multiplier2 < compareTo.Multiplier2)
                {
                    return -1;
                }
                else if (this.Multiplier2 > compareTo.Multiplier2)
                {
                    return 1;
                }
                else if (this.Multiplier3 < compareTo.Multiplier3)
                {
                    return -1;
                }
                else if (this.Multiplier3 > compareTo.Multiplier3)
                {
                    return 1;
                }
                else if (this.MixerStateType < compareTo.MixerStateType)
                {
                    return -1;
                }
                else if (this.MixerStateType > compareTo.MixerStateType)
                {
                    return 1;
                }
                else if (this.AttenType < compareTo.AttenType)
                {
                    return -1;
                }
                else if (this.AttenType > compareTo.AttenType)
                {
                    return 1;
                }
                else if (this.LoHarmonicMixer < compareTo.LoHarmonicMixer)
                {
                    return -1;
                }
                else if (this.LoHarmonicMixer > compareTo.LoHarmonicMixer)
                {
                    return 1;
                }
                else if (this.CalFile < compareTo.CalFile)
                {
                    return -1;
                }
                else if (this.CalFile > compareTo.CalFile)
                {
                    return 1;
                }
                else if (this.IFPath < compareTo.IFPath)
                {
                    return -1;
                }
                else if (this.IFPath > compareTo.IFPath)
                {
                    return 1;
                }
                return 0;
            }

            public bool Equals(AttenuationStateData other)
            {
                if (other == null)
                {
                    return false;
                }

                return this.Multiplier1 == other.Multiplier1 &&
                        this.Multiplier2 == other.Multiplier2 &&
                        this.Multiplier3 == other.Multiplier3 &&
                        this.MixerStateType == other.MixerStateType &&
                        this.AttenType == other.AttenType &&
                        this.LoHarmonicMixer == other.LoHarmonicMixer &&
                        this.CalFile == other.CalFile &&
                        this.IFPath == other.IFPath;
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                AttenuationStateData other = obj as AttenuationStateData;
                return (other != null && Equals(other));
            }

            /// <summary>
            /// XOR of the eight field hashes, so equal states always hash alike. The properties are
            /// settable, and changing one on a key already in a dictionary changes its hash, so the
            /// dictionary can no longer find that entry.
            /// </summary>
            public override int GetHashCode()
            {
                return Multiplier1.GetHashCode() ^
                    Multiplier2.GetHashCode() ^
                    Multiplier3.GetHashCode() ^
                    MixerStateType.GetHashCode() ^
                    AttenType.GetHashCode() ^
                    LoHarmonicMixer.GetHashCode() ^
                    CalFile.GetHashCode() ^
                    IFPath.GetHashCode();
            }

            /// <summary>
            /// Enum member names in property order, such as
            /// "x3,x1,x2,Normal,Peak,PlusTwo,VBand,Swept".
            /// </summary>
            public override string ToString()
            {
                return Multiplier1.ToString() + "," +
                        Multiplier2.ToString() + "," +
                        Multiplier3.ToString() + "," +
                        MixerStateType.ToString() + "," +
                        AttenType.ToString() + "," +
                        LoHarmonicMixer.ToString() + "," +
                        CalFile.ToString() + "," +
                        IFPath.ToString();
            }
        }

        /// <summary>
        /// Attenuator and detector readings for one state; both default to 0.0.
        /// </summary>
        public class AttenDetectorValue
        {
            public double Attenuator { get; set; }
            public double Detector { get; set; }

            public AttenDetectorValue()
            {
                this.Attenuator = 0.0;
                this.Detector = 0.0;
            }

            public AttenDetectorValue(double attenIn, double detectorIn)
            {
                Attenuator = attenIn;
                Detector = detectorIn;
            }
        }
    }

    public class VWMultiplierInputAttenDataList
    {
        private List<VWMultiplierInputAttenData> m_List;
        /// <summary>
        /// Next Id to hand out. Add and PopLast keep it equal to the list count; SyncIds replaces
        /// the list without changing it.
        /// </summary>
        private int m_NextIndex;

        public VWMultiplierInputAttenDataList()
        {
            m_List = new List<VWMultiplierInputAttenData>();
            m_NextIndex = 0;
        }

        /// <summary>
        /// lastData is the pending band, which is not yet in m_List. It is committed only once a
        /// later item is known not to overlap it, or once the input runs out.
        /// </summary>
        public VWMultiplierInputAttenDataList(IList<VWMultiplierInputAttenFile> calFileData)
        {
            VWMultiplierInputAttenData lastData = null;

            m_List = new List<VWMultiplierInputAttenData>();
            m_NextIndex = 0;
            foreach (var item in
                calFileData.SelectMany(t => t.MultiplierAttenData.Values).OrderBy(t => t))
            {
                if (lastData == null)
                {
                    // Copied so that merging states into the pending band never alters the input
                    // files' data.
                    lastData = new VWMultiplierInputAttenData(item);
                    continue;
                }

                // Same range: the states are merged, and for a duplicate key the value already
                // present is kept.
                if (lastData.StartFrequency == item.StartFrequency
                    && lastData.StopFrequency == item.StopFrequency)
                {
                    CopyAttenData(lastData, item);
                }
                else if (item.StartFrequency >= lastData.StopFrequency)
                {
                    // A range starting at or after the pending stop has no overlap with it.
                    // Example: pending [10,20] and item [20,30] commits [10,20].
                    this.Add(lastData);
                    lastData = new VWMultiplierInputAttenData(item);
                }
                else
                {
                    // Overlap case. The last committed band is popped, giving back its Id, so it
                    // can be re-split too; with nothing committed the pending band stands in.
                    // Example: pending [10,30] and item [20,40] give edges 10, 20, 30, 40 and
                    // pieces [10,20], [20,30] and [30,40].
                    VWMultiplierInputAttenData tempData = null;
                    tempData = m_List.Count > 0 ? this.PopLast() : lastData;
                    List<double> freqTable = new List<double> {
                        tempData.StartFrequency, tempData.StopFrequency,
                        lastData.StartFrequency, lastData.StopFrequency,
                        item.StartFrequency, item.StopFrequency
                    };
                    // Sorting first makes Distinct drop coinciding edges while keeping ascending
                    // order, so no piece has zero width.
                    freqTable.Sort();
                    freqTable = freqTable.Distinct().ToList();

                    List<VWMultiplierInputAttenData> splitBands = new List<VWMultiplierInputAttenData>(freqTable.Count);
                    // Each pass pops the lowest edge as the start and peeks the next as the stop,
                    // which becomes the following start. This yields one piece fewer than the
                    // number of distinct edges.
                    do
                    {
                        VWMultiplierInputAttenData newItem = new VWMultiplierInputAttenData();
                        newItem.StartFrequency = freqTable[0];
                        freqTable.RemoveAt(0);
                        newItem.StopFrequency = freqTable[0];

                        List<VWMultiplierInputAttenData> testList = new List<VWMultiplierInputAttenData>();
                        testList.Add(tempData);
                        testList.Add(lastData);
                        testList.Add(item);
                        foreach (var test in testList)
                        {
                            // A piece lies between consecutive edges, so it is either wholly
                            // inside a band or wholly outside it. A piece in a gap between the
                            // bands gets an empty dictionary.
                            if (newItem.StartFrequency >= test.StartFrequency
                                && newItem.StopFrequency <= test.StopFrequency)
                            {
                                // Test order sets priority: the popped band, then the pending
                                // band, then the item. An earlier band's value wins on a duplicate
                                // key, and values are shared by reference.
                                CopyAttenData(newItem, test);
                            }
                        }
                        splitBands.Add(newItem);
                    } while (freqTable.Count >= 2);

                    // Every piece but the last is committed. The last piece becomes the pending
                    // band, because a later item may still overlap it.
                    for (int i = 0; i < (splitBands.Count - 1); i++)
                    {
                        this.Add(splitBands[i]);
                    }

                    lastData = new VWMultiplierInputAttenData(splitBands[splitBands.Count - 1]);
                }
            }
            // Commits the final pending band; an empty input leaves the list empty.
            if (lastData != null)
            {
                this.Add(lastData);
            }
        }

        /// <summary>
        /// Sorts by start frequency only and leaves m_List in its own order.
        /// </summary>
        public IEnumerable<VWMultiplierInputAttenData> OrderByFreq()
        {
            return m_List.OrderBy(t => t.StartFrequency);
        }

        /// <summary>
        /// Index by position; after SyncIds the position equals the master's index, and a slot may
        /// be null.
        /// </summary>
        public VWMultiplierInputAttenData this[int i]
        {
            get { return m_List[i]; }
        }

        /// <summary>
        /// Overwrites the band's Id with the next index, which equals its position when only Add
        /// and PopLast have changed the list.
        /// </summary>
        public void Add(VWMultiplierInputAttenData newData)
        {
            newData.Id = m_NextIndex;
            m_NextIndex++;
            m_List.Add(newData);
        }

        /// <summary>
        /// On an empty list the indexer gets -1 and throws ArgumentOutOfRangeException before
        /// anything is changed.
        /// </summary>
        public VWMultiplierInputAttenData PopLast()
        {
            VWMultiplierInputAttenData item = m_List[m_List.Count - 1];
            m_List.RemoveAt(m_List.Count - 1);
            m_NextIndex--;
            return item;
        }

        /// <summary>
        /// Checks the position range only; a slot left null by SyncIds still passes.
        /// </summary>
        public bool IsValidBand(int item)
        {
            return item >= 0 && item < m_List.Count;
        }

        /// <summary>
        /// Shallow: the target is cleared, then filled with the same band instances.
        /// </summary>
        public void CopyToList(List<VWMultiplierInputAttenData> list)
        {
            list.Clear();
            list.AddRange(m_List);
        }

        /// <summary>
        /// Rebuilds this list to the master's length, placing each band at the index where the
        /// master holds an equal frequency range. That index also becomes the band's Id. Unmatched
        /// bands are dropped, unfilled slots stay null, and a later band with a duplicate range
        /// overwrites the earlier one. BinarySearch needs the master's list sorted by CompareTo.
        /// </summary>
        public void SyncIds(VWMultiplierInputAttenDataList master)
        {
            List<VWMultiplierInputAttenData> indexedList = new List<VWMultiplierInputAttenData>(master.m_List.Count);
            for (int i = 0; i < master.m_List.Count; ++i)
                indexedList.Add(null);

            foreach (var item in m_List)
            {
                int index = master.m_List.BinarySearch(item);
                if (index >= 0)
                {
                    item.Id = index;
                    indexedList[index] = item;
                }
            }

            m_List = indexedList;
        }

        /// <summary>
        /// Adds each of the second band's entries that the first lacks; existing keys keep the
        /// first band's value, and the added values are shared rather than copied.
        /// </summary>
        private void CopyAttenData(VWMultiplierInputAttenData first, VWMultiplierInputAttenData second)
        {
            foreach (var val in second.AttenStates)
            {
                if (!first.AttenStates.ContainsKey(val.Key))
                {
                    first.AttenStates.Add(val.Key, val.Value);
                }
            }
        }
    }
}
