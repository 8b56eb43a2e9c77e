/*
 * Links tracks to entries by best similarity in both directions, then untangles short
 * merge-and-split regions of the resulting track graph. ConnectTracks first lets each track pick
 * its highest-scoring entry, then lets each entry pick its highest-scoring track, so one node can
 * gain several links. OptimizeTracks walks the connected graph breadth-first, collects entries
 * with more than one parent, and feeds them to SplitTrack as a worklist. SplitTrack detaches a
 * brief section that merges and then splits, and rematches its neighbours with a one-to-one,
 * many-to-one or one-to-many matching chosen by their counts. It routes each rematched group
 * through the section or a clone of it in the segment storage, and any entries it yields go back
 * onto the worklist.
 */
using calnera.analysis;
using calnera.analysis.core;
using calnera.analysis.utils;
using calnera.analysisoperations.tracking.model;
using calnera.analysisoperations.tracking.similarity;
using calnera.analysisoperations.util;
using calnera.ImageAbstraction;
using calnera.objectstore.featureprovider.graph;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace calnera.analysisoperations.tracking.matchings
{
    /// <summary>
    /// Configured only through MinimumMergeTime, CloneObjectTransform and CloneTag; the last two
    /// matter only when Clone copies a split section.
    /// </summary>
    class ManyToManyMatching : IMatching
    {
        /// <summary>
        /// Defines the maximal time between two events in time steps i.e. frames. The minimum value can be 1.
        /// </summary>
        public int MinimumMergeTime { get; set; } = 2;
        /// <summary>
        /// Handed to CopyAnalysisObjectHelper in Clone and applied to each copied section object.
        /// </summary>
        public IObjectTransform CloneObjectTransform { get; set; }

        /// <summary>
        /// Handed to CopyAnalysisObjectHelper together with CloneObjectTransform when section
        /// objects are copied.
        /// </summary>
        public ObjectTagIdentifier CloneTag { get; set; }

        /// <summary>
        /// Both passes read the same matrix, and the entry pass starts only after the track pass
        /// completes, so a track linked in the first pass can receive further links from entries in
        /// the second.
        /// </summary>
        public virtual void ConnectTracks(SimilarityMatrix matrix, ICollection<TrackEntry> tracks, ICollection<TrackEntry> entries, ICancelMonitor monitor)
        {
            // ToDictionary throws if two entries (or two tracks below) share an Id, so Ids must be
            // unique within each collection.
            Dictionary<long, TrackEntry> entryMap = entries.ToDictionary(entry => entry.Id);
            Dictionary<long, TrackEntry> trackMap = tracks.ToDictionary(track => track.Id);

            ParallelOptions options = new ParallelOptions();
            options.MaxDegreeOfParallelism = Memory.AvailableProcessors();

            Parallel.ForEach(tracks, options, (track, state) =>
            {
                ConnectTrack(matrix, track, entryMap, monitor, state);
            });

            // A cancellation seen during the first pass stops that loop early; returning here
            // means no entry pass runs at all.
            if (monitor.IsCanceled)
                return;

            Parallel.ForEach(entries, options, (entry, state) =>
            {
                ConnectEntry(matrix, trackMap, entry, monitor, state);
            });
        }

        /// <summary>
        /// Connects the track to the single entry with the highest strictly positive similarity; on
        /// equal scores the first one enumerated wins. A matrix key that is missing from the
        /// entries map makes the indexer throw KeyNotFoundException.
        /// </summary>
        protected void ConnectTrack(SimilarityMatrix matrix, TrackEntry track, Dictionary<long, TrackEntry> entries, ICancelMonitor monitor, ParallelLoopState state)
        {
            double max = 0.0;
            Dictionary<long, double> measures = matrix.GetSimilarities(track);
            if(measures == null)
                return;
            // Id 0 means no candidate: it stays 0 when the map is empty or no score is above zero,
            // and the track then stays unconnected.
            long maxId = 0;

            foreach (var kvp in measures)
            {
                if(kvp.Value > max)
                {
                    maxId = kvp.Key;
                    max = kvp.Value;
                }
            }
            if(monitor.IsCanceled)
            {
                // Stop keeps Parallel.ForEach from starting further iterations; iterations already
                // running still finish.
                state.Stop();
                return;
            }
            if (maxId == 0)
            {
                return;
            }
            TrackEntry entry = entries[maxId];
            // Several tracks can choose the same entry at once, so the lock on that shared entry
            // serializes their Connect calls.
            lock(entry)
            {
                track.Connect(entry);
            }
        }

        /// <summary>
        /// Mirror of ConnectTrack from the entry side: the entry is linked from its best-scoring
        /// track, and the edge still runs from track to entry.
        /// </summary>
        public void ConnectEntry(SimilarityMatrix matrix, Dictionary<long, TrackEntry> tracks, TrackEntry entry, ICancelMonitor monitor, ParallelLoopState state)
        {
            double max = 0.0;
            Dictionary<long, double> measures = matrix.GetSimilarities(entry);
            if(measures == null)
                return;
            long maxId = 0;

            foreach (var kvp in measures)
            {
                if(kvp.Value > max)
                {
                    maxId = kvp.Key;
                    max = kvp.Value;
                }
            }
            if(monitor.IsCanceled)
            {
                state.Stop();
                return;
            }
            if (maxId == 0)
                return;
            TrackEntry track = tracks[maxId];
            // Locked on the track because several entries may pick the same track in parallel.
            lock(track)
            {
                track.Connect(entry);
            }
        }

        public void OptimizeTracks(ObjectStorage source, ObjectStorage trackTarget, ObjectStorage segmentTarget, SimilarityMatrix matrix, IEnumerable<TrackEntry> entries, ICancelMonitor monitor)
        {
            // A zero or negative MinimumMergeTime turns the whole optimization off.
            if(MinimumMergeTime <= 0)
                return;

            // Start from the tree roots
            var visited = new HashSet<TrackEntry>();
            // Nodes with more than one parent; a set, so each merge node is queued once.
            var marked = new HashSet<TrackEntry>();

            foreach (var root in entries)
            {
                if(monitor.IsCanceled)
                    return;

                // Roots already reached from an earlier root's component are skipped, so that
                // component is not traversed again.
                if (visited.Contains(root))
                    continue;
                // Take root entry and build up a collection of all connected nodes via BFS 
                var queue = new Queue<TrackEntry>();
                queue.Enqueue(root);
                while (queue.Count > 0)
                {
                    var node = queue.Dequeue();
                    // Nodes are marked visited when enqueued, so none is queued twice.
                    foreach (var adjacent in node.Connections)
                    {
                        if (!visited.Contains(adjacent))
                        {
                            queue.Enqueue(adjacent as TrackEntry);
                            visited.Add(adjacent as TrackEntry);
                        }
                    }

                    if (node.ParentCount > 1)
                    {
                        marked.Add(node);
                    }
                }
            }
            // Worklist: SplitTrack may yield nodes that still need work, including the same entry
            // again, and these are appended until none remain.
            var nodes = new Queue<TrackEntry>(marked);
            while (nodes.Count > 0)
            {
                if(monitor.IsCanceled)
                    return;

                var node = nodes.Dequeue();
                foreach (var item in SplitTrack(source, segmentTarget, matrix, node, monitor))
                {
                    nodes.Enqueue(item);
                }
            }
        }

        /// <summary>
        /// Iterator: the rewiring runs only as the caller enumerates it, so the loop in
        /// OptimizeTracks must consume it fully for the split to happen.
        /// </summary>
        IEnumerable<TrackEntry> SplitTrack(ObjectStorage source, ObjectStorage target, SimilarityMatrix matrix, TrackEntry entry, ICancelMonitor monitor)
        {
            // Only merge nodes are handled; an entry with fewer than two parents yields nothing.
            if (entry.ParentCount < 2)
                yield break;
            TrackEntry end = entry;
            bool valid = true;

            var sectionNodes = new List<TrackEntry>();
            sectionNodes.Add(entry);

            // Example: MinimumMergeTime 3 gives a limit of 2, so a single-child chain from frame
            // 10 stops at frame 12 (12 - 10 = 2) and the check below rejects it. With the default
            // 2 the limit is 1, so a section from frame 10 ending at frame 11 is rejected, and an
            // entry whose own ChildCount is 2 is still accepted.
            int minimumMergeTime = (MinimumMergeTime - 1);
            while (end.ChildCount == 1 && sectionNodes.Last().Data.Frame - entry.Data.Frame < minimumMergeTime)
            {
                end = end.Children.First() as TrackEntry;
                sectionNodes.Add(end);

                // A second merge inside the section cannot be handled in this pass, so it is
                // yielded for its own split and this entry is marked invalid.
                if(end.ParentCount > 1)
                {
                    valid = false;
                    yield return end;
                }
            }

            // The chain ended in a dead end or a plain continuation rather than a split, so there
            // is nothing to untangle.
            if(end.ChildCount < 2)
                yield break;

            // The section lasts too long to count as a brief merge and stays connected.
            if (sectionNodes.Last().Data.Frame - entry.Data.Frame >= minimumMergeTime)
                yield break;

            if(!valid)
            {
                // Re-queues this entry so it is retried after the inner merge yielded above has
                // been split.
                yield return entry;
                yield break;
            }

            IMatching matching;
            // Example: 3 parents into the section and 2 children out of it select
            // ManyToOneMatching; 2 and 2 select OneToOneMatching.
            if (entry.ParentCount == end.ChildCount)
            {
                matching = new OneToOneMatching();
            }
            else if (entry.ParentCount > end.ChildCount)
            {
                matching = new ManyToOneMatching();
            }
            else
            {
                matching = new OneToManyMatching();
            }

            // Save all incomings that are not part of the section. 
            // They need to connected to the surviving section later on
            Dictionary<TrackEntry, List<TrackEntry>> incomings = new Dictionary<TrackEntry, List<TrackEntry>>();
            // Save outgoing connections in a dictionary. 
            // Must be done for 'ConnectTracks' to work
            Dictionary<TrackEntry, List<TrackEntry>> outgoings = new Dictionary<TrackEntry, List<TrackEntry>>();
            foreach (var child in entry.Parents)
            {
                // The loop variable is a parent of entry. Its links to other children are saved,
                // then all its child links are cleared, leaving it an open track end for
                // rematching.
                var list = new List<TrackEntry>(child.Children.OfType<TrackEntry>().Where(child => child != entry));
                child.ClearChildren();
                incomings[child as TrackEntry] = list;
            }

            foreach (var parent in end.Children)
            {
                // Each child of end likewise keeps its other parents in outgoings and loses all
                // parent links, becoming an open entry for rematching.
                var list = new List<TrackEntry>(parent.Parents.OfType<TrackEntry>().Where(parent => parent != end));
                parent.ClearParents();
                outgoings[parent as TrackEntry] = list;
            }

            // Disconnect merging event
            entry.ClearParents();
            // With both sides cleared, the nodes from entry to end are cut off from their
            // neighbours and keep only their internal chain.
            end.ClearChildren();

            // Calculate new similarity matrix and connect new segments
            matrix.CalculateSimilarities(incomings.Keys, outgoings.Keys, monitor);
            if (monitor.IsCanceled)
                yield break;
            // The matching links parents directly to children by fresh similarity; those direct
            // links are then replaced by routes through the section.
            matching.ConnectTracks(matrix, incomings.Keys, outgoings.Keys, monitor);
            if (monitor.IsCanceled)
                yield break;

            // The first group reuses the original section nodes; each later group gets a fresh
            // clone.
            bool firstReconnection = true;
            // Reconnect incomings (if any). 
            // Needs only to be done for each outgoing segment once
            if (incomings.Count > outgoings.Count)
            {
                // When parents outnumber children, the matching gathered several parents onto each
                // child, so each child is rewired once.
                foreach (TrackEntry child in outgoings.Keys)
                {
                    // Only track entries that were previously connected to the section
                    if (child.HasParents)
                    {
                        List<TrackEntry> newSection = firstReconnection ? sectionNodes : Clone(source, target, sectionNodes, monitor);
                        if (monitor.IsCanceled)
                            yield break;
                        var first = newSection.First();
                        var last = newSection.Last();
                        firstReconnection = false;

                        // Each parent matched to this child moves onto the section start, and each
                        // child those parents held hangs off the section end. For example, parents
                        // A and B matched to C become A→first, B→first and last→C.
                        var oldParents = child.Parents;
                        var oldChildren = oldParents.SelectMany(parent => parent.Children).Distinct().ToList();
                        foreach (var oldParent in oldParents)
                        {
                            oldParent.ClearChildren();
                            oldParent.Connect(first);
                        }

                        foreach (var oldChild in oldChildren)
                        {
                            oldChild.ClearParents();
                            last.Connect(oldChild);
                        }

                        // A section start that now has several parents is a new merge and is
                        // yielded for another split pass.
                        if (first.ParentCount > 1)
                            yield return first;
                    }
                }
            }
            else
            {
                // Otherwise each parent was given one or more children, so each parent is rewired
                // once.
                foreach (TrackEntry parent in incomings.Keys)
                {
                    // Only track entries that were previously connected to the section
                    if (parent.HasChildren)
                    {
                        // Create a copy of section track entries, skip this step on first reconnection
                        List<TrackEntry> newSection = firstReconnection ? sectionNodes : Clone(source, target, sectionNodes, monitor);
                        if(monitor.IsCanceled)
                            yield break;
                        var first = newSection.First();
                        var last = newSection.Last();
                        firstReconnection = false;

                        // Find children of parent and replace them
                        var oldChildren = parent.Children;
                        // Parents that share any of these children also move onto the section
                        // start, so a child claimed by several parents is reached through a single
                        // copy.
                        var oldParents = oldChildren.SelectMany(child => child.Parents).Distinct().ToList();
                        foreach (var oldParent in oldParents)
                        {
                            oldParent.ClearChildren();
                            oldParent.Connect(first);
                        }

                        foreach (var oldChild in oldChildren)
                        {
                            oldChild.ClearParents();
                            last.Connect(oldChild);
                        }
                    }
                }
            }

            // Reconnect saved incomings and outgoings
            foreach (var kvp in incomings)
            {
                foreach (var segment in kvp.Value)
                {
                    // Links saved before detaching, which never ran through the section, are
                    // restored as they were.
                    kvp.Key.Connect(segment);
                }
            }
            foreach (var kvp in outgoings)
            {
                foreach (var segment in kvp.Value)
                {
                    // Restored in the original direction, from the saved parent to the outgoing
                    // entry.
                    segment.Connect(kvp.Key);
                }
            }
        }

        /// <summary>
        /// Copies the section's stored objects into target and returns a new chain of TrackEntry
        /// nodes carrying the copies' Ids, in the same order.
        /// </summary>
        List<TrackEntry> Clone(ObjectStorage source, ObjectStorage target, List<TrackEntry> entries, ICancelMonitor monitor)
        {
            IDictionary<Int64, Int64> clonedIds;
            using (var sourceStore = AnalysisCore.Site.GetObjectStoreFactory(source.Document, true).CreateStore())
            using (var helper = new CopyAnalysisObjectHelper(target, CloneObjectTransform, CloneTag))
            {
                helper.CopyFrom(sourceStore, entries.Select(entry => entry.Id).ToArray(), new NullProgressMonitor(monitor));
                clonedIds = helper.OriginalToCopyMap;
            }
            // On cancellation the original entries come back, so the caller would reuse the
            // original section instead of a copy.
            if (monitor.IsCanceled)
                return entries;
            // Each section entry must map to exactly one copy; any other count aborts with an
            // exception.
            if (clonedIds.Count != entries.Count)
                throw new Exception("Something went wrong cloning track sections.");
            target.AddOwned(clonedIds.Values.ToArray(), false);

            // Each clone reuses its original's Data, so frame numbers match the source section.
            var clonedSegments = entries.Select(entry => new TrackEntry()
                                    {
                                        Id = clonedIds[entry.Id],
                                        Data = entry.Data
                                    }).ToList();

            var head = clonedSegments.First();
            // Each clone is connected to the next, rebuilding the section as one linear chain.
            foreach (var segment in clonedSegments.Skip(1))
            {
                head.Connect(segment);
                head = segment;
            }
            return clonedSegments;
        }
    }
}
