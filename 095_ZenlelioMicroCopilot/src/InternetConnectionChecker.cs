/*
 * Reports whether the copilot backend answers a GET to its /ping path, sent through the named HTTP
 * client whose handler retries attempts that time out. The backend URL is read from the
 * configuration service on every call, so later configuration changes are picked up.
 */
using Microsoft.Extensions.Logging;
using Zenlelio.Micro.Copilot.Interfaces;

namespace Zenlelio.Micro.Copilot
{
    public class InternetConnectionChecker : IInternetConnectionChecker
    {
        private readonly ILogger logger;

        private readonly IHttpClientFactory httpClientFactory;

        private readonly ICopilotConfigurationService copilotConfigurationService;

        public InternetConnectionChecker(IHttpClientFactory httpClientFactory, ICopilotConfigurationService copilotConfigurationService, ILogger<InternetConnectionChecker> logger)
        {
            this.httpClientFactory = httpClientFactory;
            this.copilotConfigurationService = copilotConfigurationService;
            this.logger = logger;
        }

        public async Task<bool> IsInternetAvailableAsync()
        {
            try
            {
                var httpClient = this.httpClientFactory.CreateClient("CopilotClientWithTimeout");
                // With the registered handler (3 attempts of 30 seconds, 100 ms apart), an
                // unreachable backend can take about 90.2 seconds before the TimeoutException
                // reaches the catch.
                var response = await httpClient.GetAsync(this.copilotConfigurationService.CopilotConfiguration.CopilotBackendUrl + "/ping");
                // Any non-2xx status, such as 404, gives false without logging.
                return response.IsSuccessStatusCode;
            }
            catch (Exception exception)
            {
                this.logger.LogError(exception, "Microscopy Copilot no internet connection detected.");
                return false;
            }
        }
    }
}
