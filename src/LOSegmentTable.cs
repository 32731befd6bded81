/*
 * Splits LO data-acquisition segments into pages of at most 1024 entries and records, for each
 * page, the inclusive range of sweep segment indices it covers. The list constructor starts a new
 * page whenever the next sweep segment's LO segments would overflow the current one, so one sweep
 * segment's LO segments stay together on a single page. Callers pick a page with SetCurrentPage,
 * mark it with SetLoadedPage, and then use IsPageLoaded to test later sweep segments against that
 * marked page. Enumerating the table yields every LO segment, page by page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.SAPhysics.AlignData;
using Agilent.Physics;

namespace HADS
{
    /// <summary>
    /// Provides basic control and information for the data acq segments and structured KS method DataCollect interations
    /// </summary>
    public class LOSegmentTable : System.Collections.Generic.IEnumerable<LODataAcqSegment>
    {
        /// <summary>
        /// Provides basic control and information for one page of the the data acq segments and structured KS method DataCollect interations
        /// </summary>
        private class LOSegmentPage
        {
            private List<LODataAcqSegment> m_Segments;
            /// <summary>
            /// Inclusive bounds of the sweep segment indices seen so far. The default constructor
            /// starts with min greater than max, so an empty page contains no index and the first
            /// Add sets both bounds.
            /// </summary>
            private int m_MinIndex;
            private int m_MaxIndex;

            public int NumSegments
            {
                get { return m_Segments.Count; }
            }

            public IList<LODataAcqSegment> Segments
            {
                get { return m_Segments; }
            }

            public LOSegmentPage()
            {
                m_Segments = new List<LODataAcqSegment>();
                m_MinIndex = Int32.MaxValue;
                m_MaxIndex = Int32.MinValue;
            }

            public LOSegmentPage(int minIndex, int maxIndex)
            {
                m_Segments = new List<LODataAcqSegment>();
                m_MinIndex = minIndex;
                m_MaxIndex = maxIndex;
            }

            /// <summary>
            /// Only widens the range, so the range can cover indices that were never added. For
            /// example, adding indices 3 and 5 gives 3..5, and ContainsSegment(4) then returns
            /// true.
            /// </summary>
            public void Add(LODataAcqSegment newSeg, int index)
            {
                m_Segments.Add(newSeg);
                if (index < m_MinIndex)
                    m_MinIndex = index;
                if (index > m_MaxIndex)
                    m_MaxIndex = index;
            }

            public bool ContainsSegment(int index)
            {
                if (m_MinIndex <= index && m_MaxIndex >= index)
                    return true;
                else
                    return false;
            }
        }

        // Page size is picked so a sweep will fit within pages if there are no N dwell segments
        private const int SegmentPageSize = 1024;
        private int m_CurrentPageIndex;
        /// <summary>
        /// -1 means no page has been marked loaded yet.
        /// </summary>
        private int m_LoadedPageIndex;

        private List<LOSegmentTable.LOSegmentPage> m_SegmentPages;

        /// <summary>
        /// Property gets number of pages in segment pages collection.
        /// </summary>
        public int NumPages
        {
            get { return m_SegmentPages.Count; }
        }

        public IList<LODataAcqSegment> CurrentPage
        {
            get { return m_SegmentPages[m_CurrentPageIndex].Segments; }
        }

        public bool ProgramSSM { get; set; }

        public bool NoiseFilterOK { get; set; }

        /// <summary>
        /// Constructs the table by paging the LO segments of the sweep segments.
        /// </summary>
        /// <param name="segments">The sweep segments.</param>
        public LOSegmentTable(IList<SweepSegmentInfo> segments)
        {
            m_CurrentPageIndex = 0;
            m_LoadedPageIndex = -1;
            m_SegmentPages = new List<LOSegmentPage>();

            LOSegmentPage newPage = new LOSegmentPage();
            m_SegmentPages.Add(newPage);

            for (int i = 0; i < segments.Count; ++i)
            {
                SweepSegmentInfo currentSeg = segments[i];

                // The check runs before this sweep segment's LO segments are added. For example,
                // 1000 existing plus 30 new gives 1030, which exceeds 1024, so a new page is
                // started. A single sweep segment with more than 1024 LO segments still lands
                // whole on one page.
                if (currentSeg.LOSegments.Count + newPage.NumSegments > SegmentPageSize)
                {
                    newPage = new LOSegmentPage();
                    m_SegmentPages.Add(newPage);
                }

                foreach (LODataAcqSegment LOSeg in currentSeg.LOSegments)
                {
                    newPage.Add(LOSeg, currentSeg.Index);
                }
            }
        }

        public LOSegmentTable(LODataAcqSegment[] loSegments, IList<SweepSegmentInfo> segments)
        {
            if (loSegments.Length > SegmentPageSize)
                throw new Exception("Too many lo segements for one LO page");

            // LINQ Min and Max throw on an empty list, so segments must contain at least one
            // entry.
            int minIndex = segments.Min(seg => seg.Index);
            int maxIndex = segments.Max(seg => seg.Index);

            m_CurrentPageIndex = 0;
            m_LoadedPageIndex = -1;
            m_SegmentPages = new List<LOSegmentPage>();

            // The page range is fixed to span all the given sweep indices. The Add calls below
            // pass index 0, which lowers the minimum to 0 whenever every index is positive.
            LOSegmentPage newPage = new LOSegmentPage(minIndex, maxIndex);
            m_SegmentPages.Add(newPage);

            for (int i = 0; i < loSegments.Length; ++i)
            {
                newPage.Add(loSegments[i], 0);
            }
        }

        public IList<LODataAcqSegment> GetPage(int index)
        {
            return m_SegmentPages[index].Segments;
        }

        /// <summary>
        /// Returns false until SetLoadedPage has been called at least once.
        /// </summary>
        public bool IsPageLoaded(SweepSegmentInfo seg)
        {
            if (m_LoadedPageIndex == -1)
                return false;

            return m_SegmentPages[m_LoadedPageIndex].ContainsSegment(seg.Index);
        }

        /// <summary>
        /// Pages are searched in order, and the first page whose range holds the index wins. If no
        /// page holds it, the current page is left unchanged and an exception is thrown.
        /// </summary>
        public void SetCurrentPage(SweepSegmentInfo seg)
        {
            for (int i = 0; i < m_SegmentPages.Count; ++i)
            {
                if (m_SegmentPages[i].ContainsSegment(seg.Index))
                {
                    m_CurrentPageIndex = i;
                    return;
                }
            }

            throw new Exception("Segment not mapped to an LO Segment page");
        }

        /// <summary>
        /// Copies the current selection, so SetCurrentPage must be called first for the marked page
        /// to be meaningful.
        /// </summary>
        public void SetLoadedPage()
        {
            m_LoadedPageIndex = m_CurrentPageIndex;
        }

        #region IEnumerable<LODataAcqSegment> Members

        /// <summary>
        /// Uses an iterator, so segments are yielded lazily in page order, and within each page in
        /// insertion order.
        /// </summary>
        public IEnumerator<LODataAcqSegment> GetEnumerator()
        {
            foreach (LOSegmentPage page in m_SegmentPages)
            {
                foreach (LODataAcqSegment segment in page.Segments)
                {
                    yield return segment;
                }
            }
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion
    }
}
