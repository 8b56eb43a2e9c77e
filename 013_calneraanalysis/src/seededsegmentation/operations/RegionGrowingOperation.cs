using Exception = System.Exception;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using calnera.analysis.core;
using calnera.analysis.design;
using calnera.analysis.preview;
using calnera.analysis.regiongrowing;
using calnera.analysis.segmentation;
using calnera.analysis.segmentation.creators;
using calnera.analysis.segmentation.publishers;
using calnera.analysis.seededsegmentation.regiongrowing;
using calnera.analysis.seededsegmentation.seeding;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.regionmask;
using calnera.units;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace calnera.analysis.seededsegmentation.operations
{
    [Operation("calnera.analysis.segmentation.RegionGrowing", Name = "Region Growing", CategoryId = "operation.category.volume", HelpId = 1043)]
    public class RegionGrowingOperation : SegmentationOperationBase, IPreviewAwareOperation, IRegionGrowingOperation
    {
        private static int DefaultMaximumDistance = 255;
        public event EventHandler SupportsPreviewAccuracyChanged;

        #region Operation properties

        private RGSettings m_settings;

        [Scriptable]
        public RegionGrowingType RGMethod
        {
            get { return m_settings.RGMethod; }
            set
            {
                // Setters only write and notify on a real change, so repeated identical
                // assignments raise no events.
                if (RGMethod != value)
                {
                    m_settings.RGMethod = value;
                    OnPropertyChanged(nameof(RGMethod));
                }
            }
        }

        [Scriptable]
        /// <summary>The second input port feeds the region growing.</summary>
        public InputPort RGInputPort => InputPorts[1];

        public InputId RGChannel
        {
            // Returns null when the port has no channels.
            get { return InputPorts[1].Channels?.FirstOrDefault(); }
            set
            {
                // Setting the channel rewires input port 1; there is no separate stored field, so
                // the getter always reflects the port's first channel.
                if (RGChannel != value)
                {
                    InputPorts[1].SetConnection(value, true);
                }
            }
        }

        [Scriptable]
        public bool MaskSeeds
        {
            get { return m_settings.MaskSeeds; }
            set
            {
                if (MaskSeeds != value)
                {
                    m_settings.MaskSeeds = value;
                    OnPropertyChanged(nameof(MaskSeeds));
                }
            }
        }

        [Scriptable]
        public double MaximumDistance
        {
            get { return m_settings.MaximumDistance; }
            set
            {
                if (MaximumDistance != value)
                {
                    m_settings.MaximumDistance = value;
                    OnPropertyChanged(nameof(MaximumDistance));
                }
            }
        }

        [Scriptable]
        public double Threshold
        {
            get { return m_settings.Threshold; }
            set
            {
                if (Threshold != value)
                {
                    m_settings.Threshold = value;
                    OnPropertyChanged(nameof(Threshold));
                }
            }
        }

        [Scriptable]
        public bool LowContrastBorders
        {
            get { return m_settings.LowContrastBorders; }
            set
            {
                if (LowContrastBorders != value)
                {
                    m_settings.LowContrastBorders = value;
                    OnPropertyChanged(nameof(LowContrastBorders));
                }
            }
        }

        [Scriptable]
        public override ConnectivityType Connectivity
        {
            get { return m_settings.Connectivity; }
            set
            {
                if (Connectivity != value)
                {
                    m_settings.Connectivity = value;
                    OnPropertyChanged(nameof(Connectivity));
                    RaiseGeneralSegmentationSettingsChanged();
                }
            }
        }

        [Scriptable]
        public override bool PerformPlaneWise
        {
            get => m_settings.PerformPlaneWise;
            set
            {
                if (PerformPlaneWise != value)
                {
                    m_settings.PerformPlaneWise = value;
                    OnPropertyChanged(nameof(PerformPlaneWise));
                    RaisePlaneWiseSettingsChanged();
                    // Plane-wise mode changes whether Z overlap is needed, which changes how
                    // preview accuracy applies, so listeners are told.
                    SupportsPreviewAccuracyChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        [Scriptable]
        public override bool AllowHoles
        {
            get { return m_settings.AllowHoles; }
            set
            {
                if (AllowHoles != value)
                {
                    m_settings.AllowHoles = value;
                    OnPropertyChanged(nameof(AllowHoles));
                    RaiseGeneralSegmentationSettingsChanged();
                }
            }
        }

        #endregion

        #region IPreviewAwareOperation Members

        /// <summary>
        /// A 3D growth needs neighbouring planes even for a 2D preview; plane-wise growth does not.
        /// </summary>
        public bool RequiresAdditionalPlanesFor2DPreview => !PerformPlaneWise;

        public bool SupportsPreviewScaling => true;

        public bool FiltersParts => false;

        bool IPreviewAwareOperation.SupportsPreviewRecoloring => true;

        #endregion

        #region Constructor

        public RegionGrowingOperation(OperationDescriptor descriptor)
            : base(descriptor)
        {
            m_settings = RGSettings.CreateDefault();
        }

        #endregion

        #region Operation overrides

        protected override void InitializePorts()
        {
            // The seeds port is created before the base ports, which makes it index 0 and the
            // image port index 1, as used throughout.
            CreateInputPort("Seeds", StorageType.Objects);

            base.InitializePorts();
            InputPorts[0].SupportedObjectTypes = new[] { ObjectTagType.Marker, ObjectTagType.Spheroid };
        }

        public override void LoadJsonSettings(string json, ISettingsErrorHandler errorHandler)
        {
            // Missing or unreadable JSON falls back to the defaults via the factory passed in.
            m_settings = LoadJsonSettings<RGSettings>(json, errorHandler, RGSettings.CreateDefault);

            // The name pattern lives in the base class field; it is copied out on load and back in
            // on save so the JSON stays the single stored form.
            m_objectNamePattern = m_settings.ObjectNamePattern;
        }

        public override void SaveSettings(XmlElement element, SerializationContext context)
        {
            m_settings.ObjectNamePattern = m_objectNamePattern;
            element.InnerText = JsonConvert.SerializeObject(m_settings);
        }

        public override OperationResult Configure()
        {
            var opRes = base.Configure();
            if (opRes.IsError) return opRes;

            InputPort port = InputPorts[0];
            if (!port.IsConnected)
                return OperationResult.Error("no input data");

            port = InputPorts[1];
            if (!port.IsConnected)
                return OperationResult.Error("no input data");

            Extent extent = port.Extent;
            if (extent == null)
                return OperationResult.Error("no input data");

            ISet<ChannelIdentifier> channelsToSegment = GetNecessaryChannels();
            if (channelsToSegment == null || channelsToSegment.Count() == 0)
                return OperationResult.Error("Invalid channel selection.");

            // Only X and Y take part unless the run is 3D, so a coarse Z spacing does not shrink
            // the limits for plane-wise work.
            var minPixelDistance = Math.Min(extent.PixelSize.X, extent.PixelSize.Y);
            if (ExecutesIn3D(extent))
            {
                minPixelDistance = Math.Min(minPixelDistance, extent.PixelSize.Z);
            }
            // Upper bound is DefaultMaximumDistance pixel steps along the finest axis, converted
            // to micrometers. Example: pixel size 0.2 x 0.2 x 0.5 in 3D gives min 0.2, so the
            // limit is 255 * 0.2 = 51.
            var maxDistance = DefaultMaximumDistance * minPixelDistance;

            if (m_settings.MaximumDistance > maxDistance)
            {
                var maxDistString = Length.Micrometers(maxDistance).AsUnitValue().StringValue;
                return OperationResult.Error("Max. distance has to be equal to or less than " + maxDistString);
            }

            // The lower bound is one pixel step on the finest axis; a smaller distance could not
            // reach even one neighbouring voxel.
            if (m_settings.MaximumDistance < minPixelDistance)
            {
                var minDistString = Length.Micrometers(minPixelDistance).AsUnitValue().StringValue;
                return OperationResult.Error("Max. distance has to be at least " + minDistString);
            }

            return opRes;
        }

        protected override OperationResult RunCore(IProgressMonitor monitor)
        {
            ISet<ChannelIdentifier> channelsToSegment = GetNecessaryChannels();
            if (channelsToSegment == null || channelsToSegment.Count() == 0)
                return OperationResult.Error("No channels to filter selected.");

            VoxelStorage inputStorage = StorageFactory.GetInputVoxelStorage(InputPorts[1], channelsToSegment, false);

            OperationResult error = AnalysisValidation.CheckInputStorage(inputStorage);
            if (error.IsError)
                return error;

            ObjectStorage outputStorageBuffer = StorageFactory.CreateObjectStorage(inputStorage, inputStorage.Extent);
            ObjectStorage outputStorage = GetOutputStorage<ObjectStorage>(0);

            RegionGrowingInput input = new RegionGrowingInput
            {
                InputVoxelStorage = inputStorage,
                InputObjectStorage = GetInputStorage<ObjectStorage>(0),
                InputObjectTags = InputPorts[0].GetObjectTags(),
                OutputObjectStorage = outputStorageBuffer,
                WorkingExtent = InputPorts[1].Extent.Clone()
            };

            try
            {
                error = AnalysisValidation.CheckChannels(input.InputVoxelStorage, channelsToSegment);
                if (error.IsError)
                    return error;

                error = AnalysisValidation.CheckOutputStorage(input.OutputObjectStorage);
                if (error.IsError)
                    return error;

                PrepareRun(out ISeeding seeding, out IRegionGrowing regionGrowing, out ObjectCreator creator, out ObjectPublisher publisher);

                var percentageRegionGrow = seeding.RequiredWorkAmount(input.WorkingExtent, 0);
                var percentageTransform = regionGrowing.RequiredWorkAmount(input.WorkingExtent, 0);
                // Per-frame work is the fixed sub-monitor shares used in the loop (0.05 begin +
                // 0.01 holes + 0.05 finalize + 0.05 publish + 0.05 finish = 0.21) plus the seeding
                // and growing estimates, so BeginTask's total matches what the frames report.
                var requiredWorkAmountPerFrame = 0.21 + percentageRegionGrow + percentageTransform;

                Bounds4D inputBounds = input.WorkingExtent.CroppedBounds;
                int lastProcessedFrame = inputBounds.T2;

                // Output frames are counted from the output's own first T, which can differ from
                // the input's, so this index advances alongside t rather than reusing it.
                int planeRegionGrowthFirst = outputStorage.Extent.CroppedBounds.T1;

                monitor.BeginTask("Segmenting", input.WorkingExtent.CroppedBounds.SizeT * requiredWorkAmountPerFrame);
                for (int t = inputBounds.T1; t <= lastProcessedFrame; planeRegionGrowthFirst++, t++)
                {
                    try
                    {
                        publisher.BeginFrame(outputStorage, planeRegionGrowthFirst, new SubProgressMonitor(monitor, 0.05));

                        // WorkingExtent is a clone, so narrowing it to one frame leaves the port's
                        // extent untouched.
                        input.WorkingExtent.CroppedBounds = input.WorkingExtent.CroppedBounds.SetT(t);

                        // Reset each frame because the step below switches it to the final
                        // storage; seeding and growing must write into the buffer, never into the
                        // published output.
                        input.OutputObjectStorage = outputStorageBuffer;

                        OperationResult res = seeding.Run(input, new SubProgressMonitor(monitor, percentageRegionGrow));
                        if (!res.IsOk)
                            return res;

                        // With no seeds the frame still gets BeginFrame and FinishFrame, so empty
                        // frames are published as empty rather than skipped.
                        if (seeding.Results.Count() > 0)
                        {
                            res = regionGrowing.Run(input, seeding.Results, new SubProgressMonitor(monitor, percentageTransform));
                            if (!res.IsOk)
                                return res;

                            creator.CloseHoles(regionGrowing.Results.ToList(), out List<RegionMask3D> closedHoleMasks, new SubProgressMonitor(monitor, 0.01));
                            if (monitor.IsCanceled)
                                return OperationResult.Canceled();

                            // Only Finalize writes to the real output storage; the swap happens
                            // after hole closing so intermediate masks never land there.
                            input.OutputObjectStorage = outputStorage;

                            creator.Finalize(input, t, closedHoleMasks, out List<StorageObject> detectedObjects, new SubProgressMonitor(monitor, 0.05));
                            if (monitor.IsCanceled)
                                return OperationResult.Canceled();

                            publisher.Process(detectedObjects, new List<StorageObject>(), outputStorage, new SubProgressMonitor(monitor, 0.05));
                        }

                        publisher.FinishFrame(outputStorage, planeRegionGrowthFirst, new SubProgressMonitor(monitor, 0.05));

                        if (monitor.IsCanceled)
                            return OperationResult.Canceled();
                    }
                    finally
                    {
                        seeding.Clear();
                        regionGrowing.Clear();
                    }
                }

                return OperationResult.Ok();
            }
            finally
            {
                input.InputVoxelStorage?.Close(new NullErrorHandler(), false, false, new NullProgressMonitor());

                if (outputStorageBuffer != null)
                {
                    outputStorageBuffer.Close(new NullErrorHandler(), false, false, new NullProgressMonitor());
                }
            }
        }

        /// <summary>
        /// Builds fresh workers on every call, so each run or preview starts from the current
        /// settings with no shared state.
        /// </summary>
        private void PrepareRun(out ISeeding seeding, out IRegionGrowing regionGrowing, out ObjectCreator creator, out ObjectPublisher publisher)
        {
            seeding = new ExternalSeeding(InputPorts[0]);
            regionGrowing = new WatershedBasedRegionGrowing(InputPorts[1], m_settings);
            creator = new SegmentObjectCreator();
            creator.AllowHoles = m_settings.AllowHoles;
            publisher = new ObjectStoragePublisher();
        }

        #endregion

        #region IPreviewAwareOperation implementation

        public InputPort GetPreviewInputPort()
        {
            return InputPorts[1];
        }

        public PreviewLayerDescription[] PreviewLayers()
        {
            // Only the growing step's layers are needed; the others are built and discarded.
            PrepareRun(out ISeeding seeding, out IRegionGrowing regionGrowing, out ObjectCreator _, out ObjectPublisher _);

            return PreviewLayerDescription.ChangeLastLayerToSegmentation(regionGrowing.PreviewLayers);
        }

        public virtual bool HasCustomPreviewWarnings(PreviewRequest previewRequest, out string[] warnings)
        {
            warnings = null;
            return false;
        }

        //=============================================================================================
        #region Preview
        //=============================================================================================

        public PreviewResult GetPreview(PreviewRequest previewRequest, IProgressMonitor monitor)
        {
            // Preview is given only while the adapter is at most configured and the image port is
            // connected; otherwise null means no preview.
            if (Adapter == null || Adapter.State > AnalysisAdapterState.Configured || Pipeline == null ||
                !InputPorts[1].IsConnected)
                return null;
            var channelsToSegment = GetNecessaryChannels()?.ToArray();
            if (channelsToSegment == null)
                return null;

            OperationResult opRes = OperationResult.Ok();

            VoxelStorage inputStorage = null;
            ObjectStorage outputStorageBuffer = null;

            try
            {
                try
                {
                    inputStorage = StorageFactory.GetOrCreatePreviewVoxelStorage(InputPorts[1], channelsToSegment,
                        false);

                    var inputValidationResult = AnalysisValidation.CheckInputStorage(inputStorage);
                    if (inputValidationResult.IsError)
                    {
                        return PreviewResult.MissingChannelInput(this);
                    }

                    var channelValidationResult =
                        AnalysisValidation.CheckChannels(inputStorage, channelsToSegment);
                    if (channelValidationResult.IsError)
                    {
                        return PreviewResult.MissingChannelInput(this);
                    }
                }
                catch
                {
                    return PreviewResult.MissingChannelInput(this);
                }

                PrepareRun(out ISeeding seeding, out IRegionGrowing regionGrowing, out ObjectCreator creator, out ObjectPublisher _);

                PreviewUtils.CreateZoomedPreviewInput(inputStorage, previewRequest, out var zoomedVoxelStorage,
                    out var zoomedExtent);
                outputStorageBuffer =
                    StorageFactory.CreateObjectStorage(zoomedVoxelStorage, zoomedVoxelStorage.Extent);

                var results = new[]
                {
                    new PreviewResult(PreviewLayerDescription.ChangeLastLayerToSegmentation(regionGrowing.PreviewLayers),
                    zoomedExtent, PreviewType.Segmentation28D, !previewRequest.Provide3DPreview)
                };

                var boundsSeeding = zoomedExtent.CroppedBounds;
                if (!previewRequest.Provide3DPreview)
                {
                    var overlapRg = seeding.GetOverlapInZ(zoomedVoxelStorage.Extent.PixelSize,
                        zoomedVoxelStorage.Extent.PixelType);
                    var overlapTransform = regionGrowing.GetOverlapInZ(zoomedVoxelStorage.Extent.PixelSize,
                        zoomedVoxelStorage.Extent.PixelType);
                    // Within this branch Provide3DPreview is always false, so the overlap is zero
                    // only for plane-wise mode. Example: overlaps 4 and 6 with AccuracyInZ 0.5
                    // give 3 extra planes on each side.
                    var overlapZ = PerformPlaneWise || previewRequest.Provide3DPreview
                        ? 0
                        : (int)(Math.Max(overlapRg, overlapTransform) * previewRequest.AccuracyInZ);

                    var overSegmentedZ1 = zoomedExtent.CroppedBounds.Z1 - overlapZ;
                    var overSegmentedZ2 = zoomedExtent.CroppedBounds.Z2 + overlapZ;

                    var dataBounds =
                        VoxelStorageUtil.GetUsableDataBoundsForChannels(zoomedVoxelStorage, channelsToSegment);

                    // If the widened Z range misses the usable data entirely there is nothing to
                    // compute, so no preview is returned.
                    if (overSegmentedZ2 < dataBounds.Z1 || dataBounds.Z2 < overSegmentedZ1) return null;

                    dataBounds.Z1 = Math.Max(overSegmentedZ1, dataBounds.Z1);
                    dataBounds.Z2 = Math.Min(overSegmentedZ2, dataBounds.Z2);

                    // Limits reads to the overlapping planes so the extra context does not pull in
                    // data outside the channels' usable range.
                    zoomedVoxelStorage.MaxUsableBounds = dataBounds;

                    // Seeding covers the widened range so seeds just outside the visible planes
                    // can still grow into them.
                    boundsSeeding.Z1 -= overlapZ;
                    boundsSeeding.Z2 += overlapZ;
                }

                Bounds4D seedingCalculateBounds = default;
                Bounds4D transformCalculateBounds = default;
                // Seeding uses the widened bounds while growth uses only the visible bounds; both
                // must intersect the previewable area and pass the size check, otherwise the empty
                // result is returned.
                if (Bounds4D.Intersects(PreviewUtils.GetBoundsToPreview(zoomedVoxelStorage, channelsToSegment),
                        boundsSeeding, ref seedingCalculateBounds) &&
                    PreviewUtils.SafeToCalculate(seedingCalculateBounds, results[0]))
                {
                    if (Bounds4D.Intersects(PreviewUtils.GetBoundsToPreview(zoomedVoxelStorage, channelsToSegment),
                            zoomedExtent.CroppedBounds, ref transformCalculateBounds) &&
                        PreviewUtils.SafeToCalculate(transformCalculateBounds, results[0]))
                    {
                        Extent zoomedExtentCalculate = zoomedExtent.Clone();
                        zoomedExtentCalculate.CroppedBounds = seedingCalculateBounds;
                        RegionGrowingInput input = new RegionGrowingInput
                        {
                            InputVoxelStorage = zoomedVoxelStorage,
                            InputObjectStorage = GetInputStorage<ObjectStorage>(0) ?? outputStorageBuffer,
                            InputObjectTags = InputPorts[0].GetObjectTags(),
                            OutputObjectStorage = outputStorageBuffer,
                            WorkingExtent = zoomedExtentCalculate,
                            CalculatePreview = true,
                            // StorePreviewVoxelData - used to switch off voxel storing in 3D preview
                            StorePreviewVoxelData = !previewRequest.Provide3DPreview,
                            PreviewResult = new PreviewResult(PreviewLayers(), zoomedExtent,
                                PreviewType.Segmentation28D, !previewRequest.Provide3DPreview)
                        };

                        monitor.BeginTask("Calculating Preview", 1.0);
                        try
                        {
                            var res = seeding.Run(input, new SubProgressMonitor(monitor, 0.3));
                            if (!res.IsOk)
                                return null;

                            if (seeding.Results.Count() > 0)
                            {
                                // Growth is narrowed to the visible planes after seeding on the
                                // wider ones, and writes into the returned result.
                                zoomedExtentCalculate.CroppedBounds = transformCalculateBounds;
                                input.PreviewResult = results[0];
                                res = regionGrowing.Run(input, seeding.Results, new SubProgressMonitor(monitor, 0.6));
                                if (!res.IsOk)
                                    return null;

                                creator.CloseHoles(regionGrowing.Results.ToList(), out List<RegionMask3D> closedHoleMasks,
                                    new SubProgressMonitor(monitor, 0.01));

                                OperationResult publishResult = SeededSegmentationOperation.PublishPreviewResults(previewRequest,
                                    GetPrimaryOutputPort().Extent?.ObjectTags?.FirstOrDefault()?.Name,
                                    inputStorage.Extent.FindChannel(RGChannel), input, creator, closedHoleMasks,
                                    regionGrowing.FilteredResults, new SubProgressMonitor(monitor, 0.1));
                                if (!publishResult.IsOk)
                                    return null;
                            }
                        }
                        finally
                        {
                            seeding.Clear();
                            regionGrowing.Clear();
                        }
                    }
                }

                // Returned even when no calculation happened, giving an empty segmentation layer.
                return results[0];
            }
            catch (Exception ex)
            {
                AnalysisCore.LoggerFactory.CreateLogger(GetType()).LogError(AnalysisEventIds.OperationsRegionGrowing_RegionGrowingPreviewFailed, ex, "RegionGrowing Preview failed.");
                return null;
            }
            finally
            {
                inputStorage?.Close(new NullErrorHandler(), false, false, new NullProgressMonitor());

                outputStorageBuffer?.Close(new NullErrorHandler(), false, false, new NullProgressMonitor());
            }
        }

        #endregion

        #endregion

        private ISet<ChannelIdentifier> GetNecessaryChannels()
        {
            // A set removes duplicate channel identifiers; an empty set is treated by callers as
            // an invalid selection.
            var necessaryChannels = new HashSet<ChannelIdentifier>();
            necessaryChannels.UnionWith(StorageFactory.GetChannelIdentifiers(InputPorts[1], InputPorts[1].Channels));
            return necessaryChannels;
        }
    }
}
