using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using calnera;
using calnera.browser;
using calnera.browser.menus;
using calnera.browser.ui;
using calnera.ImageAbstraction;
using calnera.shareui.controls;
using calnera.vision.launcher;
using calneraPro;
using imagecore.interop;
using Xunit;
using Document = calnera.browser.Document;

namespace Image.Tests
{
    /// <summary>
    /// The info viewer plug-in as the host loads it: its actions under Data/Tools and the rename
    /// entry of the channel context menus.
    /// </summary>
    [Collection("Host")]
    public class MetadataViewerPluginTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "infoview-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly string m_preferencesFile = Path.Combine(Path.GetTempPath(), "infoview-tests-" + Guid.NewGuid() + ".xml");
        private readonly CalneraLauncher m_launcher = new CalneraLauncher();

        public void Dispose()
        {
            foreach (Viewer viewer in BrowserUI.ViewerManager.getViewers())
                BrowserUI.ViewerManager.closeViewer(viewer);
            foreach (Document document in Browser.DocumentHandler.getOpenDocuments())
                Browser.DocumentHandler.closeDocument(document);
            m_launcher.Shutdown();
            File.Delete(m_file);
            File.Delete(Path.ChangeExtension(m_file, ".objects"));
            File.Delete(m_preferencesFile);
        }

        private ViewerContext OpenImage()
        {
            m_launcher.StartHost(new StartupEventArgs { CanStart = true, Settings = m_preferencesFile, DisabledPlugins = new[] { "Image.Tests" } },
                AppDomain.CurrentDomain.BaseDirectory);
            var scope = new ScopeDescription("scope1", 2, PixelType.UInt16, 2, 1, new Rectangle(0, 0, 4, 4));
            Document created = Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));
            created.Save();
            Assert.True(Browser.DocumentHandler.closeDocument(created));
            Assert.True(BrowserUI.ActionManager.runAction(OpenFileAction.ID, null, m_file));
            return BrowserUI.ViewerManager.getActiveViewerContext();
        }

        private class ChannelModel : IChannelModel
        {
            public int Channel { get; set; }
            public Document Document { get; set; }
            public IImage5D Scope { get; set; }
        }

        private class ContextMenuBar : IMenuToolBar
        {
            public string Id => "context.channel";
            public ViewerContext ViewerContext { get; set; }
            public IBrowserWindow Window => null;
            public object Selection { get; set; }
            public MenuToolBarKind Kind => MenuToolBarKind.ContextMenu;
            public Size IconSize => new Size(16, 16);
        }

        [Fact]
        public void Plugin_RegistersStructureAndDefragmentation_EnabledWithADocument()
        {
            ViewerContext viewerContext = OpenImage();
            UIContributionInfo defragment = BrowserUI.ActionManager.getAction("infoview.defragment");
            UIContributionInfo editStructure = BrowserUI.ActionManager.getAction("infoview.dialogs.editstructure");
            Assert.Equal("Defragment File...", defragment.label);
            Assert.Equal("Data/Tools", editStructure.menubarPath);
            Assert.True(BrowserUI.ActionManager.isEnabled(editStructure, viewerContext));
            Assert.True(BrowserUI.ActionManager.isEnabled(defragment, viewerContext));
            Assert.False(BrowserUI.ActionManager.isEnabled(defragment, new ViewerContext()));
        }

        [Fact]
        public void ChannelContextMenu_OffersRename_OnlyForAChannel()
        {
            ViewerContext viewerContext = OpenImage();
            Document document = viewerContext.getDocument();
            MenuToolbarManager menu = BrowserUI.Menus.GetMenuToolbarManager("context.channel");

            var items = new ToolStrip().Items;
            menu.FillMenubar(new ContextMenuBar { ViewerContext = viewerContext, Selection = "not a channel" }, items);
            Assert.DoesNotContain(items.Cast<ToolStripItem>(), i => i.Text == "Rename channel...");

            var channel = new ChannelModel { Channel = 1, Document = document, Scope = document.ImageContainer.DefaultImage };
            menu.FillMenubar(new ContextMenuBar { ViewerContext = viewerContext, Selection = channel }, items);
            Assert.Single(items.Cast<ToolStripItem>(), i => i.Text == "Rename channel...");
        }
    }
}
