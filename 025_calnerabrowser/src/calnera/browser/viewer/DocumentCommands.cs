using calnera.browser.commands;
using calnera.ImageAbstraction;

namespace calnera.browser
{
    /// <summary>Receives the document a command opened or created.</summary>
    public class DocumentReference
    {
        public Document Document { get; set; }
    }

    /// <summary>
    /// Names the viewer a command shows its document in; when it names none, the command opens a
    /// new viewer and puts it here.
    /// </summary>
    public class ViewerContextReference
    {
        public ViewerContextReference()
        {
        }

        public ViewerContextReference(ViewerContext viewerContext)
        {
            ViewerContext = viewerContext;
        }

        public ViewerContext ViewerContext { get; set; }
    }

    /// <summary>
    /// Shows a document in the viewer of the reference, or in a new viewer when the reference
    /// names none.
    /// </summary>
    public abstract class ShowDocumentCommand : Command
    {
        private readonly ViewerContextReference m_viewerContextReference;

        protected ShowDocumentCommand(ViewerContextReference viewerContextReference)
        {
            m_viewerContextReference = viewerContextReference;
        }

        /// <summary>The part that asked for the command; viewers tell their own changes apart by it.</summary>
        public object SourceComponent { get; set; }

        /// <summary>On the UI thread, which shows the viewers, also for a command a job runs (e.g. an import).</summary>
        protected void Show(Document document)
        {
            BrowserUI.RunUI(() =>
            {
                ViewerContext viewerContext = m_viewerContextReference?.ViewerContext;
                if (viewerContext != null)
                {
                    viewerContext.setDocument(document);
                    return;
                }
                viewerContext = BrowserUI.ViewerManager.openViewer(document);
                if (m_viewerContextReference != null)
                {
                    m_viewerContextReference.ViewerContext = viewerContext;
                }
            });
        }
    }

    /// <summary>Opens an image file as a document and shows it.</summary>
    public class OpenFileCommand : ShowDocumentCommand
    {
        private readonly string m_filename;
        private readonly DocumentReference m_documentReference;
        private readonly bool m_readOnly;

        public OpenFileCommand(string filename, DocumentReference documentReference, ViewerContextReference viewerContextReference, bool readOnly)
            : base(viewerContextReference)
        {
            m_filename = filename;
            m_documentReference = documentReference;
            m_readOnly = readOnly;
            PutIntoHistory = false;
        }

        public string Filename => m_filename;

        public override bool canExecute()
        {
            return !string.IsNullOrEmpty(m_filename);
        }

        public override bool execute()
        {
            Document document = Browser.DocumentHandler.getDocumentForFile(m_filename, m_readOnly);
            if (m_documentReference != null)
            {
                m_documentReference.Document = document;
            }
            Show(document);
            return true;
        }

        public override string getDescription()
        {
            return "Open " + m_filename;
        }
    }

    /// <summary>Creates a new image stack file as a document and shows it.</summary>
    public class NewStackCommand : ShowDocumentCommand
    {
        private readonly DocumentReference m_documentReference;
        private readonly string m_filename;
        private readonly StackDescription m_stackDescription;

        public NewStackCommand(DocumentReference documentReference, ViewerContextReference viewerContextReference, string filename, StackDescription stackDescription)
            : base(viewerContextReference)
        {
            m_documentReference = documentReference;
            m_filename = filename;
            m_stackDescription = stackDescription;
            PutIntoHistory = false;
        }

        public override bool canExecute()
        {
            return !string.IsNullOrEmpty(m_filename) && m_stackDescription != null;
        }

        public override bool execute()
        {
            Document document = Browser.DocumentHandler.createDocument(m_filename, m_stackDescription);
            if (m_documentReference != null)
            {
                m_documentReference.Document = document;
            }
            Show(document);
            return true;
        }

        public override string getDescription()
        {
            return "New image stack " + m_filename;
        }
    }

    /// <summary>Saves the document to its file.</summary>
    public class SaveFileCommand : Command
    {
        private readonly Document m_document;

        public SaveFileCommand(Document document)
        {
            m_document = document;
            PutIntoHistory = false;
        }

        public override bool canExecute()
        {
            return m_document != null && !m_document.IsClosed;
        }

        public override bool execute()
        {
            m_document.Save();
            return true;
        }

        public override string getDescription()
        {
            return "Save " + m_document;
        }
    }

    /// <summary>
    /// Removes an image set from its document. A restore point of the image stack taken before the
    /// removal brings it back on undo.
    /// </summary>
    public class DeleteScopeCommand : UndoableCommand
    {
        private readonly IImage5D m_scope;
        private readonly string m_scopeId;
        private readonly string m_scopeName;
        private RestorePoint m_restorePoint;

        /// <summary>Id and name are kept: the image set's native scope is gone once it is removed.</summary>
        public DeleteScopeCommand(Document document, IImage5D scope)
            : base(document, ChangeType.Data | ChangeType.Modifying)
        {
            m_scope = scope;
            m_scopeId = scope?.Id;
            m_scopeName = scope?.Name;
        }

        public override bool canExecute()
        {
            return Document != null && !Document.IsClosed && m_scopeId != null && Document.TryGetImageStack().GetScope(m_scopeId).NotNull;
        }

        public override bool execute()
        {
            ImageStackPtr stack = Document.TryGetImageStack();
            ScopeBasePtr scope = stack.GetScope(m_scopeId);
            if (scope.IsNull)
            {
                return false;
            }
            m_restorePoint = stack.CreateRestorePoint(getDescription(), m_scopeId);
            Document.fireScopeRemoving(m_scope);
            stack.RemoveScope(scope);
            Document.fireScopeRemoved(m_scope);
            return true;
        }

        public override bool canUndo()
        {
            return m_restorePoint != null;
        }

        public override bool undo()
        {
            if (m_restorePoint == null)
            {
                return false;
            }
            Document.TryGetImageStack().RevertToRestorePoint(m_restorePoint.Id);
            m_restorePoint = null;
            IImage5D restored = Document.ImageContainer?.GetImage(m_scopeId);
            if (restored != null)
            {
                Document.fireScopeAdded(restored);
            }
            return true;
        }

        public override string getDescription()
        {
            return "Delete image set " + m_scopeName;
        }
    }

    /// <summary>Switches the viewer to the registered viewer type of the id.</summary>
    public class ChangeViewerTypeCommand : Command
    {
        private readonly string m_viewerTypeId;
        private readonly ViewerContext m_viewerContext;

        public ChangeViewerTypeCommand(string viewerTypeId, ViewerContext viewerContext)
        {
            m_viewerTypeId = viewerTypeId;
            m_viewerContext = viewerContext;
            PutIntoHistory = false;
        }

        public override bool canExecute()
        {
            return m_viewerContext != null && BrowserUI.ViewerManager.ViewerFactoryRegistry.getViewerFactory(m_viewerTypeId) != null;
        }

        public override bool execute()
        {
            ViewerFactory factory = BrowserUI.ViewerManager.ViewerFactoryRegistry.getViewerFactory(m_viewerTypeId);
            if (factory == null)
            {
                return false;
            }
            m_viewerContext.setViewerFactory(factory);
            return true;
        }

        public override string getDescription()
        {
            return "Show as " + m_viewerTypeId;
        }
    }

    /// <summary>Makes the commands that open, create and save documents and switch viewers.</summary>
    public class DocumentCommandFactory
    {
        public DeleteScopeCommand getDeleteScopeCommand(Document document, IImage5D scope)
        {
            return new DeleteScopeCommand(document, scope);
        }

        public ChangeViewerTypeCommand getChangeViewerTypeCommand(string viewerTypeId, ViewerContext viewerContext)
        {
            return new ChangeViewerTypeCommand(viewerTypeId, viewerContext);
        }

        public OpenFileCommand getOpenFileCommand(string filename, ViewerContextReference viewerContextReference, bool readOnly = false)
        {
            return new OpenFileCommand(filename, null, viewerContextReference, readOnly);
        }

        public OpenFileCommand getOpenFileCommand(string filename, DocumentReference documentReference, bool readOnly = false)
        {
            return new OpenFileCommand(filename, documentReference, null, readOnly);
        }

        public NewStackCommand getNewStackCommand(DocumentReference documentReference, string filename, StackDescription stackDescription)
        {
            return new NewStackCommand(documentReference, null, filename, stackDescription);
        }

        public NewStackCommand getNewStackCommand(DocumentReference documentReference, ViewerContextReference viewerContextReference, string filename, StackDescription stackDescription)
        {
            return new NewStackCommand(documentReference, viewerContextReference, filename, stackDescription);
        }

        public SaveFileCommand getSaveFileCommand(Document document)
        {
            return new SaveFileCommand(document);
        }
    }
}
