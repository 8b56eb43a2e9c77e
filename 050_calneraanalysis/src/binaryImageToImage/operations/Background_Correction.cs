/*
 * Runs a plane-wise background correction that picks one of several filter and processor pairs
 * from a single settings object. Each scriptable property reads and writes a field of m_settings,
 * and LoadJsonSettings and SaveSettings move that object to and from JSON. Configure checks the
 * chosen method's inputs and size limits against the smallest pixel size before a run.
 * CreateImageProcessor and CreatePreviewImageProcessor pass the settings to static factories,
 * which build the filter first and then a processor that uses it, and store the filter and an
 * optional min/max gatherer on the instance. After a run, SetColorRangeToCustom uses that gatherer
 * once to set each output channel's display range and then drops it.
 */
namespace calnera.analysis.binaryImageToImage.operations
{
    using System;
    using System.Linq;
    using System.Reflection;
    using System.Xml;


    using calnera.analysis.binaryImageToImage.filters;
    using calnera.analysis.binaryImageToImage.processing;
    using calnera.analysis.core;
    using calnera.analysis.design;
    using calnera.analysis.imageProcessing.filters;
    using calnera.analysis.imageProcessing.operations;
    using calnera.analysis.imageProcessing.processing;
    using calnera.analysis.imageProcessing.utils;
    using calnera.analysis.imageToImage;
    using calnera.analysis.imageToImage.filters;
    using calnera.analysis.imageToImage.filters.normalization;
    using calnera.analysis.imageToImage.processing;
    using calnera.analysis.impl;
    using calnera.analysis.preferences;
    using calnera.analysis.preview;
    using calnera.analysis.utils;
    using calnera.ImageAbstraction;
    using calnera.processing.data;
    using calnera.processing.settings;
    using calnera.units;

    using Newtonsoft.Json;

    [Operation("calnera.analysis.voxel.BackgroundCorrection", Name = "Background Correction",
        CategoryId = "operation.category.voxel", HelpId = 1076)]
    public class BackgroundCorrectionOperation : ImageOperation<ImageFilter>
    {
        /// <summary>
        /// Same string as the id given in the Operation attribute above.
        /// </summary>
        public const string Id = "calnera.analysis.voxel.BackgroundCorrection";

        /// <summary>
        /// Holds every user setting; the properties below read and write its fields, and
        /// LoadJsonSettings replaces the whole object.
        /// </summary>
        private BackgroundCorrectionSettings m_settings;

        /// <summary>
        /// Passed to CreateFilter and the processors as their legacy flag. It is still false when
        /// the constructor builds the first filter, because field initializers run before the
        /// constructor body.
        /// </summary>
        internal bool UseLegacyMode = false;

        /// <summary>
        /// Always reports plane-wise execution; the setter discards any assigned value.
        /// </summary>
        public override bool PerformPlaneWise
        {
            get
            {
                return true;
            }

            set
            {
            }
        }

        /// <summary>
        /// Like the other setters below, this writes m_settings and raises a notification only when
        /// the value actually changes, so assigning an equal value raises nothing.
        /// </summary>
        public override bool CreateNewChannels
        {
            get => m_settings.CreateNewChannels;
            set
            {
                if (CreateNewChannels != value)
                {
                    m_settings.CreateNewChannels = value;

                    OnPropertyChanged("CreateNewChannels");
                }
            }
        }

        public override VoxelOperationOutputMode OutputMode
        {
            get => m_settings.OutputMode;
            set
            {
                if (OutputMode != value)
                {
                    m_settings.OutputMode = value;

                    OnPropertyChanged("OutputMode");
                }
            }
        }

        public override string OutputFilePath
        {
            get => m_settings.OutputFilePath;
            set
            {
                if (OutputFilePath != value)
                {
                    m_settings.OutputFilePath = value;

                    OnPropertyChanged("OutputFilePath");
                }
            }
        }

        /// <summary>
        /// Selects which filter and processor the factories build, and which limits Configure
        /// checks; ConstantInput overrides it for both.
        /// </summary>
        [Scriptable]
        public ImageCorrectionMethod CorrectionMethod
        {
            get => m_settings.CorrectionMethod;
            set
            {
                if (CorrectionMethod == value)
                    return;

                m_settings.CorrectionMethod = value;

                OnPropertyChanged("CorrectionMethod");
            }
        }

        [Scriptable]
        public bool ConstantInput
        {
            get => m_settings.ConstantInput;
            set
            {
                if (ConstantInput == value)
                    return;

                m_settings.ConstantInput = value;
                // Turning constant input on while Morphology or Normalization is selected switches
                // the method to Automatic through its property, so the CorrectionMethod
                // notification is raised before the ConstantInput one. Manual and Automatic are
                // kept, and turning constant input off changes no method.
                if (m_settings.ConstantInput && CorrectionMethod != ImageCorrectionMethod.Manual && CorrectionMethod != ImageCorrectionMethod.Automatic)
                {
                    CorrectionMethod = ImageCorrectionMethod.Automatic;
                }

                OnPropertyChanged("ConstantInput");
            }
        }

        /// <summary>
        /// When false, the factories attach a min/max gatherer whose extrema SetColorRangeToCustom
        /// later applies; the value is also handed to the constant, varying and normalization
        /// filters.
        /// </summary>
        [Scriptable]
        public bool MaintainColorRange
        {
            get => m_settings.MaintainColorRange;
            set
            {
                if (MaintainColorRange == value)
                {
                    return;
                }

                m_settings.MaintainColorRange = value;
                OnPropertyChanged("MaintainColorRange");
            }
        }

        [Scriptable]
        public bool MeanOverPlanes
        {
            get
            {
                // The getter is true for MeanOverPlanes and MeanOverPlanesAndFrames and false for
                // SinglePlane and MeanOverFrames. It reads only one axis of the four-valued mode.
                switch (m_settings.BackgroundCorrectionAveragingMode)
                {
                    case BackgroundCorrectionAveragingMode.MeanOverPlanes:
                    case BackgroundCorrectionAveragingMode.MeanOverPlanesAndFrames:
                    {
                        return true;
                    }
                    case BackgroundCorrectionAveragingMode.SinglePlane:
                    case BackgroundCorrectionAveragingMode.MeanOverFrames:
                    default:
                    {
                        return false;
                    }
                }
            }
            set
            {
                if (MeanOverPlanes == value)
                {
                    return;
                }

                // Flips only the plane axis and keeps the frame axis: MeanOverFrames with value
                // true becomes MeanOverPlanesAndFrames, and MeanOverPlanes with value false
                // becomes SinglePlane. The early return above means every case here is a real
                // toggle.
                switch (m_settings.BackgroundCorrectionAveragingMode)
                {
                    case BackgroundCorrectionAveragingMode.SinglePlane:
                    {
                        m_settings.BackgroundCorrectionAveragingMode = BackgroundCorrectionAveragingMode.MeanOverPlanes;
                        break;
                    }
                    case BackgroundCorrectionAveragingMode.MeanOverFrames:
                    {
                        m_settings.BackgroundCorrectionAveragingMode = BackgroundCorrectionAveragingMode.MeanOverPlanesAndFrames;
                        break;
                    }
                    case BackgroundCorrectionAveragingMode.MeanOverPlanes:
                    {
                        m_settings.BackgroundCorrectionAveragingMode = BackgroundCorrectionAveragingMode.SinglePlane;
                        break;
                    }
                    case BackgroundCorrectionAveragingMode.MeanOverPlanesAndFrames:
                    {
                        m_settings.BackgroundCorrectionAveragingMode = BackgroundCorrectionAveragingMode.MeanOverFrames;
                        break;
                    }
                }

                OnPropertyChanged("MeanOverPlanes");
            }
        }

        [Scriptable]
        public bool MeanOverTimepoints
        {
            get
            {
                // This is the frame counterpart of MeanOverPlanes. It is true for MeanOverFrames and
                // MeanOverPlanesAndFrames, and false otherwise.
                switch (m_settings.BackgroundCorrectionAveragingMode)
                {
                    case BackgroundCorrectionAveragingMode.MeanOverFrames:
                    case BackgroundCorrectionAveragingMode.MeanOverPlanesAndFrames:
                    {
                        return true;
                    }
                    case BackgroundCorrectionAveragingMode.SinglePlane:
                    case BackgroundCorrectionAveragingMode.MeanOverPlanes:
                    default:
                    {
                        return false;
                    }
                }
            }
            set
            {
                if (MeanOverTimepoints == value)
                {
                    return;
                }

                // Flips only the frame axis and keeps the plane axis: SinglePlane with value true
                // becomes MeanOverFrames, and MeanOverPlanesAndFrames with value false becomes
                // MeanOverPlanes.
                switch (m_settings.BackgroundCorrectionAveragingMode)
                {
                    case BackgroundCorrectionAveragingMode.SinglePlane:
                    {
                        m_settings.BackgroundCorrectionAveragingMode = BackgroundCorrectionAveragingMode.MeanOverFrames;
                        break;
                    }
                    case BackgroundCorrectionAveragingMode.MeanOverPlanes:
                    {
                        m_settings.BackgroundCorrectionAveragingMode = BackgroundCorrectionAveragingMode.MeanOverPlanesAndFrames;
                        break;
                    }
                    case BackgroundCorrectionAveragingMode.MeanOverFrames:
                    {
                        m_settings.BackgroundCorrectionAveragingMode = BackgroundCorrectionAveragingMode.SinglePlane;
                        break;
                    }
                    case BackgroundCorrectionAveragingMode.MeanOverPlanesAndFrames:
                    {
                        m_settings.BackgroundCorrectionAveragingMode = BackgroundCorrectionAveragingMode.MeanOverPlanes;
                        break;
                    }
                }

                OnPropertyChanged("MeanOverTimepoints");
            }
        }

        /// <summary>
        /// Passed as SubtractionType to the constant and varying correction filters; morphology and
        /// normalization ignore it.
        /// </summary>
        [Scriptable]
        public SubtractionType SubtractionMode
        {
            get => m_settings.SubtractionMethod;
            set
            {
                if (SubtractionMode == value)
                    return;

                m_settings.SubtractionMethod = value;

                OnPropertyChanged("SubtractionMode");
            }
        }

        /// <summary>
        /// Read only by the constant-input processor, as its thresholder method.
        /// </summary>
        [Scriptable]
        public Thresholder Thresholder
        {
            get => m_settings.ThresholdType;
            set
            {
                if (Thresholder == value)
                    return;

                m_settings.ThresholdType = value;
                OnPropertyChanged("Thresholder");
            }
        }

        /// <summary>
        /// Used only when ConstantInput is true, where CreateFilter wraps it into the constant
        /// filter's threshold array; the default is 128.
        /// </summary>
        [Scriptable]
        public double Threshold
        {
            get => m_settings.Threshold;
            set
            {
                if (Threshold == value)
                    return;

                m_settings.Threshold = value;
                OnPropertyChanged("Threshold");
            }
        }

        /// <summary>
        /// Exposed to scripts as BlurDiameter, a unit-bearing view of BlurDiameterInMicroMeters
        /// whose getter reports the stored number as micrometers.
        /// </summary>
        [Scriptable(Name = "BlurDiameter")]
        public UnitValue BlurDiameterUnitValue
        {
            get => Length.Micrometers(BlurDiameterInMicroMeters).AsUnitValue();
            set => BlurDiameterInMicroMeters = value.AsUnitSetting().Value;
        }

        /// <summary>
        /// The number CreateFilter gives the varying-correction filter for Manual and Automatic;
        /// Configure caps it at 255 times the smallest pixel size for Automatic.
        /// </summary>
        public double BlurDiameterInMicroMeters
        {
            get => m_settings.BlurDiameter;
            set
            {
                if (BlurDiameterInMicroMeters == value)
                    return;

                m_settings.BlurDiameter = value;
                OnPropertyChanged("BlurDiameterInMicroMeters");
            }
        }

        /// <summary>
        /// Names the background image set that Manual correction subtracts; CheckSecondImageset
        /// opens it as a test and InternalCreateProcessor hands it to the subtraction processor.
        /// </summary>
        [Scriptable]
        public String ImageSetStrId
        {
            get => m_settings.ImageSetStrId;
            set
            {
                if (ImageSetStrId == value)
                    return;

                m_settings.ImageSetStrId = value;

                OnPropertyChanged("ImageSetStrId");
            }
        }

        /// <summary>
        /// The morphology filter applied when CorrectionMethod is Morphology and constant input is
        /// off.
        /// </summary>
        [Scriptable]
        public MorphologyFilter MorphologyOperation
        {
            get => m_settings.MorphologyMethod;
            set
            {
                if (MorphologyOperation == value)
                    return;

                m_settings.MorphologyMethod = value;
                OnPropertyChanged("MorphologyOperation");
            }
        }

        /// <summary>
        /// Exposed to scripts as MorphologyRadius, with the same micrometer wrapping as
        /// BlurDiameterUnitValue.
        /// </summary>
        [Scriptable(Name = "MorphologyRadius")]
        public UnitValue MorphologyRadiusUnitValue
        {
            get => Length.Micrometers(MorphologyRadius).AsUnitValue();
            set => MorphologyRadius = value.AsUnitSetting().Value;
        }

        public double MorphologyRadius
        {
            get => m_settings.MorphologyRadius;
            set
            {
                if (MorphologyRadius == value)
                    return;

                m_settings.MorphologyRadius = value;
                OnPropertyChanged("MorphologyRadius");
            }
        }

        /// <summary>
        /// Shares the MorphologyShape field with the property below: true maps to Sphere and false
        /// to Box, so any shape other than Sphere reads as false. Each of the two properties raises
        /// only its own notification.
        /// </summary>
        [Scriptable]
        public bool UseSphereAsShape
        {
            get => m_settings.MorphologyShape == StructuringElement.Sphere;
            set
            {
                if (UseSphereAsShape == value)
                    return;

                m_settings.MorphologyShape = value ? StructuringElement.Sphere : StructuringElement.Box;
                OnPropertyChanged("UseSphereAsShape");
            }
        }

        public StructuringElement MorphologyShape
        {
            get => m_settings.MorphologyShape;
            set
            {
                if (MorphologyShape == value)
                    return;

                m_settings.MorphologyShape = value;
                OnPropertyChanged("MorphologyShape");
            }
        }

        /// <summary>
        /// Chooses AdvancedNormalizationFilter over the adaptive filter and switches Configure to
        /// the advanced diameter limits.
        /// </summary>
        [Scriptable]
        public bool AdvancedNormalization
        {
            get => m_settings.AdvancedNormalization;
            set
            {
                if (AdvancedNormalization == value)
                    return;

                m_settings.AdvancedNormalization = value;
                OnPropertyChanged("AdvancedNormalization");
            }
        }

        /// <summary>
        /// Exposed to scripts as NormalizationDiameter, with the same micrometer wrapping as
        /// BlurDiameterUnitValue.
        /// </summary>
        [Scriptable(Name = "NormalizationDiameter")]
        public UnitValue NormalizationDiameterUnitValue
        {
            get => Length.Micrometers(NormalizationDiameter).AsUnitValue();
            set => NormalizationDiameter = value.AsUnitSetting().Value;
        }

        public double NormalizationDiameter
        {
            get => m_settings.NormalizationDiameter;
            set
            {
                if (NormalizationDiameter == value)
                    return;

                m_settings.NormalizationDiameter = value;
                OnPropertyChanged("NormalizationDiameter");
            }
        }

        /// <summary>
        /// Contrast and Sharpness below reach only the adaptive normalization filter, not the
        /// advanced one.
        /// </summary>
        [Scriptable]
        public double Contrast
        {
            get => m_settings.Contrast;
            set
            {
                if (Contrast == value)
                    return;

                m_settings.Contrast = value;
                OnPropertyChanged("Contrast");
            }
        }

        [Scriptable]
        public double Sharpness
        {
            get => m_settings.Sharpness;
            set
            {
                if (Sharpness == value)
                    return;

                m_settings.Sharpness = value;

                OnPropertyChanged("Sharpness");
            }
        }

        /// <summary>
        /// Exposed to scripts as Range and passed to both normalization filters.
        /// </summary>
        [Scriptable(Name = "Range")]
        public PreparationRange PreparationRange
        {
            get => m_settings.PreparationRange;
            set
            {
                if (PreparationRange == value)
                    return;

                m_settings.PreparationRange = value;
                OnPropertyChanged("PreparationRange");
            }
        }

        /// <summary>
        /// Builds a filter from default settings at once, so the operation has one before any
        /// preview or run, and also sets plane-wise execution on the strategy to match
        /// PerformPlaneWise.
        /// </summary>
        public BackgroundCorrectionOperation(OperationDescriptor descriptor)
            : base(descriptor)
        {
            m_settings = BackgroundCorrectionSettings.CreateDefault();

            Filter = CreateFilter(m_settings, UseLegacyMode);

            Strategy.PerformPlaneWise = true;
        }

        public override bool CanPerformIn3D => false;
        public override bool RequiresAdditionalPlanesFor2DPreview => false;

        /// <summary>
        /// Replaces m_settings with the parsed object and passes CreateDefault as the factory the
        /// base loader uses. Filter is not rebuilt here; it is rebuilt from m_settings the next
        /// time a preview or processor is created.
        /// </summary>
        public override void LoadJsonSettings(string json, ISettingsErrorHandler errorHandler)
        {
            m_settings = base.LoadJsonSettings<BackgroundCorrectionSettings>(json, errorHandler, BackgroundCorrectionSettings.CreateDefault);
        }

        /// <summary>
        /// Writes m_settings as JSON into the element's text, the form LoadJsonSettings parses
        /// back; enum fields appear as names because of their converters.
        /// </summary>
        public override void SaveSettings(XmlElement element, SerializationContext context)
        {
            var serializedString = JsonConvert.SerializeObject(m_settings);

            element.InnerText = serializedString;
        }

        /// <summary>
        /// Non-constant Automatic correction in SinglePlane or MeanOverPlanes mode stays 2D
        /// whatever the extent. Otherwise the result is true when the relevant bounds span more
        /// than one plane in Z: the cropped bounds if the pipeline's selection operation crops to
        /// bounds, else the complete bounds. A null extent gives false.
        /// </summary>
        public override bool ExecutesIn3D(Extent extent)
        {
            if (!ConstantInput && CorrectionMethod == ImageCorrectionMethod.Automatic)
            {
                switch (m_settings.BackgroundCorrectionAveragingMode)
                {
                    case BackgroundCorrectionAveragingMode.SinglePlane:
                    case BackgroundCorrectionAveragingMode.MeanOverPlanes:
                        return false;
                }
            }

            if (extent == null)
                return false;

            var inputRoiOperation = Compatibility.GetSelectionOperation(this.Pipeline);
            if (inputRoiOperation != null && inputRoiOperation.CropToBounds)
            {
                return (extent.CroppedBounds.SizeZ > 1);
            }

            return extent.CompleteBounds.SizeZ > 1;
        }

        /// <summary>
        /// Runs only after the base configuration succeeds and returns the first error it finds.
        /// Each size limit is a multiple of the smallest pixel size in micrometers, and that
        /// minimum includes Z only when ExecutesIn3D is true.
        /// </summary>
        public override OperationResult Configure()
        {
            var result = base.Configure();
            if (result.IsError)
                return result;

            if (StorageFactory.GetChannelIdentifiers(GetPrimaryInputPort(), GetPrimaryInputPort().Channels).Any(ch => ch == null))
                return OperationResult.Error("One of the channels is missing.");

            var inputExtent = this.GetPrimaryInputPort().Extent;
            // Example: a 0.5 by 0.4 µm pixel in a 2D run gives 0.4 µm, so automatic blur may be at
            // most 102 µm, morphology radius 0.4 to 51.2 µm, advanced normalization diameter 0.8
            // to 102 µm, and adaptive normalization diameter 0.4 to 64 µm.
            double minPixSize = Math.Min(inputExtent.PixelSize.X, inputExtent.PixelSize.Y);
            if (ExecutesIn3D(inputExtent))
            {
                minPixSize = Math.Min(minPixSize, inputExtent.PixelSize.Z);
            }

            // Manual correction needs the pipeline's selection operation and the document for its
            // file, then the background image set checks; their result is merged into the base
            // result and returned if it is an error.
            if (!ConstantInput && CorrectionMethod == ImageCorrectionMethod.Manual)
            {
                var inputRoiOperation = Compatibility.GetSelectionOperation(this.Pipeline);
                if (inputRoiOperation == null)
                {
                    return OperationResult.Error("Input ROI operation missing.");
                }

                var vod = AnalysisCore.Site.GetDocumentForFile(inputRoiOperation.FilePath, true);
                if (vod == null)
                {
                    return OperationResult.Error("Document missing.");
                }

                result += CheckSecondImageset();

                if (result.IsError == true)
                {
                    return result;
                }
            }
            else if (!ConstantInput && CorrectionMethod == ImageCorrectionMethod.Automatic)
            {
                // With the default BlurDiameter of 150 µm, this check fails for any smallest pixel
                // size below about 0.59 µm, which is 150 divided by 255.
                var maxBlurdDiameter = 255 * minPixSize;
                if (BlurDiameterInMicroMeters > maxBlurdDiameter)
                {
                    return OperationResult.Error("Blur diameter has to be equal to or less than " + Length.Micrometers(maxBlurdDiameter).AsUnitValue().StringValue);
                }
            }
            else if (!ConstantInput && CorrectionMethod == ImageCorrectionMethod.Morphology)
            {
                // The radius must lie between one and 128 pixel sizes; the default radius of 4 µm
                // passes for smallest pixel sizes from 0.03125 µm up to 4 µm.
                var maxRadius = 128 * minPixSize;

                if (MorphologyRadius < minPixSize)
                {
                    return OperationResult.Error("Radius has to be at least " + Length.Micrometers(minPixSize).AsUnitValue().StringValue);
                }
                if (MorphologyRadius > maxRadius)
                {
                    return OperationResult.Error("Radius has to be equal to or less than " + Length.Micrometers(maxRadius).AsUnitValue().StringValue);
                }
            }
            else if (!ConstantInput && CorrectionMethod == ImageCorrectionMethod.Normalization)
            {
                // The advanced filter needs a diameter of at least two pixel sizes and allows up
                // to 255, while the adaptive filter allows one to 160 pixel sizes.
                if (AdvancedNormalization)
                {
                    var maxDiameter = 255 * minPixSize;
                    if (NormalizationDiameter < 2 * minPixSize)
                    {
                        return OperationResult.Error("Diameter has to be at least " + Length.Micrometers(2 * minPixSize).AsUnitValue().StringValue);
                    }
                    if (NormalizationDiameter > maxDiameter)
                    {
                        return OperationResult.Error("Diameter has to be equal to or less than " + Length.Micrometers(maxDiameter).AsUnitValue().StringValue);
                    }
                }
                else
                {
                    var maxDiameter = 160 * minPixSize;
                    if (NormalizationDiameter < minPixSize)
                    {
                        return OperationResult.Error("Diameter has to be at least " + Length.Micrometers(minPixSize).AsUnitValue().StringValue);
                    }
                    if (NormalizationDiameter > maxDiameter)
                    {
                        return OperationResult.Error("Diameter has to be equal to or less than " + Length.Micrometers(maxDiameter).AsUnitValue().StringValue);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Opens the background image set named by ImageSetStrId over the input extent only to test
        /// it: the set must exist, be open and share the input's pixel type. Any exception becomes
        /// a mismatch error, and the finally block closes whatever was opened with null error and
        /// progress handlers on every path.
        /// </summary>
        private OperationResult CheckSecondImageset()
        {
            VoxelStorage secondImage = null;
            try
            {
                if (StorageFactory.GetChannelIdentifiers(GetPrimaryInputPort(), GetPrimaryInputPort().Channels).Any(ch => ch == null))
                    return OperationResult.Error("One of the channels is missing.");

                var inputExtent = this.GetPrimaryInputPort().Extent;

                secondImage = StorageFactory.CreateSourceVoxelStorage(this.GetPrimaryInputPort(), ImageSetStrId, inputExtent);
                if (secondImage == null || secondImage.IsClosed)
                {
                    return OperationResult.Error("Background image set missing.");
                }

                if (secondImage.GetPixelType() != inputExtent.PixelType)
                {
                    return OperationResult.Error("Background has wrong pixel type.");
                }
            }
            catch
            {
                return OperationResult.Error("Background image set not matching original image set.");
            }
            finally
            {
                if (secondImage != null)
                {
                    secondImage.Close(new NullErrorHandler(), false, false, new NullProgressMonitor());
                }
            }

            return OperationResult.Ok();
        }

        /// <summary>
        /// Builds the full-run processor with no preview result; the document name is the selection
        /// operation's file path, or null when there is no selection operation. The filter and
        /// gatherer are kept on the instance so Filter matches the running processor and
        /// SetColorRangeToCustom can read the gathered extrema.
        /// </summary>
        protected override IProcessor CreateImageProcessor(VoxelStorage inputStorage, VoxelStorage outputStorage)
        {
            IProcessor processor;
            ImageFilter filter;
            MinMaxGatherer minMaxGatherer;

            CreateProcessor(this.m_settings, UseLegacyMode, Compatibility.GetSelectionOperation(this.Adapter.Pipeline)?.FilePath,
                inputStorage, outputStorage, null,
                out processor, out filter, out minMaxGatherer);

            this.Filter = filter;
            m_minMaxGatherer = minMaxGatherer;

            return processor;
        }

        /// <summary>
        /// Rebuilds Filter from the current settings before the base preview runs, so edits made
        /// since the last build appear in the preview.
        /// </summary>
        public override PreviewResult GetPreview(PreviewRequest previewRequest, IProgressMonitor monitor)
        {
            this.Filter = CreateFilter(m_settings, UseLegacyMode);

            return base.GetPreview(previewRequest, monitor);
        }

        /// <summary>
        /// Works like CreateImageProcessor, but with no output storage and with the preview result
        /// that the processor writes into.
        /// </summary>
        protected override IProcessor CreatePreviewImageProcessor(VoxelStorage inputStorage, PreviewResult previewResult)
        {
            IProcessor processor = null;
            ImageFilter filter;
            MinMaxGatherer minMaxGatherer;

            CreateProcessor(m_settings, UseLegacyMode, Compatibility.GetSelectionOperation(this.Adapter.Pipeline)?.FilePath,
                inputStorage, null, previewResult,
                out processor, out filter, out minMaxGatherer);

            this.Filter = filter;
            m_minMaxGatherer = minMaxGatherer;

            return processor;
        }

        /// <summary>
        /// Retargets the processor to a new input and output channel pair; a processor that does
        /// not implement IImageToImageProcessor is left unchanged.
        /// </summary>
        protected override void UpdateProcessor(IProcessor processor, ChannelIdentifier inputChannel, ChannelIdentifier outputChannel)
        {
            var imageToImageProcessor = processor as IImageToImageProcessor;
            if (imageToImageProcessor != null)
            {
                imageToImageProcessor.InputChannel = inputChannel;
                imageToImageProcessor.OutputChannel = outputChannel;
            }
        }

        /// <summary>
        /// Set by the processor factories only when MaintainColorRange is false and the processor
        /// is the constant, automatic or manual one; null in every other case.
        /// </summary>
        private MinMaxGatherer m_minMaxGatherer = null;
        /// <summary>
        /// Applies the gathered extrema as each output channel's display range, then releases the
        /// gatherer and clears the field so a later run cannot reuse it. Without a gatherer it does
        /// nothing.
        /// </summary>
        protected override void SetColorRangeToCustom(ChannelIdentifier[] outputChannels)
        {
            if (m_minMaxGatherer == null)
                return;

            var outputStorage = this.GetOutputStorage<VoxelStorage>(0);

            foreach (var channel in outputChannels)
            {
                var channelSettings = outputStorage.GetChannelSettings(channel);

                var extrema = m_minMaxGatherer.GetMinMaxForChannel(channel);

                // Skips compound pixel types, channels with no extrema, and ranges whose minimum
                // is not below the maximum. For example, a flat channel with minimum and maximum
                // both 0 is skipped, while extrema of 12 and 3400 become the range 12 to 3400.
                // Only the first extrema entry is used.
                if (channel.PixelType.Info().IsCompound || extrema == null || !(extrema[0].Minimum < extrema[0].Maximum))
                    continue;

                channelSettings.SetRange(extrema[0].Minimum, extrema[0].Maximum);

                outputStorage.SetChannelSettings(channel, channelSettings);
            }

            m_minMaxGatherer.Release();
            m_minMaxGatherer = null;
        }

        /// <summary>
        /// Constant input takes precedence over CorrectionMethod. Manual and Automatic share the
        /// varying-correction filter, Morphology gets the morphology filter, and Normalization
        /// picks the advanced or adaptive filter by AdvancedNormalization; any other method returns
        /// null.
        /// </summary>
        internal static ImageFilter CreateFilter(BackgroundCorrectionSettings settings, bool legacyMode)
        {
            if (settings.ConstantInput)
            {
                // The single threshold is passed as a one-element array.
                return new BackgroundConstantCorrectionFilter
                {
                    Threshold = new double[] { settings.Threshold },
                    SubtractionType = settings.SubtractionMethod,
                    MaintainColorRange = settings.MaintainColorRange,
                };
            }
            else
            {
                switch (settings.CorrectionMethod)
                {
                    case ImageCorrectionMethod.Manual:
                    case ImageCorrectionMethod.Automatic:
                        {
                            return new BackgroundVaryingCorrectionFilter()
                            {
                                SubtractionType = settings.SubtractionMethod,
                                BlurDiameter = settings.BlurDiameter,
                                MaintainColorRange = settings.MaintainColorRange,
                                LegacyMode = legacyMode,
                            };
                        }
                    case ImageCorrectionMethod.Morphology:
                        {
                            return new MorphologyImageToImageFilter()
                            {
                                Filter = settings.MorphologyMethod,
                                Radius = settings.MorphologyRadius,
                                Shape = settings.MorphologyShape,
                            };
                        }
                    case ImageCorrectionMethod.Normalization:
                        {
                            if (settings.AdvancedNormalization)
                            {
                                return new AdvancedNormalizationFilter()
                                {
                                    PreparationRange = settings.PreparationRange,
                                    Diameter = settings.NormalizationDiameter,
                                    MaintainColorRange = settings.MaintainColorRange,
                                };
                            }
                            else
                            {
                                return new AdaptiveHistogramNormalizationFilter()
                                {
                                    PreparationRange = settings.PreparationRange,
                                    Sharpness = settings.Sharpness,
                                    Contrast = settings.Contrast,
                                    Diameter = settings.NormalizationDiameter,
                                    MaintainColorRange = settings.MaintainColorRange,
                                };
                            }
                        }
                }
            }

            return null;
        }

        /// <summary>
        /// Builds the filter, then a preview result from the filter's layer descriptions over the
        /// input extent, then a processor that writes into that preview result.
        /// </summary>
        public static void CreateProcessorAndPreviewResult(
            BackgroundCorrectionSettings settings, bool useLegacyMode,
            string documentName,
            VoxelStorage inputStorage, VoxelStorage outputStorage,
            out PreviewResult previewResult,
            out IProcessor processor, out ImageFilter filter, out MinMaxGatherer minMaxGatherer)
        {
            filter = CreateFilter(settings, useLegacyMode);

            previewResult = new PreviewResult(filter.PreviewLayerDescriptions, inputStorage.Extent, PreviewType.ImageToImage, true);

            InternalCreateProcessor(settings, useLegacyMode, documentName, inputStorage, outputStorage, previewResult, filter, out processor, out minMaxGatherer);
        }

        /// <summary>
        /// Works like CreateProcessorAndPreviewResult, but the caller supplies the preview result,
        /// which is null for a full run.
        /// </summary>
        public static void CreateProcessor(
            BackgroundCorrectionSettings settings, bool useLegacyMode,
            string documentName,
            VoxelStorage inputStorage, VoxelStorage outputStorage,
            PreviewResult previewResult,
            out IProcessor processor, out ImageFilter filter, out MinMaxGatherer minMaxGatherer)
        {
            filter = CreateFilter(settings, useLegacyMode);

            InternalCreateProcessor(settings, useLegacyMode, documentName, inputStorage, outputStorage, previewResult, filter, out processor, out minMaxGatherer);
        }

        /// <summary>
        /// Chooses the processor that matches the filter CreateFilter returned for the same
        /// settings, so each as-cast below finds the filter type it expects.
        /// </summary>
        private static void InternalCreateProcessor(
            BackgroundCorrectionSettings settings, bool useLegacyMode,
            string documentName,
            VoxelStorage inputStorage, VoxelStorage outputStorage,
            PreviewResult previewResult, ImageFilter filter,
            out IProcessor processor, out MinMaxGatherer minMaxGatherer)
        {
            // A gatherer collects output extrema only when the color range is not maintained;
            // SetColorRangeToCustom applies them later.
            minMaxGatherer = settings.MaintainColorRange ? null : new MinMaxGatherer(inputStorage.Extent);

            // Constant input uses the constant processor for every method; ManualMethod records
            // whether Manual was selected, and the thresholder and averaging mode are passed on.
            if (settings.ConstantInput)
            {
                processor = new BackgroundConstantCorrectionProcessor()
                {
                    InputStorage = inputStorage,
                    OutputStorage = outputStorage,
                    PreviewResult = previewResult,
                    LegacyMode = useLegacyMode,
                    Filter = (filter as BackgroundConstantCorrectionFilter),
                    ManualMethod = (settings.CorrectionMethod == ImageCorrectionMethod.Manual),
                    AveragingMode = settings.BackgroundCorrectionAveragingMode,
                    ThresholderMethod = settings.ThresholdType,
                    MinMaxGatherer = minMaxGatherer,
                };
            }
            else
            {
                switch (settings.CorrectionMethod)
                {
                    case ImageCorrectionMethod.Automatic:
                        {
                            processor = new BackgroundVaryingCorrectionProcessor()
                            {
                                InputStorage = inputStorage,
                                OutputStorage = outputStorage,
                                PreviewResult = previewResult,
                                LegacyMode = useLegacyMode,
                                Filter = (filter as BackgroundVaryingCorrectionFilter),
                                AveragingMode = settings.BackgroundCorrectionAveragingMode,
                                MinMaxGatherer = minMaxGatherer,
                            };
                            break;
                        }
                    // Manual correction subtracts the named image set and also receives the
                    // document name, which the callers take from the selection operation's file
                    // path.
                    case ImageCorrectionMethod.Manual:
                        {
                            processor = new BackgroundImagesetSubtractionProcessor()
                            {
                                DocumentName = documentName,
                                InputStorage = inputStorage,
                                OutputStorage = outputStorage,
                                PreviewResult = previewResult,
                                LegacyMode = useLegacyMode,
                                Filter = (filter as BackgroundVaryingCorrectionFilter),
                                SecondImageSet = settings.ImageSetStrId,
                                MinMaxGatherer = minMaxGatherer,
                            };
                            break;
                        }
                    // These methods run through the generic image-to-image processor, which takes
                    // no gatherer, so the out value is set to null and SetColorRangeToCustom does
                    // nothing for them. Preview data is computed only when a preview result was
                    // given.
                    case ImageCorrectionMethod.Morphology:
                    case ImageCorrectionMethod.Normalization:
                        {
                            minMaxGatherer = null;

                            processor = new ImageToImageProcessor()
                            {
                                InputStorage = inputStorage,
                                OutputStorage = outputStorage,
                                PreviewResult = previewResult,
                                CalculatePreview = (previewResult != null),
                                Filter = (filter as ImageToImageFilter),
                            };
                            break;
                        }
                    // Any other method yields no processor.
                    default:
                        {
                            processor = null;
                            break;
                        }
                }
            }
        }
    }

    /// <summary>
    /// Plain public-field settings object that SaveSettings and LoadJsonSettings store as JSON;
    /// each enum field carries a converter that writes its name rather than its number.
    /// </summary>
    [Obfuscation]
    public class BackgroundCorrectionSettings
    {
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public ImageCorrectionMethod CorrectionMethod;
        public bool ConstantInput;
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public BackgroundCorrectionAveragingMode BackgroundCorrectionAveragingMode;

        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public Thresholder ThresholdType;
        public double Threshold;

        public double BlurDiameter;

        public String ImageSetStrId;

        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public SubtractionType SubtractionMethod;

        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public MorphologyFilter MorphologyMethod;
        public double MorphologyRadius;

        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public StructuringElement MorphologyShape;

        public bool AdvancedNormalization;
        public double Sharpness;
        public double Contrast;
        public double NormalizationDiameter;
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public PreparationRange PreparationRange;

        public bool MaintainColorRange;

        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public VoxelOperationOutputMode OutputMode;
        public string OutputFilePath;
        public bool CreateNewChannels;

        /// <summary>
        /// Supplies the starting values for a new operation and serves as the factory that
        /// LoadJsonSettings passes to the base loader. MaintainColorRange is read from the analysis
        /// preferences at call time, so defaults can differ between calls.
        /// </summary>
        public static BackgroundCorrectionSettings CreateDefault()
        {
            return new BackgroundCorrectionSettings()
            {
                CorrectionMethod = ImageCorrectionMethod.Automatic,
                ConstantInput = false,
                BackgroundCorrectionAveragingMode = BackgroundCorrectionAveragingMode.SinglePlane,
                ThresholdType = Thresholder.Mean,
                Threshold = 128,
                BlurDiameter = 150,
                SubtractionMethod = SubtractionType.PreserveBright,
                MorphologyMethod = MorphologyFilter.Opening,
                MorphologyRadius = 4,
                MorphologyShape = StructuringElement.Sphere,
                AdvancedNormalization = false,
                Contrast = 0,
                Sharpness = 0,
                NormalizationDiameter = 5,
                PreparationRange = PreparationRange.TimePoint,
                MaintainColorRange = AnalysisPreferences.Get().VoxelOperationsMaintainColorRange,
                OutputMode = VoxelOperationOutputMode.NewDocument,
                OutputFilePath = String.Empty,
                CreateNewChannels = false,
            };
        }
    }
}
