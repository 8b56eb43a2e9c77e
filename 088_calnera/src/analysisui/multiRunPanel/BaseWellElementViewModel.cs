/*
 * Holds the display state shared by the plate, well and field rows of a multi-run panel: a label,
 * a run state, a progress percentage, a run time and error and warning counts, each raising change
 * notifications for binding. Changes to State, Progress and RunTime call the abstract
 * UpdateStatusString, where each subclass rebuilds StatusText from the current values, so the
 * status text follows those inputs. RunTimeAsString gives subclasses a formatted duration for
 * their finished and failed texts. GetViewModel wraps the subclass's notifications for a popup.
 */
using Vision.Wpf.Controls;

namespace calnera.analysisui.multiRunPanel
{
    // manages state and text for an element of the GUI
    // is extented by the viewmodels for e.g. field, well, platepreview
    // contains state information, progress and runtime
    // the statustext depends on the staus, progress and runtime 
    internal abstract class BaseWellElementViewModel : PropertyChangedModel, INotificationViewModelSource
    {
        private string label = string.Empty;
        /// <summary>
        /// Starts as the waiting text, which matches the initial Queued state, so a new element
        /// shows the right text before any setter has run.
        /// </summary>
        private string statusText = Resources.ResourceStrings.MultiRunPanel_Base_WaitingLabel;
        private double progress = 0;
        private TimeSpan runTime = TimeSpan.Zero;
        private int numberOfWarnings = 0;
        private int numberOfErrors = 0;
        private bool hasError;
        private bool hasWarning;
        private MultiRunItemState state = MultiRunItemState.Queued;

        public string Label
        {
            get => label;
            set
            {
                label = value;
                // Raises the change event even when the value is unchanged.
                OnPropertyChanged(nameof(Label));
            }
        }

        public bool HasError
        {
            get => hasError;
            // Set only from the error count below; the private setter keeps the flag and the count
            // in step.
            private set
            {
                if (hasError != value)
                {
                    hasError = value;
                    OnPropertyChanged(nameof(HasError));
                }
            }
        }

        public bool HasWarning
        {
            get => hasWarning;
            private set
            {
                if (hasWarning != value)
                {
                    hasWarning = value;
                    OnPropertyChanged(nameof(HasWarning));
                }
            }
        }

        public int NumberOfErrors
        {
            get => numberOfErrors;
            set
            {
                if (numberOfErrors != value)
                {
                    numberOfErrors = value;

                    // The flag is derived before the count change is raised, so a handler of
                    // NumberOfErrors already sees the matching HasError; going from 0 to 1 raises
                    // HasError first, then NumberOfErrors.
                    HasError = numberOfErrors > 0;
                    OnPropertyChanged(nameof(NumberOfErrors));
                }
            }
        }

        public int NumberOfWarnings
        {
            get => numberOfWarnings;
            set
            {
                if (numberOfWarnings != value)
                {
                    numberOfWarnings = value;

                    HasWarning = numberOfWarnings > 0;
                    OnPropertyChanged(nameof(NumberOfWarnings));
                }
            }
        }



        public MultiRunItemState State
        {
            get => state;
            set
            {
                // There is no equality check, so assigning the same state again still rebuilds the
                // text and raises State.
                state = value;
                // The text is rebuilt before State is announced, so bindings to StatusText update
                // ahead of those on State.
                UpdateStatusString();
                OnPropertyChanged(nameof(State));
            }
        }

        public double Progress
        {
            get => progress;
            set
            {
                // The value is clamped to 0 to 100 before the comparison, so 130 is stored as 100
                // and -5 as 0, and a second out-of-range value such as 120 then 150 raises no
                // further change.
                var newProgress = Math.Clamp(value, 0, 100);
                if (progress != newProgress)
                {
                    progress = newProgress;
                    UpdateStatusString();
                    OnPropertyChanged(nameof(Progress));
                }
            }
        }

        public string StatusText
        {
            get => statusText;
            set
            {
                // we cannot equate References of strings, but need to check for equality
                if (!statusText.Equals(value))
                {
                    statusText = value;
                    OnPropertyChanged(nameof(StatusText));
                }
            }
        }

        public TimeSpan RunTime
        {
            get => runTime;
            set
            {
                if (runTime != value)
                {
                    runTime = value;
                    // The finished and failed texts embed the run time, so a new duration rebuilds
                    // the text.
                    UpdateStatusString();
                    OnPropertyChanged(nameof(RunTime));
                }
            }
        }

        public abstract IEnumerable<Notification> GetNotifications();

        /// <summary>
        /// Builds a new popup model on each call, so it is a snapshot of the notifications at that
        /// moment.
        /// </summary>
        public NotificationPopupViewModel GetViewModel() => new NotificationPopupViewModel(GetNotifications());

        /// <summary>
        /// Called from the State setter, which has no equality check, so an override must not
        /// assign State or it would recurse.
        /// </summary>
        internal abstract void UpdateStatusString();
        /// <summary>
        /// Only Completed and Failed count as finished; PartiallyCompleted, Cancelling and
        /// AggregationDataAlreadyPresent do not.
        /// </summary>
        public bool IsCompletedOrFailed()
        {
            return (State == MultiRunItemState.Completed) || (State == MultiRunItemState.Failed);
        }

        /// <summary>
        /// Shows days, hours and minutes when there is at least one day, hours, minutes and seconds
        /// when there is at least one hour, and otherwise minutes and seconds, so smaller units are
        /// dropped. For example, 1 d 2 h 3 min 4 s gives 1, 2 and 3, each followed by its unit
        /// text, and 90 s gives 1 minute and 30 seconds. Numbers use the invariant culture and the
        /// parts are joined with single spaces.
        /// </summary>
        internal string RunTimeAsString()
        {
            var runTimeStrings = new List<string>();

            if (RunTime.Days > 0)
            {
                runTimeStrings.Add(RunTime.Days.ToString(System.Globalization.CultureInfo.InvariantCulture) + Resources.ResourceStrings.MultiRunPanel_WellElement_SuccessLabelDays);
                runTimeStrings.Add(RunTime.Hours.ToString(System.Globalization.CultureInfo.InvariantCulture) + Resources.ResourceStrings.MultiRunPanel_WellElement_SuccessLabelHours);
                runTimeStrings.Add(RunTime.Minutes.ToString(System.Globalization.CultureInfo.InvariantCulture) + Resources.ResourceStrings.MultiRunPanel_WellElement_SuccessLabelMinutes);
            }
            else if (RunTime.Hours > 0)
            {
                runTimeStrings.Add(RunTime.Hours.ToString(System.Globalization.CultureInfo.InvariantCulture) + Resources.ResourceStrings.MultiRunPanel_WellElement_SuccessLabelHours);
                runTimeStrings.Add(RunTime.Minutes.ToString(System.Globalization.CultureInfo.InvariantCulture) + Resources.ResourceStrings.MultiRunPanel_WellElement_SuccessLabelMinutes);
                runTimeStrings.Add(RunTime.Seconds.ToString(System.Globalization.CultureInfo.InvariantCulture) + Resources.ResourceStrings.MultiRunPanel_WellElement_SuccessLabelSeconds);
            }
            else
            {
                runTimeStrings.Add(RunTime.Minutes.ToString(System.Globalization.CultureInfo.InvariantCulture) + Resources.ResourceStrings.MultiRunPanel_WellElement_SuccessLabelMinutes);
                runTimeStrings.Add(RunTime.Seconds.ToString(System.Globalization.CultureInfo.InvariantCulture) + Resources.ResourceStrings.MultiRunPanel_WellElement_SuccessLabelSeconds);
            }

            return string.Join(" ", runTimeStrings);
        }

    }
}
