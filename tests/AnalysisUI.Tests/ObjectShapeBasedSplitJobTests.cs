using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using calnera;
using calnera.analysis.imagefilter.ui.actions;
using calnera.browser;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using calnera.vision.launcher;
using calneraPro;
using Xunit;

namespace AnalysisUI.Tests
{
    /// <summary>
    /// "Split Segments...": the job splits a segment of two separate blobs into two parts on the
    /// started host, tags them, removes the original, and counts an id that is no segment as invalid.
    /// </summary>
    public class ObjectShapeBasedSplitJobTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "split-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "split-tests-" + Guid.NewGuid() + ".xml");
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();

        public void Dispose()
        {
            foreach (Document document in Browser.DocumentHandler.getOpenDocuments().Cast<Document>().ToArray())
                Browser.DocumentHandler.closeDocument(document);
            m_launcher.Shutdown();
            foreach (var file in new[] { m_file, Path.ChangeExtension(m_file, ".objects"), m_preferencesFile })
                File.Delete(file);
        }

        [Fact]
        public void TwoBlobSegmentIsSplitIntoTaggedPartsAndTheOriginalRemoved()
        {
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile }, AppDomain.CurrentDomain.BaseDirectory);
            Document document = Browser.DocumentHandler.createDocument(m_file, new StackDescription(new ScopeDescription("scope1", 1, PixelType.UInt8, 1, 1, new Rectangle(0, 0, 32, 32))));
            var twoBlobs = RegionMaskOperations.Union(RegionMask.Full(new Bounds2D(2, 2, 9, 9)), RegionMask.Full(new Bounds2D(18, 18, 25, 25)));
            var create = new CreateSegmentCommand(document, new List<Geometry> { new RegionMaskGeometry(twoBlobs, 0) }, 0) { Name = "Cell" };
            Assert.True(document.executeCommand(create));
            long id = create.CreatedObjectId;

            var job = new ObjectShapeBasedSplitJob(document, new[] { id, id + 1000 }, true)
            {
                ScopeId = document.ImageContainer.DefaultImage.Id,
                TagsToAdd = new[] { "split" },
            };
            Assert.Equal(JobResult.OK, job.run(new NullProgressMonitor()));

            Assert.Equal(1, job.NumberOfInvalidObjects);
            Assert.Equal(2, job.CreatedIds.Length);
            using (var commands = document.GetObjectStoreFactory(false).CreateCommands())
            {
                var left = commands.GetObjects().Select(o => o.Id).ToArray();
                Assert.Equal(job.CreatedIds.OrderBy(i => i), left.OrderBy(i => i));
                // Parts are named after their source with their number (the store may add its own numbering).
                Assert.All(job.CreatedIds, i => Assert.StartsWith("Cell", commands.GetObject(i).Name));
                Assert.Contains(job.CreatedIds, i => commands.GetObject(i).Name.Contains("(2)"));
                Assert.Contains("split", commands.GetTags(job.CreatedIds[0]).Select(t => t.Name));
            }
        }
    }
}
