using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace calnera.browser
{
    /// <summary>
    /// Closing the main window (File/Exit or its close box) closes the open documents through the
    /// document handler, asking first for each document that was never saved or has changes since
    /// its last save.
    /// </summary>
    public partial class BrowserWindow
    {
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (!e.Cancel)
                e.Cancel = !CloseDocuments();
        }

        /// <summary>
        /// Asks for each document that needs it whether to save it (Save saves it, Discard drops
        /// it, a new one with its file), then closes every document. Returns false, with all
        /// documents still open, when the user cancels or a save fails; false too when a document
        /// does not close.
        /// </summary>
        private bool CloseDocuments()
        {
            Document[] documents = Browser.DocumentHandler.getOpenDocuments();
            var discarded = new List<Document>();
            foreach (Document document in documents)
            {
                if (document.IsTemporary || !document.IsNew && !document.getCommandStack().isDirty())
                    continue;
                DialogResult answer;
                // Mono sizes an auto-sized form by its docked controls' width (none here): the
                // dialog keeps the size it sets.
                using (var dialog = new BrowserControls.CloseFileDialog(document.getFileName(), true, document.IsNew) { AutoSize = false })
                    answer = dialog.ShowDialog(this);
                if (answer == DialogResult.Cancel)
                    return false;
                if (answer == DialogResult.No && document.IsNew)
                    discarded.Add(document);
                if (answer == DialogResult.Yes && !Save(document))
                    return false;
            }
            foreach (Document document in documents)
            {
                if (discarded.Contains(document))
                    Browser.DocumentHandler.SetAutoDeleteAfterClose(document, DeleteDocumentMode.DeleteDatabaseAndImages);
                if (!Browser.DocumentHandler.closeDocument(document))
                    return false;
            }
            return true;
        }

        private bool Save(Document document)
        {
            try
            {
                if (Browser.ExecuteCommand(BrowserUI.CommandFactory.getSaveFileCommand(document)))
                    return true;
                MessageBox.Show(this, "Could not save " + document.getFileName() + ".", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch (Exception ex)
            {
                runtime.MessageBoxErrorHandler.ReportFailure("save " + document.getFileName(), ex);
            }
            return false;
        }
    }
}
