using System.Globalization;
using System.Resources;

namespace Zenlelio.Micro.Imaging
{
    /// <summary>The text resources of the imaging library (ResourceStrings), for the localized enums.</summary>
    public sealed class UmeTextResourceManager
    {
        private static readonly ResourceManager Manager = Resources.ResourceStrings.ResourceManager;

        /// <summary>The text of the key in the UI culture; null when the resources hold none.</summary>
        public static string GetString(string key)
        {
            return GetString(key, CultureInfo.CurrentUICulture);
        }

        public static string GetString(string key, CultureInfo culture)
        {
            try
            {
                return Manager.GetString(key, culture);
            }
            catch (MissingManifestResourceException)
            {
                return null;
            }
        }
    }
}
