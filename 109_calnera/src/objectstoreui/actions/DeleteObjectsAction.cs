/*
 * Deletes the currently selected objects. Run checks for a view model, resolves the selection from
 * the context and user data, and hands it to InternalRun. InternalRun clears the view selection
 * and executes a DeleteObjectsCommand on the store chosen by the view's analysis setting.
 */
using calnera.browser;
using calnera.browser.commands;
using calnera.objectstore.commands;

namespace calnera.objectstoreui.actions
{
    internal class DeleteObjectsAction : UIContributionInfo
    {
        public DeleteObjectsAction()
        {
            id = "objectstoreui.actions.DeleteObjects";
            label = "Delete Objects";
            sortLabel = "13";
            menubarPath = calnera.browser.menus.MenuEntryIds.Combine("Objects", "Edit");
        }

        public override void Run(ViewerContext viewerContext, object userData)
        {
            if (viewerContext?.getViewModel() == null)
            {
                return;
            }
            var selection = viewerContext.GetSelection(userData);
            InternalRun(viewerContext, selection);
        }

        /// <summary>
        /// Returns false when the context or document is missing and true for an empty id list.
        /// Otherwise it returns the command's result. Run ignores this value.
        /// </summary>
        static bool InternalRun(ViewerContext viewerContext, long[] objectIds)
        {
            if (viewerContext == null)
            {
                return false;
            }
            var document = viewerContext.getDocument();
            if (document == null)
            {
                return false;
            }
            if (objectIds == null || objectIds.Length == 0)
            {
                return true;
            }

            // The selection is cleared before the command runs, and stays cleared even if
            // execution then fails.
            viewerContext.getViewModel().getViewSelection().Clear();

            DeleteObjectsCommand command = new(document);
            command.SetObjectIds(objectIds);
            // The command must target the same store, analysis or not, that the view displays, or
            // the ids would refer to a different object set.
            command.UseAnalysisStore = viewerContext.getStackViewModel().ObjectSettings.UseAnalysis;
            return Browser.ExecuteCommand(command);
        }
    }
}
