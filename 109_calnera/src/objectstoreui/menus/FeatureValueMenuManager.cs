using System;
using System.Windows.Forms;
using calnera.browser.menus;

namespace calnera.objectstoreui.menus
{
    // the menu entries that appear when you right-click on a feature-value in the
    // object list. note that the context menu is empty if the user right-clicked somewhere
    // else (i.e., in areas of the list view that don't correspond to a valid feature value)
    class FeatureValueMenuManager : CategoryMenuManager
    {
        public FeatureValueMenuManager(string id) : base(id)
        {
            Add(new CopyFeatureValueMenuEntry());
            Add(new GoToObjectIdMenuEntry());
        }

        /// <summary>
        /// Sets the header text from the clicked column before filling, because the base class
        /// inserts the header from Category.
        /// </summary>
        public override void FillMenubar(IMenuToolBar menubar, ToolStripItemCollection itemCollection)
        {
            var menuMetaData = ImageAbstraction.Adaptable.GetAdapter<System.Collections.Generic.Dictionary<string, object>>(menubar.Selection);
            if (menuMetaData == null)
            {
                return;
            }

            string columnName = null;

            // the 'ColumnName' property is always available, and generally gives us a good higher-level description of
            // what the value is used for (e.g. Object ID, Terminal ID, Track ID)
            if (menuMetaData.ContainsKey("ColumnName"))
                columnName = menuMetaData["ColumnName"] as string;

            // With no column name the header is "Feature Value"; for example, the column Track ID
            // gives the header Value: "Track ID".
            if (string.IsNullOrEmpty(columnName))
                this.Category = "Feature Value";
            else
                this.Category = "Value: \"" + columnName + "\"";

            // fill the menu. note that the 'CopyFeatureValueMenuEntry' entry will look for its own set of metadata
            // keys that we don't set here ('StringValue'). it should handle the case where no metadata exists that corresponds
            // to the 'StringValue' key (i.e. nothing will be added to the menu - just this class)
            base.FillMenubar(menubar, itemCollection);
        }
    }
}
