using System.IO;

namespace Zenlelio.Micro.Utilities
{
    /// <summary>Paths of files relative to a folder.</summary>
    public static class PathHelper
    {
        /// <summary>
        /// The path of the file relative to the folder of <paramref name="from"/> (such as
        /// "blocks\a.czi" or "..\a.czi"); the full path when they are on different roots.
        /// </summary>
        public static string GetRelativePath(FileInfo from, FileInfo file)
        {
            var folder = from.DirectoryName;
            if (!folder.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                folder += Path.DirectorySeparatorChar;
            }

            var folderUri = new Uri(folder);
            var fileUri = new Uri(file.FullName);
            if (!string.Equals(folderUri.Scheme, fileUri.Scheme, StringComparison.OrdinalIgnoreCase))
            {
                return file.FullName;
            }

            var relative = Uri.UnescapeDataString(folderUri.MakeRelativeUri(fileUri).ToString());
            return relative.Replace('/', Path.DirectorySeparatorChar);
        }
    }
}
