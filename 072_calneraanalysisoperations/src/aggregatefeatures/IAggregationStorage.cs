using calnera.ImageAbstraction;
using calnera.objectstore.aggregation;

namespace calnera.analysisoperations.aggregatefeatures;

interface IAggregationStorage
     : IDisposable
{
    abstract bool SupportRemoveRegion { get; }
    void Prepare(AggregationRegion region, IEnumerable<AggregationFeature> features);
    void AddOrUpdateStatistics(AggregationStatistics countStatistics);
    void RemoveOldRuns(AggregationRun currentRun);
    void RemoveRegion(long regionId);

    void RaiseAggregationStoreChanged(IDocument document, long aggregationRunId, long regionId);

    /// <summary>
    /// Uses the document's own object store.
    /// </summary>
    static IAggregationStorage ForDocument(IDocument document)
    {
        return new AggregationStorage(calnera.analysis.AnalysisCore.Site.GetObjectStoreFactory(document, false).GetAggregationStoreFactory());
    }
    /// <summary>
    /// The returned storage holds the file's store until it is disposed, then flushes and closes
    /// it.
    /// </summary>
    static IAggregationStorage ForFile(string file)
    {
        return FileAggregationStorage.Create(file);
    }
    /// <summary>
    /// This only builds a client, and nothing is sent before Prepare.
    /// </summary>
    static IAggregationStorage ForRestAPI(string restUrl)
    {
        return new RestAggregationStorage(restUrl);
    }
}
