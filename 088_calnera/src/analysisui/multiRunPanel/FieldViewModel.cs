/*
 * Tracks one field of a multi-run on top of the shared row state: its notifications, the operation
 * being executed and a navigation command. AddNotification stores a notification and raises the
 * error or warning count, which in turn sets HasError or HasWarning in the base. Changes to the
 * operation name, index or total rebuild the status text, as do the base State, Progress and
 * RunTime setters, and UpdateStatusString maps the state to one resource text.
 * AdaptStateFromExistingVM copies another field's state into this one.
 */
using System.Windows.Input;

namespace calnera.analysisui.multiRunPanel
{
    internal class FieldViewModel : BaseWellElementViewModel
    {
        /// <summary>
        /// GetNotifications returns this list itself, and the well and plate models flatten it
        /// through SelectMany.
        /// </summary>
        private List<Notification> m_notifications = new List<Notification>();
        private string? m_activeOperationName;

        private int m_activeOperationIndex;
        private int m_totalOperationCount;

        public string ImageId { get; init; }

        public ICommand? GoToCommand { get; init; } // Action of the multirunframework, e.g. to set the active image or highlight the field in the layout browser
        /// <summary>
        /// Name of the operation that is currently being ececuted for this field
        /// </summary>
        public string? ActiveOperationName
        {
            get => m_activeOperationName;
            set
            {
                if (m_activeOperationName != value)
                {
                    m_activeOperationName = value;
                    UpdateStatusString();
                    OnPropertyChanged(nameof(ActiveOperationName));
                }
            }
        }
        /// <summary>
        /// Index of the operation that is currently being ececuted for this field
        /// </summary>
        public int ActiveOperationIndex
        {
            get => m_activeOperationIndex;
            set
            {
                if (m_activeOperationIndex != value)
                {
                    m_activeOperationIndex = value;
                    UpdateStatusString();
                    OnPropertyChanged(nameof(ActiveOperationIndex));
                }
            }
        }
        /// <summary>
        /// Total number of operations that will be executed for this field
        /// </summary>
        public int TotalOperationCount
        {
            get => m_totalOperationCount;
            set
            {
                if (m_totalOperationCount != value)
                {
                    m_totalOperationCount = value;
                    UpdateStatusString();
                    OnPropertyChanged(nameof(TotalOperationCount));
                }
            }
        }

        /// <summary>
        /// Order matters because State, the operation properties, Progress and RunTime each rebuild
        /// StatusText, so the final text comes from the last of those setters that actually changed
        /// a value, or from the copied text if none of them changed a value after it.
        /// </summary>
        public void AdaptStateFromExistingVM(FieldViewModel vm)
        {
            StatusText = vm.StatusText;
            State = vm.State;
            TotalOperationCount = vm.TotalOperationCount;
            ActiveOperationIndex = vm.ActiveOperationIndex;
            ActiveOperationName = vm.ActiveOperationName;
            Label = vm.Label;
            StatusText = vm.StatusText;
            Progress = vm.Progress;
            RunTime = vm.RunTime;
            // ToList makes a separate list, so adding to either model later leaves the other's
            // list untouched, while the Notification objects themselves are shared.
            m_notifications = vm.m_notifications.ToList();
            // The counts are copied directly rather than recounted, and their setters also set
            // HasError and HasWarning.
            NumberOfErrors = vm.NumberOfErrors;
            NumberOfWarnings = vm.NumberOfWarnings;
        }

        /// <summary>
        /// Only the Error and Warning types move a count; a notification of any other type is
        /// stored but counted by neither.
        /// </summary>
        public void AddNotification(Notification notification)
        {
            m_notifications.Add(notification);
            if (notification.Type == NotificationType.Error)
            {
                NumberOfErrors++;
            }
            if (notification.Type == NotificationType.Warning)
            {
                NumberOfWarnings++;
            }
        }

        public override IEnumerable<Notification> GetNotifications()
        {
            return m_notifications;
        }

        internal override void UpdateStatusString()
        {
            switch (State)
            {
                case MultiRunItemState.Cancelling:
                    StatusText = Resources.ResourceStrings.MultiRunPanel_Field_CancellingLabel;
                    break;
                case MultiRunItemState.Running:

                    // All three must be set, but the index and the total only gate the choice and
                    // only the name appears in the text. An index of 0 counts as not started, so
                    // index 0 with a name still shows the simple running text.
                    if (ActiveOperationIndex > 0 && TotalOperationCount > 0 && ActiveOperationName != null)
                    {
                        StatusText = string.Format(Resources.ResourceStrings.MultiRunPanel_Base_RunningLabel,
                                                    ActiveOperationName);
                    }
                    else
                    {
                        // happens e.g. if the runner is still initializing the operations
                        StatusText = string.Format(Resources.ResourceStrings.MultiRunPanel_Base_SimpleRunningLabel);
                    }
                    break;

                case MultiRunItemState.Completed:
                    StatusText = string.Format(Resources.ResourceStrings.MultiRunPanel_Base_FinishedLabel, RunTimeAsString());
                    break;
                case MultiRunItemState.AggregationDataAlreadyPresent:
                    StatusText = Resources.ResourceStrings.MultiRunPanel_Base_AggregationDataAlreadyPresent;
                    break;
                case MultiRunItemState.Failed:
                    StatusText = string.Format(Resources.ResourceStrings.MultiRunPanel_Base_FailedLabel, RunTimeAsString());
                    break;
                case MultiRunItemState.Queued:
                    StatusText = Resources.ResourceStrings.MultiRunPanel_Base_WaitingLabel;
                    break;
                case MultiRunItemState.None:
                    // UI was opened, but user did not press start button
                    StatusText = Resources.ResourceStrings.MultiRunPanel_Base_ReadyToRunLabel;
                    break;
                case MultiRunItemState.PartiallyCompleted:
                    StatusText = Resources.ResourceStrings.MultiRunPanel_Base_ReadyToRunLabel;
                    break;
                default:
                    // Any state value not listed above shows an empty text.
                    StatusText = string.Empty;
                    break;
            }
        }
    }
}
