using System;
using calnera.browser.preferences;
using calnera.browser.runtime;
using Microsoft.Extensions.DependencyInjection;

namespace calnera
{
    /// <summary>
    /// The services of the running program: its plug-ins' extension points, its product, its
    /// preferences and its service container. The host sets them at start.
    /// </summary>
    public static partial class Browser
    {
        /// <summary>Serves the extension points from the loaded plug-ins.</summary>
        public static IExtensionRegistry ExtensionRegistry { get; set; }

        /// <summary>The running product.</summary>
        public static IProduct Product { get; set; }

        /// <summary>The preferences of all modules.</summary>
        public static IPreferencesService PreferencesService { get; set; }

        /// <summary>The program's folders and the folders last used.</summary>
        public static ILocationService LocationService { get; set; }

        /// <summary>The plug-in runtime that loaded the plug-ins.</summary>
        public static PluginHost PluginHandler { get; set; }

        /// <summary>The service container built from the plug-ins' services.</summary>
        public static IServiceProvider ServiceProvider { get; set; }

        /// <summary>The service of the given type from the service container, or null.</summary>
        public static T GetApplicationService<T>()
        {
            IServiceProvider provider = ServiceProvider;
            return provider == null ? default(T) : provider.GetService<T>();
        }

        /// <summary>Raised when the program shuts down, before its services stop.</summary>
        public static event EventHandler Shutdown;

        internal static void OnShutdown()
        {
            Shutdown?.Invoke(null, EventArgs.Empty);
        }
    }
}
