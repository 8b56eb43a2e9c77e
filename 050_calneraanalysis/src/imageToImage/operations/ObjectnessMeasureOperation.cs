/*
 * Keeps the parameters of a shape-detection step in one settings object and passes them to an
 * ObjectnessMeasureFilter and to the strategy's plane-wise flag. Property setters write only into
 * m_settings. The filter sees new values only when UpdateOperationFromSettings runs, which happens
 * in the constructor, after LoadJsonSettings and at the start of Configure. Configure then checks
 * the extent of the first input port: sheets need a 3D run, alpha, beta and sensitivity must be
 * positive, sensitivity must not exceed the pixel type's maximum, and object sizes must lie
 * between the smallest pixel size and MaxKernelSize times that size. Settings are saved as JSON in
 * an XML element's text and read back through the base LoadJsonSettings, with CreateDefault passed
 * as the default factory.
 */
using System;
using System.Reflection;
using System.Xml;
using calnera.analysis.core;
using calnera.analysis.design;
using calnera.analysis.imageToImage.filters;
using calnera.analysis.preferences;
using calnera.analysis.utils;
using calnera.ImageAbstraction;
using calnera.processing.settings;
using calnera.units;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace calnera.analysis.imageToImage.operations
{
  /// <summary>
  /// This field bag is both the live state of the operation and its saved form. Newtonsoft uses
  /// public field names as JSON keys by default, so renaming a field changes which saved key it
  /// reads.
  /// </summary>
  [Obfuscation(Exclude = true)]
  internal class ObjectnessMeasureOperationSettings
  {
    /// <summary>
    /// MaintainColorRange is taken from the current analysis preferences at call time, so two
    /// defaults can differ. The other values are constants, and the sizes 5 and 10 are later read
    /// as micrometres.
    /// </summary>
    public static ObjectnessMeasureOperationSettings CreateDefault()
    {
      return new ObjectnessMeasureOperationSettings
      {
        PerformPlaneWise = false,
        Alpha = 0.75,
        Beta = 0.75,
        Sensitivity = 5,
        MinObjectSize = 5,
        MaxObjectSize = 10,
        NumIterations = 10,
        UseLogarithmicSteps = true,
        ObjectShape = ObjectnessMeasureType.Filaments,
        BrightObjects = true,
        InvertMask = false,
        MaskInput = false,
        MaskThreshold = 0.1,
        MaintainColorRange = AnalysisPreferences.Get().VoxelOperationsMaintainColorRange,
        OutputMode = VoxelOperationOutputMode.TempDocument,
        OutputFilePath = string.Empty,
        CreateNewChannels = false
      };
    }

    public bool PerformPlaneWise;
    public double Alpha;
    public double Beta;
    public double Sensitivity;
    /// <summary>
    /// The shape is written by its enum name rather than its number, so saved files survive
    /// reordering of enum members but not renaming.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public ObjectnessMeasureType ObjectShape;
    public bool BrightObjects;
    /// <summary>
    /// Min and max sizes are object diameters in micrometres. Configure rejects Min greater than
    /// Max and values outside the bounds derived from pixel size.
    /// </summary>
    public double MinObjectSize;
    public double MaxObjectSize;
    /// <summary>
    /// NumIterations and UseLogarithmicSteps go to the filter unchanged, and nothing here checks
    /// their range.
    /// </summary>
    public int NumIterations;
    public bool UseLogarithmicSteps;
    public bool MaskInput;
    public bool InvertMask;
    public double MaskThreshold;
    public bool MaintainColorRange;
    // Below are values from base class that need to be scriptable and json-serializable
    [JsonConverter(typeof(StringEnumConverter))]
    public VoxelOperationOutputMode OutputMode;
    public string OutputFilePath;
    public bool CreateNewChannels;
  }

  /// <summary>
  /// The operation is registered under the ObjectnessMeasureOperationID constant, so the registered
  /// id and the public constant cannot drift apart.
  /// </summary>
  [Operation(ObjectnessMeasureOperationID, Name = "Shape Detection", CategoryId = "operation.category.voxel", HelpId = 1084)]
  public class ObjectnessMeasureOperation : ImageToImageOperation
  {
    public const string ObjectnessMeasureOperationID = "calnera.analysis.voxel.ShapeDetection";

    /// <summary>
    /// This is the only store behind every property. LoadJsonSettings replaces it as a whole rather
    /// than editing it field by field.
    /// </summary>
    private ObjectnessMeasureOperationSettings m_settings;

    public ObjectnessMeasureOperation(OperationDescriptor descriptor) : base(descriptor)
    {
      // Filter must already be an ObjectnessMeasureFilter here, because
      // UpdateOperationFromSettings casts Filter and writes into it on the next line.
      Filter = new ObjectnessMeasureFilter();
      m_settings = ObjectnessMeasureOperationSettings.CreateDefault();
      UpdateOperationFromSettings();
    }

    /// <summary>
    /// Derived from PerformPlaneWise: a run that is not plane-wise needs extra planes even to
    /// preview a single 2D plane.
    /// </summary>
    public override bool RequiresAdditionalPlanesFor2DPreview => !PerformPlaneWise;

    [Scriptable]
    public ObjectnessMeasureType Structure
    {
      get
      {
        return m_settings.ObjectShape;
      }
      set
      {
        // The setter compares against the stored value so that OnPropertyChanged fires only on a
        // real change. Every setter below follows the same pattern.
        if (Structure != value)
        {
          m_settings.ObjectShape = value;
          OnPropertyChanged("Structure");
        }
      }
    }

    /// <summary>
    /// Scripting sees this as MinimumObjectSize. Setting it converts the unit value with
    /// UnitConverter.AsUnitSetting, stores the resulting Value through MinObjectSize, and so still
    /// raises change notification. For example, a stored 5 is read back as 5 micrometres.
    /// </summary>
    [Scriptable(Name = "MinimumObjectSize")]
    public UnitValue MinSigmaUnitValue
    {
      get
      {
        return Length.Micrometers(MinObjectSize).AsUnitValue();
      }
      set
      {
        MinObjectSize = UnitConverter.AsUnitSetting(value).Value;
      }
    }

    public double MinObjectSize
    {
      get
      {
        return m_settings.MinObjectSize;
      }
      set
      {
        if (MinObjectSize != value)
        {
          m_settings.MinObjectSize = value;
          OnPropertyChanged("MinObjectSize");
        }
      }
    }

    /// <summary>
    /// This is the scripted form of MaxObjectSize, named MaximumObjectSize. It is read and written
    /// the same way as the minimum.
    /// </summary>
    [Scriptable(Name = "MaximumObjectSize")]
    public UnitValue MaxSigmaUnitValue
    {
      get
      {
        return Length.Micrometers(MaxObjectSize).AsUnitValue();
      }
      set
      {
        MaxObjectSize = UnitConverter.AsUnitSetting(value).Value;
      }
    }

    public double MaxObjectSize
    {
      get
      {
        return m_settings.MaxObjectSize;
      }
      set
      {
        if (MaxObjectSize != value)
        {
          m_settings.MaxObjectSize = value;
          OnPropertyChanged("MaxObjectSize");
        }
      }
    }

    [Scriptable]
    public int NumIterations
    {
      get
      {
        return m_settings.NumIterations;
      }
      set
      {
        if (NumIterations != value)
        {
          m_settings.NumIterations = value;
          OnPropertyChanged("NumIterations");
        }
      }
    }

    [Scriptable]
    public bool UseLogarithmicSteps
    {
      get
      {
        return m_settings.UseLogarithmicSteps;
      }
      set
      {
        if (UseLogarithmicSteps != value)
        {
          m_settings.UseLogarithmicSteps = value;
          OnPropertyChanged("UseLogarithmicSteps");
        }
      }
    }

    [Scriptable]
    public bool MaintainColorRange
    {
      get
      {
        return m_settings.MaintainColorRange;
      }
      set
      {
        if (MaintainColorRange != value)
        {
          m_settings.MaintainColorRange = value;
          OnPropertyChanged("MaintainColorRange");
        }
      }
    }

    /// <summary>
    /// Alpha and Beta carry no Scriptable attribute, unlike most neighbouring properties. Configure
    /// rejects values of zero or less.
    /// </summary>
    public double Alpha
    {
      get
      {
        return m_settings.Alpha;
      }
      set
      {
        if (Alpha != value)
        {
          m_settings.Alpha = value;
          OnPropertyChanged("Alpha");
        }
      }
    }

    public double Beta
    {
      get
      {
        return m_settings.Beta;
      }
      set
      {
        if (Beta != value)
        {
          m_settings.Beta = value;
          OnPropertyChanged("Beta");
        }
      }
    }

    /// <summary>
    /// Sensitivity must be greater than zero and at most the input pixel type's MaxValue. If that
    /// maximum were 255, a value of 300 would fail in Configure.
    /// </summary>
    [Scriptable]
    public double Sensitivity
    {
      get
      {
        return m_settings.Sensitivity;
      }
      set
      {
        if (Sensitivity != value)
        {
          m_settings.Sensitivity = value;
          OnPropertyChanged("Sensitivity");
        }
      }
    }

    [Scriptable]
    public bool BrightObjects
    {
      get
      {
        return m_settings.BrightObjects;
      }
      set
      {
        if (BrightObjects != value)
        {
          m_settings.BrightObjects = value;
          OnPropertyChanged("BrightObjects");
        }
      }
    }

    [Scriptable]
    public bool MaskInput
    {
      get
      {
        return m_settings.MaskInput;
      }
      set
      {
        if (MaskInput != value)
        {
          m_settings.MaskInput = value;
          OnPropertyChanged("MaskInput");
        }
      }
    }

    [Scriptable]
    public bool InvertMask
    {
      get
      {
        return m_settings.InvertMask;
      }
      set
      {
        if (InvertMask != value)
        {
          m_settings.InvertMask = value;
          OnPropertyChanged("InvertMask");
        }
      }
    }

    [Scriptable]
    public double MaskThreshold
    {
      get
      {
        return m_settings.MaskThreshold;
      }
      set
      {
        if (MaskThreshold != value)
        {
          m_settings.MaskThreshold = value;
          OnPropertyChanged("MaskThreshold");
        }
      }
    }

    /// <summary>
    /// This factor is static, public and shared by all instances. The largest allowed diameter is
    /// this factor times the smallest pixel size, for example 200 × 0.5 µm = 100 µm.
    /// </summary>
    public static int MaxKernelSize = 200;

    /// <summary>
    /// Besides the usual notification, the setter raises plane-wise and 2D-preview-accuracy
    /// changes, because RequiresAdditionalPlanesFor2DPreview depends on this value.
    /// Strategy.PerformPlaneWise is not touched here; it is only written in
    /// UpdateOperationFromSettings.
    /// </summary>
    public override bool PerformPlaneWise
    {
      get => m_settings.PerformPlaneWise;
      set
      {
        if (PerformPlaneWise == value)
          return;
        m_settings.PerformPlaneWise = value;
        OnPropertyChanged("PerformPlaneWise");
        OnPlaneWiseSettingsChanged();
        OnIs2DPreviewAccurateChanged();
      }
    }

    /// <summary>
    /// These overrides keep output mode, path and channel creation in m_settings so that they are
    /// saved with the JSON.
    /// </summary>
    public override VoxelOperationOutputMode OutputMode
    {
      get => m_settings.OutputMode;
      set
      {
        if (OutputMode == value)
          return;
        m_settings.OutputMode = value;
        OnPropertyChanged("OutputMode");
      }
    }

    public override string OutputFilePath
    {
      get => m_settings.OutputFilePath;
      set
      {
        if (OutputFilePath == value)
          return;
        m_settings.OutputFilePath = value;
        OnPropertyChanged("OutputFilePath");
      }
    }

    public override bool CreateNewChannels
    {
      get => m_settings.CreateNewChannels;
      set
      {
        if (CreateNewChannels == value)
          return;
        m_settings.CreateNewChannels = value;
        OnPropertyChanged("CreateNewChannels");
      }
    }

    public override void LoadJsonSettings(string json, ISettingsErrorHandler errorHandler)
    {
      // After replacing the settings object, the filter must be refreshed at once; otherwise it
      // keeps the old values until the next Configure.
      m_settings = LoadJsonSettings<ObjectnessMeasureOperationSettings>(json, errorHandler, ObjectnessMeasureOperationSettings.CreateDefault);
      UpdateOperationFromSettings();
    }

    public override void SaveSettings(XmlElement element, SerializationContext context)
    {
      // The element's whole text is replaced by the serialized settings, output fields included.
      element.InnerText = JsonConvert.SerializeObject(m_settings);
    }

    /// <summary>
    /// Every settings field except the three output fields is copied to the filter, and the
    /// plane-wise flag goes to Strategy. This relies on Filter being the ObjectnessMeasureFilter
    /// set in the constructor.
    /// </summary>
    private void UpdateOperationFromSettings()
    {
      ObjectnessMeasureFilter filter = Filter as ObjectnessMeasureFilter;
      filter.Alpha = m_settings.Alpha;
      filter.Beta = m_settings.Beta;
      filter.BrightObjects = m_settings.BrightObjects;
      filter.Sensitivity = m_settings.Sensitivity;
      filter.InvertMask = m_settings.InvertMask;
      filter.MaintainColorRange = m_settings.MaintainColorRange;
      filter.MaskInput = m_settings.MaskInput;
      filter.MaskThreshold = m_settings.MaskThreshold;
      filter.MaxObjectSize = m_settings.MaxObjectSize;
      filter.MinObjectSize = m_settings.MinObjectSize;
      filter.NumIterations = m_settings.NumIterations;
      // The shape enum's numeric value becomes ObjectDimension, so renumbering
      // ObjectnessMeasureType changes what the filter receives.
      filter.ObjectDimension = (int)m_settings.ObjectShape;
      filter.UseLogarithmicSteps = m_settings.UseLogarithmicSteps;
      Strategy.PerformPlaneWise = m_settings.PerformPlaneWise;
    }

    public override OperationResult Configure()
    {
      // Filter and strategy are synced first so that base.Configure and the checks below work with
      // the current property values.
      UpdateOperationFromSettings();
      OperationResult returnValue = base.Configure();
      if (returnValue.IsError)
      {
        return returnValue;
      }

      // Only the first input port is checked, and a missing connection or a non-Extent extent
      // gives the same "no input data" error.
      var inputPort = InputPorts[0];
      if (!inputPort.IsConnected)
      {
        return OperationResult.Error("no input data");
      }

      var extent = inputPort.Extent as Extent;
      if (extent == null)
      {
        return OperationResult.Error("no input data");
      }

      // This one flag decides both whether sheets are allowed and which pixel axes bound the
      // object size.
      bool canBe3D = ExecutesIn3D(extent);
      if (Structure == ObjectnessMeasureType.Sheets && !canBe3D)
      {
        return OperationResult.Error("Sheets can only be detected in z-stacks. Input provides not enough planes!");
      }

      if (Alpha <= 0)
      {
        return OperationResult.Error("The alpha parameter needs to be greater than zero.");
      }

      if (Beta <= 0)
      {
        return OperationResult.Error("The beta parameter needs to be greater than zero.");
      }

      if (Sensitivity <= 0)
      {
        return OperationResult.Error("Sensitivity needs to be greater than zero.");
      }

      var maxValue = extent.PixelType.Info().MaxValue;
      if (Sensitivity > maxValue)
      {
        return OperationResult.Error(string.Format("Sensitivity needs to be less than or equal to {0}", maxValue));
      }

      // In 3D the bound uses PixelSize.Minimum; otherwise it uses the smaller of X and Y. For
      // pixels of 0.5, 0.5 and 0.3 µm, a 3D run gives 0.3 µm to 60 µm, while a 2D run gives 0.5 µm
      // to 100 µm.
      double minSize = canBe3D ? extent.PixelSize.Minimum : Math.Min(extent.PixelSize.X, extent.PixelSize.Y);
      double maxSize = MaxKernelSize * minSize;
      Length minLength = Length.Micrometers(minSize);
      Length maxLength = Length.Micrometers(maxSize);
      // The checks run in order (min against the lower bound, max against the upper bound, then
      // min against max), and the first failure is returned.
      if (MinObjectSize < minSize)
      {
        return OperationResult.Error(String.Format("Minimum object diameter needs to be greater than or equal to {0}.", minLength));
      }

      if (maxSize < MaxObjectSize)
      {
        return OperationResult.Error(String.Format("Maximum object diameter needs to be less than or equal to {0}.", maxLength));
      }

      if (MinObjectSize > MaxObjectSize)
      {
        return OperationResult.Error(String.Format("Minimum object diameter cannot be greater than the maximum object diameter."));
      }

      // The base result is returned, so any non-error status from base.Configure passes through
      // unchanged.
      return returnValue;
    }
  }
}
