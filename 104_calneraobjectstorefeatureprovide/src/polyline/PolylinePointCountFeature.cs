/*
 * Defines a feature holding the number of points in a 3D polyline, and the descriptor that reads
 * it. CreateInstance returns null for a missing object, for a type other than Line3DGeometry, or
 * when the first geometry is not a Line3DGeometry. Otherwise it takes the line's point count,
 * which may be zero. Index 0 is the only member, and every getter throws
 * ArgumentOutOfRangeException for any other index.
 */
using calnera.objectstore.features;
using calnera.objectstore.geometry;
using System;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace calnera.objectstore.featureprovider.polyline
{
    [GenerateIndexAccessor]
    public record PolylinePointCountFeature : IFeature
    {
        [UnitlessFeatureMember("Point Count", 0, ValueDataType.Int32)]
        public int PointCount { get; init; }



        public long? GetInt64Value(int index)
        {
            switch (index)
            {
                case 0:
                    return PointCount;
                default:
                    throw new ArgumentOutOfRangeException(nameof(index));
            }
        }
        public double GetDoubleValue(int index)
        {
            switch (index)
            {
                case 0:
                    return PointCount;
                default:
                    throw new ArgumentOutOfRangeException(nameof(index));
            }
        }
        public string GetStringValue(int index)
        {
            switch (index)
            {
                case 0:
                    // Invariant culture keeps the text the same on every locale.
                    return PointCount.ToString(CultureInfo.InvariantCulture);
                default:
                    throw new ArgumentOutOfRangeException(nameof(index));
            }
        }
    }

    public class PolylinePointCountFeatureDescriptor :
        FeatureDescriptor<PolylinePointCountFeature>
    {
        public const string ID = "calnera.analysis.features.polyline-point-count";

        public PolylinePointCountFeatureDescriptor() :
            base(ID, "Point Count")
        {

        }

        public override string Group
        {
            get { return "Polyline"; }
        }

        public override PolylinePointCountFeature CreateInstance(
            IFeatureContext context,
            long objectId,
            CancellationToken token)
        {
            var storageObject = context.GetObject(objectId);

            // Same type test as IsObjectSupported, so unsupported objects produce no feature.
            if (storageObject == null || storageObject.NumericTypeId != (byte)ObjectType.Line3DGeometry)
            {
                return null;
            }

            // Only the first geometry is used; a first geometry of another type gives null.
            var geometry = storageObject.Geometries.FirstOrDefault() as Line3DGeometry;

            if (geometry == null)
            {
                return null;
            }

            // An empty line counts as zero points; nothing is measured, so no pixel size is
            // fetched.
            return new PolylinePointCountFeature()
            {
                PointCount = geometry.Line.Count
            };
        }

        public override ObjectParts GetRequiredParts()
        {
            // Geometry alone is requested; unlike the length descriptors, no pixel size is looked
            // up.
            return ObjectParts.Geometry;
        }

        public override bool IsObjectSupported(byte objectTypeID)
        {
            if (objectTypeID == (byte)ObjectType.Line3DGeometry)
            {
                return true;
            }
            return false;
        }
    }

    
}
