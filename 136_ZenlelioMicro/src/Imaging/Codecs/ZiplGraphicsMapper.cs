/*
 * Converts fill styles and line-ending styles in both directions between the graphics library's
 * enums and the two nested Zipl enums. Each method is a single switch, and values without a named
 * case fall to a default branch: Solid for fills, Flat or None for line endings. The fill mapping
 * pairs the seven named styles one to one, so they survive a round trip. The line-ending mapping
 * is lossy, because several graphics styles share one marker type.
 */
namespace Zenlelio.Micro.Imaging.Codecs;

using Zenlelio.Micro.Graphics;

internal static class ZiplGraphicsMapper
{
    /// <summary>
    /// Any ZiplFillStyle without a named case maps to FillStyle.Solid, including Solid itself and
    /// integers outside the enum cast to it. ForwardDiagonal becomes DownwardsDiagonal and
    /// BackwardDiagonal becomes UpwardsDiagonal, and the reverse method pairs them the same way, so
    /// diagonal direction is kept on a round trip.
    /// </summary>
    internal static FillStyle FillStyleFromZiplFillStyle(ZiplFillStyle zviFillStyle)
    {
        switch (zviFillStyle)
        {
            case ZiplFillStyle.None:
                return FillStyle.None;
            case ZiplFillStyle.Horizontal:
                return FillStyle.HorizontalLine;
            case ZiplFillStyle.Vertical:
                return FillStyle.VerticalLine;
            case ZiplFillStyle.ForwardDiagonal:
                return FillStyle.DownwardsDiagonal;
            case ZiplFillStyle.BackwardDiagonal:
                return FillStyle.UpwardsDiagonal;
            case ZiplFillStyle.Cross:
                return FillStyle.Cross;
            case ZiplFillStyle.DiagCross:
                return FillStyle.DiagonalCross;
            default:
                return FillStyle.Solid;
        }
    }

    /// <summary>
    /// Inverse of the method above: any FillStyle without a named case, Solid among them, yields
    /// ZiplFillStyle.Solid.
    /// </summary>
    internal static ZiplFillStyle ZiFillStyleFromFillStyle(FillStyle fillStyle)
    {
        switch (fillStyle)
        {
            case FillStyle.None:
                return ZiplFillStyle.None;
            case FillStyle.HorizontalLine:
                return ZiplFillStyle.Horizontal;
            case FillStyle.VerticalLine:
                return ZiplFillStyle.Vertical;
            case FillStyle.DownwardsDiagonal:
                return ZiplFillStyle.ForwardDiagonal;
            case FillStyle.UpwardsDiagonal:
                return ZiplFillStyle.BackwardDiagonal;
            case FillStyle.Cross:
                return ZiplFillStyle.Cross;
            case FillStyle.DiagonalCross:
                return ZiplFillStyle.DiagCross;
            default:
                return ZiplFillStyle.Solid;
        }
    }

    /// <summary>
    /// A marker code not in the enum, for example 3, takes the default branch and becomes Flat, the
    /// same result as None.
    /// </summary>
    internal static LineEndingsStyle LineEndingsStyleFromZiplMarkerType(ZiplMarkerType markerType)
    {
        switch (markerType)
        {
            case ZiplMarkerType.None:
                return LineEndingsStyle.Flat;
            case ZiplMarkerType.OpenArrow:
                return LineEndingsStyle.OpenArrow;
            case ZiplMarkerType.Bar:
                return LineEndingsStyle.SmallBar;
            case ZiplMarkerType.ClosedArrow:
                return LineEndingsStyle.ClosedArrow;
            default:
                return LineEndingsStyle.Flat;
        }
    }

    /// <summary>
    /// Round and OpenReverseArrow become None, and LargeBar becomes Bar. Mapping back therefore
    /// gives Flat or SmallBar rather than the style that was passed in.
    /// </summary>
    internal static ZiplMarkerType ZiplMarkerTypeFromLineEndingsStyle(LineEndingsStyle endingStyle)
    {
        switch (endingStyle)
        {
            case LineEndingsStyle.Flat:
            case LineEndingsStyle.Round:
                return ZiplMarkerType.None;
            case LineEndingsStyle.SmallBar:
            case LineEndingsStyle.LargeBar:
                return ZiplMarkerType.Bar;
            case LineEndingsStyle.OpenArrow:
                return ZiplMarkerType.OpenArrow;
            case LineEndingsStyle.ClosedArrow:
                return ZiplMarkerType.ClosedArrow;
            case LineEndingsStyle.OpenReverseArrow:
                return ZiplMarkerType.None;
            default:
                return ZiplMarkerType.None;
        }
    }

    /// <summary>
    /// Each member has an explicit value, so reordering the members does not change what they are
    /// worth.
    /// </summary>
    internal enum ZiplFillStyle
    {
        Solid = 0,
        None = 1,
        Horizontal = 2,
        Vertical = 3,
        ForwardDiagonal = 4,
        BackwardDiagonal = 5,
        Cross = 6,
        DiagCross = 7
    }

    /// <summary>
    /// The values are sparse (0, 5, 6, 8), and the mapper names only these four. Any other integer
    /// goes through the default branches.
    /// </summary>
    internal enum ZiplMarkerType
    {
        None = 0,
        OpenArrow = 5,
        Bar = 6,
        ClosedArrow = 8
    }
}
