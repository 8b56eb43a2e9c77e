/*
 * Adds a check reporting whether any X, Y or Z component of a System.Numerics vector is NaN or
 * infinite.
 */
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace calnera.browser.CameraPanel;

public static class Vector3Extension
{
    public static bool HasNaNOrInfinityValue(this Vector3 v)
    {
        return new List<double>(3) { v.X, v.Y, v.Z }.Any(d => double.IsNaN(d) || double.IsInfinity(d));
    }
}
