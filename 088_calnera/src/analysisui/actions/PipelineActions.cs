/*
 * Provides static helpers that move analysis pipelines between files, the document's pipeline
 * list, dialogs and the open experiment. File imports read a pipeline file, first unpacking it
 * into a folder when PipelineZip recognizes it as a package. They add the text as a named entry
 * through DocumentPipelines, then close the current experiment and open that entry by name. Export
 * fills a view model from the descriptor and remembered locations, shows a dialog, then schedules
 * an ExportPipelineJob on a background thread; the job's completion handler reports back on the UI
 * thread. Export and package import share the PathIdentifier key in LocationService, so the last
 * folder and the same-folder choice carry over between their dialogs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Xml;
using calnera.analysis.core;
using calnera.analysis.ui;
using calnera.analysisui.aggregation;
using calnera.analysisui.documents;
using calnera.analysisui.jobs;
using calnera.analysisui.Resources;
using calnera.analysisui.viewpanel;
using calnera.analysisui.wpf;
using calnera.browser;
using calnera.browser.analysis;
using calnera.browser.jobs;
using calnera.browser.menus;
using calnera.browser.runtime;
using calnera.browser.galratra;
// using calnera.common.utility.os; (no such namespace; nothing of it is used here)
// using calnera.common.utility.serialization; (no such namespace; nothing of it is used here)
using calnera.objectstore.aggregation;
using static calnera.Browser;
using BrowserControls;
using Microsoft.Extensions.Logging;
// using Vision.Api.Training; (not in this code base; nothing of it is used here)
// using Vision.Api.Training.Annotations; (not in this code base; nothing of it is used here)
// using Vision.Api.Training.Classifications; (not in this code base; nothing of it is used here)
// using Vision.Api.Training.Classifications.Modes; (not in this code base; nothing of it is used here)
// using Vision.Api.Training.Detections; (not in this code base; nothing of it is used here)
// using Vision.Api.Training.Segmentations; (not in this code base; nothing of it is used here)
// using Vision.Api.Training.Segmentations.Modes; (not in this code base; nothing of it is used here)
using Vision.ProductUsage;
using Vision.Wpf.Controls.Parts;

namespace calnera.analysisui.actions;

public static class PipelineActions
{
    /// <summary>
    /// Key under which LocationService keeps the recent folders, last target folder and same-folder
    /// flag for both the export dialog and the package import dialog.
    /// </summary>
    private const string PathIdentifier = "analysisPipeline";

    const string XML_TYPE = "xml";
    const string PIPELINE_TYPE = "pipeline";
    const string ZPIPELINE_TYPE = "zpipeline";
    static readonly string[] ExportPipelineExtentions = { PIPELINE_TYPE, ZPIPELINE_TYPE };
    /// <summary>
    /// Import also accepts plain xml files; this order is the order of the patterns in the
    /// open-file filter built by ShowImportFileDialog.
    /// </summary>
    static readonly string[] ImportPipelineExtentions = { XML_TYPE, PIPELINE_TYPE, ZPIPELINE_TYPE };

    /// <summary>
    /// Returns the new descriptor, or null when extraction reports failure or any exception occurs,
    /// so callers cannot tell a failed extraction from a read error. The overwrite flag goes to the
    /// extraction only, not to the document's pipeline list.
    /// </summary>
    public static PipelineDescriptor AddFromFile(string pipelineFilename, Document document, string targetFolder,
        bool overwrite,
        string pipelineName = null)
    {
        // Starts as the input path so a file that is not a package is read unchanged; for a
        // package, the extraction's out value replaces it.
        var pipeline = pipelineFilename;
        try
        {
            if (PipelineZip.IsValidCore(pipelineFilename))
            {
                if (!PipelineZip.Extract(pipelineFilename, targetFolder, out pipeline, overwrite))
                {
                    // A failed extraction returns null without logging, unlike an exception, which
                    // is logged below.
                    return null;
                }
            }

            return AddFromFileCore(document, pipeline, pipelineName);
        }
        catch (Exception ex)
        {
            // Exceptions are logged only; nothing is shown to the user, and the method falls
            // through to return null.
            string error = string.Format("Error loading pipeline from file {0}", pipelineFilename);
            Log4NetCompatibility.Error(LogManager.GetLogger(typeof(PipelineActions)), error, ex);
        }

        return null;
    }

    /// <summary>
    /// The user must confirm a name first; cancelling the dialog leaves everything unchanged. With
    /// no open experiment, the descriptor's stored text is copied. With one open, its current state
    /// is saved and copied, the experiment is closed, and the copy is opened in its place.
    /// </summary>
    public static void DuplicatePipeline(IExperimentAdapter adapter, PipelineDescriptor pipelineDescriptor)
    {
        var newPipeline = GetDuplicatePipelineName(adapter, pipelineDescriptor, "Duplicate Pipeline");
        if (newPipeline == null)
        {
            return;
        }

        var experiment = adapter.Experiment;

        if (experiment == null)
        {
            // Without an experiment, only the descriptor's stored serialized text is available, so
            // that is what gets copied.
            var requestedPipeline = pipelineDescriptor.SerializedPipeline;
            DocumentPipelines pipelines = DocumentPipelines.GetInstance(adapter.MainDocument);
            var document = pipelines.AddNewPipeline(newPipeline.Name, requestedPipeline, false);
            document.SetDescription(newPipeline.Description, true);
        }
        else
        {
            // Saving first makes the descriptor's serialized text below include edits that exist
            // only in the open experiment.
            experiment.SavePipeline();

            var requestedPipeline = experiment.PipelineDescriptor.SerializedPipeline;

            // this is duplicate
            if (adapter.CloseExperiment())
            {
                var pipelines = DocumentPipelines.GetInstance(adapter.MainDocument);
                var document = pipelines.AddNewPipeline(newPipeline.Name, requestedPipeline, true);
                document.SetDescription(newPipeline.Description, true);
                adapter.OpenPipeline(document);
            }
        }
    }

    /// <summary>
    /// Convenience overload for callers without an owner window or a live Pipeline object; both are
    /// passed as null.
    /// </summary>
    public static void Export(Document sourceDocument, PipelineDescriptor descriptor, bool preselectGalraTra = false)
    {
        Export(null, sourceDocument, descriptor, null, preselectGalraTra);
    }

    /// <summary>
    /// Collects the user's choices and hands the writing and optional upload to a background job,
    /// so this method returns as soon as the job is scheduled. Results are reported later by
    /// PipelineExportFinished.
    /// </summary>
    public static void Export(Window owner, Document sourceDocument, PipelineDescriptor descriptor, Pipeline pipeline,
        bool preselectGalraTra = false)
    {
        try
        {
            // The per-operation export info is built from the serialized text and placed in the
            // model; the model's PipelineNeedsToBePackaged flag, read below, then picks the file
            // type.
            var bundlingOpsInfo = OperationExportInfo.GetInfo(descriptor.SerializedPipeline);
            PipelineExporterViewModel model = new PipelineExporterViewModel()
            {
                OpExportInfoList = bundlingOpsInfo
            };

            // LocalSaveInfo
            model.LocalSaveInfo.SourceFile = sourceDocument.getFilePath();
            // Uses the document's own path as the source file, so the document must already have a
            // file path.
            model.LocalSaveInfo.RecentFolders = LocationService.GetAllKnownPath(PathIdentifier);

            // Example: a descriptor named "Cells" is offered as "Cells.zpipeline" when packaging
            // is needed, else as "Cells.pipeline", with only that one file type in the save
            // dialog.
            if (model.PipelineNeedsToBePackaged)
            {
                model.LocalSaveInfo.FileTypes = new FileType[]
                    { new FileType("Pipeline", new[] { ZPIPELINE_TYPE }) };
                model.LocalSaveInfo.FileName = descriptor.Name + "." + ZPIPELINE_TYPE;
            }
            else
            {
                model.LocalSaveInfo.FileTypes = new FileType[]
                    { new FileType("Pipeline", new[] { PIPELINE_TYPE }) };
                model.LocalSaveInfo.FileName = descriptor.Name + "." + PIPELINE_TYPE;
            }

            // These remembered values are written back after the dialog only when the user
            // confirms it, so a cancelled dialog does not change them.
            model.LocalSaveInfo.TargetFolder = LocationService.GetLastKnownPath(PathIdentifier);
            model.LocalSaveInfo.SameFolder = LocationService.UseDocumentPath(PathIdentifier);

            // UploadModel
            model.UploadModel.Name = descriptor.Name;
            model.UploadModel.Description = descriptor.Description;

            if (preselectGalraTra)
            {
                // Makes the upload view the one shown first, instead of the local save view.
                model.SelectedSaveView = model.UploadModel;
            }

            var dialog = new PipelineExportDialog { DataContext = model };
            // A null dialog result counts as a cancel.
            if (ShowExportDialog(dialog, owner) ?? false)
            {
                var extention = model.PipelineNeedsToBePackaged ? ZPIPELINE_TYPE : PIPELINE_TYPE;
                // A local save writes to the chosen file; an upload-only export writes to the temp
                // folder under the upload name. Example: upload name "Cells" with packaging needed
                // gives <temp>\Cells.zpipeline. The same path is then the file that gets uploaded.
                var pipelinePath = model.IsLocalSaveRequested
                    ? model.TargetFileName
                    : System.IO.Path.Combine(System.IO.Path.GetTempPath(),
                        string.Concat(model.UploadModel.Name, ".", extention));

                var exportSettings = new ExportPipelineSettings
                {
                    PipelineFileName = pipelinePath,
                    Descriptor = descriptor,
                    Pipeline = pipeline,
                    OpExportInfoList = model.OpExportInfoList,
                    PipelineNeedsToBePackaged = model.PipelineNeedsToBePackaged
                };

                // Stays null unless an upload was requested; PipelineExportFinished checks this to
                // decide whether to show a success message.
                GalraTraUploadInfo hubUploadSettings = null;
                if (model.IsVHubUploadRequested)
                {
                    hubUploadSettings = new GalraTraUploadInfo
                    {
                        AssetType = AssetType.Pipeline,
                        Name = model.UploadModel.Name,
                        Description = model.UploadModel.Description,
                        FilePath = pipelinePath, // initial local file
                    };
                }

                var job = new ExportPipelineJob
                {
                    ExportSettings = exportSettings,
                    GalraTraConnector = model.UploadModel.SelectedGalraTraServer,
                    HubUploadSettings = hubUploadSettings
                };
                // The handler is attached before scheduling, so a job that finishes very quickly
                // still reports its result.
                job.JobFinished += PipelineExportFinished;
                Browser.JobManager.schedule(job, JobSchedulingFlags.OnBackgroundThread);

                // Locations are stored when the job is scheduled, not when it succeeds, so a
                // failed export still updates them.
                LocationService.SetKnownPath(PathIdentifier, model.LocalSaveInfo.TargetFolder);
                LocationService.SetUseDocumentPath(PathIdentifier, model.LocalSaveInfo.SameFolder);
            }
        }
        catch (Exception ex)
        {
            // Errors from building the model, showing the dialog or scheduling are logged only;
            // the user sees no message from this path.
            string error = $"There was an error saving the pipeline.\n\nDetails: {ex.Message}";
            Log4NetCompatibility.Error(LogManager.GetLogger(typeof(PipelineActions)), error, ex);
        }
    }

    /// <summary>
    /// With an owner, the dialog is parented to that window and shown with the plain ShowDialog.
    /// Without one, the dialog's own ShowDialog(bool) overload is used instead.
    /// </summary>
    private static bool? ShowExportDialog(PipelineExportDialog dialog, Window owner = null)
    {
        if (owner != null)
        {
            dialog.Owner = owner;
            return dialog.ShowDialog();
        }

        return dialog.ShowDialog(true);
    }

    /// <summary>
    /// Any exception while adding the XML is treated as an invalid pipeline: a warning is shown and
    /// the open experiment is left untouched. On success, the new entry is opened through
    /// OpenPipelineDescriptor.
    /// </summary>
    public static void ImportPipelineXml(IExperimentAdapter experimentAdapter, string pipelineName, string pipelineXml)
    {
        PipelineDescriptor document;
        try
        {
            DocumentPipelines pipelines = DocumentPipelines.GetInstance(experimentAdapter.MainDocument);
            document = pipelines.AddNewPipeline(pipelineName, pipelineXml, false);
        }
        catch (Exception)
        {
            // The exception details are dropped here, unlike in ImportPipelineFile, which includes
            // the message.
            System.Windows.Forms.MessageBox.Show(
                "The analysis pipeline is invalid.",
                "Import Pipeline",
                System.Windows.Forms.MessageBoxButtons.OK,
                System.Windows.Forms.MessageBoxIcon.Warning);

            return;
        }

        OpenPipelineDescriptor(experimentAdapter, document);
    }

    /// <summary>
    /// A package is first extracted to a folder the user picks; the out parameter replaces
    /// pipelineFile with the extracted file path. Cancelling or a failed extraction returns
    /// quietly. Read or parse exceptions, including a missing file, surface as a warning that shows
    /// the exception message.
    /// </summary>
    public static void ImportPipelineFile(
        IExperimentAdapter experimentAdapter,
        string pipelineFile,
        string pipelineName = null)
    {
        try
        {
            // Short-circuit evaluation means the folder dialog appears only for files PipelineZip
            // recognizes as packages.
            if (PipelineZip.IsValidCore(pipelineFile) && !ShowExtractZPipelineDialog(pipelineFile, out pipelineFile, experimentAdapter.MainDocument))
            {
                return;
            }

            var document = AddFromFileCore(experimentAdapter.MainDocument, pipelineFile, pipelineName);
            // Opens the experiment only when a descriptor came back, so a failed add leaves the
            // current experiment open.
            if (document != null)
            {
                OpenPipelineDescriptor(experimentAdapter, document);
            }
        }
        catch (Exception ex)
        {
            System.Windows.Forms.MessageBox.Show(
                $"The analysis pipeline can not be imported. \r\nDetails: {ex.Message}",
                "Import Pipeline",
                System.Windows.Forms.MessageBoxButtons.OK,
                System.Windows.Forms.MessageBoxIcon.Warning);
        }
    }

    /// <summary>
    /// Shows a dialog for the user to specify the output path to extract ZPipeline.
    /// If the user confirms the import dialog  the pipeline will be extracted to 
    /// <paramref name="extractedPipelineFile"/> and the method returns <c>true</c>, 
    /// otherwise <paramref name="extractedPipelineFile"/> is set to null and the method returns <c>false</c>.
    /// </summary>
    /// <returns><c>true</c>: The specified zip file could be unpacked successfully to <paramref name="extractedPipelineFile"/>. false: Otherwise.</returns>
    public static bool ShowExtractZPipelineDialog(string pipelineFile, out string extractedPipelineFile, Document document = null)
    {
        var pipelineName = Path.GetFileNameWithoutExtension(pipelineFile);
        // With a document, the default folder is a subfolder named after the pipeline beside the
        // document. Example: a document in D:\work and the package Cells.zpipeline give
        // D:\work\Cells.
        var sourceFolder = document == null ? null : Path.Combine(Path.GetDirectoryName(document.getFilePath()), pipelineName);
        // Each remembered folder also gets the pipeline-name subfolder appended; ToArray below
        // runs this lazy query once.
        var recentFolders = LocationService.GetAllKnownPath(PathIdentifier).Select(x => Path.Combine(x, pipelineName));
        // Without a document, the fallback is the same kind of subfolder next to the package file
        // itself.
        var targetFolder = sourceFolder ?? Path.Combine(Path.GetDirectoryName(pipelineFile), pipelineName);
        var model = new ZPipelineImportViewModel()
        {
            PipelineName = pipelineName,
            SourceFolder = sourceFolder,
            RecentFolders = recentFolders.ToArray(),
            TargetFolder = targetFolder,
            SameFolder = targetFolder == sourceFolder
        };

        var dialog = new ZPipelineImportDialog { DataContext = model };
        if (dialog.ShowDialog(true) ?? false)
        {
            targetFolder = model.TargetFolder;
            // Always overwrites here, unlike AddFromFile, which takes the caller's overwrite flag.
            if (PipelineZip.Extract(pipelineFile, targetFolder, out extractedPipelineFile, true))
            {
                // Stores the parent of the target, because the target already ends in the pipeline
                // name. Example: target D:\work\Cells is stored as D:\work, and the next call
                // appends the next pipeline's name to it.
                LocationService.SetKnownPath(PathIdentifier, Path.GetDirectoryName(targetFolder));
                LocationService.SetUseDocumentPath(PathIdentifier, model.SameFolder);
                return true;
            }
        }

        // Reached on cancel or failed extraction; the out value must be assigned on every path, so
        // it is set to null.
        extractedPipelineFile = null;
        return false;
    }

    /// <summary>
    /// Only URLs with the manuals prefix are acted on; any other non-empty URL is ignored without a
    /// message. The rest of the URL is taken as a path under the Manuals folder of the startup
    /// path.
    /// </summary>
    public static void OpenInstructions(string url)
    {
        if (string.IsNullOrEmpty(url))
        {
            return;
        }

        try
        {
            // Example: "calnera-vision4d-manuals:guide.pdf" becomes <startup>\Manuals\guide.pdf,
            // which is opened through the shell only if that file exists.
            if (url.StartsWith("calnera-vision4d-manuals:"))
            {
                var path = url.Substring("calnera-vision4d-manuals:".Length);
                path = Path.Combine(LocationService.StartupPath, "Manuals", path);
                if (File.Exists(path))
                {
                    System.Diagnostics.Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
                }
            }
        }
        catch (Exception ex)
        {
            // A failing shell start is logged and not shown to the user.
            Log4NetCompatibility.Error(LogManager.GetLogger(typeof(PipelineActions)), "Process.Start failed", ex);
        }
    }

    /// <summary>
    /// Renames the open experiment's pipeline. The name goes on the descriptor, while the
    /// description goes on the experiment's live Pipeline object rather than through
    /// SetDescription.
    /// </summary>
    public static void RenamePipeline(Experiment experiment)
    {
        if (experiment == null)
        {
            return;
        }

        var pipelineDescriptor = experiment.PipelineDescriptor;
        // The current descriptor is excluded by reference, so keeping its own name is not listed
        // as a clash with another pipeline.
        var documentPipelines = DocumentPipelines.GetDocumentPipelines(experiment.SourceDocument)
            .Where(x => x != pipelineDescriptor)
            .Select(x => x.Name)
            .ToList();

        var model = new RenamePipelineModel()
        {
            Title = "Rename Pipeline",
            Name = pipelineDescriptor.Name,
            Description = experiment.Pipeline.Description,
            PipelineNames = documentPipelines
        };

        var dialog = new RenamePipelineDialog { DataContext = model };
        if (BrowserUI.WindowManager.ShowDialog(dialog) ?? false)
        {
            pipelineDescriptor.Name = model.Name;
            experiment.Pipeline.Description = model.Description;
        }
    }

    /// <summary>
    /// Loads the pipeline's current compatibility settings into the dialog. On confirm, the chosen
    /// settings are stored on the pipeline and passed to ResetBehaviors on the analysis core site;
    /// on cancel, nothing changes.
    /// </summary>
    public static void EditCompatibility(Experiment experiment)
    {
        if (experiment == null)
        {
            return;
        }

        var dialogViewModel = new BehaviorDialogViewModel();
        dialogViewModel.LoadSettings(experiment.Pipeline.CompatibilitySettings);

        var dialog = new BehaviorDialog { DataContext = dialogViewModel };
        if (BrowserUI.WindowManager.ShowDialog(dialog) ?? false)
        {
            experiment.Pipeline.CompatibilitySettings = dialogViewModel.GetSelectedSettings();
            calnera.analysis.AnalysisCore.Site.ResetBehaviors(experiment.Pipeline.CompatibilitySettings);
        }
    }

    /// <summary>
    /// Returns null when there is no adapter, experiment or descriptor, or when the name dialog is
    /// cancelled. Otherwise it serializes the live experiment pipeline under the new name and adds
    /// it to the document, leaving the current experiment open.
    /// </summary>
    public static PipelineDescriptor SaveAsDuplicate(IExperimentAdapter adapter)
    {
        var pipelineDescriptor = adapter?.Experiment?.PipelineDescriptor;

        if (pipelineDescriptor == null)
        {
            return null;
        }

        var newPipeline = GetDuplicatePipelineName(adapter, pipelineDescriptor, "Save Pipeline As");
        if (newPipeline == null)
        {
            return null;
        }

        // This temporary descriptor only serves to serialize the live Pipeline; the caller gets
        // the document's entry created by AddNewPipeline.
        var newPipelineDescriptor = new PipelineDescriptor(newPipeline.Name);
        newPipelineDescriptor.InternalSavePipeline(adapter.Experiment.Pipeline, null);
        newPipelineDescriptor.SetDescription(newPipeline.Description, true);
        return DocumentPipelines.GetInstance(adapter.MainDocument)
            .AddNewPipeline(newPipelineDescriptor.Name, newPipelineDescriptor.SerializedPipeline, true);
    }

    /// <summary>
    /// Returns true only when the dialog is confirmed and the name or the description actually
    /// differs. A confirmed dialog with identical values returns false, as does a cancel or a null
    /// descriptor.
    /// </summary>
    public static bool RenamePipeline(PipelineDescriptor pipelineDescriptor, IEnumerable<PipelineDescriptor> documentPipelines)
    {
        if (pipelineDescriptor == null)
        {
            return false;
        }

        var pipelines = documentPipelines
            .Where(x => x != pipelineDescriptor)
            .Select(x => x.Name)
            .ToList();

        var newPipeline = new RenamePipelineModel()
        {
            Title = "Rename Pipeline",
            Name = pipelineDescriptor.Name,
            Description = pipelineDescriptor.Description,
            PipelineNames = pipelines
        };

        var window = new RenamePipelineDialog { DataContext = newPipeline };
        if (BrowserUI.WindowManager.ShowDialog(window) ?? false)
        {
            var changed = false;
            if (pipelineDescriptor.Name != newPipeline.Name)
            {
                pipelineDescriptor.Name = newPipeline.Name;
                changed = true;
            }

            if (pipelineDescriptor.Description != newPipeline.Description)
            {
                pipelineDescriptor.SetDescription(newPipeline.Description, false);
                changed = true;
            }

            return changed;
        }

        return false;
    }

    /// <summary>
    /// Writes a descriptor's stored text either as a package, together with its description and the
    /// operation export info, or as a raw file. A null filename or descriptor returns false with
    /// errorMessage null. A cancelled token also returns false with errorMessage null and no log
    /// entry. Other failures set errorMessage to the exception message, so callers can tell a
    /// cancel from an error.
    /// </summary>
    public static bool SavePipelineToFile(
        string filename, 
        PipelineDescriptor pipelineDescriptor, 
        out string errorMessage,
        OperationExportInfo[] operationsExportInfo,
        bool zPipelineNeeded, 
        System.Threading.CancellationToken token)
    {
        errorMessage = null;

        if (filename == null)
        {
            return false;
        }

        if (pipelineDescriptor == null)
        {
            return false;
        }

        try
        {
            if (zPipelineNeeded)
            {
                new PipelineZip().Save(filename, pipelineDescriptor.SerializedPipeline, pipelineDescriptor.Description, operationsExportInfo, token);
            }
            else
            {
                File.WriteAllText(filename, pipelineDescriptor.SerializedPipeline);
            }

            return true;
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            string error = $"There was an error saving the pipeline.\n\nDetails: {ex.Message}";
            errorMessage = ex.Message;
            Log4NetCompatibility.Error(LogManager.GetLogger(typeof(PipelineActions)), error, ex);
        }

        return false;
    }

    /// <summary>
    /// Same contract as the descriptor overload, but first serializes the live Pipeline into an
    /// XmlDocument through PipelineXml, using the browser's error handler. The defaults give a
    /// plain, uncancellable save.
    /// </summary>
    public static bool SavePipelineToFile(string filename, Pipeline pipelineContent, out string errorMessage, OperationExportInfo[] operationsExportInfo = null, bool zPipelineNeeded = false, System.Threading.CancellationToken token = default(System.Threading.CancellationToken))
    {
        errorMessage = null;

        if (filename == null)
        {
            return false;
        }

        if (pipelineContent == null)
        {
            return false;
        }

        try
        {
            var serializedPipelineXml = new XmlDocument();
            PipelineXml pipelineXml = new PipelineXml();

            pipelineXml.Save(pipelineContent, serializedPipelineXml, Browser.ErrorHandler);


            if (zPipelineNeeded)
            {
                PipelineZip pipelineZip = new PipelineZip();
                // InnerXml is the serialized document as text, which is what the package stores.
                var pipelineData = serializedPipelineXml.InnerXml.ToString();
                pipelineZip.Save(filename, pipelineData, pipelineContent.Description, operationsExportInfo, token);
            }
            else
            {
                // The plain case lets XmlDocument write the file directly rather than going
                // through the text.
                serializedPipelineXml.Save(filename);
            }

            return true;
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            string error = $"There was an error saving the pipeline.\n\nDetails: {ex.Message}";
            errorMessage = ex.Message;
            Log4NetCompatibility.Error(LogManager.GetLogger(typeof(PipelineActions)), error, ex);
        }

        return false;
    }

    /// <summary>
    /// Returns the chosen path, or null when the dialog is not confirmed. The start folder comes
    /// from the last known configuration path for the document.
    /// </summary>
    public static string ShowImportFileDialog(IWin32Window parent, Document document)
    {
        var extensions = string.Join(",*.", ImportPipelineExtentions);

        // With the three import extensions this yields "Pipeline Files
        // (*.xml,*.pipeline,*.zpipeline)|*.xml;*.pipeline;*.zpipeline|All Files(*.*)|*.*".
        var filter = $"Pipeline Files (*.{extensions})|*.{string.Join(";*.", ImportPipelineExtentions)}|All Files(*.*)|*.*";

        using (OpenFileDialog openDialog = new OpenFileDialog())
        {
            openDialog.InitialDirectory = LocationService.GetLastKnownDocumentPath(document, KnownPaths.Configuration);

            openDialog.Filter = filter;
            if ((openDialog.ShowDialog(parent)) == DialogResult.OK)
            {
                return openDialog.FileName;
            }
        }

        return null;
    }

    /// <summary>
    /// Raised when an export job finishes. The UI work is marshalled through BrowserUI.RunAsync
    /// because the job ran on a background thread. A failure shows the job's error text. A success
    /// shows a message only when a hub upload was requested, so a purely local save ends silently.
    /// Other results show nothing.
    /// </summary>
    private static void PipelineExportFinished(Job job)
    {
        var exportJob = job as ExportPipelineJob;
        BrowserUI.RunAsync(() =>
        {
            BrowserControls.MessageBox messageBox = null;

            if (exportJob.Result == JobResult.Failed)
            {
                messageBox = new BrowserControls.MessageBox("Export failed",
                    exportJob.Error,
                    "Pipeline export failed",
                    "",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
            else if (exportJob.Result == JobResult.Succeeded)
            {
                // Takes the name from the written file. Example: <temp>\Cells.zpipeline gives
                // "Cells".
                var pipelineName = Path.GetFileNameWithoutExtension(exportJob.ExportSettings.PipelineFileName);
                if (exportJob.HubUploadSettings != null)
                {
                    messageBox = new BrowserControls.MessageBox("Export successful",
                        $"Pipeline '{pipelineName}' has been exported successfully to calnera Hub.",
                        "Export successful",
                        "",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                }
            }

            if (messageBox != null)
            {
                BrowserUI.WindowManager.showDialog(messageBox);
            }
        });
    }

    /// <summary>
    /// Names the pipeline after the file unless a name is given; for example, Cells.pipeline
    /// becomes "Cells". The whole file is read as text, and read errors propagate to the caller. A
    /// placeholder token in the text is swapped for SamplePipeline.DeepD3ModelPath before the text
    /// is added to the document's pipelines.
    /// </summary>
    private static PipelineDescriptor AddFromFileCore(Document document, string pipelineFilename,
        string pipelineName = null)
    {
        var name = pipelineName ?? Path.GetFileNameWithoutExtension(pipelineFilename);
        var s = File.ReadAllText(pipelineFilename);
        try
        {
            if (s.Contains("$deepd3.onnx$"))
            {
                s = s.Replace("$deepd3.onnx$", SamplePipeline.DeepD3ModelPath);
            }
        }
        catch (Exception e)
        {
            // If the replacement throws, s keeps its previous value and the import goes on with
            // the unreplaced text.
            Log4NetCompatibility.Error(LogManager.GetLogger(typeof(PipelineActions)), "Error replacing deepD3 model path in pipeline " + pipelineFilename, e);
        }
        
        var pipelines = DocumentPipelines.GetInstance(document);
        return pipelines.AddNewPipeline(name, s, true);
    }

    /// <summary>
    /// Proposes a copy name that CreateUniqueCopy derives from the original name and every existing
    /// name, then lets the user edit it. Unlike renaming, the original's own name stays in the list
    /// of taken names. Returns the confirmed model, or null on cancel.
    /// </summary>
    private static RenamePipelineModel GetDuplicatePipelineName(IExperimentAdapter experimentAdapter,
        PipelineDescriptor original, string renameDialogTitle = "Duplicate Pipeline")
    {
        var allPipelines = DocumentPipelines
                .GetDocumentPipelines(experimentAdapter.MainDocument)
                .Select(x => x.Name)
                .ToList();

        var duplicateName = PipelineNaming.CreateUniqueCopy(original.Name, allPipelines);

        var newPipeline = new RenamePipelineModel()
        {
            Title = renameDialogTitle,
            Name = duplicateName,
            Description = original.Description,
            PipelineNames = allPipelines
        };

        var newPipelineNameDialog = new RenamePipelineDialog { DataContext = newPipeline };
        if (BrowserUI.WindowManager.ShowDialog(newPipelineNameDialog) ?? false)
        {
            return newPipeline;
        }

        return null;
    }

    /// <summary>
    /// Reopens the entry by name after closing, so the first document pipeline with that name is
    /// opened, which need not be the same object as the one passed in. Marks it modified now;
    /// nothing happens when closing the experiment returns false.
    /// </summary>
    private static void OpenPipelineDescriptor(IExperimentAdapter experimentAdapter, PipelineDescriptor pipelineDescriptor)
    {
        if (experimentAdapter == null || pipelineDescriptor == null)
        {
            return;
        }

        if (experimentAdapter.CloseExperiment())
        {
            var pipeline = DocumentPipelines.GetDocumentPipelines(
                experimentAdapter.MainDocument).FirstOrDefault(pd => pd.Name == pipelineDescriptor.Name);
            experimentAdapter.OpenPipeline(pipeline);
            experimentAdapter.Experiment.Pipeline.Modified = DateTime.Now;
        }
    }
    
    /// <summary>
    /// Needs a viewer with a document that passes the analysis panel check, otherwise returns null
    /// at once. GetXml receives the existing pipeline's serialized text, or null when no pipeline
    /// has that name, and returns the XML to store. An existing entry is modified in place, and a
    /// missing one is added.
    /// </summary>
    public static PipelineDescriptor OpenTrainingPipeline(ViewerContext viewerContext, string pipelineName, Func<string, string> GetXml)
    {
        var createNew = true;
        var document = viewerContext?.getDocument();
        if (viewerContext == null || document == null)
        {
            return null;
        }

        if (!AnalysisActions.CanOpenAnalysisPanelInViewer(viewerContext, true))
        {
            return null;
        }

        PipelineDescriptor pipelineDescriptor = DocumentPipelines.GetDocumentPipelines(document).FirstOrDefault(pd => pd.Name == pipelineName);
        // The callback must handle null, which it receives when no pipeline of this name exists
        // yet.
        var xml = GetXml(pipelineDescriptor?.SerializedPipeline);

        if (pipelineDescriptor != null)
        {
            pipelineDescriptor.Modify(pipelineDescriptor.Name, xml);
            createNew = false;
        }
        else
        {
            pipelineDescriptor = DocumentPipelines.GetInstance(document).AddNewPipeline(pipelineName, xml, false);
        }
        // The analysis view panel is shown before the document's experiment adapter is looked up
        // and told to open the pipeline.
        BrowserUI.ViewerManager.ShowViewPanel(viewerContext, AnalysisViewPanelDescriptor.VIEWPANEL_ID);

        var experimentAdapter = PipelineService.GetExperimentAdapter(document);
        if (experimentAdapter != null)
        {
            experimentAdapter.OpenPipeline(pipelineDescriptor);
            if (createNew)
            {
                // Created is stamped only for a newly added pipeline; Modified below is stamped in
                // both cases.
                experimentAdapter.Experiment.Pipeline.Created = DateTime.Now;
            }

            experimentAdapter.Experiment.Pipeline.Modified = DateTime.Now;
        }

        return null;
    }

    /// <summary>
    /// Stored aggregation results are removed only when the pipeline list reports that the delete
    /// succeeded, so a refused delete keeps them.
    /// </summary>
    public static void DeletePipeline(PipelineDescriptor descriptor, Document document)
    {
        DocumentPipelines docDescr = DocumentPipelines.GetInstance(document);
        if (docDescr != null && docDescr.DeletePipeline(descriptor))
        {
            DeleteAggregationResults(descriptor, document);
        }
    }

    /// <summary>
    /// Finds the runs by the pipeline id formatted with the invariant culture and removes each one.
    /// The commands object is disposed by the using block even if a removal throws.
    /// </summary>
    public static void DeleteAggregationResults(PipelineDescriptor descriptor, Document document)
    {
        var aggregationFactory = document.GetObjectStoreFactory(false).GetAggregationStoreFactory();
        using (IAggregationStoreCommands commands = aggregationFactory.CreateCommands())
        {
            foreach (var run in commands.GetRuns(descriptor.PipelineId.ToString(System.Globalization.CultureInfo.InvariantCulture)))
            {
                commands.RemoveRun(run.Id);
            }
        }
    }
    /// <summary>
    /// Warns with a different text when the pipeline contains an aggregation operation. The second
    /// button is the default, so pressing Enter answers No. Returns true only on Yes; a null
    /// descriptor returns false without asking.
    /// </summary>
    public static bool UserConfirmationDeletePipeline(PipelineDescriptor descriptor)
    {
        if (descriptor == null)
        {
            return false;
        }

        var hasHCA = ConfigAggregateViewModelFactory.HasAggregationOperation(descriptor);
        var text = hasHCA ? ResourceStrings.HomeScreen_DeletePipelineWithHCAInfoText : ResourceStrings.HomeScreen_DeletePipelineInfoText;
        var result = System.Windows.Forms.MessageBox.Show(text, ResourceStrings.HomeScreen_DeletePipelineHeader, MessageBoxButtons.YesNo,
            MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);

        return result == DialogResult.Yes;
    }


}

/// <summary>
/// Acts only when the document's experiment adapter belongs to this same viewer context. It then
/// shows the analysis panel and brings its active preview control into view; the cast guards
/// against another panel type.
/// </summary>
internal class ShowAnalysisPreviewOperationAction : UIContributionInfo
{
    public ShowAnalysisPreviewOperationAction()
    {
        id = "analysisui.showPreviewOperation";
        label = "Analysis Preview Operation";
    }

    public override void Run(ViewerContext context, object userData)
    {
        if (context == null || context.getDocument() == null)
        {
            return;
        }

        var adapter = PipelineService.GetExperimentAdapter(context.getDocument());
        if (adapter == null || adapter.ExperimentViewerContext != context)
        {
            return;
        }

        var viewpanel = BrowserUI.ViewerManager.ShowViewPanel(context, AnalysisViewPanelDescriptor.VIEWPANEL_ID) as AnalysisViewPanel;
        viewpanel?.MakeActivePreviewControlVisible();
    }
}

/// <summary>
/// Registers the analysis command in the Analysis menu and the basic actions toolbar, with an icon
/// given at several resolutions.
/// </summary>
internal class ShowAnalysisUIAction : UIContributionInfo
{
    public ShowAnalysisUIAction()
    {
        id = AnalysisActions.ShowAnalysis;
        label = ResourceStrings.ShowAnalysisUIAction_Label;
        menubarPath = MenuEntryIds.Combine("Analysis", "_start");
        toolbarPath = "Actions:Basic";
        image = new MultiresolutionImage(Properties.Resources.analysis_icon_svg,
            Properties.Resources.Analysis16,
            Properties.Resources.Analysis24,
            Properties.Resources.Analysis32,
            Properties.Resources.Analysis48);
        tooltip = ResourceStrings.ShowAnalysisUIAction_Tooltip;
        sortLabel = "A";
    }

    public override void Run(ViewerContext context, object userData)
    {
        if (context == null || context.getDocument() == null)
        {
            return;
        }

        if (!AnalysisActions.CanOpenAnalysisPanelInViewer(context, true))
        {
            return;
        }

        // Usage is logged only after both checks pass, so refused attempts to open the panel are
        // not counted.
        ProductUsage.LogUseModule("analysis", "action");
        BrowserUI.ViewerManager.ShowViewPanel(context, AnalysisViewPanelDescriptor.VIEWPANEL_ID);
    }
}
