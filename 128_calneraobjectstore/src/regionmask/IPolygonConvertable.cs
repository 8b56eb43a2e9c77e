/*
 * Declares conversion of a shape into polygons, taking an outline switch and a cancellation token.
 */
using calnera.objectstore.geometry;
using System.Threading;

namespace calnera.objectstore.regionmask;

public interface IPolygonConvertable
{
    Polygon[] ToPolygons(bool outline, CancellationToken monitor);
}
