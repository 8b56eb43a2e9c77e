/*
 * Keeps a bounded, persisted queue of upload jobs for producers and the upload worker. QueueFile
 * and GetNextJob change the queue under one lock and then save all jobs through the persistence
 * manager; the string constructor points that manager at fileupload_jobs.json in the storage
 * directory. Duplicates by application id and target path are refused, and a full queue throws.
 * GetNextJob spends one retry each time it hands out the head job and drops heads that have none
 * left. The limit comes from settings.json, and the storage directory is created at construction
 * if absent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NLog;
using Zenlelio.PA.TWX.Shared.Domain.ZDTModels;

namespace Zenlelio.PA.TWX.Shared.FileUploadQueueModule
{
    public class FileUploadQueue : IFileUploadQueue
    {
        private static readonly ILogger Log = LogManager.GetLogger("FileUploadQueue");
        /// <summary>
        /// Default storage directory under the machine-wide application data folder; the
        /// parameterless constructor reads it at construction time.
        /// </summary>
        internal static string DefaultStorageFilePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "CalraLin", "Predictive Service Agent",
            "ZenlelioLogs");

        private IApplicationQueue<ICensoredJob> _applicationQueues;
        private IJobPersistenceManager<ICensoredJob> _persistenceManager;
        internal const string JobPersistenceFileName = "fileupload_jobs.json";

        public int MaxAllowedEntriesInQueue { get; internal set; }

        public FileUploadQueue() : this(DefaultStorageFilePath)
        {
        }

        /// <summary>
        /// This initializer runs before every constructor body, so the injected-dependency
        /// constructor keeps DefaultStorageFilePath for directory creation, GetQueueDirectory and
        /// cleaning.
        /// </summary>
        private string StorageFilePath = DefaultStorageFilePath;

        // we use locking to protect the queueing and dequeuing operation
        private readonly object queueLock = new object();

        public FileUploadQueue(IJobPersistenceManager<ICensoredJob> persistenceManager, IApplicationQueue<ICensoredJob> applicationQueues)
        {
            Initialize(persistenceManager, applicationQueues);
        }

        public FileUploadQueue(string storageFilePath)
        {
            StorageFilePath = storageFilePath;
            var persistenceManager = new JobPersistenceManager<ICensoredJob>(Path.Combine(StorageFilePath, JobPersistenceFileName));
            var applicationQueues = new ApplicationQueue<ICensoredJob>(persistenceManager);
            Initialize(persistenceManager, applicationQueues);
        }

        private void Initialize(IJobPersistenceManager<ICensoredJob> persistenceManager, IApplicationQueue<ICensoredJob> applicationQueues)
        {
            _persistenceManager = persistenceManager;
            _applicationQueues = applicationQueues;

            AppSettings appSettings = new AppSettingsIO().ReadAppSettings("settings.json");
            MaxAllowedEntriesInQueue = appSettings.MaxAllowedEntriesInQueue;

            // A failure to create the directory surfaces from the constructor as
            // SafeModeException.
            CreateDirectoryIfNotExists();
        }

        #region Public methods
        /// <summary>
        /// With room left and no queued job for the same application id and target path, the job is
        /// enqueued and all jobs are saved; a duplicate is only logged. Example: a limit of 100
        /// with 100 jobs queued gives CapacityLeft 0, so the job is refused with
        /// QueueSizeExeededException.
        /// </summary>
        public void QueueFile(ICensoredJob uploadJob)
        {
            lock (queueLock)
            {
                if (CapacityLeft() > 0)
                {
                    if (!IsJobAlreadyInQueue(uploadJob))
                    {
                        _applicationQueues.Enqueue(uploadJob);
                        _persistenceManager.Save(_applicationQueues.GetAllJobs());
                        return;
                    }
                    Log.Info("File already in queue. Not queing file " + uploadJob.OriginalFile);
                    return;
                }
                Log.Warn("Queue size exeeded. Not queing file " + uploadJob.OriginalFile);
                throw new QueueSizeExeededException();
            }
        }

        public bool IsJobAlreadyInQueue(ICensoredJob uploadJob)
        {
            return IsJobAlreadyInQueue(uploadJob.ApplicationId, uploadJob.TargetFilePath);
        }

        /// <summary>
        /// Linear scan comparing ApplicationId and TargetFilePath with ordinal, case-sensitive
        /// string equality; it takes no lock of its own.
        /// </summary>
        public bool IsJobAlreadyInQueue(string applicationId, string targetFilePath)
        {
            bool alreadyInQueue = true;

            foreach (var job in _applicationQueues.GetAllJobs())
            {
                if (alreadyInQueue == true && job.ApplicationId == applicationId && job.TargetFilePath == targetFilePath)
                {
                    return true;
                }
            }

            return false;
        }

        public int CapacityLeft()
        {
            return MaxAllowedEntriesInQueue - _applicationQueues.Count();
        }

        /// <summary>
        /// A head with RetryCount 0 is removed, and the call recurses to the next job, which the
        /// reentrant lock permits; otherwise one retry is spent and the job stays queued. Example:
        /// a head fetched with RetryCount 1 comes back with 0, which the worker's validity check
        /// rejects. Returns null when Peek yields null.
        /// </summary>
        public ICensoredJob GetNextJob()
        {
            ICensoredJob job = null;
            lock (queueLock)
            {
                job = _applicationQueues.Peek();

                if (job != null)
                {
                    if (job.RetryCount == 0)
                    {
                        RemoveJob(job);
                        job = GetNextJob();
                    }
                    else
                    {
                        job.RetryCount--;
                    }
                    _persistenceManager.Save(_applicationQueues.GetAllJobs());
                }
            }
            return job;
        }

        /// <summary>
        /// Does not save; the removal reaches storage with the next save made by QueueFile or
        /// GetNextJob.
        /// </summary>
        public ICensoredJob RemoveJob(ICensoredJob job)
        {
            lock (queueLock)
            {
                return _applicationQueues.RemoveFromQueue(job);
            }
        }


        /// <summary>
        /// FileUploadWorker registers this path as a virtual directory.
        /// </summary>
        public string GetQueueDirectory()
        {
            return StorageFilePath;
        }


        #endregion



        private void CreateDirectoryIfNotExists()
        {
            if (!Directory.Exists(StorageFilePath))
            {
                Log.Info("Creating directory mount for FileUploadQueue");
                try
                {
                    Directory.CreateDirectory(StorageFilePath);
                }
                catch (Exception e)
                {
                    throw new SafeModeException("Could not create directory for virtual directory mount.", e);
                }
            }
        }

        /// <summary>
        /// Deletes top-level files in the storage directory that no queued job's FilePath names,
        /// skipping any path that contains the persistence file name. Matching uses the full path
        /// strings from Directory.GetFiles. The lazy Select re-reads the jobs for every file, and
        /// only an IOException is logged and skipped.
        /// </summary>
        public void CleanQueueDirectory()
        {
            Log.Debug("start cleaning of queue directory: " + StorageFilePath);
            var filesInQueue = _applicationQueues
                .GetAllJobs()
                .Select(x => x.FilePath);

            foreach (var file in Directory.GetFiles(StorageFilePath)
                     .Where(file => !filesInQueue.Contains(file) && !file.Contains(JobPersistenceFileName)))
            {
                try
                {
                    File.Delete(file);
                }
                catch (IOException exception)
                {
                    Log.Warn("could not delete file: " + file + ", on upload queue directory clean");
                    Log.Debug("deletion of file: " + file + ", on upload queue directory clean threw an exception", exception);
                }
            }
            Log.Debug("finished cleaning of queue directory: " + StorageFilePath);
        }
    }
}
