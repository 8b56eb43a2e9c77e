/*
 * Groups a flat sequence of notifications into errors and warnings for a popup, merging
 * notifications with the same title and message into one summary that lists every source they came
 * from. Summaries keep the order in which each group first occurs, and notifications of any other
 * type are dropped.
 */
namespace calnera.analysisui.multiRunPanel
{
    public class NotificationPopupViewModel
    {

        public NotificationPopupViewModel(IEnumerable<Notification> notifications)
        {
            var errorList = new List<NotificationSummaryViewModel>();
            var warningList = new List<NotificationSummaryViewModel>();

            // Separate lookups keep an error and a warning with identical text as two entries; the
            // key tuple may hold a null Message.
            var errorLookup = new Dictionary<(string, string), NotificationSummaryViewModel>();
            var warningLookup = new Dictionary<(string, string), NotificationSummaryViewModel>();

            foreach (var notification in notifications)
            {
                if (notification.Type == NotificationType.Error)
                {
                    mergeOrAdd(errorList, errorLookup, notification);
                }
                else if (notification.Type == NotificationType.Warning)
                {
                    mergeOrAdd(warningList, warningLookup, notification);
                }
            }

            Errors = errorList.AsReadOnly();
            Warnings = warningList.AsReadOnly();

            HasError = Errors.Count > 0;
            HasWarning = Warnings.Count > 0;
        }

        public bool HasError { get; }
        public bool HasWarning { get; }
        public IReadOnlyList<NotificationSummaryViewModel> Warnings { get; }
        public IReadOnlyList<NotificationSummaryViewModel> Errors { get; }

        /// <summary>
        /// For example, errors with title Timeout and message d from field A and then from field B
        /// give one summary with Sources A, B and SourceCount 2, while Timeout with a null message
        /// from field C is a different key and gets its own summary.
        /// </summary>
        internal static void mergeOrAdd(IList<NotificationSummaryViewModel> list,
                                     IDictionary<(string, string), NotificationSummaryViewModel> lookup,
                                     Notification newItem)
        {
            if (lookup.TryGetValue((newItem.Title, newItem.Message), out NotificationSummaryViewModel? vm))
            {
                vm.AddSource(newItem.Source);
            }
            else
            {
                var newSummaryVM = new NotificationSummaryViewModel(newItem);
                lookup[(newItem.Title, newItem.Message)] = newSummaryVM;
                list.Add(newSummaryVM);
            }
        }
    }

    public class NotificationSummaryViewModel
    {
        private readonly List<string> m_sources;

        public NotificationSummaryViewModel(Notification notification)
        {
            Title = notification.Title;
            Message = notification.Message;
            Type = notification.Type;
            // The first source is stored as given; only later sources pass through the null check
            // in AddSource.
            m_sources = [notification.Source];
        }

        /// <summary>
        /// Instance of one of the notifications with this type and text, as source is used to collect e.g. multiple field ids
        /// </summary>
        public NotificationType Type { get; }
        public string Title { get; }
        public string Message { get; }

        /// <summary>
        /// Exposes the live list without a copy, so a read after a later merge sees the added
        /// source.
        /// </summary>
        public IReadOnlyList<string> Sources => m_sources;
        public int SourceCount => m_sources.Count;

        public void AddSource(string source)
        {
            if (source is null)
            {
                return;
            }
            m_sources.Add(source);
        }

    }
}
