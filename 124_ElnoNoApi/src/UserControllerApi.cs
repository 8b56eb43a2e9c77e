using System;
using System.Collections.Generic;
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
    public class UserControllerApi : IUserControllerApi, IUserControllerApiSync, ElnoNo.Client.IApiAccessor, IUserControllerApiAsync
    {
        /// <summary>
        /// Placeholder that returns null, so no response becomes an exception. Every constructor
        /// shown replaces it with Configuration.DefaultExceptionFactory.
        /// </summary>
        private ElnoNo.Client.ExceptionFactory _exceptionFactory = (name, response) => null;
        /// <summary>
        /// Initializes a new instance of the <see cref="UserControllerApi"/> class
        /// using Configuration.Default.BasePath for the API endpoint base path
        /// </summary>
        public UserControllerApi(): this((string) null)
        {
        }
            
        /// <summary>
        /// Initializes a new instance of the <see cref="UserControllerApi"/> class
        /// using Configuration as the basePath for the API endpoint base path
        /// </summary>
        /// <param name="basePath"></param>
        public UserControllerApi(String basePath)
        {

            // The caller's configuration carries only BasePath. Every other setting, such as
            // credentials and the access token, comes from GlobalConfiguration.Instance. How a
            // null basePath is resolved is left to MergeConfigurations.
            this.Configuration = ElnoNo.Client.Configuration.MergeConfigurations(
                ElnoNo.Client.GlobalConfiguration.Instance,
                new ElnoNo.Client.Configuration { BasePath = basePath }
            );
            // The sync and async clients are separate instances. Both are built from the merged
            // base path once, here. Replacing Configuration afterwards does not rebuild them.
            this.Client = new ElnoNo.Client.ApiClient(this.Configuration.BasePath);
            this.AsynchronousClient = new ElnoNo.Client.ApiClient(this.Configuration.BasePath);
            ExceptionFactory = ElnoNo.Client.Configuration.DefaultExceptionFactory;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UserControllerApi"/> class using Configuration.Default.BasePath for the API endpoint base path
        /// using a Configuration object
        /// </summary>
        /// <param name="configuration">An instance of Configuration.</param>
        /// <returns></returns>
        public UserControllerApi(ElnoNo.Client.Configuration configuration)
        {
            // Checked before merging, so a null configuration never reaches MergeConfigurations.
            if (configuration == null) throw new ArgumentNullException("configuration");

            // The caller's values are layered over GlobalConfiguration.Instance. This object, not
            // the caller's instance, is what later requests read credentials from.
            this.Configuration = ElnoNo.Client.Configuration.MergeConfigurations(
                ElnoNo.Client.GlobalConfiguration.Instance,
                configuration
            );
            this.Client = new ElnoNo.Client.ApiClient(this.Configuration.BasePath);
            this.AsynchronousClient = new ElnoNo.Client.ApiClient(this.Configuration.BasePath);
            ExceptionFactory = ElnoNo.Client.Configuration.DefaultExceptionFactory;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UserControllerApi"/> class
        /// using a Configuration object and client instance.
        /// </summary>
        /// <param name="client">The client interface for synchronous API access.</param>
        /// <param name="asyncClient">The client interface for asynchronous API access.</param>
        /// <param name="configuration">The configuration object.</param>
        public UserControllerApi(ElnoNo.Client.ISynchronousClient client, ElnoNo.Client.IAsynchronousClient asyncClient, ElnoNo.Client.IReadableConfiguration configuration)
        {
            // All three dependencies are required. Nothing here falls back to a default client or
            // to the global configuration.
            if (client == null) throw new ArgumentNullException("client");
            if (asyncClient == null) throw new ArgumentNullException("asyncClient");
            if (configuration == null) throw new ArgumentNullException("configuration");

            this.Client = client;
            this.AsynchronousClient = asyncClient;
            // Used exactly as given, with no merge with GlobalConfiguration.Instance. Global
            // credentials and settings therefore do not apply to this instance.
            this.Configuration = configuration;
            // Injected clients still get the default exception translation unless the caller sets
            // ExceptionFactory afterwards.
            this.ExceptionFactory = ElnoNo.Client.Configuration.DefaultExceptionFactory;
        }

        /// <summary>
        /// Gets the base path of the API client.
        /// </summary>
        /// <value>The base path</value>
        public String GetBasePath()
        {
            // Reads the current Configuration. If Configuration is replaced, this can differ from
            // the base path the clients were built with.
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
                // The multicast check runs on every read. Each operation reads ExceptionFactory
                // only after its request has completed, so a combined delegate throws
                // InvalidOperationException after the server has already acted on the call.
                if (_exceptionFactory != null && _exceptionFactory.GetInvocationList().Length > 1)
                {
                    throw new InvalidOperationException("Multicast delegate for ExceptionFactory is unsupported.");
                }
                // May be null. Every operation tests for null and then skips error translation,
                // returning the raw response.
                return _exceptionFactory;
            }
            // Multicast delegates are accepted here and rejected only later, when the getter runs.
            set { _exceptionFactory = value; }
        }

        /// <summary>
        /// Gets the synchronous client
        /// </summary>
        /// <value>Returns the synchronous client</value>
        public ElnoNo.Client.ISynchronousClient Client { get; set; }

        /// <summary>
        /// Gets the asynchronous client
        /// </summary>
        /// <value>Returns the asynchronous client</value>
        public ElnoNo.Client.IAsynchronousClient AsynchronousClient { get; set; }
        /// <summary>
        /// Count instances of the model matched by where from the data source. Required parameters: Authorization header with user JWT, for example: Authorization: Bearer xxx.yyy.zzz
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <returns>LoopbackCount</returns>
        public LoopbackCount UserControllerCount(Dictionary<string, object> where = null)
        {
            // Returns only the deserialized body. Status code and headers are dropped; use the
            // WithHttpInfo form to see them.
            ElnoNo.Client.ApiResponse<LoopbackCount> localVarResponse = UserControllerCountWithHttpInfo(where);
            return localVarResponse.Data;
        }

        /// <summary>
        /// Count instances of the model matched by where from the data source. Required parameters: Authorization header with user JWT, for example: Authorization: Bearer xxx.yyy.zzz
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <returns>ApiResponse of LoopbackCount</returns>
        public ElnoNo.Client.ApiResponse< LoopbackCount > UserControllerCountWithHttpInfo(Dictionary<string, object> where = null)
        {
            // A fresh options object per call, so headers and parameters never carry over between
            // requests.
            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            string[] _contentTypes = new string[] {
            };

            // to determine the Content-Type header
            string localVarHttpContentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            // The list of content types is empty because this GET sends no body. The header is
            // added only if the selector returns a value.
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            string[] _accepts = new string[] {
                "application/json"
            };

            // to determine the Accept header
            string localVarHttpHeaderAccept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            // Only the chosen Accept value is sent. Nothing is added when the selector returns
            // null.
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // A null where omits the query parameter entirely. A non-null dictionary is flattened
            // by ParameterToMultiMap under the name "where".
            if (where != null) localVarRequestOptions.QueryParameters.Add(ElnoNo.Client.ClientUtils.ParameterToMultiMap("", "where", where));

            // authentication (JWT) required
            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                // Basic credentials are added when either field is non-empty. For example,
                // username "u" with an empty password encodes "u:".
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (bearer) required
            // http bearer authentication required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                // Added after the Basic entry. When both credentials and a token are set, two
                // Authorization entries are added; which one reaches the server depends on how
                // HeaderParameters and the client combine them.
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            ElnoNo.Client.ApiResponse<LoopbackCount> localVarResponse = this.Client.Get<LoopbackCount>("/users/count", localVarRequestOptions, this.Configuration);
            // Error translation happens only after the request has completed. The factory decides
            // which responses become exceptions; a null result returns the response as is.
            if (ExceptionFactory != null)
            {
                Exception _exception = ExceptionFactory("UserControllerCount", localVarResponse);
                if (_exception != null) throw _exception;
            }

            // The full response is returned, including status and headers, for callers that need
            // more than Data.
            return localVarResponse;
        }

        /// <summary>
        /// Count instances of the model matched by where from the data source. Required parameters: Authorization header with user JWT, for example: Authorization: Bearer xxx.yyy.zzz
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of LoopbackCount</returns>
        public async System.Threading.Tasks.Task<LoopbackCount> UserControllerCountAsync(Dictionary<string, object> where = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // ConfigureAwait(false) lets the continuation resume without the caller's
            // synchronization context.
            ElnoNo.Client.ApiResponse<LoopbackCount> localVarResponse = await UserControllerCountWithHttpInfoAsync(where, cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;

        }

        /// <summary>
        /// Count instances of the model matched by where from the data source. Required parameters: Authorization header with user JWT, for example: Authorization: Bearer xxx.yyy.zzz
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (LoopbackCount)</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<LoopbackCount>> UserControllerCountWithHttpInfoAsync(Dictionary<string, object> where = null, CancellationToken cancellationToken = default(CancellationToken))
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

            // Same rule as the blocking form: a null where sends no filter parameter.
            if (where != null) localVarRequestOptions.QueryParameters.Add(ElnoNo.Client.ClientUtils.ParameterToMultiMap("", "where", where));

            // authentication (JWT) required
            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (bearer) required
            // http bearer authentication required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request

            ElnoNo.Client.ApiResponse<LoopbackCount> localVarResponse = await this.AsynchronousClient.GetAsync<LoopbackCount>("/users/count", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);
            if (ExceptionFactory != null)
            {
                Exception _exception = ExceptionFactory("UserControllerCount", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Create a new instance of the model and persist it into the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userWithUserGroups"> (optional)</param>
        /// <returns>User</returns>
        public User UserControllerCreate(UserWithUserGroups userWithUserGroups = null)
        {
            // The body may be null because the parameter is optional. Whether an empty create is
            // accepted is decided by the server.
            ElnoNo.Client.ApiResponse<User> localVarResponse = UserControllerCreateWithHttpInfo(userWithUserGroups);
            return localVarResponse.Data;
        }

        /// <summary>
        /// Create a new instance of the model and persist it into the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userWithUserGroups"> (optional)</param>
        /// <returns>ApiResponse of User</returns>
        public ElnoNo.Client.ApiResponse< User > UserControllerCreateWithHttpInfo(UserWithUserGroups userWithUserGroups = null)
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

            // Assigned as the request body. Serialization is left to the client, which uses the
            // JSON content type chosen above.
            localVarRequestOptions.Data = userWithUserGroups;

            // authentication (JWT) required
            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (bearer) required
            // http bearer authentication required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            ElnoNo.Client.ApiResponse<User> localVarResponse = this.Client.Post<User>("/users", localVarRequestOptions, this.Configuration);
            if (ExceptionFactory != null)
            {
                Exception _exception = ExceptionFactory("UserControllerCreate", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Create a new instance of the model and persist it into the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userWithUserGroups"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of User</returns>
        public async System.Threading.Tasks.Task<User> UserControllerCreateAsync(UserWithUserGroups userWithUserGroups = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            ElnoNo.Client.ApiResponse<User> localVarResponse = await UserControllerCreateWithHttpInfoAsync(userWithUserGroups, cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;

        }

        /// <summary>
        /// Create a new instance of the model and persist it into the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userWithUserGroups"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (User)</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<User>> UserControllerCreateWithHttpInfoAsync(UserWithUserGroups userWithUserGroups = null, CancellationToken cancellationToken = default(CancellationToken))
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

            localVarRequestOptions.Data = userWithUserGroups;

            // authentication (JWT) required
            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (bearer) required
            // http bearer authentication required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request

            ElnoNo.Client.ApiResponse<User> localVarResponse = await this.AsynchronousClient.PostAsync<User>("/users", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);
            if (ExceptionFactory != null)
            {
                Exception _exception = ExceptionFactory("UserControllerCreate", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Delete a model instance by {{id}} from the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">guid of User</param>
        /// <returns></returns>
        public void UserControllerDeleteById(string guid)
        {
             // The response is discarded. Failures still surface as exceptions from the exception
             // factory.
             UserControllerDeleteByIdWithHttpInfo(guid);
        }

        /// <summary>
        /// Delete a model instance by {{id}} from the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">guid of User</param>
        /// <returns>ApiResponse of Object(void)</returns>
        public ElnoNo.Client.ApiResponse<Object> UserControllerDeleteByIdWithHttpInfo(string guid)
        {
            // verify the required parameter 'guid' is set
            if (guid == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'guid' when calling UserControllerApi->UserControllerDeleteById");

            // guid is rejected only when null, with an ApiException of status 400 raised locally
            // before any request is sent. An empty string passes and goes into the path.
            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            string[] _contentTypes = new string[] {
            };

            // to determine the Content-Type header
            string localVarHttpContentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // The delete expects no body, so no Accept value is offered.
            string[] _accepts = new string[] {
            };

            // to determine the Accept header
            string localVarHttpHeaderAccept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // Fills the {guid} placeholder in "/users/{guid}".
            localVarRequestOptions.PathParameters.Add("guid", ElnoNo.Client.ClientUtils.ParameterToString(guid)); // path parameter

            // authentication (JWT) required
            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (bearer) required
            // http bearer authentication required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            ElnoNo.Client.ApiResponse<Object> localVarResponse = this.Client.Delete<Object>("/users/{guid}", localVarRequestOptions, this.Configuration);
            if (ExceptionFactory != null)
            {
                Exception _exception = ExceptionFactory("UserControllerDeleteById", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Delete a model instance by {{id}} from the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">guid of User</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of void</returns>
        public async System.Threading.Tasks.Task UserControllerDeleteByIdAsync(string guid, CancellationToken cancellationToken = default(CancellationToken))
        {
             // The result is awaited and discarded. Failures still propagate as exceptions.
             await UserControllerDeleteByIdWithHttpInfoAsync(guid, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Delete a model instance by {{id}} from the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">guid of User</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<Object>> UserControllerDeleteByIdWithHttpInfoAsync(string guid, CancellationToken cancellationToken = default(CancellationToken))
        {
            // verify the required parameter 'guid' is set
            if (guid == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'guid' when calling UserControllerApi->UserControllerDeleteById");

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

            localVarRequestOptions.PathParameters.Add("guid", ElnoNo.Client.ClientUtils.ParameterToString(guid)); // path parameter

            // authentication (JWT) required
            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (bearer) required
            // http bearer authentication required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request

            ElnoNo.Client.ApiResponse<Object> localVarResponse = await this.AsynchronousClient.DeleteAsync<Object>("/users/{guid}", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);
            if (ExceptionFactory != null)
            {
                Exception _exception = ExceptionFactory("UserControllerDeleteById", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Find all instances of the model matched by filter from the data source. Required parameters: Authorization header with user JWT, for example: Authorization: Bearer xxx.yyy.zzz
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter">Filter defining fields, where, include, order, offset, and limit - must be a JSON-encoded string ({\&quot;something\&quot;:\&quot;value\&quot;}) (optional)</param>
        /// <returns>List&lt;UserWithRelations&gt;</returns>
        public List<UserWithRelations> UserControllerFind(UserFilter1 filter = null)
        {
            // Returns the list body only. The count and the headers stay available through
            // WithHttpInfo.
            ElnoNo.Client.ApiResponse<List<UserWithRelations>> localVarResponse = UserControllerFindWithHttpInfo(filter);
            return localVarResponse.Data;
        }

        /// <summary>
        /// Find all instances of the model matched by filter from the data source. Required parameters: Authorization header with user JWT, for example: Authorization: Bearer xxx.yyy.zzz
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter">Filter defining fields, where, include, order, offset, and limit - must be a JSON-encoded string ({\&quot;something\&quot;:\&quot;value\&quot;}) (optional)</param>
        /// <returns>ApiResponse of List&lt;UserWithRelations&gt;</returns>
        public ElnoNo.Client.ApiResponse< List<UserWithRelations> > UserControllerFindWithHttpInfo(UserFilter1 filter = null)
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

            // A null filter sends no query parameter, and the server applies its own defaults.
            if (filter != null) localVarRequestOptions.QueryParameters.Add(ElnoNo.Client.ClientUtils.ParameterToMultiMap("", "filter", filter));

            // authentication (JWT) required
            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (bearer) required
            // http bearer authentication required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            ElnoNo.Client.ApiResponse<List<UserWithRelations>> localVarResponse = this.Client.Get<List<UserWithRelations>>("/users", localVarRequestOptions, this.Configuration);
            if (ExceptionFactory != null)
            {
                Exception _exception = ExceptionFactory("UserControllerFind", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Find all instances of the model matched by filter from the data source. Required parameters: Authorization header with user JWT, for example: Authorization: Bearer xxx.yyy.zzz
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter">Filter defining fields, where, include, order, offset, and limit - must be a JSON-encoded string ({\&quot;something\&quot;:\&quot;value\&quot;}) (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of List&lt;UserWithRelations&gt;</returns>
        public async System.Threading.Tasks.Task<List<UserWithRelations>> UserControllerFindAsync(UserFilter1 filter = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            ElnoNo.Client.ApiResponse<List<UserWithRelations>> localVarResponse = await UserControllerFindWithHttpInfoAsync(filter, cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;

        }

        /// <summary>
        /// Find all instances of the model matched by filter from the data source. Required parameters: Authorization header with user JWT, for example: Authorization: Bearer xxx.yyy.zzz
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter">Filter defining fields, where, include, order, offset, and limit - must be a JSON-encoded string ({\&quot;something\&quot;:\&quot;value\&quot;}) (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (List<UserWithRelations>)</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<List<UserWithRelations>>> UserControllerFindWithHttpInfoAsync(UserFilter1 filter = null, CancellationToken cancellationToken = default(CancellationToken))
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

            if (filter != null) localVarRequestOptions.QueryParameters.Add(ElnoNo.Client.ClientUtils.ParameterToMultiMap("", "filter", filter));

            // authentication (JWT) required
            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (bearer) required
            // http bearer authentication required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request

            ElnoNo.Client.ApiResponse<List<UserWithRelations>> localVarResponse = await this.AsynchronousClient.GetAsync<List<UserWithRelations>>("/users", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);
            if (ExceptionFactory != null)
            {
                Exception _exception = ExceptionFactory("UserControllerFind", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Find a model instance by {{id}} from the data source. Required parameters: Authorization header with user JWT, for example: Authorization: Bearer xxx.yyy.zzz
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">guid of User</param>
        /// <param name="filter">Filter defining fields and include - must be a JSON-encoded string ({\&quot;something\&quot;:\&quot;value\&quot;}) (optional)</param>
        /// <returns>UserWithRelations</returns>
        public UserWithRelations UserControllerFindById(string guid, UserFilter filter = null)
        {
            // guid is validated inside the WithHttpInfo method, so a null value throws before any
            // request is made.
            ElnoNo.Client.ApiResponse<UserWithRelations> localVarResponse = UserControllerFindByIdWithHttpInfo(guid, filter);
            return localVarResponse.Data;
        }

        /// <summary>
        /// Find a model instance by {{id}} from the data source. Required parameters: Authorization header with user JWT, for example: Authorization: Bearer xxx.yyy.zzz
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">guid of User</param>
        /// <param name="filter">Filter defining fields and include - must be a JSON-encoded string ({\&quot;something\&quot;:\&quot;value\&quot;}) (optional)</param>
        /// <returns>ApiResponse of UserWithRelations</returns>
        public ElnoNo.Client.ApiResponse< UserWithRelations > UserControllerFindByIdWithHttpInfo(string guid, UserFilter filter = null)
        {
            // verify the required parameter 'guid' is set
            if (guid == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'guid' when calling UserControllerApi->UserControllerFindById");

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

            // guid is placed in the path, while the optional filter below goes into the query
            // string.
            localVarRequestOptions.PathParameters.Add("guid", ElnoNo.Client.ClientUtils.ParameterToString(guid)); // path parameter
            // Only fields and include apply here (UserFilter), unlike the collection query, which
            // uses UserFilter1.
            if (filter != null) localVarRequestOptions.QueryParameters.Add(ElnoNo.Client.ClientUtils.ParameterToMultiMap("", "filter", filter));

            // authentication (JWT) required
            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (bearer) required
            // http bearer authentication required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            ElnoNo.Client.ApiResponse<UserWithRelations> localVarResponse = this.Client.Get<UserWithRelations>("/users/{guid}", localVarRequestOptions, this.Configuration);
            if (ExceptionFactory != null)
            {
                Exception _exception = ExceptionFactory("UserControllerFindById", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Find a model instance by {{id}} from the data source. Required parameters: Authorization header with user JWT, for example: Authorization: Bearer xxx.yyy.zzz
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">guid of User</param>
        /// <param name="filter">Filter defining fields and include - must be a JSON-encoded string ({\&quot;something\&quot;:\&quot;value\&quot;}) (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of UserWithRelations</returns>
        public async System.Threading.Tasks.Task<UserWithRelations> UserControllerFindByIdAsync(string guid, UserFilter filter = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            ElnoNo.Client.ApiResponse<UserWithRelations> localVarResponse = await UserControllerFindByIdWithHttpInfoAsync(guid, filter, cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;

        }

        /// <summary>
        /// Find a model instance by {{id}} from the data source. Required parameters: Authorization header with user JWT, for example: Authorization: Bearer xxx.yyy.zzz
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">guid of User</param>
        /// <param name="filter">Filter defining fields and include - must be a JSON-encoded string ({\&quot;something\&quot;:\&quot;value\&quot;}) (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (UserWithRelations)</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<UserWithRelations>> UserControllerFindByIdWithHttpInfoAsync(string guid, UserFilter filter = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // verify the required parameter 'guid' is set
            if (guid == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'guid' when calling UserControllerApi->UserControllerFindById");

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

            localVarRequestOptions.PathParameters.Add("guid", ElnoNo.Client.ClientUtils.ParameterToString(guid)); // path parameter
            if (filter != null) localVarRequestOptions.QueryParameters.Add(ElnoNo.Client.ClientUtils.ParameterToMultiMap("", "filter", filter));

            // authentication (JWT) required
            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (bearer) required
            // http bearer authentication required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request

            ElnoNo.Client.ApiResponse<UserWithRelations> localVarResponse = await this.AsynchronousClient.GetAsync<UserWithRelations>("/users/{guid}", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);
            if (ExceptionFactory != null)
            {
                Exception _exception = ExceptionFactory("UserControllerFindById", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Get Current User Profile Required parameters: Authorization header with user JWT, for example: Authorization: Bearer xxx.yyy.zzz
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>UserWithRelations</returns>
        public UserWithRelations UserControllerGetCurrentUser()
        {
            // Takes no parameters. The user returned is determined only by the credentials added
            // to the request.
            ElnoNo.Client.ApiResponse<UserWithRelations> localVarResponse = UserControllerGetCurrentUserWithHttpInfo();
            return localVarResponse.Data;
        }

        /// <summary>
        /// Get Current User Profile Required parameters: Authorization header with user JWT, for example: Authorization: Bearer xxx.yyy.zzz
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of UserWithRelations</returns>
        public ElnoNo.Client.ApiResponse< UserWithRelations > UserControllerGetCurrentUserWithHttpInfo()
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

            // authentication (JWT) required
            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (bearer) required
            // http bearer authentication required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            ElnoNo.Client.ApiResponse<UserWithRelations> localVarResponse = this.Client.Get<UserWithRelations>("/users/current", localVarRequestOptions, this.Configuration);
            if (ExceptionFactory != null)
            {
                Exception _exception = ExceptionFactory("UserControllerGetCurrentUser", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Get Current User Profile Required parameters: Authorization header with user JWT, for example: Authorization: Bearer xxx.yyy.zzz
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of UserWithRelations</returns>
        public async System.Threading.Tasks.Task<UserWithRelations> UserControllerGetCurrentUserAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            ElnoNo.Client.ApiResponse<UserWithRelations> localVarResponse = await UserControllerGetCurrentUserWithHttpInfoAsync(cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;

        }

        /// <summary>
        /// Get Current User Profile Required parameters: Authorization header with user JWT, for example: Authorization: Bearer xxx.yyy.zzz
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (UserWithRelations)</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<UserWithRelations>> UserControllerGetCurrentUserWithHttpInfoAsync(CancellationToken cancellationToken = default(CancellationToken))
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

            // authentication (JWT) required
            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (bearer) required
            // http bearer authentication required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request

            ElnoNo.Client.ApiResponse<UserWithRelations> localVarResponse = await this.AsynchronousClient.GetAsync<UserWithRelations>("/users/current", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);
            if (ExceptionFactory != null)
            {
                Exception _exception = ExceptionFactory("UserControllerGetCurrentUser", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Login a user with username/email and password
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="inlineObject"></param>
        /// <returns>InlineResponse2003</returns>
        public InlineResponse2003 UserControllerLogin(InlineObject inlineObject)
        {
            // A null inlineObject throws a local ApiException with status 400.
            ElnoNo.Client.ApiResponse<InlineResponse2003> localVarResponse = UserControllerLoginWithHttpInfo(inlineObject);
            return localVarResponse.Data;
        }

        /// <summary>
        /// Login a user with username/email and password
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="inlineObject"></param>
        /// <returns>ApiResponse of InlineResponse2003</returns>
        public ElnoNo.Client.ApiResponse< InlineResponse2003 > UserControllerLoginWithHttpInfo(InlineObject inlineObject)
        {
            // verify the required parameter 'inlineObject' is set
            if (inlineObject == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'inlineObject' when calling UserControllerApi->UserControllerLogin");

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

            // Login details travel in the JSON body. Any configured Basic credentials or access
            // token are still attached as headers.
            localVarRequestOptions.Data = inlineObject;

            // authentication (JWT) required
            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (bearer) required
            // http bearer authentication required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            ElnoNo.Client.ApiResponse<InlineResponse2003> localVarResponse = this.Client.Post<InlineResponse2003>("/users/login", localVarRequestOptions, this.Configuration);
            if (ExceptionFactory != null)
            {
                Exception _exception = ExceptionFactory("UserControllerLogin", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Login a user with username/email and password
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="inlineObject"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of InlineResponse2003</returns>
        public async System.Threading.Tasks.Task<InlineResponse2003> UserControllerLoginAsync(InlineObject inlineObject, CancellationToken cancellationToken = default(CancellationToken))
        {
            ElnoNo.Client.ApiResponse<InlineResponse2003> localVarResponse = await UserControllerLoginWithHttpInfoAsync(inlineObject, cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;

        }

        /// <summary>
        /// Login a user with username/email and password
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="inlineObject"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (InlineResponse2003)</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<InlineResponse2003>> UserControllerLoginWithHttpInfoAsync(InlineObject inlineObject, CancellationToken cancellationToken = default(CancellationToken))
        {
            // verify the required parameter 'inlineObject' is set
            if (inlineObject == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'inlineObject' when calling UserControllerApi->UserControllerLogin");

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

            localVarRequestOptions.Data = inlineObject;

            // authentication (JWT) required
            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (bearer) required
            // http bearer authentication required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request

            ElnoNo.Client.ApiResponse<InlineResponse2003> localVarResponse = await this.AsynchronousClient.PostAsync<InlineResponse2003>("/users/login", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);
            if (ExceptionFactory != null)
            {
                Exception _exception = ExceptionFactory("UserControllerLogin", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Logout a user with accessToken
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns></returns>
        public void UserControllerLogout()
        {
             // Sends no body. The session to end is identified only by the Authorization header
             // built from Configuration.
             UserControllerLogoutWithHttpInfo();
        }

        /// <summary>
        /// Logout a user with accessToken
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of Object(void)</returns>
        public ElnoNo.Client.ApiResponse<Object> UserControllerLogoutWithHttpInfo()
        {
            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            string[] _contentTypes = new string[] {
            };

            // to determine the Content-Type header
            string localVarHttpContentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // No response body is expected, so no Accept value is offered.
            string[] _accepts = new string[] {
            };

            // to determine the Accept header
            string localVarHttpHeaderAccept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // authentication (JWT) required
            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (bearer) required
            // http bearer authentication required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            ElnoNo.Client.ApiResponse<Object> localVarResponse = this.Client.Post<Object>("/users/logout", localVarRequestOptions, this.Configuration);
            if (ExceptionFactory != null)
            {
                Exception _exception = ExceptionFactory("UserControllerLogout", localVarResponse);
                if (_exception != null) throw _exception;
            }

            // Configuration.AccessToken is left unchanged after logout.
            return localVarResponse;
        }

        /// <summary>
        /// Logout a user with accessToken
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of void</returns>
        public async System.Threading.Tasks.Task UserControllerLogoutAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
             await UserControllerLogoutWithHttpInfoAsync(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Logout a user with accessToken
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<Object>> UserControllerLogoutWithHttpInfoAsync(CancellationToken cancellationToken = default(CancellationToken))
        {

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

            // authentication (JWT) required
            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (bearer) required
            // http bearer authentication required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request

            ElnoNo.Client.ApiResponse<Object> localVarResponse = await this.AsynchronousClient.PostAsync<Object>("/users/logout", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);
            if (ExceptionFactory != null)
            {
                Exception _exception = ExceptionFactory("UserControllerLogout", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Reference refresh route for jwts
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="inlineObject1"></param>
        /// <returns>InlineResponse2004</returns>
        public InlineResponse2004 UserControllerRefresh(InlineObject1 inlineObject1)
        {
            // A null inlineObject1 throws a local ApiException with status 400 before sending.
            ElnoNo.Client.ApiResponse<InlineResponse2004> localVarResponse = UserControllerRefreshWithHttpInfo(inlineObject1);
            return localVarResponse.Data;
        }

        /// <summary>
        /// Reference refresh route for jwts
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="inlineObject1"></param>
        /// <returns>ApiResponse of InlineResponse2004</returns>
        public ElnoNo.Client.ApiResponse< InlineResponse2004 > UserControllerRefreshWithHttpInfo(InlineObject1 inlineObject1)
        {
            // verify the required parameter 'inlineObject1' is set
            if (inlineObject1 == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'inlineObject1' when calling UserControllerApi->UserControllerRefresh");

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

            // The refresh input is sent in the JSON body. Existing credentials are added as
            // headers as for any other call.
            localVarRequestOptions.Data = inlineObject1;

            // authentication (JWT) required
            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (bearer) required
            // http bearer authentication required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            ElnoNo.Client.ApiResponse<InlineResponse2004> localVarResponse = this.Client.Post<InlineResponse2004>("/users/refresh", localVarRequestOptions, this.Configuration);
            if (ExceptionFactory != null)
            {
                Exception _exception = ExceptionFactory("UserControllerRefresh", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Reference refresh route for jwts
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="inlineObject1"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of InlineResponse2004</returns>
        public async System.Threading.Tasks.Task<InlineResponse2004> UserControllerRefreshAsync(InlineObject1 inlineObject1, CancellationToken cancellationToken = default(CancellationToken))
        {
            ElnoNo.Client.ApiResponse<InlineResponse2004> localVarResponse = await UserControllerRefreshWithHttpInfoAsync(inlineObject1, cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;

        }

        /// <summary>
        /// Reference refresh route for jwts
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="inlineObject1"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (InlineResponse2004)</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<InlineResponse2004>> UserControllerRefreshWithHttpInfoAsync(InlineObject1 inlineObject1, CancellationToken cancellationToken = default(CancellationToken))
        {
            // verify the required parameter 'inlineObject1' is set
            if (inlineObject1 == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'inlineObject1' when calling UserControllerApi->UserControllerRefresh");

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

            localVarRequestOptions.Data = inlineObject1;

            // authentication (JWT) required
            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (bearer) required
            // http bearer authentication required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request

            ElnoNo.Client.ApiResponse<InlineResponse2004> localVarResponse = await this.AsynchronousClient.PostAsync<InlineResponse2004>("/users/refresh", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);
            if (ExceptionFactory != null)
            {
                Exception _exception = ExceptionFactory("UserControllerRefresh", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Replace attributes for a model instance and persist it into the data source. Required parameters: Authorization header with user JWT, for example: Authorization: Bearer xxx.yyy.zzz
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">guid of User</param>
        /// <param name="userWithUserGroups"> (optional)</param>
        /// <returns></returns>
        public void UserControllerReplaceById(string guid, UserWithUserGroups userWithUserGroups = null)
        {
             // The response is discarded; errors surface through the exception factory.
             UserControllerReplaceByIdWithHttpInfo(guid, userWithUserGroups);
        }

        /// <summary>
        /// Replace attributes for a model instance and persist it into the data source. Required parameters: Authorization header with user JWT, for example: Authorization: Bearer xxx.yyy.zzz
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">guid of User</param>
        /// <param name="userWithUserGroups"> (optional)</param>
        /// <returns>ApiResponse of Object(void)</returns>
        public ElnoNo.Client.ApiResponse<Object> UserControllerReplaceByIdWithHttpInfo(string guid, UserWithUserGroups userWithUserGroups = null)
        {
            // verify the required parameter 'guid' is set
            if (guid == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'guid' when calling UserControllerApi->UserControllerReplaceById");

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

            // guid fills the path placeholder, and the body below carries the replacement user.
            localVarRequestOptions.PathParameters.Add("guid", ElnoNo.Client.ClientUtils.ParameterToString(guid)); // path parameter
            // Optional and may be null. PUT sends whatever is given as the full replacement.
            localVarRequestOptions.Data = userWithUserGroups;

            // authentication (JWT) required
            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (bearer) required
            // http bearer authentication required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            ElnoNo.Client.ApiResponse<Object> localVarResponse = this.Client.Put<Object>("/users/{guid}", localVarRequestOptions, this.Configuration);
            if (ExceptionFactory != null)
            {
                Exception _exception = ExceptionFactory("UserControllerReplaceById", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Replace attributes for a model instance and persist it into the data source. Required parameters: Authorization header with user JWT, for example: Authorization: Bearer xxx.yyy.zzz
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">guid of User</param>
        /// <param name="userWithUserGroups"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of void</returns>
        public async System.Threading.Tasks.Task UserControllerReplaceByIdAsync(string guid, UserWithUserGroups userWithUserGroups = null, CancellationToken cancellationToken = default(CancellationToken))
        {
             await UserControllerReplaceByIdWithHttpInfoAsync(guid, userWithUserGroups, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Replace attributes for a model instance and persist it into the data source. Required parameters: Authorization header with user JWT, for example: Authorization: Bearer xxx.yyy.zzz
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">guid of User</param>
        /// <param name="userWithUserGroups"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<Object>> UserControllerReplaceByIdWithHttpInfoAsync(string guid, UserWithUserGroups userWithUserGroups = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // verify the required parameter 'guid' is set
            if (guid == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'guid' when calling UserControllerApi->UserControllerReplaceById");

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

            localVarRequestOptions.PathParameters.Add("guid", ElnoNo.Client.ClientUtils.ParameterToString(guid)); // path parameter
            localVarRequestOptions.Data = userWithUserGroups;

            // authentication (JWT) required
            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (bearer) required
            // http bearer authentication required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request

            ElnoNo.Client.ApiResponse<Object> localVarResponse = await this.AsynchronousClient.PutAsync<Object>("/users/{guid}", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);
            if (ExceptionFactory != null)
            {
                Exception _exception = ExceptionFactory("UserControllerReplaceById", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Update instances of the model matched by {{where}} from the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <param name="partialUserWithUserGroups"> (optional)</param>
        /// <returns>LoopbackCount</returns>
        public LoopbackCount UserControllerUpdateAll(Dictionary<string, object> where = null, PartialUserWithUserGroups partialUserWithUserGroups = null)
        {
            // Returns a LoopbackCount for the matched records.
            ElnoNo.Client.ApiResponse<LoopbackCount> localVarResponse = UserControllerUpdateAllWithHttpInfo(where, partialUserWithUserGroups);
            return localVarResponse.Data;
        }

        /// <summary>
        /// Update instances of the model matched by {{where}} from the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <param name="partialUserWithUserGroups"> (optional)</param>
        /// <returns>ApiResponse of LoopbackCount</returns>
        public ElnoNo.Client.ApiResponse< LoopbackCount > UserControllerUpdateAllWithHttpInfo(Dictionary<string, object> where = null, PartialUserWithUserGroups partialUserWithUserGroups = null)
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

            // A null where sends no match criteria. Which users the server then updates is decided
            // by the server.
            if (where != null) localVarRequestOptions.QueryParameters.Add(ElnoNo.Client.ClientUtils.ParameterToMultiMap("", "where", where));
            // A partial model: only the fields set are meant to change.
            localVarRequestOptions.Data = partialUserWithUserGroups;

            // authentication (JWT) required
            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (bearer) required
            // http bearer authentication required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            ElnoNo.Client.ApiResponse<LoopbackCount> localVarResponse = this.Client.Patch<LoopbackCount>("/users", localVarRequestOptions, this.Configuration);
            if (ExceptionFactory != null)
            {
                Exception _exception = ExceptionFactory("UserControllerUpdateAll", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Update instances of the model matched by {{where}} from the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <param name="partialUserWithUserGroups"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of LoopbackCount</returns>
        public async System.Threading.Tasks.Task<LoopbackCount> UserControllerUpdateAllAsync(Dictionary<string, object> where = null, PartialUserWithUserGroups partialUserWithUserGroups = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            ElnoNo.Client.ApiResponse<LoopbackCount> localVarResponse = await UserControllerUpdateAllWithHttpInfoAsync(where, partialUserWithUserGroups, cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;

        }

        /// <summary>
        /// Update instances of the model matched by {{where}} from the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <param name="partialUserWithUserGroups"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (LoopbackCount)</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<LoopbackCount>> UserControllerUpdateAllWithHttpInfoAsync(Dictionary<string, object> where = null, PartialUserWithUserGroups partialUserWithUserGroups = null, CancellationToken cancellationToken = default(CancellationToken))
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

            if (where != null) localVarRequestOptions.QueryParameters.Add(ElnoNo.Client.ClientUtils.ParameterToMultiMap("", "where", where));
            localVarRequestOptions.Data = partialUserWithUserGroups;

            // authentication (JWT) required
            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (bearer) required
            // http bearer authentication required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request

            ElnoNo.Client.ApiResponse<LoopbackCount> localVarResponse = await this.AsynchronousClient.PatchAsync<LoopbackCount>("/users", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);
            if (ExceptionFactory != null)
            {
                Exception _exception = ExceptionFactory("UserControllerUpdateAll", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Patch attributes for a model instance and persist it into the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">guid of User</param>
        /// <param name="partialUserWithUserGroups"> (optional)</param>
        /// <returns></returns>
        public void UserControllerUpdateById(string guid, PartialUserWithUserGroups partialUserWithUserGroups = null)
        {
             // The response is discarded; errors surface through the exception factory.
             UserControllerUpdateByIdWithHttpInfo(guid, partialUserWithUserGroups);
        }

        /// <summary>
        /// Patch attributes for a model instance and persist it into the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">guid of User</param>
        /// <param name="partialUserWithUserGroups"> (optional)</param>
        /// <returns>ApiResponse of Object(void)</returns>
        public ElnoNo.Client.ApiResponse<Object> UserControllerUpdateByIdWithHttpInfo(string guid, PartialUserWithUserGroups partialUserWithUserGroups = null)
        {
            // verify the required parameter 'guid' is set
            if (guid == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'guid' when calling UserControllerApi->UserControllerUpdateById");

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

            // guid selects the single user to patch.
            localVarRequestOptions.PathParameters.Add("guid", ElnoNo.Client.ClientUtils.ParameterToString(guid)); // path parameter
            localVarRequestOptions.Data = partialUserWithUserGroups;

            // authentication (JWT) required
            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (bearer) required
            // http bearer authentication required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            ElnoNo.Client.ApiResponse<Object> localVarResponse = this.Client.Patch<Object>("/users/{guid}", localVarRequestOptions, this.Configuration);
            if (ExceptionFactory != null)
            {
                Exception _exception = ExceptionFactory("UserControllerUpdateById", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Patch attributes for a model instance and persist it into the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">guid of User</param>
        /// <param name="partialUserWithUserGroups"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of void</returns>
        public async System.Threading.Tasks.Task UserControllerUpdateByIdAsync(string guid, PartialUserWithUserGroups partialUserWithUserGroups = null, CancellationToken cancellationToken = default(CancellationToken))
        {
             await UserControllerUpdateByIdWithHttpInfoAsync(guid, partialUserWithUserGroups, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Patch attributes for a model instance and persist it into the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">guid of User</param>
        /// <param name="partialUserWithUserGroups"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<Object>> UserControllerUpdateByIdWithHttpInfoAsync(string guid, PartialUserWithUserGroups partialUserWithUserGroups = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // verify the required parameter 'guid' is set
            if (guid == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'guid' when calling UserControllerApi->UserControllerUpdateById");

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

            localVarRequestOptions.PathParameters.Add("guid", ElnoNo.Client.ClientUtils.ParameterToString(guid)); // path parameter
            localVarRequestOptions.Data = partialUserWithUserGroups;

            // authentication (JWT) required
            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }
            // authentication (bearer) required
            // http bearer authentication required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request

            ElnoNo.Client.ApiResponse<Object> localVarResponse = await this.AsynchronousClient.PatchAsync<Object>("/users/{guid}", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);
            if (ExceptionFactory != null)
            {
                Exception _exception = ExceptionFactory("UserControllerUpdateById", localVarResponse);
                if (_exception != null) throw _exception;
            }

            return localVarResponse;
        }

    }
}
