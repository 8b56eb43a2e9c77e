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
using calnera.objectstore.commands;
using calnera.objectstore.commands.jobs;
using calnera.objectstore.features;
using Xunit;

namespace ObjectStore.Tests
{
    /// <summary>"Add Tags..." / "Remove Tags..." on selected objects: the jobs the two actions schedule, each one undoable step.</summary>
    [Collection("Documents")]
    public class ObjectTagsTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "tagdoc-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly Document m_document;

        public ObjectTagsTests()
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

        private long CreateRegion(int x)
        {
            var create = new CreateRegionCommand(m_document, new Rectangle(x, 1, 2, 2), 0, 0, 0, 0);
            create.SetScope(m_document.GetObjectStoreFactory(false).GetScopeID(m_document.ImageContainer.DefaultImage));
            Assert.True(m_document.executeCommand(create));
            return create.CreatedObjectId;
        }

        private string[] Tags(long id)
        {
            using (var commands = m_document.GetObjectStoreFactory(false).CreateCommands())
                return commands.GetTags(id).Select(t => t.Name).OrderBy(n => n).ToArray();
        }

        [Fact]
        public void RemovingATagTakesItOffTheSelectedObjectsOnly_AndUndoGivesItBack()
        {
            long a = CreateRegion(1), b = CreateRegion(5), c = CreateRegion(9);
            var add = new AddTagsToObjectsJob(m_document, false, new List<string> { "dividing", "bright" }, new[] { a, b, c });
            Assert.Equal(JobResult.OK, add.run(new NullProgressMonitor()));
            Assert.Equal(new[] { "bright", "dividing" }, Tags(b));

            var remove = new RemoveTagsFromObjectsJob(m_document, false, new[] { "dividing" }, new[] { a, b });
            Assert.Equal(JobResult.OK, remove.run(new NullProgressMonitor()));
            Assert.Equal(new[] { "bright" }, Tags(a));
            Assert.Equal(new[] { "bright" }, Tags(b));
            Assert.Equal(new[] { "bright", "dividing" }, Tags(c));

            Assert.True(m_document.getCommandStack().undo());
            Assert.Equal(new[] { "bright", "dividing" }, Tags(a));
            Assert.Equal(new[] { "bright", "dividing" }, Tags(b));
        }
    }
}
