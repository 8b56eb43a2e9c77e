using calnera.analysis.core;
using calnera.analysis.design;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.imageToImage.operations;
using calnera.analysis.preview;
using calnera.analysis.utils;
using calnera.ImageAbstraction;
using calnera.objectstore.regionmask;
using calnera.processing.data;
using calnera.units;

using Microsoft.Extensions.Logging;

using Newtonsoft.Json;

using System;
using System.Linq;
using System.Xml;

using static calnera.analysis.AnalysisValidation;

namespace calnera.analysis.segmentation.operations;

/// <summary>
/// Operation spec for segmentation based on IJ intensity threshold.
/// </summary>
[Operation(
  "calnera.analysis.segmentation.IntensityThreshold",
  Name = "Intensity Threshold Segmenter", ShortName = "Intensity Threshold",
  CategoryId = "operation.category.segmentation",
  HelpId = 1036)]
public class IntensityThresholdSegmentationOperation
  : SegmentationOperationBase, IDeprecatedOperation, IPreviewAwareOperation, IConnectivityOperation
{
  #region Data members

  /// <summary>
  /// JSON settings with the same format as <see cref="IntensityThresholdSegmentationSettings"/>.
  /// </summary>
  protected IntensityThresholdSegmentationSettings m_settings;

  #endregion Data members

  #region Constructor

  /// <summary>
  /// Initializes a new instance of the <see cref="IntensityThresholdSegmentationOperation"/> class.
  /// </summary>
  /// <param name="descriptor">The operation descriptor.</param>
  public IntensityThresholdSegmentationOperation(OperationDescriptor descriptor)
    : base(descriptor)
  {
    m_settings = IntensityThresholdSegmentationSettings.CreateDefault();
  }
  #endregion Constructor

  /// <inheritdoc />
  protected override void InitializePorts()
  {
    base.InitializePorts();
    // The primary channel may carry several components, for example BGR, which the compound-pixel
    // checks in Configure rely on.
    InputPorts[0].SupportsMultiComponentChannels = true;
    CreateInputPort("Parents", StorageType.Objects);
    // Port 1 holds optional parent objects. An unconnected port is allowed, and Parents then reads
    // null.
    InputPorts[1].MustBeConnected = false;
  }

  #region IDeprecatedOperation

  /// <inheritdoc cref="IDeprecatedOperation.IsDeprecated" />
  bool IDeprecatedOperation.IsDeprecated => !m_settings.CheckConnectivityLast;

  bool IDeprecatedOperation.IsUnsupported => false;

  #endregion IDeprecatedOperation

  #region IPreviewAwareOperation

  /// <inheritdoc />
  public event EventHandler SupportsPreviewAccuracyChanged;

  /// <summary>
  /// Raiser for the <see cref="SupportsPreviewAccuracyChanged"/> event.
  /// </summary>
  protected void OnIs2DPreviewAccurateChanged()
  {
    SupportsPreviewAccuracyChanged?.Invoke(this, EventArgs.Empty);
  }

  /// <inheritdoc />
  public bool RequiresAdditionalPlanesFor2DPreview
  {
    get
    {
      // More planes are needed whenever a core or size filter is active, since both judge whole
      // objects. Without filters, plane-wise runs need none. Otherwise only methods outside
      // GlobalAlgorithmIds need them.
      return m_settings.CoreThresholdFilterActive || m_settings.SizeFilterActive
        ? true
        : m_settings.PerformPlaneWise
          ? false
          : !ThresholdImageToImageOperation.GlobalAlgorithmIds.Contains(m_settings.Method);
    }
  }

  /// <inheritdoc />
  public bool SupportsPreviewScaling => true;

  /// <inheritdoc />
  public bool FiltersParts => m_settings.CoreThresholdFilterActive || m_settings.SizeFilterActive;

  /// <inheritdoc />
  public bool SupportsPreviewRecoloring => true;

  /// <inheritdoc />
  public bool HasCustomPreviewWarnings(PreviewRequest previewRequest, out string[] warnings)
  {
    warnings = null;
    return false;
  }

  /// <inheritdoc />
  public InputPort GetPreviewInputPort() => GetPrimaryInputPort();

  /// <inheritdoc />
  public PreviewLayerDescription[] PreviewLayers()
  {
    return
    [
      new PreviewLayerDescription("Result", "Result", string.Empty, PreviewLayerType.Segments),
    ];
  }

  #endregion IPreviewAwareOperation

  /// <inheritdoc/>
  bool IConnectivityOperation.Supports(ConnectivityType type) => true;

  #region Properties

  /// <summary>
  /// Channel ID to be segmented.
  /// </summary>
  [Scriptable]
  public virtual InputId Channel
  {
    get => GetPrimaryInputPort().Channels?.FirstOrDefault();
    set
    {
      // This avoids re-connecting the port when the channel is unchanged.
      if (Channel == value)
        return;

      GetPrimaryInputPort().SetConnection(value);
    }
  }

  /// <summary>
  /// Object ID parent objects.
  /// </summary>
  [Scriptable]
  public virtual InputId Parents
  {
    get => InputPorts[1].ObjectTags?.FirstOrDefault();
    set
    {
      if (Parents == value)
        return;

      InputPorts[1].SetConnection(value);
    }
  }

  /// <inheritdoc />
  public override bool CanPerformIn3D => IntensityThresholdSegmentationProcessorFactory.CanPerformIn3D(m_settings);

  /// <summary>
  /// Current thresholding method option name.
  /// </summary>
  [Scriptable(Name = "Method")]
  public string MethodName
  {
    get
    {
      var option = ThresholdImageToImageOperation.MethodOptions.FirstOrDefault(x => x.Value == Method);
      // A method with no matching option reads as an empty string rather than failing.
      return option == null ? string.Empty : option.Name;
    }
    set
    {
      var option = ThresholdImageToImageOperation.MethodOptions.FirstOrDefault(x => x.Name == value);
      // An unknown option name is ignored, and the current method stays.
      if (option != null)
      {
        Method = option.Value;
      }
    }
  }

  /// <summary>
  /// Current thresholding method.
  /// </summary>
  public string Method
  {
    get => m_settings.Method;
    set
    {
      if (Method != value)
      {
        m_settings.Method = value;
        OnPropertyChanged(nameof(Method));
        // Only the method, core-filter and size-filter setters raise this event, because these are
        // the settings RequiresAdditionalPlanesFor2DPreview reads.
        OnIs2DPreviewAccurateChanged();
      }
    }
  }

  /// <summary>
  /// Indicates whether the "core intensity filter" should be active.
  /// </summary>
  [Scriptable]
  public bool UseCoreThreshold
  {
    get => m_settings.CoreThresholdFilterActive;
    set
    {
      if (UseCoreThreshold != value)
      {
        m_settings.CoreThresholdFilterActive = value;
        OnPropertyChanged(nameof(UseCoreThreshold));
        OnIs2DPreviewAccurateChanged();
      }
    }
  }

  /// <summary>
  /// Value of the "core intensity filter".
  /// </summary>
  [Scriptable]
  public double CoreThreshold
  {
    get => m_settings.CoreThreshold;
    set
    {
      if (CoreThreshold != value)
      {
        m_settings.CoreThreshold = value;
        OnPropertyChanged(nameof(CoreThreshold));
      }
    }
  }

  /// <summary>
  /// Indicates whether the "object size filter" should be active.
  /// </summary>
  [Scriptable]
  public bool ObjectSizeFilterActive
  {
    get => m_settings.SizeFilterActive;
    set
    {
      if (ObjectSizeFilterActive != value)
      {
        m_settings.SizeFilterActive = value;
        OnPropertyChanged(nameof(ObjectSizeFilterActive));
        OnIs2DPreviewAccurateChanged();
      }
    }
  }

  /// <summary>
  /// Value of the "object size filter".
  /// </summary>
  [Scriptable]
  public UnitRangeSetting ObjectSize
  {
    get => m_settings.SizeFilter;
    set
    {
      if (ObjectSize != value)
      {
        m_settings.SizeFilter = value;
        OnPropertyChanged(nameof(ObjectSize));
      }
    }
  }

  /// <summary>
  /// Indicates if the HSI color model should be used for the thresholding methods.
  /// <para>If <see cref="UseHSI"/> is <strong>true</strong>, the thresholding methods
  /// are applied to the hue value from the HSI color model, if <strong>false</strong>,
  /// the methods are applied to each color channel from the RGB color model.
  /// </para>
  /// </summary>
  public bool UseHSI
  {
    get => m_settings.UseHSI;
    set
    {
      if (UseHSI != value)
      {
        m_settings.UseHSI = value;
        OnPropertyChanged(nameof(UseHSI));
      }
    }
  }

  /// <summary>
  /// Type of the objects which should be segmented.
  /// <para>This can either be "Bright" or "Dark", if not specified in search range.</para>
  /// </summary>
  [Scriptable]
  public string ObjectType
  {
    get => BrightObjects ? "Bright" : "Dark";
    // The comparison ignores case. Any value other than "Bright", including null, selects dark
    // objects.
    set => BrightObjects = "Bright".Equals(value, StringComparison.InvariantCultureIgnoreCase);
  }

  /// <summary>
  /// Indicates if the segmentation objects in the image are bright on darcker background.
  /// </summary>
  public bool BrightObjects
  {
    get => m_settings.BrightObjects;
    set
    {
      if (BrightObjects != value)
      {
        m_settings.BrightObjects = value;
        OnPropertyChanged(nameof(BrightObjects));
      }
    }
  }

  /// <summary>
  /// Threshold for objects that are bright on dark background.
  /// <para>This property is only of use if <see cref="Connectivity"/> is <strong>false</strong>.
  /// </para>
  /// </summary>
  /// <remarks>
  /// If <see cref="Connectivity"/> is active, use <see cref="Threshold"/> instead.
  /// </remarks>
  [Scriptable(nameof(Threshold))]
  public double ThresholdValue
  {
    get => m_settings.Threshold.Value;
    set
    {
      if (ThresholdValue != value)
      {
        m_settings.Threshold.Value = value;
        OnPropertyChanged(nameof(ThresholdValue));
      }
    }
  }

  /// <summary>
  /// Intensity thresholds for each channel.
  /// </summary>
  public IntensityThreshold Threshold
  {
    get => m_settings.Threshold;
    set
    {
      if (Threshold != value)
      {
        m_settings.Threshold = value;
        OnPropertyChanged(nameof(Threshold));
      }
    }
  }

  /// <summary>
  /// Indicates whether the thresholding interval is applied inverted.
  /// </summary>
  public IntensityThresholdInversion InvertedThresholds => m_settings.InvertedThresholds;

  /// <summary>
  /// Lower threashold of a range for objects that are dark on bright background.
  /// <para>This property is only of use if <see cref="Connectivity"/> is <strong>false</strong>.
  /// </para>
  /// </summary>
  /// <remarks>
  /// If <see cref="Connectivity"/> is active, use <see cref="LowerThreshold"/> instead.
  /// </remarks>
  [Scriptable(nameof(LowerThreshold))]
  public double LowerThresholdValue
  {
    get => m_settings.LowerThreshold.Value;
    set
    {
      if (LowerThresholdValue != value)
      {
        m_settings.LowerThreshold.Value = value;
        OnPropertyChanged(nameof(LowerThresholdValue));
      }
    }
  }

  /// <summary>
  /// Lower intensity threshold per-channel.
  /// </summary>
  public IntensityThreshold LowerThreshold
  {
    get => m_settings.LowerThreshold;
    set
    {
      if (LowerThreshold != value)
      {
        m_settings.LowerThreshold = value;
        OnPropertyChanged(nameof(LowerThreshold));
      }
    }
  }

  /// <summary>
  /// Upper threashold of a range for objects that are dark on bright background.
  /// <para>This property is only of use if <see cref="Connectivity"/> is <strong>false</strong>.
  /// </para>
  /// </summary>
  /// <remarks>
  /// If <see cref="Connectivity"/> is active, use <see cref="UpperThreshold"/> instead.
  /// </remarks>
  [Scriptable(nameof(UpperThreshold))]
  public double UpperThresholdValue
  {
    get => m_settings.UpperThreshold.Value;
    set
    {
      if (UpperThresholdValue != value)
      {
        m_settings.UpperThreshold.Value = value;
        OnPropertyChanged(nameof(UpperThresholdValue));
      }
    }
  }

  /// <summary>
  /// Upper intensity threshold per-channel.
  /// </summary>
  public IntensityThreshold UpperThreshold
  {
    get => m_settings.UpperThreshold;
    set
    {
      if (UpperThreshold != value)
      {
        m_settings.UpperThreshold = value;
        OnPropertyChanged(nameof(UpperThreshold));
      }
    }
  }

  /// <summary>
  /// Percentage of top voxels to be used for the intensity threshold.
  /// </summary>
  [Scriptable(Name = "Percentile")]
  public double QuantileAsPercentage
  {
    // Percent and fraction views share one stored value. For example, setting 95 stores 0.95, and
    // reading back gives 95.0 within floating-point rounding.
    get => Quantile * 100.0;
    set => Quantile = value / 100.0;
  }

  /// <summary>
  /// Percentage of top voxels to be used for the intensity threshold.
  /// </summary>
  public double Quantile
  {
    get => m_settings.Quantile;
    set
    {
      if (Quantile != value)
      {
        m_settings.Quantile = value;
        OnPropertyChanged(nameof(Quantile));
      }
    }
  }

  /// <summary>
  /// Lower bound of percentage of top voxels to be used for the intensity threshold.
  /// </summary>
  [Scriptable(Name = "LowerPercentile")]
  public double LowerQuantileAsPercentage
  {
    get => LowerQuantile * 100.0;
    set => LowerQuantile = value / 100.0;
  }

  /// <summary>
  /// Lower bound of percentage of top voxels to be used for the intensity threshold.
  /// </summary>
  public double LowerQuantile
  {
    get => m_settings.LowerQuantile;
    set
    {
      if (LowerQuantile != value)
      {
        m_settings.LowerQuantile = value;
        OnPropertyChanged(nameof(LowerQuantile));
      }
    }
  }

  /// <summary>
  /// Upper bound of percentage of top voxels to be used for the intensity threshold.
  /// </summary>
  [Scriptable(Name = "UpperPercentile")]
  public double UpperQuantileAsPercentage
  {
    get => UpperQuantile * 100.0;
    set => UpperQuantile = value / 100.0;
  }

  /// <summary>
  /// Upper bound of percentage of top voxels to be used for the intensity threshold.
  /// </summary>
  public double UpperQuantile
  {
    get => m_settings.UpperQuantile;
    set
    {
      if (UpperQuantile != value)
      {
        m_settings.UpperQuantile = value;
        OnPropertyChanged(nameof(UpperQuantile));
      }
    }
  }

  /// <summary>
  /// Type of the histogram based intensity threshold.
  /// </summary>
  [Scriptable(Name = "ThresholdType")]
  public string ThresholdTypeAsString
  {
    // An unknown type makes IndexOf return -1, so the array indexer throws rather than returning a
    // name. The setter behaves the same way for an unknown name. Both arrays must stay in the same
    // order.
    get => HistogramThresholder.HistogramThresholdNames[
      Array.IndexOf(HistogramThresholder.HistogramThresholdIds, ThresholdType)];
    set => ThresholdType = (HistogramThresholdType)HistogramThresholder.HistogramThresholdIds[
      Array.IndexOf(HistogramThresholder.HistogramThresholdNames, value)];
  }

  /// <summary>
  /// Type of the histogram based intensity threshold.
  /// </summary>
  public HistogramThresholdType ThresholdType
  {
    get => m_settings.ThresholdType;
    set
    {
      if (ThresholdType != value)
      {
        m_settings.ThresholdType = value;
        OnPropertyChanged(nameof(ThresholdType));
      }
    }
  }

  /// <summary>
  /// Range for preparation determining for which object types the mask should be created.
  /// </summary>
  [Scriptable(Name = "Range")]
  public string PreparationRangeAsString
  {
    // Relies on PreparationIds and PreparationNames being parallel arrays. An unmatched value
    // gives index -1 and throws.
    get => PreparationRangeExtensions.PreparationNames[
      Array.IndexOf(PreparationRangeExtensions.PreparationIds, PreparationRange)];
    set => PreparationRange = (PreparationRange)PreparationRangeExtensions.PreparationIds[
      Array.IndexOf(PreparationRangeExtensions.PreparationNames, value)];
  }

  /// <summary>
  /// Range for preparation determining for which object types the mask should be created.
  /// </summary>
  public PreparationRange PreparationRange
  {
    get => m_settings.PreparationRange;
    set
    {
      if (PreparationRange != value)
      {
        m_settings.PreparationRange = value;
        OnPropertyChanged(nameof(PreparationRange));
      }
    }
  }

  /// <summary>
  /// Diameter (in µm), used if the local mean or local mean variance method is chosen.
  /// </summary>
  [Scriptable(Name = "Diameter")]
  public UnitValue DiameterUnitValue
  {
    get => Length.Micrometers(Diameter).AsUnitValue();
    set => Diameter = UnitConverter.AsUnitSetting(value).Value;
  }

  /// <summary>
  /// Diameter, used if the local mean or local mean variance method is chosen.
  /// </summary>
  public double Diameter
  {
    get => m_settings.Diameter;
    set
    {
      if (Diameter != value)
      {
        m_settings.Diameter = value;
        OnPropertyChanged(nameof(Diameter));
      }
    }
  }

  /// <summary>
  /// The local threshold scaling factor, used if the local mean or local deviation methods are chosen.
  /// </summary>
  [Scriptable]
  public double LocalThreshold
  {
    get => m_settings.LocalThreshold;
    set
    {
      if (LocalThreshold != value)
      {
        m_settings.LocalThreshold = value;
        OnPropertyChanged(nameof(LocalThreshold));
      }
    }
  }

  /// <summary>
  /// Thinning for local contrast threshold, defining the fraction of looked at pixels.
  /// <para>Use 100% to get an exact solution, lower values to speed up the calculation.</para>
  /// </summary>
  [Scriptable(Name = "Thinning")]
  public double ThinningAsPercentage
  {
    get => Thinning * 100.0;
    set => Thinning = value / 100.0;
  }
  /// <summary>
  /// Thinning for local contrast threshold, defining the fraction of looked at pixels.
  /// <para>Use 100% to get an exact solution, lower values to speed up the calculation.</para>
  /// </summary>
  public double Thinning
  {
    get => m_settings.Thinning;
    set
    {
      if (Thinning != value)
      {
        m_settings.Thinning = value;
        OnPropertyChanged(nameof(Thinning));
      }
    }
  }

  /// <summary>
  /// Indicates whether the morphological operation before thresholding
  /// should be active.
  /// </summary>
  [Scriptable]
  public bool PreMorphologyActive
  {
    get => m_settings.PreMorphology.Active;
    set
    {
      if (PreMorphologyActive != value)
      {
        m_settings.PreMorphology.Active = value;
        OnPropertyChanged(nameof(PreMorphologyActive));
      }
    }
  }

  /// <summary>
  /// Type of the morphological operation before thresholding.
  /// </summary>
  [Scriptable]
  public ThresholdMorphologyType PreMorphologyType
  {
    get => m_settings.PreMorphology.Type;
    set
    {
      if (PreMorphologyType != value)
      {
        m_settings.PreMorphology.Type = value;
        OnPropertyChanged(nameof(PreMorphologyType));
      }
    }
  }

  /// <summary>
  /// Shape of the structuring element for the morphological operation before thresholding.
  /// </summary>
  [Scriptable]
  public StructuringElement PreMorphologyShape
  {
    get => m_settings.PreMorphology.Shape;
    set
    {
      if (PreMorphologyShape != value)
      {
        m_settings.PreMorphology.Shape = value;
        OnPropertyChanged(nameof(PreMorphologyShape));
      }
    }
  }

  /// <summary>
  /// The radius of the structuring element for the morphological operation before thresholding.
  /// </summary>
  [Scriptable]
  public double PreMorphologyRadius
  {
    get => m_settings.PreMorphology.Radius;
    set
    {
      if (PreMorphologyRadius != value)
      {
        m_settings.PreMorphology.Radius = value;
        OnPropertyChanged(nameof(PreMorphologyRadius));
      }
    }
  }

  /// <summary>
  /// Indicates whether the radius is scaled or defined directly in voxel dimensions.
  /// </summary>
  [Scriptable]
  public bool PreMorphologyDefinedInVoxels
  {
    get => m_settings.PreMorphology.DefinedInVoxels;
    set
    {
      if (PreMorphologyDefinedInVoxels != value)
      {
        m_settings.PreMorphology.DefinedInVoxels = value;
        OnPropertyChanged(nameof(PreMorphologyDefinedInVoxels));
      }
    }
  }

  /// <summary>
  /// Indicates whether holes are allowed in connectivity segmentation.
  /// <para>Not if set to <strong>true</strong>.</para>
  /// </summary>
  [Scriptable]
  public override bool AllowHoles
  {
    get => m_settings.AllowHoles;
    set
    {
      if (AllowHoles != value)
      {
        m_settings.AllowHoles = value;
        OnPropertyChanged(nameof(AllowHoles));
        // Holes and connectivity are general segmentation settings, so listeners outside this
        // operation are notified as well.
        RaiseGeneralSegmentationSettingsChanged();
      }
    }
  }

  /// <summary>
  /// Mode of filling inclusions in the segmented objects.
  /// </summary>
  [Scriptable]
  public InclusionFillingMode InclusionFilling
  {
    get => m_settings.InclusionFilling;
    set
    {
      if (InclusionFilling != value)
      {
        m_settings.InclusionFilling = value;
        OnPropertyChanged(nameof(InclusionFilling));
      }
    }
  }

  /// <summary>
  /// Max size of holes (inclusions) that can be filled.
  /// </summary>
  [Scriptable(Name = "HoleSize")]
  public UnitSetting InclusionSizeAsUnitSetting
  {
    get
    {
      // The stored flag decides whether the size is reported as a volume or an area. The number
      // itself is passed through unchanged.
      return m_settings.InclusionIn3D
      ? new UnitSetting() { Type = UnitType.Volume, Value = InclusionSize }
      : new UnitSetting() { Type = UnitType.Area, Value = InclusionSize };
    }
    set
    {
      if (InclusionSizeAsUnitSetting != value)
      {
        // Only Area or Volume switches between 2D and 3D. Any other unit type keeps the current
        // mode, and the value is converted for that mode.
        switch (value.Type)
        {
        case UnitType.Area:
          m_settings.InclusionIn3D = false;
          break;
        case UnitType.Volume:
          m_settings.InclusionIn3D = true;
          break;
        default: break;
        }

        InclusionSize = m_settings.InclusionIn3D
          ? UnitConverter.GetVolume(value)
          : UnitConverter.GetArea(value);

        OnPropertyChanged(nameof(InclusionSizeAsUnitSetting));
      }
    }
  }

  /// <summary>
  /// Max size of holes (inclusions) that can be filled.
  /// </summary>
  public double InclusionSize
  {
    get => m_settings.InclusionSize;
    set
    {
      if (InclusionSize != value)
      {
        m_settings.InclusionSize = value;
        OnPropertyChanged(nameof(InclusionSize));
      }
    }
  }

  /// <summary>
  /// Indicates whether the morphological operation after thresholding
  /// should be active.
  /// </summary>
  [Scriptable]
  public bool PostMorphologyActive
  {
    get => m_settings.PostMorphology.Active;
    set
    {
      if (PostMorphologyActive != value)
      {
        m_settings.PostMorphology.Active = value;
        OnPropertyChanged(nameof(PostMorphologyActive));
      }
    }
  }

  /// <summary>
  /// Type of the morphological operation after thresholding.
  /// </summary>
  [Scriptable]
  public ThresholdMorphologyType PostMorphologyType
  {
    get => m_settings.PostMorphology.Type;
    set
    {
      if (PostMorphologyType != value)
      {
        m_settings.PostMorphology.Type = value;
        OnPropertyChanged(nameof(PostMorphologyType));
      }
    }
  }

  /// <summary>
  /// Shape of the structuring element for the morphological operation after thresholding.
  /// </summary>
  [Scriptable]
  public StructuringElement PostMorphologyShape
  {
    get => m_settings.PostMorphology.Shape;
    set
    {
      if (PostMorphologyShape != value)
      {
        m_settings.PostMorphology.Shape = value;
        OnPropertyChanged(nameof(PostMorphologyShape));
      }
    }
  }

  /// <summary>
  /// The radius of the structuring element for the morphological operation after thresholding.
  /// </summary>
  [Scriptable]
  public double PostMorphologyRadius
  {
    get => m_settings.PostMorphology.Radius;
    set
    {
      if (PostMorphologyRadius != value)
      {
        m_settings.PostMorphology.Radius = value;
        OnPropertyChanged(nameof(PostMorphologyRadius));
      }
    }
  }

  /// <summary>
  /// Indicates whether the radius is scaled or defined directly in voxel dimensions.
  /// </summary>
  [Scriptable]
  public bool PostMorphologyDefinedInVoxels
  {
    get => m_settings.PostMorphology.DefinedInVoxels;
    set
    {
      if (PostMorphologyDefinedInVoxels != value)
      {
        m_settings.PostMorphology.DefinedInVoxels = value;
        OnPropertyChanged(nameof(PostMorphologyDefinedInVoxels));
      }
    }
  }


  /// <summary>
  /// Connectivity of the segmentation – whether neighboring voxels with different thresholds
  /// are merged into one segmented object.
  /// </summary>
  [Scriptable]
  public override ConnectivityType Connectivity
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
  /// Indicates whether <strong>2D</strong> segmentation is performed for each plane of a plane wise input.
  /// <para>If <strong>true</strong>, the input region extent must be a plane wise input. E. g. could
  /// be region extent <em>Z = 1..1, T = 1..30.</em> Segmentation is then performed using only T. C and Z will be ignored.</para>
  /// </summary>
  /// <remarks>
  /// If <strong>true</strong>, only <em>1 pixel</em> of a neighboring plane is used to <em>touch out</em>
  /// potential margin objects on neighboring planes. If the first actual plane to calculate is not plane wise,
  /// just the original extent is then used for segmentation.
  /// </remarks>
  [Scriptable]
  public override bool PerformPlaneWise
  {
    get => m_settings.PerformPlaneWise;
    set
    {
      if (PerformPlaneWise != value)
      {
        m_settings.PerformPlaneWise = value;
        OnPropertyChanged(nameof(PerformPlaneWise));
        // Changing plane-wise mode also alters the preview plane requirement. This notification
        // goes through the plane-wise channel.
        RaisePlaneWiseSettingsChanged();
      }
    }
  }

  /// <inheritdoc />
  [Scriptable]
  public override string ObjectNamePattern
  {
    get => m_settings.ObjectNamePattern;
    set
    {
      if (ObjectNamePattern != value)
      {
        m_settings.ObjectNamePattern = value;
        OnPropertyChanged(nameof(ObjectNamePattern));
      }
    }
  }
  #endregion Properties

  /// <inheritdoc/>
  public override void LoadJsonSettings(string json, ISettingsErrorHandler? errorHandler)
  {
    // Settings are fully replaced by the loaded ones. The default factory is passed for use when
    // loading needs a fallback.
    m_settings = LoadJsonSettings<IntensityThresholdSegmentationSettings>(json, errorHandler,
      IntensityThresholdSegmentationSettings.CreateDefault);
  }

  /// <inheritdoc/>
  public override void SaveSettings(XmlElement element, SerializationContext context)
  {
    // All settings are stored as one JSON text in the element. LoadJsonSettings reads the same
    // format.
    element.InnerText = JsonConvert.SerializeObject(m_settings);
  }

  /// <summary>
  /// Gets the ordered list of channels that are needed by this operation.
  /// </summary>
  public ChannelIdentifierWithComponent[] GetNecessaryChannels()
  {
    // Only the first channel of the primary port is used. Null yields an empty array, never null.
    var channel = StorageFactory.GetChannelIdentifier(GetPrimaryInputPort(), Channel);

    if (channel is null)
    {
      return [];
    }

    return
    [
      new ChannelIdentifierWithComponent(channel, null),
    ];
  }

  /// <inheritdoc/>
  public override OperationResult Configure()
  {
    var result = base.Configure();

    if (result.IsError)
    {
      return result;
    }

    var inputExtent = GetPrimaryInputPort().Extent;

    if (inputExtent is null)
    {
      return OperationResult.Error("Missing input.");
    }

    var inChannels = GetNecessaryChannels();

    // An empty selection stops validation before the pixel type of the first channel is read.
    if (inChannels == null || inChannels.Count() == 0)
    {
      return OperationResult.Error("Invalid channel selection.");
    }

    // The pixel type of the single channel decides which threshold keys are required below.
    var compoundInInfo = inChannels.First().Channel.PixelType.Info();

    switch (m_settings.Method)
    {
    case "Simple":
      if (compoundInInfo is ICompoundPixelTypeInformation compoundIn)
      {
        // With HSI on, each BGR component that has an HSI counterpart is looked up under that
        // counterpart. The threshold keys must then use the HSI components. Components without a
        // mapping are checked as they are.
        foreach (var component in compoundIn.Components.Select(c => UseHSI && PixelTypeComponent.BGRToHSI.TryGetValue(c, out var value) ? value : c))
        {
          if (!Threshold.ContainsKey(component))
          {
            return OperationResult.Error($"A threshold for {component.Name} has to be set.");
          }
        }
      }
      break;
    case "Range":
      if (compoundInInfo is ICompoundPixelTypeInformation compoundDarkIn)
      {
        foreach (var component in compoundDarkIn.Components.Select(c => UseHSI && PixelTypeComponent.BGRToHSI.TryGetValue(c, out var value) ? value : c))
        {
          // Both bounds must exist for every component before they are compared. Otherwise the
          // indexers below would be read with a missing key.
          if (!LowerThreshold.ContainsKey(component) || !UpperThreshold.ContainsKey(component))
          {
            return OperationResult.Error($"A threshold range for {component.Name} has to be set.");
          }
          else if (LowerThreshold[component] > UpperThreshold[component])
          {
            return OperationResult.Error($"Lower threshold for {component.Name} must be lower than or equal to upper threshold.");
          }
        }
      }
      break;
    case "QuantileRange":
      // Quantiles are compared as fractions. Equal bounds are allowed.
      if (LowerQuantile > UpperQuantile)
      {
        return OperationResult.Error("Lower quantile must be lower than or equal to upper quantile.");
      }
      break;
    case "MeanVarianceLocal":
    case "MeanLocal":
      if (Diameter <= 0.0)
      {
        return OperationResult.Error("Diameter has to be larger than 0.");
      }
      break;
    default:
      // no further checks needed for this method

      break;
    }

    // The per-component checks above only cover compound pixel types. This second pass covers
    // single-component input, keyed by PixelTypeComponent.Value, and adds the core-intensity
    // checks, which compound input never gets.
    if (m_settings.Method == "Simple" && compoundInInfo is not ICompoundPixelTypeInformation)
    {
      if (!Threshold.ContainsKey(PixelTypeComponent.Value))
      {
        return OperationResult.Error("A threshold has to be set.");
      }

      if (UseCoreThreshold)
      {
        // The core intensity has to lie on the object side of the threshold. For bright objects it
        // must be at least the threshold, for dark objects at most. Equal values pass.
        if (BrightObjects
          ? CoreThreshold < Threshold.Value
          : CoreThreshold > Threshold.Value)
        {
          if (BrightObjects)
            return OperationResult.Error("Core intensity must be greater than or equal to threshold.");
          else
            return OperationResult.Error("Core intensity must be lower than or equal to threshold.");
        }
      }
    }
    else if (m_settings.Method == "Range" && compoundInInfo is not ICompoundPixelTypeInformation)
    {
      if (!LowerThreshold.ContainsKey(PixelTypeComponent.Value) || !UpperThreshold.ContainsKey(PixelTypeComponent.Value))
      {
        return OperationResult.Error("A threshold range has to be set.");
      }
      else if (LowerThreshold.Value > UpperThreshold.Value)
      {
        return OperationResult.Error("Lower threshold must be lower than or equal to upper threshold.");
      }

      if (UseCoreThreshold)
      {
        // In range mode the core intensity must lie inside the closed interval from the lower to
        // the upper threshold.
        if (CoreThreshold > UpperThreshold.Value)
        {
          return OperationResult.Error("Core intensity must be lower than or equal to upper threshold.");
        }
        else if (CoreThreshold < LowerThreshold.Value)
        {
          return OperationResult.Error("Core intensity must be greater than or equal to lower threshold.");
        }
      }
    }
    else if (m_settings.Method == "MeanVarianceLocal" || m_settings.Method == "MeanLocal")
    {
      if (Diameter <= 0.0)
      {
        return OperationResult.Error("Diameter has to be larger than 0.");
      }
      else
      {
        var minPixelSize = Math.Min(inputExtent.PixelSize.X, inputExtent.PixelSize.Y);
        // Z only limits the diameter when the run is 3D. In 2D the Z pixel size does not enter the
        // minimum.
        if (ExecutesIn3D(inputExtent))
        {
          minPixelSize = Math.Min(minPixelSize, inputExtent.PixelSize.Z);
        }
        // The diameter limit scales with the smallest pixel size in use. For example, with pixel
        // sizes X 0.5, Y 0.4 and Z 2.0 µm, a 2D run allows at most 255 × 0.4 = 102 µm. A 3D run
        // also compares Z, and 0.4 stays the minimum.
        double max = 255 * minPixelSize;
        if (Diameter > max)
        {
          return OperationResult.Error($"Diameter has to be equal to or less than {Length.Micrometers(max).AsUnitValue().StringValue}");
        }
      }
    }

    // check the object size setting
    if (ObjectSizeFilterActive)
    {
      // Equal minimum and maximum are allowed. A negative minimum is rejected only after the order
      // check.
      if (ObjectSize.LowerValue > ObjectSize.UpperValue)
      {
        return OperationResult.Error("Minimum size must be lower than or equal to maximum size.");
      }

      if (ObjectSize.LowerValue < 0)
      {
        return OperationResult.Error("Minimum has to be greater than or equal to 0.");
      }
    }

    return result;
  }

  /// <inheritdoc/>
  protected override OperationResult RunCore(IProgressMonitor monitor)
  {
    var channels = GetNecessaryChannels();

    if (channels == null || channels.Count() == 0)
    {
      return OperationResult.Error("Invalid channel selection.");
    }

    // The working extent is a clone, so the run does not work on the port's own extent object.
    var input = new SegmentationInput()
    {
      InputChannels = channels,
      InputVoxelStorage = StorageFactory.GetInputVoxelStorage(InputPorts[0], channels, false),
      OutputObjectStorage = GetOutputStorage<ObjectStorage>(0),
      WorkingExtent = InputPorts[0].Extent.Clone(),
    };

    try
    {
      // Each check runs only if the previous ones passed. The results are accumulated, so their
      // messages travel with the final result.
      var validationResult = CheckInputStorage(input.InputVoxelStorage);

      if (validationResult.IsError)
      {
        return validationResult;
      }
      else
      {
        validationResult += CheckChannels(input.InputVoxelStorage, channels);
      }

      if (validationResult.IsError)
      {
        return validationResult;
      }
      else
      {
        validationResult += CheckOutputStorage(input.OutputObjectStorage);
      }

      if (validationResult.IsError)
      {
        return validationResult;
      }

      return validationResult + Execute(input, monitor);
    }
    finally
    {
      // The input storage is always closed, including after a failed check or an exception. Errors
      // during closing are discarded by the null handler.
      input.InputVoxelStorage?.Close(new NullErrorHandler(), false, false, new NullProgressMonitor());
    }
  }

  #region IPreviewAwareOperation

  /// <inheritdoc />
  public virtual PreviewResult GetPreview(PreviewRequest previewRequest, IProgressMonitor monitor)
  {
    // No preview is produced while the operation state is past Ready, without a pipeline, or with
    // no connected input. Null means no preview.
    if (Adapter is null ||
      (int)Adapter.State > (int)OperationState.Configured
      || Pipeline is null
      || !InputPorts[0].IsConnected)
    {
      return null;
    }

    if (GetNecessaryChannels() is not { } channels)
    {
      return null;
    }

    var result = OperationResult.Ok();

    VoxelStorage srcStorage = null;
    ObjectStorage destObjStorage = null;
    ZoomedVoxelStorage zoomedInputVoxelStorage;
    Bounds4D intersectionBounds = default;

    try
    {
      // Any failure while opening or checking the preview storage is reported as missing channel
      // input rather than logged.
      try
      {
        srcStorage = StorageFactory.GetOrCreatePreviewVoxelStorage(InputPorts[0], channels);

        result = CheckInputStorage(srcStorage);

        if (result.IsError)
        {
          return PreviewResult.MissingChannelInput(this);
        }

        result = CheckChannels(srcStorage, channels);
        if (result.IsError)
        {
          return PreviewResult.MissingChannelInput(this);
        }
      }
      catch
      {
        return PreviewResult.MissingChannelInput(this);
      }

      // Calculate the preview extent
      PreviewUtils.CreateZoomedPreviewInput(
        srcStorage,
        previewRequest,
        out zoomedInputVoxelStorage,
        out var previewExtent);

      var result3D = new PreviewResult(
          PreviewLayers(),
          previewExtent,
          PreviewType.ImageToObject,
          !previewRequest.Provide3DPreview);

      // The preview is restricted to its accuracy using the Z kernel size the current settings
      // would need.
      PreviewUtils.RestrictToAccuracy(
        zoomedInputVoxelStorage,
        previewRequest,
        previewExtent,
        () => IntensityThresholdSegmentationProcessorFactory.GetKernelSizeInZ(previewExtent, m_settings));

      destObjStorage = StorageFactory.CreateObjectStorage(
        zoomedInputVoxelStorage,
        zoomedInputVoxelStorage.Extent);

      // Segmentation runs only where the previewable bounds overlap the requested cropped bounds,
      // and only if that size is acceptable. Otherwise an empty result3D is returned.
      if (Bounds4D.Intersects(
          PreviewUtils.GetBoundsToPreview(zoomedInputVoxelStorage, channels),
          previewExtent.CroppedBounds,
          out intersectionBounds) &&
        PreviewUtils.SafeToCalculate(intersectionBounds, result3D))
      {
        // make sure we go not beyond the backed region extent
        var calcExtent = previewExtent.Clone();
        // Cropping to the intersection keeps the calculation inside the region that has backing
        // data.
        calcExtent.CroppedBounds = intersectionBounds;

        var input = new SegmentationInput()
        {
          InputVoxelStorage = zoomedInputVoxelStorage,
          InputChannels = channels,
          OutputObjectStorage = destObjStorage,
          WorkingExtent = calcExtent,
          CalculatePreview = true,
          StorePreviewVoxelData = !previewRequest.Provide3DPreview,
          PreviewRequest = previewRequest,
          PreviewResult = result3D,
        };

        // run the preview calculation
        monitor.BeginTask("Calculating Preview", 1.0);
        result += Execute(input, new SubProgressMonitor(monitor, 1.0));

        // A failed preview calculation returns null, the same as the other failure paths, not a
        // partial result.
        if (!result.IsOk)
        {
          return null;
        }
      }

      return result3D;
    }
    catch (Exception ex)
    {
      // Unexpected exceptions are logged and turned into a null preview, so callers never see
      // them.
      AnalysisCore.LoggerFactory.CreateLogger(GetType()).LogError(
        AnalysisEventIds.Segmentations_IntensityThresholdPreviewFailed,
        ex,
        "IntensityThreshold Preview failed.");
      return null;
    }
    finally
    {
      // Both storages are closed on every path. Null checks cover early returns before they were
      // created.
      srcStorage?.Close(new NullErrorHandler(), false, false, new NullProgressMonitor());
      destObjStorage?.Close(new NullErrorHandler(), false, false, new NullProgressMonitor());
    }
  }

#endregion IPreviewAwareOperation

  /// <summary>
  /// Executes the segmentation processor and strategy with the required arguments.
  /// </summary>
  /// <param name="input">The input and output storages, channels and region extent for the segmentation.</param>
  /// <param name="monitor">The progress monitor.</param>
  /// <returns>The operation result.</returns>
  protected OperationResult Execute(SegmentationInput input, IProgressMonitor monitor)
  {
    var result = OperationResult.Ok();

    // The processor and strategy are built from the current settings. Parent objects come from
    // port 1 and output goes to the primary output port.
    var processingAndStrategy
      = IntensityThresholdSegmentationProcessorFactory.CreateProcessorAndStrategy(
          m_settings,
          input,
          InputPorts[1],
          GetPrimaryOutputPort());

    var processor = processingAndStrategy.processor;
    var strategy = processingAndStrategy.strategy;

    try
    {
      // Init must precede Run. If Init throws, Release still runs in the finally block.
      processor.Init(input.WorkingExtent, monitor);
      result += strategy.Run(
        processor,
        input.WorkingExtent,
        ProcessingFlags.None,
        monitor);
    }
    finally
    {
      // Release is told whether the run failed, so failed work can be handled differently from a
      // successful run.
      processor.Release(input.WorkingExtent, !result.IsOk, monitor);
    }
    return result;
  }

}
