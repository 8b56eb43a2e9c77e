using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using calnera;
using calnera.browser;
using calnera.browser.drawing;
using calnera.ImageAbstraction;
using calnera.ImageAbstraction.Sis;
using calnera.objectstore;
using calnera.objectstoreui.tools;
using Xunit;

namespace ObjectStore.Tests
{
    /// <summary>Drop object tool (marker mode): a click in the 2D viewer drops a marker object there.</summary>
    [Collection("Documents")]
    public class DropObjectToolTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "dropdoc-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly Document m_document;

        private class TestViewerControl : Panel, ViewerControl
        {
            private readonly LayeredPane m_pane;
            public TestViewerControl() { m_pane = new LayeredPane(this); }
            public Control getControl() => this;
            public Control getKeyControl() => this;
            public Control getMouseControl() => this;
            public object GetViewerSettings() => null;
            public LayeredPane getLayeredPane() => m_pane;
            public void Click(int x, int y)
            {
                OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
                OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
            }
        }

        private class TestViewerFactory : ViewerFactory
        {
            public TestViewerControl Control;
            public TestViewerFactory() { Id = ViewerManager.DefaultViewerId; }
            public override ViewModel createViewModel(ViewModelEventHandler handler) => new StackViewModel(handler);
            public override ViewerControl createViewerControl(ViewerContext viewerContext) => Control = new TestViewerControl();
        }

        public DropObjectToolTests()
        {
            Browser.DocumentHandler.ImageContainerFactory = stack => new SisImageContainer(stack);
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt16, 1, 1, new Rectangle(0, 0, 64, 64));
            m_document = Browser.DocumentHandler.createDocument(m_file, new StackDescription(scope));
        }

        public void Dispose()
        {
            foreach (var viewer in BrowserUI.ViewerManager.getViewers())
                BrowserUI.ViewerManager.closeViewer(viewer);
            foreach (var d in Browser.DocumentHandler.getOpenDocuments())
                Browser.DocumentHandler.closeDocument(d);
            File.Delete(m_file);
            File.Delete(Path.ChangeExtension(m_file, ".objects"));
        }

        [Fact]
        public void ClickDropsAMarkerWhereItLands_AndAClickBesideTheImageDropsNothing()
        {
            var factory = new TestViewerFactory();
            BrowserUI.ViewerManager.ViewerFactoryRegistry.registerViewerFactory(factory);
            ViewerContext viewer = BrowserUI.ViewerManager.openViewer(m_document);
            BrowserUI.ViewerManager.getViewer(viewer).getViewerControl();

            var info = new DropObjectToolInfo();
            var tool = new Tool(info, viewer);
            Assert.True(info.onActivateTool(tool, false, null));
            tool.OptionsBar.Container.Controls.OfType<DropObjectOptionsBar>().Single().Model.Mode = DropObjectMode.Marker;

            factory.Control.Click(5, 6);
            factory.Control.Click(100, 100);

            using (var commands = m_document.GetObjectStoreFactory(false).CreateCommands())
            {
                var marker = Assert.IsType<MarkerObject>(commands.GetObjects().Single());
                Assert.Equal(new[] { 5, 6 }, new[] { marker.Bounds.X1, marker.Bounds.Y1 });
            }
            // The new marker is the view's selection.
            Assert.Equal(1, viewer.getStackViewModel().getViewSelection().ToArray().Length);
            info.onDeactivateTool(tool, false);
        }
    }
}
