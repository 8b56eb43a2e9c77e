using System;
using System.Drawing;
using System.Windows.Forms;

namespace calnera.browser.menus
{
    public partial class ActionMenuToolbarEntry
    {
        /// <summary>A menu item with text and image (may be null) that runs the handler when clicked.</summary>
        public static ToolStripMenuItem CreateMenuItem(string text, Image image, EventHandler onClick)
        {
            var item = new ToolStripMenuItem(text, image);
            if (onClick != null)
                item.Click += onClick;
            return item;
        }
    }
}
