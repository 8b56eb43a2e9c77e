/*
 * Greedily connects tracks to entries so that each track gets at most one entry, while an entry
 * may join up to MaxMerges tracks. Each Run scans the remaining tracks in parallel chunks of 512,
 * with every chunk recording its best positive similarity to an entry that still has room. It then
 * reduces the chunk results serially to a single best pair. ConnectTracks connects that pair and
 * repeats. The chosen track always leaves the candidate array, while the entry is removed only
 * once the pending connection fills its MaxMerges quota.
 */
using calnera.analysisoperations.tracking.model;
using calnera.analysisoperations.tracking.similarity;
using calnera.analysis.core;
using calnera.analysis.utils;
using calnera.ImageAbstraction;
using System.Threading.Tasks;

namespace calnera.analysisoperations.tracking.matchings;

/// <summary>
/// Enumerate track objects best matches. One track can only contain MaxMerges merging objects!
/// Targets can be split up!
/// 
/// Time complexity for calculating similarity with n = tracks.Count: O(n²)
/// Memory complexity for calculating similarity with n = tracks.Count: O(n)
/// </summary>
internal class RestrictedManyToOneMatching : IMatching
{
    /// <summary>
    /// This limit is copied into ConnectionFinder when ConnectTracks starts, and it also bounds the
    /// number of rounds there.
    /// </summary>
    public int MaxMerges {get; set;}

    private class ConnectionFinder
    {
        // Size of chuncks for farm out.
        private static int CHUNKSIZE = 512;

        // Limits
        private int m_maxMerges;

        // Input: No modification
        private SimilarityMatrix m_matrix;
        /// <summary>
        /// Retired tracks become null slots so the int indices in the chunk slots stay valid.
        /// </summary>
        private TrackEntry[] m_tracks;
        private Dictionary<long, TrackEntry> m_entries;
        private ICancelMonitor m_monitor;

        // Buffers for the Threads
        private int[] m_chunk_tracks;
        /// <summary>
        /// There is one slot per chunk, and only that chunk's worker writes it during Parallel.For.
        /// A value of -1 in m_chunk_tracks means no candidate.
        /// </summary>
        private long[] m_chunk_entries;
        private double[] m_chunk_values;
        private int NumberOfChunks { get { return m_chunk_tracks.Length; } }

        // Output
        public bool HasResult { get { return Track != null; } }
        public TrackEntry Track { get; private set; }
        public TrackEntry Entry { get; private set; }

        public ConnectionFinder(SimilarityMatrix matrix, ICollection<TrackEntry> tracks, ICollection<TrackEntry> entries,
            int maxMerges,
            ICancelMonitor monitor)
        {
            m_maxMerges = maxMerges;
            m_matrix = matrix;
            m_tracks = tracks.ToArray();
            m_entries = entries.ToDictionary(entry => entry.Id);
            m_monitor = monitor;

            // Ceiling of tracks over CHUNKSIZE with a minimum of 1. For example, 1024 tracks give
            // 1023/512+1 = 2 chunks.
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
            // On cancellation Track stays null, so HasResult is false.
            if (m_monitor.IsCanceled) return;

            /*
             * Find maximum of these maxima.
             */
            for (int i = 1; i < NumberOfChunks; i++)
            {
                if (m_chunk_values[i] > m_chunk_values[0])
                {
                    m_chunk_tracks[0] = m_chunk_tracks[i];
                    m_chunk_entries[0] = m_chunk_entries[i];
                    m_chunk_values[0] = m_chunk_values[i];
                }
            }

            if (m_chunk_tracks[0] >= 0)
            {
                Track = m_tracks[m_chunk_tracks[0]];
                Entry = m_entries[m_chunk_entries[0]];

                // A track takes only one entry, so it leaves the candidates at once. This also
                // keeps the same pair from being chosen twice, so the scan needs no check for an
                // existing connection.
                m_tracks[m_chunk_tracks[0]] = null;
                // ParentCount is read before the pair is connected, so the +1 counts that
                // connection. With m_maxMerges 3, an entry with ParentCount 2 is removed (3 >= 3),
                // while one with ParentCount 1 stays.
                if (Entry.ParentCount + 1 >= m_maxMerges) m_entries.Remove(Entry.Id);
            }
        }

        private void FindMaximumInChunk(int i)
        {
            /*
             * Initialize.
             */
            m_chunk_tracks[i] = -1;
            m_chunk_entries[i] = 0;
            // Combined with the strict > test below, this means only positive similarities can
            // win.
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

                // Skips tracks that were already connected in an earlier run.
                if (track == null) continue;

                var trackSimilarities = m_matrix.GetSimilarities(track);
                if (trackSimilarities == null) continue;

                foreach (var sim in trackSimilarities)
                {
                    // Entries whose merge quota is full are no longer in the dictionary.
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
        // Each round uses one track and one of an entry's MaxMerges slots. For example, MaxMerges
        // 3 with 2 entries and 10 tracks allows min(10, 6) = 6 rounds.
        int connectionCount = Math.Min(numberOfTracks, MaxMerges * numberOfEntries);

        /*
         * Distribute working to the CHUNKS
         */
        var connectionFinder = new ConnectionFinder(matrix, tracks, entries, MaxMerges, monitor);

        for (int i = 0; i < connectionCount; i++)
        {
            connectionFinder.Run();
            if (monitor.IsCanceled) return;
            // Stops once no remaining track and entry with room share a positive similarity.
            if (!connectionFinder.HasResult) return;
            connectionFinder.Track.Connect(connectionFinder.Entry);
        }
    }

    public void OptimizeTracks(calnera.analysis.core.ObjectStorage source, calnera.analysis.core.ObjectStorage trackTarget,
                               calnera.analysis.core.ObjectStorage segmentTarget,
                               SimilarityMatrix matrix, IEnumerable<TrackEntry> entries, ICancelMonitor monitor)
    { }
}
