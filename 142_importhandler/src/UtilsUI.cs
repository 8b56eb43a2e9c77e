/*
 * Static helpers that show the import-related modal dialogs and turn their DialogResult into a
 * bool or an ImportScenarioResult. Each public dialog method first checks
 * ImportHandlerCore.InvokeRequired and, if set, re-enters itself through ImportHandlerCore with
 * the same argument, casting the returned object back. Dialogs are then shown through
 * ImportHandlerCore.ShowDialog, and only DialogResult.OK counts as acceptance. The GZIP preference
 * is copied into the scenario dialogs and written back to Preferences only on OK. Error reporting
 * funnels into ShowExceptionDialog, which ShowMultipleSparseFilesError also uses.
 */
using System;
using System.Collections.Generic;

using System.Windows.Forms;
using BrowserControls;
using calnera.MediaHandler;
using importexportcore;
using importexportcore.util;
using importhandler.dialogs;

namespace importhandler
{
    internal static class UtilsUI
    {
        public static void ShowExceptionDialog(Exception ex)
        {
            if (ImportHandlerCore.InvokeRequired)
            {
                // BeginInvoke is used here because the method returns nothing, so this call
                // returns without showing the dialog itself.
                ImportHandlerCore.BeginInvoke(new Action<Exception>(ShowExceptionDialog), ex);
                return;
            }

            var importEx = ex as calnera.browser.importexport.ImportExportException;
            DetailsDialog dialog = new DetailsDialog();
            UtilsUI.PrepareDialog(dialog);

            dialog.Text = calnera.Browser.Product.GetApplicationName();
            dialog.MessageHeader = "Import failed";
            dialog.MessageIcon = System.Drawing.SystemIcons.Error;

            // An ImportExportException supplies its own Details text; any other exception shows
            // its stack trace as details.
            if (importEx != null)
            {
                dialog.MessageDescription = importEx.Message; 
                dialog.DetailsText = importEx.Details;
            }
            else
            {
                dialog.MessageDescription = ex.Message;
                dialog.DetailsText = ex.StackTrace;
            }
            dialog.AddCloseButton();
            ImportHandlerCore.ShowDialog(dialog);
        }

        public class ImportScenarioResult
        {
            /// <summary>
            /// Both fields keep their defaults on cancel, so SelectedScenario is null whenever
            /// Canceled is true.
            /// </summary>
            public bool Canceled = false;
            public ImportScenario SelectedScenario = null;
        }

        public static ImportScenarioResult ShowConfirmationDialog(ImportProblem importProblem)
        {
            if (ImportHandlerCore.InvokeRequired)
            {
                // Invoke returns object, so the result is cast back; the recursive call then takes
                // the other branch and shows the dialog.
                return (ImportScenarioResult)(ImportHandlerCore.Invoke(new Func<ImportProblem, ImportScenarioResult>(UtilsUI.ShowConfirmationDialog), importProblem));
            }

            // prepare
            ConfirmationDialog dialog = new ConfirmationDialog();
            dialog.ImportProblem = importProblem;
            dialog.UseGZIP = calnera.browser.importexport.Preferences.UseGZIP;
            UtilsUI.PrepareDialog(dialog);

            // show (modal)
            ImportScenarioResult result = new ImportScenarioResult();
            if ( ImportHandlerCore.ShowDialog(dialog) != DialogResult.OK)
            {
                result.Canceled = true;
            }
            else
            {
                // The GZIP choice is saved only when the user confirms; cancelling leaves the
                // preference unchanged.
                calnera.browser.importexport.Preferences.UseGZIP = dialog.UseGZIP;
                result.Canceled = false;
                // Returns the scenario already on the import problem, unlike SelectImportScenario,
                // which returns the dialog's selection.
                result.SelectedScenario = importProblem.ImportScenario;
            }

            return result; 
        }

        /// <summary>
        /// Shows a dialog for selecting an import scenario.
        /// </summary>
        /// <param name="importProblem"></param>
        /// <returns>Returns the selection result; Canceled is set if the user canceled the import.</returns>
        public static ImportScenarioResult SelectImportScenario(ImportProblem importProblem)
        {
            if (ImportHandlerCore.InvokeRequired)
            {
                return (ImportScenarioResult)(ImportHandlerCore.Invoke(new Func<ImportProblem, ImportScenarioResult>(UtilsUI.SelectImportScenario), importProblem));
            }

            // The problem's scenario is reset to the default before the dialog opens, so a
            // scenario left over from a previous call is not shown as preselected.
            importProblem.ImportScenario = SimpleImportScenarios.Default;

            ScenarioSelectionDialog dialog = new ScenarioSelectionDialog();
            dialog.ImportProblem = importProblem;
            dialog.UseGZIP = calnera.browser.importexport.Preferences.UseGZIP;

            UtilsUI.PrepareDialog(dialog);

            ImportScenarioResult result = new ImportScenarioResult();
            if (ImportHandlerCore.ShowDialog(dialog) != DialogResult.OK)
            {
                result.Canceled = true;
            }
            else
            {
                calnera.browser.importexport.Preferences.UseGZIP = dialog.UseGZIP;
                result.Canceled = false;
                // The returned scenario comes from the dialog, not from
                // importProblem.ImportScenario.
                result.SelectedScenario = dialog.getSelectedScenario();
            }            

            return result;
        }

        public static bool ShowCustomImportDialog(ImportProblem importProblem)
        {
            if (ImportHandlerCore.InvokeRequired)
            {
                return (bool)ImportHandlerCore.Invoke(new Func<ImportProblem, bool>(UtilsUI.ShowCustomImportDialog), importProblem);
            }

            var manualMapperDialog = new ManualMapper(importProblem);

            // show dialog ...
            if (ImportHandlerCore.ShowDialog(manualMapperDialog) != DialogResult.OK)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public static bool ShowGridImportDialog(ImportProblem importProblem)
        {
            if (ImportHandlerCore.InvokeRequired)
            {
                return (bool)ImportHandlerCore.Invoke(new Func<ImportProblem, bool>(UtilsUI.ShowGridImportDialog), importProblem);
            }

            var gridDialog = new GridImportDialog();
            gridDialog.ImportProblem = importProblem; 
            UtilsUI.PrepareDialog(gridDialog);

            // show dialog ...
            if (ImportHandlerCore.ShowDialog(gridDialog) != DialogResult.OK)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public static bool ShowSelectScopeDialog(ImportProblem importProblem)
        {
            if (ImportHandlerCore.InvokeRequired)
            {
                return (bool)ImportHandlerCore.Invoke(new Func<ImportProblem, bool>(UtilsUI.ShowSelectScopeDialog), importProblem);
            }

            // The dialog receives only the problem's ImportInfoList.
            var scopeDialog = new SelectScopeDialog(importProblem.ImportInfoList);
            UtilsUI.PrepareDialog(scopeDialog);

            if (ImportHandlerCore.ShowDialog(scopeDialog) != DialogResult.OK)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// This method does no InvokeRequired check of its own and relies on ShowExceptionDialog to
        /// re-enter through ImportHandlerCore.
        /// </summary>
        public static void ShowMultipleSparseFilesError(ImportProblem importProblem)
        {
            // The SortedSet drops duplicate names and orders them, so two entries for the same
            // file count as one and yield the single-file message.
            SortedSet<string> filenames = new SortedSet<string>();
            foreach (var scopeInfo in importProblem.ImportInfoList)
            {
                if (scopeInfo.isSparseFile)
                {
                    filenames.Add(scopeInfo.Filename);
                }
            }

            string message = string.Empty;
            string details = string.Empty;
            // With exactly one file, the message names only the file part and the details hold the
            // full path. Any other count, including zero, takes the multiple-files branch.
            if (filenames.Count == 1)
            {
                string singleFilename = System.IO.Path.GetFileName(filenames.Min);

                message = String.Format("The file '{0}' must be imported as a single file and can not be imported together with other files.", singleFilename);
                details = filenames.Min;

            }
            else
            {
                message = String.Format("Multiple files must be imported as a single file and can not be imported together with other files.");
                foreach (string filename in filenames)
                {
                    // Each path ends with a newline, so the details text has a trailing line break
                    // and is empty when no sparse file was found.
                    details += filename + Environment.NewLine;
                }
            }

            UtilsUI.ShowExceptionDialog(new calnera.browser.importexport.ImportExportException(message, details));
        }

        private static void PrepareDialog(Form dialog)
        {
            // Applied to every dialog this file shows except ManualMapper, which is shown without
            // these settings.
            dialog.ShowInTaskbar = false;
            dialog.StartPosition = FormStartPosition.CenterParent;
        }

    }


}
