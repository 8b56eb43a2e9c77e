/*
 * Uploads a set of local image files, each with an optional object file, into a newly created
 * cloud dataset and reports byte-level progress. The synchronous run entry blocks on an async
 * routine that first creates the dataset. It then processes entries two at a time: each image gets
 * a file reference and SAS URI before its blob upload, and its object file is then registered
 * against the image's file ID. Per-file states and error texts are written onto the shared
 * TempFileInfos entries. A nested adapter turns cumulative byte counts into increments on a shared
 * 64-bit monitor. After the uploads, the job polls the service until the uploaded files are
 * processed, then reports an error if any entry ended as failed.
 */
using AITrainings.ariviscloud;
using AITrainings.Resources;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
// using calnera.session.service;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace AITrainings
{
    /// <summary>
    /// A job to upload the dataset from the local cache to azure.
    /// </summary>
    class UploadDataSetsJob : Job
    {
        private readonly ICalneraCloudService m_cloudService;
        private readonly UploadToCloudSettings m_settings;
        /// <summary>
        /// Assigned once the dataset exists and read by every parallel upload lambda, so it has to
        /// be set before Parallel.ForEachAsync starts.
        /// </summary>
        private Guid m_dataSetID;

        public UploadDataSetsJob(ICalneraCloudService cloudService, UploadToCloudSettings settings)
        {
            m_settings = settings;
            m_cloudService = cloudService;

            Name = ResourceStrings.AITrainingsUploadDialog_UploadJob_JobDescription;
        }

        /// <summary>
        /// The link to the data set once it was successfully uploaded.
        /// </summary>
        public string? LinkToData { get; private set; }
        
        /// <summary>
        /// An error message in case the upload failed.
        /// </summary>
        public string? Error { get; private set; }
        
        /// <summary>
        /// The associated settings for this run.
        /// </summary>
        public UploadToCloudSettings Settings => m_settings;
        
        /// <summary>
        /// Information about the temporary files to be uploaded.
        /// </summary>
        public required IReadOnlyCollection<ImageSetUploadInfo> TempFileInfos { get; init; }

        /// <inheritdoc />
        public override JobResult run(IProgressMonitor monitor)
        {
            // The job contract is synchronous, so the calling thread blocks here until the whole
            // async upload and processing wait have finished.
            return RunAsync(monitor).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Returns ERROR when dataset creation or any file fails, CANCELED on cancellation, and
        /// FINISHED otherwise.
        /// </summary>
        private async Task<JobResult> RunAsync(IProgressMonitor monitor)
        {
            // we use 64 bit since the progress of the upload reports a long and full might not be sufficient
            var parallelMonitor = new ParallelProgressMonitor64(monitor);

            // Unknown sizes (-1) are clamped to 0 so the total matches what UploadEntryProgress
            // later reports; for example, image 1000 plus object 200, and a second image of -1
            // with no object, give 1200.
            var workTotal = TempFileInfos
                .Sum(i => Math.Max(0, i.ImageFile.FileSize) + Math.Max(0, i.ObjectFile?.FileSize ?? 0));

            parallelMonitor.BeginTask(
                ResourceStrings.AITrainingsUploadDialog_UploadJob_TaskDescription, 
                workTotal);

            var createDataSetRequest = new CreateDatasetRequest
            {
                Name = m_settings.DatasetName,
                TrainingType = m_settings.IsSemanticSegmentation
                    ? TrainingType.SemanticSegmentation
                    : TrainingType.InstanceSegmentation
            };

            DatasetResponse? createDataSetResponse = null;
            // Exceptions are swallowed, so a thrown failure and a null response both end in the
            // same "Failed to create dataset." error below.
            try
            {
                createDataSetResponse = await m_cloudService.CreateDatasetAsync(createDataSetRequest);
            }
            catch
            {
            }

            if (createDataSetResponse == null)
            {
                Error = "Failed to create dataset.";
                return JobResult.ERROR;
            }

            // Cancellation is checked only after the create call, so a cancelled job can leave a
            // created dataset behind.
            if (monitor.IsCanceled)
            {
                return JobResult.CANCELED;
            }

            LinkToData = createDataSetResponse.ViewerUrl;
            // DatasetId is preferred; Id is used only when DatasetId is empty, and an error
            // follows when both are empty.
            var dataSetId = createDataSetResponse.DatasetId != Guid.Empty ? createDataSetResponse.DatasetId : createDataSetResponse.Id;
            if (dataSetId == Guid.Empty)
            {
                // something bad happened. try again later
                Error = "Failed to create dataset.";
                return JobResult.ERROR;
            }

            m_dataSetID = dataSetId;

            // At most two entries upload at once. The token comes from the parallel monitor, so
            // cancelling it ends ForEachAsync with an OperationCanceledException that is handled
            // below.
            var parallelOptions = new ParallelOptions() { MaxDegreeOfParallelism = 2, CancellationToken = parallelMonitor.Token };

            try
            {
                // A concurrent collection is needed because both running lambdas may add IDs at
                // the same time.
                var uploadedFileIds = new ConcurrentBag<Guid>();

                await Parallel.ForEachAsync(TempFileInfos, parallelOptions, async (fileInfo, cancellationToken) =>
                {
                    var fileName = Path.GetFileName(fileInfo.ImageFile.Path);

                    var imageEntry = fileInfo.ImageFile;

                    var createDataSetFileRequest = new CreateDatasetFileRequest
                    {
                        DatasetId = m_dataSetID,
                        FileName = fileName
                    };

                    imageEntry.State = FileUploadState.CreatingFileReference;

                    SasTokenResponse? cziSasResponse = null;
                    try
                    {
                        cziSasResponse = await m_cloudService.AddFileToDatasetAsync(createDataSetFileRequest);
                    }
                    catch (Exception)
                    {
                    }

                    // Returning only ends this entry; other entries keep uploading, and the
                    // failure surfaces later through the state check after the wait.
                    if (cziSasResponse == null)
                    {
                        imageEntry.State = FileUploadState.Failed;
                        fileInfo.Error = "Creating file reference failed.";
                        return;
                    }

                    imageEntry.State = FileUploadState.UploadingFile;

                    var fullSasUri = GetFullSASUri(cziSasResponse);

                    var imageFileUploadTask = false;

                    // Each file gets its own adapter, so its bytes are tracked separately while
                    // all adapters feed the same shared monitor.
                    var imageProgress = new UploadEntryProgress(imageEntry, parallelMonitor);

                    try
                    {
                        imageFileUploadTask = await m_cloudService.UploadFileToAzureBlobAsync(
                            fullSasUri,
                            imageEntry.Path,
                            imageProgress,
                            cancellationToken);

                        // The file ID is recorded only when the upload succeeded, so the processing
                        // wait covers only files that were actually uploaded.
                        if (imageFileUploadTask)
                        {
                            uploadedFileIds.Add(cziSasResponse.FileId);
                        }
                    }
                    catch (Exception)
                    {
                    }

                    // Runs whether or not the upload succeeded, so the file's full size is counted
                    // against workTotal and the overall bar can still reach its end.
                    imageProgress.Finish();

                    if (!imageFileUploadTask)
                    {
                        imageEntry.State = FileUploadState.Failed;
                        fileInfo.Error = "Uploading image data failed.";
                        return;
                    }

                    imageEntry.State = FileUploadState.Completed;

                    var objectsEntry = fileInfo.ObjectFile;
                    // The object file is handled only when it exists and classes are configured;
                    // otherwise its state is left unchanged and it is not uploaded.
                    if (objectsEntry != null && m_settings.Classes != null)
                    {
                        // ReferencedImage ties the annotation to the image file ID returned above,
                        // so the image must be registered first.
                        var annotationFileRequest = new CreateDatasetAnnotationFileRequest
                        {
                            DatasetId = m_dataSetID,
                            FileName = Path.GetFileName(objectsEntry.Path),
                            ReferencedImage = cziSasResponse.FileId,
                            Class = m_settings.Classes[0].Item2, // for now only a single class is supported
                            Classes = m_settings.Classes.Select(x => x.Item2).ToArray()
                        };

                        SasTokenResponse? objSasResponse = null;

                        try
                        {
                            objSasResponse = await m_cloudService.AddAnnotationFileToDatasetAsync(annotationFileRequest);
                        }
                        catch (Exception)
                        {
                        }

                        if (objSasResponse == null)
                        {
                            objectsEntry.State = FileUploadState.Failed;
                            fileInfo.Error = "Creating object file reference failed.";
                            return;
                        }

                        objectsEntry.State = FileUploadState.UploadingFile;

                        var objSasTokenUri = GetFullSASUri(objSasResponse);

                        var objectFileBlobUpload = false;

                        var objectProgress = new UploadEntryProgress(objectsEntry, parallelMonitor);

                        try
                        {
                            objectFileBlobUpload = await m_cloudService.UploadFileToAzureBlobAsync(
                                objSasTokenUri,
                                objectsEntry.Path,
                                objectProgress,
                                cancellationToken);
                        }
                        catch (Exception)
                        {
                        }

                        // As with the image, the remaining bytes are booked even after a failed
                        // upload.
                        objectProgress.Finish();

                        if (!objectFileBlobUpload)
                        {
                            objectsEntry.State = FileUploadState.Failed;
                            fileInfo.Error = "Uploading object data failed.";
                            return;
                        }

                        objectsEntry.State = FileUploadState.Completed;
                    }
                });

                // Switches the outer monitor's labels because the byte-level upload phase has
                // ended and only the server-side wait remains.
                monitor.Task = ResourceStrings.AITrainingsUploadDialog_WaitForProcessing_TaskDescription;
                monitor.SubTask = ResourceStrings.AITrainingsUploadDialog_WaitForProcessing_SubTaskDescription;
                
                // Only IDs of successful image uploads are passed. Cancellation during polling
                // throws OperationCanceledException, which is caught below as CANCELED.
                await WaitForFiles(uploadedFileIds.ToArray(), monitor.Token);
            }
            catch (OperationCanceledException)
            {
                return JobResult.CANCELED;
            }
            
            // One failed image or object file marks the whole job as ERROR, even though the other
            // files stay uploaded.
            if (TempFileInfos.Any(info => info.ImageFile.State == FileUploadState.Failed || (info.ObjectFile != null && info.ObjectFile.State == FileUploadState.Failed)))
            {
                Error = "Failed to upload all files.";
                return JobResult.ERROR;
            }

            return JobResult.FINISHED;
        }

        private async Task WaitForFiles(Guid[] fileIds, CancellationToken token)
        {
            // Polls every 15 seconds with no upper limit, so the loop ends only when the service
            // reports the files as processed or the token is cancelled.
            while (true)
            {
                token.ThrowIfCancellationRequested();

                var processed = await m_cloudService.AreFilesProcessedAsync(fileIds, token);

                if (processed)
                {
                    break;
                }
                // Cancelling during the delay throws TaskCanceledException, which derives from
                // OperationCanceledException, so it takes the same path as
                // ThrowIfCancellationRequested.
                await Task.Delay(TimeSpan.FromSeconds(15), token);
            }
        }

        private static string GetFullSASUri(SasTokenResponse sasToken)
        {
            // The two parts are joined with no separator, so the result is exactly SasTokenUri
            // followed by SasToken.
            return sasToken.SasTokenUri + sasToken.SasToken;
        }

        /// <summary>
        /// Turns the cumulative byte counts reported by the blob upload into per-call increments
        /// for the shared monitor and into a 0..1 fraction on the entry.
        /// </summary>
        private class UploadEntryProgress : IProgress<long>
        {
            private readonly UploadEntry m_entry;
            private readonly ParallelProgressMonitor64 m_monitor;
            /// <summary>
            /// Snapshot of the entry's size in bytes; values of zero or less switch off all
            /// reporting, matching the clamp used for workTotal.
            /// </summary>
            private readonly long m_totalBytes;

            private long m_totalBytesUploaded;
            /// <summary>
            /// Tracks how much has already been passed to the monitor, so each call reports only
            /// the difference.
            /// </summary>
            private long m_totalBytesReported;

            public UploadEntryProgress(UploadEntry entry, ParallelProgressMonitor64 monitor)
            {
                m_entry = entry;
                m_monitor = monitor;
                m_totalBytes = entry.FileSize;
            }

            public void Report(long bytesUploaded)
            {
                // A file of unknown or zero size adds nothing to workTotal, so it must not report
                // work either.
                if (m_totalBytes <= 0)
                {
                    return;
                }
                
                // Clamped to the file size. For a 1000-byte file, reports of 400 and then 1200
                // give progress 0.4 with delta 400, then 1.0 with delta 600.
                m_totalBytesUploaded = Math.Min(bytesUploaded, m_totalBytes);
                m_entry.Progress = (double) m_totalBytesUploaded / m_totalBytes;

                var delta = m_totalBytesUploaded - m_totalBytesReported;
                m_monitor.Worked(delta);
                m_totalBytesReported = m_totalBytesUploaded;
            }

            public void Finish()
            {
                if (m_totalBytes <= 0)
                {
                    return;
                }

                // Books whatever has not yet been reported. After 400 of 1000 bytes this adds 600,
                // and a second call adds 0. Progress on the entry is not changed here.
                var delta = m_totalBytes - m_totalBytesReported;
                m_monitor.Worked(delta);
                m_totalBytesReported += delta;
            }
        }
    }
}
