using ContainerApps.AiModels.Data;
using ContainerApps.Repository.ImportExport;

namespace ContainerApps.AiModels.Repository.ImportExport
{
    /// <summary>
    /// The AI model repository that also imports and exports model versions as zip files
    /// (metadata.json and the container image of each version).
    /// </summary>
    public interface IAiModelRepositoryWithImportExport : IAiModelRepository, IRepositoryWithImportExport<AiModelVersion>
    {
    }
}
