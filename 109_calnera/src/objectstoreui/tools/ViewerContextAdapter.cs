/*
 * Relays changes of a ViewerContext to one IViewerContextListener. Start hooks the context's
 * events plus the pixel-size event of its current document. Each handler maps its event to a
 * ViewerContextChange value, and Notify passes that value and the context to the listener through
 * BrowserUI.RunUI. When the document changes, the pixel-size subscription moves to the new
 * document. Stop removes every hook and clears all three fields, after which Notify does nothing.
 */
using calnera.browser;
using System;

namespace calnera.objectstoreui.tools
{
    internal class ViewerContextAdapter
    {
        //---------------------------------------------------------------------

        public void Start(ViewerContext viewerContext, IViewerContextListener listener)
        {
            // Calling Stop first means a repeated Start never leaves handlers on the previous
            // context. It also clears m_document, so a null context leaves no document hooked
            // below.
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
                m_viewerContext.ChannelVisibilityChanged += onChannelVisibilityChanged;

                // The document is kept so its PixelSizeChanged handler can later be removed from
                // the same object.
                m_document = m_viewerContext.getDocument();
            }

            if (m_document != null)
            {
                m_document.PixelSizeChanged += onPixelSizeChanged;
            }
        }

        //---------------------------------------------------------------------

        public void Stop()
        {
            // Removal uses the same handler methods as Start, so each subscription is undone; a
            // context or document that was null at Start is skipped here too.
            if (m_viewerContext != null)
            {
                m_viewerContext.DocumentClosing -= onDocumentClosing;
                m_viewerContext.DocumentChanged -= onDocumentChanged;
                m_viewerContext.PlaneChanged -= onPlaneChanged;
                m_viewerContext.FrameChanged -= onFrameChanged;
                m_viewerContext.ViewPortChanged -= onViewPortChanged;
                m_viewerContext.ScopeChanged -= onScopeChanged;
                m_viewerContext.ViewerTypeChanging -= onViewerTypeChanging;
                m_viewerContext.ChannelVisibilityChanged -= onChannelVisibilityChanged;
            }

            if (m_document != null)
            {
                m_document.PixelSizeChanged -= onPixelSizeChanged;
            }

            // Once m_listener is null, any late events that still reach Notify are ignored.
            m_document = null;
            m_viewerContext = null;
            m_listener = null;
        }

        private void onPixelSizeChanged(object sender, ScopeEventArgs e)
        {
            Notify(ViewerContextChange.PixelSize);
        }

        //---------------------------------------------------------------------

        private void onDocumentClosing(Object source, DocumentClosingEventArgs args)
        {
            Notify(ViewerContextChange.DocumentClosing);
        }

        private void onViewerTypeChanging(Object sender, EventArgs e)
        {
            Notify(ViewerContextChange.ViewerType);
        }

        //---------------------------------------------------------------------

        private void onDocumentChanged(ViewModel sender, DocumentChangedEventArgs args)
        {
            // Unhook the old document before replacing it; otherwise it would keep reporting
            // pixel-size changes after it is no longer the context's document.
            if (m_document != null)
                m_document.PixelSizeChanged -= onPixelSizeChanged;

            m_document = args.NewDocument;

            if (m_document != null)
                m_document.PixelSizeChanged += onPixelSizeChanged;

            // The listener is notified after re-hooking, so it already receives pixel-size changes
            // of the new document.
            Notify(ViewerContextChange.Document);
        }

        private void onPlaneChanged(Object sender, FramePlaneEventArgs e)
        {
            Notify(ViewerContextChange.Plane);
        }

        private void onFrameChanged(Object sender, FramePlaneEventArgs e)
        {
            Notify(ViewerContextChange.Frame);
        }

        private void onViewPortChanged(Object sender, calnera.browser.ViewPortChangedEventArgs e)
        {
            Notify(ViewerContextChange.ViewPort);
        }

        private void onScopeChanged(Object sender, ScopeEventArgs e)
        {
            Notify(ViewerContextChange.Scope);
        }

        private void onChannelVisibilityChanged(StackViewModel sender, ChannelVisibilityChangedEventArgs args)
        {
            Notify(ViewerContextChange.ChannelVisibility);
        }

        //-------------------------------------------------------------------------

        private void Notify(ViewerContextChange change)
        {
            // The field is read once so the null check and the call use the same reference even if
            // Stop clears it in between.
            var listener = m_listener;

            if (listener != null)
            {
                BrowserUI.RunUI<ViewerContext, ViewerContextChange>(
                    listener.ViewerContextModified, m_viewerContext, change);
            }
        }

        //-------------------------------------------------------------------------

        IViewerContextListener m_listener;
        ViewerContext m_viewerContext;
        Document m_document;
    }
}
