/*
 * Declares the client contract for user group operations as a synchronous interface and an
 * asynchronous one with matching methods. Each operation is offered as a plain call that returns
 * the model and a WithHttpInfo call that returns ApiResponse around it. The async forms add a
 * trailing CancellationToken and return Task or Task<T>. The set covers count, create, find, find
 * by id, full replace, partial update of one or many, and delete. Single groups are always
 * addressed by a string guid. Both interfaces extend IApiAccessor.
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
    
    public interface IUserGroupControllerApiSync : IApiAccessor
    {

        /// <returns>LoopbackCount</returns>
        LoopbackCount UserGroupControllerCount (Dictionary<String, Object> where = null);

        /// <returns>ApiResponse of LoopbackCount</returns>
        ApiResponse<LoopbackCount> UserGroupControllerCountWithHttpInfo (Dictionary<String, Object> where = null);

        /// <returns>UserGroup</returns>
        UserGroup UserGroupControllerCreate (NewUserGroup newUserGroup = null);

        /// <returns>ApiResponse of UserGroup</returns>
        ApiResponse<UserGroup> UserGroupControllerCreateWithHttpInfo (NewUserGroup newUserGroup = null);

        /// <summary>
        /// DeleteById takes only the guid and returns nothing, and its WithHttpInfo form gives
        /// ApiResponse&lt;Object&gt;. Find below takes UserGroupFilter1 while FindById takes
        /// UserGroupFilter. These are distinct types and are not interchangeable at compile time.
        /// Create above takes a NewUserGroup but returns a UserGroup, so the input and output
        /// models differ as well.
        /// </summary>
        void UserGroupControllerDeleteById (string guid);

        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> UserGroupControllerDeleteByIdWithHttpInfo (string guid);

        /// <returns>List<UserGroupWithRelations></returns>
        List<UserGroupWithRelations> UserGroupControllerFind (UserGroupFilter1 filter = null);

        /// <returns>ApiResponse of List<UserGroupWithRelations></returns>
        ApiResponse<List<UserGroupWithRelations>> UserGroupControllerFindWithHttpInfo (UserGroupFilter1 filter = null);

        /// <returns>UserGroupWithRelations</returns>
        UserGroupWithRelations UserGroupControllerFindById (string guid, UserGroupFilter filter = null);

        /// <returns>ApiResponse of UserGroupWithRelations</returns>
        ApiResponse<UserGroupWithRelations> UserGroupControllerFindByIdWithHttpInfo (string guid, UserGroupFilter filter = null);

        /// <summary>
        /// ReplaceById takes a full UserGroup, the type Create returns, whereas UpdateById takes a
        /// UserGroupPartial. In both the body defaults to null, so a call with only the guid still
        /// compiles.
        /// </summary>
        void UserGroupControllerReplaceById (string guid, UserGroup userGroup = null);

        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> UserGroupControllerReplaceByIdWithHttpInfo (string guid, UserGroup userGroup = null);

        /// <returns>LoopbackCount</returns>
        LoopbackCount UserGroupControllerUpdateAll (Dictionary<String, Object> where = null, UserGroupPartial userGroupPartial = null);

        /// <returns>ApiResponse of LoopbackCount</returns>
        ApiResponse<LoopbackCount> UserGroupControllerUpdateAllWithHttpInfo (Dictionary<String, Object> where = null, UserGroupPartial userGroupPartial = null);

        /// <summary>
        /// UpdateById returns nothing. UpdateAll above takes an optional where dictionary and a
        /// UserGroupPartial and returns a LoopbackCount, the same result type as Count. A null
        /// where is accepted by the signature for both.
        /// </summary>
        void UserGroupControllerUpdateById (string guid, UserGroupPartial userGroupPartial = null);

        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> UserGroupControllerUpdateByIdWithHttpInfo (string guid, UserGroupPartial userGroupPartial = null);
        
    }
  
    /// <summary>
    /// These are the async counterparts of every synchronous method, with the same parameters and
    /// defaults plus a final CancellationToken that defaults to default(CancellationToken), which
    /// never requests cancellation. Void operations become Task, and their WithHttpInfo forms
    /// become Task&lt;ApiResponse&lt;Object&gt;&gt;. Value-returning ones become Task&lt;T&gt; and
    /// Task&lt;ApiResponse&lt;T&gt;&gt;. The token comes last after other optional parameters, so
    /// passing it alone means naming it, for example
    /// UserGroupControllerFindAsync(cancellationToken: ct). Otherwise every earlier optional
    /// argument has to be supplied first.
    /// </summary>
    public interface IUserGroupControllerApiAsync : IApiAccessor
    {
        
        /// <returns>Task of LoopbackCount</returns>
        System.Threading.Tasks.Task<LoopbackCount> UserGroupControllerCountAsync (Dictionary<String, Object> where = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <returns>Task of ApiResponse (LoopbackCount)</returns>
        System.Threading.Tasks.Task<ApiResponse<LoopbackCount>> UserGroupControllerCountWithHttpInfoAsync (Dictionary<String, Object> where = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <returns>Task of UserGroup</returns>
        System.Threading.Tasks.Task<UserGroup> UserGroupControllerCreateAsync (NewUserGroup newUserGroup = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <returns>Task of ApiResponse (UserGroup)</returns>
        System.Threading.Tasks.Task<ApiResponse<UserGroup>> UserGroupControllerCreateWithHttpInfoAsync (NewUserGroup newUserGroup = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task UserGroupControllerDeleteByIdAsync (string guid, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> UserGroupControllerDeleteByIdWithHttpInfoAsync (string guid, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <returns>Task of List<UserGroupWithRelations></returns>
        System.Threading.Tasks.Task<List<UserGroupWithRelations>> UserGroupControllerFindAsync (UserGroupFilter1 filter = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <returns>Task of ApiResponse (List<UserGroupWithRelations>)</returns>
        System.Threading.Tasks.Task<ApiResponse<List<UserGroupWithRelations>>> UserGroupControllerFindWithHttpInfoAsync (UserGroupFilter1 filter = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <returns>Task of UserGroupWithRelations</returns>
        System.Threading.Tasks.Task<UserGroupWithRelations> UserGroupControllerFindByIdAsync (string guid, UserGroupFilter filter = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <returns>Task of ApiResponse (UserGroupWithRelations)</returns>
        System.Threading.Tasks.Task<ApiResponse<UserGroupWithRelations>> UserGroupControllerFindByIdWithHttpInfoAsync (string guid, UserGroupFilter filter = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task UserGroupControllerReplaceByIdAsync (string guid, UserGroup userGroup = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> UserGroupControllerReplaceByIdWithHttpInfoAsync (string guid, UserGroup userGroup = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <returns>Task of LoopbackCount</returns>
        System.Threading.Tasks.Task<LoopbackCount> UserGroupControllerUpdateAllAsync (Dictionary<String, Object> where = null, UserGroupPartial userGroupPartial = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <returns>Task of ApiResponse (LoopbackCount)</returns>
        System.Threading.Tasks.Task<ApiResponse<LoopbackCount>> UserGroupControllerUpdateAllWithHttpInfoAsync (Dictionary<String, Object> where = null, UserGroupPartial userGroupPartial = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task UserGroupControllerUpdateByIdAsync (string guid, UserGroupPartial userGroupPartial = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> UserGroupControllerUpdateByIdWithHttpInfoAsync (string guid, UserGroupPartial userGroupPartial = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        
    }
  
}
