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
    }
}
