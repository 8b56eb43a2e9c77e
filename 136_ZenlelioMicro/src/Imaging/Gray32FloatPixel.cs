using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Imaging
{
    /// <summary>Represents a single monochrome pixel value with 32-bit floating-point precision.</summary>
    /// <remarks>Use Gray32FloatPixel for high-precision monochrome image data where pixel values can
    /// represent a wide dynamic range, such as scientific imaging or high dynamic range (HDR) grayscale images. 
    /// The struct provides operations for conversion, comparison, and equality based on the underlying floating-point value.
    /// The value field represents intensity, and constants define the minimum and maximum representable values.</remarks>
    public struct Gray32FloatPixel : IPixel
    {
        public const int Size = 4;
        public const int BitsPerPixel = 32;
        public const float MaxValue = float.MaxValue;
        public const float MinValue = float.MinValue;
        public const bool IsColor = false;

        /// <summary>Represents the grayscale intensity value of the pixel.</summary>
        public float Value;


        /// <summary>Initializes a new instance of the Gray32FloatPixel structure with the specified grayscale value.</summary>
        /// <param name="value">The grayscale intensity value of the pixel.</param>
        public Gray32FloatPixel(float value)
        {
            Value = value;
        }

        /// <summary>Determines whether two Gray32Float pixel values are equal.</summary>
        /// <param name="pixel1">The first pixel to compare.</param>
        /// <param name="pixel2">The second pixel to compare.</param>
        /// <returns>true if the values of pixel1 and pixel2 are equal; otherwise, false.</returns>
        public static bool operator ==(Gray32FloatPixel pixel1, Gray32FloatPixel pixel2) => pixel1.Value == pixel2.Value;

        /// <summary>Determines whether two Gray32Float pixel values are not equal.</summary>
        /// <param name="pixel1">The first Gray32Float pixel to compare.</param>
        /// <param name="pixel2">The second Gray32Float pixel to compare.</param>
        /// <returns>true if the pixel values are not equal; otherwise, false.</returns>
        public static bool operator !=(Gray32FloatPixel pixel1, Gray32FloatPixel pixel2) => !(pixel1.Value == pixel2.Value);

        /// <summary>Determines whether two Gray32FloatPixel instances are equal.</summary>
        /// <param name="pixel1">The first Gray32FloatPixel to compare.</param>
        /// <param name="pixel2">The second Gray32FloatPixel to compare.</param>
        /// <returns>true if the values of pixel1 and pixel2 are equal; otherwise, false.</returns>
        public static bool Equals(Gray32FloatPixel pixel1, Gray32FloatPixel pixel2) => pixel1.Value == pixel2.Value;

        /// <summary>Converts the pixel's floating-point intensity value to a byte value by clamping and rounding.</summary>
        /// <returns>A byte representing the intensity value, clamped to the range 0 through 255.</returns>
        public byte ToByte()
        {
            // Adding 0.5 before the cast rounds to nearest. Values below -0.5 give 0, and values
            // of 254.5 or more give 255. NaN fails the first comparison and gives 255.
            return Value < byte.MaxValue - 0.5f
                ? (Value > -0.5f ? (byte)(Value + 0.5f) : (byte)0)
                : byte.MaxValue;
        }

        /// <summary>Converts the pixel value to a 16-bit unsigned integer, rounding to the nearest integer and clamping
        /// values outside the representable range.</summary>
        /// <returns>A ushort that represents the pixel value, clamped to the range 0 to 65535.</returns>
        public ushort ToUInt16()
        {
            // The same rounding and clamping as ToByte, against 65535. For example, 300.5 gives
            // 301.
            return Value < ushort.MaxValue - 0.5f
                ? (Value > -0.5f ? (ushort)(Value + 0.5f) : (ushort)0)
                : ushort.MaxValue;
        }

        /// <summary>Converts the current pixel to its 8-bit grayscale representation.</summary>
        /// <returns>A new Gray8Pixel instance representing the grayscale value of the current pixel.</returns>
        public Gray8Pixel ToGray8Pixel() => new (ToByte());

        /// <summary>Converts the current pixel to a 16-bit grayscale pixel.</summary>
        /// <returns>A Gray16Pixel representing the grayscale value of the current pixel.</returns>
        public Gray16Pixel ToGray16Pixel() => new (ToUInt16());

        /// <summary>Converts the current pixel to a complex 64-bit grayscale pixel.</summary>
        /// <returns>A Gray64ComplexFloatPixel instance representing the current pixel's grayscale value in a complex floating-point format.</returns>
        public Gray64ComplexFloatPixel ToGray64ComplexFloatPixel() => new (Value);

        /// <summary>Converts the current pixel from grayscale to BGR24 format.</summary>
        /// <returns>A Bgr24Pixel instance representing the color of the pixel in BGR24 format.</returns>
        public Bgr24Pixel ToBgr24Pixel() => new (ToByte());

        /// <summary>Converts the current pixel to its BGR48 representation.</summary>
        /// <returns>A Bgr48Pixel instance that represents the color value of the current pixel in BGR48 format.</returns>
        public Bgr48Pixel ToBgr48Pixel() => new (ToUInt16());

        /// <summary>Converts the current pixel value to a 192-bit complex floating-point BGR pixel.</summary>
        /// <returns>A Bgr192ComplexFloatPixel instance representing the current pixel's value in complex floating-point format.</returns>
        public Bgr192ComplexFloatPixel ToBgr192ComplexFloatPixel() => new (Value);

        /// <summary>
        /// The format is current-culture with 5 significant digits.
        /// </summary>
        public override string ToString() => string.Format("{0:g5}", Value);

        /// <summary>Determines whether the specified object is equal to the current Gray32FloatPixel instance.</summary>
        /// <param name="otherPixel">The object to compare with the current instance. Can be a Gray32FloatPixel, float, or double value.</param>
        /// <returns>true if the specified object is a Gray32FloatPixel, float, or double with a value equal to the current instance;
        /// otherwise, false.</returns>
        public override bool Equals(object otherPixel)
        {
            if (otherPixel is Gray32FloatPixel pixel)
                return Value == pixel.Value;

            if (otherPixel is float floatValue)
                return Value == floatValue;

            // For a boxed double, the float is widened before comparing, so 0.1f never equals
            // 0.1d.
            if (otherPixel is double doubleValue)
                return Value == doubleValue;

            return false;
        }

        /// <summary>
        /// Truncating to int makes every value in (-1, 1) hash to 0. NaN, infinity or values beyond
        /// the int range give an unspecified int.
        /// </summary>
        public override int GetHashCode() => (int)Value;

        public IDeepCloneable DeepClone() => this;
    }
}
