using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using calnera;
using calnera.browser;
using calnera.ImageAbstraction;
using calnera.vision.launcher;
using calneraPro;
using Xunit;
using Document = calnera.browser.Document;

namespace Image.Tests
{
    /// <summary>The host's 2D stack viewer, in which File/Open shows a document.</summary>
    [Collection("Host")]
    public class StackViewerTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "stackviewer-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "stackviewer-tests-" + Guid.NewGuid() + ".xml");
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();
        private readonly Form m_form = new Form { ClientSize = new Size(100, 100) };

        public void Dispose()
        {
            m_form.Dispose();
            foreach (Viewer viewer in BrowserUI.ViewerManager.getViewers())
                BrowserUI.ViewerManager.closeViewer(viewer);
            foreach (Document document in Browser.DocumentHandler.getOpenDocuments())
                Browser.DocumentHandler.closeDocument(document);
            m_launcher.Shutdown();
            File.Delete(m_file);
            File.Delete(m_preferencesFile);
        }

        private static void SetColor(IImage5D image, int channel, Color color)
        {
            var settings = new ChannelSettings { Gradient = new ColorGradient { ControlPoints = new[] { new GradientPoint(Color.Black, 0), new GradientPoint(color, 1) } } };
            settings.SetRange(0, 200);
            image.SetChannelSettings(channel, settings);
        }

        private static Color[] Pixels(Control canvas, params Point[] points)
        {
            using (var shot = new Bitmap(canvas.Width, canvas.Height))
            {
                canvas.DrawToBitmap(shot, new Rectangle(Point.Empty, canvas.Size));
                return points.Select(p => Color.FromArgb(shot.GetPixel(p.X, p.Y).ToArgb())).ToArray();
            }
        }

        [Fact]
        public void OpenedStackShowsItsPlaneInTheChannelColoursAndRange_AndThePlaneSliderStepsToTheNextPlane()
        {
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile }, AppDomain.CurrentDomain.BaseDirectory);
            // 8 x 4, two channels, two planes: on plane 0 channel 0 is at half its range on the left
            // half, channel 1 at the top of its range on the right half; plane 1 is dark.
            Document created = Browser.DocumentHandler.createDocument(m_file,
                new StackDescription(new ScopeDescription("two", 2, PixelType.UInt8, 1, 2, new Rectangle(0, 0, 8, 4))));
            IImage5D image = created.ImageContainer.DefaultImage;
            SetColor(image, 0, Color.Red);
            SetColor(image, 1, Color.Lime);
            byte[] left = new byte[32], right = new byte[32];
            for (int i = 0; i < 32; i++)
            {
                left[i] = (byte)(i % 8 < 4 ? 100 : 0);
                right[i] = (byte)(i % 8 < 4 ? 0 : 250);
            }
            IPixelWriter2D writer = image.GetWriter2D();
            Assert.True(writer.WriteArray(new Rectangle(0, 0, 8, 4), left, 0, 0, 0, 0));
            Assert.True(writer.WriteArray(new Rectangle(0, 0, 8, 4), right, 0, 0, 0, 1));
            created.Save();
            Browser.DocumentHandler.closeDocument(created);

            Assert.True(BrowserUI.ActionManager.runAction(OpenFileAction.ID, null, m_file));
            ViewerContext viewerContext = BrowserUI.ViewerManager.getActiveViewerContext();
            var viewer = (StackViewerControl)BrowserUI.ViewerManager.getActiveViewer().getViewerControl();
            viewer.Dock = DockStyle.Fill;
            m_form.Controls.Add(viewer);
            m_form.Show();
            Application.DoEvents();
            Control canvas = viewer.getMouseControl();
            Assert.Equal(new Rectangle(Point.Empty, canvas.ClientSize), viewerContext.getViewerBounds());

            // Half the range of red, the top of green (250 is past 200), and beside the stack no image.
            Color[] plane0 = Pixels(canvas, new Point(1, 1), new Point(6, 2), new Point(20, 20));
            Assert.InRange(plane0[0].R, 126, 129);
            Assert.Equal(0, plane0[0].G + plane0[0].B);
            Assert.Equal(Color.Lime.ToArgb(), plane0[1].ToArgb());
            Assert.Equal(SystemColors.AppWorkspace.ToArgb(), plane0[2].ToArgb());

            TrackBar planes = viewer.Controls.Cast<Control>().SelectMany(c => c.Controls.OfType<TrackBar>()).First(t => t.Parent.Visible);
            Assert.Equal(1, planes.Maximum);
            planes.Value = 1;
            Assert.Equal(1u, viewerContext.getStackViewModel().getPlane());
            Assert.Equal(Color.Black.ToArgb(), Pixels(canvas, new Point(1, 1))[0].ToArgb());

            // The view follows the view model's zoom: at 4 the left 2 x 2 pixels of plane 0 fill 8 x 8.
            viewerContext.getStackViewModel().setPlane(0);
            viewerContext.getStackViewModel().setZoomFactor(4);
            Color[] zoomed = Pixels(canvas, new Point(7, 7), new Point(25, 2));
            Assert.Equal(plane0[0].ToArgb(), zoomed[0].ToArgb());
            Assert.Equal(Color.Lime.ToArgb(), zoomed[1].ToArgb());
        }
    
        [Fact]
        public void MainWindowToolBar_FollowsTheOpenedDocument_AndItsGalleryButtonSwitchesTheViewer()
        {
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile }, AppDomain.CurrentDomain.BaseDirectory);
            Document created = Browser.DocumentHandler.createDocument(m_file,
                new StackDescription(new ScopeDescription("planes", 1, PixelType.UInt8, 1, 3, new Rectangle(0, 0, 8, 8))));
            created.Save();
            Browser.DocumentHandler.closeDocument(created);
            using (var window = new BrowserWindow())
            {
                window.Show();
                ToolStripItem Entry(string text) => window.ToolBar.Items.Cast<ToolStripItem>().Single(i => i.Text == text);
                Assert.False(Entry("Filter Gallery...").Enabled);

                Assert.True(BrowserUI.ActionManager.runAction(OpenFileAction.ID, null, m_file));
                Assert.True(Entry("Filter Gallery...").Enabled);
                Assert.True(((ToolStripButton)Entry("2D")).Checked);

                Entry("Gallery").PerformClick();
                Assert.Equal("galleryviewplugin.viewer.gallery", BrowserUI.ViewerManager.getActiveViewerContext().getViewerFactoryId());
                Assert.True(((ToolStripButton)Entry("Gallery")).Checked);
                Assert.False(((ToolStripButton)Entry("2D")).Checked);
            }
        }
    }
}
