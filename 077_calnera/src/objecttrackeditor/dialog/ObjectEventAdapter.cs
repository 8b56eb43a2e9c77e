/*
 * Forwards a ViewerContext's events to an IObjectEventReceiver, handing each to the receiver
 * through BrowserUI.RunUI. Setting ViewerContext moves the document, selection and viewer-type
 * subscriptions from the old context to the new one, then reports a document change from the old
 * document to the new one. That report also moves the ObjectChanged subscription, the same way the
 * context's own DocumentChanged events do. Around a viewer type switch, the selection handler is
 * detached on Changing and attached on Changed to whatever view model the context then holds,
 * followed by an immediate selection report.
 */
using System;

using calnera.browser;

namespace calnera.objecttrackeditor.dialog
{
    /// <summary>
    /// Carries the ViewSelection that raised the change to the receiver's OnObjectSelected.
    /// </summary>
    internal class SelectionEventArgs : EventArgs
    {
        public SelectionEventArgs(ViewSelection selection)
        {
            Selection = selection;
        }

        public ViewSelection Selection { get; private set; }
    }

    internal class ObjectEventAdapter
    {
        private IObjectEventReceiver m_parent;
        private ViewerContext m_viewerContext;

        public ObjectEventAdapter(IObjectEventReceiver reciever)
        {
            m_parent = reciever;
        }

        public ViewerContext ViewerContext
        {
            get { return m_viewerContext; }
            set
            {
                // Assigning the same context again does nothing, so handlers are not added twice
                // and no document change is reported.
                if (m_viewerContext == value)
                    return;

                Document oldDoc = null;
                Document newDoc = null;

                if (m_viewerContext != null)
                {
                    oldDoc = m_viewerContext.getDocument();
                    m_viewerContext.ViewerTypeChanged -= OnViewerTypeChanged;
                    m_viewerContext.ViewerTypeChanging -= OnViewerTypeChanging;
                    // Must run before the context is replaced, because the selection is reached
                    // through the old context's view model.
                    m_viewerContext.getViewModel().getViewSelection().ViewSelectionChanged -= OnViewSelectionChanged;
                    m_viewerContext.DocumentChanged -= OnDocumentChanged;
                }

                m_viewerContext = value;

                if (m_viewerContext != null)
                {
                    newDoc = m_viewerContext.getDocument();
                    m_viewerContext.DocumentChanged += OnDocumentChanged;
                    m_viewerContext.getViewModel().getViewSelection().ViewSelectionChanged += OnViewSelectionChanged;
                    m_viewerContext.ViewerTypeChanged += OnViewerTypeChanged;
                    m_viewerContext.ViewerTypeChanging += OnViewerTypeChanging;
                }

                ViewModel viewModel = (m_viewerContext == null ? null : m_viewerContext.getViewModel());
                // Raised by hand so the receiver learns of the switch and ObjectChanged moves from
                // oldDoc to newDoc; with a null context only the unsubscribe from oldDoc happens.
                OnDocumentChanged(viewModel, new DocumentChangedEventArgs(oldDoc, newDoc));
            }
        }

        private void OnDocumentChanged(ViewModel sender, DocumentChangedEventArgs args)
        {
            if (args.OldDocument != null)
                args.OldDocument.ObjectChanged -= OnObjectChanged;

            if (args.NewDocument != null)
                args.NewDocument.ObjectChanged += OnObjectChanged;

            BrowserUI.RunUI<ViewModel, DocumentChangedEventArgs>(m_parent.OnDocumentChanged, sender, args);
        }

        private void OnObjectChanged(object sender, ObjectEventArgs args)
        {
            BrowserUI.RunUI<object, ObjectEventArgs>(m_parent.OnObjectChanged, sender, args);
        }

        private void OnViewSelectionChanged(ViewSelection sender, ViewSelectionEventArgs args)
        {
            // The ViewSelection that raised the event is passed on and its own event arguments are
            // dropped.
            SelectionEventArgs eventArgs = new SelectionEventArgs(sender);
            BrowserUI.RunUI<SelectionEventArgs>(m_parent.OnObjectSelected, eventArgs);
        }

        private void OnViewerTypeChanging(object sender, EventArgs e)
        {
            if (m_viewerContext != null && m_viewerContext.getViewModel() != null)
            {
                // Detached here so that OnViewerTypeChanged can attach to the view model present
                // after the switch without a double subscription.
                m_viewerContext.getViewModel().getViewSelection().ViewSelectionChanged -= OnViewSelectionChanged;
            }
        }

        private void OnViewerTypeChanged(object sender, EventArgs e)
        {
            ViewModel model = (m_viewerContext == null ? null : m_viewerContext.getViewModel());
            if (model != null)
            {
                model.getViewSelection().ViewSelectionChanged += OnViewSelectionChanged;
                // update with current selection
                OnViewSelectionChanged(model.getViewSelection(), ViewSelectionEventArgs.Empty);
            }
        }
    }
}
