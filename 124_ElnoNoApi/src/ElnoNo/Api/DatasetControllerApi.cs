using System;
using System.Collections.Generic;
using System.Threading;
using ElnoNo.Client;
using ElnoNo.Model;

namespace ElnoNo.Api
{
    /// <summary>
    /// The dataset calls of the API that the program makes (the registration of uploaded files).
    /// The other calls of <see cref="IDatasetControllerApiSync"/> have no class in the tree and no caller.
    /// </summary>
    public class DatasetControllerApi : ElnoNo.Client.IApiAccessor
    {
        private ElnoNo.Client.ExceptionFactory _exceptionFactory = (name, response) => null;

        /// <summary>
        /// Initializes a new instance of the <see cref="DatasetControllerApi"/> class
        /// using the global configuration.
        /// </summary>
        public DatasetControllerApi() : this((string)null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DatasetControllerApi"/> class
        /// </summary>
        public DatasetControllerApi(String basePath)
        {
            this.Configuration = ElnoNo.Client.Configuration.MergeConfigurations(
                ElnoNo.Client.GlobalConfiguration.Instance,
                new ElnoNo.Client.Configuration { BasePath = basePath }
            );
            this.Client = new ElnoNo.Client.ApiClient(this.Configuration.BasePath);
            this.AsynchronousClient = new ElnoNo.Client.ApiClient(this.Configuration.BasePath);
            this.ExceptionFactory = ElnoNo.Client.Configuration.DefaultExceptionFactory;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DatasetControllerApi"/> class
        /// using Configuration object
        /// </summary>
        public DatasetControllerApi(ElnoNo.Client.Configuration configuration)
        {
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
        public String GetBasePath()
        {
            return this.Configuration.BasePath;
        }

        /// <summary>
        /// Gets or sets the configuration object
        /// </summary>
        public ElnoNo.Client.IReadableConfiguration Configuration { get; set; }

        /// <summary>
        /// Provides a factory method hook for the creation of exceptions.
        /// </summary>
        public ElnoNo.Client.ExceptionFactory ExceptionFactory
        {
            get
            {
                if (_exceptionFactory != null && _exceptionFactory.GetInvocationList().Length > 1)
                {
                    throw new InvalidOperationException("Multicast delegate for ExceptionFactory is unsupported.");
                }
                return _exceptionFactory;
            }
            set { _exceptionFactory = value; }
        }

        /// <summary>
        /// Registers files already uploaded as the datasets of the model.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="registerDatasetModel">Model instance data (optional)</param>
        /// <returns>List&lt;Dataset&gt;</returns>
        public List<Dataset> DatasetControllerRegister(RegisterDatasetModel registerDatasetModel = default(RegisterDatasetModel))
        {
            ApiResponse<List<Dataset>> localVarResponse = DatasetControllerRegisterWithHttpInfo(registerDatasetModel);
            return localVarResponse.Data;
        }

        /// <summary>
        /// Registers files already uploaded as the datasets of the model.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="registerDatasetModel">Model instance data (optional)</param>
        /// <returns>ApiResponse of List&lt;Dataset&gt;</returns>
        public ApiResponse<List<Dataset>> DatasetControllerRegisterWithHttpInfo(RegisterDatasetModel registerDatasetModel = default(RegisterDatasetModel))
        {
            var localVarRequestOptions = NewRequestOptions(registerDatasetModel);

            var localVarResponse = this.Client.Post<List<Dataset>>("/datasets/register", localVarRequestOptions, this.Configuration);

            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("DatasetControllerRegister", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        /// <summary>
        /// Registers files already uploaded as the datasets of the model.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="registerDatasetModel">Model instance data (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (List&lt;Dataset&gt;)</returns>
        public async System.Threading.Tasks.Task<ApiResponse<List<Dataset>>> DatasetControllerRegisterWithHttpInfoAsync(RegisterDatasetModel registerDatasetModel = default(RegisterDatasetModel), System.Threading.CancellationToken cancellationToken = default(CancellationToken))
        {
            var localVarRequestOptions = NewRequestOptions(registerDatasetModel);

            var localVarResponse = await this.AsynchronousClient.PostAsync<List<Dataset>>("/datasets/register", localVarRequestOptions, this.Configuration, cancellationToken).ConfigureAwait(false);

            if (ExceptionFactory != null)
            {
                Exception exception = ExceptionFactory("DatasetControllerRegister", localVarResponse);
                if (exception != null) throw exception;
            }

            return localVarResponse;
        }

        private ElnoNo.Client.RequestOptions NewRequestOptions(RegisterDatasetModel registerDatasetModel)
        {
            var localVarRequestOptions = new ElnoNo.Client.RequestOptions();

            String localVarHttpContentType = ElnoNo.Client.ClientUtils.SelectHeaderContentType(new String[] { "application/json" });
            if (localVarHttpContentType != null)
                localVarRequestOptions.HeaderParameters.Add("Content-Type", localVarHttpContentType);

            String localVarHttpHeaderAccept = ElnoNo.Client.ClientUtils.SelectHeaderAccept(new String[] { "application/json" });
            if (localVarHttpHeaderAccept != null)
                localVarRequestOptions.HeaderParameters.Add("Accept", localVarHttpHeaderAccept);

            localVarRequestOptions.Data = registerDatasetModel;

            // authentication (basic) required
            if (!String.IsNullOrEmpty(this.Configuration.Username) || !String.IsNullOrEmpty(this.Configuration.Password))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Basic " + ElnoNo.Client.ClientUtils.Base64Encode(this.Configuration.Username + ":" + this.Configuration.Password));
            }

            // authentication (accessToken) required
            if (!String.IsNullOrEmpty(this.Configuration.AccessToken))
            {
                localVarRequestOptions.HeaderParameters.Add("Authorization", "Bearer " + this.Configuration.AccessToken);
            }
            return localVarRequestOptions;
        }
    }
}
