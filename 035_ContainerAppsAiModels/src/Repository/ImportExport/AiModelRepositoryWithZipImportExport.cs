/*
 * Adds zip-based import and export of AI model versions to the file repository. Export writes one
 * archive per version: first a metadata.json entry holding the version converted to the AiModel
 * DTO, then a .tar entry named after the version's Id that holds its container image. Import reads
 * metadata.json back and treats every .tar entry as one version. For each entry it matches the
 * file name to a DTO version, loads the image and commits the converted version. Import failures
 * are collected per entry instead of stopping the whole import.
 */
using ContainerApps.AiModels.Zenrelio.Conversion;
using ContainerApps.AiModels.Data;
using ContainerApps.Containers;
using ContainerApps.Repository;
using ContainerApps.Repository.ImportExport;
using ContainerApps.Repository.Serialization;
using ContainerApps.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Zenrelio.AiModel.Models.V100;
using AiModel = Zenrelio.AiModel.Models.V100.AiModel;
using AiModelVersion = ContainerApps.AiModels.Data.AiModelVersion;

namespace ContainerApps.AiModels.Repository.ImportExport
{
    public class AiModelRepositoryWithZipImportExport : AiModelRepository, IAiModelRepositoryWithImportExport
    {
        private const string MetadataEntryName = "metadata.json";
        private const string ContainerImageEntryExtension = ".tar";
        /// <summary>
        /// Used only in the error message when metadata.json cannot be deserialized.
        /// </summary>
        private const string SupportedDtoFormat = "1.0.0";

        private readonly ISerializationService<AiModel> dtoSerializationService;
        private readonly IConversionService conversionService;
        /// <summary>
        /// Created on first use, so the image manager is built only when an image is loaded or
        /// saved.
        /// </summary>
        private readonly Lazy<IImageManager> imageManager;

        public AiModelRepositoryWithZipImportExport(IConversionService conversionService, ISerializationService<AiModel> dtoSerializationService, Func<IImageManager> getImageManager, IPersistenceService<AiModelVersion> persistanceService)
            : base(getImageManager, persistanceService)
        {
            if (getImageManager == null)
            {
                throw new ArgumentNullException(nameof(getImageManager));
            }

            imageManager = new Lazy<IImageManager>(getImageManager);

            this.conversionService = conversionService ?? throw new ArgumentNullException(nameof(conversionService));
            this.dtoSerializationService = dtoSerializationService ?? throw new ArgumentNullException(nameof(dtoSerializationService));
        }

        public async Task<ImportResult> Import(Stream sourceStream, Action<BasicProgress> progressHandler, CancellationToken cancellationToken)
        {
            if (sourceStream == null)
            {
                throw new ArgumentNullException(nameof(sourceStream));
            }

            var result = await ImportCore(sourceStream, progressHandler, cancellationToken);
            return result;
        }

		public async Task Export(Guid containerAppId, Stream targetStream, CancellationToken cancellationToken)
        {
            if (targetStream == null)
            {
                throw new ArgumentNullException(nameof(targetStream));
            }

            var aiModelVersion = await GetByIdAsync(containerAppId);
            if (aiModelVersion == null)
            {
                throw new KeyNotFoundException($"Ai model version with id {containerAppId} does not exist");
            }

            // With leaveOpen set to true, disposing the archive finishes the zip in targetStream
            // without closing it, so the caller still owns the stream.
            using (var archive = new ZipArchive(targetStream, ZipArchiveMode.Create, true, Encoding.UTF8))
            {
                // Metadata is written first, so a version without a parent model fails before any
                // image is saved.
                WriteAiModelVersion(archive, aiModelVersion);
                await WriteContainerImage(archive, aiModelVersion, cancellationToken);
            }
        }

        private async Task<ImportResult> ImportCore(Stream sourceStream, Action<BasicProgress> progressHandler, CancellationToken cancellationToken)
        {
            using (var archive = new ZipArchive(sourceStream, ZipArchiveMode.Read, true, Encoding.UTF8))
            {
                using (var containerAppStream = OpenEntry(archive, MetadataEntryName))
                {
                    // A null result from the DTO serializer is reported as an unsupported format
                    // naming version 1.0.0.
                    var aiModelDTO = dtoSerializationService.LoadFromStream(containerAppStream) ?? throw new NotSupportedException(string.Format(Resources.ResourceStrings.ImportFormatNotSupported, SupportedDtoFormat));
                    // The extension check is exact and case-sensitive, so "x.TAR" is not picked
                    // up; entries inside folders also count, because Name excludes the folder
                    // path.
                    var containerImageEntries = archive.Entries.Where(e => Path.GetExtension(e.Name) == ContainerImageEntryExtension);

                    if (!containerImageEntries.Any())
                    {
                        throw new FileNotFoundException(Resources.ResourceStrings.MissingImageContainerFile);
                    }

                    var successfull = new List<Guid>();
                    var unsuccessfull = new List<string>();
                    // Each .tar entry is handled on its own: any exception from matching, image
                    // loading or committing becomes one message in the unsuccessful list, and the
                    // loop moves on to the next entry.
                    foreach (var containerImageEntry in containerImageEntries)
                    {
                        try
                        {
                            var aiModelVersion = GetVersionToImport(containerImageEntry.Name, aiModelDTO);

                            await LoadContainerImage(containerImageEntry, aiModelVersion, progressHandler, cancellationToken);
                            // The commit happens only after the image has loaded, so a failed
                            // image load leaves no stored version for that entry.
                            await OfflineCommitAsync(aiModelVersion);
                            successfull.Add(aiModelVersion.Id);
                        }
                        catch (Exception ex)
                        {
                            unsuccessfull.Add(ex.Message);
                        }
                    }

                    // With three .tar entries where one fails, the result holds two version Ids
                    // and one error message.
                    return new ImportResult(successfull.ToArray(), unsuccessfull.ToArray());
                }
            }
        }

        private AiModelVersion GetVersionToImport(string containerImageEntryName, AiModel aiModelDTO)
        {
            // Compares the entry name without .tar to each DTO version's Id.ToString(); Export
            // names entries as the version Id followed by .tar, which is the form this lookup
            // expects.
            var aiModelVersionDTO = aiModelDTO.Versions.FirstOrDefault(v => v.Id.ToString() == Path.GetFileNameWithoutExtension(containerImageEntryName));

            if (aiModelVersionDTO is null)
            {
                throw new NotSupportedException($"Container image file {containerImageEntryName} does not correspond to any version of the model.");
            }

            // Converts the DTO with the matched version's Id selected, producing one
            // AiModelVersion.
            return conversionService.FromAiModelDTO(aiModelDTO, aiModelVersionDTO.Id);
        }

        private async Task LoadContainerImage(ZipArchiveEntry archiveEntry, AiModelVersion aiModelVersion, Action<BasicProgress> progressHandler, CancellationToken cancellationToken)
        {
            using (var containerImageStream = archiveEntry.Open())
            {
                // Streams the tar straight from the zip entry into the image manager and passes
                // progress and cancellation through.
                await imageManager.Value.LoadImageFromTarAsync(containerImageStream, progressHandler, cancellationToken);
            }
        }

        private void WriteAiModelVersion(ZipArchive archive, AiModelVersion aiModelVersion)
        {
            if (aiModelVersion.ParentModel is null)
            {
                throw new ArgumentNullException($"No parent found for Ai model version {aiModelVersion.Id}");
            }

            // The DTO is built from a one-element array holding only this version.
            var aiModelDTO = conversionService.ToAiModelDTO(new[] { aiModelVersion });

            var entry = archive.CreateEntry(MetadataEntryName);
            using (var stream = entry.Open())
            {
                dtoSerializationService.WriteToStream(aiModelDTO, stream);
            }
        }

        private async Task WriteContainerImage(ZipArchive archive, AiModelVersion aiModelVersion, CancellationToken cancellationToken)
        {
            var containerImageEntryName = GetContainerImageEntryName(aiModelVersion);

            var entry = archive.CreateEntry(containerImageEntryName);

            using (var stream = entry.Open())
            {
                // The image is looked up by the version's ImageName and ImageTag, then copied into
                // the entry in 81920-byte buffers.
                var containerImage = await imageManager.Value.SaveImageToTarAsync(aiModelVersion.ImageName, aiModelVersion.ImageTag, cancellationToken);
                await containerImage.CopyToAsync(stream, 81920, cancellationToken);
            }
        }

        private static Stream OpenEntry(ZipArchive archive, string entryName)
        {
            var entry = archive.GetEntry(entryName);

            // A missing entry leaves the stream null here, so both a missing entry and a null
            // stream raise FileNotFoundException with the entry name.
            var stream = entry?.Open();

            if (stream == null)
            {
                throw new FileNotFoundException(entryName);
            }

            return stream;
        }

        /// <summary>
        /// Gives "&lt;Id&gt;.tar", the name that GetVersionToImport strips back to the Id on
        /// import.
        /// </summary>
        private static string GetContainerImageEntryName(AiModelVersion aiModelVersion) => $"{aiModelVersion.Id}{ContainerImageEntryExtension}";
    }
}
