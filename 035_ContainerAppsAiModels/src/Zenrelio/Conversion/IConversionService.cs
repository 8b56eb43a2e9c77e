/*
 * Converts between local AI model records and the V100 DTOs in the global Zenrelio namespace.
 */
using ContainerApps.AiModels.Data;

using System;
using System.Collections.Generic;

namespace ContainerApps.AiModels.Zenrelio.Conversion
{
    public interface IConversionService
    {
        AiModel FromAiModelDTO(global::Zenrelio.AiModel.Models.V100.AiModel aiModelDTO);
        /// <summary>
        /// Builds one model DTO from a set of versions.
        /// </summary>
        global::Zenrelio.AiModel.Models.V100.AiModel ToAiModelDTO(IEnumerable<AiModelVersion> aiModelVersions);
        AiModelVersion FromAiModelDTO(global::Zenrelio.AiModel.Models.V100.AiModel aiModelDTO, Guid aiModelVersionId);
        global::Zenrelio.AiModel.Models.V100.AiModelVersion ToAiModelVersionDTO(AiModelVersion modelversion);
        /// <summary>
        /// Maps a version DTO, given its parent model.
        /// </summary>
        AiModelVersion FromAiModelVersionDTO(global::Zenrelio.AiModel.Models.V100.AiModelVersion aiModelVersionDTO, AiModel parent);       
    }
}
