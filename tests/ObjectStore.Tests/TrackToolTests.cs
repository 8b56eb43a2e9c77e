using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using calnera;
using calnera.browser;
using calnera.browser.drawing;
using calnera.ImageAbstraction;
using calnera.ImageAbstraction.Sis;
using calnera.objectstore;
using calnera.objectstore.features;
using calnera.objecttrackeditor.dialog;
using calnera.objecttrackeditor.tools;
using calnera.vision.launcher;
using calneraPro;
using Xunit;

namespace ObjectStore.Tests
{
    /// <summary>
    /// The track editor plug-in as the program loads it: Objects → Start → "Track Editor..." and
    /// the track tool of the 2D viewer (clicks create spots and tracks, which the viewer draws; the
    /// magic wand spot mode grows the spot from the image).
    /// </summary>
    [Collection("Documents")]
    public class TrackToolTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "tracktool-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "tracktoolhost-" + Guid.NewGuid().ToString("N") + ".xml");
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();
        private readonly Form m_mainWindow = new Form();

        public TrackToolTests()
        {
            FeatureRegistry.Stop();
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile, EnabledPlugins = new[] { "calnera.objectstore.integration", "calnera.objecttrackeditor", "ObjectStoreFeatureProviderPlugin", "calnera.objectstore.figures" } },
                AppDomain.CurrentDomain.BaseDirectory);
            Browser.DocumentHandler.ImageContainerFactory = stack => new SisImageContainer(stack);
            m_mainWindow.CreateControl();
            IntPtr handle = m_mainWindow.Handle;
            BrowserUI.SetMainWindow(m_mainWindow);
        }

        public void Dispose()
        {
            BrowserUI.ToolManager.deactivateTool();
            foreach (Form form in Application.OpenForms.OfType<ObjectTrackEditorDialog>().ToArray())
                form.Close();
            foreach (Viewer viewer in BrowserUI.ViewerManager.getViewers())
                BrowserUI.ViewerManager.closeViewer(viewer);
            foreach (var d in Browser.DocumentHandler.getOpenDocuments())
                Browser.DocumentHandler.closeDocument(d);
            m_mainWindow.Dispose();
            m_launcher.Shutdown();
            File.Delete(m_preferencesFile);
            File.Delete(m_file);
            File.Delete(Path.ChangeExtension(m_file, ".objects"));
        }

        private ViewerContext OpenViewer(int frames)
        {
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt16, frames, 1, new Rectangle(0, 0, 32, 32));
            Document document = Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));
            return BrowserUI.ViewerManager.openViewer(document);
        }

        private static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < 20000)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            Application.DoEvents();
        }

        private static TrackToolModel ActivateTrackTool(ViewerContext viewer)
        {
            ToolInfo info = BrowserUI.ToolManager.getTool("calnera.objecttrackeditor.tools.TrackTool");
            Assert.NotNull(info);
            Assert.True(BrowserUI.ToolManager.activateTool(info, viewer, null));
            var bar = BrowserUI.ToolManager.getActiveTool().OptionsBar.Container.Controls.OfType<TrackToolOptionsBar>().Single();
            return bar.Model;
        }

        [Fact]
        public void TrackEditorActionOfTheObjectsMenuOpensTheEditor()
        {
            ViewerContext viewer = OpenViewer(3);
            UIContributionInfo action = BrowserUI.ActionManager.getAction("objecttrackeditor.actions.ShowTrackEditor");
            Assert.NotNull(action);
            Assert.StartsWith("Objects", action.menubarPath);
            Assert.True(BrowserUI.ActionManager.isEnabled(action, viewer));

            Assert.True(BrowserUI.ActionManager.runAction(action.id, viewer));
            WaitFor(() => Application.OpenForms.OfType<ObjectTrackEditorDialog>().Any(f => f.Visible));
            Assert.Single(Application.OpenForms.OfType<ObjectTrackEditorDialog>());
        }

        [Fact]
        public void TrackToolIsOfferedOnlyForTimeSeries()
        {
            ViewerContext viewer = OpenViewer(1);
            ToolInfo info = BrowserUI.ToolManager.getTool("calnera.objecttrackeditor.tools.TrackTool");
            Assert.NotNull(info);
            Assert.False(BrowserUI.ToolManager.getEnabler(info).isEnabled(viewer));
            Assert.False(BrowserUI.ToolManager.activateTool(info, viewer, null));
        }

        [Fact]
        public void ClicksOfTheTrackToolInTwoFramesMakeATrackOfTwoMarkerSpots_ThatTheViewerDraws()
        {
            ViewerContext viewer = OpenViewer(3);
            TrackToolModel model = ActivateTrackTool(viewer);
            model.SpotMode = SpotMode.Marker;

            ViewerInput.Click(viewer, 10, 12);
            // A new spot moves the view on to the next frame, where the second click extends it.
            WaitFor(() => viewer.getStackViewModel().getTick() == 1u);
            Assert.Equal(1u, viewer.getStackViewModel().getTick());
            ViewerInput.Click(viewer, 14, 16);

            Document document = viewer.getDocument();
            using (var commands = document.GetObjectStoreFactory(false).CreateCommands())
            {
                var track = commands.GetObjects().Single(o => o is TrackObject);
                var spots = commands.GetTrackLayout(track.Id).Sections.SelectMany(s => s.Spots).OrderBy(s => s.T).ToArray();
                Assert.Equal(new[] { 0, 1 }, spots.Select(s => s.T).ToArray());
                // The viewer's object layer holds the track's figure, over both spots.
                ObjectLayer layer = BrowserUI.ViewerManager.getLayeredPane(viewer).getObjectLayer();
                Assert.Contains(layer.FindAll(f => f.ObjectId == track.Id), f => f.ObjectBounds.Contains(10, 12) && f.ObjectBounds.Contains(14, 16));
            }

            // The track is one undoable edit on top of the first spot.
            Assert.True(document.getCommandStack().undo());
            using (var commands = document.GetObjectStoreFactory(false).CreateCommands())
                Assert.DoesNotContain(commands.GetObjects(), o => o is TrackObject);
        }

        [Fact]
        public void NameTypedIntoTheClearedNameBoxOfANewTrackRenamesTheTrack()
        {
            ViewerContext viewer = OpenViewer(3);
            TrackToolModel model = ActivateTrackTool(viewer);
            model.SpotMode = SpotMode.Marker;
            ViewerInput.Click(viewer, 10, 12);
            WaitFor(() => viewer.getStackViewModel().getTick() == 1u);
            ViewerInput.Click(viewer, 14, 16);
            Assert.NotNull(model.SelectedTrack);

            // The user empties the name box and leaves it, then types the new name and leaves it.
            model.TrackName = "";
            model.TrackName = "Cells";

            using (var commands = viewer.getDocument().GetObjectStoreFactory(false).CreateCommands())
                Assert.Equal("Cells", commands.GetObjects().Single(o => o is TrackObject).Name);
        }

        [Fact]
        public void SpotsOfATrackGetTheCentresOfTheirShapesFromTheProgramsFeatures()
        {
            ViewerContext viewer = OpenViewer(3);
            // A bright L in frames 0 and 1 (row y 8 and column x 8, from 8 to 16): its geometric
            // centre lies near (10,10), its box centre at (12,12); each is clicked on its column.
            ushort[] pixels = new ushort[32 * 32];
            for (int i = 8; i <= 16; i++)
                pixels[8 * 32 + i] = pixels[i * 32 + 8] = 40000;
            IPixelWriter2D writer = viewer.getDocument().ImageContainer.DefaultImage.GetWriter2D();
            Assert.True(writer.WriteArray(new Rectangle(0, 0, 32, 32), pixels, 0, 0, 0, 0) && writer.WriteArray(new Rectangle(0, 0, 32, 32), pixels, 0, 1, 0, 0));
            TrackToolModel model = ActivateTrackTool(viewer);
            model.SpotMode = SpotMode.MagicWand;

            Document document = viewer.getDocument();
            ViewerInput.Click(viewer, 8, 14);
            WaitFor(() => viewer.getStackViewModel().getTick() == 1u);
            ViewerInput.Click(viewer, 8, 14);
            TrackSpot[] spots = null;
            WaitFor(() =>
            {
                using (var commands = document.GetObjectStoreFactory(false).CreateCommands())
                {
                    var track = commands.GetObjects().FirstOrDefault(o => o is TrackObject);
                    spots = track == null ? null : commands.GetTrackLayout(track.Id).Sections.SelectMany(s => s.Spots).ToArray();
                }
                return spots?.Length == 2;
            });
            Assert.Equal(2, spots?.Length);
            Assert.All(spots, spot => { Assert.InRange(spot.X, 9.5, 11); Assert.InRange(spot.Y, 9.5, 11); });
        }

        [Fact]
        public void MagicWandSpotOfTheTrackToolGrowsOverTheBrightSquareUnderTheClick()
        {
            ViewerContext viewer = OpenViewer(3);
            // A bright 5 x 5 square at (8,8) on a dark frame 0.
            ushort[] pixels = new ushort[32 * 32];
            for (int y = 8; y <= 12; y++)
                for (int x = 8; x <= 12; x++)
                    pixels[y * 32 + x] = 40000;
            IPixelWriter2D writer = viewer.getDocument().ImageContainer.DefaultImage.GetWriter2D();
            Assert.True(writer.WriteArray(new Rectangle(0, 0, 32, 32), pixels, 0, 0, 0, 0));

            TrackToolModel model = ActivateTrackTool(viewer);
            model.SpotMode = SpotMode.MagicWand;
            ViewerInput.Click(viewer, 10, 11);

            // The region grows in a job; the spot is made when it finishes.
            Document document = viewer.getDocument();
            StorageObject spot = null;
            WaitFor(() =>
            {
                using (var commands = document.GetObjectStoreFactory(false).CreateCommands())
                    spot = commands.GetObjects().FirstOrDefault();
                return spot != null;
            });
            Assert.NotNull(spot);
            Assert.Equal(new[] { 8, 12, 8, 12, 0 }, new[] { spot.Bounds.X1, spot.Bounds.X2, spot.Bounds.Y1, spot.Bounds.Y2, spot.Bounds.T1 });
        }

        [Fact]
        public void TrackWhoseSpotsAllLieBeyondTheDragonTailHasNoFigureAtTheShownFrame()
        {
            IImage5D image = OpenViewer(20).getDocument().ImageContainer.DefaultImage;
            var layout = new TrackLayout();
            layout.AddSection(new[] { new TrackSpot { Id = 1, X = 10, Y = 12, T = 0 }, new TrackSpot { Id = 2, X = 14, Y = 16, T = 1 } });
            var track = new TrackObject { Id = 1, Layout = layout };
            // A tail and look-ahead of 10 % reach two of the 20 frames, so frame 15 shows none of the spots.
            var style = new calnera.objectstore.styles.ObjectStyle { ShowDragonTail = true, DragonTailLength = 10, LookAheadLength = 10 };

            var figure = calnera.objectstore.figures.ObjectFigureFactory.CreateObjectFigure(track, style, image, new Rectangle(0, 0, 32, 32), 0, 15,
                new calnera.objectstore.figures.Transform(), false, System.Threading.CancellationToken.None);

            Assert.Null(figure);
        }

        [Fact]
        public void TrackWithoutAnImageIsDrawnAsOfASingleTimePoint()
        {
            var layout = new TrackLayout();
            layout.AddSection(new[] { new TrackSpot { Id = 1, X = 10, Y = 12, T = 0 }, new TrackSpot { Id = 2, X = 14, Y = 16, T = 1 } });
            var track = new TrackObject { Id = 1, Layout = layout };
            var style = new calnera.objectstore.styles.ObjectStyle { ShowDragonTail = false };

            var figure = calnera.objectstore.figures.ObjectFigureFactory.CreateObjectFigure(track, style, null, new Rectangle(0, 0, 32, 32), 0, 0,
                new calnera.objectstore.figures.Transform(), false, System.Threading.CancellationToken.None);

            Assert.NotNull(figure);
        }
    }
}
