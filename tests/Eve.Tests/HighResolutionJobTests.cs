using System;
using calnera.browser.jobs;
using calnera.eve.model;
using calnera.eveviewer.bookmarks;
using calnera.eveviewer.core;
using calnera.eveviewer.highres;
using calnera.eveviewer.tools;
using calnera.ImageAbstraction;
using calnera.vision.launcher;
using calneraPro;
using Xunit;

namespace Eve.Tests
{
    /// <summary>The high-resolution image job of the started program (the scale bar takes the program's preferences).</summary>
    public class HighResolutionJobTests : IDisposable
    {
        private readonly string m_preferencesFile = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "eve-highres-" + Guid.NewGuid() + ".xml");
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();

        public void Dispose()
        {
            m_launcher.Shutdown();
            System.IO.File.Delete(m_preferencesFile);
        }

        [Fact]
        public void HighResolutionImageIsRenderedAtTheAskedSizeFromTheBookmarkWithoutVolumeRenderingLicence()
        {
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile, DisabledPlugins = new[] { "Eve.Tests" } },
                AppDomain.CurrentDomain.BaseDirectory);
            var model = new EveModel();
            var job = new HighResJob();
            job.Init(new Bookmark { RenderMode = calnera.eve.RenderMode.Volumetric, Timepoint = 0, Slice1 = new SliceProperties(), Slice2 = new SliceProperties(), Slice3 = new SliceProperties() },
                new HighResExportSettings { ImageSize = new System.Drawing.Size(320, 200), UiScaling = 1 },
                new OfflineScalebar(64, 0.5));
            job.InitEveCore(model, new ChannelMapping[0]);

            Assert.Equal(JobResult.Success, job.run(new NullProgressMonitor()));

            using (var bitmap = job.ReleaseBitmap())
                Assert.Equal(new System.Drawing.Size(320, 200), bitmap.Size);
            // Volume rendering is a licensed feature: the refused licence falls back to the maximum intensity projection.
            Assert.Equal(calnera.eve.RenderMode.MaximumIntensityProjection, model.RenderSettings.RenderMode);
            Assert.False(model.IsDataModelActive);
        }
    }
}
