namespace ContainerApps.Containers
{
    /// <summary>
    /// Provides interface for container url management operations.
    /// </summary>
    public interface IContainerToolUrlConfiguration
    {
        /// <summary>
        /// Gets the host is local or remote.
        /// </summary>
        bool IsLocal { get; }

        /// <summary>
        /// Gets the url of the container tool API.
        /// </summary>
        string ApiUrl { get; }

        /// <summary>
        /// Gets the base url to host web application.
        /// </summary>
        string ContainersBaseUrl { get; }
    }
}
