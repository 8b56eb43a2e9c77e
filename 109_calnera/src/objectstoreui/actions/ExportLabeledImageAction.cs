/*
 * Exports objects of the current scope into labeled image files. Run checks for a document and a
 * non-empty scope. It lets the user choose a conversion, a region overlap mode, a TIFF or OME-TIFF
 * format and a target path. It then builds an export source that spans the scope's whole field of
 * view and passes it, with a writer, to ObjectConverter. GetSelections decides which objects are
 * exported, based on the view selection and the filter settings.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using calnera.browser;
using calnera.browser.jobs;
using calnera.ImageExport;
using calnera.objectstore;
using calnera.objectstore.features;
using calnera.ObjectLabelImageConversion;
using calnera.objectstoreui.data;
using calnera.visionui;
using Vision.ProductUsage;

namespace calnera.objectstoreui.actions
{
    internal class ExportLabeledImageAction : UIContributionInfo
    {
        public const string ID = "objectstoreui.actions.ExportObjectsToLabeledImage";

        public ExportLabeledImageAction()
        {
            id = ID;
            label = "Export Segments to Labeled Images...";
            sortLabel = "22";
            menubarPath = calnera.browser.menus.MenuEntryIds.Combine("Objects", "ImportExport");
        }

        public override void Run(ViewerContext viewerContext, object userData)
        {
            StackViewModel track = viewerContext?.getStackViewModel();
            if (track == null)
            {
                return;
            }
            var document = track.getDocument();
            var scope = track.getScope();
            // An empty 2D field of view ends the action before the dialog is shown.
            if (document == null || scope == null || scope.Bounds.Bounds2D.IsEmpty)
            {
                return;
            }
            FileFormat[] availableExports = new[]
            {
                FileFormat.TIFF,
                FileFormat.OME_TIFF
            };

            ExportLabelImagesDialog dialog = new(document, availableExports);
            // The dialog is shown without an owner window. Anything but OK ends the action.
            if (dialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            ConversionMode conversion = dialog.Conversion;
            RegionExportMode overlapHandling = dialog.RegionMode;
            bool useAnalysis = track.ObjectSettings.UseAnalysis;
            Rectangle spatialFOV = scope.Bounds.Bounds2D;
            // The region of interest uses inclusive bounds. A 512-pixel-wide field at X = 0 gives
            // X1 = 0 and X2 = 511, and 10 Z slices give Z1 = 0 and Z2 = 9.
            IExportSource source = new ObjectStorageExportSource
            {
                Document = document,
                ObjectStoreFactory = document.GetObjectStoreFactory(useAnalysis),
                RegionOfInterest = new()
                {
                    X1 = spatialFOV.Left,
                    X2 = spatialFOV.Right - 1,
                    Y1 = spatialFOV.Top,
                    Y2 = spatialFOV.Bottom - 1,
                    Z1 = 0,
                    Z2 = scope.Bounds.SizeZ - 1,
                    T1 = 0,
                    T2 = scope.Bounds.SizeT - 1
                },
                Selections = GetSelections(track, new int[] { 20, 30, 10 }).ToArray()
            };
            var writer = dialog.FileFormat.CreateWriter();
            writer.FileName = dialog.TargetPath;

            ProductUsage.LogUseModule("exchange_objects", "action");
            // The conversion is handed to the browser's job manager with the UI scheduling flag.
            // Product usage is logged before the conversion starts.
            new ObjectConverter(Browser.JobManager, conversion, overlapHandling) { JobSchedulingFlags = JobSchedulingFlags.UI }.ToLabelImage(source, writer);
        }

        /// <summary>
        /// Lazily yields what to export, in priority order. A non-empty view selection gives one
        /// selection of exactly those ids. Otherwise an unfiltered view gives one selection of the
        /// whole scope. Otherwise one selection each comes from the primary and secondary filters,
        /// if set. A filtered view with neither filter yields nothing.
        /// </summary>
        public static IEnumerable<Selection> GetSelections(StackViewModel model, int[] SupportedObjectTypes)
        {
            var useAnalysis = model.ObjectSettings.UseAnalysis;
            ScopeID scopeId = model.getDocument().GetObjectStoreFactory(useAnalysis).GetScopeID(model.getScope());
            calnera.browser.ViewSelection viewSelection = model.getViewSelection();
            if (viewSelection != null && !viewSelection.IsEmpty)
            {
                Selection selection = new();
                selection.SetScope(scopeId);
                selection.SetIdRange(viewSelection.ToArray());
                selection.ObjectTypes = SupportedObjectTypes;
                yield return selection;
                // yield break keeps the filter-based selections from being added once explicitly
                // selected ids are exported.
                yield break;
            }
            if (!model.ObjectSettings.Filtered)
            {
                Selection selection = new();
                selection.SetScope(scopeId);
                selection.ObjectTypes = SupportedObjectTypes;
                yield return selection;
                yield break;
            }
            if (model.ObjectSettings.Primary != null)
            {
                Selection selection = model.ObjectSettings.Primary.ToSelection(model);
                // Filter types are narrowed to the supported ones. Supported {20, 30, 10} and
                // filter {30, 40} give {30}, and a null filter list gives all supported types.
                selection.ObjectTypes = (selection.ObjectTypes == null) ? SupportedObjectTypes : SupportedObjectTypes.Intersect(selection.ObjectTypes).ToArray();
                yield return selection;
            }
            // This is not an else branch, so both primary and secondary selections can be yielded
            // together.
            if (model.ObjectSettings.Secondary != null)
            {
                Selection selection = model.ObjectSettings.Secondary.ToSelection(model);
                selection.ObjectTypes = (selection.ObjectTypes == null) ? SupportedObjectTypes : SupportedObjectTypes.Intersect(selection.ObjectTypes).ToArray();
                yield return selection;
            }
        }


    }
}
