using calnera.ImageAbstraction;
using calnera.processing.execution;

namespace calnera.processing
{
    /// <summary>
    /// Lifecycle: DetermineProperties, Initialize before any block, and Finish afterwards to
    /// release resources.
    /// </summary>
    public interface ProcessingObject
    {
        /// <summary>
        /// Determines the properties of this filter with input PixelSize and PixelType.
        /// Properties can differ if the processing is rewired.
        /// I.e. If a 3D capable chain can also process multiple timepoints.
        /// Aggregation filters like histogram may also return more properties.
        /// </summary>
        /// <param name="size">Pixel size of the input block</param>
        /// <param name="type">Pixel type of the input block</param>
        /// <returns></returns>
        ProcessingProperties DetermineProperties(PixelSize size, PixelType type);

        /// <summary>
        /// Initializes the filter for the processing. Should be called before processing blocks.
        /// Can be used to initialize the filter with the pixel type and size of the input block.
        /// </summary>
        /// <param name="size">Pixel size of the input blocks</param>
        /// <param name="type">Pixel type of the input blocks</param>
        void Initialize(PixelSize size, PixelType type);

        /// <summary>
        /// Finishes the filter, cleaning the resources.
        /// </summary>
        void Finish();
    }
}
