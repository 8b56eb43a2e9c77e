/*
 * Registers GrpcBridgeService as a singleton IStartupService so the host starts and stops the
 * bridge.
 */
using Microsoft.Extensions.DependencyInjection;
using calnera.browser.runtime;

namespace calnera.vision.remote;

public class GrpcServicesPlugin : IServiceProviderPlugin
{
    public void ConfigureServices(IServiceCollection services) => services.AddSingleton<IStartupService, GrpcBridgeService>();
}
