/*
 * Provides menu entries that start calnera Hub uploads. The WinForms overload adds an image item
 * with one sub-item per configured server, and the WPF overload adds a pipeline export item when a
 * pipeline is selected. Choosing a server checks the active document, shows the upload dialog, and
 * adds the metadata and objects sidecar paths. It then closes the document and schedules an
 * asynchronous upload job. When that job finishes, the file is reopened and a success or failure
 * message is shown.
 */
using System.Windows;
using System.Windows.Forms;

using Microsoft.Extensions.Logging;

namespace calnera.browser.galratra
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Windows.Controls;
    using System.Windows.Forms.Integration;

    using calnera.analysis.ui;
    using calnera.analysisui;
    using calnera.analysisui.actions;
    using calnera.analysisui.documents;
    using calnera.browser;
    using calnera.browser.jobs;
    using calnera.browser.menus;
    using calnera.visioncore;

    using BrowserControls;

    using JobResult = calnera.browser.jobs.JobResult;
    using MenuItem = System.Windows.Controls.MenuItem;
    using MessageBox = BrowserControls.MessageBox;
    using ToolStripMenuItem = System.Windows.Forms.ToolStripMenuItem;

    /// <summary>
    /// Each instance is fixed to one asset type, id and text. In the WinForms overload, the asset
    /// type decides whether anything is added.
    /// </summary>
    public class UploadDialogMenuEntry : IMenuToolbarEntry
    {
        #region Static Fields

        /// <summary>
        /// Id and text pairs for building the image and pipeline entries through the constructor.
        /// </summary>
        public const string UploadImageMenuId = "GalraTra.UploadImageMenuEntry";

        public const string UploadImageMenutext = "Save Image to calnera Hub";

        public const string UploadPipelineMenuId = "GalraTra.UploadPipelineMenuEntry";

        public const string UploadPipelineMenuText = "Export Pipeline to calnera Hub";

        private static readonly ILogger Logger = LogManager.GetLogger(typeof(UploadDialogMenuEntry));

        #endregion

        #region Constructors and Destructors

        public UploadDialogMenuEntry(AssetType assetType, string id, string menuItemText)
        {
            this.AssetType = assetType;
            this.Id = id;
            this.MenuItemText = menuItemText;
        }

        #endregion

        #region Public Properties

        public string Id { get; }

        public AssetType AssetType { get; }

        public string MenuItemText { get; }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Adds the image upload item to a WinForms menu. The item is added only for the Image
        /// asset type.
        /// </summary>
        public void FillMenubar(IMenuToolBar menubar, System.Windows.Forms.ToolStripItemCollection itemCollection)
        {
            ToolStripMenuItem uploadItem = null;
            // The document is read when the menu is built. It only decides whether the item is
            // usable; the click handlers read it again.
            Document activeDocument = BrowserUI.ViewerManager.getActiveViewerContext()?.getDocument();
            var show = false;
            if (this.AssetType == AssetType.Image)
            {
                if (activeDocument != null)
                {
                    show = true;
                }
            }
            else
            {
                return;
            }

            uploadItem = new ToolStripMenuItem(MenuItemText);

            var app = VisionApplication.Current.GetApplicationService<IGalraTraService>();
            // && binds before ||. With no service, the click opens the introduction dialog whether
            // or not a document is open. With a service but no servers, that happens only if a
            // document is open.
            if (app == null || !app.GetServers().Any() && show)
            {
                uploadItem.Click += (s, e) =>
                    {
                        var dialog = new WhatsGalraTraDialog();
                        BrowserUI.WindowManager.ShowDialog(dialog);
                    };
            }
            else if (!show)
            {
                // Servers exist but no document is open, so the item is shown but disabled.
                uploadItem.Enabled = false;
            }
            else
            {
                // Adds one sub-item per server, labelled with its alias, and each sub-item is
                // bound to that server's connector.
                foreach (var repository in app.GetServers())
                {
                    var clickHandler = this.CreateOpenUploadDialogEventHandler(repository);
                    var toolStripMenuItem = new ToolStripMenuItem($"{repository.Preferences.Alias}...", null, clickHandler);
                    uploadItem.DropDownItems.Add(toolStripMenuItem);
                }
            }

            itemCollection.Add(uploadItem);
        }

        
        /// <summary>
        /// Adds the pipeline export item to a WPF menu, and only when the current selection is a
        /// PipelineDescriptor.
        /// </summary>
        public void FillMenubar(IMenuToolBar menubar, System.Windows.Controls.ItemCollection itemCollection)
        {
            if (menubar.Selection is PipelineDescriptor pipelineDescriptor)
            {
                // This document is captured now and used later by the click handler, even if the
                // active viewer changes in between.
                var document = BrowserUI.ViewerManager.getActiveViewerContext()?.getDocument();

                var uploadItem = new MenuItem
                {
                    Header = MenuItemText
                };

                uploadItem.Click += (s, e) => UploadPipeline(document, pipelineDescriptor);

                var app = VisionApplication.Current.GetApplicationService<IGalraTraService>();
                var servers = app?.GetServers();
                // When app is null, the || stops before servers.Any() is called, so the null
                // servers value is never touched.
                if (app == null || !servers.Any())
                {
                    uploadItem.IsEnabled = false;
                }

                itemCollection.Add(uploadItem);
            }
        }
        #endregion

        #region Methods

        private void UploadPipeline(Document document, PipelineDescriptor pipelineDescriptor)
        {
            PipelineActions.Export(document, pipelineDescriptor, true);
        }

        /// <summary>
        /// Everything is resolved when the item is clicked, not when the menu is built.
        /// </summary>
        private System.EventHandler CreateOpenUploadDialogEventHandler(IGalraTraConnector repository)
        {
            return (sender, args) =>
                {
                    var viewerContext = BrowserUI.ViewerManager.getActiveViewerContext();
                    Document document = viewerContext?.getDocument();
                    Experiment experiment = PipelineService.GetExperimentAdapter(document)?.Experiment;
                    PipelineDescriptor pipelineDescriptor = experiment?.PipelineDescriptor;

                    string fileName = string.Empty;
                    string title = string.Empty;
                    string subtitle = string.Empty;

                    // The Pipeline type leaves at once. Other types continue with empty file name
                    // and title.
                    switch (this.AssetType)
                    {
                        case AssetType.Image:
                            if (document != null)
                            {
                                fileName = document.getFilePath();
                                // A path that cannot be parsed leaves the title empty instead of
                                // stopping the flow.
                                try
                                {
                                    title = Path.GetFileNameWithoutExtension(fileName);
                                }
                                catch
                                {
                                }
                            }

                            break;
                        case AssetType.Pipeline:
                            return;
                    }

                    // Checked after the switch, so an Image entry with no viewer still reaches
                    // this error box.
                    if (viewerContext == null)
                    {
                        MessageBox messageBox = new MessageBox("An error occured, cannot open the upload dialog.", string.Empty, "Error", null, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        BrowserUI.WindowManager.showDialog(messageBox);
                        Logger.Error("No ViewerContext present.");
                        return;
                    }

                    if (this.AssetType == AssetType.Image)
                    {
                        // An image whose experiment has a pipeline cannot be uploaded until that
                        // pipeline is closed.
                        if (pipelineDescriptor != null)
                        {
                            MessageBox messageBox = new MessageBox("Please close all open Pipelines before uploading the image.", string.Empty, "Close Analysis before upload", null, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                            BrowserUI.WindowManager.showDialog(messageBox);
                            return;
                        }

                        if (document.NeedsSaving)
                        {
                            MessageBox messageBox = new MessageBox("The Image must be saved before uploading. Do you want to proceed?", string.Empty, "Unsaved changes", null, System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Question);
                            messageBox.ButtonTextOK = "Save";
                            // OK runs the save command and continues to the dialog. Cancel stops
                            // without uploading.
                            if (BrowserUI.WindowManager.showDialog(messageBox) == System.Windows.Forms.DialogResult.OK)
                            {
                                Browser.ExecuteCommand(BrowserUI.CommandFactory.getSaveFileCommand(document));
                            }
                            else
                            {
                                return;
                            }
                        }
                    }

                    var uploadDialog = new UploadDialogWpf(this.AssetType, fileName, title, subtitle, repository);
                    ElementHost.EnableModelessKeyboardInterop(uploadDialog);
                    BrowserUI.WindowManager.ShowDialog(uploadDialog);

                    // A null DialogResult counts as not confirmed.
                    if ((uploadDialog.DialogResult ?? false) && this.AssetType == AssetType.Image)
                    {
                        // Get metadata location
                        string metaDataFile = document.ImageFormat.GetAuxiliaryFileName(document.getFilePath(), ".metadata");

                        // Get objects location
                        var objectFile = document.ImageFormat.GetAuxiliaryFileName(document.getFilePath(), ".objects");
                        // The "metadata" and "objects" keys name the sidecar files beside the
                        // image. Both paths are added whether or not those files exist.
                        uploadDialog.UploadInfo.AuxillaryFiles.Add("metadata", metaDataFile);
                        uploadDialog.UploadInfo.AuxillaryFiles.Add("objects", objectFile);
                        this.HandleImageUpload(repository, uploadDialog.UploadInfo);
                    }
                };
        }

        /// <summary>
        /// The upload job is scheduled only if the document was found and closed. Otherwise the
        /// call does nothing.
        /// </summary>
        private void HandleImageUpload(IGalraTraConnector connector, GalraTraUploadInfo info)
        {
            if (this.CloseDocument(info.FilePath))
            {
                var uploadJob = connector.GetImageUploadJob(info);
                uploadJob.JobFinished += this.ImageUploadFinished;
                Browser.JobManager.schedule(uploadJob, JobSchedulingFlags.ASYNCHRONOUS);
            }
        }

        private bool CloseDocument(string filePath)
        {
            // Close document, otherwise it could result in an error on overwriting the local file by the download
            var viewerContext = BrowserUI.ViewerManager.getViewers().Where(vi => vi.getViewerContext().getDocument().getFilePath() == filePath).FirstOrDefault()?.getViewerContext();
            Document document = viewerContext?.getDocument();
            if (document == null)
            {
                return false;
            }

            return BrowserUI.ViewerManager.CloseAllViewersForDocument(document);
        }

        private void ImageUploadFinished(calnera.browser.jobs.Job job)
        {
            // Dialogs and the reopen command run through BrowserUI.RunAsync, not directly on the
            // thread that raised JobFinished.
            BrowserUI.RunAsync(
                () =>
                    {
                        UploadJob uploadJob = job as UploadJob;
                        var filePath = uploadJob.UploadInfo.FilePath;
                        var fileName = System.IO.Path.GetFileName(filePath);
                        var documentRef = new DocumentReference();
                        // The file is reopened for every result, including failure and
                        // cancellation, as long as the path is not empty.
                        if (filePath != string.Empty)
                        {
                            Browser.ExecuteCommand(Browser.CommandFactory.getOpenFileCommand(filePath, documentRef));
                        }

                        switch (uploadJob.Result)
                        {
                            // None and Cancelled end quietly, without any dialog.
                            case JobResult.None:
                                return;
                            case JobResult.Cancelled:
                                return;
                            case JobResult.Failure:
                                var errorMessage = $"Could not upload Image {fileName}.";
                                // The job's ResultMessage is added to the text only when it is not
                                // null.
                                if (uploadJob.ResultMessage != null)
                                {
                                    errorMessage = $"Could not upload Image {fileName}. {uploadJob.ResultMessage}";
                                }

                                var errorMessageBox = new MessageBox("Upload failed", errorMessage, "Image upload failed", string.Empty, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                                BrowserUI.WindowManager.showDialog(errorMessageBox);
                                return;
                            case JobResult.Success:
                                var successMessageBox = new MessageBox("Upload finished", $"Image {fileName} has been uploaded successfully.", "Image upload finished", string.Empty, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                                BrowserUI.WindowManager.showDialog(successMessageBox);
                                return;
                        }
                    });
        }

        #endregion
    }
}
