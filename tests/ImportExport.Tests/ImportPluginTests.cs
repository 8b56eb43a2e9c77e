using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using BitMiracle.LibTiff.Classic;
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
    /// The import plug-in in the started program contributes File/Import... and takes the files
    /// dropped onto the program: a dropped TIFF is imported into a new document after the user
    /// confirms the import dialog.
    /// </summary>
    public class ImportPluginTests : IDisposable
    {
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "importplugin-" + Guid.NewGuid().ToString("N"));
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();

        public ImportPluginTests()
        {
            Directory.CreateDirectory(m_folder);
        }

        public void Dispose()
        {
            m_launcher.Shutdown();
            try { Directory.Delete(m_folder, true); } catch (IOException) { }
        }

        private string WriteTiff(string name)
        {
            string tif = Path.Combine(m_folder, name);
            using (Tiff tiff = Tiff.Open(tif, "w"))
            {
                tiff.SetField(TiffTag.IMAGEWIDTH, 4);
                tiff.SetField(TiffTag.IMAGELENGTH, 2);
                tiff.SetField(TiffTag.BITSPERSAMPLE, 8);
                tiff.SetField(TiffTag.SAMPLESPERPIXEL, 1);
                tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISBLACK);
                tiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
                tiff.WriteScanline(new byte[] { 1, 2, 3, 4 }, 0);
                tiff.WriteScanline(new byte[] { 5, 6, 7, 8 }, 1);
            }
            return tif;
        }

        private static Document Open(string file)
        {
            return Browser.DocumentHandler.getOpenDocuments().FirstOrDefault(d => string.Equals(Path.GetFullPath(d.getFilePath()), Path.GetFullPath(file), StringComparison.Ordinal));
        }

        private static string Texts(Control c)
        {
            return " | " + c.Text + string.Concat(c.Controls.Cast<Control>().Select(Texts));
        }

        [Fact]
        public void DroppedTiff_IsImportedThroughTheImportPlugin()
        {
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = Path.Combine(m_folder, "preferences.xml"), EnabledPlugins = new[] { "importhandler" } },
                AppDomain.CurrentDomain.BaseDirectory);
            Browser.DocumentHandler.ImageContainerFactory = stack => new SisImageContainer(stack);

            Assert.Contains(Browser.ExtensionRegistry.Plugins, p => p.GetType().FullName == "importhandler.ImportHandlerPlugin");
            Assert.Equal("File/ImportExport", BrowserUI.ActionManager.getAction("importhandler.importFileDialog")?.menubarPath);
            Assert.Contains(BrowserUI.ExtensionRegistry.FileDragDropRegistry.Handlers, h => h is importhandler.DragDropRequestHandler);

            string tif = WriteTiff("drop.tif");
            string notes = Path.Combine(m_folder, "notes.xyz");
            File.WriteAllText(notes, "no image");
            string target = Path.ChangeExtension(tif, ".sis");
            // The import dialog proposes the folder last imported into.
            Browser.LocationService.SetKnownPath(calnera.browser.runtime.KnownPaths.ImportTargetPath, m_folder);

            // The user confirms the import dialog the drop opens (its OK button).
            var shown = new System.Collections.Generic.List<string>();
            var confirm = new System.Threading.Timer(_ =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible);
                if (dialog == null || dialog.Tag as string == "confirmed")
                    return;
                dialog.Tag = "confirmed";
                lock (shown)
                    shown.Add(dialog.GetType().Name + Texts(dialog));
                dialog.BeginInvoke(new Action(() =>
                {
                    if (dialog.AcceptButton != null)
                        dialog.AcceptButton.PerformClick();
                    else
                        dialog.DialogResult = DialogResult.OK;
                }));
            }, null, 200, 200);
            try
            {
                BrowserUI.ExtensionRegistry.FileDragDropRegistry.HandleFileDropRequest(null, new[] { tif, notes });

                DateTime end = DateTime.Now.AddSeconds(60);
                // The import leaves the new document open, unsaved, as the import handler asks.
                while (DateTime.Now < end && !(Open(target) != null && !Browser.JobManager.getAllJobs().Any()))
                    Thread.Sleep(100);
            }
            finally
            {
                confirm.Dispose();
            }

            Assert.True(shown.Count == 1 && shown[0].StartsWith("ConfirmationDialog"), string.Join("\n", shown));
            Document document = Open(target);
            Assert.True(document != null, "no document: " + string.Join(",", Browser.DocumentHandler.getOpenDocuments().Select(d => d.getFilePath())));
            try
            {
                IImage5D image = document.ImageContainer.DefaultImage;
                Assert.Equal(new System.Drawing.Rectangle(0, 0, 4, 2), image.Bounds.Bounds2D);
                var read = new byte[8];
                Assert.True(image.Get2D().ReadArray(new System.Drawing.Rectangle(0, 0, 4, 2), new System.Drawing.Rectangle(0, 0, 4, 2), read, 0, 0, 0));
                Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, read);
            }
            finally
            {
                Browser.DocumentHandler.closeDocument(document);
            }
        }

        [Fact]
        public void TargetName_OfABareSourceName_LiesInTheWorkingFolder()
        {
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = Path.Combine(m_folder, "preferences.xml"), EnabledPlugins = new[] { "importhandler" } },
                AppDomain.CurrentDomain.BaseDirectory);
            // The target goes beside the source, but a bare name has no folder: the working folder
            // is taken instead of the drive root.
            calnera.browser.importexport.Preferences.UseSourceDirectory = true;

            string target = importhandler.Helpers.CreateTargetSisFilename("plate.tif");

            Assert.Equal(Path.GetFullPath(Path.Combine(Browser.LocationService.WorkingPath, "plate.sis")), Path.GetFullPath(target));
        }

        private static System.Collections.Generic.IEnumerable<ToolStripItem> MenuItems(Control c)
        {
            return (c.ContextMenuStrip?.Items.Cast<ToolStripItem>() ?? Enumerable.Empty<ToolStripItem>()).Concat(c.Controls.Cast<Control>().SelectMany(MenuItems));
        }

        [Fact]
        public void ImportDialog_ShowsTheFileInformation()
        {
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = Path.Combine(m_folder, "preferences.xml"), EnabledPlugins = new[] { "importhandler" } },
                AppDomain.CurrentDomain.BaseDirectory);
            Browser.LocationService.SetKnownPath(calnera.browser.runtime.KnownPaths.ImportTargetPath, m_folder);

            // The user picks "more options" / "show file information..." in the import dialog, closes
            // the file list, then cancels the import.
            var shown = new System.Collections.Generic.List<string>();
            var user = new System.Threading.Timer(_ =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                if (dialog == null || dialog.Tag as string == "seen")
                    return;
                dialog.Tag = "seen";
                lock (shown)
                    shown.Add(dialog.GetType().Name);
                dialog.BeginInvoke(new Action(() =>
                {
                    MenuItems(dialog).FirstOrDefault(i => i.Text == "show file information...")?.PerformClick();
                    dialog.DialogResult = DialogResult.Cancel;
                }));
            }, null, 200, 200);
            try
            {
                BrowserUI.ExtensionRegistry.FileDragDropRegistry.HandleFileDropRequest(null, new[] { WriteTiff("info.tif") });
                DateTime end = DateTime.Now.AddSeconds(30);
                while (DateTime.Now < end && (shown.Count < 2 || Application.OpenForms.Cast<Form>().Any(f => f.Modal && f.Visible)))
                    Thread.Sleep(100);
            }
            finally
            {
                user.Dispose();
            }

            Assert.Equal(new[] { "ConfirmationDialog", "DetailedFileInformations" }, shown);
        }
    }
}
