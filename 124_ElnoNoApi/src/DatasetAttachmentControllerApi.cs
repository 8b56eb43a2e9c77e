using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ElnoNo.Client;
using ElnoNo.Model;

namespace ElnoNo.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public class DatasetAttachmentControllerApi : IDatasetAttachmentControllerApi, IDatasetAttachmentControllerApiSync,
        ElnoNo.Client.IApiAccessor, IDatasetAttachmentControllerApiAsync
    {
        /// <summary>
        /// Starts as a factory that never produces an exception. Every constructor replaces it with
        /// Configuration.DefaultExceptionFactory, so this default only matters if the property is
        /// later set back to it.
        /// </summary>
        private ElnoNo.Client.ExceptionFactory _exceptionFactory = (name, response) => null;

        /// <summary>
        /// Initializes a new instance of the <see cref="DatasetAttachmentControllerApi"/> class
        /// using Configuration.Default
        /// </summary>
        public DatasetAttachmentControllerApi() : this((string) null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DatasetAttachmentControllerApi"/> class
        /// using Configuration.Default
        /// </summary>
        /// <param name="basePath">The base path</param>
        public DatasetAttachmentControllerApi(String basePath)
        {
            // Combines GlobalConfiguration.Instance with a configuration that carries only the
            // base path, so credentials and token come from the global instance. Passing null
            // keeps a null BasePath in the new object.
            this.Configuration = ElnoNo.Client.Configuration.MergeConfigurations(
                ElnoNo.Client.GlobalConfiguration.Instance,
                new ElnoNo.Client.Configuration {BasePath = basePath}
            );

            // Two separate client instances are built from the merged base path, one for the sync
            // methods and one for the async ones; replacing one property later does not affect the
            // other.
            this.Client = new ElnoNo.Client.ApiClient(this.Configuration.BasePath);
            this.AsynchronousClient = new ElnoNo.Client.ApiClient(this.Configuration.BasePath);
            this.ExceptionFactory = ElnoNo.Client.Configuration.DefaultExceptionFactory;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DatasetAttachmentControllerApi"/> class using Configuration object
        /// </summary>
        /// <param name="configuration">An instance of Configuration</param>
        public DatasetAttachmentControllerApi(ElnoNo.Client.Configuration configuration)
        {
            // Rejected up front, before any merge, so a missing configuration fails at
            // construction rather than on the first request.
            if (configuration == null) throw new ArgumentNullException("configuration");

            // The supplied configuration is combined with the global instance rather than used
            // directly.
            this.Configuration = ElnoNo.Client.Configuration.MergeConfigurations(
                ElnoNo.Client.GlobalConfiguration.Instance,
                configuration
            );

            this.Client = new ElnoNo.Client.ApiClient(this.Configuration.BasePath);
            this.AsynchronousClient = new ElnoNo.Client.ApiClient(this.Configuration.BasePath);
            this.ExceptionFactory = ElnoNo.Client.Configuration.DefaultExceptionFactory;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DatasetAttachmentControllerApi"/> class
        /// using a Configuration object and client instance.
        /// </summary>
        /// <param name="client">The client interface for synchronous API access.</param>
        /// <param name="asyncClient">The client interface for asynchronous API access.</param>
        /// <param name="configuration">The configuration object.</param>
        public DatasetAttachmentControllerApi(ElnoNo.Client.ISynchronousClient client,
            ElnoNo.Client.IAsynchronousClient asyncClient,
            ElnoNo.Client.IReadableConfiguration configuration)
        {
            // All three arguments are required because this constructor builds nothing itself.
            if (client == null) throw new ArgumentNullException("client");
            if (asyncClient == null) throw new ArgumentNullException("asyncClient");
            if (configuration == null) throw new ArgumentNullException("configuration");

            this.Client = client;
            this.AsynchronousClient = asyncClient;
            // Used as given, without combining it with GlobalConfiguration.Instance, so
            // credentials must already be present in this object.
            this.Configuration = configuration;
            // Every constructor installs the same default factory, so failed responses raise
            // errors unless the caller replaces it.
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
            // Reads from whatever Configuration currently holds, which may differ from the base
            // path the clients were built with if Configuration was reassigned.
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
                // Only a single-target delegate is accepted, because invoking a multicast delegate
                // returns just the last target's result and any earlier exceptions it built would
                // be lost. The check runs on every read, so each API call below fails here if a
                // combined delegate was assigned.
                if (_exceptionFactory != null && _exceptionFactory.GetInvocationList().Length > 1)
                {
                    throw new InvalidOperationException("Multicast delegate for ExceptionFactory is unsupported.");
                }

                return _exceptionFactory;
            }
            // Accepts null, which turns off response-to-exception mapping in every call; a
            // multicast delegate is accepted here but rejected on the next read.
            set { _exceptionFactory = value; }
        }

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Dataset id</param>
        /// <returns>Attachment</returns>
        public ElnoNo.Model.Attachment DatasetAttachmentControllerCreate(string guid)
        {
            // The HttpInfo variant has already checked the response through ExceptionFactory, so
            // only the body is needed here.
            ElnoNo.Client.ApiResponse<ElnoNo.Model.Attachment> localVarResponse =
                DatasetAttachmentControllerCreateWithHttpInfo(guid);
            // Status and headers are dropped; callers needing them should use
            // DatasetAttachmentControllerCreateWithHttpInfo.
            return localVarResponse.Data;
        }

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Dataset id</param>
        /// <returns>ApiResponse of Attachment</returns>
        public ElnoNo.Client.ApiResponse<ElnoNo.Model.Attachment>
            DatasetAttachmentControllerCreateWithHttpInfo(string guid)
        {
            // verify the required parameter 'guid' is set
            if (guid == null)
                throw new ElnoNo.Client.ApiException(400,
                    "Missing required parameter 'guid' when calling DatasetAttachmentControllerApi->DatasetAttachmentControllerCreate");

            // A fresh options object per call, so headers and parameters from one request never
            // carry into the next.
            ElnoNo.Client.RequestOptions localVarRequestOptions =
                new ElnoNo.Client.RequestOptions();

            // The upload endpoint is declared as multipart; the chosen value goes into the
            // Content-Type header.
            string[] _contentTypes = new string[] {
                "multipart/form-data"
            };

            // to determine the Content-Type header
            String localVarHttpContentType =
                ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            // Content-Type is only set when a value was chosen from the list.
            if (localVarHttpContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            string[] _accepts = new string[] {
                "application/json"
            };

            // to determine the Accept header
            String localVarHttpHeaderAccept =
                ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // The key must match the {guid} placeholder in the path template passed to Post below.
            localVarRequestOptions.PathParameters.Add("guid",
                ElnoNo.Client.ClientUtils.ParameterToString(guid)); // path parameter

            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) ||
                !String.IsNullOrEmpty(this.Configuration.Password))
            {
                // Username and password are joined with a colon before encoding, e.g. "u" and "p"
                // become "u:p", sent as "Basic dTpw". Either one being non-empty is enough to send
                // the header; a null half concatenates as an empty string, so "u" alone gives
                // "u:".
                localVarRequestOptions.HeaderParameters.Add("Authorization",
                    "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username
                                                                               + ":" + this.Configuration.Password));
            }

            // authentication (bearer) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                // Added after the basic header, so a configuration holding both credentials and a
                // token contributes two Authorization entries to the same header collection.
                localVarRequestOptions.HeaderParameters.Add("Authorization",
                    "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            var localVarResponse = this.Client.Post<ElnoNo.Model.Attachment>(
                "/datasets/{guid}/attachments", localVarRequestOptions, this.Configuration);

            // ExceptionFactory is read through the property, so a multicast delegate raises
            // InvalidOperationException here after the request has already been sent. A null
            // factory skips checking and hands back the raw response whatever its status.
            if (ExceptionFactory != null)
            {
                // The operation name passed here lets the factory word its message per endpoint;
                // returning null means the response is treated as success.
                Exception exception = ExceptionFactory("DatasetAttachmentControllerCreate", localVarResponse);
                if (exception != null) throw exception;
            }

            // The full response is returned only after the factory declined to produce an
            // exception.
            return localVarResponse;
        }

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Dataset id</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of Attachment</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Model.Attachment>
            DatasetAttachmentControllerCreateAsync(string guid, System.Threading.CancellationToken cancellationToken =
                default(global::System.Threading.CancellationToken))
        {
            // ConfigureAwait(false) avoids resuming on the caller's synchronization context, which
            // keeps blocking callers from deadlocking on this task.
            ElnoNo.Client.ApiResponse<ElnoNo.Model.Attachment> localVarResponse =
                await DatasetAttachmentControllerCreateWithHttpInfoAsync(guid, cancellationToken)
                    .ConfigureAwait(false);
            return localVarResponse.Data;
        }

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Dataset id</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (Attachment)</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<ElnoNo.Model.Attachment>>
            DatasetAttachmentControllerCreateWithHttpInfoAsync(string guid,
                System.Threading.CancellationToken cancellationToken =
                    default(global::System.Threading.CancellationToken))
        {
            // verify the required parameter 'guid' is set
            if (guid == null)
                throw new ElnoNo.Client.ApiException(400,
                    "Missing required parameter 'guid' when calling DatasetAttachmentControllerApi->DatasetAttachmentControllerCreate");

            // Same request shape as the synchronous create; the two must be kept in step when
            // either changes.
            ElnoNo.Client.RequestOptions localVarRequestOptions =
                new ElnoNo.Client.RequestOptions();

            string[] _contentTypes = new string[] {
                "multipart/form-data"
            };

            // to determine the Content-Type header
            String localVarHttpContentType =
                ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            string[] _accepts = new string[] {
                "application/json"
            };

            // to determine the Accept header
            String localVarHttpHeaderAccept =
                ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // Key must match the {guid} placeholder in the path passed to PostAsync.
            localVarRequestOptions.PathParameters.Add("guid",
                ElnoNo.Client.ClientUtils.ParameterToString(guid)); // path parameter

            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) ||
                !String.IsNullOrEmpty(this.Configuration.Password))
            {
                // Same basic-credential rule as the synchronous create: either non-empty part
                // triggers the header.
                localVarRequestOptions.HeaderParameters.Add("Authorization",
                    "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username
                                                                               + ":" + this.Configuration.Password));
            }

            // authentication (bearer) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization",
                    "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            var localVarResponse = await this.AsynchronousClient.PostAsync<ElnoNo.Model.Attachment>(
                "/datasets/{guid}/attachments", localVarRequestOptions, this.Configuration,
                cancellationToken).ConfigureAwait(false);

            // The token only reaches the transport call; the factory check runs after the awaited
            // response.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("DatasetAttachmentControllerCreate", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Dataset id</param>
        /// <param name="where">Filter defining where clause (optional)</param>
        /// <returns>LoopbackCount</returns>
        public ElnoNo.Model.LoopbackCount DatasetAttachmentControllerDelete(string guid,
            Dictionary<String, Object> @where = null)
        {
            // Returns only the body, here a count model.
            ElnoNo.Client.ApiResponse<ElnoNo.Model.LoopbackCount> localVarResponse =
                DatasetAttachmentControllerDeleteWithHttpInfo(guid, @where);
            return localVarResponse.Data;
        }

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Dataset id</param>
        /// <param name="where">Filter defining where clause (optional)</param>
        /// <returns>ApiResponse of LoopbackCount</returns>
        public ElnoNo.Client.ApiResponse<ElnoNo.Model.LoopbackCount>
            DatasetAttachmentControllerDeleteWithHttpInfo(string guid,
                Dictionary<String, Object> @where = null)
        {
            // verify the required parameter 'guid' is set
            if (guid == null)
                throw new ElnoNo.Client.ApiException(400,
                    "Missing required parameter 'guid' when calling DatasetAttachmentControllerApi->DatasetAttachmentControllerDelete");

            // Delete sends no body, so the content-type list below is empty.
            ElnoNo.Client.RequestOptions localVarRequestOptions =
                new ElnoNo.Client.RequestOptions();

            // Empty on purpose; the guard that follows leaves Content-Type unset if nothing is
            // selected.
            string[] _contentTypes = new string[] {
            };

            // to determine the Content-Type header
            String localVarHttpContentType =
                ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            string[] _accepts = new string[] {
                "application/json"
            };

            // to determine the Accept header
            String localVarHttpHeaderAccept =
                ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            localVarRequestOptions.PathParameters.Add("guid",
                ElnoNo.Client.ClientUtils.ParameterToString(guid)); // path parameter
            // The where filter is optional; when null, no where query parameter is sent at all, so
            // the request is not narrowed by any filter.
            if (@where != null)
            {
                // The empty first argument and the name "where" are passed to ParameterToMultiMap,
                // which yields the query entries added here.
                localVarRequestOptions.QueryParameters.Add(
                    ElnoNo.Client.ClientUtils.ParameterToMultiMap("", "where", @where));
            }

            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) ||
                !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization",
                    "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username
                                                                               + ":" + this.Configuration.Password));
            }

            // authentication (bearer) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization",
                    "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            var localVarResponse = this.Client.Delete<ElnoNo.Model.LoopbackCount>(
                "/datasets/{guid}/attachments", localVarRequestOptions, this.Configuration);

            if (ExceptionFactory != null)
            {
                // The factory sees the operation name "DatasetAttachmentControllerDelete" for both
                // sync and async paths.
                Exception exception = ExceptionFactory("DatasetAttachmentControllerDelete", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Dataset id</param>
        /// <param name="where">Filter defining where clause (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of LoopbackCount</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Model.LoopbackCount>
            DatasetAttachmentControllerDeleteAsync(string guid, Dictionary<String, Object> @where = null,
                System.Threading.CancellationToken cancellationToken =
                    default(global::System.Threading.CancellationToken))
        {
            // Awaited with ConfigureAwait(false) for the same reason as the other async wrappers.
            ElnoNo.Client.ApiResponse<ElnoNo.Model.LoopbackCount> localVarResponse =
                await DatasetAttachmentControllerDeleteWithHttpInfoAsync(guid, @where, cancellationToken)
                    .ConfigureAwait(false);
            return localVarResponse.Data;
        }

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Dataset id</param>
        /// <param name="where">Filter defining where clause (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (LoopbackCount)</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<ElnoNo.Model.LoopbackCount
        >>
            DatasetAttachmentControllerDeleteWithHttpInfoAsync(string guid, Dictionary<String, Object> @where = null,
                System.Threading.CancellationToken cancellationToken =
                    default(global::System.Threading.CancellationToken))
        {
            // verify the required parameter 'guid' is set
            if (guid == null)
                throw new ElnoNo.Client.ApiException(400,
                    "Missing required parameter 'guid' when calling DatasetAttachmentControllerApi->DatasetAttachmentControllerDelete");

            // Mirrors the synchronous delete; where handling and headers must match it.
            ElnoNo.Client.RequestOptions localVarRequestOptions =
                new ElnoNo.Client.RequestOptions();

            string[] _contentTypes = new string[] {
            };

            // to determine the Content-Type header
            String localVarHttpContentType =
                ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            string[] _accepts = new string[] {
                "application/json"
            };

            // to determine the Accept header
            String localVarHttpHeaderAccept =
                ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            localVarRequestOptions.PathParameters.Add("guid",
                ElnoNo.Client.ClientUtils.ParameterToString(guid)); // path parameter
            // A null where sends no query parameter, matching the synchronous delete.
            if (@where != null)
            {
                localVarRequestOptions.QueryParameters.Add(
                    ElnoNo.Client.ClientUtils.ParameterToMultiMap("", "where", @where));
            }

            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) ||
                !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization",
                    "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username
                                                                               + ":" + this.Configuration.Password));
            }

            // authentication (bearer) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization",
                    "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            var localVarResponse = await this.AsynchronousClient.DeleteAsync<ElnoNo.Model.LoopbackCount>(
                "/datasets/{guid}/attachments", localVarRequestOptions, this.Configuration,
                cancellationToken).ConfigureAwait(false);

            // Checked after the awaited call; a cancelled token ends the await before this runs.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("DatasetAttachmentControllerDelete", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="atguid">Attachment id</param>
        public void DatasetAttachmentControllerDownloadAttachment(string atguid)
        {
            // The response, including any downloaded body, is discarded; callers needing the
            // content must call the HttpInfo variant.
            DatasetAttachmentControllerDownloadAttachmentWithHttpInfo(atguid);
        }

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="atguid">Attachment id</param>
        /// <returns>ApiResponse of Object(void)</returns>
        public ElnoNo.Client.ApiResponse<Object>
            DatasetAttachmentControllerDownloadAttachmentWithHttpInfo(string atguid)
        {
            // verify the required parameter 'atguid' is set
            if (atguid == null)
                throw new ElnoNo.Client.ApiException(400,
                    "Missing required parameter 'atguid' when calling DatasetAttachmentControllerApi->DatasetAttachmentControllerDownloadAttachment");

            // Download takes only the attachment id; the dataset id is not part of this path.
            ElnoNo.Client.RequestOptions localVarRequestOptions =
                new ElnoNo.Client.RequestOptions();

            string[] _contentTypes = new string[] {
            };

            // to determine the Content-Type header
            String localVarHttpContentType =
                ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // Asks for binary content, unlike the JSON endpoints in this class.
            string[] _accepts = new string[] {
                "application/octet-stream"
            };

            // to determine the Accept header
            String localVarHttpHeaderAccept =
                ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // Key must match the {atguid} placeholder in "/attachments/{atguid}/download".
            localVarRequestOptions.PathParameters.Add("atguid",
                ElnoNo.Client.ClientUtils.ParameterToString(atguid)); // path parameter

            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) ||
                !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization",
                    "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username
                                                                               + ":" + this.Configuration.Password));
            }

            // authentication (bearer) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization",
                    "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            var localVarResponse = this.Client.Get<Object>("/attachments/{atguid}/download",
                localVarRequestOptions, this.Configuration);

            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("DatasetAttachmentControllerDownloadAttachment", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="atguid">Attachment id</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of void</returns>
        public async System.Threading.Tasks.Task
            DatasetAttachmentControllerDownloadAttachmentAsync(string atguid,
                System.Threading.CancellationToken cancellationToken =
                    default(global::System.Threading.CancellationToken))
        {
            // The response is awaited only so failures surface; nothing is returned.
            await DatasetAttachmentControllerDownloadAttachmentWithHttpInfoAsync(atguid, cancellationToken)
                .ConfigureAwait(false);
        }

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="atguid">Attachment id</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<Object>>
            DatasetAttachmentControllerDownloadAttachmentWithHttpInfoAsync(string atguid,
                System.Threading.CancellationToken cancellationToken =
                    default(global::System.Threading.CancellationToken))
        {
            // verify the required parameter 'atguid' is set
            if (atguid == null)
                throw new ElnoNo.Client.ApiException(400,
                    "Missing required parameter 'atguid' when calling DatasetAttachmentControllerApi->DatasetAttachmentControllerDownloadAttachment");

            // Mirrors the synchronous download; both must change together.
            ElnoNo.Client.RequestOptions localVarRequestOptions =
                new ElnoNo.Client.RequestOptions();

            string[] _contentTypes = new string[] {
            };

            // to determine the Content-Type header
            String localVarHttpContentType =
                ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            string[] _accepts = new string[] {
                "application/octet-stream"
            };

            // to determine the Accept header
            String localVarHttpHeaderAccept =
                ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            localVarRequestOptions.PathParameters.Add("atguid",
                ElnoNo.Client.ClientUtils.ParameterToString(atguid)); // path parameter

            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) ||
                !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization",
                    "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username
                                                                               + ":" + this.Configuration.Password));
            }

            // authentication (bearer) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization",
                    "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            var localVarResponse = await this.AsynchronousClient.GetAsync<Object>(
                "/attachments/{atguid}/download", localVarRequestOptions, this.Configuration,
                cancellationToken).ConfigureAwait(false);

            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("DatasetAttachmentControllerDownloadAttachment", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Dataset id</param>
        /// <param name="filter">Filter defining fields and include - must be a JSON-encoded string ({\&quot;something\&quot;:\&quot;value\&quot;}) (optional)</param>
        /// <returns>List&lt;Attachment&gt;</returns>
        public List<ElnoNo.Model.Attachment> DatasetAttachmentControllerFind(string guid,
            Dictionary<String, Object> filter = null)
        {
            // Returns only the list; an error response has already been turned into an exception
            // by then.
            ElnoNo.Client.ApiResponse<List<ElnoNo.Model.Attachment>> localVarResponse =
                DatasetAttachmentControllerFindWithHttpInfo(guid, filter);
            return localVarResponse.Data;
        }

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Dataset id</param>
        /// <param name="filter">Filter defining fields and include - must be a JSON-encoded string ({\&quot;something\&quot;:\&quot;value\&quot;}) (optional)</param>
        /// <returns>ApiResponse of List&lt;Attachment&gt;</returns>
        public ElnoNo.Client.ApiResponse<List<ElnoNo.Model.Attachment>>
            DatasetAttachmentControllerFindWithHttpInfo(string guid,
                Dictionary<String, Object> filter = null)
        {
            // verify the required parameter 'guid' is set
            if (guid == null)
                throw new ElnoNo.Client.ApiException(400,
                    "Missing required parameter 'guid' when calling DatasetAttachmentControllerApi->DatasetAttachmentControllerFind");

            // Find is a GET with no body, so no content type is listed.
            ElnoNo.Client.RequestOptions localVarRequestOptions =
                new ElnoNo.Client.RequestOptions();

            string[] _contentTypes = new string[] {
            };

            // to determine the Content-Type header
            String localVarHttpContentType =
                ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            string[] _accepts = new string[] {
                "application/json"
            };

            // to determine the Accept header
            String localVarHttpHeaderAccept =
                ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            localVarRequestOptions.PathParameters.Add("guid",
                ElnoNo.Client.ClientUtils.ParameterToString(guid)); // path parameter
            // Filter is optional; when null, no filter query parameter is sent.
            if (filter != null)
            {
                // Passed as a dictionary and flattened by ParameterToMultiMap under the name
                // "filter", not sent as a pre-encoded string.
                localVarRequestOptions.QueryParameters.Add(
                    ElnoNo.Client.ClientUtils.ParameterToMultiMap("", "filter", filter));
            }

            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) ||
                !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization",
                    "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username
                                                                               + ":" + this.Configuration.Password));
            }

            // authentication (bearer) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization",
                    "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            var localVarResponse = this.Client.Get<List<ElnoNo.Model.Attachment>>(
                "/datasets/{guid}/attachments", localVarRequestOptions, this.Configuration);

            if (ExceptionFactory != null)
            {
                // The name "DatasetAttachmentControllerFind" is shared by sync and async so one
                // factory rule covers both.
                Exception exception =
                    ExceptionFactory("DatasetAttachmentControllerFind", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Dataset id</param>
        /// <param name="filter">Filter defining fields and include - must be a JSON-encoded string ({\&quot;something\&quot;:\&quot;value\&quot;}) (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of List&lt;Attachment&gt;</returns>
        public async System.Threading.Tasks.Task<List<ElnoNo.Model.Attachment>>
            DatasetAttachmentControllerFindAsync(string guid, Dictionary<String, Object> filter = null,
                System.Threading.CancellationToken cancellationToken =
                    default(global::System.Threading.CancellationToken))
        {
            // ConfigureAwait(false) for the same reason as the other async wrappers.
            ElnoNo.Client.ApiResponse<List<ElnoNo.Model.Attachment>> localVarResponse =
                await DatasetAttachmentControllerFindWithHttpInfoAsync(guid, filter, cancellationToken)
                    .ConfigureAwait(false);
            return localVarResponse.Data;
        }

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Dataset id</param>
        /// <param name="filter">Filter defining fields and include - must be a JSON-encoded string ({\&quot;something\&quot;:\&quot;value\&quot;}) (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (List&lt;Attachment&gt;)</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<List<ElnoNo.Model.Attachment
        >>>
            DatasetAttachmentControllerFindWithHttpInfoAsync(string guid, Dictionary<String, Object> filter = null,
                System.Threading.CancellationToken cancellationToken =
                    default(global::System.Threading.CancellationToken))
        {
            // verify the required parameter 'guid' is set
            if (guid == null)
                throw new ElnoNo.Client.ApiException(400,
                    "Missing required parameter 'guid' when calling DatasetAttachmentControllerApi->DatasetAttachmentControllerFind");

            // Mirrors the synchronous find; filter handling must stay identical.
            ElnoNo.Client.RequestOptions localVarRequestOptions =
                new ElnoNo.Client.RequestOptions();

            string[] _contentTypes = new string[] {
            };

            // to determine the Content-Type header
            String localVarHttpContentType =
                ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            string[] _accepts = new string[] {
                "application/json"
            };

            // to determine the Accept header
            String localVarHttpHeaderAccept =
                ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            localVarRequestOptions.PathParameters.Add("guid",
                ElnoNo.Client.ClientUtils.ParameterToString(guid)); // path parameter
            // A null filter sends no query parameter, matching the synchronous find.
            if (filter != null)
            {
                localVarRequestOptions.QueryParameters.Add(
                    ElnoNo.Client.ClientUtils.ParameterToMultiMap("", "filter", filter));
            }

            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) ||
                !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization",
                    "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username
                                                                               + ":" + this.Configuration.Password));
            }

            // authentication (bearer) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization",
                    "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            var localVarResponse = await this.AsynchronousClient.GetAsync<List<ElnoNo.Model.Attachment>>(
                "/datasets/{guid}/attachments", localVarRequestOptions, this.Configuration,
                cancellationToken).ConfigureAwait(false);

            if (ExceptionFactory != null)
            {
                Exception exception =
                    ExceptionFactory("DatasetAttachmentControllerFind", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Dataset id</param>
        /// <param name="where">Filter defining where clause (optional)</param>
        /// <param name="attachmentPartial">An object of partial model data (optional)</param>
        /// <returns>LoopbackCount</returns>
        public ElnoNo.Model.LoopbackCount DatasetAttachmentControllerPatch(string guid,
            Dictionary<String, Object> @where = null,
            ElnoNo.Model.AttachmentPartial attachmentPartial = null)
        {
            // Returns only the count body from the patch response.
            ElnoNo.Client.ApiResponse<ElnoNo.Model.LoopbackCount> localVarResponse =
                DatasetAttachmentControllerPatchWithHttpInfo(guid, @where, attachmentPartial);
            return localVarResponse.Data;
        }

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Dataset id</param>
        /// <param name="where">Filter defining where clause (optional)</param>
        /// <param name="attachmentPartial">An object of partial model data (optional)</param>
        /// <returns>ApiResponse of LoopbackCount</returns>
        public ElnoNo.Client.ApiResponse<ElnoNo.Model.LoopbackCount>
            DatasetAttachmentControllerPatchWithHttpInfo(string guid,
                Dictionary<String, Object> @where = null,
                ElnoNo.Model.AttachmentPartial attachmentPartial = null)
        {
            // verify the required parameter 'guid' is set
            if (guid == null)
                throw new ElnoNo.Client.ApiException(400,
                    "Missing required parameter 'guid' when calling DatasetAttachmentControllerApi->DatasetAttachmentControllerPatch");

            // Patch carries a JSON body and an optional where query, unlike delete, which has no
            // body.
            ElnoNo.Client.RequestOptions localVarRequestOptions =
                new ElnoNo.Client.RequestOptions();

            string[] _contentTypes = new string[] {
                "application/json"
            };

            // to determine the Content-Type header
            String localVarHttpContentType =
                ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            string[] _accepts = new string[] {
                "application/json"
            };

            // to determine the Accept header
            String localVarHttpHeaderAccept =
                ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            localVarRequestOptions.PathParameters.Add("guid",
                ElnoNo.Client.ClientUtils.ParameterToString(guid)); // path parameter
            // Without where, no query parameter is sent, so the request is not narrowed by any
            // filter.
            if (@where != null)
            {
                localVarRequestOptions.QueryParameters.Add(
                    ElnoNo.Client.ClientUtils.ParameterToMultiMap("", "where", @where));
            }

            // Set even when null, since attachmentPartial is optional.
            localVarRequestOptions.Data = attachmentPartial;

            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) ||
                !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization",
                    "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username
                                                                               + ":" + this.Configuration.Password));
            }

            // authentication (bearer) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization",
                    "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            var localVarResponse = this.Client.Patch<ElnoNo.Model.LoopbackCount>(
                "/datasets/{guid}/attachments", localVarRequestOptions, this.Configuration);

            if (ExceptionFactory != null)
            {
                // Factory receives "DatasetAttachmentControllerPatch" for both sync and async
                // calls.
                Exception exception = ExceptionFactory("DatasetAttachmentControllerPatch", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Dataset id</param>
        /// <param name="where">Filter defining where clause (optional)</param>
        /// <param name="attachmentPartial">An object of partial model data (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of LoopbackCount</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Model.LoopbackCount>
            DatasetAttachmentControllerPatchAsync(string guid, Dictionary<String, Object> @where = null,
                ElnoNo.Model.AttachmentPartial attachmentPartial = null,
                System.Threading.CancellationToken cancellationToken =
                    default(global::System.Threading.CancellationToken))
        {
            // ConfigureAwait(false) for the same reason as the other async wrappers.
            ElnoNo.Client.ApiResponse<ElnoNo.Model.LoopbackCount> localVarResponse =
                await DatasetAttachmentControllerPatchWithHttpInfoAsync(guid, @where, attachmentPartial,
                    cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;
        }

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Dataset id</param>
        /// <param name="where">Filter defining where clause (optional)</param>
        /// <param name="attachmentPartial">An object of partial model data (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (LoopbackCount)</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<ElnoNo.Model.LoopbackCount
        >>
            DatasetAttachmentControllerPatchWithHttpInfoAsync(string guid, Dictionary<String, Object> @where = null,
                ElnoNo.Model.AttachmentPartial attachmentPartial = null,
                System.Threading.CancellationToken cancellationToken =
                    default(global::System.Threading.CancellationToken))
        {
            // verify the required parameter 'guid' is set
            if (guid == null)
                throw new ElnoNo.Client.ApiException(400,
                    "Missing required parameter 'guid' when calling DatasetAttachmentControllerApi->DatasetAttachmentControllerPatch");

            // Mirrors the synchronous patch; where, body and headers must stay in step.
            ElnoNo.Client.RequestOptions localVarRequestOptions =
                new ElnoNo.Client.RequestOptions();

            string[] _contentTypes = new string[] {
                "application/json"
            };

            // to determine the Content-Type header
            String localVarHttpContentType =
                ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            string[] _accepts = new string[] {
                "application/json"
            };

            // to determine the Accept header
            String localVarHttpHeaderAccept =
                ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            localVarRequestOptions.PathParameters.Add("guid",
                ElnoNo.Client.ClientUtils.ParameterToString(guid)); // path parameter
            if (@where != null)
            {
                localVarRequestOptions.QueryParameters.Add(
                    ElnoNo.Client.ClientUtils.ParameterToMultiMap("", "where", @where));
            }

            // May be null, as in the synchronous patch.
            localVarRequestOptions.Data = attachmentPartial;

            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) ||
                !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization",
                    "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username
                                                                               + ":" + this.Configuration.Password));
            }

            // authentication (bearer) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization",
                    "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            var localVarResponse = await this.AsynchronousClient.PatchAsync<ElnoNo.Model.LoopbackCount>(
                "/datasets/{guid}/attachments", localVarRequestOptions, this.Configuration,
                cancellationToken).ConfigureAwait(false);

            // Runs after the awaited call; a factory exception is thrown from the returned task.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("DatasetAttachmentControllerPatch", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }
    }
}
