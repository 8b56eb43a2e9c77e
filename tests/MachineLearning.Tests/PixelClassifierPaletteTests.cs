using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using calnera;
using calnera.analysis;
using calnera.analysis.classifier;
using calnera.analysis.classifier.classifier.design;
using calnera.analysis.classifier.classifier.model;
using calnera.analysis.classifier.operation.scikit;
using calnera.browser;
using calnera.browser.jobs;
using calnera.browser.MachineLearningPalette.model;
using calnera.browser.MachineLearningPalette.tool;
using calnera.ImageAbstraction;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using calneraPro;
using Xunit;

namespace MachineLearning.Tests
{
    /// <summary>
    /// The pixel classifier palette (091) as the program loads it, and its training: pixels of two
    /// labelled classes go into 073's training set, the palette's training script (run by its
    /// Python job) turns them into an ONNX random forest, and 073 applies it to the image.
    /// </summary>
    [Collection("Browser")]
    public class PixelClassifierPaletteTests : IDisposable
    {
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "mlpc-" + Guid.NewGuid().ToString("N") + ".xml");
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "mlpc-" + Guid.NewGuid().ToString("N") + ".sis");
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
        public void TrainerActionNeedsAWritableImageAndTheDrawToolAnOpenTraining()
        {
            AnalysisCore.Reset();
            m_launcher.StartHost(new calnera.vision.launcher.StartupEventArgs { CanStart = true, Settings = m_preferencesFile, DisabledPlugins = new[] { "MachineLearning.Tests" } },
                AppDomain.CurrentDomain.BaseDirectory);

            UIContributionInfo trainer = BrowserUI.ActionManager.getAction("machinelearning.actions.ShowTrainigPanel");
            Assert.NotNull(trainer);
            Assert.Equal("Analysis/MachineLearning", trainer.menubarPath);
            Assert.False(BrowserUI.ActionManager.isEnabled(trainer, null));
            ToolInfo drawTool = BrowserUI.ToolManager.getTool(DrawToolInfoML.ID);
            Assert.NotNull(drawTool);

            var scope = new ScopeDescription("scope1", 1, PixelType.UInt8, 1, 1, new Rectangle(0, 0, 32, 32));
            Document document = Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));
            document.Save();
            Assert.True(Browser.DocumentHandler.closeDocument(document));
            Assert.True(BrowserUI.ActionManager.runAction(OpenFileAction.ID, null, m_file));
            ViewerContext viewer = BrowserUI.ViewerManager.getActiveViewerContext();

            Assert.True(BrowserUI.ActionManager.isEnabled(trainer, viewer));
            // The draw tool is offered only in a viewer whose trainer holds a training.
            Assert.False(BrowserUI.ToolManager.getValidator(drawTool).isValid(viewer));
        }

        [Fact]
        public void TrainingScriptLearnsTwoLabelledClassesAndTheClassifierSeparatesThem()
        {
            AnalysisCore.Reset();
            m_launcher.StartHost(new calnera.vision.launcher.StartupEventArgs { CanStart = true, Settings = m_preferencesFile, DisabledPlugins = new[] { "MachineLearning.Tests" } },
                AppDomain.CurrentDomain.BaseDirectory);
            const int size = 128;
            // Dark left half, bright right half, with a little texture.
            var pixels = new float[size * size];
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                    pixels[y * size + x] = (x < size / 2 ? 20f : 200f) + (x * 7 + y * 13) % 5;
            using ImageBuffer image = ImageBuffer.CreateNative(PixelType.Float32, size, size, 1, 1);
            image.Allocate();
            Marshal.Copy(pixels, 0, image.DataPtr, pixels.Length);

            // The palette's "Fast" features, computed on the CPU.
            FeatureSet features = FeatureSetHelper.GetBuiltInFeatureTemplates().Single(t => t.ID == "Fast").FeatureSet;
            using var featureBuffer = new FeatureMultiBuffer(size, size, 1, features.Select(f => f.SampleCount).ToList(), 1);
            for (int i = 0; i < features.Count; i++)
                features[i].Compute(image, featureBuffer.GetFeatureBuffer(i));

            var classifier = new MLOnnxInMemoryClassifier(1);
            classifier.FeatureSet.Assign(features);
            classifier.Classes = new[] { new MLTrainingClass { Name = "Background" }, new MLTrainingClass { Name = "Bright" } };
            // Labels drawn as two strokes, one in each half.
            var job = new LabelledPixelsTrainingJob(classifier, trainingSet =>
            {
                Assert.True(trainingSet.Add(featureBuffer, 0, 0, RectangleRegionMaskBuilder.GetRegionMask(new Bounds2D(4, 8, 12, 40)), 0));
                Assert.True(trainingSet.Add(featureBuffer, 0, 0, RectangleRegionMaskBuilder.GetRegionMask(new Bounds2D(44, 20, 58, 30)), 1));
            });

            // As the palette schedules it: the job runs the training script with the program's
            // built-in Python (Python3/python.exe beside the program, put there by its build).
            ScriptingSupport.Init(Browser.GetApplicationService<IScriptingSupport>());
            try
            {
                Browser.JobManager.schedule(job, JobSchedulingFlags.RunSynchronously);
            }
            finally
            {
                ScriptingSupport.StopInstance();
            }
            Assert.Equal(JobResult.Successful, job.Result);
            Assert.True(classifier.IsTrained);

            // Applying: 073's prediction over every pixel's features.
            var devices = new MLComputationDevices(classifier.InferenceFile);
            Assert.NotNull(devices.InferenceSession);
            using ImageBuffer probabilities = ImageBuffer.CreateNative(PixelType.Float32, size, size, 1, 2);
            probabilities.Allocate();
            typeof(MLComputationDevices).Assembly.GetType("calnera.analysis.classifier.runner.MachineLearningRunner", true)
                .GetMethod("PredictProbabilities", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
                .Invoke(null, new object[] { probabilities, new PredictProbabilityInput { FeatureBuffer = featureBuffer, ComputationDevices = devices }, new NullProgressMonitor() });
            var result = new float[size * size * 2];
            Marshal.Copy(probabilities.DataPtr, result, 0, result.Length);
            // Channel c of pixel (x, y) at c * size * size + y * size + x: unlabelled pixels of each half.
            Assert.True(result[0 * size * size + 50 * size + 20] > 0.5f);
            Assert.True(result[1 * size * size + 50 * size + 50] > 0.5f);
            Assert.True(result[1 * size * size + 50 * size + 20] < 0.5f);
        }

        [Fact]
        public void TrainingWithLabelsOfOneClassFailsAndLeavesTheClassifierUntrained()
        {
            var classifier = new MLOnnxInMemoryClassifier(1);
            classifier.FeatureSet.Assign(FeatureSetHelper.GetBuiltInFeatureTemplates().Single(t => t.ID == "Fast").FeatureSet);
            var job = new LabelledPixelsTrainingJob(classifier);
            using var featureBuffer = new FeatureMultiBuffer(16, 16, 1, classifier.FeatureSet.Select(f => f.SampleCount).ToList(), 1);
            TrainingSet trainingSet = classifier.CreateTrainingSet();
            Assert.True(trainingSet.Add(featureBuffer, 0, 0, RectangleRegionMaskBuilder.GetRegionMask(new Bounds2D(2, 2, 6, 6)), 0));
            trainingSet.WriteFeaturesToFile(job.FeatureDataPath, job.LabelDataPath);

            // The script reports that it needs two classes; the job fails on that error line.
            MLPythonJob python = MLPythonJob.CreateTrainingJob(job, "/usr/bin/python3", AppDomain.CurrentDomain.BaseDirectory);
            Assert.Equal(JobResult.Failed, JobRunner.RunJob(python, new NullProgressMonitor()));
            Assert.Equal(0, new FileInfo(job.ModelPath).Length);
            Assert.False(classifier.IsTrained);
        }

        // The training job whose files the Python job reads and writes; its training set is filled
        // by the test, as the palette's job fills it from the drawn objects.
        private class LabelledPixelsTrainingJob : AbstractTrainClassiferJob
        {
            private readonly Action<TrainingSet> m_label;

            public LabelledPixelsTrainingJob(MLOnnxInMemoryClassifier classifier, Action<TrainingSet> label = null) : base(classifier, MLSciKitModel.RandomForest) => m_label = label;

            // As the palette's job: the labelled pixels into the set, the set into the script's files.
            protected override void PrepareTrainingSet(TrainingSet trainingSet, IProgressMonitor monitor)
            {
                if (m_label == null)
                    return;
                m_label(trainingSet);
                trainingSet.WriteFeaturesToFile(FeatureDataPath, LabelDataPath);
            }
        }
    }
}
