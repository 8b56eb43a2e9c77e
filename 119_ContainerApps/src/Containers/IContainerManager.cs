using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace ContainerApps.Containers
{
    /// <summary>
    /// Provides interface for discovering and manipulating containers on
    /// the host system.
    /// </summary>
    public interface IContainerManager
    {
        /// <summary>
        /// Creates a new container.
        /// </summary>
        /// <param name="containerCreationParameters">A representation of the information required to create a new container.</param>
        /// <param name="cancellationToken">Allows to cancel the operation.</param>
        /// <returns>An instance of task that will result in the created container's id.</returns>
        Task<string> CreateContainerAsync(
            ContainerCreationParameters containerCreationParameters,
            CancellationToken cancellationToken);

        /// <summary>
        /// Gets the container state for a given container.
        /// </summary>
        /// <param name="id">Id of the container.</param>
        /// <param name="cancellationToken">Allows to cancel the operation.</param>
        /// <returns>An instance of task that will result in the container state.</returns>
        Task<ContainerState> GetContainerStateAsync(
            string id,
            CancellationToken cancellationToken);

        /// <summary>
        /// Start the container belongs to a given id.
        /// </summary>
        /// <param name="id">Id of the container.</param>
        /// <param name="cancellationToken">Allows to cancel the operation.</param>
        /// <returns>An instance of task that will finish when the container will start.</returns>
        Task StartContainerAsync(
            string id,
            CancellationToken cancellationToken);

        /// <summary>
        /// Stops the container belongs to a given id.
        /// </summary>
        /// <param name="id">Id of the container.</param>
        /// <returns>An instance of task that will finish when the container will stop.</returns>
        Task StopContainerAsync(
            string id);

        /// <summary>
        /// Gets the container logs belongs to a given id.
        /// </summary>
        /// <param name="id">Id of the container.</param>
        /// <param name="cancellationToken">Allows to cancel the operation.</param>
        /// <returns>An instance of task that will result in a stream with the container logs.</returns>
        Task<Stream> GetContainerLogsAsync(string id, CancellationToken cancellationToken);
    }
}
