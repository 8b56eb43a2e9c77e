/*
 * Sorts objects into named value ranges, or into discrete values, of one feature, and can write
 * the result to the object store as group objects and tags. The runner resets the job definitions
 * it is given and closes gaps between ranges unless gaps are allowed. It then reads the chosen
 * feature value for every object id and appends each id to the ChildIds of the first matching
 * definition. Group creation stores each new group's id in GroupId, and tag assignment reads
 * GroupId afterwards, so these two store steps must keep their order. Static helpers build evenly
 * split ranges, close gaps and validate definitions.
 */
using calnera.analysis.core;
using System;
using System.Collections.Generic;
using System.Linq;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.features;

namespace calnera.analysisoperations.grouping
{
    [System.Reflection.Obfuscation]
    public class FeatureGroupingDefinition
    {
        public double Start { get; set; }
        public double End { get; set; }
        public string GroupName { get; set; }

        /// <summary>
        /// Not serialized; when it is null, tag assignment falls back to GroupName.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string GroupTag { get; set; }
    }

    [System.Reflection.Obfuscation]
    public class FeatureGroupingJobDefinition : FeatureGroupingDefinition
    {
        /// <summary>
        /// Stays 0 until a group object is created for this definition; while it is 0, tag
        /// assignment tags only the children.
        /// </summary>
        public long GroupId { get; internal set; }

        /// <summary>
        /// Object ids matched to this definition during a run; the runner's constructor clears it.
        /// </summary>
        public List<long> ChildIds { get; internal set; } = new List<long>();

        /// <summary>
        /// Copies only the four base values, so GroupId and ChildIds start empty.
        /// </summary>
        public static FeatureGroupingJobDefinition ExtendBaseDefinition(FeatureGroupingDefinition group)
        {
            return new FeatureGroupingJobDefinition 
            { 
                Start = group.Start,
                End = group.End,
                GroupName = group.GroupName,
                GroupTag = group.GroupTag
            };
        }
    }

    public partial class GroupByFeatureRunner
    {
        readonly IFeatureContextFactory m_contextFactory;
        long[] m_objectIds;
        ScopeID m_scopeId;
        GroupByFeatureJobSettings m_settings;

        // optional tags applied to all new groups
        public string[] Tags { get; set; }

        /// <summary>
        /// Clears results left in the definitions by an earlier run, so a reused settings object
        /// carries no stale children or group ids into this one.
        /// </summary>
        public GroupByFeatureRunner(IFeatureContextFactory featureContextFactory, ScopeID scopeId, long[] objectIds, GroupByFeatureJobSettings settings)
        {
            m_contextFactory = featureContextFactory ?? throw new ArgumentNullException(nameof(featureContextFactory));
            m_settings = settings ?? throw new ArgumentNullException(nameof(settings));
            m_objectIds = objectIds ?? throw new ArgumentNullException(nameof(objectIds));
            m_scopeId = scopeId;

            foreach (var rng in m_settings.GroupingDefinitions) 
            { 
                rng.ChildIds.Clear();
                rng.GroupId = 0;
            }
        }

        /// <summary>
        /// One entry per definition, in list order; a definition that got no group object reports
        /// 0.
        /// </summary>
        public long[] CreatedGroupIds => m_settings.GroupingDefinitions.Select(r => r.GroupId).ToArray();

        public void Run(IProgressMonitor monitor)
        {
            // test if groups need to be extended to match possible gaps
            ConsolidateGroups(m_settings);

            Func<double, FeatureGroupingJobDefinition> findGroup;
            
            // Discrete mode matches Start exactly, while range mode uses both Start and End.
            if (m_settings.OneGroupPerDiscreteValue)
            {
                findGroup = FindGroupForDiscreteValue;
            }
            else //if group by range....
            {
                findGroup = FindGroupByStartAndEnd;
            }
            
            using (var context = m_contextFactory.Create(new[] { m_settings.FeatureDescriptor }))
            {
                var factory = context.Factory;
               
                AssignObjectsToGroupDefinitions(context, findGroup, monitor);

                // A cancelled scan leaves ChildIds only partly filled, so nothing is written to
                // the store.
                if (monitor.IsCanceled)
                    return;

                if (m_settings.CreateGroups)
                    CreateGroupsInObjectStore(factory);
                
                // Runs after group creation because it reads the GroupId values set there; without
                // CreateGroups, only the children are tagged.
                if (m_settings.AssignGroupTags)
                    AssignTagsInObjectStore(factory);
            }
        }

        /// <summary>
        /// Create a group object for each definition and add the matching children as well as tags
        /// </summary>
        void CreateGroupsInObjectStore(IObjectStoreFactory objectStoreFactory)
        {
            using (var store = new ObjectStoreUpdater(objectStoreFactory))
            {
                // resolve tags
                List<ObjectTag> tags = null;
                // When Tags is null or empty, groups get no tags; otherwise the same list instance
                // is handed to every group object created below.
                if (Tags != null && Tags.Length != 0)
                    tags = Tags.Select(name => new ObjectTag { Name = name, ScopeID = m_scopeId }).ToList();

                var cmds = store.Commands;
                foreach (var group in m_settings.GroupingDefinitions)
                {
                    // A skipped definition keeps GroupId 0, so CreatedGroupIds reports 0 for it.
                    if (!m_settings.CreateEmptyGroups && group.ChildIds.Count == 0)
                    {
                        continue;
                    }

                    var groupObj = new GroupObject { Name = group.GroupName, ScopeID = m_scopeId, Tags = tags };
                    store.InsertObject(groupObj);

                    // Read back after insertion so that CreatedGroupIds and tag assignment can use
                    // it.
                    group.GroupId = groupObj.Id;

                    cmds.InsertGroupChildren(groupObj.Id, group.ChildIds);
                    cmds.UpdateParentBounds(groupObj.Id);
                }
            }
        }

        void AssignTagsInObjectStore(IObjectStoreFactory objectStoreFactory)
        {
            using (var store = new ObjectStoreUpdater(objectStoreFactory))
            {
                var cmds = store.Commands;

                foreach( var group in m_settings.GroupingDefinitions)
                {
                    // One tag per definition, found or created by name in the run's scope; with
                    // GroupTag null, a definition named "A" is tagged "A".
                    string tagName = group.GroupTag ?? group.GroupName;
                    var tag = cmds.FindCreateTag(tagName, m_scopeId);

                    if (group.GroupId != 0)
                        cmds.AddTag(new[] { group.GroupId }, tag.Id);

                    if (group.ChildIds.Any())
                        cmds.AddTag(group.ChildIds.ToArray(), tag.Id);
                }
            }
        }

        void AssignObjectsToGroupDefinitions(IFeatureContext context, Func<double, FeatureGroupingJobDefinition> findGroup, IProgressMonitor monitor)
        {
            // scan all objects
            foreach (var objId in m_objectIds)
            {
                // cancel?
                if (monitor.IsCanceled)
                {
                    break;
                }

                // When no feature instance is created, the object joins no group.
                var feature = m_settings.FeatureDescriptor.CreateInstance(context, objId, monitor.Token);
                if (feature != null)
                {
                    // get feature value
                    double val = feature.GetDoubleValue(m_settings.FeatureValueIndex);

                    // get range
                    var grp = findGroup(val);
                    // A value that no definition matches leaves the object ungrouped.
                    if( grp != null )
                        grp.ChildIds.Add(objId);
                }
            }
        }

        /// <summary>
        /// Exact double comparison: 2.0 matches a definition starting at 2.0, but 2.0000001 matches
        /// none.
        /// </summary>
        FeatureGroupingJobDefinition FindGroupForDiscreteValue(double value)
        {
            // Each definition stands for the one value it starts at; the first match in list
            // order wins.
            return m_settings.GroupingDefinitions.FirstOrDefault(g => g.Start == value);
        }

        FeatureGroupingJobDefinition FindGroupByStartAndEnd(double value)
        {
            var ranges = m_settings.GroupingDefinitions;

            // Ranges are half-open and the first match in list order wins; with ranges [0,5) and
            // [5,10], the value 5 goes to the second, and 10 is caught only by the check below for
            // the last range's End.
            var grp = ranges.FirstOrDefault(g => g.Start <= value && value < g.End);
            if (grp != null)
                return grp;

            if (ranges.Any() && ranges.Last().End == value)
                return ranges.Last();

            return null;
        }

        /// <summary>
        /// Make sure groups cover/consume any potential gaps in between.
        /// </summary>
        public static void ConsolidateGroups(IEnumerable<FeatureGroupingDefinition> groups)
        {
            // Pairs each definition with the next one's Start and sets its End to that Start, so
            // ranges 0–4 and 5–10 become 0–5 and 5–10. The last End is left untouched, and a list
            // of zero or one definitions is left unchanged. The sequence is enumerated twice, once
            // by Skip and once by Zip.
            foreach (var pair in groups.Skip(1).Zip(groups, (current, previous) => new { Group = previous, Start = current.Start }))
            {
                pair.Group.End = pair.Start;
            }
        }

        public static void ConsolidateGroups(GroupByFeatureOperationSettings settings)
        {
            if (settings.AllowGapsBetweenGroups)
                return;

            ConsolidateGroups(settings.GroupingDefinitions);
        }

        public static void ConsolidateGroups(GroupByFeatureJobSettings settings)
        {
            if (settings.AllowGapsBetweenGroups)
                return;

            ConsolidateGroups(settings.GroupingDefinitions);
        }


        /// <summary>
        /// Create some groups
        /// </summary>
        public static List<FeatureGroupingDefinition> CreateGroups(int groupCount, double rangeMin, double rangeMax)
        {
            // Splits [rangeMin, rangeMax] evenly: 4 groups over 0..10 give a width of 2.5 and
            // starts 0, 2.5, 5 and 7.5. Each End is the largest double below the next Start, and
            // the last End is exactly 10. A groupCount of 0 yields an empty list.
            var groups = new List<FeatureGroupingDefinition>(groupCount);
            for (int r = 0; r < groupCount; r++)
            {
                double width = (rangeMax - rangeMin) / groupCount;
                groups.Add(new FeatureGroupingDefinition
                {
                    GroupName = "Group " + (r + 1).ToString(),
                    Start = rangeMin + r * width,
                    End = (r == groupCount - 1) ? rangeMax : GetNextSmallerValue(rangeMin + (r + 1) * width)
                });
            }

            return groups;
        }


        /// <summary>
        /// Get the biggest double value that is still smalller than @value
        /// </summary>
        static double GetNextSmallerValue(double value)
        {
            // For a positive value, stepping the IEEE 754 bit pattern down by one gives the
            // adjacent smaller double; for a negative value, stepping it up does the same. Zero
            // returns the smallest negative double.
            long l = BitConverter.DoubleToInt64Bits(value);
            if (value > 0)
                return BitConverter.Int64BitsToDouble(l - 1);
            else if (value < 0)
                return BitConverter.Int64BitsToDouble(l + 1);
            else
                return Double.Epsilon * -1; // smaller than zero
        }


        /// <summary>
        /// check that all groups are named, well ordered and do not overlap
        /// </summary>
        /// <param name="groupings">the group definitions to check</param>
        public static OperationResult ValidateRanges(IEnumerable<FeatureGroupingDefinition> groupings)
        {
            // Null only produces a warning, while an empty list passes every check and returns Ok.
            if (groupings == null)
                return OperationResult.Warning("No ranges set.");

            if (groupings.Any(f => String.IsNullOrWhiteSpace(f.GroupName)))
                return OperationResult.Error("Not all groups have a name.");

            if (groupings.Any(f => f.Start > f.End))
                return OperationResult.Error("Group start value must not be greater than group end value.");

            // Two definitions overlap when one's Start lies in the other's half-open [Start, End).
            // Definitions are told apart by reference, so two with an equal Start fail here. Every
            // pair is compared, so the cost grows with the square of the count.
            if (groupings.Any(def1 => groupings.Any(def2 => (def1 != def2) && (def1.Start >= def2.Start && def1.Start < def2.End))))
                return OperationResult.Error("Groups must not overlap.");

            return OperationResult.Ok();
        }
    }
}
