using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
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
    /// <summary>
    /// The program serves the remote API through its own plug-in: once the main window is shown the
    /// server listens on localhost:17288, and a client pings it, reads the version, opens a document
    /// and sets the plane of its 2D viewer.
    /// </summary>
    [Collection("Browser statics")]
    public class GrpcPluginTests
    {
        [Fact]
        public void Program_serves_the_remote_api_once_its_main_window_is_shown()
        {
            string file = Path.Combine(Path.GetTempPath(), "remote-" + Guid.NewGuid().ToString("N") + ".sis");
            string preferences = Path.Combine(Path.GetTempPath(), "remote-tests-" + Guid.NewGuid() + ".xml");
            var launcher = new CalneraLauncher();
            launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = preferences, DisabledPlugins = new[] { "Remote.Tests" } },
                AppDomain.CurrentDomain.BaseDirectory);
            Document created = Browser.DocumentHandler.createDocument(file,
                new StackDescription(new ScopeDescription("scope1", 1, PixelType.UInt8, 1, 3, new Rectangle(0, 0, 8, 8))));
            created.Save();
            Assert.True(Browser.DocumentHandler.closeDocument(created));

            Form window = null;
            var shown = new ManualResetEventSlim();
            var ui = new Thread(() =>
            {
                window = new Form();
                BrowserUI.SetMainWindow(window);
                window.Shown += (sender, args) => shown.Set();
                Application.Run(window);
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            Assert.True(shown.Wait(10000));
            var channel = new Channel("localhost", 17288, ChannelCredentials.Insecure);
            try
            {
                new ApplicationService.ApplicationServiceClient(channel).Ping(new Empty(), deadline: DateTime.UtcNow.AddSeconds(10));
                Assert.Equal("4.6.0", new ApplicationService.ApplicationServiceClient(channel).GetAppVersion(new Empty()).Version);

                // The document opens on the UI thread after the call returns; the viewer call waits for its viewer.
                new DocumentService.DocumentServiceClient(channel).OpenDocument(new DocumentReference { FilePath = file });
                new Viewer2dService.Viewer2dServiceClient(channel).SetPlane(new SetPlaneRequest { Plane = 2, TargetDocument = new DocumentReference { FilePath = file } });
                Assert.Equal(1u, BrowserUI.RunUI(() => BrowserUI.ViewerManager.getViewers().Single().getViewerContext().getStackViewModel().getPlane()));
                Assert.Equal(3, new DocumentService.DocumentServiceClient(channel).GetAllOpenDocuments(new Empty()).Documents.Single().Scopes.Single().Planes);
            }
            finally
            {
                channel.ShutdownAsync().Wait();
                BrowserUI.RunUI(() =>
                {
                    foreach (Viewer viewer in BrowserUI.ViewerManager.getViewers())
                        BrowserUI.ViewerManager.closeViewer(viewer);
                    foreach (Document document in Browser.DocumentHandler.getOpenDocuments())
                        Browser.DocumentHandler.closeDocument(document);
                    window.Close();
                });
                ui.Join(5000);
                launcher.Shutdown();
                File.Delete(file);
                File.Delete(preferences);
            }
        }
    }
}
