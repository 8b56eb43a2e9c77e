using System;
using System.Windows.Forms;
using calnera.browser.commands;
using Microsoft.Extensions.Logging;

namespace calnera.browser
{
    /// <summary>
    /// File/Save of the active document and the Edit menu's Undo and Redo on its command stack.
    /// </summary>
    public partial class BrowserWindow
    {
        private ToolStripMenuItem m_save;
        private ToolStripMenuItem m_undo;
        private ToolStripMenuItem m_redo;

        /// <summary>The document of the active viewer, or null.</summary>
        private static Document ActiveDocument => BrowserUI.ViewerManager.getActiveViewerContext()?.getDocument();

        private void BuildEditMenus(ToolStripMenuItem file)
        {
            m_save = new ToolStripMenuItem("Save", null, (s, e) => RunOnActiveDocument("save", d => Browser.ExecuteCommand(BrowserUI.CommandFactory.getSaveFileCommand(d))))
            {
                ShortcutKeys = Keys.Control | Keys.S,
            };
            InsertSave(file);

            ToolStripMenuItem edit = new ToolStripMenuItem("Edit");
            m_undo = new ToolStripMenuItem("Undo", null, (s, e) => RunOnActiveDocument("undo", d => d.getCommandStack().undo())) { ShortcutKeys = Keys.Control | Keys.Z };
            m_redo = new ToolStripMenuItem("Redo", null, (s, e) => RunOnActiveDocument("redo", d => d.getCommandStack().redo())) { ShortcutKeys = Keys.Control | Keys.Y };
            edit.DropDownItems.Add(m_undo);
            edit.DropDownItems.Add(m_redo);
            m_menuStrip.Items.Insert(m_menuStrip.Items.IndexOf(file) + 1, edit);

            UpdateEditEntries();
            // The entries follow the active document and its stack; their shortcuts work only while enabled.
            Application.Idle += OnIdleUpdateEditEntries;
            FormClosed += (s, e) => Application.Idle -= OnIdleUpdateEditEntries;
        }

        /// <summary>Puts Save after Open..., where the contributions put it; else first.</summary>
        private void InsertSave(ToolStripMenuItem file)
        {
            int open = -1;
            for (int i = 0; i < file.DropDownItems.Count && open < 0; i++)
            {
                if (file.DropDownItems[i].Text == "Open...")
                    open = i;
            }
            file.DropDownItems.Insert(open + 1, m_save);
        }

        private void OnIdleUpdateEditEntries(object sender, EventArgs e)
        {
            UpdateEditEntries();
        }

        /// <summary>Enables Save with an open document, Undo and Redo as its command stack allows.</summary>
        internal void UpdateEditEntries()
        {
            Document document = ActiveDocument;
            ICommandStack stack = document != null && !document.IsClosed ? document.getCommandStack() : null;
            m_save.Enabled = stack != null;
            // Not the stack's canUndo: a command's canUndo may ask the user (an import still running).
            m_undo.Enabled = stack != null && !stack.isLocked() && stack.getNumberOfUndos() > 0;
            m_redo.Enabled = stack != null && stack.canRedo();
            m_undo.Text = m_undo.Enabled ? "Undo " + stack.getUndoCommand(0)?.getDescription() : "Undo";
            m_redo.Text = m_redo.Enabled ? "Redo " + stack.getRedoCommand(0)?.getDescription() : "Redo";
        }

        private void RunOnActiveDocument(string what, Func<Document, bool> run)
        {
            Document document = ActiveDocument;
            if (document == null)
                return;
            try
            {
                if (!run(document))
                    MessageBox.Show(this, "Could not " + what + " " + document.getFileName() + ".", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch (Exception ex)
            {
                runtime.MessageBoxErrorHandler.ReportFailure(what + " " + document.getFileName(), ex);
            }
            UpdateEditEntries();
        }
    }
}
