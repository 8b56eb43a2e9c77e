/*
 * Declares the synchronous contract for user operations: counting, creating, finding, replacing,
 * updating and deleting users, plus reading the current user, login, logout and refresh. Each
 * operation comes as a pair. The plain method returns the deserialized model. The WithHttpInfo
 * method returns that same type wrapped in ApiResponse, so the caller chooses between only the
 * body and the full response. Both interfaces extend IApiAccessor, so any object typed against
 * them also carries that shared accessor contract.
 */
using System;
using System.Collections.Generic;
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
    
    public interface IUserControllerApiSync : IApiAccessor
    {

        /// <returns>LoopbackCount</returns>
        LoopbackCount UserControllerCount (Dictionary<String, Object> where = null);

        /// <returns>ApiResponse of LoopbackCount</returns>
        ApiResponse<LoopbackCount> UserControllerCountWithHttpInfo (Dictionary<String, Object> where = null);

        /// <returns>User</returns>
        User UserControllerCreate (UserWithUserGroups userWithUserGroups = null);

        /// <returns>ApiResponse of User</returns>
        ApiResponse<User> UserControllerCreateWithHttpInfo (UserWithUserGroups userWithUserGroups = null);

        /// <summary>
        /// DeleteById takes only the string guid and returns nothing. Its WithHttpInfo partner
        /// returns ApiResponse&lt;Object&gt; instead, and that is the form to use when the response
        /// itself is needed.
        /// </summary>
        void UserControllerDeleteById (string guid);

        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> UserControllerDeleteByIdWithHttpInfo (string guid);

        /// <returns>List<UserWithRelations></returns>
        List<UserWithRelations> UserControllerFind (UserFilter1 filter = null);

        /// <returns>ApiResponse of List<UserWithRelations></returns>
        ApiResponse<List<UserWithRelations>> UserControllerFindWithHttpInfo (UserFilter1 filter = null);

        /// <returns>UserWithRelations</returns>
        UserWithRelations UserControllerFindById (string guid, UserFilter filter = null);

        /// <returns>ApiResponse of UserWithRelations</returns>
        ApiResponse<UserWithRelations> UserControllerFindByIdWithHttpInfo (string guid, UserFilter filter = null);

        /// <returns>UserWithRelations</returns>
        UserWithRelations UserControllerGetCurrentUser ();

        /// <returns>ApiResponse of UserWithRelations</returns>
        ApiResponse<UserWithRelations> UserControllerGetCurrentUserWithHttpInfo ();

        /// <returns>InlineResponse2003</returns>
        InlineResponse2003 UserControllerLogin (InlineObject inlineObject);

        /// <returns>ApiResponse of InlineResponse2003</returns>
        ApiResponse<InlineResponse2003> UserControllerLoginWithHttpInfo (InlineObject inlineObject);

        /// <summary>
        /// Logout and its partner take no arguments, and the plain form returns nothing. The only
        /// result visible through this signature is the ApiResponse&lt;Object&gt; from the
        /// WithHttpInfo form.
        /// </summary>
        void UserControllerLogout ();

        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> UserControllerLogoutWithHttpInfo ();

        /// <returns>InlineResponse2004</returns>
        InlineResponse2004 UserControllerRefresh (InlineObject1 inlineObject1);

        /// <returns>ApiResponse of InlineResponse2004</returns>
        ApiResponse<InlineResponse2004> UserControllerRefreshWithHttpInfo (InlineObject1 inlineObject1);

        /// <summary>
        /// ReplaceById takes a full UserWithUserGroups, while UpdateById below takes
        /// PartialUserWithUserGroups. The body defaults to null in both, so a call that passes only
        /// the guid still compiles.
        /// </summary>
        void UserControllerReplaceById (string guid, UserWithUserGroups userWithUserGroups = null);

        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> UserControllerReplaceByIdWithHttpInfo (string guid, UserWithUserGroups userWithUserGroups = null);

        /// <returns>LoopbackCount</returns>
        LoopbackCount UserControllerUpdateAll (Dictionary<String, Object> where = null, PartialUserWithUserGroups partialUserWithUserGroups = null);

        /// <returns>ApiResponse of LoopbackCount</returns>
        ApiResponse<LoopbackCount> UserControllerUpdateAllWithHttpInfo (Dictionary<String, Object> where = null, PartialUserWithUserGroups partialUserWithUserGroups = null);

        /// <summary>
        /// UpdateById returns nothing. UpdateAll above instead pairs an optional where dictionary
        /// with the partial model and returns a LoopbackCount, the same result type as Count.
        /// </summary>
        void UserControllerUpdateById (string guid, PartialUserWithUserGroups partialUserWithUserGroups = null);

        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> UserControllerUpdateByIdWithHttpInfo (string guid, PartialUserWithUserGroups partialUserWithUserGroups = null);
        
    }
  
    public partial interface IUserControllerApiAsync : IApiAccessor
    {
        
    }
  
}
