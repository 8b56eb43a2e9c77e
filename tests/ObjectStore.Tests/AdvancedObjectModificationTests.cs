using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using calnera;
using calnera.browser;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.ImageAbstraction.Sis;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.commands.convert;
using calnera.objectstore.commands.jobs;
using calnera.objectstore.features;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using Xunit;

namespace ObjectStore.Tests
{
    /// <summary>"Advanced Object Modification": the job makes modified copies of objects, undoable as one step.</summary>
    [Collection("Documents")]
    public class AdvancedObjectModificationTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "moddoc-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly Document m_document;

        public AdvancedObjectModificationTests()
        {
            Browser.DocumentHandler.ImageContainerFactory = stack => new SisImageContainer(stack);
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt16, 1, 1, new Rectangle(0, 0, 16, 12));
            m_document = Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));
        }

        public void Dispose()
        {
            foreach (var d in Browser.DocumentHandler.getOpenDocuments())
                Browser.DocumentHandler.closeDocument(d);
            File.Delete(m_file);
            File.Delete(Path.ChangeExtension(m_file, ".objects"));
        }

        private long[] Ids()
        {
            using (var commands = m_document.GetObjectStoreFactory(false).CreateCommands())
                return commands.GetObjects().Select(o => o.Id).ToArray();
        }

        private StorageObject Get(long id)
        {
            using (var commands = m_document.GetObjectStoreFactory(false).CreateCommands())
                return commands.GetObject(id);
        }

        private AdvancedObjectModificationJob Job(AdvancedObjectModification modification, long id)
        {
            var modifier = new AdvancedObjectModifier
            {
                Document = m_document,
                ScopeId = m_document.GetObjectStoreFactory(false).GetScopeID(m_document.ImageContainer.DefaultImage),
                ModificationSettings = new AdvancedObjectModificationSettings { Modification = modification, StepsX = 1, StepsY = 1, Shape = StructuringElement.Box },
            };
            return new AdvancedObjectModificationJob(modifier, new[] { id }, false);
        }

        [Fact]
        public void DilationAddsAGrownCopyThatUndoRemoves()
        {
            var mask = new RegionMaskGeometry(RegionMask.Full(new Bounds2D(4, 4, 7, 7)), 0);
            var create = new CreateSegmentCommand(m_document, new List<Geometry> { mask }, 0);
            Assert.True(m_document.executeCommand(create));
            long id = create.CreatedObjectId;

            AdvancedObjectModificationJob job = Job(AdvancedObjectModification.Dilation, id);
            Assert.Equal("Dilating objects", job.Name);
            Assert.Equal(JobResult.OK, job.run(new NullProgressMonitor()));

            long created = Assert.Single(job.CreatedIds);
            Assert.Equal(new[] { id }, job.ModifiedIds);
            var grown = Get(created).Bounds;
            var source = Get(id).Bounds;
            // One box step grows the 4x4 segment by a pixel on each side.
            Assert.Equal(source.X1 - 1, grown.X1);
            Assert.Equal(source.X2 + 1, grown.X2);
            Assert.Equal(source.Y1 - 1, grown.Y1);
            Assert.Equal(source.Y2 + 1, grown.Y2);
            Assert.Equal(2, Ids().Length);

            Assert.True(m_document.getCommandStack().undo());
            Assert.Equal(new[] { id }, Ids());
        }
    }
}
