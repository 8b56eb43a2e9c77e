/*
 * Turns absolute paths into paths relative to a root directory, with backslashes, to be used as
 * the virtual directory argument for uploads.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Zenlelio.PA.TWX.Shared.Modules.LogExport
{
    [DebuggerDisplay("{DirectoryPath}")]
    public class VirtualDirectoryHelper
    {
        public VirtualDirectoryHelper(string directoryPath)
        {
            DirectoryPath = directoryPath ?? throw new ArgumentNullException(nameof(directoryPath));
        }

        public string DirectoryPath { get; set; }

        /// <summary>
        /// Uri.MakeRelativeUri treats a root without a trailing separator as a file inside its
        /// parent, so the last folder name appears in the result. Example: root
        /// C:\Temp\ZenlelioLogs with target C:\Temp\ZenlelioLogs\zipped\1 gives
        /// ZenlelioLogs\zipped\1. Passing the root itself gives an empty string, which is replaced
        /// by ZenlelioLogs.
        /// </summary>
        public string GetRelativePath(string targetPath)
        {
            if (targetPath == null) throw new ArgumentNullException(nameof(targetPath));

            var target = new Uri(targetPath, UriKind.Absolute);
            var root = new Uri(DirectoryPath, UriKind.Absolute);

            var result = root.MakeRelativeUri(target);

            var resultString = result.OriginalString.Replace('/', '\\');

            return string.IsNullOrEmpty(resultString)
                ? Path.GetFileName(DirectoryPath.TrimEnd('\\', '/'))
                : resultString;
        }
    }
}
