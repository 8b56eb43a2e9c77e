/*
 * Wraps one uint as a pixel, converting implicitly to and from uint and explicitly to and from
 * double; AverageGrayValue and MaxValue both return the stored value.
 */
using System;

namespace calnera.ImageAbstraction;

public record struct UInt32Pixel : IPixel<UInt32Pixel>
{
    public uint Value;

    public static implicit operator UInt32Pixel(uint value) => new UInt32Pixel() {Value = value};

    public static implicit operator uint(UInt32Pixel value) => value.Value;

    public static explicit operator UInt32Pixel(double value) => new UInt32Pixel() {Value = (uint) value};

    public static explicit operator double(UInt32Pixel value) => value.Value;

    public double AverageGrayValue => Value;

    public double MaxValue => Value;

    public static UInt32Pixel WeightedSum((UInt32Pixel, double)[] values)
    {
        double sum = 0;
        foreach ((UInt32Pixel value, double weight) in values)
            sum += (uint) value * weight;

        // Clamping through long keeps out-of-range sums at the ends: value 10 weighted -1 gives 0,
        // and sums above uint.MaxValue give 4294967295.
        return (UInt32Pixel) Math.Clamp((long) Math.Round(sum), 0, uint.MaxValue);
    }
}
