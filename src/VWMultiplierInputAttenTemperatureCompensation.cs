/*
 * Computes a temperature correction for the V/W-band multiplier input attenuator, selected by
 * multiplier, mixer, LO-harmonic and band state. DoTempComp is the entry point. Unless FamilyOnly
 * is set, it first tries a per-unit delta interpolated from hot and cold attenuation alignment
 * data. When no matching entry exists, it falls back to a family polynomial curve keyed by
 * TempCompCurveState and parsed from a calibration table. Bind must run first, because it creates
 * the collections and the four attenuation files in the fixed order the other methods index by
 * position. Cal-file change events only mark data stale; reloading happens lazily on the next
 * compensation or sync call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Management;
using Agilent.CommonBaseband.HWControl;
using System.Xml.Serialization;
using Keysight.Physics.IVIDriverAdapter;
using Agilent.PhysicsDSPServices;
using Agilent.PhysicsServices;
using Agilent.SA.Physics.DAQDrivers;
using Agilent.Physics;
using Agilent.Physics.NativeWrapper;
using Agilent.PeripheralServices.PowerController;
using Agilent.SAServices;
using Agilent.SAPhysics;
using Agilent.Physics.USB;
using Agilent.SAPhysics.DSPSignal;
using Agilent.Physics.DynamicBuffer;
using Agilent.Physics.ExternalWaveformCapture;
using Agilent.SA.BackusDsp;
using Agilent.Physics.HardwareManager;
using PhysicsRevision;
using Agilent.SAPhysics.Interfaces04;
using Agilent.SAPhysics.Interfaces05;
using Agilent.SAPhysics.Interfaces07;
using Agilent.SAPhysics.Interfaces10;
using Agilent.SAPhysics.Interfaces11;
using Agilent.SAPhysics.Interfaces12;
using Agilent.SAPhysics.Interfaces13;
using Agilent.SAPhysics.Interfaces14;
using Agilent.SAPhysics.Interfaces17;
using Agilent.SAPhysics.Interfaces18;
using Agilent.SAPhysics.Interfaces19;
using Agilent.SAPhysics.Interfaces24;
using Agilent.SAPhysics.Interfaces26;
using Agilent.Physics.AlignDataLayer;
using BlockMemoryManager;
using Agilent.Physics.AdvancedMath;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.Containers;
using SAKATypes = Keysight.SAPhysics.Interfaces30.Interfaces.SAKADefinitions;
using Agilent.PhysicsDSPServices.NonCombDSPServices;
using Agilent.Physics.SourceSegmentCtrl;
using Agilent.SAPhysics.AlignData.EDCFiles;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.SAPhysics.AlignData.ModelFiles;
using Agilent.SAPhysics.AlignData.InstrFiles;
using Agilent.SAPhysics.AlignData.HCFiles;
using Agilent.SAPhysics.AlignData.IMXFiles;
using Keysight.SAPhysics.Interfaces30.Interfaces;
using Keysight.SAPhysics.Interfaces30;
using Agilent.Physics.ExternalMixerUSBMonitor;
using Agilent.ChillerManaged;

namespace HADS
{
    /// <summary>
    /// Key for the family curves. Equality and hashing cover all six settings, so two instances
    /// built from the same settings find the same curve in a dictionary.
    /// </summary>
    public class TempCompCurveState : IComparable<TempCompCurveState>, IEquatable<TempCompCurveState>
    {
        public FirstLOMultiplier.Multiplier1Setting Multiplier1 { get; set; }
        public FirstLOMultiplier.Multiplier2Setting Multiplier2 { get; set; }
        public VDubbyaMultiplier.Multiplier1Setting Multiplier3 { get; set; }
        public VWMultiplierInputAttenData.AttenuationStateData.LoHarmonicMixerType LoHarmonic { get; set; }
        public VWMultiplierInputAttenData.MixerState MixerType { get; set; }
        public VWMultiplierInputAttenData.AttenuationStateData.BandCalFile Band { get; set; }

        public TempCompCurveState(
            FirstLOMultiplier.Multiplier1Setting mult1,
            FirstLOMultiplier.Multiplier2Setting mult2,
            VDubbyaMultiplier.Multiplier1Setting mult3,
            VWMultiplierInputAttenData.AttenuationStateData.LoHarmonicMixerType loHarm,
            VWMultiplierInputAttenData.MixerState mixerState,
            VWMultiplierInputAttenData.AttenuationStateData.BandCalFile bandIn)
        {
            Multiplier1 = mult1;
            Multiplier2 = mult2;
            Multiplier3 = mult3;
            LoHarmonic = loHarm;
            MixerType = mixerState;
            Band = bandIn;
        }

        /// <summary>
        /// Decodes a packed integer: bits 0–1 give Multiplier1, bit 2 Multiplier2, bit 3
        /// Multiplier3, bit 4 LoHarmonic, bits 5–6 MixerType and bit 7 Band. For example, 0x95
        /// (149) decodes to Multiplier1 x1, Multiplier2 x2, Multiplier3 x1, MinusTwo, Normal and
        /// WBand.
        /// </summary>
        public TempCompCurveState(int key)
        {
            switch (key & 0x3)
            {
                case 0x0:
                    Multiplier1 = FirstLOMultiplier.Multiplier1Setting.x0;
                    break;
                case 0x1:
                    Multiplier1 = FirstLOMultiplier.Multiplier1Setting.x1;
                    break;
                case 0x2:
                    Multiplier1 = FirstLOMultiplier.Multiplier1Setting.x2;
                    break;
                case 0x3:
                    Multiplier1 = FirstLOMultiplier.Multiplier1Setting.x3;
                    break;
            }

            switch ((key >> 2) & 0x1)
            {
                case 0x0:
                    Multiplier2 = FirstLOMultiplier.Multiplier2Setting.x1;
                    break;
                case 0x1:
                    Multiplier2 = FirstLOMultiplier.Multiplier2Setting.x2;
                    break;
            }

            switch ((key >> 3) & 0x1)
            {
                case 0x0:
                    Multiplier3 = VDubbyaMultiplier.Multiplier1Setting.x1;
                    break;
                case 0x1:
                    Multiplier3 = VDubbyaMultiplier.Multiplier1Setting.x2;
                    break;
            }

            switch ((key >> 4) & 0x1)
            {
                case 0x0:
                    LoHarmonic = VWMultiplierInputAttenData.AttenuationStateData.LoHarmonicMixerType.PlusTwo;
                    break;
                case 0x1:
                    LoHarmonic = VWMultiplierInputAttenData.AttenuationStateData.LoHarmonicMixerType.MinusTwo;
                    break;
            }

            // Unlike the single-bit fields, this two-bit field uses all four of its values.
            switch ((key >> 5) & 0x3)
            {
                case 0x0:
                    MixerType = VWMultiplierInputAttenData.MixerState.Normal;
                    break;
                case 0x1:
                    MixerType = VWMultiplierInputAttenData.MixerState.Alternate;
                    break;
                case 0x2:
                    MixerType = VWMultiplierInputAttenData.MixerState.Mix322_5;
                    break;
                case 0x3:
                    MixerType = VWMultiplierInputAttenData.MixerState.Mix9922_5;
                    break;
            }

            // Bits above 7 are ignored, so a key of 0x195 decodes exactly like 0x95.
            switch ((key >> 7) & 0x1)
            {
                case 0x0:
                    Band = VWMultiplierInputAttenData.AttenuationStateData.BandCalFile.VBand;
                    break;
                case 0x1:
                    Band = VWMultiplierInputAttenData.AttenuationStateData.BandCalFile.WBand;
                    break;
            }
        }

        #region Overrides for ordering and typing

        public bool Equals(TempCompCurveState other)
        {
            if (other == null)
            {
                return false;
            }

            return this.Multiplier1 == other.Multiplier1
                && this.Multiplier2 == other.Multiplier2
                && this.Multiplier3 == other.Multiplier3
                && this.MixerType == other.MixerType
                && this.LoHarmonic == other.LoHarmonic
                && this.Band == other.Band;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            return (obj is TempCompCurveState) && Equals(obj as TempCompCurveState);
        }

        /// <summary>
        /// XOR of the six enum hashes. Equal states always hash alike, as Dictionary lookup
        /// requires. Different states may collide, which costs only an extra Equals call.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Multiplier1.GetHashCode()
                ^ this.Multiplier2.GetHashCode()
                ^ this.Multiplier3.GetHashCode()
                ^ this.MixerType.GetHashCode()
                ^ this.LoHarmonic.GetHashCode()
                ^ this.Band.GetHashCode();
        }

        /// <summary>
        /// Orders lexicographically by Multiplier1, Multiplier2, Multiplier3, MixerType, LoHarmonic
        /// and then Band, comparing underlying enum values. This field order differs from the bit
        /// layout of the integer key, where LoHarmonic sits below MixerType. compareTo is read
        /// without a null check.
        /// </summary>
        public int CompareTo(TempCompCurveState compareTo)
        {
            if (this.Multiplier1 < compareTo.Multiplier1)
            {
                return -1;
            }
            else if (this.Multiplier1 > compareTo.Multiplier1)
            {
                return 1;
            }

            if (this.Multiplier2 < compareTo.Multiplier2)
            {
                return -1;
            }
            else if (this.Multiplier2 > compareTo.Multiplier2)
            {
                return 1;
            }

            if (this.Multiplier3 < compareTo.Multiplier3)
            {
                return -1;
            }
            else if (this.Multiplier3 > compareTo.Multiplier3)
            {
                return 1;
            }

            if (this.MixerType < compareTo.MixerType)
            {
                return -1;
            }
            else if (this.MixerType > compareTo.MixerType)
            {
                return 1;
            }

            if (this.LoHarmonic < compareTo.LoHarmonic)
            {
                return -1;
            }
            else if (this.LoHarmonic > compareTo.LoHarmonic)
            {
                return 1;
            }

            if (this.Band < compareTo.Band)
            {
                return -1;
            }
            else if (this.Band > compareTo.Band)
            {
                return 1;
            }

            return 0;
        }

        #endregion // Overrides for ordering and typing
    }

    [CompensatorType(CompensatorAttributeType.CompensatorType.GainCompensator,
        CompensatorAttributeType.CompensatorImplementationType.HardwareCompensation)]
    public class vwMultiplierInputAttenautionTemperatureCompensation : Compensator
    {
        private BasicCalFile m_CalFile;
        /// <summary>
        /// Set by Bind and by every cal-file change event. GetFamilyTempComp reparses the family
        /// table while it is set and clears it only after LoadCalTable returns normally.
        /// </summary>
        private bool m_TableStale;
        /// <summary>
        /// Family curves: polynomial coefficients for each state, stored highest power first and
        /// rebuilt from m_CalFile by LoadCalTable.
        /// </summary>
        private Dictionary<TempCompCurveState, List<double>> m_TempCompCurves;

        public class TempCompAttenDeltas
        {
            /// <summary>
            /// Maps temperature to (attenuation state → delta) for one frequency. SortedList keeps
            /// temperatures ascending, which the binary search and neighbour lookup in
            /// GetAttenuatorDeltaFromAlignment depend on.
            /// </summary>
            private SortedList<double, Dictionary<VWMultiplierInputAttenData.AttenuationStateData, double>> m_TempCurves;
            public SortedList<double, Dictionary<VWMultiplierInputAttenData.AttenuationStateData, double>> TemperatureList { get { return m_TempCurves; } }
            public TempCompAttenDeltas()
            {
                m_TempCurves = new SortedList<double, Dictionary<VWMultiplierInputAttenData.AttenuationStateData, double>>();
            }
        }

        private enum ParseState { Idle, CurveSize, CurveItems };

        /// <summary>
        /// Maps frequency to per-temperature deltas. AddAttenuatorDelta fills it and
        /// GetAttenuatorDeltaFromAlignment reads it; both look frequencies up by exact match on the
        /// double key.
        /// </summary>
        private SortedList<double, TempCompAttenDeltas> m_TempCompDeltas;

        /// <summary>
        /// Temperature the compensation is evaluated at, set through CurrentTemp. Every
        /// compensation path compares against it or takes a difference from it.
        /// </summary>
        private double m_CurrentTemperature;

        /// <summary>
        /// When true, DoTempComp skips the per-unit hot/cold lookup and uses only the family curve.
        /// Bind resets it to false.
        /// </summary>
        private bool m_FamilyOnly;

        #region Calfile members
        /// <summary>
        /// Bind fixes the index order: 0 is V hot, 1 W hot, 2 V cold and 3 W cold. ReloadAttenData
        /// and GetAttenuatorDelta pick files by these positions.
        /// </summary>
        private List<VWMultiplierInputAttenFile> m_CalFileData;

        private VWMultiplierInputAttenDataList m_HotAttenValuesContainer;
        private VWMultiplierInputAttenDataList m_ColdAttenValuesContainer;
        /// <summary>
        /// Raised by the AttenDataDirty callback given to each attenuation file and cleared by
        /// ReloadAttenData. It starts false, so the hot and cold containers stay null until it has
        /// been raised once and a reload has run.
        /// </summary>
        private bool m_AttenDataDirty;
        #endregion //Cal file members

        #region Properties

        public double CurrentTemp
        {
            get
            {
                return m_CurrentTemperature;
            }
            set
            {
                m_CurrentTemperature = value;
            }
        }

        public bool FamilyOnly
        {
            get
            {
                return m_FamilyOnly;
            }
            set
            {
                m_FamilyOnly = value;
            }
        }

        #endregion //Properties

        #region Overrides

        public override void Bind(HardwareManager hwMgr)
        {
            m_TableStale = true;
            // Bind replaces every table. Deltas added through AddAttenuatorDelta before a rebind
            // are dropped, and the family table is reparsed on its next use.
            m_TempCompCurves = new Dictionary<TempCompCurveState, List<double>>();
            m_TempCompDeltas = new SortedList<double, TempCompAttenDeltas>();
            m_FamilyOnly = false;
            // The as cast gives null when the file is missing or of another type. LoadCalTable
            // then returns early, the curve set stays empty and the family compensation is 0.
            m_CalFile = AlignDataFactory.Instance.GetCalFile("VWMultiplierInputAttenTemperatureCompensation") as BasicCalFile;
            if (m_CalFile != null)
            {
                m_CalFile.ItemChanged += CalFileChanged;
            }

            //Attenuation tables
            m_CalFileData = new List<VWMultiplierInputAttenFile>();
            m_CalFileData.Add(new VWMultiplierInputAttenFile("VWMultiplierInputAttenAdjustV", AttenDataDirty, VWMultiplierInputAttenuationCalFile.VWMultiplierInputAttenuationRow.TemperatureTypeSetting.Hot));
            m_CalFileData.Add(new VWMultiplierInputAttenFile("VWMultiplierInputAttenAdjustW", AttenDataDirty, VWMultiplierInputAttenuationCalFile.VWMultiplierInputAttenuationRow.TemperatureTypeSetting.Hot));
            m_CalFileData.Add(new VWMultiplierInputAttenFile("VWMultiplierInputAttenAdjustV", AttenDataDirty, VWMultiplierInputAttenuationCalFile.VWMultiplierInputAttenuationRow.TemperatureTypeSetting.Cold));
            m_CalFileData.Add(new VWMultiplierInputAttenFile("VWMultiplierInputAttenAdjustW", AttenDataDirty, VWMultiplierInputAttenuationCalFile.VWMultiplierInputAttenuationRow.TemperatureTypeSetting.Cold));
        }

        #endregion //Overrides

        #region Cal File Readers

        public override void Init()
        {
            base.Init();
        }

        /// <summary>
        /// Handed to each attenuation file in Bind as its change callback. It only flags the data,
        /// so the reload waits for the next sync or compensation call.
        /// </summary>
        private void AttenDataDirty()
        {
            m_AttenDataDirty = true;
        }

        public void CalFileChanged(object sender, CalFileChangedEventArgs e)
        {
            m_TableStale = true;
        }

        /// <summary>
        /// Parses the cal table into one curve per state.
        /// Vertical format bc it has mixed datatypes
        ///  1a: [(int)key]
        ///  1b: [(int)curve size]
        ///  1c: [(double)coefficient..]
        /// </summary>
        private void LoadCalTable()
        {
            if (m_CalFile == null)
            {
                return;
            }

            // Copying into a SortedDictionary visits entries in ascending integer index, which the
            // vertical format needs: a curve's key, size and coefficients must arrive in that
            // order.
            SortedDictionary<int, double> CalTable = new SortedDictionary<int, double>(m_CalFile.GetTable());

            ParseState state = ParseState.Idle;

            TempCompCurveState key = null;
            List<double> curve = null;

            int curveSize = 0;

            // Curves are cleared before parsing, so a state missing from the new table stops being
            // compensated.
            m_TempCompCurves.Clear();
            foreach (KeyValuePair<int, double> pair in CalTable)
            {
                switch (state)
                {
                    case ParseState.Idle:
                        // The key is stored as a double and truncated to int before bit decoding;
                        // 149.0 becomes 0x95.
                        key = new TempCompCurveState((int)pair.Value);
                        state = ParseState.CurveSize;
                        break;

                    case ParseState.CurveSize:
                        curveSize = (int)pair.Value;
                        curve = new List<double>();
                        state = ParseState.CurveItems;
                        break;

                    case ParseState.CurveItems:
                        curve.Add(pair.Value);
                        // A curve is stored only once it holds exactly curveSize coefficients. For
                        // example, entries 149, 3, 0.01, 0.5, 1 store [0.01, 0.5, 1] under state
                        // 0x95, while a curve cut short by the end of the table is dropped. A
                        // second curve with an equal state makes Dictionary.Add throw
                        // ArgumentException, leaving the dictionary partly filled and m_TableStale
                        // still set.
                        if (curve.Count == curveSize)
                        {
                            m_TempCompCurves.Add(key, curve);
                            state = ParseState.Idle;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Records a per-unit delta under an exact frequency. At that frequency, it goes into the
        /// bucket of the lowest stored temperature at or above currentTemperature. A new bucket
        /// keyed by currentTemperature is created only when every stored temperature is lower.
        /// </summary>
        public void AddAttenuatorDelta(
            double frequency,
            double currentTemperature,
            VWMultiplierInputAttenData.AttenuationStateData key,
            double delta)
        {
            TempCompAttenDeltas tempVal;

            bool notFound = false;

            if (!m_TempCompDeltas.TryGetValue(frequency, out tempVal))
            {
                notFound = true;
                tempVal = new TempCompAttenDeltas();
            }

            // With buckets at 25 and 40, a delta at 30 joins the 40 bucket, and a delta at 50
            // creates a new bucket at 50.
            var query = tempVal.TemperatureList.FirstOrDefault(x => x.Key >= currentTemperature);

            // No stored temperature is at or above currentTemperature, so FirstOrDefault has
            // returned the default pair, whose Value is null.
            if (query.Equals(default(KeyValuePair<double, Dictionary<VWMultiplierInputAttenData.AttenuationStateData, double>>)))
            {
                Dictionary<VWMultiplierInputAttenData.AttenuationStateData, double> myNewDict = new Dictionary<VWMultiplierInputAttenData.AttenuationStateData, double>();
                myNewDict.Add(key, delta);
                tempVal.TemperatureList.Add(currentTemperature, myNewDict);
            }
            else
            {
                // Indexer assignment overwrites an existing delta for the same state instead of
                // throwing.
                query.Value[key] = delta;
            }

            // A new TempCompAttenDeltas is added to the frequency map only after it holds its
            // first entry.
            if (notFound)
            {
                m_TempCompDeltas.Add(frequency, tempVal);
            }
        }

        private void ReloadAttenData()
        {
            // Each container combines the V and W files of one temperature setting, using the
            // positions fixed in Bind.
            m_HotAttenValuesContainer = new VWMultiplierInputAttenDataList(new List<VWMultiplierInputAttenFile>() { m_CalFileData[0], m_CalFileData[1] });
            m_ColdAttenValuesContainer = new VWMultiplierInputAttenDataList(new List<VWMultiplierInputAttenFile>() { m_CalFileData[2], m_CalFileData[3] });

            m_AttenDataDirty = false;
        }

        /// <summary>
        /// Reloads first when flagged, so the fresh containers are the ones whose ids are
        /// synchronised with masterList. A container that is still null is skipped.
        /// </summary>
        public void SyncAttenuationContainer(VWMultiplierInputAttenDataList masterList)
        {
            if (m_AttenDataDirty)
            {
                ReloadAttenData();
            }

            if (m_HotAttenValuesContainer != null)
            {
                m_HotAttenValuesContainer.SyncIds(masterList);
            }

            if (m_ColdAttenValuesContainer != null)
            {
                m_ColdAttenValuesContainer.SyncIds(masterList);
            }
        }

        #endregion //Cal file readers

        #region Compensations

        /// <summary>
        /// Runs in a fixed order: the compensation-state check, the NaN alignment check and the two
        /// current-temperature checks each return 0 before any work. Then it reloads the hot/cold
        /// data if flagged, tries the per-unit Lagrange delta unless FamilyOnly is set, and
        /// otherwise uses the family curve.
        /// </summary>
        public double DoTempComp(
            double temperatureAtAlignment,
            double freq,
            int id,
            FirstLOMultiplier.Multiplier1Setting mult1State,
            FirstLOMultiplier.Multiplier2Setting mult2State,
            VDubbyaMultiplier.Multiplier1Setting mult3State,
            VWMultiplierInputAttenData.MixerState mixerState,
            VWMultiplierInputAttenData.AttenuationStateData.LoHarmonicMixerType loHarmonic,
            VWMultiplierInputAttenData.AttenuationStateData.BandCalFile band,
            VWMultiplierInputAttenData.AttenuationStateData.IFType ifPath,
            Tuple<double, double, double> attenVals)
        {
            double compensation = 0.0;

            if (!CompensationState)
            {
                return 0.0;
            }

            if (double.IsNaN(temperatureAtAlignment))
            {
                return 0;
            }

            // These two exact current-temperature values return 0 before any data is reloaded or
            // looked up.
            if (m_CurrentTemperature == -275d
                || m_CurrentTemperature == 99d)
            {
                return 0d;
            }

            if (m_AttenDataDirty)
            {
                ReloadAttenData();
            }

            if (!m_FamilyOnly)
            {
                bool deltaFound;

                compensation = GetAttenuatorDelta(
                    temperatureAtAlignment,
                    freq,
                    id,
                    mult1State,
                    mult2State,
                    mult3State,
                    mixerState,
                    loHarmonic,
                    band,
                    ifPath,
                    attenVals,
                    out deltaFound);

                // A per-unit result of 0 with deltaFound true is still returned; only a missing
                // entry falls back to the family curve.
                if (deltaFound)
                {
                    return compensation;
                }
            }

            compensation = this.GetFamilyTempComp(
                    temperatureAtAlignment,
                    mult1State,
                    mult2State,
                    mult3State,
                    mixerState,
                    loHarmonic,
                    band);

            return compensation;
        }

        /// <summary>
        /// Reparses the family table when stale, then evaluates the curve for this state as a
        /// polynomial in (current temperature − alignment temperature). A state with no curve
        /// yields 0.
        /// </summary>
        public double GetFamilyTempComp(
            double temperatureAtAlignment,
            FirstLOMultiplier.Multiplier1Setting mult1State,
            FirstLOMultiplier.Multiplier2Setting mult2State,
            VDubbyaMultiplier.Multiplier1Setting mult3State,
            VWMultiplierInputAttenData.MixerState mixerState,
            VWMultiplierInputAttenData.AttenuationStateData.LoHarmonicMixerType loHarmonic,
            VWMultiplierInputAttenData.AttenuationStateData.BandCalFile band)
        {
            double compensation = 0.0;

            if (m_TableStale)
            {
                this.LoadCalTable();
                m_TableStale = false;
            }

            TempCompCurveState myState = new TempCompCurveState(mult1State, mult2State, mult3State, loHarmonic, mixerState, band);

            List<double> tempCurve;

            if (m_TempCompCurves.TryGetValue(myState, out tempCurve))
            {
                // Coefficients run from the highest power down to the constant. For example, curve
                // [0.01, 0.5, 1] with tempDelta 10 gives 0.01·100 + 0.5·10 + 1 = 7.
                double tempDelta = m_CurrentTemperature - temperatureAtAlignment;

                double q = tempCurve.Count - 1;
                for (int i = 0; i < tempCurve.Count; ++i)
                {
                    compensation += tempCurve[i] * Math.Pow(tempDelta, q);
                    --q;
                }
            }

            // Math.Round rounds half to even, so a raw 2.5 becomes 2 and 3.5 becomes 4.
            return Math.Round(compensation);
        }

        /// <summary>
        /// Looks up the deltas recorded by AddAttenuatorDelta for this exact frequency and
        /// interpolates them in temperature at m_CurrentTemperature. An unknown frequency returns 0
        /// with found false.
        /// </summary>
        public double GetAttenuatorDeltaFromAlignment(
            double temperatureAtAlignment,
            double frequency,
            FirstLOMultiplier.Multiplier1Setting mult1State,
            FirstLOMultiplier.Multiplier2Setting mult2State,
            VDubbyaMultiplier.Multiplier1Setting mult3State,
            VWMultiplierInputAttenData.MixerState mixerState,
            VWMultiplierInputAttenData.AttenuationStateData.LoHarmonicMixerType loHarmonic,
            VWMultiplierInputAttenData.AttenuationStateData.BandCalFile band,
            VWMultiplierInputAttenData.AttenuationStateData.IFType ifPath,
            Tuple<double, double, double> attenVals,
            out bool found)
        {
            double delta = 0.0;
            found = false;

            TempCompAttenDeltas tempVal;

            if (m_TempCompDeltas.TryGetValue(frequency, out tempVal))
            {
                // With a single bucket, it interpolates between that bucket's delta at its
                // temperature and 0 at the alignment temperature. For example, a delta of 4 stored
                // at 45, alignment at 25 and current temperature 35 give 4 + (35 − 45)(0 − 4)/(25
                // − 45) = 2.
                if (tempVal.TemperatureList.Count == 1)
                {
                    delta = GetDeltaFromTempList(tempVal.TemperatureList.Values[0],
                                mult1State,
                                mult2State,
                                mult3State,
                                mixerState,
                                loHarmonic,
                                band,
                                ifPath,
                                attenVals,
                                out found);

                    return InterpolateAttenuation(tempVal.TemperatureList.Keys[0], temperatureAtAlignment, delta, 0.0, m_CurrentTemperature);
                }
                else
                {
                    // ToList copies the ascending keys so List.BinarySearch returns either an
                    // exact index or the bitwise complement of the insertion point.
                    int index = tempVal.TemperatureList.Keys.ToList().BinarySearch(m_CurrentTemperature);
                    if (index >= 0)
                    {
                        return GetDeltaFromTempList(tempVal.TemperatureList.Values[index],
                                mult1State,
                                mult2State,
                                mult3State,
                                mixerState,
                                loHarmonic,
                                band,
                                ifPath,
                                attenVals,
                                out found);
                    }
                    else
                    {
                        index = ~index;

                        // Above the hottest stored temperature, the hottest bucket is used
                        // unchanged with no extrapolation; the index == 0 branch does the same
                        // with the coldest bucket.
                        if (index == tempVal.TemperatureList.Count)
                        {
                            return GetDeltaFromTempList(tempVal.TemperatureList.Values[tempVal.TemperatureList.Count - 1],
                                mult1State,
                                mult2State,
                                mult3State,
                                mixerState,
                                loHarmonic,
                                band,
                                ifPath,
                                attenVals,
                                out found);
                        }
                        else if (index == 0)
                        {
                            return GetDeltaFromTempList(tempVal.TemperatureList.Values[0],
                                mult1State,
                                mult2State,
                                mult3State,
                                mixerState,
                                loHarmonic,
                                band,
                                ifPath,
                                attenVals,
                                out found);
                        }
                        else
                        {
                            // Between two buckets, it interpolates linearly. For example, buckets
                            // at 20 and 40 with deltas 2 and 6 and a current temperature of 30
                            // give 2 + 10·4/20 = 4. If the lower bucket lacks the state, control
                            // falls through and returns 0 with found false.
                            double lowerTemperature = GetDeltaFromTempList(tempVal.TemperatureList.Values[index - 1],
                                                        mult1State,
                                                        mult2State,
                                                        mult3State,
                                                        mixerState,
                                                        loHarmonic,
                                                        band,
                                                        ifPath,
                                                        attenVals,
                                                        out found);

                            if (found)
                            {
                                double upperTemperature = GetDeltaFromTempList(tempVal.TemperatureList.Values[index],
                                                            mult1State,
                                                            mult2State,
                                                            mult3State,
                                                            mixerState,
                                                            loHarmonic,
                                                            band,
                                                            ifPath,
                                                            attenVals,
                                                            out found);

                                // At this point found reflects only the upper lookup; a missing
                                // upper state contributes 0 to the interpolation.
                                return InterpolateAttenuation(tempVal.TemperatureList.Keys[index - 1], tempVal.TemperatureList.Keys[index], lowerTemperature, upperTemperature, m_CurrentTemperature);
                            }
                        }
                    }
                }
            }

            return delta;
        }

        /// <summary>
        /// Builds a per-unit delta from three points: the cold alignment, the current alignment
        /// temperature with delta 0, and the hot alignment. Each end delta is that file's stored
        /// attenuator value minus attenVals.Item1.
        /// </summary>
        public double GetAttenuatorDelta(
            double temperatureAtAlignment,
            double frequency,
            int id,
            FirstLOMultiplier.Multiplier1Setting mult1State,
            FirstLOMultiplier.Multiplier2Setting mult2State,
            VDubbyaMultiplier.Multiplier1Setting mult3State,
            VWMultiplierInputAttenData.MixerState mixerState,
            VWMultiplierInputAttenData.AttenuationStateData.LoHarmonicMixerType loHarmonic,
            VWMultiplierInputAttenData.AttenuationStateData.BandCalFile band,
            VWMultiplierInputAttenData.AttenuationStateData.IFType ifPath,
            Tuple<double, double, double> attenVals,
            out bool found)
        {
            double attenuationValue = 0.0;
            found = false;

            // Only Peak entries are looked up; the query must match a stored AttenuationStateData
            // on every field for TryGetValue to find it.
            VWMultiplierInputAttenData.AttenuationStateData query = new VWMultiplierInputAttenData.AttenuationStateData(mult1State, mult2State, mult3State, mixerState, VWMultiplierInputAttenData.AttenuationStateData.AttenuationType.Peak, loHarmonic, band, ifPath);

            VWMultiplierInputAttenData.AttenDetectorValue myHotAttenDetector;
            VWMultiplierInputAttenData.AttenDetectorValue myColdAttenDetector;

            // A missing container entry at id, or a state missing from either temperature's data,
            // returns 0 with found false, so DoTempComp falls back to the family curve.
            if (m_HotAttenValuesContainer[id] == null
                || m_ColdAttenValuesContainer[id] == null
                || !m_HotAttenValuesContainer[id].AttenStates.TryGetValue(query, out myHotAttenDetector)
                || !m_ColdAttenValuesContainer[id].AttenStates.TryGetValue(query, out myColdAttenDetector))
            {
                return attenuationValue;
            }

            double[] myTemps = new double[3];
            double[] myAttens = new double[3];
            // For any band other than V or W, both end temperatures stay 0.0.
            switch (band)
            {
                case VWMultiplierInputAttenData.AttenuationStateData.BandCalFile.VBand:
                    {
                        myTemps[0] = m_CalFileData[2].TemperatureAtAlignment;
                        myTemps[2] = m_CalFileData[0].TemperatureAtAlignment;
                    }
                    break;
                case VWMultiplierInputAttenData.AttenuationStateData.BandCalFile.WBand:
                    {
                        myTemps[0] = m_CalFileData[3].TemperatureAtAlignment;
                        myTemps[2] = m_CalFileData[1].TemperatureAtAlignment;
                    }
                    break;
            }

            myTemps[1] = temperatureAtAlignment;

            // For example, a cold temperature of 0 with stored 12, a hot temperature of 50 with
            // stored 7, Item1 of 10 and alignment at 25 give points (0, 2), (25, 0) and (50, −3).
            myAttens[0] = myColdAttenDetector.Attenuator - attenVals.Item1;
            myAttens[1] = 0.0;
            myAttens[2] = myHotAttenDetector.Attenuator - attenVals.Item1;

            // Outside the cold-to-hot span the nearest end delta is held. Inside it, a parabola
            // through the three points is evaluated, which returns exactly 0 at the alignment
            // temperature.
            if (m_CurrentTemperature < myTemps[0])
            {
                attenuationValue = myAttens[0];
            }
            else if (m_CurrentTemperature > myTemps[2])
            {
                attenuationValue = myAttens[2];
            }
            else
            {
                attenuationValue = PolynomialFit.SecondOrderLagrangeInterpolation(myTemps, myAttens, m_CurrentTemperature);
            }

            found = true;
            return Math.Round(attenuationValue);
        }

        /// <summary>
        /// Returns the stored delta for this state, shifted when the three attenuator values are
        /// not all equal. It subtracts 0.6 when only Item1 equals Item2 and adds 0.4 when only
        /// Item1 equals Item3, so (10, 10, 20) gives delta − 0.6 and three distinct values leave
        /// the delta as stored. A missing state returns 0 with found false.
        /// </summary>
        private double GetDeltaFromTempList(
            Dictionary<VWMultiplierInputAttenData.AttenuationStateData, double> tempList,
            FirstLOMultiplier.Multiplier1Setting mult1State,
            FirstLOMultiplier.Multiplier2Setting mult2State,
            VDubbyaMultiplier.Multiplier1Setting mult3State,
            VWMultiplierInputAttenData.MixerState mixerState,
            VWMultiplierInputAttenData.AttenuationStateData.LoHarmonicMixerType loHarmonic,
            VWMultiplierInputAttenData.AttenuationStateData.BandCalFile band,
            VWMultiplierInputAttenData.AttenuationStateData.IFType ifPath,
            Tuple<double, double, double> attenVals,
            out bool found)
        {
            double returnVal;

            VWMultiplierInputAttenData.AttenuationStateData query = new VWMultiplierInputAttenData.AttenuationStateData(mult1State, mult2State, mult3State, mixerState, VWMultiplierInputAttenData.AttenuationStateData.AttenuationType.Peak, loHarmonic, band, ifPath);

            found = tempList.TryGetValue(query, out returnVal);

            if (found)
            {
                if ((attenVals.Item1 != attenVals.Item2)
                    || (attenVals.Item1 != attenVals.Item3))
                {
                    if (attenVals.Item1 == attenVals.Item2)
                    {
                        //if we are using 30dB lets correct offset for the difference from single attenuations
                        //For hot  do a -0.6  and for cold a 0.4
                        returnVal -= 0.6;
                    }

                    if (attenVals.Item1 == attenVals.Item3)
                    {
                        //if we are using 30dB lets correct offset for the difference from single attenuations
                        //For hot  do a -0.6  and for cold a 0.4
                        returnVal += 0.40;
                    }
                }

                return returnVal;
            }

            else
            {
                return 0.0;
            }
        }

        /// <summary>
        /// When x0 equals x1 the division is by zero and yields NaN or infinity under IEEE rules
        /// before rounding.
        /// </summary>
        private double InterpolateAttenuation(double x0, double x1, double y0, double y1, double x)
        {
            // Calling function to verify x0 <= x <= x1 so not double checking here
            return Math.Round(y0 + (x - x0) * (y1 - y0) / (x1 - x0));
        }

        #endregion //Compensations
    }
}
