/*
 * Binds a threshold image-to-image operation to a set of property models, keeping the settings
 * panel and the operation in step in both directions. InitializeOperation connects the input and
 * seeds defaults on the operation that depend on the pixel type. The constructor then builds the
 * preview, the tools adapter and every property model from the operation's current values. Each
 * model's change handler writes its value back to the operation. OperationChanged pushes all
 * operation values back into the models and recomputes visibility. The Method string decides which
 * threshold, percentile, kernel and range controls are shown.
 */
using System;
using System.Linq;
using calnera.analysis.core;
using calnera.analysis.imageProcessing.operations;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.imageToImage.operations;
using calnera.analysis.preview;
// using calnera.analysis.ui.generic.tools; (no such namespace; nothing of it is used here)
// using calnera.analysis.ui.generic.units; (no such namespace; nothing of it is used here)
using calnera.analysis.ui.preview;
using calnera.analysis.ui.wpf;
using calnera.analysis.ui.wpf.adapters;
using calnera.analysis.ui.wpf.tools;
using calnera.analysis.utils;
using calnera.browser.runtime;
using calnera.ImageAbstraction;
using calnera.processing.data;
using Vision.Wpf.Controls;

namespace calnera.analysis.ui.generic.voxel
{
   /// <summary>
   /// The generic base supplies Operation, Items, Update, PropertyViewLayoutContainer and the
   /// OperationChanged hook overridden at the end of this class.
   /// </summary>
   internal class ThresholdViewModel : GenericViewModelBase<ThresholdImageToImageOperation>
   {
      /// <summary>
      /// Value is the string the operation stores and that HasObjectType, HasPreparationRange,
      /// HasDiameter and the visibility checks compare against. Name is only the label, so
      /// "Percentile" maps to "Quantile" and "Adaptive mean" to "MeanVarianceLocal". Group splits
      /// the list into Global and Local sections, which m_method shows grouped.
      /// </summary>
      private static readonly OptionItem<string>[] MethodOptions = {
         new OptionItem<string>{Group = "Global", Name = "Simple", Value = "Simple"},
         new OptionItem<string>{Group = "Global", Name = "Range", Value = "Range"},
         new OptionItem<string>{Group = "Global", Name = "Percentile", Value = "Quantile"},
         new OptionItem<string>{Group = "Global", Name = "Percentile range", Value = "QuantileRange"},
         new OptionItem<string>{Group = "Global", Name = "Auto", Value = "Auto"},
         new OptionItem<string>{Group = "Local", Name = "Adaptive mean", Value = "MeanVarianceLocal"},
         new OptionItem<string>{Group = "Local", Name = "Mean", Value = "MeanLocal"}
      };

      /// <summary>
      /// Maps the Bright/Dark choice onto Operation.BrightObjects: true keeps intensities above the
      /// threshold, false keeps those below, as GetThresholdSelectionRange shows.
      /// </summary>
      private static readonly OptionItem<bool>[] ObjectTypeOptions = {
         new OptionItem<bool> {Name = "Bright", Value = true},
         new OptionItem<bool> {Name = "Dark", Value = false},
      };

      /// <summary>
      /// Thresholders offered when m_accessToZENParameters is false.
      /// </summary>
      private static readonly OptionItem<HistogramThresholdType>[] HistogramThresholders = {
         new OptionItem<HistogramThresholdType>{Name = "Otsu", Value = HistogramThresholdType.Otsu},
         new OptionItem<HistogramThresholdType>{Name = "Huang", Value = HistogramThresholdType.Huang},
         new OptionItem<HistogramThresholdType>{Name = "Li", Value = HistogramThresholdType.Li},
         new OptionItem<HistogramThresholdType>{Name = "Yen", Value = HistogramThresholdType.Yen}
      };

      /// <summary>
      /// Used when m_accessToZENParameters is true. It holds the same first four entries plus four
      /// more, which match the extra lines GetThresholderDescriptions appends in that case.
      /// </summary>
      private static readonly OptionItem<HistogramThresholdType>[] HistogramThresholdersZen = {
         new OptionItem<HistogramThresholdType>{Name = "Otsu", Value = HistogramThresholdType.Otsu},
         new OptionItem<HistogramThresholdType>{Name = "Huang", Value = HistogramThresholdType.Huang},
         new OptionItem<HistogramThresholdType>{Name = "Li", Value = HistogramThresholdType.Li},
         new OptionItem<HistogramThresholdType>{Name = "Yen", Value = HistogramThresholdType.Yen},
         new OptionItem<HistogramThresholdType>{Name = "Maximum Peak", Value = HistogramThresholdType.MaximumPeak},
         new OptionItem<HistogramThresholdType>{Name = "Iso Data", Value = HistogramThresholdType.IsoData},
         new OptionItem<HistogramThresholdType>{Name = "Three Sigma", Value = HistogramThresholdType.ThreeSigma},
         new OptionItem<HistogramThresholdType>{Name = "Triangle", Value = HistogramThresholdType.Triangle},
      };

      /// <summary>
      /// Counted in pixels. InitializeOperation multiplies it by the smallest pixel size, so a
      /// minimum pixel size of 0.2 gives a default diameter of 8 × 0.2 = 1.6.
      /// </summary>
      private const int DefaultKernelSize = 8;

      /// <summary>
      /// Default for the single threshold and the lower range bound: about the middle of the pixel
      /// type's range. For example it is 128 of 0–255 for UInt8 and 0.5 of 0–1 for Float32. Other
      /// pixel types fall back to 1.0.
      /// </summary>
      private static double DefaultLowerThreshold(Extent extent)
      {
         switch (extent.PixelType)
         {
            case PixelType.UInt8: return 128.0;
            case PixelType.UInt16: return 32768.0;
            case PixelType.UInt32: return 2147483648.0;
            case PixelType.Float32: return 0.5;
            default: return 1.0;
         }
      }

      /// <summary>
      /// Default upper range bound: the largest value of each integer type, and 1.0 for Float32 and
      /// for any other type.
      /// </summary>
      private double DefaultUpperThreshold(Extent extent)
      {
         switch (extent.PixelType)
         {
            case PixelType.UInt8: return 255.0;
            case PixelType.UInt16: return 65535.0;
            case PixelType.UInt32: return 4294967295.0;
            case PixelType.Float32: return 1.0;
            default: return 1.0;
         }
      }

      /// <summary>
      /// Default local threshold: 5% of the type's maximum. For example 0.05 × 255 = 12.75 for
      /// UInt8 and 0.05 × 65535 = 3276.75 for UInt16. Other types get 10.0.
      /// </summary>
      private double DefaultMinimumSignalStrength(Extent extent)
      {
         switch (extent.PixelType)
         {
            case PixelType.UInt8: return 12.75;
            case PixelType.UInt16: return 3276.75;
            case PixelType.UInt32: return 214748364.75;
            case PixelType.Float32: return 0.05;
            default: return 10.0;
         }
      }

      public override IPreviewViewModel PreviewModel => m_preview;
      public override IToolsViewModel ToolModel => m_toolsAdapter;

      private Preview m_preview;
      private ToolsAdapter m_toolsAdapter;

      private InputAdapter m_channelsAdapter;
      private OptionsPropertyModel<string> m_method;
      private OptionsPropertyModel<bool> m_objectType;
      private IntensityPropertyModel m_threshold;
      private IntensityAdapter m_thresholdAdapter;
      private IntensityRangePropertyModel m_thresholdRange;
      private IntensityAdapter m_thresholdRangeAdapter;
      private PercentagePropertyModel m_quantile;
      private PercentageRangePropertyModel m_quantileRange;
      private OptionsPropertyModel<HistogramThresholdType> m_thresholdType;
      private KernelPropertyModel m_diameter;
      private KernelAdapter m_kernelAdapter;
      private IntensityDifferencePropertyModel m_localThreshold;
      private IntensityDifferenceAdapter m_localThresholdAdapter;
      private PercentagePropertyModel m_thinning;
      private OptionsPropertyModel<PreparationRange> m_preparationRange;
      private BooleanPropertyModel m_binarize;

      /// <summary>
      /// Read once, when the instance is created. It fixes both the thresholder list and its
      /// description text for this view model's lifetime.
      /// </summary>
      private bool m_accessToZENParameters = Browser.GetApplicationService<IFeatureToggleService>().IsEnabled<AnalysisZENFeatureToggleDefinition>();

      /// <summary>
      /// The preview must exist before InitializeProperties runs, because the intensity adapters
      /// take m_preview.ViewerContext. The tools adapter must exist too, because it receives all
      /// models at the end of InitializeProperties.
      /// </summary>
      public ThresholdViewModel(Experiment experiment, ThresholdImageToImageOperation operation)
      : base(experiment, operation)
      {
         m_preview = new Preview(experiment, operation);
         m_toolsAdapter = new ToolsAdapter();
         InitializeProperties();
      }

      /// <summary>
      /// Releases the preview, the tools adapter and the five adapters. The property models
      /// themselves are not disposed here. The null-conditional calls skip any field that was never
      /// assigned.
      /// </summary>
      protected override void DisposeManaged()
      {
         base.DisposeManaged();
         m_preview?.Dispose();
         m_toolsAdapter?.Dispose();
         m_channelsAdapter?.Dispose();
         m_thresholdAdapter?.Dispose();
         m_thresholdRangeAdapter?.Dispose();
         m_kernelAdapter?.Dispose();
         m_localThresholdAdapter?.Dispose();
      }

      /// <summary>
      /// Connects the first input port. Then, only when the primary input has an extent, it
      /// overwrites the threshold, the range bounds, the diameter and the local threshold with
      /// defaults for that pixel type. Without an extent the operation keeps its current values.
      /// </summary>
      public override void InitializeOperation()
      {
         SettingsControlGeneralInitializations.ConnectInputPort(Operation.InputPorts[0], 1, 0);
         var extent = Operation.GetPrimaryInputPort().Extent;
         if (extent != null)
         {
            // The simple threshold and the lower range bound get the same default, so both Simple
            // and Range start from the mid-range value.
            Operation.Threshold = Operation.LowerThreshold = DefaultLowerThreshold(extent);
            Operation.UpperThreshold = DefaultUpperThreshold(extent);
            // Eight pixels along the finest axis, expressed in the units of PixelSize.
            Operation.Diameter = DefaultKernelSize * extent.PixelSize.Minimum;
            Operation.LocalThreshold = DefaultMinimumSignalStrength(extent);
         }
      }

      /// <summary>
      /// True for methods that compare against one threshold in one direction. Range and
      /// QuantileRange select a band instead, so Object type is hidden for them.
      /// </summary>
      public bool HasObjectType()
      {
         switch (Operation.Method)
         {
            case "Simple":
            case "Quantile":
            case "Auto":
            case "MeanLocal":
            case "MeanVarianceLocal":
               return true;
            default:
               return false;
         }
      }

      /// <summary>
      /// Bright objects keep intensities above the threshold and dark objects keep those below. The
      /// percentile control uses the same rule, written out inline elsewhere.
      /// </summary>
      public SelectionRange GetThresholdSelectionRange()
      {
         return Operation.BrightObjects
            ? SelectionRange.Above
            : SelectionRange.Below;
      }

      /// <summary>
      /// Range selects the band between its two bounds. Other methods get Above, although the range
      /// control is only visible for Range.
      /// </summary>
      public SelectionRange GetThresholdRangeSelectionRange()
      {
         switch (Operation.Method)
         {
            case "Range":
               return SelectionRange.Inside;
            default:
               return SelectionRange.Above;
         }
      }

      /// <summary>
      /// Methods that derive the threshold from image statistics. For these, the Range option
      /// chooses the extent of data the statistics are computed over.
      /// </summary>
      public bool HasPreparationRange()
      {
         switch (Operation.Method)
         {
            case "Quantile":
            case "QuantileRange":
            case "Auto":
               return true;
            default:
               return false;
         }
      }

      /// <summary>
      /// Only the two local methods use a neighbourhood, so only they show the diameter.
      /// </summary>
      public bool HasDiameter()
      {
         switch (Operation.Method)
         {
            case "MeanLocal":
            case "MeanVarianceLocal":
               return true;
            default:
               return false;
         }
      }

      /// <summary>
      /// Creates every model from the operation's current values and attaches a handler that writes
      /// each change back. The order matters: m_channelsAdapter must exist before the intensity
      /// tools and adapters that take it, and Items is assigned only once every model exists.
      /// </summary>
      private void InitializeProperties()
      {
         var channels = new MultipleOptionsPropertyModel<InputIdentifier>
         {
            Id = nameof(Operation.Channels),
            Name = "Channels",
            OptionType = "Channel",
            Description = "Select channels to which this filter should be applied."
         };
         // Translates between the channel model's selections and input identifiers of the primary
         // input port. Seeding SelectedInputs makes the panel show the operation's stored
         // channels.
         m_channelsAdapter = new InputAdapter(Operation.GetPrimaryInputPort(), channels)
         {
            SelectedInputs = Operation.Channels
         };
         // Copies the adapter's resolved inputs, not the raw options, to the operation.
         channels.PropertyChanged += Update(nameof(channels.SelectedTypedOptions), e =>
         {
            // Set the values of the channel property
            Operation.Channels = m_channelsAdapter.SelectedInputs;
         });
         m_method = new OptionsPropertyModel<string>
         {
            Id = nameof(Operation.Method),
            Name = nameof(Operation.Method),
            Description = "Select the thresholding method to apply.",
            GroupOptions = true,
            AvailableTypedOptions = MethodOptions,
            SelectedTypedOption = MethodOptions.FindMatchingOrFirst(Operation.Method)
         };
         // Unlike the other handlers, a method change also calls OperationChanged. The method
         // decides which models are visible and which selection ranges apply, so the whole panel
         // has to be refreshed.
         m_method.PropertyChanged += Update(nameof(m_method.SelectedTypedOption), e =>
         {
            Operation.Method = m_method.SelectedTypedOption.Value;
            OperationChanged(nameof(Operation.Method));
         });
         m_objectType = new OptionsPropertyModel<bool>
         {
            Id = nameof(Operation.BrightObjects),
            Name = "Object type",
            Description =
               "Select whether to threshold below or above.\nBright will segment all intensities above the threshold.\nDark will segment all intensities below the threshold.",
            AvailableTypedOptions = ObjectTypeOptions,
            SelectedTypedOption = ObjectTypeOptions.FindMatchingOrFirst(Operation.BrightObjects),
            IsVisible = HasObjectType()
         };
         // Besides storing the flag, this flips the highlight direction of the threshold and
         // percentile controls. It refers to m_threshold and m_quantile, which are created further
         // down. It only runs on later changes, once both exist.
         m_objectType.PropertyChanged += Update(nameof(m_objectType.SelectedTypedOption), e =>
         {
            // Set the values of the object type property
            Operation.BrightObjects = m_objectType.SelectedTypedOption.Value;
            m_threshold.SelectionRange = Operation.BrightObjects
               ? SelectionRange.Above
               : SelectionRange.Below;
            m_quantile.SelectionRange = Operation.BrightObjects
               ? SelectionRange.Above
               : SelectionRange.Below;
         });
         m_threshold = new IntensityPropertyModel
         {
            Id = nameof(Operation.Threshold),
            Name = "Threshold",
            Description = "The threshold for separating foreground and background.",
            Value = Operation.Threshold,
            SelectionRange = GetThresholdSelectionRange(),
            IsVisible = Operation.Method == "Simple"
         };
         // Lets the threshold be picked with the intensity tool over the selected channels.
         m_threshold.Tools = new IToolModel[]
         {
            new IntensityToolModel(Operation, m_threshold, m_channelsAdapter)
         };
         m_threshold.PropertyChanged += Update(nameof(m_threshold.Value), e =>
         {
            Operation.Threshold = m_threshold.Value;
         });
         // Connects the threshold model to the preview viewer and the panel layout, using the same
         // channel selection.
         m_thresholdAdapter = new IntensityAdapter(m_preview.ViewerContext, m_threshold, m_channelsAdapter, PropertyViewLayoutContainer);
         m_thresholdRange = new IntensityRangePropertyModel
         {
            Id = nameof(Operation.LowerThreshold),
            Name = "Threshold",
            Description = "This method uses two thresholds to define the range of intensities to segment.\nEverything outside of this range is neglected.",
            LowerValue = Operation.LowerThreshold,
            UpperValue = Operation.UpperThreshold,
            SelectionRange = GetThresholdRangeSelectionRange(),
            IsVisible = Operation.Method == "Range"
         };
         m_thresholdRange.Tools = new IToolModel[]
         {
            new IntensityToolModel(Operation, m_thresholdRange, m_channelsAdapter)
         };
         // Registered without a property name and dispatched on e.PropertyName, so each bound
         // updates only its own operation field. Other property changes fall through the switch
         // and do nothing.
         m_thresholdRange.PropertyChanged += Update(e =>
         {
            switch (e.PropertyName)
            {
               case nameof(m_thresholdRange.LowerValue):
                  Operation.LowerThreshold = m_thresholdRange.LowerValue; break;
               case nameof(m_thresholdRange.UpperValue):
                  Operation.UpperThreshold = m_thresholdRange.UpperValue; break;
            }
         });
         m_thresholdRangeAdapter = new IntensityAdapter(m_preview.ViewerContext, m_thresholdRange, m_channelsAdapter, PropertyViewLayoutContainer);
         // The percentile's highlight direction follows the object type, just as the simple
         // threshold's does.
         m_quantile = new PercentagePropertyModel()
         {
            Id = nameof(Operation.Quantile),
            Name = "Percentile",
            Description = "Select the percentile to determine the threshold.",
            PercentageValue = Operation.Quantile,
            SelectionRange = Operation.BrightObjects
               ? SelectionRange.Above
               : SelectionRange.Below,
            IsVisible = Operation.Method == "Quantile"
         };
         m_quantile.PropertyChanged += Update(nameof(m_quantile.PercentageValue), e =>
         {
            // Set the values of the quantile property
            Operation.Quantile = m_quantile.PercentageValue;
         });
         m_quantileRange = new PercentageRangePropertyModel
         {
            Id = nameof(Operation.LowerQuantile),
            Name = "Percentile",
            Description = "Select the percentiles to determine the thresholds.",
            PercentageLowerValue = Operation.LowerQuantile,
            PercentageUpperValue = Operation.UpperQuantile,
            IsVisible = Operation.Method == "QuantileRange"
         };
         // Same dispatch as for the intensity range: a change to the lower or upper percentile
         // writes only the matching operation field.
         m_quantileRange.PropertyChanged += Update(e =>
         {
            switch (e.PropertyName)
            {
               case nameof(m_quantileRange.PercentageLowerValue):
                  Operation.LowerQuantile = m_quantileRange.PercentageLowerValue; break;
               case nameof(m_quantileRange.PercentageUpperValue):
                  Operation.UpperQuantile = m_quantileRange.PercentageUpperValue; break;
            }
         });

         // The chosen list is stored in AvailableTypedOptions. OperationChanged reuses it there,
         // so the stored ThresholdType is matched against the same list.
         OptionItem<HistogramThresholdType>[] histogramThresholders = m_accessToZENParameters ? HistogramThresholdersZen : HistogramThresholders;
         m_thresholdType = new OptionsPropertyModel<HistogramThresholdType>
         {
            Id = nameof(Operation.ThresholdType),
            Name = "Thresholder",
            Description = GetThresholderDescriptions(m_accessToZENParameters),
            IsAdvanced = true,
            AvailableTypedOptions = histogramThresholders,
            SelectedTypedOption = histogramThresholders.FindMatchingOrFirst(Operation.ThresholdType),
            IsVisible = Operation.Method == "Auto"
         };
         m_thresholdType.PropertyChanged += Update(nameof(m_thresholdType.SelectedTypedOption), e =>
         {
            Operation.ThresholdType = m_thresholdType.SelectedTypedOption.Value;
         });

         // The model is given kernel size bounds of 1 and 255. Its value, KernelSizeInMicroMeters,
         // is copied to and from Operation.Diameter.
         m_diameter = new KernelPropertyModel()
         {
            Id = nameof(Operation.Diameter),
            Name = "Diameter",
            Description = "The size of the neighborhood for calculating the mean.",
            MinimumKernelSize = 1,
            MaximumKernelSize = 255,
            KernelSizeInMicroMeters = Operation.Diameter,
            IsVisible = HasDiameter()
         };
         m_diameter.Tools = new IToolModel[]
         {
            new KernelToolModel(m_diameter)
         };
         m_diameter.PropertyChanged += Update(nameof(m_diameter.KernelSizeInMicroMeters), e =>
         {
            Operation.Diameter = m_diameter.KernelSizeInMicroMeters;
         });

         // Shown only for MeanVarianceLocal. Its tool and adapter work with an intensity
         // difference on the chosen channels rather than an absolute level.
         m_localThreshold = new IntensityDifferencePropertyModel
         {
            Id = nameof(Operation.LocalThreshold),
            Name = "Local threshold",
            Description =
               "Selects a minimum intensity difference a pixel needs to have above/below the mean to be segmented.\nIt basically increases (bright objects) or decreases (dark objects) the mean by the intensity difference.",
            Value = Operation.LocalThreshold,
            IsVisible = Operation.Method == "MeanVarianceLocal"
         };
         m_localThreshold.Tools = new IToolModel[]
         {
            new IntensityDifferenceToolModel(Operation, m_localThreshold, m_channelsAdapter)
         };
         m_localThreshold.PropertyChanged += Update(nameof(m_localThreshold.Value), e =>
         {
            // Set the values of the local threshold property
            Operation.LocalThreshold = m_localThreshold.Value;
         });
         m_localThresholdAdapter = new IntensityDifferenceAdapter(m_preview.ViewerContext, m_localThreshold, m_channelsAdapter, PropertyViewLayoutContainer);
         // Shown together with the local threshold, only for MeanVarianceLocal.
         m_thinning = new PercentagePropertyModel()
         {
            Id = nameof(Operation.Thinning),
            Name = "Thinning",
            Description = "This parameter steers the thickness of the structures to be segmented.\nThe higher the parameter the thinner the structures.",
            PercentageValue = Operation.Thinning,
            IsVisible = Operation.Method == "MeanVarianceLocal"
         };
         m_thinning.PropertyChanged += Update(nameof(m_thinning.PercentageValue), e =>
         {
            Operation.Thinning = m_thinning.PercentageValue;
         });
         // Visible for Quantile, QuantileRange and Auto, as decided by HasPreparationRange.
         m_preparationRange = new OptionsPropertyModel<PreparationRange>
         {
            Id = nameof(Operation.PreparationRange),
            Name = "Range",
            Description = "Select the extent of the input data for the percentile evaluation.\nPlane: For each plane of the image set an individual threshold is calculated.\nTime point: For each time point of the the image set an individual threshold is calculated.\nImage set: Only one threshold is calculated for the whole image set.",
            IsAdvanced = true,
            AvailableTypedOptions = PreparationRangeExtensions.PreparationOptions,
            SelectedTypedOption = PreparationRangeExtensions.PreparationOptions.FindMatchingOrFirst(Operation.PreparationRange),
            IsVisible = HasPreparationRange()
         };
         m_preparationRange.PropertyChanged += Update(nameof(m_preparationRange.SelectedTypedOption), e =>
         {
            Operation.PreparationRange = m_preparationRange.SelectedTypedOption.Value;
         });

         // Has no visibility condition, so it appears under the advanced settings for every
         // method.
         m_binarize = new BooleanPropertyModel
         {
            Id = nameof(Operation.Binarize),
            Name = "Binarize",
            Description =
               "Whether to create a binary image, setting everything within the range to the pixel type's maximum (1.0 if float).",
            IsAdvanced = true,
            Value = Operation.Binarize
         };
         // Registered without a property name, so the value is copied back on any change the model
         // reports.
         m_binarize.PropertyChanged += Update(e =>
         {
            Operation.Binarize = m_binarize.Value;
         });


         // Every model is listed, hidden ones included; only each model's IsVisible decides what
         // the panel shows. The same array is handed to the tools adapter.
         Items = new PropertyModelBase[]
         {
            channels,
            m_method,
            m_objectType,
            m_threshold,
            m_thresholdRange,
            m_quantile,
            m_quantileRange,
            m_thresholdType,
            m_diameter,
            m_localThreshold,
            m_thinning,
            m_preparationRange,
            m_binarize
         };
         m_toolsAdapter.AddTools(Items);

         // Created last, from the finished diameter model, the operation and its primary input
         // port.
         m_kernelAdapter = new KernelAdapter(Operation, Operation.GetPrimaryInputPort(), new []{ m_diameter });
      }

      /// <summary>
      /// Static, so the text is available without an instance. The parameter decides whether the
      /// four extra descriptions are appended; they match the extra entries in
      /// HistogramThresholdersZen.
      /// </summary>
      public static string GetThresholderDescriptions(bool m_accessToZENParameters)
      {
         string value = "Select the method to automatically calculate the threshold.\n"
                        + "Otsu: Maximizing inter-class variance.\n"
                        + "Huang: Fuzzy thresholding using Shannon's entropy function.\n"
                        + "Li: Minimum Cross Entropy thresholding.\n"
                        + "Yen: 2-factor criterion-based automatic multilevel thresholding.";

         return m_accessToZENParameters ? value + "\n" 
            + "Maximum Peak: Intensity with highest value in the histogram.\n"
            + "Iso Data: Iterative mean of background and foreground mean intensity until stability.\n"
            + "Three Sigma: Mean intensity plus three time the standard deviation.\n"
            + "Triangle: The intensity farthest from the line connecting the maximum and minimum histogram values."
            : value;
      }

      /// <summary>
      /// Ignores propertyName and reassigns every model's value, selection range and visibility
      /// from the operation. The visible controls by method are: Simple shows the threshold, Range
      /// the range, Quantile the percentile, QuantileRange the percentile range, Auto the
      /// thresholder, MeanLocal the diameter, and MeanVarianceLocal the diameter, local threshold
      /// and thinning.
      /// </summary>
      protected override void OperationChanged(string propertyName)
      {
         m_channelsAdapter.SelectedInputs = Operation.Channels;
         m_method.SelectedTypedOption = MethodOptions.FindMatchingOrFirst(Operation.Method);
         m_objectType.SelectedTypedOption = ObjectTypeOptions.FindMatchingOrFirst(Operation.BrightObjects);
         m_objectType.IsVisible = HasObjectType();
         m_threshold.SelectionRange = GetThresholdSelectionRange();
         m_threshold.Value = Operation.Threshold;
         m_threshold.IsVisible = Operation.Method == "Simple";
         m_thresholdRange.LowerValue = Operation.LowerThreshold;
         m_thresholdRange.UpperValue = Operation.UpperThreshold;
         m_thresholdRange.SelectionRange = GetThresholdRangeSelectionRange();
         m_thresholdRange.IsVisible = Operation.Method == "Range";
         m_quantile.PercentageValue = Operation.Quantile;
         m_quantile.SelectionRange = Operation.BrightObjects
            ? SelectionRange.Above
            : SelectionRange.Below;
         m_quantile.IsVisible = Operation.Method == "Quantile";
         m_quantileRange.PercentageLowerValue = Operation.LowerQuantile;
         m_quantileRange.PercentageUpperValue = Operation.UpperQuantile;
         m_quantileRange.IsVisible = Operation.Method == "QuantileRange";
         // Matches against AvailableTypedOptions, the list picked at construction, so the extra
         // thresholders are found only when they were offered.
         m_thresholdType.SelectedTypedOption = m_thresholdType.AvailableTypedOptions.FindMatchingOrFirst(Operation.ThresholdType);
         m_thresholdType.IsVisible = Operation.Method == "Auto";
         m_diameter.KernelSizeInMicroMeters = Operation.Diameter;
         m_diameter.IsVisible = HasDiameter();
         m_localThreshold.Value = Operation.LocalThreshold;
         m_localThreshold.IsVisible = Operation.Method == "MeanVarianceLocal";
         m_thinning.PercentageValue = Operation.Thinning;
         m_thinning.IsVisible = Operation.Method == "MeanVarianceLocal";
         m_preparationRange.SelectedTypedOption = PreparationRangeExtensions.PreparationOptions.FindMatchingOrFirst(Operation.PreparationRange);
         m_preparationRange.IsVisible = HasPreparationRange();
         m_binarize.Value = Operation.Binarize;
      }
   }
}
