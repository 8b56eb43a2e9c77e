/*
 * Models a whole plate row whose notifications and status text are drawn from its wells and,
 * through them, their fields. The status text names the well and field in progress, or the point
 * where a stopped run halted. It reads the children's states as they are when UpdateStatusString
 * runs, so it reflects them only as of its last call. Error status comes from this plate's own
 * counts, not from its wells.
 */
namespace calnera.analysisui.multiRunPanel
{
    internal class WellPlateViewModel : BaseWellElementViewModel
    {
        public List<WellViewModel> Wells { get; } = [];

        public override IEnumerable<Notification> GetNotifications()
        {
            // The chain is walked each time the result is enumerated, so every enumeration
            // reflects the wells' current lists.
            return Wells.SelectMany(well => well.GetNotifications());
        }

        internal override void UpdateStatusString()
        {

            switch (State)
            {
                case MultiRunItemState.Cancelling:
                    StatusText = Resources.ResourceStrings.MultiRunPanel_WellHeader_CancellingLabel;
                    break;
                case MultiRunItemState.Running:
                    // Finds the first running well, then the first running field inside that well
                    // only; a running well B2 with a running field 3 gives B2: 3 in the running
                    // text.
                    var currentlyRunningWell = Wells.FirstOrDefault(wellVM => wellVM.State == MultiRunItemState.Running);
                    var currentlyRunningField = currentlyRunningWell?.Fields.FirstOrDefault(fieldVM => fieldVM.State == MultiRunItemState.Running);
                    // If there is no running well, or no running field in it, the text is cleared
                    // rather than naming a partial position.
                    if (currentlyRunningField == null || currentlyRunningWell == null)
                    {
                        StatusText = string.Empty;
                    }
                    else
                    {
                        StatusText = string.Format(Resources.ResourceStrings.MultiRunPanel_Base_RunningLabel, currentlyRunningWell.Label + ": " + currentlyRunningField.Label);
                    }
                    break;
                case MultiRunItemState.Completed:
                    StatusText = string.Format(Resources.ResourceStrings.MultiRunPanel_Base_FinishedLabel, RunTimeAsString());
                    break;
                case MultiRunItemState.AggregationDataAlreadyPresent:
                    StatusText = Resources.ResourceStrings.MultiRunPanel_Base_AggregationDataAlreadyPresent;
                    break;
                case MultiRunItemState.Failed:
                    // A failed plate shows the failed text when it has errors and the finished
                    // text otherwise, which matches the check in WellViewModel.
                    if (!HasError)
                    {
                        StatusText = string.Format(Resources.ResourceStrings.MultiRunPanel_Base_FinishedLabel, RunTimeAsString());
                    }
                    else
                    {
                        StatusText = string.Format(Resources.ResourceStrings.MultiRunPanel_Base_FailedLabel, RunTimeAsString());
                    }
                    break;
                case MultiRunItemState.Queued:
                    StatusText = Resources.ResourceStrings.MultiRunPanel_Base_WaitingLabel;
                    break;
                case MultiRunItemState.None:
                case MultiRunItemState.PartiallyCompleted:
                    // The first well that is not Completed or Failed, and its first such field,
                    // mark where the run stopped; if every well is finished, or that well has no
                    // unfinished field, the text stays empty.
                    var lastRunningWell = Wells.FirstOrDefault(wellVM => !wellVM.IsCompletedOrFailed());
                    var lastRunningField = lastRunningWell?.Fields.FirstOrDefault(fieldVM => !fieldVM.IsCompletedOrFailed());

                    if (lastRunningField == null || lastRunningWell == null)
                    {
                        StatusText = string.Empty;
                    }
                    else
                    {
                        StatusText = string.Format(Resources.ResourceStrings.MultiRunPanel_Base_StoppedLabel, lastRunningWell.Label + ": " + lastRunningField.Label);
                    }
                    break;
                default:
                    StatusText = string.Empty;
                    break;
            }
        }
    }
}
