/*
 * Runs a plane-by-plane texture filter. The operation keeps a Texture2DSettings object, copies it
 * into a Texture2DFilter and the strategy's plane-wise flag, and saves it as JSON in an XML
 * element. Setters change only the settings; the filter is updated in the constructor, after a
 * JSON load and at the start of Configure. Configure requires a connected first input and a
 * Diameter between the smallest pixel size and MaxKernelSize times that size.
 */
using calnera.analysis.core;
using calnera.analysis.imageToImage.filters;
using calnera.analysis.preferences;
using calnera.analysis.utils;
using calnera.analysis.design;
using calnera.processing.settings;
using Newtonsoft.Json.Converters;
using System;
using System.Reflection;
using System.Xml;
using calnera.ImageAbstraction;
using calnera.units;
using Newtonsoft.Json;

namespace calnera.analysis.imageToImage.operations
{
  /// <summary>
  /// Serializable state of the texture operation. Its public field names are its JSON keys.
  /// </summary>
  [Obfuscation(Exclude = true)]
  internal class Texture2DSettings
  {
    /// <summary>
    /// Unlike the shape-detection defaults, plane-wise starts as true. MaintainColorRange is read
    /// from the current preferences.
    /// </summary>
    public static Texture2DSettings CreateDefault()
    {
      return new Texture2DSettings
      {
        PerformPlaneWise = true,
        Feature = Texture2DFeatureType.Ridge,
        Diameter = 5,
        Threshold = 1e-5,
        Normalize = true,
        MaintainColorRange = AnalysisPreferences.Get().VoxelOperationsMaintainColorRange,
        OutputMode = VoxelOperationOutputMode.TempDocument,
        OutputFilePath = string.Empty,
        CreateNewChannels = false
      };
    }

    public bool PerformPlaneWise;
    [JsonConverter(typeof(StringEnumConverter))]
    public Texture2DFeatureType Feature;
    /// <summary>
    /// Diameter is in micrometres, as the unit-value property below shows, and Configure bounds it
    /// by pixel size.
    /// </summary>
    public double Diameter;
    public double Threshold;
    public bool Normalize;
    public bool MaintainColorRange;
    // Below are values from base class that need to be scriptable and json-serializable
    [JsonConverter(typeof(StringEnumConverter))]
    public VoxelOperationOutputMode OutputMode;
    public string OutputFilePath;
    public bool CreateNewChannels;
  }

  [Operation("calnera.analysis.voxel.Texture2D", Name = "2D Texture", CategoryId = "operation.category.voxel", HelpId = 1054)]
  public class Texture2DOperation : ImageToImageOperation
  {
    private Texture2DSettings m_settings;

    [Scriptable]
    public Texture2DFeatureType Feature
    {
      get
      {
        return m_settings.Feature;
      }
      set
      {
        if (Feature != value)
        {
          m_settings.Feature = value;
          OnPropertyChanged("Feature");
        }
      }
    }

    /// <summary>
    /// The scripted name is Diameter. The setter converts the unit value and stores its Value
    /// through the Diameter property, so notification still fires.
    /// </summary>
    [Scriptable(Name = "Diameter")]
    public UnitValue DiameterAsUnitValue
    {
      get
      {
        return Length.Micrometers(Diameter).AsUnitValue();
      }
      set
      {
        Diameter = UnitConverter.AsUnitSetting(value).Value;
      }
    }

    public double Diameter
    {
      get
      {
        return m_settings.Diameter;
      }
      set
      {
        if (Diameter != value)
        {
          m_settings.Diameter = value;
          OnPropertyChanged("Diameter");
        }
      }
    }

    /// <summary>
    /// Threshold and Normalize are not scriptable and are passed to the filter without any check
    /// here.
    /// </summary>
    public double Threshold
    {
      get
      {
        return m_settings.Threshold;
      }
      set
      {
        if (Threshold != value)
        {
          m_settings.Threshold = value;
          OnPropertyChanged("Threshold");
        }
      }
    }

    public bool Normalize
    {
      get
      {
        return m_settings.Normalize;
      }
      set
      {
        if (Normalize != value)
        {
          m_settings.Normalize = value;
          OnPropertyChanged("Normalize");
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
    /// Besides notification, the setter raises the plane-wise and preview-accuracy events. Strategy
    /// picks up the new value only in UpdateOperationFromSettings.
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

    public Texture2DOperation(OperationDescriptor descriptor) : base(descriptor)
    {
      // Filter must be a Texture2DFilter before the sync below, because
      // UpdateOperationFromSettings casts it and writes into it.
      Filter = new Texture2DFilter();
      m_settings = Texture2DSettings.CreateDefault();
      UpdateOperationFromSettings();
    }

    public override bool RequiresAdditionalPlanesFor2DPreview => !PerformPlaneWise;

    /// <summary>
    /// With CanPerformIn3D fixed to false, the operation declares itself 2D-only.
    /// </summary>
    public override bool CanPerformIn3D => false;

    /// <summary>
    /// This holds the same string as the Operation attribute's literal, so the two must be changed
    /// together.
    /// </summary>
    public const string ID = "calnera.analysis.voxel.Texture2D";

    /// <summary>
    /// This is a separate static copy of the kernel factor, independent of the one in
    /// ObjectnessMeasureOperation.
    /// </summary>
    public static int MaxKernelSize = 200;

    public override void LoadJsonSettings(string json, ISettingsErrorHandler errorHandler)
    {
      // The filter is refreshed straight after the load so that it does not keep stale values
      // until Configure.
      m_settings = LoadJsonSettings<Texture2DSettings>(json, errorHandler, Texture2DSettings.CreateDefault);
      UpdateOperationFromSettings();
    }

    public override void SaveSettings(XmlElement element, SerializationContext context)
    {
      element.InnerText = JsonConvert.SerializeObject(m_settings);
    }

    /// <summary>
    /// Every non-output setting is copied to the filter, and the plane-wise flag goes to Strategy.
    /// </summary>
    private void UpdateOperationFromSettings()
    {
      Texture2DFilter filter = Filter as Texture2DFilter;
      filter.Feature = m_settings.Feature;
      filter.Diameter = m_settings.Diameter;
      filter.Threshold = m_settings.Threshold;
      filter.Normalize = m_settings.Normalize;
      filter.MaintainColorRange = m_settings.MaintainColorRange;
      Strategy.PerformPlaneWise = m_settings.PerformPlaneWise;
    }

    public override OperationResult Configure()
    {
      // Sync happens before base.Configure so that both the base and the checks below see current
      // values.
      UpdateOperationFromSettings();
      OperationResult returnValue = base.Configure();
      if (returnValue.IsError)
      {
        return returnValue;
      }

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

      bool canBe3D = ExecutesIn3D(extent);
      // With 0.4 × 0.4 µm pixels and a 2D run, the allowed range is 0.4 µm to 80 µm, and a
      // Diameter of 0.3 fails the first check.
      double minSize = canBe3D ? extent.PixelSize.Minimum : Math.Min(extent.PixelSize.X, extent.PixelSize.Y);
      double maxSize = MaxKernelSize * minSize;
      Length minLength = Length.Micrometers(minSize);
      Length maxLength = Length.Micrometers(maxSize);
      if (Diameter < minSize)
      {
        return OperationResult.Error(String.Format("Diameter needs to be greater than or equal to {0}.", minLength));
      }

      if (maxSize < Diameter)
      {
        return OperationResult.Error(String.Format("Diameter needs to be less than or equal to {0}.", maxLength));
      }

      return returnValue;
    }
  }
}
