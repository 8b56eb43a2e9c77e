// Stand-in for ShareUI.Contributions.Action: a WPF context menu filled, on each opening, with the
// entries the plug-ins contribute to a context menu id of the program.
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using calnera;
using calnera.browser;
using calnera.browser.menus;
using calnera.browser.ui;

namespace ShareUI.Contributions.Action
{
    /// <summary>Ids of the context menus the plug-ins contribute entries to.</summary>
    public static class ActionIds
    {
        public const string CONTEXT_MENU_CHANNEL = "contextmenu.channel";
    }

    public class ContextMenuAdapter
    {
        private readonly string m_menuId;

        public ContextMenuAdapter(string menuId)
        {
            m_menuId = menuId;
        }

        public ViewerContext ViewerContext { get; set; }

        public object Selection { get; set; }

        /// <summary>
        /// Puts the contributed entries for the current context and selection into the context
        /// menu of the element; with none, the menu is not opened.
        /// </summary>
        public void UpdateContextMenu(object sender, ContextMenuEventArgs e)
        {
            var strip = new System.Windows.Forms.ContextMenuStrip();
            MenuToolbarManager manager = BrowserUI.Menus.GetMenuToolbarManager(m_menuId);
            manager.FillMenubar(new Bar(m_menuId, ViewerContext, Selection), strip.Items);

            ContextMenu menu = new ContextMenu();
            foreach (System.Windows.Forms.ToolStripItem item in strip.Items.Cast<System.Windows.Forms.ToolStripItem>().ToList())
            {
                if (item is System.Windows.Forms.ToolStripSeparator)
                {
                    menu.Items.Add(new Separator());
                    continue;
                }
                System.Windows.Forms.ToolStripItem source = item;
                MenuItem menuItem = new MenuItem { Header = item.Text, IsEnabled = item.Enabled };
                menuItem.Click += (s, args) => source.PerformClick();
                menu.Items.Add(menuItem);
            }

            if (menu.Items.Count == 0)
            {
                e.Handled = true;
                return;
            }
            if (sender is FrameworkElement element)
                element.ContextMenu = menu;
        }

        private class Bar : IMenuToolBar
        {
            public Bar(string id, ViewerContext viewerContext, object selection)
            {
                Id = id;
                ViewerContext = viewerContext;
                Selection = selection;
            }

            public string Id { get; }
            public ViewerContext ViewerContext { get; }
            public IBrowserWindow Window => null;
            public object Selection { get; }
            public MenuToolBarKind Kind => MenuToolBarKind.ContextMenu;
            public System.Drawing.Size IconSize => new System.Drawing.Size(16, 16);
        }
    }
}
