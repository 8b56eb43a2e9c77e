using System;

namespace calnera.browser.CameraPanel;

/// <summary>
/// Helper class with different double methods.
/// </summary>
public static class DoubleExtension
{
    /// <summary>
    /// Checks if the given double is nearly equal in a small value epsilon.
    /// </summary>
    /// <param name="a">first double to be compared</param>
    /// <param name="b">second double to be compared</param>
    /// <param name="epsilon">max difference between the two doubles</param>
    public static bool NearlyEqual(this double a, double b, double epsilon)
    {
        // Inclusive bound: a difference equal to epsilon still counts as equal.
        return Math.Abs(a - b) <= epsilon;
    }
}
