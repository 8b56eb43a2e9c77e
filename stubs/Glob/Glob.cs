// Stand-in for the Glob library with namespace Ganss.IO (package "Glob.cs"), which is not served
// here. Glob.Expand(pattern, ignoreCase, dirOnly, fileSystem) matches a path pattern with *, ?
// and ** segments against the file system and yields the matching files and directories.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Text.RegularExpressions;

namespace Ganss.IO
{
    public class Glob
    {
        public static IEnumerable<IFileSystemInfo> Expand(string pattern, bool ignoreCase, bool dirOnly, IFileSystem fileSystem)
        {
            if (string.IsNullOrEmpty(pattern)) yield break;
            fileSystem = fileSystem ?? new FileSystem();
            var normalized = pattern.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
            var root = Path.GetPathRoot(normalized) ?? string.Empty;
            var segments = normalized.Substring(root.Length).Split(new[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
            var start = root.Length > 0 ? root : fileSystem.Directory.GetCurrentDirectory();
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var path in ExpandFrom(fileSystem, start, segments, 0, ignoreCase))
            {
                if (!seen.Add(path)) continue;
                if (fileSystem.Directory.Exists(path))
                    yield return fileSystem.DirectoryInfo.New(path);
                else if (!dirOnly && fileSystem.File.Exists(path))
                    yield return fileSystem.FileInfo.New(path);
            }
        }

        private static IEnumerable<string> ExpandFrom(IFileSystem fs, string directory, string[] segments, int index, bool ignoreCase)
        {
            if (index == segments.Length)
            {
                yield return directory;
                yield break;
            }
            var segment = segments[index];
            if (segment == "**")
            {
                foreach (var path in ExpandFrom(fs, directory, segments, index + 1, ignoreCase))
                    yield return path;
                if (!fs.Directory.Exists(directory)) yield break;
                foreach (var sub in SafeEntries(() => fs.Directory.GetDirectories(directory)))
                    foreach (var path in ExpandFrom(fs, sub, segments, index, ignoreCase))
                        yield return path;
                yield break;
            }
            if (segment.IndexOfAny(new[] { '*', '?' }) < 0)
            {
                var next = Path.Combine(directory, segment);
                if (index == segments.Length - 1 ? fs.File.Exists(next) || fs.Directory.Exists(next) : fs.Directory.Exists(next))
                    foreach (var path in ExpandFrom(fs, next, segments, index + 1, ignoreCase))
                        yield return path;
                yield break;
            }
            if (!fs.Directory.Exists(directory)) yield break;
            var regex = new Regex("^" + Regex.Escape(segment).Replace("\\*", ".*").Replace("\\?", ".") + "$", ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None);
            var entries = index == segments.Length - 1
                ? SafeEntries(() => fs.Directory.GetFileSystemEntries(directory))
                : SafeEntries(() => fs.Directory.GetDirectories(directory));
            foreach (var entry in entries.Where(e => regex.IsMatch(Path.GetFileName(e))))
                foreach (var path in ExpandFrom(fs, entry, segments, index + 1, ignoreCase))
                    yield return path;
        }

        private static IEnumerable<string> SafeEntries(Func<IEnumerable<string>> entries)
        {
            try
            {
                return entries().ToList();
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return Enumerable.Empty<string>();
            }
        }
    }
}
