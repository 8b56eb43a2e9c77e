/*
 * Collects items until a size threshold is reached, then hands the whole list over on Commit and
 * starts a fresh one. Callers poll ShouldCommit after adding and then call Commit; the final
 * Commit can pass the shutdown flag to release the list.
 */
using System;
using System.Collections.Generic;

namespace calnera.eveviewer.geometry.Objects.Jobs;

internal class ObjectLoadingBatch<T>
{
    private int m_tickCountFirstItem;
    private int m_commitsPerformed;
    public int BatchSize { get; private set; }

    public bool UseAgingForQuickerCommits { get; private set; }

    public List<T> List { get; private set; }

    public ObjectLoadingBatch() : this(batchSize: 0, useAgingForQuickerCommits: false) { }

    public ObjectLoadingBatch(int batchSize, bool useAgingForQuickerCommits)
    {
        BatchSize = batchSize;
        UseAgingForQuickerCommits = useAgingForQuickerCommits;

        List = BatchSize > 0 ?
            new List<T>(BatchSize) : new List<T>();
    }

    public void Configure(int batchSize, bool useAgingForQuickerCommits)
    {
        BatchSize = batchSize;
        UseAgingForQuickerCommits = useAgingForQuickerCommits;
        // The list is reallocated only when it is empty and too small, so reconfiguring never
        // drops pending items.
        if (List.Count < 1 && List.Capacity < batchSize)
            List = BatchSize > 0 ?
                new List<T>(BatchSize) : new List<T>();
    }

    public void Add(T item)
    {
        if (List.Count < 1)
            m_tickCountFirstItem = Environment.TickCount;
        List.Add(item);
    }

    public void AddRange(IEnumerable<T> newItems)
    {
        if (List.Count < 1)
            m_tickCountFirstItem = Environment.TickCount;
        List.AddRange(newItems);
    }

    /// <summary>
    /// The caller takes ownership of the returned list. An empty batch still returns false and is
    /// replaced, and shutdown leaves List null.
    /// </summary>
    public bool Commit(bool shutDownAndDontAllocateNewList, out List<T> meshingResults)
    {
        if (List != null && List.Count > 0)
            m_commitsPerformed++;

        meshingResults = List;

        if (shutDownAndDontAllocateNewList)
        {
            List = null;
        }
        else
        {
            List = BatchSize > 0 ?
                new List<T>(BatchSize) : new List<T>();
        }

        return meshingResults != null && meshingResults.Count > 0;
    }

    public bool ShouldCommit()
    {
        if (List.Count == 0)
        {
            return false;
        }

        // A BatchSize of 0 or less never triggers a commit here. With size 0, ShouldCommit stays
        // false however many items arrive.
        if (BatchSize > 0 && List.Count >= BatchSize)
        {
            return true;
        }

        return false;
    }
}
