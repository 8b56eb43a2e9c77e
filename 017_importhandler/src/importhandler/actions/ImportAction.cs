/*
 * Two menu actions for importing data. The first opens a file-selection dialog and sends a single
 * chosen ".ied" file to a dedicated IED import, while any other selection goes to the general
 * supported-file import. The second logs module usage and imports segments as objects from labeled
 * images. Each constructor sets the id, label, menu path and sort label that place its action in
 * the menus, and Run does the work when the action is invoked.
 */
namespace importhandler.actions
{
    using System;
    using System.Linq;
    using calnera.browser;
    using calnera.browser.menus;
    using System.IO;
    using System.Windows;
    using static calnera.Browser;
    using BrowserControls;
    using Microsoft.Win32;
    using TeltaTec.Resources;
    using Vision.ProductUsage;
    using System.Drawing;

    class ImportFileAction : calnera.browser.UIContributionInfo
    {
        public ImportFileAction()
        {
            id = "importhandler.importFileDialog";
            label = "Import...";
            // One vector image plus raster variants at 16, 24, 32 and 48 pixels.
            image = new MultiresolutionImage(
                Images.SisStackImport_svg,
                new System.Drawing.Image[]
                {
                    Images.SisStackImport_16,
                    Images.SisStackImport_24,
                    Images.SisStackImport_32,
                    Images.SisStackImport_48
                });
            menubarPath = "File/ImportExport";
            sortLabel = "bb";
        }

        public override void Run(ViewerContext viewerContext, object userData)
        {
            var dlg = Helpers.getFilesToImportDialog();

            // Only a lone file is checked for the IED format; several files always take the
            // general path.
            if (dlg.Length == 1)
            {
                try
                {
                    // Lower-casing the extension lets "scan.IED" match as well as "scan.ied".
                    if (Path.GetExtension(dlg[0]).ToLower() == ".ied")
                    {
                        DragDropRequestHandler.ImportIED(dlg[0]);
                        // Returning here keeps the IED file from also being passed to the general
                        // import below.
                        return;
                    }
                }
                catch(Exception){}
            }

            // Reached for multi-file selections, a single non-IED file, or when the extension
            // check threw; the whole dialog result is passed on as is.
            DragDropRequestHandler.ImportSupportedFiles(viewerContext, dlg);
        }
    }

    class ImportObjectsAction : UIContributionInfo
    {
        public ImportObjectsAction()
        {
            id = "importhandler.import.objects_from_labeled_image";
            label = "Import Segments from Labeled Images...";
            sortLabel = "21";
            menubarPath = MenuEntryIds.Combine(new string[] { "Objects", "ImportExport" });
        }

        public override void Run(ViewerContext viewerContext, object userData)
        {
            ProductUsage.LogUseModule("exchange_objects", "action");

            // Usage is logged before the import runs, whatever the import's outcome.
            ImportExportClient.ImportFilesAsObjects(viewerContext, true);
        }
    }
}
