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
using calnera.geometry.transformation;
using calnera.vision.launcher;
using calneraPro;
using Xunit;

namespace Image.Tests
{
    [Collection("Host")]
    public class DataTransformationTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "transform-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "transform-tests-" + Guid.NewGuid() + ".xml");
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();

        public void Dispose()
        {
            foreach (Document document in Browser.DocumentHandler.getOpenDocuments())
                Browser.DocumentHandler.closeDocument(document);
            m_launcher.Shutdown();
            File.Delete(m_file);
            File.Delete(m_preferencesFile);
        }

        /// <summary>A document with one 4x3 image set of the values 0..11, 1 µm pixels.</summary>
        private Document CreateDocument()
        {
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile }, AppDomain.CurrentDomain.BaseDirectory);
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt16, 1, 1, new Rectangle(0, 0, 4, 3));
            Document document = Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));
            ScopeBasePtr ptr = document.TryGetImageStack().DefaultScope;
            Assert.True(ptr.WriteChannelData(Enumerable.Range(0, 12).Select(i => (ushort)i).ToArray(), new Rectangle(0, 0, 4, 3), 0, 0, 0));
            ptr.SetPixelSize(1, 1, 1);
            return document;
        }

        /// <summary>
        /// Runs the command and waits until its job has ended and the command has announced the new
        /// data (its last step writes to the document on the job's thread, so the test must not
        /// close the document before that).
        /// </summary>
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

        private static ushort[] ReadAll(IImage5D image, out Rectangle bounds)
        {
            ScopeBasePtr ptr = image.TryGetScope();
            bounds = ptr.GetPlaneRectangle(0, 0);
            var read = new ushort[bounds.Width * bounds.Height];
            Assert.True(ptr.ReadChannelData(bounds, bounds, read, 0, 0, 0));
            return read;
        }

        [Fact]
        public void Crop_WritesTheSelectedRegionIntoANewImageSet_AndUndoRemovesIt()
        {
            Document document = CreateDocument();
            var range = new DataTransformationRange(document, document.ImageContainer.DefaultImage) { Bounds = new Rectangle(1, 1, 2, 2) };
            var command = new DataTransformationCommand(range, false, document, "Cropped", null, new CropTransformation(), "Crop");

            RunAndWait(command);

            IImage5D cropped = document.ImageContainer.GetImage("Cropped");
            Assert.NotNull(cropped);
            ushort[] values = ReadAll(cropped, out Rectangle bounds);
            Assert.Equal(new Size(2, 2), bounds.Size);
            Assert.Equal(new ushort[] { 5, 6, 9, 10 }, values);

            Assert.True(command.undo());
            Assert.Null(document.ImageContainer.GetImage("Cropped"));
        }

        [Fact]
        public void Resample_DoublesTheWidth_WithNearestNeighbourValues()
        {
            Document document = CreateDocument();
            var range = new DataTransformationRange(document, document.ImageContainer.DefaultImage);
            // Nearest neighbour, as the gallery offers it first.
            var resample = new ResampleTransformation { Percentage = new TripletDouble(2, 1, 1), Interpolation = InterpolationMode.NEAREST_NEIGHBOUR };
            var command = new DataTransformationCommand(range, false, document, "Resampled", null, resample, "Resample");

            RunAndWait(command);

            IImage5D resampled = document.ImageContainer.GetImage("Resampled");
            Assert.NotNull(resampled);
            ushort[] values = ReadAll(resampled, out Rectangle bounds);
            Assert.Equal(new Size(8, 3), bounds.Size);
            // Every source pixel of the first row is repeated.
            Assert.Equal(new ushort[] { 0, 0, 1, 1, 2, 2, 3, 3 }, values.Take(8).ToArray());
            Assert.Equal(0.5, resampled.PixelSize.X, 6);
        }
        [Fact]
        public void ChannelShift_MovesTheSecondChannel_AndKeepsTheIntersection()
        {
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile }, AppDomain.CurrentDomain.BaseDirectory);
            var scope = new ScopeDescription("scope1", 2, PixelType.UInt16, 1, 1, new Rectangle(0, 0, 4, 1));
            Document document = Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));
            ScopeBasePtr ptr = document.TryGetImageStack().DefaultScope;
            Assert.True(ptr.WriteChannelData(new ushort[] { 1, 2, 3, 4 }, new Rectangle(0, 0, 4, 1), 0, 0, 0));
            Assert.True(ptr.WriteChannelData(new ushort[] { 10, 20, 30, 40 }, new Rectangle(0, 0, 4, 1), 0, 0, 1));
            var range = new DataTransformationRange(document, document.ImageContainer.DefaultImage);
            // The second channel moves one pixel to the right; only where both channels have data is kept.
            var shift = new ChannelShift { ChannelShifts = new[] { new TripletInt(0, 0, 0), new TripletInt(1, 0, 0) }, BoundaryHandling = ShiftBoundaryHandling.INTERSECTION };
            var command = new DataTransformationCommand(range, false, document, "Shifted", null, shift, "Channel Shift");

            RunAndWait(command);

            IImage5D shifted = document.ImageContainer.GetImage("Shifted");
            Assert.NotNull(shifted);
            ScopeBasePtr result = shifted.TryGetScope();
            Rectangle bounds = result.GetPlaneRectangle(0, 0);
            Assert.Equal(new Rectangle(1, 0, 3, 1), bounds);
            var first = new ushort[3];
            var second = new ushort[3];
            Assert.True(result.ReadChannelData(bounds, bounds, first, 0, 0, 0));
            Assert.True(result.ReadChannelData(bounds, bounds, second, 0, 0, 1));
            Assert.Equal(new ushort[] { 2, 3, 4 }, first);
            Assert.Equal(new ushort[] { 10, 20, 30 }, second);
        }
        [Fact]
        public void ChannelShift_AuditTrailListsTheShiftOfEveryChannel()
        {
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile }, AppDomain.CurrentDomain.BaseDirectory);
            var scope = new ScopeDescription("scope1", 2, PixelType.UInt16, 1, 1, new Rectangle(0, 0, 4, 1));
            Document document = Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));
            var shift = new ChannelShift { ChannelShifts = new[] { new TripletInt(0, 0, 0), new TripletInt(1, 0, 0) } };
            shift.setTransformationRange(new DataTransformationRange(document, document.ImageContainer.DefaultImage));
            var entry = new imagecore.interop.AuditTrailEntry();

            shift.fillAuditTrailEntry(entry);

            Assert.Equal(new[] { "Channel 1 shift", "Channel 2 shift" }, entry.Properties.Select(p => p.Key).Where(k => k.StartsWith("Channel ")).ToArray());
        }
        [Fact]
        public void ChangePixelType_MapsTheChannelsIntensityRangeOntoTheNewType()
        {
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile }, AppDomain.CurrentDomain.BaseDirectory);
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt16, 1, 1, new Rectangle(0, 0, 4, 1));
            Document document = Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));
            Assert.True(document.TryGetImageStack().DefaultScope.WriteChannelData(new ushort[] { 0, 1000, 500, 2000 }, new Rectangle(0, 0, 4, 1), 0, 0, 0));
            var range = new DataTransformationRange(document, document.ImageContainer.DefaultImage);
            // 0..1000 of the 16 bit channel become 0..100 of 8 bit; brighter values are clipped.
            var transfer = new ColorTransferTransformation();
            transfer.setTargetPixelType(PixelType.UInt8, 0, 100);
            transfer.setValueTransfers(new double[,] { { 0, 1000, 1000 } });
            var command = new DataTransformationCommand(range, false, document, "Converted", null, transfer, "Change Pixel Type");

            RunAndWait(command);

            IImage5D converted = document.ImageContainer.GetImage("Converted");
            Assert.NotNull(converted);
            Assert.Equal(PixelType.UInt8, converted.PixelType);
            var read = new byte[4];
            Assert.True(converted.TryGetScope().ReadChannelData(new Rectangle(0, 0, 4, 1), new Rectangle(0, 0, 4, 1), read, 0, 0, 0));
            Assert.Equal(new byte[] { 0, 100, 50, 100 }, read);
        }
        [Fact]
        public void RotationAboutZ_TurnsTheImageSetByNinetyDegrees()
        {
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile }, AppDomain.CurrentDomain.BaseDirectory);
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt16, 1, 1, new Rectangle(0, 0, 4, 2));
            Document document = Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));
            ScopeBasePtr ptr = document.TryGetImageStack().DefaultScope;
            Assert.True(ptr.WriteChannelData(new ushort[] { 1, 2, 3, 4, 5, 6, 7, 8 }, new Rectangle(0, 0, 4, 2), 0, 0, 0));
            ptr.SetPixelSize(1, 1, 1);
            var range = new DataTransformationRange(document, document.ImageContainer.DefaultImage);
            var rotation = new FreeDataRotation { Rotations = new TripletDouble(0, 0, 90), Interpolation = InterpolationMode.NEAREST_NEIGHBOUR };
            var command = new DataTransformationCommand(range, false, document, "Rotated", null, rotation, "Rotation");

            RunAndWait(command);

            IImage5D rotated = document.ImageContainer.GetImage("Rotated");
            Assert.NotNull(rotated);
            ushort[] values = ReadAll(rotated, out Rectangle bounds);
            // The 4x2 image set turned clockwise on screen: 2 wide, 4 high, every value kept.
            Assert.Equal(new Size(2, 4), bounds.Size);
            Assert.Equal(new ushort[] { 5, 1, 6, 2, 7, 3, 8, 4 }, values);
        }
        [Fact]
        public void Shearing_XByY_ShiftsEachRowByItsDistanceFromTheCentre()
        {
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile }, AppDomain.CurrentDomain.BaseDirectory);
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt16, 1, 1, new Rectangle(0, 0, 2, 2));
            Document document = Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));
            ScopeBasePtr ptr = document.TryGetImageStack().DefaultScope;
            Assert.True(ptr.WriteChannelData(new ushort[] { 1, 2, 3, 4 }, new Rectangle(0, 0, 2, 2), 0, 0, 0));
            ptr.SetPixelSize(1, 1, 1);
            var range = new DataTransformationRange(document, document.ImageContainer.DefaultImage);
            var shearing = new FreeDataShearing { ShearXY = 1, Interpolation = InterpolationMode.NEAREST_NEIGHBOUR };
            var command = new DataTransformationCommand(range, false, document, "Sheared", null, shearing, "Shearing");

            RunAndWait(command);

            IImage5D sheared = document.ImageContainer.GetImage("Sheared");
            Assert.NotNull(sheared);
            ushort[] values = ReadAll(sheared, out Rectangle bounds);
            // The second row lies one pixel further right than the first; the box of the sheared
            // corners is 4 pixels wide.
            Assert.Equal(new Size(4, 2), bounds.Size);
            Assert.Equal(new ushort[] { 1, 2, 0, 0, 0, 3, 4, 0 }, values);
        }

        [Fact]
        public void Shearing_XByYAndYByX_PreviewOfAPartShowsTheValuesOfTheWholeResult()
        {
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile }, AppDomain.CurrentDomain.BaseDirectory);
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt16, 1, 1, new Rectangle(0, 0, 200, 200));
            Document document = Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));
            ScopeBasePtr ptr = document.TryGetImageStack().DefaultScope;
            Assert.True(ptr.WriteChannelData(Enumerable.Range(1, 200 * 200).Select(i => (ushort)i).ToArray(), new Rectangle(0, 0, 200, 200), 0, 0, 0));
            ptr.SetPixelSize(1, 1, 1);
            var range = new DataTransformationRange(document, document.ImageContainer.DefaultImage);
            var whole = new FreeDataShearing { ShearXY = 0.8, ShearYX = 0.8, Interpolation = InterpolationMode.NEAREST_NEIGHBOUR };
            RunAndWait(new DataTransformationCommand(range, false, document, "Sheared", null, whole, "Shearing"));

            // A part far from the centre, computed as the preview does, from the source region the
            // inverse shear asks for.
            var part = new FreeDataShearing { ShearXY = 0.8, ShearYX = 0.8, Interpolation = InterpolationMode.NEAREST_NEIGHBOUR };
            var command = new DataTransformationCommand(range, false, document, "ShearedPart", null, part, "Shearing");
            var subset = new DataTransformationResultSubset
            {
                Bounds = new Rectangle(-40, -40, 10, 10),
                Planes = new calnera.browser.filter.Range(0, 0),
                Channels = new calnera.browser.filter.Range(0, 0),
                Frames = new calnera.browser.filter.Range(0, 0)
            };
            subset.MaximumResolution = 1000;
            part.setTransformationSubSet(subset);
            RunAndWait(command);

            ushort[] values = ReadAll(document.ImageContainer.GetImage("ShearedPart"), out Rectangle bounds);
            Assert.Equal(new Rectangle(-40, -40, 10, 10), bounds);
            ScopeBasePtr sheared = document.ImageContainer.GetImage("Sheared").TryGetScope();
            var expected = new ushort[100];
            Assert.True(sheared.ReadChannelData(sheared.GetPlaneRectangle(0, 0), bounds, expected, 0, 0, 0));
            Assert.DoesNotContain((ushort)0, expected);
            Assert.Equal(expected, values);
        }

        [Fact]
        public void ShearingPanel_ShowsTheSizeOfTheShearedImageSet_WhenTheSharedPropertiesChange()
        {
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile }, AppDomain.CurrentDomain.BaseDirectory);
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt16, 1, 1, new Rectangle(0, 0, 2, 2));
            Document document = Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));
            document.TryGetImageStack().DefaultScope.SetPixelSize(1, 1, 1);
            var range = new DataTransformationRange(document, document.ImageContainer.DefaultImage);
            var descriptor = new FreeDataShearingDescriptor();
            var properties = new calnera.data.transformation.control.interaction.DataTransformationConfigurationProperties();
            properties.setProperties(range, descriptor.createProperties(range, null, null, null));

            using (var panel = (FreeDataShearingUI)descriptor.createConfigurationControl(properties))
            {
                var size = (calnera.shareui.controls.UnitTextBox)panel.Controls.Find("m_sizeUnitTextBox", true).Single();
                // 2x2 pixels of 2 bytes.
                Assert.Equal(8.0, size.UnitValue.NumericBaseValue);

                // A new shear on the shared properties, handed over again as the transformation does.
                properties.setValue(FreeDataShearingDescriptor.XBYY, 1.0);
                properties.setProperties(range, properties.Properties);

                // The sheared image set is 4x2 pixels.
                Assert.Equal(16.0, size.UnitValue.NumericBaseValue);
            }
        }
    }
}
