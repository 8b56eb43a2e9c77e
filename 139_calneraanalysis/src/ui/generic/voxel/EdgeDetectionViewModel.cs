/*
 * Builds the settings panel for an edge-detection operation: property models for channels, method,
 * diameter, threshold range and color-range handling are each seeded from the operation's current
 * values, and their PropertyChanged handlers write edits back to it. InitializeOperation sets
 * starting values derived from the input's pixel size and pixel type. OperationChanged copies
 * every operation value back into the models, so the diameter limit and the visibility of the
 * diameter and threshold controls follow the chosen method. Disposal releases the preview and the
 * adapters created here.
 */
namespace calnera.analysis.ui.generic.voxel
{
    internal class EdgeDetectionViewModel : calnera.analysis.ui.wpf.GenericViewModelBase<calnera.analysis.imageToImage.operations.EdgeDetectionImageToImageOperation>
    {
        /// <summary>
        /// Multiplied by the smallest pixel size in InitializeOperation, so the default diameter
        /// spans five of the finest pixels; a minimum pixel size of 0.2 gives a diameter of 1.0.
        /// </summary>
        private const int DefaultKernelSize = 5;

        /// <summary>
        /// Nullable, but the constructor assigns it before InitializeProperties runs, which is what
        /// the null-forgiving uses below rely on.
        /// </summary>
        private calnera.analysis.ui.preview.Preview? m_preview;
        private calnera.analysis.ui.wpf.adapters.ToolsAdapter m_toolsAdapter;
        private calnera.analysis.ui.wpf.adapters.InputAdapter m_channelsAdapter;
        private calnera.analysis.ui.wpf.OptionsPropertyModel<string> m_method;
        private calnera.analysis.ui.wpf.KernelPropertyModel m_diameter;
        private calnera.analysis.ui.wpf.adapters.KernelAdapter m_kernelAdapter;
        private calnera.analysis.ui.wpf.IntensityDifferenceRangePropertyModel m_thresholdRange;
        private calnera.analysis.ui.wpf.adapters.IntensityDifferenceAdapter m_thresholdRangeAdapter;
        private calnera.analysis.ui.wpf.BooleanPropertyModel m_maintainColorRange;

        /// <summary>
        /// The default lower threshold is 15% of the pixel type's full range, so Int8 gives 0.15 *
        /// 255 = 38.25. Float uses 0.15 as is, and a null extent or any other pixel type falls back
        /// to 1.0.
        /// </summary>
        private static double DefaultLowerThreshold(calnera.analysis.core.Extent? extent) => extent?.PixelType switch
        {
            calnera.ImageAbstraction.PixelType.Int8 => 0.15 * byte.MaxValue,
            calnera.ImageAbstraction.PixelType.Int16 => 0.15 * ushort.MaxValue,
            calnera.ImageAbstraction.PixelType.Int32 => 0.15 * uint.MaxValue,
            calnera.ImageAbstraction.PixelType.Float => 0.15,
            _ => 1.0
        };

        /// <summary>
        /// The default upper threshold is 30%, twice the lower one, so for each listed type the
        /// default lower bound stays below the upper; Int16 gives 0.3 * 65535 = 19660.5. In the
        /// fallback case both defaults are 1.0.
        /// </summary>
        private static double DefaultUpperThreshold(calnera.analysis.core.Extent? extent) => extent?.PixelType switch
        {
            calnera.ImageAbstraction.PixelType.Int8 => 0.3 * byte.MaxValue,
            calnera.ImageAbstraction.PixelType.Int16 => 0.3 * ushort.MaxValue,
            calnera.ImageAbstraction.PixelType.Int32 => 0.3 * uint.MaxValue,
            calnera.ImageAbstraction.PixelType.Float => 0.3,
            _ => 1.0
        };

        public override IPreviewViewModel PreviewModel => m_preview!;

        public override IToolsViewModel ToolModel => m_toolsAdapter;

        public EdgeDetectionViewModel(calnera.analysis.ui.Experiment experiment, calnera.analysis.imageToImage.operations.EdgeDetectionImageToImageOperation operation)
            : base(experiment, operation)
        {
            // Must be created before InitializeProperties, because the threshold adapter built
            // there reads this preview's ViewerContext.
            m_preview = new calnera.analysis.ui.preview.Preview(experiment, operation);
            m_toolsAdapter = new calnera.analysis.ui.wpf.adapters.ToolsAdapter();

            InitializeProperties();
        }

        protected override void DisposeManaged()
        {
            // The base is disposed first. The null-conditional calls tolerate fields that were
            // never assigned.
            base.DisposeManaged();
            m_preview?.Dispose();
            m_toolsAdapter?.Dispose();
            m_channelsAdapter?.Dispose();
            m_thresholdRangeAdapter?.Dispose();
            m_kernelAdapter?.Dispose();
        }

        public override void InitializeOperation()
        {
            calnera.analysis.ui.SettingsControlGeneralInitializations
                .ConnectInputPort(Operation.InputPorts[0], 1, 0);
            calnera.analysis.ui.SettingsControlGeneralInitializations
                .UpdateObjectColorSettings(Operation.Adapter, calnera.analysis.core.ColorMode.RANDOM);

            var extent = Operation.GetPrimaryInputPort().Extent;
            // Defaults are applied only when the primary input has an extent; otherwise the
            // operation keeps its current diameter and thresholds.
            if (extent != null)
            {
                // Same unit as KernelSizeInMicroMeters, which is seeded from and written back to
                // Operation.Diameter.
                Operation.Diameter = DefaultKernelSize * extent.PixelSize.Minimum;
                Operation.LowerThreshold = DefaultLowerThreshold(extent);
                Operation.UpperThreshold = DefaultUpperThreshold(extent);
            }
        }

        private void InitializeProperties()
        {
            var channels = new calnera.analysis.ui.wpf.MultipleOptionsPropertyModel<calnera.analysis.core.InputIdentifier>()
            {
                Id = "Channels",
                Name = "Channels",
                OptionType = "Channel",
                Description = "Select channels to which this filter should be applied.",
            };
            // The adapter starts from the operation's channels. The handler below writes back only
            // when SelectedTypedOptions changes.
            m_channelsAdapter = new calnera.analysis.ui.wpf.adapters.InputAdapter(Operation.GetPrimaryInputPort(), channels)
            {
                SelectedInputs = Operation.Channels
            };
            channels.PropertyChanged += Update(nameof(channels.SelectedTypedOptions), e =>
            {
                Operation.Channels = m_channelsAdapter.SelectedInputs;
            });

            m_method = new calnera.analysis.ui.wpf.OptionsPropertyModel<string>()
            {
                Id = "Method",
                Name = "Method",
                Description = "Select the thresholding method to apply.",
                AvailableTypedOptions = calnera.analysis.imageToImage.operations.EdgeDetectionImageToImageOperation.MethodOptions,
                SelectedTypedOption = calnera.analysis.utils.OptionItemExtensions.FindMatchingOrFirst(calnera.analysis.imageToImage.operations.EdgeDetectionImageToImageOperation.MethodOptions, Operation.Method)
            };
            // Reacts to any property change, not only the selection. After storing the method it
            // calls OperationChanged, so the diameter maximum and both visibility flags are
            // recomputed for the new method.
            m_method.PropertyChanged += Update(e =>
            {
                // FindMatchingOrFirst seeds a selection at construction and in OperationChanged,
                // which the null-forgiving access relies on.
                Operation.Method = m_method.SelectedTypedOption!.Value;
                OperationChanged(nameof(Operation.Method));
            });

            m_diameter = new calnera.analysis.ui.wpf.KernelPropertyModel()
            {
                Id = "Diameter",
                Name = "Diameter",
                Description = "The width of the edges to be preserved.\nDuring the execution a Gaussian smoothing kernel is created with a size matching the diameter.",
                MinimumKernelSize = 1,
                MaximumKernelSize = MaximumDiameter(),
                KernelSizeInMicroMeters = Operation.Diameter,
                IsVisible = HasDiameter(),
            };
            m_diameter.Tools = new calnera.analysis.ui.wpf.tools.IToolModel[]
            {
                new calnera.analysis.ui.wpf.tools.KernelToolModel(m_diameter)
            };
            // Only changes to the kernel size reach the operation; changes to visibility or limits
            // are ignored.
            m_diameter.PropertyChanged += Update(nameof(m_diameter.KernelSizeInMicroMeters), e =>
            {
                Operation.Diameter = m_diameter.KernelSizeInMicroMeters;
            });
            m_kernelAdapter = new calnera.analysis.ui.wpf.adapters.KernelAdapter(Operation, Operation.GetPrimaryInputPort(), m_diameter);

            // Visible only while the method is Canny, the method whose hysteresis this description
            // covers.
            m_thresholdRange = new calnera.analysis.ui.wpf.IntensityDifferenceRangePropertyModel()
            {
                Id = "LowerThreshold",
                Name = "Threshold",
                Description = "The algorithm calculates a probability map for pixels being an edge.\nThis map is thresholded first by the upper threshold to get pixels that definitely belong to the edge.\nStarting from these pixels all connected pixels that are above the lower threshold are collected.",
                LowerValue = Operation.LowerThreshold,
                UpperValue = Operation.UpperThreshold,
                IsVisible = Operation.Method == "Canny",
            };
            m_thresholdRange.Tools = new calnera.analysis.ui.wpf.tools.IToolModel[]
            {
                new calnera.analysis.ui.wpf.tools.IntensityDifferenceToolModel(Operation, m_thresholdRange, m_channelsAdapter)
            };
            // Routes each bound to its own operation field by property name. Other property
            // changes on the model write nothing.
            m_thresholdRange.PropertyChanged += Update(e =>
            {
                switch (e.PropertyName)
                {
                    case nameof(m_thresholdRange.LowerValue):
                        Operation.LowerThreshold = m_thresholdRange.LowerValue;
                        break;
                    case nameof(m_thresholdRange.UpperValue):
                        Operation.UpperThreshold = m_thresholdRange.UpperValue;
                        break;
                }
            });
            // Shares the channel adapter with the tool above and draws in the preview's viewer
            // context, which is why the preview must already exist.
            m_thresholdRangeAdapter = new calnera.analysis.ui.wpf.adapters.IntensityDifferenceAdapter(m_preview!.ViewerContext, m_thresholdRange, m_channelsAdapter, PropertyViewLayoutContainer);

            m_maintainColorRange = new calnera.analysis.ui.wpf.BooleanPropertyModel()
            {
                Id = "MaintainColorRange",
                Name = "Maintain original color range",
                Description = "The output of this operation will use the complete intensity range and might thus be unrelated to the color range.\nThis parameter selects whether or not this operation adapts the color range to meet the output.",
                IsAdvanced = true,
                Value = Operation.MaintainColorRange
            };
            // Writes back on any property change of the model.
            m_maintainColorRange.PropertyChanged += Update(e =>
            {
                Operation.MaintainColorRange = m_maintainColorRange.Value;
            });

            // Every Tools array is assigned before this point, so AddTools below receives the
            // tools of all five models.
            Items =
            [
                channels,
                m_method,
                m_diameter,
                m_thresholdRange,
                m_maintainColorRange,
            ];
            m_toolsAdapter.AddTools(Items);
        }

        /// <summary>
        /// Pulls every value from the operation into the models. The method handler calls this as
        /// well, so it runs after user edits as well as after outside changes.
        /// </summary>
        protected override void OperationChanged(string? propertyName)
        {
            m_channelsAdapter.SelectedInputs = Operation.Channels;
            m_method.SelectedTypedOption = calnera.analysis.utils.OptionItemExtensions.FindMatchingOrFirst(calnera.analysis.imageToImage.operations.EdgeDetectionImageToImageOperation.MethodOptions, Operation.Method);
            // The maximum is refreshed before the kernel size is assigned, so the new size is set
            // against the limit for the current method.
            m_diameter.MaximumKernelSize = MaximumDiameter();
            m_diameter.KernelSizeInMicroMeters = Operation.Diameter;
            m_diameter.IsVisible = HasDiameter();
            m_thresholdRange.LowerValue = Operation.LowerThreshold;
            m_thresholdRange.UpperValue = Operation.UpperThreshold;
            m_thresholdRange.IsVisible = Operation.Method == "Canny";
            m_maintainColorRange.Value = Operation.MaintainColorRange;
        }

        /// <summary>
        /// The limit switches from 511 to 255 when the method is GradientMagnitude; methods where
        /// the diameter is hidden still get 511.
        /// </summary>
        private int MaximumDiameter() => Operation.Method == "GradientMagnitude" ? 0xFF : 0x1FF;

        /// <summary>
        /// The diameter control is shown for Canny and GradientMagnitude and hidden for every other
        /// method string.
        /// </summary>
        private bool HasDiameter() => Operation.Method switch
        {
            "Canny" or "GradientMagnitude" => true,
            _ => false
        };
    }
}
