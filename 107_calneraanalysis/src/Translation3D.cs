using System;
using System.Runtime.CompilerServices;
using calnera.ImageAbstraction;

namespace calnera.analysis;

/// <summary>
/// Represents a translation (positional shift) in micrometer to be applied to the content of an image or an extent.
/// </summary>
/// <param name="X"></param>
/// <param name="Y"></param>
/// <param name="Z"></param>
[CollectionBuilder(typeof(Translation3D), nameof(Create))]
public sealed record Translation3D(float X, float Y, float Z) : Tuple3D<float>(X, Y, Z)
{
    public static Translation3D Create(ReadOnlySpan<float> values)
    {
        if (values.Length != 3)
        {
            throw new ArgumentException("Collection must contain exactly 3 elements.", nameof(values));
        }

        return new Translation3D(values[0], values[1], values[2]);
    }

    /// <summary>
    /// Unlike a scale, zero is a valid shift; only NaN and infinity are rejected.
    /// </summary>
    private static bool IsValid(float value) => !float.IsNaN(value) && !float.IsInfinity(value);
}
