using ContainerApps.Containers;
using ContainerApps.Model;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ContainerApps.Factories.Containers
{
    /// <summary>
    /// Provides interface to create and cache containers of model-apps.
    /// </summary>
    public interface IContainerCachingFactory
    {
        /// <summary>
        /// Gets a running container for a given containerized app that the host can communicate with.
        /// </summary>
        /// <param name="containerApp">Containerized model-app.</param>
        /// <param name="creationArguments">Creation arguments for the container.</param>
        /// <param name="cancellationToken">Allows to cancel the operation.</param>
        /// <returns>An instance of task that will result in the resolved container.</returns>
        Task<IContainer> GetContainerAsync(
            IContainerApp containerApp,
            ContainerCreationArguments creationArguments,
            CancellationToken cancellationToken);

        /// <summary>
        /// Gets a collection of a containerized app by a given id.
        /// </summary>
        /// <param name="containerAppId">Id of the containerized model-app.</param>
        /// <returns>Collection of a containerized app.</returns>
        IEnumerable<IContainer> GetCachedContainers(Guid containerAppId);

        /// <summary>
        /// Stops all running containers that were cached by the factory.
        /// </summary>
        /// <returns>An instance of task without return value.</returns>
        Task StopCachedContainersAsync();
    }
}
