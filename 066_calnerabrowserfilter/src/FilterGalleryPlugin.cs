/*
 * Registers a Filter Gallery action with the browser: the plugin returns one shared extension
 * object whatever extension point id is asked for, and that object adds the gallery action, with
 * its enabler, to the action manager.
 */
using System;
using calnera.browser;
using calnera.browser.runtime;

namespace calnera.browser.filter
{
	[PluginFeature(PluginFeatureType.Actions)]
	public class FilterGalleryPlugin : IPlugin
	{
		public object getExtensionObject(String extensionPointId)
		{
			return FilterGalleryPluginExtensions.Instance;
		}
	}
}

class FilterGalleryPluginExtensions : IActionProvider {
	public static readonly FilterGalleryPluginExtensions Instance = new FilterGalleryPluginExtensions();

	public void registerActions(ActionManager actionManager) {
		var showImageFilterGalleryAction = new calnera.browser.filter.ShowFilterGalleryAction();
		calnera.browser.UIContributionEnabler enabler = new calnera.browser.WritableSisDocumentAvailableActionEnabler(imagecore.interop.OpenMode.ModifyImageData);
		
		actionManager.addAction(showImageFilterGalleryAction, enabler);
	}	
}
