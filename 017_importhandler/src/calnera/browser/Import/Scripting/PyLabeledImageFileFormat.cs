using TeltaTec.Scripting;

namespace calnera.browser.Import.Scripting
{
    /// <summary>
    /// Holds the file format enumeration values for the labeled image export. See LabeledImageExportInfo.file_format
    /// </summary>
    [ScriptingType("calnera_import.LabeledImageFileFormat")]
    [ScriptingDoc("Holds the file format enumeration values for the labeled image export. See " +
                  "calnera_import.LabeledImageExportInfo.file_format.")]
    class PyLabeledImageFileFormat
    {
        /// <summary>
        /// Default constructor (provides the documentation the otherwise missing constructor)
        /// </summary>
        [ScriptingIgnore]
        public PyLabeledImageFileFormat()
        {
        }

        /// <summary>
        /// Export as an OME-TIFF file.
        /// </summary>
        [ScriptingDoc("Export as an OME-TIFF file.")]
        public static readonly int OME_TIFF = 0;

        /// <summary>
        /// Export as one or more TIFF files.
        /// </summary>
        [ScriptingDoc("Export as one or more TIFF files.")]
        public static readonly int TIFF = 1;
    }
}
