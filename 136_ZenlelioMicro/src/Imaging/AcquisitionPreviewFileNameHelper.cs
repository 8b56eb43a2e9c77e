using System.IO;
using Microsoft.Extensions.Logging;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Imaging;

public class AcquisitionPreviewFileNameHelper
{
    private static ILogger log = new Logger(typeof(AcquisitionPreviewFileNameHelper));

    /// <summary>
    /// Gets the preview file path.
    /// </summary>
    /// <returns>File path.</returns>
    public static string GetPreviewFilePath()
    {
        // Yields null when no service provider or environment service is registered.
        return ApplicationServiceProvider.Instance?.TryGetService<IEnvironmentService>()?.GetFolderPath(SpecialFolder.ApplicationData);
    }

    /// <summary>
    /// Gets the name of the preview file.
    /// </summary>
    /// <param name="mainDocumentFileName">The main document file name.</param>
    /// <returns>Name of the preview file.</returns>
    public static string GetPreviewFileName(string mainDocumentFileName)
    {
        string fileName = Path.GetFileName(mainDocumentFileName);
        string path = GetPreviewFilePath();
        // If the application data folder cannot be created, the system temp folder is used instead
        // so a preview name is still returned.
        if (!Directory.Exists(path))
        {
            try
            {
                Directory.CreateDirectory(path);
            }
            catch (Exception ex)
            {
                log.WarnFormat("Can not use folder '{0}' for preview image. Have to use folder '{1}' instead. Exception was: {2}", path, Path.GetTempPath(), ex);
                path = Path.GetTempPath();
            }
        }

        // The preview keeps the full main file name and appends a suffix, e.g. "a.czi" becomes
        // "a.czi.preview.czi".
        path = Path.Combine(path, fileName) + ".preview.czi";
        return path;
    }
}
