using calnera.ImageAbstraction;

namespace calnera.browser.filter
{
    /// <summary>A filter that a tiling strategy runs tile by tile, one channel at a time.</summary>
    public interface TiledFilter
    {
        /// <summary>
        /// Filters the buffers of one tile: sources and outputs hold channel channelIndex of the
        /// filter's source and output regions, all of the same size.
        /// </summary>
        void filterTile(uint channelIndex, DataBufferArray sources, DataBufferArray outputs, IProgressMonitor monitor);
    }
}
