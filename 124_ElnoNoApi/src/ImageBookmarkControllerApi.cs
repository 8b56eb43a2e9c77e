using System;
using System.Collections.Generic;
using RestSharp;
using ElnoNo.Client;
using ElnoNo.Model;

namespace ElnoNo.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public class ImageBookmarkControllerApi : IImageBookmarkControllerApi
    {
        /// <summary>
        /// Placeholder that yields no exception. Every constructor replaces it with
        /// Configuration.DefaultExceptionFactory, so it only stays if a caller assigns it back.
        /// </summary>
        private ElnoNo.Client.ExceptionFactory _exceptionFactory = (name, response) => null;

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageBookmarkControllerApi"/> class
        /// using Configuration.Default
        /// </summary>
        public ImageBookmarkControllerApi() : this((string) null)
        {
  
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageBookmarkControllerApi"/> class.
        /// </summary>
        /// <param name="basePath">The base path.</param>
        public ImageBookmarkControllerApi(string basePath)
        {
            // The instance settings are merged over GlobalConfiguration.Instance. A null basePath
            // therefore leaves the global base path in effect.
            this.Configuration = ElnoNo.Client.Configuration.MergeConfigurations(
                ElnoNo.Client.GlobalConfiguration.Instance,
                new ElnoNo.Client.Configuration { BasePath = basePath }
            );
            // Both clients are built after the merge because they read the merged BasePath. Moving
            // this above the merge would build them from an unset configuration.
            this.Client = new ElnoNo.Client.ApiClient(this.Configuration.BasePath);
            this.AsynchronousClient = new ElnoNo.Client.ApiClient(this.Configuration.BasePath);
            this.ExceptionFactory = ElnoNo.Client.Configuration.DefaultExceptionFactory;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageBookmarkControllerApi"/> class using Configuration object
        /// </summary>
        /// <param name="configuration">An instance of Configuration</param>
        public ImageBookmarkControllerApi(ElnoNo.Client.Configuration configuration)
        {
            if (configuration == null)
                throw new ArgumentNullException("configuration");

            // The caller's configuration is layered over the global one rather than used alone.
            // Settings it leaves unset fall back to the global values.
            this.Configuration = ElnoNo.Client.Configuration.MergeConfigurations(
                ElnoNo.Client.GlobalConfiguration.Instance,
                configuration
            );
            // The clients take the merged BasePath, not the one on the passed configuration,
            // because the global fallback may supply it.
            this.Client = new ElnoNo.Client.ApiClient(this.Configuration.BasePath);
            this.AsynchronousClient = new ElnoNo.Client.ApiClient(this.Configuration.BasePath);
            ExceptionFactory = ElnoNo.Client.Configuration.DefaultExceptionFactory;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageBookmarkControllerApi"/> class
        /// using a Configuration object and client instance.
        /// </summary>
        /// <param name="client">The client interface for synchronous API access.</param>
        /// <param name="asyncClient">The client interface for asynchronous API access.</param>
        /// <param name="configuration">The configuration object.</param>
        public ImageBookmarkControllerApi(ElnoNo.Client.ISynchronousClient client, ElnoNo.Client.IAsynchronousClient asyncClient, ElnoNo.Client.IReadableConfiguration configuration)
        {
            if (client == null) throw new ArgumentNullException("client");
            if (asyncClient == null) throw new ArgumentNullException("asyncClient");
            if (configuration == null) throw new ArgumentNullException("configuration");

            // Injected clients and configuration are used as given, with no merge with
            // GlobalConfiguration. Unset values stay unset here.
            this.Client = client;
            this.AsynchronousClient = asyncClient;
            this.Configuration = configuration;
            this.ExceptionFactory = ElnoNo.Client.Configuration.DefaultExceptionFactory;
        }

        /// <summary>
        /// Gets the client for making asynchronous HTTP requests.
        /// </summary>
        /// <value>The client.</value>
        public ElnoNo.Client.IAsynchronousClient AsynchronousClient { get; set; }

        /// <summary>
        /// Gets the client for making synchronous HTTP requests.
        /// </summary>
        /// <value>The client.</value>
        public ElnoNo.Client.ISynchronousClient Client { get; set; }

        /// <summary>
        /// Gets the base path of the API client.
        /// </summary>
        /// <value>The base path.</value>
        public String GetBasePath()
        {
            // This reads the current Configuration. Replacing Configuration later changes the
            // result, but the clients already built keep their own base path.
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
                // Only a single-target delegate is accepted. With a multicast delegate, invoking
                // it would return only the last target's exception, so reading the property throws
                // instead. Every call checks ExceptionFactory, so that error surfaces on each
                // request.
                if (_exceptionFactory != null && _exceptionFactory.GetInvocationList().Length > 1)
                {
                    throw new InvalidOperationException("Multicast delegate for ExceptionFactory is unsupported.");
                }
                return _exceptionFactory;
            }
            // Null is accepted here. The request methods then skip response-to-exception mapping
            // and return failed responses to the caller as-is.
            set { _exceptionFactory = value; }
        }

        /// <summary>
        /// Create a new bookmark in the imageCreate a new bookmark in an image 
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Image GUID</param>
        /// <param name="newBookmarkInImage"> (optional)</param>
        /// <returns>Bookmark</returns>
        public Bookmark ImageBookmarkControllerCreate(string guid, NewBookmarkInImage newBookmarkInImage = null)
        {
            // Returns only the payload. Status and headers are dropped, and failures have already
            // been turned into exceptions by the WithHttpInfo call.
            ElnoNo.Client.ApiResponse<Bookmark> localVarResponse = ImageBookmarkControllerCreateWithHttpInfo(guid, newBookmarkInImage);
            return localVarResponse.Data;
        }

        /// <summary>
        /// Create a new bookmark in the image
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Image GUID</param>
        /// <param name="newBookmarkInImage"> (optional)</param>
        /// <returns>ApiResponse of Bookmark</returns>
        public ElnoNo.Client.ApiResponse<Bookmark> ImageBookmarkControllerCreateWithHttpInfo(string guid, NewBookmarkInImage newBookmarkInImage = null)
        {
            // verify the required parameter 'guid' is set
            if (guid == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'guid' when calling ImageBookmarkControllerApi->ImageBookmarkControllerCreate");

            // A fresh options object is used per call, so headers and parameters never carry over
            // between requests.
            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            string[] _contentTypes = new string[] {
                "application/json"
            };
            string[] _accepts = new string[] {
                "application/json"
            };

            // to determine the Content-Type header
            String localVarHttpContentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            // The header is only added when SelectHeaderContentType returns a value. Here the list
            // holds one JSON type, so the body is sent as JSON.
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String localVarHttpHeaderAccept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // path parameter
            localVarRequestOptions.PathParameters.Add("guid", ElnoNo.Client.ClientUtils.ParameterToString(guid)); // path parameter
            // A null newBookmarkInImage is passed on as a null body. It is not rejected locally,
            // and the service decides the outcome.
            localVarRequestOptions.Data = newBookmarkInImage;

            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                // Basic auth is added when either value is non-empty. A null half concatenates as
                // empty, so a password without a username encodes ":password".
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }

            // authentication (bearer) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                // Added after the basic header. When both basic credentials and an access token
                // are configured, both Authorization entries go into the options.
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            ElnoNo.Client.ApiResponse<Bookmark> localVarResponse = this.Client.Post<Bookmark>("/images/{guid}/bookmarks", localVarRequestOptions, this.Configuration);
            // Mapping runs before returning. A response the factory accepts is handed back even if
            // it carries no data.
            if (ExceptionFactory != null)
            {
                // The operation name is passed so the resulting exception can say which call
                // failed.
                Exception exception = ExceptionFactory("ImageBookmarkControllerCreate", localVarResponse);
                if (exception != null) throw exception;
            }

            // The full response, including status and headers, goes back to the caller.
            return localVarResponse;
        }

        /// <summary>
        /// Create a new bookmark in the image
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Image GUID</param>
        /// <param name="newBookmarkInImage"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of Bookmark</returns>
        public async System.Threading.Tasks.Task<Bookmark> ImageBookmarkControllerCreateAsync(string guid, NewBookmarkInImage newBookmarkInImage = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            // ConfigureAwait(false) keeps the continuation off the caller's synchronization
            // context. This avoids deadlocks when callers block on the task.
            ElnoNo.Client.ApiResponse<Bookmark> localVarResponse = await ImageBookmarkControllerCreateWithHttpInfoAsync(guid, newBookmarkInImage, cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;

        }

        /// <summary>
        /// Create a new bookmark in the image
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Image GUID</param>
        /// <param name="newBookmarkInImage"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (Bookmark)</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<Bookmark>> ImageBookmarkControllerCreateWithHttpInfoAsync(string guid, NewBookmarkInImage newBookmarkInImage = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            // verify the required parameter 'guid' is set
            if (guid == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'guid' when calling ImageBookmarkControllerApi->ImageBookmarkControllerCreate");

            // Same request construction as the blocking create. Both must change together to keep
            // the two variants sending identical requests.
            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            string[] _contentTypes = new string[] {
                "application/json"
            };
            string[] _accepts = new string[] {
                "application/json"
            };

            // to determine the Content-Type header
            String localVarHttpContentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String localVarHttpHeaderAccept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // path parameter
            localVarRequestOptions.PathParameters.Add("guid", ElnoNo.Client.ClientUtils.ParameterToString(guid)); // path parameter
            localVarRequestOptions.Data = newBookmarkInImage;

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
            ElnoNo.Client.ApiResponse<Bookmark> localVarResponse = await this.AsynchronousClient.PostAsync<Bookmark>("/images/{guid}/bookmarks", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);
            // Same exception mapping as the blocking path, so both variants fail the same way for
            // a given response.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("ImageBookmarkControllerCreate", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Remove the bookmark permanently from the image
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Image GUID</param>
        /// <param name="bookmarkguid">Bookmark GUID</param>
        /// <returns>LoopbackCount</returns>
        public LoopbackCount ImageBookmarkControllerDelete(string guid, string bookmarkguid)
        {
            // The payload is a LoopbackCount rather than the deleted bookmark.
            ElnoNo.Client.ApiResponse<LoopbackCount> localVarResponse = ImageBookmarkControllerDeleteWithHttpInfo(guid, bookmarkguid);
            return localVarResponse.Data;
        }

        /// <summary>
        /// Remove the bookmark permanently from the image
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Image GUID</param>
        /// <param name="bookmarkguid">Bookmark GUID</param>
        /// <returns>ApiResponse of LoopbackCount</returns>
        public ElnoNo.Client.ApiResponse<LoopbackCount> ImageBookmarkControllerDeleteWithHttpInfo(string guid, string bookmarkguid)
        {
            // verify the required parameter 'guid' is set
            if (guid == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'guid' when calling ImageBookmarkControllerApi->ImageBookmarkControllerDelete");
            // verify the required parameter 'bookmarkguid' is set
            if (bookmarkguid == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'bookmarkguid' when calling ImageBookmarkControllerApi->ImageBookmarkControllerDelete");

            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            // The empty list leaves Content-Type unset when SelectHeaderContentType finds nothing
            // to choose, because delete sends no body.
            string[] _contentTypes = new string[] {
            };
            string[] _accepts = new string[] {
                "application/json"
            };

            // to determine the Content-Type header
            String localVarHttpContentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String localVarHttpHeaderAccept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // path parameter
            localVarRequestOptions.PathParameters.Add("guid", ElnoNo.Client.ClientUtils.ParameterToString(guid)); // path parameter
            // Both identifiers are required and both fill placeholders in the route. A mismatch
            // between the names here and in the path leaves a placeholder unfilled.
            localVarRequestOptions.PathParameters.Add("bookmarkguid", ElnoNo.Client.ClientUtils.ParameterToString(bookmarkguid)); // path parameter

            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                // The same credential rules as create apply. Every operation attaches credentials
                // independently from the current Configuration.
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }

            // authentication (bearer) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }

            // make the HTTP request
            ElnoNo.Client.ApiResponse<LoopbackCount> localVarResponse = this.Client.Delete<LoopbackCount>("/images/{guid}/bookmarks/{bookmarkguid}", localVarRequestOptions, this.Configuration);
            // The operation name must match what the factory expects for delete errors.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("ImageBookmarkControllerDelete", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Remove the bookmark permanently from the image
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Image GUID</param>
        /// <param name="bookmarkguid">Bookmark GUID</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of LoopbackCount</returns>
        public async System.Threading.Tasks.Task<LoopbackCount> ImageBookmarkControllerDeleteAsync(string guid, string bookmarkguid, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            ElnoNo.Client.ApiResponse<LoopbackCount> localVarResponse = await ImageBookmarkControllerDeleteWithHttpInfoAsync(guid, bookmarkguid, cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;

        }

        /// <summary>
        /// Remove the bookmark permanently from the image
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Image GUID</param>
        /// <param name="bookmarkguid">Bookmark GUID</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (LoopbackCount)</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<LoopbackCount>> ImageBookmarkControllerDeleteWithHttpInfoAsync(string guid, string bookmarkguid, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            // verify the required parameter 'guid' is set
            if (guid == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'guid' when calling ImageBookmarkControllerApi->ImageBookmarkControllerDelete");
            // verify the required parameter 'bookmarkguid' is set
            if (bookmarkguid == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'bookmarkguid' when calling ImageBookmarkControllerApi->ImageBookmarkControllerDelete");

            // This mirrors the blocking delete. Keep both in step.
            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            string[] _contentTypes = new string[] {
            };
            string[] _accepts = new string[] {
                "application/json"
            };

            // to determine the Content-Type header
            String localVarHttpContentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String localVarHttpHeaderAccept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // path parameter
            localVarRequestOptions.PathParameters.Add("guid", ElnoNo.Client.ClientUtils.ParameterToString(guid)); // path parameter
            localVarRequestOptions.PathParameters.Add("bookmarkguid", ElnoNo.Client.ClientUtils.ParameterToString(bookmarkguid)); // path parameter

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
            ElnoNo.Client.ApiResponse<LoopbackCount> localVarResponse = await this.AsynchronousClient.DeleteAsync<LoopbackCount>("/images/{guid}/bookmarks/{bookmarkguid}", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("ImageBookmarkControllerDelete", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Find all bookmarks in the imagePopulate the bookmarks of the image
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Image GUID</param>
        /// <param name="filter">Filter for bookmarks (optional)</param>
        /// <returns>List&lt;Bookmark&gt;</returns>
        public List<Bookmark> ImageBookmarkControllerFind(string guid, Dictionary<string, object> filter = null)
        {
            // The returned list is the payload of the reply. Failures surface as exceptions first.
            ElnoNo.Client.ApiResponse<List<Bookmark>> localVarResponse = ImageBookmarkControllerFindWithHttpInfo(guid, filter);
            return localVarResponse.Data;
        }

        /// <summary>
        /// Find all bookmarks in the image
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Image GUID</param>
        /// <param name="filter">Filter for bookmarks (optional)</param>
        /// <returns>ApiResponse of List&lt;Bookmark&gt;</returns>
        public ElnoNo.Client.ApiResponse<List<Bookmark>> ImageBookmarkControllerFindWithHttpInfo(string guid, Dictionary<string, object> filter = null)
        {
            // verify the required parameter 'guid' is set
            if (guid == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'guid' when calling ImageBookmarkControllerApi->ImageBookmarkControllerFind");

            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            // The empty list reflects that a GET has no body, so no Content-Type is chosen.
            string[] _contentTypes = new string[] {
            };
            string[] _accepts = new string[] {
                "application/json"
            };

            // to determine the Content-Type header
            String localVarHttpContentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String localVarHttpHeaderAccept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // path parameter
            localVarRequestOptions.PathParameters.Add("guid", ElnoNo.Client.ClientUtils.ParameterToString(guid)); // path parameter
            // A null filter adds no query parameter, so all bookmarks of the image are requested.
            // An empty dictionary is still passed to ParameterToMultiMap.
            if (filter != null)
                localVarRequestOptions.QueryParameters.Add(ElnoNo.Client.ClientUtils.ParameterToMultiMap("", "filter", filter));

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
            ElnoNo.Client.ApiResponse<List<Bookmark>> localVarResponse = this.Client.Get<List<Bookmark>>("/images/{guid}/bookmarks", localVarRequestOptions, this.Configuration);
            // A successful reply with an empty list is returned as-is. It is not treated as an
            // error.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("ImageBookmarkControllerFind", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Find all bookmarks in the image
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Image GUID</param>
        /// <param name="filter">Filter for bookmarks (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of List&lt;Bookmark&gt;</returns>
        public async System.Threading.Tasks.Task<List<Bookmark>> ImageBookmarkControllerFindAsync(string guid, Dictionary<string, object> filter = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            // ConfigureAwait(false) is used for the same reason as in the other async wrappers.
            ElnoNo.Client.ApiResponse<List<Bookmark>> localVarResponse = await ImageBookmarkControllerFindWithHttpInfoAsync(guid, filter, cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;

        }

        /// <summary>
        /// Find all bookmarks in the image
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Image GUID</param>
        /// <param name="filter">Filter for bookmarks (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (List&lt;Bookmark&gt;)</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<List<Bookmark>>> ImageBookmarkControllerFindWithHttpInfoAsync(string guid, Dictionary<string, object> filter = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            // verify the required parameter 'guid' is set
            if (guid == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'guid' when calling ImageBookmarkControllerApi->ImageBookmarkControllerFind");

            // This mirrors the blocking find. Keep both in step.
            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            string[] _contentTypes = new string[] {
            };
            string[] _accepts = new string[] {
                "application/json"
            };

            // to determine the Content-Type header
            String localVarHttpContentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String localVarHttpHeaderAccept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // path parameter
            localVarRequestOptions.PathParameters.Add("guid", ElnoNo.Client.ClientUtils.ParameterToString(guid)); // path parameter
            // Same null check as the blocking find. Omitting it would pass null into
            // ParameterToMultiMap.
            if (filter != null)
                localVarRequestOptions.QueryParameters.Add(ElnoNo.Client.ClientUtils.ParameterToMultiMap("", "filter", filter));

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
            ElnoNo.Client.ApiResponse<List<Bookmark>> localVarResponse = await this.AsynchronousClient.GetAsync<List<Bookmark>>("/images/{guid}/bookmarks", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("ImageBookmarkControllerFind", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Update the bookmark partially
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Image GUID</param>
        /// <param name="bookmarkguid">Bookmark GUID</param>
        /// <param name="where"> (optional)</param>
        /// <param name="bookmarkPartialExcludingImageGuidGuidCreateTimeUpdateTimeCreateUserGuidUpdateUserGuid"> (optional)</param>
        /// <returns>LoopbackCount</returns>
        public LoopbackCount ImageBookmarkControllerUpdateById(string guid, string bookmarkguid, Dictionary<string, object> where = null, BookmarkPartialExcludingImageGuidGuidCreateTimeUpdateTimeCreateUserGuidUpdateUserGuid bookmarkPartialExcludingImageGuidGuidCreateTimeUpdateTimeCreateUserGuidUpdateUserGuid = null)
        {
            // The result is a LoopbackCount, not the updated bookmark.
            ElnoNo.Client.ApiResponse<LoopbackCount> localVarResponse = ImageBookmarkControllerUpdateByIdWithHttpInfo(guid, bookmarkguid, where, bookmarkPartialExcludingImageGuidGuidCreateTimeUpdateTimeCreateUserGuidUpdateUserGuid);
            return localVarResponse.Data;
        }

        /// <summary>
        /// Update the bookmark partially
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Image GUID</param>
        /// <param name="bookmarkguid">Bookmark GUID</param>
        /// <param name="where"> (optional)</param>
        /// <param name="bookmarkPartialExcludingImageGuidGuidCreateTimeUpdateTimeCreateUserGuidUpdateUserGuid"> (optional)</param>
        /// <returns>ApiResponse of LoopbackCount</returns>
        public ElnoNo.Client.ApiResponse<LoopbackCount> ImageBookmarkControllerUpdateByIdWithHttpInfo(string guid, string bookmarkguid, Dictionary<string, object> where = null, BookmarkPartialExcludingImageGuidGuidCreateTimeUpdateTimeCreateUserGuidUpdateUserGuid bookmarkPartialExcludingImageGuidGuidCreateTimeUpdateTimeCreateUserGuidUpdateUserGuid = null)
        {
            // verify the required parameter 'guid' is set
            if (guid == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'guid' when calling ImageBookmarkControllerApi->ImageBookmarkControllerUpdateById");
            // verify the required parameter 'bookmarkguid' is set
            if (bookmarkguid == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'bookmarkguid' when calling ImageBookmarkControllerApi->ImageBookmarkControllerUpdateById");

            // Update combines path identifiers, an optional where query and an optional JSON body.
            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            string[] _contentTypes = new string[] {
                "application/json"
            };
            string[] _accepts = new string[] {
                "application/json"
            };

            // to determine the Content-Type header
            String localVarHttpContentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String localVarHttpHeaderAccept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // path parameter
            localVarRequestOptions.PathParameters.Add("guid", ElnoNo.Client.ClientUtils.ParameterToString(guid)); // path parameter
            // The bookmarkguid placeholder must match the route template used in the Patch call
            // below.
            localVarRequestOptions.PathParameters.Add("bookmarkguid", ElnoNo.Client.ClientUtils.ParameterToString(bookmarkguid)); // path parameter
            // A null where adds no query parameter, so the update is addressed by the path
            // identifiers alone.
            if (where != null)
                localVarRequestOptions.QueryParameters.Add(ElnoNo.Client.ClientUtils.ParameterToMultiMap("", "where", where));
            // A null partial object is sent as a null body, without any local check.
            localVarRequestOptions.Data = bookmarkPartialExcludingImageGuidGuidCreateTimeUpdateTimeCreateUserGuidUpdateUserGuid;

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
            ElnoNo.Client.ApiResponse<LoopbackCount> localVarResponse = this.Client.Patch<LoopbackCount>("/images/{guid}/bookmarks/{bookmarkguid}", localVarRequestOptions, this.Configuration);
            // The operation name identifies update failures in the mapped exception.
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("ImageBookmarkControllerUpdateById", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Update the bookmark partially
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Image GUID</param>
        /// <param name="bookmarkguid">Bookmark GUID</param>
        /// <param name="where"> (optional)</param>
        /// <param name="bookmarkPartialExcludingImageGuidGuidCreateTimeUpdateTimeCreateUserGuidUpdateUserGuid"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of LoopbackCount</returns>
        public async System.Threading.Tasks.Task<LoopbackCount> ImageBookmarkControllerUpdateByIdAsync(string guid, string bookmarkguid, Dictionary<string, object> where = null, BookmarkPartialExcludingImageGuidGuidCreateTimeUpdateTimeCreateUserGuidUpdateUserGuid bookmarkPartialExcludingImageGuidGuidCreateTimeUpdateTimeCreateUserGuidUpdateUserGuid = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            // ConfigureAwait(false) is used for the same reason as in the other async wrappers.
            ElnoNo.Client.ApiResponse<LoopbackCount> localVarResponse = await ImageBookmarkControllerUpdateByIdWithHttpInfoAsync(guid, bookmarkguid, where, bookmarkPartialExcludingImageGuidGuidCreateTimeUpdateTimeCreateUserGuidUpdateUserGuid, cancellationToken).ConfigureAwait(false);
            return localVarResponse.Data;

        }

        /// <summary>
        /// Update the bookmark partially
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Image GUID</param>
        /// <param name="bookmarkguid">Bookmark GUID</param>
        /// <param name="where"> (optional)</param>
        /// <param name="bookmarkPartialExcludingImageGuidGuidCreateTimeUpdateTimeCreateUserGuidUpdateUserGuid"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (LoopbackCount)</returns>
        public async System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<LoopbackCount>> ImageBookmarkControllerUpdateByIdWithHttpInfoAsync(string guid, string bookmarkguid, Dictionary<string, object> where = null, BookmarkPartialExcludingImageGuidGuidCreateTimeUpdateTimeCreateUserGuidUpdateUserGuid bookmarkPartialExcludingImageGuidGuidCreateTimeUpdateTimeCreateUserGuidUpdateUserGuid = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            // verify the required parameter 'guid' is set
            if (guid == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'guid' when calling ImageBookmarkControllerApi->ImageBookmarkControllerUpdateById");
            // verify the required parameter 'bookmarkguid' is set
            if (bookmarkguid == null)
                throw new ElnoNo.Client.ApiException(400, "Missing required parameter 'bookmarkguid' when calling ImageBookmarkControllerApi->ImageBookmarkControllerUpdateById");

            // This mirrors the blocking update. Both must change together.
            ElnoNo.Client.RequestOptions localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            string[] _contentTypes = new string[] {
                "application/json"
            };
            string[] _accepts = new string[] {
                "application/json"
            };

            // to determine the Content-Type header
            String localVarHttpContentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(_contentTypes);
            if (localVarHttpContentType != null) localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            // to determine the Accept header
            String localVarHttpHeaderAccept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(_accepts);
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            // path parameter
            localVarRequestOptions.PathParameters.Add("guid", ElnoNo.Client.ClientUtils.ParameterToString(guid)); // path parameter
            localVarRequestOptions.PathParameters.Add("bookmarkguid", ElnoNo.Client.ClientUtils.ParameterToString(bookmarkguid)); // path parameter
            // Same null handling of where as the blocking update.
            if (where != null)
                localVarRequestOptions.QueryParameters.Add(ElnoNo.Client.ClientUtils.ParameterToMultiMap("", "where", where));
            localVarRequestOptions.Data = bookmarkPartialExcludingImageGuidGuidCreateTimeUpdateTimeCreateUserGuidUpdateUserGuid;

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
            ElnoNo.Client.ApiResponse<LoopbackCount> localVarResponse = await this.AsynchronousClient.PatchAsync<LoopbackCount>("/images/{guid}/bookmarks/{bookmarkguid}", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);
            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("ImageBookmarkControllerUpdateById", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

    }
}
