using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using calnera;
using calnera.browser;
using calnera.ImageAbstraction;
using calnera.vision.launcher;
using calnera.vision.remote.v1;
using calneraPro;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Xunit;
using Document = calnera.browser.Document;
using DocumentReference = calnera.vision.remote.v1.DocumentReference;
using PixelType = calnera.ImageAbstraction.PixelType;

namespace Remote.Tests
{
    /// <summary>Tests that set the program's static services (Browser, BrowserUI) run one at a time.</summary>
    [CollectionDefinition("Browser statics", DisableParallelization = true)]
    public class BrowserStaticsCollection
    {
    }

    /// <summary>
    /// A remote client drives the running program: the program is started, a three-plane image is
    /// opened through File/Open, and a gRPC client pings the application, reads its version and
    /// moves the 2D viewer of that document to another plane.
    /// </summary>
    [Collection("Browser statics")]
    public class GrpcViewerServiceTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "remote-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "remote-tests-" + Guid.NewGuid() + ".xml");
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();

        public void Dispose()
        {
            foreach (Viewer viewer in BrowserUI.ViewerManager.getViewers())
                BrowserUI.ViewerManager.closeViewer(viewer);
            foreach (Document document in Browser.DocumentHandler.getOpenDocuments())
                Browser.DocumentHandler.closeDocument(document);
            m_launcher.Shutdown();
            File.Delete(m_file);
            File.Delete(Path.ChangeExtension(m_file, ".objects"));
            File.Delete(m_preferencesFile);
        }

        // The program binds its own (internal) implementations; the test takes them from the assembly.
        private static T ProgramService<T>(string typeName) =>
            (T)Activator.CreateInstance(Assembly.Load("calnera.vision.remote").GetType(typeName), true);

        /// <summary>Starts the program and opens an 8x8 image of three planes through File/Open; returns its 2D view.</summary>
        private StackViewModel OpenThreePlaneImage()
        {
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile, DisabledPlugins = new[] { "Remote.Tests" } },
                AppDomain.CurrentDomain.BaseDirectory);
            Document created = Browser.DocumentHandler.createDocument(m_file,
                new StackDescription(new ScopeDescription("scope1", 1, PixelType.UInt8, 1, 3, new Rectangle(0, 0, 8, 8))));
            created.Save();
            Assert.True(Browser.DocumentHandler.closeDocument(created));
            Assert.True(BrowserUI.ActionManager.runAction(OpenFileAction.ID, null, m_file));
            return BrowserUI.ViewerManager.getActiveViewerContext().getStackViewModel();
        }

        /// <summary>Serves the program's application and 2D viewer services on loopback while the client calls them.</summary>
        private static void WithServer(Action<Channel> calls)
        {
            var server = new Server
            {
                Services =
                {
                    ApplicationService.BindService(ProgramService<ApplicationService.ApplicationServiceBase>("calnera.vision.remote.ApplicationServiceImpl")),
                    Viewer2dService.BindService(ProgramService<Viewer2dService.Viewer2dServiceBase>("calnera.vision.remote.v1.Viewer2dServiceImpl")),
                },
                Ports = { new ServerPort("localhost", ServerPort.PickUnused, ServerCredentials.Insecure) },
            };
            server.Start();
            var channel = new Channel("localhost", server.Ports.Single().BoundPort, ChannelCredentials.Insecure);
            try
            {
                calls(channel);
            }
            finally
            {
                channel.ShutdownAsync().Wait();
                server.ShutdownAsync().Wait();
            }
        }

        [Fact]
        public void Client_pings_reads_the_version_and_sets_the_plane_of_the_open_document()
        {
            StackViewModel view = OpenThreePlaneImage();
            Assert.Equal(0u, view.getPlane());

            WithServer(channel =>
            {
                new ApplicationService.ApplicationServiceClient(channel).Ping(new Empty());
                Assert.Equal("4.6.0", new ApplicationService.ApplicationServiceClient(channel).GetAppVersion(new Empty()).Version);

                // The API counts planes from 1, the viewer from 0.
                new Viewer2dService.Viewer2dServiceClient(channel).SetPlane(new SetPlaneRequest { Plane = 3, TargetDocument = new DocumentReference { FilePath = m_file } });
                Assert.Equal(2u, view.getPlane());
            });
        }

        [Fact]
        public void Channel_properties_scale_the_range_to_the_pixel_type_and_hide_the_channel()
        {
            StackViewModel view = OpenThreePlaneImage();
            Assert.Contains(0u, view.getVisibleChannels());

            WithServer(channel => new Viewer2dService.Viewer2dServiceClient(channel).SetChannelProperties(new SetChannelPropertiesRequest
            {
                TargetDocument = new DocumentReference { FilePath = m_file },
                Channels = { new ChannelDescription { Name = "c1", IsVisible = false, RangeMin = 0.25, RangeMax = 0.5, GammaLinear = true, GammaValue = 0.5, ChannelColorSingle = new Color3 { R = 1 } } },
            }));

            // Ranges come as fractions: a quarter to a half of 8 bits; one colour is a gradient from black.
            ChannelSettings settings = view.getDocument().ImageContainer.DefaultImage.GetChannelSettings(0);
            Assert.Equal(64, settings.RangeMin);
            Assert.Equal(128, settings.RangeMax);
            Assert.Equal(0.5f, settings.Gamma);
            Assert.False(settings.UseGradationCurve);
            Assert.Equal(new[] { Color.Black.ToArgb(), Color.FromArgb(255, 0, 0).ToArgb() }, settings.Gradient.ControlPoints.Select(p => p.Color.ToArgb()).ToArray());
            Assert.DoesNotContain(0u, view.getVisibleChannels());
        }
    }
}
