/*
 * Adds one EveStatusbarLabel, bound to the bar's viewer context, to status bars only; menus and
 * toolbars of any other kind get nothing.
 */
using calnera.browser;
using calnera.browser.menus;
using calnera.eveviewer.preferences;
using System.Management;
using System.Windows.Forms;
using calnera.eve.data;

namespace calnera.eveviewer.viewer
{
    class EveStatusbarEntry : IMenuToolbarEntry
    {
        public void FillMenubar(IMenuToolBar menubar, ToolStripItemCollection itemCollection)
        {
            if (menubar.Kind == MenuToolBarKind.Statusbar)
                itemCollection.Add(new EveStatusbarLabel(menubar.ViewerContext));
        }

        public string Id
        {
            get { return "eveviewer.statusbar.camera_info"; }
        }
    }
}
