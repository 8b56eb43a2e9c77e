using System;
using System.Drawing;
using System.Runtime.InteropServices;
using calnera;
using calnera.browser;
using calnera.browser.filter;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.ImageAbstraction.Sis;
using imagecore.metadata;
using Xunit;
using Range = calnera.browser.filter.Range;

namespace Host.Tests
{
    [Collection("Jobs on documents")]
    public class FilterJobTests : IDisposable
    {
        private static readonly ushort[] Pixels = { 1, 2, 3, 4, 500, 600, 700, 800, 65535, 0, 9, 10 };

        private readonly Document m_document;

        public FilterJobTests()
        {
            // As the program's start does: documents hand out their scopes as images.
            Browser.DocumentHandler.ImageContainerFactory = stack => new SisImageContainer(stack);
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt16, 1, 1, new Rectangle(0, 0, 4, 3));
            m_document = Browser.DocumentHandler.createTemporaryDocument(new StackDescription(scope));
            Assert.True(m_document.TryGetImageStack().DefaultScope.WriteChannelData(Pixels, new Rectangle(0, 0, 4, 3), 0, 0, 0));
        }

        public void Dispose()
        {
            Browser.DocumentHandler.releaseTemporaryDocument(m_document);
        }

        /// <summary>Writes 65535 - value of each source pixel to the output (16 bit pixels).</summary>
        private class InvertFilter : Filter
        {
            public override void run(IProgressMonitor monitor)
            {
                FilterRegion source = m_sources[0], output = m_outputs[0];
                var buffer = new ushort[source.Bounds.Width * source.Bounds.Height];
                GCHandle pin = GCHandle.Alloc(buffer, GCHandleType.Pinned);
                try
                {
                    foreach (int channel in source.Channels)
                    {
                        source.Source.Read(source.Source.BoundingRectangle, source.Bounds, pin.AddrOfPinnedObject(), buffer.Length * 2, source.Frame, source.Plane, channel);
                        for (int i = 0; i < buffer.Length; i++)
                            buffer[i] = (ushort)(65535 - buffer[i]);
                        output.Source.Write(pin.AddrOfPinnedObject(), buffer.Length * 2, output.Bounds, output.Frame, output.Plane, channel);
                    }
                }
                finally
                {
                    pin.Free();
                }
                output.Source.RegionModified(output.Bounds, output.Frame, output.Plane);
            }
        }

        private class RegionJob : FilterJob
        {
            public RegionJob(Filter filter, Document document) : base(filter, document)
            {
            }
        }

        [Fact]
        public void FilterJob_WritesTheFilteredRegionIntoANewRevisionOfTheDocument()
        {
            IImage5D scope = m_document.ImageContainer.DefaultImage;
            var region = new FilterRegion(m_document, scope, 0, 0, new Rectangle(0, 0, 4, 3), new Range(0, 0));
            var filter = new InvertFilter();
            filter.setSource(region);
            filter.setOutput(region);
            int modified = 0;
            m_document.RegionModified += (s, e) => modified++;
            uint before = m_document.TryGetImageStack().GetCurrentRevision();

            var job = new RegionJob(filter, m_document);
            Browser.JobManager.schedule(job, JobSchedulingFlags.Wait);

            Assert.Equal(JobResult.Success, job.Result);
            Assert.Equal(1, modified);
            var read = new ushort[12];
            ScopeBasePtr native = m_document.TryGetImageStack().DefaultScope;
            Assert.True(native.ReadChannelData(new Rectangle(0, 0, 4, 3), new Rectangle(0, 0, 4, 3), read, 0, 0, 0));
            Assert.Equal(Array.ConvertAll(Pixels, p => (ushort)(65535 - p)), read);

            // The change went into a revision of its own, the one a filter command undoes.
            Assert.True(m_document.TryGetImageStack().GetCurrentRevision() > before);
        }
    }
}
