using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using calnera;
using calnera.analysis;
using calnera.analysis.core;
using calnera.analysis.ui.dialogs;
using calnera.analysisui.actions;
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
    /// Analysis/Batch Analysis... on an open image: the action reaches its WinForms dialog (the
    /// WPF prompt of an open analysis panel stays out of its way), which is cancelled here; the
    /// batch run itself is the progress dialog's (AnalysisUIPluginTests).
    /// </summary>
    [Collection("Host")]
    public class BatchAnalysisActionTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "batchaction-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "batchaction-tests-" + Guid.NewGuid() + ".xml");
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
        public void BatchAnalysisActionOpensItsDialog()
        {
            AnalysisCore.Reset();
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile, DisabledPlugins = new[] { "AnalysisUI.Tests" } },
                AppDomain.CurrentDomain.BaseDirectory);
            Document created = Browser.DocumentHandler.createDocument(m_file, new StackDescription(new ScopeDescription("scope1", 1, PixelType.UInt8, 1, 1, new Rectangle(0, 0, 32, 32))));
            created.Save();
            Assert.True(Browser.DocumentHandler.closeDocument(created));
            Assert.True(BrowserUI.ActionManager.runAction(OpenFileAction.ID, null, m_file));
            ViewerContext context = BrowserUI.ViewerManager.getActiveViewerContext();

            string shown = null;
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                BatchAnalysisDialog dialog = Application.OpenForms.OfType<BatchAnalysisDialog>().FirstOrDefault();
                if (dialog == null || !dialog.Visible || !dialog.Enabled)
                    return;
                timer.Stop();
                shown = dialog.Text;
                dialog.DialogResult = DialogResult.Cancel;
            };
            timer.Start();
            Assert.True(BrowserUI.ActionManager.runAction(AnalysisActions.BatchAnalysis, context, null));
            timer.Dispose();
            Assert.Equal("Batch Analysis", shown);
            Assert.Empty(Application.OpenForms.OfType<BatchProgressDialog>());
        }
    }
}
