using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;


namespace calnera.objectstore.commands
{
    /// <summary>
    /// None is 0, so default(GeometryPreprocessingMode) means no preprocessing. The values are set
    /// explicitly so they stay fixed if members are reordered.
    /// </summary>
    public enum GeometryPreprocessingMode
    {
        None = 0,
        Merge = 1,
        MergeAndInterpolate = 2,
        SharpOutlines = Merge, PreventSelfIntersections = MergeAndInterpolate, // the draw tool's (109) names: with interpolation prevented a plane's outlines are only merged, else also interpolated between the drawn planes
    }
}
