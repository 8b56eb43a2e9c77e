using System.Reflection;
using Newtonsoft.Json;

// ReSharper disable once CheckNamespace
namespace calnera.analysis.operations.dl;

/// <summary>
/// Operation parameters for deep learning ONNX operations.
/// </summary>
[Obfuscation]
public record DLONNXSettings
{
    /// <summary>
    /// Model-specific output information (name, number of channels, etc.).
    /// </summary>
    public OutputInfo[] ModelOutputs
    {
        // Serialized with the rest of the settings, so the array order and contents persist with a
        // saved operation.
        get;
        set;
    }
    /// <summary>
    /// Model-specific output classes.
    /// </summary>
    public ObjectClass[] OutputClasses
    {
        get;
        set;
    }
    /// <summary>
    /// Absolute path to the ONNX model (typically a <c>.aim</c> file).
    /// </summary>
    public string ModelFilePath
    {
        get;
        set;
    }
    /// <summary>
    /// Determines, if all settings from the model should be used or if they can be customized by the user.
    /// </summary>
    public bool CustomizeSettings
    {
        // When false, the model's own values are meant to apply rather than the user-edited ones
        // below.
        get;
        set;
    }
    /// <summary>
    /// Ensures a minimum overlap between tiles in x-dimension.
    /// </summary>
    public int MinOverlapX
    {
        get;
        set;
    }
    /// <summary>
    /// Ensures a minimum overlap between tiles in y-dimension.
    /// </summary>
    public int MinOverlapY
    {
        get;
        set;
    }
    /// <summary>
    /// Ensures a minimum overlap between tiles in z-dimension.
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public int? MinOverlapZ
    {
        get;
        set;
    }
    /// <summary>
    /// Voxels below will not be predicted and treated as background.
    /// </summary>
    public float MinValue { get; set; }
    /// <summary>
    /// Voxels above will not be predicted and treated as background.
    /// </summary>
    public float MaxValue { get; set; }
    /// <summary>
    /// Normalization mode.
    /// </summary>
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public DLNormalizationMode Normalization { get; set; }
    /// <summary>
    /// Minimum normalization value.
    /// </summary>
    public double MinNormalization { get; set; }
    /// <summary>
    /// Maximum normalization value.
    /// </summary>
    public double MaxNormalization { get; set; }
}
