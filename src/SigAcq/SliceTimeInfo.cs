using System;
using System.Collections.Generic;
using System.Linq;

namespace HADS.SigAcq
{
    /// <summary>
    /// Keeps the trigger time for each slice number, per slice type, in key order. Each type also
    /// caches a key array for binary search. Any change to a list sets that type's cache to null,
    /// so FindTrigger rebuilds it.
    /// </summary>
    public class SliceTimeInfo
    {
        public enum SliceType {Spectrogram = 0, PvT};
        SortedList<ulong, SliceTimeEntry> m_SpectrogramTimes;
        SortedList<ulong, SliceTimeEntry> m_PvTTimes;
        UInt64[] m_SpectrogramKeyList;
        UInt64[] m_PvTKeyList;
        bool m_SpectrogramOn;
        bool m_PvTOn;
        /// <summary>
        /// Set by SetMode but not read anywhere in this class.
        /// </summary>
        uint m_Stride; // Number of slice type modes enabled
        public SliceTimeInfo()
        {
            m_SpectrogramTimes = new SortedList<UInt64, SliceTimeEntry>();
            m_PvTTimes = new SortedList<UInt64, SliceTimeEntry>();
            m_SpectrogramOn = m_PvTOn = false;
            m_SpectrogramKeyList = m_PvTKeyList = null;
        }
        /// <summary>
        /// Adds a slice time to either the spectrogram or pvt sorted lists.
        /// </summary>
        /// <param name="which">Spec or PvT</param>
        /// <param name="sliceNum">The slice whose time is to be set</param>
        /// <param name="sliceTime">Time of trigger for that slice</param>
        public void SetSliceTime(SliceType which, UInt64 sliceNum, UInt64 sliceTime)
        {
            // Times for a disabled type are dropped silently. SortedList.Add throws if this slice
            // number already has a time, so each slice may be set once until it is cleared or
            // trimmed.
            if (which == SliceType.Spectrogram && m_SpectrogramOn)
            {
                m_SpectrogramKeyList = null;
                m_SpectrogramTimes.Add(sliceNum, new SliceTimeEntry(sliceTime));
            }
            else if (which == SliceType.PvT && m_PvTOn)
            {
                m_PvTKeyList = null;
                m_PvTTimes.Add(sliceNum, new SliceTimeEntry(sliceTime));
            }
        }

        /// <summary>
        /// Remove old slices up to (but not including) the supplied slice
        /// </summary>
        /// <param name="spectrogramSlice">Slice to trim to for specgram</param>
        /// <param name="pvtSlice">Slice to trim to for PvT</param>
        public void TrimTimes(long spectrogramSlice, long pvtSlice)
        {
            // A value of zero or less skips trimming for that type. The long is cast to ulong only
            // after the positive check, so a negative value cannot wrap to a huge bound.
            if (spectrogramSlice > 0)
            {
                // Keys are sorted, so removing from index 0 drops only the slices below the bound.
                // For example, keys 3, 5 and 9 with bound 6 leave only 9.
                while (m_SpectrogramTimes.Count > 0 && m_SpectrogramTimes.Keys[0] < (ulong)spectrogramSlice)
                {
                    m_SpectrogramTimes.RemoveAt(0);
                }
                // The cache is cleared even when nothing was removed.
                m_SpectrogramKeyList = null;
            }
            if (pvtSlice > 0)
            {
                while (m_PvTTimes.Count > 0 && m_PvTTimes.Keys[0] < (ulong)pvtSlice)
                {
                    m_PvTTimes.RemoveAt(0);
                }
                m_PvTKeyList = null;
            }
        }
        /// <summary>
        /// Marks this slice as representing the underlying trigger for a split spectrogram or PvT.
        /// Trigger time continues to be associated with this slice until the next first one is marked.
        /// </summary>
        /// <param name="which">Slice type associated with this first slice</param>
        /// <param name="sliceNum">Spectrogram slice being marked</param>
        public void SetAsFirstSlice(SliceType which, UInt64 sliceNum)
        {
            SortedList<ulong, SliceTimeEntry> timeList = null;
            if (which == SliceType.Spectrogram && m_SpectrogramOn)
            {
                timeList = m_SpectrogramTimes;
            }
            else if (which == SliceType.PvT && m_PvTOn)
            {
                timeList = m_PvTTimes;
            }
            // Does nothing if the type is disabled or the slice has no recorded time.
            if (timeList != null && timeList.Keys.Contains(sliceNum))
            {
                timeList[sliceNum].IsFirstSlice = true;
            }
        }
        /// <summary>
        /// Returns false for a disabled type or an unknown slice.
        /// </summary>
        public bool IsFirstSlice(SliceType which, UInt64 sliceNum)
        {
            SortedList<ulong, SliceTimeEntry> timeList = null;
            if (which == SliceType.Spectrogram && m_SpectrogramOn)
            {
                timeList = m_SpectrogramTimes;
            }
            else if (which == SliceType.PvT && m_PvTOn)
            {
                timeList = m_PvTTimes;
            }
            return (timeList != null && timeList.ContainsKey(sliceNum) && timeList[sliceNum].IsFirstSlice);
        }
        /// <summary>
        /// Returns the previous slice for which a time is available, or UInt64.MaxValue when no
        /// slice at or below sliceNum has one (no trigger is found).
        /// </summary>
        /// <param name="which">Spec or PvT</param>
        /// <param name="sliceNum">The slice whose time is to be looked up</param>
        public UInt64 FindTrigger(SliceType which, UInt64 sliceNum)
        {
            SortedList<ulong, SliceTimeEntry> timeList;
            ulong[] keyList;
            if (which == SliceType.Spectrogram)
            {
                timeList = m_SpectrogramTimes;
                if (m_SpectrogramKeyList == null)
                {
                    m_SpectrogramKeyList = m_SpectrogramTimes.Keys.ToArray();
                }
                keyList = m_SpectrogramKeyList;
            }
            else
            {
                timeList = m_PvTTimes;
                if (m_PvTKeyList == null)
                {
                    m_PvTKeyList = m_PvTTimes.Keys.ToArray();
                }
                keyList = m_PvTKeyList;
            }
            if (timeList.Keys.Contains(sliceNum))
            {
                return sliceNum;
            }
            int i = Array.BinarySearch(keyList, sliceNum);
            // A negative result is the complement of the insertion point, and one less is the key
            // just below. If sliceNum is below every key, or the list is empty, the index becomes
            // -1 and no trigger is found.
            if (i < 0)
            {
                i = ~(i) - 1;
                return i < 0 ? UInt64.MaxValue : keyList[i];
            }
            // An exact hit was already returned above from the sorted list, so this is reached
            // only if the cache does not match the list.
            return keyList[i];
        }
        /// <summary>
        /// Returns 0 when no time is recorded for the slice, so a real trigger time of 0 cannot be
        /// told apart from a missing one. Like FindTrigger, this ignores the enabled flags.
        /// </summary>
        public UInt64 TriggerTime(SliceType which, UInt64 sliceNum)
        {
            SortedList<ulong, SliceTimeEntry> timeList = null;
            if (which == SliceType.Spectrogram)
            {
                timeList = m_SpectrogramTimes;
            }
            else
            {
                timeList = m_PvTTimes;
            }
            if (timeList != null && timeList.Keys.Contains(sliceNum))
                return timeList[sliceNum].Time;
            return 0;
        }
        /// <summary>
        /// Set which slice types are enabled, clear any saved slice times
        /// </summary>
        /// <param name="spectrogramOn">True if spectrogram results are being requested</param>
        /// <param name="pvtOn">True if PvT results are being requested</param>
        public void SetMode(bool spectrogramOn, bool pvtOn)
        {
            m_SpectrogramOn = spectrogramOn;
            m_PvTOn = pvtOn;
            m_Stride = 0;
            if (m_SpectrogramOn)
                m_Stride++;
            if (m_PvTOn)
                m_Stride++;
        }
        
        /// <summary>
        /// Clear the assoiciation between Acq Trigger times and Spectrogram and PvT slices
        /// </summary>
        /// <param name="which">Spec or PvT</param>
        /// <param name="startSlice">If numSlices is zero, all associations from this slice to the end are removed</param>
        /// <param name="numSlices">If non-zero, the number of associations removed.</param>
        public void ClearTimes(SliceType which, UInt64 startSlice, UInt64 numSlices)
        {
            SortedList<ulong, SliceTimeEntry> timeList = null;
            if (which == SliceType.Spectrogram && m_SpectrogramOn)
            {
                timeList = m_SpectrogramTimes;
                m_SpectrogramKeyList = null;
            }
            else if (which == SliceType.PvT && m_PvTOn)
            {
                timeList = m_PvTTimes;
                m_PvTKeyList = null;
            }

            if (timeList != null)
            {
                // With numSlices zero, every key at or above startSlice is removed, working down
                // from the end of the sorted list.
                if (numSlices == 0)
                {
                    // remove the most recent until we get below the desired start slice
                    while (timeList.Count > 0 && timeList.Keys[timeList.Count - 1] >= startSlice)
                    {
                        timeList.RemoveAt(timeList.Count - 1);
                    }
                }
                else
                {
                    // Clears the range from startSlice up to but not including startSlice plus
                    // numSlices, skipping absent keys. If that sum overflows a ulong, the loop
                    // bound wraps and nothing is removed.
                    for (ulong i = startSlice; i < (startSlice + numSlices); ++i)
                    {
                        if (timeList.ContainsKey(i))
                        {
                            timeList.Remove(i);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Represents the acquisition trigger time for a single iter of a multi mode analysis.
        /// Also, whether the slice is the first of a batch presented to a given mode.
        /// </summary>
        private class SliceTimeEntry
        {
            UInt64 m_Time;
            bool m_IsFirstSlice;
            public SliceTimeEntry(ulong timeIn)
            {
                m_Time = timeIn;
                m_IsFirstSlice = false;
            }
            public ulong Time
            {
                get { return m_Time; }
            }
            public bool IsFirstSlice
            {
                get { return m_IsFirstSlice; }
                set { m_IsFirstSlice = value; }
            }
        }
    }
}
