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
using Xunit;

namespace ImportExport.Tests
{
    /// <summary>
    /// The multiformat exporter (112) the program lists among its exporters: its dialog, then the
    /// "Multiformat Exporter" job writing one image file per time point (image sequence).
    /// </summary>
    public class MultiformatExporterTests : IDisposable
    {
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "multiformat-" + Guid.NewGuid().ToString("N"));
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();

        public MultiformatExporterTests()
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
        /// Starts the program with the multiformat exporter, opens a 4 x 2 image set with two time
        /// points (values 0..7 and 100..107) and runs the exporter; the dialog is handed to the
        /// user action. Returns the dialogs seen.
        /// </summary>
        private List<string> Export(Action<Form> user)
        {
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = Path.Combine(m_folder, "preferences.xml"), EnabledPlugins = new[] { "calnera.browser.multiformatexporter" } },
                AppDomain.CurrentDomain.BaseDirectory);
            Browser.DocumentHandler.ImageContainerFactory = stack => new SisImageContainer(stack);
            Exporter exporter = BrowserUI.ExporterRegistry.getExporters().FirstOrDefault(e => e.ToString() == "Multiformat Exporter");
            Assert.NotNull(exporter);

            var scope = new ScopeDescription("scope1", 1, PixelType.UInt8, 2, 1, new Rectangle(0, 0, 4, 2));
            Document source = Browser.DocumentHandler.createDocument(Path.Combine(m_folder, "source.sis"), new StackDescription(scope));
            IPixelWriter2D writer = source.ImageContainer.DefaultImage.GetWriter2D();
            for (int t = 0; t < 2; t++)
                Assert.True(writer.WriteArray(new Rectangle(0, 0, 4, 2), Enumerable.Range(0, 8).Select(i => (byte)(100 * t + i)).ToArray(), 0, t, 0, 0));
            ViewerContext viewer = BrowserUI.ViewerManager.openViewer(source);

            var dialogs = new List<string>();
            var timer = new System.Threading.Timer(_ =>
            {
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible && f.Tag == null);
                if (form == null)
                    return;
                form.Tag = "seen";
                lock (dialogs)
                    dialogs.Add(form.GetType().Name + " " + form.Text);
                form.BeginInvoke(new Action(() =>
                {
                    if (form.GetType().Name == "MultiformatExporterDialog")
                        user(form);
                    else
                        form.Close();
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
                timer.Dispose();
            }
            return dialogs;
        }

        [Fact]
        public void MultiformatExporter_WritesOnePngPerTimePointOfTheImageSet()
        {
            string target = Path.Combine(m_folder, "export.png");

            List<string> dialogs = Export(form =>
            {
                ComboBox formats = Controls(form).OfType<ComboBox>().Single(c => c.Name == "comboBoxFormat");
                formats.SelectedItem = "Portable Network Graphics";
                Controls(form).OfType<TextBox>().Single(c => c.Name == "textBoxFilename").Text = target;
                form.AcceptButton.PerformClick();
            });

            Assert.True(dialogs.Count == 1 && dialogs[0].StartsWith("MultiformatExporterDialog"), string.Join("\n", dialogs));
            Assert.Equal(new[] { "export_T1.png", "export_T2.png", "source.sis" },
                Directory.GetFiles(m_folder).Select(Path.GetFileName).Where(n => !n.StartsWith("preferences")).OrderBy(n => n).ToArray());
            using (var first = new Bitmap(Path.Combine(m_folder, "export_T1.png")))
            using (var second = new Bitmap(Path.Combine(m_folder, "export_T2.png")))
            {
                Assert.Equal(new Size(4, 2), first.Size);
                // the second time point holds the brighter values
                Assert.True(second.GetPixel(3, 1).GetBrightness() > first.GetPixel(3, 1).GetBrightness());
            }
        }

        [Fact]
        public void Dialog_WithoutASelection_OffersNoSelectedRegion()
        {
            bool? regionEnabled = null;

            Export(form =>
            {
                regionEnabled = Controls(form).OfType<RadioButton>().Single(c => c.Name == "radioButtonUseRegion").Enabled;
                form.CancelButton.PerformClick();
            });

            Assert.False(regionEnabled);
            Assert.Empty(Directory.GetFiles(m_folder, "export*"));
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
