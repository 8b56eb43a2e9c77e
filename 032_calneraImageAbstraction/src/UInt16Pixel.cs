/*
 * Wraps one ushort as a pixel, converting implicitly to and from ushort and explicitly to and from
 * double; AverageGrayValue and MaxValue both return the stored value.
 */
using System;

namespace calnera.ImageAbstraction;

public record struct UInt16Pixel : IPixel<UInt16Pixel>
{
    public ushort Value;

    public static implicit operator UInt16Pixel(ushort value) => new UInt16Pixel() {Value = value};

    public static implicit operator ushort(UInt16Pixel value) => value.Value;

    public static explicit operator UInt16Pixel(double value) => new UInt16Pixel() {Value = (ushort) value};

    public static explicit operator double(UInt16Pixel value) => value.Value;

    public double AverageGrayValue => Value;

    public double MaxValue => Value;

    public static UInt16Pixel WeightedSum((UInt16Pixel, double)[] values)
    {
        double sum = 0;
        foreach ((UInt16Pixel value, double weight) in values)
            sum += (ushort) value * weight;

        // The sum is rounded to even and clamped to 0..65535, so 100 and 101 weighted 0.5 each
        // give 100.5, which becomes 100.
        return (UInt16Pixel) Math.Clamp((int) Math.Round(sum), 0, ushort.MaxValue);
    }
}
