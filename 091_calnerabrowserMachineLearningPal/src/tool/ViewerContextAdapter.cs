/*
 * Turns the separate events of a viewer context and of its current document into one listener
 * callback tagged with a ViewerContextChange value. Start subscribes to the context's events and
 * to the document's pixel-size event, and Stop unsubscribes all of them and drops every reference.
 * Start calls Stop first, so a second Start never leaves the old subscriptions attached. When the
 * context switches documents, the pixel-size subscription moves from the old document to the new
 * one. Each notification is handed to BrowserUI.RunUI, with the listener read at notify time.
 */
using System;

namespace calnera.browser.MachineLearningPalette.tool
{
    /// <summary>
    /// Kinds of change reported to the listener: PixelSize comes from the document, and all the
    /// others come from the viewer context.
    /// </summary>
    enum ViewerContextChange
    {
        DocumentClosing,
        Document,
        Plane,
        Frame,
        ViewPort,
        PixelSize,
        Scope,
        ViewerType,
    }
    interface IViewerContextListener
    {
        void ViewerContextModified(ViewerContext source, ViewerContextChange change);
    }
    class ViewerContextAdapter
    {
        private IViewerContextListener m_listener;
        private ViewerContext m_viewerContext;
        /// <summary>
        /// The document whose PixelSizeChanged is subscribed, kept separately so it can still be
        /// unsubscribed after the context has moved to another document.
        /// </summary>
        private Document m_document;

        public void Start(ViewerContext viewerContext, IViewerContextListener listener)
        {
            Stop();
            m_viewerContext = viewerContext;
            m_listener = listener;
            if (m_viewerContext != null)
            {
                m_viewerContext.DocumentClosing += onDocumentClosing;
                m_viewerContext.DocumentChanged += onDocumentChanged;
                m_viewerContext.PlaneChanged += onPlaneChanged;
                m_viewerContext.FrameChanged += onFrameChanged;
                m_viewerContext.ViewPortChanged += onViewPortChanged;
                m_viewerContext.ScopeChanged += onScopeChanged;
                m_viewerContext.ViewerTypeChanging += onViewerTypeChanging;
                // If the context is null, m_document stays null because Stop cleared it, so the
                // check below skips the subscription.
                m_document = m_viewerContext.getDocument();
            }
            if (m_document != null)
            {
                m_document.PixelSizeChanged += onPixelSizeChanged;
            }
        }
        public void Stop()
        {
            if (m_viewerContext != null)
            {
                m_viewerContext.DocumentClosing -= onDocumentClosing;
                m_viewerContext.DocumentChanged -= onDocumentChanged;
                m_viewerContext.PlaneChanged -= onPlaneChanged;
                m_viewerContext.FrameChanged -= onFrameChanged;
                m_viewerContext.ViewPortChanged -= onViewPortChanged;
                m_viewerContext.ScopeChanged -= onScopeChanged;
                m_viewerContext.ViewerTypeChanging -= onViewerTypeChanging;
            }
            if (m_document != null)
            {
                m_document.PixelSizeChanged -= onPixelSizeChanged;
            }
            // Clearing the references after unsubscribing makes a repeated Stop a no-op and lets
            // Start begin from a clean state.
            m_document = null;
            m_viewerContext = null;
            m_listener = null;
        }

        private void onPixelSizeChanged(object sender, ScopeEventArgs e)
        {
            Notify(ViewerContextChange.PixelSize);
        }

        private void onDocumentClosing(object source, DocumentClosingEventArgs args)
        {
            Notify(ViewerContextChange.DocumentClosing);
        }
        private void onViewerTypeChanging(object sender, EventArgs e)
        {
            Notify(ViewerContextChange.ViewerType);
        }

        private void onDocumentChanged(ViewModel sender, DocumentChangedEventArgs args)
        {
            // Detaching from the previous document first keeps the handler off a document that is
            // no longer current; NewDocument may be null, in which case no document is tracked.
            if (m_document != null)
            {
                m_document.PixelSizeChanged -= onPixelSizeChanged;
            }
                
            m_document = args.NewDocument;
            if (m_document != null)
            {
                m_document.PixelSizeChanged += onPixelSizeChanged;
            }
            Notify(ViewerContextChange.Document);
        }
        private void onPlaneChanged(object sender, FramePlaneEventArgs e)
        {
            Notify(ViewerContextChange.Plane);
        }
        private void onFrameChanged(object sender, FramePlaneEventArgs e)
        {
            Notify(ViewerContextChange.Frame);
        }
        private void onViewPortChanged(object sender, ViewPortChangedEventArgs e)
        {
            Notify(ViewerContextChange.ViewPort);
        }
        private void onScopeChanged(object sender, ScopeEventArgs e)
        {
            Notify(ViewerContextChange.Scope);
        }
        private void Notify(ViewerContextChange change)
        {
            // Reading the field into a local means a Stop between the null check and the call
            // cannot leave the call with a null listener.
            IViewerContextListener listener = m_listener;
            if (listener != null)
            {
                // The callback is routed through BrowserUI.RunUI rather than invoked directly, and
                // the source passed is the adapter's current context.
                BrowserUI.RunUI<ViewerContext, ViewerContextChange>(listener.ViewerContextModified, m_viewerContext, change);
            }
        }

    }

}
