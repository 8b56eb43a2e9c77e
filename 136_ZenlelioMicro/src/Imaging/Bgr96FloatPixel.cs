using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Imaging
{
    /// <summary>Represents an BGR pixel with three 32-bit floating-point channels.</summary>
    /// <remarks>The pixel data is stored using three single-precision (32-bit) floating-point components, corresponding to the blue, green, and red channels. 
    /// This structure is suitable for high dynamic range (HDR) imaging, scientific image processing, and scenarios requiring high precision color 
    /// manipulation. Arithmetic operators are provided for element-wise pixel operations, allowing both pixel-to-pixel and pixel-to-scalar 
    /// math.</remarks>
    public struct Bgr96FloatPixel : IPixel
    {
        /// <summary>
        /// Size in bytes is three 4-byte floats, and this must match BitsPerPixel / 8.
        /// </summary>
        public const int Size = 12;
        public const int BitsPerPixel = 96;
        public const float MaxValue = float.MaxValue;
        public const float MinValue = float.MinValue;

        public const bool IsColor = true;

        /// <summary>Gets the blue component of the pixel's color.</summary>
        public float Blue;

        /// <summary>Gets the green component of the pixel's color.</summary>
        public float Green;

        /// <summary>Gets the red component of the pixel's color.</summary>
        public float Red;


        /// <summary>Initializes a new instance of the Bgr96FloatPixel structure using the specified pixel value for all color channels.</summary>
        /// <param name="pixelValue">The float value to assign to the red, green, and blue channels of the pixel.</param>
        public Bgr96FloatPixel(float pixelValue)
        {
            // The same value goes into all three channels, so the pixel is a neutral grey.
            Blue = Red = Green = pixelValue;
        }

        /// <summary>Initializes a new instance of the Bgr96FloatPixel structure with specified blue, green, and red channel values.</summary>
        /// <param name="blue">The value to assign to the blue channel.</param>
        /// <param name="green">The value to assign to the green channel.</param>
        /// <param name="red">The value to assign to the red channel.</param>
        public Bgr96FloatPixel(float blue, float green, float red)
        {
            Blue = blue;
            Red = red;
            Green = green;
        }

        /// <summary>Gets the red channel value of the current pixel.</summary>
        public float RedValue => Red;

        /// <summary>Gets the green component of the pixel value.</summary>
        public float GreenValue => Green;

        /// <summary>Gets the value of the blue channel for the current pixel.</summary>
        public float BlueValue => Blue;

        /// <summary>
        /// All arithmetic is element-wise per channel with no clamping, so results may reach
        /// infinity or NaN, as float arithmetic allows.
        /// </summary>
        public static Bgr96FloatPixel operator +(Bgr96FloatPixel a, Bgr96FloatPixel b) => new (a.Blue + b.Blue, a.Green + b.Green, a.Red + b.Red);
        
        public static Bgr96FloatPixel operator +(Bgr96FloatPixel a, float b) => new (a.Blue + b, a.Green + b, a.Red + b);
        
        public static Bgr96FloatPixel operator +(float a, Bgr96FloatPixel b) => b + a;
        
        public static Bgr96FloatPixel operator -(Bgr96FloatPixel a, Bgr96FloatPixel b) => new (a.Blue - b.Blue, a.Green - b.Green, a.Red - b.Red);
        
        public static Bgr96FloatPixel operator -(Bgr96FloatPixel a, float b) => new (a.Blue - b, a.Green - b, a.Red - b);
        
        /// <summary>
        /// The scalar is on the left, so each channel is a - channel, not channel - a.
        /// </summary>
        public static Bgr96FloatPixel operator -(float a, Bgr96FloatPixel b) => new (a - b.Blue, a - b.Green, a - b.Red);
        
        public static Bgr96FloatPixel operator *(Bgr96FloatPixel a, Bgr96FloatPixel b) => new (a.Blue * b.Blue, a.Green * b.Green, a.Red * b.Red);
        
        public static Bgr96FloatPixel operator *(Bgr96FloatPixel a, float b) => new (a.Blue * b, a.Green * b, a.Red * b);
        
        public static Bgr96FloatPixel operator *(float a, Bgr96FloatPixel b) => b * a;
        
        /// <summary>
        /// Division by a zero channel gives infinity or NaN per channel; it does not throw.
        /// </summary>
        public static Bgr96FloatPixel operator /(Bgr96FloatPixel a, Bgr96FloatPixel b) => new (a.Blue / b.Blue, a.Green / b.Green, a.Red / b.Red);
        
        public static Bgr96FloatPixel operator /(Bgr96FloatPixel a, float b) => new (a.Blue / b, a.Green / b, a.Red / b);
        
        /// <summary>
        /// Each channel is a / channel, so a zero channel gives infinity or NaN rather than an
        /// exception.
        /// </summary>
        public static Bgr96FloatPixel operator /(float a, Bgr96FloatPixel b) => new (a / b.Blue, a / b.Green, a / b.Red);

        /// <summary>Determines whether two Bgr96FloatPixel instances are equal based on their red, green, and blue color components.</summary>
        /// <param name="value1">The first Bgr96FloatPixel instance to compare.</param>
        /// <param name="value2">The second Bgr96FloatPixel instance to compare.</param>
        /// <returns>true if the red, green, and blue components of value1 are equal to those of value2; otherwise, false.</returns>
        public static bool operator ==(Bgr96FloatPixel value1, Bgr96FloatPixel value2) => value1.Red == value2.Red && value1.Green == value2.Green && value1.Blue == value2.Blue;
        
        /// <summary>Determines whether two Bgr96FloatPixel instances are not equal based on their color components.</summary>
        /// <param name="value1">The first Bgr96FloatPixel instance to compare.</param>
        /// <param name="value2">The second Bgr96FloatPixel instance to compare.</param>
        /// <returns>true if the Red, Green, or Blue components of value1 differ from those of value2; otherwise, false.</returns>
        public static bool operator !=(Bgr96FloatPixel value1, Bgr96FloatPixel value2) => !(value1.Red == value2.Red && value1.Green == value2.Green && value1.Blue == value2.Blue);

        /// <summary>Determines whether two Bgr96FloatPixel instances are equal by comparing their red, green, and blue components.</summary>
        /// <param name="value1">The first Bgr96FloatPixel instance to compare.</param>
        /// <param name="value2">The second Bgr96FloatPixel instance to compare.</param>
        /// <returns>true if the Red, Green, and Blue components of value1 and value2 are equal; otherwise, false.</returns>
        public static bool Equals(Bgr96FloatPixel value1, Bgr96FloatPixel value2) => value1.Red == value2.Red && value1.Green == value2.Green && value1.Blue == value2.Blue;

        /// <summary>Converts the current pixel's RGB value to a single byte by averaging its color components and rounding to the nearest integer.</summary>
        /// <returns>A byte representing the average of the red, green, and blue components of the pixel, clamped to the range 0 to 255.</returns>
        public byte ToByte()
        {
            // The sum is taken in float before dividing, so three channels near float.MaxValue
            // overflow to infinity, which then clamps to 255.
            float average = (Blue + Green + Red) / 3f;
            // Adding 0.5 before the truncating cast rounds to nearest; inputs below -0.5 map to 0
            // and inputs from 254.5 up map to 255. For example, 127.4 gives 127 and 127.5 gives
            // 128. A NaN average fails the first comparison and returns 255.
            return average < byte.MaxValue - 0.5f ? (average > -0.5f ? (byte)(average + 0.5f) : (byte)0) : byte.MaxValue;
        }

        /// <summary>Returns a 16-bit unsigned integer that represents the average of the red, green, and blue components of the pixel.</summary>
        /// <remarks>The method rounds the average to the nearest integer and ensures the result is within the valid range for a 16-bit unsigned
        /// integer.</remarks>
        /// <returns>A ushort (16-bit unsigned integer) value representing the average of the pixel's color components, clamped to
        /// the valid range for a 16-bit unsigned integer.</returns>
        public ushort ToUInt16()
        {
            float average = (Blue + Green + Red) / 3f;
            // The same rounding and clamping as ToByte, against 65535: an average of 1000.6 gives
            // 1001, and -3 gives 0.
            return average < ushort.MaxValue - 0.5f ? (average > -0.5f ? (ushort)(average + 0.5f) : (ushort)0) : ushort.MaxValue;
        }

        /// <summary>Converts the current pixel to its 8-bit grayscale representation.</summary>
        /// <returns>A new Gray8Pixel instance representing the grayscale value of this pixel.</returns>
        public Gray8Pixel ToGray8Pixel() => new (ToByte());

        /// <summary>Converts the current pixel to a 16-bit grayscale pixel.</summary>
        /// <returns>A Gray16Pixel that represents the grayscale value derived from this pixel.</returns>
        public Gray16Pixel ToGray16Pixel() => new (ToUInt16());

        /// <summary>Converts the current pixel's average of its three color channels into a single-precision floating-point grayscale pixel.</summary>
        /// <returns>A new Gray32FloatPixel instance representing the average intensity of the pixel's three color channels.</returns>
        public Gray32FloatPixel ToGray32FloatPixel() => new ((Blue + Green + Red) / 3);

        /// <summary>Converts the pixel's average intensity to a 64-bit complex floating-point pixel.</summary>
        /// <returns>A Gray64ComplexFloatPixel representing the average of the pixel's color components as a complex number with
        /// zero imaginary part.</returns>
        public Gray64ComplexFloatPixel ToComplexPixel() => new ((Blue + Green + Red) / 3);

        /// <summary>Converts the current pixel to a Bgr24Pixel by clamping each color component to the range of a byte.</summary>
        /// <returns>A new Bgr24Pixel instance representing the pixel's blue, green, and red components as 8-bit unsigned values.</returns>
        public Bgr24Pixel ToBgr24Pixel() => new (
                blue: (Blue < byte.MaxValue - 0.5f ? (Blue > -0.5 ? (byte)(Blue + 0.5f) : (byte)0) : byte.MaxValue),
                green: (Green < byte.MaxValue - 0.5f ? (Green > -0.5f ? (byte)(Green + 0.5f) : (byte)0) : byte.MaxValue),
                red: (Red < byte.MaxValue - 0.5f ? (Red > -0.5f ? (byte)(Red + 0.5f) : (byte)0) : byte.MaxValue));

        /// <summary>Converts the current pixel to its BGRA32 representation.</summary>
        /// <returns>A Bgra32Pixel structure representing the color and alpha values of this pixel.</returns>
        public Bgra32Pixel ToBgra32Pixel() => new (
                blue: (Blue < byte.MaxValue - 0.5f ? (Blue > -0.5 ? (byte)(Blue + 0.5f) : (byte)0) : byte.MaxValue),
                green: (Green < byte.MaxValue - 0.5f ? (Green > -0.5f ? (byte)(Green + 0.5f) : (byte)0) : byte.MaxValue),
                red: (Red < byte.MaxValue - 0.5f ? (Red > -0.5f ? (byte)(Red + 0.5f) : (byte)0) : byte.MaxValue), byte.MaxValue);

        /// <summary>Converts the current pixel to a Bgr48Pixel by clamping and rounding each color component to the range of a 
        /// 16-bit unsigned integer.</summary>
        /// <returns>A Bgr48Pixel instance representing the pixel's color with each component encoded as a 16-bit unsigned integer
        /// in the range 0 to 65535.</returns>
        public Bgr48Pixel ToBgr48Pixel() => new (
                blue: (Blue < ushort.MaxValue - 0.5f ? (Blue > -0.5 ? (ushort)(Blue + 0.5f) : (ushort)0) : ushort.MaxValue),
                green: (Green < ushort.MaxValue - 0.5f ? (Green > -0.5f ? (ushort)(Green + 0.5f) : (ushort)0) : ushort.MaxValue),
                red: (Red < ushort.MaxValue - 0.5f ? (Red > -0.5f ? (ushort)(Red + 0.5f) : (ushort)0) : ushort.MaxValue));

        /// <summary>Converts the current pixel's color values to a complex 192-bit floating-point BGR pixel representation.</summary>
        /// <remarks>Use this method to obtain a higher-precision representation of the pixel for scenarios that require increased numerical fidelity,
        /// such as high dynamic range (HDR) imaging or scientific visualization.</remarks>
        /// <returns>A Bgr192ComplexFloatPixel instance containing the blue, green, and red color components of the pixel with
        /// 32-bit floating-point precision.</returns>
        public Bgr192ComplexFloatPixel ToComplexBGRPixel() => new (Blue, Green, Red);

        /// <summary>
        /// Output is in R, G, B order even though the storage order is B, G, R. It formats with the
        /// current culture, so decimal separators vary.
        /// </summary>
        public override string ToString() => string.Format("R:{0:g4} G:{1:g4} B:{2:g4}", Red, Green, Blue);

        /// <summary>Determines whether this pixel is equal to another Bgr96FloatPixel instance by comparing its red, green, and blue color 
        /// components.</summary>
        /// <param name="otherPixel">The Bgr96FloatPixel instance to compare with this pixel.</param>
        /// <returns>true if the specified pixel has the same red, green, and blue component values as this pixel; otherwise, false.</returns>
        public override bool Equals(object otherPixel) => otherPixel is Bgr96FloatPixel pixel
            && Red == pixel.Red
            && Green == pixel.Green
            && Blue == pixel.Blue;

        /// <summary>
        /// Each channel is truncated to int before the XOR, so pixels differing only in fractional
        /// parts share a hash. This is consistent with == because equal floats truncate equally;
        /// for -0 and +0 both truncate to 0.
        /// </summary>
        public override int GetHashCode() => (int)Red ^ (int)Green ^ (int)Blue;

        /// <summary>
        /// A struct is copied on return, so returning this yields an independent copy.
        /// </summary>
        public IDeepCloneable DeepClone() => this;
    }
}
