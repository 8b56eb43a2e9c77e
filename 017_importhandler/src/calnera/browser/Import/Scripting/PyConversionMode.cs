using TeltaTec.Scripting;

namespace calnera.browser.Import.Scripting
{
    /// <summary>
    /// Holds the conversion mode enumeration values for the labeled image export. See LabeledImageExportInfo.set_conversion_mode
    /// </summary>
    [ScriptingType("calnera_import.ConversionMode")]
    [ScriptingDoc("Holds the conversion mode enumeration values for the labeled image export. See " +
                  "calnera_import.LabeledImageExportInfo.set_conversion_mode().")]
    class PyConversionMode
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        [ScriptingIgnore]
        public PyConversionMode()
        {
        }

        /// <summary>
        /// Export the objects as a labeled image. Different intensity values describe different objects. Zero is the background.
        /// </summary>
        [ScriptingDoc("Export the objects as a labeled image. Different intensity values describe different objects. Zero is " +
                      "the background.")]
        public static readonly int LABELED_IMAGE = 0;

        /// <summary>
        /// Export the objects as an image mask. All objects are represented by the same (non-zero) value.
        /// </summary>
        [ScriptingDoc("Export the objects as an image mask. All objects are represented by the same (non-zero) value.")]
        public static readonly int MASK_IMAGE = 1;


    }
}
