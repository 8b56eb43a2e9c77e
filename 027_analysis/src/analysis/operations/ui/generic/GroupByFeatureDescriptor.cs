using calnera.analysis.ui.wpf;
using calnera.analysisoperations.grouping;

namespace analysis.operations.ui.generic
{
    /// <summary>
    /// Settings descriptor of the group-by-feature operation: its settings control is built over
    /// <see cref="GroupByFeatureViewModel"/>, the operation's editor.
    /// </summary>
    class GroupByFeatureDescriptor : GenericPropertyControlDescriptor<GroupByFeatureOperation>
    {
        public GroupByFeatureDescriptor() : base((ex, op) => new GroupByFeatureViewModel(ex, op))
        {
        }
    }
}
