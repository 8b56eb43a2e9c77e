/*
 * Defines one answer a user can pick for an error prompt, a label with an optional description,
 * plus shared instances for common answers. Label and Description are fixed once constructed.
 */
namespace calnera.ImageAbstraction
{
    public class ErrorSolution
    {
        /// <summary>
        /// The class has no equality override, so a handler's answer matches these shared instances
        /// only by reference; a new ErrorSolution("Yes") is a different object.
        /// </summary>
        public static readonly ErrorSolution Yes = new ErrorSolution("Yes");

        public static readonly ErrorSolution No = new ErrorSolution("No");

        public static readonly ErrorSolution Cancel = new ErrorSolution("Cancel");

        public static readonly ErrorSolution Abort = new ErrorSolution("Abort");

        /// <summary>
        /// Offer the user to retry the failed task
        /// </summary>
        public static readonly ErrorSolution Retry = new ErrorSolution("Retry");

        public static readonly ErrorSolution Ignore = new ErrorSolution("Ignore");

        public static readonly ErrorSolution Continue = new ErrorSolution("Continue");

        public ErrorSolution()
        {
            Label = string.Empty;
            Description = string.Empty;
        }

        public ErrorSolution(string label)
        {
            Label = label;
            Description = string.Empty;
        }

        public ErrorSolution(string label, string description)
        {
            Label = label;
            Description = description;
        }

        public string Label { get; }

        public string Description { get; }
    }
}
