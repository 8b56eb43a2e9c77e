/*
 * Keeps at most maxPageCount pages, each aligned to a multiple of the page size, and hands them to
 * a page loader. FindPage returns the cached page that contains a row and pushes it back to the
 * front of the loader's queue if it is not finished. LoadPage copies the model's items for the
 * aligned block into a new page. Once the cache is full, the new page replaces the page farthest
 * from it.
 */
using calnera.gridview.data;
using System.Collections.Generic;

namespace calnera.gridview.cache
{
    internal class GridViewPageCache
    {
        private IGridViewPageLoader m_source;
        private int m_maxPageCount;
        private int m_pageSize;
        private List<GridViewPage> m_pages = new List<GridViewPage>();
        
        public GridViewPageCache(IGridViewPageLoader source, int maxPageCount, int pageSize)
        {
            m_source = source;
            m_maxPageCount = maxPageCount;
            m_pageSize = pageSize;
        }

        public void Reset()
        {
            // Loader work is canceled before the list is replaced, so the worker does not keep
            // loading pages the cache no longer holds.
            m_source.CancelAll();
            m_pages = new List<GridViewPage>();
        }

        public GridViewPage FindPage(int rowIndex)
        {
            if (m_pages == null)
            {
                return null;
            }
            foreach (GridViewPage page in m_pages)
            {
                int distance = page.GetDistance(rowIndex);
                if (distance == 0)
                {
                    // Re-requesting moves the page to the top of the loader stack, so the rows
                    // being asked for now load before older requests.
                    if (!page.IsFinished)
                    {
                        m_source.RequestExistingPage(page);
                    }
                    return page;
                }
            }
            return null;
        }

        public GridViewPage LoadPage(int rowIndex, IGridViewModel model, GridViewColumn[] columns)
        {
            // The start is rounded down to the page size: size 50 and row 137 give low 100. The
            // array is always a full page; near the end of the items, CopyItems stops early and
            // the remaining slots stay null.
            int lowIndex = rowIndex - (rowIndex%m_pageSize);
            int size = m_pageSize;
            object[] rowItems = new object[size];
            model.Items.CopyItems(lowIndex, rowItems, 0, size);
            return LoadPageCore(lowIndex, rowItems, columns);
        }       

        private GridViewPage LoadPageCore(
            int rowIndex, 
            object[] rowItems, 
            GridViewColumn[] columns)
        {
            GridViewPage page = new GridViewPage(rowIndex, rowItems, columns);
            if (m_pages.Count < m_maxPageCount)
            {
                m_pages.Add(page);
            }
            else 
            {
                // Picks the page whose distance from the new page's low index is greatest. Because
                // the comparison is strict, the first page wins a tie.
                int maxDistanceIndex = FindMaxDistancePage(rowIndex);
                // The evicted page is flagged canceled before it is overwritten, so the worker
                // stops loading it.
                m_source.CancelRequest(m_pages[maxDistanceIndex]);
                m_pages[maxDistanceIndex] = page;
            }
            // Only after the page is stored is it pushed onto the loader's stack, so FindPage can
            // already see it while it loads.
            m_source.RequestNewPage(page);
            return page;
        }

        private int FindMaxDistancePage(int rowIndex)
        {
            int maxDistance = 0;
            int maxDistanceIndex =-1;
            for (int pageIndex = 0; pageIndex < m_pages.Count; pageIndex++)
            {
                int distance = m_pages[pageIndex].GetDistance(rowIndex);
                if (distance > maxDistance)
                {
                    maxDistance = distance;
                    maxDistanceIndex = pageIndex;
                }
            }
            return maxDistanceIndex;
        }
    }
}
