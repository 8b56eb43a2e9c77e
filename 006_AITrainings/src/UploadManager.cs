/*
 * Drives an upload of training data to the cloud, from the dialog to the finished jobs.
 * ShowUploadDialog shows the dialog and turns its choices into UploadToCloudSettings.
 * UploadCZICopies then schedules a background job that copies the data to temporary files. When
 * that job succeeds, its finish handler schedules the upload job with the same settings and temp
 * files. A usage log entry and the temp file list are held in fields from the dialog until the
 * last finish handler, and CleanUp disposes the entry and deletes the files after each outcome.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using AITrainings.ariviscloud;
using calnera.browser;
using calnera.browser.jobs;
using Microsoft.Extensions.DependencyInjection;
using BrowserControls;

using WinForms = System.Windows.Forms;
using Vision.ProductUsage;
using AITrainings.Resources;

namespace AITrainings
{
    public class UploadManager
    {
        private readonly ICalneraCloudService m_service;
        private readonly IJobManager m_jobManager;
        private IReadOnlyCollection<ImageSetUploadInfo> m_tempFileInfos;
        private UsageLogEntry m_logEntry;

        /// <summary>
        /// When false, no message boxes or success window appear, but outcomes are still written to
        /// the log entry.
        /// </summary>
        public bool ShowUIFeedback { get; init; } = true;

        internal UploadManager(ICalneraCloudService calneraCloudService, IJobManager jobManager)
        {
            m_service = calneraCloudService;
            m_jobManager = jobManager;
        }

        /// <summary>
        /// Resolves the cloud service and the job manager from the running browser application.
        /// </summary>
        public UploadManager() : this(calnera.Browser.GetApplicationService<ICalneraCloudService>(), calnera.Browser.JobManager) { }

        public void ShowUploadDialog(Document document, UploadDialogDisplayOptions displayOptions)
        {
            // Class names are checked before any dialog is shown.
            NameValidation.EnsureValidUniqueClassName(displayOptions.Classes);

            var dialogViewModel = new UploadDLDataToCloudViewModel(displayOptions, m_service);
            var dialog = new UploadDLDataToCloudDialog
            {
                DataContext = dialogViewModel
            };

            // A cancelled or closed dialog ends here, with no log entry and no job.
            if (dialog.ShowDialog(true) != true)
                return;

            m_logEntry = UploadDLDataPALogging.CreateLogEntry(dialogViewModel);
            ExecuteUpload(document, dialogViewModel);
        }

        private void ExecuteUpload(Document document, UploadDLDataToCloudViewModel dialogViewModel)
        {
            // Selection mode applies in custom mode, or in single-image-set mode when there are no
            // objects; e.g. single-image-set mode with objects still uploads by annotation.
            var singleImageSetMode = dialogViewModel.IsCustomModeSelected || (dialogViewModel.SingleImageSetModeActive && dialogViewModel.TrainingHasObjects == false);

            // Selection mode sends the ids of the selected sets; annotated mode sends the ids of
            // every set with objects, whatever is selected.
            string[] imageSets = singleImageSetMode
                ? dialogViewModel.AvailableImageSets.Where(x => x.IsSelected).Select(x => x.Id).ToArray()
                : dialogViewModel.AvailableImageSets.Where(x => x.IsAnnotated).Select(x => x.Id).ToArray();

            // Cropping and skipping empty planes and timepoints are passed only in annotated mode
            // and are false otherwise, whatever the checkboxes show; one checkbox drives both skip
            // settings.
            bool annotatedMode = !singleImageSetMode;

            var settings = new UploadToCloudSettings()
            {
                Document = document,
                ImageSets = imageSets,
                IncludeObjects = dialogViewModel.IncludeObjectsOfClasses,
                CropXandY = annotatedMode && dialogViewModel.CropInXAndY,
                SkipEmptyPlanes = annotatedMode && dialogViewModel.SkipEmptyAreas,
                SkipEmptyTimePoints = annotatedMode && dialogViewModel.SkipEmptyAreas,
                Channels = dialogViewModel.Options.ChannelIds,
                Classes = dialogViewModel.Options.Classes,
                DatasetName = dialogViewModel.DataSetName,
                IsSemanticSegmentation = dialogViewModel.Options.IsSemanticSegmentation
            };

            UploadCZICopies(settings);
        }

        internal void UploadCZICopies(UploadToCloudSettings settings)
        {
            // The copy runs as a background job, and the flow continues in OnDuplicateJobFinished.
            var duplicateJob = new DuplicateDataSetJob(settings);
            duplicateJob.JobFinished += OnDuplicateJobFinished;
            m_jobManager.schedule(duplicateJob, JobSchedulingFlags.BackgroundJob);
        }

        private void OnDuplicateJobFinished(Job job)
        {
            // For any other job type, the log entry and any temp files are released.
            if (job is not DuplicateDataSetJob duplicateJob)
            {
                CleanUp();
                return;
            }

            // Stored before the result is checked, so CleanUp on every path below can delete
            // whatever copies were made.
            m_tempFileInfos = duplicateJob.TempFileInfos;
            switch (job.Result)
            {
                case JobResult.Success:
                    // The upload job reuses the copied temp files and is scheduled without the
                    // background flag.
                    var uploadJob = new UploadDataSetsJob(m_service, duplicateJob.Settings)
                    {
                        TempFileInfos = m_tempFileInfos
                    };
                    uploadJob.JobFinished += OnUploadJobFinished;

                    m_jobManager.schedule(uploadJob);
                    break;
                case JobResult.Error:
                    UploadDLDataPALogging.SetUploadState(m_logEntry, UploadDLDataPALogging.UploadState.CreateDataFailed);
                    CleanUp();

                    if (ShowUIFeedback)
                    {
                        // The error dialog is built and shown through RunUI rather than directly
                        // in the handler.
                        calnera.BrowserUI.RunUI(() =>
                        {
                            var errorMessage = new BrowserControls.MessageBox(ResourceStrings.AITrainingsUploadDialog_CopyingFailed_Title, string.Format(ResourceStrings.AITrainingsUploadDialog_CopyingFailed_Message, duplicateJob.Settings.DatasetName), ResourceStrings.AITrainingsUploadDialog_CopyingFailed_Caption, "", WinForms.MessageBoxButtons.OK, WinForms.MessageBoxIcon.Hand);
                            calnera.BrowserUI.WindowManager.showDialog(errorMessage);
                        });
                    }
                    break;
                case JobResult.Cancelled:
                    UploadDLDataPALogging.SetUploadState(m_logEntry, UploadDLDataPALogging.UploadState.Canceled);
                    CleanUp();
                    break;
                default:
                    CleanUp();
                    break;
            }
        }

        private void OnUploadJobFinished(Job job)
        {
            if (job is not UploadDataSetsJob uploadJob)
            {
                CleanUp();
                return;
            }

            switch (job.Result)
            {
                case JobResult.Success:
                    UploadDLDataPALogging.SetUploadState(m_logEntry, UploadDLDataPALogging.UploadState.Succeeded);

                    if (ShowUIFeedback)
                    {
                        calnera.BrowserUI.RunUI(() =>
                        {
                            // A missing link becomes an empty string, so the OK button then opens
                            // nothing.
                            var successMessage = new UploadSucceededMessage
                            {
                                DataContext = new UploadSucceededMessageViewModel
                                {
                                    DatasetName = uploadJob.Settings.DatasetName,
                                    DatasetURI = uploadJob.LinkToData ?? string.Empty
                                }
                            };
                            successMessage.ShowDialog(true);
                        });
                    }
                    break;
                case JobResult.Error:
                    UploadDLDataPALogging.SetUploadState(m_logEntry, UploadDLDataPALogging.UploadState.UploadDataFailed);

                    if (ShowUIFeedback)
                    {
                        calnera.BrowserUI.RunUI(() =>
                        {
                            // The job's error text is appended after the formatted message.
                            var errorMessage = new BrowserControls.MessageBox(ResourceStrings.AITrainingsUploadDialog_UploadFailed_Caption, string.Format(ResourceStrings.AITrainingsUploadDialog_UploadFailed_Message, uploadJob.Settings.DatasetName) + " " + uploadJob.Error, ResourceStrings.AITrainingsUploadDialog_UploadFailed_Caption, "", WinForms.MessageBoxButtons.OK, WinForms.MessageBoxIcon.Hand);
                            calnera.BrowserUI.WindowManager.showDialog(errorMessage);
                        });
                    }
                    break;
                case JobResult.Cancelled:
                    UploadDLDataPALogging.SetUploadState(m_logEntry, UploadDLDataPALogging.UploadState.Canceled);
                    break;
                default:
                    break;
            }
            // Runs after every result, so the temp copies are also deleted after a successful
            // upload.
            CleanUp();
        }

        /// <summary>
        /// Disposes and clears the log entry, so a second call leaves it alone, then deletes each
        /// temp image file and its object file if there is one. Failures are ignored per entry: if
        /// the image file cannot be deleted, that entry's object file is skipped, but later entries
        /// are still tried.
        /// </summary>
        private void CleanUp()
        {
            m_logEntry?.Dispose();
            m_logEntry = null;

            if (m_tempFileInfos is not null)
            {
                foreach (var info in m_tempFileInfos)
                {
                    try
                    {
                        File.Delete(info.ImageFile.Path);
                        if (info.ObjectFile is not null)
                        {
                            File.Delete(info.ObjectFile.Path);
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }
    }
}
