/*
 * Runs a full log export. It collects files through FilterEngine, copies and compresses them into
 * temporary archives with ZipComponent, and uploads each archive through the context's client to a
 * remote file repository. Filters that matched nothing are listed in FILES_NOT_FOUND_ERROR.log,
 * which goes into the package. When compression yields no archive, or ZipComponent refuses an
 * empty file set, a short error log is uploaded in its place. Upload failures come out as
 * UploadException. Every uploaded path is announced through DeletedFile and returned to the
 * caller.
 */
#region usings

using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ByteSizeLib;
using Microsoft.AspNet.SignalR;
using NLog;
using Zenlelio.PA.TWX.Shared.Helpers;

#endregion

namespace Zenlelio.PA.TWX.Shared.Modules.LogExport
{
    public class LogExportComponent
    {
        private static readonly ILogger Log = LogManager.GetLogger(nameof(LogExportComponent));

        public LogExportComponent(LogExportContext context)
        {
            Context = context ?? throw new ArgumentNullException(nameof(context));
            // Upload directories are given relative to the ZenlelioLogs temp folder; see
            // VirtualDirectoryHelper.
            VirtualDirectoryHelper = new VirtualDirectoryHelper(Path.Combine(Path.GetTempPath(), "ZenlelioLogs"));
            // Upload timeouts are scaled from the configured expected upload speed.
            UploadTimeoutCalculator = new TimeoutCalculator(context.Settings.ExpectedUploadSpeed);
        }

        public LogExportContext Context { get; }
        public TimeoutCalculator UploadTimeoutCalculator { get; set; }

        public event EventHandler<string> DeletedFile;
        public VirtualDirectoryHelper VirtualDirectoryHelper { get; }

        public async Task<List<string>> ExecuteAsync()
        {
            try
            {
                Log.Debug("Executing LogExportComponent job with the following filters:");
                var emptyBags = new HashSet<string>();
                var filterEngine = new FilterEngine(Context.Settings, Context.FileSystem);
                // The handler fills emptyBags while GetFilteredFiles runs, so the set is complete
                // before zipping starts.
                filterEngine.EmptyBagDetected += (s, emptyBag) => { emptyBags.Add(emptyBag); };

                var fileRestrictions = filterEngine.GetFilteredFiles();

                // The working folder is named by the current UTC tick count, so each run copies
                // files into its own folder.
                var guid = Context.FileSystem.Path.Combine(Context.FileSystem.Path.GetTempPath(), "ZenlelioLogs",
                    DateTime.UtcNow.Ticks.ToString());

                Log.Debug("Generating zip file " + guid + ".");

                var result = new List<string>();

                try
                {
                    var filePaths = await GenerateZipsFromFiles(guid, fileRestrictions, emptyBags);

                    Log.Debug($"{filePaths.Length} zip files have been created.");

                    // No files found
                    if (filePaths.Length == 0)
                    {
                        Log.Warn("No files created.");

                        // Instead of failing, a log listing the configured filters is uploaded, so
                        // the receiving side can see why no package arrived.
                        var errorFilePaths = await TransmitFilesToHubAsync(CreateUploadErrorFile().ToArray());
                        // ToList runs the lazy DeleteFiles iterator, so DeletedFile fires for
                        // every path now.
                        result = DeleteFiles(errorFilePaths).ToList();

                        return result;
                    }

                    Log.Debug("Transmitting zip files.");
                    var paths = await TransmitFilesToHubAsync(filePaths);
                    result = DeleteFiles(paths).ToList();
                }
                catch (UploadException uex)
                {
                    // Upload failures are logged and rethrown unchanged.
                    Log.Error("An upload error occured.", uex);
                    throw;
                }
                catch (InvalidExecutionException iex)
                {
                    Log.Error("An upload error occured.", iex);
                    // Reached when ZipComponent is given no files. The exception text goes into a
                    // timestamped log, which is uploaded instead of a package.
                    var errorFile = new[] {"Invalid execution: " + iex};
                    var errorFilePaths =
                        await TransmitFilesToHubAsync(
                            CreateTempFile($"invalid-execution-{DateTime.UtcNow:yyyy-MM-dd-hh-mm-ss}.log", errorFile)
                                .ToArray());

                    result = DeleteFiles(errorFilePaths).ToList();
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    throw;
                }

                return result;
            }
            catch (Exception ex)
            {
                // Every failure that gets this far, including those rethrown above, is logged with
                // its message and rethrown.
                Log.Error(ex, "Error while requesting Service Log: " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Logs each path, raises DeletedFile with it so subscribers can act on it, and yields it
        /// back. As an iterator it does nothing until enumerated, which the ToList calls above take
        /// care of.
        /// </summary>
        private IEnumerable<string> DeleteFiles(IEnumerable<string> files)
        {
            foreach (var file in files)
            {
                Log.Debug("Deleting file " + file + ".");
                DeletedFile?.Invoke(this, file);
                yield return file;
            }
        }

        private string GetTempFilePath(string fileName)
        {
            return Context.FileSystem.Path.Combine(Context.FileSystem.Path.GetTempPath(), "ZenlelioLogs", fileName);
        }

        /// <summary>
        /// A file that already exists is kept as it is. Because the names carry time only to the
        /// second, two calls within the same second return the first file unchanged. Nothing is
        /// written until the iterator is enumerated.
        /// </summary>
        private IEnumerable<string> CreateTempFile(string fileName, string[] content)
        {
            var path = GetTempFilePath(fileName);

            if (!Context.FileSystem.File.Exists(path))
            {
                Context.FileSystem.File.WriteAllLines(path, content, Encoding.UTF8);
            }

            yield return path;
        }

        private IEnumerable<string> CreateUploadErrorFile()
        {
            var fileName = $"upload-error-{DateTime.UtcNow:yyyy-MM-dd-hh-mm-ss}.log";
            var content = new[]
            {
                "No files have been found matching the specified paths.", "The following paths are being used to find files:",
                GetConfiguredFilterPaths()
            };
            // FirstOrDefault enumerates CreateTempFile, and that is the step that actually writes
            // the file.
            yield return CreateTempFile(fileName, content).FirstOrDefault();
        }

        private async Task<string[]> GenerateZipsFromFiles(string tempZipFolder, HashSet<ExportFile> filteredFiles,
            HashSet<string> emptyBags)
        {
            var directoryInfo = Context.FileSystem.DirectoryInfo.FromDirectoryName(tempZipFolder);
            if (!directoryInfo.Exists) directoryInfo.Create();

            // Only paths go to the zipper. The paths from censoring filters go to a
            // CensorOperator, which runs after each file is copied.
            var zipSources = new HashSet<string>(filteredFiles.Select(d => d.File));
            var extensions = new ZipComponentExtensions();

            extensions.PostCopyOperators.Add(new CensorOperator(Context.FileSystem,
                new HashSet<string>(filteredFiles.Where(d => d.Censor).Select(d => d.File))));

            // Written into the work folder before ZipComponent copies files there, so it ends up
            // in the archive. It is written on every run, even when no filter came back empty.
            GenerateEmptyPathsFile(tempZipFolder, emptyBags);

            var component = new ZipComponent(
                new ZipSettings
                {
                    ChunkSize = Context.Settings.ZipFileSplitSize,
                },
                zipSources,
                Context.FileSystem,
                extensions);

            return await component.ExecuteAsync(tempZipFolder, GetZipFileName(Context.ThingIdentifier, Context.Settings.SuggestedFileName));
        }

        private void GenerateEmptyPathsFile(string tempWorkFolder, HashSet<string> emptyBags)
        {
            var concatenatedBags = string.Join(Environment.NewLine, emptyBags);
            Context.FileSystem.File.WriteAllText(
                Context.FileSystem.Path.Combine(tempWorkFolder, "FILES_NOT_FOUND_ERROR.log"),
                "The following filter paths did not contain any files: " + concatenatedBags + ".");
        }

        private string GetConfiguredFilterPaths()
        {
            return string.Join(Environment.NewLine, Context.Settings.Filters.Select(filter =>
                $"{filter.WildcardPath} censor: {filter.ApplyCensorship} checkDate:{filter.ApplyDateFilter}."));
        }

        /// <summary>
        /// Sends files one at a time, in order. The first failure stops the loop and is wrapped in
        /// UploadException with that file's path, and files already sent stay sent. The method runs
        /// synchronously and returns a completed task.
        /// </summary>
        private Task<List<string>> TransmitFilesToHubAsync(IList<string> filePaths)
        {
            var result = new List<string>();

            Log.Debug("Transmitting files to hub.");

            foreach (var filePath in filePaths)
                try
                {
                    Log.Info("Uploading remote service package zip: {FilePath}", filePath);

                    var directory = Context.FileSystem.FileInfo.FromFileName(filePath).DirectoryName;
                    var fileName = Context.FileSystem.FileInfo.FromFileName(filePath).Name;

                    // Every file gets the same timeout, computed from the file count and the
                    // maximum chunk size; see TimeoutCalculator for a worked value.
                    var timeout = UploadTimeoutCalculator.GetTimeout(filePaths.Count,
                        Context.Settings.ZipFileSplitSize);
                    // The repository id is resolved for each file through SignalR's GlobalHost
                    // dependency resolver, where IQuararexHelper must be registered.
                    var id = GlobalHost.DependencyResolver.Resolve<IQuararexHelper>()
                        .GetLogFileRepositoryIdentifier(Context.Client, Context.ThingIdentifier);
                    var path = "/" + Context.ThingIdentifier + "/" + "Zipped Service Logs" + "/";

                    Log.Debug(
                        "Transmitting zip file {SourceFileName} with a timeout of {Timeout} to repository {RepositoryIdentifier} at path {RepositoryPath}.",
                        fileName, timeout.TotalSeconds, id, path);

                    var virtualParentDirectoryPath = VirtualDirectoryHelper.GetRelativePath(directory);
                    // The timeout is cast to a uint count of milliseconds for the client call.
                    Context.Client.SendFile(virtualParentDirectoryPath, fileName, id, path, fileName,
                        (uint) timeout.TotalMilliseconds, true);

                    result.Add(filePath);
                }
                catch (Exception ex)
                {
                    throw new UploadException("An error occured while transmitting \"" + filePath + "\".", ex, filePath);
                }

            return Task.FromResult(result);
        }

        /// <summary>
        /// Example: thing Pump1 with no suggested name gives Pump1_ServiceLogPackage_&lt;From as
        /// yyyyMMddHHmmss&gt;_&lt;To as yyyyMMddHHmmss&gt;.zip. Compressor later swaps the .zip for
        /// the extension the tool adds.
        /// </summary>
        private string GetZipFileName(string assetName, string suggestedName)
        {
            var name = suggestedName ?? "ServiceLogPackage";
            return assetName + "_" + name + "_" + Context.Settings.From.ToString("yyyyMMddHHmmss") +
                   "_" + Context.Settings.To.ToString("yyyyMMddHHmmss") + ".zip";
        }
    }
}
