using System.Collections.Generic;
using System.Threading.Tasks;
using Refit;

namespace Zenrelio.AiModel.Store.V100
{
    /// <summary>
    /// Every call sends a bearer Authorization header unless a method overrides the header.
    /// </summary>
    [Headers("Authorization: Bearer")]
    public interface IAiModelStore
    {

        /// <summary>
        ///     Get AiModelStore version (base API version)
        /// </summary>
        [Get("/api/versions")]
        [Headers("Authorization:")]
        Task<ApiVersionInfo[]> GetVersionAsync();

        /// <summary>
        ///     Get all AI models
        /// </summary>
        [Get("/api/v1/ai-models")]
        Task<IList<Models.V100.AiModel>> GetAiModelsAsync();
    }
}
