/*
 * Invalidates the cached surface meshes of the current objects and restarts surface extraction,
 * letting mesh requests already issued continue instead of cancelling them.
 */
using calnera.browser;

namespace calnera.eveviewer.actions
{
    class PurgeSurfaceCacheAction : UIContributionInfo
    {
        public PurgeSurfaceCacheAction()
        {
            id = "eveviewer.purgesurfacecache";
            label = "Purge surface cache for current objects";
        }

        public override void Run(ViewerContext viewerContext, object userData)
        {
			var viewModel = viewerContext.getViewModel() as EveViewerModel;
			if (viewModel == null) return;

			viewModel.ObjectHandler.ResetSurfaceExtraction(cancelPreviousMeshRequests: false, invalidateMeshCache: true);
		}
    }
}
