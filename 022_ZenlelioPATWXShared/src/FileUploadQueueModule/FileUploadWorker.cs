/*
 * Runs a background loop that uploads queued jobs one at a time through a virtual thing. Each pass
 * takes the next job and drops expired or retry-exhausted jobs with failure post steps. It then
 * sends the file and blocks on a ManualResetEvent until ResultHandler signals an outcome or
 * UploadTimeout passes; on timeout it invokes a remote cancel service. ResultHandler runs when the
 * thing raises FileTransferStateChanged and shares job, currentJobId, _canceledTransferId and the
 * event with the loop. The loop ends when the queue is empty or the thing is unbound, and
 * TryStartWorker must then be called again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using com.quararex.communications.client;
using com.quararex.communications.client.things.filetransfer;
using com.quararex.relationships;
using com.quararex.types.collections;
using com.quararex.types.primitives;
using NLog;
using Zenlelio.PA.TWX.Shared.Domain.ZDTModels;
using Zenlelio.PA.TWX.Shared.Extensions;
using Zenlelio.PA.TWX.Shared.Helpers;
using Zenlelio.PA.TWX.Shared.Modules;

namespace Zenlelio.PA.TWX.Shared.FileUploadQueueModule
{
    public class FileUploadWorker : IFileUploadWorker
    {
        private ITwxVirtualThing _uploadThing;
        private static readonly ILogger Log = LogManager.GetLogger("FileUploadWorker");
        private readonly IPostProcessor _postProcessor;
        private readonly IQuararexHelper _quararexHelper;
        private readonly IFileUploadQueue _queue;
        /// <summary>
        /// Job being uploaded; ResultHandler ignores events while this is null.
        /// </summary>
        private ICensoredJob job;
        /// <summary>
        /// Transfer id returned by SendFile; ResultHandler acts only on events carrying exactly
        /// this id.
        /// </summary>
        private string currentJobId;
        /// <summary>
        /// Id of a transfer this worker cancelled after a timeout, so that its CANCELED event is
        /// not treated as a remote cancel, which would run post steps and remove the job.
        /// </summary>
        private string _canceledTransferId;
        /// <summary>
        /// Reset before each send and set by ResultHandler once the outcome is known, which
        /// releases the loop's wait before the timeout.
        /// </summary>
        private ManualResetEvent mre = new ManualResetEvent(false);
        /// <summary>
        /// Lock object guarding _running so that only one loop runs at a time.
        /// </summary>
        private object _workerLog = new object();
        private string _queueDirectoryName = "QueueDirectory";
        private bool _running;

        public FileUploadWorker(IPostProcessor postProcessor, IFileUploadQueue queue, IQuararexHelper quararexHelper)
        {
            _postProcessor = postProcessor;
            _queue = queue;
            _quararexHelper = quararexHelper;
            Log.Debug("created FileUploadWorker but no thing for upload usage is set yet. Worker starts once thing is set.");
        }

        public FileUploadWorker(IPostProcessor postProcessor, IFileUploadQueue queue, IQuararexHelper quararexHelper, ITwxVirtualThing twxVirtualThing) :this(postProcessor, queue, quararexHelper)
        {
            SetUploadThing(twxVirtualThing);
        }

        public void SetUploadThing(ITwxVirtualThing twxVirtualThing)
        {
            _uploadThing = twxVirtualThing;

            try
            {
                _uploadThing.AddVirtualDirectory(_queueDirectoryName, _queue.GetQueueDirectory());
            }
            // AddVirtualDirectory throws if directory name is already mapped. So we just display the warning and continue. 
            // ArgumentExceptions shouldn't be catched at the main level unless we are sure that they are expected to be thrown.
            // Otherwise it indicates developer errors like to unsufficeient validation.
            catch(ArgumentException e)
            {
                Log.Warn(e, "tried to AddVirtualDirectory " + _queueDirectoryName + " multiple times");
            }

            Log.Debug("Set virtual thing of FileUploadWorker.");

            TryStartWorker();
        }

        /// <summary>
        /// Throws when no thing is set. Because _running is checked and set under the lock, only
        /// one caller starts the loop; the loop runs on the thread pool while this method returns.
        /// </summary>
        public void TryStartWorker()
        {
            if (this._uploadThing == null)
            {
                Log.Warn("Tried to Start FileUploadQueue but no thing for Upload is set.");
                throw new Exception("Tried to Start FileUploadQueue but no thing for Upload is set.");
            }

            lock (_workerLog)
            {
                if (_running)
                    return;

                _running = true;
            }

            Task.Run(new Action(StartWorker));
        }

        /// <summary>
        /// VALIDATED with IsComplete runs success post steps, removes the job and releases the
        /// loop; a CANCELED event that this worker did not cause does the same with success true.
        /// ERROR only releases the loop and leaves the job queued for a retry. Any other state is
        /// logged, and the loop keeps waiting until the timeout.
        /// </summary>
        private void ResultHandler(object sender, FileTransferEventArgs e)
        {
            if (!e.TransferId.Equals(currentJobId) || job == null)
                return;

            if (e.IsComplete && e.State.Equals("VALIDATED"))
            {
                Log.Trace("Finished file transfer: " + job.FilePath);
                _postProcessor.Process(job,true);
                _queue.RemoveJob(job);
                mre.Set();
            }
            else if (e.State.Equals("CANCELED") && !e.TransferId.Equals(_canceledTransferId))
            {
                Log.Warn($"File transfer: {job.FilePath} was canceled remotely. Aborting retries.");
                _postProcessor.Process(job,true);
                _queue.RemoveJob(job);
                mre.Set();
            }
            else if (e.State.Equals("ERROR"))
            {
                Log.Warn($"File transfer: {job.FilePath} had an error. Retrycount: {job.RetryCount}");
                mre.Set();
            }
            else
            {
                Log.Warn("File transfer: " + e.TransferId + " is in an unknown state: " + e.State + ".");
            }
        }

        private void StartWorker()
        {
            try
            {
            _uploadThing.FileTransferStateChanged += ResultHandler;
            Log.Debug("Queue started");
            job = _queue.GetNextJob();
            while (job != null)
            {
                // Invalid jobs get failure post steps and are removed without an upload attempt.
                if (!JobIsValid(job))
                {
                    _postProcessor.Process(job,false);
                    _queue.RemoveJob(job);
                    job = _queue.GetNextJob();
                    continue;
                }

                Log.Trace("Upload Job starting");

                // Breaking here leaves the current job queued, and GetNextJob has already spent
                // one of its retries.
                if (!_uploadThing.isBound())
                {
                    Log.Info("Stopping queue due to unbound thing");
                    break;
                }

                Log.Trace("Trying to transfer file: " + job.FilePath);

                try
                {
                    mre.Reset();

                    // Each mapped local path (Value) is replaced with its virtual directory name
                    // (Key). Example: with QueueDirectory mapped to C:\q, the file C:\q\a.log is
                    // sent from source path QueueDirectory as file a.log.
                    string sourcePath = Path.GetDirectoryName(job.FilePath);

                    var virtualDirs = _uploadThing.ListVirtualDirs();
                    foreach (var virtualDir in virtualDirs)
                    {
                        sourcePath = sourcePath.Replace(virtualDir.Value, virtualDir.Key);
                    }

                    var targetInformation = GetFileTarget(job);

                    // Convert.ToUInt32 rounds the milliseconds and throws OverflowException for a
                    // negative or too large timeout; the catch below logs that exception.
                    currentJobId = _uploadThing.SendFile(
                        sourcePath,
                        Path.GetFileName(job.FilePath),
                        targetInformation.TargetRepository,
                        targetInformation.TargetPath,
                        targetInformation.TargetFile,
                        Convert.ToUInt32(job.UploadTimeout.TotalMilliseconds), true);

                    // waiting for response to update queue with transfer result
                    if (!mre.WaitOne(job.UploadTimeout))
                    {
                        Log.Warn("reached timeout for file transfer " + currentJobId + " canceling transfer");
                        _canceledTransferId = currentJobId;
                        CancelCurrentTransfer();
                    }
                }
                catch (Exception e)
                {
                    // Per-job failures are only logged; the next GetNextJob spends another retry
                    // on the same head job.
                    Log.Error(e, "Failed to transfer file: {Message}", e.Message);
                }

                job = _queue.GetNextJob();
            }
            }
            catch (Exception ex)
            {
                // Failures outside the per-job try, such as from the queue or from post steps, end
                // the loop; the finally still unsubscribes and clears _running.
                Log.Error(ex, "Queue worker stopped unexpectedly: {Message}", ex.Message);
            }
            finally
            {
            _uploadThing.FileTransferStateChanged -= ResultHandler;
            lock (_workerLog)
            {
                _running = false;
            }
            }

            Log.Debug("Queue finished");
        }

        private void CancelCurrentTransfer()
        {
            // Calls the CancelFileTransferForThing service with the current transfer id and a
            // 10000 ms timeout; a failure is only logged, so the loop continues either way.
            ValueCollection vcParams = new ValueCollection();
            vcParams.Add("transferId", new StringPrimitive(currentJobId));

            try
            {
                _uploadThing.getClient().
                    invokeService(RelationshipTypes.QuararexEntityTypes.Things,
                        DirtyHacks.NameForIdentifier,
                        "CancelFileTransferForThing",
                        vcParams,
                        (int)TimeSpan.FromSeconds(10).TotalMilliseconds);
            }
            catch (Exception e)
            {
                Log.Error(e, "failed to cancel filetransfer " + currentJobId);
            }
        }

        /// <summary>
        /// A job stays valid while RetryCount is above zero and DateTime.Now has not passed
        /// ValidUntil.
        /// </summary>
        private bool JobIsValid(ICensoredJob censoredJob)
        {
            // if retry count > 0 we want to continue with the retries to make sure the job is processed 
            if (job.RetryCount > 0)
            {
                return DateTime.Now.CompareTo(job.ValidUntil) <= 0;
            }
            return false;
        }

        /// <summary>
        /// Splits TargetFilePath into file name and directory, and asks the helper for the
        /// repository id. Example: logs\x\a.zip gives a.zip and logs\x. Any failure is logged and
        /// rethrown as a plain Exception that does not carry the original as its inner exception.
        /// </summary>
        private FileTarget GetFileTarget(ICensoredJob job)
        {
            try
            {
                string targetFile = Path.GetFileName(job.TargetFilePath);
                string targetPath = Path.GetDirectoryName(job.TargetFilePath);
                return new FileTarget(targetFile, targetPath,
                    _quararexHelper.GetLogFileRepositoryIdentifier(_uploadThing, DirtyHacks.NameForIdentifier));
            }
            catch (Exception exc)
            {
                Log.Error(exc, "Error invoking GetFileTarget for ThingName: {NameForIdentifier} - Error: {Message}", _uploadThing.getName(), exc.Message);
                throw new Exception("Error invoking GetFileTarget for ThingName");
            }
        }
    }
}
