/*
 * Holds flatness and phase correction rows for two modes, each mode being a list of double arrays.
 * It can deep-clone itself, copy itself into another set, take over another set's rows by
 * reference and compare by value. Indexes 0 and 1 of FlatnessData and PhaseData are the modes, and
 * every method loops over exactly these two. The property getters hand out the live lists, so
 * callers edit the set directly.
 */
using System;
using System.Collections.Generic;
using Agilent.CommonBaseband.DspLib;

namespace HADS
{
    public class ReceiverFlatnessSet : ICloneable
    {
        List<double[]>[] m_FlatnessData;
        List<double[]>[] m_PhaseData;

        public ReceiverFlatnessSet()
        {
            m_FlatnessData = new List<double[]>[2] { new List<double[]>(), 
                                                     new List<double[]>() };
            m_FlatnessData[0] = new List<double[]>();
            m_FlatnessData[1] = new List<double[]>();
            m_PhaseData = new List<double[]>[2] { new List<double[]>(), 
                                                  new List<double[]>() };
            m_PhaseData[0] = new List<double[]>();
            m_PhaseData[1] = new List<double[]>();
        }

        public List<double[]>[] FlatnessData
        {
            get { return m_FlatnessData; }
        }

        public List<double[]>[] PhaseData
        {
            get { return m_PhaseData; }
        }

        /// <summary>
        /// Deep copy: each row array is cloned, so the new set shares no arrays with this one.
        /// </summary>
        public Object Clone()
        {
            ReceiverFlatnessSet newSet = new ReceiverFlatnessSet();
            for (int mode = 0; mode < 2; mode++)
            {
                foreach (double[] row in m_FlatnessData[mode])
                {
                    newSet.m_FlatnessData[mode].Add((double[])row.Clone());
                }
                foreach (double[] row in m_PhaseData[mode])
                {
                    newSet.m_PhaseData[mode].Add((double[])row.Clone());
                }
            }
            return newSet;
        }

        /// <summary>
        /// Copies this set into the argument, per mode and separately for flatness and phase. With
        /// equal row counts the values are written into the argument's existing arrays, keeping
        /// their identities, and each target row must be at least as long as its source row or
        /// CopyTo throws. With different counts the argument's list is cleared and refilled with
        /// cloned rows.
        /// </summary>
        public void Copy(ReceiverFlatnessSet copy)
        {
            for (int mode = 0; mode < 2; mode++)
            {
                if (m_FlatnessData[mode].Count == copy.m_FlatnessData[mode].Count)
                {
                    List<double[]>.Enumerator mine = m_FlatnessData[mode].GetEnumerator();
                    List<double[]>.Enumerator theirs = copy.m_FlatnessData[mode].GetEnumerator();
                    while (mine.MoveNext() && theirs.MoveNext())
                    {
                        mine.Current.CopyTo(theirs.Current, 0);
                    }
                }
                else
                {
                    copy.m_FlatnessData[mode].Clear();
                    foreach (double[] row in m_FlatnessData[mode])
                    {
                        copy.m_FlatnessData[mode].Add((double[])row.Clone());
                    }
                }
                if (m_PhaseData[mode].Count == copy.m_PhaseData[mode].Count)
                {
                    List<double[]>.Enumerator mine = m_PhaseData[mode].GetEnumerator();
                    List<double[]>.Enumerator theirs = copy.m_PhaseData[mode].GetEnumerator();
                    while (mine.MoveNext() && theirs.MoveNext())
                    {
                        mine.Current.CopyTo(theirs.Current, 0);
                    }
                }
                else
                {
                    copy.m_PhaseData[mode].Clear();
                    foreach (double[] row in m_PhaseData[mode])
                    {
                        copy.m_PhaseData[mode].Add((double[])row.Clone());
                    }
                }
            }
        }

        /// <summary>
        /// Takes newSet's row arrays by reference, so later edits to those arrays show in both
        /// sets, while the lists stay separate. Null clears both modes.
        /// </summary>
        public void Set(ReceiverFlatnessSet newSet)
        {
            if (newSet == null)
            {
                for (int mode = 0; mode < 2; mode++)
                {
                    m_FlatnessData[mode].Clear();
                    m_PhaseData[mode].Clear();
                }
                return;
            }
            for (int mode = 0; mode < 2; mode++)
            {
                m_FlatnessData[mode].Clear();
                m_PhaseData[mode].Clear();
                foreach (double[] row in newSet.m_FlatnessData[mode])
                {
                    m_FlatnessData[mode].Add(row);
                }
                foreach (double[] row in newSet.m_PhaseData[mode])
                {
                    m_PhaseData[mode].Add(row);
                }
            }
        }

        /// <summary>
        /// Row counts, row lengths and every element must match exactly, flatness before phase in
        /// each mode; null gives false, and a NaN element makes even identical data unequal. This
        /// overload takes a ReceiverFlatnessSet and leaves object.Equals unchanged.
        /// </summary>
        public bool Equals(ReceiverFlatnessSet newSet)
        {
            if (newSet == null)
                return false;
            for (int mode = 0; mode < 2; mode++)
            {
                if (m_FlatnessData[mode].Count != newSet.m_FlatnessData[mode].Count)
                    return false;
                List<double[]>.Enumerator mine = m_FlatnessData[mode].GetEnumerator();
                List<double[]>.Enumerator theirs = newSet.m_FlatnessData[mode].GetEnumerator();
                while (mine.MoveNext() && theirs.MoveNext())
                {
                    if (mine.Current.Length != theirs.Current.Length)
                        return false;
                    for (int i = 0; i < mine.Current.Length; i++)
                    {
                        if (mine.Current[i] != theirs.Current[i])
                            return false;
                    }
                }
                if (m_PhaseData[mode].Count != newSet.m_PhaseData[mode].Count)
                    return false;
                mine = m_PhaseData[mode].GetEnumerator();
                theirs = newSet.m_PhaseData[mode].GetEnumerator();
                while (mine.MoveNext() && theirs.MoveNext())
                {
                    if (mine.Current.Length != theirs.Current.Length)
                        return false;
                    for (int i = 0; i < mine.Current.Length; i++)
                    {
                        if (mine.Current[i] != theirs.Current[i])
                            return false;
                    }
                }
            }
            return true;
        }
    }
}
