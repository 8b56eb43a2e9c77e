using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using calnera.analysis.core;
using calnera.analysis.operations.dl;
using Xunit;

namespace MachineLearning.Tests
{
    public class DLModelTests : IDisposable
    {
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "dl-" + Guid.NewGuid().ToString("N"));

        public DLModelTests() => Directory.CreateDirectory(m_folder);

        public void Dispose() => Directory.Delete(m_folder, true);

        /// <summary>
        /// A two-class segmentation model in the BCHW layout: foreground is the intensity,
        /// background its negation.
        /// </summary>
        [Fact]
        public void SegmentationModelLoadsWithItsShapesAndDefaultRanges()
        {
            string path = Path.Combine(m_folder, "seg.onnx");
            new TinyOnnxModel()
                .Input("image", null, 1, 64, 48)
                .Node("Neg", new[] { "image" }, "background")
                .Node("Concat", new[] { "background", "image" }, "classes", ("axis", 1L))
                .Output("classes", null, 2, 64, 48)
                .Save(path);

            ModelMetaData model = ModelMetaData.Load(path);

            Assert.True(model.ResultStatus.IsOk, model.ResultStatus.Message);
            Assert.Equal("image", model.InputName);
            Assert.False(model.Is3D);
            Assert.Equal((48, 64, 1, -1), (model.InputShape.X, model.InputShape.Y, model.InputShape.C, model.InputShape.B));
            Assert.Equal(2, model.OutputShape.C);
            Assert.Equal("classes", model.ValidOutputs.Single().Name);

            OperationResult validation = ModelMetaData.Validate(model);
            Assert.True(validation.HasWarning);
            Assert.Equal((0f, 1f), (model.ExpectedMinRange.Value, model.ExpectedMaxRange.Value));
        }

        [Fact]
        public void ModelWithoutImageDimensionsIsRefused()
        {
            string path = Path.Combine(m_folder, "flat.onnx");
            new TinyOnnxModel()
                .Input("values", 1, 16)
                .Node("Neg", new[] { "values" }, "negated")
                .Output("negated", 1, 16)
                .Save(path);

            ModelMetaData model = ModelMetaData.Load(path);

            Assert.True(model.ResultStatus.IsError);
            Assert.Contains("Only 2D", model.ResultStatus.Message);
        }

        /// <summary>
        /// A package whose JSON has no MinOverlap gets the default overlap of a tenth of its tile.
        /// </summary>
        [Fact]
        public void PackageWithoutMinOverlapGetsTheDefaultOverlap()
        {
            string onnxPath = Path.Combine(m_folder, "cells.onnx");
            new TinyOnnxModel()
                .Input("image", null, 256, 128, 1)
                .Node("Neg", new[] { "image" }, "background")
                .Node("Concat", new[] { "background", "image" }, "classes", ("axis", 3L))
                .Output("classes", null, 256, 128, 2)
                .Save(onnxPath);

            string path = Path.Combine(m_folder, "cells.czann");
            using (ZipArchive zip = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
            {
                using (StreamWriter json = new StreamWriter(zip.CreateEntry("cells.json").Open()))
                {
                    json.Write("{\"ModelName\":\"cells\",\"Type\":\"Segmentation\",\"InputShape\":[256,128,1],\"OutputShape\":[256,128,2],\"Classes\":[\"background\",\"cells\"]}");
                }
                using (Stream model = zip.CreateEntry("cells.model").Open())
                {
                    byte[] onnx = File.ReadAllBytes(onnxPath);
                    model.Write(onnx, 0, onnx.Length);
                }
            }

            ModelMetaData metadata = ModelMetaData.Load(path);

            Assert.True(metadata.ResultStatus.IsOk, metadata.ResultStatus.Message);
            Assert.Equal((12, 25, 0), (metadata.MinOverlap.Value.X, metadata.MinOverlap.Value.Y, metadata.MinOverlap.Value.Z));
        }
    }
}
