namespace calnera.analysis.ui.python.Properties
{
    /// <summary>
    /// The resources of the Python operation UI (Resources.resx): the script that lists the
    /// parameters a user script declares.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("calnera.analysis.ui.python.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        internal static string ExtractParam => ResourceManager.GetString("ExtractParam", Culture);

        internal static string PythonVoxelOperationApplicationScripts => ResourceManager.GetString("PythonVoxelOperationApplicationScripts", Culture);

        internal static string PythonSegmentGenerationApplicationScripts => ResourceManager.GetString("PythonSegmentGenerationApplicationScripts", Culture);

        internal static string PythonSegmentOperationApplicationScripts => ResourceManager.GetString("PythonSegmentOperationApplicationScripts", Culture);
    }
}
