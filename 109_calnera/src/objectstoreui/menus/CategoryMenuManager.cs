/*
 * Menu group that places a category header in front of whatever entries its base group adds, so
 * each group that contributes items gets a labelled section.
 */
using System.Windows.Forms;

namespace calnera.objectstoreui.menus
{
    class CategoryMenuManager : browser.menus.GroupMenuManager
    {
        public CategoryMenuManager(string id)
            : base(id, false)
        {
            this.Category = string.Empty;
        }

        public CategoryMenuManager(string id, string category)
            : base(id, false)
        {
            Category = category;
        }

        public string Category
        {
            get;
            set;
        }

        public override void FillMenubar(browser.menus.IMenuToolBar menubar, ToolStripItemCollection itemCollection)
        {
            // The count before filling marks where this group's entries start: 3 items before and
            // 5 after puts the header at index 3, while no new items or an empty Category adds no
            // header.
            var numItems = itemCollection.Count;

            base.FillMenubar(menubar, itemCollection);

            if (!string.IsNullOrEmpty(Category) && itemCollection.Count > numItems)
            {
                itemCollection.Insert(numItems, new BrowserControls.ToolStripMenuCategory(Category));
            }
        }
    }
}
