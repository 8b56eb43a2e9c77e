/*
 * Stores a pixel with 16 bits for each of blue, green and red, and only the three marked fields
 * are serialized. Conversion from double and WeightedSum round to the nearest integer and clamp
 * into 0–65535, and conversion to double returns the channel mean.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace calnera.ImageAbstraction;

[DataContract]
[JsonObject(MemberSerialization.OptIn)]
public record struct BGR48Pixel : IPixel<BGR48Pixel>
{
    [DataMember]
    [JsonProperty]
    public ushort B;

    [DataMember]
    [JsonProperty]
    public ushort G;

    [DataMember]
    [JsonProperty]
    public ushort R;

    #region Constructors
    public BGR48Pixel(ushort initialValue)
    {
        B = initialValue;
        G = initialValue;
        R = initialValue;
    }
    #endregion Constructors

    #region Properties
    public double AverageGrayValue
    {
        get
        {
            // The ushort channels are added as int, so three channels at 65535 sum to 196605
            // without overflow before the division.
            return (B + G + R) / (double)3;
        }
    }

    public double MaxValue
    {
        get
        {
            return new[] { B, G, R }.Max();
        }
    }
    #endregion Properties

    #region Methods
    public override readonly string ToString()
    {
        return $"R: {R} G: {G} B: {B}";
    }

    #endregion Methods

    #region Explicit Operators
    public static explicit operator BGR48Pixel(double value)
    {
        // Input out of range saturates: 70000 becomes 65535 and −3 becomes 0, in every channel.
        return new BGR48Pixel(
            (ushort)Math.Clamp(Math.Round(value), ushort.MinValue, ushort.MaxValue));
    }

    public static explicit operator double(BGR48Pixel value)
    {
        return value.AverageGrayValue;
    }
    #endregion

    #region WeightedSum
    public static BGR48Pixel WeightedSum((BGR48Pixel, double)[] values)
    {
        // Products build up in double and are rounded once at the end, so small weighted parts are
        // not lost to rounding at each step; an empty array yields zeros.
        double sumB = 0;
        double sumG = 0;
        double sumR = 0;

        foreach (var (pixel, weight) in values)
        {
            sumB += pixel.B * weight;
            sumG += pixel.G * weight;
            sumR += pixel.R * weight;
        }

        return new BGR48Pixel
        {
            B = (ushort)Math.Clamp(Math.Round(sumB), ushort.MinValue, ushort.MaxValue),
            G = (ushort)Math.Clamp(Math.Round(sumG), ushort.MinValue, ushort.MaxValue),
            R = (ushort)Math.Clamp(Math.Round(sumR), ushort.MinValue, ushort.MaxValue),
        };
    }
    #endregion
}
