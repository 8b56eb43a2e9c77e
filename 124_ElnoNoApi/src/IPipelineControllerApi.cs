using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using RestSharp;
using ElnoNo.Client;
using ElnoNo.Model;

namespace ElnoNo.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public interface IPipelineControllerApiSync : IApiAccessor
    {
        #region Synchronous Operations
        /// <summary>
        /// Count number of Pipeline model instances according to the given filter
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances</param>
        /// <returns>LoopbackCount</returns>
        LoopbackCount PipelineControllerCount(Dictionary<string, object> where = null);

        /// <summary>
        /// Count number of Pipeline model instances according to the given filter
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances</param>
        /// <returns>ApiResponse of LoopbackCount</returns>
        ApiResponse<LoopbackCount> PipelineControllerCountWithHttpInfo(Dictionary<string, object> where = null);
        /// <summary>
        /// Create a new instance of the model and persist it into the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Pipeline</returns>
        Pipeline PipelineControllerCreate();

        /// <summary>
        /// Create a new instance of the model and persist it into the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of Pipeline</returns>
        ApiResponse<Pipeline> PipelineControllerCreateWithHttpInfo();
        /// <summary>
        /// Delete a model instance by guid from the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Pipeline id</param>
        /// <returns></returns>
        void PipelineControllerDeleteById(string guid);

        /// <summary>
        /// Delete a model instance by guid from the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Pipeline id</param>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> PipelineControllerDeleteByIdWithHttpInfo(string guid);
        /// <summary>
        /// Download a model instance by guid from the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Pipeline id</param>
        /// <returns></returns>
        void PipelineControllerDownload(string guid);

        /// <summary>
        /// Download a model instance by guid from the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Pipeline id</param>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> PipelineControllerDownloadWithHttpInfo(string guid);
        /// <summary>
        /// Get all the pipelines
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter">Filter object (optional)</param>
        /// <returns>List&lt;PipelineWithRelations&gt;</returns>
        List<PipelineWithRelations> PipelineControllerFind(PipelineFilter filter = null);

        /// <summary>
        /// Get all the pipelines
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter">Filter object (optional)</param>
        /// <returns>ApiResponse of List&lt;PipelineWithRelations&gt;</returns>
        ApiResponse<List<PipelineWithRelations>> PipelineControllerFindWithHttpInfo(PipelineFilter filter = null);
        /// <summary>
        /// Get a pipeline by guid
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Pipeline id</param>
        /// <param name="filter">Filter object (optional)</param>
        /// <returns>PipelineWithRelations</returns>
        PipelineWithRelations PipelineControllerFindById(string guid, PipelineFilter filter = null);

        /// <summary>
        /// Get a pipeline by guid
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Pipeline id</param>
        /// <param name="filter">Filter object (optional)</param>
        /// <returns>ApiResponse of PipelineWithRelations</returns>
        ApiResponse<PipelineWithRelations> PipelineControllerFindByIdWithHttpInfo(string guid, PipelineFilter filter = null);
        /// <summary>
        /// Get a pipeline model by guid
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Pipeline id</param>
        /// <returns>PipelineModel</returns>
        PipelineModel PipelineControllerFindModelForPipeline(string guid);

        /// <summary>
        /// Get a pipeline model by guid
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Pipeline id</param>
        /// <returns>ApiResponse of PipelineModel</returns>
        ApiResponse<PipelineModel> PipelineControllerFindModelForPipelineWithHttpInfo(string guid);
        /// <summary>
        /// Replace a Pipeline instance and persist it into the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid"></param>
        /// <param name="pipeline">Pipeline replacement data (optional)</param>
        /// <returns></returns>
        void PipelineControllerReplaceById(string guid, Pipeline pipeline = null);

        /// <summary>
        /// Replace a Pipeline instance and persist it into the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid"></param>
        /// <param name="pipeline">Pipeline replacement data (optional)</param>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> PipelineControllerReplaceByIdWithHttpInfo(string guid, Pipeline pipeline = null);
        /// <summary>
        /// Update instances of the model matched by {{where}} from the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances</param>
        /// <param name="pipelinePartial"> (optional)</param>
        /// <returns>LoopbackCount</returns>
        LoopbackCount PipelineControllerUpdateAll(Dictionary<string, object> where = null, PipelinePartial pipelinePartial = null);

        /// <summary>
        /// Update instances of the model matched by {{where}} from the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances</param>
        /// <param name="pipelinePartial"> (optional)</param>
        /// <returns>ApiResponse of LoopbackCount</returns>
        ApiResponse<LoopbackCount> PipelineControllerUpdateAllWithHttpInfo(Dictionary<string, object> where = null, PipelinePartial pipelinePartial = null);
        /// <summary>
        /// Patch attributes for a model instance and persist it into the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid"></param>
        /// <param name="pipelinePartial"> (optional)</param>
        /// <returns></returns>
        void PipelineControllerUpdateById(string guid, PipelinePartial pipelinePartial = null);

        /// <summary>
        /// Patch attributes for a model instance and persist it into the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid"></param>
        /// <param name="pipelinePartial"> (optional)</param>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> PipelineControllerUpdateByIdWithHttpInfo(string guid, PipelinePartial pipelinePartial = null);
        #endregion Synchronous Operations
    }

    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public interface IPipelineControllerApiAsync : IApiAccessor
    {
        #region Asynchronous Operations
        /// <summary>
        /// Count number of Pipeline model instances according to the given filter
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of LoopbackCount</returns>
        System.Threading.Tasks.Task<LoopbackCount> PipelineControllerCountAsync(Dictionary<string, object> where = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Count number of Pipeline model instances according to the given filter
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (LoopbackCount)</returns>
        System.Threading.Tasks.Task<ApiResponse<LoopbackCount>> PipelineControllerCountWithHttpInfoAsync(Dictionary<string, object> where = null, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Create a new instance of the model and persist it into the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of Pipeline</returns>
        System.Threading.Tasks.Task<Pipeline> PipelineControllerCreateAsync(CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Create a new instance of the model and persist it into the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (Pipeline)</returns>
        System.Threading.Tasks.Task<ApiResponse<Pipeline>> PipelineControllerCreateWithHttpInfoAsync(CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Delete a model instance by guid from the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Pipeline id</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task PipelineControllerDeleteByIdAsync(string guid, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Delete a model instance by guid from the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Pipeline id</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> PipelineControllerDeleteByIdWithHttpInfoAsync(string guid, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Download a model instance by guid from the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Pipeline id</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task PipelineControllerDownloadAsync(string guid, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Download a model instance by guid from the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Pipeline id</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> PipelineControllerDownloadWithHttpInfoAsync(string guid, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Get all the pipelines
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter">Filter object (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of List&lt;PipelineWithRelations&gt;</returns>
        System.Threading.Tasks.Task<List<PipelineWithRelations>> PipelineControllerFindAsync(PipelineFilter filter = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Get all the pipelines
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter">Filter object (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (List&lt;PipelineWithRelations&gt;)</returns>
        System.Threading.Tasks.Task<ApiResponse<List<PipelineWithRelations>>> PipelineControllerFindWithHttpInfoAsync(PipelineFilter filter = null, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Get a pipeline by guid
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Pipeline id</param>
        /// <param name="filter">Filter object (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of PipelineWithRelations</returns>
        System.Threading.Tasks.Task<PipelineWithRelations> PipelineControllerFindByIdAsync(string guid, PipelineFilter filter = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Get a pipeline by guid
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Pipeline id</param>
        /// <param name="filter">Filter object (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (PipelineWithRelations)</returns>
        System.Threading.Tasks.Task<ApiResponse<PipelineWithRelations>> PipelineControllerFindByIdWithHttpInfoAsync(string guid, PipelineFilter filter = null, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Get a pipeline model by guid
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Pipeline id</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of PipelineModel</returns>
        System.Threading.Tasks.Task<PipelineModel> PipelineControllerFindModelForPipelineAsync(string guid, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Get a pipeline model by guid
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Pipeline id</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (PipelineModel)</returns>
        System.Threading.Tasks.Task<ApiResponse<PipelineModel>> PipelineControllerFindModelForPipelineWithHttpInfoAsync(string guid, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Replace a Pipeline instance and persist it into the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid"></param>
        /// <param name="pipeline">Pipeline replacement data (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task PipelineControllerReplaceByIdAsync(string guid, Pipeline pipeline = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Replace a Pipeline instance and persist it into the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid"></param>
        /// <param name="pipeline">Pipeline replacement data (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> PipelineControllerReplaceByIdWithHttpInfoAsync(string guid, Pipeline pipeline = null, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Update instances of the model matched by {{where}} from the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances</param>
        /// <param name="pipelinePartial"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of LoopbackCount</returns>
        System.Threading.Tasks.Task<LoopbackCount> PipelineControllerUpdateAllAsync(Dictionary<string, object> where = null, PipelinePartial pipelinePartial = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Update instances of the model matched by {{where}} from the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances</param>
        /// <param name="pipelinePartial"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (LoopbackCount)</returns>
        System.Threading.Tasks.Task<ApiResponse<LoopbackCount>> PipelineControllerUpdateAllWithHttpInfoAsync(Dictionary<string, object> where = null, PipelinePartial pipelinePartial = null, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Patch attributes for a model instance and persist it into the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid"></param>
        /// <param name="pipelinePartial"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task PipelineControllerUpdateByIdAsync(string guid, PipelinePartial pipelinePartial = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Patch attributes for a model instance and persist it into the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid"></param>
        /// <param name="pipelinePartial"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> PipelineControllerUpdateByIdWithHttpInfoAsync(string guid, PipelinePartial pipelinePartial = null, CancellationToken cancellationToken = default(CancellationToken));
        #endregion Asynchronous Operations
    }
}
