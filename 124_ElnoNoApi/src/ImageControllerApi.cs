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
    public class ImageControllerApi : IImageControllerApi
    {
        /// <summary>
        /// The initial factory returns null for every response, so no call would throw until a
        /// constructor replaces it with the default factory.
        /// </summary>
        private ExceptionFactory _exceptionFactory = (name, response) => null;

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageControllerApi"/> class
        /// using the global configuration for the API endpoint.
        /// </summary>
        public ImageControllerApi() : this((string)null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageControllerApi"/> class
        /// </summary>
        /// <param name="basePath">The target service's base path in URL format.</param>
        public ImageControllerApi(string basePath)
        {
            // The global configuration is merged with one that carries only the base path, so a
            // null basePath leaves the global base path in effect and all other settings come from
            // the global instance.
            this.Configuration = ElnoNo.Client.Configuration.MergeConfigurations(
                ElnoNo.Client.GlobalConfiguration.Instance,
                new ElnoNo.Client.Configuration { BasePath = basePath }
            );
            // The blocking and asynchronous clients are separate instances built from the merged
            // base path, so a later change to Configuration.BasePath does not move either client.
            this.Client = new ElnoNo.Client.ApiClient(this.Configuration.BasePath);
            this.AsynchronousClient = new ElnoNo.Client.ApiClient(this.Configuration.BasePath);
            // Every constructor installs the default factory, so a custom factory has to be
            // assigned after construction.
            this.ExceptionFactory = ElnoNo.Client.Configuration.DefaultExceptionFactory;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageControllerApi"/> class using Configuration object
        /// </summary>
        /// <param name="configuration">An instance of Configuration</param>
        public ImageControllerApi(ElnoNo.Client.Configuration configuration)
        {
            if (configuration == null) throw new ArgumentNullException("configuration");

            // Settings from the supplied configuration are merged over the global instance, so
            // anything the caller left unset is still taken from the global configuration.
            this.Configuration = ElnoNo.Client.Configuration.MergeConfigurations(
                ElnoNo.Client.GlobalConfiguration.Instance,
                configuration
            );
            // Both clients are built from the merged base path, not from the caller's object, so a
            // global base path applies when the caller gave none.
            this.Client = new ElnoNo.Client.ApiClient(this.Configuration.BasePath);
            this.AsynchronousClient = new ElnoNo.Client.ApiClient(this.Configuration.BasePath);
            ExceptionFactory = ElnoNo.Client.Configuration.DefaultExceptionFactory;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageControllerApi"/> class
        /// using a Configuration object and client instance.
        /// </summary>
        /// <param name="client">The client interface for synchronous API access.</param>
        /// <param name="asyncClient">The client interface for asynchronous API access.</param>
        /// <param name="configuration">The configuration object.</param>
        public ImageControllerApi(ElnoNo.Client.ISynchronousClient client, ElnoNo.Client.IAsynchronousClient asyncClient, ElnoNo.Client.IReadableConfiguration configuration)
        {
            // This constructor takes the clients and configuration as given, with no merge against
            // the global configuration, so every needed setting must already be present on the
            // object passed in.
            if (client == null) throw new ArgumentNullException("client");
            if (asyncClient == null) throw new ArgumentNullException("asyncClient");
            if (configuration == null) throw new ArgumentNullException("configuration");

            this.Client = client;
            this.AsynchronousClient = asyncClient;
            // Unlike the other constructors, the configuration is stored as passed, so later
            // changes to that object are seen by every call made through this instance.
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
                // The getter refuses a delegate built by combining several factories with +=,
                // because invoking a multicast delegate returns only the last handler's result, so
                // earlier factories' exceptions would be silently lost.
                if (_exceptionFactory != null && _exceptionFactory.GetInvocationList().Length > 1)
                {
                    throw new InvalidOperationException("Multicast delegate for ExceptionFactory is unsupported.");
                }
                return _exceptionFactory;
            }
            // Null is accepted and turns off the failure check in every call, so error responses
            // are then returned to the caller instead of thrown.
            set { _exceptionFactory = value; }
        }

        /// <summary>
        /// Gets the asynchronous client
        /// </summary>
        /// <value>An instance of the IAsynchronousClient</value>
        public ElnoNo.Client.IAsynchronousClient AsynchronousClient { get; set; }
        /// <summary>
        /// Gets the synchronous client
        /// </summary>
        /// <value>An instance of the ISynchronousClient</value>
        public ElnoNo.Client.ISynchronousClient Client { get; set; }

        /// <summary>
        /// Count instances of the model matched by where from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <returns>LoopbackCount</returns>
        public LoopbackCount ImageControllerCount(Dictionary<string, object> where = null)
        {
            // The data is returned without checking the status code; failures surface only through
            // the exception factory.
            ApiResponse<LoopbackCount> localVarResponse = ImageControllerCountWithHttpInfo(where);
            return localVarResponse.Data;
        }

        /// <summary>
        /// Count instances of the model matched by where from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <returns>ApiResponse of LoopbackCount</returns>
        public ApiResponse<LoopbackCount> ImageControllerCountWithHttpInfo(Dictionary<string, object> where = null)
        {
            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            // An empty list means this GET carries no body, so normally no Content-Type header is
            // added.
            string[] _contentTypes = new string[] {
                
            };
            string _contentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (_contentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", _contentType);

            // to determine the Accept header
            string[] _accepts = new string[] {
                "application/json"
            };
            string _accept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (_accept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", _accept);

            // The where criteria are sent only when supplied; with null the request has no where
            // parameter and the count covers whatever the service counts by default.
            if (where != null) localVarRequestOptions.QueryParameters.Add(ElnoNo.Client.ClientUtils.ParameterToMultiMap("", "where", where));

            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                // The header is the word Basic followed by the Base64 of "username:password"; a
                // missing password still yields "username:" because the concatenation treats null
                // as empty.
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }

            // authentication (oauth2) required
            // oauth requires the following to be set prior to the call
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }


            // make the HTTP request
            ElnoNo.Client.ApiResponse<LoopbackCount> localVarResponse = this.Client.Get<LoopbackCount>("/images/count", localVarRequestOptions, this.Configuration);

            // The factory is read through the property, so a multicast delegate makes this throw
            // InvalidOperationException after the request has already been sent.
            if (ExceptionFactory != null)
            {
                // The operation name passed here is what the factory sees; the WithHttpInfo and
                // Async variants pass the same name as the plain call, so a factory cannot tell
                // them apart.
                Exception exception = ExceptionFactory("ImageControllerCount", localVarResponse);
                // A null result means the response is accepted and returned as is, including its
                // status code and headers.
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Count instances of the model matched by where from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of LoopbackCount</returns>
        public async System.Threading.Tasks.Task<LoopbackCount> ImageControllerCountAsync(Dictionary<string, object> where = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // ConfigureAwait(false) keeps the continuation off the caller's synchronization
            // context, which avoids deadlocks when the caller blocks on the task.
            ElnoNo.Client.ApiResponse<LoopbackCount> localVarResponse = await ImageControllerCountWithHttpInfoAsync(where, cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;

        }

        /// <summary>
        /// Count instances of the model matched by where from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (LoopbackCount)</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<LoopbackCount>> ImageControllerCountWithHttpInfoAsync(Dictionary<string, object> where = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            string[] _contentTypes = new string[] {
                
            };
            string _contentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (_contentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", _contentType);

            // to determine the Accept header
            string[] _accepts = new string[] {
                "application/json"
            };
            string _accept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (_accept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", _accept);

            // Same rule as the blocking count: the where parameter is added only when it is not
            // null.
            if (where != null) localVarRequestOptions.QueryParameters.Add(ElnoNo.Client.ClientUtils.ParameterToMultiMap("", "where", where));

            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }

            // authentication (oauth2) required
            // oauth requires the following to be set prior to the call
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }


            // make the HTTP request
            ElnoNo.Client.ApiResponse<LoopbackCount> localVarResponse = await this.AsynchronousClient.GetAsync<LoopbackCount>("/images/count", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            // The factory runs after the awaited request completes, so a thrown exception comes
            // out of the awaited task rather than synchronously.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("ImageControllerCount", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="imageExcludingGuid"> (optional)</param>
        /// <returns>ImageWithRelations</returns>
        public ImageWithRelations ImageControllerCreate(ImageExcludingGuid imageExcludingGuid = null)
        {
            ApiResponse<ImageWithRelations> localVarResponse = ImageControllerCreateWithHttpInfo(imageExcludingGuid);
            return localVarResponse.Data;
        }

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="imageExcludingGuid"> (optional)</param>
        /// <returns>ApiResponse of ImageWithRelations</returns>
        public ApiResponse<ImageWithRelations> ImageControllerCreateWithHttpInfo(ImageExcludingGuid imageExcludingGuid = null)
        {
            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            string[] _contentTypes = new string[] {
                "application/json"
            };
            string _contentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (_contentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", _contentType);

            // to determine the Accept header
            string[] _accepts = new string[] {
                "application/json"
            };
            string _accept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (_accept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", _accept);

            // The body may be null because the parameter is optional; the request is still sent
            // and the service decides whether an empty create is valid.
            localVarRequestOptions.Data = imageExcludingGuid;

            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }

            // authentication (oauth2) required
            // oauth requires the following to be set prior to the call
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }


            // make the HTTP request
            ElnoNo.Client.ApiResponse<ImageWithRelations> localVarResponse = this.Client.Post<ImageWithRelations>("/images", localVarRequestOptions, this.Configuration);

            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("ImageControllerCreate", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="imageExcludingGuid"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ImageWithRelations</returns>
        public async System.Threading.Tasks.Task<ImageWithRelations> ImageControllerCreateAsync(ImageExcludingGuid imageExcludingGuid = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            ElnoNo.Client.ApiResponse<ImageWithRelations> localVarResponse = await ImageControllerCreateWithHttpInfoAsync(imageExcludingGuid, cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;

        }

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="imageExcludingGuid"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (ImageWithRelations)</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<ImageWithRelations>> ImageControllerCreateWithHttpInfoAsync(ImageExcludingGuid imageExcludingGuid = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            string[] _contentTypes = new string[] {
                "application/json"
            };
            string _contentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (_contentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", _contentType);

            // to determine the Accept header
            string[] _accepts = new string[] {
                "application/json"
            };
            string _accept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (_accept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", _accept);

            localVarRequestOptions.Data = imageExcludingGuid;

            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }

            // authentication (oauth2) required
            // oauth requires the following to be set prior to the call
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }


            // make the HTTP request
            ElnoNo.Client.ApiResponse<ImageWithRelations> localVarResponse = await this.AsynchronousClient.PostAsync<ImageWithRelations>("/images", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("ImageControllerCreate", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid"></param>
        public void ImageControllerDeleteById(string guid)
        { 
            ImageControllerDeleteByIdWithHttpInfo(guid);
        }

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid"></param>
        /// <returns>ApiResponse of Object(void)</returns>
        public ElnoNo.Client.ApiResponse<Object> ImageControllerDeleteByIdWithHttpInfo(string guid)
        {
            // verify the required parameter 'guid' is set
            if (guid == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'guid' when calling ImageControllerApi->ImageControllerDeleteById");

            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            string[] _contentTypes = new string[] {
                
            };
            string _contentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (_contentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", _contentType);

            // to determine the Accept header
            string[] _accepts = new string[] {
                
            };
            string _accept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (_accept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", _accept);

            // The guid replaces the {guid} placeholder in the path template given to Delete.
            localVarRequestOptions.PathParameters.Add("guid", ElnoNo.Client.ClientUtils.ParameterToString(guid)); // path parameter

            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }

            // authentication (oauth2) required
            // oauth requires the following to be set prior to the call
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }


            // make the HTTP request
            ElnoNo.Client.ApiResponse<Object> localVarResponse = this.Client.Delete<Object>("/images/{guid}", localVarRequestOptions, this.Configuration);

            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("ImageControllerDeleteById", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of void</returns>
        public async System.Threading.Tasks.Task ImageControllerDeleteByIdAsync(string guid, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The response is awaited and discarded, so only the exception factory reports a
            // failed delete.
            await ImageControllerDeleteByIdWithHttpInfoAsync(guid, cancellationToken).ConfigureAwait(false);
        }

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<Object>> ImageControllerDeleteByIdWithHttpInfoAsync(string guid, CancellationToken cancellationToken = default(CancellationToken))
        {
            // verify the required parameter 'guid' is set
            if (guid == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'guid' when calling ImageControllerApi->ImageControllerDeleteById");

            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            string[] _contentTypes = new string[] {
                
            };
            string _contentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (_contentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", _contentType);

            // to determine the Accept header
            string[] _accepts = new string[] {
                
            };
            string _accept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (_accept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", _accept);

            localVarRequestOptions.PathParameters.Add("guid", ElnoNo.Client.ClientUtils.ParameterToString(guid)); // path parameter

            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }

            // authentication (oauth2) required
            // oauth requires the following to be set prior to the call
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }


            // make the HTTP request
            ElnoNo.Client.ApiResponse<Object> localVarResponse = await this.AsynchronousClient.DeleteAsync<Object>("/images/{guid}", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("ImageControllerDeleteById", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Find all instances of the model matched by filter from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter">Filter defining fields, where, include, order, offset, and limit (optional)</param>
        /// <returns>List&lt;ImageWithRelations&gt;</returns>
        public List<ImageWithRelations> ImageControllerFind(ImageFilter filter = null)
        {
            ApiResponse<List<ImageWithRelations>> localVarResponse = ImageControllerFindWithHttpInfo(filter);
            return localVarResponse.Data;
        }

        /// <summary>
        /// Find all instances of the model matched by filter from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter">Filter defining fields, where, include, order, offset, and limit (optional)</param>
        /// <returns>ApiResponse of List&lt;ImageWithRelations&gt;</returns>
        public ApiResponse<List<ImageWithRelations>> ImageControllerFindWithHttpInfo(ImageFilter filter = null)
        {
            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            string[] _contentTypes = new string[] {
                
            };
            string _contentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (_contentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", _contentType);

            // to determine the Accept header
            string[] _accepts = new string[] {
                "application/json"
            };
            string _accept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (_accept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", _accept);

            // The whole filter object is passed under the single name filter; with null no filter
            // is sent and the service applies its defaults.
            if (filter != null) localVarRequestOptions.QueryParameters.Add(ElnoNo.Client.ClientUtils.ParameterToMultiMap("", "filter", filter));

            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }

            // authentication (oauth2) required
            // oauth requires the following to be set prior to the call
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }


            // make the HTTP request
            ElnoNo.Client.ApiResponse<List<ImageWithRelations>> localVarResponse = this.Client.Get<List<ImageWithRelations>>("/images", localVarRequestOptions, this.Configuration);

            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("ImageControllerFind", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Find all instances of the model matched by filter from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter">Filter defining fields, where, include, order, offset, and limit (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of List&lt;ImageWithRelations&gt;</returns>
        public async System.Threading.Tasks.Task<List<ImageWithRelations>> ImageControllerFindAsync(ImageFilter filter = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            ElnoNo.Client.ApiResponse<List<ImageWithRelations>> localVarResponse = await ImageControllerFindWithHttpInfoAsync(filter, cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;

        }

        /// <summary>
        /// Find all instances of the model matched by filter from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter">Filter defining fields, where, include, order, offset, and limit (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (List&lt;ImageWithRelations&gt;)</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<List<ImageWithRelations>>> ImageControllerFindWithHttpInfoAsync(ImageFilter filter = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            string[] _contentTypes = new string[] {
                
            };
            string _contentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (_contentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", _contentType);

            // to determine the Accept header
            string[] _accepts = new string[] {
                "application/json"
            };
            string _accept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (_accept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", _accept);

            // Same rule as the blocking find: the filter goes into the query only when not null.
            if (filter != null) localVarRequestOptions.QueryParameters.Add(ElnoNo.Client.ClientUtils.ParameterToMultiMap("", "filter", filter));

            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }

            // authentication (oauth2) required
            // oauth requires the following to be set prior to the call
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }


            // make the HTTP request
            ElnoNo.Client.ApiResponse<List<ImageWithRelations>> localVarResponse = await this.AsynchronousClient.GetAsync<List<ImageWithRelations>>("/images", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("ImageControllerFind", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid"></param>
        /// <returns>ImageWithRelations</returns>
        public ImageWithRelations ImageControllerFindById(string guid)
        {
            ApiResponse<ImageWithRelations> localVarResponse = ImageControllerFindByIdWithHttpInfo(guid);
            return localVarResponse.Data;
        }

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid"></param>
        /// <returns>ApiResponse of ImageWithRelations</returns>
        public ApiResponse<ImageWithRelations> ImageControllerFindByIdWithHttpInfo(string guid)
        {
            // verify the required parameter 'guid' is set
            if (guid == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'guid' when calling ImageControllerApi->ImageControllerFindById");

            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            string[] _contentTypes = new string[] {
                
            };
            string _contentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (_contentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", _contentType);

            // to determine the Accept header
            string[] _accepts = new string[] {
                "application/json"
            };
            string _accept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (_accept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", _accept);

            localVarRequestOptions.PathParameters.Add("guid", ElnoNo.Client.ClientUtils.ParameterToString(guid)); // path parameter

            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }

            // authentication (oauth2) required
            // oauth requires the following to be set prior to the call
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }


            // make the HTTP request
            ElnoNo.Client.ApiResponse<ImageWithRelations> localVarResponse = this.Client.Get<ImageWithRelations>("/images/{guid}", localVarRequestOptions, this.Configuration);

            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("ImageControllerFindById", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ImageWithRelations</returns>
        public async System.Threading.Tasks.Task<ImageWithRelations> ImageControllerFindByIdAsync(string guid, CancellationToken cancellationToken = default(CancellationToken))
        {
            ElnoNo.Client.ApiResponse<ImageWithRelations> localVarResponse = await ImageControllerFindByIdWithHttpInfoAsync(guid, cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;

        }

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (ImageWithRelations)</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<ImageWithRelations>> ImageControllerFindByIdWithHttpInfoAsync(string guid, CancellationToken cancellationToken = default(CancellationToken))
        {
            // verify the required parameter 'guid' is set
            if (guid == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'guid' when calling ImageControllerApi->ImageControllerFindById");

            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            string[] _contentTypes = new string[] {
                
            };
            string _contentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (_contentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", _contentType);

            // to determine the Accept header
            string[] _accepts = new string[] {
                "application/json"
            };
            string _accept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (_accept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", _accept);

            localVarRequestOptions.PathParameters.Add("guid", ElnoNo.Client.ClientUtils.ParameterToString(guid)); // path parameter

            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }

            // authentication (oauth2) required
            // oauth requires the following to be set prior to the call
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }


            // make the HTTP request
            ElnoNo.Client.ApiResponse<ImageWithRelations> localVarResponse = await this.AsynchronousClient.GetAsync<ImageWithRelations>("/images/{guid}", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("ImageControllerFindById", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid"></param>
        /// <returns>List&lt;Object&gt;</returns>
        public List<Object> ImageControllerGetTile(string guid)
        {
            ApiResponse<List<Object>> localVarResponse = ImageControllerGetTileWithHttpInfo(guid);
            return localVarResponse.Data;
        }

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid"></param>
        /// <returns>ApiResponse of List&lt;Object&gt;</returns>
        public ApiResponse<List<Object>> ImageControllerGetTileWithHttpInfo(string guid)
        {
            // verify the required parameter 'guid' is set
            if (guid == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'guid' when calling ImageControllerApi->ImageControllerGetTile");

            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            string[] _contentTypes = new string[] {
                
            };
            string _contentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (_contentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", _contentType);

            // to determine the Accept header
            string[] _accepts = new string[] {
                "application/json"
            };
            string _accept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (_accept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", _accept);

            localVarRequestOptions.PathParameters.Add("guid", ElnoNo.Client.ClientUtils.ParameterToString(guid)); // path parameter

            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }

            // authentication (oauth2) required
            // oauth requires the following to be set prior to the call
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }


            // make the HTTP request
            ElnoNo.Client.ApiResponse<List<Object>> localVarResponse = this.Client.Get<List<Object>>("/images/{guid}/tile", localVarRequestOptions, this.Configuration);

            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("ImageControllerGetTile", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of List&lt;Object&gt;</returns>
        public async System.Threading.Tasks.Task<List<Object>> ImageControllerGetTileAsync(string guid, CancellationToken cancellationToken = default(CancellationToken))
        {
            ElnoNo.Client.ApiResponse<List<Object>> localVarResponse = await ImageControllerGetTileWithHttpInfoAsync(guid, cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;

        }

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (List&lt;Object&gt;)</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<List<Object>>> ImageControllerGetTileWithHttpInfoAsync(string guid, CancellationToken cancellationToken = default(CancellationToken))
        {
            // verify the required parameter 'guid' is set
            if (guid == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'guid' when calling ImageControllerApi->ImageControllerGetTile");

            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            string[] _contentTypes = new string[] {
                
            };
            string _contentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (_contentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", _contentType);

            // to determine the Accept header
            string[] _accepts = new string[] {
                "application/json"
            };
            string _accept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (_accept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", _accept);

            localVarRequestOptions.PathParameters.Add("guid", ElnoNo.Client.ClientUtils.ParameterToString(guid)); // path parameter

            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }

            // authentication (oauth2) required
            // oauth requires the following to be set prior to the call
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }


            // make the HTTP request
            ElnoNo.Client.ApiResponse<List<Object>> localVarResponse = await this.AsynchronousClient.GetAsync<List<Object>>("/images/{guid}/tile", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("ImageControllerGetTile", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid"></param>
        /// <param name="image"> (optional)</param>
        public void ImageControllerReplaceById(string guid, Image image = null)
        { 
            ImageControllerReplaceByIdWithHttpInfo(guid, image);
        }

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid"></param>
        /// <param name="image"> (optional)</param>
        /// <returns>ApiResponse of Object(void)</returns>
        public ElnoNo.Client.ApiResponse<Object> ImageControllerReplaceByIdWithHttpInfo(string guid, Image image = null)
        {
            // verify the required parameter 'guid' is set
            if (guid == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'guid' when calling ImageControllerApi->ImageControllerReplaceById");

            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            string[] _contentTypes = new string[] {
                "application/json"
            };
            string _contentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (_contentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", _contentType);

            // to determine the Accept header
            string[] _accepts = new string[] {
                
            };
            string _accept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (_accept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", _accept);

            localVarRequestOptions.PathParameters.Add("guid", ElnoNo.Client.ClientUtils.ParameterToString(guid)); // path parameter
            // The whole Image is sent as the body, and a null image sends no replacement data.
            localVarRequestOptions.Data = image;

            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }

            // authentication (oauth2) required
            // oauth requires the following to be set prior to the call
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }


            // make the HTTP request
            ElnoNo.Client.ApiResponse<Object> localVarResponse = this.Client.Put<Object>("/images/{guid}", localVarRequestOptions, this.Configuration);

            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("ImageControllerReplaceById", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid"></param>
        /// <param name="image"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of void</returns>
        public async System.Threading.Tasks.Task ImageControllerReplaceByIdAsync(string guid, Image image = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            await ImageControllerReplaceByIdWithHttpInfoAsync(guid, image, cancellationToken).ConfigureAwait(false);
        }

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid"></param>
        /// <param name="image"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<Object>> ImageControllerReplaceByIdWithHttpInfoAsync(string guid, Image image = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // verify the required parameter 'guid' is set
            if (guid == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'guid' when calling ImageControllerApi->ImageControllerReplaceById");

            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            string[] _contentTypes = new string[] {
                "application/json"
            };
            string _contentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (_contentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", _contentType);

            // to determine the Accept header
            string[] _accepts = new string[] {
                
            };
            string _accept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (_accept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", _accept);

            localVarRequestOptions.PathParameters.Add("guid", ElnoNo.Client.ClientUtils.ParameterToString(guid)); // path parameter
            localVarRequestOptions.Data = image;

            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }

            // authentication (oauth2) required
            // oauth requires the following to be set prior to the call
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }


            // make the HTTP request
            ElnoNo.Client.ApiResponse<Object> localVarResponse = await this.AsynchronousClient.PutAsync<Object>("/images/{guid}", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("ImageControllerReplaceById", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Update instances of the model matched by {{where}} from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <param name="imagePartial"> (optional)</param>
        /// <returns>LoopbackCount</returns>
        public LoopbackCount ImageControllerUpdateAll(Dictionary<string, object> where = null, ImagePartial imagePartial = null)
        {
            ApiResponse<LoopbackCount> localVarResponse = ImageControllerUpdateAllWithHttpInfo(where, imagePartial);
            return localVarResponse.Data;
        }

        /// <summary>
        /// Update instances of the model matched by {{where}} from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <param name="imagePartial"> (optional)</param>
        /// <returns>ApiResponse of LoopbackCount</returns>
        public ApiResponse<LoopbackCount> ImageControllerUpdateAllWithHttpInfo(Dictionary<string, object> where = null, ImagePartial imagePartial = null)
        {
            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            string[] _contentTypes = new string[] {
                "application/json"
            };
            string _contentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (_contentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", _contentType);

            // to determine the Accept header
            string[] _accepts = new string[] {
                "application/json"
            };
            string _accept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (_accept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", _accept);

            // With where left null every record the service matches by default is updated, since
            // no criteria go into the query.
            if (where != null) localVarRequestOptions.QueryParameters.Add(ElnoNo.Client.ClientUtils.ParameterToMultiMap("", "where", where));
            // The partial object carries only the fields to change; it is sent as the JSON body of
            // the PATCH.
            localVarRequestOptions.Data = imagePartial;

            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }

            // authentication (oauth2) required
            // oauth requires the following to be set prior to the call
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }


            // make the HTTP request
            ElnoNo.Client.ApiResponse<LoopbackCount> localVarResponse = this.Client.Patch<LoopbackCount>("/images", localVarRequestOptions, this.Configuration);

            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("ImageControllerUpdateAll", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Update instances of the model matched by {{where}} from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <param name="imagePartial"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of LoopbackCount</returns>
        public async System.Threading.Tasks.Task<LoopbackCount> ImageControllerUpdateAllAsync(Dictionary<string, object> where = null, ImagePartial imagePartial = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            ElnoNo.Client.ApiResponse<LoopbackCount> localVarResponse = await ImageControllerUpdateAllWithHttpInfoAsync(where, imagePartial, cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;

        }

        /// <summary>
        /// Update instances of the model matched by {{where}} from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <param name="imagePartial"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (LoopbackCount)</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<LoopbackCount>> ImageControllerUpdateAllWithHttpInfoAsync(Dictionary<string, object> where = null, ImagePartial imagePartial = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            string[] _contentTypes = new string[] {
                "application/json"
            };
            string _contentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (_contentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", _contentType);

            // to determine the Accept header
            string[] _accepts = new string[] {
                "application/json"
            };
            string _accept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (_accept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", _accept);

            // Same rule as the blocking update-all: no where parameter means no criteria are sent.
            if (where != null) localVarRequestOptions.QueryParameters.Add(ElnoNo.Client.ClientUtils.ParameterToMultiMap("", "where", where));
            // A null partial body is accepted and sent as is; the count returned shows what the
            // service changed.
            localVarRequestOptions.Data = imagePartial;

            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }

            // authentication (oauth2) required
            // oauth requires the following to be set prior to the call
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }


            // make the HTTP request
            ElnoNo.Client.ApiResponse<LoopbackCount> localVarResponse = await this.AsynchronousClient.PatchAsync<LoopbackCount>("/images", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("ImageControllerUpdateAll", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid"></param>
        /// <param name="imagePartial"> (optional)</param>
        public void ImageControllerUpdateById(string guid, ImagePartial imagePartial = null)
        { 
            ImageControllerUpdateByIdWithHttpInfo(guid, imagePartial);
        }

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid"></param>
        /// <param name="imagePartial"> (optional)</param>
        /// <returns>ApiResponse of Object(void)</returns>
        public ElnoNo.Client.ApiResponse<Object> ImageControllerUpdateByIdWithHttpInfo(string guid, ImagePartial imagePartial = null)
        {
            // verify the required parameter 'guid' is set
            if (guid == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'guid' when calling ImageControllerApi->ImageControllerUpdateById");

            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            string[] _contentTypes = new string[] {
                "application/json"
            };
            string _contentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (_contentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", _contentType);

            // to determine the Accept header
            string[] _accepts = new string[] {
                
            };
            string _accept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (_accept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", _accept);

            localVarRequestOptions.PathParameters.Add("guid", ElnoNo.Client.ClientUtils.ParameterToString(guid)); // path parameter
            // Only the fields present in the partial object are meant to change, since the request
            // is a PATCH.
            localVarRequestOptions.Data = imagePartial;

            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }

            // authentication (oauth2) required
            // oauth requires the following to be set prior to the call
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }


            // make the HTTP request
            ElnoNo.Client.ApiResponse<Object> localVarResponse = this.Client.Patch<Object>("/images/{guid}", localVarRequestOptions, this.Configuration);

            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("ImageControllerUpdateById", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid"></param>
        /// <param name="imagePartial"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of void</returns>
        public async System.Threading.Tasks.Task ImageControllerUpdateByIdAsync(string guid, ImagePartial imagePartial = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            await ImageControllerUpdateByIdWithHttpInfoAsync(guid, imagePartial, cancellationToken).ConfigureAwait(false);
        }

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid"></param>
        /// <param name="imagePartial"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<Object>> ImageControllerUpdateByIdWithHttpInfoAsync(string guid, ImagePartial imagePartial = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // verify the required parameter 'guid' is set
            if (guid == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'guid' when calling ImageControllerApi->ImageControllerUpdateById");

            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            string[] _contentTypes = new string[] {
                "application/json"
            };
            string _contentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (_contentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", _contentType);

            // to determine the Accept header
            string[] _accepts = new string[] {
                
            };
            string _accept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (_accept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", _accept);

            localVarRequestOptions.PathParameters.Add("guid", ElnoNo.Client.ClientUtils.ParameterToString(guid)); // path parameter
            localVarRequestOptions.Data = imagePartial;

            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }

            // authentication (oauth2) required
            // oauth requires the following to be set prior to the call
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }


            // make the HTTP request
            ElnoNo.Client.ApiResponse<Object> localVarResponse = await this.AsynchronousClient.PatchAsync<Object>("/images/{guid}", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("ImageControllerUpdateById", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

    }
}
