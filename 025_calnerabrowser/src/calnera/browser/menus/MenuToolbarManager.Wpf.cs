using System.Linq;

namespace calnera.browser.menus
{
    /// <summary>
    /// A bar manager as WPF menus see it: it fills a WPF menu's items (an ItemCollection, taken as
    /// the list it is, so that no WPF type stands in the signature of the host's menu classes: Mono
    /// has no WPF and could not load them).
    /// </summary>
    public interface IMenuToolbarManager
    {
        void FillMenubar(IMenuToolBar menubar, System.Collections.IList itemCollection);
    }

    public partial class MenuToolbarManager : IMenuToolbarManager
    {
        /// <summary>
        /// Fills the WPF items with the entries as they fill a menu strip: each menu item becomes a
        /// WPF menu item (its sub-items too) that runs the entry's click; separators stay separators.
        /// </summary>
        // Implemented explicitly: as a public overload it would take the calls with a ToolStripItemCollection
        // (a list too) away from the inherited override.
        void IMenuToolbarManager.FillMenubar(IMenuToolBar menubar, System.Collections.IList itemCollection)
        {
            var strip = new System.Windows.Forms.ContextMenuStrip();
            FillMenubar(menubar, strip.Items);
            foreach (System.Windows.Forms.ToolStripItem item in strip.Items.Cast<System.Windows.Forms.ToolStripItem>().ToList())
                itemCollection.Add(ToWpf(item));
        }

        private static object ToWpf(System.Windows.Forms.ToolStripItem item)
        {
            if (item is System.Windows.Forms.ToolStripSeparator)
                return new System.Windows.Controls.Separator();
            var menuItem = new System.Windows.Controls.MenuItem { Header = item.Text, IsEnabled = item.Enabled, ToolTip = string.IsNullOrEmpty(item.ToolTipText) ? null : item.ToolTipText };
            if (item is System.Windows.Forms.ToolStripMenuItem strip && strip.DropDownItems.Count > 0)
            {
                foreach (System.Windows.Forms.ToolStripItem sub in strip.DropDownItems.Cast<System.Windows.Forms.ToolStripItem>().ToList())
                    menuItem.Items.Add(ToWpf(sub));
            }
            else
            {
                menuItem.Click += (s, e) => item.PerformClick();
            }
            return menuItem;
        }
    }
}
