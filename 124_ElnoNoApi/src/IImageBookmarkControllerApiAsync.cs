using System.Collections.Generic;
using System.Threading.Tasks;
using ElnoNo.Client;
using ElnoNo.Model;

namespace ElnoNo.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// Provided interface which allows mocking
    /// </summary>
    public interface IImageBookmarkControllerApiAsync : IApiAccessor
    {
        #region Asynchronous Operations
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of Bookmark</returns>
        System.Threading.Tasks.Task<Bookmark> ImageBookmarkControllerCreateAsync (string guid, NewBookmarkInImage newBookmarkInImage = default, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (Bookmark)</returns>
        System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<Bookmark>> ImageBookmarkControllerCreateWithHttpInfoAsync (string guid, NewBookmarkInImage newBookmarkInImage = default, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of LoopbackCount</returns>
        System.Threading.Tasks.Task<LoopbackCount> ImageBookmarkControllerDeleteAsync (string guid, string bookmarkguid, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (LoopbackCount)</returns>
        System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<LoopbackCount>> ImageBookmarkControllerDeleteWithHttpInfoAsync (string guid, string bookmarkguid, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of List<Bookmark></returns>
        System.Threading.Tasks.Task<List<Bookmark>> ImageBookmarkControllerFindAsync (string guid, Dictionary<string, object> filter = default, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (List<Bookmark>)</returns>
        System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<List<Bookmark>>> ImageBookmarkControllerFindWithHttpInfoAsync (string guid, Dictionary<string, object> filter = default, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of LoopbackCount</returns>
        System.Threading.Tasks.Task<LoopbackCount> ImageBookmarkControllerUpdateByIdAsync (string guid, string bookmarkguid, Dictionary<string, object> where = default, BookmarkPartialExcludingImageGuidGuidCreateTimeUpdateTimeCreateUserGuidUpdateUserGuid bookmarkPartialExcludingImageGuidGuidCreateTimeUpdateTimeCreateUserGuidUpdateUserGuid = default, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <param name="cancellationToken">Cancellation Token to cancel the request.</param>
        /// <returns>Task of ApiResponse (LoopbackCount)</returns>
        System.Threading.Tasks.Task<ElnoNo.Client.ApiResponse<LoopbackCount>> ImageBookmarkControllerUpdateByIdWithHttpInfoAsync (string guid, string bookmarkguid, Dictionary<string, object> where = default, BookmarkPartialExcludingImageGuidGuidCreateTimeUpdateTimeCreateUserGuidUpdateUserGuid bookmarkPartialExcludingImageGuidGuidCreateTimeUpdateTimeCreateUserGuidUpdateUserGuid = default, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
        #endregion Asynchronous Operations
    }
}
