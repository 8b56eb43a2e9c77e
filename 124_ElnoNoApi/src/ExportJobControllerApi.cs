using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.ComponentModel.DataAnnotations;
using ElnoNo.Client;
using ElnoNo.Model;

namespace ElnoNo.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public class ExportJobControllerApi : IExportJobControllerApi, IExportJobControllerApiSync, ElnoNo.Client.IApiAccessor, IExportJobControllerApiAsync
    {
        /// <summary>
        /// The field starts as a hook that never produces an exception, but every constructor
        /// replaces it with Configuration.DefaultExceptionFactory before any call can run.
        /// </summary>
        private ElnoNo.Client.ExceptionFactory _exceptionFactory = (name, response) => null;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportJobControllerApi"/> class
        /// using GlobalConfiguration.Instance
        /// </summary>
        public ExportJobControllerApi() : this((string)null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportJobControllerApi"/> class
        /// using GlobalConfiguration.Instance
        /// </summary>
        /// <param name="basePath">The base path.</param>
        public ExportJobControllerApi(String basePath)
        {
            // A null basePath is passed into the merge as is, so the resulting BasePath depends on
            // how MergeConfigurations treats a null value against GlobalConfiguration.Instance.
            this.Configuration   = ElnoNo.Client.Configuration.MergeConfigurations(
                ElnoNo.Client.GlobalConfiguration.Instance,
                new ElnoNo.Client.Configuration { BasePath = basePath }
            );
            // The blocking and awaitable paths get separate ApiClient instances built from the
            // same merged BasePath; replacing one through its property does not change the other.
            this.Client          = new ElnoNo.Client.ApiClient(this.Configuration.BasePath);
            this.AsynchronousClient = new ElnoNo.Client.ApiClient(this.Configuration.BasePath);
            // Without this, the field default would be kept and no response would ever be turned
            // into an exception.
            this.ExceptionFactory = ElnoNo.Client.Configuration.DefaultExceptionFactory;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportJobControllerApi"/> class
        /// using a Configuration object
        /// </summary>
        /// <param name="configuration">An instance of Configuration.</param>
        public ExportJobControllerApi(ElnoNo.Client.Configuration configuration)
        {
            // Checked before merging, so GlobalConfiguration.Instance is never read when the
            // argument is missing.
            if (configuration == null) throw new ArgumentNullException("configuration");

            // Values from the given configuration are merged with the global one rather than used
            // alone; the three-argument constructor below is the only way to skip the global
            // settings.
            this.Configuration   = ElnoNo.Client.Configuration.MergeConfigurations(
                ElnoNo.Client.GlobalConfiguration.Instance,
                configuration
            );
            // Clients are built from the merged BasePath, not from configuration.BasePath, so a
            // null base path here still yields whatever the merge produced.
            this.Client          = new ElnoNo.Client.ApiClient(this.Configuration.BasePath);
            this.AsynchronousClient = new ElnoNo.Client.ApiClient(this.Configuration.BasePath);
            ExceptionFactory = ElnoNo.Client.Configuration.DefaultExceptionFactory;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportJobControllerApi"/> class
        /// using a Configuration object
        /// </summary>
        /// <param name="client">An instance of ApiClient (optional)</param>
        /// <param name="asyncClient">An instance of ApiClient (optional)</param>
        public ExportJobControllerApi(ElnoNo.Client.ISynchronousClient client, ElnoNo.Client.IAsynchronousClient asyncClient, ElnoNo.Client.IReadableConfiguration configuration)
        {
            // All three arguments are required; unlike the other constructors nothing here falls
            // back to GlobalConfiguration.Instance.
            if (client == null) throw new ArgumentNullException("client");
            if (asyncClient == null) throw new ArgumentNullException("asyncClient");
            if (configuration == null) throw new ArgumentNullException("configuration");

            this.Client = client;
            this.AsynchronousClient = asyncClient;
            // Stored as given, without merging, so only values set on this object reach requests
            // and headers.
            this.Configuration = configuration;
            // Injected clients still get the default error hook; assign ExceptionFactory
            // afterwards to change how failures are reported.
            this.ExceptionFactory = ElnoNo.Client.Configuration.DefaultExceptionFactory;
        }

        /// <summary>
        /// Gets the AsynchronousClient
        /// </summary>
        /// <value>An instance of the IAsynchronousClient</value>
        public ElnoNo.Client.IAsynchronousClient AsynchronousClient { get; set; }

        /// <summary>
        /// Gets the Client.
        /// </summary>
        /// <value>An instance of the ISynchronousClient</value>
        public ElnoNo.Client.ISynchronousClient Client { get; set; }

        /// <summary>
        /// Gets the base path of the API client.
        /// </summary>
        /// <value>The base path</value>
        public String GetBasePath()
        {
            // Reads the live Configuration property, so replacing Configuration after construction
            // changes this result but not the BasePath the clients were built with.
            return this.Configuration.BasePath;
        }

        /// <summary>
        /// Gets or sets the configuration object
        /// </summary>
        /// <value>An instance of the Configuration</value>
        public ElnoNo.Client.IReadableConfiguration Configuration {get; set;}

        /// <summary>
        /// Provides a factory method hook for the creation of exceptions.
        /// </summary>
        public ElnoNo.Client.ExceptionFactory ExceptionFactory
        {
            get
            {
                // A delegate built with += holds several targets, and only one Exception could be
                // returned per call, so a multicast hook is refused here on every read rather than
                // silently using one result.
                if (_exceptionFactory != null && _exceptionFactory.GetInvocationList().Length > 1)
                {
                    throw new InvalidOperationException("Multicast delegate for ExceptionFactory is unsupported.");
                }
                // May be null; every request method checks for null and then skips error mapping
                // entirely, returning the raw response even for a failed call.
                return _exceptionFactory;
            }
            // No check on set; a multicast delegate is accepted here and only fails on the next
            // read, which happens inside each request method after the HTTP call has already been
            // sent.
            set { _exceptionFactory = value; }
        }

        /// <summary>
        /// Count ExportJobs Counts instances of the model matching the where filter.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where"> (optional)</param>
        /// <returns>LoopbackCount</returns>
        public LoopbackCount ExportJobControllerCount(Dictionary<string, object> where = null)
        {
            // Only the body is returned; status and headers are dropped. If ExceptionFactory is
            // null, a failed call returns whatever Data the client left, which may be null.
            ElnoNo.Client.ApiResponse<LoopbackCount> localVarResponse = ExportJobControllerCountWithHttpInfo(where);
            return localVarResponse.Data;
        }

        /// <summary>
        /// Count ExportJobs Counts instances of the model matching the where filter.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where"> (optional)</param>
        /// <returns>ApiResponse of LoopbackCount</returns>
        public ElnoNo.Client.ApiResponse<LoopbackCount> ExportJobControllerCountWithHttpInfo(Dictionary<string, object> where = null)
        {

            // A fresh RequestOptions per call, so headers and parameters from one request never
            // leak into the next.
            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            string[] _contentTypes = new string[] {
            };

            // to determine the Content-Type header
            string localVarHttpContentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            // No content types are listed for this GET, so the header is added only if the
            // selector returns something for an empty list.
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            string[] _accepts = new string[] {
                "application/json"
            };

            // to determine the Accept header
            string localVarHttpHeaderAccept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // A null filter omits the where parameter entirely, so the server counts every
            // instance; an empty dictionary is still sent.
            if (where != null)
            {
                // The empty first argument is the collection format passed to ParameterToMultiMap
                // for this query value.
                localVarRequestOptions.QueryParameters.Add(ElnoNo.Client.ClientUtils.ParameterToMultiMap("", "where", where));
            }

            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                // Runs when either the user name or the password is non-empty. C# string
                // concatenation treats null as empty, so Username "a" with a null Password encodes
                // "a:", and a null Username with Password "b" encodes ":b".
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (bearer) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                // Checked independently of basic credentials; when both are configured, both Add
                // calls run for the same Authorization header name.
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }
            // make the HTTP request
            ElnoNo.Client.ApiResponse<LoopbackCount> localVarResponse = this.Client.Get<LoopbackCount>("/export-jobs/count", localVarRequestOptions, this.Configuration);
            // The hook decides what counts as a failure; it is called for every response,
            // including successful ones, and a null return means the response is passed back
            // unchanged.
            if (ExceptionFactory != null)
            {
                // The operation name lets one shared hook tell which endpoint produced the
                // response.
                Exception _exception = ExceptionFactory("ExportJobControllerCount", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Count ExportJobs Counts instances of the model matching the where filter.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of LoopbackCount</returns>
        public async System.Threading.Tasks.Task<LoopbackCount> ExportJobControllerCountAsync(Dictionary<string, object> where = null, System.Threading.CancellationToken cancellationToken = default(CancellationToken))
        {
            // ConfigureAwait(false) resumes on a pool thread, so callers must not rely on the
            // original synchronization context after this method returns.
            ElnoNo.Client.ApiResponse<LoopbackCount> localVarResponse = await ExportJobControllerCountWithHttpInfoAsync(where, cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;

        }

        /// <summary>
        /// Count ExportJobs Counts instances of the model matching the where filter.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (LoopbackCount)</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<LoopbackCount>> ExportJobControllerCountWithHttpInfoAsync(Dictionary<string, object> where = null, System.Threading.CancellationToken cancellationToken = default(CancellationToken))
        {

            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            string[] _contentTypes = new string[] {
            };

            // to determine the Content-Type header
            string localVarHttpContentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            string[] _accepts = new string[] {
                "application/json"
            };

            // to determine the Accept header
            string localVarHttpHeaderAccept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // Same rule as the blocking form: null omits the where parameter and the server counts
            // all instances.
            if (where != null)
            {
                localVarRequestOptions.QueryParameters.Add(ElnoNo.Client.ClientUtils.ParameterToMultiMap("", "where", where));
            }

            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (bearer) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }
            // make the HTTP request
            ElnoNo.Client.ApiResponse<LoopbackCount> localVarResponse = await this.AsynchronousClient.GetAsync<LoopbackCount>("/export-jobs/count", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            // Runs after the awaited call completes; a cancelled token surfaces as an exception
            // from the await and the hook is never called.
            if (ExceptionFactory != null)
            {
                Exception _exception = ExceptionFactory("ExportJobControllerCount", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Create ExportJobs Create a new instance of the model instance.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="importJobExcludingGuidStatusTypeStatusBullServertaskId"> (optional)</param>
        /// <returns>ImportJob</returns>
        public ImportJob ExportJobControllerCreate(ImportJobExcludingGuidStatusTypeStatusBullServertaskId importJobExcludingGuidStatusTypeStatusBullServertaskId = null)
        {
            // The request body and the returned ImportJob follow the model types of this endpoint,
            // not an ExportJob type.
            ElnoNo.Client.ApiResponse<ImportJob> localVarResponse = ExportJobControllerCreateWithHttpInfo(importJobExcludingGuidStatusTypeStatusBullServertaskId);
            return localVarResponse.Data;
        }

        /// <summary>
        /// Create ExportJobs Create a new instance of the model instance.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="importJobExcludingGuidStatusTypeStatusBullServertaskId"> (optional)</param>
        /// <returns>ApiResponse of ImportJob</returns>
        public ElnoNo.Client.ApiResponse<ImportJob> ExportJobControllerCreateWithHttpInfo(ImportJobExcludingGuidStatusTypeStatusBullServertaskId importJobExcludingGuidStatusTypeStatusBullServertaskId = null)
        {

            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            string[] _contentTypes = new string[] {
                "application/json"
            };

            // to determine the Content-Type header
            string localVarHttpContentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            string[] _accepts = new string[] {
                "application/json"
            };

            // to determine the Accept header
            string localVarHttpHeaderAccept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // A null body is still assigned; how a null Data is serialized is left to the client.
            localVarRequestOptions.Data = importJobExcludingGuidStatusTypeStatusBullServertaskId;

            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (bearer) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }
            // make the HTTP request
            ElnoNo.Client.ApiResponse<ImportJob> localVarResponse = this.Client.Post<ImportJob>("/export-jobs", localVarRequestOptions, this.Configuration);
            if (ExceptionFactory != null)
            {
                Exception _exception = ExceptionFactory("ExportJobControllerCreate", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Create ExportJobs Create a new instance of the model instance.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="importJobExcludingGuidStatusTypeStatusBullServertaskId"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ImportJob</returns>
        public async System.Threading.Tasks.Task<ImportJob> ExportJobControllerCreateAsync(ImportJobExcludingGuidStatusTypeStatusBullServertaskId importJobExcludingGuidStatusTypeStatusBullServertaskId = null, System.Threading.CancellationToken cancellationToken = default(CancellationToken))
        {
            ElnoNo.Client.ApiResponse<ImportJob> localVarResponse = await ExportJobControllerCreateWithHttpInfoAsync(importJobExcludingGuidStatusTypeStatusBullServertaskId, cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;

        }

        /// <summary>
        /// Create ExportJobs Create a new instance of the model instance.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="importJobExcludingGuidStatusTypeStatusBullServertaskId"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (ImportJob)</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<ImportJob>> ExportJobControllerCreateWithHttpInfoAsync(ImportJobExcludingGuidStatusTypeStatusBullServertaskId importJobExcludingGuidStatusTypeStatusBullServertaskId = null, System.Threading.CancellationToken cancellationToken = default(CancellationToken))
        {

            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            string[] _contentTypes = new string[] {
                "application/json"
            };

            // to determine the Content-Type header
            string localVarHttpContentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            string[] _accepts = new string[] {
                "application/json"
            };

            // to determine the Accept header
            string localVarHttpHeaderAccept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            localVarRequestOptions.Data = importJobExcludingGuidStatusTypeStatusBullServertaskId;

            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (bearer) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }
            // make the HTTP request
            ElnoNo.Client.ApiResponse<ImportJob> localVarResponse = await this.AsynchronousClient.PostAsync<ImportJob>("/export-jobs", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            if (ExceptionFactory != null)
            {
                Exception _exception = ExceptionFactory("ExportJobControllerCreate", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Delete a model instance by {{id}} from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="id">Model id</param>
        public void ExportJobControllerDeleteById(string id)
        {
            // The response is discarded; errors still surface because the WithHttpInfo call throws
            // through ExceptionFactory.
            ExportJobControllerDeleteByIdWithHttpInfo(id);
        }

        /// <summary>
        /// Delete a model instance by {{id}} from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="id">Model id</param>
        /// <returns>ApiResponse of Object(void)</returns>
        public ElnoNo.Client.ApiResponse<Object> ExportJobControllerDeleteByIdWithHttpInfo(string id)
        {
            // verify the required parameter 'id' is set
            if (id == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'id' when calling ExportJobControllerApi->ExportJobControllerDeleteById");

            // Reached only with a non-null id; an empty string passes the check above and is sent
            // as an empty path segment.
            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            string[] _contentTypes = new string[] {
            };

            // to determine the Content-Type header
            string localVarHttpContentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            // Neither content types nor accept types are listed for delete, so these headers
            // depend only on what the selectors return for empty lists.
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            string[] _accepts = new string[] {
            };

            // to determine the Accept header
            string localVarHttpHeaderAccept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // Fills the {id} placeholder in "/export-jobs/{id}"; ParameterToString turns the id
            // into the text used in the path.
            localVarRequestOptions.PathParameters.Add("id", ElnoNo.Client.ClientUtils.ParameterToString(id)); // path parameter

            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (bearer) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }
            // make the HTTP request
            ElnoNo.Client.ApiResponse<Object> localVarResponse = this.Client.Delete<Object>("/export-jobs/{id}", localVarRequestOptions, this.Configuration);
            if (ExceptionFactory != null)
            {
                Exception _exception = ExceptionFactory("ExportJobControllerDeleteById", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Delete a model instance by {{id}} from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="id">Model id</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of void</returns>
        public async System.Threading.Tasks.Task ExportJobControllerDeleteByIdAsync(string id, System.Threading.CancellationToken cancellationToken = default(CancellationToken))
        {
            // The awaited response is dropped; only exceptions reach the caller.
            await ExportJobControllerDeleteByIdWithHttpInfoAsync(id, cancellationToken).ConfigureAwait(false);

        }

        /// <summary>
        /// Delete a model instance by {{id}} from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="id">Model id</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<Object>> ExportJobControllerDeleteByIdWithHttpInfoAsync(string id, System.Threading.CancellationToken cancellationToken = default(CancellationToken))
        {
            // verify the required parameter 'id' is set
            if (id == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'id' when calling ExportJobControllerApi->ExportJobControllerDeleteById");

            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            string[] _contentTypes = new string[] {
            };

            // to determine the Content-Type header
            string localVarHttpContentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            string[] _accepts = new string[] {
            };

            // to determine the Accept header
            string localVarHttpHeaderAccept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            localVarRequestOptions.PathParameters.Add("id", ElnoNo.Client.ClientUtils.ParameterToString(id)); // path parameter

            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (bearer) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }
            // make the HTTP request
            ElnoNo.Client.ApiResponse<Object> localVarResponse = await this.AsynchronousClient.DeleteAsync<Object>("/export-jobs/{id}", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            if (ExceptionFactory != null)
            {
                Exception _exception = ExceptionFactory("ExportJobControllerDeleteById", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="id"></param>
        /// <param name="importJobPartial">ImportJob partial instance (optional)</param>
        public void ExportJobControllerDownloadIedResultById(string id, ImportJobPartial importJobPartial = null)
        {
            // Result is discarded; to read a downloaded result, call the WithHttpInfo form and use
            // the response it returns.
            ExportJobControllerDownloadIedResultByIdWithHttpInfo(id, importJobPartial);
        }

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="id"></param>
        /// <param name="importJobPartial">ImportJob partial instance (optional)</param>
        /// <returns>ApiResponse of Object(void)</returns>
        public ElnoNo.Client.ApiResponse<Object> ExportJobControllerDownloadIedResultByIdWithHttpInfo(string id, ImportJobPartial importJobPartial = null)
        {
            // verify the required parameter 'id' is set
            if (id == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'id' when calling ExportJobControllerApi->ExportJobControllerDownloadIedResultById");

            // The id check above runs before any request state is built, so a null id never
            // reaches the network.
            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            string[] _contentTypes = new string[] {
                "application/json"
            };

            // to determine the Content-Type header
            string localVarHttpContentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            string[] _accepts = new string[] {
            };

            // to determine the Accept header
            string localVarHttpHeaderAccept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // The {id} placeholder is filled here and the optional partial is set as the request
            // Data on this GET.
            localVarRequestOptions.PathParameters.Add("id", ElnoNo.Client.ClientUtils.ParameterToString(id)); // path parameter
            localVarRequestOptions.Data = importJobPartial;

            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (bearer) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }
            // make the HTTP request
            ElnoNo.Client.ApiResponse<Object> localVarResponse = this.Client.Get<Object>("/export-jobs/{id}/download-ied-result", localVarRequestOptions, this.Configuration);
            if (ExceptionFactory != null)
            {
                Exception _exception = ExceptionFactory("ExportJobControllerDownloadIedResultById", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="id"></param>
        /// <param name="importJobPartial">ImportJob partial instance (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of void</returns>
        public async System.Threading.Tasks.Task ExportJobControllerDownloadIedResultByIdAsync(string id, ImportJobPartial importJobPartial = null, System.Threading.CancellationToken cancellationToken = default(CancellationToken))
        {
            // Like the blocking void form, this drops the response and reports only exceptions.
            await ExportJobControllerDownloadIedResultByIdWithHttpInfoAsync(id, importJobPartial, cancellationToken).ConfigureAwait(false);

        }

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="id"></param>
        /// <param name="importJobPartial">ImportJob partial instance (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<Object>> ExportJobControllerDownloadIedResultByIdWithHttpInfoAsync(string id, ImportJobPartial importJobPartial = null, System.Threading.CancellationToken cancellationToken = default(CancellationToken))
        {
            // verify the required parameter 'id' is set
            if (id == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'id' when calling ExportJobControllerApi->ExportJobControllerDownloadIedResultById");

            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            string[] _contentTypes = new string[] {
                "application/json"
            };

            // to determine the Content-Type header
            string localVarHttpContentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            string[] _accepts = new string[] {
            };

            // to determine the Accept header
            string localVarHttpHeaderAccept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            localVarRequestOptions.PathParameters.Add("id", ElnoNo.Client.ClientUtils.ParameterToString(id)); // path parameter
            localVarRequestOptions.Data = importJobPartial;

            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (bearer) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }
            // make the HTTP request
            ElnoNo.Client.ApiResponse<Object> localVarResponse = await this.AsynchronousClient.GetAsync<Object>("/export-jobs/{id}/download-ied-result", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            if (ExceptionFactory != null)
            {
                Exception _exception = ExceptionFactory("ExportJobControllerDownloadIedResultById", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Find all instances of the model matched by filter from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter"> (optional)</param>
        /// <returns>List&lt;ImportJob&gt;</returns>
        public List<ImportJob> ExportJobControllerFind(ExportJobFilter filter = null)
        {
            // A null filter sends no filter parameter, so the server decides which and how many
            // jobs are returned.
            ElnoNo.Client.ApiResponse<List<ImportJob>> localVarResponse = ExportJobControllerFindWithHttpInfo(filter);
            return localVarResponse.Data;
        }

        /// <summary>
        /// Find all instances of the model matched by filter from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter"> (optional)</param>
        /// <returns>ApiResponse of List&lt;ImportJob&gt;</returns>
        public ElnoNo.Client.ApiResponse<List<ImportJob>> ExportJobControllerFindWithHttpInfo(ExportJobFilter filter = null)
        {

            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            string[] _contentTypes = new string[] {
            };

            // to determine the Content-Type header
            string localVarHttpContentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            string[] _accepts = new string[] {
                "application/json"
            };

            // to determine the Accept header
            string localVarHttpHeaderAccept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // The whole ExportJobFilter object becomes one query value named filter; its fields
            // are not sent as separate parameters by this method.
            if (filter != null)
            {
                localVarRequestOptions.QueryParameters.Add(ElnoNo.Client.ClientUtils.ParameterToMultiMap("", "filter", filter));
            }

            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (bearer) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }
            // make the HTTP request
            ElnoNo.Client.ApiResponse<List<ImportJob>> localVarResponse = this.Client.Get<List<ImportJob>>("/export-jobs", localVarRequestOptions, this.Configuration);
            if (ExceptionFactory != null)
            {
                Exception _exception = ExceptionFactory("ExportJobControllerFind", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Find all instances of the model matched by filter from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of List&lt;ImportJob&gt;</returns>
        public async System.Threading.Tasks.Task<List<ImportJob>> ExportJobControllerFindAsync(ExportJobFilter filter = null, System.Threading.CancellationToken cancellationToken = default(CancellationToken))
        {
            ElnoNo.Client.ApiResponse<List<ImportJob>> localVarResponse = await ExportJobControllerFindWithHttpInfoAsync(filter, cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;

        }

        /// <summary>
        /// Find all instances of the model matched by filter from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (List&lt;ImportJob&gt;)</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<List<ImportJob>>> ExportJobControllerFindWithHttpInfoAsync(ExportJobFilter filter = null, System.Threading.CancellationToken cancellationToken = default(CancellationToken))
        {

            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            string[] _contentTypes = new string[] {
            };

            // to determine the Content-Type header
            string localVarHttpContentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            string[] _accepts = new string[] {
                "application/json"
            };

            // to determine the Accept header
            string localVarHttpHeaderAccept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            if (filter != null)
            {
                localVarRequestOptions.QueryParameters.Add(ElnoNo.Client.ClientUtils.ParameterToMultiMap("", "filter", filter));
            }

            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (bearer) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }
            // make the HTTP request
            ElnoNo.Client.ApiResponse<List<ImportJob>> localVarResponse = await this.AsynchronousClient.GetAsync<List<ImportJob>>("/export-jobs", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            if (ExceptionFactory != null)
            {
                Exception _exception = ExceptionFactory("ExportJobControllerFind", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Find a model instance by {{id}} from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="id">Model id</param>
        /// <returns>ImportJob</returns>
        public ImportJob ExportJobControllerFindById(string id)
        {
            // Returns Data only; a missing job is reported only if ExceptionFactory maps that
            // response to an exception.
            ElnoNo.Client.ApiResponse<ImportJob> localVarResponse = ExportJobControllerFindByIdWithHttpInfo(id);
            return localVarResponse.Data;
        }

        /// <summary>
        /// Find a model instance by {{id}} from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="id">Model id</param>
        /// <returns>ApiResponse of ImportJob</returns>
        public ElnoNo.Client.ApiResponse<ImportJob> ExportJobControllerFindByIdWithHttpInfo(string id)
        {
            // verify the required parameter 'id' is set
            if (id == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'id' when calling ExportJobControllerApi->ExportJobControllerFindById");

            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            string[] _contentTypes = new string[] {
            };

            // to determine the Content-Type header
            string localVarHttpContentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            string[] _accepts = new string[] {
                "application/json"
            };

            // to determine the Accept header
            string localVarHttpHeaderAccept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // The id is used only as a path segment; there is no body for this GET.
            localVarRequestOptions.PathParameters.Add("id", ElnoNo.Client.ClientUtils.ParameterToString(id)); // path parameter

            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (bearer) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }
            // make the HTTP request
            ElnoNo.Client.ApiResponse<ImportJob> localVarResponse = this.Client.Get<ImportJob>("/export-jobs/{id}", localVarRequestOptions, this.Configuration);
            if (ExceptionFactory != null)
            {
                Exception _exception = ExceptionFactory("ExportJobControllerFindById", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Find a model instance by {{id}} from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="id">Model id</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ImportJob</returns>
        public async System.Threading.Tasks.Task<ImportJob> ExportJobControllerFindByIdAsync(string id, System.Threading.CancellationToken cancellationToken = default(CancellationToken))
        {
            ElnoNo.Client.ApiResponse<ImportJob> localVarResponse = await ExportJobControllerFindByIdWithHttpInfoAsync(id, cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;

        }

        /// <summary>
        /// Find a model instance by {{id}} from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="id">Model id</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (ImportJob)</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<ImportJob>> ExportJobControllerFindByIdWithHttpInfoAsync(string id, System.Threading.CancellationToken cancellationToken = default(CancellationToken))
        {
            // verify the required parameter 'id' is set
            if (id == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'id' when calling ExportJobControllerApi->ExportJobControllerFindById");

            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            string[] _contentTypes = new string[] {
            };

            // to determine the Content-Type header
            string localVarHttpContentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            string[] _accepts = new string[] {
                "application/json"
            };

            // to determine the Accept header
            string localVarHttpHeaderAccept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            localVarRequestOptions.PathParameters.Add("id", ElnoNo.Client.ClientUtils.ParameterToString(id)); // path parameter

            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (bearer) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }
            // make the HTTP request
            ElnoNo.Client.ApiResponse<ImportJob> localVarResponse = await this.AsynchronousClient.GetAsync<ImportJob>("/export-jobs/{id}", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            if (ExceptionFactory != null)
            {
                Exception _exception = ExceptionFactory("ExportJobControllerFindById", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// PUT ExportJobs Replace attributes for a model instance and persist it into the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="id">Model id</param>
        /// <param name="exportJob">ExportJob instance (optional)</param>
        public void ExportJobControllerReplaceById(string id, ExportJob exportJob = null)
        {
            // Replacement sends exportJob as the full body; passing null still issues the PUT with
            // a null Data.
            ExportJobControllerReplaceByIdWithHttpInfo(id, exportJob);
        }

        /// <summary>
        /// PUT ExportJobs Replace attributes for a model instance and persist it into the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="id">Model id</param>
        /// <param name="exportJob">ExportJob instance (optional)</param>
        /// <returns>ApiResponse of Object(void)</returns>
        public ElnoNo.Client.ApiResponse<Object> ExportJobControllerReplaceByIdWithHttpInfo(string id, ExportJob exportJob = null)
        {
            // verify the required parameter 'id' is set
            if (id == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'id' when calling ExportJobControllerApi->ExportJobControllerReplaceById");

            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            string[] _contentTypes = new string[] {
                "application/json"
            };

            // to determine the Content-Type header
            string localVarHttpContentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            string[] _accepts = new string[] {
            };

            // to determine the Accept header
            string localVarHttpHeaderAccept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // Path and body are set before authentication headers; their order in RequestOptions
            // does not affect the request because each goes to its own collection.
            localVarRequestOptions.PathParameters.Add("id", ElnoNo.Client.ClientUtils.ParameterToString(id)); // path parameter
            localVarRequestOptions.Data = exportJob;

            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (bearer) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }
            // make the HTTP request
            ElnoNo.Client.ApiResponse<Object> localVarResponse = this.Client.Put<Object>("/export-jobs/{id}", localVarRequestOptions, this.Configuration);
            if (ExceptionFactory != null)
            {
                Exception _exception = ExceptionFactory("ExportJobControllerReplaceById", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// PUT ExportJobs Replace attributes for a model instance and persist it into the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="id">Model id</param>
        /// <param name="exportJob">ExportJob instance (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of void</returns>
        public async System.Threading.Tasks.Task ExportJobControllerReplaceByIdAsync(string id, ExportJob exportJob = null, System.Threading.CancellationToken cancellationToken = default(CancellationToken))
        {
            await ExportJobControllerReplaceByIdWithHttpInfoAsync(id, exportJob, cancellationToken).ConfigureAwait(false);

        }

        /// <summary>
        /// PUT ExportJobs Replace attributes for a model instance and persist it into the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="id">Model id</param>
        /// <param name="exportJob">ExportJob instance (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<Object>> ExportJobControllerReplaceByIdWithHttpInfoAsync(string id, ExportJob exportJob = null, System.Threading.CancellationToken cancellationToken = default(CancellationToken))
        {
            // verify the required parameter 'id' is set
            if (id == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'id' when calling ExportJobControllerApi->ExportJobControllerReplaceById");

            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            string[] _contentTypes = new string[] {
                "application/json"
            };

            // to determine the Content-Type header
            string localVarHttpContentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            string[] _accepts = new string[] {
            };

            // to determine the Accept header
            string localVarHttpHeaderAccept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            localVarRequestOptions.PathParameters.Add("id", ElnoNo.Client.ClientUtils.ParameterToString(id)); // path parameter
            localVarRequestOptions.Data = exportJob;

            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (bearer) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }
            // make the HTTP request
            ElnoNo.Client.ApiResponse<Object> localVarResponse = await this.AsynchronousClient.PutAsync<Object>("/export-jobs/{id}", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            if (ExceptionFactory != null)
            {
                Exception _exception = ExceptionFactory("ExportJobControllerReplaceById", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Patch ExportJobs Patch all instances of the model matched by where from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where"> (optional)</param>
        /// <param name="importJobPartial">An object of partial ImportJob (optional)</param>
        /// <returns>LoopbackCount</returns>
        public LoopbackCount ExportJobControllerUpdateAll(Dictionary<string, object> where = null, ImportJobPartial importJobPartial = null)
        {
            // Returns the count object the server sends back for the patch of all matching
            // instances.
            ElnoNo.Client.ApiResponse<LoopbackCount> localVarResponse = ExportJobControllerUpdateAllWithHttpInfo(where, importJobPartial);
            return localVarResponse.Data;
        }

        /// <summary>
        /// Patch ExportJobs Patch all instances of the model matched by where from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where"> (optional)</param>
        /// <param name="importJobPartial">An object of partial ImportJob (optional)</param>
        /// <returns>ApiResponse of LoopbackCount</returns>
        public ElnoNo.Client.ApiResponse<LoopbackCount> ExportJobControllerUpdateAllWithHttpInfo(Dictionary<string, object> where = null, ImportJobPartial importJobPartial = null)
        {

            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            string[] _contentTypes = new string[] {
                "application/json"
            };

            // to determine the Content-Type header
            string localVarHttpContentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            string[] _accepts = new string[] {
                "application/json"
            };

            // to determine the Accept header
            string localVarHttpHeaderAccept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // With no where filter no where parameter is sent, so the patch applies to whatever
            // set the server treats as unfiltered, which may be every instance.
            if (where != null)
            {
                localVarRequestOptions.QueryParameters.Add(ElnoNo.Client.ClientUtils.ParameterToMultiMap("", "where", where));
            }
            // The partial body is set even when where is null, so a null where and a non-null
            // partial still patches unfiltered.
            localVarRequestOptions.Data = importJobPartial;

            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (bearer) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }
            // make the HTTP request
            ElnoNo.Client.ApiResponse<LoopbackCount> localVarResponse = this.Client.Patch<LoopbackCount>("/export-jobs", localVarRequestOptions, this.Configuration);
            if (ExceptionFactory != null)
            {
                Exception _exception = ExceptionFactory("ExportJobControllerUpdateAll", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Patch ExportJobs Patch all instances of the model matched by where from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where"> (optional)</param>
        /// <param name="importJobPartial">An object of partial ImportJob (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of LoopbackCount</returns>
        public async System.Threading.Tasks.Task<LoopbackCount> ExportJobControllerUpdateAllAsync(Dictionary<string, object> where = null, ImportJobPartial importJobPartial = null, System.Threading.CancellationToken cancellationToken = default(CancellationToken))
        {
            ElnoNo.Client.ApiResponse<LoopbackCount> localVarResponse = await ExportJobControllerUpdateAllWithHttpInfoAsync(where, importJobPartial, cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;

        }

        /// <summary>
        /// Patch ExportJobs Patch all instances of the model matched by where from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where"> (optional)</param>
        /// <param name="importJobPartial">An object of partial ImportJob (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (LoopbackCount)</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<LoopbackCount>> ExportJobControllerUpdateAllWithHttpInfoAsync(Dictionary<string, object> where = null, ImportJobPartial importJobPartial = null, System.Threading.CancellationToken cancellationToken = default(CancellationToken))
        {

            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            string[] _contentTypes = new string[] {
                "application/json"
            };

            // to determine the Content-Type header
            string localVarHttpContentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            string[] _accepts = new string[] {
                "application/json"
            };

            // to determine the Accept header
            string localVarHttpHeaderAccept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            if (where != null)
            {
                localVarRequestOptions.QueryParameters.Add(ElnoNo.Client.ClientUtils.ParameterToMultiMap("", "where", where));
            }
            localVarRequestOptions.Data = importJobPartial;

            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (bearer) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }
            // make the HTTP request
            ElnoNo.Client.ApiResponse<LoopbackCount> localVarResponse = await this.AsynchronousClient.PatchAsync<LoopbackCount>("/export-jobs", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            if (ExceptionFactory != null)
            {
                Exception _exception = ExceptionFactory("ExportJobControllerUpdateAll", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// PATCH ExportJobs Patch attributes for a model instance and persist it into the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="id">Model id</param>
        /// <param name="importJobPartial">ImportJob partial instance (optional)</param>
        public void ExportJobControllerUpdateById(string id, ImportJobPartial importJobPartial = null)
        {
            // Only the fields present in the partial instance are meant to change; the void form
            // drops the response.
            ExportJobControllerUpdateByIdWithHttpInfo(id, importJobPartial);
        }

        /// <summary>
        /// PATCH ExportJobs Patch attributes for a model instance and persist it into the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="id">Model id</param>
        /// <param name="importJobPartial">ImportJob partial instance (optional)</param>
        /// <returns>ApiResponse of Object(void)</returns>
        public ElnoNo.Client.ApiResponse<Object> ExportJobControllerUpdateByIdWithHttpInfo(string id, ImportJobPartial importJobPartial = null)
        {
            // verify the required parameter 'id' is set
            if (id == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'id' when calling ExportJobControllerApi->ExportJobControllerUpdateById");

            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            string[] _contentTypes = new string[] {
                "application/json"
            };

            // to determine the Content-Type header
            string localVarHttpContentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            string[] _accepts = new string[] {
            };

            // to determine the Accept header
            string localVarHttpHeaderAccept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // A null id never gets here, but an empty id makes the path "/export-jobs/" which
            // targets the collection route instead of one instance.
            localVarRequestOptions.PathParameters.Add("id", ElnoNo.Client.ClientUtils.ParameterToString(id)); // path parameter
            localVarRequestOptions.Data = importJobPartial;

            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (bearer) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }
            // make the HTTP request
            ElnoNo.Client.ApiResponse<Object> localVarResponse = this.Client.Patch<Object>("/export-jobs/{id}", localVarRequestOptions, this.Configuration);
            if (ExceptionFactory != null)
            {
                Exception _exception = ExceptionFactory("ExportJobControllerUpdateById", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// PATCH ExportJobs Patch attributes for a model instance and persist it into the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="id">Model id</param>
        /// <param name="importJobPartial">ImportJob partial instance (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of void</returns>
        public async System.Threading.Tasks.Task ExportJobControllerUpdateByIdAsync(string id, ImportJobPartial importJobPartial = null, System.Threading.CancellationToken cancellationToken = default(CancellationToken))
        {
            await ExportJobControllerUpdateByIdWithHttpInfoAsync(id, importJobPartial, cancellationToken).ConfigureAwait(false);

        }

        /// <summary>
        /// PATCH ExportJobs Patch attributes for a model instance and persist it into the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="id">Model id</param>
        /// <param name="importJobPartial">ImportJob partial instance (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<Object>> ExportJobControllerUpdateByIdWithHttpInfoAsync(string id, ImportJobPartial importJobPartial = null, System.Threading.CancellationToken cancellationToken = default(CancellationToken))
        {
            // verify the required parameter 'id' is set
            if (id == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'id' when calling ExportJobControllerApi->ExportJobControllerUpdateById");

            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            string[] _contentTypes = new string[] {
                "application/json"
            };

            // to determine the Content-Type header
            string localVarHttpContentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            string[] _accepts = new string[] {
            };

            // to determine the Accept header
            string localVarHttpHeaderAccept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            localVarRequestOptions.PathParameters.Add("id", ElnoNo.Client.ClientUtils.ParameterToString(id)); // path parameter
            localVarRequestOptions.Data = importJobPartial;

            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (bearer) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }
            // make the HTTP request
            ElnoNo.Client.ApiResponse<Object> localVarResponse = await this.AsynchronousClient.PatchAsync<Object>("/export-jobs/{id}", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            if (ExceptionFactory != null)
            {
                Exception _exception = ExceptionFactory("ExportJobControllerUpdateById", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

    }
}
