using System;

namespace Zenlelio.Micro.Authentication.SanctionScreening
{
    /// <summary>
    /// Contains the result of a sanctions screening check from the SSI service.
    /// </summary>
    public sealed class ScreeningResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ScreeningResult"/> class.
        /// </summary>
        /// <param name="status">The sanctions screening status.</param>
        /// <param name="checkedAt">The date and time when the screening was checked.</param>
        /// <param name="errorMessage">Error description if the check failed, otherwise null.</param>
        public ScreeningResult(ScreeningStatus status, DateTime checkedAt, string? errorMessage = null)
        {
            // The constructor does not check that status and errorMessage agree. The factory
            // methods are the only places here that pair them.
            Status = status;
            CheckedAt = checkedAt;
            ErrorMessage = errorMessage;
        }

        /// <summary>
        /// Gets the sanctions screening status.
        /// </summary>
        public ScreeningStatus Status { get; }

        /// <summary>
        /// Gets the date and time when the screening was checked.
        /// </summary>
        public DateTime CheckedAt { get; }

        /// <summary>
        /// Gets the error message if the check failed, null otherwise.
        /// </summary>
        public string? ErrorMessage { get; }

        /// <summary>
        /// Gets a value indicating whether access is allowed (screening passed).
        /// </summary>
        public bool IsAccessAllowed => Status == ScreeningStatus.Ok;

        /// <summary>
        /// Gets a value indicating whether access should be denied (user is blocked).
        /// </summary>
        public bool IsBlocked => Status == ScreeningStatus.Blocked;

        /// <summary>
        /// Gets a value indicating whether screening is still in progress.
        /// </summary>
        public bool IsPending => Status == ScreeningStatus.Pending;

        /// <summary>
        /// Gets a value indicating whether the screening check failed with an error.
        /// </summary>
        public bool HasError => !string.IsNullOrEmpty(ErrorMessage);

        /// <summary>
        /// Creates a screening result indicating access is allowed.
        /// </summary>
        /// <param name="checkedAt">The date and time when the check was performed.</param>
        /// <returns>A new <see cref="ScreeningResult"/> with Ok status.</returns>
        public static ScreeningResult Allowed(DateTime checkedAt) =>
            new(ScreeningStatus.Ok, checkedAt);

        /// <summary>
        /// Creates a screening result indicating access is denied.
        /// </summary>
        /// <param name="checkedAt">The date and time when the check was performed.</param>
        /// <returns>A new <see cref="ScreeningResult"/> with Blocked status.</returns>
        public static ScreeningResult Denied(DateTime checkedAt) =>
            new(ScreeningStatus.Blocked, checkedAt);

        /// <summary>
        /// Creates a screening result indicating screening is still pending.
        /// </summary>
        /// <param name="checkedAt">The date and time when the check was performed.</param>
        /// <returns>A new <see cref="ScreeningResult"/> with Pending status.</returns>
        public static ScreeningResult Pending(DateTime checkedAt) =>
            new(ScreeningStatus.Pending, checkedAt);

        /// <summary>
        /// Creates a screening result for an error condition.
        /// </summary>
        /// <param name="errorMessage">Description of the error.</param>
        /// <returns>A new <see cref="ScreeningResult"/> with Unknown status and error message.</returns>
        public static ScreeningResult Error(string errorMessage) =>
            new(ScreeningStatus.Unknown, DateTime.UtcNow, errorMessage);
    }
}
