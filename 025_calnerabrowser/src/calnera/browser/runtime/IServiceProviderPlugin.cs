using Microsoft.Extensions.DependencyInjection;

namespace calnera.browser.runtime
{
    /// <summary>
    /// A plug-in that adds its services to the application's service container before the
    /// container is built.
    /// </summary>
    public interface IServiceProviderPlugin
    {
        void ConfigureServices(IServiceCollection services);
    }
}
