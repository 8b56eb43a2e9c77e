using calnera.ImageAbstraction;

namespace calnera.browser
{
    public partial class ViewerContext
    {
        /// <summary>
        /// The ids of the objects an action works on: the selection of the view the action was
        /// started from (userData adapts to an <see cref="IViewerSelectionAdapter"/>, e.g. the
        /// objects table's context menu), else the viewer's own selection; null without a view.
        /// </summary>
        public long[] GetSelection(object userData = null)
        {
            var adapter = (userData as IAdaptable)?.GetAdapter<IViewerSelectionAdapter>() ?? userData as IViewerSelectionAdapter;
            if (adapter != null)
                return adapter.GetSelection();

            return getViewModel()?.getViewSelection()?.ToArray();
        }
    }
}
