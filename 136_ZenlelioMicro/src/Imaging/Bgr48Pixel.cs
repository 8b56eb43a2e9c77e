using System.Globalization;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Imaging;

/// <summary>
/// This is a struct whose primary purpose is to hold a Bgr48Pixel value.
/// </summary>
public struct Bgr48Pixel : IPixel, IDeepCloneable
{
    // BitsPerPixel define the value of a pixel
    public const int Size = 3 * 2;
    /// <summary>
    /// There are three 16-bit channels stored blue, green, red in that field order, which sets the
    /// 6-byte memory layout.
    /// </summary>
    public const int BitsPerPixel = 48;
    public const ushort MaxValue = 65535;
    public const ushort MinValue = 0;
    public const bool IsColor = true;
    public ushort Blue;

    public ushort Green;

    public ushort Red;

    public Bgr48Pixel(ushort value)
    {
        Blue = Red = Green = value;
    }

    public Bgr48Pixel(ushort blue, ushort green, ushort red)
    {
        Blue = blue;
        Red = red;
        Green = green;
    }

    public ushort RedValue => Red;

    public ushort GreenValue => Green;

    public ushort BlueValue => Blue;

    /// <summary>
    /// checks for equality
    /// </summary>
    /// <param name="v1">the first argument</param>
    /// <param name="v2">the second argument</param>
    /// <returns>equality</returns>
    public static bool operator ==(Bgr48Pixel v1, Bgr48Pixel v2)
    {
        return v1.Red == v2.Red && v1.Green == v2.Green && v1.Blue == v2.Blue;
    }

    /// <summary>
    /// checks for inequality
    /// </summary>
    /// <param name="v1">the first argument</param>
    /// <param name="v2">the second argument</param>
    /// <returns>inequality</returns>
    public static bool operator !=(Bgr48Pixel v1, Bgr48Pixel v2)
    {
        return v1.Red != v2.Red || v1.Green != v2.Green || v1.Blue != v2.Blue;
    }

    /// <summary>
    /// obligatory instance comparison.
    /// </summary>
    /// <param name="v1">The v1.</param>
    /// <param name="v2">The v2.</param>
    /// <returns></returns>
    public static bool Equals(Bgr48Pixel v1, Bgr48Pixel v2)
    {
        return v1.Red == v2.Red && v1.Green == v2.Green && v1.Blue == v2.Blue;
    }

    /// <summary>
    /// convert to byte.
    /// </summary>
    /// <returns></returns>
    public byte ToByte()
    {
        // The sum of three ushorts is computed in int, so it holds up to 196605 without overflow.
        // The high byte of the average is then kept, so 65535 becomes 255.
        return (byte)(((Blue + Green + Red) / 3) >> 8);
    }

    /// <summary>
    /// convert to unit16.
    /// </summary>
    /// <returns></returns>
    public ushort ToUInt16()
    {
        return (ushort)((Blue + Green + Red) / 3);
    }

    /// <summary>
    /// convert to Bgr24.
    /// </summary>
    /// <returns></returns>
    public Bgr24Pixel ToBgr24Pixel()
    {
        // Each channel keeps only its high byte, which drops the low 8 bits of precision.
        return new Bgr24Pixel((byte)(Blue >> 8), (byte)(Green >> 8), (byte)(Red >> 8));
    }

    /// <summary>
    /// convert to gray 8.
    /// </summary>
    /// <returns></returns>
    public Gray8Pixel ToGray8Pixel()
    {
        return new Gray8Pixel((byte)(((Blue + Green + Red) / 3) >> 8));
    }

    /// <summary>
    /// convert to gray 16.
    /// </summary>
    /// <returns></returns>
    public Gray16Pixel ToGray16Pixel()
    {
        return new Gray16Pixel((ushort)((Blue + Green + Red) / 3));
    }

    #region Standard overrides

    /// <summary>
    /// returns a string representation of structure.
    /// </summary>
    /// <returns>string representation of structure</returns>
    public override string ToString()
    {
        // InvariantCulture keeps the text the same across different locales.
        return string.Format(CultureInfo.InvariantCulture, "R:{0} G:{1} B:{2}", Red, Green, Blue);
    }

    /// <summary>
    /// simple equality.
    /// </summary>
    /// <param name="otherPixel">The other pixel.</param>
    /// <returns>equality</returns>
    public override bool Equals(object? otherPixel)
    {
        if (otherPixel is Bgr48Pixel)
        {
            Bgr48Pixel rhs = (Bgr48Pixel)otherPixel;
            return (Red == rhs.Red) && (Green == rhs.Green) && (Blue == rhs.Blue);
        }

        return false;
    }

    /// <summary>
    /// necesary for well-behavedness.  XORs the color channels.
    /// </summary>
    /// <returns></returns>
    public override int GetHashCode()
    {
        // GetHashCode must not be a recursive call to some other overload of GetHashCode
        return (int)(Red ^ Green ^ Blue);
    }

    ///<summary>
    /// Deep cloning.
    ///</summary>
    /// <returns></returns>
    public IDeepCloneable DeepClone() => this;
    #endregion
}
