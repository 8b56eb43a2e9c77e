/*
 * Builds the settings for an RGB threshold segmentation. The panel holds a tools category with the
 * RGB picker tool and three range sliders, one each for red, green and blue. Each slider holds a
 * lower and upper threshold on 0–255 and an on/off switch. Slider edits reach the operation
 * through PropertyChanged handlers, which round to integers. Operation changes come back through
 * OperationChanged, which rewrites all nine slider values. The constructor must create the preview
 * and tools adapter before InitializeProperties runs, because that method hands the items to the
 * tools adapter.
 */
using calnera.analysis.core;
using calnera.ImageAbstraction;
using calnera.analysis.segmentation.operations;
namespace calnera.analysis.ui.generic.segmentation
{
  using segmentation;
  using utils;
  using wpf;
  using wpf.adapters;
  // using wpf.extensions; (no such namespace; nothing of it is used here)
  using wpf.tools;


  using System;
  using System.Linq;
  using Vision.Wpf.Controls;

  internal class RGBThresholdViewModel : GenericViewModelBase<RGBThresholdSegmentationOperation>
  {
    /// <summary>
    /// Both are created in the constructor and exposed through the null-forgiving PreviewModel and
    /// ToolModel properties.
    /// </summary>
    private preview.Preview? m_preview;
    private ToolsAdapter? m_toolsAdapter;

    /// <summary>
    /// Assigned once in InitializeProperties; OperationChanged dereferences them with '!', so it
    /// relies on that method having run first.
    /// </summary>
    private IntensityDifferenceRangePropertyModel? m_redModel;
    private IntensityDifferenceRangePropertyModel? m_greenModel;
    private IntensityDifferenceRangePropertyModel? m_blueModel;

    #region Properties

    /// <summary>
    /// Gets the view model for the preview.
    /// </summary>
    public override IPreviewViewModel PreviewModel => m_preview!;

    /// <summary>
    /// Gets the view model for the tools of the viewer.
    /// </summary>
    public override IToolsViewModel ToolModel => m_toolsAdapter!;

    #endregion Properties

    #region Initialization

    /// <summary>
    /// Initializes a new instance of the class <see cref="RGBThresholdViewModel"/>.
    /// </summary>
    /// <param name="experiment">The associated experiment.</param>
    /// <param name="operation">The associated operation.</param>
    public RGBThresholdViewModel(Experiment experiment, RGBThresholdSegmentationOperation operation)
      : base(experiment, operation)
    {
      // Must come before InitializeProperties, which calls AddTools on m_toolsAdapter.
      m_preview = new(experiment, operation);
      m_toolsAdapter = new();

      InitializeProperties();
    }

    protected override void DisposeManaged()
    {
      // The base is cleaned up first, then the preview and tools adapter this class owns.
      base.DisposeManaged();

      m_preview?.Dispose();
      m_toolsAdapter?.Dispose();
    }

    public override void InitializeOperation()
    {
      // Initialize channels
      var channels = Operation.GetNecessaryChannels().ToArray();
      // Each channel the operation reports as needed is cast to an InputId, and the primary input
      // port is connected to that whole set.
      Operation.GetPrimaryInputPort().SetConnection([.. channels.Select(ch => (InputId)ch)], true);

      SettingsControlGeneralInitializations.UpdateObjectColorSettings(Operation.Adapter, ColorMode.ORIGINAL);
    }

    /// <summary>
    /// Initializes the different properties of the view model.
    /// </summary>
    private void InitializeProperties()
    {
      // The one tool here is bound to the same operation, so values picked in the viewer land in
      // the thresholds the sliders below show.
      var originalImageCategory = new SeparatorModel
      {
        Id = "label",
        Name = "Thresholds",
        ShowSeparator = false,
        Tools = [
          new RGBToolModel(Operation)
        ]
      };

      // Starts from the operation's current red thresholds and enabled flag; the range is fixed at
      // 0–255.
      m_redModel = new IntensityDifferenceRangePropertyModel
      {
        Id = "LowerThresholdRed",
        Name = "R",
        Description = "Select the thresholds for the red component.",
        Minimum = 0,
        Maximum = 255,
        FixedRange = true,
        CanBeDeactivated = true,
        LowerValue = Operation.LowerThresholdRed,
        UpperValue = Operation.UpperThresholdRed,
        VisibleMaximum = 255,
        IsActive = Operation.IsRedChannelEnabled,
        Gradient = PixelTypeComponent.R.Gradient
      };
      m_redModel.PropertyChanged += Update(e =>
      {
        // Only these three property names reach the operation; any other change is ignored.
        // Math.Round uses .NET's default round-half-to-even, so 127.5 becomes 128 and 126.5
        // becomes 126.
        switch (e.PropertyName)
        {
          case nameof(m_redModel.LowerValue):
            // Only the lower bound changes here; the upper bound keeps its own value.
            Operation.LowerThresholdRed = (int)Math.Round(m_redModel.LowerValue);
            break;
          case nameof(m_redModel.UpperValue):
            Operation.UpperThresholdRed = (int)Math.Round(m_redModel.UpperValue);
            break;
          case nameof(m_redModel.IsActive):
            Operation.IsRedChannelEnabled = m_redModel.IsActive;
            break;
        }
      });

      m_greenModel = new IntensityDifferenceRangePropertyModel
      {
        Id = "LowerThresholdGreen",
        Name = "G",
        Description = "Select the thresholds for the green component.",
        Minimum = 0,
        Maximum = 255,
        FixedRange = true,
        CanBeDeactivated = true,
        LowerValue = Operation.LowerThresholdGreen,
        UpperValue = Operation.UpperThresholdGreen,
        VisibleMaximum = 255,
        IsActive = Operation.IsGreenChannelEnabled,
        Gradient = PixelTypeComponent.G.Gradient
      };
      // Same mapping as the red slider, applied to the green thresholds and green enable flag.
      m_greenModel.PropertyChanged += Update(e =>
      {
        switch (e.PropertyName)
        {
          case nameof(m_greenModel.LowerValue):
            Operation.LowerThresholdGreen = (int)Math.Round(m_greenModel.LowerValue);
            break;
          case nameof(m_greenModel.UpperValue):
            Operation.UpperThresholdGreen = (int)Math.Round(m_greenModel.UpperValue);
            break;
          case nameof(m_greenModel.IsActive):
            Operation.IsGreenChannelEnabled = m_greenModel.IsActive;
            break;
        }
      });

      m_blueModel = new IntensityDifferenceRangePropertyModel
      {
        Id = "LowerThresholdBlue",
        Name = "B",
        Description = "Select the thresholds for the blue component.",
        Minimum = 0,
        Maximum = 255,
        FixedRange = true,
        CanBeDeactivated = true,
        LowerValue = Operation.LowerThresholdBlue,
        UpperValue = Operation.UpperThresholdBlue,
        VisibleMaximum = 255,
        IsActive = Operation.IsBlueChannelEnabled,
        Gradient = PixelTypeComponent.B.Gradient
      };
      // Same mapping as the red slider, applied to the blue thresholds and blue enable flag.
      m_blueModel.PropertyChanged += Update(e =>
      {
        switch (e.PropertyName)
        {
          case nameof(m_blueModel.LowerValue):
            Operation.LowerThresholdBlue = (int)Math.Round(m_blueModel.LowerValue);
            break;
          case nameof(m_blueModel.UpperValue):
            Operation.UpperThresholdBlue = (int)Math.Round(m_blueModel.UpperValue);
            break;
          case nameof(m_blueModel.IsActive):
            Operation.IsBlueChannelEnabled = m_blueModel.IsActive;
            break;
        }
      });

      // The tool category comes first, then the R, G and B sliders; this same list is passed to
      // the tools adapter below.
      Items =
      [
        originalImageCategory,
        m_redModel,
        m_greenModel,
        m_blueModel,
      ];

      m_toolsAdapter!.AddTools(Items);
      MinLabelWidth = 0;
    }

    /// <summary>
    /// propertyName is not checked, so any operation change copies every threshold and enabled flag
    /// back into the sliders.
    /// </summary>
    protected override void OperationChanged(string propertyName)
    {
      m_redModel!.LowerValue = Operation.LowerThresholdRed;
      m_redModel.UpperValue = Operation.UpperThresholdRed;
      m_redModel.IsActive = Operation.IsRedChannelEnabled;

      m_greenModel!.LowerValue = Operation.LowerThresholdGreen;
      m_greenModel.UpperValue = Operation.UpperThresholdGreen;
      m_greenModel.IsActive = Operation.IsGreenChannelEnabled;

      m_blueModel!.LowerValue = Operation.LowerThresholdBlue;
      m_blueModel.UpperValue = Operation.UpperThresholdBlue;
      m_blueModel.IsActive = Operation.IsBlueChannelEnabled;
    }

    #endregion Initialization
  }
}
