/*
 * Runs after a file has been copied. If the file's source path is in a given set, it replaces the
 * copied file with a censored version. The censored output is written to the temp directory first,
 * then copied over the destination with overwrite, then deleted.
 */
using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Threading.Tasks;
using NLog;
using Zenlelio.PA.TWX.Shared.Helpers;

namespace Zenlelio.PA.TWX.Shared.Modules.LogExport
{
    public class CensorOperator : IPostCopyOperator
    {
        private static readonly NLog.ILogger Log = LogManager.GetLogger("CensorOperator");
        public CensorOperator(IFileSystem fileSystem, HashSet<string> affectedFiles)
        {
            FileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            AffectedFiles = affectedFiles;
        }

        public IFileSystem FileSystem { get; }
        public HashSet<string> AffectedFiles { get; }

        public Task ExecuteAsync(string oldPath, string newPath)
        {
            // Matching uses the original path and the set's own comparer, so a path spelled
            // differently from the stored entry is passed through uncensored.
            if (!(AffectedFiles.Contains(oldPath)))
            {
                Log.Trace($@"affected files does not contain {oldPath}, which is now saved as {newPath}.");
                return Task.FromResult(0);
            }

            var newFileInfo = FileSystem.FileInfo.FromFileName(newPath);

            // The helper writes the censored file into this temp directory and returns its path,
            // which is copied over the destination and then deleted.
            var tmpPath = FileSystem.Path.GetTempPath();
            // First copy to temp Path
            var censoredFilePath = LogfileFilterHelper.CreateCensoredFileFromSourceFile(newFileInfo.FullName, tmpPath);

            //Copy Censored File to Destination Path
            FileSystem.File.Copy(censoredFilePath, newFileInfo.FullName, true);

            //delete Censored File
            FileSystem.File.Delete(censoredFilePath);

            // All work above is synchronous; the method only returns an already-completed task.
            return Task.FromResult(0);
        }
    }
}
