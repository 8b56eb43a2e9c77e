using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ContainerApps.Containers.Mappings;
using ContainerApps.Containers.Mappings.Ports;
using ContainerApps.Model;

namespace ContainerApps.Containers
{
    /// <summary>
    /// State of a docker container.
    /// </summary>
    public enum ContainerState
    {
        /// <summary>
        /// The container was created but is not running.
        /// </summary>
        Created,

        /// <summary>
        /// The container is currently running.
        /// </summary>
        Running,

        /// <summary>
        /// The container was paused.
        /// </summary>
        Paused,

        /// <summary>
        /// The container is currently restarting.
        /// </summary>
        Restarting,

        /// <summary>
        /// The container is currently being removed.
        /// </summary>
        Removing,

        /// <summary>
        /// The container has exited.
        /// </summary>
        Exited,

        /// <summary>
        /// The container is dead.
        /// </summary>
        Dead,
    }

    /// <summary>
    /// Containerized-model which is discoverable from host environment
    /// through input and output configurations.
    /// </summary>
    public interface IContainer
    {
        /// <summary>
        /// Gets the containerized-model which the container is hosting.
        /// </summary>
        IContainerApp App { get; }

        /// <summary>
        /// Gets the host url that the container can communicate with.
        /// </summary>
        string HostUrl { get; }

        /// <summary>
        /// Gets the mapping between host file system and container file system.
        /// </summary>
        IDirectoryMapping DirectoryMapping { get; }

        /// <summary>
        /// Gets the mapping between container ports and host ports.
        /// </summary>
        IEnumerable<ContainerPortMapping> PortMappings { get; }

        /// <summary>
        /// Gets the environment variables that should be passed to
        /// the container at creation.
        /// </summary>
        IDictionary<string, string> EnvironmentVariables { get; }

        /// <summary>
        /// Gets current state of the container.
        /// </summary>
        /// <param name="cancellationToken">Allows to cancel the operation.</param>
        /// <returns>Container state.</returns>
        Task<ContainerState> GetContainerStateAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Gets the container logs for an opened container.
        /// </summary>
        /// <param name="cancellationToken">Allows to cancel the operation.</param>
        /// <returns>A stream with the container logs.</returns>
        Task<Stream> GetContainerLogsAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Starts the container.
        /// </summary>
        /// <param name="cancellationToken">Allows to cancel the operation.</param>
        /// <returns>
        /// A task that, when resolved, resolves when the container has started.
        /// </returns>
        Task StartAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Stops the container.
        /// </summary>
        /// <returns>
        /// A task that, when resolved, resolves when the container has stopped.
        /// </returns>
        Task StopAsync();
    }
}
