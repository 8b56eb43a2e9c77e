using System;
using System.IO;

namespace Zenlelio.PA.Toolkit.Common.Utility
{
    /// <summary>File path helpers.</summary>
    public static class PathHelper
    {
        /// <summary>
        /// A new, not yet existing file name in the user's temp folder with the given extension
        /// (with or without its dot).
        /// </summary>
        public static string GetTempFile(string extension)
        {
            var name = Guid.NewGuid().ToString("N") + "." + extension.TrimStart('.');
            return Path.Combine(Path.GetTempPath(), name);
        }
    }
}
