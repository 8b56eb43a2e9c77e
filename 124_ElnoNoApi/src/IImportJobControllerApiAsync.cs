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
    public interface IImportJobControllerApiAsync : IApiAccessor
    {
        #region Asynchronous Operations
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of LoopbackCount</returns>
        System.Threading.Tasks.Task<LoopbackCount> ImportJobControllerCountAsync (Dictionary<string, object> where = default, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (LoopbackCount)</returns>
        System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<LoopbackCount>> ImportJobControllerCountWithHttpInfoAsync (Dictionary<string, object> where = default, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ImportJob</returns>
        System.Threading.Tasks.Task<ImportJob> ImportJobControllerCreateAsync (ImportJobExcludingGuidStatusTypeStatusBullServertaskId importJobExcludingGuidStatusTypeStatusBullServertaskId = default, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (ImportJob)</returns>
        System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<ImportJob>> ImportJobControllerCreateWithHttpInfoAsync (ImportJobExcludingGuidStatusTypeStatusBullServertaskId importJobExcludingGuidStatusTypeStatusBullServertaskId = default, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task ImportJobControllerDeleteByIdAsync (string id, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<Object>> ImportJobControllerDeleteByIdWithHttpInfoAsync (string id, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of List<ImportJob></returns>
        System.Threading.Tasks.Task<List<ImportJob>> ImportJobControllerFindAsync (ImportJobFilter filter = default, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (List<ImportJob>)</returns>
        System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<List<ImportJob>>> ImportJobControllerFindWithHttpInfoAsync (ImportJobFilter filter = default, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ImportJob</returns>
        System.Threading.Tasks.Task<ImportJob> ImportJobControllerFindByIdAsync (string id, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (ImportJob)</returns>
        System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<ImportJob>> ImportJobControllerFindByIdWithHttpInfoAsync (string id, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task ImportJobControllerReplaceByIdAsync (string id, ImportJob importJob = default, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<Object>> ImportJobControllerReplaceByIdWithHttpInfoAsync (string id, ImportJob importJob = default, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of LoopbackCount</returns>
        System.Threading.Tasks.Task<LoopbackCount> ImportJobControllerUpdateAllAsync (Dictionary<string, object> where = default, ImportJobPartial importJobPartial = default, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (LoopbackCount)</returns>
        System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<LoopbackCount>> ImportJobControllerUpdateAllWithHttpInfoAsync (Dictionary<string, object> where = default, ImportJobPartial importJobPartial = default, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task ImportJobControllerUpdateByIdAsync (string id, ImportJobPartial importJobPartial = default, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<Object>> ImportJobControllerUpdateByIdWithHttpInfoAsync (string id, ImportJobPartial importJobPartial = default, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        #endregion Asynchronous Operations
    }
}
