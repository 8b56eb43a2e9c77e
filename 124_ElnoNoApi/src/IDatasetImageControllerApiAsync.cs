using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using RestSharp;
using ElnoNo.Client;
using ElnoNo.Model;

namespace ElnoNo.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public interface IDatasetImageControllerApiAsync : IApiAccessor
    {
        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="imageOptionalDatasetGuidExcludingGuid">The model instance data (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of Image</returns>
        System.Threading.Tasks.Task<Image> DatasetImageControllerCreateAsync(string guid, ImageOptionalDatasetGuidExcludingGuid imageOptionalDatasetGuidExcludingGuid = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="imageOptionalDatasetGuidExcludingGuid">The model instance data (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (Image)</returns>
        System.Threading.Tasks.Task<ApiResponse<Image>> DatasetImageControllerCreateWithHttpInfoAsync(string guid, ImageOptionalDatasetGuidExcludingGuid imageOptionalDatasetGuidExcludingGuid = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="where">Criteria to match model instances. (optional) (default to {})</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of LoopbackCount</returns>
        System.Threading.Tasks.Task<LoopbackCount> DatasetImageControllerDeleteAsync(string guid, Dictionary<string, Object> where = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="where">Criteria to match model instances. (optional) (default to {})</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (LoopbackCount)</returns>
        System.Threading.Tasks.Task<ApiResponse<LoopbackCount>> DatasetImageControllerDeleteWithHttpInfoAsync(string guid, Dictionary<string, Object> where = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="filter">Filter defining fields, where, include, order, offset, and limit (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of List&lt;Image&gt;</returns>
        System.Threading.Tasks.Task<List<Image>> DatasetImageControllerFindAsync(string guid, Dictionary<string, Object> filter = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="filter">Filter defining fields, where, include, order, offset, and limit (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (List&lt;Image&gt;)</returns>
        System.Threading.Tasks.Task<ApiResponse<List<Image>>> DatasetImageControllerFindWithHttpInfoAsync(string guid, Dictionary<string, Object> filter = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="where">Criteria to match model instances. (optional) (default to {})</param>
        /// <param name="imagePartial">An object of model property name/value pairs (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of LoopbackCount</returns>
        System.Threading.Tasks.Task<LoopbackCount> DatasetImageControllerPatchAsync(string guid, Dictionary<string, Object> where = null, ImagePartial imagePartial = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="where">Criteria to match model instances. (optional) (default to {})</param>
        /// <param name="imagePartial">An object of model property name/value pairs (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (LoopbackCount)</returns>
        System.Threading.Tasks.Task<ApiResponse<LoopbackCount>> DatasetImageControllerPatchWithHttpInfoAsync(string guid, Dictionary<string, Object> where = null, ImagePartial imagePartial = null, CancellationToken cancellationToken = default(CancellationToken));
    }
}
