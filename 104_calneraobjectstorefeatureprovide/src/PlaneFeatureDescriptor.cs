/*
 * Reports which Z planes an object spans: PlaneFeatureDescriptor reads the object's Z bounds and
 * stores them shifted by one in a PlaneFeature, which exposes first plane, last plane and their
 * inclusive count through index accessors 0, 1 and 2.
 */
using calnera.objectstore.features;
using System;
using System.Globalization;
using System.Threading;

namespace calnera.objectstore.featureprovider
{
    [GenerateIndexAccessor]
    public record PlaneFeature : IFeature
    {
        [UnitlessFeatureMember("First", 0, ValueDataType.Int32)]
        public int Z1 { get; init; }

        [UnitlessFeatureMember("Last", 1, ValueDataType.Int32)]
        public int Z2 { get; init; }

        /// <summary>
        /// Count is inclusive of both ends, e.g. First 3 and Last 5 give 3 planes.
        /// </summary>
        [UnitlessFeatureMember("Count", 2, ValueDataType.Int32)]
        public int Count => Z2 - Z1 + 1;

        public long? GetInt64Value(int index)
        {
            // Indices follow the member attribute order 0, 1, 2; any other index throws.
            return index switch
            {
                0 => Z1,
                1 => Z2,
                2 => Count,
                _ => throw new ArgumentOutOfRangeException(nameof(index)),
            };
        }

        public double GetDoubleValue(int index)
        {
            return index switch
            {
                0 => Z1,
                1 => Z2,
                2 => Count,
                _ => throw new ArgumentOutOfRangeException(nameof(index)),
            };
        }

        public string GetStringValue(int index)
        {
            return index switch
            {
                0 => Z1.ToString(CultureInfo.InvariantCulture),
                1 => Z2.ToString(CultureInfo.InvariantCulture),
                2 => Count.ToString(CultureInfo.InvariantCulture),
                _ => throw new ArgumentOutOfRangeException(nameof(index)),
            };
        }
    }

    public class PlaneFeatureDescriptor : FeatureDescriptor<PlaneFeature>
    {
        public const string ID = "calnera.analysis.features.plane";

        public PlaneFeatureDescriptor() :
                base(
                    ID,
                   "Plane")
        {
        }

        public override PlaneFeature CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
        {
            // A missing object gives no feature.
            var storageObject = context.GetObject(objectId);
            if (storageObject == null) return null;

            var currentBounds = storageObject.Bounds;
            // Adding 1 shifts the stored bounds: Z1 = 0 and Z2 = 4 become First 1, Last 5, Count
            // 5.
            return new PlaneFeature()
            {
                Z1 = currentBounds.Z1 + 1,
                Z2 = currentBounds.Z2 + 1,
            };
        }

        /// <summary>
        /// Only bounds are read, so only bounds are requested.
        /// </summary>
        public override ObjectParts GetRequiredParts()
        {
            return ObjectParts.Bounds;
        }
    }
}
