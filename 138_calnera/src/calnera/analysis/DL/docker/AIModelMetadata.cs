/*
 * Gathers one model version's metadata from an AiModelSupport instance into a single object and
 * checks whether that metadata makes the model usable. Load reads class names, channel structure,
 * supported pixel types, minimum image size and GPU requirement in one step. Validate runs its
 * checks in a fixed order and reports only the first failure as an error OperationResult.
 * GetModelName joins the parent model's name and the version's name.
 */
using ContainerApps;
using ContainerApps.AiModels;
using ContainerApps.AiModels.Data;
// using ContainerApps.AiModels.Requests;
// using ContainerApps.AiModels.Responses;
// using TeltaTec.CS.Ontology;

namespace calnera.analysis.DL.docker;

public class AIModelMetadata
{
    public string[]? ClassNames { get; set; }
    public string[]? ChannelStructure { get; set; }
    public string[]? SupportedPixelTypes { get; set; }
    public bool RequiresGPU { get; set; }
    public MinimumImageSize? MinImageSize { get; set; }

    /// <summary>
    /// If any getter throws, the values already read are discarded and null is returned, which
    /// Validate then reports as a load failure.
    /// </summary>
    public static AIModelMetadata? Load(calnera.analysis.utils.AiModelSupport aiModelSupport, AiModelVersion modelV)
    {
        try
        {
            return new AIModelMetadata
            {
                ClassNames = aiModelSupport.GetModelVersionOutputClasseNames(modelV),
                ChannelStructure = aiModelSupport.GetModelVersionChannelStructure(modelV),
                SupportedPixelTypes = aiModelSupport.GetModelVersionSupportedPixelTypes(modelV),
                MinImageSize = aiModelSupport.GetModelVersionMinimumAllowedImageSize(modelV),
                RequiresGPU = aiModelSupport.GetModelVersionGPURequirements(modelV)
            };
        }
        catch
        {
            return null;
        }
    }

    public static core.OperationResult Validate(AIModelMetadata? metadata)
    {
        if (metadata == null)
            return core.OperationResult.Error("Couldn't load metadata. Invalid model or model not found!");
        // A null ChannelStructure or SupportedPixelTypes makes the ?.Any() comparison null rather
        // than false, so at this step only empty arrays fail, not missing ones.
        if (metadata.ClassNames == null || metadata.MinImageSize == null || metadata.ChannelStructure?.Any() == false || metadata.SupportedPixelTypes?.Any() == false)
        {
            return core.OperationResult.Error("Incompatible model! Model metadata is missing required properties. \r\nRetrain the model in calnera Cloud to create a compatible model.");
        }
        // The pixel-type check uses the shared AiModelSupportProvider instance, not the
        // AiModelSupport object passed to Load.
        if (!AiModelSupportProvider.AiModelSupport.IsSupportedPixelTypeValid(metadata.SupportedPixelTypes))
            return core.OperationResult.Error("Incompatible model! Model supported pixel type is not valid. \r\nRetrain the model in calnera Cloud to create a compatible model.");
        // Duplicate entries collapse under Distinct, so {"a","a","a"} passes while {"a","b"}
        // fails.
        if (metadata.ChannelStructure?.Distinct().Count() > 1)
            return core.OperationResult.Error("Incompatible model! calnera Pro currently only suports models that have been trained on data with a single pixel type.");

        return core.OperationResult.Ok();
    }
    public static string GetModelName(AiModelVersion modelV)
    {
        // A parent model "Nuclei" with version "v2" gives "Nuclei_v2".
        return modelV.ParentModel.Name + "_" + modelV.Name;
    }
}
