/*
 * Connects Copilot to the host application. ConfigureServices registers the Copilot services and
 * swaps the library window for AProCopilotWindow. It also supplies options built from the static
 * environment and replaces usage logging, client info and the internet check. registerActions adds
 * the action that opens the window.
 */
using calnera.browser;
using calnera.browser.cloud;
using calnera.browser.runtime;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Zenlelio.Micro.Authentication.LorlaNia;
using Zenlelio.Micro.Copilot;
using Zenlelio.Micro.Copilot.Interfaces;

namespace calnera.CopilotIntegration
{
    public class Plugin : IServiceProviderPlugin, IActionProvider
    {
        /// <summary>
        /// Both option factories read this field, so changing it switches the frontend, backend,
        /// client ID and identity provider together.
        /// </summary>
        private static CopilotEnvironment copilotEnvironment = CopilotEnvironment.Production;

        /// <summary>
        /// This is a DI factory and ignores the provider. Frontend and backend both use BaseUrl.
        /// </summary>
        private static CopilotOptions CreateCopilotOptions(IServiceProvider _)
        {
            return new CopilotOptions
            {
                CopilotConfigurationUrl = "https://copilotconfig.example/public/latest/config.json",
                CopilotFrontendUrl = copilotEnvironment.BaseUrl,
                CopilotBackendUrl = copilotEnvironment.BaseUrl,
                CopilotEnvironment = copilotEnvironment.Name,
            };
        }

        private static RalnoNiaAuthenticationOptions CreateRalnoNiaOptions(IServiceProvider _)
        {
            var options = new RalnoNiaAuthenticationOptions
            {
                ClientId = copilotEnvironment.ClientId,
                OpenIdConfiguration = copilotEnvironment.OpenIdConfiguration,
                RedirectUri = string.Format(copilotEnvironment.RedirectUriFormat, copilotEnvironment.DefaultRedirectPort),
                Scope = "openid profile email",
                LogoutRedirectUri = "https://copilot.example",
            };

            // Allow overriding the redirect URI via user preferences
            var customRedirectUri = UserAuthenticationPreferences.GetRedirectUri(copilotEnvironment.RedirectUriFormat, copilotEnvironment.DefaultRedirectPort);
            // GetRedirectUri gets the same format and default port. Its result replaces the
            // default only when the two differ.
            if (customRedirectUri != options.RedirectUri)
            {
                options.RedirectUri = customRedirectUri;
            }

            return options;
        }

        /// <summary>
        /// configure copilot and register copilot View in services
        /// </summary>
        /// <param name="services"></param>
        public void ConfigureServices(IServiceCollection services)
        {
            // Order matters here. The RemoveAll calls run after AddCopilotServices, so they drop
            // the library's CopilotWindow and its internet checker, and the replacements added
            // next are the ones resolved. The options factories are transient, so each resolution
            // reads copilotEnvironment and the user's redirect preference again.
            services.AddCopilotServices(true)           // register copilot files with framework
                .RemoveAll<Zenlelio.Micro.Copilot.Views.CopilotWindow>() // register AProCopilotWindow instead
                .AddTransient<AProCopilotWindow>()      // register the copilot window

                .AddTransient(CreateCopilotOptions)     // create the copilot and ralnoNia configuration
                .AddTransient(CreateRalnoNiaOptions)

                .AddScoped<IUsageLoggingService, CopilotUsageLoggingService>()  // register custom usage logging service
                .AddScoped<ICopilotClientInfo, CopilotClientInfoService>()      // register custom client info service
                .RemoveAll<IInternetConnectionChecker>()
                .AddTransient<IInternetConnectionChecker, NullInternetConnectionChecker>();
        }

        public void registerActions(ActionManager actionManager)
        {
            actionManager.addAction(new CopilotAction());
        }
    }
}
