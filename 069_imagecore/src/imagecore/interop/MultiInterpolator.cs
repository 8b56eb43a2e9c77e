/*
 * Resizes an interleaved image buffer of any supported pixel type through the native interpolator.
 * ResizeImage validates the request: both buffers non-null and of one runtime type, a valid pixel
 * type, and lengths equal to width times height times component count. It then picks the element
 * type from PixelType and calls ResizeInternal<T>. That method pins both arrays and wraps them
 * with their sizes in native buffer descriptors. It passes these, with the interpolation method
 * and the four borders, to the native resize, whose return code goes to NativeMethods.Check.
 */
using System;
using System.Runtime.InteropServices;
using calnera.ImageAbstraction;

namespace imagecore.interop
{
    /// <summary>
    /// Utility class to resize an image.
    /// </summary>
    /// <remarks>
    /// This class works for all pixel types that are defined via <see cref="calnera.ImageAbstraction.PixelType"/>.
    /// In contrast, the <see cref="Interpolator"/> class only works for <see cref="ImageFile"/>.
    /// </remarks>
    public static class MultiInterpolator
    {
        /// <summary>
        /// Resize an image.
        /// </summary>
        /// <param name="resizeRequest">
        /// The task and all its associated buffers and parameters.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="resizeRequest"/> has a null-reference due to <see cref="ResizeRequest.SourceData"/> or <see cref="ResizeRequest.TargetData"/>.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// In case <paramref name="resizeRequest"/> exhibits inconsistencies.
        /// </exception>
        public static void ResizeImage(ResizeRequest resizeRequest)
        {
            ArgumentNullException.ThrowIfNull(resizeRequest.SourceData, nameof(resizeRequest.SourceData));
            ArgumentNullException.ThrowIfNull(resizeRequest.TargetData, nameof(resizeRequest.TargetData));

            // Comparing runtime types makes both arrays share one element type, since
            // ResizeInternal casts both to the same T[].
            if (resizeRequest.TargetData.GetType() != resizeRequest.SourceData.GetType())
            {
                throw new ArgumentException(string.Concat("resizeRequest.TargetData and resizeRequest.SourceData must be of the same type."));
            }

            if (resizeRequest.PixelType == PixelType.Invalid)
            {
                throw new ArgumentException(string.Concat("resizeRequest.PixelType is " + PixelType.Invalid + " which is not allowed."));
            }

            // Example: a 4 x 3 source with 3 interleaved components must hold exactly 36 elements;
            // the product is computed in int.
            int sourceLength = resizeRequest.SourceSize.Width * resizeRequest.SourceSize.Height * resizeRequest.InterleavedComponentCount;
            if (resizeRequest.SourceData.Length != sourceLength)
                throw new ArgumentException($"According to source size, the length of {nameof(resizeRequest.SourceData)} should be {sourceLength} but is actually{resizeRequest.SourceData.Length}.");

            int targetLength = resizeRequest.TargetSize.Width * resizeRequest.TargetSize.Height * resizeRequest.InterleavedComponentCount;
            if (resizeRequest.TargetData.Length != targetLength)
                throw new ArgumentException($"According to target size, the length of {nameof(resizeRequest.TargetData)} should be {targetLength} but is actually {resizeRequest.TargetData.Length}.");

            // PixelType selects T, so the arrays must really have the matching element type, for
            // example ushort[] for UnsignedInt16; otherwise the T[] cast in ResizeInternal throws
            // InvalidCastException.
            switch (resizeRequest.PixelType)
            {
                case PixelType.UnsignedInt8:
                    ResizeInternal<Byte>(resizeRequest);
                    break;

                case PixelType.UnsignedInt16:
                    ResizeInternal<UInt16>(resizeRequest);
                    break;

                case PixelType.UnsignedInt32:
                    ResizeInternal<UInt32>(resizeRequest);
                    break;

                case PixelType.Float32:
                    ResizeInternal<float>(resizeRequest);
                    break;

                default:
                    // Reached for any PixelType without a matching element type; Invalid is
                    // already rejected above.
                    throw new ArgumentOutOfRangeException(nameof(resizeRequest.PixelType), resizeRequest.PixelType, null);
            }
        }

        private static unsafe void ResizeInternal<T>(ResizeRequest request)
            where T : unmanaged
        {
            // fixed pins each array for the duration of the native call, so the garbage collector
            // cannot move it while native code reads the source and writes the target.
            fixed (T* sourcePtr = (T[])request.SourceData)
            {
                fixed (T* targetPtr = (T[])request.TargetData)
                {
                    NativeMethods.aic_buffer_t sourceBuffer = new()
                    {
                        width = request.SourceSize.Width,
                        height = request.SourceSize.Height,
                        interleavedComponentCount = request.InterleavedComponentCount,
                        buffer = sourcePtr
                    };
                    NativeMethods.aic_buffer_t targetBuffer = new()
                    {
                        width = request.TargetSize.Width,
                        height = request.TargetSize.Height,
                        interleavedComponentCount = request.InterleavedComponentCount,
                        buffer = targetPtr
                    };
                    // Pixel type and interpolation method are passed as their integer enum values;
                    // the borders go through unchanged.
                    NativeMethods.Check(NativeMethods.MultiInterpolator_Resize(ref sourceBuffer, ref targetBuffer, (int)request.PixelType, (int)request.InterpolationMethod, request.LeftBorder, request.TopBorder, request.RightBorder, request.BottomBorder));
                }
            }
        }

        /// <summary>
        /// Gives bytes per pixel as element size times component count, e.g. UnsignedInt16 with 3
        /// components gives 6; other pixel types throw ArgumentOutOfRangeException.
        /// </summary>
        private static int GetBytesPerPixel(ResizeRequest request)
        {
            int bytesPerPixel;
            switch (request.PixelType)
            {
                case PixelType.UnsignedInt8:
                    bytesPerPixel = request.InterleavedComponentCount;
                    break;
                case PixelType.UnsignedInt16:
                    bytesPerPixel = 2 * request.InterleavedComponentCount;
                    break;
                case PixelType.UnsignedInt32:
                    bytesPerPixel = 4 * request.InterleavedComponentCount;
                    break;
                case PixelType.Float32:
                    bytesPerPixel = 4 * request.InterleavedComponentCount;
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(request.PixelType), request.PixelType, null);
            }

            return bytesPerPixel;
        }
    }
}
