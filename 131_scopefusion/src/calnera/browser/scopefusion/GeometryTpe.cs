/*
 * Enumerates three geometry kinds, each pinned to an explicit integer value.
 */
using System.Windows.Threading;

namespace calnera.browser.scopefusion
{
    public enum GeometryTpe
    {
        Line = 0,
        Quad = 1,
        Point = 2,
    };
}
