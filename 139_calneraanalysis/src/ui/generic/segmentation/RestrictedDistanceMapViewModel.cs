/*
 * Builds the settings view model for a restricted distance map operation by exposing four editable
 * properties: channels, threshold, maximum distance and inside-is-positive. Each property model's
 * PropertyChanged handler writes its edited value into the operation. OperationChanged copies the
 * operation's values back into the models. The constructor creates the preview before
 * InitializeProperties runs, because the threshold adapter reads the preview's viewer context.
 * DisposeManaged releases the preview and the adapters.
 */
using calnera.analysis.core;
using calnera.analysis.imageToImage.operations;
using calnera.analysis.ui.preview;
using calnera.analysis.ui.wpf;
using calnera.analysis.ui.wpf.adapters;
using calnera.analysis.ui.wpf.tools;
using calnera.ImageAbstraction;
using System.ComponentModel;
// using Vision.Wpf.AppModel; (no such namespace; nothing of it is used here)

namespace calnera.analysis.ui.generic.segmentation
{
  internal class RestrictedDistanceMapViewModel : GenericViewModelBase<RestrictedDistanceMapOperation>
  {
    /// <summary>
    /// A count of pixels, not a length. InitializeOperation scales it by the smallest pixel size,
    /// so a minimum pixel size of 0.5 gives a default maximum distance of 127 * 0.5 = 63.5.
    /// </summary>
    public const int DefaultDistance = 127;

    /// <summary>
    /// For the integer types this is half the number of representable values, for example 256 / 2 =
    /// 128 for UInt8. Float32 uses 0.5, and any other type falls back to 1.
    /// </summary>
    public static double DefaultThreshold(Extent extent)
    {
      switch (extent.PixelType)
      {
        case PixelType.UInt8: return 128;
        case PixelType.UInt16: return 32768;
        case PixelType.UInt32: return 2147483648;
        case PixelType.Float32: return 0.5;
        default: return 1;
      }
    }

    Preview m_preview;
    ToolsAdapter m_toolsAdapter;

    InputAdapter m_channelsAdapter;

    IntensityPropertyModel m_threshold;
    IntensityAdapter m_thresholdAdapter;

    KernelPropertyModel m_maxDistance;
    KernelAdapter m_kernelAdapter;

    BooleanPropertyModel m_insideIsPositive;

    public override IPreviewViewModel PreviewModel => m_preview;
    public override IToolsViewModel ToolModel => m_toolsAdapter;

    public RestrictedDistanceMapViewModel(Experiment experiment, RestrictedDistanceMapOperation operation) : base(experiment, operation)
    {
      m_preview = new Preview(experiment, operation);
      m_toolsAdapter = new ToolsAdapter();
      InitializeProperties();
    }

    protected override void DisposeManaged()
    {
      base.DisposeManaged();
      // The null-conditional calls tolerate fields that were never assigned.
      m_preview?.Dispose();
      m_toolsAdapter?.Dispose();
      m_channelsAdapter?.Dispose();
      m_thresholdAdapter?.Dispose();
      m_kernelAdapter?.Dispose();
    }

    public override void InitializeOperation()
    {
      // The input port is connected before the extent is read. When the extent is null, the
      // operation keeps its existing threshold and maximum distance.
      SettingsControlGeneralInitializations.ConnectInputPort(Operation.InputPorts[0], 1, 0);
      Extent extent = Operation.GetPrimaryInputPort().Extent;
      if (extent != null)
      {
        Operation.Threshold = DefaultThreshold(extent);
        Operation.MaxDistance = DefaultDistance * extent.PixelSize.Minimum;
      }
    }

    void InitializeProperties()
    {
      var channelsOption = new MultipleOptionsPropertyModel<InputIdentifier>
      {
        Id = "Channels",
        Name = "Channels",
        OptionType = "Channel",
        Description = "Select the channels for which to calculate the distance map.",
      };
      // The adapter is seeded from the operation's current channels, so the initial selection
      // matches the operation.
      m_channelsAdapter = new InputAdapter(Operation.GetPrimaryInputPort(), channelsOption)
      {
        SelectedInputs = Operation.Channels
      };
      // Only changes to SelectedTypedOptions are forwarded. The adapter converts that selection
      // into the inputs stored on the operation.
      channelsOption.PropertyChanged += Update(nameof(channelsOption.SelectedTypedOptions), e =>
      {
        Operation.Channels = m_channelsAdapter.SelectedInputs;
      });

      m_threshold = new IntensityPropertyModel
      {
        Id = "Threshold",
        Name = "Threshold",
        Description = "The threshold for separating foreground and background.\n" +
                      "Pixels with intensities below this value are considered background, the rest foreground.",
        Value = Operation.Threshold,
        SelectionRange = SelectionRange.Above,
        IsAdvanced = true,
      };
      // The intensity tool depends on the channels adapter, so the channels adapter must already
      // exist when this line runs.
      m_threshold.Tools = [new IntensityToolModel(Operation, m_threshold, m_channelsAdapter)];
      m_threshold.PropertyChanged += Update(nameof(m_threshold.Value), e =>
      {
        Operation.Threshold = m_threshold.Value;
      });
      // This needs m_preview, which the constructor assigns before calling InitializeProperties.
      m_thresholdAdapter = new IntensityAdapter(m_preview.ViewerContext, m_threshold, m_channelsAdapter, this.PropertyViewLayoutContainer);

      m_maxDistance = new KernelPropertyModel
      {
        Id = "MaxDistance",
        Name = "Max. distance",
        Description = "The upper limit for the distance to be calculated.",
        KernelSizeInMicroMeters = Operation.MaxDistance,
        MinimumKernelSize = 1,
        MaximumKernelSize = 256,
        AccessibleRangePercentage = 0.95,
      };
      m_maxDistance.Tools = [new KernelToolModel(m_maxDistance)];
      m_maxDistance.PropertyChanged += Update(nameof(m_maxDistance.KernelSizeInMicroMeters), e =>
      {
        Operation.MaxDistance = m_maxDistance.KernelSizeInMicroMeters;
      });

      m_insideIsPositive = new BooleanPropertyModel
      {
        Id = "InsideIsPositive",
        Name = "Inside is positive",
        Description = "Determines whether the inside of objects are returned as positive or negative.",
        IsAdvanced = true,
        Value = Operation.InsideIsPositive,
      };
      m_insideIsPositive.PropertyChanged += Update(nameof(m_insideIsPositive.Value), e =>
      {
        Operation.InsideIsPositive = m_insideIsPositive.Value;
      });

      Items = [
        channelsOption,
        m_threshold,
        m_maxDistance,
        m_insideIsPositive,
      ];
      // Tools are gathered from all four items after Items is assigned.
      m_toolsAdapter.AddTools(Items);

      // Created last, after m_maxDistance exists, and tied to the primary input port.
      m_kernelAdapter = new KernelAdapter(Operation, Operation.GetPrimaryInputPort(), [m_maxDistance]);
    }

    /// <summary>
    /// All four values are refreshed whatever propertyName is, which keeps every model in step with
    /// the operation.
    /// </summary>
    protected override void OperationChanged(string propertyName)
    {
      m_channelsAdapter.SelectedInputs = Operation.Channels;
      m_threshold.Value = Operation.Threshold;
      m_maxDistance.KernelSizeInMicroMeters = Operation.MaxDistance;
      m_insideIsPositive.Value = Operation.InsideIsPositive;
    }
  }
}
