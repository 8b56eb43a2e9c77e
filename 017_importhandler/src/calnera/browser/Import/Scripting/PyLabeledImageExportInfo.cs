using System.Collections.Generic;
using System.Linq;

using TeltaTec.Scripting;
using Rectangle = System.Drawing.Rectangle;

namespace calnera.browser.Import.Scripting
{
    /// <summary>
    /// An instance of this class represents a specific configuration to export objects as labeled images or image masks.
    /// It includes the selection of objects to export. 
    /// </summary>
    /// Create a new instance, configure all properties and then call Document.export_labeled_images
    [ScriptingType("calnera_import.LabeledImageExportInfo")]
    [ScriptingDoc("An instance of this class represents a specific configuration to export objects as labeled images or " +
                  "image masks. It includes the selection of objects to export. Create a new instance, configure all " +
                  "properties and then call calnera.Document.export_labeled_images.")]
    class PyLabeledImageExportInfo
    {
        /// <summary>
        /// All fields start at zero, null or false, which means labeled image, export everything
        /// and OME-TIFF until the script sets them.
        /// </summary>
        int m_ConversionMode;
        int m_RegionExportMode;
        int m_FileFormat;
        string m_Filename;
        bool m_UseAnalysisStore;
        int m_ImageSetIndex;
        /// <summary>
        /// Stays null until set; the export passes it on as the ID range of the selection as it is.
        /// </summary>
        long[] m_ObjectIds;
        /// <summary>
        /// The right and bottom edges are exclusive; export_labeled_images subtracts one from each
        /// to get the last pixel included.
        /// </summary>
        Rectangle m_Bounds;

        /// <summary>
        /// Creates a new instance. Please configure all properties afterwards.
        /// </summary>
        [ScriptingDoc("Creates a new instance. Please configure all properties afterwards.")]
        public PyLabeledImageExportInfo()
        {
        }

        /// <summary>
        /// Returns the conversion mode: labeled image or masked image.
        /// </summary>
        /// <returns>The conversion mode, see constants in calnera_import.ConversionMode.</returns>
        public int conversion_mode
        {
            [ScriptingDoc("Returns the conversion mode: labeled image or masked image.\r\n\r\n:return: The conversion mode," +
                          " see constants in calnera_import.ConversionMode.")]
            get { return m_ConversionMode; }
            [ScriptingDoc("Sets the conversion mode: labeled image or masked image.\r\n\r\n:param value: The new " +
                          "conversion mode. Use one of the constants in calnera_import.ConversionMode.")]
            set { m_ConversionMode = value; }
        }

        /// <summary>
        /// Returns the region export mode. It specifies which planes to export.
        /// </summary>
        /// <returns>The region export mode, see constants in calnera_import.RegionExportMode.</returns>
        public int region_export_mode
        {
            [ScriptingDoc("Returns the region export mode. It specifies which planes to export.\r\n\r\n:return: The " +
                          "region export mode, see constants in calnera_import.RegionExportMode.")]
            get { return m_RegionExportMode; }
            [ScriptingDoc("Sets the region export mode. It specifies which planes to export.\r\n\r\n:param value: The " +
                          "new region export mode. Use one of the constants in calnera_import.RegionExportMode.")]
            set { m_RegionExportMode = value; }
        }

        /// <summary>
        /// Returns the file format.
        /// </summary>
        /// <returns>File format, see constants in calnera_import.LabeledImageFileFormat.</returns>
        public int file_format
        {
            [ScriptingDoc("Returns the file format.\r\n\r\n:return: File format, see constants in calnera_import." +
                          "LabeledImageFileFormat.")]
            get { return m_FileFormat; }
            [ScriptingDoc("Sets the file format.\r\n\r\n:param value: New file format. Use one of the constants in " +
                          "calnera_import.LabeledImageFileFormat.")]
            set { m_FileFormat = value; }
        }

        /// <summary>
        /// Returns the target filename.
        /// </summary>
        /// <returns>Filename.</returns>
        public string filename
        {
            [ScriptingDoc("Returns the target filename.\r\n\r\n:return: Filename.")]
            get { return m_Filename; }
            [ScriptingDoc("Sets the target filename.\r\n\r\n:param value: New target filename. You can use either '/' " +
                          "or '\\\\' as the path separator.")]
            set { m_Filename = value; }
        }

        /// <summary>
        /// Returns whether to export objects from the analysis or document store.
        /// </summary>
        /// <returns>Value of the flag. True = analysis store, False = document store.</returns>
        public bool use_analysis_store
        {
            [ScriptingDoc("Returns whether to export objects from the analysis or document store.\r\n\r\n:return:" +
                          " Value of the flag. True = analysis store, False = document store.")]
            get { return m_UseAnalysisStore; }
            [ScriptingDoc("Sets whether to export objects from the analysis or document store.\r\n\r\n:param value:" +
                          " New value of the flag. True = analysis store, False = document store.")]
            set { m_UseAnalysisStore = value; }
        }

        /// <summary>
        /// Returns the 0-based index of the image set to use for the object export.
        /// </summary>
        /// <returns>Image set index.</returns>
        public int image_set_index
        {
            [ScriptingDoc("Returns the 0-based index of the image set to use for the object export.\r\n\r\n:" +
                          "return: Image set index.")]
            get { return m_ImageSetIndex; }
            [ScriptingDoc("Sets the 0-based index of the image set to use for the object export.\r\n\r\n:" +
                          "param value: New image set index.")]
            set { m_ImageSetIndex = value; }
        }

        /// <summary>
        /// Returns a list of the object IDs.
        /// </summary>
        /// <returns>List of object IDs.</returns>
        public long[] object_ids
        {
            [ScriptingDoc("Returns a list of the object IDs.\r\n\r\n:return: List of object IDs.")]
            get { return m_ObjectIds; }
            // The array is stored by reference, so later changes made to the same array from
            // script are seen by the export.
            [ScriptingDoc("Sets the list of object IDs to export. You will always have to pass a list of all IDs, as " +
                          "object_ids cannot be manipulated directly.\r\n\r\n:param value: New list of IDs")]
            set { m_ObjectIds = value; }
        }
        
        /// <summary>
        /// Returns the 2D bounds used for export.
        /// </summary>
        /// <returns>Bounds.</returns>
        public Rectangle bounds
        {
            [ScriptingDoc("Returns the 2D bounds used for export.\r\n\r\n:return: Bounds.")]
            get { return m_Bounds; }
            // Rectangle is a value type, so the stored bounds are a copy of the value passed in.
            [ScriptingDoc("Sets the 2D bounds to be used for export.\r\n\r\n:param value: New bounds.")]
            set { m_Bounds = value; }
        }
    }
}
