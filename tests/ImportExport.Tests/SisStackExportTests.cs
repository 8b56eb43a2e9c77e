using System;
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
    /// The SIS stack exporter the program lists among its exporters: it copies the region the
    /// user sets in its dialog, with the channels the view shows, into a new image stack.
    /// </summary>
    public class SisStackExportTests : IDisposable
    {
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "sisexport-" + Guid.NewGuid().ToString("N"));
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();

        public SisStackExportTests()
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

        [Fact]
        public void Exporter_CopiesTheRegionOfTheDialogAndTheShownChannelIntoANewStack()
        {
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = Path.Combine(m_folder, "preferences.xml"), EnabledPlugins = new[] { "sisstackexporter" } },
                AppDomain.CurrentDomain.BaseDirectory);
            Browser.DocumentHandler.ImageContainerFactory = stack => new SisImageContainer(stack);
            Exporter exporter = BrowserUI.ExporterRegistry.getExporters().FirstOrDefault(e => e.GetType().FullName == "sisstackexporter.SisStackExporter");
            Assert.NotNull(exporter);

            var scope = new ScopeDescription("scope1", 2, PixelType.UInt16, 1, 1, new Rectangle(0, 0, 4, 3));
            Document source = Browser.DocumentHandler.createDocument(Path.Combine(m_folder, "source.sis"), new StackDescription(scope));
            IPixelWriter2D writer = source.ImageContainer.DefaultImage.GetWriter2D();
            for (int c = 0; c < 2; c++)
                Assert.True(writer.WriteArray(new Rectangle(0, 0, 4, 3), Enumerable.Range(0, 12).Select(i => (ushort)(100 * c + i)).ToArray(), 0, 0, 0, c));
            ViewerContext viewer = BrowserUI.ViewerManager.openViewer(source);
            // The view shows only the second channel: that is the one exported.
            ((StackViewModel)viewer.getViewModel()).setChannelVisible(0, false);
            string target = Path.Combine(m_folder, "part.sis");

            // The user sets the file and a 2 x 2 region at (1, 1), then OK.
            var dialogs = new System.Collections.Generic.List<string>();
            var user = new System.Threading.Timer(_ =>
            {
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible && f.Tag == null);
                if (form == null)
                    return;
                form.Tag = "seen";
                lock (dialogs)
                    dialogs.Add(form.GetType().Name + " " + form.Text + string.Concat(Controls(form).Select(c => " | " + c.Text)));
                form.BeginInvoke(new Action(() =>
                {
                    if (form is SisStackExporterDialog dialog)
                    {
                        dialog.FileName = target;
                        var numbers = Controls(dialog).OfType<NumericUpDown>().ToArray();
                        numbers[0].Value = 1; numbers[1].Value = 1; numbers[2].Value = 2; numbers[3].Value = 2;
                        dialog.AcceptButton.PerformClick();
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
                while (DateTime.Now < end && (Browser.JobManager.getAllJobs().Any() || !File.Exists(target)))
                    Thread.Sleep(100);
                Thread.Sleep(500);
            }
            finally
            {
                user.Dispose();
            }

            Assert.True(dialogs.Count == 1 && dialogs[0].StartsWith("SisStackExporterDialog"), string.Join("\n", dialogs));
            Document result = Browser.DocumentHandler.getOpenDocuments().FirstOrDefault(d => string.Equals(Path.GetFullPath(d.getFilePath()), target, StringComparison.Ordinal));
            Assert.NotNull(result);
            IImage5D image = result.ImageContainer.DefaultImage;
            Assert.Equal(new Size(2, 2), image.Bounds.Bounds2D.Size);
            Assert.Equal(1, image.Bounds.SizeC);
            var read = new ushort[4];
            Assert.True(image.Get2D().ReadArray(image.Bounds.Bounds2D, image.Bounds.Bounds2D, read, 0, 0, 0));
            // Second channel, pixels (1,1) (2,1) (1,2) (2,2) of the 4-wide source: 100 + 5, 6, 9, 10.
            Assert.Equal(new ushort[] { 105, 106, 109, 110 }, read);
        }

        private static System.Collections.Generic.IEnumerable<Control> Controls(Control parent)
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
