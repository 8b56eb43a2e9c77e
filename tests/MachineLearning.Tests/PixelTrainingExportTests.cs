using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using calnera.analysis.classifier;
using calnera.analysis.classifier.classifier.model;
using System.Reflection;
using calnera.objectstore;
using calnera.objectstore.geometry;
using Xunit;

namespace MachineLearning.Tests
{
    /// <summary>
    /// The machine-learning palette's training export/import (091 XmlImportExport over 073's serializer).
    /// </summary>
    public class PixelTrainingExportTests
    {
        // The palette keeps its import/export internal: reached by name in its assembly.
        private static readonly Type XmlImportExport = typeof(calnera.analysis.classifier.AbstractTrainClassiferJob).Assembly
            .GetType("calnera.browser.MachineLearningPalette.model.XmlImportExport", true);

        private static object Call(string method, params object[] args)
        {
            try { return XmlImportExport.GetMethod(method).Invoke(null, args); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        private static MLPixelTrainerConfig Training()
        {
            var classifier = new MLOnnxInMemoryClassifier(1)
            {
                Classes = new[]
                {
                    new MLTrainingClass { Name = "Background", Color = unchecked((int)0xFF000000), IsBackgroundClass = true },
                    new MLTrainingClass { Name = "Cells", Color = unchecked((int)0xFFFF0000) },
                },
            };
            return new MLPixelTrainerConfig { Name = "Nuclei", ImageSetChannels = 1, ChannelInfos = new[] { new MLChannelInfo(0, "DAPI") }, PixelSizes = new[] { 1.0, 1.0, 1.0 }, Classifier = classifier };
        }

        [Fact]
        public void ExportedTrainingImportsUnderAUniqueNameWithItsClasses()
        {
            string file = Path.GetTempFileName();
            try
            {
                Call("Export", file, Training(), Enumerable.Empty<StorageObject>(), false, null);

                var imported = (MLPixelTrainerConfig)Call("ImportXmlOnlyConfig", file, (Func<string, string>)(name => name + " (2)"), null);

                Assert.NotNull(imported);
                Assert.Equal("Nuclei (2)", imported.Name);
                Assert.Equal(new[] { "Background", "Cells" }, imported.Classes.Select(c => c.Name).ToArray());
            }
            finally { File.Delete(file); }
        }

        private static StorageObject[] ExportAndImportObjects(StorageObject storageObject)
        {
            string file = Path.GetTempFileName();
            try
            {
                var training = Training();
                training.Filename = "cells.sis";
                Call("Export", file, training, new[] { storageObject }, false, null);

                StorageObject[] imported = null;
                Call("ImportOnlyObjects", file, (Action<IEnumerable<StorageObject>, string, string>)((objects, configName, name) => imported = objects.ToArray()), "Nuclei", "cells.sis");
                return imported;
            }
            finally { File.Delete(file); }
        }

        [Fact]
        public void ExportedObjectsImportWithAllTheirGeometries()
        {
            var markers = new MultiMarkerObject { Id = 7, Name = "spots", Geometries = new List<Geometry> { new PointGeometry(new Point3D(1, 2, 0)), new PointGeometry(new Point3D(3, 4, 0)) } };

            var imported = ExportAndImportObjects(markers);

            Assert.Equal(new[] { "spots" }, imported.Select(o => o.Name).ToArray());
            Assert.Equal(new[] { 1, 3 }, imported[0].Geometries.Cast<PointGeometry>().Select(g => g.Location.X).ToArray());
        }

        [Fact]
        public void ExportedObjectWithoutTagsImports()
        {
            var marker = new MultiMarkerObject { Id = 7, Name = "spot", Tags = new List<ObjectTag>(), Geometries = new List<Geometry> { new PointGeometry(new Point3D(1, 2, 0)) } };

            var import = Task.Run(() => ExportAndImportObjects(marker));

            Assert.True(import.Wait(10000));
            Assert.Equal(new[] { "spot" }, import.Result.Select(o => o.Name).ToArray());
        }

        [Fact]
        public void ImportRefusesAnotherFileVersion()
        {
            string file = Path.GetTempFileName();
            try
            {
                File.WriteAllText(file, "<ML version=\"2.0\"><Configuration/></ML>");
                var e = Assert.Throws<Exception>(() => Call("ImportXmlOnlyConfig", file, null, null));
                Assert.Equal("Unknown version", e.Message);
            }
            finally { File.Delete(file); }
        }
    }
}
