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
    public interface IImportJobControllerApiSync : IApiAccessor
    {
        #region Synchronous Operations
        /// <summary>
        /// Count number of ImportJob model instances according to the given filter
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances</param>
        /// <returns>LoopbackCount</returns>
        LoopbackCount ImportJobControllerCount(Dictionary<string, object> where = null);

        /// <summary>
        /// Count number of ImportJob model instances according to the given filter
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances</param>
        /// <returns>ApiResponse of LoopbackCount</returns>
        ApiResponse<LoopbackCount> ImportJobControllerCountWithHttpInfo(Dictionary<string, object> where = null);
        /// <summary>
        /// Create a new instance of the model and persist it into the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="importJobExcludingGuidStatusTypeStatusBullServertaskId">Model instance data (optional)</param>
        /// <returns>ImportJob</returns>
        ImportJob ImportJobControllerCreate(ImportJobExcludingGuidStatusTypeStatusBullServertaskId importJobExcludingGuidStatusTypeStatusBullServertaskId = null);

        /// <summary>
        /// Create a new instance of the model and persist it into the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="importJobExcludingGuidStatusTypeStatusBullServertaskId">Model instance data (optional)</param>
        /// <returns>ApiResponse of ImportJob</returns>
        ApiResponse<ImportJob> ImportJobControllerCreateWithHttpInfo(ImportJobExcludingGuidStatusTypeStatusBullServertaskId importJobExcludingGuidStatusTypeStatusBullServertaskId = null);
        /// <summary>
        /// Delete a model instance by {{id}} from the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="id"></param>
        /// <returns></returns>
        void ImportJobControllerDeleteById(string id);

        /// <summary>
        /// Delete a model instance by {{id}} from the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="id"></param>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> ImportJobControllerDeleteByIdWithHttpInfo(string id);
        /// <summary>
        /// Find all instances of the model matched by filter from the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter">Filter defining fields, where, include, order, offset, and limit (optional)</param>
        /// <returns>List&lt;ImportJob&gt;</returns>
        List<ImportJob> ImportJobControllerFind(ImportJobFilter filter = null);

        /// <summary>
        /// Find all instances of the model matched by filter from the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter">Filter defining fields, where, include, order, offset, and limit (optional)</param>
        /// <returns>ApiResponse of List&lt;ImportJob&gt;</returns>
        ApiResponse<List<ImportJob>> ImportJobControllerFindWithHttpInfo(ImportJobFilter filter = null);
        /// <summary>
        /// Find a model instance by {{id}} from the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="id"></param>
        /// <returns>ImportJob</returns>
        ImportJob ImportJobControllerFindById(string id);

        /// <summary>
        /// Find a model instance by {{id}} from the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="id"></param>
        /// <returns>ApiResponse of ImportJob</returns>
        ApiResponse<ImportJob> ImportJobControllerFindByIdWithHttpInfo(string id);
        /// <summary>
        /// Replace attributes for a model instance and persist it into the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="id"></param>
        /// <param name="importJob">Model instance data (optional)</param>
        /// <returns></returns>
        void ImportJobControllerReplaceById(string id, ImportJob importJob = null);

        /// <summary>
        /// Replace attributes for a model instance and persist it into the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="id"></param>
        /// <param name="importJob">Model instance data (optional)</param>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> ImportJobControllerReplaceByIdWithHttpInfo(string id, ImportJob importJob = null);
        /// <summary>
        /// Update instances of the model matched by {{where}} from the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances</param>
        /// <param name="importJobPartial"> (optional)</param>
        /// <returns>LoopbackCount</returns>
        LoopbackCount ImportJobControllerUpdateAll(Dictionary<string, object> where = null, ImportJobPartial importJobPartial = null);

        /// <summary>
        /// Update instances of the model matched by {{where}} from the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances</param>
        /// <param name="importJobPartial"> (optional)</param>
        /// <returns>ApiResponse of LoopbackCount</returns>
        ApiResponse<LoopbackCount> ImportJobControllerUpdateAllWithHttpInfo(Dictionary<string, object> where = null, ImportJobPartial importJobPartial = null);
        /// <summary>
        /// Patch attributes for a model instance and persist it into the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="id"></param>
        /// <param name="importJobPartial"> (optional)</param>
        /// <returns></returns>
        void ImportJobControllerUpdateById(string id, ImportJobPartial importJobPartial = null);

        /// <summary>
        /// Patch attributes for a model instance and persist it into the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="id"></param>
        /// <param name="importJobPartial"> (optional)</param>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> ImportJobControllerUpdateByIdWithHttpInfo(string id, ImportJobPartial importJobPartial = null);
        #endregion Synchronous Operations
    }
}
