/*
 * Holds the parameters for writing one image region, defines an abstract blending strategy with
 * factory and dispose helpers, and converts pixel data between two image buffers. Conversion picks
 * a routine from the pair of source and destination pixel types. ImageBufferUtil.Convert forwards
 * straight to ImageBufferConverter.Convert. Supports answers whether a pair of pixel types is one
 * of the sixteen pairs that Convert dispatches.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;

#nullable disable
namespace calnera.browser {
    /// <summary>
    /// A mutable holder with public fields only. A new instance has a null buffer, an empty
    /// rectangle and zero for every index, so callers must fill it before passing it to
    /// blendRegion.
    /// </summary>
    public class WriteRegionParams
    {
        public calnera.MediaHandler.ImageBuffer dataBuffer;
        public Rectangle region;
        public int scope;
        public int tick;
        public int plane;
        public int channel;
        public WriteRegionParams()
            : base()
        {
        }
    }
}

namespace importcore.interop {
    public abstract class BlendingTechnique
    {
        /// <summary>
        /// Implementations write the region described by params into targetScope. The two-argument
        /// overload below passes null for transformMatrix.
        /// </summary>
        public abstract void blendRegion(calnera.ImageAbstraction.IImage5D targetScope, calnera.browser.WriteRegionParams @params, double[] transformMatrix);
        /// <summary>
        /// Each call returns a new instance, which the caller owns and can later hand to Dispose.
        /// </summary>
        public static importcore.interop.BlendingTechnique CreateSimple()
        {
            return new importcore.interop.SimpleBlendingTechnique();
        }
        public static importcore.interop.BlendingTechnique CreateComplex()
        {
            return new importcore.interop.ComplexBlendingTechnique();
        }
        /// <summary>
        /// Only a technique that implements IDisposable is disposed; any other is left alone. A
        /// null technique fails the type test, so passing null does nothing.
        /// </summary>
        public static void Dispose(importcore.interop.BlendingTechnique technique)
        {
            if (technique is System.IDisposable)
                ((System.IDisposable)technique).Dispose();
        }
        public void blendRegion(calnera.ImageAbstraction.IImage5D targetScope, calnera.browser.WriteRegionParams @params)
        {
            // Calls the abstract overload with a null transform matrix, so implementations have to
            // accept null there.
            this.blendRegion(targetScope, @params, null);
        }
        public BlendingTechnique()
            : base()
        {
        }
    }
}

internal partial class ImageBufferConverter {
    /// <summary>
    /// Tests each (source, destination) pair in turn and runs the matching routine. The chain
    /// covers all sixteen combinations of the four grayscale types (8, 16 and 32 bit unsigned, and
    /// 32 bit float), including same-type copies. Any other pair matches no branch and returns
    /// without changing dest, so call Supports first when that outcome must be detected.
    /// </summary>
    public static void Convert(calnera.MediaHandler.ImageBuffer src, calnera.MediaHandler.ImageBuffer dest)
    {
        if (src.PixelType == calnera.MediaHandler.PixelType.GrayscaleUnsigned8Bit && dest.PixelType == calnera.MediaHandler.PixelType.GrayscaleUnsigned8Bit)
            ImageBufferConverter.convert_uchar_to_uchar(src, dest);
        else if (src.PixelType == calnera.MediaHandler.PixelType.GrayscaleUnsigned8Bit && dest.PixelType == calnera.MediaHandler.PixelType.GrayscaleUnsigned16Bit)
            ImageBufferConverter.convert_uchar_to_ushort(src, dest);
        else if (src.PixelType == calnera.MediaHandler.PixelType.GrayscaleUnsigned16Bit && dest.PixelType == calnera.MediaHandler.PixelType.GrayscaleUnsigned8Bit)
            ImageBufferConverter.convert_ushort_to_uchar(src, dest);
        else if (src.PixelType == calnera.MediaHandler.PixelType.GrayscaleUnsigned8Bit && dest.PixelType == calnera.MediaHandler.PixelType.GrayscaleUnsigned32Bit)
            ImageBufferConverter.convert_uchar_to_ulong(src, dest);
        else if (src.PixelType == calnera.MediaHandler.PixelType.GrayscaleUnsigned32Bit && dest.PixelType == calnera.MediaHandler.PixelType.GrayscaleUnsigned8Bit)
            ImageBufferConverter.convert_ulong_to_uchar(src, dest);
        else if (src.PixelType == calnera.MediaHandler.PixelType.GrayscaleUnsigned8Bit && dest.PixelType == calnera.MediaHandler.PixelType.GrayScaleFloat32Bit)
            ImageBufferConverter.convert_uchar_to_float(src, dest);
        else if (src.PixelType == calnera.MediaHandler.PixelType.GrayScaleFloat32Bit && dest.PixelType == calnera.MediaHandler.PixelType.GrayscaleUnsigned8Bit)
            ImageBufferConverter.convert_float_to_uchar(src, dest);
        else if (src.PixelType == calnera.MediaHandler.PixelType.GrayscaleUnsigned16Bit && dest.PixelType == calnera.MediaHandler.PixelType.GrayscaleUnsigned16Bit)
            ImageBufferConverter.convert_ushort_to_ushort(src, dest);
        else if (src.PixelType == calnera.MediaHandler.PixelType.GrayscaleUnsigned16Bit && dest.PixelType == calnera.MediaHandler.PixelType.GrayscaleUnsigned32Bit)
            ImageBufferConverter.convert_ushort_to_ulong(src, dest);
        else if (src.PixelType == calnera.MediaHandler.PixelType.GrayscaleUnsigned32Bit && dest.PixelType == calnera.MediaHandler.PixelType.GrayscaleUnsigned16Bit)
            ImageBufferConverter.convert_ulong_to_ushort(src, dest);
        else if (src.PixelType == calnera.MediaHandler.PixelType.GrayscaleUnsigned16Bit && dest.PixelType == calnera.MediaHandler.PixelType.GrayScaleFloat32Bit)
            ImageBufferConverter.convert_ushort_to_float(src, dest);
        else if (src.PixelType == calnera.MediaHandler.PixelType.GrayScaleFloat32Bit && dest.PixelType == calnera.MediaHandler.PixelType.GrayscaleUnsigned16Bit)
            ImageBufferConverter.convert_float_to_ushort(src, dest);
        else if (src.PixelType == calnera.MediaHandler.PixelType.GrayscaleUnsigned32Bit && dest.PixelType == calnera.MediaHandler.PixelType.GrayscaleUnsigned32Bit)
            ImageBufferConverter.convert_ulong_to_ulong(src, dest);
        else if (src.PixelType == calnera.MediaHandler.PixelType.GrayscaleUnsigned32Bit && dest.PixelType == calnera.MediaHandler.PixelType.GrayScaleFloat32Bit)
            ImageBufferConverter.convert_ulong_to_float(src, dest);
        else if (src.PixelType == calnera.MediaHandler.PixelType.GrayScaleFloat32Bit && dest.PixelType == calnera.MediaHandler.PixelType.GrayscaleUnsigned32Bit)
            ImageBufferConverter.convert_float_to_ulong(src, dest);
        else if (src.PixelType == calnera.MediaHandler.PixelType.GrayScaleFloat32Bit && dest.PixelType == calnera.MediaHandler.PixelType.GrayScaleFloat32Bit)
            ImageBufferConverter.convert_float_to_float(src, dest);
    }
    /// <summary>
    /// The return value crosses interop as a one-byte boolean.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool Supports(calnera.MediaHandler.PixelType from, calnera.MediaHandler.PixelType to)
    {
        // Checks source and destination on their own, so any of the four types converts to any of
        // the four, giving sixteen pairs. This matches the sixteen branches in Convert.
        bool fromSupported = from == calnera.MediaHandler.PixelType.GrayscaleUnsigned8Bit
            || from == calnera.MediaHandler.PixelType.GrayscaleUnsigned16Bit
            || from == calnera.MediaHandler.PixelType.GrayscaleUnsigned32Bit
            || from == calnera.MediaHandler.PixelType.GrayScaleFloat32Bit;
        bool toSupported = to == calnera.MediaHandler.PixelType.GrayscaleUnsigned8Bit
            || to == calnera.MediaHandler.PixelType.GrayscaleUnsigned16Bit
            || to == calnera.MediaHandler.PixelType.GrayscaleUnsigned32Bit
            || to == calnera.MediaHandler.PixelType.GrayScaleFloat32Bit;
        // For example, GrayscaleUnsigned16Bit to GrayScaleFloat32Bit returns true, while any pixel
        // type outside the four listed returns false.
        return fromSupported && toSupported;
    }
}

namespace importcore.interop {
    public partial class ImageBufferUtil
    {
        /// <summary>
        /// Passes its arguments to ImageBufferConverter.Convert unchanged, so the same pixel-type
        /// rules apply: an unsupported pair leaves target unchanged.
        /// </summary>
        public static void Convert(calnera.MediaHandler.ImageBuffer source, calnera.MediaHandler.ImageBuffer target)
        {
            ImageBufferConverter.Convert(source, target);
        }
    }
}
