/*
 * Signed integer offset that can be added to or subtracted from a PixelPoint or another vector.
 */
namespace Zenlelio.Micro.SharedPatterns.PixelUnits;

public readonly record struct PixelVector
{
    public PixelVector(
        int x,
        int y)
    {
        X = (PixelMeasure)x;
        Y = (PixelMeasure)y;
    }

    public PixelMeasure X { get; }

    public PixelMeasure Y { get; }

    /// <summary>
    /// Sums the components as PixelMeasure, then casts back to int to call the int constructor.
    /// </summary>
    public static PixelVector operator +(PixelVector lhs, PixelVector rhs)
        => new((int)(lhs.X + rhs.X), (int)(lhs.Y + rhs.Y));

    public static PixelVector operator -(PixelVector lhs, PixelVector rhs)
        => new((int)(lhs.X - rhs.X), (int)(lhs.Y - rhs.Y));

    /// <summary>
    /// Rounds each component half away from zero, e.g. (-1.5, 2.5) gives (-2, 3).
    /// </summary>
    public static PixelVector FromRounded(double x, double y)
        => new((int)PixelMeasure.FromRounded(x), (int)PixelMeasure.FromRounded(y));
}
