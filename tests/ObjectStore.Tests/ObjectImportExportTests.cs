using System;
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
using calnera.objectstore.commands.jobs;
using calnera.objectstore.features;
using Xunit;

namespace ObjectStore.Tests
{
    /// <summary>"Export Objects..." / "Import Objects...": the objects of a document go into an object database file and from there into another document, undoable.</summary>
    [Collection("Documents")]
    public class ObjectImportExportTests : IDisposable
    {
        private readonly string m_source = Path.Combine(Path.GetTempPath(), "exportdoc-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly string m_target = Path.Combine(Path.GetTempPath(), "importdoc-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "objects-" + Guid.NewGuid().ToString("N") + ".objectdb");

        public ObjectImportExportTests()
        {
            Browser.DocumentHandler.ImageContainerFactory = stack => new SisImageContainer(stack);
        }

        public void Dispose()
        {
            foreach (var d in Browser.DocumentHandler.getOpenDocuments())
                Browser.DocumentHandler.closeDocument(d);
            foreach (var file in new[] { m_source, m_target, m_file, Path.ChangeExtension(m_source, ".objects"), Path.ChangeExtension(m_target, ".objects") })
                File.Delete(file);
        }

        private static Document Create(string file)
        {
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt16, 1, 2, new Rectangle(0, 0, 16, 12));
            return Browser.DocumentHandler.createDocument(file, new StackDescription(scope));
        }

        private static ScopeID Scope(Document document) => document.GetObjectStoreFactory(false).GetScopeID(document.ImageContainer.DefaultImage);

        private static string[] Names(Document document)
        {
            using (var commands = document.GetObjectStoreFactory(false).CreateCommands())
                return commands.GetObjects().Select(o => o.Name).OrderBy(n => n).ToArray();
        }

        [Fact]
        public void ExportedObjectsImportIntoAnotherDocument_AndUndoRemovesThem()
        {
            Document source = Create(m_source);
            foreach (var (bounds, name) in new[] { (new Rectangle(1, 1, 3, 3), "nucleus"), (new Rectangle(8, 4, 4, 5), "vesicle") })
            {
                var create = new CreateRegionCommand(source, bounds, 0, 1, 0, 0);
                create.SetScope(Scope(source));
                Assert.True(source.executeCommand(create));
                var rename = new RenameObjectsCommand(source) { ObjectName = name };
                rename.SetObjectId(create.CreatedObjectId);
                Assert.True(source.executeCommand(rename));
            }
            var selection = new Selection();
            selection.SetScope(Scope(source));
            Assert.Equal(JobResult.OK, new ObjectImportExportJob(source, new[] { selection }, false, m_file).run(new NullProgressMonitor()));
            Assert.True(File.Exists(m_file));

            Document target = Create(m_target);
            Assert.Empty(Names(target));
            Assert.Equal(JobResult.OK, new ObjectImportExportJob(m_file, target, Scope(target), false).run(new NullProgressMonitor()));
            Assert.Equal(new[] { "nucleus", "vesicle" }, Names(target));

            Assert.True(target.getCommandStack().undo());
            Assert.Empty(Names(target));
        }
    }
}
