using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Imaging
{
    /// <summary>Represents a single 8-bit grayscale pixel with a value ranging from 0 (black) to 255 (white).</summary>
    /// <remarks>The Gray8Pixel struct provides value-based equality and comparison operations for 8-bit grayscale data,
    /// making it suitable for high-performance image processing scenarios. Use this type to represent or manipulate
    /// grayscale pixel values in memory-efficient arrays or collections.</remarks>
    public struct Gray8Pixel : IPixel
    {
        public const byte MaxValue = byte.MaxValue;
        public const byte MinValue = byte.MinValue;
        public const bool IsColor = false;

        public const int Size = sizeof(byte);
        /// <summary>
        /// BitsPerPixel is derived from Size, so the two stay consistent.
        /// </summary>
        public const int BitsPerPixel = Size * 8;

        /// <summary>Gets the gray scale value of the pixel.</summary>
        public byte Value;


        /// <summary>Initializes a new instance of the Gray8Pixel structure with the specified grayscale value.</summary>
        /// <param name="value">The grayscale value of the pixel, where 0 is black and 255 is white.</param>
        public Gray8Pixel(byte value)
        {
            Value = value;
        }

        /// <summary>Determines whether two Gray8Pixel structures are equal by comparing their grayscale values.</summary>
        /// <param name="pixel1">The first Gray8Pixel structure to compare.</param>
        /// <param name="pixel2">The second Gray8Pixel structure to compare.</param>
        /// <returns>true if the grayscale values of pixel1 and pixel2 are equal; otherwise, false.</returns>
        public static bool operator ==(Gray8Pixel pixel1, Gray8Pixel pixel2) => pixel1.Value == pixel2.Value;

        /// <summary>Determines whether two Gray8Pixel instances are not equal by comparing their Value properties.</summary>
        /// <param name="pixel1">The first Gray8Pixel instance to compare.</param>
        /// <param name="pixel2">The second Gray8Pixel instance to compare.</param>
        /// <returns>true if the Value properties of pixel1 and pixel2 are not equal; otherwise, false.</returns>
        public static bool operator !=(Gray8Pixel pixel1, Gray8Pixel pixel2) => !(pixel1.Value == pixel2.Value);

        /// <summary>Determines whether two specified Gray8 pixel values are equal.</summary>
        /// <param name="pixel1">The first Gray8 pixel value to compare.</param>
        /// <param name="pixel2">The second Gray8 pixel value to compare.</param>
        /// <returns>true if the values of pixel1 and pixel2 are equal; otherwise, false.</returns>
        public static bool Equals(Gray8Pixel pixel1, Gray8Pixel pixel2) => pixel1.Value == pixel2.Value;

        /// <summary>Converts the current 8-bit grayscale pixel to its equivalent 24-bit BGR color representation.</summary>
        /// <returns>A Bgr24Pixel structure where the blue, green, and red components are each set to the value of the current
        /// 8-bit grayscale pixel.</returns>
        public Bgr24Pixel ToBgr24Pixel() => new (Value, Value, Value);

        /// <summary>Converts the current grayscale pixel to a 48-bit BGR pixel representation.</summary>
        /// <returns>A Bgr48Pixel instance where each color channel is derived from the grayscale value of the current pixel.</returns>
        public Bgr48Pixel ToBgr48Pixel()
        {
            // The shift puts the value in the high byte, so 255 becomes 65280 and the low byte is
            // always 0.
            var value = (ushort)(Value << 8);
            return new Bgr48Pixel(value, value, value);
        }

        /// <summary>Converts the current pixel to its 16-bit grayscale equivalent.</summary>
        /// <returns>A Gray16Pixel that represents the pixel in 16-bit grayscale format.</returns>
        public Gray16Pixel ToGray16Pixel() => new ((ushort)(Value << 8));

        /// <summary>Converts the current grayscale pixel to a 32-bit floating-point grayscale pixel.</summary>
        /// <returns>A Gray32FloatPixel instance representing the pixel in 32-bit floating-point grayscale format.</returns>
        public Gray32FloatPixel ToGray32FloatPixel() => new (Value / 255f * Gray32FloatPixel.MaxValue);

        public override string ToString() => Value.ToString();

        /// <summary>Determines whether the specified object is equal to the current Gray8Pixel instance.</summary>
        /// <param name="otherPixel">The object to compare with the current instance. Can be a Gray8Pixel or a byte value.</param>
        /// <returns>true if the specified object is a Gray8Pixel or byte with a value equal to the current Gray8Pixel instance;
        /// otherwise, false.</returns>
        public override bool Equals(object otherPixel)
        {
            if (otherPixel is Gray8Pixel pixel)
                return Value == pixel.Value;

            // Only a boxed byte matches; a boxed int with the same number does not.
            if (otherPixel is byte byteValue)
                return Value == byteValue;

            return false;
        }

        /// <summary>
        /// The byte value is the hash, so the hash is unique per pixel value.
        /// </summary>
        public override int GetHashCode() => Value;

        public IDeepCloneable DeepClone() => this;
    }
}
