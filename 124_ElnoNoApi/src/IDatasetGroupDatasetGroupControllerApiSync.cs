using System.Collections.Generic;
using RestSharp;
using ElnoNo.Client;
using ElnoNo.Model;

namespace ElnoNo.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public interface IDatasetGroupDatasetGroupControllerApiSync : IApiAccessor
    {
        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="id">PersistedModel id</param>
        /// <returns>List&lt;DatasetGroup&gt;</returns>
        List<DatasetGroup> DatasetGroupDatasetGroupControllerGetDatasetGroup(string id);

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="id">PersistedModel id</param>
        /// <returns>ApiResponse of List&lt;DatasetGroup&gt;</returns>
        ApiResponse<List<DatasetGroup>> DatasetGroupDatasetGroupControllerGetDatasetGroupWithHttpInfo(string id);
    }
}
