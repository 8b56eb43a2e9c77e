using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Imaging;

using System;
using System.Windows.Media;

/// <summary>
/// This is a struct whose primary purpose is to hold a Bgr24Pixel value.
/// </summary>
public struct Bgr24Pixel : IPixel, IDeepCloneable
{
    // Note.  This pixel lays out as BGR in memory, but is generally referred to as RGB
    // since it presents a red value first.

    // BitsPerPixel define the value of a pixel
    public const int Size = 3;
    public const int BitsPerPixel = 24;
    public const byte MaxValue = 255;
    public const byte MinValue = 0;
    public const bool IsColor = true;

    /// <summary>
    /// A pixel format for 24 bits per pixel, RGB.  Uses a byte per pixel for Red, green, and blue.
    /// </summary>
    /// <value>The pixel format.</value>
    [NonSerialized]
    public static readonly PixelFormat PixelFormat = PixelFormats.Bgr24;

    /// <summary>
    /// The layout must match PixelFormats.Bgr24, with blue at the lowest address, because
    /// Accumulate casts raw buffers to this struct.
    /// </summary>
    public byte Blue;
    public byte Green;
    public byte Red;

    public Bgr24Pixel(byte value)
    {
        Blue = Red = Green = value;
    }

    public Bgr24Pixel(byte blue, byte green, byte red)
    {
        Blue = blue;
        Red = red;
        Green = green;
    }

    public byte RedValue => Red;

    public byte GreenValue => Green;

    public byte BlueValue => Blue;

    /// <summary>
    /// checks for inequality
    /// </summary>
    /// <param name="pixel1">the first argument</param>
    /// <param name="pixel2">the second argument</param>
    /// <returns>inequality</returns>
    public static bool operator !=(Bgr24Pixel pixel1, Bgr24Pixel pixel2)
    {
        return pixel1.Red != pixel2.Red || pixel1.Green != pixel2.Green || pixel1.Blue != pixel2.Blue;
    }

    /// <summary>
    /// checks for equality
    /// </summary>
    /// <param name="pixel1">the first argument</param>
    /// <param name="pixel2">the second argument</param>
    /// <returns>equality</returns>
    public static bool operator ==(Bgr24Pixel pixel1, Bgr24Pixel pixel2)
    {
        return pixel1.Red == pixel2.Red && pixel1.Green == pixel2.Green && pixel1.Blue == pixel2.Blue;
    }

   
    public static bool Equals(Bgr24Pixel pixel1, Bgr24Pixel pixel2)
    {
        return pixel1.Red == pixel2.Red && pixel1.Green == pixel2.Green && pixel1.Blue == pixel2.Blue;
    }

    /// <summary>
    /// convert to byte
    /// </summary>
    /// <returns></returns>
    public byte ToByte()
    {
        // The sum is computed in int, so three channels at 255 cannot overflow before the
        // division.
        return (byte)((Blue + Green + Red) / 3);
    }

    /// <summary>
    /// convert to UInt16
    /// </summary>
    /// <returns></returns>
    public ushort ToUInt16()
    {
        // Shifting by 8 maps 255 to 65280 rather than 65535, so full white does not reach the
        // 16-bit maximum.
        return (ushort)((((Blue + Green + Red) / 3) << 8));
    }

    /// <summary>
    /// convert to gray 8 pixel.
    /// </summary>
    /// <returns></returns>
    public Gray8Pixel ToGray8Pixel()
    {
        return new Gray8Pixel((byte)((Blue + Green + Red) / 3));
    }

    /// <summary>
    /// convert to gray 16 pixel
    /// </summary>
    /// <returns></returns>
    public Gray16Pixel ToGray16Pixel()
    {
        return new Gray16Pixel((ushort)(((Blue + Green + Red) / 3) << 8));
    }

    /// <summary>
    /// convert to Bgr48 (RgbPixel i.e. 2 bytes per color channel).
    /// </summary>
    /// <returns></returns>
    public Bgr48Pixel ToBgr48Pixel()
    {
        // Each channel is shifted into the high byte, with the low byte zero, so 255 becomes
        // 65280.
        return new Bgr48Pixel((ushort)(Blue << 8), (ushort)(Green << 8), (ushort)(Red << 8));
    }

    #region Standard overrides

    public override string ToString()
    {
        return $"R:{Red} G:{Green} B:{Blue}";
    }

    public override bool Equals(object? obj)
    {
        if (obj is Bgr24Pixel other)
        {
            return (Red == other.Red) && (Green == other.Green) && (Blue == other.Blue);
        }
        return false;
    }

    public override int GetHashCode()
    {
        // GetHashCode must not be a recursive call to some other overload of GetHashCode
        return Red ^ Green ^ Blue;
    }

    /// <summary>
    /// Deep cloning.
    /// </summary>
    /// <returns></returns>
    public IDeepCloneable DeepClone() => this;

    #endregion
}
