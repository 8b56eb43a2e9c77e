using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using calnera;
using calnera.analysis;
using calnera.analysis.core;
using calnera.analysis.imagefilter.ui.background;
using calnera.browser;
using calnera.ImageAbstraction;
using calnera.vision.launcher;
using calneraPro;
using Xunit;
using Document = calnera.browser.Document;
using Timer = System.Windows.Forms.Timer;

namespace AnalysisUI.Tests
{
    /// <summary>
    /// Data/Transform/Background Correction... on an open image: the dialog's preview is computed
    /// (corrected and background pictures), which enables Run, and Run makes the corrected image
    /// set in the document.
    /// </summary>
    [Collection("Host")]
    public class BackgroundCorrectionDialogTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "bgdialog-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "bgdialog-tests-" + Guid.NewGuid() + ".xml");
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();

        public void Dispose()
        {
            foreach (Viewer viewer in BrowserUI.ViewerManager.getViewers())
                BrowserUI.ViewerManager.closeViewer(viewer);
            foreach (Document document in Browser.DocumentHandler.getOpenDocuments().Cast<Document>().ToArray())
                Browser.DocumentHandler.closeDocument(document);
            m_launcher.Shutdown();
            AnalysisCore.Reset();
            foreach (var file in new[] { m_file, Path.ChangeExtension(m_file, ".objects"), m_preferencesFile })
                File.Delete(file);
        }

        [Fact]
        public void PreviewIsComputedAndRunMakesTheCorrectedImageSet()
        {
            AnalysisCore.Reset();
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile, DisabledPlugins = new[] { "AnalysisUI.Tests" } }, AppDomain.CurrentDomain.BaseDirectory);
            var bounds = new Rectangle(0, 0, 32, 32);
            Document created = Browser.DocumentHandler.createDocument(m_file, new StackDescription(new ScopeDescription("scope1", 1, PixelType.UInt8, 1, 1, bounds)));
            var pixels = new byte[32 * 32];
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = (byte)(i % 32 + (i % 32 > 10 && i % 32 < 20 && i / 32 > 10 && i / 32 < 20 ? 150 : 20));
            Assert.True(created.TryGetImageStack().DefaultScope.WriteChannelData(pixels, bounds, 0, 0, 0));
            created.Save();
            Assert.True(Browser.DocumentHandler.closeDocument(created));
            Assert.True(BrowserUI.ActionManager.runAction(OpenFileAction.ID, null, m_file));
            ViewerContext context = BrowserUI.ViewerManager.getActiveViewerContext();
            Document document = context.getDocument();

            Image corrected = null, background = null;
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                BackgroundSubtractionDialog dialog = Application.OpenForms.OfType<BackgroundSubtractionDialog>().FirstOrDefault();
                Button run = dialog == null ? null : Find<Button>(dialog, b => b.Text == "Run");
                if (run == null || !run.Enabled)
                    return;
                timer.Stop();
                corrected = Find<PictureBox>(dialog, p => p.Name == "m_correctedImage").Image;
                background = Find<PictureBox>(dialog, p => p.Name == "m_backgroundImage").Image;
                run.PerformClick();
            };
            timer.Start();
            Assert.True(BrowserUI.ActionManager.runAction("AnalysisImageFilterUI.ShowBackgroundCorrection", context, null));
            timer.Dispose();
            Assert.NotNull(corrected);
            Assert.NotNull(background);

            WaitForJobs();
            Assert.Equal(2, document.TryGetImageStack().ScopeCount);
        }

        [Fact]
        public void ChannelListShowsTheCustomThresholdOfACorrectedChannel()
        {
            AnalysisCore.Reset();
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile, DisabledPlugins = new[] { "AnalysisUI.Tests" } }, AppDomain.CurrentDomain.BaseDirectory);
            Document document = Browser.DocumentHandler.createDocument(m_file, new StackDescription(new ScopeDescription("scope1", 1, PixelType.UInt8, 1, 1, new Rectangle(0, 0, 8, 8))));
            var model = new BackgroundSubtractionModel(document, document.ImageContainer.DefaultImage, new uint[] { 0 });
            model.MethodSettings.CorrectionMethod = calnera.analysis.binaryImageToImage.operations.ImageCorrectionMethod.Manual;
            model.Channels[0].CustomValue = 40;
            var list = new ListView();
            list.Columns.AddRange(new[] { new ColumnHeader(), new ColumnHeader(), new ColumnHeader() });

            new ChannelSettingsAdapter(model, list, new ChannelSettingsControl());

            Assert.Equal("Custom Threshold", list.Columns[2].Text);
            Assert.Equal("40", list.Items[0].SubItems[2].Text);
        }

        // Jobs the dialog started (previews, the correction) hand their storages back on the UI
        // thread: they end before the document closes.
        private static void WaitForJobs()
        {
            var watch = Stopwatch.StartNew();
            while (Browser.JobManager.getAllJobs().Any() && watch.ElapsedMilliseconds < 60000)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            Application.DoEvents();
        }

        private static T Find<T>(Control parent, Func<T, bool> match) where T : Control
        {
            foreach (Control child in parent.Controls)
            {
                if (child is T found && match(found))
                    return found;
                T inner = Find(child, match);
                if (inner != null)
                    return inner;
            }
            return null;
        }
    }
}
