/*
 * Builds and keeps in sync a reusable group of region-growing settings: method, channel,
 * threshold, maximum distance and two advanced checkboxes. A host calls InitializeProperties with
 * the operation, a preview, a layout container and a factory for change handlers, and shows the
 * returned models. It then calls OperationChanged when the operation changes, which relies on the
 * fields InitializeProperties assigned. Threshold, seed masking and low-contrast borders are
 * visible only for plain watershed, and the method also sets the channel label. Three adapters
 * link the models to the input port, the preview viewer and kernel sizing, and Dispose releases
 * them.
 */
using System;
using System.ComponentModel;
using System.Linq;
using calnera.analysis.core;
using calnera.analysis.seededsegmentation;
using calnera.analysis.seededsegmentation.operations;
using calnera.analysis.ui.preview;
using calnera.analysis.ui.wpf;
using calnera.analysis.ui.wpf.adapters;
using calnera.analysis.ui.wpf.tools;
using calnera.analysis.utils;
using calnera.ImageAbstraction;


namespace calnera.analysis.ui.generic.objects
{
    internal class IRegionGrowingViewModel : IDisposable
    {
        /// <summary>
        /// Shared list for the Method dropdown. Both InitializeProperties and OperationChanged look
        /// the selected option up in it.
        /// </summary>
        internal static readonly OptionItem<RegionGrowingType>[] RegionGrowingOptions =
        {
            new OptionItem<RegionGrowingType> {Name = "Watershed", Value = RegionGrowingType.Watershed},
            new OptionItem<RegionGrowingType> {Name = "Membrane-based watershed", Value = RegionGrowingType.MembraneBasedWatershed},
        };

        /// <summary>
        /// Used as the upper bound of the maximum-distance kernel range.
        /// </summary>
        internal static int DefaultMaximumDistance = 255;

        /// <summary>
        /// Picks a starting threshold from the image's pixel type: Gray8 gives 127, Gray16 gives
        /// Int16.MaxValue (32767), Gray32 gives Int32.MaxValue (2147483647) and Float32 gives 0.5.
        /// Any other pixel type falls through to 1.
        /// </summary>
        internal static double DefaultThreshold(Extent extent)
        {
            switch(extent.PixelType)
            {
                case PixelType.Gray8:
                    return 127;

                case PixelType.Gray16:
                    return Int16.MaxValue;

                case PixelType.Gray32:
                    return Int32.MaxValue;

                case PixelType.Float32:
                    return 0.5;
            }

            return 1;
        }

        #region Fields

        OptionsPropertyModel<RegionGrowingType> m_rgMethod;
        MultipleOptionsPropertyModel<ChannelIdentifierWithComponent> m_rgChannel;
        ChannelWithComponentAdapter m_rgChannelAdapter;
        IntensityPropertyModel m_threshold;
        IntensityAdapter m_thresholdAdapter;
        KernelPropertyModel m_maximumDistance;
        KernelAdapter m_kernelAdapter;
        BooleanPropertyModel m_maskSeeds;
        BooleanPropertyModel m_lowContrastBorders;

        #endregion

        #region Methods
        /// <summary>
        /// Only MembraneBasedWatershed gets "Membrane channel"; Watershed and any other value get
        /// "Channel".
        /// </summary>
        internal string RegionGrowingChannelName(RegionGrowingType regionGrowing)
        {
            switch (regionGrowing)
            {
                case RegionGrowingType.Watershed:
                    return "Channel";
                case RegionGrowingType.MembraneBasedWatershed:
                    return "Membrane channel";
                default:
                    return "Channel";
            }
        }

        /// <summary>
        /// Releases only the three adapters. The null checks let this run even if
        /// InitializeProperties was never called.
        /// </summary>
        public void Dispose()
        {
            if (m_rgChannelAdapter != null) m_rgChannelAdapter.Dispose();
            if (m_thresholdAdapter != null) m_thresholdAdapter.Dispose();
            if (m_kernelAdapter != null) m_kernelAdapter.Dispose();
        }

        /// <summary>
        /// The update argument maps a property name and an action to a handler that is subscribed
        /// on each model. The method-change handler uses m_rgChannel, m_threshold, m_maskSeeds and
        /// m_lowContrastBorders, which are assigned further down. It therefore works only once this
        /// method has finished, not if the method selection changes during setup.
        /// </summary>
        internal PropertyModelBase[] InitializeProperties(IRegionGrowingOperation operation, Preview preview, IPropertyViewLayoutContainer propertyViewLayoutContainer, Func<string, Action<PropertyChangedEventArgs>, PropertyChangedEventHandler> update)
        {
            m_rgMethod = new OptionsPropertyModel<RegionGrowingType>
            {
                Id = "RGMethod",
                Name = "Method",
                Description = "The algorithm to be used for region growing.",
                AvailableTypedOptions = RegionGrowingOptions,
                SelectedTypedOption = RegionGrowingOptions.FindMatchingOrFirst(operation.RGMethod)
            };
            // On a method change, stores it in the operation, relabels the channel entry and shows
            // the three watershed-only settings only when the method is Watershed.
            m_rgMethod.PropertyChanged += update(nameof(m_rgMethod.SelectedTypedOption), e =>
            {
                operation.RGMethod = m_rgMethod.SelectedTypedOption.Value;
                m_rgChannel.Name = RegionGrowingChannelName(operation.RGMethod);
                m_lowContrastBorders.IsVisible = m_maskSeeds.IsVisible = m_threshold.IsVisible = operation.RGMethod == RegionGrowingType.Watershed;
            });

            // MaximumNumberOfOptions = 1 limits the multi-select model to a single channel,
            // matching the single RGChannel on the operation.
            m_rgChannel = new MultipleOptionsPropertyModel<ChannelIdentifierWithComponent>
            {
                Id = "RGChannel",
                Name = RegionGrowingChannelName(operation.RGMethod),
                OptionType = "Channel",
                Description = "The channel for which to apply region growing on.",
                MaximumNumberOfOptions = 1
            };
            // The adapter is seeded with a one-element array holding the operation's current
            // channel.
            m_rgChannelAdapter = new ChannelWithComponentAdapter(operation.RGInputPort, m_rgChannel) { SelectedInputs = new[] { operation.RGChannel } };
            m_rgChannel.PropertyChanged += update(nameof(m_rgChannel.SelectedTypedOptions), e =>
            {
                // Takes the first selected channel, or the type's default when the adapter reports
                // nothing.
                operation.RGChannel = m_rgChannelAdapter.SelectedInputs?.FirstOrDefault();
            });

            m_threshold = new IntensityPropertyModel
            {
                Id = "Threshold",
                Name = "Threshold",
                SelectionRange = SelectionRange.Above,
                Description = "The lower limit for thresholding of input image.",
                Value = operation.Threshold,
                IsVisible = operation.RGMethod == RegionGrowingType.Watershed,
            };
            // The "as" cast yields null when the operation is not an Operation. The tool shares
            // the channel adapter with the threshold model.
            m_threshold.Tools = new IToolModel[] { new IntensityToolModel(operation as Operation, m_threshold, m_rgChannelAdapter) };
            m_threshold.PropertyChanged += update(nameof(m_threshold.Value), e => operation.Threshold = m_threshold.Value);
            // Links the threshold to the preview's viewer context through the same channel
            // adapter, so both follow the selected channel.
            m_thresholdAdapter = new IntensityAdapter(preview.ViewerContext, m_threshold, m_rgChannelAdapter, propertyViewLayoutContainer);

            // The allowed kernel range is 1 to DefaultMaximumDistance (255 unless that static is
            // changed), with an accessible range of 0.95.
            m_maximumDistance = new KernelPropertyModel
            {
                Id = "MaximumDistance",
                Name = "Max. distance",
                Description = "The upper limit for the distance to be calculated within the filter.",
                MinimumKernelSize = 1,
                MaximumKernelSize = DefaultMaximumDistance,
                AccessibleRangePercentage = 0.95,
                KernelSizeInMicroMeters = operation.MaximumDistance,
            };
            m_maximumDistance.Tools = new IToolModel[] { new KernelToolModel(m_maximumDistance) };
            m_maximumDistance.PropertyChanged += update(nameof(m_maximumDistance.KernelSizeInMicroMeters), e => operation.MaximumDistance = m_maximumDistance.KernelSizeInMicroMeters);

            m_maskSeeds = new BooleanPropertyModel
            {
                Id = "MaskSeeds",
                Name = "Mask seeds by foreground image",
                Description = "Selecting this checkbox will mask the seeds with the foreground image. \r\nRegion growing starts from the biggest piece of the seed (if there are more than a piece after masking).\r\nIf a seed isn't in the foreground image at all, there won't be any region for this seed in the final result.",
                IsAdvanced = true,
                IsVisible = operation.RGMethod == RegionGrowingType.Watershed,
                Value = operation.MaskSeeds,
            };
            m_maskSeeds.PropertyChanged += update(nameof(m_maskSeeds.Value), e => operation.MaskSeeds = m_maskSeeds.Value);

            m_lowContrastBorders = new BooleanPropertyModel
            {
                Id = "LowContrastBorders",
                Name = "Adapt to low-contrast borders",
                Description = "Check this option in case of poor information on the shape of structures/cells in the region growing channel.\nIn addition to the intensity values the distance map of the seeds will be used.",
                IsAdvanced = true,
                IsVisible = operation.RGMethod == RegionGrowingType.Watershed,
                Value = operation.LowContrastBorders,
            };
            m_lowContrastBorders.PropertyChanged += update(nameof(m_lowContrastBorders.Value), e => operation.LowContrastBorders = m_lowContrastBorders.Value);

            // Created last, once m_maximumDistance exists. It receives the region-growing input
            // port so the kernel model can be related to that input.
            m_kernelAdapter = new KernelAdapter(operation as Operation, operation.RGInputPort, new KernelPropertyModelBase[] { m_maximumDistance });

            // This order is the order in which the host receives the models.
            return new PropertyModelBase[]
            {
                m_rgMethod,
                m_rgChannel,
                m_threshold,
                m_maximumDistance,
                m_maskSeeds,
                m_lowContrastBorders
            };
        }

        /// <summary>
        /// Refreshes every model whatever propertyName says. Visibility is recomputed here as well,
        /// so a method change that comes from the operation also hides or shows the watershed-only
        /// settings.
        /// </summary>
        internal void OperationChanged(IRegionGrowingOperation operation, string propertyName)
        {
            m_rgMethod.SelectedTypedOption = RegionGrowingOptions.FindMatchingOrFirst(operation.RGMethod);
            m_rgChannelAdapter.SelectedInputs = [operation.RGChannel];
            m_rgChannel.Name = RegionGrowingChannelName(operation.RGMethod);
            m_threshold.Value = operation.Threshold;
            m_maximumDistance.KernelSizeInMicroMeters = operation.MaximumDistance;
            m_maskSeeds.Value = operation.MaskSeeds;
            m_lowContrastBorders.Value = operation.LowContrastBorders;
            m_lowContrastBorders.IsVisible = m_maskSeeds.IsVisible = m_threshold.IsVisible = operation.RGMethod == RegionGrowingType.Watershed;
        }
        #endregion

    }
}
