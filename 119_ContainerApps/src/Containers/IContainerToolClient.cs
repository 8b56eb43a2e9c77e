using System.Threading;
using System.Threading.Tasks;
using ContainerApps.Checkers;
using ContainerApps.Containers.Capabilities.GPU;

namespace ContainerApps.Containers
{
    /// <summary>
    /// Provides interface for container management, container lifecycle
    /// management, container image management and managing container tool configurations.
    /// </summary>
    public interface IContainerToolClient
    {
        /// <summary>
        /// Gets container tool configurations.
        /// </summary>
        IContainerToolUrlConfiguration UrlConfiguration { get; }

        /// <summary>
        /// Gets a manager to inspect and modify container images.
        /// </summary>
        IImageManager ImageManager { get; }

        /// <summary>
        /// Gets a manager to inspect and modify a specific container instance.
        /// </summary>
        IContainerManager ContainerManager { get; }

        /// <summary>
        /// Verifies if the container tool version is between minimum required version
        /// and the latest(maximum) version.
        /// </summary>
        /// <param name="cancellationToken">Allows to cancel the operation.</param>
        /// <returns>An instance of task that has no return value.</returns>
        Task VerifyCompatibilityAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Checks whether a GPU can be mounted in the current environment.
        /// </summary>
        /// <returns>The capability to mount a GPU.</returns>
        CheckerResult CheckIfGpuCanBeMounted();

        /// <summary>
        /// Checks if the container is hosted on WSL and changes the Windows url to a local host Linux one.
        /// </summary>
        /// <param name="value">The url to map.</param>
        /// <returns>The mapped url.</returns>
        string MapHostUrl(string value);
    }
}
