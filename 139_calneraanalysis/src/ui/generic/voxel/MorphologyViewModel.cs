/*
 * Builds the settings page for a morphology image operation: channels, method, radius and shape.
 * Each setting is a property model seeded from the operation's current value. Its PropertyChanged
 * handler, wrapped by Update, writes edits back to the operation. OperationChanged runs the other
 * way and copies the operation's values back into the models. Preview and tool panels are exposed
 * through PreviewModel and ToolModel.
 */
using calnera.analysis.core;
using calnera.analysis.ui.preview;
using calnera.analysis.ui.wpf;
using calnera.analysis.ui.wpf.adapters;
using calnera.analysis.ui.wpf.tools;
using calnera.analysis.utils;

namespace calnera.analysis.ui.generic.voxel
{
    internal class MorphologyViewModel : GenericViewModelBase<analysis.imageToImage.operations.MorphologyOperation>
    {
        /// <summary>
        /// Display names paired with filter values; the array order is the order the method choices
        /// appear in the list.
        /// </summary>
        static readonly OptionItem<processing.settings.MorphologyFilter>[] MethodOptions =
        [
            new () { Name = "Erosion", Value = processing.settings.MorphologyFilter.Erosion },
            new () { Name = "Dilation", Value = processing.settings.MorphologyFilter.Dilation },
            new () { Name = "Opening", Value = processing.settings.MorphologyFilter.Opening },
            new () { Name = "Closing", Value = processing.settings.MorphologyFilter.Closing },
            new () { Name = "Preserve bright objects", Value = processing.settings.MorphologyFilter.PreserveBright },
            new () { Name = "Preserve dark objects", Value = processing.settings.MorphologyFilter.PreserveDark },
            new () { Name = "Preserve dark and bright objects", Value = processing.settings.MorphologyFilter.PreserveDarkAndBright },
            new () { Name = "Beucher gradient", Value = processing.settings.MorphologyFilter.BeucherGradient }
        ];

        public static readonly OptionItem<processing.settings.StructuringElement>[] ShapeOptions =
        [
            new () { Name = "Sphere", Value = processing.settings.StructuringElement.Sphere },
            new () { Name = "Box", Value = processing.settings.StructuringElement.Box }
        ];

        /// <summary>
        /// Default radius in pixels; InitializeOperation multiplies it by the input's pixel size
        /// before storing it as Operation.Radius.
        /// </summary>
        public const int DefaultDistance = 4;

        Preview m_preview;
        ToolsAdapter m_toolsAdapter;
        InputAdapter m_channelsAdapter;
        OptionsPropertyModel<processing.settings.MorphologyFilter> m_method;
        KernelPropertyModel m_radius;
        KernelAdapter m_kernelAdapter;
        OptionsPropertyModel<processing.settings.StructuringElement> m_shape;

        public override IPreviewViewModel PreviewModel => m_preview;

        public override IToolsViewModel ToolModel => m_toolsAdapter;

        public MorphologyViewModel(Experiment experiment, analysis.imageToImage.operations.MorphologyOperation operation) : base(experiment, operation)
        {
            m_preview = new Preview(experiment, operation);
            m_toolsAdapter = new ToolsAdapter();

            // This must run after m_toolsAdapter is created, because InitializeProperties
            // registers every item with it through AddTools.
            InitializeProperties();
        }

        /// <summary>
        /// The null-conditional calls cover adapters that are not yet assigned if
        /// InitializeProperties throws partway through construction.
        /// </summary>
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

            // Without an input extent there is no pixel size to scale by, so Operation.Radius
            // stays unchanged.
            var extent = Operation.GetPrimaryInputPort().Extent;
            if (extent != null)
            {
                // The smallest pixel-size component converts DefaultDistance from pixels. For
                // example, with a minimum pixel size of 0.5, the radius becomes 4 × 0.5 = 2.0.
                double micrometerScaling = extent.PixelSize.Minimum;
                Operation.Radius = DefaultDistance * micrometerScaling;
            }
        }

        void InitializeProperties()
        {
            var channels = new MultipleOptionsPropertyModel<InputIdentifier>
            {
                Id = "Channels",
                Name = "Channels",
                OptionType = "Channel",
                Description = "Select channels to which this filter should be applied."
            };
            // The channel list is read from and written to Operation through a cast to
            // ImageOperation<ImageToImageFilter>, which is the type that exposes Channels.
            m_channelsAdapter = new InputAdapter(Operation.GetPrimaryInputPort(), channels)
            {
                SelectedInputs = ((analysis.imageProcessing.operations.ImageOperation<analysis.imageToImage.ImageToImageFilter>)Operation).Channels
            };
            // Only the "SelectedTypedOptions" change is passed on, so the channel selection goes
            // into Operation through the adapter's SelectedInputs.
            channels.PropertyChanged += Update("SelectedTypedOptions", e =>
            {
                ((analysis.imageProcessing.operations.ImageOperation<analysis.imageToImage.ImageToImageFilter>)Operation).Channels = m_channelsAdapter.SelectedInputs;
            });

            m_method = new OptionsPropertyModel<processing.settings.MorphologyFilter>
            {
                Id = "Method",
                Name = "Method",
                Description = "Select the morphology method to apply.",
                AvailableTypedOptions = MethodOptions,
                SelectedTypedOption = MethodOptions.FindMatchingOrFirst(Operation.Method)
            };
            m_method.PropertyChanged += Update(e => Operation.Method = m_method.SelectedTypedOption.Value);

            // The model works in KernelSizeInMicroMeters, which holds the same value as
            // Operation.Radius. The kernel size is limited to the range 1 to 128.
            m_radius = new KernelPropertyModel
            {
                Id = "Radius",
                Name = "Radius",
                Description = "The radius of the structuring element in pixels.\nFor instance, the amount by which to shrink or enlarge structures in the image.",
                MinimumKernelSize = 1,
                MaximumKernelSize = 128,
                KernelSizeInMicroMeters = Operation.Radius
            };
            m_radius.Tools = [new KernelToolModel(m_radius)];
            m_radius.PropertyChanged += Update(nameof(KernelPropertyModel.KernelSizeInMicroMeters), e =>
            {
                Operation.Radius = m_radius.KernelSizeInMicroMeters;
            });

            m_shape = new OptionsPropertyModel<processing.settings.StructuringElement>
            {
                Id = "Shape",
                Name = "Shape",
                Description = "The shape of the structuring element.",
                AvailableTypedOptions = ShapeOptions,
                SelectedTypedOption = ShapeOptions.FindMatchingOrFirst(Operation.Shape)
            };
            m_shape.PropertyChanged += Update(e => Operation.Shape = m_shape.SelectedTypedOption.Value);

            // The order of this list sets the order of the settings, and the same list is handed
            // to the tools adapter.
            Items =
            [
                channels,
                m_method,
                m_radius,
                m_shape
            ];
            m_toolsAdapter.AddTools(Items);

            // Created last because it needs m_radius to exist, and it ties that model to the
            // operation and its primary input port.
            m_kernelAdapter = new KernelAdapter(Operation, Operation.GetPrimaryInputPort(), new KernelPropertyModelBase[] { m_radius });
        }

        /// <summary>
        /// The propertyName argument is ignored, so every model is refreshed from the operation
        /// whenever any of its properties changes.
        /// </summary>
        protected override void OperationChanged(string propertyName)
        {
            m_channelsAdapter.SelectedInputs = ((analysis.imageProcessing.operations.ImageOperation<analysis.imageToImage.ImageToImageFilter>)Operation).Channels;
            m_method.SelectedTypedOption = MethodOptions.FindMatchingOrFirst(Operation.Method);
            m_radius.KernelSizeInMicroMeters = Operation.Radius;
            m_shape.SelectedTypedOption = ShapeOptions.FindMatchingOrFirst(Operation.Shape);
        }
    }
}
