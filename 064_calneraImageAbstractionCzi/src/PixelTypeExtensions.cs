namespace calnera.ImageAbstraction.Czi;

using System.Linq;
using Zenlelio.Micro.Imaging;

internal static class PixelTypeExtensions
{
    /// <summary>
    /// Gets the pixel type of the given channel.
    /// We are reusing CZI's tree model which a) provides a very generic tree structure
    /// where all one can do is to pick between a generic node, a dimension, a channel,
    /// a tile or a scene and b) insists that the tile node must be parent of one or more
    /// dimension nodes. This means that the pixel type cannot be specified in one single
    /// place for all channels. Instead, it must be specified per channel. This also means
    /// that the pixel type returned from an accessor may or may not be what we want.
    /// </summary>
    /// <param name="self">The accessor to use.</param>
    /// <param name="c">The channel for which to get the pixel type.</param>
    /// <param name="usesChannelSpecificPixelType">This must be true if we are using
    /// the channel specific pixel type feature, otherwise false.</param>
    /// <returns>The pixel type to use for the channel.</returns>
    internal static PixelType GetChannelPixelType(this ImageAccessor self, int c,
        bool usesChannelSpecificPixelType)
    {
        if (!usesChannelSpecificPixelType)
        {
            // If we are not using channel specific pixel types, just return the accessor pixel type.
            return self.PixelType;
        }

        // Looks up only the sub-blocks of channel c.
        var channelBounds = new SubsetBounds { StartC = c, SizeC = 1 };
        var subBlockCollection = self.GetSubBlocks(channelBounds);

        // When the accessor has no sub-blocks for the channel, its container is queried instead.
        if (subBlockCollection.Count == 0 && self.Container is not null)
        {
            // Fall back to scene image
            subBlockCollection = self.Container.CreateAccessor(channelBounds).GetSubBlocks();
        }

        // With no sub-block at all, the accessor pixel type is used; otherwise the first sub-block
        // decides.
        return subBlockCollection.FirstOrDefault()?.PixelType ?? self.PixelType;
    }
}
