using System;
using System.Drawing;
using calnera;
using calnera.browser;
using calnera.ImageAbstraction;
using calnera.ImageAbstraction.Sis;
using Xunit;

namespace Host.Tests
{
    [Collection("Jobs on documents")]
    public class ViewModelTests : IDisposable
    {
        private Document m_document;
        private ViewerContext m_viewer;

        public void Dispose()
        {
            m_viewer?.setDocument(null);
            Browser.DocumentHandler.releaseTemporaryDocument(m_document);
        }

        /// <summary>A viewer showing a 100x80 image with 3 channels, 4 frames and 5 planes.</summary>
        private ViewerContext OpenViewer()
        {
            // As the program's start does: documents hand out their scopes as images.
            Browser.DocumentHandler.ImageContainerFactory = stack => new SisImageContainer(stack);
            var scope = new ScopeDescription("scope1", 3, PixelType.UInt8, 4, 5, new Rectangle(0, 0, 100, 80));
            m_document = Browser.DocumentHandler.createTemporaryDocument(new StackDescription(scope));
            m_viewer = new ViewerContext();
            m_viewer.setDocument(m_document);
            return m_viewer;
        }

        private class LimitedZoomViewModel : StackViewModel
        {
            public LimitedZoomViewModel(ViewModelEventHandler handler) : base(handler) { }
            public override double getZoomFactorMin() => 0.25;
            public override double getZoomFactorMax() => 4;
        }

        [Fact]
        public void FramesAndChannelsFollowInsertionsAndDeletionsOfTheShownScope()
        {
            ViewerContext viewer = OpenViewer();
            StackViewModel model = viewer.getStackViewModel();
            IImage5D scope = model.getScope();
            Assert.Equal(new uint[] { 0, 1, 2 }, model.getVisibleChannels());
            model.setTick(3);
            model.setPlane(4);
            Assert.Throws<ArgumentOutOfRangeException>(() => model.setTick(4));
            Assert.Throws<ArgumentOutOfRangeException>(() => model.setChannelVisible(3, true));
            model.setChannelVisible(0, false);

            // Frames 1 and 2 go: the shown frame 3 moves down to 1.
            viewer.getDocument().fireStructureChanged(new DocumentStructureChangedEventArgs(scope, DocumentStructureChangedType.RemovedTimePoints, 1, 2));
            Assert.Equal(1u, model.getTick());
            // A frame is inserted before it: it moves up again.
            viewer.getDocument().fireStructureChanged(new DocumentStructureChangedEventArgs(scope, DocumentStructureChangedType.FramesInserted, 0, 1));
            Assert.Equal(2u, model.getTick());

            // Channel 1 goes: it is hidden and channel 2 becomes 1.
            viewer.getDocument().fireStructureChanged(new DocumentStructureChangedEventArgs(scope, DocumentStructureChangedType.ChannelsRemoved, 1, 1));
            Assert.Equal(new uint[] { 1 }, model.getVisibleChannels());
            Assert.False(model.isChannelVisible(2));
        }

        [Fact]
        public void ZoomStaysInTheViewersRangeAndViewerPointsMapToTheStack()
        {
            ViewerContext viewer = OpenViewer();
            var model = new LimitedZoomViewModel(viewer);
            model.setScope(viewer.getStackViewModel().getScope());

            model.setZoomFactor(10);
            Assert.Equal(4, model.getZoomFactor());
            model.setZoomFactor(0.1);
            Assert.Equal(0.25, model.getZoomFactor());

            model.setZoomFactor(2);
            model.setViewOffset(new Point(20, 10));
            ImageStackLocation location = model.TransformViewerRectangle(new Rectangle(0, 0, 400, 400));
            // (viewer + offset) / zoom, cut to the 100x80 stack.
            Assert.Equal(Rectangle.FromLTRB(10, 5, 100, 80), location.Bounds);
            Assert.Equal(new Rectangle(0, 0, 180, 150), model.TransformStackRectangle(location));
            Assert.True(model.TransformViewerLocation(new Point(500, 0)).IsInvalid);

            location.Tick = 1;
            Assert.Null(model.TransformStackRectangle(location));
        }
    }
}
