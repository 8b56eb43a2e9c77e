/*
 * Carries the input for one labeling call (storage, block, channels and preview options) and
 * receives its results in Labels and LabelCount.
 */
using calnera.analysis.core;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.preview;

namespace calnera.analysis.segmentation.labelers
{
    public class LabelerRequest
    {
        public VoxelStorage InputVoxelStorage;

        public Block Block;
        public ChannelIdentifierWithComponent[] Channels;

        public uint[] Labels;
        public int LabelCount;

        public object AdditionalLabelInformation;

        public bool CalculatePreview;
        public bool StorePreviewVoxelData;
        public PreviewResult PreviewResult;

        public void CreateLabelBuffer()
        {
            // One zero-initialized uint per voxel of the block; Block must be set first.
            Labels = new uint[Block.Volume];
        }
    }
}
