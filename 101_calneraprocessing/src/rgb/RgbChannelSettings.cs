/*
 * Runs native RGB channel settings over a source pixel array and writes into a target array. The
 * source element type selects a pixel type code, the target must hold at least four bytes per
 * source element, and both arrays are pinned while the native call runs in HSL mode with a factor
 * of 1.0. A nonzero native result throws.
 */
#nullable disable
using System;
using System.Runtime.InteropServices;//Marshal
using calnera.ImageAbstraction;

namespace calnera.processing.rgb;

public static class RgbChannelSettings
{
    public static unsafe void Apply<TSource, TTarget>(ChannelSettings channelSettings, TSource[] srcBuffer, TTarget[] destBuffer)
        where TSource : unmanaged
        where TTarget : unmanaged
    {
        int pixelType;

        // Maps the source element type to the pixel type code the native call expects: byte 0,
        // ushort 1, uint 2, float 3; any other type throws before anything is pinned.
        switch (Type.GetTypeCode(typeof(TSource)))
        {
            case TypeCode.Byte:
                pixelType = 0;
                break;
            case TypeCode.UInt16:
                pixelType = 1;
                break;
            case TypeCode.UInt32:
                pixelType = 2;
                break;
            case TypeCode.Single:
                pixelType = 3;
                break;
            default:
                throw new ArgumentException("invalid source type", nameof(srcBuffer));
        }

        // Compares target size in bytes with four bytes per source element. Example: 100 byte
        // pixels need 400 bytes, so a uint target needs at least 100 elements and a byte target at
        // least 400.
        if (Marshal.SizeOf(typeof(TTarget)) * destBuffer.Length < srcBuffer.Length * 4)
        {
            throw new ArgumentException("Buffer is too small", nameof(destBuffer));
        }

        // UseChannelSettings hands the lambda a native form of channelSettings, and its return
        // value is compared with 0 to detect failure.
        if (NativeMethods.UseChannelSettings(channelSettings, native =>
        {
            // fixed pins both arrays so the garbage collector cannot move them while native code
            // uses the pointers; the pointers must not be kept beyond this block.
            fixed (void* sourcePtr = srcBuffer)
            fixed (void* targetPtr = destBuffer)
            {
                return NativeMethods.ChannelSettings_Apply(
                   ref native,
                   sourcePtr, pixelType, srcBuffer.Length,
                   targetPtr, RgbMode.Hsl, 1.0f);
            }
        }) != 0)
        {
            // Raised for any nonzero native result, with no detail about the cause.
            throw new Exception("ChannelSettings_Apply failed.");
        }
    }
}
