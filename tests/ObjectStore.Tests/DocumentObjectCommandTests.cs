using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using calnera;
using calnera.browser;
using calnera.browser.image;
using calnera.ImageAbstraction;
using calnera.ImageAbstraction.Sis;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.commands.convert;
using calnera.objectstore.commands.jobs;
using calnera.objectstore.features;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using calnera.browser.jobs;
using imagecore.metadata;
using Xunit;

namespace ObjectStore.Tests
{
    /// <summary>Objects of an open document, edited through the object commands on its command stack.</summary>
    [Collection("Documents")]
    public class DocumentObjectCommandTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "objdoc-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly Document m_document;
        private readonly List<ObjectEventArgs> m_events = new List<ObjectEventArgs>();

        public DocumentObjectCommandTests()
        {
            // As the program's start does: documents hand out their scopes as images.
            Browser.DocumentHandler.ImageContainerFactory = stack => new SisImageContainer(stack);
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt16, 1, 1, new Rectangle(0, 0, 16, 12));
            m_document = Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));
            m_document.ObjectChanged += (s, e) => m_events.Add(e);
        }

        public void Dispose()
        {
            foreach (var d in Browser.DocumentHandler.getOpenDocuments())
                Browser.DocumentHandler.closeDocument(d);
            File.Delete(m_file);
            File.Delete(Path.ChangeExtension(m_file, ".objects"));
        }

        private static long[] Ids(Document document)
        {
            using (var commands = document.GetObjectStoreFactory(false).CreateCommands())
                return commands.GetObjects().Select(o => o.Id).ToArray();
        }

        [Fact]
        public void CreatedObjectIsUndoneAndRedoneThroughTheCommandStack()
        {
            var create = new CreateRegionCommand(m_document, new Rectangle(2, 3, 4, 5), 0, 0);
            Assert.True(m_document.executeCommand(create));
            long id = create.CreatedObjectId;
            Assert.Equal(new[] { id }, Ids(m_document));
            Assert.Equal(1, m_document.getCommandStack().getNumberOfUndos());

            Assert.True(m_document.getCommandStack().undo());
            Assert.Empty(Ids(m_document));
            Assert.True(m_document.getCommandStack().canRedo());

            Assert.True(m_document.getCommandStack().redo());
            Assert.Equal(new[] { id }, Ids(m_document));
            Assert.Equal(new[] { ObjectChangeType.Added, ObjectChangeType.Removed, ObjectChangeType.Added }, m_events.Select(e => e.Change).ToArray());
            Assert.All(m_events, e => Assert.Equal(new[] { id }, e.ObjectIds));
        }

        [Fact]
        public void EditedAndDeletedObjectsComeBackOnUndo()
        {
            var create = new CreateRegionCommand(m_document, new Rectangle(2, 3, 4, 5), 0, 0);
            Assert.True(m_document.executeCommand(create));
            long id = create.CreatedObjectId;
            ObjectBounds before = ObjectOf(id).Bounds;

            var rename = new RenameObjectsCommand(m_document) { ObjectName = "nucleus" };
            rename.SetObjectId(id);
            Assert.True(m_document.executeCommand(rename));
            var bounds = new ObjectBounds(0, 9, 0, 9, 0, 0, 0, 0);
            Assert.True(m_document.executeCommand(new EditRegionCommand(m_document, id, bounds)));
            var delete = new DeleteObjectsCommand(m_document);
            delete.SetObjectId(id);
            Assert.True(m_document.executeCommand(delete));
            Assert.Empty(Ids(m_document));

            Assert.True(m_document.getCommandStack().undo());
            Assert.Equal("nucleus", ObjectOf(id).Name);
            Assert.Equal(bounds, ObjectOf(id).Bounds);
            Assert.True(m_document.getCommandStack().undo(2));
            Assert.Equal(before, ObjectOf(id).Bounds);
            Assert.NotEqual("nucleus", ObjectOf(id).Name);
        }

        [Fact]
        public void ObjectsRenamedInACompoundStepAreReportedAsModified()
        {
            var region = new CreateRegionCommand(m_document, new Rectangle(2, 3, 4, 5), 0, 0);
            var marker = new CreateMarkerCommand(m_document, 1, 1, 0, 0);
            Assert.True(m_document.executeCommand(region));
            Assert.True(m_document.executeCommand(marker));

            var rename = new RenameObjectsCommand(m_document) { ObjectName = "nucleus" };
            rename.SetObjectIds(new[] { region.CreatedObjectId, marker.CreatedObjectId });
            var compound = new CompoundObjectCommand(m_document);
            compound.AddCommand(rename);
            Assert.True(m_document.executeCommand(compound));

            Assert.Equal("nucleus", ObjectOf(marker.CreatedObjectId).Name);
            Assert.Equal(new[] { region.CreatedObjectId, marker.CreatedObjectId }.OrderBy(id => id), compound.ModifiedObjectIds.OrderBy(id => id));
        }

        [Fact]
        public void SavedObjectsAreThereWhenTheDocumentOpensAgainAndUnsavedOnesAreNot()
        {
            var saved = new CreateRegionCommand(m_document, new Rectangle(2, 3, 4, 5), 0, 0);
            Assert.True(m_document.executeCommand(saved));
            m_document.Save();
            Assert.True(File.Exists(Path.ChangeExtension(m_file, ".objects")));
            Assert.True(m_document.executeCommand(new CreateMarkerCommand(m_document, 1, 1, 0, 0)));
            Assert.Equal(2, Ids(m_document).Length);
            Assert.True(Browser.DocumentHandler.closeDocument(m_document));

            Document reopened = Browser.DocumentHandler.getDocumentForFile(m_file, false);
            Assert.NotSame(m_document, reopened);
            Assert.Equal(new[] { saved.CreatedObjectId }, Ids(reopened));
            Assert.IsType<RegionObject>(ObjectOf(reopened, saved.CreatedObjectId));
        }

        [Fact]
        public void ObjectChangesOfABatchArriveAsOneResetAtItsEnd()
        {
            m_document.BeginObjectUpdate(false);
            m_document.BeginObjectUpdate(false);
            Assert.True(m_document.executeCommand(new CreateRegionCommand(m_document, new Rectangle(2, 3, 4, 5), 0, 0)));
            Assert.True(m_document.executeCommand(new CreateMarkerCommand(m_document, 1, 1, 0, 0)));
            m_document.EndObjectUpdate(false);
            Assert.Empty(m_events);

            m_document.EndObjectUpdate(false);
            var reset = Assert.Single(m_events);
            Assert.Empty(reset.ObjectIds);
            Assert.False(reset.UseAnalysis);

            // Outside a batch every change arrives, and an end without a begin raises nothing.
            m_document.EndObjectUpdate(false);
            Assert.True(m_document.getCommandStack().undo());
            Assert.Equal(ObjectChangeType.Removed, m_events.Last().Change);
            Assert.Equal(2, m_events.Count);
        }

        [Fact]
        public void AnalysisObjectsStayOutOfTheDocumentsObjectsAndDoNotModifyIt()
        {
            var create = new CreateRegionCommand(m_document, new Rectangle(2, 3, 4, 5), 0, 0) { UseAnalysisStore = true };
            Assert.False(create.IsModifying);
            Assert.True(m_document.executeCommand(create));

            Assert.Empty(Ids(m_document));
            using (var commands = m_document.GetObjectStoreFactory(true).CreateCommands())
                Assert.Equal(new[] { create.CreatedObjectId }, commands.GetObjects().Select(o => o.Id).ToArray());
            Assert.True(Assert.Single(m_events).UseAnalysis);
            Assert.True(new CreateRegionCommand(m_document, new Rectangle(0, 0, 1, 1), 0, 0).IsModifying);
        }

        [Fact]
        public void TouchingSegmentsMergeIntoOneThatIsUndoneAsOneStep()
        {
            long Segment(int x1, int x2)
            {
                var mask = new RegionMaskGeometry(RegionMask.Full(new Bounds2D(x1, 0, x2, 3)), 0);
                var create = new CreateSegmentCommand(m_document, new List<Geometry> { mask }, 0);
                Assert.True(m_document.executeCommand(create));
                return create.CreatedObjectId;
            }
            long left = Segment(0, 3), right = Segment(4, 7), apart = Segment(10, 12);

            var analyzer = new ObjectModificationAnalyzer(2);
            analyzer.Analyze(m_document, false, new[] { left, right }, new NullProgressMonitor());
            var merger = new ObjectMerger { Document = m_document, ScopeId = m_document.GetObjectStoreFactory(false).GetScopeID(m_document.ImageContainer.DefaultImage) };
            var job = new MergeObjectsJob(analyzer, merger, true);
            Assert.Equal(JobResult.Success, job.run(new NullProgressMonitor()));

            long merged = Assert.Single(job.CreatedIds);
            Assert.Equal(new[] { apart, merged }, Ids(m_document).OrderBy(id => id).ToArray());
            Assert.Equal(new ObjectBounds(0, 7, 0, 3, 0, 0, 0, 0), ObjectOf(merged).Bounds);

            Assert.True(m_document.getCommandStack().undo());
            Assert.Contains(left, Ids(m_document));
            Assert.Contains(right, Ids(m_document));
            Assert.DoesNotContain(merged, Ids(m_document));
        }

        private StorageObject ObjectOf(long id)
        {
            return ObjectOf(m_document, id);
        }

        private static StorageObject ObjectOf(Document document, long id)
        {
            using (var commands = document.GetObjectStoreFactory(false).CreateCommands())
                return commands.GetObject(id);
        }
    }
}
