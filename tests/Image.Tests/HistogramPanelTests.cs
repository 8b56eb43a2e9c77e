using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using calnera;
using calnera.browser;
using calnera.ImageAbstraction;
using calnera.shareui.controls.histogram;
using calnera.vision.launcher;
using calneraPro;
using imagecore.interop;
using Xunit;
using Document = calnera.browser.Document;

namespace Image.Tests
{
    /// <summary>
    /// The histogram panel plug-in as the host loads it: its action is offered for 8 and 16 bit images only;
    /// the histogram's auto range.
    /// </summary>
    [Collection("Host")]
    public class HistogramPanelTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "histogram-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly string m_floatFile = Path.Combine(Path.GetTempPath(), "histogram-float-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "histogram-tests-" + Guid.NewGuid() + ".xml");
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();

        public void Dispose()
        {
            foreach (Viewer viewer in BrowserUI.ViewerManager.getViewers())
                BrowserUI.ViewerManager.closeViewer(viewer);
            foreach (Document document in Browser.DocumentHandler.getOpenDocuments())
                Browser.DocumentHandler.closeDocument(document);
            m_launcher.Shutdown();
            foreach (string file in new[] { m_file, m_floatFile })
            {
                File.Delete(file);
                File.Delete(Path.ChangeExtension(file, ".objects"));
            }
            File.Delete(m_preferencesFile);
        }

        private ViewerContext Open(string file, PixelType pixelType)
        {
            var scope = new ScopeDescription("scope1", 1, pixelType, 1, 1, new Rectangle(0, 0, 4, 4));
            Document created = Browser.DocumentHandler.createDocument(file, new StackDescription(scope));
            created.Save();
            Assert.True(Browser.DocumentHandler.closeDocument(created));
            Assert.True(BrowserUI.ActionManager.runAction(OpenFileAction.ID, null, file));
            return BrowserUI.ViewerManager.getActiveViewerContext();
        }

        [Fact]
        public void ShowHistogramPanel_IsOfferedFor16BitButNotForFloatImages()
        {
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile, DisabledPlugins = new[] { "Image.Tests" } },
                AppDomain.CurrentDomain.BaseDirectory);
            UIContributionInfo action = BrowserUI.ActionManager.getAction("analysismodule.showHistogramPalette");
            Assert.Equal("Show Histogram Panel", action.label);

            ViewerContext uint16 = Open(m_file, PixelType.UInt16);
            Assert.True(BrowserUI.ActionManager.isEnabled(action, uint16));

            ViewerContext float32 = Open(m_floatFile, PixelType.Float32);
            Assert.False(BrowserUI.ActionManager.isEnabled(action, float32));
        }

        [Fact]
        public void AutoColorRange_SetsTheImagesRangeAndTellsTheDocument()
        {
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile, DisabledPlugins = new[] { "Image.Tests" } },
                AppDomain.CurrentDomain.BaseDirectory);
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt8, 1, 1, new Rectangle(0, 0, 10, 10));
            Document document = Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));
            Assert.True(document.TryGetImageStack().DefaultScope.WriteChannelData(Enumerable.Range(100, 100).Select(v => (byte)v).ToArray(), new Rectangle(0, 0, 10, 10), 0, 0, 0));
            IImage5D image = document.ImageContainer.DefaultImage;
            var changed = new ManualResetEventSlim();
            document.ColorSettingsChanged += (s, e) => changed.Set();

            new AutoColorRange(document, image, new Roi(image, 0, 0), new[] { 0 }).Run();

            Assert.True(changed.Wait(10000));
            ChannelSettings settings = image.GetChannelSettings(0);
            Assert.Equal(new[] { 100.0, 199.0 }, new[] { settings.RangeMin, settings.RangeMax });
        }
    }
}
