using System.Collections.Concurrent;
using System.Globalization;
using System.Resources;

namespace Zenlelio.Micro.Localization
{
    /// <summary>Localized texts looked up once per culture and key, with a fallback where the resources hold none.</summary>
    public static class StringPool
    {
        private static readonly ConcurrentDictionary<(string, string, ResourceManager), string> Cache = new ConcurrentDictionary<(string, string, ResourceManager), string>();

        /// <summary>The text of the key in the UI culture, or <paramref name="fallback"/> when the resources hold none.</summary>
        public static string GetString(string key, string fallback, ResourceManager resourceManager)
        {
            if (key == null || resourceManager == null)
            {
                return fallback;
            }

            var culture = CultureInfo.CurrentUICulture;
            var text = Cache.GetOrAdd((culture.Name, key, resourceManager), k =>
            {
                try
                {
                    return resourceManager.GetString(key, culture);
                }
                catch (MissingManifestResourceException)
                {
                    return null;
                }
            });
            return text ?? fallback;
        }
    }
}
