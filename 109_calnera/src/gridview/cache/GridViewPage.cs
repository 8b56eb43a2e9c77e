/*
 * Holds one contiguous block of rows with an inclusive index range and a cancellation flag. The
 * cache uses GetDistance both to find the page that owns a row and to choose which page to evict.
 * The loader reads Rows and the cancel flag.
 */
using calnera.gridview.data;

namespace calnera.gridview.cache
{
    public class GridViewPage
    {
        private GridViewRow[] m_rows;
        private GridViewColumn[] m_columns;
        private int m_lowIndex;
        private int m_highIndex;
        private bool m_cancelled;
        private int m_finishedRow = -1;

        public GridViewPage(int lowIndex, object[] rowItems, GridViewColumn[] columns)
        {
            m_lowIndex = lowIndex;
            // The high index is inclusive: low 40 with 10 items gives 49. With no items it is low
            // minus one, so GetRow returns null for every index.
            m_highIndex = m_lowIndex + rowItems.Length - 1;
            m_rows = new GridViewRow[rowItems.Length];
            for (int idx = 0; idx < rowItems.Length; idx++)
            {
                m_rows[idx] = new GridViewRow(rowItems[idx]);
            }
            m_columns = columns;
        }

        public int LowIndex
        {
            get { return m_lowIndex; }
        }

        public int HighIndex
        {
            get { return m_highIndex; }
        }

        public int Size
        {
            get { return m_rows.Length; }
        }

        public GridViewColumn[] Columns
        {
            get
            {
                return m_columns;
            }
        }

        public GridViewRow[] Rows
        {
            get { return m_rows; }
        }

        public GridViewRow GetRow(int rowIndex)
        {
            if (rowIndex >= m_lowIndex && rowIndex <= m_highIndex)
            {
                // The page-relative slot is the row index minus the low index, e.g. row 45 on a
                // page starting at 40 reads slot 5.
                return m_rows[rowIndex - m_lowIndex];
            }
            return null;
        }

        /// <summary>
        /// Zero inside the range, otherwise the gap to the nearer edge. For a page 40–49, row 52
        /// gives 3 and row 35 gives 5.
        /// </summary>
        public int GetDistance(int rowIndex)
        {
            if (rowIndex < m_lowIndex)
            {
                return m_lowIndex - rowIndex;
            }
            
            if (rowIndex > m_highIndex)
            {
                return rowIndex - m_highIndex;
            }
            return 0;
        }
        /// <summary>
        /// Cancels the worker request.
        /// </summary>
        public void RequestCancelation()
        {
            // Only sets a flag. The loader stops at its next per-row check, not immediately.
            m_cancelled = true;
        }

        public bool IsCanceled
        {
            get { return m_cancelled; }
        }

        public bool IsFinished
        {
            get
            {
                // The page counts as finished when m_finishedRow equals the high index;
                // m_finishedRow starts at -1.
                return m_finishedRow == m_highIndex;
            }
        }
    }
}
