/*
 * Connects a normalization operation to a settings panel, with one property model per operation
 * parameter. Each model gets a PropertyChanged handler that copies the edited value back into the
 * operation. InitializeProperties builds the models from the operation's current values, and it
 * needs m_preview and m_toolsAdapter to exist first. Picking a method writes Operation.Method and
 * then calls OperationChanged, which reloads every model from the operation and recomputes
 * visibility and diameter limits for that method. InitializeOperation sets starting diameter, mean
 * and difference from the primary input's extent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using calnera.ImageAbstraction;

// using calnera.analysis.core.interfaces; (no such namespace; nothing of it is used here)
using calnera.analysis.core;
using calnera.analysis.imageProcessing.operations;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.imageToImage.operations;
using calnera.analysis.ui.preview;
using calnera.analysis.ui.wpf;
using calnera.analysis.ui.wpf.adapters;
using calnera.analysis.ui.wpf.tools;
using calnera.analysis.utils;

namespace calnera.analysis.ui.generic.voxel
{
   /// <summary>
   /// View model for NormalizationImageToImageOperation; the string in Operation.Method decides
   /// which parameter models are visible and what diameter range applies.
   /// </summary>
   class NormalizationViewModel : GenericViewModelBase<NormalizationImageToImageOperation>
   {
      /// <summary>
      /// Multiplied by the smallest pixel size in InitializeOperation, so the starting diameter
      /// spans five of the finest pixels.
      /// </summary>
      public const int DefaultKernelSize = 5;

      #region Fields and Properties
      Preview m_preview;
      ToolsAdapter m_toolsAdapter;

      /// <summary>
      /// Parameter models and their adapters; all are assigned in InitializeProperties and kept in
      /// sync with the operation by OperationChanged.
      /// </summary>
      InputAdapter m_channelsAdapter;
      OptionsPropertyModel<string> m_method;
      KernelPropertyModel m_diameter;
      KernelAdapter m_kernelAdapter;
      PercentagePropertyModel m_contrast;
      PercentagePropertyModel m_sharpness;
      IntegerPropertyModel m_numberOfVariances;
      PercentageRangePropertyModel m_quantileRange;

      /// <summary>
      /// Mean and difference are shown only for the "Sigmoid" method; their adapters link them to
      /// the preview viewer and the selected channels.
      /// </summary>
      IntensityPropertyModel m_mean;
      IntensityAdapter m_meanAdapter;
      IntensityDifferencePropertyModel m_difference;
      IntensityDifferenceAdapter m_differenceAdapter;

      /// <summary>
      /// Shown for all methods that HasPreparationRange accepts; outlier option only for
      /// "MeanVariance" and "PercentileBased".
      /// </summary>
      OptionsPropertyModel<PreparationRange> m_preparationRange;
      BooleanPropertyModel m_maintainOutliers;
      BooleanPropertyModel m_maintainColorRange;

      /// <summary>
      /// Returns two thirds of the pixel type's full scale: UInt8 gives 255 * 2 / 3 = 170, UInt16
      /// gives 43690, Float gives 2/3, and any other pixel type falls through to 1.0.
      /// </summary>
      public double DefaultMean(Extent extent)
      {
         switch (extent.PixelType)
         {
            case PixelType.UInt8:
               return (double)byte.MaxValue * 2.0 / 3.0;
            case PixelType.UInt16:
               return (double)ushort.MaxValue * 2.0 / 3.0;
            case PixelType.UInt32:
               return (double)uint.MaxValue * 2.0 / 3.0;
            case PixelType.Float:
               return 2.0 / 3.0;
         }

         return 1.0;
      }

      /// <summary>
      /// Returns one tenth of the pixel type's full scale: UInt8 gives 25.5, UInt16 gives 6553.5,
      /// Float gives 0.1, other types 1.0. With the default mean, a UInt8 image starts with a range
      /// of interest of 170 ± 25.5, that is 144.5 to 195.5.
      /// </summary>
      public double DefaultDifference(Extent extent)
      {
         switch (extent.PixelType)
         {
            case PixelType.UInt8:
               return byte.MaxValue * 0.1;
            case PixelType.UInt16:
               return ushort.MaxValue * 0.1;
            case PixelType.UInt32:
               return uint.MaxValue * 0.1;
            case PixelType.Float:
               return 0.1;
         }

         return 1.0;
      }
      #endregion
      #region IViewModel
      public override IPreviewViewModel PreviewModel => m_preview;
      public override IToolsViewModel ToolModel => m_toolsAdapter;
      #endregion

      /// <summary>
      /// Only the two neighborhood-based methods use a diameter; for "Sigmoid", "MeanVariance" and
      /// the rest the diameter model is hidden.
      /// </summary>
      private bool HasDiameter()
      {
         switch (Operation.Method)
         {
            case "AdaptiveHistogram":
            case "Advanced":
               return true;
            default:
               return false;
         }
      }

      /// <summary>
      /// Lower bound for the kernel size: 2 for "AdaptiveHistogram", 1 for every other method.
      /// </summary>
      private int MinimumDiameter()
      {
         switch (Operation.Method)
         {
            case "AdaptiveHistogram":
               return 2;
            default:
               return 1;
         }
      }

      /// <summary>
      /// Upper bound for the kernel size: 255 for "AdaptiveHistogram", 160 for "Advanced", 256
      /// otherwise; the two are combined with HasDiameter in InitializeProperties and
      /// OperationChanged.
      /// </summary>
      private int MaximumDiameter()
      {
         switch (Operation.Method)
         {
            case "AdaptiveHistogram":
               return 255;
            case "Advanced":
               return 160;
            default:
               return 256;
         }
      }

      /// <summary>
      /// Every listed method except "Sigmoid" gets the preparation range option, and any method
      /// name not listed here hides it.
      /// </summary>
      private bool HasPreparationRange()
      {
         switch (Operation.Method)
         {
            case "AdaptiveHistogram":
            case "Advanced":
            case "MeanVariance":
            case "PercentileBased":
            case "Simple":
               return true;
            default:
               return false;
         }
      }

      private bool HasMaintainOutliers()
      {
         switch (Operation.Method)
         {
            case "MeanVariance":
            case "PercentileBased":
               return true;
            default:
               return false;
         }
      }

      /// <summary>
      /// The preview and tools adapter are created before InitializeProperties because the
      /// intensity adapters read m_preview.ViewerContext and all models are passed to
      /// m_toolsAdapter.
      /// </summary>
      public NormalizationViewModel(Experiment experiment, NormalizationImageToImageOperation operation)
          : base(experiment, operation)
      {
         m_preview = new Preview(experiment, operation);
         m_toolsAdapter = new ToolsAdapter();

         InitializeProperties();
      }

      /// <summary>
      /// Releases base resources first, then the preview, tools and adapters; the null-conditional
      /// calls tolerate fields that were never assigned.
      /// </summary>
      protected override void DisposeManaged()
      {
         base.DisposeManaged();

         m_preview?.Dispose();
         m_toolsAdapter?.Dispose();

         m_channelsAdapter?.Dispose();
         m_meanAdapter?.Dispose();
         m_differenceAdapter?.Dispose();

         m_kernelAdapter?.Dispose();
      }

      /// <summary>
      /// Connects the first input port, then seeds size- and type-dependent defaults from the
      /// primary port's extent.
      /// </summary>
      public override void InitializeOperation()
      {
         SettingsControlGeneralInitializations.ConnectInputPort(Operation.InputPorts[0], 1, 0);

         Extent extent = Operation.GetPrimaryInputPort().Extent;
         // Without an extent there is no pixel size or pixel type, so diameter, mean and
         // difference keep their previous values.
         if (extent != null)
         {
            // Example: with a smallest pixel size of 0.4, the diameter becomes 5 * 0.4 = 2.0 in
            // the same unit as PixelSize.
            Operation.Diameter = DefaultKernelSize * extent.PixelSize.Minimum;
            Operation.Mean = DefaultMean(extent);
            Operation.Difference = DefaultDifference(extent);
         }
      }

      /// <summary>
      /// Builds every parameter model from the operation's current values and attaches a handler
      /// that copies edits back. The channels adapter is created before the mean and difference
      /// tools and adapters because they take it as an argument.
      /// </summary>
      private void InitializeProperties()
      {
         var channels = new MultipleOptionsPropertyModel<InputIdentifier>()
         {
            Id = "Channels",
            Name = "Channels",
            OptionType = "Channel",
            Description = "Select channels to which this filter should be applied."
         };
         // The adapter starts from the operation's channel selection; the handler below copies the
         // user's selection back into Operation.Channels.
         m_channelsAdapter = new InputAdapter(Operation.GetPrimaryInputPort(), channels) { SelectedInputs = Operation.Channels };
         channels.PropertyChanged += Update("SelectedTypedOptions", e =>
         {
            Operation.Channels = m_channelsAdapter.SelectedInputs;
         });

         m_method = new OptionsPropertyModel<string>()
         {
            Id = "Method",
            Name = "Method",
            Description = "Select the thresholding method to apply.",
            GroupOptions = true,
            AvailableTypedOptions = NormalizationImageToImageOperation.MethodOptions,
            SelectedTypedOption = NormalizationImageToImageOperation.MethodOptions.FindMatchingOrFirst(Operation.Method),
         };
         // Unlike the handlers given a property name, this one is registered without one. After
         // storing the chosen method it calls OperationChanged so visibility and diameter bounds
         // follow the new method at once.
         m_method.PropertyChanged += Update(e =>
         {
            Operation.Method = m_method.SelectedTypedOption.Value;
            OperationChanged("Method");
         });

         m_diameter = new KernelPropertyModel()
         {
            Id = "Diameter",
            Name = "Diameter",
            Description = "The size of the neighborhood for calculating the mean.",
            MinimumKernelSize = MinimumDiameter(),
            MaximumKernelSize = MaximumDiameter(),
            KernelSizeInMicroMeters = Operation.Diameter,
            IsVisible = HasDiameter()
         };
         // The kernel tool works on m_diameter itself, so sizes it sets go through the handler
         // below into Operation.Diameter.
         m_diameter.Tools = new IToolModel[] { new KernelToolModel(m_diameter) };
         m_diameter.PropertyChanged += Update("KernelSizeInMicroMeters", e =>
         {
            Operation.Diameter = m_diameter.KernelSizeInMicroMeters;
         });

         m_contrast = new PercentagePropertyModel()
         {
            Id = "Contrast",
            Name = "Contrast",
            Description = "Steers the remaining contrast in the image.\n" +
                          "0 % means everything except for edges and outlines will have the same intensity.\n" +
                          "100 % means there will be no changes in the contrast of the image data at all.",
            IsAdvanced = true,
            PercentageValue = Operation.Contrast,
            IsVisible = Operation.Method == "AdaptiveHistogram"
         };
         m_contrast.PropertyChanged += Update("PercentageValue", e =>
         {
            Operation.Contrast = m_contrast.PercentageValue;
         });

         m_sharpness = new PercentagePropertyModel()
         {
            Id = "Sharpness",
            Name = "Sharpness",
            Description = "Increases edges in the image.\n" +
                          "Higher values mean edges will be more prominently shown in the image.\n" +
                          "0 % means there will be no changes regarding edges in the image data at all.",
            IsAdvanced = true,
            PercentageValue = Operation.Sharpness,
            IsVisible = Operation.Method == "AdaptiveHistogram"
         };
         m_sharpness.PropertyChanged += Update("PercentageValue", e =>
         {
            Operation.Sharpness = m_sharpness.PercentageValue;
         });

         m_numberOfVariances = new IntegerPropertyModel()
         {
            Id = "NumberOfVariancesToMaintain",
            Name = "# Std Dev",
            Description = "Steers the number of standard deviations to maintain during the normalization.",
            Minimum = 1,
            IsAdvanced = true,
            Value = Operation.NumberOfVariancesToMaintain,
            IsVisible = Operation.Method == "MeanVariance"
         };
         m_numberOfVariances.PropertyChanged += Update("Value", e =>
         {
            Operation.NumberOfVariancesToMaintain = m_numberOfVariances.Value;
         });

         m_quantileRange = new PercentageRangePropertyModel()
         {
            Id = "UpperQuantile",
            Name = "Percentile",
            Description = "Select the percentiles to determine the intensity range to be stretched" +
                          " to the whole intensity range.",
            PercentageLowerValue = Operation.LowerQuantile,
            PercentageUpperValue = Operation.UpperQuantile,
            IsVisible = Operation.Method == "PercentileBased"
         };
         // One model carries both percentile bounds, so the handler checks e.PropertyName and
         // writes only the bound that changed.
         m_quantileRange.PropertyChanged += Update(e =>
         {
            switch (e.PropertyName)
            {
               case nameof(PercentageRangePropertyModel.PercentageLowerValue):
                  Operation.LowerQuantile = m_quantileRange.PercentageLowerValue;
                  break;
               case nameof(PercentageRangePropertyModel.PercentageUpperValue):
                  Operation.UpperQuantile = m_quantileRange.PercentageUpperValue;
                  break;
            }
         });

         m_mean = new IntensityPropertyModel()
         {
            Id = "Mean",
            Name = "Object mean",
            Description = "The intensity of interest around which to stretch the intensity range.",
            Value = Operation.Mean,
            IsVisible = Operation.Method == "Sigmoid"
         };
         // The intensity tool reads the operation and the channel selection, so it must be built
         // after m_channelsAdapter.
         m_mean.Tools = new IToolModel[] { new IntensityToolModel(Operation, m_mean, m_channelsAdapter) };
         m_mean.PropertyChanged += Update("Value", e =>
         {
            Operation.Mean = m_mean.Value;
         });
         // Ties the mean model to the preview viewer for the channels currently selected.
         m_meanAdapter = new IntensityAdapter(m_preview.ViewerContext, m_mean, m_channelsAdapter, PropertyViewLayoutContainer);

         m_difference = new IntensityDifferencePropertyModel()
         {
            Id = "Difference",
            Name = "Difference",
            Description = "The size of the range of interest to stretch.\n" +
                          "The range of interest is defined as mean +/- difference.",
            Value = Operation.Difference,
            IsVisible = Operation.Method == "Sigmoid"
         };
         m_difference.Tools = new IToolModel[] { new IntensityDifferenceToolModel(Operation, m_difference, m_channelsAdapter) };
         m_difference.PropertyChanged += Update("Value", e =>
         {
            Operation.Difference = m_difference.Value;
         });
         // Ties the difference model to the preview viewer in the same way as the mean adapter
         // above.
         m_differenceAdapter = new IntensityDifferenceAdapter(m_preview.ViewerContext, m_difference, m_channelsAdapter, PropertyViewLayoutContainer);

         m_preparationRange = new OptionsPropertyModel<PreparationRange>()
         {
            Id = "PreparationRange",
            Name = "Range",
            Description = "Select the extent of the input data for the percentile evaluation.\n" +
                          "Plane: For each plane of the image set an individual threshold is calculated.\n" +
                          "Time point: For each time point of the the image set an individual threshold is calculated.\n" +
                          "Image set: Only one threshold is calculated for the whole image set.",
            IsAdvanced = true,
            AvailableTypedOptions = PreparationRangeExtensions.PreparationOptions,
            SelectedTypedOption = PreparationRangeExtensions.PreparationOptions.FindMatchingOrFirst(Operation.PreparationRange),
            IsVisible = HasPreparationRange()
         };
         m_preparationRange.PropertyChanged += Update("SelectedTypedOption", e =>
         {
            Operation.PreparationRange = m_preparationRange.SelectedTypedOption.Value;
         });

         m_maintainOutliers = new BooleanPropertyModel()
         {
            Id = "MaintainOutliers",
            Name = "Maintain outliers",
            Description = "Check this option to reserve the first 5 % of the intensity range" +
                          " for outliers below the lower threshold" +
                          " and the last 5 % for outliers above the upper threshold.",
            IsAdvanced = true,
            IsVisible = HasMaintainOutliers(),
            Value = Operation.MaintainOutliers
         };
         m_maintainOutliers.PropertyChanged += Update("Value", e =>
         {
            Operation.MaintainOutliers = m_maintainOutliers.Value;
         });

         m_maintainColorRange = new BooleanPropertyModel()
         {
            Id = "MaintainColorRange",
            Name = "Maintain original color range",
            Description = "The output of this operation will use the complete intensity range and might" +
                          " thus be unrelated to the color range.\n" +
                          "This parameter selects whether or not this operation adapts the color range to meet the output.",
            IsAdvanced = true,
            Value = Operation.MaintainColorRange
         };
         m_maintainColorRange.PropertyChanged += Update("Value", e =>
         {
            Operation.MaintainColorRange = m_maintainColorRange.Value;
         });

         // All twelve models go into Items in this order and are then handed to the tools adapter.
         Items = new List<PropertyModelBase>() { channels, m_method, m_diameter, m_contrast, m_sharpness, m_numberOfVariances, m_quantileRange, m_mean, m_difference, m_preparationRange, m_maintainOutliers, m_maintainColorRange };
         m_toolsAdapter.AddTools(Items);

         // Built last, once m_diameter exists, to link the kernel model with the operation and its
         // primary input port.
         m_kernelAdapter = new KernelAdapter(Operation, Operation.GetPrimaryInputPort(), m_diameter);
      }

      /// <summary>
      /// Copies every operation value back into its model and recomputes visibility from
      /// Operation.Method. Any handler fired by these assignments writes back the value just read
      /// from the operation.
      /// </summary>
      protected override void OperationChanged(string propertyName)
      {
         m_channelsAdapter.SelectedInputs = Operation.Channels;
         m_method.SelectedTypedOption = NormalizationImageToImageOperation.MethodOptions.FindMatchingOrFirst(Operation.Method);
         // The bounds are set before the size so the size is applied against the current method's
         // limits.
         m_diameter.MinimumKernelSize = MinimumDiameter();
         m_diameter.MaximumKernelSize = MaximumDiameter();
         m_diameter.KernelSizeInMicroMeters = Operation.Diameter;
         m_diameter.IsVisible = HasDiameter();
         m_contrast.PercentageValue = Operation.Contrast;
         m_contrast.IsVisible = Operation.Method == "AdaptiveHistogram";
         m_sharpness.PercentageValue = Operation.Sharpness;
         m_sharpness.IsVisible = Operation.Method == "AdaptiveHistogram";
         m_numberOfVariances.Value = Operation.NumberOfVariancesToMaintain;
         m_numberOfVariances.IsVisible = Operation.Method == "MeanVariance";
         m_quantileRange.PercentageLowerValue = Operation.LowerQuantile;
         m_quantileRange.PercentageUpperValue = Operation.UpperQuantile;
         m_quantileRange.IsVisible = Operation.Method == "PercentileBased";
         m_mean.Value = Operation.Mean;
         m_mean.IsVisible = Operation.Method == "Sigmoid";
         m_difference.Value = Operation.Difference;
         m_difference.IsVisible = Operation.Method == "Sigmoid";
         m_preparationRange.SelectedTypedOption = PreparationRangeExtensions.PreparationOptions.FindMatchingOrFirst(Operation.PreparationRange);
         m_preparationRange.IsVisible = HasPreparationRange();
         // Visibility comes first here, unlike the other models; both values still come straight
         // from the operation.
         m_maintainOutliers.IsVisible = HasMaintainOutliers();
         m_maintainOutliers.Value = Operation.MaintainOutliers;
         m_maintainColorRange.Value = Operation.MaintainColorRange;
      }
   }
}
