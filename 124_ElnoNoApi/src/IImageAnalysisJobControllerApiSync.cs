using System.Collections.Generic;
using ElnoNo.Client;
using ElnoNo.Model;

namespace ElnoNo.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// Provided interface which allows mocking
    /// </summary>
    public interface IImageAnalysisJobControllerApiSync : IApiAccessor
    {
        #region Synchronous Operations
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>AnalysisJob</returns>
        AnalysisJob ImageAnalysisJobControllerCreate (string id, AnalysisJobOptionalImageGuidExcludingGuid analysisJobOptionalImageGuidExcludingGuid = default);

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of AnalysisJob</returns>
        ApiResponse<AnalysisJob> ImageAnalysisJobControllerCreateWithHttpInfo (string id, AnalysisJobOptionalImageGuidExcludingGuid analysisJobOptionalImageGuidExcludingGuid = default);
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>LoopbackCount</returns>
        LoopbackCount ImageAnalysisJobControllerDelete (string id, Dictionary<string, object> where = default);

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of LoopbackCount</returns>
        ApiResponse<LoopbackCount> ImageAnalysisJobControllerDeleteWithHttpInfo (string id, Dictionary<string, object> where = default);
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>List<AnalysisJob></returns>
        List<AnalysisJob> ImageAnalysisJobControllerFind (string id, Dictionary<string, object> filter = default);

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of List<AnalysisJob></returns>
        ApiResponse<List<AnalysisJob>> ImageAnalysisJobControllerFindWithHttpInfo (string id, Dictionary<string, object> filter = default);
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>LoopbackCount</returns>
        LoopbackCount ImageAnalysisJobControllerPatch (string id, Dictionary<string, object> where = default, AnalysisJobPartial analysisJobPartial = default);

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of LoopbackCount</returns>
        ApiResponse<LoopbackCount> ImageAnalysisJobControllerPatchWithHttpInfo (string id, Dictionary<string, object> where = default, AnalysisJobPartial analysisJobPartial = default);
        #endregion Synchronous Operations
    }
}
