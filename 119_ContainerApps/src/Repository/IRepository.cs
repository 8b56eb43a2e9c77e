using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ContainerApps.Model;
using ContainerApps.Utils;

namespace ContainerApps.Repository
{
    /// <summary>
    /// Provides interface for accessing containerized model-apps stored
    /// in a persistent storage device.
    /// </summary>
    /// <typeparam name="T">Type of the containerized app.</typeparam>
    public interface IRepository<T> : IDisposable
        where T : IContainerApp
    {
        /// <summary>
        /// Commits a containerized model-app to docker registry.
        /// </summary>
        /// <param name="containerApp">The containerized model-app.</param>
        /// <param name="authToken">Docker registry authentication token needed for pull. (optional).</param>
        /// <param name="progressHandler">Invoked when the comitting progresses with a value between 0 and 100 indicating the progress.</param>
        /// <param name="cancellationToken">Allows to cancel the operation.</param>
        /// <returns>Instance of task that has no return value.</returns>
        Task CommitAsync(T containerApp, string authToken, Action<BasicProgress> progressHandler, CancellationToken cancellationToken);

        /// <summary>
        /// Commit a container app to local registry.
        /// </summary>
        /// <param name="containerApp">The containerized model-app.</param>
        /// <returns>Instance of task that has no return value.</returns>
        Task OfflineCommitAsync(T containerApp);

        /// <summary>
        /// Sync the image to the local container store.
        /// </summary>
        /// <param name="containerAppId">Id of the containerized model-app.</param>
        /// <param name="authToken">Docker registry authentication token needed for pull (optional).</param>
        /// <param name="progressHandler">Invoked when the syncing progresses with a value between 0 and 100 indicating the progress.</param>
        /// <param name="cancellationToken">Allows to cancel the operation.</param>
        /// <returns>Instance of task that has no return value.</returns>
        Task SyncImageAsync(Guid containerAppId, string authToken, Action<BasicProgress> progressHandler, CancellationToken cancellationToken);

        /// <summary>
        /// Gets all containerized apps.
        /// </summary>
        /// <returns>A collection of containerized model-apps.</returns>
        Task<IEnumerable<T>> GetAllAsync();

        /// <summary>
        /// Gets containerized app by given Id.
        /// </summary>
        /// <param name="containerAppId">Id of the containerized model-app.</param>
        /// <returns>Instance of containerized model-app of null.</returns>
        Task<T> GetByIdAsync(Guid containerAppId);

        /// <summary>
        /// Deletes containerized image and image from docker store.
        /// </summary>
        /// <param name="containerAppId">Id of the containerized model-app.</param>
        /// <returns>Instance of task that has no return value.</returns>
        Task DeleteByIdAsync(Guid containerAppId);

        /// <summary>
        /// Gets docker image id.
        /// </summary>
        /// <param name="containerAppId">Id of containerized model-app.</param>
        /// <returns>Docker image id or null if cannot be found.</returns>
        Task<string> GetModelHashByIdAsync(Guid containerAppId);
    }
}
