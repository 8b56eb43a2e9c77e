/*
 * Greedily connects tracks to entries so that each entry joins at most one track, while a track
 * may take up to MaxSplits entries. ConnectionFinder keeps the remaining tracks in an array and
 * the remaining entries in a dictionary by Id. Run scans the tracks in parallel chunks of 512 into
 * per-chunk best slots, reduces those slots to the single highest positive similarity, and updates
 * the candidate sets. ConnectTracks connects each returned pair until the round limit is reached,
 * the work is cancelled, or no positive pair is left.
 */
using calnera.analysisoperations.tracking.model;
using calnera.analysisoperations.tracking.similarity;
using calnera.analysis.utils;
using calnera.ImageAbstraction;
using System.Threading.Tasks;

namespace calnera.analysisoperations.tracking.matchings;

/// <summary>
/// Enumerate track objects best matches. Targets can be split only to MaxSplits tracks!
/// 
/// Time complexity for calculating similarity with n = tracks.Count: O(n²)
/// Memory complexity for calculating similarity with n = tracks.Count: O(n)
/// </summary>
internal class RestrictedOneToManyMatching : IMatching
{
    /// <summary>
    /// This limit is copied into ConnectionFinder when ConnectTracks starts and is used to bound
    /// its rounds.
    /// </summary>
    public int MaxSplits {get; set;}

    private class ConnectionFinder
    {
        // Size of chuncks for farm out.
        private static int CHUNKSIZE = 512;

        // Limits
        private int m_maxSplits;

        // Input: No modification
        private SimilarityMatrix m_matrix;
        /// <summary>
        /// Nulling a slot instead of removing it keeps the track indices stored in m_chunk_tracks
        /// valid.
        /// </summary>
        private TrackEntry[] m_tracks;
        private Dictionary<long, TrackEntry> m_entries;
        private ICancelMonitor m_monitor;

        // Buffers for the Threads
        private int[] m_chunk_tracks;
        private long[] m_chunk_entries;
        private double[] m_chunk_values;
        private int NumberOfChunks { get { return m_chunk_tracks.Length; } }

        // Output
        public bool HasResult { get { return Track != null; } }
        public TrackEntry Track { get; private set; }
        public TrackEntry Entry { get; private set; }

        public ConnectionFinder(SimilarityMatrix matrix, ICollection<TrackEntry> tracks, ICollection<TrackEntry> entries,
            int maxSplits,
            ICancelMonitor monitor)
        {
            m_maxSplits = maxSplits;
            m_matrix = matrix;
            m_tracks = tracks.ToArray();
            m_entries = entries.ToDictionary(entry => entry.Id);
            m_monitor = monitor;

            // Ceiling division with at least one chunk. For example, 600 tracks give 599/512+1 = 2
            // chunks, the second holding indices 512 to 599.
            int numberOfChunks = Math.Max(1, (m_tracks.Length - 1) / CHUNKSIZE + 1);
            m_chunk_tracks = new int[numberOfChunks];
            m_chunk_entries = new long[numberOfChunks];
            m_chunk_values = new double[numberOfChunks];
        }

        public void Run()
        {
            Track = null;
            Entry = null;

            var parallelOptions = new ParallelOptions();
            parallelOptions.MaxDegreeOfParallelism = Memory.AvailableProcessors();

            /* 
             * Find maxima in each chunk.
             */
            Parallel.For(0, NumberOfChunks, parallelOptions, FindMaximumInChunk);
            if (m_monitor.IsCanceled) return;

            /*
             * Find maximum of these maxima.
             */
            for (int i = 1; i < NumberOfChunks; i++)
            {
                // The strict > keeps the earlier chunk on ties.
                if (m_chunk_values[i] > m_chunk_values[0])
                {
                    m_chunk_tracks[0] = m_chunk_tracks[i];
                    m_chunk_entries[0] = m_chunk_entries[i];
                    m_chunk_values[0] = m_chunk_values[i];
                }
            }

            // A negative index means no chunk found a positive similarity, so Track is left null.
            if (m_chunk_tracks[0] >= 0)
            {
                Track = m_tracks[m_chunk_tracks[0]];
                Entry = m_entries[m_chunk_entries[0]];

                // ChildCount is read before the returned pair is connected, so the +1 counts that
                // connection. With m_maxSplits 3, a track with ChildCount 2 is retired (3 >= 3).
                if (Track.ChildCount + 1 >= m_maxSplits) m_tracks[m_chunk_tracks[0]] = null;
                // Every entry joins only one track, so it always leaves the candidates. This also
                // stops the same pair from being found again.
                m_entries.Remove(Entry.Id);
            }
        }

        private void FindMaximumInChunk(int i)
        {
            /*
             * Initialize.
             */
            m_chunk_tracks[i] = -1;
            m_chunk_entries[i] = 0;
            m_chunk_values[i] = 0;

            /*
             * Find maximum in this chunk.
             */
            int firstTrack = i * CHUNKSIZE;
            int lastTrack = Math.Min(firstTrack + CHUNKSIZE, m_tracks.Length);

            for (int trackIdx = firstTrack; trackIdx < lastTrack; trackIdx++)
            {
                if (m_monitor.IsCanceled) return;

                var track = m_tracks[trackIdx];

                if (track == null) continue;

                var trackSimilarities = m_matrix.GetSimilarities(track);
                if (trackSimilarities == null) continue;

                foreach (var sim in trackSimilarities)
                {
                    // Skips entries that were already connected in an earlier run.
                    if (!m_entries.ContainsKey(sim.Key)) continue;
                    if (sim.Value <= m_chunk_values[i]) continue;

                    m_chunk_values[i] = sim.Value;
                    m_chunk_tracks[i] = trackIdx;
                    m_chunk_entries[i] = sim.Key;
                }
            }
        }
    }

    public void ConnectTracks(SimilarityMatrix matrix, ICollection<TrackEntry> tracks, ICollection<TrackEntry> entries, ICancelMonitor monitor)
    {
        /* 
         * Precalculate to speed up finding all maxima
         */
        int numberOfEntries = entries.Count;
        int numberOfTracks = tracks.Count;
        // Each round uses one entry and one of a track's MaxSplits slots. For example, MaxSplits 2
        // with 4 tracks and 5 entries allows min(8, 5) = 5 rounds.
        int connectionCount = Math.Min(MaxSplits * numberOfTracks, numberOfEntries);

        /*
         * Distribute working to the CHUNKS
         */
        var connectionFinder = new ConnectionFinder(matrix, tracks, entries, MaxSplits, monitor);

        for (int i = 0; i < connectionCount; i++)
        {
            connectionFinder.Run();
            if (monitor.IsCanceled) return;
            // Stops when no track with split capacity shares a positive similarity with a free
            // entry.
            if (!connectionFinder.HasResult) return;
            connectionFinder.Track.Connect(connectionFinder.Entry);
        }
    }

    public void OptimizeTracks(calnera.analysis.core.ObjectStorage source, calnera.analysis.core.ObjectStorage trackTarget,
                               calnera.analysis.core.ObjectStorage segmentTarget,
                               SimilarityMatrix matrix, IEnumerable<TrackEntry> entries, ICancelMonitor monitor)
    { }
}
