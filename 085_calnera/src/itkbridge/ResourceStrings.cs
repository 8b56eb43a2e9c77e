/*
 * Looks up a localized string by name for the current UI culture and falls back to the name itself
 * when no resource entry exists.
 */
using System.Resources;
using System.Globalization;
using System.Reflection;

namespace calnera.itkbridge {
	internal static class ResourceStrings {
    public static string GetString(string name) {
      var resourceManager = new ResourceManager("calnera.itkbridge.ResourceStrings", Assembly.GetExecutingAssembly());

    	var result = resourceManager.GetString(name, CultureInfo.CurrentUICulture);

      return result ?? name;
    }
	}
}
