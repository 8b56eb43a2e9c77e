using TeltaTec.Scripting;

namespace calnera.browser.Import.Scripting
{
    /// <summary>
    /// Holds the region export mode enumeration values for the labeled image export. See LabeledImageExportInfo.region_export_mode
    /// </summary>
    [ScriptingType("calnera_import.RegionExportMode")]
    [ScriptingDoc("Holds the region export mode enumeration values for the labeled image export. See " +
                  "calnera_import.LabeledImageExportInfo.region_export_mode.")]
    class PyRegionExportMode
    {
        /// <summary>
        /// Default constructor (provides the documentation the otherwise missing constructor)
        /// </summary>
        [ScriptingIgnore]
        public PyRegionExportMode()
        {
        }

        /// <summary>
        /// Export all planes, regardless of whether they belong to an object or not.
        /// </summary>
        [ScriptingDoc("Export all planes, regardless of whether they belong to an object or not.")]
        public static readonly int EVERYTHING = 0;

        /// <summary>
        /// Export all planes that belong to objects as a contiguous region.
        /// </summary>
        [ScriptingDoc("Export all planes that belong to objects as a contiguous region.")]
        public static readonly int CONTIGUOUS = 1;

        /// <summary>
        /// Export only planes that belong to objects.
        /// </summary>
        [ScriptingDoc("Export only planes that belong to objects.")]
        public static readonly int SKIP_EMPTY = 2;
    }
}
