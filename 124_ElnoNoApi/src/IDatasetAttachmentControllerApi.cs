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
    public interface IDatasetAttachmentControllerApiAsync : IApiAccessor
    {
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of Attachment</returns>
        System.Threading.Tasks.Task<Attachment> DatasetAttachmentControllerCreateAsync(string guid, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (Attachment)</returns>
        System.Threading.Tasks.Task<ApiResponse<Attachment>> DatasetAttachmentControllerCreateWithHttpInfoAsync(string guid, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        /// <summary>
        /// Deletes all attachments of a dataset that match the specified where filter.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of LoopbackCount</returns>
        System.Threading.Tasks.Task<LoopbackCount> DatasetAttachmentControllerDeleteAsync(string guid, Dictionary<string, object> where = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <summary>
        /// Deletes all attachments of a dataset that match the specified where filter.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (LoopbackCount)</returns>
        System.Threading.Tasks.Task<ApiResponse<LoopbackCount>> DatasetAttachmentControllerDeleteWithHttpInfoAsync(string guid, Dictionary<string, object> where = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of void</returns>
        System.Threading.Tasks.Task DatasetAttachmentControllerDownloadAttachmentAsync(string atguid, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse</returns>
        System.Threading.Tasks.Task<ApiResponse<Object>> DatasetAttachmentControllerDownloadAttachmentWithHttpInfoAsync(string atguid, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        /// <summary>
        /// Find all instances of the model matched by filter from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter">Filter defining fields, where, include, order, offset, and limit - must be a JSON-encoded string ({\&quot;something\&quot;:\&quot;value\&quot;}) (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of List&lt;Attachment&gt;</returns>
        System.Threading.Tasks.Task<List<Attachment>> DatasetAttachmentControllerFindAsync(string guid, Dictionary<string, object> filter = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <summary>
        /// Find all instances of the model matched by filter from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter">Filter defining fields, where, include, order, offset, and limit - must be a JSON-encoded string ({\&quot;something\&quot;:\&quot;value\&quot;}) (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (List&lt;Attachment&gt;)</returns>
        System.Threading.Tasks.Task<ApiResponse<List<Attachment>>> DatasetAttachmentControllerFindWithHttpInfoAsync(string guid, Dictionary<string, object> filter = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        /// <summary>
        /// Patch attributes for all attachments settings of this dataset matching the where filter.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <param name="attachmentPartial">An object of model property name/value pairs (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of LoopbackCount</returns>
        System.Threading.Tasks.Task<LoopbackCount> DatasetAttachmentControllerPatchAsync(string guid, Dictionary<string, object> where = null, AttachmentPartial attachmentPartial = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <summary>
        /// Patch attributes for all attachments settings of this dataset matching the where filter.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <param name="attachmentPartial">An object of model property name/value pairs (optional)</param>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (LoopbackCount)</returns>
        System.Threading.Tasks.Task<ApiResponse<LoopbackCount>> DatasetAttachmentControllerPatchWithHttpInfoAsync(string guid, Dictionary<string, object> where = null, AttachmentPartial attachmentPartial = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
    }

    /// <summary>
    ///  Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public interface IDatasetAttachmentControllerApiSync : IApiAccessor
    {
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Attachment</returns>
        Attachment DatasetAttachmentControllerCreate(string guid);

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of Attachment</returns>
        ApiResponse<Attachment> DatasetAttachmentControllerCreateWithHttpInfo(string guid);
        /// <summary>
        /// Deletes all attachments of a dataset that match the specified where filter.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <returns>LoopbackCount</returns>
        LoopbackCount DatasetAttachmentControllerDelete(string guid, Dictionary<string, object> where = null);

        /// <summary>
        /// Deletes all attachments of a dataset that match the specified where filter.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <returns>ApiResponse of LoopbackCount</returns>
        ApiResponse<LoopbackCount> DatasetAttachmentControllerDeleteWithHttpInfo(string guid, Dictionary<string, object> where = null);
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        void DatasetAttachmentControllerDownloadAttachment(string atguid);

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> DatasetAttachmentControllerDownloadAttachmentWithHttpInfo(string atguid);
        /// <summary>
        /// Find all instances of the model matched by filter from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter">Filter defining fields, where, include, order, offset, and limit - must be a JSON-encoded string ({\&quot;something\&quot;:\&quot;value\&quot;}) (optional)</param>
        /// <returns>List&lt;Attachment&gt;</returns>
        List<Attachment> DatasetAttachmentControllerFind(string guid, Dictionary<string, object> filter = null);

        /// <summary>
        /// Find all instances of the model matched by filter from the data source.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="filter">Filter defining fields, where, include, order, offset, and limit - must be a JSON-encoded string ({\&quot;something\&quot;:\&quot;value\&quot;}) (optional)</param>
        /// <returns>ApiResponse of List&lt;Attachment&gt;</returns>
        ApiResponse<List<Attachment>> DatasetAttachmentControllerFindWithHttpInfo(string guid, Dictionary<string, object> filter = null);
        /// <summary>
        /// Patch attributes for all attachments settings of this dataset matching the where filter.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <param name="attachmentPartial">An object of model property name/value pairs (optional)</param>
        /// <returns>LoopbackCount</returns>
        LoopbackCount DatasetAttachmentControllerPatch(string guid, Dictionary<string, object> where = null, AttachmentPartial attachmentPartial = null);

        /// <summary>
        /// Patch attributes for all attachments settings of this dataset matching the where filter.
        /// </summary>
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="where">Criteria to match model instances (optional)</param>
        /// <param name="attachmentPartial">An object of model property name/value pairs (optional)</param>
        /// <returns>ApiResponse of LoopbackCount</returns>
        ApiResponse<LoopbackCount> DatasetAttachmentControllerPatchWithHttpInfo(string guid, Dictionary<string, object> where = null, AttachmentPartial attachmentPartial = null);
    }
}
