/*
 * Wraps a signed int pixel count in a comparable record struct that supports addition, subtraction
 * and rounding from double. The conversion to int is implicit, while conversions from int and from
 * double need an explicit cast; a cast from double rounds through FromRounded.
 */
using System.Diagnostics;
using System.Globalization;

namespace Zenlelio.Micro.SharedPatterns.PixelUnits;

/// <summary>
/// Represents a pixel measure as signed 32-bit integer.
/// </summary>
[DebuggerDisplay("{Value}")]
public readonly record struct PixelMeasure(int Value) : IComparable<PixelMeasure>
{
    public static readonly PixelMeasure One = new(1);

    /// <summary>
    /// This implicit conversion is what makes comparisons against int literals compile, such as
    /// value &lt; 1 in PixelSize.
    /// </summary>
    public static implicit operator int(PixelMeasure pixelMeasure)
        => pixelMeasure.Value;

    public static explicit operator PixelMeasure(int value)
        => new(value);

    public static explicit operator PixelMeasure(double value)
        => FromRounded(value);

    public static PixelMeasure operator +(PixelMeasure lhs, PixelMeasure rhs)
        => new PixelMeasure(lhs.Value + rhs.Value);

    public static PixelMeasure operator -(PixelMeasure lhs, PixelMeasure rhs)
        => new PixelMeasure(lhs.Value - rhs.Value);

    /// <summary>
    /// Every comparison operator delegates to CompareTo, which compares the wrapped ints.
    /// </summary>
    public static bool operator <(PixelMeasure lhs, PixelMeasure rhs)
        => lhs.CompareTo(rhs) < 0;

    public static bool operator <=(PixelMeasure lhs, PixelMeasure rhs)
        => lhs.CompareTo(rhs) <= 0;

    public static bool operator >(PixelMeasure lhs, PixelMeasure rhs)
        => lhs.CompareTo(rhs) > 0;

    public static bool operator >=(PixelMeasure lhs, PixelMeasure rhs)
        => lhs.CompareTo(rhs) >= 0;

    /// <summary>
    /// AwayFromZero sends 2.5 to 3 and -2.5 to -3, whereas banker's rounding gives 2 and -2; the
    /// checked cast throws OverflowException for results outside the int range and for NaN.
    /// </summary>
    public static PixelMeasure FromRounded(double value)
        => new(checked((int)Math.Round(value, MidpointRounding.AwayFromZero)));

    public override string ToString()
        => Value.ToString(CultureInfo.InvariantCulture);

    public int CompareTo(PixelMeasure other)
        => Value.CompareTo(other.Value);
}
