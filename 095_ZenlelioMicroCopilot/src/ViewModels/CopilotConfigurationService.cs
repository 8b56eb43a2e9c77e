/*
 * Holds the copilot frontend and backend addresses, seeded from CopilotOptions. In the "prod"
 * environment, ReadLatestEndpointsAsync can replace them with addresses fetched as JSON from a
 * configuration address. Each fetched address is adopted only if a HEAD probe to it succeeds.
 * Changes are written into the one CopilotConfiguration object and the
 * RalnoNiaAuthenticationOptions, so holders of those references see the new values. Reads made
 * before the refresh finishes get the option defaults.
 */
using System;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Zenlelio.Micro.Authentication.LorlaNia;
using Zenlelio.Micro.Copilot.Interfaces;

namespace Zenlelio.Micro.Copilot.ViewModels;

/// <summary>
/// Provides the copilot endpoints and, in production, refreshes them from the configuration address.
/// </summary>
public class CopilotConfigurationService : ICopilotConfigurationService
{
    /// <summary>
    /// Compared with != (ordinal, case-sensitive), so only this exact value turns on the network
    /// refresh.
    /// </summary>
    private const string ProductionEnvironment = "prod";
    /// <summary>
    /// The configuration fetch and every reachability probe use the client registered under this
    /// name, so its registered settings apply to all of them.
    /// </summary>
    private const string HttpClientName = "CopilotClientWithTimeout";
    /// <summary>
    /// Appended to the startup backend address and to any fetched one, so a base "B" is stored as
    /// "B/api". The frontend address is stored as given.
    /// </summary>
    private const string ApiSuffix = "/api";

    private readonly ILogger logger;
    private readonly IHttpClientFactory httpClientFactory;
    private readonly string copilotConfigurationUrl;

    public CopilotConfigurationService(IHttpClientFactory httpClientFactory, CopilotOptions options, RalnoNiaAuthenticationOptions ralnoNiaAuthenticationOptions, ILogger<CopilotConfigurationService> logger)
    {
        this.logger = logger;
        this.RalnoNiaAuthenticationOptions = ralnoNiaAuthenticationOptions;
        this.httpClientFactory = httpClientFactory;
        this.copilotConfigurationUrl = options.CopilotConfigurationUrl;
        // This one instance is never replaced, only mutated. If options.CopilotBackendUrl is null,
        // string concatenation gives just "/api".
        this.CopilotConfiguration = new CopilotConfiguration
        {
            CopilotFrontendUrl = options.CopilotFrontendUrl,
            CopilotBackendUrl = options.CopilotBackendUrl + ApiSuffix,
        };
        this.CopilotEnvironment = options.CopilotEnvironment;
    }

    public RalnoNiaAuthenticationOptions RalnoNiaAuthenticationOptions { get; }

    public CopilotConfiguration CopilotConfiguration { get; }

    public string CopilotEnvironment { get; }

    public async Task ReadLatestEndpointsAsync()
    {
        // Outside production the option defaults stay in effect and nothing is requested.
        if (this.CopilotEnvironment != ProductionEnvironment)
        {
            return;
        }

        try
        {
            // GetStringAsync throws on network failure or a non-success status. Any failure lands
            // in the catch blocks and leaves the current addresses unchanged.
            string json = await this.httpClientFactory.CreateClient(HttpClientName).GetStringAsync(this.copilotConfigurationUrl);
            using JsonDocument document = JsonDocument.Parse(json);
            JsonElement root = document.RootElement;

            // Each address is adopted on its own. The property must exist, hold a JSON string and
            // answer the probe. A missing or unreachable frontend does not block the backend.
            if (root.TryGetProperty("frontendBaseUrl", out JsonElement frontendElement)
                && frontendElement.GetString() is string frontendBaseUrl
                && await this.IsEndpointReachableAsync(frontendBaseUrl))
            {
                this.CopilotConfiguration.CopilotFrontendUrl = frontendBaseUrl;
                // The logout redirect is kept equal to the frontend address that was adopted.
                this.RalnoNiaAuthenticationOptions.LogoutRedirectUri = frontendBaseUrl;
            }

            if (root.TryGetProperty("backendBaseUrl", out JsonElement backendElement)
                && backendElement.GetString() is string backendBaseUrl
                && await this.IsEndpointReachableAsync(backendBaseUrl))
            {
                // The JSON carries the base address, so the suffix is added here as in the
                // constructor.
                this.CopilotConfiguration.CopilotBackendUrl = backendBaseUrl + ApiSuffix;
            }
        }
        catch (HttpRequestException ex)
        {
            this.logger.LogError(ex, "Network error while accessing {CopilotConfigurationUrl}", this.copilotConfigurationUrl);
        }
        catch (TaskCanceledException ex)
        {
            this.logger.LogError(ex, "Request timeout while accessing {CopilotConfigurationUrl}", this.copilotConfigurationUrl);
        }
        catch (JsonException ex)
        {
            this.logger.LogError(ex, "Error parsing JSON from {CopilotConfigurationUrl}", this.copilotConfigurationUrl);
        }
        catch (Exception ex)
        {
            // Catches everything left, including GetString on a non-string value, so this method
            // never throws to its caller.
            this.logger.LogError(ex, "Unexpected error while reading Copilot endpoints");
        }
    }

    /// <summary>
    /// Returns true only for a success status. Any exception, such as a timeout or a malformed URL,
    /// yields false, so a bad address is skipped.
    /// </summary>
    private async Task<bool> IsEndpointReachableAsync(string url)
    {
        try
        {
            HttpClient client = this.httpClientFactory.CreateClient(HttpClientName);
            using HttpRequestMessage request = new(HttpMethod.Head, url);
            using HttpResponseMessage response = await client.SendAsync(request);
            return response.IsSuccessStatusCode;
        }
        catch
        {
            return false;
        }
    }
}
