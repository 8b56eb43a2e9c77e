/*
 * Adds two script-callable static methods to the scripting document type, each taking the document
 * as its first argument. import_labeled_images fills an ImportJobInfo that imports the given files
 * as objects into the chosen image set, offset to that set's 2D origin, and runs it with
 * ImportRunner.Run. export_labeled_images reads a PyLabeledImageExportInfo, builds an object-store
 * source from a selection and a region of interest, picks a writer for the integer file format,
 * and runs an ObjectConverter job through JobRunner.RunJob. The integer constants of
 * PyConversionMode, PyRegionExportMode and PyLabeledImageFileFormat serve as the enumeration
 * values.
 */
using System;
using calnera.ImageAbstraction;
using calnera.objectstore;
using TeltaTec.Scripting;
using calnera.objectstore.features;
using calnera.ObjectLabelImageConversion;
using calnera.ImageExport;
using calnera.browser.jobs;
using importhandler;

namespace calnera.browser.Import.Scripting
{
    /// <summary>
    /// Provides additinal functions for the scripting document class.
    /// </summary>
    [ScriptingType("calnera_core.Document")]
    class PyDocumentExtension
    {
        /// <summary>
        /// Imports labeled images. The same structure for each file is assumed.
        /// </summary>
        /// <param name="image_set_index">The index of the imageset to import the images into.</param>
        /// <param name="input_files">The files to import.</param>
        [ScriptingDoc("Imports labeled images. The same structure for each file is assumed.\r\n\r\n:param " +
                      "image_set_index: The index of the imageset to import the images into.\r\n:param input_files: " +
                      "The files to import.")]
        public static void import_labeled_images(Document document, int image_set_index, string[] input_files)
        {
            // The image set is fetched first because its 2D location becomes the import
            // translation below.
            IImage5D sourceImage = document.ImageContainer.GetImageAt(image_set_index);

            // assumeSameStructure lets the importer treat every file like the first one, and
            // showConfirmation false keeps a script run from opening a confirmation dialog.
            ImportJobInfo info = new ImportJobInfo();
            info.assumeSameStructure = true;
            info.filesToImport = input_files;
            info.showConfirmation = false;

            info.importAsObjects = true;

            info.TargetFile = new importexportcore.util.TargetFileInfo();
            info.TargetFile.DefaultTargetScope = image_set_index;
            // Imported objects are shifted by the image set's origin, so for a set starting at
            // (100, 50) an object pixel at (0, 0) lands at (100, 50).
            info.TargetFile.Translation = sourceImage.Bounds.Bounds2D.Location;
            info.TargetFile.Filename = document.getFilePath();

            // The UI handler is registered with ImportHandlerCore before the run, as in every
            // import entry point of this program.
            ImportHandlerUI.CheckInitialized();

            ImportRunner.Run(info);
        }

        /// <summary>
        /// Exports labeled images.
        /// </summary>
        /// <param name="export_info">The export information to be used.</param>
        [ScriptingDoc("Exports labeled images.\r\n\r\n:param export_info: The export information to be used.")]
        public static void export_labeled_images(Document document, PyLabeledImageExportInfo export_info)
        {
            IImage5D sourceImage = document.ImageContainer.GetImageAt(export_info.image_set_index);
            IObjectStoreFactory factory = document.GetObjectStoreFactory(export_info.use_analysis_store);
            calnera.objectstore.Selection selection = new calnera.objectstore.Selection();
            // The selection is limited to the scope of the chosen image set and to the object IDs
            // set by the script.
            selection.SetScope(factory.GetScopeID(sourceImage));
            selection.SetIdRange(export_info.object_ids);
            selection.ObjectTypes = new int[] { 20, 30, 10 };

            var exportSource = new ObjectStorageExportSource()
            {
                Document = document,
                ObjectStoreFactory = document.GetObjectStoreFactory(export_info.use_analysis_store),
                RegionOfInterest = new calnera.objectstore.ObjectBounds()
                {
                    X1 = export_info.bounds.Left,
                    X2 = export_info.bounds.Right - 1,
                    Y1 = export_info.bounds.Top,
                    Y2 = export_info.bounds.Bottom - 1,
                    Z1 = 0,
                    Z2 = sourceImage.Bounds.SizeZ - 1,
                    T1 = 0,
                    T2 = sourceImage.Bounds.SizeT - 1
                },
                Selections = new calnera.objectstore.Selection[] { selection }
            };

            // The script integers are cast straight to the export enums, so the script constants
            // must equal the enum values.
            var conversionMode = (ConversionMode)export_info.conversion_mode;
            var regionExportMode = (RegionExportMode)export_info.region_export_mode;

            FileFormat fileFormat = null;
            if (export_info.file_format == PyLabeledImageFileFormat.OME_TIFF)
            {
                // SKIP_EMPTY combined with OME-TIFF is rejected before any writer is created.
                if (export_info.region_export_mode == PyRegionExportMode.SKIP_EMPTY)
                {
                    throw new System.ArgumentException("OME export cannot be used with export mode SkipEmptyPlanes");
                }
                fileFormat = FileFormat.OME_TIFF;
            }
            else if (export_info.file_format == PyLabeledImageFileFormat.TIFF)
            {
                fileFormat = FileFormat.TIFF;
            }
            else
            {
                // Any file format value other than the two constants throws, so fileFormat is
                // never null after this branch.
                throw new System.ArgumentException("The target file format is not supported");
            }

            var exportTarget = fileFormat.CreateWriter();
            exportTarget.FileName = export_info.filename;

            // We need to wait for our operation to finish so that we know when it's safe to return
            var job = new ObjectConverter(Browser.JobManager, conversionMode, regionExportMode).CreateJob(exportSource, exportTarget);
            JobRunner.RunJob(job);
        }


    }
}
