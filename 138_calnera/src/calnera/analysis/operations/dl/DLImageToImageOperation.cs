/*
 * Runs an ONNX image-to-image (reconstruction) model as a voxel pipeline operation, turning the
 * selected input channels into new output channels. User-facing values live in a settings object,
 * which is the part saved and loaded as JSON; the loaded model metadata and an extrema cache are
 * kept apart in an inference-info object. Choosing a model path loads its metadata, copies the
 * model's outputs and classes into the settings, and can reset tiling and range values to the
 * model's defaults. Configure builds one output channel per model output channel and then
 * validates the setup. Run and GetPreview each build a fresh validated inference info, call the
 * runner's Prepare and then Run or RunPreview, and always call Finish afterwards.
 * BeginLoadingModel and EndLoadingModel bracket a model load: while it lasts, runs fail and
 * previews return null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using calnera.analysis.core;
using calnera.analysis.design;
// using calnera.analysis.operations.dl.Extensions;
using calnera.analysis.preferences;
using calnera.analysis.preview;
// using calnera.AiModelSupport;
using calnera.objectstore;
// using Calnera.Research.ONNXInterop;
// using AnalysisCore;
using calnera.ImageAbstraction;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
// using Units; (unused; no such namespace exists)

namespace calnera.analysis.operations.dl;

/// <summary>
/// Registers the operation under the voxel category; the identifier string is kept exactly as
/// given, because registration goes by it rather than by the class name.
/// </summary>
[OperationAttribute("calnera.analysis.voxel.DLReconstructionOnnxVoxelOperation", Name = "Deep Learning Reconstruction",
    Description = "Loads and run a DL Reconstruction.", CategoryId = "operation.category.voxel", HelpId = 1087)]
public class DLImageToImageOperation : VoxelOperationBase, IDLONNXImageToImageOperation, IPreviewAwareOperation
{
    /// <summary>
    /// Holds every persisted setting. LoadJsonSettings replaces the whole object, SaveSettings
    /// writes it out, and most public properties read and write straight through to it.
    /// </summary>
    private DLImageToImageSettings m_settings;
    /// <summary>
    /// Holds the loaded model metadata, batch count and extrema cache. It is not serialized, so
    /// metadata is reloaded from the model path after settings are loaded.
    /// </summary>
    private readonly DLONNXInferenceInfo m_inferenceInfo;
    /// <summary>
    /// Filled by Configure with one identifier per model output channel, in model output order, and
    /// handed to the runner. It stays empty until Configure has run.
    /// </summary>
    private ChannelIdentifier[] m_outputChannels = [];

    public DLImageToImageOperation(OperationDescriptor descriptor)
        : base(descriptor)
    {
        m_settings = DLImageToImageSettings.CreateDefault();
        m_inferenceInfo = new DLONNXInferenceInfo();
        // Goes through the overriding property, so the value is stored in m_settings rather than
        // in the base class.
        CreateNewChannels = true;
    }

    public override string ChannelNamePattern => "Channel #$i";

    [Scriptable]
    public InputId[] Channels
    {
        get => GetPrimaryInputPort().Channels;
        set
        {
            // Skips equal selections so the extrema cache survives a no-op assignment; any real
            // change clears it, because the cached extrema were computed from the old channels.
            if (InputId.AreEqual(Channels, value)) return;
            CleanExtremaCache();
            GetPrimaryInputPort().SetConnection(value);
        }
    }

    [Scriptable]
    public string ModelFilePath
    {
        get => m_settings.ModelFilePath;
        set
        {
            if (m_settings.ModelFilePath == value) return;

            // Metadata for the new path is loaded before anything is stored. SetONNXModelInfo then
            // resets the custom values to the model's defaults and clears the outputs so the
            // pipeline reconfigures.
            var modelMetaData = ModelMetaData.Load(value);

            SetONNXModelInfo(value, modelMetaData, true, true);
        }
    }

    [Scriptable]
    public DLNormalizationMode Normalization
    {
        get => m_settings.Normalization;
        set
        {
            if (m_settings.Normalization == value) return;
            m_settings.Normalization = value;
            // Normalization affects the cached extrema, so they are dropped. The overlap and range
            // setters below leave the cache alone.
            CleanExtremaCache();
            OnPropertyChanged(nameof(Normalization));
        }
    }

    [Scriptable]
    public double MinNormalization
    {
        get => m_settings.MinNormalization;
        set
        {
            if (m_settings.MinNormalization == value) return;
            m_settings.MinNormalization = value;
            CleanExtremaCache();
            OnPropertyChanged(nameof(MinNormalization));
        }
    }

    [Scriptable]
    public double MaxNormalization
    {
        get => m_settings.MaxNormalization;
        set
        {
            if (m_settings.MaxNormalization == value) return;
            m_settings.MaxNormalization = value;
            CleanExtremaCache();
            OnPropertyChanged(nameof(MaxNormalization));
        }
    }

    public ModelMetaData ONNXModelMetadata
    {
        get => m_inferenceInfo.ONNXModelMetadata;
        set
        {
            // Compares identity only, so assigning a different but equal metadata object still
            // replaces it. No change notification is raised here.
            if (ReferenceEquals(m_inferenceInfo.ONNXModelMetadata, value)) return;
            m_inferenceInfo.ONNXModelMetadata = value;
        }
    }

    [Scriptable]
    public bool CustomizeSettings
    {
        get => m_settings.CustomizeSettings;
        set
        {
            if (m_settings.CustomizeSettings == value) return;
            m_settings.CustomizeSettings = value;
            OnPropertyChanged(nameof(CustomizeSettings));
        }
    }

    [Scriptable]
    public int MinOverlapX
    {
        get => m_settings.MinOverlapX;
        set
        {
            if (m_settings.MinOverlapX == value) return;
            m_settings.MinOverlapX = value;
            OnPropertyChanged(nameof(MinOverlapX));
        }
    }

    [Scriptable]
    public int MinOverlapY
    {
        get => m_settings.MinOverlapY;
        set
        {
            if (m_settings.MinOverlapY == value) return;
            m_settings.MinOverlapY = value;
            OnPropertyChanged(nameof(MinOverlapY));
        }
    }

    [Scriptable]
    public int? MinOverlapZ
    {
        get => m_settings.MinOverlapZ;
        set
        {
            if (m_settings.MinOverlapZ == value) return;
            m_settings.MinOverlapZ = value;
            OnPropertyChanged(nameof(MinOverlapZ));
        }
    }

    [Scriptable]
    public double MinValue
    {
        get => m_settings.MinValue;
        set
        {
            // Compares after casting to float, because the setting stores a float: a double such
            // as 0.1 that rounds to the stored 0.1f counts as unchanged and raises no
            // notification.
            if (m_settings.MinValue == (float)value) return;
            m_settings.MinValue = (float)value;
            OnPropertyChanged(nameof(MinValue));
        }
    }

    [Scriptable]
    public double MaxValue
    {
        get => m_settings.MaxValue;
        set
        {
            if (m_settings.MaxValue == (float)value) return;

            m_settings.MaxValue = (float)value;
            OnPropertyChanged(nameof(MaxValue));
        }
    }

    [Scriptable]
    public double MaxPrediction
    {
        get => m_settings.MaxPrediction;
        set
        {
            if (m_settings.MaxPrediction == (float)value) return;
            m_settings.MaxPrediction = (float)value;
            OnPropertyChanged(nameof(MaxPrediction));
        }
    }

    [Scriptable]
    public double MinPrediction
    {
        get => m_settings.MinPrediction;
        set
        {
            if (m_settings.MinPrediction == (float)value) return;
            m_settings.MinPrediction = (float)value;
            OnPropertyChanged(nameof(MinPrediction));
        }
    }

    [Scriptable]
    public bool CustomizeOutputRange
    {
        get => m_settings.CustomizeOutputRange;
        set
        {
            if (m_settings.CustomizeOutputRange == value) return;
            m_settings.CustomizeOutputRange = value;
            OnPropertyChanged(nameof(CustomizeOutputRange));
        }
    }

    [Scriptable]
    public bool ApplyTileBlending
    {
        get => m_settings.ApplyTileBlending;
        set
        {
            if (m_settings.ApplyTileBlending == value) return;
            m_settings.ApplyTileBlending = value;
            OnPropertyChanged(nameof(ApplyTileBlending));
        }
    }

    [Scriptable]
    public double OutputMinValue
    {
        get => m_settings.OutputMinValue;
        set
        {
            if (m_settings.OutputMinValue == (float)value) return;
            m_settings.OutputMinValue = (float)value;
            OnPropertyChanged(nameof(OutputMinValue));
        }
    }

    [Scriptable]
    public double OutputMaxValue
    {
        get => m_settings.OutputMaxValue;
        set
        {
            if (m_settings.OutputMaxValue == (float)value) return;
            m_settings.OutputMaxValue = (float)value;
            OnPropertyChanged(nameof(OutputMaxValue));
        }
    }

    public override bool CreateNewChannels
    {
        get => m_settings.CreateNewChannels;
        set
        {
            if (CreateNewChannels != value)
            {
                m_settings.CreateNewChannels = value;
                OnPropertyChanged(nameof(CreateNewChannels));
            }
        }
    }

    public override VoxelOperationOutputMode OutputMode
    {
        get => m_settings.OutputMode;
        set
        {
            if (OutputMode != value)
            {
                m_settings.OutputMode = value;
                OnPropertyChanged(nameof(OutputMode));
            }
        }
    }

    public override string OutputFilePath
    {
        get => m_settings.OutputFilePath;
        set
        {
            if (OutputFilePath != value)
            {
                m_settings.OutputFilePath = value;
                OnPropertyChanged(nameof(OutputFilePath));
            }
        }
    }

    /// <summary>
    /// Always reports ONNXSemantic; assignments are accepted and ignored.
    /// </summary>
    public DLModelTypes ModelType
    {
        get => DLModelTypes.ONNXSemantic;
        set { }
    }

    public bool UseProtoBuf => false;

    /// <summary>
    /// Uses the public setters, so each changed value raises its own notification. Without metadata
    /// the fallbacks are overlap 0, input range 0..1 and prediction range 0..1. MinOverlapZ becomes
    /// null for 2D models. OutputMinValue is left untouched.
    /// </summary>
    private void ResetCustomSettings()
    {
        CustomizeOutputRange = false;
        CustomizeSettings = false;
        MinOverlapX = m_inferenceInfo.ONNXModelMetadata?.MinOverlap?.X ?? 0;
        MinOverlapY = m_inferenceInfo.ONNXModelMetadata?.MinOverlap?.Y ?? 0;
        MinOverlapZ = (m_inferenceInfo.ONNXModelMetadata?.Is3D ?? false)
            ? m_inferenceInfo.ONNXModelMetadata?.MinOverlap?.Z ?? 0
            : null;
        MinValue = m_inferenceInfo.ONNXModelMetadata?.ExpectedMinRange ?? 0;
        MaxValue = m_inferenceInfo.ONNXModelMetadata?.ExpectedMaxRange ?? 1.0;
        MinPrediction = m_inferenceInfo.ONNXModelMetadata?.MinPrediction ?? 0;
        MaxPrediction = m_inferenceInfo.ONNXModelMetadata?.MaxPrediction ?? 1.0;

        // The output maximum follows the input pixel type, so it needs the primary input port's
        // extent to be available when a model is set.
        OutputMaxValue = DLImageToImageOperationRunner.GetPixelTypeMaxValue(GetPrimaryInputPort().Extent.PixelType);
    }

    protected override VoxelOperationType OperationType => VoxelOperationType.General;

    public override bool CanOverrideOriginalChannels => false;

    public DLOperationTypes DLOperationType => DLOperationTypes.Reconstruction;

    #region IPreviewAwareOperation

    public event EventHandler SupportsPreviewAccuracyChanged;

    public bool RequiresAdditionalPlanesFor2DPreview => false;
    public bool SupportsPreviewScaling => false;
    public bool FiltersParts => false;
    bool IPreviewAwareOperation.SupportsPreviewRecoloring => false;
    /// <summary>
    /// Set only by BeginLoadingModel and EndLoadingModel. Run and GetPreview check it before doing
    /// any work.
    /// </summary>
    public BlockRunningOperation BlockRunningOperation { get; private set; }


    public InputPort GetPreviewInputPort()
    {
        return GetPrimaryInputPort();
    }

    public override IEnumerable<ChannelIdentifier> GetInputChannelsForOutput()
    {
        // Asks the storage factory for the newest channels on the primary input port.
        return StorageFactory.FindLatestChannels(GetPrimaryInputPort());
    }

    #endregion

    /// <summary>
    /// Order matters here: the metadata is stored before ResetCustomSettings runs, so the reset
    /// reads the new model's defaults. ModelOutputs and OutputClasses are replaced only when the
    /// metadata loaded with an OK status; otherwise the previous ones are kept.
    /// </summary>
    public void SetONNXModelInfo(string path, ModelMetaData metaData, bool resetCustomSettings,
        bool reconfigureOutputs)
    {
        var pathChanged = m_settings.ModelFilePath != path;
        m_settings.ModelFilePath = path;
        m_inferenceInfo.ONNXModelMetadata = metaData;

        if (metaData != null && metaData.ResultStatus.IsOk)
        {
            m_settings.ModelOutputs = metaData.ValidOutputs.ToArray();
            m_settings.OutputClasses = metaData.Classes;
        }

        if (resetCustomSettings)
        {
            ResetCustomSettings();
        }

        if (reconfigureOutputs)
        {
            // Clearing output port 0 and notifying the pipeline makes it run Configure again,
            // which rebuilds the channels from the new ModelOutputs.
            OutputPorts[0].ClearOutputs();
            Pipeline?.NotifyOperationOutputsChanged(Adapter);
        }

        // The notification comes last, after settings and outputs are consistent, and only when
        // the path actually differs.
        if (pathChanged)
        {
            OnPropertyChanged(nameof(ModelFilePath));
        }
    }

    /// <summary>
    /// Validates in order: the input extent, a non-compound pixel type, the base checks, the model,
    /// the channel count, the overlaps, the normalization range and the plane count. The first
    /// error found is returned. Output channels are built before the model is validated, so they
    /// exist even when validation fails.
    /// </summary>
    public override OperationResult Configure()
    {
        var extent = InputPorts[0]?.Extent;
        if (extent == null) return OperationResult.Error("Invalid pipeline configuration.");
        var inputPixelType = extent.PixelType;
        var info = inputPixelType.Info();
        
        if (info.IsCompound)
        {
            return OperationResult.Error("Cannot process compound pixel types.");
        }
            

        var messages = new List<string>();
        var result = base.Configure();
        if (result.IsError)
            return result;

        // Missing GPU acceleration is collected as a message that later becomes a warning. It
        // never makes the configuration fail.
        var preferences = AnalysisCore.Preferences.GetPreferences<CudaPreferences>();
        if (!preferences.EffectiveUseCudaONNX())
        {
            messages.Add(
                "GPU acceleration is not active (see “Preferences > Analysis > Machine Learning”). \r\nThe computation may take a long time.");
        }

        var outputPort = GetPrimaryOutputPort();

        var multipleOutputs = false;
        var isMixedLogicalOutputs = false;
        var totalChannelCount = 0;
        var outputs = Array.Empty<OutputInfo>();

        // Example: two outputs with 1 and 3 channels give totalChannelCount 4, multipleOutputs
        // true and isMixedLogicalOutputs true. These flags shape the channel names built below.
        if (m_settings.ModelOutputs is { Length: > 0 })
        {
            totalChannelCount = m_settings.ModelOutputs.Sum(o => o.ChannelCount);
            multipleOutputs = m_settings.ModelOutputs.Length > 1;
            isMixedLogicalOutputs = m_settings.ModelOutputs.Any(output => output.ChannelCount > 1);
            outputs = m_settings.ModelOutputs;
        }

        m_outputChannels = new ChannelIdentifier[totalChannelCount];

        var cib = new ChannelIdentifierBuilder(outputPort, true);

        var hasClasses = m_settings.OutputClasses is { Length: > 0 };
        var ocItems = m_settings.OutputClasses ?? [];

        var index = 0;
        foreach (var output in outputs)
        {
            var prefix = output.Name ?? $"Output {output.Index + 1}";

            for (var i = 0; i < output.ChannelCount; i++)
            {
                // Classes are indexed by the running index across all outputs, not by the
                // per-output i. For example, with outputs of 1 and 2 channels and only 2 classes,
                // the third channel gets the fallback name "Channel #2".
                var nameSuff = hasClasses && index < ocItems.Length ? ocItems[index].Name : $"Channel #{i + 1}";
                var classColor = hasClasses && index < ocItems.Length
                    ? ocItems[index].Color
                    : ObjectColor.GetColor(index + 1);
                // Combines the output prefix and the channel name into the channel name, using the
                // multiple-output and mixed-output flags.
                var delimiter = DLBaseRunner.GetOutputNamePattern(prefix, nameSuff, multipleOutputs,
                    isMixedLogicalOutputs);

                var outputClass = new ObjectClass(delimiter, classColor);
                m_outputChannels[index] = cib.AddNew(outputClass.Name, outputPort.Extent.PixelType,
                    outputClass.Color, true);
                index++;
            }
        }

        // The channels are published to the output extent only after all of them have been added.
        outputPort.Extent.Channels = cib.ToArray(true);

        // From here on, result holds the model-validation outcome; the warning merge at the end
        // also uses it.
        result = DLBaseRunner.ValidateModel(m_settings.ModelFilePath, m_inferenceInfo.ONNXModelMetadata);
        if (result.IsError) return result;

        if (outputPort.Extent.Channels.Length == 0)
            return OperationResult.Error("Select at least one output channel to run the operation.");

        var numberSelectedChannels = Channels.Length;

        // If the metadata is null, the lifted comparison is true, so this reports the
        // channel-count error.
        if (numberSelectedChannels != m_inferenceInfo.ONNXModelMetadata?.InputShape.C)
            return OperationResult.Error(
                $"Invalid number of channels, selected model needs {m_inferenceInfo.ONNXModelMetadata?.InputShape.C} channels.");

        // The overlap must stay below half the tile size. For X = 64, an overlap of 31 passes (62
        // < 64) and 32 fails. If the metadata is null, only the negative check can trigger.
        if (m_settings.MinOverlapX < 0 ||
            m_settings.MinOverlapX * 2 >= m_inferenceInfo.ONNXModelMetadata?.InputShape.X)
            return OperationResult.Error(
                $"Invalid overlap. MinOverlap X must be a positive value and smaller than {m_inferenceInfo.ONNXModelMetadata?.InputShape.X / 2}.");

        if (m_settings.MinOverlapY < 0 ||
            m_settings.MinOverlapY * 2 >= m_inferenceInfo.ONNXModelMetadata?.InputShape.Y)
            return OperationResult.Error(
                $"Invalid overlap. MinOverlap Y must be a positive value and smaller than {m_inferenceInfo.ONNXModelMetadata?.InputShape.Y / 2}.");

        // When MinOverlapZ is null, as it is for 2D models after a reset, both comparisons are
        // false and the Z check is skipped.
        if (m_settings.MinOverlapZ < 0 ||
            m_settings.MinOverlapZ * 2 >= m_inferenceInfo.ONNXModelMetadata?.InputShape.Z)
            return OperationResult.Error(
                $"Invalid overlap. MinOverlap must be a positive value and smaller than {m_inferenceInfo.ONNXModelMetadata?.InputShape.Z / 2}.");

        var pixelType = extent.PixelType;
        // In manual mode the range must lie within 0 and the pixel type's restricted maximum. For
        // example, a maximum of 70000 on 16-bit data fails.
        if (m_settings.Normalization == DLNormalizationMode.Manual &&
            (m_settings.MaxNormalization > pixelType.Info().MaxValueRestricted || m_settings.MinNormalization < 0))
            return OperationResult.Error($"Invalid settings. Normalization range doesn't match full data range.");

        // Returns at once with only this warning, so messages collected earlier, such as the GPU
        // notice, are not included in it.
        if ((m_inferenceInfo.ONNXModelMetadata?.Is3D ?? false) && extent.CroppedBounds.SizeZ <
            m_inferenceInfo.ONNXModelMetadata?.InputShape.Z)
            return OperationResult.Warning(
                $"Not enough planes. The model is 3D and is trained on {m_inferenceInfo.ONNXModelMetadata?.InputShape.Z} planes.");

        // Joins the collected messages and any warning text from model validation, separated by
        // blank lines, into a single warning.
        if (messages.Any() || (result.IsOk && result.HasWarning))
        {
            if (!string.IsNullOrEmpty(result.Message))
            {
                messages.Add(result.Message);
            }

            return OperationResult.Warning(string.Join("\r\n\r\n", messages));
        }

        return result;
    }

    /// <summary>
    /// Fails straight away while a model is loading. Every exit, including the early returns,
    /// passes through the finally block that calls Finish on the runner.
    /// </summary>
    public override OperationResult Run(IProgressMonitor monitor)
    {
        if (BlockRunningOperation != null)
            return OperationResult.Error(BlockRunningOperation.Reason);

        UsageLogEntry?.AddSettings(new { Type = ModelType.ToString() });
        // Because the cache is cleared here, the ExtremaCache fallback below always creates a new
        // handler for each full run.
        CleanExtremaCache();

        var runner = new DLImageToImageOperationRunner();
        
        var overallResult = OperationResult.Ok();

        try
        {
            var messages = new List<string>();

            var outputStorage = GetOutputStorage<VoxelStorage>(0);
            var channels = GetNecessaryChannels();
            // Null or empty channel selections are rejected before any storage is requested.
            if (channels == null || !channels.Any()) return OperationResult.Error("Invalid channel selection.");
            var inputStorage = StorageFactory.GetInputVoxelStorage(GetPrimaryInputPort(), channels);
            if (inputStorage == null || outputStorage == null)
                return OperationResult.Error("input/ouput of the operation is not properly configured!");

            VoxelStorageUtil.CopySettings(outputStorage, inputStorage);

            if (!string.IsNullOrEmpty(ModelFilePath) && m_inferenceInfo.ONNXModelMetadata != null)
            {
                // A fresh validated info is built for each run. It shares the metadata and batch
                // count with m_inferenceInfo, but the runner receives its own instance.
                var inferenceInfo = new ValidatedDLONNXInferenceInfo
                {
                    ONNXModelMetadata = m_inferenceInfo.ONNXModelMetadata,
                    CustomNumOfBatch = m_inferenceInfo.CustomNumOfBatch,
                    ExtremaCache = m_inferenceInfo.ExtremaCache ?? new ExtremaCacheHandler()
                };


                // The false argument marks this as a full run; GetPreview passes true. Results are
                // combined with += so that warnings from Prepare carry forward.
                overallResult += runner.Prepare(inputStorage, channels, m_settings, inferenceInfo, false, monitor);

                if (overallResult.IsError)
                    return overallResult;

                // The warning from Prepare is saved before Run adds its own result.
                if (overallResult.IsOk && overallResult.HasWarning)
                    messages.Add(overallResult.Message);

                overallResult += runner.Run(inputStorage, channels, outputStorage, m_settings, inferenceInfo,
                    m_outputChannels, monitor);

                if (overallResult.IsError)
                    return overallResult;

                // Any warning or saved message turns the outcome into a single warning joined by
                // blank lines; otherwise the combined result is returned.
                if (overallResult.IsOk && overallResult.HasWarning || messages.Any())
                {
                    if (!string.IsNullOrEmpty(overallResult.Message))
                    {
                        messages.Add(overallResult.Message);
                    }

                    return OperationResult.Warning(string.Join("\r\n\r\n", messages));
                }

                return overallResult;
            }

            // Reached when there is no model path or the metadata did not load.
            return OperationResult.Error("No Model has been selected.");
        }
        finally
        {
            runner?.Finish();
        }
    }

    /// <summary>
    /// Saved custom values are kept: resetCustomSettings is false. Outputs are not reconfigured.
    /// Since the path matches the one just loaded, no ModelFilePath notification is raised.
    /// </summary>
    public override void LoadJsonSettings(string json, ISettingsErrorHandler errorHandler)
    {
        m_settings = LoadJsonSettings(json, errorHandler, DLImageToImageSettings.CreateDefault);

        var metadata = ModelMetaData.Load(m_settings.ModelFilePath);

        SetONNXModelInfo(m_settings.ModelFilePath, metadata, false, false);
    }


    public override void SaveSettings(System.Xml.XmlElement element, SerializationContext context)
    {
        // Only m_settings is written; the model metadata is rebuilt from ModelFilePath when the
        // settings are loaded.
        element.InnerText = JsonConvert.SerializeObject(m_settings);
    }

    public void CleanExtremaCache()
    {
        // After this the next Run or preview builds a new ExtremaCacheHandler.
        if (m_inferenceInfo != null)
            m_inferenceInfo.ExtremaCache = null;
    }

    /// <summary>
    /// No preview warnings are reported beyond the standard ones.
    /// </summary>
    public bool HasCustomPreviewWarnings(PreviewRequest previewRequest, out string[] warnings)
    {
        warnings = null;
        return false;
    }


    /// <summary>
    /// A single Z-type layer carries the reconstructed output.
    /// </summary>
    public PreviewLayerDescription[] PreviewLayers() => [
        new PreviewLayerDescription
        {
            Id = "Result",
            Name = "Result",
            Description = "shows the reconstructed image.",
            Type = PreviewLayerType.Z
        }
    ];

    /// <summary>
    /// Returns null when loading is blocked, when no channels or model are set, when Prepare fails,
    /// when nothing can be computed, or when an exception is logged. Returns MissingChannelInput
    /// when the input storage cannot be opened or fails validation.
    /// </summary>
    public PreviewResult GetPreview(PreviewRequest previewRequest, IProgressMonitor monitor)
    {
        if (BlockRunningOperation != null)
        {
            return null;
        }

        UsageLogEntry?.AddSettings(new { Type = ModelType.ToString() });

        OperationResult result = OperationResult.Ok();

        VoxelStorage inputStorage = null;

        var runner = new DLImageToImageOperationRunner();

        try
        {
            var channels = GetNecessaryChannels();
            if (!channels.Any())
            {
                return null;
            }

            if (string.IsNullOrEmpty(ModelFilePath))
            {
                return null;
            }

            try
            {
                // An exception from opening or checking the preview storage is treated as missing
                // input rather than being logged as a failure.
                inputStorage = StorageFactory.GetOrCreatePreviewVoxelStorage(GetPrimaryInputPort(), channels);
                
                if (AnalysisValidation.CheckInputStorage(inputStorage).IsError ||
                    AnalysisValidation.CheckChannels(inputStorage, channels).IsError)
                {
                    return PreviewResult.MissingChannelInput(this);
                }
            }
            catch
            {
                return PreviewResult.MissingChannelInput(this);
            }

            if (!string.IsNullOrEmpty(ModelFilePath) && m_inferenceInfo.ONNXModelMetadata != null)
            {
                var inferenceInfo = new ValidatedDLONNXInferenceInfo
                {
                    ONNXModelMetadata = m_inferenceInfo.ONNXModelMetadata,
                    CustomNumOfBatch = m_inferenceInfo.CustomNumOfBatch,
                    ExtremaCache = m_inferenceInfo.ExtremaCache ?? new ExtremaCacheHandler()
                };

                // The true argument marks a preview; a failing Prepare simply yields no preview.
                result = runner.Prepare(inputStorage, channels, m_settings, inferenceInfo, true, monitor);

                if (result.IsError) return null;

                // We want something with these settings, but for the full extent, not just the bounds

                var extent = inputStorage.Extent.Clone();
                // The cropped extent is limited to the preview bounds. Both extents are then
                // shifted in Z by minus the first preview plane, so with Z1 = 12 plane 12 becomes
                // plane 0.
                var zoomedExtent = inputStorage.Extent.Clone();
                extent.CroppedBounds = previewRequest.PreviewBounds;
                zoomedExtent.Offset(0, 0, -extent.CroppedBounds.Z1, 0);
                extent.Offset(0, 0, -extent.CroppedBounds.Z1, 0);

                var zoomedInput = StorageFactory.CreateZoomedVoxelStorage(inputStorage, zoomedExtent);

                // The channel count comes from the model's output shape. The last argument is true
                // when no 3D preview was requested.
                var previewResult = new PreviewResult(PreviewLayers(), extent,
                    inferenceInfo.ONNXModelMetadata.OutputShape.C,
                    PreviewType.ImageToImage, !previewRequest.Provide3DPreview);

                // Runs the preview only when the previewable input bounds overlap the requested
                // bounds and the intersection is acceptable for this result.
                if (Bounds4D.Intersects(
                        PreviewUtils.GetBoundsToPreview(zoomedInput, inputStorage.Extent.Channels), extent.CroppedBounds,
                        out var bounds) && PreviewUtils.SafeToCalculate(bounds, previewResult))
                {
                    runner.RunPreview(zoomedInput, channels, previewResult, extent.CompleteBounds,
                        bounds,
                        m_settings, inferenceInfo,
                        m_outputChannels, previewRequest.Provide3DPreview, monitor);

                    return previewResult;
                }
            }

            return null;
        }

        catch (Exception ex)
        {
            // Exceptions are logged and swallowed, so a broken model never stops the preview UI.
            LoggerFactoryExtensions.CreateLogger<DLImageToImageOperation>(AnalysisCore.LoggerFactory)
                .LogError(AnalysisEventIds.OperationsDL_ImageToImageOperationFailed, ex,
                    "Error in operation");
            return null;
        }
        finally
        {
            // The preview input storage is closed here on every path, with null handlers so that
            // closing reports nothing.
            runner?.Finish();
            if (inputStorage != null)
                inputStorage.Close(new NullErrorHandler(), false, false,
                    new NullProgressMonitor());
        }
    }

    /// <summary>
    /// Resolves each selected input to its storage channel identifier while keeping the requested
    /// component.
    /// </summary>
    private ChannelIdentifierWithComponent[] GetNecessaryChannels()
    {
        return Channels.Select(c => new ChannelIdentifierWithComponent(
            StorageFactory.GetChannelIdentifier(GetPrimaryInputPort(), c), c.Component)).ToArray();
    }

    /// <summary>
    /// Both Run and GetPreview check this block, so they must not proceed until EndLoadingModel is
    /// called.
    /// </summary>
    public void BeginLoadingModel()
    {
        BlockRunningOperation = new BlockRunningOperation
            { Reason = "Loading Model, cannot run the operation!" };
    }

    public void EndLoadingModel()
    {
        BlockRunningOperation = null;
        // The notification uses the method name as the property name, so listeners have to watch
        // for "EndLoadingModel".
        OnPropertyChanged(nameof(EndLoadingModel));
    }
}
