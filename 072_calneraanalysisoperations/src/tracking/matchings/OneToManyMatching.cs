/*
 * Connects each incoming entry to the one track it is most similar to, independently of all other
 * entries, so several entries can join the same track. ConnectTracks indexes the tracks by Id and
 * spreads the entries over parallel workers. Each worker runs ConnectEntry, which reads the
 * entry's similarity row from the matrix and connects the entry to the track with the highest
 * score.
 */
using calnera.analysisoperations.tracking.model;
using calnera.analysisoperations.tracking.similarity;
using calnera.analysis.utils;
using calnera.ImageAbstraction;
using System.Threading.Tasks;

namespace calnera.analysisoperations.tracking.matchings;

/// <summary>
/// Enumerate track objects best matches. One track might have several matching objects!
/// Targets can be split up!
/// 
/// Time complexity for calculating similarity with n = tracks.Count: O(n)
/// Memory complexity for calculating similarity with n = tracks.Count: O(n)
/// </summary>
internal class OneToManyMatching : IMatching
{
    public void ConnectTracks(SimilarityMatrix matrix, ICollection<TrackEntry> tracks, ICollection<TrackEntry> entries, ICancelMonitor monitor)
    {
        // Similarity keys are looked up in this map as track Ids, and ToDictionary throws if two
        // tracks share an Id.
        var trackMap = tracks.ToDictionary(track => track.Id);

        var parallelOptions = new ParallelOptions();
        parallelOptions.MaxDegreeOfParallelism = Memory.AvailableProcessors();

        Parallel.ForEach(entries, parallelOptions,
            (entry, state) =>
            {
                ConnectEntry(matrix, trackMap, entry, monitor, state);
            }
        );
    }

    public void ConnectEntry(SimilarityMatrix matrix, Dictionary<long, TrackEntry> tracks,
                                  TrackEntry entry, ICancelMonitor monitor, ParallelLoopState state)
    {
        var value = 0.0;

        var objectSimilarities = matrix.GetSimilarities(entry);
        if (objectSimilarities == null) return;

        var key = (long) 0;
        foreach (var sim in objectSimilarities)
        {
            // Only scores above 0 count, and on a tie the earlier key is kept. If nothing beats 0,
            // key stays 0 and the entry is left unconnected.
            if (sim.Value > value)
            {
                key = sim.Key;
                value = sim.Value;
            }
        }

        // Cancellation is checked only after the scan, and ParallelLoopState.Stop keeps further
        // entries from starting.
        if (monitor.IsCanceled){
            state.Stop();
            return;
        }

        if (key == 0) return;

        var track = tracks[key];
        // Parallel workers can pick the same track, so Connect runs under that track's lock.
        lock (track) track.Connect(entry);
    }

    /// <summary>
    /// No optimization step: the call does nothing.
    /// </summary>
    public void OptimizeTracks(calnera.analysis.core.ObjectStorage source, calnera.analysis.core.ObjectStorage trackTarget,
                               calnera.analysis.core.ObjectStorage segmentTarget,
                               SimilarityMatrix matrix, IEnumerable<TrackEntry> entries, ICancelMonitor monitor)
    { }
}
