/*
 * Adapts a viewer context and its current document into calls on a single ContextListener, either
 * an external one or the adapter's own overridable methods. Setting ViewerContext unhooks any
 * previous context and document, subscribes to the new context's events, then hooks the document
 * the context returns. When the context reports a document change, the adapter moves its document
 * subscriptions to the new document before forwarding the event. Each event handler passes the
 * matching listener method and its arguments to BrowserUI.RunUI instead of calling the listener
 * directly. Subclasses extend HookContext and UnhookContext to subscribe to further events on the
 * same context.
 */
using System;
using calnera.browser;

namespace calnera.objecttrackeditor.tools
{
    /// <summary>
    /// to adapt a viewer session/context and to implement ContextListener
    /// </summary>
    public class ContextAdapter : ContextListener
    {
        /// <summary>
        /// Context whose events are currently subscribed; null until a context is set and again
        /// after UnhookContext.
        /// </summary>
        private ViewerContext m_viewerContext;
        /// <summary>
        /// Receiver of every forwarded event; set once in a constructor and never null afterwards.
        /// </summary>
        private ContextListener m_contextListener;

        /// <summary>
        /// Document whose events are currently subscribed; it follows the context's document
        /// through HookContext and DocumentChanged.
        /// </summary>
        private Document m_document;

        /// <summary>
        /// default ctor - implement inside this class
        /// </summary>
        public ContextAdapter()
        {
            // Self-forwarding mode: events reach this instance's virtual On* methods, so a
            // subclass only overrides the ones it needs.
            m_contextListener = this;
        }

        /// <summary>
        /// simple adaptor - forward to listener
        /// </summary>
        /// <param name="listener"></param>
        public ContextAdapter(ContextListener listener)
        {
            // A null listener is rejected here because every handler dereferences
            // m_contextListener when it runs.
            if (listener == null)
                throw new ArgumentNullException();
            // In this mode events go to the external listener, and this instance's own On* methods
            // are not called by the handlers.
            m_contextListener = listener;
        }

        #region ContextListener

        /// <summary>
        /// sets/gets viewercontext
        /// </summary>
        public ViewerContext ViewerContext
        {
            get
            {
                return m_viewerContext;
            }
            set
            {
                // The setter only calls HookContext, which releases the old context before storing
                // the new one, so assigning null fully detaches the adapter.
                HookContext(value);
            }
        }
        /// <summary>
        /// gets attached Document object
        /// </summary>
        public Document Document
        {
            get
            {
                return m_document;
            }
        }

        /// <summary>
        /// Assigning the same context again unhooks and then re-subscribes it, so handlers are
        /// never attached twice.
        /// </summary>
        protected virtual void HookContext(ViewerContext viewerContext)
        {
            // release old context, if any
            if (m_viewerContext != null)
                UnhookContext();

            // Stored only after UnhookContext, which nulls the field, so the old value is never
            // left behind.
            m_viewerContext = viewerContext;

            // if emtpy  context ... nobody's calling us to double check.  we need to release our document explicitly
            if (m_viewerContext != null)
            {
                // sign up unconditionally
                m_viewerContext.DocumentClosing += new DocumentClosingEventHandler(onDocumentClosing);

                m_viewerContext.DocumentChanged += new DocumentChangedEventHandler(onDocumentChanged);
                m_viewerContext.PlaneChanged += new FramePlaneEventHandler(onPlaneChanged);
                m_viewerContext.FrameChanged += new FramePlaneEventHandler(onFrameChanged);
                m_viewerContext.ViewPortChanged += new ViewPortChangedEventHandler(onViewPortChanged);
                m_viewerContext.ScopeChanged += new ScopeEventHandler(onScopeChanged);
                m_viewerContext.ViewerTypeChanging += new EventHandler(onViewerTypeChanging);
                // The document comes from the new context, so Document always matches the hooked
                // context right after a switch.
                HookDocument(m_viewerContext.getDocument());
            }
        }

        /// <summary>
        /// Like HookContext, this releases the previous document first, so switching documents
        /// never leaves handlers on two documents.
        /// </summary>
        protected virtual void HookDocument(Document doc)
        {
            // release old doc
            if (m_document != null)
                UnhookDocument();

            m_document = doc;

            // if empty new doc ... same thing again.  explicit cleanup where we need it
            if (m_document != null)
            {
                m_document.StructureChanged += new DocumentStructureChangedEventHandler(onStructureChanged);
                m_document.PixelSizeChanged += new ScopeEventHandler(onPixelSizeChanged);
                m_document.ObjectChanged += new ObjectHandler(onObjectChanged);
            }
        }

        /// <summary>
        /// Removing with a newly built delegate works because C# delegates compare equal when
        /// target and method match.
        /// </summary>
        protected virtual void UnhookContext()
        {
            if (m_viewerContext != null)
            {
                // unconditional signoff again
                m_viewerContext.DocumentClosing -= new DocumentClosingEventHandler(onDocumentClosing);

                m_viewerContext.DocumentChanged -= new DocumentChangedEventHandler(onDocumentChanged);
                m_viewerContext.PlaneChanged -= new FramePlaneEventHandler(onPlaneChanged);
                m_viewerContext.FrameChanged -= new FramePlaneEventHandler(onFrameChanged);
                m_viewerContext.ViewPortChanged -= new ViewPortChangedEventHandler(onViewPortChanged);
                m_viewerContext.ScopeChanged -= new ScopeEventHandler(onScopeChanged);
                m_viewerContext.ViewerTypeChanging -= new EventHandler(onViewerTypeChanging);
                // The document's handlers are released together with the context's, so an unhooked
                // adapter holds no subscriptions at all.
                UnhookDocument();
            }
            // Cleared even when already null, so UnhookContext can be called more than once.
            m_viewerContext = null;
        }
        protected virtual void UnhookDocument()
        {
            if (m_document != null)
            {
                m_document.StructureChanged -= new DocumentStructureChangedEventHandler(onStructureChanged);
                m_document.PixelSizeChanged -= new ScopeEventHandler(onPixelSizeChanged);
                m_document.ObjectChanged -= new ObjectHandler(onObjectChanged);
            }
            m_document = null;
        }

        /// <summary>
        /// Each handler drops the sender and hands the listener method and the event args to
        /// BrowserUI.RunUI.
        /// </summary>
        private void onStructureChanged(object sender, DocumentStructureChangedEventArgs args)
        {
            BrowserUI.RunUI(m_contextListener.OnStructureChanged, args);
        }

        private void onPixelSizeChanged(object sender, ScopeEventArgs args)
        {
            BrowserUI.RunUI(m_contextListener.OnPixelSizeChanged, args);
        }

        private void onDocumentClosing(object source, DocumentClosingEventArgs args)
        {
            BrowserUI.RunUI(m_contextListener.OnDocumentClosing, args);
        }

        private void onViewerTypeChanging(object sender, EventArgs args)
        {
            BrowserUI.RunUI(m_contextListener.OnViewerTypeChanging, args);
        }

        private void onDocumentChanged(ViewModel sender, DocumentChangedEventArgs args)
        {
            // Rehooking comes before forwarding, so the listener already sees the new value in
            // Document and events arrive from the new document only.
            HookDocument(args.NewDocument);
            BrowserUI.RunUI(m_contextListener.OnDocumentChanged, args);
        }

        private void onPlaneChanged(object sender, FramePlaneEventArgs args)
        {
            BrowserUI.RunUI(m_contextListener.OnPlaneChanged, args);
        }

        private void onFrameChanged(object sender, FramePlaneEventArgs args)
        {
            BrowserUI.RunUI(m_contextListener.OnFrameChanged, args);
        }

        private void onViewPortChanged(object sender, ViewPortChangedEventArgs args)
        {
            BrowserUI.RunUI(m_contextListener.OnViewPortChanged, args);
        }

        private void onScopeChanged(object sender, ScopeEventArgs args)
        {
            BrowserUI.RunUI(m_contextListener.OnScopeChanged, args);
        }

        private void onObjectChanged(object sender, ObjectEventArgs args)
        {
            BrowserUI.RunUI(m_contextListener.OnObjectChanged, args);
        }

        /// <summary>
        /// default ContextListener methods ... empty, override where needed
        /// </summary>
        /// <param name="args"></param>
        public virtual void OnStructureChanged(DocumentStructureChangedEventArgs args) { }
        public virtual void OnPixelSizeChanged(ScopeEventArgs args) { }
        public virtual void OnDocumentClosing(DocumentClosingEventArgs args) { }
        public virtual void OnViewerTypeChanging(EventArgs args) { }
        public virtual void OnDocumentChanged(DocumentChangedEventArgs args) { }
        public virtual void OnPlaneChanged(FramePlaneEventArgs args) { }
        public virtual void OnFrameChanged(FramePlaneEventArgs args) { }
        public virtual void OnViewPortChanged(ViewPortChangedEventArgs e) { }
        public virtual void OnScopeChanged(ScopeEventArgs e) { }
        public virtual void OnObjectChanged(ObjectEventArgs args) { }

        #endregion
    }
}
