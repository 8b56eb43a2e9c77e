/*
 * Inspects the files chosen for import and fills an ImportProblem with the scope infos each file
 * yields, the files that could not be read, and boolean summaries of how uniform those scopes are.
 * Analyze opens each file through the registry's reader factory via getImportScopeInfos. That
 * helper also removes sibling files of a multi-file set from the caller's array and attaches
 * sparse regions to scopes. A ScopedFactoryAndReader closes the reader after each file. Update
 * recomputes the same flags from an already filled ImportInfoList, and Max supplies the pixel-type
 * ordering used by the import routines.
 */
using calnera.ImageAbstraction;
using calnera.MediaHandler;
using PixelType = calnera.MediaHandler.PixelType;
// using importexportcore.store; (absent namespace; nothing of it is used here)
using System;
using System.Collections.Generic;
using System.IO;

namespace importexportcore.util
{
    public class ImportProblemAnalyzer
    {
        public ImportProblemAnalyzer(IMediaHandlerRegistry registry)
        {
            m_registry = registry;
        }

        /// <summary>
        /// Asked by getImportScopeInfos for the reader factory of each file that Analyze actually
        /// opens.
        /// </summary>
        private IMediaHandlerRegistry m_registry;

        /// <summary>
        /// When true, Analyze opens only the first readable file and clones its scope infos for
        /// every later file, replacing only Filename. Per-file progress is then dropped and the
        /// root monitor is finished only at the end. Analyze sets this to false once a multi-file
        /// reader is met, and the property keeps that value after the call.
        /// </summary>
        public bool AssumeSameStructure { get; set; }

        /// <summary>
        /// Holds the factory and reader opened for one file so that a using block closes the reader
        /// whichever early return getImportScopeInfos takes. Close runs only when both were
        /// obtained, and any exception it throws is swallowed.
        /// </summary>
        private class ScopedFactoryAndReader : IDisposable
        {
            public IMediaReaderFactory factory = null;
            public IImageReader reader = null;

            public void Dispose()
            {
                if (factory != null && reader != null)
                {
                    try
                    {
                        factory.Close(reader);
                    }
                    catch (Exception exp)
                    {
                        // no-op
                    }
                }
            }
        }

        /// <summary>
        /// Appends to problem rather than resetting it: the &amp;= flags can only turn from true to
        /// false and the |= flags only from false to true, so their starting values come from
        /// problem. A null problem returns before BeginTask, and filesToImport must not be null.
        /// </summary>
        public void Analyze(ImportProblem problem, string[] filesToImport, IProgressMonitor monitor)
        {
            if (problem == null)
                return;

            monitor.BeginTask("", filesToImport.Length);

            ImportScopeInfo firstImportScopeInfo = null;
            ImportScopeInfo[] firstScopeInfos = null;

            IProgressMonitor rootMonitor = monitor;

            // rootMonitor is still polled for cancellation while per-file progress goes to the
            // null monitor.
            if (AssumeSameStructure)
                monitor = new NullProgressMonitor();

            foreach (string file in filesToImport)
            {
                // CheckMultifileConflicts nulls entries that a multi-file reader has already
                // covered, so those files are skipped here.
                if (file == null)
                    continue;

                if (rootMonitor.IsCanceled)
                    break;

                try
                {
                    // Path.GetFileName can throw on paths with invalid characters, so the full
                    // string is shown instead.
                    monitor.Task = Path.GetFileName(file);
                }
                catch (Exception exp)
                {
                    monitor.Task = file;
                }

                ImportScopeInfo[] scopeInfos = null;
                string error = null;

                // Cloning avoids opening the file: every later file gets copies of all scopes of
                // the first file that produced a result.
                if (AssumeSameStructure && firstScopeInfos != null)
                {
                    scopeInfos = new ImportScopeInfo[firstScopeInfos.Length];
                    for (int i = 0; i < firstScopeInfos.Length; ++i)
                    {
                        scopeInfos[i] = firstScopeInfos[i].CreateCopy();
                        scopeInfos[i].Filename = file;
                    }
                }
                else
                {
                    bool wasMultiFile;
                    using (ScopedFactoryAndReader factoryAndReader = new ScopedFactoryAndReader())
                    {
                        scopeInfos = getImportScopeInfos(factoryAndReader, m_registry, file, filesToImport, out wasMultiFile, ref error);
                    }

                    // A multi-file set's structure cannot stand in for other files, so cloning is
                    // switched off for the rest of this call and for later calls.
                    if (wasMultiFile)
                        AssumeSameStructure = false; // we might be able to optimize several multi-scope-files
                }

                // null means getImportScopeInfos failed before producing scopes. An empty array
                // instead adds nothing, yet it still becomes firstScopeInfos.
                if (scopeInfos == null)
                {
                    if (error != null)
                        problem.UnsupportedFiles.Add(file + ": " + error);
                    else
                        problem.UnsupportedFiles.Add(file + ": unknown error");

                    monitor.Worked();
                    continue;
                }

                if (firstScopeInfos == null)
                    firstScopeInfos = scopeInfos;

                var count = scopeInfos.Length;
                for (int i = 0; i < count; ++i)
                {
                    var info = scopeInfos[i];
                    // The file name is recorded without a message and the file's remaining scopes
                    // are skipped, but scopes already added stay in ImportInfoList.
                    if (info == null)
                    {
                        problem.UnsupportedFiles.Add(file);
                        monitor.Worked();
                        break;
                    }

                    problem.ImportInfoList.Add(info);

                    if (firstImportScopeInfo == null)
                        firstImportScopeInfo = info;

                    problem.onePlane &= info.planes == 1;
                    problem.oneFrame &= info.frames == 1;
                    problem.oneChannel &= info.channels == 1;
                    // Here oneScope depends on how many scopes the file has, whereas Update
                    // derives it from each info's scope index.
                    problem.oneScope &= count == 1;

                    problem.samePlanes &= info.planes == firstImportScopeInfo.planes;
                    problem.sameFrames &= info.frames == firstImportScopeInfo.frames;
                    problem.sameChannels &= info.channels == firstImportScopeInfo.channels;
                    problem.sameWidth &= info.width == firstImportScopeInfo.width;
                    problem.sameHeight &= info.height == firstImportScopeInfo.height;
                    problem.samePixeltype &= info.pixelType == firstImportScopeInfo.pixelType;

                    problem.hasSparseFile |= info.isSparseFile;
                    problem.hasWellPlate |= info.IsOnWellPlate;
				}

                // custom marks the target pixel type as not yet chosen; the import routines later
                // resolve it to the largest input type.
                problem.TargetFile.PixelType = PixelType.custom;
                monitor.Worked();
            }// for each file

            // Counts scopes across all files, so a single file with two scopes gives false.
            problem.oneImage = problem.ImportInfoList.Count == 1;

            // Blank entries include those nulled as multi-file siblings, so a multi-file set
            // selected as a whole, with its siblings nulled, still counts as one file.
            problem.oneFile = ContainsSingleString(filesToImport);

            if (AssumeSameStructure)
                rootMonitor.Done();
        }

        /// <summary>
        /// Resets the flags and recomputes them from ImportInfoList alone, without opening files,
        /// so it can follow edits to that list. Unlike Analyze, oneFile compares every info's
        /// Filename with the first one, and UnsupportedFiles is left untouched.
        /// </summary>
        public void Update(ImportProblem problem)
        {
            problem.ResetFlags();

            ImportScopeInfo firstImportScopeInfo = null;

            foreach (ImportScopeInfo info in problem.ImportInfoList)
            {
                if (firstImportScopeInfo == null)
                    firstImportScopeInfo = info;

                problem.oneFile &= info.Filename == firstImportScopeInfo.Filename;
                problem.onePlane &= info.planes == 1;
                problem.oneFrame &= info.frames == 1;
                problem.oneChannel &= info.channels == 1;
                problem.oneScope &= info.scope == 0;

                problem.samePlanes &= info.planes == firstImportScopeInfo.planes;
                problem.sameFrames &= info.frames == firstImportScopeInfo.frames;
                problem.sameChannels &= info.channels == firstImportScopeInfo.channels;
                problem.sameWidth &= info.width == firstImportScopeInfo.width;
                problem.sameHeight &= info.height == firstImportScopeInfo.height;
                problem.samePixeltype &= info.pixelType == firstImportScopeInfo.pixelType;

                problem.hasSparseFile |= info.isSparseFile;
                problem.hasWellPlate |= info.IsOnWellPlate;
            }

            problem.TargetFile.PixelType = PixelType.custom;
            problem.oneImage = problem.ImportInfoList.Count == 1;
        }

        /// <summary>
        /// Orders pixel types by their underlying integer value and treats custom as having no
        /// value: Max(custom, t) and Max(t, custom) return t, and Max(custom, custom) returns
        /// custom.
        /// </summary>
        public static PixelType Max(PixelType val1, PixelType val2)
        {
            if (val1 == PixelType.custom)
                return val2;
            if (val2 == PixelType.custom)
                return val1;
            return (PixelType)Math.Max((int)val1, (int)val2);
        }

        /// <summary>
        /// Nulls each entry of filesToImport, other than currentFile, that also appears in
        /// multifiles, so Analyze skips files already read through the multi-file reader. Both the
        /// caller's array and multifiles are changed in place. The two-pointer walk finds every
        /// match only when filesToImport is already in the same logical order; null entries are
        /// stepped over.
        /// </summary>
        private static void CheckMultifileConflicts(string[] filesToImport, string currentFile, string[] multifiles)
        {
            Array.Sort(multifiles, LogicalStringCompare.Instance);

            // detect exact duplicates, cross-platform safe
            int ptr1 = 0; // filesToImport
            int ptr2 = 0; // multifiles

            var arr1 = filesToImport;
            var arr2 = multifiles;

            while (ptr1 < arr1.Length && ptr2 < arr2.Length)
            {
                string str1 = arr1[ptr1];
                string str2 = arr2[ptr2];

                // Matching uses exact string equality; the logical comparison only decides which
                // pointer advances.
                if (str1 == str2 && str1 != currentFile)
                {
                    arr1[ptr1] = null; // Found duplicate
                    ptr1++;
                    ptr2++;
                }
                else
                {
                    // Example: filesToImport {a1, a2, b1}, current a1, sorted multifiles {a1, a2}.
                    // a1 equals a1 but is current, so ptr2 advances; a1 < a2 advances ptr1; a2
                    // matches and is nulled, giving {a1, null, b1}.
                    if (str1 == null || LogicalStringCompare.Instance.Compare(str1, str2) < 0)
                        ptr1++; // Move ptr1 forward
                    else
                        ptr2++; // Move ptr2 forward
                }
            }
        }

        /// <summary>
        /// Opens filename and returns the valid scope infos it exposes, each tagged with the file
        /// name, the factory and the well-setup flag. Any failure before scopes are read sets error
        /// and returns null, while a scope whose info cannot be read is dropped without a message.
        /// The reader stays open in factoryAndReader for the caller to close.
        /// </summary>
        private static ImportScopeInfo[] getImportScopeInfos(
            ScopedFactoryAndReader factoryAndReader,
            IMediaHandlerRegistry registry,
            string filename,
            string[] filesToImport,
            out bool wasMultiFile,
            ref string error)
        {
            wasMultiFile = false;

            try
            {
                factoryAndReader.factory = registry.GetMediaReaderFactory(filename);
            }
            catch (Exception exp)
            {
                error = exp.Message;
                return null;
            }

            if (factoryAndReader.factory == null)
            {
                error = "No media handler found";
                return null;
            }

            try
            {
                factoryAndReader.reader = factoryAndReader.factory.Open(filename);
            }
            catch (Exception exp)
            {
                error = exp.Message;
                return null;
            }

            if (factoryAndReader.reader == null)
            {
                error = "Could not open file";
                return null;
            }

            int count;
            bool isSparseFile;

            try
            {
                // wasMultiFile is set once siblings are pruned, so it stays true even if
                // ScopeCount or IsSparseFile then throw.
                if (factoryAndReader.reader.IsMultiFile)
                {
                    string[] multifiles = factoryAndReader.reader.GetMultiFiles();
                    CheckMultifileConflicts(filesToImport, filename, multifiles);
                    wasMultiFile = true;
                }

                count = factoryAndReader.reader.ScopeCount;
                isSparseFile = factoryAndReader.reader.IsSparseFile;
            }
            catch (Exception exp)
            {
                error = exp.Message;
                return null;
            }

            // A failed GetScopeInfo leaves a null slot, so indices still match the Scope numbers
            // of the regions in SetSparseFileRegions.
            ImportScopeInfo[] scopeInfos = new ImportScopeInfo[count];
            for (int i = 0; i < count; ++i)
            {
                ImportScopeInfo info = null;
                try
                {
                    info = factoryAndReader.reader.GetScopeInfo(i);
                    info.Filename = filename;
                    info.factory = factoryAndReader.factory;
                    info.IsOnWellPlate = factoryAndReader.reader.HasWellSetup;
                    scopeInfos[i] = info;
                }
                catch (Exception exp)
                {
                    scopeInfos[i] = null;
                }
            }

            // A failure here discards every scope of the file, not only its sparse data.
            if (isSparseFile)
            {
                try
                {
                    SetSparseFileRegions(factoryAndReader.reader.GetSparseFileRegions(), scopeInfos);
                }
                catch (Exception exp)
                {
                    error = exp.Message;
                    return null;
                }
            }

            List<ImportScopeInfo> infos = new List<ImportScopeInfo>();
            foreach (ImportScopeInfo info in scopeInfos)
            {
                // Null slots and infos that fail IsValid are removed, so the result can be shorter
                // than ScopeCount, or empty.
                if (info != null && info.IsValid())
                    infos.Add(info);
            }

            return infos.ToArray();
        }

        /// <summary>
        /// Buckets regions by their Scope index. Regions with an out-of-range index, or pointing at
        /// a null slot, are dropped, and a scope that receives none is marked not sparse. Example:
        /// three scopes and regions with Scope 0, 0, 2 and 5 give scope 0 two regions and scope 2
        /// one; scope 1 gets isSparseFile false and the region for 5 is ignored.
        /// </summary>
        private static void SetSparseFileRegions(SparseFileRegion[] allRegions, ImportScopeInfo[] scopeInfos)
        {
            List<SparseFileRegion>[] regions = new List<SparseFileRegion>[scopeInfos.Length];

            for (int i = 0; i < regions.Length; ++i)
                regions[i] = new List<SparseFileRegion>();

            for (int i = 0; i < allRegions.Length; ++i)
            {
                SparseFileRegion region = allRegions[i];
                if (region.Scope >= 0 && region.Scope < regions.Length && scopeInfos[region.Scope] != null)
                    regions[region.Scope].Add(region);
            }

            for (int i = 0; i < regions.Length; ++i)
            {
                if (scopeInfos[i] != null)
                {
                    if (regions[i].Count > 0)
                        scopeInfos[i].Regions = regions[i].ToArray();
                    else
                        scopeInfos[i].isSparseFile = false;
                }
            }
        }

        /// <summary>
        /// True when exactly one entry is not null, empty or whitespace; the loop stops at the
        /// second such entry. {"a", null, " "} gives true, and an empty array gives false.
        /// </summary>
        private static bool ContainsSingleString(string[] arr)
        {
            int nonEmptyCount = 0;
            for (int i = 0; i < arr.Length; ++i)
            {
                if (!String.IsNullOrWhiteSpace(arr[i]))
                    ++nonEmptyCount;

                if (nonEmptyCount > 1)
                    return false;
            }
            return nonEmptyCount == 1;
        }
    }
}
