/*
 * Turns the configured export filters into a de-duplicated set of files to export. For each filter
 * it expands the wildcard path with Glob over the injected file system, walks into any directories
 * that match, and can drop files last written outside the settings' date range. GetFilteredFiles
 * merges the results of all filters in order. A censoring filter takes over a file that an earlier
 * filter already added, and EmptyBagDetected is raised for every filter that matched nothing.
 */
#region namespaces

using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using Ganss.IO;
using NLog;

#endregion

namespace Zenlelio.PA.TWX.Shared.Modules.LogExport
{
    public class FilterEngine
    {
        private static readonly ILogger Log = LogManager.GetLogger(nameof(FilterEngine));

        /// <summary>
        /// Raised with the filter's wildcard path; LogExportComponent gathers these paths for its
        /// not-found log.
        /// </summary>
        public event EventHandler<string> EmptyBagDetected;
        public ExportSettings Settings { get; }
        public IFileSystem FileSystem { get; }

        public FilterEngine(ExportSettings settings, IFileSystem fileSystem)
        {
            Settings = settings ?? throw new ArgumentNullException(nameof(settings));
            FileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        }

        private FilterBag CreateBag(Filter filter)
        {
            // Building the HashSet runs the lazy file query right away and removes any path it
            // yields twice.
            return new FilterBag(filter, new HashSet<string>(GetRestrictedFiles(filter)));
        }

        private IEnumerable<string> GetRestrictedFiles(Filter filter)
        {
            var wildcardMatchingFiles = GetFilesByFilter(filter);

            // Whether dates are checked is decided per filter, so some filters can export files of
            // any age.
            if (filter.ApplyDateFilter)
            {
                foreach (var file in wildcardMatchingFiles)
                {
                    if (IfFileExceedsDateRange(file))
                    {
                        Log.Trace(file + " discarded by date range check on LastWriteTime.");
                        continue;
                    }

                    Log.Trace(file + " passes date filter.");
                    yield return file;
                }
            }
            else
            {
                foreach (var file in wildcardMatchingFiles)
                {
                    Log.Trace(file + " passes restrictions.");
                    yield return file;
                }
            }
        }

        /// <summary>
        /// The accepted range runs from midnight at the start of From's day to midnight after To's
        /// day. For example, From and To on the same day accept writes from that day's 00:00 up to
        /// the next day's 00:00.
        /// </summary>
        private bool IfFileExceedsDateRange(string file)
        {
            var fileInfo = new FileInfo(file);

            return fileInfo.LastWriteTime.Ticks < Settings.From.Date.Ticks ||
                   fileInfo.LastWriteTime.Ticks > Settings.To.Date.AddHours(24).Ticks;
        }

        private IEnumerable<string> GetFilesByFilter(Filter filter)
        {
            foreach (var file in GetFilesRecursive(filter.WildcardPath))
                yield return file;
        }

        private IEnumerable<string> GetFilesRecursive(string path)
        {
            var fileSystemInfos = Glob.Expand(path, true, false, FileSystem);
            
            foreach (var s in fileSystemInfos)
            {
                var fullPath = s.FullName;

                if (FileSystem.File.Exists(fullPath))
                {
                    yield return fullPath;
                    continue;
                }

                // A matched directory is expanded again with "*" added, so every file below it is
                // returned, however deep.
                if (FileSystem.Directory.Exists(fullPath))
                {
                    var innerFiles = GetFilesRecursive(Path.Combine(fullPath, "*"));

                    foreach (var innerFile in innerFiles) yield return innerFile;
                }
            }
        }

        /// <summary>
        /// Results start empty and use ExportFile.FileComparer. When an equal entry is already
        /// present, Add leaves it unchanged, so only a censoring filter swaps an earlier entry out
        /// by removing it and adding its own.
        /// </summary>
        public HashSet<ExportFile> GetFilteredFiles()
        {
            var files = new HashSet<ExportFile>(ExportFile.FileComparer);

            // Select is lazy, so each bag is built, and the disk scanned for it, only when the
            // loop reaches that filter.
            var filteredFilterBags = Settings.Filters.Select(filter => CreateBag(filter));

            foreach (var filterBag in filteredFilterBags)
            {
                Log.Debug("Collecting files using filter " + filterBag.Filter.WildcardPath + ".");

                if (filterBag.FilteredFiles.Count > 0)
                    foreach (var file in filterBag.FilteredFiles)
                    {
                        var newFile = new ExportFile(file, filterBag.Filter.ApplyCensorship);

                        if (files.Contains(newFile) && newFile.Censor)
                        {
                            Log.Debug(newFile.File + " is being replaced by rule " +
                                      filterBag.Filter.WildcardPath +
                                      " because a censorship rule was applied to the file.");
                            files.Remove(newFile);
                        }

                        Log.Trace("File " + newFile.File + " added to results by path " +
                                  filterBag.Filter.WildcardPath + ".");
                        files.Add(newFile);
                    }
                else
                {
                    Log.Warn("No file found for expression " + filterBag.Filter.WildcardPath);
                    EmptyBagDetected?.Invoke(this, filterBag.Filter.WildcardPath);
                }
            }

            return files;
        }
    }
}
