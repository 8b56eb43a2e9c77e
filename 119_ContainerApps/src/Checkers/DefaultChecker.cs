namespace ContainerApps.Checkers
{
    /// <summary>
    /// Default checker that passes all compatibility checks.
    /// </summary>
    /// <example>
    /// <code>
    /// var container = CreateContainer(new DefaultChecker());
    /// </code>
    /// </example>
    internal sealed class DefaultChecker : IChecker
    {
        /// <summary>
        /// Checks compatibility.
        /// </summary>
        /// <returns>
        /// Always a good result.
        /// </returns>
        ///
        /// <example>
        /// <code>
        /// var container = CreateContainer(new DefaultChecker());
        /// </code>
        /// </example>
        public CheckerResult Check()
        {
            // This checker has no constraints, so the result is the shared good instance.
            return CheckerResult.Good;
        }
    }
}
