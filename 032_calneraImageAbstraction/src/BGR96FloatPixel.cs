/*
 * Stores a blue, green and red pixel as 32-bit floats with no range limits, and only the three
 * marked fields are serialized. Conversion from double narrows the value into all three channels
 * without clamping, and conversion to double returns the channel mean.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace calnera.ImageAbstraction;

[DataContract]
[JsonObject(MemberSerialization.OptIn)]
public record struct BGR96FloatPixel : IPixel<BGR96FloatPixel>
{
    [DataMember]
    [JsonProperty]
    public float B;

    [DataMember]
    [JsonProperty]
    public float G;

    [DataMember]
    [JsonProperty]
    public float R;

    #region Constructors
    public BGR96FloatPixel(float initialValue)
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
            // The three channels are added in float before the sum is widened to double, so the
            // sum carries only float precision.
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
    public static explicit operator BGR96FloatPixel(double value)
    {
        return new BGR96FloatPixel((float)value);
    }

    public static explicit operator double(BGR96FloatPixel value)
    {
        return value.AverageGrayValue;
    }
    #endregion

    public static BGR96FloatPixel WeightedSum((BGR96FloatPixel, double)[] values)
    {
        // Unlike the integer pixel types, the sums build up in float with each weight narrowed to
        // float. They are stored unclamped, and an empty array yields zeros.
        float sumB = 0;
        float sumG = 0;
        float sumR = 0;

        foreach (var (pixel, weight) in values)
        {
            sumB += pixel.B * (float)weight;
            sumG += pixel.G * (float)weight;
            sumR += pixel.R * (float)weight;
        }

        return new BGR96FloatPixel
        {
            B = sumB,
            G = sumG,
            R = sumR,
        };
    }
}
