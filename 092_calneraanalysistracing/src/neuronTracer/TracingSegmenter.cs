/*
 * A pipeline operation that traces neurites in one voxel channel and writes the traces as objects
 * to its single output port. All parameters live in one TracingSettings instance, exposed as
 * properties that raise change notification only when the value really changes, and stored as
 * JSON. Configure checks the parameters against the input's pixel size and bounds, and for App2
 * also against a cached histogram. RunCore and GetPreview each build a TracingInput and hand it to
 * a new TracingRunner, with a TracePublisher for a full run or PreviewTracePublisher instances for
 * a preview. The histogram cache is passed to the runner by ref and cleared when the channel
 * changes.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;

// using calnera.analysis.adapter; // a namespace this code base lacks; nothing of it is used
using calnera.analysis.core;
using calnera.analysis.design;
// using calnera.analysis.imageProcessing.segmentation; // a namespace this code base lacks; nothing of it is used
using calnera.analysis.preview;
using calnera.analysis.preferences;
using calnera.analysis.tracing.neuronTracer;
using calnera.analysis.tracing.spineTracer;
using calnera.analysis.utils;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.processing.data;
// using calnera.settings; // a namespace this code base lacks; nothing of it is used
using calnera.units;

namespace calnera.analysis.tracing.neuronTracer
{
    /// <summary>
    /// Registers the operation under the same identifier as the Id constant.
    /// </summary>
    [OperationAttribute("calnera.analysis.segmentation.NeuronTracer", Name = "Neurite Tracer", CategoryId = "operation.category.segmentation", HelpId = 1046)]
    public class TracingSegmenter : ObjectSourceOperationBase, IPreviewAwareOperation, ITracingOperation
    {
        public const string Id = "calnera.analysis.segmentation.NeuronTracer";

        /// <summary>
        /// Handed to the preview publishers that GetPreview creates.
        /// </summary>
        private readonly IAnalysisMeshing m_meshing = AnalysisCore.Meshing;
        private readonly Microsoft.Extensions.Logging.ILogger m_logger = AnalysisCore.LoggerFactory.CreateLogger<TracingSegmenter>();
        private TracingSettings m_settings;
        /// <summary>
        /// Histogram of one channel and timepoint. It is null until CacheHistogram or a run fills
        /// it, and it is cleared when Channel changes; while it is null, Configure skips the App2
        /// threshold checks.
        /// </summary>
        private HistogramCache m_histogramCache;
        /// <summary>
        /// Starts from default settings and creates exactly one voxel input and one object output,
        /// which the rest of the class reaches as InputPorts[0] and OutputPorts[0].
        /// </summary>
        public TracingSegmenter(OperationDescriptor descriptor) : base(descriptor)
        {
            m_settings = TracingSettings.CreateDefault();

            // image input port
            CreateInputPort("Image", StorageType.Voxel);

            // traces output port
            CreateOutputPort("Traces", StorageType.Object);
        }

        protected override ColorMode DefaultOutputColorMode => ColorMode.CUSTOM;

        protected override ObjectOperationType OperationType
        {
            get { return ObjectOperationType.ObjectSource; }
        }

        [Scriptable]
        public InputId Channel
        {
            // Null when the port has no channel list or an empty one.
            get { return InputPorts[0].Channels?.FirstOrDefault(); }
            set
            {
                if (Channel == value)
                    return;
                // The cached histogram belongs to the old channel, so it is dropped; setting the
                // same channel again returns early and keeps the cache.
                InputPorts[0].SetConnection(value, true);
                m_histogramCache = null;
                OnPropertyChanged(nameof(Channel));
            }
        }

        [Scriptable]
        public TracingMethods TracingMethod
        {
            get { return m_settings.TracingMethod; }
            set
            {
                if (TracingMethod != value)
                {
                    m_settings.TracingMethod = value;
                    OnPropertyChanged(nameof(TracingMethod));
                }
            }
        }

        /// <summary>
        /// Scripting view of LowerDiameter: the getter wraps the plain number as micrometres, and
        /// the setter stores the Value that UnitConverter.AsUnitSetting gives for the unit value.
        /// </summary>
        [Scriptable(Name = "LowerDiameter")]
        public UnitValue LowerDiameterUnitValue
        {
            get { return Length.Micrometers(LowerDiameter).AsUnitValue(); }
            set { LowerDiameter = UnitConverter.AsUnitSetting(value).Value; }
        }

        /// <summary>
        /// For Advantra, Configure requires this to be no larger than UpperDiameter and no smaller
        /// than the smallest pixel size.
        /// </summary>
        public double LowerDiameter
        {
            get { return m_settings.LowerDiameter; }
            set
            {
                if (m_settings.LowerDiameter == value)
                    return;
                m_settings.LowerDiameter = value;
                OnPropertyChanged(nameof(LowerDiameter));
            }
        }

        [Scriptable(Name = "UpperDiameter")]
        public UnitValue UpperDiameterUnitValue
        {
            get { return Length.Micrometers(UpperDiameter).AsUnitValue(); }
            set { UpperDiameter = UnitConverter.AsUnitSetting(value).Value; }
        }

        public double UpperDiameter
        {
            get { return m_settings.UpperDiameter; }
            set
            {
                if (m_settings.UpperDiameter == value)
                    return;
                m_settings.UpperDiameter = value;
                OnPropertyChanged(nameof(UpperDiameter));
            }
        }

        /// <summary>
        /// Checked only for Advantra, from 0 up to a maximum that TracingOperationLimits derives
        /// from the input pixel type.
        /// </summary>
        [Scriptable]
        public double TubularitySensitivity
        {
            get { return m_settings.TubularitySensitivity; }
            set
            {
                if (m_settings.TubularitySensitivity == value)
                    return;
                m_settings.TubularitySensitivity = value;
                OnPropertyChanged(nameof(TubularitySensitivity));
            }
        }

        /// <summary>
        /// Checked only for Advantra; Configure accepts 0 to 100.
        /// </summary>
        [Scriptable]
        public double TubularityThreshold
        {
            get { return m_settings.TubularityThreshold; }
            set
            {
                if (m_settings.TubularityThreshold == value)
                    return;
                m_settings.TubularityThreshold = value;
                OnPropertyChanged(nameof(TubularityThreshold));
            }
        }

        [Scriptable]
        public double CorrelationThreshold
        {
            get { return m_settings.CorrelationThreshold; }
            set
            {
                if (m_settings.CorrelationThreshold != value)
                {
                    m_settings.CorrelationThreshold = value;
                    OnPropertyChanged(nameof(CorrelationThreshold));
                }
            }
        }

        /// <summary>
        /// For App2 with a cached histogram, Configure rejects a value at or below the
        /// error-percentile quantile and warns when it is below the minimum-percentile quantile.
        /// </summary>
        [Scriptable]
        public double LowerThreshold
        {
            get { return m_settings.LowerThreshold; }
            set
            {
                if (m_settings.LowerThreshold == value)
                    return;
                m_settings.LowerThreshold = value;
                OnPropertyChanged(nameof(LowerThreshold));
            }
        }

        public double MaxSimplificationError
        {
            get { return m_settings.MaxSimplificationError; }
            set
            {
                if (m_settings.MaxSimplificationError != value)
                {
                    m_settings.MaxSimplificationError = value;
                    OnPropertyChanged(nameof(MaxSimplificationError));
                }
            }
        }

        /// <summary>
        /// Configure rejects negative values and only warns above
        /// TracingPreferences.MaxNumSmoothIterations.
        /// </summary>
        public int SmoothingIterations
        {
            get { return m_settings.SmoothingIterations; }
            set
            {
                if (m_settings.SmoothingIterations != value)
                {
                    m_settings.SmoothingIterations = value;
                    OnPropertyChanged(nameof(SmoothingIterations));
                }
            }
        }

        [Scriptable(Name = "MinLength")]
        public UnitValue MinLengthUnitValue
        {
            get { return Length.Micrometers(MinLength).AsUnitValue(); }
            set { MinLength = UnitConverter.AsUnitSetting(value).Value; }
        }

        /// <summary>
        /// Configure accepts 0 up to the larger of the X and Y bound sizes times the smallest pixel
        /// size; any value above 0 makes FiltersParts report true.
        /// </summary>
        public double MinLength
        {
            get { return m_settings.MinLength; }
            set
            {
                if (m_settings.MinLength == value)
                    return;
                m_settings.MinLength = value;
                OnPropertyChanged(nameof(MinLength));
            }
        }

        public event EventHandler SupportsPreviewAccuracyChanged;

        public bool RequiresAdditionalPlanesFor2DPreview => true;

        public bool SupportsPreviewScaling => true;
        bool IPreviewAwareOperation.FiltersParts
        {
            get { return m_settings.MinLength > 0; }
        }
        bool IPreviewAwareOperation.SupportsPreviewRecoloring => true;
        public InputPort ChannelPort { get { return InputPorts[0]; } }

        /// <summary>
        /// Replaces the whole settings object, with defaults as the fallback, and copies its name
        /// pattern into m_objectNamePattern so that the operation's pattern follows the loaded
        /// settings.
        /// </summary>
        public override void LoadJsonSettings(string json, ISettingsErrorHandler errorHandler)
        {
            m_settings = LoadJsonSettings(json, errorHandler, () => TracingSettings.CreateDefault());
            m_objectNamePattern = m_settings.ObjectNamePattern;
        }

        /// <summary>
        /// The current name pattern is written back into the settings first, so the JSON stored as
        /// the element's text carries it, and LoadJsonSettings can restore it.
        /// </summary>
        public override void SaveSettings(XmlElement element, SerializationContext context)
        {
            m_settings.ObjectNamePattern = m_objectNamePattern;
            element.InnerText = JsonConvert.SerializeObject(m_settings);
        }

        /// <summary>
        /// Goes through the property setters, so each changed value raises its notification.
        /// TracingMethod, SmoothingIterations, ObjectNamePattern and KeepOnlyTracesWithCellBody
        /// keep their current values.
        /// </summary>
        public void UpdateDefaultSettings(TracingSettings defaultSettings)
        {
            LowerThreshold = defaultSettings.LowerThreshold;
            MaxSimplificationError = defaultSettings.MaxSimplificationError;
            MinLength = defaultSettings.MinLength;
            TubularitySensitivity = defaultSettings.TubularitySensitivity;
            LowerDiameter = defaultSettings.LowerDiameter;
            UpperDiameter = defaultSettings.UpperDiameter;
            TubularityThreshold = defaultSettings.TubularityThreshold;
            CorrelationThreshold = defaultSettings.CorrelationThreshold;
        }

        /// <summary>
        /// A null histogram clears the cache; otherwise the cache records the histogram together
        /// with its channel and timepoint.
        /// </summary>
        public void CacheHistogram(Histogram histogram, ChannelIdentifierWithComponent channel, int timepoint)
        {
            if (histogram == null)
                m_histogramCache = null;
            else
                m_histogramCache = new HistogramCache(timepoint, channel, histogram);
        }

        /// <summary>
        /// Both quantile helpers read m_histogramCache.Histogram and need a non-null cache;
        /// Configure calls them only inside its null check.
        /// </summary>
        private double GetRecommendedThresholdByHistogram()
        {
            return HistogramThresholder.ComputeQuantile(TracingPreferences.MinThresholdPercentile, m_histogramCache.Histogram, new NullProgressMonitor());
        }

        private double GetErrorThresholdByHistogram()
        {
            return HistogramThresholder.ComputeQuantile(TracingPreferences.ErrorThresholdPercentile, m_histogramCache.Histogram, new NullProgressMonitor());
        }

        /// <summary>
        /// A null extent counts as 2D. When the pipeline's selection operation crops to bounds, the
        /// cropped depth decides, otherwise the complete depth; one plane means 2D.
        /// </summary>
        private bool ExecutesIn3D(Extent extent)
        {
            if (extent == null)
                return false;
            if (Compatibility.GetSelectionOperation(Pipeline).CropToBounds)
                return extent.CroppedBounds.SizeZ > 1;
            return extent.CompleteBounds.SizeZ > 1;
        }

        /// <summary>
        /// An error from base.Configure is returned as it is. Each of the class's own checks
        /// returns at the first error, while warnings are collected and returned together at the
        /// end.
        /// </summary>
        public override OperationResult Configure()
        {
            List<string> warnings = new List<string>();
            var result = base.Configure();
            if (result.IsError)
                return result;

            var inputPort = InputPorts[0];
            if (!inputPort.IsConnected || inputPort.Extent == null)
                return OperationResult.Error("no input data");

            // The set is empty when the port has no channels, which is reported as an invalid
            // selection.
            var channels = GetNecessaryChannels();
            if (channels == null || channels.Count() == 0)
                return OperationResult.Error("Invalid channel selection.");

            var inputExtent = inputPort.Extent;
            // Example: pixel size 0.2 x 0.2 x 1.0 gives 0.2. In 3D, Z joins the comparison, but
            // 0.2 is still the smallest.
            var minPixelSize = Math.Min(inputExtent.PixelSize.X, inputExtent.PixelSize.Y);
            if (ExecutesIn3D(inputExtent))
                minPixelSize = Math.Min(minPixelSize, inputExtent.PixelSize.Z);

            // The output tags are rebuilt on every Configure: one tag named after the operation,
            // cyan by default, with the object type from GetOutputObjectTypes.
            var objectTagIdBuilder = new ObjectTagIdentifierBuilder(OutputPorts[0], true);
            objectTagIdBuilder.AddNew(Name, GetOutputObjectTypes(), TracingColorModes, DefaultOutputColorMode, Color.Cyan);
            OutputPorts[0].Extent.ObjectTags = objectTagIdBuilder.ToArray();

            if (TracingMethod == TracingMethods.Advantra)
            {
                // With minPixelSize 0.2, the diameters must lie between 0.2 and
                // TracingOperationLimits.MaxDiameter times 0.2. The order check comes first, so a
                // swapped pair reports that error.
                var maxDiameter = TracingOperationLimits.MaxDiameter * minPixelSize;
                if (LowerDiameter > UpperDiameter)
                    return OperationResult.Error("Upper diameter must be larger than lower diameter.");
                if (UpperDiameter > maxDiameter || LowerDiameter < minPixelSize)
                    return OperationResult.Error("Diameter must be within the minimum and maximum range shown by the slider.");
                var maxTubularity = TracingOperationLimits.GetMaxTubularity(inputExtent.PixelType);
                if (TubularitySensitivity < 0 || TubularitySensitivity > maxTubularity)
                    return OperationResult.Error("Tubularity sensitivity must be from 0 to ~" + maxTubularity.ToString("G3", CultureInfo.InvariantCulture) + ".");
                if (TubularityThreshold < 0 || TubularityThreshold > 100)
                    return OperationResult.Error("Tubularity local threshold must be from 0 to 100.");
            }
            else if (TracingMethod == TracingMethods.App2 && m_histogramCache != null)
            {
                // Used only in the message text; the comparisons below use the two quantile
                // helpers.
                var percentileThreshold =
                    HistogramUtil.EstimateTreshold(m_histogramCache.Histogram, TracingPreferences.MinThresholdPercentile, new NullProgressMonitor());
                if (LowerThreshold <= GetErrorThresholdByHistogram())
                    return OperationResult.Error("The current threshold appears to be far too low. The algorithm cannot be executed.\r\n" +
                        $"Histogram calculation suggests ~{percentileThreshold.ToString("G3", CultureInfo.InvariantCulture)} as an optimal threshold.\r\n" +
                        $"Increase the threshold or use the auto compute tool to recalculate an optimal threshold for the current channel and timepoint.");
                if (LowerThreshold < GetRecommendedThresholdByHistogram())
                    warnings.Add("The current threshold appears to be too low. The algorithm may take a long time to finish.\r\n" +
                        $"Histogram calculation suggests ~{percentileThreshold.ToString("G3", CultureInfo.InvariantCulture)} as an optimal threshold.\r\n" +
                        $"Increase the threshold or use the auto compute tool to recalculate an optimal threshold for the current channel and timepoint.");
            }
            // Example: complete bounds of 1024 x 512 with minPixelSize 0.5 allow a MinLength of up
            // to 512.
            var maxMinLength = Math.Max(inputExtent.CompleteBounds.SizeX, inputExtent.CompleteBounds.SizeY) * minPixelSize;
            if (MinLength < 0 || MinLength > maxMinLength)
                return OperationResult.Error("Min. length filter must be within the minimum and maximum range shown by the slider.");
            if (SmoothingIterations < 0)
                return OperationResult.Error("Smoothing power must be above zero.");
            if (SmoothingIterations > TracingPreferences.MaxNumSmoothIterations)
                warnings.Add("Smoothing power should be from 0 to " + TracingPreferences.MaxNumSmoothIterations.ToString("G3", CultureInfo.InvariantCulture) + ".");

            // A warning from base.Configure is merged with the class's own warnings: its message
            // is appended last and everything is joined with blank lines. A base warning with no
            // warnings of the class's own is rebuilt as a Warning with the same message.
            if (warnings.Any() || (result.IsOk && result.HasWarning))
            {
                if (!string.IsNullOrEmpty(result.Message))
                    warnings.Add(result.Message);
                return OperationResult.Warning(string.Join("\r\n\r\n", warnings));
            }
            return result;
        }

        /// <summary>
        /// Opens the input voxel storage for the needed channels and the output object storage. It
        /// then runs a TracingRunner once with a TracePublisher and no seed publisher, and returns
        /// the runner's result.
        /// </summary>
        protected override OperationResult RunCore(IProgressMonitor monitor)
        {
            var inputPort = InputPorts[0];

            var vs = StorageFactory.GetInputVoxelStorage(inputPort, GetNecessaryChannels());
            var objectStorage = GetOutputStorage<ObjectStorage>(0);

            // The selected channel must exist in the opened storage's extent, or the run fails
            // before any tracing.
            var ch = vs.Extent.FindChannel(Channel);
            if (ch == null)
                return OperationResult.Error("Missing channel");
            var trInput = new TracingInput()
            {
                InputChannels = new[] { new ChannelIdentifierWithComponent(ch, Channel.Component) },
                InputVoxelStorage = vs,
                OutputObjectStorage = objectStorage,
                WorkingExtent = InputPorts[0].Extent.Clone(),
                CalculatePreview = false
            };

            var pub = new TracePublisher();

            try
            {
                var runner = new TracingRunner(m_settings, m_logger);
                runner.PrepareRun(out var iplPackage);
                // Only the first colour setting reaches the runner.
                ColorSettings colorSettings = this.GetColorSettings()[0];
                return runner.Run(trInput, colorSettings, pub, null, ref m_histogramCache, monitor);
            }
            catch (AggregateException ae)
            {
                m_logger.Error("Unexpected error in NeuronTracer.", ae);
                // The message comes from the first inner exception.
                return OperationResult.Error("Unexpected error: " + ae.InnerException.Message);
            }
            catch (Exception ex)
            {
                m_logger.Error("Unexpected error in NeuronTracer.", ex);
                return OperationResult.Error("Unexpected error: " + ex.Message);
            }
        }

        /// <summary>
        /// Maps each channel of the input port to a ChannelIdentifierWithComponent. A channel the
        /// storage factory cannot resolve becomes a null entry, and the set merges duplicates, so
        /// the result is never null but may contain null.
        /// </summary>
        protected ISet<ChannelIdentifierWithComponent> GetNecessaryChannels()
        {
            var channels = new HashSet<ChannelIdentifierWithComponent>();

            channels.UnionWith(InputPorts[0].Channels.Select(chId =>
            {
                var channelId = StorageFactory.GetChannelIdentifier(InputPorts[0], chId);
                return channelId == null ? null : new ChannelIdentifierWithComponent(channelId, chId.Component);
            }));

            return channels;
        }

        /// <summary>
        /// Every trace is created with object type 50, for any index.
        /// </summary>
        protected override int[] GetOutputObjectTypes(int index = 0)
        {
            return new[] { 50 };
        }

        /// <summary>
        /// There are no warnings specific to this operation: it always returns false with null
        /// warnings.
        /// </summary>
        public bool HasCustomPreviewWarnings(PreviewRequest previewRequest, out string[] warnings)
        {
            warnings = null;
            return false;
        }

        public InputPort GetPreviewInputPort()
        {
            return GetPrimaryInputPort();
        }

        /// <summary>
        /// Creates a runner only to read the preview layer descriptions from its IplPackage;
        /// GetPreview calls it on every preview.
        /// </summary>
        public PreviewLayerDescription[] PreviewLayers()
        {
            var runner = new TracingRunner(m_settings, m_logger);
            runner.PrepareRun(out var iplPackage);
            return iplPackage.PreviewLayers;
        }

        /// <summary>
        /// Returns null when there is no adapter or pipeline, when the state is past Configured, or
        /// when anything throws. A missing or unreadable input channel gives a MissingChannelInput
        /// result instead.
        /// </summary>
        public PreviewResult GetPreview(PreviewRequest previewRequest, IProgressMonitor monitor)
        {
            if (Adapter == null || Adapter.State > OperationState.Configured || Pipeline == null)
                return null;
            var channelsNecessary = GetNecessaryChannels()?.ToArray();
            if (channelsNecessary == null)
                return null;

            OperationResult result = OperationResult.Ok();
            VoxelStorage voxelStorageInput = null;
            ObjectStorage objectStorage = null;
            ZoomedVoxelStorage voxelStorage;
            Extent extent;
            PreviewResult previewData;
            try
            {
                try
                {
                    voxelStorageInput = StorageFactory.GetOrCreatePreviewVoxelStorage(InputPorts[0], channelsNecessary);

                    result = AnalysisValidation.CheckInputStorage(voxelStorageInput);
                    if (result.IsError)
                        return PreviewResult.MissingChannelInput(this);
                    result = AnalysisValidation.CheckChannels(voxelStorageInput, channelsNecessary);
                    if (result.IsError)
                        return PreviewResult.MissingChannelInput(this);
                }
                catch
                {
                    return PreviewResult.MissingChannelInput(this);
                }

                // The preview traces a zoomed copy of the input, and its extent becomes the
                // preview's extent.
                PreviewUtils.CreateZoomedPreviewInput(voxelStorageInput, previewRequest, out voxelStorage, out extent);
                objectStorage = StorageFactory.CreateObjectStorage(voxelStorage, voxelStorage.Extent);

                previewData = new PreviewResult(PreviewLayers(), extent, PreviewType.ImageToObject, !previewRequest.Provide3DPreview);

                var runner = new TracingRunner(m_settings, m_logger);
                runner.PrepareRun(out var iplPackage);

                var requestedPreviewBounds = extent.CroppedBounds;
                // A 2D preview adds planes above and below. With 40 planes and AccuracyInZ 0.1,
                // bufferZ is 4, so a request for plane 10 reads planes 6 to 14, clipped to the
                // channels' usable data. When the data lies entirely outside 6 to 14, the empty
                // preview is returned.
                if (!previewRequest.Provide3DPreview)
                {
                    var bufferZ = (int)(extent.CompleteBounds.SizeZ * previewRequest.AccuracyInZ);
                    var minZ = requestedPreviewBounds.Z1 - bufferZ;
                    var maxZ = requestedPreviewBounds.Z2 + bufferZ;
                    var dataBoundsForChannels = voxelStorage.GetUsableDataBoundsForChannels(channelsNecessary);
                    if (maxZ < dataBoundsForChannels.Z1 || dataBoundsForChannels.Z2 < minZ) // nothing to do
                        return previewData;
                    dataBoundsForChannels.Z1 = Math.Max(minZ, dataBoundsForChannels.Z1);
                    dataBoundsForChannels.Z2 = Math.Min(maxZ, dataBoundsForChannels.Z2);
                    // Limits the zoomed storage to the buffered planes that hold data.
                    voxelStorage.MaxUsableBounds = dataBoundsForChannels;

                    requestedPreviewBounds.Z1 -= bufferZ;
                    requestedPreviewBounds.Z2 += bufferZ;
                }

                Bounds4D bounds = default;
                // Tracing runs only where the previewable bounds overlap the requested bounds and
                // SafeToCalculate agrees; otherwise the empty preview is returned.
                if (Bounds4D.Intersects(PreviewUtils.GetBoundsToPreview(voxelStorage, channelsNecessary), requestedPreviewBounds, out bounds)
                    && PreviewUtils.SafeToCalculate(bounds, previewData))
                {
                    // The working extent is cropped to that overlap.
                    var workingExtent = extent.Clone();
                    workingExtent.CroppedBounds = bounds;
                    var trInput = new TracingInput()
                    {
                        InputChannels = channelsNecessary.ToArray(),
                        InputVoxelStorage = voxelStorage,
                        OutputObjectStorage = objectStorage,
                        WorkingExtent = workingExtent,
                        PreviewResult = previewData,
                        CalculatePreview = true,
                        StorePreviewVoxelData = !previewRequest.Provide3DPreview
                    };

                    // Name of the first output tag that Configure built, or null when no tags
                    // exist.
                    string outputObjectName = GetPrimaryOutputPort().Extent?.ObjectTags?.FirstOrDefault()?.Name;

                    // Both publishers write into the same preview storage and preview result,
                    // under the layer names "seeds" and "Result"; only the seed publisher is given
                    // Provide3DPreview.
                    var seedPub = new PreviewTracePublisher(m_meshing, objectStorage, previewRequest.ObjectBounds, trInput.PreviewResult, outputObjectName, "seeds", previewRequest.Provide3DPreview);
                    var pub = new PreviewTracePublisher(m_meshing, objectStorage, previewRequest.ObjectBounds, trInput.PreviewResult, outputObjectName, "Result");

                    try
                    {
                        ColorSettings colorSettings = this.GetColorSettings()[0];
                        result = runner.Run(trInput, colorSettings, pub, seedPub, ref m_histogramCache, monitor);
                        // A failed run still returns the preview, carrying the error message as a
                        // warning.
                        if (result.IsError)
                            previewData.Warnings.Add("Cannot calculate preview.\r\n" + result.Message);
                        else if (result.IsOk && result.HasWarning)
                            previewData.Warnings.Add(result.Message);
                    }
                    catch (Exception ex)
                    {
                        m_logger.Error("Unknown error.", ex);
                        return null;
                    }
                }

                return previewData;
            }
            catch (Exception ex)
            {
                m_logger.Error("Segmenter Preview failed.", ex);
                return null;
            }
            finally
            {
                // Runs on every path, early returns included, so the input and output storages
                // opened here are closed.
                voxelStorageInput?.Close(new NullErrorHandler(), false, false, new NullProgressMonitor());
                objectStorage?.Close(new NullErrorHandler(), false, false, new NullProgressMonitor());
            }
        }
    }

    /// <summary>
    /// Plain settings holder that SaveSettings and LoadJsonSettings write and read as JSON, with
    /// property names as the keys.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class TracingSettings
    {
        public string ObjectNamePattern { get; set; }

        /// <summary>
        /// Written as an enum name rather than a number.
        /// </summary>
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public TracingMethods TracingMethod { get; set; }

        public double LowerDiameter { get; set; }

        public double UpperDiameter { get; set; }

        public double TubularitySensitivity { get; set; }

        public double TubularityThreshold { get; set; }

        public double CorrelationThreshold { get; set; }

        public double LowerThreshold { get; set; }

        public double MaxSimplificationError { get; set; }

        public int SmoothingIterations { get; set; }

        public double MinLength { get; set; }

        public bool KeepOnlyTracesWithCellBody { get; set; }

        /// <summary>
        /// Default method is App2 with LowerThreshold 128. SmoothingIterations uses integer
        /// division, so a maximum of 7 would give 3.
        /// </summary>
        public static TracingSettings CreateDefault()
        {
            return new TracingSettings()
            {
                ObjectNamePattern = AnalysisPreferences.Get().ObjectNamePattern,
                KeepOnlyTracesWithCellBody = false,
                TracingMethod = TracingMethods.App2,
                LowerDiameter = 2,
                UpperDiameter = 15,
                TubularitySensitivity = 10,
                TubularityThreshold = .1,
                CorrelationThreshold = .8,
                LowerThreshold = 128,
                MaxSimplificationError = .25,
                SmoothingIterations = TracingPreferences.MaxNumSmoothIterations / 2,
                MinLength = 5
            };
        }
    }
}
