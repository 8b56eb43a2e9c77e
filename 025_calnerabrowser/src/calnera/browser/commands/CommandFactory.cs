using System;
using calnera.browser.commands;
using calnera.ImageAbstraction;

namespace calnera.browser
{
    /// <summary>
    /// The commands of the command factory besides opening, creating and saving documents.
    /// </summary>
    public static class DocumentCommandFactoryExtensions
    {
        public static ChangeViewerTypeCommand getChangeViewerTypeCommand(this DocumentCommandFactory factory, string viewerFactoryId, ViewerContext viewerContext)
        {
            return new ChangeViewerTypeCommand(viewerFactoryId, viewerContext);
        }

        public static DeleteScopeCommand getDeleteScopeCommand(this DocumentCommandFactory factory, Document document, IImage5D image)
        {
            return new DeleteScopeCommand(document, image);
        }
    }
}

namespace calnera.browser.commands
{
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
