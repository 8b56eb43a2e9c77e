using System;
using System.Linq;
using System.Windows.Forms;
using calnera.browser.ui;

namespace calnera.browser
{
    /// <summary>
    /// The viewer area shows the window's workspace: a grid of viewers. A viewer that becomes
    /// active and is not in the grid is shown alone.
    /// </summary>
    public partial class BrowserWindow
    {
        private Workspace m_workspace;
        private Viewer[,] m_viewerGrid = new Viewer[0, 0];
        private bool m_layingOut;

        public Workspace Workspace
        {
            get => m_workspace;
            set
            {
                m_workspace = value;
                if (value != null && value.UseViewerSetup)
                    OpenWorkspaceViewers(value.ViewerSetup);
            }
        }

        public Viewer GetViewer(int column, int row)
        {
            if (column < 0 || row < 0 || column >= m_viewerGrid.GetLength(0) || row >= m_viewerGrid.GetLength(1))
                return null;
            return m_viewerGrid[column, row];
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            BrowserUI.ViewerManager.ViewerContextActivated += OnViewerContextActivated;
            BrowserUI.ViewerManager.ViewerContextDisposing += OnViewerContextDisposing;
            Viewer active = BrowserUI.ViewerManager.getActiveViewer();
            if (active != null && !m_viewerGrid.Cast<Viewer>().Contains(active))
                ShowViewers(new Viewer[,] { { active } });
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            BrowserUI.ViewerManager.ViewerContextActivated -= OnViewerContextActivated;
            BrowserUI.ViewerManager.ViewerContextDisposing -= OnViewerContextDisposing;
            base.OnHandleDestroyed(e);
        }

        /// <summary>
        /// Opens a viewer of each cell's type on the active viewer's document, shows them in the
        /// grid and closes the viewers the window showed before.
        /// </summary>
        private void OpenWorkspaceViewers(WorkspaceViewerSetup setup)
        {
            ViewerManager manager = BrowserUI.ViewerManager;
            Document document = manager.getActiveViewerContext()?.getDocument();
            Viewer[] old = m_viewerGrid.Cast<Viewer>().Where(v => v != null).ToArray();
            var grid = new Viewer[Math.Max(1, setup.Size.Width), Math.Max(1, setup.Size.Height)];
            m_layingOut = true;
            try
            {
                for (int row = 0; row < grid.GetLength(1); row++)
                {
                    for (int column = 0; column < grid.GetLength(0); column++)
                    {
                        ViewerContext viewerContext = manager.openViewer(document, setup.GetViewerFactoryId(column, row));
                        grid[column, row] = manager.getViewer(viewerContext);
                    }
                }
            }
            finally
            {
                m_layingOut = false;
            }
            ShowViewers(grid);
            foreach (Viewer viewer in old)
                manager.closeViewer(viewer);
        }

        private void ShowViewers(Viewer[,] grid)
        {
            foreach (Viewer shown in m_viewerGrid.Cast<Viewer>().Where(v => v != null))
            {
                shown.getViewerContext().ViewerTypeChanging -= OnViewerTypeChanging;
                shown.getViewerContext().ViewerTypeChanged -= OnViewerTypeChanged;
            }
            m_viewerGrid = grid;
            foreach (Viewer shown in grid.Cast<Viewer>().Where(v => v != null))
            {
                shown.getViewerContext().ViewerTypeChanging += OnViewerTypeChanging;
                shown.getViewerContext().ViewerTypeChanged += OnViewerTypeChanged;
            }
            ViewerArea.SuspendLayout();
            // A viewer control that can't be made leaves the area laid out.
            try
            {
                foreach (Control control in ViewerArea.Controls.Cast<Control>().ToArray())
                {
                    if (control is TableLayoutPanel table)
                    {
                        table.Controls.Clear();
                        table.Dispose();
                    }
                }
                var cells = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = grid.GetLength(0), RowCount = grid.GetLength(1) };
                for (int column = 0; column < cells.ColumnCount; column++)
                    cells.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f / cells.ColumnCount));
                for (int row = 0; row < cells.RowCount; row++)
                    cells.RowStyles.Add(new RowStyle(SizeType.Percent, 100f / cells.RowCount));
                for (int row = 0; row < cells.RowCount; row++)
                {
                    for (int column = 0; column < cells.ColumnCount; column++)
                    {
                        Control control = grid[column, row]?.getViewerControl()?.getControl();
                        if (control != null)
                        {
                            control.Dock = DockStyle.Fill;
                            cells.Controls.Add(control, column, row);
                        }
                    }
                }
                ViewerArea.Controls.Add(cells);
            }
            finally
            {
                ViewerArea.ResumeLayout();
            }
        }

        /// <summary>The control of the old viewer type goes before the viewer's type changes.</summary>
        private void OnViewerTypeChanging(object sender, EventArgs e)
        {
            BrowserUI.ViewerManager.getViewer((ViewerContext)sender)?.Close();
        }

        /// <summary>The grid shows the control of the viewer's new type.</summary>
        private void OnViewerTypeChanged(object sender, EventArgs e)
        {
            ShowViewers(m_viewerGrid);
        }

        private void OnViewerContextActivated(ViewerContext viewerContext)
        {
            Viewer viewer = BrowserUI.ViewerManager.getViewer(viewerContext);
            if (m_layingOut || viewer == null || m_viewerGrid.Cast<Viewer>().Contains(viewer))
                return;
            m_workspace = null;
            ShowViewers(new Viewer[,] { { viewer } });
        }

        private void OnViewerContextDisposing(ViewerContext viewerContext)
        {
            viewerContext.ViewerTypeChanging -= OnViewerTypeChanging;
            viewerContext.ViewerTypeChanged -= OnViewerTypeChanged;
            for (int column = 0; column < m_viewerGrid.GetLength(0); column++)
            {
                for (int row = 0; row < m_viewerGrid.GetLength(1); row++)
                {
                    if (m_viewerGrid[column, row]?.getViewerContext() == viewerContext)
                        m_viewerGrid[column, row] = null;
                }
            }
        }
    }
}
