/*
 * Loads AI model versions from a remote model store through a Refit REST client and converts the
 * store's DTOs into internal AiModelVersion objects. The client is built lazily, either from a URL
 * and an API-key delegate, or taken as given through the internal constructor. GetAll flattens
 * every model's versions into one list, with each version linked to its converted parent.
 * CheckServerCompatibilityAsync separately verifies that the store advertises the API version this
 * class expects.
 */
using Zenrelio.AiModel.Models.V100;
using AiModelVersion = ContainerApps.AiModels.Data.AiModelVersion;
using Zenrelio.AiModel.Store;
using Zenrelio.AiModel.Store.V100;
using ContainerApps.AiModels.Zenrelio.Conversion;
using ContainerApps.AiModels.Data;
using ContainerApps.Store;
using Refit;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace ContainerApps.AiModels.Zenrelio.Store
{
    /// <inheritdoc cref="IContainerAppStore{T}"/>
    public class AiModelStore : IContainerAppStore<AiModelVersion>
    {
        /// <summary>
        /// Must appear among the versions the store reports, or CheckServerCompatibilityAsync
        /// throws NotSupportedException.
        /// </summary>
        private const string SupportedStoreApiVersion = "v1";
        private readonly Lazy<IAiModelStore> aiModelStore;
        private readonly IConversionService conversionService;

        /// <summary>
        /// Initializes a new instance of the <see cref="AiModelStore"/> class.
        /// </summary>
        /// <param name="modelStoreUrl">Model store url.</param>
        /// <param name="getApiKey">Function to provide API key for the given model registry.</param>
        /// <param name="conversionService">Conversion from DTO objects to internal representation.</param>
        public AiModelStore(string modelStoreUrl, Func<string> getApiKey, IConversionService conversionService)
        {
            if (string.IsNullOrEmpty(modelStoreUrl))
            {
                throw new ArgumentNullException(nameof(modelStoreUrl));
            }

            if (getApiKey == null)
            {
                throw new ArgumentNullException(nameof(getApiKey));
            }

            // The URL and the key delegate are captured here, but no client exists until
            // aiModelStore.Value is first read.
            aiModelStore = new Lazy<IAiModelStore>(() => CreateModelStoreClient(modelStoreUrl, getApiKey));
            this.conversionService = conversionService ?? throw new ArgumentNullException(nameof(conversionService));
        }

        internal AiModelStore(IAiModelStore aiModelStore, IConversionService conversionService)
        {
            if (aiModelStore == null)
            {
                throw new ArgumentNullException(nameof(aiModelStore));
            }

            // Wrapping the given client keeps both constructors on the same Lazy path.
            this.aiModelStore = new Lazy<IAiModelStore>(() => aiModelStore);
            this.conversionService = conversionService ?? throw new ArgumentNullException(nameof(conversionService));
        }

        /// <inheritdoc/>
        public async Task<IEnumerable<AiModelVersion>> GetAll()
        {
            List<AiModelVersion> result = new List<AiModelVersion>();

            var models = await aiModelStore.Value.GetAiModelsAsync();

            foreach (var model in models)
            {
                // Each model's parent is converted once, and that same instance is passed to every
                // one of its versions.
                var parent = conversionService.FromAiModelDTO(model);
                // Select is deferred, but AddRange enumerates it immediately, so conversion
                // happens within this iteration.
                var modelsVersions = model.Versions.Select(x => conversionService.FromAiModelVersionDTO(x, parent));
                result.AddRange(modelsVersions);
            }

            return result;
        }

        internal async Task CheckServerCompatibilityAsync()
        {
            var storeInfo = await aiModelStore.Value.GetVersionAsync();
            var supportedAPIs = storeInfo.Select(v => v.Version);

            if (!supportedAPIs.Contains(SupportedStoreApiVersion))
            {
                throw new NotSupportedException(string.Format(Resources.ResourceStrings.ModelStoreVersionNotSupported, SupportedStoreApiVersion));
            }
        }

        private IAiModelStore CreateModelStoreClient(string modelStoreUrl, Func<string> getApiKey)
        {
            // The getter calls getApiKey each time Refit asks for an authorization value, so the
            // key is read per request rather than fixed when the client is built.
            var settings = new RefitSettings
            {
                AuthorizationHeaderValueGetter = (_, __) => new ValueTask<string>(getApiKey()),
            };
            return RestService.For<IAiModelStore>(modelStoreUrl, settings);
        }
    }
}
