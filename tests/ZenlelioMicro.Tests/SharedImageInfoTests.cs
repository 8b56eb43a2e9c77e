using System;
using System.Threading;
using Xunit;
using Zenlelio.Micro.Imaging;
using Zenlelio.Micro.Imaging.Sharing;

namespace ZenlelioMicro.Tests
{
    public class SharedImageInfoTests
    {
        // Job: the image view is shared between processes; bounds set on the writer reach a reader
        // of the same share through the throttled data-changed notification.
        [Fact]
        public void BoundsSetOnTheWriterReachTheReader()
        {
            string name = "zm-test-" + Guid.NewGuid().ToString("N");
            var writer = new SharedImageInfoWriterWrapper();
            writer.Open(name);
            using (var reader = new SharedImageInfoReader(new MemoryMappedCommunicationChannel()))
            using (var changed = new ManualResetEventSlim())
            {
                reader.DataChanged += (s, e) => changed.Set();
                reader.Open(name);

                writer.SetBounds(new SubsetBounds(0, 0, 64, 32));

                Assert.True(changed.Wait(TimeSpan.FromSeconds(5)));
                Assert.Equal((64, 32), (reader.Bounds.SizeX, reader.Bounds.SizeY));
                writer.Close();
            }
        }

        // Job: two viewers read one share; bounds set on the writer reach both of them.
        [Fact]
        public void BoundsSetOnTheWriterReachEveryReader()
        {
            string name = "zm-test-" + Guid.NewGuid().ToString("N");
            var writer = new SharedImageInfoWriterWrapper();
            writer.Open(name);
            using (var first = new SharedImageInfoReader(new MemoryMappedCommunicationChannel()))
            using (var second = new SharedImageInfoReader(new MemoryMappedCommunicationChannel()))
            using (var firstChanged = new ManualResetEventSlim())
            using (var secondChanged = new ManualResetEventSlim())
            {
                first.DataChanged += (s, e) => { if (first.Bounds.SizeX == 64) firstChanged.Set(); };
                second.DataChanged += (s, e) => { if (second.Bounds.SizeX == 64) secondChanged.Set(); };
                first.Open(name);
                second.Open(name);

                writer.SetBounds(new SubsetBounds(0, 0, 64, 32));

                Assert.True(firstChanged.Wait(TimeSpan.FromSeconds(5)));
                Assert.True(secondChanged.Wait(TimeSpan.FromSeconds(5)));
                writer.Close();
            }
        }
    }
}
