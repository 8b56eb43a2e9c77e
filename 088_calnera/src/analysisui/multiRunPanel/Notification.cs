using calnera.ImageAbstraction;

namespace calnera.analysisui.multiRunPanel
{
    /// <summary>
    /// Title and Message together form the grouping key in the popup; Source is what gets listed
    /// per group.
    /// </summary>
    public class Notification
    {
        public string Title { get; init; }
        /// <summary>
        /// If set to null, the error should not be displayed as error dialag and just as a warning in the UI
        /// </summary>
        public string? Message { get; init; }
        public NotificationType Type { get; init; }
        /// <summary>
        /// Used to identify the source of the notification
        /// Usually the ID of the AnalysisSetObject
        /// </summary>
        public string Source { get; init; }
    }

    internal static class NotificationFactory
    {
        /// <summary>
        /// Warnings carry no Message, so the popup groups them by title only.
        /// </summary>
        public static Notification CreateWarning(string warning, string fieldName)
        {
            return new Notification
            {
                Title = warning,
                Type = NotificationType.Warning,
                Source = fieldName
            };
        }
        public static Notification CreateError(ErrorDescription error, string fieldName)
        {
            return new Notification()
            {
                Title = error.Message,
                Message = error.Details,
                Type = NotificationType.Error,
                Source = fieldName,
            };
        }

        /// <summary>
        /// Makes a new instance with the same four values, so the copy can be stored without
        /// sharing the object.
        /// </summary>
        public static Notification CreateCopy(Notification notification)
        {
            return new Notification
            {
                Title = notification.Title,
                Message = notification.Message,
                Type = notification.Type,
                Source = notification.Source
            };
        }
    }

}
