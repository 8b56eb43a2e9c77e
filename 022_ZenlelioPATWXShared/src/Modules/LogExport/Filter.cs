/*
 * Describes one export filter: a wildcard path and whether date filtering and censoring apply to
 * the files it matches. It has no equality override, so sets of filters compare by reference.
 */
using System.Diagnostics;

namespace Zenlelio.PA.TWX.Shared.Modules.LogExport
{
    /// <summary>
    /// Shows the flags and the path in the debugger instead of the bare type name.
    /// </summary>
    [DebuggerDisplay("censor: {" + nameof(ApplyCensorship) + "}" + ", dateFilter: {" + nameof(ApplyDateFilter) + "}" +
                     ", path: {" + nameof(WildcardPath) +"}")]
    public class Filter
    {
        public Filter(string wildcardPath, bool applyDateFilter, bool applyCensorship)
        {
            WildcardPath = wildcardPath;
            ApplyDateFilter = applyDateFilter;
            ApplyCensorship = applyCensorship;
        }
        
        public string WildcardPath { get; set; }
        public bool ApplyDateFilter { get; set; }
        public bool ApplyCensorship { get; set; }
    }
}
