/*
 * Downloads calnera Hub assets to local files for a download job. run walks DownloadInfos in order
 * and sends each item to the image, pipeline or objects routine according to its AssetType. Each
 * result goes into DownloadResults, and run then folds all of them into one JobResult. Each
 * routine checks the connection, builds a cleaned and unique destination path, checks free disk
 * space, and fetches a URL with a bearer token while reporting to the shared progress monitor. The
 * objects routine looks at results already stored, so an image listed before its objects makes the
 * objects file land beside that image.
 */
using Microsoft.Extensions.Logging;

namespace calnera.browser.galratra
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net.Http;
    using System.Threading;

    using calnera.browser;
    using calnera.browser.image;
    using calnera.browser.jobs;
    using calnera.browser.menus;
    using calnera.browser.GalraTra.Util;
    using calnera.ImageAbstraction;

    using JobResult = calnera.browser.jobs.JobResult;
    using MessageBox = BrowserControls.MessageBox;

    
    /// <summary>
    /// Adds no fields of its own. DownloadInfos and DownloadResults come from DownloadJob, and the
    /// private routines read and fill them during run.
    /// </summary>
    public class GalraTraDownloadJob : DownloadJob
    {
        #region Static Fields

        /// <summary>
        /// One logger is shared by all instances. It is keyed by the declaring type, which is found
        /// through reflection.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Constructors and Destructors

        public GalraTraDownloadJob(GalraTraConnector repository, List<GalraTraDownloadInfo> downloadInfo)
            : base(repository, downloadInfo)
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Casts the base repository back to GalraTraConnector. The constructor only accepts that
        /// type, so the cast succeeds for jobs built here.
        /// </summary>
        public GalraTraConnector Repository => base.Repository as GalraTraConnector;

        #endregion

        #region Public Methods and Operators

               
        /// <summary>
        /// Processes items strictly in list order, because the objects routine depends on image
        /// results that were added earlier in the same loop.
        /// </summary>
        public override JobResult run(IProgressMonitor monitor)
        {
            // Progress total is the sum of the declared sizes, and items without AssetInfo count
            // as 0. For example, sizes 100 and 50 plus one null AssetInfo give 150.
            long bytesToDownload = this.DownloadInfos.Select(i => i.AssetInfo?.FileSizeBytes ?? 0).Sum();
            monitor.BeginTask(bytesToDownload);
            foreach (GalraTraDownloadInfo info in this.DownloadInfos)
            {
                DownloadResult resultInfo = null;
                // Cancellation is checked before each item. Once it is set, every remaining item
                // is recorded as Cancelled with an empty path and no request is made.
                if (monitor.IsCanceled)
                {
                    resultInfo = new DownloadResult(info, string.Empty, JobResult.Cancelled);
                }
                else
                {
                    // An AssetType not listed here leaves resultInfo null, so the item adds no
                    // result at all.
                    switch (info.AssetType)
                    {
                        case AssetType.Image:
                            resultInfo = this.ExecuteImageDownload(monitor, info);
                            break;
                        case AssetType.Pipeline:
                            resultInfo = this.ExecutePipelineDownload(monitor, info);
                            break;
                        case AssetType.Objects:
                            resultInfo = this.ExecuteObjectsDownload(monitor, info);
                            break;
                        // An analysis run is fetched like an image, through its dataset.
                        case AssetType.AnalysisRun:
                            resultInfo = this.ExecuteImageDownload(monitor, info);
                            break;
                    }
                }

                if (resultInfo != null)
                {
                    this.DownloadResults.Add(resultInfo);
                }
            }

            // Cancellation of any item outranks every other outcome.
            if (this.DownloadResults.Any(download => download.Result == JobResult.Cancelled))
            {
                return JobResult.Cancelled;
            }

            // With exactly one result, its outcome is passed through as is, so a lone failed
            // pipeline or objects download reports Failure.
            if (this.DownloadResults.Count == 1)
            {
                return this.DownloadResults[0].Result;
            }

            // With several results, only failed entries whose AssetType is Image turn the job into
            // Failure. For example, image Success plus objects Failure gives Success.
            if (this.DownloadResults.Any(download => download.Result == JobResult.Failure && download.Info.AssetType == AssetType.Image))
            {
                return JobResult.Failure;
            }

            return JobResult.Success;
        }

        #endregion      

        
        /// <summary>
        /// Fetches one pipeline file into the download directory and reports its path.
        /// </summary>
        private DownloadResult ExecutePipelineDownload(IProgressMonitor monitor, GalraTraDownloadInfo info)
        {
            // The connection is checked before any path or client work. Without a connection the
            // result is Failure with an empty path.
            if (this.Repository.CheckConnectionState(CancellationToken.None) != ConnectorState.Connected)
            {
                Logger.Error($"Could not download pipeline from calnera Hub - ID: {info.ID}. Could not connect to calnera Hub.");
                return new DownloadResult(info, string.Empty, JobResult.Failure);
            }

            string fileName = string.Empty;
            string destinationPath = string.Empty;
            using (var client = new HttpClient())
            {
                try
                {
                    fileName = this.RemoveInvalidCharacters(info.AssetInfo.Filename);
                    monitor.Task = fileName;
                    // Backslashes become forward slashes, and CreateUniqueFilename avoids reusing
                    // an existing file name.
                    destinationPath = Browser.LocationService.CreateUniqueFilename(Path.Combine(this.GetDownloadDirectory(), fileName).Replace("\\", "/"));
                    // Throwing here routes the disk-space case through the catch below, so it is
                    // logged and returned as Failure.
                    if (!this.IsDiskSpaceAvailable(info.AssetInfo.FileSizeBytes))
                    {
                        throw new Exception("There may not be enough space on the disk. Canceled pipeline download");
                    }

                    client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", this.Repository.Configuration.AccessToken);

                    client.Download(info.AssetInfo.DownloadUrl, destinationPath, monitor, null);
                    // Done is called before the cancel check, so the monitor is closed whether or
                    // not the download was cancelled.
                    monitor.Done();

                    if (monitor.IsCanceled)
                    {
                        return new DownloadResult(info, string.Empty, JobResult.Cancelled);
                    }
                }
                catch (Exception e)
                {
                    Logger.Error($"Could not download pipeline {fileName} from calnera Hub - ID: {info.ID}", e);
                    monitor.Done();
                    // destinationPath is still empty if the exception happened before it was set.
                    return new DownloadResult(info, destinationPath, JobResult.Failure);
                }

                return new DownloadResult(info, destinationPath, JobResult.Success);
            }
        }                
        
        /// <summary>
        /// Handles both plain images and analysis runs. For an analysis run, the file fetched is
        /// the dataset the run points to, plus its metadata when present.
        /// </summary>
        private DownloadResult ExecuteImageDownload(IProgressMonitor monitor, GalraTraDownloadInfo info)
        {
            if (this.Repository.CheckConnectionState(CancellationToken.None) != ConnectorState.Connected)
            {
                Logger.Error($"Could not download image from calnera Hub - ID: {info.ID}. Could not connect to calnera Hub.");
                return new DownloadResult(info, string.Empty, JobResult.Failure);
            }

            GalraTraDataset imageToUpload = null;
            if (info is ImageDownloadInfo imageInfo)
            {
                imageToUpload = imageInfo.AssetInfo;
            }
            else if (info is AnalysisRunDownloadInfo analysisInfo)
            {
                imageToUpload = analysisInfo.AssetInfo.Dataset;
            }
            else
            {
                Logger.Error("Received unexpected download information.");
                return new DownloadResult(info, string.Empty, JobResult.Failure);
            }

            var fileName = string.Empty;
            var destinationPath = string.Empty;
            var metadataPath = string.Empty;
            // The client is created outside a using block and is disposed in the finally block,
            // which runs on every return path below.
            var client = new HttpClient();

            try
            {
                fileName = this.RemoveInvalidCharacters(imageToUpload.Filename);
                monitor.Task = fileName;
                destinationPath = Browser.LocationService.CreateUniqueFilename(Path.Combine(this.GetDownloadDirectory(), fileName).Replace("\\", "/"));
                // The metadata sidecar path is derived by the image format that matches the
                // destination's extension.
                metadataPath = Browser.GetApplicationService<IImageFormatService>().Find(destinationPath).GetAuxiliaryFileName(destinationPath, ".metadata");
                // Removes a file already at the sidecar path, so it is not left beside the new
                // image when the dataset has no metadata to download.
                if (File.Exists(metadataPath))
                {
                    File.Delete(metadataPath);
                }

                if (!this.IsDiskSpaceAvailable(info.AssetInfo.FileSizeBytes))
                {
                    throw new Exception("There may not be enough space on the disk. Canceled image download");
                }

                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", this.Repository.Configuration.AccessToken);
                // The image and its metadata share one monitor, so progress for both counts toward
                // the same total.
                client.Download(imageToUpload.DownloadUrl, destinationPath, monitor, null);
                if (imageToUpload.MetaData != null)
                {
                    client.Download(imageToUpload.MetaData.DownloadUrl, metadataPath, monitor, null);
                }

                monitor.Done();

                if (monitor.IsCanceled)
                {
                    // A cancelled download removes both the image and the sidecar. Delete errors
                    // are swallowed, so the result is still Cancelled.
                    try
                    {
                        File.Delete(destinationPath);
                        File.Delete(metadataPath);
                    }
                    catch
                    {
                    }

                    return new DownloadResult(info, string.Empty, JobResult.Cancelled);
                }
            }
            catch (Exception e)
            {
                Logger.Error($"Could not download image {fileName} from calnera Hub - ID: {info.ID}", e);
                monitor.Done();
                return new DownloadResult(info, destinationPath, JobResult.Failure);
            }
            finally
            {
                client?.Dispose();
            }

            return new DownloadResult(info, destinationPath, JobResult.Success);
        }

        

        private DownloadResult ExecuteObjectsDownload(IProgressMonitor monitor, GalraTraDownloadInfo info)
        {
            if (this.Repository.CheckConnectionState(CancellationToken.None) != ConnectorState.Connected)
            {
                Logger.Error($"Could not download objects from calnera Hub - ID: {info.ID}. Could not connect to calnera Hub.");
                return new DownloadResult(info, string.Empty, JobResult.Failure);
            }

            var fileName = string.Empty;
            var destinationPath = string.Empty;

            try
            {
                // Throwing sends a missing AssetInfo through the shared catch, which logs it and
                // returns Failure.
                if (info.AssetInfo == null)
                {
                    throw new Exception("Could not retrieve information for objects download");
                }

                using (var client = new HttpClient())
                {
                    // Looks for an image or analysis-run result fetched earlier in this job whose
                    // URL matches this objects item's parent.
                    var imageDownloadResult = this.DownloadResults.Where(r => r.Info is ImageDownloadInfo || r.Info is AnalysisRunDownloadInfo).FirstOrDefault(r => r.Info.AssetInfo.DownloadUrl == (info as ObjectsDownloadInfo).Parent.AssetInfo.DownloadUrl);
                    if (imageDownloadResult != null)
                    {
                        // When such a result exists, the objects file is written under that
                        // image's auxiliary name, beside it, without a unique-name step.
                        destinationPath = Browser.GetApplicationService<IImageFormatService>().Find(imageDownloadResult.FilePath).GetAuxiliaryFileName(imageDownloadResult.FilePath, ".objects");
                        fileName = Path.GetFileName(destinationPath);
                    }
                    else
                    {
                        // Without a matching parent result, the objects file is saved on its own
                        // under a unique name in the download directory.
                        fileName = this.RemoveInvalidCharacters(info.AssetInfo.Filename);
                        destinationPath = Browser.LocationService.CreateUniqueFilename(Path.Combine(this.GetDownloadDirectory(), fileName).Replace("\\", "/"));
                    }

                    monitor.Task = fileName;
                    if (!this.IsDiskSpaceAvailable(info.AssetInfo.FileSizeBytes))
                    {
                        throw new Exception("There may not be enough space on the disk. Canceled objecs download");
                    }

                    client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", this.Repository.Configuration.AccessToken);
                    client.Download(info.AssetInfo.DownloadUrl, destinationPath, monitor, null);
                    monitor.Done();

                    if (monitor.IsCanceled)
                    {
                        try
                        {
                            File.Delete(destinationPath);
                        }
                        catch
                        {
                        }

                        return new DownloadResult(info, string.Empty, JobResult.Cancelled);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error($"Could not download objects {fileName} from calnera Hub - ID: {info.ID}", e);
                monitor.Done();
                return new DownloadResult(info, destinationPath, JobResult.Failure);
            }

            return new DownloadResult(info, destinationPath, JobResult.Success);
        }

        /// <summary>
        /// Uses the connector's preference. When that is null or empty, it falls back to the folder
        /// holding the entry assembly.
        /// </summary>
        private string GetDownloadDirectory()
        {
            if (string.IsNullOrEmpty(this.Repository.Preferences.DownloadDirectory))
            {
                return new FileInfo(System.Reflection.Assembly.GetEntryAssembly().Location).Directory.FullName;
            }

            return this.Repository.Preferences.DownloadDirectory;
        }

        private string RemoveInvalidCharacters(string fileName)
        {
            // Builds one regex character class from both invalid-character sets and deletes every
            // match. On Windows, for example, "a:b?.tif" becomes "ab.tif".
            var re = $"{new string(Path.GetInvalidFileNameChars())}{new string(Path.GetInvalidPathChars())}";
            var reInvalid = new System.Text.RegularExpressions.Regex($"[{System.Text.RegularExpressions.Regex.Escape(re)}]");
            return reInvalid.Replace(fileName, string.Empty);
        }

        private bool IsDiskSpaceAvailable(long bytesToDownload)
        {
            // Checks the drive holding the download directory against this one file's size, not
            // against the job total.
            var info = new DriveInfo(Path.GetPathRoot(this.GetDownloadDirectory()));
            if (info.AvailableFreeSpace < bytesToDownload)
            {
                Logger.Error($"Not enough disk space on {info.Name}.");
                return false;
            }

            return true;
        }
    }
}
