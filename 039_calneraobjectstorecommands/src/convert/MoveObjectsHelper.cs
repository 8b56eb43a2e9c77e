/*
 * Moves stored objects by an ObjectTranslation (location, plane, frame and/or scope), together
 * with every descendant reachable through child links. Run and Undo each open one
 * ObjectStoreUpdater whose commands all other methods use, walk each root's subtree depth-first
 * with a stack of tasks, and record an undo entry per moved object. Track objects that are parents
 * of moved objects are collected along the way; afterwards the spots of those parents that were
 * not moved themselves are shifted by the recorded deltas. Last, ancestor bounds are refreshed and
 * the touched parents are exposed through UpdatedParents.
 */
using System.Collections.Generic;
using System.Linq;
using calnera.objectstore.features;
using calnera.objectstore.geometry;
using calnera.objectstore.math;

namespace calnera.objectstore.commands.convert
{
    internal class MoveObjectsHelper
    {
        /// <summary>
        /// Keyed by moved object id; holds the deltas actually applied, which Undo negates and
        /// MoveTrackParents reuses to shift spots.
        /// </summary>
        private readonly IDictionary<long, ObjectTranslationUndoEntry> m_undoInfo =
            new Dictionary<long, ObjectTranslationUndoEntry>();
        /// <summary>
        /// Shared across all roots of one call, so an object reachable from several roots is
        /// visited only once and its undo entry is added only once.
        /// </summary>
        private readonly ISet<long> m_processed = new HashSet<long>();
        /// <summary>
        /// Track objects found as parents of moved objects; they are updated after all moves.
        /// </summary>
        private readonly ISet<long> m_trackParents = new HashSet<long>();
        private readonly int[] m_supportedTypes;
        private readonly IList<long> m_ignored = new List<long>();
        private ISet<long> m_updatedParents;

        /// <summary>
        /// Scope the most recently moved object had before its move.
        /// </summary>
        private ScopeID m_previousScopeId;
        private ObjectStoreUpdater m_updater;
        private IObjectStoreCommands m_commands;

        public MoveObjectsHelper()
        {
            m_supportedTypes = new[]
            {
                (int)StorageObjectType.Segment,
                (int)StorageObjectType.Tracking,
                (int)StorageObjectType.Correction,
                (int)StorageObjectType.Validation,
                (int)StorageObjectType.Annotation,
                (int)StorageObjectType.ReOrigin,
                (int)StorageObjectType.Lineage
            };
        }

        public IDictionary<long, ObjectTranslationUndoEntry> UndoInfo => m_undoInfo;

        public ScopeID PreviousScopeId => m_previousScopeId;

        public ICollection<long> Ignored => m_ignored;

        public ICollection<long> UpdatedParents => m_updatedParents;

        public void Run(long[] objectIds, ObjectTranslation translation, IObjectStoreFactory factory)
        {
            // m_updater and m_commands are only usable inside this block; every helper method
            // called below depends on them.
            using (m_updater = new ObjectStoreUpdater(factory))
            {
                m_commands = m_updater.Commands;

                foreach (var id in objectIds)
                {
                    var tasks = new Stack<MoveObjectTask>();
                    tasks.Push(new MoveObjectTask(id));

                    RunTasks(tasks, translation);
                }

                MoveTrackParents();

                // Update the bounding box of the parents of the moved elements
                var updatedObjectIds = m_undoInfo.Keys.ToArray();
                // Runs after MoveTrackParents so that the bounds of all ancestors reflect the
                // final positions.
                m_updatedParents = m_commands.UpdateAncestorBounds(updatedObjectIds);
            }
        }

        /// <summary>
        /// Replays stored moves backwards: each entry is moved by its negated deltas, e.g. DeltaX 5
        /// and DeltaT 2 become -5 and -2.
        /// </summary>
        public void Undo(IDictionary<long, ObjectTranslationUndoEntry> undoEntries, ScopeID? scopeId, IObjectStoreFactory factory)
        {
            using (m_updater = new ObjectStoreUpdater(factory))
            {
                m_commands = m_updater.Commands;

                foreach (var entry in undoEntries)
                {
                    var tasks = new Stack<MoveObjectTask>();
                    tasks.Push(new MoveObjectTask(entry.Key));

                    var reverseTranslation = new ObjectTranslation
                    {
                        LocationDelta = new System.Drawing.Size(-entry.Value.DeltaX, -entry.Value.DeltaY),
                        PlaneDelta = -entry.Value.DeltaZ,
                        FrameDelta = -entry.Value.DeltaT
                    };

                    // Scope is only changed back when a previous scope is given.
                    if (scopeId.HasValue)
                    {
                        reverseTranslation.ScopeId = scopeId.Value;
                    }

                    RunTasks(tasks, reverseTranslation);
                }

                MoveTrackParents();

                // Update the bounding box of the parents of the moved elements
                var updatedObjectIds = m_undoInfo.Keys.ToArray();
                m_updatedParents = m_commands.UpdateAncestorBounds(updatedObjectIds);
            }
        }

        private void RunTasks(Stack<MoveObjectTask> tasks, ObjectTranslation translation)
        {
            while (tasks.Count > 0)
            {
                // The task is peeked first so it can be popped along either path below.
                var task = tasks.Peek();

                if (m_processed.Contains(task.Id))
                {
                    tasks.Pop();
                    continue;
                }

                // Every new task starts unchecked, so each unprocessed object is checked here; an
                // unsupported one is recorded as ignored and its children are not pushed from it.
                if (task.IsUnchecked && !IsSupported(task, translation))
                {
                    m_ignored.Add(task.Id);
                    tasks.Pop();
                    m_processed.Add(task.Id);
                    continue;
                }

                // The object is marked processed before its children are pushed, so a link back to
                // it does not move it twice.
                var objectTask = tasks.Pop();
                m_processed.Add(objectTask.Id);

                foreach (var childId in RunSingleTask(objectTask, translation))
                {
                    tasks.Push(new MoveObjectTask(childId));
                }
            }
        }

        /// <summary>
        /// Reads the object's type and, if needed, the object itself into the task so RunSingleTask
        /// can reuse them. Unsupported types are refused, as are objects with any parent or child
        /// when the frame changes or when the scope changes.
        /// </summary>
        private bool IsSupported(MoveObjectTask objectTask, ObjectTranslation translation)
        {
            objectTask.TypeId = m_commands.GetObjectType(objectTask.Id);
            if (!m_supportedTypes.Contains(objectTask.TypeId))
            {
                return false;
            }

            // The parent/child lookup is cached here so that it runs at most once even when both
            // frame and scope change.
            bool? hasGraph = null;
            if (translation.UseFrame)
            {
                hasGraph = m_commands.GetParentIds(objectTask.Id).Cast<long>().Any() ||
                           m_commands.GetChildrenIds(objectTask.Id).Cast<long>().Any();
                if (hasGraph.Value)
                {
                    return false;
                }
            }

            objectTask.StorageObject = m_commands.GetObject(objectTask.Id);
            if (translation.UseScope && objectTask.StorageObject.ScopeID != translation.ScopeId)
            {
                hasGraph ??= m_commands.GetParentIds(objectTask.Id).Cast<long>().Any() ||
                             m_commands.GetChildrenIds(objectTask.Id).Cast<long>().Any();

                if (hasGraph.Value)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Loads only the parts the translation touches, applies it to the in-memory object,
        /// records the undo entry, then writes back geometry, bounds, scope and layouts. It returns
        /// the child ids for the caller to push.
        /// </summary>
        private IEnumerable<long> RunSingleTask(MoveObjectTask objectTask, ObjectTranslation translation)
        {
            // Reuses the object loaded during the support check when there is one.
            var obj = objectTask.StorageObject ?? m_commands.GetObject(objectTask.Id);
            var trackObj = obj as TrackObject;
            var traceObj = obj as TraceObject;

            // Location and plane shifts change geometry; a frame shift alone only changes bounds
            // and, for tracks, the layout.
            var hasLocation = translation.UseLocation || translation.UsePlane;
            var hasGeometry = hasLocation || translation.UseFrame;
            
            var changeScope = translation.UseScope && translation.ScopeId != obj.ScopeID;
            var changeFrame = translation.UseFrame;

            // Track layouts follow location and frame shifts, while trace layouts are only
            // reloaded for location or plane shifts.
            var updateTrackLayout = (hasLocation || changeFrame) && trackObj != null;
            var updateTraceLayout = hasLocation && traceObj != null;

            m_previousScopeId = obj.ScopeID;

            if (hasLocation)
            {
                obj.Geometries = m_commands.GetGeometry(obj.Id).ToList();
            }

            if (updateTrackLayout)
            {
                trackObj.Layout = m_commands.GetTrackLayout(trackObj.Id);
            }

            if (updateTraceLayout)
            {
                traceObj.Layout = m_commands.GetTraceLayout(traceObj.Id);
            }

            var undoEntry = ObjectTranslationHelper.Apply(translation, obj);
            // Add throws on a repeated id, which the processed set prevents within one helper.
            m_undoInfo.Add(obj.Id, undoEntry);

            if (hasLocation)
            {
                m_commands.UpdateGeometry(obj.Geometries);
            }

            if (hasGeometry)
            {
                m_commands.SetBounds(obj.Id, obj.Bounds);
            }

            if (changeScope)
            {
                // Tags are copied into a list before removal, then re-added by name after the
                // scope change.
                var tags = m_commands.GetTags(obj.Id).ToList();
                foreach (var tag in tags)
                {
                    m_commands.RemoveTag(obj.Id, tag.Id);
                }

                m_commands.SetScope(obj.Id, obj.ScopeID);

                m_updater.AddTags(obj.Id, tags.Select(tag => tag.Name));
            }

            if (updateTrackLayout)
            {
                m_commands.UpdateTrackLayout(trackObj.Layout);
            }

            if (updateTraceLayout)
            {
                m_commands.InsertOrReplaceTraceLayout(traceObj.Id, traceObj.Layout);
            }

            // Parents with track links are remembered so their layouts can be updated after all
            // moves.
            foreach (var parentId in m_commands.GetTrackParents(obj.Id))
            {
                m_trackParents.Add(parentId);
            }

            return m_commands.GetChildrenIds(objectTask.Id);
        }

        /// <summary>
        /// For each collected track parent that was not itself moved, every spot that belongs to a
        /// moved object is shifted by that object's deltas and stored back in the section. The
        /// layout is then saved and the parent's bounding-box geometries are rebuilt from the new
        /// layout bounds, keeping their ids.
        /// </summary>
        private void MoveTrackParents()
        {
            foreach (var id in m_trackParents)
            {
                // A parent that was moved itself already had its layout updated by RunSingleTask.
                if (m_processed.Contains(id))
                {
                    continue;
                }

                var layout = m_commands.GetTrackLayout(id);
                foreach (var section in layout.Sections)
                {
                    for (var i = 0; i < section.Spots.Length; i++)
                    {
                        var spot = section.Spots[i];
                        if (m_undoInfo.TryGetValue(spot.Id, out var undoEntry))
                        {
                            // Processed spots that were skipped as unsupported have no undo entry,
                            // so they keep their place.
                            spot.X += undoEntry.DeltaX;
                            spot.Y += undoEntry.DeltaY;
                            spot.Z += undoEntry.DeltaZ;
                            spot.T += undoEntry.DeltaT;

                            section.Spots[i] = spot;
                        }
                    }
                }

                layout.Invalidate();
                m_commands.UpdateTrackLayout(layout);

                // Update geometry
                var geom = m_commands.GetGeometry(id)
                    .OfType<BoundingBoxGeometry>()
                    .Select(g =>
                    {
                        // The geometry id is kept so that UpdateGeometry replaces the existing
                        // geometry rather than being given a new one.
                        var boxGeometry = new BoundingBoxGeometry(layout.GetBounds()) {Id = g.Id};
                        return boxGeometry;
                    })
                    .ToList();

                m_commands.UpdateGeometry(geom);
            }
        }
    }
}
