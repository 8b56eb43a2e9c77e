using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using calnera;
using calnera.analysis.binaryImageToImage.operations;
using calnera.analysis.core;
using calnera.browser;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.processing.settings;
using calnera.vision.launcher;
using calneraPro;
using Xunit;
using ChannelSettings = calnera.analysis.binaryImageToImage.operations.ChannelSettings;

namespace AnalysisUI.Tests
{
    /// <summary>
    /// The background correction job of the image filter UI, in place on a two-channel document of
    /// the started host: the corrected channel has the constant background subtracted, the kept
    /// channel is copied through unchanged.
    /// </summary>
    public class BackgroundCorrectionJobTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "bgcorr-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "bgcorr-tests-" + Guid.NewGuid() + ".xml");
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();

        public void Dispose()
        {
            foreach (Document document in Browser.DocumentHandler.getOpenDocuments())
                Browser.DocumentHandler.closeDocument(document);
            m_launcher.Shutdown();
            foreach (var file in new[] { m_file, m_preferencesFile })
                File.Delete(file);
        }

        [Fact]
        public void InPlaceCorrectionSubtractsTheThresholdAndKeepsTheOtherChannel()
        {
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile }, AppDomain.CurrentDomain.BaseDirectory);
            var bounds = new Rectangle(0, 0, 16, 16);
            Document document = Browser.DocumentHandler.createDocument(m_file, new StackDescription(new ScopeDescription("scope1", 2, PixelType.UInt8, 1, 1, bounds)));
            var scope = document.TryGetImageStack().DefaultScope;
            var ch0 = new byte[16 * 16];
            var ch1 = new byte[16 * 16];
            for (int i = 0; i < ch0.Length; i++)
            {
                ch0[i] = (byte)(i % 16 < 8 ? 50 : 200);
                ch1[i] = (byte)(i % 7 * 30);
            }
            Assert.True(scope.WriteChannelData(ch0, bounds, 0, 0, 0));
            Assert.True(scope.WriteChannelData(ch1, bounds, 0, 0, 1));

            var settings = new BackgroundSubtractionDialogSettings
            {
                Input = StorageFactory.CreateReadonlyVoxelStorage(document, document.ImageContainer.DefaultImage),
                Channels = new List<ChannelSettings>
                {
                    new ChannelSettings { InputChannel = 0, OutputChannel = 0, Action = ChannelAction.Correct },
                    new ChannelSettings { InputChannel = 1, OutputChannel = 1, Action = ChannelAction.Keep },
                },
                Mode = BackgroundSubtractionOutputMode.Inplace,
                MethodSettings = new BackgroundCorrectionSettings
                {
                    CorrectionMethod = ImageCorrectionMethod.Manual,
                    ConstantInput = true,
                    Threshold = 50,
                    SubtractionMethod = SubtractionType.PreserveBright,
                    MaintainColorRange = true,
                },
            };
            var output = StorageFactory.CreateReadWriteVoxelStorage(document, document.ImageContainer.DefaultImage.Id, null);
            var job = new BackgroundCorrectionJob();
            job.SetInputOutput(settings, output);

            Assert.Equal(JobResult.JOB_FINISHED, job.run(new NullProgressMonitor()));

            var read0 = new byte[16 * 16];
            var read1 = new byte[16 * 16];
            Assert.True(scope.ReadChannelData(bounds, bounds, read0, 0, 0, 0));
            Assert.True(scope.ReadChannelData(bounds, bounds, read1, 0, 0, 1));
            Assert.Equal(0, read0[3]);
            Assert.Equal(150, read0[12]);
            Assert.Equal(ch1, read1);
        }
    }
}
