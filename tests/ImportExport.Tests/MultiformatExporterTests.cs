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
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.features;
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
            return Export(user, new Size(4, 2), 2, null);
        }

        /// <summary>
        /// The same with an image set of the given size and time points (values 100 * t + pixel
        /// index), the object store plug-in too when prepare is given: prepare gets the document
        /// before the viewer opens.
        /// </summary>
        private List<string> Export(Action<Form> user, Size size, int frames, Action<Document> prepare)
        {
            string[] plugins = prepare == null
                ? new[] { "calnera.browser.multiformatexporter" }
                : new[] { "calnera.browser.multiformatexporter", "calnera.objectstore.integration" };
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = Path.Combine(m_folder, "preferences.xml"), EnabledPlugins = plugins },
                AppDomain.CurrentDomain.BaseDirectory);
            Browser.DocumentHandler.ImageContainerFactory = stack => new SisImageContainer(stack);
            Exporter exporter = BrowserUI.ExporterRegistry.getExporters().FirstOrDefault(e => e.ToString() == "Multiformat Exporter");
            Assert.NotNull(exporter);

            var scope = new ScopeDescription("scope1", 1, PixelType.UInt8, frames, 1, new Rectangle(Point.Empty, size));
            Document source = Browser.DocumentHandler.createDocument(Path.Combine(m_folder, "source.sis"), new StackDescription(scope));
            IPixelWriter2D writer = source.ImageContainer.DefaultImage.GetWriter2D();
            for (int t = 0; t < frames; t++)
                Assert.True(writer.WriteArray(new Rectangle(Point.Empty, size), Enumerable.Range(0, size.Width * size.Height).Select(i => (byte)(100 * t + i)).ToArray(), 0, t, 0, 0));
            prepare?.Invoke(source);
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
        public void MultiformatExporter_DrawsTheStoredObjectsOverTheImage()
        {
            string target = Path.Combine(m_folder, "objects.png");

            Export(form =>
            {
                Controls(form).OfType<ComboBox>().Single(c => c.Name == "comboBoxFormat").SelectedItem = "Portable Network Graphics";
                Controls(form).OfType<TextBox>().Single(c => c.Name == "textBoxFilename").Text = target;
                Controls(form).OfType<CheckBox>().Single(c => c.Name == "m_objects").Checked = true; // overlay: objects
                form.AcceptButton.PerformClick();
            }, new Size(16, 12), 1, document =>
            {
                // a dark image with a region object of 6 x 5 pixels at (5, 4)
                Assert.True(document.ImageContainer.DefaultImage.GetWriter2D().WriteArray(new Rectangle(0, 0, 16, 12), new byte[16 * 12], 0, 0, 0, 0));
                var create = new CreateRegionCommand(document, new Rectangle(5, 4, 6, 5), 0, 0);
                create.SetScope(document.GetObjectStoreFactory(false).GetScopeID(document.ImageContainer.DefaultImage));
                Assert.True(document.executeCommand(create));
            });

            Assert.True(File.Exists(target));
            using (var image = new Bitmap(target))
            {
                // the figure's dashed outline along the region's edges (x 5..10, y 4..8); the dark
                // image stays dark away from it
                var lit = new List<Point>();
                for (int y = 0; y < image.Height; y++)
                    for (int x = 0; x < image.Width; x++)
                        if (image.GetPixel(x, y).GetBrightness() > 0.2f)
                            lit.Add(new Point(x, y));
                Assert.NotEmpty(lit);
                Assert.All(lit, p => Assert.True(new Rectangle(3, 2, 10, 9).Contains(p) && !new Rectangle(7, 6, 2, 1).Contains(p), p.ToString()));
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
