/*
 * Stores an 8-bit blue, green, red and alpha pixel, and only the four marked fields are
 * serialized. In WeightedSum, alpha is blended and clamped like the colour channels, and it counts
 * toward MaxValue. It is left out of the gray value, which is what conversion to double returns.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace calnera.ImageAbstraction;

[DataContract]
[JsonObject(MemberSerialization.OptIn)]
public record struct BGRA32Pixel : IPixel<BGRA32Pixel>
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

    [DataMember]
    [JsonProperty]
    public byte A;

    #region Constructors
    /// <summary>
    /// Alpha gets the same value as the colour channels, so converting 128 from double also sets
    /// alpha to 128, not 255.
    /// </summary>
    public BGRA32Pixel(byte initialValue)
    {
        B = initialValue;
        G = initialValue;
        R = initialValue;
        A = initialValue;
    }
    #endregion Constructors

    #region Properties

    public double AverageGrayValue
    {
        get
        {
            // Only B, G and R are averaged; a pixel of 30, 60 and 90 gives 60 whatever its alpha.
            return (B + G + R) / (double)3;
        }
    }

    public double MaxValue
    {
        get
        {
            // Includes alpha, so a black pixel with alpha 255 has a maximum of 255 while its gray
            // value is 0.
            return new[] { B, G, R, A }.Max();
        }
    }
    #endregion Properties

    #region Methods
    public override readonly string ToString()
    {
        return $"R: {R} G: {G} B: {B} A: {A}";
    }
    #endregion Methods

    #region Explicit Operators
    public static explicit operator BGRA32Pixel(double value)
    {
        return new BGRA32Pixel(
            (byte)Math.Clamp(Math.Round(value), byte.MinValue, byte.MaxValue));
    }

    public static explicit operator double(BGRA32Pixel value)
    {
        return value.AverageGrayValue;
    }
    #endregion

    public static BGRA32Pixel WeightedSum((BGRA32Pixel, double)[] values)
    {
        double sumB = 0;
        double sumG = 0;
        double sumR = 0;
        // Alpha is summed with the same weights and clamped just like the colours; it does not
        // itself weight the colours.
        double sumA = 0;

        foreach (var (pixel, weight) in values)
        {
            sumB += pixel.B * weight;
            sumG += pixel.G * weight;
            sumR += pixel.R * weight;
            sumA += pixel.A * weight;
        }

        return new BGRA32Pixel
        {
            B = (byte)Math.Clamp(Math.Round(sumB), byte.MinValue, byte.MaxValue),
            G = (byte)Math.Clamp(Math.Round(sumG), byte.MinValue, byte.MaxValue),
            R = (byte)Math.Clamp(Math.Round(sumR), byte.MinValue, byte.MaxValue),
            A = (byte)Math.Clamp(Math.Round(sumA), byte.MinValue, byte.MaxValue),
        };
    }
}
