/*
 * Detaches a document from every viewer that holds a viewer lock on it, remembers those viewers,
 * then attaches a document back to them. Close must run before open on the same instance, because
 * the remembered viewer list is the only state the two share; without a prior close, open does
 * nothing. Closing stops at the first viewer that refuses, and viewers handled before it stay
 * emptied. Closing reads the locks twice, adding any viewer found the second time, and drops
 * disposed viewers at the end.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using calnera.ImageAbstraction;
using static calnera.Browser;

namespace calnera.browser
{
    internal class DocumentViewerHelper
    {
        /// <summary>
        /// Viewers found by the last close and reused by the next open; null until a close has run.
        /// </summary>
        private List<ViewerContext> m_viewerContextList;

        [return: MarshalAs(UnmanagedType.U1)]
        public bool CloseInViewers(Document document, IProgressMonitor monitor)
        {
            // Passes the work and its arguments to BrowserUI.RunUI and returns whatever result it
            // hands back.
            bool result = BrowserUI.RunUI(CloseInViewersOnUI, document, monitor);
            GC.KeepAlive(this);
            return result;
        }

        public void OpenInViewers(Document document, IProgressMonitor monitor)
        {
            BrowserUI.RunUI(OpenInViewersOnUI, document, monitor);
            GC.KeepAlive(this);
        }

        private List<ViewerContext> GetViewerContexts(Document document)
        {
            // Copies the locks into a new list first, so the loop walks that copy rather than the
            // handler's collection; lock kinds other than viewer locks are skipped.
            List<DocumentLock> locks = new List<DocumentLock>(Browser.DocumentHandler.getDocumentLocks(document));
            List<ViewerContext> list = new List<ViewerContext>();
            foreach (DocumentLock item in locks)
            {
                if (item is ViewerDocumentLock viewerDocumentLock)
                {
                    list.Add(viewerDocumentLock.ViewerContext);
                }
            }
            GC.KeepAlive(this);
            return list;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        private bool CloseInViewersOnUI(Document document, IProgressMonitor monitor)
        {
            // A null document counts as already closed, and the remembered list is left unchanged.
            if (document == null)
            {
                return true;
            }
            m_viewerContextList = GetViewerContexts(document);
            monitor.BeginTask("Close stack in viewers", m_viewerContextList.Count);
            foreach (ViewerContext viewerContext in m_viewerContextList)
            {
                if (!viewerContext.IsDisposed)
                {
                    if (!viewerContext.CanCloseDocument(null))
                    {
                        GC.KeepAlive(this);
                        // The restore job treats false as Cancel and does not reopen, so viewers
                        // emptied earlier in this loop stay empty.
                        return false;
                    }
                    viewerContext.setDocument(null);
                    monitor.Worked();
                }
            }
            monitor.Done();
            // Re-reads the locks after the first pass, so a viewer still holding a lock is asked
            // again and newly found viewers join the list without duplicates.
            foreach (ViewerContext viewerContext2 in GetViewerContexts(document))
            {
                if (!viewerContext2.CanCloseDocument(null))
                {
                    GC.KeepAlive(this);
                    return false;
                }
                viewerContext2.setDocument(null);
                monitor.Worked();
                if (!m_viewerContextList.Contains(viewerContext2))
                {
                    m_viewerContextList.Add(viewerContext2);
                }
            }
            // Walks backward so that RemoveAt does not shift entries that have not been checked
            // yet.
            for (int num = m_viewerContextList.Count - 1; num >= 0; num--)
            {
                if (m_viewerContextList[num].IsDisposed)
                {
                    m_viewerContextList.RemoveAt(num);
                }
            }
            GC.KeepAlive(this);
            return true;
        }

        private void OpenInViewersOnUI(Document document, IProgressMonitor monitor)
        {
            // Nothing to reopen if no close ran or if it found no viewers.
            if (m_viewerContextList == null || m_viewerContextList.Count == 0)
            {
                GC.KeepAlive(this);
                return;
            }
            monitor.BeginTask("Open stack in viewers", m_viewerContextList.Count);
            foreach (ViewerContext viewerContext in m_viewerContextList)
            {
                if (!viewerContext.IsDisposed)
                {
                    viewerContext.setDocument(document);
                    monitor.Worked();
                }
            }
            monitor.Done();
            GC.KeepAlive(this);
        }
    }
}
