/*
 * Integer pixel size whose constructors require each side to be at least 1. CreateSafe turns
 * doubles into a valid size by clamping before rounding. The Limit methods clamp each side
 * separately through the LimitTo helpers and build the result through the checking constructor, so
 * the rule holds there too.
 */
using System.Diagnostics;
using System.Globalization;
using Zenlelio.Micro.SharedPatterns.CSharpUtils;

namespace Zenlelio.Micro.SharedPatterns.PixelUnits;

/// <summary>
/// Represents pixels sizes.
/// </summary>
[DebuggerDisplay("({Width}, {Height})")]
public readonly record struct PixelSize
{
    public static readonly PixelSize OneSquared = new PixelSize(1, 1);

    /// <summary>
    /// Check runs only in the constructors; default(PixelSize) bypasses them and holds zero width
    /// and height.
    /// </summary>
    public PixelSize(
        PixelMeasure width,
        PixelMeasure height)
    {
        Check(width);
        Check(height);

        Width = width;
        Height = height;
    }

    public PixelSize(
        int width,
        int height)
        : this((PixelMeasure)width, (PixelMeasure)height)
    {
        //*Void Constructor*//
    }

    public PixelMeasure Width { get; }

    public PixelMeasure Height { get; }

    /// <summary>
    /// Clamping before rounding keeps small or negative inputs from rounding down to 0, e.g. (0.4,
    /// 2.5) gives (1, 3) and (-5, 7.49) gives (1, 7).
    /// </summary>
    public static PixelSize CreateSafe(double width, double height)
    {
        return FromRounded(
            width: Math.Max(1, width),
            height: Math.Max(1, height));
    }

    public static PixelSize Square(int value) => new(value, value);

    /// <summary>
    /// Width is limited against the widths and height against the heights; the combined result is
    /// still validated by Check.
    /// </summary>
    public PixelSize LimitMinMax(PixelSize min, PixelSize max) => new(
        width: Width.LimitTo(min.Width, max.Width),
        height: Height.LimitTo(min.Height, max.Height));

    public PixelSize LimitMin(PixelSize min) => new(
        width: Width.LimitToAtLeast(min.Width),
        height: Height.LimitToAtLeast(min.Height));

    public PixelSize LimitMax(PixelSize max) => new(
        width: Width.LimitToAtMost(max.Width),
        height: Height.LimitToAtMost(max.Height));

    public override string ToString()
        => string.Format(CultureInfo.InvariantCulture, "{0};{1}", Width, Height);

    /// <summary>
    /// Kept private so that doubles enter only through CreateSafe, which clamps them first.
    /// </summary>
    private static PixelSize FromRounded(double width, double height)
        => new(PixelMeasure.FromRounded(width), PixelMeasure.FromRounded(height));

    private static void Check(PixelMeasure value)
    {
        // The PixelMeasure converts implicitly to int for this comparison.
        if (value < 1)
        {
            throw new ArgumentOutOfRangeException(nameof(value), "Width and Height must not be smaller than 1.");
        }
    }
}
