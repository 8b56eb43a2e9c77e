/*
 * Status values for an AI model: availability, download progress, download failure and
 * incompatibility.
 */
namespace calnera.analysisui.dialogs
{
    public enum AiModelStatus
    {
        Available,
        Waiting,
        Downloading,
        Downloaded,
        DownloadFailed,
        Incompatible,
        IncompatibleDownloaded,
    }
}
