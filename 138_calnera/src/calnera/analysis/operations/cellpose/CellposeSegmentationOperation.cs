/*
 * Configures and runs a Cellpose model that segments one or two voxel input channels into labeled
 * objects, both for full runs and for previews. The scriptable properties read and write a shared
 * CellposeSettings object, while the model metadata, the 3D flag and a cached normalization
 * extrema handler live in a CellposeInferenceInfo. Configure validates the settings and estimates
 * how many processing blocks a run would need. RunCore rescales the input so that objects match
 * the model's expected diameter, chooses either fixed-size 3D tiling or plane-wise 2D processing,
 * and hands a CellposeSegmentationProcessor to that strategy. GetPreview reuses the same RunCore
 * path on a zoomed preview storage, and a run is refused between BeginLoadingModel and
 * EndLoadingModel.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Xml;

using calnera.analysis.core;
using calnera.analysis.design;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.imageProcessing.strategies;
using calnera.analysis.impl;
using calnera.analysis.operations.dl;
using AnalysisOperations.DL.Cellpose;
using calnera.processing.execution;
// using calnera.processing.framework.pipelines.execution;
using calnera.ImageAbstraction;
// using calnera.ImageAbstraction.impl;
// using calnera.personalization.api.dockerzip;
using Microsoft.Extensions.Logging;

using calnera.analysis.imageProcessing.utils;
using calnera.analysis.preferences;
using calnera.analysis.utils;
using calnera.units;

using Newtonsoft.Json;
using calnera.analysis.preview;
// using calnera.analysis.operations.OperationOnErrorHandling;
// using calnera.analysis.imageProcessing.mesh;
using calnera.analysis.segmentation;
using calnera.analysis.segmentation.publishers;

namespace calnera.analysis.operations.cellpose
{
  /// <summary>
  /// Predicts the location of cells using a Cellpose model.
  /// </summary>
  [Operation("calnera.analysis.segmentation.CellposeSegmentationOperation", Name = "Cellpose-based Segmenter", Description = "Loads and run a Cellpose model.", CategoryId = "operation.category.segmentation", HelpId = 1039)]
  public class CellposeSegmentationOperation : SegmentationOperationBase, IPreviewAwareOperation, IDeprecatedOperation
  {
    // Description of magic numbers, default values, lower and upper bounds.
    public const int MaxDiameter = 600;
    /// <summary>
    /// Configure multiplies these pixel counts by the smallest voxel size, so with 0.5 µm voxels
    /// the effective diameter must lie between 2.5 and 300 µm.
    /// </summary>
    public const int MinDiameter = 5;
    public const int DefaultDiameter = 30;
    /// <summary>
    /// Caps the tile width of the plane-wise 2D strategy; EstimateBlockCount uses the same cap so
    /// its count matches a real run.
    /// </summary>
    private const int Maximum2DTileSize = 8192;

    /// <summary>
    /// Holds every scriptable value and is written as JSON by SaveSettings; LoadJsonSettings
    /// replaces the whole object rather than updating it.
    /// </summary>
    protected CellposeSettings m_settings;

    /// <summary>
    /// Holds the loaded model metadata, the 3D decision and the extrema cache; RunCore does not
    /// pass this object on but builds a ValidatedCellposeInferenceInfo from its fields.
    /// </summary>
    private CellposeInferenceInfo m_inferenceInfo;
    /// <summary>
    /// Used only by the preview object publisher in GetPreview.
    /// </summary>
    private readonly IAnalysisMeshing meshing = AnalysisCore.Meshing;
    private ILogger m_logger = AnalysisCore.LoggerFactory.CreateLogger<CellposeSegmentationOperation>();


    /// <summary>
    /// Initializes a new instance of the <see cref="CellposeSegmentationOperation"/> class.
    /// </summary>
    /// <param name="descriptor">Descriptor.</param>
    public CellposeSegmentationOperation(OperationDescriptor descriptor)
      : base(descriptor)
    {
      // The second, optional port; the rest of the class addresses it as InputPorts[1], with the
      // primary port at index 0.
      InputPort input2 = CreateInputPort("Image2", StorageType.Voxel);
      input2.MustBeConnected = false;

      m_settings = CellposeSettings.CreateDefault();
      m_inferenceInfo = new CellposeInferenceInfo();
    }

    /// <summary>
    /// The operation reports itself deprecated whenever the optimized border overlap is off, that
    /// is, when 3D tiles overlap by 20% instead of 10%.
    /// </summary>
    bool IDeprecatedOperation.IsDeprecated => !this.m_settings.UseOptimizedBorderOverlap;
    bool IDeprecatedOperation.IsUnsupported => false;

    [Scriptable]
    public InputId Channel
    {
      get
      {
        // Returns the first channel of the primary port, or null when the port has no channel
        // list.
        var channels = this.GetPrimaryInputPort().Channels;
        if (channels == null)
        {
          return null;
        }
        else
        {
          return channels.FirstOrDefault();
        }
      }
      set
      {
        if (Channel != value)
        {
          // The cached extrema belong to the previously selected channel, so they are cleared
          // before the new connection is made.
          ResetExtremaCache();
          this.GetPrimaryInputPort().SetConnection(value, true);
        }
      }
    }

    [Scriptable]
    public InputId OptionalChannel
    {
      get
      {
        // Unlike Channel, changing this channel does not clear the extrema cache.
        var channels = this.InputPorts[1].Channels;
        if (channels == null)
        {
          return null;
        }
        else
        {
          return channels.FirstOrDefault();
        }
      }
      set
      {
        if (OptionalChannel != value)
        {
          this.InputPorts[1].SetConnection(value, true);
        }
      }
    }

    [Scriptable]
    public string ModelFilePath
    {
      get => this.m_settings.ModelFilePath;
      set
      {
        // The value is not stored directly; LoadMetadata reads the metadata for the new path and
        // SetModel stores both and raises the change notification.
        if (this.m_settings.ModelFilePath != value)
        {
          LoadMetadata(value);
        }
      }
    }

    public CellposeModelMetaData MetaData
    {
      get => this.m_inferenceInfo.Metadata;
      set
      {
        // Assigns without raising a property change notification, unlike the other setters.
        if (this.m_inferenceInfo.Metadata != value)
        {
          this.m_inferenceInfo.Metadata = value;
        }
      }
    }

    [Scriptable]
    public int ExpectedDiameter
    {
      get => this.m_settings.ExpectedDiameter;
      set
      {
        if (this.m_settings.ExpectedDiameter != value)
        {
          this.m_settings.ExpectedDiameter = value;
          OnPropertyChanged(nameof(ExpectedDiameter));
        }
      }
    }

    [Scriptable]
    public bool DiameterActive
    {
      get => this.m_settings.DiameterActive;
      set
      {
        if (this.m_settings.DiameterActive != value)
        {
          this.m_settings.DiameterActive = value;
          OnPropertyChanged(nameof(DiameterActive));
        }
      }
    }

    [Scriptable]
    public double Diameter
    {
      get => this.m_settings.Diameter;
      set
      {
        if (this.m_settings.Diameter != value)
        {
          this.m_settings.Diameter = value;
          OnPropertyChanged(nameof(Diameter));
        }
      }
    }

    [Scriptable(Name = "LowerPercentile")]
    public double LowerQuantileAsPercentage
    {
      // Exposes the fraction as a percentage for scripts, so a stored 0.998 reads as 99.8 and a
      // written 0.5 stores 0.005.
      get => this.LowerQuantile * 100.0;
      set => this.LowerQuantile = value / 100.0;
    }

    public double LowerQuantile
    {
      get => this.m_settings.LowerQuantile;
      set
      {
        if (this.LowerQuantile != value)
        {
          this.m_settings.LowerQuantile = value;
          // Normalization bounds depend on the quantile, so cached extrema are invalidated.
          this.ResetExtremaCache();
          OnPropertyChanged(nameof(LowerQuantile));
        }
      }
    }

    [Scriptable(Name = "UpperPercentile")]
    public double UpperQuantileAsPercentage
    {
      get => this.UpperQuantile * 100.0;
      set => this.UpperQuantile = value / 100.0;
    }

    public double UpperQuantile
    {
      get => this.m_settings.UpperQuantile;
      set
      {
        if (this.UpperQuantile != value)
        {
          this.m_settings.UpperQuantile = value;
          // Same reasoning as for the lower quantile: the cached extrema no longer match the new
          // bound.
          this.ResetExtremaCache();
          OnPropertyChanged(nameof(UpperQuantile));
        }
      }
    }

    [Scriptable]
    public bool UseFlowThreshold
    {
      get => this.m_settings.UseFlowThreshold;
      set
      {
        if (this.m_settings.UseFlowThreshold != value)
        {
          this.m_settings.UseFlowThreshold = value;
          OnPropertyChanged(nameof(UseFlowThreshold));
        }
      }
    }

    [Scriptable]
    public double FlowThreshold
    {
      get => this.m_settings.FlowThreshold;
      set
      {
        if (this.m_settings.FlowThreshold != value)
        {
          this.m_settings.FlowThreshold = value;
          OnPropertyChanged(nameof(FlowThreshold));
        }
      }
    }

    [Scriptable]
    public bool SmoothNetworkOutput
    {
      get => this.m_settings.SmoothNetworkOutput;
      set
      {
        if (this.m_settings.SmoothNetworkOutput != value)
        {
          this.m_settings.SmoothNetworkOutput = value;
          OnPropertyChanged(nameof(SmoothNetworkOutput));
        }
      }
    }


    [Scriptable]
    public double ProbabilityThreshold
    {
      get => this.m_settings.ProbabilityThreshold;
      set
      {
        if (this.m_settings.ProbabilityThreshold != value)
        {
          this.m_settings.ProbabilityThreshold = value;
          OnPropertyChanged(nameof(ProbabilityThreshold));
        }
      }
    }

    [Scriptable]
    public bool MinSizeFilterActive
    {
      get => this.m_settings.MinSizeFilterActive;
      set
      {
        if (this.m_settings.MinSizeFilterActive != value)
        {
          this.m_settings.MinSizeFilterActive = value;
          OnPropertyChanged(nameof(MinSizeFilterActive));
        }
      }
    }

    [Scriptable(Name = "MinSize")]
    public UnitValue MinSizeAsUnitValue
    {
      // Scripts see and set a UnitValue, while the settings keep a UnitSetting; UnitConverter
      // translates in both directions.
      get => UnitConverter.AsUnitValue(this.MinSize);
      set => this.MinSize = UnitConverter.AsUnitSetting(value);
    }

    public UnitSetting MinSize
    {
      get => m_settings.MinSize;
      set
      {
        if (m_settings.MinSize != value)
        {
          m_settings.MinSize = value;
          OnPropertyChanged(nameof(MinSize));
        }
      }
    }


    [Scriptable]
    public override ConnectivityType Connectivity
    {
      get => this.m_settings.Connectivity;
      set
      {
        if (this.Connectivity != value)
        {
          this.m_settings.Connectivity = value;
          OnPropertyChanged(nameof(Connectivity));
          // Besides the normal property notification, listeners of general segmentation settings
          // are told about the change.
          RaiseGeneralSegmentationSettingsChanged();
        }
      }
    }

    [Scriptable]
    public override bool PerformPlaneWise
    {
      get => this.m_settings.PerformPlaneWise;
      set
      {
        if (this.PerformPlaneWise != value)
        {
          this.m_settings.PerformPlaneWise = value;
          OnPropertyChanged(nameof(PerformPlaneWise));
          // A plane-wise switch changes both the plane-wise settings and whether a 2D preview is
          // accurate, so both events are raised.
          RaisePlaneWiseSettingsChanged();
          OnIs2DPreviewAccurateChanged();
        }
      }
    }

    [Scriptable]
    public override bool AllowHoles
    {
      get => this.m_settings.AllowHoles; 
      set
      {
        if (this.AllowHoles != value)
        {
          this.m_settings.AllowHoles = value;
          OnPropertyChanged(nameof(AllowHoles));
          RaiseGeneralSegmentationSettingsChanged();
        }
      }
    }

    /// <summary>
    /// Non-null only between BeginLoadingModel and EndLoadingModel; while set, RunCore fails with
    /// its Reason.
    /// </summary>
    public BlockRunningOperation BlockRunningOperation { get; private set; }

    public bool UseProtoBuf => false;

    private void LoadMetadata(string? externalModelPath)
    {
      // Metadata is loaded for whatever path is given, including null; SetModel then stores the
      // result unchecked.
      var metaData = CellposeModelMetaData.Load(externalModelPath);
      SetModel(externalModelPath, metaData);
    }

    public void SetModel(string? externalModelPath, CellposeModelMetaData metaData)
    {
      // Path and metadata are always stored, but the notification fires only when the path
      // differs, so reloading the same path updates the metadata silently.
      var modelPathHasChanged = (this.m_settings.ModelFilePath != externalModelPath);

      this.m_settings.ModelFilePath = externalModelPath;
      this.m_inferenceInfo.Metadata = metaData;

      if (modelPathHasChanged)
      {
        OnPropertyChanged(nameof(ModelFilePath));
      }
    }

    public override void LoadJsonSettings(string json, ISettingsErrorHandler errorHandler)
    {
      // The settings object is replaced wholesale; CreateDefault supplies the defaults for the
      // load.
      m_settings = LoadJsonSettings(json, errorHandler, CellposeSettings.CreateDefault);
      ObjectNamePattern = m_settings.ObjectNamePattern;

      // Because m_settings already holds this path, SetModel sees no change and raises no
      // ModelFilePath notification here.
      LoadMetadata(m_settings.ModelFilePath);

      // legacy fallback
      if (m_settings.MinSize == null)
      {
        // Settings without a MinSize entry get a zero-pixel minimum size so later code can read
        // it.
        m_settings.MinSize = new UnitSetting() { Value = 0.0, Type = UnitType.Pixel };
      }
    }

    public override void SaveSettings(XmlElement element, SerializationContext context)
    {
      // ObjectNamePattern is kept on the base class, so it is copied into the settings before the
      // whole object is serialized as the element text.
      this.m_settings.ObjectNamePattern = this.ObjectNamePattern;
      element.InnerText = JsonConvert.SerializeObject(this.m_settings);
    }

    /// <summary>
    /// Checks run in a fixed order and the first error is returned; non-fatal findings are
    /// collected and returned together as one warning at the end.
    /// </summary>
    public override OperationResult Configure()
    {
      Extent extent = this.InputPorts[0].Extent;
      if (extent == null)
      {
        return OperationResult.Error("no input data");
      }
      // Smallest voxel edge, in X and Y and also in Z when the run would be 3D; it converts the
      // pixel diameter bounds into physical units.
      double voxelSize = Math.Min(extent.PixelSize.X, extent.PixelSize.Y);
      if (ExecutesIn3D(extent))
      {
        voxelSize = Math.Min(voxelSize, extent.PixelSize.Z);
      }

      var additionalMessages = new List<string>();

      // The base result is kept so that its warning message can be merged with this operation's
      // own warnings at the end.
      OperationResult result = base.Configure();
      if (result.IsError)
      {
        return result;
      }
      if (!InputPorts[0].IsConnected)
      {
        return OperationResult.Error($"no input data");
      }

      var channels = GetNecessaryChannels();
      if (channels == null || channels.Count() == 0)
      {
        return OperationResult.Error($"Invalid channel selection.");
      }

      if (!AnalysisCore.Preferences.GetPreferences<CudaPreferences>().EffectiveUseCudaONNX())
      {
        additionalMessages.Add("GPU acceleration is not active (see “Preferences > Analysis > Machine Learning”). \r\nThe computation may take a long time.");
      }

      if (string.IsNullOrEmpty(ModelFilePath))
      {
        return OperationResult.Error($"Select a valid cellpose model.");
      }

      // Only a model diameter of 17 or 30 (DefaultDiameter) passes without a warning.
      if (ExpectedDiameter != 17 && ExpectedDiameter != DefaultDiameter)
      {
        additionalMessages.Add("The model diameter is not one of the expected values (17 or 30). This may lead to unexpected results.");
      }
      // With DiameterActive off, ExpectedDiameter 30 and a 0.5 µm voxel, the effective diameter is
      // 15 µm, inside the allowed 2.5 to 300 µm.
      double diameter = GetEffectiveDiameter(extent);
      if (diameter > MaxDiameter * voxelSize || diameter < MinDiameter * voxelSize)
      {
        return OperationResult.Error($"Diameter has to be between " + Length.Micrometers(MinDiameter * voxelSize).AsUnitValue().StringValue + " and " + Length.Micrometers(MaxDiameter * voxelSize).AsUnitValue().StringValue);
      }

      if (LowerQuantile >= UpperQuantile)
      {
        return OperationResult.Error("Normalization lower percentile has to be lower than upper percentile.");
      }

      if (LowerQuantile < 0.0)
      {
        return OperationResult.Error("Normalization lower percentile has to be equal or larger than 0 %.");
      }

      if (UpperQuantile > 1.0)
      {
        return OperationResult.Error("Normalization upper percentile has to be equal or less than 100 %.");
      }

      // The probability threshold must lie in the closed range [-6, 6].
      if (this.m_settings.ProbabilityThreshold < -6.0 || this.m_settings.ProbabilityThreshold > 6.0)
      {
        return OperationResult.Error("Mask threshold must be a value in [-6, 6] range.");
      }

      // The lower bound applies only while the flow threshold is in use, but a value above 1 is
      // rejected either way.
      if ((this.m_settings.UseFlowThreshold && this.m_settings.FlowThreshold <= 0.0) || this.m_settings.FlowThreshold > 1.0)
      {
        return OperationResult.Error("Mask quality threshold must be a value in (0, 1] range.");
      }

      var metadata = this.m_inferenceInfo.Metadata;
      if (metadata == null)
      {
        return OperationResult.Error("Couldn't load metadata!");
      }
      if (metadata.ResultStatus.IsError)
      {
        return OperationResult.Error(metadata.ResultStatus.Message);
      }

      if (Channel == null)
      {
        return OperationResult.Error($"Invalid channel selection.");
      }

      long estimatedBlocks;
      try
      {
        // Besides counting blocks, this call also sets m_inferenceInfo.Perform3D as a side effect.
        estimatedBlocks = this.EstimateBlockCount(extent, metadata);
        Trace.WriteLine("Estimated processing block count: " + estimatedBlocks);
      }
      catch (Exception e)
      {
        estimatedBlocks = -1L;
        return OperationResult.Error("Processing failed: " + e.Message);
      }
      // A negative count or one that does not fit an int is reported as a memory problem.
      if (estimatedBlocks < 0 || estimatedBlocks > int.MaxValue)
      {
        return OperationResult.Error("Not enough memory available. Increase the diameter or check the pixel size for reasonable ratios between X,Y and Z.");
      }

      var roiOp = Compatibility.GetSelectionOperation(Pipeline);
      double scaling = roiOp.Scaling;
      // A ROI scaling below 1 means the input is already downsampled before Cellpose rescales it
      // again.
      if (scaling < 1.0)
      {
        additionalMessages.Add("Cellpose internally scales the data as needed. If possible, do not scale the data in the Input ROI.");
      }

      int numberOfSlices = extent.CroppedBounds.SizeZ;

      // In 3D mode fewer than 40 planes only raises a warning, not an error.
      if (!m_settings.PerformPlaneWise && numberOfSlices < 40)
      {
        additionalMessages.Add("Not enough planes for a proper 3D analysis. Change to planewise for better results.");
      }

      // Warnings are joined with blank lines, the base message comes last, and a warning is
      // returned even if base.Configure reported none.
      if (additionalMessages.Any() || result.HasWarning)
      {
        if (!string.IsNullOrEmpty(result.Message))
        {
          additionalMessages.Add(result.Message);
        }
        return OperationResult.Warning(string.Join("\r\n\r\n", additionalMessages));
      }

      return result;
    }

    public void ResetExtremaCache()
    {
      // With the cache null, the next RunCore call starts with a fresh ExtremaCacheHandler.
      if (this.m_inferenceInfo != null)
      {
        this.m_inferenceInfo.ExtremaCache = null;
      }
    }

    public void BeginLoadingModel()
    {
      BlockRunningOperation = new BlockRunningOperation() { Reason = "Loading Model, cannot run the operation!" };
    }

    public void EndLoadingModel()
    {
      BlockRunningOperation = null;
      // Listeners receive a change notification named after this method once the block is lifted.
      OnPropertyChanged(nameof(EndLoadingModel));
    }

    /// <summary>
    /// Performs a full run: gather channels, open the input storage, validate input, channels and
    /// output, then publish the objects into output storage 0 through the private RunCore.
    /// </summary>
    protected override OperationResult RunCore(IProgressMonitor monitor)
    {
      // Each full run starts without cached extrema, so normalization values are recomputed from
      // the current input.
      ResetExtremaCache();

      Stopwatch sw = Stopwatch.StartNew();
      VoxelStorage voxelStorage = null;

      try
      {
        var channels = GetNecessaryChannels();
        if (channels == null || channels.Count() == 0)
        {
          return OperationResult.Error($"Invalid channel selection.");
        }

        // The storage opened here is closed in the finally block, even when a validation step
        // returns early.
        voxelStorage = StorageFactory.GetInputVoxelStorage(this.InputPorts[0], channels, true);

        SegmentationInput input = new SegmentationInput()
        {
          InputChannels = channels,
          InputVoxelStorage = voxelStorage,
          OutputObjectStorage = GetOutputStorage<ObjectStorage>(0),
          WorkingExtent = voxelStorage.Extent,
        };


        var result = AnalysisValidation.CheckInputStorage(input.InputVoxelStorage);
        if (result.IsError)
        {
          return result;
        }

        result = AnalysisValidation.CheckChannels(input.InputVoxelStorage, channels);
        if (result.IsError)
        {
          return result;
        }

        result = AnalysisValidation.CheckOutputStorage(input.OutputObjectStorage);
        if (result.IsError)
        {
          return result;
        }

        var publisher = new ObjectStoragePublisher();

        return RunCore(input, publisher, monitor);
      }
      finally
      {
        voxelStorage?.Close(new NullErrorHandler(), false, false, new NullProgressMonitor());
      }
    }

    /// <summary>
    /// Mirrors RunCore's scaling and tiling so the count matches the blocks a run would process,
    /// without touching voxel data.
    /// </summary>
    private long EstimateBlockCount(Extent extent, CellposeModelMetaData metadata)
    {
      Bounds4D bounds = extent.CompleteBounds;
      SelectionOperation roiOp = Compatibility.GetSelectionOperation(Pipeline);

      // Cropped bounds are used when the ROI crops or when any needed channel is not among the
      // ROI's output channels.
      if (roiOp.CropToBounds || GetNecessaryChannels().Any(ch => !roiOp.OutputChannels.Contains(ch.Channel)))
      {
        bounds = extent.CroppedBounds;
      }
      (double scaleX, double scaleY, double scaleZ) = GetScalingInfo(extent);
      Extent extent2 = extent.Zoom(scaleX, scaleY, scaleZ);

      // A single-plane input is always processed in 2D, even if plane-wise processing is off.
      m_inferenceInfo.Perform3D = !m_settings.PerformPlaneWise && (bounds.SizeZ != 1);

      if (!m_inferenceInfo.Perform3D)
      {
        // In 2D mode Z is not rescaled, so the plane count stays as in the input.
        scaleZ = 1;
        extent2 = extent.Zoom(scaleX, scaleY, scaleZ);
      }

      ImageRegion boundsToProcess = extent2.ToImageRegion();


      if (!m_inferenceInfo.Perform3D)
      {
        ImageRegion boundsToCompute2D = extent2.ToImageRegion();
        // compute number of splits
        ProcessingProperties processingProperties = CellposeSegmentationProcessor.GetProcessingProperties();
        var regionSplitter = new RegionSplitter(boundsToCompute2D, processingProperties, 1, true, Maximum2DTileSize, 1);
        // In 2D the count is the product of the splits along each of the three axes under the
        // 8192-pixel tile cap.
        return (long)regionSplitter.Splits(0) * (long)regionSplitter.Splits(1) * regionSplitter.Splits(2);
      }

      ModelShape inputShape = metadata.InputShape;
      // The overlap is 10% of the model's cube edge in optimized mode and 20% otherwise, rounded
      // up: an edge of 224 gives 23 or 45 voxels.
      int borderOverlaps = (int)Math.Ceiling(inputShape.X * (this.m_settings.UseOptimizedBorderOverlap ? 0.1f : 0.2f));
      // Cubes of edge inputShape.X with the same overlap on every side are laid over the zoomed
      // extent.
      var fixedRegionSplitter = new FixedRegionSplitter(extent2.CompleteBounds.ToImageRegion(), boundsToProcess, inputShape.X, inputShape.X, inputShape.X, borderOverlaps, borderOverlaps, borderOverlaps);
      return (long)fixedRegionSplitter.Splits(0) * (long)fixedRegionSplitter.Splits(1) * (long)fixedRegionSplitter.Splits(2);
    }


    /// <summary>
    /// Combines the primary port's channels with those of the optional port when it is connected;
    /// the HashSet drops a channel chosen on both ports, and the result may be empty but is never
    /// null.
    /// </summary>
    private ChannelIdentifierWithComponent[] GetNecessaryChannels()
    {
      HashSet<ChannelIdentifierWithComponent> channels = new HashSet<ChannelIdentifierWithComponent>();

      channels.UnionWith(this.InputPorts[0].Channels.Select(c => new ChannelIdentifierWithComponent(StorageFactory.GetChannelIdentifier(this.InputPorts[0], c), c.Component)));

      if (this.InputPorts[1].IsConnected && this.InputPorts[1].Channels != null && this.InputPorts[1].Channels.Length > 0)
      {
        channels.UnionWith(this.InputPorts[1].Channels.Select(c => new ChannelIdentifierWithComponent(StorageFactory.GetChannelIdentifier(this.InputPorts[1], c), c.Component)));
      }

      return [.. channels];
    }

    /// <summary>
    /// Shared by full runs and previews; the publisher decides where the found objects go.
    /// </summary>
    private OperationResult RunCore(SegmentationInput input, ObjectPublisher publisher, IProgressMonitor monitor)
    {
      if (this.BlockRunningOperation != null)
      {
        return OperationResult.Error(this.BlockRunningOperation.Reason);
      }

      if (this.m_inferenceInfo.Metadata == null)
      {
        return OperationResult.Error("Couldn't load metadata!");
      }

      var metadata = this.m_inferenceInfo.Metadata;

      Extent extent = input.InputVoxelStorage.Extent;
      (double scaleX, double scaleY, double scaleZ) = GetScalingInfo(extent);
      // Rescales the extent so that objects reach the model's expected pixel diameter; see
      // GetScalingInfo for the factors.
      Extent workingExtent = extent.Zoom(scaleX, scaleY, scaleZ);

      // These bounds are used only to detect a single-plane input for the 3D decision.
      Bounds4D boundsToCompute = VoxelStorageUtil.GetUsableDataBoundsForChannels(input.InputVoxelStorage, input.InputChannels);

      // Repeats the 3D decision from EstimateBlockCount, now based on the usable data bounds of
      // the selected channels.
      m_inferenceInfo.Perform3D = !m_settings.PerformPlaneWise && (boundsToCompute.SizeZ != 1);
      if (!m_inferenceInfo.Perform3D)
      {
        scaleZ = 1;
        workingExtent = extent.Zoom(scaleX, scaleY, scaleZ);
      }

      // Creates a rescaled view of the input, which is closed in the finally block.
      ZoomedVoxelStorage zoomedInput = StorageFactory.CreateZoomedVoxelStorage(input.InputVoxelStorage, workingExtent);

      try
      {
        // Replaces the storage in the caller's SegmentationInput object with the zoomed one.
        input.InputVoxelStorage = zoomedInput;

        ProcessingFlags processingFlags = 0;
        if (input.CalculatePreview)
        {
          // A preview keeps its own cropped region but scales it by the same factors; a full run
          // works on the whole zoomed extent.
          input.WorkingExtent = input.WorkingExtent.Zoom(scaleX, scaleY, scaleZ);
          processingFlags = ProcessingFlags.Preview;
        }
        else
        {
          input.WorkingExtent = workingExtent;
        }

        Strategy strategy;
        if (m_inferenceInfo.Perform3D)
        {
          ModelShape inputShape = metadata.InputShape;
          int borderOverlaps = (int)Math.Ceiling(inputShape.X * (this.m_settings.UseOptimizedBorderOverlap ? 0.1f : 0.2f));
          // 3D runs process fixed cubes sized to the model input with overlapping borders,
          // matching EstimateBlockCount.
          strategy = new calnera.analysis.imageProcessing.strategies.FixedSizeStrategy(inputShape.X, inputShape.X, inputShape.X, borderOverlaps, borderOverlaps, borderOverlaps);
        }
        else
        {
          // 2D runs process single planes in tiles no wider than Maximum2DTileSize.
          strategy = new Strategy()
          {
            PerformPlaneWise = true,
            MaxTileWidth = Maximum2DTileSize
          };
        }



        strategy.MaximumNumberOfThreads = DLBaseRunner.GetNumberOfThreadsToUse();

        m_inferenceInfo.NumOfParallelBatches = 1;

        var infoCopy = new ValidatedCellposeInferenceInfo()
        {
          Metadata = metadata,
          CustomNumOfBatch = metadata.InputShape.B == -1 ? DLPreferences.BatchSize : metadata.InputShape.B,
          ExtremaCache = this.m_inferenceInfo.ExtremaCache ?? new ExtremaCacheHandler(),
          NumOfParallelBatches = this.m_inferenceInfo.NumOfParallelBatches,
          Perform3D = this.m_inferenceInfo.Perform3D,
        };

        CellposeSegmentationProcessor processor = new CellposeSegmentationProcessor(m_settings, infoCopy, input, publisher, m_logger);
        // The strategy drives the processor over the working extent; its result is returned
        // unchanged.
        OperationResult operationResult = strategy.Run(processor, input.WorkingExtent, processingFlags, monitor);

        return operationResult;
      }
      finally
      {
        //cleanup, cuz zoomedInput is not an interop voxel storage but a file based storage
        zoomedInput?.Close(new NullErrorHandler(), false, false, new NullProgressMonitor());
      }
    }

    /// <summary>
    /// Each factor is ExpectedDiameter · pixelSize / diameter; for ExpectedDiameter 30, a 30 µm
    /// diameter and 0.5 µm pixels, 30 / (30 / 0.5) = 0.5, so the axis is halved.
    /// </summary>
    private (double scaleX, double scaleY, double scaleZ) GetScalingInfo(Extent extent)
    {
      double diameter = GetEffectiveDiameter(extent);
      var scaleX = ExpectedDiameter / (diameter / extent.PixelSize.X);
      var scaleY = ExpectedDiameter / (diameter / extent.PixelSize.Y);
      var scaleZ = ExpectedDiameter / (diameter / extent.PixelSize.Z);
      return (scaleX, scaleY, scaleZ);
    }

    /// <summary>
    /// Returns a diameter in the unit of the pixel size.
    /// </summary>
    private double GetEffectiveDiameter(Extent extent)
    {
      double minPixelSize = Math.Min(extent.PixelSize.X, extent.PixelSize.Y);
      if (!DiameterActive)
      {
        // Without an explicit diameter, the expected pixel diameter times the smallest XY pixel
        // size gives a scale factor of 1 on that axis.
        return ExpectedDiameter * minPixelSize;
      }
      return Diameter;
    }

    #region IPreviewable
    public event EventHandler SupportsPreviewAccuracyChanged;
    /// <summary>
    /// Raised when the plane-wise setting changes, because the accuracy of a 2D preview depends on
    /// it.
    /// </summary>
    protected void OnIs2DPreviewAccurateChanged()
    {
      SupportsPreviewAccuracyChanged?.Invoke(this, EventArgs.Empty);
    }
    public bool RequiresAdditionalPlanesFor2DPreview => false;
    public bool SupportsPreviewScaling => true;
    public bool FiltersParts => false;

    bool IPreviewAwareOperation.SupportsPreviewRecoloring => true;

    /// <summary>
    /// Adds no custom warnings; warnings out is null and the result is false.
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

    public PreviewLayerDescription[] PreviewLayers()
    {
      return new[]
      {
        new PreviewLayerDescription()
        {
          Id = "Result",
          Name = "Result",
          Type = PreviewLayerType.Segments,
        },
      };
    }

    /// <summary>
    /// Returns null when no preview can be computed or it fails; otherwise a result that may have
    /// no objects if the preview and ROI do not overlap.
    /// </summary>
    public PreviewResult GetPreview(PreviewRequest previewRequest, IProgressMonitor monitor)
    {

      // No preview is computed without an adapter or pipeline, with the primary input unconnected,
      // or once the adapter state is Configured or later.
      if (Adapter == null || Adapter.State >= OperationState.Configured || Pipeline == null || !InputPorts[0].IsConnected)
      {
        return null;
      }

      var channels = GetNecessaryChannels();
      if (channels == null)
      {
        return null;
      }

      VoxelStorage voxelStorage = null;
      ObjectStorage outputStorage = null;

      try
      {
        voxelStorage = StorageFactory.GetOrCreatePreviewVoxelStorage(InputPorts[0], channels); //in Dl op we do not request Y-flipped data

        if (AnalysisValidation.CheckInputStorage(voxelStorage).IsError)
        {
          return null;
        }

        if (AnalysisValidation.CheckChannels(voxelStorage, channels).IsError)
        {
          return null;
        }


        Bounds4D roiCompleteBounds = InputPorts[0].Extent.CroppedBounds;
        
        // Moves the requested bounds into coordinates relative to the ROI origin by subtracting
        // the cropped bounds' lower corner.
        previewRequest.PreviewBounds = previewRequest.PreviewBounds.Offset(-roiCompleteBounds.X1, -roiCompleteBounds.Y1, -roiCompleteBounds.Z1, -roiCompleteBounds.T1);

        PreviewUtils.CreateZoomedPreviewInput(voxelStorage, previewRequest, out ZoomedVoxelStorage previewVoxelStorage, out Extent extent);


        PreviewResult previewResult = new PreviewResult(PreviewLayers(), extent, PreviewType.ImageToObject, true);

        outputStorage = StorageFactory.CreateObjectStorage(previewVoxelStorage, previewVoxelStorage.Extent);

        SelectionOperation roiOp = Compatibility.GetSelectionOperation(Pipeline);
        if (!previewRequest.Provide3DPreview)
        {
          // For a 2D preview the usable Z range is limited to the planes of the preview extent.
          Bounds4D previewVoxelStorageBounds = VoxelStorageUtil.GetUsableDataBoundsForChannels(previewVoxelStorage, channels);
          previewVoxelStorageBounds.Z1 = Math.Max(extent.CroppedBounds.Z1, previewVoxelStorageBounds.Z1);
          previewVoxelStorageBounds.Z2 = Math.Min(extent.CroppedBounds.Z2, previewVoxelStorageBounds.Z2);
          previewVoxelStorage.MaxUsableBounds = previewVoxelStorageBounds;
        }

        Bounds4D intersection;
        var previewStorageBounds = PreviewUtils.GetBoundsToPreview(previewVoxelStorage, channels.ToArray());
        var roiBounds = extent.CroppedBounds;

        // Segmentation runs only on the overlap of preview storage and ROI, and only if
        // SafeToCalculate accepts it.
        if (Bounds4D.Intersects(previewStorageBounds, roiBounds, out intersection))
        {
          //Intersects in ROI and preview storage, do something
          if (PreviewUtils.SafeToCalculate(intersection, previewResult))
          {
            Extent clonedExtent = extent.Clone();
            clonedExtent.CroppedBounds = intersection;

            SegmentationInput input = new SegmentationInput()
            {
              InputVoxelStorage = previewVoxelStorage,
              InputChannels = channels,
              OutputObjectStorage = outputStorage,
              WorkingExtent = clonedExtent,
              CalculatePreview = true,
              PreviewResult = previewResult,
            };

            monitor.BeginTask("Calculating Preview", 1.0);
            bool preview3D = previewRequest.Provide3DPreview;
            PreviewObjectPublisher previewObjectPublisher = new PreviewObjectPublisher(this.meshing, input.OutputObjectStorage, previewRequest.ObjectBounds, input.PreviewResult, null, "Result", preview3D);

            // A 3D preview reports to the monitor directly, a 2D preview through a sub-monitor
            // with weight 1.0; any result that is not Ok yields null.
            if (!this.RunCore(input, previewObjectPublisher, previewRequest.Provide3DPreview ? monitor : new SubProgressMonitor(monitor, 1.0, SubProgressMonitorStyles.None /* ReportForAllCompletePortions: no such style in 032 */)).IsOk)
            {
              return null;
            }
          }
        }

        // Previews read unscaled data while a ROI scaling below 1 changes the real input, hence
        // the warning until the Input ROI has been executed.
        if (roiOp.Scaling < 1.0 && !roiOp.Adapter.IsExecuted)
        {
          previewResult.Warnings.Add("Scaling of the Input ROI is active, which leads to differences between preview and result.\r\nFor a more accurate preview, please run the Input ROI operation first.");
        }
        return previewResult;

      }
      catch (Exception ex)
      {
        // Preview failures are logged and lead to a null result instead of an exception.
        m_logger.LogError(AnalysisEventIds.OperationsDL_CellposeSegmentationPreviewFailed, ex, "CellposeSegmentation Preview failed.");
      }
      finally
      {
        // Both storages opened here are closed, whether the preview succeeded, returned early or
        // failed.
        voxelStorage?.Close(new NullErrorHandler(), false, false, new NullProgressMonitor());
        outputStorage?.Close(new NullErrorHandler(), false, false, new NullProgressMonitor());
      }

      return null;
    }

    #endregion IPreviewable
  }
}
