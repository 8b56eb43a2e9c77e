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
    public interface ITileserverControllerApiSync : IApiAccessor
    {
        #region Synchronous Operations
        /// <summary>
        /// Browse the tileserver
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Tileserver guid</param>
        /// <param name="relativepath">Relative directory path (optional)</param>
        /// <returns>TileServerDirectory</returns>
        TileServerDirectory TileserverControllerBrowse(string guid, string relativepath = null);

        /// <summary>
        /// Browse the tileserver
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Tileserver guid</param>
        /// <param name="relativepath">Relative directory path (optional)</param>
        /// <returns>ApiResponse of TileServerDirectory</returns>
        ApiResponse<TileServerDirectory> TileserverControllerBrowseWithHttpInfo(string guid, string relativepath = null);
        /// <summary>
        /// Count number of Tileserver model instances according to the given filter
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances</param>
        /// <returns>LoopbackCount</returns>
        LoopbackCount TileserverControllerCount(Dictionary<string, object> where = null);

        /// <summary>
        /// Count number of Tileserver model instances according to the given filter
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances</param>
        /// <returns>ApiResponse of LoopbackCount</returns>
        ApiResponse<LoopbackCount> TileserverControllerCountWithHttpInfo(Dictionary<string, object> where = null);
        /// <summary>
        /// Create a new instance of the model and persist it into the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="tileserverExcludingGuid">Model instance data (optional)</param>
        /// <returns>Tileserver</returns>
        Tileserver TileserverControllerCreate(TileserverExcludingGuid tileserverExcludingGuid = null);

        /// <summary>
        /// Create a new instance of the model and persist it into the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="tileserverExcludingGuid">Model instance data (optional)</param>
        /// <returns>ApiResponse of Tileserver</returns>
        ApiResponse<Tileserver> TileserverControllerCreateWithHttpInfo(TileserverExcludingGuid tileserverExcludingGuid = null);
        /// <summary>
        /// Delete a model instance by guid from the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Tileserver id</param>
        /// <returns></returns>
        void TileserverControllerDeleteById(string guid);

        /// <summary>
        /// Delete a model instance by guid from the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Tileserver id</param>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> TileserverControllerDeleteByIdWithHttpInfo(string guid);
        /// <summary>
        /// Find all instances of the model matched by filter from the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter">Filter defining fields, where, include, order, offset, and limit (optional)</param>
        /// <returns>List&lt;Tileserver&gt;</returns>
        List<Tileserver> TileserverControllerFind(TileserverFilter filter = null);

        /// <summary>
        /// Find all instances of the model matched by filter from the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter">Filter defining fields, where, include, order, offset, and limit (optional)</param>
        /// <returns>ApiResponse of List&lt;Tileserver&gt;</returns>
        ApiResponse<List<Tileserver>> TileserverControllerFindWithHttpInfo(TileserverFilter filter = null);
        /// <summary>
        /// Find a model instance by guid from the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Tileserver id</param>
        /// <returns>Tileserver</returns>
        Tileserver TileserverControllerFindById(string guid);

        /// <summary>
        /// Find a model instance by guid from the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Tileserver id</param>
        /// <returns>ApiResponse of Tileserver</returns>
        ApiResponse<Tileserver> TileserverControllerFindByIdWithHttpInfo(string guid);
        /// <summary>
        /// Replace a Tileserver instance and persist it into the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid"></param>
        /// <param name="tileserver">Tileserver replacement data (optional)</param>
        /// <returns></returns>
        void TileserverControllerReplaceById(string guid, Tileserver tileserver = null);

        /// <summary>
        /// Replace a Tileserver instance and persist it into the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid"></param>
        /// <param name="tileserver">Tileserver replacement data (optional)</param>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> TileserverControllerReplaceByIdWithHttpInfo(string guid, Tileserver tileserver = null);
        /// <summary>
        /// Update instances of the model matched by {{where}} from the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances</param>
        /// <param name="tileserverPartial"> (optional)</param>
        /// <returns>LoopbackCount</returns>
        LoopbackCount TileserverControllerUpdateAll(Dictionary<string, object> where = null, TileserverPartial tileserverPartial = null);

        /// <summary>
        /// Update instances of the model matched by {{where}} from the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances</param>
        /// <param name="tileserverPartial"> (optional)</param>
        /// <returns>ApiResponse of LoopbackCount</returns>
        ApiResponse<LoopbackCount> TileserverControllerUpdateAllWithHttpInfo(Dictionary<string, object> where = null, TileserverPartial tileserverPartial = null);
        /// <summary>
        /// Patch attributes for a model instance and persist it into the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid"></param>
        /// <param name="tileserverPartial"> (optional)</param>
        /// <returns></returns>
        void TileserverControllerUpdateById(string guid, TileserverPartial tileserverPartial = null);

        /// <summary>
        /// Patch attributes for a model instance and persist it into the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid"></param>
        /// <param name="tileserverPartial"> (optional)</param>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> TileserverControllerUpdateByIdWithHttpInfo(string guid, TileserverPartial tileserverPartial = null);
        #endregion Synchronous Operations
    }

    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public interface ITileserverControllerApiAsync : IApiAccessor
    {
        #region Asynchronous Operations
        /// <summary>
        /// Browse the tileserver
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Tileserver guid</param>
        /// <param name="relativepath">Relative directory path (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of TileServerDirectory</returns>
        System.Threading.Tasks.Task<TileServerDirectory> TileserverControllerBrowseAsync(string guid, string relativepath = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Browse the tileserver
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Tileserver guid</param>
        /// <param name="relativepath">Relative directory path (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (TileServerDirectory)</returns>
        System.Threading.Tasks.Task<ApiResponse<TileServerDirectory>> TileserverControllerBrowseWithHttpInfoAsync(string guid, string relativepath = null, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Count number of Tileserver model instances according to the given filter
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of LoopbackCount</returns>
        System.Threading.Tasks.Task<LoopbackCount> TileserverControllerCountAsync(Dictionary<string, object> where = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Count number of Tileserver model instances according to the given filter
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (LoopbackCount)</returns>
        System.Threading.Tasks.Task<ApiResponse<LoopbackCount>> TileserverControllerCountWithHttpInfoAsync(Dictionary<string, object> where = null, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Create a new instance of the model and persist it into the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="tileserverExcludingGuid">Model instance data (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of Tileserver</returns>
        System.Threading.Tasks.Task<Tileserver> TileserverControllerCreateAsync(TileserverExcludingGuid tileserverExcludingGuid = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Create a new instance of the model and persist it into the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="tileserverExcludingGuid">Model instance data (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (Tileserver)</returns>
        System.Threading.Tasks.Task<ApiResponse<Tileserver>> TileserverControllerCreateWithHttpInfoAsync(TileserverExcludingGuid tileserverExcludingGuid = null, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Delete a model instance by guid from the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Tileserver id</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task TileserverControllerDeleteByIdAsync(string guid, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Delete a model instance by guid from the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Tileserver id</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> TileserverControllerDeleteByIdWithHttpInfoAsync(string guid, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Find all instances of the model matched by filter from the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter">Filter defining fields, where, include, order, offset, and limit (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of List&lt;Tileserver&gt;</returns>
        System.Threading.Tasks.Task<List<Tileserver>> TileserverControllerFindAsync(TileserverFilter filter = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Find all instances of the model matched by filter from the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter">Filter defining fields, where, include, order, offset, and limit (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (List&lt;Tileserver&gt;)</returns>
        System.Threading.Tasks.Task<ApiResponse<List<Tileserver>>> TileserverControllerFindWithHttpInfoAsync(TileserverFilter filter = null, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Find a model instance by guid from the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Tileserver id</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of Tileserver</returns>
        System.Threading.Tasks.Task<Tileserver> TileserverControllerFindByIdAsync(string guid, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Find a model instance by guid from the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid">Tileserver id</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (Tileserver)</returns>
        System.Threading.Tasks.Task<ApiResponse<Tileserver>> TileserverControllerFindByIdWithHttpInfoAsync(string guid, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Replace a Tileserver instance and persist it into the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid"></param>
        /// <param name="tileserver">Tileserver replacement data (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task TileserverControllerReplaceByIdAsync(string guid, Tileserver tileserver = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Replace a Tileserver instance and persist it into the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid"></param>
        /// <param name="tileserver">Tileserver replacement data (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> TileserverControllerReplaceByIdWithHttpInfoAsync(string guid, Tileserver tileserver = null, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Update instances of the model matched by {{where}} from the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances</param>
        /// <param name="tileserverPartial"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of LoopbackCount</returns>
        System.Threading.Tasks.Task<LoopbackCount> TileserverControllerUpdateAllAsync(Dictionary<string, object> where = null, TileserverPartial tileserverPartial = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Update instances of the model matched by {{where}} from the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances</param>
        /// <param name="tileserverPartial"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (LoopbackCount)</returns>
        System.Threading.Tasks.Task<ApiResponse<LoopbackCount>> TileserverControllerUpdateAllWithHttpInfoAsync(Dictionary<string, object> where = null, TileserverPartial tileserverPartial = null, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Patch attributes for a model instance and persist it into the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid"></param>
        /// <param name="tileserverPartial"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task TileserverControllerUpdateByIdAsync(string guid, TileserverPartial tileserverPartial = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Patch attributes for a model instance and persist it into the data source
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="guid"></param>
        /// <param name="tileserverPartial"> (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> TileserverControllerUpdateByIdWithHttpInfoAsync(string guid, TileserverPartial tileserverPartial = null, CancellationToken cancellationToken = default(CancellationToken));
        #endregion Asynchronous Operations
    }
}
