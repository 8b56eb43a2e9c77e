/*
 * Pairs one filter with the set of file paths it matched, so FilterEngine can read each filter's
 * options next to its results and detect filters that matched nothing. It keeps the set it was
 * given, not a copy.
 */
#region namespaces

using System.Collections.Generic;
using System.Diagnostics;

#endregion

namespace Zenlelio.PA.TWX.Shared.Modules.LogExport
{
    [DebuggerDisplay("{FilteredFiles.Count} {Filter.WildcardPath}")]
    public class FilterBag
    {
        public FilterBag(Filter filter, HashSet<string> filteredFiles)
        {
            Filter = filter;
            FilteredFiles = filteredFiles;
        }

        public Filter Filter { get; }
        public HashSet<string> FilteredFiles { get; }
    }
}
