using System;
using System.Diagnostics;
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
using Timer = System.Windows.Forms.Timer;

namespace AnalysisUI.Tests
{
    /// <summary>
    /// Data/Transform/Bleach Correction... on an open time series: the dialog's corrected preview
    /// is computed and shown.
    /// </summary>
    [Collection("Host")]
    public class BleachCorrectionPreviewTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "bleachdialog-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "bleachdialog-tests-" + Guid.NewGuid() + ".xml");
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();

        public void Dispose()
        {
            foreach (Viewer viewer in BrowserUI.ViewerManager.getViewers())
                BrowserUI.ViewerManager.closeViewer(viewer);
            foreach (Document document in Browser.DocumentHandler.getOpenDocuments().Cast<Document>().ToArray())
                Browser.DocumentHandler.closeDocument(document);
            m_launcher.Shutdown();
            foreach (var file in new[] { m_file, Path.ChangeExtension(m_file, ".objects"), m_preferencesFile })
                File.Delete(file);
        }

        [Fact]
        public void TheCorrectedPreviewIsShown()
        {
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile, DisabledPlugins = new[] { "AnalysisUI.Tests" } }, AppDomain.CurrentDomain.BaseDirectory);
            var bounds = new Rectangle(0, 0, 16, 16);
            Document created = Browser.DocumentHandler.createDocument(m_file, new StackDescription(new ScopeDescription("scope1", 1, PixelType.UInt8, 3, 1, bounds)));
            for (int t = 0; t < 3; t++)
                Assert.True(created.TryGetImageStack().DefaultScope.WriteChannelData(Enumerable.Repeat((byte)(200 >> t), 16 * 16).ToArray(), bounds, t, 0, 0));
            created.Save();
            Assert.True(Browser.DocumentHandler.closeDocument(created));
            Assert.True(BrowserUI.ActionManager.runAction(OpenFileAction.ID, null, m_file));
            ViewerContext context = BrowserUI.ViewerManager.getActiveViewerContext();

            Image corrected = null;
            var watch = Stopwatch.StartNew();
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Bleach Correction" && f.Visible);
                PictureBox picture = dialog?.Controls.Find("m_correctedImage", true).OfType<PictureBox>().FirstOrDefault();
                corrected = picture?.Image;
                if (dialog == null || (corrected == null && watch.ElapsedMilliseconds < 60000))
                    return;
                timer.Stop();
                dialog.DialogResult = DialogResult.Cancel;
            };
            timer.Start();
            Assert.True(BrowserUI.ActionManager.runAction("DataTransformationUI.ShowBleachCorrection", context, null));
            timer.Dispose();
            WaitForJobs();
            Assert.NotNull(corrected);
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
    }
}
