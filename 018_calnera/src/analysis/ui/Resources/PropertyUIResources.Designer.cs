// Strongly typed access to the tool images and cursors of AnalysisGenericUI
// (calnera.analysis.ui.Resources.PropertyUIResources), as its callers name them. The images and
// cursor files are not in this code base: PropertyUIResources.resx beside this file is empty, so
// lookups return null (the tool buttons show no image, the tools fall back to the default cursor).
namespace calnera.analysis.ui.Resources
{
    public class PropertyUIResources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("calnera.analysis.ui.Resources.PropertyUIResources", typeof(PropertyUIResources).Assembly);
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        public static byte[] ColorPicker => (byte[])ResourceManager.GetObject("ColorPicker", Culture);

        internal static byte[] measure_tool_cursor => (byte[])ResourceManager.GetObject("measure_tool_cursor", Culture);
    }
}
