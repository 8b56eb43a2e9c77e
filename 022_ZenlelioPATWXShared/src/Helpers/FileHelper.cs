/*
 * Two file-system utilities: a recursive file enumerator that quietly skips directories it is not
 * allowed to read, and a factory for a fresh temp folder that Compressor output is written into.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;

namespace Zenlelio.PA.TWX.Shared.Helpers
{
    public class FileHelper
    {
        /// <summary>
        /// With AllDirectories it recurses into each subdirectory itself instead of letting
        /// Directory.EnumerateFiles recurse. Files from subfolders therefore come before the files
        /// at the top level.
        /// </summary>
        public static IEnumerable<string> EnumerateFiles(string path, string searchPattern,
            SearchOption searchOption)
        {
            try
            {
                var innerPaths = Enumerable.Empty<string>();

                if (searchOption == SearchOption.AllDirectories)
                    innerPaths = Directory.EnumerateDirectories(path)
                        .SelectMany(x => EnumerateFiles(x, searchPattern, searchOption));

                return innerPaths.Concat(Directory.EnumerateFiles(path, searchPattern));
            }
            catch (Exception ex)
            {
                // Swallow exceptions when we cant access files.
                if (ex is UnauthorizedAccessException)
                    return Enumerable.Empty<string>();

                throw;
            }
        }

        public static string GetGeneratedTempFolder(IFileSystem fileSystem)
        {
            // The UTC tick count names the folder, so each call gets a new folder unless two calls
            // land in the same tick. CreateDirectory also creates the ZenlelioLogs and zipped
            // parent folders when needed.
            var folderName = DateTime.UtcNow.Ticks.ToString();
            var directoryInfo = fileSystem.Directory.CreateDirectory(fileSystem.Path.Combine(fileSystem.Path.GetTempPath(), "ZenlelioLogs", "zipped", folderName));
            
            return directoryInfo.FullName;
        }
    }
}
