/*
 * Watershed labeler with an optional closing pass for multi-plane extents. When closing is active,
 * PrepareFrame segments the frame plane by plane with a copy of this labeler that has closing
 * turned off. It keeps objects above MinimumClosingObjectSize and reduces their published region
 * mask to their top and bottom faces, stored as ClosingRegionMask. While that mask exists, each
 * block's input buffer gets the type's maximum value written at the mask voxels before the base
 * block initialization runs. Finish and the next PrepareFrame clear the mask.
 */
using calnera.analysis.core;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.preferences;
using calnera.analysis.segmentation.creators;
using calnera.analysis.segmentation.filters;
using calnera.analysis.segmentation.mergers;
using calnera.analysis.segmentation.mergers.overlapcalculators;
using calnera.analysis.segmentation.publishers;
using calnera.analysis.segmentation.strategies;
using calnera.analysis.segmentation.utils;
using calnera.analysis.utils;
using calnera.ImageAbstraction;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using calnera.processing;
using calnera.processing.data;
using calnera.processing.settings;

namespace calnera.analysis.segmentation.labelers
{
    public class MembraneWatershedLabeler : IntensityBasedLabeler
    {
        public static double DefaultLevel = 0.24807436041781425;

        private static long MaxPreparePlaneSize = 1048576; // 512*512*2*2
        private static long MaxPrepareBlockSize = 128 * MaxPreparePlaneSize;

        /// <summary>
        /// Lower size bound for objects kept by the closing pass; the default is one unit of
        /// diameter.
        /// </summary>
        public UnitSetting MinimumClosingObjectSize { get; set; } = new UnitSetting { Type = UnitType.Diameter, Value = 1 };

        public bool ClosingActive { get; set; } = true;

        /// <summary>
        /// Built per frame in PrepareFrame; null means no closing is applied to blocks.
        /// </summary>
        public RegionMask3D ClosingRegionMask { get; set; }

        public double Threshold
        {
            get { return ((MembraneWatershedSegmentationSettings)m_settings).Threshold; }
            set
            {
                // Only a real change invalidates the cached processing properties; Level below
                // behaves the same way.
                if(Threshold != value)
                {
                    ((MembraneWatershedSegmentationSettings)m_settings).Threshold = value;
                    CleanProcessingPropertiesBuffer();
                }
            }
        }
        public double Level
        {
            get { return ((MembraneWatershedSegmentationSettings)m_settings).Level; }
            set
            {
                if (Level != value)
                {
                    ((MembraneWatershedSegmentationSettings)m_settings).Level = value;
                    CleanProcessingPropertiesBuffer();
                }
            }
        }

        public MembraneWatershedLabeler()
            : base(ImageSegmentationIdentifiers.MembraneWatershedSegmentationFilterID)
        {
            m_settings = new MembraneWatershedSegmentationSettings
            {
                MaximumDistance = 16,
                Threshold = 128,
                Level = DefaultLevel,
                Connectivity = (calnera.processing.settings.ConnectivityType)AnalysisPreferences.Get().Connectivity,
            };
        }

        public override OperationResult PrepareFrame(VoxelStorage storage, Extent extent, ChannelIdentifierWithComponent[] channels, int frame, ProcessingFlags processingFlags, IProgressMonitor monitor)
        {
            // Cleared first so a skipped or failed closing never leaves the previous frame's mask
            // in use.
            ClosingRegionMask = null;

            // A single plane has no neighbour planes, so there are no top or bottom faces to find.
            if (!ClosingActive || extent.CroppedBounds.SizeZ == 1)
            {
                // No closing required
                return OperationResult.Ok();
            }

            // The temporary object storage spans the whole storage extent and is closed in the
            // finally block whatever the outcome.
            var input = new SegmentationInput()
            {
                WorkingExtent = extent,
                InputVoxelStorage = storage,
                InputChannels = channels,
                OutputObjectStorage = StorageFactory.CreateObjectStorage(storage, storage.Extent),
                CalculatePreview = false
            };

            bool prepareForPlaneSegmentation = !(extent.CroppedBounds.SizeZ == 1);

            try
            {
                // The nested labeler has ClosingActive off, so its own PrepareFrame returns at
                // once and the closing does not recurse. It copies connectivity, level, thread
                // count and threshold from this labeler. The size filter's maximum of
                // double.MaxValue leaves only the minimum bound in effect.
                var request = new SegmentationRequest
                {
                    Input = input,
                    Labeler = new MembraneWatershedLabeler
                    {
                        ClosingActive = false,

                        Connectivity = this.Connectivity,
                        Level = this.Level,
                        MaximumNumberOfThreads = this.MaximumNumberOfThreads,
                        Threshold = this.Threshold,
                    },
                    Creator = new SegmentObjectCreator
                    {
                        AllowHoles = true
                    },
                    Merger = new ObjectMerger
                    {
                        TouchingCalculator = new NoneOverlapCalculator()
                    },
                    Filter = new SizeFilter
                    {
                        MinimumObjectSize = this.MinimumClosingObjectSize,
                        MaximumObjectSize = new UnitSetting() { Type = MinimumClosingObjectSize.Type, Value = double.MaxValue },
                    },
                    Publisher = new RegionMaskObjectPublisher()
                };

                // The frame is segmented plane-wise; a failed or canceled result is returned as
                // is, with no mask set.
                var promiseResult = new MultiThreadedStrategy
                {
                    PerformPlaneWise = prepareForPlaneSegmentation
                }.RunFrame(request, frame, ProcessingFlags.PlaneWise, monitor);

                if (!promiseResult.IsOk)
                    return promiseResult;

                // The publisher gathered the kept objects into one 3D region mask, which is
                // reduced here to its faces.
                ClosingRegionMask = ExtractBorders(((RegionMaskObjectPublisher)request.Publisher).RegionMask);
                return promiseResult;
            }
            finally
            {
                // Closing passes a null error handler and a null monitor, so problems during close
                // are not reported.
                input.OutputObjectStorage.Close(new NullErrorHandler(), false, false, new NullProgressMonitor());
            }
        }

        /// <summary>
        /// On each plane, keeps the voxels that are absent from the plane below or the plane above;
        /// each complement is taken only within the current plane's bounds. The mask's first and
        /// last planes get an empty neighbour on their outer side, so only the inner neighbour
        /// counts there. For example, a mask over planes 3 to 5 keeps on plane 3 just the voxels
        /// missing from plane 4, and a mask with a single plane yields nothing.
        /// </summary>
        protected RegionMask3D ExtractBorders(RegionMask3D mask)
        {
            var result = new RegionMask3D();

            for (int z = mask.Z1; z <= mask.Z2; ++z)
            {
                var plane = mask.GetRegionMask(z);
                if (plane.IsEmpty)
                    continue;

                var nextLower = z == mask.Z1 ? RegionMask.Empty : RegionMaskOperations.Invert(mask.GetRegionMask(z - 1), plane.Bounds);
                var nextUpper = z == mask.Z2 ? RegionMask.Empty : RegionMaskOperations.Invert(mask.GetRegionMask(z + 1), plane.Bounds);

                result.Set(RegionMaskOperations.Intersection(plane, RegionMaskOperations.Union(nextLower, nextUpper)), z);
            }

            return result;
        }

        public override void Finish(ChannelIdentifierWithComponent[] channels)
        {
            // Drops the mask so it is not reused after processing ends.
            ClosingRegionMask = null;
        }

        protected override bool RequiresBlockWiseInitialization
        {
            get
            {
                // Block-wise initialization is requested only when PrepareFrame built a closing
                // mask.
                return ClosingRegionMask != null;
            }
        }

        protected override ImageToLabelFilter BlockWiseInitialization(ProcessingBlock block)
        {
            if (ClosingRegionMask != null)
            {
                // The buffer is cast by component type, and each case passes that type's maximum
                // value to FillInBuffer for the mask voxels inside the block bounds; any other
                // component type throws.
                switch (block.Type.Info().ComponentType)
                {
                    case PixelType.UInt8:
                        RegionMaskOperations3D.FillInBuffer<byte>(ClosingRegionMask, block.Bounds.ToGeometryBounds(), block.Buffer as byte[], 0, byte.MaxValue, default);
                        break;
                    case PixelType.UInt16:
                        RegionMaskOperations3D.FillInBuffer<ushort>(ClosingRegionMask, block.Bounds.ToGeometryBounds(), block.Buffer as ushort[], 0, ushort.MaxValue, default);
                        break;
                    case PixelType.UInt32:
                        RegionMaskOperations3D.FillInBuffer<uint>(ClosingRegionMask, block.Bounds.ToGeometryBounds(), block.Buffer as uint[], 0, uint.MaxValue, default);
                        break;
                    case PixelType.Float32:
                        RegionMaskOperations3D.FillInBuffer<float>(ClosingRegionMask, block.Bounds.ToGeometryBounds(), block.Buffer as float[], 0, float.MaxValue, default);
                        break;
                    default:
                        throw (new System.Exception("Invalid pixel type"));
                }
            }

            // The base initialization runs after the mask has been written into the buffer.
            return base.BlockWiseInitialization(block);
        }

        public override double RequiredWorkAmount(Extent extent, int step = 0)
        {
            // Step 2 counts the closing pass at 5 units, but only when closing is active; step 4
            // counts labeling at 5; other steps count nothing.
            switch (step)
            {
                case 2:
                    if (!ClosingActive) return 0; return 5;
                case 4:
                    return 5;
                default:
                    return 0;
            }
        }
    }
}
