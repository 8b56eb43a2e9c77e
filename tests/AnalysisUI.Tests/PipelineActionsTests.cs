using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;
using calnera;
using calnera.analysis.core;
using calnera.analysisui.actions;
using calnera.analysisui.documents;
using calnera.browser;
using calnera.ImageAbstraction;
using calnera.objectstore.aggregation;
using calnera.vision.launcher;
using calneraPro;
using Xunit;
using Document = calnera.browser.Document;

namespace AnalysisUI.Tests
{
    /// <summary>
    /// The pipeline file actions of the analysis panel (088's PipelineActions) on documents of the
    /// started program: a document's pipeline exported to a .zpipeline and imported into another
    /// document, and a pipeline deleted with the aggregation results of its runs.
    /// </summary>
    [Collection("Host")]
    public class PipelineActionsTests : IDisposable
    {
        private readonly List<string> m_files = new List<string>();
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "pipeline-actions-" + Guid.NewGuid().ToString("N"));
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "pipeline-actions-" + Guid.NewGuid() + ".xml");
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();

        public PipelineActionsTests()
        {
            Directory.CreateDirectory(m_folder);
            calnera.analysis.AnalysisCore.Reset();
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile, EnabledPlugins = new[] { "calnera.objectstore.integration", "calnera.analysis.integration" } },
                AppDomain.CurrentDomain.BaseDirectory);
        }

        public void Dispose()
        {
            foreach (Document document in Browser.DocumentHandler.getOpenDocuments())
                Browser.DocumentHandler.closeDocument(document);
            m_launcher.Shutdown();
            calnera.analysis.AnalysisCore.Reset();
            foreach (string file in m_files)
                foreach (string part in new[] { file, Path.ChangeExtension(file, ".objects"), Path.ChangeExtension(file, ".cache") })
                    File.Delete(part);
            Directory.Delete(m_folder, true);
            File.Delete(m_preferencesFile);
        }

        private Document NewDocument()
        {
            var file = Path.Combine(Path.GetTempPath(), "pipeline-actions-" + Guid.NewGuid().ToString("N") + ".sis");
            m_files.Add(file);
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt8, 1, 1, new Rectangle(0, 0, 4, 3));
            return Browser.DocumentHandler.createDocument(file, new StackDescription(scope));
        }

        // A pipeline as the analysis writes it.
        private static string PipelineXml()
        {
            var xml = new XmlDocument();
            new calnera.analysis.core.PipelineXml().Save(new Pipeline(new NullErrorHandler()), xml, new NullErrorHandler());
            return xml.OuterXml;
        }

        [Fact]
        public void ExportedZPipelineIsImportedIntoAnotherDocumentUnderItsFileName()
        {
            Document source = NewDocument();
            PipelineDescriptor cells = DocumentPipelines.GetInstance(source).AddNewPipeline("cells", PipelineXml(), true);
            string exported = Path.Combine(m_folder, "nuclei.zpipeline");

            Assert.True(PipelineActions.SavePipelineToFile(exported, cells, out string error, new OperationExportInfo[0], true, default));
            Assert.Null(error);

            Document target = NewDocument();
            PipelineDescriptor imported = PipelineActions.AddFromFile(exported, target, Path.Combine(m_folder, "extracted"), true);

            Assert.Equal("nuclei", imported.Name);
            Assert.Same(imported, DocumentPipelines.GetInstance(target).Pipelines.Single());
            var expected = new XmlDocument();
            expected.LoadXml(cells.SerializedPipeline);
            var actual = new XmlDocument();
            actual.LoadXml(imported.SerializedPipeline);
            Assert.Equal(expected.OuterXml, actual.OuterXml);

            // A file that is not there adds nothing.
            Assert.Null(PipelineActions.AddFromFile(Path.Combine(m_folder, "missing.pipeline"), target, m_folder, true));
            Assert.Single(DocumentPipelines.GetInstance(target).Pipelines);
        }

        [Fact]
        public void DeletingAPipelineRemovesTheAggregationRunsOfItsIdOnly()
        {
            Document document = NewDocument();
            DocumentPipelines pipelines = DocumentPipelines.GetInstance(document);
            PipelineDescriptor cells = pipelines.AddNewPipeline("cells", PipelineXml(), true);
            PipelineDescriptor other = pipelines.AddNewPipeline("other", PipelineXml(), false);
            IAggregationStoreFactory aggregation = document.GetObjectStoreFactory(false).GetAggregationStoreFactory();
            using (IAggregationStoreCommands commands = aggregation.CreateCommands())
            {
                commands.GetOrCreateRun(cells.PipelineId.ToString(System.Globalization.CultureInfo.InvariantCulture), "{}", null);
                commands.GetOrCreateRun(other.PipelineId.ToString(System.Globalization.CultureInfo.InvariantCulture), "{}", null);
            }

            PipelineActions.DeletePipeline(cells, document);

            Assert.Equal(new[] { "other" }, pipelines.Pipelines.Select(p => p.Name));
            using (IAggregationStoreCommands commands = aggregation.CreateCommands())
                Assert.Equal(new[] { other.PipelineId.ToString(System.Globalization.CultureInfo.InvariantCulture) }, commands.GetRuns().Select(r => r.Identifier));
        }
    }
}
