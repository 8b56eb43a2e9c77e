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
            ViewerContext viewer = BrowserUI.ViewerManager.openViewer(m_document);

            var info = new DropObjectToolInfo();
            var tool = new Tool(info, viewer);
            Assert.True(info.onActivateTool(tool, false, null));
            tool.OptionsBar.Container.Controls.OfType<DropObjectOptionsBar>().Single().Model.Mode = DropObjectMode.Marker;

            ViewerInput.Click(viewer, 5, 6);
            ViewerInput.Click(viewer, 100, 100);

            using (var commands = m_document.GetObjectStoreFactory(false).CreateCommands())
            {
                var marker = Assert.IsType<MarkerObject>(commands.GetObjects().Single());
                Assert.Equal(new[] { 5, 6 }, new[] { marker.Bounds.X1, marker.Bounds.Y1 });
            }
            // The new marker is the view's selection.
            Assert.Equal(1, viewer.getStackViewModel().getViewSelection().ToArray().Length);
            info.onDeactivateTool(tool, false);
        }

        // A blank entry between commas in the typed tag list gives no empty tag.
        [Fact]
        public void ABlankEntryInTheTagListAddsNoEmptyTag()
        {
            var model = new DropObjectModel { TagsToAddAsString = "a, ,b" };

            Assert.Equal(new[] { "a", "b" }, model.TagsToAdd);
        }
    }
}
