using System.Collections.Generic;
using calnera.browser.jobs;

namespace calnera.browser.galratra
{
    /// <summary>The outcome of one file of a download job: where it was put and how it went.</summary>
    public class DownloadResult
    {
        public DownloadResult(GalraTraDownloadInfo info, string filePath, JobResult result)
        {
            Info = info;
            FilePath = filePath;
            Result = result;
        }

        public GalraTraDownloadInfo Info { get; }

        public string FilePath { get; }

        public JobResult Result { get; }
    }

    /// <summary>Downloads files from a hub server; each file adds its result to DownloadResults.</summary>
    public abstract class DownloadJob : Job
    {
        protected DownloadJob(IGalraTraConnector repository, List<GalraTraDownloadInfo> downloadInfos)
        {
            Repository = repository;
            DownloadInfos = downloadInfos;
        }

        public IGalraTraConnector Repository { get; }

        public List<GalraTraDownloadInfo> DownloadInfos { get; }

        public List<DownloadResult> DownloadResults { get; } = new List<DownloadResult>();
    }

    /// <summary>Uploads one file (with the files that go with it) to a hub server.</summary>
    public abstract class UploadJob : Job
    {
        protected UploadJob(IGalraTraConnector repository, GalraTraUploadInfo uploadInfo)
        {
            Repository = repository;
            UploadInfo = uploadInfo;
        }

        public IGalraTraConnector Repository { get; }

        public GalraTraUploadInfo UploadInfo { get; }

        /// <summary>Why the upload failed, for the user; null when there is nothing to say.</summary>
        public string ResultMessage { get; protected set; }
    }
}
