/*
 * Runs the image export dialog for a set of file formats and, on confirmation, schedules the
 * export as a job. run builds ExportSettings from the current stack's scope bounds and lets
 * RestoreLastUsedSettings overwrite the format and RGB flag from preferences. It then hands the
 * settings to the dialog's view model, which edits the same object. After a positive dialog
 * result, the choices are saved through StoreSettings and an ExportJob is scheduled modally, with
 * HandleOverwriteRequest passed along as the overwrite callback. Subclasses can override the two
 * settings hooks to use their own preferences node.
 */
using static calnera.Browser;
using calnera.browser.jobs;
using calnera.browser.preferences;
using static calnera.BrowserUI;

using calnera.ImageAbstraction;

using calnera.ImageExport;

using BrowserControls;

using Microsoft.Extensions.Logging;

using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Forms;

namespace calnera.browser.GenericExporter
{
    /// <summary>
    /// Exporter implementation for all file formats that could be exported from the main image window.
    /// </summary>
    internal class GenericExporter : Exporter
    {
        private const string NODE_NAME = "Export.Images";

        private const string KEY_AS_RGB = "as-rgb";
        private const string KEY_FORMAT = "export-format";
        private const string KEY_FOLDER = "last-folder";

        public FileFormat[] FileFormats
        {
            get;
            set;
        }

        public int ContextHelpId
        {
            get;
            set;
        }

        public override void run(ViewerContext viewerContext)
        {
            // Without a document or a stack view model there is nothing to export, so the method
            // returns silently.
            if (viewerContext == null || viewerContext.getDocument() == null)
            {
                return;
            }

            var stackViewModel = viewerContext.getStackViewModel();

            if(stackViewModel == null)
            {
                return;
            }

            try
            {
                var dialog = new ExporterWindow();
                dialog.Title = Label;
                dialog.ContextHelpId = ContextHelpId;

                var imageScope = stackViewModel.getScope();

                var exportSettings = new ExportSettings
                    {
                        Document = stackViewModel.getDocument(),
                        ImageId = imageScope.Id,
                        SourceRegion = new Region
                            {
                                X1 = imageScope.Bounds.X,
                                X2 = imageScope.Bounds.MaxX,
                                Y1 = imageScope.Bounds.Y,
                                Y2 = imageScope.Bounds.MaxY,
                                Z1 = imageScope.Bounds.Z,
                                Z2 = imageScope.Bounds.MaxZ,
                                T1 = imageScope.Bounds.T,
                                T2 = imageScope.Bounds.MaxT
                            },
                        OverwriteCallback = HandleOverwriteRequest,
                        FileFormat = FileFormats.FirstOrDefault()
                    };

                RestoreLastUsedSettings(exportSettings, out var lastUsedFolder);

                var viewModel = (ExporterWindowViewModel)dialog.DataContext;
                // Order matters: the FileFormats setter resets the selection to the first format,
                // and the ExportSettings setter then applies the settings' format.
                viewModel.FileFormats = FileFormats;
                viewModel.ExportSettings = exportSettings;

                if (lastUsedFolder != null)
                {
                    // Offers the last export folder as the only recent folder.
                    viewModel.TargetFileInfo.RecentFolders = new[] { lastUsedFolder };
                }
                else
                {
                    viewModel.TargetFileInfo.RecentFolders = null;
                }

                viewModel.TargetFileInfo.SameFolder = true;
                // Proposes the document's file name with its extension replaced by that of the
                // selected format.
                viewModel.TargetFileInfo.FileName = Path.ChangeExtension(exportSettings.Document.getFileName(), "." + viewModel.SelectedFileFormat.Extension);

                if (WindowManager.ShowDialog(dialog) == true)
                {
                    StoreSettings(exportSettings);

                    // The dialog left the full region for this mode, so T and Z are narrowed here
                    // to the tick and plane shown now; for example, tick 4 and plane 7 give T1 =
                    // T2 = 4 and Z1 = Z2 = 7.
                    if (viewModel.RegionMode == ExportRegionMode.CurrentPlane)
                    {
                        exportSettings.SourceRegion.T1 = exportSettings.SourceRegion.T2 = (int)stackViewModel.getTick();
                        exportSettings.SourceRegion.Z1 = exportSettings.SourceRegion.Z2 = (int)stackViewModel.getPlane();
                    }

                    var exportJob = new ExportJob(exportSettings);

                    exportJob.Name = "Export File";
                    exportJob.ErrorHandler = new DialogErrorHandler(false);

                    JobManager.schedule(exportJob, JobSchedulingFlags.ShowModally);
                }
            }
            catch (Exception ex)
            {
                // Any failure while building or showing the dialog or scheduling the job is
                // logged, not rethrown.
                Log4NetCompatibility.Error(LogManager.GetLogger(typeof(GenericExporter)), "Error while using exporter window", ex);
            }
        }

        private OverwriteOptions HandleOverwriteRequest(string fileName)
        {
            var box = new BrowserControls.MessageBox()
            {
                Text = "Export File",
                MessageBoxButtons = MessageBoxButtons.YesNo,
                ButtonTextYes = "&Overwrite file",
                ButtonTextNo = "&Skip file",
                CheckBoxText = "Do this for &all conflicts",
                ShowCheckBox = true,
                MainInstruction = "There is already a file with the same name",
                Message = fileName
            };

            // Yes maps to overwrite and any other answer to skip; the checkbox turns either one
            // into its apply-to-all variant.
            if (WindowManager.showDialog(box) == DialogResult.Yes)
            {
                return box.CheckBoxChecked ? OverwriteOptions.OverwriteAll : OverwriteOptions.Overwrite;
            }

            return box.CheckBoxChecked ? OverwriteOptions.SkipAll : OverwriteOptions.Skip;
        }

        /// <summary>
        /// Stores settings for restoring them at next start of this exporter.
        /// </summary>
        protected virtual void StoreSettings(ExportSettings exportSettings)
        {
            IPreferencesNode node = PreferencesService.getPreferencesRootNode(NODE_NAME);

            // Only the folder of the target file is kept, and it comes back as the recent folder
            // on the next run.
            node.setString(KEY_FOLDER, Path.GetDirectoryName(exportSettings.TargetFileName));
            node.setString(KEY_FORMAT, exportSettings.FileFormat.Id);
            node.setBoolean(KEY_AS_RGB, exportSettings.AsRgb);
        }

        /// <summary>
        /// Restores settings which were store at last run of this exporter.
        /// </summary>
        protected virtual void RestoreLastUsedSettings(ExportSettings settings, out string lastUsedFolder)
        {
            IPreferencesNode node = PreferencesService.getPreferencesRootNode(NODE_NAME);

            // Missing keys fall back to no RGB, no format change and no folder.
            settings.AsRgb = node.getBoolean(KEY_AS_RGB, false);

            var formatId = node.getString(KEY_FORMAT, null);
            if (!string.IsNullOrEmpty(formatId))
            {
                // An unknown id yields null, which the view model replaces with its current
                // selection.
                settings.FileFormat = FileFormats.FirstOrDefault(f => f.Id == formatId);
            }

            lastUsedFolder = node.getString(KEY_FOLDER, null);
        }
    }
}
