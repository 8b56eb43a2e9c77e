/*
 * Builds and shows the object dialog's right-click menu. It acts as the IMenuToolBar host that the
 * menu manager registered under "context.objects.dialog" fills the menu against. ShowContextMenu
 * records the clicked cell as a ContextMenuSelection and builds a fresh ContextMenuStrip. It then
 * fills the strip and shows it at the mouse position over the grid. Window is always null and
 * IconSize is always 16x16.
 */
using calnera.browser.menus;
using calnera.objectstore;
using calnera.objectstore.features;
using System;
using System.Drawing;
using calnera.ImageAbstraction;
using calnera.browser.ui;
using calnera.browser;
using System.Windows.Forms;
using calnera.objectstore.styles;
using calnera.gridview;

namespace calnera.objectstoreui.dialog
{
    /// <summary>
    /// Implements the context menu of the <see cref="ObjectStoreDialog"/>
    /// </summary>
    class ObjectStoreDialogContextMenu :
        IMenuToolBar
    {
        private ObjectStoreDialog m_parent;
        private Object m_selection;
        private MenuToolbarManager m_menuManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectStoreDialogContextMenu"/> class.
        /// </summary>
        /// <param name="dialog">The dialog.</param>
        public ObjectStoreDialogContextMenu(ObjectStoreDialog dialog)
        {
            this.m_parent = dialog;
            // The manager can be null, and then ShowContextMenu does nothing.
            this.m_menuManager = BrowserUI.Menus.GetMenuToolbarManager("context.objects.dialog");
        }

        public string Id
        {
            get { return "context.objects.dialog"; }
        }

        public calnera.browser.ViewerContext ViewerContext
        {
            get { return m_parent.ViewerContext; }
        }

        public calnera.browser.ui.IBrowserWindow Window
        {
            get { return null; }
        }

        public Object Selection
        {
            get { return m_selection; }
        }

        public calnera.browser.menus.MenuToolBarKind Kind
        {
            get { return MenuToolBarKind.ContextMenu; }
        }

        public Size IconSize
        {
            get { return new Size(16, 16); }
        }

        public void ShowContextMenu(ObjectGridView gridView, GridViewMouseEventArgs e)
        {
            if (m_menuManager == null)
                return;

            // This must be set before FillMenubar, because the fill receives this host and can
            // read Selection to decide which items to build.
            m_selection = new ContextMenuSelection(gridView, e.RowIndex, e.ColumnIndex);

            ContextMenuStrip contextMenu = new ContextMenuStrip();
            m_menuManager.FillMenubar(this, contextMenu.Items);

            var items = contextMenu.Items;
            for (int i = 0; i < items.Count; ++i)
            {
                if (items[i].Text == "Delete Objects")
                {
                    break;
                }
            }

            // e.Location is passed with the grid as the control it is relative to.
            contextMenu.Show(gridView, e.Location);
        }
    }
}
