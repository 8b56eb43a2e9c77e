// Strongly typed access to the images of AnalysisGenericUI (calnera.analysis.ui.Properties.Resources),
// as the property views name them. The images themselves are not in this code base: Resources.resx
// beside this file is empty, so each property returns null and the buttons show no image.
namespace calnera.analysis.ui.Properties
{
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("calnera.analysis.ui.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        private static System.Drawing.Bitmap GetBitmap(string name)
        {
            return (System.Drawing.Bitmap)ResourceManager.GetObject(name, Culture);
        }

        internal static System.Drawing.Bitmap auto_calc => GetBitmap("auto_calc");

        internal static System.Drawing.Bitmap CTFRangeButton => GetBitmap("CTFRangeButton");

        internal static System.Drawing.Bitmap error_16 => GetBitmap("error_16");

        internal static System.Drawing.Bitmap intensity_tool_icon_16 => GetBitmap("intensity_tool_icon_16");

        internal static System.Drawing.Bitmap Link => GetBitmap("Link");
    }
}
