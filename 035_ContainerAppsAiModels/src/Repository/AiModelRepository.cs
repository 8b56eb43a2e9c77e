/*
 * Adds parent-model queries to the generic AiModelVersion repository by loading every stored
 * version and filtering in memory.
 */
using ContainerApps.AiModels.Data;
using ContainerApps.Containers;
using ContainerApps.Repository;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ContainerApps.AiModels.Repository
{
    public class AiModelRepository : Repository<AiModelVersion>, IAiModelRepository
    {
        public AiModelRepository(Func<IImageManager> getImageManager, IPersistenceService<AiModelVersion> persistanceService) : base(getImageManager, persistanceService)
        {
        }

		public async Task<IEnumerable<AiModelVersion>> GetByParentIdAsync(Guid parentModelId)
        {
            var aiModelVersions = await GetAllAsync().ConfigureAwait(false);

            // Where is deferred, so the parent filter runs each time the caller enumerates the
            // result.
            return aiModelVersions.Where(c => c.ParentModel.Id == parentModelId);
        }

		public async Task DeleteByParentIdAsync(Guid parentModelId)
        {
            var aiModelVersions = await GetByParentIdAsync(parentModelId);

            // Versions are deleted one at a time; if one delete throws, the versions already
            // deleted stay deleted and the rest are kept.
            foreach (var aiModelVersion in aiModelVersions)
            {
                await DeleteByIdAsync(aiModelVersion.Id);
            }
        }
    }
}
