using calnera.analysis.core;
using calnera.analysis.ui;
using calnera.analysisui.documents;
// using calnera.objectstore.messages.types; (not in this code base; nothing of it is used here)
// using calnera.objectstore.samples; (not in this code base; nothing of it is used here)
// using calnera.objectstore.view.UI; (not in this code base; nothing of it is used here)
// using calnera.objectstore.view.UI.pipeline; (not in this code base; nothing of it is used here)
using System.Windows.Forms;

namespace calnera.analysisui.multiRunPanel
{
    public enum MultiRunItemState
    {
        /// <summary>
        /// None is zero, the default before any state is assigned. PartiallyCompleted is separate
        /// from both Completed and Failed.
        /// </summary>
        None,
        Queued,
        Running,
        Completed,
        Cancelling,
        Failed,
        PartiallyCompleted,
        AggregationDataAlreadyPresent
    }
}
