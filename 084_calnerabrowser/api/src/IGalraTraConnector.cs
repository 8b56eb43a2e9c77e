using System.Collections.Generic;
using System.Threading;
using ElnoNo.Client;

namespace calnera.browser.galratra
{
    /// <summary>The stored settings of one hub server.</summary>
    public interface IGalraTraRepositoryPreferences
    {
        string Guid { get; }

        string Alias { get; set; }

        string DownloadDirectory { get; set; }

        void Persist();

        /// <summary>Forgets the stored credentials.</summary>
        void Invalidate();

        IGalraTraRepositoryPreferences Clone();
    }

    /// <summary>
    /// One hub server: its web dialogs and API routes, the login, and the jobs that move files.
    /// </summary>
    public interface IGalraTraConnector
    {
        IGalraTraRepositoryPreferences Preferences { get; set; }

        /// <summary>The API configuration of the last successful login (base path and token), else null.</summary>
        Configuration Configuration { get; }

        string RefreshToken { get; }

        string ImageUploadRoute { get; }

        string PipelineUploadRoute { get; }

        string GetDownloadDialogAddress(AssetType type);

        string GetUploadDialogAddress(AssetType type);

        bool HasValidConfiguration();

        /// <summary>Logs in with the stored credentials and answers the HTTP status.</summary>
        int Login();

        ConnectorState CheckConnectionState(CancellationToken token = default);

        void Persist();

        void Invalidate();

        DownloadJob GetImageDownloadJob(ImageDownloadInfo info);

        DownloadJob GetPipelineDownloadJob(PipelineDownloadInfo info);

        DownloadJob GetObjectsDownloadJob(ObjectsDownloadInfo info);

        DownloadJob GetDownloadJob(List<GalraTraDownloadInfo> infoList);

        UploadJob GetImageUploadJob(GalraTraUploadInfo info);

        UploadJob GetPipelineUploadJob(GalraTraUploadInfo info);
    }

    /// <summary>The hub servers the user set up, one of them the default.</summary>
    public interface IGalraTraService
    {
        IGalraTraConnector GetDefaultServer();

        void SetDefaultServer(IGalraTraConnector connector);

        List<IGalraTraConnector> GetServers();

        void Add(IGalraTraConnector repository, bool persist = false);

        void Remove(IGalraTraConnector repository);
    }
}
