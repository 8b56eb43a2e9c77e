/*
 * Builds, for a track object, the IDs of its spots that are still among its children, sorted by
 * time and then by ID. CreateInstance loads the track and its layout, taking the layout from the
 * object or fetching it through the context's commands, and links layout and track to each other.
 * It then collects the child IDs, filters the spots of every section against them and sorts them
 * with the shared comparer. It returns null when the context is null, the ID is 0, the object is
 * not a TrackObject or no layout is found.
 */
using calnera.objectstore.features;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace calnera.objectstore.featureprovider
{
    /// <summary>
    /// Track-specific feature descriptor to provide the track spot IDs of a given segment
    /// </summary>
    public class TrackSegmentIdsFeatureDescriptor : FeatureDescriptor<TrackSegmentIdsFeature>
    {
        /// <summary>
        /// Static identifier of this feature
        /// </summary>
        public const string ID = "calnera.analysis.features.track.segment-ids";
        /// <summary>
        /// The comparer holds no state, so one instance per descriptor serves every call.
        /// </summary>
        TrackSpotComparer comparer = new();
        class TrackSpotComparer : IComparer<TrackSpot> {
            public int Compare(TrackSpot x, TrackSpot y) {
                // Time decides first and the ID breaks ties, so the order is fixed. For example,
                // spots (T=2, Id=5), (T=1, Id=9) and (T=2, Id=3) give 9, 3, 5.
                int cmp = x.T.CompareTo(y.T);
                if (cmp != 0)
                    return cmp;
                return x.Id.CompareTo(y.Id);
            }
        }
        /// <summary>
        /// Create a new feature descriptor
        /// </summary>
        public TrackSegmentIdsFeatureDescriptor() : base(ID, "Segment Ids") { }
        /// <inheritdoc/>
        public override string Group => "Tracks";

        /// <inheritdoc/>
        public override ObjectParts GetRequiredParts()
        {
            return ObjectParts.Layout;
        }

        /// <inheritdoc/>
        public override bool IsObjectSupported(byte objectTypeID)
        {
            return ObjectTypes.Track == objectTypeID;
        }

        /// <inheritdoc/>
        public override TrackSegmentIdsFeature? CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
        {
            if (context is null || objectId == 0)
                return null;
            TrackObject? obj = context.GetObject(objectId) as TrackObject;
            if (obj is null)
                return null;
            TrackLayout? layout = obj.Layout ?? context.GetCommands().GetTrackLayout(objectId);
            if (layout is null)
                return null;
            // Stores the layout on the object and sets its back-reference, so later users of this
            // object see the loaded layout.
            obj.Layout = layout;
            layout.Track = obj;
            ISet<long> availableIds;
            // Children already loaded on the object are used; otherwise only their IDs are
            // fetched.
            if (obj.Children is not null)
                availableIds = obj.Children.Select(obj => obj.Id).ToHashSet();
            else
                availableIds = context.GetCommands().GetChildrenIds(objectId).ToHashSet();
            // If Sections is null, the feature is still returned, with null values. Spots whose
            // IDs are not children are dropped, but the set does not merge duplicate spots.
            var spotIds = layout.Sections?.SelectMany(section => section.Spots)
                                          .Where(spot => availableIds.Contains(spot.Id))
                                          .OrderBy(spot => spot, comparer)
                                          .Select(spot => spot.Id)
                                          .ToArray();
            return new TrackSegmentIdsFeature()
            {
                SegmentIdsValues = spotIds
            };
        }
    }
}
