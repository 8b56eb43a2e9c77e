/*
 * Wraps one byte as a pixel, converting implicitly to and from byte and explicitly to and from
 * double; AverageGrayValue and MaxValue both return the stored value.
 */
using System;

namespace calnera.ImageAbstraction;

public record struct UInt8Pixel : IPixel<UInt8Pixel>
{
    public byte Value;

    public static implicit operator UInt8Pixel(byte value) => new UInt8Pixel() {Value = value};

    public static implicit operator byte(UInt8Pixel value) => value.Value;

    public static explicit operator UInt8Pixel(double value) => new UInt8Pixel() {Value = (byte) value};

    public static explicit operator double(UInt8Pixel value) => value.Value;

    public double AverageGrayValue => Value;

    public double MaxValue => Value;
    
    public static UInt8Pixel WeightedSum((UInt8Pixel, double)[] values)
    {
        double sum = 0;
        foreach ((UInt8Pixel value, double weight) in values)
            sum += (byte) value * weight;
        
        // Rounding and clamping stay in double and only then are cast to byte, so 200 and 230
        // weighted 0.7 each give 301, which is clamped to 255.
        return (UInt8Pixel) Math.Clamp(Math.Round(sum), 0, byte.MaxValue);
    }
}
