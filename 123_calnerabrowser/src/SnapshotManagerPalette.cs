using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace calnera.browser {
    /// <summary>
    /// The snapshot manager as a palette of the Window menu: the restore points of the document
    /// in the active viewer.
    /// </summary>
    public class SnapshotManagerPanelDescriptor : PanelDescriptor {
        public const string ID = "calnera.browser.palette.snapshots";

        public SnapshotManagerPanelDescriptor() {
            id = ID;
            label = "Snapshots";
            Category = "Document";
            CanResize = true;
        }

        public override PanelAdapter CreatePanelAdapter() {
            return new SnapshotManagerPanelAdapter();
        }
    }

    /// <summary>
    /// Shows a <see cref="SnapshotManagerControl"/> for the document of the active viewer and makes
    /// a new one when another document becomes active.
    /// </summary>
    internal class SnapshotManagerPanelAdapter : PanelAdapter {
        private readonly Panel m_panel = new Panel { Dock = DockStyle.Fill };
        private readonly WindowsFormsHost m_host = new WindowsFormsHost();
        private Document m_document;

        public SnapshotManagerPanelAdapter() : base(SnapshotManagerPanelDescriptor.ID) {
            m_host.Child = m_panel;
            BrowserUI.ViewerManager.ViewerContextActivated += SetViewerContext;
        }

        public override System.Windows.FrameworkElement GetControl() {
            return m_host;
        }

        /// <summary>Null follows the active viewer.</summary>
        public override void SetViewerContext(ViewerContext viewerContext) {
            Document document = (viewerContext ?? BrowserUI.ViewerManager.getActiveViewerContext())?.getDocument();
            if (ReferenceEquals(document, m_document) && m_panel.Controls.Count > 0)
                return;
            m_document = document;
            Control[] old = new Control[m_panel.Controls.Count];
            m_panel.Controls.CopyTo(old, 0);
            m_panel.Controls.Clear();
            foreach (Control control in old)
                control.Dispose();
            if (document != null)
                m_panel.Controls.Add(new SnapshotManagerControl(document) { Dock = DockStyle.Fill });
        }

        public override void Dispose() {
            BrowserUI.ViewerManager.ViewerContextActivated -= SetViewerContext;
            m_host.Dispose();
            m_panel.Dispose();
        }
    }
}
