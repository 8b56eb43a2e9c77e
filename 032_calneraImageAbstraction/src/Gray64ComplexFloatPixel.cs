/*
 * Holds one complex sample as real and imaginary floats, and only the two marked fields are
 * serialized. Its gray value is a scaled log magnitude, WeightedSum mixes the parts linearly, and
 * conversion from double puts the same number in both parts.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace calnera.ImageAbstraction;

[DataContract]
[JsonObject(MemberSerialization.OptIn)]
public record struct Gray64ComplexFloatPixel : IPixel<Gray64ComplexFloatPixel>
{
    [DataMember]
    [JsonProperty]
    public float Real;

    [DataMember]
    [JsonProperty]
    public float Imaginary;

    #region Constructors
    public Gray64ComplexFloatPixel(float initialValue)
    {
        Real = initialValue;
        Imaginary = initialValue;
    }
    #endregion Constructors

    public double AverageGrayValue
    {
        get
        {
            // For 3 + 4i the magnitude is 5, log(6) is about 1.792, and dividing by 12 gives about
            // 0.149.
            return LogAbs(this) / (double)12;
        }
    }

    public double MaxValue
    {
        get
        {
            // Compares the raw parts, not the magnitude.
            return Math.Max(Real, Imaginary);
        }
    }

    public override readonly string ToString()
    {
        return $"Real: {Real} Imaginary: {Imaginary}";
    }

    private double LogAbs(Gray64ComplexFloatPixel pixel)
    {
        return Math.Log(1 + (Math.Sqrt((pixel.Real * pixel.Real) + (pixel.Imaginary * pixel.Imaginary))));
    }

    #region Explicit Operators
    /// <summary>
    /// So 2.0 becomes 2 + 2i, whose gray value is not 2.
    /// </summary>
    public static explicit operator Gray64ComplexFloatPixel(double value)
    {
        return new Gray64ComplexFloatPixel((float)value);
    }

    public static explicit operator double(Gray64ComplexFloatPixel value)
    {
        return value.AverageGrayValue;
    }
    #endregion

    #region WeightedSum
    public static Gray64ComplexFloatPixel WeightedSum((Gray64ComplexFloatPixel, double)[] values)
    {
        // The double sums are narrowed to float at the end; an empty array yields 0 + 0i.
        double sumReal = 0, sumImaginary = 0;

        foreach (var (pixel, weight) in values)
        {
            sumReal += pixel.Real * weight;
            sumImaginary += pixel.Imaginary * weight;
        }

        return new Gray64ComplexFloatPixel()
        {
            Real = (float)sumReal,
            Imaginary = (float)sumImaginary,
        };
    }
    #endregion
}
