/*
 * Computes per-slot statistics for numeric feature values over many objects in parallel. Each
 * worker gets its own feature context and its own FeatureStatistics array, and that array goes
 * into a shared bag when the worker starts. For each object, the loop body creates one feature per
 * distinct descriptor and feeds every slot from it. When the loop ends, each worker's context is
 * disposed, and the arrays in the bag are merged slot by slot into the result.
 */
using System.Collections.Concurrent;
using System.Collections.Frozen;

using calnera.ImageAbstraction;

namespace calnera.objectstore.features;

public class ParallelStatisticsCalculator
{
    private readonly IFeatureContextFactory m_contextFactory;

    private readonly (IFeatureDescriptor<IFeature> Descriptor, int Index)[] m_features;

    private readonly IFeatureDescriptor< IFeature >[]
        m_descriptors;

    public ParallelStatisticsCalculator(
        IFeatureContextFactory featureContextFactory,
        IEnumerable<(IFeatureDescriptor<IFeature> Descriptor, int Index)> features
    )
    {
        m_contextFactory = featureContextFactory;

        // Non-numeric slots are dropped here, so the result can be shorter than the input list;
        // its order follows the input.
        m_features = [ ..features.Where(
            x => x.Descriptor.IsNumeric(x.Index)
        ) ];

            // Several slots may share a descriptor, and Distinct lets each descriptor be
            // instantiated only once per object.
            m_descriptors = [ .. m_features
                .Select( x => x.Descriptor )
                .Distinct() ];
    }

    public FeatureStatistics[] Run(
        long[] objectIds,
        ParallelProgressMonitor monitor,
        ParallelOptions options
    )
    {
        if ( m_features.Length == 0 )
        {
            return [ ];
        }

        if ( objectIds.Length == 0 )
        {
            // With no objects, one empty statistic is returned per numeric slot, so callers still
            // get one entry for each slot.
            return [ .. m_features.Select(
                x => new FeatureStatistics( x.Descriptor, x.Index )
            ) ];
        }

        monitor.BeginTask( string.Empty, objectIds.Length );
        var parallelStatistics = new ConcurrentBag< FeatureStatistics[] >();
        Parallel.ForEach(
            source: objectIds,
            parallelOptions: options,
            localInit: () => LocalInit(
                parallelStatistics,
                monitor
                ),
            body: CalculateFeature,
            localFinally: LocalFinally
        );
        // Each worker's array was added in LocalInit, so merging the bag combines all the partial
        // results by slot position.
        return FeatureStatistics.Merge( parallelStatistics );
    }

    private LocalState CalculateFeature(
        long objectId,
        ParallelLoopState loopState,
        LocalState local
    )
    {
        var instances = new Dictionary<IFeatureDescriptor<IFeature>, IFeature>(m_descriptors.Length);
        foreach ( var descriptor in m_descriptors )
        {
            instances[descriptor] = descriptor.CreateInstance(
                local.FeatureContext,
                objectId,
                local.Monitor.Token
            );
        }

        foreach ( var r in local.Results )
        {
            if (instances.TryGetValue(r.Descriptor, out var instance))
            {
                r.AddValue(instance);
            }
        }
        
        // Progress is reported once per object, which matches the objectIds.Length total given to
        // BeginTask.
        local.Monitor.Worked();

        return local;
    }

    private LocalState LocalInit(
        ConcurrentBag< FeatureStatistics[] > parallelStatistics,
        ParallelProgressMonitor monitor
    )
    {
        var results = m_features
            .Select( x => new FeatureStatistics( x.Descriptor, x.Index ) )
            .ToArray();

        // The array goes into the bag at init rather than in LocalFinally, so the body mutates an
        // array the bag already holds, and no collecting step is needed after the loop.
        parallelStatistics.Add( results );

        return new LocalState
        {
            FeatureContext = m_contextFactory.Create( m_descriptors ),
            Results = results,
            Monitor = monitor
        };
    }

    private void LocalFinally( LocalState local )
    {
        local.FeatureContext.Dispose();
    }

    private class LocalState
    {
        public IFeatureContext FeatureContext { get; init; }

        public FeatureStatistics[] Results { get; init; }

        public ParallelProgressMonitor Monitor { get; init; }
    }
}
