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
    }
}
