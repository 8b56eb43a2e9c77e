using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using calnera;
using calnera.browser;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.objectstore.commands;
using calnera.objectstore.features;
using calneraPro;
using DeepLearningTrainer.data;
using Xunit;

namespace MachineLearning.Tests
{
    /// <summary>
    /// The deep-learning trainer's export of training data (its sampling job) in the started
    /// program: the labelled regions of a document are cut into tiles that go, with their label
    /// images, into a training document on disk.
    /// </summary>
    [Collection("Browser")]
    public class DLTrainingExportTests : IDisposable
    {
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "dlexport-" + Guid.NewGuid().ToString("N") + ".xml");
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "dlexport-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly string m_trainingFile = Path.Combine(Path.GetTempPath(), "dlexport-training-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();

        public void Dispose()
        {
            foreach (var d in Browser.DocumentHandler.getOpenDocuments())
                Browser.DocumentHandler.closeDocument(d);
            m_launcher.Shutdown();
            File.Delete(m_preferencesFile);
            foreach (string file in new[] { m_file, m_trainingFile })
                foreach (string part in new[] { file, Path.ChangeExtension(file, ".objects"), Path.ChangeExtension(file, ".cache") })
                    File.Delete(part);
        }

        [Fact]
        public void LabelledRegionsAreWrittenIntoTheTrainingDocument()
        {
            m_launcher.StartHost(new calnera.vision.launcher.StartupEventArgs { CanStart = true, Settings = m_preferencesFile, DisabledPlugins = new[] { "MachineLearning.Tests" } },
                AppDomain.CurrentDomain.BaseDirectory);

            // A 64 x 64 image, bright where the nucleus is drawn.
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt8, 1, 1, new Rectangle(0, 0, 64, 64));
            Document document = Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));
            IImage5D image = document.ImageContainer.GetImageAt(0);
            byte[] pixels = new byte[64 * 64];
            for (int y = 40; y < 48; y++)
                for (int x = 40; x < 48; x++)
                    pixels[y * 64 + x] = 200;
            Assert.True(image.GetWriter2D().Write<byte>(new Rectangle(0, 0, 64, 64), pixels, 0, 0, 0));

            // The user's labels: regions tagged for the trainer and with their class.
            string[] classTags = { "Nuclei/Background", "Nuclei/Nucleus" };
            calnera.objectstore.ScopeID scopeId = document.GetObjectStoreFactory(true).GetScopeID(image);
            foreach ((Rectangle bounds, string classTag) in new[] { (new Rectangle(4, 4, 8, 8), classTags[0]), (new Rectangle(40, 40, 8, 8), classTags[1]) })
            {
                var label = new CreateRegionCommand(document, bounds, 0, 0) { UseAnalysisStore = true, FilterTags = new[] { "DL Trainer", classTag } };
                label.SetScope(scopeId);
                Assert.True(document.executeCommand(label));
            }

            Document training = Browser.DocumentHandler.createDocument(m_trainingFile, new StackDescription());
            var sampling = new SamplingJob(document, new[] { image }, TrainingSettings.ComputeAveragePixelSize(new[] { image }), new[] { 0 },
                true, classTags, new Size(16, 16), 1, training);

            JobResult result = JobRunner.RunJob(sampling, new ProgressMonitor(CancellationToken.None));
            Assert.True(result == JobResult.Successful, string.Join(Environment.NewLine, sampling.Errors));

            // One tile per labelled cluster, the label image giving each labelled pixel its class
            // and every other pixel the ignore label (2).
            Assert.Equal(2, sampling.Regions.Length);
            Assert.Equal(2, sampling.TrainingImages.Bounds.SizeZ);
            Assert.Equal(16, sampling.TrainingLabels.Bounds.SizeX);
            var labelCounts = new System.Collections.Generic.SortedDictionary<int, int>();
            var tile = new Rectangle(0, 0, 16, 16);
            for (int z = 0; z < 2; z++)
            {
                uint[] labels = new uint[16 * 16];
                Assert.True(sampling.TrainingLabels.Get2D().Read<uint>(tile, tile, labels, 0, z, 0));
                foreach (uint label in labels)
                    labelCounts[(int)label] = labelCounts.TryGetValue((int)label, out int n) ? n + 1 : 1;
            }
            // The drawn 8 x 8 rectangles are regions of 9 x 9 pixels (their far edges included).
            Assert.Equal("0:81 1:81 2:350", string.Join(" ", labelCounts.Select(kv => kv.Key + ":" + kv.Value)));
            // The image tiles are normalised to the pixel type's range: the bright square is 200 of 255.
            int bright = 0;
            for (int z = 0; z < 2; z++)
            {
                float[] values = new float[16 * 16];
                Assert.True(sampling.TrainingImages.Get2D().Read<float>(tile, tile, values, 0, z, 0));
                bright += values.Count(v => Math.Abs(v - 200f / 255f) < 1e-6);
            }
            Assert.Equal(64, bright);
            training.Save();
            Assert.True(File.Exists(m_trainingFile));
        }
    }
}
