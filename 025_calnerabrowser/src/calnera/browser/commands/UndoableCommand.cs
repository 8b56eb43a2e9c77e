namespace calnera.browser.commands
{
    /// <summary>
    /// A command on a document that can be undone and redone.
    /// </summary>
    public abstract partial class UndoableCommand : Command
    {
        protected UndoableCommand(Document document)
            : this(document, ChangeType.None)
        {
        }

        protected UndoableCommand(Document document, ChangeType changeType)
        {
            Document = document;
            ChangeType = changeType;
            ExecutionContext = document;
        }

        public Document Document { get; }

        public ChangeType ChangeType { get; set; }

        public override bool IsModifying => (ChangeType & ChangeType.Modifying) != 0;

        public override bool hasUndoSupport()
        {
            return true;
        }

        public override bool canUndo()
        {
            return true;
        }
    }
}
