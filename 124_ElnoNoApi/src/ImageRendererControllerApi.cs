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
    public class ImageRendererControllerApi : IImageRendererControllerApi, IImageRendererControllerApiSync, ElnoNo.Client.IApiAccessor, IImageRendererControllerApiAsync
    {
        /// <summary>
        /// Until a constructor replaces it, this default lambda turns no response into an
        /// exception. Every constructor replaces it with the configuration's default factory.
        /// </summary>
        private ElnoNo.Client.ExceptionFactory _exceptionFactory = (name, response) => null;

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageRendererControllerApi"/> class.
        /// </summary>
        public ImageRendererControllerApi() : this((string)null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageRendererControllerApi"/> class
        /// using Configuration.Default
        /// </summary>
        /// <param name="basePath">The base path to call the API on, defaults to this.GetBasePath()</param>
        public ImageRendererControllerApi(String basePath)
        {
            // The supplied base path is merged with the global configuration rather than used
            // alone. A null base path comes from the parameterless constructor.
            this.Configuration = ElnoNo.Client.Configuration.MergeConfigurations(
                ElnoNo.Client.GlobalConfiguration.Instance,
                new ElnoNo.Client.Configuration { BasePath = basePath }
            );
            // The sync and async calls each get their own ApiClient, built from the merged base
            // path. Changing Configuration later does not rebuild either client.
            this.Client = new ElnoNo.Client.ApiClient(this.Configuration.BasePath);
            this.AsynchronousClient = new ElnoNo.Client.ApiClient(this.Configuration.BasePath);
            this.ExceptionFactory = ElnoNo.Client.Configuration.DefaultExceptionFactory;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageRendererControllerApi"/> class
        /// using Configuration.Default
        /// </summary>
        /// <param name="configuration">An instance of Configuration</param>
        public ImageRendererControllerApi(ElnoNo.Client.Configuration configuration)
        {
            if (configuration == null) throw new ArgumentNullException("configuration");

            // Unlike the client-injecting constructor, this one merges the given configuration
            // with GlobalConfiguration.Instance. Values set only globally still reach the request.
            this.Configuration = ElnoNo.Client.Configuration.MergeConfigurations(
                ElnoNo.Client.GlobalConfiguration.Instance,
                configuration
            );
            this.Client = new ElnoNo.Client.ApiClient(this.Configuration.BasePath);
            this.AsynchronousClient = new ElnoNo.Client.ApiClient(this.Configuration.BasePath);
            this.ExceptionFactory = ElnoNo.Client.Configuration.DefaultExceptionFactory;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageRendererControllerApi"/> class
        /// using a Configuration object and client instance.
        /// </summary>
        /// <param name="client">The client interface for synchronous API access.</param>
        /// <param name="asyncClient">The client interface for asynchronous API access.</param>
        /// <param name="configuration">The configuration object.</param>
        public ImageRendererControllerApi(ElnoNo.Client.ISynchronousClient client, ElnoNo.Client.IAsynchronousClient asyncClient, ElnoNo.Client.IReadableConfiguration configuration)
        {
            if (client == null) throw new ArgumentNullException("client");
            if (asyncClient == null) throw new ArgumentNullException("asyncClient");
            if (configuration == null) throw new ArgumentNullException("configuration");

            // The injected clients and configuration are used as given, with no merge with the
            // global configuration. Auth settings must therefore be present on this configuration
            // itself.
            this.Client = client;
            this.AsynchronousClient = asyncClient;
            this.Configuration = configuration;
            this.ExceptionFactory = ElnoNo.Client.Configuration.DefaultExceptionFactory;
        }

        /// <summary>
        /// Gets the base path of the API client.
        /// </summary>
        /// <value>The base path</value>
        public String GetBasePath()
        {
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
                // Only a single-target delegate is allowed, because each call site invokes it once
                // and throws the one exception it returns. Combining factories with += makes every
                // API call fail here.
                if (_exceptionFactory != null && _exceptionFactory.GetInvocationList().Length > 1)
                {
                    throw new InvalidOperationException("Multicast delegate for ExceptionFactory is unsupported.");
                }
                return _exceptionFactory;
            }
            set { _exceptionFactory = value; }
        }

        /// <summary>
        /// Gets the default API client for making HTTP calls.
        /// </summary>
        /// <value>The default API client.</value>
        public ElnoNo.Client.ISynchronousClient Client { get; set; }

        /// <summary>
        /// Gets the asynchronous client for making HTTP calls.
        /// </summary>
        /// <value>The asynchronous client.</value>
        public ElnoNo.Client.IAsynchronousClient AsynchronousClient { get; set; }

        /// <summary>
        /// Get image renderer info for given guid. 
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Guid.</param>
        /// <returns>InlineResponse2001</returns>
        public InlineResponse2001 ImageRendererControllerStart(string guid)
        {
            // Only the payload is returned; status code and headers are dropped. Use the
            // WithHttpInfo variant to see them.
            ElnoNo.Client.ApiResponse<InlineResponse2001> localVarResponse = ImageRendererControllerStartWithHttpInfo(guid);
            return localVarResponse.Data;
        }

        /// <summary>
        /// Get image renderer info for given guid. 
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Guid.</param>
        /// <returns>ApiResponse of InlineResponse2001</returns>
        public ElnoNo.Client.ApiResponse<InlineResponse2001> ImageRendererControllerStartWithHttpInfo(string guid)
        {
            // verify the required parameter 'guid' is set
            if (guid == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'guid' when calling ImageRendererControllerApi->ImageRendererControllerStart");

            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            // The empty list is for content types, since this GET sends no body. Whether a
            // Content-Type header is added is decided by SelectHeaderContentType's result.
            string[] _contentTypes = new string[] {
                };
            string[] _accepts = new string[] {
                    "application/json"
                };

            // to determine the Content-Type header
            string localVarHttpContentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            string localVarHttpHeaderAccept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null) localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // The guid is substituted into the {guid} segment of the route template passed to Get
            // below.
            localVarRequestOptions.PathParameters.Add("guid", ElnoNo.Client.ClientUtils.ParameterToString(guid)); // path parameter

            // authentication (Basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (OAuth2) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            ElnoNo.Client.ApiResponse<InlineResponse2001> localVarResponse = this.Client.Get<InlineResponse2001>("/images/{guid}/renderer/start", localVarRequestOptions, this.Configuration);
            // ExceptionFactory is read through the property, so a multicast delegate throws
            // InvalidOperationException here, after the request has already been sent. A null
            // factory skips the check and returns the response whatever its status.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("ImageRendererControllerStart", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Get image renderer info for given guid. 
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Guid.</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of InlineResponse2001</returns>
        public async System.Threading.Tasks.Task<InlineResponse2001> ImageRendererControllerStartAsync(string guid, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            // ConfigureAwait(false) keeps the continuation off the caller's synchronization
            // context. This lets a caller that blocks on the task avoid deadlocking.
            ElnoNo.Client.ApiResponse<InlineResponse2001> localVarResponse = await ImageRendererControllerStartWithHttpInfoAsync(guid, cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;

        }

        /// <summary>
        /// Get image renderer info for given guid. 
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Guid.</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (InlineResponse2001)</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<InlineResponse2001>> ImageRendererControllerStartWithHttpInfoAsync(string guid, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            // verify the required parameter 'guid' is set
            if (guid == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'guid' when calling ImageRendererControllerApi->ImageRendererControllerStart");

            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            string[] _contentTypes = new string[] {
                };
            string[] _accepts = new string[] {
                    "application/json"
                };

            // to determine the Content-Type header
            string localVarHttpContentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            string localVarHttpHeaderAccept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null) localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            localVarRequestOptions.PathParameters.Add("guid", ElnoNo.Client.ClientUtils.ParameterToString(guid)); // path parameter

            // authentication (Basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (OAuth2) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            ElnoNo.Client.ApiResponse<InlineResponse2001> localVarResponse = await this.AsynchronousClient.GetAsync<InlineResponse2001>("/images/{guid}/renderer/start", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            // The response is checked against the factory the same way as in the sync path, so
            // both variants report errors identically.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("ImageRendererControllerStart", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Stop image renderer for given guid. 
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Guid.</param>
        /// <param name="guid2">Renderer guid.</param>
        /// <returns>bool</returns>
        public bool ImageRendererControllerStopByGuid(string guid, string guid2 = default(string))
        {
            // Returns the service's boolean result. Failures surface only as exceptions from the
            // factory, not as false.
            ElnoNo.Client.ApiResponse<bool> localVarResponse = ImageRendererControllerStopByGuidWithHttpInfo(guid, guid2);
            return localVarResponse.Data;
        }

        /// <summary>
        /// Stop image renderer for given guid. 
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Guid.</param>
        /// <param name="guid2">Renderer guid.</param>
        /// <returns>ApiResponse of Object(bool)</returns>
        public ElnoNo.Client.ApiResponse<bool> ImageRendererControllerStopByGuidWithHttpInfo(string guid, string guid2 = default(string))
        {
            // verify the required parameter 'guid' is set
            if (guid == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'guid' when calling ImageRendererControllerApi->ImageRendererControllerStopByGuid");

            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            string[] _contentTypes = new string[] {
                };
            string[] _accepts = new string[] {
                    "application/json"
                };

            // to determine the Content-Type header
            string localVarHttpContentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            string localVarHttpHeaderAccept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null) localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            localVarRequestOptions.PathParameters.Add("guid", ElnoNo.Client.ClientUtils.ParameterToString(guid)); // path parameter
            // guid2 goes out as a query parameter that is also named "guid", separate from the
            // image guid in the path. When guid2 is null no query parameter is added.
            if (guid2 != null) localVarRequestOptions.QueryParameters.Add(ElnoNo.Client.ClientUtils.ParameterToMultiMap("", "guid", guid2));

            // authentication (Basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (OAuth2) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            ElnoNo.Client.ApiResponse<bool> localVarResponse = this.Client.Get<bool>("/images/{guid}/renderer/stopByGuid", localVarRequestOptions, this.Configuration);
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("ImageRendererControllerStopByGuid", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Stop image renderer for given guid. 
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Guid.</param>
        /// <param name="guid2">Renderer guid.</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of bool</returns>
        public async System.Threading.Tasks.Task<bool> ImageRendererControllerStopByGuidAsync(string guid, string guid2 = default(string), System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            ElnoNo.Client.ApiResponse<bool> localVarResponse = await ImageRendererControllerStopByGuidWithHttpInfoAsync(guid, guid2, cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;

        }

        /// <summary>
        /// Stop image renderer for given guid. 
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Guid.</param>
        /// <param name="guid2">Renderer guid.</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (bool)</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<bool>> ImageRendererControllerStopByGuidWithHttpInfoAsync(string guid, string guid2 = default(string), System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            // verify the required parameter 'guid' is set
            if (guid == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'guid' when calling ImageRendererControllerApi->ImageRendererControllerStopByGuid");

            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            string[] _contentTypes = new string[] {
                };
            string[] _accepts = new string[] {
                    "application/json"
                };

            // to determine the Content-Type header
            string localVarHttpContentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            string localVarHttpHeaderAccept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null) localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            localVarRequestOptions.PathParameters.Add("guid", ElnoNo.Client.ClientUtils.ParameterToString(guid)); // path parameter
            // The query parameter is added under the same rules as in the sync variant. Omitting
            // guid2 leaves the choice of renderer to the service.
            if (guid2 != null) localVarRequestOptions.QueryParameters.Add(ElnoNo.Client.ClientUtils.ParameterToMultiMap("", "guid", guid2));

            // authentication (Basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (OAuth2) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            ElnoNo.Client.ApiResponse<bool> localVarResponse = await this.AsynchronousClient.GetAsync<bool>("/images/{guid}/renderer/stopByGuid", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("ImageRendererControllerStopByGuid", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

    }
}
