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
    public interface IDatasetObjectsControllerApiAsync : IApiAccessor
    {
        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="v4DObjectModelPartialExcludingId">The model instance data (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of List&lt;decimal&gt;</returns>
        System.Threading.Tasks.Task<List<decimal>> DatasetObjectsControllerCreateObjectsAsync(string guid, List<V4DObjectModelPartialExcludingId> v4DObjectModelPartialExcludingId = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="v4DObjectModelPartialExcludingId">The model instance data (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (List&lt;decimal&gt;)</returns>
        System.Threading.Tasks.Task<ApiResponse<List<decimal>>> DatasetObjectsControllerCreateObjectsWithHttpInfoAsync(string guid, List<V4DObjectModelPartialExcludingId> v4DObjectModelPartialExcludingId = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="v4DObjectStylePartialExcludingId">The model instance data (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of List&lt;decimal&gt;</returns>
        System.Threading.Tasks.Task<List<decimal>> DatasetObjectsControllerCreateStylesAsync(string guid, List<V4DObjectStylePartialExcludingId> v4DObjectStylePartialExcludingId = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="v4DObjectStylePartialExcludingId">The model instance data (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (List&lt;decimal&gt;)</returns>
        System.Threading.Tasks.Task<ApiResponse<List<decimal>>> DatasetObjectsControllerCreateStylesWithHttpInfoAsync(string guid, List<V4DObjectStylePartialExcludingId> v4DObjectStylePartialExcludingId = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="v4DObjectTagPartialExcludingId">The model instance data (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of List&lt;decimal&gt;</returns>
        System.Threading.Tasks.Task<List<decimal>> DatasetObjectsControllerCreateTagsAsync(string guid, List<V4DObjectTagPartialExcludingId> v4DObjectTagPartialExcludingId = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="v4DObjectTagPartialExcludingId">The model instance data (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (List&lt;decimal&gt;)</returns>
        System.Threading.Tasks.Task<ApiResponse<List<decimal>>> DatasetObjectsControllerCreateTagsWithHttpInfoAsync(string guid, List<V4DObjectTagPartialExcludingId> v4DObjectTagPartialExcludingId = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="requestBody">Array of ids to delete (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of List&lt;decimal&gt;</returns>
        System.Threading.Tasks.Task<List<decimal>> DatasetObjectsControllerDeleteObjectsAsync(string guid, List<decimal> requestBody = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="requestBody">Array of ids to delete (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (List&lt;decimal&gt;)</returns>
        System.Threading.Tasks.Task<ApiResponse<List<decimal>>> DatasetObjectsControllerDeleteObjectsWithHttpInfoAsync(string guid, List<decimal> requestBody = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="requestBody">Array of ids to delete (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of List&lt;decimal&gt;</returns>
        System.Threading.Tasks.Task<List<decimal>> DatasetObjectsControllerDeleteStylesAsync(string guid, List<decimal> requestBody = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="requestBody">Array of ids to delete (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (List&lt;decimal&gt;)</returns>
        System.Threading.Tasks.Task<ApiResponse<List<decimal>>> DatasetObjectsControllerDeleteStylesWithHttpInfoAsync(string guid, List<decimal> requestBody = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="requestBody">Array of ids to delete (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of List&lt;decimal&gt;</returns>
        System.Threading.Tasks.Task<List<decimal>> DatasetObjectsControllerDeleteTagsAsync(string guid, List<decimal> requestBody = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="requestBody">Array of ids to delete (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (List&lt;decimal&gt;)</returns>
        System.Threading.Tasks.Task<ApiResponse<List<decimal>>> DatasetObjectsControllerDeleteTagsWithHttpInfoAsync(string guid, List<decimal> requestBody = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task DatasetObjectsControllerDownloadObjectsAsync(string guid, CancellationToken cancellationToken = default(CancellationToken));

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> DatasetObjectsControllerDownloadObjectsWithHttpInfoAsync(string guid, CancellationToken cancellationToken = default(CancellationToken));

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="filter">Filter defining fields, where, include, order, offset, and limit (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of List&lt;V4DObjectModel&gt;</returns>
        System.Threading.Tasks.Task<List<V4DObjectModel>> DatasetObjectsControllerGetObjectsAsync(string guid, V4DObjectModelFilter filter = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="filter">Filter defining fields, where, include, order, offset, and limit (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (List&lt;V4DObjectModel&gt;)</returns>
        System.Threading.Tasks.Task<ApiResponse<List<V4DObjectModel>>> DatasetObjectsControllerGetObjectsWithHttpInfoAsync(string guid, V4DObjectModelFilter filter = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of LoopbackCount</returns>
        System.Threading.Tasks.Task<LoopbackCount> DatasetObjectsControllerGetObjectsCountAsync(string guid, Dictionary<string, Object> where = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (LoopbackCount)</returns>
        System.Threading.Tasks.Task<ApiResponse<LoopbackCount>> DatasetObjectsControllerGetObjectsCountWithHttpInfoAsync(string guid, Dictionary<string, Object> where = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of List&lt;V4DObjectStyle&gt;</returns>
        System.Threading.Tasks.Task<List<V4DObjectStyle>> DatasetObjectsControllerGetStylesAsync(string guid, CancellationToken cancellationToken = default(CancellationToken));

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (List&lt;V4DObjectStyle&gt;)</returns>
        System.Threading.Tasks.Task<ApiResponse<List<V4DObjectStyle>>> DatasetObjectsControllerGetStylesWithHttpInfoAsync(string guid, CancellationToken cancellationToken = default(CancellationToken));

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of List&lt;V4DObjectTag&gt;</returns>
        System.Threading.Tasks.Task<List<V4DObjectTag>> DatasetObjectsControllerGetTagsAsync(string guid, CancellationToken cancellationToken = default(CancellationToken));

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (List&lt;V4DObjectTag&gt;)</returns>
        System.Threading.Tasks.Task<ApiResponse<List<V4DObjectTag>>> DatasetObjectsControllerGetTagsWithHttpInfoAsync(string guid, CancellationToken cancellationToken = default(CancellationToken));

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="v4DObjectModel">An array of model property name/value pairs (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of List&lt;decimal&gt;</returns>
        System.Threading.Tasks.Task<List<decimal>> DatasetObjectsControllerPatchObjectsAsync(string guid, List<V4DObjectModel> v4DObjectModel = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="v4DObjectModel">An array of model property name/value pairs (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (List&lt;decimal&gt;)</returns>
        System.Threading.Tasks.Task<ApiResponse<List<decimal>>> DatasetObjectsControllerPatchObjectsWithHttpInfoAsync(string guid, List<V4DObjectModel> v4DObjectModel = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="v4DObjectStylePartial">An array of model property name/value pairs (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of List&lt;decimal&gt;</returns>
        System.Threading.Tasks.Task<List<decimal>> DatasetObjectsControllerPatchStylesAsync(string guid, List<V4DObjectStylePartial> v4DObjectStylePartial = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="v4DObjectStylePartial">An array of model property name/value pairs (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (List&lt;decimal&gt;)</returns>
        System.Threading.Tasks.Task<ApiResponse<List<decimal>>> DatasetObjectsControllerPatchStylesWithHttpInfoAsync(string guid, List<V4DObjectStylePartial> v4DObjectStylePartial = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="v4DObjectTag">An array of model property name/value pairs (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of List&lt;decimal&gt;</returns>
        System.Threading.Tasks.Task<List<decimal>> DatasetObjectsControllerPatchTagsAsync(string guid, List<V4DObjectTag> v4DObjectTag = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="v4DObjectTag">An array of model property name/value pairs (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (List&lt;decimal&gt;)</returns>
        System.Threading.Tasks.Task<ApiResponse<List<decimal>>> DatasetObjectsControllerPatchTagsWithHttpInfoAsync(string guid, List<V4DObjectTag> v4DObjectTag = null, CancellationToken cancellationToken = default(CancellationToken));
    }
}
