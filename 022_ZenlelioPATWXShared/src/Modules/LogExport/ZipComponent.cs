/*
 * Stages a set of files in a target folder and compresses that folder into one or more 7z
 * archives. Each source file is copied under the target folder at its original path minus the
 * drive root. Every post-copy operator from the extensions is then awaited on that copy, in list
 * order. Once all files are staged, a Compressor writes the archive into a fresh temp folder, and
 * the paths of all files in that folder are returned. If compression fails, an empty array is
 * returned.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO.Abstractions;
using System.Linq;
using System.Threading.Tasks;
using ByteSizeLib;
using NLog;
using Zenlelio.PA.TWX.Shared.Helpers;
using Zenlelio.PA.TWX.Shared.Modules.Compression.SevenZip;

namespace Zenlelio.PA.TWX.Shared.Modules.LogExport
{
    [SuppressMessage("ReSharper", "ForCanBeConvertedToForeach")]
    public class ZipComponent
    {
        private static readonly ILogger Log = LogManager.GetLogger(nameof(ZipComponent));

        public ZipComponent(ZipSettings settings, HashSet<string> files, IFileSystem fileSystem,
            ZipComponentExtensions extensions = null)
        {
            Settings = settings ?? throw new ArgumentNullException(nameof(settings));
            Files = files ?? throw new ArgumentNullException(nameof(files));
            FileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            Extensions = extensions ?? ZipComponentExtensions.Default;
        }

        public ZipSettings Settings { get; }
        public HashSet<string> Files { get; }
        public IFileSystem FileSystem { get; }
        public ZipComponentExtensions Extensions { get; }

        public async Task<string[]> ExecuteAsync(string targetFolder, string fileName)
        {
            var directoryInfo = FileSystem.DirectoryInfo.FromDirectoryName(targetFolder);
            if (!directoryInfo.Exists) directoryInfo.Create();

            if (!Settings.RetainFilePath)
                throw new NotSupportedException("Zipping without retaining the file path is not supported.");

            // LogExportComponent catches this exception and uploads an error log in place of the
            // package.
            if (Files.Count == 0)
                throw new InvalidExecutionException("Operation can not be executed because Files has a size of 0.");

            foreach (var sourcePath in Files)
            {
                // Example: C:\Logs\app\a.log with target T is copied to T\Logs\app\a.log.
                var rootPath = FileSystem.Path.GetPathRoot(sourcePath);
                var relativeParentFolder = FileSystem.Path.GetDirectoryName(sourcePath.Substring(rootPath.Length));
                var parentFolder = FileSystem.Path.Combine(targetFolder, relativeParentFolder);
                var targetCopyPath = FileSystem.Path.Combine(parentFolder, FileSystem.Path.GetFileName(sourcePath));
                
                var directoryInfoB = FileSystem.DirectoryInfo.FromDirectoryName(parentFolder);
                
                if (!directoryInfoB.Exists) directoryInfoB.Create();

                Log.Debug("Copying file from " + sourcePath + " to " + targetCopyPath);
                // Copy does not overwrite, so two sources that map to the same staged path make it
                // throw.
                FileSystem.File.Copy(sourcePath, targetCopyPath);

                foreach (var postCopyOperator in Extensions.PostCopyOperators)
                {
                    Log.Debug("Executing postCopyOperator ExecuteAsync.");
                    await postCopyOperator.ExecuteAsync(sourcePath, targetCopyPath);
                }
            }

            var tempFolder = FileHelper.GetGeneratedTempFolder(FileSystem);
            // With chunking off, Compressor builds one archive and splits it only if it is larger
            // than ChunkSize. The tool is found at CompressorSettings' default location.
            var compressor = new Compressor(new CompressorSettings
            {
                ChunkSize = Settings.ChunkSize,
                ForceChunking = false,
                Compression = CompressionType.SevenZip
            });

            if (compressor.CompressDirectory(targetFolder, FileSystem.Path.Combine(tempFolder, fileName)))
            {
                // The temp folder holds only this output: one archive or its .001, .002 and
                // further volumes.
                return FileSystem.Directory.GetFiles(tempFolder);
            }

            Log.Error("Failed to compress files. Check logs for details.");
            return new string[0];
        }
    }
}
