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
    public interface IDatasetDatasetGroupControllerApiAsync : IApiAccessor
    {
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of List&lt;DatasetGroup&gt;</returns>
        System.Threading.Tasks.Task<List<DatasetGroup>> DatasetDatasetGroupControllerGetDatasetGroupAsync(string id, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (List&lt;DatasetGroup&gt;)</returns>
        System.Threading.Tasks.Task<ApiResponse<List<DatasetGroup>>> DatasetDatasetGroupControllerGetDatasetGroupWithHttpInfoAsync(string id, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
    }

    /// <summary>
    ///  Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public interface IDatasetDatasetGroupControllerApiSync : IApiAccessor
    {
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>List&lt;DatasetGroup&gt;</returns>
        List<DatasetGroup> DatasetDatasetGroupControllerGetDatasetGroup(string id);

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of List&lt;DatasetGroup&gt;</returns>
        ApiResponse<List<DatasetGroup>> DatasetDatasetGroupControllerGetDatasetGroupWithHttpInfo(string id);
    }
}
