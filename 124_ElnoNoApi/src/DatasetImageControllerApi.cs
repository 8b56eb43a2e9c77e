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
    public class DatasetImageControllerApi : IDatasetImageControllerApi, IDatasetImageControllerApiSync, ElnoNo.Client.IApiAccessor, IDatasetImageControllerApiAsync
    {
        /// <summary>
        /// Until a constructor replaces it, this default factory returns null for every response,
        /// so no call would throw.
        /// </summary>
        private ElnoNo.Client.ExceptionFactory _exceptionFactory = (name, response) => null;

        /// <summary>
        /// Initializes a new instance of the <see cref="DatasetImageControllerApi"/> class
        /// using the global configuration.
        /// </summary>
        public DatasetImageControllerApi() : this((string)null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DatasetImageControllerApi"/> class
        /// </summary>
        /// <returns></returns>
        public DatasetImageControllerApi(String basePath)
        {
            // Only BasePath is set here. Everything else is taken from the global configuration
            // through the merge.
            this.Configuration = ElnoNo.Client.Configuration.MergeConfigurations(
                ElnoNo.Client.GlobalConfiguration.Instance,
                new ElnoNo.Client.Configuration { BasePath = basePath }
            );
            // Two separate client instances are created, one for blocking calls and one for async
            // calls, on the same base path.
            this.Client = new ElnoNo.Client.ApiClient(this.Configuration.BasePath);
            this.AsynchronousClient = new ElnoNo.Client.ApiClient(this.Configuration.BasePath);
            // This assignment replaces the null-returning default so that error responses are
            // turned into exceptions.
            this.ExceptionFactory = ElnoNo.Client.Configuration.DefaultExceptionFactory;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DatasetImageControllerApi"/> class
        /// using Configuration object
        /// </summary>
        /// <param name="configuration">An instance of Configuration</param>
        /// <returns></returns>
        public DatasetImageControllerApi(ElnoNo.Client.Configuration configuration)
        {
            // The null check comes before the merge, so MergeConfigurations is never called with
            // null.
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
        /// Initializes a new instance of the <see cref="DatasetImageControllerApi"/> class
        /// using a Configuration object and client instance.
        /// </summary>
        /// <param name="client">The client interface for synchronous API access.</param>
        /// <param name="asyncClient">The client interface for asynchronous API access.</param>
        /// <param name="configuration">The configuration object.</param>
        public DatasetImageControllerApi(ElnoNo.Client.ISynchronousClient client, ElnoNo.Client.IAsynchronousClient asyncClient, ElnoNo.Client.IReadableConfiguration configuration)
        {
            // Each argument is validated before any field is assigned.
            if (client == null) throw new ArgumentNullException("client");
            if (asyncClient == null) throw new ArgumentNullException("asyncClient");
            if (configuration == null) throw new ArgumentNullException("configuration");

            this.Client = client;
            this.AsynchronousClient = asyncClient;
            // This configuration is not merged with the global instance, so global credentials do
            // not apply.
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
                // Only a single-target delegate is allowed, since only one returned exception can
                // be thrown. The check runs on every read.
                if (_exceptionFactory != null && _exceptionFactory.GetInvocationList().Length > 1)
                {
                    throw new InvalidOperationException("Multicast delegate for ExceptionFactory is unsupported.");
                }
                return _exceptionFactory;
            }
            // A null value is accepted. Call sites then skip the error check and return the raw
            // response.
            set { _exceptionFactory = value; }
        }

        /// <summary>
        /// DatasetImageControllerCreate Create a new instance of the model and persist it into the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">id of Image being created</param>
        /// <param name="imageOptionalDatasetGuidExcludingGuid">The instance of the model to create (optional)</param>
        /// <returns>Image</returns>
        public Image DatasetImageControllerCreate(string guid, ImageOptionalDatasetGuidExcludingGuid imageOptionalDatasetGuidExcludingGuid = default(ImageOptionalDatasetGuidExcludingGuid))
        {
            // Returns only Data. Use the WithHttpInfo form to see the status code and headers.
            ApiResponse<Image> localVarResponse = DatasetImageControllerCreateWithHttpInfo(guid, imageOptionalDatasetGuidExcludingGuid);
            return localVarResponse.Data;
        }

        /// <summary>
        /// DatasetImageControllerCreate Create a new instance of the model and persist it into the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">id of Image being created</param>
        /// <param name="imageOptionalDatasetGuidExcludingGuid">The instance of the model to create (optional)</param>
        /// <returns>ApiResponse of Image</returns>
        public ApiResponse<Image> DatasetImageControllerCreateWithHttpInfo(string guid, ImageOptionalDatasetGuidExcludingGuid imageOptionalDatasetGuidExcludingGuid = default(ImageOptionalDatasetGuidExcludingGuid))
        {
            // verify the required parameter 'guid' is set
            if (guid == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'guid' when calling DatasetImageControllerApi->DatasetImageControllerCreate");

            // The {guid} placeholder is filled from the "guid" path parameter. The key and the
            // placeholder must match.
            var localVarPath = "/datasets/{guid}/images";
            var localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            // to determine the Content-Type header
            String[] localVarHttpContentTypes = new String[] {
                "application/json"
            };
            // A JSON body is declared because this POST carries the model.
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

            // A null guid is rejected earlier with a 400 ApiException, so no request is sent for
            // it.
            localVarRequestOptions.PathParameters.Add("guid", ElnoNo.Client.ClientUtils.ParameterToString(guid)); // path parameter

            // The body is optional. When omitted, Data is null and the request is sent without a
            // model.
            localVarRequestOptions.Data = imageOptionalDatasetGuidExcludingGuid; // model parameter

            // authentication (basic) required
            // http basic authentication required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                // Triggered by either a non-empty username or a non-empty password. A null part
                // becomes empty in the concatenation, for example "u" + ":" + null gives "u:".
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }

            // authentication (accessToken) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                // With both basic credentials and a token set, two Authorization entries are
                // added. Which one wins depends on how HeaderParameters treats duplicate keys.
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            var localVarResponse = (ElnoNo.Client.ApiResponse<Image>) this.Client.Post<Image>(localVarPath, localVarRequestOptions, this.Configuration);

            // A null factory, or a factory that returns null, lets a failed response through as an
            // ordinary return value.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("DatasetImageControllerCreate", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// DatasetImageControllerCreate Create a new instance of the model and persist it into the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">id of Image being created</param>
        /// <param name="imageOptionalDatasetGuidExcludingGuid">The instance of the model to create (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of Image</returns>
        public async System.Threading.Tasks.Task<Image> DatasetImageControllerCreateAsync(string guid, ImageOptionalDatasetGuidExcludingGuid imageOptionalDatasetGuidExcludingGuid = default(ImageOptionalDatasetGuidExcludingGuid), System.Threading.CancellationToken cancellationToken = default(CancellationToken))
        {
            // ConfigureAwait(false) keeps the continuation off the caller's context, so callers
            // blocking on the task do not deadlock.
            ApiResponse<Image> localVarResponse = await DatasetImageControllerCreateWithHttpInfoAsync(guid, imageOptionalDatasetGuidExcludingGuid, cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;

        }

        /// <summary>
        /// DatasetImageControllerCreate Create a new instance of the model and persist it into the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">id of Image being created</param>
        /// <param name="imageOptionalDatasetGuidExcludingGuid">The instance of the model to create (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (Image)</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<Image>> DatasetImageControllerCreateWithHttpInfoAsync(string guid, ImageOptionalDatasetGuidExcludingGuid imageOptionalDatasetGuidExcludingGuid = default(ImageOptionalDatasetGuidExcludingGuid), System.Threading.CancellationToken cancellationToken = default(CancellationToken))
        {
            // verify the required parameter 'guid' is set
            if (guid == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'guid' when calling DatasetImageControllerApi->DatasetImageControllerCreate");

            // This mirrors the blocking Create request. Keep the two in step when changing either.
            var localVarPath = "/datasets/{guid}/images";
            var localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            // to determine the Content-Type header
            String[] localVarHttpContentTypes = new String[] {
                "application/json"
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

            localVarRequestOptions.PathParameters.Add("guid", ElnoNo.Client.ClientUtils.ParameterToString(guid)); // path parameter

            // As in the blocking form, a missing body leaves Data null.
            localVarRequestOptions.Data = imageOptionalDatasetGuidExcludingGuid; // model parameter

            // authentication (basic) required
            // http basic authentication required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }

            // authentication (accessToken) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            var localVarResponse = await this.AsynchronousClient.PostAsync<Image>(localVarPath, localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            // The same factory check is applied, so the async call throws under the same
            // conditions as the blocking one.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("DatasetImageControllerCreate", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// DatasetImageControllerDelete Delete all matching records.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">id of Image being deleted</param>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <returns>LoopbackCount</returns>
        public LoopbackCount DatasetImageControllerDelete(string guid, Dictionary<string, object> where = default(Dictionary<string, object>))
        {
            // The returned count object comes from the response Data only.
            ApiResponse<LoopbackCount> localVarResponse = DatasetImageControllerDeleteWithHttpInfo(guid, where);
            return localVarResponse.Data;
        }

        /// <summary>
        /// DatasetImageControllerDelete Delete all matching records.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">id of Image being deleted</param>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <returns>ApiResponse of LoopbackCount</returns>
        public ApiResponse<LoopbackCount> DatasetImageControllerDeleteWithHttpInfo(string guid, Dictionary<string, object> where = default(Dictionary<string, object>))
        {
            // verify the required parameter 'guid' is set
            if (guid == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'guid' when calling DatasetImageControllerApi->DatasetImageControllerDelete");

            // The path is the same one used by Create, Find and Patch. Only the HTTP verb selects
            // the operation.
            var localVarPath = "/datasets/{guid}/images";
            var localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            // to determine the Content-Type header
            String[] localVarHttpContentTypes = new String[] {
            };
            // The content-type list is empty because this DELETE sends no body.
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

            localVarRequestOptions.PathParameters.Add("guid", ElnoNo.Client.ClientUtils.ParameterToString(guid)); // path parameter
            // The where query is added only when non-null. A null filter sends no criteria at all,
            // and the endpoint documents deleting all matching records.
            if (where != null)
                localVarRequestOptions.QueryParameters.Add(ElnoNo.Client.ClientUtils.ParameterToMultiMap("", "where", where));

            // authentication (basic) required
            // http basic authentication required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }

            // authentication (accessToken) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                // Setting both credential kinds adds a second Authorization entry.
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            var localVarResponse = (ElnoNo.Client.ApiResponse<LoopbackCount>) this.Client.Delete<LoopbackCount>(localVarPath, localVarRequestOptions, this.Configuration);

            // A failed delete is only thrown when the factory returns an exception.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("DatasetImageControllerDelete", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// DatasetImageControllerDelete Delete all matching records.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">id of Image being deleted</param>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of LoopbackCount</returns>
        public async System.Threading.Tasks.Task<LoopbackCount> DatasetImageControllerDeleteAsync(string guid, Dictionary<string, object> where = default(Dictionary<string, object>), System.Threading.CancellationToken cancellationToken = default(CancellationToken))
        {
            // ConfigureAwait(false) avoids capturing the caller's context.
            ApiResponse<LoopbackCount> localVarResponse = await DatasetImageControllerDeleteWithHttpInfoAsync(guid, where, cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;

        }

        /// <summary>
        /// DatasetImageControllerDelete Delete all matching records.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">id of Image being deleted</param>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (LoopbackCount)</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<LoopbackCount>> DatasetImageControllerDeleteWithHttpInfoAsync(string guid, Dictionary<string, object> where = default(Dictionary<string, object>), System.Threading.CancellationToken cancellationToken = default(CancellationToken))
        {
            // verify the required parameter 'guid' is set
            if (guid == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'guid' when calling DatasetImageControllerApi->DatasetImageControllerDelete");

            // This mirrors the blocking Delete, including the optional where query. Keep the two
            // in step.
            var localVarPath = "/datasets/{guid}/images";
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

            localVarRequestOptions.PathParameters.Add("guid", ElnoNo.Client.ClientUtils.ParameterToString(guid)); // path parameter
            // A null where sends no criteria. An empty dictionary is non-null and is still added.
            if (where != null)
                localVarRequestOptions.QueryParameters.Add(ElnoNo.Client.ClientUtils.ParameterToMultiMap("", "where", where));

            // authentication (basic) required
            // http basic authentication required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }

            // authentication (accessToken) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            var localVarResponse = await this.AsynchronousClient.DeleteAsync<LoopbackCount>(localVarPath, localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            // Same factory check as the blocking Delete.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("DatasetImageControllerDelete", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// DatasetImageControllerFind 
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">id of Image being found</param>
        /// <param name="filter">Filter defining fields, where, include, order, offset, and limit - must be a JSON-encoded string ({\&quot;something\&quot;:\&quot;value\&quot;}) (optional)</param>
        /// <returns>List&lt;Image&gt;</returns>
        public List<Image> DatasetImageControllerFind(string guid, Dictionary<string, object> filter = default(Dictionary<string, object>))
        {
            // Only the list is returned. Status and headers are dropped.
            ApiResponse<List<Image>> localVarResponse = DatasetImageControllerFindWithHttpInfo(guid, filter);
            return localVarResponse.Data;
        }

        /// <summary>
        /// DatasetImageControllerFind 
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">id of Image being found</param>
        /// <param name="filter">Filter defining fields, where, include, order, offset, and limit - must be a JSON-encoded string ({\&quot;something\&quot;:\&quot;value\&quot;}) (optional)</param>
        /// <returns>ApiResponse of List&lt;Image&gt;</returns>
        public ApiResponse<List<Image>> DatasetImageControllerFindWithHttpInfo(string guid, Dictionary<string, object> filter = default(Dictionary<string, object>))
        {
            // verify the required parameter 'guid' is set
            if (guid == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'guid' when calling DatasetImageControllerApi->DatasetImageControllerFind");

            // A GET on the same path that Create posts to.
            var localVarPath = "/datasets/{guid}/images";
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

            localVarRequestOptions.PathParameters.Add("guid", ElnoNo.Client.ClientUtils.ParameterToString(guid)); // path parameter
            // The filter query is added only when non-null. The dictionary is serialized under the
            // "filter" key by ParameterToMultiMap.
            if (filter != null)
                localVarRequestOptions.QueryParameters.Add(ElnoNo.Client.ClientUtils.ParameterToMultiMap("", "filter", filter));

            // authentication (basic) required
            // http basic authentication required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }

            // authentication (accessToken) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                // Having both credential kinds set yields two Authorization entries.
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            var localVarResponse = (ElnoNo.Client.ApiResponse<List<Image>>) this.Client.Get<List<Image>>(localVarPath, localVarRequestOptions, this.Configuration);

            // If the factory returns null, a failed response is returned rather than thrown, and
            // its Data may be null.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("DatasetImageControllerFind", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// DatasetImageControllerFind 
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">id of Image being found</param>
        /// <param name="filter">Filter defining fields, where, include, order, offset, and limit - must be a JSON-encoded string ({\&quot;something\&quot;:\&quot;value\&quot;}) (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of List&lt;Image&gt;</returns>
        public async System.Threading.Tasks.Task<List<Image>> DatasetImageControllerFindAsync(string guid, Dictionary<string, object> filter = default(Dictionary<string, object>), System.Threading.CancellationToken cancellationToken = default(CancellationToken))
        {
            // ConfigureAwait(false) keeps the continuation off the caller's context.
            ApiResponse<List<Image>> localVarResponse = await DatasetImageControllerFindWithHttpInfoAsync(guid, filter, cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;

        }

        /// <summary>
        /// DatasetImageControllerFind 
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">id of Image being found</param>
        /// <param name="filter">Filter defining fields, where, include, order, offset, and limit - must be a JSON-encoded string ({\&quot;something\&quot;:\&quot;value\&quot;}) (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (List&lt;Image&gt;)</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<List<Image>>> DatasetImageControllerFindWithHttpInfoAsync(string guid, Dictionary<string, object> filter = default(Dictionary<string, object>), System.Threading.CancellationToken cancellationToken = default(CancellationToken))
        {
            // verify the required parameter 'guid' is set
            if (guid == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'guid' when calling DatasetImageControllerApi->DatasetImageControllerFind");

            // This mirrors the blocking Find. Keep headers, query and auth identical.
            var localVarPath = "/datasets/{guid}/images";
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

            localVarRequestOptions.PathParameters.Add("guid", ElnoNo.Client.ClientUtils.ParameterToString(guid)); // path parameter
            // As in the blocking form, the filter is sent only when non-null.
            if (filter != null)
                localVarRequestOptions.QueryParameters.Add(ElnoNo.Client.ClientUtils.ParameterToMultiMap("", "filter", filter));

            // authentication (basic) required
            // http basic authentication required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }

            // authentication (accessToken) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            var localVarResponse = await this.AsynchronousClient.GetAsync<List<Image>>(localVarPath, localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            // Same factory check as the blocking Find.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("DatasetImageControllerFind", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// DatasetImageControllerPatch Patch an existing model instance or insert a new one into the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">id of Image being patched</param>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <param name="imagePartial">An object of model property name/value pairs (optional)</param>
        /// <returns>LoopbackCount</returns>
        public LoopbackCount DatasetImageControllerPatch(string guid, Dictionary<string, object> where = default(Dictionary<string, object>), ImagePartial imagePartial = default(ImagePartial))
        {
            // Returns the count object only.
            ApiResponse<LoopbackCount> localVarResponse = DatasetImageControllerPatchWithHttpInfo(guid, where, imagePartial);
            return localVarResponse.Data;
        }

        /// <summary>
        /// DatasetImageControllerPatch Patch an existing model instance or insert a new one into the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">id of Image being patched</param>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <param name="imagePartial">An object of model property name/value pairs (optional)</param>
        /// <returns>ApiResponse of LoopbackCount</returns>
        public ApiResponse<LoopbackCount> DatasetImageControllerPatchWithHttpInfo(string guid, Dictionary<string, object> where = default(Dictionary<string, object>), ImagePartial imagePartial = default(ImagePartial))
        {
            // verify the required parameter 'guid' is set
            if (guid == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'guid' when calling DatasetImageControllerApi->DatasetImageControllerPatch");

            // A PATCH on the shared images path. It carries both a where query and a JSON body.
            var localVarPath = "/datasets/{guid}/images";
            var localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            // to determine the Content-Type header
            String[] localVarHttpContentTypes = new String[] {
                "application/json"
            };
            // A JSON content type is declared because the partial model is sent as the body.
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

            localVarRequestOptions.PathParameters.Add("guid", ElnoNo.Client.ClientUtils.ParameterToString(guid)); // path parameter
            // Without where, the request carries no criteria, so the scope of the update is left
            // to the server.
            if (where != null)
                localVarRequestOptions.QueryParameters.Add(ElnoNo.Client.ClientUtils.ParameterToMultiMap("", "where", where));
            // The body is optional. When omitted, Data is null and no property values are sent.
            localVarRequestOptions.Data = imagePartial; // model parameter

            // authentication (basic) required
            // http basic authentication required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }

            // authentication (accessToken) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                // Having both credential kinds set yields two Authorization entries.
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            var localVarResponse = (ElnoNo.Client.ApiResponse<LoopbackCount>) this.Client.Patch<LoopbackCount>(localVarPath, localVarRequestOptions, this.Configuration);

            // Failures throw only when the factory returns an exception.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("DatasetImageControllerPatch", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// DatasetImageControllerPatch Patch an existing model instance or insert a new one into the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">id of Image being patched</param>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <param name="imagePartial">An object of model property name/value pairs (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of LoopbackCount</returns>
        public async System.Threading.Tasks.Task<LoopbackCount> DatasetImageControllerPatchAsync(string guid, Dictionary<string, object> where = default(Dictionary<string, object>), ImagePartial imagePartial = default(ImagePartial), System.Threading.CancellationToken cancellationToken = default(CancellationToken))
        {
            // ConfigureAwait(false) avoids resuming on the caller's context.
            ApiResponse<LoopbackCount> localVarResponse = await DatasetImageControllerPatchWithHttpInfoAsync(guid, where, imagePartial, cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;

        }

        /// <summary>
        /// DatasetImageControllerPatch Patch an existing model instance or insert a new one into the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">id of Image being patched</param>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <param name="imagePartial">An object of model property name/value pairs (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (LoopbackCount)</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<LoopbackCount>> DatasetImageControllerPatchWithHttpInfoAsync(string guid, Dictionary<string, object> where = default(Dictionary<string, object>), ImagePartial imagePartial = default(ImagePartial), System.Threading.CancellationToken cancellationToken = default(CancellationToken))
        {
            // verify the required parameter 'guid' is set
            if (guid == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'guid' when calling DatasetImageControllerApi->DatasetImageControllerPatch");

            // This mirrors the blocking Patch. The query, body and auth must stay identical
            // between the two.
            var localVarPath = "/datasets/{guid}/images";
            var localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            // to determine the Content-Type header
            String[] localVarHttpContentTypes = new String[] {
                "application/json"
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

            localVarRequestOptions.PathParameters.Add("guid", ElnoNo.Client.ClientUtils.ParameterToString(guid)); // path parameter
            // As in the blocking form, a null where sends no criteria.
            if (where != null)
                localVarRequestOptions.QueryParameters.Add(ElnoNo.Client.ClientUtils.ParameterToMultiMap("", "where", where));
            // As in the blocking form, a null body is sent as a null Data.
            localVarRequestOptions.Data = imagePartial; // model parameter

            // authentication (basic) required
            // http basic authentication required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }

            // authentication (accessToken) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            var localVarResponse = await this.AsynchronousClient.PatchAsync<LoopbackCount>(localVarPath, localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            // Same factory check as the blocking Patch.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("DatasetImageControllerPatch", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

    }
}
