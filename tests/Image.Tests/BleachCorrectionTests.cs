using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using calnera;
using calnera.browser;
using calnera.browser.image;
using calnera.browser.jobs;
using calnera.datatransformation.bleachcorrection;
using calnera.ImageAbstraction;
using calnera.vision.launcher;
using calneraPro;
using Xunit;
using ChannelSettings = calnera.datatransformation.bleachcorrection.ChannelSettings;

namespace Image.Tests
{
    /// <summary>Bleach correction of a fading time series, run as its command.</summary>
    [Collection("Host")]
    public class BleachCorrectionTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "bleach-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "bleach-tests-" + Guid.NewGuid() + ".xml");
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();

        public void Dispose()
        {
            foreach (Document document in Browser.DocumentHandler.getOpenDocuments())
                Browser.DocumentHandler.closeDocument(document);
            m_launcher.Shutdown();
            File.Delete(m_file);
            File.Delete(m_preferencesFile);
        }

        /// <summary>One channel of 2x1 pixels whose intensity halves from time point to time point.</summary>
        private Document CreateFadingSeries()
        {
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile }, AppDomain.CurrentDomain.BaseDirectory);
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt16, 3, 1, new Rectangle(0, 0, 2, 1));
            Document document = Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));
            ScopeBasePtr ptr = document.TryGetImageStack().DefaultScope;
            Assert.True(ptr.WriteChannelData(new ushort[] { 100, 300 }, new Rectangle(0, 0, 2, 1), 0, 0, 0));
            Assert.True(ptr.WriteChannelData(new ushort[] { 50, 150 }, new Rectangle(0, 0, 2, 1), 1, 0, 0));
            Assert.True(ptr.WriteChannelData(new ushort[] { 25, 75 }, new Rectangle(0, 0, 2, 1), 2, 0, 0));
            return document;
        }

        private static BleachCorrectionSettings NewScopeSettings(Document document, BleachCorrectionJob job, int startFrame)
        {
            var input = new BleachCorrectionInput
            {
                Document = document,
                Scope = document.ImageContainer.DefaultImage,
                StartFrame = startFrame,
                ChannelSettings = new[] { new ChannelSettings { Channel = 0, Action = ChannelAction.Correct } }
            };
            return new BleachCorrectionSettings { Mode = BleachCorrectionOutputMode.NewScope, Input = input, OutputDocument = document, NewTargetScopeName = "Bleach corrected", Job = job };
        }

        [Fact]
        public void SimpleRatio_BringsEveryTimePointBackToTheFirstOnesMean_AndUndoRemovesTheImageSet()
        {
            Document document = CreateFadingSeries();
            var job = new BleachCorrectionSimpleRatioJob();
            var command = new BleachCorrectionCommand(NewScopeSettings(document, job, 0));

            bool finished = false;
            job.JobFinished += finishedJob => finished = true;
            Assert.True(Browser.ExecuteCommand(command));
            DateTime end = DateTime.Now.AddSeconds(20);
            while (!finished && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Thread.Sleep(100);

            Assert.Equal(JobResult.Completed, job.Result);
            Assert.Equal(2, document.ImageContainer.ImageCount);
            IImage5D corrected = job.Output.Scope;
            Assert.Equal("Bleach corrected", corrected.Name);
            ScopeBasePtr result = corrected.TryGetScope();
            for (int frame = 0; frame < 3; frame++)
            {
                var values = new ushort[2];
                Assert.True(result.ReadChannelData(new Rectangle(0, 0, 2, 1), new Rectangle(0, 0, 2, 1), values, frame, 0, 0));
                Assert.Equal(new ushort[] { 100, 300 }, values);
            }

            Assert.True(command.undo());
            Assert.Equal(1, document.ImageContainer.ImageCount);
        }

        [Fact]
        public void Correction_IsRefusedWhenNoTimePointFollowsTheStart()
        {
            Document document = CreateFadingSeries();
            var command = new BleachCorrectionCommand(NewScopeSettings(document, new BleachCorrectionSimpleRatioJob(), 2));

            Assert.False(command.execute());
            Assert.Equal(1, document.ImageContainer.ImageCount);
        }
    }
}
