using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ProducerConsumer;
using Xunit;

namespace Analysis.Tests
{
    public class ProducerConsumerTests
    {
        [Fact]
        public async Task ChannelPipelineFiltersAllItemsThroughParallelSteps()
        {
            // Shaped like the feature filter: one loader, parallel filter steps with a local helper, one publisher.
            var published = new ConcurrentBag<int>();
            int helpersDisposed = 0;

            await ProducerConsumerFactory
                .UseChannel<int, (int, bool)>()
                .WithSource(async (writer, state) =>
                {
                    for (int i = 1; i <= 200; i++)
                        await writer.WriteAsync(i, state.CancellationToken);
                }, 1, 12)
                .WithStep(() => new Helper(() => Interlocked.Increment(ref helpersDisposed)),
                    (input, helper) => (input, input % 3 == 0),
                    h => h.Dispose(), 4, 12)
                .WithSink((input, state) => { if (input.Item2) published.Add(input.Item1); }, 1)
                .RunAsync(CancellationToken.None);

            Assert.Equal(Enumerable.Range(1, 200).Where(i => i % 3 == 0), published.OrderBy(i => i));
            Assert.Equal(4, helpersDisposed);
        }

        [Fact]
        public async Task CollectionPipelineRunsThreeStages()
        {
            var results = new ConcurrentBag<string>();

            await ProducerConsumerFactory
                .UseCollection<int, string>()
                .WithSource((collection, state) => Task.Run(() => { for (int i = 0; i < 50; i++) collection.Add(i); }), 2)
                .WithStep((input, output, state) => Task.Run(() => { foreach (var i in input.GetConsumingEnumerable()) output.Add("#" + i); }), 3)
                .WithSink((input, state) => Task.Run(() => { foreach (var s in input.GetConsumingEnumerable()) results.Add(s); }), 2)
                .RunAsync(CancellationToken.None);

            Assert.Equal(100, results.Count);
            Assert.Equal(2, results.Count(s => s == "#49"));
        }

        [Fact]
        public async Task FailingSourceEndsTheRunWithItsException()
        {
            var consumed = new List<int>();

            var run = ProducerConsumerFactory
                .UseChannel<int>()
                .WithSource(async (writer, state) =>
                {
                    await writer.WriteAsync(1);
                    throw new InvalidOperationException("source broke");
                })
                .WithSink(i => consumed.Add(i))
                .RunAsync(CancellationToken.None);

            var ex = await Assert.ThrowsAsync<InvalidOperationException>(() => run);
            Assert.Equal("source broke", ex.Message);
        }

        [Fact]
        public void NetworkWithoutSinkIsRefused()
        {
            var network = ProducerConsumerFactory.UseChannel<int>()
                .WithSource((writer, state) => Task.CompletedTask);

            // The stages are checked before any task starts, so the refusal comes from RunAsync itself.
            Exception? ex = null;
            try { network.RunAsync(CancellationToken.None); } catch (Exception e) { ex = e; }
            Assert.IsAssignableFrom<ArgumentException>(ex);
        }

        private sealed class Helper : IDisposable
        {
            private readonly Action m_onDispose;
            public Helper(Action onDispose) { m_onDispose = onDispose; }
            public void Dispose() => m_onDispose();
        }
    }
}
