using System;
using System.Drawing;
using System.IO;
using System.Linq;
using calnera;
using calnera.browser;
using calnera.browser.image;
using calnera.ImageAbstraction;
using calnera.ImageAbstraction.Sis;
using calnera.objectstore;
using calnera.objectstore.edit;
using calnera.objectstore.edit.trace;
using Xunit;

namespace ObjectStore.Tests
{
    /// <summary>Trace editing of an open document: nodes, a connection, undo/redo and saving the trace.</summary>
    [Collection("Documents")]
    public class TraceEditTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "tracedoc-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly Document m_document;

        public TraceEditTests()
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

        private static int EdgeCount(TraceEditSupport trace)
        {
            return trace.Trace.Trace.Components.Sum(c => c.Edges.Length);
        }

        [Fact]
        public void ConnectedNodesAreUndoneRedoneAndSavedAsOneTrace()
        {
            var session = new TraceEditSession("Edit Trace");
            session.Open(m_document, DocumentStorageType.Objects, m_document.ImageContainer.DefaultImage);
            var trace = session.GetTraceEditSupport(0);
            var component = trace.AddComponent();
            var start = TraceEditSupport.AddNode(component, new TracePoint(2, 2, 0, 1));
            var end = TraceEditSupport.AddNode(component, new TracePoint(10, 2, 0, 1));

            Assert.Equal(ConnectionPossibility.Circle, TraceEditSupport.CanConnect(start, start));
            Assert.Equal(ConnectionPossibility.Possible, TraceEditSupport.CanConnect(start, end));
            TraceEditSupport.AddConnection(start, end);
            Assert.Equal(1, EdgeCount(trace));

            Assert.NotNull(session.Undo());
            Assert.Equal(0, EdgeCount(trace));
            Assert.True(session.CanRedo);
            Assert.NotNull(session.Redo());
            Assert.Equal(1, EdgeCount(trace));

            Assert.True(session.SaveChanges(out long[] removed, out long[] modified, out long[] created));
            Assert.Empty(removed);
            long id = Assert.Single(created);
            Assert.False(session.CanUndo);
            using (var commands = m_document.GetObjectStoreFactory(false).CreateCommands())
            {
                Assert.IsType<TraceObject>(commands.GetObject(id));
                var layout = commands.GetTraceLayout(id);
                Assert.Equal(2, layout.Trace.Components.Sum(c => c.Nodes.Length));
                Assert.Equal(1, layout.Trace.Components.Sum(c => c.Edges.Length));
            }
        }

        [Fact]
        public void TraceThatCouldNotBeSavedWhileAnotherObjectCommandRanStaysToBeSaved()
        {
            var session = new TraceEditSession("Edit Trace");
            session.Open(m_document, DocumentStorageType.Objects, m_document.ImageContainer.DefaultImage);
            var component = session.GetTraceEditSupport(0).AddComponent();
            TraceEditSupport.AddConnection(TraceEditSupport.AddNode(component, new TracePoint(2, 2, 0, 1)), TraceEditSupport.AddNode(component, new TracePoint(10, 2, 0, 1)));
            Assert.True(session.CanStore);

            // Objects made in the background hold the document's commands until they are finished.
            var background = new calnera.objectstore.commands.AsyncCreateMultipleObjectsCommand(m_document);
            Assert.True(m_document.executeCommand(background));
            Assert.False(session.SaveChanges(out _, out _, out _));
            Assert.True(session.CanStore);
            Assert.True(session.CanUndo);

            background.Finish(new long[0]);
            Assert.True(session.SaveChanges(out _, out _, out long[] created));
            Assert.Single(created);
        }
    }
}
