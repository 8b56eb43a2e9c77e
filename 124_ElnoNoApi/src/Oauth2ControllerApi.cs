using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using RestSharp;
using Polly;

using ElnoNo.Client;
using ElnoNo.Model;

namespace ElnoNo.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public class Oauth2ControllerApi : IOauth2ControllerApi
    {
        /// <summary>
        /// Until a constructor runs, this factory returns null for every response, so no call would
        /// throw on an error status. Every constructor replaces it with the default factory.
        /// </summary>
        private ElnoNo.Client.ExceptionFactory _exceptionFactory = (name, response) => null;

        /// <summary>
        /// Initializes a new instance of the <see cref="Oauth2ControllerApi"/> class
        /// using Configuration object
        /// </summary>
        /// <returns></returns>
        public Oauth2ControllerApi() : this((string) null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Oauth2ControllerApi"/> class
        /// using Configuration object
        /// </summary>
        /// <param name="basePath"></param>
        /// <returns></returns>
        public Oauth2ControllerApi(String basePath)
        {
            // The explicit base path is merged with the process-wide GlobalConfiguration. A null
            // basePath, as passed by the parameterless constructor, goes into that merge
            // unchanged.
            this.Configuration = ElnoNo.Client.Configuration.MergeConfigurations(
                ElnoNo.Client.GlobalConfiguration.Instance,
                new ElnoNo.Client.Configuration { BasePath = basePath }
            );
            // The blocking and async clients are two separate ApiClient instances built from the
            // same merged base path.
            this.Client = new ElnoNo.Client.ApiClient(this.Configuration.BasePath);
            this.AsynchronousClient = new ElnoNo.Client.ApiClient(this.Configuration.BasePath);
            this.ExceptionFactory = ElnoNo.Client.Configuration.DefaultExceptionFactory;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Oauth2ControllerApi"/> class
        /// using Configuration object
        /// </summary>
        /// <param name="configuration">An instance of Configuration</param>
        /// <returns></returns>
        public Oauth2ControllerApi(ElnoNo.Client.Configuration configuration)
        {
            // The check runs before the merge, so a null configuration never reaches
            // MergeConfigurations.
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }

            // The caller's configuration is merged with the global one rather than used as-is, so
            // settings from GlobalConfiguration can also affect this instance.
            this.Configuration = ElnoNo.Client.Configuration.MergeConfigurations(
                ElnoNo.Client.GlobalConfiguration.Instance,
                configuration
            );
            this.Client = new ElnoNo.Client.ApiClient(this.Configuration.BasePath);
            this.AsynchronousClient = new ElnoNo.Client.ApiClient(this.Configuration.BasePath);
            ExceptionFactory = ElnoNo.Client.Configuration.DefaultExceptionFactory;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Oauth2ControllerApi"/> class
        /// using a Configuration object and client instance.
        /// </summary>
        /// <param name="client">The client interface for synchronous API access.</param>
        /// <param name="asyncClient">The client interface for asynchronous API access.</param>
        /// <param name="configuration">The configuration object.</param>
        public Oauth2ControllerApi(ElnoNo.Client.ISynchronousClient client, ElnoNo.Client.IAsynchronousClient asyncClient, ElnoNo.Client.IReadableConfiguration configuration)
        {
            // All three dependencies are checked before any of them is assigned, so a failed
            // construction leaves nothing half-set.
            if (client == null)
            {
                throw new ArgumentNullException("client");
            }

            if (asyncClient == null)
            {
                throw new ArgumentNullException("asyncClient");
            }

            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }

            // Injected clients and configuration are used directly and are not merged with
            // GlobalConfiguration. The caller decides their base path and credentials.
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
            // This reads the configuration that is current at call time, which may differ from the
            // base path the clients were built with if Configuration was replaced later.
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
                // Only a single-target delegate is allowed, because each call site uses the one
                // exception it returns. A combined delegate is rejected here, on every read, and
                // not when it is assigned.
                if (_exceptionFactory != null && _exceptionFactory.GetInvocationList().Length > 1)
                {
                    throw new InvalidOperationException("Multicast delegate for ExceptionFactory is unsupported.");
                }
                return _exceptionFactory;
            }
            set { _exceptionFactory = value; }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>List&lt;string&gt;</returns>
        public List<string> Oauth2ControllerGetProviders()
        {
            // Only Data is returned. Status and headers stay available through the WithHttpInfo
            // variant, and errors surface only through the exception factory.
            ElnoNo.Client.ApiResponse<List<string>> localVarResponse = Oauth2ControllerGetProvidersWithHttpInfo();
            return localVarResponse.Data;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of List&lt;string&gt;</returns>
        public ElnoNo.Client.ApiResponse< List<string> > Oauth2ControllerGetProvidersWithHttpInfo()
        {

            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            // to determine the Content-Type header
            String[] _contentTypes = new String[] {
            };
            // No content types are listed because these GET calls send no body. A header is added
            // only when the selector returns something.
            String localVarHttpContentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String[] _accepts = new String[] {
                "application/json"
            };
            // JSON is requested because the provider list is deserialized into List<string>.
            String localVarHttpHeaderAccept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // Basic credentials are sent when either value is non-empty. A missing half becomes an
            // empty string, so username "a" with a null password encodes "a:".
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                // http basic authentication required
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }

            // When a token is also configured, a second Authorization entry is added after the
            // Basic one. What goes on the wire then depends on how HeaderParameters and the client
            // handle a repeated name.
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                // oauth required
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            ElnoNo.Client.ApiResponse<List<string>> localVarResponse = this.Client.Get<List<string>>("/auth/thirdparty/providers", localVarRequestOptions, this.Configuration);
            // The factory sees every response, successful or not, and decides alone whether to
            // throw. If it is set to null, no response is checked and the caller receives failed
            // responses as ordinary results.
            if (ExceptionFactory != null)
            {
                // The operation name passed here is the one the factory receives, so it must stay
                // in step with the method name.
                Exception _exception = ExceptionFactory("Oauth2ControllerGetProviders", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of List&lt;string&gt;</returns>
        public async System.Threading.Tasks.Task<List<string>> Oauth2ControllerGetProvidersAsync(System.Threading.CancellationToken cancellationToken = default(CancellationToken))
        {
            // ConfigureAwait(false) lets the continuation run without the caller's synchronization
            // context.
            ElnoNo.Client.ApiResponse<List<string>> localVarResponse = await Oauth2ControllerGetProvidersWithHttpInfoAsync(cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;

        }

        /// <summary>
        /// 
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (List&lt;string&gt;)</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<List<string>>> Oauth2ControllerGetProvidersWithHttpInfoAsync(System.Threading.CancellationToken cancellationToken = default(CancellationToken))
        {

            // A fresh options object is built per call, so headers from one request never carry
            // over to the next.
            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            // to determine the Content-Type header
            String[] _contentTypes = new String[] {
            };
            String localVarHttpContentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String[] _accepts = new String[] {
                "application/json"
            };
            String localVarHttpHeaderAccept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                // http basic authentication required
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }

            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                // oauth required
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request

            ElnoNo.Client.ApiResponse<List<string>> localVarResponse = await this.AsynchronousClient.GetAsync<List<string>>("/auth/thirdparty/providers", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            // The async path runs the same factory check as the blocking one, so both forms fail
            // in the same way for the same response.
            if (ExceptionFactory != null)
            {
                Exception _exception = ExceptionFactory("Oauth2ControllerGetProviders", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="provider"></param>
        /// <returns></returns>
        public void Oauth2ControllerLoginToThirdParty(string provider)
        {
             // The response is discarded. A failure is reported only if the exception factory
             // throws for it.
             Oauth2ControllerLoginToThirdPartyWithHttpInfo(provider);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="provider"></param>
        /// <returns>ApiResponse of Object(void)</returns>
        public ElnoNo.Client.ApiResponse<Object> Oauth2ControllerLoginToThirdPartyWithHttpInfo(string provider)
        {
            // verify the required parameter 'provider' is set
            if (provider == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'provider' when calling Oauth2ControllerApi->Oauth2ControllerLoginToThirdParty");

            // A fresh options object is built per call, so headers and the path parameter from one
            // request never carry over to the next.
            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            // to determine the Content-Type header
            String[] _contentTypes = new String[] {
            };
            String localVarHttpContentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String[] _accepts = new String[] {
            };
            // The accept list is empty, so the Accept header depends entirely on what
            // SelectHeaderAccept returns for no candidates.
            String localVarHttpHeaderAccept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // The provider value is converted with ParameterToString and then substituted for
            // {provider} in the route. An empty string passes the null check above and is still
            // sent.
            localVarRequestOptions.PathParameters.Add("provider", ElnoNo.Client.ClientUtils.ParameterToString(provider)); // path parameter
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                // http basic authentication required
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }

            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                // oauth required
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            ElnoNo.Client.ApiResponse<Object> localVarResponse = this.Client.Get<Object>("/auth/thirdparty/{provider}", localVarRequestOptions, this.Configuration);
            if (ExceptionFactory != null)
            {
                Exception _exception = ExceptionFactory("Oauth2ControllerLoginToThirdParty", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="provider"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of void</returns>
        public async System.Threading.Tasks.Task Oauth2ControllerLoginToThirdPartyAsync(string provider, System.Threading.CancellationToken cancellationToken = default(CancellationToken))
        {
            // The response is discarded. A failure is reported only if the exception factory
            // throws for it.
            await Oauth2ControllerLoginToThirdPartyWithHttpInfoAsync(provider, cancellationToken).ConfigureAwait(false);

        }

        /// <summary>
        /// 
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="provider"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<Object>> Oauth2ControllerLoginToThirdPartyWithHttpInfoAsync(string provider, System.Threading.CancellationToken cancellationToken = default(CancellationToken))
        {
            // verify the required parameter 'provider' is set
            if (provider == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'provider' when calling Oauth2ControllerApi->Oauth2ControllerLoginToThirdParty");

            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            // to determine the Content-Type header
            String[] _contentTypes = new String[] {
            };
            String localVarHttpContentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String[] _accepts = new String[] {
            };
            String localVarHttpHeaderAccept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // The provider value is converted with ParameterToString and then substituted for
            // {provider} in the route. An empty string passes the null check above and is still
            // sent.
            localVarRequestOptions.PathParameters.Add("provider", ElnoNo.Client.ClientUtils.ParameterToString(provider)); // path parameter
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                // http basic authentication required
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }

            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                // oauth required
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request

            ElnoNo.Client.ApiResponse<Object> localVarResponse = await this.AsynchronousClient.GetAsync<Object>("/auth/thirdparty/{provider}", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            // The async path runs the same factory check as the blocking one, so both forms fail
            // in the same way for the same response.
            if (ExceptionFactory != null)
            {
                Exception _exception = ExceptionFactory("Oauth2ControllerLoginToThirdParty", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="provider"></param>
        /// <returns></returns>
        public void Oauth2ControllerThirdPartyCallBack(string provider)
        {
             // The response is discarded. A failure is reported only if the exception factory
             // throws for it.
             Oauth2ControllerThirdPartyCallBackWithHttpInfo(provider);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="provider"></param>
        /// <returns>ApiResponse of Object(void)</returns>
        public ElnoNo.Client.ApiResponse<Object> Oauth2ControllerThirdPartyCallBackWithHttpInfo(string provider)
        {
            // verify the required parameter 'provider' is set
            if (provider == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'provider' when calling Oauth2ControllerApi->Oauth2ControllerThirdPartyCallBack");

            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            // to determine the Content-Type header
            String[] _contentTypes = new String[] {
            };
            String localVarHttpContentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String[] _accepts = new String[] {
            };
            String localVarHttpHeaderAccept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // The provider value is converted with ParameterToString and then substituted for
            // {provider} in the callback route. An empty string passes the null check and is still
            // sent.
            localVarRequestOptions.PathParameters.Add("provider", ElnoNo.Client.ClientUtils.ParameterToString(provider)); // path parameter
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                // http basic authentication required
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }

            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                // oauth required
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            ElnoNo.Client.ApiResponse<Object> localVarResponse = this.Client.Get<Object>("/auth/thirdparty/{provider}/callback", localVarRequestOptions, this.Configuration);
            if (ExceptionFactory != null)
            {
                Exception _exception = ExceptionFactory("Oauth2ControllerThirdPartyCallBack", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="provider"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of void</returns>
        public async System.Threading.Tasks.Task Oauth2ControllerThirdPartyCallBackAsync(string provider, System.Threading.CancellationToken cancellationToken = default(CancellationToken))
        {
            // The response is discarded. A failure is reported only if the exception factory
            // throws for it.
            await Oauth2ControllerThirdPartyCallBackWithHttpInfoAsync(provider, cancellationToken).ConfigureAwait(false);

        }

        /// <summary>
        /// 
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="provider"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<Object>> Oauth2ControllerThirdPartyCallBackWithHttpInfoAsync(string provider, System.Threading.CancellationToken cancellationToken = default(CancellationToken))
        {
            // verify the required parameter 'provider' is set
            if (provider == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'provider' when calling Oauth2ControllerApi->Oauth2ControllerThirdPartyCallBack");

            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            // to determine the Content-Type header
            String[] _contentTypes = new String[] {
            };
            String localVarHttpContentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String[] _accepts = new String[] {
            };
            String localVarHttpHeaderAccept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // The provider value is converted with ParameterToString and then substituted for
            // {provider} in the callback route. An empty string passes the null check and is still
            // sent.
            localVarRequestOptions.PathParameters.Add("provider", ElnoNo.Client.ClientUtils.ParameterToString(provider)); // path parameter
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                // http basic authentication required
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }

            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                // oauth required
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request

            ElnoNo.Client.ApiResponse<Object> localVarResponse = await this.AsynchronousClient.GetAsync<Object>("/auth/thirdparty/{provider}/callback", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            // The async path runs the same factory check as the blocking one, so both forms fail
            // in the same way for the same response.
            if (ExceptionFactory != null)
            {
                Exception _exception = ExceptionFactory("Oauth2ControllerThirdPartyCallBack", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

    }
}
