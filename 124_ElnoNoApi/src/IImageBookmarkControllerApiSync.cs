using System.Collections.Generic;
using ElnoNo.Client;
using ElnoNo.Model;

namespace ElnoNo.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// Provided interface which allows mocking
    /// </summary>
    public interface IImageBookmarkControllerApiSync : IApiAccessor
    {
        #region Synchronous Operations
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>Bookmark</returns>
        Bookmark ImageBookmarkControllerCreate (string guid, NewBookmarkInImage newBookmarkInImage = default);

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of Bookmark</returns>
        ApiResponse<Bookmark> ImageBookmarkControllerCreateWithHttpInfo (string guid, NewBookmarkInImage newBookmarkInImage = default);
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>LoopbackCount</returns>
        LoopbackCount ImageBookmarkControllerDelete (string guid, string bookmarkguid);

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of LoopbackCount</returns>
        ApiResponse<LoopbackCount> ImageBookmarkControllerDeleteWithHttpInfo (string guid, string bookmarkguid);
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>List<Bookmark></returns>
        List<Bookmark> ImageBookmarkControllerFind (string guid, Dictionary<string, object> filter = default);

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of List<Bookmark></returns>
        ApiResponse<List<Bookmark>> ImageBookmarkControllerFindWithHttpInfo (string guid, Dictionary<string, object> filter = default);
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>LoopbackCount</returns>
        LoopbackCount ImageBookmarkControllerUpdateById (string guid, string bookmarkguid, Dictionary<string, object> where = default, BookmarkPartialExcludingImageGuidGuidCreateTimeUpdateTimeCreateUserGuidUpdateUserGuid bookmarkPartialExcludingImageGuidGuidCreateTimeUpdateTimeCreateUserGuidUpdateUserGuid = default);

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of LoopbackCount</returns>
        ApiResponse<LoopbackCount> ImageBookmarkControllerUpdateByIdWithHttpInfo (string guid, string bookmarkguid, Dictionary<string, object> where = default, BookmarkPartialExcludingImageGuidGuidCreateTimeUpdateTimeCreateUserGuidUpdateUserGuid bookmarkPartialExcludingImageGuidGuidCreateTimeUpdateTimeCreateUserGuidUpdateUserGuid = default);
        #endregion Synchronous Operations
    }
}
