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
    public partial interface IUserControllerApiAsync : IApiAccessor
    {
        #region Asynchronous Operations
        /// <summary>
        /// Count number of User model instances according to the given filter
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of LoopbackCount</returns>
        System.Threading.Tasks.Task<LoopbackCount> UserControllerCountAsync(Dictionary<string, object> where = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Count number of User model instances according to the given filter
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (LoopbackCount)</returns>
        System.Threading.Tasks.Task<ApiResponse<LoopbackCount>> UserControllerCountWithHttpInfoAsync(Dictionary<string, object> where = null, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Create a new instance of the model and persist it into the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userWithUserGroups">Model instance data (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of User</returns>
        System.Threading.Tasks.Task<User> UserControllerCreateAsync(UserWithUserGroups userWithUserGroups = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Create a new instance of the model and persist it into the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="userWithUserGroups">Model instance data (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (User)</returns>
        System.Threading.Tasks.Task<ApiResponse<User>> UserControllerCreateWithHttpInfoAsync(UserWithUserGroups userWithUserGroups = null, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Delete a model instance by guid from the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">User id</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task UserControllerDeleteByIdAsync(string guid, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Delete a model instance by guid from the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">User id</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> UserControllerDeleteByIdWithHttpInfoAsync(string guid, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Find all instances of the model matched by filter from the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter">Filter defining fields, where, include, order, offset, and limit (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of List&lt;UserWithRelations&gt;</returns>
        System.Threading.Tasks.Task<List<UserWithRelations>> UserControllerFindAsync(UserFilter1 filter = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Find all instances of the model matched by filter from the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter">Filter defining fields, where, include, order, offset, and limit (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (List&lt;UserWithRelations&gt;)</returns>
        System.Threading.Tasks.Task<ApiResponse<List<UserWithRelations>>> UserControllerFindWithHttpInfoAsync(UserFilter1 filter = null, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Find a model instance by guid from the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">User id</param>
        /// <param name="filter">Filter defining fields and include (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of UserWithRelations</returns>
        System.Threading.Tasks.Task<UserWithRelations> UserControllerFindByIdAsync(string guid, UserFilter filter = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Find a model instance by guid from the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">User id</param>
        /// <param name="filter">Filter defining fields and include (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (UserWithRelations)</returns>
        System.Threading.Tasks.Task<ApiResponse<UserWithRelations>> UserControllerFindByIdWithHttpInfoAsync(string guid, UserFilter filter = null, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Get info about the current user
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of UserWithRelations</returns>
        System.Threading.Tasks.Task<UserWithRelations> UserControllerGetCurrentUserAsync(CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Get info about the current user
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (UserWithRelations)</returns>
        System.Threading.Tasks.Task<ApiResponse<UserWithRelations>> UserControllerGetCurrentUserWithHttpInfoAsync(CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Login
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="inlineObject">Login credentials</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of InlineResponse2003</returns>
        System.Threading.Tasks.Task<InlineResponse2003> UserControllerLoginAsync(InlineObject inlineObject, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Login
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="inlineObject">Login credentials</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (InlineResponse2003)</returns>
        System.Threading.Tasks.Task<ApiResponse<InlineResponse2003>> UserControllerLoginWithHttpInfoAsync(InlineObject inlineObject, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Get logout from keycloak
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task UserControllerLogoutAsync(CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Get logout from keycloak
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> UserControllerLogoutWithHttpInfoAsync(CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Refresh keycloak token
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="inlineObject1">refresh token</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of InlineResponse2004</returns>
        System.Threading.Tasks.Task<InlineResponse2004> UserControllerRefreshAsync(InlineObject1 inlineObject1, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Refresh keycloak token
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="inlineObject1">refresh token</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (InlineResponse2004)</returns>
        System.Threading.Tasks.Task<ApiResponse<InlineResponse2004>> UserControllerRefreshWithHttpInfoAsync(InlineObject1 inlineObject1, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Replace a User instance and persist it into the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid"></param>
        /// <param name="userWithUserGroups">User replacement data (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task UserControllerReplaceByIdAsync(string guid, UserWithUserGroups userWithUserGroups = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Replace a User instance and persist it into the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid"></param>
        /// <param name="userWithUserGroups">User replacement data (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> UserControllerReplaceByIdWithHttpInfoAsync(string guid, UserWithUserGroups userWithUserGroups = null, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Update instances of the model matched by {{where}} from the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances</param>
        /// <param name="partialUserWithUserGroups"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of LoopbackCount</returns>
        System.Threading.Tasks.Task<LoopbackCount> UserControllerUpdateAllAsync(Dictionary<string, object> where = null, PartialUserWithUserGroups partialUserWithUserGroups = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Update instances of the model matched by {{where}} from the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances</param>
        /// <param name="partialUserWithUserGroups"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (LoopbackCount)</returns>
        System.Threading.Tasks.Task<ApiResponse<LoopbackCount>> UserControllerUpdateAllWithHttpInfoAsync(Dictionary<string, object> where = null, PartialUserWithUserGroups partialUserWithUserGroups = null, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Patch attributes for a model instance and persist it into the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid"></param>
        /// <param name="partialUserWithUserGroups"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task UserControllerUpdateByIdAsync(string guid, PartialUserWithUserGroups partialUserWithUserGroups = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Patch attributes for a model instance and persist it into the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid"></param>
        /// <param name="partialUserWithUserGroups"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> UserControllerUpdateByIdWithHttpInfoAsync(string guid, PartialUserWithUserGroups partialUserWithUserGroups = null, CancellationToken cancellationToken = default(CancellationToken));
        #endregion Asynchronous Operations
    }
}
