/*
 * View model that binds a simple watershed segmentation operation to editable property models:
 * channel, image type, bright objects, threshold, diameter and split sensitivity. Each model's
 * change handler writes its value back into Operation. OperationChanged does the reverse and
 * pushes every operation value, plus derived visibility and selection state, into the models.
 * Adapters link the channel selection, the threshold and the diameter kernel to the input port and
 * to the preview viewer. These adapters are disposed together with the preview and the tools
 * adapter.
 */
using calnera.analysis.core;
using calnera.analysis.preview;
using calnera.analysis.segmentation.operations;
using calnera.analysis.ui.preview;
using calnera.analysis.ui.wpf;
using calnera.analysis.ui.wpf.adapters;
using calnera.analysis.ui.wpf.tools;
using calnera.analysis.utils;
using calnera.ImageAbstraction;
using System;
using System.ComponentModel;
using System.Linq;

namespace calnera.analysis.ui.generic.segmentation
{
    internal class SimpleWatershedViewModel : GenericViewModelBase<SimpleWatershedSegmentationOperation>
    {
        private const int DefaultDistance = 127;

        private Preview m_preview;
        private ToolsAdapter m_toolsAdapter;

        private ChannelWithComponentAdapter m_channelsAdapter;
        private OptionsPropertyModel<string> m_imageType;
        private BooleanPropertyModel m_brightObjects;
        private IntensityPropertyModel m_threshold;
        private IntensityAdapter m_thresholdAdapter;
        private KernelPropertyModel m_diameter;
        private KernelAdapter m_kernelAdapter;
        private PercentagePropertyModel m_sensitivity;

        /// <summary>
        /// Value and display name match for each type. The array serves both as the option list and
        /// for looking up the operation's current type.
        /// </summary>
        private static readonly OptionItem<string>[] ImageTypes = new[]
        {
            new OptionItem<string> { Value = "Nucleus", Name = "Nucleus" },
            new OptionItem<string> { Value = "Membrane", Name = "Membrane" },
            new OptionItem<string> { Value = "Binary", Name = "Binary" },
        };

        /// <summary>
        /// Gives a default threshold that depends on the pixel type: 128 for UInt8, 32768 for
        /// UInt16, 2^31 for UInt32 and 0.5 for Float32. A missing extent or any other type gives 1.
        /// </summary>
        private static double DefaultThreshold(Extent extent)
        {
            if (extent == null)
                return 1;

            switch (extent.PixelType)
            {
                case PixelType.UInt8: return 128;
                case PixelType.UInt16: return 32768;
                case PixelType.UInt32: return 2147483648.0;
                case PixelType.Float32: return 0.5;
                default: return 1;
            }
        }

        public override IPreviewViewModel PreviewModel
        {
            get { return m_preview; }
        }

        public override IToolsViewModel ToolModel
        {
            get { return m_toolsAdapter; }
        }

        public SimpleWatershedViewModel(Experiment experiment, SimpleWatershedSegmentationOperation operation)
            : base(experiment, operation)
        {
            // The preview must exist before InitializeProperties, because the threshold adapter
            // uses its viewer context.
            m_preview = new Preview(experiment, operation);
            m_toolsAdapter = new ToolsAdapter();

            InitializeProperties();
        }

        protected override void DisposeManaged()
        {
            base.DisposeManaged();
            m_preview?.Dispose();
            m_toolsAdapter?.Dispose();
            m_channelsAdapter?.Dispose();
            m_thresholdAdapter?.Dispose();
            m_kernelAdapter?.Dispose();
        }

        public override void InitializeOperation()
        {
            // The first input port is wired up and random object coloring is set before any
            // defaults are taken from the input extent.
            SettingsControlGeneralInitializations.ConnectInputPort(Operation.InputPorts[0], 1, 0);
            SettingsControlGeneralInitializations.UpdateObjectColorSettings(Operation.Adapter, ColorMode.RANDOM);
            var extent = Operation.GetPrimaryInputPort().Extent;
            // Without an input extent the operation keeps its current threshold and diameter.
            if (extent != null)
            {
                Operation.Threshold = DefaultThreshold(extent);
                // The diameter is 254 times the smallest pixel size, so a pixel size of 0.5 gives
                // 127.
                Operation.Diameter = 254 * extent.PixelSize.Minimum;
            }
        }

        private void InitializeProperties()
        {
            /*
             * Input  
             */
            var channels = new MultipleOptionsPropertyModel<ChannelIdentifierWithComponent>
            {
                Id = nameof(Operation.Channel),
                Name = "Channel",
                OptionType = nameof(Operation.Channel),
                Description = "Select the channel that will be used for analysis.",
                MaximumNumberOfOptions = 1,
            };
            // The adapter links channel choices to the primary input port and starts from the
            // operation's current channel.
            m_channelsAdapter = new ChannelWithComponentAdapter(Operation.GetPrimaryInputPort(), channels);
            m_channelsAdapter.SelectedInputs = new[] { Operation.Channel };
            // Only changes to the selected options are written back; the first selected input is
            // used, or null if none is selected.
            channels.PropertyChanged += Update(nameof(channels.SelectedTypedOptions), e => Operation.Channel = m_channelsAdapter.SelectedInputs?.FirstOrDefault());

            m_imageType = new OptionsPropertyModel<string>
            {
                Id = nameof(Operation.ImageType),
                Name = "Image type",
                Description = "Select the segmentation method to apply based on the image type.",
                AvailableTypedOptions = ImageTypes,
                SelectedTypedOption = ImageTypes.FindMatchingOrFirst(Operation.ImageType),
            };
            // After the new type is stored, OperationChanged refreshes every model, including
            // bright-object visibility and the threshold's advanced flag, which both follow
            // ObjectBased.
            m_imageType.PropertyChanged += Update(e =>
            {
                Operation.ImageType = m_imageType.SelectedTypedOption.Value;
                OperationChanged(nameof(Operation.ImageType));
            });

            /*
             *  Settings
             */
            m_brightObjects = new BooleanPropertyModel
            {
                Id = nameof(Operation.BrightObjects),
                Name = "Detect bright objects",
                Description = "Choose whether to segment the bright parts or the dark parts of the image.",
                IsAdvanced = true,
                IsVisible = Operation.ObjectBased,
                Value = Operation.BrightObjects,
            };
            // Refreshing after a change flips the threshold's selection range between Above for
            // bright objects and Below for dark objects.
            m_brightObjects.PropertyChanged += Update(nameof(m_brightObjects.Value), e =>
            {
                Operation.BrightObjects = m_brightObjects.Value;
                OperationChanged(nameof(Operation.BrightObjects));
            });

            // The threshold counts as advanced only for object-based segmentation, and its
            // selection range follows BrightObjects.
            m_threshold = new IntensityPropertyModel
            {
                Id = nameof(Operation.Threshold),
                Name = "Threshold",
                Description = "Select the threshold for segmentation.",
                Value = Operation.Threshold,
                IsAdvanced = Operation.ObjectBased,
                SelectionRange = Operation.BrightObjects ? SelectionRange.Above : SelectionRange.Below,
            };
            m_threshold.Tools = new[] { new IntensityToolModel(Operation, m_threshold, m_channelsAdapter) };
            // Threshold edits are stored without a full refresh, since no other model depends on
            // them.
            m_threshold.PropertyChanged += Update(nameof(m_threshold.Value), e => Operation.Threshold = m_threshold.Value);
            // The adapter links the threshold to the preview viewer, the channel selection and the
            // property layout container.
            m_thresholdAdapter = new IntensityAdapter(m_preview.ViewerContext, m_threshold, m_channelsAdapter, PropertyViewLayoutContainer);

            // The kernel size is limited to 1..511 and is kept in micrometers, in the same unit as
            // Operation.Diameter.
            m_diameter = new KernelPropertyModel
            {
                Id = nameof(Operation.Diameter),
                Name = "Diameter",
                Description = "The average size of the structures of interest.\n" +
                              "If to small the objects might not be correctly split.\n" +
                              "A larger value will decrease the performance.",
                MinimumKernelSize = 1,
                MaximumKernelSize = 511,
                KernelSizeInMicroMeters = Operation.Diameter,
                AccessibleRangePercentage = 0.95
            };
            m_diameter.Tools = new[] { new KernelToolModel(m_diameter) };
            m_diameter.PropertyChanged += Update(e =>
            {
                Operation.Diameter = m_diameter.KernelSizeInMicroMeters;
            });

            m_sensitivity = new PercentagePropertyModel()
            {
                Id = nameof(Operation.SplitSensitivity),
                Name = "Split sensitivity",
                Description = "This segmenter uses a watershed algorithm for detecting the individual objects.\n" +
                              "This value controls whether touching objects should be separated or merged.\n" +
                              "The higher the sensitivity the more and smaller objects you get.",
                PercentageValue = Operation.SplitSensitivity,
            };
            m_sensitivity.PropertyChanged += Update(e => Operation.SplitSensitivity = m_sensitivity.PercentageValue);

            // This order is the order the properties are listed in.
            Items = new PropertyModelBase[]
            {
                channels,
                m_imageType,
                m_brightObjects,
                m_threshold,
                m_diameter,
                m_sensitivity,
            };

            // Must run after Items is assigned, because the tools are collected from these models.
            m_toolsAdapter.AddTools(Items);

            // Created last because it needs the finished diameter model and the primary input
            // port.
            m_kernelAdapter = new KernelAdapter(Operation, Operation.GetPrimaryInputPort(), new[] { m_diameter });
        }

        /// <summary>
        /// Copies every operation value into its model, along with the derived visibility, advanced
        /// flag and selection range. It is called from the image type and bright objects handlers.
        /// </summary>
        protected override void OperationChanged(string propertyName)
        {
            // The channel selection is rebuilt as a one-element array from the operation's single
            // channel.
            m_channelsAdapter.SelectedInputs = new[] { Operation.Channel };
            m_imageType.SelectedTypedOption = ImageTypes.FindMatchingOrFirst(Operation.ImageType);
            m_brightObjects.Value = Operation.BrightObjects;
            m_brightObjects.IsVisible = Operation.ObjectBased;
            m_threshold.Value = Operation.Threshold;
            m_threshold.IsAdvanced = Operation.ObjectBased;
            m_threshold.SelectionRange = Operation.BrightObjects ? SelectionRange.Above : SelectionRange.Below;
            m_diameter.KernelSizeInMicroMeters = Operation.Diameter;
            m_sensitivity.PercentageValue = Operation.SplitSensitivity;
        }
    }
}
