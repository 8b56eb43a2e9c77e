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
    public interface IExportJobControllerApiSync : IApiAccessor
    {
        #region Synchronous Operations
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>LoopbackCount</returns>
        LoopbackCount ExportJobControllerCount (Dictionary<string, object> where = default);

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of LoopbackCount</returns>
        ApiResponse<LoopbackCount> ExportJobControllerCountWithHttpInfo (Dictionary<string, object> where = default);
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ImportJob</returns>
        ImportJob ExportJobControllerCreate (ImportJobExcludingGuidStatusTypeStatusBullServertaskId importJobExcludingGuidStatusTypeStatusBullServertaskId = default);

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of ImportJob</returns>
        ApiResponse<ImportJob> ExportJobControllerCreateWithHttpInfo (ImportJobExcludingGuidStatusTypeStatusBullServertaskId importJobExcludingGuidStatusTypeStatusBullServertaskId = default);
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        void ExportJobControllerDeleteById (string id);

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> ExportJobControllerDeleteByIdWithHttpInfo (string id);
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        void ExportJobControllerDownloadIedResultById (string id, ImportJobPartial importJobPartial = default);

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> ExportJobControllerDownloadIedResultByIdWithHttpInfo (string id, ImportJobPartial importJobPartial = default);
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>List<ImportJob></returns>
        List<ImportJob> ExportJobControllerFind (ExportJobFilter filter = default);

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of List<ImportJob></returns>
        ApiResponse<List<ImportJob>> ExportJobControllerFindWithHttpInfo (ExportJobFilter filter = default);
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ImportJob</returns>
        ImportJob ExportJobControllerFindById (string id);

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of ImportJob</returns>
        ApiResponse<ImportJob> ExportJobControllerFindByIdWithHttpInfo (string id);
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        void ExportJobControllerReplaceById (string id, ExportJob exportJob = default);

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> ExportJobControllerReplaceByIdWithHttpInfo (string id, ExportJob exportJob = default);
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>LoopbackCount</returns>
        LoopbackCount ExportJobControllerUpdateAll (Dictionary<string, object> where = default, ImportJobPartial importJobPartial = default);

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of LoopbackCount</returns>
        ApiResponse<LoopbackCount> ExportJobControllerUpdateAllWithHttpInfo (Dictionary<string, object> where = default, ImportJobPartial importJobPartial = default);
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        void ExportJobControllerUpdateById (string id, ImportJobPartial importJobPartial = default);

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> ExportJobControllerUpdateByIdWithHttpInfo (string id, ImportJobPartial importJobPartial = default);
        #endregion Synchronous Operations
    }
}
