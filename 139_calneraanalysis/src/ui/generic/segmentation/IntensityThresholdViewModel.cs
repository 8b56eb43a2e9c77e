/*
 * Keeps an intensity-threshold segmentation operation and its settings panel in step, with one
 * property model for each operation parameter the panel edits. The constructor creates the preview
 * and the tools adapter, then builds the input, parameter, modification and filter models in that
 * order, because later models and adapters read the channel adapter and preview context created
 * earlier. Each model's change handler writes its value into the operation. OperationChanged reads
 * every value and visibility back from the operation. Which controls are visible depends on the
 * method string, the channel's pixel type and a feature toggle read once per instance.
 * InitializeOperation fills in defaults derived from the input extent.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Vision.Wpf.Controls;
using calnera.analysis.core;
using calnera.analysis.preview;
using calnera.analysis.segmentation;
using calnera.analysis.segmentation.operations;
using calnera.analysis.ui.generic.common;
using calnera.analysis.ui.preview;
using calnera.analysis.ui.wpf;
using calnera.analysis.ui.wpf.adapters;
using calnera.analysis.utils;
using calnera.analysis.ui.wpf.tools;
using calnera.analysis.imageProcessing.processing;
using calnera.ImageAbstraction;
using calnera.processing.data;
using calnera.analysis.ui.generic.voxel;
// using calnera.analysis.ui.imageViewers.viewerControl; (no such namespace; nothing of it is used here)
// using calnera.analysis.ui.preview.layout; (no such namespace; nothing of it is used here)
using calnera.browser.runtime;
using calnera.objectstore.regionmask;
// using calnera.Shared; (no such namespace; nothing of it is used here)

namespace calnera.analysis.ui.generic.segmentation
{
    /// <summary>
    /// Settings view model for IntensityThresholdSegmentationOperation; the generic base supplies
    /// Operation, Items, the Update handler helpers and the layout container used by the adapters
    /// below.
    /// </summary>
    internal class IntensityThresholdViewModel : GenericViewModelBase<IntensityThresholdSegmentationOperation>
    {
        /// <summary>
        /// Value is the string stored in Operation.Method and compared in every visibility check
        /// below, so "Percentile" maps to "Quantile" and "Adaptive mean" to "MeanVarianceLocal".
        /// Name is the visible label, and Group splits the list into Global and Local entries
        /// because m_method sets GroupOptions.
        /// </summary>
        private static readonly OptionItem<string>[] SegmentationMethodOptions =
        {
            new OptionItem<string> { Group = "Global", Name = "Simple", Value = "Simple" },
            new OptionItem<string> { Group = "Global", Name = "Range", Value = "Range" },
            new OptionItem<string> { Group = "Global", Name = "Percentile", Value = "Quantile" },
            new OptionItem<string> { Group = "Global", Name = "Percentile range", Value = "QuantileRange" },
            new OptionItem<string> { Group = "Global", Name = "Auto", Value = "Auto" },
            new OptionItem<string> { Group = "Local", Name = "Adaptive mean", Value = "MeanVarianceLocal" },
            new OptionItem<string> { Group = "Local", Name = "Mean", Value = "MeanLocal" }
        };

        /// <summary>
        /// Maps the displayed object type onto Operation.BrightObjects: Bright is true and Dark is
        /// false.
        /// </summary>
        private static readonly OptionItem<bool>[] ObjectTypes =
        {
            new OptionItem<bool> { Name = "Bright", Value = true },
            new OptionItem<bool> { Name = "Dark", Value = false }
        };

        /// <summary>
        /// Thresholder list offered when m_accessToZENParameters is false; it holds the first four
        /// entries of the longer list, in the same order.
        /// </summary>
        private static readonly OptionItem<HistogramThresholdType>[] HistogramThresholders =
        {
            new OptionItem<HistogramThresholdType> { Name = "Otsu", Value = HistogramThresholdType.Otsu },
            new OptionItem<HistogramThresholdType> { Name = "Huang", Value = HistogramThresholdType.Huang },
            new OptionItem<HistogramThresholdType> { Name = "Li", Value = HistogramThresholdType.Li },
            new OptionItem<HistogramThresholdType> { Name = "Yen", Value = HistogramThresholdType.Yen }
        };

        /// <summary>
        /// Thresholder list offered when m_accessToZENParameters is true; it adds four histogram
        /// methods after the four shared ones.
        /// </summary>
        private static readonly OptionItem<HistogramThresholdType>[] HistogramThresholdersZen =
        {
            new OptionItem<HistogramThresholdType> { Name = "Otsu", Value = HistogramThresholdType.Otsu },
            new OptionItem<HistogramThresholdType> { Name = "Huang", Value = HistogramThresholdType.Huang },
            new OptionItem<HistogramThresholdType> { Name = "Li", Value = HistogramThresholdType.Li },
            new OptionItem<HistogramThresholdType> { Name = "Yen", Value = HistogramThresholdType.Yen },
            new OptionItem<HistogramThresholdType> { Name = "Maximum Peak", Value = HistogramThresholdType.MaximumPeak },
            new OptionItem<HistogramThresholdType> { Name = "Iso Data", Value = HistogramThresholdType.IsoData },
            new OptionItem<HistogramThresholdType>
            {
                Name = "Three Sigma", Value = HistogramThresholdType.ThreeSigma
            },
            new OptionItem<HistogramThresholdType> { Name = "Triangle", Value = HistogramThresholdType.Triangle }
        };

        /// <summary>
        /// One-entry component list used for non-compound pixel types and as the initial list
        /// before UpdateColorComponents has seen a pixel type.
        /// </summary>
        private static readonly OptionItem<IPixelTypeComponent>[] SingleComponent =
        {
            new OptionItem<IPixelTypeComponent>
            {
                // PixelTypeComponent.Value is also the fallback of CurrentComponent, so
                // single-channel thresholds are always stored and read under this key.
                Name = PixelTypeComponent.Value.Name, Value = PixelTypeComponent.Value
            }
        };

        /// <summary>
        /// Morphology choices shared by the pre-fill and post-fill modification selectors.
        /// </summary>
        private static readonly OptionItem<ThresholdMorphologyType>[] MorphologyTypes =
        {
            new OptionItem<ThresholdMorphologyType> { Name = "Dilation", Value = ThresholdMorphologyType.Dilation },
            new OptionItem<ThresholdMorphologyType> { Name = "Erosion", Value = ThresholdMorphologyType.Erosion },
            new OptionItem<ThresholdMorphologyType> { Name = "Closing", Value = ThresholdMorphologyType.Closing },
            new OptionItem<ThresholdMorphologyType> { Name = "Opening", Value = ThresholdMorphologyType.Opening }
        };

        /// <summary>
        /// Shape choices shared by both modification stages; the entry labelled Sphere stores
        /// StructuringElement.Ball.
        /// </summary>
        private static readonly OptionItem<StructuringElement>[] ShapeValues =
        {
            new OptionItem<StructuringElement> { Name = "Box", Value = StructuringElement.Box },
            new OptionItem<StructuringElement> { Name = "Octagon", Value = StructuringElement.Octagon },
            new OptionItem<StructuringElement> { Name = "Sphere", Value = StructuringElement.Ball }
        };

        /// <summary>
        /// Hole-filling choices; only Below makes the hole size control visible (see
        /// InclusionSizeVisible).
        /// </summary>
        private static readonly OptionItem<InclusionFillingMode>[] InclusionHandlings =
        {
            new OptionItem<InclusionFillingMode> { Name = "All", Value = InclusionFillingMode.All },
            new OptionItem<InclusionFillingMode> { Name = "Below", Value = InclusionFillingMode.Below }
        };

        /// <summary>
        /// Multiplier for the default local-mean diameter: eight times the smallest pixel size of
        /// the input.
        /// </summary>
        private const int DefaultKernelSize = 8;
        /// <summary>
        /// Serves both as the minimum kernel size of the diameter and radius controls and as the
        /// default modification radius in pixels.
        /// </summary>
        private const int DefaultModificationSize = 1;
        /// <summary>
        /// Hole size in pixels, also reused as the lower bound of the default area filter through
        /// DefaultMinimumArea.
        /// </summary>
        private const int DefaultHoleSize = 10;

        /// <summary>
        /// Exposes the preview created in the constructor; every intensity adapter below draws on
        /// its ViewerContext.
        /// </summary>
        public override IPreviewViewModel PreviewModel => m_preview;
        /// <summary>
        /// Exposes the tools adapter that receives the tool models of all panel items in
        /// InitializeProperties.
        /// </summary>
        public override IToolsViewModel ToolModel => m_toolsAdapter;

        private readonly Preview m_preview;
        private readonly ToolsAdapter m_toolsAdapter;
        /// <summary>
        /// Evaluated once when the instance is created, so a toggle change takes effect only for
        /// view models created afterwards. It gates the parents input, the modification section and
        /// the longer thresholder list.
        /// </summary>
        private readonly bool m_accessToZENParameters = Browser.GetApplicationService<IFeatureToggleService>().IsEnabled<AnalysisZENFeatureToggleDefinition>();

        /// <summary>
        /// Property models shown in the panel. Each is created in one of the Initialize methods and
        /// refreshed from the operation in the matching Update method.
        /// </summary>
        private OptionsPropertyModel<string> m_method;
        private MultipleOptionsPropertyModel<InputIdentifier> m_channel;
        private MultipleOptionsPropertyModel<InputIdentifier> m_parents;
        private OptionsPropertyModel<bool> m_brightObjects;
        private OptionsPropertyModel<HistogramThresholdType> m_thresholdType;
        private KernelPropertyModel m_diameter;
        private IntensityDifferencePropertyModel m_localThreshold;
        private PercentagePropertyModel m_thinning;
        private PercentagePropertyModel m_quantile;
        private PercentageRangePropertyModel m_quantileRange;
        private BooleanPropertyModel m_useHSI;
        private OptionsPropertyModel<IPixelTypeComponent> m_colorComponent;
        private IntensityRangePropertyModel m_thresholdRange;
        private BooleanPropertyModel m_invertedRange;
        private IntensityPropertyModel m_threshold;
        private OptionsPropertyModel<PreparationRange> m_preparationRange;
        private OptionsPropertyModel<ThresholdMorphologyType> m_preMorphologyType;
        private BooleanPropertyModel m_preMorphologyInVoxels;
        private KernelPropertyModel m_preMorphologyRadius;
        private OptionsPropertyModel<StructuringElement> m_preMorphologyShape;
        private OptionsPropertyModel<InclusionFillingMode> m_inclusionFilling;
        private UnitSettingPropertyModel m_inclusionSize;
        private OptionsPropertyModel<ThresholdMorphologyType> m_postMorphologyType;
        private BooleanPropertyModel m_postMorphologyInVoxels;
        private KernelPropertyModel m_postMorphologyRadius;
        private OptionsPropertyModel<StructuringElement> m_postMorphologyShape;
        private UnitRangeSettingPropertyModel m_objectSize;
        private IntensityPropertyModel m_coreThreshold;
        /// <summary>
        /// Adapters that connect property models with input ports, the preview viewer or the pixel
        /// type. They are created alongside their models and released in DisposeManaged.
        /// </summary>
        private InputAdapter m_channelAdapter;
        private InputAdapter m_parentsAdapter;
        private KernelAdapter m_kernelAdapter;
        private IntensityDifferenceAdapter m_localThresholdAdapter;
        private PixelTypeAdapter m_pixelTypeAdapter;
        private IntensityAdapter m_thresholdRangeAdapter;
        private IntensityAdapter m_thresholdAdapter;
        private CoreIntensityAdapter m_coreThresholdAdapter;

        /// <summary>
        /// The base constructor must run first because every Initialize method below reads
        /// Operation.
        /// </summary>
        public IntensityThresholdViewModel(Experiment experiment, IntensityThresholdSegmentationOperation operation) : base(experiment, operation)
        {
            // The preview must exist before InitializeProperties, since the intensity adapters and
            // the pixel type adapter take its ViewerContext.
            m_preview = new Preview(experiment, operation);
            m_toolsAdapter = new ToolsAdapter();

            InitializeProperties();
        }

        /// <summary>
        /// Releases the preview, the tools adapter and every adapter this class created after the
        /// base cleanup. The null-conditional calls cover adapters that stay null if construction
        /// stopped before InitializeProperties assigned them.
        /// </summary>
        protected override void DisposeManaged()
        {
            base.DisposeManaged();

            m_preview?.Dispose();
            m_toolsAdapter?.Dispose();
            m_pixelTypeAdapter?.Dispose();
            m_channelAdapter?.Dispose();
            m_parentsAdapter?.Dispose();
            m_kernelAdapter?.Dispose();
            m_localThresholdAdapter?.Dispose();
            m_thresholdRangeAdapter?.Dispose();
            m_thresholdAdapter?.Dispose();
            m_coreThresholdAdapter?.Dispose();
        }

        /// <summary>
        /// Prepares a freshly created operation: it connects the first input port, sets custom
        /// object colours, then derives thresholds and sizes from the primary input's extent. With
        /// no extent it returns after the first two steps and leaves every numeric default
        /// untouched.
        /// </summary>
        public override void InitializeOperation()
        {
            // The numeric arguments are passed through to the shared initialization helper
            // unchanged.
            SettingsControlGeneralInitializations.ConnectInputPort(Operation.InputPorts[0], 1, 0);
            SettingsControlGeneralInitializations.UpdateObjectColorSettings(Operation.Adapter, ColorMode.CUSTOM);

            var extent = Operation.GetPrimaryInputPort().Extent;

            // The default helpers below need pixel type and pixel size, which come only from an
            // extent.
            if (extent is null) return;

            // The single threshold and the lower range bound both start at half of the pixel
            // type's restricted maximum, while the upper bound starts at the full maximum. For a
            // type whose maximum is 255 that gives 127.5, 127.5 and 255.
            Operation.Threshold = DefaultThreshold(extent, 0.5);
            Operation.LowerThreshold = DefaultThreshold(extent, 0.5);
            Operation.UpperThreshold = DefaultThreshold(extent, 1.0);

            // The diameter is in world units. For example, a smallest pixel size of 0.2 gives 8 *
            // 0.2 = 1.6.
            Operation.Diameter = DefaultDiameter(extent);
            Operation.LocalThreshold = DefaultMinimumSignalStrength(extent);

            // The core threshold filter starts off, but it gets a value of three quarters of the
            // maximum so the slider has a sensible position once it is enabled.
            Operation.UseCoreThreshold = false;
            Operation.CoreThreshold = DefaultCoreThreshold(extent);

            // The chained assignment gives both modification stages the same world-space radius of
            // one pixel along the finer of X and Y.
            Operation.PreMorphologyRadius = Operation.PostMorphologyRadius =
                DefaultModificationRadius(extent);
            // Hole size is an area in world units: ten pixels times the pixel area.
            Operation.InclusionSize = DefaultHoleSizeInWorldSpace(extent);

            // The size filter starts inactive, with a default area range prepared for when it is
            // switched on.
            Operation.ObjectSizeFilterActive = false;
            Operation.ObjectSize = DefaultUnitRangeSetting(extent);
        }

        /// <summary>
        /// The colour component the per-component editors currently show. It falls back to
        /// PixelTypeComponent.Value while m_colorComponent is not yet built or has no selection,
        /// which makes it safe to use in the initializers that run before the component list is
        /// filled.
        /// </summary>
        private IPixelTypeComponent CurrentComponent => m_colorComponent?.SelectedTypedOption?.Value ??
                                                        PixelTypeComponent.Value;

        /// <summary>
        /// Inverted thresholds are stored per component, so the description changes whenever
        /// CurrentComponent is in Operation.InvertedThresholds.
        /// </summary>
        private String GetIntensityRangeDescription() =>
            Operation.InvertedThresholds.Contains(CurrentComponent)
                ? "This method uses two thresholds to define the range of intensities to segment.\nEverything inside of this range is neglected."
                : "This method uses two thresholds to define the range of intensities to segment.\nEverything outside of this range is neglected.";

        /// <summary>
        /// A range marked as inverted for the current component is drawn as Outside; any other
        /// range is drawn as Inside.
        /// </summary>
        private SelectionRange GetSelectionRange() => Operation.InvertedThresholds.Contains(CurrentComponent)
            ? SelectionRange.Outside
            : SelectionRange.Inside;

        /// <summary>
        /// The pre-fill radius, shape and voxel controls appear only when the feature toggle is on
        /// and the pre-fill modification is active.
        /// </summary>
        private bool PreMorphologyVisible()
        {
            if (m_accessToZENParameters && Operation.PreMorphologyActive) return true;
            return false;
        }

        /// <summary>
        /// The hole size control appears only when the toggle is on, holes are filled (AllowHoles
        /// false), and filling is limited to holes Below a size.
        /// </summary>
        private bool InclusionSizeVisible()
        {
            if (m_accessToZENParameters && !Operation.AllowHoles &&
                Operation.InclusionFilling == InclusionFillingMode.Below) return true;
            return false;
        }

        /// <summary>
        /// Post-fill refinement only makes sense once holes are filled, so it requires the toggle,
        /// AllowHoles false and the post-fill stage being active.
        /// </summary>
        private bool PostMorphologyVisible()
        {
            if (m_accessToZENParameters && !Operation.AllowHoles && Operation.PostMorphologyActive) return true;
            return false;
        }

        /// <summary>
        /// Builds all models in a fixed order, then lists them in Items, whose order is the order
        /// of the panel. The kernel and pixel type adapters are created last because they need
        /// models and the channel adapter from all four groups.
        /// </summary>
        private void InitializeProperties()
        {
            // InitializeInputs must come first: later steps pass m_channelAdapter to their tool
            // models and adapters.
            InitializeInputs();
            InitializeParameters();
            InitializeModifications();
            InitializeFilters();

            // The separator objects only group the items visually. The Modifications separator
            // shares the toggle's visibility, so the heading disappears together with its
            // controls.
            base.Items = new PropertyModelBase[]
            {
                m_method,
                new SeparatorModel { Id = "input",      Name = "Input" },
                m_channel,
                m_parents,
                new SeparatorModel { Id = "parameters", Name = "Parameters" },
                m_brightObjects,
                m_thresholdType,
                m_diameter,
                m_localThreshold,
                m_thinning,
                m_quantile,
                m_quantileRange,
                m_useHSI,
                m_colorComponent,
                m_invertedRange,
                m_thresholdRange,
                m_threshold,
                m_preparationRange,
                new SeparatorModel
                {
                    Id = "modifiers", Name = "Modifications", IsVisible = m_accessToZENParameters, IsAdvanced = true
                },
                m_preMorphologyType,
                m_preMorphologyInVoxels,
                m_preMorphologyRadius,
                m_preMorphologyShape,
                m_inclusionFilling,
                m_inclusionSize,
                m_postMorphologyType,
                m_postMorphologyInVoxels,
                m_postMorphologyRadius,
                m_postMorphologyShape,
                new SeparatorModel { Id = "Filter", Name = "Filter", IsAdvanced = true },
                m_objectSize,
                m_coreThreshold,
            };

            // Collects the Tools of every item, so each model's Tools array must be set before
            // this line.
            m_toolsAdapter.AddTools(Items);

            // One kernel adapter serves the diameter and both morphology radii. It is bound to the
            // primary input port's extent.
            m_kernelAdapter = new KernelAdapter(Operation, Operation.GetPrimaryInputPort(), new[]
                {m_diameter, m_preMorphologyRadius, m_postMorphologyRadius});

            // The pixel type adapter follows the selected channel, and a pixel type change
            // rebuilds the colour component list and the visibility that depends on it.
            m_pixelTypeAdapter = new PixelTypeAdapter(m_preview.ViewerContext, m_channelAdapter);
            m_pixelTypeAdapter.PixelTypeChanged += (s, e) => { UpdateColorComponents(); };
        }

        /// <summary>
        /// Creates the method selector and the channel and parents inputs. Each input model is
        /// paired with an InputAdapter that fills its options from a port and maps the selection
        /// back to InputIdentifier values.
        /// </summary>
        private void InitializeInputs()
        {
            // The initial selection comes from Operation.Method. A string that matches no option
            // shows the first entry, Simple, without changing the operation.
            m_method = new OptionsPropertyModel<string>
            {
                Id = "Method",
                Name = "Method",
                Description = "Select the threshold method to apply.",
                GroupOptions = true,
                AvailableTypedOptions = SegmentationMethodOptions,
                SelectedTypedOption = SegmentationMethodOptions.FindMatchingOrFirst(Operation.Method)
            };
            // Changing the method alters the visibility of nearly every parameter, so after the
            // operation is updated the handler calls OperationChanged to refresh the whole panel.
            m_method.PropertyChanged += Update(e =>
            {
                Operation.Method = m_method.SelectedTypedOption.Value;
                OperationChanged(nameof(IntensityThresholdSegmentationOperation.Method));
            });

            // Exactly one channel can be chosen (MaximumNumberOfOptions = 1).
            m_channel = new MultipleOptionsPropertyModel<InputIdentifier>
            {
                Id = "Channel",
                Name = "Channel",

                OptionType = "Channel",
                Description = "Select the channel that will be used for analysis.",
                MaximumNumberOfOptions = 1
            };

            // The primary input port supplies the channel choices, and the current operation
            // channel is preselected.
            m_channelAdapter = new InputAdapter(Operation.GetPrimaryInputPort(), m_channel)
            {
                SelectedInputs = new[] {Operation.Channel}
            };
            // An empty selection stores null into Operation.Channel, since FirstOrDefault yields
            // null for an empty list.
            m_channel.PropertyChanged += Update(nameof(MultipleOptionsPropertyModel<InputIdentifier>.SelectedTypedOptions),
                e => { Operation.Channel = m_channelAdapter.SelectedInputs?.FirstOrDefault(); });

            // Parents are optional (minimum 0, maximum 1) and are shown only when the feature
            // toggle is on.
            m_parents = new MultipleOptionsPropertyModel<InputIdentifier>
            {
                Id = "Parents",
                Name = "Parents",

                OptionType = "Input",
                Description = "Assign parents to detect only segments within the shapes of the parents.",
                IsAdvanced = true,
                IsVisible = m_accessToZENParameters,

                MinimumNumberOfOptions = 0,
                MaximumNumberOfOptions = 1
            };

            // Parents come from the operation's second input port, not the primary one.
            m_parentsAdapter = new InputAdapter(Operation.InputPorts[1], m_parents)
            {
                SelectedInputs = new[] {Operation.Parents}
            };
            // Clearing the parents selection writes null, so segmentation is no longer limited to
            // parent shapes.
            m_parents.PropertyChanged += Update(nameof(MultipleOptionsPropertyModel<InputIdentifier>.SelectedTypedOptions),
                e => { Operation.Parents = m_parentsAdapter.SelectedInputs?.FirstOrDefault(); });
        }

        /// <summary>
        /// Creates the threshold parameter models. Their change handlers refer to models created
        /// further down, which works because the handlers only run after construction has finished.
        /// </summary>
        private void InitializeParameters()
        {
            // Shown for every method except Range and QuantileRange (see RequiresObjectType).
            m_brightObjects = new OptionsPropertyModel<bool>
            {
                Id = "BrightObjects",
                Name = "Object type",
                Description =
                    "Select whether to threshold below or above.\nBright will segment all intensities above the threshold.\nDark will segment all intensities below the threshold.",
                IsVisible = RequiresObjectType(),
                AvailableTypedOptions = ObjectTypes,
                SelectedTypedOption = ObjectTypes.FindMatchingOrFirst(Operation.BrightObjects)
            };
            // Flipping the object type changes which side of the threshold is highlighted in the
            // preview and moves the core threshold bounds. For example, with Simple and a
            // threshold of 100, bright objects allow core values from 100 upward and dark objects
            // up to 100.
            m_brightObjects.PropertyChanged += Update(nameof(m_brightObjects.SelectedTypedOption), e =>
            {
                Operation.BrightObjects = m_brightObjects.SelectedTypedOption.Value;
                // Inside highlights intensities at or above the threshold for bright objects;
                // Outside is used for dark objects.
                m_quantile.SelectionRange = Operation.BrightObjects ? SelectionRange.Inside : SelectionRange.Outside;
                m_threshold.SelectionRange = Operation.BrightObjects ? SelectionRange.Inside : SelectionRange.Outside;

                var (minimum, maximum) = GetCoreRange();
                m_coreThreshold.Minimum = minimum;
                m_coreThreshold.Maximum = maximum;
            });

            // The toggle picks the longer thresholder list once, at construction. UpdateParameters
            // later matches against m_thresholdType.AvailableTypedOptions, so it stays consistent
            // with that choice.
            var histrogramThresholds = m_accessToZENParameters ? HistogramThresholdersZen : HistogramThresholders;
            // Only the Auto method uses a histogram thresholder. A stored type missing from the
            // short list shows the first entry, Otsu.
            m_thresholdType = new OptionsPropertyModel<HistogramThresholdType>
            {
                Id = "ThresholdType",
                Name = "Thresholder",
                Description = ThresholdViewModel.GetThresholderDescriptions(m_accessToZENParameters),
                IsAdvanced = true,
                IsVisible = Operation.Method == "Auto",
                AvailableTypedOptions = histrogramThresholds,
                SelectedTypedOption = histrogramThresholds.FindMatchingOrFirst(Operation.ThresholdType)
            };
            m_thresholdType.PropertyChanged += Update(nameof(m_thresholdType.SelectedTypedOption),
                e => Operation.ThresholdType = m_thresholdType.SelectedTypedOption.Value);

            // The diameter is held in micrometres. Its minimum of one kernel unit matches
            // DefaultModificationSize, and 255 is the upper bound.
            m_diameter = new KernelPropertyModel
            {
                Id = "Diameter",
                Name = "Diameter",
                Description =
                    "Select the size of the structures to be preserved.\nIt describes the size of the local neighborhood for calculating the mean.",
                MinimumKernelSize = DefaultModificationSize,
                MaximumKernelSize = 255,
                KernelSizeInMicroMeters = Operation.Diameter,
                IsVisible = RequiresDiameter()
            };
            // The kernel tool lets the user set the diameter interactively; the same model is also
            // handed to m_kernelAdapter in InitializeProperties.
            m_diameter.Tools = new IToolModel[]
            {
                new KernelToolModel(m_diameter)
            };
            m_diameter.PropertyChanged += Update(nameof(m_diameter.KernelSizeInMicroMeters),
                e => Operation.Diameter = m_diameter.KernelSizeInMicroMeters);

            // Used only by the adaptive mean method. The value is an intensity offset added to or
            // subtracted from the local mean, depending on the object type.
            m_localThreshold = new IntensityDifferencePropertyModel
            {
                Id = "LocalThreshold",
                Name = "Local threshold",
                SelectionRange = SelectionRange.Inside,
                Description =
                    "Selects a minimum intensity difference a pixel needs to have above/below the mean to be segmented.\nIt basically increases (bright objects) or decreases (dark objects) the mean by the intensity difference.",
                IsVisible = Operation.Method == "MeanVarianceLocal",
                Value = Operation.LocalThreshold
            };
            // The tool and the adapter both take m_channelAdapter, so the picked intensity
            // difference refers to the currently selected channel.
            m_localThreshold.Tools = new IToolModel[]
            {
                new IntensityDifferenceToolModel(Operation, m_localThreshold, m_channelAdapter)
            };
            m_localThresholdAdapter = new IntensityDifferenceAdapter(
                m_preview.ViewerContext,
                m_localThreshold,
                m_channelAdapter,
                base.PropertyViewLayoutContainer);
            m_localThreshold.PropertyChanged += Update(nameof(m_localThreshold.Value),
                e => { Operation.LocalThreshold = m_localThreshold.Value; });

            // Thinning is another adaptive-mean-only parameter, stored as a percentage.
            m_thinning = new PercentagePropertyModel
            {
                Id = "Thinning",
                Name = "Thinning",
                Description =
                    "This parameter steers the thickness of the structures to be segmented.\nThe higher the parameter the thinner the structures.",
                IsVisible = Operation.Method == "MeanVarianceLocal",
                Value = Operation.Thinning
            };
            m_thinning.PropertyChanged += Update(nameof(m_thinning.Value),
                e => Operation.Thinning = m_thinning.Value);

            // Single percentile for the Quantile method, highlighted Inside or Outside in the same
            // way as m_threshold.
            m_quantile = new PercentagePropertyModel
            {
                Id = "Quantile",
                Name = "Percentile",
                Description = "Select the percentile to determine the threshold.",
                SelectionRange = Operation.BrightObjects ? SelectionRange.Inside : SelectionRange.Outside,
                IsVisible = Operation.Method == "Quantile",
                Value = Operation.Quantile
            };
            m_quantile.PropertyChanged += Update(nameof(m_quantile.Value),
                e => Operation.Quantile = m_quantile.Value);

            // The lower and upper percentiles are written separately, so each bound can change on
            // its own.
            m_quantileRange = new PercentageRangePropertyModel
            {
                Id = "UpperQuantile",
                Name = "Percentile",
                Description = "Select the percentiles to determine the thresholds.",
                IsVisible = Operation.Method == "QuantileRange",
                LowerValue = Operation.LowerQuantile,
                UpperValue = Operation.UpperQuantile
            };
            // The switch ignores every property name except the two values, so changes to
            // visibility or description never touch the operation.
            m_quantileRange.PropertyChanged += Update(e =>
            {
                switch (e.PropertyName)
                {
                    case nameof(m_quantileRange.LowerValue):
                        Operation.LowerQuantile = m_quantileRange.LowerValue;
                        break;
                    case nameof(m_quantileRange.UpperValue):
                        Operation.UpperQuantile = m_quantileRange.UpperValue;
                        break;
                }
            });

            // Switches thresholding to the HSI colour space. The control is only visible for RGB
            // pixel types with Simple or Range (see UpdateColorComponents).
            m_useHSI = new BooleanPropertyModel
            {
                Id = "UseHSI",
                Name = "Use HSI",
                Description = "Use the HSI color space instead of RGB for thresholding.",
                Value = Operation.UseHSI
            };
            // The component list must be rebuilt after UseHSI changes, because each RGB component
            // is replaced by its HSI counterpart when HSI is on.
            m_useHSI.PropertyChanged += Update(e =>
            {
                Operation.UseHSI = m_useHSI.Value;
                UpdateColorComponents();

                OnPropertyChanged(nameof(IntensityThresholdSegmentationOperation.UseHSI));
            });

            // Selects which colour component the threshold editors show; thresholding uses all
            // components. The list starts as the single Value entry and UpdateColorComponents
            // replaces it.
            m_colorComponent = new OptionsPropertyModel<IPixelTypeComponent>
            {
                Id = "CurrentComponent",
                Name = "Component",
                Description = "Select the color component to configure. All components are used for thresholding.",
                AvailableTypedOptions = SingleComponent,
                SelectedTypedOption = SingleComponent.FirstOrDefault()
            };
            // A new component reloads all controls through OperationChanged, so the threshold and
            // inversion editors show the values stored for that component.
            m_colorComponent.PropertyChanged +=
                Update(nameof(m_colorComponent.SelectedTypedOption), e => OperationChanged("CurrentComponent"));

            // Only the Range method has an inversion option, and it is read and written for
            // CurrentComponent alone.
            m_invertedRange = new BooleanPropertyModel
            {
                Id = "InvertedThresholds",
                Name = "Invert threshold range",
                Description =
                    "Invert the threshold range for the component. Everything outside the threshold range will be segmented, everything inside will be neglected.",
                IsVisible = RequiresRange(),
                Value = Operation.InvertedThresholds.Contains(CurrentComponent)
            };
            // After the operation's per-component inversion set is updated, the range editor's
            // text and highlight are recomputed, since both depend on that set.
            m_invertedRange.PropertyChanged += Update(e =>
            {
                Operation.InvertedThresholds.Set(CurrentComponent, m_invertedRange.Value);
                Operation.NotifyPropertiesChanged();

                m_thresholdRange.Description = GetIntensityRangeDescription();
                m_thresholdRange.SelectionRange = GetSelectionRange();
            });

            // The range editor shows the bounds stored for CurrentComponent. GetValueOrNaN yields
            // NaN for a component that has no stored entry.
            m_thresholdRange = new IntensityRangePropertyModel
            {
                Id = "UpperThreshold",
                Name = "Threshold",
                Description = GetIntensityRangeDescription(),
                SelectionRange = GetSelectionRange(),
                IsVisible = RequiresRange(),
                LowerValue = Operation.LowerThreshold.GetValueOrNaN(CurrentComponent),
                UpperValue = Operation.UpperThreshold.GetValueOrNaN(CurrentComponent),
            };
            // The intensity tool picks values from the image of the channel currently selected in
            // m_channelAdapter.
            m_thresholdRange.Tools = new IToolModel[]
            {
                new IntensityToolModel(Operation, m_thresholdRange, m_channelAdapter)
            };
            // Unlike the local threshold adapter, this one also takes m_colorComponent, so the
            // preview can follow the selected component.
            m_thresholdRangeAdapter = new IntensityAdapter(
                m_preview.ViewerContext,
                m_thresholdRange,
                m_channelAdapter,
                base.PropertyViewLayoutContainer,
                m_colorComponent);
            // Writes the changed bound under CurrentComponent and notifies the operation. Other
            // property names, such as Description or SelectionRange set by the inversion handler,
            // leave changed false and skip the core range update.
            m_thresholdRange.PropertyChanged += Update(e =>
            {
                bool changed = false;

                switch (e.PropertyName)
                {
                    case nameof(m_thresholdRange.LowerValue):
                        Operation.LowerThreshold[CurrentComponent] = m_thresholdRange.LowerValue;
                        changed = true;
                        Operation.NotifyPropertiesChanged();
                        break;
                    case nameof(m_thresholdRange.UpperValue):
                        Operation.UpperThreshold[CurrentComponent] = m_thresholdRange.UpperValue;
                        changed = true;
                        Operation.NotifyPropertiesChanged();
                        break;
                }

                // The core bounds in GetCoreRange read only the single-channel Value entry, so
                // they are refreshed only when that component was edited.
                if (CurrentComponent.IsValue() && changed)
                {
                    var (minimum, maximum) = GetCoreRange();
                    m_coreThreshold.Minimum = minimum;
                    m_coreThreshold.Maximum = maximum;
                }
            });

            // Single threshold for the Simple method. The value shown is the one stored for
            // CurrentComponent, or NaN when that component has none.
            m_threshold = new IntensityPropertyModel
            {
                Id = "Threshold",
                Name = "Threshold",
                Description = "Select the threshold for segmentation.",
                SelectionRange = Operation.BrightObjects ? SelectionRange.Inside : SelectionRange.Outside,
                IsVisible = (Operation.Method == "Simple"),
                Value = Operation.Threshold.GetValueOrNaN(CurrentComponent)
            };
            m_threshold.Tools = new IToolModel[]
            {
                new IntensityToolModel(Operation, m_threshold, m_channelAdapter)
            };
            m_thresholdAdapter = new IntensityAdapter(
                m_preview.ViewerContext,
                m_threshold,
                m_channelAdapter,
                base.PropertyViewLayoutContainer,
                m_colorComponent);
            // As with the range, the value is stored per component. The core threshold limits
            // follow only when the single-channel component changes.
            m_threshold.PropertyChanged += Update(nameof(m_threshold.Value), e =>
            {
                Operation.Threshold[CurrentComponent] = m_threshold.Value;
                Operation.NotifyPropertiesChanged();

                if (CurrentComponent.IsValue())
                {
                    var (minimum, maximum) = GetCoreRange();
                    m_coreThreshold.Minimum = minimum;
                    m_coreThreshold.Maximum = maximum;
                }
            });

            // Chooses whether a computed threshold applies per plane, per time point or to the
            // whole image set. It is shown only for methods that derive their threshold from the
            // data (Auto, Quantile, QuantileRange).
            m_preparationRange = new OptionsPropertyModel<PreparationRange>
            {
                Id = "PreparationRange",
                Name = "Range",
                Description =
                    "Select the extent of the input data for the percentile evaluation.\nPlane: For each plane of the image set an individual threshold is calculated.\nTime point: For each time point of the the image set an individual threshold is calculated.\nImage set: Only one threshold is calculated for the whole image set.",
                IsAdvanced = true,
                IsVisible = RequiresPreparationRange(),
                AvailableTypedOptions = PreparationRangeExtensions.PreparationOptions,
                SelectedTypedOption =
                    PreparationRangeExtensions.PreparationOptions.FindMatchingOrFirst(Operation.PreparationRange)
            };
            m_preparationRange.PropertyChanged += Update(nameof(m_preparationRange.SelectedTypedOption),
                e => Operation.PreparationRange = m_preparationRange.SelectedTypedOption.Value);
        }

        /// <summary>
        /// Creates the morphology and hole filling models. Radii are shown in micrometres but may
        /// be stored in voxels, so each stage converts with the finer of the X and Y pixel sizes.
        /// </summary>
        private void InitializeModifications()
        {
            // The preview port's extent sets the conversion factor; with no extent,
            // PixelSize.Default is used instead.
            var pixelSize = Operation.GetPreviewInputPort().Extent?.PixelSize ?? PixelSize.Default;
            // The smaller of X and Y makes one voxel equal to the finest in-plane step. For
            // example, pixel sizes 0.5 and 0.4 give 0.4.
            var pixelSizeXY = Math.Min(pixelSize.X, pixelSize.Y);

            // Pre-fill modification can be switched off via IsActive (CanBeDeactivated). Switching
            // it on or off shows or hides its radius, shape and voxel controls.
            m_preMorphologyType = new OptionsPropertyModel<ThresholdMorphologyType>
            {
                Id = "PreMorphologyType",
                Name = "Adjust objects",
                CanBeDeactivated = true,
                Description = "Which morphological modification to apply to the found objects before filling holes.",
                IsAdvanced = true,
                IsVisible = m_accessToZENParameters,
                AvailableTypedOptions = MorphologyTypes,
                SelectedTypedOption = MorphologyTypes.FindMatchingOrFirst(Operation.PreMorphologyType),
                IsActive = Operation.PreMorphologyActive
            };
            // The selected type and the active flag are separate property names, and each is
            // written to its own operation field.
            m_preMorphologyType.PropertyChanged += Update(e =>
            {
                switch (e.PropertyName)
                {
                    case nameof(m_preMorphologyType.SelectedTypedOption):
                        Operation.PreMorphologyType = m_preMorphologyType.SelectedTypedOption.Value;
                        break;
                    case nameof(m_preMorphologyType.IsActive):
                        Operation.PreMorphologyActive = m_preMorphologyType.IsActive;
                        // The three dependent controls share one visibility computed from the
                        // feature toggle and the active flag.
                        m_preMorphologyRadius.IsVisible =
                            m_preMorphologyShape.IsVisible =
                                m_preMorphologyInVoxels.IsVisible = PreMorphologyVisible();
                        break;
                }
            });

            // Decides the unit of Operation.PreMorphologyRadius. The panel always displays
            // micrometres.
            m_preMorphologyInVoxels = new BooleanPropertyModel
            {
                Id = "PreMorphologyDefinedInVoxels",
                Name = "In voxels",
                Description = "Select whether the radius is saved in voxels or world space.",
                IsAdvanced = true,
                IsVisible = PreMorphologyVisible(),
                Value = Operation.PreMorphologyDefinedInVoxels
            };
            // Switching units rewrites the stored radius from the displayed micrometre value. For
            // example, 1.2 µm with a pixel size of 0.4 is stored as 3 voxels when switched on, and
            // as 1.2 when switched off.
            m_preMorphologyInVoxels.PropertyChanged += Update(e =>
            {
                Operation.PreMorphologyDefinedInVoxels = m_preMorphologyInVoxels.Value;

                if (Operation.PreMorphologyDefinedInVoxels)
                    Operation.PreMorphologyRadius = m_preMorphologyRadius.KernelSizeInMicroMeters /
                                                    m_preMorphologyRadius.PixelSize;
                else
                    Operation.PreMorphologyRadius = m_preMorphologyRadius.KernelSizeInMicroMeters;
            });

            // The initial display converts a voxel radius back to micrometres: 3 voxels at 0.4 µm
            // show as 1.2 µm. Rounding is Math.Round.
            m_preMorphologyRadius = new KernelPropertyModel
            {
                Id = "PreMorphologyRadius",
                Name = "      Radius",
                MinimumKernelSize = DefaultModificationSize,
                MaximumKernelSize = 255,
                PixelSize = pixelSizeXY,
                Description = "The amount of modification to perform.",
                Rounding = Math.Round,
                IsAdvanced = true,
                IsVisible = PreMorphologyVisible(),
                KernelSizeInMicroMeters = Operation.PreMorphologyDefinedInVoxels
                    ? Operation.PreMorphologyRadius * pixelSizeXY
                    : Operation.PreMorphologyRadius
            };
            m_preMorphologyRadius.Tools = new IToolModel[]
            {
                new KernelToolModel(m_preMorphologyRadius)
            };
            // In voxel mode a pixel size change also rewrites the stored radius, because the voxel
            // count depends on it. A world-space radius does not depend on it, so that case is
            // ignored.
            m_preMorphologyRadius.PropertyChanged += Update(e =>
            {
                // The else belongs to the inner if: for a matching property name, voxel mode
                // stores micrometres divided by pixel size, and world mode stores micrometres.
                if (e.PropertyName == nameof(m_preMorphologyRadius.KernelSizeInMicroMeters) ||
                    (Operation.PreMorphologyDefinedInVoxels && e.PropertyName == nameof(m_preMorphologyRadius.PixelSize)))
                    if (Operation.PreMorphologyDefinedInVoxels)
                        Operation.PreMorphologyRadius = m_preMorphologyRadius.KernelSizeInMicroMeters /
                                                        m_preMorphologyRadius.PixelSize;
                    else
                        Operation.PreMorphologyRadius = m_preMorphologyRadius.KernelSizeInMicroMeters;
            });

            // Shape of the structuring element for the pre-fill stage, shown with the radius.
            m_preMorphologyShape = new OptionsPropertyModel<StructuringElement>
            {
                Id = "PreMorphologyShape",
                Name = "      Shape",
                Description = "The shape to use for the modification.",
                IsAdvanced = true,
                IsVisible = PreMorphologyVisible(),
                AvailableTypedOptions = ShapeValues,
                SelectedTypedOption = ShapeValues.FindMatchingOrFirst(Operation.PreMorphologyShape)
            };
            m_preMorphologyShape.PropertyChanged += Update(nameof(m_preMorphologyShape.SelectedTypedOption), e =>
                Operation.PreMorphologyShape = m_preMorphologyShape.SelectedTypedOption.Value);

            // The active flag is the inverse of Operation.AllowHoles, so activating Fill Holes
            // means holes are not allowed and will be filled.
            m_inclusionFilling = new OptionsPropertyModel<InclusionFillingMode>
            {
                Id = "InclusionFilling",
                Name = "Fill Holes",
                Description = "Select which holes to fill.",
                IsAdvanced = true,
                IsVisible = m_accessToZENParameters,
                CanBeDeactivated = true,
                AvailableTypedOptions = InclusionHandlings,
                SelectedTypedOption = InclusionHandlings.FindMatchingOrFirst(Operation.InclusionFilling),
                IsActive = !Operation.AllowHoles
            };
            // A change of fill mode affects only the hole size visibility. Toggling filling also
            // shows or hides the whole post-fill stage, which only applies when holes are filled.
            m_inclusionFilling.PropertyChanged += Update(e =>
            {
                switch (e.PropertyName)
                {
                    case (nameof(m_inclusionFilling.SelectedTypedOption)):
                        Operation.InclusionFilling = m_inclusionFilling.SelectedTypedOption.Value;
                        m_inclusionSize.IsVisible = InclusionSizeVisible();
                        break;
                    case (nameof(m_inclusionFilling.IsActive)):
                        // The inversion is kept here: an active Fill Holes control stores
                        // AllowHoles as false.
                        Operation.AllowHoles = !m_inclusionFilling.IsActive;
                        m_inclusionSize.IsVisible = InclusionSizeVisible();
                        // The post-fill type selector depends only on the toggle and on filling.
                        // Its radius, shape and voxel controls additionally need the stage to be
                        // active.
                        m_postMorphologyType.IsVisible = m_accessToZENParameters && !Operation.AllowHoles;
                        m_postMorphologyRadius.IsVisible =
                            m_postMorphologyShape.IsVisible =
                                m_postMorphologyInVoxels.IsVisible = PostMorphologyVisible();


                        break;
                }
            });

            // The hole size is edited as a unit setting whose unit type cannot be switched, and it
            // is stored through Operation.InclusionSizeAsUnitSetting.
            m_inclusionSize = new UnitSettingPropertyModel
            {
                Id = "InclusionSize",
                Name = "      Hole Size",
                Description = "Select the size of the holes to be filled.",
                UnitTypeChangeable = false,
                IsVisible = InclusionSizeVisible(),
                Value = Operation.InclusionSizeAsUnitSetting
            };
            m_inclusionSize.Tools = new IToolModel[]
            {
                new UnitSettingToolModel(m_inclusionSize)
            };
            // Only the Value property is written back; visibility changes made by the fill handler
            // do not reach the operation.
            m_inclusionSize.PropertyChanged += Update(nameof(m_inclusionSize.Value),
                e => Operation.InclusionSizeAsUnitSetting = m_inclusionSize.Value);

            // Post-fill refinement is shown only when holes are filled. It mirrors the pre-fill
            // stage with its own operation fields.
            m_postMorphologyType = new OptionsPropertyModel<ThresholdMorphologyType>
            {
                Id = "PostMorphologyType",
                Name = "Refine objects",
                Description = "Which morphological modification to apply to the found objects after holes were filled.",
                IsAdvanced = true,
                CanBeDeactivated = true,
                IsActive = Operation.PostMorphologyActive,
                IsVisible = m_accessToZENParameters && !Operation.AllowHoles,
                AvailableTypedOptions = MorphologyTypes,
                SelectedTypedOption = MorphologyTypes.FindMatchingOrFirst(Operation.PostMorphologyType),
            };
            // The handler has the same structure as the pre-fill handler, but visibility uses
            // PostMorphologyVisible, which also requires holes to be filled.
            m_postMorphologyType.PropertyChanged += Update(e =>
            {
                switch (e.PropertyName)
                {
                    case nameof(m_postMorphologyType.SelectedTypedOption):
                        Operation.PostMorphologyType = m_postMorphologyType.SelectedTypedOption.Value;
                        break;
                    case nameof(m_postMorphologyType.IsActive):
                        Operation.PostMorphologyActive = m_postMorphologyType.IsActive;
                        m_postMorphologyRadius.IsVisible =
                            m_postMorphologyShape.IsVisible =
                                m_postMorphologyInVoxels.IsVisible = PostMorphologyVisible();
                        break;
                }
            });

            // Unit switch for Operation.PostMorphologyRadius, handled the same way as the pre-fill
            // stage.
            m_postMorphologyInVoxels = new BooleanPropertyModel
            {
                Id = "PostMorphologyDefinedInVoxels",
                Name = "In voxels",
                Description = "Select whether the radius is saved in voxels or world space.",
                IsAdvanced = true,
                IsVisible = PostMorphologyVisible(),
                Value = Operation.PostMorphologyDefinedInVoxels
            };
            // The stored radius is recomputed from the displayed micrometres in the newly chosen
            // unit.
            m_postMorphologyInVoxels.PropertyChanged += Update(e =>
            {
                Operation.PostMorphologyDefinedInVoxels = m_postMorphologyInVoxels.Value;

                if (Operation.PostMorphologyDefinedInVoxels)
                    Operation.PostMorphologyRadius = m_postMorphologyRadius.KernelSizeInMicroMeters /
                                                     m_postMorphologyRadius.PixelSize;
                else
                    Operation.PostMorphologyRadius = m_postMorphologyRadius.KernelSizeInMicroMeters;
            });

            // Voxel radii are converted to micrometres for display using the finer in-plane pixel
            // size, just as in the pre-fill stage.
            m_postMorphologyRadius = new KernelPropertyModel
            {
                Id = "PostMorphologyRadius",
                Name = "      Radius",
                MinimumKernelSize = DefaultModificationSize,
                MaximumKernelSize = 255,
                PixelSize = pixelSizeXY,
                Description = "The amount of modification to perform.",
                Rounding = Math.Round,
                IsAdvanced = true,
                IsVisible = PostMorphologyVisible(),
                KernelSizeInMicroMeters = Operation.PostMorphologyDefinedInVoxels
                    ? Operation.PostMorphologyRadius * pixelSizeXY
                    : Operation.PostMorphologyRadius
            };
            m_postMorphologyRadius.Tools = new IToolModel[]
            {
                new KernelToolModel(m_postMorphologyRadius)
            };
            // Here too the else belongs to the inner if. Pixel size changes matter only in voxel
            // mode.
            m_postMorphologyRadius.PropertyChanged += Update(e =>
            {
                if (e.PropertyName == nameof(m_postMorphologyRadius.KernelSizeInMicroMeters) ||
                    (Operation.PostMorphologyDefinedInVoxels && e.PropertyName == nameof(m_postMorphologyRadius.PixelSize)))
                    if (Operation.PostMorphologyDefinedInVoxels)
                        Operation.PostMorphologyRadius = m_postMorphologyRadius.KernelSizeInMicroMeters /
                                                         m_postMorphologyRadius.PixelSize;
                    else
                        Operation.PostMorphologyRadius = m_postMorphologyRadius.KernelSizeInMicroMeters;
            });

            // Structuring element shape for the post-fill stage.
            m_postMorphologyShape = new OptionsPropertyModel<StructuringElement>
            {
                Id = "PostMorphologyShape",
                Name = "      Shape",
                Description = "The shape to use for the modification.",
                IsAdvanced = true,
                IsVisible = PostMorphologyVisible(),
                AvailableTypedOptions = ShapeValues,
                SelectedTypedOption = ShapeValues.FindMatchingOrFirst(Operation.PostMorphologyShape)
            };
            m_postMorphologyShape.PropertyChanged += Update(nameof(m_postMorphologyShape.SelectedTypedOption),
                e => Operation.PostMorphologyShape = m_postMorphologyShape.SelectedTypedOption.Value);
        }

        /// <summary>
        /// Creates the object size filter and the core threshold. The core threshold's limits come
        /// from the current thresholds through GetCoreRange.
        /// </summary>
        private void InitializeFilters()
        {
            // The size filter can be switched off. Its range and its active flag are separate
            // operation fields.
            m_objectSize = new UnitRangeSettingPropertyModel
            {
                Id = "ObjectSize",
                Name = "Object Size",
                Description = "Enable this option to detect segments whose size fit in the configured range.\nYou can switch between three different size calculations:\nDiameter: Filters segments based on the longest side of their 2D Oriented Bounds.\nArea: Filters segments based on the area of their Projection (XY/Z).\nVolume: Filters segments based on their Volume.",
                CanBeDeactivated = true,
                IsActive = Operation.ObjectSizeFilterActive,
                IsAdvanced = true,
                Value = Operation.ObjectSize
            };
            m_objectSize.Tools = new IToolModel[]
            {
                new UnitSettingToolModel(m_objectSize)
            };
            // Range edits and activation are handled separately, so disabling the filter keeps the
            // configured range.
            m_objectSize.PropertyChanged += Update(e =>
            {
                switch (e.PropertyName)
                {
                    case (nameof(m_objectSize.Value)):
                        Operation.ObjectSize = m_objectSize.Value;
                        break;
                    case (nameof(m_objectSize.IsActive)):
                        Operation.ObjectSizeFilterActive = m_objectSize.IsActive;
                        break;
                }
            });

            // Bounds are computed before the model exists, so its minimum, maximum and visible
            // range start aligned with the segmentation threshold.
            var (minimum, maximum) = GetCoreRange();
            // At this point m_pixelTypeAdapter is still null, so RequiresCoreThreshold decides on
            // the method alone. UpdateColorComponents rechecks it once the pixel type is known.
            m_coreThreshold = new IntensityPropertyModel
            {
                Id = "CoreThreshold",
                Name = "Core Threshold",
                Description =
                    "Enable this option to detect segments that fit the configured intensity range and contain at least one pixel of the core intensity.",
                CanBeDeactivated = true,
                IsActive = Operation.UseCoreThreshold,
                IsAdvanced = true,
                Minimum = minimum,
                VisibleMinimum = minimum,
                Maximum = maximum,
                VisibleMaximum = maximum,
                Value = Operation.CoreThreshold,
                IsVisible = RequiresCoreThreshold()
            };
            m_coreThreshold.Tools = new IToolModel[]
            {
                new IntensityToolModel(Operation, m_coreThreshold, m_channelAdapter)
            };
            // Value and active flag map to CoreThreshold and UseCoreThreshold. The limits are set
            // only by this class, so they need no write-back.
            m_coreThreshold.PropertyChanged += Update(e =>
            {
                switch (e.PropertyName)
                {
                    case (nameof(m_coreThreshold.Value)):
                        Operation.CoreThreshold = m_coreThreshold.Value;
                        break;
                    case (nameof(m_coreThreshold.IsActive)):
                        Operation.UseCoreThreshold = m_coreThreshold.IsActive;
                        break;
                }
            });
            // The core intensity adapter connects the core threshold to the preview of the
            // selected channel.
            m_coreThresholdAdapter = new CoreIntensityAdapter(m_preview.ViewerContext, m_coreThreshold, m_channelAdapter);
        }

        /// <summary>
        /// Recomputes which colour controls are visible and rebuilds the component list for the
        /// current pixel type and HSI setting, keeping the previous selection where it still
        /// exists.
        /// </summary>
        private void UpdateColorComponents()
        {
            // Before the adapter reports a pixel type, uint8 is assumed, which is neither RGB nor
            // compound.
            var pixelType = m_pixelTypeAdapter?.PixelType ?? PixelType.uint8;

            var info = pixelType.Info();
            // Colour controls are offered only for the Simple and Range methods, which keep
            // thresholds per component.
            bool intensityDifferenceThreshold = Operation.Method == "Simple" || Operation.Method == "Range";

            // The HSI switch needs an RGB type, while the component selector needs any compound
            // type.
            m_useHSI.IsVisible = info.IsRGB && intensityDifferenceThreshold;
            m_colorComponent.IsVisible = info.IsCompound && intensityDifferenceThreshold;

            // The core threshold is hidden for compound pixel types, so its visibility is
            // refreshed whenever the pixel type may have changed.
            m_coreThreshold.IsVisible = RequiresCoreThreshold();

            // The previous component is saved before the list is replaced, so the same component
            // can be selected again afterwards.
            var oldComponent = m_colorComponent.SelectedTypedOption?.Value ?? PixelTypeComponent.Value;

            // Each component of a compound type becomes an option. With UseHSI, every component
            // that has an HSI counterpart is replaced by it, and any other is kept.
            if (info is ICompoundPixelTypeInformation compound)
                m_colorComponent.AvailableTypedOptions = compound.Components
                    .Select(c => Operation.UseHSI && PixelTypeComponent.BGRToHSI.TryGetValue(c, out var hsi) ? hsi : c)
                    .Select(c => new OptionItem<IPixelTypeComponent>() { Name = c.Name, Value = c })
                    .ToArray();
            else
                m_colorComponent.AvailableTypedOptions = SingleComponent;

            // After switching HSI on or off, the old component is usually gone from the list, so
            // the selection falls to the first entry instead of a match.
            m_colorComponent.SelectedTypedOption = m_colorComponent.AvailableTypedOptions.FindMatchingOrFirst(oldComponent);
        }

        /// <summary>
        /// The property name is ignored: every change refreshes all four groups, in the same order
        /// in which they were created.
        /// </summary>
        protected override void OperationChanged(string propertyName)
        {
            UpdateInputs();
            UpdateParameters();
            UpdateModifications();
            UpdateFilters();
        }

        /// <summary>
        /// Pushes method, channel and parents from the operation back into their controls and
        /// adapters.
        /// </summary>
        private void UpdateInputs()
        {
            m_method.SelectedTypedOption = SegmentationMethodOptions.FindMatchingOrFirst(Operation.Method);
            m_channelAdapter.SelectedInputs = new[] {Operation.Channel};
            m_parentsAdapter.SelectedInputs = new[] {Operation.Parents};
        }

        /// <summary>
        /// Reloads every parameter value and visibility from the operation. The colour component
        /// list is rebuilt last so that it reflects the method just loaded.
        /// </summary>
        private void UpdateParameters()
        {
            m_brightObjects.SelectedTypedOption = ObjectTypes.FindMatchingOrFirst(Operation.BrightObjects);
            // The visibility checks read Operation.Method directly, so they change with the method
            // even when the selector was set from elsewhere.
            m_brightObjects.IsVisible = RequiresObjectType();
            // Matching runs against the list chosen at construction, the long or the short one
            // depending on the toggle.
            m_thresholdType.SelectedTypedOption =
                m_thresholdType.AvailableTypedOptions.FindMatchingOrFirst(Operation.ThresholdType);
            m_thresholdType.IsVisible = Operation.Method == "Auto";
            m_diameter.KernelSizeInMicroMeters = Operation.Diameter;
            m_diameter.IsVisible = RequiresDiameter();

            m_localThreshold.Value = Operation.LocalThreshold;
            m_localThreshold.IsVisible = (Operation.Method == "MeanVarianceLocal");

            m_thinning.Value = Operation.Thinning;
            m_thinning.IsVisible = (Operation.Method == "MeanVarianceLocal");

            m_quantile.Value = Operation.Quantile;
            m_quantile.SelectionRange = Operation.BrightObjects ? SelectionRange.Inside : SelectionRange.Outside;
            m_quantile.IsVisible = (Operation.Method == "Quantile");

            m_quantileRange.LowerValue = Operation.LowerQuantile;
            m_quantileRange.UpperValue = Operation.UpperQuantile;
            m_quantileRange.IsVisible = (Operation.Method == "QuantileRange");

            m_useHSI.Value = Operation.UseHSI;

            // Per-component values are read for the component selected before
            // UpdateColorComponents runs at the end of this method.
            m_invertedRange.Value = Operation.InvertedThresholds.Contains(CurrentComponent);
            m_invertedRange.IsVisible = RequiresRange();

            // NaN appears when the current component has no stored bound, for example just after
            // switching to HSI components.
            m_thresholdRange.LowerValue = Operation.LowerThreshold.GetValueOrNaN(CurrentComponent);
            m_thresholdRange.UpperValue = Operation.UpperThreshold.GetValueOrNaN(CurrentComponent);
            m_thresholdRange.Description = GetIntensityRangeDescription();
            m_thresholdRange.SelectionRange = GetSelectionRange();
            m_thresholdRange.IsVisible = RequiresRange();

            m_threshold.Value = Operation.Threshold.GetValueOrNaN(CurrentComponent);
            m_threshold.SelectionRange = Operation.BrightObjects ? SelectionRange.Inside : SelectionRange.Outside;
            m_threshold.IsVisible = Operation.Method == "Simple";

            m_preparationRange.SelectedTypedOption =
                PreparationRangeExtensions.PreparationOptions.FindMatchingOrFirst(Operation.PreparationRange);
            m_preparationRange.IsVisible = RequiresPreparationRange();

            // The HSI and component visibility depend on the method, so they are recomputed after
            // it has been loaded.
            UpdateColorComponents();
        }

        /// <summary>
        /// Reloads both morphology stages and hole filling. Visibility is recomputed from the
        /// operation's active flags and AllowHoles.
        /// </summary>
        private void UpdateModifications()
        {
            m_preMorphologyType.SelectedTypedOption =
                MorphologyTypes.FindMatchingOrFirst(Operation.PreMorphologyType);
            m_preMorphologyType.IsActive = Operation.PreMorphologyActive;
            m_preMorphologyInVoxels.Value = Operation.PreMorphologyDefinedInVoxels;
            m_preMorphologyInVoxels.IsVisible = PreMorphologyVisible();
            // Voxel radii are converted with the model's own PixelSize, which the kernel adapter
            // may have updated, rather than with the size captured at construction.
            m_preMorphologyRadius.KernelSizeInMicroMeters = Operation.PreMorphologyDefinedInVoxels
                ? Operation.PreMorphologyRadius * m_preMorphologyRadius.PixelSize
                : Operation.PreMorphologyRadius;
            m_preMorphologyRadius.IsVisible = PreMorphologyVisible();
            m_preMorphologyShape.SelectedTypedOption = ShapeValues.FindMatchingOrFirst(Operation.PreMorphologyShape);
            m_preMorphologyShape.IsVisible = PreMorphologyVisible();

            // The active flag shows the inverse of AllowHoles, matching the fill handler.
            m_inclusionFilling.SelectedTypedOption = InclusionHandlings.FindMatchingOrFirst(Operation.InclusionFilling);
            m_inclusionFilling.IsActive = !Operation.AllowHoles;

            m_inclusionSize.Value = Operation.InclusionSizeAsUnitSetting;
            m_inclusionSize.IsVisible = InclusionSizeVisible();

            m_postMorphologyType.SelectedTypedOption =
                MorphologyTypes.FindMatchingOrFirst(Operation.PostMorphologyType);
            m_postMorphologyType.IsActive = Operation.PostMorphologyActive;
            // Post-fill selection visibility uses the same rule as in the fill handler: toggle on
            // and holes not allowed.
            m_postMorphologyType.IsVisible = m_accessToZENParameters && !Operation.AllowHoles;
            m_postMorphologyInVoxels.Value = Operation.PostMorphologyDefinedInVoxels;
            m_postMorphologyInVoxels.IsVisible = PostMorphologyVisible();
            // The same voxel to micrometre conversion as the pre-fill stage: stored voxels times
            // pixel size.
            m_postMorphologyRadius.KernelSizeInMicroMeters = Operation.PostMorphologyDefinedInVoxels
                ? Operation.PostMorphologyRadius * m_postMorphologyRadius.PixelSize
                : Operation.PostMorphologyRadius;
            m_postMorphologyRadius.IsVisible = PostMorphologyVisible();
            m_postMorphologyShape.SelectedTypedOption = ShapeValues.FindMatchingOrFirst(Operation.PostMorphologyShape);
            m_postMorphologyShape.IsVisible = PostMorphologyVisible();

        }

        /// <summary>
        /// Reloads the size filter and the core threshold. The core limits are recomputed because
        /// thresholds or method may have changed.
        /// </summary>
        private void UpdateFilters()
        {
            m_objectSize.Value = Operation.ObjectSize;
            m_objectSize.IsActive = Operation.ObjectSizeFilterActive;

            m_coreThreshold.Value = Operation.CoreThreshold;

            // A null bound from GetCoreRange leaves that side of the core threshold unlimited.
            var (minimum, maximum) = GetCoreRange();
            m_coreThreshold.Minimum = minimum;
            m_coreThreshold.Maximum = maximum;

            m_coreThreshold.IsActive = Operation.UseCoreThreshold;
            m_coreThreshold.IsVisible = RequiresCoreThreshold();
        }

        /// <summary>
        /// Builds a threshold at a fraction of the pixel type's restricted maximum. Compound types
        /// get one entry per component, plus matching entries for their HSI counterparts, so
        /// switching to HSI already finds values.
        /// </summary>
        private static IntensityThreshold DefaultThreshold(Extent? extent, double quantile)
        {
            // With no extent, a single-channel threshold of 1.0 is returned.
            if (extent is null)
                return new IntensityThreshold {Value = 1.0};

            var info = extent.PixelType.Info();
            // For example, quantile 0.5 with a restricted maximum of 255 gives 127.5.
            var value = quantile * info.MaxValueRestricted;

            // For compound types, each colour component receives the same intensity value.
            if (info is ICompoundPixelTypeInformation compound)
            {
                var thresholds = new IntensityThreshold();
                foreach (var component in compound.Components)
                {
                    thresholds[component] = value;
                    // HSI channels have their own scales, so a single intensity value would not
                    // fit them.
                    if (PixelTypeComponent.BGRToHSI.TryGetValue(component, out var hsi))
                    {
                        // Hue is scaled over 360 degrees and saturation is used as the bare
                        // fraction. For quantile 0.5 that gives 180 and 0.5, while intensity keeps
                        // the pixel value.
                        if (hsi.IsHue)
                            thresholds[hsi] = quantile * 360.0;
                        else if (hsi.IsSaturation)
                            thresholds[hsi] = quantile;
                        else
                            thresholds[hsi] = value;
                    }
                }

                return thresholds;
            }

            // Single-channel types keep the value under the Value component, which is the entry
            // GetCoreRange reads.
            return new IntensityThreshold {Value = value};
        }

        /// <summary>
        /// Default core intensity is three quarters of the restricted maximum, or 1.0 without an
        /// extent.
        /// </summary>
        private static double DefaultCoreThreshold(Extent? extent)
        {
            if (extent is null)
                return 1.0;

            var info = extent.PixelType.Info();
            return 0.75 * info.MaxValueRestricted;
        }

        /// <summary>
        /// The minimum area in pixels equals the default hole size, 10.
        /// </summary>
        private static int DefaultMinimumArea() => DefaultHoleSize;

        /// <summary>
        /// The maximum area is one percent of the full XY pixel count. For example, 1000 × 1000
        /// gives 10000. The int cast truncates, and without an extent the result is 100000.
        /// </summary>
        private static int DefaultMaximumArea(Extent? extent)
        {
            if (extent is null)
                return 100_000;

            return (int) (0.01 * extent.CompleteBounds.SizeX * extent.CompleteBounds.SizeY);
        }

        private static UnitRangeSetting DefaultUnitRangeSetting(Extent? extent)
        {
            // Initialize the default size filtering for two dimensions.
            var pixelSizeX = extent?.PixelSize.X ?? 1.0;
            var pixelSizeY = extent?.PixelSize.Y ?? 1.0;

            // Pixel counts become world areas. For example, with pixels of 0.5 × 0.5 and a 1000 ×
            // 1000 image, the range is 2.5 to 2500. Without an extent the pixel sizes default to
            // 1.0, so the counts are used unchanged.
            return new UnitRangeSetting
            {
                Type = UnitType.Area,
                LowerValue = DefaultMinimumArea() * pixelSizeX * pixelSizeY,
                UpperValue = DefaultMaximumArea(extent) * pixelSizeX * pixelSizeY
            };
        }

        /// <summary>
        /// The extent must not be null here, and InitializeOperation checks that before calling.
        /// For example, a smallest pixel size of 0.2 gives 1.6.
        /// </summary>
        private static double DefaultDiameter(Extent extent) => DefaultKernelSize * extent.PixelSize.Minimum;
        /// <summary>
        /// One twentieth of the integer range: 12.75 for uint8 and 3276.75 for UInt16. Float32 uses
        /// 0.05, and any other type, or a missing extent, falls to 10.0 through the discard arm.
        /// </summary>
        private static double DefaultMinimumSignalStrength(Extent? extent) =>
            extent?.PixelType switch
            {
                PixelType.uint8 => 255.0 / 20.0,
                PixelType.UInt16 => 65535.0 / 20.0,
                PixelType.UInt32 => 4294967295.0 / 20.0,
                PixelType.Float32 => 0.05,
                _ => 10.0
            };

        /// <summary>
        /// One pixel along the finer of X and Y. For example, pixel sizes 0.5 and 0.4 give 0.4.
        /// </summary>
        private double DefaultModificationRadius(Extent extent) =>
            DefaultModificationSize * Math.Min(extent.PixelSize.X, extent.PixelSize.Y);

        /// <summary>
        /// Ten pixels times the pixel area. For example, 0.5 × 0.5 gives 2.5.
        /// </summary>
        private double DefaultHoleSizeInWorldSpace(Extent extent) =>
            DefaultHoleSize * extent.PixelSize.X * extent.PixelSize.Y;

        /// <summary>
        /// Every method except the two range methods has an above/below choice.
        /// </summary>
        private bool RequiresObjectType()
        {
            return Operation.Method is "Simple" or "Quantile" or "Auto" or "MeanVarianceLocal" or "MeanLocal";
        }

        /// <summary>
        /// Only the Range method uses the two-bound intensity editor and its inversion option.
        /// </summary>
        private bool RequiresRange()
        {
            return Operation.Method is "Range";
        }

        /// <summary>
        /// The local methods are the ones that need a neighbourhood diameter.
        /// </summary>
        private bool RequiresDiameter()
        {
            return Operation.Method is "MeanVarianceLocal" or "MeanLocal";
        }

        /// <summary>
        /// These methods compute a threshold from the data, so the evaluation extent matters.
        /// </summary>
        private bool RequiresPreparationRange()
        {
            return Operation.Method is "Auto" or "Quantile" or "QuantileRange";
        }

        /// <summary>
        /// The core threshold applies to single-channel Simple and Range segmentation.
        /// </summary>
        private bool RequiresCoreThreshold()
        {
            // As long as the pixel type adapter is null, the pattern test is false and the method
            // decides alone.
            if (m_pixelTypeAdapter?.PixelType.Info() is ICompoundPixelTypeInformation)
                return false;

            return Operation.Method is "Simple" or "Range";
        }

        /// <summary>
        /// Bounds for the core threshold that follow the segmentation threshold, read from the
        /// single-channel Value entry.
        /// </summary>
        private (double? minimum, double? maximum) GetCoreRange()
        {
            // For bright objects the core value may not go below the threshold; for dark objects
            // it may not go above it.
            if (Operation.Method == "Simple")
            {
                if (Operation.BrightObjects)
                    return (Operation.Threshold.Value, null);

                return (null, Operation.Threshold.Value);
            }

            // Range limits the core value on both sides. For example, bounds of 50 and 200 give
            // core limits of 50 and 200.
            if (Operation.Method == "Range")
            {
                return (Operation.LowerThreshold.Value, Operation.UpperThreshold.Value);
            }

            // Other methods have no fixed intensity threshold here, so the core threshold stays
            // unbounded.
            return (null, null);
        }
    }
}
