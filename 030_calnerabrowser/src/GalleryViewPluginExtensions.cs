/*
 * Provides the single shared object that registers the gallery viewer factory and the action that
 * switches a viewer to it. The host calls registerViewerFactories and registerActions on it, and
 * GalleryViewPlugin returns it for any extension point id.
 */
using System;

namespace calnera.browser
{
    // this is a singleton for the entire plugin

	class GalleryViewPluginExtensions : IViewerProvider, IActionProvider 
	{
        public static readonly GalleryViewPluginExtensions Instance = new GalleryViewPluginExtensions();

		public virtual void registerViewerFactories(ViewerFactoryRegistry registry)
		{
            registry.registerViewerFactory(new GalleryViewerFactory());
		}

		public virtual void registerActions(ActionManager actionManager)
		{
            actionManager.addAction(new ShowGalleryViewAction());
		}
	}
}

class ShowGalleryViewAction : calnera.browser.UIContributionInfo
{
    public ShowGalleryViewAction()
    {

        id = "galleryview.showGalleryView";
        label = "Show Gallery View";

    }

    public override void Run(calnera.browser.ViewerContext context, object userData)
    {
        // Matches the Id set in GalleryViewerFactory, so the command switches the viewer to that
        // factory's viewer.
        string viewerTypeId = "galleryviewplugin.viewer.gallery";
        calnera.Browser.ExecuteCommand(calnera.BrowserUI.CommandFactory.getChangeViewerTypeCommand(viewerTypeId, context));
        GC.KeepAlive(this);
    }
}
