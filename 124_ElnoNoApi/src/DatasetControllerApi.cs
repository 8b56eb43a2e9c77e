using System;
using System.Collections.Generic;
using System.Net.Mime;
using RestSharp;
using ElnoNo.Client;
using ElnoNo.Model;

namespace ElnoNo.Api
{
    /// <summary>
    ///  Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public interface IDatasetControllerApiAsync : IApiAccessor
    {
        /// <summary>
        /// Count instances of the model matched by where from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of LoopbackCount</returns>
        System.Threading.Tasks.Task<LoopbackCount> DatasetControllerCountAsync(Dictionary<string, object> where = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <summary>
        /// Count instances of the model matched by where from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (LoopbackCount)</returns>
        System.Threading.Tasks.Task<ApiResponse<LoopbackCount>> DatasetControllerCountWithHttpInfoAsync(Dictionary<string, object> where = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        /// <summary>
        /// Delete a model instance by {{id}} from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task DatasetControllerDeleteByIdAsync(string guid, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <summary>
        /// Delete a model instance by {{id}} from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> DatasetControllerDeleteByIdWithHttpInfoAsync(string guid, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task DatasetControllerDownloadAsync(string guid, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> DatasetControllerDownloadWithHttpInfoAsync(string guid, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        /// <summary>
        /// Find all instances of the model matched by filter from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter">Filter defining fields, where, include, order, offset, and limit - must be a JSON-encoded string ({\&quot;something\&quot;:\&quot;value\&quot;}) (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of List&lt;DatasetWithRelations&gt;</returns>
        System.Threading.Tasks.Task<List<DatasetWithRelations>> DatasetControllerFindAsync(DatasetFilter1 filter = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <summary>
        /// Find all instances of the model matched by filter from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter">Filter defining fields, where, include, order, offset, and limit - must be a JSON-encoded string ({\&quot;something\&quot;:\&quot;value\&quot;}) (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (List&lt;DatasetWithRelations&gt;)</returns>
        System.Threading.Tasks.Task<ApiResponse<List<DatasetWithRelations>>> DatasetControllerFindWithHttpInfoAsync(DatasetFilter1 filter = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        /// <summary>
        /// Find a model instance by {{id}} from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter">Filter defining fields and include - must be a JSON-encoded string ({\&quot;something\&quot;:\&quot;value\&quot;}) (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of DatasetWithRelations</returns>
        System.Threading.Tasks.Task<DatasetWithRelations> DatasetControllerFindByIdAsync(string guid, DatasetFilter filter = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <summary>
        /// Find a model instance by {{id}} from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter">Filter defining fields and include - must be a JSON-encoded string ({\&quot;something\&quot;:\&quot;value\&quot;}) (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (DatasetWithRelations)</returns>
        System.Threading.Tasks.Task<ApiResponse<DatasetWithRelations>> DatasetControllerFindByIdWithHttpInfoAsync(string guid, DatasetFilter filter = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="registerDatasetModel">Model instance data (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of List&lt;Dataset&gt;</returns>
        System.Threading.Tasks.Task<List<Dataset>> DatasetControllerRegisterAsync(RegisterDatasetModel registerDatasetModel = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="registerDatasetModel">Model instance data (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (List&lt;Dataset&gt;)</returns>
        System.Threading.Tasks.Task<ApiResponse<List<Dataset>>> DatasetControllerRegisterWithHttpInfoAsync(RegisterDatasetModel registerDatasetModel = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        /// <summary>
        /// Replace attributes for a model instance and persist it into the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="dataset">An object of replacement data (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task DatasetControllerReplaceByIdAsync(string guid, Dataset dataset = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <summary>
        /// Replace attributes for a model instance and persist it into the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="dataset">An object of replacement data (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> DatasetControllerReplaceByIdWithHttpInfoAsync(string guid, Dataset dataset = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        /// <summary>
        /// Patch an existing model instance or insert a new one into the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <param name="datasetPartial">An object of model property name/value pairs (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of LoopbackCount</returns>
        System.Threading.Tasks.Task<LoopbackCount> DatasetControllerUpdateAllAsync(Dictionary<string, object> where = null, DatasetPartial datasetPartial = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <summary>
        /// Patch an existing model instance or insert a new one into the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <param name="datasetPartial">An object of model property name/value pairs (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (LoopbackCount)</returns>
        System.Threading.Tasks.Task<ApiResponse<LoopbackCount>> DatasetControllerUpdateAllWithHttpInfoAsync(Dictionary<string, object> where = null, DatasetPartial datasetPartial = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        /// <summary>
        /// Patch attributes for a model instance and persist it into the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="datasetPartial">An object of model property name/value pairs (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task DatasetControllerUpdateByIdAsync(string guid, DatasetPartial datasetPartial = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <summary>
        /// Patch attributes for a model instance and persist it into the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="datasetPartial">An object of model property name/value pairs (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> DatasetControllerUpdateByIdWithHttpInfoAsync(string guid, DatasetPartial datasetPartial = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of InlineResponse200</returns>
        System.Threading.Tasks.Task<InlineResponse200> DatasetControllerUploadToTileServerAsync(string tileserverGuid, string uploadId = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (InlineResponse200)</returns>
        System.Threading.Tasks.Task<ApiResponse<InlineResponse200>> DatasetControllerUploadToTileServerWithHttpInfoAsync(string tileserverGuid, string uploadId = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
    }

    /// <summary>
    ///  Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public interface IDatasetControllerApiSync : IApiAccessor
    {
        /// <summary>
        /// Count instances of the model matched by where from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <returns>LoopbackCount</returns>
        LoopbackCount DatasetControllerCount(Dictionary<string, object> where = null);

        /// <summary>
        /// Count instances of the model matched by where from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <returns>ApiResponse of LoopbackCount</returns>
        ApiResponse<LoopbackCount> DatasetControllerCountWithHttpInfo(Dictionary<string, object> where = null);
        /// <summary>
        /// Delete a model instance by {{id}} from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        void DatasetControllerDeleteById(string guid);

        /// <summary>
        /// Delete a model instance by {{id}} from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> DatasetControllerDeleteByIdWithHttpInfo(string guid);
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        void DatasetControllerDownload(string guid);

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> DatasetControllerDownloadWithHttpInfo(string guid);
        /// <summary>
        /// Find all instances of the model matched by filter from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter">Filter defining fields, where, include, order, offset, and limit - must be a JSON-encoded string ({\&quot;something\&quot;:\&quot;value\&quot;}) (optional)</param>
        /// <returns>List&lt;DatasetWithRelations&gt;</returns>
        List<DatasetWithRelations> DatasetControllerFind(DatasetFilter1 filter = null);

        /// <summary>
        /// Find all instances of the model matched by filter from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter">Filter defining fields, where, include, order, offset, and limit - must be a JSON-encoded string ({\&quot;something\&quot;:\&quot;value\&quot;}) (optional)</param>
        /// <returns>ApiResponse of List&lt;DatasetWithRelations&gt;</returns>
        ApiResponse<List<DatasetWithRelations>> DatasetControllerFindWithHttpInfo(DatasetFilter1 filter = null);
        /// <summary>
        /// Find a model instance by {{id}} from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter">Filter defining fields and include - must be a JSON-encoded string ({\&quot;something\&quot;:\&quot;value\&quot;}) (optional)</param>
        /// <returns>DatasetWithRelations</returns>
        DatasetWithRelations DatasetControllerFindById(string guid, DatasetFilter filter = null);

        /// <summary>
        /// Find a model instance by {{id}} from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter">Filter defining fields and include - must be a JSON-encoded string ({\&quot;something\&quot;:\&quot;value\&quot;}) (optional)</param>
        /// <returns>ApiResponse of DatasetWithRelations</returns>
        ApiResponse<DatasetWithRelations> DatasetControllerFindByIdWithHttpInfo(string guid, DatasetFilter filter = null);
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="registerDatasetModel">Model instance data (optional)</param>
        /// <returns>List&lt;Dataset&gt;</returns>
        List<Dataset> DatasetControllerRegister(RegisterDatasetModel registerDatasetModel = null);

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="registerDatasetModel">Model instance data (optional)</param>
        /// <returns>ApiResponse of List&lt;Dataset&gt;</returns>
        ApiResponse<List<Dataset>> DatasetControllerRegisterWithHttpInfo(RegisterDatasetModel registerDatasetModel = null);
        /// <summary>
        /// Replace attributes for a model instance and persist it into the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="dataset">An object of replacement data (optional)</param>
        void DatasetControllerReplaceById(string guid, Dataset dataset = null);

        /// <summary>
        /// Replace attributes for a model instance and persist it into the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="dataset">An object of replacement data (optional)</param>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> DatasetControllerReplaceByIdWithHttpInfo(string guid, Dataset dataset = null);
        /// <summary>
        /// Patch an existing model instance or insert a new one into the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <param name="datasetPartial">An object of model property name/value pairs (optional)</param>
        /// <returns>LoopbackCount</returns>
        LoopbackCount DatasetControllerUpdateAll(Dictionary<string, object> where = null, DatasetPartial datasetPartial = null);

        /// <summary>
        /// Patch an existing model instance or insert a new one into the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <param name="datasetPartial">An object of model property name/value pairs (optional)</param>
        /// <returns>ApiResponse of LoopbackCount</returns>
        ApiResponse<LoopbackCount> DatasetControllerUpdateAllWithHttpInfo(Dictionary<string, object> where = null, DatasetPartial datasetPartial = null);
        /// <summary>
        /// Patch attributes for a model instance and persist it into the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="datasetPartial">An object of model property name/value pairs (optional)</param>
        void DatasetControllerUpdateById(string guid, DatasetPartial datasetPartial = null);

        /// <summary>
        /// Patch attributes for a model instance and persist it into the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="datasetPartial">An object of model property name/value pairs (optional)</param>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> DatasetControllerUpdateByIdWithHttpInfo(string guid, DatasetPartial datasetPartial = null);
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>InlineResponse200</returns>
        InlineResponse200 DatasetControllerUploadToTileServer(string tileserverGuid, string uploadId = null);

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of InlineResponse200</returns>
        ApiResponse<InlineResponse200> DatasetControllerUploadToTileServerWithHttpInfo(string tileserverGuid, string uploadId = null);
    }
}
