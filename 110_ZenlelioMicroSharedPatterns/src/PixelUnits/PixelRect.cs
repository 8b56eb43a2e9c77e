/*
 * Pairs a PixelPoint location with a PixelSize and adds a semicolon-separated text form.
 */
using System.Diagnostics;
using System.Globalization;

namespace Zenlelio.Micro.SharedPatterns.PixelUnits;

/// <summary>
/// Represents a rectangular shape in pixel precision.
/// </summary>
[DebuggerDisplay("(({Location.X},{Location.Y}), ({Size.Width},{Size.Height}))")]
public readonly record struct PixelRect(
    PixelPoint Location,
    PixelSize Size)
{
    /// <summary>
    /// A location of (1, 2) with a size of (3, 4) formats as "1;2;3;4".
    /// </summary>
    public override string ToString()
        => string.Format(CultureInfo.InvariantCulture, "{0};{1};{2};{3}", Location.X, Location.Y, Size.Width, Size.Height);
}
