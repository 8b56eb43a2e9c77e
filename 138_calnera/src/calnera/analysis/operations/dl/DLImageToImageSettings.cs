using System.Reflection;
using calnera.analysis.core;
using Newtonsoft.Json;

// ReSharper disable once CheckNamespace

namespace calnera.analysis.operations.dl;

/// <summary>
/// Output settings for models whose prediction is another image; the tiling, range and
/// normalization settings come from the base record.
/// </summary>
[Obfuscation]
public record DLImageToImageSettings : DLONNXSettings
{
    /// <summary>
    /// Voxels below will not be predicted and treated as background.
    /// </summary>
    public float MinPrediction { get; set; }
    /// <summary>
    /// Voxels above will not be predicted and treated as background.
    /// </summary>
    public float MaxPrediction { get; set; }

    /// <summary>
    /// How output should be added.
    /// </summary>
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public VoxelOperationOutputMode OutputMode;

    /// <summary>
    /// OutputMode determines whether this path is used or not. For multi-file outputs (e.g. multiple images and a model store) an exact path is not possible.
    /// </summary>
    public string OutputFilePath;
    /// <summary>
    /// Determines if the output images are added as channels or as new images in the pipeline.
    /// </summary>
    public bool CreateNewChannels;
    /// <summary>
    /// Determines if the output images use all settings from given model or if they can be customized by the user.
    /// </summary>
    public bool CustomizeOutputRange { get; set; }
    /// <summary>
    /// Determines if tile blending should be used. If set to false OutputRange properties have to be set accordingly.
    /// </summary>
    public bool ApplyTileBlending { get; set; }
    /// <summary>
    /// OutputMinValue equals e.g. 0 so the network output value range gets converted to a typical gray value range.
    /// </summary>
    public float OutputMinValue { get; set; }
    /// <summary>
    /// OutputMaxValue equals e.g. 255 so the network output value range gets converted to a typical gray value range.
    /// </summary>
    public float OutputMaxValue { get; set; }

    /// <summary>
    /// Defaults for a new operation: a full-range normalization of 0 to 255, an input range of 0 to
    /// 1, and output as a new image with new channels. MinPrediction, MaxPrediction, OutputMinValue
    /// and OutputMaxValue stay at 0 because they are not set here.
    /// </summary>
    public static DLImageToImageSettings CreateDefault()
    {
        // ModelFilePath and OutputFilePath start as null and must be assigned before a model can
        // be loaded or written.
        return new DLImageToImageSettings()
        {
            OutputFilePath = null,
            ModelOutputs = [],
            OutputClasses = [],
            OutputMode = VoxelOperationOutputMode.TempDocument,
            CreateNewChannels = true,
            ModelFilePath = null,
            MinValue = 0.0f,
            MaxValue = 1.0f,
            CustomizeSettings = false,
            ApplyTileBlending = true,
            Normalization = DLNormalizationMode.FullRange,
            MinNormalization = 0,
            MaxNormalization = 255,
        };
    }
}
