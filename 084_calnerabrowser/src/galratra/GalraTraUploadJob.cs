/*
 * Uploads a local picture or pipeline file to the hub server as a background job and reports
 * progress through an IProgressMonitor. run first requires the connector to be in the LOGIN state,
 * then reads the server's upload size limit from its cache stats and rejects files that exceed it,
 * then picks an upload path by asset type. A picture upload posts the main file and then each
 * existing auxiliary file to one URL that carries a random upload id, collects the path the server
 * returns for each file, and registers all of them as a dataset. A pipeline upload sends a single
 * multipart form. Progress for every file goes through CreateProgressHandler, which adds the
 * shared progressedUploadWork offset, so each finished file must raise that field by 100 before
 * the next file starts.
 */
using System.Net.Http.Headers;
using calnera.ImageAbstraction;
using static calnera.Browser;
using calnera.browser.jobs;
using Newtonsoft.Json.Linq;
using ElnoNo.Api;
using ElnoNo.Model;
using System.Security.Cryptography;
using System.Reflection;
using Microsoft.Extensions.Logging;
using Log4NetCompatibility = Microsoft.Extensions.Logging.Log4NetCompatibility;
using LogManager = Microsoft.Extensions.Logging.LogManager;
using System.ComponentModel.Design;
using System.Net.Http;
using System.Web;

namespace calnera.browser.galratra
{
    class GalraTraUploadJob : UploadJob
    {
        /// <summary>
        /// Work units already finished by earlier files, added to the current file's percentage so
        /// the monitor shows progress across all files; with two auxiliary files the total is 300
        /// and this goes 0, 100, 200 as files complete.
        /// </summary>
        private double progressedUploadWork;
        private static readonly ILogger Logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        public GalraTraUploadJob(GalraTraConnector repository, GalraTraUploadInfo uploadInfo)
            : base(repository, uploadInfo)
        {            
        }

        /// <summary>
        /// The constructor only accepts a GalraTraConnector, so this as-cast returns that
        /// connector; for any other repository type the cast would give null.
        /// </summary>
        public GalraTraConnector Repository
        {
            get { return base.Repository as GalraTraConnector; }
        }

        /// <summary>
        /// Order matters: the login check and size check run before any file is sent, and each
        /// failure sets the result without touching the monitor.
        /// </summary>
        public override JobResult run(IProgressMonitor monitor)
        {
            // Any state other than LOGIN aborts before any request is made, and ResultMessage is
            // left unset.
            if (Repository.CheckConnectionState() != ConnectorState.LOGIN)
            {
                Log4NetCompatibility.Error(Logger, $"Could not upload {UploadInfo.AssetType} {UploadInfo.FilePath} to calnera Hub {Repository.WebViewPreferences.BaseAddress}. Could not connect to calnera Hub.");
                
                return JobResult.Error;
            }

            try
            {
                // do here a check for allowed upload size
                var configApi = new ConfigControllerApi(Repository.Configuration);
                // The size limit comes from the server's cache statistics under the
                // TILESERVER_UPLOADMAXMB key; a value that cannot be converted to an int throws
                // and is handled by the catch below as a config error.
                var cacheStatusDictionary = configApi.ConfigControllerGetCacheStatsWithHttpInfo().Data;
                if (!IsUploadSizeSupported(Convert.ToInt32(cacheStatusDictionary["TILESERVER_UPLOADMAXMB"]), out var errorMessage))
                {
                    Log4NetCompatibility.Error(Logger, $"Could not upload {UploadInfo.AssetType} {UploadInfo.FilePath} to calnera Hub {Repository.WebViewPreferences.BaseAddress}. {errorMessage}");
                    // ResultMessage carries the user-facing text, here the too-large message built
                    // by IsUploadSizeSupported.
                    ResultMessage = errorMessage;
                    return JobResult.Error;
                }
            }
            catch (Exception e)    
            {
                Log4NetCompatibility.Error(Logger, $"Could not upload {UploadInfo.AssetType} {UploadInfo.FilePath} to calnera Hub {Repository.WebViewPreferences.BaseAddress}. Could not retrieve calnera Hub config.", e);
                ResultMessage = "An error occured while connecting to the server.";
                return JobResult.Error;
            }

            // Only pictures and pipelines are uploaded; every other asset type returns Error with
            // no message.
            switch (UploadInfo.AssetType)
            {
                case AssetType.Picture:
                    return ExecuteImageUpload(monitor);
                case AssetType.Pipeline:
                    return ExecutePipelineUpload(monitor);
                default:
                    return JobResult.Error;
            }
        }

        private JobResult ExecutePipelineUpload(IProgressMonitor monitor)
        {
            // A single file maps to 100 work units, matching the 0–100 percent the progress
            // handler reports.
            monitor.BeginTask(System.IO.Path.GetFileName(UploadInfo.FilePath), 100);
            var uploadUrl = Repository.PipelineUploadRoute ?? "";

            using var httpClient = new HttpClient();
            using var content = new MultipartFormDataContent();

            // An infinite timeout keeps large uploads from being cut off, so the request can only
            // end by finishing, failing, or through monitor.Token.
            httpClient.Timeout = Timeout.InfiniteTimeSpan;
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Repository.Configuration.AccessToken);

            try
            {
                // The FileStream is owned by ProgressableStreamContent, which is disposed along
                // with the multipart content at the end of the method.
                var fileContent = new ProgressableStreamContent(new FileStream(UploadInfo.FilePath, FileMode.Open), CreateProgressHandler(monitor));
                var fileName = System.IO.Path.GetFileName(UploadInfo.FilePath);

                content.Add(fileContent, "\"file\"", $"{fileName}");

                if (!string.IsNullOrEmpty(UploadInfo.Description))
                {
                    content.Add(new StringContent(UploadInfo.Description), "description");
                }
                // Without a name from the user, the server receives the file name, for example
                // "cells.pipeline" for C:\data\cells.pipeline.
                var name = string.IsNullOrEmpty(UploadInfo.Name) ? System.IO.Path.GetFileName(UploadInfo.FilePath) : UploadInfo.Name;
                content.Add(new StringContent(name), "name");

                // Blocking on .Result keeps the job synchronous; if the token is cancelled the
                // call throws, and the catch then reports Cancelled.
                var response = httpClient.PostAsync(uploadUrl, content, monitor.Token).Result;

                monitor.Done();

                var statusCode = response.StatusCode;
                
                // Cancellation is checked before the status, so a cancelled run reports Cancelled
                // even when the server answered 200.
                if (monitor.IsCanceled)
                {
                    return JobResult.Cancelled;
                }

                // Only 200 to 206 count as success, so for example 207 or 400 both give Error.
                var success = ((int)statusCode >= 200 && (int)statusCode <= 206);
               
                return success ? JobResult.Success : JobResult.Error;
            }
            catch (Exception e)
            {
                monitor.Done();

                if (monitor.IsCanceled)
                {
                    return JobResult.Cancelled;
                }

                Log4NetCompatibility.Error(Logger, "Could not upload pipeline " + UploadInfo.FilePath + " to calnera Hub - ID: "+Repository.WebViewPreferences.ApiBaseAddress, e);
                return JobResult.Error;
            }
        }

        /// <summary>
        /// Uploads the main image, then each auxiliary file that exists, and finally registers the
        /// collected server paths as one dataset; a failure on the main image stops everything,
        /// while an auxiliary failure only skips that file.
        /// </summary>
        private JobResult ExecuteImageUpload(IProgressMonitor monitor)
        {
            var paths = new List<string>();
            // Each file gets 100 units; two auxiliary files give (2 + 1) * 100 = 300, and
            // auxiliary files that are skipped as missing still count toward this total.
            double totalWork = (UploadInfo.AuxillaryFiles.Count + 1) * 100;

            monitor.BeginTask("Upload", totalWork);
            monitor.SubTask = "Close Document";

            // Polls every 500 ms and has no time limit, so the job waits for as long as the
            // document stays open.
            while (DocumentHandler.isDocumentOpen(UploadInfo.FilePath))
            {
                Thread.Sleep(500);
            }

            monitor.SubTask = System.IO.Path.GetFileName(UploadInfo.FilePath);

            // The first 8 characters of a new GUID, for example "3f2a9c1b"; the same url, and so
            // the same id, is used for the main file and for every auxiliary file.
            var uploadId = Guid.NewGuid().ToString().Substring(0, 8);
            var url = $"{Repository.ImageUploadRoute}/{UploadInfo.TileServerGUID}?uploadId={uploadId}";
            var content = string.Empty;

            using var httpClient = new HttpClient();

            try
            {
                // The content and its file stream are disposed when the try block exits, on
                // success and on failure.
                using var uploadContent = GetFileContent(UploadInfo.FilePath, monitor);
                httpClient.Timeout = Timeout.InfiniteTimeSpan;
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Repository.Configuration.AccessToken);

                var res = httpClient.PostAsync(url, uploadContent, monitor.Token);

                var httpStatusMetadata = res.Result.StatusCode;
                // The body is read before the status check because ExtractPathFromResponse needs
                // it once the upload succeeds.
                content = res.Result.Content.ReadAsStringAsync().Result;

                // If the main file fails, the job returns Cancelled or Error here, and no
                // auxiliary file is sent and nothing is registered.
                if (!IsUploadSuccessful(httpStatusMetadata, monitor, out var jobResult))
                {
                    return jobResult;
                }

                // add returned file path to list
                if (ExtractPathFromResponse(content, out var path1))
                {
                    paths.Add(path1);
                }

                // Moves the progress offset past the main file, so the first auxiliary file
                // reports from 100 upward.
                progressedUploadWork += 100;

                // Key is only used as a label in log messages, and Value is the file path; a
                // missing path is skipped without a log entry.
                foreach (var auxillaryFile in UploadInfo.AuxillaryFiles)
                {
                    string pathAux = auxillaryFile.Value;
                    if (File.Exists(pathAux))
                    {
                        try
                        {
                            Repository.CheckConnectionState();
                            
                            using (MultipartFormDataContent uploadContentAux = GetFileContent(pathAux, monitor))
                            {
                                monitor.SubTask = System.IO.Path.GetFileName(pathAux);
                                var response = httpClient.PostAsync(url, uploadContentAux, monitor.Token);
                               
                                httpStatusMetadata = response.Result.StatusCode;
                                content = response.Result.Content.ReadAsStringAsync().Result;
                                // The offset rises as soon as a response arrives, even when that
                                // response is an error status.
                                progressedUploadWork += 100;
                            }

                            // A failed auxiliary file is logged and left out of paths, and the
                            // dataset is still registered with the paths that did succeed.
                            if (IsUploadSuccessful(httpStatusMetadata, monitor, out _))
                            {
                                if (ExtractPathFromResponse(content, out var path))
                                {
                                    paths.Add(path);
                                }
                                continue;
                            }
                            else
                            {
                                Log4NetCompatibility.Error(Logger, $"Could not upload {auxillaryFile.Key} file {pathAux} to calnera Hub: {url}{Environment.NewLine}{content}");
                                continue;
                            }
                                                            
                        }
                        catch (Exception exceptionAux)
                        {
                            // Rethrowing on cancel lets the outer catch return Cancelled; any
                            // other exception only skips this file.
                            if (monitor.IsCanceled)
                            {
                                throw;
                            }
                            Log4NetCompatibility.Error(Logger, $"Could not upload {auxillaryFile.Key} file {pathAux} to calnera Hub: {url}", exceptionAux);
                            continue;
                        }
                    }
                }

                // Register all files
                Repository.CheckConnectionState();
                // paths holds the server paths in upload order with the main file first;
                // DatasetGroupGUID is passed as groupName, and the mode asks the server to create
                // a new dataset.
                var registerModel = new RegisterDatasetModel(
                    guid: UploadInfo.TileServerGUID,
                    name: UploadInfo.Name,
                    description: UploadInfo.Description,
                    paths: paths,
                    groupName: UploadInfo.DatasetGroupGUID,
                    registerMode: RegisterDatasetModel.RegisterModeEnum.New);

                var contentApi = new DatasetControllerApi(Repository.Configuration);
                var res2 = contentApi.DatasetControllerRegisterWithHttpInfo(registerModel);

                monitor.Done();

                if (!IsUploadSuccessful(res2.StatusCode, monitor, out _))
                {
                    return JobResult.Error;
                }

                return JobResult.Success;
            }
            catch (Exception e)
            {
                // Any exception that reaches here, including a non-JSON body from the main upload,
                // gives Error unless the monitor has been cancelled.
                monitor.Done();

                if (monitor.IsCanceled)
                {
                    return JobResult.Cancelled;
                }

                Log4NetCompatibility.Error(Logger, "Could not upload image " + UploadInfo.FilePath + " to calnera Hub: " + url, e);
                
                return JobResult.Error;
            }
        }

        /// <summary>
        /// Compares whole megabytes, with fractions dropped: under a 100 MB limit a file of
        /// 105,800,000 bytes becomes 100 and passes, while 105,906,176 bytes (101 MB) fails.
        /// </summary>
        private bool IsUploadSizeSupported(int maximumSizeInMegaBytes, out string errorMessage)
        {
            errorMessage = string.Empty;
            int byteToBytesFactor = (int)Math.Pow(2, 20);
            string tmp = "{0} file is too large. Maximum allowed file size is " + maximumSizeInMegaBytes + " MB. Please contact your calnera Hub administrator.";

            try
            {
                FileInfo fileInfo = new FileInfo(UploadInfo.FilePath);
                if ((fileInfo.Length / byteToBytesFactor) > maximumSizeInMegaBytes)
                {
                    errorMessage = string.Format(tmp, UploadInfo.AssetType.ToString());
                    return false;
                }

                // For pictures, sidecar files that share the name but end in .metadata or .objects
                // (scan.tif → scan.metadata) must each fit the same limit, and are checked only
                // when they exist.
                if (UploadInfo.AssetType == AssetType.Picture)
                {
                    FileInfo fileInfoMetadata = new FileInfo(System.IO.Path.ChangeExtension(UploadInfo.FilePath, ".metadata"));
                    if (fileInfoMetadata.Exists && (fileInfoMetadata.Length / byteToBytesFactor) > maximumSizeInMegaBytes)
                    {
                        errorMessage = string.Format(tmp, "Metadata");
                        return false;
                    }

                    FileInfo fileInfoObjects = new FileInfo(System.IO.Path.ChangeExtension(UploadInfo.FilePath, ".objects"));
                    if (fileInfoObjects.Exists && (fileInfoObjects.Length / byteToBytesFactor) > maximumSizeInMegaBytes)
                    {
                        errorMessage = string.Format(tmp, "Objects");
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                // Reached when, for example, the main file does not exist and reading its Length
                // throws; the caller then receives a generic message.
                Log4NetCompatibility.Error(Logger, "Error while retrieving upload-file size", e);
                errorMessage = "An error occured while retrieving file information.";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds a one-part form for a single file; the caller owns the returned content and must
        /// dispose it to close the file.
        /// </summary>
        private MultipartFormDataContent GetFileContent(string path, IProgressMonitor monitor)
        {
            MultipartFormDataContent content = new MultipartFormDataContent();

            var fileContent = new ProgressableStreamContent(new FileStream(path, FileMode.Open), CreateProgressHandler(monitor));
            var fileName = System.IO.Path.GetFileName(path);
            content.Add(fileContent, "\"file\"", $"{fileName}");

            return content;
        }

        private ProgressableStreamContent.ProgressHandler CreateProgressHandler(IProgressMonitor monitor)
        {
            // Reports the current file's percent plus the offset; 524,288 of 2,097,152 bytes sent
            // on the second file gives 25 + 100 = 125 of 300.
            return new ProgressableStreamContent.ProgressHandler((bytesSent, totalBytesToSend) =>
            {
                double sendProgress = ((double)bytesSent / totalBytesToSend) * 100;

                monitor.SetWorkDone(sendProgress + progressedUploadWork);
            });
        }

        private bool IsUploadSuccessful(System.Net.HttpStatusCode statusCode, IProgressMonitor monitor, out JobResult jobResult)
        {
            // Cancellation takes priority over the status code, so a cancelled job is never
            // reported as an error here.
            if (monitor.IsCanceled)
            {
                jobResult = JobResult.Cancelled;
                return false;
            }

            var success = ((int)statusCode >= 200 && (int)statusCode <= 206);
            if (!success)
            {
                jobResult = JobResult.Error;
                return false;
            }

            jobResult = JobResult.Success;
            return true;
        }

        private bool ExtractPathFromResponse(string response, out string path)
        {
            // Takes the first entry of the "paths" array; a body that is not a JSON object, or an
            // empty array, throws to the caller's catch.
            var json = JObject.Parse(response);
            var pathsExists = json["paths"];
            if (pathsExists != null)
            {
                path = json["paths"][0].ToString();
                return true;
            }

            path = "";
            return false;
        }
    }
}
