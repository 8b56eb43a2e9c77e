/*
 * Implements one menu action that either exports objects to an object database file or imports
 * such a file into the current image's object store. Two thin subclasses fix the mode, label, menu
 * order and identifier. Run reads the stack view model, document and scope, and picks the analysis
 * or document store from ObjectSettings.UseAnalysis. It then shows a save or open file dialog and
 * passes the transfer to an ObjectImportExportJob scheduled on the browser job manager.
 */
using calnera.browser;
using calnera.browser.menus;
using calnera.browser.runtime;
using calnera.browser.ui;
using calnera.objectstore;
using calnera.objectstore.commands.jobs;
using calnera.objectstore.features;
using System.Linq;
using System.Windows.Forms;

namespace calnera.objectstoreui.actions
{
    class ImportObjectsActionBase : UIContributionInfo
    {
        /// <summary>
        /// Set once by the subclass constructor; it selects the export or import branch in Run.
        /// </summary>
        readonly ObjectImportExportMode m_mode;

        protected ImportObjectsActionBase(ObjectImportExportMode mode)
        {
            this.m_mode = mode;
        }

        /// <summary>
        /// Bar-separated pairs of description and pattern in the WinForms file-dialog filter
        /// format, giving three entries; both the save and the open dialog use it.
        /// </summary>
        public const string Filter = "Object Database Files (*.objectdb)|*.objectdb|Trace (*.swc)|*.swc|All Files (*.*)|*.*";

        public override void Run(ViewerContext viewerContext, object userData)
        {
            // Both modes need a view model, a document and a scope; if any one is missing the
            // action ends silently.
            var svm = viewerContext.getStackViewModel();
            if (svm == null)
            {
                return;
            }
            var document = svm.getDocument();
            if (document == null)
            {
                return;
            }
            var scope = svm.getScope();
            if (scope == null)
            {
                return;
            }
            var analysis = svm.ObjectSettings.UseAnalysis;
            if (m_mode == ObjectImportExportMode.Export)
            {
				using (var diag = new SaveDialog()
				{
					PathIdentifier = KnownPaths.Results,
					Text = "Export Objects",
					HeaderText = "Export Objects",
					DefaultMessage = "Export objects as object database file",
					DialogOptions = SaveDialogOption.OverwriteQuestion,
					FinishButtonText = "Export",
					SourceDocument = document,
					Filter = Filter,
				})
				{					
					// The suggested file name gets an "-objects" suffix and the ".objectdb"
					// extension, and is then made unique so it does not reuse an existing file.
					diag.GenerateTargetFileName(".objectdb", "-objects");
					diag.MakeTargetFileUnique();
					diag.HelpRequested += (sender, hevent) => {
                        hevent.Handled = true;
                        BrowserControls.ContextHelpProvider.ShowHelp(5034);
                    };

					if (diag.ShowDialog() != DialogResult.OK)
					{
						return;
					}

					var file = diag.TargetPath;

                    // Export takes the objects from the view's selections and passes them as a
                    // list, together with the store flag and the chosen path.
                    var sels = ExportLabeledImageAction.GetSelections(svm, new int[] { 50 }).ToList();
                    var job = new ObjectImportExportJob(document, sels, analysis, file);
					Browser.JobManager.schedule(job, calnera.browser.jobs.JobSchedulingFlags.BasicJob);
                }
            }
            else
            {
                var dialog = new OpenFileDialog();
				dialog.InitialDirectory = Browser.LocationService.GetLastKnownDocumentPath(document, KnownPaths.Results);
				dialog.Filter = Filter;
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                var file = dialog.FileName;

                // Import resolves the scope identifier in the same store the view is using, so the
                // imported objects land in that store.
                ScopeID sid = document.GetObjectStoreFactory(analysis).GetScopeID(scope);
                var job = new ObjectImportExportJob(file, document, sid, analysis);
                Browser.JobManager.schedule(job, calnera.browser.jobs.JobSchedulingFlags.BasicJob);
            }
        }
    }

    class ImportObjectsAction : ImportObjectsActionBase
    {
        public const string ID = "objectstoreui.actions.ImportObjects";
        public ImportObjectsAction() : base(ObjectImportExportMode.Import)
        {
            id = ID;
            label = "Import Objects...";
            sortLabel = "11";
            menubarPath = calnera.browser.menus.MenuEntryIds.Combine("Objects", "ImportExport");
        }
    }

    class ExportObjectsAction : ImportObjectsActionBase
    {
        public const string ID = "objectstoreui.actions.ExportObjects";
        public ExportObjectsAction() : base(ObjectImportExportMode.Export)
        {
            id = ID;
            label = "Export Objects...";
            sortLabel = "12";
            menubarPath = calnera.browser.menus.MenuEntryIds.Combine("Objects", "ImportExport");
        }
    }
}
