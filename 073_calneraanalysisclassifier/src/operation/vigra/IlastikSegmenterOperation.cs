/*
 * Runs a segmentation step that labels pixels with a trained machine-learning classifier and turns
 * each active class into objects. The trained configuration is stored on the
 * IlastikClassifierBasedLabeler, and every member reads it from there. Changing it resets the
 * thread limit and the cached outputs, then notifies the pipeline. Configure checks the channels,
 * pixel sizes and ROI size and builds one object tag per class. RunCore creates computation
 * devices only for the length of the base run. The preview predicts tile by tile into a bitmap,
 * with separate downscale and upscale paths. Scalar settings are saved as JSON, and the classifier
 * is saved as a sibling "classifier" element.
 */
#nullable enable

using System;
using System.Xml;
using calnera.analysis.core;
using calnera.analysis.segmentation;
using calnera.analysis.segmentation.creators;
using calnera.analysis.segmentation.labelers;
using calnera.analysis.segmentation.mergers.validators;
using calnera.analysis.segmentation.operations;
using calnera.analysis.utils;
using calnera.analysis.design;
using calnera.analysis.segmentation.strategies;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using calnera.analysis.classifier.model;
using calnera.analysis.classifier.classifier.model;
using calnera.ImageAbstraction;
using calnera.analysis.preview;
using calnera.ipl;
using calnera.browser;
using System.Drawing;
using Image = System.Drawing.Image;
using calnera.analysis.classifier.operation.scikit;
using calnera.analysis.preferences;
using Microsoft.Extensions.Logging;

namespace calnera.analysis.classifier.operation.vigra
{
    [Operation("calnera.analysis.segmentation.Ilastik", Name = "Machine Learning Segmenter", IsDeprecatedOperation = true, CategoryId = "operation.category.segmentation", HelpId = 1042)]
    public class IlastikSegmentationOperation : SegmentationOperation, IIlastikImageMLOperation, ISimplePreviewOperation, IDeprecatedOperation
    {
        /// <summary>
        /// Strategy and Labeler must be assigned before UpdateMaxNumberOfThreadsForConfig runs,
        /// because that method reads Configuration through Labeler and writes
        /// Strategy.MaximumNumberOfThreads. With no configuration yet, the processor-based thread
        /// limit applies.
        /// </summary>
        public IlastikSegmentationOperation(OperationDescriptor descriptor) : base(descriptor)
        {
            Labeler = new IlastikClassifierBasedLabeler();
            AutoMatchingWarning = false;
            AutoLoadConfiguration = true;
            RefreshAdapter = false;
            SetChannelOpenInPipeline = false;
            Strategy = new IlastikMultiThreadingStrategy();
            UpdateMaxNumberOfThreadsForConfig();

            // The multi-class creator wraps a per-segment creator; Configure fills its Classes
            // with the tags built for the classifier's classes.
            var creator = new MultiClassObjectCreator();
            creator.BaseCreator = new SegmentObjectCreator();

            ObjectMerger.Validator = new ClassBasedMergingValidator();
            ObjectCreator = creator;
            AllowHoles = true;
            OnPropertyChanged("ObjectColorMode");
        }

        protected override ObjectOperationType OperationType => ObjectOperationType.ObjectSource;
        /// <summary>
        /// With no configuration, 2D is reported as possible and 3D as not. Once a configuration
        /// exists, the two properties are always opposite, both driven by Uses3DFeatures. The cast
        /// throws if Labeler is some other type, and the ?. only guards against a null Labeler.
        /// </summary>
        public override bool CanPerformIn2D
        {
            get
            {
                var config = ((IlastikClassifierBasedLabeler)Labeler)?.Configuration;
                if (config == null)
                    return true;

                return !config.Classifier.Uses3DFeatures;
            }
        }
        public override bool CanPerformIn3D
        {
            get
            {
                var config = ((IlastikClassifierBasedLabeler)Labeler)?.Configuration;
                if (config == null) return false;
                var use3DFeatures = config.Classifier.Uses3DFeatures;
                return use3DFeatures;
            }
        }
        /// <summary>
        /// Read by Configure: when true, Configure returns an auto-matching warning instead of the
        /// later pixel-size and feature warnings.
        /// </summary>
        public bool AutoMatchingWarning { get; set; }
        public bool SetChannelOpenInPipeline { get; set; }
        /// <summary>
        /// Set to true by the constructor and cleared by LoadSettings, so it stays true only for
        /// operations that were never loaded from XML.
        /// </summary>
        public bool AutoLoadConfiguration { get; set; }

        public bool RefreshAdapter { get; set; }

        /// <summary>
        /// The getter reads the primary input port. The setter does nothing when the new channels
        /// equal the current ones, and outside a pipeline the assigned value is dropped, because
        /// there is no port connection to change.
        /// </summary>
        [Scriptable]
        public InputId[] Channels
        {
            get => GetPrimaryInputPort().Channels;
            set
            {
                if (InputId.AreEqual(Channels, value))
                    return;
                if (Pipeline != null)
                    GetPrimaryInputPort().SetConnection(value);
            }
        }

        /// <summary>
        /// The flag is raised before Channels is assigned, and nothing in this class resets it
        /// afterwards.
        /// </summary>
        public void SetChannelsPerOpenInPipeline(InputId[] channels)
        {
            SetChannelOpenInPipeline = true;
            Channels = channels;
        }

        /// <summary>
        /// The setter does nothing for an equal value. Otherwise it stores the new configuration on
        /// the labeler, recomputes the thread limit, clears the outputs of port 0 so stale objects
        /// are not reused, and raises the change. It then tells the pipeline, if there is one, that
        /// this adapter's outputs changed.
        /// </summary>
        public VigraConfiguration Configuration
        {
            get => ((IlastikClassifierBasedLabeler)Labeler).Configuration;
            set
            {
                if (Configuration == value) return;
                ((IlastikClassifierBasedLabeler)Labeler).Configuration = value;
                UpdateMaxNumberOfThreadsForConfig();
                OutputPorts[0].ClearOutputs();
                OnPropertyChanged(nameof(Configuration));
                if (Adapter.Pipeline != null)
                    Adapter.Pipeline.NotifyOperationOutputsChanged(Adapter);
            }
        }

        public override void LoadSettings(XmlElement element, SerializationContext context)
        {
            // Cleared first so that a configuration loaded from XML is not replaced by automatic
            // loading.
            AutoLoadConfiguration = false;

            // CreateDefault is passed as the factory that supplies the defaults for the JSON
            // settings.
            var settings = LoadJsonSettings(element.InnerText, context, IlastikSegmenterSettings.CreateDefault);
            Labeler.Connectivity = settings.Connectivity;
            ObjectNamePattern = settings.ObjectNamePattern;
            ObjectCreator.AllowHoles = settings.AllowHoles;

            // SaveSettings appends the classifier element to the parent of the settings element,
            // so it is looked up there as a sibling. If the node is missing or empty, the current
            // configuration stays as it is. The file path returned by the loader is discarded.
            var node = ((element.ParentNode.SelectSingleNode("classifier")) as XmlElement);

            if (!string.IsNullOrEmpty(node?.InnerXml))
            {
                ((Labeler as IlastikClassifierBasedLabeler).Configuration) =
                           VigraConfigSerializer.LoadConfiguration(
                                node,
                                out string filePath);
            }
        }

        /// <summary>
        /// Loading settings from a plain JSON string always throws; settings can only come in
        /// through the XML LoadSettings.
        /// </summary>
        public override void LoadJsonSettings(string json, ISettingsErrorHandler errorHandler)
        {
            throw new NotSupportedException("This operation does not support loading JSON settings");
        }

        public override void SaveSettings(XmlElement element, SerializationContext context)
        {
            var settings = IlastikSegmenterSettings.CreateDefault();
            settings.ObjectNamePattern = ObjectNamePattern;
            settings.Connectivity = Labeler.Connectivity;
            settings.AllowHoles = ObjectCreator.AllowHoles;
            // The computation method is taken from the current machine-learning preference at save
            // time, replacing the CUDA default from CreateDefault.
            settings.ComputationMethod = analysisoperations.classifier.MachineLearningPreferencens.PreferenceCudaComputation;
            element.InnerText = JsonConvert.SerializeObject(settings);

            // The classifier element is written only when VigraRunner accepts the configuration,
            // so an operation without a usable training saves just its JSON settings.
            if (VigraRunner.CanRun(Configuration))
            {
                var classifierNode = element.OwnerDocument.CreateElement("classifier") as XmlElement;
                VigraConfigSerializer.SaveConfiguration(Configuration, classifierNode);
                element.ParentNode.AppendChild(classifierNode);
            }
        }
        /// <summary>
        /// The devices are created for this run and are always disposed and cleared in the finally
        /// block, even when the base run throws. A null result from the base run becomes the
        /// generic failure error.
        /// </summary>
        protected override OperationResult RunCore(IProgressMonitor monitor)
        {
            var labeler = Labeler as IlastikClassifierBasedLabeler;
            if (labeler == null)
                return OperationResult.Error("Running the Machine Learning model failed.");

            OperationResult opResult = null;
            labeler.ScikitComputationDevices = new MLComputationDevices();
            if (labeler.ScikitComputationDevices == null)
                return OperationResult.Error("No IPL device available.");
            try
            {
                opResult = base.RunCore(monitor);
            }
            finally
            {
                labeler.ScikitComputationDevices?.Dispose();
                labeler.ScikitComputationDevices = null;
            }

            if (opResult == null)
                opResult = OperationResult.Error("Running the Machine Learning model failed.");
            return opResult;
        }
        /// <summary>
        /// Plane-wise processing is used whenever there is no configuration or the configuration
        /// does not use 3D features.
        /// </summary>
        public override OperationResult Configure()
        {
            if (Configuration != null)
            {
                Strategy.PerformPlaneWise = !Configuration.Use3DFeatures;
            }
            else
            {
                Strategy.PerformPlaneWise = true;
            }

            // The base configuration runs first, but its error is returned only after the training
            // check. A missing or unrunnable training therefore takes priority over a base error.
            var opResult = base.Configure();

            var labeler = ((IlastikClassifierBasedLabeler)Labeler);
            if (labeler == null || !VigraRunner.CanRun(labeler.Configuration))
                return OperationResult.Error("No Machine Learning training created yet. Please create or import a training.");

            if (opResult.IsError)
                return opResult;

            // fill classifier outputs
            var objectTags = new List<ObjectTagIdentifier>();
            // The first tag represents the operation itself, in cyan. Classes[0] is skipped, and
            // each remaining class gets a tag with a random colour.
            var objectTypes = GetOutputObjectTypes(0);
            var builder = new ObjectTagIdentifierBuilder(OutputPorts[0]);
            builder.AddNew(Adapter.Name, objectTypes, NoneColorModes, ColorMode.CUSTOM, Color.Cyan, false);

            foreach (var mlClass in labeler.Configuration.Classifier.Classes.Skip(1))
            {
                var newTag = builder.AddNew(mlClass.Name, objectTypes, CustomColorModes, ColorMode.RANDOM, Color.FromArgb(mlClass.Color), true, mlClass.IsActive);
                objectTags.Add(newTag);
                // The class stays active only if the builder returned a tag. A null tag is still
                // added to objectTags, which keeps positions lined up with classes 1..n.
                mlClass.IsActive = newTag != null;
            }

            // The port receives all tags, including the operation's own tag at index 0. The
            // creator gets only the class tags, as a single group.
            OutputPorts[0].Extent.ObjectTags = builder.ToArray();
            var objectCreator = (MultiClassObjectCreator)ObjectCreator;
            objectCreator.Classes = new[] { objectTags.ToArray() };
            objectCreator.Connectivity = labeler.Connectivity;

            //check if all requires channels are given
            foreach (var selectedChannel in GetNecessaryChannels())
                if (selectedChannel == null)
                    return OperationResult.Error("There is no selection for at least one of the input channels of the training.");

            //check pixel size and abort if the pixel size is too different
            var inputPort = GetPrimaryInputPort();
            var currentExtent = inputPort.Extent;
            IlastikPixelSizeValidation.CheckMissingPixelSize(Configuration, inputPort);
            IlastikPixelSizeValidation.ValidatePixelSize(Configuration, currentExtent, out string currentPixelSize, out string configPixelSize);

            // Imported and native trainings use the same adaptation check and differ only in the
            // last two arguments passed to it.
            if (Configuration.IlastikImport)
            {
                if (!Configuration.Classifier.FeatureSet.FeatureSizeAdaptionPossible(currentExtent.PixelSize.X, currentExtent.PixelSize.Y, currentExtent.PixelSize.Z, Configuration.Classifier.FeatureSet.GetMaxScale, 0.1))
                    return OperationResult.Error($"The pixel sizes are too different to run the training. Consider changing the Input ROI scaling." +
                        $"\nCurrent pixel size is {currentPixelSize} and the training was created using a pixel size of {configPixelSize}.");
            }
            else
            {
                if (!Configuration.Classifier.FeatureSet.FeatureSizeAdaptionPossible(currentExtent.PixelSize.X, currentExtent.PixelSize.Y, currentExtent.PixelSize.Z, 10, 0))
                    return OperationResult.Error($"The pixel sizes are too different to run the training. Consider changing the Input ROI scaling." +
                        $"\nCurrent pixel size is {currentPixelSize} and the training was created using a pixel size of {configPixelSize}.");
            }

            // The minimum ROI edge is the largest feature scale times the zoom, doubled and
            // truncated. For example, MaxScaleInPixels 10 with FeatureZoom 1.5 gives 30. The Z
            // value adds one, so MaxScaleInPixelsZDirection 3 with zoom 1 gives 7 planes.
            var tileCoverage = (int)(labeler.Configuration.Classifier.FeatureSet.MaxScaleInPixels * labeler.Configuration.Classifier.FeatureSet.FeatureZoom * 2);
            var tileCoverageZ = (int)(Configuration.Classifier.FeatureSet.MaxScaleInPixelsZDirection * labeler.Configuration.Classifier.FeatureSet.FeatureZoom * 2 + 1);

            //calculate with 3d
            if (labeler.Configuration.Use3DFeatures)
            {
                // The plane-count requirement applies only to 3D trainings; the X and Y
                // requirement below applies always.
                if (currentExtent.CroppedBounds.SizeZ < tileCoverageZ)
                    return OperationResult.Error($"To run this training you need an Input ROI with at least {tileCoverageZ} planes.");
            }

            if (currentExtent.CroppedBounds.SizeX < tileCoverage || currentExtent.CroppedBounds.SizeY < tileCoverage)
                return OperationResult.Error($"To run this training you need an Input ROI with at least {tileCoverage} pixels in each dimension.");

            //check the classifier if any class for segmentation is activated.  
            bool hasAtLeastOneClassActive = false;
            // Unlike the tag loop, this check includes Classes[0]. Only a class named exactly
            // "Background" is excluded.
            foreach (var classLabel in labeler.Configuration.Classifier.Classes)
            {
                if (classLabel.IsActive && classLabel.Name != "Background")
                {
                    hasAtLeastOneClassActive = true;
                }
            }
            // From here on, the first warning that applies is returned, so any later warnings are
            // hidden until it goes away.
            if (!hasAtLeastOneClassActive)
            {
                return OperationResult.Warning($"There is no class activated, no segments will be created.");
            }

            if (AutoMatchingWarning)
                return OperationResult.Warning("The channels were matched automatically, you should check if the current matching is correct.");

            // This is the same adaptation check as the native branch above, but with a last
            // argument of 0.2, and it yields a warning rather than an error.
            if (!labeler.Configuration.Classifier.FeatureSet.FeatureSizeAdaptionPossible(currentExtent.PixelSize.X, currentExtent.PixelSize.Y, currentExtent.PixelSize.Z, 10, 0.2))
                return OperationResult.Warning($"Due to large differences in pixel size between the current ({currentPixelSize}) and the training image set({configPixelSize}) some features are very small and might not give the expected results.");

            if (!labeler.Configuration.Classifier.FeatureSet.AllowedToUseNonVIGRACalculation && !Configuration.IlastikImport)
                return OperationResult.Warning($"This is a training created with the old (slower) features. You can upgrade the training to use the new (faster) features" +
                    $" but this might change the results slightly.");

            return opResult;
        }

        public override bool RequiresAdditionalPlanesFor2DPreview => false;
        public override bool SupportsPreviewScaling => true;
        public override bool SupportsPreviewRecoloring => false;

        /// <summary>
        /// The operation reports itself as deprecated but not unsupported.
        /// </summary>
        public bool IsDeprecated => true;

        public bool IsUnsupported => false;

        /// <summary>
        /// Returns null when a channel is missing, when no IPL device is available, when the
        /// requested t or z lies outside the data, on cancellation, or when any exception is
        /// logged. The devices are disposed by the using block, and the voxel storage is closed in
        /// the finally block.
        /// </summary>
        Image ISimplePreviewOperation.GetPreview(PreviewRequest request, IProgressMonitor monitor)
        {
            var inputChannels = GetNecessaryChannels();
            if (inputChannels.Any(ch => ch == null))
                return null;

            using (IMLComputationDevices scikitComputationDevices = new MLComputationDevices())
            {
                if (scikitComputationDevices?.IplDevice == null)
                    return null;

                VoxelStorage ws = null;
                try
                {
                    //Update Colors
                    for (int i = 1; i < Configuration.Classifier.Classes.Length; i++)
                    {
                        var tags = OutputPorts[0]?.ObjectTags;
                        if (tags != null && i < tags.Length && tags[i] != null)
                            Configuration.Classifier.Classes[i].Color = tags[i].CustomColor.ToArgb();
                    }

                    ws = StorageFactory.GetOrCreatePreviewVoxelStorage(InputPorts[0], inputChannels);
                    var featurePreview = new VigraFeatureBasedClassifierPreview();

                    var ext = ws.Extent;
                    var readBounds = ext.CroppedBounds.Bounds2D;
                    var cB = ext.CroppedBounds;

                    var desiredBounds = request.PreviewBounds;
                    var desiredResolution = request.DesiredResolution;

                    var t = request.PreviewBounds.T1;
                    var z = request.PreviewBounds.Z1;

                    // Output pixels per data pixel along X. For example, a 512-pixel preview of
                    // 1024-pixel-wide bounds gives 0.5, which takes the downscale path; 2048
                    // pixels gives 2, which takes the upscale path.
                    double rescale = (double)desiredResolution.SizeX / (double)desiredBounds.SizeX;

                    featurePreview.SetMachineLearningConfig(Configuration);
                    featurePreview.UpdatePreviewStatus(ws, (uint)t, (uint)z, inputChannels);

                    // The tile edge length in pixels; it is the step of both tile loops in either
                    // path.
                    var testSize = IlastikOperationsHelper.GetTileSize(
                        Configuration.Classifier.FeatureSet.MaxScaleInPixelsZDirection,
                        Configuration.FeatureZoom,
                        Configuration.Channels.Length,
                        Configuration.Classifier.FeatureSet.SampleCount,
                        scikitComputationDevices.IplDevice,
                        scikitComputationDevices.IsIplUsingGPU);

                    Bitmap image = new Bitmap(desiredResolution.SizeX, desiredResolution.SizeY);

                    // The requested time point must lie within the inclusive cropped range T1..T2;
                    // the z check below works the same way.
                    if (t < cB.T1 || cB.T2 < t)
                    {
                        // Time region is not within data, return null
                        return null;
                    }
                    if (z < cB.Z1 || cB.Z2 < z)
                    {
                        // z region not within data, return null
                        return null;
                    }

                    if (Configuration.Classifier.FeatureSet.FeatureSizeAdaptionPossible(ws.GetPixelSize()))
                        Configuration.Classifier.FeatureSet.AdaptToPixelSize(ws.GetPixelSize()); // this is unmodified so we can adapt alway to the current preview

                    //Cropped regions
                    if (rescale < 1) // downscale
                    {
                        var desiredRect = request.PreviewBounds.Bounds2D;
                        RectUtil.Zoom(ref desiredRect, rescale);
                        desiredRect = FeatureBasedClassifierPreview.ScaleRectToPixelSize(desiredRect, ext.PixelSize.X, ext.PixelSize.Y, false);

                        var readRect = readBounds;
                        RectUtil.Zoom(ref readRect, rescale);

                        //DesiredRect in DataPixels from PreviewBounds
                        readRect = FeatureBasedClassifierPreview.ScaleRectToPixelSize(readRect, ext.PixelSize.X, ext.PixelSize.Y, false);

                        var cropped = desiredRect;
                        cropped.Intersect(readRect);
                        // Progress is counted in tiles of desiredRect. Each tile reports 0.95
                        // through its sub-monitor plus 0.05 directly, so each tile counts as one
                        // unit. For example, a 1000×600 rectangle with testSize 256 gives 4×3 = 12
                        // units.
                        float xCount = (float)Math.Ceiling((float)desiredRect.Width / (float)testSize);
                        float yCount = (float)Math.Ceiling((float)desiredRect.Height / (float)testSize);
                        monitor.BeginTask("Calculating Machine Learning preview", xCount * yCount);

                        for (int px = cropped.X; px < cropped.X + cropped.Width; px += testSize)
                        {
                            for (int py = cropped.Y; py < cropped.Y + cropped.Height; py += testSize)
                            {
                                if (monitor.IsCanceled)
                                    return null;

                                var details = new PreviewDetails() { Use3DFeatures = Configuration.Use3DFeatures };
                                details.PreviewZoom = rescale;
                                // A full tile is created and then intersected with the cropped
                                // area, so tiles at the right and bottom edges are trimmed rather
                                // than reading past it.
                                details.TileBounds = new Rectangle(px, py, testSize, testSize);
                                details.ZoomedPreview = true;
                                details.FeatureZoom = 1;
                                details.MaxReadBounds = readRect;
                                details.IlastikImport = Configuration.IlastikImport;

                                var r = details.TileBounds;
                                r.Intersect(cropped);
                                details.TileBounds = r;
                                var prediction = featurePreview.GetPrediction(details, scikitComputationDevices, new SubProgressMonitor(monitor, 0.95));
                                // Tiles are placed relative to the origin of desiredRect, so
                                // cropped areas outside the data stay empty in the bitmap.
                                DrawHelper.AddSubImageData(prediction, image, new PointF(px - desiredRect.X, py - desiredRect.Y));

                                monitor.Worked(0.05);
                            }
                        }
                    }
                    else // upscale
                    {
                        // Tiles are predicted at data resolution and then enlarged by rescale.
                        // Only the part of the preview bounds that overlaps the readable data is
                        // covered.
                        var desiredRect = request.PreviewBounds.Bounds2D;
                        var cropped = request.PreviewBounds.Bounds2D;
                        cropped.Intersect(readBounds);

                        float xCount = (float)Math.Ceiling((float)cropped.Width / (float)testSize);
                        float yCount = (float)Math.Ceiling((float)cropped.Height / (float)testSize);
                        // Each tile reports 9 units through its sub-monitor and 1 through
                        // Worked(), which matches the factor of 10 here.
                        monitor.BeginTask("Calculating Machine Learning preview", xCount * yCount * 10);

                        for (int px = cropped.X; px < cropped.X + cropped.Width; px += testSize)
                        {
                            for (int py = cropped.Y; py < cropped.Y + cropped.Height; py += testSize)
                            {
                                if (monitor.IsCanceled)
                                    return null;

                                //Get Image
                                var details = new PreviewDetails() { Use3DFeatures = Configuration.Use3DFeatures };
                                details.PreviewZoom = 1;
                                details.TileBounds = new Rectangle(px, py, testSize, testSize);
                                details.ZoomedPreview = false;
                                details.MaxReadBounds = readBounds;
                                details.IlastikImport = Configuration.IlastikImport;
                                details.FeatureZoom = 1;

                                var r = details.TileBounds;
                                r.Intersect(cropped);
                                details.TileBounds = r;
                                var img = featurePreview.GetPrediction(details, scikitComputationDevices, new SubProgressMonitor(monitor, 9));
                                img = DrawHelper.UpScaleImage(img, rescale, ext.PixelSize.X, ext.PixelSize.Y);

                                //Draw Image
                                DrawHelper.AddSubImageData(img, image, new PointF((px - desiredRect.X) * (float)rescale, (py - desiredRect.Y) * (float)rescale));
                                monitor.Worked();
                            }
                        }
                    }
                    // Cancellation is checked once more after the loops, so a cancel during the
                    // last tile still yields null.
                    if (monitor.IsCanceled)
                        return null;
                    return image;
                }
                catch (Exception ex)
                {
                    AnalysisCore.LoggerFactory.CreateLogger<IlastikSegmentationOperation>().LogError(AnalysisEventIds.OperationsClassifier_IlastikSegmentationPreviewFailed, ex, "IlastikSegmentation Preview failed.");
                    return null;
                }
                finally
                {
                    // The storage is closed with null handlers, so errors and progress during
                    // closing are discarded.
                    ws?.Close(new NullErrorHandler(), false, false, new NullProgressMonitor());
                }
            }
        }
        /// <summary>
        /// Returns one entry per channel of the primary input port, in order. An entry is null
        /// where no identifier resolves, and callers treat that null as a missing channel.
        /// </summary>
        public override ChannelIdentifierWithComponent[] GetNecessaryChannels()
        {
            return (from ch in (GetPrimaryInputPort().Channels)
                    let chIdentifier = StorageFactory.GetChannelIdentifier(GetPrimaryInputPort(), ch)
                    select (chIdentifier != null) ? new ChannelIdentifierWithComponent(chIdentifier, ch.Component) : null).ToArray();
        }

        //the maximum number of threads is determined per configuration when selecting Ilastik Classification Sementation operation.
        private void UpdateMaxNumberOfThreadsForConfig()
        {
            // Configurations allowed to use non-VIGRA calculation are capped at 2 threads.
            // Otherwise, including when there is no configuration, the limit is ceil(processors /
            // 10) + 1: for example, 16 processors give 3 threads and 8 give 2.
            if (Configuration?.Classifier?.FeatureSet?.AllowedToUseNonVIGRACalculation == true)
                Strategy.MaximumNumberOfThreads = 2;
            else
                Strategy.MaximumNumberOfThreads = (int)Math.Ceiling(Memory.AvailableProcessors() / 10d) + 1;

        }
    }

    /// <summary>
    /// The JSON shape of the scalar settings; SaveSettings writes it into the element text and
    /// LoadSettings reads it back.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
    public  class IlastikSegmenterSettings
    {
        /// <summary>
        /// The enums are written by name rather than as numbers.
        /// </summary>
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public analysis.segmentation.ConnectivityType Connectivity { get; set; }

        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public MLComputationMethod ComputationMethod { get; set; }
        public bool AllowHoles { get; set; }
        public string ObjectNamePattern { get; set; }

        /// <summary>
        /// Starts from the analysis preferences for the name pattern and connectivity, allows
        /// holes, and selects CUDA. SaveSettings overwrites all four values with the operation's
        /// current state.
        /// </summary>
        public static IlastikSegmenterSettings CreateDefault()
        {
            AnalysisPreferences p = AnalysisPreferences.Get();

            return new IlastikSegmenterSettings()
            {
                ObjectNamePattern = p.ObjectNamePattern,
                Connectivity = p.Connectivity,
                AllowHoles = true,
                ComputationMethod = MLComputationMethod.CUDA,
            };
        }
    }
}
