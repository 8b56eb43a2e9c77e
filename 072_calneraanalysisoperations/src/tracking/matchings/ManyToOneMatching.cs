/*
 * Links each track to its best-scoring entry in one parallel pass, so several tracks may share an
 * entry while entries make no choice of their own.
 */
using calnera.analysis.utils;
using calnera.analysisoperations.tracking.model;
using calnera.analysisoperations.tracking.similarity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using calnera.ImageAbstraction;
using calnera.objectstore.featureprovider.graph;
using calnera.analysis.core;
using calnera.analysisoperations.util;

namespace calnera.analysisoperations.tracking.matchings
{
    class ManyToOneMatching : IMatching
    {
        /// <summary>
        /// There is no entry pass, so an entry that no track picks stays unconnected.
        /// </summary>
        public void ConnectTracks(SimilarityMatrix matrix, ICollection<TrackEntry> tracks, ICollection<TrackEntry> entries, ICancelMonitor monitor)
        {
            Dictionary<long, TrackEntry> entryMap = entries.ToDictionary(entry => entry.Id);

            ParallelOptions options = new ParallelOptions();
            options.MaxDegreeOfParallelism = Memory.AvailableProcessors();
            
            Parallel.ForEach(tracks, options, (track, state)=>
            {
                ConnectTrack(matrix, track, entryMap, monitor, state);
            });
        }

        /// <summary>
        /// Picks the entry with the highest strictly positive score; maxId 0 means there is none,
        /// and on equal scores the first one enumerated wins.
        /// </summary>
        public void ConnectTrack(SimilarityMatrix matrix, TrackEntry track, Dictionary<long, TrackEntry> entries, ICancelMonitor monitor, ParallelLoopState state)
        {
            double max = 0.0;
            Dictionary<long, double> measures = matrix.GetSimilarities(track);
            if (measures == null)
                return;
            long maxId = 0;

            foreach (var kvp in measures)
            {
                if (kvp.Value > max)
                {
                    maxId = kvp.Key;
                    max = kvp.Value;
                }
            }
            if (monitor.IsCanceled)
            {
                state.Stop();
                return;
            }
            if (maxId == 0)
            {
                return;
            }
            TrackEntry entry = entries[maxId];
            // Several tracks may pick the same entry at once, so Connect runs under a lock on that
            // entry.
            lock(entry)
            {
                track.Connect(entry);
            }
        }

        /// <summary>
        /// No post-processing: the connections made by ConnectTracks stay as they are.
        /// </summary>
        public void OptimizeTracks(ObjectStorage source, ObjectStorage trackTarget, ObjectStorage segmentTarget, SimilarityMatrix matrix, IEnumerable<TrackEntry> entries, ICancelMonitor monitor)
        {

        }
    }
}
