/*
 * Unpacks zip archives entry by entry and raises started, completed and failure events for each
 * entry. A failure handler can stop the run by clearing ContinueRunning, which defaults to true,
 * so by default a failure skips that entry and extraction goes on. A static helper reads the
 * manifest lines of an archive.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Collections.Generic;
using System.Linq;

namespace DrameVo.Installer
{
    internal class ZipEventArgs : EventArgs
    {
        public ZipEventArgs(ZipArchiveEntry entry)
        {
            Entry = entry;
        }

        public ZipEventArgs(ZipArchiveEntry entry, Exception ex)
        {
            Entry = entry;
            Exception = ex;
        }

        public string Name { get { return Entry.FullName; } }
        public ZipArchiveEntry Entry { get; }
        public Exception Exception { get; }
        public bool ContinueRunning { set; get; } = true;
    }

    internal class ZipHelper
    {
        /// <summary>
        /// Returns the lines of the manifest.mf entry, or null when the archive has no such entry.
        /// Open and read errors are thrown to the caller.
        /// </summary>
        public static string[] ExtractManifest(string filename)
        {
            using (FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read))
            using (ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Read))
            {
                var manifestEntry = archive.GetEntry("manifest.mf");
                if (manifestEntry == null) return null;
                var manifestLines = new List<string>();
                using (var entryStream = manifestEntry.Open())
                using (var reader = new StreamReader(entryStream))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                        manifestLines.Add(line);
                }
                return manifestLines.ToArray();
            }
        }

        public void ExtractZip(string filename, string targetDirectory, System.Func<string, bool> filter = null)
        {
            using (FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read))
            using (ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Read))
            {
                IEnumerable<ZipArchiveEntry> entries = archive.Entries;
                if (filter != null)
                    entries = entries.Where(entry => filter(entry.FullName));

                // An empty target means the current folder. The trailing separator keeps the
                // prefix test below from accepting a sibling folder, for example "plugins2" when
                // the target is "plugins".
                var baseDirectory = Path.GetFullPath(string.IsNullOrEmpty(targetDirectory) ? "." : targetDirectory);
                if (!baseDirectory.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                    baseDirectory += Path.DirectorySeparatorChar;

                foreach (var entry in entries)
                {
                    try
                    {
                        OnFileStarted(entry);

                        // Entries whose resolved path escapes the target, such as "../x.dll",
                        // throw and are passed to the failure handling like any other error.
                        var destinationPath = Path.GetFullPath(Path.Combine(baseDirectory, entry.FullName));
                        if (!destinationPath.StartsWith(baseDirectory, StringComparison.OrdinalIgnoreCase))
                            throw new IOException("Entry is outside the target directory: " + entry.FullName);
                        Directory.CreateDirectory(Path.GetDirectoryName(destinationPath));
                        // A folder entry ("sub/") has no name of its own; its folder is made above.
                        if (entry.Name.Length == 0)
                            continue;
                        entry.ExtractToFile(destinationPath, overwrite: true);

                        OnCompletedFile(entry);
                    }
                    catch (Exception ex)
                    {
                        // False from the handlers ends the whole extraction, and entries not yet
                        // processed are skipped.
                        if (!OnFileFailure(entry, ex))
                            return; // canceled
                    }
                }
            }
        }

        protected virtual void OnFileStarted(ZipArchiveEntry entry)
        {
            FileStarted?.Invoke(this, new ZipEventArgs(entry));
        }

        protected virtual void OnCompletedFile(ZipArchiveEntry entry)
        {
            FileCompleted?.Invoke(this, new ZipEventArgs(entry));
        }

        /// <summary>
        /// Returns the ContinueRunning value after all handlers have run, which is true when nobody
        /// is subscribed.
        /// </summary>
        protected virtual bool OnFileFailure(ZipArchiveEntry entry, Exception ex)
        {
            var args = new ZipEventArgs(entry, ex);
            FileFailure?.Invoke(this, args);
            return args.ContinueRunning;
        }

        public event EventHandler<ZipEventArgs> FileStarted;
        public event EventHandler<ZipEventArgs> FileCompleted;
        public event EventHandler<ZipEventArgs> FileFailure;
    }
}
