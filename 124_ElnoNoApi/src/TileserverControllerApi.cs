using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RestSharp;

using ElnoNo.Client;
using ElnoNo.Model;

namespace ElnoNo.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public class TileserverControllerApi : ITileserverControllerApi, ITileserverControllerApiSync, ElnoNo.Client.IApiAccessor, ITileserverControllerApiAsync
    {
        /// <summary>
        /// The default factory returns null for every response, so nothing is thrown on a failed
        /// call until a real factory is assigned. Every constructor replaces it with
        /// Configuration.DefaultExceptionFactory.
        /// </summary>
        private ExceptionFactory _exceptionFactory = (name, response) => null;

        /// <summary>
        /// Initializes a new instance of the <see cref="TileserverControllerApi"/> class
        /// using Configuration.Default.BasePath
        /// </summary>
        public TileserverControllerApi() : this((string) null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TileserverControllerApi"/> class
        /// </summary>
        public TileserverControllerApi(string basePath)
        {
            // The global instance supplies defaults, and the BasePath given here overrides it. A
            // null basePath leaves the global BasePath in effect, which is how the parameterless
            // constructor gets its path.
            this.Configuration = ElnoNo.Client.Configuration.MergeConfigurations(
                ElnoNo.Client.GlobalConfiguration.Instance,
                new ElnoNo.Client.Configuration { BasePath = basePath }
            );
            // The blocking and asynchronous clients are separate instances built from the same
            // merged BasePath. Replacing one property later does not change the other.
            this.Client = new ElnoNo.Client.ApiClient(this.Configuration.BasePath);
            this.AsynchronousClient = new ElnoNo.Client.ApiClient(this.Configuration.BasePath);
            // This installs the library's default translation of error responses into exceptions,
            // replacing the null-returning field default.
            this.ExceptionFactory = ElnoNo.Client.Configuration.DefaultExceptionFactory;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TileserverControllerApi"/> class
        /// using a Configuration object
        /// </summary>
        /// <param name="configuration">An instance of Configuration</param>
        /// <returns></returns>
        public TileserverControllerApi(ElnoNo.Client.Configuration configuration)
        {
            // The null check must come before the merge, because the merge would otherwise receive
            // a null override.
            if (configuration == null) throw new ArgumentNullException("configuration");

            // The caller's settings are layered over the global instance. Values not set on the
            // passed object fall back to the global ones.
            this.Configuration = ElnoNo.Client.Configuration.MergeConfigurations(
                ElnoNo.Client.GlobalConfiguration.Instance,
                configuration
            );
            this.Client = new ElnoNo.Client.ApiClient(this.Configuration.BasePath);
            this.AsynchronousClient = new ElnoNo.Client.ApiClient(this.Configuration.BasePath);
            ExceptionFactory = ElnoNo.Client.Configuration.DefaultExceptionFactory;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TileserverControllerApi"/> class
        /// using a client instance.
        /// </summary>
        /// <param name="client">The client interface for synchronous API access.</param>
        /// <param name="asyncClient">The client interface for asynchronous API access.</param>
        /// <param name="configuration">The configuration object.</param>
        public TileserverControllerApi(ElnoNo.Client.ISynchronousClient client,ElnoNo.Client.IAsynchronousClient asyncClient, ElnoNo.Client.IReadableConfiguration configuration)
        {
            // All three dependencies are required. A null here would otherwise surface only later,
            // as a NullReferenceException on the first request.
            if (client == null) throw new ArgumentNullException("client");
            if (asyncClient == null) throw new ArgumentNullException("asyncClient");
            if (configuration == null) throw new ArgumentNullException("configuration");

            // The injected clients are used as given, with no BasePath copied into them. They must
            // already point at the intended server.
            this.Client = client;
            this.AsynchronousClient = asyncClient;
            // Unlike the other constructors, this one does not merge with the global instance.
            // Only what this configuration holds is used for credentials and the base path.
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
            // This reads the current Configuration, so a later assignment to the Configuration
            // property changes the result. The base path held by Client and AsynchronousClient
            // does not change with it.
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
                // A multicast delegate would return only the last handler's exception and silently
                // drop the others. Rejecting it here, at read time, keeps exactly one decision per
                // response. Because the check runs on every read, a combined delegate set through
                // the setter fails at the next API call rather than at assignment.
                if (_exceptionFactory != null && _exceptionFactory.GetInvocationList().Length > 1)
                {
                    // This throws InvalidOperationException, not ApiException, so callers that
                    // catch only ApiException will not catch it.
                    throw new InvalidOperationException("Multicast delegate for ExceptionFactory is unsupported.");
                }
                // This may be null if a caller assigned null. Each call site checks for null and
                // then skips error translation entirely.
                return _exceptionFactory;
            }
            // The setter does not validate its value. The single-delegate rule is enforced only by
            // the getter above.
            set { _exceptionFactory = value; }
        }

        /// <summary>
        /// Gets the browse a TileServer&#39;s directory for image file
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid"></param>
        /// <param name="relativepath"> (optional)</param>
        /// <returns>TileServerDirectory</returns>
        public TileServerDirectory TileserverControllerBrowse (string guid, string relativepath = null)
        {
             // This is a thin wrapper that keeps only the deserialized body. Status code and
             // headers are dropped, and failures arrive only as exceptions from the WithHttpInfo
             // call.
             ApiResponse<TileServerDirectory> localVarResponse = TileserverControllerBrowseWithHttpInfo(guid, relativepath);
             return localVarResponse.Data;
        }

        /// <summary>
        /// Gets the browse a TileServer&#39;s directory for image file
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid"></param>
        /// <param name="relativepath"> (optional)</param>
        /// <returns>ApiResponse of TileServerDirectory</returns>
        public ApiResponse< TileServerDirectory > TileserverControllerBrowseWithHttpInfo (string guid, string relativepath = null)
        {
            // verify the required parameter 'guid' is set
            if (guid == null)
                throw new ApiException(400, "Missing required parameter 'guid' when calling TileserverControllerApi->TileserverControllerBrowse");

            // The {guid} placeholder is filled from PathParameters by the client when the request
            // is built. The name added below must stay "guid" to match it.
            var localVarPath = "/tileservers/{guid}/browse";
            RequestOptions localVarRequestOptions = new RequestOptions();

            // to determine the Content-Type header
            String[] localVarHttpContentTypes = new String[] {
            };
            // The browse request sends no body, so its content-type list is empty. A header is
            // added only if the selection yields a value.
            String localVarHttpContentType = ClientUtils.SelectHeaderContentType(localVarHttpContentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String[] localVarHttpHeaderAccepts = new String[] {
                "application/json"
            };
            // Only JSON is accepted, matching the TileServerDirectory deserialization below.
            String localVarHttpHeaderAccept = ClientUtils.SelectHeaderAccept(localVarHttpHeaderAccepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // The guid was checked for null above. An empty string still passes that check and
            // produces an empty path segment.
            localVarRequestOptions.PathParameters.Add("guid", ClientUtils.ParameterToString(guid)); // path parameter
            // When relativepath is null, the query key is left out entirely rather than sent
            // empty. The server then browses its own default location.
            if (relativepath != null) localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "relativepath", relativepath)); // query parameter

            // authentication (basicAuth) required
            // http basic authentication required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                // Username and password are joined with a colon and Base64-encoded. For example,
                // "u" and "p" become "u:p", giving "Basic dTpw". A null part concatenates as an
                // empty string, so a password-only configuration sends ":p".
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }

            // authentication (accessToken) required
            // bearer authentication required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                // This check is independent of the basic-auth branch above. When both credentials
                // are configured, both steps run in this order and each adds an Authorization
                // entry.
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            ApiResponse<TileServerDirectory> localVarResponse = this.Client.Get<TileServerDirectory>(localVarPath, localVarRequestOptions, this.Configuration);

            // The factory decides whether this response is an error. Without one, a failed request
            // returns normally with whatever Data and status the client produced.
            if (ExceptionFactory != null)
            {
                // The operation name passed here is the same one the asynchronous variant uses, so
                // a custom factory can treat both forms alike.
                Exception exception = ExceptionFactory("TileserverControllerBrowse", localVarResponse);
                if (exception != null) throw exception;
            }

            // The full response is returned, including status and headers, for callers that need
            // more than the body.
            return localVarResponse;
        }

        /// <summary>
        /// Gets the browse a TileServer&#39;s directory for image file
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid"></param>
        /// <param name="relativepath"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of TileServerDirectory</returns>
        public async System.Threading.Tasks.Task<TileServerDirectory> TileserverControllerBrowseAsync (string guid, string relativepath = null, System.Threading.CancellationToken cancellationToken = default)
        {
             // ConfigureAwait(false) avoids resuming on the caller's synchronization context. This
             // keeps blocking waits on the task from deadlocking in UI or legacy ASP.NET contexts.
             ApiResponse<TileServerDirectory> localVarResponse = await TileserverControllerBrowseWithHttpInfoAsync(guid, relativepath, cancellationToken).ConfigureAwait(false);
             return localVarResponse.Data;

        }

        /// <summary>
        /// Gets the browse a TileServer&#39;s directory for image file
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid"></param>
        /// <param name="relativepath"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (TileServerDirectory)</returns>
        public async System.Threading.Tasks.Task<ApiResponse<TileServerDirectory>> TileserverControllerBrowseWithHttpInfoAsync (string guid, string relativepath = null, System.Threading.CancellationToken cancellationToken = default)
        {
            // verify the required parameter 'guid' is set
            if (guid == null)
                throw new ApiException(400, "Missing required parameter 'guid' when calling TileserverControllerApi->TileserverControllerBrowse");

            // This path template must match the blocking variant so that both forms reach the same
            // endpoint.
            var localVarPath = "/tileservers/{guid}/browse";
            RequestOptions localVarRequestOptions = new RequestOptions();

            // to determine the Content-Type header
            String[] localVarHttpContentTypes = new String[] {
            };
            String localVarHttpContentType = ClientUtils.SelectHeaderContentType(localVarHttpContentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String[] localVarHttpHeaderAccepts = new String[] {
                "application/json"
            };
            String localVarHttpHeaderAccept = ClientUtils.SelectHeaderAccept(localVarHttpHeaderAccepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // The guid placeholder name must match {guid} in the path template above.
            localVarRequestOptions.PathParameters.Add("guid", ClientUtils.ParameterToString(guid)); // path parameter
            // A null relativepath omits the query key, the same as in the blocking form.
            if (relativepath != null) localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "relativepath", relativepath)); // query parameter

            // authentication (basicAuth) required
            // http basic authentication required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                // These are the same basic credentials as in the blocking form. A null username or
                // password becomes an empty part of "user:password".
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }

            // authentication (accessToken) required
            // bearer authentication required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                // The bearer token is added after basic credentials whenever it is non-empty,
                // regardless of the basic branch.
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            ApiResponse<TileServerDirectory> localVarResponse = await this.AsynchronousClient.GetAsync<TileServerDirectory>(localVarPath, localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            // Error translation happens after the await, so a cancelled request throws from the
            // await, not from the factory.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("TileserverControllerBrowse", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Gets the count the count of Tileservers model instances.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <returns>LoopbackCount</returns>
        public LoopbackCount TileserverControllerCount (Dictionary<string, Object> where = null)
        {
             // This returns only the count model. A non-null where dictionary narrows what is
             // counted.
             ApiResponse<LoopbackCount> localVarResponse = TileserverControllerCountWithHttpInfo(where);
             return localVarResponse.Data;
        }

        /// <summary>
        /// Gets the count the count of Tileservers model instances.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <returns>ApiResponse of LoopbackCount</returns>
        public ApiResponse< LoopbackCount > TileserverControllerCountWithHttpInfo (Dictionary<string, Object> where = null)
        {

            // No guid is needed for this request, so there is no required-parameter check before
            // building it.
            var localVarPath = "/tileservers/count";
            RequestOptions localVarRequestOptions = new RequestOptions();

            // to determine the Content-Type header
            String[] localVarHttpContentTypes = new String[] {
            };
            String localVarHttpContentType = ClientUtils.SelectHeaderContentType(localVarHttpContentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String[] localVarHttpHeaderAccepts = new String[] {
                "application/json"
            };
            String localVarHttpHeaderAccept = ClientUtils.SelectHeaderAccept(localVarHttpHeaderAccepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // The where dictionary is flattened into query parameters by
            // ClientUtils.ParameterToMultiMap. A null value sends no where key, so the server
            // counts all records.
            if (where != null) localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "where", where)); // query parameter

            // authentication (basicAuth) required
            // http basic authentication required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }

            // authentication (accessToken) required
            // bearer authentication required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            ApiResponse<LoopbackCount> localVarResponse = this.Client.Get<LoopbackCount>(localVarPath, localVarRequestOptions, this.Configuration);

            // The factory sees the raw response. The LoopbackCount data may be null when the
            // server answered with an error.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("TileserverControllerCount", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Gets the count the count of Tileservers model instances.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of LoopbackCount</returns>
        public async System.Threading.Tasks.Task<LoopbackCount> TileserverControllerCountAsync (Dictionary<string, Object> where = null, System.Threading.CancellationToken cancellationToken = default)
        {
             // This is the asynchronous count, and it returns the body only.
             ApiResponse<LoopbackCount> localVarResponse = await TileserverControllerCountWithHttpInfoAsync(where, cancellationToken).ConfigureAwait(false);
             return localVarResponse.Data;

        }

        /// <summary>
        /// Gets the count the count of Tileservers model instances.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (LoopbackCount)</returns>
        public async System.Threading.Tasks.Task<ApiResponse<LoopbackCount>> TileserverControllerCountWithHttpInfoAsync (Dictionary<string, Object> where = null, System.Threading.CancellationToken cancellationToken = default)
        {

            // This is the same endpoint as the blocking count. Keep the two in step.
            var localVarPath = "/tileservers/count";
            RequestOptions localVarRequestOptions = new RequestOptions();

            // to determine the Content-Type header
            String[] localVarHttpContentTypes = new String[] {
            };
            String localVarHttpContentType = ClientUtils.SelectHeaderContentType(localVarHttpContentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String[] localVarHttpHeaderAccepts = new String[] {
                "application/json"
            };
            String localVarHttpHeaderAccept = ClientUtils.SelectHeaderAccept(localVarHttpHeaderAccepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // A null where omits the criteria, and every record is counted.
            if (where != null) localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "where", where)); // query parameter

            // authentication (basicAuth) required
            // http basic authentication required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }

            // authentication (accessToken) required
            // bearer authentication required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            ApiResponse<LoopbackCount> localVarResponse = await this.AsynchronousClient.GetAsync<LoopbackCount>(localVarPath, localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            // The name "TileserverControllerCount" is shared with the blocking form for factory
            // matching.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("TileserverControllerCount", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Gets the createTileserver.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="tileserverExcludingGuid">createTileserver (optional)</param>
        /// <returns>Tileserver</returns>
        public Tileserver TileserverControllerCreate (TileserverExcludingGuid tileserverExcludingGuid = null)
        {
             // This returns the created Tileserver as the server sent it back, including any
             // fields the server assigned.
             ApiResponse<Tileserver> localVarResponse = TileserverControllerCreateWithHttpInfo(tileserverExcludingGuid);
             return localVarResponse.Data;
        }

        /// <summary>
        /// Gets the createTileserver.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="tileserverExcludingGuid">createTileserver (optional)</param>
        /// <returns>ApiResponse of Tileserver</returns>
        public ApiResponse< Tileserver > TileserverControllerCreateWithHttpInfo (TileserverExcludingGuid tileserverExcludingGuid = null)
        {

            // Create posts to the collection path. No guid is sent, which fits the
            // TileserverExcludingGuid body type.
            var localVarPath = "/tileservers";
            RequestOptions localVarRequestOptions = new RequestOptions();

            // to determine the Content-Type header
            String[] localVarHttpContentTypes = new String[] {
                "application/json"
            };
            // This request carries a JSON body, so a JSON content type is declared, unlike the
            // read-only calls.
            String localVarHttpContentType = ClientUtils.SelectHeaderContentType(localVarHttpContentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String[] localVarHttpHeaderAccepts = new String[] {
                "application/json"
            };
            String localVarHttpHeaderAccept = ClientUtils.SelectHeaderAccept(localVarHttpHeaderAccepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // The body is assigned even when the model is null. How a null body is serialized is
            // up to the client.
            localVarRequestOptions.Data = tileserverExcludingGuid; // http body (model) parameter

            // authentication (basicAuth) required
            // http basic authentication required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }

            // authentication (accessToken) required
            // bearer authentication required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            ApiResponse<Tileserver> localVarResponse = this.Client.Post<Tileserver>(localVarPath, localVarRequestOptions, this.Configuration);

            // If the factory returns null for an error response, the caller receives a response
            // whose Data may be null.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("TileserverControllerCreate", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Gets the createTileserver.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="tileserverExcludingGuid">createTileserver (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of Tileserver</returns>
        public async System.Threading.Tasks.Task<Tileserver> TileserverControllerCreateAsync (TileserverExcludingGuid tileserverExcludingGuid = null, System.Threading.CancellationToken cancellationToken = default)
        {
             // This is the asynchronous create, which returns only the deserialized Tileserver.
             ApiResponse<Tileserver> localVarResponse = await TileserverControllerCreateWithHttpInfoAsync(tileserverExcludingGuid, cancellationToken).ConfigureAwait(false);
             return localVarResponse.Data;

        }

        /// <summary>
        /// Gets the createTileserver.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="tileserverExcludingGuid">createTileserver (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (Tileserver)</returns>
        public async System.Threading.Tasks.Task<ApiResponse<Tileserver>> TileserverControllerCreateWithHttpInfoAsync (TileserverExcludingGuid tileserverExcludingGuid = null, System.Threading.CancellationToken cancellationToken = default)
        {

            // The path must match the blocking create.
            var localVarPath = "/tileservers";
            RequestOptions localVarRequestOptions = new RequestOptions();

            // to determine the Content-Type header
            String[] localVarHttpContentTypes = new String[] {
                "application/json"
            };
            String localVarHttpContentType = ClientUtils.SelectHeaderContentType(localVarHttpContentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String[] localVarHttpHeaderAccepts = new String[] {
                "application/json"
            };
            String localVarHttpHeaderAccept = ClientUtils.SelectHeaderAccept(localVarHttpHeaderAccepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // A null model is still assigned as the body, the same as in the blocking form.
            localVarRequestOptions.Data = tileserverExcludingGuid; // http body (model) parameter

            // authentication (basicAuth) required
            // http basic authentication required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }

            // authentication (accessToken) required
            // bearer authentication required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            ApiResponse<Tileserver> localVarResponse = await this.AsynchronousClient.PostAsync<Tileserver>(localVarPath, localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("TileserverControllerCreate", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Gets the deleteTileserver.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Tileserver id</param>
        /// <returns></returns>
        public void TileserverControllerDeleteById (string guid)
        {
             // The response is discarded, so only an exception from the factory reports failure.
             // With a factory that returns null, a failed delete is silent.
             TileserverControllerDeleteByIdWithHttpInfo(guid);
        }

        /// <summary>
        /// Gets the deleteTileserver.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Tileserver id</param>
        /// <returns>ApiResponse of Object(void)</returns>
        public ApiResponse<Object> TileserverControllerDeleteByIdWithHttpInfo (string guid)
        {
            // verify the required parameter 'guid' is set
            if (guid == null)
                throw new ApiException(400, "Missing required parameter 'guid' when calling TileserverControllerApi->TileserverControllerDeleteById");

            // The guid identifies the single record to remove.
            var localVarPath = "/tileservers/{guid}";
            RequestOptions localVarRequestOptions = new RequestOptions();

            // to determine the Content-Type header
            String[] localVarHttpContentTypes = new String[] {
            };
            // Delete sends no body and declares no content type.
            String localVarHttpContentType = ClientUtils.SelectHeaderContentType(localVarHttpContentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String[] localVarHttpHeaderAccepts = new String[] {
            };
            // The Accept list is empty because no response body is expected. A header is added
            // only if the selection yields a value.
            String localVarHttpHeaderAccept = ClientUtils.SelectHeaderAccept(localVarHttpHeaderAccepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // The placeholder name must stay "guid" to fill {guid} in the path.
            localVarRequestOptions.PathParameters.Add("guid", ClientUtils.ParameterToString(guid)); // path parameter

            // authentication (basicAuth) required
            // http basic authentication required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }

            // authentication (accessToken) required
            // bearer authentication required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            ApiResponse<Object> localVarResponse = this.Client.Delete<Object>(localVarPath, localVarRequestOptions, this.Configuration);

            // This is the only place a failed delete turns into an exception.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("TileserverControllerDeleteById", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Gets the deleteTileserver.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Tileserver id</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of void</returns>
        public async System.Threading.Tasks.Task TileserverControllerDeleteByIdAsync (string guid, System.Threading.CancellationToken cancellationToken = default)
        {
             // The awaited response is dropped, just as the blocking form discards it.
             await TileserverControllerDeleteByIdWithHttpInfoAsync(guid, cancellationToken).ConfigureAwait(false);

        }

        /// <summary>
        /// Gets the deleteTileserver.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Tileserver id</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse</returns>
        public async System.Threading.Tasks.Task<ApiResponse<Object>> TileserverControllerDeleteByIdWithHttpInfoAsync (string guid, System.Threading.CancellationToken cancellationToken = default)
        {
            // verify the required parameter 'guid' is set
            if (guid == null)
                throw new ApiException(400, "Missing required parameter 'guid' when calling TileserverControllerApi->TileserverControllerDeleteById");

            // This must match the blocking delete path.
            var localVarPath = "/tileservers/{guid}";
            RequestOptions localVarRequestOptions = new RequestOptions();

            // to determine the Content-Type header
            String[] localVarHttpContentTypes = new String[] {
            };
            String localVarHttpContentType = ClientUtils.SelectHeaderContentType(localVarHttpContentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String[] localVarHttpHeaderAccepts = new String[] {
            };
            // As in the blocking delete, no Accept value is declared.
            String localVarHttpHeaderAccept = ClientUtils.SelectHeaderAccept(localVarHttpHeaderAccepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // The guid fills the path placeholder. It was checked for null above.
            localVarRequestOptions.PathParameters.Add("guid", ClientUtils.ParameterToString(guid)); // path parameter

            // authentication (basicAuth) required
            // http basic authentication required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }

            // authentication (accessToken) required
            // bearer authentication required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            ApiResponse<Object> localVarResponse = await this.AsynchronousClient.DeleteAsync<Object>(localVarPath, localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            // The factory name matches the blocking delete.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("TileserverControllerDeleteById", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Gets the find Find all instances of the model matched by filter from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter">Filter defining fields, where, include, order, offset, and limit - must be a JSON-encoded string ({\&quot;something\&quot;:\&quot;value\&quot;}) (optional)</param>
        /// <returns>List&lt;Tileserver&gt;</returns>
        public List<Tileserver> TileserverControllerFind (TileserverFilter filter = null)
        {
             // This returns the list body only. Its contents follow whatever the filter selects.
             ApiResponse<List<Tileserver>> localVarResponse = TileserverControllerFindWithHttpInfo(filter);
             return localVarResponse.Data;
        }

        /// <summary>
        /// Gets the find Find all instances of the model matched by filter from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter">Filter defining fields, where, include, order, offset, and limit - must be a JSON-encoded string ({\&quot;something\&quot;:\&quot;value\&quot;}) (optional)</param>
        /// <returns>ApiResponse of List&lt;Tileserver&gt;</returns>
        public ApiResponse< List<Tileserver> > TileserverControllerFindWithHttpInfo (TileserverFilter filter = null)
        {

            // Find shares the collection path with create and updateAll. The HTTP method alone
            // tells them apart.
            var localVarPath = "/tileservers";
            RequestOptions localVarRequestOptions = new RequestOptions();

            // to determine the Content-Type header
            String[] localVarHttpContentTypes = new String[] {
            };
            String localVarHttpContentType = ClientUtils.SelectHeaderContentType(localVarHttpContentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String[] localVarHttpHeaderAccepts = new String[] {
                "application/json"
            };
            String localVarHttpHeaderAccept = ClientUtils.SelectHeaderAccept(localVarHttpHeaderAccepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // The filter model is flattened by ParameterToMultiMap under the "filter" key. A null
            // filter omits it, so the server applies its own defaults.
            if (filter != null) localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "filter", filter)); // query parameter

            // authentication (basicAuth) required
            // http basic authentication required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }

            // authentication (accessToken) required
            // bearer authentication required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            ApiResponse<List<Tileserver>> localVarResponse = this.Client.Get<List<Tileserver>>(localVarPath, localVarRequestOptions, this.Configuration);

            // The factory name matches the asynchronous find.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("TileserverControllerFind", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Gets the find Find all instances of the model matched by filter from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter">Filter defining fields, where, include, order, offset, and limit - must be a JSON-encoded string ({\&quot;something\&quot;:\&quot;value\&quot;}) (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of List&lt;Tileserver&gt;</returns>
        public async System.Threading.Tasks.Task<List<Tileserver>> TileserverControllerFindAsync (TileserverFilter filter = null, System.Threading.CancellationToken cancellationToken = default)
        {
             // This is the asynchronous find, returning only the list.
             ApiResponse<List<Tileserver>> localVarResponse = await TileserverControllerFindWithHttpInfoAsync(filter, cancellationToken).ConfigureAwait(false);
             return localVarResponse.Data;

        }

        /// <summary>
        /// Gets the find Find all instances of the model matched by filter from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter">Filter defining fields, where, include, order, offset, and limit - must be a JSON-encoded string ({\&quot;something\&quot;:\&quot;value\&quot;}) (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (List&lt;Tileserver&gt;)</returns>
        public async System.Threading.Tasks.Task<ApiResponse<List<Tileserver>>> TileserverControllerFindWithHttpInfoAsync (TileserverFilter filter = null, System.Threading.CancellationToken cancellationToken = default)
        {

            // This must match the blocking find path.
            var localVarPath = "/tileservers";
            RequestOptions localVarRequestOptions = new RequestOptions();

            // to determine the Content-Type header
            String[] localVarHttpContentTypes = new String[] {
            };
            String localVarHttpContentType = ClientUtils.SelectHeaderContentType(localVarHttpContentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String[] localVarHttpHeaderAccepts = new String[] {
                "application/json"
            };
            String localVarHttpHeaderAccept = ClientUtils.SelectHeaderAccept(localVarHttpHeaderAccepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // A null filter is omitted from the query, as in the blocking form.
            if (filter != null) localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "filter", filter)); // query parameter

            // authentication (basicAuth) required
            // http basic authentication required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }

            // authentication (accessToken) required
            // bearer authentication required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            ApiResponse<List<Tileserver>> localVarResponse = await this.AsynchronousClient.GetAsync<List<Tileserver>>(localVarPath, localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            // The factory sees the raw response before the list is handed back.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("TileserverControllerFind", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Gets the findById Find a model instance by { guid } from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Tileserver id</param>
        /// <returns>Tileserver</returns>
        public Tileserver TileserverControllerFindById (string guid)
        {
             // This returns only the Tileserver body. A missing record shows up only through the
             // factory or as null Data.
             ApiResponse<Tileserver> localVarResponse = TileserverControllerFindByIdWithHttpInfo(guid);
             return localVarResponse.Data;
        }

        /// <summary>
        /// Gets the findById Find a model instance by { guid } from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Tileserver id</param>
        /// <returns>ApiResponse of Tileserver</returns>
        public ApiResponse< Tileserver > TileserverControllerFindByIdWithHttpInfo (string guid)
        {
            // verify the required parameter 'guid' is set
            if (guid == null)
                throw new ApiException(400, "Missing required parameter 'guid' when calling TileserverControllerApi->TileserverControllerFindById");

            // This is the same path as delete, replace and updateById, distinguished only by HTTP
            // method.
            var localVarPath = "/tileservers/{guid}";
            RequestOptions localVarRequestOptions = new RequestOptions();

            // to determine the Content-Type header
            String[] localVarHttpContentTypes = new String[] {
            };
            String localVarHttpContentType = ClientUtils.SelectHeaderContentType(localVarHttpContentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String[] localVarHttpHeaderAccepts = new String[] {
                "application/json"
            };
            String localVarHttpHeaderAccept = ClientUtils.SelectHeaderAccept(localVarHttpHeaderAccepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // The guid is converted to a string for the path placeholder.
            localVarRequestOptions.PathParameters.Add("guid", ClientUtils.ParameterToString(guid)); // path parameter

            // authentication (basicAuth) required
            // http basic authentication required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }

            // authentication (accessToken) required
            // bearer authentication required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            ApiResponse<Tileserver> localVarResponse = this.Client.Get<Tileserver>(localVarPath, localVarRequestOptions, this.Configuration);

            // The factory name is shared with the asynchronous findById.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("TileserverControllerFindById", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Gets the findById Find a model instance by { guid } from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Tileserver id</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of Tileserver</returns>
        public async System.Threading.Tasks.Task<Tileserver> TileserverControllerFindByIdAsync (string guid, System.Threading.CancellationToken cancellationToken = default)
        {
             // This is the asynchronous lookup, body only.
             ApiResponse<Tileserver> localVarResponse = await TileserverControllerFindByIdWithHttpInfoAsync(guid, cancellationToken).ConfigureAwait(false);
             return localVarResponse.Data;

        }

        /// <summary>
        /// Gets the findById Find a model instance by { guid } from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Tileserver id</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (Tileserver)</returns>
        public async System.Threading.Tasks.Task<ApiResponse<Tileserver>> TileserverControllerFindByIdWithHttpInfoAsync (string guid, System.Threading.CancellationToken cancellationToken = default)
        {
            // verify the required parameter 'guid' is set
            if (guid == null)
                throw new ApiException(400, "Missing required parameter 'guid' when calling TileserverControllerApi->TileserverControllerFindById");

            // This must match the blocking findById path.
            var localVarPath = "/tileservers/{guid}";
            RequestOptions localVarRequestOptions = new RequestOptions();

            // to determine the Content-Type header
            String[] localVarHttpContentTypes = new String[] {
            };
            String localVarHttpContentType = ClientUtils.SelectHeaderContentType(localVarHttpContentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String[] localVarHttpHeaderAccepts = new String[] {
                "application/json"
            };
            String localVarHttpHeaderAccept = ClientUtils.SelectHeaderAccept(localVarHttpHeaderAccepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // The placeholder name must be "guid".
            localVarRequestOptions.PathParameters.Add("guid", ClientUtils.ParameterToString(guid)); // path parameter

            // authentication (basicAuth) required
            // http basic authentication required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }

            // authentication (accessToken) required
            // bearer authentication required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            ApiResponse<Tileserver> localVarResponse = await this.AsynchronousClient.GetAsync<Tileserver>(localVarPath, localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            // The factory is consulted after the await returns.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("TileserverControllerFindById", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Gets the replaceById Replace attributes for a model instance and persist it into the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Tileserver id</param>
        /// <param name="tileserver">An object of model property name/value pairs (optional)</param>
        /// <returns></returns>
        public void TileserverControllerReplaceById (string guid, Tileserver tileserver = null)
        {
             // The response is discarded, so failure is reported only through the exception
             // factory.
             TileserverControllerReplaceByIdWithHttpInfo(guid, tileserver);
        }

        /// <summary>
        /// Gets the replaceById Replace attributes for a model instance and persist it into the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Tileserver id</param>
        /// <param name="tileserver">An object of model property name/value pairs (optional)</param>
        /// <returns>ApiResponse of Object(void)</returns>
        public ApiResponse<Object> TileserverControllerReplaceByIdWithHttpInfo (string guid, Tileserver tileserver = null)
        {
            // verify the required parameter 'guid' is set
            if (guid == null)
                throw new ApiException(400, "Missing required parameter 'guid' when calling TileserverControllerApi->TileserverControllerReplaceById");

            // Replace uses PUT on the single-record path with a full Tileserver body, unlike
            // updateById, which sends a partial model by PATCH.
            var localVarPath = "/tileservers/{guid}";
            RequestOptions localVarRequestOptions = new RequestOptions();

            // to determine the Content-Type header
            String[] localVarHttpContentTypes = new String[] {
                "application/json"
            };
            // A JSON body is sent, so a JSON content type is declared.
            String localVarHttpContentType = ClientUtils.SelectHeaderContentType(localVarHttpContentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String[] localVarHttpHeaderAccepts = new String[] {
            };
            // No response body is expected, so no Accept value is declared.
            String localVarHttpHeaderAccept = ClientUtils.SelectHeaderAccept(localVarHttpHeaderAccepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // The guid in the path chooses the record. Any identifier inside the body model is
            // sent as-is alongside it.
            localVarRequestOptions.PathParameters.Add("guid", ClientUtils.ParameterToString(guid)); // path parameter
            // A null tileserver is still assigned as the body.
            localVarRequestOptions.Data = tileserver; // http body (model) parameter

            // authentication (basicAuth) required
            // http basic authentication required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }

            // authentication (accessToken) required
            // bearer authentication required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            ApiResponse<Object> localVarResponse = this.Client.Put<Object>(localVarPath, localVarRequestOptions, this.Configuration);

            // This is the only failure signal for the void wrapper.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("TileserverControllerReplaceById", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Gets the replaceById Replace attributes for a model instance and persist it into the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Tileserver id</param>
        /// <param name="tileserver">An object of model property name/value pairs (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of void</returns>
        public async System.Threading.Tasks.Task TileserverControllerReplaceByIdAsync (string guid, Tileserver tileserver = null, System.Threading.CancellationToken cancellationToken = default)
        {
             // The awaited response is discarded, just as in the blocking wrapper.
             await TileserverControllerReplaceByIdWithHttpInfoAsync(guid, tileserver, cancellationToken).ConfigureAwait(false);

        }

        /// <summary>
        /// Gets the replaceById Replace attributes for a model instance and persist it into the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Tileserver id</param>
        /// <param name="tileserver">An object of model property name/value pairs (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse</returns>
        public async System.Threading.Tasks.Task<ApiResponse<Object>> TileserverControllerReplaceByIdWithHttpInfoAsync (string guid, Tileserver tileserver = null, System.Threading.CancellationToken cancellationToken = default)
        {
            // verify the required parameter 'guid' is set
            if (guid == null)
                throw new ApiException(400, "Missing required parameter 'guid' when calling TileserverControllerApi->TileserverControllerReplaceById");

            // This must match the blocking replace path.
            var localVarPath = "/tileservers/{guid}";
            RequestOptions localVarRequestOptions = new RequestOptions();

            // to determine the Content-Type header
            String[] localVarHttpContentTypes = new String[] {
                "application/json"
            };
            String localVarHttpContentType = ClientUtils.SelectHeaderContentType(localVarHttpContentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String[] localVarHttpHeaderAccepts = new String[] {
            };
            String localVarHttpHeaderAccept = ClientUtils.SelectHeaderAccept(localVarHttpHeaderAccepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // The guid chooses the record to replace.
            localVarRequestOptions.PathParameters.Add("guid", ClientUtils.ParameterToString(guid)); // path parameter
            // The body is assigned even when null, the same as in the blocking form.
            localVarRequestOptions.Data = tileserver; // http body (model) parameter

            // authentication (basicAuth) required
            // http basic authentication required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }

            // authentication (accessToken) required
            // bearer authentication required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            ApiResponse<Object> localVarResponse = await this.AsynchronousClient.PutAsync<Object>(localVarPath, localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            // The factory name is shared with the blocking replace.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("TileserverControllerReplaceById", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Gets the updateAll Update instances of the model matched by &#x60;where&#x60; from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <param name="tileserverPartial">An object of model property name/value pairs (optional)</param>
        /// <returns>LoopbackCount</returns>
        public LoopbackCount TileserverControllerUpdateAll (Dictionary<string, Object> where = null, TileserverPartial tileserverPartial = null)
        {
             // This returns the server's count of updated records.
             ApiResponse<LoopbackCount> localVarResponse = TileserverControllerUpdateAllWithHttpInfo(where, tileserverPartial);
             return localVarResponse.Data;
        }

        /// <summary>
        /// Gets the updateAll Update instances of the model matched by &#x60;where&#x60; from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <param name="tileserverPartial">An object of model property name/value pairs (optional)</param>
        /// <returns>ApiResponse of LoopbackCount</returns>
        public ApiResponse< LoopbackCount > TileserverControllerUpdateAllWithHttpInfo (Dictionary<string, Object> where = null, TileserverPartial tileserverPartial = null)
        {

            // UpdateAll uses PATCH on the collection path. With no where criteria, the server
            // receives no filter and may apply the change to every record.
            var localVarPath = "/tileservers";
            RequestOptions localVarRequestOptions = new RequestOptions();

            // to determine the Content-Type header
            String[] localVarHttpContentTypes = new String[] {
                "application/json"
            };
            String localVarHttpContentType = ClientUtils.SelectHeaderContentType(localVarHttpContentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String[] localVarHttpHeaderAccepts = new String[] {
                "application/json"
            };
            String localVarHttpHeaderAccept = ClientUtils.SelectHeaderAccept(localVarHttpHeaderAccepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // Where goes in the query and the partial model in the body. Both are optional and
            // independent.
            if (where != null) localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "where", where)); // query parameter
            // The body is assigned even when null. What the server does with an empty patch is up
            // to it.
            localVarRequestOptions.Data = tileserverPartial; // http body (model) parameter

            // authentication (basicAuth) required
            // http basic authentication required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }

            // authentication (accessToken) required
            // bearer authentication required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            ApiResponse<LoopbackCount> localVarResponse = this.Client.Patch<LoopbackCount>(localVarPath, localVarRequestOptions, this.Configuration);

            // The factory name is shared with the asynchronous updateAll.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("TileserverControllerUpdateAll", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Gets the updateAll Update instances of the model matched by &#x60;where&#x60; from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <param name="tileserverPartial">An object of model property name/value pairs (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of LoopbackCount</returns>
        public async System.Threading.Tasks.Task<LoopbackCount> TileserverControllerUpdateAllAsync (Dictionary<string, Object> where = null, TileserverPartial tileserverPartial = null, System.Threading.CancellationToken cancellationToken = default)
        {
             // This is the asynchronous updateAll, returning only the count.
             ApiResponse<LoopbackCount> localVarResponse = await TileserverControllerUpdateAllWithHttpInfoAsync(where, tileserverPartial, cancellationToken).ConfigureAwait(false);
             return localVarResponse.Data;

        }

        /// <summary>
        /// Gets the updateAll Update instances of the model matched by &#x60;where&#x60; from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <param name="tileserverPartial">An object of model property name/value pairs (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (LoopbackCount)</returns>
        public async System.Threading.Tasks.Task<ApiResponse<LoopbackCount>> TileserverControllerUpdateAllWithHttpInfoAsync (Dictionary<string, Object> where = null, TileserverPartial tileserverPartial = null, System.Threading.CancellationToken cancellationToken = default)
        {

            // This must match the blocking updateAll path.
            var localVarPath = "/tileservers";
            RequestOptions localVarRequestOptions = new RequestOptions();

            // to determine the Content-Type header
            String[] localVarHttpContentTypes = new String[] {
                "application/json"
            };
            String localVarHttpContentType = ClientUtils.SelectHeaderContentType(localVarHttpContentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String[] localVarHttpHeaderAccepts = new String[] {
                "application/json"
            };
            String localVarHttpHeaderAccept = ClientUtils.SelectHeaderAccept(localVarHttpHeaderAccepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // A null where omits the criteria, the same as in the blocking form.
            if (where != null) localVarRequestOptions.QueryParameters.Add(ClientUtils.ParameterToMultiMap("", "where", where)); // query parameter
            // The partial model is the body, and it may be null.
            localVarRequestOptions.Data = tileserverPartial; // http body (model) parameter

            // authentication (basicAuth) required
            // http basic authentication required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }

            // authentication (accessToken) required
            // bearer authentication required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            ApiResponse<LoopbackCount> localVarResponse = await this.AsynchronousClient.PatchAsync<LoopbackCount>(localVarPath, localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            // The factory sees the raw response, including the count body if one was returned.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("TileserverControllerUpdateAll", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Gets the updateById Patch attributes for a model instance and persist it into the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Tileserver id</param>
        /// <param name="tileserverPartial">An object of model property name/value pairs (optional)</param>
        /// <returns></returns>
        public void TileserverControllerUpdateById (string guid, TileserverPartial tileserverPartial = null)
        {
             // The response is discarded, so failure is reported only through the exception
             // factory.
             TileserverControllerUpdateByIdWithHttpInfo(guid, tileserverPartial);
        }

        /// <summary>
        /// Gets the updateById Patch attributes for a model instance and persist it into the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Tileserver id</param>
        /// <param name="tileserverPartial">An object of model property name/value pairs (optional)</param>
        /// <returns>ApiResponse of Object(void)</returns>
        public ApiResponse<Object> TileserverControllerUpdateByIdWithHttpInfo (string guid, TileserverPartial tileserverPartial = null)
        {
            // verify the required parameter 'guid' is set
            if (guid == null)
                throw new ApiException(400, "Missing required parameter 'guid' when calling TileserverControllerApi->TileserverControllerUpdateById");

            // UpdateById patches one record, unlike replace, which sends a full model by PUT.
            var localVarPath = "/tileservers/{guid}";
            RequestOptions localVarRequestOptions = new RequestOptions();

            // to determine the Content-Type header
            String[] localVarHttpContentTypes = new String[] {
                "application/json"
            };
            // A JSON body is sent, so a JSON content type is declared.
            String localVarHttpContentType = ClientUtils.SelectHeaderContentType(localVarHttpContentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String[] localVarHttpHeaderAccepts = new String[] {
            };
            // No response body is expected, so no Accept value is declared.
            String localVarHttpHeaderAccept = ClientUtils.SelectHeaderAccept(localVarHttpHeaderAccepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // The guid fills the path placeholder and was checked for null above.
            localVarRequestOptions.PathParameters.Add("guid", ClientUtils.ParameterToString(guid)); // path parameter
            // Only the fields set on the partial model are meant to change. A null body is still
            // assigned.
            localVarRequestOptions.Data = tileserverPartial; // http body (model) parameter

            // authentication (basicAuth) required
            // http basic authentication required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }

            // authentication (accessToken) required
            // bearer authentication required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            ApiResponse<Object> localVarResponse = this.Client.Patch<Object>(localVarPath, localVarRequestOptions, this.Configuration);

            // This is the only failure signal for the void wrapper.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("TileserverControllerUpdateById", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Gets the updateById Patch attributes for a model instance and persist it into the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Tileserver id</param>
        /// <param name="tileserverPartial">An object of model property name/value pairs (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of void</returns>
        public async System.Threading.Tasks.Task TileserverControllerUpdateByIdAsync (string guid, TileserverPartial tileserverPartial = null, System.Threading.CancellationToken cancellationToken = default)
        {
             // The awaited response is discarded, just as in the blocking wrapper.
             await TileserverControllerUpdateByIdWithHttpInfoAsync(guid, tileserverPartial, cancellationToken).ConfigureAwait(false);

        }

        /// <summary>
        /// Gets the updateById Patch attributes for a model instance and persist it into the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Tileserver id</param>
        /// <param name="tileserverPartial">An object of model property name/value pairs (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse</returns>
        public async System.Threading.Tasks.Task<ApiResponse<Object>> TileserverControllerUpdateByIdWithHttpInfoAsync (string guid, TileserverPartial tileserverPartial = null, System.Threading.CancellationToken cancellationToken = default)
        {
            // verify the required parameter 'guid' is set
            if (guid == null)
                throw new ApiException(400, "Missing required parameter 'guid' when calling TileserverControllerApi->TileserverControllerUpdateById");

            // This must match the blocking updateById path.
            var localVarPath = "/tileservers/{guid}";
            RequestOptions localVarRequestOptions = new RequestOptions();

            // to determine the Content-Type header
            String[] localVarHttpContentTypes = new String[] {
                "application/json"
            };
            String localVarHttpContentType = ClientUtils.SelectHeaderContentType(localVarHttpContentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String[] localVarHttpHeaderAccepts = new String[] {
            };
            String localVarHttpHeaderAccept = ClientUtils.SelectHeaderAccept(localVarHttpHeaderAccepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // The guid chooses the record to patch.
            localVarRequestOptions.PathParameters.Add("guid", ClientUtils.ParameterToString(guid)); // path parameter
            // The partial model is assigned as the body even when null.
            localVarRequestOptions.Data = tileserverPartial; // http body (model) parameter

            // authentication (basicAuth) required
            // http basic authentication required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }

            // authentication (accessToken) required
            // bearer authentication required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            ApiResponse<Object> localVarResponse = await this.AsynchronousClient.PatchAsync<Object>(localVarPath, localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            // The factory name is shared with the blocking updateById.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("TileserverControllerUpdateById", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

    }
}
