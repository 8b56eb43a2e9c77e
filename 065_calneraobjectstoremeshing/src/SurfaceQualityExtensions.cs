/*
 * Orders two qualities by enum value, returning 0 when they are equal.
 */
using System;

namespace calnera.objectstore.meshing;

public static class SurfaceQualityExtensions
{
    public static int Compare(this SurfaceQuality a, SurfaceQuality b) => a == b ? 0 : a.CompareTo(b);
}
