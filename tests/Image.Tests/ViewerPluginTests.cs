using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using calnera;
using calnera.browser;
using calnera.browser.preferences;
using calnera.browser.scalebar;
using calnera.ImageAbstraction;
using calnera.ImageAbstraction.Sis;
using calnera.vision.launcher;
using calneraPro;
using imagecore.interop;
using infoview.commands;
using metadataviewer;
using metadataviewer.document;
using NPOI.XWPF.UserModel;
using Xunit;
using Document = calnera.browser.Document;

namespace Image.Tests
{
    /// <summary>
    /// The viewer plug-ins on an image opened through File/Open: the intensity profile, the
    /// audit trail of the info viewer's edits, the snapshot manager and the scale bar.
    /// </summary>
    [Collection("Host")]
    public class ViewerPluginTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "viewers-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "viewers-tests-" + Guid.NewGuid() + ".xml");
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();

        public void Dispose()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                form.Close();
            foreach (Viewer viewer in BrowserUI.ViewerManager.getViewers())
                BrowserUI.ViewerManager.closeViewer(viewer);
            foreach (Document document in Browser.DocumentHandler.getOpenDocuments())
                Browser.DocumentHandler.closeDocument(document);
            m_launcher.Shutdown();
            File.Delete(m_file);
            File.Delete(Path.ChangeExtension(m_file, ".objects"));
            File.Delete(m_preferencesFile);
        }

        /// <summary>
        /// Starts the host, writes a 16x2 image whose first row rises by 100 per pixel (pixels of
        /// 0.5 µm) and opens it through File/Open; returns the viewer context showing it.
        /// </summary>
        private ViewerContext OpenImage()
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
            return BrowserUI.ViewerManager.getActiveViewerContext();
        }

        private static IEnumerable<Control> AllControls(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control grandChild in AllControls(child))
                    yield return grandChild;
            }
        }

        [Fact]
        public void ProfilePlot_IsOfferedWhileADocumentIsShown()
        {
            // The profile window itself builds on the WinForms chart, which Mono ships as a
            // skeleton (Chart.BeginInit throws): here only its action is checked.
            ViewerContext viewerContext = OpenImage();
            UIContributionInfo action = BrowserUI.ActionManager.getAction("intensityProfiler");
            Assert.Equal("Profile Plot", action.label);
            Assert.True(BrowserUI.ActionManager.isEnabled(action, viewerContext));
            Assert.False(BrowserUI.ActionManager.isEnabled(action, new ViewerContext()));
        }

        [Fact]
        public void PlaneOffsetEdit_IsInTheAuditTrail_AndItsWordExport()
        {
            ViewerContext viewerContext = OpenImage();
            Document document = viewerContext.getDocument();
            var image = (SisImage5D)document.ImageContainer.DefaultImage;

            Assert.True(Browser.ExecuteCommand(new EditPlaneOffsetCommand(document, image.Scope, 3, 4)));
            Assert.Equal(new Point(3, 4), image.Scope.BoundingRectangle.Location);

            var handler = new AuditTrailEntryHandler(document.TryGetImageStack());
            AuditTrailEntry entry = handler.getEntryById(handler.getEntryIds().Last());
            Assert.Equal("Set X/Y Offset for Image Set", entry.Operation);
            Assert.Contains(entry.ChangedValues, c => c.Name == "Position" && c.OldValue == "(0,0)" && c.NewValue == "(3,4)");

            var docx = new XWPFDocument();
            AuditTrailExport.WriteEntry(entry, docx, new AuditTrailExportSettings { ExportUserName = true, ExportTime = false, ExportDetails = true });
            string[] paragraphs = docx.Paragraphs.Select(p => p.Text).ToArray();
            Assert.Equal("Set X/Y Offset for Image Set", paragraphs[0]);
            Assert.Equal("User name: " + entry.User, paragraphs[1]);
            XWPFTable changes = docx.Tables.Last();
            Assert.Equal(new[] { "Position", "(0,0)", "(3,4)" }, changes.Rows[1].GetTableCells().Select(c => c.GetText()).ToArray());
        }

        [Fact]
        public void AuditTrailExportDialog_ProposesAWordFileNamedAfterTheDocument()
        {
            ViewerContext viewerContext = OpenImage();
            using (var dialog = new calnera.browser.AuditTrailExportDialog { Document = viewerContext.getDocument() })
            {
                string proposed = dialog.Settings.TargetFileName;
                Assert.StartsWith(Path.GetFileNameWithoutExtension(m_file) + " - Audit Trail ", Path.GetFileName(proposed));
                Assert.EndsWith(".docx", proposed);

                // A file in a folder that does not exist cannot be exported to; one in an existing folder can.
                TextBox fileName = AllControls(dialog).OfType<TextBox>().Single();
                fileName.Text = Path.Combine(Path.GetTempPath(), "no-such-folder-" + Guid.NewGuid().ToString("N"), "trail.docx");
                Assert.False(((Control)dialog.AcceptButton).Enabled);
                fileName.Text = Path.Combine(Path.GetTempPath(), "trail-" + Guid.NewGuid().ToString("N"));
                Assert.True(((Control)dialog.AcceptButton).Enabled);
            }
        }

        [Fact]
        public void SnapshotManager_RestoresTheSelectedRestorePoint()
        {
            ViewerContext viewerContext = OpenImage();
            Document document = viewerContext.getDocument();
            IImage5D image = document.ImageContainer.DefaultImage;
            RestorePoint before = document.RestorePointManager.Create("before", "the rising row");
            IPixelWriter2D writer = ((IPixelAccessorFactory)image).GetWriter();
            Assert.True(PixelType.UInt16.Info().WriteArray(writer, new Rectangle(0, 0, 16, 2), new ushort[32], 0, 0, 0, 0));

            using (var form = new Form())
            using (var manager = new SnapshotManagerControl(document) { Dock = DockStyle.Fill })
            {
                form.Controls.Add(manager);
                form.Show();
                ListView list = AllControls(manager).OfType<ListView>().Single();
                ListViewItem item = Assert.Single(list.Items.Cast<ListViewItem>());
                Assert.Equal("before", item.Text);

                item.Selected = true;
                Button restore = AllControls(manager).OfType<Button>().Single(b => b.Text.StartsWith("Restore"));
                Assert.True(restore.Enabled);
                restore.PerformClick();
                DateTime end = DateTime.Now.AddSeconds(10);
                while ((Browser.JobManager.getAllJobs().Any() || viewerContext.getDocument() == null) && DateTime.Now < end)
                {
                    Application.DoEvents();
                    Thread.Sleep(20);
                }
            }

            // The viewer shows the document again, with the pixels as they were at the restore point.
            Assert.Same(document, viewerContext.getDocument());
            var read = new ushort[32];
            IImage5D restored = document.ImageContainer.DefaultImage;
            Assert.True(PixelType.UInt16.Info().ReadArray(((IPixelAccessorFactory)restored).GetReader(), new Rectangle(0, 0, 16, 2), new Rectangle(0, 0, 16, 2), read, 0, 0, 0, 0));
            Assert.Equal(1500, read[15]);
            Assert.Contains(document.RestorePointManager.GetRestorePoints(), p => p.Id == before.Id);
        }

        [Fact]
        public void SnapshotManager_RestoresOnlyASingleSelection_AndShowsItsDescription()
        {
            ViewerContext viewerContext = OpenImage();
            Document document = viewerContext.getDocument();
            document.RestorePointManager.Create("first", "one");
            document.RestorePointManager.Create("second", "two");

            using (var form = new Form())
            using (var manager = new SnapshotManagerControl(document) { Dock = DockStyle.Fill })
            {
                form.Controls.Add(manager);
                form.Show();
                ListView list = AllControls(manager).OfType<ListView>().Single();
                Button restore = AllControls(manager).OfType<Button>().Single(b => b.Text.StartsWith("Restore"));
                Button delete = AllControls(manager).OfType<Button>().Single(b => b.Text.StartsWith("Delete"));
                TextBox description = AllControls(manager).OfType<TextBox>().Single();
                Assert.Equal(2, list.Items.Count);

                list.Items.Cast<ListViewItem>().Single(i => i.Text == "second").Selected = true;
                Assert.True(restore.Enabled);
                Assert.Equal("two", description.Text);

                foreach (ListViewItem item in list.Items)
                    item.Selected = true;
                Assert.False(restore.Enabled);
                Assert.True(delete.Enabled);
                Assert.Equal(string.Empty, description.Text);
            }
        }

        [Fact]
        public void Scalebar_MovesWhereItsPreferencePagePutsIt()
        {
            ViewerContext viewerContext = OpenImage();
            PixelSize pixelSize = viewerContext.getStackViewModel().getScope().PixelSize;
            using (var scalebar = new Scalebar { ScalebarHUDExtent = new Size(800, 600) })
            {
                scalebar.Draw(pixelSize.X, 800);
                Assert.Equal(ScalebarPosition.BOTTOM_RIGHT, scalebar.Position);

                PreferencePage page = BrowserUI.PreferencePageRegistry.findPreferencePage("Viewers/Scalebar");
                Control options = page.getPreferencePageControl();
                ComboBox position = AllControls(options).OfType<ComboBox>().First();
                position.SelectedItem = position.Items.Cast<object>().Single(i => i.ToString() == ScalebarPosition.TOP_LEFT.GetDescription());
                page.onPreferencePageApply();
                page.onPreferencePageClose();

                Assert.Equal(ScalebarPosition.TOP_LEFT, scalebar.Position);
                scalebar.Draw(pixelSize.X, 800);
                Assert.Equal(new Point(10, 10), scalebar.GetHUDPosition());
            }
        }
    }
}
