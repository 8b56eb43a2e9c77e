/*
 * Creates a 3D line measure object from the selected objects. Run passes the selection to
 * InternalRun. InternalRun clears the view selection, resolves the scope id in the store chosen by
 * the stack model's UseAnalysis flag and executes a CreateLine3DCommand through the browser.
 */
using calnera.browser;
using calnera.browser.commands;
using calnera.browser.menus;
using calnera.objectstore.commands;
using calnera.objectstore.features;

namespace calnera.objectstoreui.actions
{
    class ConvertToMeasureAction : UIContributionInfo
    {
        public ConvertToMeasureAction()
        {
            id = "objectstoreui.actions.ConvertToMeasureObjects";
            label = "Create Measure Object";
            menubarPath = MenuEntryIds.Combine(new[] { "Objects", "Create" });
        }
        public override void Run(ViewerContext viewerContext, object userData)
        {
            var viewModel = viewerContext?.getViewModel();
            if (viewModel == null) return;

            long[] objectIds = viewerContext.GetSelection(userData);
            InternalRun(viewerContext, objectIds);
        }

        /// <summary>
        /// Returns false when there is no context or document. An empty selection returns true
        /// without doing anything. Otherwise the result is the command's execution result, which
        /// Run ignores.
        /// </summary>
        private static bool InternalRun(ViewerContext viewerContext, long[] objectIds)
        {
            if (viewerContext == null) return false;
            var document = viewerContext.getDocument();
            if (document == null) return false;

            if (objectIds == null || objectIds.Length == 0) return true;

            // Changing the selection makes sure that the new objects are automatically displayed in the active scope
            viewerContext.getViewModel().getViewSelection().Clear();

            var stackViewModel = viewerContext.getStackViewModel();
            var useAnalysisStore = stackViewModel.ObjectSettings.UseAnalysis;
            var scopeId = document.GetObjectStoreFactory(useAnalysisStore).GetScopeID(stackViewModel.getScope());
            
            var job = new CreateLine3DCommand(document, objectIds);
            // The scope id is resolved in the same store that UseAnalysisStore selects, so the
            // command's scope and store agree.
            job.SetScope(scopeId);
            job.UseAnalysisStore = useAnalysisStore;
            return Browser.ExecuteCommand(job);
        }
    }
}
