/*
 * Builds and keeps in sync the settings panel for a background correction operation, where every
 * control is a property model bound to one field of the operation. The constructor creates the
 * preview and tools adapter, then InitializeProperties builds each model from the operation's
 * current values and hooks its PropertyChanged so that edits are written back to the operation.
 * Changes to the background type, the correction method or the normalization kind call
 * OperationChanged, which rereads every field from the operation and recomputes option lists and
 * visibility. Visibility comes from a set of predicates over ConstantInput, CorrectionMethod and
 * AdvancedNormalization. InitializeOperation separately seeds size and threshold defaults from the
 * primary input's extent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using calnera.analysis.binaryImageToImage.operations;
using calnera.analysis.core;
using calnera.analysis.imageProcessing.operations;
using calnera.analysis.imageProcessing.processing;
// using calnera.analysis.ui.generic.operations; (no such namespace; nothing of it is used here)
using calnera.analysis.ui.preview;
using calnera.analysis.ui.wpf;
using calnera.analysis.ui.wpf.adapters;
using calnera.analysis.ui.wpf.tools;
using calnera.browser.labelprovider;
using calnera.analysis.utils;
using calnera.ImageAbstraction;
using calnera.processing.settings;
using Vision.Wpf.Controls;

namespace calnera.analysis.ui.generic.voxel
{
    /// <summary>
    /// View model for one BackgroundCorrectionOperation. It owns its preview and adapters and
    /// releases them in DisposeManaged. Operation is the single source of truth: models hold copies
    /// of its values and are refreshed from it in OperationChanged.
    /// </summary>
    class BackgroundCorrectionViewModel : GenericViewModelBase<BackgroundCorrectionOperation>
    {
        #region Constants

        /// <summary>
        /// A blur diameter in pixels. InitializeOperation multiplies it by the smallest pixel size
        /// to get the micrometer value stored on the operation. For example, a pixel size of 0.2
        /// gives 30.
        /// </summary>
        public static readonly int DefaultBlurDiameter = 150;

        #endregion

        #region Class Members

        /// <summary>
        /// Created in the constructor before InitializeProperties runs, because the threshold
        /// adapter takes its viewer context. It is exposed as PreviewModel and disposed here.
        /// </summary>
        private Preview                                             m_preview;
        /// <summary>
        /// Maps the "Background" choice onto Operation.ConstantInput: "Image" stands for false and
        /// "Constant" for true.
        /// </summary>
        private static readonly OptionItem<bool>[]                  InputImageTypes              = 
        {
            new OptionItem<bool> {Name = "Image",                   Value = false},
            new OptionItem<bool> {Name = "Constant",                Value = true},
        };
        /// <summary>
        /// The reduced method list offered when ConstantInput is true. Normalization and Morphology
        /// are only available for the image kind of background.
        /// </summary>
        private static readonly OptionItem<ImageCorrectionMethod>[] ConstantImageCorrectionMethods       = 
        {
            new OptionItem<ImageCorrectionMethod> {Name = "Automatic", Value = ImageCorrectionMethod.Automatic},
            new OptionItem<ImageCorrectionMethod> {Name = "Manual",    Value = ImageCorrectionMethod.Manual}
        };
        /// <summary>
        /// The full method list for the image kind of background (ConstantInput false).
        /// GetCorrectionMethods picks between this list and the constant list.
        /// </summary>
        private static readonly OptionItem<ImageCorrectionMethod>[] VaryingImageCorrectionMethods       = 
        {
            new OptionItem<ImageCorrectionMethod> {Name = "Automatic",     Value = ImageCorrectionMethod.Automatic},
            new OptionItem<ImageCorrectionMethod> {Name = "Manual",        Value = ImageCorrectionMethod.Manual},
            new OptionItem<ImageCorrectionMethod> {Name = "Normalization", Value = ImageCorrectionMethod.Normalization},
            new OptionItem<ImageCorrectionMethod> {Name = "Morphology",    Value = ImageCorrectionMethod.Morphology},
        };
        /// <summary>
        /// The Group values are shown because the thresholder model sets GroupOptions to true. Mean
        /// is listed on its own and the rest under "Histogram based".
        /// </summary>
        private static readonly OptionItem<Thresholder>[]           Thresholders                     = 
        {
            new OptionItem<Thresholder> {Group = "Simple",          Name = "Mean",  Value = Thresholder.Mean},
            new OptionItem<Thresholder> {Group = "Histogram based", Name = "Huang", Value = Thresholder.Huang},
            new OptionItem<Thresholder> {Group = "Histogram based", Name = "Li",    Value = Thresholder.Li},
            new OptionItem<Thresholder> {Group = "Histogram based", Name = "Otsu",  Value = Thresholder.Otsu},
            new OptionItem<Thresholder> {Group = "Histogram based", Name = "Yen",   Value = Thresholder.Yen},
        };
        /// <summary>
        /// Maps the normalization choice onto Operation.AdvancedNormalization. This flag also
        /// changes the diameter bounds and hides or shows contrast and sharpness.
        /// </summary>
        private static readonly OptionItem<bool>[]                 Normalizations                    = 
        {
            new OptionItem<bool> {Name = "Adaptive histogram based", Value = false},
            new OptionItem<bool> {Name = "Advanced",                 Value = true},
        };
        /// <summary>
        /// These choices feed Operation.MorphologyOperation and are offered only when the
        /// correction method is Morphology.
        /// </summary>
        private static readonly OptionItem<MorphologyFilter>[]     MorphologyFilters                 =
        {
            new OptionItem<MorphologyFilter> {Name = "Preserve bright objects",      Value = MorphologyFilter.PreserveBright},
            new OptionItem<MorphologyFilter> {Name = "Preserve dark objects",        Value = MorphologyFilter.PreserveDark},
            new OptionItem<MorphologyFilter> {Name = "Preserve dark and bright objects", Value = MorphologyFilter.PreserveDarkAndBright},
            new OptionItem<MorphologyFilter> {Name = "Beucher gradient",             Value = MorphologyFilter.BeucherGradient},
        };
        /// <summary>
        /// These choices feed Operation.SubtractionMode. The selected value also decides the
        /// threshold selection range through ThresholdLayoutHint.
        /// </summary>
        private static readonly OptionItem<SubtractionType>[]      SubtractionTypes = 
        {
            new OptionItem<SubtractionType> {Name = "Preserve Bright",      Value = SubtractionType.PreserveBright},
            new OptionItem<SubtractionType> {Name = "Preserve Dark",        Value = SubtractionType.PreserveDark},
            new OptionItem<SubtractionType> {Name = "Preserve Both",        Value = SubtractionType.PreserveBrightAndDark}
        };        
        #endregion

        #region operation input
        /// <summary>
        /// Gathers the Tools of every model in Items. It is created in the constructor before
        /// InitializeProperties, which calls AddTools on it.
        /// </summary>
        private ToolsAdapter                                   m_toolsAdapter;
        /// <summary>
        /// Wraps the channel selection against the primary input port. It is shared with the
        /// intensity tool and the threshold adapter, so those work on the selected channels.
        /// </summary>
        private InputAdapter                                   m_channelsAdapter;
        private OptionsPropertyModel<bool>                     m_inputType;
        private OptionsPropertyModel<ImageCorrectionMethod>    m_correctionMethod;
        /// <summary>
        /// Visible only for a constant background with the Manual method. Its selection range
        /// follows the subtraction mode.
        /// </summary>
        private IntensityPropertyModel                         m_threshold;
        /// <summary>
        /// Connects the threshold model to the preview's viewer context. It is disposed together
        /// with the other adapters.
        /// </summary>
        private IntensityAdapter                               m_thresholdAdapter;
        private BooleanPropertyModel                           m_meanOverPlanes;
        private BooleanPropertyModel                           m_meanOverTimePoints;
        private OptionsPropertyModel<Thresholder>              m_thresholder;
        /// <summary>
        /// Values are scope ids of the source document, and names are their scope names. The list
        /// is rebuilt on every operation change.
        /// </summary>
        private OptionsPropertyModel<string>                   m_imageSetStrId;
        private KernelPropertyModel                            m_blurDiameter;
        /// <summary>
        /// Built last in InitializeProperties over the three kernel models: blur diameter,
        /// normalization diameter and morphology radius.
        /// </summary>
        private KernelAdapter                                  m_kernelAdapter;
        private OptionsPropertyModel<bool>                     m_normalization;
        private KernelPropertyModel                            m_normalizationDiameter;
        private PercentagePropertyModel                        m_contrast;
        private PercentagePropertyModel                        m_sharpness;
        private OptionsPropertyModel<PreparationRange>         m_preparationRange;
        private OptionsPropertyModel<MorphologyFilter>         m_morphologyOperation;
        private KernelPropertyModel                            m_morphologyRadius;
        private OptionsPropertyModel<StructuringElement>       m_morphologyShape;
        private OptionsPropertyModel<SubtractionType>          m_subtractionMethod;
        private BooleanPropertyModel                           m_maintainColorRange;
        #endregion operation input


        #region GenericViewModelBase Implementations and Integrations

        /// <summary>
        /// The base is disposed first, then the preview and the adapters. The null-conditional
        /// calls cover fields that were never assigned, for example if InitializeProperties stopped
        /// before it created the threshold or kernel adapter.
        /// </summary>
        protected override void DisposeManaged()
        {
            base.DisposeManaged();
            m_preview?.Dispose();
            m_toolsAdapter?.Dispose();
            m_channelsAdapter?.Dispose();
            m_thresholdAdapter?.Dispose();
            m_kernelAdapter?.Dispose();
        }

        /// <summary>
        /// Both getters return the instances created in the constructor, so they are non-null for
        /// the lifetime of the view model.
        /// </summary>
        public override IPreviewViewModel PreviewModel         { get { return m_preview; } }
        public override IToolsViewModel   ToolModel            { get { return m_toolsAdapter; } }

        /// <summary>
        /// Seeds the operation's size, threshold and image set defaults from the primary input. It
        /// leaves the property models untouched; they pick the values up when they are built or on
        /// the next OperationChanged.
        /// </summary>
        public override void InitializeOperation()
        {
            // The port is connected first. The extent read just below comes from the primary input
            // port.
            SettingsControlGeneralInitializations.ConnectInputPort(Operation.InputPorts[0], 1, 0);

            // processing temporaries
            var extent   = Operation.GetPrimaryInputPort().Extent;

            // With no extent, none of the defaults below are written, and the operation keeps
            // whatever values it already had.
            if (extent != null)
            {
                // Sizes are derived from the smallest pixel size, so a pixel of 0.5 by 0.3 uses
                // 0.3.
                double pixelX = extent.PixelSize.Minimum;
                double pixelY = Math.Min(extent.PixelSize.X, extent.PixelSize.Y);
                var    scopes = GetSourceDocumentScopes();
                // The first scope of the source document becomes the default image set. With no
                // scopes the id is set to an empty string.
                string source = scopes != null && scopes.Length != 0 ? scopes[0].Value : string.Empty;

                // These values are pixel counts scaled to the pixel size. With a pixel size of 0.2
                // they give a blur diameter of 30, a morphology radius of 0.8 and a normalization
                // diameter of 1.0.
                Operation.BlurDiameterInMicroMeters   = DefaultBlurDiameter * pixelX;
                Operation.MorphologyRadius            = 4 * pixelX;
                Operation.NormalizationDiameter       = 5 * pixelX;
                // Derived from the extent's pixel type by DefaultThreshold.
                Operation.Threshold                   = DefaultThreshold(extent);
                Operation.ImageSetStrId               = source;
            }
        }

        /// <summary>
        /// Default threshold is a quarter of each integer pixel type's full range (UChar8 max 255,
        /// so 63.75; UInt16 max 65535, so 16383.75; UInt32 max 4294967295, so 1073741823.75). Bit
        /// gives 0.25. Any other pixel type, or a null extent, falls back to 1.
        /// </summary>
        private static double DefaultThreshold(Extent extent) => extent?.PixelType switch
        {
            PixelType.UInt8   =>      63.75,
            PixelType.UInt16  =>   16383.75,
            PixelType.UInt32  => 1073741823.75,
            // PixelType.Bit     =>       0.25, (no bit pixel type in this code base)
            _                 =>          1
        };


        /// <summary>
        /// Builds one model per operation field, each starting from the operation's current value
        /// and each wired to write edits back. The preview and tools adapter must already exist:
        /// the threshold adapter reads m_preview.ViewerContext, and the final AddTools call uses
        /// m_toolsAdapter. Initial visibility comes from the same Has* predicates that
        /// OperationChanged uses later.
        /// </summary>
        private void InitializeProperties()
        {
            // A local model; after construction it is reached only through Items and
            // m_channelsAdapter.
            var channelsProperty        = new MultipleOptionsPropertyModel<InputIdentifier>()
                                        {
                                            Id                        = "Channels",
                                            Name                      = "Channels",
                                            OptionType                = "Channel",
                                            Description               = "Select the channel(s) from which the background should be corrected."
            };
            // The adapter is seeded with the operation's current channel selection, so the list
            // opens with the stored channels checked.
            m_channelsAdapter                       = new InputAdapter(Operation.GetPrimaryInputPort(), channelsProperty)
                                                      {
                                                          SelectedInputs = Operation.Channels
                                                      };
            // The channel list is written back from the adapter's SelectedInputs, not from the
            // model. No full resync follows, because no visibility depends on the channels.
            channelsProperty.PropertyChanged      += Update("SelectedTypedOptions", e => { Operation.Channels = m_channelsAdapter.SelectedInputs; });
            
            #region inputType
            // FindMatchingOrFirst matches the stored ConstantInput flag against the option values.
            m_inputType                           = new OptionsPropertyModel<bool>
                                                    {
                                                        Id                   = "ConstantInput",
                                                        Name                 = "Background",
                                                        Description          = "Select which type of background to remove.\nImage: Remove artificial shading.\nConstant: Remove varying intensity levels",
                                                        AvailableTypedOptions= InputImageTypes,
                                                        SelectedTypedOption  = InputImageTypes.FindMatchingOrFirst(Operation.ConstantInput),
                                                    };
            // A background type change rewrites ConstantInput and then resyncs everything. The
            // correction method list and most visibility predicates depend on this flag.
            m_inputType.PropertyChanged          += Update(e =>
                                                           {
                                                               Operation.ConstantInput = m_inputType.SelectedTypedOption.Value;
                                                               OperationChanged("ConstantInput");
                                                           });
            #endregion

            #region correctionMethod
            // The list depends on ConstantInput, so it is computed here and again in
            // OperationChanged.
            var correctionMethods                 = GetCorrectionMethods();
            m_correctionMethod                    = new OptionsPropertyModel<ImageCorrectionMethod>
                                                    {
                                                        Id                   = "CorrectionMethod",
                                                        Name                 = "Method",
                                                        Description          = "Choose between different correction methods.",
                                                        AvailableTypedOptions= correctionMethods,
                                                        SelectedTypedOption  = correctionMethods.FindMatchingOrFirst(Operation.CorrectionMethod),
                                                    };
            // A method change triggers a full resync because almost every Has* predicate tests
            // CorrectionMethod.
            m_correctionMethod.PropertyChanged   += Update("SelectedTypedOption", e =>
                                                                                  {
                                                                                      Operation.CorrectionMethod = m_correctionMethod.SelectedTypedOption.Value;
                                                                                      OperationChanged("CorrectionMethod");
                                                                                  });
            #endregion

            #region threshold
            m_threshold                           = new IntensityPropertyModel
                                                    {
                                                        Id                   = "Threshold",
                                                        Name                 = "Threshold",
                                                        Description          = "The threshold for separating foreground and background.",
                                                        Value                = Operation.Threshold,
                                                        SelectionRange       = ThresholdLayoutHint(),
                                                        IsVisible            = HasThreshold()
                                            };
            // The intensity tool gets the channels adapter, so picking a threshold works on the
            // currently selected channels.
            m_threshold.Tools                     = new IToolModel[] {new IntensityToolModel(Operation, m_threshold, m_channelsAdapter)};
            // Only the value is written back. Nothing else depends on the threshold, so no resync
            // is needed.
            m_threshold.PropertyChanged          += Update("Value", e => Operation.Threshold = m_threshold.Value);
            // Needs m_preview, which is why the constructor creates the preview before calling
            // InitializeProperties.
            m_thresholdAdapter                    = new IntensityAdapter(m_preview.ViewerContext, m_threshold, m_channelsAdapter, PropertyViewLayoutContainer, null);

            // The mean options are shown for the Automatic method with either background type,
            // since HasMean ignores ConstantInput.
            m_meanOverPlanes                      = new BooleanPropertyModel
                                                    {
                                                        Id          = "MeanOverPlanes",
                                                        Name        = "Mean over planes",
                                                        Description = "Check this option to calculate one threshold for all planes.\nIf unchecked an individual threshold is calculated for each plane.",
                                                        IsAdvanced  = true,
                                                        IsVisible   = HasMean(),
                                                        Value       = Operation.MeanOverPlanes,
                                                    };
            m_meanOverPlanes.PropertyChanged     += Update("Value", e => Operation.MeanOverPlanes = m_meanOverPlanes.Value);
            m_meanOverTimePoints                  = new BooleanPropertyModel
                                                    {
                                                        Id = "MeanOverTimepoints",
                                                        Name = "Mean over time points",
                                                        Description = "Check this option to calculate one threshold for all time points.\nIf unchecked an individual threshold is calculated for each time point.",
                                                        IsAdvanced = true,
                                                        IsVisible = HasMean(),
                                                        Value = Operation.MeanOverTimepoints,
                                                    };
            m_meanOverTimePoints.PropertyChanged += Update("Value", e => Operation.MeanOverTimepoints = m_meanOverTimePoints.Value);
            // Shown only for a constant background with the Automatic method. GroupOptions shows
            // the group labels set in Thresholders.
            m_thresholder                         = new OptionsPropertyModel<Thresholder>
                                                    {
                                                        Id = "Thresholder",
                                                        Name = "Thresholder",
                                                        Description = "Select the method of the threshold calculation.\nMean: Use a mean calculation for the separation of foreground and background.\nHuang: Fuzzy thresholding using Shannon's entropy function.\nLi: Minimum Cross Entropy thresholding.\nOtsu: Maximizing inter-class variance.\nYen: 2-factor criterion-based automatic multilevel thresholding.",
                                                        GroupOptions = true,
                                                        IsAdvanced = true,
                                                        IsVisible = HasThresholder(),
                                                        AvailableTypedOptions = Thresholders,
                                                        SelectedTypedOption = Thresholders.FindMatchingOrFirst(Operation.Thresholder),
                                                    };
            m_thresholder.PropertyChanged        += Update("SelectedTypedOption", e => Operation.Thresholder = m_thresholder.SelectedTypedOption.Value);
            #endregion

            #region subtractedImageSetStrId
            // Scopes are read from the experiment's source document at build time.
            // OperationChanged reads them again later.
            var imagesetOptions                   = GetSourceDocumentScopes();
            // Shown only for the image kind of background with the Manual method, where another
            // image set serves as the background.
            m_imageSetStrId                       = new OptionsPropertyModel<string>
                                                    {
                                                        Id                    = "ImageSetStrId",
                                                        Name                  = "Image set",
                                                        Description           = "Select an image set from the current document which will be used as background to subtract it from the current input.",
                                                        AvailableTypedOptions = imagesetOptions,
                                                        SelectedTypedOption   = imagesetOptions.FindMatchingOrFirst(Operation.ImageSetStrId),
                                                        IsVisible             = HasImageSet()
                                                    };
            m_imageSetStrId.PropertyChanged      += Update("SelectedTypedOption", e => Operation.ImageSetStrId = m_imageSetStrId.SelectedTypedOption.Value);
            #endregion subtractedImageSetStrId

            #region blurDiameter
            // The user sees a kernel of 1 to 255 in size, while the operation stores the diameter
            // in micrometers through KernelSizeInMicroMeters.
            m_blurDiameter                       = new KernelPropertyModel
                                                   {
                                                       Id                     = "BlurDiameterInMicroMeters",
                                                       Name                   = "Blur Diameter",
                                                       Description            = "Define a blur diameter for smoothing the image to filter out foreground objects for the background extraction.\nDuring the execution a Gaussian smoothing kernel is created with a size matching the diameter.",
                                                       IsAdvanced             = true,
                                                       MinimumKernelSize      = 1,
                                                       MaximumKernelSize      = 255,
                                                       AccessibleRangePercentage = 0.95,
                                                       KernelSizeInMicroMeters= Operation.BlurDiameterInMicroMeters,
                                                       IsVisible              = HasBlurDiameter(),
                                                   };
            // Each kernel model gets its own KernelToolModel. The tools adapter collects these
            // tools from Items at the end of this method.
            m_blurDiameter.Tools                 = new IToolModel[] {new KernelToolModel(m_blurDiameter)};
            m_blurDiameter.PropertyChanged      += Update("KernelSizeInMicroMeters", e => Operation.BlurDiameterInMicroMeters = m_blurDiameter.KernelSizeInMicroMeters);
            #endregion blurDiameter

            #region normalization
            // The normalization kind is shown only when the method is Normalization on the image
            // kind of background.
            m_normalization                      = new OptionsPropertyModel<bool>
                                                    {
                                                        Id = "AdvancedNormalization",
                                                        Name = "Normalization",
                                                        Description = "Choose between different normalization methods.",
                                                        AvailableTypedOptions = Normalizations,
                                                        SelectedTypedOption = Normalizations.FindMatchingOrFirst(Operation.AdvancedNormalization),
                                                        IsVisible = HasNormalization(),
                                                    };
            // A full resync follows because the diameter bounds and the contrast and sharpness
            // visibility depend on AdvancedNormalization.
            m_normalization.PropertyChanged      += Update("SelectedTypedOption", e =>
                                                           {
                                                               Operation.AdvancedNormalization = m_normalization.SelectedTypedOption.Value;
                                                               OperationChanged("AdvancedNormalization");
                                                           });
            // The starting bounds come from the current normalization kind and are reset in
            // OperationChanged when the kind changes.
            m_normalizationDiameter              = new KernelPropertyModel
                                                   {
                                                       Id = "NormalizationDiameter",
                                                       Name = "Diameter",
                                                       Description = "The size of the local neighborhood to normalize each pixel.",
                                                       MinimumKernelSize = MinNormalizationDiameter(),
                                                       MaximumKernelSize = MaxNormalizationDiameter(),
                                                       KernelSizeInMicroMeters = Operation.NormalizationDiameter,
                                                       IsVisible = HasNormalization(),
                                                   };
            m_normalizationDiameter.Tools        = new IToolModel[] {new KernelToolModel(m_normalizationDiameter)};
            m_normalizationDiameter.PropertyChanged += Update("KernelSizeInMicroMeters", e => Operation.NormalizationDiameter = m_normalizationDiameter.KernelSizeInMicroMeters);
            #endregion normalization

            #region contrast
            // Contrast and sharpness apply only to the adaptive histogram kind of normalization;
            // HasContrastAndSharpness requires AdvancedNormalization to be false.
            m_contrast                           = new PercentagePropertyModel
                                                   {
                                                       Id = "Contrast",
                                                       Name = "Contrast",
                                                       Description = "Steers the remaining contrast in the image.\n0 % means everything except for edges and outlines will have the same intensity.\n100 % means there will be no changes in the contrast of the image data at all.",
                                                       IsAdvanced = true,
                                                       PercentageValue = Operation.Contrast,
                                                       IsVisible = HasContrastAndSharpness(),
                                                   };
            m_contrast.PropertyChanged += Update("PercentageValue", e => Operation.Contrast = m_contrast.PercentageValue);
            #endregion contrast

            #region sharpness
            m_sharpness                          = new PercentagePropertyModel
                                                   {
                                                       Id = "Sharpness",
                                                       Name = "Sharpness",
                                                       Description = "Increases edges in the image.\nHigher values mean edges will be more prominently shown in the image.\n0 % means there will be no changes regarding edges in the image data at all.",
                                                       IsAdvanced = true,
                                                       PercentageValue = Operation.Sharpness,
                                                       IsVisible = HasContrastAndSharpness(),
                                                   };
            m_sharpness.PropertyChanged          += Update("PercentageValue", e => Operation.Sharpness = m_sharpness.PercentageValue);
            #endregion sharpness

            #region preparationRange
            // The options and their matching come from PreparationRangeExtensions. The range
            // shares the normalization visibility predicate.
            m_preparationRange                   = new OptionsPropertyModel<PreparationRange>
                                                   {
                                                       Id = "PreparationRange",
                                                       Name = "Range",
                                                       Description = "Select the extent of the input data for the percentile evaluation.\nPlane: For each plane of the image set an individual threshold is calculated.\nTime point: For each time point of the the image set an individual threshold is calculated.\nImage set: Only one threshold is calculated for the whole image set.",
                                                       IsAdvanced = true,
                                                       AvailableTypedOptions = PreparationRangeExtensions.PreparationOptions,
                                                       SelectedTypedOption = PreparationRangeExtensions.PreparationOptions.FindMatchingOrFirst(Operation.PreparationRange),
                                                       IsVisible = HasNormalization(),
                                                   };
            m_preparationRange.PropertyChanged   += Update("SelectedTypedOption", e => Operation.PreparationRange = m_preparationRange.SelectedTypedOption.Value);
            #endregion preparationRange

            #region morphology
            // This model, the radius and the shape all use HasMorphology, so they appear and hide
            // together.
            m_morphologyOperation                = new OptionsPropertyModel<MorphologyFilter>
                                                   {
                                                       Id = "MorphologyOperation",
                                                       Name = "Method",
                                                       Description = "Select the morphology method to apply.",
                                                       AvailableTypedOptions = MorphologyFilters,
                                                       SelectedTypedOption = MorphologyFilters.FindMatchingOrFirst(Operation.MorphologyOperation),
                                                       IsVisible = HasMorphology(),
                                                   };
            m_morphologyOperation.PropertyChanged += Update("SelectedTypedOption", e => Operation.MorphologyOperation = m_morphologyOperation.SelectedTypedOption.Value);
            // The radius is bounded to 1 to 128 as a kernel size. The operation stores it in
            // micrometers; InitializeOperation seeds it as 4 times the pixel size.
            m_morphologyRadius                   = new KernelPropertyModel
                                                   {
                                                       Id = "MorphologyRadius",
                                                       Name = "Radius",
                                                       Description = "The radius of the structuring element in pixels.\nFor instance, the amount by which to shrink or enlarge structures in the image.",
                                                       MinimumKernelSize = 1,
                                                       MaximumKernelSize = 128,
                                                       KernelSizeInMicroMeters = Operation.MorphologyRadius,
                                                       IsVisible = HasMorphology(),
                                                   };
            m_morphologyRadius.PropertyChanged   += Update("KernelSizeInMicroMeters", e => Operation.MorphologyRadius = m_morphologyRadius.KernelSizeInMicroMeters);
            m_morphologyRadius.Tools             = new IToolModel[] {new KernelToolModel(m_morphologyRadius)};
            // The shape options are shared with MorphologyViewModel and are not defined here.
            m_morphologyShape                    = new OptionsPropertyModel<StructuringElement>
                                                   {
                                                       Id = "MorphologyShape",
                                                       Name = "Shape",
                                                       Description = "The shape of the structuring element.",
                                                       AvailableTypedOptions = MorphologyViewModel.ShapeOptions,
                                                       SelectedTypedOption = MorphologyViewModel.ShapeOptions.FindMatchingOrFirst(Operation.MorphologyShape),
                                                       IsVisible = HasMorphology(),
                                                   };
            m_morphologyShape.PropertyChanged    += Update("SelectedTypedOption", e => Operation.MorphologyShape = m_morphologyShape.SelectedTypedOption.Value);
            #endregion morphology

            #region subtractionMethod and maintain intensity range option
            // Shown for a constant background or for the Manual or Automatic method. It is hidden
            // for Normalization and Morphology.
            m_subtractionMethod                  = new OptionsPropertyModel<SubtractionType>
                                                   {
                                                       Id = "SubtractionMode",
                                                       Name = "Correction",
                                                       Description = "Select how to correct the background.\nPreserve Bright: This method will only preserve parts of the image that have higher intensity values than the background.\nPreserve Dark: This method will only preserve parts of the image that have smaller intensity values than the background.\nPreserve Both: This method tries to preserve both brighter and darker parts of the image.\nTherefore, an average background intensity value will be calculated over all time points first.",
                                                       AvailableTypedOptions = SubtractionTypes,
                                                       SelectedTypedOption = SubtractionTypes.FindMatchingOrFirst(Operation.SubtractionMode),
                                                       IsVisible = HasSubtractionMethodAndMaintainColorRange(),
                                                   };
            // Only the threshold selection range depends on the subtraction mode, so it is
            // refreshed directly instead of running a full OperationChanged.
            m_subtractionMethod.PropertyChanged  += Update("SelectedTypedOption", e =>
                                                                                  {
                                                                                      Operation.SubtractionMode = m_subtractionMethod.SelectedTypedOption.Value;
                                                                                      m_threshold.SelectionRange = ThresholdLayoutHint();
                                                                                  });
            m_maintainColorRange                 = new BooleanPropertyModel
                                                   {
                                                       Id = "MaintainColorRange",
                                                       Name = "Maintain original color range",
                                                       Description = "The output of this operation will use the complete intensity range and might thus be unrelated to the color range.\nThis parameter selects whether or not this operation adapts the color range to meet the output.",
                                                       IsAdvanced = true,
                                                       IsVisible = HasSubtractionMethodAndMaintainColorRange(),
                                                       Value = Operation.MaintainColorRange,
                                                   };
            m_maintainColorRange.PropertyChanged += Update("Value", e => Operation.MaintainColorRange = m_maintainColorRange.Value);
            #endregion subtractionMethod and maintain intensity range option

            // Collects every model, including the local channels model, into the base's Items. The
            // same list is handed to the tools adapter.
            Items                                 = new List<PropertyModelBase> { channelsProperty,
                                                                                  m_inputType,            m_correctionMethod,     m_threshold,            m_meanOverPlanes,           
                                                                                  m_meanOverTimePoints,   m_thresholder,          m_imageSetStrId,        m_blurDiameter,         
                                                                                  m_normalization,        m_normalizationDiameter,m_contrast,             m_sharpness,            
                                                                                  m_preparationRange,     m_morphologyOperation,  m_morphologyRadius,     m_morphologyShape,      
                                                                                  m_subtractionMethod,    m_maintainColorRange };
            // This must run after all Tools arrays are assigned above, or models would be
            // registered without their tools.
            m_toolsAdapter.AddTools(Items);
            // Created after the three kernel models exist. It also receives the operation and its
            // primary input port.
            m_kernelAdapter                       = new KernelAdapter(Operation, Operation.GetPrimaryInputPort(), m_blurDiameter, m_normalizationDiameter, m_morphologyRadius);
        }

        /// <summary>
        /// Pushes every operation field back into its model and recomputes all option lists, bounds
        /// and visibility. It does this for any propertyName, because the handlers pass different
        /// names but all need the same complete refresh. Each model's value is reassigned from
        /// Operation, so after this call the panel mirrors the operation.
        /// </summary>
        protected     override void OperationChanged(string propertyName)
        {
            // The channel selection is refreshed first, since the threshold tool and adapter read
            // it.
            m_channelsAdapter.SelectedInputs      = Operation.Channels;

            #region updateInputType
            m_inputType.SelectedTypedOption       = InputImageTypes.FindMatchingOrFirst(Operation.ConstantInput);
            #endregion updateInputType

            // The list is recomputed because ConstantInput may have changed. For example,
            // switching to Constant drops Normalization and Morphology from the options, and the
            // stored method is then matched against the shorter list.
            var correctionMethods                 = GetCorrectionMethods();
            #region updateCorrectionMethod
            // The options are replaced before the selection is set, so the selection is resolved
            // against the list that matches the current background type.
            m_correctionMethod.AvailableTypedOptions= correctionMethods;
            m_correctionMethod.SelectedTypedOption = correctionMethods.FindMatchingOrFirst(Operation.CorrectionMethod);
            #endregion updateCorrectionMethod

            #region updateThreshold
            // The range is recomputed here as well as in the subtraction handler, so it is also
            // correct after an outside change to SubtractionMode.
            m_threshold.SelectionRange            = ThresholdLayoutHint();
            m_threshold.IsVisible                 = HasThreshold();
            #endregion updateThreshold

            #region updateMeans
            // Both mean options share one predicate, so they are always shown or hidden together.
            m_meanOverPlanes.IsVisible            = m_meanOverTimePoints.IsVisible = HasMean();
            m_meanOverPlanes.Value                = Operation.MeanOverPlanes;
            m_meanOverTimePoints.Value            = Operation.MeanOverTimepoints;
            #endregion updateMeans

            #region updateSimpleThreshold
            m_thresholder.IsVisible               = HasThresholder();
            m_thresholder.SelectedTypedOption     = Thresholders.FindMatchingOrFirst(Operation.Thresholder);
            #endregion updateSimpleThreshold

            #region updateImageSetStrId
            // The document's scopes are read again so the image set list follows any scopes added
            // or removed since the panel was built.
            var simpleThresholdOptions            = GetSourceDocumentScopes();
            m_imageSetStrId.AvailableTypedOptions = simpleThresholdOptions;
            m_imageSetStrId.SelectedTypedOption   = simpleThresholdOptions.FindMatchingOrFirst(Operation.ImageSetStrId);
            m_imageSetStrId.IsVisible             = HasImageSet();
            #endregion updateImageSetStrId

            #region updateBlurDiameter
            m_blurDiameter.KernelSizeInMicroMeters= Operation.BlurDiameterInMicroMeters;
            m_blurDiameter.IsVisible              = HasBlurDiameter();
            #endregion updateBlurDiameter

            #region updateNormalization
            m_normalization.SelectedTypedOption = Normalizations.FindMatchingOrFirst(Operation.AdvancedNormalization);
            // The normalization kind and its diameter share one predicate. The preparation range
            // below uses the same predicate.
            m_normalization.IsVisible           = m_normalizationDiameter.IsVisible = HasNormalization();
            // The bounds are updated before the stored diameter is written back. Advanced
            // normalization uses 1 to 160 and the adaptive histogram kind uses 2 to 255.
            m_normalizationDiameter.MinimumKernelSize = MinNormalizationDiameter();
            m_normalizationDiameter.MaximumKernelSize = MaxNormalizationDiameter();
            m_normalizationDiameter.KernelSizeInMicroMeters = Operation.NormalizationDiameter;
            #endregion updateNormalization

            #region updateContrast and updateSharpness
            // Contrast and sharpness share one predicate that also requires the adaptive histogram
            // kind.
            m_contrast.IsVisible                  = m_sharpness.IsVisible = HasContrastAndSharpness();
            m_contrast.PercentageValue            = Operation.Contrast;
            m_sharpness.PercentageValue           = Operation.Sharpness;
            #endregion updateContrast

            #region updatePreparationRange
            m_preparationRange.SelectedTypedOption = PreparationRangeExtensions.PreparationOptions.FindMatchingOrFirst(Operation.PreparationRange);
            m_preparationRange.IsVisible          = HasNormalization();
            #endregion updatePreparationRange

            #region updateMorphology
            // The chained assignment gives the morphology method, radius and shape the same
            // visibility.
            m_morphologyOperation.IsVisible       = m_morphologyRadius.IsVisible = m_morphologyShape.IsVisible = HasMorphology();
            m_morphologyOperation.SelectedTypedOption = MorphologyFilters.FindMatchingOrFirst(Operation.MorphologyOperation);
            m_morphologyRadius.KernelSizeInMicroMeters= Operation.MorphologyRadius;
            m_morphologyShape.SelectedTypedOption = MorphologyViewModel.ShapeOptions.FindMatchingOrFirst(Operation.MorphologyShape);
            #endregion updateMorphology

            #region updateSubtractionMethod and updateMaintainIntensityRange
            // The subtraction mode and the color range option share one predicate and appear
            // together.
            m_subtractionMethod.IsVisible         = m_maintainColorRange.IsVisible = HasSubtractionMethodAndMaintainColorRange();
            m_subtractionMethod.SelectedTypedOption = SubtractionTypes.FindMatchingOrFirst(Operation.SubtractionMode);
            m_maintainColorRange.Value            = Operation.MaintainColorRange;
            #endregion updateSubtractionMethod and updateMaintainIntensityRange
        }
        #endregion GenericViewModelBase Implementations and Integrations

        #region ViewModel UI

        /// <summary>
        /// For example, ConstantInput true yields only Automatic and Manual, while false yields all
        /// four methods.
        /// </summary>
        private OptionItem<ImageCorrectionMethod>[] GetCorrectionMethods()
                                                   => Operation.ConstantInput ? ConstantImageCorrectionMethods : VaryingImageCorrectionMethods;

        /// <summary>
        /// Maps the subtraction mode to the threshold's selection range. Preserve Bright gives
        /// Below, Preserve Dark gives Above, and Preserve Both, or any other value, gives None.
        /// </summary>
        private SelectionRange ThresholdLayoutHint() => Operation.SubtractionMode switch
        {
            SubtractionType.PreserveBright => SelectionRange.Below,
            SubtractionType.PreserveDark   => SelectionRange.Above,
            _ => SelectionRange.None
        };

        /// <summary>
        /// Converts every scope descriptor of the experiment's source document into an option, with
        /// the scope name as the label and the scope id as the value. It returns a fresh array on
        /// each call.
        /// </summary>
        private OptionItem<string>[] GetSourceDocumentScopes()
                                            => ScopeLabelProvider.GetAllScopeDescriptors(Experiment?.SourceDocument, true)
                                                                 .Select(x => new OptionItem<string> { Name = x.ScopeName, Value = x.ScopeId })
                                                                 .ToArray(); 
        /// <summary>
        /// True for any constant background, or for the Manual or Automatic method. So only
        /// Normalization and Morphology on the image kind of background hide these two options.
        /// </summary>
        private bool HasSubtractionMethodAndMaintainColorRange()
                                            => Operation.ConstantInput || Operation.CorrectionMethod == ImageCorrectionMethod.Manual || Operation.CorrectionMethod == ImageCorrectionMethod.Automatic;

        /// <summary>
        /// The advanced normalization allows diameters of 1 to 160 pixels. The adaptive histogram
        /// kind allows 2 to 255 pixels. These bounds are read when the diameter model is built
        /// and again on every operation change.
        /// </summary>
        private int  MinNormalizationDiameter() => Operation.AdvancedNormalization ? 1 : 2;
        private int  MaxNormalizationDiameter() => Operation.AdvancedNormalization ? 160 : 255;
        /// <summary>
        /// Threshold: constant background with Manual. The constant background with Automatic shows
        /// the thresholder instead.
        /// </summary>
        private bool HasThreshold()             => Operation.ConstantInput && Operation.CorrectionMethod == ImageCorrectionMethod.Manual;
        /// <summary>
        /// The mean options follow the Automatic method alone, whatever the background type.
        /// </summary>
        private bool HasMean()                  => Operation.CorrectionMethod == ImageCorrectionMethod.Automatic;
        /// <summary>
        /// Thresholder: constant background with Automatic.
        /// </summary>
        private bool HasThresholder()           => Operation.ConstantInput && Operation.CorrectionMethod == ImageCorrectionMethod.Automatic;
        /// <summary>
        /// Image set: image kind of background with Manual.
        /// </summary>
        private bool HasImageSet()              => !Operation.ConstantInput && Operation.CorrectionMethod == ImageCorrectionMethod.Manual;
        /// <summary>
        /// Blur diameter: image kind of background with Automatic.
        /// </summary>
        private bool HasBlurDiameter()          => !Operation.ConstantInput && Operation.CorrectionMethod == ImageCorrectionMethod.Automatic;
        /// <summary>
        /// Normalization kind, diameter and preparation range: image kind of background with the
        /// Normalization method.
        /// </summary>
        private bool HasNormalization()         => !Operation.ConstantInput && Operation.CorrectionMethod == ImageCorrectionMethod.Normalization;
        /// <summary>
        /// Contrast and sharpness: image kind of background with the Normalization method and the
        /// adaptive histogram kind (AdvancedNormalization false).
        /// </summary>
        private bool HasContrastAndSharpness()  => !Operation.ConstantInput && Operation.CorrectionMethod == ImageCorrectionMethod.Normalization && !Operation.AdvancedNormalization;
        /// <summary>
        /// Morphology method, radius and shape: image kind of background with the Morphology
        /// method.
        /// </summary>
        private bool HasMorphology()            => !Operation.ConstantInput && Operation.CorrectionMethod == ImageCorrectionMethod.Morphology;

        /// <summary>
        /// The order here is required. InitializeProperties uses both m_preview, through its viewer
        /// context, and m_toolsAdapter, through AddTools, so both must be assigned before it runs.
        /// </summary>
        public BackgroundCorrectionViewModel(Experiment experiment, BackgroundCorrectionOperation operation) : base(experiment, operation)
        {
            m_preview                             = new Preview(experiment, operation);
            m_toolsAdapter                        = new ToolsAdapter();
            InitializeProperties();
        }
        #endregion ViewModel UI
    }
}
