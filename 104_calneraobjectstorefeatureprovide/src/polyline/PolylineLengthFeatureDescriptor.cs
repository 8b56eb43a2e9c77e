/*
 * Computes the total length of a 3D polyline object. It sums the straight-line distances between
 * consecutive points after scaling each axis by the object's pixel size. An object that is missing
 * or not of the Line3DGeometry type yields null, and so does one whose first geometry is not a
 * Line3DGeometry. The sum is stored as the Value of a micrometre Length.
 */
using calnera.objectstore.features;
using calnera.objectstore.geometry;
using calnera.units;
using System.Linq;
using System.Threading;

namespace calnera.objectstore.featureprovider.polyline
{
    public class PolylineLengthFeatureDescriptor :
        FeatureDescriptor<PolylineLengthFeature>
    {
        public const string ID = "calnera.analysis.features.polyline-length";

        public PolylineLengthFeatureDescriptor() :
            base(ID, "Length")
        {
        }

        public override string Group
        {
            get { return "Polyline"; }
        }

        public override PolylineLengthFeature CreateInstance(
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

            var geometry = storageObject.Geometries.FirstOrDefault() as Line3DGeometry;

            if (geometry == null)
            {
                return null;
            }

            var pixelSize = context.GetPixelSize(storageObject);
            var line = geometry.Line;

            // An empty line yields zero; a single point also yields zero because the loop below
            // does not run.
            if (line.Count == 0)
            {
                return new PolylineLengthFeature()
                {
                    Length = Length.Micrometers(0.0).Value
                };
            }

            // Each step measures from the previous point. From (0,0,0) to (3,4,0) with pixel size
            // 1 on every axis the distance is 5; with an X pixel size of 2 it is sqrt(36+16) ≈
            // 7.21.
            var last = line[0];
            var length = 0.0;

            for (var i = 1; i < line.Count; i++)
            {
                var current = line[i];
                // Scaling each axis separately lets unequal pixel sizes weigh each direction on
                // its own.
                var deltaX = (current.X - last.X) * pixelSize.X;
                var deltaY = (current.Y - last.Y) * pixelSize.Y;
                var deltaZ = (current.Z - last.Z) * pixelSize.Z;
                var distance = System.Math.Sqrt(deltaX * deltaX + deltaY * deltaY + deltaZ * deltaZ);

                length += distance;
                last = current;
            }

            return new PolylineLengthFeature()
            {
                Length = Length.Micrometers(length).Value
            };
        }

        public override bool IsObjectSupported(byte objectTypeID)
        {
            if (objectTypeID == (byte)ObjectType.Line3DGeometry)
            {
                return true;
            }
            return false;
        }

        public override ObjectParts GetRequiredParts()
        {
            // Requests the object part as well as the geometry, unlike the point-count descriptor.
            return ObjectParts.Object | ObjectParts.Geometry;
        }
    }
}
