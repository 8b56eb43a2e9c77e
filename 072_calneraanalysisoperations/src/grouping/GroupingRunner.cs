/*
 * Builds group objects for a grouping operation by splitting the primary input's cropped extent
 * into slices, optionally per time point, per Z and per input. Run expands the settings into group
 * definitions, each holding a name and an object selection. For each definition it finds the
 * matching object ids and inserts a group with those ids as children, then adds all new group ids
 * to the output storage. Progress is charged three units per definition, whether the group is
 * created, left empty or skipped.
 */
using calnera.analysis;
using calnera.analysis.core;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.features;
using System.Drawing;
using static calnera.analysis.AnalysisCore;

namespace calnera.analysisoperations.grouping
{
    /// <summary>
    /// Helper class for GroupingOperation that handles the actual group generation logic
    /// </summary>
    internal class GroupingRunner : IDisposable
    {
        /// <summary>
        /// Input tags whose names select the objects to group. With per-input grouping, each one
        /// gets its own groups.
        /// </summary>
        private readonly ObjectTagIdentifier[] m_inputs;
        /// <summary>
        /// Supplies the split flags, the name used as the group prefix, and the input and output
        /// ports.
        /// </summary>
        private readonly GroupingOperation m_operation;

        public GroupingRunner(ObjectTagIdentifier[] inputs, GroupingOperation operation)
        {
            ArgumentNullException.ThrowIfNull(inputs);
            ArgumentNullException.ThrowIfNull(operation);

            m_inputs = inputs;
            m_operation = operation;
        }

        public bool GroupsPerTimepoint { get => m_operation.CreateAGroupPerTimePoint; }
        public bool GroupsPerZ { get => m_operation.CreateAGroupPerZ; }
        public bool GroupsPerInput { get => m_operation.CreateAGroupPerInput; }
        public bool CreateEmptyGroups { get => m_operation.CreateEmptyGroups; }

        public void Dispose()
        {
        }

        internal void Run(IProgressMonitor monitor)
        {
            // The output storage's document provides the object store factory. Without a factory,
            // or with no time points in the extent, nothing is done.
            ObjectStorage storage = m_operation.GetOutputStorage<ObjectStorage>(0);
            var factory = Site.GetObjectStoreFactory(storage.Document, true);
            if (factory == null)
                return;

            var extent = m_operation.GetPrimaryInputPort()?.Extent;
            if (extent == null || extent.CroppedBounds.SizeT == 0)
                return;

            var definitions = GenerateGroupDefinitions(extent.CroppedBounds).ToArray();
            int total = definitions.Length;
            List<long> groups = new List<long>(total);
            using (var outputUpdater = new ObjectStoreUpdater(factory))
            {
                // Three units per definition: one for the id search and two for inserting children
                // and updating bounds. The two are charged at once when a group is skipped or
                // empty.
                monitor.BeginTask(total * 3);

                foreach (var definition in definitions)
                {
                    // Cancelling returns before the collected ids are added to the storage and
                    // before Done is called.
                    if (monitor.IsCanceled)
                        return;
                    var groupObject = CreateGroupObject(outputUpdater, definition, monitor);
                    if (groupObject != null)
                        groups.Add(groupObject.Id);
                }
            };
            // Group ids are added to the storage in one call after all groups are inserted.
            if (groups.Count > 0)
                storage.AddOwned(groups.ToArray(), true);
            monitor.Done();
        }

        /// <summary>
        /// Yields the cross product of dimension constraints and inputs. When groups are not per
        /// input, a single null input stands for all inputs and the group is named after the
        /// operation.
        /// </summary>
        internal IEnumerable<GroupDefinition> GenerateGroupDefinitions(Bounds4D croppedBounds)
        {
            var constraints = BuildConstraints(croppedBounds);
            var inputs = GroupsPerInput
                ? m_inputs
                : new ObjectTagIdentifier?[] { null };

            var scopeId = m_operation.GetOutputStorage<ObjectStorage>(0).ScopeID;
            foreach (var constraint in constraints)
            {
                foreach (var input in inputs)
                {
                    yield return new GroupDefinition()
                    {
                        ScopeID = scopeId,
                        GroupName = constraint.BuildGroupName(input?.Name ?? m_operation.Name),
                        Selection = CreateSelection(constraint, input, scopeId)
                    };
                }
            }
        }

        private FindObjectIdSelection CreateSelection(DimensionConstraint constraint, ObjectTagIdentifier? singleInput, ScopeID scopeId)
        {
            // A null input means every input, so the distinct tag names of all inputs are searched
            // together.
            string[] tags = singleInput == null
                ? m_inputs.Select(input => input.Name).Distinct().ToArray()
                : [singleInput.Name];
            return new FindObjectIdSelection
            {
                ScopeId = scopeId,
                Tags = tags,
                T = constraint.T,
                Z1 = constraint.Z,
                Z2 = constraint.Z,
            };
        }

        private GroupObject? CreateGroupObject(ObjectStoreUpdater outputUpdater, GroupDefinition groupDefinition, IProgressMonitor monitor)
        {
            long[] members = ObjectStoreHelper.FindObjectIds(outputUpdater.Store, groupDefinition.Selection).ToArray();
            monitor.Worked();
            // Without CreateEmptyGroups, a definition with no members is skipped and its remaining
            // two progress units are charged here.
            if (!CreateEmptyGroups && (members == null || members.Length == 0))
            {
                monitor.Worked(2);
                return null;
            }

            // The color and tag name come from the first object tag of the primary output extent.
            // First throws if that extent has none.
            GroupObject group = new GroupObject()
            {
                Name = groupDefinition.GroupName,
                Color = m_operation.GetPrimaryOutputPort().Extent.ObjectTags.First().CustomColor.ToArgb(),
                Tags =
                [
                    new ObjectTag()
                    {
                        Name = m_operation.GetPrimaryOutputPort().Extent.ObjectTags.First().Name,
                        ScopeID = groupDefinition.ScopeID
                    },
                ],
                ScopeID = groupDefinition.ScopeID
            };
            outputUpdater.InsertObject(group);

            long groupId = group.Id;
            // Empty groups are inserted without children, and their bounds are not updated.
            if (members == null || members.Length == 0)
            {
                monitor.Worked(2);
                return group;
            }
            outputUpdater.Commands.InsertGroupChildren(groupId, members);

            monitor.Worked();
            // Updates the group's bounds once its children are in place.
            outputUpdater.Commands.UpdateParentBounds(groupId);
            monitor.Worked();

            return group;
        }

        private IEnumerable<DimensionConstraint> BuildConstraints(Bounds4D croppedBounds)
        {
            // A dimension that is not split contributes a single null, so the cross product still
            // has one entry for it.
            var rangeZ = GroupsPerZ
                ? Range(croppedBounds.Z1, croppedBounds.Z2)
                : Enumerable.Repeat(default(int?), 1);
            var rangeT = GroupsPerTimepoint
                ? Range(croppedBounds.T1, croppedBounds.T2)
                : Enumerable.Repeat(default(int?), 1);
            // Time is the outer loop and Z the inner one. For example, T1=0, T2=1 and Z1=0, Z2=2
            // with both splits give six constraints: (0,0), (0,1), (0,2), (1,0), (1,1), (1,2).
            return rangeT.SelectMany((t) => rangeZ, (t, z) => new DimensionConstraint(t, z));
        }

        /// <summary>
        /// Inclusive at both ends. A start above the end yields nothing, which leaves no
        /// constraints and so no groups.
        /// </summary>
        internal static IEnumerable<int?> Range(int start, int end)
        {
            for (int i = start; i <= end; i++)
            {
                yield return i;
            }
        }

        private record struct DimensionConstraint(int? T, int? Z)
        {
            public string BuildGroupName(string prefix)
            {
                // Indexes are shown one-based: prefix "P" with T 0 and Z 4 gives "P, time point 1,
                // Z 5". With no split, the prefix is used as is.
                if (T == null && Z == null)
                    return prefix;
                var result = new System.Text.StringBuilder(prefix);
                if (T != null)
                    result.Append($", time point {(T == null ? (int?)null : (int)T + 1)}");
                if (Z != null)
                    result.Append($", Z {(Z == null ? (int?)null : (int)Z + 1)}");
                return result.ToString();
            }
        }
    }
}
