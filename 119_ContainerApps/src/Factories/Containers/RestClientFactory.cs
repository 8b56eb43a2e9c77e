using System;
using System.Linq;
using System.Net.Http;
using ContainerApps.Checkers;
using ContainerApps.Containers;
using ContainerApps.Model.API.REST;
using ContainerApps.Resources;
using Refit;

namespace ContainerApps.Factories.Containers;

/// <summary>Provides factory for REST API client generation for <see cref = "IContainer" /> instances</summary>
/// <typeparam name="T"> The client type</typeparam>
public class RestClientFactory<T> where T : IRestClient
{
    /// <summary>Creates a REST API client for the provided container, configuring HTTP base address and optional timeout</summary>
    /// <param name="container">The container to create REST client for</param>
    /// <param name="timeout">The HTTP client timeout</param>
    /// <returns>An initialized and configured REST API client</returns>
    /// <exception cref="ArgumentException">Type <typeparamref name="T" /> is not marked with <see cref="RestClientAttribute"/></exception>
    /// <exception cref="NotSupportedException">API Type or the version is not supported by the controller</exception>
    public static T Create(IContainer container, TimeSpan? timeout = default)
    {
        RestApiSpec exposedApi = FindRestApi(container, typeof(T));

        // First throws if no mapping exposes the API port.
        int hostPort = container.PortMappings.First(p => p.ContainerPort == exposedApi.Port).HostPort;

        var baseUrl = $"{container.HostUrl}:{hostPort}";

        if (!timeout.HasValue)
        {
            // Without a timeout Refit creates its own HttpClient with the default timeout.
            return RestService.For<T>(baseUrl);
        }

        HttpClient httpClient = RestService.CreateHttpClient(baseUrl, new RefitSettings());
        // The timeout is set before the client is used, as HttpClient allows it only before the
        // first request.
        httpClient.Timeout = timeout.Value;
        return RestService.For<T>(httpClient);
    }

    private static RestApiSpec FindRestApi(IContainer container, Type type)
    {
        object[] attributes = type.GetCustomAttributes(typeof(RestClientAttribute), false);

        if (attributes.FirstOrDefault() is not RestClientAttribute apiAttribute)
        {
            // Only attributes declared directly on the type count; inherited ones are ignored.
            throw new ArgumentException("Provided type does not have any AiModelApiAttribute.");
        }

        var exposedApis = container.App.Apis.OfType<RestApiSpec>().Where(a => a.Type == apiAttribute.ApiType);
        if (!exposedApis.Any())
        {
            throw new NotSupportedException(string.Format(ResourceStrings.APITypeNotSupported, apiAttribute.ApiType));
        }

        // The first compatible API in declaration order is chosen.
        RestApiSpec exposedApi = exposedApis.FirstOrDefault(a => AreVersionsCompatible(a.Version, apiAttribute.ApiVersion));

        return exposedApi == default
            ? throw new NotSupportedException(string.Format(ResourceStrings.APIVersionSupported,
                string.Join(" | ", exposedApis.Select(x => x.Version)), apiAttribute.ApiType))
            : exposedApi;
    }

    private static bool AreVersionsCompatible(string exposedApiVersion, string requiredApiVersion)
    {
        // legacy container
        if (exposedApiVersion == null)
        {
            // A container declaring no version is treated as compatible with every client version.
            return true;
        }

        // Throws FormatException for a version string that is not dotted numeric.
        var version = new Version(exposedApiVersion);

        return VersionCompatibilityChecker.AreVersionsCompatible(new Version(requiredApiVersion), version);
    }
}
