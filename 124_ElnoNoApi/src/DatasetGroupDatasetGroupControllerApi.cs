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
    public class DatasetGroupDatasetGroupControllerApi : IDatasetGroupDatasetGroupControllerApi, IDatasetGroupDatasetGroupControllerApiSync, ElnoNo.Client.IApiAccessor, IDatasetGroupDatasetGroupControllerApiAsync
    {
        /// <summary>
        /// Until a constructor replaces it, this default factory returns null for every response,
        /// so no call would throw on a failed status.
        /// </summary>
        private ElnoNo.Client.ExceptionFactory _exceptionFactory = (name, response) => null;

        /// <summary>
        /// Initializes a new instance of the <see cref="DatasetGroupDatasetGroupControllerApi"/> class
        /// using the global configuration.
        /// </summary>
        public DatasetGroupDatasetGroupControllerApi() : this((string)null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DatasetGroupDatasetGroupControllerApi"/> class
        /// </summary>
        /// <returns></returns>
        public DatasetGroupDatasetGroupControllerApi(String basePath)
        {
            // Values in the global configuration are merged with a configuration that sets only
            // BasePath, so credentials and other settings come from the global instance.
            this.Configuration = ElnoNo.Client.Configuration.MergeConfigurations(
                ElnoNo.Client.GlobalConfiguration.Instance,
                new ElnoNo.Client.Configuration { BasePath = basePath }
            );
            // The blocking and async clients are two separate instances built from the same merged
            // base path.
            this.Client = new ElnoNo.Client.ApiClient(this.Configuration.BasePath);
            this.AsynchronousClient = new ElnoNo.Client.ApiClient(this.Configuration.BasePath);
            // Without this assignment the field keeps its null-returning default, and error
            // responses would be handed back instead of thrown.
            this.ExceptionFactory = ElnoNo.Client.Configuration.DefaultExceptionFactory;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DatasetGroupDatasetGroupControllerApi"/> class
        /// using Configuration object
        /// </summary>
        /// <param name="configuration">An instance of Configuration</param>
        /// <returns></returns>
        public DatasetGroupDatasetGroupControllerApi(ElnoNo.Client.Configuration configuration)
        {
            // The null check runs before the merge, so a null argument never reaches
            // MergeConfigurations.
            if (configuration == null) throw new ArgumentNullException("configuration");

            // A caller's configuration is merged with the global instance rather than used alone.
            this.Configuration = ElnoNo.Client.Configuration.MergeConfigurations(
                ElnoNo.Client.GlobalConfiguration.Instance,
                configuration
            );
            this.Client = new ElnoNo.Client.ApiClient(this.Configuration.BasePath);
            this.AsynchronousClient = new ElnoNo.Client.ApiClient(this.Configuration.BasePath);
            ExceptionFactory = ElnoNo.Client.Configuration.DefaultExceptionFactory;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DatasetGroupDatasetGroupControllerApi"/> class
        /// using a Configuration object and client instance.
        /// </summary>
        /// <param name="client">The client interface for synchronous API access.</param>
        /// <param name="asyncClient">The client interface for asynchronous API access.</param>
        /// <param name="configuration">The configuration object.</param>
        public DatasetGroupDatasetGroupControllerApi(ElnoNo.Client.ISynchronousClient client, ElnoNo.Client.IAsynchronousClient asyncClient, ElnoNo.Client.IReadableConfiguration configuration)
        {
            // All three arguments must be non-null, and the null check happens before any
            // assignment, so no partly built instance is left behind.
            if (client == null) throw new ArgumentNullException("client");
            if (asyncClient == null) throw new ArgumentNullException("asyncClient");
            if (configuration == null) throw new ArgumentNullException("configuration");

            this.Client = client;
            this.AsynchronousClient = asyncClient;
            // Unlike the other constructors, this configuration is used as given and is not merged
            // with the global instance.
            this.Configuration = configuration;
            this.ExceptionFactory = ElnoNo.Client.Configuration.DefaultExceptionFactory;
        }

        /// <summary>
        /// Holds the ApiClient if created
        /// </summary>
        public ElnoNo.Client.ISynchronousClient Client { get; set; }

        /// <summary>
        /// Holds the ApiClient if created
        /// </summary>
        public ElnoNo.Client.IAsynchronousClient AsynchronousClient { get; set; }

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
                // A multicast delegate would run every handler but hand back only the last
                // exception, so the getter refuses it. The value is checked when it is read, not
                // when it is set.
                if (_exceptionFactory != null && _exceptionFactory.GetInvocationList().Length > 1)
                {
                    throw new InvalidOperationException("Multicast delegate for ExceptionFactory is unsupported.");
                }
                return _exceptionFactory;
            }
            // The setter accepts null. Every call site checks for null and then skips the error
            // check altogether.
            set { _exceptionFactory = value; }
        }

        /// <summary>
        /// DatasetGroupDatasetGroupControllerGetDatasetGroup DatasetGroup belonging to DatasetGroup.  
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="id">List of DatasetGroup</param>
        /// <returns>List&lt;DatasetGroup&gt;</returns>
        public List<DatasetGroup> DatasetGroupDatasetGroupControllerGetDatasetGroup(string id)
        {
            // Only Data is returned. Status and headers are dropped, so a caller who needs them
            // must use the WithHttpInfo form.
            ApiResponse<List<DatasetGroup>> localVarResponse = DatasetGroupDatasetGroupControllerGetDatasetGroupWithHttpInfo(id);
            return localVarResponse.Data;
        }

        /// <summary>
        /// DatasetGroupDatasetGroupControllerGetDatasetGroup DatasetGroup belonging to DatasetGroup.  
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="id">List of DatasetGroup</param>
        /// <returns>ApiResponse of List&lt;DatasetGroup&gt;</returns>
        public ApiResponse<List<DatasetGroup>> DatasetGroupDatasetGroupControllerGetDatasetGroupWithHttpInfo(string id)
        {
            // verify the required parameter 'id' is set
            if (id == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'id' when calling DatasetGroupDatasetGroupControllerApi->DatasetGroupDatasetGroupControllerGetDatasetGroup");

            // The {id} placeholder is filled from the "id" path parameter added below, so the key
            // must match the placeholder name exactly.
            var localVarPath = "/dataset-groups/{id}/dataset-group";
            var localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            // to determine the Content-Type header
            String[] localVarHttpContentTypes = new String[] {
            };
            // The content-type list is empty because this GET sends no body. The header is added
            // only when the selector returns a non-null value.
            String localVarHttpContentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(localVarHttpContentTypes);
            if (localVarHttpContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String[] localVarHttpHeaderAccepts = new String[] {
                    "application/json"
                };
            String localVarHttpHeaderAccept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(localVarHttpHeaderAccepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // A null id never gets this far, because it is rejected above with a 400 ApiException
            // before any request is built.
            localVarRequestOptions.PathParameters.Add("id", ElnoNo.Client.ClientUtils.ParameterToString(id)); // path parameter


            // authentication (basic) required
            // http basic authentication required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                // A header is sent when either the username or the password is non-empty. A null
                // part concatenates as empty, so user "u" with a null password encodes "u:".
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }

            // authentication (accessToken) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                // If basic credentials and a token are both set, a second Authorization entry is
                // added under the same name. Which one is sent depends on how HeaderParameters
                // handles duplicate keys.
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            var localVarResponse = (ElnoNo.Client.ApiResponse<List<DatasetGroup>>) this.Client.Get<List<DatasetGroup>>(localVarPath, localVarRequestOptions, this.Configuration);

            // The factory decides from the response whether to throw. When it returns null, the
            // response is returned even for a non-success status.
            if (ExceptionFactory != null)
            {
                // The operation name is passed so the factory can build its exception message.
                Exception exception = ExceptionFactory("DatasetGroupDatasetGroupControllerGetDatasetGroup", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// DatasetGroupDatasetGroupControllerGetDatasetGroup DatasetGroup belonging to DatasetGroup.  
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="id">List of DatasetGroup</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of List&lt;DatasetGroup&gt;</returns>
        public async System.Threading.Tasks.Task<List<DatasetGroup>> DatasetGroupDatasetGroupControllerGetDatasetGroupAsync(string id, System.Threading.CancellationToken cancellationToken = default(CancellationToken))
        {
            // ConfigureAwait(false) avoids resuming on the caller's synchronization context, which
            // helps prevent deadlocks when callers block on the task.
            ApiResponse<List<DatasetGroup>> localVarResponse = await DatasetGroupDatasetGroupControllerGetDatasetGroupWithHttpInfoAsync(id, cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;

        }

        /// <summary>
        /// DatasetGroupDatasetGroupControllerGetDatasetGroup DatasetGroup belonging to DatasetGroup.  
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="id">List of DatasetGroup</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (List&lt;DatasetGroup&gt;)</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<List<DatasetGroup>>> DatasetGroupDatasetGroupControllerGetDatasetGroupWithHttpInfoAsync(string id, System.Threading.CancellationToken cancellationToken = default(CancellationToken))
        {
            // verify the required parameter 'id' is set
            if (id == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'id' when calling DatasetGroupDatasetGroupControllerApi->DatasetGroupDatasetGroupControllerGetDatasetGroup");

            // This builds the same request as the blocking form. Any change to headers, path or
            // auth must be made in both places.
            var localVarPath = "/dataset-groups/{id}/dataset-group";
            var localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            // to determine the Content-Type header
            String[] localVarHttpContentTypes = new String[] {
            };
            String localVarHttpContentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(localVarHttpContentTypes);
            if (localVarHttpContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String[] localVarHttpHeaderAccepts = new String[] {
                    "application/json"
                };
            String localVarHttpHeaderAccept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(localVarHttpHeaderAccepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            localVarRequestOptions.PathParameters.Add("id", ElnoNo.Client.ClientUtils.ParameterToString(id)); // path parameter


            // authentication (basic) required
            // http basic authentication required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }

            // authentication (accessToken) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                // As in the blocking form, setting both credential kinds adds two Authorization
                // entries.
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            var localVarResponse = await this.AsynchronousClient.GetAsync<List<DatasetGroup>>(localVarPath, localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            // The async path runs the same factory check, so blocking and async calls fail in the
            // same way.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("DatasetGroupDatasetGroupControllerGetDatasetGroup", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

    }
}
