/*
 * Stores an 8-bit blue, green and red pixel, and only the three marked fields are serialized.
 * Conversion from double and WeightedSum both round to the nearest integer and clamp into 0–255,
 * so values out of range saturate rather than wrap.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace calnera.ImageAbstraction;

[DataContract]
[JsonObject(MemberSerialization.OptIn)]
public record struct BGR24Pixel : IPixel<BGR24Pixel>
{
    [DataMember]
    [JsonProperty]
    public byte B;

    [DataMember]
    [JsonProperty]
    public byte G;

    [DataMember]
    [JsonProperty]
    public byte R;

    #region Constructors
    public BGR24Pixel(byte initialValue)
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
            // Dividing by a double keeps the fraction: channels 1, 1 and 2 give 1.333.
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

    public override readonly string ToString()
    {
        return $"R: {R} G: {G} B: {B}";
    }

    #region Explicit Operators
    public static explicit operator BGR24Pixel(double value)
    {
        // Math.Round rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4; −7 clamps to 0 and
        // 300 clamps to 255, and the result fills all three channels.
        return new BGR24Pixel(
            (byte)Math.Clamp(Math.Round(value), byte.MinValue, byte.MaxValue));
    }

    public static explicit operator double(BGR24Pixel value)
    {
        return value.AverageGrayValue;
    }
    #endregion

    public static BGR24Pixel WeightedSum((BGR24Pixel, double)[] values)
    {
        // Weights are not normalized, so two white pixels with weight 1 each sum to 510 and clamp
        // back to 255; an empty array gives black.
        double sumB = 0;
        double sumG = 0;
        double sumR = 0;

        foreach (var (pixel, weight) in values)
        {
            sumB += pixel.B * weight;
            sumG += pixel.G * weight;
            sumR += pixel.R * weight;
        }

        return new BGR24Pixel
        {
            B = (byte)Math.Clamp(Math.Round(sumB), byte.MinValue, byte.MaxValue),
            G = (byte)Math.Clamp(Math.Round(sumG), byte.MinValue, byte.MaxValue),
            R = (byte)Math.Clamp(Math.Round(sumR), byte.MinValue, byte.MaxValue),
        };
    }
}
