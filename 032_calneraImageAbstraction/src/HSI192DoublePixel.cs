/*
 * Stores a colour as hue, saturation and intensity in doubles, with hue in degrees. FromRGB
 * derives the three values from red, green and blue. WeightedSum blends hue and saturation as
 * vectors, using hue as the angle and saturation as the length. Intensity alone serves as both the
 * gray value and the maximum.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace calnera.ImageAbstraction;

[DataContract]
[JsonObject(MemberSerialization.OptIn)]
public record struct HSI192DoublePixel : IPixel<HSI192DoublePixel>
{
    [DataMember]
    [JsonProperty]
    public double H;

    [DataMember]
    [JsonProperty]
    public double S;

    [DataMember]
    [JsonProperty]
    public double I;

    public static HSI192DoublePixel FromRGB(double r, double g, double b)
    {
        double redExcess = (2 * r) - g - b;
        double x = 0.5 * redExcess;
        double y = 0.5 * System.Math.Sqrt(3.0) * (g - b);
        // Hue is the angle of the chroma vector: pure red of 1, 0, 0 gives x = 1, y = 0 and hue 0.
        double hue = System.Math.Atan2(y, x) * 180.0 / System.Math.PI;
        if (hue < 0.0) { hue += 360.0; }
        double intensity = (r + g + b) / 3.0;
        double minimum = System.Math.Min(r, System.Math.Min(g, b));
        // Black input has zero intensity and would divide by zero, so its saturation is set to 0.
        // For pure red, a minimum of 0 over an intensity of 1/3 gives saturation 1.
        double saturation =
            intensity != 0 ?
                1 - (minimum / intensity) : 0;     // Saturation=[0..1]

        return new HSI192DoublePixel
        {
            H = hue,
            S = saturation,
            I = intensity,
        };
    }

    #region Constructors
    public HSI192DoublePixel(double initialValue)
    {
        H = 0;
        S = 0;
        I = initialValue;
    }
    #endregion Constructors

    #region Properties
    public double AverageGrayValue
    {
        get
        {
            return I;
        }
    }

    public double MaxValue
    {
        get
        {
            return I;
        }
    }
    #endregion Properties

    #region Methods
    public override readonly string ToString()
    {
        return $"H: {H} S: {S} I: {I}";
    }
    #endregion Methods

    #region Explicit Operators
    public static explicit operator HSI192DoublePixel(double value)
    {
        return new HSI192DoublePixel(value);
    }

    public static explicit operator double(HSI192DoublePixel value)
    {
        return value.AverageGrayValue;
    }
    #endregion

    #region WeightedSum
    public static HSI192DoublePixel WeightedSum((HSI192DoublePixel, double)[] values)
    {
        double sumX = 0;
        double sumY = 0;
        double sumI = 0;
        foreach (var (pixel, weight) in values)
        {
            // Each pixel adds a vector of length S at angle H, so opposite hues cancel instead of
            // averaging to a hue between them.
            sumX += System.Math.Cos(pixel.H / 180.0 * System.Math.PI) * pixel.S * weight;
            sumY += System.Math.Sin(pixel.H / 180.0 * System.Math.PI) * pixel.S * weight;
            sumI += pixel.I * weight;
        }

        // h holds the vector length and is stored as S, and s holds the angle and is stored as H.
        // Hues 0 and 90 at saturation 1, weighted 0.5 each, give H = 45 and S of about 0.707.
        double h = System.Math.Sqrt((sumX * sumX) + (sumY * sumY));  // normed (x,y)
        double s = System.Math.Atan2(sumY, sumX) * 180.0 / System.Math.PI;
        if (s < 0.0) { s += 360.0; }

        return new HSI192DoublePixel
        {
            H = s,
            S = h,
            I = sumI,
        };
    }
    #endregion
}
