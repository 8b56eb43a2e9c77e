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
    public interface IPermissionControllerApiSync : IApiAccessor
    {
        #region Synchronous Operations
        /// <summary>
        /// Return the list of Permission objects that match SubjectGuid
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="entityGuid"></param>
        /// <returns>List&lt;Permission&gt;</returns>
        List<Permission> PermissionControllerFindByEntityGuid(string entityGuid);

        /// <summary>
        /// Return the list of Permission objects that match SubjectGuid
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="entityGuid"></param>
        /// <returns>ApiResponse of List&lt;Permission&gt;</returns>
        ApiResponse<List<Permission>> PermissionControllerFindByEntityGuidWithHttpInfo(string entityGuid);
        /// <summary>
        /// Returns the list of Permission objects that match SubjectGuid
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="subjectGuid"></param>
        /// <returns>List&lt;Permission&gt;</returns>
        List<Permission> PermissionControllerFindBySubjectGuid(string subjectGuid);

        /// <summary>
        /// Returns the list of Permission objects that match SubjectGuid
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="subjectGuid"></param>
        /// <returns>ApiResponse of List&lt;Permission&gt;</returns>
        ApiResponse<List<Permission>> PermissionControllerFindBySubjectGuidWithHttpInfo(string subjectGuid);
        /// <summary>
        /// Updates a set of Permission objects, creating, updating or deleting existing objects based on input request.  Input should contain a list of formatted Permission objects. Use Subject GUID as filter field.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="entityGuid"></param>
        /// <param name="permissionPartial">List of attribute changes for the Permission instances (optional)</param>
        /// <returns>LoopbackCount</returns>
        LoopbackCount PermissionControllerUpdateForEntityGuid(string entityGuid, List<PermissionPartial> permissionPartial = null);

        /// <summary>
        /// Updates a set of Permission objects, creating, updating or deleting existing objects based on input request.  Input should contain a list of formatted Permission objects. Use Subject GUID as filter field.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="entityGuid"></param>
        /// <param name="permissionPartial">List of attribute changes for the Permission instances (optional)</param>
        /// <returns>ApiResponse of LoopbackCount</returns>
        ApiResponse<LoopbackCount> PermissionControllerUpdateForEntityGuidWithHttpInfo(string entityGuid, List<PermissionPartial> permissionPartial = null);
        /// <summary>
        /// Updates a set of Permission objects, creating, updating or deleting existing objects based on input request.  Input should contain a list of formatted Permission objects. Use Subject GUID as filter field.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="subjectGuid"></param>
        /// <param name="permissionPartial">List of attribute changes for the Permission instances (optional)</param>
        /// <returns>LoopbackCount</returns>
        LoopbackCount PermissionControllerUpdateForSubjectGuid(string subjectGuid, List<PermissionPartial> permissionPartial = null);

        /// <summary>
        /// Updates a set of Permission objects, creating, updating or deleting existing objects based on input request.  Input should contain a list of formatted Permission objects. Use Subject GUID as filter field.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="subjectGuid"></param>
        /// <param name="permissionPartial">List of attribute changes for the Permission instances (optional)</param>
        /// <returns>ApiResponse of LoopbackCount</returns>
        ApiResponse<LoopbackCount> PermissionControllerUpdateForSubjectGuidWithHttpInfo(string subjectGuid, List<PermissionPartial> permissionPartial = null);
        #endregion Synchronous Operations
    }

    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public interface IPermissionControllerApiAsync : IApiAccessor
    {
        #region Asynchronous Operations
        /// <summary>
        /// Return the list of Permission objects that match SubjectGuid
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="entityGuid"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of List&lt;Permission&gt;</returns>
        System.Threading.Tasks.Task<List<Permission>> PermissionControllerFindByEntityGuidAsync(string entityGuid, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Return the list of Permission objects that match SubjectGuid
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="entityGuid"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (List&lt;Permission&gt;)</returns>
        System.Threading.Tasks.Task<ApiResponse<List<Permission>>> PermissionControllerFindByEntityGuidWithHttpInfoAsync(string entityGuid, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Returns the list of Permission objects that match SubjectGuid
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="subjectGuid"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of List&lt;Permission&gt;</returns>
        System.Threading.Tasks.Task<List<Permission>> PermissionControllerFindBySubjectGuidAsync(string subjectGuid, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Returns the list of Permission objects that match SubjectGuid
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="subjectGuid"></param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (List&lt;Permission&gt;)</returns>
        System.Threading.Tasks.Task<ApiResponse<List<Permission>>> PermissionControllerFindBySubjectGuidWithHttpInfoAsync(string subjectGuid, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Updates a set of Permission objects, creating, updating or deleting existing objects based on input request.  Input should contain a list of formatted Permission objects. Use Subject GUID as filter field.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="entityGuid"></param>
        /// <param name="permissionPartial">List of attribute changes for the Permission instances (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of LoopbackCount</returns>
        System.Threading.Tasks.Task<LoopbackCount> PermissionControllerUpdateForEntityGuidAsync(string entityGuid, List<PermissionPartial> permissionPartial = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Updates a set of Permission objects, creating, updating or deleting existing objects based on input request.  Input should contain a list of formatted Permission objects. Use Subject GUID as filter field.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="entityGuid"></param>
        /// <param name="permissionPartial">List of attribute changes for the Permission instances (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (LoopbackCount)</returns>
        System.Threading.Tasks.Task<ApiResponse<LoopbackCount>> PermissionControllerUpdateForEntityGuidWithHttpInfoAsync(string entityGuid, List<PermissionPartial> permissionPartial = null, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Updates a set of Permission objects, creating, updating or deleting existing objects based on input request.  Input should contain a list of formatted Permission objects. Use Subject GUID as filter field.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="subjectGuid"></param>
        /// <param name="permissionPartial">List of attribute changes for the Permission instances (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of LoopbackCount</returns>
        System.Threading.Tasks.Task<LoopbackCount> PermissionControllerUpdateForSubjectGuidAsync(string subjectGuid, List<PermissionPartial> permissionPartial = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Updates a set of Permission objects, creating, updating or deleting existing objects based on input request.  Input should contain a list of formatted Permission objects. Use Subject GUID as filter field.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="subjectGuid"></param>
        /// <param name="permissionPartial">List of attribute changes for the Permission instances (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (LoopbackCount)</returns>
        System.Threading.Tasks.Task<ApiResponse<LoopbackCount>> PermissionControllerUpdateForSubjectGuidWithHttpInfoAsync(string subjectGuid, List<PermissionPartial> permissionPartial = null, CancellationToken cancellationToken = default(CancellationToken));
        #endregion Asynchronous Operations
    }
}
