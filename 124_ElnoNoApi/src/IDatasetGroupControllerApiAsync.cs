using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using RestSharp;
using ElnoNo.Client;
using ElnoNo.Model;

namespace ElnoNo.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public interface IDatasetGroupControllerApiAsync : IApiAccessor
    {
        /// <summary>
        /// Count instances of the model matched by where from the data source.
        /// </summary>
        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of LoopbackCount</returns>
        System.Threading.Tasks.Task<LoopbackCount> DatasetGroupControllerCountAsync(Dictionary<string, Object> where = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Count instances of the model matched by where from the data source.
        /// </summary>
        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (LoopbackCount)</returns>
        System.Threading.Tasks.Task<ApiResponse<LoopbackCount>> DatasetGroupControllerCountWithHttpInfoAsync(Dictionary<string, Object> where = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="newDatasetGroup">The model instance data (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of DatasetGroup</returns>
        System.Threading.Tasks.Task<DatasetGroup> DatasetGroupControllerCreateAsync(NewDatasetGroup newDatasetGroup = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="newDatasetGroup">The model instance data (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (DatasetGroup)</returns>
        System.Threading.Tasks.Task<ApiResponse<DatasetGroup>> DatasetGroupControllerCreateWithHttpInfoAsync(NewDatasetGroup newDatasetGroup = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="id">Model id</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task DatasetGroupControllerDeleteByIdAsync(string id, CancellationToken cancellationToken = default(CancellationToken));

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="id">Model id</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> DatasetGroupControllerDeleteByIdWithHttpInfoAsync(string id, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Find all instances of the model matched by filter from the data source.
        /// </summary>
        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter">Filter defining fields, where, include, order, offset, and limit (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of List&lt;DatasetGroupWithRelations&gt;</returns>
        System.Threading.Tasks.Task<List<DatasetGroupWithRelations>> DatasetGroupControllerFindAsync(DatasetGroupFilter1 filter = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Find all instances of the model matched by filter from the data source.
        /// </summary>
        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter">Filter defining fields, where, include, order, offset, and limit (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (List&lt;DatasetGroupWithRelations&gt;)</returns>
        System.Threading.Tasks.Task<ApiResponse<List<DatasetGroupWithRelations>>> DatasetGroupControllerFindWithHttpInfoAsync(DatasetGroupFilter1 filter = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="id">Model id</param>
        /// <param name="filter">Filter defining fields and include - must be a JSONified string.  (JSON-encoded: {\&quot;fields\&quot;: {\&quot;any property\&quot;: true}, \&quot;include\&quot;: {\&quot;relation\&quot;: {\&quot;fields\&quot;: {\&quot;any property\&quot;: true}, \&quot;scope\&quot;: {\&quot;filter\&quot;:{\&quot;where\&quot;:{\&quot;any property\&quot;: \&quot;value\&quot;},\&quot;limit \&quot;:10,\&quot;offset \&quot;:0,\&quot;skip\&quot;: 0,\&quot;order\&quot;:\&quot;any property ASC, any property DESC\&quot;} } } } (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of DatasetGroupWithRelations</returns>
        System.Threading.Tasks.Task<DatasetGroupWithRelations> DatasetGroupControllerFindByIdAsync(string id, DatasetGroupFilter filter = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="id">Model id</param>
        /// <param name="filter">Filter defining fields and include - must be a JSONified string.  (JSON-encoded: {\&quot;fields\&quot;: {\&quot;any property\&quot;: true}, \&quot;include\&quot;: {\&quot;relation\&quot;: {\&quot;fields\&quot;: {\&quot;any property\&quot;: true}, \&quot;scope\&quot;: {\&quot;filter\&quot;:{\&quot;where\&quot;:{\&quot;any property\&quot;: \&quot;value\&quot;},\&quot;limit \&quot;:10,\&quot;offset \&quot;:0,\&quot;skip\&quot;: 0,\&quot;order\&quot;:\&quot;any property ASC, any property DESC\&quot;} } } } (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (DatasetGroupWithRelations)</returns>
        System.Threading.Tasks.Task<ApiResponse<DatasetGroupWithRelations>> DatasetGroupControllerFindByIdWithHttpInfoAsync(string id, DatasetGroupFilter filter = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="id">Model id</param>
        /// <param name="datasetGroup">The model instance data (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task DatasetGroupControllerReplaceByIdAsync(string id, DatasetGroup datasetGroup = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="id">Model id</param>
        /// <param name="datasetGroup">The model instance data (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> DatasetGroupControllerReplaceByIdWithHttpInfoAsync(string id, DatasetGroup datasetGroup = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Update instances of the model matched by where from the data source.
        /// </summary>
        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <param name="datasetGroupPartial">An object of model property name/value pairs (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of LoopbackCount</returns>
        System.Threading.Tasks.Task<LoopbackCount> DatasetGroupControllerUpdateAllAsync(Dictionary<string, Object> where = null, DatasetGroupPartial datasetGroupPartial = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Update instances of the model matched by where from the data source.
        /// </summary>
        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <param name="datasetGroupPartial">An object of model property name/value pairs (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (LoopbackCount)</returns>
        System.Threading.Tasks.Task<ApiResponse<LoopbackCount>> DatasetGroupControllerUpdateAllWithHttpInfoAsync(Dictionary<string, Object> where = null, DatasetGroupPartial datasetGroupPartial = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="id">Model id</param>
        /// <param name="datasetGroupPartial">An object of model property name/value pairs (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task DatasetGroupControllerUpdateByIdAsync(string id, DatasetGroupPartial datasetGroupPartial = null, CancellationToken cancellationToken = default(CancellationToken));

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="id">Model id</param>
        /// <param name="datasetGroupPartial">An object of model property name/value pairs (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> DatasetGroupControllerUpdateByIdWithHttpInfoAsync(string id, DatasetGroupPartial datasetGroupPartial = null, CancellationToken cancellationToken = default(CancellationToken));
    }
}
