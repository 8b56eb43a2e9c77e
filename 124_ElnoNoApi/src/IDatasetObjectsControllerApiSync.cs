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
    public interface IDatasetObjectsControllerApiSync : IApiAccessor
    {
        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="v4DObjectModelPartialExcludingId">The model instance data (optional)</param>
        /// <returns>List&lt;decimal&gt;</returns>
        List<decimal> DatasetObjectsControllerCreateObjects(string guid, List<V4DObjectModelPartialExcludingId> v4DObjectModelPartialExcludingId = null);

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="v4DObjectModelPartialExcludingId">The model instance data (optional)</param>
        /// <returns>ApiResponse of List&lt;decimal&gt;</returns>
        ApiResponse<List<decimal>> DatasetObjectsControllerCreateObjectsWithHttpInfo(string guid, List<V4DObjectModelPartialExcludingId> v4DObjectModelPartialExcludingId = null);
        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="v4DObjectStylePartialExcludingId">The model instance data (optional)</param>
        /// <returns>List&lt;decimal&gt;</returns>
        List<decimal> DatasetObjectsControllerCreateStyles(string guid, List<V4DObjectStylePartialExcludingId> v4DObjectStylePartialExcludingId = null);

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="v4DObjectStylePartialExcludingId">The model instance data (optional)</param>
        /// <returns>ApiResponse of List&lt;decimal&gt;</returns>
        ApiResponse<List<decimal>> DatasetObjectsControllerCreateStylesWithHttpInfo(string guid, List<V4DObjectStylePartialExcludingId> v4DObjectStylePartialExcludingId = null);
        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="v4DObjectTagPartialExcludingId">The model instance data (optional)</param>
        /// <returns>List&lt;decimal&gt;</returns>
        List<decimal> DatasetObjectsControllerCreateTags(string guid, List<V4DObjectTagPartialExcludingId> v4DObjectTagPartialExcludingId = null);

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="v4DObjectTagPartialExcludingId">The model instance data (optional)</param>
        /// <returns>ApiResponse of List&lt;decimal&gt;</returns>
        ApiResponse<List<decimal>> DatasetObjectsControllerCreateTagsWithHttpInfo(string guid, List<V4DObjectTagPartialExcludingId> v4DObjectTagPartialExcludingId = null);
        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="requestBody">Array of ids to delete (optional)</param>
        /// <returns>List&lt;decimal&gt;</returns>
        List<decimal> DatasetObjectsControllerDeleteObjects(string guid, List<decimal> requestBody = null);

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="requestBody">Array of ids to delete (optional)</param>
        /// <returns>ApiResponse of List&lt;decimal&gt;</returns>
        ApiResponse<List<decimal>> DatasetObjectsControllerDeleteObjectsWithHttpInfo(string guid, List<decimal> requestBody = null);
        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="requestBody">Array of ids to delete (optional)</param>
        /// <returns>List&lt;decimal&gt;</returns>
        List<decimal> DatasetObjectsControllerDeleteStyles(string guid, List<decimal> requestBody = null);

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="requestBody">Array of ids to delete (optional)</param>
        /// <returns>ApiResponse of List&lt;decimal&gt;</returns>
        ApiResponse<List<decimal>> DatasetObjectsControllerDeleteStylesWithHttpInfo(string guid, List<decimal> requestBody = null);
        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="requestBody">Array of ids to delete (optional)</param>
        /// <returns>List&lt;decimal&gt;</returns>
        List<decimal> DatasetObjectsControllerDeleteTags(string guid, List<decimal> requestBody = null);

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="requestBody">Array of ids to delete (optional)</param>
        /// <returns>ApiResponse of List&lt;decimal&gt;</returns>
        ApiResponse<List<decimal>> DatasetObjectsControllerDeleteTagsWithHttpInfo(string guid, List<decimal> requestBody = null);
        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        void DatasetObjectsControllerDownloadObjects(string guid);

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> DatasetObjectsControllerDownloadObjectsWithHttpInfo(string guid);
        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="filter">Filter defining fields, where, include, order, offset, and limit (optional)</param>
        /// <returns>List&lt;V4DObjectModel&gt;</returns>
        List<V4DObjectModel> DatasetObjectsControllerGetObjects(string guid, V4DObjectModelFilter filter = null);

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="filter">Filter defining fields, where, include, order, offset, and limit (optional)</param>
        /// <returns>ApiResponse of List&lt;V4DObjectModel&gt;</returns>
        ApiResponse<List<V4DObjectModel>> DatasetObjectsControllerGetObjectsWithHttpInfo(string guid, V4DObjectModelFilter filter = null);
        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <returns>LoopbackCount</returns>
        LoopbackCount DatasetObjectsControllerGetObjectsCount(string guid, Dictionary<string, Object> where = null);

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <returns>ApiResponse of LoopbackCount</returns>
        ApiResponse<LoopbackCount> DatasetObjectsControllerGetObjectsCountWithHttpInfo(string guid, Dictionary<string, Object> where = null);
        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <returns>List&lt;V4DObjectStyle&gt;</returns>
        List<V4DObjectStyle> DatasetObjectsControllerGetStyles(string guid);

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <returns>ApiResponse of List&lt;V4DObjectStyle&gt;</returns>
        ApiResponse<List<V4DObjectStyle>> DatasetObjectsControllerGetStylesWithHttpInfo(string guid);
        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <returns>List&lt;V4DObjectTag&gt;</returns>
        List<V4DObjectTag> DatasetObjectsControllerGetTags(string guid);

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <returns>ApiResponse of List&lt;V4DObjectTag&gt;</returns>
        ApiResponse<List<V4DObjectTag>> DatasetObjectsControllerGetTagsWithHttpInfo(string guid);
        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="v4DObjectModel">An array of model property name/value pairs (optional)</param>
        /// <returns>List&lt;decimal&gt;</returns>
        List<decimal> DatasetObjectsControllerPatchObjects(string guid, List<V4DObjectModel> v4DObjectModel = null);

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="v4DObjectModel">An array of model property name/value pairs (optional)</param>
        /// <returns>ApiResponse of List&lt;decimal&gt;</returns>
        ApiResponse<List<decimal>> DatasetObjectsControllerPatchObjectsWithHttpInfo(string guid, List<V4DObjectModel> v4DObjectModel = null);
        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="v4DObjectStylePartial">An array of model property name/value pairs (optional)</param>
        /// <returns>List&lt;decimal&gt;</returns>
        List<decimal> DatasetObjectsControllerPatchStyles(string guid, List<V4DObjectStylePartial> v4DObjectStylePartial = null);

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="v4DObjectStylePartial">An array of model property name/value pairs (optional)</param>
        /// <returns>ApiResponse of List&lt;decimal&gt;</returns>
        ApiResponse<List<decimal>> DatasetObjectsControllerPatchStylesWithHttpInfo(string guid, List<V4DObjectStylePartial> v4DObjectStylePartial = null);
        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="v4DObjectTag">An array of model property name/value pairs (optional)</param>
        /// <returns>List&lt;decimal&gt;</returns>
        List<decimal> DatasetObjectsControllerPatchTags(string guid, List<V4DObjectTag> v4DObjectTag = null);

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="v4DObjectTag">An array of model property name/value pairs (optional)</param>
        /// <returns>ApiResponse of List&lt;decimal&gt;</returns>
        ApiResponse<List<decimal>> DatasetObjectsControllerPatchTagsWithHttpInfo(string guid, List<V4DObjectTag> v4DObjectTag = null);
    }
}
