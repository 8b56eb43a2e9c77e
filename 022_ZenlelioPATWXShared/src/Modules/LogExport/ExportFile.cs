/*
 * Pairs a file path with a censor flag and an optional filter bag, plus a comparer that treats two
 * entries as the same file when their paths match.
 */
using System.Collections.Generic;

namespace Zenlelio.PA.TWX.Shared.Modules.LogExport
{
    public class ExportFile
    {
        public ExportFile(string file, bool censor)
        {
            File = file;
            Censor = censor;
        }

        public string File { get; }
        public bool Censor { get; }
        public FilterBag FilterBag { get; set; }

        public static IEqualityComparer<ExportFile> FileComparer { get; } = new FileEqualityComparer();

        /// <summary>
        /// Equality looks only at File, with ordinal string comparison, and ignores Censor and
        /// FilterBag. A HashSet using this comparer keeps the first entry added for a path.
        /// </summary>
        private sealed class FileEqualityComparer : IEqualityComparer<ExportFile>
        {
            public bool Equals(ExportFile x, ExportFile y)
            {
                if (ReferenceEquals(x, y)) return true;
                if (ReferenceEquals(x, null)) return false;
                if (ReferenceEquals(y, null)) return false;
                if (x.GetType() != y.GetType()) return false;
                return x.File == y.File;
            }

            public int GetHashCode(ExportFile obj)
            {
                // A null path hashes to 0, which matches two null-path entries of the same type
                // comparing equal.
                return (obj.File != null ? obj.File.GetHashCode() : 0);
            }
        }
    }
}
