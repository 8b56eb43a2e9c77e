using System;
using System.Drawing;
using System.IO;
using calnera;
using calnera.browser;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.ImageAbstraction.Sis;
using calnera.ImageExport;
using calnera.ObjectLabelImageConversion;
using calnera.objectstore;
using Xunit;

namespace ImportExport.Tests
{
    /// <summary>Objects to a label image (048): the export job checks its source and the licence before writing.</summary>
    public class LabelImageExportTests : IDisposable
    {
        private readonly string m_source = Path.Combine(Path.GetTempPath(), "labels-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly string m_target = Path.Combine(Path.GetTempPath(), "labels-" + Guid.NewGuid().ToString("N") + ".ome.tif");
        private readonly Document m_document;

        public LabelImageExportTests()
        {
            Browser.DocumentHandler.ImageContainerFactory = stack => new SisImageContainer(stack);
            var scope = new ScopeDescription("scope1", 1, calnera.ImageAbstraction.PixelType.UInt8, 1, 1, new Rectangle(0, 0, 4, 3));
            m_document = Browser.DocumentHandler.createDocument(m_source, new StackDescription(scope));
        }

        public void Dispose()
        {
            Browser.DocumentHandler.closeDocument(m_document);
            File.Delete(m_source);
            File.Delete(m_target);
        }

        private Job CreateJob(Selection[] selections)
        {
            var source = new ObjectStorageExportSource
            {
                Document = m_document,
                ObjectStoreFactory = m_document.GetObjectStoreFactory(),
                Selections = selections,
                RegionOfInterest = new ObjectBounds(0, 3, 0, 2, 0, 0, 0, 0),
            };
            return new ObjectConverter(null, ConversionMode.LabeledImage, RegionExportMode.Everything)
                .CreateJob(source, new OmeTiffExportTarget { FileName = m_target });
        }

        [Fact]
        public void ExportJob_WithoutTheObjectClassificationLicence_EndsWithoutWriting()
        {
            Assert.NotNull(m_document.GetObjectStoreFactory()); // the source is not empty: the licence check decides
            Job job = CreateJob(new[] { new Selection() });

            Assert.Equal(JobResult.Done, JobRunner.RunSafe(job));
            Assert.False(File.Exists(m_target));
        }

        [Fact]
        public void ExportJob_OfAnEmptySelection_EndsWithoutWriting()
        {
            Job job = CreateJob(new Selection[0]);

            Assert.Equal(JobResult.Done, JobRunner.RunSafe(job));
            Assert.False(File.Exists(m_target));
        }
    }
}
