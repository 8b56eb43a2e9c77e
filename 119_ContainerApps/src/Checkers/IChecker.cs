namespace ContainerApps.Checkers
{
    /// <summary>
    /// Provides interface for validating constraints between
    /// model and host system capabilities.
    /// </summary>
    public interface IChecker
    {
        /// <summary>
        /// Gets a checker result that is validating of a constraint.
        /// </summary>
        /// <returns>Result of evaluation of constraints.</returns>
        CheckerResult Check();
    }
}
