using System;
using System.Drawing;
using System.IO;
using System.Linq;
using calnera;
using calnera.browser;
using calnera.ImageAbstraction;
using calnera.ImageAbstraction.Sis;
using calnera.objectstore;
using calnera.browser.jobs;
using calnera.objecttrackeditor.commands;
using calnera.objecttrackeditor.controller;
using calnera.objecttrackeditor.dialog;
using calnera.objecttrackeditor.trackeditormodel;
using calnera.trackeditor;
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
            [Fact]
        public void FillMissingSpotsCreatesMarkersForLayoutSpotsWithoutObjectsAndIsUndoneInOneStep()
        {
            var image = m_document.ImageContainer.DefaultImage;
            var context = new ObjectStoreCommandContext(m_document, image, false);
            var createTrack = new CreateTrackCommand(context, new TrackInfo(TrackCenterType.CenterOfGeometry, 0) { Name = "cell 1", Tags = new[] { "cells" } });
            Assert.True(createTrack.Execute());
            var track = createTrack.CreatedTrack;
            // A layout whose spots have no objects (ids no stored object has): the gaps the action fills.
            using (var commands = m_document.GetObjectStoreFactory(false).CreateCommands())
            {
                var layout = commands.GetTrackLayout(track.Id);
                layout.AddSection(new[] { new TrackSpot { Id = 1001, X = 2.5, Y = 3.25, T = 1 }, new TrackSpot { Id = 1002, X = 5, Y = 6, T = 3 } });
                layout.Invalidate();
                commands.UpdateTrackLayout(layout);
            }

            // The job the "Fill missing spots in tracks" action schedules for the selected objects.
            var jobType = typeof(CreateTrackCommand).Assembly.GetType("calnera.objecttrackeditor.actions.FillMissingTrackSpotsJob", true);
            var job = (DocumentJob)Activator.CreateInstance(jobType, m_document, image, false, new[] { track.Id });
            Assert.Equal(JobResult.Succeeded, job.run(new NullProgressMonitor()));

            using (var commands = m_document.GetObjectStoreFactory(false).CreateCommands())
            {
                var spots = commands.GetChildrenIds(track.Id).ToArray();
                Assert.Equal(2, spots.Length);
                var objects = commands.GetObjects().Where(o => spots.Contains(o.Id)).OrderBy(o => o.Name).ToArray();
                Assert.Equal(new[] { "Spot at Frame 1", "Spot at Frame 3" }, objects.Select(o => o.Name).ToArray());
                Assert.All(objects, o => Assert.IsType<MarkerObject>(o));
                Assert.All(spots, id => Assert.Contains("cells", commands.GetTags(id).Select(t => t.Name)));
                // The layout now names the created objects.
                Assert.Equal(spots.OrderBy(i => i), commands.GetTrackLayout(track.Id).Sections.SelectMany(s => s.Spots).Select(s => s.Id).OrderBy(i => i));
            }

            // A second run finds nothing missing and adds no undo step.
            int undos = m_document.getCommandStack().getNumberOfUndos();
            Assert.Equal(JobResult.Succeeded, ((DocumentJob)Activator.CreateInstance(jobType, m_document, image, false, new[] { track.Id })).run(new NullProgressMonitor()));
            Assert.Equal(undos, m_document.getCommandStack().getNumberOfUndos());

            Assert.True(m_document.getCommandStack().undo());
            using (var commands = m_document.GetObjectStoreFactory(false).CreateCommands())
                Assert.Empty(commands.GetChildrenIds(track.Id));
        }

        [Fact]
        public void TrackEditorRemovingASpotOfATwoSpotTrackRemovesTheTrackUndoably()
        {
            // The editor's sort setting is read from the preferences, which the launcher sets up.
            if (Browser.PreferencesService == null)
                Browser.PreferencesService = new calnera.browser.preferences.FilePreferencesService(Path.Combine(Path.GetTempPath(), "trackeditor-tests-preferences.xml"));
            var context = new ObjectStoreCommandContext(m_document, m_document.ImageContainer.DefaultImage, false);
            var createTrack = new CreateTrackCommand(context, new TrackInfo(TrackCenterType.CenterOfGeometry, 0) { Name = "cell 1" });
            Assert.True(createTrack.Execute());
            var first = new CreateSectionCommand(context, createTrack.CreatedTrack, new EditorSpot(0, 0, "a", 2, 3, 0));
            var second = new CreateSectionCommand(context, createTrack.CreatedTrack, new EditorSpot(0, 2, "b", 5, 6, 0));
            Assert.True(first.Execute() && second.Execute());
            Assert.True(new ConnectCommand(context, createTrack.CreatedTrack, first.Section, second.Section, true).Execute());

            // As the "Track Editor..." action's dialog does: the model on the viewer's document and image.
            using (var model = new ObjectTrackEditorModel())
            using (var editor = new TrackEditorControl { Model = model })
            {
                model.SetDocument(m_document, m_document.ImageContainer.DefaultImage, ObjectSettingsPreferences.GetDefault(), null);
                Assert.Equal(1, model.TrackCount);
                var track = model.GetTrack(0);
                Assert.Equal(createTrack.CreatedTrack.Id, track.Id);
                var section = track.Sections.Single(s => s.FirstFrame == 2);

                var controller = new ObjectConnectController { Editor = editor };
                int undos = m_document.getCommandStack().getNumberOfUndos();
                controller.DoRemove(new TrackEditorPosition { Track = track, Section = section, ClosestSection = section, Spot = section.Spots[0], Frame = 2 });

                // A track may not keep a single spot: the track goes with it, in one undo step.
                Assert.Equal(undos + 1, m_document.getCommandStack().getNumberOfUndos());
                Assert.Equal(0, model.TrackCount);
                using (var commands = m_document.GetObjectStoreFactory(false).CreateCommands())
                    Assert.DoesNotContain(commands.GetObjects(), o => o.Id == track.Id);

                Assert.True(m_document.getCommandStack().undo());
                using (var commands = m_document.GetObjectStoreFactory(false).CreateCommands())
                {
                    var layout = commands.GetTrackLayout(track.Id);
                    Assert.Equal(new[] { 0, 2 }, layout.Sections.SelectMany(s => s.Spots).Select(s => s.T).OrderBy(f => f).ToArray());
                    Assert.Single(layout.Connections);
                }
            }
        }
    }
}
