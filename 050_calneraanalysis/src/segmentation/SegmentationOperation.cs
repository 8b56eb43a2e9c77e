/*
 * Holds the data a segmentation run is given. One type carries the input channels, voxel storage,
 * target object storage, working extent and preview options. Another pairs that input with the
 * labeler, creator, merger, filter and publisher stages, and a third holds four intensity bounds.
 */
using calnera.analysis.core;
using calnera.analysis.segmentation.creators;
using calnera.analysis.segmentation.filters;
using calnera.analysis.segmentation.labelers;
using calnera.analysis.segmentation.mergers;
using calnera.analysis.segmentation.publishers;
using calnera.ImageAbstraction;
using calnera.processing;
using calnera.processing.data;
using calnera.processing.execution;
using System.Linq;

namespace calnera.analysis.segmentation
{
    /// <summary>
    /// Plain holder for four bounds; no ordering between them is enforced.
    /// </summary>
    public class IntensityDataRange
    {
        public double TypeMinimum { get; set; }
        public double DataMinimum { get; set; }
        public double DataMaximum { get; set; }
        public double TypeMaximum { get; set; }
    }

    public class SegmentationInput
    {
        /// <summary>
        /// First entry of InputChannels, or null when the array is null or empty.
        /// </summary>
        public ChannelIdentifierWithComponent InputChannel => InputChannels?.FirstOrDefault();
        public ChannelIdentifierWithComponent[] InputChannels = null;
        public VoxelStorage InputVoxelStorage = null;
        public ObjectStorage OutputObjectStorage = null;

        public Extent WorkingExtent { get; set; }

        // Preview parameters
        public bool CalculatePreview = false;
        public bool StorePreviewVoxelData = false;
        public preview.PreviewRequest PreviewRequest;
        public preview.PreviewResult PreviewResult = null;
    }

    public class SegmentationRequest
    {
        public SegmentationInput Input = null;

        public Labeler Labeler = null;
        public ObjectCreator Creator = null;
        public ObjectMerger Merger = null;
        public ObjectFilter Filter = null;
        public ObjectPublisher Publisher = null;

        /// <summary>
        /// Processing properties come from the labeler alone, for the extent's pixel size and type,
        /// so Labeler must be set before this is called.
        /// </summary>
        public ProcessingProperties ProcessingProperties(Extent extent) => this.Labeler.ProcessingProperties(extent.PixelSize, extent.PixelType);
    }
}
