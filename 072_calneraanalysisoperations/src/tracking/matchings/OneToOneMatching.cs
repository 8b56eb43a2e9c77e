/*
 * Greedily pairs tracks with entries one to one. Each round finds the highest positive similarity
 * among the tracks and entries not yet used, connects that pair and removes both from later
 * rounds. ConnectionFinder keeps the remaining tracks in an array, setting used slots to null, and
 * keeps the remaining entries in a dictionary by Id. Run splits the track array into chunks of
 * 512, scans them in parallel into per-chunk result slots, then reduces those slots serially.
 * ConnectTracks repeats Run until one side runs out, no positive pair is left, or the monitor
 * reports cancellation.
 */
using calnera.analysisoperations.tracking.model;
using calnera.analysisoperations.tracking.similarity;
using calnera.analysis.utils;
using calnera.ImageAbstraction;
using System.Threading.Tasks;

namespace calnera.analysisoperations.tracking.matchings;

/// <summary>
/// Enumerate track objects best matches. One track only contains one object!
/// 
/// Time complexity for calculating similarity with n = tracks.Count: O(n²)
/// Memory complexity for calculating similarity with n = tracks.Count: O(n)
/// </summary>
internal class OneToOneMatching : IMatching
{
    private class ConnectionFinder
    {
        // Size of chuncks for farm out.
        private static int CHUNKSIZE = 512;

        // Input: No modification
        private SimilarityMatrix m_matrix;
        /// <summary>
        /// Tracks are indexed by position so the chunk slots can store an int index. A consumed
        /// track is set to null rather than removed, which keeps those indices stable.
        /// </summary>
        private TrackEntry[] m_tracks;
        private Dictionary<long, TrackEntry> m_entries;
        private ICancelMonitor m_monitor;

        // Buffers for the Threads
        private int[] m_chunk_tracks;
        /// <summary>
        /// Each chunk index owns one slot in these arrays and only its worker writes it, so the
        /// parallel scan needs no locks. Index -1 in m_chunk_tracks marks a chunk with no
        /// candidate.
        /// </summary>
        private long[] m_chunk_entries;
        private double[] m_chunk_values;
        private int NumberOfChunks { get { return m_chunk_tracks.Length; } }

        // Output
        public bool HasResult { get { return Track != null; } }
        public TrackEntry Track { get; private set; }
        public TrackEntry Entry { get; private set; }

        public ConnectionFinder(SimilarityMatrix matrix, ICollection<TrackEntry> tracks, ICollection<TrackEntry> entries, ICancelMonitor monitor)
        {
            m_matrix = matrix;
            m_tracks = tracks.ToArray();
            m_entries = entries.ToDictionary(entry => entry.Id);
            m_monitor = monitor;

            // Ceiling of track count over CHUNKSIZE, with a minimum of 1. For example, 1300 tracks
            // give 1299/512+1 = 3 chunks, the last covering indices 1024 to 1299, and 0 tracks
            // still give one empty chunk.
            int numberOfChunks = Math.Max(1, (m_tracks.Length - 1) / CHUNKSIZE + 1);
            m_chunk_tracks = new int[numberOfChunks];
            m_chunk_entries = new long[numberOfChunks];
            m_chunk_values = new double[numberOfChunks];
        }

        public void Run()
        {
            // These are cleared first so that a cancelled or fruitless run reports HasResult
            // false.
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
                // The strict comparison folds every slot into slot 0, so on equal values the lower
                // chunk, and thus the lower track index, wins.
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

                // Removal happens only after Parallel.For has finished, so the workers never read
                // these collections while they are changing.
                m_tracks[m_chunk_tracks[0]] = null;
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
            // Starting at 0 with a strict > test below means only positive similarities can be
            // chosen.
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

                foreach (var entry in trackSimilarities)
                {
                    // Entries that are already paired have been removed from m_entries and are
                    // skipped.
                    if (!m_entries.ContainsKey(entry.Key)) continue;
                    if (entry.Value <= m_chunk_values[i]) continue;

                    m_chunk_values[i] = entry.Value;
                    m_chunk_tracks[i] = trackIdx;
                    m_chunk_entries[i] = entry.Key;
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
        // Each successful Run consumes one track and one entry, so no more than this many pairs
        // can form.
        int connectionCount = Math.Min(numberOfTracks, numberOfEntries);

        /*
         * Distribute working to the CHUNKS
         */
        var connectionFinder = new ConnectionFinder(matrix, tracks, entries, monitor);

        for (int i = 0; i < connectionCount; i++)
        {
            connectionFinder.Run();
            if(monitor.IsCanceled) return;
            if (!connectionFinder.HasResult) return;
            connectionFinder.Track.Connect(connectionFinder.Entry);
        }
    }

    public void OptimizeTracks(calnera.analysis.core.ObjectStorage source, calnera.analysis.core.ObjectStorage trackTarget,
                               calnera.analysis.core.ObjectStorage segmentTarget,
                               SimilarityMatrix matrix, IEnumerable<TrackEntry> entries, ICancelMonitor monitor)
    { }
}
