using System;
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
    public class CacheControllerControllerApi : ICacheControllerControllerApi
    {
        /// <summary>
        /// Starts as a factory that always returns null, so no call throws until a constructor
        /// replaces it with the default factory.
        /// </summary>
        private ElnoNo.Client.ExceptionFactory _exceptionFactory = (name, response) => null;

        /// <summary>
        /// Initializes a new instance of the <see cref="CacheControllerControllerApi"/> class
        /// using Configuration.Default
        /// </summary>
        public CacheControllerControllerApi() : this((String) null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CacheControllerControllerApi"/> class
        /// using Configuration.Default
        /// </summary>
        public CacheControllerControllerApi(String basePath)
        {
            // Explicit values in the second argument are merged over the global settings, so a
            // null base path leaves the global one in effect.
            this.Configuration = ElnoNo.Client.Configuration.MergeConfigurations(
                ElnoNo.Client.GlobalConfiguration.Instance,
                new ElnoNo.Client.Configuration {BasePath = basePath}
            );
            // The sync and async clients are separate instances, and both are built from the
            // merged base path rather than the raw argument.
            this.Client = new ElnoNo.Client.ApiClient(this.Configuration.BasePath);
            this.AsynchronousClient = new ElnoNo.Client.ApiClient(this.Configuration.BasePath);
            // Without this line, failed responses would reach callers as ordinary results, because
            // the field initializer returns null for every call.
            this.ExceptionFactory = ElnoNo.Client.Configuration.DefaultExceptionFactory;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CacheControllerControllerApi"/> class
        /// </summary>
        public CacheControllerControllerApi(ElnoNo.Client.Configuration configuration)
        {
            // Checked before merging, so a null argument is rejected here and never reaches the
            // merge.
            if (configuration == null)
                throw new ArgumentNullException("configuration");

            // The global instance is still merged in, so settings missing from the passed
            // configuration fall back to the global ones.
            this.Configuration = ElnoNo.Client.Configuration.MergeConfigurations(
                ElnoNo.Client.GlobalConfiguration.Instance,
                configuration
            );
            this.Client = new ElnoNo.Client.ApiClient(this.Configuration.BasePath);
            this.AsynchronousClient = new ElnoNo.Client.ApiClient(this.Configuration.BasePath);
            ExceptionFactory = ElnoNo.Client.Configuration.DefaultExceptionFactory;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CacheControllerControllerApi"/> class
        /// using a Configuration object and client instance.
        /// </summary>
        /// <param name="client">The client interface for synchronous API access.</param>
        /// <param name="asyncClient">The client interface for asynchronous API access.</param>
        /// <param name="configuration">The configuration object.</param>
        public CacheControllerControllerApi(ElnoNo.Client.ISynchronousClient client, ElnoNo.Client.IAsynchronousClient asyncClient, ElnoNo.Client.IReadableConfiguration configuration)
        {
            // All three dependencies are required. A null one would otherwise surface only later,
            // as a null reference inside a request.
            if (client == null)
                throw new ArgumentNullException("client");
            if (asyncClient == null)
                throw new ArgumentNullException("asyncClient");
            if (configuration == null)
                throw new ArgumentNullException("configuration");

            // Injected instances are stored as given. No merge with the global configuration
            // happens, so only the passed configuration's credentials and base path apply.
            this.Client = client;
            this.AsynchronousClient = asyncClient;
            this.Configuration = configuration;
            this.ExceptionFactory = ElnoNo.Client.Configuration.DefaultExceptionFactory;
        }

        /// <summary>
        /// The client for accessing this underlying API asynchronously.
        /// </summary>
        public ElnoNo.Client.IAsynchronousClient AsynchronousClient { get; set; }

        /// <summary>
        /// The client for accessing this underlying API synchronously.
        /// </summary>
        public ElnoNo.Client.ISynchronousClient Client { get; set; }

        /// <summary>
        /// Gets the base path of the API client.
        /// </summary>
        /// <value>The base path</value>
        public String GetBasePath()
        {
            // Reads from whatever Configuration currently holds, so replacing that property also
            // changes the value returned here.
            return this.Configuration.BasePath;
        }

        /// <summary>
        /// Gets or sets the configuration object
        /// </summary>
        /// <value>An instance of the Configuration</value>
        public ElnoNo.Client.IReadableConfiguration Configuration { get; set; }

        /// <summary>
        /// Provides a factory method hook for the creation of exceptions.
        /// </summary>
        public ElnoNo.Client.ExceptionFactory ExceptionFactory
        {
            get
            {
                // A delegate built with += returns only the last handler's result when invoked, so
                // other handlers' exceptions would be lost. The getter refuses such a delegate
                // instead of invoking it.
                if (_exceptionFactory != null && _exceptionFactory.GetInvocationList().Length > 1)
                {
                    // Thrown on read, not on assignment, so the error appears at the first request
                    // after a combined delegate was set.
                    throw new InvalidOperationException("Multicast delegate for ExceptionFactory is unsupported.");
                }
                return _exceptionFactory;
            }
            // Null is accepted. Every request checks for null and then returns the raw response
            // without any error mapping.
            set { _exceptionFactory = value; }
        }

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>CacheStats</returns>
        public ElnoNo.Model.CacheStats CacheControllerControllerGetCacheStats()
        {
            ElnoNo.Client.ApiResponse<ElnoNo.Model.CacheStats> localVarResponse = CacheControllerControllerGetCacheStatsWithHttpInfo();
            // Errors are raised inside the call that fetches the response. This line runs only if
            // the exception factory produced no exception.
            return localVarResponse.Data;
        }

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of CacheStats</returns>
        public ElnoNo.Client.ApiResponse<ElnoNo.Model.CacheStats> CacheControllerControllerGetCacheStatsWithHttpInfo()
        {
            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            // No request body is sent, so no content types are listed. The Content-Type header is
            // added only if the selector returns a non-null value for an empty list.
            String[] _contentTypes = new String[] {
            };

            // to determine the Content-Type header
            String localVarHttpContentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            String[] _accepts = new String[] {
                    "application/json"
                };
            // to determine the Accept header
            String localVarHttpHeaderAccept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // http basic authentication
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                // Sent when either the username or the password is non-empty, so one empty part
                // still produces a header. For example, user "a" and password "" encode "a:".
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }

              // bearer token authentication
              if (!String.IsNullOrEmpty(this.Configuration.AccessToken)) {
                  // Added after the basic header under the same key. If both are set, which value
                  // the header collection keeps depends on how it handles duplicate keys, so keep
                  // this order when editing.
                  localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + Configuration.AccessToken);
              }

            // make the HTTP request
            ElnoNo.Client.ApiResponse<ElnoNo.Model.CacheStats> localVarResponse = this.Client.Get<ElnoNo.Model.CacheStats>("/cache/stats", localVarRequestOptions, this.Configuration);

            // The response is passed to the factory before it is returned. Any exception the
            // factory produces replaces the return value.
            if (ExceptionFactory != null)
            {
                // The operation name is passed so the exception can identify the endpoint. The
                // name must match the method name for error messages to be accurate.
                Exception exception = ExceptionFactory("CacheControllerControllerGetCacheStats", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of CacheStats</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Model.CacheStats> CacheControllerControllerGetCacheStatsAsync(System.Threading.CancellationToken cancellationToken = default(CancellationToken))
        {
            // ConfigureAwait(false) avoids resuming on the caller's synchronization context, so a
            // caller that blocks on this task cannot deadlock it.
            ApiResponse<ElnoNo.Model.CacheStats> localVarResponse = await CacheControllerControllerGetCacheStatsWithHttpInfoAsync(cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;

        }

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (CacheStats)</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<ElnoNo.Model.CacheStats>> CacheControllerControllerGetCacheStatsWithHttpInfoAsync(System.Threading.CancellationToken cancellationToken = default(CancellationToken))
        {
            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            String[] _contentTypes = new String[] {
            };

            // to determine the Content-Type header
            String localVarHttpContentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            String[] _accepts = new String[] {
                    "application/json"
                };
            // to determine the Accept header
            String localVarHttpHeaderAccept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // http basic authentication
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }

              // bearer token authentication
              if (!String.IsNullOrEmpty(this.Configuration.AccessToken)) {
                  localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + Configuration.AccessToken);
              }

            // make the HTTP request
            var localVarResponse = await this.AsynchronousClient.GetAsync<ElnoNo.Model.CacheStats>("/cache/stats", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            if (ExceptionFactory != null)
            {
                // Uses the same operation name as the sync variant, so errors look the same
                // whichever path made the call.
                Exception exception = ExceptionFactory("CacheControllerControllerGetCacheStats", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>TagVersions</returns>
        public ElnoNo.Model.TagVersions CacheControllerControllerGetCacheTagVersions()
        {
            ElnoNo.Client.ApiResponse<ElnoNo.Model.TagVersions> localVarResponse = CacheControllerControllerGetCacheTagVersionsWithHttpInfo();
            return localVarResponse.Data;
        }

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of TagVersions</returns>
        public ElnoNo.Client.ApiResponse<ElnoNo.Model.TagVersions> CacheControllerControllerGetCacheTagVersionsWithHttpInfo()
        {
            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            String[] _contentTypes = new String[] {
            };

            // to determine the Content-Type header
            String localVarHttpContentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            String[] _accepts = new String[] {
                    "application/json"
                };
            // to determine the Accept header
            String localVarHttpHeaderAccept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // http basic authentication
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }

              // bearer token authentication
              if (!String.IsNullOrEmpty(this.Configuration.AccessToken)) {
                  localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + Configuration.AccessToken);
              }

            // make the HTTP request
            ElnoNo.Client.ApiResponse<ElnoNo.Model.TagVersions> localVarResponse = this.Client.Get<ElnoNo.Model.TagVersions>("/cache/tag-versions", localVarRequestOptions, this.Configuration);

            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("CacheControllerControllerGetCacheTagVersions", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of TagVersions</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Model.TagVersions> CacheControllerControllerGetCacheTagVersionsAsync(System.Threading.CancellationToken cancellationToken = default(CancellationToken))
        {
            ApiResponse<ElnoNo.Model.TagVersions> localVarResponse = await CacheControllerControllerGetCacheTagVersionsWithHttpInfoAsync(cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;

        }

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (TagVersions)</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<ElnoNo.Model.TagVersions>> CacheControllerControllerGetCacheTagVersionsWithHttpInfoAsync(System.Threading.CancellationToken cancellationToken = default(CancellationToken))
        {
            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            String[] _contentTypes = new String[] {
            };

            // to determine the Content-Type header
            String localVarHttpContentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            String[] _accepts = new String[] {
                    "application/json"
                };
            // to determine the Accept header
            String localVarHttpHeaderAccept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // http basic authentication
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }

              // bearer token authentication
              if (!String.IsNullOrEmpty(this.Configuration.AccessToken)) {
                  localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + Configuration.AccessToken);
              }

            // make the HTTP request
            var localVarResponse = await this.AsynchronousClient.GetAsync<ElnoNo.Model.TagVersions>("/cache/tag-versions", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            if (ExceptionFactory != null)
            {
                // The name matches the sync tag-versions call, so error handling cannot tell the
                // sync and async paths apart.
                Exception exception = ExceptionFactory("CacheControllerControllerGetCacheTagVersions", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

    }
}
