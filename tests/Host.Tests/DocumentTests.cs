using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using calnera.browser.jobs;
using calnera.objectstoreui.data;
using calnera;
using calnera.browser;
using calnera.ImageAbstraction;
using imagecore.interop;
using imagecore.metadata;
using imagecore.license;
using Xunit;

namespace Host.Tests
{
    [Collection("Host")]
    public class DocumentTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "doc-" + Guid.NewGuid().ToString("N") + ".sis");

        public void Dispose()
        {
            foreach (var d in Browser.DocumentHandler.getOpenDocuments())
            {
                foreach (var l in Browser.DocumentHandler.getDocumentLocks(d))
                {
                    l.Release();
                }
                Browser.DocumentHandler.closeDocument(d);
            }
            File.Delete(m_file);
        }

        private static readonly ushort[] Pixels = { 1, 2, 3, 4, 500, 600, 700, 800, 65535, 0, 9, 10 };

        /// <summary>Writes a 4x3, 2-channel 16 bit image to m_file and closes it.</summary>
        private void MakeImage()
        {
            var scope = new ScopeDescription("scope1", 2, PixelType.UInt16, 1, 1, new Rectangle(0, 0, 4, 3));
            Document created = Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));
            ScopeBasePtr s = created.TryGetImageStack().DefaultScope;
            Assert.True(s.WriteChannelData(Pixels, new Rectangle(0, 0, 4, 3), 0, 0, 1));
            s.SetChannelName(1, "GFP");
            created.Save();
            Assert.True(Browser.DocumentHandler.closeDocument(created));
        }

        [Fact]
        public void OpenedImageShowsInViewerAndReadsBackItsPixels()
        {
            MakeImage();

            Document document = Browser.DocumentHandler.getDocumentForFile(m_file, true);
            var viewer = new ViewerContext();
            viewer.setDocument(document);
            Assert.Same(document, viewer.getDocument());
            Assert.Same(document, Browser.DocumentHandler.getDocumentForFile(m_file, true));

            ScopeBasePtr scope = viewer.getDocument().TryGetImageStack().DefaultScope;
            Assert.Equal("GFP", scope.GetChannelName(1));
            var read = new ushort[12];
            Assert.True(scope.ReadChannelData(new Rectangle(0, 0, 4, 3), new Rectangle(0, 0, 4, 3), read, 0, 0, 1));
            Assert.Equal(Pixels, read);

            // Opened read-only: writing is refused.
            Assert.Throws<InvalidOperationException>(() => scope.WriteChannelData(read, new Rectangle(0, 0, 4, 3), 0, 0, 0));
        }

        [Fact]
        public void ViewerKeepsDocumentOpenUntilItLetsGo()
        {
            MakeImage();
            Document document = Browser.DocumentHandler.getDocumentForFile(m_file, false);
            var viewer = new ViewerContext();
            viewer.setDocument(document);
            bool cancel = true;
            viewer.DocumentClosing += (s, e) => e.Cancel = cancel;

            Assert.False(Browser.DocumentHandler.closeDocument(document));
            Assert.True(Browser.DocumentHandler.isDocumentOpen(m_file));

            // A job lock alone also keeps it open.
            cancel = false;
            var jobLock = new DocumentLock(document) { Label = "job" };
            jobLock.Acquire();
            Assert.False(Browser.DocumentHandler.closeDocument(document));
            Assert.Null(viewer.getDocument());

            jobLock.Release();
            Assert.True(Browser.DocumentHandler.closeDocument(document));
            Assert.False(Browser.DocumentHandler.isDocumentOpen(m_file));
            Assert.Equal(ImageStackPtr.Zero, document.TryGetImageStack());
        }

        [Fact]
        public void ObjectsLoaderJobReadsTheOpenDocument_ShowsInTheMainWindowsStatusBar_AndHandsOverItsResult()
        {
            MakeImage();
            Document document = Browser.DocumentHandler.getDocumentForFile(m_file, true);
            var release = new ManualResetEventSlim();
            var finished = new ManualResetEventSlim();
            ushort[] handedOver = null;
            var job = new UIDocumentJob<ushort[]>(monitor =>
            {
                monitor.BeginTask("read", 2);
                var read = new ushort[12];
                document.TryGetImageStack().DefaultScope.ReadChannelData(new Rectangle(0, 0, 4, 3), new Rectangle(0, 0, 4, 3), read, 0, 0, 1);
                monitor.Worked(1);
                release.Wait(5000);
                return read;
            }, read => handedOver = read, document, this, new SelfConflictRule());
            job.JobFinished += j => finished.Set();

            using (var window = new BrowserWindow())
            {
                JobProgressStatus status = window.Controls.OfType<StatusStrip>().Single().Items.OfType<JobProgressStatus>().Single();
                Browser.JobManager.schedule(job);
                Assert.True(SpinWait.SpinUntil(() => status.ShownJob == job && job.ProgressMonitor.Percentage == 50, 5000));

                release.Set();
                Assert.True(finished.Wait(5000));
                Assert.True(SpinWait.SpinUntil(() => status.ShownJob == null, 5000));
            }
            Assert.Equal(JobResult.SUCCESS, job.Result);
            Assert.Equal(Pixels, handedOver);
            Assert.Empty(Browser.DocumentHandler.getDocumentLocks(document));
        }

        [Fact]
        public void ViewerTypeSwitchMakesNewViewModel()
        {
            ViewerFactory stackViewer = BrowserUI.ViewerManager.ViewerFactoryRegistry.getViewerFactory(ViewerManager.DefaultViewerId);
            var viewer = new ViewerContext();
            var events = "";
            viewer.ViewerTypeChanging += (s, e) => events += "changing:" + viewer.getViewerFactoryId() + ";";
            viewer.ViewerTypeChanged += (s, e) => events += "changed:" + viewer.getViewerFactoryId() + ";";

            viewer.setViewerFactory(stackViewer);
            StackViewModel first = viewer.getStackViewModel();
            Assert.Same(viewer, first.ViewModelEventHandler);
            viewer.setViewerFactory(null);

            Assert.NotSame(first, viewer.getViewModel());
            Assert.Equal("changing:;changed:stackviewmodule.viewer.2D;changing:stackviewmodule.viewer.2D;changed:;", events);
        }

        private class RenameChannel : calnera.browser.commands.UndoableCommand
        {
            private readonly string m_name;
            private string m_old;
            public RenameChannel(Document document, string name) : base(document) { m_name = name; }
            private ScopeBasePtr Scope => Document.TryGetImageStack().DefaultScope;
            public override bool IsModifying => true;
            public override bool execute() { m_old = Scope.GetChannelName(1); Scope.SetChannelName(1, m_name); return true; }
            public override bool undo() { Scope.SetChannelName(1, m_old); return true; }
            public override bool redo() { Scope.SetChannelName(1, m_name); return true; }
            public override string getDescription() => "Rename channel";
        }

        [Fact]
        public void DocumentCommandIsUndoneAndWrittenToTheAuditTrail()
        {
            MakeImage();
            Document document = Browser.DocumentHandler.getDocumentForFile(m_file, false);
            int changes = 0;
            document.CommandStackChanged += (s, e) => changes++;

            Assert.True(document.executeCommand(new RenameChannel(document, "RFP")));
            Assert.Equal("RFP", document.TryGetImageStack().DefaultScope.GetChannelName(1));
            Assert.Equal("Rename channel", Assert.Single(document.GetAuditTrail()).Operation);

            Assert.True(document.getCommandStack().undo());
            Assert.Equal("GFP", document.TryGetImageStack().DefaultScope.GetChannelName(1));
            Assert.Equal(2, changes);
        }

        [Fact]
        public void AddedScopeIsTakenBackAndRestoredThroughTheStack()
        {
            MakeImage();
            Document document = Browser.DocumentHandler.getDocumentForFile(m_file, false);
            var added = new calnera.browser.commands.ScopeBasePtrReference();

            // The id is taken: the new scope gets a unique one.
            Assert.True(Browser.ExecuteCommand(new calnera.browser.commands.AddScopeCommand(document, added, "scope1", PixelType.UInt8, 3)));
            Assert.Equal(2, document.TryGetImageStack().ScopeCount);
            Assert.NotEqual("scope1", added.ScopeId);
            Assert.Equal(3, added.ScopePtr.ChannelCount);

            Assert.True(document.getCommandStack().undo());
            Assert.Equal(1, document.TryGetImageStack().ScopeCount);
            Assert.True(added.ScopePtr.IsNull);
            Assert.Equal("GFP", document.TryGetImageStack().DefaultScope.GetChannelName(1));

            Assert.True(document.getCommandStack().redo());
            Assert.Equal(2, document.TryGetImageStack().ScopeCount);
            Assert.Equal(4, added.ScopePtr.GetPlaneRectangle(0, 0).Width);
        }

        private class Panel : IViewPanel
        {
            public int Closes;
            public string ViewPanelId => "test.panel";
            public Control ViewPanelControl => null;
            public void SubViewChanged(ViewerContext newSubViewer) { }
            public bool Close(bool force) { Closes++; return true; }
        }

        private class PanelDescriptor : ViewPanelDescriptor
        {
            public override IViewPanel CreateViewPanel(ViewerContext viewerContext) => new Panel();
        }

        private class PanelPlugin : calnera.browser.runtime.IPlugin, IViewPanelProvider
        {
            public object getExtensionObject(string extensionPointId) => this;
            public void registerViewPanels(ViewPanelRegistry registry) => registry.registerPanel(new PanelDescriptor { Id = "test.panel" });
        }

        [Fact]
        public void OpenedFileBecomesTheActiveViewer_WithItsViewPanelUntilTheViewerCloses()
        {
            MakeImage();
            Browser.ExtensionRegistry = new calnera.browser.runtime.ExtensionRegistry(new object[] { new PanelPlugin() });
            BrowserUI.InitContributions();
            var reference = new ViewerContextReference();
            ViewerContext disposing = null;
            BrowserUI.ViewerManager.ViewerContextDisposing += v => disposing = v;

            Assert.True(Browser.ExecuteCommand(Browser.CommandFactory.getOpenFileCommand(m_file, reference)));
            ViewerContext viewer = BrowserUI.ViewerManager.getActiveViewerContext();
            Assert.Same(reference.ViewerContext, viewer);
            Assert.Same(viewer, BrowserUI.ViewerManager.getActiveViewer().getViewerContext());
            Assert.Equal(Path.GetFullPath(m_file), viewer.getDocument().getFilePath());

            var panel = (Panel)BrowserUI.ViewerManager.ShowViewPanel(viewer, "test.panel");
            Assert.Same(panel, BrowserUI.ViewerManager.ShowViewPanel(viewer, "test.panel"));
            Assert.Null(BrowserUI.ViewerManager.ShowViewPanel(viewer, "unknown"));

            Assert.True(BrowserUI.ViewerManager.closeViewer(BrowserUI.ViewerManager.getViewer(viewer)));
            Assert.Same(viewer, disposing);
            Assert.Equal(1, panel.Closes);
            Assert.Null(viewer.getDocument());
            Assert.Null(BrowserUI.ViewerManager.getActiveViewerContext());
        }

        [Fact]
        public void AuditTrailKeepsEntriesWithTheirProperties()
        {
            MakeImage();
            Document document = Browser.DocumentHandler.getDocumentForFile(m_file, false);
            var entry = new AuditTrailEntry { Operation = "Rename channel" };
            entry.AddProperty("Note", "two\tparts\nand lines");
            entry.AddChange("Name", "GFP", "RFP");
            document.AddAuditTrailEntry(entry);

            AuditTrailEntry back = Assert.Single(document.GetAuditTrail());
            Assert.Equal("Rename channel", back.Operation);
            Assert.Equal("two\tparts\nand lines", back.Properties[0].Value);
            Assert.Equal("RFP", back.ChangedValues[0].NewValue);
        }

        [Fact]
        public void MetadataIsFoundByTagAndUpdatedInPlace()
        {
            MakeImage();
            Document document = Browser.DocumentHandler.getDocumentForFile(m_file, false);
            using (var store = document.CreateMetadataStore())
            {
                var entry = new MetadataEntry { Name = "well", StringValue = "A1", Tags = new[] { "WellScope", MetadataTags.Internal }, Region = new MetadataRegion { ScopeId = "scope1" } };
                entry.Region.SetTimepoints(0, 0);
                store.AddMetadata(entry);
                store.AddMetadata(new MetadataEntry { Name = "other", StringValue = "x", Tags = new[] { "Other" } });

                MetadataEntry found = store.QueryFirst(new MetadataQuery { Tag = "WellScope", Parts = MetadataEntryParts.All });
                Assert.Equal(entry.Id, found.Id);
                Assert.Equal("A1", found.StringValue);
                Assert.Equal("scope1", found.Region.ScopeId);
                Assert.Empty(store.Query(new MetadataQuery { Tag = "WellScope", ExcludeInternal = true }));

                found.StringValue = "B2";
                store.UpdateMetadata(found);
                Assert.Equal("B2", store.GetMetadataById(entry.Id, MetadataEntryParts.Value).StringValue);
                Assert.Equal(2, store.Query(new MetadataQuery()).Length);

                Assert.True(store.RemoveMetadata(entry.Id));
                Assert.Null(store.QueryFirst(new MetadataQuery { Tag = "WellScope" }));
            }
        }

        [Fact]
        public void LicensedFeaturesStayClosed()
        {
            LicenseHelper.UseLicenseId("any");
            Assert.False(LicenseHelper.TryValidateFeature(FeatureCode.ObjectClassification));
            Assert.Throws<LicenseException>(() => LicenseHelper.ValidateFeature(FeatureCode.ObjectClassification));
            Assert.Throws<LicenseException>(() => LicenseHelper.CreateSessionKey("evecore"));
        }
    }
}
