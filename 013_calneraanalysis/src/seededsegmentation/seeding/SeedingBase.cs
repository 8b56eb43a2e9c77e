using System.Collections.Generic;
using System.Linq;
using calnera.analysis.core;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.preview;
using calnera.analysis.regiongrowing;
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

namespace calnera.analysis.seededsegmentation.seeding
{
    /// <summary>
    /// This class represents a seeding step in a region growing process.
    /// <para>It consists of a labeler for creating readily labeled (seed) objects and optionally several filters
    /// to help with said objects. Results can be populated to different parties, depending on the usage.</para>
    /// </summary>
    public abstract class SeedingBase : ISeeding
    {
        /// <summary>
        /// Strategy for the seeding
        /// </summary>
        public Strategy Strategy { get; set; }
        /// <summary>
        /// Labeler performing the initial labeling using region growing.
        /// </summary>
        public Labeler Labeler { get; set; }
        /// <summary>
        /// Creator used for areas grown in the <see cref="Labeler"/> step.
        /// </summary>
        public ObjectCreator ObjectCreator { get; set; }
        /// <summary>
        /// Merger for merging individual segments after label generation has finished.
        /// </summary>
        public ObjectMerger ObjectMerger { get; set; }
        /// <summary>
        /// Filter for objects in the publish stage, after they are all created.
        /// </summary>
        public ObjectFilter ObjectFilter { get; set; }
        /// <summary>
        /// Publisher for seed masks.
        /// </summary>
        public ObjectPublisher ObjectPublisher { get; set; }
        
        /// <summary>
        /// Maximum allowed of parallel workers for region growing. Can be limited lower by system resources. 
        /// </summary>
        public int MaximumNumberOfThreads { get; set; }

        /// <summary>
        /// Id of the method.
        /// </summary>
        public string Id { get; protected set; }
        
        protected InputPort m_input;

        /// <summary>
        /// The scoped object masks known/created/filtered as seeds so far.
        /// <para>This value is reset on each new Run.</para>
        /// <para>Ordered by tag.</para>
        /// </summary>
        public IEnumerable<RegionMask3D> Results { get; protected set; } = null;
        
        /// <summary>
        /// The list of object masks that were filtered out.
        /// <para>This value is reset on each new Run.</para>
        /// <para>Ordered by tag.</para>
        /// </summary>
        public IEnumerable<RegionMask3D> FilteredResults { get; protected set; } = null;

        /// <summary>
        /// Overlap in z required by the kernel of the <see cref="Labeler"/>.
        /// </summary>
        /// <param name="pixelSize">Pixel size of the input.</param>
        /// <param name="pixelType">Pixel type of the input.</param>
        public double GetOverlapInZ(PixelSize pixelSize, PixelType pixelType)
        {
            return Labeler.ProcessingProperties(pixelSize, pixelType).Kernel.RadiusZ;
        }

        /// <inheritdoc />
        public virtual PreviewLayerDescription[] PreviewLayers => Labeler.PreviewLayerDescriptions;
        
        /// <summary>
        /// Sets up a full default pipeline. Derived classes replace only the parts they need, such
        /// as the labeler and filters.
        /// </summary>
        protected SeedingBase(InputPort input)
        {
            m_input = input;

            Strategy = new Strategy();
            
            // Seeds are created with holes allowed, whatever the region growing AllowHoles setting
            // is.
            ObjectCreator = new SegmentObjectCreator { AllowHoles = true };

            ObjectMerger = new ObjectMerger();

            ObjectFilter = new BorderFilter();

            ObjectPublisher = new RegionMaskListObjectPublisher();       
            
            SplitMajoritySizeIntersectionBasedOverlapCalculator calculator = new SplitMajoritySizeIntersectionBasedOverlapCalculator();

            ObjectMerger.PlaneWiseStrategy = new PlaneWiseMergingStrategy();
            ObjectMerger.TouchingCalculator = calculator;
            
            // An infinite percentage limit means the object size never restricts the overlap
            // calculation.
            calculator.MaximumObjectSize = new UnitSetting { Type = UnitType.Area, Value = double.PositiveInfinity };
        }

        /// <inheritdoc/>
        public virtual double RequiredWorkAmount(Extent extent, int step = 0)
        {
            // Default share of work; seeding that skips labeling reports less.
            return 0.2;
        }

        /// <summary>
        /// Generate seeds based on the input storage of <paramref name="input"/>.
        /// </summary>
        /// <param name="input">Input for seeding processing.</param>
        /// <param name="monitor">Monitor.</param>
        /// <returns>Canceled <see cref="OperationResult"/> if the operation was aborted, Ok otherwise.</returns>
        public virtual OperationResult Run(RegionGrowingInput input, IProgressMonitor monitor)
        {
            // the seeding should always process every channel that is given, independent of the actual region growing channels
            input.InputChannels = m_input.Channels.Select(chId => new ChannelIdentifierWithComponent(input.InputVoxelStorage.Extent.Channels.First(ch => ch.Id == chId.Id), chId.Component)).ToArray(); 
            
            RegionGrowingRequest request = new RegionGrowingRequest
            {
                Input = input,
                Labeler = Labeler,
                Creator = ObjectCreator,
                Merger = ObjectMerger,
                Filter = ObjectFilter,
                Publisher = ObjectPublisher,
            };
            
            // Intermediate preview layers are only produced when a preview is being calculated.
            OperationResult result = Strategy.Run(request, (input.CalculatePreview) ? ProcessingFlags.Preview : ProcessingFlags.None, monitor);

            // part of the region mask seeds were filtered, store these as well
            if (ObjectPublisher is RegionMasksObjectPublisher publisher)
            {
                Results = publisher.RegionMasks;
                FilteredResults = publisher.FilteredRegionMasks;
                
                // The publisher is cleared after its masks are taken, so the next run starts empty
                // while the seeding keeps this run's results.
                publisher.Clear();
            }

            return result;
        }
        
        /// <summary>
        /// Release all resources held by this seeding.
        /// </summary>
        public void Clear()
        {
            Results = null;
            FilteredResults = null;
        }
    }
}
