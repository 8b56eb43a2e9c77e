using System;
using System.Drawing;
using System.IO;
using System.Linq;
using BitMiracle.LibTiff.Classic;
using calnera;
using calnera.browser;
using calnera.browser.importexport;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.ImageAbstraction.Sis;
using importexportcore;
using importexportcore.util;
using Xunit;

namespace ImportExport.Tests
{
    /// <summary>
    /// The import job as the import dialogs start it: the analyzer reads the files into an import
    /// problem, the default scenario fills the definition, and the import job writes the document.
    /// </summary>
    public class ImportJobTests : IDisposable
    {
        /// <summary>Keeps the errors the import job reports, as the import dialogs' handler shows them.</summary>
        private class ErrorList : NullErrorHandler
        {
            public readonly System.Collections.Generic.List<string> Messages = new System.Collections.Generic.List<string>();

            public override ErrorSolution HandleError(ErrorDescription error)
            {
                Messages.Add(error.Message + " " + error.Details);
                return base.HandleError(error);
            }
        }

        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "importjob-" + Guid.NewGuid().ToString("N"));

        public ImportJobTests()
        {
            Directory.CreateDirectory(m_folder);
            Browser.DocumentHandler.ImageContainerFactory = stack => new SisImageContainer(stack);
            if (Browser.PreferencesService == null)
                Browser.PreferencesService = new calnera.browser.preferences.FilePreferencesService(Path.Combine(m_folder, "preferences.xml"));
        }

        public void Dispose()
        {
            Directory.Delete(m_folder, true);
        }

        private static ImportProblem Analyze(string file, string target)
        {
            var problem = new ImportProblem(new TargetFileInfo { Filename = target });
            new ImportProblemAnalyzer(ImportExportCore.MediaHandlerRegistry).Analyze(problem, new[] { file }, new NullProgressMonitor());
            return problem;
        }

        [Fact]
        public void ImportJob_WritesATiffIntoANewDocument()
        {
            string tif = Path.Combine(m_folder, "cells.tif");
            using (Tiff tiff = Tiff.Open(tif, "w"))
            {
                tiff.SetField(TiffTag.IMAGEWIDTH, 3);
                tiff.SetField(TiffTag.IMAGELENGTH, 2);
                tiff.SetField(TiffTag.BITSPERSAMPLE, 16);
                tiff.SetField(TiffTag.SAMPLESPERPIXEL, 1);
                tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISBLACK);
                tiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
                for (int y = 0; y < 2; y++)
                {
                    var row = new byte[6];
                    for (int x = 0; x < 3; x++)
                        BitConverter.GetBytes((ushort)(1000 + y * 3 + x)).CopyTo(row, x * 2);
                    tiff.WriteScanline(row, y);
                }
            }
            string target = Path.Combine(m_folder, "cells.sis");

            // The analysis the import action schedules before its dialogs (importhandler's AnalyzeImportJob).
            var analysis = new importhandler.AnalyzeImportJob(new importhandler.ImportJobInfo { TargetFile = new TargetFileInfo { Filename = target }, filesToImport = new[] { tif } });
            Assert.Equal(JobResult.Success, analysis.run(new NullProgressMonitor()));
            ImportProblem problem = analysis.ImportProblem;
            Assert.Single(problem.ImportInfoList);
            Assert.True(SimpleImportScenarios.Default.Run(problem));
            var errors = new ErrorList();
            problem.ImportDefinition.ErrorHandler = errors;
            var job = new ImportExportJob(problem.ImportDefinition);
            Assert.Equal(JobResult.DONE, job.run(new NullProgressMonitor()));
            Assert.True(errors.Messages.Count == 0, string.Join("\n", errors.Messages));

            Document document = Browser.DocumentHandler.getDocumentForFile(target, false);
            try
            {
                IImage5D image = document.ImageContainer.DefaultImage;
                Assert.Equal(new Rectangle(0, 0, 3, 2), image.Bounds.Bounds2D);
                var read = new ushort[6];
                Assert.True(image.Get2D().ReadArray(new Rectangle(0, 0, 3, 2), new Rectangle(0, 0, 3, 2), read, 0, 0, 0));
                Assert.Equal(new ushort[] { 1000, 1001, 1002, 1003, 1004, 1005 }, read);
            }
            finally
            {
                Browser.DocumentHandler.closeDocument(document);
            }
        }

        [Fact]
        public void ImportJob_GivesTheChannelsOfAnRgbPngTheirColours()
        {
            string png = Path.Combine(m_folder, "rgb.png");
            using (var bitmap = new Bitmap(2, 2, System.Drawing.Imaging.PixelFormat.Format24bppRgb))
                bitmap.Save(png, System.Drawing.Imaging.ImageFormat.Png);
            string target = Path.Combine(m_folder, "rgb.sis");
            ImportProblem problem = Analyze(png, target);
            Assert.True(SimpleImportScenarios.Default.Run(problem));
            Assert.Equal(JobResult.DONE, new ImportExportJob(problem.ImportDefinition).run(new NullProgressMonitor()));

            Document document = Browser.DocumentHandler.getDocumentForFile(target, false);
            try
            {
                IImage5D image = document.ImageContainer.DefaultImage;
                var colours = new[] { 0, 1, 2 }.Select(c => image.GetChannelSettings(c).Gradient.ControlPoints.Last().Color.ToArgb());
                Assert.Equal(new[] { Color.Red.ToArgb(), Color.Lime.ToArgb(), Color.Blue.ToArgb() }, colours);
            }
            finally
            {
                Browser.DocumentHandler.closeDocument(document);
            }
        }

        [Fact]
        public void Analyzer_RefusesAnUnsupportedFormat()
        {
            string file = Path.Combine(m_folder, "notes.xyz");
            File.WriteAllText(file, "not an image");

            ImportProblem problem = Analyze(file, Path.Combine(m_folder, "notes.sis"));

            Assert.Empty(problem.ImportInfoList);
            Assert.Single(problem.UnsupportedFiles);
            Assert.StartsWith(file, problem.UnsupportedFiles[0]);
        }
    }
}
