using System.Windows.Media;

using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Imaging
{
    /// <summary>Represents a 32-bit color pixel with separate blue, green, red, and alpha channels.</summary>
    /// <remarks>This struct is suitable for high-performance imaging scenarios, such as manipulating bitmap data or interfacing with
    /// graphics APIs that use the BGRA32 pixel format. All color and alpha values are stored as unsigned bytes ranging from 0 to 255. Implements
    /// pixel-related interfaces to support integration with imaging frameworks and deep cloning.</remarks>
    public struct Bgra32Pixel : IPixel
    {
        /// <summary>
        /// MinValue and MaxValue apply to each channel, not to the packed 32-bit value.
        /// </summary>
        public const byte MaxValue = byte.MaxValue;
        public const byte MinValue = byte.MinValue;
        public const bool IsColor = true;
        public const int Size = 4;
        public const int BitsPerPixel = 4 * 8;

        /// <summary>
        /// This links the struct to the WPF Bgra32 format, whose byte order in memory is blue,
        /// green, red, alpha; it matches the field order.
        /// </summary>
        public static readonly PixelFormat PixelFormat = PixelFormats.Bgra32;

        /// <summary>Represents the blue color component of a pixel in an 8-bit color space.</summary>
        public byte Blue;

        /// <summary>Represents the green color component.</summary>
        public byte Green;

        /// <summary>Represents the red color component.</summary>
        public byte Red;

        /// <summary>Represents the alpha component of a pixel's color.</summary>
        public byte Alpha;


        /// <summary>Initializes a new instance of the Bgra32Pixel structure using a single byte value for blue, green, red, 
        /// and alpha channels.</summary>
        /// <param name="value">The byte value to assign to the blue, green, and red channels. The alpha channel is set to 255 (fully opaque).</param>
        public Bgra32Pixel(byte value)
        {
            Blue = Red = Green = value;
            // Alpha is set to opaque so that grey pixels built this way render visibly in WPF.
            Alpha = byte.MaxValue;
        }

        /// <summary>Initializes a new instance of the Bgra32Pixel structure using the specified blue, green, and red color 
        /// values, with alpha set to fully opaque.</summary>
        /// <param name="blue">The blue color component of the pixel. Valid values range from 0 to 255.</param>
        /// <param name="green">The green color component of the pixel. Valid values range from 0 to 255.</param>
        /// <param name="red">The red color component of the pixel. Valid values range from 0 to 255.</param>
        public Bgra32Pixel(byte blue, byte green, byte red)
        {
            Blue = blue;
            Red = red;
            Green = green;
            Alpha = byte.MaxValue;
        }

        /// <summary>Initializes a new instance of the Bgra32Pixel structure with specified blue, green, red, and alpha 
        /// components.</summary>
        /// <param name="blue">The intensity of the blue channel, ranging from 0 (no blue) to 255 (maximum blue).</param>
        /// <param name="green">The intensity of the green channel, ranging from 0 (no green) to 255 (maximum green).</param>
        /// <param name="red">The intensity of the red channel, ranging from 0 (no red) to 255 (maximum red).</param>
        /// <param name="alpha">The opacity of the pixel, ranging from 0 (fully transparent) to 255 (fully opaque).</param>
        public Bgra32Pixel(byte blue, byte green, byte red, byte alpha)
        {
            Blue = blue;
            Red = red;
            Green = green;
            Alpha = alpha;
        }

        /// <summary>Determines whether two Bgra32Pixel instances are equal by comparing their red, green, blue, and alpha 
        /// components.</summary>
        /// <param name="pixel1">The first Bgra32Pixel instance to compare.</param>
        /// <param name="pixel2">The second Bgra32Pixel instance to compare.</param>
        /// <returns>true if the Red, Green, Blue, and Alpha components of pixel1 are equal to those of pixel2; otherwise, false.</returns>
        public static bool operator ==(Bgra32Pixel pixel1, Bgra32Pixel pixel2) =>
            pixel1.Red == pixel2.Red && pixel1.Green == pixel2.Green
                && pixel1.Blue == pixel2.Blue && pixel1.Alpha == pixel2.Alpha;

        /// <summary>Determines whether two Bgra32Pixel instances are not equal based on their color and alpha component values.</summary>
        /// <param name="pixel1">The first pixel to compare.</param>
        /// <param name="pixel2">The second pixel to compare.</param>
        /// <returns>true if the red, green, blue, or alpha components of the two pixels are not equal; otherwise, false.</returns>
        public static bool operator !=(Bgra32Pixel pixel1, Bgra32Pixel pixel2) =>
            pixel1.Red != pixel2.Red || pixel1.Green != pixel2.Green
                || pixel1.Blue != pixel2.Blue || pixel1.Alpha != pixel2.Alpha;

        /// <summary>Determines whether two Bgra32Pixel instances are equal by comparing their red, green, blue, and alpha 
        /// components.</summary>
        /// <param name="pixel1">The first Bgra32Pixel instance to compare.</param>
        /// <param name="pixel2">The second Bgra32Pixel instance to compare.</param>
        /// <returns>true if the Red, Green, Blue, and Alpha components of pixel1 and pixel2 are all equal; otherwise, false.</returns>
        public static bool Equals(Bgra32Pixel pixel1, Bgra32Pixel pixel2) =>
            pixel1.Red == pixel2.Red && pixel1.Green == pixel2.Green
                && pixel1.Blue == pixel2.Blue && pixel1.Alpha == pixel2.Alpha;

        /// <summary>Initializes the properties of the current Bgra32Pixel instance using the specified Bgr24Pixel source.</summary>
        /// <param name="source">The Bgr24Pixel structure containing the blue, green, and red color values to copy. The source is not modified.</param>
        public void InitializeFrom(Bgr24Pixel source)
        {
            Blue = source.Blue;
            Red = source.Red;
            Green = source.Green;
            // A Bgr24 source has no alpha, so the result is always fully opaque.
            Alpha = byte.MaxValue;
        }

        /// <summary>Copies the color and alpha values from the specified Bgra32Pixel instance to this pixel.</summary>
        /// <param name="source">The source pixel whose color and alpha values will be copied to this instance.</param>
        public void InitializeFrom(Bgra32Pixel source)
        {
            Blue = source.Blue;
            Red = source.Red;
            Green = source.Green;
            Alpha = source.Alpha;
        }

        /// <summary>Returns the average of the red, green, and blue color components of the pixel as a byte value.</summary>
        /// <returns>A byte representing the integer average of the pixel's red, green, and blue components.</returns>
        public byte ToByte() => (byte)((Blue + Green + Red) / 3);

        /// <summary>Converts the pixel's RGB color values to a 16-bit unsigned integer representation by computing their average and
        /// left-shifting by 8 bits.</summary>
        /// <returns>A 16-bit unsigned integer derived from the average of the pixel's red, green, and blue components, shifted to
        /// occupy the high byte of the result.</returns>
        public ushort ToUInt16() => (ushort)(((Blue + Green + Red) / 3) << 8);

        /// <summary>Converts the current pixel to an 8-bit grayscale pixel by averaging its red, green, and blue components.</summary>
        /// <returns>An 8-bit grayscale representation of the current pixel, where the value is derived from the average of its color
        /// components.</returns>
        public Gray8Pixel ToGray8Pixel() => new ((byte)((Blue + Green + Red) / 3));

        /// <summary>Converts the pixel to its 16-bit grayscale equivalent.</summary>
        /// <returns>A Gray16Pixel representing the pixel's brightness as a 16-bit value.</returns>
        public Gray16Pixel ToGray16Pixel() => new ((ushort)(((Blue + Green + Red) / 3) << 8));

        /// <summary>Converts the current pixel from BGR24 format to BGR48 format by left-shifting each color channel by 
        /// eight bits.</summary>
        /// <returns>A Bgr48Pixel instance representing the color of the pixel in 48-bit format.</returns>
        public Bgr48Pixel ToBgr48Pixel() => new ((ushort)(Blue << 8), (ushort)(Green << 8), (ushort)(Red << 8));

        public override string ToString()
        {
            // The invariant culture keeps the text identical across locales. Output order is R, G,
            // B, A.
            return string.Format(provider: System.Globalization.CultureInfo.InvariantCulture,
                                 format: "R:{0} G:{1} B:{2} A:{3}",
                                 args: [Red, Green, Blue, Alpha]);
        }

        /// <summary>Determines whether the specified object is equal to the current Bgra32Pixel instance by comparing their 
        /// red, green, blue, and alpha component values.</summary>
        /// <param name="obj">The object to compare with the current instance. Can be a Bgra32Pixel or any other object.</param>
        /// <returns>true if obj is a Bgra32Pixel and all of its red, green, blue, and alpha components are equal to those of the
        /// current instance; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            return obj is Bgra32Pixel pixel
                && Red == pixel.Red
                && Green == pixel.Green
                && Blue == pixel.Blue
                && Alpha == pixel.Alpha;
        }

        /// <summary>Returns a hash code for the current pixel by combining the values of its color channels using a bitwise 
        /// XOR operation.</summary>
        /// <remarks>This method can be used with hash-based collections, such as dictionaries or
        /// hash tables, to efficiently store and retrieve pixel values. Overriding GetHashCode is important when
        /// overriding Equals to maintain the contract that equal objects must have equal hash codes.</remarks>
        /// <returns>An integer hash code representing the pixel's color and alpha channel values.</returns>
        public override int GetHashCode() => Red ^ Green ^ Blue ^ Alpha;

        /// <summary>
        /// Returning the struct copies it, so the clone is independent.
        /// </summary>
        public IDeepCloneable DeepClone() => this;
    }
}
