// ReSharper disable once CheckNamespace
namespace calnera.analysis.classifier.operation.scikit;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using calnera.analysis.core;
using calnera.analysis.design;
using calnera.analysis.preferences;
using calnera.analysis.preview;
using calnera.analysis.segmentation;
using calnera.analysis.segmentation.creators;
using calnera.analysis.segmentation.labelers;
using calnera.analysis.segmentation.operations;
using calnera.analysis.segmentation.strategies;
using calnera.analysis.utils;
using calnera.analysis.classifier.features;
using calnera.analysis.classifier.runner;
using calnera.analysis.classifier.classifier.model;
using calnera.browser;
using calnera.ImageAbstraction;
// using calnera.browser.utils;
using System.Diagnostics.CodeAnalysis;
// using calnera.analysis.segmentation.labelers.api;
using calnera.analysis.segmentation.mergers.validators;
using Microsoft.Extensions.Logging;
using IplUtil = calnera.analysis.classifier.IplUtil;

/// <summary>
/// Machine Learning Segmenter Operation
/// </summary>
[Operation("calnera.analysis.segmentation.Scikit",
    Name = "Machine Learning Segmenter",
    ShortName = "Machine Learning",
    CategoryId = "operation.category.segmentation",
    HelpId = 1095)]
public class ClassifierSegmentationOperation : SegmentationOperation, IImageMLOperation, ISimplePreviewOperation
{
    protected override ObjectOperationType OperationType => ObjectOperationType.ObjectSource;

    /// <summary>
    /// Sets up the classifier labeler, the multithreaded strategy, the multi-class object creator
    /// and the class-based merge validator, then turns on holes and raises a change for
    /// ObjectColorMode.
    /// </summary>
    public ClassifierSegmentationOperation(OperationDescriptor descriptor) : base(descriptor)
    {
        Labeler = new ClassifierBasedLabeler();
        AutoMatchingWarning = false;
        AutoLoadConfiguration = true;
        SetChannelOpenInPipeline = false;

        // Strategy must be assigned before UpdateMaxNumberOfThreadsForConfig, because that method
        // writes Strategy.MaximumNumberOfThreads.
        Strategy = new ClassifierMultiThreadingStrategy();
        UpdateMaxNumberOfThreadsForConfig();

        // CreateOutputFromConfig later casts ObjectCreator to MultiClassObjectCreator, so the
        // creator assigned here must stay that type.
        var objCreator = new MultiClassObjectCreator { BaseCreator = new SegmentObjectCreator() };
        ObjectMerger.Validator = new ClassBasedMergingValidator();
        ObjectCreator = objCreator;

        AllowHoles = true;

        base.OnPropertyChanged("ObjectColorMode");//show Labels by default
    }

    /// <summary>
    /// This algorithm can work in 2D.
    /// </summary>
    public override bool CanPerformIn2D
    {
        get
        {
            // With no classifier labeler or no configuration yet, 2D is allowed. Otherwise 2D is
            // allowed only when the classifier does not use 3D features, which makes this the
            // exact opposite of CanPerformIn3D.
            if (Labeler is not ClassifierBasedLabeler pixelLabeler || pixelLabeler.Configuration == null)
            {
                return true;
            }
            return !pixelLabeler.Configuration.Classifier.Uses3DFeatures;
        }
    }
    
    /// <summary>
    /// This algorithm can work in 3D.
    /// </summary>
    public override bool CanPerformIn3D
    {
        get
        {
            // Without a classifier labeler or configuration, 3D is refused; with one, 3D is
            // allowed exactly when the classifier uses 3D features.
            if (Labeler is not ClassifierBasedLabeler pixelLabeler || pixelLabeler.Configuration == null)
            {
                return false;
            }
            return pixelLabeler.Configuration.Classifier.Uses3DFeatures;
        }
    }

    /// <summary>
    /// When true, Configure ends with a warning asking the user to check the channel matching,
    /// unless an earlier error or warning is returned first.
    /// </summary>
    public bool AutoMatchingWarning { get; set; }

    public bool SetChannelOpenInPipeline { get; set; }

    /// <summary>
    /// Starts as true in the constructor and is switched off by LoadJsonSettings.
    /// </summary>
    public bool AutoLoadConfiguration { get; set; }

    #region Channel

    /// <summary>
    /// The channels to write to the different features of the training.
    /// </summary>
    [Scriptable]
    public InputId[] Channels
    {
        // The channel list is held by the primary input port, not by this operation.
        get { return GetPrimaryInputPort().Channels; }
        set
        {
            // Assigning an equal channel list does nothing. Otherwise the port is rewired only
            // when the operation sits in a pipeline; without one the assignment has no effect,
            // since the getter reads the port.
            if (InputId.AreEqual(Channels, value))
            {
                return;
            }
            if (Pipeline != null)
            {
                GetPrimaryInputPort().SetConnection(value, true);
            }
        }
    }

    #endregion Channel

    #region Configuration

    /// <summary>
    /// The config defines all channels/colors/settings which where used for the training.
    /// </summary>
    public MLPixelOperationConfig Configuration
    {
        // The configuration lives on the labeler, so this cast throws if Labeler is ever replaced
        // by a different labeler type.
        get { return ((ClassifierBasedLabeler)Labeler).Configuration; }
        set
        {
            // Assigning the same instance returns early, so no thread update or notification
            // happens.
            if (Configuration == value)
            {
                return;
            }

            ((ClassifierBasedLabeler)Labeler).Configuration = value;
            // The thread limit depends on the feature set of the new configuration.
            UpdateMaxNumberOfThreadsForConfig();

            OnPropertyChanged("Configuration");

            // The class list decides which output tags exist, so the pipeline is told the outputs
            // of this operation changed.
            if (Adapter.Pipeline != null)
            {
                Adapter.Pipeline.NotifyOperationOutputsChanged(Adapter);
            }
        }
    }

    /// <summary>
    /// Takes the name from the configuration, or uses an empty string for null. Outputs are cleared
    /// before the new configuration is applied, and TryConfigureOutput then builds tags only if the
    /// output extent has none.
    /// </summary>
    public void ManuallySetClassifier(MLPixelOperationConfig config)
    {
        this.ConfigName = config?.Name ?? string.Empty;

        OutputPorts[0].ClearOutputs(true);
        this.Configuration = config;

        this.TryConfigureOutput();
    }

    /// <summary>
    /// Returns true only when the first output has an extent with a null or empty tag list and tags
    /// were built from the configuration. Tags that already exist are left untouched, so user edits
    /// to them survive.
    /// </summary>
    private bool TryConfigureOutput()
    {
        if (OutputPorts[0]?.Extent != null)
        {
            if (OutputPorts[0].Extent.ObjectTags == null ||
                OutputPorts[0].Extent.ObjectTags.Length == 0)
            {
                CreateOutputFromConfig();
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Builds the output tags in a fixed order: tag 0 is the operation tag in multiclass color
    /// mode, followed by one custom-colored tag per non-background class in class order. GetPreview
    /// relies on this order when it reads the tag colors back.
    /// </summary>
    private void CreateOutputFromConfig()
    {
        var activeObjectTags = new List<ObjectTagIdentifier>();
        int[] outputObjectTypes = this.GetOutputObjectTypes(0);

        var builder = new ObjectTagIdentifierBuilder(OutputPorts[0]);
        builder.AddNew(name: Adapter.Name,
            outputObjectTypes, supportedColorModes: ObjectSourceOperationBase.NoneColorModes, colorMode: ColorMode.MULTICLASS,//for specific colors for the labels (e.g. for checking .ilp files)
            customColor: Color.Cyan);

        // A missing configuration or classifier yields only the operation tag.
        foreach (MLTrainingClass trainClass in Configuration?.Classifier?.Classes ?? [])
        {
            if (!trainClass.IsBackgroundClass)
            {
                // The tag takes the class color and active state, and the builder can return null
                // when the tag limit is reached.
                var objectTagIdentifier = builder.AddNew(name: trainClass.Name,
                    outputObjectTypes, supportedColorModes: ObjectSourceOperationBase.CustomColorModes, colorMode: ColorMode.CUSTOM,
                    customColor: Color.FromArgb(trainClass.Color), true, trainClass.IsActive);
                
                activeObjectTags.Add(objectTagIdentifier);

                // if not created due to number of tag limit, trainClass should not be active
                trainClass.IsActive = objectTagIdentifier != null;
            }
        }

        // Example: classes [background, A, B] give tags [operation, A, B], and the creator
        // receives the single group [A, B].
        OutputPorts[0].Extent.ObjectTags = builder.ToArray();

        var creator = (MultiClassObjectCreator)ObjectCreator;
        // All class tags go into one group, and the creator uses the labeler's connectivity so
        // that objects follow the same neighbourhood rule as the labels.
        creator.Classes = [ [.. activeObjectTags] ];
        creator.Connectivity = Labeler.Connectivity;
    }
    #endregion Configuration
    #region Settings

    /// <summary>
    /// Auto-loading is switched off first, and the default factory supplies defaults for the
    /// settings. ConfigName is set before Configuration, and the configuration is read from the
    /// saved model path; the Configuration setter then updates the thread limit and notifies the
    /// pipeline.
    /// </summary>
    public override void LoadJsonSettings(string json, ISettingsErrorHandler errorHandler)
    {
        AutoLoadConfiguration = false;
        var settings = LoadJsonSettings(json, errorHandler, ClassifierSegmenterSettings.CreateDefault);

        Labeler.Connectivity = settings.Connectivity;
        ObjectNamePattern = settings.ObjectNamePattern;
        ObjectCreator.AllowHoles = settings.AllowHoles;
        ConfigName = settings.ConfigName;
        Configuration = MLPixelOperationConfig.FromFile(settings.ModelFilePath);
    }

    /// <summary>
    /// Writes the settings as JSON into the element text. The model path is taken only from an ONNX
    /// file classifier; for any other classifier, or none, an empty path is saved.
    /// </summary>
    public override void SaveSettings(System.Xml.XmlElement element, SerializationContext context)
    {
        var settings = ClassifierSegmenterSettings.CreateDefault();
        var mlModel = Configuration?.Classifier as MLOnnxFileClassifier;

        settings.ConfigName = ConfigName;
        settings.ObjectNamePattern = ObjectNamePattern;
        settings.Connectivity = Labeler.Connectivity;
        settings.AllowHoles = ObjectCreator.AllowHoles;
        settings.ModelFilePath = mlModel?.OnnxModel ?? string.Empty;

        element.InnerText = Newtonsoft.Json.JsonConvert.SerializeObject(settings);
    }

    #endregion Settings
    #region Run

    /// <summary>
    /// Runs the operation.
    /// </summary>
    /// <param name="monitor">Progress monitor for updating the progress bar may be canceled.</param>
    protected override OperationResult RunCore(IProgressMonitor monitor)
    {
        // Only a ClassifierBasedLabeler can run this operation; any other labeler gives an error.
        if (Labeler is not ClassifierBasedLabeler classifierBasedLabeler)
        {
            return OperationResult.Error("Running the Machine Learning model failed.");
        }

        OperationResult result = null;

        // Devices are created fresh for each run from the ONNX model path; a null path gives
        // devices for IPL feature calculation only, with no inference session.
        classifierBasedLabeler.ComputationDevices = new MLComputationDevices(
            (Configuration?.Classifier as MLOnnxFileClassifier)?.OnnxModel);
        try
        {
            result = base.RunCore(monitor);
        }
        finally
        {
            // The devices are disposed even when the base run throws, so GPU and session resources
            // are never kept between runs.
            classifierBasedLabeler.ComputationDevices.Dispose();
        }

        // A null result from the base run is reported as a failure rather than returned.
        if (result is null)
        {
            result = OperationResult.Error("Running the Machine Learning model failed.");
        }

        return result;
    }

    #endregion Run

    #region Configure

    /// <summary>
    /// Checks run in a fixed order and the first failure wins: errors come before warnings, and
    /// only one warning is ever returned.
    /// </summary>
    public override OperationResult Configure()
    {
        // This must be set before base.Configure runs. Without a configuration or classifier the
        // comparison with true fails, so the strategy works plane by plane.
        Strategy.PerformPlaneWise = (Configuration?.Classifier?.Uses3DFeatures != true);
        OperationResult result = base.Configure();

        // The configuration is checked after base.Configure, so the base checks still run even
        // when no training is set.
        if (Configuration == null)
        {
            return OperationResult.Error("No Machine Learning training set. Please create or import a training.");
        }
        if (Labeler is not ClassifierBasedLabeler pixelLabeler ||
            !MachineLearningRunner.CanRun(pixelLabeler.Configuration))
        {
            return OperationResult.Error("No Machine Learning training created yet. Please create or import a training.");
        }

        // Output tags are built before the base result is inspected, so they exist even when
        // configuration otherwise fails.
        TryConfigureOutput();

        if (result.IsError)
        {
            return result;
        }

        // GetNecessaryChannels gives null for each input channel it could not resolve, and any
        // such null fails configuration.
        foreach (ChannelIdentifierWithComponent channelId in GetNecessaryChannels())
        {
            if (channelId == null)
            {
                return OperationResult.Error("There is no selection for at least one of the input channels of the training.");
            }
        }

        Extent extent = GetPrimaryInputPort().Extent;

        // This fills the two pixel-size strings used in the messages below.
        PixelSizeValidation.ValidatePixelSize(Configuration, extent, out string curPixelSizeXY, out string trainingPixelSizeXY);
        // The feasibility check with 0.1 as its last argument is a hard error; the same check with
        // 0.2, further down, only warns.
        if (!Configuration.Classifier.FeatureSet.FeatureSizeAdaptionPossible(extent.PixelSize.X, extent.PixelSize.Y, extent.PixelSize.Z, 10, 0.1))
        {
            return OperationResult.Error(
                $"The pixel sizes are too different to run the training. Consider changing the Input ROI scaling.\n"+
                $"Current pixel size is {curPixelSizeXY} and the training was created using a pixel size of {trainingPixelSizeXY}.");
        }

        //check min input size for the internal 4D buffer
        int minSizeXY = (int)(Configuration.Classifier.FeatureSet.MaxScaleInPixels * Configuration.Classifier.FeatureSet.FeatureZoom * 2);
        // Casts truncate. Example: MaxScaleInPixels 8 and FeatureZoom 1.5 give minSizeXY = 24; a Z
        // scale of 3 gives minSizeZ = 10.
        int minSizeZ = (int)(Configuration.Classifier.FeatureSet.MaxScaleInPixelsZDirection * Configuration.Classifier.FeatureSet.FeatureZoom * 2 + 1);
        // The plane count matters only for 3D features, while the XY size is always checked.
        if (extent.CroppedBounds.SizeZ < minSizeZ && Configuration.Classifier.Uses3DFeatures)
        {
            return OperationResult.Error(
                $"To run this training you need an Input ROI with at least {minSizeZ} planes.");
        }
        if (extent.CroppedBounds.SizeX < minSizeXY || extent.CroppedBounds.SizeY < minSizeXY)
        {
            return OperationResult.Error(
                $"To run this training you need an Input ROI with at least {minSizeXY} pixels in each dimension.");
        }

        //check labeler
        bool anyActive = false;
        // Background classes never count as active.
        foreach (MLTrainingClass trainClass in Configuration.Classifier.Classes)
        {
            if (trainClass.IsActive && !trainClass.IsBackgroundClass)
            {
                anyActive = true;
            }
        }
        // Because this warning returns at once, it hides the auto-matching and pixel-size warnings
        // that follow.
        if (anyActive == false)
        {
            return OperationResult.Warning("There is no class activated, no segments will be created.");
        }

        if (AutoMatchingWarning)
        {
            return OperationResult.Warning("The channels were matched automatically, you should check if the current matching is correct.");
        }

        // Runs only after the stricter check at 0.1 has already passed.
        if (!Configuration.Classifier.FeatureSet.FeatureSizeAdaptionPossible(extent.PixelSize.X, extent.PixelSize.Y, extent.PixelSize.Z, 10, 0.2))
        {
            return OperationResult.Warning(
                $"Due to large differences in pixel size between the current ({curPixelSizeXY}) and the training image set" +
                $"({trainingPixelSizeXY}) some features are very small and might not give the expected results.");
        }

        return result;
    }

    #endregion Configure

    #region Preview

    public override bool RequiresAdditionalPlanesFor2DPreview => false;

    public override bool SupportsPreviewScaling => true;

    public override bool SupportsPreviewRecoloring => false;

    /// <summary>
    /// A plain name that LoadJsonSettings and SaveSettings carry through the settings.
    /// </summary>
    public string ConfigName
    {
        get;
        set;
    }

    /// <summary>
    /// Returns null when a channel is unresolved, when there is no IPL device or configuration,
    /// when the plane or Z index lies outside the input, on cancellation, or when any exception
    /// occurs. The devices are released by the using statement, and the storage is closed in the
    /// finally block.
    /// </summary>
    Image ISimplePreviewOperation.GetPreview(PreviewRequest request, IProgressMonitor monitor)
    {
        ChannelIdentifierWithComponent[] chIds = this.GetNecessaryChannels();
        if (chIds.Any(ch => ch == null))
        {
            return null;
        }

        VoxelStorage storage = null;
        using IMLComputationDevices computationDevices = new MLComputationDevices(
            (Configuration?.Classifier as MLOnnxFileClassifier)?.OnnxModel);
        if (computationDevices.IplDevice == null || Configuration == null)
        {
            return null;
        }

        try
        {
            //update class colors
            int tagIndex = 0;
            // Copies the current tag colors back into the classes, so color changes made on the
            // output tags show up in the preview.
            for (int i = 0; i < Configuration.Classifier.Classes.Length; i++)
            {
                if (!Configuration.Classifier.Classes[i].IsBackgroundClass)
                {
                    // Tag 0 is the operation tag, and each non-background class has the next tag
                    // in order, starting at tag 1.
                    tagIndex++;
                    var tags = OutputPorts[0]?.ObjectTags;
                    // Guards against a missing tag list or fewer tags than classes, for example
                    // before any output has been built.
                    var tag = tags != null && tagIndex < tags.Length ? tags[tagIndex] : null;
                    if (!(tag is null))
                    {
                        Configuration.Classifier.Classes[i].Color = tag.CustomColor.ToArgb();
                    }
                }
            }

            // Opened here and closed in the finally block, including on every early return.
            storage = StorageFactory.GetOrCreatePreviewVoxelStorage(InputPorts[0], chIds, false);
            var previewer = new FeatureBasedClassifierPreview();

            var extent = storage.Extent;
            var extentBounds = extent.CroppedBounds.Bounds2D;
            Bounds4D pixelSizeExtent = extent.CroppedBounds;

            int plane = request.PreviewBounds.T1;
            int previewZIndex = request.PreviewBounds.Z1;
            // Example: a 512-pixel-wide request for a 2048-unit-wide preview area gives a zoom of
            // 0.25. Below 1 the prediction runs at preview resolution; otherwise it runs at full
            // resolution and is scaled up.
            double previewZoom = (double)request.DesiredResolution.SizeX / request.PreviewBounds.SizeX;

            previewer.SetMachineLearningConfig(Configuration);
            previewer.UpdatePreviewStatus(storage, (uint)plane, (uint)previewZIndex, chIds);

            //calculate the tile size for fast computation during prediction
            int tileSize = ClassifierOperationsHelper.GetTileSize(
                Configuration.Classifier.FeatureSet.MaxScaleInPixelsZDirection, Configuration.FeatureZoom,
                Configuration.ChannelInfos.Length, Configuration.Classifier.FeatureSet.SampleCount, computationDevices.IplDevice,
                computationDevices.IsIplUsingGPU);

            var previewImage = new System.Drawing.Bitmap(request.DesiredResolution.SizeX, request.DesiredResolution.SizeY);

            // Both plane bounds and both Z bounds are inclusive.
            if (plane < pixelSizeExtent.T1 || pixelSizeExtent.T2 < plane)
            {
                return null;
            }
            if (previewZIndex < pixelSizeExtent.Z1 || pixelSizeExtent.Z2 < previewZIndex)
            {
                return null;
            }

            // Adapts the shared configuration's feature set in place to the storage pixel size.
            if (Configuration.Classifier.FeatureSet.FeatureSizeAdaptionPossible(storage.GetPixelSize()))
            {
                Configuration.Classifier.FeatureSet.AdaptToPixelSize(storage.GetPixelSize());
            }

            //if only area of full size image is needed
            if (previewZoom < 1.0)
            {
                // The request area is zoomed and converted to pixel units so it can be compared
                // with the zoomed read area.
                var previewPixelBounds2D = request.PreviewBounds.Bounds2D;

                //previewBounds are calculated by the scaled pixel size, but we need the area in pixel coordinates.
                RectUtil.Zoom(ref previewPixelBounds2D, previewZoom);
                previewPixelBounds2D = FeatureBasedClassifierPreview.ScaleRectToPixelSize(previewPixelBounds2D, extent.PixelSize.X, extent.PixelSize.Y, false);

                var readBounds2D = extentBounds;
                RectUtil.Zoom(ref readBounds2D, previewZoom);
                readBounds2D = FeatureBasedClassifierPreview.ScaleRectToPixelSize(readBounds2D, extent.PixelSize.X, extent.PixelSize.Y, false);

                // Tiles are placed only where the requested area overlaps the readable image.
                var tileAreaOfInterest = Rectangle.Intersect(readBounds2D, previewPixelBounds2D);

                // The tile count is taken from the requested area, not from the intersection, and
                // it sets the progress total. For example, a width of 300 with a tile size of 128
                // gives 3.
                int nTilesX = (int)Math.Ceiling(previewPixelBounds2D.Width / (float)tileSize);
                int nTilesY = (int)Math.Ceiling(previewPixelBounds2D.Height / (float)tileSize);

                monitor.BeginTask("Calculating Machine Learning preview", nTilesX * nTilesY);

                // Tiles start at the origin of the area of interest and advance one tile size at a
                // time.
                for (int x = tileAreaOfInterest.X; x < tileAreaOfInterest.X + tileAreaOfInterest.Width; x += tileSize)
                {
                    for (int y = tileAreaOfInterest.Y; y < tileAreaOfInterest.Y + tileAreaOfInterest.Height; y += tileSize)
                    {
                        if (monitor.IsCanceled)
                        {
                            return null;
                        }

                        // A zoomed prediction is computed directly at preview scale, limited to
                        // the zoomed read bounds.
                        var fastPred = new PreviewDetails
                        {
                            Use3DFeatures = Configuration.Classifier?.Uses3DFeatures ?? false,
                            PreviewZoom = previewZoom,
                            TileBounds = new Rectangle(x, y, tileSize, tileSize),
                            ZoomedPreview = true,
                            FeatureZoom = 1.0,
                            MaxReadBounds = readBounds2D,
                            IlastikImport = false
                        };

                        // The tile is clipped, so the last tile in each row and column can be
                        // smaller than tileSize.
                        var tileArea = fastPred.TileBounds;
                        tileArea.Intersect(tileAreaOfInterest);
                        fastPred.TileBounds = tileArea;

                        //get the prediction for the current image and add it to the preview
                        DrawHelper.AddSubImageData(
                            previewer.GetPrediction(fastPred, computationDevices, new SubProgressMonitor(monitor, 0.95)),
                            previewImage, new PointF(x - previewPixelBounds2D.X, y - previewPixelBounds2D.Y));

                        // Together with the 0.95 passed to the sub-monitor, each tile adds one
                        // unit to the nTilesX × nTilesY total.
                        monitor.Worked(0.05);
                    }
                }
            }
            else
            {
                //we need to get the full size data, and at later to scale it
                //based on the tileSize and the request.InputBounds, get tiles needed for the preview
                var previewPixelBounds2D = request.PreviewBounds.Bounds2D;

                // At zoom 1 or more, tiles are laid out in full-resolution pixels over the part of
                // the request that lies inside the image.
                var tileAreaOfInterest = Rectangle.Intersect(request.PreviewBounds.Bounds2D, extentBounds);

                int nTilesX = (int)Math.Ceiling(tileAreaOfInterest.Width / (float)tileSize);
                int nTilesY = (int)Math.Ceiling(tileAreaOfInterest.Height / (float)tileSize);

                // Each tile is worth 10 units: 9 for the prediction sub-monitor and 1 from Worked
                // after drawing.
                monitor.BeginTask("Calculating Machine Learning preview", nTilesX * nTilesY * 10);

                for (int x = tileAreaOfInterest.X; x < tileAreaOfInterest.X + tileAreaOfInterest.Width; x += tileSize)
                {
                    for (int y = tileAreaOfInterest.Y; y < tileAreaOfInterest.Y + tileAreaOfInterest.Height; y += tileSize)
                    {
                        if (monitor.IsCanceled)
                        {
                            return null;
                        }

                        var fastPred = new PreviewDetails
                        {
                            Use3DFeatures = Configuration.Classifier?.Uses3DFeatures ?? false,
                            PreviewZoom = 1.0,
                            TileBounds = new Rectangle(x, y, tileSize, tileSize),
                            ZoomedPreview = false,
                            MaxReadBounds = extentBounds,
                            IlastikImport = false,
                            FeatureZoom = 1.0
                        };

                        //make sure the current tile bounds is fully inside the area of interest
                        var tileArea = fastPred.TileBounds;
                        tileArea.Intersect(tileAreaOfInterest);
                        fastPred.TileBounds = tileArea;

                        using Bitmap predictions = previewer.GetPrediction(
                            fastPred,
                            computationDevices,
                            new SubProgressMonitor(monitor, 9));
                        // Checked again after the costly prediction so that a cancelled preview is
                        // not drawn.
                        if (monitor.IsCanceled)
                        {
                            return null;
                        }

                        //upscale the prediction im image pixel size and not in the pixel size after scaling
                        var upScaledPrediction =
                            DrawHelper.UpScaleImage(predictions, previewZoom, extent.PixelSize.X, extent.PixelSize.Y);
                        // Offsets are scaled by the zoom. Example: x 640, preview X 512 and zoom 2
                        // draw the tile at 256.
                        DrawHelper.AddSubImageData(upScaledPrediction,
                        previewImage, new PointF((x - previewPixelBounds2D.X) * (float)previewZoom,
                            (y - previewPixelBounds2D.Y) * (float)previewZoom));
                        monitor.Worked();
                    }
                }
            }

            if (monitor.IsCanceled)
            {
                return null;
            }
            return previewImage;
        }
        catch (Exception ex)
        {
            // Every failure is logged and turned into a null preview instead of being rethrown.
            AnalysisCore.LoggerFactory.CreateLogger<ClassifierSegmentationOperation>().LogError(
                AnalysisEventIds.OperationsClassifier_IlastikSegmentationPreviewFailed, ex,
                "Machine Learning Segmentation Preview failed.");
            return null;
        }
        finally
        {
            // Closing runs on every path, including cancellation and the early returns inside the
            // try block.
            storage?.Close(new NullErrorHandler(), false, false, new NullProgressMonitor());
        }
    }

    #endregion Preview

    #region Supported Algorithms and Channels

    /// <summary>
    /// Returns one entry per primary input channel, in the same order, with null where no channel
    /// identifier is found. Configure and GetPreview both look for these nulls.
    /// </summary>
    public override ChannelIdentifierWithComponent[] GetNecessaryChannels()
    {
        return GetPrimaryInputPort()
            .Channels
            .Select(chId =>
            {
                var channelIdentifier = StorageFactory.GetChannelIdentifier(this.GetPrimaryInputPort(), chId);
                if (channelIdentifier is null)
                {
                    return null;
                }

                return new ChannelIdentifierWithComponent(channelIdentifier, chId.Component);
            })
            .ToArray();//does not need to be a lazy enumerable
    }
    #endregion Supported Algorithms and Channels

    /// <summary>
    /// Feature sets allowed to use non-VIGRA calculation are capped at 2 threads. Otherwise the cap
    /// is ceil(processors / 10) + 1; for example, 16 processors give ceil(1.6) + 1 = 3, and 8
    /// processors give 2.
    /// </summary>
    private void UpdateMaxNumberOfThreadsForConfig()
    {
        if (Configuration?.Classifier?.FeatureSet?.AllowedToUseNonVIGRACalculation == true)
        {
            this.Strategy.MaximumNumberOfThreads = 2;
        }
        else
        {
            int maximumNumberOfThreads = (int)Math.Ceiling(Memory.AvailableProcessors() / 10d) + 1;
            this.Strategy.MaximumNumberOfThreads = maximumNumberOfThreads;
        }
    }
}

/// <summary>
/// The settings for the ML Segmenter.
/// </summary>
[System.Reflection.Obfuscation]
public class ClassifierSegmenterSettings : BaseClassifierSettings
{
    /// <summary>
    /// Get or set the connectivity type.
    /// </summary>
    [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public ConnectivityType Connectivity { get; set; }

    /// <summary>
    /// Get or set the flag that indicates whether holes inside segments are allowed.
    /// </summary>
    public bool AllowHoles { get; set; }

    /// <summary>
    /// Get or set the object name pattern.
    /// </summary>
    public string ObjectNamePattern { get; set; }

    /// <summary>
    /// Creates a default settings instance.
    /// </summary>
    /// <returns>A default <see cref="ClassifierSegmenterSettings"/> instance.</returns>
    public static ClassifierSegmenterSettings CreateDefault()
    {
        // Object name pattern and connectivity come from the analysis preferences, while holes are
        // always allowed by default.
        var prefs = AnalysisPreferences.Get();
        return new ClassifierSegmenterSettings
        {
            ObjectNamePattern = prefs.ObjectNamePattern,
            Connectivity = prefs.Connectivity,
            AllowHoles = true
        };
    }
}
