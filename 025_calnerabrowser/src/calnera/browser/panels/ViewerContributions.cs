using System;
using System.Drawing;
using System.IO;
using calnera.ImageAbstraction;

namespace calnera.browser
{
    public abstract partial class ViewerFactory
    {
        /// <summary>The icon of the viewer type in menus and tool bars.</summary>
        public Image image;
    }

    public partial class DataAvailableActionEnabler
    {
        private readonly Modifications m_requiredModifications;

        public DataAvailableActionEnabler()
        {
        }

        /// <summary>Enabled only while the shown document also allows the modifications.</summary>
        public DataAvailableActionEnabler(Modifications requiredModifications)
        {
            m_requiredModifications = requiredModifications;
        }

        private bool AllowsModifications(ViewerContext viewerContext)
        {
            if (m_requiredModifications == Modifications.None)
                return true;
            IImageContainer container = viewerContext.getDocument()?.ImageContainer;
            return container != null && container.IsModificationAllowed(m_requiredModifications);
        }
    }
}

namespace calnera.browser.ui
{
    public partial class UIExtensionRegistry
    {
        public FileDragDropRegistry FileDragDropRegistry { get; } = new FileDragDropRegistry();
    }

    /// <summary>
    /// What happens to files dropped onto a viewer: each dropped file is opened as a document in
    /// that viewer.
    /// </summary>
    public partial class FileDragDropRegistry
    {
        public void HandleFileDropRequest(ViewerContext viewerContext, System.Windows.DragEventArgs e)
        {
            if (e?.Data == null || !e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
                return;
            if (DispatchFileDrop(viewerContext, (string[])e.Data.GetData(System.Windows.DataFormats.FileDrop)))
                return;
            foreach (string file in (string[])e.Data.GetData(System.Windows.DataFormats.FileDrop))
            {
                if (File.Exists(file))
                    Browser.ExecuteCommand(Browser.CommandFactory.getOpenFileCommand(file, new ViewerContextReference(viewerContext)));
            }
        }
    }
}

namespace calnera.browser
{
    /// <summary>
    /// Enabled while the viewer shows a document that may be written and whose image container
    /// allows the given modifications.
    /// </summary>
    public class WritableDocumentAvailableActionEnabler : UIContributionEnabler
    {
        private readonly Modifications m_modifications;

        public WritableDocumentAvailableActionEnabler(Modifications modifications)
        {
            m_modifications = modifications;
        }

        public override bool isEnabled(ViewerContext viewerContext)
        {
            Document document = viewerContext?.getDocument();
            if (document == null || document.IsReadOnly)
                return false;
            return document.ImageContainer == null || document.ImageContainer.IsModificationAllowed(m_modifications);
        }
    }
}
