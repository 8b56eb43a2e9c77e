/*
 * Runs a trained machine-learning pixel classifier over voxel input and writes either a class
 * label per pixel (UInt16) or one chosen class's probability (Float32) into an output channel.
 * Persisted options live in one settings object behind the public properties; they are saved as
 * JSON and reloaded together with the model file path. Configure checks the training against the
 * input before Run. Run splits the work into time frames times spatial tiles, reads each tile with
 * a border, calls MachineLearningRunner, and writes the result plane by plane. GetPreview builds a
 * 2D bitmap tile by tile with FeatureBasedClassifierPreview instead.
 */
using System.Drawing;
using System.Collections.Generic;
using System.Linq;
using Image = System.Drawing.Image;
using calnera.analysis.design;
using calnera.analysis.classifier.classifier;
using calnera.analysis.classifier.classifier.model;
// using calnera.analysis.classifier.imageProcessing;
using calnera.analysis.classifier.runner;
// using calnera.analysis.classifier.utils;
using calnera.analysis.core;
using calnera.analysis.imageProcessing.utils;
using calnera.analysis.preview;
// using calnera.analysis.processing.imageProcessing;
using calnera.analysis.runner;
using calnera.browser;
using calnera.browser.image;
using calnera.ImageAbstraction;
// using calnera.ImageCore;
using calnera.ipl;
// using calnera.processing.imageProcessing.segmentation;
// using calnera.settings;
using Newtonsoft.Json;
using Microsoft.Extensions.Logging;
// using calnera.processing.util;

using Point = calnera.processing.settings.Point;
using System;
using System.Threading;
using System.Threading.Tasks;
using PixelType = calnera.ImageAbstraction.PixelType;
namespace calnera.analysis.classifier.operation.scikit;

[Operation("calnera.analysis.filter.Scikit", Name = "Machine Learning Probability", ShortName = "Machine Learning", CategoryId = "operation.category.voxel", HelpId = 1096)]
public class ClassifierFilterOperation : VoxelOperationBase, IImageMLOperation, ISimplePreviewOperation
{
  /// <summary>
  /// Backing store for every persisted property below, so SaveSettings only has to serialize this
  /// object; LoadJsonSettings replaces it outright.
  /// </summary>
  private ClassifierFilterSettings m_settings;
  /// <summary>
  /// Stays null until a training is assigned; Run returns an error while it is null.
  /// </summary>
  private MLPixelOperationConfig? m_configuration;

  public ClassifierFilterOperation(OperationDescriptor descriptor) : base(descriptor)
  {
    m_settings = ClassifierFilterSettings.CreateDefault();
    m_configuration = null;
    
    // These go through the property setters, so CreateNewChannels is written into m_settings and
    // raises a change only if it differs from the default settings.
    AutoMatchingWarning = false;
    AutoLoadConfiguration = true;
    CreateNewChannels = true;
  }

  public override string ChannelNamePattern => RenameChannelsTransform.OperationNamePattern;

  public InputId[] Channels
  {
    get
    {
      return this.GetPrimaryInputPort().Channels;
    }
    set
    {
      // The connection is only updated when a Pipeline exists; without one the assigned value is
      // ignored and the getter keeps returning the port's old channels.
      if (InputId.AreEqual(Channels, value))
        return;
      if ((Pipeline != null))
        this.GetPrimaryInputPort().SetConnection(value, true);
    }
  }

  public bool AutoMatchingWarning { get; set; }

  /// <summary>
  /// A negative value selects label classification (UInt16 output through Classify); zero or more
  /// is the class index whose probability map is exported as Float32.
  /// </summary>
  public int ExportClass {
    get { return m_settings.ExportClass; }
    set {
      if (ExportClass != value)
      {
        m_settings.ExportClass = value;
        OnPropertyChanged("ExportClass");
      }
    }
  }

  public override VoxelOperationOutputMode OutputMode {
    get { return m_settings.OutputMode; }
    set
    {
      if (OutputMode != value)
      {
        m_settings.OutputMode = value;
        OnPropertyChanged("OutputMode");
      }
    }
  }

  public override string OutputFilePath {
    get { return m_settings.OutputFilePath; }
    set
    {
      if (OutputFilePath != value)
      {
        m_settings.OutputFilePath = value;
        OnPropertyChanged("OutputFilePath");
      }
    }
  }

  public override bool CreateNewChannels
  {
    get { return m_settings.CreateNewChannels; }
    set
    {
      if (CreateNewChannels != value)
      {
        m_settings.CreateNewChannels = value;
        OnPropertyChanged("CreateNewChannels");
      }
    }
  }

  public bool AutoLoadConfiguration { get; set; }

  public MLPixelOperationConfig? Configuration {
    get {
      return m_configuration;
    }
    set {
      // Only a different instance counts as a change, so re-assigning the same configuration
      // object raises no notification.
      if (!ReferenceEquals(m_configuration, value)) {
        m_configuration = value;

        // Resets ExportClass when it no longer indexes a class of the new training, e.g. 3 classes
        // with ExportClass 3 gives -1, while ExportClass 2 is kept. This raises the ExportClass
        // change before the Configuration change.
        if (m_configuration is { Classifier.Classes: { } classes } && classes.Length <= ExportClass)
        {
          ExportClass = -1;
        }

        OnPropertyChanged(nameof(Configuration));
      }
    }
  }

  public string ConfigName {
    get { return m_settings.ConfigName; }
    // Private and without change notification; only ManuallySetClassifier assigns it.
    private set { m_settings.ConfigName = value; }
  }

  public override OperationResult Run(IProgressMonitor monitor)
  {
    if (m_configuration == null)
    {
      return OperationResult.Error("No training found.");
    }

    // Disposed when Run returns; the ONNX model path is passed only when the classifier is an ONNX
    // file classifier, otherwise null.
    using var computationDevices = new MLComputationDevices(
     (m_configuration.Classifier as MLOnnxFileClassifier)?.OnnxModel);
    if (computationDevices.IplDevice == null)
      return OperationResult.Error("No IPL device available.");

    // Resolves each selected input to a channel with its component; unresolved inputs become null
    // and make the loop below fail the whole run.
    var inputChannels = Channels.Select((chId) =>
    {
      var ch = StorageFactory.GetChannelIdentifier(this.GetPrimaryInputPort(), chId);
      return (ch != null) ? new ChannelIdentifierWithComponent(ch, chId.Component) : null;
    }).ToArray();
    foreach (var ch in inputChannels)
    {
      if (ch == null)
      {
        return OperationResult.Error("Channel missing");
      }
    }

    var outputStorage = this.GetOutputStorage<VoxelStorage>(0);
    // The output channel is derived from the first input channel only.
    var outputChannel = this.GetOutputChannelForInput(outputStorage, inputChannels[0]!.Channel); 
    if (!AnalysisValidation.CheckChannel(outputStorage, outputChannel))
    {
      return OperationResult.Error("Invalid channel configuration detected.");
    }

    var inputPort = this.GetPrimaryInputPort(); // get now with connection
    var outputPort = this.GetPrimaryOutputPort();

    var inputStorage = StorageFactory.GetInputVoxelStorage(inputPort, inputChannels);
    var result = AnalysisValidation.CheckInputStorage(inputStorage);
    if (result.IsError)
    {
      return result;
    }
    result = AnalysisValidation.CheckOutputStorage(outputStorage);
    if (result.IsError)
    {
      return result;
    }

    var inputExtent = inputStorage.Extent;
    var outputExtent = outputPort.Extent;
    result = AnalysisValidation.CheckExtent(inputExtent);
    if (result.IsError)
    {
      return result;
    }

    // Output storage settings are taken from the input before any data is written.
    VoxelStorageUtil.CopySettings(outputStorage, inputStorage);

    var pixSize = inputStorage.Scope.PixelSize;

    // Rescales the feature set to the current pixel size; this changes the shared configuration
    // object in place.
    m_configuration?.Classifier?.FeatureSet?.AdaptToPixelSize(pixSize);

    // The splitter divides the input region into tiles, each with a lateral rectangle plus a Front
    // plane and Depth; its SplitCount sets the work per frame.
    var splitter = ClassifierOperationsHelper.GetSplitter(inputExtent.ToImageRegion(),
      m_configuration, computationDevices.IplDevice, computationDevices.IsIplUsingGPU);

    var borderSize = MachineLearningRunner.GetBorderSize(m_configuration);

    // Get min bounds (intersects input with requested bounds)
    Rectangle bounds = Rectangle.Intersect(
      inputExtent.CroppedBounds.Bounds2D, inputStorage.Scope.Bounds.Bounds2D);

    var inputBounds = inputExtent.CroppedBounds.Bounds2D;
    var outputBounds = outputExtent.CroppedBounds.Bounds2D;
    // Tile coordinates computed on the input are reused for writing, so both regions must have
    // equal width and height.
    if (inputBounds.Width != outputBounds.Width || inputBounds.Height != outputBounds.Height)
    {
      return OperationResult.Error("Input and output region differ in size.");
    }
    if (!AnalysisValidation.CheckChannels(inputStorage, inputChannels).IsOk)
    {
      return OperationResult.Error("Invalid channel configuration detected.");
    }

    // Each frame is split the same way, e.g. 3 frames with 4 splits give 12 work items. Each item
    // is budgeted 12 units: one Worked call after reading, a 10-unit sub-monitor during
    // classification and one Worked call after writing.
    var totalWorkItems = inputExtent.CroppedBounds.SizeT * splitter.SplitCount;
    monitor.BeginTask("Classify input voxels", totalWorkItems * 12);

    // At most two work items run at once; the processor count is shared between them, e.g. 8 cores
    // with two items allowed gives 4 for each runner call.
    var parallelOptions = new ParallelOptions
    {
      CancellationToken = monitor.Token,
      MaxDegreeOfParallelism = totalWorkItems > 1 ? 2 : 1
    };
    var parallelismPerBlock = Environment.ProcessorCount / parallelOptions.MaxDegreeOfParallelism;
    try
    {
      System.Threading.Tasks.Parallel.For(
        0,
        totalWorkItems,
        parallelOptions, currentWorkItem =>
        {
          // Work items are ordered frame-major, e.g. with SplitCount 4 item 9 is frame offset 2
          // and split 1.
          var indexT = currentWorkItem / splitter.SplitCount;

          var inT = indexT + inputExtent.CroppedBounds.T1;
          var outT = indexT + outputExtent.CroppedBounds.T1;
          var tileRegion = splitter.GetSplit(currentWorkItem % splitter.SplitCount);

          var inZ = tileRegion.Front - inputExtent.CroppedBounds.Z1 + inputExtent.CroppedBounds.Z1;
          var outz = tileRegion.Front - inputExtent.CroppedBounds.Z1 + outputExtent.CroppedBounds.Z1;

          // A frame or plane missing from either storage skips the item silently, leaving its
          // output unwritten and its progress units unspent.
          if (!AnalysisValidation.CheckFrame(inputStorage.Scope, inT) ||
              !AnalysisValidation.CheckFrame(outputStorage.Scope, outT))
          {
            return;
          }
          if (!AnalysisValidation.CheckPlane(inputStorage.Scope, inT, inZ) ||
              !AnalysisValidation.CheckPlane(outputStorage.Scope, outT, outz))
          {
            return;
          }

          if (monitor.IsCanceled)
          {
            return;
          }

          // Pads the tile by the feature border on each side, then clips to the frame, e.g. a
          // 100x100 tile at (0,0) with border 8 becomes (-8,-8,116,116) and is clipped to
          // (0,0,108,108).
          var inputRegion = Rectangle.Inflate(
              new Rectangle(tileRegion.Left, tileRegion.Top, tileRegion.Width, tileRegion.Height),
              borderSize.X, borderSize.Y);
          var frameBounds = inputStorage.Scope.GetFrameRectangle(inT);
          inputRegion = Rectangle.Intersect(inputRegion, frameBounds);

          bool change = false;
          // The region must be at least 2*border+1 wide. Inflate grows both sides by the deficit,
          // e.g. border 5 and width 6 gives deficit 5 and width 16, which is clipped to the frame
          // again afterwards.
          if (inputRegion.Width < 2 * borderSize.X + 1)
          {
            inputRegion = Rectangle.Inflate(inputRegion, 2 * borderSize.X + 1 - inputRegion.Width, 0);
            change = true;
          }
          if (inputRegion.Height < 2 * borderSize.Y + 1)
          {
            inputRegion = Rectangle.Inflate(inputRegion, 0, 2 * borderSize.Y + 1 - inputRegion.Height);
            change = true;
          }
          if (change)
          {
            inputRegion = Rectangle.Intersect(inputRegion, frameBounds);
          }

          // The same padding idea in Z: a window from indicesFrom (inclusive) to nz (exclusive)
          // that is border3dFeatures planes larger than the tile on each side.
          int border3dFeatures = m_configuration.Classifier.FeatureSet.MaxScaleInPixelsZDirection;
          var indicesFrom = inZ - border3dFeatures;
          var nz = inZ + tileRegion.Depth + border3dFeatures;
          // A window starting below Z1 is shifted up, and one ending past Z2 is pulled back. For
          // example, with Z1 0, Z2 9, inZ 8, Depth 2 and border 2, the window 6..12 becomes nz 10
          // and start 4, so planes 4 to 9 are read.
          if (indicesFrom < inputExtent.CroppedBounds.Z1)
          {
            nz += inputExtent.CroppedBounds.Z1 - indicesFrom;
            indicesFrom = inputExtent.CroppedBounds.Z1;
          }
          if (nz > inputExtent.CroppedBounds.Z2 + 1)
          {
            nz = inputExtent.CroppedBounds.Z2 + 1;
            indicesFrom = nz - tileRegion.Depth - 2 * border3dFeatures;
            if (indicesFrom < inputExtent.CroppedBounds.Z1)
              indicesFrom = inputExtent.CroppedBounds.Z1;
          }
          // One component per input channel; the depth matches the Z window computed above.
          using var inputContainer = ImageBuffer.CreateNative(
            inputStorage.Scope.PixelType, inputRegion.Width, inputRegion.Height, nz - indicesFrom, inputChannels.Length);
          inputContainer.Allocate();

          var readRectangle = new Rectangle(inputRegion.Left, inputRegion.Top, inputRegion.Width, inputRegion.Height);
          for (int i = 0; i < inputChannels.Length; i++)
          {
            // Each channel is read into its own component view of the shared buffer, starting at
            // plane indicesFrom of frame inT.
            var subView = ImageBufferUtil.GetChannelView(inputContainer, i, 1);
            ReadVoxelStorage.Read3DZoom(inputStorage, subView, readRectangle, inputStorage.Extent.CroppedBounds.Bounds2D, inT, indicesFrom, 1, inputChannels[i]);
          }

          // Parallel.For bodies share one monitor, so progress updates are serialized with a lock.
          lock (monitor)
            monitor.Worked();

          if (monitor.IsCanceled)
          {
            return;
          }

          // The label result uses UInt16 and the probability result Float32; the buffer covers
          // only the tile, not the padding.
          using var outputBuffer = ImageBuffer.CreateNative(m_settings.ExportClass < 0 ? PixelType.UInt16 : PixelType.Float32,
            tileRegion.Width, tileRegion.Height, tileRegion.Depth, 1);
          outputBuffer.Allocate();
          // The tile's offset inside the padded input buffer, e.g. tile Left 100 with inputRegion
          // X 92 gives X 8, and Z is the tile's first plane within the read window.
          var exportPoint = new Point() { X = tileRegion.Left - inputRegion.X, Y = tileRegion.Top - inputRegion.Y, Z = inZ - indicesFrom };

          if (m_settings.ExportClass < 0)
          {
            MachineLearningRunner.Classify(m_configuration,
              inputContainer, outputBuffer,
              exportPoint,
             parallelismPerBlock, computationDevices, new SubProgressMonitor(monitor, 10));
          }
          else
          {
            MachineLearningRunner.CalculateProbabilities(m_configuration, m_settings.ExportClass,
              inputContainer, outputBuffer,
              exportPoint,
              parallelismPerBlock, computationDevices,
              new SubProgressMonitor(monitor, 10));
          }

          if (monitor.IsCanceled)
          {
            return;
          }
          // Each result plane is converted into the output storage's pixel type before writing.
          using var singlePlane = ImageBuffer.CreateNative(outputStorage.Scope.PixelType, outputBuffer.Width, outputBuffer.Height, 1, 1);
          singlePlane.Allocate();

          var writeRectangle = new Rectangle(tileRegion.Left, tileRegion.Top, tileRegion.Width, tileRegion.Height);
          // Write coordinates are made relative to the origin of bounds, the intersection of the
          // cropped input extent with the storage scope.
          writeRectangle.X -= bounds.X;
          writeRectangle.Y -= bounds.Y;

          for (int z = 0; z < tileRegion.Depth; z++)
          {
            ImageBufferUtil.Convert(ImageBufferUtil.GetStackSubView(outputBuffer, z, 1), singlePlane);
            outputStorage.WriteChannelData(singlePlane.DataPtr, singlePlane.BufferSize, writeRectangle,
              outT,
              outz + z,
              outputChannel);
            if (monitor.IsCanceled)
            {
              return;
            }

            // Listeners are notified after every written plane, so results appear while later
            // planes are still being processed.
            AnalysisCore.Site.RaiseRegionModified(outputStorage.Document, outputStorage.Scope, outT, outz + z, writeRectangle);
          }
          lock (monitor)
            monitor.Worked();
        });
    }
    catch (OperationCanceledException)
    {
    }

    // Runs after all work items have finished, including after a cancellation, which Parallel.For
    // reports through the caught exception.
    inputStorage.Close(new NullErrorHandler(), false, false, new NullProgressMonitor());

    // Cancellation is checked on the monitor rather than the exception, so a run canceled after
    // its last item still reports Canceled.
    return (monitor.IsCanceled) ? OperationResult.Canceled() : OperationResult.Ok();
  }

  public override OperationResult Configure()
  {
    // The base result is kept but checked only after the training check, so a missing training is
    // reported before any base error.
    var result = base.Configure();

    if (Configuration == null || !MachineLearningRunner.CanRun(Configuration))
      return OperationResult.Error(
             "No Machine Learning training created yet. Please create or import a training.");
    if (result.IsError)
      return result;
    if (StorageFactory.GetChannelIdentifiers(this.GetPrimaryInputPort(), this.GetPrimaryInputPort().Channels).ToArray().Any(ch => ch == null))
      return OperationResult.Error("There is no selection for at least one of the input channels of the training.");

    var extent = this.GetPrimaryInputPort().Extent;
    if (extent.PixelType.Info().IsCompound)
    {
      return OperationResult.Error("Cannot process compound pixel types.");
    }

    // The two pixel sizes returned here are used only in the messages below.
    PixelSizeValidation.ValidatePixelSize(Configuration, extent, out var currPX,
      out var configPX);

    // The same adaptation check runs twice: failing it with last argument 0 is an error, while
    // failing it with 0.2 further down is only a warning.
    if (!Configuration.Classifier.FeatureSet.FeatureSizeAdaptionPossible(
        extent.PixelSize.X,
        extent.PixelSize.Y,
        extent.PixelSize.Z, 10, 0))
    {
      return OperationResult.Error(
        "The pixel sizes are too different to run the training. Consider changing the Input ROI scaling.\nCurrent pixel size is " +
        $"{currPX} and the training was " +
        $"created using a pixel size of {configPX}.");
    }

    // Minimum lateral and Z extents implied by the largest feature scale, e.g. MaxScaleInPixels 4
    // with FeatureZoom 1.0 needs 8 pixels, and a Z scale of 2 needs 5 planes.
    var minPlanes = (int)
      (Configuration.Classifier.FeatureSet.MaxScaleInPixels * Configuration.Classifier.FeatureSet.FeatureZoom * 2);
    var minPlanesZ = (int)((Configuration.Classifier.FeatureSet.MaxScaleInPixelsZDirection * Configuration.Classifier.FeatureSet.FeatureZoom) * 2 + 1);

    if ((Configuration.Classifier?.Uses3DFeatures ?? false) && extent.CroppedBounds.SizeZ < minPlanesZ)
    {
      return OperationResult.Error(
              "To run this training you need an Input ROI with at least " + minPlanesZ +
              " planes.");
    }

    if(extent.CroppedBounds.SizeX < minPlanes || extent.CroppedBounds.SizeY < minPlanes)
    {
      return OperationResult.Error(
  "To run this training you need an Input ROI with atleast " + minPlanes +
  " pixels in each dimension.");
    }
    // Warnings return immediately, so this one hides the pixel-size warning below.
    if (AutoMatchingWarning)
    {
      return OperationResult.Warning(
        "The channels were matched automatically, you should check if the current matching is correct.");
    }

    if (!Configuration.Classifier.FeatureSet.FeatureSizeAdaptionPossible(
        extent.PixelSize.X,
        extent.PixelSize.Y,
        extent.PixelSize.Z, 10, 0.2))
    {
      return OperationResult.Warning(
        "Due to large differences in pixel size between the current (" + currPX +
        ") and the training image set(" + configPX +
        ") some features are very small and might not give the expected results.");
    }

    return result;
  }

  public override void LoadJsonSettings(string json, ISettingsErrorHandler errorHandler)
  {
    // Turned off so the settings' own model file is used; the Configuration setter below may then
    // reset ExportClass if the loaded training has fewer classes.
    AutoLoadConfiguration = false;
    m_settings = LoadJsonSettings<ClassifierFilterSettings>(json, errorHandler,
      ClassifierFilterSettings.CreateDefault);
    Configuration = MLPixelOperationConfig.FromFile(m_settings.ModelFilePath);
  }
  public override void SaveSettings(System.Xml.XmlElement element, SerializationContext context)
  {
    // The model path is refreshed only for a runnable training; otherwise the previously stored
    // path is saved unchanged.
    if (MachineLearningRunner.CanRun(Configuration))
    {
      m_settings.ModelFilePath = (Configuration?.Classifier as MLOnnxFileClassifier)?.OnnxModel ?? string.Empty;
    }

    element.InnerText = JsonConvert.SerializeObject(m_settings);
  }

  /// <summary>
  /// Only the first selected input channel is reported, and nothing is reported without a training
  /// or a selection.
  /// </summary>
  public override IEnumerable<ChannelIdentifier> GetInputChannelsForOutput()
  {
    if (Configuration != null)
    {
      var channels = Channels;
      var inputChannel = (channels != null && channels.Length != 0) ? channels[0] : null;
      if (inputChannel != null)
        return new[] { StorageFactory.GetChannelIdentifier(this.GetPrimaryInputPort(), inputChannel) };
    }
    return Enumerable.Empty<ChannelIdentifier>();
  }

  /// <summary>
  /// Returns null rather than throwing for unresolved channels, no device, a frame or plane outside
  /// the input, cancellation or any exception.
  /// </summary>
  public virtual Image? GetPreview(PreviewRequest request, IProgressMonitor monitor)
  {
    var inputChannels = Channels.Select(chId =>
    {
      var ch = StorageFactory.GetChannelIdentifier(this.GetPrimaryInputPort(), chId);
      return (ch != null) ? new ChannelIdentifierWithComponent(ch, chId.Component) : null;
    }).ToArray();
    if (inputChannels.Any(ch => ch == null))
      return null;

    using var computationDevices = new MLComputationDevices(
      (Configuration?.Classifier as MLOnnxFileClassifier)?.OnnxModel);
    if (computationDevices?.IplDevice is null || this.Configuration is not MLPixelOperationConfig configuration)
      return null;

    VoxelStorage? inputStorage = null;
    try
    {
      inputStorage = StorageFactory.GetOrCreatePreviewVoxelStorage(this.GetPrimaryInputPort(), inputChannels);

      var calc = new FeatureBasedClassifierPreview();
      var refExtent = inputStorage.Extent;
      var refBounds = refExtent.CroppedBounds.Bounds2D;
      var refNativeBounds = refExtent.CroppedBounds;

      var calcBounds = request.PreviewBounds;
      var frame = calcBounds.T1;
      var plane = calcBounds.Z1;
      // The ratio of output width to requested width, e.g. 256 pixels for a 1024-wide region gives
      // 0.25; below 1 the preview is computed at reduced resolution.
      var zoom = request.DesiredResolution.SizeX / (double)request.PreviewBounds.SizeX;

      // Unlike Run, the feature set is adapted only when adaptation is possible; otherwise it
      // keeps its current scales.
      if (configuration.Classifier.FeatureSet.FeatureSizeAdaptionPossible(inputStorage.GetPixelSize()))
      {
        configuration.Classifier.FeatureSet.AdaptToPixelSize(inputStorage.GetPixelSize());
      }

      calc.SetMachineLearningConfig(configuration);
      calc.UpdatePreviewStatus(inputStorage, (uint)frame, (uint)plane, inputChannels);

      var previewTileSize = ClassifierOperationsHelper.GetTileSize(configuration.Classifier.FeatureSet.MaxScaleInPixelsZDirection,
        configuration.FeatureZoom, configuration.ChannelInfos.Length, configuration.Classifier.FeatureSet.SampleCount,
        computationDevices.IplDevice, computationDevices.IsIplUsingGPU);

      var image = new Bitmap(request.DesiredResolution.SizeX, request.DesiredResolution.SizeY, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
      if (frame < refNativeBounds.T1 || frame > refNativeBounds.T2)
        return null;

      if (plane < refNativeBounds.Z1 || plane > refNativeBounds.Z2)
        return null;

      // Downsampled branch: the requested and reference rectangles are zoomed and scaled to pixel
      // size, and tiles are taken from their intersection, so tiles are placed without further
      // scaling.
      if (zoom < 1)
      {
        var readRect = request.PreviewBounds.Bounds2D;
        readRect.Zoom(zoom);
        readRect = FeatureBasedClassifierPreview.ScaleRectToPixelSize(readRect, refExtent.PixelSize.X, refExtent.PixelSize.Y, false);

        var readRefRect = refBounds;
        readRefRect.Zoom(zoom);
        readRefRect = FeatureBasedClassifierPreview.ScaleRectToPixelSize(readRefRect, refExtent.PixelSize.X, refExtent.PixelSize.Y, false);

        var readRect2 = readRect;
        readRect2.Intersect(readRefRect);

        // Counts tiles for the progress total, e.g. a width of 500 with tile size 128 gives 4
        // pieces.
        var numberOfXpieces = (int)Math.Ceiling(readRect2.Width / (float)previewTileSize);
        var numberOfYpieces = (int)Math.Ceiling(readRect2.Height / (float)previewTileSize);

        monitor.BeginTask("Calculating Machine Learning filter preview", numberOfXpieces * numberOfYpieces);

        for (int x = readRect2.X; x < readRect2.X + readRect2.Width; x += previewTileSize)
        {
          for (int y = readRect2.Y; y < readRect2.Y + readRect2.Height; y += previewTileSize)
          {
            var details = new PreviewDetails
            {
              Use3DFeatures = configuration.Classifier?.Uses3DFeatures ?? false,

              PreviewZoom = zoom,
              TileBounds = new Rectangle(x, y, previewTileSize, previewTileSize),

              ZoomedPreview = true,
              FeatureZoom = 1.0,
              MaxReadBounds = readRefRect,
              IlastikImport = false
            };
            var td = details.TileBounds;
            // Clips the fixed-size tile so the last row and column do not extend past the readable
            // area.
            td.Intersect(readRect2);
            details.TileBounds = td;

            Bitmap? sub;
            if (ExportClass < 0)
            {
              // Each tile gets 0.95 of a unit here plus 0.05 below, matching the one unit per tile
              // set in BeginTask.
              sub = calc.GetPrediction(details, computationDevices, new SubProgressMonitor(monitor, 0.95));
            }
            else
            {
              details.ClassToThreshold = ExportClass;
              sub = calc.GetProbabilityMap(details, computationDevices, new SubProgressMonitor(monitor, 0.95));
            }

            if (monitor.IsCanceled)
              return null;

            DrawHelper.AddSubImageData(sub!, image, new PointF(x - readRect.X, y - readRect.Y));
            monitor.Worked(0.05);
          }
        }
      }
      else
      {
        // Full-resolution branch: tiles are computed at native resolution from the part of the
        // request inside the input, then scaled by zoom when drawn.
        var calcRect = request.PreviewBounds.Bounds2D;
        var readRect = request.PreviewBounds.Bounds2D;
        readRect.Intersect(refBounds);

        var calcRectOrigin = calcRect;

        var numberOfXpieces = (int)Math.Ceiling(readRect.Width / (float)previewTileSize);
        var numberOfYpieces = (int)Math.Ceiling(readRect.Height / (float)previewTileSize);

        // Ten units per tile: nine for the sub-monitor and one for the Worked call after drawing.
        monitor.BeginTask("Calculating Machine Learning filter preview", numberOfXpieces * numberOfYpieces * 10);

        for (int x = readRect.X; x < readRect.X + readRect.Width; x += previewTileSize)
        {
          for (int y = readRect.Y; y < readRect.Y + readRect.Height; y += previewTileSize)
          {
            var details = new PreviewDetails
            {
              Use3DFeatures = configuration.Classifier?.Uses3DFeatures ?? false,

              PreviewZoom = 1.0,

              TileBounds = new Rectangle(x, y, previewTileSize, previewTileSize),

              ZoomedPreview = false,
              MaxReadBounds = refBounds,
              IlastikImport = false,
              FeatureZoom = 1.0
            };

            var td = details.TileBounds;
            td.Intersect(readRect);
            details.TileBounds = td;

            Bitmap? sub;
            if (ExportClass < 0)
            {
              sub = calc.GetPrediction(details, computationDevices, new SubProgressMonitor(monitor, 9));
            }
            else
            {
              details.ClassToThreshold = ExportClass;
              sub = calc.GetProbabilityMap(details, computationDevices, new SubProgressMonitor(monitor, 9));
            }

            if (monitor.IsCanceled)
              return null;

            sub = DrawHelper.UpScaleImage(sub!, zoom, refExtent.PixelSize.X, refExtent.PixelSize.Y);
            // Tile positions are offset from the request origin and multiplied by zoom so they
            // line up with the upscaled tile images.
            DrawHelper.AddSubImageData(sub, image, new PointF((float)((x - calcRectOrigin.X) * zoom), (float)((y - calcRectOrigin.Y) * zoom)));
            monitor.Worked();
          }
        }
      }

      if (monitor.IsCanceled)
        return null;

      return image;
    }
    catch (Exception e)
    {
      // Any failure is logged and turned into a missing preview; the finally block still closes
      // the preview storage.
      AnalysisCore.LoggerFactory.CreateLogger<ClassifierFilterOperation>().LogError(AnalysisEventIds.OperationsClassifier_IlastikFilterPreviewFailed, e, "MLFilter Preview failed.");
      return null;
    }
    finally
    {
      inputStorage?.Close(new NullErrorHandler(), false, false, new NullProgressMonitor());
    }
  }

  /// <summary>
  /// A null configuration is accepted and leaves ConfigName empty.
  /// </summary>
  public void ManuallySetClassifier(MLPixelOperationConfig config)
  {
    this.Configuration = config;
    this.ConfigName = config?.Name ?? string.Empty;
  }
}
