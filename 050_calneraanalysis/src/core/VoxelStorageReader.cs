/*
 * Renders one plane of a voxel storage into packed 4-byte BGRA pixels in a caller's buffer, either
 * at native resolution or through a zoomed read. Both public readers pick the element type from
 * the storage's pixel type and pass a per-channel read delegate to one shared routine. That
 * routine converts each channel to BGRA with its channel settings and merges the channels by
 * keeping the larger byte.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using calnera.analysis.runner;
using calnera.ImageAbstraction;
using calnera.processing.rgb;

namespace calnera.analysis.core;

internal static class VoxelStorageReader
{
    public static void ReadBGRA(this VoxelStorage voxelStorage, Rectangle region, Array buffer, int index, int t, int z,
        ChannelIdentifier[] channels)
    {
        // Each channel read fills an array of this many elements, so in the zoomed read it is
        // region, not scaledBounds, that sets the output size.
        var pixelsPerChannel = region.Width * region.Height;
        // Only the four listed pixel types are handled; any other type leaves buffer unchanged.
        switch (voxelStorage.GetPixelType())
        {
            case PixelType.UInt8:
                InternReadBGRA<byte>(voxelStorage, buffer, index, channels, pixelsPerChannel, (data, channel) => voxelStorage.ReadChannel(region, data, 0, t, z, channel, BorderHandlingMode.Zero, null));
                break;
            case PixelType.UInt16:
                InternReadBGRA<ushort>(voxelStorage, buffer, index, channels, pixelsPerChannel, (data, channel) => voxelStorage.ReadChannel(region, data, 0, t, z, channel, BorderHandlingMode.Zero, null));
                break;
            case PixelType.UInt32:
                InternReadBGRA<uint>(voxelStorage, buffer, index, channels, pixelsPerChannel, (data, channel) => voxelStorage.ReadChannel(region, data, 0, t, z, channel, BorderHandlingMode.Zero, null));
                break;
            case PixelType.Float:
                InternReadBGRA<float>(voxelStorage, buffer, index, channels, pixelsPerChannel, (data, channel) => voxelStorage.ReadChannel(region, data, 0, t, z, channel, BorderHandlingMode.Zero, null));
                break;
        }
    }

    public static void ReadZoomedBGRA(this VoxelStorage voxelStorage, Rectangle scaledBounds, Rectangle region, Array buffer, int index, int t, int z,
        ChannelIdentifier[] channels)
    {
        var pixelsPerChannel = region.Width * region.Height;
        switch (voxelStorage.GetPixelType())
        {
            case PixelType.UInt8:
                InternReadBGRA<byte>(voxelStorage, buffer, index, channels, pixelsPerChannel, (data, channel) => voxelStorage.ReadZoomedChannel(scaledBounds, region, data, 0, t, z, channel, BorderHandlingMode.Zero, null));
                break;
            case PixelType.UInt16:
                InternReadBGRA<ushort>(voxelStorage, buffer, index, channels, pixelsPerChannel, (data, channel) => voxelStorage.ReadZoomedChannel(scaledBounds, region, data, 0, t, z, channel, BorderHandlingMode.Zero, null));
                break;
            case PixelType.UInt32:
                InternReadBGRA<uint>(voxelStorage, buffer, index, channels, pixelsPerChannel, (data, channel) => voxelStorage.ReadZoomedChannel(scaledBounds, region, data, 0, t, z, channel, BorderHandlingMode.Zero, null));
                break;
            case PixelType.Float:
                InternReadBGRA<float>(voxelStorage, buffer, index, channels, pixelsPerChannel, (data, channel) => voxelStorage.ReadZoomedChannel(scaledBounds, region, data, 0, t, z, channel, BorderHandlingMode.Zero, null));
                break;
        }
    }

    /// <summary>
    /// channels must hold at least one entry, because the first one is read unconditionally to seed
    /// the result. The data array is reused for every channel read.
    /// </summary>
    private static void InternReadBGRA<TPixel>(VoxelStorage voxelStorage, Array buffer, int index, ChannelIdentifier[] channels, int pixelCount, Action<Array, ChannelIdentifier> readIntensity) where TPixel : unmanaged
    {
        var channelSettings = channels.Select(voxelStorage.GetChannelSettings).ToArray();

        var data = new TPixel[pixelCount];
        var bgraBuffer = new byte[pixelCount * 4];
        readIntensity(data, channels[0]);
        RgbChannelSettings.Apply(channelSettings[0], data, bgraBuffer);

        if (channels.Length > 1)
        {
            var tmpBgraBuffer = new byte[pixelCount * 4];
            for (int i = 1; i < channels.Length; i++)
            {
                readIntensity(data, channels[i]);
                RgbChannelSettings.Apply(channelSettings[i], data, tmpBgraBuffer);

                // Per-byte maximum across channels, alpha included: if the first channel gives a
                // blue byte of 30 and a later one 200, the pixel keeps 200.
                Parallel.For(0, tmpBgraBuffer.Length, idx =>
                {
                    if (bgraBuffer[idx] < tmpBgraBuffer[idx])
                    {
                        bgraBuffer[idx] = tmpBgraBuffer[idx];
                    }
                });
            }
        }

        // BlockCopy takes byte offsets, so an index counted in 4-byte elements is turned into
        // bytes, e.g. index 10 becomes offset 40; for a byte array the index is used as a byte
        // offset.
        if (buffer is uint[] or int[])
        {
            index *= 4;
        }

        // Copies pixelCount * 4 bytes, so buffer must have that much room after the offset.
        Buffer.BlockCopy(bgraBuffer, 0, buffer, index, bgraBuffer.Length);
    }
}
