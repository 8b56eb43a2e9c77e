using System;
using NativePixelType = Zenlelio.Micro.Native.Interfaces.PixelType;

namespace Zenlelio.Micro.Imaging.Utilities
{
    /// <summary>
    /// Conversions between the pixel types of the imaging library and those of the native library
    /// (LSM import, OME-TIFF reading).
    /// </summary>
    public static class ZenlelioNativeUtilities
    {
        public static PixelType ZenlelioNativePixelTypeToZenPixelType(this NativePixelType pixelType)
        {
            switch (pixelType)
            {
                case NativePixelType.Gray8: return PixelType.Gray8;
                case NativePixelType.Gray16: return PixelType.Gray16;
                case NativePixelType.Gray32Float: return PixelType.Gray32Float;
                case NativePixelType.Bgr24: return PixelType.Bgr24;
                case NativePixelType.Bgr48: return PixelType.Bgr48;
                case NativePixelType.Bgr96Float: return PixelType.Bgr96Float;
                case NativePixelType.Bgra32: return PixelType.Bgra32;
                case NativePixelType.Gray64ComplexFloat: return PixelType.Gray64ComplexFloat;
                case NativePixelType.Bgr192ComplexFloat: return PixelType.Bgr192ComplexFloat;
                default: throw new NotSupportedException("Native pixel type " + pixelType + " is not supported.");
            }
        }

        public static NativePixelType ZenPixelTypeToNativePixelType(PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.Gray8: return NativePixelType.Gray8;
                case PixelType.Gray16: return NativePixelType.Gray16;
                case PixelType.Gray32Float: return NativePixelType.Gray32Float;
                case PixelType.Bgr24: return NativePixelType.Bgr24;
                case PixelType.Bgr48: return NativePixelType.Bgr48;
                case PixelType.Bgr96Float: return NativePixelType.Bgr96Float;
                case PixelType.Bgra32: return NativePixelType.Bgra32;
                case PixelType.Gray64ComplexFloat: return NativePixelType.Gray64ComplexFloat;
                case PixelType.Bgr192ComplexFloat: return NativePixelType.Bgr192ComplexFloat;
                default: throw new NotSupportedException("Pixel type " + pixelType + " has no native counterpart.");
            }
        }
    }
}
