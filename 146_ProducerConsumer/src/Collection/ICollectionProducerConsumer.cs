namespace ProducerConsumer.Collection;

/// <summary>
/// BlockingCollection-based producer-consumer network with a source and a sink sharing one collection.
/// </summary>
/// <typeparam name="T">The collection type.</typeparam>
public interface ICollectionProducerConsumer<T> : IProducerConsumer,
    ICollectionSource<ICollectionProducerConsumer<T>, T>,
    ICollectionSink<ICollectionProducerConsumer<T>, T>
{
}

/// <summary>
/// BlockingCollection-based producer-consumer network: source, one step, sink.
/// </summary>
/// <typeparam name="T1">The first collection type.</typeparam>
/// <typeparam name="T2">The second collection type.</typeparam>
public interface ICollectionProducerConsumer<T1, T2> : IProducerConsumer,
    ICollectionSource<ICollectionProducerConsumer<T1, T2>, T1>,
    ICollectionStep<ICollectionProducerConsumer<T1, T2>, T1, T2>,
    ICollectionSink<ICollectionProducerConsumer<T1, T2>, T2>
{
}

/// <summary>
/// BlockingCollection-based producer-consumer network: source, two steps, sink.
/// </summary>
/// <typeparam name="T1">The first collection type.</typeparam>
/// <typeparam name="T2">The second collection type.</typeparam>
/// <typeparam name="T3">The third collection type.</typeparam>
public interface ICollectionProducerConsumer<T1, T2, T3> : IProducerConsumer,
    ICollectionSource<ICollectionProducerConsumer<T1, T2, T3>, T1>,
    ICollectionStep<ICollectionProducerConsumer<T1, T2, T3>, T1, T2>,
    ICollectionStep2<ICollectionProducerConsumer<T1, T2, T3>, T2, T3>,
    ICollectionSink<ICollectionProducerConsumer<T1, T2, T3>, T3>
{
}
