using System;

namespace calnera.ImageAbstraction;

public struct PixelSize : IEquatable<PixelSize>
{
    // Explicit default is a good idea, even in this case.

    public static readonly PixelSize Default = new PixelSize(0, 0, 0, 0);

    /// <summary>
    /// The sizes are expressed in micrometers. For example, 0.001 um is 1 nm and 10000 um is 1 cm.
    /// Only the centimeter entry sets Z.
    /// </summary>
    public static readonly PixelSize NanaMetersPixel = new PixelSize(0.001, 0.001);

    public static readonly PixelSize CentiMetersPixel = new PixelSize(10000.0, 10000.0, 10000.0);

    public static readonly PixelSize MicroMetersPixel = new PixelSize(1, 1);

    public static readonly PixelSize MilliMetersPixel = new PixelSize(1000.0, 1000.0);

    // Gives a new PixelSize struct for modifications or use directly
    public PixelSize() : this(Default)
    {
    }

    // Immutable Deep Copy
    public PixelSize(PixelSize pixelSize) : this(pixelSize.X, pixelSize.Y, pixelSize.Z, pixelSize.Unit)
    {
    }

    public PixelSize(double x, double y) : this(x, y, 0)
    {
    }

    public PixelSize(double x, double y, double z) : this(x, y, z, PhysicalUnit.Micrometer)
    {
    }

    public PixelSize(double x, double y, double z, int unit)
    {
        X = x;
        Y = y;
        Z = z;
        Unit = unit;
    }

    // -------------------------------------------------
    // overrides

    public bool Equals(PixelSize other)
    {
        // Uses exact floating-point equality, so sizes that differ only by rounding are not equal;
        // GetHashCode combines the same four members.
        return X == other.X && Y == other.Y && Z == other.Z && Unit == other.Unit;
    }

    public override bool Equals(object? obj)
    {
        return obj is PixelSize other && Equals(other);
    }

    public static bool operator ==(PixelSize left, PixelSize right)
    {
        return left.Equals(right);
    }

    public static bool operator !=(PixelSize left, PixelSize right)
    {
        return !left.Equals(right);
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(X, Y, Z, Unit);
    }

    public override string ToString()
    {
        return $"[x:{X}, y:{Y}, z:{Z}, unit:{Unit}]";
    }

    // -------------------------------------------------
    // properties

    // what about pixels that are not squared!?
    public double X { get; init; }

    public double Y { get; init; }

    public double Z { get; init; }

    /// <summary>
    /// The smallest edge; a 2D size (Z of zero) takes the smaller of X and Y.
    /// </summary>
    public double Minimum => Z > 0 ? Math.Min(Math.Min(X, Y), Z) : Math.Min(X, Y);

    /// <summary>
    /// Gets the unit - simply litstens enum types in
    /// calnera.ImageAbstraction.PixelDescription (ACH! - move to this file???)
    /// </summary>
    public int Unit { get; init; }
}
