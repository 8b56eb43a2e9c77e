/*
 * Runs segmentation by packing the input and output storages together with a labeler, object
 * creator, merger, filter and publisher into a `SegmentationRequest`, then handing it to
 * `Strategy.Run`. The same path is used for the full run in `RunCore` and for previews in
 * `GetPreview`. The two differ in storage source, extent and publisher, and preview passes
 * `ProcessingFlags.Preview`. The scriptable settings store their values on those component objects
 * and raise change notifications only when a value actually changes. `Labeler` is not assigned
 * here, so derived classes set it before `Connectivity`, `PreviewLayers` or `GetPreview` read it.
 */
using calnera.analysis.core;
using calnera.analysis.design;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.preview;
using calnera.analysis.segmentation.creators;
using calnera.analysis.segmentation.filters;
using calnera.analysis.segmentation.labelers;
using calnera.analysis.segmentation.mergers;
using calnera.analysis.segmentation.publishers;
using calnera.analysis.segmentation.strategies;
using calnera.ImageAbstraction;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;

namespace calnera.analysis.segmentation.operations
{
    public abstract class SegmentationOperation : SegmentationOperationBase, IPreviewAwareOperation
    {
        /// <summary>
        /// The meshing service is read from `AnalysisCore` when the instance is created and is
        /// passed on only to the preview publisher.
        /// </summary>
        private readonly IAnalysisMeshing meshing = AnalysisCore.Meshing;
        protected Version CurrentVersion { get; } = new Version(1, 0);


        public SegmentationOperation(OperationDescriptor descriptor) : base(descriptor)
        {
            Strategy = new Strategy();
            ObjectCreator = new SegmentObjectCreator();
            ObjectMerger = new ObjectMerger();
            ObjectFilter = new ObjectFilter();
            ObjectPublisher = new ObjectStoragePublisher();
        }

        protected Strategy Strategy { get; set; }

        protected Labeler Labeler { get; set; }

        protected ObjectCreator ObjectCreator { get; set; }

        protected ObjectMerger ObjectMerger { get; set; }

        protected ObjectFilter ObjectFilter
        {
            get;
            set;
        }

        protected ObjectPublisher ObjectPublisher { get; set; }

        [Scriptable]
        public override ConnectivityType Connectivity
        {
            get => Labeler.Connectivity;
            set
            {
                // The comparison goes through the getter, so setting the current value raises
                // neither property nor settings notifications.
                if (Connectivity != value)
                {
                    Labeler.Connectivity = value;
                    OnPropertyChanged();
                    RaiseGeneralSegmentationSettingsChanged();
                }
            }
        }

        [Scriptable]
        public override bool PerformPlaneWise
        {
            get => Strategy.PerformPlaneWise;
            set
            {
                if (PerformPlaneWise != value)
                {
                    Strategy.PerformPlaneWise = value;
                    OnPropertyChanged();
                    RaisePlaneWiseSettingsChanged();
                    // Plane-wise processing also changes whether a 2D preview is accurate, so
                    // listeners of `SupportsPreviewAccuracyChanged` are notified as well.
                    OnIs2DPreviewAccurateChanged();
                }
            }
        }

        public abstract bool RequiresAdditionalPlanesFor2DPreview
        {
            get;
        }

        [Scriptable]
        public override bool AllowHoles
        {
            get => ObjectCreator.AllowHoles;
            set
            {
                if (AllowHoles != value)
                {
                    ObjectCreator.AllowHoles = value;
                    OnPropertyChanged();
                    RaiseGeneralSegmentationSettingsChanged();
                }
            }
        }

        [Scriptable]
        public virtual InputId Channel
        {
            get
            {
                // Yields null when the primary input port has no channel list or an empty one.
                return GetPrimaryInputPort().Channels?.FirstOrDefault();
            }
            set
            {
                // Skips reconnecting the port when the requested channel is already the current
                // one.
                if (Channel == value)
                {
                    return;
                }
                GetPrimaryInputPort().SetConnection(value);
            }
        }

        /// <summary>
        /// Returns one entry when the storage factory resolves the current channel to an
        /// identifier, and an empty array otherwise. The component is null when `Channel` is null.
        /// </summary>
        public virtual ChannelIdentifierWithComponent[] GetNecessaryChannels()
        {
            if (StorageFactory.GetChannelIdentifier(GetPrimaryInputPort(), Channel) is ChannelIdentifier id)
            {
                return new ChannelIdentifierWithComponent[] { new ChannelIdentifierWithComponent(id, Channel?.Component) };
            }
            return Array.Empty<ChannelIdentifierWithComponent>();
        }

        public override OperationResult Configure()
        {
            // Errors from the base configuration take precedence over the channel check.
            var result = base.Configure();
            if (result.IsError)
            {
                return result;
            }

            var channels = GetNecessaryChannels();
            if (channels == null || channels.Count() == 0)
            {
                return OperationResult.Error("Invalid channel selection.");
            }
            return result;
        }


        protected override OperationResult RunCore(IProgressMonitor monitor)
        {
            var channels = GetNecessaryChannels();
            // `RunCore` resolves channels again rather than relying on `Configure`, and fails with
            // the same message when none are found.
            if (channels == null || channels.Count() == 0)
            {
                return OperationResult.Error("Invalid channel selection.");
            }

            var input = new SegmentationInput()
            {
                InputChannels = channels,
                InputVoxelStorage = StorageFactory.GetInputVoxelStorage(InputPorts[0], channels, false),
                OutputObjectStorage = GetOutputStorage<ObjectStorage>(0),
                WorkingExtent = InputPorts[0].Extent.Clone()
            };


            try
            {
                // The checks run in this order: input storage, channels, then output storage. Each
                // result is accumulated with `+=`, and the method stops at the first error.
                var result = AnalysisValidation.CheckInputStorage(input.InputVoxelStorage);
                if (result.IsError)
                {
                    return result;
                }

                result += AnalysisValidation.CheckChannels(input.InputVoxelStorage, channels);
                if (result.IsError)
                {
                    return result;
                }

                result += AnalysisValidation.CheckOutputStorage(input.OutputObjectStorage);
                if (result.IsError)
                {
                    return result;
                }

                var request = new SegmentationRequest()
                {
                    Input = input,

                    Labeler = Labeler,
                    Creator = ObjectCreator,
                    Merger = ObjectMerger,
                    Filter = ObjectFilter,
                    Publisher = ObjectPublisher,
                };

                // Messages from the validations above are kept in the result alongside the
                // strategy's outcome.
                result += Strategy.Run(request, ProcessingFlags.None, monitor);

                return result;
            }
            finally
            {
                // The input storage is closed on every exit, including validation returns and
                // exceptions. The output storage is left open here.
                input.InputVoxelStorage?.Close(new NullErrorHandler(), false, false, new NullProgressMonitor());
            }
        }

        public event EventHandler SupportsPreviewAccuracyChanged;

        protected void OnIs2DPreviewAccurateChanged()
        {
            SupportsPreviewAccuracyChanged?.Invoke(this, EventArgs.Empty);
        }

        public virtual bool SupportsPreviewScaling => true;

        public virtual bool FiltersParts => false;

        public virtual bool SupportsPreviewRecoloring => true;

        public virtual bool HasCustomPreviewWarnings(PreviewRequest previewRequest, out string[] warnings)
        {
            warnings = null;
            return false;
        }

        public virtual InputPort GetPreviewInputPort()
        {
            return GetPrimaryInputPort();
        }

        public PreviewLayerDescription[] PreviewLayers()
        {
            return PreviewLayerDescription.ChangeLastLayerToSegmentation(Labeler.PreviewLayerDescriptions);
        }

        public virtual PreviewResult GetPreview(PreviewRequest previewRequest, IProgressMonitor monitor)
        {
            // No preview is produced once the operation is past the Configured state, or without
            // an adapter, a pipeline or a connected first input.
            if (Adapter == null || Adapter.State > OperationState.Configured || Pipeline == null || !InputPorts[0].IsConnected)
            {
                return null;
            }

            var bufferChannels = GetNecessaryChannels()?.ToArray();

            if (bufferChannels == null)
            {
                return null;
            }

            OperationResult operationResult = OperationResult.Ok();
            VoxelStorage inputVoxelStorage = null;
            ObjectStorage outputObjectStorage = null;
            ZoomedVoxelStorage zoomedInputVoxelStorage;
            Extent previewExtent;
            Bounds4D intersect = default;

            try
            {
                // Any exception while obtaining or validating the preview storage is reported as
                // missing channel input rather than as a failed preview.
                try
                {
                    inputVoxelStorage = StorageFactory.GetOrCreatePreviewVoxelStorage(InputPorts[0], bufferChannels, false);


                    if (AnalysisValidation.CheckInputStorage(inputVoxelStorage).IsError)
                    {
                        return PreviewResult.MissingChannelInput(this);
                    }

                    if (AnalysisValidation.CheckChannels(inputVoxelStorage, bufferChannels).IsError)
                    {
                        return PreviewResult.MissingChannelInput(this);
                    }
                }
                catch
                {
                    return PreviewResult.MissingChannelInput(this);
                }


                PreviewUtils.CreateZoomedPreviewInput(inputVoxelStorage, previewRequest, out zoomedInputVoxelStorage, out previewExtent);

                var previewResult = new PreviewResult(PreviewLayers(), previewExtent, PreviewType.ImageToObject, !previewRequest.Provide3DPreview);

                outputObjectStorage = StorageFactory.CreateObjectStorage(zoomedInputVoxelStorage, zoomedInputVoxelStorage.Extent);

                if (!previewRequest.Provide3DPreview)
                {
                    // A 2D preview only needs planes within reach of the labeler's Z kernel. For
                    // example, RadiusZ 2 and AccuracyInZ 1.5 give 3 after truncation, so cropped Z
                    // 10..10 yields min 7 and max 13. Data spanning Z 0..20 is then clamped to
                    // 7..13.
                    int radiusInZ = (int)(Labeler.ProcessingProperties(previewExtent.PixelSize, previewExtent.PixelType).Kernel.RadiusZ * previewRequest.AccuracyInZ);
                    int min = previewExtent.CroppedBounds.Z1 - radiusInZ;
                    int max = previewExtent.CroppedBounds.Z2 + radiusInZ;
                    Bounds4D bounds = VoxelStorageUtil.GetUsableDataBoundsForChannels(zoomedInputVoxelStorage, bufferChannels);
                    // If the data's Z range misses the needed window entirely, for example data at
                    // Z 15..20 against max 13, the empty preview result is returned without
                    // running the strategy.
                    if (max < bounds.Z1 || bounds.Z2 < min)
                    {
                        return previewResult;
                    }
                    bounds.Z1 = Math.Max(min, bounds.Z1);
                    bounds.Z2 = Math.Min(max, bounds.Z2);
                    zoomedInputVoxelStorage.MaxUsableBounds = bounds;
                }

                // Computation happens only where the previewable data overlaps the cropped bounds
                // and `PreviewUtils` judges that region safe. Otherwise the result is returned
                // without layers being calculated.
                if (Bounds4D.Intersects(PreviewUtils.GetBoundsToPreview(zoomedInputVoxelStorage, bufferChannels), previewExtent.CroppedBounds, out intersect) && PreviewUtils.SafeToCalculate(intersect, previewResult))
                {
                    var extent = previewExtent
                    .Clone() as Extent;

                    // The strategy works on a clone of the preview extent restricted to the
                    // intersection, so `previewExtent` itself is left unchanged.
                    extent.CroppedBounds = intersect;

                    var input = new SegmentationInput()
                    {
                        InputVoxelStorage = zoomedInputVoxelStorage,
                        InputChannels = bufferChannels,
                        OutputObjectStorage = outputObjectStorage,
                        WorkingExtent = extent,
                        CalculatePreview = true,
                        StorePreviewVoxelData = !previewRequest.Provide3DPreview,
                        PreviewResult = previewResult
                    };


                    var request = new SegmentationRequest()
                    {
                        Input = input,

                        Labeler = Labeler,
                        Creator = ObjectCreator,
                        Merger = ObjectMerger,
                        Filter = ObjectFilter,
                        Publisher = GetPreviewPublisher(previewRequest, input)
                    };

                    monitor.BeginTask("Calculating Preview", 1);

					// A non-Ok strategy result yields null. Exceptions are logged below and also
					// yield null.
					if (!Strategy.Run(request, ProcessingFlags.Preview, new SubProgressMonitor(monitor, 1)).IsOk)
                    {
                        return null;
                    }
                }

                return previewResult;
            }
            catch (Exception ex)
            {
                AnalysisCore.LoggerFactory.CreateLogger(GetType()).LogError(AnalysisEventIds.Segmentations_SegmenterPreviewFailed, ex, "Segmenter Preview failed.");
                return null;
            }
            finally
            {
                // Both storages are closed whether the preview succeeded, returned early or threw.
                inputVoxelStorage?.Close(new NullErrorHandler(), false, false, new NullProgressMonitor());
                outputObjectStorage?.Close(new NullErrorHandler(), false, false, new NullProgressMonitor());
            }
        }

        protected virtual ObjectPublisher GetPreviewPublisher(PreviewRequest request, SegmentationInput input)
        {
            // Uses the name of the first object tag of the primary output extent, or null if there
            // is no extent, no tags or no first tag.
            string primaryObjectTagName = GetPrimaryOutputPort().Extent?.ObjectTags?.FirstOrDefault()?.Name;

            return new PreviewObjectPublisher(meshing, input.OutputObjectStorage, request.ObjectBounds, input.PreviewResult, primaryObjectTagName, "Result", request.Provide3DPreview);
        }
    }
}
