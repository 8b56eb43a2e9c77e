/*
 * Copies each selected image set into temporary files for upload. For each image, an image export
 * job writes a cropped and plane-remapped CZI file to the temp folder. When IncludeObjects is set,
 * the 2D segment objects are also exported into a SQLite object file beside it. Both exports get
 * the same ExportMapping array from ExportBoundsHelper, so image planes and object coordinates
 * match. The object export reopens the freshly written CZI as a temporary document under a job
 * lock to find the target image scope. Results are collected as ImageSetUploadInfo entries in
 * TempFileInfos.
 */
using calnera.browser;
using calnera.browser.jobs;
using static calnera.Browser;
using calnera.ImageAbstraction;
using calnera.objectstore.features;
using AITrainings.Resources;
using System.Collections.ObjectModel;
using ImageExport = calnera.ImageExport;
using ObjectStore = calnera.objectstore;
using Microsoft.Extensions.Logging;

namespace AITrainings;

class DuplicateDataSetJob : DocumentJob
{
    private readonly UploadToCloudSettings m_settings;
    /// <summary>
    /// Only ever appended to, one entry per image set that finished its exports. A later run adds
    /// to the entries of an earlier one.
    /// </summary>
    private readonly List<ImageSetUploadInfo> m_tempFilePaths = new();

    public ReadOnlyCollection<ImageSetUploadInfo> TempFileInfos => m_tempFilePaths.AsReadOnly();

    public UploadToCloudSettings Settings => m_settings;

    public DuplicateDataSetJob(UploadToCloudSettings settings) : base(settings.Document)
    {
        Name = ResourceStrings.AITrainingsUploadDialog_DuplicateDataSetJob_Title;
        m_settings = settings;
    }

    public override JobResult run(IProgressMonitor monitor)
    {
        // Base name shared by all outputs, e.g. a document "sample.czi" gives "sample-cropped".
        var filename = Path.GetFileNameWithoutExtension(Document.getFileName()) + "-cropped";

        // One progress unit per image set for the CZI export, and one more for the object export
        // when objects are included. For example, 3 sets with objects give 6 units.
        var maxProgress = m_settings.IncludeObjects
            ? m_settings.ImageSets.Length * 2
            : m_settings.ImageSets.Length;
        monitor.BeginTask(ResourceStrings.AITrainingsUploadDialog_CopyJob_TaskDescription, maxProgress);

        try
        {
            foreach (var imageId in m_settings.ImageSets)
            {
                // Cancellation is only checked here, before each image set starts.
                if (monitor.IsCanceled)
                    break;

                // A missing image throws, and the catch below turns the whole job into
                // FINISHED_ERROR. Entries added for earlier sets remain in TempFileInfos.
                var img = Document.ImageContainer.GetImage(imageId) ?? throw new Exception("Image with ID " + imageId + " not found in document.");

                CreateUniqueFileNames(filename, img, m_settings.IncludeObjects, out var cziFile, out var objFile);
                var bounds1 = img.Bounds;
                var fullBounds = new ObjectStore.ObjectBounds
                {
                    X1 = bounds1.X,
                    Y1 = bounds1.Y,
                    Z1 = bounds1.Z,
                    T1 = bounds1.T,
                    X2 = bounds1.MaxX,
                    Y2 = bounds1.MaxY,
                    Z2 = bounds1.MaxZ,
                    T2 = bounds1.MaxT,
                };
                // Computed once and materialised, so the lazy mapping sequence is not re-run, and
                // the CZI export and the object export see identical source-to-target planes.
                var mappings = ExportBoundsHelper.GetExportMappings(Document.GetObjectStoreFactory(false), img, m_settings.Classes.Select(x => x.classId).ToArray(), m_settings.CropXandY, m_settings.SkipEmptyPlanes, m_settings.SkipEmptyTimePoints).ToArray();
                    
                CreateIntermediateCZI(img, fullBounds, mappings, cziFile, new SubProgressMonitor(monitor, 1));
                if (m_settings.IncludeObjects)
                {
                    JobDocumentLock docLock = null;
                    try
                    {
                        // The CZI written just above is opened as a document, because the object
                        // export needs the image in that file as its target scope.
                        var tempDocument = DocumentHandler.getDocumentForFile(cziFile, true);
                        docLock = new JobDocumentLock(this, tempDocument);
                        docLock.Acquire();
                        var tempImage = tempDocument.ImageContainer.DefaultImage ?? throw new Exception("No default image found in temporary CZI document " + cziFile + ".");
                        CreateObjectFile(img, tempImage, fullBounds, mappings, objFile, new SubProgressMonitor(monitor, 1));
                        m_tempFilePaths.Add(new(cziFile, objFile));
                    }
                    finally
                    {
                        docLock?.Release();
                        // Runs even when the object export fails, so the temporary CZI does not
                        // stay in the recent documents list.
                        DocumentHandler.removeFromRecentDocuments(cziFile);
                    }
                }
                else
                {
                    m_tempFilePaths.Add(new(cziFile));
                }
            }
        }
        catch (Exception)
        {
            // Any failure in any image set ends the job here; the exception itself is discarded.
            return JobResult.FINISHED_ERROR;
        }

        // Cancellation is reported instead of success, even if some sets were already exported.
        if (monitor.IsCanceled)
            return JobResult.FINISHED_CANCEL;

        return JobResult.FINISHED_OK;
    }

    /// <summary>
    /// Builds "&lt;temp&gt;/&lt;sanitised base_imageName&gt;.czi/.objects". On a clash it tries the
    /// suffixes _2, _3, and so on. The object file counts as a clash only when objects are
    /// included. For example, "sample-cropped_Scene 1" is sanitised to "sample_cropped_Scene_1".
    /// </summary>
    private void CreateUniqueFileNames(string filename, IImage5D image, bool includeObjects, out string cziFile, out string objFile)
    {
        var fileName = NameValidation.CreateValidFileName(filename + "_" + image.Name);
        fileName = Path.Combine(Path.GetTempPath(), fileName);
        cziFile = fileName + ".czi";
        objFile = fileName + ".objects";
        var copy = 1;
        while (File.Exists(cziFile) || (includeObjects && File.Exists(objFile)))
        {
            copy++;
            cziFile = $"{fileName}_{copy}.czi";
            objFile = $"{fileName}_{copy}.objects";
        }
    }

    private void CreateIntermediateCZI(IImage5D image, ObjectStore.ObjectBounds bounds, IEnumerable<ObjectStore.features.ExportMapping> mappings, string fileName, IProgressMonitor monitor)
    {
        // Structured CZI output with 1024×1024 tiles.
        var format = new ImageExport.FileFormat<ImageExport.CziExportTarget>()
        {
            Name = fileName + "z",
            Extension = "czi",
            Id = "CziFile",
            IsStructured = true,
            TileSize = new System.Drawing.Size(1024, 1024),
        };

        // The source region is the whole image. The mappings decide which T/Z planes and which XY
        // rectangle are actually written. An existing target file is replaced without asking.
        var settings = new ImageExport.ExportSettings
        {
            FileFormat = format,
            TargetFileName = fileName,
            Document = Document,
            ImageId = image.Id,
            SourceRegion = new ImageExport.Region
            {
                X1 = bounds.X1,
                X2 = bounds.X2,
                Y1 = bounds.Y1,
                Y2 = bounds.Y2,
                Z1 = bounds.Z1,
                Z2 = bounds.Z2,
                T1 = bounds.T1,
                T2 = bounds.T2,
            },
            Mappings = mappings,
            Channels = m_settings.Channels,
            OverwriteCallback = (_) => ImageExport.OverwriteOptions.ReplaceFile
        };

        Job job = new ImageExport.ExportJob(settings)
        {
            Name = ResourceStrings.AITrainingsUploadDialog_CopyJob_JobDescription,
            ErrorHandler = new LogErrorHandler(LogManager.GetLogger(typeof(DuplicateDataSetJob))),
        };

        // The sub-monitor makes this export count as exactly one unit of the parent job's
        // progress.
        JobRunner.RunJob(job, monitor);
    }

    private void CreateObjectFile(IImage5D sourceImage, IImage5D targetImage, ObjectStore.ObjectBounds bounds, IEnumerable<ObjectStore.features.ExportMapping> mappings, string tempObjPath, IProgressMonitor monitor)
    {
        ObjectStore.IObjectStoreFactory sourceCmds = null;
        ObjectStore.IObjectStoreFactory targetCmds = null;
        // ToDictionary throws if two selected classes share a class id.
        var classMap = m_settings.Classes.ToDictionary(x => x.classId, x => x.className);

        try
        {
            sourceCmds = Document.GetObjectStoreFactory(false);
            targetCmds = ObjectStore.sqlite.ObjectStoreFactory.FromSQLiteFile(tempObjPath, ObjectStore.CreateFactoryFlags.ResetExisting);

            // Uses the same bounds and mappings as the CZI export, so the objects land on the same
            // renumbered planes and the shifted XY origin of the new image.
            var definition = new ObjectStore.features.ExportDefinition
            {
                SourceScope = sourceCmds.GetScopeID(sourceImage),
                TargetScope = targetCmds.GetScopeID(targetImage),
                SourceBounds = bounds,
                Mappings = mappings,
            };

            var feature = new ObjectStore.features.Export2DSegments(sourceCmds, targetCmds);

            feature.Run(definition, classMap, monitor);
        }
        finally
        {
            // Runs on success or failure: the sub-monitor is finished and the target object store
            // is closed. The source factory belongs to the document and is left open.
            monitor.Done();
            targetCmds?.Close(true, null);
        }
    }
}
