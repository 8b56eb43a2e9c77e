using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace calnera.browser.runtime
{
    /// <summary>
    /// Hands each extension of a point that is of the wanted type to an init callback.
    /// </summary>
    public static class ExtensionHelper
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(ExtensionHelper));
        private static readonly IServiceProvider s_noServices = new ServiceCollection().BuildServiceProvider();

        /// <summary>
        /// The services the host's plug-ins registered (empty before the plug-ins are started).
        /// </summary>
        public static IServiceProvider HostExtensionProvider => Browser.ServiceProvider ?? s_noServices;

        public static void InitExtensions<T>(string extensionPointId, Action<T> init)
        {
            IExtensionRegistry registry = Browser.ExtensionRegistry;
            if (registry == null)
                return;
            IEnumerable<object> extensions = registry.getExtensionPoint(extensionPointId).getExtensions();
            // Service provider plug-ins take part through the provider interfaces they implement.
            if (registry is ExtensionRegistry own)
                extensions = extensions.Concat(own.ServicePlugins);
            foreach (object extension in extensions)
            {
                if (!(extension is T typed))
                    continue;
                try
                {
                    init(typed);
                }
                catch (Exception ex)
                {
                    Log.Error("Extension " + extension.GetType().FullName + " failed to initialise on " + extensionPointId, ex);
                }
            }
        }

        /// <summary>
        /// As <see cref="InitExtensions{T}(string, Action{T})"/>, for providers of
        /// <typeparamref name="TElement"/> items.
        /// </summary>
        public static void InitExtensions<TProvider, TElement>(string extensionPointId, Action<TProvider> init)
        {
            InitExtensions<TProvider>(extensionPointId, init);
        }
    }
}
