using System;
using System.Collections;

using Agilent.Physics;

namespace HADS
{
    // for sorting keys in order of timestamp
    public class CRFSCalibrationResultKeySorter : IComparer
    {
        // we keep a local copy of the hashtable so that we can get to the 
        // calibration result object
        Hashtable m_table;
        /// <summary>
        /// Keeps a reference to the cache table, not a copy, so comparisons see current LastAccess
        /// values; every key compared must be present in it.
        /// </summary>
        public CRFSCalibrationResultKeySorter(Hashtable table)
        {
            m_table = table;
        }
        // comparison routine
        virtual public int Compare(Object x, Object y)
        {
            // cast argument to correct type
            CRFSCalibrationResultKey lhs = (CRFSCalibrationResultKey)x;
            CRFSCalibrationResultKey rhs = (CRFSCalibrationResultKey)y;

            // A key missing from the table gives null here and the LastAccess read throws
            // NullReferenceException.
            CRFSCalibrationResult lhs_cal = (CRFSCalibrationResult)m_table[lhs];
            CRFSCalibrationResult rhs_cal = (CRFSCalibrationResult)m_table[rhs];

            // Oldest access sorts first, so entries at the front of a sorted list are the eviction
            // candidates.
            int result = System.DateTime.Compare(lhs_cal.LastAccess, rhs_cal.LastAccess);

			// there is no way to guarantee that the keys will be in any specific order; we don't really 
			// care which ones end up going first - just that they're different

            if (result == 0)
            {
                // Ties fall back to hash codes, compared without the overflow of a subtraction.
                // Equal hashes give -1, never 0, since the SortedList of the cache flush rejects
                // 0 as a duplicate key.
                if (lhs.GetHashCode() > rhs.GetHashCode())
                    result = 1;
                else
                   result = -1;
            }
            return result;
        }

     } // end of CRFSCalibrationResultKeySorter
} // end of namespace HADS
