using System;
using calnera.browser;
using calnera.browser.runtime;
using calnera.browser.ui;
using BrowserControls;
using System.Windows.Forms;
using calnera.eveviewer.data;

namespace calnera.eveviewer.storyboard
{
    #region Actions

    /// <summary>
    /// Represents an storyboard action
    /// </summary>
    internal class SaveStoryboardAction : StoryboardAction
    {
        /// <summary>
        /// gets / sets Filename
        /// </summary>
        public string Filename { get; set; }

        /// <summary>
        /// Runs the Action.
        /// </summary>
        /// <param name="storyboard"></param>
        /// <param name="isHeadless"></param>
        public override void Run(Storyboard storyboard, bool isHeadless = false)
        {
            string filename = this.Filename;
            // A blank filename opens the save dialog only when a user can answer it; in headless
            // mode a blank filename is passed straight to SaveAs.
            if (string.IsNullOrEmpty(filename) && !isHeadless)
            {
                var saveDialog = new SaveDialog();
                saveDialog.PathIdentifier = KnownPaths.Configuration;
                saveDialog.DialogOptions = SaveDialogOption.EditFileName;
                saveDialog.HeaderText = "Export Storyboard";
                saveDialog.DefaultMessage = "Export storyboard to file";

                saveDialog.FinishButtonText = "Export";
                saveDialog.Filter = "Storyboard files (*.storyboard)|*.storyboard|All files (*.*)|*.*";
                saveDialog.SourceDocument = storyboard.ViewModel.getDocument();

                // The using block disposes the dialog after its target path has been read,
                // including when the user cancels.
                using (SaveDialog dlg = saveDialog)
                {
                    dlg.GenerateTargetFileName(".storyboard", "");
                    dlg.MakeTargetFileUnique();

                    // Cancelling ends the action without saving and without an error message.
                    if (dlg.ShowDialog(storyboard) != DialogResult.OK)
                    {
                        return;
                    }
                    filename = dlg.TargetPath;
                }
            }

            // In interactive mode an export failure is shown to the user as a message box rather
            // than thrown; in headless mode the exception is passed on to the caller.
            try
            {
                storyboard.KeyFrames.SaveAs(filename);
            }
            catch (Exception ex)
            {
                if (isHeadless)
                {
                    throw;
                }
                System.Windows.Forms.MessageBox.Show("Error exporting storyboard: " + ex.Message, Browser.Product.GetApplicationName(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }

    /// <summary>
    /// Represents an storyboard action
    /// </summary>
    internal class SetStoryboardDurationAction : StoryboardAction
    {
        public int Minutes { get; set; }
        public int Seconds { get; set; }

        /// <summary>
        /// Runs the Action.
        /// </summary>
        /// <param name="storyboard"></param>
        /// <param name="isHeadless"></param>
        public override void Run(Storyboard storyboard, bool isHeadless = false)
        {
            // Minutes and seconds are handed over unchanged; any range checks happen inside
            // SetDuration.
            storyboard.SetDuration(this.Minutes, this.Seconds);
        }
    }
    #endregion
}
