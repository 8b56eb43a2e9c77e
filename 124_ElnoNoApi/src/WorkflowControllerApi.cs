/*
 * Declares the client contract for workflow operations as a synchronous interface and an
 * asynchronous one with the same methods. Each operation has a plain form that returns the model
 * and a WithHttpInfo form that returns it inside ApiResponse. The async forms add a trailing
 * CancellationToken and wrap results in Task. Create takes a NewWorkflow and returns a
 * WorkflowWithRelations, the same type the find calls return, rather than a bare Workflow. Both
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
    
    public interface IWorkflowControllerApiSync : IApiAccessor
    {

        /// <returns>LoopbackCount</returns>
        LoopbackCount WorkflowControllerCount (Dictionary<String, Object> where = null);

        /// <returns>ApiResponse of LoopbackCount</returns>
        ApiResponse<LoopbackCount> WorkflowControllerCountWithHttpInfo (Dictionary<String, Object> where = null);

        /// <returns>WorkflowWithRelations</returns>
        WorkflowWithRelations WorkflowControllerCreate (NewWorkflow newWorkflow = null);

        /// <returns>ApiResponse of WorkflowWithRelations</returns>
        ApiResponse<WorkflowWithRelations> WorkflowControllerCreateWithHttpInfo (NewWorkflow newWorkflow = null);

        /// <summary>
        /// DeleteById takes only the string guid and returns nothing, and the WithHttpInfo form
        /// returns ApiResponse&lt;Object&gt;. Find below takes WorkflowFilter1 while FindById takes
        /// WorkflowFilter. The two types are distinct, so one cannot be passed where the other is
        /// declared.
        /// </summary>
        void WorkflowControllerDeleteById (string guid);

        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> WorkflowControllerDeleteByIdWithHttpInfo (string guid);

        /// <returns>List<WorkflowWithRelations></returns>
        List<WorkflowWithRelations> WorkflowControllerFind (WorkflowFilter1 filter = null);

        /// <returns>ApiResponse of List<WorkflowWithRelations></returns>
        ApiResponse<List<WorkflowWithRelations>> WorkflowControllerFindWithHttpInfo (WorkflowFilter1 filter = null);

        /// <returns>WorkflowWithRelations</returns>
        WorkflowWithRelations WorkflowControllerFindById (string guid, WorkflowFilter filter = null);

        /// <returns>ApiResponse of WorkflowWithRelations</returns>
        ApiResponse<WorkflowWithRelations> WorkflowControllerFindByIdWithHttpInfo (string guid, WorkflowFilter filter = null);

        /// <summary>
        /// ReplaceById takes a full Workflow, whereas UpdateById takes a WorkflowPartial. Note that
        /// Workflow is neither the Create input nor the Create output type. The body defaults to
        /// null in both methods, so a guid-only call compiles.
        /// </summary>
        void WorkflowControllerReplaceById (string guid, Workflow workflow = null);

        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> WorkflowControllerReplaceByIdWithHttpInfo (string guid, Workflow workflow = null);

        /// <returns>LoopbackCount</returns>
        LoopbackCount WorkflowControllerUpdateAll (Dictionary<String, Object> where = null, WorkflowPartial workflowPartial = null);

        /// <returns>ApiResponse of LoopbackCount</returns>
        ApiResponse<LoopbackCount> WorkflowControllerUpdateAllWithHttpInfo (Dictionary<String, Object> where = null, WorkflowPartial workflowPartial = null);

        /// <summary>
        /// UpdateById returns nothing. UpdateAll above takes an optional where dictionary with a
        /// WorkflowPartial and returns a LoopbackCount, matching Count's result type.
        /// </summary>
        void WorkflowControllerUpdateById (string guid, WorkflowPartial workflowPartial = null);

        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> WorkflowControllerUpdateByIdWithHttpInfo (string guid, WorkflowPartial workflowPartial = null);
        
    }
  
    /// <summary>
    /// These are the async counterparts of every synchronous workflow method, with identical
    /// parameters and defaults plus a final CancellationToken that defaults to
    /// default(CancellationToken), which never cancels. Void operations become Task, and their
    /// WithHttpInfo forms become Task&lt;ApiResponse&lt;Object&gt;&gt;. Value-returning ones become
    /// Task&lt;T&gt; and Task&lt;ApiResponse&lt;T&gt;&gt;. Because the token follows other optional
    /// parameters, pass it by name when skipping them, as in
    /// WorkflowControllerCountAsync(cancellationToken: ct).
    /// </summary>
    public interface IWorkflowControllerApiAsync : IApiAccessor
    {
        
        /// <returns>Task of LoopbackCount</returns>
        System.Threading.Tasks.Task<LoopbackCount> WorkflowControllerCountAsync (Dictionary<String, Object> where = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <returns>Task of ApiResponse (LoopbackCount)</returns>
        System.Threading.Tasks.Task<ApiResponse<LoopbackCount>> WorkflowControllerCountWithHttpInfoAsync (Dictionary<String, Object> where = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <returns>Task of WorkflowWithRelations</returns>
        System.Threading.Tasks.Task<WorkflowWithRelations> WorkflowControllerCreateAsync (NewWorkflow newWorkflow = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <returns>Task of ApiResponse (WorkflowWithRelations)</returns>
        System.Threading.Tasks.Task<ApiResponse<WorkflowWithRelations>> WorkflowControllerCreateWithHttpInfoAsync (NewWorkflow newWorkflow = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task WorkflowControllerDeleteByIdAsync (string guid, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> WorkflowControllerDeleteByIdWithHttpInfoAsync (string guid, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <returns>Task of List<WorkflowWithRelations></returns>
        System.Threading.Tasks.Task<List<WorkflowWithRelations>> WorkflowControllerFindAsync (WorkflowFilter1 filter = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <returns>Task of ApiResponse (List<WorkflowWithRelations>)</returns>
        System.Threading.Tasks.Task<ApiResponse<List<WorkflowWithRelations>>> WorkflowControllerFindWithHttpInfoAsync (WorkflowFilter1 filter = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <returns>Task of WorkflowWithRelations</returns>
        System.Threading.Tasks.Task<WorkflowWithRelations> WorkflowControllerFindByIdAsync (string guid, WorkflowFilter filter = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <returns>Task of ApiResponse (WorkflowWithRelations)</returns>
        System.Threading.Tasks.Task<ApiResponse<WorkflowWithRelations>> WorkflowControllerFindByIdWithHttpInfoAsync (string guid, WorkflowFilter filter = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task WorkflowControllerReplaceByIdAsync (string guid, Workflow workflow = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> WorkflowControllerReplaceByIdWithHttpInfoAsync (string guid, Workflow workflow = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <returns>Task of LoopbackCount</returns>
        System.Threading.Tasks.Task<LoopbackCount> WorkflowControllerUpdateAllAsync (Dictionary<String, Object> where = null, WorkflowPartial workflowPartial = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <returns>Task of ApiResponse (LoopbackCount)</returns>
        System.Threading.Tasks.Task<ApiResponse<LoopbackCount>> WorkflowControllerUpdateAllWithHttpInfoAsync (Dictionary<String, Object> where = null, WorkflowPartial workflowPartial = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task WorkflowControllerUpdateByIdAsync (string guid, WorkflowPartial workflowPartial = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> WorkflowControllerUpdateByIdWithHttpInfoAsync (string guid, WorkflowPartial workflowPartial = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        
    }
  
}
