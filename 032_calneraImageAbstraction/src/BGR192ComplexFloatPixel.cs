/*
 * Holds one pixel as a complex number per blue, green and red channel, and only the six marked
 * parts are serialized. Its gray value, and so its conversion to double, comes from the log of
 * each channel's magnitude. WeightedSum instead mixes pixels linearly, treating real and imaginary
 * parts separately. Converting from a double puts that number in all six parts, so a round trip
 * through double generally does not give the number back.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace calnera.ImageAbstraction;

[DataContract]
[JsonObject(MemberSerialization.OptIn)]
public record struct BGR192ComplexFloatPixel : IPixel<BGR192ComplexFloatPixel>
{
    [DataMember]
    [JsonProperty]
    public float RealB;

    [DataMember]
    [JsonProperty]
    public float ImaginaryB;

    [DataMember]
    [JsonProperty]
    public float RealG;

    [DataMember]
    [JsonProperty]
    public float ImaginaryG;

    [DataMember]
    [JsonProperty]
    public float RealR;

    [DataMember]
    [JsonProperty]
    public float ImaginaryR;

    #region Constructors
    public BGR192ComplexFloatPixel(float initialValue)
    {
        RealB = initialValue;
        ImaginaryB = initialValue;
        RealG = initialValue;
        ImaginaryG = initialValue;
        RealR = initialValue;
        ImaginaryR = initialValue;
    }
    #endregion Constructors

    #region Properties
    public double AverageGrayValue
    {
        get
        {
            BGR96FloatPixel logAbsPixel = LogAbs(this);
            // Averages the three log-magnitudes and scales by 1/12. A channel of magnitude about
            // 162754 (e^12 − 1) has a log term of 12, so all three channels at that magnitude give
            // 1.0, and an all-zero pixel gives 0.
            return (logAbsPixel.B + logAbsPixel.G + logAbsPixel.R) / (double)(3 * 12);
        }
    }

    public double MaxValue
    {
        get
        {
            // Compares the raw parts, not the magnitudes, so a pixel whose parts are all negative
            // has a negative maximum.
            return new[] { RealB, RealG, RealR, ImaginaryB, ImaginaryG, ImaginaryR }.Max();
        }
    }

    #endregion Properties

    #region Methods
    public override readonly string ToString()
    {
        return $"R: {RealR} G: {RealG} B: {RealB} " +
            $"iR: {ImaginaryR} iG: {ImaginaryG} iB: {ImaginaryB}";
    }

    /// <summary>
    /// Computes log(1 + |z|) per channel in double and then narrows it to float; the added 1 maps a
    /// zero magnitude to 0 instead of negative infinity.
    /// </summary>
    private BGR96FloatPixel LogAbs(BGR192ComplexFloatPixel pixel)
    {
        return new BGR96FloatPixel()
        {
            B = (float)Math.Log(1 + (Math.Sqrt((pixel.RealB * pixel.RealB) + (pixel.ImaginaryB * pixel.ImaginaryB)))),
            G = (float)Math.Log(1 + (Math.Sqrt((pixel.RealG * pixel.RealG) + (pixel.ImaginaryG * pixel.ImaginaryG)))),
            R = (float)Math.Log(1 + (Math.Sqrt((pixel.RealR * pixel.RealR) + (pixel.ImaginaryR * pixel.ImaginaryR)))),
        };
    }
    #endregion Methods

    #region Explicit Operators
    public static explicit operator BGR192ComplexFloatPixel(double value)
    {
        return new BGR192ComplexFloatPixel((float)value);
    }

    public static explicit operator double(BGR192ComplexFloatPixel value)
    {
        return value.AverageGrayValue;
    }
    #endregion

    #region WeightedSum
    public static BGR192ComplexFloatPixel WeightedSum((BGR192ComplexFloatPixel, double)[] values)
    {
        // The sums build up in double and are narrowed to float only at the end. Weights are used
        // as given, without normalizing, and an empty array yields an all-zero pixel.
        double sumRealB = 0, sumRealG = 0, sumRealR = 0;
        double sumImaginaryB = 0, sumImaginaryG = 0, sumImaginaryR = 0;

        foreach (var (pixel, weight) in values)
        {
            sumRealB += pixel.RealB * weight;
            sumRealG += pixel.RealG * weight;
            sumRealR += pixel.RealR * weight;
            sumImaginaryB += pixel.ImaginaryB * weight;
            sumImaginaryG += pixel.ImaginaryG * weight;
            sumImaginaryR += pixel.ImaginaryR * weight;
        }

        return new BGR192ComplexFloatPixel
        {
            RealB = (float)sumRealB,
            RealG = (float)sumRealG,
            RealR = (float)sumRealR,
            ImaginaryB = (float)sumImaginaryB,
            ImaginaryG = (float)sumImaginaryG,
            ImaginaryR = (float)sumImaginaryR,
        };
    }
    #endregion
}
