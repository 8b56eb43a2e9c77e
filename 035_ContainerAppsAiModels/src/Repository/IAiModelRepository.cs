/*
 * A repository of AI model versions that can also fetch or delete all versions sharing one parent
 * model id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using ContainerApps.AiModels.Data;
using ContainerApps.Repository;

namespace ContainerApps.AiModels.Repository
{
    public interface IAiModelRepository : IRepository<AiModelVersion>, IDisposable
    {
        Task<IEnumerable<AiModelVersion>> GetByParentIdAsync(Guid parentModelId);
        Task DeleteByParentIdAsync(Guid parentModelId);
    }
}
