/*
 * Models one well row that owns its fields and starts collapsed. Its notifications are its fields'
 * notifications joined together, and its status text names the field it is running or the one
 * where it stopped. As in the plate model, the text is built from the fields' states at the moment
 * UpdateStatusString runs.
 */
using Vision.Wpf.Controls;

namespace calnera.analysisui.multiRunPanel
{
    internal class WellViewModel : BaseWellElementViewModel
    {
        /// <summary>
        /// A new well starts collapsed.
        /// </summary>
        private bool m_isCollapsed = true;
        public List<FieldViewModel> Fields { get; } = [];

        public bool IsCollapsed
        {
            get => m_isCollapsed;
            set
            {
                if (m_isCollapsed != value)
                {
                    m_isCollapsed = value;
                    OnPropertyChanged(nameof(IsCollapsed));
                }
            }
        }

        public override IEnumerable<Notification> GetNotifications()
        {
            return Fields.SelectMany(field => field.GetNotifications());
        }

        internal override void UpdateStatusString()
        {
            switch (State)
            {
                case MultiRunItemState.Cancelling:
                    StatusText = Resources.ResourceStrings.MultiRunPanel_WellHeader_CancellingLabel;
                    break;
                case MultiRunItemState.Running:
                    // The first field in the Running state is named; if there is none, the running
                    // text is shown with an empty name instead of being cleared.
                    var runningFieldVM = Fields.FirstOrDefault(fieldVM => fieldVM.State == MultiRunItemState.Running);
                    StatusText = string.Format(Resources.ResourceStrings.MultiRunPanel_Base_RunningLabel, runningFieldVM?.Label ?? string.Empty);

                    break;
                case MultiRunItemState.Completed:
                    StatusText = string.Format(Resources.ResourceStrings.MultiRunPanel_Base_FinishedLabel, RunTimeAsString());
                    break;
                case MultiRunItemState.AggregationDataAlreadyPresent:
                    StatusText = Resources.ResourceStrings.MultiRunPanel_Base_AggregationDataAlreadyPresent;
                    break;
                case MultiRunItemState.Failed:
                    // A Failed well with no counted errors shows the finished text: NumberOfErrors
                    // 0 gives the finished text with its run time, and 1 gives the failed text.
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
                case MultiRunItemState.PartiallyCompleted:
                    // The first field that is not Completed or Failed is where the run stopped; if
                    // every field has finished, the text is empty.
                    var lastRunningField = Fields.FirstOrDefault(fieldVM => !fieldVM.IsCompletedOrFailed());
                    if (lastRunningField == null)
                    {
                        StatusText = string.Empty;
                    }
                    else
                    {
                        StatusText = string.Format(Resources.ResourceStrings.MultiRunPanel_Base_StoppedLabel, lastRunningField?.Label ?? string.Empty);
                    }
                    break;
                case MultiRunItemState.None:
                    StatusText = Resources.ResourceStrings.MultiRunPanel_Base_ReadyToRunLabel;
                    break;
                default:
                    StatusText = string.Empty;
                    break;
            }
        }
    }


}
