/*
 * Declares the client contract for workflow image run queries. It offers a count, a general find
 * and a find scoped to one workflow, each in plain and WithHttpInfo form and in sync and async
 * variants. Unlike the other controllers here, this one only reads: it has no create, replace,
 * update or delete.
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
    
    public interface IWorkflowImageRunControllerApiSync : IApiAccessor
    {

        /// <returns>LoopbackCount</returns>
        LoopbackCount WorkflowImageRunControllerCount (string guid, Dictionary<String, Object> where = null);

        /// <returns>ApiResponse of LoopbackCount</returns>
        ApiResponse<LoopbackCount> WorkflowImageRunControllerCountWithHttpInfo (string guid, Dictionary<String, Object> where = null);

        /// <returns>List<WorkflowImageRunWithRelations></returns>
        List<WorkflowImageRunWithRelations> WorkflowImageRunControllerFind (WorkflowImageRunFilter filter = null);

        /// <returns>ApiResponse of List<WorkflowImageRunWithRelations></returns>
        ApiResponse<List<WorkflowImageRunWithRelations>> WorkflowImageRunControllerFindWithHttpInfo (WorkflowImageRunFilter filter = null);

        /// <returns>List<WorkflowImageRunWithRelations></returns>
        List<WorkflowImageRunWithRelations> WorkflowImageRunControllerFindByWorkflow (string guid, WorkflowImageRunFilter filter = null);

        /// <returns>ApiResponse of List<WorkflowImageRunWithRelations></returns>
        ApiResponse<List<WorkflowImageRunWithRelations>> WorkflowImageRunControllerFindByWorkflowWithHttpInfo (string guid, WorkflowImageRunFilter filter = null);
        
    }
  
    /// <summary>
    /// Count here requires a guid before the optional where dictionary, unlike the other Count
    /// methods, which take only where. Find takes no guid, while FindByWorkflow does. Both accept
    /// the same WorkflowImageRunFilter type. The async forms add a final optional CancellationToken
    /// that defaults to default(CancellationToken) and return Task&lt;T&gt; or
    /// Task&lt;ApiResponse&lt;T&gt;&gt;.
    /// </summary>
    public interface IWorkflowImageRunControllerApiAsync : IApiAccessor
    {
        
        /// <returns>Task of LoopbackCount</returns>
        System.Threading.Tasks.Task<LoopbackCount> WorkflowImageRunControllerCountAsync (string guid, Dictionary<String, Object> where = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <returns>Task of ApiResponse (LoopbackCount)</returns>
        System.Threading.Tasks.Task<ApiResponse<LoopbackCount>> WorkflowImageRunControllerCountWithHttpInfoAsync (string guid, Dictionary<String, Object> where = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <returns>Task of List<WorkflowImageRunWithRelations></returns>
        System.Threading.Tasks.Task<List<WorkflowImageRunWithRelations>> WorkflowImageRunControllerFindAsync (WorkflowImageRunFilter filter = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <returns>Task of ApiResponse (List<WorkflowImageRunWithRelations>)</returns>
        System.Threading.Tasks.Task<ApiResponse<List<WorkflowImageRunWithRelations>>> WorkflowImageRunControllerFindWithHttpInfoAsync (WorkflowImageRunFilter filter = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <returns>Task of List<WorkflowImageRunWithRelations></returns>
        System.Threading.Tasks.Task<List<WorkflowImageRunWithRelations>> WorkflowImageRunControllerFindByWorkflowAsync (string guid, WorkflowImageRunFilter filter = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <returns>Task of ApiResponse (List<WorkflowImageRunWithRelations>)</returns>
        System.Threading.Tasks.Task<ApiResponse<List<WorkflowImageRunWithRelations>>> WorkflowImageRunControllerFindByWorkflowWithHttpInfoAsync (string guid, WorkflowImageRunFilter filter = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        
    }
  
}
