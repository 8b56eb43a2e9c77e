using imagecore.interop;

namespace calnera.browser.commands
{
    /// <summary>
    /// Saves the document and gives its file's unused space back: the fast mode leaves small
    /// gaps, the full mode fills them too. It cannot be undone.
    /// </summary>
    public class DefragmentationCommand : Command
    {
        private readonly Document m_document;
        private readonly bool m_full;

        public DefragmentationCommand(Document document, bool full)
        {
            m_document = document;
            m_full = full;
        }

        public override bool IsModifying => true;

        public override bool hasUndoSupport()
        {
            return false;
        }

        public override bool canUndo()
        {
            return false;
        }

        public override bool canExecute()
        {
            return m_document != null && !m_document.IsReadOnly && m_document.TryGetImageStack().NotNull;
        }

        public override bool execute()
        {
            if (!canExecute())
                return false;
            ImageStackPtr imageStack = m_document.TryGetImageStack();
            m_document.Save();
            ImageCore.DataCore.DefragFile(imageStack, m_full);
            return true;
        }

        public override string getDescription()
        {
            return m_full ? "Full defragmentation" : "Fast defragmentation";
        }
    }
}
