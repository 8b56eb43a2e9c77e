/*
 * Registers the analysis startup service and exposes the analysis core's CUDA preferences as a
 * singleton, which is read from the core when first resolved.
 */
using calnera.analysis.preferences;
using calnera.analysis.utils;
using calnera.browser.runtime;
using calnera.cudaManagement;
using Microsoft.Extensions.DependencyInjection;

namespace calnera.analysis.integration
{
    public class AnalysisIntegrationPlugin : IServiceProviderPlugin
    {
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddStartup<AnalysisCoreService>();

            services.AddSingleton(_ => AnalysisCore.Preferences.GetPreferences<CudaPreferences>());
        }
    }
}
