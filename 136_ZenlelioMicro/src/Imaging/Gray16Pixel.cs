using System;
using System.Windows.Media;

using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Imaging
{
    /// <summary>Represents a 16-bit grayscale pixel value with support for comparison and numeric constants.</summary>
    /// <remarks>The Gray16Pixel struct provides a lightweight, value-based representation of a 16-bit grayscale pixel,
    /// suitable for high-performance image processing scenarios. It supports standard comparison operators and offers
    /// constants for the minimum and maximum possible values.</remarks>
    public struct Gray16Pixel : IPixel
    {
        public const ushort MaxValue = ushort.MaxValue;
        public const ushort MinValue = ushort.MinValue;
        public const bool IsColor = false;

        /// <summary>
        /// Size is 2 bytes per pixel, matching WPF Gray16.
        /// </summary>
        public const int Size = sizeof(UInt16);

        public static readonly PixelFormat PixelFormat = PixelFormats.Gray16;

        /// <summary>Represents the grayscale value of the pixel, where 0 is black and 65535 is white.</summary>
        public ushort Value;


        /// <summary>Initializes a new instance of the Gray16Pixel structure with the specified grayscale value.</summary>
        /// <param name="value">The grayscale value of the pixel. Valid values range from 0 to 65535, where 0 represents black
        /// and 65535 represents white.</param>
        public Gray16Pixel(ushort value)
        {
            Value = value;
        }

        /// <summary>Determines whether two Gray16Pixel values are equal.</summary>
        /// <param name="w1">The first Gray16Pixel to compare.</param>
        /// <param name="w2">The second Gray16Pixel to compare.</param>
        /// <returns>true if the values of w1 and w2 are equal; otherwise, false.</returns>
        public static bool operator ==(Gray16Pixel w1, Gray16Pixel w2) => w1.Value == w2.Value;

        /// <summary>Determines whether two 16-bit grayscale pixel values are not equal.</summary>
        /// <param name="w1">The first 16-bit grayscale pixel to compare.</param>
        /// <param name="w2">The second 16-bit grayscale pixel to compare.</param>
        /// <returns>true if the pixel values are not equal; otherwise, false.</returns>
        public static bool operator !=(Gray16Pixel w1, Gray16Pixel w2) => !(w1.Value == w2.Value);

        /// <summary>Determines whether the first 16-bit grayscale pixel has a value greater than the second.</summary>
        /// <param name="w1">The first 16-bit grayscale pixel to compare.</param>
        /// <param name="w2">The second 16-bit grayscale pixel to compare.</param>
        /// <returns>true if the value of w1 is greater than the value of w2; otherwise, false.</returns>
        public static bool operator >(Gray16Pixel w1, Gray16Pixel w2) => w1.Value > w2.Value;

        /// <summary>Represents a 16-bit grayscale pixel value and provides comparison operators.</summary>
        /// <param name="w1">The first 16-bit grayscale pixel to compare.</param>
        /// <param name="w2">The second 16-bit grayscale pixel to compare.</param>
        /// <returns>true if the value of w1 is greater than or equal to the value of w2; otherwise, false.</returns>
        public static bool operator >=(Gray16Pixel w1, Gray16Pixel w2) => w1.Value >= w2.Value;

        /// <summary>Determines whether the first Gray16Pixel value is less than the second.</summary>
        /// <param name="w1">The first Gray16Pixel to compare.</param>
        /// <param name="w2">The second Gray16Pixel to compare.</param>
        /// <returns>true if the value of w1 is less than the value of w2; otherwise, false.</returns>
        public static bool operator <(Gray16Pixel w1, Gray16Pixel w2) => w1.Value < w2.Value;

        /// <summary>Represents a 16-bit grayscale pixel value with comparison capabilities.</summary>
        /// <param name="w1">The first 16-bit grayscale pixel to compare.</param>
        /// <param name="w2">The second 16-bit grayscale pixel to compare.</param>
        /// <returns>true if the value of w1 is less than or equal to the value of w2; otherwise, false.</returns>
        public static bool operator <=(Gray16Pixel w1, Gray16Pixel w2) => w1.Value <= w2.Value;

        /// <summary>Determines whether two 16-bit grayscale pixel values are equal.</summary>
        /// <param name="w1">The first 16-bit grayscale pixel to compare.</param>
        /// <param name="w2">The second 16-bit grayscale pixel to compare.</param>
        /// <returns>true if the pixel values are equal; otherwise, false.</returns>
        public static bool Equals(Gray16Pixel w1, Gray16Pixel w2) => w1.Value == w2.Value;

        /// <summary>Converts the current 16-bit grayscale pixel value to a 24-bit BGR color pixel, mapping the grayscale 
        /// value to each color channel.</summary>
        /// <returns>A Bgr24Pixel structure where the blue, green, and red components are each equal to the high byte of the
        /// current pixel's grayscale value.</returns>
        public Bgr24Pixel ToBgr24Pixel()
        {
            // Only the high byte is kept, so the conversion truncates rather than rounds: 0x12FF
            // gives 0x12.
            var value = (byte)(Value >> 8);
            return new Bgr24Pixel(value, value, value);
        }

        /// <summary>Converts the current grayscale pixel to its equivalent Bgr48Pixel representation.</summary>
        /// <returns>A Bgr48Pixel that represents the grayscale value replicated across the red, green, and blue components.</returns>
        public Bgr48Pixel ToBgr48Pixel() => new (Value);

        /// <summary>Converts the current 16-bit grayscale pixel value to an 8-bit grayscale pixel by extracting the most 
        /// significant byte.</summary>
        /// <returns>A Gray8Pixel instance representing the most significant byte of the 16-bit grayscale value.</returns>
        public Gray8Pixel ToGray8Pixel()
        {
            var value = (byte)(Value >> 8);
            return new Gray8Pixel(value);
        }

        /// <summary>Converts the current 16-bit grayscale pixel value to a 32-bit floating-point grayscale pixel.</summary>
        /// <returns>A Gray32FloatPixel representing the normalized floating-point value of the current pixel, where the result ranges 
        /// from 0.0 (black) to the maximum float value (white).</returns>
        public Gray32FloatPixel ToGray32FloatPixel()
        {
            // This maps the full ushort range onto the whole float range: 65535 gives
            // float.MaxValue and 1 gives about 5.2e33. It is not a scale from 0 to 1.
            var value = (float)(Value / (float)MaxValue * float.MaxValue);
            return new Gray32FloatPixel(value);
        }

        public override string ToString() => Value.ToString();

        /// <summary>Determines whether the specified object is equal to the current Gray16Pixel instance.</summary>
        /// <param name="otherPixel">The object to compare with the current instance. This can be a Gray16Pixel or a ushort.</param>
        /// <returns>true if the specified object is a Gray16Pixel with an equal value, or a ushort with a value equal to the
        /// current pixel; otherwise, false.</returns>
        public override bool Equals(object otherPixel)
        {
            if (otherPixel is Gray16Pixel pixel)
                return Value == pixel.Value;

            // Equality also accepts a boxed ushort. A boxed int with the same number does not
            // match, because the type test requires ushort exactly.
            if (otherPixel is ushort uShortValue)
                return Value == uShortValue;

            return false;
        }

        /// <summary>
        /// The value itself is the hash, so distinct pixels never collide.
        /// </summary>
        public override int GetHashCode() => Value;

        public IDeepCloneable DeepClone() => this;
    }
}
