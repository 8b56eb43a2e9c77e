/*
 * Clones the selected objects of the current scope onto a range of time points chosen in a dialog.
 * Run needs a document, a stack model and a non-empty selection, and it presets the dialog's frame
 * range to the scope image's time extent. On OK it runs a CopyObjectsCommand through the document,
 * and it warns about any objects the command ignored.
 */
using calnera.browser;
using calnera.browser.commands;
using calnera.browser.menus;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.features;
using static calnera.BrowserUI;
using System.Windows.Forms;

namespace calnera.objectstoreui.actions
{
    class CloneDialogAction : UIContributionInfo
    {
        public CloneDialogAction()
        {
            id = "objectstoreui.actions.CloneDialog";
            label = "Clone Objects Over Time...";
            sortLabel = "18";
			menubarPath = MenuEntryIds.Combine(new[] { "Objects", "Create" });
            tooltip = "Show dialog to clone objects to a range of time points";
        }

        public override void Run(ViewerContext viewerContext, object userData)
        {
            var document = viewerContext?.getDocument();
            if (document == null) return;
            var stackModel = viewerContext?.getStackViewModel();
            if (stackModel == null) return;

            long[] objectIds = viewerContext.GetSelection(userData);
            if (objectIds == null || objectIds.Length == 0) return;

            var image = stackModel.getScope();

            // The range runs from 1 to SizeT, so an image with 20 time points opens the dialog
            // with 1 to 20.
            var dialog = new CloneOverTimeDialog {
                FrameRange = new TargetRange { From = 1, To = image.Bounds.SizeT }
            };

            if (WindowManager.showDialog(dialog) == DialogResult.OK)
            {
                var factory = document.GetObjectStoreFactory(stackModel.ObjectSettings.UseAnalysis);
                var scopeID = factory.GetScopeID(image);
                // Only the scope is set on the translation. The dialog's frame range decides which
                // time points receive the copies.
                var translation = new ObjectTranslation { ScopeId = scopeID };

                // The copies get the Copy tag and the " - clone" suffix. Whether groups are
                // created is the dialog's choice.
                var job = new CopyObjectsCommand(document, translation)
                {
                    UseAnalysisStore = stackModel.ObjectSettings.UseAnalysis,
                    FilterTag = KnownObjectTags.Copy,
                    CopySuffix = " - clone",
                    CreateGroups = dialog.CreateGroups,
                    FrameRange = dialog.FrameRange
                };
                job.SetObjectIds(objectIds);

                document.executeCommand(job);
                // IgnoredObjectIds is read after executeCommand returns, and the warning reports
                // those ids as groups or tracks.
                var ignoredIds = job.IgnoredObjectIds;
                if (ignoredIds != null && ignoredIds.Length > 0)
                    MessageBox.Show(
                        $"{ignoredIds.Length} groups or tracks were not cloned.",
                        Browser.Product.GetApplicationName(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
    }
}
