using System;
using System.Linq;
using Zenlelio.Micro.Imaging;

namespace Zenlelio.Micro.Imaging.Codecs
{
    /// <summary>
    /// Pixel type mapper for tiling overlay format
    /// </summary>
    public class ZiplPixelTypeMapper
    {
        public enum ZiPixelType
        {
            Any = 0x00,
            ByteBGR = 0x01,
            _ByteBGRA = 0x02,
            Byte = 0x03,
            Word = 0x04,
            Long = 0x05,
            Float = 0x06,
            Double = 0x07,
            WordBGR = 0x08,
            _LongBGR = 0x09,
            FloatBGR = 0x0A,
            Complex = 0x0B,
            ComplexBGR = 0x0C
        }

        /// <summary>
        /// Any code not listed, including Any, Byte and Long, falls back to Gray8. Double and
        /// Complex both map to the same pixel type.
        /// </summary>
        public static PixelType GetPixelType(Int32 imagePixelTypeInt32)
        {
            switch (imagePixelTypeInt32)
            {
                case (Int32)ZiPixelType.ByteBGR: return PixelType.Bgr24;
                case (Int32)ZiPixelType._ByteBGRA: return PixelType.Bgra32;
                case (Int32)ZiPixelType.Word: return PixelType.Gray16; // but could also be TX2 ???
                case (Int32)ZiPixelType.Float: return PixelType.Gray32Float;
                case (Int32)ZiPixelType.Double: return PixelType.Gray64ComplexFloat;
                case (Int32)ZiPixelType.WordBGR: return PixelType.Bgr48;
                case (Int32)ZiPixelType.FloatBGR: return PixelType.Bgr96Float;
                case (Int32)ZiPixelType.Complex: return PixelType.Gray64ComplexFloat;
                case (Int32)ZiPixelType.ComplexBGR: return PixelType.Bgr192ComplexFloat;
                default:
                    return PixelType.Gray8;
            }
        }

        /// <summary>
        /// Reverse mapping to tiling overlay format
        /// This function returns a given enum type value (from enum ZiPixelType)
        /// How can we find out from PixelType "Bitmap" which of the byte/word/float formats is meant???
        /// </summary>
        public static ZiPixelType GetZIPixelType(PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.Bgr24: return ZiPixelType.ByteBGR;
                case PixelType.Gray16: return ZiPixelType.Word;
                case PixelType.Bgr48: return ZiPixelType.WordBGR;
                case PixelType.Gray32Float: return ZiPixelType.Float;
                case PixelType.Bgr96Float: return ZiPixelType.FloatBGR;
                case PixelType.Gray64ComplexFloat: return ZiPixelType.Double;
                case PixelType.Bgr192ComplexFloat: return ZiPixelType.ComplexBGR;
                default:
                    return ZiPixelType.Byte;
            }
        }
    }
}
