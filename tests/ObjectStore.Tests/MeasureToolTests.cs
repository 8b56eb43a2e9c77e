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
using calnera.objectstoreui.tools;
using Xunit;

namespace ObjectStore.Tests
{
    /// <summary>Measure tool (line): a drag in the 2D viewer shows the distance in micrometres.</summary>
    [Collection("Documents")]
    public class MeasureToolTests : IDisposable
    {
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "measuredoc-" + Guid.NewGuid().ToString("N") + ".sis");
        private readonly Document m_document;

        public MeasureToolTests()
        {
            Browser.DocumentHandler.ImageContainerFactory = stack => new SisImageContainer(stack);
            var scope = new ScopeDescription("scope1", 1, PixelType.UInt16, 1, 1, new Rectangle(0, 0, 64, 64));
            scope.PixelSize = new PixelSize(0.5, 0.5, 1);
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
        public void DraggingALineShowsItsLengthScaledByThePixelSize()
        {
            ViewerContext viewer = BrowserUI.ViewerManager.openViewer(m_document);

            var tool = new MeasureToolLine(new MeasureToolModel());
            tool.SetViewerContext(viewer);
            var line = BrowserUI.ViewerManager.getLayeredPane(viewer).getFeedbackLayer().getFigures().OfType<PolylineAnnotationFigure>().Single();

            // From (10,10) to (13,14): 3 by 4 pixels, 5 pixels long, 2.5 µm at 0.5 µm per pixel.
            ViewerInput.Down(viewer, 10, 10);
            ViewerInput.Move(viewer, 13, 14, MouseButtons.Left);
            ViewerInput.Up(viewer, 13, 14);
            Assert.True(line.Visible);
            Assert.Equal("2.5 µm", line.Text);

            // Once the tool leaves the viewer, the viewer's mouse input no longer reaches it.
            tool.SetViewerContext(null);
            ViewerInput.Down(viewer, 20, 20);
            Assert.Equal("2.5 µm", line.Text);
        }

        [Fact]
        public void DraggingARectangleShowsItsAreaScaledByThePixelSize()
        {
            ViewerContext viewer = BrowserUI.ViewerManager.openViewer(m_document);

            var tool = new MeasureToolRectangle(new MeasureToolModel());
            tool.SetViewerContext(viewer);
            var rectangle = BrowserUI.ViewerManager.getLayeredPane(viewer).getFeedbackLayer().getFigures().OfType<RectangleAnnotationFigure>().Single();

            // Dragged up and left from (20,14) to (10,10): 10 by 4 pixels, 5 by 2 µm, 10 µm².
            ViewerInput.Down(viewer, 20, 14);
            ViewerInput.Move(viewer, 10, 10, MouseButtons.Left);
            ViewerInput.Up(viewer, 10, 10);
            Assert.Equal(new Rectangle(10, 10, 10, 4), rectangle.RectangleRegion);
            Assert.Equal("10 µm²", rectangle.Text);
        }
    }
}
