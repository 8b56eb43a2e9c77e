/*
 * Logs what a compartment run wrote to the store: group children per parent object, object ids per
 * tag id, and stored object ids per overlap or distance feature. Each Add method appends to an
 * existing entry or creates a new one, so repeated calls for the same key build up one list.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using calnera.objectstore.features;

namespace calnera.analysisoperations.coloc
{
    class CompartmentUndoInfo
    {
        public void AddChildren(long parent, List<long> children)
        {
            // When the parent is new, the caller's list instance itself is stored, so later calls
            // for that parent append to that same list.
            if (GroupChildren.TryGetValue(parent, out var list))
                list.AddRange(children);
            else
                GroupChildren.Add(parent, children);
        }

        /// <summary>
        /// Maps a tag id to all objects that received it; the same object can appear more than once
        /// if it is added repeatedly.
        /// </summary>
        public void AddTag(long tagId, long objectId)
        {
            if (!Tags.TryGetValue(tagId, out var list))
            {
                list = new List<long>();
                Tags[tagId] = list;
            }

            list.Add(objectId);
        }

        public void AddStoredOverlapValues(IFeatureDescriptor<IFeature> feature, IEnumerable<long> ids)
        {
            if (StoredOverlapValues.TryGetValue(feature, out var list))
                list.AddRange(ids);
            else
                StoredOverlapValues.Add(feature, ids.ToList());
        }

        public void AddStoredDistanceValues(IFeatureDescriptor<IFeature> feature, IEnumerable<long> ids)
        {
            if (StoredDistanceValues.TryGetValue(feature, out var list))
                list.AddRange(ids);
            else
                StoredDistanceValues.Add(feature, ids.ToList());
        }


        public Dictionary<long, List<long>> GroupChildren = new Dictionary<long, List<long>>();
        public Dictionary<long, List<long>> Tags = new Dictionary<long, List<long>>();
        public Dictionary<IFeatureDescriptor<IFeature>, List<long>> StoredOverlapValues = new Dictionary<IFeatureDescriptor<IFeature>, List<long>>();
        public Dictionary<IFeatureDescriptor<IFeature>, List<long>> StoredDistanceValues = new Dictionary<IFeatureDescriptor<IFeature>, List<long>>();
    }
}
