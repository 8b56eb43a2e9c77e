using System;
using System.Collections.Generic;

namespace calnera.browser
{
    /// <summary>
    /// What the analysis tells a document: changes of the aggregation store (the object updates it
    /// brackets while a pipeline writes objects are the document's object batches).
    /// </summary>
    public partial class Document
    {
        /// <summary>An aggregation run of the analysis stored new values.</summary>
        public event EventHandler<AggregationStoreEventArgs> AggregationStoreChanged;

        public void RaiseAggregationStoreChanged(AggregationStoreEventArgs args)
        {
            AggregationStoreChanged?.Invoke(this, args);
        }

        /// <summary>
        /// The analysis (pipeline) of the document was attached (<paramref name="attached"/> true) or
        /// removed: raises <see cref="AnalysisChanged"/>.
        /// </summary>
        public void fireAnalysisChanged(bool attached)
        {
            RaiseAnalysisChanged();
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
