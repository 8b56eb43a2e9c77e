using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Mime;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using ElnoNo.Client;
using ElnoNo.Model;

namespace ElnoNo.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public class DatasetDatasetGroupControllerApi : IDatasetDatasetGroupControllerApi, IDatasetDatasetGroupControllerApiSync, ElnoNo.Client.IApiAccessor, IDatasetDatasetGroupControllerApiAsync
    {
        /// <summary>
        /// This default returns null for every response, so nothing would be thrown. Every
        /// constructor replaces it with DefaultExceptionFactory, so this value only holds until a
        /// constructor runs.
        /// </summary>
        private ElnoNo.Client.ExceptionFactory _exceptionFactory = (name, response) => null;

        /// <summary>
        /// Initializes a new instance of the <see cref="DatasetDatasetGroupControllerApi"/> class
        /// using Configuration object
        /// </summary>
        /// <returns></returns>
        public DatasetDatasetGroupControllerApi() : this((string)null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DatasetDatasetGroupControllerApi"/> class
        /// using the given base path.
        /// </summary>
        /// <param name="basePath">The base path of the API.</param>
        public DatasetDatasetGroupControllerApi(string basePath)
        {
            // The parameterless constructor arrives here with a null base path. The global
            // instance is passed first and the per-instance configuration second, so what the
            // merge keeps from each depends on MergeConfigurations.
            this.Configuration = ElnoNo.Client.Configuration.MergeConfigurations(
                ElnoNo.Client.GlobalConfiguration.Instance,
                new ElnoNo.Client.Configuration { BasePath = basePath }
            );
            // The blocking and awaitable calls get separate client objects built from the same
            // merged base path. Replacing one through its property does not change the other.
            this.Client = new ElnoNo.Client.ApiClient(this.Configuration.BasePath);
            this.AsynchronousClient = new ElnoNo.Client.ApiClient(this.Configuration.BasePath);
            this.ExceptionFactory = ElnoNo.Client.Configuration.DefaultExceptionFactory;
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="DatasetDatasetGroupControllerApi"/> class
        /// using a Configuration object.
        /// </summary>
        /// <param name="configuration">The configuration object.</param>
        public DatasetDatasetGroupControllerApi(ElnoNo.Client.Configuration configuration)
        {
            // This is checked before merging, so a null configuration fails here and never reaches
            // MergeConfigurations.
            if (configuration == null) throw new ArgumentNullException("configuration");

            this.Configuration = ElnoNo.Client.Configuration.MergeConfigurations(
                ElnoNo.Client.GlobalConfiguration.Instance,
                configuration
            );
            this.Client = new ElnoNo.Client.ApiClient(this.Configuration.BasePath);
            this.AsynchronousClient = new ElnoNo.Client.ApiClient(this.Configuration.BasePath);
            ExceptionFactory = ElnoNo.Client.Configuration.DefaultExceptionFactory;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DatasetDatasetGroupControllerApi"/> class
        /// using a Configuration object and client instance.
        /// </summary>
        /// <param name="client">The client interface for synchronous API access.</param>
        /// <param name="asyncClient">The client interface for asynchronous API access.</param>
        /// <param name="configuration">The configuration object.</param>
        public DatasetDatasetGroupControllerApi(ElnoNo.Client.ISynchronousClient client,ElnoNo.Client.IAsynchronousClient asyncClient, ElnoNo.Client.IReadableConfiguration configuration)
        {
            if (client == null) throw new ArgumentNullException("client");
            if (asyncClient == null) throw new ArgumentNullException("asyncClient");
            if (configuration == null) throw new ArgumentNullException("configuration");

            // Injected clients and configuration are used as given. Unlike the other constructors,
            // this one does not merge with GlobalConfiguration.Instance, so global settings do not
            // apply here.
            this.Client = client;
            this.AsynchronousClient = asyncClient;
            this.Configuration = configuration;
            this.ExceptionFactory = ElnoNo.Client.Configuration.DefaultExceptionFactory;
        }

        /// <summary>
        /// The client for accessing ElnoNo API endpoint using asynchronous operations
        /// </summary>
        public ElnoNo.Client.IAsynchronousClient AsynchronousClient { get; set; }

        /// <summary>
        /// The client for accessing ElnoNo API endpoint using synchronous operations
        /// </summary>
        public ElnoNo.Client.ISynchronousClient Client { get; set; }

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
                // Only one exception can be thrown per response, so a delegate that combines
                // several handlers is refused when it is read, not when it is set.
                if (_exceptionFactory != null && _exceptionFactory.GetInvocationList().Length > 1)
                {
                    throw new InvalidOperationException("Multicast delegate for ExceptionFactory is unsupported.");
                }
                return _exceptionFactory;
            }
            set { _exceptionFactory = value; }
        }

        /// <summary>
        /// datasetGroupControllerGetDatasetGroup
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="id"></param>
        /// <returns>List&lt;DatasetGroup&gt;</returns>
        public List<ElnoNo.Model.DatasetGroup> DatasetDatasetGroupControllerGetDatasetGroup(string id)
        {
            // Only the deserialized body is returned, so the status code and headers are lost.
            // Call the WithHttpInfo variant when those are needed.
            ElnoNo.Client.ApiResponse<List<ElnoNo.Model.DatasetGroup>> localVarResponse = DatasetDatasetGroupControllerGetDatasetGroupWithHttpInfo(id);
            return localVarResponse.Data;
        }

        /// <summary>
        /// datasetGroupControllerGetDatasetGroup
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="id"></param>
        /// <returns>ApiResponse of List&lt;DatasetGroup&gt;</returns>
        public ElnoNo.Client.ApiResponse< List<ElnoNo.Model.DatasetGroup> > DatasetDatasetGroupControllerGetDatasetGroupWithHttpInfo(string id)
        {
            // verify the required parameter 'id' is set
            if (id == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'id' when calling DatasetDatasetGroupControllerApi->DatasetDatasetGroupControllerGetDatasetGroup");

            // Each call builds fresh options, so headers and path values from one request never
            // carry over to the next.
            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            // There is no request body, so this list is empty and the Content-Type header is added
            // only if SelectHeaderContentType returns non-null for an empty list.
            String[] _contentTypes = new String[] {
            };
            String[] _accepts = new String[] {
                "application/json"
            };

            // to determine the Content-Type header
            String localVarHttpContentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String localVarHttpHeaderAccept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // This value fills the {id} placeholder in "/datasets/{id}/dataset-group". A null id
            // has already been rejected above with a 400 ApiException, so no request is sent.
            localVarRequestOptions.PathParameters.Add("id", ElnoNo.Client.ClientUtils.ParameterToString(id)); // path parameter

            // authentication (githubintegration) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (oauth2) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }
            

            // make the HTTP request
            ElnoNo.Client.ApiResponse<List<ElnoNo.Model.DatasetGroup>> localVarResponse = this.Client.Get<List<ElnoNo.Model.DatasetGroup>>("/datasets/{id}/dataset-group", localVarRequestOptions, this.Configuration);
            // The factory is consulted only after the response has come back. If it yields null,
            // the response is returned even when its status is an error.
            if (ExceptionFactory != null)
            {
                // The operation name passed here lets the factory word its exception. Keep it the
                // same as in the async path so both report failures the same way.
                Exception exception = ExceptionFactory("DatasetDatasetGroupControllerGetDatasetGroup", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// datasetGroupControllerGetDatasetGroup
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="id"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task&lt;List&lt;DatasetGroup&gt;&gt;</returns>
        public async System.Threading.Tasks.Task<List<ElnoNo.Model.DatasetGroup>> DatasetDatasetGroupControllerGetDatasetGroupAsync(string id, System.Threading.CancellationToken cancellationToken = default(CancellationToken))
        {
            // ConfigureAwait(false) keeps the continuation from having to resume on the caller's
            // synchronization context. Only Data is returned, as in the blocking call.
            ElnoNo.Client.ApiResponse<List<ElnoNo.Model.DatasetGroup>> localVarResponse = await DatasetDatasetGroupControllerGetDatasetGroupWithHttpInfoAsync(id, cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;

        }

        /// <summary>
        /// datasetGroupControllerGetDatasetGroup
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="id"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (List&lt;DatasetGroup&gt;)</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<List<ElnoNo.Model.DatasetGroup>>> DatasetDatasetGroupControllerGetDatasetGroupWithHttpInfoAsync(string id, System.Threading.CancellationToken cancellationToken = default(CancellationToken))
        {
            // verify the required parameter 'id' is set
            if (id == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'id' when calling DatasetDatasetGroupControllerApi->DatasetDatasetGroupControllerGetDatasetGroup");

            // This repeats the blocking request setup step by step. Any change to headers,
            // authentication or the path must be made in both methods, or the two calls will send
            // different requests.
            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            String[] _contentTypes = new String[] {
            };
            String[] _accepts = new String[] {
                "application/json"
            };

            // to determine the Content-Type header
            String localVarHttpContentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String localVarHttpHeaderAccept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            localVarRequestOptions.PathParameters.Add("id", ElnoNo.Client.ClientUtils.ParameterToString(id)); // path parameter

            // authentication (githubintegration) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (oauth2) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }
            

            // make the HTTP request
            ElnoNo.Client.ApiResponse<List<ElnoNo.Model.DatasetGroup>> localVarResponse = await this.AsynchronousClient.GetAsync<List<ElnoNo.Model.DatasetGroup>>("/datasets/{id}/dataset-group", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("DatasetDatasetGroupControllerGetDatasetGroup", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

    }
}
