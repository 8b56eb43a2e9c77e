using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using calnera;
using calnera.browser;
using calnera.browser.image;
using calnera.data.transformation;
using calnera.data.transformation.command;
using calnera.data.transformation.general;
using calnera.data.transformation.geometry;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.geometry.transformation;
using calnera.vision.launcher;
using calneraPro;
using Xunit;

namespace Image.Tests
{
    /// <summary>Swap axes, drift correction and rotate stack of the data transformation, run as its command.</summary>
    [Collection("Host")]
    public class SwapAndDriftTransformationTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "swapdrift-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "swapdrift-tests-" + Guid.NewGuid() + ".xml");
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();

        public void Dispose()
        {
            foreach (Document document in Browser.DocumentHandler.getOpenDocuments())
                Browser.DocumentHandler.closeDocument(document);
            m_launcher.Shutdown();
            File.Delete(m_file);
            File.Delete(Path.ChangeExtension(m_file, ".objects"));
            File.Delete(m_preferencesFile);
        }

        private Document CreateDocument(int channels, int frames, int planes, Rectangle bounds)
        {
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile }, AppDomain.CurrentDomain.BaseDirectory);
            var scope = new ScopeDescription("scope1", channels, PixelType.UInt16, frames, planes, bounds);
            return Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));
        }

        /// <summary>Runs the command and waits until its job has announced the new data.</summary>
        private static void RunAndWait(DataTransformationCommand command)
        {
            Document document = command.TargetDocument;
            bool announced = false;
            RegionModifiedEventHandler handler = (sender, e) => announced = true;
            document.RegionModified += handler;
            try
            {
                Assert.True(Browser.ExecuteCommand(command));
                DateTime end = DateTime.Now.AddSeconds(20);
                while (!(announced && command.canUndo()) && DateTime.Now < end)
                {
                    Application.DoEvents();
                    Thread.Sleep(20);
                }
                Thread.Sleep(100);
            }
            finally
            {
                document.RegionModified -= handler;
            }
        }

        [Fact]
        public void SwapChannelsAndPlanes_TurnsTheTwoChannelsIntoTwoPlanes_AndUndoRemovesTheResult()
        {
            Document document = CreateDocument(2, 1, 1, new Rectangle(0, 0, 2, 1));
            ScopeBasePtr ptr = document.TryGetImageStack().DefaultScope;
            Assert.True(ptr.WriteChannelData(new ushort[] { 1, 2 }, new Rectangle(0, 0, 2, 1), 0, 0, 0));
            Assert.True(ptr.WriteChannelData(new ushort[] { 10, 20 }, new Rectangle(0, 0, 2, 1), 0, 0, 1));
            var range = new DataTransformationRange(document, document.ImageContainer.DefaultImage);
            var command = new DataTransformationCommand(range, false, document, "Swapped", null, new ExchangeTransformation { ExchangeMode = ExchangeMode.CHANNELSPLANES }, "Swap axes");

            RunAndWait(command);

            IImage5D swapped = document.ImageContainer.GetImage("Swapped");
            Assert.NotNull(swapped);
            ScopeBasePtr result = swapped.TryGetScope();
            Assert.Equal(1, result.ChannelCount);
            Assert.Equal(2, result.GetPlaneCount(0));
            var first = new ushort[2];
            var second = new ushort[2];
            Assert.True(result.ReadChannelData(new Rectangle(0, 0, 2, 1), new Rectangle(0, 0, 2, 1), first, 0, 0, 0));
            Assert.True(result.ReadChannelData(new Rectangle(0, 0, 2, 1), new Rectangle(0, 0, 2, 1), second, 0, 1, 0));
            Assert.Equal(new ushort[] { 1, 2 }, first);
            Assert.Equal(new ushort[] { 10, 20 }, second);

            Assert.True(command.undo());
            Assert.Null(document.ImageContainer.GetImage("Swapped"));
        }

        [Fact]
        public void SwapChannelsAndComponents_RefusesFiveChannels()
        {
            Document document = CreateDocument(5, 1, 1, new Rectangle(0, 0, 2, 1));
            var swap = new ExchangeTransformation { ExchangeMode = ExchangeMode.CHANNELSCOMPONENTS };
            swap.setTransformationRange(new DataTransformationRange(document, document.ImageContainer.DefaultImage));
            var error = new System.Text.StringBuilder();

            Assert.False(swap.validateParameters(error));
            Assert.Contains("2, 3, 4 or 6 channels", error.ToString());
        }

        [Fact]
        public void DriftCorrection_AlignsEveryFrameToTheTracksFirstPoint()
        {
            // A bright pixel that drifts one pixel to the right from frame to frame.
            Document document = CreateDocument(1, 3, 1, new Rectangle(0, 0, 4, 1));
            IImage5D image = document.ImageContainer.DefaultImage;
            ScopeBasePtr ptr = document.TryGetImageStack().DefaultScope;
            for (int frame = 0; frame < 3; frame++)
            {
                var row = new ushort[4];
                row[frame] = 100;
                Assert.True(ptr.WriteChannelData(row, new Rectangle(0, 0, 4, 1), frame, 0, 0));
            }

            // The track that follows it: one spot per frame, children of the track object.
            long trackId;
            using (IObjectStoreCommands commands = document.GetObjectStoreFactory(false).CreateCommands())
            {
                var scopeId = new ScopeID(image.NumericId);
                trackId = commands.InsertObject(new TrackObject { ScopeID = scopeId, Name = "drift", Bounds = new ObjectBounds(0, 2, 0, 0, 0, 0, 0, 2) });
                long[] spots = Enumerable.Range(0, 3)
                    .Select(t => commands.InsertObject(new MarkerObject { ScopeID = scopeId, Name = "spot " + t, Bounds = new ObjectBounds(t, t, 0, 0, 0, 0, t, t) }))
                    .ToArray();
                commands.InsertTrackSpots(trackId, spots);
            }

            var range = new DataTransformationRange(document, image);
            var descriptor = new DriftCorrectionTransformationDescriptor();
            calnera.browser.Property[] properties = descriptor.createProperties(range, null, null, null);
            ((Integer64Property)properties[DriftCorrectionTransformationDescriptor.TRACK]).IntValue = trackId;
            DataTransformation drift = descriptor.createTransformation(properties);
            var command = new DataTransformationCommand(range, false, document, "Drift corrected", null, drift, "Drift Correction");

            RunAndWait(command);

            IImage5D corrected = document.ImageContainer.GetImage("Drift corrected");
            Assert.NotNull(corrected);
            ScopeBasePtr result = corrected.TryGetScope();
            Assert.Equal(3, result.FrameCount);
            // Every frame has the bright pixel at the same place, the frames' boxes grow by the drift.
            var positions = Enumerable.Range(0, 3).Select(frame =>
            {
                Rectangle bounds = result.GetPlaneRectangle(frame, 0);
                var row = new ushort[bounds.Width * bounds.Height];
                Assert.True(result.ReadChannelData(bounds, bounds, row, frame, 0, 0));
                return bounds.X + Array.IndexOf(row, (ushort)100);
            }).ToArray();
            Assert.Equal(new[] { 0, 0, 0 }, positions);
        }

        [Fact]
        public void RotateStack_AlongAnXZPlane_TurnsTheRowsIntoPlanes()
        {
            // Two planes of 2x2 pixels, 1 µm voxels.
            Document document = CreateDocument(1, 1, 2, new Rectangle(0, 0, 2, 2));
            ScopeBasePtr ptr = document.TryGetImageStack().DefaultScope;
            Assert.True(ptr.WriteChannelData(new ushort[] { 1, 2, 3, 4 }, new Rectangle(0, 0, 2, 2), 0, 0, 0));
            Assert.True(ptr.WriteChannelData(new ushort[] { 5, 6, 7, 8 }, new Rectangle(0, 0, 2, 2), 0, 1, 0));
            ptr.SetPixelSize(1, 1, 1);

            // What "Data Transformation: Rotate Stack" does with its arguments: the plane's normal
            // (here the y axis) in pixel units gives the rotations, the whole time range is the source.
            IImage5D image = document.ImageContainer.DefaultImage;
            var range = new DataTransformationRange(document, image);
            var rotation = new FreeDataRotation { Interpolation = InterpolationMode.NEAREST_NEIGHBOUR };
            rotation.Rotations = VectorUtils.getRotationsFromProjectionViewer(0 / image.PixelSize.X, 1 / image.PixelSize.Y, 0 / image.PixelSize.Z);
            bool announced = false;
            RegionModifiedEventHandler handler = (sender, e) => announced = true;
            document.RegionModified += handler;
            Assert.True(DataTransformationCommand.ExecuteTransformation(range, null, "Rotated", null, rotation, "Rotation"));
            DateTime end = DateTime.Now.AddSeconds(20);
            while (!announced && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Thread.Sleep(200);
            document.RegionModified -= handler;

            IImage5D rotated = document.ImageContainer.GetImage("Rotated");
            Assert.NotNull(rotated);
            ScopeBasePtr result = rotated.TryGetScope();
            Assert.Equal(2, result.GetPlaneCount(0));
            // Each new plane holds one former row through both former planes.
            var planes = Enumerable.Range(0, 2).Select(plane =>
            {
                Rectangle bounds = result.GetPlaneRectangle(0, plane);
                var values = new ushort[bounds.Width * bounds.Height];
                Assert.True(result.ReadChannelData(bounds, bounds, values, 0, plane, 0));
                return string.Join(",", values.OrderBy(v => v));
            }).OrderBy(s => s).ToArray();
            Assert.Equal(new[] { "1,2,5,6", "3,4,7,8" }, planes);
        }

        [Fact]
        public void RotateStack_NormalPointingToMinusXAndPlusY_TurnsBackwardsAboutZ()
        {
            // A plane normal in the xy plane, 45 degrees from +y towards -x: the z rotation of
            // 180 + 45 = 225 degrees is given as the equivalent -135, not the mirrored 135.
            TripletDouble rotations = VectorUtils.getRotationsFromProjectionViewer(-1, 1, 0);

            Assert.Equal(90, rotations.X, 6);
            Assert.Equal(180, rotations.Y, 6);
            Assert.Equal(-135, rotations.Z, 6);
        }
    }
}
