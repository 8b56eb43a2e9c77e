/*
 * Hooks the projection module into the plugin runtime: the plugin hands out one shared extensions
 * object for any extension point id, and the host calls that object to register the projection
 * viewer factory and the 3D sectional plane action.
 */
using calnera.browser;
using calnera.browser.runtime;
using projection.viewer;

namespace projection
{    
    internal class ProjectionPluginExtensions : IViewerProvider, IActionProvider
    {
	/// <summary>
	/// Single shared instance, so every getExtensionObject call returns the same object.
	/// </summary>
	public static readonly ProjectionPluginExtensions Instance = new ProjectionPluginExtensions();

        public virtual void registerViewerFactories(ViewerFactoryRegistry registry)
        {
            registry.registerViewerFactory(new ProjectionViewerFactory());
        }

        public virtual void registerActions(ActionManager actionManager)
        {
            actionManager.addAction(new Show3DSectionPlaneWorkspaceAction());
        }

	public ProjectionPluginExtensions()
	{
        
	}
    }

    [global::calnera.browser.runtime.PluginFeature(20)]
    public class ProjectionPlugin : IPlugin
    {
        public virtual object getExtensionObject(string extensionPointId)
        {
            return ProjectionPluginExtensions.Instance;
        }
    }
}
