using calnera.browser;
using calnera.ImageAbstraction;
using Xunit;

namespace Host.Tests
{
    [Collection("Host")]
    public class ViewerSelectionTests
    {
        private class TableSelection : IAdaptable, IViewerSelectionAdapter
        {
            public long[] GetSelection() => new long[] { 7, 9 };
            public T GetAdapter<T>() where T : class => this as T;
        }

        private class Factory : ViewerFactory
        {
            public Factory() { Id = "test.viewer"; }
            public override ViewModel createViewModel(ViewModelEventHandler handler) => new StackViewModel(handler);
            public override ViewerControl createViewerControl(ViewerContext viewerContext) => null;
        }

        [Fact]
        public void ActionsTakeTheStartingViewsSelectionElseTheViewers()
        {
            var viewer = new ViewerContext();

            viewer.setViewerFactory(new Factory());
            viewer.getViewModel().getViewSelection().SetRange(new long[] { 3, 4 });

            Assert.Equal(new long[] { 3, 4 }, viewer.GetSelection(null));
            Assert.Equal(new long[] { 7, 9 }, viewer.GetSelection(new TableSelection()));
        }
    }
}
