using System.Collections.Generic;
using System.Threading.Tasks;
using ContainerApps.Model;

namespace ContainerApps.Store
{
    /// <summary>
    /// Interface for containerized app store.
    /// </summary>
    /// <typeparam name="T">Type of containerized app.</typeparam>
    public interface IContainerAppStore<T>
        where T : IContainerApp
    {
        /// <summary>
        /// Gets all containerized model-apps.
        /// </summary>
        /// <returns>A collection of a containerized model-apps.</returns>
        Task<IEnumerable<T>> GetAll();
    }
}
