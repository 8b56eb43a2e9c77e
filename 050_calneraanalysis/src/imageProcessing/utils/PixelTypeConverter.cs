/*
 * Supplies converters from pixel values to double for byte, ushort, uint and float pixels.
 * GetConverter compares its type argument with each supported type, creates the matching converter
 * and casts it to the requested interface. Any other type throws.
 */
using System;
using calnera.processing;

namespace calnera.analysis.imageProcessing.utils
{
    /// <summary>
    /// Each converter only widens implicitly, and all four source types fit in a double without
    /// loss.
    /// </summary>
    internal class UInt8PixelTypeConverter : IPixelTypeConverter<byte>
    {
        public double ToDouble(byte value)
        {
            return value;
        }
    }

    internal class UInt16PixelTypeConverter : IPixelTypeConverter<ushort>
    {
        public double ToDouble(ushort value)
        {
            return value;
        }
    }

    internal class UInt32PixelTypeConverter : IPixelTypeConverter<uint>
    {
        public double ToDouble(uint value)
        {
            return value;
        }
    }

    internal class FloatPixelTypeConverter : IPixelTypeConverter<float>
    {
        public double ToDouble(float value)
        {
            return value;
        }
    }

    public static class PixelTypeConverter
    {
        /// <summary>
        /// Each call creates a new converter instance.
        /// </summary>
        public static IPixelTypeConverter<PixelType> GetConverter<PixelType>()
        {
            var pt = typeof(PixelType);

            if (pt == typeof(byte))
            {
                return (IPixelTypeConverter<PixelType>)new UInt8PixelTypeConverter();
            }
            else if (pt == typeof(ushort))
            {
                return (IPixelTypeConverter<PixelType>)new UInt16PixelTypeConverter();
            }
            else if (pt == typeof(uint))
            {
                return (IPixelTypeConverter<PixelType>)new UInt32PixelTypeConverter();
            }
            else if (pt == typeof(float))
            {
                return (IPixelTypeConverter<PixelType>)new FloatPixelTypeConverter();
            }

            // Types such as int, sbyte or double reach this point and throw instead of returning
            // null.
            throw new Exception("Invalid pixel type");
        }
    }
}
