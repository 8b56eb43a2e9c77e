using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using calnera;
using calnera.browser;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.IntensityProfiler;
using calnera.objectstore.geometry;
using calnera.vision.launcher;
using calneraPro;
using ExcelExport;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;
using Document = calnera.browser.Document;
using Point3D = calnera.objectstore.geometry.Point3D;

namespace Image.Tests
{
    /// <summary>
    /// The intensity profile of a line and its Excel export, through the profiler's own reading
    /// and export page. Its window stays out of these tests: it builds on the WinForms chart,
    /// which Mono ships as a skeleton (Chart.BeginInit throws).
    /// </summary>
    [Collection("Host")]
    public class IntensityProfileTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "profile-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly string m_export = Path.Combine(Path.GetTempPath(), "profile-" + Guid.NewGuid().ToString("N") + ".xlsx");
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "profile-tests-" + Guid.NewGuid() + ".xml");
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();

        public void Dispose()
        {
            foreach (Viewer viewer in BrowserUI.ViewerManager.getViewers())
                BrowserUI.ViewerManager.closeViewer(viewer);
            foreach (Document document in Browser.DocumentHandler.getOpenDocuments())
                Browser.DocumentHandler.closeDocument(document);
            m_launcher.Shutdown();
            File.Delete(m_file);
            File.Delete(Path.ChangeExtension(m_file, ".objects"));
            File.Delete(m_export);
            File.Delete(m_preferencesFile);
        }

        /// <summary>
        /// Opens a 16x2 image through File/Open whose first row rises by 100 a pixel (pixels of
        /// 0.5 µm); returns the image set the viewer shows.
        /// </summary>
        private IImage5D OpenImage()
        {
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile, DisabledPlugins = new[] { "Image.Tests" } },
                AppDomain.CurrentDomain.BaseDirectory);
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt16, 1, 1, new Rectangle(0, 0, 16, 2)) { PixelSize = new PixelSize(0.5, 0.5, 1) };
            Document created = Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));
            ushort[] pixels = Enumerable.Range(0, 32).Select(i => (ushort)(i < 16 ? i * 100 : 0)).ToArray();
            IPixelWriter2D writer = ((IPixelAccessorFactory)created.ImageContainer.DefaultImage).GetWriter();
            Assert.True(PixelType.UInt16.Info().WriteArray(writer, new Rectangle(0, 0, 16, 2), pixels, 0, 0, 0, 0));
            created.Save();
            Assert.True(Browser.DocumentHandler.closeDocument(created));
            Assert.True(BrowserUI.ActionManager.runAction(OpenFileAction.ID, null, m_file));
            return BrowserUI.ViewerManager.getActiveViewerContext().getStackViewModel().getScope();
        }

        private static Line3DGeometry Line(params Point3D[] points) => new Line3DGeometry(points.ToList());

        [Fact]
        public void ProfileAlongALine_ReadsThePixelsItCrosses_AtTheSamplingRate()
        {
            IImage5D image = OpenImage();
            Line3DGeometry line = Line(new Point3D(0, 0, 0), new Point3D(15, 0, 0));

            double[] everyPixel = ReadProfile.GetProfile(image, line.Bounds, line.Line, 0, 0, 0, -1);
            Assert.Equal(Enumerable.Range(0, 16).Select(i => i * 100.0), everyPixel);
            double[] fourSamples = ReadProfile.GetProfile(image, line.Bounds, line.Line, 0, 0, 0, 4);
            Assert.Equal(new[] { 0.0, 500, 1000, 1500 }, fourSamples);
            // The line is 15 pixels long, 7.5 µm in the image's pixel size.
            Assert.Equal(7.5, ReadProfile.GetLength3DinPixelSize(image, line.Line), 6);

            // The second row is dark; a line of a single point has no profile.
            Line3DGeometry dark = Line(new Point3D(2, 1, 0), new Point3D(5, 1, 0));
            Assert.All(ReadProfile.GetProfile(image, dark.Bounds, dark.Line, 0, 0, 0, -1), v => Assert.Equal(0.0, v));
            Line3DGeometry point = Line(new Point3D(3, 0, 0));
            Assert.Empty(ReadProfile.GetProfile(image, point.Bounds, point.Line, 0, 0, 0, -1));
        }

        [Fact]
        public void ExcelExport_WritesDistancesAndIntensitiesOfEachLine_PaddingShorterProfiles()
        {
            IImage5D image = OpenImage();
            Line3DGeometry first = Line(new Point3D(0, 0, 0), new Point3D(15, 0, 0));
            Line3DGeometry second = Line(new Point3D(4, 0, 0), new Point3D(7, 0, 0));
            // One series a line of the one channel, named as the profiler names them: the line,
            // its marker and the channel.
            var profiles = new ProfileExcelExport
            {
                series = new List<SeriesExcelExport>(),
                numberOfChannels = 1,
                numberOfGeometries = 2,
                xDisplayed = true,
                yDisplayed = true,
                unitSymbol = "µm",
            };
            foreach (var (name, line) in new[] { ("Line 1", first), ("Line 2", second) })
            {
                double[] values = ReadProfile.GetProfile(image, line.Bounds, line.Line, 0, 0, 0, -1);
                double length = ReadProfile.GetLength3DinPixelSize(image, line.Line);
                var series = new SeriesExcelExport { name = name + " [;;;]\0 Green" };
                for (int p = 0; p < values.Length; p++)
                {
                    series.xValue.Add(p * length / (values.Length - 1));
                    series.yValue.Add(values[p]);
                }
                profiles.series.Add(series);
            }

            // Nothing to export without the list of profiles.
            Assert.Throws<ArgumentNullException>(() => new IntensityProfilerDataSource(new ProfileExcelExport()));
            var job = new ExportJob(new ExportSettings { Filename = m_export, Format = ExportFormatTypes.ExcelXml, DataSource = new IntensityProfilerDataSource(profiles) });
            Assert.Equal(JobResult.Success, job.run(new NullProgressMonitor()));

            using (var stream = File.OpenRead(m_export))
            {
                ISheet sheet = new XSSFWorkbook(stream).GetSheetAt(0);
                string[][] rows = Enumerable.Range(0, sheet.LastRowNum + 1)
                    .Select(r => sheet.GetRow(r)?.Cells.Select(c => c.ToString()).ToArray() ?? new string[0]).ToArray();
                Assert.Equal(5, rows.Length);
                Assert.Equal("Sample 16", rows[0].Last());
                Assert.Equal(new[] { "Line 1 - Distances (in µm)", "0", "0.5", "1" }, rows[1].Take(4));
                Assert.Equal("7.5", rows[1].Last());
                Assert.Equal(new[] { "Line 1 - Green", "0", "100", "200" }, rows[2].Take(4));
                Assert.Equal("1500", rows[2].Last());
                // The shorter line's row runs as long as the first one's, filled up with 0.
                Assert.Equal(new[] { "Line 2 - Green", "400", "500", "600", "700", "0" }, rows[4].Take(6));
                Assert.Equal(17, rows[4].Length);
            }
        }
    }

    /// <summary>
    /// The profiler's export page alone, on hand-made profiles; it needs no host.
    /// </summary>
    public class IntensityProfileExportPageTests
    {
        [Fact]
        public void ExcelExport_KeepsEverySample_WhenALaterProfileIsLonger()
        {
            var profiles = new ProfileExcelExport
            {
                series = new List<SeriesExcelExport>(),
                numberOfChannels = 1,
                numberOfGeometries = 2,
                xDisplayed = true,
                yDisplayed = true,
                unitSymbol = "µm",
            };
            foreach (var (name, count) in new[] { ("Line 1", 2), ("Line 2", 4) })
            {
                var series = new SeriesExcelExport { name = name + " [;;;]\0 Green" };
                for (int p = 0; p < count; p++)
                {
                    series.xValue.Add(p);
                    series.yValue.Add(p * 10);
                }
                profiles.series.Add(series);
            }

            IDataPage page = new IntensityProfilerDataSource(profiles).GetPage(0);
            Assert.Equal(4, page.ColumnCount);
            // Row 3 holds the intensities of the second line.
            Assert.Equal(30.0, page.GetFloatValue(3, 3).Value);
        }
    }
}
