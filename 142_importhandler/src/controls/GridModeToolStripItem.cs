/*
 * A tool strip button that shows only its image and carries the GridMode it stands for, which is
 * read back by getGridMode when the button is clicked.
 */
using System.Windows.Forms;
using System.Drawing;

namespace importhandler.controls
{
    internal class GridModeToolStripItem : ToolStripButton
    {
        private GridMode m_gridMode;

        public GridModeToolStripItem(GridMode gridMode, Image image)
        {
            m_gridMode = gridMode;
            Image = image;
            DisplayStyle = ToolStripItemDisplayStyle.Image;
        }

        public GridMode getGridMode()
        {
            return m_gridMode;
        }
    }
}
