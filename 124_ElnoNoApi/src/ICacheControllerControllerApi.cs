using System.Net.Mime;
using RestSharp;
using ElnoNo.Client;
using ElnoNo.Model;

namespace ElnoNo.Api
{
    /// <summary>
    ///  Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public interface ICacheControllerControllerApiAsync : IApiAccessor
    {
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of CacheStats</returns>
        System.Threading.Tasks.Task<CacheStats> CacheControllerControllerGetCacheStatsAsync(System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (CacheStats)</returns>
        System.Threading.Tasks.Task<ApiResponse<CacheStats>> CacheControllerControllerGetCacheStatsWithHttpInfoAsync(System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of TagVersions</returns>
        System.Threading.Tasks.Task<TagVersions> CacheControllerControllerGetCacheTagVersionsAsync(System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (TagVersions)</returns>
        System.Threading.Tasks.Task<ApiResponse<TagVersions>> CacheControllerControllerGetCacheTagVersionsWithHttpInfoAsync(System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
    }

    /// <summary>
    ///  Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public interface ICacheControllerControllerApiSync : IApiAccessor
    {
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>CacheStats</returns>
        CacheStats CacheControllerControllerGetCacheStats();

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of CacheStats</returns>
        ApiResponse<CacheStats> CacheControllerControllerGetCacheStatsWithHttpInfo();
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>TagVersions</returns>
        TagVersions CacheControllerControllerGetCacheTagVersions();

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of TagVersions</returns>
        ApiResponse<TagVersions> CacheControllerControllerGetCacheTagVersionsWithHttpInfo();
    }
}
