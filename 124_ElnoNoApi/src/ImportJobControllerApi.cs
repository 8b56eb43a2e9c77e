using System;
using System.Collections.Generic;
using ElnoNo.Client;
using ElnoNo.Model;

namespace ElnoNo.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public class ImportJobControllerApi : IImportJobControllerApi, IImportJobControllerApiSync, ElnoNo.Client.IApiAccessor, IImportJobControllerApiAsync
    {
        /// <summary>
        /// Placeholder factory that yields no exception. Every constructor replaces it with the
        /// default factory, so it only matters if a caller later assigns null and then reads it
        /// back.
        /// </summary>
        private ElnoNo.Client.ExceptionFactory _exceptionFactory = (name, response) => null;

        /// <summary>
        /// Initializes a new instance of the <see cref="ImportJobControllerApi"/> class
        /// using Configuration.Default
        /// </summary>
        /// <returns></returns>
        public ImportJobControllerApi() : this((string) null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImportJobControllerApi"/> class
        /// using Configuration.Default
        /// </summary>
        /// <param name="basePath">The base path</param>
        /// <returns></returns>
        public ImportJobControllerApi(string basePath)
        {
            // The global instance and a configuration holding only the given base path are merged,
            // so global credentials and settings still apply. A null base path passes a
            // configuration with no path of its own.
            this.Configuration = ElnoNo.Client.Configuration.MergeConfigurations(
                ElnoNo.Client.GlobalConfiguration.Instance,
                new ElnoNo.Client.Configuration {BasePath = basePath}
            );
            // The synchronous client is built from the merged base path, not the raw argument, so
            // a null argument still gets whatever path the merge produced.
            this.Client = new ElnoNo.Client.ApiClient(this.Configuration.BasePath);
            // A second, separate client instance serves the async calls. Replacing one of the two
            // properties later does not affect the other.
            this.AsynchronousClient = new ElnoNo.Client.ApiClient(this.Configuration.BasePath);
            // Without this, the field keeps the null-returning placeholder and non-success
            // responses would never become exceptions.
            this.ExceptionFactory = ElnoNo.Client.Configuration.DefaultExceptionFactory;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImportJobControllerApi"/> class
        /// </summary>
        /// <returns></returns>
        public ImportJobControllerApi(ElnoNo.Client.Configuration configuration)
        {
            // This fails before any merge, so a null configuration never silently falls back to
            // the global instance.
            if (configuration == null) throw new ArgumentNullException("configuration");

            // The caller's configuration is layered over the global instance rather than used
            // alone. Values it leaves unset can come from the global one.
            this.Configuration = ElnoNo.Client.Configuration.MergeConfigurations(
                ElnoNo.Client.GlobalConfiguration.Instance,
                configuration
            );
            // Both clients are built from the merged base path, so a path set only globally is
            // still honoured.
            this.Client = new ElnoNo.Client.ApiClient(this.Configuration.BasePath);
            this.AsynchronousClient = new ElnoNo.Client.ApiClient(this.Configuration.BasePath);
            // The error-checking factory is installed the same way as in the other constructors.
            ExceptionFactory = ElnoNo.Client.Configuration.DefaultExceptionFactory;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImportJobControllerApi"/> class
        /// using a Configuration object and client instance.
        /// </summary>
        /// <param name="client">The client interface for synchronous API access.</param>
        /// <param name="asyncClient">The client interface for asynchronous API access.</param>
        /// <param name="configuration">The configuration object.</param>
        public ImportJobControllerApi(ElnoNo.Client.ISynchronousClient client,ElnoNo.Client.IAsynchronousClient asyncClient, ElnoNo.Client.IReadableConfiguration configuration)
        {
            // All three dependencies are required, because every API method dereferences them
            // without further checks.
            if (client == null) throw new ArgumentNullException("client");
            if (asyncClient == null) throw new ArgumentNullException("asyncClient");
            if (configuration == null) throw new ArgumentNullException("configuration");

            // The injected clients are used as given. No new clients are built, so the caller owns
            // their lifetime and setup.
            this.Client = client;
            this.AsynchronousClient = asyncClient;
            // Unlike the other constructors, this configuration is not merged with the global
            // instance. Only what it holds is used for base path and credentials.
            this.Configuration = configuration;
            // The default factory is installed even when custom clients are injected. Replace the
            // ExceptionFactory property to change error handling.
            this.ExceptionFactory = ElnoNo.Client.Configuration.DefaultExceptionFactory;
        }

        /// <summary>
        /// Gets the base path of the API client.
        /// </summary>
        /// <value>The base path</value>
        public String GetBasePath()
        {
            // Read from the current Configuration, so assigning a new Configuration changes the
            // result. The clients keep the path they were built with.
            return this.Configuration.BasePath;
        }

        /// <summary>
        /// Gets or sets the asynchronous client
        /// </summary>
        /// <value>An instance of the IAsynchronousClient</value>
        public ElnoNo.Client.IAsynchronousClient AsynchronousClient { get; set; }

        /// <summary>
        /// Gets or sets the synchronous client
        /// </summary>
        /// <value>An instance of the ISynchronousClient</value>
        public ElnoNo.Client.ISynchronousClient Client { get; set; }

        /// <summary>
        /// Gets or sets the configuration object
        /// </summary>
        /// <value>An instance of the Configuration</value>
        public ElnoNo.Client.IReadableConfiguration Configuration { get; set; }

        /// <summary>
        /// Gets or sets the ExceptionFactory
        /// </summary>
        public ElnoNo.Client.ExceptionFactory ExceptionFactory
        {
            get
            {
                // Only a single-target delegate is accepted. A multicast delegate would run every
                // target and return only the last result, so exceptions built by earlier targets
                // would be silently dropped.
                if (_exceptionFactory != null && _exceptionFactory.GetInvocationList().Length > 1)
                {
                    // This throws on every read of the property, including the read inside each
                    // API call. A multicast factory therefore makes every request fail after it
                    // has been sent, not when the factory is assigned.
                    throw new InvalidOperationException("Multicast delegate for ExceptionFactory is unsupported.");
                }
                return _exceptionFactory;
            }
            // Any delegate can be assigned, including multicast or null. The multicast check
            // happens only on read, and null turns off the per-call error check.
            set { _exceptionFactory = value; }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where"> (optional)</param>
        /// <returns>LoopbackCount</returns>
        public ElnoNo.Model.LoopbackCount ImportJobControllerCount(Dictionary<string, Object> where = null)
        {
            // Errors surface only through the ExceptionFactory check in the WithHttpInfo call. If
            // the factory is null or returns null, a failed response still reaches this point.
            ElnoNo.Client.ApiResponse<ElnoNo.Model.LoopbackCount> localVarResponse = ImportJobControllerCountWithHttpInfo(where);
            // Only the deserialized body is returned. The status code and headers are dropped, so
            // callers that need them should use the WithHttpInfo form.
            return localVarResponse.Data;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where"> (optional)</param>
        /// <returns>ApiResponse of LoopbackCount</returns>
        public ElnoNo.Client.ApiResponse<ElnoNo.Model.LoopbackCount> ImportJobControllerCountWithHttpInfo(Dictionary<string, Object> where = null)
        {
            // A fresh options object is built per call, so headers, query and path values never
            // leak between requests.
            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            // to determine the Content-Type header
            string[] localVarHttpContentTypes = new string[] {
            };

            // to determine the Accept header
            string[] localVarHttpHeaderAccepts = new string[] {
                "application/json"
            };

            // The content-type list is empty because a count request has no body. Whether a
            // Content-Type header is sent then depends on what SelectHeaderContentType returns for
            // an empty list.
            string localVarHttpContentType = ClientUtils.SelectHeaderContentType(localVarHttpContentTypes);
            // The header is added only when a type was selected, so a null result leaves
            // Content-Type off entirely.
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // JSON is the only accepted response type, matching the count model this call
            // deserializes into.
            string localVarHttpHeaderAccept = ClientUtils.SelectHeaderAccept(localVarHttpHeaderAccepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // The filter goes into the query only when given. A null where counts without a
            // filter, and the empty first argument is the collection format passed to
            // ParameterToMultiMap.
            if (where != null) localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "where", where));
            // authentication (basic) required
            // http basic authentication required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                // The header is sent when either the user name or the password is non-empty. In
                // C#, concatenating a null string gives an empty string, so user "u" with a null
                // password encodes "u:".
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (access-token-header) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                // This is checked after basic credentials, so a configuration holding both adds
                // two Authorization entries to the same request. Which one the server sees depends
                // on how the client sends repeated headers.
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            var localVarResponse = this.Client.Get<ElnoNo.Model.LoopbackCount>("/import-jobs/count", localVarRequestOptions, this.Configuration);

            // Reading ExceptionFactory here runs its multicast check, so an invalid factory throws
            // after the request has already been sent.
            if (ExceptionFactory != null)
            {
                // The operation name passed here lets one shared factory tell calls apart. It must
                // stay in step with the method name if the method is renamed.
                Exception exception = ExceptionFactory("ImportJobControllerCount", localVarResponse);
                // A null result means the factory accepted the response. Only a non-null exception
                // stops the call.
                if (exception != null) throw exception;
            }

            // The full response is returned, so callers can inspect status and headers even when
            // Data is null.
            return localVarResponse;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of LoopbackCount</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Model.LoopbackCount> ImportJobControllerCountAsync(Dictionary<string, Object> where = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            // ConfigureAwait(false) means the continuation does not need the captured
            // synchronization context. This avoids deadlocks when callers block on the task.
            ElnoNo.Client.ApiResponse<ElnoNo.Model.LoopbackCount> localVarResponse = await ImportJobControllerCountWithHttpInfoAsync(where, cancellationToken).ConfigureAwait(false);
            // As in the synchronous form, only Data is returned and any error has already been
            // raised by the factory check.
            return localVarResponse.Data;

        }

        /// <summary>
        /// 
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (LoopbackCount)</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<ElnoNo.Model.LoopbackCount>> ImportJobControllerCountWithHttpInfoAsync(Dictionary<string, Object> where = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            // This builds the same request as the synchronous count. Both must change together so
            // that the two forms keep behaving alike.
            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            // to determine the Content-Type header
            string[] localVarHttpContentTypes = new string[] {
            };

            // to determine the Accept header
            string[] localVarHttpHeaderAccepts = new string[] {
                "application/json"
            };

            string localVarHttpContentType = ClientUtils.SelectHeaderContentType(localVarHttpContentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            string localVarHttpHeaderAccept = ClientUtils.SelectHeaderAccept(localVarHttpHeaderAccepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // Same rule as the synchronous form: the filter is sent only when where is non-null.
            if (where != null) localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "where", where));
            // authentication (basic) required
            // http basic authentication required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                // Same credential rule as the synchronous form: the header is added when either
                // the user name or the password is non-empty.
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (access-token-header) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                // Basic and bearer headers can both be added here, just as in the synchronous
                // form.
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            var localVarResponse = await this.AsynchronousClient.GetAsync<ElnoNo.Model.LoopbackCount>("/import-jobs/count", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            // The multicast check runs only after the awaited request completes.
            if (ExceptionFactory != null)
            {
                // This uses the same operation name as the synchronous form, so a factory cannot
                // tell the two apart.
                Exception exception = ExceptionFactory("ImportJobControllerCount", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="importJobExcludingGuidStatusTypeStatusBullServertaskId"> (optional)</param>
        /// <returns>ImportJob</returns>
        public ElnoNo.Model.ImportJob ImportJobControllerCreate(ImportJobExcludingGuidStatusTypeStatusBullServertaskId importJobExcludingGuidStatusTypeStatusBullServertaskId = null)
        {
            // The body parameter is optional. Null is forwarded as-is and becomes the request data
            // without any check.
            ElnoNo.Client.ApiResponse<ElnoNo.Model.ImportJob> localVarResponse = ImportJobControllerCreateWithHttpInfo(importJobExcludingGuidStatusTypeStatusBullServertaskId);
            // Returns the created job as deserialized from the response.
            return localVarResponse.Data;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="importJobExcludingGuidStatusTypeStatusBullServertaskId"> (optional)</param>
        /// <returns>ApiResponse of ImportJob</returns>
        public ElnoNo.Client.ApiResponse<ElnoNo.Model.ImportJob> ImportJobControllerCreateWithHttpInfo(ImportJobExcludingGuidStatusTypeStatusBullServertaskId importJobExcludingGuidStatusTypeStatusBullServertaskId = null)
        {
            // The create call sends a JSON body and expects a JSON job back, so both header lists
            // contain JSON.
            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            // to determine the Content-Type header
            string[] localVarHttpContentTypes = new string[] {
                "application/json"
            };

            // to determine the Accept header
            string[] localVarHttpHeaderAccepts = new string[] {
                "application/json"
            };

            string localVarHttpContentType = ClientUtils.SelectHeaderContentType(localVarHttpContentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            string localVarHttpHeaderAccept = ClientUtils.SelectHeaderAccept(localVarHttpHeaderAccepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // The model is assigned as the request body without validation. A null model is passed
            // on unchanged, and how it is serialized is up to the client.
            localVarRequestOptions.Data = importJobExcludingGuidStatusTypeStatusBullServertaskId;

            // authentication (basic) required
            // http basic authentication required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                // Basic credentials are built from the configuration at call time, so changes to
                // Configuration apply to the next request.
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (access-token-header) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            var localVarResponse = this.Client.Post<ElnoNo.Model.ImportJob>("/import-jobs", localVarRequestOptions, this.Configuration);

            // The error check runs only after the POST has been sent. A factory that throws does
            // not undo a job the server may already have created.
            if (ExceptionFactory != null)
            {
                // The operation name identifies create failures to the shared factory.
                Exception exception = ExceptionFactory("ImportJobControllerCreate", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="importJobExcludingGuidStatusTypeStatusBullServertaskId"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ImportJob</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Model.ImportJob> ImportJobControllerCreateAsync(ImportJobExcludingGuidStatusTypeStatusBullServertaskId importJobExcludingGuidStatusTypeStatusBullServertaskId = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            // This awaits the async form without capturing context and returns only the created
            // job.
            ElnoNo.Client.ApiResponse<ElnoNo.Model.ImportJob> localVarResponse = await ImportJobControllerCreateWithHttpInfoAsync(importJobExcludingGuidStatusTypeStatusBullServertaskId, cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;

        }

        /// <summary>
        /// 
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="importJobExcludingGuidStatusTypeStatusBullServertaskId"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (ImportJob)</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<ElnoNo.Model.ImportJob>> ImportJobControllerCreateWithHttpInfoAsync(ImportJobExcludingGuidStatusTypeStatusBullServertaskId importJobExcludingGuidStatusTypeStatusBullServertaskId = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            // This mirrors the synchronous create. The header lists and body must stay identical
            // between the two forms.
            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            // to determine the Content-Type header
            string[] localVarHttpContentTypes = new string[] {
                "application/json"
            };

            // to determine the Accept header
            string[] localVarHttpHeaderAccepts = new string[] {
                "application/json"
            };

            string localVarHttpContentType = ClientUtils.SelectHeaderContentType(localVarHttpContentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            string localVarHttpHeaderAccept = ClientUtils.SelectHeaderAccept(localVarHttpHeaderAccepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // The same unvalidated body is assigned as in the synchronous form, and null is
            // allowed.
            localVarRequestOptions.Data = importJobExcludingGuidStatusTypeStatusBullServertaskId;

            // authentication (basic) required
            // http basic authentication required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                // Same credential rule as the synchronous form: the header is sent when either
                // value is non-empty.
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (access-token-header) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                // The bearer token is added independently of basic credentials.
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            var localVarResponse = await this.AsynchronousClient.PostAsync<ElnoNo.Model.ImportJob>("/import-jobs", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            // The check runs after the POST completes, so the server may already have created the
            // job.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("ImportJobControllerCreate", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="id">Model Id</param>
        /// <returns></returns>
        public void ImportJobControllerDeleteById(string id)
        {
            // The response is discarded, so errors reach the caller only as exceptions thrown by
            // the factory check.
            ImportJobControllerDeleteByIdWithHttpInfo(id);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="id">Model Id</param>
        /// <returns>ApiResponse of Object(void)</returns>
        public ElnoNo.Client.ApiResponse<Object> ImportJobControllerDeleteByIdWithHttpInfo(string id)
        {
            // verify the required parameter 'id' is set
            if (id == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'id' when calling ImportJobControllerApi->ImportJobControllerDeleteById");

            // The id has already been checked for null above. An empty string is not rejected and
            // goes into the path as-is.
            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            // to determine the Content-Type header
            string[] localVarHttpContentTypes = new string[] {
            };

            // to determine the Accept header
            string[] localVarHttpHeaderAccepts = new string[] {
            };

            // Both header lists are empty because delete sends no body and reads none. Whether any
            // header results depends on the ClientUtils selectors.
            string localVarHttpContentType = ClientUtils.SelectHeaderContentType(localVarHttpContentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            string localVarHttpHeaderAccept = ClientUtils.SelectHeaderAccept(localVarHttpHeaderAccepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // The value replaces the {id} placeholder in "/import-jobs/{id}". ParameterToString
            // turns it into the path segment.
            localVarRequestOptions.PathParameters.Add("id", ClientUtils.ParameterToString(id)); // path parameter

            // authentication (basic) required
            // http basic authentication required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                // Credentials are attached just as for every other call. Delete has no separate
                // authentication rule.
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (access-token-header) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            var localVarResponse = this.Client.Delete<Object>("/import-jobs/{id}", localVarRequestOptions, this.Configuration);

            // A delete that the server refused surfaces only through this check.
            if (ExceptionFactory != null)
            {
                // The operation name identifies delete failures to the shared factory.
                Exception exception = ExceptionFactory("ImportJobControllerDeleteById", localVarResponse);
                if (exception != null) throw exception;
            }

            // Returned so that callers can read the status code of the delete.
            return localVarResponse;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="id">Model Id</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of void</returns>
        public async System.Threading.Tasks.Task ImportJobControllerDeleteByIdAsync(string id, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            // The response is awaited and discarded, and errors arrive as exceptions.
            await ImportJobControllerDeleteByIdWithHttpInfoAsync(id, cancellationToken).ConfigureAwait(false);

        }

        /// <summary>
        /// 
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="id">Model Id</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<Object>> ImportJobControllerDeleteByIdWithHttpInfoAsync(string id, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            // verify the required parameter 'id' is set
            if (id == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'id' when calling ImportJobControllerApi->ImportJobControllerDeleteById");

            // The async delete repeats the synchronous request exactly and must stay in step with
            // it.
            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            // to determine the Content-Type header
            string[] localVarHttpContentTypes = new string[] {
            };

            // to determine the Accept header
            string[] localVarHttpHeaderAccepts = new string[] {
            };

            string localVarHttpContentType = ClientUtils.SelectHeaderContentType(localVarHttpContentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            string localVarHttpHeaderAccept = ClientUtils.SelectHeaderAccept(localVarHttpHeaderAccepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // Same path substitution as the synchronous form. An empty id is passed through.
            localVarRequestOptions.PathParameters.Add("id", ClientUtils.ParameterToString(id)); // path parameter

            // authentication (basic) required
            // http basic authentication required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                // Same credential rule as the synchronous form: the header is sent when either
                // value is non-empty.
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (access-token-header) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                // The bearer token is added independently of basic credentials.
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            var localVarResponse = await this.AsynchronousClient.DeleteAsync<Object>("/import-jobs/{id}", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            // The error check runs after the DELETE has completed on the server.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("ImportJobControllerDeleteById", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter"> (optional)</param>
        /// <returns>List&lt;ImportJob&gt;</returns>
        public List<ElnoNo.Model.ImportJob> ImportJobControllerFind(ElnoNo.Model.ImportJobFilter filter = null)
        {
            // Returns the deserialized list. An error response reaches the caller only if the
            // factory turns it into an exception.
            ElnoNo.Client.ApiResponse<List<ElnoNo.Model.ImportJob>> localVarResponse = ImportJobControllerFindWithHttpInfo(filter);
            return localVarResponse.Data;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter"> (optional)</param>
        /// <returns>ApiResponse of List&lt;ImportJob&gt;</returns>
        public ElnoNo.Client.ApiResponse<List<ElnoNo.Model.ImportJob>> ImportJobControllerFindWithHttpInfo(ElnoNo.Model.ImportJobFilter filter = null)
        {
            // A fresh options object is built per call, so a filter from one find call never
            // carries over to the next.
            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            // to determine the Content-Type header
            string[] localVarHttpContentTypes = new string[] {
            };

            // to determine the Accept header
            string[] localVarHttpHeaderAccepts = new string[] {
                "application/json"
            };

            string localVarHttpContentType = ClientUtils.SelectHeaderContentType(localVarHttpContentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            string localVarHttpHeaderAccept = ClientUtils.SelectHeaderAccept(localVarHttpHeaderAccepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // The filter is sent only when given, so a null filter asks for the unfiltered list.
            // The filter object is flattened into query parameters under the name "filter".
            if (filter != null) localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "filter", filter));
            // authentication (basic) required
            // http basic authentication required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                // Same credential rule as the other calls: the header is sent when either value is
                // non-empty.
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (access-token-header) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                // The bearer token is added independently of basic credentials.
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            var localVarResponse = this.Client.Get<List<ElnoNo.Model.ImportJob>>("/import-jobs", localVarRequestOptions, this.Configuration);

            // The response is checked before the list is handed back to the caller.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("ImportJobControllerFind", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of List&lt;ImportJob&gt;</returns>
        public async System.Threading.Tasks.Task<List<ElnoNo.Model.ImportJob>> ImportJobControllerFindAsync(ElnoNo.Model.ImportJobFilter filter = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            // Returns only the list, after awaiting without capturing context.
            ElnoNo.Client.ApiResponse<List<ElnoNo.Model.ImportJob>> localVarResponse = await ImportJobControllerFindWithHttpInfoAsync(filter, cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;

        }

        /// <summary>
        /// 
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (List&lt;ImportJob&gt;)</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<List<ElnoNo.Model.ImportJob>>> ImportJobControllerFindWithHttpInfoAsync(ElnoNo.Model.ImportJobFilter filter = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            // The async find repeats the synchronous request and must stay in step with it.
            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            // to determine the Content-Type header
            string[] localVarHttpContentTypes = new string[] {
            };

            // to determine the Accept header
            string[] localVarHttpHeaderAccepts = new string[] {
                "application/json"
            };

            string localVarHttpContentType = ClientUtils.SelectHeaderContentType(localVarHttpContentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            string localVarHttpHeaderAccept = ClientUtils.SelectHeaderAccept(localVarHttpHeaderAccepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // Same rule as the synchronous form: no query parameter is sent when the filter is
            // null.
            if (filter != null) localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "filter", filter));
            // authentication (basic) required
            // http basic authentication required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                // Same credential rule as the synchronous form.
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (access-token-header) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                // Same bearer rule as the synchronous form.
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            var localVarResponse = await this.AsynchronousClient.GetAsync<List<ElnoNo.Model.ImportJob>>("/import-jobs", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            // The check runs after the GET completes.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("ImportJobControllerFind", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="id">Model Id</param>
        /// <returns>ImportJob</returns>
        public ElnoNo.Model.ImportJob ImportJobControllerFindById(string id)
        {
            // The id is validated in the WithHttpInfo call before any request is built.
            ElnoNo.Client.ApiResponse<ElnoNo.Model.ImportJob> localVarResponse = ImportJobControllerFindByIdWithHttpInfo(id);
            // Returns the single job. Whether a missing job yields an exception depends on the
            // factory.
            return localVarResponse.Data;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="id">Model Id</param>
        /// <returns>ApiResponse of ImportJob</returns>
        public ElnoNo.Client.ApiResponse<ElnoNo.Model.ImportJob> ImportJobControllerFindByIdWithHttpInfo(string id)
        {
            // verify the required parameter 'id' is set
            if (id == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'id' when calling ImportJobControllerApi->ImportJobControllerFindById");

            // By this point a null id has already thrown an ApiException with 400, and no request
            // was sent for it.
            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            // to determine the Content-Type header
            string[] localVarHttpContentTypes = new string[] {
            };

            // to determine the Accept header
            string[] localVarHttpHeaderAccepts = new string[] {
                "application/json"
            };

            // The content-type list is empty because a GET has no body.
            string localVarHttpContentType = ClientUtils.SelectHeaderContentType(localVarHttpContentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            string localVarHttpHeaderAccept = ClientUtils.SelectHeaderAccept(localVarHttpHeaderAccepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // The id fills the {id} segment of the item path.
            localVarRequestOptions.PathParameters.Add("id", ClientUtils.ParameterToString(id)); // path parameter

            // authentication (basic) required
            // http basic authentication required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                // Same credential rule as the other calls.
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (access-token-header) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                // Same bearer rule as the other calls.
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            var localVarResponse = this.Client.Get<ElnoNo.Model.ImportJob>("/import-jobs/{id}", localVarRequestOptions, this.Configuration);

            // The check runs before the job is handed back to the caller.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("ImportJobControllerFindById", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="id">Model Id</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ImportJob</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Model.ImportJob> ImportJobControllerFindByIdAsync(string id, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            // Awaits the async form without capturing context and returns only the job.
            ElnoNo.Client.ApiResponse<ElnoNo.Model.ImportJob> localVarResponse = await ImportJobControllerFindByIdWithHttpInfoAsync(id, cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;

        }

        /// <summary>
        /// 
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="id">Model Id</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (ImportJob)</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<ElnoNo.Model.ImportJob>> ImportJobControllerFindByIdWithHttpInfoAsync(string id, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            // verify the required parameter 'id' is set
            if (id == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'id' when calling ImportJobControllerApi->ImportJobControllerFindById");

            // The async form builds the same request as the synchronous find-by-id.
            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            // to determine the Content-Type header
            string[] localVarHttpContentTypes = new string[] {
            };

            // to determine the Accept header
            string[] localVarHttpHeaderAccepts = new string[] {
                "application/json"
            };

            string localVarHttpContentType = ClientUtils.SelectHeaderContentType(localVarHttpContentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            string localVarHttpHeaderAccept = ClientUtils.SelectHeaderAccept(localVarHttpHeaderAccepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // Same path substitution as the synchronous form.
            localVarRequestOptions.PathParameters.Add("id", ClientUtils.ParameterToString(id)); // path parameter

            // authentication (basic) required
            // http basic authentication required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                // Same credential rule as the synchronous form.
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (access-token-header) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                // Same bearer rule as the synchronous form.
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            var localVarResponse = await this.AsynchronousClient.GetAsync<ElnoNo.Model.ImportJob>("/import-jobs/{id}", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            // The check runs after the GET completes.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("ImportJobControllerFindById", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="id">Model Id</param>
        /// <param name="importJob"> (optional)</param>
        /// <returns></returns>
        public void ImportJobControllerReplaceById(string id, ElnoNo.Model.ImportJob importJob = null)
        {
            // The id is required but the body is not. A null importJob is forwarded as a null body
            // to the PUT.
            ImportJobControllerReplaceByIdWithHttpInfo(id, importJob);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="id">Model Id</param>
        /// <param name="importJob"> (optional)</param>
        /// <returns>ApiResponse of Object(void)</returns>
        public ElnoNo.Client.ApiResponse<Object> ImportJobControllerReplaceByIdWithHttpInfo(string id, ElnoNo.Model.ImportJob importJob = null)
        {
            // verify the required parameter 'id' is set
            if (id == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'id' when calling ImportJobControllerApi->ImportJobControllerReplaceById");

            // The id has been checked for null. The body is not checked at all.
            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            // to determine the Content-Type header
            string[] localVarHttpContentTypes = new string[] {
                "application/json"
            };

            // to determine the Accept header
            string[] localVarHttpHeaderAccepts = new string[] {
            };

            // JSON is declared for the outgoing body. The accept list is empty because replace
            // returns no body.
            string localVarHttpContentType = ClientUtils.SelectHeaderContentType(localVarHttpContentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            string localVarHttpHeaderAccept = ClientUtils.SelectHeaderAccept(localVarHttpHeaderAccepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // The id in the path decides which job is replaced. Any id held inside the body is not
            // compared with it here.
            localVarRequestOptions.PathParameters.Add("id", ClientUtils.ParameterToString(id)); // path parameter
            // The whole job is sent as the replacement. A null body still issues the PUT.
            localVarRequestOptions.Data = importJob;

            // authentication (basic) required
            // http basic authentication required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                // Same credential rule as the other calls.
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (access-token-header) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                // Same bearer rule as the other calls.
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            var localVarResponse = this.Client.Put<Object>("/import-jobs/{id}", localVarRequestOptions, this.Configuration);

            // Replace failures surface only through this check.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("ImportJobControllerReplaceById", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="id">Model Id</param>
        /// <param name="importJob"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of void</returns>
        public async System.Threading.Tasks.Task ImportJobControllerReplaceByIdAsync(string id, ElnoNo.Model.ImportJob importJob = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            // Awaits the async form and discards the response.
            await ImportJobControllerReplaceByIdWithHttpInfoAsync(id, importJob, cancellationToken).ConfigureAwait(false);

        }

        /// <summary>
        /// 
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="id">Model Id</param>
        /// <param name="importJob"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<Object>> ImportJobControllerReplaceByIdWithHttpInfoAsync(string id, ElnoNo.Model.ImportJob importJob = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            // verify the required parameter 'id' is set
            if (id == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'id' when calling ImportJobControllerApi->ImportJobControllerReplaceById");

            // The async form builds the same request as the synchronous replace.
            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            // to determine the Content-Type header
            string[] localVarHttpContentTypes = new string[] {
                "application/json"
            };

            // to determine the Accept header
            string[] localVarHttpHeaderAccepts = new string[] {
            };

            string localVarHttpContentType = ClientUtils.SelectHeaderContentType(localVarHttpContentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            string localVarHttpHeaderAccept = ClientUtils.SelectHeaderAccept(localVarHttpHeaderAccepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            localVarRequestOptions.PathParameters.Add("id", ClientUtils.ParameterToString(id)); // path parameter
            // The same unvalidated and nullable body is sent as in the synchronous form.
            localVarRequestOptions.Data = importJob;

            // authentication (basic) required
            // http basic authentication required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                // Same credential rule as the synchronous form.
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (access-token-header) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                // Same bearer rule as the synchronous form.
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            var localVarResponse = await this.AsynchronousClient.PutAsync<Object>("/import-jobs/{id}", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            // The check runs after the PUT completes.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("ImportJobControllerReplaceById", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where"> (optional)</param>
        /// <param name="importJobPartial"> (optional)</param>
        /// <returns>LoopbackCount</returns>
        public ElnoNo.Model.LoopbackCount ImportJobControllerUpdateAll(Dictionary<string, Object> where = null, ElnoNo.Model.ImportJobPartial importJobPartial = null)
        {
            // Returns the count model from the response, which is how many jobs the bulk update
            // reports.
            ElnoNo.Client.ApiResponse<ElnoNo.Model.LoopbackCount> localVarResponse = ImportJobControllerUpdateAllWithHttpInfo(where, importJobPartial);
            return localVarResponse.Data;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where"> (optional)</param>
        /// <param name="importJobPartial"> (optional)</param>
        /// <returns>ApiResponse of LoopbackCount</returns>
        public ElnoNo.Client.ApiResponse<ElnoNo.Model.LoopbackCount> ImportJobControllerUpdateAllWithHttpInfo(Dictionary<string, Object> where = null, ElnoNo.Model.ImportJobPartial importJobPartial = null)
        {
            // Bulk update sends a JSON body and reads a JSON count back, so both header lists
            // contain JSON.
            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            // to determine the Content-Type header
            string[] localVarHttpContentTypes = new string[] {
                "application/json"
            };

            // to determine the Accept header
            string[] localVarHttpHeaderAccepts = new string[] {
                "application/json"
            };

            string localVarHttpContentType = ClientUtils.SelectHeaderContentType(localVarHttpContentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            string localVarHttpHeaderAccept = ClientUtils.SelectHeaderAccept(localVarHttpHeaderAccepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // The filter travels in the query while the changes travel in the body. A null where
            // adds no filter, so the PATCH goes to the whole collection.
            if (where != null) localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "where", where));
            // The partial model is sent as the body. A null value is passed on unchanged.
            localVarRequestOptions.Data = importJobPartial;

            // authentication (basic) required
            // http basic authentication required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                // Same credential rule as the other calls.
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (access-token-header) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                // Same bearer rule as the other calls.
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            var localVarResponse = this.Client.Patch<ElnoNo.Model.LoopbackCount>("/import-jobs", localVarRequestOptions, this.Configuration);

            // The check runs after the server may already have applied the bulk change.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("ImportJobControllerUpdateAll", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where"> (optional)</param>
        /// <param name="importJobPartial"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of LoopbackCount</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Model.LoopbackCount> ImportJobControllerUpdateAllAsync(Dictionary<string, Object> where = null, ElnoNo.Model.ImportJobPartial importJobPartial = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            // Awaits the async form without capturing context and returns only the count.
            ElnoNo.Client.ApiResponse<ElnoNo.Model.LoopbackCount> localVarResponse = await ImportJobControllerUpdateAllWithHttpInfoAsync(where, importJobPartial, cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;

        }

        /// <summary>
        /// 
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where"> (optional)</param>
        /// <param name="importJobPartial"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (LoopbackCount)</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<ElnoNo.Model.LoopbackCount>> ImportJobControllerUpdateAllWithHttpInfoAsync(Dictionary<string, Object> where = null, ElnoNo.Model.ImportJobPartial importJobPartial = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            // The async form builds the same request as the synchronous bulk update.
            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            // to determine the Content-Type header
            string[] localVarHttpContentTypes = new string[] {
                "application/json"
            };

            // to determine the Accept header
            string[] localVarHttpHeaderAccepts = new string[] {
                "application/json"
            };

            string localVarHttpContentType = ClientUtils.SelectHeaderContentType(localVarHttpContentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            string localVarHttpHeaderAccept = ClientUtils.SelectHeaderAccept(localVarHttpHeaderAccepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // Same rule as the synchronous form: with no where, no filter is sent.
            if (where != null) localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "where", where));
            // Same nullable partial body as the synchronous form.
            localVarRequestOptions.Data = importJobPartial;

            // authentication (basic) required
            // http basic authentication required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                // Same credential rule as the synchronous form.
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (access-token-header) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                // Same bearer rule as the synchronous form.
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            var localVarResponse = await this.AsynchronousClient.PatchAsync<ElnoNo.Model.LoopbackCount>("/import-jobs", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            // The check runs after the PATCH completes.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("ImportJobControllerUpdateAll", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="id">Model Id</param>
        /// <param name="importJobPartial"> (optional)</param>
        /// <returns></returns>
        public void ImportJobControllerUpdateById(string id, ElnoNo.Model.ImportJobPartial importJobPartial = null)
        {
            // The id is required and the partial body is optional. The response is discarded.
            ImportJobControllerUpdateByIdWithHttpInfo(id, importJobPartial);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="id">Model Id</param>
        /// <param name="importJobPartial"> (optional)</param>
        /// <returns>ApiResponse of Object(void)</returns>
        public ElnoNo.Client.ApiResponse<Object> ImportJobControllerUpdateByIdWithHttpInfo(string id, ElnoNo.Model.ImportJobPartial importJobPartial = null)
        {
            // verify the required parameter 'id' is set
            if (id == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'id' when calling ImportJobControllerApi->ImportJobControllerUpdateById");

            // The id has been checked for null. An empty id is still placed in the path.
            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            // to determine the Content-Type header
            string[] localVarHttpContentTypes = new string[] {
                "application/json"
            };

            // to determine the Accept header
            string[] localVarHttpHeaderAccepts = new string[] {
            };

            // JSON body going out and no body expected back, so the accept list is empty.
            string localVarHttpContentType = ClientUtils.SelectHeaderContentType(localVarHttpContentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            string localVarHttpHeaderAccept = ClientUtils.SelectHeaderAccept(localVarHttpHeaderAccepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // The id in the path selects the single job to patch.
            localVarRequestOptions.PathParameters.Add("id", ClientUtils.ParameterToString(id)); // path parameter
            // Only the fields carried by the partial model are sent. A null model is passed on as
            // a null body.
            localVarRequestOptions.Data = importJobPartial;

            // authentication (basic) required
            // http basic authentication required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                // Same credential rule as the other calls.
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (access-token-header) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                // Same bearer rule as the other calls.
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            var localVarResponse = this.Client.Patch<Object>("/import-jobs/{id}", localVarRequestOptions, this.Configuration);

            // Single-item update failures surface only through this check.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("ImportJobControllerUpdateById", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="id">Model Id</param>
        /// <param name="importJobPartial"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of void</returns>
        public async System.Threading.Tasks.Task ImportJobControllerUpdateByIdAsync(string id, ElnoNo.Model.ImportJobPartial importJobPartial = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            // Awaits the async form and discards the response.
            await ImportJobControllerUpdateByIdWithHttpInfoAsync(id, importJobPartial, cancellationToken).ConfigureAwait(false);

        }

        /// <summary>
        /// 
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="id">Model Id</param>
        /// <param name="importJobPartial"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<Object>> ImportJobControllerUpdateByIdWithHttpInfoAsync(string id, ElnoNo.Model.ImportJobPartial importJobPartial = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            // verify the required parameter 'id' is set
            if (id == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'id' when calling ImportJobControllerApi->ImportJobControllerUpdateById");

            // The async form builds the same request as the synchronous single-item update.
            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            // to determine the Content-Type header
            string[] localVarHttpContentTypes = new string[] {
                "application/json"
            };

            // to determine the Accept header
            string[] localVarHttpHeaderAccepts = new string[] {
            };

            string localVarHttpContentType = ClientUtils.SelectHeaderContentType(localVarHttpContentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            string localVarHttpHeaderAccept = ClientUtils.SelectHeaderAccept(localVarHttpHeaderAccepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            localVarRequestOptions.PathParameters.Add("id", ClientUtils.ParameterToString(id)); // path parameter
            // Same nullable partial body as the synchronous form.
            localVarRequestOptions.Data = importJobPartial;

            // authentication (basic) required
            // http basic authentication required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                // Same credential rule as the synchronous form.
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (access-token-header) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                // Same bearer rule as the synchronous form.
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            var localVarResponse = await this.AsynchronousClient.PatchAsync<Object>("/import-jobs/{id}", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            // The check runs after the PATCH completes.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("ImportJobControllerUpdateById", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

    }
}
