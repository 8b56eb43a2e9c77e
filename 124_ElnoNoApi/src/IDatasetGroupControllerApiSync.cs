using System;
using System.Collections.Generic;
using RestSharp;
using ElnoNo.Client;
using ElnoNo.Model;

namespace ElnoNo.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public interface IDatasetGroupControllerApiSync : IApiAccessor
    {
        /// <summary>
        /// Count instances of the model matched by where from the data source.
        /// </summary>
        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <returns>LoopbackCount</returns>
        LoopbackCount DatasetGroupControllerCount(Dictionary<string, Object> where = null);

        /// <summary>
        /// Count instances of the model matched by where from the data source.
        /// </summary>
        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <returns>ApiResponse of LoopbackCount</returns>
        ApiResponse<LoopbackCount> DatasetGroupControllerCountWithHttpInfo(Dictionary<string, Object> where = null);
        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="newDatasetGroup">The model instance data (optional)</param>
        /// <returns>DatasetGroup</returns>
        DatasetGroup DatasetGroupControllerCreate(NewDatasetGroup newDatasetGroup = null);

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="newDatasetGroup">The model instance data (optional)</param>
        /// <returns>ApiResponse of DatasetGroup</returns>
        ApiResponse<DatasetGroup> DatasetGroupControllerCreateWithHttpInfo(NewDatasetGroup newDatasetGroup = null);
        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="id">Model id</param>
        void DatasetGroupControllerDeleteById(string id);

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="id">Model id</param>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> DatasetGroupControllerDeleteByIdWithHttpInfo(string id);
        /// <summary>
        /// Find all instances of the model matched by filter from the data source.
        /// </summary>
        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter">Filter defining fields, where, include, order, offset, and limit (optional)</param>
        /// <returns>List&lt;DatasetGroupWithRelations&gt;</returns>
        List<DatasetGroupWithRelations> DatasetGroupControllerFind(DatasetGroupFilter1 filter = null);

        /// <summary>
        /// Find all instances of the model matched by filter from the data source.
        /// </summary>
        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter">Filter defining fields, where, include, order, offset, and limit (optional)</param>
        /// <returns>ApiResponse of List&lt;DatasetGroupWithRelations&gt;</returns>
        ApiResponse<List<DatasetGroupWithRelations>> DatasetGroupControllerFindWithHttpInfo(DatasetGroupFilter1 filter = null);
        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="id">Model id</param>
        /// <param name="filter">Filter defining fields and include - must be a JSONified string.  (JSON-encoded: {\&quot;fields\&quot;: {\&quot;any property\&quot;: true}, \&quot;include\&quot;: {\&quot;relation\&quot;: {\&quot;fields\&quot;: {\&quot;any property\&quot;: true}, \&quot;scope\&quot;: {\&quot;filter\&quot;:{\&quot;where\&quot;:{\&quot;any property\&quot;: \&quot;value\&quot;},\&quot;limit \&quot;:10,\&quot;offset \&quot;:0,\&quot;skip\&quot;: 0,\&quot;order\&quot;:\&quot;any property ASC, any property DESC\&quot;} } } } (optional)</param>
        /// <returns>DatasetGroupWithRelations</returns>
        DatasetGroupWithRelations DatasetGroupControllerFindById(string id, DatasetGroupFilter filter = null);

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="id">Model id</param>
        /// <param name="filter">Filter defining fields and include - must be a JSONified string.  (JSON-encoded: {\&quot;fields\&quot;: {\&quot;any property\&quot;: true}, \&quot;include\&quot;: {\&quot;relation\&quot;: {\&quot;fields\&quot;: {\&quot;any property\&quot;: true}, \&quot;scope\&quot;: {\&quot;filter\&quot;:{\&quot;where\&quot;:{\&quot;any property\&quot;: \&quot;value\&quot;},\&quot;limit \&quot;:10,\&quot;offset \&quot;:0,\&quot;skip\&quot;: 0,\&quot;order\&quot;:\&quot;any property ASC, any property DESC\&quot;} } } } (optional)</param>
        /// <returns>ApiResponse of DatasetGroupWithRelations</returns>
        ApiResponse<DatasetGroupWithRelations> DatasetGroupControllerFindByIdWithHttpInfo(string id, DatasetGroupFilter filter = null);
        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="id">Model id</param>
        /// <param name="datasetGroup">The model instance data (optional)</param>
        void DatasetGroupControllerReplaceById(string id, DatasetGroup datasetGroup = null);

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="id">Model id</param>
        /// <param name="datasetGroup">The model instance data (optional)</param>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> DatasetGroupControllerReplaceByIdWithHttpInfo(string id, DatasetGroup datasetGroup = null);
        /// <summary>
        /// Update instances of the model matched by where from the data source.
        /// </summary>
        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <param name="datasetGroupPartial">An object of model property name/value pairs (optional)</param>
        /// <returns>LoopbackCount</returns>
        LoopbackCount DatasetGroupControllerUpdateAll(Dictionary<string, Object> where = null, DatasetGroupPartial datasetGroupPartial = null);

        /// <summary>
        /// Update instances of the model matched by where from the data source.
        /// </summary>
        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <param name="datasetGroupPartial">An object of model property name/value pairs (optional)</param>
        /// <returns>ApiResponse of LoopbackCount</returns>
        ApiResponse<LoopbackCount> DatasetGroupControllerUpdateAllWithHttpInfo(Dictionary<string, Object> where = null, DatasetGroupPartial datasetGroupPartial = null);
        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="id">Model id</param>
        /// <param name="datasetGroupPartial">An object of model property name/value pairs (optional)</param>
        void DatasetGroupControllerUpdateById(string id, DatasetGroupPartial datasetGroupPartial = null);

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="id">Model id</param>
        /// <param name="datasetGroupPartial">An object of model property name/value pairs (optional)</param>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> DatasetGroupControllerUpdateByIdWithHttpInfo(string id, DatasetGroupPartial datasetGroupPartial = null);
    }
}
