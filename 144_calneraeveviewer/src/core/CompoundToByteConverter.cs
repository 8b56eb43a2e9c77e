/*
 * Reduces one buffer of compound pixels to one gray byte per pixel. The runtime element type of
 * the source array picks the branch. Each branch writes target[i] for every source index, so
 * target needs at least source.Length entries. A source of none of the six handled types leaves
 * target untouched.
 */
using calnera.ImageAbstraction;
using System;

namespace calnera.eveviewer.core
{
    class CompoundToByteConverter
    {
        internal static void ToUInt8(ICompoundPixelTypeInformation info, Array source, Byte[] target)
        {
            var gray64FlarePixels = source as Gray64ComplexFloatPixel[];
            if (gray64FlarePixels != null)
            {
                for (int i = 0; i < gray64FlarePixels.Length; i++)
                {
                    // AverageGrayValue is scaled by 255 before rounding and clamping, so 0.5
                    // becomes 127.5 and then 128.
                    target[i] = ClampToByte(gray64FlarePixels[i].AverageGrayValue * 255);
                }
                return;
            }

            var bGR24Pixels = source as BGR24Pixel[];
            if (bGR24Pixels != null)
            {
                for (int i = 0; i < bGR24Pixels.Length; i++)
                {
                    target[i] = (Byte)(bGR24Pixels[i].AverageGrayValue);
                }
                return;
            }

            var bGR48Pixels = source as BGR48Pixel[];
            if (bGR48Pixels != null)
            {
                for (int i = 0; i < bGR48Pixels.Length; i++)
                {
                    var pixel = bGR48Pixels[i];
                    // The shift happens after the division: three channels of 65535 sum to 196605,
                    // divide to 65535 and shift down to 255.
                    target[i] = (Byte)((Int32)(pixel.B + pixel.G + pixel.R) / 3 >> 8);
                }
                return;
            }

            var bGR96FloatPixels = source as BGR96FloatPixel[];
            if (bGR96FloatPixels != null)
            {
                for (int i = 0; i < bGR96FloatPixels.Length; i++)
                {
                    var pixel = bGR96FloatPixels[i];
                    var average = pixel.AverageGrayValue;
                    // The average goes to the clamp unscaled, so 37.2 becomes 37.
                    target[i] = ClampToByte(average);
                }
                return;
            }

            var bGR192ComplexFloatPixels = source as BGR192ComplexFloatPixel[];
            if (bGR192ComplexFloatPixels != null)
            {
                for (int i = 0; i < bGR192ComplexFloatPixels.Length; i++)
                {
                    target[i] = ClampToByte(255 * bGR192ComplexFloatPixels[i].AverageGrayValue);
                }
                return;
            }

            var bGRA32Pixels = source as BGRA32Pixel[];
            if (bGRA32Pixels != null)
            {
                for (int i = 0; i < bGRA32Pixels.Length; i++)
                {
                    BGRA32Pixel pixel = bGRA32Pixels[i];
                    // Alpha takes no part; B=10, G=20, R=31 sum to 61, and integer division gives
                    // 20.
                    target[i] = (Byte)((Int32)(pixel.B + pixel.G + pixel.R) / 3);
                }
                return;
            }
        }

        /// <summary>
        /// Rounds half up inside the byte range and clamps outside it: 254.5 and above give 255,
        /// 127.5 gives 128, and -0.5 and below give 0.
        /// </summary>
        private static Byte ClampToByte(Double value)
        {
            if(value >= 254.5) { return 255; }
            else if(value > -0.5) { return (Byte)(value + 0.5); }
            else { return 0; }
        }
    }
}
