/*
 * Maps each PixelType to its storage and component facts (bytes per pixel, component count, bits
 * and data type per component, value range) and converts between PixelType and WPF PixelFormat.
 * Overloads that take bitsPerPixel or componentBitCount let a stored bit depth below the storage
 * width drive the bit counts and GetMaxValue. For every type named in these switches, bytes per
 * pixel × 8 equals component bits × component count. Unlisted values fall to default branches,
 * which give one byte, one component, 8 bits and a 0..255 range; GetPixelTypeFromPixelFormat
 * throws instead.
 */
using System;
using System.Windows.Media;

namespace Zenlelio.Micro.Imaging
{
    /// <summary>
    /// Provides various helper methods for a PixelType.
    /// </summary>
    public static class PixelHelper
    {
        /// <summary>
        /// Storage size: complex types hold two floats per channel, so Gray64ComplexFloat is 8 and
        /// Bgr192ComplexFloat is 3 × 2 × 4 = 24; Bgra32 counts its alpha byte.
        /// </summary>
        public static int GetBytesPerPixel(this PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.Gray8:
                    return 1;
                case PixelType.Gray16:
                    return 2;
                case PixelType.Gray32Float:
                    return 4;
                case PixelType.Bgr24:
                    return 3;
                case PixelType.Bgr48:
                    return 6;
                case PixelType.Bgr96Float:
                    return 12;
                case PixelType.Bgra32:
                    return 4;
                case PixelType.Gray64ComplexFloat:
                    return 8;
                case PixelType.Bgr192ComplexFloat:
                    return 24;
                default:
                    return 1;
            }
        }

        /// <summary>
        /// Lower bound of a component value: 0 for integer types, and float.MinValue, the most
        /// negative float, for float and complex types. Unlike GetMaxValue(PixelType), it is not an
        /// extension method.
        /// </summary>
        public static double GetMinValue(PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.Gray8:
                    return 0.0;
                case PixelType.Gray16:
                    return 0.0;
                case PixelType.Gray32Float:
                    return float.MinValue;
                case PixelType.Bgr24:
                    return 0.0;
                case PixelType.Bgr48:
                    return 0.0;
                case PixelType.Bgr96Float:
                    return float.MinValue;
                case PixelType.Bgra32:
                    return 0.0;
                case PixelType.Gray64ComplexFloat:
                    return float.MinValue;
                case PixelType.Bgr192ComplexFloat:
                    return float.MinValue;
                default:
                    return 0.0;
            }
        }

        /// <summary>
        /// Bound from the storage type alone; the two-argument overload narrows it for integer
        /// types stored with fewer bits.
        /// </summary>
        public static double GetMaxValue(this PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.Gray8:
                    return byte.MaxValue;
                case PixelType.Gray16:
                    return ushort.MaxValue;
                case PixelType.Gray32Float:
                    return float.MaxValue;
                case PixelType.Bgr24:
                    return byte.MaxValue;
                case PixelType.Bgr48:
                    return ushort.MaxValue;
                case PixelType.Bgr96Float:
                    return float.MaxValue;
                case PixelType.Bgra32:
                    return byte.MaxValue;
                case PixelType.Gray64ComplexFloat:
                    return float.MaxValue;
                case PixelType.Bgr192ComplexFloat:
                    return float.MaxValue;
                default:
                    return byte.MaxValue;
            }
        }

        /// <summary>
        /// When bitsPerPixel is positive and the type is not float, the maximum follows from the
        /// bits per component instead of the storage type. For example, a 12-bit Gray16 image
        /// gives (1 &lt;&lt; 12) - 1 = 4095 rather than 65535.
        /// </summary>
        public static double GetMaxValue(PixelType pixelType, int bitsPerPixel)
        {
            if (bitsPerPixel > 0 && !GetIsFloat(pixelType))
            {
                // bitsPerPixel is split across components with truncation: Bgr48 with 40 bits
                // gives 40 / 3 = 13 and a maximum of 8191.
                int componentBitCount = GetComponentBitCount(pixelType, bitsPerPixel);
                // The shift is done in int, so this is only meaningful for component widths below
                // 31 bits. Float types, whose 32 bits per component would overflow the shift,
                // take the storage maximum below instead.
                double result = (1 << componentBitCount) - 1;
                return result;
            }

            // Reached when bitsPerPixel is 0 or negative, or when the type is a float type.
            var answer = GetMaxValue(pixelType);
            return answer;
        }

        public static int GetBitsPerPixel(PixelType pixelType)
        {
            // Storage width only: Bgr24 gives 24 and an unlisted type gives 8.
            return GetBytesPerPixel(pixelType) * 8;
        }

        public static int GetBitsPerPixel(PixelType pixelType, int componentBitCount)
        {
            // A positive componentBitCount overrides storage: Bgr48 with 12 bits per component
            // gives 36, which GetComponentBitCount(Bgr48, 36) turns back into 12.
            if (componentBitCount > 0)
                return componentBitCount * GetComponentCount(pixelType);

            return GetBitsPerPixel(pixelType);
        }

        /// <summary>
        /// Rgb48 maps to Bgr48, and Pbgra32 and Bgra32 both map to Bgra32; any other format, Bgr32
        /// included, throws NotSupportedException naming it. Every format that
        /// GetRequiredConversionFormat returns is accepted here.
        /// </summary>
        public static PixelType GetPixelTypeFromPixelFormat(PixelFormat pixelFormat)
        {
            if (pixelFormat == PixelFormats.Gray8)
                return PixelType.Gray8;
            if (pixelFormat == PixelFormats.Indexed8)
                return PixelType.Gray8;  //by convention: indexed-color images are greyscale (the palette is applied in the windows renderer only!)
            if (pixelFormat == PixelFormats.Gray16)
                return PixelType.Gray16;
            if (pixelFormat == PixelFormats.Bgr24)
                return PixelType.Bgr24;
            if (pixelFormat == PixelFormats.Rgb48)
                return PixelType.Bgr48;
            if (pixelFormat == PixelFormats.Gray32Float)
                return PixelType.Gray32Float;
            if (pixelFormat == PixelFormats.Pbgra32)
                return PixelType.Bgra32;
            if (pixelFormat == PixelFormats.Bgra32)
                return PixelType.Bgra32;
            throw new NotSupportedException("Convert " + pixelFormat.ToString());
        }

        /// <summary>
        /// Formats with a PixelType of their own come back unchanged; Indexed8 and Bgr32 become
        /// Bgr24, BlackWhite becomes Gray8, Pbgra32 becomes Bgra32, and any other format becomes
        /// Bgr24. Indexed8 turns into colour here, while GetPixelTypeFromPixelFormat reads it as
        /// Gray8.
        /// </summary>
        public static PixelFormat GetRequiredConversionFormat(PixelFormat pixelFormat)
        {
            if (pixelFormat == PixelFormats.Gray8)
                return pixelFormat;
            if (pixelFormat == PixelFormats.Gray16)
                return pixelFormat;
            if (pixelFormat == PixelFormats.Bgr24)
                return pixelFormat;
            if (pixelFormat == PixelFormats.Rgb48)
                return pixelFormat;
            if (pixelFormat == PixelFormats.Gray32Float)
                return pixelFormat;
            if (pixelFormat == PixelFormats.Indexed8)
                return PixelFormats.Bgr24;
            if (pixelFormat == PixelFormats.Bgr32)
                return PixelFormats.Bgr24;
            if (pixelFormat == PixelFormats.BlackWhite)
                return PixelFormats.Gray8;
            if (pixelFormat == PixelFormats.Bgra32)
                return PixelFormats.Bgra32;
            if (pixelFormat == PixelFormats.Pbgra32)
                return PixelFormats.Bgra32;
            return PixelFormats.Bgr24;
        }

        /// <summary>
        /// Bgr96Float, both complex types and unlisted types have no format of their own and come
        /// back as Gray8, so a round trip through GetPixelTypeFromPixelFormat yields Gray8 for
        /// them.
        /// </summary>
        public static PixelFormat GetPixelFormatFromPixelType(PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.Gray32Float:
                    return PixelFormats.Gray32Float;
                case PixelType.Gray16:
                    return PixelFormats.Gray16;
                case PixelType.Bgr24:
                    return PixelFormats.Bgr24;
                case PixelType.Bgr48:
                    return PixelFormats.Rgb48;
                case PixelType.Bgra32:
                    return PixelFormats.Bgra32;
                case PixelType.Gray64ComplexFloat:
                case PixelType.Bgr192ComplexFloat:
                case PixelType.Bgr96Float:
                case PixelType.Gray8:
                default:
                    return PixelFormats.Gray8;
            }
        }

        /// <summary>
        /// True for the BGR family, including its float, alpha and complex members; every gray
        /// type, complex gray included, gives false.
        /// </summary>
        public static bool GetIsColor(this PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.Bgr24:
                case PixelType.Bgr48:
                case PixelType.Bgr96Float:
                case PixelType.Bgra32:
                case PixelType.Bgr192ComplexFloat:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Float and complex types; together with GetIsInteger this splits the nine types listed in
        /// these switches, and an unlisted type is neither.
        /// </summary>
        public static bool GetIsFloat(PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.Gray32Float:
                case PixelType.Bgr96Float:
                case PixelType.Gray64ComplexFloat:
                case PixelType.Bgr192ComplexFloat:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Exactly the 8-bit and 16-bit component types, matching the byte and ushort cases of
        /// GetComponentDataType.
        /// </summary>
        public static bool GetIsInteger(PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.Gray8:
                case PixelType.Gray16:
                case PixelType.Bgr24:
                case PixelType.Bgr48:
                case PixelType.Bgra32:
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsScalar(PixelType pixelType)
        {
            // Only the single-component real gray types; Gray64ComplexFloat has two components and
            // is not scalar.
            switch (pixelType)
            {
                case PixelType.Gray8:
                case PixelType.Gray16:
                case PixelType.Gray32Float:
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsComplex(PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.Gray64ComplexFloat:
                case PixelType.Bgr192ComplexFloat:
                    return true;
                default:
                    return false;
            }
        }

        public static int GetComponentCount(this PixelType pixelType)
        {
            // Complex types count real and imaginary parts separately and Bgra32 counts alpha,
            // giving 2, 6 and 4.
            switch (pixelType)
            {
                case PixelType.Gray8:
                case PixelType.Gray16:
                case PixelType.Gray32Float:
                    return 1;
                case PixelType.Bgr24:
                case PixelType.Bgr48:
                case PixelType.Bgr96Float:
                    return 3;
                case PixelType.Bgra32:
                    return 4;
                case PixelType.Gray64ComplexFloat:
                    return 2;
                case PixelType.Bgr192ComplexFloat:
                    return 6;
                default:
                    return 1;
            }
        }

        public static PixelType GetComponentPixelType(PixelType pixelType)
        {
            // Type of a single channel: colour types give the gray type of the same width, and
            // complex types give Gray32Float for each part.
            switch (pixelType)
            {
                case PixelType.Gray8:
                case PixelType.Gray16:
                case PixelType.Gray32Float:
                    return pixelType;
                case PixelType.Bgr24:
                    return PixelType.Gray8;
                case PixelType.Bgr48:
                    return PixelType.Gray16;
                case PixelType.Bgr96Float:
                    return PixelType.Gray32Float;
                case PixelType.Bgra32:
                    return PixelType.Gray8;
                case PixelType.Gray64ComplexFloat:
                    return PixelType.Gray32Float;
                case PixelType.Bgr192ComplexFloat:
                    return PixelType.Gray32Float;
                default:
                    return pixelType;
            }
        }

        public static int GetComponentValueCount(PixelType pixelType)
        {
            // Integer types give 2^8 or 2^16 levels; float and complex types also report 65536,
            // and unlisted types 256.
            switch (pixelType)
            {
                case PixelType.Gray8:
                case PixelType.Bgr24:
                case PixelType.Bgra32:
                    return 256;
                case PixelType.Gray16:
                case PixelType.Bgr48:
                    return 65536;
                case PixelType.Gray32Float:
                case PixelType.Bgr96Float:
                case PixelType.Gray64ComplexFloat:
                case PixelType.Bgr192ComplexFloat:
                    return 65536;
                default:
                    return 256;
            }
        }

        public static int GetComponentBitCount(this PixelType pixelType)
        {
            // Times GetComponentCount this equals GetBitsPerPixel for each listed type, e.g.
            // Bgr192ComplexFloat 32 × 6 = 192.
            switch (pixelType)
            {
                case PixelType.Gray8:
                case PixelType.Bgr24:
                case PixelType.Bgra32:
                    return 8;
                case PixelType.Gray16:
                case PixelType.Bgr48:
                    return 16;
                case PixelType.Gray32Float:
                case PixelType.Bgr96Float:
                case PixelType.Gray64ComplexFloat:
                case PixelType.Bgr192ComplexFloat:
                    return 32;
                default:
                    return 8;
            }
        }

        public static int GetComponentBitCount(PixelType pixelType, int bitsPerPixel)
        {
            if (bitsPerPixel > 0)
            {
                // Integer division: Bgr24 with 16 bits per pixel gives 16 / 3 = 5.
                return bitsPerPixel / GetComponentCount(pixelType);
            }
            return GetComponentBitCount(pixelType);
        }

        public static PixelType GetColorPixelType(PixelType pixelType)
        {
            // Each gray type maps to the colour type with the same component type; colour types,
            // Bgra32 included, and unlisted types are returned as given.
            switch (pixelType)
            {
                case PixelType.Gray8:
                    return PixelType.Bgr24;
                case PixelType.Gray16:
                    return PixelType.Bgr48;
                case PixelType.Gray32Float:
                    return PixelType.Bgr96Float;
                case PixelType.Gray64ComplexFloat:
                    return PixelType.Bgr192ComplexFloat;
                default:
                    return pixelType;
            }
        }

        public static string GetComponentDataTypeName(PixelType pixelType)
        {
            // Names agree case by case with the Type that GetComponentDataType returns.
            switch (pixelType)
            {
                case PixelType.Gray8:
                case PixelType.Bgr24:
                case PixelType.Bgra32:
                    return "byte";
                case PixelType.Gray16:
                case PixelType.Bgr48:
                    return "ushort";
                case PixelType.Gray32Float:
                case PixelType.Bgr96Float:
                case PixelType.Gray64ComplexFloat:
                case PixelType.Bgr192ComplexFloat:
                    return "float";
                default:
                    return "byte";
            }
        }

        public static System.Type GetComponentDataType(PixelType pixelType)
        {
            // Complex parts are stored as float, so both complex types give float, as
            // GetComponentPixelType's Gray32Float does.
            switch (pixelType)
            {
                case PixelType.Gray8:
                case PixelType.Bgr24:
                case PixelType.Bgra32:
                    return typeof(Byte);
                case PixelType.Gray16:
                case PixelType.Bgr48:
                    return typeof(UInt16);
                case PixelType.Gray32Float:
                case PixelType.Bgr96Float:
                case PixelType.Gray64ComplexFloat:
                case PixelType.Bgr192ComplexFloat:
                    return typeof(float);
                default:
                    return typeof(Byte);
            }
        }
    }
}
