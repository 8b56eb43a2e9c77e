/*
 * Converts preset sample points between an absolute intensity range and the unit range; only X is
 * rescaled, and Y passes through unchanged.
 */
using System.Drawing;

namespace calnera.browser.opacity
{
    static class AtfPresets
    {
        /// <summary>
        /// Maps X from minInt..maxInt onto 0..1: with minInt 10, maxInt 20 and X 15 the result is
        /// 0.5; equal bounds make every X infinite or NaN.
        /// </summary>
        internal static PointF[] Normalize(PointF[] samplePoints, float minInt, float maxInt)
        {
            PointF[] result = new PointF[samplePoints.Length];
            float f = maxInt - minInt;

            for (int i = 0; i < samplePoints.Length; i++)
            {
                result[i] = new PointF((samplePoints[i].X - minInt) / f, samplePoints[i].Y);
            }

            return result;
        }

        /// <summary>
        /// Inverse of Normalize: X 0.5 with range 100 to 300 becomes 200.
        /// </summary>
        internal static PointF[] MapToRange(PointF[] preset, float rangeMin, float rangeMax)
        {
            float f = rangeMax - rangeMin;
            PointF[] result = new PointF[preset.Length];

            for (int i = 0; i < preset.Length; i++)
            {
                result[i] = new PointF(rangeMin + preset[i].X * f, preset[i].Y);
            }

            return result;
        }
    }
}
