/*
 * Grows seed regions into full objects with a seeded watershed labeler, driven through the
 * strategy, creator, merger, filter and publisher pipeline that the constructor wires up. Run
 * first maps the port's channels onto the voxel storage, then PrepareRegionGrowing decides the
 * seeds. With MaskSeeds on, it runs one thresholded pass to get a mask and clips each seed to that
 * mask; otherwise the seeds pass through unchanged. The chosen seeds are stored on Labeler.Seeds,
 * the main strategy run consumes them, and the results are copied from the publisher.
 * Labeler.Seeds and MaskSeeds are shared, mutated state that Run resets on its normal exits.
 */
using System.Collections.Generic;
using System.Linq;
using calnera.analysis.core;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.preview;
using calnera.analysis.seededsegmentation.labelers;
using calnera.analysis.segmentation;
using calnera.analysis.segmentation.creators;
using calnera.analysis.segmentation.filters;
using calnera.analysis.segmentation.labelers;
using calnera.analysis.segmentation.mergers;
using calnera.analysis.segmentation.mergers.overlapcalculators;
using calnera.analysis.segmentation.mergers.strategies;
using calnera.analysis.segmentation.publishers;
using calnera.analysis.segmentation.strategies;
using calnera.analysis.utils;
using calnera.ImageAbstraction;
using calnera.objectstore.regionmask;
using calnera.processing;

namespace calnera.analysis.seededsegmentation.regiongrowing
{
    class WatershedBasedRegionGrowing : IRegionGrowing
    {
        private RGSettings m_settings;
        protected InputPort m_input;

        public Strategy Strategy { get; set; }
        public SeededIntensityBasedLabeler Labeler { get; set; }
        public ObjectCreator ObjectCreator { get; set; }
        public ObjectMerger ObjectMerger { get; set; }
        public ObjectFilter ObjectFilter { get; set; }
        public ObjectPublisher ObjectPublisher { get; set; }

        public IEnumerable<RegionMask3D> Results { get; protected set; }
        public IEnumerable<RegionMask3D> FilteredResults { get; protected set; }

        public string Id { get; protected set; }

        public double GetOverlapInZ(PixelSize pixelSize, PixelType pixelType)
        {
            // The Z overlap equals the Z radius of the labeler's kernel for this pixel size and
            // type.
            return Labeler.ProcessingProperties(pixelSize, pixelType).Kernel.RadiusZ;
        }

        public virtual PreviewLayerDescription[] PreviewLayers
        {
            get
            {
                return Labeler.PreviewLayerDescriptions;
            }
        }

        public int MaximumNumberOfThreads { get; set; }

        public WatershedBasedRegionGrowing(InputPort input, RGSettings settings)
        {
            m_settings = settings;
            m_input = input;
            Strategy = new calnera.analysis.segmentation.strategies.Strategy();
            ObjectCreator = new SegmentObjectCreator() {AllowHoles = true};
            ObjectMerger = new ObjectMerger();
            ObjectFilter = new ObjectFilter();
            ObjectPublisher = new RegionMaskListObjectPublisher();

            var overlapCalculator = new SplitMajoritySizeIntersectionBasedOverlapCalculator();
            ObjectMerger.PlaneWiseStrategy = new PlaneWiseMergingStrategy();
            ObjectMerger.TouchingCalculator = overlapCalculator;
            // An infinite area limit means no object is too large for the overlap calculation.
            overlapCalculator.MaximumObjectSize = new UnitSetting(){Type = UnitType.Area, Value = double.PositiveInfinity};

            // The membrane variant forces MaskSeeds off and leaves Threshold and
            // LowContrastBorders at the labeler's defaults; the other variant copies all five
            // settings.
            if (settings.RGMethod == RegionGrowingType.MembraneBasedWatershed)
            {
                 Labeler = new SeededWatershedBasedLabeler(SeededImageSegmentationIdentifiers.SeededMembraneWatershedSegmentationFilterID)
                 {
                     Connectivity = settings.Connectivity,
                     MaskSeeds = false,
                     MaximumDistance = settings.MaximumDistance,
                 };
            }
            else
            {
                Labeler = new SeededWatershedBasedLabeler(SeededImageSegmentationIdentifiers.SeededWatershedSegmentationFilterID)
                {
                    Connectivity = settings.Connectivity,
                    LowContrastBorders = settings.LowContrastBorders,
                    MaskSeeds = settings.MaskSeeds,
                    MaximumDistance = settings.MaximumDistance,
                    Threshold = settings.Threshold
                };
            }

            Strategy.PerformPlaneWise = settings.PerformPlaneWise;
        }

        public virtual double RequiredWorkAmount(Extent extent, int step = 0)
        {
            // This is a fixed estimate, independent of extent and step.
            return 0.75f;
        }

        public virtual OperationResult Run(SegmentationInput input, IEnumerable<RegionMask3D> seedingResult, IProgressMonitor monitor)
        {
            // The ten units are split: one goes to seed preparation and nine to the strategy run.
            monitor.BeginTask(10.0);
            
            // Each port channel is matched by Id to a channel of the storage extent and keeps its
            // component; First throws if no channel matches.
            input.InputChannels =
                m_input.Channels.Select(
                    chId =>
                        new ChannelIdentifierWithComponent(
                            input.InputVoxelStorage.Extent.Channels.First(ch => ch.Id == chId.Id), chId.Component)).ToArray();

            var watershedLabeler = Labeler as SeededWatershedBasedLabeler;
            // The value is saved because PrepareRegionGrowing switches MaskSeeds off; it is
            // written back on the failure path and after the main run.
            var maskSeeds = watershedLabeler.MaskSeeds;
            OperationResult res = PrepareRegionGrowing(input, seedingResult, new SubProgressMonitor(monitor, 1.0));
            if (!res.IsOk)
            {
                watershedLabeler.MaskSeeds = maskSeeds;
                return res;
            }
 
            SegmentationRequest request = new SegmentationRequest()
            {
                Input = input,
                Labeler = Labeler,
                Creator = ObjectCreator,
                Merger = ObjectMerger,
                Filter = ObjectFilter,
                Publisher = ObjectPublisher,
            };

            // Only the preview flag can be set here, unlike the preparation pass, which adds
            // PlaneWise when plane-wise processing is configured.
            var flags = input.CalculatePreview ? ProcessingFlags.Preview : 0;
            
            res = Strategy.Run(request, flags, new SubProgressMonitor(monitor, 9.0));

            var publisher = ObjectPublisher as RegionMasksObjectPublisher;
            // Results are updated only when the publisher is a RegionMasksObjectPublisher;
            // otherwise they keep whatever earlier value they had.
            if (publisher != null)
            {
                Results = publisher.RegionMasks;
                FilteredResults = publisher.FilteredRegionMasks;

                publisher.Clear();
            }
            //release Seeds:
            Labeler.Seeds = null;
            // Restores the caller's MaskSeeds value so the next Run performs the masking pass
            // again.
            watershedLabeler.MaskSeeds = maskSeeds;
            
            return res;
        }

        protected OperationResult PrepareRegionGrowing(SegmentationInput input, IEnumerable<RegionMask3D> seedingResult, IProgressMonitor monitor)
        {
            // Without masking, these materialized seeds go to the labeler unchanged.
            var finalSeeds = seedingResult.ToList();

            var segmentationLabeler = Labeler as SeededWatershedBasedLabeler;

            if (segmentationLabeler.MaskSeeds)
            {
                // The extra pass reuses the storage, extent and channels but builds its own
                // creator, merger, filter and publisher, so it does not feed the main pipeline's
                // objects.
                var secondInput = new SegmentationInput()
                {
                    InputVoxelStorage = input.InputVoxelStorage, 
                    OutputObjectStorage = input.OutputObjectStorage, 
                    WorkingExtent = input.WorkingExtent,
                    InputChannels = input.InputChannels
                };

                var request = new SegmentationRequest()
                {
                    Input = secondInput,
                    Labeler = Labeler,
                    Creator = new SegmentObjectCreator() {AllowHoles = true},
                    Merger = new ObjectMerger(),
                    Filter = new ObjectFilter(),
                    Publisher = new RegionMaskObjectPublisher()
                };

                //I only want to use the thresholded segmentation result for region growing to do not need to compute it twice.
                //Therefore same input as in RG will be used here 
                Labeler.Seeds = null;
                RegionMask3D mask;
                // The finally clears MaskSeeds whether the pass succeeds, returns a failure or
                // throws; on failure Run then restores the saved value.
                try
                {
                    var strategy = new calnera.analysis.segmentation.strategies.Strategy { PerformPlaneWise = m_settings.PerformPlaneWise };
                    var flags = ProcessingFlags.None;
                    if (m_settings.PerformPlaneWise) flags |= ProcessingFlags.PlaneWise;
                    // Only the frame at CroppedBounds.T1 is processed, and PlaneWise is added to
                    // the flags when plane-wise processing is configured.
                    var res = strategy.RunFrame(request, input.WorkingExtent.CroppedBounds.T1, flags, monitor);
                    if (!res.IsOk)
                    {
                        return res;
                    }
                }
                finally
                {
                    segmentationLabeler.MaskSeeds = false;
                }
                // This is the single mask produced by the thresholded pass, read from its
                // RegionMaskObjectPublisher.
                mask = (request.Publisher as RegionMaskObjectPublisher).RegionMask;

                //pre-calculate the seeded thresholded region, so the seeding does NOT take part of the processing time:
                //we can now apply mask to the original seeding result. If we do not get any connected components in result region, then the whole region may be deleted
                finalSeeds = new List<RegionMask3D>();
                foreach (var seed in seedingResult)
                {
                    // Cancellation is checked once per seed; returning here leaves Labeler.Seeds
                    // null.
                    if (monitor.IsCanceled)
                    {
                        return OperationResult.Canceled();
                    }
                    var masked = ApplyMask(seed, mask, monitor);
                    if (!masked.IsEmpty)
                    {
                        finalSeeds.Add(masked);
                    }
                }
            }

            Labeler.Seeds = finalSeeds;
            return OperationResult.Ok();
        }

        public void Clear()
        {
            // Only the result references are dropped; the labeler and pipeline settings stay as
            // they are.
            Results = null;
            FilteredResults = null;
        }
        
        /// <summary>
        /// Keeps only the largest connected part of the seed inside the mask, with ties going to
        /// the first part found because the comparison is strict: parts of 40, 120 and 120 voxels
        /// keep the first 120-voxel part. No overlap at all yields an empty mask.
        /// </summary>
        private RegionMask3D ApplyMask(RegionMask3D regionMask, RegionMask3D mask, IProgressMonitor monitor)
        {
            var res = RegionMaskOperations3D.ExtractConnectedComponents(RegionMaskOperations3D.Intersection(regionMask, mask), true, monitor.Token);

            if (res.Length == 0) return new RegionMask3D();

            long cnt = 0;
            var newMask = new RegionMask3D();
            foreach (var result in res)
            {
                var vc = result.GetVoxelCount();
                if (vc>cnt)
                {
                    newMask = result;
                    cnt = vc;
                }
            }
            return newMask;
        }
    }
}
