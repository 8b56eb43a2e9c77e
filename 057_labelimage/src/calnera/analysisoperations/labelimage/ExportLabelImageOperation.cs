/*
 * Exports the objects on the single "Objects" input port to a label image file in OME-TIFF or TIFF
 * format. All settings live in one ExportLabelImageSettings instance: the public properties read
 * and write it and raise change notifications only when a value actually differs, LoadJsonSettings
 * replaces it and SaveSettings writes it out as JSON. Configure rejects duplicate input tags and
 * checks the output path, after which Run builds an object selection and export source, opens a
 * writer for the chosen format and runs an ExportJob, turning the job result or any exception into
 * an OperationResult.
 */
using System;
using System.Linq;
using System.IO;

using calnera.analysis;
using calnera.analysis.core;
using calnera.analysis.design;
using calnera.analysis.utils;

using calnera.ImageExport;
using calnera.ObjectLabelImageConversion;

using calnera.ImageAbstraction;

using calnera.objectstore;
using calnera.browser.jobs;

using Newtonsoft.Json;


namespace calnera.analysisoperations.labelimage
{
    /// <summary>
    /// An operation that exports objects as a label image
    /// </summary>
    [Operation(OperationIds.EXPORT_LABEL_IMAGES_ID,
        Name = "Export Segments to Labeled Images",
        CategoryId = "operation.category.export",
        HelpId = 1052)]
    public class ExportLabelImageOperation : Operation
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="descriptor">the operation descriptor</param>
        public ExportLabelImageOperation(OperationDescriptor descriptor) : base(descriptor)
        {
            // Settings must exist before the next line, because the FileFormat setter reads and
            // writes m_settings.
            m_settings = new();
            // Defaults to FileFormats[1], TIFF; the setter's null-conditional comparison handles
            // the still-empty format on this first assignment.
            FileFormat = FileFormats[1];

            CreateInputPort("Objects", StorageType.Objects);
        }

        /// <summary>
        /// Provide the list of file formats that are supported 
        /// </summary>
        public static readonly FileFormat[] FileFormats =
        [
            FileFormat.OME_TIFF,
            FileFormat.TIFF
        ];

        /// <summary>
        /// The path to the output file
        /// </summary>
        [Scriptable]
        [BatchAnalysis]
        public string FilePath
        {
            get { return m_settings.FilePath; }
            set
            {
                if (m_settings.FilePath != value)
                {
                    m_settings.FilePath = value;
                    OnPropertyChanged("FilePath");
                }
            }
        }

        /// <summary>
        /// Sets how overlapping objects should be handled.
        /// </summary>
        [Scriptable]
        public ConversionMode ConversionMode
        {
            get { return m_settings.ConversionMode; }
            set
            {
                if (m_settings.ConversionMode != value)
                {
                    m_settings.ConversionMode = value;
                    OnPropertyChanged("ConversionMode");
                }
            }
        }

        /// <summary>
        /// Whether empty 2D planes should be skipped
        /// </summary>
        [Scriptable]
        public bool SkipEmptyPlanes
        {
            get { return m_settings.SkipEmptyPlanes; }
            set
            {
                if (m_settings.SkipEmptyPlanes != value)
                {
                    m_settings.SkipEmptyPlanes = value;
                    OnPropertyChanged("SkipEmptyPlanes");
                }
            }
        }

        /// <summary>
        /// Persisting FileFormat
        /// </summary>
        [Scriptable(Name = "FileFormat")]
        public string FileFormatAsString
        {
            get { return this.FileFormat?.Id; }
            // An unknown or null id falls back to TIFF instead of failing, the same fallback
            // FileFormatConverter.ReadJson uses when settings are loaded from JSON.
            set { this.FileFormat = FileFormats.FirstOrDefault(ff => ff.Id == value) ?? FileFormats[1]; }
        }

        /// <summary>
        /// File format of the exported image
        /// </summary>
        public FileFormat FileFormat
        {
            get { return this.m_settings.FileFormat; }
            set
            {
                // Formats are compared by Name, so assigning a different instance with the same
                // Name leaves the stored one unchanged and raises no notification.
                if (this.m_settings.FileFormat?.Name != value.Name)
                {
                    this.m_settings.FileFormat = value;
                    OnPropertyChanged("FileFormat");
                }
            }
        }

        /// <inheritdoc/>
        public override OperationResult Configure()
        {
            var opResult = base.Configure();
            if (opResult.IsError) return opResult;

            // A distinct count smaller than the total means some tag occurs twice, e.g. tags [a,
            // b, a] give 2 distinct against 3.
            if (GetPrimaryInputPort().ObjectTags.Distinct().Count() < GetPrimaryInputPort().ObjectTags.Count())
                return OperationResult.Error("Duplicate inputs.");

            // Every supported format's Extension is prefixed with a dot, and the += merges the
            // path check into the base result so both sets of errors are reported together.
            var extensions = FileFormats.Select(f => "." + f.Extension).ToArray();
            opResult += FilePathValidator.ValidatePath(this.FilePath, extensions);

            return opResult;
        }

        /// <inheritdoc/>
        public override OperationResult Run(IProgressMonitor monitor)
        {
            try
            {
                var input = GetInputStorage<ObjectStorage>(0);
                var document = (browser.Document)input.Document;

                var selection = new Selection();
                selection.SetScope(input.ScopeID);
                selection.SetTags(GetPrimaryInputPort().GetObjectTags());
                selection.ObjectTypes = [10, 30, 20];

                // The export covers only the input's cropped extent and reads objects through the
                // single selection built above.
                var source = new ObjectStorageExportSource
                {
                    Document = document,
                    RegionOfInterest = input.Extent.CroppedBounds.ToObjectBounds(),
                    Selections = [selection],
                    ObjectStoreFactory = document.GetObjectStoreFactory(true)
                };

                // The writer is disposed when the block exits, whether by return or by an
                // exception caught below.
                using (IExportTarget target = FileFormat.CreateWriter())
                {
                    target.FileName = FilePath;

                    var job = new calnera.ObjectLabelImageConversion.ExportJob(source, target) { ConversionMode = m_settings.ConversionMode };
                    // The boolean setting maps to one of two region modes, so only SkipEmptyPlanes
                    // leaves out empty planes.
                    job.RegionExportMode = m_settings.SkipEmptyPlanes ? RegionExportMode.SkipEmptyPlanes : RegionExportMode.Everything;
                    JobRunner.RunJob(job, monitor);

                    // Any job result other than Canceled or Error is reported as success.
                    return job.Result switch
                    {
                        JobResult.Canceled => OperationResult.Canceled(),
                        JobResult.Error => OperationResult.Error("Export failed."),
                        _ => OperationResult.Ok()
                    };
                }
            }
            catch (DirectoryNotFoundException)
            {
                // This more specific catch must come before the general one, which would otherwise
                // handle a missing directory as a generic failure.
                return OperationResult.Error("The export directory does not exist.");
            }
            catch (Exception ex)
            {
                return OperationResult.Error("Export failed.", ex);
            }
        }

        /// <inheritdoc/>
        public override void LoadJsonSettings(string json, ISettingsErrorHandler errorHandler)
        {
            // Replaces the whole settings object without raising property change notifications;
            // the factory supplies fresh defaults for the loader to use.
            m_settings = LoadJsonSettings<ExportLabelImageSettings>(json, errorHandler, () => new());
        }

        
        /// <inheritdoc/>
        public override void SaveSettings(System.Xml.XmlElement element, SerializationContext context)
        {
            // The settings are stored as JSON text, with FileFormat written as its Id and
            // ConversionMode as its enum name by the attached converters.
            element.InnerText = JsonConvert.SerializeObject(m_settings);
        }

        /// <summary>
        /// The only state of the operation; every scriptable property and both persistence methods
        /// go through it.
        /// </summary>
        private ExportLabelImageSettings m_settings;
    }
}
