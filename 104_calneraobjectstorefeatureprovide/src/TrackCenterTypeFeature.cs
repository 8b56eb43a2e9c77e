/*
 * Provides one text feature for objects of type ID 40: the center calculation type of a track's
 * layout. CreateInstance looks the object up in the context and uses the layout already attached
 * to it, or asks the context's commands for one when none is attached. It links the object and the
 * layout to each other, then copies the layout's CenterCalculation into a record. The record
 * exposes that text only at index 0 through GetStringValue, and the numeric accessors throw for
 * every index.
 */
using calnera.objectstore.features;
using System;
using System.Threading;


namespace calnera.objectstore.featureprovider
{
    [GenerateIndexAccessor]
    public record TrackCenterTypeFeature : IFeature
    {
        [UnitlessFeatureMember("Center Type", 0, ValueDataType.String)]
        public string CenterType { get; init; }

        /// <summary>
        /// Returns CenterType unchanged, so this is null whenever the layout supplied no center
        /// calculation.
        /// </summary>
        public override string? ToString()
        {
            return CenterType;
        }


        public long? GetInt64Value(int index)
        {
            throw new ArgumentOutOfRangeException(nameof(index));
        }

        public double GetDoubleValue(int index)
        {
            throw new ArgumentOutOfRangeException(nameof(index));
        }

        public string? GetStringValue(int index)
        {
            // Index 0 must match the index given in the attribute on CenterType.
            if (index == 0) return CenterType;

            throw new ArgumentOutOfRangeException(nameof(index));
        }

    }

    public class TrackCenterTypeFeatureDescriptor : FeatureDescriptor<TrackCenterTypeFeature>
    {
        public const string ID = "calnera.analysis.features.track.center-type";

        public TrackCenterTypeFeatureDescriptor() : base(ID, "Center Type")
        {
        }
        public override string Group => "Tracks";

        public override ObjectParts GetRequiredParts() => ObjectParts.Central;

        public override bool IsObjectSupported(byte objectTypeID) => objectTypeID == 40;

        public override TrackCenterTypeFeature? CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
        {
            // An objectId of 0 is treated as no object, and the method returns null instead of
            // throwing.
            if (context == null || objectId == 0)
                return null;


            var @object = context.GetObject(objectId);

            if (@object is not TrackObject trackObject)
            {
                return null;
            }

            // A layout already attached to the object takes priority, and the command lookup runs
            // only when Layout is null.
            var trackLayout = trackObject.Layout
                              ?? context.GetCommands().GetTrackLayout(objectId);

            if (trackLayout == null)
            {
                return null;
            }

            // Storing the layout back on the object means a later call that gets this same object
            // skips the command lookup. The reverse link lets the layout reach its track.
            trackObject.Layout = trackLayout;
            trackLayout.Track = trackObject;

            var features = new TrackCenterTypeFeature { CenterType = trackLayout.CenterCalculation };


            return features;
        }
    }
}
