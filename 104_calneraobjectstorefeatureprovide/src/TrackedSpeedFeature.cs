/*
 * Holds five single motion values for one tracked object: velocity X, Y and Z, speed and
 * acceleration. The descriptor accepts only two group object types. It finds the object's first
 * track parent, loads that track's graph and asks the graph for the values, returning null when
 * there is no parent or no graph.
 */
using calnera.objectstore.features;
using System.Linq;
using System.Numerics;
using System.Threading;

namespace calnera.objectstore.featureprovider
{
    [GenerateIndexAccessor]
    public partial record TrackedSpeedFeature : IFeature
    {
        /// <summary>
        /// Ordinals run 0 to 4 in declaration order and mirror the first five entries of the
        /// advanced record's index layout.
        /// </summary>
        [SpeedFeatureMember("Velocity X", 0)]
        public double X { get; init; }

        [SpeedFeatureMember("Velocity Y", 1)]
        public double Y { get; init; }

        [SpeedFeatureMember("Velocity Z", 2)]
        public double Z { get; init; }

        [SpeedFeatureMember("Speed", 3)]
        public double Speed { get; init; }

        [AccelerationFeatureMember("Acceleration", 4)]
        public double Acceleration { get; init; }
    }

    public class TrackedSpeedFeatureDescriptor : FeatureDescriptor<TrackedSpeedFeature>
    {
        public const string ID = "calnera.analysis.feature.tracked.speed";

        public TrackedSpeedFeatureDescriptor()
            : base(ID, "Speed")
        {
        }

        public override string Group => "Tracked Objects";

        public override ObjectParts GetRequiredParts()
        {
            return ObjectParts.Base;
        }

        public override bool IsObjectSupported(byte objectTypeID)
        {
            if (objectTypeID == (byte)ObjectType.SubSetGroup ||
                objectTypeID == (byte)ObjectType.GroupGroup)
            {
                return true;
            }
            return false;
        }

        public override TrackedSpeedFeature? CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
        {
            // FirstOrDefault returns 0 when the object has no track parent, and the check treats
            // that as no track.
            long trackId = context.GetCommands().GetTrackParents(objectId).FirstOrDefault();
            if (trackId == default)
                return null;

            var trackGraph = graph.TrackGraphLoader.Load(context, trackId);
            if (trackGraph == null)
                return null;

            // Unlike the advanced descriptor, this calls CalculateSpeed, which fills this
            // five-field record.
            return trackGraph.CalculateSpeed(objectId, true);
        }
    }
}
