// The trainer's resources (the original resource file is absent): one blank placeholder icon for
// every icon, and the feature-set bundle definitions, embedded beside this file.
using System.Drawing;
using System.IO;

namespace calnera.browser.objectclassification.Properties
{
    internal static class Resources
    {
        private static Stream Open(string name) =>
            typeof(Resources).Assembly.GetManifestResourceStream("calnera.browser.objectclassification.Properties." + name);

        private static Bitmap Icon => new Bitmap(Open("placeholder_16.png"));

        internal static string bundles
        {
            get
            {
                using (var reader = new StreamReader(Open("bundles.xml")))
                    return reader.ReadToEnd();
            }
        }

        internal static Bitmap add_16 => Icon;
        internal static Bitmap menu_16 => Icon;
        internal static Bitmap menu_icon_16 => Icon;
        internal static string presets => "<feature_sets />"; // the shipped feature-set presets are absent: none predefined
        internal static Bitmap preview => Icon;
        internal static Bitmap run_16 => Icon;
        internal static Bitmap stop_16 => Icon;
    }
}
