/*
 * Defines integer codes for geometry kinds, numbered 1 through 13 with no gaps and no zero code.
 * Being const, they are compiled into callers.
 */
namespace calnera.objectstore.geometry;

public static class GeometryTypes
{
    public const int Point  = 0x01;
    public const int Line2D = 0x02;
    public const int OrthogonalPolygon = 0x03;
    public const int Ellipse = 0x04;
    public const int Rectangle = 0x05;
    public const int Line3D = 0x06;
    public const int RegionMask = 0x07;
    public const int PointF = 0x08;
    public const int Polygon = 0x09;
    public const int Measure2D = 0x0a;
    public const int Measure3D = 0x0b;
    public const int BoundingBox = 0x0c;
    public const int MultiMarker = 0x0d;
}
