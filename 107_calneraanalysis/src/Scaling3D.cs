using System;
using System.Runtime.CompilerServices;
using calnera.ImageAbstraction;

namespace calnera.analysis;

/// <summary>
/// Represents a scaling in voxel-sizes to be applied to the content of an image or an extent.
/// </summary>
/// <param name="X"></param>
/// <param name="Y"></param>
/// <param name="Z"></param>
[CollectionBuilder(typeof(Scaling3D), nameof(Create))]
public sealed record Scaling3D(float X, float Y, float Z) : Tuple3D<float>(X, Y, Z)
{
    public static Scaling3D Create(ReadOnlySpan<float> values)
    {
        if (values.Length != 3)
        {
            throw new ArgumentException("Collection must contain exactly 3 elements.", nameof(values));
        }

        return new Scaling3D(values[0], values[1], values[2]);
    }

    /// <summary>
    /// A scale must be finite and nonzero.
    /// </summary>
    private static bool IsValid(float value) => !float.IsNaN(value) && !float.IsInfinity(value) && !value.Equals(0);
}
