using System;
using System.Drawing;
using System.IO;
using System.Linq;
using calnera.analysis.operations.cellpose;
using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;
using Xunit;

namespace MachineLearning.Tests
{
    /// <summary>
    /// The tiled deep-learning inference: a region is cut into fixed-size tiles with borders, each
    /// batch runs through an ONNX model, and the tiles are blended back into one result.
    /// </summary>
    public class TiledInferenceTests : IDisposable
    {
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "tiles-" + Guid.NewGuid().ToString("N"));

        public TiledInferenceTests() => Directory.CreateDirectory(m_folder);

        public void Dispose() => Directory.Delete(m_folder, true);

        [Fact]
        public void TilesRunThroughTheModelAndBlendBackIntoTheWholeRegion()
        {
            string path = Path.Combine(m_folder, "negate.onnx");
            new TinyOnnxModel()
                .Input("tile", null, 1, 32, 32)
                .Node("Neg", new[] { "tile" }, "result")
                .Output("result", null, 1, 32, 32)
                .Save(path);

            // [C, Z, Y, X] = [1, 1, 50, 70]
            var source = new DenseTensor<float>(new[] { 1, 1, 50, 70 });
            for (int y = 0; y < 50; y++)
                for (int x = 0; x < 70; x++)
                    source[0, 0, y, x] = x + 100 * y;
            var average = new DenseTensor<float>(new[] { 1, 1, 50, 70 });
            var weights = new DenseTensor<float>(new[] { 1, 50, 70 });

            var splitter = new FixedTotalAreaSplitter(new Rectangle(0, 0, 70, 50), 32, 32, 4);
            Assert.True(splitter.Count >= 6);
            using (var session = new InferenceSession(path))
            {
                foreach (Tile2D[] batch in splitter.EnumerateBatches(4))
                {
                    var input = new DenseTensor<float>(new[] { batch.Length, 1, 32, 32 });
                    for (int i = 0; i < batch.Length; i++)
                        source.ExtractTile2D(batch[i].X, batch[i].Y, batch[i].Plane, input.Batch(i));

                    using (var results = session.Run(new[] { NamedOnnxValue.CreateFromTensor("tile", input) }))
                    {
                        var output = results.First().AsTensor<float>().ToDenseTensor();
                        for (int i = 0; i < batch.Length; i++)
                            output.Batch(i).BlendTile2D(batch[i].Border, batch[i].X, batch[i].Y, batch[i].Plane, average, weights);
                    }
                }
            }
            average.ResolveAverage(weights);

            for (int y = 0; y < 50; y++)
                for (int x = 0; x < 70; x++)
                    Assert.Equal(-(x + 100 * y), average[0, 0, y, x], 2);
        }

        [Fact]
        public void BordersAsWideAsHalfATileAreRefused()
        {
            Assert.Throws<ArgumentException>(() => new FixedTotalAreaSplitter(new Rectangle(0, 0, 70, 50), 32, 32, 16));
        }
    }
}
