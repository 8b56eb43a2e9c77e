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
    public interface IDatasetGroupDatasetGroupControllerApiAsync : IApiAccessor
    {
        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="id">PersistedModel id</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of List&lt;DatasetGroup&gt;</returns>
        System.Threading.Tasks.Task<List<DatasetGroup>> DatasetGroupDatasetGroupControllerGetDatasetGroupAsync(string id, CancellationToken cancellationToken = default(CancellationToken));

        /// <exception cref="ApiException">Thrown when fails to make API call</exception>
        /// <param name="id">PersistedModel id</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (List&lt;DatasetGroup&gt;)</returns>
        System.Threading.Tasks.Task<ApiResponse<List<DatasetGroup>>> DatasetGroupDatasetGroupControllerGetDatasetGroupWithHttpInfoAsync(string id, CancellationToken cancellationToken = default(CancellationToken));
    }
}
