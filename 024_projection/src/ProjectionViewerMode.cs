/*
 * Viewer display modes numbered from one; the default value zero names no mode.
 */
namespace projection
{
    internal enum ProjectionViewerMode
    {
        Projection = 1,
        Orthoslice = 2,
        Sectional = 3
    }
}
