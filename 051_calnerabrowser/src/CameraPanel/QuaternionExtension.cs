/*
 * Extension checks for WPF Media3D and System.Numerics quaternions: whether any component is NaN
 * or infinite, and whether two quaternions are nearly equal as rotations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;


namespace calnera.browser.CameraPanel;

public static class QuaternionExtension
{
    public static bool HasNaNOrInfinityValue(this Quaternion q)
    {
        return new List<double>(4) { q.X, q.Y, q.Z, q.W }.Any(d => double.IsNaN(d) || double.IsInfinity(d));
    }

    public static bool HasNaNOrInfinityValue(this System.Numerics.Quaternion q)
    {
        return new List<double>(4) { q.X, q.Y, q.Z, q.W }.Any(d => double.IsNaN(d) || double.IsInfinity(d));
    }

    public static bool IsAlmostEqualTo(this System.Numerics.Quaternion q1, System.Numerics.Quaternion q2, double eps = 0.00001)
    {
        // For unit quaternions an absolute dot product near 1 means they match up to sign, so q
        // and -q count as equal.
        return Math.Abs(Math.Abs(System.Numerics.Quaternion.Dot(q1, q2)) - 1) < eps;
    }
}
