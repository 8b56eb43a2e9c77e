using System;
using Microsoft.Extensions.Logging;

namespace calnera.browser.runtime
{
    /// <summary>
    /// Hands each extension of a point that is of the wanted type to an init callback.
    /// </summary>
    public static class ExtensionHelper
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(ExtensionHelper));

        public static void InitExtensions<T>(string extensionPointId, Action<T> init)
        {
            IExtensionRegistry registry = Browser.ExtensionRegistry;
            if (registry == null)
                return;
            foreach (object extension in registry.getExtensionPoint(extensionPointId).getExtensions())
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
