using System;
using System.Drawing;
using System.IO;
using System.Linq;
using calnera;
using calnera.analysis;
using calnera.analysis.ui;
using calnera.browser;
using calnera.ImageAbstraction;
using calneraPro;
using Xunit;

namespace MachineLearning.Tests
{
    // The classifier analysis UI plug-in (063) as the program loads it (beside 071's training panel action): its action that opens a
    // training in a pipeline, and the settings control it registers for the object classification
    // operation.
    [Collection("Browser")]
    public class ObjectClassifierUITests : IDisposable
    {
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "mlocui-" + Guid.NewGuid().ToString("N") + ".xml");
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "mlocui-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();

        public void Dispose()
        {
            foreach (var d in Browser.DocumentHandler.getOpenDocuments())
                Browser.DocumentHandler.closeDocument(d);
            m_launcher.Shutdown();
            AnalysisCore.Reset();
            File.Delete(m_preferencesFile);
            foreach (var part in new[] { m_file, Path.ChangeExtension(m_file, ".objects"), Path.ChangeExtension(m_file, ".cache") })
                File.Delete(part);
        }

        [Fact]
        public void OpenTrainingInPipelineNeedsADocumentAndTheOperationGetsTheClassifierControl()
        {
            AnalysisCore.Reset();
            m_launcher.StartHost(new calnera.vision.launcher.StartupEventArgs { CanStart = true, Settings = m_preferencesFile, DisabledPlugins = new[] { "MachineLearning.Tests" } },
                AppDomain.CurrentDomain.BaseDirectory);

            UIContributionInfo open = BrowserUI.ActionManager.getAction("analysisImageFilterUi.OpenTrainingInPipeline");
            Assert.NotNull(open);
            Assert.False(BrowserUI.ActionManager.isEnabled(open, null));
            // The object classification plug-in (071) offers its training panel only where objects can be written.
            UIContributionInfo panel = BrowserUI.ActionManager.getAction("ml.oc.actions.ShowTrainingPanel");
            Assert.NotNull(panel);
            Assert.False(BrowserUI.ActionManager.isEnabled(panel, null));

            var scope = new ScopeDescription("scope1", 1, PixelType.UInt8, 1, 1, new Rectangle(0, 0, 32, 32));
            Document document = Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));
            document.Save();
            Assert.True(Browser.DocumentHandler.closeDocument(document));
            Assert.True(BrowserUI.ActionManager.runAction(OpenFileAction.ID, null, m_file));
            Assert.True(BrowserUI.ActionManager.isEnabled(open, BrowserUI.ViewerManager.getActiveViewerContext()));

            // The plug-in's analysis UI extension edits the object classification operation with
            // its control; the pixel classifier operation is not claimed by that descriptor.
            var registry = new RecordingRegistry();
            ((IAnalysisUIExtension)new calnera.analysis.ui.classifier.Plugin()).RegisterAnalysisUIExtension(registry);
            var classification = Assert.Single(registry.Settings.OfType<OperationSettingsDescriptor>(), d => d.SupportsOperation("calnera.analysis.volume.ObjectClassification"));
            Assert.False(classification.SupportsOperation("calnera.analysis.segmentation.Scikit"));
        }

        // Collects what an extension registers (the host's registry builds WPF editors, which Mono lacks).
        private class RecordingRegistry : AnalysisUIRegistry
        {
            public readonly System.Collections.Generic.List<IOperationSettingsDescriptor> Settings = new System.Collections.Generic.List<IOperationSettingsDescriptor>();
            public override void registerOperationSettings(IOperationSettingsDescriptor descriptor) { Settings.Add(descriptor); }
            public override void RegisterOperationEditorFactory(IOperationEditorFactory factory) { }
            public override IOperationSettingsDescriptor FindOperationSettings(calnera.analysis.core.OperationAdapter operationAdapter) { return null; }
            public override System.Collections.Generic.ICollection<IOperationSettingsDescriptor> OperationSettings { get { return Settings; } }
            public override System.Collections.Generic.ICollection<IOperationEditorFactory> OperationEditorFactories { get { return new IOperationEditorFactory[0]; } }
        }
    }
}
