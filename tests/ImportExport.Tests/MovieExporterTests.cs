using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using calnera;
using calnera.browser;
using calnera.ImageAbstraction;
using calnera.ImageAbstraction.Sis;
using calnera.vision.launcher;
using calneraPro;
using ffmpegwrapper;
using Xunit;

namespace ImportExport.Tests
{
    /// <summary>
    /// The movie exporter (108) the program lists among its exporters: its dialog, then the
    /// "Exporting video" job rendering each time point through the video renderer.
    /// </summary>
    public class MovieExporterTests : IDisposable
    {
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "movie-" + Guid.NewGuid().ToString("N"));
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();

        public MovieExporterTests()
        {
            Directory.CreateDirectory(m_folder);
        }

        public void Dispose()
        {
            foreach (Document document in Browser.DocumentHandler.getOpenDocuments())
                Browser.DocumentHandler.closeDocument(document);
            m_launcher.Shutdown();
            try { Directory.Delete(m_folder, true); } catch (IOException) { }
        }

        /// <summary>
        /// Starts the program with the movie exporter, opens a 4 x 2 image set with three time
        /// points and runs the exporter; the user picks the format (by codec name), the file,
        /// then Finish. Returns the dialogs seen.
        /// </summary>
        private List<string> Export(string codecName, string target)
        {
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = Path.Combine(m_folder, "preferences.xml"), EnabledPlugins = new[] { "calnera.browser.avi_exporter" } },
                AppDomain.CurrentDomain.BaseDirectory);
            Browser.DocumentHandler.ImageContainerFactory = stack => new SisImageContainer(stack);
            Exporter exporter = BrowserUI.ExporterRegistry.getExporters().FirstOrDefault(e => e.ToString() == "Movie Exporter");
            Assert.NotNull(exporter);

            var scope = new ScopeDescription("scope1", 1, PixelType.UInt8, 3, 1, new Rectangle(0, 0, 4, 2));
            Document source = Browser.DocumentHandler.createDocument(Path.Combine(m_folder, "source.sis"), new StackDescription(scope));
            IPixelWriter2D writer = source.ImageContainer.DefaultImage.GetWriter2D();
            for (int t = 0; t < 3; t++)
                Assert.True(writer.WriteArray(new Rectangle(0, 0, 4, 2), Enumerable.Range(0, 8).Select(i => (byte)(30 * t + i)).ToArray(), 0, t, 0, 0));
            ViewerContext viewer = BrowserUI.ViewerManager.openViewer(source);

            var dialogs = new List<string>();
            var user = new System.Threading.Timer(_ =>
            {
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible && f.Tag == null);
                if (form == null)
                    return;
                form.Tag = "seen";
                lock (dialogs)
                    dialogs.Add(form.GetType().Name + " " + form.Text);
                form.BeginInvoke(new Action(() =>
                {
                    if (form.GetType().Name == "AviExporterDialog")
                    {
                        ComboBox formats = Controls(form).OfType<ComboBox>().First(c => c.Items.OfType<VideoFormat>().Any());
                        formats.SelectedItem = formats.Items.OfType<VideoFormat>().First(f => f.Codec.Name == codecName);
                        Controls(form).OfType<TextBox>().First(c => c.Name == "textBoxFilename").Text = target;
                        form.AcceptButton.PerformClick();
                    }
                    else
                    {
                        form.Close();
                    }
                }));
            }, null, 200, 200);
            try
            {
                exporter.run(viewer);
                DateTime end = DateTime.Now.AddSeconds(60);
                while (DateTime.Now < end && Browser.JobManager.getAllJobs().Any())
                    Thread.Sleep(100);
                Thread.Sleep(300);
            }
            finally
            {
                user.Dispose();
            }
            return dialogs;
        }

        [Fact]
        public void MovieExporter_WritesEveryTimePointAsMpeg4Video()
        {
            string target = Path.Combine(m_folder, "movie.mp4");

            List<string> dialogs = Export("MPEG4", target);

            Assert.True(dialogs.Count == 1 && dialogs[0].StartsWith("AviExporterDialog"), string.Join("\n", dialogs));
            Assert.True(File.Exists(target), string.Join(", ", Directory.GetFiles(m_folder).Select(Path.GetFileName)));
            var ffprobe = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("ffprobe",
                "-v error -count_frames -show_entries stream=codec_name,width,height,nb_read_frames -of csv=p=0 \"" + target + "\"")
                { UseShellExecute = false, RedirectStandardOutput = true });
            // codec, size of the image set ("Auto" resolution), one frame a time point
            Assert.Equal("mpeg4,4,2,3", ffprobe.StandardOutput.ReadToEnd().Trim());
        }

        [Fact]
        public void MovieExporter_WithAFormatTheEncoderRefuses_WritesNothing()
        {
            string target = Path.Combine(m_folder, "movie.mp4");

            List<string> dialogs = Export("H264", target);

            Assert.True(dialogs.Count == 1 && dialogs[0].StartsWith("AviExporterDialog"), string.Join("\n", dialogs));
            Assert.False(File.Exists(target));
        }

        private static IEnumerable<Control> Controls(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control grandChild in Controls(child))
                    yield return grandChild;
            }
        }
    }
}
