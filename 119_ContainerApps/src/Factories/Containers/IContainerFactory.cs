using ContainerApps.Containers;
using ContainerApps.Model;
using System.Threading;
using System.Threading.Tasks;

namespace ContainerApps.Factories.Containers
{
    /// <summary>
    /// Provides interface to create containers of model-apps.
    /// </summary>
    public interface IContainerFactory
    {
        /// <summary>
        /// Creates a containerized app for a given containerized model-app
        /// and GPU request where appropriate.
        /// </summary>
        /// <param name="containerApp">Containerized model-app.</param>
        /// <param name="creationArguments">Creation arguments for the container.</param>
        /// <param name="cancellationToken">Allows to cancel the operation.</param>
        /// <returns>An instance of task that will result in a container.</returns>
        Task<IContainer> CreateAsync(
            IContainerApp containerApp,
            ContainerCreationArguments creationArguments,
            CancellationToken cancellationToken);
    }
}
