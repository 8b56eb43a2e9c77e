/*
 * Offers the shape-based object split action in two places: through the action manager, and as an
 * entry in the object dialog's edit menu. Each place builds its own action and its own
 * selection-based enabler. The menu manager hook is left empty.
 */
using calnera.browser;
using calnera.browser.runtime;
using calnera.analysis.imagefilter.ui.actions;

namespace calnera.analysis.ui
{
	public class ObjectShapeBasedSplitPlugin : IPlugin, IActionProvider, calnera.browser.menus.IMenuToolbarProvider
	{
		#region IActionProvider Members

		void IActionProvider.registerActions(ActionManager actionManager)
		{
			var updateObjectsEnabler = new SelectionAvailableActionEnabler();
			actionManager.addAction(new ObjectShapeBasedSplitAction(), updateObjectsEnabler);
			
		}



		#endregion

		#region IPlugin Members

		public virtual object getExtensionObject(string extensionPointId)
		{
			return this;
		}

		#endregion

		#region IMenuToolbarProvider Members

		/// <summary>
		/// Empty on purpose: no menu manager is added, only the entry below.
		/// </summary>
		void calnera.browser.menus.IMenuToolbarProvider.RegisterMenuToolbarManager(calnera.browser.menus.IMenuToolbarRegistry menuToolbarRegistry)
		{
		}

		void calnera.browser.menus.IMenuToolbarProvider.RegisterMenuToolbarEntries(calnera.browser.menus.IMenuToolbarRegistry menuToolbarRegistry)
		{
			var updateObjectsEnabler = new SelectionAvailableActionEnabler();

			// The entry goes under the "edit" group of the objects dialog context menu.
			var objectTableLoc = new calnera.browser.menus.MenuToolbarLocation("context.objects.dialog", "edit");
			var objectShapeBasedSplitEntry = new calnera.browser.menus.ActionMenuToolbarEntry(new ObjectShapeBasedSplitAction(), null, updateObjectsEnabler);
			menuToolbarRegistry.AddEntry(objectTableLoc, objectShapeBasedSplitEntry);


		}
		#endregion
	}
}
