/*
 * Segments an image into objects with a deep-learning model, in one of two ways: an ONNX semantic
 * model run in-process through a tiled FixedSizeStrategy, or a model run in a container through
 * DLContainerSegRunner. Scriptable properties write into a settings record. Changing the model
 * path, id or type calls LoadMetadata, which loads metadata and, through SetONNXModelInfo or
 * SetAIModel, replaces output classes and clears the output port. Configure checks the model
 * against the input and builds one object tag per output class; for ONNX it also wires the shared
 * labeler, object creator and strategy. GetPreview and RunCore build a SegmentationInput and
 * branch on ModelType, so the ONNX path relies on the state left by the last Configure.
 * BeginLoadingModel and EndLoadingModel bracket a load, and both preview and run refuse to work in
 * between.
 */
using System.Diagnostics;
using System.Xml;

using AnalysisOperations.DL.docker;

// using calnera.analysis.contracts.model;
using calnera.analysis.core;
using calnera.analysis.design;
using calnera.analysis.DL.docker;
using calnera.analysis.imageProcessing.processing;
// using calnera.analysis.objectfeaturesdefinition.algorithms;
// using calnera.analysis.operations.docker;
using calnera.analysis.operations.dl;
using calnera.analysis.preferences;
using calnera.analysis.preview;
using calnera.analysis.segmentation;
using calnera.analysis.segmentation.creators;
using calnera.analysis.segmentation.filters;
using calnera.analysis.segmentation.mergers;
using calnera.analysis.segmentation.mergers.validators;
using calnera.analysis.segmentation.publishers;
// using calnera.analysis.simulator.metadata;
using calnera.ImageAbstraction;
// using calnera.ImageAbstraction.Bio;
using calnera.objectstore;
// using calnera.Processing;
using calnera.processing.settings;

using ContainerApps.AiModels;
using ContainerApps.AiModels.Data;

// using IntegratedAnalysisServices.Crowd.Contracts;

using Microsoft.Extensions.Logging;

using Newtonsoft.Json;

// using objectstore.Interface.Utilities;

using Color = System.Drawing.Color;
using ConnectivityType = calnera.analysis.segmentation.ConnectivityType;

namespace calnera.analysis.operations.dl;

/// <summary>
/// The attribute reuses the Id constant, so the registered identifier and the public constant are
/// the same string.
/// </summary>
[Operation(
    Id,
    Name = "Deep Learning Segmenter",
    Description = "Loads and run a DL model.",
    CategoryId = "operation.category.segmentation",
    HelpId = 1040)]
public class DLSegmentationOperation : SegmentationOperationBase, IPreviewAwareOperation, IDLONNXSegmentationOperation,  IDLContainerOperation, IFeatureProviderOperation, IFeatureOperation
{
    public const string Id = "calnera.analysis.segmentation.DLSegmentationOperation";
    /// <summary>
    /// Format string for the 3D preview warning; {0:0} receives the X scale as a whole percentage,
    /// e.g. a desired width of 256 over a preview width of 1024 gives "25 %".
    /// </summary>
    public const string ScaledDownText = "The preview resolution has been scaled down to {0:0} % because of internal limitations.\nIt will not be accurate regarding shape, try restricting the preview ROI to a smaller region.";

    private readonly IAnalysisMeshing meshing = AnalysisCore.Meshing;
    /// <summary>
    /// Not readonly because LoadJsonSettings replaces the whole record; SaveSettings serializes a
    /// modified copy of it.
    /// </summary>
    private DLSegmentationSettings m_settings;
    /// <summary>
    /// Holds runtime state that is not part of the saved settings: the loaded ONNX or container
    /// metadata, the extrema cache and the custom batch count that ONNX Configure copies into the
    /// labeler's inference info.
    /// </summary>
    private readonly DLSegmentationInfo m_segmentationInfo;

    private static readonly CudaPreferences m_cudaPreferences = AnalysisCore.Preferences.GetPreferences<CudaPreferences>(); //@note: if we dont get this here we cannot start from inside the pipeline
    /// <summary>
    /// Tiling strategy for the ONNX path; ConfigureForONNXSegmentation sets its block size, overlap
    /// and plane-wise flag, and PrepareSemanticSegRequest sets its thread count.
    /// </summary>
    private readonly FixedSizeStrategy m_strategy;
    /// <summary>
    /// ONNX labeler shared by every preview and run; its settings, inference info and class tags
    /// are assigned only in ConfigureForONNXSegmentation, so it carries the values of the last
    /// Configure.
    /// </summary>
    private readonly DLSegmentationLabeler m_labeler;
    /// <summary>
    /// Its classes, connectivity and hole setting are also assigned only during ONNX configuration.
    /// </summary>
    private readonly MultiClassObjectCreator m_objectCreator;
    /// <summary>
    /// Merger passed in every ONNX segmentation request; the constructor fixes its validator to a
    /// ClassBasedMergingValidator.
    /// </summary>
    private readonly TouchingObjectMerger m_objectMerger;

    /// <summary>
    /// Maps each container class name to the name of the object tag built for it. It is rebuilt on
    /// every container Configure and handed to each DLContainerSegRunner. Classes whose tag builder
    /// returned null get no entry.
    /// </summary>
    private Dictionary<string, string> m_classTagMap = new Dictionary<string, string>();

    public event EventHandler SupportsPreviewAccuracyChanged;

    /// <summary>
    /// Starts from default settings and builds the ONNX pipeline parts once; later Configure calls
    /// only reassign their properties.
    /// </summary>
    public DLSegmentationOperation(OperationDescriptor descriptor) : base(descriptor)
    {
        m_settings = DLSegmentationSettings.CreateDefault();
        m_segmentationInfo = new DLSegmentationInfo();
        m_labeler = new DLSegmentationLabeler();

        m_strategy = new FixedSizeStrategy();
        m_objectCreator = new MultiClassObjectCreator();
        // The multi-class creator delegates the creation of single objects to a
        // SegmentObjectCreator.
        m_objectCreator.BaseCreator = new SegmentObjectCreator();
        m_objectMerger = new TouchingObjectMerger();
        m_objectMerger.Validator = new ClassBasedMergingValidator();
    }


    [Scriptable]
    public InputId[] Channels
    {
        // Channels are held by the primary input port's connection, not by m_settings.
        get => GetPrimaryInputPort().Channels;
        set
        {
            // Assigning an equal selection returns early, so it neither clears the extrema cache
            // nor reconnects the port.
            if (InputId.AreEqual(Channels, value))
            {
                return;
            }

            CleanExtremaCache(); // if this is not done after Channels change, stale data causes a crash in run mode
            GetPrimaryInputPort().SetConnection(value, true);
        }
    }

    [Scriptable]
    public string ModelFilePath
    {
        // Reads the stored path; the setter does not assign it directly.
        get => m_settings.ModelFilePath;
        set
        {
            if (m_settings.ModelFilePath != value)
            {
                // The path is stored by SetONNXModelInfo through LoadMetadata, which always loads
                // it as ONNX metadata whatever ModelType is. Guid.Empty is ignored in the ONNX
                // branch, and resetCustomSettings true restores the overlaps and value range from
                // the new model.
                LoadMetadata(Guid.Empty, value, DLModelTypes.ONNXSemantic, resetCustomSettings: true, reconfigureOutputs: true);
            }
        }
    }

    [Scriptable]
    public DLNormalizationMode Normalization
    {
        get => m_settings.Normalization;
        set
        {
            // Each normalization setting clears the extrema cache, so the next ONNX Configure
            // builds the labeler's inference info with a fresh cache (ExtremaCache ?? new()).
            if (m_settings.Normalization != value)
            {
                m_settings.Normalization = value;
                CleanExtremaCache();
                OnPropertyChanged(nameof(Normalization));
            }
        }
    }

    [Scriptable]
    public double MinNormalization
    {
        get => m_settings.MinNormalization;
        set
        {
            if (m_settings.MinNormalization != value)
            {
                m_settings.MinNormalization = value;
                CleanExtremaCache();
                OnPropertyChanged(nameof(MinNormalization));
            }
        }
    }

    [Scriptable]
    public double MaxNormalization
    {
        get => m_settings.MaxNormalization;
        set
        {
            if (m_settings.MaxNormalization != value)
            {
                m_settings.MaxNormalization = value;
                CleanExtremaCache();
                OnPropertyChanged(nameof(MaxNormalization));
            }
        }
    }

    /// <summary>
    /// Setting the metadata here only stores it; unlike SetONNXModelInfo it changes neither the
    /// output classes nor the ports.
    /// </summary>
    public ModelMetaData? ONNXModelMetadata
    {
        get => m_segmentationInfo.ONNXModelMetadata;
        set
        {
            if (m_segmentationInfo.ONNXModelMetadata != value)
            {
                m_segmentationInfo.ONNXModelMetadata = value;
            }
        }
    }

    /// <summary>
    /// In ConfigureForONNXSegmentation this flag decides whether the strategy's overlap comes from
    /// MinOverlapX/Y/Z or from the model metadata.
    /// </summary>
    [Scriptable("CustomizeSettings")]
    public bool CustomizeSettings
    {
        get => m_settings.CustomizeSettings;
        set
        {
            if (m_settings.CustomizeSettings != value)
            {
                m_settings.CustomizeSettings = value;
                OnPropertyChanged(nameof(CustomizeSettings));
            }
        }
    }

    /// <summary>
    /// Configure validates the stored value even when CustomizeSettings is false: it must be at
    /// least 0 and less than half the model input width, e.g. with width 256 it may be at most 127.
    /// </summary>
    [Scriptable("MinOverlapX")]
    public int MinOverlapX
    {
        get => m_settings.MinOverlapX;
        set
        {
            if (m_settings.MinOverlapX != value)
            {
                m_settings.MinOverlapX = value;
                OnPropertyChanged(nameof(MinOverlapX));
            }
        }
    }

    [Scriptable("MinOverlapY")]
    public int MinOverlapY
    {
        get => m_settings.MinOverlapY;
        set
        {
            if (m_settings.MinOverlapY != value)
            {
                m_settings.MinOverlapY = value;
                OnPropertyChanged(nameof(MinOverlapY));
            }
        }
    }

    /// <summary>
    /// Null for 2D models: ResetCustomSettings sets it to null unless the metadata marks the model
    /// as 3D, and Configure skips the Z overlap check when it is null.
    /// </summary>
    [Scriptable]
    public int? MinOverlapZ
    {
        get => m_settings.MinOverlapZ;
        set
        {
            if (m_settings.MinOverlapZ != value)
            {
                m_settings.MinOverlapZ = value;
                OnPropertyChanged(nameof(MinOverlapZ));
            }
        }
    }

    /// <summary>
    /// Stored as float, so both the comparison and the assignment cast; a double that rounds to the
    /// same float counts as unchanged and raises no notification.
    /// </summary>
    [Scriptable("MinValue")]
    public double MinValue
    {
        get => m_settings.MinValue;
        set
        {
            if (m_settings.MinValue != (float)value)
            {
                m_settings.MinValue = (float)value;
                OnPropertyChanged(nameof(MinValue));
            }
        }
    }

    /// <summary>
    /// Same float rounding as MinValue; ResetCustomSettings sets 1 when the metadata has no
    /// expected maximum.
    /// </summary>
    [Scriptable("MaxValue")]
    public double MaxValue
    {
        get => m_settings.MaxValue;
        set
        {
            if (m_settings.MaxValue != (float)value)
            {
                m_settings.MaxValue = (float)value;
                OnPropertyChanged(nameof(MaxValue));
            }
        }
    }

    /// <summary>
    /// Used with BestClassAboveThreshold; ONNX Configure only warns, and does not fail, when the
    /// value lies outside 0 to 1.
    /// </summary>
    [Scriptable]
    public double LabelingThreshold
    {
        get => m_settings.LabelingThreshold;
        set
        {
            if (m_settings.LabelingThreshold != value)
            {
                m_settings.LabelingThreshold = value;
                OnPropertyChanged(nameof(LabelingThreshold));
            }
        }
    }

    [Scriptable]
    public SemanticThresholdMethod LabelingMethod
    {
        get => m_settings.LabelingMethod;
        set
        {
            if (m_settings.LabelingMethod != value)
            {
                m_settings.LabelingMethod = value;
                OnPropertyChanged(nameof(LabelingMethod));
            }
        }
    }

    /// <summary>
    /// Also raises the general segmentation-settings event; the object creator only picks up the
    /// value at the next ONNX Configure.
    /// </summary>
    [Scriptable]
    override public ConnectivityType Connectivity
    {
        get => m_settings.Connectivity;
        set
        {
            if (Connectivity != value)
            {
                m_settings.Connectivity = value;
                OnPropertyChanged(nameof(Connectivity));
                RaiseGeneralSegmentationSettingsChanged();
            }
        }
    }

    /// <summary>
    /// Raises the plane-wise event; the strategy copies this flag only during ONNX Configure.
    /// </summary>
    [Scriptable]
    public override bool PerformPlaneWise
    {
        get { return m_settings.PerformPlaneWise; }
        set
        {
            if (PerformPlaneWise != value)
            {
                m_settings.PerformPlaneWise = value;
                OnPropertyChanged(nameof(PerformPlaneWise));
                RaisePlaneWiseSettingsChanged();
            }
        }
    }

    /// <summary>
    /// Like Connectivity, this reaches the object creator only at the next ONNX Configure.
    /// </summary>
    [Scriptable]
    public override bool AllowHoles
    {
        get { return m_settings.AllowHoles; }
        set
        {
            if (AllowHoles != value)
            {
                m_settings.AllowHoles = value;
                OnPropertyChanged(nameof(AllowHoles));
                RaiseGeneralSegmentationSettingsChanged();
            }
        }
    }

    /// <summary>
    /// Fixed answers to the DL interfaces: segmentation type, no extra planes for a 2D preview, and
    /// no protobuf transport.
    /// </summary>
    public DLOperationTypes DLOperationType { get => DLOperationTypes.Segmentation; }
    public bool RequiresAdditionalPlanesFor2DPreview { get => false; }

    public bool UseProtoBuf { get => false; }

    /// <summary>
    /// The type is stored first, so the metadata reload that follows and any later Configure
    /// already see it. The reload uses the current id and path without resetting custom settings.
    /// </summary>
    [Scriptable]
    public DLModelTypes ModelType { get => m_settings.ModelType; set
        {
            if (m_settings.ModelType != value)
            {
                m_settings.ModelType = value;
                LoadMetadata(ModelId, ModelFilePath, value, resetCustomSettings: false, reconfigureOutputs: true);
            }
        }
    }

    /// <summary>
    /// String form of ModelId for scripting; null clears the id, and a malformed string throws from
    /// the Guid constructor.
    /// </summary>
    [Scriptable("ModelId")]
    public string? ModelIdAsString
    {
        get => ModelId?.ToString();
        set => ModelId = value != null ? new Guid(value) : null;
    }

    /// <summary>
    /// The setter does not store the id itself: SetAIModel does, through LoadMetadata. The file
    /// path passed is null because the container branch ignores it.
    /// </summary>
    public Guid? ModelId
    {
        get => m_settings.ModelId;
        set
        {
            if (m_settings.ModelId != value)
            {
                LoadMetadata(value, null, DLModelTypes.ContainerInstance, resetCustomSettings: false, reconfigureOutputs: true);

            }
        }
    }

    /// <summary>
    /// For container models, LoadMetadata overwrites this with the name of the locally installed
    /// version when the model service is available; otherwise the current name is kept.
    /// </summary>
    public string? ModelName { get => m_settings.ModelName;
        set
        {
            if (m_settings.ModelName != value)
            {
                m_settings.ModelName = value;
                OnPropertyChanged(nameof(ModelName));
            }
        }
    }

    /// <summary>
    /// Like ONNXModelMetadata, setting this only stores it and leaves outputs and classes
    /// untouched.
    /// </summary>
    public AIModelMetadata? AIModelMetadata
    {
        get => m_segmentationInfo.AIModelMetadata;
        set
        {
            if (m_segmentationInfo.AIModelMetadata != value)
            {
                m_segmentationInfo.AIModelMetadata = value;
            }
        }
    }
    [Scriptable]
    public bool StoreConfidenceFeature
    {
        get => m_settings.StoreConfidenceFeature;
        set
        {
            if (m_settings.StoreConfidenceFeature != value)
            {
                m_settings.StoreConfidenceFeature = value;
                OnPropertyChanged(nameof(StoreConfidenceFeature));
            }
        }
    }

    /// <summary>
    /// Non-null between BeginLoadingModel and EndLoadingModel; while it is set, GetPreview returns
    /// null and RunCore returns its reason as an error.
    /// </summary>
    public BlockRunningOperation? BlockRunningOperation { get; private set; }
    public bool SupportsPreviewScaling => false;

    /// <summary>
    /// Creates a logger from the shared factory on each access.
    /// </summary>
    private static ILogger Log => AnalysisCore.LoggerFactory.CreateLogger<DLSegmentationOperation>();

    public bool FiltersParts => false;

    bool IPreviewAwareOperation.SupportsPreviewRecoloring => false;
    
    /// <summary>
    /// Stores the path and metadata even when loading failed, but only metadata with an OK status
    /// replaces output classes and model outputs, so a failed load keeps the previous classes. With
    /// reconfigureOutputs, the output port is cleared before the pipeline is told its outputs
    /// changed.
    /// </summary>
    public void SetONNXModelInfo(string path, ModelMetaData metaData, bool resetCustomSettings, bool reconfigureOutputs)
    {
        m_settings.ModelFilePath = path;
        m_segmentationInfo.ONNXModelMetadata = metaData;

        if (metaData != null && metaData.ResultStatus.IsOk)
        {
            m_settings.OutputClasses = metaData.Classes;
            m_settings.ModelOutputs = metaData.ValidOutputs.ToArray();
        }

        if (resetCustomSettings)
        {
            ResetCustomSettings();
        }

        if (reconfigureOutputs)
        {
            OutputPorts[0].ClearOutputs(false);
            OnPropertyChanged(nameof(ModelFilePath));
            Pipeline?.NotifyOperationOutputsChanged(Adapter);
        }
    }

    /// <summary>
    /// Container metadata yields a single output whose channel count equals the number of class
    /// names, colored by one-based index: names [A, B] get GetColor(1) and GetColor(2). Null
    /// metadata or missing names leave the previous outputs and classes in place.
    /// </summary>
    public void SetAIModel(Guid? modelId, string modelName, AIModelMetadata? metadata, bool reconfigureOutputs)
    {
        m_settings.ModelId = modelId;
        m_settings.ModelName = modelName;
        m_segmentationInfo.AIModelMetadata = metadata;

        if (metadata != null && metadata.ClassNames != null)
        {
            // @note: in docker run the background class will be added inside the docker operation
            m_settings.ModelOutputs = new[] { new OutputInfo("", 0, metadata.ClassNames.Length) };
            m_settings.OutputClasses = metadata.ClassNames.Select((name, idx) => new ObjectClass(name, ObjectColor.GetColor(idx + 1))).ToArray();
        }

        if (reconfigureOutputs)
        {
                OutputPorts[0].ClearOutputs(false);
                OnPropertyChanged(nameof(ModelId));
                Pipeline?.NotifyOperationOutputsChanged(Adapter);
        }
    }

    /// <summary>
    /// Base checks run first and return on error; the later checks follow, and the chosen path's
    /// result is added, so a base warning is kept in the combined result.
    /// </summary>
    public override OperationResult Configure()
    {
        OperationResult result = base.Configure();
        if (result.IsError)
        {
            return result;
        }

        var outChannel = GetNecessaryChannels();

        // An empty channel selection gives an empty array and fails here.
        if (outChannel == null || outChannel.Count() == 0)
        {
            return OperationResult.Error("Invalid channel selection.");
        }

        if (OutputPorts[0].Extent == null)
        {
            return OperationResult.Error("Invalid pipeline configuration.");
        }

        if (ModelType == DLModelTypes.ONNXSemantic)
        {
            result += ConfigureForONNXSegmentation();
        }
        else
        {
            result += ConfigureForContainerSegmenation();
        }

        return result;
    }

    /// <summary>
    /// Replaces the whole settings record and copies the object name pattern back to the base. It
    /// then reloads metadata for the stored type, without resetting custom settings and, by the
    /// default argument, without reconfiguring outputs.
    /// </summary>
    public override void LoadJsonSettings(string json, ISettingsErrorHandler errorHandler)
    {
        m_settings = LoadJsonSettings(json, errorHandler, DLSegmentationSettings.CreateDefault);
        ObjectNamePattern = m_settings.ObjectNamePattern;
        LoadMetadata(m_settings.ModelId,m_settings.ModelFilePath, m_settings.ModelType, resetCustomSettings:false);
    }

    /// <summary>
    /// The current name pattern is written into the settings first. A copy then drops the value the
    /// active type does not use: container models save no file path, and ONNX models save
    /// Guid.Empty as the id. m_settings itself keeps both.
    /// </summary>
    public override void SaveSettings(XmlElement element, SerializationContext context)
    {
        m_settings.ObjectNamePattern = ObjectNamePattern;
        var settingsCopy = m_settings with { ModelFilePath = m_settings.ModelType == DLModelTypes.ContainerInstance ? null : m_settings.ModelFilePath,
            ModelId = m_settings.ModelType == DLModelTypes.ONNXSemantic ? Guid.Empty : m_settings.ModelId };
        element.InnerText = JsonConvert.SerializeObject(settingsCopy);
    }

    /// <summary>
    /// Pairs each selected input channel's storage identifier, resolved through StorageFactory,
    /// with that channel's component.
    /// </summary>
    public ChannelIdentifierWithComponent[] GetNecessaryChannels()
    {
        return GetPrimaryInputPort().Channels.Select(c => new ChannelIdentifierWithComponent(StorageFactory.GetChannelIdentifier(GetPrimaryInputPort(), c),c.Component)).ToArray();
    }

    #region Preview
    /// <summary>
    /// One segment layer; its Id "Result" is also the layer id GetPreview passes to the preview
    /// publisher.
    /// </summary>
    public PreviewLayerDescription[] PreviewLayers() => new[]
    {
        new PreviewLayerDescription
        {
            Id = "Result", Name = "Result", Description = "shows the segments that are going to be created.",
            Type = PreviewLayerType.Segments
        }
    };

    /// <summary>
    /// Never reports custom warnings.
    /// </summary>
    public bool HasCustomPreviewWarnings(PreviewRequest previewRequest, out string[] warnings)
    {
        warnings = null;
        return false;
    }

    public InputPort GetPreviewInputPort()
    {
        return GetPrimaryInputPort();
    }

    /// <summary>
    /// Every failure path returns null except missing or invalid input channels, which yield a
    /// MissingChannelInput result.
    /// </summary>
    public PreviewResult? GetPreview(PreviewRequest previewRequest, IProgressMonitor monitor)
    {
        if (BlockRunningOperation != null)
        {
            return null;
        }

        // Preview is computed only while the adapter state is at most Configured and the first
        // input port is connected.
        if (Adapter == null || Adapter.State > OperationState.Configured || Pipeline == null || !InputPorts[0].IsConnected) // we need the initialized due the channel identifiers
        {
            return null;
        }

        var channels = GetNecessaryChannels()?.ToArray();
        if(channels == null)
        {
            return null;
        }

        VoxelStorage? inputStorage = null;
        ObjectStorage? outputStorage = null;
        try
        {

            // The inner try turns any failure to open or validate the preview storage into a
            // missing-channel result, not into the generic null of the outer catch.
            try
            {
                inputStorage = StorageFactory.GetOrCreatePreviewVoxelStorage(InputPorts[0], channels);

                var result = AnalysisValidation.CheckInputStorage(inputStorage);
                if (result.IsError)
                {
                    return PreviewResult.MissingChannelInput(this);
                }

                result = AnalysisValidation.CheckChannels(inputStorage, channels);
                if (result.IsError)
                {
                    return PreviewResult.MissingChannelInput(this);
                }
            }
            catch
            {
                return PreviewResult.MissingChannelInput(this);
            }


            // The preview extent is the input extent cropped to the requested bounds. Work is
            // limited to its intersection with the input's own cropped bounds; with no overlap,
            // the result is returned without running a model.
            var extent = inputStorage.Extent.Clone();
            extent.CroppedBounds = previewRequest.PreviewBounds;
            var previewResult = new PreviewResult(PreviewLayers(), extent, PreviewType.ImageToObject, !previewRequest.Provide3DPreview);
            outputStorage = StorageFactory.CreateObjectStorage(inputStorage, inputStorage.Extent); //To avoid having any old object data inside
            if (Bounds4D.Intersects(inputStorage.Extent.CroppedBounds, extent.CroppedBounds, out var workingBounds))
            {
                var workingExtent = extent.Clone();
                workingExtent.CroppedBounds = workingBounds;

                var input = new SegmentationInput
                {
                    InputVoxelStorage = inputStorage,
                    InputChannels = channels,
                    OutputObjectStorage = outputStorage,
                    WorkingExtent = workingExtent,
                    CalculatePreview = true,
                    StorePreviewVoxelData = !previewRequest.Provide3DPreview,
                    PreviewResult = previewResult
                };

                // One unit of work, handed to the ONNX strategy as a sub-monitor below.
                monitor.BeginTask("Calculating Preview", 1);

                // The tag name is the first object tag of the primary output extent, which both
                // Configure paths fill starting with the tag named after the adapter.
                PreviewObjectPublisher publisher = new PreviewObjectPublisher(meshing, input.OutputObjectStorage, previewRequest.ObjectBounds, input.PreviewResult,
                    GetPrimaryOutputPort().Extent?.ObjectTags?.FirstOrDefault()?.Name, PreviewLayers()[0].Id, previewRequest.Provide3DPreview);
                if (ModelType == DLModelTypes.ONNXSemantic)
                {
                    // The ONNX branch relies on the labeler, creator and strategy state from the
                    // last Configure; without metadata there is nothing to run.
                    if (m_segmentationInfo.ONNXModelMetadata == null)
                    {
                        return null;
                    }

                    UsageLogEntry?.AddSettings(new {OperationType= m_settings.ModelType.ToString()});
                    var segmentationRequest = PrepareSemanticSegRequest(input, publisher);
                    var res = m_strategy.Run(segmentationRequest, ProcessingFlags.Preview, new SubProgressMonitor(monitor, 1));
                    if (!res.IsOk)
                    {
                        return null;
                    }
                }
                else
                {
                    if (m_segmentationInfo.AIModelMetadata == null || m_settings.ModelId == null)
                    {
                        return null;
                    }

                    UsageLogEntry?.AddSettings(new {OperationType= m_settings.ModelType.ToString(), DockerMode= AiModelPreferences.Get().DockerMode.ToString()});
                    // A new runner is built on each call from the current settings and channels,
                    // with the class-to-tag map from the last container Configure.
                    var containerSegRunner = new DLContainerSegRunner(m_settings, Channels);
                    containerSegRunner.ClassTagMap = m_classTagMap;
                    var res = containerSegRunner.GetPreview(input, publisher, PreviewLayers(), monitor);

                    if (res == null || !res.IsOk)
                    {
                        return null;
                    }
                }
            }

            if (previewRequest.Provide3DPreview)
            {
                // The warning reports only the X ratio, although Y is also checked: a desired 512
                // by 512 over bounds of 1024 by 600 reports 50 %.
                if (previewRequest.DesiredResolution.SizeX < previewRequest.PreviewBounds.SizeX || previewRequest.DesiredResolution.SizeY < previewRequest.PreviewBounds.SizeY)
                {
                    previewResult.Warnings.Add(string.Format(ScaledDownText, 100d * previewRequest.DesiredResolution.SizeX / previewRequest.PreviewBounds.SizeX));
                }
            }
            return previewResult;
        }
        catch (Exception e)
        {
            // Any exception from storage creation or inference is logged and turns into a null
            // preview.
            Log.Error("Segmenter Preview failed.", e);
            return null;
        }
        finally
        {
            // Runs on every return inside the try, so both temporary storages are closed even
            // after early returns.
            inputStorage?.Close(new NullErrorHandler(), false, false, new NullProgressMonitor());
            outputStorage?.Close(new NullErrorHandler(), false, false, new NullProgressMonitor());
        }
    }

    #endregion

    #region Features

    /// <summary>
    /// Yields the confidence feature id only for container models with a non-empty id; ONNX models
    /// provide no feature.
    /// </summary>
    public IEnumerable<string> GetFeatureIds()
    {
        if (!string.IsNullOrEmpty(m_settings.ConfidenceFeatureId) && ModelType == DLModelTypes.ContainerInstance)
        {
            yield return m_settings.ConfidenceFeatureId;
        }
    }

    void IFeatureOperation.UpdateFeatures(Dictionary<string, string> featureMapping)
    {
        // nothing to do here since this operation has a single feature
    }
    #endregion

    #region Other
    public void CleanExtremaCache()
    {
        // Clearing to null makes the next ONNX Configure give the labeler a new empty cache.
        if (m_segmentationInfo != null)
        {
            m_segmentationInfo.ExtremaCache = null;
        }
    }

    public void BeginLoadingModel()
    {
        // Blocks both preview and run until EndLoadingModel is called.
        BlockRunningOperation = new BlockRunningOperation { Reason = "Loading Model, cannot run the operation!" };
    }
    public void EndLoadingModel()
    {
        BlockRunningOperation = null;
        // Notifies with the method name as the property name once loading has finished.
        OnPropertyChanged(nameof(EndLoadingModel));
    }
    #endregion

    /// <summary>
    /// Refuses to run while a model loads. It then checks the channels, input storage, input
    /// channels and output storage in that order, and dispatches on ModelType. The finally block
    /// logs the elapsed time and closes the input storage.
    /// </summary>
    protected override OperationResult RunCore(IProgressMonitor monitor)
    {
        if(BlockRunningOperation != null)
        {
            return OperationResult.Error(BlockRunningOperation.Reason);
        }

        var stopWatch = Stopwatch.StartNew();
        Log.Info("Start inference...");

        var outChannel = GetNecessaryChannels();

        if (outChannel == null || outChannel.Count() == 0)
        {
            return OperationResult.Error("Invalid channel selection.");
        }

        var input = new SegmentationInput
        {
            InputChannels = outChannel,
            InputVoxelStorage = StorageFactory.GetInputVoxelStorage(InputPorts[0], outChannel, false),
            OutputObjectStorage = GetOutputStorage<ObjectStorage>(0),
            WorkingExtent = InputPorts[0].Extent.Clone(),
            PreviewResult = null,
            CalculatePreview = false
        };

        var result = OperationResult.Ok();

        try
        {
            // The first check assigns and so replaces the initial Ok; the later checks add, so a
            // warning from one check survives into the returned result.
            result = AnalysisValidation.CheckInputStorage(input.InputVoxelStorage);
            if (result.IsError)
            {
                return result;
            }

            result += AnalysisValidation.CheckChannels(input.InputVoxelStorage, outChannel);
            if (result.IsError)
            {
                return result;
            }

            result += AnalysisValidation.CheckOutputStorage(input.OutputObjectStorage);
            if (result.IsError)
            {
                return result;
            }
            var publisher = new ObjectStoragePublisher();

            if (ModelType == DLModelTypes.ONNXSemantic)
            {
                if (m_segmentationInfo.ONNXModelMetadata == null)
                {
                    return OperationResult.Error("Failed to load model metadata");
                }

                UsageLogEntry?.AddSettings(new {OperationType= m_settings.ModelType.ToString()});
                CleanExtremaCache();
                var segmentationRequest = PrepareSemanticSegRequest(input, publisher);
                result += m_strategy.Run(segmentationRequest, ProcessingFlags.None, monitor);
            }
            else
            {
                // Only the metadata is checked here; an empty or missing model id is rejected by
                // ConfigureForContainerSegmenation.
                if (m_segmentationInfo.AIModelMetadata == null)
                {
                    return OperationResult.Error("Failed to load model metadata");
                }

                UsageLogEntry?.AddSettings(new {OperationType= m_settings.ModelType.ToString(), DockerMode= AiModelPreferences.Get().DockerMode.ToString()});
                var containerSegRunner = new DLContainerSegRunner(m_settings, Channels);
                containerSegRunner.ClassTagMap = m_classTagMap;
                result += containerSegRunner.RunCore(input, monitor);


            }
            return result;


        }
        finally
        {
            Log.Info($"Total inference time: {stopWatch.Elapsed}");
            input.InputVoxelStorage?.Close(new NullErrorHandler(), false, false, new NullProgressMonitor());
        }

    }

    protected override ObjectOperationType OperationType => ObjectOperationType.ObjectSource;

    #region Configure

    /// <summary>
    /// Adds the adapter-named tag, then one tag per model output channel. Environment and model
    /// checks follow, each of which may return early. The finally block writes the builder's tags
    /// to the output extent, so even an error leaves the tags built so far published.
    /// </summary>
    private OperationResult ConfigureForContainerSegmenation()
    {
        var notifications = new List<string>();

        var outputSpecificObjectTypes = GetOutputObjectTypes(0);
        var builder = new ObjectTagIdentifierBuilder(OutputPorts[0], true);

        builder.AddNew(this.Adapter.Name, outputSpecificObjectTypes.ToArray(), NoneColorModes, ColorMode.CUSTOM, Color.Cyan, isActive: true);

        try
        {
            // Both a null id and Guid.Empty count as no model selected.
            if (m_settings.ModelId == Guid.Empty || m_settings.ModelId == null)
            {
                return OperationResult.Error("Select a valid model");
            }


            if (AiModelSupportProvider.AiModelSupport == null || !AiModelSupportProvider.AiModelSupport.IsInitialized)
            {
                return OperationResult.Error("AI model services cannot be reached. Make sure Docker is running and AI Model Store is configured properly.");
            }

            // Local Docker without CUDA only adds a warning; it becomes an error further down when
            // the model metadata requires a GPU.
            if (!AiModelSupportProvider.AiModelSupport.IsInitializedUsingRemoteDocker && !m_cudaPreferences.CudaEnabled)
            {
                notifications.Add("GPU acceleration is not active (see “Preferences > Analysis > Machine Learning”). \r\nThe computation may take a long time.");
            }

            var outputObjectClasses = new List<ObjectTagIdentifier>();
            m_classTagMap = new Dictionary<string, string>();

            var useCustomClasses = m_settings.OutputClasses != null && m_settings.OutputClasses.Length > 0;
            var outputInfos = (m_settings.ModelOutputs != null && m_settings.ModelOutputs.Length > 0)
                ? m_settings.ModelOutputs
                : Array.Empty<OutputInfo>();

            var customClasses = m_settings.OutputClasses ?? Array.Empty<ObjectClass>();
            var classSlot = 0;
            // The loop covers the channel total of all outputs; after SetAIModel with three class
            // names that is one output of three channels, giving three tags named from the custom
            // classes, or "Class #1" to "Class #3" when there are none. classSlot advances in step
            // with idx.
            for (var idx = 0; idx < outputInfos.Sum(x => x.ChannelCount); idx++)
            {
                var cls = (useCustomClasses && classSlot < customClasses.Length)
                    ? customClasses[classSlot]
                    : new ObjectClass($"Class #{idx + 1}", ObjectColor.GetColor(idx + 1));

                var objectIdentifier = builder.AddNew(cls.Name, outputSpecificObjectTypes.ToArray(), SourceColorModes, ColorMode.MULTICLASS,
                    Color.FromArgb(cls.Color), isActive: cls.IsActive);
                outputObjectClasses.Add(objectIdentifier);

                // A null identifier stays in the list for the all-null check below but gets no
                // entry in the tag map.
                if (objectIdentifier != null)
                {
                    m_classTagMap[cls.Name] = objectIdentifier.Name;
                }
                    classSlot++;
            }

            // All on an empty list is true, so a model with no output channels also fails here.
            if (outputObjectClasses.All(cls => cls == null))
            {
                return OperationResult.Error("Select at least one output class to run the operation.");
            }

            var modelMeta = m_segmentationInfo.AIModelMetadata;

            var modelMetaDataValidationResult = AIModelMetadata.Validate(modelMeta);
            if (modelMetaDataValidationResult.IsError)
            {
                return modelMetaDataValidationResult;
            }

            if (modelMetaDataValidationResult.HasWarning)
            {
                notifications.Add(modelMetaDataValidationResult.Message);
            }

            // The selected channel count must equal the length of the model's channel structure; a
            // missing structure compares unequal and fails too.
            if (modelMeta?.ChannelStructure?.Length != Channels.Length)
            {
                return OperationResult.Error($"Invalid number of channels, selected model needs {modelMeta?.ChannelStructure?.Length} channels.");
            }

            var extent = InputPorts[0].Extent;
            if (extent == null)
            {
                return OperationResult.Error("Invalid pipeline configuration.");
            }

            var pt = extent.PixelType;
            // An unknown pixel type skips the check, and so does a model without a supported-type
            // list, because the lifted result is null rather than true.
            if (pt != PixelType.Unknown && modelMeta?.SupportedPixelTypes?.All(itm => itm != pt.ToString()) == true)
            {
                return OperationResult.Error("Selected model doesn't support the current pixel type.");
            }

            // The comparisons are lifted: with no minimum size they are false and the check
            // passes. With a minimum width of 64, a cropped width of 48 fails.
            if (extent.CroppedBounds.SizeX < modelMeta?.MinImageSize?.Width || extent.CroppedBounds.SizeY < modelMeta?.MinImageSize?.Height)
            {
                return OperationResult.Error($"The selected model needs bigger spatial dimensions. Minimum allowed width/height is {modelMeta?.MinImageSize?.Width}/{modelMeta?.MinImageSize?.Height}.");
            }

            if (modelMeta?.RequiresGPU == true && !m_cudaPreferences.CudaEnabled)
            {
                return OperationResult.Error("GPU acceleration is not active (see “Preferences > Analysis > Machine Learning”). \r\nThis model requires GPU acceleration.");
            }

            if (notifications.Count > 0)
            {
                // All collected notifications are joined by blank lines into one warning.
                return OperationResult.Warning(string.Join("\r\n\r\n", notifications));
            }

            return OperationResult.Ok();
        }
        finally
        {
            OutputPorts[0].Extent.ObjectTags = builder.ToArray();
        }
    }

    /// <summary>
    /// Adds the GPU note and builds and publishes the class tags before validating the model, so
    /// the tags stay even when validation fails. It then configures the labeler, object creator and
    /// strategy, and only afterwards runs the overlap, channel and range checks, so a failing
    /// Configure still leaves those objects updated.
    /// </summary>
    private OperationResult ConfigureForONNXSegmentation()
    {
        var notifications = new List<string>();

        if (!m_cudaPreferences.EffectiveUseCudaONNX())
        {
            notifications.Add("GPU acceleration is not active (see “Preferences > Analysis > Machine Learning”). \r\nThe computation may take a long time.");
        }


        var outputSpecificObjectTypes = GetOutputObjectTypes(0);
        var builder = new ObjectTagIdentifierBuilder(OutputPorts[0], true);

        builder.AddNew(this.Adapter.Name, outputSpecificObjectTypes.ToArray(), NoneColorModes, ColorMode.CUSTOM, Color.Cyan, isActive: true);

        var outputObjectClasses = AddClassTags(builder, outputSpecificObjectTypes);

        OutputPorts[0].Extent.ObjectTags = builder.ToArray();

        var modelMeta = m_segmentationInfo.ONNXModelMetadata;
        var modelPathValidationResult = DLBaseRunner.ValidateModel(m_settings.ModelFilePath, modelMeta);
        if (modelPathValidationResult.IsError)
        {
            return modelPathValidationResult;
        }

        if (modelPathValidationResult.HasWarning)
        {
            notifications.Add(modelPathValidationResult.Message);
        }

        // The class check only applies when the model has outputs; with none, configuration goes
        // on without any class tags.
        if (outputObjectClasses.Length > 0)
        {
            if (outputObjectClasses.SelectMany(tags => tags).All(cls => cls == null))
            {
                return OperationResult.Error("Select at least one output class to run the operation.");
            }
        }

        m_labeler.Settings = m_settings;
        // Missing metadata or a cleared cache are replaced by new empty instances, so the labeler
        // never receives null here.
        m_labeler.InferenceInfo = new ValidatedDLONNXInferenceInfo
        {
            ONNXModelMetadata = modelMeta ?? new(),
            CustomNumOfBatch = m_segmentationInfo.CustomNumOfBatch,
            ExtremaCache = m_segmentationInfo.ExtremaCache ?? new()
        };

        // Keeps one tag array per model output, the grouping AddClassTags returns.
        var outputSpecificObjectTypes2D = outputObjectClasses.Select(tags => tags).ToArray();
        m_labeler.Classes = outputSpecificObjectTypes2D;
        m_objectCreator.Classes = outputSpecificObjectTypes2D;
        m_objectCreator.Connectivity = Connectivity;
        m_objectCreator.AllowHoles = AllowHoles;

        m_strategy.ModelExpectedBlockSize = modelMeta?.InputShape;
        // Each axis takes the custom value when CustomizeSettings is on, otherwise the metadata
        // overlap, otherwise 0. Z uses the custom value only for 3D models: with customizing on, a
        // 2D model and MinOverlapZ 4, Z still comes from the metadata.
        m_strategy.ModelExpectedOverlap = new Point
        {
           X = m_settings.CustomizeSettings ? m_settings.MinOverlapX : modelMeta?.MinOverlap?.X ?? 0,
           Y = m_settings.CustomizeSettings ? m_settings.MinOverlapY : modelMeta?.MinOverlap?.Y ?? 0,
           Z = m_settings.CustomizeSettings && (modelMeta?.Is3D ?? false) ? m_settings.MinOverlapZ ?? 0 : modelMeta?.MinOverlap?.Z ?? 0
        };
        m_strategy.PerformPlaneWise = PerformPlaneWise;
                                             
        // With null metadata the lifted comparison is always unequal, so this also fails when no
        // model metadata is loaded.
        if (Channels.Length != modelMeta?.InputShape.C)
        {
            return OperationResult.Error($"Invalid number of channels, selected model needs {modelMeta?.InputShape.C} channels.");
        }
        // With a model width of 256, an overlap of 127 passes (254 < 256) and 128 fails (256 >=
        // 256); the message then names 128 as the bound.
        if (m_settings.MinOverlapX < 0 || m_settings.MinOverlapX * 2 >= modelMeta?.InputShape.X)
        {
            return OperationResult.Error($"Invalid overlap. MinOverlap X must be a positive value and smaller than {modelMeta?.InputShape.X / 2}.");
        }

        if (m_settings.MinOverlapY < 0 || m_settings.MinOverlapY * 2 >= modelMeta?.InputShape.Y)
        {
            return OperationResult.Error($"Invalid overlap. MinOverlap Y must be a positive value and smaller than {modelMeta?.InputShape.Y / 2}.");
        }

        if (m_settings.MinOverlapZ != null && (m_settings.MinOverlapZ < 0 || m_settings.MinOverlapZ * 2 >= modelMeta?.InputShape.Z))
        {
            return OperationResult.Error($"Invalid overlap. MinOverlap must be a positive value and smaller than {modelMeta?.InputShape.Z / 2}.");
        }

        var extent = InputPorts[0].Extent;
        var pt = extent.PixelType;
        if (m_settings.Normalization == DLNormalizationMode.Manual)
        {
            // Manual normalization needs a minimum of at least 0 and a maximum no higher than the
            // pixel type's restricted maximum.
            if (m_settings.MaxNormalization > pt.Info().MaxValueRestricted || m_settings.MinNormalization < 0)
            {
                return OperationResult.Error("Invalid settings. Normalization range doesn't match full data range.");
            }
        }

        if (modelMeta != null && modelMeta.Is3D)
        {
            // Too few planes for a 3D model only adds a warning.
            if (extent.CroppedBounds.SizeZ < modelMeta?.InputShape.Z)
            {
                notifications.Add($"Not enough planes. The model is 3D and is trained on {modelMeta?.InputShape.Z} planes.");
            }
        }

        if (m_settings.LabelingMethod == SemanticThresholdMethod.BestClassAboveThreshold && (m_settings.LabelingThreshold < 0 || m_settings.LabelingThreshold > 1))
        {
            notifications.Add("The operation assumes model outputs are normalized to 0-1, and a threshold in this range is expected." +
                "Set a value outside of this range only if the model output is normalized differently.");
        }

        if (notifications.Count > 0)
        {
            return OperationResult.Warning(string.Join("\r\n\r\n", notifications));
        }

        return OperationResult.Ok();
    }

    /// <summary>
    /// Returns one tag array per model output, in output order. Custom classes are consumed by a
    /// running index across all outputs. Fallback names restart at "Class #1" for each output,
    /// while fallback colors use the running index: two outputs of two channels without custom
    /// classes give Class #1, #2, #1, #2 with colors 1 to 4.
    /// </summary>
    private ObjectTagIdentifier[][] AddClassTags(ObjectTagIdentifierBuilder builder, int[] types)
    {
        var outputObjectCategories = new List<List<ObjectTagIdentifier>>();
        var stackMultipleOutputs = false;
        var anyOutputHasMultipleChannels = false;
        var outputs = Array.Empty<OutputInfo>();
        if (m_settings.ModelOutputs != null && m_settings.ModelOutputs.Length > 0)
        {
            stackMultipleOutputs = m_settings.ModelOutputs.Length > 1;
            anyOutputHasMultipleChannels = m_settings.ModelOutputs.Any(output => output.ChannelCount > 1);
            outputs = m_settings.ModelOutputs;
        }

        var useCustomClasses = m_settings.OutputClasses != null && m_settings.OutputClasses.Length > 0;
        var customClasses = m_settings.OutputClasses ?? Array.Empty<ObjectClass>();
        var classIndex = 0;
        foreach (var output in outputs)
        {
            var objectClasses = new List<ObjectTagIdentifier>();
            // An output without a name shows as "Output n", with n being its one-based index.
            string outputName = output.Name ?? $"Output {output.Index + 1}";

            for (int channelIdx = 0; channelIdx < output.ChannelCount; ++channelIdx)
            {
                var className = (useCustomClasses && classIndex < customClasses.Length)
                                    ? customClasses[classIndex].Name
                                    : $"Class #{(channelIdx + 1)}";
                var classColor = (useCustomClasses && classIndex < customClasses.Length)
                                    ? customClasses[classIndex].Color
                                    : ObjectColor.GetColor(classIndex + 1);
                // The final tag name combines output and class name according to whether there are
                // several outputs and whether any output has several channels.
                var outputClass = new ObjectClass(DLBaseRunner.GetOutputNamePattern(outputName, className, stackMultipleOutputs, anyOutputHasMultipleChannels), classColor);

                // Only the first channel of an output can count as background, and only when its
                // final formatted name is "Background", ignoring case; that tag is created
                // inactive.
                var isBackground = channelIdx == 0  && outputClass.Name != null && outputClass.Name.Equals("Background", StringComparison.InvariantCultureIgnoreCase);
                var objectIdentifier = builder.AddNew(outputClass.Name, types, SourceColorModes, ColorMode.MULTICLASS, Color.FromArgb(outputClass.Color), isActive: outputClass.IsActive && !isBackground);

                objectClasses.Add(objectIdentifier);
                classIndex++;
            }
            outputObjectCategories.Add(objectClasses);
        }
        return outputObjectCategories.Select(el=>el.ToArray()).ToArray();
    }
    #endregion

    /// <summary>
    /// The labeler and strategy both get the current thread count on every request. The labeler,
    /// creator and merger instances are shared across requests, while the filter is new each time.
    /// </summary>
    private SegmentationRequest PrepareSemanticSegRequest(SegmentationInput input, ObjectPublisher publisher)
    {
        var threadCount = DLBaseRunner.GetNumberOfThreadsToUse();
        m_labeler.MaximumNumberOfThreads = m_strategy.MaximumNumberOfThreads = threadCount;
        return new SegmentationRequest
        {
            Input = input,
            Labeler = m_labeler,
            Creator = m_objectCreator,
            Merger = m_objectMerger,
            Filter = new ObjectFilter(),
            Publisher = publisher
        };
    }

    /// <summary>
    /// Goes through the public setters, so each changed value raises its own property notification.
    /// Without metadata values, overlaps become 0, Z becomes null for non-3D models and the range 0
    /// to 1.
    /// </summary>
    private void ResetCustomSettings()
    {
        CustomizeSettings = false;
        //@note: this should always have a value since this function is used inside InitializedDLSegmentationOperation() and inside DLButton_OnClick() ONLY when the metadata was successfully loaded
        MinOverlapX = m_segmentationInfo.ONNXModelMetadata?.MinOverlap?.X ?? 0;
        MinOverlapY = m_segmentationInfo.ONNXModelMetadata?.MinOverlap?.Y ?? 0;
        MinOverlapZ = m_segmentationInfo.ONNXModelMetadata?.Is3D == true ? m_segmentationInfo.ONNXModelMetadata?.MinOverlap?.Z ?? 0 : null;
        MinValue = m_segmentationInfo.ONNXModelMetadata?.ExpectedMinRange ?? 0;
        MaxValue = m_segmentationInfo.ONNXModelMetadata?.ExpectedMaxRange ?? 1;
    }

    /// <summary>
    /// The container branch looks up the local model version only when the model service is
    /// initialized and the id is non-empty. Otherwise the metadata stays null, and SetAIModel still
    /// stores the id and keeps the current name. Types other than the two handled ones do nothing.
    /// </summary>
    private void LoadMetadata(Guid? modelId, string? modelFilePath, DLModelTypes modelType, bool resetCustomSettings, bool reconfigureOutputs = false)
    {
        switch (modelType)
        {
            case DLModelTypes.ContainerInstance:
            {
                AIModelMetadata? metadata = null;
                var modelName = ModelName;

                if (AiModelSupportProvider.AiModelSupport?.IsInitialized == true)
                {
                    if (modelId != null && modelId != Guid.Empty)
                    {
                        var version = AiModelSupportProvider.AiModelSupport.GetLocalModelVersion(modelId.Value);
                        if (version != null)
                        {
                            modelName = AIModelMetadata.GetModelName(version);
                            metadata = AIModelMetadata.Load(AiModelSupportProvider.AiModelSupport, version);
                        }
                    }
                }

                SetAIModel(modelId, modelName, metadata, reconfigureOutputs);

                break;
            }
            case DLModelTypes.ONNXSemantic: 
            {
                // The loaded metadata is passed on whatever its status; SetONNXModelInfo adopts
                // classes and outputs only from metadata with an OK status.
                var metaData = ModelMetaData.Load(modelFilePath);
                SetONNXModelInfo(modelFilePath, metaData, resetCustomSettings, reconfigureOutputs);
                break;
            }
            default: break;
        }
    }
}
