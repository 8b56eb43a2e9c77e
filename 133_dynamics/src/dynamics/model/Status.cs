/*
 * Models a single warning or error message, with static factory shortcuts for each type.
 */
namespace dynamics.model
{
    public enum StatusType
    {
        Warning,
        Error
    }

    public class Status
    {
        public Status(StatusType type, string message)
        {
            Type = type;
            // A null message becomes an empty string at construction. The Message setter itself
            // still accepts null.
            Message = (null != message) ? message : string.Empty;
        }

        public StatusType Type { get; set; }
        public string Message { get; set; }

        public static Status Error(string message)
        {
            return new Status(StatusType.Error, message);
        }
        public static Status Warning(string message)
        {
            return new Status(StatusType.Warning, message);
        }
    }
}
