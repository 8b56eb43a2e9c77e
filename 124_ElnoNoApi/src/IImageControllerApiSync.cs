using System;
using System.Collections.Generic;
using ElnoNo.Client;
using ElnoNo.Model;

namespace ElnoNo.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// Provided interface which allows mocking
    /// </summary>
    public interface IImageControllerApiSync : IApiAccessor
    {
        #region Synchronous Operations
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>LoopbackCount</returns>
        LoopbackCount ImageControllerCount (Dictionary<string, object> where = default);

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of LoopbackCount</returns>
        ApiResponse<LoopbackCount> ImageControllerCountWithHttpInfo (Dictionary<string, object> where = default);
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ImageWithRelations</returns>
        ImageWithRelations ImageControllerCreate (ImageExcludingGuid imageExcludingGuid = default);

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of ImageWithRelations</returns>
        ApiResponse<ImageWithRelations> ImageControllerCreateWithHttpInfo (ImageExcludingGuid imageExcludingGuid = default);
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        void ImageControllerDeleteById (string guid);

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> ImageControllerDeleteByIdWithHttpInfo (string guid);
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>List<ImageWithRelations></returns>
        List<ImageWithRelations> ImageControllerFind (ImageFilter filter = default);

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of List<ImageWithRelations></returns>
        ApiResponse<List<ImageWithRelations>> ImageControllerFindWithHttpInfo (ImageFilter filter = default);
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ImageWithRelations</returns>
        ImageWithRelations ImageControllerFindById (string guid);

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of ImageWithRelations</returns>
        ApiResponse<ImageWithRelations> ImageControllerFindByIdWithHttpInfo (string guid);
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>List<Object></returns>
        List<Object> ImageControllerGetTile (string guid);

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of List<Object></returns>
        ApiResponse<List<Object>> ImageControllerGetTileWithHttpInfo (string guid);
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        void ImageControllerReplaceById (string guid, Image image = default);

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> ImageControllerReplaceByIdWithHttpInfo (string guid, Image image = default);
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>LoopbackCount</returns>
        LoopbackCount ImageControllerUpdateAll (Dictionary<string, object> where = default, ImagePartial imagePartial = default);

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of LoopbackCount</returns>
        ApiResponse<LoopbackCount> ImageControllerUpdateAllWithHttpInfo (Dictionary<string, object> where = default, ImagePartial imagePartial = default);
        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        void ImageControllerUpdateById (string guid, ImagePartial imagePartial = default);

        /// <exception cref="ElnoNo.Client.ApiException">Thrown when fails to make API call</exception>
        /// <returns>ApiResponse of Object(void)</returns>
        ApiResponse<Object> ImageControllerUpdateByIdWithHttpInfo (string guid, ImagePartial imagePartial = default);
        #endregion Synchronous Operations
    }
}
