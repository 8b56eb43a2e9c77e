/*
 * Runs one background thread that takes page requests from a locked stack and loads each page row
 * by row through the overridable LoadRow. RequestNewPage pushes a page and RequestExistingPage
 * moves a page to the top. Both then signal an AutoResetEvent so the sleeping worker wakes. The
 * worker always takes the newest request first. Requests made before Start stay queued, but Notify
 * only signals once Start has created the event. Stop clears the running flag, cancels pending,
 * loaded and current pages, and wakes the worker so its loop can end.
 */
using System.Threading;

namespace calnera.gridview.cache
{
    /// <summary>
    /// Loads pages of data in a background thread.
    /// </summary>
    public abstract class AsyncPageLoader : IGridViewPageLoader
    {
        private Thread m_thread;
        private AutoResetEvent m_waitHandle;
        internal bool m_running;
        private GridViewPage m_currentPage;
        private SynchronizedPageStack m_pageList = new SynchronizedPageStack();
        /// <summary>
        /// Pages the worker has finished with, including ones it left early because of
        /// cancellation. CancelAll drains this stack and flags each page.
        /// </summary>
        internal SynchronizedPageStack m_asyncLoadingPages = new SynchronizedPageStack();

        #region Routines

        public AsyncPageLoader()
        {
        }

        public void Start()
        {
            m_thread = new Thread(new ThreadStart(Run));
            m_thread.IsBackground = true;
            m_thread.Name = "AsyncPageLoader";
            m_waitHandle = new AutoResetEvent(false);
            m_thread.Start();
        }

        public void Stop()
        {
            // The flag is cleared before the wake-up signal, so the woken worker sees it false and
            // leaves its loop instead of waiting again.
            m_running = false;
            CancelAll();
            Notify();
        }

        public void CancelAll()
        {
            // Clear also flags every pending page as canceled, so a page still referenced
            // elsewhere knows it will not be loaded.
            m_pageList.Clear();
            GridViewPage page = m_asyncLoadingPages.TryPop();
            while (page != null)
            {
                page.RequestCancelation();
                page = m_asyncLoadingPages.TryPop();
            }
            // The field is read once into a local because the worker thread may set it to null
            // between the check and the call.
            GridViewPage current = m_currentPage;
            if (current != null)
            {
                current.RequestCancelation();
            }
        }

        public void CancelRequest(GridViewPage page)
        {
            page.RequestCancelation();
        }
        #endregion Routines

        #region IGridViewPageLoader Members

        public void RequestExistingPage(GridViewPage page)
        {
            // Only reorders a page still waiting in the stack. A page the worker has already
            // popped, or one never pushed, is left as it is.
            m_pageList.MoveToTop(page);
            Notify();
        }

        public void RequestNewPage(GridViewPage page)
        {
            m_pageList.Push(page);
            Notify();
        }

        protected virtual void LoadPage(GridViewPage page)
        {
            int rowIndex = page.LowIndex;
            GridViewRow[] rows = page.Rows;

            for (int idx = 0; idx < rows.Length; idx++)
            {
                // Cancellation is checked before each row, so a canceled page stops at the next
                // row, and its remaining rows keep Finished false.
                if (page.IsCanceled)
                {
                    break;
                }
                GridViewRow row = rows[idx];
                LoadRow(page, row);
                row.Finished = true;
            }
        }

        /// <summary>
        /// Does nothing here. A subclass fills the row, and it runs on the worker thread.
        /// </summary>
        protected virtual void LoadRow(GridViewPage page, GridViewRow row)
        {
        }
        #endregion IGridViewPageLoader Members

        #region Worker Thread

        private void Run()
        {
            m_running = true;
            while (m_running)
            {
                m_currentPage = GetNextPage();
                while (m_currentPage != null && m_running)
                {
                    LoadPage(m_currentPage);
                    m_asyncLoadingPages.Push(m_currentPage);
                    // The inner loop drains the stack. Pages pushed while a page is loading are
                    // picked up here without waiting.
                    m_currentPage = GetNextPage();
                }
                if (m_running)
                {
                    // An AutoResetEvent keeps a Set that arrived while the worker was busy. The
                    // wait then returns at once and the stack is checked again.
                    m_waitHandle.WaitOne();
                }
            }
            m_currentPage = null;
        }

        private void Notify()
        {
            if (m_waitHandle != null)
            {
                m_waitHandle.Set();
            }
        }

        private GridViewPage GetNextPage()
        {
            GridViewPage page = m_pageList.TryPop();
            return page;
        }
        #endregion Worker Thread
    }
}
