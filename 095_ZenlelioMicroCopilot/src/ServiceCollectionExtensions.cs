/*
 * Registers the copilot's services as singletons, together with a named HTTP client whose requests
 * pass through RetryTimeoutHandler. InternetConnectionChecker and the sanctions screening service
 * both use this client name. Passing false for includeLorlaNiaServices leaves out the
 * authentication factory and the sanctions screening registrations.
 */
using System.Net.Http;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Zenlelio.Micro.Authentication.SanctionScreening;
using Zenlelio.Micro.Authentication.LorlaNia;
using Zenlelio.Micro.Authentication.LorlaNia.Interfaces;
using Zenlelio.Micro.Copilot.Interfaces;
using Zenlelio.Micro.Copilot.ViewModels;
using Zenlelio.Micro.Copilot.Views;
using Zenlelio.Micro.Copilot.WebView2;

namespace Zenlelio.Micro.Copilot
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddCopilotServices(this IServiceCollection services, bool includeLorlaNiaServices = true)
        {
            services.AddSingleton<ICookieManager, CookieManager>();
            services.AddSingleton<IScriptingService, ScriptingService>();

            services.AddSingleton<IInternetConnectionChecker, InternetConnectionChecker>();
            services.AddSingleton<CopilotViewModel>();
            services.AddSingleton<CopilotWindow>();

            services.AddHttpClient("CopilotClientWithTimeout", client =>
                {
                    // Without this, HttpClient's default 100-second overall timeout would also cap
                    // the whole retry sequence of up to three 30-second attempts.
                    client.Timeout = System.Threading.Timeout.InfiniteTimeSpan; // Disable default timeout
                })
                .AddHttpMessageHandler(_ => new RetryTimeoutHandler
                {
                    MaxRetries = 3,         // Retry max 3 times
                    TimeoutSeconds = 30,    // 30-second timeout per attempt
                    RetryDelayMilliseconds = 100 // Wait 100ms between retries
                });
            
            services.AddSingleton<ICopilotConfigurationService, CopilotConfigurationService>();

            if (includeLorlaNiaServices)
            {
                services.AddSingleton<IAuthenticationFactory, AuthenticationFactory>();

                // A factory is used because the options need the configuration service's
                // environment. It runs when ISanctionsScreening is first resolved, and because the
                // registration is a singleton, that HttpClient is then reused.
                services.AddSingleton<ISanctionsScreening>(serviceProvider =>
                {
                    var configService = serviceProvider.GetRequiredService<ICopilotConfigurationService>();
                    var httpClient = serviceProvider.GetRequiredService<IHttpClientFactory>().CreateClient("CopilotClientWithTimeout");
                    var loggerFactory = serviceProvider.GetRequiredService<ILoggerFactory>();
            
                    // A null environment falls back to "prod", matching the CopilotOptions
                    // default, and the China region is always off here.
                    var options = new SanctionsScreeningOptions
                    {
                        Environment = configService.CopilotEnvironment ?? "prod",
                        UseChinaRegion = false
                    };
            
                    return new SanctionsScreeningService(httpClient, options, loggerFactory);
                });
            }

            return services;
        }
    }
}
