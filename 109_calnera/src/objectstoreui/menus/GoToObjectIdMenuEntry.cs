/*
 * Offers a "GoTo Object #n" menu item when the menu selection's metadata describes an ID-typed
 * feature value. Clicking the item runs a JumpToObject action on the viewer context captured at
 * build time, which also selects the object. The menu is left untouched whenever a needed key or
 * value is missing.
 */
using System;
using System.Windows.Forms;
using calnera.browser;
using calnera.browser.actions;
using calnera.browser.menus;
using calnera.objectstore.features;

namespace calnera.objectstoreui.menus
{
    class GoToObjectIdMenuEntry : IMenuToolbarEntry
    {
        public string Id
        {
            get { return "objectstoreui.menu.GoToObjectId"; }
        }

        public void FillMenubar(browser.menus.IMenuToolBar menubar, System.Windows.Forms.ToolStripItemCollection itemCollection)
        {
            var menuMetaData = ImageAbstraction.Adaptable.GetAdapter<System.Collections.Generic.Dictionary<string, object>>(menubar.Selection);
            if (menuMetaData == null) return;
            // All three keys must exist before any lookup, but the casts below still yield null
            // when a stored value has another type.
            if (!menuMetaData.ContainsKey("Feature")) return;
            if (!menuMetaData.ContainsKey("FeatureValueIndex")) return;
            if (!menuMetaData.ContainsKey("Value")) return;

            var feature = menuMetaData["Feature"] as IFeatureDescriptor<IFeature>;
            var valueIndex = menuMetaData["FeatureValueIndex"] as int?;
            var value = menuMetaData["Value"] as long?;

			// The type is looked up before valueIndex is checked for null, with index 0 as the
			// fallback; the check on the next line then discards that case.
			var valueType = FeatureDescriptorExtensions.GetValueType(feature, valueIndex.GetValueOrDefault());

			// Only a value stored as a long qualifies; for example, a boxed int fails the long?
			// cast and no item is added.
			if (valueIndex != null && valueType == ValueDataType.ID && value != null)
            {
                // valid ID value
                var goToMenu = new GoToObjectMenuItem
                {
                    Text = "GoTo Object #" + value.Value,
                    ViewerContext = menubar.ViewerContext,
                    ObjectId = value.Value
                };

                itemCollection.Add(goToMenu);
            }
        }

        class GoToObjectMenuItem : ToolStripMenuItem
        {
            /// <summary>
            /// Taken from the menu bar when the item is built, so the click acts on the viewer the
            /// menu was opened from.
            /// </summary>
            public ViewerContext ViewerContext;
            public long ObjectId;

            protected override void OnClick(EventArgs e)
            {
                var act = new JumpToObject
                {
                    ObjectId = ObjectId,
                    SelectObject = true
                };

                // "objects_dialog" is passed along with the action, and SelectObject set above
                // asks for the target to be selected as well as jumped to.
                JumpToObject.Run(ViewerContext, act, "objects_dialog");
            }
        }
    }
}
