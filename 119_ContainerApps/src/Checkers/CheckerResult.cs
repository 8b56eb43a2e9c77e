namespace ContainerApps.Checkers
{
    /// <summary>
    /// Result of any compatibility checks.
    /// </summary>
    public class CheckerResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CheckerResult" /> class.
        /// </summary>
        /// <param name="isGood">Is it a compatible result</param>
        /// <param name="reason">Why is it failed</param>
        public CheckerResult(bool isGood, string reason)
        {
            this.IsGood = isGood;

            // A good result always drops any reason, so FailReason is non-null only on failure,
            // provided a reason was given.
            this.FailReason = isGood ? null : reason;
        }

        /// <summary>
        /// Gets a singleton result indicating everyting is fine.
        /// Use instead of new <see cref="CheckerResult" />(true, null).
        /// </summary>
        public static CheckerResult Good { get; } = new CheckerResult(true, null);

        /// <summary>
        /// Gets whether it is compatible
        /// </summary>
        public bool IsGood { get; }

        /// <summary>
        /// Gets the reason why the result is incompatible.
        /// Null if compatible
        /// </summary>
        public string FailReason { get; }
    }
}
