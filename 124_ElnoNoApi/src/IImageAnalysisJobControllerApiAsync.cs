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
    public interface IImageAnalysisJobControllerApiAsync : IApiAccessor
    {
        #region Asynchronous Operations
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of AnalysisJob</returns>
        System.Threading.Tasks.Task<AnalysisJob> ImageAnalysisJobControllerCreateAsync (string id, AnalysisJobOptionalImageGuidExcludingGuid analysisJobOptionalImageGuidExcludingGuid = default, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (AnalysisJob)</returns>
        System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<AnalysisJob>> ImageAnalysisJobControllerCreateWithHttpInfoAsync (string id, AnalysisJobOptionalImageGuidExcludingGuid analysisJobOptionalImageGuidExcludingGuid = default, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of LoopbackCount</returns>
        System.Threading.Tasks.Task<LoopbackCount> ImageAnalysisJobControllerDeleteAsync (string id, Dictionary<string, object> where = default, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (LoopbackCount)</returns>
        System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<LoopbackCount>> ImageAnalysisJobControllerDeleteWithHttpInfoAsync (string id, Dictionary<string, object> where = default, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of List<AnalysisJob></returns>
        System.Threading.Tasks.Task<List<AnalysisJob>> ImageAnalysisJobControllerFindAsync (string id, Dictionary<string, object> filter = default, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (List<AnalysisJob>)</returns>
        System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<List<AnalysisJob>>> ImageAnalysisJobControllerFindWithHttpInfoAsync (string id, Dictionary<string, object> filter = default, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of LoopbackCount</returns>
        System.Threading.Tasks.Task<LoopbackCount> ImageAnalysisJobControllerPatchAsync (string id, Dictionary<string, object> where = default, AnalysisJobPartial analysisJobPartial = default, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (LoopbackCount)</returns>
        System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<LoopbackCount>> ImageAnalysisJobControllerPatchWithHttpInfoAsync (string id, Dictionary<string, object> where = default, AnalysisJobPartial analysisJobPartial = default, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        #endregion Asynchronous Operations
    }
}
