/*
 * Plugs the object track editor into the browser: it registers its actions with their enabling
 * rules, adds two entries to the objects dialog context menu, and registers the track tool for two
 * viewer types. TrackToolActionEnabler narrows the writable-objects rule so the tool is offered
 * only when there is more than one tick.
 */
using calnera.browser;
using calnera.browser.menus;
using calnera.browser.runtime;

using calnera.trackeditor;

using calnera.objecttrackeditor.actions;
using calnera.objecttrackeditor.tools;
using calnera.ImageAbstraction;

namespace calnera.objecttrackeditor
{
	[PluginFeature(EPluginFeature.Action)]
	[PluginFeature(EPluginFeature.Menu)]
	public class ObjectTrackEditorPlugin : IPlugin, IActionProvider, IMenuToolbarProvider, IToolProvider
	{
		/// <summary>
		/// Returns the plugin itself for every extension point id; the interfaces it implements
		/// supply the actual registrations.
		/// </summary>
		public object getExtensionObject(string extensionPointId) => this;

		public void registerActions(ActionManager actionManager)
		{
			actionManager.addAction(
				new ShowTrackEditorAction(),
				new WritableDocumentAvailableActionEnabler(Modifications.ObjectTrackLayoutState |
														   Modifications.ObjectFeatureState)
			);
			// Cancel and spot stepping use the track tool enabler, while the two selection-driven
			// actions need a current selection.
			actionManager.addAction(new CancelAction(), new TrackToolEnabler());
			actionManager.addAction(new PreviousSpotAction(), new TrackToolEnabler());
			actionManager.addAction(new NextSpotAction(), new TrackToolEnabler());
			actionManager.addAction(new FillMissingTrackSpotsAction(), new SelectionAvailableActionEnabler());
			actionManager.addAction(new ChangeCenterTypeAction(), new SelectionAvailableActionEnabler());
		}

		public void RegisterMenuToolbarEntries(IMenuToolbarRegistry menuToolbarRegistry)
		{
			// Both entries are added at this one location, so they appear together in that context
			// menu.
			MenuToolbarLocation trackMenuLocation = new MenuToolbarLocation("context.objects.dialog", new[] { "tracks" });
			menuToolbarRegistry.AddEntry(trackMenuLocation, new OpenTrackEditorMenuEntry());
			menuToolbarRegistry.AddEntry(trackMenuLocation, new ActionMenuToolbarEntry(new ChangeCenterTypeAction(), DummyUIContributionValidator.Instance, new SelectionAvailableActionEnabler()));
		}
		public void RegisterMenuToolbarManager(IMenuToolbarRegistry menuToolbarRegistry) { }

		public void registerTools(ToolManager toolManager)
		{
			ViewerTypeUIContributionValidator validator = new ViewerTypeUIContributionValidator(new[] { "stackviewmodule.viewer.2D", "eveviewerplugin.viewer.eve" });
			TrackToolActionEnabler trackToolEnabler = new TrackToolActionEnabler();
			toolManager.addTool(new TrackToolInfo(), validator, trackToolEnabler);
		}
	}

	class TrackToolActionEnabler : WritableObjectsActionEnabler
	{
		public override bool isEnabled(ViewerContext viewerContext)
		{
			if (!base.isEnabled(viewerContext))
				return false;

			// A missing viewer context or stack view model disables the tool, as does a tick count
			// of zero or one.
			StackViewModel stackviewModel = viewerContext?.getStackViewModel();
			return stackviewModel != null && stackviewModel.getTickCount() > 1;
		}
	}
}
