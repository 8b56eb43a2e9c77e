using System;
using System.Drawing;
using System.IO;
using System.Threading;
using calnera;
using calnera.browser.jobs;
using calnera.browser.preferences;
using calnera.browser.runtime;
using calnera.deeplearning.sam;
using calnera.ImageAbstraction;
using calnera.objectstore.regionmask;
using Microsoft.ML.OnnxRuntime.Tensors;
using Xunit;

namespace MachineLearning.Tests
{
    [Collection("Browser")] // not beside the host tests, which set Browser.LocationService too
    public class SamTests : IDisposable
    {
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "sam-" + Guid.NewGuid().ToString("N"));

        public SamTests()
        {
            Directory.CreateDirectory(m_folder);
            Browser.LocationService = new UserLocationService(new FilePreferencesService(Path.Combine(m_folder, "prefs.xml")), m_folder, m_folder, m_folder);
        }

        public void Dispose() => Directory.Delete(m_folder, true);

        /// <summary>
        /// A stand-in SAM pair: the encoder averages the normalised colour channels; the decoder
        /// gives the background and the embeddings as two masks and scores the second higher for
        /// object prompts (labels of 1 and more).
        /// </summary>
        private void WriteTinySamModels()
        {
            string dir = Path.Combine(m_folder, "samples", "SAM");
            new TinyOnnxModel()
                .Input("images", 1, 3, 1024, 1024)
                .Node("ReduceMean", new[] { "images" }, "image_embeddings", ("axes", new long[] { 1 }), ("keepdims", 1L))
                .Output("image_embeddings", 1, 1, 1024, 1024)
                .Save(Path.Combine(dir, "VIT_B_encoder.onnx"));
            new TinyOnnxModel()
                .Input("image_embeddings", 1, 1, 1024, 1024).Input("point_coords", 1, null, 2).Input("point_labels", 1, null)
                .Input("mask_input", 1, 1, 256, 256).Input("has_mask_input", 1).Input("orig_im_size", 2)
                .Constant("one", new[] { 1 }, new[] { 1f })
                .Node("Neg", new[] { "image_embeddings" }, "background")
                .Node("Concat", new[] { "background", "image_embeddings" }, "masks", ("axis", 1L))
                .Node("ReduceMean", new[] { "point_labels" }, "mean_label", ("axes", new long[] { 1 }), ("keepdims", 1L))
                .Node("Sub", new[] { "one", "mean_label" }, "other")
                .Node("Concat", new[] { "other", "mean_label" }, "iou_predictions", ("axis", 1L))
                .Output("masks", 1, 2, 1024, 1024).Output("iou_predictions", 1, 2)
                .Save(Path.Combine(dir, "VIT_B_decoder.onnx"));
        }

        [Fact]
        public void PointPromptSegmentsTheBrightSquare()
        {
            WriteTinySamModels();
            var setup = new CreatePredictorJob(SamModelType.VIT_B, SamGpuSupport.None);
            Assert.Equal(JobResult.Finished, setup.run(new NullProgressMonitor()));

            using (ISamPredictor predictor = setup.Predictor)
            {
                var image = new DenseTensor<byte>(new[] { 1024, 1024, 3 });
                for (int y = 300; y < 350; y++)
                    for (int x = 100; x < 200; x++)
                        for (int c = 0; c < 3; c++)
                            image[y, x, c] = 255;

                var embeddings = new SamEmbeddings(0, new Rectangle(0, 0, 1024, 1024));
                Assert.Equal(JobResult.Finished, new EncoderJob(predictor, image, embeddings).run(new NullProgressMonitor()));

                RegionMask mask = predictor.PredictRegionMask(embeddings.Tensor, new SamPointPrompt(new[] { new Point(150, 320) }), CancellationToken.None);

                Assert.Equal(100 * 50, mask.GetVoxelCount());
                Assert.True(mask.Contains(100, 300) && mask.Contains(199, 349));
                Assert.False(mask.Contains(200, 320));
            }
        }

        [Fact]
        public void MissingModelFilesFailTheSetupWithoutPredictor()
        {
            var setup = new CreatePredictorJob(SamModelType.Balanced, SamGpuSupport.None);
            Assert.Equal(JobResult.Error, setup.run(new NullProgressMonitor()));
            Assert.Null(setup.Predictor);
        }
    }
}
