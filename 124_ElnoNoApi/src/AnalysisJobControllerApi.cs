using System;
using System.Collections.Generic;
using System.Net.Mime;
using RestSharp;
using ElnoNo.Client;
using ElnoNo.Model;

namespace ElnoNo.Api
{
    /// <summary>
    ///  Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public interface IAnalysisJobControllerApiAsync : IApiAccessor
    {
        /// <summary>
        /// Count instances of the model matched by where from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of LoopbackCount</returns>
        System.Threading.Tasks.Task<LoopbackCount> AnalysisJobControllerCountAsync(Dictionary<string, object> where = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <summary>
        /// Count instances of the model matched by where from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (LoopbackCount)</returns>
        System.Threading.Tasks.Task<ApiResponse<LoopbackCount>> AnalysisJobControllerCountWithHttpInfoAsync(Dictionary<string, object> where = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        /// <summary>
        /// Create a new instance of the model and persist it into the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="newAnalysisJob">Model instance data (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of AnalysisJob</returns>
        System.Threading.Tasks.Task<AnalysisJob> AnalysisJobControllerCreateAsync(NewAnalysisJob newAnalysisJob = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <summary>
        /// Create a new instance of the model and persist it into the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="newAnalysisJob">Model instance data (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (AnalysisJob)</returns>
        System.Threading.Tasks.Task<ApiResponse<AnalysisJob>> AnalysisJobControllerCreateWithHttpInfoAsync(NewAnalysisJob newAnalysisJob = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        /// <summary>
        /// Delete a model instance by {{id}} from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task AnalysisJobControllerDeleteByIdAsync(string guid, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <summary>
        /// Delete a model instance by {{id}} from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> AnalysisJobControllerDeleteByIdWithHttpInfoAsync(string guid, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task AnalysisJobControllerDownloadPipelineAsync(string guid, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> AnalysisJobControllerDownloadPipelineWithHttpInfoAsync(string guid, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task AnalysisJobControllerDownloadResultAsync(string guid, string opid, string name, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> AnalysisJobControllerDownloadResultWithHttpInfoAsync(string guid, string opid, string name, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task AnalysisJobControllerDownloadResultAsZipAsync(string guid, string opid, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> AnalysisJobControllerDownloadResultAsZipWithHttpInfoAsync(string guid, string opid, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guids"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task AnalysisJobControllerDownloadResultsAsZipAsync(List<string> guids = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guids"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> AnalysisJobControllerDownloadResultsAsZipWithHttpInfoAsync(List<string> guids = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        /// <summary>
        /// Find all instances of the model matched by filter from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter">Filter defining fields, where, include, order, offset, and limit - must be a JSON-encoded string ({\&quot;something\&quot;:\&quot;value\&quot;}) (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of List&lt;AnalysisJobWithRelations&gt;</returns>
        System.Threading.Tasks.Task<List<AnalysisJobWithRelations>> AnalysisJobControllerFindAsync(AnalysisJobFilter1 filter = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <summary>
        /// Find all instances of the model matched by filter from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter">Filter defining fields, where, include, order, offset, and limit - must be a JSON-encoded string ({\&quot;something\&quot;:\&quot;value\&quot;}) (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (List&lt;AnalysisJobWithRelations&gt;)</returns>
        System.Threading.Tasks.Task<ApiResponse<List<AnalysisJobWithRelations>>> AnalysisJobControllerFindWithHttpInfoAsync(AnalysisJobFilter1 filter = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        /// <summary>
        /// Find a model instance by {{id}} from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter">Filter defining fields and include - must be a JSON-encoded string ({\&quot;something\&quot;:\&quot;value\&quot;}) (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of AnalysisJob</returns>
        System.Threading.Tasks.Task<AnalysisJob> AnalysisJobControllerFindByIdAsync(string guid, AnalysisJobFilter filter = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <summary>
        /// Find a model instance by {{id}} from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter">Filter defining fields and include - must be a JSON-encoded string ({\&quot;something\&quot;:\&quot;value\&quot;}) (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (AnalysisJob)</returns>
        System.Threading.Tasks.Task<ApiResponse<AnalysisJob>> AnalysisJobControllerFindByIdWithHttpInfoAsync(string guid, AnalysisJobFilter filter = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of List&lt;V4DObjectStyle&gt;</returns>
        System.Threading.Tasks.Task<List<V4DObjectStyle>> AnalysisJobControllerGetAnalysisJobObjectStylesAsync(string guid, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (List&lt;V4DObjectStyle&gt;)</returns>
        System.Threading.Tasks.Task<ApiResponse<List<V4DObjectStyle>>> AnalysisJobControllerGetAnalysisJobObjectStylesWithHttpInfoAsync(string guid, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of List&lt;V4DObjectTag&gt;</returns>
        System.Threading.Tasks.Task<List<V4DObjectTag>> AnalysisJobControllerGetAnalysisJobObjectTagsAsync(string guid, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (List&lt;V4DObjectTag&gt;)</returns>
        System.Threading.Tasks.Task<ApiResponse<List<V4DObjectTag>>> AnalysisJobControllerGetAnalysisJobObjectTagsWithHttpInfoAsync(string guid, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task AnalysisJobControllerGetAnalysisJobObjectsAsync(string guid, V4DObjectModelFilter filter = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> AnalysisJobControllerGetAnalysisJobObjectsWithHttpInfoAsync(string guid, V4DObjectModelFilter filter = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of AnalysisJob</returns>
        System.Threading.Tasks.Task<AnalysisJob> AnalysisJobControllerRedoAsync(string guid, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (AnalysisJob)</returns>
        System.Threading.Tasks.Task<ApiResponse<AnalysisJob>> AnalysisJobControllerRedoWithHttpInfoAsync(string guid, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        /// <summary>
        /// Replace attributes for a model instance and persist it into the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="analysisJob">An object of replacement data (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task AnalysisJobControllerReplaceByIdAsync(string guid, AnalysisJob analysisJob = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <summary>
        /// Replace attributes for a model instance and persist it into the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="analysisJob">An object of replacement data (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> AnalysisJobControllerReplaceByIdWithHttpInfoAsync(string guid, AnalysisJob analysisJob = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task AnalysisJobControllerResultObjectsAsDownloadAsync(string guid, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> AnalysisJobControllerResultObjectsAsDownloadWithHttpInfoAsync(string guid, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        /// <summary>
        /// Patch attributes for a model instance and persist it into the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="analysisJobPartial">An object of model property name/value pairs (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task AnalysisJobControllerUpdateByIdAsync(string guid, AnalysisJobPartial analysisJobPartial = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <summary>
        /// Patch attributes for a model instance and persist it into the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="analysisJobPartial">An object of model property name/value pairs (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> AnalysisJobControllerUpdateByIdWithHttpInfoAsync(string guid, AnalysisJobPartial analysisJobPartial = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
    }

    /// <summary>
    ///  Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public interface IAnalysisJobControllerApiSync : IApiAccessor
    {
        /// <summary>
        /// Count instances of the model matched by where from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <returns>LoopbackCount</returns>
        LoopbackCount AnalysisJobControllerCount(Dictionary<string, object> where = null);

        /// <summary>
        /// Count instances of the model matched by where from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <returns>ApiResponse of LoopbackCount</returns>
        ApiResponse<LoopbackCount> AnalysisJobControllerCountWithHttpInfo(Dictionary<string, object> where = null);
        /// <summary>
        /// Create a new instance of the model and persist it into the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="newAnalysisJob">Model instance data (optional)</param>
        /// <returns>AnalysisJob</returns>
        AnalysisJob AnalysisJobControllerCreate(NewAnalysisJob newAnalysisJob = null);

        /// <summary>
        /// Create a new instance of the model and persist it into the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="newAnalysisJob">Model instance data (optional)</param>
        /// <returns>ApiResponse of AnalysisJob</returns>
        ApiResponse<AnalysisJob> AnalysisJobControllerCreateWithHttpInfo(NewAnalysisJob newAnalysisJob = null);
        /// <summary>
        /// Delete a model instance by {{id}} from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        void AnalysisJobControllerDeleteById(string guid);

        /// <summary>
        /// Delete a model instance by {{id}} from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> AnalysisJobControllerDeleteByIdWithHttpInfo(string guid);
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        void AnalysisJobControllerDownloadPipeline(string guid);

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> AnalysisJobControllerDownloadPipelineWithHttpInfo(string guid);
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        void AnalysisJobControllerDownloadResult(string guid, string opid, string name);

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> AnalysisJobControllerDownloadResultWithHttpInfo(string guid, string opid, string name);
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        void AnalysisJobControllerDownloadResultAsZip(string guid, string opid);

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> AnalysisJobControllerDownloadResultAsZipWithHttpInfo(string guid, string opid);
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guids"> (optional)</param>
        void AnalysisJobControllerDownloadResultsAsZip(List<string> guids = null);

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guids"> (optional)</param>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> AnalysisJobControllerDownloadResultsAsZipWithHttpInfo(List<string> guids = null);
        /// <summary>
        /// Find all instances of the model matched by filter from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter">Filter defining fields, where, include, order, offset, and limit - must be a JSON-encoded string ({\&quot;something\&quot;:\&quot;value\&quot;}) (optional)</param>
        /// <returns>List&lt;AnalysisJobWithRelations&gt;</returns>
        List<AnalysisJobWithRelations> AnalysisJobControllerFind(AnalysisJobFilter1 filter = null);

        /// <summary>
        /// Find all instances of the model matched by filter from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter">Filter defining fields, where, include, order, offset, and limit - must be a JSON-encoded string ({\&quot;something\&quot;:\&quot;value\&quot;}) (optional)</param>
        /// <returns>ApiResponse of List&lt;AnalysisJobWithRelations&gt;</returns>
        ApiResponse<List<AnalysisJobWithRelations>> AnalysisJobControllerFindWithHttpInfo(AnalysisJobFilter1 filter = null);
        /// <summary>
        /// Find a model instance by {{id}} from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter">Filter defining fields and include - must be a JSON-encoded string ({\&quot;something\&quot;:\&quot;value\&quot;}) (optional)</param>
        /// <returns>AnalysisJob</returns>
        AnalysisJob AnalysisJobControllerFindById(string guid, AnalysisJobFilter filter = null);

        /// <summary>
        /// Find a model instance by {{id}} from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter">Filter defining fields and include - must be a JSON-encoded string ({\&quot;something\&quot;:\&quot;value\&quot;}) (optional)</param>
        /// <returns>ApiResponse of AnalysisJob</returns>
        ApiResponse<AnalysisJob> AnalysisJobControllerFindByIdWithHttpInfo(string guid, AnalysisJobFilter filter = null);
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>List&lt;V4DObjectStyle&gt;</returns>
        List<V4DObjectStyle> AnalysisJobControllerGetAnalysisJobObjectStyles(string guid);

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of List&lt;V4DObjectStyle&gt;</returns>
        ApiResponse<List<V4DObjectStyle>> AnalysisJobControllerGetAnalysisJobObjectStylesWithHttpInfo(string guid);
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>List&lt;V4DObjectTag&gt;</returns>
        List<V4DObjectTag> AnalysisJobControllerGetAnalysisJobObjectTags(string guid);

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of List&lt;V4DObjectTag&gt;</returns>
        ApiResponse<List<V4DObjectTag>> AnalysisJobControllerGetAnalysisJobObjectTagsWithHttpInfo(string guid);
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter"> (optional)</param>
        void AnalysisJobControllerGetAnalysisJobObjects(string guid, V4DObjectModelFilter filter = null);

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter"> (optional)</param>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> AnalysisJobControllerGetAnalysisJobObjectsWithHttpInfo(string guid, V4DObjectModelFilter filter = null);
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>AnalysisJob</returns>
        AnalysisJob AnalysisJobControllerRedo(string guid);

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of AnalysisJob</returns>
        ApiResponse<AnalysisJob> AnalysisJobControllerRedoWithHttpInfo(string guid);
        /// <summary>
        /// Replace attributes for a model instance and persist it into the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="analysisJob">An object of replacement data (optional)</param>
        void AnalysisJobControllerReplaceById(string guid, AnalysisJob analysisJob = null);

        /// <summary>
        /// Replace attributes for a model instance and persist it into the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="analysisJob">An object of replacement data (optional)</param>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> AnalysisJobControllerReplaceByIdWithHttpInfo(string guid, AnalysisJob analysisJob = null);
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        void AnalysisJobControllerResultObjectsAsDownload(string guid);

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> AnalysisJobControllerResultObjectsAsDownloadWithHttpInfo(string guid);
        /// <summary>
        /// Patch attributes for a model instance and persist it into the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="analysisJobPartial">An object of model property name/value pairs (optional)</param>
        void AnalysisJobControllerUpdateById(string guid, AnalysisJobPartial analysisJobPartial = null);

        /// <summary>
        /// Patch attributes for a model instance and persist it into the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="analysisJobPartial">An object of model property name/value pairs (optional)</param>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> AnalysisJobControllerUpdateByIdWithHttpInfo(string guid, AnalysisJobPartial analysisJobPartial = null);
    }
}
