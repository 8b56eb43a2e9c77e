/*
 * Base class for operations driven by a single ImageToImageFilter. It turns the Filter chosen by a
 * subclass into ImageToImageProcessor instances, both for full runs and for previews. Both kinds
 * of processor share the same Filter object, and channels are assigned afterwards through
 * UpdateProcessor.
 */
using calnera.analysis.core;
using calnera.analysis.imageProcessing.operations;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.imageToImage.processing;
using calnera.analysis.preview;
using calnera.analysis.utils;

namespace calnera.analysis.imageToImage.operations
{
    /// <summary>
    /// Represents a standard image operation which supports processing on calnera Vision4D voxel storage
    /// </summary>
    public abstract class ImageToImageOperation : ImageOperation<ImageToImageFilter>
    {
        #region Properties

        /// <summary>
        /// Reads the current Filter on every access, so the answer changes when a subclass swaps
        /// filters.
        /// </summary>
        public override bool CanPerformIn3D => Filter.CanPerformIn3D;
       
        #endregion

        #region Constructors

        public ImageToImageOperation(OperationDescriptor descriptor) : base(descriptor)
        {
        }       
        #endregion

        #region Processing functions    

        protected override IProcessor CreateImageProcessor(VoxelStorage inputStorage, VoxelStorage outputStorage)
        {
            return new ImageToImageProcessor
            {
                Filter = Filter,
                InputStorage = inputStorage,
                OutputStorage = outputStorage
            };
        }

        /// <summary>
        /// Preview processors receive no output storage; instead they get the PreviewResult, with
        /// CalculatePreview set.
        /// </summary>
        protected override IProcessor CreatePreviewImageProcessor(VoxelStorage inputStorage, PreviewResult previewResult)
        {
            return new ImageToImageProcessor
            {
                Filter = Filter,
                InputStorage = inputStorage,
                CalculatePreview = true,
                PreviewResult = previewResult
            };
        }

        /// <summary>
        /// Expects a processor built by one of the two factory methods above, since it casts to
        /// ImageToImageProcessor.
        /// </summary>
        protected override void UpdateProcessor(IProcessor processor, ChannelIdentifier inputChannel,
            ChannelIdentifier outputChannel)
        {
            (processor as ImageToImageProcessor).InputChannel = inputChannel;
            (processor as ImageToImageProcessor).OutputChannel = outputChannel;
        }

        #endregion
        
    }
}
