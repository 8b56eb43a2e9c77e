/*
 * Defines what an aggregation run needs from a storage back end. A factory picks one of three
 * implementations: the document's object store, an SQLite file or a REST server. Every storage is
 * IDisposable, and the caller disposes what it gets.
 */
using calnera.ImageAbstraction;
using calnera.objectstore.aggregation;

namespace calnera.analysisoperations.aggregatefeatures;

interface IAggregationStorage
     : IDisposable
{
    /// <summary>
    /// When false, RemoveRegion does nothing, as in the REST storage, so callers can check this
    /// before relying on removal.
    /// </summary>
    bool SupportRemoveRegion { get; }
    void Prepare(AggregationRegion region, IEnumerable<AggregationFeature> features);
    void AddOrUpdateStatistics(AggregationStatistics countStatistics);
    void RemoveOldRuns(AggregationRun currentRun);
    void RemoveRegion(long regionId);

    void RaiseAggregationStoreChanged(IDocument document, long aggregationRunId, long regionId);
}

/// <summary>
/// Makes the aggregation storage for the document store, a file or the REST aggregation server.
/// </summary>
static class AggregationStorages
{
    public static IAggregationStorage ForDocument(IDocument document)
    {
        return new AggregationStorage(calnera.analysis.AnalysisCore.Site.GetObjectStoreFactory(document, false).GetAggregationStoreFactory());
    }
    public static IAggregationStorage ForFile(string file)
    {
        return FileAggregationStorage.Create(file);
    }
    public static IAggregationStorage ForRestAPI(string restUrl)
    {
        return new RestAggregationStorage(restUrl);
    }
}
