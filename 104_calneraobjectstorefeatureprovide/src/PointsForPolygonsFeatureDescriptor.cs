/*
 * Turns the geometry of 3D line objects and segment objects into coordinate text for
 * PointsForPolygonsFeature. Each Line3DGeometry of a line object yields one parenthesised point
 * list. Each region-mask slice of a segment object yields one entry: RegionMaskToPolygonBuilder
 * builds its polygons, each written as a contour plus holes, and the slice key becomes the z
 * coordinate of every point. Each helper ends its pieces with ", " and strips the last two
 * characters, so the nesting depends on that exact suffix.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using calnera.objectstore.features;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;

namespace calnera.objectstore.featureprovider;

public class PointsForPolygonsFeatureDescriptor : FeatureDescriptor<PointsForPolygonsFeature>
{
    public const string ID = "calnera.analysis.features.points";

    public PointsForPolygonsFeatureDescriptor() :
        base(ID, "Well-Known Text Representation")
    {
    }

    public override string Group => "Segments";

    public override ObjectParts GetRequiredParts()
    {
        // Requests the remaining object parts as well as the geometry, unlike the pixel
        // descriptors, which ask for geometry only.
        return ObjectParts.Geometry | ObjectParts.Rest;
    }

    public override bool IsObjectSupported(byte objectTypeID)
    {
        if (objectTypeID == (byte)ObjectTypes.Segment || objectTypeID == (byte)ObjectTypes.Line3D)
        {
            return true;
        }

        return false;
    }

    public override PointsForPolygonsFeature CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
    {
        var calneraObject = context.GetObject(objectId);
        if (calneraObject == null || calneraObject.Geometries.Count == 0)
        {
            return null;
        }

        var valueStingList = new List<string>();
        // Dispatch is on the runtime object type, not on the type ID; any other type returns null
        // even if it has geometry.
        switch (calneraObject)
        {
            case Line3DObject:
                var line3DStrings = calneraObject.Geometries.OfType<Line3DGeometry>().Select(CreateLine3DString);
                valueStingList.AddRange(line3DStrings);
                break;
            case SegmentObject:
                {
                    foreach (var keyValuePair in calneraObject.GetRegionMask().RegionMasks)
                    {
                        valueStingList.Add(CreateRegionMaskString(keyValuePair, token));
                    }

                    break;
                }
            default:
                return null;
        }

        return new PointsForPolygonsFeature
        {
            WellKnownTextValues = valueStingList.ToArray()
        };
    }

    private string CreateLine3DString(Line3DGeometry line)
    {
        var value = "(";

        // A separator is added only between points, so points (1,2,3) and (4,5,6) give "(1 2 3, 4
        // 5 6)".
        for (var i = 0; i < line.Line.Count(); i++)
        {
            // Coordinates are formatted with invariant culture, like the numeric features.
            value += line.Line[i].X.ToString(CultureInfo.InvariantCulture);
            value += " ";
            value += line.Line[i].Y.ToString(CultureInfo.InvariantCulture);
            value += " ";
            value += line.Line[i].Z.ToString(CultureInfo.InvariantCulture);

            if (i < line.Line.Count() - 1)
            {
                value += ", ";
            }
        }

        value += ")";

        return value;
    }

    private string CreateRegionMaskString(KeyValuePair<int, RegionMask> regionMaskEntry, CancellationToken token)
    {
        var regionmask = regionMaskEntry.Value;
        // The dictionary key serves as the z value of every point written for this slice.
        var z = regionMaskEntry.Key;
        var polygons = RegionMaskToPolygonBuilder.GetPolygons(regionmask, false, token);

        // Each polygon string ends in "), ", so two polygons on slice 5 give "(((1 2 5, 3 4 5)),
        // ((7 8 5, 9 9 5)))" once the final separator is stripped.
        var value = "(";
        foreach (var polygon in polygons)
        {
            value += createPolygonString(polygon, z);
        }

        // Remove last comma and space
        value = value.Remove(value.Length - 2, 2);
        value += ")";

        return value;
    }

    private string createPolygonString(Polygon polygon, int z)
    {
        // The outer contour is written first with its points in reverse order, then each hole in
        // stored order, each prefixed by ", "; a polygon with no holes gets only its contour.
        var value = "(";

        value += createPolylineString("(", ")", polygon.Contour.AsEnumerable().Reverse(), z); // the contour is a list here: its own Reverse works in place

        if (polygon.Holes != null)
        {
            foreach (var hole in polygon.Holes)
            {
                value += createPolylineString(", (", ")", hole, z);
            }
        }

        // The trailing ", " lets CreateRegionMaskString concatenate polygons and strip only the
        // final separator.
        value += "), ";

        return value;
    }

    /// <summary>
    /// Writes every point as "X Y z" followed by a separator; with start "(", end ")", points (1,2)
    /// and (3,4) and z 5 this gives "(1 2 5, 3 4 5)".
    /// </summary>
    private string createPolylineString(string startString, string endString, IEnumerable<Point2D> polyline, int z)
    {
        var value = startString;
        foreach (var point in polyline)
        {
            value += point.X.ToString() + " " + point.Y.ToString() + " " + z.ToString();
            value += ", ";
        }

        // Remove the ", " at the end of polyline.
        value = value.Remove(value.Length - 2, 2);

        value += endString;

        return value;
    }
}
