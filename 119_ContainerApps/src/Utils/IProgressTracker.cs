namespace ContainerApps.Utils
{
    /// <summary>
    /// Provides interface for downloading a docker image.
    /// </summary>
    public interface IProgressTracker
    {
        /// <summary>
        /// Gets progress based on the current status.
        /// </summary>
        /// <returns>Progress of the current status.</returns>
        BasicProgress GetProgress();
    }
}
