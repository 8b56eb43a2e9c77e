/*
 * Defines a one-value feature that counts the markers on a marker object, and the descriptor that
 * computes it. CreateInstance looks up the object and returns null unless it is a Marker or
 * MultiMarker. It reads the marker count from the first geometry when that is a
 * MultiMarkerGeometry, and otherwise reports one marker. The record exposes the count at index 0
 * through all three typed getters, and each getter throws ArgumentOutOfRangeException for any
 * other index.
 */
using calnera.objectstore.features;
using calnera.objectstore.geometry;
using calnera.units;
using System;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace calnera.objectstore.featureprovider.marker
{
    [GenerateIndexAccessor]
    public record MultiMarkerCountFeature : IFeature
    {
        /// <summary>
        /// The index 0 declared here is the one the three getters below answer to.
        /// </summary>
        [UnitlessFeatureMember("Marker Count", 0, ValueDataType.Int32)]
        public int MarkerCount { get; init; }

        public long? GetInt64Value(int index)
        {
            switch (index)
            {
                case 0:
                    return MarkerCount;
                default:
                    throw new ArgumentOutOfRangeException(nameof(index));
            }
        }
        public double GetDoubleValue(int index)
        {
            switch (index)
            {
                case 0:
                    return MarkerCount;
                default:
                    throw new ArgumentOutOfRangeException(nameof(index));
            }
        }
        public string GetStringValue(int index)
        {
            switch (index)
            {
                case 0:
                    // Invariant culture keeps the text the same whatever the machine's locale.
                    return MarkerCount.ToString(CultureInfo.InvariantCulture);
                default:
                    throw new ArgumentOutOfRangeException(nameof(index));
            }
        }
    }

    public class MultiMarkerCountFeatureDescriptor :
        FeatureDescriptor<MultiMarkerCountFeature>
    {
        public const string ID = "calnera.analysis.features.multi-marker-count";

        public MultiMarkerCountFeatureDescriptor() :
            base(ID, "Marker Count")
        {
            Categories = new[] { "Advanced" };
        }

        public override string Group
        {
            get { return "Marker"; }
        }

        public override MultiMarkerCountFeature CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
        {
            var storageObject = context.GetObject(objectId);

            // Same type test as IsObjectSupported; a missing object or any other type yields no
            // feature rather than an error.
            if (storageObject == null || (storageObject.NumericTypeId != (byte)ObjectType.Marker && storageObject.NumericTypeId != (byte)ObjectType.MultiMarker))
            {
                return null;
            }

            // Only the first geometry is looked at; no geometries, or a first geometry of another
            // type, leaves null.
            var geometry = storageObject.Geometries.FirstOrDefault() as MultiMarkerGeometry;

            if (geometry == null)
            {
                // A Marker or MultiMarker object without a MultiMarkerGeometry counts as a single
                // marker.
                return new MultiMarkerCountFeature { MarkerCount = 1 };
            }

            return new MultiMarkerCountFeature
            {
                MarkerCount = geometry.Markers.Count
            };
        }

        public override ObjectParts GetRequiredParts()
        {
            return ObjectParts.Geometry;
        }

        public override bool IsObjectSupported(byte objectTypeID)
        {
            if (objectTypeID == (byte)ObjectType.Marker ||
                objectTypeID == (byte)ObjectType.MultiMarker)
            {
                return true;
            }
            return false;
        }
    }
}
