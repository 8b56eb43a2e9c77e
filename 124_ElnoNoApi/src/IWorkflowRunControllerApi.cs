/*
 * Declares the client contract for workflow run operations as a synchronous interface and an
 * asynchronous one with a matching set of methods. Every sync method has an async counterpart with
 * the same parameters and defaults plus a trailing CancellationToken. Each operation again comes
 * as a plain call that returns the model and a WithHttpInfo call that returns it inside
 * ApiResponse. Besides count, create, find, replace, update and delete, the contract can list the
 * workflows tied to one run and request CSV or zip downloads for several runs in one call. Both
 * interfaces extend IApiAccessor.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Headers;
using RestSharp;
using ElnoNo.Client;
using ElnoNo.Model;

namespace ElnoNo.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    
    public interface IWorkflowRunControllerApiSync : IApiAccessor
    {

        /// <returns>LoopbackCount</returns>
        LoopbackCount WorkflowRunControllerCount (Dictionary<String, Object> where = null);

        /// <returns>ApiResponse of LoopbackCount</returns>
        ApiResponse<LoopbackCount> WorkflowRunControllerCountWithHttpInfo (Dictionary<String, Object> where = null);

        /// <returns>WorkflowRun</returns>
        WorkflowRun WorkflowRunControllerCreate (NewWorkflowRunObj newWorkflowRunObj = null);

        /// <returns>ApiResponse of WorkflowRun</returns>
        ApiResponse<WorkflowRun> WorkflowRunControllerCreateWithHttpInfo (NewWorkflowRunObj newWorkflowRunObj = null);

        /// <summary>
        /// DeleteById requires the guid as a string, so its format is not checked by the type
        /// system. The plain form returns nothing, and the WithHttpInfo form returns
        /// ApiResponse&lt;Object&gt;. Find below takes WorkflowRunFilter1 while FindById takes
        /// WorkflowRunFilter. These are two distinct types, so a filter built for one cannot be
        /// passed to the other without conversion.
        /// </summary>
        void WorkflowRunControllerDeleteById (string guid);

        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> WorkflowRunControllerDeleteByIdWithHttpInfo (string guid);

        /// <returns>List<WorkflowRunWithRelations></returns>
        List<WorkflowRunWithRelations> WorkflowRunControllerFind (WorkflowRunFilter1 filter = null);

        /// <returns>ApiResponse of List<WorkflowRunWithRelations></returns>
        ApiResponse<List<WorkflowRunWithRelations>> WorkflowRunControllerFindWithHttpInfo (WorkflowRunFilter1 filter = null);

        /// <returns>WorkflowRunWithRelations</returns>
        WorkflowRunWithRelations WorkflowRunControllerFindById (string guid, WorkflowRunFilter filter = null);

        /// <returns>ApiResponse of WorkflowRunWithRelations</returns>
        ApiResponse<WorkflowRunWithRelations> WorkflowRunControllerFindByIdWithHttpInfo (string guid, WorkflowRunFilter filter = null);

        /// <returns>List<Workflow></returns>
        List<Workflow> WorkflowRunControllerGetWorkflow (string guid);

        /// <returns>ApiResponse of List<Workflow></returns>
        ApiResponse<List<Workflow>> WorkflowRunControllerGetWorkflowWithHttpInfo (string guid);

        /// <summary>
        /// MultiDownloadResultsAsCSV takes an optional list of run guids, and the default lets it
        /// be null. The plain form returns nothing, so the only result a caller can inspect through
        /// this interface comes from the WithHttpInfo partner, typed ApiResponse&lt;Object&gt;.
        /// </summary>
        void WorkflowRunControllerMultiDownloadResultsAsCSV (List<string> guids = null);

        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> WorkflowRunControllerMultiDownloadResultsAsCSVWithHttpInfo (List<string> guids = null);

        /// <summary>
        /// The zip variant has the same shape as the CSV one. It takes an optional guid list,
        /// returns nothing in the plain form and returns ApiResponse&lt;Object&gt; in the
        /// WithHttpInfo form.
        /// </summary>
        void WorkflowRunControllerMultiDownloadResultsAsZip (List<string> guids = null);

        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> WorkflowRunControllerMultiDownloadResultsAsZipWithHttpInfo (List<string> guids = null);

        /// <summary>
        /// ReplaceById takes a full WorkflowRun, the same type that Create returns, while
        /// UpdateById takes a WorkflowRunPartial. The model parameter defaults to null in both, so
        /// a guid-only call compiles.
        /// </summary>
        void WorkflowRunControllerReplaceById (string guid, WorkflowRun workflowRun = null);

        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> WorkflowRunControllerReplaceByIdWithHttpInfo (string guid, WorkflowRun workflowRun = null);

        /// <returns>LoopbackCount</returns>
        LoopbackCount WorkflowRunControllerUpdateAll (Dictionary<String, Object> where = null, WorkflowRunPartial workflowRunPartial = null);

        /// <returns>ApiResponse of LoopbackCount</returns>
        ApiResponse<LoopbackCount> WorkflowRunControllerUpdateAllWithHttpInfo (Dictionary<String, Object> where = null, WorkflowRunPartial workflowRunPartial = null);

        /// <summary>
        /// UpdateById returns nothing. UpdateAll above takes an optional where dictionary alongside
        /// the WorkflowRunPartial and returns a LoopbackCount, the type Count also returns.
        /// </summary>
        void WorkflowRunControllerUpdateById (string guid, WorkflowRunPartial workflowRunPartial = null);

        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> WorkflowRunControllerUpdateByIdWithHttpInfo (string guid, WorkflowRunPartial workflowRunPartial = null);
        
    }
  
    /// <summary>
    /// The asynchronous contract mirrors the synchronous one method for method. Names gain an Async
    /// suffix, and each method takes a final CancellationToken that defaults to
    /// default(CancellationToken), which never signals cancellation. Results are wrapped in Task or
    /// Task&lt;T&gt;, and operations that return nothing synchronously return a plain Task here.
    /// Their WithHttpInfo forms return Task&lt;ApiResponse&lt;Object&gt;&gt;. Because the token is
    /// optional and last, existing calls compile without it, but a caller who wants to abandon a
    /// request must pass one. An example is
    /// WorkflowRunControllerMultiDownloadResultsAsZipAsync(guids, ct).
    /// </summary>
    public interface IWorkflowRunControllerApiAsync : IApiAccessor
    {
        
        /// <returns>Task of LoopbackCount</returns>
        System.Threading.Tasks.Task<LoopbackCount> WorkflowRunControllerCountAsync (Dictionary<String, Object> where = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <returns>Task of ApiResponse (LoopbackCount)</returns>
        System.Threading.Tasks.Task<ApiResponse<LoopbackCount>> WorkflowRunControllerCountWithHttpInfoAsync (Dictionary<String, Object> where = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <returns>Task of WorkflowRun</returns>
        System.Threading.Tasks.Task<WorkflowRun> WorkflowRunControllerCreateAsync (NewWorkflowRunObj newWorkflowRunObj = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <returns>Task of ApiResponse (WorkflowRun)</returns>
        System.Threading.Tasks.Task<ApiResponse<WorkflowRun>> WorkflowRunControllerCreateWithHttpInfoAsync (NewWorkflowRunObj newWorkflowRunObj = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task WorkflowRunControllerDeleteByIdAsync (string guid, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> WorkflowRunControllerDeleteByIdWithHttpInfoAsync (string guid, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <returns>Task of List<WorkflowRunWithRelations></returns>
        System.Threading.Tasks.Task<List<WorkflowRunWithRelations>> WorkflowRunControllerFindAsync (WorkflowRunFilter1 filter = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <returns>Task of ApiResponse (List<WorkflowRunWithRelations>)</returns>
        System.Threading.Tasks.Task<ApiResponse<List<WorkflowRunWithRelations>>> WorkflowRunControllerFindWithHttpInfoAsync (WorkflowRunFilter1 filter = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <returns>Task of WorkflowRunWithRelations</returns>
        System.Threading.Tasks.Task<WorkflowRunWithRelations> WorkflowRunControllerFindByIdAsync (string guid, WorkflowRunFilter filter = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <returns>Task of ApiResponse (WorkflowRunWithRelations)</returns>
        System.Threading.Tasks.Task<ApiResponse<WorkflowRunWithRelations>> WorkflowRunControllerFindByIdWithHttpInfoAsync (string guid, WorkflowRunFilter filter = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <returns>Task of List<Workflow></returns>
        System.Threading.Tasks.Task<List<Workflow>> WorkflowRunControllerGetWorkflowAsync (string guid, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <returns>Task of ApiResponse (List<Workflow>)</returns>
        System.Threading.Tasks.Task<ApiResponse<List<Workflow>>> WorkflowRunControllerGetWorkflowWithHttpInfoAsync (string guid, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task WorkflowRunControllerMultiDownloadResultsAsCSVAsync (List<string> guids = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> WorkflowRunControllerMultiDownloadResultsAsCSVWithHttpInfoAsync (List<string> guids = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task WorkflowRunControllerMultiDownloadResultsAsZipAsync (List<string> guids = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> WorkflowRunControllerMultiDownloadResultsAsZipWithHttpInfoAsync (List<string> guids = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task WorkflowRunControllerReplaceByIdAsync (string guid, WorkflowRun workflowRun = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> WorkflowRunControllerReplaceByIdWithHttpInfoAsync (string guid, WorkflowRun workflowRun = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <returns>Task of LoopbackCount</returns>
        System.Threading.Tasks.Task<LoopbackCount> WorkflowRunControllerUpdateAllAsync (Dictionary<String, Object> where = null, WorkflowRunPartial workflowRunPartial = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <returns>Task of ApiResponse (LoopbackCount)</returns>
        System.Threading.Tasks.Task<ApiResponse<LoopbackCount>> WorkflowRunControllerUpdateAllWithHttpInfoAsync (Dictionary<String, Object> where = null, WorkflowRunPartial workflowRunPartial = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task WorkflowRunControllerUpdateByIdAsync (string guid, WorkflowRunPartial workflowRunPartial = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> WorkflowRunControllerUpdateByIdWithHttpInfoAsync (string guid, WorkflowRunPartial workflowRunPartial = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        
    }
  
}
