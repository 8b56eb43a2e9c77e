/*
 * Integer pixel point whose two PixelMeasure coordinates carry no sign restriction. It can be
 * shifted by a PixelVector or built from doubles by rounding each axis.
 */
using System.Diagnostics;
using System.Globalization;

namespace Zenlelio.Micro.SharedPatterns.PixelUnits;

[DebuggerDisplay("({X}, {Y})")]
public readonly record struct PixelPoint(
    PixelMeasure X,
    PixelMeasure Y)
{
    public PixelPoint(int x, int y)
        : this((PixelMeasure)x, (PixelMeasure)y)
    {
        //*Void Constructor*//
    }

    /// <summary>
    /// Works per axis, e.g. (2, 3) + (-1, 4) gives (1, 7).
    /// </summary>
    public static PixelPoint operator +(PixelPoint lhs, PixelVector rhs)
        => new(lhs.X + rhs.X, lhs.Y + rhs.Y);

    public static PixelPoint operator -(PixelPoint lhs, PixelVector rhs)
        => new(lhs.X - rhs.X, lhs.Y - rhs.Y);

    public static PixelPoint FromRounded(double x, double y)
        => new(PixelMeasure.FromRounded(x), PixelMeasure.FromRounded(y));

    /// <summary>
    /// Has no space after the separator, e.g. "1;7".
    /// </summary>
    public override string ToString()
        => string.Format(CultureInfo.InvariantCulture,"{0};{1}", X, Y);
}
