/*
 * Holds the turning angles of a polyline in degrees and shows them as comma-joined text, along
 * with an ordering over instances. Angles lists the stored values. SegmentAngles lists 180 minus
 * each value, so a straight continuation stored as 0 shows as 180.
 */
using calnera.objectstore.features;
using calnera.objectstore.geometry;
using calnera.objectstore.math;

namespace calnera.objectstore.featureprovider.polyline;

/// <summary>
/// A feature representing the section angles of a Polyline object.
/// </summary>
[GenerateIndexAccessor]
public partial record PolylineAnglesFeature : IFeature, IComparable
{
    /// <summary>
    /// The array containing the angles in degree.
    /// </summary>
    public double[] AnglesValues { get; init; } = null!;

    [UnitlessFeatureMember("Angles", 0, ValueDataType.StringList)]
    public string Angles => string.Join(", ", AnglesValues);

    [UnitlessFeatureMember("Angles between Segments", 1, ValueDataType.StringList)]
    public string SegmentAngles => string.Join(", ", AnglesValues.Select(angle => 180 - angle));

    /// <inheritdoc />
    public int CompareTo(object? obj)
    {
        if (ReferenceEquals(this, obj))
        {
            return 0;
        }

        if (obj == null)
        {
            return 1;
        }

        // Any argument that is not a PolylineAnglesFeature makes this cast throw an
        // InvalidCastException.
        var other = (PolylineAnglesFeature)obj;
        // An empty angle list sorts before a non-empty one.
        if (AnglesValues.Length == 0 && other.AnglesValues.Length != 0)
        {
            return -1;
        }

        if (other.AnglesValues.Length == 0 && AnglesValues.Length != 0)
        {
            return 1;
        }

        for (int i = 0; i < other.AnglesValues.Length && i < AnglesValues.Length; ++i)
        {
            // The other value is compared against this one. For example, this [10] against other
            // [20] gives 20.CompareTo(10), which is 1.
            int result = other.AnglesValues[i].CompareTo(AnglesValues[i]);
            if (result != 0)
            {
                return result;
            }
        }

        // Only the shared prefix is compared, so [10] and [10, 20] return 0.
        return 0;
    }
}
