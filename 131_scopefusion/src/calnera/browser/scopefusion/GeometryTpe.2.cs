/*
 * Lists the three geometry kinds: Line, Quad and Point.
 */
namespace calnera.browser.scopefusion
{
    public enum GeometryTpe
    {
        Line, Quad, Point
    }
}
