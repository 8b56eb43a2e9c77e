using System;
using calnera.ImageAbstraction;

namespace calnera.browser.commands
{
    /// <summary>Receives the document a command opens or creates.</summary>
    public class DocumentReference
    {
        public Document Document { get; set; }
    }

    /// <summary>
    /// The viewer a command shows a document in: a given viewer, or (empty) a new one the command
    /// puts here.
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
    /// The commands of the program's own file and image set handling, as the plug-ins ask for them.
    /// </summary>
    public class BrowserCommandFactory
    {
        public OpenFileCommand getOpenFileCommand(string filePath, ViewerContextReference viewerContextReference, bool readOnly = false)
        {
            return new OpenFileCommand(filePath, viewerContextReference, readOnly);
        }

        public NewStackCommand getNewStackCommand(DocumentReference documentReference, string filePath, StackDescription stackDescription)
        {
            return new NewStackCommand(documentReference, null, filePath, stackDescription);
        }

        public NewStackCommand getNewStackCommand(DocumentReference documentReference, ViewerContextReference viewerContextReference, string filePath, StackDescription stackDescription)
        {
            return new NewStackCommand(documentReference, viewerContextReference, filePath, stackDescription);
        }

        public ChangeViewerTypeCommand getChangeViewerTypeCommand(string viewerFactoryId, ViewerContext viewerContext)
        {
            return new ChangeViewerTypeCommand(viewerFactoryId, viewerContext);
        }

        public SaveFileCommand getSaveFileCommand(Document document)
        {
            return new SaveFileCommand(document);
        }

        public DeleteScopeCommand getDeleteScopeCommand(Document document, IImage5D image)
        {
            return new DeleteScopeCommand(document, image);
        }
    }

    /// <summary>
    /// Opens a file as a document (an open document is taken as it is) and shows it in the
    /// referenced viewer, or in a new viewer put into the reference.
    /// </summary>
    public class OpenFileCommand : Command
    {
        private readonly string m_filePath;
        private readonly ViewerContextReference m_reference;
        private readonly bool m_readOnly;

        public OpenFileCommand(string filePath, ViewerContextReference viewerContextReference, bool readOnly)
        {
            m_filePath = filePath;
            m_reference = viewerContextReference;
            m_readOnly = readOnly;
        }

        /// <summary>The part that asked for the change; the viewer passes it on to its listeners.</summary>
        public object SourceComponent { get; set; }

        /// <summary>The opened document, once executed.</summary>
        public Document Document { get; private set; }

        public override bool canExecute()
        {
            return !string.IsNullOrEmpty(m_filePath) && System.IO.File.Exists(m_filePath);
        }

        public override bool execute()
        {
            Document = Browser.DocumentHandler.getDocumentForFile(m_filePath, m_readOnly);
            if (Document == null)
                return false;
            if (m_reference != null)
            {
                if (m_reference.ViewerContext == null)
                {
                    m_reference.ViewerContext = new ViewerContext();
                    BrowserUI.ViewerManager.AddViewerContext(m_reference.ViewerContext);
                }
                m_reference.ViewerContext.setDocument(Document);
            }
            return true;
        }

        public override string getDescription()
        {
            return "Open " + System.IO.Path.GetFileName(m_filePath);
        }
    }

    /// <summary>Creates a new document file with the described image sets.</summary>
    public class NewStackCommand : Command
    {
        private readonly DocumentReference m_documentReference;
        private readonly ViewerContextReference m_viewerContextReference;
        private readonly string m_filePath;
        private readonly StackDescription m_stackDescription;

        public NewStackCommand(DocumentReference documentReference, ViewerContextReference viewerContextReference, string filePath, StackDescription stackDescription)
        {
            m_documentReference = documentReference;
            m_viewerContextReference = viewerContextReference;
            m_filePath = filePath;
            m_stackDescription = stackDescription;
        }

        public override bool canExecute()
        {
            return !string.IsNullOrEmpty(m_filePath) && m_stackDescription != null;
        }

        public override bool execute()
        {
            Document document = Browser.DocumentHandler.createDocument(m_filePath, m_stackDescription);
            if (document == null)
                return false;
            if (m_documentReference != null)
                m_documentReference.Document = document;
            if (m_viewerContextReference != null)
            {
                if (m_viewerContextReference.ViewerContext == null)
                {
                    m_viewerContextReference.ViewerContext = new ViewerContext();
                    BrowserUI.ViewerManager.AddViewerContext(m_viewerContextReference.ViewerContext);
                }
                m_viewerContextReference.ViewerContext.setDocument(document);
            }
            return true;
        }

        public override string getDescription()
        {
            return "New " + System.IO.Path.GetFileName(m_filePath);
        }
    }

    /// <summary>Switches a viewer to the registered viewer type with the id.</summary>
    public class ChangeViewerTypeCommand : Command
    {
        private readonly string m_viewerFactoryId;
        private readonly ViewerContext m_viewerContext;

        public ChangeViewerTypeCommand(string viewerFactoryId, ViewerContext viewerContext)
        {
            m_viewerFactoryId = viewerFactoryId;
            m_viewerContext = viewerContext;
        }

        public override bool canExecute()
        {
            return m_viewerContext != null && BrowserUI.ExtensionRegistry.ViewerFactories.getViewerFactory(m_viewerFactoryId) != null;
        }

        public override bool execute()
        {
            ViewerFactory factory = BrowserUI.ExtensionRegistry.ViewerFactories.getViewerFactory(m_viewerFactoryId);
            if (factory == null || m_viewerContext == null)
                return false;
            m_viewerContext.setViewerFactory(factory);
            return true;
        }

        public override string getDescription()
        {
            return "Change viewer type";
        }
    }

    /// <summary>Saves a document; its command stack counts it as saved.</summary>
    public class SaveFileCommand : Command
    {
        private readonly Document m_document;

        public SaveFileCommand(Document document)
        {
            m_document = document;
        }

        public override bool canExecute()
        {
            return m_document != null && !m_document.IsReadOnly;
        }

        public override bool execute()
        {
            m_document.Save();
            CommandStack.Of(m_document).markSaved();
            return true;
        }

        public override string getDescription()
        {
            return "Save " + m_document?.getFileName();
        }
    }

    /// <summary>Deletes an image set of a document.</summary>
    public class DeleteScopeCommand : CoreRevisionCommand
    {
        private readonly IImage5D m_image;

        public DeleteScopeCommand(Document document, IImage5D image)
            : base(document)
        {
            m_image = image;
        }

        protected override bool executeCore(ImageStackPtr imageStack)
        {
            ScopeBasePtr scope = GetScope(imageStack, m_image);
            if (scope.IsNull)
                return false;
            Document.fireScopeRemoving(m_image);
            imageStack.RemoveScope(scope);
            return true;
        }

        protected override void fireChanged(bool undone)
        {
            if (undone)
                Document.fireScopeAdded(GetImage(m_image.Id));
            else
                Document.fireScopeRemoved(m_image);
        }

        public override string getDescription()
        {
            return "Delete image set";
        }
    }
}
