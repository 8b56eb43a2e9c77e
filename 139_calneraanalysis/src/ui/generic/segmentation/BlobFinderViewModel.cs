/*
 * Builds the settings panel for a blob finder segmentation operation. Six property models
 * (channel, diameter, probability threshold, split sensitivity, normalization mode and manual
 * intensity range) are created from the operation's current values, and each model's change
 * handler writes its new value back into the operation. OperationChanged runs the other way,
 * copying the operation's values back into the models. A cache validator clears the operation's
 * buffer when the cache is invalidated, and the chosen normalization decides whether input RoI
 * changes always invalidate it. The constructor builds the preview, tools adapter and validator
 * before InitializeProperties, because the models' tools and the tools list use them.
 */
using System;
using System.ComponentModel;
using System.Linq;
using calnera.analysis.core;
using calnera.analysis.preview;
using calnera.analysis.segmentation.labelers;
using calnera.analysis.segmentation.operations;
using calnera.analysis.ui.preview;
using calnera.analysis.ui.wpf;
using calnera.analysis.ui.wpf.adapters;
using calnera.analysis.ui.wpf.tools;
using calnera.analysis.utils;
using calnera.analysisui.settings;


namespace calnera.analysis.ui.generic.segmentation
{
    class BlobFinderViewModel : GenericViewModelBase<BlobFinderSegmentationOperationBase>
    {
        /// <summary>
        /// Normalization choices offered when the operation uses exponential normalization.
        /// </summary>
        private static readonly OptionItem<BlobFinderNormalization>[] NormalizationItems = new[]
        {
            new OptionItem<BlobFinderNormalization>
            {
                Name = "First time point", Value = BlobFinderNormalization.FirstTimePointGlobal
            },
            new OptionItem<BlobFinderNormalization>
            {
                Name = "Per time point", Value = BlobFinderNormalization.PerTimePoint
            },
            new OptionItem<BlobFinderNormalization>
            {
                Name = "Manual", Value = BlobFinderNormalization.Manual
            }
        };

        /// <summary>
        /// Choices offered otherwise: the same three entries plus the legacy local first-time-point
        /// mode, so older operations set to FirstTimePointLocal can still show their value.
        /// </summary>
        private static readonly OptionItem<BlobFinderNormalization>[] DeprecatedNormalizationItems = new[]
        {
            new OptionItem<BlobFinderNormalization>
            {
                Name = "First time point", Value = BlobFinderNormalization.FirstTimePointGlobal
            },
            new OptionItem<BlobFinderNormalization>
            {
                Name = "Per time point", Value = BlobFinderNormalization.PerTimePoint
            },
            new OptionItem<BlobFinderNormalization>
            {
                Name = "Manual", Value = BlobFinderNormalization.Manual
            },
            new OptionItem<BlobFinderNormalization>
            {
                Name = "First time point (legacy)", Value = BlobFinderNormalization.FirstTimePointLocal
            }
        };

        private const int DefaultDiameter = 8;
        private const string LOGPreviewLayer = "LOG";

        /// <summary>
        /// Clears the operation's cached results when it raises CacheInvalidated; set to null on
        /// dispose, which the normalization handler checks for.
        /// </summary>
        private OperationCacheStateValidator m_cacheValidator;

        private Preview m_preview;
        private ToolsAdapter m_toolsAdapter;

        private MultipleOptionsPropertyModel<ChannelIdentifierWithComponent> m_channel;
        private KernelPropertyModel m_diameter;
        private PercentagePropertyModel m_threshold;
        private PercentagePropertyModel m_sensitivity;
        private OptionsPropertyModel<BlobFinderNormalization> m_normalization;
        private DoubleRangePropertyModel m_normalizationRange;

        private ChannelWithComponentAdapter m_channelAdapter;

        private KernelAdapter m_kernelAdapter;

        public override IPreviewViewModel PreviewModel => m_preview;
        public override IToolsViewModel ToolModel => m_toolsAdapter;

        public BlobFinderViewModel(Experiment experiment, BlobFinderSegmentationOperationBase operation)
            : base(experiment, operation)
        {
            m_preview = new Preview(experiment, operation);
            m_toolsAdapter = new ToolsAdapter();
            m_cacheValidator = new OperationCacheStateValidator(operation);
            m_cacheValidator.CacheInvalidated += cacheValidator_Invalidated;
            // Both first-time-point modes take their intensity range from the first time point, so
            // a change to the input RoI must always invalidate the cache; per-time-point and
            // manual modes leave this off.
            m_cacheValidator.AlwaysInvalidateOnInputRoIChanges = operation.Normalization == BlobFinderNormalization.FirstTimePointLocal ||
                                                                 operation.Normalization == BlobFinderNormalization.FirstTimePointGlobal;

            // Runs last because the property models read the operation's values and hook into the
            // preview, tools adapter and validator created above.
            InitializeProperties();
        }

        protected override void DisposeManaged()
        {
            base.DisposeManaged();
            m_preview?.Dispose();
            m_toolsAdapter?.Dispose();

            m_channelAdapter?.Dispose();

            m_kernelAdapter?.Dispose();

            // The handler is detached before disposing, and the field is nulled so the
            // normalization change handler skips the validator afterwards.
            if (m_cacheValidator != null)
            {
                m_cacheValidator.CacheInvalidated -= cacheValidator_Invalidated;
                m_cacheValidator.Dispose();
                m_cacheValidator = null;
            }
        }

        /// <summary>
        /// Drops the buffered result, then raises the operation's property notifications so
        /// listeners recompute from the cleared state.
        /// </summary>
        private void cacheValidator_Invalidated(object sender, EventArgs e)
        {
            Operation.ClearBuffer();
            Operation.NotifyPropertiesChanged();
        }

        public override void InitializeOperation()
        {
            SettingsControlGeneralInitializations.ConnectInputPort(Operation.InputPorts[0]);
            SettingsControlGeneralInitializations.UpdateObjectColorSettings(Operation.Adapter, ColorMode.CUSTOM);

            // Default diameter and intensity range can only be derived when the primary input has
            // an extent; without one the operation keeps its current values.
            var extent = Operation.GetPrimaryInputPort().Extent;
            if (extent != null)
            {
                // The smallest pixel dimension is used, so the diameter spans eight pixels along
                // the finest axis, e.g. a pixel size of 0.5 gives a diameter of 4.
                var pixelSize = extent.PixelSize.Minimum;
                var maxIntensityValue = 1.0;
                // The maximum is the full range of the integer pixel type, e.g. UInt16 gives 0 to
                // 65535; any other pixel type keeps the 0 to 1 range.
                switch (extent.PixelType)
                {
                    case calnera.ImageAbstraction.PixelType.UInt8: maxIntensityValue = 255; break;
                    case calnera.ImageAbstraction.PixelType.UInt16: maxIntensityValue = 65535; break;
                    case calnera.ImageAbstraction.PixelType.UInt32: maxIntensityValue = 4294967295; break;
                }
                Operation.Diameter = 8 * pixelSize;
                Operation.NormalizationMinimum = 0.0;
                Operation.NormalizationMaximum = maxIntensityValue;
            }
        }




        private void InitializeProperties()
        {
            m_channel = new MultipleOptionsPropertyModel<ChannelIdentifierWithComponent>
                { Id = "Channel", Name = "Channel", OptionType = "Channel", Description = "Select the channel that will be used for analysis.", MaximumNumberOfOptions = 1 };
            // The adapter starts on the operation's current channel, wrapped in a one-element
            // array to match the single allowed option.
            m_channelAdapter = new ChannelWithComponentAdapter(Operation.GetPrimaryInputPort(), m_channel) { SelectedInputs = new InputId[] { Operation.Channel } };
            m_channel.PropertyChanged += Update(nameof(m_channel.SelectedTypedOptions), e =>
            {
                // FirstOrDefault yields null when no input is selected, so the operation's channel
                // is cleared in that case.
                Operation.Channel = m_channelAdapter.SelectedInputs?.FirstOrDefault();
            });

            m_diameter = new KernelPropertyModel
            {
                Id = "Diameter",
                Name = "Diameter",
                Description = "The average size of the structures of interest.",
                MinimumKernelSize = 1,
                MaximumKernelSize = BlobFinderSegmentationOperationBase.MaxKernelSize,
                AccessibleRangePercentage = 0.95,
                KernelSizeInMicroMeters = Operation.Diameter
            };
            // Attaches the kernel tool so the diameter can also be set interactively.
            m_diameter.Tools = new calnera.analysis.ui.wpf.tools.IToolModel[] { new KernelToolModel(m_diameter) };
            m_diameter.PropertyChanged += Update(nameof(m_diameter.KernelSizeInMicroMeters), e =>
            {
                Operation.Diameter = m_diameter.KernelSizeInMicroMeters;
            });

            m_threshold = new PercentagePropertyModel
            {
                Id = "Threshold",
                Name = "Probability threshold",
                Description = "The Blob Finder computes an object probability map based on structural information.\n" +
                    "This map is thresholded to detect the individual objects.\n" +
                    "0% means that all potential objects are considered." +
                    "100% means no or only the most probable objects are considered.",
                SelectionRange = SelectionRange.Inside,
                PercentageValue = Operation.Threshold,
            };
            // The tool shows the LOG preview layer; values it picks are percentages, so they are
            // divided by 100 and clamped to 0..1, e.g. 42 becomes 0.42, 150 becomes 1 and -5
            // becomes 0.
            m_threshold.Tools = new IToolModel[] { new PreviewDataBasedPropertyToolModel(Operation, m_threshold, m_channelAdapter, m_preview,
                LOGPreviewLayer, (p, value) => m_threshold.PercentageValue = Math.Min(1f, Math.Max(0f, value / 100f)),
                preview =>
                {
                    // When the preview has no LOG layer, nothing is marked and the image is not
                    // refreshed.
                    var layer = preview.PreviewData?.LayerDescriptions?.FirstOrDefault(lyr => LOGPreviewLayer.Equals(lyr.Id));
                    if (layer == null)
                        return;

                    // The threshold is scaled by 100 to set the layer's lower threshold, and the
                    // preview is then refreshed with an image context change so the marking
                    // follows the slider.
                    layer.AdditionalInformation = new ThresholdInformation{ LowerThreshold = (float)m_threshold.Value * 100f};

                    preview.Update(ContextChange.Image);
                }) };
            m_threshold.PropertyChanged += Update(nameof(m_threshold.PercentageValue), e =>
            {
                Operation.Threshold = m_threshold.PercentageValue;
            });

            m_sensitivity = new PercentagePropertyModel
            {
                Id = "SplitSensitivity",
                Name = "Split sensitivity",
                Description = "The Blob Finder uses a watershed algorithm for detecting the individual objects.\n" + 
                    "This value controls whether touching objects should be separated or merged.\n" +
                    "The higher the sensitivity the more and smaller objects you get.",
                PercentageValue = Operation.SplitSensitivity,
            };
            // The auto-calculation tool receives both the threshold and sensitivity models, so it
            // can set the two together.
            m_sensitivity.Tools = new IToolModel[] { new BlobFinderAutoCalculationTool(Operation, m_threshold, m_sensitivity) };
            m_sensitivity.PropertyChanged += Update(nameof(m_sensitivity.PercentageValue), e =>
            {
                Operation.SplitSensitivity = m_sensitivity.PercentageValue;
            });

            // The option list follows the operation's normalization flavour; the same choice is
            // repeated in OperationChanged so a later flavour change swaps the list.
            var normalizationOptions = Operation.UseExponentialNormalization ? NormalizationItems : DeprecatedNormalizationItems;
            m_normalization = new OptionsPropertyModel<BlobFinderNormalization>
            {
                Id = "Normalization",
                Name = "Normalization",
                Description = "Threshold and split sensitivity are depending on the intensity range distribution of your image data.\n" +
                    "Often this distribution is slightly differing over time.\n" +
                    "Choose how to compensate for these variations.",
                AvailableTypedOptions = normalizationOptions,
                SelectedTypedOption = normalizationOptions.FindMatchingOrFirst(Operation.Normalization)
            };
            // This handler reads m_normalizationRange, which is assigned only further down, so it
            // relies on no selection change firing before that assignment.
            m_normalization.PropertyChanged += Update(nameof(m_normalization.SelectedTypedOption), e =>
            {
                Operation.Normalization = m_normalization.SelectedTypedOption.Value;
                if (m_cacheValidator != null)
                {
                    m_cacheValidator.AlwaysInvalidateOnInputRoIChanges = Operation.Normalization == BlobFinderNormalization.FirstTimePointLocal || 
                                                                         Operation.Normalization == BlobFinderNormalization.FirstTimePointGlobal;
                }
                // The manual range is shown only for manual normalization, since the other modes
                // compute the range themselves.
                m_normalizationRange.IsVisible = Operation.Normalization == BlobFinderNormalization.Manual;
            });

            m_normalizationRange = new DoubleRangePropertyModel
            {
                Id = nameof(Operation.NormalizationMaximum),
                Name = "Range",
                Description = "Enter the intensity range distribution manually to use the same range over multiple imagesets.",
                IsVisible = Operation.Normalization == BlobFinderNormalization.Manual,
                LowerValue = Operation.NormalizationMinimum,
                UpperValue = Operation.NormalizationMaximum,
            };
            m_normalizationRange.Tools = new IToolModel[] { new BlobFinderRangeCalculationTool(Operation, m_normalizationRange) };
            // A single handler serves both bounds; the property name picks which operation bound
            // is written, and other property changes are ignored.
            m_normalizationRange.PropertyChanged += Update(e =>
            {
                switch (e.PropertyName)
                {
                    case nameof(m_normalizationRange.LowerValue):
                        Operation.NormalizationMinimum = m_normalizationRange.LowerValue;
                        break;
                    case nameof(m_normalizationRange.UpperValue):
                        Operation.NormalizationMaximum = m_normalizationRange.UpperValue;
                        break;
                }
            });

            // This array fixes the order of the properties in the panel, and the tools adapter
            // collects the tools attached to each of them.
            Items = new PropertyModelBase[]
            {
                m_channel,
                m_diameter,
                m_threshold,
                m_sensitivity,
                m_normalization,
                m_normalizationRange
            };

            m_toolsAdapter.AddTools(Items);

            // Created after m_diameter exists, since the adapter is given the diameter model
            // together with the operation and its primary input.
            m_kernelAdapter = new KernelAdapter(Operation, Operation.GetPrimaryInputPort(), new KernelPropertyModelBase[] { m_diameter });
        }

        /// <summary>
        /// Every model is refreshed from the operation, whatever property changed, so the panel
        /// matches the operation after any change.
        /// </summary>
        protected override void OperationChanged(string propertyName)
        {
            m_channelAdapter.SelectedInputs = new InputId[] { Operation.Channel };
            m_diameter.KernelSizeInMicroMeters = Operation.Diameter;
            m_threshold.PercentageValue = Operation.Threshold;
            m_sensitivity.PercentageValue = Operation.SplitSensitivity;
            var normalizationOptions = Operation.UseExponentialNormalization ? NormalizationItems : DeprecatedNormalizationItems;
            // The option list is replaced before the selection is set, so the selected item is
            // looked up in the list that matches the current flavour.
            m_normalization.AvailableTypedOptions = normalizationOptions;
            m_normalization.SelectedTypedOption = normalizationOptions.FindMatchingOrFirst(Operation.Normalization);
            m_normalizationRange.IsVisible = Operation.Normalization == BlobFinderNormalization.Manual;
            m_normalizationRange.LowerValue = Operation.NormalizationMinimum;
            m_normalizationRange.UpperValue = Operation.NormalizationMaximum;

        }
    }
}
