/*
 * Reads pixel values and channel labels under a point in a preview, for a set of analysis input
 * channels. Each public read first maps the point through the preview adapter to image
 * coordinates. A missing location or a null context gives null, false or an empty string rather
 * than an exception. Each input channel is matched to a channel index in the scope image; an
 * unmatched channel gets -1, which the range check in the private GetChannelData turns into null
 * and the array overload then drops. TryGetRGBData uses the same matching but reads one composed
 * colour for all matched channels at once.
 */
#region Using Directives

using calnera.analysis.core;
using static calnera.analysis.core.Compatibility;
using calnera.ImageAbstraction;
using calnera.browser;
using calnera.browser.preview;

using System;
using System.Drawing;
using System.Linq;

using IImage5D = calnera.ImageAbstraction.IImage5D;

#endregion

namespace calnera.analysis.ui.utils
{
    public class ChannelDataReader
    {
        /// <summary>
        /// Resolves an input channel to a channel index of the scope image held by the context's
        /// stack view model, matching against that model's document. A null context gives a null
        /// document and scope to the matcher, and no match gives -1.
        /// </summary>
        private static int GetCorrespondingScopeChannel(Operation operation, ViewerContext context, InputId channel)
        {
            Document document = context?.getStackViewModel()?.getDocument();
            IImage5D scopeImage = context?.getStackViewModel()?.getScope();
            ImageSetChannel imageSetChannel = FindMatchingChannel(operation, document, scopeImage, channelId: channel);
            return imageSetChannel == null ? -1 : imageSetChannel.Channel;
        }

        /// <summary>
        /// PixelType here is a type parameter, not the image's pixel type enum, so the caller must
        /// pick the element type that matches the image, as the switch in GetChannelData does.
        /// </summary>
        private static PixelType ReadChannelValue<PixelType>(ImageDataCoordinates location, int channel)
        {
            PixelType[] arr = new PixelType[1];
            // Reads a 1x1 rectangle at the rounded X, Y and Z, at time T, with nearest-neighbour
            // sampling so neighbouring pixels are not blended in. Math.Round rounds halves to
            // even: X 10.6 reads column 11, but X 10.5 reads column 10.
            PixelAccessor.Get2D(location.Image, null).ReadArray(location.Image.Bounds.Bounds2D, new Rectangle((int)Math.Round((double)location.X), (int)Math.Round((double)location.Y), 1, 1), arr, location.T, (int)Math.Round((double)location.Z), channel, Interpolation.NearestNeighbor);
            return arr[0];
        }

        public static string GetChannelName(Operation operation, ViewerContext context, InputId channel)
        {
            if (context == null || channel == null)
            {
                return string.Empty;
            }

            int scopeChannelIndex = GetCorrespondingScopeChannel(operation, context, channel);
            return ChannelLabelProvider.GetLabel(context.getStackViewModel().getScope(), scopeChannelIndex);
        }

        private static ChannelData GetChannelData(ImageDataCoordinates location, InputId channel, int channelIndex)
        {
            IImage5D scope = location.Image;
            // The index must lie in 0..SizeC-1, so the -1 for an unmatched channel fails here and
            // gives null.
            if (scope != null && channelIndex >= 0 && channelIndex < scope.Bounds.SizeC)
            {
                ChannelData channelValue = new ChannelData() { Channel = channel, ChannelName = ChannelLabelProvider.GetLabel(location.Image, channelIndex), PixelType = scope.PixelType };
                switch (scope.PixelType)
                {
                    // Integer types report their full representable range as Min and Max, e.g.
                    // 0..255 for UInt8, whatever the image's channel settings say.
                    case ImageAbstraction.PixelType.UInt8:
                        channelValue.Min = 0.0;
                        channelValue.Value = ReadChannelValue<byte>(location, channelIndex);
                        channelValue.Max = 255.0;
                        break;
                    case ImageAbstraction.PixelType.UInt16:
                        channelValue.Min = 0.0;
                        channelValue.Value = ReadChannelValue<ushort>(location, channelIndex);
                        channelValue.Max = 65535.0;
                        break;
                    case ImageAbstraction.PixelType.UInt32:
                        channelValue.Min = 0.0;
                        channelValue.Value = ReadChannelValue<uint>(location, channelIndex);
                        channelValue.Max = 4294967295.0;
                        break;
                    // Float has no fixed range, so Min and Max come from the channel's settings
                    // instead.
                    case ImageAbstraction.PixelType.Float32:
                        channelValue.Min = scope.GetChannelSettings(channelIndex).RangeMin;
                        channelValue.Value = ReadChannelValue<float>(location, channelIndex);
                        channelValue.Max = scope.GetChannelSettings(channelIndex).RangeMax;
                        break;
                    // Any other pixel type gives null, so that channel is dropped from the array
                    // result.
                    default:
                        return null;
                }

                return channelValue;
            }
            return null;
        }

        public static ChannelData[] GetChannelData(Operation operation, ViewerContext context, IPreviewAdapter adapter, Point point, InputId[] channels)
        {
            if (context == null || channels == null)
            {
                return null;
            }

            ImageDataCoordinates? location = adapter.GetImageDataLocation(point.X, point.Y);

            if (location == null)
            {
                return null;
            }

            // Null results are filtered out, so the array can be shorter than channels and
            // positions need not line up: channels A and B with B unmatched give only A's data. If
            // nothing matches, the result is an empty array, not null.
            return channels.Select(ch => GetChannelData(location.Value, ch, GetCorrespondingScopeChannel(operation, context, ch))).Where(chData => chData != null).ToArray();
        }

        public static ChannelData GetChannelData(Operation operation, ViewerContext context, IPreviewAdapter adapter, Point point, InputId channel)
        {
            // Null and empty results from the array overload both become null, so a caller cannot
            // tell a missing location from an unmatched channel.
            ChannelData[] data = GetChannelData(operation, context, adapter, point, new[] { channel });
                                     
            if (data == null || data.Length == 0)
            {
                return null;
            }

            return data[0];
        }


        public static bool TryGetRGBData(Operation operation, ViewerContext context, IPreviewAdapter adapter, Point point, ChannelIdentifier[] inputChannels, out int red, out int green, out int blue)
        {
            // All three outputs stay -1 whenever false is returned.
            red = green = blue = -1;
            if (context == null)
            {
                return false;
            }

            ImageDataCoordinates? locationNullable = adapter.GetImageDataLocation(point.X, point.Y);

            if (locationNullable == null)
            {
                return false;
            }
            ImageDataCoordinates location = locationNullable.Value;
            IImage5D scope = location.Image;
            var intBounds = scope.Bounds.Bounds2D;
            var intPoint = new Rectangle((int)Math.Round((double)location.X), (int)Math.Round((double)location.Y), 1, 1);

            // Inputs with no matching scope channel are dropped; the remaining indices select
            // which channels go into the colour.
            int[] channels = inputChannels.Select(ch => FindMatchingChannel(operation, context.getDocument(), scope, channelId: ch)).Where(ch => ch != null).Select(ch => ch.Channel).ToArray();

            // The buffer has four bytes, though only the first three are read below.
            byte[] rgb = new byte[4];

            PixelAccessor.GetRGB(scope).ReadRGB(intBounds, intPoint, new Span<byte>(rgb), location.T, (int)location.Z, calnera.ImageAbstraction.RgbMode.Xyz, Interpolation.NearestNeighbor, 1f, channels);

            // The buffer holds blue at index 0 and red at index 2, so the order is reversed when
            // it is copied out.
            red = rgb[2];
            green = rgb[1];
            blue = rgb[0];

            return true;
        }
    }
}
