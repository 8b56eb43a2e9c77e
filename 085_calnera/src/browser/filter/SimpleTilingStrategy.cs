using System;
using System.Collections.Generic;
using System.Linq;
using calnera.ImageAbstraction;
using calnera.browser.filter;
using System.Drawing;

namespace calnera.browser.filter
{
    public partial class SimpleTilingStrategy : calnera.browser.filter.TilingStrategy
    {
        /// <summary>
        /// Tiles default to 1024x1024 pixels when the parameterless constructor is used.
        /// </summary>
        protected uint m_tileWidth = 1024;
        protected uint m_tileHeight = 1024;

        protected int m_numTiles = 0;

        public SimpleTilingStrategy()
        {
        }

        /// <summary>
        /// constructor with tile dimensions
        /// </summary>
        /// <param name="tileWidth">width of the tile in pixel</param>
        /// <param name="tileHeight">height of the tile in pixel</param>
        public SimpleTilingStrategy(uint tileWidth, uint tileHeight)
        {
            m_tileWidth = tileWidth;
            m_tileHeight = tileHeight;
        }

        /// <summary>
        /// gets the width of the tile in pixel
        /// </summary>
        /// <returns></returns>
        public uint getTileWidth()
        {
            return m_tileWidth;
        }

        /// <summary>
        /// sets the width of the tile in pixel
        /// </summary>
        /// <param name="tileWidth"></param>
        public void setTileWidth(uint tileWidth)
        {
            m_tileWidth = tileWidth;
        }

        /// <summary>
        /// gets the height of the tile in pixel
        /// </summary>
        /// <returns></returns>
        public uint getTileHeight()
        {
            return m_tileHeight;
        }

        /// <summary>
        /// sets the height of the tile in pixel
        /// </summary>
        /// <param name="tileHeight"></param>
        public void setTileHeight(uint tileHeight)
        {
            m_tileHeight = tileHeight;
        }

        /// <summary>
        /// Filters one tile channel by channel; every source and output must expose the same
        /// channel list as the first region.
        /// </summary>
        protected virtual void processRegion(TiledFilter filter, List<FilterRegion> sources, List<FilterRegion> outputs, Rectangle subRegion , calnera.ImageAbstraction.IProgressMonitor monitor)
        {
            DataBufferArray sourceBuffers = new DataBufferArray(sources.Count);
            DataBufferArray outputBuffers = new DataBufferArray(outputs.Count);

            int numChannels;
            // With no sources the channel count comes from the first output, so at least one
            // region must be present.
            if (sources.Count > 0)
                numChannels = sources[0].Channels.Count;
            else
                numChannels = outputs[0].Channels.Count;

            // Iterate through channels
            float progressStep = 1.0f / (float)numChannels;
            for (int channelIndex = 0; channelIndex < numChannels; channelIndex++)
            {
                // Cancelling stops before the next channel; channels already written stay written.
                if (monitor.IsCanceled)
                    break;

                calnera.ImageAbstraction.SubProgressMonitor subMonitor = new calnera.ImageAbstraction.SubProgressMonitor(monitor, progressStep);
                readDataBuffer(sources, sourceBuffers, subRegion, channelIndex);
                createOutputBuffer(outputs, outputBuffers, subRegion, channelIndex);

                filter.filterTile((uint)channelIndex, sourceBuffers, outputBuffers, subMonitor);

                // A tile cancelled during filtering is not written back.
                if (!monitor.IsCanceled)
                    writeOutputBuffer(outputs, outputBuffers, subRegion, channelIndex);

                // Buffers are released every pass, so each channel reads into fresh buffers.
                disposeBuffer(sourceBuffers);
                disposeBuffer(outputBuffers);

                subMonitor.Done();
            }

            // Update the modified region
            foreach (FilterRegion outputSource in outputs)
            {
                // region on source image that was changed (in output image coordinates)
                Rectangle region = subRegion;
                Point point = outputSource.Location;
                // subRegion is relative to the region, so it is shifted by the region's Location
                // into image coordinates.
                region.Offset( point );
                outputSource.Source.RegionModified(region, outputSource.Frame, outputSource.Plane);
            }

            // the output buffer containes only pointers to image buffers. 
            // Dispose only the buffer array.
            if (sourceBuffers is IDisposable)
                (sourceBuffers as IDisposable).Dispose();
            if (outputBuffers is IDisposable)
                (outputBuffers as IDisposable).Dispose();

        }

        /// <summary>
        /// copies the outputBuffer with channelIndex to the output channel
        /// </summary>
        /// <param name="outputRegions"></param>
        /// <param name="outputBuffers"></param>
        /// <param name="subRegion"></param>
        /// <param name="channelIndex"></param>
        protected unsafe void writeOutputBuffer(List<FilterRegion> outputRegions, DataBufferArray outputBuffers , Rectangle subRegion, int channelIndex)
        {
            // count is the larger of the two lengths, so both lists must be the same size or
            // indexing throws.
            int count = Math.Max(outputRegions.Count, outputBuffers.Length);
            for (int i = 0; i < count; i++)
            {
                FilterRegion region = outputRegions[i];
                DataBuffer* buffer = outputBuffers[i];
                Rectangle rectRegion = subRegion;
                Point point = region.Location;
                rectRegion.Offset( point );
                // channelIndex picks a position in the region's channel list, which is mapped to
                // the image channel number.
                uint channel = (uint)region.Channels[channelIndex];

                FilterUtil.writeBuffer(region, rectRegion, channel, (DataBufferPtr)buffer);
            }
        }
    }
}
