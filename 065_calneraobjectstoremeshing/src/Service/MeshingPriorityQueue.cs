/*
 * Holds pending mesh requests in three FIFO queues, one per priority, each paired with a
 * dictionary from segment id to the qualities currently queued at that priority. Enqueue uses the
 * dictionaries to drop a (segment, quality) pair that is already waiting at the same priority.
 * Enumerating drains all three queues into a snapshot, high before normal before low. Invalidate
 * and InvalidateAll remove pending work. Every member takes queueLock, so producers and the
 * draining consumer can run on different threads.
 */
using System.Collections;

namespace calnera.objectstore.meshing.Service;

class MeshingPriorityQueue : IEnumerable<MeshRequest>
{
    readonly object queueLock = new();

    // first long of tuple is SegmentId, the second is Surface Quality
    Queue<(long, SurfaceQuality)> highPrioQueue = [];
    Queue<(long, SurfaceQuality)> normalPrioQueue = [];
    Queue<(long, SurfaceQuality)> lowPrioQueue = [];

    // same order as the queues
    readonly Dictionary<long, List<SurfaceQuality>> highPrioDict = [];
    readonly Dictionary<long, List<SurfaceQuality>> normalPrioDict = [];
    readonly Dictionary<long, List<SurfaceQuality>> lowPrioDict = [];

    /// <summary>
    /// Enumerating removes the entries, so a second enumeration yields only requests added since
    /// the first. For example, after Enqueue of (7, Low quality, Low) and (3, High quality, High),
    /// the snapshot yields segment 3 and then segment 7.
    /// </summary>
    public IEnumerator<MeshRequest> GetEnumerator()
    {
        /* For better readability, variables here are named according to this scheme:
        * (SegmentId, Quality) = (long,                  SurfaceQuality)
        * 
        * So this part of the code deals with queue entries specified by a segment id (long)
        * and its surface quality.
        */

        Queue<MeshRequest> dequeued = [];

        lock (queueLock)
        {
            MeshingPriority dequeuedPriority = MeshingPriority.Normal;
            while (true)
            {
                if (highPrioQueue.TryDequeue(out var dequeuedEntry))
                {
                    // Removes the quality from the pending list so the same pair can be enqueued
                    // again. The key stays with a possibly empty list, and Enqueue handles that
                    // through its Contains check.
                    highPrioDict[dequeuedEntry.Item1].Remove(dequeuedEntry.Item2);
                    dequeuedPriority = MeshingPriority.High;
                }
                else if (normalPrioQueue.TryDequeue(out dequeuedEntry))
                {
                    normalPrioDict[dequeuedEntry.Item1].Remove(dequeuedEntry.Item2);
                    dequeuedPriority = MeshingPriority.Normal;
                }
                else if (lowPrioQueue.TryDequeue(out dequeuedEntry))
                {
                    lowPrioDict[dequeuedEntry.Item1].Remove(dequeuedEntry.Item2);
                    dequeuedPriority = MeshingPriority.Low;
                }
                else
                {
                    break;
                }
                dequeued.Enqueue(new MeshRequest(dequeuedEntry.Item1, dequeuedEntry.Item2, dequeuedPriority));
            }
        }


        // The snapshot is taken inside the lock, so callers iterate it without blocking producers.
        return dequeued.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public void Enqueue(IEnumerable<MeshRequest> requested)
    {
        lock (queueLock)
        {
            foreach (var request in requested)
            {
                var (segmentId, quality, priority) = request;
                switch (priority)
                {
                    case MeshingPriority.Low:
                        // A pair is added only if it is not already pending at this priority. The
                        // same pair may still be pending at another priority, so both copies can
                        // be meshed.
                        if (!lowPrioDict.ContainsKey(segmentId) || !lowPrioDict[segmentId].Contains(quality))
                        {
                            lowPrioQueue.Enqueue((segmentId, quality));
                            if (!lowPrioDict.ContainsKey(segmentId)) lowPrioDict.Add(segmentId, []);
                            lowPrioDict[segmentId].Add(quality);
                        }
                        break;
                    case MeshingPriority.High:
                        if (!highPrioDict.ContainsKey(segmentId) || !highPrioDict[segmentId].Contains(quality))
                        {
                            highPrioQueue.Enqueue((segmentId, quality));
                            if (!highPrioDict.ContainsKey(segmentId)) highPrioDict.Add(segmentId, []);
                            highPrioDict[segmentId].Add(quality);
                        }
                        break;
                    case MeshingPriority.Normal:
                    // Unknown priority values are treated as Normal.
                    default:
                        if (!normalPrioDict.ContainsKey(segmentId) || !normalPrioDict[segmentId].Contains(quality))
                        {
                            normalPrioQueue.Enqueue((segmentId, quality));
                            if (!normalPrioDict.ContainsKey(segmentId)) normalPrioDict.Add(segmentId, []);
                            normalPrioDict[segmentId].Add(quality);
                        }
                        break;

                }
            }
        }
    }

    public void InvalidateAll()
    {
        lock (queueLock)
        {
            highPrioQueue.Clear();
            highPrioDict.Clear();
            normalPrioQueue.Clear();
            normalPrioDict.Clear();
            lowPrioQueue.Clear();
            lowPrioDict.Clear();
        }
    }

    /// <summary>
    /// Drops every pending request for the given segment ids at all priorities, whatever their
    /// quality.
    /// </summary>
    public void Invalidate(IEnumerable<long> objectIds)
    {
        // Materialized once because the id sequence is scanned many times inside the lock.
        var ids = objectIds.ToList();
        lock (queueLock)
        {
            // The queue is rebuilt only when some id has an entry at this level, which skips the
            // copy otherwise.
            if (highPrioDict.Keys.Any(key => ids.Contains(key)))
            {
                highPrioQueue = new Queue<(long, SurfaceQuality)>(highPrioQueue.Where(x => !ids.Contains(x.Item1)));
                // The ToList call copies the matching keys, because removing from the dictionary
                // while enumerating its Keys would throw.
                foreach (var key in highPrioDict.Keys.Where(key => ids.Contains(key)).ToList())
                {
                    highPrioDict.Remove(key);
                }
            }
            if (normalPrioDict.Keys.Any(key => ids.Contains(key)))
            {
                normalPrioQueue = new Queue<(long, SurfaceQuality)>(normalPrioQueue.Where(x => !ids.Contains(x.Item1)));
                foreach (var key in normalPrioDict.Keys.Where(key => ids.Contains(key)).ToList())
                {
                    normalPrioDict.Remove(key);
                }
            }
            if (lowPrioDict.Keys.Any(key => ids.Contains(key)))
            {
                lowPrioQueue = new Queue<(long, SurfaceQuality)>(lowPrioQueue.Where(x => !ids.Contains(x.Item1)));
                foreach (var key in lowPrioDict.Keys.Where(key => ids.Contains(key)).ToList())
                {
                    lowPrioDict.Remove(key);
                }
            }
        }
    }
}
