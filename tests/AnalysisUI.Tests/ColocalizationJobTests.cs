using System;
using System.Drawing;
using System.IO;
using calnera;
using calnera.browser;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.vision.launcher;
using calneraPro;
using Colocalization.data;
using Colocalization.filter;
using ExcelExport;
using Xunit;

namespace AnalysisUI.Tests
{
    /// <summary>
    /// The correlation statistics job of the Colocalization plug-in on a two-channel document of
    /// the started host: the channels read plane by plane into the scattergram, the coefficients
    /// exported to a text table.
    /// </summary>
    public class ColocalizationJobTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "coloc-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly string m_export = Path.Combine(Path.GetTempPath(), "coloc-" + Guid.NewGuid().ToString("N") + ".csv");
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "coloc-tests-" + Guid.NewGuid() + ".xml");
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();

        public void Dispose()
        {
            foreach (Document document in Browser.DocumentHandler.getOpenDocuments())
                Browser.DocumentHandler.closeDocument(document);
            m_launcher.Shutdown();
            foreach (var file in new[] { m_file, m_export, m_preferencesFile })
                File.Delete(file);
        }

        [Theory]
        [InlineData(false, "1")]
        [InlineData(true, "-1")]
        public void StatisticsJobGivesPearsonOfTheTwoChannels(bool opposite, string pearson)
        {
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile }, AppDomain.CurrentDomain.BaseDirectory);
            var bounds = new Rectangle(0, 0, 32, 32);
            Document document = Browser.DocumentHandler.createDocument(m_file, new StackDescription(new ScopeDescription("scope1", 2, PixelType.UInt8, 1, 1, bounds)));
            var image = document.TryGetImageStack().DefaultScope;
            var ch1 = new byte[32 * 32];
            var ch2 = new byte[32 * 32];
            for (int i = 0; i < ch1.Length; i++)
            {
                ch1[i] = (byte)(i % 32 < 16 ? 20 : 220);
                ch2[i] = opposite ? (byte)(240 - ch1[i]) : ch1[i];
            }
            Assert.True(image.WriteChannelData(ch1, bounds, 0, 0, 0));
            Assert.True(image.WriteChannelData(ch2, bounds, 0, 0, 1));

            var job = new StatisticsJob(document)
            {
                SourceRegion = new SourceRegion(document, document.ImageContainer.DefaultImage) { ChannelX = 0, ChannelY = 1, Z1 = 0, Z2 = 0, T1 = 0, T2 = 0 },
                Selection = ColocSelection.CreateDefault(),
                StatisticsMode = StatisticsModes.Scope,
                ExportFile = m_export,
                ExportFormat = ExportFormatTypes.CSV,
            };

            Assert.Equal(JobResult.OK, job.run(new NullProgressMonitor()));

            string[] lines = File.ReadAllLines(m_export);
            int column = Array.IndexOf(lines[0].Replace("\"", "").Split(','), "Pearson");
            Assert.True(column >= 0, lines[0]);
            Assert.Equal(pearson, lines[1].Replace("\"", "").Split(',')[column]);
        }
    }
}
