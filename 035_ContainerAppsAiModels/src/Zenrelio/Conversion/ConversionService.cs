/*
 * Converts AI model data in both directions between the V100 transfer objects and the internal
 * Data types. Incoming, a model DTO becomes a parent Data.AiModel, and one chosen version is built
 * against that parent. The GPU flag is taken out of the version's property map into a Requirements
 * object. Outgoing, versions that share one parent are regrouped into a single model DTO, and a
 * GPU requirement is written back into a copy of the properties under the same key. Only
 * RestApiSpec converts outward; any other exposed API type throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContainerApps.AiModels.Data;
using ContainerApps.Model.API;
using ContainerApps.Model.API.REST;
using ContainerApps.Model.Requirements;
using Zenrelio.AiModel;
using Zenrelio.AiModel.Models.V100;

namespace ContainerApps.AiModels.Zenrelio.Conversion
{
    public class ConversionService : IConversionService
    {
        public Data.AiModelVersion FromAiModelDTO(global::Zenrelio.AiModel.Models.V100.AiModel aiModelDTO, Guid aiModelVersionId)
        {
            // A null model gives null here and so raises the same KeyNotFoundException as an
            // unknown version id; the parent Data.AiModel is built only after the version is
            // found.
            var modelVersion = aiModelDTO?.Versions.FirstOrDefault(v => v.Id == aiModelVersionId);
            if (modelVersion == null) throw new KeyNotFoundException($"Ai model does not contain a version with id {aiModelVersionId}");

            return FromAiModelVersionDTO(modelVersion, FromAiModelDTO(aiModelDTO));
        }

        public Data.AiModelVersion FromAiModelVersionDTO(global::Zenrelio.AiModel.Models.V100.AiModelVersion aiModelVersionDTO, Data.AiModel parent)
        {
            // GetRequirements runs before construction so the GPU key is already stripped from the
            // properties the version stores.
            var requirements = GetRequirements(aiModelVersionDTO, out IDictionary<string, string> properties);
            return new Data.AiModelVersion(parent,
                                           aiModelVersionDTO.Id,
                                           aiModelVersionDTO.ParentVersionId,
                                           aiModelVersionDTO.Name,
                                           aiModelVersionDTO.ImageName,
                                           aiModelVersionDTO.ImageTag,
                                           aiModelVersionDTO.CreatedAt,
                                           aiModelVersionDTO.CreatedBy,
                                           aiModelVersionDTO.Apis.Select(FromApiInfoDTO).ToArray(),
                                           requirements,
                                           properties);
        }

        /// <summary>
        /// Maps only Id, Name and Categories; versions are attached separately through
        /// FromAiModelVersionDTO.
        /// </summary>
        public Data.AiModel FromAiModelDTO(global::Zenrelio.AiModel.Models.V100.AiModel aiModelDTO)
        {
            return new Data.AiModel
            {
                Id = aiModelDTO.Id,
                Name = aiModelDTO.Name,
                Categories = aiModelDTO.Categories,
            };
        }

        public global::Zenrelio.AiModel.Models.V100.AiModel ToAiModelDTO(IEnumerable<Data.AiModelVersion> aiModelVersions)
        {
            // A null sequence throws without a message, while an empty one gets the message on the
            // next line.
            if (aiModelVersions == null) throw new ArgumentException();
            if (!aiModelVersions.Any()) throw new ArgumentException("At least one element is required.");

            // The throw here catches a first element that is null or has no ParentModel; emptiness
            // was already rejected above.
            var parent = aiModelVersions.FirstOrDefault()?.ParentModel ?? throw new ArgumentException("At least one element is required.");
            // Parents are compared by Id only, so distinct instances with equal Ids pass; the
            // model fields come from the first element's parent.
            if (aiModelVersions.Any(a => a.ParentModel.Id != parent.Id)) throw new ArgumentException("All elements must have the share the same parent.");

            return new global::Zenrelio.AiModel.Models.V100.AiModel
            {
                Id = parent.Id,
                Categories = parent.Categories,
                Name = parent.Name,
                Versions = aiModelVersions.Select(ToAiModelVersionDTO).ToArray(),
            };
        }

        public global::Zenrelio.AiModel.Models.V100.AiModelVersion ToAiModelVersionDTO(Data.AiModelVersion modelVersion)
        {
            var converted = new global::Zenrelio.AiModel.Models.V100.AiModelVersion
            {
                Id = modelVersion.Id,
                ParentVersionId = modelVersion.ParentVersionId,
                Name = modelVersion.Name,
                ImageName = modelVersion.ImageName,
                ImageTag = modelVersion.ImageTag,
                CreatedAt = modelVersion.CreatedAt,
                CreatedBy = modelVersion.CreatedBy,
                Apis = modelVersion.Apis.Select(ToApiInfoDTO).ToArray(),
                Properties = modelVersion.Properties == null ? new Dictionary<string, string>() : new Dictionary<string, string>(modelVersion.Properties),
            };

            // Only requirements implementing IGpuRequirement emit the key, e.g. GpuRequired true
            // is stored as "True". Because Add is used, properties that already hold
            // GpuRequiredKey make this throw ArgumentException.
            if (modelVersion.Requirements is IGpuRequirement gpuRequirement)
            {
                converted.Properties.Add(WellKnownConstants.GpuRequiredKey,
                                         gpuRequirement.GpuRequired.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }

            return converted;
        }

        private static Data.Requirements GetRequirements(global::Zenrelio.AiModel.Models.V100.AiModelVersion modelVersion, out IDictionary<string, string> properties)
        {
            // Copying first means the Remove below leaves the DTO's own Properties untouched, and
            // a null map yields an empty dictionary.
            properties = modelVersion.Properties == null ? new Dictionary<string, string>() : new Dictionary<string, string>(modelVersion.Properties);
            var requirements = new Data.Requirements
            {
                GpuRequired = modelVersion.RequiresGpu(),
            };
            // Removing the key keeps the GPU flag in Requirements only, so ToAiModelVersionDTO can
            // add it back without a duplicate.
            properties.Remove(WellKnownConstants.GpuRequiredKey);
            return requirements;
        }

        /// <summary>
        /// Every incoming API becomes a RestApiSpec, whatever its Type value, which is copied
        /// unchanged.
        /// </summary>
        private static IExposedApiSpec FromApiInfoDTO(ApiInfo apiInfoDTO)
        {
            return new RestApiSpec
            {
                Type = apiInfoDTO.Type,
                Version = apiInfoDTO.Version,
                Port = apiInfoDTO.Port,
                Inputs = apiInfoDTO.Inputs.Select(FromInputOutputDTO).ToArray(),
                Outputs = apiInfoDTO.Outputs.Select(FromInputOutputDTO).ToArray(),
            };
        }

        private static ApiInfo ToApiInfoDTO(IExposedApiSpec exposedApi)
        {
            if (!(exposedApi is RestApiSpec restApiSpec)) throw new NotSupportedException("The exposed API type is not supported.");

            // A null Type or Version throws ArgumentException, while null Inputs or Outputs become
            // empty arrays instead.
            return new ApiInfo
            {
                Type = restApiSpec.Type ?? throw new ArgumentException("Missing API type info."),
                Version = restApiSpec.Version ?? throw new ArgumentException("Missing API version info."),
                Port = restApiSpec.Port,
                Inputs = restApiSpec.Inputs?.Select(ToInputOutputDTO).ToArray() ?? Array.Empty<InputOutput>(),
                Outputs = restApiSpec.Outputs?.Select(ToInputOutputDTO).ToArray() ?? Array.Empty<InputOutput>(),
            };
        }

        private static InputOutputSpecification FromInputOutputDTO(global::Zenrelio.AiModel.Models.V100.InputOutput inputOutputDTO)
        {
            // The first constructor argument is always 0 here; only Label and Specification come
            // from the DTO.
            return new InputOutputSpecification(0, inputOutputDTO.Label, inputOutputDTO.Specification);
        }
        /// <summary>
        /// Only Label and Specification reach the DTO, so nothing else held by the specification is
        /// carried across.
        /// </summary>
        private static InputOutput ToInputOutputDTO(InputOutputSpecification inputOutputSpecification)
        {
            return new InputOutput
            {
                Label = inputOutputSpecification.Label,
                Specification = inputOutputSpecification.Specification
            };
        }
    }
}
