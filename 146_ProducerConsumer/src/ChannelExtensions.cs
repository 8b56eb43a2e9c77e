using ProducerConsumer.Channels;
using System.Collections.Concurrent;
using System.Threading.Channels;

namespace ProducerConsumer
{
    /// <summary>
    /// General extension methods for the channel-based sources, steps, and sinks.
    /// </summary>
    public static class ChannelExtensions
    {
        /// <summary>
        /// Run the producer consumer network using a default <see cref="CancellationToken"/>.
        /// </summary>
        /// <param name="_this">The producer consumer network.</param>
        /// <returns>Returns the task associated with the execution.</returns>
        internal static Task RunAsync(this IProducerConsumer _this)
        {
            // Runs with no cancellation, so the network only stops when its sources finish or a
            // stage fails.
            return _this.RunAsync(CancellationToken.None);
        }

        /// <summary>
        /// Add a source to the channel.
        /// </summary>
        /// <typeparam name="TSelf">The interface type of the network.</typeparam>
        /// <typeparam name="TSource">The data type for the channel.</typeparam>
        /// <param name="_this">The network to use.</param>
        /// <param name="source">The source instantiate.</param>
        /// <param name="parallelTasks">The number of instantiations to create in parallel.</param>
        /// <param name="capacity">The capacity of the channel.</param>
        /// <returns>Returns the network for further configuration.</returns>
        public static TSelf WithSource<TSelf, TSource>(this IChannelSource<TSelf, TSource> _this, 
            Func<ChannelWriter<TSource>, CancellationToken, Task> source,
            int parallelTasks = 1, int capacity = 100)
        {
            // Adapts a plain source delegate to the state-based overload by handing it only the
            // network cancellation token; the source delegate itself never sees the state.
            return _this.WithSource((
                ChannelWriter<TSource> writer, ProducerConsumerState state) =>
            {
                // The delegate is called once per parallel task, so with parallelTasks set to 3
                // the same delegate runs three times against the same writer.
                return source(writer, state.CancellationToken);
            }, parallelTasks, capacity);
        }
        /// <summary>
        /// Add a source to the channel.
        /// </summary>
        /// <typeparam name="TSource">The data type of the channel.</typeparam>
        /// <typeparam name="TSelf">The producer consumer network type.</typeparam>
        /// <param name="_this">The network to configure.</param>
        /// <param name="source">The source to load into the network.</param>
        /// <param name="capacity">The capacity of the channel.</param>
        /// <returns>Returns the network for further configurations.</returns>
        public static TSelf WithSource<TSelf, TSource>(this IChannelSource<TSelf, TSource> _this, 
            IEnumerable<TSource> source, int capacity = 100)
        {
            // No parallelTasks argument is passed, so the enumerable is read by the default task
            // count; a shared enumerator across several tasks would duplicate or race items.
            return _this.WithSource(async (ChannelWriter<TSource> writer, ProducerConsumerState state) =>
            {
                CancellationToken cancellation = state.CancellationToken;

                // An empty enumerable writes nothing and the source simply returns, letting the
                // channel complete downstream.
                foreach (TSource item in source)
                {
                    // Checked before each write so a cancelled run stops enumerating instead of
                    // pulling the next item from a possibly expensive sequence.
                    if (cancellation.IsCancellationRequested)
                        break;
                    // Blocks asynchronously when the channel is at capacity; with the default
                    // capacity of 100 the 101st unread item waits here.
                    await writer.WriteAsync(item, cancellation);
                }
            }, capacity: capacity);
        }
        /// <summary>
        /// Use a blocking collection as the source for the channel.
        /// </summary>
        /// <typeparam name="TSource">The data type of the channel.</typeparam>
        /// <typeparam name="TSelf">The producer consumer network type.</typeparam>
        /// <param name="_this">The network to configure.</param>
        /// <param name="input">The collection to read from.</param>
        /// <param name="capacity">The capacity of the channel.</param>
        /// <returns>Returns the network for further configurations.</returns>
        public static TSelf WithBlockingCollectionSource<TSelf, TSource>(this IChannelSource<TSelf, TSource> _this, 
            BlockingCollection<TSource> input, int capacity = 100)
        {
            // Drains a blocking collection into the channel; the loop ends only when the
            // collection is marked complete and empty, or when cancellation throws.
            return _this.WithSource(async (ChannelWriter<TSource> writer, 
                ProducerConsumerState state) =>
            {
                // If a source fails, marking the input complete wakes the TryTake below, which
                // otherwise waits forever, so the task can finish.
                state.SourceFailed.Register(input.CompleteAdding);

                CancellationToken cancellation = state.CancellationToken;

                // With an infinite timeout TryTake returns false only after CompleteAdding and the
                // collection is empty; cancellation raises OperationCanceledException rather than
                // returning false.
                while (input.TryTake(out TSource? item, Timeout.Infinite, cancellation))
                {
                    // Covers cancellation that arrives after an item was taken but before it is
                    // written.
                    if (cancellation.IsCancellationRequested)
                        break;
                    await writer.WriteAsync(item, cancellation);
                }
            }, capacity: capacity);
        }
        /// <summary>
        /// Use a blocking collection as the source for the channel.
        /// </summary>
        /// <typeparam name="TInput">The data type of the input.</typeparam>
        /// <typeparam name="TSource">The data type of the channel.</typeparam>
        /// <typeparam name="TSelf">The producer consumer network type.</typeparam>
        /// <param name="_this">The network to configure.</param>
        /// <param name="input">The collection to read from.</param>
        /// <param name="read">The transformation function.</param>
        /// <param name="capacity">The capacity of the channel.</param>
        /// <returns>Returns the network for further configurations.</returns>
        public static TSelf WithBlockingCollectionSource<TSelf, TInput, TSource>(this IChannelSource<TSelf, TSource> _this,
            BlockingCollection<TInput> input, Func<TInput, TSource> read, int capacity = 100)
        {
            // Same as the overload above, but each taken item is converted with the read function
            // before it is written.
            return _this.WithSource(async (ChannelWriter<TSource> writer,
                ProducerConsumerState state) =>
            {
                // Marking the input complete on source failure releases the otherwise endless
                // TryTake wait.
                state.SourceFailed.Register(input.CompleteAdding);

                CancellationToken cancellation = state.CancellationToken;

                // Returns false only once the collection is complete and drained; cancellation
                // throws instead.
                while (input.TryTake(out TInput? item, Timeout.Infinite, cancellation))
                {
                    if (cancellation.IsCancellationRequested)
                        break;
                    // An exception from read faults this source task and the item is lost.
                    TSource source = read(item);
                    await writer.WriteAsync(source, cancellation);
                }
            }, capacity: capacity);
        }

        /// <summary>
        /// Use a sink in the channel network.
        /// </summary>
        /// <typeparam name="TSelf">The producer consumer network.</typeparam>
        /// <typeparam name="TSource">The data type of the channel.</typeparam>
        /// <param name="_this">The network to which to add this sink.</param>
        /// <param name="sink">The sink to configure.</param>
        /// <param name="parallelTasks">The number of parallel instances to run.</param>
        /// <returns>Returns the network for further configurations.</returns>
        public static TSelf WithSink<TSelf, TSource>(this IChannelSink<TSelf, TSource> _this, Action<TSource> sink, int parallelTasks = 1)
        {
            // Each of the parallelTasks instances runs this loop against the shared reader, so
            // items are split between instances and are not seen by all of them.
            return _this.WithSink(async (ChannelReader<TSource> reader, ProducerConsumerState state) =>
            {
                CancellationToken cancellation = state.CancellationToken;

                // WaitToReadAsync returns false only after the writer completes and the channel is
                // empty, which is what ends the sink.
                while (await reader.WaitToReadAsync(cancellation))
                {
                    // Drains everything already buffered before awaiting again, avoiding an await
                    // per item.
                    while (reader.TryRead(out TSource? item))
                        sink(item);
                }
            }, parallelTasks);
        }
        /// <summary>
        /// Use a sink in the channel network.
        /// </summary>
        /// <typeparam name="TSelf">The producer consumer network.</typeparam>
        /// <typeparam name="TSource">The data type of the channel.</typeparam>
        /// <param name="_this">The network to which to add this sink.</param>
        /// <param name="sink">The sink to configure.</param>
        /// <param name="parallelTasks">The number of parallel instances to run.</param>
        /// <returns>Returns the network for further configurations.</returns>
        public static TSelf WithSink<TSelf, TSource>(this IChannelSink<TSelf, TSource> _this, Action<TSource, ProducerConsumerState> sink, int parallelTasks = 1)
        {
            // Same as the plain sink but passes the network state to each call so the sink can
            // observe cancellation or failure signals.
            return _this.WithSink(async (ChannelReader<TSource> reader, ProducerConsumerState state) =>
            {
                CancellationToken cancellation = state.CancellationToken;

                // The loop ends when the upstream writer completes and the buffer is empty.
                while (await reader.WaitToReadAsync(cancellation))
                {
                    while (reader.TryRead(out TSource? item))
                        sink(item, state);
                }
            }, parallelTasks);
        }
        /// <summary>
        /// Use a sink in the channel network.
        /// </summary>
        /// <typeparam name="TSelf">The producer consumer network.</typeparam>
        /// <typeparam name="TSource">The data type of the channel.</typeparam>
        /// <typeparam name="TLocal">The data type of th exitng local data.</typeparam>
        /// <param name="_this">The network to which to add this sink.</param>
        /// <param name="sink">The sink to configure.</param>
        /// <param name="parallelTasks">The number of parallel instances to run.</param>
        /// <param name="finish">Completion function</param>
        /// <param name="init">Optional function to generate the local data.</param>
        /// <returns>Returns the network for further configurations.</returns>
        public static TSelf WithSink<TSelf, TSource, TLocal>(this IChannelSink<TSelf, TSource> _this, Func<TLocal> init, Action<TSource, TLocal> sink, Action<TLocal>? finish = null, int parallelTasks = 1)
        {
            // Each parallel instance gets its own local data from init, so sink calls on one
            // instance never share that data with another.
            return _this.WithSink(
                async (ChannelReader<TSource> reader, ProducerConsumerState state) =>
                {
                    // Created before the try, so if init throws, finish is not called.
                    TLocal data = init();
                    try
                    {
                        CancellationToken cancellation = state.CancellationToken;

                        // Cancellation throws here; the finally still runs finish on the local
                        // data.
                        while (await reader.WaitToReadAsync(cancellation))
                        {
                            while (reader.TryRead(out TSource? item))
                                sink(item, data);
                        }
                    }
                    finally
                    {
                        // Runs on normal completion, cancellation and failure alike, so finish
                        // must tolerate partially processed data.
                        finish?.Invoke(data);
                    }
                }, parallelTasks);
        }
        /// <summary>
        /// Use a sink in the channel network.
        /// </summary>
        /// <typeparam name="TSelf">The producer consumer network.</typeparam>
        /// <typeparam name="TSource">The data type of the channel.</typeparam>
        /// <typeparam name="TLocal">The data type of th exitng local data.</typeparam>
        /// <param name="_this">The network to which to add this sink.</param>
        /// <param name="sink">The sink to configure.</param>
        /// <param name="parallelTasks">The number of parallel instances to run.</param>
        /// <param name="finish">Completion function</param>
        /// <param name="init">Optional function to generate the local data.</param>
        /// <returns>Returns the network for further configurations.</returns>
        public static TSelf WithSink<TSelf, TSource, TLocal>(this IChannelSink<TSelf, TSource> _this, Func<TLocal> init, Action<TSource, TLocal, ProducerConsumerState> sink, Action<TLocal>? finish = null, int parallelTasks = 1)
        {
            // Per-instance local data as in the overload above, with the network state also passed
            // to every sink call.
            return _this.WithSink(
                async (ChannelReader<TSource> reader, ProducerConsumerState state) =>
                {
                    // Created outside the try, so a failing init skips finish.
                    TLocal data = init();
                    try
                    {
                        CancellationToken cancellation = state.CancellationToken;

                        while (await reader.WaitToReadAsync(cancellation))
                        {
                            while (reader.TryRead(out TSource? item))
                                sink(item, data, state);
                        }
                    }
                    finally
                    {
                        // Always runs once the loop starts, whether it completed, was cancelled or
                        // threw.
                        finish?.Invoke(data);
                    }
                }, parallelTasks);
        }

        /// <summary>
        /// Create a step in the producer consumer network based on the channel.
        /// </summary>
        /// <typeparam name="TSelf">The producer consumer network.</typeparam>
        /// <typeparam name="TInput">The input data type of the channel.</typeparam>
        /// <typeparam name="TOutput">The output data type of the channel.</typeparam>
        /// <param name="_this">The network to configure.</param>
        /// <param name="step">The function associated with the step.</param>
        /// <param name="parallelTasks">The number of parallel tasks for the step.</param>
        /// <param name="capacity">The capacity of the channel.</param>
        /// <returns>Returns the producer consumer network for further configuration.</returns>
        public static TSelf WithStep<TSelf, TInput, TOutput>(this IChannelStep<TSelf, TInput, TOutput> _this, Func<TInput, TOutput> step, int parallelTasks = 1, int capacity = 100)
        {
            // Reads from the previous channel and writes each transformed item to the next; every
            // input produces exactly one output.
            return _this.WithStep(
                async (ChannelReader<TInput> reader, ChannelWriter<TOutput> writer, ProducerConsumerState state) =>
                {
                    CancellationToken cancellation = state.CancellationToken;

                    // Ends once the upstream channel is completed and empty, after which the next
                    // channel can be completed.
                    while (await reader.WaitToReadAsync(cancellation))
                    {
                        while (reader.TryRead(out TInput? read))
                        {
                            // An exception from step faults this task and the item that caused it
                            // is not written.
                            TOutput write = step(read);
                            // Waits when the output channel is full, which throttles this stage to
                            // the pace of the one after it.
                            await writer.WriteAsync(write, cancellation);
                        }
                    }
                }, parallelTasks, capacity);
        }
        /// <summary>
        /// Create a step in the producer consumer network based on the channel.
        /// </summary>
        /// <typeparam name="TSelf">The producer consumer network.</typeparam>
        /// <typeparam name="TInput">The input data type of the channel.</typeparam>
        /// <typeparam name="TOutput">The output data type of the channel.</typeparam>
        /// <param name="_this">The network to configure.</param>
        /// <param name="step">The function associated with the step.</param>
        /// <param name="parallelTasks">The number of parallel tasks for the step.</param>
        /// <param name="capacity">The capacity of the channel.</param>
        /// <returns>Returns the producer consumer network for further configuration.</returns>
        public static TSelf WithStep<TSelf, TInput, TOutput>(this IChannelStep<TSelf, TInput, TOutput> _this,
            Func<TInput, ProducerConsumerState, TOutput> step, int parallelTasks = 1, int capacity = 100)
        {
            // Same as the plain step but the transformation also receives the network state.
            return _this.WithStep(
                async (ChannelReader<TInput> reader, ChannelWriter<TOutput> writer, ProducerConsumerState state) =>
                {
                    CancellationToken cancellation = state.CancellationToken;

                    // Ends when the upstream channel completes and empties.
                    while (await reader.WaitToReadAsync(cancellation))
                    {
                        while (reader.TryRead(out TInput? read))
                        {
                            TOutput write = step(read, state);
                            // Backpressure: waits while the output channel is at capacity.
                            await writer.WriteAsync(write, cancellation);
                        }
                    }
                }, parallelTasks, capacity);
        }
        /// <summary>
        /// Create a step in the producer consumer network based on the channel.
        /// </summary>
        /// <typeparam name="TSelf">The producer consumer network.</typeparam>
        /// <typeparam name="TInput">The input data type of the channel.</typeparam>
        /// <typeparam name="TOutput">The output data type of the channel.</typeparam>
        /// <typeparam name="TLocal">The data type of the existing local data.</typeparam>
        /// <param name="_this">The network to configure.</param>
        /// <param name="step">The function associated with the step.</param>
        /// <param name="parallelTasks">The number of parallel tasks for the step.</param>
        /// <param name="capacity">The capacity of the channel.</param>
        /// <param name="init">Function to initialize for the data at the start of the step.</param>
        /// <param name="finish">Function to call at the end of the step.</param>
        /// <returns>Returns the producer consumer network for further configuration.</returns>
        public static TSelf WithStep<TSelf, TInput, TOutput, TLocal>(this IChannelStep<TSelf, TInput, TOutput> _this,
            Func<TLocal> init, Func<TInput, TLocal, TOutput> step, Action<TLocal>? finish = null, int parallelTasks = 1, int capacity = 100)
        {
            // Each parallel instance owns one local value from init, so the step function needs no
            // locking on it.
            return _this.WithStep(
                async (ChannelReader<TInput> reader, ChannelWriter<TOutput> writer, ProducerConsumerState state) =>
                {
                    // Created before the try, so a failing init does not invoke finish.
                    TLocal data = init();
                    try
                    {
                        CancellationToken cancellation = state.CancellationToken;

                        // Cancellation surfaces as an exception here, after which finish still
                        // runs.
                        while (await reader.WaitToReadAsync(cancellation))
                        {
                            while (reader.TryRead(out TInput? read))
                            {
                                TOutput write = step(read, data);
                                await writer.WriteAsync(write, cancellation);
                            }
                        }
                    }
                    finally
                    {
                        // Runs once per instance on every exit path, including after a faulted
                        // step.
                        finish?.Invoke(data);
                    }
                }, parallelTasks, capacity);
        }
        /// <summary>
        /// Create a step in the producer consumer network based on the channel.
        /// </summary>
        /// <typeparam name="TSelf">The producer consumer network.</typeparam>
        /// <typeparam name="TInput">The input data type of the channel.</typeparam>
        /// <typeparam name="TOutput">The output data type of the channel.</typeparam>
        /// <typeparam name="TLocal">The data type of the existing local data.</typeparam>
        /// <param name="_this">The network to configure.</param>
        /// <param name="step">The function associated with the step.</param>
        /// <param name="parallelTasks">The number of parallel tasks for the step.</param>
        /// <param name="capacity">The capacity of the channel.</param>
        /// <param name="init">Function to initialize for the data at the start of the step.</param>
        /// <param name="finish">Function to call at the end of the step.</param>
        /// <returns>Returns the producer consumer network for further configuration.</returns>
        public static TSelf WithStep<TSelf, TInput, TOutput, TLocal>(this IChannelStep<TSelf, TInput, TOutput> _this,
            Func<TLocal> init, Func<TInput, TLocal, ProducerConsumerState, TOutput> step, Action<TLocal>? finish = null, int parallelTasks = 1, int capacity = 100)
        {
            // Per-instance local data plus the network state passed to each transformation.
            return _this.WithStep(
                async (ChannelReader<TInput> reader, ChannelWriter<TOutput> writer, ProducerConsumerState state) =>
                {
                    // Outside the try, so finish only runs if init succeeded.
                    TLocal data = init();
                    try
                    {
                        CancellationToken cancellation = state.CancellationToken;

                        while (await reader.WaitToReadAsync(cancellation))
                        {
                            while (reader.TryRead(out TInput? read))
                            {
                                TOutput write = step(read, data, state);
                                await writer.WriteAsync(write, cancellation);
                            }
                        }
                    }
                    finally
                    {
                        // Runs on completion, cancellation and failure.
                        finish?.Invoke(data);
                    }
                }, parallelTasks, capacity);
        }


        /// <summary>
        /// Create a step in the producer consumer network based on the channel.
        /// </summary>
        /// <typeparam name="TSelf">The producer consumer network.</typeparam>
        /// <typeparam name="TInput">The input data type of the channel.</typeparam>
        /// <typeparam name="TOutput">The output data type of the channel.</typeparam>
        /// <param name="_this">The network to configure.</param>
        /// <param name="step">The function associated with the step.</param>
        /// <param name="parallelTasks">The number of parallel tasks for the step.</param>
        /// <param name="capacity">The capacity of the channel.</param>
        /// <returns>Returns the producer consumer network for further configuration.</returns>
        public static TSelf WithStep2<TSelf, TInput, TOutput>(this IChannelStep2<TSelf, TInput, TOutput> _this, Func<TInput, TOutput> step, int parallelTasks = 1, int capacity = 100)
        {
            // Same contract as WithStep but targets the second step of the network.
            return _this.WithStep2(
                async (ChannelReader<TInput> reader, ChannelWriter<TOutput> writer, ProducerConsumerState state) =>
                {
                    CancellationToken cancellation = state.CancellationToken;

                    // Ends once the input channel for this step completes and empties.
                    while (await reader.WaitToReadAsync(cancellation))
                    {
                        while (reader.TryRead(out TInput? read))
                        {
                            TOutput write = step(read);
                            // Waits while the next channel is full.
                            await writer.WriteAsync(write, cancellation);
                        }
                    }
                }, parallelTasks, capacity);
        }
        /// <summary>
        /// Create a step in the producer consumer network based on the channel.
        /// </summary>
        /// <typeparam name="TSelf">The producer consumer network.</typeparam>
        /// <typeparam name="TInput">The input data type of the channel.</typeparam>
        /// <typeparam name="TOutput">The output data type of the channel.</typeparam>
        /// <param name="_this">The network to configure.</param>
        /// <param name="step">The function associated with the step.</param>
        /// <param name="parallelTasks">The number of parallel tasks for the step.</param>
        /// <param name="capacity">The capacity of the channel.</param>
        /// <returns>Returns the producer consumer network for further configuration.</returns>
        public static TSelf WithStep2<TSelf, TInput, TOutput>(this IChannelStep2<TSelf, TInput, TOutput> _this,
            Func<TInput, ProducerConsumerState, TOutput> step, int parallelTasks = 1, int capacity = 100)
        {
            // Second-step variant that also passes the network state.
            return _this.WithStep2(
                async (ChannelReader<TInput> reader, ChannelWriter<TOutput> writer, ProducerConsumerState state) =>
                {
                    CancellationToken cancellation = state.CancellationToken;

                    // Ends when the input channel completes and empties.
                    while (await reader.WaitToReadAsync(cancellation))
                    {
                        while (reader.TryRead(out TInput? read))
                        {
                            TOutput write = step(read, state);
                            await writer.WriteAsync(write, cancellation);
                        }
                    }
                }, parallelTasks, capacity);
        }
        /// <summary>
        /// Create a step in the producer consumer network based on the channel.
        /// </summary>
        /// <typeparam name="TSelf">The producer consumer network.</typeparam>
        /// <typeparam name="TInput">The input data type of the channel.</typeparam>
        /// <typeparam name="TOutput">The output data type of the channel.</typeparam>
        /// <param name="_this">The network to configure.</param>
        /// <param name="step">The function associated with the step.</param>
        /// <param name="parallelTasks">The number of parallel tasks for the step.</param>
        /// <param name="capacity">The capacity of the channel.</param>
        /// <returns>Returns the producer consumer network for further configuration.</returns>
        public static TSelf WithStep2<TSelf, TInput, TOutput, TLocal>(this IChannelStep2<TSelf, TInput, TOutput> _this,
            Func<TLocal> init, Func<TInput, TLocal, TOutput> step, Action<TLocal>? finish = null, int parallelTasks = 1, int capacity = 100)
        {
            // Second-step variant with per-instance local data; a failing init skips finish.
            return _this.WithStep2(
                async (ChannelReader<TInput> reader, ChannelWriter<TOutput> writer, ProducerConsumerState state) =>
                {
                    // Created once per parallel instance before any item is read.
                    TLocal data = init();
                    try
                    {
                        CancellationToken cancellation = state.CancellationToken;

                        while (await reader.WaitToReadAsync(cancellation))
                        {
                            while (reader.TryRead(out TInput? read))
                            {
                                TOutput write = step(read, data);
                                await writer.WriteAsync(write, cancellation);
                            }
                        }
                    }
                    finally
                    {
                        // Runs on every exit path once init has succeeded.
                        finish?.Invoke(data);
                    }
                }, parallelTasks, capacity);
        }
        /// <summary>
        /// Create a step in the producer consumer network based on the channel.
        /// </summary>
        /// <typeparam name="TSelf">The producer consumer network.</typeparam>
        /// <typeparam name="TInput">The input data type of the channel.</typeparam>
        /// <typeparam name="TOutput">The output data type of the channel.</typeparam>
        /// <typeparam name="TLocal">The data type of the existing local data.</typeparam>
        /// <param name="_this">The network to configure.</param>
        /// <param name="step">The function associated with the step.</param>
        /// <param name="parallelTasks">The number of parallel tasks for the step.</param>
        /// <param name="capacity">The capacity of the channel.</param>
        /// <param name="init">Function to initialize for the data at the start of the step.</param>
        /// <param name="finish">Function to call at the end of the step.</param>
        /// <returns>Returns the producer consumer network for further configuration.</returns>
        public static TSelf WithStep2<TSelf, TInput, TOutput, TLocal>(this IChannelStep2<TSelf, TInput, TOutput> _this,
            Func<TLocal> init, Func<TInput, TLocal, ProducerConsumerState, TOutput> step, Action<TLocal>? finish = null, int parallelTasks = 1, int capacity = 100)
        {
            // Second-step variant with local data and network state.
            return _this.WithStep2(
                async (ChannelReader<TInput> reader, ChannelWriter<TOutput> writer, ProducerConsumerState state) =>
                {
                    // Outside the try, so finish runs only if init succeeded.
                    TLocal data = init();
                    try
                    {
                        CancellationToken cancellation = state.CancellationToken;

                        while (await reader.WaitToReadAsync(cancellation))
                        {
                            while (reader.TryRead(out TInput? read))
                            {
                                TOutput write = step(read, data, state);
                                await writer.WriteAsync(write, cancellation);
                            }
                        }
                    }
                    finally
                    {
                        // Runs on completion, cancellation and failure alike.
                        finish?.Invoke(data);
                    }
                }, parallelTasks, capacity);
        }

        /// <summary>
        /// Create a step in the producer consumer network based on the channel.
        /// </summary>
        /// <typeparam name="TSelf">The producer consumer network.</typeparam>
        /// <typeparam name="TInput">The input data type of the channel.</typeparam>
        /// <typeparam name="TOutput">The output data type of the channel.</typeparam>
        /// <param name="_this">The network to configure.</param>
        /// <param name="step">The function associated with the step.</param>
        /// <param name="parallelTasks">The number of parallel tasks for the step.</param>
        /// <param name="capacity">The capacity of the channel.</param>
        /// <returns>Returns the producer consumer network for further configuration.</returns>
        public static TSelf WithStep3<TSelf, TInput, TOutput>(this IChannelStep3<TSelf, TInput, TOutput> _this, Func<TInput, TOutput> step, int parallelTasks = 1, int capacity = 100)
        {
            // Same contract as WithStep but targets the third step of the network.
            return _this.WithStep3(
                async (ChannelReader<TInput> reader, ChannelWriter<TOutput> writer, ProducerConsumerState state) =>
                {
                    CancellationToken cancellation = state.CancellationToken;

                    // Ends once the input channel for this step completes and empties.
                    while (await reader.WaitToReadAsync(cancellation))
                    {
                        while (reader.TryRead(out TInput? read))
                        {
                            TOutput write = step(read);
                            // Waits while the next channel is full.
                            await writer.WriteAsync(write, cancellation);
                        }
                    }
                }, parallelTasks, capacity);
        }
        /// <summary>
        /// Create a step in the producer consumer network based on the channel.
        /// </summary>
        /// <typeparam name="TSelf">The producer consumer network.</typeparam>
        /// <typeparam name="TInput">The input data type of the channel.</typeparam>
        /// <typeparam name="TOutput">The output data type of the channel.</typeparam>
        /// <param name="_this">The network to configure.</param>
        /// <param name="step">The function associated with the step.</param>
        /// <param name="parallelTasks">The number of parallel tasks for the step.</param>
        /// <param name="capacity">The capacity of the channel.</param>
        /// <returns>Returns the producer consumer network for further configuration.</returns>
        public static TSelf WithStep3<TSelf, TInput, TOutput>(this IChannelStep3<TSelf, TInput, TOutput> _this,
            Func<TInput, ProducerConsumerState, TOutput> step, int parallelTasks = 1, int capacity = 100)
        {
            // Third-step variant that also passes the network state.
            return _this.WithStep3(
                async (ChannelReader<TInput> reader, ChannelWriter<TOutput> writer, ProducerConsumerState state) =>
                {
                    CancellationToken cancellation = state.CancellationToken;

                    // Ends when the input channel completes and empties.
                    while (await reader.WaitToReadAsync(cancellation))
                    {
                        while (reader.TryRead(out TInput? read))
                        {
                            TOutput write = step(read, state);
                            await writer.WriteAsync(write, cancellation);
                        }
                    }
                }, parallelTasks, capacity);
        }
        /// <summary>
        /// Create a step in the producer consumer network based on the channel.
        /// </summary>
        /// <typeparam name="TSelf">The producer consumer network.</typeparam>
        /// <typeparam name="TInput">The input data type of the channel.</typeparam>
        /// <typeparam name="TOutput">The output data type of the channel.</typeparam>
        /// <param name="_this">The network to configure.</param>
        /// <param name="step">The function associated with the step.</param>
        /// <param name="parallelTasks">The number of parallel tasks for the step.</param>
        /// <param name="capacity">The capacity of the channel.</param>
        /// <returns>Returns the producer consumer network for further configuration.</returns>
        public static TSelf WithStep3<TSelf, TInput, TOutput, TLocal>(this IChannelStep3<TSelf, TInput, TOutput> _this,
            Func<TLocal> init, Func<TInput, TLocal, TOutput> step, Action<TLocal>? finish = null, int parallelTasks = 1, int capacity = 100)
        {
            // Third-step variant with per-instance local data; a failing init skips finish.
            return _this.WithStep3(
                async (ChannelReader<TInput> reader, ChannelWriter<TOutput> writer, ProducerConsumerState state) =>
                {
                    // Created once per parallel instance before any item is read.
                    TLocal data = init();
                    try
                    {
                        CancellationToken cancellation = state.CancellationToken;

                        while (await reader.WaitToReadAsync(cancellation))
                        {
                            while (reader.TryRead(out TInput? read))
                            {
                                TOutput write = step(read, data);
                                await writer.WriteAsync(write, cancellation);
                            }
                        }
                    }
                    finally
                    {
                        // Runs on every exit path once init has succeeded.
                        finish?.Invoke(data);
                    }
                }, parallelTasks, capacity);
        }
        /// <summary>
        /// Create a step in the producer consumer network based on the channel.
        /// </summary>
        /// <typeparam name="TSelf">The producer consumer network.</typeparam>
        /// <typeparam name="TInput">The input data type of the channel.</typeparam>
        /// <typeparam name="TOutput">The output data type of the channel.</typeparam>
        /// <typeparam name="TLocal">The data type of the existing local data.</typeparam>
        /// <param name="_this">The network to configure.</param>
        /// <param name="step">The function associated with the step.</param>
        /// <param name="parallelTasks">The number of parallel tasks for the step.</param>
        /// <param name="capacity">The capacity of the channel.</param>
        /// <param name="init">Function to initialize for the data at the start of the step.</param>
        /// <param name="finish">Function to call at the end of the step.</param>
        /// <returns>Returns the producer consumer network for further configuration.</returns>
        public static TSelf WithStep3<TSelf, TInput, TOutput, TLocal>(this IChannelStep3<TSelf, TInput, TOutput> _this,
            Func<TLocal> init, Func<TInput, TLocal, ProducerConsumerState, TOutput> step, Action<TLocal>? finish = null, int parallelTasks = 1, int capacity = 100)
        {
            // Third-step variant with local data and network state.
            return _this.WithStep3(
                async (ChannelReader<TInput> reader, ChannelWriter<TOutput> writer, ProducerConsumerState state) =>
                {
                    // Outside the try, so finish runs only if init succeeded.
                    TLocal data = init();
                    try
                    {
                        CancellationToken cancellation = state.CancellationToken;

                        while (await reader.WaitToReadAsync(cancellation))
                        {
                            while (reader.TryRead(out TInput? read))
                            {
                                TOutput write = step(read, data, state);
                                await writer.WriteAsync(write, cancellation);
                            }
                        }
                    }
                    finally
                    {
                        // Runs on completion, cancellation and failure alike.
                        finish?.Invoke(data);
                    }
                }, parallelTasks, capacity);
        }
    }
}
