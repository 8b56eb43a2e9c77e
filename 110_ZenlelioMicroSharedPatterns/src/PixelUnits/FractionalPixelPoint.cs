/*
 * Immutable point with double coordinates that may not be negative, serving as the fractional form
 * of PixelPoint. A PixelPoint widens into it implicitly, and ToPixelPointSafe rounds it back to
 * whole pixels.
 */
using System.Diagnostics;
using System.Globalization;

namespace Zenlelio.Micro.SharedPatterns.PixelUnits;

[DebuggerDisplay("({X}, {Y})")]
public readonly struct FractionalPixelPoint : IEquatable<FractionalPixelPoint>
{
    public FractionalPixelPoint(
        double x,
        double y)
    {
        Check(x);
        Check(y);

        X = x;
        Y = y;
    }

    public double X { get; }

    public double Y { get; }

    /// <summary>
    /// Each PixelMeasure is cast to int first; a PixelPoint with a negative coordinate makes the
    /// constructor throw.
    /// </summary>
    public static implicit operator FractionalPixelPoint(PixelPoint value)
        => new((int)value.X, (int)value.Y);

    /// <summary>
    /// Binds to the static object.Equals, which boxes both operands and reaches the typed Equals
    /// through the override.
    /// </summary>
    public static bool operator ==(FractionalPixelPoint lhs, FractionalPixelPoint rhs)
        => Equals(lhs, rhs);

    public static bool operator !=(FractionalPixelPoint lhs, FractionalPixelPoint rhs)
        => !(lhs == rhs);

    /// <summary>
    /// Rounds each coordinate half away from zero, e.g. (2.5, 3.4) becomes (3, 3); a coordinate
    /// outside the int range throws OverflowException.
    /// </summary>
    public PixelPoint ToPixelPointSafe()
        => PixelPoint.FromRounded(X, Y);

    public bool Equals(FractionalPixelPoint other)
        => X.Equals(other.X) &&
            Y.Equals(other.Y);

    public override bool Equals(object? obj)
        => obj is FractionalPixelPoint other && Equals(other);

    /// <summary>
    /// XOR is symmetric, so (a, b) and (b, a) produce the same hash.
    /// </summary>
    public override int GetHashCode()
        => X.GetHashCode() ^
           Y.GetHashCode();

    public override string ToString()
        => string.Format(CultureInfo.InvariantCulture, "{0}; {1}", X, Y);

    /// <summary>
    /// Zero passes this check; only values below zero throw.
    /// </summary>
    private static void Check(double value)
    {
        if (value < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(value), "X and Y must not be negative.");
        }
    }
}
