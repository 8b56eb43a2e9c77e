/*
 * Turns a pixel type into a short display label and offers bit tests on OpenMode flag values;
 * every member is a static helper with no shared state.
 */
using System;
using calnera.ImageAbstraction;

namespace imagecore.interop
{
    public sealed class PixelTypeConverter
    {
        /// <summary>
        /// Convert Pixel Type to string to be displayed
        /// </summary>
        public static string ToString(PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.UnsignedInt8: return "8 bit";
                case PixelType.UnsignedInt16: return "16 bit";
                case PixelType.UnsignedInt32: return "32 bit";
                case PixelType.Float32: return "32 bit float";
                default:
                    // Any value not listed, such as Invalid, gets this fallback label instead of
                    // an exception.
                    return "Unknown pixeltype";
            }
        }
    }


    public sealed class Enums
    {
        public static bool HasAll(OpenMode value, OpenMode flags)
        {
            // True only when every bit of flags is set in value; with flags equal to zero it is
            // always true.
            return (value & flags) == flags;
        }

        public static bool HasAny(OpenMode value, OpenMode flags)
        {
            // With flags equal to zero this is always false, while HasNone is always true.
            return (value & flags) != 0;
        }

        public static bool HasNone(OpenMode value, OpenMode flags)
        {
            return (value & flags) == 0;
        }
    }
}
