/*
 * Holds twenty motion statistics for one tracked object: the minimum, maximum, mean and standard
 * deviation of velocity X, Y and Z, of speed and of acceleration. Each property carries an
 * attribute with a display label and an ordinal index. The descriptor accepts only two group
 * object types. It builds an instance by taking the object's first track parent, loading that
 * track's graph and asking the graph to compute the statistics. It returns null when the object
 * has no track parent or the graph fails to load.
 */
using calnera.objectstore.features;
using System.Linq;
using System.Threading;

namespace calnera.objectstore.featureprovider
{
    [GenerateIndexAccessor]
    public partial record TrackedSpeedAdvancedFeature : IFeature
    {
        /// <summary>
        /// The second attribute argument is an ordinal. Across the record it runs 0 to 19 in
        /// declaration order, in blocks of five (X, Y, Z, speed, acceleration) per statistic, so a
        /// new member should take the next unused index.
        /// </summary>
        [SpeedFeatureMember("Velocity X (Min)", 0)]
        public double MinX { get; init; }

        [SpeedFeatureMember("Velocity Y (Min)", 1)]
        public double MinY { get; init; }

        [SpeedFeatureMember("Velocity Z (Min)", 2)]
        public double MinZ { get; init; }

        [SpeedFeatureMember("Speed (Min)", 3)]
        public double MinSpeed { get; init; }

        [AccelerationFeatureMember("Acceleration (Min)", 4)]
        public double MinAcceleration { get; init; }

        [SpeedFeatureMember("Velocity X (Max)", 5)]
        public double MaxX { get; init; }

        [SpeedFeatureMember("Velocity Y (Max)", 6)]
        public double MaxY { get; init; }

        [SpeedFeatureMember("Velocity Z (Max)", 7)]
        public double MaxZ { get; init; }

        [SpeedFeatureMember("Speed (Max)", 8)]
        public double MaxSpeed { get; init; }

        [AccelerationFeatureMember("Acceleration (Max)", 9)]
        public double MaxAcceleration { get; init; }

        [SpeedFeatureMember("Velocity X (Mean)", 10)]
        public double AvgX { get; init; }

        [SpeedFeatureMember("Velocity Y (Mean)", 11)]
        public double AvgY { get; init; }

        [SpeedFeatureMember("Velocity Z (Mean)", 12)]
        public double AvgZ { get; init; }

        [SpeedFeatureMember("Speed (Mean)", 13)]
        public double AvgSpeed { get; init; }

        [AccelerationFeatureMember("Acceleration (Mean)", 14)]
        public double AvgAcceleration { get; init; }

        [SpeedFeatureMember("Velocity X (SD)", 15)]
        public double SDX { get; init; }

        [SpeedFeatureMember("Velocity Y (SD)", 16)]
        public double SDY { get; init; }

        [SpeedFeatureMember("Velocity Z (SD)", 17)]
        public double SDZ { get; init; }

        [SpeedFeatureMember("Speed (SD)", 18)]
        public double SDSpeed { get; init; }

        [AccelerationFeatureMember("Acceleration (SD)", 19)]
        public double SDAcceleration { get; init; }
    }

    public class TrackedSpeedAdvancedFeatureDescriptor : FeatureDescriptor<TrackedSpeedAdvancedFeature>
    {
        public const string ID = "calnera.analysis.feature.tracked.speed-advanced";

        public TrackedSpeedAdvancedFeatureDescriptor()
            : base(ID, "Speed (advanced)")
        {
            // Only this descriptor sets a category; the basic speed descriptor leaves Categories
            // untouched.
            Categories = ["Advanced"];
        }

        public override string Group => "Tracked Objects";

        public override ObjectParts GetRequiredParts()
        {
            return ObjectParts.Base;
        }

        public override bool IsObjectSupported(byte objectTypeID)
        {
            // Any type ID other than these two group types returns false, so the feature is never
            // computed for other objects.
            if (objectTypeID == (byte)ObjectType.SubSetGroup ||
                objectTypeID == (byte)ObjectType.GroupGroup)
            {
                return true;
            }
            return false;
        }

        public override TrackedSpeedAdvancedFeature? CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
        {
            // Only the first track parent is used. When there is none, FirstOrDefault yields 0,
            // which the check below treats as having no track.
            long trackId = context.GetCommands().GetTrackParents(objectId).FirstOrDefault();
            if (trackId == default)
                return null;

            // The whole track graph is loaded for a single object, and a null result ends the
            // computation without a feature.
            var trackGraph = graph.TrackGraphLoader.Load(context, trackId);
            if (trackGraph == null)
                return null;

            // The statistics are computed for objectId inside the loaded track, not for the track
            // itself.
            return trackGraph.CalculateSpeedAdvanced(objectId, true);
        }
    }
}
