using System;
using System.Collections.Generic;

namespace calnera.browser
{
    /// <summary>
    /// What the analysis tells a document: object updates it brackets while a pipeline writes
    /// objects, and changes of the aggregation store.
    /// </summary>
    public partial class Document
    {
        private readonly Dictionary<bool, int> m_objectUpdates = new Dictionary<bool, int>();

        /// <summary>An aggregation run of the analysis stored new values.</summary>
        public event EventHandler<AggregationStoreEventArgs> AggregationStoreChanged;

        /// <summary>True while an analysis writes objects into the (analysis) store.</summary>
        public bool IsUpdatingObjects(bool useAnalysis)
        {
            lock (m_objectUpdates)
            {
                return m_objectUpdates.TryGetValue(useAnalysis, out int count) && count > 0;
            }
        }

        /// <summary>Starts an object update; updates nest.</summary>
        public void BeginObjectUpdate(bool useAnalysis)
        {
            lock (m_objectUpdates)
            {
                m_objectUpdates.TryGetValue(useAnalysis, out int count);
                m_objectUpdates[useAnalysis] = count + 1;
            }
        }

        /// <summary>
        /// Ends an object update. When the outermost update ends, the store's objects are reported
        /// as changed (all of them: the id list is empty).
        /// </summary>
        public void EndObjectUpdate(bool useAnalysis)
        {
            int count;
            lock (m_objectUpdates)
            {
                m_objectUpdates.TryGetValue(useAnalysis, out count);
                count = Math.Max(0, count - 1);
                m_objectUpdates[useAnalysis] = count;
            }
            if (count == 0)
            {
                RaiseObjectChanged(ObjectEventArgs.Reset(useAnalysis));
            }
        }

        public void RaiseAggregationStoreChanged(AggregationStoreEventArgs args)
        {
            AggregationStoreChanged?.Invoke(this, args);
        }
    }

    /// <summary>An aggregation run (and region) whose values were stored.</summary>
    public class AggregationStoreEventArgs : EventArgs
    {
        public long RunId { get; set; }
        public long RegionId { get; set; }
    }

    public partial class ObjectEventArgs
    {
        /// <summary>Objects of one time point changed.</summary>
        public ObjectEventArgs(ObjectChangeType change, long[] objectIds, bool useAnalysis, int timePoint)
            : this(change, objectIds, useAnalysis)
        {
            TimePoint = timePoint;
        }

        /// <summary>The time point the objects belong to; null when they may belong to any.</summary>
        public int? TimePoint { get; }
    }
}
