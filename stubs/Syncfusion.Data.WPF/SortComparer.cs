// Stand-in for Syncfusion.Data.WPF: the custom sort comparers of a grid (a property and the comparer
// that orders its values). Only the members the calnera code calls.
using System.Collections;
using System.Collections.ObjectModel;

namespace Syncfusion.Data
{
    /// <summary>Orders the values of one property; without a comparer the values compare themselves.</summary>
    public class SortComparer
    {
        public string PropertyName { get; set; }

        public IComparer Comparer { get; set; }
    }

    public class SortComparers : ObservableCollection<SortComparer>
    {
    }
}
