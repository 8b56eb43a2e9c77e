/*
 * An immutable record for one validation message: its severity, an optional title and the text.
 * Type and Message must be set at initialization. The Info, Warning and Error factories set them,
 * and their one-argument forms leave Title null. Because it is a record, messages with equal
 * fields compare equal, so ValidationModel.SetMessage raises no change for an identical message.
 */
namespace Vision.Wpf.Controls
{
    public record ValidationMessage
    {

        /// <summary>
        /// Gets the type of this message
        /// </summary>
        public required ValidationMessageTypes Type { get; init; }

        /// <summary>
        /// Gets an optional title
        /// </summary>
        public string Title { get; init; }

        /// <summary>
        /// Gets the actual text
        /// </summary>
        public required string Message { get; init; }

        public static ValidationMessage Info(string message)
        {
            return Info(null, message);
        }
        public static ValidationMessage Info(string title, string message)
        {
            return new ValidationMessage
            {
                Type = ValidationMessageTypes.Info,
                Title = title,
                Message = message
            };
        }

        public static ValidationMessage Warning(string message)
        {
            return Warning(null, message);
        }
        public static ValidationMessage Warning(string title, string message)
        {
            return new ValidationMessage
            {
                Type = ValidationMessageTypes.Warning,
                Message = message,
                Title = title
            };
        }

        public static ValidationMessage Error(string message)
        {
            return Error(null, message);
        }
        public static ValidationMessage Error(string title, string message)
        {
            return new ValidationMessage
            {
                Type = ValidationMessageTypes.Error,
                Title = title,
                Message = message
            };
        }

        /// <summary>
        /// The title is left out of the text. For example, Error("Too long") prints "Error: Too
        /// long".
        /// </summary>
        public override string ToString()
        {
            return $"{Type}: {Message}";
        }
    }
}
