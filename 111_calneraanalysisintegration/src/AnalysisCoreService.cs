/*
 * Startup service that configures the analysis core when the application starts. Inside the core's
 * builder callback it creates the preferences provider and wires in the host site, meshing,
 * operation providers, logging and preferences. It then installs the AI token provider factory and
 * checks CUDA. On stop it applies pending preference changes and drops the provider, so stopping
 * only has an effect once the builder callback has run.
 */
using calnera.analysis.preferences;
using calnera.browser.runtime;
using calnera.cudaManagement;
using calnera.ImageAbstraction;
using Microsoft.Extensions.Logging;

namespace calnera.analysis.integration
{
    internal class AnalysisCoreService : IStartupService
    {
        ILoggerFactory m_loggerFactory;
        preferences.PreferencesProvider? m_preferencesProvider;

        public AnalysisCoreService(ILoggerFactory loggerFactory)
        {
            m_loggerFactory = loggerFactory;
        }

        public System.Threading.Tasks.Task StartAsync(IProgressMonitor monitor)
        {
            AnalysisCore.UseConfiguration(builder =>
            {
                // The provider is created inside the callback, so the field stays null until the
                // core invokes it; StopAsync handles that through the null-conditional call.
                m_preferencesProvider = new preferences.PreferencesProvider();
                builder.UseAnalysisHost(new AnalysisSiteImpl(new Vision.ProductUsage.DefaultProductUsageLog()));
                builder.UseMeshing(new AnalysisMeshing());
                builder.UseOperationProviders(GetExtensionProviders());
                builder.UseLoggerFactory(m_loggerFactory);
                builder.UsePreferences(m_preferencesProvider);
            });

            // A factory is registered rather than an instance, so each call builds a fresh
            // provider.
            AiModelSupportProvider.UseAccessTokenProvider(() => new AiModelAccessTokenProvider());

            monitor.Task = "checking CUDA ...";
            CudaManagement.UseLoggerFactory(m_loggerFactory);
            CudaSupport.Verify(m_loggerFactory.CreateLogger(typeof(CudaSupport)), false);

            return System.Threading.Tasks.Task.CompletedTask;
        }

        public System.Threading.Tasks.Task StopAsync()
        {
            m_preferencesProvider?.ApplyChanges();
            m_preferencesProvider = null;
            return System.Threading.Tasks.Task.CompletedTask;
        }

        /// <summary>
        /// Collects the core's own operations and every extension provider registered under the
        /// "analysis" key into a materialized list.
        /// </summary>
        private System.Collections.Generic.IEnumerable<AnalysisExtensionProvider> GetExtensionProviders()
        {
            System.Collections.Generic.List<AnalysisExtensionProvider> providers = new System.Collections.Generic.List<AnalysisExtensionProvider>();
            providers.Add(new AnalysisCorePlugin());
            // Extensions are appended after the core plugin, so the core's own operations come
            // first in the list.
            calnera.browser.runtime.ExtensionHelper.InitExtensions<AnalysisExtensionProvider>("analysis", providers.Add);
            return providers;
        }
    }
}
