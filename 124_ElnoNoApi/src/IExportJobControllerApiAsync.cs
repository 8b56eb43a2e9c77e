using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ElnoNo.Client;
using ElnoNo.Model;

namespace ElnoNo.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// Provided interface which allows mocking
    /// </summary>
    public interface IExportJobControllerApiAsync : IApiAccessor
    {
        #region Asynchronous Operations
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of LoopbackCount</returns>
        System.Threading.Tasks.Task<LoopbackCount> ExportJobControllerCountAsync (Dictionary<string, object> where = default, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (LoopbackCount)</returns>
        System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<LoopbackCount>> ExportJobControllerCountWithHttpInfoAsync (Dictionary<string, object> where = default, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ImportJob</returns>
        System.Threading.Tasks.Task<ImportJob> ExportJobControllerCreateAsync (ImportJobExcludingGuidStatusTypeStatusBullServertaskId importJobExcludingGuidStatusTypeStatusBullServertaskId = default, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (ImportJob)</returns>
        System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<ImportJob>> ExportJobControllerCreateWithHttpInfoAsync (ImportJobExcludingGuidStatusTypeStatusBullServertaskId importJobExcludingGuidStatusTypeStatusBullServertaskId = default, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task ExportJobControllerDeleteByIdAsync (string id, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<Object>> ExportJobControllerDeleteByIdWithHttpInfoAsync (string id, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task ExportJobControllerDownloadIedResultByIdAsync (string id, ImportJobPartial importJobPartial = default, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<Object>> ExportJobControllerDownloadIedResultByIdWithHttpInfoAsync (string id, ImportJobPartial importJobPartial = default, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of List<ImportJob></returns>
        System.Threading.Tasks.Task<List<ImportJob>> ExportJobControllerFindAsync (ExportJobFilter filter = default, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (List<ImportJob>)</returns>
        System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<List<ImportJob>>> ExportJobControllerFindWithHttpInfoAsync (ExportJobFilter filter = default, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ImportJob</returns>
        System.Threading.Tasks.Task<ImportJob> ExportJobControllerFindByIdAsync (string id, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (ImportJob)</returns>
        System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<ImportJob>> ExportJobControllerFindByIdWithHttpInfoAsync (string id, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task ExportJobControllerReplaceByIdAsync (string id, ExportJob exportJob = default, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<Object>> ExportJobControllerReplaceByIdWithHttpInfoAsync (string id, ExportJob exportJob = default, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of LoopbackCount</returns>
        System.Threading.Tasks.Task<LoopbackCount> ExportJobControllerUpdateAllAsync (Dictionary<string, object> where = default, ImportJobPartial importJobPartial = default, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (LoopbackCount)</returns>
        System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<LoopbackCount>> ExportJobControllerUpdateAllWithHttpInfoAsync (Dictionary<string, object> where = default, ImportJobPartial importJobPartial = default, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task ExportJobControllerUpdateByIdAsync (string id, ImportJobPartial importJobPartial = default, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<Object>> ExportJobControllerUpdateByIdWithHttpInfoAsync (string id, ImportJobPartial importJobPartial = default, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        #endregion Asynchronous Operations
    }
}
