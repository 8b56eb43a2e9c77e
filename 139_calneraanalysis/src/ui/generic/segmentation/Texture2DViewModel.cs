/*
 * Builds the settings panel for a Texture2DOperation from six property models: channels, feature
 * type, diameter kernel, threshold, a normalize flag and an advanced color-range flag. Each model
 * starts from the operation's current value and writes user changes back through its
 * PropertyChanged handler. OperationChanged works the other way, reloading every model from the
 * operation. A Preview and a ToolsAdapter are exposed to the host, and a KernelAdapter links the
 * diameter model to the primary input port. The constructor creates the ToolsAdapter before
 * calling InitializeProperties, because that method registers the property items with it.
 */
using calnera.analysis.core;
using calnera.analysis.imageProcessing.operations;
using calnera.analysis.imageToImage.operations;
using calnera.analysis.preview;
using calnera.analysis.ui.preview;
using calnera.analysis.ui.wpf;
using calnera.analysis.ui.wpf.adapters;
using calnera.analysis.ui.wpf.tools;
using calnera.analysis.utils;
using calnera.processing.settings;
using System.Collections.Generic;
using System.ComponentModel;

namespace calnera.analysis.ui.generic.segmentation
{
    internal class Texture2DViewModel : GenericViewModelBase<Texture2DOperation>
    {
        /// <summary>
        /// Static table that pairs each of the eight feature types with a display name. It serves
        /// as the feature dropdown's options and as the lookup table for Operation.Feature in both
        /// InitializeProperties and OperationChanged.
        /// </summary>
        private static readonly OptionItem<Texture2DFeatureType>[] TextureFeatures =
        [
            new OptionItem<Texture2DFeatureType>(){Value = Texture2DFeatureType.Spot, Name = "Spot"},
            new OptionItem<Texture2DFeatureType>(){Value = Texture2DFeatureType.Hole, Name = "Hole"},
            new OptionItem<Texture2DFeatureType>(){Value = Texture2DFeatureType.Edge, Name = "Edge"},
            new OptionItem<Texture2DFeatureType>(){Value = Texture2DFeatureType.Ridge, Name = "Ridge"},
            new OptionItem<Texture2DFeatureType>(){Value = Texture2DFeatureType.Valley, Name = "Valley"},
            new OptionItem<Texture2DFeatureType>(){Value = Texture2DFeatureType.Saddle, Name = "Saddle"},           
            new OptionItem<Texture2DFeatureType>(){Value = Texture2DFeatureType.Bright, Name = "Bright"},
            new OptionItem<Texture2DFeatureType>(){Value = Texture2DFeatureType.Dark, Name = "Dark"}
        ];

        private Preview m_preview;
        private ToolsAdapter m_toolsAdapter;
        private InputAdapter m_channelsAdapter;
        private OptionsPropertyModel<Texture2DFeatureType> m_feature;
        private KernelPropertyModel m_diameter;
        private KernelAdapter m_kernelAdapter;
        private DoublePropertyModel m_threshold;
        private BooleanPropertyModel m_normalize;
        private BooleanPropertyModel m_maintainColorRange;

        public override IPreviewViewModel PreviewModel => m_preview;
        public override IToolsViewModel ToolModel => m_toolsAdapter;

        public Texture2DViewModel(Experiment experiment, Texture2DOperation operation) : base(experiment, operation)
        {
            // The explicit cast throws InvalidCastException if the operation passed in does not
            // implement IPreviewAwareOperation.
            m_preview = new Preview(experiment, (IPreviewAwareOperation)operation);
            m_toolsAdapter = new ToolsAdapter();
            // This call must come after m_toolsAdapter is created, since InitializeProperties
            // calls AddTools on it.
            InitializeProperties();
        }

        /// <summary>
        /// Releases the preview, tools, channel and kernel adapters created in the constructor and
        /// InitializeProperties; each null check skips one that was never assigned.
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
            // Connect input port with the channel for display.
            SettingsControlGeneralInitializations.ConnectInputPort(Operation.InputPorts[0]);

            // The default value of the diameter should be the smallest pixel size. 
            var extent = Operation.GetPrimaryInputPort().Extent;
            // When the port reports no extent, the operation keeps whatever Diameter it already
            // had.
            if (extent != null)
            {
                Operation.Diameter = extent.PixelSize.Minimum;
            }
        }

        private void InitializeProperties()
        {
            var channelProperty = new MultipleOptionsPropertyModel<InputIdentifier>
            {
                Id = "Channels",
                Name = "Channels",
                OptionType = "Channel",
                Description = "The channels for which to calculate the feature.",
            };
            m_channelsAdapter = new InputAdapter(Operation.GetPrimaryInputPort(), channelProperty)
            {
                SelectedInputs = Operation.Channels
            };
            // The handler is tied to SelectedTypedOptions and stores the adapter's SelectedInputs
            // as the operation's channels.
            channelProperty.PropertyChanged += Update(nameof(MultipleOptionsPropertyModel<InputIdentifier>.SelectedTypedOptions), e =>
            {
                Operation.Channels = m_channelsAdapter.SelectedInputs;
            });
            m_feature = new OptionsPropertyModel<Texture2DFeatureType>
            {
                Id = "Feature",
                Name = "Feature",
                Description = "The feature to calculate.",
                AvailableTypedOptions = TextureFeatures,
                SelectedTypedOption = TextureFeatures.FindMatchingOrFirst(Operation.Feature)
            };
            // Only the enum Value of the chosen option item is written to the operation, not the
            // item itself.
            m_feature.PropertyChanged += Update(nameof(OptionsPropertyModel<Texture2DFeatureType>.SelectedTypedOption), e =>
            {
                Operation.Feature = m_feature.SelectedTypedOption.Value;
            });
            // Kernel size is bounded to 1 through 255, while the value exchanged with the
            // operation is KernelSizeInMicroMeters, seeded from Operation.Diameter.
            m_diameter = new KernelPropertyModel
            {
                Id = "Diameter",
                Name = "Diameter",
                Description = "The object size for the feature, basically used to define a smoothing kernel.",
                MinimumKernelSize = 1,
                MaximumKernelSize = 255,
                KernelSizeInMicroMeters = Operation.Diameter
            };
            // The kernel tool attached here travels with m_diameter in Items, so it is among the
            // items passed to m_toolsAdapter.AddTools further down.
            m_diameter.Tools =
            [
                new KernelToolModel(m_diameter)
            ];
            m_diameter.PropertyChanged += Update(nameof(KernelPropertyModel.KernelSizeInMicroMeters), e =>
            {
                Operation.Diameter = m_diameter.KernelSizeInMicroMeters;
            });
            m_threshold = new DoublePropertyModel
            {
                Id = "Threshold",
                Name = "Threshold",
                Description = "A threshold to filter out wrong Eigen values.",
                Minimum = 0.0,
                Maximum = 1.0,
                Value = Operation.Threshold
            };
            // This uses the Update overload without a property name, unlike the channel, feature
            // and diameter handlers; the normalize and color-range handlers below do the same.
            m_threshold.PropertyChanged += Update(e =>
            {
                Operation.Threshold = m_threshold.Value;
            });
            m_normalize = new BooleanPropertyModel
            {
                Id = "Normalize",
                Name = "Normalize",
                Description = "Whether to normalize the feature.",
                Value = Operation.Normalize
            };
            m_normalize.PropertyChanged += Update(e =>
            {
                Operation.Normalize = m_normalize.Value;
            });
            // The handler below writes MaintainColorRange back to the operation when this box is
            // toggled.
            m_maintainColorRange = new BooleanPropertyModel
            {
                Id = "MaintainColorRange",
                Name = "Maintain original color range",
                Description = "The output of this operation will use the complete intensity range and might thus be unrelated to the color range." +
                    "\nThis parameter selects whether or not this operation adapts the color range to meet the output.",
                IsAdvanced = true,
                Value = Operation.MaintainColorRange
            };
            m_maintainColorRange.PropertyChanged += Update(e =>
            {
                Operation.MaintainColorRange = m_maintainColorRange.Value;
            });

            // This list is both the panel's item set and the input to AddTools, so any new
            // property model needs to be added here to take part in either.
            Items = new List<PropertyModelBase>
            {
                channelProperty,
                m_feature,
                m_diameter,
                m_threshold,
                m_normalize,
                m_maintainColorRange
            };
            m_toolsAdapter.AddTools(Items);

            // Created last, after m_diameter and its tool are fully set up. It receives the
            // operation, the primary input port and an array that holds only the diameter model.
            m_kernelAdapter = new KernelAdapter(Operation, Operation.GetPrimaryInputPort(), new[] { m_diameter });
        }

        /// <summary>
        /// propertyName is ignored, so any operation change reloads all six models. The feature is
        /// looked up again in TextureFeatures so the dropdown holds one of its own option items.
        /// </summary>
        protected override void OperationChanged(string propertyName)
        {
            m_channelsAdapter.SelectedInputs = Operation.Channels;
            m_feature.SelectedTypedOption = TextureFeatures.FindMatchingOrFirst(Operation.Feature);
            m_diameter.KernelSizeInMicroMeters = Operation.Diameter;
            m_threshold.Value = Operation.Threshold;
            m_normalize.Value = Operation.Normalize;
            m_maintainColorRange.Value = Operation.MaintainColorRange;
        }
    }
}
