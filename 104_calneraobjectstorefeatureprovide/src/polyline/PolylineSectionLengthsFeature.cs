/*
 * Defines a feature listing the length of each segment of a 3D polyline, and the descriptor that
 * computes it. CreateInstance scales the difference between each pair of consecutive points by the
 * object's pixel size. It stores each segment vector's Length as a micrometre value, in point
 * order, so n points give n−1 entries. The only exposed member is the comma-joined text at index
 * 0, and CompareTo orders features by their entries.
 */
using calnera.ImageAbstraction;
using calnera.objectstore.features;
using calnera.objectstore.geometry;
using calnera.objectstore.math;
using calnera.units;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace calnera.objectstore.featureprovider.polyline
{
    [GenerateIndexAccessor]
    public record PolylineSectionLengthsFeature : IFeature, IComparable
    {
        /// <summary>
        /// Raw per-segment lengths in point order; this is not a feature member itself and is
        /// reachable by index only through Lengths.
        /// </summary>
        public double[] LengthsValues { get; init; }

        [UnitlessFeatureMember("Lengths", 0, ValueDataType.String)]
        public string Lengths => string.Join(", ", LengthsValues);

        public int CompareTo(object obj)
        {
            // obj is typed object, so this test compares references, not record values.
            if (this == obj)
            {
                return 0;
            }

            if (obj == null)
            {
                return 1;
            }

            // A non-null object of another type makes this cast throw InvalidCastException.
            var other = (PolylineSectionLengthsFeature)obj;

            // An empty list sorts before any non-empty one.
            if (LengthsValues.Count() == 0 && other.LengthsValues.Count() != 0)
            {
                return -1; // this is less than other
            }
            if (other.LengthsValues.Count() == 0 && LengthsValues.Count() != 0)
            {
                return 1; // this is greater than other
            }

            // Only the shared prefix is compared, so [1, 2] against [1, 2, 3] returns 0.
            for (int i = 0; i < other.LengthsValues.Count() && i < LengthsValues.Count(); i++)
            {
                var result = LengthsValues[i].CompareTo(other.LengthsValues[i]);

                if (result != 0)
                {
                    return result;
                }
            }

            return 0; // this and other are equal
        }

        /// <summary>
        /// No member has an integer or double value, so both numeric getters throw for every index.
        /// </summary>
        public long? GetInt64Value(int index)
        {
            switch (index)
            {
                default:
                    throw new ArgumentOutOfRangeException(nameof(index));
            }
        }
        public double GetDoubleValue(int index)
        {
            switch (index)
            {
                default:
                    throw new ArgumentOutOfRangeException(nameof(index));
            }
        }
        public string GetStringValue(int index)
        {
            switch (index)
            {
                case 0:
                    return Lengths;
                default:
                    throw new ArgumentOutOfRangeException(nameof(index));
            }
        }
    }

    public class PolylineSectionLengthsFeatureDescriptor :
        FeatureDescriptor<PolylineSectionLengthsFeature>
    {
        public const string ID = "calnera.analysis.features.polyline-section-lengths";

        public PolylineSectionLengthsFeatureDescriptor() :
            base(ID, "Lengths")
        {
        }

        public override string Group
        {
            get { return "Polyline"; }
        }

        public override PolylineSectionLengthsFeature CreateInstance(
            IFeatureContext context,
            long objectId,
            CancellationToken token)
        {
            var storageObject = context.GetObject(objectId);

            if (storageObject == null || storageObject.NumericTypeId != (byte)ObjectType.Line3DGeometry)
            {
                return null;
            }

            var geometry = storageObject.Geometries.FirstOrDefault() as Line3DGeometry;

            if (geometry == null)
            {
                return null;
            }

            var line = geometry.Line;

            // With fewer than two points there are no segments, so an empty array is returned
            // before the pixel size is fetched.
            if (line.Count < 2)
            {
                return new PolylineSectionLengthsFeature()
                {
                    LengthsValues = Array.Empty<double>()
                };
            }

            var pixelSize = context.GetPixelSize(storageObject);
            var lengths = new List<double>();
            var last = line[0];
            var vector = new Vector3D();

            for (var i = 1; i < line.Count; i++)
            {
                var current = line[i];

                // Points (0,0,0), (1,0,0) and (1,2,0) with pixel size 1 on every axis give the two
                // vectors (1,0,0) and (0,2,0), one entry each.
                vector = new Vector3D
                {
                    X = (current.X - last.X) * pixelSize.X,
                    Y = (current.Y - last.Y) * pixelSize.Y,
                    Z = (current.Z - last.Z) * pixelSize.Z
                };

                lengths.Add(Length.Micrometers(vector.Length).Value);

                // Moving last forward makes each segment start where the previous one ended.
                last = current;
            }

            return new PolylineSectionLengthsFeature()
            {
                LengthsValues = lengths.ToArray()
            };
        }

        public override ObjectParts GetRequiredParts()
        {
            return ObjectParts.Geometry | ObjectParts.Object;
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
