using System.Threading.Tasks;
using calnera.ImageAbstraction;
using Microsoft.Extensions.DependencyInjection;

namespace calnera.browser.runtime
{
    /// <summary>
    /// A service the host starts after the service container is built and stops when the
    /// program shuts down.
    /// </summary>
    public interface IStartupService
    {
        Task StartAsync(IProgressMonitor monitor);

        Task StopAsync();
    }

    public static class StartupServiceCollectionExtensions
    {
        /// <summary>
        /// Registers <typeparamref name="T"/> as a singleton startup service.
        /// </summary>
        public static IServiceCollection AddStartup<T>(this IServiceCollection services)
            where T : class, IStartupService
        {
            return services.AddSingleton<IStartupService, T>();
        }
    }
}
