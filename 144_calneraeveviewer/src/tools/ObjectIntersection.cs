/*
 * Holds an immutable description of an object hit by a pick: its id, name, colour, hit point,
 * distance and the plane stored with it. Every value is set only in the constructor.
 */
using System.Drawing;
using calnera.objectstore.math;

namespace calnera.eveviewer.tools;

internal class ObjectIntersection
{
    public long ObjectId { get; private set; }
    public string ObjectName { get; private set; }
    public Color ObjectColor { get; private set; }
    public Point3D Intersection { get; private set; }
    public float IntersectionDistance { get; private set; }
    public IntersectionPlane SplittingWindow { get; private set; }

    public ObjectIntersection(long id, string name, Color objectColor, Point3D intersection, float distance, IntersectionPlane plane)
    {
        ObjectId = id;
        ObjectName = name;
        ObjectColor = objectColor;
        Intersection = intersection;
        IntersectionDistance = distance;
        SplittingWindow = plane;
    }

    /// <summary>
    /// Only the id appears in the text form. Name, colour and position are left out.
    /// </summary>
    public override string ToString()
    {
        string result = string.Format("Id: {0}", ObjectId);
        return result;
    }
}
