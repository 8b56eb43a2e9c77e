/*
 * Writes aggregation runs, regions, features and statistics through one command object. That
 * object is created from the given store factory and owned by this instance. Prepare gets or
 * creates the run, the region and each feature that the statistics refer to. Disposing releases
 * the commands once, and later calls do nothing.
 */
using calnera.objectstore.aggregation;

namespace calnera.analysisoperations.aggregatefeatures;

class AggregationStorage : IAggregationStorage
{
    private readonly IAggregationStoreCommands m_commands;
    private bool m_disposed;

    public bool SupportRemoveRegion => true;

    public AggregationStorage(IAggregationStoreFactory factory)
    {
        m_commands = factory.CreateCommands();
    }

    public void AddOrUpdateStatistics(AggregationStatistics countStatistics)
    {
        m_commands.AddOrUpdateStatistics(countStatistics);
    }

    public void Prepare(AggregationRegion region, IEnumerable<AggregationFeature> features)
    {
        // Goes from run to region to features, since the region carries its run.
        m_commands.GetOrCreateRun(region.Run);
        m_commands.GetOrCreateRegion(region);
        foreach (var feature in features)
        {
            m_commands.GetOrCreateFeature(feature);
        }
    }

    public virtual void RaiseAggregationStoreChanged(calnera.ImageAbstraction.IDocument document, long aggregationRunId, long regionId)
    {
        calnera.analysis.AnalysisCore.Site.RaiseAggregationStoreChanged(document, aggregationRunId, regionId);
    }

    public void RemoveOldRuns(AggregationRun currentRun)
    {
        // Removes each stored run that has the current run's identifier but a different
        // configuration. For example, with runs of configurations c1 and c2 and a current c2, only
        // c1 goes. ToArray collects the ids before any run is deleted.
        foreach (var x in m_commands.GetRuns(currentRun.Identifier).Where(x => x.Configuration != currentRun.Configuration).Select(run => run.Id).ToArray())
        {
            m_commands.RemoveRun(x);
        }
    }

    public void RemoveRegion(long regionId)
    {
        m_commands.RemoveRegion(regionId);
    }

    #region IDisposable
    protected virtual void Dispose(bool disposing)
    {
        // The flag keeps a second Dispose from disposing the commands again.
        if (!m_disposed)
        {
            if (disposing)
            {
                m_commands.Dispose();
            }

            m_disposed = true;
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    #endregion IDisposable
}
