namespace ProducerConsumer.Channels;

/// <summary>
/// Channel-based producer-consumer network with a source and a sink sharing one channel.
/// </summary>
/// <typeparam name="T">The channel type.</typeparam>
public interface IChannelProducerConsumer<T> : IProducerConsumer,
    IChannelSource<IChannelProducerConsumer<T>, T>,
    IChannelSink<IChannelProducerConsumer<T>, T>
{
}

/// <summary>
/// Channel-based producer-consumer network: source, one step, sink.
/// </summary>
/// <typeparam name="T1">The first channel type.</typeparam>
/// <typeparam name="T2">The second channel type.</typeparam>
public interface IChannelProducerConsumer<T1, T2> : IProducerConsumer,
    IChannelSource<IChannelProducerConsumer<T1, T2>, T1>,
    IChannelStep<IChannelProducerConsumer<T1, T2>, T1, T2>,
    IChannelSink<IChannelProducerConsumer<T1, T2>, T2>
{
}

/// <summary>
/// Channel-based producer-consumer network: source, two steps, sink.
/// </summary>
/// <typeparam name="T1">The first channel type.</typeparam>
/// <typeparam name="T2">The second channel type.</typeparam>
/// <typeparam name="T3">The third channel type.</typeparam>
public interface IChannelProducerConsumer<T1, T2, T3> : IProducerConsumer,
    IChannelSource<IChannelProducerConsumer<T1, T2, T3>, T1>,
    IChannelStep<IChannelProducerConsumer<T1, T2, T3>, T1, T2>,
    IChannelStep2<IChannelProducerConsumer<T1, T2, T3>, T2, T3>,
    IChannelSink<IChannelProducerConsumer<T1, T2, T3>, T3>
{
}

/// <summary>
/// Channel-based producer-consumer network: source, three steps, sink.
/// </summary>
/// <typeparam name="T1">The first channel type.</typeparam>
/// <typeparam name="T2">The second channel type.</typeparam>
/// <typeparam name="T3">The third channel type.</typeparam>
/// <typeparam name="T4">The fourth channel type.</typeparam>
public interface IChannelProducerConsumer<T1, T2, T3, T4> : IProducerConsumer,
    IChannelSource<IChannelProducerConsumer<T1, T2, T3, T4>, T1>,
    IChannelStep<IChannelProducerConsumer<T1, T2, T3, T4>, T1, T2>,
    IChannelStep2<IChannelProducerConsumer<T1, T2, T3, T4>, T2, T3>,
    IChannelStep3<IChannelProducerConsumer<T1, T2, T3, T4>, T3, T4>,
    IChannelSink<IChannelProducerConsumer<T1, T2, T3, T4>, T4>
{
}
