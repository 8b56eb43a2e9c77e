/*
 * Writes the tile-scope marker into a document's metadata for the scope of the current stack view.
 * The viewer context must implement StackViewModelEventHandler, otherwise the cast throws. Without
 * a stack view model, null is passed as the scope.
 */
namespace tilesorter
{
    using calnera.browser;
    using calnera.ImageAbstraction;

    class MarkScopeAsTileScopeAction : UIContributionInfo
    {
        public MarkScopeAsTileScopeAction()
        {
            id = "tilesorter.markScopeAsTileScope";
            label = "Mark Image Set as Tiles";
        }

        public override void Run(ViewerContext viewerContext, object userData)
        {
            Document document = viewerContext.getDocument();
            if (document == null)
                return;

            IImage5D fileInfo = null;

            StackViewModel svm = ((StackViewModelEventHandler)viewerContext).getStackViewModel();
            if (svm != null)
            {
                fileInfo = svm.getScope();
            }
            TileScopeMetadataHelper.writeTileScopeTypeToMetadata(document, fileInfo);
        }
    }
}
