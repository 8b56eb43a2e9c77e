namespace calnera.browser.commands
{
    /// <summary>
    /// An undoable command on the document's metadata.
    /// </summary>
    public abstract class MetadataCommand : UndoableCommand
    {
        protected MetadataCommand(Document document)
            : base(document, ChangeType.Metadata)
        {
        }

        protected MetadataCommand(Document document, ChangeType changeType)
            : base(document, changeType)
        {
        }
    }
}
