/*
 * Implements a pipeline operation that traces neurons in a voxel image, starting from cell-body
 * objects, and writes the traces out as objects. Every tunable value lives in one TracingSettings
 * instance that the scriptable properties read and write. That instance is saved as JSON and
 * replaced wholesale on load. Configure checks the inputs and settings before a run. RunCore and
 * GetPreview both build a TracingInput and hand it to a TracingRunner; the full run and the
 * preview differ in their storages and publishers. A histogram, supplied from outside through
 * CacheHistogram, travels by reference through each run and is used by Configure to judge the App2
 * threshold.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

using calnera.analysis.core;
using calnera.analysis.design;
using calnera.analysis.preview;
using calnera.analysis.utils;
// using calnera.cache; // a namespace this code base lacks; nothing of it is used
using calnera.ImageAbstraction;
using calnera.ipl;
// using calnera.processing.algorithms.imageOps.tracing; // a namespace this code base lacks; nothing of it is used
using calnera.processing.data;
using calnera.units;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

using Newtonsoft.Json;

namespace calnera.analysis.tracing.neuronTracer {
    [Operation ("calnera.analysis.volume.NeuronTracerFromCellBody", Name = "Neuron Tracer", CategoryId = "operation.category.volume", HelpId = 1073)]
    public class TracingOperation: ObjectSourceOperationBase, IPreviewAwareOperation, ITracingOperation {
        #region Constants

        public const string Id = "calnera.analysis.volume.NeuronTracerFromCellBody";

        #endregion Constants
        #region Fields

        /// <summary>
        /// Mesh service handed to the preview publishers so that preview traces can be turned into
        /// displayable geometry.
        /// </summary>
        private readonly IAnalysisMeshing m_meshing = AnalysisCore.Meshing;
        private readonly ILogger m_logger = AnalysisCore.LoggerFactory.CreateLogger<TracingOperation>();

        /// <summary>
        /// Holds every tracing parameter behind the public properties. LoadJsonSettings replaces
        /// the whole instance, so never keep a reference to it outside this class.
        /// </summary>
        private TracingSettings m_settings;

        /// <summary>
        /// Null until CacheHistogram supplies a histogram, and cleared again when the channel
        /// changes. The runner receives it by ref and may replace it. Configure checks the App2
        /// threshold only while it is non-null.
        /// </summary>
        private HistogramCache m_histogramCache;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Port order is significant because the rest of the class addresses ports by index: 0
        /// holds the soma objects, 1 holds the image, and output 0 receives the traces. The soma
        /// port accepts both plain objects and segments.
        /// </summary>
        public TracingOperation(OperationDescriptor descriptor) : base(descriptor) {
            m_settings = TracingSettings.CreateDefault();
            CreateInputPort("Somas", StorageType.Object);
            CreateInputPort("Image", StorageType.Voxel);
            CreateOutputPort("Traces", StorageType.Object);
            InputPorts[0].SupportedObjectTypes = new[] { calnera.objectstore.ObjectTypes.Object, calnera.objectstore.ObjectTypes.Segment };
        }

        #endregion Constructors
        #region Properties

        protected override ObjectOperationType OperationType => ObjectOperationType.ObjectSource;

        protected override ColorMode DefaultOutputColorMode => ColorMode.RANDOM;

        [Scriptable]
        public InputId Channel {
            // Takes only the first channel connected to the image port, or null when none is
            // connected.
            get => InputPorts[1].Channels?.FirstOrDefault();
            set {
                if (Channel == value) return;
                InputPorts [1].SetConnection(value, true);
                // Drops the cached histogram because it was computed for the previous channel.
                // Configure's threshold checks are then skipped until a new histogram is cached.
                m_histogramCache = null;
                OnPropertyChanged ();
            }
        }

        [Scriptable]
        public TracingMethods TracingMethod {
            get => m_settings.TracingMethod;
            set {
                if (TracingMethod != value) {
                    m_settings.TracingMethod = value;
                    OnPropertyChanged();
                }
            }
        }
        [Scriptable(Name = "LowerDiameter")]
        public UnitValue LowerDiameterUnitValue {
            // The getter reports the stored number as micrometers. The setter stores the Value of
            // the converted unit setting, and the change notice comes from LowerDiameter.
            get { return Length.Micrometers (LowerDiameter).AsUnitValue (); }
            set { LowerDiameter = UnitConverter.AsUnitSetting (value).Value; }
        }

        public double LowerDiameter {
            get => m_settings.LowerDiameter;
            set {
                if (m_settings.LowerDiameter == value) return;
                m_settings.LowerDiameter = value;
                OnPropertyChanged ();
            }
        }

        [Scriptable(Name = "UpperDiameter")]
        public UnitValue UpperDiameterUnitValue {
            get { return Length.Micrometers (UpperDiameter).AsUnitValue (); }
            set { UpperDiameter = UnitConverter.AsUnitSetting (value).Value; }
        }

        public double UpperDiameter {
            get => m_settings.UpperDiameter;
            set {
                if (m_settings.UpperDiameter == value) return;
                m_settings.UpperDiameter = value;
                OnPropertyChanged ();
            }
        }

        [Scriptable]
        public double TubularitySensitivity {
            get => m_settings.TubularitySensitivity;
            set {
                if (m_settings.TubularitySensitivity == value) return;
                m_settings.TubularitySensitivity = value;
                OnPropertyChanged ();
            }
        }

        [Scriptable]
        public double TubularityThreshold {
            get => m_settings.TubularityThreshold;
            set {
                if (m_settings.TubularityThreshold == value) return;
                m_settings.TubularityThreshold = value;
                OnPropertyChanged ();
            }
        }

        [Scriptable]
        public double CorrelationThreshold {
            get => m_settings.CorrelationThreshold;
            set {
                if (m_settings.CorrelationThreshold == value) return;
                m_settings.CorrelationThreshold = value;
                OnPropertyChanged ();
            }
        }

        [Scriptable]
        public double LowerThreshold {
            get => m_settings.LowerThreshold;
            set {
                if (m_settings.LowerThreshold == value) return;
                m_settings.LowerThreshold = value;
                OnPropertyChanged ();
            }
        }

        [Scriptable]
        public bool KeepOnlyTracesWithCellBody {
            get => m_settings.KeepOnlyTracesWithCellBody;
            set {
                if (KeepOnlyTracesWithCellBody == value) return;
                m_settings.KeepOnlyTracesWithCellBody = value;
                // The change is announced under the name "KeepOnlyTracesWithSoma" rather than
                // under this property's own name.
                OnPropertyChanged ("KeepOnlyTracesWithSoma");
            }
        }

        public double MaxSimplificationError {
            get => m_settings.MaxSimplificationError;
            set {
                if (m_settings.MaxSimplificationError == value) return;
                m_settings.MaxSimplificationError = value;
                OnPropertyChanged ();
            }
        }

        public int SmoothingIterations {
            get => m_settings.SmoothingIterations;
            set {
                if (m_settings.SmoothingIterations == value) return;
                m_settings.SmoothingIterations = value;
                OnPropertyChanged ();
            }
        }

        [Scriptable(Name = "MinLength")]
        public UnitValue MinLengthUnitValue {
            get { return Length.Micrometers (MinLength).AsUnitValue (); }
            set { MinLength = UnitConverter.AsUnitSetting (value).Value; }
        }

        public double MinLength {
            get => m_settings.MinLength;
            set {
                if (m_settings.MinLength == value) return;
                m_settings.MinLength = value;
                OnPropertyChanged ();
            }
        }

        public event EventHandler SupportsPreviewAccuracyChanged;

        public bool RequiresAdditionalPlanesFor2DPreview => true;

        public bool SupportsPreviewScaling => true;

        /// <summary>
        /// The preview removes parts whenever traces without a cell body are dropped or a positive
        /// minimum length is set. For example, MinLength 0 with the flag off reports false.
        /// </summary>
        bool IPreviewAwareOperation.FiltersParts => m_settings.KeepOnlyTracesWithCellBody || m_settings.MinLength > 0;

        bool IPreviewAwareOperation.SupportsPreviewRecoloring => true;

        public InputPort ChannelPort => InputPorts[1];
        /// <summary>
        /// Previews are computed from the image port, not from the soma port.
        /// </summary>
        InputPort IPreviewAwareOperation.GetPreviewInputPort() => InputPorts [1];

        #endregion Properties
        #region Methods

        /// <summary>
        /// Copies eight numeric settings through the public setters, so each one raises a change
        /// notice only if its value differs. TracingMethod, KeepOnlyTracesWithCellBody,
        /// SmoothingIterations and the name pattern keep their current values.
        /// </summary>
        public void UpdateDefaultSettings(TracingSettings defaultSettings) {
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
        /// Decides dimensionality from the Z size of the bounds actually processed: the cropped
        /// bounds when the selection operation crops, otherwise the complete bounds. A null extent
        /// counts as 2D.
        /// </summary>
        private bool ExecutesIn3D(Extent extent) {
            if (extent == null) return false;
            return Compatibility.GetSelectionOperation(Pipeline).CropToBounds ?
                extent.CroppedBounds.SizeZ > 1 :
                extent.CompleteBounds.SizeZ > 1;
        }

        /// <summary>
        /// Validation runs in stages. The base result comes first, then both ports, the channel set
        /// and the output tags. Method-specific range checks follow, and last come checks on length
        /// and smoothing. Errors return immediately. Warnings are collected and merged with any
        /// base warning at the end.
        /// </summary>
        public override OperationResult Configure() {
            var warnings = new List<string>();
            var opRes = base.Configure();

            if (opRes.IsError) return opRes;

            //check input
            var somaPort = InputPorts [0];
            if (!somaPort.IsConnected || somaPort.Extent == null) {
                return OperationResult.Error ("no input data");
            }

            var imagePort = InputPorts [1];
            var imageExtent = imagePort.Extent;
            if (!imagePort.IsConnected || imageExtent == null) {
                return OperationResult.Error ("no secondary input data");
            }

            // GetNecessaryChannels never returns null, so this guard effectively fails only when
            // the image port has no channels.
            var necessaryChannels = GetNecessaryChannels ();
            if (necessaryChannels == null || necessaryChannels.Count () == 0)
                return OperationResult.Error ("Invalid channel selection.");

            // Special threshold warnings:
            var zSpacing = imageExtent.PixelSize.X;
            // zSpacing holds the smallest pixel edge. For pixel size 0.5 × 0.5 × 2.0 in 3D it is
            // min(0.5, 0.5, 2.0) = 0.5. In 2D the Z size is ignored.
            zSpacing = Math.Min (zSpacing, imageExtent.PixelSize.Y);
            if (ExecutesIn3D (imageExtent)) {
                zSpacing = Math.Min (zSpacing, imageExtent.PixelSize.Z);
            }

            // The output tags are written before the method-specific checks. They are therefore
            // updated even when a later check fails.
            var builder = new ObjectTagIdentifierBuilder (OutputPorts [0], true);
            builder.AddNew (Name, GetOutputObjectTypes (), TracingColorModes, DefaultOutputColorMode, System.Drawing.Color.Cyan, false, true);
            OutputPorts [0].Extent.ObjectTags = builder.ToArray ();
            switch (TracingMethod) {
            case TracingMethods.Advantra:
                // Apply max check to lower diameter:
                double maxRad = TracingOperationLimits.MaxDiameter * zSpacing;
                if (LowerDiameter > UpperDiameter) return OperationResult.Error ("Upper diameter must be larger than lower diameter.");
                if (UpperDiameter > maxRad || LowerDiameter < zSpacing)
                    return OperationResult.Error ("Diameter must be within the minimum and maximum range shown by the slider.");
                // The upper limit on tubularity sensitivity depends on the image's pixel type.
                var maxTubularity = TracingOperationLimits.GetMaxTubularity (imageExtent.PixelType);
                if (TubularitySensitivity < 0 || TubularitySensitivity > maxTubularity)
                    return OperationResult.Error ("Tubularity sensitivity must be from 0 to ~" +
                        maxTubularity.ToString ("G3", CultureInfo.InvariantCulture) + ".");
                if (TubularityThreshold < 0 || TubularityThreshold > 100)
                    return OperationResult.Error ("Tubularity local threshold must be from 0 to 100.");
                break;
            // Any method other than Advantra and App2 skips the method-specific checks.
            default: // Routed in the other generation of the methods: no checks apply
                //not applicable
                break;
            case TracingMethods.App2:
                if (m_histogramCache != null) {
                    // This value only appears in the message text. The decisions below compare
                    // against two quantiles of the same cached histogram.
                    var recommendedThreshold = HistogramUtil.EstimateTreshold (m_histogramCache.Histogram,
                                                                               TracingPreferences.MinThresholdPercentile,
                                                                               new NullProgressMonitor ());
                    // Two thresholds come from the histogram. At or below the error-percentile
                    // quantile the run is refused. Above that but below the min-percentile
                    // quantile, only a warning is added.
                    if (LowerThreshold <= GetErrorThresholdByHistogram ())
                        return OperationResult.Error ($"The current threshold appears to be far too low. The algorithm cannot be executed.\r\n" +
                                                  $"Histogram calculation suggests ~{recommendedThreshold.ToString("G3", CultureInfo.InvariantCulture)} as an optimal threshold.\r\n" +
                                                  $"Increase the threshold or use the auto compute tool to recalculate an optimal threshold for the current channel and timepoint.");

                    else if (LowerThreshold < GetRecommendedThresholdByHistogram ())
                        warnings.Add ($"The current threshold appears to be too low. The algorithm may take a long time to finish.\r\n" +
                                      $"Histogram calculation suggests ~{recommendedThreshold.ToString("G3", CultureInfo.InvariantCulture)} as an optimal threshold.\r\n" +
                                      $"Increase the threshold or use the auto compute tool to recalculate an optimal threshold for the current channel and timepoint.");
                }
                break;
            }

            // The longest allowed minimum length is the larger image side measured in zSpacing
            // units. For an image of 1024 × 512 pixels with zSpacing 0.5 that is 512, so MinLength
            // must lie between 0 and 512.
            double maxDist = Math.Max (imageExtent.CompleteBounds.SizeX, imageExtent.CompleteBounds.SizeY) * zSpacing;
            if (MinLength < 0 || MinLength > maxDist)
                return OperationResult.Error ("Min. length filter must be within the minimum and maximum range shown by the slider.");
            if (SmoothingIterations < 0)
                return OperationResult.Error ("Smoothing power must be above zero.");
            if (SmoothingIterations > TracingPreferences.MaxNumSmoothIterations)
                warnings.Add ("Smoothing power should be from 0 to ~" +
                    TracingPreferences.MaxNumSmoothIterations.ToString ("G3", CultureInfo.InvariantCulture) + ".");

            // A warning from base.Configure is kept by appending its message after this
            // operation's own warnings. Separate warnings are joined by a blank line.
            if (warnings.Any () || (opRes.IsOk && opRes.HasWarning)) {
                if (!string.IsNullOrEmpty(opRes.Message)) warnings.Add(opRes.Message);
                return OperationResult.Warning (string.Join ("\r\n\r\n", warnings));
            }
            return opRes;
        }

        protected override OperationResult RunCore (IProgressMonitor monitor) {
            var somas = StorageFactory.GetInputObjectStorage (InputPorts [0]);
            // Loads every channel from GetNecessaryChannels, but only the channel selected by
            // Channel is passed to the tracer below.
            var image = StorageFactory.GetInputVoxelStorage (InputPorts [1], GetNecessaryChannels (), false);
            var outputTraces = GetOutputStorage<ObjectStorage> (0);

            // Resolves the selected channel to its index in the image storage. A channel missing
            // from the extent stops the run before any tracing starts.
            var automaticIndex = image.Extent.FindChannel (Channel);
            if (automaticIndex == null)
                return OperationResult.Error ("Missing channel");

            // Since implementation allows multiple channels, the input needs to
            // consider a list of channels.
            var input = new TracingInput {
                InputChannels = new [] { new ChannelIdentifierWithComponent (automaticIndex, Channel.Component) },
                InputVoxelStorage = image,
                InputObjectStorage = somas,
                InputObjectTags = InputPorts [0].GetObjectTags(),
                OutputObjectStorage = outputTraces,
                WorkingExtent = InputPorts[1].Extent.Clone (),
                CalculatePreview = false
            };

            // Publisher for the final traces. No seed publisher is passed to Run, unlike in the
            // preview.
            var tracePublisher = new TracePublisher ();
            try {
                // PrepareRun picks the tracing implementation from the current settings. Run then
                // receives the settings, the first colour setting and the histogram cache by ref,
                // so a histogram built during the run stays cached.
                var runner = new TracingRunner (m_settings, m_logger);
                ITracing tracingImplementation;
                runner.PrepareRun (out tracingImplementation);
                var colorSettings = this.GetColorSettings()[0];
                return runner.Run (input, colorSettings, tracePublisher, null, ref m_histogramCache, monitor);
            } catch (AggregateException e) {
                m_logger.Error ("Unexpected error in NeuronTracer (from Cell Body).", e);
                return OperationResult.Error ("Unexpected error: " + e.InnerException.Message);
            } catch (Exception e) {
                m_logger.Error ("Unexpected error in Neuron Tracer (from Cell Body).", e);
                return OperationResult.Error ("Unexpected error: " + e.Message);
            }
        }

        public override void LoadJsonSettings (string json, ISettingsErrorHandler errorHandler) {
            // Replaces the whole settings object, falling back to defaults through the given
            // factory, then copies the saved name pattern into the base class field.
            m_settings = LoadJsonSettings (json, errorHandler, TracingSettings.CreateDefault);
            m_objectNamePattern = m_settings.ObjectNamePattern;
        }
        public override void SaveSettings (XmlElement element, SerializationContext context) {
            // The name pattern lives in the base class while the operation runs, so it is copied
            // into the settings just before serialising. The XML element holds nothing but the
            // JSON text.
            m_settings.ObjectNamePattern = m_objectNamePattern;
            string json = JsonConvert.SerializeObject (m_settings);
            element.InnerText = json;
        }

        protected ISet<ChannelIdentifierWithComponent> GetNecessaryChannels () {
            // For Tracing, the Neuron Channel has to be collected from the only (second) input image (with channel specification).
            // The additional input port might have multiple channels, however, which channel is to be used has to be
            // specified.
            HashSet<ChannelIdentifierWithComponent> res = new HashSet<ChannelIdentifierWithComponent> ();
            // Maps each channel on the image port to a storage channel identifier while keeping
            // its component. A channel that resolves to no identifier adds a null entry to the
            // set.
            res.UnionWith (InputPorts[1].Channels.Select (chId => {
                var baseChId = StorageFactory.GetChannelIdentifier (InputPorts[1], chId);
                return baseChId != null ? new ChannelIdentifierWithComponent (baseChId, chId.Component) : null;
            }));
            return res;
        }
        #endregion Methods

        protected override int[] GetOutputObjectTypes(int index = 0) {
            return new int[] { calnera.objectstore.ObjectTypes.Trace };
        }

        /// <summary>
        /// A null histogram clears the cache. Otherwise the cache records the histogram together
        /// with the channel and timepoint it came from.
        /// </summary>
        public void CacheHistogram (Histogram histogram, ChannelIdentifierWithComponent channel, int timepoint) {
            if (histogram == null) {
                m_histogramCache = null;
                return;
            }

            m_histogramCache = new HistogramCache (timepoint, channel, histogram);
        }

        private double GetRecommendedThresholdByHistogram () {
            // Quantile at the min-threshold percentile. The caller must first ensure that
            // m_histogramCache is not null.
            return HistogramThresholder.ComputeQuantile (TracingPreferences.MinThresholdPercentile, m_histogramCache.Histogram, new NullProgressMonitor ());
        }

        private double GetErrorThresholdByHistogram () {
            // Quantile at the error-threshold percentile. It is used as the hard lower limit and
            // has the same non-null precondition.
            return HistogramThresholder.ComputeQuantile (TracingPreferences.ErrorThresholdPercentile, m_histogramCache.Histogram, new NullProgressMonitor ());
        }

        public PreviewResult GetPreview (PreviewRequest previewRequest, IProgressMonitor monitor) {
            // No preview is produced once the adapter has moved past Configured, without a
            // pipeline, or when no image is connected. Callers receive null in these cases.
            if (Adapter == null || Adapter.State > OperationState.Configured || Pipeline == null  || !InputPorts[1].IsConnected)
                return null;
            var necessaryChannelsForTracing = GetNecessaryChannels ()?.ToArray();
            if (necessaryChannelsForTracing == null)
                return null;

            var opRes = OperationResult.Ok();
            VoxelStorage inputVXStorage = null;
            ObjectStorage somaStorage = null;
            try {
                // Any failure while obtaining or validating the preview storage, thrown or
                // reported, yields a missing-channel result instead of null.
                try {
                    inputVXStorage = StorageFactory.GetOrCreatePreviewVoxelStorage (InputPorts[1], necessaryChannelsForTracing, false);
                    opRes = AnalysisValidation.CheckInputStorage (inputVXStorage);
                    if (opRes.IsError) {
                        return PreviewResult.MissingChannelInput (this);
                    }

                    opRes = AnalysisValidation.CheckChannels (inputVXStorage, necessaryChannelsForTracing);
                    if (opRes.IsError) {
                        return PreviewResult.MissingChannelInput (this);
                    }
                } catch {
                    // Ophan does not know that the operation is dependent on the selection op,
                    // so if the pipeline is analyzed prematurely, then 
                    return PreviewResult.MissingChannelInput (this);
                }

                // Get Zoomed in copies of the storage:
                PreviewUtils.CreateZoomedPreviewInput (
                    inputVXStorage, previewRequest, out ZoomedVoxelStorage zvss, out Extent extentCopy
                );

                // Since we are doing the calculations in-place, we need to create an Objectstorage to prevent that the
                // results are permanently alter (modified) the pipeline and destory the plausibility pf the pipeline itself.
                somaStorage = StorageFactory.CreateObjectStorage(zvss, zvss.Extent);
                // The result's last flag is true for a 2D preview.
                var previewResult = new PreviewResult (PreviewLayers(), extentCopy, PreviewType.ImageToObject, !previewRequest.Provide3DPreview);

                var runner = new TracingRunner (m_settings, m_logger);
                runner.PrepareRun (out ITracing tracingImplementation);

                var cb = extentCopy.CroppedBounds;
                // A 2D preview traces a slab around the cropped Z range, padded by sliceSize
                // planes on each side. With SizeZ 40, AccuracyInZ 0.1 and cropped Z from 10 to 10,
                // sliceSize is 4, so the slab runs from 6 to 14. It is clipped to the usable data
                // bounds; for usable Z from 0 to 30 it stays 6 to 14.
                if (!previewRequest.Provide3DPreview) {
                    // Cut out a slice in the z-direction to do the calculations on:
                    int sliceSize = (int)(extentCopy.CompleteBounds.SizeZ * previewRequest.AccuracyInZ);
                    int minZSlice = cb.Z1 - sliceSize;
                    int maxZSlice = cb.Z2 + sliceSize;
                    var bounds = zvss.GetUsableDataBoundsForChannels (necessaryChannelsForTracing);
                    // When the slab misses the usable data entirely, the empty result is returned
                    // without tracing.
                    if (maxZSlice < bounds.Z1 || bounds.Z2 < minZSlice)
                        return previewResult;
                    bounds.Z1 = Math.Max (minZSlice, bounds.Z1);
                    bounds.Z2 = Math.Min (maxZSlice, bounds.Z2);
                    zvss.MaxUsableBounds = bounds;

                    // Pads the working bounds the same way, so the tile intersection below covers
                    // the whole slab.
                    cb.Z1 = cb.Z1 - sliceSize;
                    cb.Z2 = cb.Z2 + sliceSize;
                }

                // The tile is the overlap between the previewable bounds and the padded working
                // bounds. An empty Bounds4D is used when they do not overlap.
                var tileRegion = Bounds4D.Intersects (
                    PreviewUtils.GetBoundsToPreview (zvss, necessaryChannelsForTracing),
                    cb,
                    out var intersection
                ) ? intersection : new Bounds4D ();

                if (PreviewUtils.SafeToCalculate (intersection, previewResult)) {
                    var extent = extentCopy.Clone ();
                    extent.CroppedBounds = tileRegion;
                    var input = new TracingInput {
                        InputChannels = necessaryChannelsForTracing.ToArray (),
                        InputVoxelStorage = zvss,
                        InputObjectStorage = GetInputStorage<ObjectStorage>(0) ?? somaStorage,
                        InputObjectTags = InputPorts [0].GetObjectTags (),
                        OutputObjectStorage = somaStorage,
                        WorkingExtent = extent,
                        PreviewResult = previewResult,
                        CalculatePreview = true,
                        StorePreviewVoxelData = !previewRequest.Provide3DPreview
                    };
                    var outputPort = GetPrimaryOutputPort ();
                    string objectName = outputPort.Extent?.ObjectTags?.FirstOrDefault ()?.Name;
                    // Seeds go to their own publisher under the layer name "seeds", so they show
                    // separately from the result traces.
                    var tracePublisherSeeds = new PreviewTracePublisher (m_meshing, somaStorage, previewRequest.ObjectBounds, input.PreviewResult, objectName, "seeds",
                                                             previewRequest.Provide3DPreview);

                    var tracePublisher = new PreviewTracePublisher (m_meshing, somaStorage, previewRequest.ObjectBounds, input.PreviewResult, objectName, "Result");
                    try {
                        if (GetInputStorage<ObjectStorage> (0) == null) {
                            return previewResult;
                        }
                        var colorSettings = this.GetColorSettings ()[0];
                        opRes = runner.Run (input, colorSettings, tracePublisher, tracePublisherSeeds, ref m_histogramCache, monitor);
                        // A failed or warning run still returns the preview; its message is shown
                        // as a preview warning instead.
                        if (opRes.IsError) {
                            previewResult.Warnings.Add ("Cannot calculate preview.\r\n" + opRes.Message);
                        } else if (opRes.IsOk && opRes.HasWarning) {
                            previewResult.Warnings.Add (opRes.Message);
                        }
                    }catch (Exception e) { 
                        m_logger.Error ("Something went wrong.", e);
                        return null;
                    }
                }

                return previewResult;
            } catch (Exception e) {
                m_logger.Error ("Segmenter Preview failed.", e);
                return null;
            } finally {
                // Both storages are closed however the method exits, including the early returns
                // above.
                inputVXStorage?.Close (new NullErrorHandler (), false, false, new NullProgressMonitor ());
                somaStorage?.Close (new NullErrorHandler (), false, false, new NullProgressMonitor ());
            }
        }

        public PreviewLayerDescription[] PreviewLayers () {
            // Builds a runner only to learn which implementation PrepareRun picks for the current
            // settings. The layers therefore follow the selected tracing method.
            var runner = new TracingRunner (m_settings, m_logger);
            runner.PrepareRun (out ITracing tracingImplementation);
            return tracingImplementation.PreviewLayers;
        }

        public bool HasCustomPreviewWarnings (PreviewRequest previewRequest, out string [] warnings) {
            warnings = null;
            // This operation never adds preview warnings of its own.
            return false;
        }
    }

    /// <summary>
    /// Bundles an ipl image with its device wrapper, pixel size and pixel type as public fields.
    /// The class has no behaviour of its own.
    /// </summary>
    public class IplPackage {
        #region Fields

        public calnera.cudaManagement.IplDeviceWrapper DeviceWrapper;

        public calnera.ipl.Image Image;
        public calnera.ipl.PixelSize PixelSize;
        public calnera.ipl.PixelType PixelType;

        #endregion Fields
    }

    /// <summary>
    /// Plain public-field container for one region, channel and timepoint of work. It carries
    /// offsets, scaling, a radius correction factor and a tile with and without borders. It has no
    /// logic of its own.
    /// </summary>
    public class EnvPackage {
        #region Fields

        public ImageRegion Region;
        public ChannelIdentifierWithComponent Channel;
        public int Timepoint;
        public calnera.ImageAbstraction.PixelType PixelType;
        public Point3DF SeedSourceOffset;
        public Point3DF SourceOffset;
        public Point3DF SourceToTargetScaling;
        public Point3DF TargetOffset;
        public double RadiusCorrectionFactor;
        public ImageRegion Tile;
        public ImageRegion TileWBorders;
        public Point3DF TileBorderOffset;

        #endregion Fields
    }
}
