/*
 * Copies or moves the selected objects to another position, frame, plane or image of the document,
 * chosen through a dialog. Run builds a scope reference for every image in the document's
 * container, along with their combined 2D bounds and the largest frame and plane counts. It
 * presets the dialog with the current scope, tick and plane, and for a single object it also sets
 * the location to that object's center. On OK the dialog builds an ObjectTranslation from the
 * object store. Either a CopyObjectsCommand or a MoveObjectsCommand then runs with it, followed by
 * a warning about any ignored objects.
 */
using calnera.browser;
using calnera.browser.commands;
using calnera.browser.labelprovider;
using calnera.browser.menus;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.features;
using calnera.objectstoreui.tools;
using static calnera.BrowserUI;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace calnera.objectstoreui.actions
{
    class CopyMoveDialogAction : UIContributionInfo
    {
        public CopyMoveDialogAction()
        {
            id = "objectstoreui.actions.CopyMoveDialog";
            label = "Copy/Move Objects...";
            sortLabel = "17";
			menubarPath = MenuEntryIds.Combine(new[] { "Objects", "Create" });
            tooltip = "Show dialog to copy or move objects";
        }

        public override void Run(ViewerContext viewerContext, object userData)
        {
            var document = viewerContext?.getDocument();
            if (document == null) return;
            var stackModel = viewerContext?.getStackViewModel();
            if (stackModel == null) return;

            long[] objectIds = viewerContext.GetSelection(userData);
            if (objectIds == null || objectIds.Length == 0) return;

            var container = document.ImageContainer;
            int imageCount = container.ImageCount;
            var bounds = System.Drawing.Rectangle.Empty;
            int maxFrame = 0, maxPlane = 0;
            var scopeReferences = new CopyMoveDialog.ScopeReference[imageCount];
            // Each image adds its index, id, label and 2D offset to the scope list. The bounds
            // grow to the union of all 2D bounds, and the maxima take the largest SizeT and SizeZ.
            for (int i = 0; i < imageCount; i++)
            {
                var image = container.GetImageAt(i);
                bounds = System.Drawing.Rectangle.Union(bounds, image.Bounds.Bounds2D);
                maxFrame = Math.Max(maxFrame, image.Bounds.SizeT);
                maxPlane = Math.Max(maxPlane, image.Bounds.SizeZ);
                scopeReferences[i] = new CopyMoveDialog.ScopeReference() {
                     Id = image.Id,
                     Index = i,
                     Name = ScopeLabelProvider.GetLabel(image),
                     Offset = image.Bounds.Bounds2D.Location
                };
            }

            var currentScopeId = stackModel.getScope().Id;
            // FindIndex gives -1 when the current scope is not among the container's images.
            int sourceIndex = Array.FindIndex(scopeReferences, x => x.Id == currentScopeId);

            // FrameMax and PlaneMax are the largest counts minus one, so images with at most 12
            // frames give a FrameMax of 11. The current tick and plane are narrowed to int.
            var dialog = new CopyMoveDialog(objectIds.Length) {
                Scopes = scopeReferences, 
                SourceScopeIndex = sourceIndex, 
                LocationBounds = bounds,
                FrameMax = maxFrame - 1, PlaneMax = maxPlane - 1,
                Frame = (int) stackModel.getTick(), Plane = (int) stackModel.getPlane(),
            };
            if (objectIds.Length == 1)
            {
                using (var command = DocumentObjectStore.GetStore(document, stackModel.ObjectSettings.UseAnalysis).CreateCommands())
                {
                    //For one object, we initialize the Location to be the center of the selected object.
                    var obj = command.GetObject(objectIds[0]);
                    int x1 = obj.Bounds.X1;
                    var x2 = obj.Bounds.X2;
                    // Half the width is added to X1 with integer division. For example, X1 = 10
                    // and X2 = 21 give centerX = 10 + 5 = 15.
                    int centerX = x1 + (x2 - x1) / 2;
                    int y1 = obj.Bounds.Y1;
                    var y2 = obj.Bounds.Y2;
                    int centerY = y1 + (y2 - y1) / 2;
                    dialog.LocationPos = new Point(centerX, centerY);
                }
            }

            if (WindowManager.showDialog(dialog) == DialogResult.OK)
            {
                ObjectTranslation translation;
                // The store is disposed as soon as the translation is built, before either command
                // executes.
                using (var objectStore = DocumentObjectStore.GetStore(document, stackModel.ObjectSettings.UseAnalysis).CreateStore())
                    translation = dialog.CreateObjectTranslation(objectStore, document.ImageContainer);

                long[] ignoredIds = null;
                // Copies are not grouped and receive the Copy tag, while moves only need the store
                // choice. Both commands report ignored ids once executeCommand returns.
                if (dialog.Mode == CopyMoveDialog.EditMode.Copy)
                {
                    var job = new CopyObjectsCommand(document, translation)
                    {
                        UseAnalysisStore = stackModel.ObjectSettings.UseAnalysis,
                        CreateGroups = false,
                        FilterTag = KnownObjectTags.Copy
                    };
                    job.SetObjectIds(objectIds);
                    document.executeCommand(job);
                    ignoredIds = job.IgnoredObjectIds;
                }
                else
                {
                    var job = new MoveObjectsCommand(document, translation)
                    {
                         UseAnalysisStore = stackModel.ObjectSettings.UseAnalysis
                    };
                    job.SetObjectIds(objectIds);
                    document.executeCommand(job);
                    ignoredIds = job.IgnoredObjectIds;
                }

                if (ignoredIds != null && ignoredIds.Length > 0)
                {
                    var action = dialog.Mode == CopyMoveDialog.EditMode.Copy ? "copied" : "moved";
                    MessageBox.Show($"{ignoredIds.Length} objects were not {action}.", 
                        Browser.Product.GetApplicationName(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }
    }
}
