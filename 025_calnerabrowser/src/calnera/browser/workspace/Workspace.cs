using System.Collections.Generic;
using System.Drawing;

namespace calnera.browser
{
    /// <summary>
    /// What a browser window shows: a grid of viewers, each cell of one viewer type (used when
    /// <see cref="UseViewerSetup"/> is set), and whether the palettes follow a setup of their own.
    /// </summary>
    public class Workspace
    {
        public bool UseViewerSetup { get; set; }

        public bool UsePaletteSetup { get; set; }

        public WorkspaceViewerSetup ViewerSetup { get; } = new WorkspaceViewerSetup();
    }

    /// <summary>The grid of a workspace: its size (columns by rows) and the viewer type of each cell.</summary>
    public class WorkspaceViewerSetup
    {
        private readonly Dictionary<Point, string> m_viewerFactoryIds = new Dictionary<Point, string>();

        /// <summary>Columns (width) by rows (height); one viewer by default.</summary>
        public Size Size { get; set; } = new Size(1, 1);

        public void SetViewerFactoryId(int column, int row, string viewerFactoryId)
        {
            m_viewerFactoryIds[new Point(column, row)] = viewerFactoryId;
        }

        /// <summary>The viewer type of the cell; null when none is set (the default viewer type).</summary>
        public string GetViewerFactoryId(int column, int row)
        {
            return m_viewerFactoryIds.TryGetValue(new Point(column, row), out string id) ? id : null;
        }
    }
}
