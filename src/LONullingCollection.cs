/*
 * Keeps LO nulling calibration entries in memory, grouped into lists by each entry's Key (input
 * switch setting plus IF path), and keeps them in step with the "LONulling" cal file. Bind
 * subscribes to the file's ItemChanged event, so each changed row fills in the I/Q or
 * magnitude/phase half of an entry. Persist writes every entry back, and a flag stops those writes
 * from coming back through the handler. GetBestValue tries an exact match, then linear or bilinear
 * interpolation over attenuation and frequency within one list, then a retry at 10 dB.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Numerics;
using Agilent.SAPhysics.DSPSignal;
using Agilent.SAPhysics.AlignData;
using Agilent.SAPhysics.AlignData.CalFiles;
using Agilent.Physics.NativeWrapper;
using Agilent.Physics;
using Agilent.Measure;
using Agilent.SA.BackusDsp;

namespace HADS
{
    public class LONullingCollection : LogicalMeasHW
    {
        private BasicCalFile m_LONullingFile;
        /// <summary>
        /// Maps LONullingValue.Key to the entries sharing that switch setting and IF path; entries
        /// in one list differ only by attenuation and frequency and are compared with
        /// LONullingValue.Equals.
        /// </summary>
        private Dictionary<int, List<LONullingValue>> m_LONullingValues;
        private bool m_DoingPersist;   // set if we are doing a file update

        public LONullingCollection()
        {
            m_LONullingValues = new Dictionary<int, List<LONullingValue>>();
            m_DoingPersist = false;
        }

        public IEnumerable<LONullingValue> NullingValues
        {
            get
            {
                return m_LONullingValues.SelectMany(pair => pair.Value);
            }
        }

        public override void Init()
        {
        }

        public override void Bind(HardwareManager hwMgr)
        {
            /* get the LO nulling file */
            var f = AlignDataFactory.Instance.GetCalFile("LONulling");
            // The as cast leaves the field null when the factory returns another type, and then no
            // ItemChanged handler is attached.
            m_LONullingFile = f as Agilent.SAPhysics.AlignData.CalFiles.BasicCalFile;

            if (null != m_LONullingFile)
                m_LONullingFile.ItemChanged += LONullingRowChanged;
        }

        private void SetValueFromCalFile(LONullingValue entry, CalFileChangedEventArgs e)
        {
            double d = e.Value;
            if (d >= 0.0 && d < 4096.0 && Math.Floor(d) == d)
            {
                /* If the value is a whole number in the range [0, 4096), store 
                 * in I or Q
                 */
                if (e.Index % 2 == 1)
                    entry.IVal = (int)d;
                else
                    entry.QVal = (int)d;
            }
            else
            {
                /* Otherwise, store raw value as either magnitude or phase */
                if (e.Index % 2 == 1)
                    entry.Mag = d;
                else
                    entry.Phase = d;
            }
        }

        private void LONullingRowChanged(object sender, CalFileChangedEventArgs e)
        {
            /* if we are doing a persist, just ignore the request */
            if (m_DoingPersist)
                return;

            int index = e.Index;
            // Row 0 and rows 19 to 63 are skipped; rows 1 to 18 use the fixed table and rows from
            // 64 on use the packed bit layout, both decoded in LONullingValue.ComputeKeyFromIndex.
            if (index == 0 || (index > 18 && index < 64))
                return;

            /* If the magnitude is -99999, that is a signal to delete the entry */
            if (e.Value == -99999)
                return;

            /* Otherwise, see if the entry already exists */
            var entry = new LONullingValue(index);

            // Both rows of a pair decode to the same settings, so the second row finds the entry
            // made by the first and completes it rather than adding a duplicate.
            if (this.Contains(entry))
            {
                var existing = GetValue(entry);
                SetValueFromCalFile(existing, e);
            }
            else
            {
                SetValueFromCalFile(entry, e);
                Add(entry);
            }
        }

        /// <summary>
        /// Only the list for the entry's Key is searched; List.Contains uses LONullingValue's
        /// IEquatable Equals, so stored values play no part in the match.
        /// </summary>
        public bool Contains(LONullingValue value)
        {
            bool contains = false;
            if (m_LONullingValues.ContainsKey(value.Key) &&
                m_LONullingValues[value.Key].Contains(value))
            {
                contains = true;
            }
            return contains;
        }

        /// <summary>
        /// No check for an equal entry is made, so adding the same settings twice keeps both, and
        /// IndexOf lookups find the first.
        /// </summary>
        public void Add(LONullingValue value)
        {
            if (m_LONullingValues.ContainsKey(value.Key))
            {
                m_LONullingValues[value.Key].Add(value);
            }
            else
            {
                var list = new List<LONullingValue>() { value };
                m_LONullingValues[value.Key] = list;
            }
        }

        public void Update(LONullingValue value)
        {
            bool updated = false;
            List<LONullingValue> stateValues;
            if (m_LONullingValues.TryGetValue(value.Key, out stateValues))
            {
                int index = stateValues.IndexOf(value);
                if (index >= 0)
                {
                    var existing = stateValues[index];
                    if (value.MagPhaseMode)
                    {
                        existing.Mag = value.Mag;
                        existing.Phase = value.Phase;
                    }
                    else
                    {
                        existing.IVal = value.IVal;
                        existing.QVal = value.QVal;
                    }
                    updated = true;
                }
            }
            if (!updated)
                Add(value);
        }

        /// <summary>
        /// Returns the stored instance, so changes to it change the collection; throws
        /// ArgumentException when absent, which is why LONullingRowChanged checks Contains first.
        /// </summary>
        public LONullingValue GetValue(LONullingValue value)
        {
            List<LONullingValue> stateValues;
            if (m_LONullingValues.TryGetValue(value.Key, out stateValues))
            {
                int index = stateValues.IndexOf(value);
                if (index >= 0)
                    return stateValues[index];
            }
            throw new ArgumentException("Value not found");
        }

        /// <summary>
        /// Order: an exact stored entry, else an interpolated and normalised value from the same
        /// switch/IF list, else the same lookup at 10 dB attenuation, else null. Because the retry
        /// passes 10, the 10 != eAttenValue test stops recursion after one step; for example 1.5
        /// GHz at 20 dB with no usable neighbours becomes 1.5 GHz at 10 dB.
        /// </summary>
        public LONullingValue GetBestValue(double frequency, bool eAttenBypass, bool preamp, int eAttenValue, IFTypes ifType)
        {
            // The probe truncates frequency to whole MHz, so 1.5004 GHz matches an entry stored
            // for 1500 MHz.
            var key = new LONullingValue(frequency, eAttenBypass, preamp, eAttenValue, ifType);
            List<LONullingValue> stateValues;
            if (m_LONullingValues.TryGetValue(key.Key, out stateValues))
            {
                int index = stateValues.IndexOf(key);
                if (index >= 0)
                    return stateValues[index];
                var tempValue = InterpolateFrequencyValue(frequency, eAttenValue, stateValues);
                if (tempValue == null)
                {
                    /* if no cal file data right at the state: use values adjust for atten to 10 dB, if not already */
                    if (10 != eAttenValue)
                        return GetBestValue(frequency, eAttenBypass, preamp, 10, ifType);
                    return null;
                }
                tempValue.Normalize();
                return tempValue;
            }
            else if (10 != eAttenValue)
                return GetBestValue(frequency, eAttenBypass, preamp, 10, ifType);
            return null;
        }

        /// <summary>
        /// Picks a result from the up to four corners that FindNearestStates returns. The flags are
        /// named by which corners are empty: hasLeft when corners 0 and 2 are null, hasRight when 1
        /// and 3 are, hasBelow when 0 and 1 are, hasAbove when 2 and 3 are.
        /// </summary>
        private LONullingValue InterpolateFrequencyValue(double frequency, int attenValue, List<LONullingValue> stateValues)
        {
            if (stateValues.Count == 1)
            {
                return stateValues[0]; // no other data to interpolate with
            }
            else
            {
                Func<LONullingValue, bool> hasValue = val => val != null;
                var nearestStates = FindNearestStates(frequency, attenValue, stateValues);
                if (nearestStates[0] != null && nearestStates[0].Attenuation == attenValue && nearestStates[0].Frequency == frequency)
                    return nearestStates[0];
                else if (nearestStates.All(x => !hasValue(x)))
                    return null;

                bool has4 = hasValue(nearestStates[0]) && hasValue(nearestStates[1]) && hasValue(nearestStates[2]) && hasValue(nearestStates[3]);
                bool hasLeft = !hasValue(nearestStates[0]) && !hasValue(nearestStates[2]);
                bool hasRight = !hasValue(nearestStates[1]) && !hasValue(nearestStates[3]);
                bool hasBelow = !hasValue(nearestStates[0]) && !hasValue(nearestStates[1]);
                bool hasAbove = !hasValue(nearestStates[2]) && !hasValue(nearestStates[3]);

                // With two adjacent sides empty only the opposite corner can be set, and it is
                // returned as is; hasLeft with hasBelow leaves only corner 3. With one side empty
                // the two remaining corners are joined along the other axis. Three corners with
                // one empty match nothing and give null, so GetBestValue falls back to 10 dB.
                if (hasLeft && hasBelow) return nearestStates[3];
                if (hasRight && hasBelow) return nearestStates[2];
                if (hasLeft && hasAbove) return nearestStates[1];
                if (hasRight && hasAbove) return nearestStates[0];
                if (hasLeft) return InterpolateFrequency(frequency, attenValue, nearestStates[1], nearestStates[3]);
                if (hasRight) return InterpolateFrequency(frequency, attenValue, nearestStates[0], nearestStates[2]);
                if (hasBelow) return InterpolateAttenuation(frequency, attenValue, nearestStates[2], nearestStates[3]);
                if (hasAbove) return InterpolateAttenuation(frequency, attenValue, nearestStates[0], nearestStates[1]);
                if (has4) return BilinearInterpolate(frequency, attenValue, nearestStates);

                return null;
            }
        }

        /// <summary>
        /// Each corner is the closest entry in one quadrant: 0 at or below both attenuation and
        /// frequency, 1 at or above attenuation and at or below frequency, 2 the reverse, and 3 at
        /// or above both. Ranking is by attenuation first, then frequency, and an empty quadrant
        /// gives null. The bounds are inclusive, so one entry can fill several corners.
        /// </summary>
        private static LONullingValue[] FindNearestStates(double frequency, int attenValue, List<LONullingValue> stateValues)
        {
            Func<LONullingValue, bool> belowAtten = val => val.Attenuation <= attenValue;
            Func<LONullingValue, bool> aboveAtten = val => val.Attenuation >= attenValue;
            Func<LONullingValue, bool> belowFreq = val => val.Frequency <= frequency;
            Func<LONullingValue, bool> aboveFreq = val => val.Frequency >= frequency;

            var candidates = new[] 
            {
                stateValues.Where(val => belowAtten(val) && belowFreq(val)).OrderByDescending(val => val.Attenuation).ThenByDescending(val => val.Frequency), // below left corner
                stateValues.Where(val => aboveAtten(val) && belowFreq(val)).OrderBy(val => val.Attenuation).ThenByDescending(val => val.Frequency),          // below right corner
                stateValues.Where(val => belowAtten(val) && aboveFreq(val)).OrderByDescending(val => val.Attenuation).ThenBy(val => val.Frequency),          // above left corner
                stateValues.Where(val => aboveAtten(val) && aboveFreq(val)).OrderBy(val => val.Attenuation).ThenBy(val => val.Frequency),                     // above right corner
            };

            return candidates.Select(enumerable => enumerable.FirstOrDefault()).ToArray();
        }

        /// <summary>
        /// Linear in frequency: 100 at 1000 MHz and 200 at 2000 MHz give 125 at 1.25 GHz. The
        /// result takes its switch and IF from pointA and its attenuation from attenValue, and is
        /// in MagPhase mode. Equal frequencies return pointA itself, which avoids a division by
        /// zero.
        /// </summary>
        private static LONullingValue InterpolateFrequency(double frequency, int attenValue, LONullingValue pointA, LONullingValue pointB)
        {
            if (pointA.Frequency == pointB.Frequency)
                return pointA;
            double m = (pointB.Frequency - pointA.Frequency);
            double yRange = (pointB.Mag - pointA.Mag);
            // The phase step is wrapped so the path goes the short way round. From 3.0 to -3.0 rad
            // the step is about +0.28, not -6.0, and the midpoint is about 3.14.
            double pRange = MinPhase(pointB.Phase - pointA.Phase);
            double y = (frequency - pointA.Frequency) * yRange / m + pointA.Mag;
            double p = (frequency - pointA.Frequency) * pRange / m + pointA.Phase;
            var interpolation = new LONullingValue(frequency, attenValue, pointA);
            interpolation.Mag = y;
            interpolation.Phase = p;
            return interpolation;
        }

        /// <summary>
        /// Same scheme along attenuation, done in doubles, so a 10 to 20 dB span queried at 15 dB
        /// gives the midpoint.
        /// </summary>
        private static LONullingValue InterpolateAttenuation(double frequency, int attenValue, LONullingValue pointA, LONullingValue pointB)
        {
            if (pointA.Attenuation == pointB.Attenuation)
                return pointA;
            double m = (pointB.Attenuation - pointA.Attenuation);
            double yRange = (pointB.Mag - pointA.Mag);
            double pRange = MinPhase(pointB.Phase - pointA.Phase);
            double y = (attenValue - pointA.Attenuation) * yRange / m + pointA.Mag;
            double p = (attenValue - pointA.Attenuation) * pRange / m + pointA.Phase;
            var interpolation = new LONullingValue(frequency, attenValue, pointA);
            interpolation.Mag = y;
            interpolation.Phase = p;
            return interpolation;
        }

        private static double MinPhase(double phase)
        {
            while (phase > Math.PI)
                phase -= 2.0 * Math.PI;
            while (phase < -Math.PI)
                phase += 2.0 * Math.PI;
            return phase;
        }

        /// <summary>
        /// Called only with all four corners set. If corners 0 and 3 share an attenuation or a
        /// frequency, one 1-D interpolation between them is used. Otherwise attenuation is
        /// interpolated between corners 0 and 1 at corner 0's frequency, and between 2 and 3 at
        /// corner 2's frequency, and then frequency is interpolated between those two results.
        /// </summary>
        private static LONullingValue BilinearInterpolate(double frequency, int attenValue, LONullingValue[] corners)
        {
            if (corners[0].Attenuation == corners[3].Attenuation)
                return InterpolateFrequency(frequency, attenValue, corners[0], corners[3]);
            if (corners[0].Frequency == corners[3].Frequency)
                return InterpolateAttenuation(frequency, attenValue, corners[0], corners[3]);

            double frequencyA = corners[0].Frequency, frequencyB = corners[2].Frequency;
            var pointA = InterpolateAttenuation(frequencyA, attenValue, corners[0], corners[1]);
            var pointB = InterpolateAttenuation(frequencyB, attenValue, corners[2], corners[3]);
            return InterpolateFrequency(frequency, attenValue, pointA, pointB);

        }

        /// <summary>
        /// Magnitude is the weighted sum of the corner magnitudes. Phase is the angle of a sum of
        /// vectors, each with the weight as length and the corner's phase as angle, so phases near
        /// +π and -π average to about π rather than 0.
        /// </summary>
        private static Complex WeightedAverage(double[] weights, LONullingValue[] corners)
        {
            var magnitude = corners.Zip(weights, (corner, weight) => {
                return new { Weight = weight, Mag = corner.Mag };
            })
            .Select(value => value.Weight * value.Mag)
            .Sum();

            Func<double, double, Complex> vector = Complex.FromPolarCoordinates;

            var phase = corners.Zip(weights, (corner, weight) => {
                return new { Weight = weight, Phase = corner.Phase };
            })
            .Select(value => vector(value.Weight, value.Phase))
            .Aggregate((a, b) => a + b)
            .Phase;

            return vector(magnitude, phase);
        }

        public void Persist()
        {
            try
            {
                /* Prevent us from processing CalFileChangedEvents that we generate */
                m_DoingPersist = true;
                foreach (var pair in m_LONullingValues)
                {
                    foreach (var entry in pair.Value)
                    {
                        int calFileIndex = entry.CalFileIndex;
                        if (entry.MagPhaseMode)
                        {
                            m_LONullingFile.SetValue(calFileIndex, entry.Mag, true);
                            m_LONullingFile.SetValue(calFileIndex + 1, entry.Phase, true);
                        }
                        else
                        {
                            m_LONullingFile.SetValue(calFileIndex, entry.IVal, true);
                            m_LONullingFile.SetValue(calFileIndex + 1, entry.QVal, true);
                        }
                    }
                }
                ((BaseCalFile)m_LONullingFile).Update();
            }
            finally
            {
                m_DoingPersist = false;
            }
        }

        public void ClearPath(IFTypes path, bool clearDatabase = false)
        {
            var deletedValues = new List<LONullingValue>();
            var deletedKeys = new List<int>();

            // Only the IF path decoded from each key is compared, so entries for every switch
            // setting on that path are removed.
            foreach (var key in m_LONullingValues.Keys)
            {
                if (LONullingValue.IFPathFromKey(key) == LONullingValue.IFPathFromType(path))
                {
                    deletedValues.AddRange(m_LONullingValues[key]);
                    deletedKeys.Add(key);
                }
            }

            // Keys are removed in a second loop because removing from a Dictionary while
            // enumerating its Keys throws InvalidOperationException.
            foreach (var key in deletedKeys)
            {
                m_LONullingValues.Remove(key);
            }

            if (clearDatabase)
                DeleteValues(deletedValues);
        }

        public void Clear(bool clearDatabase = false)
        {
            if (clearDatabase)
            {
                // SelectMany is lazy, so DeleteValues must run before the dictionary is cleared,
                // or it would see no entries.
                var values = m_LONullingValues.SelectMany(pair => pair.Value);
                DeleteValues(values);
            }
            m_LONullingValues.Clear();
        }

        /// <summary>
        /// Marks both rows of each entry with -99999, the value LONullingRowChanged skips, so
        /// marked rows do not become entries again.
        /// </summary>
        private void DeleteValues(IEnumerable<LONullingValue> entries)
        {
            foreach (var entry in entries)
            {
                int calFileIndex = entry.CalFileIndex;
                m_LONullingFile.SetValue(calFileIndex, -99999, false);
                m_LONullingFile.SetValue(calFileIndex + 1, -99999, false);
            }
        }
    }
}
