/*
 * Registers a singleton startup service with the dependency injection container. When the service
 * starts, it writes each scripting preference back onto itself. It also subscribes to the
 * main-window-initialized event, and when that event fires it asks the external Python connection
 * support to start. Stopping the service removes that subscription, so a later window
 * initialization starts nothing.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using calnera.browser.runtime;
using calnera.ImageAbstraction;
using calnera.scripting.ipc.preferences;
using calnera.scripting.ipc.start;
using calnera.scripting.ipc.start.externalclient;
using System.Threading.Tasks;

namespace calnera.scripting.ipc
{
    public class ScriptingIPCUIPlugin : IServiceProviderPlugin
    {
        void IServiceProviderPlugin.ConfigureServices(IServiceCollection services)
        {
            // Registered as a singleton, so the instance that subscribes in StartAsync is the one
            // that unsubscribes in StopAsync.
            services.AddSingleton<IStartupService, ScriptingStartupService>();
        }

        // =========================================================================================
        private class ScriptingStartupService : IStartupService
        {
            public Task StartAsync(IProgressMonitor monitor)
            {
                // Make sure preference defaults are set before they're accessed anywhere
                IPCPreferences.AdvancedExtendPythonPath = IPCPreferences.AdvancedExtendPythonPath;
                // Each property's getter result is passed straight to its setter, so the setter
                // runs once for every preference at startup.
                IPCPreferences.DebugCallLogging = IPCPreferences.DebugCallLogging;
                IPCPreferences.AllowExternalConnections = IPCPreferences.AllowExternalConnections;

                // make sure external scripting clinet connections are possible
                BrowserUI.MainWindowInitialized += StartConnectionListener;

                return Task.CompletedTask;
            }


            public Task StopAsync()
            {
                // Removal works because a method-group delegate on the same instance compares
                // equal to the one added in StartAsync.
                BrowserUI.MainWindowInitialized -= StartConnectionListener;
                return Task.CompletedTask;
            }

            private void StartConnectionListener(object sender, System.EventArgs e)
            {
                AllowExternalPythonConnections.StartIfEnabled();
            }
        }
    }
}
