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
    public interface IDatasetImageControllerApiSync : IApiAccessor
    {
        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="imageOptionalDatasetGuidExcludingGuid">The model instance data (optional)</param>
        /// <returns>Image</returns>
        Image DatasetImageControllerCreate(string guid, ImageOptionalDatasetGuidExcludingGuid imageOptionalDatasetGuidExcludingGuid = null);

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="imageOptionalDatasetGuidExcludingGuid">The model instance data (optional)</param>
        /// <returns>ApiResponse of Image</returns>
        ApiResponse<Image> DatasetImageControllerCreateWithHttpInfo(string guid, ImageOptionalDatasetGuidExcludingGuid imageOptionalDatasetGuidExcludingGuid = null);
        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="where">Criteria to match model instances. (optional) (default to {})</param>
        /// <returns>LoopbackCount</returns>
        LoopbackCount DatasetImageControllerDelete(string guid, Dictionary<string, Object> where = null);

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="where">Criteria to match model instances. (optional) (default to {})</param>
        /// <returns>ApiResponse of LoopbackCount</returns>
        ApiResponse<LoopbackCount> DatasetImageControllerDeleteWithHttpInfo(string guid, Dictionary<string, Object> where = null);
        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="filter">Filter defining fields, where, include, order, offset, and limit (optional)</param>
        /// <returns>List&lt;Image&gt;</returns>
        List<Image> DatasetImageControllerFind(string guid, Dictionary<string, Object> filter = null);

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="filter">Filter defining fields, where, include, order, offset, and limit (optional)</param>
        /// <returns>ApiResponse of List&lt;Image&gt;</returns>
        ApiResponse<List<Image>> DatasetImageControllerFindWithHttpInfo(string guid, Dictionary<string, Object> filter = null);
        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="where">Criteria to match model instances. (optional) (default to {})</param>
        /// <param name="imagePartial">An object of model property name/value pairs (optional)</param>
        /// <returns>LoopbackCount</returns>
        LoopbackCount DatasetImageControllerPatch(string guid, Dictionary<string, Object> where = null, ImagePartial imagePartial = null);

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Model id</param>
        /// <param name="where">Criteria to match model instances. (optional) (default to {})</param>
        /// <param name="imagePartial">An object of model property name/value pairs (optional)</param>
        /// <returns>ApiResponse of LoopbackCount</returns>
        ApiResponse<LoopbackCount> DatasetImageControllerPatchWithHttpInfo(string guid, Dictionary<string, Object> where = null, ImagePartial imagePartial = null);
    }
}
