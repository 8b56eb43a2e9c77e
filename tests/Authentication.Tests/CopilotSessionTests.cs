using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using calnera.CopilotIntegration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Xunit;
using Zenlelio.Micro.Authentication.LorlaNia.Interfaces;
using Zenlelio.Micro.Authentication.SanctionScreening;
using Zenlelio.Micro.Copilot;
using Zenlelio.Micro.Copilot.Interfaces;
using Zenlelio.Micro.Copilot.ViewModels;
using Zenlelio.Micro.Copilot.WebView2;
using Zenlelio.Services.StandIn;

namespace Authentication.Tests
{
    [Collection("services")]
    public class CopilotSessionTests(StandInServices stand)
    {
        [Fact]
        public async Task StartsASessionWithClientInfoAndStateAndEndsItOnLogout()
        {
            var account = stand.NewAccount("Ok");
            var usage = new UsageLog();
            using var provider = Services(usage);
            var viewModel = ViewModel(provider);

            await viewModel.InitializeSessionCommand.ExecuteAsync(null);

            Assert.True(viewModel.IsUserAuthenticated);
            var session = Assert.Single(stand.Backend.Sessions.Values, s => s.Active);
            Assert.Equal("calnera Pro", (string?)stand.Backend.ClientInfos[session.ClientInfoId]["product"]);
            Assert.Equal("measure", (string?)Assert.Single(session.States)["tool"]);
            Assert.Equal(new Uri(stand.Backend.BaseAddress), viewModel.PageSource);

            int ended = stand.Identity.EndedSessions;
            await viewModel.LogoutCommand.ExecuteAsync(null);

            Assert.False(session.Active);
            Assert.Equal(ended + 1, stand.Identity.EndedSessions);
            Assert.False(stand.Identity.IsActive(session.Authorization));
            Assert.False(viewModel.IsUserAuthenticated);
            Assert.Equal(CopilotViewType.Start, viewModel.CopilotViewType);
            Assert.Equal(new[] { "UserLoggedIn", "UserLoggedOut" }, usage.Actions);
        }

        [Fact]
        public async Task ABlockedAccountGetsNoSessionAndIsSignedOut()
        {
            stand.NewAccount("Blocked");
            var usage = new UsageLog();
            using var provider = Services(usage);
            var viewModel = ViewModel(provider);
            int sessions = stand.Backend.Sessions.Count;

            await viewModel.InitializeSessionCommand.ExecuteAsync(null);

            Assert.Equal(CopilotViewType.Blocked, viewModel.CopilotViewType);
            Assert.False(viewModel.IsUserAuthenticated);
            Assert.Equal(sessions, stand.Backend.Sessions.Count);
            Assert.Equal(new[] { "SanctionsScreeningBlocked", "UserLoggedOut" }, usage.Actions);
        }

        [Fact]
        public async Task WithoutTheBackEndShowsNoInternetAndStartsNoSignIn()
        {
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            string closed = "http://127.0.0.1:" + ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var usage = new UsageLog();
            using var provider = Services(usage, closed);
            var viewModel = ViewModel(provider);

            await viewModel.InitializeSessionCommand.ExecuteAsync(null);

            Assert.Equal(CopilotViewType.NoInternet, viewModel.CopilotViewType);
            Assert.False(viewModel.IsUserAuthenticated);
            Assert.Empty(usage.Actions);
        }

        [Fact]
        public async Task ASilentBackEndIsTriedAgainThenGivesUp()
        {
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int attempts = 0;
            var held = new List<System.Net.Sockets.TcpClient>();
            _ = Task.Run(async () =>
            {
                while (true)
                {
                    held.Add(await listener.AcceptTcpClientAsync());
                    Interlocked.Increment(ref attempts);
                }
            });
            using var client = new HttpClient(new RetryTimeoutHandler { MaxRetries = 2, TimeoutSeconds = 1, RetryDelayMilliseconds = 10, InnerHandler = new HttpClientHandler() });

            await Assert.ThrowsAsync<TimeoutException>(() => client.GetAsync("http://127.0.0.1:" + ((System.Net.IPEndPoint)listener.LocalEndpoint).Port + "/api/ping"));

            Assert.Equal(2, attempts);
            listener.Stop();
        }

        /// <summary>
        /// The copilot services as AddCopilotServices(true) and the CopilotIntegration plug-in register
        /// them, pointed at the stand-ins. AddCopilotServices itself registers the WPF CopilotWindow,
        /// whose type Mono cannot load (no PresentationFramework), so its registrations are repeated here.
        /// </summary>
        private ServiceProvider Services(UsageLog usage, string? backend = null)
        {
            var services = new ServiceCollection();
            services.AddLogging();
            services.AddSingleton<ICookieManager, CookieManager>();
                        services.AddSingleton<IInternetConnectionChecker, InternetConnectionChecker>();
                        services.AddHttpClient("CopilotClientWithTimeout", client => client.Timeout = System.Threading.Timeout.InfiniteTimeSpan)
                .AddHttpMessageHandler(_ => new RetryTimeoutHandler { MaxRetries = 3, TimeoutSeconds = 30, RetryDelayMilliseconds = 100 })
                .AddHttpMessageHandler(_ => new LoopbackRoutingHandler(stand.Routes));
            services.AddSingleton<ICopilotConfigurationService, CopilotConfigurationService>();
            services.AddSingleton<IAuthenticationFactory, StandInBrowserAuthenticationFactory>();
            services.AddSingleton<ISanctionsScreening>(serviceProvider =>
            {
                var configService = serviceProvider.GetRequiredService<ICopilotConfigurationService>();
                var httpClient = serviceProvider.GetRequiredService<IHttpClientFactory>().CreateClient("CopilotClientWithTimeout");
                var options = new SanctionsScreeningOptions { Environment = configService.CopilotEnvironment ?? "prod", UseChinaRegion = false };
                return new SanctionsScreeningService(httpClient, options, serviceProvider.GetRequiredService<ILoggerFactory>());
            });

            services.AddTransient(_ => new CopilotOptions
            {
                CopilotConfigurationUrl = (backend ?? stand.Backend.BaseAddress) + "/public/latest/config.json",
                CopilotFrontendUrl = backend ?? stand.Backend.BaseAddress,
                CopilotBackendUrl = backend ?? stand.Backend.BaseAddress,
                CopilotEnvironment = "prod",
            });
            services.AddTransient(_ => stand.Options());
            services.AddSingleton<IUsageLoggingService>(usage);
            services.AddScoped<ICopilotClientInfo, CopilotClientInfoService>();
            services.AddSingleton<ICopilotStateData>(new State());
            return services.BuildServiceProvider();
        }

        /// <summary>
        /// The view model as the container builds it. Its scripting service belongs to the WPF web
        /// view, whose type Mono cannot load (WPF does not run here); no call reaches it on these
        /// paths, so a bare object stands in its place.
        /// </summary>
        private static CopilotViewModel ViewModel(IServiceProvider provider) => new(
            provider.GetRequiredService<ICopilotClientInfo>(),
            provider.GetRequiredService<IAuthenticationFactory>(),
            provider.GetRequiredService<IUsageLoggingService>(),
            provider.GetRequiredService<ICookieManager>(),
            provider.GetRequiredService<ICopilotConfigurationService>(),
            provider.GetRequiredService<IInternetConnectionChecker>(),
            provider.GetRequiredService<IHttpClientFactory>(),
            provider.GetRequiredService<ISanctionsScreening>(),
            provider.GetRequiredService<ILogger<CopilotViewModel>>(),
            System.Runtime.CompilerServices.Unsafe.As<IScriptingService>(new object()),
            provider.GetRequiredService<ICopilotStateData>());

        private sealed class UsageLog : IUsageLoggingService
        {
            public List<string> Actions { get; } = new();

            public void LogUsage(DateTime startTimeUtc, DateTime? endTimeUtc = null, Dictionary<string, object>? parameters = null) => Actions.Add((string)parameters!["Action"]);
        }

        private sealed class State : ICopilotStateData
        {
            public JsonObject StateData => new() { ["tool"] = "measure" };
        }
    }
}
