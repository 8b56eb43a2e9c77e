using calnera.browser.runtime;
using Microsoft.Extensions.DependencyInjection;

namespace calnera.objectstore.integration
{
	/// <summary>
	/// Implements a plugin registering all external services using a service collection.
	/// </summary>
	public class ObjectStoreIntegrationPlugin : IServiceProviderPlugin
	{
		void IServiceProviderPlugin.ConfigureServices(IServiceCollection services)
		{
			// Registered as a startup service, so feature registration happens through StartAsync
			// and StopAsync.
			services.AddSingleton<IStartupService, FeatureRegistryService>();
		}
	}
}
