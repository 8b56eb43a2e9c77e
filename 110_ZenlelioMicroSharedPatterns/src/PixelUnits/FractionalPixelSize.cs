/*
 * Immutable width and height in double precision, both of which must be strictly positive. A
 * PixelSize widens into it implicitly, and ToPixelSizeSafe converts back to whole pixels through
 * PixelSize.CreateSafe.
 */
using System.Diagnostics;
using System.Globalization;

namespace Zenlelio.Micro.SharedPatterns.PixelUnits;

[DebuggerDisplay("({Width}, {Height})")]
public readonly struct FractionalPixelSize : IEquatable<FractionalPixelSize>
{
    public FractionalPixelSize(
        double width,
        double height)
    {
        Check(width);
        Check(height);

        Width = width;
        Height = height;
    }

    public double Width { get; }

    public double Height { get; }

    /// <summary>
    /// A PixelSize created through its constructors has sides of at least 1, so the cast values
    /// pass Check; a default PixelSize has zero sides and makes this throw.
    /// </summary>
    public static implicit operator FractionalPixelSize(PixelSize value)
        => new((int)value.Width, (int)value.Height);

    public static bool operator ==(FractionalPixelSize lhs, FractionalPixelSize rhs)
        => Equals(lhs, rhs);

    public static bool operator !=(FractionalPixelSize lhs, FractionalPixelSize rhs)
        => !(lhs == rhs);

    /// <summary>
    /// Sides below 1 are raised to 1 before rounding, e.g. (0.3, 2.5) becomes (1, 3).
    /// </summary>
    public PixelSize ToPixelSizeSafe()
        => PixelSize.CreateSafe(Width, Height);

    /// <summary>
    /// Compares both sides with double.Equals, so the comparison is exact and has no tolerance.
    /// </summary>
    public bool Equals(FractionalPixelSize other)
        => Width.Equals(other.Width) &&
            Height.Equals(other.Height);

    public override bool Equals(object? obj)
        => obj is FractionalPixelSize other && Equals(other);

    public override int GetHashCode()
        => Width.GetHashCode() ^
           Height.GetHashCode();

    public override string ToString()
        => string.Format(CultureInfo.InvariantCulture, "{0}; {1}", Width, Height);

    /// <summary>
    /// Uses &lt;= 0, so zero throws here as well as negative values, unlike the point check.
    /// </summary>
    private static void Check(double value)
    {
        if (value <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(value), "Width and Height must not be negative.");
        }
    }
}
