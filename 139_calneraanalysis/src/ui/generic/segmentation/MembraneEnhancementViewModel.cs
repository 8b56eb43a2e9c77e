/*
 * Exposes the parameters of a membrane enhancement operation as property models: channels, two
 * kernel sizes given in micrometers, and the color-range flag. Changes flow from each model into
 * the operation via Update handlers, and OperationChanged reads every operation value back into
 * the models. The two kernel models also carry kernel tools, which are registered with a tools
 * adapter exposed through ToolModel. A KernelAdapter ties both kernels to the operation and its
 * primary input port. InitializeOperation seeds the kernel sizes from the input's pixel size, so
 * the defaults are counted in pixels rather than fixed micrometers.
 */
using calnera.analysis.core;
using calnera.analysis.imageToImage.operations;
using calnera.analysis.preview;
using calnera.analysis.ui.preview;
using calnera.analysis.ui.wpf;
using calnera.analysis.ui.wpf.adapters;
using calnera.analysis.ui.wpf.tools;

namespace calnera.analysis.ui.generic.segmentation
{
    internal class MembraneEnhancementViewModel : GenericViewModelBase<MembraneEnhancementOperation>
    {
        /// <summary>
        /// Default kernel sizes in pixels, converted to micrometers in InitializeOperation; being
        /// static and writable, a change here affects every later call of that method on any
        /// instance.
        /// </summary>
        public static int DefaultMembraneWidthKernelSize = 3;
        public static int DefaultMaxGapSizeKernelSize = 5;

        private Preview m_preview;
        private ToolsAdapter m_toolsAdapter;

        private InputAdapter? m_channelsAdapter;
        private KernelPropertyModel m_membraneWidth;
        private KernelPropertyModel m_maxGapSize;
        private KernelAdapter? m_kernelAdapter;
        private BooleanPropertyModel m_maintainColorRangeProperty;

        public override IPreviewViewModel? PreviewModel => m_preview;

        public override IToolsViewModel? ToolModel => m_toolsAdapter;

        public MembraneEnhancementViewModel(Experiment experiment, MembraneEnhancementOperation operation)
            : base(experiment, operation)
        {
            m_preview = new Preview(experiment, operation);
            // Must exist before InitializeProperties runs, because that method hands the property
            // models to it.
            m_toolsAdapter = new ToolsAdapter();
            InitializeProperties();
        }

        protected override void DisposeManaged()
        {
            base.DisposeManaged();
            m_preview?.Dispose();
            m_toolsAdapter?.Dispose();
            m_channelsAdapter?.Dispose();
            m_kernelAdapter?.Dispose();
        }

        public override void InitializeOperation()
        {
            SettingsControlGeneralInitializations.ConnectInputPort(Operation.InputPorts[0], 1, 0);

            // Without an extent the pixel size is unknown, so the operation keeps whatever widths
            // it already had.
            Extent? extent = Operation.GetPrimaryInputPort().Extent;
            if (extent != null)
            {
                // The smallest pixel dimension is used. Example: a pixel size whose minimum is 0.2
                // µm gives a membrane width of 3 × 0.2 = 0.6 µm and a max gap of 5 × 0.2 = 1.0 µm.
                double micronsPerPixel = extent.PixelSize.Minimum;
                Operation.MembraneWidth = DefaultMembraneWidthKernelSize * micronsPerPixel;
                Operation.MaxGapSize = DefaultMaxGapSizeKernelSize * micronsPerPixel;
            }
        }

        private void InitializeProperties()
        {
            var channels = new MultipleOptionsPropertyModel<InputIdentifier>
            {
                Id = "Channels",
                Name = "Channels",
                OptionType = "Channel",
                Description = "Select channels to which this filter should be applied."
            };
            m_channelsAdapter = new InputAdapter(Operation.GetPrimaryInputPort(), channels)
            { SelectedInputs = Operation.Channels };
            channels.PropertyChanged += Update<MultipleOptionsPropertyModel<InputIdentifier>>(nameof(MultipleOptionsPropertyModel<InputIdentifier>.SelectedTypedOptions),
                e =>
                {
                    Operation.Channels = m_channelsAdapter.SelectedInputs;
                });

            // Bounds are given in kernel units, from 1 to the operation's MaxKernelSize, while the
            // value exchanged with the operation is KernelSizeInMicroMeters.
            m_membraneWidth = new KernelPropertyModel
            {
                Id = "MembraneWidth",
                Name = "Membrane width",
                Description = "Select the width of the membranes to be enhanced.\nIt represents the distance around a pixel to extract its probability for being a membrane.",
                MinimumKernelSize = 1,
                MaximumKernelSize = MembraneEnhancementOperation.MaxKernelSize,
                KernelSizeInMicroMeters = Operation.MembraneWidth,
                AccessibleRangePercentage = 0.95,
            };
            // Each kernel model carries a tool bound to that same model; Items, which includes
            // these models, is handed to the tools adapter at the end.
            m_membraneWidth.Tools = [new KernelToolModel(m_membraneWidth)];
            // Only the KernelSizeInMicroMeters property name is passed to Update with this action,
            // so the operation receives the size in micrometers.
            m_membraneWidth.PropertyChanged += Update<KernelPropertyModel>(nameof(KernelPropertyModel.KernelSizeInMicroMeters), e =>
            {
                Operation.MembraneWidth = m_membraneWidth.KernelSizeInMicroMeters;
            });

            m_maxGapSize = new KernelPropertyModel
            {
                Id = "MaxGapSize",
                Name = "Max gap size",
                Description = "Adjust the size between gaps to be closed.\nIt represents the maximum distance a pixel can vote its probability for being a membrane.",
                MinimumKernelSize = 1,
                MaximumKernelSize = MembraneEnhancementOperation.MaxKernelSize,
                KernelSizeInMicroMeters = Operation.MaxGapSize,
                AccessibleRangePercentage = 0.95,
            };
            m_maxGapSize.Tools = [new KernelToolModel(m_maxGapSize)];
            m_maxGapSize.PropertyChanged += Update<KernelPropertyModel>(nameof(KernelPropertyModel.KernelSizeInMicroMeters), e =>
            {
                Operation.MaxGapSize = m_maxGapSize.KernelSizeInMicroMeters;
            });

            m_maintainColorRangeProperty = new BooleanPropertyModel
            {
                Id = "MaintainColorRange",
                Name = "Maintain original color range",
                Description = "The output of this operation will use the complete intensity range and might thus be unrelated to the color range.\nThis parameter selects whether or not this operation adapts the color range to meet the output.",
                IsAdvanced = true,
                Value = Operation.MaintainColorRange
            };
            m_maintainColorRangeProperty.PropertyChanged += Update(e =>
            {
                Operation.MaintainColorRange = m_maintainColorRangeProperty.Value;
            });

            Items = [
                channels,
                m_membraneWidth,
                m_maxGapSize,
                m_maintainColorRangeProperty
                ];

            // Runs only after Items is assigned, since it is given the full list of property
            // models.
            m_toolsAdapter.AddTools(Items);
            // Created last, once both kernel models exist; it receives the operation, its primary
            // input port and both models.
            m_kernelAdapter = new KernelAdapter(Operation, Operation.GetPrimaryInputPort(), m_membraneWidth, m_maxGapSize);
        }

        protected override void OperationChanged(string propertyName)
        {
            // Every value is copied back from the operation whatever propertyName reports,
            // including both kernel sizes in micrometers.
            m_channelsAdapter.SelectedInputs = Operation.Channels;
            m_membraneWidth.KernelSizeInMicroMeters = Operation.MembraneWidth;
            m_maxGapSize.KernelSizeInMicroMeters = Operation.MaxGapSize;
            m_maintainColorRangeProperty.Value = Operation.MaintainColorRange;
        }
    }
}
