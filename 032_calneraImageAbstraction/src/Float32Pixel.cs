/*
 * Wraps a single float sample. Implicit conversions to and from float let it be used directly in
 * float arithmetic, while the conversions from and to double are explicit and narrow the value on
 * the way in.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace calnera.ImageAbstraction;

[DataContract]
[JsonObject(MemberSerialization.OptIn)]
public record struct Float32Pixel : IPixel<Float32Pixel>
{
    [DataMember]
    [JsonProperty]
    public float Value;

    #region Explicit Operators && Implicity Operators
    public static implicit operator Float32Pixel(float value) 
        => new() { Value = value };

    public static implicit operator float(Float32Pixel value) 
        => value.Value;
    
    public static explicit operator Float32Pixel(double value) 
        => new() { Value = (float)value };
    
    public static explicit operator double(Float32Pixel value) 
        => value.Value;
    #endregion Explicit Operators

    #region IImagePixel Implementation
    /// <summary>
    /// The gray value and the maximum are both the sample itself, widened to double.
    /// </summary>
    public double AverageGrayValue => Value;

    public double MaxValue => Value;

    public static Float32Pixel WeightedSum((Float32Pixel, double)[] values)
    {
        float sum = 0;

        foreach (var (pixel, weight) in values)
        {
            // The implicit float conversion unwraps each pixel. Weights are narrowed and summed in
            // float, and an empty array yields 0.
            sum += ((float)pixel * (float)weight);
        }

        return (Float32Pixel)sum;
    }
    #endregion IImagePixel Implementation
}
