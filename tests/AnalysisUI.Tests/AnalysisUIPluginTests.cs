using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using calnera;
using calnera.analysis;
using calnera.analysis.core;
using calnera.analysis.impl;
using calnera.analysis.segmentation.operations;
using calnera.analysis.ui.dialogs;
using calnera.analysisui.actions;
using calnera.analysisui;
using calnera.analysisui.documents;
using calnera.analysisui.multiRunPanel;
using calnera.browser;
using calnera.browser.menus;
using calnera.ImageAbstraction;
using calnera.vision.launcher;
using calneraPro;
using Xunit;
using Document = calnera.browser.Document;

namespace AnalysisUI.Tests
{
    /// <summary>
    /// The analysis UI plug-in (088) as the program loads it: its actions in the Analysis menu and
    /// its analysis panel, the batch analysis its progress dialog runs over two image files, and the
    /// multi-run over the images (wells) of one document.
    /// </summary>
    [Collection("Host")]
    public class AnalysisUIPluginTests : IDisposable
    {
        private readonly List<string> m_files = new List<string>();
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "anaui-tests-" + Guid.NewGuid() + ".xml");
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();

        public void Dispose()
        {
            foreach (Viewer viewer in BrowserUI.ViewerManager.getViewers())
                BrowserUI.ViewerManager.closeViewer(viewer);
            foreach (Document document in Browser.DocumentHandler.getOpenDocuments())
                Browser.DocumentHandler.closeDocument(document);
            m_launcher.Shutdown();
            AnalysisCore.Reset();
            foreach (string file in m_files)
                foreach (string part in new[] { file, Path.ChangeExtension(file, ".objects"), Path.ChangeExtension(file, ".cache") })
                    File.Delete(part);
            File.Delete(m_preferencesFile);
        }

        private void StartHost(params string[] enabled)
        {
            AnalysisCore.Reset();
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile, EnabledPlugins = enabled.Length == 0 ? null : enabled, DisabledPlugins = new[] { "AnalysisUI.Tests" } },
                AppDomain.CurrentDomain.BaseDirectory);
        }

        // A one-channel 8-bit image with two bright squares on a dark ground, saved and closed.
        private string CreateImageFile()
        {
            var file = Path.Combine(Path.GetTempPath(), "anaui-" + Guid.NewGuid().ToString("N") + ".sis");
            m_files.Add(file);
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt8, 1, 1, new Rectangle(0, 0, 32, 32));
            Document document = Browser.DocumentHandler.createDocument(file, new StackDescription(scope));
            DrawTwoSquares(document.TryGetImageStack().DefaultScope);
            document.Save();
            Assert.True(Browser.DocumentHandler.closeDocument(document));
            return file;
        }

        [Fact]
        public void AnalysisMenuOffersThePanelForADocumentAndNoAggregationWindowWithoutLicence()
        {
            StartHost();
            UIContributionInfo show = BrowserUI.ActionManager.getAction(AnalysisActions.ShowAnalysis);
            Assert.Equal("Analysis", show.label);
            Assert.NotNull(BrowserUI.ActionManager.getAction(AnalysisActions.BatchAnalysis));
            // The aggregation window is registered only with the batch analysis licence, which the
            // licence stand-in refuses.
            Assert.Null(BrowserUI.ActionManager.getAction(AnalysisActions.ShowAggregationWindow));

            Assert.False(BrowserUI.ActionManager.isEnabled(show, null));
            Assert.True(BrowserUI.ActionManager.runAction(OpenFileAction.ID, null, CreateImageFile()));
            ViewerContext context = BrowserUI.ViewerManager.getActiveViewerContext();
            Assert.True(BrowserUI.ActionManager.isEnabled(show, context));

            // The main window's Analysis menu starts with the plug-ins' entries.
            var analysis = (MenuToolbarManager)BrowserUI.Menus.GetMenuToolbarManager(BrowserUI.MainMenuId).GetGroup("Analysis");
            using (var menu = new ToolStripMenuItem("Analysis"))
            {
                analysis.FillMenubar(new MainMenu(context), menu.DropDownItems);
                var labels = menu.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text).ToList();
                Assert.Contains("Analysis", labels);
                Assert.Contains("Batch Analysis...", labels);
                Assert.True(menu.DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == "Analysis").Enabled);
            }

            // The action shows the view panel the plug-in registered under its id (a panel of its
            // own viewer context); building the panel itself needs WPF, which Mono lacks.
            var descriptor = Assert.IsType<AnalysisViewPanelDescriptor>(BrowserUI.ViewPanelRegistry.getPanel(AnalysisViewPanelDescriptor.VIEWPANEL_ID));
            Assert.True(descriptor.WithUniqueContext);
            Assert.True(AnalysisActions.CanOpenAnalysisPanelInViewer(context, false));
        }

        [Fact]
        public void BatchProgressDialogRunsThePipelineOnEachFileAndStoresItsObjects()
        {
            StartHost("calnera.objectstore.integration", "calnera.analysis.integration", "calnera.analysisui");
            string[] files = { CreateImageFile(), CreateImageFile() };

            Document first = Browser.DocumentHandler.getDocumentForFile(files[0], false);
            string pipelineXml = ThresholdPipelineXml(first);
            string scopeId = first.ImageContainer.DefaultImage.Id;
            Assert.True(Browser.DocumentHandler.closeDocument(first));

            var batch = new BatchAnalysisSettings
            {
                PipelineXml = pipelineXml,
                Items = files.Select(f => new BatchAnalysisItem(f, scopeId, "scope1")).ToArray(),
            };
            using (var dialog = new BatchProgressDialog { Settings = batch })
            {
                dialog.Show();
                // The dialog runs one job per file, then the summary; its Close button is enabled at the end.
                Button close = AllControls(dialog).OfType<Button>().Single(b => b.DialogResult == DialogResult.OK);
                DateTime end = DateTime.Now.AddSeconds(60);
                while (!close.Enabled && DateTime.Now < end)
                {
                    Application.DoEvents();
                    Thread.Sleep(20);
                }
                Assert.True(close.Enabled, "the batch did not finish");
                ListView list = AllControls(dialog).OfType<ListView>().Single();
                Assert.All(list.Items.Cast<ListViewItem>(), item => Assert.Equal(calnera.browser.jobs.JobResult.OK.ToString(), item.SubItems[4].Text));
                dialog.Close();
            }

            foreach (string file in files)
            {
                Document analysed = Browser.DocumentHandler.getDocumentForFile(file, true);
                using (var commands = analysed.GetObjectStoreFactory(false).CreateCommands())
                    Assert.Equal(2, commands.GetObjects().Count());
                Browser.DocumentHandler.closeDocument(analysed);
            }
        }

        // The pipeline as the analysis panel builds it: the input of the document's image, the
        // threshold segmenter on its channel, the store of its objects.
        private static string ThresholdPipelineXml(Document document)
        {
            var errors = new NullErrorHandler();
            var pipeline = new Pipeline(errors);
            var input = new OperationAdapter(AnalysisCore.AnalysisExtensionRegistry.GetOperationDescriptor("calnera.analysis.selection"));
            pipeline.Add(input);
            var selection = (SelectionOperation)input.Operation;
            var settings = SelectionOperationSettings.CreateDefault();
            settings.FilePath = document.FilePath;
            settings.ImageSetId = document.ImageContainer.DefaultImage.Id;
            settings.Channels = new[] { 0 };
            settings.UpdateFromScope(document.ImageContainer.DefaultImage);
            selection.Settings = settings;
            Assert.False(input.Configure().IsError);
            var segmenterAdapter = new OperationAdapter(AnalysisCore.AnalysisExtensionRegistry.GetOperationDescriptor("calnera.analysis.segmentation.IntensityThreshold"));
            pipeline.Add(segmenterAdapter);
            var segmenter = (IntensityThresholdSegmentationOperation)segmenterAdapter.Operation;
            segmenter.Channel = selection.OutputChannels[0];
            segmenter.ThresholdValue = 100;
            Assert.False(segmenterAdapter.Configure().IsError);
            var storeAdapter = new OperationAdapter(AnalysisCore.AnalysisExtensionRegistry.GetOperationDescriptor("calnera.analysis.store.StoreObjects"));
            pipeline.Add(storeAdapter);
            ((calnera.analysisoperations.store.StoreObjectOperation)storeAdapter.Operation).Inputs =
                segmenter.OutputPorts.Where(p => p.ObjectTags != null).SelectMany(p => p.ObjectTags).Select(tag => new InputId(tag.Id)).ToArray();
            var xml = new XmlDocument();
            new PipelineXml().Save(pipeline, xml, errors);
            return xml.OuterXml;
        }

        // Two bright squares on a dark ground in the first channel of the image.
        private static void DrawTwoSquares(ScopeBasePtr image)
        {
            var pixels = new byte[32 * 32];
            foreach (var square in new[] { new Rectangle(4, 4, 6, 6), new Rectangle(18, 16, 8, 7) })
                for (int y = square.Top; y < square.Bottom; y++)
                    for (int x = square.Left; x < square.Right; x++)
                        pixels[y * 32 + x] = 200;
            Assert.True(image.WriteChannelData(pixels, new Rectangle(0, 0, 32, 32), 0, 0, 0));
        }

        [Fact]
        public void MultiRunRunsThePipelineOnEveryImageOfTheDocument()
        {
            StartHost("calnera.objectstore.integration", "calnera.analysis.integration", "calnera.analysisui");
            var file = Path.Combine(Path.GetTempPath(), "anaui-wells-" + Guid.NewGuid().ToString("N") + ".sis");
            m_files.Add(file);
            var stack = new StackDescription(new ScopeDescription("A1", 1, PixelType.UInt8, 1, 1, new Rectangle(0, 0, 32, 32)));
            stack.Scopes.Add(new ScopeDescription("A2", 1, PixelType.UInt8, 1, 1, new Rectangle(0, 0, 32, 32)));
            Document document = Browser.DocumentHandler.createDocument(file, stack);
            IImage5D[] images = Enumerable.Range(0, document.ImageContainer.ImageCount).Select(document.ImageContainer.GetImageAt).ToArray();
            Assert.Equal(2, images.Length);
            foreach (IImage5D image in images)
                DrawTwoSquares(document.TryGetImageStack().GetScope(image.Id));
            document.Save();
            PipelineDescriptor pipeline = DocumentPipelines.GetInstance(document).AddNewPipeline("cells", ThresholdPipelineXml(document), false);

            var runner = new MultiRunRunner();
            var results = new List<calnera.browser.jobs.JobResult>();
            using var finished = new ManualResetEventSlim();
            runner.PipelineRunFinished += (s, e) => results.Add(e.JobResult);
            runner.MultiRunFinished += (s, e) => finished.Set();
            runner.StartMultiRun(images.Select(i => new MultiRunnerItem(i.Id, i.Name, "multi-run")), document, pipeline);

            Assert.True(finished.Wait(TimeSpan.FromSeconds(60)), "the multi-run did not finish");
            Assert.Equal(2, results.Count);
            Assert.All(results, result => Assert.Equal(calnera.browser.jobs.JobResult.OK, result));
            Assert.Equal(RunnerState.Completed, runner.RunnerState);
            using (var commands = document.GetObjectStoreFactory(false).CreateCommands())
                Assert.Equal(4, commands.GetObjects().Count());
        }

        private sealed class MainMenu : IMenuToolBar
        {
            public MainMenu(ViewerContext viewerContext) { ViewerContext = viewerContext; }
            public string Id => BrowserUI.MainMenuId;
            public ViewerContext ViewerContext { get; }
            public calnera.browser.ui.IBrowserWindow Window => null;
            public object Selection => null;
            public MenuToolBarKind Kind => MenuToolBarKind.Menu;
            public Size IconSize => new Size(16, 16);
        }

        private static IEnumerable<Control> AllControls(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control inner in AllControls(child))
                    yield return inner;
            }
        }
    }
}
