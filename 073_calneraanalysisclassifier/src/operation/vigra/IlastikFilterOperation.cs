using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using analysisoperations.classifier;
using calnera.analysis.classifier.classifier.model;
using calnera.analysis.classifier.classifier.runner;
using calnera.analysis.classifier.model;
using calnera.analysis.classifier.operation.scikit;
// using calnera.analysis.config;
using calnera.analysis.core;
using calnera.analysis.design;
// using calnera.analysis.events;
using calnera.analysis.imageProcessing.utils;
using calnera.analysis.preview;
using calnera.analysis.runner;
using calnera.browser;
using calnera.browser.image;
// using calnera.device.devicechannels;
using calnera.ImageAbstraction;
using Point = calnera.processing.settings.Point;

namespace calnera.analysis.classifier.operation.vigra
{
    /// <summary>
    /// OperationReference for IlastikImageMLOperation.
    /// </summary>
    [Operation("calnera.analysis.filter.Ilastik",
                Name = "Machine Learning Probability",
                IsDeprecatedOperation = true,
                CategoryId = "operation.category.voxel",
                HelpId = 1008)]
    public class IlastikFilterOperation : VoxelOperationBase, IIlastikImageMLOperation, ISimplePreviewOperation, IDeprecatedOperation
    {
        private IlastikFilterSettings m_settings;
        private VigraConfiguration m_configuration;

        /// <summary>
        /// Construct a new instance using the specified operation descriptor.
        /// </summary>
        /// <param name="descriptor">Operation descriptor object.</param>
        public IlastikFilterOperation(OperationDescriptor descriptor) : base(descriptor)
        {
            m_settings = IlastikFilterSettings.CreateDefault();
            m_configuration = null;
            AutoMatchingWarning = false;
            AutoLoadConfiguration = true;
            CreateNewChannels = true;
        }

        #region IIlastikPixelClassification members
        /// <summary>
        /// Gets whether the operation is unsupported or not.
        /// </summary>
        public bool IsUnsupported => false;

        /// <summary>
        /// Gets whether the operation is deprecated or not.
        /// </summary>
        public bool IsDeprecated => true;

        public override string ChannelNamePattern { get => RenameChannelsTransform.OperationNamePattern; }

        /// <summary>
        /// Gets or sets the input channels to read from.
        /// </summary>
        public InputId[] Channels
        {
            get => GetPrimaryInputPort().Channels;
            set
            {
                if (InputId.AreEqual(Channels, value))
                    return;

                if (Pipeline != null)
                    GetPrimaryInputPort().SetConnection(value, true);
            }
        }

        /// <summary>
        /// true if channel matching was done automatically. False if specified explicitly.
        /// </summary>
        public bool AutoMatchingWarning { get; set; }

        public int ExportClass
        {
            get => m_settings.ExportClass;
            set
            {
                if (ExportClass != value)
                {
                    m_settings.ExportClass = value;
                    OnPropertyChanged(nameof(ExportClass));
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
                    OnPropertyChanged(nameof(OutputMode));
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
                    OnPropertyChanged(nameof(OutputFilePath));
                }
            }
        }

        public override bool CreateNewChannels
        {
            get => m_settings.CreateNewChannels;
            set
            {
                if (CreateNewChannels != value)
                {
                    m_settings.CreateNewChannels = value;
                    OnPropertyChanged(nameof(CreateNewChannels));
                }
            }
        }

        /// <summary>
        /// Determines if each time the Configure() method is run - or if a new model was connected to the operation - that the configuation is loaded from the
        /// model. False to keep the previous configuration - mainly useful loading old nodles.
        /// </summary>
        public bool AutoLoadConfiguration { get; set; }

        /// <summary>
        /// Gets or sets the Ilastik config that defines the pixel classification.
        /// </summary>
        public VigraConfiguration Configuration
        {
            get { return m_configuration; }
            set
            {
                if (m_configuration != value)
                {
                    m_configuration = value;
                    if (m_configuration != null && m_configuration.Classifier != null && m_configuration.Classifier.Classes != null && m_configuration.Classifier.Classes.Length <= ExportClass)
                    {
                        ExportClass = -1;
                    }
                    OnPropertyChanged(nameof(Configuration));
                }
            }
        }
        #endregion

        /// <summary>
        /// Runs the operation on a Site.
        /// </summary>
        public override OperationResult Run(IProgressMonitor monitor)
        {
            using IMLComputationDevices computationDevice = new MLComputationDevices();
            if (computationDevice?.IplDevice == null)
            {
                return OperationResult.Error("No IPL device available.");
            }

            // channels
            var inputChannels = Channels.Select(chId =>
            {
                var ch = StorageFactory.GetChannelIdentifier(GetPrimaryInputPort(), chId);
                if (ch != null)
                    return new ChannelIdentifierWithComponent(ch, chId.Component);
                return null;
            }).ToArray();

            foreach (var ch in inputChannels)
            {
                if (ch == null)
                {
                    return OperationResult.Error("Channel missing");
                }
            }

            VoxelStorage outputStorage = GetOutputStorage<VoxelStorage>(0);

            var outputChannel = GetOutputChannelForInput(outputStorage, inputChannels[0].Channel);

            if (!AnalysisValidation.CheckChannel(outputStorage, outputChannel))
            {
                return OperationResult.Error("Invalid channel configuration detected.");
            }

            InputPort inputPort = GetPrimaryInputPort();
            OutputPort outputPort = GetPrimaryOutputPort();

            VoxelStorage inputStorage = StorageFactory.GetInputVoxelStorage(inputPort, inputChannels);  //scaledInputstorage not needed as the roi will be read from the currently scaled storage

            // Storages
            OperationResult result = AnalysisValidation.CheckInputStorage(inputStorage);
            if (result.IsError)
            {
                return result;
            }

            result = AnalysisValidation.CheckOutputStorage(outputStorage);
            if (result.IsError)
            {
                return result;
            }

            // Extents
            Extent inputExtent = inputStorage.Extent;
            Extent outputExtent = outputPort.Extent;

            result = AnalysisValidation.CheckExtent(inputExtent);
            if (result.IsError)
            {
                return result;
            }

            VoxelStorageUtil.CopySettings(outputStorage, inputStorage);

            var splitter = IlastikOperationsHelper.GetSplitter(inputExtent.ToImageRegion(), m_configuration, inputExtent.PixelSize, computationDevice.IplDevice, computationDevice.IsIplUsingGPU);
            FeatureCalculationBorder borderSize = VigraRunner.GetBorderSize(m_configuration);
            var bounds = Rectangle.Intersect(inputExtent.CroppedBounds.Bounds2D, inputStorage.Scope.Bounds.Bounds2D);

            var inBounds = inputExtent.CroppedBounds.Bounds2D;
            var outBounds = outputExtent.CroppedBounds.Bounds2D;
            if (inBounds.Width != outBounds.Width || inBounds.Height != outBounds.Height)
            {
                // this should never happen ...
                return OperationResult.Error("Input and output region differ in size.");
            }

            if (!AnalysisValidation.CheckChannels(inputStorage, inputChannels).IsOk)
            {
                return OperationResult.Error("Invalid channel configuration detected.");
            }

            if (!AnalysisValidation.CheckChannel(outputStorage, outputChannel))
            {
                return OperationResult.Error("Invalid channel configuration detected.");
            }

            // One unit of work per (time frame, split) pair; each unit reports 12 ticks: 1 after
            // reading, 10 from the classifier sub-monitor, 1 after writing. E.g. 3 frames and 4
            // splits give 12 units and 144 ticks.
            int processCount = inputExtent.CroppedBounds.SizeT * splitter.SplitCount;
            monitor.BeginTask("Classify input voxels", processCount * 12);

            // At most two work units run at once; a single unit runs alone. The core count is then
            // shared among them: on 16 cores with 2 units each classifier call gets 8 threads.
            var parallelOptions = new ParallelOptions() { CancellationToken = monitor.Token, MaxDegreeOfParallelism = processCount > 1 ? 2 : 1 }; // just to be sure, otherwise we could end with an race condition issue in truffle model
            var maxDegreeOfParallelism = (int)Math.Ceiling((float)Environment.ProcessorCount / parallelOptions.MaxDegreeOfParallelism);


            PixelSize pixelsize = inputStorage.Scope.PixelSize;
            m_configuration.Classifier.FeatureSet.AdaptToPixelSize(pixelsize);

            try
            {
                // each time is processed independently ...
                Parallel.For(0, processCount, parallelOptions, index =>
                {
                    // which time frame (0 .. 999)?
                    var timeFrame = (int)Math.Floor((1.0 * index) / (1.0 * splitter.SplitCount));

                    // which split (0 .. x,999)?
                    var split = index - splitter.SplitCount * timeFrame;
                    ImageRegion region = splitter.GetSplit(split);

                    // time frame
                    int inTime = inputExtent.CroppedBounds.T1 + timeFrame;
                    int outTime = outputExtent.CroppedBounds.T1 + timeFrame;

                    // Read
                    int inFront = region.Front - inputExtent.CroppedBounds.Z1 + inputExtent.CroppedBounds.Z1;
                    // Shifts the plane from input coordinates to output coordinates, so the output
                    // may start at a different Z than the input.
                    int outFront = region.Front - inputExtent.CroppedBounds.Z1 + outputExtent.CroppedBounds.Z1;

                    // test if frame is in range
                    if (!AnalysisValidation.CheckFrame(inputStorage.Scope, inTime) || !AnalysisValidation.CheckFrame(outputStorage.Scope, outTime))
                    {
                        return;
                    }

                    if (!AnalysisValidation.CheckPlane(inputStorage.Scope, inTime, inFront) || !AnalysisValidation.CheckPlane(outputStorage.Scope, outTime, outFront))
                    {
                        return;
                    }

                    if (monitor.IsCanceled)
                    {
                        return;
                    }

                    // Read the input region that is the union of all channel regions and contains region expanded by border.
                    Rectangle bufferEx = Rectangle.Inflate(new Rectangle(region.Left, region.Top, region.Width, region.Height), borderSize.X, borderSize.Y);

                    // intersect with frame ...
                    Rectangle bufferBounds = inputStorage.Scope.GetFrameRectangle(inTime);
                    bufferEx = Rectangle.Intersect(bufferEx, bufferBounds);

                    // Ensure the region is big enough for the convolution to start and end inside, e.g. pad with zeros ...
                    bool pad = false;
                    // After clipping near a frame edge the buffer can be narrower than one full
                    // filter kernel (2 * border + 1). It is grown again so the kernel fits. For
                    // example, with border 5 and width 7, it is inflated by 4 on each side to
                    // width 15.
                    if (bufferEx.Width < (2 * borderSize.X + 1))
                    {
                        bufferEx = Rectangle.Inflate(bufferEx, (2 * borderSize.X + 1) - bufferEx.Width, 0);
                        pad = true;
                    }

                    if (bufferEx.Height < (2 * borderSize.Y + 1))
                    {
                        bufferEx = Rectangle.Inflate(bufferEx, 0, (2 * borderSize.Y + 1) - bufferEx.Height);
                        pad = true;
                    }

                    // Intersect with frame only if no padding was added (otherwise padding area might be cut off)
                    if (pad)
                    {
                        bufferEx = Rectangle.Intersect(bufferEx, bufferBounds);
                    }

                    int scaleInPixelsZ = m_configuration.Classifier.FeatureSet.MaxScaleInPixelsZDirection;

                    // The Z range read is the split depth plus the largest Z feature scale above
                    // and below. A range that runs past the cropped start is moved down, keeping
                    // its length. One that runs past the end is moved up and clipped at Z1. For
                    // example, with Z1=0, Z2=9, depth 4, scale 2 and front 0, planes 0..8 are
                    // read.
                    int outRangeStart = inFront - scaleInPixelsZ;
                    int outRangeEnd = inFront + region.Depth + scaleInPixelsZ; // exclusive
                    if (outRangeStart < inputExtent.CroppedBounds.Z1)
                    {
                        outRangeEnd += inputExtent.CroppedBounds.Z1 - outRangeStart;
                        outRangeStart = inputExtent.CroppedBounds.Z1;
                    }

                    if (outRangeEnd > inputExtent.CroppedBounds.Z2 + 1)
                    {
                        outRangeEnd = inputExtent.CroppedBounds.Z2 + 1;
                        outRangeStart = outRangeEnd - (region.Depth + 2 * scaleInPixelsZ);
                        if (outRangeStart < inputExtent.CroppedBounds.Z1)
                        {
                            outRangeStart = inputExtent.CroppedBounds.Z1;
                        }
                    }

                    // Combine all channels into one multi-channel buffer.
                    using ImageBuffer pixelBuffer = ImageBuffer.CreateNative(PixelTypeExtensions.Info(inputStorage.Scope.PixelType).ComponentType, bufferEx.Width, bufferEx.Height, outRangeEnd - outRangeStart, inputChannels.Length);
                    pixelBuffer.Allocate();

                    // Create destination rect in the buffer.
                    Rectangle dstRect = new Rectangle(bufferEx.Left, bufferEx.Top, bufferEx.Width, bufferEx.Height);

                    for (int ch = 0; ch < inputChannels.Length; ++ch)
                    {
                        // Read the current channel into a single channel buffer.
                        ImageBuffer channelPixels = ImageBufferUtil.GetChannelView(pixelBuffer, ch, 1);

                        // Each channel fills one channel view of the shared buffer, starting at
                        // plane outRangeStart.
                        ReadVoxelStorage.Read3DZoom(inputStorage, channelPixels, dstRect, inputStorage.Extent.CroppedBounds.Bounds2D, inTime,
                            outRangeStart, 1, inputChannels[ch]);
                    }

                    // Progress is reported from parallel units, so the monitor calls are
                    // serialized.
                    lock (monitor)
                    {
                        monitor.Worked();
                    }

                    if (monitor.IsCanceled)
                    {
                        return;
                    }

                    // Create destination buffer.
                    PixelType destType = ExportClass < 0 ? PixelType.UInt8 : PixelType.Float32;
                    using var probMap = ImageBuffer.CreateNative(destType, region.Width, region.Height, region.Depth, m_configuration.Classifier.Classes.Length);
                    probMap.Allocate();

                    // The front region location needs adaption if the src or dest region do not start at 0.
                    var destPos = new Point
                    {
                        X = region.Left - dstRect.X, // this should be 0
                        Y = region.Top - dstRect.Y,
                        Z = inFront - outRangeStart // this also should be 0
                    };

                    // classify the raw data
                    using var mlComputationDevice = new MLComputationDevices();

                    if (ExportClass < 0)
                    {
                        VigraRunner.Classify(m_configuration, pixelBuffer, probMap, destPos, maxDegreeOfParallelism, mlComputationDevice , new SubProgressMonitor(monitor, 10));
                    }
                    else
                    {
                        VigraRunner.CalculateProbabilities(m_configuration, ExportClass, pixelBuffer, probMap, destPos, maxDegreeOfParallelism, mlComputationDevice, new SubProgressMonitor(monitor, 10));
                    }

                    if (monitor.IsCanceled)
                    {
                        return;
                    }

                    // write to destination
                    using ImageBuffer outBuffer = ImageBuffer.CreateNative(PixelTypeExtensions.Info(outputStorage.Scope.PixelType).ComponentType, probMap.Width, probMap.Height, 1, 1);
                    outBuffer.Allocate();

                    // Write rectangle is relative to the input storage's 2D bounds, not absolute
                    // image coordinates.
                    Rectangle regionRect = new Rectangle(region.Left, region.Top, region.Width, region.Height);
                    regionRect.X -= bounds.X;
                    regionRect.Y -= bounds.Y;
                    // The result is converted to the output pixel type and written plane by plane.
                    // A region-modified event is raised for each plane so views refresh.
                    for (int iSplitFront = 0; iSplitFront < region.Depth; ++iSplitFront)
                    {
                        // Note: Write the ouput to the front that should be written (e.g input was expaned by border region).
                        var src = ImageBufferUtil.GetStackSubView(probMap, iSplitFront, 1);
                        ImageBufferUtil.Convert(src, outBuffer);

                        outputStorage.WriteChannelData(outBuffer.DataPtr, outBuffer.BufferSize, regionRect,
                            outTime, outFront + iSplitFront, outputChannel);

                        if (monitor.IsCanceled)
                        {
                            return;
                        }

                        AnalysisCore.Site.RaiseRegionModified(outputStorage.Document, outputStorage.Scope, outTime, outFront + iSplitFront, regionRect);
                    }

                    lock (monitor)
                    {
                        monitor.Worked();
                    }
                });
            }
            catch (OperationCanceledException) { /* Handled later by global checks. */ }

            // The input storage is closed on every path out of the loop. Error paths before the
            // loop return without closing it.
            inputStorage.Close(new NullErrorHandler(), false, false, new NullProgressMonitor());

            return monitor.IsCanceled ? OperationResult.Canceled() : OperationResult.Ok();
        }

        /// <summary>
        /// This method verifies, if the node is ready for execution.
        /// </summary>
        /// <remarks>
        /// A operation node gets calls its <see cref="Run()"/> method when the user starts the execution (usually by clicking a play button in the UI).
        /// To avoid possibly long-running services to fail immediately, a operation node shell make ready for execution.
        /// For this, the operation node calls its <see cref="Configure()"/> method first.
        /// Typicall checks done here, concern the configuration of the operation and local disk-space.
        /// A operation node might check if all parameters are set correctly, all connections to be OK and calculates the output storage (e.g. image) properties.
        /// But this depends on the operations.
        /// If there is some inconsistence, the node shell return an <see cref="OperationResult"/> with state non-OK, describing the issue.
        /// If no issue is found, the node can set paramter for tye <see cref="Run()"/> operation, and returns an OK object.
        /// </remarks>
        public override OperationResult Configure()
        {
            // The base check runs first, but a missing or unusable training is reported ahead of
            // any base error.
            var baseResult = base.Configure();
            if (!VigraRunner.CanRun(Configuration))
            {
                return OperationResult.Error("No Machine Learning training created yet. Please create or import a training.");
            }

            if (baseResult.IsError)
                return baseResult;

            // check channels. this is similar to the tests in run but without limitation to the scaled intersection
            var inputChannels = StorageFactory.GetChannelIdentifiers(GetPrimaryInputPort(), Channels).ToArray();
            if (inputChannels.Any(ch => ch == null))
            {
                return OperationResult.Error("There is no selection for at least one of the input channels of the training.");
            }

            InputPort inputPort = GetPrimaryInputPort();
            Extent inputExtent = inputPort.Extent;
            if (PixelTypeExtensions.Info(inputExtent.PixelType).IsCompound)
            {
                return OperationResult.Error("Cannot process compound pixel types.");
            }

            IlastikPixelSizeValidation.CheckMissingPixelSize(Configuration, inputPort);
            IlastikPixelSizeValidation.ValidatePixelSize(Configuration, inputExtent, out var targetPx, out var trainingPx);

            // Imported trainings allow feature rescaling only within their maximum scale with
            // tolerance 0.1; native trainings allow up to 10 with no tolerance.
            if (Configuration.IlastikImport)
            {
                if (!Configuration.Classifier.FeatureSet.FeatureSizeAdaptionPossible(inputExtent.PixelSize.X, inputExtent.PixelSize.Y, inputExtent.PixelSize.Z, Configuration.Classifier.FeatureSet.GetMaxScale, 0.1))
                {
                    return OperationResult.Error("The pixel sizes are too different to run the training. Consider changing the Input ROI scaling.\nCurrent pixel size is " + targetPx +
                                                 " and the training was created using a pixel size of " + trainingPx + ".");
                }
            }
            else
            {
                if (!Configuration.Classifier.FeatureSet.FeatureSizeAdaptionPossible(inputExtent.PixelSize.X, inputExtent.PixelSize.Y, inputExtent.PixelSize.Z, 10, 0))
                {
                    return OperationResult.Error("The pixel sizes are too different to run the training. Consider changing the Input ROI scaling.\nCurrent pixel size is " + targetPx +
                                                 " and the training was created using a pixel size of " + trainingPx + ".");
                }
            }
            // Minimum ROI size: twice the largest scaled feature extent, plus one plane in Z. For
            // example, max scale 3 and zoom 1 need 6 pixels in X and Y and 7 planes.
            int maxWidth = (int)(Configuration.Classifier.FeatureSet.MaxScaleInPixels * Configuration.Classifier.FeatureSet.FeatureZoom*2);
            int maxDepth = (int)(Configuration.Classifier.FeatureSet.MaxScaleInPixelsZDirection * Configuration.Classifier.FeatureSet.FeatureZoom*2 + 1);
            if(Configuration.Use3DFeatures)
            {
                if (inputExtent.CroppedBounds.SizeZ < maxDepth)
                {
                    return OperationResult.Error("To run this training you need an Input ROI with at least " + maxDepth.ToString() + " planes.");
                }
            }
            if (inputExtent.CroppedBounds.SizeX < maxWidth || inputExtent.CroppedBounds.SizeY < maxWidth)
            {
                return OperationResult.Error("To run this training you need an Input ROI with atleast " + maxWidth.ToString() + " pixels in each dimension.");
            }

            // The auto-matching warning is returned before the later warnings, so only one warning
            // is shown at a time.
            if (AutoMatchingWarning)
            {
                return OperationResult.Warning("The channels were matched automatically, you should check if the current matching is correct.");
            }

            // Same check with tolerance 0.2: still runnable, but features may become very small.
            if (!Configuration.Classifier.FeatureSet.FeatureSizeAdaptionPossible(inputExtent.PixelSize.X, inputExtent.PixelSize.Y, inputExtent.PixelSize.Z, 10, 0.2))
            {
                return OperationResult.Warning("Due to large differences in pixel size between the current (" + targetPx + ") and the training image set(" + trainingPx + ") some features are very small and might not give the expected results.");
            }

            if (!Configuration.Classifier.FeatureSet.AllowedToUseNonVIGRACalculation && !Configuration.IlastikImport)
            {
                return OperationResult.Warning("This is a training created with the old (slower) features. You can upgrade the training to use the new (faster) features but this might change the results slightly.");
            }

            return baseResult;
        }

        /// <summary>
        /// Loads operation settings from the XmlElement  - depreceted, needed for backward compat, as v3 does not have configuration in the backgroung store ...
        /// </summary>
        /// <param name="element">XML element containing the operation settings.</param>
        /// <param name="context">Context for which the settings are loaded.</param>
        public override void LoadSettings(XmlElement element, SerializationContext context)
        {
            // Old node files carry their configuration in the node XML. Auto-loading is turned off
            // so the configuration read here is not replaced by the one in the model.
            AutoLoadConfiguration = false; //backward compat with v3.x, that saved the configuration with the operation node, not in the model.
            // loat the actual operation settings from the json part ...
            m_settings = LoadJsonSettings<IlastikFilterSettings>(element.InnerText, context, IlastikFilterSettings.CreateDefault);

            // read the ml model if there is one in the xml part
            var xmlConfig = element.ParentNode?.SelectSingleNode("classifier") as XmlElement;
            // A configuration is set only when a non-empty classifier element exists beside the
            // settings element.
            if (!String.IsNullOrEmpty(xmlConfig?.InnerXml))
            {
                string modelName;
                Configuration = VigraConfigSerializer.LoadConfiguration(xmlConfig, out modelName);
            }
        }

        /// <summary>
        /// Loads operation settings from the JSON - not used by this operation, as this is loaded by the background storage if possible.
        /// Loads stings from the XML
        /// </summary>
        /// <param name="json">Operation settings in JSON format.</param>
        /// <param name="errorHandler">Circumstances, where an error occurs while loading the settings.</param>
        public override void LoadJsonSettings(string json, ISettingsErrorHandler errorHandler)
        {
            throw new NotSupportedException("This operation does not support loading JSON settings");
        }

        /// <summary>
        /// Stores operation settings to the XmlElement - deprecated, needed for backward compat, as v3 does not have configuration in the backgroung store ...
        /// </summary>
        /// <param name="element">XML element containing the operation settings to save.</param>
        /// <param name="context">Context for which the settings are saved.</param>
        public override void SaveSettings(XmlElement element, SerializationContext context)
        {
            // The current CUDA preference is saved with the settings.
            m_settings.ComputationMethod = MachineLearningPreferencens.PreferenceCudaComputation;

            // store most settings in the json part
            element.InnerText = JsonConvert.SerializeObject(m_settings);

            // store ml configuration in xml. do not store if it is the training inside the operation, as this is stored in the background store
            // nececary to export the nodle and open in an old v3 client.
            if (VigraRunner.CanRun(Configuration))
            {
                XmlElement xmlConfig = element.OwnerDocument.CreateElement("classifier");
                VigraConfigSerializer.SaveConfiguration(Configuration, xmlConfig);
                element.ParentNode.AppendChild(xmlConfig);
            }
        }

        /// <inheritdoc/>
        public override IEnumerable<ChannelIdentifier> GetInputChannelsForOutput()
        {
            // Only the first input channel is reported as the source of the output channel.
            if (Configuration != null)
            {
                var channels = Channels;
                if (channels != null && channels.Length > 0)
                {
                    var chId = channels[0];
                    if (chId != null)
                    {
                        return new ChannelIdentifier[] { StorageFactory.GetChannelIdentifier(GetPrimaryInputPort(), chId) };
                    }
                }
            }

            return Enumerable.Empty<ChannelIdentifier>();
        }

        #region ISimplePreviewOperation members
        public virtual Image GetPreview(PreviewRequest request, IProgressMonitor monitor)
        {
            var inputChannels = Channels.Select(chId =>
            {
                var ch = StorageFactory.GetChannelIdentifier(GetPrimaryInputPort(), chId);
                if (ch != null)
                    return new ChannelIdentifierWithComponent(ch, chId.Component);
                return null;
            }).ToArray();

            if (inputChannels.Any(ch => ch == null))
            {
                return null;
            }

            using var mlComputationDevice = new MLComputationDevices();
            if (mlComputationDevice?.IplDevice == null)
            {
                // no device
                return null;
            }

            VoxelStorage inputStorage = null;
            try
            {
                inputStorage = StorageFactory.GetOrCreatePreviewVoxelStorage(GetPrimaryInputPort(), inputChannels);

                var vp = new VigraFeatureBasedClassifierPreview();
                var inputExtent = inputStorage.Extent;
                var inCrRect = inputExtent.CroppedBounds.Bounds2D;
                var inCrBnds = inputExtent.CroppedBounds;

                var time = request.PreviewBounds.T1;
                var front = request.PreviewBounds.Z1;
                // Ratio of output pixels to source pixels. Below 1 the preview is computed on a
                // downscaled image; at 1 or above it is computed at full resolution and then
                // scaled up.
                double zoom = (double)request.DesiredResolution.SizeX / (double)request.PreviewBounds.SizeX;

                // The training is adapted to the preview pixel size only when that is possible;
                // otherwise it runs unchanged.
                if (Configuration.Classifier.FeatureSet.FeatureSizeAdaptionPossible(inputStorage.GetPixelSize()))
                {
                    Configuration.Classifier.FeatureSet.AdaptToPixelSize(inputStorage.GetPixelSize());
                }

                vp.SetMachineLearningConfig(Configuration);
                vp.UpdatePreviewStatus(inputStorage, (uint)time, (uint)front, inputChannels);

                var tileSize = IlastikOperationsHelper.GetTileSize(Configuration.Classifier.FeatureSet.MaxScaleInPixelsZDirection, Configuration.FeatureZoom,
                    Configuration.Channels.Length, Configuration.Classifier.FeatureSet.SampleCount, mlComputationDevice.IplDevice, mlComputationDevice.IsIplUsingGPU);

                Bitmap previewImage = new Bitmap(request.DesiredResolution.SizeX, request.DesiredResolution.SizeY);

                // Previews outside the cropped time or plane range give no image.
                if (time < inCrBnds.T1 || inCrBnds.T2 < time) return null;
                if (front < inCrBnds.Z1 || inCrBnds.Z2 < front) return null;

                if (zoom < 1)
                {
                    Rectangle previewRectZoomed = request.PreviewBounds.Bounds2D;
                    previewRectZoomed.Zoom(zoom);
                    previewRectZoomed = FeatureBasedClassifierPreview.ScaleRectToPixelSize(previewRectZoomed, inputExtent.PixelSize.X, inputExtent.PixelSize.Y, false);

                    Rectangle inCrRectZoomed = inCrRect;
                    inCrRectZoomed.Zoom(zoom);
                    inCrRectZoomed = FeatureBasedClassifierPreview.ScaleRectToPixelSize(inCrRectZoomed, inputExtent.PixelSize.X, inputExtent.PixelSize.Y, false);

                    // Only the part of the zoomed preview inside the zoomed cropped input is
                    // computed; the rest of the bitmap stays empty.
                    var imageBoundsToRead = previewRectZoomed;
                    imageBoundsToRead.Intersect(inCrRectZoomed);

                    // to do better sampleing for very small/big tiles, create tiles based on a grid
                    var tilesOnX = (int)Math.Ceiling((float)imageBoundsToRead.Width / (float)tileSize);
                    var tilesOnY = (int)Math.Ceiling((float)imageBoundsToRead.Height / (float)tileSize);

                    monitor.BeginTask("Calculating Machine Learning filter preview", tilesOnX * tilesOnY);

                    //For the moment use simple machine learning method to get a zoomed preview ...
                    for (int x = imageBoundsToRead.X; x < imageBoundsToRead.X + imageBoundsToRead.Width; x += tileSize)
                    {
                        for (int y = imageBoundsToRead.Y; y < imageBoundsToRead.Y + imageBoundsToRead.Height; y += tileSize)
                        {
                            var tileRect = new Rectangle(x, y, tileSize, tileSize);

                            PreviewDetails tileOptions = new PreviewDetails()
                            {
                                Use3DFeatures = Configuration.Use3DFeatures,
                                PreviewZoom = zoom,
                                TileBounds = tileRect,
                                ZoomedPreview = true,
                                FeatureZoom = 1.0,
                                MaxReadBounds = inCrRectZoomed,
                                IlastikImport = Configuration.IlastikImport,
                            };

                            var intTileRect = tileOptions.TileBounds;
                            // Edge tiles are clipped so no tile reads past the requested area.
                            intTileRect.Intersect(imageBoundsToRead);

                            tileOptions.TileBounds = intTileRect;

                            Bitmap currTile;
                            if (ExportClass < 0)
                            {
                                currTile = vp.GetPrediction(tileOptions, mlComputationDevice, new SubProgressMonitor(monitor, 0.95));
                            }
                            else
                            {
                                tileOptions.ClassToThreshold = ExportClass;
                                currTile = vp.GetProbabilityMap(tileOptions, mlComputationDevice, new SubProgressMonitor(monitor, 0.95));
                            }

                            if (monitor.IsCanceled)
                            {
                                return null;
                            }

                            // Each tile is placed relative to the preview's top-left corner in
                            // zoomed coordinates.
                            DrawHelper.AddSubImageData(currTile, previewImage, new PointF(x-previewRectZoomed.X, y-previewRectZoomed.Y));
                            monitor.Worked(0.05);
                        }
                    }// for x
                }
                else // zoom >= 1.0
                {
                    Rectangle previewRectZoomed = request.PreviewBounds.Bounds2D;

                    Rectangle inputRect = request.PreviewBounds.Bounds2D;
                    inputRect.Intersect(inCrRect);

                    // to do better sampleing for very small/big tiles, create tiles based on a grid
                    var tilesOnX = (int)Math.Ceiling((float)inputRect.Width / (float)tileSize);
                    var tilesOnY = (int)Math.Ceiling((float)inputRect.Height / (float)tileSize);

                    // Ten ticks per tile: nine for the classifier and one for placing the tile.
                    monitor.BeginTask("Calculating Machine Learning filter preview", tilesOnX * tilesOnY * 10);

                    for (int x = inputRect.X; x < inputRect.X + inputRect.Width; x += tileSize)
                    {
                        for (int y = inputRect.Y; y < inputRect.Y + inputRect.Height; y += tileSize)
                        {
                            var tileRect = new Rectangle(x, y, tileSize, tileSize);

                            PreviewDetails tileOptions = new PreviewDetails()
                            {
                                Use3DFeatures = Configuration.Use3DFeatures,
                                PreviewZoom = 1.0,
                                TileBounds = tileRect,
                                ZoomedPreview = false,
                                MaxReadBounds = inCrRect,
                                IlastikImport = Configuration.IlastikImport,
                                FeatureZoom = 1.0
                            };

                            var intTileRect = tileOptions.TileBounds;
                            intTileRect.Intersect(inputRect);

                            tileOptions.TileBounds = intTileRect;

                            Bitmap currTile;
                            if (ExportClass < 0)
                            {
                                currTile = vp.GetPrediction(tileOptions, mlComputationDevice, new SubProgressMonitor(monitor, 9));
                            }
                            else
                            {
                                tileOptions.ClassToThreshold = ExportClass;
                                currTile = vp.GetProbabilityMap(tileOptions, mlComputationDevice, new SubProgressMonitor(monitor, 9));
                            }

                            if (monitor.IsCanceled)
                            {
                                return null;
                            }

                            currTile = DrawHelper.UpScaleImage(currTile, zoom, inputExtent.PixelSize.X, inputExtent.PixelSize.Y);
                            // Tile offsets are in source pixels, so they are multiplied by zoom to
                            // get bitmap coordinates.
                            DrawHelper.AddSubImageData(currTile, previewImage, new PointF((float)((x - previewRectZoomed.X) * zoom), (float)((y - previewRectZoomed.Y) * zoom)));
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
                // Any preview failure is logged and gives no image instead of throwing to the
                // caller.
                AnalysisCore.LoggerFactory.CreateLogger<IlastikFilterOperation>().LogError(AnalysisEventIds.OperationsClassifier_IlastikFilterPreviewFailed, ex, "IlastikFilter Preview failed.");
                return null;
            }
            finally
            {
                // The preview storage is closed whether the preview succeeded, failed or was
                // cancelled.
                inputStorage?.Close(new NullErrorHandler(), false, false, new NullProgressMonitor());
            }
        }
        #endregion
    }
}
