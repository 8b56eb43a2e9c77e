using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using calnera;
using calnera.analysis;
using calnera.analysis.core;
using calnera.analysis.impl;
using calnera.analysisui.commands;
using calnera.analysisui.documents;
using calnera.analysis.imagefilter.ui.background;
using calnera.analysis.objectmodification.operations;
using calnera.analysis.ui;
using calnera.analysis.ui.generic.objects;
using calnera.analysis.ui.wpf;
using calnera.browser;
using calnera.browser.runtime;
using calnera.ImageAbstraction;
using calnera.objectstore.regionmask;
using calnera.vision.launcher;
using calneraPro;
using Xunit;
using Document = calnera.browser.Document;
using Timer = System.Windows.Forms.Timer;

namespace AnalysisUI.Tests
{
    /// <summary>
    /// The image filter UI plug-in (139) as the started program loads it: its background correction
    /// action in the Data/Transform menu, run through its dialog on an open two-channel image, and
    /// one of its operation editors (object morphology) following the chosen method.
    /// </summary>
    [Collection("Host")]
    public class AnalysisImageFilterUIPluginTests : IDisposable
    {
        private const string BackgroundCorrectionAction = "AnalysisImageFilterUI.ShowBackgroundCorrection";

        private readonly string m_file = Path.Combine(Path.GetTempPath(), "imgfilterui-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "imgfilterui-tests-" + Guid.NewGuid() + ".xml");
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

        private void StartHost()
        {
            AnalysisCore.Reset();
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile, DisabledPlugins = new[] { "AnalysisUI.Tests" } }, AppDomain.CurrentDomain.BaseDirectory);
        }

        // A new document with one square image, and an experiment on it whose pipeline starts with
        // the document's image, as the analysis panel sets it up.
        private Experiment StartPipelineOn(PixelType pixelType, int size)
        {
            StartHost();
            Document document = Browser.DocumentHandler.createDocument(m_file, new StackDescription(new ScopeDescription("scope1", 1, pixelType, 1, 1, new Rectangle(0, 0, size, size))));
            var experiment = new Experiment(new PipelineDescriptor("test"), new NullErrorHandler()) { SourceDocument = document };
            Assert.True(calnera.analysisui.PipelineService.SetExperimentAdapter(document, new DocumentAnalysis(experiment)));
            AnalysisCommands.AddOperation(experiment, AnalysisCore.AnalysisExtensionRegistry.GetOperationDescriptor("calnera.analysis.selection"));
            var settings = SelectionOperationSettings.CreateDefault();
            settings.FilePath = document.FilePath;
            settings.ImageSetId = document.ImageContainer.DefaultImage.Id;
            settings.Channels = new[] { 0 };
            settings.UpdateFromScope(document.ImageContainer.DefaultImage);
            ((SelectionOperation)experiment.Pipeline.Items[0].Operation).Settings = settings;
            return experiment;
        }

        [Fact]
        public void TheProgramOffersThePluginsEditorsAndItsBackgroundCorrectionAction()
        {
            StartHost();

            // The analysis UI registry hands its extension point to the plug-in for registering the
            // operation editors. (The registration itself builds WPF editor descriptors, which Mono
            // cannot load: no PresentationFramework.)
            var providers = new List<IAnalysisUIExtension>();
            ExtensionHelper.InitExtensions<IAnalysisUIExtension>(AnalysisUIRegistry.ExtensionPointID, providers.Add);
            Assert.Single(providers, p => p is AnalysisImageFilterUIPlugin);

            UIContributionInfo action = BrowserUI.ActionManager.getAction(BackgroundCorrectionAction);
            Assert.Equal("Background Correction...", action.label);
            Assert.Equal("Data/Transform", action.menubarPath);
            // Without an open document there is nothing to correct.
            Assert.False(BrowserUI.ActionManager.isEnabled(action, null));
        }

        [Fact]
        public void BackgroundCorrectionDialogOpensOnTheOpenImage()
        {
            StartHost();
            var bounds = new Rectangle(0, 0, 16, 16);
            Document created = Browser.DocumentHandler.createDocument(m_file, new StackDescription(new ScopeDescription("scope1", 2, PixelType.UInt8, 1, 1, bounds)));
            var ch0 = new byte[16 * 16];
            var ch1 = new byte[16 * 16];
            for (int i = 0; i < ch0.Length; i++)
            {
                ch0[i] = (byte)(i % 16 < 8 ? 50 : 200);
                ch1[i] = (byte)(i % 7 * 30);
            }
            Assert.True(created.TryGetImageStack().DefaultScope.WriteChannelData(ch0, bounds, 0, 0, 0));
            Assert.True(created.TryGetImageStack().DefaultScope.WriteChannelData(ch1, bounds, 0, 0, 1));
            created.Save();
            Assert.True(Browser.DocumentHandler.closeDocument(created));
            Assert.True(BrowserUI.ActionManager.runAction(OpenFileAction.ID, null, m_file));
            ViewerContext context = BrowserUI.ViewerManager.getActiveViewerContext();
            Document document = context.getDocument();
            UIContributionInfo action = BrowserUI.ActionManager.getAction(BackgroundCorrectionAction);
            Assert.True(BrowserUI.ActionManager.isEnabled(action, context));

            // The dialog comes up on the open image with a row for each of its channels; the user
            // cancels. (BackgroundCorrectionDialogTests runs it.)
            int channels = -1;
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                BackgroundSubtractionDialog dialog = Application.OpenForms.OfType<BackgroundSubtractionDialog>().FirstOrDefault();
                if (dialog == null || !dialog.Visible)
                    return;
                timer.Stop();
                channels = dialog.Model.Channels.Count;
                Find<Button>(dialog, b => b.Text == "Cancel").PerformClick();
            };
            timer.Start();
            Assert.True(BrowserUI.ActionManager.runAction(BackgroundCorrectionAction, context, null));
            timer.Dispose();
            // The preview job it started hands its storages back on the UI thread.
            for (DateTime end = DateTime.Now.AddSeconds(60); Browser.JobManager.getAllJobs().Any() && DateTime.Now < end; )
                Application.DoEvents();
            Application.DoEvents();
            Assert.Equal(2, channels);
            Assert.Equal(1, document.TryGetImageStack().ScopeCount);
        }

        /// <summary>
        /// The document's analysis as the editors find it (in the program the analysis panel, which
        /// needs WPF): the experiment, no viewer yet.
        /// </summary>
        private sealed class DocumentAnalysis : IExperimentAdapter
        {
            public DocumentAnalysis(Experiment experiment) { Experiment = experiment; }
            public event EventHandler ExperimentChanged { add { } remove { } }
            public event EventHandler ExperimentViewerContextChanged { add { } remove { } }
            public Experiment Experiment { get; }
            public Document MainDocument => Experiment.SourceDocument;
            public ViewerContext ExperimentViewerContext => null;
            public IOperationViewPart GetViewPart(OperationAdapter operationAdapter) => null;
            public void SetActivePreviewControl(OperationAdapter operationAdapter) { }
            public void ShowVoxelOutput(OperationAdapter operationAdapter) { }
            public void NewPipeline() => throw new NotSupportedException();
            public System.Threading.Tasks.Task OpenPipelineAsync(PipelineDescriptor pipelineDescriptor, bool suppressWarnings) => throw new NotSupportedException();
            public void OpenPipeline(PipelineDescriptor pipelineDescriptor) => throw new NotSupportedException();
            public bool CloseExperiment() => true;
            public bool CloseExperiment(out PipelineDescriptor savedPipelineDescriptor) { savedPipelineDescriptor = null; return true; }
            public bool CloseAnalysisUI(AnalysisCloseReason closeReason) => true;
            public bool CloseAnalysisUI(AnalysisCloseReason closeReason, out PipelineDescriptor savedPipelineDescriptor) { savedPipelineDescriptor = null; return true; }
            public void DisablePreview() { }
            public void SetCollapsed(bool isCollapsed) { }
            public void ShowAddOperation() { }
        }

        [Fact]
        public void ObjectMorphologyEditorShowsTheSettingsOfTheChosenMethod()
        {
            var experiment = StartPipelineOn(PixelType.UInt8, 16);
            AnalysisCommands.AddOperation(experiment, AnalysisCore.AnalysisExtensionRegistry.GetOperationDescriptor("calnera.analysis.volume.Morphology"));
            var operation = (ObjectMorphologyOperation)experiment.Pipeline.Items[1].Operation;

            using (var editor = new ObjectMorphologyViewModel(experiment, operation))
            {
                var method = (OptionsPropertyModel<AdvancedObjectModification>)editor.Items.Single(p => p.Id == "Method");
                var steps = editor.Items.Single(p => p.Id == "Steps");
                var shape = editor.Items.Single(p => p.Id == "Shape");
                var filter = (OptionsPropertyModel<InclusionSizeFilter>)editor.Items.Single(p => p.Id == "InclusionSizeFilter");
                var size = editor.Items.Single(p => p.Id == "InclusionSize");
                var skeleton = editor.Items.Single(p => p.Id == "SkeletonType");
                var planeWise = editor.Items.Single(p => p.Id == "PerformPlaneWise");

                // Dilating grows by pixels in a shape: no inclusion filter.
                method.SelectedTypedOption = method.AvailableTypedOptions.Single(o => o.Name == "Dilate objects");
                Assert.Equal(AdvancedObjectModification.Dilation, operation.Method);
                Assert.True(steps.IsVisible && shape.IsVisible);
                Assert.False(filter.IsVisible || size.IsVisible || skeleton.IsVisible);

                // Filling inclusions asks which inclusions: their size counts only with a bound.
                method.SelectedTypedOption = method.AvailableTypedOptions.Single(o => o.Name == "Fill inclusions");
                Assert.False(steps.IsVisible || shape.IsVisible);
                Assert.True(filter.IsVisible && size.IsVisible);
                filter.SelectedTypedOption = filter.AvailableTypedOptions.Single(o => o.Name == "All");
                Assert.False(size.IsEnabled);
                filter.SelectedTypedOption = filter.AvailableTypedOptions.Single(o => o.Name == "<=");
                Assert.Equal(InclusionSizeFilter.Below, operation.InclusionSizeFilter);
                Assert.True(size.IsEnabled);

                // Skeletons are always taken in 3D: the plane-wise choice goes away.
                method.SelectedTypedOption = method.AvailableTypedOptions.Single(o => o.Name == "Extract skeletons");
                Assert.True(skeleton.IsVisible);
                Assert.False(planeWise.IsVisible);
            }
        }

        [Fact]
        public void ObjectMorphologyKeepsTheShownInclusionSizeWhenPlaneWiseIsSwitchedOff()
        {
            var experiment = StartPipelineOn(PixelType.UInt8, 16);
            AnalysisCommands.AddOperation(experiment, AnalysisCore.AnalysisExtensionRegistry.GetOperationDescriptor("calnera.analysis.volume.Morphology"));
            var operation = (ObjectMorphologyOperation)experiment.Pipeline.Items[1].Operation;
            Assert.True(operation.PerformPlaneWise);

            using (var editor = new ObjectMorphologyViewModel(experiment, operation))
            {
                var size = (UnitSettingPropertyModel)editor.Items.Single(p => p.Id == "InclusionSize");
                var planeWise = (BooleanPropertyModel)editor.Items.Single(p => p.Id == "PerformPlaneWise");

                // The area shown becomes a volume: the operation keeps that volume.
                planeWise.Value = false;

                Assert.False(operation.PerformPlaneWise);
                Assert.Equal(size.Value.Value, operation.InclusionSize);
            }
        }

        [Fact]
        public void BackgroundCorrectionOnAFloatImageStartsWithAThresholdOfOne()
        {
            var experiment = StartPipelineOn(PixelType.Float32, 32);
            Assert.False(experiment.Pipeline.Items[0].Configure().IsError);
            AnalysisCommands.AddOperation(experiment, AnalysisCore.AnalysisExtensionRegistry.GetOperationDescriptor("calnera.analysis.voxel.BackgroundCorrection"));
            var operation = (calnera.analysis.binaryImageToImage.operations.BackgroundCorrectionOperation)experiment.Pipeline.Items[1].Operation;

            using (var editor = new calnera.analysis.ui.generic.voxel.BackgroundCorrectionViewModel(experiment, operation))
            {
                editor.InitializeOperation();

                Assert.Equal(1, operation.Threshold);
            }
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
