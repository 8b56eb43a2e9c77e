/*
 * Assembles AI model version repositories backed by files in a directory. Both repository methods
 * pair an image-manager delegate with a FilePersistenceService. That service stores AiModelVersion
 * objects under the given extension through the JSON service from CreateSerializationService. The
 * import/export variant also adds a ConversionService and a JSON serializer for the AiModel DTO,
 * which is the form read from and written into exchange archives.
 */
using ContainerApps.AiModels.Zenrelio.Conversion;
using ContainerApps.AiModels.Data;
using ContainerApps.AiModels.Repository;
using ContainerApps.AiModels.Repository.ImportExport;
using ContainerApps.Model.Requirements;
using ContainerApps.Containers;
using ContainerApps.Repository;
using ContainerApps.Repository.Serialization.Json;
using ContainerApps.Repository.Serialization;
using System;
using Zenrelio.AiModel.Models.V100;
using AiModelVersion = ContainerApps.AiModels.Data.AiModelVersion;
using AiModel = Zenrelio.AiModel.Models.V100.AiModel;
using System.IO.Abstractions;
using System.Linq;

namespace ContainerApps.AiModels.Factories
{
    public static class RepositoryFactory
    {
		[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
		public static IAiModelRepository CreateFileRepository(Func<IImageManager> getImageManager, IFileSystem fileSystem, IDirectoryInfo directory, string containerAppFileExtension)
        {
            var serializationService = CreateSerializationService();

            var persistenceService = new FilePersistenceService<AiModelVersion>(containerAppFileExtension, directory, serializationService, fileSystem);

            return new AiModelRepository(getImageManager, persistenceService);
        }

        [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public static ISerializationService<AiModelVersion> CreateSerializationService()
        {
            // the requirements are an interface, so we need to tell the serializer what to do with the concrete implementation.
            var converters = DefaultJsonConverters.DefaultConverters;
            converters.Add(new InterfaceConverterFactory<Requirements, IRequirements>());
            return new JsonSerializationService<AiModelVersion>(converters.ToArray());
        }

		[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
		public static IAiModelRepositoryWithImportExport CreateFileRepositoryWithImportExport(Func<IImageManager> getImageManager, IFileSystem fileSystem, IDirectoryInfo directory, string containerAppFileExtension)
        {
            var conversionService = new ConversionService();
            // Constructed without the converters passed to the stored-version serializer, since it
            // handles the exchange DTO rather than stored versions.
            var dtoSerializationService = new JsonSerializationService<AiModel>();
            var serializationService = CreateSerializationService();

            // Uses the same persistence setup as CreateFileRepository, so with the same directory
            // and extension both repository kinds read and write the same stored files.
            var persistenceService = new FilePersistenceService<AiModelVersion>(containerAppFileExtension, directory, serializationService, fileSystem);

            return new AiModelRepositoryWithZipImportExport(conversionService, dtoSerializationService, getImageManager, persistenceService);
        }
    }
}
