/*
 * Opens the feature customization dialog, either from the menu or from an object grid view. From
 * the menu, an already open ObjectStoreDialog is activated and handles the request itself.
 * Otherwise the object source is built from the current view and the dialog is shown without a
 * grid. Both paths meet in the private static Run. That method lets the user add columns only when
 * a grid view is supplied, and then appends those columns to it.
 */
using System.Linq;
using System.Windows.Forms;
using calnera.browser;
using calnera.objectstoreui.data;
using calnera.objectstoreui.dialog;
using calnera.objectstoreui.features;

namespace calnera.objectstoreui.actions
{
    /// <summary>
    /// Action for invoking the dialog that lets the user customize the functions used to compute features and
    /// to add/ remove entries from the objects list.
    /// </summary>
    internal class CustomFeaturesAction : UIContributionInfo
    {
        public CustomFeaturesAction()
        {
            id = "objectstoreui.actions.CustomFeatures";
            label = "Custom Features...";
            menubarPath = calnera.browser.menus.MenuEntryIds.Combine("Objects", "Features");
        }

        public override void Run(ViewerContext viewerContext, object userData)
        {
            // A null viewer context ends the menu action before any dialog is looked up or
            // created.
            if(viewerContext == null)
            {
                return;
            }
            var track = ObjectStoreDialog.FindInstance();
            // The open dialog takes over the request, so no second customization dialog is created
            // on this path.
            if (track != null)
            {
                track.Activate();
                track.Actions1.AddCustomFeatures();
            }
            else
            {
                // The source is null when the document, view model or scope is missing. The dialog
                // is still shown, with a null ObjectSource.
                var source = GetObjectReferenceSource(viewerContext);
                Run(null, source, null);
            }
        }

        /// <summary>
        /// Starts the dialog for customizing features settings. Adds the columns the user selected to the gridview's columns.
        /// </summary>
        /// <param name="controller"></param>
        /// <param name="gridView"></param>
        public static void Run(ObjectGridViewController controller, ObjectGridView gridView)
        {
            // The grid view is used twice, as the owner window of the modal dialog and as the
            // target for the new columns.
            Run(gridView, controller.Source, gridView);
        }

        private ObjectReferenceSource GetObjectReferenceSource(ViewerContext viewerContext)
        {
            var document = viewerContext.getDocument();
            if (document == null)
            {
                return null;
            }
            var viewModel = viewerContext.getStackViewModel();
            if (viewModel == null)
            {
                return null;
            }
            var image = viewModel.getScope();
            if (image == null)
            {
                return null;
            }
            ObjectReferenceSource source = new();
            // The source is bound to the document, the current scope image and the view's
            // analysis-store setting.
            source.SetSource(document, image, viewModel.ObjectSettings.UseAnalysis);
            return source;
        }

        static void Run(IWin32Window parent, ObjectReferenceSource source, ObjectGridView gridView)
        {
            CustomizeFeaturesDialog dlg = new();
            dlg.ObjectSource = source;
            dlg.StartPosition = FormStartPosition.CenterParent;
            // New columns can only be offered when there is a grid view to receive them.
            dlg.EnableNewColumns = (gridView != null);
            // Without an owner window, the browser's window manager is asked to show the dialog
            // instead.
            if (parent != null)
            {
                dlg.ShowDialog(parent);
            }
            else
            {
                BrowserUI.WindowManager.showDialog(dlg);
            }
            var addedFeatures = dlg.AddedColumns;
            // Added columns are turned into FeatureColumns and appended only when a grid view was
            // supplied. On the menu path they are not applied to any grid.
            if (gridView != null && addedFeatures.Any())
            {
                var columns = dlg.AddedColumns.Select(item => new FeatureColumn(item.Feature, item.ValueIndex));
                gridView.Columns.AddRange(columns, true);
            }
        }
    }

}
