using System;
using System.Collections.Generic;
using ElnoNo.Client;
using ElnoNo.Model;

namespace ElnoNo.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public interface IWorkflowRunControllerApiSync : IApiAccessor
    {
        #region Synchronous Operations
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where"> (optional)</param>
        /// <returns>LoopbackCount</returns>
        LoopbackCount WorkflowRunControllerCount(Dictionary<string, Object>? where = null);

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where"> (optional)</param>
        /// <returns>ApiResponse of LoopbackCount</returns>
        ApiResponse<LoopbackCount> WorkflowRunControllerCountWithHttpInfo(Dictionary<string, Object>? where = null);
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="newWorkflowRunObj"> (optional)</param>
        /// <returns>WorkflowRun</returns>
        WorkflowRun WorkflowRunControllerCreate(NewWorkflowRunObj? newWorkflowRunObj = null);

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="newWorkflowRunObj"> (optional)</param>
        /// <returns>ApiResponse of WorkflowRun</returns>
        ApiResponse<WorkflowRun> WorkflowRunControllerCreateWithHttpInfo(NewWorkflowRunObj? newWorkflowRunObj = null);
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid"></param>
        void WorkflowRunControllerDeleteById(string guid);

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid"></param>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> WorkflowRunControllerDeleteByIdWithHttpInfo(string guid);
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter"> (optional)</param>
        /// <returns>List&lt;WorkflowRunWithRelations&gt;</returns>
        List<WorkflowRunWithRelations> WorkflowRunControllerFind(WorkflowRunFilter1? filter = null);

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter"> (optional)</param>
        /// <returns>ApiResponse of List&lt;WorkflowRunWithRelations&gt;</returns>
        ApiResponse<List<WorkflowRunWithRelations>> WorkflowRunControllerFindWithHttpInfo(WorkflowRunFilter1? filter = null);
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid"></param>
        /// <param name="filter"> (optional)</param>
        /// <returns>WorkflowRunWithRelations</returns>
        WorkflowRunWithRelations WorkflowRunControllerFindById(string guid, WorkflowRunFilter? filter = null);

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid"></param>
        /// <param name="filter"> (optional)</param>
        /// <returns>ApiResponse of WorkflowRunWithRelations</returns>
        ApiResponse<WorkflowRunWithRelations> WorkflowRunControllerFindByIdWithHttpInfo(string guid, WorkflowRunFilter? filter = null);
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid"></param>
        /// <returns>List&lt;Workflow&gt;</returns>
        List<Workflow> WorkflowRunControllerGetWorkflow(string guid);

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid"></param>
        /// <returns>ApiResponse of List&lt;Workflow&gt;</returns>
        ApiResponse<List<Workflow>> WorkflowRunControllerGetWorkflowWithHttpInfo(string guid);
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guids"> (optional)</param>
        void WorkflowRunControllerMultiDownloadResultsAsCSV(List<string>? guids = null);

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guids"> (optional)</param>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> WorkflowRunControllerMultiDownloadResultsAsCSVWithHttpInfo(List<string>? guids = null);
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guids"> (optional)</param>
        void WorkflowRunControllerMultiDownloadResultsAsZip(List<string>? guids = null);

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guids"> (optional)</param>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> WorkflowRunControllerMultiDownloadResultsAsZipWithHttpInfo(List<string>? guids = null);
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid"></param>
        /// <param name="workflowRun"> (optional)</param>
        void WorkflowRunControllerReplaceById(string guid, WorkflowRun? workflowRun = null);

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid"></param>
        /// <param name="workflowRun"> (optional)</param>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> WorkflowRunControllerReplaceByIdWithHttpInfo(string guid, WorkflowRun? workflowRun = null);
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where"> (optional)</param>
        /// <param name="workflowRunPartial"> (optional)</param>
        /// <returns>LoopbackCount</returns>
        LoopbackCount WorkflowRunControllerUpdateAll(Dictionary<string, Object>? where = null, WorkflowRunPartial? workflowRunPartial = null);

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where"> (optional)</param>
        /// <param name="workflowRunPartial"> (optional)</param>
        /// <returns>ApiResponse of LoopbackCount</returns>
        ApiResponse<LoopbackCount> WorkflowRunControllerUpdateAllWithHttpInfo(Dictionary<string, Object>? where = null, WorkflowRunPartial? workflowRunPartial = null);
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid"></param>
        /// <param name="workflowRunPartial"> (optional)</param>
        void WorkflowRunControllerUpdateById(string guid, WorkflowRunPartial? workflowRunPartial = null);

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid"></param>
        /// <param name="workflowRunPartial"> (optional)</param>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> WorkflowRunControllerUpdateByIdWithHttpInfo(string guid, WorkflowRunPartial? workflowRunPartial = null);
        #endregion Synchronous Operations
    }
}
