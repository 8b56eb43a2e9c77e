using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using RestSharp;
using ElnoNo.Client;
using ElnoNo.Model;

namespace ElnoNo.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public interface IOauth2ControllerApiSync : IApiAccessor
    {
        #region Synchronous Operations
        /// <summary>
        /// Get third party login providers
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>List&lt;string&gt;</returns>
        List<string> Oauth2ControllerGetProviders();

        /// <summary>
        /// Get third party login providers
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of List&lt;string&gt;</returns>
        ApiResponse<List<string>> Oauth2ControllerGetProvidersWithHttpInfo();
        /// <summary>
        /// Initiate third party login
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="provider">third party login provider</param>
        /// <returns></returns>
        void Oauth2ControllerLoginToThirdParty(string provider);

        /// <summary>
        /// Initiate third party login
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="provider">third party login provider</param>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> Oauth2ControllerLoginToThirdPartyWithHttpInfo(string provider);
        /// <summary>
        /// Consume redirect from thrid party callback
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="provider">third party login provider</param>
        /// <returns></returns>
        void Oauth2ControllerThirdPartyCallBack(string provider);

        /// <summary>
        /// Consume redirect from thrid party callback
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="provider">third party login provider</param>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> Oauth2ControllerThirdPartyCallBackWithHttpInfo(string provider);
        #endregion Synchronous Operations
    }

    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public interface IOauth2ControllerApiAsync : IApiAccessor
    {
        #region Asynchronous Operations
        /// <summary>
        /// Get third party login providers
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of List&lt;string&gt;</returns>
        System.Threading.Tasks.Task<List<string>> Oauth2ControllerGetProvidersAsync(CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Get third party login providers
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (List&lt;string&gt;)</returns>
        System.Threading.Tasks.Task<ApiResponse<List<string>>> Oauth2ControllerGetProvidersWithHttpInfoAsync(CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Initiate third party login
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="provider">third party login provider</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task Oauth2ControllerLoginToThirdPartyAsync(string provider, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Initiate third party login
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="provider">third party login provider</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> Oauth2ControllerLoginToThirdPartyWithHttpInfoAsync(string provider, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Consume redirect from thrid party callback
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="provider">third party login provider</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task Oauth2ControllerThirdPartyCallBackAsync(string provider, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Consume redirect from thrid party callback
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="provider">third party login provider</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> Oauth2ControllerThirdPartyCallBackWithHttpInfoAsync(string provider, CancellationToken cancellationToken = default(CancellationToken));
        #endregion Asynchronous Operations
    }
}
