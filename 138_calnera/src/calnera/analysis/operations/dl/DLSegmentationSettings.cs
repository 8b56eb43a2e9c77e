using System;
using System.Reflection;
using calnera.analysis.preferences;
using calnera.analysis.segmentation;
using Newtonsoft.Json;

// ReSharper disable once CheckNamespace

namespace calnera.analysis.operations.dl;

/// <summary>
/// Settings for models whose output is turned into labelled objects; it adds labeling, connectivity
/// and naming options to the shared ONNX settings.
/// </summary>
[Obfuscation]
public record DLSegmentationSettings : DLONNXSettings
{
    /// <summary>
    /// Which method should be used to assign labels from model output.
    /// </summary>
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public SemanticThresholdMethod LabelingMethod
    {
        get;
        set;
    }
    /// <summary>
    /// Depending on <see cref="LabelingMethod"/> this setting defines the binarization threshold of the model output.
    /// </summary>
    public double LabelingThreshold
    {
        // With the default Auto method this starts at 0.5; how it is used depends on
        // LabelingMethod.
        get;
        set;
    }
    /// <summary>
    /// Defines, if the stored model is for image denoising or for segmentation.
    /// The model type determines which processing steps and which output operations are available.
    /// </summary>
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public DLModelTypes ModelType
    {
        get;
        set;
    }
    /// <summary>
    /// This is the model Id from the AM repository associated with the 'DL_Model' model step. Can be set into indirect operations, to select the correct operation.
    /// </summary>
    public Guid? ModelId
    {
        // Nullable, but CreateDefault sets Guid.Empty rather than null, so a new default setting
        // carries an empty id, not a missing one.
        get;
        set;
    }
    /// <summary>
    /// Name of the model, if segmentation mode is <see cref="DLModelTypes.Semantic"/>
    /// </summary>
    public string ModelName
    {
        // CreateDefault does not assign this, so new defaults keep "Unknown" from this
        // initializer.
        get;
        set;
    } = "Unknown";
    /// <summary>
    /// Id of the confidence through probability feature, if segmentation mode is <see cref="DLModelTypes.Semantic"/>
    /// </summary>
    public string ConfidenceFeatureId
    {
        get;
        set;
    }
    /// <summary>
    /// Whether or not the confidence through probability feature, if segmentation mode is <see cref="DLModelTypes.Semantic"/> should be stored to the segmention result.
    /// </summary>
    public bool StoreConfidenceFeature
    {
        get;
        set;
    }
    /// <summary>
    /// Which connectivity should be applied to identify connected objects.
    /// </summary>
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public ConnectivityType Connectivity
    {
        get;
        set;
    }
    /// <summary>
    /// Determines, if holes should be removed within the segmented objects.
    /// </summary>
    public bool AllowHoles
    {
        get;
        set;
    }
    /// <summary>
    /// Determines, if objects should be detected plane wise and afterwards connected in Z.
    /// Applies only for 3D input data.
    /// </summary>
    public bool PerformPlaneWise
    {
        get;
        set;
    }
    /// <summary>
    /// Name-pattern for objects / segments.
    /// </summary>
    public string ObjectNamePattern
    {
        get;
        set;
    }

    /// <summary>
    /// Reads the current analysis preferences on every call, so the name pattern, connectivity and
    /// plane-wise flag reflect the preferences at creation time. Later changes to the preferences
    /// do not update settings created earlier.
    /// </summary>
    public static DLSegmentationSettings CreateDefault()
    {
        AnalysisPreferences ap = AnalysisPreferences.Get();

        return new DLSegmentationSettings()
        {
            ObjectNamePattern = ap.ObjectNamePattern,
            Connectivity = ap.Connectivity,
            AllowHoles = true,
            PerformPlaneWise = ap.PerformPlaneWise,
            ModelFilePath = null,
            ModelOutputs = [],
            OutputClasses = [],
            MinValue = 0.0f,
            MaxValue = 1.0f,
            CustomizeSettings = false,
            Normalization = DLNormalizationMode.FullRange,
            MinNormalization = 0,
            MaxNormalization = 255,
            LabelingMethod = SemanticThresholdMethod.Auto,
            LabelingThreshold = 0.5,
            ModelId = Guid.Empty,
            StoreConfidenceFeature = true,
        };
    }
}
