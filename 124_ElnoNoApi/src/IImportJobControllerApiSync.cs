using System;
using System.Collections.Generic;
using ElnoNo.Client;
using ElnoNo.Model;

namespace ElnoNo.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// Provided interface which allows mocking
    /// </summary>
    public interface IImportJobControllerApiSync : IApiAccessor
    {
        #region Synchronous Operations
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>LoopbackCount</returns>
        LoopbackCount ImportJobControllerCount (Dictionary<string, object> where = default);

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of LoopbackCount</returns>
        ApiResponse<LoopbackCount> ImportJobControllerCountWithHttpInfo (Dictionary<string, object> where = default);
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ImportJob</returns>
        ImportJob ImportJobControllerCreate (ImportJobExcludingGuidStatusTypeStatusBullServertaskId importJobExcludingGuidStatusTypeStatusBullServertaskId = default);

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of ImportJob</returns>
        ApiResponse<ImportJob> ImportJobControllerCreateWithHttpInfo (ImportJobExcludingGuidStatusTypeStatusBullServertaskId importJobExcludingGuidStatusTypeStatusBullServertaskId = default);
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        void ImportJobControllerDeleteById (string id);

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> ImportJobControllerDeleteByIdWithHttpInfo (string id);
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>List<ImportJob></returns>
        List<ImportJob> ImportJobControllerFind (ImportJobFilter filter = default);

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of List<ImportJob></returns>
        ApiResponse<List<ImportJob>> ImportJobControllerFindWithHttpInfo (ImportJobFilter filter = default);
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ImportJob</returns>
        ImportJob ImportJobControllerFindById (string id);

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of ImportJob</returns>
        ApiResponse<ImportJob> ImportJobControllerFindByIdWithHttpInfo (string id);
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        void ImportJobControllerReplaceById (string id, ImportJob importJob = default);

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> ImportJobControllerReplaceByIdWithHttpInfo (string id, ImportJob importJob = default);
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>LoopbackCount</returns>
        LoopbackCount ImportJobControllerUpdateAll (Dictionary<string, object> where = default, ImportJobPartial importJobPartial = default);

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of LoopbackCount</returns>
        ApiResponse<LoopbackCount> ImportJobControllerUpdateAllWithHttpInfo (Dictionary<string, object> where = default, ImportJobPartial importJobPartial = default);
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        void ImportJobControllerUpdateById (string id, ImportJobPartial importJobPartial = default);

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> ImportJobControllerUpdateByIdWithHttpInfo (string id, ImportJobPartial importJobPartial = default);
        #endregion Synchronous Operations
    }
}
