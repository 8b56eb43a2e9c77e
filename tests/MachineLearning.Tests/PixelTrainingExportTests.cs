using System;
using System.IO;
using System.Linq;
using calnera.analysis.classifier;
using calnera.analysis.classifier.classifier.model;
using System.Reflection;
using calnera.objectstore;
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
