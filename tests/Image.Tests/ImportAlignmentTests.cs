using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using calnera;
using calnera.alignment.core;
using calnera.browser;
using calnera.browser.importexport;
using calnera.browser.runtime;
using calnera.ImageAbstraction;
using calnera.vision.launcher;
using calneraPro;
using importcore.alignment;
using Xunit;

namespace Image.Tests
{
    [Collection("Host")]
    public class ImportAlignmentTests : IDisposable
    {
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "import-alignment-" + Guid.NewGuid() + ".xml");
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();

        public void Dispose()
        {
            m_launcher.Shutdown();
            File.Delete(m_preferencesFile);
        }

        /// <summary>Keeps what the plug-in registers.</summary>
        private class Registry : ImportExportRegistry
        {
            public readonly List<OperationDescriptor> Descriptors = new List<OperationDescriptor>();

            public OperationDescriptor GetOperationDesriptor(string id) => Descriptors.FirstOrDefault(d => d.Identifier == id);

            public ICollection<OperationDescriptor> GetAllOperationDesriptors() => Descriptors;

            public void registerOperation(OperationDescriptor operationDescriptor) => Descriptors.Add(operationDescriptor);
        }

        [Fact]
        public void AlignmentOperator_TakesTheRegisteredAlgorithm_AndLeavesTilesThatDoNotOverlap()
        {
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile }, AppDomain.CurrentDomain.BaseDirectory);
            var registry = new Registry();
            ((IImportExportExtension)new ImportExportAlignmentPlugin()).registerImportExportOperations(registry);
            OperationDescriptor descriptor = registry.GetOperationDesriptor("calnera.browser.importexport.alignmentoperator");
            Assert.NotNull(descriptor);
            // The alignment plug-in's first algorithm is the default while no preference names one.
            Assert.Equal("algorithm.phasecorreltation", AlignmentCore.AlignmentRegistry.DefaultAlgorithmDescriptor.Identifier);

            var definition = new ImportExportDefinition();
            var mappings = new List<PixelMapping>();
            for (int i = 0; i < 2; i++)
            {
                var mapping = new PixelMapping(definition) { Output = new OutputPixelLocation(definition) };
                mapping.Output.X = 100 * i;
                mapping.Output.Y = 7;
                mappings.Add(mapping);
            }
            IOperator op = descriptor.CreateInstance();
            op.run(mappings, new NullProgressMonitor());

            Assert.Equal(new[] { 0, 100 }, mappings.Select(m => m.Output.X));
            Assert.All(mappings, m => Assert.Equal(7, m.Output.Y));
        }
    }
}
