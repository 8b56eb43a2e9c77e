using System;
using System.Drawing;
using System.IO;
using System.Linq;
using calnera;
using calnera.browser;
using calnera.ImageAbstraction;
using calnera.ImageAbstraction.Sis;
using calnera.objectstore;
using calnera.objecttrackeditor.commands;
using Xunit;
using EditorSpot = calnera.trackeditor.Spot;

namespace ObjectStore.Tests
{
    /// <summary>Track edits of the track editor, run as its commands on an open document's store.</summary>
    [Collection("Documents")]
    public class TrackEditCommandTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "tracks-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly Document m_document;

        public TrackEditCommandTests()
        {
            Browser.DocumentHandler.ImageContainerFactory = stack => new SisImageContainer(stack);
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt16, 1, 4, new Rectangle(0, 0, 16, 12));
            m_document = Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));
        }

        public void Dispose()
        {
            foreach (var d in Browser.DocumentHandler.getOpenDocuments())
                Browser.DocumentHandler.closeDocument(d);
            File.Delete(m_file);
            File.Delete(Path.ChangeExtension(m_file, ".objects"));
        }

        [Fact]
        public void CreatedTrackGetsSectionsWithSpotsAndAConnectionInItsStoredLayout()
        {
            var context = new ObjectStoreCommandContext(m_document, m_document.ImageContainer.DefaultImage, false);

            var createTrack = new CreateTrackCommand(context, new TrackInfo(TrackCenterType.CenterOfGeometry, 0) { Name = "cell 1" });
            Assert.True(createTrack.Execute());
            var track = createTrack.CreatedTrack;
            Assert.NotEqual(0, track.Id);

            var first = new CreateSectionCommand(context, track, new EditorSpot(0, 0, "a", 2, 3, 0));
            var second = new CreateSectionCommand(context, track, new EditorSpot(0, 2, "b", 5, 6, 0));
            Assert.True(first.Execute());
            Assert.True(second.Execute());
            Assert.NotEqual(first.Section.Id, second.Section.Id);
            Assert.True(new ConnectCommand(context, track, first.Section, second.Section, true).Execute());

            using (var commands = m_document.GetObjectStoreFactory(false).CreateCommands())
            {
                var stored = commands.GetObjects().Single(o => o.Id == track.Id);
                Assert.Equal("cell 1", stored.Name);
                Assert.Contains(KnownObjectTags.Manual, commands.GetTags(track.Id).Select(t => t.Name));

                var layout = commands.GetTrackLayout(track.Id);
                Assert.Equal(TrackCenterType.CenterOfGeometry, layout.CenterType);
                Assert.Equal(2, layout.Sections.Count);
                Assert.Equal(new[] { 0 }, layout.FindSection((int)first.Section.Id).Spots.Select(s => s.T).ToArray());
                Assert.Equal(new[] { 2 }, layout.FindSection((int)second.Section.Id).Spots.Select(s => s.T).ToArray());
                var connection = Assert.Single(layout.Connections);
                Assert.Equal((int)first.Section.Id, connection.From.Id);
                Assert.Equal((int)second.Section.Id, connection.To.Id);
            }

            // Disconnecting takes the connection out again.
            Assert.True(new ConnectCommand(context, track, first.Section, second.Section, false).Execute());
            using (var commands = m_document.GetObjectStoreFactory(false).CreateCommands())
                Assert.Empty(commands.GetTrackLayout(track.Id).Connections);
        }
    }
}
