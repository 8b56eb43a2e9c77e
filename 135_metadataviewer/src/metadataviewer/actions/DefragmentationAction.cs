/*
 * Offers a Data/Tools menu action that reports how much of the current document's file space is
 * unused and lets the user choose a fast or a full defragmentation. Run hands off to Execute.
 * Execute reads the unused-space ratio and the two expected size reductions, and shows a notice
 * and stops when there is nothing to gain. Otherwise it shows a chooser, and the id the user
 * selects decides which DefragmentationCommand is executed. GetFormattedBytes turns the byte
 * estimates into readable text for the chooser.
 */
using calnera.browser;
using calnera.browser.commands;
using System;
using System.Windows.Forms;

namespace metadataviewer.actions
{
    public class DefragmentationAction : UIContributionInfo
    {
        public DefragmentationAction()
        {
            id = "infoview.defragment";
            label = "Defragment File...";
            menubarPath = "Data/Tools";
        }

        public override void Run(ViewerContext context, object userData)
        {
            Execute(context);
        }

        public static void Execute(ViewerContext context)
        {
            var doc = context.getDocument();
            var defragInfo = doc.TryGetImageStack();
            // The ratio becomes a whole percent by truncation: 0.257 gives 25, and anything below
            // 0.01 gives 0.
            int unusedPercent = (int)(defragInfo.UnusedFileSpaceRatio * 100);

            long fastDefragSize, fullDefragSize;
            // The data core fills in both estimated reductions in bytes; of the two, only the full
            // estimate takes part in the early exit below.
            calnera.Browser.DataCore.GetDefragInfo(doc.TryGetImageStack(), out fastDefragSize, 
                                                           out fullDefragSize);

            var form = calnera.BrowserUI.ViewerManager.getViewer(context)
                              .getViewerControl()
                              .getControl()
                              .FindForm();

            // The dialog is skipped only when a full defragmentation would reclaim nothing and
            // less than one percent of the file is unused.
            if (fullDefragSize == 0 && unusedPercent < 1)
            {
                MessageBox.Show(form,
                                "The file space is perfectly utilized. A defragmentation is not necessary.",
                                "Defragmentation", 
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Information);
                return;
            }

            using (var dlg = new BrowserControls.Dialogs.ActionChooser())
            {
                dlg.Text = "Clean-up File";
                dlg.Description = string.Format("The file contains {0} % unused space.", unusedPercent);
                dlg.Warning = "The file will be saved. You will not be able to undo any changes.";
                dlg.SetHelpId("InfoView", 8005);

                string fastMessage = string.Format("This mode will reduce the file size by approximately {0}.", GetFormattedBytes(fastDefragSize));
                string fullMessage = string.Format("This mode will reduce the file size by approximately {0}. Depending on the internal structure and the file size it may take a very long time.", GetFormattedBytes(fullDefragSize));

                // Ids 1 and 2 are matched against SelectedId below to choose the false or the true
                // flag of DefragmentationCommand.
                dlg.AddAction("Fast Defragmentation", fastMessage, 1);
                dlg.AddAction("Full Defragmentation", fullMessage, 2);

                // Cancel ends without a command; any other result falls through to the id check,
                // where an id other than 1 or 2 does nothing.
                if (calnera.BrowserUI.WindowManager.showDialog(dlg, form) == DialogResult.Cancel)
                    return;

                if ((int)dlg.SelectedId == 1)
                    calnera.Browser.ExecuteCommand(new DefragmentationCommand(doc, false));
                else if ((int)dlg.SelectedId == 2)
                    calnera.Browser.ExecuteCommand(new DefragmentationCommand(doc, true));
            }
        }

        private static string GetFormattedBytes(long bytes)
        {
            string[] Suffix = { "B", "KB", "MB", "GB", "TB" };
            double size = bytes;
            int i;
            // Divides by 1024 while the value is at least 1024 and a larger suffix remains. For
            // example, 1,572,864 bytes steps twice, to 1.5 with suffix MB, and sizes beyond TB
            // stay in TB.
            for (i = 0; size >= 1024 && i + 1 < Suffix.Length; i++, size /= 1024) 
            { }

            // The 0.## format keeps up to two decimals and drops trailing zeros, so the result
            // reads like "1.5 MB" or "512 B" in the current culture.
            return String.Format("{0:0.##} {1}", size, Suffix[i]);
        }
    }
}
